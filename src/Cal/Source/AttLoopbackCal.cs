/*
 * Measures and stores, per calibration frequency, the loss (mdB) of each of the modulator's three
 * step attenuators, as seen through the internal loopback from source to receiver. Align backs up
 * the source and receiver settings and locks the RF channel. At each frequency it takes one
 * reading with every attenuator at its default, then one with each attenuator in turn raised by
 * the step, and puts the difference into a working copy of the table. Only a run that is neither
 * cancelled nor a validation replaces m_ATT_LOOPBACK_ATTENUATION. The table methods expose that
 * one array as table 1, and each power reading comes from SourceOffsetCal.MeasureReceiverPower.
 */
namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Source
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Threading;

    using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Modulator;
    using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;
    using Agilent.MimeVia.ModuleDriver.TRxModule.Receiver;
    using Agilent.MimeVia.ModuleDriver.TRxModule.Source;
    using Agilent.ModularInstruments.Receiver;

    /// <summary>
    /// The AttLoopbackCal holds the attenuation of the modulator's step attenuators (ATT1, ATT2, ATT3/4)
    /// measured through the internal loopback: for each calibration frequency, the drop (mdB) of the
    /// loopback power when the attenuator goes from its default setting up by the alignment step.
    /// </summary>
    [Serializable]
    public class AttLoopbackCal : BaseCal
    {
        #region Private members
        /// <summary>
        /// Rows of the attenuation table: 0 is ATT1, 1 is ATT2 and 2 is ATT3/4, matching the
        /// attenuator argument of MeasureLoopbackPower.
        /// </summary>
        private const short m_ATTENUATOR_NUMBER = 3;

        /// <summary>
        /// Attenuation in mdB, indexed [attenuator, calibration frequency]; a drop of 10.05 dB is
        /// stored as 10050.
        /// </summary>
        private int[,] m_ATT_LOOPBACK_ATTENUATION;
        #endregion

        #region Initialization
        /// <summary>
        /// Constructor, used for alignments.
        /// </summary>
        internal AttLoopbackCal()
            : base()
        {
            InitializeOptionalFields();
        }

        protected override void InitializeProperties()
        {
            Name = "AttLoopback";
            ID = (int)CalIDs_Source.AttLoopbackCal;
            Version = 1;
            DataSource = CalDataSources.Default;
            TimeStamp = DateTime.Now;
            DataSize = 0;
            Temperature = 0.0;
        }

        protected override void InitializeAlignmentOptions()
        {
            AlignOptions = new AttLoopbackAlignmentOptions();
        }

        protected override void InitializeNonSerializedObjects()
        {
            m_dataSet = null;
        }

        protected override void InitializeOptionalFields()
        {
            // Without a parent calibration (CalModels null), the width falls back to the
            // hardware's calibration frequency count; otherwise it follows the RF response
            // calibration, so the columns line up with its frequency points.
            int frequencyCount = (CalModels == null) ? HardwareConstants.FrequencyCount4Calibration : (CalModels as SourceCal).RfResponseCal.QueryFrequencyCount();
            BaseCalUtil.InitialArray(this, ref m_ATT_LOOPBACK_ATTENUATION, m_ATTENUATOR_NUMBER, frequencyCount);
        }

        internal override byte[] Serialize()
        {
            MemoryStream stream = new MemoryStream();
            ObjectFormatter.Serialize(stream, this);
            return stream.ToArray();
        }

        internal static AttLoopbackCal Deserialize(byte[] data)
        {
            MemoryStream stream = new MemoryStream(data);
            // If the bytes hold another type, the as cast gives null and the OnDeserialized call
            // below throws a NullReferenceException.
            AttLoopbackCal cal = ObjectFormatter.Deserialize(stream) as AttLoopbackCal;
            cal.OnDeserialized();
            return cal;
        }
        #endregion

        #region Tables
        protected override void GenerateTables()
        {
            base.GenerateTables();
            // Clearing after the base call leaves the data set holding only the table added below.
            m_dataSet.Tables.Clear();
            List<TableColumn> columns = new List<TableColumn>();
            // One double column per frequency (FREQ0, FREQ1, ...), as wide as the array; the three
            // rows are the attenuators.
            for (int i = 0; i < m_ATT_LOOPBACK_ATTENUATION.GetLength(1); i++)
            {
                columns.Add(new TableColumn() { name = String.Format("FREQ{0}", i), type = typeof(double) });
            }
            BaseCalUtil.GenerateTable(this, m_dataSet, "ATT_LOOPBACK_ATTENUATION", columns, m_ATT_LOOPBACK_ATTENUATION);
        }

        private void TransTableNumber2Array<T>(out T[,] array2Dim, out T[] array1Dim, int tableNumber)
        {
            array1Dim = null;
            // Table numbers are 1-based and 1 is the only table; any other number hands null
            // arrays to the generic helpers.
            array2Dim = (tableNumber == 1) ? (T[,])Convert.ChangeType(m_ATT_LOOPBACK_ATTENUATION, typeof(T[,])) : null;
        }

        protected override bool ResetTable(int tableNumber)
        {
            // Any table number but 1 fails; otherwise the array is zeroed first and the helper
            // then brings table 1 of DataContent in line with it.
            if (tableNumber != 1) return false;
            BaseCalUtil.ResetArray(this, m_ATT_LOOPBACK_ATTENUATION, 0);
            return BaseCalUtil.ResetTableGenerics<int>(this, DataContent, tableNumber, TransTableNumber2Array<int>);
        }

        protected override bool ResetTables()
        {
            return ResetTable(1);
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

        #region Align
        /// <summary>
        /// Measures the attenuators through the internal loopback at each calibration frequency, with the
        /// source's RF channel locked to its default settings.  In validation the measured attenuations are
        /// compared with the stored ones.
        /// </summary>
        [AlignmentMethod("Attenuator Loopback Alignment", (uint)AlignSequenceOrder.AttLoopback)]
        [Obfuscation(Exclude = true)]
        public void Align(AlignMgr exec, object[] resources, AlignmentOptionsBase options, AlignDoneStatusEventArgs eventArgs)
        {
            AttLoopbackAlignmentOptions opts = options as AttLoopbackAlignmentOptions;
            if (opts == null) opts = new AttLoopbackAlignmentOptions();

            // The resources array is positional, with the receiver at 0 and the source at 1. A
            // wrong type here throws before the try, so nothing is backed up or restored.
            ReceiverModule rx = (ReceiverModule)resources[(int)Adapter4RxTxModule.ReceiverModuleIndex];
            SourceModule tx = (SourceModule)resources[(int)Adapter4RxTxModule.SourceModuleIndex];
            RfResponseCal respCal = (CalModels as SourceCal).RfResponseCal;
            int frequencyCount = respCal.QueryFrequencyCount();
            // Works on a copy sized to the current frequency count. Columns past the stored table
            // start at zero, extra stored columns are dropped, and points left unmeasured after a
            // break keep their stored values.
            int[,] attenuation = SourceOffsetCal.Resize(m_ATT_LOOPBACK_ATTENUATION, frequencyCount);
            // Largest absolute difference (mdB) between a new and a stored attenuation, taken only
            // over frequencies the stored table covers; only the validation branch reads it.
            int maxDeviation = 0;
            TRxSetting trxSetting = new TRxSetting();
            SourceRfChannelSetting channelSetting = new SourceRfChannelSetting();

            // Both backups are taken before anything is changed, and the finally block restores
            // them in the reverse order.
            this.BackupTRxSetting(tx, rx, ref trxSetting);
            this.BackupSourceRfChannelSetting(tx, ref channelSetting);
            try
            {
                exec.UpdateDataTab(this, StatusMessageFilterLevels.Verbose, "Configuring the source and receiver for the internal loopback.");
                tx.RfChannelLock = true;
                tx.LoopBack = true;
                tx.RFStateOn = true;
                tx.ARBStateOn = false;
                tx.ModulationStateOn = false;
                rx.LoopBack = true;
                rx.ConfigurePowerAcquisition(1e6, 0.001);
                rx.Digitizer.Channels[0].TriggerSource = Boards.Digitizer.TriggerSources.Auto;

                exec.UpdateDataTab(this, StatusMessageFilterLevels.DataPoints, "Frequency(MHz),ATT1(mdB),ATT2(mdB),ATT3_4(mdB)");
                for (int f = 0; f < frequencyCount; f++)
                {
                    // Stops at cancellation or at the first unused frequency point; later columns
                    // keep the values copied into attenuation.
                    if (exec.CancellationPending || SourceOffsetCal.IsPastLastFrequency(respCal, f))
                    {
                        break;
                    }
                    ATTDefaultSettings setting = TxDefaultChannel.GetATTDefaultSettings(f);
                    tx.Frequency = setting.Frequency * 1e6;
                    rx.Frequency = setting.Frequency * 1e6;
                    // The range is set once per frequency. If MeasureReceiverPower raises it on
                    // overload, the raised range carries over to the following attenuator readings
                    // at that frequency.
                    rx.Power = opts.ReceiverRange;

                    // Reference reading with every attenuator at its default: attenuator -1
                    // matches none, and the step defaults to 0.
                    double reference = MeasureLoopbackPower(tx, rx, setting, -1);
                    for (int att = 0; att < m_ATTENUATOR_NUMBER; att++)
                    {
                        double attenuated = MeasureLoopbackPower(tx, rx, setting, att, opts.AttenuationStep);
                        // Example: a reference of -12.30 dBm and -22.41 dBm with ATT2 raised give
                        // (10.11) * 1000 = 10110 mdB in row 1.
                        attenuation[att, f] = (int)Math.Round((reference - attenuated) * 1000);
                        // Frequencies past the stored table's width have nothing to compare with
                        // and add no deviation.
                        if (f < m_ATT_LOOPBACK_ATTENUATION.GetLength(1))
                        {
                            maxDeviation = Math.Max(maxDeviation, Math.Abs(attenuation[att, f] - m_ATT_LOOPBACK_ATTENUATION[att, f]));
                        }
                    }
                    exec.UpdateDataTab(this, StatusMessageFilterLevels.DataPoints, String.Format("{0},{1},{2},{3}", setting.Frequency, attenuation[0, f], attenuation[1, f], attenuation[2, f]));
                    // Example: with 100 frequencies, f = 0 reports 1 and the last point reports
                    // 100.
                    exec.ReportProgress((int)(100.0 * (f + 1) / frequencyCount));
                }

                // Checked again after the loop, so a cancellation that ended the loop early
                // reports Cancel instead of storing a partial table.
                if (exec.CancellationPending)
                {
                    eventArgs.Status = AlignDoneStatusEnum.Cancel;
                    exec.UpdateDataTab(this, StatusMessageFilterLevels.PassFail, "Alignment cancelled.");
                }
                else if (opts.Validate)
                {
                    // ValidationLimit is in dB and the deviation in mdB, so the default 0.5 dB
                    // passes deviations up to 500 mdB. A validation run never changes the stored
                    // table.
                    bool pass = maxDeviation <= opts.ValidationLimit * 1000;
                    exec.UpdateDataTab(this, StatusMessageFilterLevels.PassFail, String.Format("Attenuator loopback validation {0}: largest deviation {1} mdB.", pass ? "passed" : "failed", maxDeviation));
                    if (!pass) eventArgs.Status = AlignDoneStatusEnum.Error;
                }
                else
                {
                    // The stored table is replaced only here. The data set is dropped because it
                    // was built from the old array.
                    m_ATT_LOOPBACK_ATTENUATION = attenuation;
                    m_dataSet = null;
                    DataSource = CalDataSources.Align;
                    TimeStamp = DateTime.Now;
                    Temperature = tx.Temperature;
                    exec.UpdateDataTab(this, StatusMessageFilterLevels.PassFail, "Alignment completed successfully.");
                }
            }
            catch (Exception e)
            {
                // Any failure, including a receiver that stays overloaded, ends the run with Error
                // and leaves the stored table as it was.
                exec.UpdateDataTab(this, StatusMessageFilterLevels.Off, String.Format("Alignment error! error message is {0}", e.Message));
                eventArgs.Status = AlignDoneStatusEnum.Error;
            }
            finally
            {
                this.RestoreSourceRfChannelSetting(tx, channelSetting);
                this.RestoreTRxSetting(tx, rx, trxSetting);
                // Progress is set to 100 whatever the outcome.
                exec.ReportProgress(100);
            }
        }

        /// <summary>
        /// Sets the RF channel to the default settings of the frequency, with one attenuator (0: ATT1, 1: ATT2,
        /// 2: ATT3/4; -1: none) raised by step dB, and returns the receiver's power reading (dBm).
        /// </summary>
        private double MeasureLoopbackPower(SourceModule tx, ReceiverModule rx, ATTDefaultSettings setting, int attenuator, double step = 0)
        {
            ModulatorSubModule modulator = tx.Modulator;
            // AMP7 in the default settings selects the low output channel; otherwise the high one
            // is used.
            modulator.OutputChannel = setting.AMP7 ? eOutputChannel.Low : eOutputChannel.High;
            // Only the attenuator chosen by the index gets the step added. With -1 all three stay
            // at their defaults.
            modulator.ATT1 = setting.Att1_Bypass + ((attenuator == 0) ? step : 0);
            modulator.ATT2 = setting.Att2_Bypass + ((attenuator == 1) ? step : 0);
            modulator.ATT3_4 = setting.Att3x_Bypass + ((attenuator == 2) ? step : 0);
            // Att5 and Att6 on the RFIO stay at their defaults in every reading, so only the
            // modulator attenuators change between readings.
            tx.RFIO.Att5 = setting.Att5_Bypass;
            tx.RFIO.Att6 = setting.Att6_Bypass;
            return SourceOffsetCal.MeasureReceiverPower(rx, setting.Frequency);
        }

        /// <summary>
        /// Contains the options of the attenuator loopback alignment.
        /// </summary>
        [Obfuscation(Exclude = true, ApplyToMembers = true)]
        public class AttLoopbackAlignmentOptions : AlignmentOptionsBase
        {
            public AttLoopbackAlignmentOptions()
            {
                // The 0 dBm receiver range is only the starting point, because
                // MeasureReceiverPower may raise it in 1 dB steps.
                AttenuationStep = 10.0;
                ReceiverRange = 0.0;
                ValidationLimit = 0.5;
            }

            /// <summary>
            /// Step (dB) each attenuator is raised by from its default setting.
            /// </summary>
            public double AttenuationStep { get; set; }

            /// <summary>
            /// Receiver range (dBm) the loopback power is measured with.
            /// </summary>
            public double ReceiverRange { get; set; }

            /// <summary>
            /// Largest change (dB) of an attenuation that passes the validation.
            /// </summary>
            public double ValidationLimit { get; set; }
        }
        #endregion
    }
}
