namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    /// <summary>
    /// The IF flatness an IF slope fit aims at; the value is the number of polynomial terms of the fit
    /// (<see cref="IFSlopeFilterConfigure.Terms"/>).
    /// </summary>
    internal enum FlatnessType
    {
        /// <summary>Fourth order fit.</summary>
        Good = 4
    }
}
