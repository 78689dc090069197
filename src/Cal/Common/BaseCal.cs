/*
 * Holds one serializable calibration dataset and serves as the base for concrete calibration
 * types. Subclasses supply property, option and table setup through abstract and virtual hooks.
 * This class exposes the tables through 1-based accessors, and each setter asks an overridable
 * Update hook before it writes a cell, column or row. The constructor and OnDeserialized run the
 * same initialization hooks, because members marked NonSerialized come back empty after binary
 * deserialization. DataSource and DataStatus are linked: setting a source derives a status unless
 * the data is already Valid. A nested binder limits the types binary deserialization may create,
 * and a method attribute tags alignment routines.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using System.Runtime.Serialization;            
using System.Data;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using Agilent.ModularInstruments.Core.DspLib;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;
using Agilent.MimeVia.ModuleDriver.TRxModule.Common;
namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common
{
    [Serializable]
    public abstract class BaseCal
    {
        [NonSerialized]
        public bool Selected;

        /// <summary>
        /// Not serialized, so a deserialized cal starts with the default source value until it is
        /// set again; mDataStatus on the next line is serialized and keeps its saved value.
        /// </summary>
        [NonSerialized]
        private CalDataSources mDataSource;
        private CalDataStatus mDataStatus;
        [NonSerialized]
        public AlignmentOptionsBase mAlignOptions;

        /// <summary>
        /// While this is null, TRxConfiguration falls back to a fixed configuration instead of
        /// asking the model collection.
        /// </summary>
        [NonSerialized]
        internal CalModelCollection CalModels;

        /// <summary>
        /// Static, so one manager is shared by every cal object; the constructor fetches it only
        /// while it is still null.
        /// </summary>
        [NonSerialized]
        public static AlignMgr AlignMgr;

        /// <summary>
        /// Built lazily through DataContent by GenerateTables and excluded from serialization, so a
        /// deserialized cal rebuilds its tables on first access.
        /// </summary>
        [NonSerialized]
        protected System.Data.DataSet m_dataSet;

        #region Public Abstract Method
        /// <summary>
        /// The constructor calls these before any derived constructor body runs, so overrides must
        /// not depend on fields that a derived constructor assigns.
        /// </summary>
        protected abstract void InitializeProperties();
        protected abstract void InitializeAlignmentOptions();
        protected abstract void InitializeNonSerializedObjects();
        /// <summary>
        /// Runs only from OnDeserialized, never from the constructor.
        /// </summary>
        protected abstract void InitializeOptionalFields();
        #endregion
        #region Public Property
        /// <summary>
        /// Setting the source also runs SyncSource2Status, which may change DataStatus; setting
        /// DataStatus directly never changes the source.
        /// </summary>
        public CalDataSources DataSource
        {
            get { return mDataSource; }
            set
            {
                mDataSource = value;
                SyncSource2Status(mDataSource);
            }
        }

        public CalDataStatus DataStatus
        {
            get { return mDataStatus; }
            set
            {
                mDataStatus = value;
            }
        }
        /// <summary>
        /// added later
        /// </summary>
        public bool IsValid
        {
            // Default data counts as usable as well as Valid data; every other status makes this
            // false.
            get { return ((DataStatus == CalDataStatus.Valid) || (DataStatus == CalDataStatus.Default)); }
        }
        public string Name { get; set; }
        public int ID { get; protected set; }
        public int Version { get; set; }

        /// <summary>
        /// Calibration time stamp
        /// </summary>
        public DateTime TimeStamp { get; set; }

        /// <summary>
        /// Calibration temperature
        /// </summary>
        public double Temperature { get; set; }

        /// <summary>
        /// The constructor assigns this from NumberOfAdditionalTemperatures, so it starts as an
        /// empty array rather than null when that count is 0.
        /// </summary>
        public double[] AdditionalTemperatures { get; set; }
        public int DataSize { get; set; }
        /// <summary>
        /// Number of tables currently in a cal dataset.
        /// </summary>
        public virtual int NumberOfTables
        { get { return 20; } }

        /// <summary>
        /// Subclasses that keep extra temperatures override this; the constructor reads it to size
        /// AdditionalTemperatures.
        /// </summary>
        public virtual int NumberOfAdditionalTemperatures
        {
            get { return 0; }
        }

        public TRxConfig TRxConfiguration
        {
            get
            {
                // Without a model collection the configuration is the fixed CFG_B22_COMBO value.
                if (CalModels != null)
                {
                    return CalModels.TRxConfiguration;
                }
                return TRxConfig.CFG_B22_COMBO;
            }
        }
        #endregion

        #region Protected properties
        /// <summary>
        /// Each access builds a new BinaryFormatter whose binder is CalTypeChangeBinder, so every
        /// read through it goes through the type mapping and allow-list below.
        /// </summary>
        protected static IFormatter ObjectFormatter
        {
            get
            {
                return new BinaryFormatter
                {
                    Binder = new CalTypeChangeBinder()
                };
            }
        }
        #endregion

        /// <summary>
        /// Runs the hooks in this order: properties, non-serialized objects, alignment options.
        /// AdditionalTemperatures is assigned last, so any array that InitializeProperties sets
        /// there is replaced.
        /// </summary>
        public BaseCal()
        {
            InitializeProperties();
            InitializeNonSerializedObjects();
            InitializeAlignmentOptions();
            //,first instance the align manager.
            if (AlignMgr == null)
            {
                AlignMgr = AlignMgr.GetAlignMgrInstance;
            }
            //then, now we've got the option of allowing multi temperature, so we need to make sure the number of 
            //elements is at least zero
            AdditionalTemperatures = new double[NumberOfAdditionalTemperatures];
        }

        #region Non-public
        /// <summary>
        /// No constructor runs during binary deserialization, so this rebuilds the NonSerialized
        /// members and alignment options. InitializeProperties is not repeated, which leaves the
        /// deserialized property values in place.
        /// </summary>
        protected void OnDeserialized()
        {
            InitializeNonSerializedObjects();
            InitializeAlignmentOptions();
            InitializeOptionalFields();
        }
        #endregion

        /// <summary>
        /// if we need to do more after deserializing a cal, we can do it here
        /// </summary>
        public virtual void FinishConstruction()
        {
      
        }
        /// <summary>
        /// Alignmetn Options.
        /// </summary>
        public AlignmentOptionsBase AlignOptions
        {
            get { return mAlignOptions; }
            set { mAlignOptions = value; }
        }
        #region Save and Load BaseCal
        /// <summary>
        /// The base version throws, so any cal type that is saved through this path must override
        /// it.
        /// </summary>
        internal virtual byte[] Serialize()
        {
            throw new Exception("NotImplimented");
        }

        /// <summary>
        /// The base version treats every pair of versions as compatible.
        /// </summary>
        internal virtual bool IsBreakingVersionDifference(int currentVersion, int savedFileVersion)
        {
            return false;
        }
        #endregion
        #region ConstructTables 构造表核心代码 非常重要
        /// <summary>
        /// Called by DataContent only while m_dataSet is null. The base version creates an empty
        /// DataSet, and overrides add the actual tables.
        /// </summary>
        protected virtual void GenerateTables()
        {
            m_dataSet = new System.Data.DataSet();
        }
        #endregion
        #region UpdateTable 更新表核心代码 非常重要
        /// <summary>
        /// These hooks run before the DataTable is written, and a false result makes the matching
        /// Set method throw with the table unchanged. The base versions accept every change.
        /// </summary>
        protected virtual bool UpdateSingleValueFromTables(int tableNumber, int rowNumber, int ColumnNumber, double value)
        {
            return true;
        }

        protected virtual bool UpdateSingleColumnFromTables(int tableNumber, int ColumnNumber, double[] values)
        {
            return true;
        }

        protected virtual bool UpdateSingleRowFromTables(int tableNumber, int rowNumber, object[] values)
        {
            return true;
        }
        #endregion
        #region ClearTable 清除某一行的操作（不常用）
        /// <summary>
        /// ClearTableContent and ClearAllTableContent call these, and the returned value decides
        /// whether DataStatus ends as Default or stays Invalid.
        /// </summary>
        protected virtual bool ResetTable(int tableNumber)
        {
            return true;
        }

        protected virtual bool ResetTables()
        {
            return true;
        }
        #endregion
        #region Operator Datatable 操作方式数据表
        /// <summary>
        /// The first access triggers GenerateTables, so every accessor below works on the tables
        /// the subclass builds.
        /// </summary>
        public System.Data.DataSet DataContent
        {
            get
            {
                if (m_dataSet == null)
                {
                    this.GenerateTables();
                }
                return m_dataSet;
            }
        }

        /// <summary>
        /// 减1
        /// </summary>
        /// <param name="tableNumber"></param>
        /// <returns></returns>
        private DataTable GetDataTable(int tableNumber)
        {
            // Converts the 1-based tableNumber to a 0-based index, so table 1 is Tables[0].
            return DataContent.Tables[tableNumber - 1];
        }    

        /// <summary>
        /// Whatever the earlier status was, success leaves DataStatus Default and a false result
        /// from ResetTable leaves it Invalid.
        /// </summary>
        internal bool ClearTableContent(int tableNumber)
        {
            //This triggers the loading of the table contents so that the DataSize is properly calculated
            DataContent.GetHashCode();
            //we're adding/removing char(s), so, our data is now invalid
            DataStatus = CalDataStatus.Invalid;
            bool result = ResetTable(tableNumber);
            if (result == true)
            {
                DataStatus = CalDataStatus.Default;
            }
            return result;
        }

        /// <summary>
        /// Same status handling as ClearTableContent, but every table is reset through ResetTables.
        /// </summary>
        internal bool ClearAllTableContent()
        {
            //This triggers the loading of the table contents so that the DataSize is properly calculated
            DataContent.GetHashCode();
            //we're adding/removing char(s), so, our data is now invalid
            DataStatus = CalDataStatus.Invalid;
            bool result = ResetTables();
            if (result == true)
            {
                DataStatus = CalDataStatus.Default;
            }
            return result;
        }

        /// <summary>
        /// Keys are the 1-based numbers that the other accessors take; for example, a DataSet with
        /// tables A and B gives {1: A, 2: B}.
        /// </summary>
        internal IDictionary<int, string> GetTableInformation()
        {
            Dictionary<int, string> dic = new Dictionary<int, string>();
            for (int i = 0; i < DataContent.Tables.Count; i++)
            {
                DataTable table2 = DataContent.Tables[i];
                dic.Add(i + 1, table2.TableName);
            }
            return dic;
        }

        /// <summary>
        /// A table number above the table count gives 0 instead of throwing. Rows and columns are
        /// 0-based and not range-checked here, so a bad index throws from the DataTable.
        /// </summary>
        internal double GetTableValue(int tableNumber, int rowNumber, int columnNumber)
        {
            double result = 0;
            if (DataContent.Tables.Count >= tableNumber)
            {
                result = Convert.ToDouble(DataContent.Tables[tableNumber - 1].Rows[rowNumber][columnNumber]);
            }
            return result;
        }

        internal double[] GetTableColumn(int tableNumber, int columnNumber)
        {
            if (DataContent.Tables.Count >= tableNumber)
            {
                DataTable tab = DataContent.Tables[tableNumber - 1];
                List<double> result = new List<double>();
                foreach (DataRow row in tab.Rows)
                {
                    result.Add(Convert.ToDouble(row[columnNumber]));
                }
                return result.ToArray();
            }
            else
            {
                return new double[0];
            }
        }

        /// <summary>
        /// Returns the DataTable itself, so changes made through it bypass the Update hooks; the
        /// result is null when the number is above the count.
        /// </summary>
        internal object GetTableContent(int tableNumber)
        {
            if (DataContent.Tables.Count >= tableNumber)
            {
                return DataContent.Tables[tableNumber - 1];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns rows times columns, for example 10 rows and 3 columns give 30. The product is
        /// computed in int and then widened to long.
        /// </summary>
        internal long GetTableSize(int tableNumber, out int row, out int column)
        {
            if (DataContent.Tables.Count >= tableNumber)
            {
                DataTable tab = DataContent.Tables[tableNumber - 1];
                row = tab.Rows.Count;
                column = tab.Columns.Count;
                return tab.Rows.Count * tab.Columns.Count;
            }
            else
            {
                row = 0;
                column = 0;
                return 0;
            }
        }

        /// <summary>
        /// A table number above the count gives an empty array instead of throwing.
        /// </summary>
        internal object[] GetTableRow(int tableNumber, int rowNumber)
        {
            if (DataContent.Tables.Count >= tableNumber)
            {
                return DataContent.Tables[tableNumber - 1].Rows[rowNumber].ItemArray;
            }
            else
            {
                return new object[0];
            }
        }

        /// <summary>
        /// Does nothing when the table number is above the count; otherwise the cell is written
        /// only after UpdateSingleValueFromTables approves it.
        /// </summary>
        internal void SetTableValue(int tableNumber, int rowNumber, int columnNumber, double value)
        {
            if (DataContent.Tables.Count >= tableNumber)
            {
                DataTable tab = DataContent.Tables[tableNumber - 1];
                if (!UpdateSingleValueFromTables(tableNumber, rowNumber, columnNumber, value))
                {
                    throw new Exception("Cannot update value");
                }
                tab.Rows[rowNumber][columnNumber] = value;
            }
        }

        /// <summary>
        /// values needs at least one entry per table row. The hook sees the whole array before any
        /// cell changes.
        /// </summary>
        internal void SetTableColumn(int tableNumber, int columnNumber, double[] values)
        {
            if (DataContent.Tables.Count >= tableNumber)
            {
                DataTable tab = DataContent.Tables[tableNumber - 1];
                if (!UpdateSingleColumnFromTables(tableNumber, columnNumber, values))
                {
                    throw new Exception("Caanot update value");
                }
                for (int i = 0; i < tab.Rows.Count; i++)
                {
                    tab.Rows[i][columnNumber] = values[i];
                }
            }
        }

        /// <summary>
        /// Replaces the whole row through ItemArray, so rowValues has to fit the table's columns.
        /// </summary>
        internal void SetTableRow(int tableNumber, int rowNumber, object[] rowValues)
        {
            if (DataContent.Tables.Count >= tableNumber)
            {
                DataTable tab = DataContent.Tables[tableNumber - 1];
                if (!UpdateSingleRowFromTables(tableNumber, rowNumber, rowValues))
                {
                    throw new Exception("Cannot update value");
                }
                tab.Rows[rowNumber].ItemArray = rowValues;
            }
        } 
        #endregion
        #region Sync Datasource & Status
        /// <summary>
        /// The user will call this method to change the DataSource.
        /// Subclasses can override to keep the DataStatus in sync with the DataSource
        /// </summary>
        /// <param name="DataSource"></param>
        protected virtual void SyncSource2Status(CalDataSources dataSource)
        {

            // Once data is Valid, a new source never lowers it; for example, setting File after
            // Factory leaves the status Valid.
            if (DataStatus == CalDataStatus.Valid)
            {
                //We can't change the DataStatus by changing the DataSource
                //so the subclass should detect this and move the data to the different state.
                return;
            }
            // Factory, User and Align map to Valid, while Default, File, Internal and DebugFile
            // map to Default. Any other value throws. For example, a Default status becomes Valid
            // when the source is set to Factory.
            switch (dataSource)
            {
                case CalDataSources.Default:
                    DataStatus = CalDataStatus.Default;
                    break;
                case CalDataSources.Factory:
                    DataStatus = CalDataStatus.Valid;
                    break;
                case CalDataSources.User:
                    DataStatus = CalDataStatus.Valid;
                    break;
                case CalDataSources.Align:
                    DataStatus = CalDataStatus.Valid;
                    break;
                case CalDataSources.File:
                    DataStatus = CalDataStatus.Default;
                    break;
                case CalDataSources.Internal:
                    DataStatus = CalDataStatus.Default;
                    break;
                case CalDataSources.DebugFile:
                    DataStatus = CalDataStatus.Default;
                    break;
                default:
                    throw new Exception("Invalid DataSource");
            }
        }
        #endregion
        #region Set TimeStamp
        /// <summary>
        /// Set the timestamp. if the number of timestamps changes, they'll need to override this.
        /// </summary>
        /// <param name="ts">the timestamp</param>
        /// <param name="index">which index to change</param>
        public virtual void SetTimeStamp(DateTime ts, int index)
        {
            // The base version keeps a single timestamp and ignores index.
            this.TimeStamp = ts;
        }
        #endregion
        #region Supplement CalTypeChangeBinder
        /// <summary>
        /// Used by ObjectFormatter. It maps a fixed set of type names to current types and limits
        /// everything else to calibration data types.
        /// </summary>
        public class CalTypeChangeBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // simply return null for those that should not be reloaded*/
                if (assemblyName.StartsWith("Agilent.MimeVia.ModuleDriver.TRxModule"))
                {
                    // Each listed name under the Modules.Cal namespace maps to the class of the
                    // same name under Cal, including nested types written with '+'. These early
                    // returns skip the IsCalDataType check.
                    if (typeName == "Agilent.MimeVia.ModuleDriver.TRxModule.Modules.Cal.Source.IqMapCal")
                    {
                        return typeof(Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Source.IqMapCal);
                    }
                    if (typeName == "Agilent.MimeVia.ModuleDriver.TRxModule.Modules.Cal.Source.IqMapCal+FrequencyBand")
                    {
                        return typeof(Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Source.IqMapCal.FrequencyBand);
                    }
                    if (typeName == "Agilent.MimeVia.ModuleDriver.TRxModule.Modules.Cal.Source.IqMapCal+FreqCoverage")
                    {
                        return typeof(Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Source.IqMapCal.FreqCoverage);
                    }
                    if (typeName == "Agilent.MimeVia.ModuleDriver.TRxModule.Modules.Cal.Source.CModeVoltageCal")
                    {
                        return typeof(Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Source.CModeVoltageCal);
                    }
                    if (typeName == "Agilent.MimeVia.ModuleDriver.TRxModule.Modules.Cal.Source.IfResponseCal")
                    {
                        return typeof(Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Source.IfResponseCal);
                    }
                    if (typeName == "Agilent.MimeVia.ModuleDriver.TRxModule.Modules.Cal.Source.RfGainCal")
                    {
                        return typeof(Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Source.RfGainCal);
                    }
                    if (typeName == "Agilent.MimeVia.ModuleDriver.TRxModule.Modules.Cal.Source.RfResponseCal")
                    {
                        return typeof(Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Source.RfResponseCal);
                    }
                    if (typeName == "Agilent.MimeVia.ModuleDriver.TRxModule.Modules.Cal.Source.SourceOffsetCal")
                    {
                        return typeof(Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Source.SourceOffsetCal);
                    }
                    if (typeName == "Agilent.MimeVia.ModuleDriver.TRxModule.Modules.Cal.Source.AttLoopbackCal")
                    {
                        return typeof(Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Source.AttLoopbackCal);
                    }
                    if (typeName == "Agilent.MimeVia.ModuleDriver.TRxModule.Modules.Cal.Receiver.IFAttData")
                    {
                        return typeof(Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver.IFAttData);
                    }
                    if (typeName == "Agilent.MimeVia.ModuleDriver.TRxModule.Modules.Cal.Source.SourceExternalLoopbackCal")
                    {
                        return typeof(Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Source.SourceExternalLoopbackCal);
                    }
                }

                // only the calibration data's own types, and the values and collections they are made of, are read
                Type type = Type.GetType(typeName + ", " + assemblyName);
                // Any other type has to resolve and pass IsCalDataType; otherwise deserialization
                // stops with SerializationException before the type is created.
                if (type == null || !IsCalDataType(type))
                {
                    throw new SerializationException("Calibration data may not hold the type " + typeName);
                }
                return type;
            }

            /// <summary>
            /// Arrays are checked by their element type. Generic types count only when they come
            /// from System.Collections.Generic in the core library and every type argument passes.
            /// For example, List&lt;double[]&gt; passes, but Dictionary&lt;string, object&gt; fails
            /// because object matches none of the cases.
            /// </summary>
            private static bool IsCalDataType(Type type)
            {
                if (type.IsArray)
                {
                    return IsCalDataType(type.GetElementType());
                }
                if (type.IsGenericType && type.Namespace == "System.Collections.Generic" && type.Assembly == typeof(object).Assembly)
                {
                    return type.GetGenericArguments().All(IsCalDataType);
                }
                return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime)
                    || type == typeof(TimeSpan) || type == typeof(Complex) || type.Assembly == typeof(BaseCal).Assembly;
            }
        }  
        #endregion
    }
    /// <summary>
    /// Applies only to methods, at most once per method, and overrides inherit it.
    /// </summary>
    [AttributeUsage(System.AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class AlignmentMethodAttribute : Attribute
    {
        string description;
        uint sequenceCount;
        public bool IsTest;
        public string Description
        {
            get { return description; }
            set { description = value; }
        }
        public uint SequenceNumber
        {
            get { return sequenceCount; }
            set { sequenceCount = value; }
        }
        /// <summary>
        /// SequenceNumber stays 0 and IsTest stays false.
        /// </summary>
        public AlignmentMethodAttribute(string _description)
        {
            description = _description;
            IsTest = false;
        }
        public AlignmentMethodAttribute(string _description, uint priority)
        {
            description = _description;
            sequenceCount = priority;
            IsTest = false;
        }
        /// <summary>
        /// The AlignPriority value is cast to its numeric value and stored as SequenceNumber.
        /// </summary>
        public AlignmentMethodAttribute(string _description, AlignSequence.AlignPriority priority)
            : this(_description, (uint)priority)
        {
        }
        /// <summary>
        /// SequenceNumber stays 0 with this overload.
        /// </summary>
        public AlignmentMethodAttribute(string _description, bool isTest)
        {
            description = _description;
            IsTest = isTest;
        }
    } 
}
