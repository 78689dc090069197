namespace Agilent.MimeVia.ModuleDriver.TRxModule.Acquisition
{
    /// <summary>
    /// Local storage for acquisition settings between uses
    /// </summary>
    public class AcquisitionSettings
    {
        /// <summary>
        /// Held as long, so counts beyond the int range of IQAcquisition.Samples still fit.
        /// </summary>
        public long NumberOfSamples { get; set; }

        public double SampleRate { get; set; }
    }
}
