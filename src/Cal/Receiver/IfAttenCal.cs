/*
 * Keeps the IF attenuator calibration of a receiver as a complex response table indexed by IF
 * path, attenuator step and data point, plus a separate validation copy. Align sweeps the selected
 * IF paths and output filters with a dual-chirp algorithm and stores the result in mResponse for a
 * new alignment, or in mVResponse when validating. SaveResult then passes that result through
 * compare, truncate and limit stages, reports pass/fail and can write CSV files. The Query methods
 * read the table back for an IF frequency, filter and attenuator index, and return defaults while
 * Disable is set. Stale or incomplete serialized data is rebuilt on deserialization, and table
 * editing goes through an IFDataDataSet built by GenerateTables.
 */
using System;
using System.Linq;
using Agilent.ModularInstruments.Core.DspLib;
using Agilent.BasebandStudio.CommonUI;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.DownConverter;
using System.Reflection;
using System.Data;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using Agilent.ModularInstruments;
using Agilent.SA.BackusDsp.Core;
using System.Reflection.Emit;
using Agilent.MimeVia.ModuleDriver.TRxModule.Receiver;
using Agilent.MimeVia.ModuleDriver.TRxModule.Source;


namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    /// <summary>
    /// This class handles the data that is related to the caldata 
    ///  for the IF attenuator cal
    /// </summary>
    [Serializable]
    public class IfAttenCal : BaseCal
    {
        /// <summary>
        /// This class handles the data that is related to the nessary parameter
        /// for the IF attenuator cal's parameter
        /// </summary>
        /// 
        [ObfuscationAttribute(Exclude = true, ApplyToMembers = true)]
        public class IfAttenuatorAlignmentOptions : AlignmentOptionsBase
        {
            /// <summary>
            /// SelectIfBw and SelectIfFreq default to the number of configured filters and paths,
            /// one past the last valid index. Align treats any selection at or above that count as
            /// a request to sweep the whole range.
            /// </summary>
            public IfAttenuatorAlignmentOptions()
            {
                ArbLevel = mDefaultArbLevel;
                SelectIfBw = RxAlignConstant.RxAlignConfiguration.AlignConfiguration.IfOutfilters.Length;
                SelectIfFreq = RxAlignConstant.RxAlignConfiguration.AlignConfiguration.IFPaths.Length;
            }
            /// <summary>
            /// Copied to the algorithm's Plot flag, which controls whether graph updates are sent
            /// during the sweep.
            /// </summary>
            public bool Plot
            {
                get; 
                set; 
            }
            /// <summary>
            /// Align raises any value below 0.05 to 0.05 before it sets up the hardware.
            /// </summary>
            public double ArbLevel
            {
                get; 
                set; 
            }
             /// <summary>
             /// When true, SaveResult writes the raw, truncated and limit results to CSV files as
             /// well as reporting them.
             /// </summary>
             public bool SaveResult
             {
                 get; 
                 set;
             }
            /// <summary>
            /// Index into the configured IF paths, truncated to int by Align; a value at or above
            /// the path count selects every path.
            /// </summary>
            public double SelectIfFreq
            {
                get;
                set;
            }
            /// <summary>
            /// Index into the configured IF output filters; a value at or above the filter count
            /// selects every filter, and Quick validation replaces it with 1.
            /// </summary>
            public double SelectIfBw
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Shared by the options constructor and InitializeAlignmentOptions, so both start from the
        /// same level.
        /// </summary>
        private const double mDefaultArbLevel = 0.5;
        [NonSerialized]
        private static readonly int mCurrentVersion = 3;
        /// <summary>
        /// Measured response sized PathNumber by AttNumber by DataNumber; Align copies a full new
        /// result into it only after an uncancelled, non-validating run.
        /// </summary>
        private IFAttData mResponse;
        /// <summary>
        /// Taken from the global receiver alignment configuration and reloaded after
        /// deserialization if it is null.
        /// </summary>
        private IFAttAdditioanalCFG mAdditionalConfigure;
        /// <summary>
        /// Maps IF frequency and filter pairs to path indices, and supplies filters and center
        /// frequencies; when it is null the response table is rebuilt.
        /// </summary>
        private IRxIFChannels mPathconfiguration;
        
        /// <summary>
        /// The four counts below are filled only by InitializeConfigure from the current
        /// configuration; AttNumber is fixed at 17.
        /// </summary>
        private int PathNumber;
        private int AttNumber;
        private int BWFilterNumber;
        private int IFPathNumber;

        [NonSerialized]
        private const int DataNumber = 1024;

        /// <summary>
        /// Validation results indexed [path][attenuator][point]; paths or steps left null make
        /// QueryResponseValidate fall back to defaults.
        /// </summary>
        [NonSerialized]
        private Complex[][][] mVResponse;
        [NonSerialized]
        private IFDataDataSet mIFAttDataSet;

        /// <summary>
        /// While true, every query returns the default response instead of measured data. Align
        /// sets it for non-validating runs and clears it in its finally block.
        /// </summary>
        internal bool Disable { private get; set; }
        internal IfAttenCal()
        {
        }

        protected override void InitializeProperties()
        {
            Name = "IfAttenuator";
            // ID 5 and the name identify this calibration among the other calibrations derived
            // from BaseCal.
            ID = 5;
            Version = mCurrentVersion;
            DataSource = CalDataSources.Default;
            TimeStamp = DateTime.Now;
            DataSize = 0;
            Temperature = 0.0;
            Disable = false;
        }

        protected override void InitializeAlignmentOptions()
        {
            // The constructor already sets ArbLevel to the same default; the assignment below
            // keeps the two in step.
            IfAttenuatorAlignmentOptions options = new IfAttenuatorAlignmentOptions();
            options.ArbLevel = mDefaultArbLevel;
            AlignOptions = options;
        }

        /// <summary>
        /// Runs after deserialization, when fields that are not serialized may be missing. It
        /// rebuilds the table if the response or path configuration is absent, and reattaches the
        /// center-frequency delegate if it is null.
        /// </summary>
        protected override void InitializeNonSerializedObjects()
        {
            if (mResponse == null || mPathconfiguration == null)
            {
                InitCriticalParameter();
            }
            if (mResponse.IFCenterFrequency == null)
            {
                mResponse.IFCenterFrequency = new GetIFCenterFrequency(GetIFCenterFrequency);
            }
            if (mAdditionalConfigure == null)
            {
                mAdditionalConfigure = RxAlignConstant.RxAlignConfiguration.IFAttAdditionalCfg;
            }
            // Clearing the data set makes the tables be generated again from the current response.
            m_dataSet = null;
        }

        protected override void InitializeOptionalFields()
        {

        }

        /// <summary>
        /// A difference is breaking when data saved before version 3 is loaded by version 3 or
        /// later, or when version 1 code meets newer data. For example, current 3 with saved 2
        /// gives true, and current 3 with saved 3 gives false.
        /// </summary>
        internal override bool IsBreakingVersionDifference(int currentVersion, int savedFileVersion)
        {

            if ((currentVersion >= mCurrentVersion && savedFileVersion < mCurrentVersion) 
                || (currentVersion == 1 && savedFileVersion > 1))
            {
                return true;
            }
            else 
            {
                return false;
            }
        }

        /// <summary>
        /// Serialize this object to get the byte stream
        /// </summary>
        /// <returns>Storage the serialized data</returns>
        internal override byte[] Serialize()
        {
            MemoryStream memStream = new MemoryStream();
            // Writes the whole object, including the response table and path configuration,
            // through the shared ObjectFormatter.
            ObjectFormatter.Serialize(memStream, this);

            return memStream.ToArray();
        }


        /// <summary>
        /// Returns null when the bytes do not hold an IfAttenCal. Data missing its table or
        /// configuration, or older than version 3, is replaced by an empty table and marked as
        /// default-source data before OnDeserialized runs.
        /// </summary>
        internal static IfAttenCal Deserialize(byte[] data)
        {
            MemoryStream stream = new MemoryStream(data);
            IfAttenCal obj2 = ObjectFormatter.Deserialize(stream) as IfAttenCal;
            if (obj2 != null)
            {
                if ((obj2.mResponse == null) || (obj2.mPathconfiguration == null) || (obj2.Version < mCurrentVersion))
                {
                    obj2.InitCriticalParameter();
                    obj2.DataSource = CalDataSources.Default;
                }
                obj2.OnDeserialized();
            }
            return obj2;
        }

        /// <summary>
        /// Returns a clone so callers can change the array, which QueryLogResponse does in place.
        /// When Disable is set, only the attenuator index is used and the path index is ignored.
        /// </summary>
        public Complex[] QueryResponse(IfFrequencies iffreq,IfOutputFilters iffilter,int attenIndex)
        {
            Complex[] resultArray = null;

            int pathIndex = GetPathIndex(iffreq, iffilter);

            if (Disable)
            {
                resultArray = mResponse.QueryDefault(attenIndex);
            }
            else 
            { 
                resultArray = (Complex[])mResponse.Query(pathIndex,attenIndex).Clone();
            }
            return resultArray;
        }

        /// <summary>
        /// Reads the last validation sweep instead of the stored calibration, and falls back to the
        /// default response when no validation data exists for that path and step.
        /// </summary>
        public Complex[] QueryResponseValidate(IfFrequencies iffreq, IfOutputFilters iffilter, int attenIndex)
        {
            Complex[] resultArray = null;

            int pathIndex = GetPathIndex(iffreq, iffilter);

            if (Disable || mVResponse == null || mVResponse[pathIndex] == null || mVResponse[pathIndex][attenIndex] == null)
            {
                resultArray = mResponse.QueryDefault(attenIndex);
            }
            else 
            {
                resultArray = (Complex[])mVResponse[pathIndex][attenIndex].Clone();
            }
            return resultArray;
        }

        /// <summary>
        /// Converts each point to 20·log10 magnitude and phase in degrees, overwriting the cloned
        /// array that QueryResponse returns.
        /// </summary>
        public Complex[] QueryLogResponse(IfFrequencies iffreq, IfOutputFilters iffilter, int attenIndex)
        {
            Complex[] resultArray = QueryResponse(iffreq, iffilter, attenIndex);
            for (int i = 0; i < resultArray.Length; i++)
            {
                resultArray[i] = resultArray[i].Log(Complex.LogBase.dB20, Complex.LogAngle.Degrees);
            }
            return resultArray;
        }

        /// <summary>
        /// Same conversion as QueryLogResponse, applied to the validation data or its default
        /// fallback.
        /// </summary>
        public Complex[] QueryLogResponseValidate(IfFrequencies iffreq, IfOutputFilters iffilter, int attenIndex)
        {
            Complex[] resultArray = QueryResponseValidate(iffreq, iffilter, attenIndex);
            for (int i = 0; i < resultArray.Length; i++)
            {
                resultArray[i] = resultArray[i].Log(Complex.LogBase.dB20, Complex.LogAngle.Degrees);
            }
            return resultArray;
        }

        /// <summary>
        /// Gain of one attenuator step relative to another at a given frequency on one path; while
        /// Disable is set it uses the default table, which takes no frequency or path.
        /// </summary>
        internal double QueryRelativeIfGain(double frequency, IfFrequencies iffreq, IfOutputFilters iffilter, int numeratorIndex, int denominatorIndex)
        {
            double result = 0.0;

            int pathIndex = GetPathIndex(iffreq, iffilter);

            if (Disable)
            {
                result = mResponse.QueryRelativeIfGainDefault(numeratorIndex, denominatorIndex);
            }
            else
            {
                result = mResponse.QueryRelativeIfGain(frequency, pathIndex, numeratorIndex, denominatorIndex);
            }
            return result;
        }

        /// <summary>
        /// IF Attenuator Aligmment 
        /// </summary>
        [AlignmentMethod("IF Attenuator Alignment", 6)]
        [Obfuscation(Exclude = true)]
        public void Align(AlignMgr exec, object[] resources, AlignmentOptionsBase options, AlignDoneStatusEventArgs eventArgs)
        {
            // An options object of another type is replaced with defaults, so all paths and
            // filters are swept at the default ARB level.
            IfAttenuatorAlignmentOptions newOptions = options as IfAttenuatorAlignmentOptions;
            if (newOptions == null)
            {
                newOptions = new IfAttenuatorAlignmentOptions();
            }
            double arbLevel = newOptions.ArbLevel;
            bool validate = newOptions.Validate;
            ValidationModes validationMode = (ValidationModes)newOptions.ValidationMode;
            
            bool needsave = newOptions.SaveResult;
            bool plot = newOptions.Plot;
            double selectIfPath = newOptions.SelectIfFreq;
            double selectBw = newOptions.SelectIfBw;

            // With validation off, the stored table is replaced by an empty one before the sweep,
            // and cached tables and extra configuration are reloaded to match the new sizes.
            if (options.ValidationMode == (int)ValidationModes.Off)
            {
                InitializeConfigure();
                mResponse = new IFAttData(PathNumber, AttNumber, DataNumber, 2);
                mResponse.IFCenterFrequency = new GetIFCenterFrequency(GetIFCenterFrequency);
                // the tables are drawn again from the new response when they are next read
                mIFAttDataSet = null;
                m_dataSet = null;
                mAdditionalConfigure = RxAlignConstant.RxAlignConfiguration.IFAttAdditionalCfg;
            }

            // Quick validation measures only the filter at index 1.
            if (options.ValidationMode == (int)ValidationModes.Quick)
            {
                    selectBw = 1;
            }

            // For example, with 3 IF paths a selection of 1 gives the range 1 to 2 (one path), and
            // a selection of 3 gives 0 to 3 (all paths); the filter range below works the same
            // way.
            int startIfPath = (int)selectIfPath >= IFPathNumber ? 0 : (Int32)selectIfPath;
            int endIfPath = (int)selectIfPath >= IFPathNumber ? IFPathNumber : (Int32)selectIfPath + 1;
            int startFilterType = (int)selectBw >= BWFilterNumber ? 0 : (Int32)selectBw;
            int endFilterType = (int)selectBw >= BWFilterNumber ? BWFilterNumber : (Int32)selectBw + 1;

            ReceiverModule receiver = resources[0] as ReceiverModule;
            SourceModule source = resources[1] as SourceModule;
            ///if ARB Level is below the minimum, alignment algorithm should automatically change 
            /// the ARB level to the minimum
            if (arbLevel < 0.05)
            {
                arbLevel = 0.05;          
            }
            IFAttAlignAlgorithm algorithm = new IFAttAlignAlgorithmDualChirp();

            
            try
            {

                PrintDebugInforArgs pageinfo = new PrintDebugInforArgs(exec, this);
                updateProgressArgs updatepregress = new updateProgressArgs(exec);
                algorithm.PrintDebugInforMethod = new PrintDebugInfor(PrintDebugInfor);
                algorithm.PrintDebugEventArg = pageinfo;
                algorithm.ReportProgressMethod = new UpdateProgress(updateProgress);

                exec.ReportProgress(0);
                // Step count for progress is the end path times the end filter times the
                // attenuator steps. For example, 2 × 4 × 17 gives 136, so each step adds 99/136 ≈
                // 0.73 percent.
                int TotalType = endIfPath * endFilterType * mResponse.AttNumber;
                updatepregress.progress = 0;
                
                updatepregress.progessInter = (99.0 - updatepregress.progress) / TotalType;
                algorithm.PregressArg = updatepregress;

                algorithm.UpdateGraphMethod = new UpdateGraphDelegate(updateGraphicMethod);
                algorithm.Plot = plot;
                // Sized for every path; entries for paths that were not swept stay null.
                Complex[][][] resultData = new Complex[mResponse.PathNumber][][];
                // Disable is the inverse of validate for the whole sweep, so a new alignment does
                // not use the table it is replacing.
                if (validate)
                {
                    Disable = false;
                }
                else 
                {
                    Disable = true;
                }

                for (int tmpIfPathNum = startIfPath; tmpIfPathNum < endIfPath; tmpIfPathNum++)
                {
                    // The hardware is set up again for each IF path. When validating, the
                    // receiver's IF attenuator correction is switched on so the measurement
                    // includes the stored calibration; Apply sends the setting to the hardware.
                    algorithm.SetUpHwAndCheckConnection(receiver, source, arbLevel);

                    if (validate)
                    {
                        receiver.UseIfAttenCorrection = true;
                    }
                    else
                    {
                        receiver.UseIfAttenCorrection = false;
                    }

                    receiver.Apply();

                    // Cancellation is checked only between filters; each filter's result is stored
                    // at the index the path configuration gives for that IF path and filter pair.
                    for (int tmpBwNum = startFilterType; tmpBwNum < endFilterType && !exec.CancellationPending; tmpBwNum++)
                    {
                        int pathIndex = GetPathIndex(RxAlignConstant.RxAlignConfiguration.AlignConfiguration.IFPaths[tmpIfPathNum].IfPath, RxAlignConstant.RxAlignConfiguration.AlignConfiguration.IfOutfilters[tmpBwNum].IfFilter); 
                        resultData[pathIndex] = algorithm.Align(exec, receiver, source, RxAlignConstant.RxAlignConfiguration.AlignConfiguration.IfOutfilters[tmpBwNum], 
                                                                             RxAlignConstant.RxAlignConfiguration.AlignConfiguration.IFPaths[tmpIfPathNum], validate);
                    }
                }
                // The validation result is kept even when the run was cancelled.
                if (validate)
                {
                    mVResponse = resultData;
                }
                
                if (!exec.CancellationPending)
                {
                    if (!validate)
                    {
                        // Only an uncancelled new alignment overwrites the stored table and
                        // updates its source, time stamp, temperature and version.
                        mResponse.Copy(resultData);
                        DataSource = CalDataSources.Align;
                        TimeStamp = DateTime.Now;
                        Temperature = receiver.Temperature;
                        ///if device's version is lower than the current version, then upgrade
                        ///the calibration data to the current version
                        if (Version < mCurrentVersion)
                        {
                            Version = mCurrentVersion;
                        }
                        // An existing table view is refreshed so it shows the new response.
                        if (mIFAttDataSet != null)
                        {
                            mIFAttDataSet.RefreshTables();
                        }
                    }
                    // Runs for validation and for new alignments, choosing the data set to report
                    // from validationMode.
                    SaveResult(exec, receiver, validationMode, true, needsave);
                }
                else 
                { 
                    eventArgs.Status = AlignDoneStatusEnum.Cancel;
                }
            }
            catch (Exception ex)
            {
                ///change the align status to run-time error incase of exception
                eventArgs.Status = AlignDoneStatusEnum.Error;
                // An exception marks the run as an error and shows its message on the data tab;
                // cleanup still runs in finally.
                exec.UpdateDataTab(this, StatusMessageFilterLevels.Off, new string[] { "Alignment Error! " + ex.Message});
            }
            finally
            {
                // Always clears Disable, releases the hardware and reports 100 percent, whether
                // the run succeeded, was cancelled or failed.
                Disable = false;
                ///cleanup the ifAtten alignmentt
                algorithm.CleanUp(receiver, source);
                ///And also notity the alignment GUI that alignment progress shuold be stop
                exec.ReportProgress(100);
            }
        }

        /// <summary>
        /// Both reset overrides act on the data set that GenerateTables creates.
        /// </summary>
        protected override bool ResetTables()
        {
            return mIFAttDataSet.ResetTables();
        }

        protected override bool ResetTable(int tableNumber)
        {
            return mIFAttDataSet.ResetTable(tableNumber);
        }

        /// <summary>
        /// The base call prepares m_dataSet, and the IFDataDataSet is created over it and mResponse
        /// only once. Table names come from GetTableName.
        /// </summary>
        protected override void GenerateTables()
        {
            base.GenerateTables();
            if (mIFAttDataSet == null)
            {
                mIFAttDataSet = new IFDataDataSet(m_dataSet, mResponse);
            }
            if (mIFAttDataSet.GetTableNames == null)
            {
                mIFAttDataSet.GetTableNames = new TableName(GetTableName);
            }
            mIFAttDataSet.GenerateTables();
        }

        /// <summary>
        /// Table number is the path index plus one, so table 1 edits path 0. The row is checked
        /// against the table's row count, and any exception from the setter is swallowed and yields
        /// false.
        /// </summary>
        protected override bool UpdateSingleValueFromTables(int tableNumber, int rowNumber, int ColumnNumber, double value)
        {
            bool success = false;
            foreach (DataTable table in m_dataSet.Tables)
            {
                if (tableNumber == (int)table.ExtendedProperties["TableNumber"])
                {
                    int PathIndex = tableNumber - 1;
                    if (PathIndex >= (int)mIFAttDataSet.PathNumber || PathIndex < 0)
                    {
                        return false;
                    }
                    try
                    {
                        if (rowNumber < table.Rows.Count)
                        {
                            mIFAttDataSet.SetSingle(PathIndex, rowNumber, ColumnNumber, value);
                            success = true;
                        }
                    }
                    catch { };
                }
            }
            return success;
        }

        /// <summary>
        /// Same table-to-path mapping as the single-value update; a row that fails inside SetRow
        /// leaves the result false.
        /// </summary>
        protected override bool UpdateSingleRowFromTables(int tableNumber, int rowNumber, object[] values)
        {
            bool success = false;
            foreach (DataTable table in m_dataSet.Tables)
            {
                if (tableNumber == (int)table.ExtendedProperties["TableNumber"])
                {
                    if (values.Length < 0)
                    {
                        return false;
                    }
                    int PathIndex = tableNumber - 1;
                    if (PathIndex >= (int)mIFAttDataSet.PathNumber || PathIndex < 0)
                    {
                        return false;
                    }
                    try
                    {
                        mIFAttDataSet.SetRow(PathIndex, rowNumber, values);
                        success = true;
                    }
                    catch { }
                }
            }
            return success;
        }

        /// <summary>
        /// The column index may equal the column count and still pass the check below; errors from
        /// SetColumn are swallowed and yield false.
        /// </summary>
        protected override bool UpdateSingleColumnFromTables(int tableNumber, int ColumnNumber, double[] values)
        {
            bool success = false;
            foreach (DataTable table in m_dataSet.Tables)
            {
                if (tableNumber == (int)table.ExtendedProperties["TableNumber"])
                {
                    if (ColumnNumber > table.Columns.Count)
                    {
                        return false;
                    }
            
                    if (values.Length < 0)
                    {
                        return false;
                    }
                    int PathIndex = tableNumber - 1;
                    if (PathIndex >= (int)mIFAttDataSet.PathNumber || PathIndex < 0)
                    {
                        return false;
                    }
                    try
                    {
                        mIFAttDataSet.SetColumn(PathIndex, ColumnNumber, values);
                        success = true; 
                    }
                    catch { }
                }
            }
            return success;
        }
        
        /// <summary>
        /// Builds an empty table sized from the current configuration, discarding any previous
        /// response.
        /// </summary>
        private void InitCriticalParameter()
        {
            InitializeConfigure();
            mResponse = new IFAttData(PathNumber, AttNumber, DataNumber, 2);
        }

        /// <summary>
        /// PathNumber comes from the configuration's Summation rather than from the path count
        /// times the filter count.
        /// </summary>
        private void InitializeConfigure()
        {
            mPathconfiguration = RxAlignConstant.RxAlignConfiguration.AlignConfiguration;
            BWFilterNumber = mPathconfiguration.IfOutfilters.Length;
            IFPathNumber = mPathconfiguration.IFPaths.Length;
            PathNumber = mPathconfiguration.Summation ; 
            AttNumber = 17;
        }

        /// <summary>
        /// Return the path index in mPathConfiguration
        /// </summary>
        /// <param name="iffreq"></param>
        /// <param name="iffilter"></param>
        /// <returns></returns>
        private int GetPathIndex(IfFrequencies iffreq, IfOutputFilters iffilter)
        {
            // The mapping from IF frequency and filter pair to path index belongs entirely to the
            // path configuration.
            return mPathconfiguration.GetIndex(iffreq, iffilter);
        }
      
        private void PrintDebugInfor(PrintDebugInforArgs e)  
        {
            e.Execer.UpdateDataTab(e.Cal, e.Level, new string[] { e.Message });
        }

        /// <summary>
        /// Rounds to the nearest whole percent; for example, 41.6 is reported as 42.
        /// </summary>
        private void updateProgress(updateProgressArgs e)
        {
            e.Execer.ReportProgress((int)(e.progress + 0.5));
        }

        /// <summary>
        /// The name is the IF frequency enum name followed directly by the filter enum name, or an
        /// empty string for an unknown path.
        /// </summary>
        private string GetTableName(int PathIndex)
        {
            if (mPathconfiguration.Pathes.ContainsKey(PathIndex))
            {
                IRxIFChannel ifCh = mPathconfiguration.Pathes[PathIndex];
                return IfFrequencies.GetName(typeof(IfFrequencies), (int)(ifCh.IfPath)) + IfOutputFilters.GetName(typeof(IfOutputFilters), (int)(ifCh.IfFilters));
            }
            return string.Empty;
        }

        /// <summary>
        /// Looks up the pre and post attenuator setting that the step calibration uses for the
        /// path's filter and IF, then converts it to the attenuator configuration's setting index.
        /// Returns 0 for an unknown path.
        /// </summary>
        private int GetCmpIndex(int PathIndex, ReceiverModule receiver)
        {
            if (mPathconfiguration.Pathes.ContainsKey(PathIndex))
            {
                IRxIFChannel ifCh = mPathconfiguration.Pathes[PathIndex];
                IfAttenSetting setting = receiver.DownConverter.Cal.StepCal.QueryATTIndex(ifCh.IfFilters, ifCh.IfPath);
                return receiver.DownConverter.IFAttenuatorConfigration.QueryIfAttenSetting(setting.PreAtt, setting.PostAtt);
            }
            return 0;
        }

        /// <summary>
        /// For example, with 4 filters, path 6 maps to filter index 2.
        /// </summary>
        private int GetFilterIndex(int path)
        {
            return (path % BWFilterNumber);
        }

        /// <summary>
        /// Returns 300e6 for paths that are not in the configuration.
        /// </summary>
        private double GetIFCenterFrequency(int path)
        {
            if (mPathconfiguration.Pathes.ContainsKey(path))
            {
                return mPathconfiguration.GetFilter(path).FilterCenterFreqeuncy;
            }
            return 300 * 1e6;
        }

        /// <summary>
        /// Returns null when the path is unknown or its filter is not configured.
        /// </summary>
        private Complex[][] TruncateFull(Complex[][] response, int index)
        {

            if (mPathconfiguration.Pathes.ContainsKey(index)) 
            {
                IRxIFFilter filter = mPathconfiguration.Get(mPathconfiguration.Pathes[index].IfFilters);
                if (filter == null)
                {
                    return null;
                }
                return Truncate(response, filter);
            }
            return null;
        }

        /// <summary>
        /// Uses the Quick filter for every path, so the index is not used.
        /// </summary>
        private Complex[][] TruncateQuick(Complex[][] response, int index)
        {
            return Truncate(response, mPathconfiguration.Get(IfOutputFilters.Quick));
        }

        /// <summary>
        /// Truncates each attenuator step's response with the given filter; a null response gives a
        /// null result.
        /// </summary>
        private Complex[][] Truncate(Complex[][] response, IRxIFFilter filter)
        {
            Complex[][] result = null;
            if (response != null)
            {
                result = new Complex[response.Length][];
                for (int i = 0; i < result.Length; i++)
                {
                    result[i] = AlignCommonMethod.Truncate(response[i], filter, true);
                }
            }
            return result;
        }

        /// <summary>
        /// Chains result objects: the raw result (validation data when validating and available,
        /// otherwise the stored table) feeds a comparison, then truncation, analysis and a limit
        /// checker. The suffix "Val" or "Ori" tags the output.
        /// </summary>
        private void SaveResult(AlignMgr exec, ReceiverModule receiver, ValidationModes validationMode, bool withTimeInfo, bool needsave)
        {

            IFATTResultsaverBase originalResult = new IFATTResultsaverBase();

            bool usevalidation = (validationMode != ValidationModes.Off) ? true : false;
            string addStr = (validationMode != ValidationModes.Off) ? "Val" : "Ori";
            if (usevalidation && mVResponse != null)
            {
                originalResult.Response = mVResponse;
            }
            else
            {
                originalResult.Get(mResponse);
            }
            
            originalResult.Sufix += addStr;
            IFATTresultsaverCompare comResult = new IFATTresultsaverCompare(originalResult);
            comResult.GetComparaIndex = new GetCompareIndex(GetCmpIndex);
            comResult.receiver = receiver;
            IFATTresultsaverTruncate truncResult = new IFATTresultsaverTruncate(comResult);
            if (validationMode == ValidationModes.Quick)
            {
                truncResult.TruncateMethod = new Truncate(TruncateQuick);
            }
            else
            {
                truncResult.TruncateMethod = new Truncate(TruncateFull);
            }

            IFATTLimitationChecker limits = new IFATTLimitationChecker(new IFATTTruncateAnlaycis(truncResult));
            
            // Level limits are fixed at -40 and -80. The delta limit is 0.5 for Quick and 0.05 for
            // Complete validation; for other modes it is 2.0 on boards with revision above 0 and
            // 1.0 otherwise.
            limits.UpLevelLimits = -40.0;
            limits.DownLevelLimits = -80.0;

            if (receiver.DownConverter.BoardRevision > 0)
            {
                limits.DeltaLimits = validationMode switch
                {
                    ValidationModes.Quick => 0.5,
                    ValidationModes.Complete => 0.05,
                    _ => 2.0
                };
            }
            else
            {
                limits.DeltaLimits = validationMode switch
                {
                    ValidationModes.Quick => 0.5,
                    ValidationModes.Complete => 0.05,
                    _ => 1.0
                };
            }
            // The message is formatted once, and only if the checker has not already built one.
            if (limits.Message == null)
            {
                limits.FormatToString();
            }

            if (exec != null)
            {
                exec.UpdateDataTab(this, StatusMessageFilterLevels.PassFail, new string[] { limits.Message });
            }

            // Writes five files into a directory named from the module, "IFAtt", the suffix and
            // the temperature: IQ and log forms of the raw and truncated results, then the limit
            // report.
            if (needsave)
            {
                GetFileNameWithLocalPath fileName = new GetFileNameWithLocalPath();
                fileName.DirectoryCreator = new AlignmentDataSaverDirectoryCreator(receiver.TransceiverModule, false, "IFAtt", addStr, true, receiver.Temperature);
                fileName.SufixName = "csv";
                TextDataSaver saver = new TextDataSaver() { Pathor = fileName };
                AbstractComplexDataSaver messager = new ComplexSaverIQ(originalResult);
                
                saver.MessageCreator = messager;
                saver.Save();
                messager = new ComplexSaverLog(originalResult);
                saver.MessageCreator = messager;
                saver.Save();

                messager = new ComplexSaverIQ(truncResult);
                saver.MessageCreator = messager;
                saver.Save();
                messager = new ComplexSaverLog(truncResult);
                saver.MessageCreator = messager;
                saver.Save();

                saver.MessageCreator = limits;
                saver.Save();
            }

            // Validate runs whether or not files were saved.
            limits.Validate();
        }

        /// <summary>
        /// Adds a data series to the alignment graph only when an executor is attached.
        /// </summary>
        private void updateGraphicMethod(updateProgressArgs e, double[] data)
        {
            if (e != null && e.Execer != null)
            {
                e.Execer.AddSeriesToGraphBox(data);
            }
        }
    }
}
