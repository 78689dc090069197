/*
 * Derives the acquisition and FFT parameters of a spectrum measurement from its user settings.
 * Apply checks the inputs and sets the sample rate from span and oversample ratio. It sizes the
 * record from the window's noise bandwidth and the resolution bandwidth, and rounds it up to a
 * power-of-two FFT. It then computes the bin spacing, bin count, start frequency, number of
 * averages and total samples. Derived values change only when Apply runs, which the constructor
 * and SpectrumProcessor's compute calls do.
 */
using System;
using Agilent.ModularInstruments.Receiver;

#pragma warning disable 1591 // Ignore missing XML Docs

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Acquisition
{
    public class SpectrumSettings
    {
        readonly AcquisitionSettings mAcqRequirements = new AcquisitionSettings();

        // property
        public double CenterFrequency { get; set; }
        public double FrequencySpan { get; set; }
        public double ResolutionBandwidth { get; set; }
        public FftWindowShapes FftWindowShape { get; set; }
        public AverageTypes AverageType { get; set; }
        public int AverageCount { get; set; }
        public double AverageDuration { get; set; }
        public double OverlapPercentage { get; set; }
        public double OversampleRatio { get; set; }

        // private
        private bool mEnableSoftwareResampling = false;
        private int mNumAverages = 1;
        /// <summary>
        /// Assigned only in the constructor, and only to true, so RecordLengthInPoints is always
        /// twice RecordLengthInSamples.
        /// </summary>
        readonly bool mTimeIsComplex;

        // internal read-only
        internal bool IsTimeComplex { get { return mTimeIsComplex; } }
        internal int NumAverages { get { return mNumAverages; } }
        internal int RecordLengthInSamples { get; set; }
        internal int RecordLengthInPoints { get { return mTimeIsComplex ? 2*RecordLengthInSamples : RecordLengthInSamples; } }

        readonly SpectrumInfo mSpectrumInfo = new SpectrumInfo();

        public AcquisitionSettings AcquisitionRequirements { get { return mAcqRequirements; } }
        public SpectrumInfo SpectrumInfo { get { return mSpectrumInfo; } }


        public SpectrumSettings()
        {
            CenterFrequency = 0e6;
            FrequencySpan = 10e6;
            ResolutionBandwidth = 10e3;
            FftWindowShape = FftWindowShapes.Hamming;
            AverageType = AverageTypes.None;
            AverageCount = 1;
            AverageDuration = 1e-3;
            OverlapPercentage = 50;
            OversampleRatio = 1.25;
            mNumAverages = 1;
            mSpectrumInfo.NumberFftSamples = 0;
            mTimeIsComplex = true;
            Apply();
        }

        public void Apply()
        {
            if (ResolutionBandwidth <= 0) throw new Exception("ResolutionBandwidth must be > 0");
            if (FrequencySpan <= 0) throw new Exception("FrequencySpan must be > 0");
            // An equal span and resolution bandwidth pass this check.
            if (FrequencySpan < ResolutionBandwidth) throw new Exception("FrequencySpan must be > ResolutionBandwidth");
            if (OverlapPercentage > 99 || OverlapPercentage < 0) throw new Exception("OverlapPercentage must be between 0 and 99");

            mAcqRequirements.SampleRate = FrequencySpan * OversampleRatio;

            double enbw = SpectrumProcessor.EquivalentNoiseBandwidth(FftWindowShape);

            double factor = enbw / ResolutionBandwidth;
            // Example: span 10e6 × ratio 1.25 gives 12.5e6 Hz. If the window's ENBW were 1.5 and
            // the resolution bandwidth 10e3, the record would be 1.5 / 10e3 × 12.5e6 = 1875
            // samples, giving a 2048-point FFT with a spacing of about 6103.5 Hz.
            RecordLengthInSamples = (int)(factor * mAcqRequirements.SampleRate);

            mSpectrumInfo.NumberFftSamples = (int) NextPowerOfTwo(RecordLengthInSamples);
            mSpectrumInfo.DeltaFrequency = mAcqRequirements.SampleRate / mSpectrumInfo.NumberFftSamples;
            
            // Reset on every call, so the None type keeps a single record.
            mNumAverages = 1;
            if (AverageType == AverageTypes.RmsCounted || AverageType == AverageTypes.PeakCounted)
            {
                if (AverageCount <= 0) throw new Exception("AverageCount must be > 0");
                mNumAverages = AverageCount;
            }
            else if (AverageType == AverageTypes.RmsDuration || AverageType == AverageTypes.PeakDuration)
            {
                if (AverageDuration <= 0) throw new Exception("AverageDuration must be > 0");
                // Counts how many FFT lengths of data fit in the duration, divided by (1 −
                // overlap). For 1e-3 s at 12.5e6 Hz, 2048 points and 50 % overlap, this gives
                // (int)12.2 = 12.
                mNumAverages = (int)(AverageDuration * mAcqRequirements.SampleRate / mSpectrumInfo.NumberFftSamples / (1 - OverlapPercentage / 100.0));

                if (mNumAverages < 1)
                {
                    mNumAverages = 1;
                }
            }

            // Overlapping records share data, so each record after the first adds only its
            // non-overlapping part. For example, 10 records of 1875 samples at 50 % overlap need
            // 18750 − 9 × 937.5 = 10312.5, truncated to 10312.
            mAcqRequirements.NumberOfSamples = (int) (RecordLengthInSamples*mNumAverages - ((mNumAverages - 1) * RecordLengthInSamples * OverlapPercentage / 100.0));
            
            // The bin count truncates span / spacing, for example 10e6 / 6103.5 ≈ 1638. The start
            // frequency places those bins symmetrically around CenterFrequency.
            mSpectrumInfo.NumberOfBins = (int)(FrequencySpan / mSpectrumInfo.DeltaFrequency);
            mSpectrumInfo.StartFrequency = CenterFrequency - (mSpectrumInfo.DeltaFrequency * mSpectrumInfo.NumberOfBins / 2.0);
        }

        public void Apply(double forcedSampleRate)
        {
            Apply();
            mEnableSoftwareResampling = true;
            mAcqRequirements.SampleRate = forcedSampleRate;
            // Keeps the bins and record length from Apply, but replaces the sample rate and
            // doubles the sample count.
            mAcqRequirements.NumberOfSamples *= 2;
        }

        static long NextPowerOfTwo(long val)
        {
            // Returns the smallest power of two not below val. Values of 1 or less give 1, and
            // 1875 gives 2048.
            long i = 1; 
            while (i < val)
            {
                i <<= 1;
            }
            return i;
        }
    }
}
