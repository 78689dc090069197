/*
 * Measures the receiver's IF response at each of 17 IF attenuator indices by playing a chirp from
 * the RF source's baseband generator back into the receiver digitizer. SetUpHwAndCheckConnection
 * must run first. It calls Setup, which resets both modules, checks clocking and PLL lock, and
 * programs the digitizer, triggers and arb waveform. Setup returns a frequency offset, which is
 * kept in mLoBias for Align. Align then tunes both modules to the IF path and calls the abstract
 * IfResponse for each index. Subclasses build IfResponse on GetIfResponse, which sets the
 * attenuation, captures IQ through IqCapture and turns the capture into a spectrum in Response. At
 * index 0 a power search picks the source level, and later indices keep that level.
 */
using System;
using Agilent.ModularInstruments;
using Agilent.ModularInstruments.Core.DspLib;
using Agilent.ModularInstruments.Core.Events;
using Agilent.ModularInstruments.Core.Register;
using Agilent.ModularInstruments.Core.Settings;
using Agilent.ModularInstruments.Core.Utility;
using Agilent.ModularInstruments.M9214.MoonstoneAPI;
using Agilent.ModularInstruments.Trigger;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.BBG;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Digitizer;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.DownConverter;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;
using Agilent.MimeVia.ModuleDriver.TRxModule.Receiver;
using Agilent.MimeVia.ModuleDriver.TRxModule.Source;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    /// <summary>
    /// Subclasses set chirpNumber in their constructor, which picks the waveform Setup loads, and
    /// implement IfResponse by picking bins out of the spectrum GetIfResponse returns.
    /// </summary>
    abstract class IFAttAlignAlgorithm
    {
        /// <summary>
        /// Called by Align once for each attenuator index from 0 to 16, in ascending order, so the
        /// power search at index 0 always runs before the other indices.
        /// </summary>
        internal abstract Complex[] IfResponse(ReceiverModule receiver, SourceModule rfSource, int ifAttenIndex, bool validate);
        /// <summary>
        /// Upper bound of both power searches, copied from MaxSourcePower in
        /// SetUpHwAndCheckConnection; it stays 0 until that method runs.
        /// </summary>
        double mMaxSourcePowerLevel;
        /// <summary>
        /// Lower bound of the binary power search; SearchPower's overload error message quotes this
        /// value.
        /// </summary>
        const double mMinSourcePowerLevel = -50.0;
        /// <summary>
        /// Offset returned by Setup and added to the IF center frequency in Align; it stays zero
        /// until SetUpHwAndCheckConnection gets through Setup.
        /// </summary>
        double mLoBias = 0.0;

        /// <summary>
        /// One argument object is reused for every message, with Message and Level overwritten each
        /// time; while it is null, UpdateDebugMessage sends nothing.
        /// </summary>
        internal PrintDebugInforArgs PrintDebugEventArg
        {
            get;
            set;
        }
        /// <summary>
        /// Shared by progress reports and graph updates; UpdateProgress adds progessInter to its
        /// progress once per attenuator index.
        /// </summary>
        internal updateProgressArgs PregressArg
        {
            get;
            set;
        }
        internal IFAttAlignAlgorithm()
        {

        }
        internal PrintDebugInfor PrintDebugInforMethod
        {
            get;
            set;
        }
        internal UpdateProgress ReportProgressMethod
        {
            get;
            set;
        }
        /// <summary>
        /// Invoked without a null check whenever Plot is true, so it must be set before plotting is
        /// enabled.
        /// </summary>
        internal UpdateGraphDelegate UpdateGraphMethod
        {
            get;
            set;
        }
        internal bool Plot
        {
            get;
            set;
        }
        /// <summary>
        /// When true, Align moves the digitizer IF center frequency to plus or minus 300e6 before
        /// applying the receiver.
        /// </summary>
        internal bool NormalizeIFCF
        {
            get;
            set;
        }
        internal int MaxSourcePower
        {
            get;
            set;
        }
        /// <summary>
        /// Returns 17 entries, one per IF attenuator index. If exec.CancellationPending turns true,
        /// the loop stops before the next index and the remaining entries stay null. The receiver
        /// is set up once per call, and the source power left by the index 0 search is reused for
        /// indices 1 to 16.
        /// </summary>
        public Complex[][] Align(AlignMgr exec, ReceiverModule receiver, SourceModule rfSource, IRxIFFilter filter, IRxIFPath iFFreq, bool validate)
        {
            Complex[][] data = new Complex[17][];
            // The IF filter can only be written with the software latch open; it is relocked at
            // once, the same pattern Setup uses.
            receiver.m_ifFilterSoftwareLatch.Locked = false;
            receiver.IfFilter = (int)filter.IfFilter;
            receiver.m_ifFilterSoftwareLatch.Locked = true;
            // The receiver is tuned to the frequency the source actually reached, not the
            // requested one, so both modules share exactly the same frequency.
            rfSource.Frequency = iFFreq.CenterFrequency + this.mLoBias;
            rfSource.Apply();
            receiver.Frequency = rfSource.ActualFrequency;
            if (this.NormalizeIFCF)
            {
                this.NormalizeIfCf(receiver);
            }
            receiver.Apply();
            for (int i = 0; i < 17 && !exec.CancellationPending; i++)
            {
                this.UpdateDebugMessage(StatusMessageFilterLevels.DataAndResults, string.Format("Measuring " + iFFreq.IfPath.ToString() + "  IF at IF attenuator index " + string.Format("{0:D}", i) + "...", new object[0]));
                data[i] = this.IfResponse(receiver, rfSource, i, validate);
                this.UpdateProgress();
            }
            return data;
        }

        /// <summary>
        /// Keeps the sign of the current IF center frequency and forces its magnitude to 300e6. For
        /// example, 250e6 becomes 300e6 and -250e6 becomes -300e6; any negative value ends up as
        /// -300e6.
        /// </summary>
        private void NormalizeIfCf(ReceiverModule receiver)
        {
            if (receiver.Digitizer.IfCenterFrequency >= 0.0)
            {
                if (receiver.Digitizer.IfCenterFrequency != 300000000)
                {
                    receiver.Digitizer.IfCenterFrequency = 300000000;
                }
            }
            else if (receiver.Digitizer.IfCenterFrequency != 300000000)
            {
                receiver.Digitizer.IfCenterFrequency = -300000000.0;
            }
        }

        /// <summary>
        /// Makes up to 5 attempts, each running Setup and one test capture. Any exception starts
        /// the next attempt. If the fifth attempt fails, a generic exception replaces the original
        /// one. The first successful attempt breaks out of the loop.
        /// </summary>
        internal void SetUpHwAndCheckConnection(ReceiverModule receiver, SourceModule rfSource, double arbLevel)
        {
            this.mMaxSourcePowerLevel = this.MaxSourcePower;
            int NumberOfSetupAttempts = 5;
            for (int i = 0; i < NumberOfSetupAttempts; i++)
            {
                try
                {
                    mLoBias = Setup(receiver, rfSource, arbLevel, 0, 0);
                    bool overload = false;
                    // The test capture proves the trigger chain fires: a trigger or completion
                    // timeout in IqCapture throws and causes another attempt.
                    Complex[] data = IqCapture(receiver, ref overload);
                    if (Plot)
                    {
                        UpdateGraphic(receiver.DownConverter.IfOutCenterFrequency, data);
                    }
                }
                catch
                {
                    if (i == NumberOfSetupAttempts - 1)
                        throw new Exception("trigger abnormal!");
                    continue;
                }
                break;
            }
        }

        private double FindProperMaxSourcePower(ReceiverModule receiver, SourceModule rfSource)
        {
            double level = 10;
            bool overload = true;
            do
            {
                try
                {
                    rfSource.PowerLevel = level;
                    rfSource.Apply();
                    IqCapture(receiver, ref overload);
                }
                catch
                {
                    level--;
                    continue;
                }
                break;
            } while (overload && level >= mMinSourcePowerLevel);
            return level;
        }
        /// <summary>
        /// Stops the digitizer.
        /// </summary>
        internal void CleanUp(ReceiverModule receiver, SourceModule rfSource)
        {
            receiver.Digitizer.Stop();            
        }

        /// <summary>
        /// Preparitional cabling connection should be done before calling this method. 
        /// </summary>
        internal double Setup(ReceiverModule receiver, SourceModule rfSource, double arbLevel, int srcTrigger, int rcvTrigger)
        {
            // Setup over common setting.
            receiver.Reset();
            // Every listed receiver correction is turned off, and front-end gain is pinned to
            // state 0 with auto mode off, so these stay fixed for all later captures.
            receiver.UseRfCorrection = false;
            receiver.UseShiftIF = false;
            receiver.UseStepCalCorrection = false;
            receiver.UseIfSlopeCorrection = false;
            receiver.UseExtRfCorrection = false;
            receiver.UseTemperatureCorrection = false;
            receiver.Digitizer.UseAllCalFilterTaps = true;
            receiver.DownConverter.EnableVCOCombineTuning = false;
            receiver.FEGainModeAuto = false;
            receiver.FEGainState = 0;

            // Check hardware connection
            if (receiver.Digitizer.ClockSource != ClockSources.FrontPanel)
            {
                try // use exception as an escape, in case the caller had his modules locked.
                { receiver.Digitizer.SetClockSource(ClockSources.FrontPanel); }
                catch { throw new HardwareInitializationException("Set Clock source to Front Pannel Fail"); }
            }
            // The clock source is read back after setting it, so a source that was accepted but
            // did not take effect also fails here.
            if (receiver.Digitizer.ClockSource != ClockSources.FrontPanel)
            {
                throw new HardwareInitializationException("Digitizer fail to lock to external reference");
            }
            // Both downconverter VCOs must report lock, otherwise setup aborts.
            if (receiver.DownConverter.VCOCntrl.Vco1.UnLocked || receiver.DownConverter.VCOCntrl.Vco2.UnLocked)
            {
                throw new HardwareInitializationException("DownConverter PLL unlocked!");
            }            

            // Setup Receiver
            receiver.m_ifFilterSoftwareLatch.Locked = false;
            // Filter index 0 is used only during setup; Align writes the path's own filter later.
            receiver.IfFilter = 0;
            receiver.m_ifFilterSoftwareLatch.Locked = true;
            receiver.Frequency = 5.0000000298023224e8;

            // Setup Digitizer
            DigitizerChannel channel = receiver.Digitizer.Channels[0];
            // The digitizer runs at the same 200e6 rate as the BBG, with 2048-sample blocks, so
            // one block holds exactly one period of the 2048-sample arb waveform.
            channel.SampleRate = 200e6f;
            channel.BlockSize = 2048;
            // Each capture vector-averages 32768 blocks; SearchPower drops this to 1 during its
            // search and restores it before its final capture.
            channel.BlocksPerCapture = Math.Abs(32768);
            channel.TriggerPeriod = 2048;
            channel.TriggerMode = TriggerModes.PerCapture;

            int trgIndex = 2;
            receiver.Triggers[trgIndex].Direction = TriggerDirection.Out; //trigger 3, producer
            receiver.Triggers[trgIndex].OutputPortSource = TriggerSource.Nb2p0ModuleFrontPanel;
            receiver.Triggers[trgIndex].Mode = TriggerMode.Edge;
            receiver.Triggers[trgIndex].Polarity = TriggerPolarity.ActiveHigh;
            receiver.Triggers[trgIndex].Enabled = true;
            receiver.Triggers[trgIndex].Apply(true);

            // Captures wait for Trigger3 with a fixed delay of 1059, and they need an explicit
            // arm, which IqCapture issues before each capture.
            channel.TriggerSource = TriggerSources.Trigger3;
            channel.TriggerDelay = 1059;
            channel.TriggerArmRequired = true;
            channel.Accumulation.Mode = AccumulationModes.VectorAverage;
            channel.ContinuousMode = true;

            // Setup Downconverter
            receiver.LoopBack = true;
            receiver.RFIO.LoopBackLimiting = false;
            receiver.Apply();

            // Setup Source
            rfSource.Reset();
            BBG_SubModule bbg = rfSource.BBG;            
            Arb arb = bbg.Channels[0].Arb;

            // Setup source BBG
            bbg.Stop();
            bbg.Reset();
            // Both lists are cleared so that a repeated Setup does not append to segments and
            // sequences left by an earlier call.
            arb.BlockRamSegmentList.Clear();
            arb.SequenceList.Clear();
            int[] data=null;
            // chirpNumber 2 selects the two-chirp waveform; any other value loads a single
            // 2048-sample chirp. Both return 4096 ints, 2048 interleaved I/Q pairs, which matches
            // the 2048-sample segment below.
            if (chirpNumber == 2)
            {
                data = GetBiChirpData(arbLevel);
            }
            else
            {
                data = GetChirpData(arbLevel, 2048);
            }
            // A single 2048-sample IQ64Bit block-RAM segment holds the waveform, and one field and
            // one sequence refer to it.
            MemorySegment ms = new MemorySegment(2048u, ArbDataFormat.IQ64Bit, true);            
            arb.BlockRamSegmentList.Add(ms);
            arb.SetMemory(ms, 0, new ArraySegment<int>(data));
            FieldList fieldList = new FieldList();
            fieldList.Add(new Field(false, ArbDataFormat.IQ64Bit, ArbDataSource.BlockRam, 2048, 1, 0, ms));
            arb.SequenceList.Add(new Sequence(fieldList, 0, 0, 1));
            bbg.Channels[0].Input = BBG_SubModule.Inputs.Arb;
            bbg.Channels[0].Output = BBG_SubModule.Outputs.Dac;

            // Trigger
            // Setup RF Source
            trgIndex = 3;
            // Source trigger index 3 is driven from module trigger 3 in gate mode, with a duration
            // of 3e-6 s.
            rfSource.Triggers[trgIndex].OutputPortSource = TriggerSource.Nb2p0ModuleTrigger3;
            rfSource.Triggers[trgIndex].Direction = TriggerDirection.Out;
            rfSource.Triggers[trgIndex].Mode = TriggerMode.Gate;
            rfSource.Triggers[trgIndex].Duration = 3.0 / 1e6;
            rfSource.Triggers[trgIndex].Enabled = true;
            rfSource.Triggers[trgIndex].Apply(true);


            bbg.Reg.Event.Write(-1);
            bbg.Reg.Event.Read();

            bbg.Channels[0].SampleRate = 200e6f;
            rfSource.Frequency = 5.0000000298023224e8; // correct frequency will be set later.
            // Starting power only; SearchPower at attenuator index 0 overwrites it.
            rfSource.PowerLevel = 4;
            // Complex BBG output
            bbg.IQModulationOn = true;
            bbg.Apply();

            rfSource.OutputEnabled = true;
            rfSource.LoopBack = true;
            rfSource.UseIfCorrection = false;
            rfSource.UseResidualErrorCorrection = false;
            rfSource.Apply();

            // No complex stuff, use I channel only
            bbg.RegFeldspar.ModeA.Field(ModeBF.Mult1Select).Write(1);
            bbg.RegFeldspar.ScaleA.Q.Write(0);
            bbg.RegFeldspar.ScaleA.I.Write(0x200000);

            bbg.Reg.Event.Read();
            bbg.Reg.Event.Write(-1);
            bbg.Reg.Event.Read();

            // The generator is stopped and restarted so that it plays the newly loaded sequence
            // with the register settings above.
            bbg.Stop();
            bbg.Start();

            HiPerfTimer.BusyWait(0.025);

            ((Reg32Enumerable)(rfSource.Modulator).Reg.RfEvent).Write(-1);
            // The caller stores this value in mLoBias, and Align adds it to every source
            // frequency.
            const double loBias = 2.9802322387695312;
            return loBias;
        }
        private int[] GetChirpData(double arbLevel, int length)
        {
            Complex[] data = new Complex[length];
            int[] arbData = new int[length * 2];
            double level = arbLevel < 1 ? arbLevel * 2147483648.0 : Int32.MaxValue;
            Complex conjData = (double)Math.Sqrt(length / 2) * (new Complex(1, 1));
            for (uint i = 0; i < length; i++)
            {
                double phase = (double)(i * i) * Math.PI / ((double)length);
                data[i].re = (Math.Cos(phase));
                data[i].im = (Math.Sin(phase));
                arbData[2 * i] = (int)Math.Round(level * data[i].re);
                arbData[2 * i + 1] = (int)Math.Round(level * data[i].im);
                data[i] = conjData * data[i].Conj();
            }
            return arbData;
        }

        /// <summary>
        /// Builds two 1024-sample chirps, so the waveform repeats every 1024 samples and a
        /// 2048-point FFT sees energy only in even bins. Each sample is also turned by a phasor
        /// that advances 2*pi/2048 per sample, one full turn over the block, which moves that
        /// energy up one bin into the odd bins.
        /// </summary>
        private int[] GetBiChirpData(double arbLevel)
        {
            Complex[] data = new Complex[2048];
            int[] arbData = new int[4096];
            double level = arbLevel < 1 ? arbLevel * 2147483648.0 : Int32.MaxValue;
            double phaseStep = Math.PI * 2.0f / 2048.0f;
            Complex singleStep = new Complex(Math.Cos(phaseStep), Math.Sin(phaseStep));
            Complex scale = new Complex(1, 0);
            for (uint i = 0; i < 2048; i++)
            {
                double phase = (double)((i % 1024) * (i % 1024)) * Math.PI / (1024.0f);
                data[i].re = (Math.Cos(phase));
                data[i].im = (Math.Sin(phase));
                data[i] = data[i] * scale;
                // The phasor is advanced by repeated complex multiplication rather than
                // recomputed, so it carries rounding error accumulated over all 2048 steps.
                scale = scale * singleStep;
                arbData[2 * i] = (int)Math.Round(level * data[i].re);
                arbData[2 * i + 1] = (int)Math.Round(level * data[i].im);
            }
            return arbData;
        }

        /// <summary>
        /// The data is cloned first, because Response overwrites its input array in place.
        /// </summary>
        private void UpdateGraphic(double ifcf, Complex[] data)
        {
            Complex[] d = (Complex[])data.Clone();
            d = this.Response(ifcf, d);
            UpdateGraphic(d);
        }

        /// <summary>
        /// Converts each bin to 20*log10(|x|/N) + 13.01 for the graph. A zero magnitude is raised
        /// to 1e-19 so the logarithm stays finite. For example, with N = 2048, a magnitude of 2048
        /// plots as 13.01.
        /// </summary>
        private void UpdateGraphic(Complex[] response)
        {
            double[] value = new double[response.Length];
            double mag;
            for (int i = 0; i < value.Length; i++)
            {
                mag = response[i].Mag();
                if (mag == 0.0)
                    mag = mag + 1e-19;
                mag = 20.0 * Math.Log10(mag / ((double)response.Length)) + 13.01;
                value[i] = mag;
            }
            this.UpdateGraphMethod(this.PregressArg, value);
        }

        /// <summary>
        /// With validate set, the pre and post attenuator values are read from the attenuator table
        /// for this index, written directly to ATT9 and ATT11, and applied. Index 0 runs the power
        /// search, and other indices capture at the power it left. An overload in the final capture
        /// throws; otherwise the capture is converted to a spectrum.
        /// </summary>
        protected Complex[] GetIfResponse(ReceiverModule receiver, SourceModule rfSource, int ifAttenIndex, bool validate)
        {
            receiver.DownConverter.SetIFAtt(ifAttenIndex);
            Complex[] response;
            if (validate)
            {
                IfAttenSetting setting = receiver.DownConverter.IFAttenuatorConfigration.QueryIfAttenSetting(ifAttenIndex);
                receiver.DownConverter.ATT9 = setting.PreAtt;
                receiver.DownConverter.ATT11 = setting.PostAtt;
                receiver.Apply(true);
            }
            else
            {
                receiver.DownConverter.SetIFAtt(ifAttenIndex);
            }
            bool overload = false;
            response = null;
            if (ifAttenIndex == 0)
            {
                SearchPower(receiver, rfSource, ref overload, ref response);
            }
            else
            {
                response = this.IqCapture(receiver, ref overload);
            }
            if (overload)
            {
                throw new Exception("\nDigitizer overload detected in IQCapture().");
            }
            response = this.Response(receiver.DownConverter.IfOutCenterFrequency, response);
            if (this.Plot)
            {
                UpdateGraphic((Complex[])response.Clone());
            }
            return response;
        }

        #region For Auto Power Ranging
        /// <summary>
        /// Searches with single-block captures, sets the source 2 below the highest level that did
        /// not overload (a result of 5 gives 3), then restores the original block count for a fully
        /// averaged capture. If even that capture overloads, it throws.
        /// </summary>
        private void SearchPower(ReceiverModule receiver, SourceModule rfSource, ref bool overload, ref Complex[] response)
        {
            overload = false;
            this.UpdateDebugMessage(StatusMessageFilterLevels.PassFail, "Searching for proper source power....");
            int BlocksPerCapture = receiver.Digitizer.Channels[0].BlocksPerCapture;
            receiver.Digitizer.Channels[0].BlocksPerCapture = 1;
            receiver.Digitizer.Apply();
            double maxPower = this.BinaraySearchPower(receiver, rfSource);
            rfSource.PowerLevel = maxPower - 2;
            rfSource.Apply();
            receiver.Digitizer.Channels[0].BlocksPerCapture = BlocksPerCapture;
            receiver.Digitizer.Apply();
            response = this.IqCapture(receiver, ref overload);
            this.UpdateDebugMessage(StatusMessageFilterLevels.DataAndResults, string.Format("final Power {0:F2}", rfSource.PowerLevel));
            if (this.Plot)
            {
                this.UpdateGraphic(receiver.DownConverter.IfOutCenterFrequency, response);
            }
            if (overload)
            {
                throw new Exception("\nAuto ranging failed. Digitizer overload detected with " + string.Format("{0:F1}", mMinSourcePowerLevel) + " dBm input.");
            }
        }

        private double IteratePower(ReceiverModule receiver, SourceModule rfSource, ref Complex[] response)
        {
            bool overload = false;
            double level = mMaxSourcePowerLevel;
            do
            {
                rfSource.PowerLevel = level;
                rfSource.Apply();
                response = this.IqCapture(receiver, ref overload);
                level--;
                this.UpdateDebugMessage(StatusMessageFilterLevels.Verbose, string.Format("finding Power {0:F2}", rfSource.PowerLevel));
            }
            while (overload && level >= mMinSourcePowerLevel);
            return level;
        }

        /// <summary>
        /// Integer-step search between mMaxSourcePowerLevel and -50. An overloading probe lowers
        /// the upper bound and stops if one step lower is clean. A clean probe raises the lower
        /// bound and stops if one step higher overloads. With bounds 10 and -50 and overload above
        /// 3, the probes are -20, -4 and 4, and the result is 3. Without a stop, the last probe is
        /// returned.
        /// </summary>
        private double BinaraySearchPower(ReceiverModule receiver, SourceModule rfSource)
        {
            double upperLevel = mMaxSourcePowerLevel;
            double lowerLevel = mMinSourcePowerLevel;
            double level = upperLevel;
            while (upperLevel >= lowerLevel)
            {
                level = upperLevel - Math.Floor((upperLevel - lowerLevel) / 2);
                if (this.IsOverload(receiver, rfSource, level))
                {
                    upperLevel = level - 1;
                    // verify it
                    if (!(this.IsOverload(receiver, rfSource, level - 1)))
                    {
                        level--;
                        break;
                    }
                }
                else
                {
                    lowerLevel = level + 1;
                    // verify it
                    if (this.IsOverload(receiver, rfSource, level + 1))
                    {
                        break;
                    }
                }
                this.UpdateDebugMessage(StatusMessageFilterLevels.Verbose, string.Format("finding Power {0:F2}", rfSource.PowerLevel));
            }
            this.UpdateDebugMessage(StatusMessageFilterLevels.DataAndResults, string.Format("final Power {0:F2}", level));
            return level;
        }

        /// <summary>
        /// Sets and applies the source level, then takes one capture; the result is the digitizer's
        /// overload flag for that capture.
        /// </summary>
        private bool IsOverload(ReceiverModule receiver, SourceModule rfSource, double level, ref Complex[] response)
        {
            bool overload = true;
            rfSource.PowerLevel = level;
            rfSource.Apply();
            response = this.IqCapture(receiver, ref overload);
            return overload;
        }
        private bool IsOverload(ReceiverModule receiver, SourceModule rfSource, double level)
        {
            Complex[] response = null;
            return IsOverload(receiver, rfSource, level, ref response);
        }
        #endregion

        /// <summary>
        /// Windows the samples and flips every other sign, which moves the spectrum by half its
        /// length, then runs the FFT in place on the caller's array.
        /// </summary>
        private Complex[] Response(double ifcf, Complex[] response)
        {
            double[] w = Dsp.Window((long)response.Length, 0, 0, 1.0);
            double signal = 1;
            for (int i = 0; i < response.Length; i++)
            {
                response[i] = response[i] * w[i] * signal;
                signal = signal * -1;
            }
            Dsp.fft(response, response.Length, -1);
            // For a non-negative IF center, each bin k becomes the conjugate of bin (-k mod N),
            // which equals the spectrum of the conjugated input. For example, bin 1 takes bin 2047
            // when N = 2048, and bin 0 keeps its own, conjugated.
            if (ifcf >= 0.0)
            {
                Complex[] temp = (Complex[])response.Clone();
                // Conj it for IQ level correction. 
                for (int src = 0, dest = 0; src < temp.Length; src++, dest--)
                {
                    if (dest < 0)
                    { dest += temp.Length; }
                    response[src] = temp[dest].Conj();
                }
            }
            return response;
        }

        /// <summary>
        /// Set by subclass constructors; 2 selects GetBiChirpData in Setup, and any other value
        /// selects GetChirpData.
        /// </summary>
        protected int chirpNumber;
        /// <summary>
        /// Waits 30 ms, then restarts and arms the digitizer and waits up to 1000 each for the
        /// trigger and completion events, throwing on either timeout. The wait objects are
        /// registered before the restart, and the finally block removes them whether or not the
        /// capture succeeds. The result has BlockSize samples, 2048 after Setup.
        /// </summary>
        private Complex[] IqCapture(ReceiverModule receiver, ref bool overload)
        {
            HiPerfTimer.BusyWait(0.03);
            Complex[] response = new Complex[receiver.Digitizer.Channels[0].BlockSize];
            overload = false;
            const int WaitTime = 1000;
            ICoreWaitObject wait = receiver.CoreEvents.RegisterWaitForEvent(DigitizerEventBits.TrigState0);
            ICoreWaitObject wait1 = receiver.CoreEvents.RegisterWaitForEvent(DigitizerEventBits.Done0);
            try
            {
                receiver.Digitizer.Stop();
                receiver.Digitizer.Start(false);
                receiver.Digitizer.TriggerArm((int)TrigState.State_1);
                if (!receiver.CoreEvents.WaitForEvent(wait, WaitTime))
                {
                    throw new InternalApplicationException("Measurement did not trigger (TrigState0)");
                }
                if (!receiver.CoreEvents.WaitForEvent(wait1, WaitTime, null))
                {
                    throw new InternalApplicationException("Measurement did not finish (Done0)");
                }
                receiver.Digitizer.GetData<Complex>(0, new ArraySegment<Complex>(response, 0, response.Length), 1.0, null, out overload);
            }
            finally
            {
                receiver.CoreEvents.RemoveSignal(wait);
                receiver.CoreEvents.RemoveSignal(wait1);
            }
            return response;
        }

        /// <summary>
        /// Reports only when both the delegate and its argument are set.
        /// </summary>
        private void UpdateProgress()
        {
            if (this.ReportProgressMethod != null && this.PregressArg != null)
            {
                this.PregressArg.progress += this.PregressArg.progessInter;
                this.ReportProgressMethod(this.PregressArg);
            }
        }

        /// <summary>
        /// Only the argument is null-checked, so a set argument with no delegate would fail on the
        /// call.
        /// </summary>
        private void UpdateDebugMessage(StatusMessageFilterLevels level, string message)
        {
            if (this.PrintDebugEventArg != null)
            {
                this.PrintDebugEventArg.Message = message;
                this.PrintDebugEventArg.Level = level;
                this.PrintDebugInforMethod(this.PrintDebugEventArg);
            }
        }
    }
}
