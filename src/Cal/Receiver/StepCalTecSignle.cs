/*
 * Measures one receiver step-cal point: an abstract base drives the hardware, captures digitizer
 * blocks and computes a complex response, while two subclasses choose the IF attenuator index.
 * Measure first gets an attenuator index and full-scale level from the subclass, or reuses stored
 * ones in Validate mode. GetThreeData then captures at LO offsets of -FreqShift, 0 and +FreqShift
 * into Args, retrying through HandleOverload while any capture overloads. TargetResponse builds
 * the target and Args computes the response, which is mirrored and conjugated for low-side IF.
 * Args, TargetResponse and AlignMgrExec must be set before Measure.
 */
using System;
using System.Text;
using System.Threading;
using Agilent.CalTest.Common;
using Agilent.CalTest.Common.MathLibary.Interpolators;
using Agilent.ModularInstruments;
using Agilent.ModularInstruments.Core.DspLib;
using Agilent.ModularInstruments.Core.Events;
using Agilent.ModularInstruments.Core.Module;
using Agilent.ModularInstruments.Core.Settings;
using Agilent.ModularInstruments.Core.Utility;
using Agilent.ModularInstruments.Trigger;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Digitizer;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.DownConverter;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;
using Agilent.MimeVia.ModuleDriver.TRxModule.Receiver;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver {
    /// <summary>
    /// Implements the base class for single step.
    /// </summary>
    abstract class SignleStep {
        /// <summary>
        /// Assigned by Measure; the parameterless SetupHw, SetDownConverterIFAtt and CaptureData
        /// overloads and both subclasses read it, so they depend on Measure running first.
        /// </summary>
        protected ReceiverModule mReceiver;
        protected IRxIFPath mIFPath;
        protected IRxIFFilter mOutputFilter;
        /// <summary>
        /// Starting level for the attenuator search: Measure seeds the IfAtten with it,
        /// HandleOverload resets to it, and FindIfAttenSetting derives the expected capture
        /// magnitude from it.
        /// </summary>
        protected const double targetMixerLevel = -13;

        /// <summary>
        /// Used only as the blocks-per-capture count in FirstSearchIFAtt.
        /// </summary>
        protected int mBlocksPerCapture = 256;
        /// <summary>
        /// Fixed at 2e8 by the constructor; PreSetupHW gives it to the digitizer and SetupHw
        /// divides it to get the frequency step dx.
        /// </summary>
        protected double mSampleRate;
        /// <summary>
        /// Starts as half the block size in length; Measure replaces it with the computed response.
        /// </summary>
        private Complex[] mResponse;
        /// <summary>
        /// Block size from the constructor; half of it sets the response and target lengths, and
        /// SetupHw divides the sample rate by it.
        /// </summary>
        private int mBlockSize;

        #region public properties
        /// <summary>
        /// Gets the align manager.
        /// </summary>
        internal AlignMgr AlignMgrExec { get; set; }

        /// <summary>
        /// Gets or sets this calibration object.
        /// </summary>
        internal BaseCal thisCal { get; set; }

        /// <summary>
        /// Property cost function calculation arguments from the optimizer.
        /// </summary>
        internal CostArgs Args { get; set; }

        /// <summary>
        /// Gets or sets a value to determine if direct IF filter com may be used.  
        /// This has been determined to always be true. Specifically, the use of the product's latch can be eliminated.
        /// </summary>
        internal bool UseDirectFilterWrite { get; set; }

        /// <summary>
        /// Gets or sets a vaule to determine if to use input to IF mixer or IF output to IF mixer.
        /// Currenlty it should always use input to IF mixer.
        /// </summary>
        internal bool NormalIfOrientation { get; set; }

        /// <summary>
        /// Gets or sets a value to determine if to validate an alignment.
        /// </summary>
        internal bool Validate { get; set; }
        
        /// <summary>
        /// Gets or sets a value to determine if we should valite IF ATT of an alignment.
        /// </summary>
        internal bool ValidateIFAtt {get;set;}

        /// <summary>
        /// Gets or sets a value to determine if to skip LO nulling caliibration.
        /// </summary>
        internal bool SkipLoNulling { get; set; }

        /// <summary>
        /// Gets or sets a value to determine if should perfoem optimization.
        /// </summary>
        internal bool Optimize { get; set; }

        /// <summary>
        /// Gets or sets a value to determine if to plot the data obtained.
        /// </summary>
        internal bool Plot { get; set; }

        /// <summary>
        /// Gets or sets the locked-in IF ATT value.
        /// This is used when we want to validate IF ATT rather than comptute one on the fly.
        /// </summary>
        internal int SelectedIFAtt { get; set; }

        /// <summary>
        /// Gets or sets the IF output paht.
        /// </summary>
        internal IRxIFPath IFPath {
            get {
                return mIFPath;
            }
            private set {
                if (value != null)
                    mIFPath = value;
            }
        }

        /// <summary>
        /// Gets or sets the IF output filter.
        /// </summary>
        internal IRxIFFilter OutputFilter {
            get {
                return mOutputFilter;
            }
            private set {
                if (value != null)
                    mOutputFilter = value;
            }
        }

        /// <summary>
        /// Gets or sets the target response to be matche.
        /// </summary>
        internal TargetResponse TargetResponse { get; set; }

        /// <summary>
        /// Gets the best search IF LO offset frequqecny.
        /// </summary>
        internal double LoOffsetFreqeuncy { get; set; }

        /// <summary>
        /// Gets or sets the IF ATT index set by after app.
        /// </summary>
        internal int FixAttIndex { get; set; }

        /// <summary>
        /// Gets or sets the latency of filter.
        /// </summary>
        internal int latency { get; set; }

        /// <summary>
        /// Gets or sets the LO nulling DAC values used.
        /// </summary>
        internal int[][] LoNullingDacValue { get; set; }

        /// <summary>
        /// Gets the LO up-conversion feedthrough measurement result.
        /// </summary>
        internal double LoFeedThrough { get; private set; }

        /// <summary>
        /// Gets or sets the fullscale in dbm.
        /// </summary>
        internal double FullScaleInDBm { get; set; }

        /// <summary>
        /// Gets or sets the rigger delay.
        /// </summary>
        internal double TriggerDealy { get; set; }

        /// <summary>
        /// Gets or sets the IF att setting.
        /// </summary>
        internal IfAttenSetting IFAttIndex { get; set; }

        /// <summary>
        /// Gets the computed response.
        /// </summary>
        internal Complex[] Response {
            get {
                return mResponse;
            }
            set {
                mResponse = value;
            }
        }
        #endregion

        /// <summary>
        /// Four LO nulling DAC sets of four values are allocated: sets 0, 1 and 2 go with the
        /// -FreqShift, 0 and +FreqShift captures, and set 3 goes with the attenuator search
        /// capture.
        /// </summary>
        internal SignleStep(int blocksize) {
            mBlockSize = blocksize;
            mSampleRate = 2e+08;
            mResponse = new Complex[mBlockSize / 2];
            LoNullingDacValue = new int[][] { new int[4], new int[4], new int[4], new int[4] };
            UseDirectFilterWrite = true;
            NormalIfOrientation = true;
        }

        #region public methods

        /// <summary>
        /// Performs measurement
        /// </summary>
        /// <param name="receiver">A receiver module.</param>
        /// <param name="ifFrequency">A IF path.</param>
        /// <param name="ifFilter">A IF filter.</param>
        public void Measure(ReceiverModule receiver, IRxIFPath ifFrequency, IRxIFFilter ifFilter) {
            // These setters ignore null, so a null path or filter leaves the previously stored one
            // in use.
            IFPath = ifFrequency;
            OutputFilter = ifFilter;
            mReceiver = receiver;

            // Starts the search at index 0 with the target mixer level; the result carries the
            // chosen index and its full-scale level.
            IfAtten atten = AdjustIFAtt4TargetLevel(new IfAtten(0, targetMixerLevel));

            // May raise the index further if the three shifted captures overload; the returned
            // index is the one finally used.
            atten = GetThreeData(atten);

            // Stores the pre/post attenuator pair and the full-scale level; a later Measure in
            // Validate mode reads both back.
            IFAttIndex = (IfAttenSetting)receiver.DownConverter.IFAttenuatorConfigration.QueryIfAttenSetting(atten.setting);
            FullScaleInDBm = atten.level;

            int pw = 0;
            // The target length is half the block, matching the response length; pw receives a
            // value that Args keeps as Inorm.
            Args.Target = TargetResponse.CeateAndMakeTargetResponse(IFPath.IfPath, OutputFilter.IfFilter, mBlockSize / 2, -TriggerDealy, 3, ref pw);
            Args.Inorm = pw;

            // Uses the three captures stored in Args by GetThreeData together with the target just
            // built.
            mResponse = Args.ComputeRespone(latency);

            
            LoFeedThrough = Args.Feedthrough;
            // For low-side IF each bin i takes the conjugate of bin (-i mod length): with length
            // 8, bin 0 stays, bin 1 takes bin 7 and bin 4 takes itself. The clone is needed
            // because mResponse is overwritten in place.
            if (receiver.DownConverter.IfFrequencies == IfFrequencies.LowSideIF) {
                Complex[] response = (Complex[])mResponse.Clone();
                for (int i = 0, j = 0; i < response.Length; i++, j--) {
                    if (j < 0) {
                        j = j + response.Length;
                    }
                    mResponse[i] = response[j].Conj();
                }
            }
            
            // Only at filter level DataAndResults or higher; lists pre/post attenuation, full
            // scale, feedthrough, EVM estimate and Inorm, then the poles and zeros and the four
            // nulling DAC rows.
            if ( thisCal !=null && ((int)thisCal.AlignOptions.StatusMessageFilterLevel >= (int)StatusMessageFilterLevels.DataAndResults)) {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("\nalinger done one align:\n");
                sb.AppendLine(string.Format("{0}, {1}, {2:F3}, {3:F3}, {4:F3}, {5}",
                    IFAttIndex.PreAtt, IFAttIndex.PostAtt, FullScaleInDBm, LoFeedThrough, Args.EvmEst, Args.Inorm));
                sb.AppendLine("alinger Pole and zero\n");
                sb.AppendLine(Args.DataToResponse.PoleOrZero.ToString());
                sb.AppendLine("alinger null dac\n");
                for (int i = 0; i < LoNullingDacValue.Length; i++) {
                    for (int j = 0; j < LoNullingDacValue[i].Length; j++) {
                        sb.Append(string.Format("{0},", LoNullingDacValue[i][j]));
                    }
                    sb.AppendLine();
                }
                AlignMgrExec.UpdateDataTab(thisCal, StatusMessageFilterLevels.DataPoints, new string[] { sb.ToString() });
            }

            // Plotting errors are caught and ignored, so a plot problem cannot abort the
            // measurement.
            if (Plot) {
                try {
                    AlignMgrExec.AddSeriesToGraphBox(DataSaveUtil.ToSpec(mResponse));
                } catch { }
            }
        }

        
        #endregion

        /// <summary>
        /// Adjust the IF ATT and get full scale value.
        /// </summary>
        /// <param name="atten">Current IF att.</param>
        /// <returns>The IF ATT adjusted.</returns>
        private IfAtten AdjustIFAtt4TargetLevel(IfAtten atten) {
            // In validation the index comes from the stored pre/post pair and the level from the
            // stored full scale. A non-negative SelectedIFAtt overrides the index and writes its
            // pair straight to ATT9 and ATT11, while the stored level is kept.
            if (!Validate) {
                atten = AjustIFAttAndGetFullScaleDBm(atten);
            } else {
                atten.setting = mReceiver.DownConverter.IFAttenuatorConfigration
                    .QueryIfAttenSetting(IFAttIndex.PreAtt, IFAttIndex.PostAtt);
                atten.level = FullScaleInDBm;
                if (SelectedIFAtt >= 0) {
                    atten.setting = SelectedIFAtt;
                    IfAttenSetting s = mReceiver.DownConverter.IFAttenuatorConfigration.QueryIfAttenSetting(atten.setting);
                    mReceiver.DownConverter.ATT9 = s.PreAtt;
                    mReceiver.DownConverter.ATT11 = s.PostAtt;
                }
                // Only the lookup can leave a negative index here, because SelectedIFAtt is
                // applied only when it is non-negative.
                if (atten.setting < 0) {
                    throw new Exception("\nInvalid IF attenuator setting. Please rerun the alignment before validation.");
                }
            }
            return atten;
        }//AdjustIFAtt4TargetLevel()

        /// <summary>
        /// Continuomsly adjust IF ATT;
        /// </summary>
        /// <param name="atten"></param>
        /// <returns></returns>
        private IfAtten GetThreeData(IfAtten atten) {
            // Valid indices stop below 17, so maxAtt limits the passes to the remaining indices:
            // starting at index 10 allows 7 passes.
            int maxAtt = 17 - atten.setting;
            int i = 0;
            bool overload = true;
            mReceiver.Digitizer.Stop();

            // The step is 0 for both IF sides, so each capture uses equal LO and ADC offsets.
            double step = mReceiver.DownConverter.IfFrequencies == IfFrequencies.LowSideIF ? 0 : 0 ;
            // Each pass captures 32768 blocks at offsets -FreqShift, 0 and +FreqShift, applies
            // nulling DAC sets 0, 1 and 2, and stores the data as DataDown, DataMid and DataUp.
            while (overload && i < maxAtt) {
                AlignMgrExec.UpdateDataTab(thisCal, StatusMessageFilterLevels.Verbose, new string[] { "Capturing data." });
                i++;
                int blocksize = 32768;

                SetupHw(blocksize, -Args.FreqShift, -Args.FreqShift + step, atten.setting);
                if (!SkipLoNulling) {
                    int[] n = LoNullingDacValue[0];
                    mReceiver.DownConverter.ApplyIQLoNullingDac(n[0], n[1], n[2], n[3]);
                }

                Args.DataDown = CaptureData(ref overload);
                // Every capture resets overload, so the flag is accumulated here; one overloaded
                // capture of the three forces another pass.
                bool anyOverload = overload;
                SetupHw(blocksize, 0 , 0 + step, atten.setting);
                if (!SkipLoNulling) {
                    int[] n = LoNullingDacValue[1];
                    mReceiver.DownConverter.ApplyIQLoNullingDac(n[0], n[1], n[2], n[3]);
                }
                Args.DataMid = CaptureData(ref overload);
                anyOverload |= overload;

                SetupHw(blocksize, Args.FreqShift, Args.FreqShift + step, atten.setting);
                if (!SkipLoNulling) {
                    int[] n = LoNullingDacValue[2];
                    mReceiver.DownConverter.ApplyIQLoNullingDac(n[0], n[1], n[2], n[3]);
                }
                Args.DataUp = CaptureData(ref overload);
                overload |= anyOverload;

                // HandleOverload raises the attenuation, or throws in the fixed-attenuator
                // subclass, and the next pass recaptures all three blocks.
                if (overload && i < maxAtt && atten.setting < 17) {
                    atten = HandleOverload(atten);
                }
            }

            // Reached when the retries run out while overload is still set.
            if (overload) {
                throw new Exception("\nADC overload detected.");
            }

            return atten;
        }//GetThreeData()

        /// <summary>
        /// Forces the IF output center frequency to 300e6 while keeping its sign: a negative value
        /// becomes -300e6 and a non-negative value becomes 300e6.
        /// </summary>
        private void NormalizeIfCf(ReceiverModule receiver) {

            if (receiver.DownConverter.IfOutCenterFrequency < 0) {
                if (receiver.DownConverter.IfOutCenterFrequency != 300e6) {
                    receiver.DownConverter.IfOutCenterFrequency = -300e6;
                }
            } else {
                if (receiver.DownConverter.IfOutCenterFrequency != 300e6) {
                    receiver.DownConverter.IfOutCenterFrequency = 300e6;
                }
            }
        }//NormalizeIfCf()

        #region Hardware Setup
        /// <summary>
        /// Checks preliminary connections.
        /// </summary>
        /// <param name="receiver">A receiver module.</param>
        /// <param name="filter">A IF filter.</param>
        /// <param name="ifFreq">A IF path.</param>
        internal void CheckConnections(ReceiverModule receiver, IRxIFPath ifFreq, IfOutputFilters filter, int trgDelay) {
            // Configures the receiver, then makes one 256-block capture at index 16 with no
            // offsets. The overload flag is ignored; only exceptions, such as the trigger and done
            // timeouts in CaptureData, fail the check, and they are rethrown with a
            // trigger-connection hint.
            PreSetupHW(receiver, trgDelay);
            bool overLoad = false;
            try {
                SetupHw(receiver, filter, ifFreq, 256, 0, 0, 16);
                CaptureData(receiver, ref overLoad);
            } catch (Exception e) {
                throw new Exception("\n" + e.Message + "\n" + "Unable to make measurements.\nPlease verify trigger conection.");
            }
        }

        /// <summary>
        /// Prpares hardware configuration
        /// </summary>
        /// <param name="receiver">A receivermodule.</param>
        private void PreSetupHW(ReceiverModule receiver, int trigDelay) {
            // Resets the receiver, disables the RF ports, loopback and automatic FE gain, fixes FE
            // gain at -30, and turns off the RF, IF attenuation, IF slope and LO nulling
            // corrections.
            receiver.Reset();
            receiver.DownConverter.LoNullingSwitch = true;
            receiver.RFIO.PortInEnabled = false;
            receiver.RFIO.PortOutEnabled = false;
            receiver.RFIO.LoopBack = false;
            receiver.FEGainModeAuto = false;
            receiver.FEGainState = -30;
            receiver.UseLoNullingCorrection = false;
            receiver.DownConverter.EnableVCOCombineTuning = false;
            receiver.UseRfCorrection = false ;
            receiver.UseShiftIF = false;
            receiver.UseIfAttenCorrection = false;
            receiver.UseIfSlopeCorrection = false;
            receiver.Digitizer.UseAllCalFilterTaps = true;

            // A failed switch is rethrown as a hardware initialization error; the second check
            // catches a switch that returned without taking effect.
            if (receiver.Digitizer.ClockSource != ClockSources.FrontPanel) {
                try {
                    receiver.Digitizer.SetClockSource(ClockSources.FrontPanel);
                } catch {
                    throw new HardwareInitializationException("Set Clock source to Front Pannel Fail");
                }
            }

            if (receiver.Digitizer.ClockSource != ClockSources.FrontPanel) {
                throw new HardwareInitializationException("Digitizer fail to lock to external reference");
            }

            // Either down-converter PLL being unlocked stops setup before any capture.
            if (receiver.DownConverter.VCOCntrl.Vco1.UnLocked || receiver.DownConverter.VCOCntrl.Vco2.UnLocked) {
                throw new HardwareInitializationException("DownConverter PLL unlocked!");
            }

            receiver.Digitizer.AdcClockShift = 0;
            receiver.Digitizer.Ref10PhaseDetectVolts = 1.25;
            receiver.Digitizer.Stop();
            // Trigger 2 outputs the step-cal ADC clock, and channel 0 triggers on Trigger3 once
            // per capture with the given delay and a required arm; CaptureData arms it before each
            // capture.
            ICoreTrigger trigger = receiver.Triggers[2];
            trigger.Enabled = true;
            trigger.Direction = TriggerDirection.Output;
            trigger.OutputPortSource = TriggerSource.StepCalAdcClock;
            trigger.Mode = TriggerMode.TriggerInput;
            trigger.Polarity = TriggerPolarity.ActiveLow;
            ((ICoreSettings)trigger).Apply();
            receiver.Digitizer.Channels[0].TriggerSource = TriggerSources.Trigger3;
            receiver.Digitizer.Channels[0].TriggerMode = TriggerModes.PerCapture;
            receiver.Digitizer.Channels[0].TriggerDelay = trigDelay;
            receiver.Digitizer.Channels[0].TriggerArmRequired = true;
            receiver.Digitizer.Channels[0].ContinuousMode = true;
            receiver.Digitizer.Channels[0].SyncFreeRun = false;
            // This block size sets the buffer length that CaptureData allocates; the 65536 blocks
            // per capture is replaced by each SetupHw call.
            receiver.Digitizer.Channels[0].BlockSize = 2048;
            receiver.Digitizer.Channels[0].TriggerPeriod = 2048;
            receiver.Digitizer.Channels[0].SampleRate = mSampleRate;
            receiver.Digitizer.Channels[0].Accumulation.Mode = AccumulationModes.VectorAverage ;
            receiver.Digitizer.Channels[0].BlocksPerCapture = 65536;
            receiver.DownConverter.StepCalHighFreqEnable = false;
            receiver.DownConverter.StepCalSwitch = true;
            ((SettingsBase)receiver).Apply();
        }//PreSetupHW()

        /// <summary>
        /// Prepare hardware configuration
        /// </summary>
        /// <param name="receiver">A receiver module.</param>
        /// <param name="IfBw">A IF bandwidth.</param>
        /// <param name="ifPath">A IF path.</param>
        /// <param name="blocksPerCapture">Blocks per capture.</param>
        /// <param name="loOffset">LO offset.</param>
        /// <param name="adcOffset">ADC offset.</param>
        /// <param name="attenIndex">LEGO IF ATT index.</param>
        /// <returns>Pack width, if using LVDS.</returns>
        protected double SetupHw(ReceiverModule receiver, IfOutputFilters IfBw, IRxIFPath ifPath,
                                    int blocksPerCapture, double loOffset, double adcOffset, int attenIndex) {
            // Tunes to the path, selects the filter, sets the LO to the path frequency plus
            // loOffset plus one step dx, applies the attenuator index, and offsets the digitizer
            // by -(dx + adcOffset); the return value is loOffset + dx.
            receiver.DownConverter.RfCenterFrequency = ifPath.CenterFrequency ;
            //Set another filter first and then the right value to trigger the latch between


            IfOutputFilters nofilter = IfOutputFilters.Filter300M_300kg;
            // If the requested filter equals the first placeholder, a second one is used, so that
            // the two writes below always differ.
            if (nofilter == IfBw) {
                nofilter = IfOutputFilters.Filter25M_67M;
            }
            // The software latch is unlocked only around the two filter writes and locked again
            // right after them.
            receiver.m_ifFilterSoftwareLatch.Locked = false;
            receiver.IfFilter = (int)nofilter;
            receiver.IfFilter = (int)IfBw;
            receiver.m_ifFilterSoftwareLatch.Locked = true;
             
            // dx = sample rate / block size / blocks per capture; for example 2e8 / 1024 / 256 ≈
            // 762.94 Hz.
            double dx = mSampleRate / mBlockSize / blocksPerCapture;
            double loIn = ifPath.FrequencyOfIfPath + loOffset + dx ;
            receiver.DownConverter.LoInputFrequency = loIn;
            receiver.DownConverter.Apply();
            // The IF center is set back to ±300e6 after the LO settings are applied.
            NormalizeIfCf(receiver);

            SetDownConverterIFAtt(receiver, attenIndex);

            receiver.Digitizer.Channels[0].BlocksPerCapture = blocksPerCapture;
            // Mirrors the dx added to the LO input, together with the requested ADC offset.
            receiver.Digitizer.Channels[0].OffsetFrequency = -(dx + adcOffset);
            receiver.Digitizer.Apply();

            // Short busy wait after both applies, before the caller captures.
            HiPerfTimer.BusyWait(0.01);
            AlignMgrExec.UpdateDataTab(thisCal, StatusMessageFilterLevels.Verbose, 
                new string[] { string.Format("     set HW LoFreq {0}, if {1}, ", receiver.DownConverter.LoInputFrequency.ToString("F3"),
                    ( receiver.Digitizer.IfCenterFrequency + receiver.Digitizer.Channels[0].OffsetFrequency).ToString("F3"))});
            return loOffset + dx;
        }//SetupHW()

        /// <summary>
        /// A wrapper method for SetupHw() by providing default values for all parameters.
        /// </summary>
        protected double SetupHw(int blocksPerCapture, double loOffset, double adcOffset, int attenIndex) {
            // Uses the path and filter stored by Measure, so it is valid only after Measure has
            // set them.
            return SetupHw(mReceiver, OutputFilter.IfFilter, IFPath, blocksPerCapture, loOffset, adcOffset, attenIndex);
        }

        /// <summary>
        /// Sets the IF attenuation level.
        /// </summary>
        /// <param name="index">IF att index.</param>
        protected void SetDownConverterIFAtt(ReceiverModule receiver, int index) {
            // Maps the index to its pre/post attenuator pair and writes both; the verbose log
            // shows the pair.
            IfAttenSetting setting = receiver.DownConverter.IFAttenuatorConfigration.QueryIfAttenSetting(index);
            receiver.DownConverter.SetIFAtt(setting.PreAtt, setting.PostAtt);
            AlignMgrExec.UpdateDataTab(thisCal, StatusMessageFilterLevels.Verbose,
                new string[] { string.Format("set IF ATT{0}, {1}", setting.PreAtt.ToString(), setting.PostAtt.ToString()) });
        }//SetDownConverterIFAtt()

        /// <summary>
        /// Same as the overload above, using the receiver stored by Measure.
        /// </summary>
        protected void SetDownConverterIFAtt(int index) {
            SetDownConverterIFAtt(mReceiver, index);
        } //SetDownConverterIFAtt()

        #endregion Hardware setup


        /// <summary>
        /// Captures data from an receiver module.
        /// </summary>
        /// <param name="receiver">A receiver module.</param>
        /// <param name="overload">Flag indicating overload detected or not.</param>
        /// <returns>Captured data.</returns>
        protected Complex[] CaptureData(ReceiverModule receiver, ref bool overload) {
            // The buffer length follows the channel block size set in PreSetupHW.
            Complex[] data = new Complex[receiver.Digitizer.Channels[0].BlockSize];
            overload = false;
            // Both wait objects are registered before the digitizer starts, and they are removed
            // in finally even when a wait times out and throws.
            ICoreWaitObject wait4Triggered = receiver.CoreEvents.RegisterWaitForEvent(DigitizerEventBits.TrigState0);
            ICoreWaitObject wait4Done = receiver.CoreEvents.RegisterWaitForEvent(DigitizerEventBits.Done0);

            bool done;
            try {
                receiver.Digitizer.Stop();
                receiver.Digitizer.Start(false);
                receiver.Digitizer.TriggerArm(1);
                // Each wait uses a timeout argument of 1000; a missing trigger or an unfinished
                // capture throws, and CheckConnections adds its trigger hint to that error.
                done = receiver.CoreEvents.WaitForEvent(wait4Triggered, 1000);
                if (!done) {
                    throw new InternalApplicationException(string.Format("Measurement did not trigger (TrigState0)"));
                }
                done = receiver.CoreEvents.WaitForEvent(wait4Done, 1000, (WaitHandle)null);
                if (!done ) {
                    throw new InternalApplicationException(string.Format("Measurement did not finish (Done0)"));
                }

                receiver.Digitizer.GetData(0, new ArraySegment<Complex>(data, 0, data.Length), 1.0, null, out overload);

            } finally {
                receiver.CoreEvents.RemoveSignal(wait4Triggered);
                receiver.CoreEvents.RemoveSignal(wait4Done);
            }
            // Every sample is conjugated before it is returned, which flips the sign of its
            // frequency.
            for (int i = 0; i < data.Length; i++) {
                data[i] = data[i].Conj();
            }
            return data;
        }//CaptureData();

        /// <summary>
        /// Same capture, plotted when Plot is set; plot errors are caught and ignored.
        /// </summary>
        protected Complex[] CaptureData(ref bool overload) {
            Complex[] data = CaptureData(mReceiver, ref overload);
            if (Plot) {
                try {
                    AlignMgrExec.AddSeriesToGraphBox(DataSaveUtil.ToSpec(data));
                } catch { }
            }
            return data;
        }//CaptureData()

        /// <summary>
        /// Computes absolute mean
        /// </summary>
        /// <param name="data">Raw capture values.</param>
        /// <returns>Computed absolute mean.</returns>
        protected double AbsMean(Complex[] data) {
            // Gives the magnitude of the mean, not the mean of magnitudes: the samples are summed
            // as complex values first, so 1 and -1 give 0, while a constant sample of magnitude
            // 0.5 gives 0.5.
            Complex sum = 0.0;
            for (int i = 0; i < data.Length; i++) {
                sum = sum + data[i];
            }
            return sum.Mag() / data.Length;
        }//AbsMean()

        /// <summary>
        /// Computes FS level in dBm based on capture level.
        /// </summary>
        /// <param name="atten">Query ATT level.</param>
        /// <returns>Computed result.</returns>
        protected IfAtten CalCFullScaleDBm(IfAtten atten) {
            // Computes -20·log10(√2.5·π·level): level 0.01 gives √2.5·π·0.01 ≈ 0.04967, so about
            // 26.08; a zero level gives positive infinity.
            atten.level = -20 * Math.Log10(((Math.Sqrt(2.5) * Math.PI * atten.level)));
            return atten;
        }//CalCFullScaleDBm()

        /// <summary>
        /// Computes FS level in dBm based on capture level.
        /// </summary>
        /// <param name="atten">Query ATT level.</param>
        /// <returns>Computed result.</returns>
        protected double CalCFullScaleDBm(double level) {
            // Same formula as the IfAtten overload, applied to a bare value.
            level = -20 * Math.Log10(((Math.Sqrt(2.5) * Math.PI * level)));
            return level;
        }//CalCFullScaleDBm()

        /// <summary>
        /// Called by Measure outside validation; must return the attenuator index to use and its
        /// full-scale level.
        /// </summary>
        internal abstract IfAtten AjustIFAttAndGetFullScaleDBm(IfAtten atten);

        /// <summary>
        /// Called by GetThreeData when a pass overloads and retries remain; returns the new index
        /// and level.
        /// </summary>
        internal abstract IfAtten HandleOverload(IfAtten atten);

    }//class SignleStep

    #region class SingleStepWithFindIFAtt
    /// <summary>
    /// Finds the index by search: first the lowest index free of overload at all three LO shifts in
    /// turn, then a refinement of the measured level toward an expected magnitude.
    /// </summary>
    class SingleStepWithFindIFAtt : SignleStep {

        internal SingleStepWithFindIFAtt(int blocksize) : base(blocksize) { }

        internal override IfAtten AjustIFAttAndGetFullScaleDBm(IfAtten atten) {
            AlignMgrExec.UpdateDataTab(thisCal, StatusMessageFilterLevels.Verbose, new string[] { "Aligning IF attenuator..." });
            atten = FirstSearchIFAtt(atten);

            // The LO offset is -50e6 for high-side IF with the 300M filter and +50e6 otherwise,
            // added to LoOffsetFreqeuncy, while the ADC offset is LoOffsetFreqeuncy alone.
            double step = mReceiver.DownConverter.IfFrequencies == IfFrequencies.HighSideIF && mReceiver.DownConverter.IfOutputFilters == IfOutputFilters.Filter300M_300kg  ? 
                -50e+6 : 50e+6;
            SetupHw(1024, step + LoOffsetFreqeuncy, LoOffsetFreqeuncy, atten.setting );
            if (!SkipLoNulling) {
                // DAC set 3 belongs to this search capture; sets 0 to 2 belong to the shifted
                // captures.
                int[] n = LoNullingDacValue[3];
                mReceiver.DownConverter.ApplyIQLoNullingDac(n[0], n[1], n[2], n[3]);
            }

            atten = FindIfAttenSetting(atten);
            return atten;
        }//AjustIFAttAndGetFullScaleDBm()

        /// <summary>
        /// Moves one index up, resets the level to the target and refines again; FindIfAttenSetting
        /// may raise the index further.
        /// </summary>
        internal override IfAtten HandleOverload(IfAtten atten) {
            atten.setting = atten.setting + 1;
            atten.level = targetMixerLevel;
            SetupHw(1024, 50e+06 +LoOffsetFreqeuncy , LoOffsetFreqeuncy, atten.setting);
            atten = FindIfAttenSetting(atten);
            return atten;
        }//HandleOverLoad()

        #region private methods
        private IfAtten FindIfAttenSetting(IfAtten atten) {
            Complex[] data = null;
            // The starting index is kept as the lower bound for the refinement walk below.
            int index = atten.setting;
            // The trigger source is saved and replaced with Auto for the search captures, then
            // restored before returning.
            TriggerSources triggerSource = mReceiver.Digitizer.Channels[0].TriggerSource;
            mReceiver.Digitizer.Channels[0].TriggerSource = TriggerSources.Auto;
            mReceiver.Digitizer.Apply();
            mReceiver.Digitizer.Start(false);
            mReceiver.Digitizer.TriggerArm(1);
            // The high-frequency step-cal source is on only during the search and is switched off
            // again at the end.
            mReceiver.DownConverter.StepCalHighFreqEnable = true;
            mReceiver.DownConverter.StepCalSwitch = true;
            mReceiver.DownConverter.Apply();
            HiPerfTimer.BusyWait(0.1);

            bool overload = true;
            // Raises the index until a capture is free of overload; index 16 is the last one
            // tried.
            while (overload && atten.setting < 17) {
                SetDownConverterIFAtt(atten.setting);
                data = CaptureData(ref overload);
                if (overload) {
                    atten.setting = atten.setting + 1;
                }
            }

            if (overload) {
                throw new Exception("\nAn unexpected overloaded was detected during IF attenuator optimization.");
            }

            // Expected mean magnitude: pow = 10^((level-20)/10), zrms = √(2·pow·50), expected =
            // 1/(zrms·5π). For level -13: pow ≈ 5.012e-4, zrms ≈ 0.2239, expected ≈ 0.2844.
            double pow = Math.Pow(10, (atten.level - 20) / 10);
            double zrms = Math.Sqrt(2 * pow * 50);
            double expected = 1 / (zrms * 5 * Math.PI);
            atten.level = AbsMean(data);
            AlignMgrExec.UpdateDataTab(thisCal, StatusMessageFilterLevels.DataPoints, new string[] { string.Format("target={0}, level={1}", expected, atten.level) });

            // Only a capture above the expected value is refined. The first estimate adds half the
            // dB excess to the index: a level twice the expected value gives 20·log10(2) ≈ 6.02,
            // half of that is 3.01, rounded to +3.
            if (expected < atten.level) {
                //first estimation
                atten.setting = (int)Math.Round(atten.setting + 20 * Math.Log10(atten.level / expected) / 2);

                // Clamps the estimate to the last valid index, 16.
                if (atten.setting >= 17) {
                    atten.setting = 16;
                }

                SetDownConverterIFAtt(atten.setting);
                data = CaptureData(ref overload);
                atten.level = AbsMean(data);
                double err = Math.Abs(atten.level - expected);
                double nextErr = 0.0;
                // The walk goes up while the level is still above expected, and down when the
                // estimate overshot.
                int incr = expected < atten.level ? 1 : -1;
                AlignMgrExec.UpdateDataTab(thisCal, StatusMessageFilterLevels.Verbose, new string[] { string.Format("err={0}, incr={1}, level={2}", err, incr, atten.level) });
                // Steps one index at a time while the error shrinks, and stops on a worse step, at
                // index 17, on an overload, or when a downward step would go below the starting
                // index. nextErr is reset after each improvement so the loop continues.
                while (index <= atten.setting + incr && atten.setting + incr < 17 && nextErr < err && !overload) {
                    SetDownConverterIFAtt(atten.setting + incr);
                    data = CaptureData(ref overload);
                    double level = AbsMean(data);
                    nextErr = Math.Abs(level - expected);
                    if (nextErr < err) {
                        err = nextErr;
                        atten.setting += incr;
                        atten.level = level;
                        nextErr = 0.0;
                    }
                }

                if (overload) {
                    throw new Exception("\nAn unexpected overloaded was detected during IF attenuator optimization.");
                }
            }

            // Rewritten because the last trial in the walk may have been a rejected, worse index.
            SetDownConverterIFAtt(atten.setting);
            // level holds a mean magnitude here; it is converted to the full-scale value returned
            // to Measure.
            atten.level = CalCFullScaleDBm(atten.level);

            // Undoes the search setup: the capture stops, the high-frequency source is switched
            // off, and the saved trigger source is restored.
            mReceiver.Digitizer.Stop();
            mReceiver.DownConverter.StepCalHighFreqEnable = false;
            mReceiver.DownConverter.StepCalSwitch = true;
            mReceiver.DownConverter.Apply();
            mReceiver.Digitizer.Channels[0].TriggerSource = triggerSource;
            mReceiver.Digitizer.Apply();
            HiPerfTimer.BusyWait(0.1);
            AlignMgrExec.UpdateDataTab(thisCal, StatusMessageFilterLevels.DataAndResults, new string[] { 
                string.Format("find IF ATT{0}, {1}, {2},{3}", atten.setting.ToString(), atten.level.ToString(), 
                mReceiver.DownConverter.IfOutputFilters.ToString(), mReceiver.DownConverter.IfFrequencies.ToString()) });

            return atten;
        }//FindIfAttenSetting()

        private IfAtten FirstSearchIFAtt(IfAtten atten) {
            // For each of the three shifts, with nulling DAC sets 0 to 2, the index rises until
            // the capture is free of overload; the index carries over between shifts, so it never
            // decreases.
            double[] loFreqShift = new double[] {
                -Args.FreqShift, 0.0 , Args.FreqShift };
            int i = 0;
            foreach (double shift in loFreqShift) {
                SetupHw(mBlocksPerCapture, shift, shift, atten.setting);
                bool overload = true;
                if (!SkipLoNulling) {
                    int[] n = LoNullingDacValue[i++];
                    mReceiver.DownConverter.ApplyIQLoNullingDac(n[0], n[1], n[2], n[3]);
                }

                while (overload && atten.setting < 17) {
                    IfAttenSetting s = mReceiver.DownConverter.IFAttenuatorConfigration.QueryIfAttenSetting(atten.setting);
                    mReceiver.DownConverter.SetIFAtt(s.PreAtt, s.PostAtt);
                    // The data is discarded; only the overload flag decides whether the index
                    // rises.
                    Complex[] data = CaptureData(ref overload);

                    if (overload) {
                        atten.setting = atten.setting + 1;
                    }
                }

                if (overload) {
                    throw new Exception("\nAll IF attenuator settings result in the ADC being overloaded.");
                }

            }
            return atten;
        }//FirstSearchIFAtt()
        #endregion private methods

    }//class SingleStepWithFindIFAtt

    #endregion class SingleStepWithFindIFAtt

    #region class SingleStepWithFixIFAtt
    /// <summary>
    /// Uses the caller's FixAttIndex without searching and only measures the full-scale level
    /// there; any overload ends the measurement.
    /// </summary>
    class SingleStepWithFixIFAtt : SignleStep {

        internal SingleStepWithFixIFAtt(int blocksize) : base(blocksize) { }

        internal override IfAtten AjustIFAttAndGetFullScaleDBm(IfAtten atten) {
            atten.setting = FixAttIndex;
            // Unlike the search subclass, the LO offset is always +50e6 above LoOffsetFreqeuncy,
            // whatever the IF side or filter.
            SetupHw(1024, 50e+06 + LoOffsetFreqeuncy, LoOffsetFreqeuncy, atten.setting );

            if (!SkipLoNulling) {
                int[] n = LoNullingDacValue[3];
                mReceiver.DownConverter.ApplyIQLoNullingDac(n[0], n[1], n[2], n[3]);
            }

            atten = FindIfAttenSetting(atten);
            return atten;
        }//AjustIFAttAndGetFullScaleDBm()

        /// <summary>
        /// The index is fixed, so an overload in GetThreeData cannot be retried and ends the
        /// measurement.
        /// </summary>
        internal override IfAtten HandleOverload(IfAtten atten) {
            throw new Exception("\nAn unexpected overloaded was detected during IF attenuator optimization.");
        }

        #region private methods
        /// <summary>
        /// Same setup and restore as the search version, but with one capture at the fixed index;
        /// its mean magnitude is always converted to full scale, with no refinement.
        /// </summary>
        private IfAtten FindIfAttenSetting(IfAtten atten) {
            Complex[] data = null;
            ReceiverModule receiver = mReceiver;

            TriggerSources triggerSource = receiver.Digitizer.Channels[0].TriggerSource;
            receiver.Digitizer.Channels[0].TriggerSource = TriggerSources.Auto;
            receiver.Digitizer.Apply();
            receiver.Digitizer.Start(false);
            receiver.Digitizer.TriggerArm(1);
            receiver.DownConverter.StepCalHighFreqEnable = true;
            receiver.DownConverter.StepCalSwitch = true;
            receiver.DownConverter.Apply();
            HiPerfTimer.BusyWait(0.1);

            bool overload = true;
            SetDownConverterIFAtt(atten.setting);
            data = CaptureData(ref overload);

            if (overload) {
                throw new Exception("\nAn unexpected overloaded was detected during IF attenuator optimization.");
            }

            atten.level = AbsMean(data);
            atten = CalCFullScaleDBm(atten);

            receiver.Digitizer.Stop();
            receiver.DownConverter.StepCalHighFreqEnable = false;
            receiver.DownConverter.StepCalSwitch = true;
            receiver.DownConverter.Apply();
            receiver.Digitizer.Channels[0].TriggerSource = triggerSource;
            receiver.Digitizer.Apply();
            HiPerfTimer.BusyWait(0.1);
            return atten;
        }//FindIfAttenSetting()
        #endregion private methods

    }//class SingleStepWithFixIFAtt

    #endregion class SingleStepWithFixIFAtt

}//namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
