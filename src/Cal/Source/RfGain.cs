/*
 * Keeps the source RF gain calibration for a transmit module. It holds attenuator setting tables
 * indexed by amplitude row and frequency column, flatness and correction tables, loopback
 * measurements and IQ boost values, and it answers the driver's per-setting queries. The High
 * modulator channel reads the bypass-path tables and the Low channel reads the atten-path tables.
 * SetDefaultValues fills the setting tables from per-frequency defaults. The table methods expose
 * the same arrays as numbered DataTables through TransTableNumber2Array.
 * GenerateTotalCompensationTable combines this class's flatness and loopback data with port
 * corrections and offsets from sibling calibrations into a cached complex response per path row,
 * attenuation and band, which QueryRfResponseResidual and QueryRfResponseResidualArray interpolate
 * into linear complex gains.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Agilent.ModularInstruments.Core.AlignMod.DataInterface;
using Agilent.ModularInstruments.Core.AlignMod.Drivers.Component;
using Agilent.ModularInstruments.Core.Driver.Alarms;
using Agilent.ModularInstruments.Core.DspLib;
using Agilent.ModularInstruments.Core.Helpers;
using Agilent.ModularInstruments.Core.Settings;
using Agilent.MimeVia.ModuleDriver.Common.Type;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;
using Agilent.MimeVia.ModuleDriver.Interfaces.Common;
using Agilent.MimeVia.ModuleDriver.TRxModule.Common;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Source
{
    /// <summary>
    /// Serializable calibration object. Its arrays persist with it. The response cache, its
    /// frequency grid and the cached row count are NonSerialized, so they are rebuilt after
    /// deserialization. The constructor sizes every array before SetDefaultValues writes into them.
    /// </summary>
    [Serializable]
    public class RfGainCal : BaseCal
    {
        ///<summary>
        /// reference levels for setting up the common node
        /// index 0 is the setting for the high level
        /// index 1 is the setting for the low level
        ///</summary>
        private int[] m_AMPLITUDE_BASE = new int[2] { 0, 0 };
        /// <summary>
        /// Row count of m_ATT1_DEFAULT and m_ATT2_DEFAULT: row 0 is the high common node level and
        /// row 1 the low one, matching the two m_AMPLITUDE_BASE entries.
        /// </summary>
        private const short m_AMPLITUDE_BASE_NUMBER = 2;

        /// <summary>
        /// Row count of m_LOOKBACK_MEASUREMENTS. QueryLoopbackMeasurements reads row 0 for the High
        /// modulator channel and row 1 for the Low channel.
        /// </summary>
        private const short m_RFPATH_NUMBER = 2;
        ///<summary>
        /// Number of amplitude values we calibrate for over the path 
        ///</summary>
        private const short m_AMPLITUDE_NUMBER = 100;
        ///<summary>
        /// Number of attenuation settings in the flatness tables
        ///</summary>
        private const short m_FLATNESSATT_NUMBER = 125;

        /// <summary>
        /// Cached result of QueryFlatnessPortNum, where 0 means not yet computed. Because it is not
        /// serialized, it reads 0 again after deserialization and is recomputed on first use.
        /// </summary>
        [NonSerialized]
        private int m_FLATNESS_PORT_NUMBER_DYN = 0;

        /// <summary>
        /// When true, SetDefaultValues writes each processed band's last frequency column to a CSV
        /// file beside the executing assembly.
        /// </summary>
        private bool mWriteBackToBandFiles;

        /// <summary>
        /// Loopback measurements, first dimension is the modulator output channel (high, low),
        /// second dimension is the frequency index
        /// </summary>
        internal int[,] m_LOOKBACK_MEASUREMENTS = null;

        /// <summary>
        /// not serialized, used mainly to share the hilbert transform matrix over multiple files
        /// </summary>
        [NonSerialized]
        private BandFreuency m_Hilbert_frequecy = null;


        /// <summary>
        /// Settings for the attenuators of the source RF gain chain. The Attn_PATH ( Path with the all the
        /// atenuators) is driving by the the setting of Atten path if Rf switch is set to that path. The 
        /// setting for Bypass path is corresponding to the By Pass path setting if Rf switch is in the
        /// right setting.
        /// 
        /// First dimension of the table is the amplitude index,
        /// second dimension of the table is frequency index
        /// 
        /// </summary>
        private short[,] m_ATT1_ATTEN_PATH_SETTING = null;
        /// <summary>
        /// Every setting table has the shape [m_AMPLITUDE_NUMBER, frequencyCount]. The query
        /// methods read the BYPASS_PATH tables for the High modulator channel and the ATTEN_PATH
        /// tables for the Low channel.
        /// </summary>
        private short[,] m_ATT1_BYPASS_PATH_SETTING = null;
        private short[,] m_ATT2_ATTEN_PATH_SETTING = null;
        private short[,] m_ATT2_BYPASS_PATH_SETTING = null;
        /// <summary>
        /// A single table for both channels: QueryATT3X ignores rfPath. SetDefaultValues writes it
        /// only while building the atten path.
        /// </summary>
        private short[,] m_ATT3X_SETTING = null;
        private short[,] m_ATT5_ATTEN_PATH_SETTING = null;
        private short[,] m_ATT5_BYPASS_PATH_SETTING = null;
        private short[,] m_ATT6_ATTEN_PATH_SETTING = null;
        private short[,] m_ATT6_BYPASS_PATH_SETTING = null;


        /// <summary>
        /// Complex response cache laid out as [path row][total attenuation row][band][frequency
        /// point]. The query methods treat the real part as a level in dB and the imaginary part as
        /// a phase in cycles. GenerateTotalCompensationTable replaces it, and
        /// InitFlatnessPortResponseArray allocates a placeholder of the same layout.
        /// </summary>
        [NonSerialized]
        private Complex[][][][] m_FLATNESS_PORT_RESPONSE_Hilbert = null;

        /// <summary>
        /// OptionalField lets serialized data that lacks these two fields still load.
        /// InitializeOptionalFields then allocates any field that came back null.
        /// </summary>
        [OptionalField]
        private short[] m_ATT5_BYPASS_PATH_DEFAULT;
        [OptionalField]
        private short[] m_ATT6_BYPASS_PATH_DEFAULT;


        /// <summary>
        /// Settings for the default attenuator states. The indexing is:
        /// 1st Dimension - 0 : High Power for common node attenuator
        /// 1 : Low Power for common node attenuator
        /// 2nd Dimension - Band/Frequency
        /// </summary>
        private short[,] m_ATT1_DEFAULT = null;
        /// <summary>
        /// Same two-row layout as m_ATT1_DEFAULT. ResetTables zeroes it, and SetDefaultValues does
        /// not write it.
        /// </summary>
        private short[,] m_ATT2_DEFAULT = null;

        ///<summary>
        /// Default settings of ATT5 and ATT6 of the atten path for each frequency
        /// </summary>
        private short[] m_ATT5_ATTEN_PATH_DEFAULT = null;
        /// <summary>
        /// One value per frequency column. ResetTables zeroes this table together with
        /// m_ATT5_ATTEN_PATH_DEFAULT.
        /// </summary>
        private short[] m_ATT6_ATTEN_PATH_DEFAULT = null;



        ///<summary>
        /// Correction factor for attenuator path for each of the frequencies
        ///</summary>
        private short[,] m_ATTEN_PATH_CORRECTION = null;

        ///<summary>
        /// Correction factor for bypass path for each of the frequencies
        ///</summary>
        private short[,] m_BYPASS_PATH_CORRECTION = null;

        ///<summary>
        /// Error in the attenuator path (horz axis is frequency, vert is attenuator settng)
        ///</summary>
        private int[,] m_ATTEN_PATH_FLATNESS = null;
        /// <summary>
        /// Shape is [m_FLATNESSATT_NUMBER, frequencyCount] with values in mdB. The row is a total
        /// attenuation value, not an amplitude row. It is read for the High channel, and
        /// m_ATTEN_PATH_FLATNESS is read for the Low channel.
        /// </summary>
        private int[,] m_BYPASS_PATH_FLATNESS = null;


        /// <summary>
        /// IQ boost setting at each frequency
        /// </summary>
        private short[] m_IQ_BOOST = null;

        /// <summary>
        /// Builds an instance with sized arrays and default attenuator settings. Real compensation
        /// data only appears after FinishConstruction or a table update.
        /// </summary>
        public RfGainCal()
            : base()
        {
            // Must run before SetDefaultValues, which indexes into these arrays. While CalModels
            // is still null, the sizes come from HardwareConstants.FrequencyCount4Calibration.
            InitializeArrays();
            SetDefaultValues();
        }

        /// <summary>
        /// Fixed identity of this calibration: name "RfGain", ID 5 and version 1. The timestamp is
        /// set to the moment the properties are initialised.
        /// </summary>
        protected override void InitializeProperties()
        {
            Name = "RfGain";
            ID = 5;
            Version = 1;
            DataSource = CalDataSources.Default;
            TimeStamp = DateTime.Now;
            DataSize = 0;
            Temperature = 0.0;
        }

        /// <summary>
        /// This calibration uses options with no settings of their own (see
        /// RfGainAlignmentOptions).
        /// </summary>
        protected override void InitializeAlignmentOptions()
        {
            AlignOptions = new RfGainAlignmentOptions();
        }

        /// <summary>
        /// The DataSet is not kept here. ResetTables calls GenerateTables when it finds m_dataSet
        /// null.
        /// </summary>
        protected override void InitializeNonSerializedObjects()
        {
            m_dataSet = null;
        }
        /// <summary>
        /// The compensation cache is built only on real hardware and only when the owning SourceCal
        /// allows table generation. Otherwise m_Hilbert_frequecy stays null, so the frequency index
        /// queries return 0 and residual lookups read the placeholder arrays. CalModels must be a
        /// SourceCal, because the cast result is used directly.
        /// </summary>
        public override void FinishConstruction()
        {
            if (!CalModels.mModuleBase.IsSimulated && !((CalModels as SourceCal)).WithoutGenerateTable)
            {
                GenerateTotalCompensationTable();
            }
        }

        /// <summary>
        /// Allocates the placeholder response array only when the flag is set.
        /// SetValuesOnDeserialized sets it when the cache came back null.
        /// </summary>
        private void createInitializedObjects(bool includeSerialized)
        {
            if (includeSerialized)
            {
                InitFlatnessPortResponseArray();
            }
        }

        /// <summary>
        /// Allocates the response cache with default elements and the same layout
        /// GenerateTotalCompensationTable produces: QueryFlatnessPortNum path rows × 125
        /// attenuation rows × bands × points per band. This lets residual queries index valid
        /// arrays before real data exists.
        /// </summary>
        private void InitFlatnessPortResponseArray()
        {

            int calFlatnessPorts = QueryFlatnessPortNum();

            // This grid, built from FilterSelectionTable with the minimum step table, is used only
            // to size the arrays. It is not stored in m_Hilbert_frequecy.
            BandFreuency test = new BandFreuency(HardwareConstants.FilterSelectionTable, HardwareConstants.RFMinStepForGenerateToltalCompensationTable, 1000.0);
            m_FLATNESS_PORT_RESPONSE_Hilbert = new Complex[calFlatnessPorts][][][];
            for (int i = 0; i < calFlatnessPorts; ++i)
            {
                m_FLATNESS_PORT_RESPONSE_Hilbert[i] = new Complex[m_FLATNESSATT_NUMBER][][];
                for (int j = 0; j < m_FLATNESSATT_NUMBER; ++j)
                {
                    m_FLATNESS_PORT_RESPONSE_Hilbert[i][j] = new Complex[test.AllBands.Length][];
                    for (int k = 0; k < m_FLATNESS_PORT_RESPONSE_Hilbert[i][j].Length; ++k)
                    {
                        m_FLATNESS_PORT_RESPONSE_Hilbert[i][j][k] = new Complex[test.AllBands[k].Frequencies.Length];
                    }
                }
            }
        }


        /// <summary>
        /// Sizes all persisted arrays from one frequency count, so every frequency column index
        /// means the same frequency point in every table.
        /// </summary>
        private void InitializeArrays()
        {
            //TotalPath Atten	
            int frequencyCount = QueryFrequencyCount();
            BaseCalUtil.InitialArray<short>(this, ref m_ATT1_ATTEN_PATH_SETTING, m_AMPLITUDE_NUMBER, frequencyCount);
            BaseCalUtil.InitialArray<short>(this, ref m_ATT1_BYPASS_PATH_SETTING, m_AMPLITUDE_NUMBER, frequencyCount);
            BaseCalUtil.InitialArray<short>(this, ref m_ATT2_ATTEN_PATH_SETTING, m_AMPLITUDE_NUMBER, frequencyCount);
            BaseCalUtil.InitialArray<short>(this, ref m_ATT2_BYPASS_PATH_SETTING, m_AMPLITUDE_NUMBER, frequencyCount);
            BaseCalUtil.InitialArray<short>(this, ref m_ATT3X_SETTING, m_AMPLITUDE_NUMBER, frequencyCount);
            BaseCalUtil.InitialArray<short>(this, ref m_ATT5_ATTEN_PATH_SETTING, m_AMPLITUDE_NUMBER, frequencyCount);
            BaseCalUtil.InitialArray<short>(this, ref m_ATT5_BYPASS_PATH_SETTING, m_AMPLITUDE_NUMBER, frequencyCount);
            BaseCalUtil.InitialArray<short>(this, ref m_ATT6_ATTEN_PATH_SETTING, m_AMPLITUDE_NUMBER, frequencyCount);
            BaseCalUtil.InitialArray<short>(this, ref m_ATT6_BYPASS_PATH_SETTING, m_AMPLITUDE_NUMBER, frequencyCount);

            //Default Settings
            BaseCalUtil.InitialArray<short>(this, ref m_ATT1_DEFAULT, m_AMPLITUDE_BASE_NUMBER, frequencyCount);
            // Default tables: ATT1 and ATT2 defaults have two rows (high and low level), and ATT5
            // and ATT6 atten-path defaults hold one value per frequency.
            BaseCalUtil.InitialArray<short>(this, ref m_ATT2_DEFAULT, m_AMPLITUDE_BASE_NUMBER, frequencyCount);
            BaseCalUtil.InitialArray<short>(this, ref m_ATT5_ATTEN_PATH_DEFAULT, frequencyCount);
            BaseCalUtil.InitialArray<short>(this, ref m_ATT6_ATTEN_PATH_DEFAULT, frequencyCount);

            //Flatness Tables
            BaseCalUtil.InitialArray<int>(this, ref m_LOOKBACK_MEASUREMENTS, m_RFPATH_NUMBER, frequencyCount);
            // Correction tables use amplitude rows (100). The flatness tables below use total
            // attenuation rows (125). The loopback table above has one row per modulator channel
            // (2).
            BaseCalUtil.InitialArray<short>(this, ref m_ATTEN_PATH_CORRECTION, m_AMPLITUDE_NUMBER, frequencyCount);
            BaseCalUtil.InitialArray<short>(this, ref m_BYPASS_PATH_CORRECTION, m_AMPLITUDE_NUMBER, frequencyCount);
            BaseCalUtil.InitialArray<int>(this, ref m_ATTEN_PATH_FLATNESS, m_FLATNESSATT_NUMBER, frequencyCount);
            BaseCalUtil.InitialArray<int>(this, ref m_BYPASS_PATH_FLATNESS, m_FLATNESSATT_NUMBER, frequencyCount);
            BaseCalUtil.InitialArray<short>(this, ref m_IQ_BOOST, frequencyCount);
            // Gives the non-serialized response cache a valid placeholder right after
            // construction.
            InitFlatnessPortResponseArray();
            // These optional fields are sized from the current frequency count here, while
            // InitializeOptionalFields uses FrequencyCount4Calibration when they are missing after
            // a load.
            BaseCalUtil.InitialArray<short>(this, ref m_ATT5_BYPASS_PATH_DEFAULT, frequencyCount);
            BaseCalUtil.InitialArray<short>(this, ref m_ATT6_BYPASS_PATH_DEFAULT, frequencyCount);
        }

        #region serialization
        /// <summary>
        /// Writes the whole object graph through ObjectFormatter into a byte array. Fields marked
        /// NonSerialized are left out.
        /// </summary>
        internal override byte[] Serialize()
        {
            MemoryStream m = new MemoryStream();
            ObjectFormatter.Serialize(m, this);
            return m.ToArray();
        }


        /// <summary>
        /// data must hold a serialized RfGainCal, because the as-cast result is used without a null
        /// check.
        /// </summary>
        internal static RfGainCal Deserialize(byte[] data)
        {
            MemoryStream m = new MemoryStream(data);
            RfGainCal rfGainCal = ObjectFormatter.Deserialize(m) as RfGainCal;
            // Runs after the [OnDeserialized] callback below, which formatters that honour the
            // attribute invoke while the object is being read.
            rfGainCal.OnDeserialized();
            return rfGainCal;
        }

        /// <summary>
        /// The response cache is NonSerialized, so it reads null after loading. The placeholder
        /// arrays are recreated here so that residual queries work until
        /// GenerateTotalCompensationTable runs.
        /// </summary>
        [OnDeserialized]
        private void SetValuesOnDeserialized(StreamingContext context)
        {
            bool deserializeError = DeserializationError();
            createInitializedObjects(deserializeError);
        }

        /// <summary>
        /// Returns true whenever the response cache is null, which is the normal state straight
        /// after deserialization.
        /// </summary>
        private bool DeserializationError()
        {
            return (this.m_FLATNESS_PORT_RESPONSE_Hilbert == null);
        }
        #endregion
        /// <summary>
        /// Fills the two optional bypass default arrays with zeros when the loaded data did not
        /// contain them. Existing arrays are left untouched.
        /// </summary>
        protected override void InitializeOptionalFields()
        {
            int frequencyCount = HardwareConstants.FrequencyCount4Calibration;
            if (m_ATT5_BYPASS_PATH_DEFAULT == null)
            {
                m_ATT5_BYPASS_PATH_DEFAULT = new short[frequencyCount];
            }
            if (m_ATT6_BYPASS_PATH_DEFAULT == null)
            {
                m_ATT6_BYPASS_PATH_DEFAULT = new short[frequencyCount];
            }
        }

        /// <summary>
        /// Reports the element type of a numbered table so callers pick the matching generic
        /// instantiation. Tables 10, 11, 14 and 15 (loopback, amplitude base, flatness) are int,
        /// and every other number, including unknown ones, is short. For example, table 14 gives
        /// int, so ATTEN_PATH_FLATNESS is handled as int.
        /// </summary>
        private void TransTableNumber2ArrayInfo(out Type T, int tableNumber)
        {
            T = typeof(short);
            switch (tableNumber)
            {
                case 1:
                case 2:
                case 3:
                case 4:
                case 5:
                case 6:
                case 7:
                case 8:
                case 9:
                case 12:
                case 13:
                case 16:
                case 17:
                case 18:
                case 19://ATT5_ATTEN_PATH_DEFAULT
                case 20://ATT6_ATTEN_PATH_DEFAULT
                case 21://ATT5_BYPASS_PATH_DEFAULT
                case 22://ATT6_BYPASS_PATH_DEFAULT
                    T = typeof(short);
                    break;
                case 10:
                case 11:
                case 14:
                case 15:
                    T = typeof(int);
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Returns the live array behind a table number, 2-D or 1-D, with the other output left
        /// null. Unknown numbers leave both null. Convert.ChangeType returns the same object when T
        /// matches the element type, so writes through the result change the calibration data
        /// itself; a mismatched T throws InvalidCastException. The numbering follows the order
        /// GenerateTables adds the tables.
        /// </summary>
        private void TransTableNumber2Array<T>(out T[,] array2Dim, out T[] array1Dim, int tableNumber)
        {
            array2Dim = null;
            array1Dim = null;
            switch (tableNumber)
            {
                case 1:
                    array2Dim = (T[,])Convert.ChangeType(this.m_ATT1_ATTEN_PATH_SETTING, typeof(T[,]));
                    break;
                case 2:
                    array2Dim = (T[,])Convert.ChangeType(this.m_ATT1_BYPASS_PATH_SETTING, typeof(T[,]));
                    break;
                case 3:
                    array2Dim = (T[,])Convert.ChangeType(this.m_ATT2_ATTEN_PATH_SETTING, typeof(T[,]));
                    break;
                case 4:
                    array2Dim = (T[,])Convert.ChangeType(this.m_ATT2_BYPASS_PATH_SETTING, typeof(T[,]));
                    break;
                case 5:
                    array2Dim = (T[,])Convert.ChangeType(this.m_ATT3X_SETTING, typeof(T[,]));
                    break;
                case 6:
                    array2Dim = (T[,])Convert.ChangeType(this.m_ATT5_ATTEN_PATH_SETTING, typeof(T[,]));
                    break;
                case 7:
                    array2Dim = (T[,])Convert.ChangeType(this.m_ATT5_BYPASS_PATH_SETTING, typeof(T[,]));
                    break;
                case 8:
                    array2Dim = (T[,])Convert.ChangeType(this.m_ATT6_ATTEN_PATH_SETTING, typeof(T[,]));
                    break;
                case 9:
                    array2Dim = (T[,])Convert.ChangeType(this.m_ATT6_BYPASS_PATH_SETTING, typeof(T[,]));
                    break;
                case 10:
                    array2Dim = (T[,])Convert.ChangeType(this.m_LOOKBACK_MEASUREMENTS, typeof(T[,]));
                    break;
                case 11:
                    array1Dim = (T[])Convert.ChangeType(this.m_AMPLITUDE_BASE, typeof(T[]));
                    break;
                case 12:
                    array2Dim = (T[,])Convert.ChangeType(this.m_ATTEN_PATH_CORRECTION, typeof(T[,]));
                    break;
                case 13:
                    array2Dim = (T[,])Convert.ChangeType(this.m_BYPASS_PATH_CORRECTION, typeof(T[,]));
                    break;
                case 14:
                    array2Dim = (T[,])Convert.ChangeType(this.m_ATTEN_PATH_FLATNESS, typeof(T[,]));
                    break;
                case 15:
                    array2Dim = (T[,])Convert.ChangeType(this.m_BYPASS_PATH_FLATNESS, typeof(T[,]));
                    break;
                case 16:
                    array1Dim = (T[])Convert.ChangeType(this.m_IQ_BOOST, typeof(T[]));
                    break;
                case 17:
                    array2Dim = (T[,])Convert.ChangeType(this.m_ATT1_DEFAULT, typeof(T[,]));
                    break;
                case 18:
                    array2Dim = (T[,])Convert.ChangeType(this.m_ATT2_DEFAULT, typeof(T[,]));
                    break;
                case 19:
                    array1Dim = (T[])Convert.ChangeType(this.m_ATT5_ATTEN_PATH_DEFAULT, typeof(T[]));
                    break;
                case 20:
                    array1Dim = (T[])Convert.ChangeType(this.m_ATT6_ATTEN_PATH_DEFAULT, typeof(T[]));
                    break;
                case 21:
                    array1Dim = (T[])Convert.ChangeType(this.m_ATT5_BYPASS_PATH_DEFAULT, typeof(T[]));
                    break;
                case 22:
                    array1Dim = (T[])Convert.ChangeType(this.m_ATT6_BYPASS_PATH_DEFAULT, typeof(T[]));
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Rebuilds the whole DataSet view after the base class runs. Frequency-indexed tables get
        /// one double column per frequency, named FREQ0, FREQ1 and so on, and one row per array
        /// row. One-dimensional arrays get a single column.
        /// </summary>
        protected override void GenerateTables()
        {
            base.GenerateTables();

            // remove all tables
            this.m_dataSet.Tables.Clear();

            // build the Columns for all the tables.  
            List<TableColumn> colSweepFreq = new List<TableColumn>();
            // QueryFrequencyCount is evaluated on each pass. With three frequencies the columns
            // are FREQ0, FREQ1 and FREQ2, matching the second dimension of the arrays.
            for (int i = 0; i < QueryFrequencyCount(); i++)
            {
                colSweepFreq.Add(new TableColumn() { name = String.Format("FREQ{0}", i), type = typeof(double) });
            }

            BaseCalUtil.GenerateTable<short>(this, this.m_dataSet, "ATT1_ATTEN_PATH", colSweepFreq, this.m_ATT1_ATTEN_PATH_SETTING);
            BaseCalUtil.GenerateTable<short>(this, this.m_dataSet, "ATT1_BYPASS_PATH", colSweepFreq, this.m_ATT1_BYPASS_PATH_SETTING);
            BaseCalUtil.GenerateTable<short>(this, this.m_dataSet, "ATT2_ATTEN_PATH", colSweepFreq, this.m_ATT2_ATTEN_PATH_SETTING);
            BaseCalUtil.GenerateTable<short>(this, this.m_dataSet, "ATT2_BYPASS_PATH", colSweepFreq, this.m_ATT2_BYPASS_PATH_SETTING);
            BaseCalUtil.GenerateTable<short>(this, this.m_dataSet, "ATT3X", colSweepFreq, this.m_ATT3X_SETTING);
            BaseCalUtil.GenerateTable<short>(this, this.m_dataSet, "ATT5_ATTEN_PATH", colSweepFreq, this.m_ATT5_ATTEN_PATH_SETTING);
            BaseCalUtil.GenerateTable<short>(this, this.m_dataSet, "ATT5_BYPASS_PATH", colSweepFreq, this.m_ATT5_BYPASS_PATH_SETTING);
            BaseCalUtil.GenerateTable<short>(this, this.m_dataSet, "ATT6_ATTEN_PATH", colSweepFreq, this.m_ATT6_ATTEN_PATH_SETTING);
            BaseCalUtil.GenerateTable<short>(this, this.m_dataSet, "ATT6_BYPASS_PATH", colSweepFreq, this.m_ATT6_BYPASS_PATH_SETTING);
            BaseCalUtil.GenerateTable<int>(this, m_dataSet, "LOOPBACK_MEASUREMENTS", colSweepFreq, m_LOOKBACK_MEASUREMENTS);
            // AMPLITUDE_BASE is an int[2] shown as one column with a row each for the high and low
            // base levels in mdBm.
            BaseCalUtil.GenerateTable<int>(this, this.m_dataSet, "AMPLITUDE_BASE", new List<TableColumn>() { new TableColumn() { name = "AMP_BASE", type = typeof(double) } }, m_AMPLITUDE_BASE);
            BaseCalUtil.GenerateTable<short>(this, this.m_dataSet, "ATTEN_PATH_CORRECTION", colSweepFreq, this.m_ATTEN_PATH_CORRECTION);
            BaseCalUtil.GenerateTable<short>(this, this.m_dataSet, "BYPASS_PATH_CORRECTION", colSweepFreq, this.m_BYPASS_PATH_CORRECTION);
            BaseCalUtil.GenerateTable<int>(this, this.m_dataSet, "ATTEN_PATH_FLATNESS", colSweepFreq, this.m_ATTEN_PATH_FLATNESS);
            BaseCalUtil.GenerateTable<int>(this, this.m_dataSet, "BYPASS_PATH_FLATNESS", colSweepFreq, this.m_BYPASS_PATH_FLATNESS);
            BaseCalUtil.GenerateTable<short>(this, this.m_dataSet, "IQ_BOOST", new List<TableColumn>() { new TableColumn() { name = "IQ_BOOST", type = typeof(double) } }, m_IQ_BOOST);
            BaseCalUtil.GenerateTable<short>(this, this.m_dataSet, "ATT1_DEFAULT", colSweepFreq, this.m_ATT1_DEFAULT);
            BaseCalUtil.GenerateTable<short>(this, this.m_dataSet, "ATT2_DEFAULT", colSweepFreq, this.m_ATT2_DEFAULT);
            BaseCalUtil.GenerateTable<short>(this, this.m_dataSet, "ATT5_ATTEN_PATH_DEFAULT", new List<TableColumn>() { new TableColumn() { name = "ATT5_ATTEN_PATH_DEFAULT", type = typeof(double) } }, m_ATT5_ATTEN_PATH_DEFAULT);
            BaseCalUtil.GenerateTable<short>(this, this.m_dataSet, "ATT6_ATTEN_PATH_DEFAULT", new List<TableColumn>() { new TableColumn() { name = "ATT6_ATTEN_PATH_DEFAULT", type = typeof(double) } }, m_ATT6_ATTEN_PATH_DEFAULT);
            BaseCalUtil.GenerateTable<short>(this, this.m_dataSet, "ATT5_BYPASS_PATH_DEFAULT", new List<TableColumn>() { new TableColumn() { name = "ATT5_BYPASS_PATH_DEFAULT", type = typeof(double) } }, m_ATT5_BYPASS_PATH_DEFAULT);
            BaseCalUtil.GenerateTable<short>(this, this.m_dataSet, "ATT6_BYPASS_PATH_DEFAULT", new List<TableColumn>() { new TableColumn() { name = "ATT6_BYPASS_PATH_DEFAULT", type = typeof(double) } }, m_ATT6_BYPASS_PATH_DEFAULT);
        }

        /// <summary>
        /// Ignores tableNumber: resetting any one table resets all of them.
        /// </summary>
        protected override bool ResetTable(int tableNumber)
        {
            return ResetTables();
        }

        /// <summary>
        /// Restores defaults and refreshes every table. SetDefaultValues regenerates the amplitude
        /// base and the attenuator settings. The listed default, loopback, correction, flatness and
        /// IQ boost arrays are zeroed, and each DataTable is then reset through its accessor. Stops
        /// at the first failed table. Returns the last result, or false when the DataSet has no
        /// tables.
        /// </summary>
        protected override bool ResetTables()
        {
            bool bResult = false;
            int tableNumber = 0;
            if (m_dataSet == null)
                this.GenerateTables();
            SetDefaultValues();

            BaseCalUtil.ResetArray(this, this.m_ATT1_DEFAULT, (short)0);
            BaseCalUtil.ResetArray(this, this.m_ATT2_DEFAULT, (short)0);
            BaseCalUtil.ResetArray(this, this.m_ATT5_ATTEN_PATH_DEFAULT, (short)0);
            BaseCalUtil.ResetArray(this, this.m_ATT6_ATTEN_PATH_DEFAULT, (short)0);

            BaseCalUtil.ResetArray(this, this.m_LOOKBACK_MEASUREMENTS, (int)0);

            BaseCalUtil.ResetArray(this, this.m_ATTEN_PATH_CORRECTION, (short)0);
            BaseCalUtil.ResetArray(this, this.m_BYPASS_PATH_CORRECTION, (short)0);
            BaseCalUtil.ResetArray(this, this.m_ATTEN_PATH_FLATNESS, (int)0);
            BaseCalUtil.ResetArray(this, this.m_BYPASS_PATH_FLATNESS, (int)0);
            BaseCalUtil.ResetArray(this, this.m_IQ_BOOST, (short)0);

            Type T;
            foreach (DataTable table in this.m_dataSet.Tables)
            {
                // Every table must carry an int "TableNumber" extended property; the unboxing cast
                // throws if it is missing or of another type.
                tableNumber = (int)table.ExtendedProperties[(object)"TableNumber"];
                // The element type decides which generic instantiation is used, so that
                // TransTableNumber2Array's ChangeType call gets a matching type.
                TransTableNumber2ArrayInfo(out T, tableNumber);
                if (T == typeof(short))
                {
                    bResult = BaseCalUtil.ResetTableGenerics<short>(this, this.m_dataSet, tableNumber, TransTableNumber2Array<short>);
                }
                else if (T == typeof(int))
                {
                    bResult = BaseCalUtil.ResetTableGenerics<int>(this, this.m_dataSet, tableNumber, TransTableNumber2Array<int>);
                }
                if (!bResult)
                    break;
            }
            return bResult;
        }

        /// <summary>
        /// Writes one cell edited in the DataSet back into the matching array. It looks for the
        /// table with that number, dispatches on element type and stops after the first success.
        /// Returns false when no table matches or the helper reports failure.
        /// </summary>
        protected override bool UpdateSingleValueFromTables(int tableNumber, int rowNumber, int columnNumber, double value)
        {
            bool bResult = false;
            foreach (DataTable table in this.m_dataSet.Tables)
            {
                if (tableNumber == (int)table.ExtendedProperties[(object)"TableNumber"])
                {
                    Type T;
                    TransTableNumber2ArrayInfo(out T, tableNumber);
                    if (T == typeof(short))
                    {
                        bResult = BaseCalUtil.UpdateSingleValueFromTablesGenerics<short>(this, tableNumber, rowNumber, columnNumber, value, TransTableNumber2Array<short>);
                    }
                    else if (T == typeof(int))
                    {
                        bResult = BaseCalUtil.UpdateSingleValueFromTablesGenerics<int>(this, tableNumber, rowNumber, columnNumber, value, TransTableNumber2Array<int>);
                    }
                    if (bResult)
                        break;
                }
            }
            return bResult;
        }

        /// <summary>
        /// Same lookup and dispatch as UpdateSingleValueFromTables, but copies a whole row of
        /// values into the array row.
        /// </summary>
        protected override bool UpdateSingleRowFromTables(int tableNumber, int rowNumber, object[] values)
        {
            bool bResult = false;
            foreach (DataTable table in this.m_dataSet.Tables)
            {
                if (tableNumber == (int)table.ExtendedProperties[(object)"TableNumber"])
                {
                    Type T;
                    TransTableNumber2ArrayInfo(out T, tableNumber);
                    if (T == typeof(short))
                    {
                        bResult = BaseCalUtil.UpdateSingleRowFromTablesGenerics<short>(this, tableNumber, rowNumber, values, TransTableNumber2Array<short>);
                    }
                    else if (T == typeof(int))
                    {
                        bResult = BaseCalUtil.UpdateSingleRowFromTablesGenerics<int>(this, tableNumber, rowNumber, values, TransTableNumber2Array<int>);
                    }
                    if (bResult)
                        break;
                }
            }
            return bResult;
        }

        /// <summary>
        /// Same lookup and dispatch, copying one column of values. For frequency tables a column is
        /// one frequency point across all rows.
        /// </summary>
        protected override bool UpdateSingleColumnFromTables(int tableNumber, int columnNumber, double[] values)
        {
            bool bResult = false;
            foreach (DataTable table in this.m_dataSet.Tables)
            {
                if (tableNumber == (int)table.ExtendedProperties[(object)"TableNumber"])
                {
                    Type T;
                    TransTableNumber2ArrayInfo(out T, tableNumber);
                    if (T == typeof(short))
                    {
                        bResult = BaseCalUtil.UpdateSingleColumnFromTablesGenerics<short>(this, tableNumber, columnNumber, values, TransTableNumber2Array<short>);
                    }
                    else if (T == typeof(int))
                    {
                        bResult = BaseCalUtil.UpdateSingleColumnFromTablesGenerics<int>(this, tableNumber, columnNumber, values, TransTableNumber2Array<int>);
                    }
                    if (bResult)
                        break;
                }
            }
            return bResult;
        }

        /// <summary>
        /// This pieces together the entire tree of source responses
        /// it is critical to pay attention to this as the model perfectly
        /// depends upon the algorithm here
        /// </summary>
        public void GenerateTotalCompensationTable()
        {
            // gen1 is the number of non-loopback path rows, and rows at gen1 and above are
            // loopback rows. gen2 is the number of rows per modulator channel. For example, with 2
            // modulator paths, 9 port paths and 4 ATT6 groups, gen2 is 36 and gen1 is 72. Row 50
            // is then the Low channel (50/36 = 1), ATT6 group (50/9)%4 = 1 and port case 50%9 = 5.
            int gen1 = HardwareConstants.CALIBRATION_MODULATOR_PATH * HardwareConstants.CALIBRATION_PORT_PATH * HardwareConstants.CALIBRATION_ATT6_DIFFERENTIATE;
            int gen2 = HardwareConstants.CALIBRATION_PORT_PATH * HardwareConstants.CALIBRATION_ATT6_DIFFERENTIATE;

            // Software band numbers whose responses take the single-argument Complex construction
            // when the band has more than one point. All other bands store a real part only.
            double[] expandedBands = HardwareConstants.GuaranteeBands4Align;

            Boards.Modulator.eOutputChannel channelorder1 = Boards.Modulator.eOutputChannel.High;
            RFIOPort portToTest = RFIOPort.PortNone;
            RFIOSrcPath pathToTest = RFIOSrcPath.HighPwr;
            RFIOPath path = RFIOPath.PathNone;
            int att6 = 0;

            // The source frequency table from RfResponseCal. The value at row 2, column BandIndex,
            // set by the BandFreuency constructor through ref, is the upper frequency limit used
            // when sampling below.
            double[,] m_SRC_FREQUENCY_INDEX = (CalModels as SourceCal).RfResponseCal.m_SRC_FREQUENCY_INDEX;

            Stopwatch timers = new Stopwatch();
            timers.Start();

            Stopwatch swp1 = new Stopwatch();
            swp1.Start();
            int BandIndex = 0;
            // Band frequencies are later multiplied by 1000.0 before being passed as Hz values, so
            // this grid holds them in units of 1000 Hz.
            BandFreuency tableFormatted = new BandFreuency(m_SRC_FREQUENCY_INDEX, ref BandIndex, 1000.0);

            Dictionary<int, double> requiredMinStep = HardwareConstants.RFMinStepForGenerateToltalCompensationTable;

            // Refines each band to an equal step no coarser than the per-band minimum. The cache
            // is laid out on this expanded grid, and m_Hilbert_frequecy later maps query
            // frequencies onto it.
            tableFormatted.ExpandToEqualStep(requiredMinStep);

            swp1.Stop();

            Stopwatch swp2 = new Stopwatch();
            swp2.Start();
            // Working table in dB, laid out as [path row][attenuation row][band][point]. Rows for
            // ports skipped below stay null.
            double[][][][] m_FLATNESS_PORT_RESPONSE_LOG_BASE = new double[this.QueryFlatnessPortNum()][][][];
            double[][] bandExpandedQueryIndices = new double[tableFormatted.AllBands.Length][];
            int iband = 0;
            // Maps every expanded band point to RfResponseCal's fractional frequency index. A band
            // with two or more points uses start plus step; for example, points 1000 and 1020 give
            // a 20000 Hz step. A single-point band queries its one frequency. The step form relies
            // on the equal spacing from ExpandToEqualStep.
            foreach (TxBandFrequencies band in tableFormatted.AllBands)
            {
                if (band.Frequencies.Length >= 2)
                {
                    double stepInHz = (band.Frequencies[1] - band.Frequencies[0]) * 1000.0;
                    bandExpandedQueryIndices[iband++] = (CalModels as SourceCal).RfResponseCal.QueryFrequencyIndexArray(band.HardwardBand, band.SoftwareBand, band.Frequencies[0] * 1000.0, stepInHz, band.Frequencies.Length);
                }
                else
                {
                    bandExpandedQueryIndices[iband++] = new double[] {
                        (CalModels as SourceCal).RfResponseCal.QueryFrequencyIndex(band.HardwardBand, band.SoftwareBand, band.Frequencies[0] * 1000.0)};

                }
            }
            //now build  table
            for (int i = 0; i < this.QueryFlatnessPortNum(); i++)
            {
                // Rows from gen1 onward are loopback rows: the first is the High channel and the
                // rest are Low. The port, path and att6 values from the previous row are not used
                // for them.
                if (i >= gen1)
                {
                    path = RFIOPath.PathLoopback;
                    if (i == gen1)
                    {
                        channelorder1 = Boards.Modulator.eOutputChannel.High;
                    }
                    else
                    {
                        channelorder1 = Boards.Modulator.eOutputChannel.Low;
                    }
                }
                else
                {
                    // The first gen2 rows belong to the High channel and the rows after them to
                    // the Low channel.
                    if (i / gen2 == 0)
                    {
                        channelorder1 = Boards.Modulator.eOutputChannel.High;
                    }
                    else
                    {
                        channelorder1 = Boards.Modulator.eOutputChannel.Low;
                    }



                    //select the ATT6 setting
                    int k = ((i / (HardwareConstants.CALIBRATION_PORT_PATH)) % HardwareConstants.CALIBRATION_ATT6_DIFFERENTIATE);
                    // Each ATT6 group is sampled at one representative ATT6 value (0, 7, 15 or
                    // 23). These equal the lower bounds QueryRfResponseResidual uses to put an
                    // att6 back into a group.
                    switch (k)
                    {
                        case 0:
                            att6 = 0;
                            break;
                        case 1:
                            att6 = 7;
                            break;
                        case 2:
                            att6 = 15;
                            break;
                        case 3:
                            att6 = 23;
                            break;
                        default:
                            att6 = 0;
                            break;

                    }

                    //select the port and path

                    k = (i % HardwareConstants.CALIBRATION_PORT_PATH);
                    // Cases 4 to 7 set only the port, so pathToTest keeps the value from the
                    // previous row. Indices above 8 keep the previous port and path. The port is
                    // then checked against CALIBRATION_VALID_PORTS, and rows for other ports are
                    // skipped.
                    switch (k)
                    {
                        case 0:
                            portToTest = RFIOPort.PortHalfDuplex1;
                            pathToTest = RFIOSrcPath.HighPwr;
                            break;
                        case 1:
                            portToTest = RFIOPort.PortHalfDuplex1;
                            pathToTest = RFIOSrcPath.LowPwr;
                            break;
                        case 2:
                            portToTest = RFIOPort.PortHalfDuplex2;
                            pathToTest = RFIOSrcPath.HighPwr;
                            break;
                        case 3:
                            portToTest = RFIOPort.PortHalfDuplex2;
                            pathToTest = RFIOSrcPath.LowPwr;
                            break;
                        case 4:
                            portToTest = RFIOPort.PortFullDuplex1;
                            break;
                        case 5:
                            portToTest = RFIOPort.PortFullDuplex2;
                            break;
                        case 6:
                            portToTest = RFIOPort.PortFullDuplex3;
                            break;
                        case 7:
                            portToTest = RFIOPort.PortFullDuplex4;
                            break;
                        case 8:
                            portToTest = RFIOPort.PortHalfDuplex1;
                            pathToTest = RFIOSrcPath.Through;
                            break;
                    }
                    //skip ports that are not calibrated
                    if (!HardwareConstants.CALIBRATION_VALID_PORTS.Contains((int)portToTest))
                        continue;
                }


                //generate from one port
                m_FLATNESS_PORT_RESPONSE_LOG_BASE[i] = new double[m_FLATNESSATT_NUMBER][][];
                // Row j of each port row is the total attenuation row passed to
                // QueryFlatnessPower. Loopback rows fill all 125 rows with the same values,
                // because their formula does not use j.
                for (int j = 0; j < m_FLATNESSATT_NUMBER; j++)
                {
                    
                    m_FLATNESS_PORT_RESPONSE_LOG_BASE[i][j] = new double[tableFormatted.AllBands.Length][];
                    int iband2 = 0;
                    foreach (TxBandFrequencies band in tableFormatted.AllBands)
                    {
                        List<double> responseAtFrequencies = new List<double>();

                        for (int k = 0; k < bandExpandedQueryIndices[iband2].Length; k++)
                        {
                            // Only points up to the source table's limit are computed. Above it,
                            // only the band's last point gets a value (by extrapolation) and the
                            // points in between are dropped, so a stored band can hold fewer
                            // points than the grid.
                            if (band.Frequencies[k] <= m_SRC_FREQUENCY_INDEX[2, BandIndex])
                            {
                                double freqindex = bandExpandedQueryIndices[iband2][k];
                                if (path == RFIOPath.PathLoopback)
                                {

                                    // Loopback response: the interpolated loopback measurement
                                    // minus the source align offset, converted from mdB to dB.
                                    responseAtFrequencies.Add((QueryLoopbackMeasurements(channelorder1, freqindex)
                                      - (CalModels as SourceCal).SourceOffsetCal.QuerySourceAlignOffset(channelorder1, freqindex)) /
                                      1000.0);
                                }
                                else
                                {
                                    // Port response: the flatness power at attenuation row j,
                                    // minus the port correction for this port, ATT6 value and
                                    // path, minus the source align offset, all divided by 1000 to
                                    // give dB.
                                    responseAtFrequencies.Add((QueryFlatnessPower(channelorder1, freqindex, j)
                                        - (CalModels as SourceCal).RfResponseCal.QueryPortCorrectionFactor(portToTest, freqindex, att6, pathToTest)
                                        - (CalModels as SourceCal).SourceOffsetCal.QuerySourceAlignOffset(channelorder1, freqindex)) /
                                        1000.0);
                                }
                            }
                            else if (k == band.Frequencies.Length - 1)
                            {
                                //extrapolate from the two prior points
                                if (responseAtFrequencies.Count > 1)
                                {

                                    // Linear extrapolation through the last two stored values,
                                    // taken to lie at frequencies k-2 and k-1. For example, 1.0 at
                                    // 100 and 1.2 at 110 give 1.0 + (130-100)*(0.2/10) = 1.6 at
                                    // 130. With fewer than two values the first value is repeated,
                                    // and an empty list would throw.
                                    responseAtFrequencies.Add(responseAtFrequencies[responseAtFrequencies.Count - 2] +
                                        ((band.Frequencies[k] - band.Frequencies[k - 2])
                                        * ((responseAtFrequencies[responseAtFrequencies.Count - 1] - responseAtFrequencies[responseAtFrequencies.Count - 2])
                                        / (band.Frequencies[k - 1] - band.Frequencies[k - 2]))));
                                }
                                else
                                {
                                    //no choice here, just using the 1st frequency.
                                    responseAtFrequencies.Add(responseAtFrequencies[0]);
                                }
                            }
                        }
                        // Stores this band's dB values. iband2 follows the same band order as
                        // bandExpandedQueryIndices.
                        m_FLATNESS_PORT_RESPONSE_LOG_BASE[i][j][iband2++] = responseAtFrequencies.ToArray();
                    }
                }
            }

            swp2.Stop();

            Stopwatch swp3 = new Stopwatch();
            swp3.Start();

            // The cache gets one entry per path row. Rows that were skipped get 125 attenuation
            // slots so they can be filled with neutral values below.
            Complex[][][][] m_FLATNESS_PORT_RESPONSE_Hilbert = new Complex[m_FLATNESS_PORT_RESPONSE_LOG_BASE.Length][][][];
            for (int i = 0; i < m_FLATNESS_PORT_RESPONSE_Hilbert.Length; i++)
            {
                if (m_FLATNESS_PORT_RESPONSE_LOG_BASE[i] != null)
                    m_FLATNESS_PORT_RESPONSE_Hilbert[i] = new Complex[m_FLATNESS_PORT_RESPONSE_LOG_BASE[i].Length][][];
                else
                    m_FLATNESS_PORT_RESPONSE_Hilbert[i] = new Complex[m_FLATNESSATT_NUMBER][][];
            }
            for (int i = 0; i < m_FLATNESS_PORT_RESPONSE_LOG_BASE.Length; i++)
            {
                if (m_FLATNESS_PORT_RESPONSE_LOG_BASE[i] != null)
                {
                    for (int j = 0; j < m_FLATNESS_PORT_RESPONSE_LOG_BASE[i].Length; j++)
                    {
                        m_FLATNESS_PORT_RESPONSE_Hilbert[i][j] = new Complex[m_FLATNESS_PORT_RESPONSE_LOG_BASE[i][j].Length][];
                        for (int k = 0; k < m_FLATNESS_PORT_RESPONSE_LOG_BASE[i][j].Length; k++)
                        {
                            Complex[] ch = null;
                            // Expanded software bands with more than one point use the
                            // single-argument Complex constructor for each value. Other bands, or
                            // bands with a single point, put the dB value in the real part and 0
                            // in the imaginary part.
                            if (expandedBands.Contains((double)tableFormatted.AllBands[k].SoftwareBand) && m_FLATNESS_PORT_RESPONSE_LOG_BASE[i][j][k].Length > 1)
                            {
                                ch = new Complex[m_FLATNESS_PORT_RESPONSE_LOG_BASE[i][j][k].Length];
                                for (int l = 0; l < ch.Length; l++)
                                    ch[l] = new Complex(m_FLATNESS_PORT_RESPONSE_LOG_BASE[i][j][k][l]);
                            }
                            else
                            {
                                ch = new Complex[m_FLATNESS_PORT_RESPONSE_LOG_BASE[i][j][k].Length];
                                int ll = 0;
                                foreach (double ld in m_FLATNESS_PORT_RESPONSE_LOG_BASE[i][j][k])
                                {
                                    ch[ll++] = new Complex(ld, 0);
                                }
                            }
                            m_FLATNESS_PORT_RESPONSE_Hilbert[i][j][k] = ch;
                        }
                    }
                }
                else
                {
                    // Skipped port rows get default Complex values sized to each band's query
                    // points. A residual query for an uncalibrated port then reads these values
                    // instead of failing on a null row.
                    for (int j = 0; j < m_FLATNESSATT_NUMBER; j++)
                    {
                        m_FLATNESS_PORT_RESPONSE_Hilbert[i][j] = new Complex[tableFormatted.AllBands.Length][];
                        int iband2 = 0;
                        foreach (TxBandFrequencies band in tableFormatted.AllBands)
                        {
                            Complex[] ce = new Complex[bandExpandedQueryIndices[iband2].Length];
                            for (int k = 0; k < bandExpandedQueryIndices[iband2].Length; k++)
                            {
                                ce[k] = new Complex();
                            }
                            m_FLATNESS_PORT_RESPONSE_Hilbert[i][j][iband2++] = ce;
                        }
                    }
                }
            }
            swp3.Stop();
            // The cache and its frequency grid are published together. Residual queries compute
            // band and point indices from m_Hilbert_frequecy and read them from this cache, so the
            // two must describe the same grid.
            this.m_FLATNESS_PORT_RESPONSE_Hilbert = m_FLATNESS_PORT_RESPONSE_Hilbert;
            this.m_Hilbert_frequecy = tableFormatted;
            timers.Stop();
        }

        #region query functions
        public override int NumberOfTables
        {
            get
            {
                // A fixed count reported to the base class. GenerateTables itself adds 22 tables.
                return 40;
            }
        }

        /// <summary>
        /// Query the calibration tables to the reference level power.  Ideally clip 
        /// targeed power levels to within the [0,99] range.  
        /// Wide enough range to support target power levels before cutting off target power.
        /// </summary>
        /// <param name="rfPath">Used to distinguish the sweep to be accessed</param>
        /// <param name="commonNodePower">Amplitude in milli_dBm</param>
        /// <param name="frequencyIndex">Frequency index</param>
        public int QueryPowerRow(Boards.Modulator.eOutputChannel rfPath, int commonNodePower, double frequencyIndex)
        {
            // Converts a common node power in mdBm to a 1 dB amplitude row. The High channel
            // counts down from m_AMPLITUDE_BASE[0] and the Low channel counts up from
            // m_AMPLITUDE_BASE[1]. For example, High with a base of 20000 and power 5400 gives
            // round(14.6) = 15; Low with a base of -100000 and power -50000 gives 50. Results are
            // clamped to 0..99, and frequencyIndex is not used.
            int powerRow = 0;

            // BasePower is in [mdBm], conpensation table is in 1 dBm step
            if (rfPath == Boards.Modulator.eOutputChannel.High)
            {
                powerRow = (int)Math.Round((double)((m_AMPLITUDE_BASE[0] - commonNodePower) / 1000.0));
            }
            else
            {
                powerRow = (int)Math.Round((double)((commonNodePower - m_AMPLITUDE_BASE[1]) / 1000.0));
            }

            if (powerRow < 0)
            {
                powerRow = 0;
            }

            if (powerRow >= m_AMPLITUDE_NUMBER)
            {
                powerRow = m_AMPLITUDE_NUMBER - 1;
            }

            return powerRow;
        }

        /// <summary>
        /// Query the ATT1 
        /// </summary>
        /// <param name="rfPath">Distinguish the sweep to be accessed</param>
        /// <param name="frequencyIndex">Frequency index</param>
        /// <param name="amplitudeIndex">Amplitude index</param>
        public short QueryATT1(Boards.Modulator.eOutputChannel rfPath, double frequencyIndex, int amplitudeIndex)
        {

            // The High channel reads the bypass table and every other channel reads the atten
            // table. QueryATT2, QueryATT5 and QueryATT6 follow the same rule.
            short tmpsttng1 = 0;

            if (rfPath == Boards.Modulator.eOutputChannel.High)
            {
                tmpsttng1 = QueryATTx(m_ATT1_BYPASS_PATH_SETTING, frequencyIndex, amplitudeIndex);
            }
            else
            {
                tmpsttng1 = QueryATTx(m_ATT1_ATTEN_PATH_SETTING, frequencyIndex, amplitudeIndex);
            }
            return tmpsttng1;

        }


        /// <summary>
        /// Query the ATT2
        /// </summary>
        /// <param name="rfPath">Distinguish the sweep to be accessed</param>
        /// <param name="frequencyIndex">Frequency index</param>
        /// <param name="amplitudeIndex">Amplitude index</param>
        public short QueryATT2(Boards.Modulator.eOutputChannel rfPath, double frequencyIndex, int amplitudeIndex)
        {
            short att2 = 0;

            if (rfPath == Boards.Modulator.eOutputChannel.High)
            {
                att2 = QueryATTx(m_ATT2_BYPASS_PATH_SETTING, frequencyIndex, amplitudeIndex);
            }
            else
            {
                att2 = QueryATTx(m_ATT2_ATTEN_PATH_SETTING, frequencyIndex, amplitudeIndex);
            }

            return att2;
        }


        /// <summary>
        /// Query the ATT3X, X stands for 3 and 4 (ATT3 and ATT4)
        /// </summary>
        /// <param name="rfPath">Distinguish the sweep to be accessed</param>
        /// <param name="frequencyIndex">Frequency index</param>
        /// <param name="amplitudeIndex">Amplitude index</param>
        public short QueryATT3X(Boards.Modulator.eOutputChannel rfPath, double frequencyIndex, int amplitudeIndex)
        {
            // rfPath is not used: both channels share m_ATT3X_SETTING.
            return QueryATTx(m_ATT3X_SETTING, frequencyIndex, amplitudeIndex);

        }


        /// <summary>
        /// Query the ATT5
        /// </summary>
        /// <param name="rfPath">Distinguish the sweep to be accessed</param>
        /// <param name="frequencyIndex">Frequency index</param>
        /// <param name="amplitudeIndex">Amplitude index</param>
        public short QueryATT5(Boards.Modulator.eOutputChannel rfPath, double frequencyIndex, int amplitudeIndex)
        {
            short att5 = 0;

            if (rfPath == Boards.Modulator.eOutputChannel.High)
            {
                att5 = QueryATTx(m_ATT5_BYPASS_PATH_SETTING, frequencyIndex, amplitudeIndex);
            }
            else
            {
                att5 = QueryATTx(m_ATT5_ATTEN_PATH_SETTING, frequencyIndex, amplitudeIndex);
            }

            return att5;

        }


        /// <summary>
        /// Query the ATT6
        /// </summary>
        /// <param name="rfPath">Distinguish the sweep to be accessed</param>
        /// <param name="frequencyIndex">Frequency index</param>
        /// <param name="amplitudeIndex">Amplitude index</param>
        public short QueryATT6(Boards.Modulator.eOutputChannel rfPath, double frequencyIndex, int amplitudeIndex)
        {
            short att6 = 0;

            if (rfPath == Boards.Modulator.eOutputChannel.High)
            {
                att6 = QueryATTx(m_ATT6_BYPASS_PATH_SETTING, frequencyIndex, amplitudeIndex);
            }
            else
            {
                att6 = QueryATTx(m_ATT6_ATTEN_PATH_SETTING, frequencyIndex, amplitudeIndex);
            }

            return att6;
        }

        /// <summary>
        /// Looks up a setting without interpolation. The frequency index is clamped to the table's
        /// columns and floored, so 3.7 reads column 3, and 250 on a 200-column table reads column
        /// 199. The amplitude index is used as given, so it must already be in 0..99, as
        /// QueryPowerRow ensures.
        /// </summary>
        private short QueryATTx(short[,] attArray, double frequencyIndex, int amplitdueIndex)
        {
            if (frequencyIndex < 0)
            {
                frequencyIndex = 0;
            }
            if (frequencyIndex >= attArray.GetLength(1))
            {
                frequencyIndex = attArray.GetLength(1) - 1;
            }
            return attArray[amplitdueIndex, (int)Math.Floor(frequencyIndex)];
        }

        /// <summary>
        /// Query the compensation value of Attenuator Path compensation table.
        /// </summary>
        public short QueryAttenCorrectionFactor(Boards.Modulator.eOutputChannel rfPath, double frequencyIndex, int amplitudeIndex)
        {
            // Correction value at the floored, clamped frequency column minus the interpolated
            // flatness for the same amplitude row, truncated to short. For example, 500 minus
            // 120.6 gives 379. Returns 0 when the chosen table is null.
            double tmp = 0.0;
            short[,] compArray = null;
            if (rfPath == Boards.Modulator.eOutputChannel.High)
            {
                compArray = m_BYPASS_PATH_CORRECTION;
            }
            else
            {
                compArray = m_ATTEN_PATH_CORRECTION;
            }

            // Consistency check for m_BYPASS_PATH_CORRECTION and m_ATTEN_PATH_CORRECTION
            if (compArray != null)
            {
                if (frequencyIndex < 0)
                {
                    frequencyIndex = 0;
                }
                if (frequencyIndex >= compArray.GetLength(1))
                {
                    frequencyIndex = compArray.GetLength(1) - 1;
                }

                //Get the compensation value of Attenuator Path compensation table.
                tmp = compArray[amplitudeIndex, (int)(Math.Floor(frequencyIndex))]
                    - this.QueryFlatness(rfPath, frequencyIndex, amplitudeIndex);



            } // if
            return (short)(tmp);
        }


        /// <summary>
        /// Query the compensation value of Flatness Attenuator Path compensation table.
        /// </summary>
        ///<returns> flatness,in mdb
        /// </returns>
        public double QueryFlatness(Boards.Modulator.eOutputChannel rfPath, double frequencyIndex, int attIndex)
        {
            // The flatness row is the total attenuation the setting tables give at this amplitude
            // row and frequency. The High channel uses ATT1+ATT2+ATT5+ATT6 and the Low channel
            // uses ATT3X+ATT5+ATT6. The value is then interpolated linearly across frequency, and
            // the sum must be below 125 to index a row. Returns 0 when the table is null.
            double tmp = 0.0;
            int[,] compArray = null;
            int attenDirection = 0;

            if (rfPath == Boards.Modulator.eOutputChannel.High)
            {
                compArray = m_BYPASS_PATH_FLATNESS;
                attenDirection = (int)(QueryATT1(rfPath, frequencyIndex, attIndex) + QueryATT2(rfPath, frequencyIndex, attIndex)
                    + QueryATT5(rfPath, frequencyIndex, attIndex) + QueryATT6(rfPath, frequencyIndex, attIndex));
            }
            else
            {
                compArray = m_ATTEN_PATH_FLATNESS;
                attenDirection = (int)(QueryATT3X(rfPath, frequencyIndex, attIndex) + QueryATT5(rfPath, frequencyIndex, attIndex)
                    + QueryATT6(rfPath, frequencyIndex, attIndex));
            }

            if (compArray != null)
            {
                if (frequencyIndex < 0)
                {
                    frequencyIndex = 0;
                }
                if (frequencyIndex >= compArray.GetLength(1))
                {
                    frequencyIndex = compArray.GetLength(1) - 1;
                }
                if (attIndex < 0)
                {
                    attIndex = 0;
                }
                if (attIndex >= compArray.GetLength(0))
                {
                    attIndex = compArray.GetLength(0) - 1;
                }

                //Linear interpolation
                tmp = (compArray[attenDirection, (int)(Math.Ceiling(frequencyIndex))] - compArray[attenDirection, (int)(Math.Floor(frequencyIndex))]) *
                    (frequencyIndex - Math.Floor(frequencyIndex)) + compArray[attenDirection, (int)(Math.Floor(frequencyIndex))];



            } // if
            return tmp;
        }

        /// <summary>
        /// Query the compensation value of Flatness Attenuator Path compensation table.
        /// </summary>
        /// <param name="totalAttenation">Total attenuation index</param>
        ///<returns> flatness,in mdb
        /// </returns>
        public double QueryFlatnessPower(Boards.Modulator.eOutputChannel rfPath, double frequencyIndex, int totalAttenation)
        {
            // Same interpolation as QueryFlatness, but the caller gives the attenuation row
            // directly and it is not clamped. GenerateTotalCompensationTable passes rows 0 to 124.
            double tmp = 0.0;
            int[,] compArray = null;

            if (rfPath == Boards.Modulator.eOutputChannel.High)
            {
                compArray = m_BYPASS_PATH_FLATNESS;

            }
            else
            {
                compArray = m_ATTEN_PATH_FLATNESS;

            }

            if (compArray != null)
            {
                if (frequencyIndex < 0)
                {
                    frequencyIndex = 0;
                }
                if (frequencyIndex >= compArray.GetLength(1))
                {
                    frequencyIndex = compArray.GetLength(1) - 1;
                }

                //Linear interpolation
                tmp = (compArray[totalAttenation, (int)(Math.Ceiling(frequencyIndex))] - compArray[totalAttenation, (int)(Math.Floor(frequencyIndex))]) *
                    (frequencyIndex - Math.Floor(frequencyIndex)) + compArray[totalAttenation, (int)(Math.Floor(frequencyIndex))];



            } // if
            return tmp;
        }

        /// <summary>
        /// Query the compensation value of Source Loopback
        /// </summary>
        public double QueryLoopbackMeasurements(Boards.Modulator.eOutputChannel rfPath, double frequencyIndex)
        {

            // Row 0 holds the High channel and row 1 the Low channel. The frequency index is
            // clamped and interpolated linearly between neighbouring columns. There is no null
            // check, so the array must be allocated.
            int[,] compArray = m_LOOKBACK_MEASUREMENTS;
            double tmp = 0.0;

            if (frequencyIndex < 0)
            {
                frequencyIndex = 0;
            }
            if (frequencyIndex >= compArray.GetLength(1))
            {
                frequencyIndex = compArray.GetLength(1) - 1;
            }

            //Linear interpolation
            tmp = (compArray[(rfPath == Boards.Modulator.eOutputChannel.High) ? 0 : 1, (int)(Math.Ceiling(frequencyIndex))] -
                compArray[(rfPath == Boards.Modulator.eOutputChannel.High) ? 0 : 1, (int)(Math.Floor(frequencyIndex))]) *
                (frequencyIndex - Math.Floor(frequencyIndex)) +
                compArray[(rfPath == Boards.Modulator.eOutputChannel.High) ? 0 : 1, (int)(Math.Floor(frequencyIndex))];

            return (double)(tmp);

        }

        /// <summary>
        /// Query the residualErr value
        /// </summary>
        /// <returns>residualError, in mdBm</returns>
        public int QueryResidualError(Boards.Modulator.eOutputChannel rfPath, int commonNodePower, int residualPortCorrection, int powerRow)
        {
            // Returns, in mdB, what QueryPowerRow rounded away, after applying a residual port
            // correction. For example, High with a base of 20000, power 5400, correction 0 and row
            // 15 gives 14.6 - 15 = -0.4, so -400. Low with row 50 and power -49700 gives 50 -
            // 50.3, so -300. The final cast truncates toward zero.
            double residualErr = 0.0;

            if (rfPath == Boards.Modulator.eOutputChannel.High)  // High power path
            {
                residualErr = ((double)m_AMPLITUDE_BASE[0] - ((double)commonNodePower + residualPortCorrection)) / 1000.0
                    - (double)powerRow;

            }
            else  // Low power path
            {
                residualErr = (double)powerRow - ((double)commonNodePower + residualPortCorrection - m_AMPLITUDE_BASE[1]) / 1000.0;

            }

            return (int)(residualErr * 1000.0);
        }

        /// <summary>
        /// Query the IQ boost
        /// </summary>
        public int QueryIQBoostPower(double frequencyIndex)
        {
            // Reads the floored frequency column without clamping, so the index must lie within
            // the IQ boost array.
            return m_IQ_BOOST[(int)(Math.Floor(frequencyIndex))];
        }

        ///<summary>
        /// retrieves the hard coded range of power levels that are at normal power levels.
        ///</summary>
        public void QueryAmplitudeBase(ref int highPowerLevel, ref int lowPowerLevel)
        {
            // The high and low base levels in mdBm that QueryPowerRow and QueryResidualError
            // measure amplitude rows from.
            highPowerLevel = m_AMPLITUDE_BASE[0];
            lowPowerLevel = m_AMPLITUDE_BASE[1];
        }

        /// <summary>
        /// Returns the linear complex residual gain for one frequency. It encodes the path row the
        /// same way GenerateTotalCompensationTable decodes it, interpolates the cached dB and cycle
        /// values between neighbouring points, and converts the result to magnitude and phase. Any
        /// failure gives unity gain.
        /// </summary>
        public Complex QueryRfResponseResidual(double frequencyInHz, int totalATT, int att6, Boards.Modulator.eOutputChannel modulatorPath, RFIOSrcPath rfioPath, RFIOPath portSelected, int hardwareBand, int softwareBand)
        {
            //Convert path to RowIndex
            int ATTDecompose = HardwareConstants.CALIBRATION_MODULATOR_PATH * HardwareConstants.CALIBRATION_PORT_PATH * HardwareConstants.CALIBRATION_ATT6_DIFFERENTIATE;
            int gen2 = HardwareConstants.CALIBRATION_PORT_PATH * HardwareConstants.CALIBRATION_ATT6_DIFFERENTIATE;
            int port = 0;

            // Loopback rows come after all gen1 path rows: row gen1 for the High channel and row
            // gen1+1 for the Low channel.
            if (portSelected == RFIOPath.PathLoopback)
            {
                if (modulatorPath == Boards.Modulator.eOutputChannel.High)
                {
                    port += ATTDecompose;
                }
                else
                {
                    port += ATTDecompose + 1;
                }
            }
            else
            {
                port += (modulatorPath == Boards.Modulator.eOutputChannel.High) ? 0 : gen2;

                bool correctedATT6 = false;

                // Picks the first ATT6 group whose range holds att6, with the last configured
                // group taking everything that is left. With 4 groups, att6 = 18 falls in group 2
                // and adds 2 × CALIBRATION_PORT_PATH; with 2 groups it reaches the last group at i
                // = 1.
                for (int i = 0; i < HardwareConstants.CALIBRATION_ATT6_DIFFERENTIATE && !correctedATT6; i++)
                {
                    switch (i)
                    {
                        case 0:
                            if (i == HardwareConstants.CALIBRATION_ATT6_DIFFERENTIATE - 1 || att6 < 7)
                            {
                                port += 0 * HardwareConstants.CALIBRATION_PORT_PATH;
                                correctedATT6 = true;
                            }
                            break;
                        case 1:
                            if (i == HardwareConstants.CALIBRATION_ATT6_DIFFERENTIATE - 1 || (att6 >= 7 && att6 < 15))
                            {
                                port += 1 * HardwareConstants.CALIBRATION_PORT_PATH;
                                correctedATT6 = true;
                            }
                            break;
                        case 2:
                            if (i == HardwareConstants.CALIBRATION_ATT6_DIFFERENTIATE - 1 || (att6 >= 15 && att6 < 23))
                            {
                                port += 2 * HardwareConstants.CALIBRATION_PORT_PATH;
                                correctedATT6 = true;
                            }
                            break;
                        case 3:
                            if (i == HardwareConstants.CALIBRATION_ATT6_DIFFERENTIATE - 1 || (att6 >= 23))
                            {
                                port += 3 * HardwareConstants.CALIBRATION_PORT_PATH;
                                correctedATT6 = true;
                            }
                            break;
                        default:
                            break;
                    }
                }

                // Adds the port offset within a group: HalfDuplex1 high and low power 0 and 1,
                // HalfDuplex2 2 and 3, FullDuplex1 to 4 are 4 to 7, and Tx1 through, high and low
                // are 8, 0 and 1. For example, with 9 port paths and 4 groups, Low, att6 10 and
                // FullDuplex2 give 36 + 9 + 5 = 50.
                switch (portSelected)
                {
                    case RFIOPath.PathHalfDuplex1:
                        switch (rfioPath)
                        {
                            case RFIOSrcPath.HighPwr:
                                break;
                            case RFIOSrcPath.LowPwr:
                                port += 1;
                                break;
                        }
                        break;
                    case RFIOPath.PathHalfDuplex2:
                        switch (rfioPath)
                        {
                            case RFIOSrcPath.HighPwr:
                                port += 2;
                                break;
                            case RFIOSrcPath.LowPwr:
                                port += 3;
                                break;
                        }
                        break;
                    case RFIOPath.PathFullDuplex1:
                        port += 4;
                        break;
                    case RFIOPath.PathFullDuplex2:
                        port += 5;
                        break;
                    case RFIOPath.PathFullDuplex3:
                        port += 6;
                        break;
                    case RFIOPath.PathFullDuplex4:
                        port += 7;
                        break;
                    case RFIOPath.PathTx1:
                        switch (rfioPath)
                        {
                            case RFIOSrcPath.Through:
                                port += 8;
                                break;
                            case RFIOSrcPath.HighPwr:
                                port += 0;
                                break;
                            case RFIOSrcPath.LowPwr:
                                port += 1;
                                break;
                        }
                        break;
                }
            }
            //Convert frequency to query index
            if (portSelected == RFIOPath.PathLoopback)
            {
                // Loopback rows hold the same values at every attenuation row, so row 0 is read.
                totalATT = 0;
            }

            int index = 0;
            Complex result;
            try
            {
                // Fractional point index within the band that index is set to. With no frequency
                // grid it returns 0, and index stays 0.
                double freqIndex = this.QueryFrequencyIndex(hardwareBand, softwareBand, frequencyInHz, ref index);

                Complex lowerz = this.m_FLATNESS_PORT_RESPONSE_Hilbert[port][totalATT][index][(int)(Math.Floor(freqIndex))];
                Complex upperz = this.m_FLATNESS_PORT_RESPONSE_Hilbert[port][totalATT][index][(int)(Math.Ceiling(freqIndex))];

                // Interpolates linearly between the floor and ceiling points before the
                // conversion, so magnitude and phase are interpolated in dB and cycles.
                result = lowerz + (freqIndex - Math.Floor(freqIndex)) * (upperz - lowerz);

                // The real part is read as dB and the imaginary part as a fraction of a cycle. For
                // example, re = -6.02 and im = 0.25 give magnitude 0.5 at phase π/2, so the result
                // is about (0, 0.5).
                double mag = Math.Pow(10.0, result.re / 20.0);

                double phase = 2 * Math.PI * result.im;

                result.re = mag * Math.Cos(phase);
                result.im = mag * Math.Sin(phase);
            }
            catch (Exception e)
            {

                // Any failure, such as an index outside the cache, is logged as a warning, and the
                // unity gain 1+0j is returned in its place.
                this.CalModels.mModuleBase.ErrorLog.AddWarning(String.Format("\nException Mesage---\n{0}\nStackTrace---\n{1}", e.Message,
                    e.StackTrace));
                result = new Complex(1, 0);
            }
            return result;
        }

        /// <summary>
        /// Vector form of QueryRfResponseResidual for equally spaced frequencies. It uses the same
        /// path row encoding, which must be kept in step with GenerateTotalCompensationTable, and
        /// converts each point the same way.
        /// </summary>
        public Complex[] QueryRfResponseResidualArray(int totalATT, int att6, Boards.Modulator.eOutputChannel modulatorPath,
            RFIOSrcPath rfioPath, RFIOPath portSelected, int hardwareband,
            int softwareband, double startFrequencyInHz, double frequencyStepInHz, int points)
        {
            //Convert path to RowIndex
            int ATT_DECOMPOSE = HardwareConstants.CALIBRATION_MODULATOR_PATH * HardwareConstants.CALIBRATION_PORT_PATH * HardwareConstants.CALIBRATION_ATT6_DIFFERENTIATE;
            int GEN2 = HardwareConstants.CALIBRATION_PORT_PATH * HardwareConstants.CALIBRATION_ATT6_DIFFERENTIATE;
            int port = 0;

            if (portSelected == RFIOPath.PathLoopback)
            {
                if (modulatorPath == Boards.Modulator.eOutputChannel.High)
                {
                    port += ATT_DECOMPOSE;
                }
                else
                {
                    port += ATT_DECOMPOSE + 1;
                }
            }
            else
            {
                port += (modulatorPath == Boards.Modulator.eOutputChannel.High) ? 0 : GEN2;

                bool correctAtt6 = false;

                for (int i = 0; i < HardwareConstants.CALIBRATION_ATT6_DIFFERENTIATE && !correctAtt6; i++)
                {
                    switch (i)
                    {
                        case 0:
                            if (i == HardwareConstants.CALIBRATION_ATT6_DIFFERENTIATE - 1 || att6 < 7)
                            {
                                port += 0 * HardwareConstants.CALIBRATION_PORT_PATH;
                                correctAtt6 = true;
                            }
                            break;
                        case 1:
                            if (i == HardwareConstants.CALIBRATION_ATT6_DIFFERENTIATE - 1 || (att6 >= 7 && att6 < 15))
                            {
                                port += 1 * HardwareConstants.CALIBRATION_PORT_PATH;
                                correctAtt6 = true;
                            }
                            break;
                        case 2:
                            if (i == HardwareConstants.CALIBRATION_ATT6_DIFFERENTIATE - 1 || (att6 >= 15 && att6 < 23))
                            {
                                port += 2 * HardwareConstants.CALIBRATION_PORT_PATH;
                                correctAtt6 = true;
                            }
                            break;
                        case 3:
                            if (i == HardwareConstants.CALIBRATION_ATT6_DIFFERENTIATE - 1 || (att6 >= 23))
                            {
                                port += 3 * HardwareConstants.CALIBRATION_PORT_PATH;
                                correctAtt6 = true;
                            }
                            break;
                        default:
                            break;
                    }
                }

                switch (portSelected)
                {
                    case RFIOPath.PathHalfDuplex1:
                        switch (rfioPath)
                        {
                            case RFIOSrcPath.HighPwr:
                                break;
                            case RFIOSrcPath.LowPwr:
                                port += 1;
                                break;
                        }
                        break;
                    case RFIOPath.PathHalfDuplex2:
                        switch (rfioPath)
                        {
                            case RFIOSrcPath.HighPwr:
                                port += 2;
                                break;
                            case RFIOSrcPath.LowPwr:
                                port += 3;
                                break;
                        }
                        break;
                    case RFIOPath.PathFullDuplex1:
                        port += 4;
                        break;
                    case RFIOPath.PathFullDuplex2:
                        port += 5;
                        break;
                    case RFIOPath.PathFullDuplex3:
                        port += 6;
                        break;
                    case RFIOPath.PathFullDuplex4:
                        port += 7;
                        break;
                    case RFIOPath.PathTx1:
                        switch (rfioPath)
                        {
                            case RFIOSrcPath.Through:
                                port += 8;
                                break;
                            case RFIOSrcPath.HighPwr:
                                port += 0;
                                break;
                            case RFIOSrcPath.LowPwr:
                                port += 1;
                                break;
                        }
                        break;
                }
            }
            //Convert frequency to query index
            if (portSelected == RFIOPath.PathLoopback)
            {
                // Loopback rows do not depend on attenuation, so row 0 is read, as in the
                // single-point query.
                totalATT = 0;
            }

            int index = 0;
            Complex[] complexResult = null;
            try
            {
                double[] freqIndices = this.QueryFrequencyIndexArray(hardwareband, softwareband, startFrequencyInHz, frequencyStepInHz, points, ref index);

                complexResult = new Complex[freqIndices.Length];
                Complex lower = new Complex();
                Complex upper = new Complex();

                for (int i = 0; i < freqIndices.Length; i++)
                {
                    // Points below the last stored point are interpolated with the next point. The
                    // int cast equals a floor for the non-negative indices used here. At or beyond
                    // the last point the floored point is used as it stands. An index past the end
                    // throws and is handled by the catch below.
                    if (freqIndices[i] < m_FLATNESS_PORT_RESPONSE_Hilbert[port][totalATT][index].Length - 1)
                    {
                        lower = this.m_FLATNESS_PORT_RESPONSE_Hilbert[port][totalATT][index][(int)(freqIndices[i])];
                        upper = this.m_FLATNESS_PORT_RESPONSE_Hilbert[port][totalATT][index][(int)(freqIndices[i] + 1)];

                        complexResult[i] = lower + (freqIndices[i] - Math.Floor(freqIndices[i])) * (
                            upper - lower);
                    }
                    else
                    {
                        int boundIndex = (int)(Math.Floor(freqIndices[i]));
                        complexResult[i] = this.m_FLATNESS_PORT_RESPONSE_Hilbert[port][totalATT][index][boundIndex];
                    }


                    double mag1 = Math.Pow(10.0, complexResult[i].re / 20.0);
                    double phase1 = 2 * Math.PI * complexResult[i].im;

                    complexResult[i].re = mag1 * Math.Cos(phase1);
                    complexResult[i].im = mag1 * Math.Sin(phase1);

                }
            }
            catch (Exception e)
            {

                // On any failure the whole result becomes points unity gains, even if some points
                // had already been computed.
                this.CalModels.mModuleBase.ErrorLog.AddWarning(String.Format("\nException Mesage---\n{0}\nStackTrace---\n{1}", e.Message,
                    e.StackTrace));
                complexResult = new Complex[points];
                for (int i = 0; i < complexResult.Length; i++)
                {
                    complexResult[i] = new Complex(1, 0);
                }
            }

            return complexResult;
        }

        /// <summary>
        /// Determine Frequency Index
        /// </summary>
        /// <param name="frequencyInHz"></param>
        /// <returns>frequencyIndex</returns>
        public double QueryFrequencyIndex(int hardwareband, int softwareband, double frequencyInHz, ref int bandIndex)
        {
            // Returns 0 until GenerateTotalCompensationTable has set the grid, leaving bandIndex
            // unchanged.
            if (m_Hilbert_frequecy == null)
            {
                return 0;
            }
            return m_Hilbert_frequecy.FrequencyIndex(hardwareband, softwareband, frequencyInHz, ref bandIndex);
        }

        public double[] QueryFrequencyIndexArray(int hardwareband, int softwareband, double startFrequencyInHz, double frequencyStepInHz, int points, ref int bandIndex)
        {
            // Without a grid it returns points zeros, so callers read the first point of band 0.
            if (m_Hilbert_frequecy == null)
            {
                return Enumerable.Repeat(0.0, points).ToArray();
            }
            return m_Hilbert_frequecy.FrequencyIndexArray(hardwareband, softwareband, startFrequencyInHz, frequencyStepInHz, points, ref bandIndex);
        }



        /// <summary>
        /// Before a CalModels owner exists, such as during construction, the size comes from
        /// HardwareConstants. Afterwards it follows RfResponseCal, so these tables share its
        /// frequency columns.
        /// </summary>
        private int QueryFrequencyCount()
        {
            if (this.CalModels == null)
                return HardwareConstants.FrequencyCount4Calibration;
            else
                return (CalModels as SourceCal).RfResponseCal.QueryFrequencyCount();
        }

        #endregion query functions
        private int QueryFlatnessPortNum()
        {
            // Loopback rows plus gen1 path rows. With the example of 72 path rows and 2 loopback
            // rows this gives 74, which is the first dimension of the response cache.
            if (m_FLATNESS_PORT_NUMBER_DYN == 0)
                m_FLATNESS_PORT_NUMBER_DYN = HardwareConstants.CALIBRATION_LOOPBACK_PATH + HardwareConstants.CALIBRATION_MODULATOR_PATH * HardwareConstants.CALIBRATION_PORT_PATH * HardwareConstants.CALIBRATION_ATT6_DIFFERENTIATE;
            return this.m_FLATNESS_PORT_NUMBER_DYN;
        }


        /// <summary>
        /// Takes no measurement. In validation mode 2 it returns at once; otherwise it only marks
        /// the result as stored.
        /// </summary>
        [AlignmentMethod("Rf Gain (Common node attenuator) Alignment", (uint)6)]
        [Obfuscation(Exclude = true)]
        public void Align(AlignMgr exec, object[] resources, AlignmentOptionsBase options, AlignDoneStatusEventArgs eventArgs)
        {
            if (options.ValidationMode == 2)
            {
                return;
            }
            eventArgs.Stored = true;
        }


        #region IFS - BandFile Mode
        /// <summary>
        /// Fills m_AMPLITUDE_BASE and every attenuator setting table from per-frequency default
        /// settings. For each filter band at or above TxDefaultChannel.StartHardBand, it walks the
        /// frequency in 20 MHz steps, using one table column per step. Each column gets its bypass
        /// rows and its atten rows built by stepping attenuators away from the row where the
        /// defaults apply. It stops writing once all frequency columns are used.
        /// </summary>
        public void SetDefaultValues()
        {
            // Setup the Amplitude Base.
            m_AMPLITUDE_BASE[0] = 20000; // High power amplitude base is 20Dbm
            m_AMPLITUDE_BASE[1] = -100000; // Low power amplitude base is -100Dbm

            //  variable table indices to avoid if else conditions.
            int[] step3X = new int[] { 7, 15, 23, 31, 48, 107 };
            // Step tables work in pairs: for a step count ii, the first j with ii < step[j]
            // selects stepV[j]. For example, step3X with ii = 20 gives j = 2 and therefore 15. The
            // ATT5 and ATT6 step tables repeat the last entry when ii runs past their end.
            short[] step3XV = new short[] { 0, 7, 15, 23, 31, 31 };
            int[] step5 = new int[] { 7, 23, 31, 39, 47, 53, 61, 69, 77, 83, 91, 99, 107 };
            short[] step5V = new short[] { 0, 7, 15, 0, 7, 15, 0, 7, 15, 0, 7, 15, 0 };
            int[] step6 = new int[] { 31, 53, 107 };
            short[] step6V = new short[] { 0, 30, 60 };

            int i = 0;
            // In whole dBm: 20 for the high base and -100 for the low base. The bypass default row
            // is then power = 20 - CNP_Bypass and the atten default row is attPower = CNP_Atten +
            // 100. For example, CNP_Bypass 5 gives row 15, and CNP_Atten -60 gives row 40.
            int ATTaddition = (int)m_AMPLITUDE_BASE[0] / 1000;
            int ATTSubtraction = (int)m_AMPLITUDE_BASE[1] / 1000;

            foreach (FilterSelection filterSelection in HardwareConstants.FilterSelectionTable)
            {
                if (filterSelection.HardwareBandNumber >= TxDefaultChannel.StartHardBand)
                {
                    // Bands starting at or above MinFrequencyToUseIFCorrection are padded by 80
                    // MHz below their start, and by 80 MHz above their stop when MaxPassBand_Hz
                    // exceeds 6 GHz. For example, a start of 1.0 GHz makes the first point 0.92
                    // GHz.
                    double filterPadding = 80e6;

                    if (filterSelection.StartFrequency_Hz < HardwareConstants.MinFrequencyToUseIFCorrection)
                    {
                        filterPadding = 0;
                    }
                    double freq = filterSelection.StartFrequency_Hz - filterPadding;
                    double stopingFrequency = (filterSelection.MaxPassBand_Hz > 6e9) ? filterSelection.MaxPassBand_Hz + (filterPadding) : filterSelection.MaxPassBand_Hz;
                    while (freq < stopingFrequency)
                    {
                        // Once all columns are used, the rest of this band is skipped. Every later
                        // band then breaks at once, but its CSV block still runs.
                        if (i >= QueryFrequencyCount())
                        {
                            break;
                        }

                        ATTDefaultSettings defaults = TxDefaultChannel.GetATTDefaultSettings(filterSelection.HardwareBandNumber, filterSelection.SoftwareBandNumber, freq);

                        short bypassPathPower = (short)defaults.CNP_Bypass;
                        short attenPathPower = (short)defaults.CNP_Atten;

                        int power = ATTaddition - bypassPathPower;
                        int attPower = attenPathPower - ATTSubtraction;

                        short att1_bypass = (short)defaults.Att1_Bypass;
                        short att2_bypass = (short)defaults.Att2_Bypass;
                        short att5_bypass = (short)defaults.Att5_Bypass;
                        short att6_bypass = (short)defaults.Att6_Bypass;
                        short att1_atten = (short)defaults.Att1_Atten;
                        short att2_atten = (short)defaults.Att2_Atten;
                        short att3x_atten = (short)defaults.Att3x_Atten;
                        short att5_atten = (short)defaults.Att5_Atten;
                        short att6_atten = (short)defaults.Att6_Atten;

                        //"s*" are steps.

                        short s1 = att1_bypass;
                        short s2 = att2_bypass;
                        short s3x = att3x_atten;
                        short s5 = att5_bypass;
                        short s6 = att6_bypass;


                        /////////////////
                        //Bypass path
                        ////////////////

                        for (int jj = power - 1; jj >= 0; jj--)
                        {
                            // Bypass rows above the default power, toward row 0 (one dB more
                            // output per row), take off one attenuation step per row. ATT2 is
                            // reduced first, and once it is at 0, ATT1; ATT5 and ATT6 stay at
                            // their defaults. For example, power 3, ATT2 1 and ATT1 4 give rows 2,
                            // 1 and 0 the pairs (4,0), (3,0) and (2,0). Rows of 100 or more are
                            // not stored but still count as steps.
                            if (jj < m_AMPLITUDE_NUMBER)
                            {
                                s2 -= 1;
                                if (s2 < 0)
                                {
                                    s2 = 0;
                                    s1 -= 1;
                                    if (s1 < 0)
                                    {
                                        s1 = 0;
                                    }
                                }
                                m_ATT1_BYPASS_PATH_SETTING[jj, i] = s1;
                                m_ATT2_BYPASS_PATH_SETTING[jj, i] = s2;
                                m_ATT5_BYPASS_PATH_SETTING[jj, i] = att5_bypass;
                                m_ATT6_BYPASS_PATH_SETTING[jj, i] = att6_bypass;
                            }
                        }



                        short index = 0;
                        // Bypass rows from the default row down in power add ii dB. ATT6 takes the
                        // step3X share and ATT5 the rest. With zero defaults, ii = 10 gives ATT6 7
                        // and ATT5 3, and ii = 40 gives ATT6 31 and ATT5 9. Once ATT6 has been set
                        // to exactly 31 it stays at 31 for all later rows.
                        for (int kk = power; kk < m_AMPLITUDE_NUMBER; kk++)
                        {
                            int ii = kk - power; // Step Index

                            int j = 0;
                            for (; j < step3X.Length; j++)
                            {
                                if (ii < step3X[j])
                                    break;
                            }
                            s6 = (short)(att6_bypass + step3XV[j]);
                            if (index == 31)
                            {
                                s6 = index;
                            }
                            else
                            {
                                index = s6;
                            }
                            s5 = (short)(att5_bypass + (ii - s6));

                            m_ATT1_BYPASS_PATH_SETTING[kk, i] = att1_bypass;
                            m_ATT2_BYPASS_PATH_SETTING[kk, i] = att2_bypass;
                            m_ATT5_BYPASS_PATH_SETTING[kk, i] = s5;
                            m_ATT6_BYPASS_PATH_SETTING[kk, i] = (short)s6;

                        }

                        ////////////////////////////////
                        //             Atten Path
                        ////////////////////////////////

                        s2 = att2_atten;
                        s1 = att1_atten;
                        s3x = att3x_atten;
                        s5 = att5_atten;
                        s6 = att6_atten;

                        // Atten rows from attPower down to 0 add ii = attPower - jj dB, split
                        // across ATT6 (step5), ATT3X (step6) and ATT5 (the remainder). With zero
                        // defaults, ii = 30 gives ATT6 15, ATT3X 0 and ATT5 15. ii = 60 gives ATT6
                        // 0, ATT3X 60 and ATT5 0.
                        for (int jj = attPower; jj >= 0; jj--)
                        {
                            if (jj < m_AMPLITUDE_NUMBER)
                            {
                                int ii = attPower - jj;

                                int j = 0;
                                for (; j < step5.Length; j++)
                                {
                                    if (ii < step5[j])
                                        break;
                                }
                                if (j == step5.Length)
                                {
                                    j--;
                                }
                                s6 = (short)(att6_atten + step5V[j]);


                                j = 0;
                                for (; j < step6.Length; j++)
                                {
                                    if (ii < step6[j])
                                        break;
                                }
                                if (j == step6.Length)
                                {
                                    j--;
                                }
                                s3x = (short)(att3x_atten + step6V[j]);

                                s5 = (short)(att5_atten + (((int)ii) - s3x - ((int)s6 - (int)att6_atten)));
                                m_ATT1_ATTEN_PATH_SETTING[jj, i] = att1_atten;
                                m_ATT2_ATTEN_PATH_SETTING[jj, i] = att2_atten;
                                m_ATT3X_SETTING[jj, i] = s3x;
                                m_ATT5_ATTEN_PATH_SETTING[jj, i] = s5;
                                m_ATT6_ATTEN_PATH_SETTING[jj, i] = s6;

                            }
                        }
                        // for high power (remaining) atten path settings
                        s5 = att5_atten;
                        s6 = att6_atten;

                        for (int ii = attPower + 1; ii < m_AMPLITUDE_NUMBER; ii++)
                        {
                            s5 = (short)((short)s5 - 1);
                            if (s5 < 0)
                            {
                                s5 = 0;
                                s6 = (short)((short)s6 - 1);
                                if (s6 < 0)
                                {
                                    s6 = 0;
                                    s2 = (short)((short)s2 - 1);
                                    if (s2 < 0)
                                    {
                                        s2 = 0;
                                        s1 = (short)((short)s1 - 1);
                                        if (s1 < 0)
                                        {
                                            s1 = 0;

                                        }
                                    }
                                }
                            }

                            m_ATT1_ATTEN_PATH_SETTING[ii, i] = s1;
                            m_ATT2_ATTEN_PATH_SETTING[ii, i] = s2;
                            m_ATT3X_SETTING[ii, i] = att3x_atten;
                            m_ATT5_ATTEN_PATH_SETTING[ii, i] = s5;
                            m_ATT6_ATTEN_PATH_SETTING[ii, i] = s6;
                        }

                        // Next column: each column is 20 MHz above the previous one within this
                        // band.
                        i++;
                        freq += 20e6;
                    }

                    // Writes only the band's last filled column, i - 1, as 100 rows. The columns
                    // are the power index, then bypass ATT1, ATT2, ATT5, ATT6, then atten ATT1,
                    // ATT2, ATT3X, ATT5, ATT6.
                    if (mWriteBackToBandFiles)
                    {
                        // write to file

                        string strFileName = string.Format("TestData\\Source\\SrcAttSettings_Band{0}_{1}.csv", filterSelection.HardwareBandNumber, filterSelection.SoftwareBandNumber);
                        // The folder comes from the executing assembly's CodeBase URI turned into
                        // a local path, and the relative TestData path is joined onto it.
                        string pathName = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(new Uri(System.Reflection.Assembly.GetExecutingAssembly().CodeBase).LocalPath), strFileName);
                        
                        // Takes the directory up to the last backslash and creates it if it is
                        // missing, so the StreamWriter can open the file.
                        string strPath1 = pathName.Substring(0, pathName.LastIndexOf("\\"));
                        if (!System.IO.Directory.Exists(strPath1))
                        {
                            System.IO.Directory.CreateDirectory(strPath1);
                        }

                        using (System.IO.TextWriter tw = new System.IO.StreamWriter(pathName))
                        {
                            String sWrite = "PowerIndex,ATT1_ByPass,ATT2_ByPass,ATT5_ByPass,ATT6_ByPass,ATT1,ATT2,ATT3x (ATT3 & 4),ATT5,ATT6";
                            tw.WriteLine(sWrite);
                            for (int jj = 0; jj < m_AMPLITUDE_NUMBER; jj++)
                            {
                                tw.Write(jj.ToString());
                                tw.Write(",");
                                tw.Write(m_ATT1_BYPASS_PATH_SETTING[jj, i - 1].ToString());
                                tw.Write(",");
                                tw.Write(m_ATT2_BYPASS_PATH_SETTING[jj, i - 1].ToString());
                                tw.Write(",");
                                tw.Write(m_ATT5_BYPASS_PATH_SETTING[jj, i - 1].ToString());
                                tw.Write(",");
                                tw.Write(m_ATT6_BYPASS_PATH_SETTING[jj, i - 1].ToString());
                                tw.Write(",");
                                tw.Write(m_ATT1_ATTEN_PATH_SETTING[jj, i - 1].ToString());
                                tw.Write(",");
                                tw.Write(m_ATT2_ATTEN_PATH_SETTING[jj, i - 1].ToString());
                                tw.Write(",");
                                tw.Write(m_ATT3X_SETTING[jj, i - 1].ToString());
                                tw.Write(",");
                                tw.Write(m_ATT5_ATTEN_PATH_SETTING[jj, i - 1].ToString());
                                tw.Write(",");
                                tw.WriteLine(m_ATT6_ATTEN_PATH_SETTING[jj, i - 1].ToString());
                            }
                        } //using
                    } // if( mWriteBackToBandFiles )
                }
            }
        }

        /// <summary>
        /// Loads one frequency column of all nine setting tables from a CSV, read from a file or an
        /// embedded resource. Column 0 is the amplitude row, followed by ATT1 atten, ATT1 bypass,
        /// ATT2 atten, ATT2 bypass, ATT3X, ATT5 atten, ATT5 bypass, ATT6 atten and ATT6 bypass.
        /// Rows missing from the file keep their current values.
        /// </summary>
        public void ReadAttenuatorSettingFromFile(int freqIndex, string fileName)
        {
            using (Stream fs = TRxModuleUtility.ReadFromFileOrEmbeddedResource(fileName, this.TRxConfiguration))
            {
                CsvReader csv = new CsvReader(fs, 1000);

                // Skip first line - Column names
                csv.Read();
                String[] row = csv.GetPopulatedFields();

                // A return of 0 ends the loop. A non-numeric field throws from short.Parse, and an
                // amplitude row outside 0..99 throws when indexing the tables.
                while (csv.Read() != 0)
                {
                    row = csv.GetPopulatedFields();
                    int powerIndex = short.Parse(row[0]);
                    m_ATT1_ATTEN_PATH_SETTING[powerIndex, freqIndex] = short.Parse(row[1]);
                    m_ATT1_BYPASS_PATH_SETTING[powerIndex, freqIndex] = short.Parse(row[2]);
                    m_ATT2_ATTEN_PATH_SETTING[powerIndex, freqIndex] = short.Parse(row[3]);
                    m_ATT2_BYPASS_PATH_SETTING[powerIndex, freqIndex] = short.Parse(row[4]);
                    m_ATT3X_SETTING[powerIndex, freqIndex] = short.Parse(row[5]);
                    m_ATT5_ATTEN_PATH_SETTING[powerIndex, freqIndex] = short.Parse(row[6]);
                    m_ATT5_BYPASS_PATH_SETTING[powerIndex, freqIndex] = short.Parse(row[7]);
                    m_ATT6_ATTEN_PATH_SETTING[powerIndex, freqIndex] = short.Parse(row[8]);
                    m_ATT6_BYPASS_PATH_SETTING[powerIndex, freqIndex] = short.Parse(row[9]);
                }
            }
        }

        #endregion
        #region ALIGN FUNCTIONS

        /// <summary>
        /// Options type with no members of its own, created by InitializeAlignmentOptions. Its
        /// internal constructor limits creation to this assembly.
        /// </summary>
        [Obfuscation(Exclude = true, ApplyToMembers = true)]
        public class RfGainAlignmentOptions
               : AlignmentOptionsBase
        {
            internal RfGainAlignmentOptions()
            {
            }
        }
        #endregion ALIGN FUNCTIONS

    }

}
