namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Source
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Xml.Serialization;

    using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio;
    using Agilent.MimeVia.ModuleDriver.TRxModule.Cal;
    using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;
    using Agilent.MimeVia.ModuleDriver.TRxModule.Receiver;
    using Agilent.ModularInstruments.Core.Settings;
    using Agilent.ModularInstruments.Core.Utility;
    using Agilent.ModularInstruments.Enumerations;

    using Agilent.ModularInstruments.Receiver;
    using System.Threading;
    using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Digitizer;
    using Agilent.MimeVia.ModuleDriver.TRxModule.Source;

    /// <summary>
    /// Serialized through BaseCal.ObjectFormatter. Fields marked NonSerialized come back as
    /// defaults and are rebuilt in Deserialize.
    /// </summary>
    [Serializable()]
    public class SourceExternalLoopbackCal : BaseCal
    {
        #region Private members

        [NonSerialized()]
        private const short m_TABLE_NUMBER_LOOPBACK_OFFSET = 1;

        [NonSerialized()]
        private const string m_TABLE_NAME_LOOPBACK_OFFSET = "SOURCE_EX_LOOPBACK_OFFSET";

        /// <summary>
        /// The 1 dB step between the high and low levels of a pair. PathTransform rejects pairs
        /// whose set levels differ by any other amount.
        /// </summary>
        [NonSerialized()]
        private const double m_POWER_DIFFERENCE_BETWEEN_PATH = 1;

        /// <summary>
        /// The starting receiver range in dBm, and the base of the test power levels in Align.
        /// </summary>
        [NonSerialized()]
        private const double m_POWER_FIXED_RX_RANGE = 5;

        /// <summary>
        /// Not serialized, so it is false after deserialization.
        /// </summary>
        [NonSerialized()]
        private bool m_AlignNow;

        [NonSerialized()]
        private const int m_RX_MEASURE_MAXIMUM_TRIES = 10;

        /// <summary>
        /// The largest loss in dB accepted from one loopback reading.
        /// </summary>
        [NonSerialized()]
        private const double m_RX_MEASURE_MAXIMUM_LIMITATION = 40;

        /// <summary>
        /// How far in dB one reading may stray from the run's average loss.
        /// </summary>
        [NonSerialized()]
        private const double m_RX_MEASURE_MAXIMUM_AVERAGE_DEVIATION = 10;

        /// <summary>
        /// Eight rows (two pairs with four values each) by one column per calibration frequency.
        /// The values are thousandths of a dB.
        /// </summary>
        [NonSerialized()]
        private int[,] m_Source_External_Loopback_Offset;

        /* for experiment alignment */
        [NonSerialized()]
        private List<double> m_Rx_Measure_Attenuation_Collection;

        #endregion

        #region Public Properties

        /// <summary>
        /// CleanData makes Align only empty the data. FixedATT is added to every reading. DataSave
        /// writes a CSV after a run that was not cancelled.
        /// </summary>
        public class SourceExternalLoopbackAlignmentOption : AlignmentOptionsBase
        {
            public SourceExternalLoopbackAlignmentOption()
            {
                this.ExperimentDataSave = false;
                this.ExperimentCleanData = false;
                this.ExperimentFixedATT = 0;
            }

            public Boolean ExperimentDataSave
            {
                get;
                set;
            }

            public Boolean ExperimentCleanData
            {
                get;
                set;
            }

            public double ExperimentFixedATT
            {
                get;
                set;
            }
        }

        /// <summary>
        /// TxToRx Port Path enumerator
        /// </summary>
        public enum TxPortPathHigh2Low
        {
            HighPower = 0,
            Through = 1,
            LowPower = 2
        }

        /// <summary>
        /// struct to illustrate source - receiver path difference
        /// </summary>
        [Serializable]
        public class FrequencyResponse
        {
            public double AmplitudeSet
            {
                get;
                set;
            }

            public double AmplitudeMeasure
            {
                get;
                set;
            }

            /// <summary>
            /// AmplitudeSet is the requested source level and AmplitudeMeasure is the received
            /// level plus external attenuation, both in dBm.
            /// </summary>
            public FrequencyResponse(double setAmplitude, double measureAmplitude)
            {
                this.AmplitudeSet = setAmplitude;
                this.AmplitudeMeasure = measureAmplitude;
            }

            public override String ToString()
            {
                return String.Format("[{0}<=>{1}]", this.AmplitudeSet, this.AmplitudeMeasure);
            }
        }

        /// <summary>
        /// struct to illustrate difference of two different settable frequency response
        /// </summary>
        [Serializable]
        public class PathTransform
        {
            /*
             * Variables
             */
            /// <summary>
            /// Data collection -> [Source external Path number <=> Data]
            ///     key->value : int -> FrequencyResponse
            /// </summary>
            private Dictionary<int, FrequencyResponse> mData = new Dictionary<int, FrequencyResponse>();

            /// <summary>
            /// Source external high power path number
            /// </summary>
            private int mHighPowerPath = Int32.MinValue;

            /// <summary>
            /// Source external Low power path number
            /// </summary>
            private int mLowPowerPath = Int32.MinValue;

            /// <summary>
            /// Power difference at least between these two paths.
            /// </summary>
            private double mPowerDifference;

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="highPwrPathIndicator"></param>
            /// <param name="lowPwrPathIndicator"></param>
            /// <param name="powerDifference"></param>
            public PathTransform(int highPwrPathIndicator, int lowPwrPathIndicator, double powerDifference)
            {
                // Both path numbers must differ, because Dictionary.Add throws on a duplicate key.
                this.mHighPowerPath = highPwrPathIndicator;
                this.mData.Add(highPwrPathIndicator, null);
                this.mLowPowerPath = lowPwrPathIndicator;
                this.mData.Add(lowPwrPathIndicator, null);
                this.mPowerDifference = powerDifference;
            }

            public FrequencyResponse HighPwrPathFrequencyResponse
            {
                get
                {
                    if (this.Validate())
                    {
                        return this.mData[this.mHighPowerPath];
                    }

                    return null;
                }

                set
                {
                    // If the new value breaks the required set difference, the old value is put
                    // back. A rejected assignment is dropped without an error.
                    FrequencyResponse backup = this.mData[this.mHighPowerPath];
                    this.mData[this.mHighPowerPath] = value;
                    if (!this.Validate())
                    {
                        this.mData[this.mHighPowerPath] = backup;
                    }
                }
            }

            public FrequencyResponse LowPwrPathFrequencyResponse
            {
                get
                {
                    if (this.Validate())
                    {
                        return this.mData[this.mLowPowerPath];
                    }

                    return null;
                }

                set
                {
                    FrequencyResponse backup = this.mData[this.mLowPowerPath];
                    this.mData[this.mLowPowerPath] = value;
                    if (!this.Validate())
                    {
                        this.mData[this.mLowPowerPath] = backup;
                    }
                }
            }

            /// <summary>
            /// Call only after both responses are assigned. Returns high minus low measured
            /// amplitude, or Double.MinValue when the pair fails validation.
            /// </summary>
            public double QueryFRMeasureDelta()
            {
                if (this.Validate())
                {
                    return this.mData[this.mHighPowerPath].AmplitudeMeasure - this.mData[this.mLowPowerPath].AmplitudeMeasure;
                }

                return Double.MinValue;
            }

            public double QueryRFSetDelta()
            {
                if (this.Validate())
                {
                    return this.mPowerDifference;
                }

                return 0;
            }

            public override String ToString()
            {
                return String.Format("Path {0}->{1}: Diff AMP {2} with delta {3}", this.mHighPowerPath, this.mLowPowerPath, this.mPowerDifference, this.QueryFRMeasureDelta());
            }

            public void Clear()
            {
                // Removes both path keys. After this the indexers throw KeyNotFoundException, so
                // the instance cannot be reused.
                this.mData.Clear();
            }

            /// <summary>
            /// A pair is checked only once both sides are filled. Until then any single assignment
            /// passes. After that, the set amplitudes must differ by exactly mPowerDifference,
            /// compared as doubles.
            /// </summary>
            private Boolean Validate()
            {
                if (this.mData[this.mHighPowerPath] == null || this.mData[this.mLowPowerPath] == null)
                {
                    return true;
                }

                if (this.mData[this.mHighPowerPath].AmplitudeSet - this.mData[this.mLowPowerPath].AmplitudeSet != this.mPowerDifference)
                {
                    return false;
                }

                return true;
            }
        }

        #endregion

        /// <summary>
        /// extern - high Tx path & extern - low Tx path & high Rx path & low Rx path & Through Path
        /// </summary>
        private const short m_PATH_NUMBER = 8;

        /// <summary>
        /// The outer key is the frequency index, stored as a double. The inner key is the upper
        /// path of each measured pair.
        /// </summary>
        private Dictionary<double, Dictionary<TxPortPathHigh2Low, PathTransform>> m_Tx_External_Loopback_PathDifference;

        /// <summary>
        /// Generate object instance for construction purpose of this instance
        /// </summary>
        public SourceExternalLoopbackCal()
        {
            // CalModels is normally not attached yet, so the array is sized from the hardware
            // frequency constant.
            this.createInitializedObjects(true);
        }

        /// <summary>
        /// Initialize Alignment options of this Cal object instance
        /// </summary>
        protected override void InitializeAlignmentOptions()
        {
            this.AlignOptions = new SourceExternalLoopbackAlignmentOption();
        }

        /// <summary>
        /// Initialize NonSerializedObjects of this Cal object instance
        /// </summary>
        protected override void InitializeNonSerializedObjects()
        {
            // A null data set makes ResetTables rebuild the tables first.
            this.m_dataSet = null;
        }

        /// <summary>
        /// Initialize optional fields of this Cal object instance
        /// </summary>
        protected override void InitializeOptionalFields()
        {
        }

        /// <summary>
        /// Initialize object fields of this Cal object instance like Name, ID, Version, CalExSensitivity, DataSource, TimeStamp, DataSize, Temperature
        /// </summary>
        protected override void InitializeProperties()
        {
            Name = "SourceExternalLoopback";
            ID = (int)CalIDList.SourceExternalLoopbackCalID;
            Version = Convert.ToInt32("1");
            DataSource = global::Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common.CalDataSources.Default;
            TimeStamp = DateTime.Now;
            DataSize = 0;
            Temperature = 0;
        }

        /// <summary>
        /// Query At the given source frequency point, high power path target amplitude with respect to source attenuator, this function would take care low power path amplitude correction.
        /// </summary>
        /// <param name="frequencyIndex">Those frequency should be in the rational domain !</param>
        /// <returns>source attenuator setting in 1000 multiple format.</returns>
        public int QueryHighPwrPathOffset(double frequencyIndex)
        {
            // Returns 0 when nothing has been measured, and also while Align is running, so that
            // data being rebuilt is never read.
            if (this.m_Tx_External_Loopback_PathDifference == null || m_Tx_External_Loopback_PathDifference.Count == 0 || this.m_AlignNow)
            {
                return 0;
            }

            // Extrapolation.
            if (frequencyIndex < 0)
            {
                frequencyIndex = 0;
            }

            // Clamp to the last measured frequency. Count can be lower than the calibration
            // frequency count when Align stopped early.
            if (frequencyIndex >= m_Tx_External_Loopback_PathDifference.Count)
            {
                frequencyIndex = m_Tx_External_Loopback_PathDifference.Count - 1;
            }

            // High power path measure
            double amplitude_h_set, amplitude_h_measure;
            {
                // Linear interpolation between the floor and ceiling keys of the HighPower pair
                // only. It relies on keys 0..Count-1 with no gaps, as Align adds them. Index 2.25
                // with -3.0 at 2 and -3.4 at 3 gives -3.0 + (-0.4 x 0.25) = -3.1.
                FrequencyResponse fr4CloseLow = this.m_Tx_External_Loopback_PathDifference[(int)Math.Floor(frequencyIndex)][TxPortPathHigh2Low.HighPower].HighPwrPathFrequencyResponse;
                FrequencyResponse fr4CloseHigh = this.m_Tx_External_Loopback_PathDifference[(int)Math.Ceiling(frequencyIndex)][TxPortPathHigh2Low.HighPower].HighPwrPathFrequencyResponse;

                // Y = a + (b-a)(x - [x])
                amplitude_h_measure = fr4CloseLow.AmplitudeMeasure + (fr4CloseHigh.AmplitudeMeasure - fr4CloseLow.AmplitudeMeasure) * (frequencyIndex - Math.Floor(frequencyIndex));
                amplitude_h_set = fr4CloseLow.AmplitudeSet + (fr4CloseHigh.AmplitudeSet - fr4CloseLow.AmplitudeSet) * (frequencyIndex - Math.Floor(frequencyIndex));
            }

            // Low power path measure
            double amplitude_l_set, amplitude_l_measure;
            {
                FrequencyResponse fr4CloseLow = this.m_Tx_External_Loopback_PathDifference[(int)Math.Floor(frequencyIndex)][TxPortPathHigh2Low.HighPower].LowPwrPathFrequencyResponse;
                FrequencyResponse fr4CloseHigh = this.m_Tx_External_Loopback_PathDifference[(int)Math.Ceiling(frequencyIndex)][TxPortPathHigh2Low.HighPower].LowPwrPathFrequencyResponse;

                // Y = a + (b-a)(x - [x])
                amplitude_l_measure = fr4CloseLow.AmplitudeMeasure + (fr4CloseHigh.AmplitudeMeasure - fr4CloseLow.AmplitudeMeasure) * (frequencyIndex - Math.Floor(frequencyIndex));
                amplitude_l_set = fr4CloseLow.AmplitudeSet + (fr4CloseHigh.AmplitudeSet - fr4CloseLow.AmplitudeSet) * (frequencyIndex - Math.Floor(frequencyIndex));
            }

            // Returns, in thousandths of a dB, how much more the high power path loses than the
            // through path. For example, set 5/measured -2.0 (loss 7.0) and set 4/measured -3.3
            // (loss 7.3) give -7.0 - (-7.3) = 0.3, which returns 300. Convert.ToInt32 rounds
            // halves to even.
            return Convert.ToInt32(((amplitude_h_measure - amplitude_h_set) - (amplitude_l_measure - amplitude_l_set)) * 1000);
        }

        /// <summary>
        /// serialize SourceExternalLoopbackCal data structure into byte stream
        /// </summary>
        /// <returns>corresponding byte stream form.</returns>
        internal override byte[] Serialize()
        {
            MemoryStream stream = new MemoryStream();

            BaseCal.ObjectFormatter.Serialize(stream, this);

            return stream.ToArray();
        }

        /// <summary>
        /// restore to SourceExternalLoopbackCal data structure from byte stream
        /// </summary>
        /// <param name="data">corresponding byte stream form</param>
        /// <returns>SourceExternalLoopbackCal data structure object instance</returns>
        internal static SourceExternalLoopbackCal Deserialize(byte[] data)
        {
            MemoryStream stream = new MemoryStream(data);

            // The stream must hold a SourceExternalLoopbackCal. Any other type gives null here,
            // and the next call throws.
            SourceExternalLoopbackCal source_ex_loopback_cal = BaseCal.ObjectFormatter.Deserialize(stream) as SourceExternalLoopbackCal;

            source_ex_loopback_cal.OnDeserialized();

            // The offset array is not serialized and comes back null, so it is rebuilt here. The
            // measured map is serialized and kept.
            source_ex_loopback_cal.createInitializedObjects(false);

            return source_ex_loopback_cal;
        }

        /// <summary>
        /// According to user configuration / experimental designing, perform correctio for Tx port -> internal Rx port, thus get ruler of compensation values.
        /// </summary>
        /// <param name="exec">outside wrapper framework instance</param>
        /// <param name="resources">hardware resource container</param>
        /// <param name="options">alignment option with user preference</param>
        /// <param name="eventArgs">wrapper framework needed event arguments</param>
        [AlignmentMethod("Source External Loopback Alignment", (uint)AlignSequenceOrder.SourceExternalLoopback)]
        [System.Reflection.ObfuscationAttribute(Exclude = true)]
        public void Align(AlignMgr exec, object[] resources, AlignmentOptionsBase options, AlignDoneStatusEventArgs eventArgs)
        {
            /* Prepare to establish alignment platform */
            ReceiverModule rx = (ReceiverModule)resources[(int)Adapter4RxTxModule.ReceiverModuleIndex];  // important hardware element - receiver module.
            SourceModule tx = (SourceModule)resources[(int)Adapter4RxTxModule.SourceModuleIndex];  // important hardware element - source module.
            Transceiver trx = rx.TransceiverModule;
            RFIO_SubModule rfio = rx.RFIO;
            SourceExternalLoopbackAlignmentOption sel_options = (SourceExternalLoopbackAlignmentOption)options;
            RfResponseCal resp_cal = (this.CalModels as SourceCal).RfResponseCal;

            // The clean-data option only empties the measured map and returns without touching the
            // hardware. DataSource, TimeStamp and Temperature stay as they were.
            if (sel_options.ExperimentCleanData)
            {
                if (null != this.m_Tx_External_Loopback_PathDifference)
                {
                    this.ClearDataStructure(this.m_Tx_External_Loopback_PathDifference);
                }

                return;
            }

            // Starting high power levels per pair are 5, -15 and -40 dBm. Only the first two are
            // used, one for each pair.
            double[] testPower = { m_POWER_FIXED_RX_RANGE, 
                                     m_POWER_FIXED_RX_RANGE - 20, 
                                     m_POWER_FIXED_RX_RANGE - 45 };


            // initialize Source External path difference container.
            if (null == m_Tx_External_Loopback_PathDifference)
            {
                m_Tx_External_Loopback_PathDifference = new Dictionary<double, Dictionary<TxPortPathHigh2Low, PathTransform>>();
            }
            else
            {
                // The map must be empty before the loop, because keys are added again from 0 and
                // Add would throw on a duplicate.
                this.ClearDataStructure(this.m_Tx_External_Loopback_PathDifference);
            }

            try
            {
                /* start alignment */
                this.m_AlignNow = true;

                /* according to FCTN design, external source paths response difference detection!*/
                trx.Reset();

                // Source external HighPwr path selection.
                tx.PortOut = RFIOPort.PortTx1;
                tx.RFStateOn = true;
                tx.ARBStateOn = false;
                tx.ModulationStateOn = false;

                // Rx external loopback path default selection
                rx.PortIn = RFIOPort.PortRx1;

                // Configure receive path for power acquisition
                rx.PowerAcquisition.ChannelFilter.Bandwidth = 1e6;
                rx.ConfigurePowerAcquisition(1e6, 0.001);

                rx.Digitizer.Channels[0].TriggerSource = TriggerSources.Auto;

                trx.Apply();

                int CAL_FREQ_COUNT = this.QueryFrequencyCount();

                // collection any values we need
                if (null == this.m_Rx_Measure_Attenuation_Collection)
                {
                    // The loss history is restarted every run, so RxPowerMeasure's average check
                    // only sees readings from this run.
                    this.m_Rx_Measure_Attenuation_Collection = new List<double>();
                }
                else
                {
                    this.m_Rx_Measure_Attenuation_Collection.Clear();
                }

                for (int fIndex = 0; fIndex < CAL_FREQ_COUNT; fIndex++)
                {
                    // A -1 in the effect row ends the list of valid frequencies. Cancelling also
                    // stops here and leaves a partial map behind. The timestamp and temperature
                    // are then not updated.
                    if (exec.CancellationPending || resp_cal.m_SRC_FREQUENCY_INDEX[(int)Adapter4FrequencyDomain.FrequencyIndicator4Effect, fIndex] == -1)
                    {
                        break;
                    }

                    ATTDefaultSettings attDefaultSetting = TxDefaultChannel.GetATTDefaultSettings(fIndex);

                    // Source External Tx frequency response map built.
                    this.m_Tx_External_Loopback_PathDifference.Add(fIndex, new Dictionary<TxPortPathHigh2Low, PathTransform>());

                    // Enum length minus one gives two pairs: HighPower->Through and
                    // Through->LowPower. This depends on the enum values staying consecutive from
                    // 0.
                    for (int j = 0; j < Enum.GetNames(typeof(TxPortPathHigh2Low)).Length - 1; j++)
                    {
                        PathTransform pathDifference = new PathTransform(j, j + 1, m_POWER_DIFFERENCE_BETWEEN_PATH);
                        Double highPwr = Double.MinValue;
                        Double lowPwr = Double.MinValue;
                        TxPortPathHigh2Low dest1, dest2;

                        // Step the high level down 1 dB at a time from testPower[j] until
                        // QueryHDPortPath puts highPwr on path j and highPwr - 1 on path j + 1, so
                        // the pair straddles the switch point between the two paths. For j = 0 the
                        // first try is 5/4 dBm, then 4/3, 3/2 and so on. Levels go in as
                        // thousandths of a dB.
                        do
                        {
                            if (highPwr == Double.MinValue)
                            {
                                highPwr = testPower[j];
                            }
                            else
                            {
                                highPwr -= 1;
                            }

                            lowPwr = highPwr - m_POWER_DIFFERENCE_BETWEEN_PATH;

                            dest1 = ConvertFromRFIOSrcPath(resp_cal.QueryHDPortPath(fIndex, highPwr * 1000, RFIOPort.PortTx1));
                            dest2 = ConvertFromRFIOSrcPath(resp_cal.QueryHDPortPath(fIndex, lowPwr * 1000, RFIOPort.PortTx1));
                        }
                        while (dest1 != (TxPortPathHigh2Low)j || dest2 != (TxPortPathHigh2Low)(j + 1));
                        {
                            // Separately record data.
                            pathDifference.HighPwrPathFrequencyResponse = new FrequencyResponse(highPwr,
                                this.RxPowerMeasure(trx, highPwr, attDefaultSetting, sel_options.ExperimentFixedATT));

                            pathDifference.LowPwrPathFrequencyResponse = new FrequencyResponse(lowPwr,
                                this.RxPowerMeasure(trx, lowPwr, attDefaultSetting, sel_options.ExperimentFixedATT));

                            // Finally, use path to differentiate
                            this.m_Tx_External_Loopback_PathDifference[fIndex].Add((TxPortPathHigh2Low)j, pathDifference);
                        }
                    }

                    exec.UpdateDataTab(this, StatusMessageFilterLevels.DataAndResults, new string[] { String.Format("Loop to frequency: {0}", attDefaultSetting.Frequency) });

                    exec.ReportProgress((int)(((double)(fIndex + 1) / CAL_FREQ_COUNT) * 100));
                }

                // store final result.
                if (!exec.CancellationPending)
                {
                    if (sel_options.ExperimentDataSave)
                    {
                        this.ExperimentDataSave2CSV(exec, trx, tx, rx, this.m_Tx_External_Loopback_PathDifference);
                    }

                    // Marks the data as measured. Reached only when the run was not cancelled.
                    DataSource = CalDataSources.Align;
                    TimeStamp = DateTime.Now;
                    Temperature = tx.Temperature;
                }
            }
            catch (Exception e)
            {
                eventArgs.Status = AlignDoneStatusEnum.Error;
                exec.UpdateDataTab(this, StatusMessageFilterLevels.Off, new string[] { String.Format("Alignment error! error message is {0}", e.Message) });
                // Emptying the map makes QueryHighPwrPathOffset return 0 rather than use a partial
                // set.
                this.ClearDataStructure(this.m_Tx_External_Loopback_PathDifference);
            }
            finally
            {
                // Runs on success, error and cancel alike, so the offset query is never left
                // disabled.
                this.m_AlignNow = false;
                exec.ReportProgress(100);
            }
        }

        /// <summary>
        /// Perform datatable checking, guarantee that Source External Loopback would generate target data set, fill this instance used data structure to the table.
        /// </summary>
        protected override void GenerateTables()
        {
            base.GenerateTables();

            this.m_dataSet.Tables.Clear();
            if (this.m_Tx_External_Loopback_PathDifference != null)
            {
                // pathType / 4 picks the pair, so each pair owns four consecutive rows in this
                // order: high set, high measured, low set, low measured.
                for (int pathType = (int)Adapter4CalSequence.Path4Effect; pathType < (int)Adapter4CalSequence.PathNumber; pathType += 4)
                {
                    TxPortPathHigh2Low nominatePath = (TxPortPathHigh2Low)(pathType / 4);

                    for (int index = 0; index < this.m_Tx_External_Loopback_PathDifference.Count; index++)
                    {
                        if (this.m_Tx_External_Loopback_PathDifference[index][nominatePath] == null)
                        {
                            this.m_Source_External_Loopback_Offset[pathType + 0, index] = 0;
                            this.m_Source_External_Loopback_Offset[pathType + 1, index] = 0;
                            this.m_Source_External_Loopback_Offset[pathType + 2, index] = 0;
                            this.m_Source_External_Loopback_Offset[pathType + 3, index] = 0;
                        }
                        else
                        {
                            // Stored in thousandths of a dB and truncated toward zero, so -3.1239
                            // becomes -3123.
                            this.m_Source_External_Loopback_Offset[pathType + 0, index] = (int)(this.m_Tx_External_Loopback_PathDifference[index][nominatePath].HighPwrPathFrequencyResponse.AmplitudeSet * 1000);
                            this.m_Source_External_Loopback_Offset[pathType + 1, index] = (int)(this.m_Tx_External_Loopback_PathDifference[index][nominatePath].HighPwrPathFrequencyResponse.AmplitudeMeasure * 1000);
                            this.m_Source_External_Loopback_Offset[pathType + 2, index] = (int)(this.m_Tx_External_Loopback_PathDifference[index][nominatePath].LowPwrPathFrequencyResponse.AmplitudeSet * 1000);
                            this.m_Source_External_Loopback_Offset[pathType + 3, index] = (int)(this.m_Tx_External_Loopback_PathDifference[index][nominatePath].LowPwrPathFrequencyResponse.AmplitudeMeasure * 1000);
                        }
                    }
                }
            }
            else
            {
                // With no measured map, the table is rebuilt as all zeros at the current frequency
                // count.
                this.m_Source_External_Loopback_Offset = new int[Convert.ToInt32(m_PATH_NUMBER), this.QueryFrequencyCount()];
            }

            /* call extended function here */
            List<TableColumn> tableColumnSet = new List<TableColumn>();
            for (int index = 0; index < this.QueryFrequencyCount(); index++)
            {
                tableColumnSet.Add(new TableColumn { name = String.Format("FREQ{0}", index), type = typeof(double) });
            }

            BaseCalUtil.GenerateTable<int>(this, this.m_dataSet, m_TABLE_NAME_LOOPBACK_OFFSET, tableColumnSet, this.m_Source_External_Loopback_Offset);
        }

        /// <summary>
        /// impelment Cal object based ResetTable
        /// </summary>
        /// <param name="tableNumber">target table's identity number</param>
        /// <returns>boolean state as to execution result of this function</returns>
        protected override bool ResetTable(int tableNumber)
        {
            return this.ResetTables();
        }

        /// <summary>
        /// impelment Cal object based ResetTables
        /// </summary>
        /// <returns>boolean state as to execution result of this function</returns>
        protected override bool ResetTables()
        {
            bool result = false;
            int tableNumber = 0;

            if (null == this.m_dataSet)
            {
                this.GenerateTables();
            }

            // The array is zeroed first, then every table is reset from it.
            BaseCalUtil.ResetArray<int>(this, this.m_Source_External_Loopback_Offset, 0);

            Type typeT;
            foreach (object tablePtr in this.m_dataSet.Tables)
            {
                tableNumber = (int)((DataTable)tablePtr).ExtendedProperties["TableNumber"];
                this.TransTableNumber2ArrayInfo(out typeT, tableNumber);

                if (typeT == typeof(Int16))
                {
                    result = BaseCalUtil.ResetTableGenerics<Int16>(this, this.m_dataSet, tableNumber, this.TransTableNumber2Array);
                }
                else if (typeT == typeof(Int32))
                {
                    result = BaseCalUtil.ResetTableGenerics<Int32>(this, this.m_dataSet, tableNumber, this.TransTableNumber2Array);
                }

                // Stops at the first table that fails. Returns false when there are no tables at
                // all.
                if (!result)
                {
                    break;
                }
            }

            return result;
        }
        
        /// <summary>
        /// impelment Cal object based UpdateSingleValueFromTables
        /// </summary>
        /// <param name="tableNumber">target table's identity number</param>
        /// <param name="rowNumber">row number</param>
        /// <param name="columnNumber">column number</param>
        /// <param name="value">update value</param>
        /// <returns>boolean state as to execution result of this function</returns>
        protected override bool UpdateSingleValueFromTables(int tableNumber, int rowNumber, int columnNumber, double value)
        {
            bool result = false;

            foreach (DataTable dataTable in this.m_dataSet.Tables)
            {
                if (tableNumber == (int)dataTable.ExtendedProperties["TableNumber"])
                {
                    Type arrayType;

                    this.TransTableNumber2ArrayInfo(out arrayType, tableNumber);

                    if (arrayType == typeof(Int32))
                    {
                        // Only Int32 tables are updated. Returns false when no table carries this
                        // number.
                        result = BaseCalUtil.UpdateSingleValueFromTablesGenerics<Int32>(this, tableNumber, rowNumber, columnNumber, value, this.TransTableNumber2Array);
                    }

                    if (result)
                    {
                        break;
                    }
                }
            }

            return result;
        }
        
        /// <summary>
        /// impelment Cal object based UpdateSingleRowFromTables
        /// </summary>
        /// <param name="tableNumber">target table's identity number</param>
        /// <param name="rowNumber">update row number</param>
        /// <param name="values">exact row update vlaues</param>
        /// <returns>boolean state as to execution result of this function</returns>
        protected override bool UpdateSingleRowFromTables(int tableNumber, int rowNumber, object[] values)
        {
            bool result = false;

            foreach (DataTable dataTable in this.m_dataSet.Tables)
            {
                if (tableNumber == (int)dataTable.ExtendedProperties["TableNumber"])
                {
                    Type arrayType;

                    this.TransTableNumber2ArrayInfo(out arrayType, tableNumber);

                    if (arrayType == typeof(Int32))
                    {
                        result = BaseCalUtil.UpdateSingleRowFromTablesGenerics<Int32>(this, tableNumber, rowNumber, values, this.TransTableNumber2Array);
                    }

                    if (result)
                    {
                        break;
                    }
                }
            }

            return result;
        }
        
        /// <summary>
        /// impelment Cal object based UpdateSingleColumnFromTables
        /// </summary>
        /// <param name="tableNumber">target table's identity number</param>
        /// <param name="columnNumber">update column number</param>
        /// <param name="values">exact column update vlaues</param>
        /// <returns>boolean state as to execution result of this function</returns>
        protected override bool UpdateSingleColumnFromTables(int tableNumber, int columnNumber, double[] values)
        {
            bool result = false;

            foreach (DataTable dataTable in this.m_dataSet.Tables)
            {
                if (tableNumber == (int)dataTable.ExtendedProperties["TableNumber"])
                {
                    Type arrayType;

                    this.TransTableNumber2ArrayInfo(out arrayType, tableNumber);

                    if (arrayType == typeof(Int32))
                    {
                        result = BaseCalUtil.UpdateSingleColumnFromTablesGenerics<Int32>(this, tableNumber, columnNumber, values, this.TransTableNumber2Array);
                    }

                    if (result)
                    {
                        break;
                    }
                }
            }

            return result;
        }
        
        /// <summary>
        /// Clear external Tx - External Rx Path difference Data structure
        /// </summary>
        /// <param name="mData">data container</param>
        private void ClearDataStructure(Dictionary<Double, Dictionary<TxPortPathHigh2Low, PathTransform>> mData)
        {
            // Clears the pairs, then each per-frequency map, then the outer map. Old PathTransform
            // references become unusable.
            foreach (Dictionary<TxPortPathHigh2Low, PathTransform> pathRow in mData.Values)
            {
                foreach (PathTransform path in pathRow.Values)
                {
                    path.Clear();
                }

                pathRow.Clear();
            }

            mData.Clear();
        }

        /// <summary>
        /// create several may be initialized objects for this instance constructure stage.
        /// </summary>
        /// <param name="includeSerialized">boolean flag indicate if includes serialized objects</param>
        private void createInitializedObjects(bool includeSerialized)
        {
            // The constructor always reallocates. After deserialization the array is allocated
            // only when it is absent.
            if (includeSerialized || null == this.m_Source_External_Loopback_Offset)
            {
                this.m_Source_External_Loopback_Offset = new int[Convert.ToInt32(m_PATH_NUMBER), QueryFrequencyCount()];
            }
        }

        /// <summary>
        /// Query Frequency count
        /// </summary>
        /// <returns>integer that means frequency count instance</returns>
        private int QueryFrequencyCount()
        {
            // Without CalModels attached, as during construction, the hardware constant sets the
            // column count.
            if (null == this.CalModels)
            {
                return HardwareConstants.FrequencyCount4Calibration;
            }
            else
            {
                return (this.CalModels as SourceCal).RfResponseCal.QueryFrequencyCount();
            }
        }

        /// <summary>
        /// real trans logical table number to internal representing format
        /// </summary>
        /// <param name="tableNumber">CAL framework level representing table identity number</param>
        private void TransTableNumber2ArrayInfo(out Type T, int tableNumber)
        {
            // Every table number resolves to Int32.
            T = typeof(Int32);

            #region validation 
            switch (tableNumber)
            {
                case m_TABLE_NUMBER_LOOPBACK_OFFSET:
                    {
                        T = typeof(Int32);
                    }
                    break;
            }
            #endregion
        }

        /// <summary>
        /// real trans logical table number to internal representing format
        /// </summary>
        /// <param name="tableNumber">CAL framework level representing table identity number</param>
        /// <param name="array2Dim">the first output parameter as two dimension representation</param>
        /// <param name="array1Dim">the second output parameter as one dimension representation</param>
        private void TransTableNumber2Array<T>(out T[,] array2Dim, out T[] array1Dim, int tableNumber)
        {
            array2Dim = null;
            array1Dim = null;

            #region validation
            switch (tableNumber)
            {
                case m_TABLE_NUMBER_LOOPBACK_OFFSET:
                    {
                        // T must be int. The same array instance is handed back, so generic
                        // updates write straight into m_Source_External_Loopback_Offset. Other
                        // table numbers leave both outputs null.
                        array2Dim = (T[,])Convert.ChangeType(this.m_Source_External_Loopback_Offset, typeof(T[,]));
                    }
                    break;
            }
            #endregion
        }

        /// <summary>
        /// experimental for flex path differentiation - data saving.
        /// </summary>
        /// <param name="alignManager">data logging socket</param>
        /// <param name="trxModule">transceiver module</param>
        /// <param name="txModule">transmitter module</param>
        /// <param name="rxModule">receriver module</param>
        /// <param name="frs4HighPwr">data collection container for high power level path</param>
        /// <param name="frs4LowPwr">data collection container for low power level path</param>
        /// <param name="frs4Through">data collection container for through level path</param>
        private void ExperimentDataSave2CSV(AlignMgr alignManager, Transceiver trxModule, SourceModule txModule, ReceiverModule rxModule, List<double> frs4HighPwr, List<double> frs4LowPwr, List<double> frs4Through)
        {
            List<double> frequencyList = TxDefaultChannel.GetATTDefaultFrequencyList();           
            GetFileNameWithLocalPath gflwlp = new GetFileNameWithLocalPath();

            gflwlp.DirectoryCreator = new AlignmentDataSaverDirectoryCreator(trxModule, true, "SourceExternalLoopback", "IR", true, rxModule.Temperature);
            gflwlp.SufixName = "csv";

            using (TextWriter tw = new StreamWriter(gflwlp.FileName("SourceExternalLoopbackData")))
            {
                // Columns are written low, through, high. Each list must be at least as long as
                // the default frequency list.
                tw.WriteLine("Index,Frequency,-30.0,-15.0,5.0");   // title of csv file

                int index = 0;
                for (int i = 0; i < frequencyList.Count; i++)
                {
                    tw.WriteLine(String.Format("{0},{1},{2},{3},{4}", index, frequencyList[i], frs4LowPwr[i], frs4Through[i], frs4HighPwr[i]));
                    index++;
                }
            }

            alignManager.UpdateDataTab(this, StatusMessageFilterLevels.DataAndResults, new string[] { "SourceExternalLoopback data saving done!" });
        }

        /// <summary>
        /// experimental for flex path differentiation - data saving. - adapt to new adaption data structure named PathTransform
        /// </summary>
        /// <param name="alignManager">data logging socket</param>
        /// <param name="trxModule">transceiver module</param>
        /// <param name="txModule">transmitter module</param>
        /// <param name="rxModule">receriver module</param>
        /// <param name="frsData">collection part</param>
        private void ExperimentDataSave2CSV(AlignMgr alignManager, Transceiver trxModule, SourceModule txModule, ReceiverModule rxModule, Dictionary<RFIOSrcPath, List<FrequencyResponse>> frsData)
        {
            int frequencyCount4Cal = QueryFrequencyCount();
            GetFileNameWithLocalPath gflwlp = new GetFileNameWithLocalPath();

            gflwlp.DirectoryCreator = new AlignmentDataSaverDirectoryCreator(trxModule, true, "SourceExternalLoopback", "IR", true, rxModule.Temperature);
            gflwlp.SufixName = "csv";

            using (TextWriter tw = new StreamWriter(gflwlp.FileName("SourceExternalLoopbackData")))
            {
                tw.WriteLine("Index,Frequency,HighPwr,Through,LowPwr");   // title of csv file

                int index = 0;
                // The row count follows the HighPwr list. Through and LowPwr must exist with at
                // least as many entries.
                for (int i = 0; i < frsData[RFIOSrcPath.HighPwr].Count; i++)
                {
                    tw.WriteLine(String.Format("{0},{1},{2},{3},{4}", index
                            , (this.CalModels as SourceCal).RfResponseCal.m_SRC_FREQUENCY_INDEX[(int)Adapter4CalSequence.Frequency2Effect, i] * 1000
                            , frsData[RFIOSrcPath.HighPwr][i].AmplitudeMeasure
                            , frsData[RFIOSrcPath.Through][i].AmplitudeMeasure
                            , frsData[RFIOSrcPath.LowPwr][i].AmplitudeMeasure
                        )
                    );
                    index++;
                }
            }

            alignManager.UpdateDataTab(this, StatusMessageFilterLevels.DataAndResults, new string[] { "SourceExternalLoopback data saving done!" });
        }

        /// <summary>
        /// experimental for flex path differentiation - save data to CSV file
        /// </summary>
        /// <param name="alignManager">data logging socket</param>
        /// <param name="trxModule">transceiver module</param>
        /// <param name="txModule">transmitter module</param>
        /// <param name="rxModule">receriver module</param>
        /// <param name="frsData">preloaded data collection</param>
        private void ExperimentDataSave2CSV(AlignMgr alignManager, Transceiver trxModule, SourceModule txModule, ReceiverModule rxModule, Dictionary<double, Dictionary<TxPortPathHigh2Low, PathTransform>> frsData)
        {
            int frequencyCount4Cal = QueryFrequencyCount();
            GetFileNameWithLocalPath gflwlp = new GetFileNameWithLocalPath();

            gflwlp.DirectoryCreator = new AlignmentDataSaverDirectoryCreator(trxModule, true, "SourceExternalLoopback", "IR", true, rxModule.Temperature);
            gflwlp.SufixName = "csv";

            using (TextWriter tw = new StreamWriter(gflwlp.FileName("SourceExternalLoopbackData")))
            {
                tw.WriteLine("Index,Frequency,HighPwr->Through,,,,Through->LowPwr,,,,");   // title of csv file
                tw.WriteLine(",,HighPwr Set,Through Set,HighPwr Meas,Through Meas,Through Set,LowPwr Set,Throug Meas, LowPwr Meas,");   // title of csv file
                int index = 0;
                // Keys are looked up as 0..Count-1, matching how Align fills the map. Each pair
                // writes its two set values followed by its two measured values.
                for (int i = 0; i < frsData.Count; i++)
                {
                    tw.WriteLine(String.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8},{9}", index
                        , (this.CalModels as SourceCal).RfResponseCal.m_SRC_FREQUENCY_INDEX[(int)Adapter4CalSequence.Frequency2Effect, i] * 1000
                        , frsData[index][TxPortPathHigh2Low.HighPower].HighPwrPathFrequencyResponse.AmplitudeSet
                        , frsData[index][TxPortPathHigh2Low.HighPower].LowPwrPathFrequencyResponse.AmplitudeSet
                        , frsData[index][TxPortPathHigh2Low.HighPower].HighPwrPathFrequencyResponse.AmplitudeMeasure
                        , frsData[index][TxPortPathHigh2Low.HighPower].LowPwrPathFrequencyResponse.AmplitudeMeasure
                        , frsData[index][TxPortPathHigh2Low.Through].HighPwrPathFrequencyResponse.AmplitudeSet
                        , frsData[index][TxPortPathHigh2Low.Through].LowPwrPathFrequencyResponse.AmplitudeSet
                        , frsData[index][TxPortPathHigh2Low.Through].HighPwrPathFrequencyResponse.AmplitudeMeasure
                        , frsData[index][TxPortPathHigh2Low.Through].LowPwrPathFrequencyResponse.AmplitudeMeasure
                        )
                    );

                    index++;
                }
            }

            alignManager.UpdateDataTab(this, StatusMessageFilterLevels.DataAndResults, new string[] { "SourceExternalLoopback data saving done!" });
        }

        /// <summary>
        /// Private function to convert RFIO source path to Tx <=> Rx path adaption
        /// </summary>
        /// <param name="inputPath">RFIO source path number</param>
        /// <returns>Tx <=> Rx path adpation path enumerator</returns>
        private TxPortPathHigh2Low ConvertFromRFIOSrcPath(RFIOSrcPath inputPath)
        {
            // Any source path other than HighPwr or Through maps to LowPower.
            TxPortPathHigh2Low result = TxPortPathHigh2Low.LowPower;

            switch (inputPath)
            {
                case RFIOSrcPath.HighPwr:
                    {
                        result = TxPortPathHigh2Low.HighPower;
                    }
                    break;
                case RFIOSrcPath.Through:
                    {
                        result = TxPortPathHigh2Low.Through;
                    }
                    break;
                case RFIOSrcPath.LowPwr:
                default:
                    {
                        result = TxPortPathHigh2Low.LowPower;
                    }
                    break;
            }

            return result;
        }

        /// <summary>
        /// RxPower measure
        /// </summary>
        /// <param name="trxModule">TRx Module object instance</param>
        /// <param name="txPower">Source power value</param>
        /// <param name="defaultSetting">default ATT source power settings</param>
        /// <param name="externalATT">external attenuators</param>
        /// <returns>measured power including the external attenuation</returns>
        private double RxPowerMeasure(Transceiver trxModule, double txPower, ATTDefaultSettings defaultSetting, double externalATT = 0.0)
        {
            SourceModule txModule = (SourceModule)trxModule.SourceModule;
            ReceiverModule rxModule = (ReceiverModule)trxModule.ReceiverModule;

            // Band locks are applied before frequency and power are set.
            txModule.LockBand = defaultSetting.HardwareBand;
            txModule.LockSoftwareBand = defaultSetting.SoftwareBand;
            ((SettingsBase)txModule).Apply(true);

            txModule.Frequency = defaultSetting.Frequency * 1e6;
            txModule.PowerLevel = txPower;

            // RxModule fix 5dbm input power / external ATT = powerAbsolute,
            rxModule.Frequency = defaultSetting.Frequency * 1e6;
            // Every measurement starts at a fixed 5 dBm receiver range, and the retry loop below
            // raises it from there.
            rxModule.Power = m_POWER_FIXED_RX_RANGE;
            trxModule.Apply();
            // Gives the hardware 10 ms to settle before the first capture.
            Thread.Sleep(10);

            int measuredCount = 0;
            double power = Double.MinValue;
            bool overFlowState = false;

            rxModule.ArmAndWait();
            rxModule.GetPower(0, PowerUnits.dBm, ref power, ref overFlowState);

            // On overflow, raise the receiver range 1 dB and measure again, at most 10 times. This
            // lets the range climb from 5 to 15 dBm.
            for (;overFlowState && measuredCount < m_RX_MEASURE_MAXIMUM_TRIES; measuredCount++)
            {
                rxModule.Power += 1;
                trxModule.Apply();
                overFlowState = false;

                rxModule.ArmAndWait();
                rxModule.GetPower(0, PowerUnits.dBm, ref power, ref overFlowState);
            }

            // Deviation is the loss of the loop. For example, txPower -15 and a reading of -22.4
            // with no external ATT gives 7.4.
            double calPowerDeviation = Math.Abs((power + externalATT) - txPower);
            // add check mechanism to check data slice is broken or not.
            if (overFlowState && measuredCount == m_RX_MEASURE_MAXIMUM_TRIES ||
                calPowerDeviation > m_RX_MEASURE_MAXIMUM_LIMITATION ||
                Math.Abs(calPowerDeviation - (this.m_Rx_Measure_Attenuation_Collection.Count > 0 ? this.m_Rx_Measure_Attenuation_Collection.Average() : calPowerDeviation)) > m_RX_MEASURE_MAXIMUM_AVERAGE_DEVIATION)
            {
                // Align's catch turns this into an Error status and clears all collected data.
                throw new Agilent.ModularInstruments.Core.Utility.InternalApplicationException(String.Format("Please check Tx / Rx / Cable setting, can't get correct measurement result!"));
            }
            else
            {
                // Only accepted losses join the history, so a rejected reading does not shift the
                // mean.
                this.m_Rx_Measure_Attenuation_Collection.Add(calPowerDeviation);
            }

            // Returns the reading with the external attenuation added back in.
            return (power + externalATT);
        }
    }
}
