/*
 * Stores the receiver LO nulling calibration: for each IF path, a list of LO frequencies with
 * complex adjustments, which Query turns into four DAC codes offset from DefaultNulling. Align
 * runs either an alignment or a verification over the configured IF paths. It copies aligned
 * results into fresh per-path data, then regenerates the editable DataSet tables, records
 * temperature and time stamp, and saves the result. Tables and per-path data are linked by table
 * number: each DataTable's extended property holds a 1-based number, and LoNullingData.TableNumber
 * holds the matching 0-based one. This is how edits coming back through the Update methods reach
 * the right path. Configuration is built from the alignment constants whenever it is null, both at
 * construction and after deserialization.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Text;
using System.Reflection;

using Agilent.CalTest.ModuleCommon;

using Agilent.ModularInstruments;
using Agilent.ModularInstruments.Core.Utilities;
using Agilent.ModularInstruments.Core.DspLib;
using Agilent.ModularInstruments.Core.Module.ErrorLogging;
using Agilent.ModularInstruments.Core.Module;
using Agilent.ModularInstruments.Core.Flash;

using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;
using Agilent.MimeVia.ModuleDriver.TRxModule.Common;
using Agilent.MimeVia.ModuleDriver.TRxModule.Receiver;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver;


namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    [Serializable]
    public class LoNullingCal : BaseCal
    {
        #region this part is fix in the new frame work.

        /// <summary>
        /// Per-IF-path nulling data keyed by IF path. The field is not marked NonSerialized, so it
        /// travels with the object; InitializeConfiguration only fills it when it is null.
        /// </summary>
        Dictionary<IfFrequencies, LoNullingData> Configuration;
        /// <summary>
        /// Centre code for each of the four nulling DACs. Query adds and subtracts the rounded
        /// adjustment around it, and an IF path with no entry gets this value on all four outputs.
        /// </summary>
        public const int DefaultNulling = 0xaa5e;


        internal LoNullingCal()
            : base()
        {
            // Builds default per-path data right away, so Query, GenerateTables and the Update
            // methods find entries before any alignment or load.
            InitializeConfiguration();

        }

        protected override void InitializeProperties()
        {
            Name = "LoNullingCal";
            ID = (int)CalIDs_Receiver.LoNulling;
            // IsBreakingVersionDifference compares saved data against this version number.
            Version = 2;
            DataSource = CalDataSources.Default;
            TimeStamp = System.DateTime.Now;
            DataSize = 0;
            Temperature = 0;
        }

        protected override void InitializeAlignmentOptions()
        {
            AlignOptions = new LoNullingAlignmentOptions();
        }

        protected override void InitializeNonSerializedObjects()
        {
            // The DataSet is not restored; GenerateTables rebuilds its tables from Configuration.
            m_dataSet = null;
        }

        protected override void InitializeOptionalFields()
        {

        }

        internal override bool IsBreakingVersionDifference(int currentVersion, int savedFileVersion)
        {
            // Only a move across the version 2 boundary is breaking. The result is true when
            // current is 2 or more and the saved file is below 2 (current 2, saved 1), or when
            // current is 1 and the saved file is above 1 (current 1, saved 2). Current 2 with
            // saved 2 or 3 returns false.
            if ((currentVersion < 2 || savedFileVersion >= 2) && (currentVersion != 1 || savedFileVersion <= 1))
                return false;

            return true;
        }

        internal override byte[] Serialize()
        {
            MemoryStream s = new MemoryStream();
            // Serializes this object through ObjectFormatter into an in-memory buffer and returns
            // the buffer's bytes.
            ObjectFormatter.Serialize(s, this);

            return s.ToArray();
        }
        internal static LoNullingCal Deserialize(byte[] data)
        {
            MemoryStream mem = new MemoryStream(data);
            // The as cast gives null when the bytes hold some other type; the caller then receives
            // null and neither hook runs.
            LoNullingCal o = ObjectFormatter.Deserialize(mem) as LoNullingCal;
            if (o != null)
            {
                // OnDeserialized runs first; InitializeConfiguration then fills Configuration only
                // if the restored object carried none.
                o.OnDeserialized();
                o.InitializeConfiguration();
            }
            return o;

        }

        /// <summary>
        /// Returns four DAC codes in Ip, In, Qp, Qn order for an IF path and LO frequency. The
        /// per-path data supplies the complex adjustment for that LO frequency, and an IF path not
        /// in Configuration yields DefaultNulling on all four.
        /// </summary>
        public int[] Query(IfFrequencies ifFreq, double loFreq)
        {
            int[] temporyInfo = null;
            if (Configuration.ContainsKey(ifFreq))
            {
                Complex adjust = Configuration[ifFreq].QueryByLoFrequency(loFreq);
                temporyInfo = SetFinaleResult(DefaultNulling, adjust);
            }
            else
            {
                temporyInfo = new int[] { DefaultNulling, DefaultNulling, DefaultNulling, DefaultNulling };
            }
            return temporyInfo;
        }

        /// <summary>
        /// set result for nulling.
        /// </summary>
        /// <param name="defaultNulling"></param>
        /// <param name="adjust"></param>
        /// <returns> (defaultNulling+IPAdjust, defaultNulling-InAdjust,defaultNulling+QPAdjust,defaultNulling-QNAdjust)</returns>
        private int[] SetFinaleResult(int defaultNulling, Complex adjust)
        {
            int[] tempory = new int[4];
            int tempInfo1 = (int)Math.Round(adjust.re);
            if (tempInfo1 > defaultNulling)
            {
                tempInfo1 = defaultNulling;
            }
            int tempInfo2 = (int)Math.Round(adjust.im);
            if (tempInfo2 > defaultNulling)
            {
                tempInfo2 = defaultNulling;
            }

            tempory[0] = (int)(defaultNulling + tempInfo1); 
            tempory[1] = (int)(defaultNulling - tempInfo1); 
            tempory[2] = (int)(defaultNulling + tempInfo2); 
            tempory[3] = (int)(defaultNulling - tempInfo2);
            return tempory;
        }
        internal int[] Query(IfFrequencies ifFreq, double loFreq, int Ip, int In, int Qp, int Qn)
        {
            // Same lookup as the public Query, after which the four codes are moved into the slots
            // named by the index arguments.
            int[] nullingData = Query(ifFreq, loFreq);
            return SortData(Ip, In, Qp, Qn, nullingData);
        }

        /// <summary>
        /// sort date to the factory requirement.
        /// </summary>
        /// <param name="Ip"></param>
        /// <param name="In"></param>
        /// <param name="Qp"></param>
        /// <param name="Qn"></param>
        /// <param name="nulling"></param>
        /// <returns></returns>
        private int[] SortData(int Ip, int In, int Qp, int Qn, int[] nulling)
        {
            // Each index chooses where one code lands: with Ip=2, In=3, Qp=0, Qn=1, the input
            // [a,b,c,d] becomes [c,d,a,b]. Indices must be distinct and within 0..3. A repeated
            // index lets the later write win and leaves another slot 0, and an index outside that
            // range throws IndexOutOfRangeException.
            int[] sortedNulling = new int[nulling.Length];
            sortedNulling[Ip] = nulling[0];
            sortedNulling[In] = nulling[1];
            sortedNulling[Qp] = nulling[2];
            sortedNulling[Qn] = nulling[3];
            return sortedNulling;
        }

        internal double QueryTemperature()
        {
            return this.Temperature;
        }

        protected override bool ResetTables()
        {
            // Table numbers passed on are 1-based, matching the TableNumber extended property, so
            // DataSet index i maps to i + 1. The result is true whatever each reset returned.
            for (int i = 0; i < m_dataSet.Tables.Count; i++)
            {
                ResetTable(i + 1);
            }
            return true;
        }

        protected override bool ResetTable(int tableNumber)
        {
            // Converts the 1-based table number into both the DataSet index and the 0-based
            // LoNullingData.TableNumber. A number of 0 or above the table count returns false with
            // nothing changed.
            int realNumber = tableNumber - 1;
            if (realNumber >= 0 && m_dataSet.Tables.Count > realNumber)
            {
                m_dataSet.Tables[realNumber].Rows.Clear();
                // Rows are cleared and the path's adjustments reset before GenerateRows, so the
                // refilled rows show the default adjustments. A table with no matching path stays
                // empty.
                LoNullingData nulling = GetNullingDataByTableNumber(realNumber);
                if (nulling != null)
                {
                    nulling.ResetAdjusetmentToDefault();
                    nulling.TableNumber = realNumber;
                }
                GenerateRows(m_dataSet.Tables[realNumber], nulling);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Rebuilds every table's rows from the current per-path data without changing that data.
        /// Returns false only when no DataSet exists.
        /// </summary>
        internal bool RefreshTables()
        {
            if (m_dataSet != null)
            {
                for (int i = 0; i < m_dataSet.Tables.Count; i++)
                {
                    RefreshTable(i + 1);
                }
                return true;
            }
            return false;
        }

        internal bool RefreshTable(int tableNumber)
        {
            if (m_dataSet != null)
            {
                // Same 1-based numbering as ResetTable. Returns false when there is no DataSet or
                // the number is out of range.
                int realNumber = tableNumber - 1;
                if (realNumber >= 0 && m_dataSet.Tables.Count > realNumber)
                {
                    m_dataSet.Tables[realNumber].Rows.Clear();
                    GenerateRows(m_dataSet.Tables[realNumber], GetNullingDataByTableNumber(realNumber));
                    return true;
                }
                return false;
            }
            else
                return false;
        }

        protected override void GenerateTables()
        {
            // The base call runs first and the tables are then cleared, so each call rebuilds the
            // whole set from Configuration instead of adding duplicate tables.
            base.GenerateTables();
            m_dataSet.Tables.Clear();
            int tableNumber = 0;
            foreach (KeyValuePair<IfFrequencies, LoNullingData> kp in Configuration)
            {
                // One table per IF path, named after the IfFrequencies value. The enumeration
                // order of Configuration fixes the numbering: the first path gets 1 in
                // ExtendedProperties and 0 in LoNullingData.TableNumber.
                DataTable table = m_dataSet.Tables.Add(kp.Key.ToString());
                table.ExtendedProperties.Add("TableNumber", tableNumber + 1);

                // Column indices 0, 1 and 2 are the ones the Update methods use for frequency,
                // real adjustment and imaginary adjustment.
                table.Columns.Add("FrequencyOffset", typeof(double));

                table.Columns.Add("AdjustmentRe", typeof(double));
                table.Columns.Add("AdjustmentIm", typeof(double));
                // A path without adjustments gets defaults first, because GenerateRows indexes
                // Adjustment for every frequency.
                if (kp.Value.Adjustment == null)
                {
                    kp.Value.ResetAdjusetmentToDefault();
                }
                GenerateRows(table, kp.Value);
                kp.Value.TableNumber = tableNumber;
                tableNumber++;
            }
        }

        private void GenerateRows(DataTable table, LoNullingData nulling)
        {
            // Adds one row per frequency, so Adjustment must hold at least as many entries as
            // Frequencis. A null path leaves the table empty.
            if (nulling != null)
                for (int i = 0; i < nulling.Frequencis.Length; i++)
                {
                    table.Rows.Add(new object[] { nulling.Frequencis[i], nulling.Adjustment[i].re, nulling.Adjustment[i].im });
                }
        }

        private LoNullingData GetNullingDataByTableNumber(int tableNumber)
        {
            // Linear search on the 0-based TableNumber. Returns the first matching path, or null
            // when no path carries that number.
            LoNullingData nullingData = null;
            foreach (KeyValuePair<IfFrequencies, LoNullingData> kp in Configuration)
            {
                if (kp.Value.TableNumber == tableNumber)
                {
                    nullingData = kp.Value;
                    break;
                }
            }
            return nullingData;
        }

        protected override bool UpdateSingleValueFromTables(int tableNumber, int rowNumber, int ColumnNumber, double value)
        {
            // Finds the table whose 1-based TableNumber matches, then writes into the backing data
            // for that row. Column 0 sets the frequency, 1 the real part and 2 the imaginary part
            // of the adjustment. Only the LoNullingData changes, not the DataTable cell. Rows at
            // or beyond the table's row count are ignored, and true means a value was stored.
            bool refreshed = false;
            foreach (DataTable table in m_dataSet.Tables)
                if (tableNumber == (int)table.ExtendedProperties["TableNumber"])
                {
                    if (tableNumber >= 1)
                    {
                        LoNullingData nulling = GetNullingDataByTableNumber(tableNumber - 1);
                        if (nulling.Frequencis != null && rowNumber < table.Rows.Count && ColumnNumber == 0)
                        {
                            nulling.Frequencis[rowNumber] = value;
                            refreshed = true;
                        }
                        else if (nulling.Adjustment != null && rowNumber < table.Rows.Count && ColumnNumber == 1)
                        {
                            nulling.Adjustment[rowNumber].re = value;
                            refreshed = true;
                        }
                        else if (nulling.Adjustment != null && rowNumber < table.Rows.Count && ColumnNumber == 2)
                        {
                            nulling.Adjustment[rowNumber].im = value;
                            refreshed = true;
                        }
                    }
                }
            return refreshed;
        }

        protected override bool UpdateSingleRowFromTables(int tableNumber, int rowNumber, object[] values)
        {
            // Row values are read as frequency, real, imaginary in that order and must be boxed
            // doubles, or the casts throw InvalidCastException. A row is written only when both
            // arrays exist and the row lies inside the table.
            bool refreshed = false;
            foreach (DataTable table in m_dataSet.Tables)
                if (tableNumber == (int)table.ExtendedProperties["TableNumber"])
                {
                    if (tableNumber >= 1)
                    {
                        LoNullingData nulling = GetNullingDataByTableNumber(tableNumber - 1);
                        if (nulling.Frequencis != null && rowNumber < table.Rows.Count && nulling.Adjustment != null)
                        {
                            nulling.Frequencis[rowNumber] = (double)values[0];
                            nulling.Adjustment[rowNumber].re = (double)values[1];
                            nulling.Adjustment[rowNumber].im = (double)values[2];
                            refreshed = true;
                        }
                    }
                }
            return refreshed;
        }

        protected override bool UpdateSingleColumnFromTables(int tableNumber, int ColumnNumber, double[] values)
        {
            // Replaces a whole column in the backing data when values has exactly one entry per
            // point. A length mismatch, or any column other than 0, 1 or 2, leaves the data
            // unchanged and returns false.
            bool refreshed = false;
            foreach (DataTable table in m_dataSet.Tables)
                if (tableNumber == (int)table.ExtendedProperties["TableNumber"])
                {

                    if (tableNumber >= 1)
                    {
                        LoNullingData nulling = GetNullingDataByTableNumber(tableNumber - 1);
                        if (nulling.Frequencis != null && ColumnNumber < table.Columns.Count && ColumnNumber == 0
                            && values.Length == nulling.Frequencis.Length)
                        {
                            for (int i = 0; i < nulling.Frequencis.Length; i++)
                                nulling.Frequencis[i] = values[i];
                            refreshed = true;
                        }
                        else if (nulling.Adjustment != null && ColumnNumber <= table.Columns.Count && ColumnNumber == 1
                            && values.Length == nulling.Adjustment.Length)
                        {
                            for (int i = 0; i < nulling.Adjustment.Length; i++)
                                nulling.Adjustment[i].re = values[i];
                            refreshed = true;
                        }
                        else if (nulling.Adjustment != null && ColumnNumber <= table.Columns.Count && ColumnNumber == 2
                            && values.Length == nulling.Adjustment.Length)
                        {
                            for (int i = 0; i < nulling.Adjustment.Length; i++)
                                nulling.Adjustment[i].im = values[i];
                            refreshed = true;
                        }
                    }

                }
            return refreshed;
        }

        /// <summary>
        /// ReceiverCal.GetAlignmentInfo hands this method out as the align delegate for the LO
        /// nulling calibration ID.
        /// </summary>
        [AlignmentMethod("LO Nulling Alignment", priority: 4)]
        [Obfuscation(Exclude = true)]
        public void Align(AlignMgr exec, object[] resources, AlignmentOptionsBase options, AlignDoneStatusEventArgs eventArgs)
        {
            // Missing or wrongly typed options fall back to defaults, which select every IF path.
            LoNullingAlignmentOptions optionss = options as LoNullingAlignmentOptions;

            if (optionss == null)
            {
                optionss = new LoNullingAlignmentOptions();
            }
            ReceiverModule rxModule = resources[0] as ReceiverModule;
            // The cast truncates SelectIfFreq, so 1.7 selects path index 1.
            int selectIfFreq = (int)optionss.SelectIfFreq;
            bool validate = optionss.Validate;
            bool stepCal = optionss.OpenStepCal;
            bool highstepCal = optionss.HighStepCalFreq;
            bool saveResult = optionss.SaveResult;
            try
            {
                // Fresh default data is built for this run. Configuration itself is replaced only
                // after an alignment that is not cancelled, so a failed or cancelled run leaves
                // the stored calibration as it was.
                NullingIFPathCfg[] cfgs = RxAlignConstant.RxAlignConfiguration.AlignLoNullingCfg.NulingIFPathNormal;
                Dictionary<IfFrequencies, LoNullingData> nullingData = NullingDataFactory.CreateNullingData(cfgs);
                if (nullingData == null || nullingData.Count < 1)
                    throw new InvalidDataException("configuaration create fail!");
                LoNullingAlignBase align = null;
                // Validate selects the verifier, which uses per-path limits. Otherwise the aligner
                // is used, and its frequencies and adjustments are copied back after each path.
                if (validate)
                    align = new LoNullingVerify(rxModule, DefaultNulling);
                else
                    align = new LoNullingAlign(rxModule, DefaultNulling);
                PrintDebugInforArgs debugInfo = new PrintDebugInforArgs(exec, this);
                updateProgressArgs pregress = new updateProgressArgs(exec);
                align.PrintDebugInforMethod = PrintDebugInfor;
                align.PrintDebugEventArg = debugInfo;
                align.ReportProgressMethod = updateProgress;
                align.OpenStepCalSginal = stepCal;
                align.UseHighStepCalFrequency = highstepCal;
                // SelectIfFreq is clamped to 0..path count, and the count itself means all paths.
                // With three paths: 3 runs indices 0 to 2, 1 runs index 1 alone, 7 is clamped to 3
                // and runs all, and -2 becomes 0.
                selectIfFreq = selectIfFreq > nullingData.Count ? nullingData.Count : selectIfFreq;
                selectIfFreq = selectIfFreq < 0 ? 0 : selectIfFreq;

                int PreIndex = selectIfFreq == nullingData.Count ? 0 : selectIfFreq;
                int EndIndex = selectIfFreq == nullingData.Count ? nullingData.Count : selectIfFreq + 1;
                int Count = 0;
                // Count is the number of LO points to visit. It spreads progress from 0 up to 99
                // across those points; ReportProgress(100) is sent only after the loop.
                if (selectIfFreq == nullingData.Count)
                    foreach (KeyValuePair<IfFrequencies, LoNullingData> kp in nullingData)
                    {
                        Count += kp.Value.DataNumbers;
                    }
                else
                    Count = nullingData[cfgs[PreIndex].IFPath.IfPath].DataNumbers;
                pregress.progress = 0;
                pregress.progessInter = (99 - pregress.progress) / Count;
                align.PregressArg = pregress;

                if (exec != null)
                    exec.ReportProgress(0);
                for (int i = PreIndex; i < EndIndex; i++)
                {
                    // Each IF path is configured before its run: second LO and centre frequency
                    // from the path config, then either slope and iteration values or verification
                    // limits depending on the mode.
                    align.SecondLoFrequency = cfgs[i].IFPath.FrequencyOfIfPath;
                    align.CentralFreqeuncy = cfgs[i].IFPath.CenterFrequency;
                    align.SaveResult = saveResult;
                    if (!validate)
                    {
                        ((LoNullingAlign)align).SlopeValue = new Complex(cfgs[i].SlopeValue);
                        ((LoNullingAlign)align).IterateValue = new Complex(cfgs[i].IterationValue);
                    }
                    else
                    {
                        ((LoNullingVerify)align).VerificationLimits = cfgs[i].VerificationLimits;
                    }
                    align.LoNullingAlignment(cfgs[i].IFPath.IfPath, cfgs[i].NullingFrequency.Frequencies);
                    // Cancellation is checked after each path's alignment call returns, so a path
                    // that has started runs to its end.
                    if (exec.CancellationPending)
                        break;
                    if (!validate)
                    {
                        // Only alignment mode copies results back. In validate mode the default
                        // data for the path is just reported to the data tab.
                        nullingData[cfgs[i].IFPath.IfPath].Frequencis = ((LoNullingAlign)align).Frequency;
                        nullingData[cfgs[i].IFPath.IfPath].Adjustment = ((LoNullingAlign)align).Ajustment;
                    }
                    if (nullingData[cfgs[i].IFPath.IfPath] != null)
                    {
                        exec.UpdateDataTab(this, StatusMessageFilterLevels.DataAndResults,
                        new string[] { nullingData[cfgs[i].IFPath.IfPath].ToString() });
                    }
                }
                // AfterAction runs even when cancelled. Stored state is updated only when not
                // cancelled: Configuration (alignment mode only), tables, temperature, saved
                // result, data source and time stamp.
                align.AfterAction();
                if (!exec.CancellationPending)
                {
                    if (!validate)
                        Configuration = nullingData;
                    GenerateTables();
                    this.Temperature = rxModule.Temperature;
                    // SaveResutl reads Configuration, so in validate mode it saves the previously
                    // stored data rather than anything measured in this run.
                    SaveResutl(rxModule);
                    DataSource = CalDataSources.Align;
                    TimeStamp = System.DateTime.Now;
                }
                else
                    eventArgs.Status = AlignDoneStatusEnum.Cancel;
                exec.ReportProgress(100);
            }
            catch (Exception err)
            {
                // Any exception, including the one for an empty configuration, is written to the
                // data tab and marks the run as Error instead of propagating.
                exec.UpdateDataTab(this, StatusMessageFilterLevels.Off, new string[] { "Alignment Error!" + err.Message });
                eventArgs.Status = AlignDoneStatusEnum.Error;
            }
        }



        internal void validate(ReceiverModule receiver, int selectIF, double step, string fileName, bool stepcal, bool highstepcal)
        {
        }

        private void PrintDebugInfor(PrintDebugInforArgs e)
        {
            // Forwards an aligner's debug message to the data tab at the level the message
            // carries.
            e.Execer.UpdateDataTab(e.Cal, e.Level, new string[] { e.Message });
        }

        private void updateProgress(updateProgressArgs e)
        {
            // Adds 0.5 and truncates, which rounds non-negative progress to the nearest integer:
            // 12.5 reports 13 and 12.4 reports 12.
            e.Execer.ReportProgress((int)(e.progress + 0.5));
        }



        internal void SaveData2File(string filename)
        {
            try
            {
                // FileMode.Create overwrites an existing file, and FileShare.Read lets other
                // readers open it while it is being written.
                StreamWriter writer = new StreamWriter(new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.Read));
                LoNullingData[] datas = new LoNullingData[Configuration.Values.Count];
                Configuration.Values.CopyTo(datas, 0);
                StringBuilder str = new StringBuilder(datas.Length + 2);
                // The header holds the temperature with a Deg suffix, then the time stamp,
                // followed by one line per LO point across all paths.
                str.AppendLine(string.Format("{0}Deg", Temperature));
                str.AppendLine(string.Format("{0}", TimeStamp.ToString()));
                for (Int32 i = 0; i < datas.Length; i++)
                {
                    for (int j = 0; j < datas[i].DataNumbers; j++)
                    {
                        // Each line holds frequency, real and imaginary adjustment to two
                        // decimals, then the four DAC codes D+re, D-re, D+im, D-im. Here the
                        // adjustment is cast to int, truncating toward zero without a cap, so re
                        // 12.6 gives D+12 where Query gives D+13.
                        str.AppendLine(string.Format("{0:F}, {1:F2}, {2:F2}, {3}, {4}, {5}, {6}", datas[i].Frequencis[j],
                            datas[i].Adjustment[j].re, datas[i].Adjustment[j].im, LoNullingCal.DefaultNulling + (int)datas[i].Adjustment[j].re,
                            LoNullingCal.DefaultNulling - (int)datas[i].Adjustment[j].re,
                            LoNullingCal.DefaultNulling + (int)datas[i].Adjustment[j].im, LoNullingCal.DefaultNulling - (int)datas[i].Adjustment[j].im));
                    }
                }
                writer.Write(str.ToString());
                writer.Close();

            }
            catch (System.Exception)
            {
                // Any failure while building or writing the file surfaces as a plain Exception
                // with this message.
                throw new System.Exception("create file fail!");
            }

        }

        internal void SaveResutl(ReceiverModule receiver)
        {
            try
            {

                LoNullingData[] datas = new LoNullingData[Configuration.Values.Count];
                Configuration.Values.CopyTo(datas, 0);
                System.Collections.Generic.List<double> lofres = new System.Collections.Generic.List<double>();
                System.Collections.Generic.List<double> Iladjusts = new System.Collections.Generic.List<double>();
                System.Collections.Generic.List<double> Qladjusts = new System.Collections.Generic.List<double>();
                for (int i = 0; i < datas.Length; i++)
                {
                    for (int j = 0; j < datas[i].DataNumbers; j++)
                    {
                        lofres.Add(datas[i].Frequencis[j]);
                        Iladjusts.Add((int)(datas[i].Adjustment[j].re));
                        Qladjusts.Add((int)(datas[i].Adjustment[j].im));
                    }
                }
                double[][] datass = new double[3][];
                datass[0] = lofres.ToArray();
                datass[1] = Iladjusts.ToArray();
                datass[2] = Qladjusts.ToArray();

                LoNullingVerify.SaveResults(receiver, datass, false);
            }
            catch (System.Exception)
            {
                throw new System.Exception("create file fail!");

            }
        }



        private void InitializeConfiguration()
        {
            // Only a null Configuration is filled, so data restored by Deserialize is not
            // overwritten with defaults.
            if (Configuration == null)
            {
                NullingIFPathCfg[] cfgs = RxAlignConstant.RxAlignConfiguration.AlignLoNullingCfg.NulingIFPathNormal;
                Configuration = NullingDataFactory.CreateNullingData(cfgs);
            }
        }
        public void ResetDataToDefault()
        {
            // Resets the adjustments of every path in place. Frequencies and DataSet rows are not
            // touched; the rows show the defaults only after they are regenerated, for example by
            // RefreshTables.
            foreach (KeyValuePair<IfFrequencies, LoNullingData> kp in Configuration)
            {
                kp.Value.ResetAdjusetmentToDefault();
            }
        }

        /// <summary>
        /// The order matches the four codes from Query (Ip, In, Qp, Qn), so the values 0 to 3 line
        /// up with those positions.
        /// </summary>
        internal enum LoNullingDACSequenc { LoNullingDACSeqIp, LoNullingDACSeqIn, LoNullingDACSeqQp, LoNullingDACSeqQn };
        #endregion Fix part

        #region Options Classes
        /// <summary>
        ///  AlignmentOptions for the LO nulling.
        /// </summary>
        [Obfuscation(Exclude = true, ApplyToMembers = true)]
        public class LoNullingAlignmentOptions : AlignmentOptionsBase
        {
            /// <summary>
            /// select if path which is align, if wanna to align the all if path,set it to over the limit.
            /// </summary>
            public double SelectIfFreq
            {
                get;
                set;
            }
            
            /// <summary>
            /// create new constructs for the factory align select.
            /// </summary>
            public LoNullingAlignmentOptions()
            {
                // The default equals the number of configured IF paths, which Align clamps to and
                // treats as selecting all paths.
                SelectIfFreq = RxAlignConstant.RxAlignConfiguration.AlignLoNullingCfg.NulingIFPathNormal.Length;
            }
            /// <summary>
            /// whether to save the align result, in the def path.
            /// </summary>
            public bool SaveResult
            {
                get;
                set;
            }
            /// <summary>
            /// In align mode whether open the StepCal avoid the atteun is over the range.
            /// StepCal open is safety, but it will cause a significantly added in the spur stimulus.
            /// </summary>
            public bool OpenStepCal
            {
                get;
                set;
            }

            /// <summary>
            /// if DTS faild, set this to true and retry. 
            /// true: do stepcal at setting an three slope frequency: start freqeuncy, center frequency, and stop frequency.
            /// false: use one frequency as the range(if less than  3.0GHz, it will use 2.5GHz, otherwise is 5.1GHz);
            /// </summary>
            public bool HighStepCalFreq
            {
                get;set;
            }
        }
        #endregion Options Classes

    }
}
