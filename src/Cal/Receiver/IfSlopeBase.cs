/*
 * Measures the IF response of a receiver against a chirp played by a looped-back source, once per
 * configured IF output filter, band and frequency. Measurement sets up the source and the receiver
 * once, then walks FrequenciesConfigure; for each filter the list form of Align flattens the band
 * and frequency lists, and the per-band Align retunes both modules and calls Process. Process
 * calls Spectrum, which captures averaged IQ, runs an FFT, calls the abstract DecimateSpec, swaps
 * the spectrum halves, samples it and hands it to the abstract per-filter Process. Derived classes
 * supply the correction setups, decimation and processing. They can hook in through BeforeDone,
 * AfterDone and AfterAllDone. IqList, slopeList, iffilterSB and collter gather data as it runs,
 * and the Save, SaveMore and Plot levels decide what is saved or plotted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Agilent.ModularInstruments.Core.Settings;
using Agilent.MimeVia.ModuleDriver.TRxModule.Receiver;
using Agilent.MimeVia.ModuleDriver.TRxModule.Source;
using Agilent.ModularInstruments.Core.DspLib;
using Agilent.CalTest.ModuleCommon.Properties;
using Agilent.ModularInstruments;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Source;
using Agilent.MimeVia.ModuleDriver.TRxModule.Modules.Cal.Common;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Digitizer;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.DownConverter;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Modulator;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio;
using Agilent.ModularInstruments.Trigger;
using Agilent.ModularInstruments.Core.Events;
using Agilent.ModularInstruments.Core.Utility;
using System.Diagnostics;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    /// <summary>
    /// Get either ifslope or ifatt
    /// </summary>
    internal abstract class IfSlopeBase
    {
        #region {Abastract}

        /// <summary>
        /// Header
        /// </summary>
        public abstract string Header { get; }

        /// <summary>
        /// Receiver Setup
        /// </summary>
        internal abstract void ReceiverCorrectionSetup();

        /// <summary>
        /// Source Setup
        /// </summary>
        internal abstract void SourceCorrectionSetup();

        /// <summary>
        /// Spectrum Decimation
        /// </summary>
        internal abstract Complex[] DecimateSpec(Complex[] iq);

        /// <summary>
        /// Data Process
        /// </summary>
        internal abstract double[] Process(double[] spectrum, IfOutputFilters filter);

        #endregion
        #region {Properties}

        /// <summary>
        /// When true, SourceSetup locks the source RF channel and copies the path, attenuator and
        /// IQ drive settings from the default channel table for the current frequency, instead of
        /// deriving the drive from the scaling level.
        /// </summary>
        public bool SourceRFChannelDefault
        {
            get;
            set;
        }

        /// <summary>
        /// Setting plot option
        /// </summary>
        public int Plot
        {
            get;
            set;
        }

        /// <summary>
        /// Setting save option
        /// </summary>
        public int Save
        {
            get;
            set;
        }

        /// <summary>
        /// Exec
        /// </summary>
        public AlignMgr exec
        {
            get;
            set;
        }

        /// <summary>
        /// Cal
        /// </summary>
        public BaseCal theCal
        {
            get;
            set;
        }

        /// <summary>
        /// Path provider handed to the TextDataSaver in SaveResult.
        /// </summary>
        public IGetFileNameWithLocalPath Pather
        {
            get;
            set;
        }

        /// <summary>
        /// Enables the extra IF attenuation offset that the per-band Align applies when a band
        /// carries an IFAttIndex above -1.
        /// </summary>
        public bool UseExtraIFatt
        {
            get;
            set;
        }

        /// <summary>
        /// Turn on temperature correction
        /// </summary>
        public bool UseTemperatureCorrection
        {
            get;
            set;
        }

        /// <summary>
        /// Frequency settings by filter
        /// </summary>
        public Dictionary<IfOutputFilters, BandsAlignmentData> FrequenciesConfigure
        {
            get;
            set;
        }

        /// <summary>
        /// Filter settings by filter
        /// </summary>
        public Dictionary<IfOutputFilters, IFSlopeFilterConfigure> FilterConfigure
        {
            get;
            set;
        }

        /// <summary>
        /// Whether to save more data
        /// </summary>
        public bool SaveMore
        {
            get;
            set;
        }
        /// <summary>
        /// Maps each filter key to its slot in the array returned by Measurement, so it must give
        /// indices below the FilterSum passed there.
        /// </summary>
        public IfoutputFilterToIndexMethods IfFilter2IndexMethod { get; set; }

        /// <summary>
        /// Overall rms power levels
        /// </summary>
        private double mOverAllscallingLevel;

        /// <summary>
        /// Tx power level
        /// </summary>
        public double TxPower
        {
            get;
            set;
        }

        /// <summary>
        /// Rx power level
        /// </summary>
        public double RxPower
        {
            get;
            set;
        }

        public bool GotResponse
        {
            get;
            set;
        }

        public bool WithShifIF
        {
            get;
            set;
        }
        #endregion

        #region {Fields}

        /// <summary>
        /// Receiver that captures the looped-back chirp; Measurement resets it when the run
        /// completes.
        /// </summary>
        protected ReceiverModule mReceiver;

        protected SourceModule mSource;

        /// <summary>
        /// Capture length
        /// </summary>
        protected int mCaptureLength;

        /// <summary>
        /// Passed by ref to ChirpUtil.Chirp, so its value after SourceSetup may differ from the
        /// constructor value; it is also the number of points Spectrum returns.
        /// </summary>
        protected int mChirpLength;

        /// <summary>
        /// Average Number
        /// </summary>
        private int mAverageNumber;
        /// <summary>
        /// Average Number
        /// </summary>
        public int AverageNumber
        {
            get { return mAverageNumber; }
            set { mAverageNumber = value; }
        }

        /// <summary>
        /// Shared by the source chirp setup, the digitizer and the frequency step in DecimateByBW.
        /// </summary>
        protected double mSampleRate;

        protected Complex[] mArbSignal;

        /// <summary>
        /// Progress
        /// </summary>
        protected double Progress;

        /// <summary>
        /// Progress Per Iteration
        /// </summary>
        protected double ProgressPerIteration;

        /// <summary>
        /// Raw captures from CaptureData, kept only when Save is above -1 and cleared at the start
        /// of each filter.
        /// </summary>
        protected List<Complex[]> IqList;

        /// <summary>
        /// Mixed record for saving: the per-frequency results from Align and, with SaveMore, the
        /// real and imaginary captures plus the intermediate spectra from Spectrum, in capture
        /// order.
        /// </summary>
        protected List<double[]> slopeList;

        /// <summary>
        /// Alignment Status
        /// </summary>
        protected bool mStatus;

        /// <summary>
        /// Alignment Status
        /// </summary>
        public bool Status
        {
            get { return mStatus; }
        }

        protected string mInformation;

        public string Information
        {
            get { return mInformation; }
        }

        /// <summary>
        /// The collctor for save more data
        /// </summary>
        protected IfAttCollector collter;

        /// <summary>
        /// One line per measured frequency when Save is above 1, holding band index, receiver
        /// frequency in MHz and filter; written out by Measurement.
        /// </summary>
        protected StringBuilder iffilterSB;
        #endregion

        /// <summary>
        /// The sample rate is set just below 200 MHz by one part in mAverageNumber*mCaptureLength:
        /// with 1024 and 2048 that is 1/2097152, so about 95.37 Hz lower.
        /// </summary>
        public IfSlopeBase(SourceModule source, ReceiverModule receiver)
        {
            mReceiver = receiver;
            mSource = source;
            mCaptureLength = 2048;
            mChirpLength = 512;
            mAverageNumber = 1024;
            mSampleRate = 200000000.0 * (1.0 - 1.0 / (mAverageNumber * mCaptureLength));
            mOverAllscallingLevel = 0.4;

            Save = -1;
            SaveMore = false;

            Progress = 0;
            ProgressPerIteration = 0;
            IqList = new List<Complex[]>();
            slopeList = new List<double[]>();
            mStatus = false;
            mInformation = string.Empty;

            Plot = -1;
            TxPower = 0;
            RxPower = -20;
            GotResponse = false;
            WithShifIF = false;
            collter = new IfAttCollector();
            iffilterSB = new StringBuilder();
        }

        #region {Private Function}

        /// <summary>
        /// Setup for Source
        /// </summary>
        private void SourceSetup()
        {
            // Reset first so that settings from an earlier run do not carry into the chirp setup.
            mSource.Reset();

            mSource.PowerLevel = TxPower;
            mArbSignal = ChirpUtil.Chirp(4, ref mChirpLength, 2048);
            TxAlignUitl.SetupForChirpMeas(mSource, 1, false, mSampleRate,
                                          _AlignBW._200MHz,
                                          mArbSignal);

            // Milli-dB that the scaling level sits above the channel level, truncated to int; for
            // example, a channel level of 0.8 gives 20*log10(0.5)*1000, about -6020, so the drive
            // below becomes 6020.
            int MaxISqureMag = (int)(20 * Math.Log10(mOverAllscallingLevel / mSource.BBG.Channels[0].Level) * 1000);
            if (SourceRFChannelDefault)
            {
                mSource.RfChannelLock = true;
                var att= TxDefaultChannel.QueryChannelSetting(mSource.Frequency, false);
                mSource.Modulator.OutputChannel = att.AMP7 ? eOutputChannel.Low : eOutputChannel.High;
                mSource.RFIO.SrcHiPwrPath = att.AMP9 ? RFIOSrcPath.PreAmp : RFIOSrcPath.Power15;
                mSource.Modulator.ATT1 = att.Att1_Bypass;
                mSource.Modulator.ATT2 = att.Att2_Bypass;
                mSource.Modulator.ATT3_4 = att.Att3x_Bypass;
                mSource.RFIO.Att5 = att.Att5_Bypass;
                mSource.RFIO.Att6 = att.Att6_Bypass;
                mSource.IQDriveLevel_nmdB = (int)(att.IQDrive * -1000);
            }
            else
            {
                mSource.IQDriveLevel_nmdB = -1 * MaxISqureMag;
            }
            // Subclass corrections are set before the single Apply at the end, so they go to
            // hardware together with the loopback and output settings.
            SourceCorrectionSetup();
            mSource.DisableC25MixerChannel = true;
            mSource.LoopBack = true;
            mSource.OutputEnabled = true;
            mSource.IQModulationOn=true;
            mSource.Apply();
        }
        /// <summary>
        /// Setup for Receiver
        /// </summary>
        private void ReceiverSet()
        {
            mReceiver.Reset();
            //Digitizer Setup
            var dgz = mReceiver.Digitizer;
            var dc = mReceiver.DownConverter;
            if (dgz.ClockSource != ClockSources.External)
            {
                // The clock source is read back after the switch, and the check below throws if
                // the digitizer did not lock to the external reference.
                dgz.SetClockSource(ClockSources.External);
            }
            if (dgz.ClockSource != ClockSources.External)
            {
                throw new HardwareInitializationException("Digitizer fail to lock to external reference");
            }
            if (mReceiver.DownConverter.VCOCntrl.Vco1.UnLocked 
                ||
                mReceiver.DownConverter.VCOCntrl.Vco2.UnLocked)
            {
                throw new HardwareInitializationException("DownConverter PLL unlocked!");
            }
      
            mReceiver.UseTemperatureCorrection = UseTemperatureCorrection;
            ReceiverCorrectionSetup();
            mReceiver.Power = RxPower;
            mReceiver.DownConverter.EnableVCOCombineTuning = false;
            mReceiver.Apply();

            // The IF filter is written only with the software latch open, then locked again.
            // ProcIFFilter uses the same pattern later.
            mReceiver.m_ifFilterSoftwareLatch.Locked = false;
            mReceiver.IfFilter = 0;
            mReceiver.m_ifFilterSoftwareLatch.Locked = true;

            mReceiver.LoopBack = true;
            mReceiver.RFIO.LoopBackLimiting = true;

            var dgc = dgz.Channels[0];
            dgc.SampleRate = mSampleRate;
            dgc.BlockSize = mCaptureLength;
            // Each capture averages this many blocks of mCaptureLength samples as vectors,
            // triggered once per block period with a half-block delay.
            dgc.BlocksPerCapture = Math.Abs(mAverageNumber);
            dgc.Accumulation.Mode = Boards.Digitizer.AccumulationModes.VectorAverage;
            dgc.TriggerPeriod = mCaptureLength;
            dgc.TriggerDelay = mCaptureLength / 2;
            dgc.TriggerMode = TriggerModes.PerCapture;
            dgc.ContinuousMode = true;
            dgc.TriggerArmRequired = true;
            dgc.TriggerSource = TriggerSources.Trigger3;
            mReceiver.Apply();

            ICoreTrigger trig;
            // Trigger index 2 drives a positive output pulse when digitizer channel 0 is done.
            trig = mReceiver.Triggers[2];
            trig.Direction = TriggerDirection.Output;
            trig.OutputPortSource = TriggerSource.DigitizerDone0;
            trig.Mode = TriggerMode.Sync;
            trig.Polarity = TriggerPolarity.PositivePulse;
            trig.Apply();
        }

        /// <summary>
        /// Returns the real parts only, for the Plot 0 graph of a capture.
        /// </summary>
        private double[] ToIQ(Complex[] iq)
        {
            var value = new double[iq.Length];
            for (int i = 0; i < value.Length; i++)
            {
                value[i] = iq[i].re;
            }
            return value;
        }

        /// <summary>
        /// Save levels overlap: 0 saves IQ only; 1 saves slopes with frequencies; 6 saves IQ; 7 and
        /// above save IQ and slopes; 7 also saves the frequency array as a single slope row. Levels
        /// 2 to 5 save nothing here.
        /// </summary>
        private void SaveResult(int[] bandindex,double[] Frequencies, Complex[][] iqs, double[][] slope, string header, int saveLevel)
        {
            TextDataSaver save = new TextDataSaver();
            save.Pathor = Pather;
            if (saveLevel == 0||saveLevel>5)
            {
                //Save IQ only
                ComplexDataBase data = new ComplexDataBase()
                {
                    Data = iqs,
                };
                data.Sufix += header;
                ComplexDataBase dataSaver = new ComplexSaverIQ(data);
                save.MessageCreator = dataSaver as AbstractComplexDataSaver;
                save.Save();
            }
            if (saveLevel == 1||saveLevel>6)
            {
                //Save Slope only
                BandFreqArray dataSaver = new BandFreqArray();
                dataSaver.Data = slope;
                dataSaver.Frequencies = Frequencies;
                dataSaver.BandIndex = bandindex;
                dataSaver.FileName = header + "Slope";
                dataSaver.WithFrequency = true;
                save.MessageCreator = dataSaver;
                save.Save();
            }
            if (saveLevel==7)
            {
                //Save single slope
                BandFreqArray dataSaver = new BandFreqArray();
                dataSaver.Data = new double[][] { Frequencies };
                dataSaver.BandIndex = bandindex;
                dataSaver.FileName = header + "Slope";
                save.MessageCreator = dataSaver;
                save.Save();
            }
        }

        /// <summary>
        /// Returns one entry per band configuration. fs and bs are built in parallel, so each
        /// measured frequency is paired with its band for SaveResult and AfterDone.
        /// </summary>
        private double[][][] Align(List<SingleBandAlignmentData> configures, IfOutputFilters ifbw)
        {
            double[][][] result = new double[configures.Count][][];
            this.BeforeDone();

            var fs = new List<double>();
            var bs = new List<int>();
            // Clearing per filter keeps the saved IQ and slopes for this filter alone; the header
            // passed below is the filter name.
            if (Save > -1)
            {
                IqList.Clear();
                slopeList.Clear();
            }
            for (int j = 0; j < configures.Count; j++)
            {
                if (configures[j].Frequencies != null)
                {
                    result[j] = new double[configures[j].Frequencies.Length][];
                    foreach (var item in configures[j].Frequencies)
                    {
                        fs.Add(item);
                    }
                    for (int i = 0; i < configures[j].Frequencies.Length; i++)
                    {
                        bs.Add(configures[j].Band);
                    }
                }
                result[j] = Align(configures[j].Frequencies, ifbw, configures[j].Band, configures[j].IFAttIndex);
            }

            var fa = fs.ToArray();
            var ba = bs.ToArray();
            if (Save > -1 
                && !exec.CancellationPending)
            {
                exec.ReportStatus(theCal, "Data Saving......");
                SaveResult(ba,fa, IqList.ToArray(), slopeList.ToArray(), ifbw.ToString(), Save);
            }
            AfterDone(ba, fa, ifbw);
            return result;
        }

        /// <summary>
        /// Returns null for a band with no frequencies. A frequency skipped after cancellation
        /// keeps a null row.
        /// </summary>
        private double[][] Align(double[] frequencies, IfOutputFilters ifbw,int band,int ifattindex)
        {
            if (frequencies == null)
            {
                return null;
            }
            double[][] result = new double[frequencies.Length][];

            // Holds the last IF attenuation written, so it is rewritten only when the queried
            // setting differs from it.
            int preIFAtt = -1;
            for (int i = 0; i < frequencies.Length; i++)
            {
                if (exec.CancellationPending)
                {
                    continue;
                }

                //Report current meas status
                if (exec != null && theCal != null)
                {
                    exec.UpdateDataTab(theCal, StatusMessageFilterLevels.Verbose,
                        new string[] { string.Format("Measure at {0} MHz", frequencies[i] / 1000000) });                    
                }

                //Frequency setup
                mSource.Frequency = frequencies[i];
                mSource.Apply();
                // The receiver tunes to the source frequency plus its reported error, so the chirp
                // lands where Spectrum expects it.
                mReceiver.Frequency = mSource.Frequency + mSource.FrequencyError;
                ProcIFFilter(ifbw);
                if (mReceiver.LockBand != band)
                {
                    mReceiver.LockBand = band;
                }
                mReceiver.Apply();

                if (ifattindex > -1 && UseExtraIFatt)
                {
                    var dc = mReceiver.DownConverter;
                    // A negative query result means no matching setting, and the offset is then
                    // skipped.
                    int currentIfAtt = dc.IFAttenuatorConfigration.QueryIfAttenSetting(dc.ATT9, (int)dc.ATT11);
                    if (currentIfAtt >= 0)
                    {
                        if (preIFAtt != currentIfAtt)
                        {
                            // Offset from the current setting, capped at 16; for example, current
                            // 5 with index 3 writes 8, and current 15 with index 3 writes 16.
                            preIFAtt = currentIfAtt + ifattindex;
                            preIFAtt = preIFAtt > 16 ? 16 : preIFAtt;
                            dc.SetIFAtt(preIFAtt);
                        }
                    }
                }
                if (Save > 1)
                {
                    collter.Add(GetIFAttinfor(mReceiver.DownConverter));
                }
                
                if (Save > 1)
                {
                    iffilterSB.AppendFormat("{0},{1},{2}\n", mReceiver.DownConverter.RfFreqBandIndex, mReceiver.Frequency / 1e6, mReceiver.DownConverter.IfOutputFilters);
                }
                // Runs one full capture, spectrum and subclass processing for this frequency.
                result[i] = Process(ifbw);
                if (Save > -1)
                {
                    // A clone is stored so that later changes to the result row do not alter the
                    // saved copy.
                    slopeList.Add((double[])result[i].Clone());
                }
                
                // Progress grows by ProgressPerIteration and is rounded to the nearest integer for
                // reporting.
                Progress += ProgressPerIteration;
                exec.ReportProgress((int)(Progress + 0.5));
            }
            return result;
        }

        /// <summary>
        /// Writes the filter only when it differs from the current one, opening and then closing
        /// the software latch around the write.
        /// </summary>
        protected virtual void ProcIFFilter(IfOutputFilters ifbw)
        {
            if( mReceiver.IfFilter != (int)ifbw )
            {
                mReceiver.m_ifFilterSoftwareLatch.Locked = false;
                mReceiver.IfFilter=(int)ifbw;
                mReceiver.m_ifFilterSoftwareLatch.Locked = true;
            }
        }

        /// <summary>
        /// Returns null when the capture is null. Otherwise it returns mChirpLength points in dB,
        /// relative to the middle point.
        /// </summary>
        private double[] Spectrum()
        {
            double[] spctrum = null;
            bool overload = false;
            var iq = CaptureData(mReceiver, ref overload);
            if (iq != null)
            {
                Dsp.fft(iq, mCaptureLength, 1);
                if (Plot == 2 && exec != null)
                {
                    exec.AddSeriesToGraphBox(DataSaveUtil.ToSpec(iq));
                }
                if (SaveMore)
                {
                    slopeList.Add(DataSaveUtil.ToSpec(iq));
                }
                // The subclass decimation runs on the raw FFT order, before the halves are
                // swapped.
                var temp = DecimateSpec(iq);
                if (SaveMore)
                {
                    slopeList.Add(DataSaveUtil.ToSpec(temp));
                }
                temp = TransferSpectrum(temp);
                spctrum = new double[mChirpLength];
                int j = 0;
                // Takes every fourth bin starting at 1, so temp needs at least
                // 1+4*(mChirpLength-1) entries; with 512 points, bins 1, 5, ... up to 2045 are
                // used.
                for (int i = 1; j < mChirpLength; i+= 4)
                {
                    spctrum[j] = 20 * Math.Log10(temp[i].Mag());
                    j++;
                }

                // The reference is the centre point, not the largest value, so the centre is 0 dB
                // after the subtraction.
                double max = spctrum[spctrum.Length / 2];
                for (int i = 0; i < spctrum.Length; i++)
                {
                    spctrum[i] -= max;
                }
                if (SaveMore)
                {
                    slopeList.Add((double[])spctrum.Clone());
                }
                if (Plot == 1 && exec != null)
                {
                    exec.AddSeriesToGraphBox((double[])spctrum.Clone());
                }
            }
            return spctrum;
        }

        private double[] Process(IfOutputFilters filter)
        {
            double[] A = Spectrum();
            return Process(A, filter);
        }

        /// <summary>
        /// Swaps the two halves to put the zero-frequency bin in the middle; for length 8, inputs 0
        /// to 3 go to 4 to 7, and 4 to 7 go to 0 to 3.
        /// </summary>
        protected Complex[] TransferSpectrum(Complex[] data)
        {
            int length = data.Length;
            Complex[] returnvalue = new Complex[data.Length];
            int halflength = length / 2;
            for (int i = 0; i < halflength; i++)
            {
                returnvalue[halflength + i] = data[i];
            }
            for (int i = halflength; i < length; i++)
            {
                returnvalue[i - halflength] = data[i];
            }
            return returnvalue;
        }

        /// <summary>
        /// The wait objects are registered before the digitizer starts, so the trigger and done
        /// events cannot fire unseen. They are removed in finally even when a wait times out and
        /// throws.
        /// </summary>
        protected Complex[] CaptureData(ReceiverModule receiver, ref bool overload)
        {
            Complex[] iq = new Complex[receiver.Digitizer.Channels[0].BlockSize];
            overload = false;
            ICoreWaitObject waitObjectState0 = receiver.CoreEvents.RegisterWaitForEvent(DigitizerEventBits.TrigState0);
            ICoreWaitObject waitObjectDone0 = receiver.CoreEvents.RegisterWaitForEvent(DigitizerEventBits.Done0);
            try
            {
                receiver.Digitizer.Stop();
                receiver.Digitizer.Start(false);

                receiver.Digitizer.TriggerArm(1);
                if (!receiver.CoreEvents.WaitForEvent(waitObjectState0, 1000))
                {
                    throw new InternalApplicationException("Measurement did not trigger (TrigState0)");
                }
                if (!receiver.CoreEvents.WaitForEvent(waitObjectDone0, 1000, null))
                {
                    throw new InternalApplicationException("Measurement did not finish (Done0)");
                }

                // The scaling follows the receiver's actual RF input level, so the captured IQ is
                // scaled to that level.
                double scalingLevel = Math.Pow(10, (receiver.ActualRfInputLevel - 13.01) / 20) * Math.Sqrt(2);
                receiver.Digitizer.GetData<Complex>(0, new ArraySegment<Complex>(iq, 0, iq.Length), scalingLevel, null, out overload);
            }
            finally
            {
                receiver.CoreEvents.RemoveSignal(waitObjectState0);
                receiver.CoreEvents.RemoveSignal(waitObjectDone0);
            }
            //Plot data
            if (Plot == 0 && exec != null)
            {
                exec.AddSeriesToGraphBox(ToIQ((Complex[])iq.Clone()));
            }
            if (Save > -1)
            {
                IqList.Add((Complex[])iq.Clone());
            }

            // With SaveMore, the real and imaginary parts are added to slopeList as two separate
            // rows.
            if (SaveMore)
            {
                double[] temp = new double[iq.Length];
                for (int i = 0; i < temp.Length; i++)
                {
                    temp[i] = iq[i].re;
                }
                slopeList.Add((double[])temp.Clone());
                for (int i = 0; i < temp.Length; i++)
                {
                    temp[i] = iq[i].im;
                }
                slopeList.Add((double[])temp.Clone());
            }
            return iq;
        }


        protected double[] DecimateByBW(double[] A, out double fStart, out double fStep, out int n, IfOutputFilters filter)
        {
            int lengthDft = A.Length;       // Length of the data that we transform

            double filterBW = 0;
            // A filter missing from FilterConfigure gets zero bandwidth.
            if (FilterConfigure != null && FilterConfigure.ContainsKey(filter))
            {
                filterBW = FilterConfigure[filter].FilterBW;
            }
            double coverage = 1;

            double length = (filterBW) * coverage;         // Length of the data that we want
            double inipoint = -100; // set initial point

            fStart = inipoint;
            fStep = mSampleRate / lengthDft / 1E6;       // Frequency step

            int fLineStart = -(int)Math.Floor((length / 2 + inipoint) / fStep);// Start spectral line
            int fLineEnd = (int)Math.Floor((length / 2 - inipoint) / fStep);// End spectral lines
            n = fLineEnd - fLineStart + 1;         // Number of spectral lines

            fStart = fStart + (fLineStart) * fStep;

            double[] A1 = new double[n];
            for (int i = fLineStart, j = 0; i <= fLineEnd; ++i, ++j)
            {
                A1[j] = (double)A[i];
            }
            return A1;
        }

        /// <summary>
        /// Hook called after each filter with the flattened band and frequency lists.
        /// </summary>
        protected virtual void AfterDone(int[] band, double[] frequencies, IfOutputFilters ifbw)
        {

        }

        protected virtual void BeforeDone()
        {

        }

        protected virtual void AfterAllDone()
        {

        }
        #endregion

        /// <summary>
        /// Returns null without touching hardware when FrequenciesConfigure is null. mStatus is
        /// then still true.
        /// </summary>
        internal double[][][][] Measurement(int FilterSum)
        {
            mStatus = true;
            double[][][][] result = null;
            try
            {
                if (FrequenciesConfigure == null)
                {
                    return null;
                }
                this.SourceSetup();
                this.ReceiverSet();
                // Results are placed by IfFilter2IndexMethod, so slots for filters not in
                // FrequenciesConfigure stay null.
                result = new double[FilterSum][][][];
                int length = 0;
                foreach (var item in FrequenciesConfigure)
                {
                    length += item.Value.TotalFrequenciesNumber;
                }
                this.Progress = 0;
                // Spreads 99 percent over every configured frequency; for example, 198 frequencies
                // give 0.5 per step.
                ProgressPerIteration = (99d - Progress) / length;
                foreach (var item in FrequenciesConfigure)
                {
                    exec.ReportStatus(theCal, string.Format("Start to align {0} filter", item.Key.ToString()));
                    result[IfFilter2IndexMethod(item.Key)] = Align(item.Value.AlignDataList, item.Key);
                }
                AfterAllDone();
                //Save Iffilter List
                if (Save >= -1)
                {
                    DataSaveUtil.Save("IffilterList", iffilterSB.ToString());
                    collter.Save("ifslopeatt");
                }
                mReceiver.Reset();
                mSource.Reset();
            }
            catch (Exception ex)
            {
                // A failure clears the status and appends its message to Information before
                // rethrowing.
                mStatus = false;
                mInformation += ex.Message;
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Snapshot of the down converter's IF attenuation, band and IF channel, gathered for the
        /// ifslopeatt file when Save is above 1.
        /// </summary>
        private IFAttInforUnit GetIFAttinfor(DownConverterSubModule dc)
        {
            int ifAttsetting = dc.IFAttenuatorConfigration.QueryIfAttenSetting(dc.ATT9, (int)dc.ATT11);
            IFAttInforUnit unit = new IFAttInforUnit()
            {
                IFAttIndex = ifAttsetting,
                Band = dc.RfFreqBandIndex,
                Att9 = dc.ATT9,
                Att11 = dc.ATT11,
                IFChannel = new IFChannel(dc.IfFrequencies, dc.IfOutputFilters)
            };
            return unit;
        }

    }
}
