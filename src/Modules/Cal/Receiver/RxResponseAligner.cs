using Agilent.ModularInstruments;
using Agilent.ModularInstruments.Core.DspLib;
using Agilent.ModularInstruments.Core.Utility;
using Agilent.ModularInstruments.Trigger;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver;
using Agilent.MimeVia.ModuleDriver.TRxModule.Receiver;
using Agilent.MimeVia.ModuleDriver.TRxModule.Source;
using System;
using System.Collections.Generic;
using System.Text;


namespace Agilent.MimeVia.ModuleDriver.TRxModule.Modules.Cal.Receiver
{
    /// <summary>
    /// Implements the Rf Response aligmet of Receiver
    /// </summary>
    internal class RxResponseAligner : IRxRfResponseAligner
    {
        private AlignMgr _exec=null;
        private BaseCal _theCal=null;
        /// <summary>
        /// Last band written to LockBand. SetupDefaultIQAnalyzerSettings seeds it from the
        /// hardware, so the first band change is detected.
        /// </summary>
        private int Current_Band = 0;
        /// <summary>
        /// Source level used when the compression test is not run.
        /// </summary>
        double mCompressionAmpl_dBm = 0;
        /// <summary>
        /// Set by Reset. While it is set, SetMeasurementPara works out each source level and
        /// appends it to Source_powers; while it is clear, the stored levels are replayed by index.
        /// </summary>
        bool mFirstCalFlag = false;
        Logger mLogger = null;
        protected ReceiverModule mAnalyzer = null;
        protected SourceModule mSource =null;
      /// <summary>
      /// A list of source powers that have been determined for a given frequency band. 
      /// The list is zero based so the first entry is the power level for band 0.
      /// </summary>
      private List<double> Source_powers = new List<double>();  

        /// <summary>
        /// Gets or sets the aligment execution handler
        /// </summary>
        public AlignMgr AligMgrExecutor
        {
            get { return _exec; }
            set { _exec = value; }
        }
        /// <summary>
        /// Gets or sets the module used to execute the RF Response alignment
        /// </summary>
        public ReceiverModule Analyzer
        {
            get { return mAnalyzer; }
            set { mAnalyzer = value; }
        }
        /// <summary>
        /// Gets or Sets IF filter used
        /// </summary>
        public IfOutputFilters MeasuredFilter { get; set; }
        /// <summary>
        /// Gets or sets the given aligmment paramaters for the RF Respone alignment
        /// </summary>
        public RfResponseAlignmentOptionsBase Options { get; set; }
        /// <summary>
        /// Sets the source module used
        /// </summary>
        public SourceModule Source
        {
            get { return mSource; }
            set { mSource = value; }
        }
        /// <summary>
        /// Gets or sets the result of the Alimment
        /// </summary>
        public PrimaryOutcome Status { get; set; }
        /// <summary>
        /// Gets or sets the alignment that will be executed
        /// </summary>
        public Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common.BaseCal ThisCal
        {
            get { return _theCal; }
            set { _theCal = value; } 
        }
        /// <summary>
        /// Default Constructor that sets paramaters for the alignment
        /// </summary>
        public RxResponseAligner()
        {
            MeasuredFilter = IfOutputFilters.BypassFilter;
            mCompressionAmpl_dBm = 0;
        }

        /// <summary>
        /// Resets and configures the source, then the receiver, for the loopback measurement. Call
        /// it before SetMeasurementPara.
        /// </summary>
        public void PreSetup()
        {
            SourceSetup();
            SetupDefaultIQAnalyzerSettings();
        }

        /// <summary>
        /// Captures I/Q data and reads the strongest of the first 10 FFT bins
        /// </summary>
        /// <returns>The peak power in dB of the first 10 FFT bins</returns>
        public double ReadDUTPower()
        {
            bool overload = false;
            Complex[] data = IqCapture(mAnalyzer, ref overload);
            Dsp.fft(data, data.Length, 1);
            if (Options != null && Options.Plot)
            {
                UpdateGraphic(TransferSpectrum(data));
            }

            // Starts at Double.MinValue so any finite bin wins. A zero bin gives negative infinity
            // and never wins, so ten zero bins return Double.MinValue.
            double power = Double.MinValue;
            // The source plays a constant carrier and the receiver is tuned to it, so the tone
            // lands in the lowest bins. With 512 samples at 200 MHz the bins are 390.625 kHz
            // apart, so bins 0-9 cover 0 to about 3.5 MHz.
            for (int i = 0; i < 10; i++)
            {
                double meas = 20 * Math.Log10(data[i].Mag() / data.Length) + 13.016;
                power = meas > power ? meas : power;
            }
            return power;
        }

        /// <summary>
        /// Resets the paramaters to their initial condition
        /// </summary>
        public void Reset()
        {
            MeasuredFilter = IfOutputFilters.BypassFilter;
            // The next pass of SetMeasurementPara determines the source levels again.
            mFirstCalFlag = true;
        }

        /// <summary>
        /// Saves the log file
        /// </summary>
        /// <param name="name">The name of the log file</param>
        public void SavelogToFile(string name)
        {
            if (Options != null && Options.SaveLog && mLogger != null)
            {
                var fileNamStb = new GetFileNameWithLocalPath { DirectoryCreator = new AlignmentDataSaverDirectoryCreator(mAnalyzer.TransceiverModule, false, name, "Log", true, mAnalyzer.Temperature) };
                fileNamStb.SufixName = "csv";
                mLogger.SaveLog(fileNamStb.FileName("resultLog"));
            }
        }
        /// <summary>
        /// Sets the paramaters of the Source module and Receiver Module to the given values
        /// </summary>
        /// <param name="index">The index of the band</param>
        /// <param name="band">The frequency band to use</param>
        /// <param name="frequencyHZ">The frequency to use</param>
        public void SetMeasurementPara(int index, int band, double frequencyHZ)
        {
            // LockBand is written only when the band changes.
            if (band != Current_Band)
            {
                mAnalyzer.LockBand = band;
                Current_Band = band;
            }
            // Setup Source and receiver to new frequency
            mSource.Frequency = frequencyHZ;
            mSource.Apply();
            mAnalyzer.Frequency = (double)(mSource.Frequency + mSource.FrequencyError);
            mAnalyzer.Apply();
            if (mFirstCalFlag)
            {
                double ampl;
                // If the compression test was run, apprpriate ampl was found. Offset by 5 dB to stay below compression
                if (Options != null && Options.RunCompTest)
                {
                    // Example: a search ending at 5 dBm gives a source level of 0 dBm. The search
                    // stops at 20 dBm at most, which gives 15 dBm.
                    ampl = FindLimitingAmpCompressionPoint() - 5.0;
                    UpdateInfo(StatusMessageFilterLevels.Verbose, "Using source level of: " + ampl);
                }
                    // Use default source level for the minimum level for each frequency band.
                else
                {
                    ampl = mCompressionAmpl_dBm;
                }
                mSource.PowerLevel = ampl;
                // Levels are appended in call order, so later passes must use the same index order
                // as the first pass. Reset does not empty the list, so a second first pass appends
                // after the old entries.
                this.Source_powers.Add(ampl);
            }
            else
            {
                // An index beyond the stored levels throws ArgumentOutOfRangeException.
                mSource.PowerLevel = this.Source_powers[index];
            }
            mSource.Apply();
        }

        /// <summary>
        /// Logs the progress of the alignment to a log file
        /// </summary>
        public void StartLog()
        {
            if (Options != null && Options.SaveLog)
            {
                if (mLogger == null)
                {
                    mLogger = new Logger();
                }
                else
                {
                    mLogger.Clear();
                }
            }
        }
        /// <summary>
        /// Updates the log with the given message
        /// </summary>
        /// <param name="message">message to log</param>
        public void AddLogInfor(string message)
        {
            if (this.Options != null && this.Options.SaveLog)
            {
                if (this.mLogger != null)
                {
                    this.mLogger.logAdd(message);
                }
            }
        }
        /// <summary>
        /// Updates the Tab Control with the given information
        /// </summary>
        /// <param name="level">message importance</param>
        /// <param name="message">message to update in tab sheet</param>
        public void UpdateInfo(StatusMessageFilterLevels level, string message)
        {
            if (_exec != null && _theCal != null)
            {
                string[] messageArr = new string[1];
                messageArr[0] = message;
                _exec.UpdateDataTab(_theCal, level, messageArr);
            }
        }
        /// <summary>
        /// Updates the Progress barr of the cal window
        /// </summary>
        /// <param name="percentage">Current calibration percentage</param>
        public void UpdateProgress(int percentage)
        {
            if (_exec != null)
            {
                _exec.ReportProgress(percentage);
            }
        }
        /// <summary>
        /// Updates the Status of the alignment given the result
        /// </summary>
        /// <param name="passStatus">Result of the alignment</param>

        public void UpdateStatus(bool passStatus)
        {
          // Once set, Fail is kept: true, false, true ends in Fail.
          if (passStatus && (Status != PrimaryOutcome.Fail))
          {
            Status = PrimaryOutcome.Pass;
          }
          else
          {
            Status = PrimaryOutcome.Fail;
          }
        }
        /// <summary>
        /// Updates the Tab Sheet with teh given message
        /// </summary>
        /// <param name="message">Message to update</param>
        public void UpdateStatusMessage(string message)
        {
            if ((_exec != null) && (_theCal != null))
                _exec.ReportStatus(_theCal, message);
        }
        
        /// <summary>
        /// Cleans up the class to its initial condition
        /// </summary>
        public void UserCleanup()
        {
            mSource.Reset();
            mAnalyzer.Reset();
        }
        /// <summary>
        /// Function to Set up alignment default IQAnalyer  settings.
        /// </summary>
        private void SetupDefaultIQAnalyzerSettings()
        {
          mAnalyzer.Reset();
          mAnalyzer.m_ifFilterSoftwareLatch.Locked = false;
          mAnalyzer.IfFilter = (int)MeasuredFilter;
          mAnalyzer.m_ifFilterSoftwareLatch.Locked = true;

          mAnalyzer.LoopBack = true;
          mAnalyzer.RFIO.LoopBackLimiting = true;
          mAnalyzer.Frequency = 1000000000.0;  // 1 GHz
         
          // This is done because in C25 factor mode can go back bo B25 which needs two 
          // synthesizers
          Current_Band = mAnalyzer.LockBand;
          // Each correction is switched off and then read back. If the setting doesn't take, setup
          // stops rather than measure with the correction on.
          mAnalyzer.UseShiftIF = false;
          if (mAnalyzer.UseShiftIF)
          {
            throw new ArgumentException("UseShiftIF was locked in RF Response aligment initializing");
          }

          mAnalyzer.UseIFResponse2Offset = false;
          if (mAnalyzer.UseIFResponse2Offset)
          {
            throw new ArgumentException("UseIFResponse2Offset was locked in RF Response aligment initializing");
          }
          mAnalyzer.UseIfSlopeCorrection = false;
          if (mAnalyzer.UseIfSlopeCorrection)
          {
            throw new ArgumentException("UseIfSlopeCorrection was locked in RF Response aligment initializing");
          }
          mAnalyzer.DownConverter.EnableVCOCombineTuning = false;

          // Set clock source to FrontPanel      
          if (mAnalyzer.Digitizer.ClockSource != ClockSources.FrontPanel)
          {
              try
              {
                mAnalyzer.Digitizer.SetClockSource(ClockSources.FrontPanel );
              }
              catch
              {
                throw new HardwareInitializationException("Set Clock source to Front Pannel Fail");
              }
           }
          if (mAnalyzer.Digitizer.ClockSource !=ClockSources.FrontPanel)
          {
              throw new HardwareInitializationException("Digitizer fail to lock to external reference");
          }
          // Both downconverter VCOs must be locked before capturing.
          if (mAnalyzer.DownConverter.VCOCntrl.Vco1.UnLocked || mAnalyzer.DownConverter.VCOCntrl.Vco2.UnLocked)
          {
              throw new HardwareInitializationException("DownConverter PLL unlocked!");
          }
          // If channel 0 isn't a DigitizerChannel, Adc_ch is null and the next line throws
          // NullReferenceException.
          Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Digitizer.DigitizerChannel Adc_ch = mAnalyzer.Digitizer.Channels[0] as Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Digitizer.DigitizerChannel;
          // The 200 MHz rate matches the source's BBG. The 512-sample block matches the 512-sample
          // source waveform and sets the FFT length in ReadDUTPower.
          Adc_ch.SampleRate = 200000000.0;
          Adc_ch.BlockSize = 512;
          Adc_ch.BlocksPerCapture =  Math.Abs(1024);
          Adc_ch.TriggerPeriod = 512;
          Adc_ch.TriggerMode = Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Digitizer.TriggerModes.PerCapture;
          // Setup ADC Trigger3 output
          int triggerIndex =2;
          mAnalyzer.Triggers[triggerIndex].Direction = TriggerDirection.Output;
          mAnalyzer.Triggers[triggerIndex].OutputPortSource = TriggerSource.AdcStartCapture;
          mAnalyzer.Triggers[triggerIndex].Mode = TriggerMode.Pulsed;
          mAnalyzer.Triggers[triggerIndex].Polarity = TriggerPolarity.Positive;
          mAnalyzer.Triggers[triggerIndex].Enabled = true;
          mAnalyzer.Triggers[triggerIndex].Apply(true);
          Adc_ch.TriggerSource = Boards.Digitizer.TriggerSources.Trigger3;
          Adc_ch.TriggerDelay = 291;

          Adc_ch.TriggerArmRequired = true;
          Adc_ch.Accumulation.Mode = Boards.Digitizer.AccumulationModes.VectorAverage;
          Adc_ch.ContinuousMode = true;
          mAnalyzer.Apply();
        }

        /// <summary>
        /// Setup Alignment default source settings
        /// </summary>
        private void SourceSetup()
        {
          mSource.Reset();
          mSource.PowerLevel = -50.0;
          mSource.Frequency = 1000000000.0; // 1GHz

          // CW = unity magnitude chirp
          Complex[] chirpWaveform = new Complex[512];
          for (int i = 0; i < chirpWaveform.Length; i++)
          {
              chirpWaveform[i].re = 1;
              chirpWaveform[i].im = 0;
          }
          TxAlignUitl.SetupForChirpMeas(mSource, 1, false, 200000000.0, chirpWaveform);
          mSource.LoopBack = true;
          mSource.OutputEnabled = true;   
          mSource.IQModulationOn = true;  
          mSource.UseIfCorrection = false;  
          mSource.UseResidualErrorCorrection = false;
          mSource.UseTemperatureCorrection = false;
          mSource.UseRfResponseCorrection = false;

          int triggerIndex = 3;
          mSource.Triggers[triggerIndex].OutputPortSource  = TriggerSource.BbgStartWaveform;
          mSource.Triggers[triggerIndex].Direction =  TriggerDirection.Output;
          mSource.Triggers[triggerIndex].Mode  = TriggerMode.Normal;
          mSource.Triggers[triggerIndex].Duration = 3e-006;
          mSource.Triggers[triggerIndex].Enabled = true;
          mSource.Triggers[triggerIndex].Apply(true);

          // clear the event register by writing all ones
          mSource.BBG.Reg.Event.Write(-1);          
          mSource.BBG.Reg.Event.Read();              // read-back once, clears some bits

          // BBG set clock
          mSource.BBG.Channels[0].SampleRate = 200000000.0;
          mSource.Apply();

          mSource.BBG.RegFeldspar.ModeA.Field(Agilent.ModularInstruments.M9214.MoonstoneAPI.ModeBF.Mult1Select).Write(1);
          mSource.BBG.RegFeldspar.ScaleA.Q.Write(0);
          mSource.BBG.RegFeldspar.ScaleA.I.Write(2097152);
           
          mSource.BBG.Reg.Event.Read();              // read-back once, clears some bits
          mSource.BBG.Reg.Event.Write(-1);          // clear the event register by writing all ones
          mSource.BBG.Reg.Event.Read();              // read-back once, clears some bits
 
          mSource.BBG.Stop();
          mSource.BBG.Start();
        }
        /// <summary>
        /// Finds the compression point of the system by sourcing a Single Tone Signal into the DUT
        /// </summary>
        /// <returns>The Compression point in dBs</returns>
        private double FindLimitingAmpCompressionPoint()
        {
          // Steps the source up from -60 dBm and compares each reading with the previous one.
          // Steps are 5 dB until a step raises the reading by less than 4.5 dB, then 1 dB for the
          // rest of the search.
          double aMeas_dBm;
          double bMeas_dBm;
          double delDiffTargetMax = 0.1;
          double calAmpl_dBm = -60;
          double compressionStep_dB = 5.0;
          double nonLimitingAmplStep = 4.5;
          bool above_close_to_0_dbOutput = false;
          int compressedDetectTol = 5; //Test 5 more times if source level keeps moving towards 0 dBm <=trigger point=1dB

          UpdateInfo(StatusMessageFilterLevels.Verbose, "Attempting to find limiting amp compression point.\n");
          UpdateInfo(StatusMessageFilterLevels.Verbose, $"{mSource.ActualFrequency}\t{mAnalyzer.Frequency}\t{mSource.PowerLevel}\t{mAnalyzer.FEGainState}");
          mSource.PowerLevel =calAmpl_dBm;
          mSource.Apply();
          aMeas_dBm = ReadDUTPower();
          UpdateInfo(StatusMessageFilterLevels.Verbose, "Curr Amp(dBm); Curr Meas; Prev Meas; Delta");
          UpdateInfo(StatusMessageFilterLevels.Verbose, $"{calAmpl_dBm}\t{aMeas_dBm}\t{"N/A"}\t{"N/A"}");
          do
          {
              calAmpl_dBm += compressionStep_dB;
              mSource.PowerLevel=calAmpl_dBm;
              mSource.Apply();
              bMeas_dBm = ReadDUTPower();
              double delDiff = bMeas_dBm-aMeas_dBm;
              UpdateInfo(StatusMessageFilterLevels.Verbose, $"{calAmpl_dBm}\t{bMeas_dBm}\t{aMeas_dBm}\t{delDiff}");
              // The search is aborted by a falling reading (down more than 0.1 dB) or by a rise
              // above twice the step (10 dB, later 2 dB).
              if (delDiff < -0.1 || delDiff > 2 * compressionStep_dB)
              {
                throw new Exception("Compression test aborted due to erratic source levels. Source may need to be re-calibrated.");
              }
              aMeas_dBm = bMeas_dBm;
              if (delDiff < nonLimitingAmplStep)
              {
                compressionStep_dB = 1.0;
              }
              // The step that first rises less than 0.1 dB only sets the flag. Each further such
              // step counts down, and any larger rise restarts the count. So the search ends after
              // six flat steps in a row and returns the last level: flat from 0 dBm returns 5 dBm.
              if(above_close_to_0_dbOutput)
              {/*When the increament is below 0.1, Check 5 more times before leave DO loop. */
                compressedDetectTol--;
              }
              if (delDiff < delDiffTargetMax)
              {/*Continute compressedDetectTol times, as long as the increament is still below 0.1 */
                above_close_to_0_dbOutput = true;
              }
              else
              {/*Otherwise, clear the tolerance number*/
                 above_close_to_0_dbOutput = false;
                 compressedDetectTol = 5;
               }
          }
          while (calAmpl_dBm < 20 && compressedDetectTol>0);// Determine compressed output power.
          // This is the last level tried. Without compression it is exactly 20 dBm, since every
          // level is a whole number of dB from -60.
          return calAmpl_dBm;
        }


        private Complex[] IqCapture(ReceiverModule receiver, ref bool overload)
        {
          // One block of BlockSize samples, 512 with the settings above.
          Complex[] data = new Complex[receiver.Digitizer.Channels[0].BlockSize];
          overload = false;

          // Both waits are registered before the digitizer is restarted and armed, so events
          // raised during the capture are caught. The first waits for TrigState0, the second for
          // Done0.
          var waitBuildDone = receiver.CoreEvents.RegisterWaitForEvent(Boards.Digitizer.DigitizerEventBits.TrigState0);
          var waitTrigState = receiver.CoreEvents.RegisterWaitForEvent(Boards.Digitizer.DigitizerEventBits.Done0);

          try
          {
            receiver.Digitizer.Stop();
            receiver.Digitizer.Start(false);
            receiver.Digitizer.TriggerArm(1);
            // A timeout on either wait throws InternalApplicationException, and the finally block
            // still removes both registrations.
            if (receiver.CoreEvents.WaitForEvent(waitBuildDone, 1000) == false) throw new InternalApplicationException("Measurement did not trigger (TrigState0)");
            if (receiver.CoreEvents.WaitForEvent(waitTrigState, 1000, null) == false) throw new InternalApplicationException("Measurement did not finish (Done0)");
            // The current RF input level, converted from dBm to volts rms, is passed to GetData.
            double levelInVoltRms = Agilent.ModularInstruments.Core.Utility.UnitUtil.Convert(receiver.ActualRfInputLevel, Agilent.ModularInstruments.Core.Utility.Units.DBM, Agilent.ModularInstruments.Core.Utility.Units.VOLTS_RMS);
            receiver.Digitizer.GetData(0, new ArraySegment<Complex>(data, 0, data.Length), levelInVoltRms, null, out overload);
          }
          finally
          {
            receiver.CoreEvents.RemoveSignal(waitBuildDone);
            receiver.CoreEvents.RemoveSignal(waitTrigState);
          }
          return data;
        }

        /// <summary>
        /// Swaps the two halves so bin 0 is drawn in the middle: with 512 points, data[0] goes to
        /// 256 and data[256] goes to 0.
        /// </summary>
        private Complex[] TransferSpectrum(Complex[] data)
        {
            int length = data.Length;
            Complex[] transferData = new Complex[data.Length];

            int mid_Count = length / 2;
            for (int i = 0; i < mid_Count; i++)
            {
                transferData[mid_Count + i] = data[i];
            }
            for (int i = mid_Count; i < length; i++)
            {
                transferData[i - mid_Count] = data[i];
            }
            return transferData;
        }

      /// <summary>
      /// Converts the spectrum to dB and adds it to the graph
      /// </summary>
      /// <param name="response">The spectrum to plot</param>
        private void UpdateGraphic(Complex[] response)
        {
            double[] responseDB = new double[response.Length];
            for (int i = 0; i < responseDB.Length; i++)
            {
                double datavalue = response[i].Mag();
                // A tiny offset keeps Log10 finite for a zero bin.
                if (datavalue == 0) { datavalue += 1e-19; }
                // Same scaling as ReadDUTPower, so the plot matches the reported power.
                datavalue = 20 * Math.Log10(datavalue / response.Length) + 13.016;
                responseDB[i] = datavalue;
            }
            // AligMgrExecutor must be set whenever Options.Plot is on.
            _exec.AddSeriesToGraphBox(responseDB);
        }
   
    }
}
