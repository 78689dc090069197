namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal
{
    /// <summary>
    /// Calibration IDs by calibration name; each is the calibration's slot in its module's calibration collection.
    /// </summary>
    public enum CalIDList
    {
        /// <summary>Source external loopback calibration (<see cref="Source.CalIDs_Source.SourceExternalLoopback"/>).</summary>
        SourceExternalLoopbackCalID = (int)Source.CalIDs_Source.SourceExternalLoopback
    }
}
