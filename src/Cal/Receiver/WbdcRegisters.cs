namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    /// <summary>
    /// Registers of the wideband downconverter board.
    /// </summary>
    public static class WbdcRegisters
    {
        /// <summary>
        /// Plug-in numbers of the downconverter's serial device registers (for GetRegForPlugIn).
        /// </summary>
        public static class PlugInTypes
        {
            /// <summary>The 2nd LO synthesizer (VCO2, HMC830).</summary>
            public const int LO2 = 7;
        }
    }
}
