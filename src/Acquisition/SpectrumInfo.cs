namespace Agilent.MimeVia.ModuleDriver.TRxModule.Acquisition
{
    /// <summary>
    /// Local storage for spectrum information between uses
    /// </summary>
    public class SpectrumInfo
    {
        public double StartFrequency { get; set; }

        public double DeltaFrequency { get; set; }

        /// <summary>
        /// Plain storage; nothing here ties NumberOfBins to NumberFftSamples or the frequencies.
        /// </summary>
        public int NumberOfBins { get; set; }

        public int NumberFftSamples { get; set; }
    }
}
