/*
 * Holds the receiver IF slope calibration as one polynomial coefficient store per IF output
 * filter, serializes it with ObjectFormatter, and runs the alignment that fills it. Align builds a
 * frequency plan from the options and hands it to an IfSlopeAlign or IfSlopeVerify measurement.
 * Only in alignment mode does it rewrite the stores, regenerate the data tables and stamp source,
 * time, temperature and version. QueryIfSlope reads the stores back for a filter, frequency and
 * band. The BaseCal table overrides map 1-based table numbers to filters by enum value, so table n
 * belongs to the filter whose value is n minus 1.
 */
namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.Data;
    using Agilent.ModularInstruments;
    using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;
    using System.Reflection;
    using System.IO;
    using Agilent.MimeVia.ModuleDriver.TRxModule.Source;
    using Agilent.MimeVia.ModuleDriver.TRxModule.Receiver;
    using Agilent.ModularInstruments.Core.Settings;
    using Agilent.ModularInstruments.Core.DspLib;
    using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.DownConverter;

    [Serializable()]
    public class IfSlopeCal : BaseCal
    {
        #region IfCorrection Alignment Options

        /// <summary>
        /// Alignment options suitable for IfSlope alignments.  Can be used to customize 
        /// AlignmentMgr progress, logging and abort behavior.
        /// </summary>
        [Obfuscation(Exclude = true, ApplyToMembers = true)]
        public class IfSlopeAlignmentOptions : AlignmentOptionsBase
        {
            /// <summary>
            /// A value of -1 keeps SingleFrequency, SaveResult and LockBand off, because Align acts
            /// only on a positive frequency, a save value of 0 or more, or a lock band above -1.
            /// </summary>
            public IfSlopeAlignmentOptions()
            {
                SelectIfBw = RxAlignConstant.RxAlignConfiguration.IFOutputFilterSum;
                SingleFrequency = -1;
                Plot = -1; SaveResult = -1; TxPower = 0; RxPower = -20;
                LockBand = -1; GetReposne = false; WihtShifIF = false;

                ImageProtect = false;
                UseIfAtt = false;
                UseTemperatureCorrectin = false;
                AverageNumber = 1024;
                SaveOriginal = false;
            }
            /// <summary>
            /// Lists every option on one line for logging.
            /// </summary>
            public override string ToString()
            {
                return string.Format(
                    @"SelectIFBW {0}, SingleFrequency {1}, Plot {2}, SaveResult {3}, TxPower {4}, RxPower {5}, LockBand {6}, GetReponse {7}, WithShifIf {8}, Image {9}, UseIFAtt {10}, useTemp {11}, AVe {12}, saveOri {13}, "
                        , SelectIfBw.ToString(), SingleFrequency, Plot, SaveResult, TxPower, RxPower, LockBand, GetReposne, WihtShifIF, ImageProtect, UseIfAtt, UseTemperatureCorrectin, AverageNumber, SaveOriginal);
            }
            /// <summary>
            /// Read by Align as an index into the configured filter list.
            /// </summary>
            public double SelectIfBw{get;set;}
            public double SingleFrequency { get; set; }
            public double Plot { get; set; }
            public double SaveResult { get; set; }
            public double TxPower { get; set; }
            public double RxPower { get; set; }
            public double LockBand { get; set; }
            public bool GetReposne { get; set; }
            public bool WihtShifIF { get; set; }

            public bool ImageProtect { get; set; }
            public bool UseIfAtt { get; set; }
            public bool UseTemperatureCorrectin { get; set; }

            public double AverageNumber { get; set; }
            public bool SaveOriginal { get; set; }
        }
        #endregion

        [NonSerialized()]
        const int VersionOfData = 2;

        [NonSerialized()]
        static readonly int mCurrentVersion = 3; 

      
        /// <summary>
        /// One IFSlopeXAStyle store per configured IF output filter, created lazily and replaced as
        /// a whole by InitCoefficient.
        /// </summary>
        private Dictionary<IfOutputFilters, PolymialCoefficient> mPolymialCoefficients;

        #region Constructor / Initializers

        internal IfSlopeCal()
            : base()
        {
            InitMajorDatastruction();
        }

        protected override void InitializeProperties()
        {
            Name = "IfSlopeCal";
            ID = 9;
            Version = mCurrentVersion;
            DataSource = CalDataSources.Default;
            TimeStamp = DateTime.Now;

            DataSize = 0;
            Temperature = 0.0;

        }

        protected override void InitializeAlignmentOptions()
        {
            AlignOptions = new IfSlopeAlignmentOptions();
        }


        protected override void InitializeNonSerializedObjects()
        {
            m_dataSet = null;
        }

        protected override void InitializeOptionalFields()
        {
            InitMajorDatastruction();
        }

        /// <summary>
        /// Builds the stores only when they are absent, so repeated calls keep existing data.
        /// </summary>
        private void InitMajorDatastruction()
        {
            if (mPolymialCoefficients == null)
                InitCoefficient(RxAlignConstant.RxAlignConfiguration.IFSlopeAdditionalCfg.Filters);
        }
        #endregion

       
        #region Fuction

        /// <summary>
        /// Discards all existing coefficients and creates an empty IFSlopeXAStyle for each filter;
        /// a filter listed twice ends up with a single entry.
        /// </summary>
        private void InitCoefficient(IfOutputFilters[] filters)
        {
            mPolymialCoefficients = new Dictionary<IfOutputFilters, PolymialCoefficient>();
            for (int i = 0; i < filters.Length; i++)
                mPolymialCoefficients[filters[i]] = new IFSlopeXAStyle();
        }

   


        /// <summary>
        /// Breaking when the running code is at version 3 or later and the saved data is older (3
        /// against 2 gives true, 3 against 3 gives false), or when version 1 code meets data saved
        /// by any later version.
        /// </summary>
        internal override bool IsBreakingVersionDifference(int currentVersion, int savedFileVersion)
        {
            if ((currentVersion >= mCurrentVersion) && (savedFileVersion < mCurrentVersion))
            {
                return true;
 
            }
            //rollback to old version before the datatable is closed
            if ((currentVersion == 1) && (savedFileVersion > 1))
            {
                return true;
            }

            return false;
        }

        internal override byte[] Serialize()
        {
            byte[] byteArray = null;

            MemoryStream ms = new MemoryStream();
            ObjectFormatter.Serialize(ms, this);
            byteArray = ms.ToArray();

            return byteArray;
        }

          /// <summary>
          /// Any exception is swallowed. The result is null if the formatter fails or the payload
          /// is not an IfSlopeCal, and is the object already read if a later step fails. Data older
          /// than version 3 keeps no coefficients and is marked as default-sourced before
          /// OnDeserialized runs.
          /// </summary>
          internal static IfSlopeCal Deserialize(byte[] data)
        {
            IfSlopeCal BoardCalData = null;
        
            MemoryStream ms = new MemoryStream(data);
            try
            {
                BoardCalData = ObjectFormatter.Deserialize(ms) as IfSlopeCal;
                if (BoardCalData != null)
                {
                    if (BoardCalData.Version < mCurrentVersion)
                    {
                        BoardCalData.InitCoefficient(RxAlignConstant.RxAlignConfiguration.IFSlopeAdditionalCfg.Filters);
                        BoardCalData.DataSource = CalDataSources.Default;
                    }
                    BoardCalData.OnDeserialized();
                }
            }
            catch { }

            return BoardCalData;
        }
        #endregion

        #region IIfSlopeCal Members
        /// <summary>
        /// Splits the queried array into slope (element 0) and curve (element 1, or 0 when only one
        /// value exists).
        /// </summary>
        public void QueryIfSlope(IfOutputFilters filter,double frequency, int band, out double slope, out double curve)
        {
            double[] col = QueryIfSlope(filter,frequency, band);
            slope = col[0];
            curve = col.Length > 1 ? col[1] : 0;
        }

        /// <summary>
        /// An unknown filter and a null query result both yield a one-element array holding 0, so
        /// the result is never null.
        /// </summary>
        public double[] QueryIfSlope(IfOutputFilters filter, double frequency, int band)
        {
            double[] col = null;
            if (mPolymialCoefficients.ContainsKey(filter))
                col = mPolymialCoefficients[filter].Query(frequency, band);

            if (col == null)
                col = new double[1];
            return col;
        }
        #endregion

        #region BaseCal Ovrrides Interface

        /// <summary>
        /// Resets each table by its 1-based number, which ResetTable maps back to a filter.
        /// </summary>
        protected override bool ResetTables()
        {
            if (m_dataSet.Tables != null)
            {
                for (int i = 0; i < m_dataSet.Tables.Count; i++)
                    ResetTable(i + 1);
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// Clears the table rows and restores the matching coefficient store to its defaults;
        /// returns false when the table or the filter's store is missing.
        /// </summary>
        protected override bool ResetTable(int tableNumber)
        {
            int index = tableNumber - 1;
            if (m_dataSet.Tables != null && m_dataSet.Tables[index] != null && mPolymialCoefficients.ContainsKey(IndexToIfoutputFilter(index)))
            {            
                m_dataSet.Tables[index].Rows.Clear();
                mPolymialCoefficients[IndexToIfoutputFilter(index)].ResetToDefault();
                return true;
            }
            else
                return false;

        }

        /// <summary>
        /// Rebuilds the data set from scratch: one table per store, named after the filter and
        /// tagged with TableNumber equal to the enum value plus 1. Each table holds every value of
        /// the store's mLists in a single column.
        /// </summary>
        protected override void GenerateTables()
        {
            base.GenerateTables();
            m_dataSet.Tables.Clear();
            foreach (KeyValuePair<IfOutputFilters, PolymialCoefficient> i in mPolymialCoefficients)
            {
                DataTable t = m_dataSet.Tables.Add(Enum.GetName(typeof(IfOutputFilters), i.Key));
                t.ExtendedProperties.Add("TableNumber", IfoutputFilterToIndex(i.Key) + 1);
                t.Columns.Add("Coeffients", typeof(double));
                foreach (double d in i.Value.mLists)
                    t.Rows.Add(d);
            }
        }

        /// <summary>
        /// Finds the table whose TableNumber matches, appends a zero placeholder row to it, and
        /// passes the value to that filter's store. The return reflects only the store update, so
        /// it is also false when no table matches.
        /// </summary>
        protected override bool UpdateSingleValueFromTables(int tableNumber, int rowNumber, int ColumnNumber, double value)
        {
            bool Isok = false;
            foreach (DataTable oneTable in m_dataSet.Tables)
            {
                if (tableNumber == (int)oneTable.ExtendedProperties["TableNumber"])
                {
                    int index = tableNumber - 1;
                    oneTable.Rows.Add(0);
                    if (mPolymialCoefficients.ContainsKey(IndexToIfoutputFilter(index)))
                        Isok = mPolymialCoefficients[IndexToIfoutputFilter(index)].UpdateSingleValue(value);
                }
            }
            return Isok;
        }

        /// <summary>
        /// Same lookup as the single-value update, adding one placeholder row and handing the whole
        /// row to the store.
        /// </summary>
        protected override bool UpdateSingleRowFromTables(int tableNumber, int rowNumber, object[] values)
        {
            bool Isok = false;
            foreach (DataTable oneTable in m_dataSet.Tables)
            {
                if (tableNumber == (int)oneTable.ExtendedProperties["TableNumber"])
                {
                    int index = tableNumber - 1;
                    oneTable.Rows.Add(0);
                    if (mPolymialCoefficients.ContainsKey(IndexToIfoutputFilter(index)))
                        Isok = mPolymialCoefficients[IndexToIfoutputFilter(index)].UpdateSingleRows(values);
                }
            }
            return Isok;
        }

        /// <summary>
        /// Adds one zero placeholder row per supplied value before handing the column to the
        /// matching store.
        /// </summary>
        protected override bool UpdateSingleColumnFromTables(int tableNumber, int ColumnNumber, double[] values)
        {
            bool Isok = false;
            foreach (DataTable oneTable in m_dataSet.Tables)
            {
                if (tableNumber == (int)oneTable.ExtendedProperties["TableNumber"])
                {
                    int index = tableNumber - 1;
                    for (int i = 0; i < values.Length; i++) oneTable.Rows.Add(0);
                    if (mPolymialCoefficients.ContainsKey(IndexToIfoutputFilter(index)))
                        Isok = mPolymialCoefficients[IndexToIfoutputFilter(index)].UpdateSingleColumn(values);
                }
            }
            return Isok;
        }
        #endregion

        #region Alignment

        /// <summary>
        /// Expects resources[0] to be the receiver and resources[1] the source. ValidationMode 0
        /// measures new coefficients with IfSlopeAlign and is the only mode that changes stored
        /// data; other modes verify with IfSlopeVerify. eventArgs.Status becomes Error on a failed
        /// measurement or any exception, and Cancel when the manager requests cancellation.
        /// Progress always ends at 100.
        /// </summary>
        [AlignmentMethod("IF Slope Alignment", 10u)]
        [Obfuscation(Exclude = true)]
        public void Align(AlignMgr exec, object[] resources, AlignmentOptionsBase options, AlignDoneStatusEventArgs eventArgs)
        {
            ReceiverModule receiver = resources[0] as ReceiverModule;
            SourceModule source = resources[1] as SourceModule;
            IfSlopeAlignmentOptions alignOptions = options as IfSlopeAlignmentOptions;
            try
            {
                IfSlopeBase slope = null;
                if (alignOptions.ValidationMode == 0)
                    slope = new IfSlopeAlign(source, receiver);
                else
                    slope = new IfSlopeVerify(source, receiver);
                slope.exec = exec;
                slope.Plot = (int)alignOptions.Plot;
                slope.SourceRFChannelDefault = false;
                slope.Save = (int)alignOptions.SaveResult;
                // File names for saved results use the measurement's header, so verification
                // output goes under its own Verify name.
                slope.Pather = pather(receiver, slope.Header);
                slope.theCal = this;
                slope.RxPower = alignOptions.RxPower;
                slope.TxPower = alignOptions.TxPower;
                slope.GotResponse = alignOptions.GetReposne;
                slope.WithShifIF = alignOptions.WihtShifIF;
                slope.UseExtraIFatt = alignOptions.UseIfAtt;
                slope.UseTemperatureCorrection = alignOptions.UseTemperatureCorrectin;
                slope.AverageNumber = (int)alignOptions.AverageNumber;
                // SaveOriginal only dumps the current coefficients to CSV and returns without
                // measuring; the finally block still reports full progress.
                if (alignOptions.SaveOriginal)
                {
                    WriteCoeToCsv(receiver);
                    return;
                }

                bool allFilters = false;
                // An index at or beyond the filter list length switches to all filters; with three
                // filters, an index of 3 or more selects every configured filter.
                int filterIndex = (int)alignOptions.SelectIfBw;
                if (filterIndex >= RxAlignConstant.RxAlignConfiguration.IFSlopeAdditionalCfg.Filters.Length)
                {
                    filterIndex = RxAlignConstant.RxAlignConfiguration.IFSlopeAdditionalCfg.Filters.Length;
                    allFilters = true;
                }
                else
                    allFilters = false;

                AlignmentDatabuilder builder = new AlignmentDatabuilder();
                Dictionary<IfOutputFilters, BandsAlignmentData> frequencies = new Dictionary<IfOutputFilters, BandsAlignmentData>();
                // Three frequency plans: a positive SingleFrequency measures only that frequency,
                // ValidationMode 2 measures only 2.1 GHz, and otherwise each filter gets its full
                // configured plan up to MaxAlignFrequency.
                if (alignOptions.SingleFrequency > 0)
                {
                    int band = DownConverterSubModule.FrequencyBand(alignOptions.SingleFrequency, alignOptions.ImageProtect);
                    // A LockBand above -1 overrides the band derived from the frequency: LockBand
                    // 2 forces band 2, while -1 keeps the computed band.
                    band = (int)alignOptions.LockBand > -1 ? (int)alignOptions.LockBand : band;
                    if (allFilters)
                    {
                        foreach (KeyValuePair<IfOutputFilters, IFSlopeAdditionalCfgSingle> cfg in RxAlignConstant.RxAlignConfiguration.IFSlopeAdditionalCfg.Configuration)
                            frequencies[cfg.Key] = builder.Build(alignOptions.SingleFrequency, band);
                    }
                    else
                        frequencies[RxAlignConstant.RxAlignConfiguration.IFSlopeAdditionalCfg.Filters[filterIndex]] = builder.Build(alignOptions.SingleFrequency, band);
                    // In single-frequency runs, a save setting of 0 or more asks the measurement
                    // for extra saved output.
                    if (alignOptions.SaveResult >= 0)
                        slope.SaveMore = true;
                }
                else if (alignOptions.ValidationMode == 2)
                {
                    int band = DownConverterSubModule.FrequencyBand(2.1e9, alignOptions.ImageProtect);
                    band = (int)alignOptions.LockBand > -1 ? (int)alignOptions.LockBand : band;
                    if (allFilters)
                    {
                        foreach (KeyValuePair<IfOutputFilters, IFSlopeAdditionalCfgSingle> cfg in RxAlignConstant.RxAlignConfiguration.IFSlopeAdditionalCfg.Configuration)
                            frequencies[cfg.Key] = builder.Build(2.1e9, band);
                    }
                    else
                        frequencies[RxAlignConstant.RxAlignConfiguration.IFSlopeAdditionalCfg.Filters[filterIndex]] = builder.Build(2.1e9, band);
                }
                else
                {
                    bool verify = alignOptions.ValidationMode != 0;
                    if (allFilters)
                    {
                        foreach (KeyValuePair<IfOutputFilters, IFSlopeAdditionalCfgSingle> cfg in RxAlignConstant.RxAlignConfiguration.IFSlopeAdditionalCfg.Configuration)
                            frequencies[cfg.Key] = builder.Build(cfg.Value.BuildConfiguration, receiver.DownConverter.HWDownConverter.ReceiverBandSettings, verify, RxAlignConstant.RxAlignConfiguration.IFSlopeAdditionalCfg.MaxAlignFrequency, verify);
                    }
                    else
                        frequencies[RxAlignConstant.RxAlignConfiguration.IFSlopeAdditionalCfg.Filters[filterIndex]] = builder.Build(RxAlignConstant.RxAlignConfiguration.IFSlopeAdditionalCfg.Configuration[IndexToIfoutputFilter(filterIndex)].BuildConfiguration, receiver.DownConverter.HWDownConverter.ReceiverBandSettings, verify, RxAlignConstant.RxAlignConfiguration.IFSlopeAdditionalCfg.MaxAlignFrequency, verify);
                }

                // Filter settings are passed for every configured filter, even when only one
                // filter is in the frequency plan.
                Dictionary<IfOutputFilters, IFSlopeFilterConfigure> filterConfigure = new Dictionary<IfOutputFilters, IFSlopeFilterConfigure>();
                foreach (KeyValuePair<IfOutputFilters, IFSlopeAdditionalCfgSingle> cfg in RxAlignConstant.RxAlignConfiguration.IFSlopeAdditionalCfg.Configuration)
                    filterConfigure[cfg.Key] = cfg.Value.FilterCfg;
                slope.FilterConfigure = filterConfigure;
                slope.IfFilter2IndexMethod = new IfoutputFilterToIndexMethods(IfoutputFilterToIndex);
                exec.ReportProgress(0);
                slope.FrequenciesConfigure = frequencies;
                // The result is indexed by filter enum value, then band, then frequency, then
                // coefficient, which is the shape WriteCoefficient walks.
                double[][][][] coefficients = slope.Measurement(RxAlignConstant.RxAlignConfiguration.IFOutputFilterSum);
                string message = string.Empty;
                if (!exec.CancellationPending)
                {
                    if (slope.Status)
                    {
                        if (alignOptions.ValidationMode == 0)
                        {
                            // Stores are emptied first so the new values replace earlier data
                            // instead of being appended; filters absent from the plan are left
                            // empty.
                            InitCoefficient(RxAlignConstant.RxAlignConfiguration.IFSlopeAdditionalCfg.Filters);
                            foreach (KeyValuePair<IfOutputFilters, BandsAlignmentData> item in frequencies)
                                WriteCoefficient(item.Value, mPolymialCoefficients[item.Key], coefficients[IfoutputFilterToIndex(item.Key)]);
                            GenerateTables();
                            DataSource = CalDataSources.Align;
                            TimeStamp = DateTime.Now;
                            Temperature = receiver.Temperature;
                            // Raises the version to 3 when it is older, and never lowers a newer
                            // one.
                            Version = Version < mCurrentVersion ? mCurrentVersion : Version;
                        }
                    }
                    else
                    {
                        eventArgs.Status = AlignDoneStatusEnum.Error;
                        message += slope.Information;
                    }
                }
                else
                {
                    eventArgs.Status = AlignDoneStatusEnum.Cancel;
                    message += "Alignment have been Cancelled!";
                }
                // Failure and cancellation messages are logged as warnings on the receiver.
                if (message != string.Empty)
                    ((SettingsBase)receiver).ErrorLog.AddWarning(message);
            }
            catch (Exception e)
            {
                eventArgs.Status = AlignDoneStatusEnum.Error;
                exec.UpdateDataTab(this, StatusMessageFilterLevels.Off, new string[] { string.Format("Alignment error! errormessage is {0}", e.Message) });
            }
            finally
            {
                exec.ReportProgress(100);
            }
        }

        /// <summary>
        /// Writes a leading -2 value only when the band count matches the coefficient block count,
        /// then writes each band in order.
        /// </summary>
        private void WriteCoefficient(BandsAlignmentData bandData, PolymialCoefficient coefficient, double[][][] bandCoe)
        {
            if (bandData != null && coefficient != null && bandCoe != null && bandData.AlignDataList.Count == bandCoe.Length)
                coefficient.UpdateSingleValue(-2);
            for (int i = 0; i < bandData.AlignDataList.Count; i++)
                WriteCoefficient(bandData.AlignDataList[i], coefficient, bandCoe[i]);
        }

        /// <summary>
        /// Skipped entirely unless there is one coefficient set per frequency. Each frequency
        /// becomes a record of band, frequency, value count and the values: band 1 at 2.1e9 with
        /// coefficients a, b, c writes 1, 2.1e9, 3, a, b, c.
        /// </summary>
        private void WriteCoefficient(SingleBandAlignmentData bandData, PolymialCoefficient coefficient, double[][] bandCoe)
        {
            if (coefficient != null && bandData != null && bandCoe != null && bandData.Frequencies.Length == bandCoe.Length)
            {
                for (int i = 0; i < bandData.Frequencies.Length; i++)
                {
                    coefficient.UpdateSingleValue(bandData.Band);
                    coefficient.UpdateSingleValue(bandData.Frequencies[i]);
                    coefficient.UpdateSingleValue(bandCoe[i].Length);
                    for (int j = 0; j < bandCoe[i].Length; j++)
                        coefficient.UpdateSingleValue(bandCoe[i][j]);
                }
            }
        }

        /// <summary>
        /// Table numbers elsewhere are this value plus 1.
        /// </summary>
        private int IfoutputFilterToIndex(IfOutputFilters filter)
        {
            return (int)filter;
        }

        private IfOutputFilters IndexToIfoutputFilter(int index)
        {
            return (IfOutputFilters)index;
        }

        /// <summary>
        /// Gives CSV file names under an IfSlope directory labelled with the given header and the
        /// receiver temperature.
        /// </summary>
        private IGetFileNameWithLocalPath pather(ReceiverModule receiver, string hearder)
        {
            return new GetFileNameWithLocalPath()
            {
                DirectoryCreator = new AlignmentDataSaverDirectoryCreator(receiver.TransceiverModule, false, "IfSlope", hearder, true, receiver.Temperature),
                SufixName = "csv"
            };
        }

        /// <summary>
        /// Writes one CSV per filter under an Original directory, using the filter name as the file
        /// name and the store's string form as the contents.
        /// </summary>
        private void WriteCoeToCsv(ReceiverModule receiver)
        {
            GetFileNameWithLocalPath filePather = new GetFileNameWithLocalPath();
            filePather.DirectoryCreator = new AlignmentDataSaverDirectoryCreator(receiver.TransceiverModule, false, "IfSlope", "Original", true, receiver.Temperature);
            filePather.SufixName = "csv";
            foreach (KeyValuePair<IfOutputFilters, PolymialCoefficient> item in mPolymialCoefficients)
            {
                string fileName = filePather.FileName(item.Key.ToString());
                DataSaveUtil.Save(fileName, item.Value.GetValuesAsString());
            }
        }
        #endregion
    }
}
