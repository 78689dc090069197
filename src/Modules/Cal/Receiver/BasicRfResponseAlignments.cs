/*
 * Builds and runs the receiver RF response routines for one configuration unit.
 * RfResponseBasicFactory chooses a class from three things: the options' ResponseTest flag, the
 * alignment name, and whether the frequency index file name contains "NF". The alignment classes
 * walk a list of gain-state datapoints. For each one they set the analyzer front-end gain, read
 * power at every entry of the frequency band list and store the readings in Cal_data keyed by gain
 * state. The test classes step the analyzer output power instead, and key their readings by the
 * level. ReadXMLFile fills the lists that Align and GetTotolProgress read, so it has to run before
 * either of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver;
using Modular = Agilent.ModularInstruments;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Modules.Cal.Receiver
{
    /// <summary>
    /// Ignores all of its arguments and returns a new RfResponseBasicFactory.
    /// </summary>
    class BasicRfResponseAlignmentsFactory
    {
        public IRxRFBasicAlignmentBuilder Create(RFResponseAlignmentConfigrationUnitCollection collection, RfResponseAlignmentOptionsBase options, string alignName)
        {
            return new RfResponseBasicFactory();
        }
    }

    class RfResponseBasicFactory : IRxRFBasicAlignmentBuilder
    {
        /// <summary>
        /// Returns null when configure or options is null. With ResponseTest set, it returns a
        /// verification class, using the IF attenuator variant when the frequency index file name
        /// contains "NF". Otherwise an alignment name of exactly "ConversionGain" gives the
        /// conversion wrapper whatever the file name is. Any other name gives the IF attenuator
        /// alignment for "NF" files and the plain alignment for the rest.
        /// </summary>
        public IRxRfResponseAlignmentBasic Create(RFResponseAlignmentConfigrationUnit configure, RfResponseAlignmentOptionsBase options, string alignmentName)
        {
            IRxRfResponseAlignmentBasic basic = null;

            if (configure == null || options == null)
            {
                return basic;
            }

            if (options.ResponseTest)
            {
                // String.Contains is an ordinal, case-sensitive test, so "nf" in the file name
                // does not select the IF attenuator class.
                if(configure.FrequencyIndex.FileName.Contains("NF"))
                {
                    basic = new RxResponseVerifyIFatt();
                }
                else
                {
                    basic = new RxResponseTest();
                }

            }
            else
            {
                if (alignmentName == "ConversionGain")
                {
                    // The two inner alignments are separate instances, so each keeps its own
                    // datapoint list and its own Cal_data between the two runs.
                    basic = new RxResponseAlignConversion(new RxResponseAlign(), new RxResponseAlign());
                }
                else
                {
                    if (configure.FrequencyIndex.FileName.Contains("NF"))
                    {
                        basic = new RxResponseAlignIFatt();
                    }
                    else
                    {
                        basic = new RxResponseAlign();
                    }
                }                  
            }

            return basic;
        }
    }

    class RxResponseAlign : RxResponseAlignBasic
    {
        /// <summary>
        /// Filled by ReadXMLFile. Each entry is one gain state together with the action to take for
        /// it.
        /// </summary>
        private List<RXAlignDatapoint> _alignedDataPoints;
        /// <summary>
        /// Maps a gain state name to the signed terms that CalculateGainState adds up to derive
        /// that state. CalculateGainState removes cancelling terms from these lists in place.
        /// </summary>
        Dictionary<string, List<RXAlignCalcTerm>> Calculated_states;

        public RxResponseAlign() : base() { }

        #region Interface Methods
        internal override void Align()
        {
            try
            {
                Aligner.PreSetup();

                #region apply some fixed setting for alignment
                // Automatic gain is turned off, the gain state is fixed at -44 and every
                // correction is switched off. Each correction is then read back, and an
                // ArgumentException is raised if the analyzer keeps it on.
                Aligner.Analyzer.FEGainModeAuto = false;
                Aligner.Analyzer.FEGainState = -44;
                Aligner.Analyzer.UseRfCorrection = false;
                if (Aligner.Analyzer.UseRfCorrection)
                {
                    throw new ArgumentException("UseRfCorrection was lock in RF Response alignment");
                }

                Aligner.Analyzer.UseTemperatureCorrection = false;
                if (Aligner.Analyzer.UseTemperatureCorrection)
                {
                    throw new ArgumentException("UseTemperatureCorrection was lock in RF Response alignment");
                }

                Aligner.Analyzer.UseIfSlopeCorrection = false;
                if (Aligner.Analyzer.UseIfSlopeCorrection)
                {
                    throw new ArgumentException("UseIfSlopeCorrection was lock in RF Response alignment");
                }

                Aligner.Analyzer.UseShiftIF = false;
                if (Aligner.Analyzer.UseShiftIF)
                {
                    throw new ArgumentException("UseShiftIF was lock in RF Response alignment");
                }

                // The fixed settings are applied before Reset, and Reset runs before the datapoint
                // loop.
                Aligner.Analyzer.Apply();
                Aligner.Reset();
                #endregion

                if (UserRun(Aligner, _frequencyBandlist, _alignedDataPoints) != PrimaryOutcome.Complete)
                {
                    throw new Exception("UserRun fail ");
                }
            }
            catch (System.Exception e)
            {
                // The error is reported at the Off filter level and then rethrown. The finally
                // block runs UserCleanup after both success and failure.
                Aligner.UpdateInfo(StatusMessageFilterLevels.Off, "Alignment Error! " + e.Message);
                throw e;
            }
            finally
            {
                Aligner.UserCleanup();
            }
        }

        /// <summary>
        /// UserRun takes one progress step per datapoint, so this count matches the number of
        /// steps.
        /// </summary>
        internal override int GetTotolProgress()
        {
            return _alignedDataPoints.Count;
        }

        internal override void ReadXMLFile()
        {
            // A non-empty SingleState replaces the datapoint file with one CALIBRATE datapoint for
            // that state. The calculation terms are read from the CalCulateState file in both
            // cases.
            if(!string.IsNullOrEmpty(Options.SingleState))
            {
                RXAlignDatapoint datapoint = new RXAlignDatapoint();
                datapoint.FeGainState = Options.SingleState;
                datapoint.Measurement = "CALIBRATE";
                _alignedDataPoints = new List<RXAlignDatapoint>();
                _alignedDataPoints.Add(datapoint);
            }
            else
            {
                _alignedDataPoints = RxXMLReadUitl.ReadDatapointXML(string.Empty, AligConfiguration.DataPoint.FileName, AligConfiguration.DataPoint.TrxCfg);
            }

            Calculated_states = RxXMLReadUitl.ReadCalculationsXML(string.Empty, AligConfiguration.CalCulateState.FileName, AligConfiguration.CalCulateState.TrxCfg);
        } 
        #endregion

        #region protected methods
        /// <summary>
        /// Hook called for every frequency after the gain state is set and before power is read.
        /// The base version does nothing.
        /// </summary>
        protected virtual void SetSpecialSetting(IRxRfResponseAligner aligner)
        {

        }

        /// <summary>
        /// Hook that adjusts each power reading before it is stored. The base version returns the
        /// reading unchanged.
        /// </summary>
        protected virtual double ProcessSpecialResult(double amp)
        {
            return amp;
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Do the calculation
        /// </summary>
        private bool CalculateGainState(string GainState, IRxRfResponseAligner aligner)
        {
            // Every term's state must already be in Cal_data, or the dictionary indexer throws.
            // Every term's list must also have as many points as the first term's list, or the
            // method returns false. A state that appears with both signs cancels, and both of its
            // terms are dropped. Example: terms A "+" and B "-", with A = {1.0, 3.0} and B = {0.5,
            // 1.0}, give {0.5, 2.0} for the GainState.
            bool retVal = true;
            List<RXAlignCalcTerm> calc_remove = new List<RXAlignCalcTerm>();
            foreach (RXAlignCalcTerm calc in Calculated_states[GainState])
            {
                if (Cal_data[calc.State].Count != Cal_data[Calculated_states[GainState][0].State].Count)
                {
                    retVal = false;
                    aligner.UpdateInfo(StatusMessageFilterLevels.Verbose, "Error calculating gain state: cal data for calculation terms do not match.");
                    break;
                }
                foreach (RXAlignCalcTerm other_calc in Calculated_states[GainState])
                {
                    if ((calc.State == other_calc.State) && (calc.Sign != other_calc.Sign))
                    {
                        // Each cancelling pair is found from both sides, so its terms are added to
                        // the list twice. The second Remove of the same term finds nothing and
                        // does no harm.
                        calc_remove.Add(calc);
                        calc_remove.Add(other_calc);
                    }
                }
            }
            if (retVal == true)
            {
                foreach (RXAlignCalcTerm calc in calc_remove)
                {
                    Calculated_states[GainState].Remove(calc);
                }
                List<RXAlignCalPoint> result_list = new List<RXAlignCalPoint>();
                // The first term seeds one zero entry per point. Every term then adds or subtracts
                // at the same index, and its band and frequency must match the seeded entry at
                // that index.
                foreach (RXAlignCalcTerm calc in Calculated_states[GainState])
                {
                    for (int i = 0; i < Cal_data[calc.State].Count; i++)
                    {
                        if (i >= result_list.Count)
                        {
                            result_list.Add(new RXAlignCalPoint(Cal_data[calc.State][i].HWBand, Cal_data[calc.State][i].Freq_Hz, 0));
                        }
                        if (result_list[i].Freq_Hz == Cal_data[calc.State][i].Freq_Hz && result_list[i].HWBand == Cal_data[calc.State][i].HWBand)
                        {
                            // Any sign other than "+" subtracts.
                            if (calc.Sign == "+")
                            {
                                result_list[i].CalValue += Cal_data[calc.State][i].CalValue;
                            }
                            else
                            {
                                result_list[i].CalValue -= Cal_data[calc.State][i].CalValue;
                            }
                        }
                        else
                        {
                            retVal = false;
                            aligner.UpdateInfo(StatusMessageFilterLevels.Verbose, "Error calculating gain state cal data: Freq/Band mismatch.");
                            break;
                        }
                    }
                    if (retVal == false)
                    {
                        break;
                    }
                }
                if (retVal == true)
                {
                    // Cal_data is written only when every term matched. On failure any earlier
                    // list for the GainState is left as it was.
                    Cal_data[GainState] = result_list;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Excute the datapoint actions inside the CAL list.
        /// </summary>
        /// <param name="datapoint"></param>
        private void Excute(RXAlignDatapoint datapoint, IRxRfResponseAligner aligner, FrequencyBandList fblist)
        {
            // The Measurement text must match exactly. An unknown value only logs a warning, and
            // the datapoint still counts as a progress step in UserRun.
            switch (datapoint.Measurement)
            {
                case "CALIBRATE":
                    ExecuteCalDatapoint(datapoint, aligner, fblist);
                    break;

                case "CALCULATE":
                    bool flag = CalculateGainState(datapoint.FeGainState, aligner);
                    aligner.UpdateStatus(flag);       
                    break;

                case "ZERO GAIN STATE":
                    // Overwrites any existing data for the state with zeros at every band entry.
                    // This lets a CALCULATE term name a state that was never measured.
                    Cal_data[datapoint.FeGainState] = new List<RXAlignCalPoint>();
                    for (int i = 0; i < fblist.Length; ++i)
                    {
                        RXAlignCalPoint new_datapoint = new RXAlignCalPoint(fblist[i].BandIndex, fblist[i].Frequency, 0);
                        Cal_data[datapoint.FeGainState].Add(new_datapoint);
                    }
                   
                    aligner.UpdateStatus(true);
                    break;

                default:
                    aligner.UpdateInfo(StatusMessageFilterLevels.Verbose, "Warning: Found invalid datapoint. Please fix driving data.");
                    break;
            }
        }

        void ExecuteCalDatapoint(RXAlignDatapoint datapoint, IRxRfResponseAligner aligner, FrequencyBandList fblist)
        {
            // Readings are appended to the list. A second CALIBRATE for the same state therefore
            // doubles its length, and a later CALCULATE that uses it then fails the length check.
            if (!Cal_data.ContainsKey(datapoint.FeGainState))
            {
                Cal_data[datapoint.FeGainState] = new List<RXAlignCalPoint>();
            }

            // For each band entry: set the measurement parameters, apply the gain state, call the
            // hook, optionally log, read power, adjust the reading and store it.
            for (int i = 0; i < fblist.Length; ++i)
            {
                aligner.SetMeasurementPara(i, fblist[i].BandIndex, fblist[i].Frequency);

                SetAnalyzerFeGainState(datapoint.FeGainState, aligner);

               
                SetSpecialSetting(Aligner);


                if (Options.SaveLog)
                {
                    // Log columns, in order: gain state, RF band, RF center MHz, shift-IF flag,
                    // shifted-frequency-for-cal flag, cal shift MHz, IF center MHz and channel 0
                    // offset.
                    aligner.AddLogInfor(
                        string.Format("{0},{1},{2},{3},{4},{5},{6},{7},",
                        aligner.Analyzer.FEGainState,
                        aligner.Analyzer.DownConverter.RfFreqBandIndex,
                        aligner.Analyzer.DownConverter.RfCenterFrequency/1e6,
                        aligner.Analyzer.UseShiftIF,
                        aligner.Analyzer.UseShiftedFrequencyForCal,
                        aligner.Analyzer.DownConverter.RfCenterFrequencyShiftForCal / 1e6,
                        aligner.Analyzer.Digitizer.IfCenterFrequency/1e6,
                        aligner.Analyzer.Digitizer.Channels[0].OffsetFrequency));
                }

                double amp = aligner.ReadDUTPower();

                amp = ProcessSpecialResult(amp);

                ResultProcess(datapoint, amp, fblist[i]);
            }
        }
        /// <summary>
        /// Create datum and add to list
        /// </summary>
        /// <param name="datum"></param>
        void ResultProcess(RXAlignDatapoint datapoint, double datum, FrequencyBand fb)
        {
            RXAlignCalPoint data = new RXAlignCalPoint(fb.BandIndex, fb.Frequency, datum);
            Cal_data[datapoint.FeGainState].Add(data);
        }

        void SetAnalyzerFeGainState(string feGaingState, IRxRfResponseAligner aligner)
        {
            bool needState;
            // needState is set by the conversion and tells whether the state also needs an
            // explicit hardware table.
            int state = RxFeGainStateUtil.ToIntFeGainState(feGaingState, out needState);
            aligner.Analyzer.FEGainState = state;
            // States below -38 use 4096 blocks per capture, and all others use 1024. For example,
            // -44 gives 4096 and -38 gives 1024.
            aligner.Analyzer.Digitizer.Channels[0].BlocksPerCapture = 
                (state < -38) ? 4096 : 1024;
            aligner.Analyzer.Apply();
            // need to calculate the state for some FEGAINSTATE
            if (needState)
            {
                int[] subStates = RxFeGainStateUtil.GetEquivalentFeGainTable(feGaingState);
                SetAnalyzerFeGainStateTable(subStates, aligner);
            }
        }

        /// <summary>
        /// The table needs at least four entries. Entry 0 goes to Att7 and entry 1 to Amp11
        /// (nonzero means on), both on RFIO. Entry 2 goes to AMP12 and entry 3 to ATT8, both on the
        /// down converter. The attenuator entries are applied as absolute values, and the down
        /// converter is applied before RFIO.
        /// </summary>
        void SetAnalyzerFeGainStateTable(int[] feGainTable, IRxRfResponseAligner aligner)
        {
            aligner.Analyzer.DownConverter.ATT8 = Math.Abs(feGainTable[3]);
            int temp = feGainTable[2];
            aligner.Analyzer.DownConverter.AMP12 = System.Convert.ToBoolean(temp);
            aligner.Analyzer.DownConverter.Apply();
            aligner.Analyzer.RFIO.Att7 = Math.Abs(feGainTable[0]);
            temp = feGainTable[1];
            aligner.Analyzer.RFIO.Amp11 = System.Convert.ToBoolean(temp);
            aligner.Analyzer.RFIO.Apply();
        }

        /// <summary>
        /// Datapoints run in list order. Cancellation is checked only after a datapoint finishes,
        /// and on cancel the status is reported as false. The method returns Complete in every
        /// case, cancellation included.
        /// </summary>
        PrimaryOutcome UserRun(IRxRfResponseAligner aligner,FrequencyBandList fblist,
            List<RXAlignDatapoint> _dataPonint)
        {
            foreach (RXAlignDatapoint datapoint in _dataPonint)
            {
                Excute(datapoint, aligner, fblist);

                if (aligner.AligMgrExecutor.CancellationPending)
                {
                    aligner.UpdateInfo(StatusMessageFilterLevels.Verbose, "Abort requested by user. Exiting");
                    aligner.UpdateStatus(false);
                    break;
                }
                aligner.UpdateProgress(ProgressBar.Step);
            }
            return PrimaryOutcome.Complete;
        } 
        #endregion
    }

    internal class RxResponseAlignIFatt : RxResponseAlign
    {
        /// <summary>
        /// Last IF attenuator setting written. It is -1 until the first valid query.
        /// </summary>
        int _setIFATTIndex = -1;
        /// <summary>
        /// Added to every reading by ProcessSpecialResult, so readings taken before a valid query
        /// are shifted by -1.
        /// </summary>
        double _ifGainDifference = -1;
        internal RxResponseAlignIFatt():base()
        {
        }

        /// <summary>
        /// Queries an index from ATT9 and ATT11. A non-negative index that differs from the last
        /// value set leads to an IF attenuator setting of index + 8, capped at 16: index 5 gives
        /// 13, and index 10 gives 18, which is capped to 16.
        /// </summary>
        protected override void SetSpecialSetting(IRxRfResponseAligner aligner)
        {
            if((aligner != null) && (aligner.Analyzer != null))
            {
                Boards.DownConverter.DownConverterSubModule DownC = aligner.Analyzer.DownConverter;
                int index = DownC.IFAttenuatorConfigration.QueryIfAttenSetting(DownC.ATT9, (int)(DownC.ATT11));

                if ((index >= 0) && ( _setIFATTIndex!= index))
                {
                    _setIFATTIndex = index + 8;
                    _setIFATTIndex = (_setIFATTIndex > 16) ? 16 : _setIFATTIndex;
                    DownC.SetIFAtt(_setIFATTIndex);
                    // Holds the gain difference between the queried index and the setting actually
                    // applied. ProcessSpecialResult adds it to each reading.
                    _ifGainDifference = DownC.IfGain(index, _setIFATTIndex);
                }
            }
        }

        protected override double ProcessSpecialResult(double amp)
        {
            return (amp + _ifGainDifference);
        }
    }

    class RxResponseAlignConversion : RxResponseAlignBasic
    {
        RxResponseAlignBasic _basicAlignment1, _basicAlignment2;
        /// <summary>
        /// Both inner alignments are required. A null argument throws at construction time.
        /// </summary>
        public RxResponseAlignConversion(RxResponseAlignBasic basicAlignment1, RxResponseAlignBasic basicAlignment2)
        {
            if (basicAlignment1 == null || basicAlignment2 == null)
            {
                throw new NullReferenceException("null reference at construct RxResponseAlignConversion ");
            }
            _basicAlignment1 = basicAlignment1;
            _basicAlignment2 = basicAlignment2;
        }

        /// <summary>
        /// Runs the first inner alignment with the 10 MHz-or-less IF filter and the second with the
        /// 60 MHz-or-less filter. For each gain state it stores the first run's value minus the
        /// second's at each point. Example: -10.2 and -12.0 give 1.8. Bands and frequencies are
        /// taken from the first run.
        /// </summary>
        internal override void Align()
        {
            _basicAlignment1.MeasureFilter = Modular.IfOutputFilters.ifOutputLessThanOrEqualTo10MHz;
            _basicAlignment1.ProgressBar = ProgressBar;
            _basicAlignment1.RunAlignment();

            Dictionary<string, List<RXAlignCalPoint>> caldata_gain1 = new Dictionary<string, List<RXAlignCalPoint>>();
            foreach (KeyValuePair<string, List<RXAlignCalPoint>> alignPoint in _basicAlignment1.CalData)
            {
                if (caldata_gain1.ContainsKey(alignPoint.Key))
                {
                    caldata_gain1[alignPoint.Key].AddRange(alignPoint.Value);
                }
                else
                {
                    caldata_gain1[alignPoint.Key] = alignPoint.Value;
                }
            }
            _basicAlignment2.MeasureFilter = Modular.IfOutputFilters.ifOutputLessThanOrEqualTo60MHz;
            _basicAlignment2.ProgressBar = ProgressBar;
            _basicAlignment2.RunAlignment();

            Dictionary<string, List<RXAlignCalPoint>> caldata_gain2 = new Dictionary<string, List<RXAlignCalPoint>>();
            foreach (KeyValuePair<string, List<RXAlignCalPoint>> alignPoint in _basicAlignment2.CalData)
            {
                if (caldata_gain2.ContainsKey(alignPoint.Key))
                {
                    caldata_gain2[alignPoint.Key].AddRange(alignPoint.Value);
                }
                else
                {
                    caldata_gain2[alignPoint.Key] = alignPoint.Value;
                }
            }
            Dictionary<string, List<RXAlignCalPoint>> caldata_gain = new Dictionary<string, List<RXAlignCalPoint>>();
            // When the two runs have a different number of states, the result is empty. A state
            // missing from the second run, or one whose point count differs, is left out.
            if (caldata_gain1.Count == caldata_gain2.Count)
            {
                foreach (KeyValuePair<string, List<RXAlignCalPoint>> alignPoint in caldata_gain1)
                {
                    if (caldata_gain2.ContainsKey(alignPoint.Key) && caldata_gain2[alignPoint.Key].Count == alignPoint.Value.Count)
                    {
                        List<RXAlignCalPoint> alignCalPoints = new List<RXAlignCalPoint>();
                        for (int i = 0; i < alignPoint.Value.Count; i++)
                        {
                            alignCalPoints.Add(new RXAlignCalPoint()
                            {
                                CalValue = alignPoint.Value[i].CalValue - caldata_gain2[alignPoint.Key][i].CalValue,
                                Freq_Hz = alignPoint.Value[i].Freq_Hz,
                                HWBand = alignPoint.Value[i].HWBand
                            });
                        }
                        caldata_gain[alignPoint.Key] = alignCalPoints;
                    }
                }
            }
            // Replaces Cal_data with the differences. The results of the individual runs are not
            // kept here.
            Cal_data = caldata_gain;
        }

        /// <summary>
        /// Set by ProcPreConfiguration as the sum of both inner runs' progress.
        /// </summary>
        internal override int GetTotolProgress()
        {
            return _totalProgressNumber;
        }

        /// <summary>
        /// The wrapper has no datapoints of its own to load.
        /// </summary>
        internal override void ReadXMLFile()
        {

        }

        /// <summary>
        /// Gives both inner alignments this wrapper's aligner, configuration and options, and
        /// prepares each of them. This must happen before Align, which runs them directly.
        /// </summary>
        protected override void ProcPreConfiguration()
        {
            if (_basicAlignment1 != null)
            {
                _basicAlignment1.Aligner = Aligner;
                _basicAlignment1.AligConfiguration = AligConfiguration;
                _basicAlignment1.Options = Options;
                _basicAlignment1.PreConfiguration();
            }
            if (_basicAlignment2 != null)
            {
                _basicAlignment2.Aligner = Aligner;
                _basicAlignment2.AligConfiguration = AligConfiguration;
                _basicAlignment2.Options = Options;
                _basicAlignment2.PreConfiguration();
            }
            // The constructor rejects null inner alignments, so both are present here.
            _totalProgressNumber = _basicAlignment1.TotalPregressNumber + _basicAlignment2.TotalPregressNumber;
        }
    }

    class RxResponseTest : RxResponseAlignBasic
    {
        /// <summary>
        /// Output power levels to step through. Each one becomes a Cal_data key.
        /// </summary>
        double[] _dataPoints;

        internal RxResponseTest()
        {
        }
    
        #region Interface Methods
        /// <summary>
        /// Verification leaves the gain state alone. Temperature correction and shift IF follow the
        /// options, IF slope correction is off, and each is read back and checked as in the
        /// alignment.
        /// </summary>
        internal override void Align()
        {
            try
            {
                Aligner.PreSetup();
                Aligner.Analyzer.UseTemperatureCorrection = Options.UseTempCorrection;
                Aligner.Analyzer.UseIfSlopeCorrection = false;
                Aligner.Analyzer.UseShiftIF = Options.UseShiftCorrestion;

                if (Aligner.Analyzer.UseTemperatureCorrection != Options.UseTempCorrection)
                {
                    throw new ArgumentException("UseTemperatureCorrection was lock in RF Response verification");
                }

                if (Aligner.Analyzer.UseIfSlopeCorrection)
                {
                    throw new ArgumentException("UseIfSlopeCorrection was lock in RF Response verification");
                }

                if (Aligner.Analyzer.UseShiftIF != Options.UseShiftCorrestion)
                {
                    throw new ArgumentException("UseShiftIF was lock in RF Response verification");
                }

                Aligner.Analyzer.Apply();
                Aligner.Reset();

                if (UserRun(Aligner, _dataPoints, _frequencyBandlist) != PrimaryOutcome.Complete)
                {
                    throw new Exception("UserRun fail ! ");
                }
            }
            catch (System.Exception e)
            {
                Aligner.UpdateInfo(StatusMessageFilterLevels.Off, "Alignment Error! " + e.Message);
                throw e;
            }
            finally
            {
                Aligner.UserCleanup();
            }
        }

        internal override int GetTotolProgress()
        {
            return _dataPoints.Length;
        }

        /// <summary>
        /// A SingleState that does not parse as a double leaves power at 0.0, which gives a single
        /// level of 0.
        /// </summary>
        internal override void ReadXMLFile()
        {
            if(!string.IsNullOrEmpty(Options.SingleState))
            {
                double power = 0.0;
                double.TryParse(Options.SingleState, out power);
                _dataPoints = new double[] { power };
            }
            else
            {
                _dataPoints = ReadXML();
            }
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Does not read a file. It builds fixed levels from 20 down toward -80 in steps of 10. The
        /// length is 100 / 10 = 10, so the levels are 20, 10, ..., -70, and -80 is not included.
        /// </summary>
        double[] ReadXML()
        {
            double start = 20.0, stop = -80, step = 10.0;
            double[] dbms = new double[(int)(Math.Abs(stop - start) / step)];
            if (stop < start)
            {
                for (int i = 0; i < dbms.Length; i++)
                {
                    dbms[i] = start - (step * i);
                }
            }
            else
            {
                for (int i = 0; i < dbms.Length; i++)
                {
                    dbms[i] = start + (step * i);
                }
            }
            return dbms;
        }

        void ResultProcess(double power, double datum, FrequencyBand fb)
        {
            RXAlignCalPoint data = new RXAlignCalPoint(fb.BandIndex, fb.Frequency, datum);
            // The key is the level formatted with two decimals in the current culture, so -30
            // becomes "-30.00". UserRun creates the list first.
            Cal_data[power.ToString("F2")].Add(data);
        }

        PrimaryOutcome UserRun(IRxRfResponseAligner aligner, double[] datapoints, FrequencyBandList fblist)
        {
            // A level whose key already exists is skipped completely, with no measurement and no
            // progress step. So duplicate levels are measured only once.
            foreach (double datapoint in datapoints)
            {
                if (!Cal_data.ContainsKey(datapoint.ToString("F2")))
                {
                    Cal_data[datapoint.ToString("F2")] = new List<RXAlignCalPoint>();
                    // The output power is applied once per level, before the frequency loop.
                    aligner.Analyzer.Power = datapoint;
                    aligner.Analyzer.Apply();
                    for (int i = 0; i < fblist.Length; ++i)
                    {
                        aligner.SetMeasurementPara(i, fblist[i].BandIndex, fblist[i].Frequency);

                        SetSpecialSetting(Aligner);

                        if (Options.SaveLog)
                        {
                            // Log columns: power, RF band, RF center MHz, shift-IF flag,
                            // shifted-frequency-for-cal flag, cal shift MHz, IF center MHz,
                            // channel 0 offset, gain state, actual RF input level and mixer input
                            // level.
                            aligner.AddLogInfor(
                                string.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10},",
                                aligner.Analyzer.Power,
                                aligner.Analyzer.DownConverter.RfFreqBandIndex,
                                aligner.Analyzer.DownConverter.RfCenterFrequency / 1e6,
                                aligner.Analyzer.UseShiftIF,
                                aligner.Analyzer.UseShiftedFrequencyForCal,
                                aligner.Analyzer.DownConverter.RfCenterFrequencyShiftForCal / 1e6,
                                aligner.Analyzer.Digitizer.IfCenterFrequency / 1e6,
                                aligner.Analyzer.Digitizer.Channels[0].OffsetFrequency,
                                aligner.Analyzer.FEGainState,aligner.Analyzer.ActualRfInputLevel,
                                aligner.Analyzer.DownConverter.MixerInputLevel));
                        }

                        double amp = aligner.ReadDUTPower();

                        amp = ProcessSpecialResult(amp);

                        ResultProcess(datapoint, amp, fblist[i]);
                    }

                    // Cancellation is checked after a whole level has been measured.
                    if (aligner.AligMgrExecutor.CancellationPending)
                    {
                        aligner.UpdateInfo(StatusMessageFilterLevels.Verbose, "Abort requested by user. Exiting");
                        aligner.UpdateStatus(false);
                        break;
                    }
                    aligner.UpdateProgress(ProgressBar.Step);
                }
            }
            return PrimaryOutcome.Complete;
        }
        #endregion
        /// <summary>
        /// Hook called for every frequency before power is read. The base version does nothing.
        /// </summary>
        protected virtual void SetSpecialSetting(IRxRfResponseAligner aligner)
        {

        }

        /// <summary>
        /// Hook that adjusts each reading before it is stored. The base version returns it
        /// unchanged.
        /// </summary>
        protected virtual double ProcessSpecialResult(double amp)
        {
            return amp;
        }
    }

    internal class RxResponseVerifyIFatt : RxResponseTest
    {
        int _setIFATTIndex = -1;
        double _ifGainDifference = -1;
        internal RxResponseVerifyIFatt() : base()
        {
        }

        /// <summary>
        /// Uses the same IF attenuator rule as RxResponseAlignIFatt: index + 8, capped at 16, with
        /// the resulting gain difference added to readings.
        /// </summary>
        protected override void SetSpecialSetting(IRxRfResponseAligner aligner)
        {
            if ((aligner != null) && (aligner.Analyzer != null))
            {
                Boards.DownConverter.DownConverterSubModule DownC = aligner.Analyzer.DownConverter;
                int index = DownC.IFAttenuatorConfigration.QueryIfAttenSetting(DownC.ATT9, (int)(DownC.ATT11));

                if ((index >= 0) && (_setIFATTIndex != index))
                {
                    _setIFATTIndex = index + 8;
                    _setIFATTIndex = (_setIFATTIndex > 16) ? 16 : _setIFATTIndex;
                    DownC.SetIFAtt(_setIFATTIndex);
                    _ifGainDifference = DownC.IfGain(index, _setIFATTIndex);
                }
            }
        }

        protected override double ProcessSpecialResult(double amp)
        {
            return (amp + _ifGainDifference);
        }
    }
}
