/*
 * Adapts a receiver module and its instrument driver to an IQ waveform analyzer interface, with
 * FFT-based trace acquisition. Most settings forward to the receiver hardware and call Apply at
 * once; a few, such as AutoRange, AveragingOn and VideoTriggerLevel, are only stored here and are
 * read later. A measurement acquires mFFTSize raw bins through GetTraceDataFromIQData and
 * optionally averages them in mRawTraceData. It then copies the centre mSpanScale fraction into
 * mTraceData, which the marker, peak and band-power members read. mMeasuring, mAbortMeasure and
 * mMeasureCompleteEvent are shared between a measuring thread and callers of ReadTrace and
 * RestartMeasurement.
 */
using Agilent.MimeVia.ModuleDriver.TRxModule.Receiver;
using Agilent.ModularInstruments.Core.Utility;


using Agilent.ModularInstruments.M9214.MoonstoneAPI;


using Agilent.MimeVia.ModuleDriver.TRxModule;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.FactoryDrivers;
using System;
using System.Linq;
using System.Threading;
using Agilent.Etms.MeasurementDrivers.Interfaces;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.FactoryDrivers
{
    public class TRxModuleIqWfmAnalyzerImplement : IIqWaveformAnalyzer, IDisposable
    {
        #region Private Members
        /// <summary>
        /// Raw bins per acquisition; with mSpanScale 0.8 the default 512 yields 409 kept trace
        /// points, because 409.6 is truncated.
        /// </summary>
        int mFFTSize = 512;
        /// <summary>
        /// Fraction of the FFT bins kept as the trace; the acquisition bandwidth is Span /
        /// mSpanScale, so Span maps onto these central bins.
        /// </summary>
        double mSpanScale = 0.8;
        int mNumAverages = 1;
        private string mIfPath = "";

        double[] mTraceData; // Measured data.
        double[] mRawTraceData; // Raw data from measurement.

        bool mAdcDitherAuto;
        bool mAutoRange;
        int mAverageCount;
        PropertyLimits<int> mLimitsAverageNumber;
        bool mAveragingOn;
        double mMarkerFrequency = 1e9;
        bool mBandMarkerOn;
        double mBandMarkerStart;
        double mBandMarkerStop;
        /// <summary>
        /// Set at the end of MeasureTraceData and waited on by WaitForMeasureComplete; as an
        /// AutoResetEvent it stays signalled until one wait consumes it.
        /// </summary>
        readonly AutoResetEvent mMeasureCompleteEvent = new System.Threading.AutoResetEvent(false);
        /// <summary>
        /// True only between DoMeasure starting a thread and MeasureTraceData finishing; ReadTrace
        /// and RestartMeasurement block on the event while it is true.
        /// </summary>
        bool mMeasuring;
        /// <summary>
        /// Polled only inside the averaging loop of MeasureTraceData, so an abort takes effect
        /// between averages and not during a single acquisition.
        /// </summary>
        bool mAbortMeasure;
        bool mSweepContinuous = true;
        bool m_Overload;
        bool m_MeasDone;
       

        private ReceiverModule mReceiverModule;
        private TRxModuleInstrumentDriver m_InstrumentDriver; 


        private string mTriggerType = "IMM";
        private double mVideoTriggerLevel = -100;


        #endregion


        #region Constructor
        public TRxModuleIqWfmAnalyzerImplement(ModularInstruments.Receiver.IReceiver receiverModule, TRxModuleInstrumentDriver instrumentDriver)
        {
            // The as cast yields null when the receiver is not a ReceiverModule, and every
            // hardware-backed member would then throw NullReferenceException.
            mReceiverModule = receiverModule as ReceiverModule;

            mRawTraceData = new double[mFFTSize];
            // Length must match MeasurePoints and the copy range in GetTraceDataFromRawData; with
            // 512 bins this is 409.
            mTraceData = new double[(int)(mFFTSize * mSpanScale)];
           
            // NumAverages is clipped into this range of 1 to 8192.
            mLimitsAverageNumber = new PropertyLimits<int>(1, 8192);
            m_InstrumentDriver = instrumentDriver;
        }
        #endregion


        #region Public Properties
        public int FFTSize
        {
            get
            {
                return mFFTSize;
            }

            set
            {
                // Reallocating both arrays discards the previous trace, so markers read zeros
                // until the next measurement.
                mFFTSize = value;
                mRawTraceData = new double[mFFTSize];
                mTraceData = new double[(int)(mFFTSize * mSpanScale)];
            }
        }

        /// <summary>
        /// Uses the same truncation as the mTraceData length, so marker indices line up with trace
        /// points.
        /// </summary>
        public int MeasurePoints { get { return (int)(FFTSize * mSpanScale); } }

        public bool AdcDitherAuto
        {
            get
            {
                return mAdcDitherAuto;
            }
            set
            {
                // Only stored here; AdcDitherState is the member that writes the digitizer.
                mAdcDitherAuto = value;
            }
        }

        public bool AdcDitherState
        {
            get
            {
                return mReceiverModule.Digitizer.DitherEnable;
            }
            set
            {
                mReceiverModule.Digitizer.DitherEnable = value;
                // Each hardware setter calls Apply right away, so every property write reaches the
                // module on its own.
                mReceiverModule.Digitizer.Apply();
            }
        }

        public bool AttenAuto
        {
            get
            {
                return mReceiverModule.DownConverter.AutoAttenuation;
            }

            set
            {
                mReceiverModule.DownConverter.AutoAttenuation = value;
                mReceiverModule.DownConverter.Apply();
            }
        }

        public int Attenuation
        {
            get
            {
                return (int)mReceiverModule.FEGainState;
            }
            set
            {
                // Also driven by AutoRangeFeGain, which writes values from -44 up to 8.
                mReceiverModule.FEGainState = value;
                mReceiverModule.Apply();
            }
        }

        public string AutoAlign
        {
            get
            {
                return "OFF";
            }
            set
            {
                // Only "OFF" is accepted; any other value, including different casing, throws.
                if (value != "OFF")
                {
                    throw (new Exception("AutoAlign is not supported."));
                }
            }
        }

        public bool AutoRange
        {
            get
            {
                return mAutoRange;
            }
            set
            {
                mAutoRange = value;
            }
        }

        public bool AveragingOn
        {
            get
            {
                return mAveragingOn;
            }
            set
            {
                mAveragingOn = value;
            }
        }

        public bool BandMarkerOn
        {
            get
            {
                return mBandMarkerOn;
            }
            set
            {
                mBandMarkerOn = value;
            }
        }

        public double DigIfBw_kHz
        {
            get
            {
                // The channel filter bandwidth is held as a fraction of the sample rate, so the
                // kHz value read back follows any later sample-rate change.
                return mReceiverModule.Digitizer.Channels[0].ChannelFilter.Bandwidth * mReceiverModule.Digitizer.Channels[0].SampleRate / 1e3;
            }
            set
            {
                // Converts kHz to a fraction of the current sample rate; for example, 100 kHz at a
                // 50e6 rate stores 0.002.
                mReceiverModule.Digitizer.Channels[0].ChannelFilter.Bandwidth = (value * 1e3) / mReceiverModule.Digitizer.Channels[0].SampleRate;
                mReceiverModule.Digitizer.Apply();
            }
        }

        public string FrequencyReference
        {
            get
            {
                // Both accessors throw, so callers must not touch this property.
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public double Frequency_MHz
        {
            get
            {
                return mReceiverModule.Frequency / 1e6;
            }
            set
            {
                // The receiver works in Hz, so MHz is scaled by 1e6 both ways.
                mReceiverModule.Frequency = value * 1e6;
                mReceiverModule.Apply();
            }
        }

        public string IfPath
        {
            get
            {
                // The latch is read only while nothing is cached; after a set or a first read, the
                // cached string is returned without asking the hardware again.
                if (mIfPath == "")
                {
                    // Latch values 0 to 3 map to the four path names below; any other value
                    // throws.
                    int filter = Convert.ToInt32(m_InstrumentDriver.ReadLatch("Receiver IfFilter"));
                    switch (filter)
                    {
                        case 0:
                            mIfPath = "B160M";
                            break;
                        case 1:
                            mIfPath = "B80M";
                            break;
                        case 2:
                            mIfPath = "B40M";
                            break;
                        case 3:
                            mIfPath = "B15M";
                            break;
                        default:
                            throw (new Exception("Dut returns invalid IF path"));
                    }
                }

                return mIfPath;
            }
            set
            {
                const string latchName = "Receiver IfFilter";
                // The string is cached before the latch write, and the getter later returns it as
                // it is.
                mIfPath = value;

                switch (mIfPath)
                {
                    case "B160M":
                        m_InstrumentDriver.WriteLatch(latchName, 0);
                        break;
                    case "B80M":
                        m_InstrumentDriver.WriteLatch(latchName, 1);
                        break;
                    case "B40M":
                        m_InstrumentDriver.WriteLatch(latchName, 2);
                        break;
                    case "B15M":
                        m_InstrumentDriver.WriteLatch(latchName, 3);
                        break;
                    default:
                        throw (new Exception("Invalid IF path setting"));
                }
            }
        }

        public double MarkerFrequency
        {
            get
            {
                return mMarkerFrequency;
            }
            set
            {
                // Clamps into the displayed span; for example, with centre 5800 MHz and span 40
                // MHz, a request for 5830 MHz is stored as 5820 MHz.
                mMarkerFrequency = Math.Min(StopFrequency, Math.Max(value, StartFrequency));
            }
        }

        public double MarkerPower
        {
            get
            {
                // With the band marker on, the value is the integrated band power from
                // GetBandPower instead of a single point.
                if (BandMarkerOn == true)
                    return GetBandPower();
                else
                {
                    // Rounds to the nearest trace point; for example, a marker at the centre gives
                    // (20/40)*409 + 0.5 = 205 after Floor, and the index is then clamped into the
                    // array.
                    int index = (int)Math.Floor((((MarkerFrequency - StartFrequency) / Span) * MeasurePoints) + 0.5);
                    return mTraceData[Math.Max(0, Math.Min(index, mTraceData.Length - 1))];
                }
            }
        }

        /// <summary>
        /// the maximum power in the trace
        /// </summary>
        public double PeakPower
        {
            get
            {
                // Reads the last trace without measuring again.
                return mTraceData.Max();
            }
        }


        public double MeanPower_dBm
        {
            get
            {
                // Despite the name, the value returned is the largest trace point, and in
                // continuous mode every read first takes a new trace.
                if (mSweepContinuous == true)
                    // If continuous, then measure the new trace every time this value is retrieved.
                    MeasureTraceData();
                return mTraceData.Max();
            }
        }

        public double MeasTime_ms
        {
            set
            {
                // Sample rate follows from the span; for example, a 40 MHz span gives 50e6, so 2
                // ms yields a block size of 100000 + 1 = 100001.
                double mDigSampleRate = Span / mSpanScale;
                int mBlockSize = (int)(value * mDigSampleRate / 1000) + 1; ;
                mReceiverModule.Digitizer.Channels[0].BlockSize = mBlockSize;
            }
        }

        public int NumAverages
        {
            get
            {
                return mNumAverages;
            }
            set
            {
                // Out-of-range counts are clipped, not rejected.
                value = mLimitsAverageNumber.Clip(value);
                mNumAverages = value;
            }
        }


        public double PkToMeanPower_dB
        {
            get
            {
                // The first term is read before MeanPower_dBm runs; in continuous mode
                // MeanPower_dBm takes a new trace, so the two terms can come from different
                // acquisitions.
                return mTraceData.Max() - MeanPower_dBm;
            }
        }


        /// <summary>
        /// Stored only; nothing in this class reads it.
        /// </summary>
        public double ReferenceLevel_dBm { get; set; }


        public bool SweepContinuous
        {
            get
            {
                return mSweepContinuous;
            }
            set
            {
                mSweepContinuous = value;
            }
        }


        /// <summary>
        /// Access to the live status of the internal Trigger Continuous state.
        /// </summary>
        public bool TrigCont
        {
            get
            {
                // Shares mSweepContinuous with SweepContinuous, so setting either changes both.
                return mSweepContinuous;
            }
            set
            {
                mSweepContinuous = value;
            }
        }

        /// <summary>
        /// The power of unit length of the display scale, referenced to 50ohms. 
        /// This command has no meaning to FFT mode.
        /// </summary>
        public double YScale_dB
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }


        internal double Span
        {
            // The downconverter IF bandwidth in Hz serves as the span of the trace, centred on the
            // receiver frequency.
            get { return mReceiverModule.DownConverter.IFBandwidth; }
        }

        internal double CenterFrequency
        {
            get { return mReceiverModule.Frequency; }
        }


        internal double StartFrequency
        {
            // For example, centre 5800e6 Hz and span 40e6 Hz give start 5780e6 Hz and stop 5820e6
            // Hz.
            get { return CenterFrequency - Span / 2.0; }
        }

        internal double StopFrequency
        {
            get { return CenterFrequency + Span / 2.0; }
        }


        #endregion


        #region Public Methods

        public void Reset()
        {
            // Resets only the settings held in this class and does not touch the hardware; setting
            // FFTSize also clears the trace arrays.
            FFTSize = 512;
            AdcDitherAuto = true;
            AutoRange = false;
            AveragingOn = false;
            BandMarkerOn = false;
            NumAverages = 100;
            SweepContinuous = true;
        }


        /// <summary>
        /// Equivalent to the IBW IQ waveform ModePreset
        /// </summary>
        public void ModePreset()
        {
            // Resets the receiver first, then reapplies each setting, applying as it goes.
            mReceiverModule.Reset();

            BurstAbsTriggerLevel = 0;
            DigIfBw_kHz = 100;
            Frequency_MHz = 5800;
            IfPath = "B40M";
            // Only stored; it reaches the digitizer when TriggerType is next set to "VID".
            VideoTriggerLevel = -25;
            // Sets the span to 40 MHz, which fixes StartFrequency, StopFrequency and the
            // acquisition bandwidth.
            mReceiverModule.DownConverter.IFBandwidth = (double)40e6;
            mReceiverModule.Apply();

            m_InstrumentDriver.WriteLatch("Receiver_UseShiftIF", 0);
        }

        public void MarkerSetBand(double start, double stop)
        {
            // Both ends are clamped into the span but not ordered; GetBandPower swaps them when
            // stop lies below start.
            mBandMarkerStart = Math.Min(StopFrequency, Math.Max(start, StartFrequency));
            mBandMarkerStop = Math.Min(StopFrequency, Math.Max(stop, StartFrequency));
        }


        public void RestartMeasurement()
        {
            // Raises the abort flag and waits for the running thread, which stops at its next
            // averaging step; without averaging the wait lasts for the whole acquisition.
            if (mMeasuring == true)
            {
                mAbortMeasure = true;
                WaitForMeasureComplete();
            }
            // Runs on the calling thread, so this method returns only after the new trace is
            // built.
            InitiateMeasurement();
        }


        public void RunAlignment(String AlignmentName)
        {
            // Runs the first calibration whose name matches exactly; if none matches, nothing
            // happens.
            foreach (Cal.Common.BaseCal receiverCalibrationComponent in mReceiverModule.CalModel)
            {
                if (receiverCalibrationComponent.Name == AlignmentName)
                {
                    mReceiverModule.ReceiverCalibrationModel.RunSingleAlignment(receiverCalibrationComponent.ID, mReceiverModule.TransceiverModule.GetCalibrationObject() as Cal.Common.Calibration, 0);
                    break;
                }
            }
        }
        public void RunAlignment(int AlignmentID)
        {
            mReceiverModule.ReceiverCalibrationModel.RunSingleAlignment(AlignmentID, mReceiverModule.TransceiverModule.GetCalibrationObject() as Cal.Common.Calibration, 0);
        }
        #endregion


        #region Private Methods
        void AutoRangeFeGain()
        {
            // The delta threshold that chooses between the low-gain and high-gain branches.
            int autoRangeThresholdDb = 46;
            int fegain;
            double deltadb;

            // Disable the RF attenuation calibration during auto-range.
            m_InstrumentDriver.WriteLatch("Receiver UseRfCorrection", 0);

            // The setter applies this gain to the hardware before the trial measurement.
            Attenuation = -44;
            MeasureTraceData();

            // Reads the trace maximum, and in continuous mode measures once more first.
            double m_MeanPower = MeanPower_dBm;

            // Reference level in dBm that the gain step is computed from.
            double m_MaxPower = -10;

            deltadb = m_MaxPower - m_MeanPower;
            if (deltadb < autoRangeThresholdDb)
            {
                // Rounds (delta - 1) to an even step with banker's rounding; for example, measured
                // -40 gives delta 30, 29/2 = 14.5 rounds to 14, the step is 28 and the gain
                // becomes -16.
                deltadb = 2.0 * Math.Round((deltadb - 1.0) / 2.0);
                fegain = -44 + (int)deltadb;
                // Caps the low-gain branch at -8.
                if (fegain > -8) fegain = -8;
                Attenuation = fegain;
                m_InstrumentDriver.WriteLatch("Receiver UseRfCorrection", 1);
            }
            else
            {
                // Large headroom moves to the high-gain range and measures again at gain 2.
                Attenuation = 2;
                MeasureTraceData();

                m_MeanPower = MeanPower_dBm;
                deltadb = m_MaxPower - m_MeanPower;
                deltadb = 2.0 * Math.Round((deltadb-1) / 2.0);

                // For example, measured -70 gives delta 60, 59/2 = 29.5 rounds to 30, the gain
                // becomes 62 and the cap sets it to 8.
                fegain = 2 + (int)deltadb;
                if (fegain > 8) fegain = 8;
                Attenuation = fegain;
                m_InstrumentDriver.WriteLatch("Receiver UseRfCorrection", 1);

            }
        }

        /// <summary>
        /// Initiate measurment of the trace.
        /// </summary>
        public void InitiateMeasurement()
        {
            // Auto-ranging runs its own measurements before the final one.
            if (AutoRange == true)
            {
                this.AutoRangeFeGain();
            }

            MeasureTraceData();
        }

        /// <summary>
        /// Reads the most recent measurement trace.  This will block if a measurement is currently being made.
        /// </summary>
        /// <returns>Power values as {double}.</returns>
        public double[] ReadTrace()
        {
            // Wait for the measurement to complete
            if (mMeasuring == true)
                WaitForMeasureComplete();

            // Returns a copy, so callers cannot change the trace the markers read.
            return (double[])mTraceData.Clone();
        }

        private void DoMeasure()
        {
            // The flag and the event reset come before Start, so a waiter cannot see a stale
            // signal or an unset flag.
            Thread thread = new Thread(MeasureTraceData);
            mMeasuring = true;
            mMeasureCompleteEvent.Reset();
            thread.Start();
        }


        private void MeasureTraceData()
        {
            // The first acquisition seeds the average, which is why the count starts at 1 and the
            // loop adds NumAverages - 1 more.
            mRawTraceData = GetTraceDataFromIQData(mFFTSize);

            if (AveragingOn == true)
            {
                mAverageCount = 1;
                while (mAverageCount < NumAverages)
                {
                    if (mAbortMeasure == true)
                    {
                        // Builds the trace from the averages gathered so far and releases waiters
                        // before returning.
                        mAbortMeasure = false;
                        mMeasuring = false;
                        GetTraceDataFromRawData();
                        mMeasureCompleteEvent.Set();
                        return;
                    }

                    double[] traceTemp = GetTraceDataFromIQData(mFFTSize);

                    for (int i = 0; i < mRawTraceData.Length; i++)
                    {
                        // Running mean of the stored values; for example, with count 1, old -50
                        // and new -40 give -45.
                        mRawTraceData[i] = ((mRawTraceData[i] * mAverageCount) + traceTemp[i]) / (mAverageCount + 1);
                    }

                    mAverageCount++;
                }
            }

            GetTraceDataFromRawData();

            mMeasuring = false;
            // Also set when this method runs synchronously, so the event may be left signalled for
            // a later wait.
            mMeasureCompleteEvent.Set();
        }


        private void GetTraceDataFromRawData()
        {
            // Centres the kept points; for 512 bins, start = Floor(51.2 + 0.5) = 51 and end = 460,
            // so raw bins 51 to 459 are copied.
            int start = (int)Math.Floor((mFFTSize * (1.0 - mSpanScale) / 2.0) + 0.5);
            int end = start + mTraceData.Length;

            // copy logging points to mTraceData
            for (int i = start, j = 0; i < end; i++, j++)
            {
                mTraceData[j] = mRawTraceData[i];
            }
        }


        private double[] GetTraceDataFromIQData(int length)
        {
            // The simulated path fills mFFTSize points rather than length; the two are equal in
            // every call shown here.
            double[] rawTraceData = new double[length];

            try
            {
                // Stays false if acquisition throws; statusOperCond reports this flag.
                m_MeasDone = false;
                // if in the simulator, fetch simulated trace data
                if (mReceiverModule.IsSimulated)
                    mReceiverModule.GetSimulatedData(ModularInstruments.AcquisitionDataType.Complex, mFFTSize, ref rawTraceData);
                else
                {
                    // Widens the acquisition so Span covers the central mSpanScale of the bins;
                    // for example, 40 MHz becomes 50 MHz.
                    double bandwidth = Span / mSpanScale;

                    // there will be an exception from within the receiver module to set PeakCountOverLimit true if any of the IQ values were at 1.0+j1.0. We don't care.  
                    mReceiverModule.GetTraceData(length, ref rawTraceData, ref m_Overload, bandwidth, true);
                }
                m_MeasDone = true;
            }
            catch
            {
                // Errors during acquisition leave the trace data as it is and are not reported.
                rawTraceData = mRawTraceData;
            }

            // After a failure the array returned is mRawTraceData itself, so in the averaging loop
            // each element averages with itself and stays the same.
            return rawTraceData;
        }

        private void WaitForMeasureComplete()
        {
            mMeasureCompleteEvent.WaitOne();
        }



        private double GetBandPower()
        {
            // Indices are truncated here, whereas MarkerPower rounds them.
            int startIndex = (int)((mBandMarkerStart - StartFrequency) / Span * MeasurePoints);
            int stopIndex = (int)((mBandMarkerStop - StartFrequency) / Span * MeasurePoints);

            if (stopIndex < startIndex)
            {
                int temp = startIndex;
                startIndex = stopIndex;
                stopIndex = temp;
            }

            startIndex = Math.Max(0, startIndex);
            // If clamping leaves start above stop, the sum stays 0 and Math.Log10 returns negative
            // infinity.
            stopIndex = Math.Min(mTraceData.Length - 1, stopIndex);

            double tempPower = 0;
            for (int i = startIndex; i <= stopIndex; i++)
            {
                // Sums in linear power; for example, two points at -30 add to 2e-3, which is about
                // -27 dB.
                tempPower += Math.Pow(10, mTraceData[i] / 10);
            }

            double irbw = 3.822108760;
            // Subtracts the irbw constant as a fixed offset of about 5.82 dB, so the example above
            // gives about -32.82.
            return 10 * Math.Log10(tempPower) - (10 * Math.Log10(irbw));
        }

        #endregion


        #region Added for ET Backwards Compatibility
        public bool OverloadCond
        { get { return m_Overload; } }

        public double BurstAbsTriggerLevel
        {
            get
            {
                return mReceiverModule.DownConverter.RfTriggerPower;
            }
            set
            {
                mReceiverModule.DownConverter.RfTriggerPower = value;
                // Applies immediately; the "RFB" trigger setup reads this value back into the
                // downconverter.
                mReceiverModule.Apply();
            }
        }

        public string TriggerType
        {
            get
            {
                return mTriggerType;
            }
            set
            {
                // Only "IMM", "RFB" and "VID" are accepted; the stored type changes only after
                // setup succeeds, and one Apply follows.
                switch (value)
                {
                    case "IMM":
                        mReceiverModule.Digitizer.Channels[0].TriggerSource = Boards.Digitizer.TriggerSources.Auto;
                        break;
                    case "RFB":
                        mReceiverModule.Digitizer.Channels[0].TriggerSource = Boards.Digitizer.TriggerSources.Trigger3;
                        mReceiverModule.DownConverter.UseRfTrigger = true;
                        mReceiverModule.DownConverter.RfTriggerEnable = true;
                        mReceiverModule.DownConverter.RfTriggerPower = BurstAbsTriggerLevel;
                        const int triggerID = 2;    // Trigger 3
                        ModularInstruments.Trigger.ICoreTrigger trigger = mReceiverModule.GetTrigger(triggerID);

                        trigger.Direction = ModularInstruments.Trigger.TriggerDirection.Output;
                        trigger.OutputPortSource = ModularInstruments.Trigger.TriggerSource.RfPowerAboveAbsoluteThreshold;
                        trigger.Enabled = true;
                        trigger.Duration = 1e-6; // Set T0 to 1uS regardless of triggering rate
                        trigger.Polarity = TranslateTriggerSlope(mReceiverModule.Digitizer.Channels[0].TriggerSlope);
                        trigger.Apply();
                        break;
                    case "VID":
                        mReceiverModule.Digitizer.Channels[0].TriggerSource = Boards.Digitizer.TriggerSources.Magnitude;
                        // Converts the dBm level to a fraction of full scale; for example, level
                        // -25 with input level 0 gives 0.01778 / 0.3162, or about 0.0562.
                        double t = Math.Pow(10, (mVideoTriggerLevel - 10) / 20);
                        double RmsFullScale = Math.Pow(10, (mReceiverModule.ActualRfInputLevel - 13.01) / 20) * Math.Sqrt(2);  // Derated 13.01 dB in M9214 FW 5.24.00 behind ADC derates
                        double triggerVoltageLevel = t / RmsFullScale;    // 0dBm = 1V, 1 V for Magnitude trigger = FullScale IQ with an 8703A testing at specific input level
                        mReceiverModule.Digitizer.Channels[0].TriggerLevel = triggerVoltageLevel;  
                        double hysteresis = 0.000625; // short term patch to reduce hysteresis from 3dB to 0.05dB
                        mReceiverModule.Digitizer.Channels[0].TriggerHysteresis = hysteresis;
                        break;
                    default:
                        throw ((new Exception(string.Format("Undefined Trigger Type: {0}", value))));
                }
                mTriggerType = value;
                mReceiverModule.Apply();
            }
        }

        private ModularInstruments.Trigger.TriggerPolarity TranslateTriggerSlope(Agilent.ModularInstruments.M9214.MoonstoneAPI.TriggerSlopes arg)
        {
            // Any slope other than Negative maps to ActiveHigh.
            switch (arg)
            {
                case TriggerSlopes.Positive:
                    return ModularInstruments.Trigger.TriggerPolarity.ActiveHigh;
                case TriggerSlopes.Negative:
                    return ModularInstruments.Trigger.TriggerPolarity.ActiveLow;
                default:
                    return ModularInstruments.Trigger.TriggerPolarity.ActiveHigh;
            }
        }

        public double VideoTriggerLevel
        {
            get
            {
                return mVideoTriggerLevel;
            }
            set
            {
                // Stored only; setting TriggerType to "VID" again is needed to reach the hardware.
                mVideoTriggerLevel = value;
            }
        }


        public bool statusOperCond
        { get { return m_MeasDone; } }


        public void OperationComplete()
        {
            // The wait limit of 2000 is passed to the instrument driver.
            m_InstrumentDriver.OperationComplete(2000);
        }

        public void Dispose()
        {
            // Drops the references, so any later use of hardware-backed or trace members throws
            // NullReferenceException.
            mTraceData = null;
            mRawTraceData = null;
            mLimitsAverageNumber = null;
            mReceiverModule = null;
            m_InstrumentDriver = null;
        }

        public int Timeout_ms
        {
            get
            {
                // Both accessors throw, so callers must not touch this property.
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }
        #endregion
    }
}
