using Agilent.ModularInstruments.Core.DspLib;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Common
{
    /// <summary>
    /// A fixture loss correction: a table of loss offsets over frequency and the flatness derived from it.
    /// </summary>
    public interface IFixtureLoss
    {
        /// <summary>True when the correction is applied.</summary>
        bool Enabled { get; set; }

        /// <summary>Sets the table of loss offsets (dB) at the given frequencies (Hz).</summary>
        void SetTable(string tableName, double[] frequency, double[] offset);

        /// <summary>Gets the loss offset (dB) at a frequency.</summary>
        bool GetOffset(double frequency, out double offset);

        /// <summary>Prepares the flatness over a list of equally spaced frequencies.</summary>
        bool GenerateFlatnessTable(double startFrequency, double frequencyStep, int nPoints);

        /// <summary>Gets the flatness at a frequency of the list last prepared.</summary>
        Complex QueryFlatness(double currentFreq);
    }
}
