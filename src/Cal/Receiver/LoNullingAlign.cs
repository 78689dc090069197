/*
 * Measures and cancels first-LO feedthrough on the receiver by driving an I/Q nulling DAC, and
 * separately checks a stored nulling table. A shared base class puts the hardware in a fixed
 * measurement state (PreSetupHW) and retunes the LO and digitizer for each IF offset
 * (LoNullingSetUp). It reads feedthrough as the zero bin of an FFT of one captured block.
 * LoNullingAlign finds a DAC setting for each offset by measuring a slope and iterating toward the
 * null, and keeps only offsets that end below -40 dB. LoNullingVerify applies the table's DAC
 * values across a span and records the residual; both classes use AfterAction to report what
 * earlier LoNullingAlignment calls stored, so it belongs after them. LoNullingData holds a
 * frequency/adjustment table and answers queries by linear interpolation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Agilent.ModularInstruments;
using Agilent.ModularInstruments.Core.DspLib;
using Agilent.ModularInstruments.Core.Events;
using Agilent.ModularInstruments.Core.Module;
using Agilent.ModularInstruments.Core.Utility;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Digitizer;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.DownConverter;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;
using Agilent.MimeVia.ModuleDriver.TRxModule.Receiver;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{

    #region ---     Align      ---
    /// <summary>
    /// Common state and measurement helpers for the align and verify passes; subclasses implement
    /// LoNullingAlignment and may override AfterAction.
    /// </summary>
    abstract class LoNullingAlignBase
    {
        protected ReceiverModule mReceiver;
        protected int mProgress;
        protected PropertyLimits<Int32> m_Limits_DACoffset = new PropertyLimits<int>(-15150, 15150);
        protected readonly int mDefaultDacOffset = 0;
        /// <summary>
        /// Added to every IF offset in LoNullingSetUp; PreSetupHW sets it from the digitizer
        /// settings and LoNullingVerify sets it back to zero afterwards.
        /// </summary>
        protected Double mLoBias = 0.0;
        internal abstract bool LoNullingAlignment(IfFrequencies ifFreq, double[] frequencies);
        internal PrintDebugInforArgs PrintDebugEventArg { get; set; }
        internal updateProgressArgs PregressArg { get; set; }
        internal PrintDebugInfor PrintDebugInforMethod { get; set; }
        internal UpdateProgress ReportProgressMethod { get; set; }
        internal bool OpenStepCalSginal { get; set; }
        internal bool UseHighStepCalFrequency { get; set; }
        internal double CentralFreqeuncy { get; set; }
        internal double SecondLoFrequency { get; set; }
        internal bool SaveResult { get; set; }
        /// <summary>
        /// OpenStepCalSginal, UseHighStepCalFrequency and SaveResult start false until the caller
        /// sets them.
        /// </summary>
        internal LoNullingAlignBase(ReceiverModule receiver, int defaultDACOffset)
        {
            mReceiver = receiver;
            mDefaultDacOffset = defaultDACOffset;
            OpenStepCalSginal = false;
            UseHighStepCalFrequency = false;
            SaveResult = false;
        }

        /// <summary>
        /// Graphs only when a debug target exists and there are at least two points.
        /// </summary>
        protected void UpdateGraphic(double[] data)
        {
            if (PrintDebugEventArg != null && PrintDebugEventArg.Execer != null && data != null && data.Length>1)
            {
                PrintDebugEventArg.Execer.AddSeriesToGraphBox(data);
            }
        }

        /// <summary>
        /// Each call adds the fixed interval in PregressArg, so total progress depends on how often
        /// subclasses call it (once per frequency point in both passes).
        /// </summary>
        protected void UpdateProgress()
        {
            if (ReportProgressMethod != null && PregressArg != null)
            {
                PregressArg.progress += PregressArg.progessInter;
                ReportProgressMethod(PregressArg);
            }
        }
        /// <summary>
        /// Level and message are stored on the shared argument object before the debug callback
        /// runs, so the callback reads them from there.
        /// </summary>
        protected void UpdateDebugMessage(StatusMessageFilterLevels level, String message)
        {
            if (PrintDebugEventArg != null && ReportProgressMethod != null)
            {
                PrintDebugEventArg.Message = message;
                PrintDebugEventArg.Level = level;
                PrintDebugInforMethod(PrintDebugEventArg);
            }
        }

        /// <summary>
        /// Moves the LO input by ifOffset plus mLoBias and sets the channel offset to the negative
        /// of that same amount, cancelling the shift on the digitizer side. Example:
        /// SecondLoFrequency 1e9, ifOffset 5e6 and a bias of about 381.47 Hz give an LO of
        /// 1,005,000,381.47 Hz and a channel offset of -5,000,381.47 Hz. IF attenuation restarts at
        /// 0 for each point.
        /// </summary>
        protected void LoNullingSetUp(double ifOffset)
        {
            Double loFreq = SecondLoFrequency;
            Double freqOffset = ifOffset+mLoBias;
            loFreq += freqOffset;

            mReceiver.DownConverter.LoInputFrequency = loFreq;
            mReceiver.DownConverter.SetIFAtt(0);
            mReceiver.Digitizer.Channels[0].OffsetFrequency = -freqOffset;
            mReceiver.Apply();

            UpdateDebugMessage(StatusMessageFilterLevels.DataPoints, String.Format("     Setup: CF{0:F}, offset {1:F}, freqoffset {2:F}, LO {3:F}, LOf {4:F5} ",
               mReceiver.DownConverter.RfCenterFrequency,
                ifOffset,
                freqOffset,
                this.SecondLoFrequency,
                loFreq));
        }

        /// <summary>
        /// Called at the start of every LoNullingAlignment; it resets the receiver, so earlier
        /// settings are lost, then fixes gain, turns ports, loopback and corrections off, and
        /// configures one vector-averaged 2048-sample capture at 200e6. It throws
        /// HardwareInitializationException if the clock or either VCO does not lock.
        /// </summary>
        protected void PreSetupHW(ReceiverModule receiver)
        {
            receiver.Reset();

            //Set LO nulling switch; close the switch when adjust LO nulling table;
            receiver.DownConverter.LoNullingSwitch = true;

            //open/close LO in switch; 
            receiver.RFIO.Reset();
            receiver.RFIO.PortInEnabled = false;
            receiver.RFIO.PortOutEnabled = false;
            receiver.RFIO.LoopBack = false;
            receiver.RFIO.LoopBackLimiting = false;
            receiver.RFIO.Apply();

            //stop measurement
            receiver.Digitizer.Stop();
            receiver.FEGainModeAuto = false;
            receiver.FEGainState = -20.0;

            // The software latch is unlocked only around this write and locked again, holding IF
            // filter 0 for the pass.
            receiver.m_ifFilterSoftwareLatch.Locked = false;
            receiver.IfFilter = 0;
            receiver.m_ifFilterSoftwareLatch.Locked = true;

            receiver.DownConverter.EnableVCOCombineTuning = false;
            // When set, the step-cal switch is turned on and its high-frequency selection follows
            // UseHighStepCalFrequency; otherwise the high-frequency selection is set before the
            // switch is turned off.
            if (this.OpenStepCalSginal)
            {
                receiver.DownConverter.StepCalSwitch = true;
                receiver.DownConverter.StepCalHighFreqEnable = this.UseHighStepCalFrequency;
            }
            else
            {
                receiver.DownConverter.StepCalHighFreqEnable = true;
                receiver.DownConverter.StepCalSwitch = false;
            }

            //disable corrections
            receiver.UseLoNullingCorrection = false;
            receiver.UseRfCorrection = false;
            receiver.UseShiftIF = false;
            receiver.UseIfAttenCorrection = false;
            receiver.UseIfSlopeCorrection = false;
            receiver.UseStepCalCorrection = false;

            //digitizer channel settings
            receiver.Digitizer.UseAllCalFilterTaps = true;
            receiver.Digitizer.Channels[0].OffsetFrequency = 0.0;
            receiver.Digitizer.Channels[0].BlockSize = 2048;
            receiver.Digitizer.Channels[0].SampleRate = 200e6;
            receiver.Digitizer.Channels[0].BlocksPerCapture = 256;
            receiver.Digitizer.Channels[0].TriggerPeriod = 2048;
            receiver.Digitizer.Channels[0].Accumulation.Mode = AccumulationModes.VectorAverage;
            receiver.Digitizer.Channels[0].TriggerMode = TriggerModes.PerCapture;
            receiver.Digitizer.Channels[0].TriggerSource = TriggerSources.Auto;
            receiver.Digitizer.Channels[0].TriggerArmRequired = false;
            receiver.Digitizer.Channels[0].ContinuousMode = false;

            // With the values above: 200e6 / 2048 / 256 ≈ 381.47 Hz; read back from the channel,
            // so it follows any change to those three settings.
            this.mLoBias = receiver.Digitizer.Channels[0].SampleRate / receiver.Digitizer.Channels[0].BlockSize / receiver.Digitizer.Channels[0].BlocksPerCapture;
            receiver.Apply();
            receiver.DownConverter.SetIFAtt(0);


            // Digitizer Clock Source must be set to front panel so that
            // we lock to external reference
            if (ClockSources.FrontPanelClockIn != receiver.Digitizer.ClockSource)
            {
                try
                {
                    receiver.Digitizer.SetClockSource(ClockSources.FrontPanelClockIn);
                }
                catch
                {
                    throw new HardwareInitializationException("Set Clock source to Front Pannel Fail");
                }
            }

            // Re-reads the source after the switch, so a call that returned without error but did
            // not take effect is still caught.
            if (ClockSources.FrontPanelClockIn != receiver.Digitizer.ClockSource)
                throw new HardwareInitializationException("Digitizer fail to lock to external reference");

            if (receiver.DownConverter.VCOCntrl.Vco1.UnLocked || receiver.DownConverter.VCOCntrl.Vco2.UnLocked)
                throw new HardwareInitializationException("DownConverter PLL unlocked!");

            HiPerfTimer.BusyWait(0.1); //wait for ADC to settle
        }


        /// <summary>
        /// Returns element 0 of the captured array after GetSpec has transformed it in place, the
        /// zero bin that callers treat as LO feedthrough and convert to dB by dividing its
        /// magnitude by the block size.
        /// </summary>
        protected Complex GetFeedThrough(ReceiverModule reciever)
        {
            Complex[] data = GetData(reciever);
            GetSpec(data);
            return data[0];
        }

        protected Complex GetSpec(Complex[] data)
        {
            Dsp.fft(data, data.Length, 1);
            return data[0];
        }

        protected Complex[] GetSpec(ReceiverModule reciever)
        {
            Complex[] data = GetData(reciever);
            Dsp.fft(data, data.Length, 1);
            return data;
        }

        /// <summary>
        /// Captures one block from channel 0 as interleaved I/Q doubles and packs them into
        /// BlockSize Complex values. Both waits are registered before Start so the events cannot
        /// arrive unobserved, and the finally removes them on every path, including timeouts.
        /// Throws on trigger timeout, completion timeout or ADC overload; the align and verify
        /// loops catch these to move on to the next IF attenuator.
        /// </summary>
        protected Complex[] GetData(ReceiverModule receiver)
        {
            int tapLength = receiver.Digitizer.Channels[0].BlockSize; 	// blocksize = filter length on digitizer filter
            // Two doubles per complex sample: 2048 samples need 4096 doubles.
            Double[] cic_data = new Double[tapLength*2]; //for complex data
            Boolean overload = false;

            receiver.Digitizer.Channels[0].OutputDataType = DataTypes.Complex;
            receiver.Digitizer.Channels[0].OutputDomain = OutputDomains.Time;
            receiver.Digitizer.Apply(false);

            ICoreWaitObject doneTrig = receiver.CoreEvents.RegisterWaitForEvent(DigitizerEventBits.TrigState0);
            ICoreWaitObject doneWaitObject = receiver.CoreEvents.RegisterWaitForEvent(DigitizerEventBits.Done0);

            try
            {
                receiver.Digitizer.Stop();
                receiver.Digitizer.Start(false);

                if (!receiver.CoreEvents.WaitForEvent(doneTrig, 1000))
                    throw new InternalApplicationException("Measurement did not trigger (TrigState0)");

                if (!receiver.CoreEvents.WaitForEvent(doneWaitObject, 1000))
                    throw new InternalApplicationException("Measurement did not finish (Done0)");

                receiver.Digitizer.GetData<double>(0, new ArraySegment<double>(cic_data, 0, cic_data.Length), 1, null, out overload);
            }
            finally
            {
                receiver.CoreEvents.RemoveSignal(doneTrig);
                receiver.CoreEvents.RemoveSignal(doneWaitObject);
            }

            Complex[] fftout = new Complex[tapLength];
            if (!overload)
            {
                int i = 0;
                // j advances twice per i, so sample k takes re from cic_data[2k] and im from
                // cic_data[2k+1].
                for (int j = 0; i < fftout.Length; i++)
                {
                    fftout[i].re = cic_data[j++];
                    fftout[i].im = cic_data[j++];
                }
            }
            else
            {
                throw new Exception("\nADC overload during LO nulling measurement.");
            }
            return fftout;
        }


        /// <summary>
        /// LoNullingAlign overrides this to graph its adjustments; LoNullingVerify overrides it to
        /// report, save and check limits.
        /// </summary>
        internal virtual void AfterAction()
        {
            //do nothing;
        }

    }

    /// <summary>
    /// Finds the nulling DAC I/Q for each IF offset and keeps the successful points in Frequency
    /// and Ajustment. SlopeValue and IterateValue are the DAC steps used for the slope measurement
    /// and the start of iteration, and are set before use.
    /// </summary>
    class LoNullingAlign : LoNullingAlignBase
    {
        internal Complex SlopeValue { get; set; }
        internal Complex IterateValue { get; set; }
        internal double[] Frequency { get; private set; }
        internal Complex[] Ajustment { get; private set; }
        /// <summary>
        /// Keeps every successful Ajustment array across calls, so AfterAction graphs all passes
        /// together.
        /// </summary>
        List<Complex[]> adjustList;
        internal LoNullingAlign(ReceiverModule receiver, int defaultDACOffset)
            : base(receiver, defaultDACOffset)
        {
            this.Ajustment = null;
            adjustList = new List<Complex[]>();
        }

        /// <summary>
        /// Changes the caller's frequencies array: a failing offset is moved by 250 kHz and
        /// retried, and one that still fails becomes NaN. Example: offsets {-10e6, 0, 10e6} where 0
        /// stays above -40 dB both times end as {-10e6, NaN, 10e6}, with Frequency = {-10e6, 10e6}.
        /// Returns false on null input or cancellation and throws if no offset succeeds.
        /// </summary>
        internal override bool LoNullingAlignment(IfFrequencies ifFreq, double[] frequencies)
        {
            if (frequencies == null)
                return false;

            PreSetupHW(this.mReceiver);

            int numdata = 0;
            // Tunes once to CentralFreqeuncy; each point then moves only the LO and digitizer
            // offset through LoNullingSetUp.
            mReceiver.Frequency = this.CentralFreqeuncy;
            mReceiver.Apply();
            Complex[] adjust = new Complex[frequencies.Length];
            double freqM;
            for (int i = 0; i < frequencies.Length; i++)
            {
                if (PrintDebugEventArg != null && PrintDebugEventArg.Execer.CancellationPending)
                {
                    return false;
                }
                freqM = SecondLoFrequency + frequencies[i];
                freqM *= 1e-6;
                string loFreq = String.Format("{0:F1}", freqM) + " MHz";
                UpdateDebugMessage(StatusMessageFilterLevels.DataAndResults, "Nulling 1st LO at " + loFreq + "...");
                double feed = 0.0;
                adjust[i] = LoNulling(frequencies[i], out feed);
                // feed is the dB value from IterateFeedThrough, 20·log10(|zero bin| / BlockSize).
                if (feed > -40.0)
                {
                    frequencies[i] += 250e3;  //a RF spur problem caused by TCXO
                    adjust[i] = LoNulling(frequencies[i], out feed);
                }
                if (feed > -40)
                {
                    frequencies[i] = double.NaN;
                }
                else
                {
                    numdata++;
                }

                this.UpdateProgress();
            }

            // j advances only for kept points, so freq and adj stay index-aligned and keep their
            // original order.
            if (numdata > 0)
            {
                double[] freq = new double[numdata];
                Complex[] adj = new Complex[numdata];
                for (int i = 0, j = 0; i < frequencies.Length; i++)
                {
                    if (!double.IsNaN(frequencies[i]))
                    {
                        freq[j] = frequencies[i];
                        adj[j++] = adjust[i];
                    }
                }
                Frequency = freq;
                Ajustment = adj;
                adjustList.Add(Ajustment);
                return true;
            }
            else
            {
                string message = "\nUnable to sufficiently nil LO feed through at any IF offset from " + SecondLoFrequency.ToString("F");
                this.UpdateDebugMessage(StatusMessageFilterLevels.PassFail, message);
                throw new Exception(message);
            }

        }

        /// <summary>
        /// Flattens every stored adjustment array into re, im pairs in call order and graphs them
        /// as one series.
        /// </summary>
        internal override void AfterAction()
        {
            List<double> tempAdjustment = new List<double>();
            foreach (Complex[] com in adjustList)
            {
                foreach (Complex c in com)
                {
                    tempAdjustment.Add(c.re);
                    tempAdjustment.Add(c.im);
                }
            }
            this.UpdateGraphic(tempAdjustment.ToArray());
        }

        private Complex LoNulling(double ifOffset, out double feedthrough)
        {
            LoNullingSetUp(ifOffset);
            return NullLo(out feedthrough);
        }

        /// <summary>
        /// Two stages: a slope and starting point from AdjustIFAtt2GetSlope, then a fixed number of
        /// correction steps; returns the final DAC I/Q and reports its feedthrough in dB.
        /// </summary>
        private Complex NullLo(out double feedthrough)
        {
            Complex iq = 0.0;
            Complex newLo = 0.0;

            Complex slope = AdjustIFAtt2GetSlope(out iq, out newLo);

            feedthrough = IterateFeedThrough(slope, ref iq, newLo);
            return iq;
        }

        //this method calculates the LO amplitude as we iterate through one IF Attenuator setting
        private double IterateFeedThrough(Complex slope, ref Complex iq, Complex newLo)
        {

            double gdb;
            int iterationTotal = 10;

            Complex diff = 0.0;
            // Each step treats slope as dIQ/dLo, moves iq by -newLo·slope and measures again.
            // Example: if Lo(iq) = 100 - 0.5·iq, then slope is -2; from iq -100 with newLo 150,
            // diff is -300 and iq becomes 200, where Lo is 0. The loop always takes 10
            // measurements with no early exit.
            for (int i = 0; i < iterationTotal; ++i)
            {
                diff = newLo * slope;
                newLo = MeasureLoFeedThrough(iq - diff);
                iq = iq - diff;
            }

            // Same dB scaling as the verify pass, relative to the block size.
            gdb = 20.0 * Math.Log10((newLo.Mag()) / (mReceiver.Digitizer.Channels[0].BlockSize));

            UpdateDebugMessage(StatusMessageFilterLevels.DataAndResults, string.Format("     Iterated feed through: {0}, {1}, {2}", 
            gdb, (int)iq.re, (int)iq.im));
            return gdb;
        }

        //Calculate the slope of the LO feed through vs IQ of the LO nulling DAC
        //Also set the IF attenuator appropriately to maintain LO above -60 dBFS (worst case) without overloading the FFT
        private Complex AdjustIFAtt2GetSlope(out Complex iq, out  Complex newLo)
        {
            // One up measurement of LO feedthru
            Complex delta = new Complex(this.SlopeValue);

            // Two basic measurements and IQ offset calculations
            Complex deltalo = 0.0;
            Complex slope = 0.0;
            newLo = 0.0;
            iq = 0.0;
            // i is declared outside the loop so the exception below can report the index where the
            // search stopped.
            int i = 0;

            //after this, the attenuators seem to be exhausted
            for (i = 1; i < AbstractIFAttenuator.TotalNumber; ++i)
            {
                // Set IF Attenuation
                mReceiver.DownConverter.SetIFAtt(i);

                // Index 0 is skipped. The first index whose two measurements both succeed is kept
                // for the rest of this point, including IterateFeedThrough, and a capture that
                // throws, such as on ADC overload, moves on to the next index.
                try
                {
                    // With iq still 0 the two measurements straddle the default offset. Example:
                    // SlopeValue (200, 0) and results 50 at +100 and 150 at -100 give slope = -200
                    // / (150 - 50) = -2.
                    deltalo = MeasureLoFeedThrough(iq + (delta / 2.0));

                    // One down measurement of LO feedthru
                    newLo = MeasureLoFeedThrough(iq - (delta / 2.0));
                }
                catch
                { continue; }

                //calculate dLo divide by dIQ
                slope = -1.0 * delta / (newLo - deltalo);
                string message = String.Format("   ---->ATT:{0}, slope:{1:F4}, {2:F4},", i, slope.re, slope.im);
                UpdateDebugMessage(StatusMessageFilterLevels.Verbose, message);
                break;
            }

            // A zero slope means no attenuator gave two good measurements; the message includes
            // the final index.
            if (slope == 0.0)
            {
                throw new Exception("the IF ATT were exhausted!" + i.ToString());
            }

            // Iterate final once
            iq = 0.0;
            // Restarts from iq = -IterateValue/2 at the attenuator chosen above and hands that
            // point and its measurement to IterateFeedThrough.
            delta = new Complex(this.IterateValue);
            newLo = MeasureLoFeedThrough(iq - (delta / 2.0));
            iq = iq - (delta / 2.0);
            UpdateDebugMessage(StatusMessageFilterLevels.Verbose, String.Format("   ------>newLo:{0:F4},{1:F4}, iq:{2:F4}, {3:F4}", newLo.re, newLo.im, iq.re, iq.im));
            return slope;
        }

        //input is DCA offset value (IQ)
        //output LO (complex amplitude in hence fft)
        //measureLoFeedThrough just applies the complex value for the DAC to get the
        //complex LO feedthrough amplitude (no tuning)
        private Complex MeasureLoFeedThrough(Complex iq)
        {
            Complex tuple = 0.0;
            // Set Reasonable Limit
            int rIValue = (int)Math.Round(iq.re);
            rIValue = m_Limits_DACoffset.Clip(rIValue);
            // Iterate I Components
            int i0 = mDefaultDacOffset + rIValue;
            int i1 = mDefaultDacOffset - rIValue;

            // Set Reasonable Limit
            int rQValue = (int)Math.Round(iq.im);
            rQValue = m_Limits_DACoffset.Clip(rQValue);
            // Iterate Q Component
            int q0 = mDefaultDacOffset + rQValue;
            int q1 = mDefaultDacOffset - rQValue;

            mReceiver.DownConverter.ApplyIQLoNullingDac(i0, i1, q0, q1);

            // Brief pause between writing the DAC and capturing.
            HiPerfTimer.BusyWait(0.005);
            tuple = GetFeedThrough(mReceiver);

            // The literal 2048 matches the BlockSize set in PreSetupHW.
            UpdateDebugMessage(StatusMessageFilterLevels.Verbose,
                String.Format("     DAC Re, Im\t{0}, {1}, {2}, {3},{4:F4}",
                    i0, i1, q0, q1, 20.0 * Math.Log10(tuple.Mag() / 2048.0)));
            return tuple;
        }

    }
    #endregion

    #region ---     Verify      ---

    /// <summary>
    /// Applies a stored nulling table's DAC values over a span of LO frequencies and measures
    /// residual feedthrough. Results build up in the lists below, which AfterAction reports, saves
    /// and compares with VerificationLimits; the lists are never cleared, so repeated calls append.
    /// </summary>
    class LoNullingVerify : LoNullingAlignBase
    {
        /// <summary>
        /// Threshold compared with feed plus attenuator index in AfterAction.
        /// </summary>
        internal double VerificationLimits { get; set; }
        List<double> feed = new List<double>();
        List<double> frequensiesList = new List<double>();
        List<double> attlist = new List<double>();
        List<double> dacI = new List<double>();
        List<double> dacQ = new List<double>();

        internal LoNullingVerify(ReceiverModule receiver, int defaultDACOffset)
            : base(receiver, defaultDACOffset)
        {
        }

        /// <summary>
        /// Only the first and last entries of frequencies are used. Example: 3 entries from -50e6
        /// to 50e6 use the 25 MHz step, floor(100e6 / 25e6) + 1 = 5 points at -50, -25, 0, 25 and
        /// 50 MHz; more than four entries switch to a 1 MHz step.
        /// </summary>
        internal override bool LoNullingAlignment(IfFrequencies ifFreq, double[] frequencies)
        {
            if (frequencies == null)
                return false;

            PreSetupHW(this.mReceiver);
            // Zeroing the bias after PreSetupHW places each LO exactly at SecondLoFrequency plus
            // the offset, and that frequency is what the table lookup receives.
            this.mLoBias = 0;
            mReceiver.Frequency = this.CentralFreqeuncy;
            // Correction is on here, unlike the align pass, and the table's DAC values are also
            // applied explicitly below.
            mReceiver.UseLoNullingCorrection = true;
            mReceiver.Apply();

            double first = frequencies.First();
            double last = frequencies.Last();
            double span = frequencies.Length>4?1e06:25.0e06;
            int pointOfNulling = (int)Math.Floor((last-first)/span);
            pointOfNulling +=1;
            for (int j = 0; j < pointOfNulling; j++)
            {
                if (PrintDebugEventArg != null && PrintDebugEventArg.Execer.CancellationPending)
                {
                    return false;
                }
                double okFreq = first + j * span;
                double freqM = SecondLoFrequency + okFreq;
                freqM *= 1e-6;
                string loFreq = String.Format("{0:F1}", freqM) + " MHz";
                UpdateDebugMessage(StatusMessageFilterLevels.DataAndResults, "verify 1st LO at " + loFreq + "...");
                LoNullingSetUp(okFreq);
                this.frequensiesList.Add(mReceiver.DownConverter.LoInputFrequency);
                mReceiver.Apply();

                int[] value = mReceiver.DownConverter.Cal.LoNullingCal.Query(ifFreq, mReceiver.DownConverter.LoInputFrequency, 0,1,2,3);
                this.dacI.Add(value[0] - mDefaultDacOffset);
                this.dacQ.Add(value[2] - mDefaultDacOffset);
                mReceiver.DownConverter.ApplyIQLoNullingDac(value[0], value[1], value[2], value[3]);


                double feed = 0.0;
                int i = 0;
                Complex[] data = null;
                int att = 0;
                // Starts at attenuator 0 and stops at the first capture that succeeds, recording
                // that index. If every capture throws, att ends as TotalNumber and feed stays 0.0.
                for (i = 0; i < AbstractIFAttenuator.TotalNumber; ++i)
                {
                    if (PrintDebugEventArg != null && PrintDebugEventArg.Execer.CancellationPending)
                    {
                        return false;
                    }
                    mReceiver.DownConverter.SetIFAtt(i);
                    try
                    {
                        data = GetSpec(mReceiver);
                        // Zero bin in dB relative to block size, as in IterateFeedThrough.
                        feed = 20.0 * Math.Log10(data[0].Mag() / mReceiver.Digitizer.Channels[0].BlockSize);
                        att = i;
                    }
                    catch
                    {
                        att = i + 1;
                        continue;
                    }
                    double[] spec = ToSpecAmp(data);

                    this.UpdateGraphic(spec);

                    break;
                }

                this.attlist.Add(att);
                this.feed.Add(feed);

                this.UpdateProgress();

                UpdateDebugMessage(StatusMessageFilterLevels.PassFail, string.Format("{0:F}, {1:F}, {2}",
                    this.mReceiver.DownConverter.LoInputFrequency, feed, att.ToString()));
            }

            return true;
        }

        /// <summary>
        /// Prints one "LO, feed, att, I, Q" line per point, optionally saves the five columns,
        /// graphs the feed values, and then throws at the first point whose feed plus attenuator
        /// index reaches VerificationLimits. Example: -72 dB at attenuator 4 gives -68, which
        /// passes a limit of -60. Saving and graphing come before the check, so they happen even on
        /// failure.
        /// </summary>
        internal override void AfterAction()
        {
            double[] retFeed = this.feed.ToArray();
            double[][] datas2save = new double[5][];
            double[] firstIfs = this.frequensiesList.ToArray();
            double[] att = this.attlist.ToArray();
            double[] daci = this.dacI.ToArray();
            double[] dacq = this.dacQ.ToArray();
            datas2save[0] = firstIfs;
            datas2save[1] = retFeed;
            datas2save[2] = att;
            datas2save[3] = daci;
            datas2save[4] = dacq;
            StringBuilder sb = new StringBuilder(firstIfs.Length);
            for (int i = 0; i < firstIfs.Length; i++)
            {
                sb.AppendLine(string.Format("{0:F}, {1:F}, {2}, {3}, {4}", firstIfs[i], retFeed[i], att[i],daci[i],dacq[i]));
            }
            string msg = sb.ToString();
            UpdateDebugMessage(StatusMessageFilterLevels.PassFail, msg);
            if (SaveResult)
            {
                SaveResults(mReceiver, datas2save, true);
            }
            this.UpdateGraphic(retFeed);
            for (int i = 0; i < retFeed.Length; i++)
            {
                if (retFeed[i] +att[i] >= this.VerificationLimits)
                {
                    throw new Exception(String.Format("Validation fail at {0}, the feed through is {1:F}", firstIfs[i], retFeed[i]));
                }
            }
        }

        /// <summary>
        /// The verification flag chooses both the folder label ("Align" or "Verify") under "LoNull"
        /// and the name given to the processor ("Nulling" or "feedThrough"); module and temperature
        /// go to the directory creator, and the file gets a csv suffix.
        /// </summary>
        internal static void SaveResults(ReceiverModule receiver, double[][] datas2save, bool verification)
        {
            string verstr = verification==false?"Align":"Verify";
            string ClassName = verification == false ? "Nulling" : "feedThrough";
            GetFileNameWithLocalPath pathor = new GetFileNameWithLocalPath();
            pathor.DirectoryCreator = new AlignmentDataSaverDirectoryCreator(
                receiver.TransceiverModule, false, "LoNull", verstr, true, receiver.Temperature
                );
            pathor.SufixName = "csv";
            LoNullFeedThroughProcessor processor = new LoNullFeedThroughProcessor();
            processor.FilePath = ClassName;
            processor.Data = datas2save;
            TextDataSaver saver = new TextDataSaver();
            saver.MessageCreator = processor;
            saver.Pathor = pathor;
            saver.Save();
        }

        /// <summary>
        /// Converts each bin to dB relative to array length plus a fixed 13.01; zero magnitudes are
        /// raised to 1e-19 so Log10 gives a finite value instead of negative infinity.
        /// </summary>
        private double[] ToSpecAmp(Complex[] iq)
        {
            double[] spec = new double[iq.Length];
            for (int i = 0; i < spec.Length; i++)
            {
                double temp = iq[i].Mag();
                if (temp == 0.0)
                {
                    temp += 1e-19;
                }
                temp = 20.0 * Math.Log10(temp / iq.Length) + 13.01;
                spec[i] = temp;
            }

            return spec;
        }
    }
    #endregion

    #region --- Result class---
    /// <summary>
    /// Serializable table of IF offsets (Frequencis) with index-aligned complex adjustments; the
    /// lookup assumes Frequencis is ascending. TableNumber is -1 after construction or reset.
    /// </summary>
    [Serializable]
    class LoNullingData
    {
        internal double[] Frequencis;
        internal Complex[] Adjustment;
        /// <summary>
        /// Counts Frequencis, not Adjustment; other members index Adjustment up to this count.
        /// </summary>
        internal int DataNumbers
        {
            get
            {
                if (Frequencis != null)
                {
                    return Frequencis.Length;
                }
                else
                {
                    return 0;
                }
            }
        }
        internal double FistIFFrequency { get; set; }
        internal IfFrequencies IfFrequency { get; set; }

        internal int TableNumber { get; set; }
        internal LoNullingData()
        {
            Frequencis = null;
            Adjustment = null;
            ResetAdjusetmentToDefault();
            TableNumber = -1;
        }

        /// <summary>
        /// Returns zero when either array is missing. Example: Frequencis {0, 1e6, 2e6} and
        /// Adjustment {(0,0), (10,20), (30,20)}: 1.5e6 picks index 1 and returns (10,20) +
        /// 0.5·(20,0) = (20,20); 3e6 also picks index 1 and extrapolates to (50,20).
        /// </summary>
        internal Complex Query(double LoOffsetFrequency)
        {
            Complex adjust = 0.0;
            if (Frequencis == null || Adjustment == null)
            {
                return adjust;
            }
            int index = SearchIndexInOffset(LoOffsetFrequency);
            if (index < 0 || index >= DataNumbers)
            {
                return adjust;
            }
            adjust = CalcutelateAdjustment(LoOffsetFrequency, index);
            return adjust;
        }

        /// <summary>
        /// The offset from FistIFFrequency is limited to ±100 MHz by GetIfOffset before the lookup.
        /// </summary>
        internal Complex QueryByLoFrequency(double loFrequency)
        {
            double offset = GetIfOffset(loFrequency, this.FistIFFrequency);
            return Query(offset);
        }

        /// <summary>
        /// Allocates Adjustment only when it is null and frequencies exist, then zeroes it; in the
        /// constructor both arrays are null, so only TableNumber changes.
        /// </summary>
        internal void ResetAdjusetmentToDefault()
        {
            if (this.Adjustment == null && DataNumbers>0)
            {
                this.Adjustment = new Complex[DataNumbers];
            }
            if (Frequencis != null && Adjustment != null)
            {
                for (int i = 0; i < Adjustment.Length; i++)
                {
                    Adjustment[i] = 0.0;
                }
            }
            TableNumber = -1;
        }
        /// <summary>
        /// Interleaves re, im per entry, so n entries give 2n doubles; null when there is nothing
        /// to export.
        /// </summary>
        internal double[] ToDoubleArray()
        {
            if (Adjustment == null || DataNumbers <=0)
            {
                return null;
            }

            double[] ret = new double[DataNumbers * 2];
            int i = 0; int j = 0;
            while (i < DataNumbers)
            {
                ret[j++] = this.Adjustment[i].re;
                ret[j++] = this.Adjustment[i].im;
                i++;
            }
            return ret;
        }

        /// <summary>
        /// A blank-line prefix, then one "offset, re, im," row per entry.
        /// </summary>
        public override string ToString()
        {
            if (DataNumbers <= 0)
            {
                return string.Empty;
            }
            StringBuilder sb = new StringBuilder(DataNumbers + 1);
            sb.AppendLine("\n");
            for (int i = 0; i < DataNumbers; i++)
            { 
                sb.AppendLine(String.Format("{0:F}, {1:F}, {2:F},",this.Frequencis[i],this.Adjustment[i].re,this.Adjustment[i].im));
            }

            return sb.ToString();
        }
        /// <summary>
        /// Straight-line interpolation between entries index and index+1; offsets outside the table
        /// extend the nearest end segment.
        /// </summary>
        protected virtual Complex CalcutelateAdjustment(double ifOffset, int index)
        {
            double convertFactor = ifOffset - Frequencis[index];
            double indexOffset = Frequencis[index + 1] - Frequencis[index];
            return (
                Adjustment[index]
                + ((convertFactor * (Adjustment[index + 1] - Adjustment[index])) / indexOffset)
                );
        }

        string ToString(double offset, Complex adjust)
        {
            return String.Format("{0:F}, {1:F}, {2:F},", offset, adjust.re, adjust.im);
        }
        /// <summary>
        /// Stops at the first entry not below ifOffset, or at the last entry, then steps back one,
        /// so with two or more entries the result lies between 0 and Length - 2. Example: 3 entries
        /// and an offset below the first give index 0.
        /// </summary>
        int SearchIndexInOffset(double ifOffset)
        {
            int index = 0;
            while (this.Frequencis[index] < ifOffset && index < this.Frequencis.Length - 1)
            {
                index++;
            }
            //the last two can cause ArgumentOutOfRangeExceptions
            //go back one index so that we always have two lo values to
            //to draw a line in the middle.
            if (0 < index)
            {
                index--;
            }
            return index;
        }

        /// <summary>
        /// Example: loFreq 1.15e9 with firstIf 1.0e9 gives 150e6, which is clamped to 100e6.
        /// </summary>
        double GetIfOffset(double loFreq, double firstIf)
        {
            double offset = loFreq - firstIf;
            if (offset < -100e06)
            {
                offset = -100e06;
            }
            else if (100e06 < offset)
            {
                offset = 100e06;
            }
            return offset;
        }

    }

    #endregion


}
