/*
 * Checks the source's IQ mapping across a list of frequencies. At each frequency the source plays
 * an arb file, and either an external PXA or the module's own receiver reads three powers: the
 * wanted tone, the LO leakage at the carrier and the image. IQMapTest runs the sweep, sets up the
 * source for each point and calls one of two measurement helpers. It then checks signal-minus-LO
 * and signal-minus-image against thresholds and can write the results to a CSV. On the receiver
 * path, a BinarySearch drives GetData, which sets the receiver Power, takes a trace and reports
 * overload. AlignmentReporter passes every IReporting call on to an AlignMgr.
 */
namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Source
{
    using System;
    using System.IO;
    using System.Globalization;
    using System.Collections.Generic;
    using Agilent.BasebandStudio.AgtWfmPkgLib2;
    using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;
    using Agilent.MimeVia.ModuleDriver.TRxModule.Receiver;
    using Agilent.MimeVia.ModuleDriver.TRxModule.Source;
    using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Modulator;
    using static IqMapCal;

    /// <summary>
    /// Update to new IQ architecture
    /// </summary>
    public class IQMapVerification
    {
        /// <summary>
        /// When true, IQMapTest measures with the PXA and the PXA property must be set first;
        /// otherwise the internal receiver is used.
        /// </summary>
        bool mUsePxa;
        private PXA m_PXA;
        private ReceiverModule mReceiver;
        private SourceModule mSource;
        private BinarySearch mBinSearch;

        /// <summary>
        /// Minimum signal-to-image difference in dB; a point passes only when its difference is
        /// strictly greater.
        /// </summary>
        private double iqmaptestimagethreshold = 45;
        /// <summary>
        /// Minimum signal-to-LO difference in dB; a point passes only when its difference is
        /// strictly greater, so exactly 40 fails.
        /// </summary>
        private double iqmaptestlothreshold = 40;


        /// <summary>
        /// Sample rate given to PlayArbFile; defaults to 200e6 and is exposed through
        /// ArbPalySampleReate.
        /// </summary>
        private double mArbPlaySampleRate = 200e6;

        /// <summary>
        /// Subtracted from the raw DAC_C and DAC_G register reads so the CSV holds offsets from
        /// this value rather than raw codes.
        /// </summary>
        public int DefaultDacValude { get; set; }

        public double IQMapTestImageThreshold
        {
            get { return iqmaptestimagethreshold; }
            set { iqmaptestimagethreshold = value; }
        }
        public double IQMapTestLOThreshold
        {
            get { return iqmaptestlothreshold; }
            set { iqmaptestlothreshold = value; }
        }

        public IReporting Reporter { get; set; }

        public string FileName { get; set; }

        public string ArbDirectory { get; set; }

        /// <summary>
        /// When true, each frequency takes its path, attenuator and IQ drive settings from
        /// TxDefaultChannel, and the initial power level of 5 is skipped.
        /// </summary>
        public bool IqMapTestUseDefaultChannelSetting { get; set; }
        public bool SaveResult { get; set; }

        public bool UsePxa { get { return mUsePxa; } set { mUsePxa = value; } }

        public bool Plot { get; set; }

        public double ArbPalySampleReate
        {
            get { return mArbPlaySampleRate; }
            set { mArbPlaySampleRate = value; }
        }

        public double ElapsedTime { get; set; }
        public AlignDoneStatusEnum IQMapStatus { get; set; }

        public IQMapVerification(ReceiverModule receiver, SourceModule source)
        {
            mReceiver = receiver;
            mSource = source;
            // The search spans -20 to 20, prefers High, and uses GetData as its probe callback;
            // each probe value becomes a receiver Power setting.
            mBinSearch = new BinarySearch(-20, 20, BinarySearchResult.High, GetData, 4);
        }

        public PXA PXA
        {
            get
            {
                return m_PXA;
            }
            set
            {
                m_PXA = value;
            }
        }

        /// <summary>
        /// Returns Error at once for a null list. Threshold failures set Error but do not stop the
        /// loop, so every frequency is still measured and saved. Cancellation returns Cancel
        /// immediately. Any exception is reported and becomes Error.
        /// </summary>
        public AlignDoneStatusEnum IQMapTest(List<AlignmentFrequency> frequencies)
        {
            if (frequencies == null)
            {
                IQMapStatus = AlignDoneStatusEnum.Error;
                return IQMapStatus;
            }

            IQMapStatus = AlignDoneStatusEnum.NotRunning;
            try
            {
                if (mUsePxa)
                {
                    if (PXA == null)
                    {
                        Reporter.SetError("PXA null!");
                        return AlignDoneStatusEnum.Error;
                    }
                    // Puts the PXA in spectrum analyzer mode and resets it, then sets a 10 MHz
                    // span. That span covers the markers PXAGetIQMapPowers places 2 MHz either
                    // side of the carrier.
                    PXA.SendCommand(":INSTrument SA");
                    PXA.SendCommand("*RST");
                    PXA.SendCommand(":FREQuency:SPAN 10MHz");
                    PXA.SendCommand("CALC:MARK:STAT 1");
                }

                int index = 0;
                Reporter.UpdateProgess(0);

                // AlignmentReporter turns this count into a per-call progress step, so progress
                // reaches about 99 after one UpdateProgess per frequency.
                Reporter.SetProgressMax(frequencies.Count);

                mSource.IQModulationOn = false;
                // Set Arb data to SG
                if (!IqMapTestUseDefaultChannelSetting)
                {
                    mSource.PowerLevel = 5;
                }
                mSource.OutputEnabled = true;
                mSource.IQModulationOn = true;

                mSource.Apply();

                // ArbDirectory is joined to the file name without a separator, so it must end with
                // one. An empty result means neither a file nor a manifest resource matched.
                string arbfile = GetArbFileName(ArbDirectory + "sine_1M_100M_clk_P100_1.txt");
                if (arbfile == string.Empty)
                {
                    Reporter.SetError(string.Format("IQ Map Verification Aborted! Can't open arb file! Elapsed {0}", this.ElapsedTime));
                    IQMapStatus = AlignDoneStatusEnum.Error;
                    return IQMapStatus;
                }

             
                mSource.PlayArbFile(arbfile, Agilent.ModularInstruments.Receiver.StartTriggerType.ProgrammedTrigger, this.ArbPalySampleReate);

                // Reset is called once before the sweep, not for each frequency; the same search
                // object is reused at every receiver measurement.
                mBinSearch.Reset();

                double[] signalAmp = new double[frequencies.Count];
                double[] loAmp = new double[frequencies.Count];
                double[] deltaLoPower = new double[frequencies.Count];
             
                double[] receiverPower = new double[frequencies.Count];
                double[] feGainState = new double[frequencies.Count];

                double[] imageAmp = new double[frequencies.Count];
                double[] deltaImagePower = new double[frequencies.Count];


                int[] iOffset = new int[frequencies.Count];
                int[] qOffset = new int[frequencies.Count];


                // The IF filter is fixed at 2 for the whole sweep. The latch is released only
                // around the assignment and locked again before Apply sends it.
                mReceiver.m_ifFilterSoftwareLatch.Locked = false;
                mReceiver.IfFilter = 2;
                mReceiver.m_ifFilterSoftwareLatch.Locked = true;
                mReceiver.Apply();

                for (int j = 0; j < frequencies.Count; ++j)
                {
                    if (Reporter.CheckAbortion())
                    {
                        IQMapStatus = AlignDoneStatusEnum.Cancel;
                        return IQMapStatus;
                    }
                    if (IqMapTestUseDefaultChannelSetting)
                    {
                        mSource.RfChannelLock = true;
                    }
                    mSource.Frequency = frequencies[j].frequencyValue;
                    // When setting frequency automatically will set to C25 Mixer channel no matter we want it or not
                    if (mSource.Modulator.HWModulator.IsUsingC25MixerChannel(frequencies[j].frequencySoftwareBand))
                    {
                        // The power level depends on whether the software band uses the C25 mixer
                        // channel; both values are applied before the channel settings below.
                        mSource.PowerLevel = HardwareConstants.MinPowerSettingForC25MixerChannel;
                    }
                    else
                    {
                        mSource.PowerLevel = -100;
                    }

                    //Except when IqMapTestUseC25MixerChannel is true we do not need to update IQ Modulation when change frequency
                    mSource.Apply();

                    Reporter.UpdateStatus(string.Format("verifying {0} MHz", mSource.Frequency / 1E6));

                    //Should we set TX attenuator to fixed value or set TX level then using the path config implied by frequency unpon which we don't know
                    if (IqMapTestUseDefaultChannelSetting)
                    {
                        // The default settings are looked up from the frequency just applied and
                        // the mixer-channel flag. AMP7 picks the upper or lower output channel,
                        // and AMP9 picks the high- or low-power RFIO path.
                        ATTDefaultSettings attdefaultsetting = Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Source.TxDefaultChannel.QueryChannelSetting(mSource.Frequency, mSource.IsUsingC25MixerChannel);

                        mSource.Modulator.OutputChannel = attdefaultsetting.AMP7 ? eOutputChannel.UpperChannel : eOutputChannel.LowerChannel;
                        mSource.RFIO.SrcHiPwrPath = attdefaultsetting.AMP9 ? Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio.RFIOSrcPath.HighPower : Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio.RFIOSrcPath.LowPower;
                        mSource.RFIO.SrcMixerChannel = mSource.IsUsingC25MixerChannel;

                        mSource.Modulator.ATT1 = attdefaultsetting.Att1_Bypass;
                        mSource.Modulator.ATT2 = attdefaultsetting.Att2_Bypass;
                        mSource.Modulator.ATT3_4 = attdefaultsetting.Att3x_Bypass;
                        mSource.RFIO.Att5 = attdefaultsetting.Att5_Bypass;
                        mSource.RFIO.Att6 = attdefaultsetting.Att6_Bypass;

                        // IQDrive is negated and scaled by 1000, then truncated toward zero. For
                        // example, 3.5 becomes -3500 and 3.4567 becomes -3456.
                        mSource.IQDriveLevel_nmdB = (int)(attdefaultsetting.IQDrive * -1000.0);
                    }

                    mSource.Apply();

                    // In the PXA branch, receiverPower and feGainState are never written, so they
                    // stay 0 in the CSV.
                    signalAmp[j] = 0;
                    loAmp[j] = 0;
                    deltaLoPower[j] = 0;

                    receiverPower[j] = 0;

                    imageAmp[j] = 0;
                    deltaImagePower[j] = 0;
                    feGainState[j] = 0;

                    if (UsePxa)
                    {
                        // Measures at ActualFrequency as reported by the source, not the requested
                        // list value.
                        PXAGetIQMapPowers(PXA, mSource.ActualFrequency, out signalAmp[j], out loAmp[j], out imageAmp[j]);
                    }
                    else
                    {
                        ReceiverGetIQMapPowers(mSource.ActualFrequency, out signalAmp[j], out loAmp[j], out imageAmp[j], out receiverPower[j], out feGainState[j]);
                    }

                    iOffset[j] = mSource.Modulator.ReadDacControlReg(eIQControlDac.DAC_C) - DefaultDacValude;
                    qOffset[j] = mSource.Modulator.ReadDacControlReg(eIQControlDac.DAC_G) - DefaultDacValude;


                    // Signal -10 dBm and LO -55 dBm give a delta of 45, which passes the default
                    // 40. An LO at -50 gives exactly 40 and fails, because the test is <=.
                    deltaLoPower[j] = signalAmp[j] - loAmp[j];
                    if (deltaLoPower[j] <= iqmaptestlothreshold)
                    {
                        Reporter.SetError(string.Format("LO delta {0} <= {1}", deltaLoPower[j], iqmaptestlothreshold));
                        IQMapStatus = AlignDoneStatusEnum.Error;
                    }

                    deltaImagePower[j] = (signalAmp[j] - imageAmp[j]);
                    if (deltaImagePower[j] <= iqmaptestimagethreshold)
                    {
                        Reporter.SetError(string.Format("Image delta {0} <= {1}", deltaImagePower[j], iqmaptestimagethreshold));
                        IQMapStatus = AlignDoneStatusEnum.Error;
                    }

                    index++;
                    Reporter.UpdateProgess(index);
                }

                if (SaveResult)
                {
                    Reporter.UpdateStatus("Saving!");
                    // Also output to CSV file
                    using (TextWriter tw = new StreamWriter(FileName))
                    {
                        // Each row ends with a trailing comma after FeGainState. All numbers use
                        // the invariant culture so decimals are written with a point.
                        tw.WriteLine("Freq(MHz),Signal Amplitude(dBm),LO Amplitude(dBm),LO Delta(dB),LO Pass/Fail,Image Amplitude(dBm),Image Delta(dB),Image Pass/Fail,IOffset,QOffset,ReceiverPower,FeGainState");
                        for (int i = 0; i < frequencies.Count; ++i)
                        {
                            tw.Write((frequencies[i].frequencyValue / 1E6).ToString(CultureInfo.InvariantCulture) + ",");
                            tw.Write(signalAmp[i].ToString(CultureInfo.InvariantCulture) + ",");
                            tw.Write(loAmp[i].ToString(CultureInfo.InvariantCulture) + ",");
                            tw.Write(deltaLoPower[i].ToString(CultureInfo.InvariantCulture) + ",");
                            // Pass/Fail is worked out again here with >, the exact opposite of the
                            // <= failure test in the loop, so the CSV agrees with the reported
                            // errors.
                            if (deltaLoPower[i] > iqmaptestlothreshold)
                            {
                                tw.Write("Pass,");
                            }
                            else
                            {
                                tw.Write("Fail,");
                            }
                            tw.Write(imageAmp[i].ToString(CultureInfo.InvariantCulture) + ",");
                            tw.Write(deltaImagePower[i].ToString(CultureInfo.InvariantCulture) + ",");
                            if (deltaImagePower[i] > iqmaptestimagethreshold)
                            {
                                tw.Write("Pass,");
                            }
                            else
                            {
                                tw.Write("Fail,");
                            }
                            tw.Write(string.Format(CultureInfo.InvariantCulture, "{0},{1},", iOffset[i], qOffset[i]));
                            tw.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0},{1},", receiverPower[i], feGainState[i]));
                        }
                    }
                }
               
            }
            catch (Exception ex)
            {
                // Catches any failure, including a StreamWriter error on FileName, reports only
                // its message and marks the run as Error.
                Reporter.SetError(ex.Message);
                IQMapStatus = AlignDoneStatusEnum.Error;
            }

            return IQMapStatus;
        }

        /// <summary>
        /// Runs one sweep centered on the carrier and waits for it to finish. Marker 1 then reads
        /// the tone at +2 MHz, the LO at the carrier and the image at -2 MHz.
        /// </summary>
        private void PXAGetIQMapPowers(PXA pxa, double frequency, out double signalPower, out double loPower, out double imagePower)
        {
            pxa.SendCommand(":FREQuency:CENTer " + frequency.ToString(CultureInfo.InvariantCulture));
            pxa.SendCommand(":INIT:IMM");

            // The *OPC? query blocks until the sweep is done; its response must be read so the
            // next reply isn't mixed up with it.
            pxa.SendCommand("*OPC?");
            pxa.ReadResponse();

            pxa.SendCommand(":CALCulate:MARKer1:X " + (frequency + 2e6).ToString(CultureInfo.InvariantCulture));
            pxa.SendCommand("CALC:MARK1:Y?");
            signalPower = Convert.ToDouble(pxa.ReadResponse(), CultureInfo.InvariantCulture);
            pxa.SendCommand(":CALCulate:MARKer1:X " + frequency.ToString(CultureInfo.InvariantCulture));
            pxa.SendCommand("CALC:MARK1:Y?");
            loPower = Convert.ToDouble(pxa.ReadResponse(), CultureInfo.InvariantCulture);
            pxa.SendCommand(":CALCulate:MARKer1:X " + (frequency - 2e6).ToString(CultureInfo.InvariantCulture));
            pxa.SendCommand("CALC:MARK1:Y?");
            imagePower = Convert.ToDouble(pxa.ReadResponse(), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Tunes the receiver to the source frequency and lets the binary search settle the Power
        /// setting while filling a 512-point trace. Bins a fixed distance either side of the center
        /// are then read as tone and image.
        /// </summary>
        private void ReceiverGetIQMapPowers(double frequency, out double signalPower, out double loPower, out double imagePower, out double receiverPower, out double feGainState)
        {
            ReceiverModule receiver = mReceiver;

            receiver.Frequency = frequency;
            receiver.Power = 0.0;
            receiver.Apply();

            double[] data = new double[512];
            // GetData treats its param as this buffer, so after the search it holds the trace from
            // the search's probes.
            mBinSearch.Search(data, false);


            if (Plot)
            {
                // A copy is sent so the graph never shares the array read below.
                Reporter.UpdateGraphic((double[])data.Clone());
            }

            int middleIndex = data.Length / 2;
            // With 512 points, middleIndex is 256 and data.Length / 5 is 102 in integer division,
            // so the tone is read at bin 358 and the image at bin 154.
            int signalIndex = middleIndex + data.Length / 5;
            int imageIndex = middleIndex - data.Length / 5;

            signalPower = data[signalIndex];
            loPower = data[middleIndex];
            imagePower = data[imageIndex];
            // Reports the receiver's Power and FE gain state as the search left them.
            receiverPower = receiver.Power;
            feGainState = receiver.FEGainState;
        }

        //default is high at (0-iteration), if we have enough power, we high if no enough signal for calculation, we  go low
        private BinarySearchResult GetData(int value, object param)
        {
            // Probe used by mBinSearch. It applies the candidate Power value and takes a trace
            // into the caller's buffer. A trace without overload returns High, and an overloaded
            // one returns Low.
            ReceiverModule receiver = mReceiver;

            double[] data = param as double[];

            bool overload = false;

            // each count one db, mReciver attenuation is in 5ndb unit, so multiply 2, then Apply() will divide again
            receiver.Power = value * 2;

            receiver.Apply();
            // The trace is written into data, so each probe overwrites the buffer that
            // ReceiverGetIQMapPowers reads later.
            receiver.GetTraceData(data.Length, ref data, ref overload, 1e7, false);

            if (!overload)
            {
                return BinarySearchResult.High;
            }
            else
            {
                return BinarySearchResult.Low;
            }
        }

        /// <summary>
        /// First looks beside the executing assembly for name. If an absolute path is passed,
        /// Path.Combine returns that path unchanged. Otherwise it returns the first manifest
        /// resource name containing name, or an empty string if none does.
        /// </summary>
        private string GetArbFileName(string name)
        {
            String path = Path.GetDirectoryName(new System.Uri(System.Reflection.Assembly.GetExecutingAssembly().CodeBase).LocalPath);
            string newfilename = Path.Combine(path, name);

            if (File.Exists(newfilename))
            {
                return newfilename;
            }

            String[] manifestFiles = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceNames();
            newfilename = String.Empty;
            foreach (String mfile in manifestFiles)
            {
                if (mfile.Contains(name))
                {
                    newfilename = mfile; //e.g stgArbResources.QPSK.txt
                    break;
                }
            }
            return newfilename;
        }

    }


  
    /// <summary>
    /// Forwards IReporting calls to the AlignMgr and calibration held in a ReporterArg. Progress is
    /// a running total that moves by one fixed step per call.
    /// </summary>
    public class AlignmentReporter : IReporting
    {
        double progressPerIteration;
        double mprogress;

        ReporterArg mArg;

        public AlignmentReporter(object arg)
        {
            // For any other argument, mArg stays null, and every later call dereferences it, so
            // callers must pass a ReporterArg.
            if (arg is ReporterArg == false)
            {
                return;
            }

            mArg = (ReporterArg)arg;
        }

        public void UpdateStatus(string messge)
        {
            mArg.Execor.UpdateDataTab(mArg.thiscal, StatusMessageFilterLevels.Verbose, messge);
        }

        public void SetError(string messge)
        {
            // Errors go through the same UpdateDataTab call as status but with level Off instead
            // of Verbose.
            mArg.Execor.UpdateDataTab(mArg.thiscal, StatusMessageFilterLevels.Off, messge);
        }

        public void UpdateProgess(int progress)
        {
            // The progress argument is ignored; each call adds one step. With 4 frequencies the
            // step is 24.75, so the reported values run 25, 50, 74, 99 after rounding.
            mprogress += progressPerIteration;
            mArg.Execor.ReportProgress((int)(mprogress + 0.5));
        }

        public void UpdateStatus(object param, string message)
        {
            mArg.Execor.UpdateDataTab(mArg.thiscal, (StatusMessageFilterLevels)param, message);
        }

        public void SetProgressMax(int max)
        {
            // Resets the running total. With 99 rather than 100 as the target, a full sweep
            // reports 99 at most.
            progressPerIteration = 99.0 / max;
            mprogress = 0;
        }

        public void UpdateGraphic(double[] data)
        {
            mArg.Execor.AddSeriesToGraphBox(data);
        }

        public bool CheckAbortion()
        {
            return mArg.Execor.CancellationPending;
        }


        /// <summary>
        /// Holds the AlignMgr that receives reports and the calibration object passed along with
        /// each status update.
        /// </summary>
        internal class ReporterArg
        {
            internal AlignMgr Execor;
            internal Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common.BaseCal thiscal;
        }


    }
  
}
