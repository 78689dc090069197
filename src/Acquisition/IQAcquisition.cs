/*
 * Holds I/Q capture settings (sample rate, sample count, word size and baseband frequency)
 * together with its own averaging and channel-filter objects, and reports the limits that callers
 * may query. The constructor fixes the sample-rate range at 1 Hz to 200 MHz and takes the
 * sample-count limits from the caller. It then calls DefaultSettings, which writes the settings
 * through the validating setters. Validate does nothing.
 */
using System;
using Agilent.ModularInstruments.Core.Utility;
using Agilent.ModularInstruments.Receiver;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Acquisition
{
    [System.Runtime.InteropServices.ComVisible(false)]
    internal sealed class IQAcquisition : Acquisition, IIQAcquisition
    {
        private readonly PropertyLimits<int> mSampleLimits;
        private readonly PropertyLimits<double> mSampleRateLimits;
        private readonly PropertyLimits<double> mBasebandFrequencyLimit;
        private double mSampleRate;
        private int mSamples;

        /// <summary>
        /// Averaging, ChannelFilter and both limit fields must be assigned before DefaultSettings
        /// runs, because it dereferences the two objects and the SampleRate and Samples setters
        /// consult the limits.
        /// </summary>
        public IQAcquisition(PropertyLimits<int> sampleLimits)
        {
            Averaging = new IQAveraging();
            ChannelFilter = new ChannelFilter();
            SampleSize = SampleWordSize.FourByteIQInt16;

            mSampleRateLimits = new PropertyLimits<double>(1.0, 200.0e6);
            mSampleLimits = sampleLimits;

            mBasebandFrequencyLimit = new PropertyLimits<double>(0, 80e6);
            
            DefaultSettings();
        }

        #region IIQAcquisition

        public IIQAveraging Averaging { get; private set; }

        public IChannelFilter ChannelFilter { get; private set; }

        public void SampleRateLimits(out double Minimum, out double Maximum)
        {
            Minimum = mSampleRateLimits.Minimum;
            Maximum = mSampleRateLimits.Maximum;
        }

        /// <summary>
        /// For TwoByteReal the reported maximum is twice the licensed maximum, so 1000 becomes
        /// 2000; every other word size gets the maximum unchanged. No minimum is reported.
        /// </summary>
        public void SampleLimits(SampleWordSize SampleSize, out int Samples)
        {
            if (SampleSize == SampleWordSize.TwoByteReal)
            {
                Samples = mSampleLimits.Maximum * 2;

                return;
            }
            Samples = mSampleLimits.Maximum;

        }

        public void BasebandFrequencyLimits(out double Minimum, out double Maximum)
        {
            Minimum = mBasebandFrequencyLimit.Minimum;
            Maximum = mBasebandFrequencyLimit.Maximum;
        }

        public SampleWordSize SampleSize { get; set; }
        public double SampleRate
        {
            get
            {
                return mSampleRate;
            }
            set
            {
                // An out-of-range rate throws and leaves the previous rate in place.
                if (!mSampleRateLimits.IsValid(value))
                    throw new Exception("SampleRate is not valid");

                mSampleRate = value;
            }
        }

        public int Samples
        {
            get
            {
                return mSamples;
            }
            set
            {
                if (!mSampleLimits.IsValid(value) && (value < 1))
                    throw new Exception(string.Format("The number of Samples {0} is outside of the licensed sample limits of [{1},{2}]", value, mSampleLimits.Minimum, mSampleLimits.Maximum));

                mSamples = value;
            }
        }
        #endregion

        #region Acquisition

        public override void Validate()
        {
        }

        #region Defaults

        public override void DefaultSettings()
        {
            BasebandFrequency = 0.0;
            SampleRate = 50e6;
            // Order matters here. Samples is derived from the rate just set, 50e6 * 1e-3 = 50000,
            // and Averaging.Period below copies that count, so the averaging period also spans 1
            // ms.
            Samples = (int)(SampleRate * 1e-3); // step of 1ms
            SampleSize = SampleWordSize.FourByteIQInt16;

            // Averaging
            Averaging.Count = 10;
            Averaging.AveragingType = IQAveragingType.Vector;
            Averaging.Period = Samples;

            // ChannelFilter
            ChannelFilter.Alpha = 0;
            ChannelFilter.Bandwidth = 1.0;
            ChannelFilter.Shape = ChannelFilterShapes.None;
        }

        #endregion
        #endregion
    }
}
