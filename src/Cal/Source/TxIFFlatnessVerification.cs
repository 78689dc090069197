/*
 * Verifies the transmitter's IF flatness and image rejection by playing a chirp from the source
 * module and measuring it with either the receiver module or an external PXA analyzer.
 * FlatnessTest drives the run: it configures the source once, then for each alignment frequency
 * tunes source and receiver, captures IQ, and turns a 2048-point FFT into 512-bin signal and image
 * spectra in dB. After the sweep it groups consecutive frequencies by alignment bandwidth, builds
 * one target response per group, and converts each spectrum to a deviation from its own center
 * bin. It then checks those deviations against the thresholds and reports failures through
 * Reporter and IFFlatnessTestStatus. Optional saving goes through the two IDataToBeSave
 * formatters, which write the data as comma-separated columns. Reporter must be set before
 * FlatnessTest runs, and when UsePXA is true a missing PXA ends the test at once with status
 * Error.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;
using Agilent.MimeVia.ModuleDriver.TRxModule.Receiver;
using Agilent.ModularInstruments.Core.DspLib;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Source;
using Agilent.MimeVia.ModuleDriver.TRxModule.Source;
using Agilent.ModularInstruments;
using Agilent.ModularInstruments.Receiver;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Modulator;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio;
using System.IO;
using System.Globalization;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Source
{
    public partial class TxIFFlatnessVerification
    {
        #region define state
        /// <summary>
        /// Chooses the capture path: true captures through the PXA, false through the receiver
        /// module with its binary power search. It also switches the target response parameters in
        /// GetTargetFrequencyResponse.
        /// </summary>
        private bool mUsePxa ;
        #endregion  
        #region const
        /// <summary>
        /// Number of frequency bins kept per spectrum; GetAmplitudeData takes every fourth bin of
        /// the 2048-point FFT, so 2048 / 4 = 512 bins per side.
        /// </summary>
        private const int chirpLength = 512;
        /// <summary>
        /// FFT length and IQ capture size; also passed to the chirp generator and used to normalise
        /// FFT magnitudes.
        /// </summary>
        private const int captureLength = 2048;
        #endregion
        #region fields
        #region public
        #endregion
        #region private
        /// <summary>
        /// Only read when mUsePxa is true; FlatnessTest fails early if it is null in that mode.
        /// </summary>
        PXA m_PXA = null;

        ReceiverModule  mReceiver = null;

        SourceModule mSource = null;

        /// <summary>
        /// Built in the constructor around GetData, which re-levels the receiver on every step;
        /// ReceiverCaptureIQ runs it once per frequency.
        /// </summary>
        BinarySearch mBinSearch = null;
        #endregion
        #endregion

        #region propreties
        /// <summary>
        /// Starts each run as NotRunning and is set to Cancel on abort. It is set to Error by a
        /// missing PXA, an exception or any failed check in Compare; otherwise it is left as
        /// NotRunning.
        /// </summary>
        public AlignDoneStatusEnum IFFlatnessTestStatus { get; set; }
        public bool UsePXA
        {
            get { return mUsePxa; }
            set { mUsePxa = value; }
        }
        public PXA PXA
        {
            get { return m_PXA; }
            set { m_PXA = value; }
        }

        public IReporting Reporter { get; set; }

        public IGetFileNameWithLocalPath Pather{ get; set; }

        public string ArbDirectory { get; set; }
        public bool Plot { get; set; }

        /// <summary>
        /// When true, the saved flatness file keeps all 512 bins per column instead of only the
        /// bins where the target response is flat.
        /// </summary>
        public bool WithCalculationResult { get; set; }

        public bool SaveResult { get; set; }

        public bool UseDefaultChannelSetting { get; set; }

        public double ElapsedTime { get; set; }

        private bool iftestuseinternaltrigger = true;
        public bool IFTestUseInternalTrigger
        {
            get
            {
                return iftestuseinternaltrigger;
            }
            set
            {
                iftestuseinternaltrigger = value;
            }

        }

        /// <summary>
        /// Largest allowed absolute in-band signal deviation, in dB from the center bin, at bins
        /// where the target response is exactly 0 dB.
        /// </summary>
        private double iftestsignalthreshold = 2;
        public double IFTestSignalThreshold
        {
            get
            {
                return iftestsignalthreshold;
            }
            set
            {
                iftestsignalthreshold = value;
            }
        }

        /// <summary>
        /// Smallest required drop, in dB below the center signal bin, for image bins anywhere and
        /// for signal bins outside the verification mask; a deviation at or under this value is an
        /// error.
        /// </summary>
        private double iftestimagethreshold = 35;
        public double IFTestImageThreshold
        {
            get
            {
                return iftestimagethreshold;
            }
            set
            {
                iftestimagethreshold = value;
            }
        }
        #endregion

        #region constuctors
       
        /// <summary>
        /// Stores the modules used for generation and capture and sets up the binary search whose
        /// steps are evaluated by GetData.
        /// </summary>
        public TxIFFlatnessVerification(ReceiverModule receiver,SourceModule source)
        {
            mReceiver = receiver;
            mSource = source;
            mBinSearch = new BinarySearch(-20, 20, BinarySearchResult.High, new BinarySearch.GetResultDelegate(GetData), 4);
        }
        #endregion
        #region public methods
        /// <summary>
        /// Runs the whole verification for the given frequencies in list order. An empty list ends
        /// with status Error, because frequencies[0] is read after the sweep and the exception is
        /// caught below. Any exception's message goes to Reporter.SetError.
        /// </summary>
        public void FlatnessTest(List<IfResponseCal.AlignmentFrequency> frequencies)
        {
            try
            {
                if (mUsePxa && m_PXA == null)
                {
                    IFFlatnessTestStatus = AlignDoneStatusEnum.Error;
                    return;
                }
                
                IFFlatnessTestStatus = AlignDoneStatusEnum.NotRunning;
                
                Reporter.UpdateStatus("IF Flatness verifying...");
                Reporter.SetProgressMax(frequencies.Count);
                Reporter.UpdateProgess(0);
                // Source setup done once before the sweep: 200 MHz baseband sample rate and level
                // -20, with output on and IQ modulation switched off and then on before one Apply.
                mSource.BBG.Channels[0].SampleRate = 200e6;
                mSource.IQModulationOn = false;
                mSource.PowerLevel = -20;
                mSource.OutputEnabled = true;
                mSource.IQModulationOn = true;
                mSource.Apply();
                
             
              
                // One spectrum pair, one receiver power and one gain state per frequency, indexed
                // like the input list.
                double[][] Amplitudes = new double[frequencies.Count][];
                double[][] Images = new double[frequencies.Count][];
                double[] RecieverPowers = new double[frequencies.Count];
                double[] GainStates = new double[frequencies.Count];
                // Chirp(4, ...) makes the 2048-sample stimulus once; the size returned through ref
                // is not read afterwards.
                int repairDataSizeDummy = 0;
                Complex[] data = Common.ChirpUtil.Chirp(4, ref repairDataSizeDummy,captureLength);

                // aligbw remembers the bandwidth the source was last set up for; bwFlage forces
                // the setup on the first frequency even when that point is already 200 MHz.
                _AlignBW aligbw = _AlignBW._200MHz;
                bool bwFlage = true;

                for (int i = 0; i < frequencies.Count; i++)
                {
                    if (Reporter.CheckAbortion())
                    {
                        IFFlatnessTestStatus = AlignDoneStatusEnum.Cancel;
                        return;
                    }
                    if (UseDefaultChannelSetting )
                    {
                        mSource.RfChannelLock = true;
                    }
                    // Reloads the chirp setup only when the bandwidth differs from the previous
                    // point, so a list grouped by bandwidth sets up once per group. `|` evaluates
                    // both sides but gives the same result as `||` here.
                    if ((aligbw != frequencies[i].frequencyAlignBW) | bwFlage)
                    {
                        bwFlage = false;
                        aligbw = frequencies[i].frequencyAlignBW;
                        TxAlignUitl.SetupForChirpMeas(mSource, 1, mUsePxa, 200e6, frequencies[i].frequencyAlignBW, data);
                    }

                    // Frequency is set before the level. The C25 mixer check uses this point's
                    // software band and picks the C25 minimum level; every other point gets -100.
                    mSource.Frequency = frequencies[i].frequencyValue;
                    if (mSource.Modulator.HWModulator.IsUsingC25MixerChannel(frequencies[i].frequencySoftwareBand))
                    {
                        mSource.PowerLevel = HardwareConstants.MinPowerSettingForC25MixerChannel;
                    }
                    else
                    {
                        mSource.PowerLevel = -100;
                    }
                          
                    
                    mSource.Apply();

                    // With default channel settings, the output channel, high-power path, mixer
                    // channel, attenuator bypasses and IQ drive come from a table lookup for the
                    // tuned frequency. IQDrive is scaled by -1000, so 1.5 becomes -1500.
                    if (UseDefaultChannelSetting)
                    {
                        ATTDefaultSettings attSettings = TxDefaultChannel.QueryChannelSetting(mSource.Frequency, mSource.IsUsingC25MixerChannel);
                        mSource.Modulator.OutputChannel = attSettings.AMP7 ? eOutputChannel.Normalmode : eOutputChannel.Hi_PowerMode;
                        mSource.RFIO.SrcHiPwrPath = attSettings.AMP9 ? RFIOSrcPath.Hi_PWR_Enable : RFIOSrcPath.Hi_PWR_Bypass;
                        mSource.RFIO.SrcMixerChannel = mSource.IsUsingC25MixerChannel;
                        mSource.Modulator.ATT1 = attSettings.Att1_Bypass;
                        mSource.Modulator.ATT2 = attSettings.Att2_Bypass;
                        mSource.Modulator.ATT3_4 = attSettings.Att3x_Bypass;
                        mSource.RFIO.Att5 = attSettings.Att5_Bypass;
                        mSource.RFIO.Att6 = attSettings.Att6_Bypass;
                        mSource.IQDriveLevel_nmdB = (int)(attSettings.IQDrive * -1000);
                    }
                    // This second Apply pushes the channel settings written after the previous
                    // Apply.
                    mSource.Apply();

                    Reporter.UpdateStatus(string.Format("IF Flatness: test {0}MHz!", mSource.Frequency/1e6));
                    // The software latch is unlocked only while IfFilter is written and locked
                    // again before Apply. The 12.5, 25 and 50 MHz bandwidths use filter 2, 100 MHz
                    // uses 1, and 200 MHz or any other value uses 0.
                    mReceiver.m_ifFilterSoftwareLatch.Locked = false;
                    switch (frequencies[i].frequencyAlignBW)
                    {
                        case _AlignBW._12p5MHz:
                            mReceiver.IfFilter = 2;
                            break;
                        case _AlignBW._25MHz:
                            mReceiver.IfFilter = 2;
                            break;
                        case _AlignBW._50MHz:
                            mReceiver.IfFilter = 2;
                            break;
                        case _AlignBW._100MHz:
                            mReceiver.IfFilter = 1;
                            break;
                        default:
                            mReceiver.IfFilter = 0;
                            break;
                    }
                    mReceiver.m_ifFilterSoftwareLatch.Locked = true;
                    mReceiver.Apply();
                    
                    // Captures and converts one point; RecieverPowers and GainStates stay at -100
                    // in PXA mode.
                    GetAmplitudeData(PXA, mSource.Frequency, out Amplitudes[i], out Images[i],out RecieverPowers[i],out GainStates[i]); ;

                    // The plotted curve is the raw signal spectrum followed by the image spectrum,
                    // 1024 dB values, not the deltas.
                    if (Plot)
                    {
                        List<double> datas = new List<double>(Amplitudes[i].Length+Images[i].Length);
                        for (int j = 0; j < Amplitudes[i].Length; j++)
                        {
                            datas.Add(Amplitudes[i][j]);
                        }
                        for (int j = 0; j < Images[i].Length; j++)
                        {
                            datas.Add(Images[i][j]);
                        }
                        Reporter.UpdateGraphic(datas.ToArray());
                    }

                    Reporter.UpdateProgess(i);
                }
                // Splits the list into runs of equal bandwidth. AlignBwIndexes holds the start
                // index of each run after the first, plus frequencies.Count as an end marker, and
                // bwEle holds each run's bandwidth. Example: bandwidths 200, 200, 100, 100, 200
                // give AlignBwIndexes [2, 4, 5] and bwEle [200, 100, 200], so a bandwidth that
                // returns later forms a new run.
                _AlignBW alignBw = frequencies[0].frequencyAlignBW;
                List<int> AlignBwIndexesList = new List<int>();
                List<_AlignBW> bwEle = new List<_AlignBW>();
                bwEle.Add(alignBw);
                for (int i = 1; i < frequencies.Count; i++)
                {
                   
                    if (alignBw != frequencies[i].frequencyAlignBW)
                    {
                        alignBw = frequencies[i].frequencyAlignBW;
                        AlignBwIndexesList.Add(i);
                        bwEle.Add(frequencies[i].frequencyAlignBW);
                    }
                    
                }
                AlignBwIndexesList.Add(frequencies.Count);
                int[] AlignBwIndexes= AlignBwIndexesList.ToArray();

                double[][] target = new double[bwEle.Count][];
                for (int i = 0; i < target.Length; i++)
                {
                    target[i] = GetTargetAmp(UsePXA, bwEle[i]);
                }
                // The reference level per point is bin 256, the center of the 512-bin spectrum,
                // which GetAmplitudeData fills from FFT bin 1 for the signal and bin 2047 for the
                // image.
                double[] SamplingPoints = new double[Amplitudes.Length];

                for (int i = 0; i < Amplitudes.Length; i++)
                {
                    SamplingPoints[i] = Amplitudes[i][Amplitudes[i].Length / 2];  //the center points is the sampling point.
                }
                // Both signal and image deltas are taken against the signal center bin, so an
                // image delta of 40 means the image sits 40 dB below the wanted signal.
                double[][] deltaMid = CalCDelta(Amplitudes, SamplingPoints);  //move the target response to the sampling point, so that we can see the max deviation.
                double[][] deltaMidSteve = CalCDelta(Images, SamplingPoints);

                Compare(frequencies, frequencies.Count, deltaMid, deltaMidSteve, target, AlignBwIndexes, bwEle.ToArray());



                // Truncation windows come from the flat (0 dB) bins of each run's target. They are
                // expanded to one entry per frequency and then doubled, because the file holds the
                // signal columns followed by the image columns.
                if (SaveResult)
                {

                                    int[] keptSizeForSave = null;
                                    int[] startIndexForSave = null;

                                    GetTruncateIndex(target, ref keptSizeForSave, ref startIndexForSave, AlignBwIndexes, frequencies.Count);
                                    AmplitudeDataToSave dataConverter = new AmplitudeDataToSave();
                                    int[] keptSizeForSaveForImage = new int[keptSizeForSave.Length * 2];
                                    keptSizeForSave.CopyTo(keptSizeForSaveForImage, 0);
                                    keptSizeForSave.CopyTo(keptSizeForSaveForImage, keptSizeForSave.Length);
                                    int[] startIndexForSaveForImage = new int[startIndexForSave.Length * 2];
                                    startIndexForSave.CopyTo(startIndexForSaveForImage, 0);
                                    startIndexForSave.CopyTo(startIndexForSaveForImage, startIndexForSave.Length);


                                    ///////////Result/////////////
                                    dataConverter.DataSize = keptSizeForSaveForImage ;
                                    dataConverter.StartIndex = startIndexForSaveForImage ;
                                    dataConverter.TruncateIt = true;

                                    TextDataSaver dataSaver = new TextDataSaver();
                                    dataSaver.Pathor = Pather;
                                    // Saved values are the raw dB spectra, not the deltas; each
                                    // column is paired with its frequency, repeated for the image
                                    // half.
                                    double[][] Amplitudes_all = new double[Amplitudes.Length + Images.Length][];
                                    Amplitudes.CopyTo(Amplitudes_all, 0);
                                    Images.CopyTo(Amplitudes_all, Amplitudes.Length);
                                    double[] freqplot_all = new double[frequencies.Count + frequencies.Count];
                                    double[] freqplot = frequencies.Select(freqPoint => freqPoint.frequencyValue).ToArray();
                                    freqplot.CopyTo(freqplot_all, 0);
                                    freqplot.CopyTo(freqplot_all, freqplot.Length);

                                    dataConverter.Amplitudes = Amplitudes_all;
                                    dataConverter.FileName = "IFFlatnessTestResult";
                                    dataConverter.WithFrequency = true;
                                    // With calculation results, the truncation windows are still
                                    // set but TruncateIt is false, so all 512 rows are written.
                                    if (WithCalculationResult)
                                    {
                                        dataConverter.TruncateIt = false;
                                    }
            

                                    dataConverter.Frequencies = freqplot_all;
                                    dataSaver.MessageCreator = dataConverter;
                                    dataSaver.Save();


                    ////////////power inform////////////
                                    double[][] toSave = new double[3][];
                                    // Second file: one column each for frequency in Hz, receiver
                                    // power and FEGainState, with one row per point.
                                    toSave[0]= freqplot;
                                    toSave[1] = RecieverPowers;
                                    toSave[2] = GainStates;

                                     IFResIRinforToSave saveConverterPr = new IFResIRinforToSave();
                                     saveConverterPr.Amplitudes = toSave;
                                     saveConverterPr.FileName = "IFFlatnessPowerFeGainTestResult";
                                     dataSaver.MessageCreator = saveConverterPr;
                                     dataSaver.Save();
                                }

            }
            catch (Exception ex)
            {
               
                Reporter.SetError(ex.Message);
                IFFlatnessTestStatus = AlignDoneStatusEnum.Error;
            }
        }

        #endregion

        #region private methods
        /// <summary>
        /// Checks every point against its run's masks and target. alignBWIndex steps forward when i
        /// reaches the next entry of AlignBwIndexes; with [2, 5], points 0 and 1 use run 0 and
        /// points 2 to 4 use run 1. Each of the three messages is reported at most once per point.
        /// </summary>
        private void Compare(List<IfResponseCal.AlignmentFrequency> frequencies, int TotalSize, double[][] Amplitudes,double[][] Images, double[][] TargetAmp, int[] AlignBwIndexes, _AlignBW[] aligBw)
        {
            int alignBWIndex = 0;
            int alignBWIndexPreviousIndex = 0;
            // Both branches give the same values: a 15 MHz margin beyond the verified bandwidth
            // and a 200 MHz span across the 512 bins.
            double ignoreStart = mUsePxa ? 15e6 : 15e6;
            double samplingCLK = mUsePxa ? 200e6: 200e6;
            bool firstTimeFlage = true;
            int alignBWStartMask = 0;
            int alignBWEndMask = Amplitudes[0].Length;

            for (int i = 0; i < TotalSize; i++)
            {
                double freqValue = frequencies[i].frequencyValue/1e6;
                alignBWIndex = i < AlignBwIndexes[alignBWIndex] ? alignBWIndex : alignBWIndex + 1;
              
                bool display = false;
                bool displayErrImg = false;
                bool displayErrSig = false;
                if (firstTimeFlage || alignBWIndexPreviousIndex != alignBWIndex)
                {
                    firstTimeFlage = false;
                    alignBWIndexPreviousIndex = alignBWIndex;
                    double alignBW = BW4Verify(aligBw[alignBWIndex]);

                    // Mask bounds in bins for 200 MHz: (80 + 15) MHz / 200 MHz * 512 = 243.2, so
                    // start = (int)12.8 = 12 and end = (int)499.2 = 499. The masks are recomputed
                    // only when the run changes.
                    alignBWStartMask = (int)(Amplitudes[0].Length / 2 - (alignBW / 2 + ignoreStart) / samplingCLK * Amplitudes[0].Length);
                    alignBWEndMask = (int)(Amplitudes[0].Length / 2 + (alignBW / 2 + ignoreStart) / samplingCLK * Amplitudes[0].Length);
                }
                for (int j = 0; j < Amplitudes[0].Length; j++)
                {
                    // Outside the mask the signal must already be attenuated, so a delta at or
                    // under IFTestImageThreshold is an error. After the first such error,
                    // `continue` also skips the image check for the remaining outside bins of this
                    // point.
                    if (j < alignBWStartMask || j > alignBWEndMask)
                    {


                        if (display)
                        {
                            continue;
                        }
                        if (Math.Abs(Amplitudes[i][j]) <= IFTestImageThreshold)
                        {
                            Reporter.SetError(string.Format("Signal delta {0} <= {1} at {2:f2}MHz", Amplitudes[i][j], IFTestImageThreshold, freqValue));
                            IFFlatnessTestStatus = AlignDoneStatusEnum.Error;
                            display = true;
                        }

                    }
                    else
                    {
                        // Inside the mask, only bins whose target is exactly 0 dB, the flat part
                        // of the response, are tested; bins on the target's slopes are not. After
                        // one signal error, later failing bins skip the image check through
                        // `continue`.
                        if (TargetAmp[alignBWIndex][j] == 0)
                        {
                            if (Math.Abs(Amplitudes[i][j]) > IFTestSignalThreshold)
                            {
                                if (displayErrSig)
                                {
                                    continue;
                                }
                                Reporter.SetError(string.Format("Signal delta {0} > {1} at {2:f2}MHz", Amplitudes[i][j], IFTestSignalThreshold, freqValue));
                                IFFlatnessTestStatus = AlignDoneStatusEnum.Error;
                                displayErrSig = true;
                            }
                        }                 
                        
                    }

                    // The image is checked on every bin the branches above let through; `&`
                    // evaluates both operands, but the result matches `&&`.
                    if (!displayErrImg & Math.Abs(Images[i][j]) <= IFTestImageThreshold)
                    {
                        Reporter.SetError(string.Format("Image delta {0} <= {1} at {2:f2}MHz", Images[i][j], IFTestImageThreshold, freqValue));
                        IFFlatnessTestStatus = AlignDoneStatusEnum.Error;
                        displayErrImg = true;
                    }

                }

            }

        }


        /// <summary>
        /// The verified bandwidth is 80 percent of the nominal alignment bandwidth, so 100 MHz
        /// verifies 80 MHz; unlisted values fall back to 160 MHz.
        /// </summary>
        private double BW4Verify(_AlignBW aligbw)
        {
            double alignBW;
            switch (aligbw)
            {
                case _AlignBW._12p5MHz:
                    alignBW = 10e6;
                    break;
                case _AlignBW._25MHz:
                    alignBW = 20e6;
                    break;
                case _AlignBW._50MHz:
                    alignBW = 40e6;
                    break;
                case _AlignBW._100MHz:
                    alignBW = 80e6;
                    break;
                case _AlignBW._200MHz:
                default:
                    alignBW = 160e6;
                    break;
            }
 
            return alignBW;
        }

        /// <summary>
        /// Passband parameter handed to the target response utility in receiver mode; unlisted
        /// bandwidths get the 200 MHz value 0.785.
        /// </summary>
        private double BW4TargetResponse(_AlignBW aligbw)
        {
            double alignBW;
            switch (aligbw)
            {
                case _AlignBW._12p5MHz:
                    alignBW = 0.04;
                    break;
                case _AlignBW._25MHz:
                    alignBW = 0.085;
                    break;
                case _AlignBW._50MHz:
                    alignBW = 0.185;
                    break;
                case _AlignBW._100MHz:
                    alignBW = 0.385;
                    break;
                case _AlignBW._200MHz:
                default:
                    alignBW = 0.785;
                    break;
            }
            return alignBW;
        }

        /// <summary>
        /// Returns 0.08 for every bandwidth, the same alpha the PXA branch uses.
        /// </summary>
        private double Alpha4TargetResponse(_AlignBW aligbw)
        {
            return 0.08;
        }

        /// <summary>
        /// PXA mode uses one fixed passband, alpha and kb for all bandwidths, while receiver mode
        /// looks them up per bandwidth with kb 12. The response always has chirpLength points, and
        /// a clone of it is returned.
        /// </summary>
        private Complex[] GetTargetFrequencyResponse(int length, int latency, bool usePxa, _AlignBW bandwithd)
        {
            double alignBW;
            int kb;
            double alpha;
            if (usePxa)
            {
                
                alignBW = 0.835; //for pxa
                alpha = 0.08;  
                kb = 10;

            }
            else
            {
                
                kb = 12;
                alignBW = BW4TargetResponse(bandwithd);    //0.785 for 200 MHz, 0.385 for 100 MHz.
                alpha = Alpha4TargetResponse(bandwithd);   //0.08 just same as for PXA
            }

            return (Complex[])(Common.TargetResponseUtil.Target(chirpLength, latency, alignBW, alpha, kb).Clone());
        }

        /// <summary>
        /// Converts the target to dB and rotates it by half its length, the same ordering
        /// GetAmplitudeData uses, so target bin j lines up with measured bin j: target[0] goes to
        /// index 256 and target[256] to index 0. A magnitude of exactly 1 gives exactly 0 dB, which
        /// Compare and GetTruncateIndex treat as the flat passband.
        /// </summary>
        private double[] GetTargetAmp(bool usxPxa,_AlignBW bandwithd)
        {
            int chirpLatency = 128;
            Complex[] target = GetTargetFrequencyResponse(chirpLength, chirpLatency, usxPxa, bandwithd);
            double[] targetAmp = new double[chirpLength];
            int index = 256;                               //the start point of target response, plot with X-axis point is [256~511 0~255]
            for (int j = 0; j < target.Length; j++)
            {
                targetAmp[index] = 20 * Math.Log10(target[j].Mag());
                index++;
                if (index == chirpLength)
                {
                    index = 0;
                }
            }
            return targetAmp;
        }

        /// <summary>
        /// For each target, counts its 0 dB bins and records the first one, and Trucate later keeps
        /// that many bins from that start; zeros at 100..399 give start 100 and size 300. Both ref
        /// arrays must already be at least target.Length long.
        /// </summary>
        private void GetTruncateIndex(double[][] target, ref int[] keeptSize, ref int[] StartIndex)
        {
            for (int i = 0; i < target.Length; i++)
            {
                keeptSize[i] = 0;
                StartIndex[i] = 0;
                bool firstignoreflag = true;
                for (int j = 0; j < target[i].Length; j++)
                {
                    if (target[i][j] == 0)
                    {
                        if (firstignoreflag)
                        {
                            StartIndex[i] = j;
                        }
                        firstignoreflag = false;
                        keeptSize[i]++;
                    }
                }
            }
        }

        /// <summary>
        /// Computes one window per bandwidth run, then expands it to enlargeSize entries through
        /// CreateTrucateArray, which replaces the ref arrays passed in.
        /// </summary>
        private void GetTruncateIndex(double[][] target, ref int[] keeptSize, ref int[] StartIndex, int[] alignBWSwitchIndexes, int enlargeSize)
        {
            int[] keptSizes = new int[target.Length];
            int[] start = new int[target.Length];
            GetTruncateIndex(target, ref keptSizes, ref start);
            CreateTrucateArray(ref keeptSize, ref StartIndex, alignBWSwitchIndexes, enlargeSize, keptSizes, start);
        }

        /// <summary>
        /// Gives every one of the enlargeSize entries the same single window, with new arrays
        /// replacing the ref arguments.
        /// </summary>
        private void CreateTrucateArrayFix(ref int[] keeptSize, ref int[] StartIndex, int[] alignBWSwitchIndexes, int enlargeSize, int originalKeepSizes, int originalStartIndex)
        {
            keeptSize = new int[enlargeSize];
            StartIndex = new int[enlargeSize];

            for (int i = 0; i < enlargeSize; i++)
            {

                    keeptSize[i] = originalKeepSizes;
                    StartIndex[i] = originalStartIndex;
    
            }
        }

        /// <summary>
        /// Maps each point to its run the same way Compare does, so point i gets the window of its
        /// bandwidth run. alignBWSwitchIndexes must end with a value of at least enlargeSize, or
        /// the run index runs past the end.
        /// </summary>
        private void CreateTrucateArray(ref int[] keeptSize, ref int[] StartIndex, int[] alignBWSwitchIndexes, int enlargeSize, int[] originalKeepSizes, int[] originalStartIndex)
        {
            keeptSize = new int[enlargeSize];
            StartIndex = new int[enlargeSize];
            int aligBWIndex = 0;
            for (int i = 0; i < enlargeSize; i++)
            {
                aligBWIndex = i < alignBWSwitchIndexes[aligBWIndex] ? aligBWIndex : aligBWIndex + 1;
                keeptSize[i] = originalKeepSizes[aligBWIndex];
                StartIndex[i] = originalStartIndex[aligBWIndex];
            }
        }

        /// <summary>
        /// Bw equals the ADC clock, so sampleClock is 1 and captureSize is 2048. data is read as
        /// the spectrum after Dsp.fft. receiverPower and feGainState stay at -100 when the PXA
        /// captures.
        /// </summary>
        private void GetAmplitudeData(PXA pxa, double frequency, out double[] SignalAmp, out double[] ImageAmp, out double receiverPower, out double feGainState)
        {
            double Bw = 200e6; //200MHz

            double ADCSamplingClock = 200e6;

            int adjustedRBW = 1000;
            double sampleClock = Bw / ADCSamplingClock;
            int captureSize = (int)Math.Ceiling(captureLength * sampleClock);

            receiverPower = -100;
            feGainState = -100;
            Complex[] data ;
            if (mUsePxa)
            {
                data = PXACaptureIQ(pxa, ADCSamplingClock, captureSize, adjustedRBW * -1, frequency);
            }
            else
            {
         
                data = ReceiverCaptureIQ(frequency, captureSize, out receiverPower, out feGainState);
                

            }
            
            Dsp.fft(data, captureLength, 1);
            // Picks every fourth FFT bin: positive bins 1, 5, ..., 2045 for the signal and
            // negative bins 2047, 2043, ..., 3 for the image, 512 each. The first pair lands at
            // index 256 and the index wraps from 511 to 0, so the smallest offsets sit at the
            // center.
            Complex[] SignalAmpInterleaved = new Complex[chirpLength];
            Complex[] ImageAmpInterleaved = new Complex[chirpLength];
            int index = 256;
            int posiIndex = 1;
            int negaIndex = captureLength - 1;
            while (posiIndex < captureLength)
            {
                SignalAmpInterleaved[index] = data[posiIndex];
                ImageAmpInterleaved[index] = data[negaIndex];

                index++;
                if (index == chirpLength)
                {
                    index = 0;
                }
                posiIndex += 4;
                negaIndex -= 4;
            }

            SignalAmp = new double[chirpLength];
            ImageAmp = new double[chirpLength];
            // Magnitude is divided by the FFT length and converted to dB with a fixed 13.01 dB
            // offset; that offset is common to both spectra and cancels in the deltas against the
            // center bin.
            for (int i = 0; i < chirpLength; i++)
            {
                SignalAmp[i] =   13.01 + 20 * Math.Log10(SignalAmpInterleaved[i].Mag() / captureLength);
                ImageAmp[i] =  13.01 + 20 * Math.Log10(ImageAmpInterleaved[i].Mag() / captureLength);
            }
        }
     

        /// <summary>
        /// Tunes the receiver, then lets the binary search set the receiver power level, handing it
        /// the data array as the buffer GetData acquires into. Power and gain state are read once
        /// the search returns.
        /// </summary>
        private Complex[] ReceiverCaptureIQ(double frequency, int length,out double receiverPower, out double feGainState)
        {
            Complex[] data = new Complex[length];

            ReceiverModule receiver = mReceiver;
            SourceModule source = mSource;
            receiver.Frequency = frequency;
            receiver.Apply();

            mBinSearch.Search(data, false);
            receiverPower = receiver.Power;
            feGainState = receiver.FEGainState;


            return data;
        }

        /// <summary>
        /// The averages argument receives the negated RBW, -1000, from GetAmplitudeData, and the
        /// level argument is the source's current power level.
        /// </summary>
        private Complex[] PXACaptureIQ(PXA pxa, double sampleRate, int length, int averages, double frequency)
        {
            return pxa.IQCapture(frequency, mSource.PowerLevel, sampleRate, length, averages);
        }

      

        /// <summary>
        /// Returns the path beside the executing assembly if the file exists there. Otherwise it
        /// returns the first manifest resource name containing name, or an empty string when
        /// neither matches.
        /// </summary>
        private string GetArbFileName(string name)
        {
            string aptPath = Path.Combine(Path.GetDirectoryName(new Uri(System.Reflection.Assembly.GetExecutingAssembly().CodeBase).LocalPath), name);
            if (File.Exists(aptPath))
            {
                return aptPath;
            }

            string[] dir = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceNames();
            aptPath = string.Empty;
            foreach (string d in dir)
            {
                if (d.Contains(name))
                {
                    aptPath = d;
                    break;
                }
            }
            return aptPath;
        }

        /// <summary>
        /// Pairs each row with its own center value; returns null if either input is null or the
        /// counts differ.
        /// </summary>
        private double[][] CalCDelta(double[][] inputData, double[] center)
        {
            double[][] outputData = null;
            if (inputData == null || center == null || inputData.Length != center.Length)
            {
                return null;
            }
            outputData = new double[inputData.Length][];
            for (int i = 0; i < inputData.Length; i++)
            {
                outputData[i] = CalCDelta(inputData[i],center[i]);
            }
            return outputData;
        }

        /// <summary>
        /// Computes center minus value, so a positive delta means below the center: center -10 dB
        /// and value -50 dB give 40.
        /// </summary>
        private double[] CalCDelta(double[] inputData, double center)
        {
            double[] outputData = new double[inputData.Length];
            for (int i = 0; i < inputData.Length; i++)
            {
                outputData[i] = center - inputData[i];
            }
            return outputData;
        }

        /// <summary>
        /// Search step callback: receiver power is set to twice the step value, so 3 gives 6, and
        /// then data.Length demodulated samples are acquired into the array passed as param. A
        /// failed acquisition answers High and a passing one Low, which steers the search.
        /// </summary>
        private BinarySearchResult GetData(int value, object param)
        {
            Complex[] data = param as Complex[];
            ReceiverModule receiver = mReceiver;
            receiver.Power = value * 2;
            receiver.Apply();
            bool pass = false;
            receiver.GetData<Complex>(AcquisitionDataType.DEMODULATED, 0, IQUnits.U08_07, 0, data.Length, ref data, ref pass, -1, false, 1024);
            if (!pass)
            {
                return BinarySearchResult.High;
            }
            else
            {
                return BinarySearchResult.Low;
            }
        }
        #endregion
    }

    /// <summary>
    /// Formats a set of arrays as comma-separated text with one array per column. A header row of
    /// frequencies in MHz can come first, and each column can be cut down to a window.
    /// </summary>
    class AmplitudeDataToSave : IDataToBeSave
    {
        private double[][] mAmplitudes;
        
        private double[] mFrequecies;
        private bool mTruncateIt;

        public string FilePath
        {
            get { return FileName; }
        }

        internal string FileName { get; set; }

        internal double[][] Amplitudes
        {
            set
            {
                if (value != null)
                {
                    if (value!=null)
                    {
                        // Clone copies only the outer array, so the rows stay shared with the
                        // caller; a null value leaves the previous data in place.
                        mAmplitudes = (double[][])value.Clone();
                    }
                    
                }
            }
        }

        internal double[] Frequencies
        {
            set
            {
                if (value != null)
                {
                    if (value != null)
                    {
                        mFrequecies = (double[])value.Clone();
                    }

                }
            }
        }

        /// <summary>
        /// Per-column window length and start, used when TruncateIt is true; each needs one entry
        /// per column of Amplitudes.
        /// </summary>
        internal int[] DataSize;
        internal int[] StartIndex;
        internal bool TruncateIt
        {
            get
            {
                return mTruncateIt;
            }
            set
            {
                mTruncateIt = value;
            }
        }

        internal bool WithFrequency { get; set; }

        /// <summary>
        /// Amplitudes must be set first. Rows are written up to the longest column, and shorter
        /// columns get an empty cell. Every value, the last in a row included, is followed by a
        /// comma.
        /// </summary>
        public string FormatToString()
        {
            double[][] dataToProcess = null;
            if (mTruncateIt)
            {
                dataToProcess = Truncate(mAmplitudes);
            }
            else
            {
                dataToProcess = mAmplitudes;
            }
            int maxMum = 0;
            for (int i = 0; i < dataToProcess.Length; i++)
            {
                maxMum = maxMum < dataToProcess[i].Length ? dataToProcess[i].Length : maxMum;
            }

            System.Text.StringBuilder sb = null;

            if (WithFrequency&mFrequecies!=null)
            {
                sb = new System.Text.StringBuilder(maxMum+1);
            }
            else
            {
                sb = new System.Text.StringBuilder(maxMum);
            }

            if ((WithFrequency & mFrequecies != null))
            {

                for (int i = 0; i < mFrequecies.Length; i++)
                {
                    // Frequencies are given in Hz and written in MHz with four decimals, so 1.5e9
                    // becomes 1500.0000.
                    sb.Append(string.Format(CultureInfo.InvariantCulture, "{0:f4},",mFrequecies[i]/1e6));
                }
                sb.Append("\n");
            }

            for (int i = 0; i < maxMum; i++)
            {
                for (int j = 0; j < dataToProcess.Length; j++)
                {
                    if (i < dataToProcess[j].Length)
                    {
                       
                        sb.Append(string.Format(CultureInfo.InvariantCulture, "{0:f4},",  dataToProcess[j][i]));
                    }
                    else
                    {
                        sb.Append(",");
                    }
                }
                sb.Append("\n");
            }
            return sb.ToString();
        }

        private double[][] Truncate(double[][] inputData)
        {
            if (inputData == null)
            {
                return null;
            }
            double[][] outputData = new double[inputData.Length][];
            for (int i = 0; i < inputData.Length; i++)
            {
                // Each column keeps DataSize[i] values starting at StartIndex[i]; start plus size
                // must stay within the column.
                outputData[i] = Trucate(inputData[i], DataSize[i], StartIndex[i]);
            }
            return outputData;
        }

        private double[] Trucate(double[] data, int keeptSize, int startIndex)
        {
            double[] keepData = new double[keeptSize];
            for (int i = 0; i < keepData.Length; i++)
            {
                keepData[i] = data[startIndex + i];
            }
            return keepData;
        }
    }

     /// <summary>
     /// Formats arrays as comma-separated columns without a header row; FlatnessTest uses it for
     /// the frequency, receiver power and gain state file.
     /// </summary>
     class IFResIRinforToSave : IDataToBeSave
    {
        private double[][] mAmplitudes;

        public string FilePath
        {
            get {
                return FileName;
            }
            }
         

        internal string FileName { get; set; }

        internal double[][] Amplitudes
        {
            set
            {
                if (value != null)
                {
                    if (value != null)
                    {
                        mAmplitudes = (double[][])value.Clone();
                    }

                }
            }
        }

        


       
        /// <summary>
        /// Every array must be at least as long as the longest one, as cells are read without a
        /// length check; in FlatnessTest all three have one entry per frequency.
        /// </summary>
        public string FormatToString()
        {
            double[][] dataToProcess =  mAmplitudes;
           
            int maxMum = 0;
            for (int i = 0; i < dataToProcess.Length; i++)
            {
                maxMum = maxMum < dataToProcess[i].Length ? dataToProcess[i].Length : maxMum;
            }

            System.Text.StringBuilder sb = null;

            sb = new System.Text.StringBuilder(maxMum);
        
         


            for (int i = 0; i < maxMum; i++)
            {
                for (int j = 0; j < dataToProcess.Length; j++)
                {
                    
                        sb.Append(string.Format(CultureInfo.InvariantCulture, "{0:f4},", dataToProcess[j][i]));
                 }
              
                sb.Append("\n");
            }
            return sb.ToString();
        }

      
    }
}
