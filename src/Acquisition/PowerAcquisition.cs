/*
 * Holds the settings of a power acquisition (bandwidth, duration and a channel filter) and
 * range-checks bandwidth and duration each time one is assigned. The caller supplies the bandwidth
 * and sample-count limits, while the duration and baseband frequency limits are fixed here. The
 * *Limits methods return those ranges through out parameters. Validate adds a check the setters
 * cannot make on their own: the sample count implied by duration and bandwidth together must fit
 * the sample limits.
 */
using Agilent.CalTest.ModuleWrapper;
using Agilent.ModularInstruments.Core.Utility;
using System;
using Agilent.ModularInstruments.Receiver;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Acquisition
{
    [System.Runtime.InteropServices.ComVisible(false)]
    internal sealed class PowerAcquisition : Acquisition, IPowerAcquisition
    {
        readonly PropertyLimits<double> mBwLimits;
        readonly PropertyLimits<int> mSampleLimits;
        readonly PropertyLimits<double> mDurationLimits;
        readonly PropertyLimits<double> mBasebandFrequencyLimit;

        double mBandwidth;
        double mDuration;

        public PowerAcquisition(PropertyLimits<double> bwlimits, PropertyLimits<int> sampleLimit)
        {
            // Created before DefaultSettings runs, because that method writes the filter's alpha,
            // bandwidth and shape.
            ChannelFilter = new ChannelFilter();
            mBwLimits = bwlimits;
            mSampleLimits = sampleLimit;
            mBasebandFrequencyLimit = new PropertyLimits<double>(0, 80e6);

            mDurationLimits = new PropertyLimits<double>(1e-9, 10);
            
            // Runs last because the Bandwidth and Duration setters check against the limits
            // assigned above. If the caller's bandwidth limits exclude 5e6, this constructor
            // throws.
            DefaultSettings();
        }

        public override void Validate()
        {
            // Samples needed = ceil(Duration × Bandwidth × 1.25). With the defaults, 1e-4 s × 5e6
            // Hz × 1.25 gives 625.
            int samples = (int)Math.Ceiling(Duration * Bandwidth * 1.25);
            if (!mSampleLimits.IsValid(samples))
            {
                throw new Exception(string.Format("The required number of samples based on Duration and Bandwidth exceeds the licensed memory"));
            }
        }

        public override void DefaultSettings()
        {
            Bandwidth = 5e6;
            BasebandFrequency = 0;
            Duration = 1e-4;
            ChannelFilter.Alpha = 0;
            ChannelFilter.Bandwidth = 1;
            ChannelFilter.Shape = Agilent.ModularInstruments.Receiver.ChannelFilterShapes.Root_Cosine;
        }

        public double Bandwidth
        {
            get { return mBandwidth; }
            set
            {
                if (!mBwLimits.IsValid(value))
                {
                    // The limits are printed in MHz, so a range of 1e6 to 40e6 shows as
                    // [1.0,40.0].
                    throw new Exception(string.Format("The Bandwidth value {0} is not in the valid range [{1:0.0},{2:0.0}] MHz.", value, mBwLimits.Minimum / 1e6, mBwLimits.Maximum / 1e6));
                }
                mBandwidth = value;
            }
        }

        public void BandwidthLimits(out double Minimum, out double Maximum)
        {
            Minimum = mBwLimits.Minimum;
            Maximum = mBwLimits.Maximum;
        }

        public ModularInstruments.Receiver.IChannelFilter ChannelFilter { get; private set; }

        public void DurationLimits(out double Minimum, out double Maximum)
        {
            Minimum = mDurationLimits.Minimum;
            Maximum = mDurationLimits.Maximum;
        }

        public void BasebandFrequencyLimits(out double Minimum, out double Maximum)
        {
            Minimum = mBasebandFrequencyLimit.Minimum;
            Maximum = mBasebandFrequencyLimit.Maximum;
        }

        public double Duration
        {
            get { return mDuration; }
            set
            {
                if (!mDurationLimits.IsValid(value))
                {
                    throw new Exception(string.Format("The Duration {0} is outside the limits [{1:0.0e0},{2:0.#}] seconds", value, mDurationLimits.Minimum, mDurationLimits.Maximum));
                }
                mDuration = value;
            }
        }
    }
}
