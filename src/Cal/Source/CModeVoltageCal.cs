namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Source
{
    using System;
    using System.Reflection;
    using System.Data;
    using System.Runtime.Serialization;
    using System.IO;
    using ModularInstruments;
    using ModularInstruments.Core;
    using Common;
    using Cal.Common;
    using Boards;
    using Agilent.MimeVia.ModuleDriver.TRxModule.Source;


    [Serializable]
    public class CModeVoltageCal : BaseCal
    {
        private const int regBits = 16;
        private const int indexI = 0;
        private const int indexQ = 1;

        /// <summary>
        /// Per-modulator power-on DAC codes; QueryCommonModeDac returns one of these when no
        /// aligned or loaded value is in effect.
        /// </summary>
        private const int defaultSetting_Hitite = 0x78B6;
        private const int defaultSetting_ADI = 0x788F;

        /// <summary>
        /// Default alignment targets in volts, chosen by modulator type unless the options ask for
        /// NonDefaultVoltage.
        /// </summary>
        private const double targetVoltage_Hitite = 0.46;
        private const double targetVoltage_ADI = 0.50;

        private const short m_IQ_COMMON_MODE_DAC_NUMBER = 2;
        private int[] m_IQ_COMMON_MODE_DAC = new int[m_IQ_COMMON_MODE_DAC_NUMBER];

        /// <summary>
        /// Constructor.
        /// </summary>
        internal CModeVoltageCal()
            : base()
        {
            // Fills with the ADI default even for Hitite modules; the query maps that value to the
            // Hitite default while the data are still default.
            for (int i = 0; i < m_IQ_COMMON_MODE_DAC_NUMBER; i++)
            {
                m_IQ_COMMON_MODE_DAC[i] = defaultSetting_ADI;
            }
        }

        protected override void InitializeProperties()
        {
            Name = "CModeVoltageCal";
            ID = 2;
            Version = 1;
            DataSource = CalDataSources.Default;
            TimeStamp = DateTime.Now;
            DataSize = 0;
            Temperature = 0.0;
        }

        protected override void InitializeAlignmentOptions()
        {
            AlignOptions = new CModeVoltageAlignmentOptions();
        }

        /// <summary>
        /// The following objects should not be serialized.
        /// Their values must be initialized in case the object is null.
        /// For example, deserialize from an older version cal data file.
        /// </summary>
        protected override void InitializeNonSerializedObjects()
        {
            m_dataSet = null;
        }

        /// <summary>
        /// Some object were added in the newer version and should be initialized in case they are null.
        /// For example, deserialize from an older version cal data file.
        /// </summary>
        protected override void InitializeOptionalFields()
        {
        }

        // [Serialization methods]
        internal override Byte[] Serialize()
        {
            MemoryStream stream = new MemoryStream();
            ObjectFormatter.Serialize(stream, this);
            byte[] data = stream.ToArray();
            return data;
        }

        // [Deserialization methods]
        internal static CModeVoltageCal Deserialize(byte[] data)
        {
            MemoryStream stream = new MemoryStream(data);
            // If the bytes hold another type, the cast yields null and the OnDeserialized call
            // throws a NullReferenceException.
            CModeVoltageCal obj = BaseCal.ObjectFormatter.Deserialize(stream) as CModeVoltageCal;
            obj.OnDeserialized();
            return obj;
        }
        protected override bool ResetTables()
        {
            base.GenerateTables();

            // Leaves the data set holding only the table built below.
            m_dataSet.Tables.Clear();

            DataTable tableMain = m_dataSet.Tables.Add("IQCommonModeVoltageDACSetting");
            // UpdateSingleValueFromTables matches this TableNumber value, and the row and column
            // updates require table number 1.
            tableMain.ExtendedProperties.Add("TableNumber", 1);
            tableMain.Columns.Add("DACSetting", typeof(Int32));

            // Unlike GenerateTables, this also overwrites both stored codes with the ADI default
            // before copying them into rows, so a reset discards aligned values.
            for (int i = 0; i < m_IQ_COMMON_MODE_DAC_NUMBER; i++)
            {
                m_IQ_COMMON_MODE_DAC[i] = defaultSetting_ADI;
                tableMain.Rows.Add(m_IQ_COMMON_MODE_DAC[i]);
            }

            return true;
        }

        /// <summary>
        /// Only table number 0 is accepted here, and it resets both codes through ResetTables; any
        /// other number returns false and changes nothing.
        /// </summary>
        protected override bool ResetTable(int tableNumber)
        {
            if (tableNumber == 0)
            {
                //Table "IQCommonModeVoltageDACSetting"
                return ResetTables();
            }

            return false;
        }

        protected override void GenerateTables()
        {
            base.GenerateTables();

            m_dataSet.Tables.Clear();

            DataTable tableMain = m_dataSet.Tables.Add("IQCommonModeVoltageDACSetting");
            tableMain.ExtendedProperties.Add("TableNumber", 1);
            tableMain.Columns.Add("DACSetting", typeof(Int32));

            for (int i = 0; i < m_IQ_COMMON_MODE_DAC_NUMBER; i++)
            {
                tableMain.Rows.Add(m_IQ_COMMON_MODE_DAC[i]);
            }
        }

        /// <summary>
        /// Scans every table for a matching TableNumber, then accepts only column 0 and rows below
        /// 2; the int cast truncates the double, so 30902.7 stores 30902. Returns false when
        /// nothing matched.
        /// </summary>
        protected override bool UpdateSingleValueFromTables(int tableNumber, int rowNumber, int ColumnNumber, double value)
        {
            bool valueUpdated = false;

            foreach (DataTable table in m_dataSet.Tables)
            {
                if (tableNumber == (int)table.ExtendedProperties["TableNumber"])
                {
                    if ((ColumnNumber == 0) && (rowNumber < m_IQ_COMMON_MODE_DAC_NUMBER))
                    {
                        m_IQ_COMMON_MODE_DAC[rowNumber] = (int)value;

                        valueUpdated = true;
                    }
                }
            }

            return valueUpdated;
        }

        protected override bool UpdateSingleRowFromTables(int tableNumber, int rowNumber, object[] values)
        {
            bool valueUpdated = false;
            // Requires table 1 and exactly one value in the row; values[0] must be a boxed int,
            // since unboxing any other numeric type throws InvalidCastException.
            if ((tableNumber == 1) && (values.Length == 1))
            {
                if (rowNumber < m_IQ_COMMON_MODE_DAC_NUMBER)
                {
                    m_IQ_COMMON_MODE_DAC[rowNumber] = (int)values[0];
                    valueUpdated = true;
                }
            }

            return valueUpdated;
        }

        protected override bool UpdateSingleColumnFromTables(int tableNumber, int ColumnNumber, double[] values)
        {
            bool valueUpdated = false;

            // Replaces both codes at once, only when given exactly two values for column 0 of
            // table 1; each double is truncated toward zero.
            if ((tableNumber == 1) && (ColumnNumber == 0) && (values.Length == 2))
            {
                m_IQ_COMMON_MODE_DAC[0] = (int)values[0];
                m_IQ_COMMON_MODE_DAC[1] = (int)values[1];
                valueUpdated = true;
            }

            return valueUpdated;
        }

        internal int QueryICommonModeDac(SourceModule.eModulatorType modulatorType)
        {
            return QueryCommonModeDac(modulatorType, 0);
        }

        internal int QueryQCommonModeDac(SourceModule.eModulatorType modulatorType)
        {
            return QueryCommonModeDac(modulatorType, 1);
        }

        private int QueryCommonModeDac(SourceModule.eModulatorType modulatorType, int index)
        {
            int dacValue;
            // Starts from the modulator's default code; an unknown modulator type throws before
            // the stored array is consulted.
            switch (modulatorType)
            {
                case SourceModule.eModulatorType.Hitite:
                    dacValue = defaultSetting_Hitite;
                    break;
                case SourceModule.eModulatorType.ADI:
                    dacValue = defaultSetting_ADI;
                    break;
                default:
                    throw new Exception("Wrong modulator type ");
            }

            // The stored code is used unless the array is null or the data are the untouched
            // default (DataSource Default with the ADI code in this slot). Example: a Hitite
            // module whose slot still holds 0x788F under Default gets 0x78B6; once alignment sets
            // DataSource to Align, the stored code is returned even if it equals 0x788F.
            if (m_IQ_COMMON_MODE_DAC != null &&
                !(DataSource == CalDataSources.Default && m_IQ_COMMON_MODE_DAC[index] == defaultSetting_ADI))
            {
                dacValue = m_IQ_COMMON_MODE_DAC[index];
                //Safty check!
                if (dacValue < 0)
                {
                    // Clamps into the 16-bit range, so -50 becomes 0 and 0x10064 becomes 0xFFFF.
                    dacValue = 0;
                }
                else if (dacValue > 0xFFFF)
                {
                    dacValue = 0xFFFF;
                }
            }
            return dacValue;
        }

        [Obfuscation(Exclude = true, ApplyToMembers = true)]
        public class CModeVoltageAlignmentOptions : AlignmentOptionsBase
        {
            /// <summary>
            /// Defaults: a 0.5 V alternate target, a 0.01 V acceptance window, up to 200 tries per
            /// channel and 100 codes per step.
            /// </summary>
            public CModeVoltageAlignmentOptions()
            {
                NonDefaultVoltage = 0.5;
                VoltagePrecision = 0.01;
                MaxTryTimes = 200;
                DACSettingStep = 100;
            }

            /// <summary>
            /// When true, each loop reads the dedicated common-mode node; otherwise it averages the
            /// P and N node readings.
            /// </summary>
            public bool ReadFromCMABus { get; set; }
            public bool UseNonDefaultVoltage { get; set; }
            public double NonDefaultVoltage { get; set; }
            public double VoltagePrecision { get; set; }
            public double MaxTryTimes { get; set; }
            public double DACSettingStep { get; set; }
        }

        /// <summary>
        /// Perform the alignment for the IQ common mode voltage.
        /// This function is called during runtime alignment process after the CalFactory
        /// creates the module's calibration objects.
        /// </summary>
        /// <param name="exec">alignment manager</param>
        /// <param name="resources">resources allocated for this module, for example, test modules</param>
        /// <param name="options">align options created when module is created from module factory.</param>
        /// <param name="eventArgs">align done status</param>
        [AlignmentMethod("IQ Common Mode Voltage Alignment", AlignSequence.AlignPriority.LOW)]
        [Obfuscation(Exclude = true)]
        public void Align(AlignMgr exec, object[] resources, AlignmentOptionsBase options, AlignDoneStatusEventArgs eventArgs)
        {
            // A null options object, or one of another type, falls back to these defaults rather
            // than failing.
            CModeVoltageAlignmentOptions alignOptions = options as CModeVoltageAlignmentOptions;
            if (alignOptions == null)
            {
                alignOptions = new CModeVoltageAlignmentOptions();
            }
            // A validation run only reports that validation is unsupported and leaves the stored
            // data and the status untouched.
            if (alignOptions.Validate)
            {
                exec.UpdateDataTab(this, StatusMessageFilterLevels.Off, "Validation not supported");
                return;
            }

            exec.ReportProgress(0);

            // resources[1] must be the SourceModule; this cast sits outside the try block, so a
            // wrong type or a short array propagates to the caller instead of being reported as an
            // alignment error.
            SourceModule sourceModule = (SourceModule)resources[1];

            exec.UpdateDataTab(this, StatusMessageFilterLevels.Verbose, "Configuring the hardware... ");
            try
            {
                // Stops and resets the baseband generator, forces the 10 MHz reference and writes
                // 0 to the relay-enable field before any DAC is driven.
                Setup(sourceModule);

                exec.UpdateDataTab(this, StatusMessageFilterLevels.Verbose, "Characterizing the CommonModeOut DACs... ");

                double targetVoltage = 0;
                if (alignOptions.UseNonDefaultVoltage)
                {
                    targetVoltage = alignOptions.NonDefaultVoltage;
                }
                else 
                {
                    // An unknown modulator type cancels the run without touching the stored codes.
                    switch (sourceModule.ModulatorType)
                    {
                        case SourceModule.eModulatorType.Hitite:
                            targetVoltage = targetVoltage_Hitite;
                            break;
                        case SourceModule.eModulatorType.ADI:
                            targetVoltage = targetVoltage_ADI;
                            break;
                        default:
                            exec.UpdateDataTab(this, StatusMessageFilterLevels.Verbose, "Wrong modulator type, Common mode voltage alignment canceled.");
                            eventArgs.Status = AlignDoneStatusEnum.Cancel;
                            return;
                    }
                }

                // The options hold these counts as doubles, and the casts truncate them, so a
                // MaxTryTimes of 200.9 allows 200.
                int maxTryTimes = (int)alignOptions.MaxTryTimes;
                double voltagePrecision = alignOptions.VoltagePrecision;
                int stepDACSetting = (int)alignOptions.DACSettingStep;
                double voltage;
                double errorVoltage;
                int tryTimes = 0;

                exec.UpdateDataTab(this, StatusMessageFilterLevels.Verbose, "Align DAC_A for I common mode voltage... ");
                //Set I corrector's common mode's DAC setting
                int icomDACSetting = QueryICommonModeDac(sourceModule.ModulatorType);
                int icomDACSetting_Default = icomDACSetting;
                // With target 0.50 V and precision 0.01 V, a reading of 0.495 V ends the loop but
                // 0.51 V does not, because the test is strict. The try count is checked after the
                // precision test, so with MaxTryTimes 200 the loop gives up on the 201st
                // measurement.
                while (!exec.CancellationPending)
                {
                    tryTimes += 1;

                    //Write the DAC setting of I common mode.
                    int icomDACsetting = 0x210000 | icomDACSetting;
                    // The constant ORed above the 16-bit code is the only difference between this
                    // write and the Q loop's write (0x200000).
                    sourceModule.Modulator.Reg.DacControl.Write((Int32)icomDACsetting);
                    if (alignOptions.ReadFromCMABus)
                    {
                        voltage = sourceModule.ABus.Measure(SourceSlugABusNode.I_CM_B.ToString(), 800, 10, 0, 2)[0];
                    }
                    else
                    {
                        double voltageP = sourceModule.ABus.Measure(SourceSlugABusNode.I_P.ToString(), 800, 10, 0, 2)[0];
                        double voltageN = sourceModule.ABus.Measure(SourceSlugABusNode.I_N.ToString(), 800, 10, 0, 2)[0];
                        // The common-mode voltage is the mean of the two legs: 0.48 V and 0.52 V
                        // give 0.50 V.
                        voltage = (voltageP + voltageN) / 2;
                    }

                    errorVoltage = voltage - targetVoltage;
                    if (Math.Abs(errorVoltage) < voltagePrecision)
                    {
                        break;
                    }
                    else if (tryTimes > maxTryTimes)
                    {
                        icomDACSetting = icomDACSetting_Default;
                        exec.UpdateDataTab(this, StatusMessageFilterLevels.Verbose, string.Format("I common mode voltage cannot be set to the target value:{0}V in {1} cycles", targetVoltage, maxTryTimes));
                        eventArgs.Status = AlignDoneStatusEnum.Error;
                        break;
                    }
                    else if (errorVoltage < 0) //measured too low, reduce DAC code
                    {
                        icomDACSetting -= stepDACSetting;
                    }
                    else //measured too high, increase DAC code
                    {
                        icomDACSetting += stepDACSetting;
                    }
                }
                exec.ReportProgress(50);

                exec.UpdateDataTab(this, StatusMessageFilterLevels.Verbose, "Align DAC_A for Q common mode voltage... ");
                int qcomDACSetting = icomDACSetting;
                int qcomDACSetting_Default = QueryQCommonModeDac(sourceModule.ModulatorType);
                // Resets the counter so Q gets its own full budget of attempts.
                tryTimes = 0;
                while (!exec.CancellationPending)
                {
                    tryTimes += 1;

                    //Write the DAC setting of Q common mode.
                    int qcomDACsetting = 0x200000 | qcomDACSetting;
                    sourceModule.Modulator.Reg.DacControl.Write((Int32)qcomDACsetting);
                    if (alignOptions.ReadFromCMABus)
                    {
                        voltage = sourceModule.ABus.Measure(SourceSlugABusNode.Q_CM_B.ToString(), 800, 10, 0, 2)[0];
                    }
                    else
                    {
                        double voltageP = sourceModule.ABus.Measure(SourceSlugABusNode.Q_P.ToString(), 800, 10, 0, 2)[0];
                        double voltageN = sourceModule.ABus.Measure(SourceSlugABusNode.Q_N.ToString(), 800, 10, 0, 2)[0];
                        voltage = (voltageP + voltageN) / 2;
                    }

                    errorVoltage = voltage - targetVoltage;
                    if (Math.Abs(errorVoltage) < voltagePrecision)
                    {
                        break;
                    }
                    else if (tryTimes > maxTryTimes)
                    {
                        qcomDACSetting = qcomDACSetting_Default;
                        exec.UpdateDataTab(this, StatusMessageFilterLevels.Verbose, string.Format("Q common mode voltage cannot be set to the target value:{0}V in {1} cycles", targetVoltage, maxTryTimes));
                        eventArgs.Status = AlignDoneStatusEnum.Error;
                        break;
                    }
                    else if (errorVoltage < 0) //measured too low, reduce DAC code
                    {
                        qcomDACSetting -= stepDACSetting;
                    }
                    else //measured too high, increase DAC code
                    {
                        qcomDACSetting += stepDACSetting;
                    }
                }
                // Results are stored only if neither loop was cancelled; a cancelled run leaves
                // the previous codes and DataSource in place.
                if(!exec.CancellationPending)
                {
                    if (m_IQ_COMMON_MODE_DAC == null)
                    {
                        m_IQ_COMMON_MODE_DAC = new int[2];
                    }
                    m_IQ_COMMON_MODE_DAC[0] = icomDACSetting;
                    m_IQ_COMMON_MODE_DAC[1] = qcomDACSetting;

                    // DataSource must become Align before the queries below; otherwise a result
                    // equal to the ADI default would be replaced by the modulator default.
                    this.DataSource = CalDataSources.Align;
                    this.TimeStamp = DateTime.Now;
                    this.Temperature = sourceModule.Temperature;

                    // Reading back through the queries clamps each result into 0..0xFFFF, so the
                    // final hardware writes and the report both use the clamped codes.
                    int icomDACSetting1 = QueryICommonModeDac(sourceModule.ModulatorType);
                    int qcomDACSetting1 = QueryQCommonModeDac(sourceModule.ModulatorType);

                    sourceModule.Modulator.WriteDacControlReg(  Boards.Modulator.eIQControlDac.DAC_B,
                                                                icomDACSetting1);

                    sourceModule.Modulator.WriteDacControlReg(  Boards.Modulator.eIQControlDac.DAC_A,
                                                                qcomDACSetting1);

                    // Drops the data set whose tables were built from the previous codes.
                    m_dataSet = null;
                    exec.UpdateDataTab(this, StatusMessageFilterLevels.Off, "Finished. ICommonModeOut setting = 0x" + string.Format("{0:X4}", icomDACSetting1) + ", QCommonModeOut setting = 0x" + string.Format("{0:X4} for {1} V", qcomDACSetting1, targetVoltage));
                }
                else
                {
                    eventArgs.Status = AlignDoneStatusEnum.Cancel;
                }
            }
            catch (Exception ex)
            {
                // Any failure after the cast is reported and becomes an Error status instead of
                // propagating.
                exec.UpdateDataTab(this, StatusMessageFilterLevels.Off, string.Format("Alignment error! errormessage is {0}", ex.Message));
                eventArgs.Status = AlignDoneStatusEnum.Error;
            }
            finally
            {
                // Progress reaches 100 on every path that enters the try, including cancellation
                // and error.
                exec.ReportProgress(100);
            }
        }

        private void Setup(SourceModule sourceModule)
        {
            // Setup instrumentation
            sourceModule.BBG.Stop();
            sourceModule.BBG.Reset();
            sourceModule.BBG.EnableCalFilter = false;
            sourceModule.Apply();

            // The clock source is changed only when it differs, so a module already on the 10 MHz
            // reference is left as it is.
            if (sourceModule.BBG.ClockSource != ClockSources.Reference_10_MHz)
            {
                sourceModule.BBG.SetClockSource(ClockSources.Reference_10_MHz);
            }

            var ctl = sourceModule.BBG.Reg.Control.Value;

            sourceModule.BBG.Reg.Control.Field(Boards.BBG.ControlBF_BBG.EnableRelays).Write(0);
        }

    }
}
