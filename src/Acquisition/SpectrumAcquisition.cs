/*
 * Collects spectrum settings (span, resolution bandwidth, window shape and averaging) through
 * range-checked setters. On Validate it copies them into a private SpectrumProcessor, whose
 * SpectrumSettings derive the sample rate, record length, FFT length, bin count and total samples.
 * Validate publishes those derived values through read-only properties. It rejects a configuration
 * whose sample count overflows an int or falls outside the sample limits. The Compute methods run
 * the processor on caller-supplied interleaved I/Q data, so property changes reach the processor
 * only after Validate has run again.
 */
using System;
using Agilent.MimeVia.ModuleDriver.TRxModule.Acquisition;
using Agilent.ModularInstruments.Core.Utility;
using Agilent.ModularInstruments.Receiver;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Acquisition
{
    [System.Runtime.InteropServices.ComVisible(false)]
	internal sealed class SpectrumAcquisition : Acquisition, ISpectrumAcquisition
    {
        readonly PropertyLimits<double> mSpanLimits;
        readonly PropertyLimits<int> mSampleLimits;
        readonly PropertyLimits<double> mRBWLimits;
        readonly PropertyLimits<double> mBasebandFrequencyLimits;
        readonly SpectrumProcessor mSpecProc;

        const double OVERSAMPLE_RATIO = 1.25; //10e6 Hz span / 12,500,000;

        double mResolutionBandwidth;
        double mSpan;

        public SpectrumAcquisition(PropertyLimits<double> limits, PropertyLimits<int> sampleLimit)
        {
            // Created before DefaultSettings, which writes its count, duration, type and overlap.
            Averaging = new SpectrumAveraging();
            mSpanLimits = limits;
            mSampleLimits = sampleLimit;
            mRBWLimits = new PropertyLimits<double>(10, 40e6);
            mBasebandFrequencyLimits = new PropertyLimits<double>(0, 80e6);

            FftWindowShape = FftWindowShapes.Uniform;
            mSpecProc = new SpectrumProcessor();
            // Called after all limits exist, because the ResolutionBandwidth and Span setters
            // check against them. It also replaces the Uniform window shape set above with
            // Hamming.
            DefaultSettings();
        }


        public override void Validate()
        {
            // Each window shape is copied case by case, so a value outside the five listed cases
            // throws here rather than inside the processor.
            switch (FftWindowShape)
            {
                case FftWindowShapes.Hamming:
                    mSpecProc.Settings.FftWindowShape = FftWindowShapes.Hamming;
                    break;
                case FftWindowShapes.Hanning:
                    mSpecProc.Settings.FftWindowShape = FftWindowShapes.Hanning;
                    break;
                case FftWindowShapes.FlatTop:
                    mSpecProc.Settings.FftWindowShape = FftWindowShapes.FlatTop;
                    break;
                case FftWindowShapes.Gaussian:
                    mSpecProc.Settings.FftWindowShape = FftWindowShapes.Gaussian;
                    break;
                case FftWindowShapes.Uniform:
                    mSpecProc.Settings.FftWindowShape = FftWindowShapes.Uniform;
                    break;
                default:
                    throw new Exception(string.Format("FftWindowShape {0} is not supported.", FftWindowShape));
            }

            // Maps this interface's averaging enum onto the processor's AverageTypes. The counted
            // and duration kinds stay distinct because SpectrumSettings.Apply derives the number
            // of averages differently for each.
            switch (Averaging.AveragingType)
            {
                case SpectrumAveragingTypes.Peak:
                    mSpecProc.Settings.AverageType = AverageTypes.PeakCounted;
                    break;
                case SpectrumAveragingTypes.Rms:
                    mSpecProc.Settings.AverageType = AverageTypes.RmsCounted;
                    break;
                case SpectrumAveragingTypes.PeakDuration:
                    mSpecProc.Settings.AverageType = AverageTypes.PeakDuration;
                    break;
                case SpectrumAveragingTypes.RmsDuration:
                    mSpecProc.Settings.AverageType = AverageTypes.RmsDuration;
                    break;
                case SpectrumAveragingTypes.None:
                    mSpecProc.Settings.AverageType = AverageTypes.None;
                    break;
                default:
                    throw new Exception(string.Format("AveragingType {0} is not supported.", Averaging.AveragingType));
            }

            mSpecProc.Settings.ResolutionBandwidth = ResolutionBandwidth;
            mSpecProc.Settings.OversampleRatio = OVERSAMPLE_RATIO;
            mSpecProc.Settings.FrequencySpan = Span;
            mSpecProc.Settings.CenterFrequency = 0; // set ammount after module is calculated (if needed)
            mSpecProc.Settings.AverageCount = Averaging.Count;
            mSpecProc.Settings.AverageDuration = Averaging.Duration;
            // Averaging.Overlap is kept as a fraction (default 0.5), while the processor expects a
            // percentage, so 0.5 becomes 50. A fraction above 0.99 makes Apply throw.
            mSpecProc.Settings.OverlapPercentage = 100 * Averaging.Overlap;
            // Apply derives the sample rate, record length, FFT size, bins and total sample count
            // from the values just copied. It throws on an invalid combination, such as a span
            // smaller than the resolution bandwidth.
            mSpecProc.Settings.Apply();

            long rawSamplesRequired = mSpecProc.Settings.AcquisitionRequirements.NumberOfSamples;
            // The count is read into a long and compared against int.MaxValue before the narrowing
            // cast below. An oversized request therefore raises this error instead of wrapping to
            // a negative number.
            if (rawSamplesRequired > int.MaxValue)
            {
                throw new Exception(string.Format("The required number of samples based on Resolution Bandwidth and Averaging exceeds {0} samples.", int.MaxValue));
            }
            int samplesRequired = (int)rawSamplesRequired;
            if (!mSampleLimits.IsValid(samplesRequired))
            {
                throw new Exception(string.Format("The required number of samples based on Resolution Bandwidth and Averaging exceeds the licensed memory"));
            }
            // These derived values are refreshed only here, so they describe the settings as of
            // the last successful Validate.
            Samples = samplesRequired;
            Bins = mSpecProc.Settings.SpectrumInfo.NumberOfBins;
            FftLength = mSpecProc.Settings.SpectrumInfo.NumberFftSamples;
            SampleRate = mSpecProc.Settings.AcquisitionRequirements.SampleRate;
            TimeRecordSamples = mSpecProc.Settings.RecordLengthInSamples;
        }


        public override void DefaultSettings()
        {
            FftWindowShape = FftWindowShapes.Hamming;
            BasebandFrequency = 0;
            ResolutionBandwidth = 1000;
            Span = 40e6;
            Averaging.Count = 10;
            Averaging.Duration = 1e-2;
            Averaging.AveragingType = SpectrumAveragingTypes.None;
            Averaging.Overlap = 50.0 / 100.0;
        }

        public ISpectrumAveraging Averaging { get; private set; }

        public int Bins { get; private set; }

        public int FftLength { get; private set; }

        public int RequestedBins { get; set; }

        public int RequestedFftLength { get; set; }

        public FftWindowShapes FftWindowShape { get; set; }

        public void ResolutionBandwidthLimits(out double Minimum, out double Maximum)
        {
            Minimum = mRBWLimits.Minimum;
            Maximum = mRBWLimits.Maximum;
        }

        public double ResolutionBandwidth
        {
            get { return mResolutionBandwidth; }
            set
            {
                if (!mRBWLimits.IsValid(value))
                {
                    throw new System.Exception(string.Format("The Resolution Bandwidth value {0} Hz is not in the valid range [{1:0.0} ,{2:0.0}] Hz.", value, mRBWLimits.Minimum, mRBWLimits.Maximum));
                }
                mResolutionBandwidth = value;
            }
        }

        public void SpanLimits(out double Minimum, out double Maximum)
        {
            Minimum = mSpanLimits.Minimum;
            Maximum = mSpanLimits.Maximum;
        }

        public void BasebandFrequencyLimits(out double Minimum, out double Maximum)
        {
            Minimum = mBasebandFrequencyLimits.Minimum;
            Maximum = mBasebandFrequencyLimits.Maximum;
        }

        public double SampleRate { get; private set; }

        public int Samples { get; private set; }

        public int TimeRecordSamples { get; private set; }

        public double Span
        {
            get { return mSpan; }
            set
            {
                if (!mSpanLimits.IsValid(value))
                {
                    throw new System.Exception(string.Format("The Span value {0} is not in the valid range [{1:0.0},{2:0.0}] MHz.", value, mSpanLimits.Minimum / 1e6, mSpanLimits.Maximum / 1e6));
                }

                mSpan = value;
            }
        }

        /// <summary>
        /// IQTime must hold interleaved I/Q pairs for at least Samples complex samples, and
        /// SpectrumOut at least Bins values. The processor writes magnitude-squared values, which
        /// are then converted in place across the whole array, including any entries past Bins. dBm
        /// uses a scale of 1, dBmPerHz divides by the resolution bandwidth, and Watts leaves the
        /// values unchanged.
        /// </summary>
        public void ComputePowerSpectrum(double[] IQTime, PowerUnits powerUnits, double[] SpectrumOut, ref double FStart, ref double FDelta)
        {
            mSpecProc.ComputePowerSpectrum(new ArraySegment<double>(IQTime), new ArraySegment<double>(SpectrumOut));
            switch (powerUnits)
            {
                case PowerUnits.dBm:
                    SpectrumProcessor.ConvertMagSqToDBm(new ArraySegment<double>(SpectrumOut), new ArraySegment<double>(SpectrumOut), 1);
                    break;
                case PowerUnits.dBmPerHz:
                    SpectrumProcessor.ConvertMagSqToDBm(new ArraySegment<double>(SpectrumOut), new ArraySegment<double>(SpectrumOut), 1 / ResolutionBandwidth);
                    break;
                case PowerUnits.Watts:
                    break;
                default:
                    throw new System.Exception(string.Format("PowerUnits {0} is not supported.", powerUnits));
            }
            // The start and spacing come from the settings applied during the computation, so they
            // match the bins just written.
            FStart = mSpecProc.Settings.SpectrumInfo.StartFrequency;
            FDelta = mSpecProc.Settings.SpectrumInfo.DeltaFrequency;

        }

        public void ComputeComplexSpectrum(double[] IQTime, double[] SpectrumOut, ref double FStart, ref double FDelta)
        {
            // Writes 2 × Bins interleaved values, taken from the first record of IQTime only.
            mSpecProc.ComputeComplexSpectrum(IQTime, SpectrumOut);
            FStart = mSpecProc.Settings.SpectrumInfo.StartFrequency;
            FDelta = mSpecProc.Settings.SpectrumInfo.DeltaFrequency;
        }
        
        /// <summary>
        /// Restores defaults on this object only. The processor keeps its previous settings until
        /// Validate copies the new ones.
        /// </summary>
        public void Reset()
        {
            DefaultSettings();
        }
    }
}
