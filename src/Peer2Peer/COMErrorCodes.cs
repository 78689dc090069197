namespace Agilent.MimeVia.ModuleDriver.TRxModule.Peer2Peer
{
    /// <summary>
    /// COM HRESULT codes that the peer-to-peer ports report through ComErrorException.
    /// </summary>
    public enum COMErrorCodes
    {
        /// <summary>
        /// unchecked is needed because both HRESULTs exceed int.MaxValue, so they are stored as
        /// negative ints.
        /// </summary>
        E_NOTIMPL = unchecked((int)0x80004001),
        E_UNEXPECTED = unchecked((int)0x8000FFFF),
    }
}
