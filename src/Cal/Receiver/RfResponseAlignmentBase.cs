/*
 * Holds a receiver RF response calibration as a list of FEGain states, each a list of
 * band/frequency/amplitude points, and mirrors it into DataTables in m_dataSet for viewing and
 * editing. Subclasses supply the table-number range, table names, the number of reference states
 * and a mapping from list position to cal-data state. Table edits find the DataTable by its
 * "TableNumber" extended property, map that number to a position in AlignData and write the change
 * into both the point list and the table. Align wires receiver and source modules into a
 * configured aligner, runs it, then merges, compares or only exports the measured data depending
 * on the options. After merging it stamps source, time and temperature and rebuilds the tables.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Data;
using Agilent.MimeVia.ModuleDriver.TRxModule;
using Agilent.MimeVia.ModuleDriver.TRxModule.Receiver;
using Agilent.CalTest.Common;
using Agilent.MimeVia.ModuleDriver.Core;


using A = Agilent.MimeVia.ModuleDriver.TRxModule;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;
using Agilent.SA.Instrument;
using Agilent.MimeVia.ModuleDriver.TRxModule.Modules.Cal.Receiver;
using Agilent.MimeVia.ModuleDriver.TRxModule.Source;
using Agilent.Instrument;
using Agilent.MimeVia.ModuleDriver.Core.License;
using Agilent.MimeVia.ModuleDriver.Core.License.Module;



#endregion
namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    #region RFResponse alignment
    [Serializable]
    public abstract class RfResponseAlignmentBase : BaseCal
    {       
        #region abstract property 
        /// <summary>
        /// Number of reference FE gain states; default creation and table generation both use it,
        /// and GenerateTables reads that many entries from AlignData.
        /// </summary>
        protected abstract short FEGainStates_Refer_NUMBER { get; }
        protected abstract bool IsFast { get; }
        protected abstract short m_FEGainStates_NUMBER { get; }
        /// <summary>
        /// Inclusive upper bound of table numbers that GetTable accepts.
        /// </summary>
        protected abstract short m_TABLE_NUMBER_MAX { get; }
        /// <summary>
        /// Inclusive lower bound of accepted table numbers; table number minus this value gives the
        /// AlignData position.
        /// </summary>
        protected abstract short m_TABLE_NUMBER_MIN { get; }
        #endregion

        #region abstract methods  

        /// <summary>
        /// Name of the DataTable created for the reference state at position index.
        /// </summary>
        protected abstract string GetTableName(int index);

        /// <summary>
        /// Called by Align after new cal data is stored, so a subclass can reset data on the
        /// receiver that depends on this alignment.
        /// </summary>
        protected abstract void ResetRelativeAlignmentData(Agilent.MimeVia.ModuleDriver.TRxModule.Receiver.ReceiverModule receiver);
        #endregion

        #region AlignData
        internal abstract List<FEGain> AlignData { get; set; }
        #endregion
        #region ctor
        /// <summary>
        /// AlignData must be created before SetDefaultValues, which clears it first.
        /// </summary>
        internal RfResponseAlignmentBase()
        {
            InitializeSerializedObjects();
            SetDefaultValues(true);
        }
        #endregion

        #region Abstract members of base class
        /// <summary>
        /// The DataSet is not serialized, so it starts empty and is rebuilt by GenerateTables.
        /// </summary>
        protected override void InitializeNonSerializedObjects()
        {
            m_dataSet = null;
        }
        #endregion

        #region protected override methods of Base class
        /// <summary>
        /// After deserialization a missing AlignData marks old or broken data; it is recreated and
        /// filled with zero defaults.
        /// </summary>
        protected override void InitializeOptionalFields()
        {
            if (DeserializationError())
            {
                InitializeSerializedObjects();
                SetDefaultValues(true);
            }
        }
        #endregion

        #region Private methods of class-Initialize and serialize
        private void InitializeSerializedObjects()
        {
            AlignData = new List<FEGain>();
        }
        internal override byte[] Serialize()
        {
            System.IO.MemoryStream mStrm = new System.IO.MemoryStream();
            ObjectFormatter.Serialize(mStrm, this);
            return mStrm.ToArray();
        }
        private bool DeserializationError()
        {
            return (AlignData == null);
        }
        /// <summary>
        /// Replaces all states with defaults built from m_TABLE_NUMBER_MIN and
        /// FEGainStates_Refer_NUMBER. toZeros is passed both to pick the frequency list and to
        /// decide whether the amplitudes are zero.
        /// </summary>
        public void SetDefaultValues(bool toZeros)
        {
            AlignData.Clear();
            RfResponseFeGainTableUtil.CreateDefaultFeGainTable(AlignData, m_TABLE_NUMBER_MIN, FEGainStates_Refer_NUMBER, FrequencyListUtil.GetFrequencyList(toZeros), toZeros, IsFast, 0);
        }
        #endregion 

        #region Generate tables and power range
        /// <summary>
        /// The base call runs first; then all tables are dropped and one table per reference state
        /// is rebuilt from AlignData.
        /// </summary>
        protected override void GenerateTables()
        {
            base.GenerateTables();
            m_dataSet.Tables.Clear();
            GenerateFactoryReferenceAlignmentTable(m_dataSet, AlignData);
        }
        #endregion

        #region override public methods-ResetTable/ResetTables/Update
        /// <summary>
        /// Returns false for a table number outside the min..max range and changes nothing.
        /// Otherwise that single state is rebuilt with zeroed defaults and the DataSet is refilled;
        /// e.g. with min 5, table 7 resets AlignData[2].
        /// </summary>
        protected override bool ResetTable(int tableNumber)
        {
            List<FEGain> listFEGainStates;
            int index;
            GetTable(tableNumber, out listFEGainStates, out index);
            if (listFEGainStates == null)
            {
                return false;
            }
            RfResponseFeGainTableUtil.CreateDefaultFeGainState(listFEGainStates, index, tableNumber, FrequencyListUtil.GetFrequencyList(true), true, IsFast,0);
            RfResponseUtility.FillOutTable(listFEGainStates, m_dataSet);
            return true;
        }

        /// <summary>
        /// Unlike the constructor, this passes false, so the defaults come from the non-zero path
        /// before the DataSet is refilled.
        /// </summary>
        protected override bool ResetTables()
        {
            SetDefaultValues(false);
            RfResponseUtility.FillOutTable(AlignData, m_dataSet);
            return true;
        }
        /// <summary>
        /// Writes one value per row into column columnNumber of the table whose TableNumber
        /// matches, with row i taking values[i]. The result is false only when no table matches.
        /// Each table's ExtendedProperties must hold an int "TableNumber", or the cast throws.
        /// </summary>
        protected override bool UpdateSingleColumnFromTables(int tableNumber, int columnNumber, double[] values)
        {
            bool bStatus = false;
            List<Point> listPoints;
            foreach (DataTable table in m_dataSet.Tables)
            {
                if (tableNumber == (int)(table.ExtendedProperties["TableNumber"]))
                {
                    // A scratch state holding the new column values is passed to AddFEGainToList,
                    // which supplies the stored point list to edit.
                    FEGain FEGainState = new FEGain();
                    FEGainState.PointList = new List<Point>();
                    Point _point = new Point();
                    for (int i = 0; i < values.Length; ++i)
                    {
                        RfResponseUtility.GeneratePoint(ref _point, columnNumber, Convert.ToSingle(values[i]));
                        _point.index = i;
                        FEGainState.PointList.Add(_point);

                    }
                    FEGainState.tablenumber = tableNumber;
                    // If the table number is out of range or no point list is returned, the scan
                    // stops and true is still returned.
                    if (!CheckTableNumber(out listPoints, tableNumber, FEGainState))
                    {
                        bStatus = true;
                        break;
                    }
                    Point point = new Point();                   
                    for (int i = 0; i < values.Length; ++i)
                    {
                        // Starts from the stored point at row i, so only the edited column changes
                        // before AddPoint writes it back to the list and the DataTable.
                        RfResponseUtility.CheckPoint(listPoints, i, out point);
                        RfResponseUtility.GeneratePoint(ref point, columnNumber, Convert.ToSingle(values[i]));
                        point.index = i;
                        RfResponseUtility.AddPoint(ref listPoints, i, point, table);
                    }
                    bStatus = true;
                }
            }
            return bStatus;
        }

        /// <summary>
        /// values must hold at least three items, read as band, frequency and amplitude; the whole
        /// row at rowNumber is replaced. Matching and return value follow
        /// UpdateSingleColumnFromTables.
        /// </summary>
        protected override bool UpdateSingleRowFromTables(int tableNumber, int rowNumber, object[] values)
        {
            bool bStatus = false;
            List<Point> listPoints;
            foreach (DataTable table in m_dataSet.Tables)
            {
                if (tableNumber == (int)(table.ExtendedProperties["TableNumber"]))
                {
                    FEGain FEGainState = new FEGain();
                    FEGainState.PointList = new List<Point>();
                    Point _point = new Point();
                    _point.band = Convert.ToInt32(values[0]);
                    _point.frequency = Convert.ToDouble(values[1]);
                    _point.amp = Convert.ToDouble(values[2]);
                    _point.index = rowNumber;
                    FEGainState.PointList.Add(_point);
                    FEGainState.tablenumber = tableNumber;
                    if (!CheckTableNumber(out listPoints, tableNumber, FEGainState))
                    {
                        bStatus = true;
                        break;
                    }
                    Point point = new Point();
                    RfResponseUtility.CheckPoint(listPoints, rowNumber, out point);
                    point.band = Convert.ToInt32(values[0]);
                    point.frequency = Convert.ToDouble(values[1]);
                    point.amp = Convert.ToDouble(values[2]);
                    point.index = rowNumber;
                    RfResponseUtility.AddPoint(ref listPoints, rowNumber, point, table);
                    bStatus = true;
                }
            }
            return bStatus;
        }

        /// <summary>
        /// Changes one cell: the stored point at rowNumber is fetched, the column set by
        /// columnNumber is overwritten with value, and the point is written back to the list and
        /// table.
        /// </summary>
        protected override bool UpdateSingleValueFromTables(int tableNumber, int rowNumber, int columnNumber, double value)
        {
            bool bStatus = false;
            List<Point> listPoints;
            foreach (DataTable table in m_dataSet.Tables)
            {
                if (tableNumber == (int)(table.ExtendedProperties["TableNumber"]))
                {
                    FEGain FEGainState = new FEGain();
                    FEGainState.PointList = new List<Point>();
                    Point _point = new Point();
                    RfResponseUtility.GeneratePoint(ref _point, columnNumber, Convert.ToSingle(value));
                    _point.index = rowNumber;
                    FEGainState.PointList.Add(_point);
                    FEGainState.tablenumber = tableNumber;
                    if (!CheckTableNumber(out listPoints, tableNumber, FEGainState))
                    {
                        bStatus = true;
                        break;
                    }
                    Point point = new Point();                   
                    RfResponseUtility.CheckPoint(listPoints, rowNumber, out point);
                    RfResponseUtility.GeneratePoint(ref point, columnNumber, Convert.ToSingle(value));
                    RfResponseUtility.AddPoint(ref listPoints, rowNumber, point, table);
                    bStatus = true;
                }
            }
            return bStatus;
        }
        #endregion

        #region private methods

        /// <summary>
        /// ListPoints stays null and the result is false when the table number is out of range;
        /// otherwise the lookup is left to AddFEGainToList.
        /// </summary>
        private bool CheckTableNumber(out List<Point> ListPoints, int tableNumber, FEGain FEGainState)
        {
            List<FEGain> listFEGainStates;
            int index;
            GetTable(tableNumber, out listFEGainStates, out index);
            ListPoints = null;
            if (listFEGainStates == null)
            {
                return false;
            }
            return RfResponseUtility.AddFEGainToList(listFEGainStates, FEGainState, out ListPoints);
        }

        /// <summary>
        /// Needs AlignData to hold at least FEGainStates_Refer_NUMBER entries, since entries
        /// 0..count-1 are indexed directly.
        /// </summary>
        private void GenerateFactoryReferenceAlignmentTable(DataSet dataSet, List<FEGain> ListFEGain)
        {
            string strName = "";
            for (int i = 0; i < FEGainStates_Refer_NUMBER; ++i)
            {
                strName = GetTableName(i);
                RfResponseUtility.GenerateTable(m_dataSet, strName, ListFEGain[i]);
            }
            RfResponseUtility.FillOutTable(ListFEGain, dataSet);
        }

        /// <summary>
        /// Every accepted number maps into the single AlignData list; e.g. min 5, max 12, table 9
        /// gives index 4, while table 13 gives a null list and index 0.
        /// </summary>
        private void GetTable(int tableNumber, out List<FEGain> ListFEGain, out int feGainIndex)
        {
            ListFEGain = null;
            feGainIndex = 0;
            if ((tableNumber >= m_TABLE_NUMBER_MIN) && (tableNumber <= m_TABLE_NUMBER_MAX))
            {
                ListFEGain = AlignData;
                feGainIndex = tableNumber - m_TABLE_NUMBER_MIN;
            }
            return;
        }
        #endregion

        #region Align(A New Way)
        /// <summary>
        /// resources[0] must be the receiver module and resources[1] the source module.
        /// Verification mode returns at once without touching AlignData or eventArgs.
        /// </summary>
        public virtual void Align(AlignMgr exec, Object[] resources, AlignmentOptionsBase options, AlignDoneStatusEventArgs eventArgs)
        {
            if (options.ValidationMode == ValidationModeEnum.Verification)
            {
                return;
            }
            RfResponseAlignmentOptionsBase opt = (options as RfResponseAlignmentOptionsBase)
                ;
            Agilent.MimeVia.ModuleDriver.TRxModule.Receiver.ReceiverModule receiverModule = resources[0] as Agilent.MimeVia.ModuleDriver.TRxModule.Receiver.ReceiverModule;
            Agilent.MimeVia.ModuleDriver.TRxModule.Source.SourceModule sourceModule = resources[1] as Agilent.MimeVia.ModuleDriver.TRxModule.Source.SourceModule;
            // Exporting the original data writes the current AlignData and returns before any
            // measurement, leaving eventArgs.Status unset.
            if (opt.ExportOriginalCalData)
            {
                WriteFeGainStateDataToCSV(receiverModule, "OriCalData",AlignData);
                return;
            }
            bool isCalMode = (opt.ValidationMode == ValidationModeEnum.Normal);
            // The aligner configuration is looked up by this calibration's Name; without it the
            // status becomes Error and nothing is measured.
            RFResponseAlignmentConfigrationUnitCollection rfResAlignCfg = RxAlignConstant.RxAlignConfiguration.RfResponseAdditionalCfg.Configuration[this.Name];
            if (rfResAlignCfg == null)
            {
                eventArgs.Status = AlignDoneStatusEnum.Error;
                exec.UpdateDataTab(this, StatusMessageFilterLevels.Off, new String[] { "Alignment Error! "+"aligcfg is null " });
                return;
            }
            else 
            {
                // CSV label; ResponseTest wins over the mode, then any non-Normal mode gives
                // CalDataVerify, e.g. ResponseTest with Normal mode gives "ResponseTest".
                string str = (opt.ResponseTest ? "ResponseTest" : (opt.ValidationMode != ValidationModeEnum.Normal ? "CalDataVerify" : "CalData"));
                //factory of all rxAligner-------RxFactoryAlignerBuilder
                RxFactoryAlignerBuilder rxAlignerFactory = new RxFactoryAlignerBuilder();
                // The factory builds the alignment from configuration and options, and the aligner
                // holding the modules, executor, this calibration and options is attached before
                // RunAlignment.
                IRxRfResponseAlignment rxRfResAlign = rxAlignerFactory.Create(rfResAlignCfg, opt, this.Name);
                IRxRfResponseAligner rxpwrAlign = new RxResponseAligner();
                rxpwrAlign.Analyzer = receiverModule;
                rxpwrAlign.Source = sourceModule;
                rxpwrAlign.AligMgrExecutor = exec;
                rxpwrAlign.ThisCal = this;
                rxpwrAlign.Options = opt;
                rxRfResAlign.Aligner = rxpwrAlign;
                try
                {
                    // Any exception sets Error and reports the aligner's status and the message;
                    // AlignData is left unchanged.
                    rxRfResAlign.RunAlignment();
                }
                catch (Exception ex)
                {
                    eventArgs.Status = AlignDoneStatusEnum.Error;
                    exec.UpdateDataTab(this, StatusMessageFilterLevels.Off, new String[] { "Alignment Error! " + rxpwrAlign.Status.ToString() + ex.Message });
                    return;
                }

                if (opt.ExportRawCalData)
                {
                    ListFeGainSaveUtil.WriteAllCalDataToCSV(receiverModule, str, rxRfResAlign.CalData, Name, "RawData");
                }
                // Normal mode without ResponseTest merges the measured data into each stored
                // state, using CorrectStateIndex to choose which measured state feeds each
                // AlignData position.
                if (isCalMode&&!opt.ResponseTest)
                {
                    for (int index = 0; index < AlignData.Count; ++index)
                    {
                        ReplaceCalData(AlignData[index], CorrectStateIndex(index), rxRfResAlign.CalData);
                    }
                    if (opt.ExportCalData)
                    {
                        WriteFeGainStateDataToCSV(receiverModule, str, AlignData);
                    }
                    this.DataSource = CalDataSources.Align;
                    this.TimeStamp = DateTime.Now;
                    // Metadata is set only after the merge, so DataSource, TimeStamp and
                    // Temperature describe the newly stored data.
                    this.Temperature = receiverModule.DownConverter.TemperatureQ(1);
                    ResetRelativeAlignmentData(receiverModule);
                    // Tables are rebuilt last so the DataSet shows the merged values.
                    GenerateTables();
                }
                else if (!opt.ResponseTest)
                {
                    List<FEGain> list = new List<FEGain>();
                    for (int index = 0; index < AlignData.Count; ++index)
                    {
                        list.Add(ReadCalDataVerify(AlignData[index], CorrectStateIndex(index), rxRfResAlign.CalData));
                    }
                    //save the caldata verify for debug
                    if (opt.ExportCalData)
                    {
                        WriteFeGainStateDataToCSV(receiverModule, str, list);
                    }
                }
                else
                {
                    // A response test stores nothing; the measured data is only written out when
                    // ExportCalData is set.
                    if (opt.ExportCalData)
                    {
                        ListFeGainSaveUtil.WriteAllCalDataToCSV(receiverModule, str, rxRfResAlign.CalData, Name, "Response");
                    }
                }
                // Complete is set for all three branches, including runs that changed nothing.
                eventArgs.Status = AlignDoneStatusEnum.Complete;
            }
        }
        /// <summary>
        /// Returns a new FEGain of measured minus stored amplitude for each measured point that has
        /// a stored point with the same band and exactly equal frequency. Measured points with no
        /// match are skipped; e.g. measured 10.5 over stored 10.2 gives 0.3. Missing states and the
        /// listed special states return a new FEGain with nothing copied.
        /// </summary>
        public FEGain ReadCalDataVerify(FEGain fegain, int index, Dictionary<string, List<RXAlignCalPoint>> _caldata)
        {
            string indexState = RfResponseUtility.FeGainIndexToStringState(index);
            string[] specialStateArray = new string[] { "32*", "16*", "30*", "28*", "26*", "24*", "22*" };
            FEGain feGai;
            feGai = new FEGain();
            if (_caldata.ContainsKey(indexState) && !specialStateArray.Contains<string>(indexState))
            {
                List<RXAlignCalPoint> caldata = _caldata[indexState];
                feGai.FEGainState = fegain.FEGainState;
                feGai.port = fegain.port;
                feGai.tablenumber = fegain.tablenumber;
                feGai.PointList = new List<Point>();
                if (caldata != null)
                {
                    for (int i = 0; i < caldata.Count; ++i)
                    {
                        int j = fegain.PointList.FindIndex(q => q.band == caldata[i].HWBand && q.frequency == caldata[i].Freq_Hz);
                        if (j < 0)
                        {
                            continue;
                        }
                        Point p = new Point();
                        p.amp = caldata[i].CalValue - fegain.PointList[j].amp;
                        p.band = caldata[i].HWBand;
                        p.frequency = caldata[i].Freq_Hz;
                        feGai.PointList.Add(p);
                    }
                }
            }
            return feGai;
        }
        /// <summary>
        /// Identity by default; subclasses override it to map an AlignData position to the state
        /// index used as a cal-data key.
        /// </summary>
        protected virtual int CorrectStateIndex(int index)
        {
               return index;
        
        }
        protected void WriteFeGainStateDataToCSV(Agilent.MimeVia.ModuleDriver.TRxModule.Receiver.ReceiverModule receiver, String name, List<FEGain> feGainList)
        {
            ListFeGainSaveUtil.WriteFeGainStateDataToCSV(receiver, name, feGainList, Name, "CalData");
        }
        /// <summary>
        /// Replaces the whole point list with the measured points, numbered 0..n-1. The result is
        /// false and the list untouched when the state key is missing or its list is null.
        /// </summary>
        private bool ReadCalData(FEGain fegain, int index, Dictionary<string, List<RXAlignCalPoint>> _caldata)
        {
            string indexState = RfResponseUtility.FeGainIndexToStringState(index);
            bool bStatus = false;
            if (_caldata.ContainsKey(indexState))
            {
                List<RXAlignCalPoint> caldata = _caldata[indexState];
                List<Point> PointList = fegain.PointList;
                int count = 0;
                if (caldata != null)
                {
                    PointList.Clear();
                    for (int i = 0; i < caldata.Count; ++i)
                    {
                        Point p = new Point();
                        p.amp = caldata[i].CalValue;
                        p.band = caldata[i].HWBand;
                        p.frequency = caldata[i].Freq_Hz;
                        p.index = count++;
                        PointList.Add(p);
                    }
                    bStatus = true;
                }
            }
            return bStatus;
        }

        /// <summary>
        /// Merges by band: each stored point whose band appears in the measured data is dropped and
        /// all measured points for that state are added. Points are then sorted by band and
        /// frequency and renumbered 0..n-1. E.g. stored bands 1,2,3 with measured band 2 keep bands
        /// 1 and 3 and take new band 2 points. The result is true only when the state key exists
        /// with a non-null list.
        /// </summary>
        private bool ReplaceCalData(FEGain fegain, int index, Dictionary<string, List<RXAlignCalPoint>> _caldata)
        {
            string indexState = RfResponseUtility.FeGainIndexToStringState(index);
            bool bStatus = false;
            if (_caldata.ContainsKey(indexState))
            {
                List<RXAlignCalPoint> caldata = _caldata[indexState];
                List<Point> PointList = fegain.PointList;
                if (caldata != null)
                {
                    List<int> bands = caldata.Select(p => p.HWBand).ToList().Distinct().ToList();
                    foreach (int band in bands)
                    {
                        PointList.RemoveAll(p => p.band == band);
                    }
                    var replace = new List<Point>();
                    foreach (RXAlignCalPoint item in caldata)
                    {
                        // Index -1 is temporary; every point gets its final index after sorting.
                        replace.Add(new Point() { index = -1, band = item.HWBand, frequency = item.Freq_Hz, amp = item.CalValue });
                    }
                    PointList.AddRange(replace);
                    // Ascending band, then ascending frequency within a band, so indices follow
                    // table row order.
                    PointList.Sort((x, y) => x.band < y.band ? -1 : (x.band > y.band ? 1 : x.frequency.CompareTo(y.frequency)));
                    // Indices are rewritten on an array copy and the list is refilled from it, so
                    // the list ends with the renumbered points.
                    var source = PointList.ToArray();
                    for (int i = 0; i < source.Length; i++)
                    {
                        source[i].index = i;
                    }
                    PointList.Clear();
                    PointList.AddRange(source.ToList());
                    bStatus = true;
                }
            }
            return bStatus;
        }

        #endregion
    }

    #endregion
}
