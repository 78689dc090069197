/*
 * Holds three int tables, each indexed by calibration frequency: the source power offset per
 * modulator path, temperature slopes per RFIO port and source path, and temperature slopes per
 * modulator path. Align fills only the offset table. At each frequency it sets each path's power,
 * reads it back through the internal loopback with temperature correction off, and keeps requested
 * minus measured power in mdB. The query methods read any table at a fractional frequency index by
 * linear interpolation between neighbouring columns. AttLoopbackCal also uses Resize,
 * IsPastLastFrequency and MeasureReceiverPower, so changing them affects both alignments.
 */
namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Source
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Reflection;
    using System.Threading;

    using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Modulator;
    using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio;
    using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;
    using Agilent.MimeVia.ModuleDriver.TRxModule.Receiver;
    using Agilent.MimeVia.ModuleDriver.TRxModule.Source;
    using Agilent.ModularInstruments.Receiver;

    /// <summary>
    /// The SourceOffsetCal holds the source's power offset at the alignment temperature and the
    /// temperature slopes used by the temperature correction of the source power.
    /// The offset (mdB, per modulator path and calibration frequency) is the difference between the
    /// requested power and the power measured through the internal loopback; the RFIO adds it to the
    /// common node power.  The slopes (mdB/degC) are factory characterisation data.
    /// </summary>
    [Serializable]
    public class SourceOffsetCal : BaseCal
    {
        #region Private members
        /// <summary>
        /// Rows of the offset and RF path slope tables: 0 for the high path and 1 for the low path
        /// (see PathRow).
        /// </summary>
        private const short m_RFPATH_NUMBER = 2;
        /// <summary>
        /// One more than PortTx1's value, so each port value from 0 up to PortTx1 has a block of
        /// rows.
        /// </summary>
        private const short m_RFIO_PORT_NUMBER = (short)RFIOPort.PortTx1 + 1;
        /// <summary>
        /// Each port owns this many consecutive rows in m_TEMP_SLOPE_RFIO, one per source path.
        /// </summary>
        private const short m_RFIO_SRCPATH_NUMBER = 3;
        /// <summary>
        /// Readings MeasureReceiverPower takes before giving up; the range rises 1 dB between
        /// readings, so by at most 9 dB in all.
        /// </summary>
        private const int m_RX_MEASURE_MAXIMUM_TRIES = 10;

        /// <summary>
        /// Requested minus measured power in mdB, indexed [path row, frequency]: asking for 0 dBm
        /// and reading -0.35 dBm stores 350.
        /// </summary>
        private int[,] m_SOURCE_ALIGN_OFFSET;
        /// <summary>
        /// Slopes in mdB/degC, indexed [port * 3 + source path, frequency]; for example, port 1
        /// with source path 2 is row 5.
        /// </summary>
        private int[,] m_TEMP_SLOPE_RFIO;
        /// <summary>
        /// Slopes in mdB/degC, indexed [path row, frequency]. Align writes neither slope table
        /// except to resize it.
        /// </summary>
        private int[,] m_TEMP_SLOPE_RFPATH;
        #endregion

        #region Initialization
        /// <summary>
        /// Constructor, used for alignments.
        /// </summary>
        internal SourceOffsetCal()
            : base()
        {
            InitializeArrays();
        }

        protected override void InitializeProperties()
        {
            Name = "SourceOffset";
            ID = (int)CalIDs_Source.SourceOffsetCal;
            Version = 1;
            DataSource = CalDataSources.Default;
            TimeStamp = DateTime.Now;
            DataSize = 0;
            Temperature = 0.0;
        }

        protected override void InitializeAlignmentOptions()
        {
            AlignOptions = new SourceOffsetAlignmentOptions();
        }

        protected override void InitializeNonSerializedObjects()
        {
            m_dataSet = null;
        }

        protected override void InitializeOptionalFields()
        {
            InitializeArrays();
        }

        private void InitializeArrays()
        {
            // All three tables get the same width, which GenerateTables relies on when it reuses
            // one column list for all of them.
            int frequencyCount = QueryFrequencyCount();
            BaseCalUtil.InitialArray(this, ref m_SOURCE_ALIGN_OFFSET, m_RFPATH_NUMBER, frequencyCount);
            BaseCalUtil.InitialArray(this, ref m_TEMP_SLOPE_RFIO, m_RFIO_PORT_NUMBER * m_RFIO_SRCPATH_NUMBER, frequencyCount);
            BaseCalUtil.InitialArray(this, ref m_TEMP_SLOPE_RFPATH, m_RFPATH_NUMBER, frequencyCount);
        }

        internal override byte[] Serialize()
        {
            MemoryStream stream = new MemoryStream();
            ObjectFormatter.Serialize(stream, this);
            return stream.ToArray();
        }

        internal static SourceOffsetCal Deserialize(byte[] data)
        {
            MemoryStream stream = new MemoryStream(data);
            SourceOffsetCal cal = ObjectFormatter.Deserialize(stream) as SourceOffsetCal;
            cal.OnDeserialized();
            return cal;
        }
        #endregion

        #region Tables
        protected override void GenerateTables()
        {
            base.GenerateTables();
            // Clearing after the base call leaves the data set holding only the three tables added
            // below.
            m_dataSet.Tables.Clear();

            List<TableColumn> columns = new List<TableColumn>();
            // The column list takes the offset table's width and is shared by all three tables, so
            // their widths must stay equal.
            for (int i = 0; i < m_SOURCE_ALIGN_OFFSET.GetLength(1); i++)
            {
                columns.Add(new TableColumn() { name = String.Format("FREQ{0}", i), type = typeof(double) });
            }
            BaseCalUtil.GenerateTable(this, m_dataSet, "SOURCE_ALIGN_OFFSET", columns, m_SOURCE_ALIGN_OFFSET);
            BaseCalUtil.GenerateTable(this, m_dataSet, "TEMP_SLOPE_RFIO", columns, m_TEMP_SLOPE_RFIO);
            BaseCalUtil.GenerateTable(this, m_dataSet, "TEMP_SLOPE_RFPATH", columns, m_TEMP_SLOPE_RFPATH);
        }

        private void TransTableNumber2Array<T>(out T[,] array2Dim, out T[] array1Dim, int tableNumber)
        {
            array1Dim = null;
            array2Dim = null;
            // Table numbers are 1-based, in the order GenerateTables adds the tables; numbers
            // outside 1 to 3 leave both arrays null.
            switch (tableNumber)
            {
                case 1:
                    array2Dim = (T[,])Convert.ChangeType(m_SOURCE_ALIGN_OFFSET, typeof(T[,]));
                    break;
                case 2:
                    array2Dim = (T[,])Convert.ChangeType(m_TEMP_SLOPE_RFIO, typeof(T[,]));
                    break;
                case 3:
                    array2Dim = (T[,])Convert.ChangeType(m_TEMP_SLOPE_RFPATH, typeof(T[,]));
                    break;
            }
        }

        protected override bool ResetTable(int tableNumber)
        {
            int[,] array2Dim;
            int[] array1Dim;
            TransTableNumber2Array(out array2Dim, out array1Dim, tableNumber);
            // An unknown table number fails without touching any array.
            if (array2Dim == null)
            {
                return false;
            }
            BaseCalUtil.ResetArray(this, array2Dim, 0);
            return BaseCalUtil.ResetTableGenerics<int>(this, DataContent, tableNumber, TransTableNumber2Array<int>);
        }

        protected override bool ResetTables()
        {
            bool result = true;
            // Walks every table DataContent holds. The &= keeps going after a failure, so each
            // table is still reset, and the result is false if any reset fails, including for a
            // table number past 3.
            for (int tableNumber = 1; tableNumber <= DataContent.Tables.Count; tableNumber++)
            {
                result &= ResetTable(tableNumber);
            }
            return result;
        }

        protected override bool UpdateSingleValueFromTables(int tableNumber, int rowNumber, int ColumnNumber, double value)
        {
            return BaseCalUtil.UpdateSingleValueFromTablesGenerics<int>(this, tableNumber, rowNumber, ColumnNumber, value, TransTableNumber2Array<int>);
        }

        protected override bool UpdateSingleRowFromTables(int tableNumber, int rowNumber, object[] values)
        {
            return BaseCalUtil.UpdateSingleRowFromTablesGenerics<int>(this, tableNumber, rowNumber, values, TransTableNumber2Array<int>);
        }

        protected override bool UpdateSingleColumnFromTables(int tableNumber, int ColumnNumber, double[] values)
        {
            return BaseCalUtil.UpdateSingleColumnFromTablesGenerics<int>(this, tableNumber, ColumnNumber, values, TransTableNumber2Array<int>);
        }
        #endregion

        #region Query
        /// <summary>
        /// The source power offset (mdB) of a modulator path at a (fractional) calibration frequency index.
        /// </summary>
        public int QuerySourceAlignOffset(eOutputChannel rfPath, double frequencyIndex)
        {
            // Interpolation works on the int mdB values, so the result is rounded back to a whole
            // mdB.
            return (int)Math.Round(Interpolate(m_SOURCE_ALIGN_OFFSET, PathRow(rfPath), frequencyIndex));
        }

        /// <summary>
        /// The temperature slope (mdB/degC) of an RFIO output port and source path at a calibration frequency index.
        /// </summary>
        public double QueryTempSlope4RFIO(double frequencyIndex, RFIOPort port, RFIOSrcPath sourcePath)
        {
            // A port or source path outside the table gives a zero slope instead of reading
            // another row.
            if ((int)port < 0 || (int)port >= m_RFIO_PORT_NUMBER || (int)sourcePath < 0 || (int)sourcePath >= m_RFIO_SRCPATH_NUMBER)
            {
                return 0.0;
            }
            return Interpolate(m_TEMP_SLOPE_RFIO, (int)port * m_RFIO_SRCPATH_NUMBER + (int)sourcePath, frequencyIndex);
        }

        /// <summary>
        /// The temperature slope (mdB/degC) of a modulator path at a calibration frequency index.
        /// </summary>
        public double QueryTempSlope4RFPath(double frequencyIndex, eOutputChannel rfPath)
        {
            return Interpolate(m_TEMP_SLOPE_RFPATH, PathRow(rfPath), frequencyIndex);
        }

        private static int PathRow(eOutputChannel rfPath)
        {
            // High maps to row 0; any other channel value maps to row 1.
            return (rfPath == eOutputChannel.High) ? 0 : 1;
        }

        private static double Interpolate(int[,] table, int row, double frequencyIndex)
        {
            // A table with no columns yields 0.
            int last = table.GetLength(1) - 1;
            if (last < 0)
            {
                return 0.0;
            }
            // Clamping keeps the index in range: -2 reads column 0, and anything past the last
            // column reads the last one.
            frequencyIndex = Math.Max(0.0, Math.Min(frequencyIndex, last));
            int low = (int)Math.Floor(frequencyIndex);
            int high = (int)Math.Ceiling(frequencyIndex);
            // Example: columns 3 and 4 hold 100 and 140, so index 3.25 gives 100 + 40 * 0.25 =
            // 110. A whole index gives low == high and returns the stored value.
            return table[row, low] + (table[row, high] - table[row, low]) * (frequencyIndex - low);
        }

        /// <summary>
        /// A copy of a table with its frequency dimension set to the calibration frequency count.
        /// </summary>
        internal static int[,] Resize(int[,] table, int frequencyCount)
        {
            // Rows stay as they are. Columns past the old width start at zero and columns past
            // frequencyCount are dropped, so a 2 x 5 table resized to 7 gains two zero columns.
            // The input array is not written.
            int[,] resized = new int[table.GetLength(0), frequencyCount];
            for (int row = 0; row < table.GetLength(0); row++)
            {
                for (int f = 0; f < Math.Min(frequencyCount, table.GetLength(1)); f++)
                {
                    resized[row, f] = table[row, f];
                }
            }
            return resized;
        }

        /// <summary>
        /// True when calibration frequency point <paramref name="f"/> is past the used points: the -1 end marker, or
        /// no frequency (the default table holds none past its used points).
        /// </summary>
        internal static bool IsPastLastFrequency(RfResponseCal respCal, int f)
        {
            // Row 0 of the source frequency index holds the band, with -1 ending the list. Row 2
            // holds the frequency, where 0 also counts as unused.
            return respCal.m_SRC_FREQUENCY_INDEX[(int)Adapter4FrequencyDomain.FrequencyIndicator4Effect, f] == -1
                || respCal.m_SRC_FREQUENCY_INDEX[(int)Adapter4CalSequence.Frequency2Effect, f] == 0;
        }

        private int QueryFrequencyCount()
        {
            // Without a parent calibration, the width falls back to the hardware's calibration
            // frequency count.
            if (CalModels == null)
            {
                return HardwareConstants.FrequencyCount4Calibration;
            }
            return (CalModels as SourceCal).RfResponseCal.QueryFrequencyCount();
        }
        #endregion

        #region Align
        /// <summary>
        /// Measures, through the internal loopback, the power each modulator path gives at each calibration
        /// frequency and stores the difference to the requested power as the source offset, with the
        /// source temperature.  In validation the new offsets are compared with the stored ones.
        /// </summary>
        [AlignmentMethod("Source Offset Alignment", (uint)AlignSequenceOrder.SourceOffset)]
        [Obfuscation(Exclude = true)]
        public void Align(AlignMgr exec, object[] resources, AlignmentOptionsBase options, AlignDoneStatusEventArgs eventArgs)
        {
            SourceOffsetAlignmentOptions opts = options as SourceOffsetAlignmentOptions;
            if (opts == null) opts = new SourceOffsetAlignmentOptions();

            ReceiverModule rx = (ReceiverModule)resources[(int)Adapter4RxTxModule.ReceiverModuleIndex];
            SourceModule tx = (SourceModule)resources[(int)Adapter4RxTxModule.SourceModuleIndex];
            RfResponseCal respCal = (CalModels as SourceCal).RfResponseCal;
            TRxSetting trxSetting = new TRxSetting();
            // The caller's temperature correction setting is saved here, because the measurement
            // runs with it off and finally puts it back.
            bool useTemperatureCorrection = tx.UseTemperatureCorrection;
            int frequencyCount = QueryFrequencyCount();
            // Working copy sized to the current frequency count. Points that are skipped or left
            // unmeasured keep their copied stored values.
            int[,] offsets = Resize(m_SOURCE_ALIGN_OFFSET, frequencyCount);
            int maxDeviation = 0;

            this.BackupTRxSetting(tx, rx, ref trxSetting);
            try
            {
                exec.UpdateDataTab(this, StatusMessageFilterLevels.Verbose, "Configuring the source and receiver for the internal loopback.");
                tx.UseTemperatureCorrection = false;
                tx.LoopBack = true;
                tx.RFStateOn = true;
                tx.ARBStateOn = false;
                tx.ModulationStateOn = false;
                rx.LoopBack = true;
                rx.ConfigurePowerAcquisition(1e6, 0.001);
                rx.Digitizer.Channels[0].TriggerSource = Boards.Digitizer.TriggerSources.Auto;
                // Applies the loopback configuration before the first frequency is set.
                rx.TransceiverModule.Apply();

                exec.UpdateDataTab(this, StatusMessageFilterLevels.DataPoints, "Frequency(MHz),Path,Offset(mdB)");
                for (int f = 0; f < frequencyCount; f++)
                {
                    if (exec.CancellationPending || IsPastLastFrequency(respCal, f))
                    {
                        break;
                    }
                    ATTDefaultSettings setting = TxDefaultChannel.GetATTDefaultSettings(f);
                    // Both paths are measured at each frequency, high first, each at its own power
                    // level.
                    foreach (eOutputChannel path in new eOutputChannel[] { eOutputChannel.High, eOutputChannel.Low })
                    {
                        double level = (path == eOutputChannel.High) ? opts.HighPathPowerLevel : opts.LowPathPowerLevel;
                        double measured = MeasureLoopbackPower(tx, rx, setting, level);
                        // If the modulator ends up on the other channel after the level is set,
                        // this point is not measured for that path: it keeps its copied value and
                        // adds no deviation.
                        if (tx.Modulator.OutputChannel != path)
                        {
                            exec.UpdateDataTab(this, StatusMessageFilterLevels.Verbose, String.Format("{0} MHz: {1} dBm does not use the {2} path; point kept.", setting.Frequency, level, path));
                            continue;
                        }
                        // Example: 0 dBm requested and -0.35 dBm measured give 350 mdB; a reading
                        // above the request gives a negative offset.
                        int offset = (int)Math.Round((level - measured) * 1000);
                        // Frequencies past the stored table's width have nothing to compare with
                        // and add no deviation.
                        if (f < m_SOURCE_ALIGN_OFFSET.GetLength(1))
                        {
                            maxDeviation = Math.Max(maxDeviation, Math.Abs(offset - m_SOURCE_ALIGN_OFFSET[PathRow(path), f]));
                        }
                        offsets[PathRow(path), f] = offset;
                        exec.UpdateDataTab(this, StatusMessageFilterLevels.DataPoints, String.Format("{0},{1},{2}", setting.Frequency, path, offset));
                    }
                    exec.ReportProgress((int)(100.0 * (f + 1) / frequencyCount));
                }

                if (exec.CancellationPending)
                {
                    eventArgs.Status = AlignDoneStatusEnum.Cancel;
                    exec.UpdateDataTab(this, StatusMessageFilterLevels.PassFail, "Alignment cancelled.");
                }
                else if (opts.Validate)
                {
                    // ValidationLimit is in dB and the deviation in mdB, so the default 0.5 dB
                    // passes deviations up to 500 mdB; validation stores nothing.
                    bool pass = maxDeviation <= opts.ValidationLimit * 1000;
                    exec.UpdateDataTab(this, StatusMessageFilterLevels.PassFail, String.Format("Source offset validation {0}: largest deviation {1} mdB.", pass ? "passed" : "failed", maxDeviation));
                    if (!pass) eventArgs.Status = AlignDoneStatusEnum.Error;
                }
                else
                {
                    // The new offsets replace the stored ones. Both slope tables are resized to
                    // the same count, keeping their values, so all three keep the equal width
                    // GenerateTables expects.
                    m_SOURCE_ALIGN_OFFSET = offsets;
                    m_TEMP_SLOPE_RFIO = Resize(m_TEMP_SLOPE_RFIO, frequencyCount);
                    m_TEMP_SLOPE_RFPATH = Resize(m_TEMP_SLOPE_RFPATH, frequencyCount);
                    m_dataSet = null;
                    DataSource = CalDataSources.Align;
                    TimeStamp = DateTime.Now;
                    Temperature = tx.Temperature;
                    exec.UpdateDataTab(this, StatusMessageFilterLevels.PassFail, "Alignment completed successfully.");
                }
            }
            catch (Exception e)
            {
                // Any failure, including an overload that MeasureReceiverPower cannot clear, ends
                // the run with Error and leaves every table unchanged.
                exec.UpdateDataTab(this, StatusMessageFilterLevels.Off, String.Format("Alignment error! error message is {0}", e.Message));
                eventArgs.Status = AlignDoneStatusEnum.Error;
            }
            finally
            {
                // Temperature correction is restored whatever the outcome, before the TRx
                // settings.
                tx.UseTemperatureCorrection = useTemperatureCorrection;
                this.RestoreTRxSetting(tx, rx, trxSetting);
                exec.ReportProgress(100);
            }
        }

        /// <summary>
        /// Sets the source to a calibration frequency and power and returns the receiver's power reading (dBm),
        /// raising the receiver range until the reading is not overloaded.
        /// </summary>
        private double MeasureLoopbackPower(SourceModule tx, ReceiverModule rx, ATTDefaultSettings setting, double level)
        {
            // Band and software band are locked to the defaults for this frequency; frequencies
            // are converted from MHz to Hz.
            tx.LockBand = setting.HardwareBand;
            tx.LockSoftwareBand = setting.SoftwareBand;
            tx.Frequency = setting.Frequency * 1e6;
            tx.PowerLevel = level;
            rx.Frequency = setting.Frequency * 1e6;
            // The receiver range starts at the requested level, and MeasureReceiverPower raises it
            // if the reading overloads.
            rx.Power = level;
            return MeasureReceiverPower(rx, setting.Frequency);
        }

        /// <summary>
        /// Applies the settings and returns the receiver's power reading (dBm), raising the receiver range until the
        /// reading is not overloaded.
        /// </summary>
        internal static double MeasureReceiverPower(ReceiverModule rx, double frequencyMHz)
        {
            // The settings are applied and given 10 ms before the first capture.
            rx.TransceiverModule.Apply();
            Thread.Sleep(10);

            double power = Double.MinValue;
            bool overload = true;
            // The first try keeps the range; each later try raises it 1 dB and applies it.
            // Example: a -40 dBm range that overloads twice is read at -38 dBm, and rx.Power stays
            // there for the caller.
            for (int tries = 0; overload && tries < m_RX_MEASURE_MAXIMUM_TRIES; tries++)
            {
                if (tries > 0)
                {
                    rx.Power += 1;
                    rx.TransceiverModule.Apply();
                }
                // Cleared before each read, so only the latest reading's overload decides whether
                // to retry.
                overload = false;
                rx.ArmAndWait();
                rx.GetPower(0, PowerUnits.dBm, ref power, ref overload);
            }
            if (overload)
            {
                // Ten overloaded readings throw; both alignments catch the exception and end with
                // Error.
                throw new InvalidOperationException(String.Format("Receiver overloaded at {0} MHz.", frequencyMHz));
            }
            return power;
        }

        /// <summary>
        /// Contains the options of the source offset alignment.
        /// </summary>
        [Obfuscation(Exclude = true, ApplyToMembers = true)]
        public class SourceOffsetAlignmentOptions : AlignmentOptionsBase
        {
            public SourceOffsetAlignmentOptions()
            {
                // Each level must fall on its own path, or Align skips that path's points (see the
                // OutputChannel check).
                HighPathPowerLevel = 0.0;
                LowPathPowerLevel = -40.0;
                ValidationLimit = 0.5;
            }

            /// <summary>
            /// Source power (dBm) at which the high power modulator path is measured.
            /// </summary>
            public double HighPathPowerLevel { get; set; }

            /// <summary>
            /// Source power (dBm) at which the low power modulator path is measured.
            /// </summary>
            public double LowPathPowerLevel { get; set; }

            /// <summary>
            /// Largest change (dB) of an offset that passes the validation.
            /// </summary>
            public double ValidationLimit { get; set; }
        }
        #endregion
    }
}
