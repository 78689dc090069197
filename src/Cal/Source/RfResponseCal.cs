using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

using Agilent.ModularInstruments.Core.DspLib;
using Agilent.MimeVia.ModuleDriver.Common_IO;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Modulator;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;
using Agilent.CalTest.Common;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Source
{
    /// <summary>
    /// Serialized whole by BaseCal.ObjectFormatter. Fields marked OptionalField may be missing from
    /// stored data and are filled by InitializeOptionalFields. Corrections are stored in dB*1000
    /// and power levels in dBm*1000, indexed [row, frequency point].
    /// </summary>
    [Serializable]
    public class RfResponseCal : BaseCal
    {

        /// <summary>
        /// Rows of m_SRC_FREQUENCY_INDEX: hardware band, software band and frequency.
        /// </summary>
        const int m_FREQUENCY_INDEX_NUMBER = 3;
        /// <summary>
        /// Row count of the two-row correction tables, chosen by whether att6 is below 7.
        /// </summary>
        const int m_ATT6_DIFFERENT_NUMBER = 2;
        /// <summary>
        /// Row count of the HD1 amp and thru tables, matching attIndex 0 to 3 in
        /// QueryPortCorrectionFactor.
        /// </summary>
        const int m_ATT6_DIFFERENT_NUMBER_HD1_AMPTHRU_C20 = 4;
        /// <summary>
        /// Row count of the HD2 amp table, also matching attIndex 0 to 3.
        /// </summary>
        const int m_ATT6_DIFFERENT_NUMBER_HD2_AMP_C20 = 4;
        /// <summary>
        /// Column count of m_SRC_FREQUENCY_BAND_INFO.
        /// </summary>
        const int m_FREQUENCY_BAND_NUMBER = 100;

        private int[,] m_PORT_FD1_CORRECTION;
        private int[,] m_PORT_FD2_CORRECTION;
        private int[,] m_PORT_HD1_AMP_CORRECTION;
        private int[,] m_PORT_HD1_PAD_CORRECTION;
        private int[,] m_PORT_HD1_THRU_CORRECTION;
        private int[,] m_PORT_HD2_AMP_CORRECTION;
        private int[,] m_PORT_HD2_PAD_CORRECTION;

        private int[] m_TARGET_IQ_POWER;

        internal double[,] m_SRC_FREQUENCY_INDEX;
        [OptionalField]
        internal double[,] m_SRC_FREQUENCY_BAND_INFO;

        private int[] m_BYPASS_PATH_THRESHOLD;

        private int[] m_PORT_HD1_SWITCHPOINT;
        private int[] m_PORT_HD2_SWITCHPOINT;
        private int[] m_PORT_HD1_SWITCHPOINT_HIGHRANGE;

        [OptionalField]
        private int[,] m_PORT_FD3_CORRECTION;

        [OptionalField]
        private int[,] m_PORT_FD4_CORRECTION;

        private int mLvl;
        private double mLvldB;
        /// <summary>
        /// ln(10)/20, about 0.1151, so Math.Exp(x * dB2Ln) equals 10^(x/20).
        /// </summary>
        private static double dB2Ln = Math.Log(10)/20;
        private double mDf;
        private int[] mI0, mLen, mFilt; // Cal band starting point in IF, length, and Filter number (C9307 only)
        private Complex[][] mResp; // Log mag Filter coefficients


        public RfResponseCal()
            : base()
        {
            AlignOptions = new RfResponseAlignmentOptions();

            // SetDefaultValues writes into these arrays, so they must be allocated first.
            this.InitializeArrays();

            this.SetDefaultValues();
        }

        protected override void InitializeProperties()
        {           
            this.Name = "TxRfResponse";
            this.ID = 4;
            this.Version = 1;
            DataSource = CalDataSources.Default;
            TimeStamp = DateTime.Now;
            DataSize = 0;
            Temperature = 0.0;
        }

        protected override void InitializeNonSerializedObjects()
        {
            this.m_dataSet = null;
        }

        protected override void InitializeAlignmentOptions()
        {
            AlignOptions = new RfResponseAlignmentOptions();
        }

        public override void FinishConstruction()
        {
        }

        private void InitializeArrays()
        {
            // If m_SRC_FREQUENCY_INDEX is still null here, the count comes from
            // HardwareConstants.FrequencyCount4Calibration. Later calls use the column count of
            // that array instead.
            int numFreqPoints = this.QueryFrequencyCount();

            // below arrays has 2 columns represent two trns9530 RF switch value, such high and low
            BaseCalUtil.InitialArray(this, ref m_PORT_FD1_CORRECTION, m_ATT6_DIFFERENT_NUMBER, numFreqPoints);
            BaseCalUtil.InitialArray(this, ref m_PORT_FD2_CORRECTION, m_ATT6_DIFFERENT_NUMBER, numFreqPoints);
            BaseCalUtil.InitialArray(this, ref m_PORT_HD1_AMP_CORRECTION, m_ATT6_DIFFERENT_NUMBER_HD1_AMPTHRU_C20, numFreqPoints);
            BaseCalUtil.InitialArray(this, ref m_PORT_HD1_PAD_CORRECTION, m_ATT6_DIFFERENT_NUMBER, numFreqPoints);
            BaseCalUtil.InitialArray(this, ref m_PORT_HD2_AMP_CORRECTION, m_ATT6_DIFFERENT_NUMBER_HD2_AMP_C20, numFreqPoints);
            BaseCalUtil.InitialArray(this, ref m_PORT_HD2_PAD_CORRECTION, m_ATT6_DIFFERENT_NUMBER, numFreqPoints);

            BaseCalUtil.InitialArray(this, ref m_TARGET_IQ_POWER, numFreqPoints);

            // Three rows (hardware band, software band, frequency divided by 1e3), with one column
            // per calibration point.
            BaseCalUtil.InitialArray(this, ref m_SRC_FREQUENCY_INDEX, m_FREQUENCY_INDEX_NUMBER, numFreqPoints);

            BaseCalUtil.InitialArray(this, ref m_BYPASS_PATH_THRESHOLD, numFreqPoints);

            BaseCalUtil.InitialArray(this, ref m_PORT_HD1_SWITCHPOINT, numFreqPoints);
            BaseCalUtil.InitialArray(this, ref m_PORT_HD2_SWITCHPOINT, numFreqPoints);
            BaseCalUtil.InitialArray(this, ref m_PORT_HD1_SWITCHPOINT_HIGHRANGE, numFreqPoints);

            BaseCalUtil.InitialArray(this, ref m_PORT_HD1_THRU_CORRECTION, m_ATT6_DIFFERENT_NUMBER_HD1_AMPTHRU_C20, numFreqPoints);

            // Fixed at 4 rows by m_FREQUENCY_BAND_NUMBER columns, independent of the frequency
            // count.
            BaseCalUtil.InitialArray(this, ref m_SRC_FREQUENCY_BAND_INFO, 4, m_FREQUENCY_BAND_NUMBER);

            // below arrays has 2 columns represent two trns9530 RF switch value, such high and low
            BaseCalUtil.InitialArray(this, ref m_PORT_FD3_CORRECTION, m_ATT6_DIFFERENT_NUMBER, numFreqPoints);
            BaseCalUtil.InitialArray(this, ref m_PORT_FD4_CORRECTION, m_ATT6_DIFFERENT_NUMBER, numFreqPoints);

        }

        #region Serialization functions

        internal override byte[] Serialize()
        {
            MemoryStream ms = new MemoryStream();

            // Deserialize reads with the same ObjectFormatter, so both sides must keep using it.
            BaseCal.ObjectFormatter.Serialize(ms, this);

            return ms.ToArray();
        }

        internal static RfResponseCal Deserialize(byte[] data)
        {
            MemoryStream ms = new MemoryStream(data);

            // When the bytes hold another type, `as` gives null and the next line throws
            // NullReferenceException.
            RfResponseCal ret = ObjectFormatter.Deserialize(ms) as RfResponseCal;

            ret.OnDeserialized();

            return ret;
        }

        #endregion

        /// <summary>
        /// Initializes new fields added after the construcion of this cal the first time
        /// </summary>
        protected override void InitializeOptionalFields()
        {
            int numFreqPoints = this.QueryFrequencyCount();

            // Fields marked OptionalField are null after reading data that lacks them, and this
            // fills them in. Band info starts as all zeros.
            if (null == m_SRC_FREQUENCY_BAND_INFO)
            {
                m_SRC_FREQUENCY_BAND_INFO = new double[4, m_FREQUENCY_BAND_NUMBER];
            }

            // below arrays has 2 columns represent two trns9530 RF switch value, such high and low
            if (null == m_PORT_FD3_CORRECTION)
            {
                // FD3 starts as a copy of FD1, and FD4 below as a copy of FD2, so those ports
                // begin with the same correction. The copy reads numFreqPoints columns, so FD1 and
                // FD2 must be at least that wide.
                m_PORT_FD3_CORRECTION = new int[m_ATT6_DIFFERENT_NUMBER, numFreqPoints];
                for (int i = 0; i < m_ATT6_DIFFERENT_NUMBER; i++)
                {
                    for (int j = 0; j < numFreqPoints; j++)
                    {
                        // Copy the existing calibration from the old FD1, following the FD3
                        // initialisation
                        m_PORT_FD3_CORRECTION[i, j] = m_PORT_FD1_CORRECTION[i, j];
                    }
                }
            }
            if (null == m_PORT_FD4_CORRECTION)
            {
                m_PORT_FD4_CORRECTION = new int[m_ATT6_DIFFERENT_NUMBER, numFreqPoints];
                for (int i = 0; i < m_ATT6_DIFFERENT_NUMBER; i++)
                {
                    for (int j = 0; j < numFreqPoints; j++)
                    {
                        // Copy the existing calibration from the old FD2
                        m_PORT_FD4_CORRECTION[i, j] = m_PORT_FD2_CORRECTION[i, j];
                    }
                }
            }
        }

        /// <summary>
        /// writes the determined values onto the out parameter of the function call.
        /// this provides a means to access the table number based on data type.  If the 
        /// T[] parameter is returned as null, then it can be considered a 2-D array,
        /// otherwise, it is a 1D array.
        /// </summary>
        /// <typeparam name="T">Type (short, int, long, float, double)</typeparam>
        /// <param name="array2Dim">Check for Null - Only valid for 2-Dim arrays</param>
        /// <param name="array1Dim">Check for Null - Only valid for 1-Dim arrays</param>
        /// <param name="tableNumber">Number to identify which table to select</param>
        private void TransTableNumber2Array<T>(out T[,] array2Dim, out T[] array1Dim, int tableNumber)
        {
            array2Dim = null;
            array1Dim = null;

            switch (tableNumber)
            {
                case 1:
                    // Arrays are not IConvertible, so Convert.ChangeType returns the same array
                    // when its type already equals T[,] and throws InvalidCastException otherwise.
                    // T must therefore match the field's element type exactly. Writes through the
                    // result change the calibration data itself.
                    array2Dim = (T[,])Convert.ChangeType(m_PORT_FD1_CORRECTION, typeof(T[,]));
                    break;
                case 2:
                    array2Dim = (T[,])Convert.ChangeType(m_PORT_FD2_CORRECTION, typeof(T[,]));
                    break;
                case 3:
                    array2Dim = (T[,])Convert.ChangeType(m_PORT_HD1_AMP_CORRECTION, typeof(T[,]));
                    break;
                case 4:
                    array2Dim = (T[,])Convert.ChangeType(m_PORT_HD1_PAD_CORRECTION, typeof(T[,]));
                    break;
                case 5:
                    array2Dim = (T[,])Convert.ChangeType(m_PORT_HD2_AMP_CORRECTION, typeof(T[,]));
                    break;
                case 6:
                    array2Dim = (T[,])Convert.ChangeType(m_PORT_HD2_PAD_CORRECTION, typeof(T[,]));
                    break;
                case 7:
                    array1Dim = (T[])Convert.ChangeType(m_PORT_HD1_SWITCHPOINT, typeof(T[]));
                    break;
                case 8:
                    array1Dim = (T[])Convert.ChangeType(m_PORT_HD2_SWITCHPOINT, typeof(T[]));
                    break;
                case 9:
                    array1Dim = (T[])Convert.ChangeType(m_TARGET_IQ_POWER, typeof(T[]));
                    break;
                case 10:
                    array2Dim = (T[,])Convert.ChangeType(m_SRC_FREQUENCY_INDEX, typeof(T[,]));
                    break;
                case 11:
                    array1Dim = (T[])Convert.ChangeType(m_BYPASS_PATH_THRESHOLD, typeof(T[]));
                    break;
                case 12:
                    array2Dim = (T[,])Convert.ChangeType(m_SRC_FREQUENCY_BAND_INFO, typeof(T[,]));
                    break;
                case 13:
                    array2Dim = (T[,])Convert.ChangeType(m_PORT_FD3_CORRECTION, typeof(T[,]));
                    break;
                case 14:
                    array2Dim = (T[,])Convert.ChangeType(m_PORT_FD4_CORRECTION, typeof(T[,]));
                    break;
                case 15:
                    array1Dim = (T[])Convert.ChangeType(m_PORT_HD1_SWITCHPOINT_HIGHRANGE, typeof(T[]));
                    break;
                case 16:
                    array2Dim = (T[,])Convert.ChangeType(m_PORT_HD1_THRU_CORRECTION, typeof(T[,]));
                    break;
                // An unknown table number leaves both outputs null.
                default:
                    break;
            }
        }

        /// <summary>
        /// writes the value type of the determined table
        /// </summary>
        /// <param name="T">value type of the table</param>
        /// <param name="tableNumber">Number to identify which table to select</param>
        private void TransTableNumber2ArrayInfo(out Type T, int tableNumber)
        {
            //set a default if any
            T = typeof(int);
            //depending on the table number, provide the type which is used to 
            //generate the data table, this will also tell how to get the arrays
            //and write data back to the appropriate table
            switch (tableNumber)
            {
                // These types must agree with the element types of the fields in
                // TransTableNumber2Array. Every table is int except 10 and 12, which are double. A
                // wrong type here makes the cast there throw.
                case 1:
                case 2:
                case 3:
                case 4:
                case 5:
                case 6:
                case 7:
                case 8:
                case 9:
                case 11:
                case 13:
                case 14:
                case 15:
                case 16:
                    T = typeof(int);
                    break;
                case 10:
                case 12:
                    T = typeof(double);
                    break;
                default:
                    break;

            }
        }

        protected override void GenerateTables()
        {
            base.GenerateTables();

            // Removes whatever the base call added, so the set holds only the tables built below.
            this.m_dataSet.Tables.Clear();

            List<TableColumn> columns = new List<TableColumn>();

            for (int i = 0; i < this.QueryFrequencyCount(); i++)
            {
                // One double column per calibration frequency, FREQ0 to FREQn-1, even for the int
                // arrays.
                columns.Add(new TableColumn() { name = String.Format("FREQ{0}", i), type = typeof(double) });
            }

            List<TableColumn> columnsSingle = new List<TableColumn>();
            for (int j = 0; j < m_FREQUENCY_BAND_NUMBER; j++)
            {
                // One column per entry of m_SRC_FREQUENCY_BAND_INFO, fixed at
                // m_FREQUENCY_BAND_NUMBER regardless of the frequency count.
                columnsSingle.Add(new TableColumn() { name = String.Format("BAND{0}", j), type = typeof(double) });             
            }
            
            // The columns switched because these Tables were transposed. They will be transposed back when read in
            BaseCalUtil.GenerateTable(this, m_dataSet, "PORT_FD1", columns, m_PORT_FD1_CORRECTION);
            BaseCalUtil.GenerateTable(this, m_dataSet, "PORT_FD2", columns, m_PORT_FD2_CORRECTION);
            BaseCalUtil.GenerateTable(this, m_dataSet, "PORT_HD1_AMP", columns, m_PORT_HD1_AMP_CORRECTION);
            BaseCalUtil.GenerateTable(this, m_dataSet, "PORT_HD1_PAD", columns, m_PORT_HD1_PAD_CORRECTION);
            BaseCalUtil.GenerateTable(this, m_dataSet, "PORT_HD2_AMP", columns, m_PORT_HD2_AMP_CORRECTION);
            BaseCalUtil.GenerateTable(this, m_dataSet, "PORT_HD2_PAD", columns, m_PORT_HD2_PAD_CORRECTION);

            List<TableColumn> column1D = new List<TableColumn>();
            column1D.Add(new TableColumn() { name = "HD1_SWITCHPOINT", type = typeof(double) });
            BaseCalUtil.GenerateTable(this, m_dataSet, "PORT_HD1_SWITCHPOINT", column1D, m_PORT_HD1_SWITCHPOINT);

            column1D = new List<TableColumn>();
            column1D.Add(new TableColumn() { name = "HD2_SWITCHPOINT", type = typeof(double) });
            BaseCalUtil.GenerateTable(this, m_dataSet, "PORT_HD2_SWITCHPOINT", column1D, m_PORT_HD2_SWITCHPOINT);

            column1D = new List<TableColumn>();
            column1D.Add(new TableColumn() { name = "TARGET_IQ_POWER", type = typeof(double) });
            BaseCalUtil.GenerateTable(this, m_dataSet, "TARGET_IQ_POWER", column1D, m_TARGET_IQ_POWER);

            // The columns switched because these Tables were transposed. 
            //They will be transposed back when read in
            BaseCalUtil.GenerateTable(this, m_dataSet, "SRC_FREQUENCY_INDEX", columns, m_SRC_FREQUENCY_INDEX);

            column1D = new List<TableColumn>();
            column1D.Add(new TableColumn() { name = "BYPASS_THRESHOLD", type = typeof(double) });
            BaseCalUtil.GenerateTable(this, m_dataSet, "BYPASS_PATH_THRESHOLD", column1D, m_BYPASS_PATH_THRESHOLD);

            // The columns switched because these Tables were transposed. 
            //They will be transposed back when read in
            BaseCalUtil.GenerateTable(this, m_dataSet, "SRC_FREQUENCY_BAND_INFO", columnsSingle, m_SRC_FREQUENCY_BAND_INFO);

            // The columns switched because these Tables were transposed. They will be transposed back when read in
            BaseCalUtil.GenerateTable(this, m_dataSet, "PORT_FD3", columns, m_PORT_FD3_CORRECTION);
            BaseCalUtil.GenerateTable(this, m_dataSet, "PORT_FD4", columns, m_PORT_FD4_CORRECTION);

            column1D = new List<TableColumn>();
            column1D.Add(new TableColumn() { name = "HD1_SWITCHPOINT_HIGHRANGE", type = typeof(double) });
            BaseCalUtil.GenerateTable(this, m_dataSet, "PORT_HD1_SWITCHPOINT_HIGHRANGE", column1D, m_PORT_HD1_SWITCHPOINT_HIGHRANGE);

            BaseCalUtil.GenerateTable(this, m_dataSet, "PORT_HD1_THRU", columns, m_PORT_HD1_THRU_CORRECTION);
        }

        protected override bool ResetTable(int tableNumber)
        {
            // The table number is ignored; every table is reset.
            return ResetTables();
        }

        protected override bool ResetTables()
        {
            bool ret = false;
            int tableNumber = 0;

            if (null == m_dataSet)
            {
                GenerateTables();
            }
            SetDefaultValues();

            // This runs after SetDefaultValues, so after a reset the target IQ power is 0 rather
            // than the 16700 default.
            BaseCalUtil.ResetArray(this, m_TARGET_IQ_POWER, 0);

            // Stops at the first table that fails to reset. With no tables the result stays false.
            // A table without a TableNumber extended property makes the cast throw.
            foreach (DataTable table in m_dataSet.Tables)
            {
                tableNumber = (int)table.ExtendedProperties["TableNumber"];//grab the table number of the DataTable
                Type myType;
                TransTableNumber2ArrayInfo(out myType, tableNumber); //grab the type of calibration
                //since this resets all tables, we are defined on the type of the calibration
                //AFTER obtained the type, we can write the original data back to the tables
                //if the data type can be resolved
                if (myType == typeof(Int16))
                {
                    ret = BaseCalUtil.ResetTableGenerics<Int16>(this, m_dataSet, tableNumber, TransTableNumber2Array<Int16>);
                }
                else if (myType == typeof(Int32))
                {
                    ret = BaseCalUtil.ResetTableGenerics<Int32>(this, m_dataSet, tableNumber, TransTableNumber2Array<Int32>);
                }
                else if (myType == typeof(Double))
                {
                    ret = BaseCalUtil.ResetTableGenerics<Double>(this, m_dataSet, tableNumber, TransTableNumber2Array<Double>);
                }
                if (!ret)
                {
                    break;
                }
            }

            return ret;
        }

        protected override bool UpdateSingleValueFromTables(int tableNumber, int rowNumber, int columnNumber, double value)
        {
            bool ret = false;

            //go through the tables and grab the appropriate datatable
            //check the extended property to see if the preferred tablenumber matches
            foreach (DataTable table in m_dataSet.Tables)
            {
                // Returns false when no table carries this number or its type is not one of the
                // three handled. A failed write on a matching table lets the scan go on to the
                // next table.
                if (tableNumber == (int)table.ExtendedProperties["TableNumber"])
                {
                    Type myType;
                    TransTableNumber2ArrayInfo(out myType, tableNumber); //grab the type of calibration
                    
                    //if we made it inside first if statement, we found the data table
                    //now if the data type can be resolved, write it back accordingly
                    if (myType == typeof(Int16))
                    {
                        ret = BaseCalUtil.UpdateSingleValueFromTablesGenerics<Int16>(this, tableNumber,
                                        rowNumber, columnNumber, value, TransTableNumber2Array<Int16>);
                    }
                    else if (myType == typeof(Int32))
                    {
                        ret = BaseCalUtil.UpdateSingleValueFromTablesGenerics<Int32>(this, tableNumber,
                                        rowNumber, columnNumber, value, TransTableNumber2Array<Int32>);
                    }
                    else if (myType == typeof(Double))
                    {
                        ret = BaseCalUtil.UpdateSingleValueFromTablesGenerics<Double>(this, tableNumber,
                                        rowNumber, columnNumber, value, TransTableNumber2Array<Double>);
                    }
                    if (ret)
                    {
                        break;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// refactored to generics, there are three types that we are watching out for in this method
        /// Note: this method is useful in terms of reading data from the internal
        /// structures and writing into the datatables.  should be much more reliable
        /// than reading back the results from snp function, since that file parser hard
        /// codes a lot of conditions even if it be generic such as datatable column names
        /// </summary>
        /// <param name="tableNumber">number designated to identify the DataTable</param>
        /// <param name="values">a row of values to be written to table</param>
        /// <returns></returns>
        protected override bool UpdateSingleRowFromTables(int tableNumber, int rowNumber, object[] values)
        {
            bool ret = false;

            //go through the tables and grab the appropriate datatable
            //check the extended property to see if the preferred tablenumber matches
            foreach (DataTable table in m_dataSet.Tables)
            {
                // Same matching and failure rules as UpdateSingleValueFromTables.
                if (tableNumber == (int)table.ExtendedProperties["TableNumber"])
                {
                    Type myType;
                    TransTableNumber2ArrayInfo(out myType, tableNumber); //grab the type of calibration
                   
                    
                    //if we made it inside first if statement, we found the data table
                    //now if the data type can be resolved, write it back accordingly
                    if (myType == typeof(Int16))
                    {
                        ret = BaseCalUtil.UpdateSingleRowFromTablesGenerics<Int16>(this, tableNumber,
                                        rowNumber, values, TransTableNumber2Array<Int16>);
                    }
                    else if (myType == typeof(Int32))
                    {
                        ret = BaseCalUtil.UpdateSingleRowFromTablesGenerics<Int32>(this, tableNumber,
                                        rowNumber, values, TransTableNumber2Array<Int32>);
                    }
                    else if (myType == typeof(Double))
                    {
                        ret = BaseCalUtil.UpdateSingleRowFromTablesGenerics<Double>(this, tableNumber,
                                        rowNumber, values, TransTableNumber2Array<Double>);
                    }
                    if (ret)
                    {
                        break;
                    }
                }
            }
            return ret;
        }

        protected override bool UpdateSingleColumnFromTables(int tableNumber, int columnNumber, double[] values)
        {
            bool ret = false;

            //go through the tables and grab the appropriate datatable
            //check the extended property to see if the preferred tablenumber matches
            foreach (DataTable table in m_dataSet.Tables)
            {
                // Same matching and failure rules as UpdateSingleValueFromTables.
                if (tableNumber == (int)table.ExtendedProperties["TableNumber"])
                {
                    Type myType;
                    TransTableNumber2ArrayInfo(out myType, tableNumber); //grab the type of calibration
                   
                    //if we made it inside first if statement, we found the data table
                    //now if the data type can be resolved, write it back accordingly
                    if (myType == typeof(Int16))
                    {
                        ret = BaseCalUtil.UpdateSingleColumnFromTablesGenerics<Int16>(this, tableNumber,
                                        columnNumber, values, TransTableNumber2Array<Int16>);
                    }
                    else if (myType == typeof(Int32))
                    {
                        ret = BaseCalUtil.UpdateSingleColumnFromTablesGenerics<Int32>(this, tableNumber,
                                        columnNumber, values, TransTableNumber2Array<Int32>);
                    }
                    else if (myType == typeof(Double))
                    {
                        ret = BaseCalUtil.UpdateSingleColumnFromTablesGenerics<Double>(this, tableNumber,
                                        columnNumber, values, TransTableNumber2Array<Double>);
                    }
                    if (ret)
                    {
                        break;
                    }
                }
            }
            return ret;
        }



        /// <summary>
        /// Gets the number of Tables in the Cal File
        /// </summary>
        public override int NumberOfTables
        {
            get
            {
                return 40;
            }
        }

        public int QueryFrequencyCount()
        {
            // The column count is cast to Int16, so it must stay below 32768.
            if (null != m_SRC_FREQUENCY_INDEX)
                return (Int16)(m_SRC_FREQUENCY_INDEX.GetLength(1));
            else
                return HardwareConstants.FrequencyCount4Calibration;
        }

        /// <summary>
        /// Returns a fractional index into the calibration frequency table,
        /// clamped to the range of the table.
        /// </summary> 
        public double QueryFrequencyIndex(int hardwareband, int softwareband, double frequencyInHz)
        {
            double ret = 0.0;
            List<int> freqIndex = new List<int>();
            int numFreqPoints = this.QueryFrequencyCount();
            int i = 0;
            double frequencyOutInMhz = HardwareConstants.MaxFrequency4Calibration;

            // Frequencies above MaxFrequency4Calibration are limited to it before scaling.
            if (frequencyInHz > frequencyOutInMhz)
            {
                frequencyInHz = frequencyOutInMhz;
            }

            // Row 2 of m_SRC_FREQUENCY_INDEX holds the frequency divided by 1e3 (see
            // SetDefaultValues), so the input is scaled the same way before comparing.
            double frequencyInMhz = frequencyInHz / 1e3; // same unit as the stored frequency index


            if (null != m_SRC_FREQUENCY_INDEX)
            {
                // Bands below the first stored row are raised to it, so a query under the table
                // lands on the first band.
                if (hardwareband < m_SRC_FREQUENCY_INDEX[0, 0])
                {
                    hardwareband = (int)m_SRC_FREQUENCY_INDEX[0, 0];
                }

                if (softwareband < m_SRC_FREQUENCY_INDEX[1, 0])
                {
                    softwareband = (int)m_SRC_FREQUENCY_INDEX[1, 0];
                }
                
                for (i = 0; i < numFreqPoints; i++)
                {
                    if (m_SRC_FREQUENCY_INDEX[0, i] == hardwareband && 
                                m_SRC_FREQUENCY_INDEX[1, i] == softwareband)
                    {
                        freqIndex.Add(i);
                    }

                    // The early exit relies on rows being sorted by ascending hardware band.
                    // SetDefaultValues gives that order only when
                    // HardwareConstants.FilterSelectionTable is itself in that order.
                    if (m_SRC_FREQUENCY_INDEX[0, i] > hardwareband)
                    {
                        break;    // no need to search more, it is sorted          
                    }
                }

                // When no row matches, i is the row where the scan stopped. That is either the
                // first row of a higher hardware band, or numFreqPoints after a full scan. The
                // clamps below then bring it into the table.
                if (freqIndex.Count == 0)
                {
                    // if the cals don't have the band, die
                    ret = i;
                }
                else if (frequencyInMhz <= (double)m_SRC_FREQUENCY_INDEX[2, freqIndex[0]])
                {
                    ret = freqIndex[0];
                }
                else if (frequencyInMhz >= (double)m_SRC_FREQUENCY_INDEX[2, freqIndex[freqIndex.Count() - 1]])
                {
                    ret = freqIndex[freqIndex.Count() - 1];
                }
                else
                {
                    int maxIndex = freqIndex[0];
                    for (i = 0; i < freqIndex.Count; i++)
                    {
                        if (m_SRC_FREQUENCY_INDEX[2, freqIndex[i]] >= frequencyInMhz)
                        {
                            maxIndex = freqIndex[i];
                            break;
                        }
                    }

                    // Linear interpolation between the matched row just below the frequency and
                    // the first matched row at or above it. For example, if rows 4 and 5 store
                    // 1000 and 1020 and the frequency is 1005, the result is 4 + 5/20 = 4.25. It
                    // reads row maxIndex - 1, so the rows of one band must be contiguous and in
                    // rising frequency.
                    ret = maxIndex - 1 + ((double)frequencyInMhz - (double)m_SRC_FREQUENCY_INDEX[2, maxIndex - 1]) /
                                            ((double)m_SRC_FREQUENCY_INDEX[2, maxIndex] - (double)m_SRC_FREQUENCY_INDEX[2, maxIndex - 1]);
                }


            }

            // Keeps the result within 0 to numFreqPoints - 1.
            if (0 > ret)
            {
                ret = 0;
            }

            if (ret >= numFreqPoints)
            {
                ret = numFreqPoints - 1;
            }

            // Two adjacent rows with the same stored frequency make the interpolation 0/0, which
            // is NaN. NaN fails every comparison above, so it needs its own check. A nonzero value
            // over zero gives infinity, which the upper clamp already catches.
            if (double.IsNaN(ret))
            {
                ret = numFreqPoints - 1;
            }

            return ret;
            
        }
        /// <summary>
        /// Converts a range of frequencies in a uniform spacing into an array of indicies.
        /// </summary> 
        public double[] QueryFrequencyIndexArray(int hardwareband, int softwareband, double startFrequencyInHz,
                                double frequencyStepInHz, int points)
        {
            List<int> freqIndex = new List<int>();
            int numFreqPoints = this.QueryFrequencyCount();
            int i = 0;
            double frequencyOutInHz = HardwareConstants.MaxFrequency4Calibration;
            double[] ret = new double[points];

            double currentFreqency = startFrequencyInHz / 1e3; // same unit as the stored frequency index


            double frequencyStepInMhz = frequencyStepInHz / 1e3; // same unit as the stored frequency index

            double frequencyOutInMhz = frequencyOutInHz / 1e3;

            if (null != m_SRC_FREQUENCY_INDEX)
            {
                if (hardwareband < m_SRC_FREQUENCY_INDEX[0, 0])
                {
                    hardwareband = (int)m_SRC_FREQUENCY_INDEX[0, 0];
                }

                if (softwareband < m_SRC_FREQUENCY_INDEX[1, 0])
                {
                    softwareband = (int)m_SRC_FREQUENCY_INDEX[1, 0];
                }

                for (i = 0; i < numFreqPoints; i++)
                {
                    if (m_SRC_FREQUENCY_INDEX[0, i] == hardwareband &&
                                m_SRC_FREQUENCY_INDEX[1, i] == softwareband)
                    {
                        freqIndex.Add(i);
                    }

                    if (m_SRC_FREQUENCY_INDEX[0, i] > hardwareband)
                    {
                        break;    // no need to search more, it is sorted          
                    }
                }
                // Every entry gets the row where the scan stopped, and the clamps in the other
                // branch do not run here. If m_SRC_FREQUENCY_INDEX is null, all entries stay 0.
                if (freqIndex.Count == 0)
                {
                    // If we don't have the band then make the entire set match the 'last' index
                    for (int i1 = 0; i1 < points; i1++)
                    {
                        ret[i1] = i;
                    }

                }
                else
                {
                    for (int i1 = 0; i1 < points; i1++)
                    {
                        // Each point is computed from the start rather than by adding steps
                        // repeatedly, so rounding does not build up over many points.
                        currentFreqency = startFrequencyInHz / 1e3 + i1 * frequencyStepInMhz;
                        if (currentFreqency > frequencyOutInMhz)
                        {
                            currentFreqency = frequencyOutInMhz;
                        }

                        if (currentFreqency <= (double)m_SRC_FREQUENCY_INDEX[2, freqIndex[0]])
                        {
                            ret[i1] = freqIndex[0];
                        }
                        else if (currentFreqency >= (double)m_SRC_FREQUENCY_INDEX[2, freqIndex[freqIndex.Count() - 1]])
                        {
                            ret[i1] = freqIndex[freqIndex.Count() - 1];
                        }
                        else
                        {
                            int maxIndex = freqIndex[0];
                            for (i = 0; i < freqIndex.Count; i++)
                            {
                                if (m_SRC_FREQUENCY_INDEX[2, freqIndex[i]] >= currentFreqency)
                                {
                                    maxIndex = freqIndex[i];
                                    break;
                                }
                            }

                            ret[i1] = maxIndex - 1 + ((double)currentFreqency - (double)m_SRC_FREQUENCY_INDEX[2, maxIndex - 1]) /
                                                    ((double)m_SRC_FREQUENCY_INDEX[2, maxIndex] - (double)m_SRC_FREQUENCY_INDEX[2, maxIndex - 1]);
                        }

                        if (0 > ret[i1])
                        {
                            ret[i1] = 0;
                        }

                        if (ret[i1] >= numFreqPoints)
                        {
                            ret[i1] = numFreqPoints - 1;
                        }

                        if (double.IsNaN(ret[i1]))
                        {
                            ret[i1] = numFreqPoints - 1;
                        }

                    }
                }


            }

            return ret;

        }

        /// <summary>
        /// Determines the RF path. 
        /// returns eOutputChannel.High if the common node power is above the bypass threshold.
        /// </summary>
        /// <param name="frequencyIndex"></param>
        /// <param name="commonNodePower"></param>
        /// <returns></returns>
        public eOutputChannel QueryRFPath(double frequencyIndex, int commonNodePower)
        {
            eOutputChannel ret = eOutputChannel.Low;

            if (frequencyIndex < 0)
            {
                frequencyIndex = 0;
            }

            // The index is floored below, so the threshold of the lower neighbouring point applies
            // with no interpolation. Power equal to the threshold stays on Low.
            if (frequencyIndex >= m_BYPASS_PATH_THRESHOLD.Length)
            {
                frequencyIndex = m_BYPASS_PATH_THRESHOLD.Length - 1;
            }

            // Determine the source path based on power (only 2)
            if (commonNodePower > m_BYPASS_PATH_THRESHOLD[(int)Math.Floor(frequencyIndex)])
            {
                ret = eOutputChannel.High;
            }
            else
            {
                ret = eOutputChannel.Low;
            }

            return ret;
        }

        public RFIOSrcPath QueryHDPortPath(double frequencyIndex, double powerLevel, RFIOPort PortOut)
        {
            RFIOSrcPath ret = RFIOSrcPath.HighPwr;
            int[] switchPoint = null;
            int[] switchPointHighRange = null;

            // PortTx1 shares the HD1 switch points. HD2 has no high-range table, so it never picks
            // Through. Any other port returns HighPwr unchanged.
            if (PortOut == RFIOPort.PortTx1 || PortOut == RFIOPort.PortHalfDuplex1)
            {
                switchPoint = m_PORT_HD1_SWITCHPOINT;
                switchPointHighRange = m_PORT_HD1_SWITCHPOINT_HIGHRANGE;
            }
            else if (PortOut == RFIOPort.PortHalfDuplex2)
            {
                switchPoint = m_PORT_HD2_SWITCHPOINT;
            }


            if (switchPoint != null)
            {
                if (frequencyIndex<0)
                {
                    frequencyIndex = 0;
                }

                if (frequencyIndex >= switchPoint.Length)
                {
                    frequencyIndex = switchPoint.Length-1;
                }

                // Power equal to the switch point selects LowPwr. Above it, HD1 takes Through up
                // to and including the high-range point, and HighPwr beyond. With the defaults of
                // -40000 and -20000, a level of -30000 gives Through.
                if (powerLevel > switchPoint[(int)Math.Floor(frequencyIndex)])
                {
                    if (switchPointHighRange == null)
                    {
                        ret = RFIOSrcPath.HighPwr;
                    }
                    else
                    {
                        //between low and high range which will be decided by amplifier if we use though path or not.
                        if (powerLevel > switchPointHighRange[(int)Math.Floor(frequencyIndex)])
                        {
                            ret = RFIOSrcPath.HighPwr;
                        }
                        else
                        {
                            ret = RFIOSrcPath.Through;
                        }
                    }
                }
                else
                {
                    ret = RFIOSrcPath.LowPwr;
                }
            }
            return ret;
        }

        /// <summary>
        /// Obtains the correction factor for a specific RF port output/center frequency.
        /// </summary>
        /// <param name="frequencyIndex"></param>
        /// <param name="att6"></param>
        /// <param name="portSelected"></param>
        /// <returns></returns>
        public int QueryPortCorrectionFactor(RFIOPort portSelected, double frequencyIndex,
                                int att6 = 0, RFIOSrcPath sourcePath = RFIOSrcPath.HighPwr)
        {
            int ret = 0;
            int[,] portArray = null;
            // The two-row tables split att6 at 7: below 7 uses row 0, otherwise row 1. The
            // four-row tables below split at 7, 15 and 23 into rows 0 to 3.
            int attIndex = (att6 < 7 )? 0 : 1;              // 20 dB attenuators allows (0-23) range
            int offset = 0;

            switch (portSelected)
            {
                case RFIOPort.PortHalfDuplex1:
                case RFIOPort.PortTx1:
                    switch (sourcePath)
                    {
                        case RFIOSrcPath.Through:
                            portArray = m_PORT_HD1_THRU_CORRECTION;
                            if (att6 >= 23)         // 20 dB
                            {
                                attIndex = 3;
                            }
                            else if (att6 >= 15)    // 10 dB
                            {
                                attIndex = 2;
                            }
                            else if (att6 >= 7)     // 5 dB
                            {
                                attIndex = 1;
                            }
                            else
                            {
                                attIndex = 0;
                            }
                            break;
                        case RFIOSrcPath.HighPwr:
                            portArray = m_PORT_HD1_AMP_CORRECTION;
                            if (att6 >= 23)         // 20 dB
                            {
                                attIndex = 3;
                            }
                            else if (att6 >= 15)    // 10 dB
                            {
                                attIndex = 2;
                            }
                            else if (att6 >= 7)     // 5 dB
                            {
                                attIndex = 1;
                            }
                            else
                            {
                                attIndex = 0;
                            }
                            // CalModels must be a SourceCal here; otherwise the cast throws
                            // InvalidCastException.
                            offset = ((SourceCal)CalModels).SourceExternalLoopbackCal.QueryHighPwrPathOffset(frequencyIndex);
                            break;
                        case RFIOSrcPath.LowPwr:
                            portArray = m_PORT_HD1_PAD_CORRECTION;
                            break;
                    }
                    break;
                case RFIOPort.PortHalfDuplex2:
                    switch(sourcePath)
                    {
                        case RFIOSrcPath.LowPwr:
                            portArray = m_PORT_HD2_PAD_CORRECTION;
                            break;
                        case RFIOSrcPath.HighPwr:
                            portArray = m_PORT_HD2_AMP_CORRECTION;
                            if (att6 >= 23)         // 20 dB
                            {
                                attIndex = 3;
                            }
                            else if (att6 >= 15)    // 10 dB
                            {
                                attIndex = 2;
                            }
                            else if (att6 >= 7)     // 5 dB
                            {
                                attIndex = 1;
                            }
                            else
                            {
                                attIndex = 0;
                            }

                            if (attIndex >= portArray.GetLength(0))
                            {
                                attIndex = portArray.GetLength(0) - 1;
                            }
                            break;
                    }
                    break;
                case RFIOPort.PortFullDuplex1:
                    portArray = m_PORT_FD1_CORRECTION;
                    break;
                case RFIOPort.PortFullDuplex2:
                    portArray = m_PORT_FD2_CORRECTION;
                    break;
                case RFIOPort.PortFullDuplex3:
                    portArray = m_PORT_FD3_CORRECTION;
                    break;
                case RFIOPort.PortFullDuplex4:
                    portArray = m_PORT_FD4_CORRECTION;
                    break;
            }

            if (portArray != null)
            {
                // Keeps the row inside the chosen table, which matters for the two-row tables
                // whenever att6 is 7 or more.
                if (attIndex >= portArray.GetLength(0))
                {
                    attIndex = portArray.GetLength(0) - 1;
                }

                if (frequencyIndex < 0)
                {
                    frequencyIndex = 0;
                }

                if (frequencyIndex >= portArray.GetLength(1))
                {
                    frequencyIndex = portArray.GetLength(1) - 1;
                }


                // Linear interpolation between the floor and ceiling frequency columns, rounded by
                // Convert.ToInt32 (halves go to the even integer). Offset is nonzero only on the
                // HD1 high-power path. For example, if columns 3 and 4 hold 1000 and 2000, a
                // frequencyIndex of 3.25 gives 1250 before the offset.
                ret = Convert.ToInt32( portArray[attIndex, (int)Math.Floor(frequencyIndex)] + ((double)portArray[attIndex, (int)Math.Ceiling(frequencyIndex)]
                            - (double)portArray[attIndex, (int)Math.Floor(frequencyIndex)]) * ((double)frequencyIndex - Math.Floor(frequencyIndex))) - offset;
            }

            return ret;
            
        }

        /// <summary>
        /// Obtains the target IQ power for a calibration frequency.
        /// </summary>
        /// <param name="frequencyIndex"></param>
        /// <returns></returns>
        public int QueryTargetIQPower(double frequencyIndex)
        {
            if (frequencyIndex < 0)
            {
                frequencyIndex = 0;
            }

            if (frequencyIndex >= m_TARGET_IQ_POWER.GetLength(0))
            {
                frequencyIndex = m_TARGET_IQ_POWER.GetLength(0) - 1;
            }

            // Same interpolation and rounding as QueryPortCorrectionFactor. For example, values
            // 16700 and 16900 at columns 2 and 3 with an index of 2.5 give 16800.
            return Convert.ToInt32(m_TARGET_IQ_POWER[(int)Math.Floor(frequencyIndex)] + ((double)m_TARGET_IQ_POWER[(int)Math.Ceiling(frequencyIndex)]
                    - (double)m_TARGET_IQ_POWER[(int)Math.Floor(frequencyIndex)]) * ((double)frequencyIndex - Math.Floor(frequencyIndex)));
        }

        public Complex QueryLog(double frequency, int band)
        { // The band is the cal band, not the filter bank.
            // Until mI0 is set, every band returns zero.
            if (mI0 == null) return 0;
 
            double i = frequency / mDf - mI0[band];
            if (i < 0) i = 0;
            // With mLen[band] = 10, i is capped at 8.999999. Index is then 8, and the read of
            // index + 1 reaches 9, the last entry.
            if (i >= mLen[band] - 1) i = mLen[band] - 1 - 0.000001; // Insures that (int) makes it == mLen[band]-2
            int index = (int)Math.Floor(i);
            i -= index;
            Complex q = mResp[band][index]       //mag
                + i * (mResp[band][index + 1] - mResp[band][index])
                - mLvldB;
            return q;
        }

        public Complex QueryIq(double frequency, int band)
        { // The band is the cal band, not the filter bank.
            Complex q = QueryLog(frequency, band);
            // With dB2Ln this is 10^(re/20), an amplitude ratio from dB; re = -6 gives about
            // 0.501. The imaginary part is phase in cycles, so im = 0.25 becomes pi/2 radians.
            double mag = Math.Exp(q.re * dB2Ln);
            double phase = 2 * Math.PI * q.im;
            q.re = mag * Math.Cos(phase);
            q.im = mag * Math.Sin(phase);
            return q;
        }
        


        [AlignmentMethod("Rf Response (Port Correction) Alignment", 5)]
        [Obfuscation(Exclude = true)]//this method is referenced by name so it needs to not be obfuscated
        public void Align(AlignMgr exec, object[] resources, AlignmentOptionsBase options, AlignDoneStatusEventArgs eventArgs)
        {
        }

        public void SetDefaultValues()
        {
            //For nominal values, go hardband by hardband, create some "fake" cal points for the cal datatables.

            int pointCount = 0;
            foreach (FilterSelection filter in HardwareConstants.FilterSelectionTable)
            {
                if (filter.HardwareBandNumber >= TxDefaultChannel.StartHardBand)
                {
                    // Each filter gets an 80 MHz guard band, dropped when the filter starts at or
                    // below MinFrequencyToUseIFCorrection. The top edge is widened only when the
                    // passband ends above 6.1 GHz.
                    double guardBand = 8.0e7;

                    if (filter.StartFrequency_Hz <= HardwareConstants.MinFrequencyToUseIFCorrection)
                    {
                        guardBand = 0.0;
                    }

                    double maxPoint = filter.MaxPassBand_Hz;
                    if (maxPoint > 6.1e9)
                    {
                        maxPoint += guardBand;
                    }
                    double startPoint = filter.StartFrequency_Hz - (double)guardBand;
                    // The start never goes below 60 MHz. For example, a filter from 1.0e9 to 1.1e9
                    // with the guard runs from 0.92e9 to 1.1e9, giving ten points 20 MHz apart.
                    double minPoint = 6.0e7;
                    if (startPoint < minPoint)
                    {
                        startPoint = minPoint;
                    }

                    //calc values every 20Mhz starting at the minimum tx frequency and going to the max frequency.
                    double step = 20.0e6;
                    for (double point = startPoint; point <= maxPoint; point += step)
                    {
                        // The count is shared by all filters, so once the table is full the
                        // remaining bands get no rows. Rows past the last one written keep their
                        // earlier contents.
                        if (pointCount >= QueryFrequencyCount()) { break; }

                        // 16700 is 16.7 dBm.
                        m_TARGET_IQ_POWER[pointCount] = 16700; // in dBm*1000

                        // Rows 0 to 2 hold hardware band, software band, and frequency divided by
                        // 1e3. QueryFrequencyIndex searches these rows and expects ascending
                        // hardware band.
                        m_SRC_FREQUENCY_INDEX[0, pointCount] = (double)filter.HardwareBandNumber;
                        m_SRC_FREQUENCY_INDEX[1, pointCount] = (double)filter.SoftwareBandNumber;
                        m_SRC_FREQUENCY_INDEX[2, pointCount] = point / 1e3;

                        // Thresholds and switch points are in dBm*1000, so -40000 is -40 dBm and
                        // -20000 is -20 dBm.
                        m_BYPASS_PATH_THRESHOLD[pointCount] = -40 * 1000;// in dBm*1000   default low
                        m_PORT_HD1_SWITCHPOINT[pointCount] = -40 * 1000;  // in dBm*1000
                        m_PORT_HD2_SWITCHPOINT[pointCount] = -40 * 1000;  // in dBm*1000
                        m_PORT_HD1_SWITCHPOINT_HIGHRANGE[pointCount] = -20 * 1000;  
                        for (int i = 0; i < m_ATT6_DIFFERENT_NUMBER; i++)
                        {
                            m_PORT_FD1_CORRECTION[i, pointCount] = 20 * 1000; // in dB*1000
                            m_PORT_FD2_CORRECTION[i, pointCount] = 20 * 1000; // in dB*1000
                            m_PORT_FD3_CORRECTION[i, pointCount] = 20 * 1000; // in dB*1000
                            m_PORT_FD4_CORRECTION[i, pointCount] = 20 * 1000; // in dB*1000
                            m_PORT_HD1_PAD_CORRECTION[i, pointCount] = 26 * 1000;    // in dB*1000
                            m_PORT_HD2_PAD_CORRECTION[i, pointCount] = 26 * 1000;    // in dB*1000
                        }

                        for (int i = 0; i < m_ATT6_DIFFERENT_NUMBER_HD1_AMPTHRU_C20; i++)
                        {
                            m_PORT_HD1_AMP_CORRECTION[i, pointCount] = -6 * 1000;  // in dB*1000
                            m_PORT_HD1_THRU_CORRECTION[i, pointCount] = -6 * 1000; // in dB*1000
                        }

                        for (int i = 0; i < m_ATT6_DIFFERENT_NUMBER_HD2_AMP_C20; i++)
                        {
                            m_PORT_HD2_AMP_CORRECTION[i, pointCount] = -6 * 1000;  // in dB*1000
                        }
                        pointCount++;

                        //Shift the endpoint down so we get one of the measurements at the end of the passband
                        if ((point < maxPoint) && ((maxPoint - startPoint) < step))
                        {
                            // When the band span is shorter than one step, only the start point
                            // would fit. Moving point to maxPoint - step makes the next pass land
                            // exactly on maxPoint. For example, a start of 1.00e9 and a max of
                            // 1.01e9 give points at 1.00e9 and 1.01e9.
                            point = maxPoint - step;
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Represents the options class used to do the align for the RfResponseCal
        /// </summary>
        [Obfuscation(Exclude = true, ApplyToMembers = true)]//this class is referenced externally so it needs to not be obfuscated
        public class RfResponseAlignmentOptions : AlignmentOptionsBase
        {
            /// <summary>
            /// Internal construtor so that users can't contruct this class.  Instead, the Driver or cal must construct this class.
            /// </summary>
            internal RfResponseAlignmentOptions()
            {
            }

            /// <summary>
            /// Suppress the graphics that the align operation flashes on the screen.
            /// This could be useful if aligning from a program.
            /// </summary>
            public bool SuppressGraphics { get; set; }
        }
    }

}
