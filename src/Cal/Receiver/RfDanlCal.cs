/*
 * Holds receiver DANL calibration data as nine tables of 273 rows by three columns (frequency, FE
 * gain, DANL) and answers DANL queries by interpolating over them. A new object is filled from a
 * default CSV through FinishConstruction and SetDefaultValues. A deserialized object keeps its
 * stored tables unless a row count differs, in which case the defaults are reloaded.
 * GenerateTables exposes the arrays as DataSet tables numbered 1 to 9 in a fixed order, and the
 * Update methods write back into the arrays through the same numbering in TransTableNumber.
 * QueryDanl picks a table by RF path, interpolates across frequency within FE gain groups, then
 * interpolates between groups by power.
 */
using System;
using Agilent.MimeVia.ModuleDriver.TRxModule.Common;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;
using System.Data;
using System.IO;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    [Serializable]
    public class RfDanlCal : BaseCal
    {
        #region Private Member
        /// <summary>
        /// The 273 rows are 13 FE gain groups of m_Freq_NUMBER (21) frequency points each, 13 × 21
        /// = 273. Group g starts at row g × 21, and QueryDanl and Interpolated depend on this
        /// layout.
        /// </summary>
        const short m_Danl_NUMBER = 273;
        const short m_Freq_NUMBER = 21;
        const short m_Column_NUMBER = 3;
        //Table Height 273 Each group , Width: Frequency/FE Gain/Danl 
        double[,] m_PORT_FD1_DANL = new double[m_Danl_NUMBER, m_Column_NUMBER];
        double[,] m_PORT_FD2_DANL = new double[m_Danl_NUMBER, m_Column_NUMBER];
        double[,] m_PORT_HD1_DANL = new double[m_Danl_NUMBER, m_Column_NUMBER];
        double[,] m_PORT_HD2_DANL = new double[m_Danl_NUMBER, m_Column_NUMBER];

        double[,] m_PORT_Loopback1_DANL = new double[m_Danl_NUMBER, m_Column_NUMBER];
        double[,] m_PORT_Loopback2_DANL = new double[m_Danl_NUMBER, m_Column_NUMBER];

        double[,] m_PORT_FD3_DANL = new double[m_Danl_NUMBER, m_Column_NUMBER];
        double[,] m_PORT_FD4_DANL = new double[m_Danl_NUMBER, m_Column_NUMBER];
        double[,] m_PORT_RX1_DANL = new double[m_Danl_NUMBER, m_Column_NUMBER];
        /// <summary>
        /// Being NonSerialized, this is false after deserialization until Deserialize sets it to
        /// true, which stops FinishConstruction from overwriting the stored tables with defaults.
        /// </summary>
        [NonSerialized]
        bool mDefaultsLoaded;

        #endregion

        /// <summary>
        /// Don't allow the <see cref="RfDanlCal"/> object to be constructed by the user.
        /// </summary>
        internal RfDanlCal()
            : base()
        {
        }

        protected override void InitializeProperties()
        {
            this.Name = "RfDanlCal";
            this.ID = (int)CalIDs.TRxModuleRfDanlCal;
            this.Version = 1;
            this.DataSource = CalDataSources.Default;
            this.TimeStamp = DateTime.Now;
            this.DataSize = 0;
            this.Temperature = 0;
        }


        protected override void InitializeAlignmentOptions()
        {
            this.AlignOptions = new AlignmentOptions();
        }

        protected override void InitializeNonSerializedObjects()
        {
            m_dataSet = null;

        }

        protected override void InitializeOptionalFields()
        {

        }

        public override void FinishConstruction()
        {
            // the defaults fill a new cal once; stored data that was loaded stays
            if (!mDefaultsLoaded)
            {
                SetDefaultValues();
                mDefaultsLoaded = true;
            }
        }

        public override int NumberOfTables
        {
            get
            {
                return 10;
            }
        }


        #region Serialization & Deserialization

        internal override byte[] Serialize()
        {
            MemoryStream ms = new MemoryStream();
            ObjectFormatter.Serialize(ms, this);
            return ms.ToArray();
        }

        /// <summary>
        /// Rebuilds the object from bytes, then either keeps its tables or replaces them all with
        /// defaults. If the result is not an RfDanlCal, the `as` cast yields null and the next line
        /// throws NullReferenceException.
        /// </summary>
        internal static RfDanlCal Deserialize(byte[] data)
        {
            MemoryStream ms = new MemoryStream(data);

            RfDanlCal retVal = ObjectFormatter.Deserialize(ms) as RfDanlCal;
            retVal.OnDeserialized();
            // Set before any reload so a later FinishConstruction never reloads defaults over what
            // is returned here.
            retVal.mDefaultsLoaded = true;
            // A stored table whose row count is not 273 cannot be indexed by the fixed group
            // layout in QueryDanl, so any such mismatch among these six triggers a full reset.
            if ((retVal.m_PORT_FD1_DANL.GetLength(0) != m_Danl_NUMBER)
                 || (retVal.m_PORT_FD2_DANL.GetLength(0) != m_Danl_NUMBER)
                 || (retVal.m_PORT_HD1_DANL.GetLength(0) != m_Danl_NUMBER)
                 || (retVal.m_PORT_HD2_DANL.GetLength(0) != m_Danl_NUMBER)
                 || (retVal.m_PORT_Loopback1_DANL.GetLength(0) != m_Danl_NUMBER)
                 || (retVal.m_PORT_Loopback2_DANL.GetLength(0) != m_Danl_NUMBER)
                )
            {
                // All nine arrays are recreated, not only the mismatched ones, so SetDefaultValues
                // can fill every table consistently from the CSV.
                retVal.m_PORT_FD1_DANL = new double[m_Danl_NUMBER, m_Column_NUMBER];
                retVal.m_PORT_FD2_DANL = new double[m_Danl_NUMBER, m_Column_NUMBER];
                retVal.m_PORT_FD3_DANL = new double[m_Danl_NUMBER, m_Column_NUMBER];
                retVal.m_PORT_FD4_DANL = new double[m_Danl_NUMBER, m_Column_NUMBER];
                retVal.m_PORT_HD1_DANL = new double[m_Danl_NUMBER, m_Column_NUMBER];
                retVal.m_PORT_HD2_DANL = new double[m_Danl_NUMBER, m_Column_NUMBER];
                retVal.m_PORT_Loopback1_DANL = new double[m_Danl_NUMBER, m_Column_NUMBER];
                retVal.m_PORT_Loopback2_DANL = new double[m_Danl_NUMBER, m_Column_NUMBER];
                retVal.m_PORT_RX1_DANL = new double[m_Danl_NUMBER, m_Column_NUMBER];
                retVal.SetDefaultValues();
            }
            else
            {
                // CopyCalData leaves a non-null destination untouched, so these lines only fill a
                // table that came back null. FD3 then takes a copy of FD1, and FD4 and RX1 take
                // copies of FD2.
                retVal.CopyCalData(retVal.m_PORT_FD1_DANL, ref retVal.m_PORT_FD3_DANL);
                retVal.CopyCalData(retVal.m_PORT_FD2_DANL, ref retVal.m_PORT_FD4_DANL);
                retVal.CopyCalData(retVal.m_PORT_FD2_DANL, ref retVal.m_PORT_RX1_DANL);
            }
            return retVal;
        }

        /// <summary>
        /// Makes dest an element-by-element copy of src with the same shape. Because dest is passed
        /// by ref, the caller's field is replaced with the new array.
        /// </summary>
        private void CopyCalData(double[,] src, ref double[,] dest)
        {
            if (dest != null) return;

            int nCnt1 = src.GetLength(0);
            int nCnt2 = src.GetLength(1);

            dest = new double[nCnt1, nCnt2];

            for (int i = 0; i < nCnt1; i++)
            {
                for (int j = 0; j < nCnt2; j++)
                {
                    dest[i, j] = src[i, j];
                }
            }
        }

        #endregion Serialization & Deserialization
        #region OCXO Cal object 
        /// <summary>
        /// Reloads the default CSV into the arrays and then rebuilds the DataSet so the exported
        /// tables show the reset values.
        /// </summary>
        protected override bool ResetTables()
        {
            this.SetDefaultValues();
            GenerateTables();
            return true;
        }


        /// <summary>
        /// tableNumber is not used; every table is reset to defaults.
        /// </summary>
        protected override bool ResetTable(int tableNumber)
        {
            ResetTables();
            return true;
        }
        #endregion
        #region Queries

        /// <summary>
        /// Reads the default CSV into parallel per-column arrays, then writes them into the nine
        /// tables row by row. Every table row is overwritten, including rows past the last CSV row,
        /// which receive zeros.
        /// </summary>
        public void SetDefaultValues()
        {
            //Load Default Cal Array.
            double[] hdFrequency1 = new double[m_Danl_NUMBER];
            double[] hdDanl1 = new double[m_Danl_NUMBER];
            double[] hdFeGain1 = new double[m_Danl_NUMBER];

            double[] hdFrequency2 = new double[m_Danl_NUMBER];
            double[] hdDanl2 = new double[m_Danl_NUMBER];
            double[] hdFeGain2 = new double[m_Danl_NUMBER];

            double[] loopBackFrequency = new double[m_Danl_NUMBER];
            double[] loopBackDanl = new double[m_Danl_NUMBER];
            double[] loopBackFeGain = new double[m_Danl_NUMBER];

            double[] loopBack2Frequency = new double[m_Danl_NUMBER];
            double[] loopBack2Danl = new double[m_Danl_NUMBER];
            double[] loopBack2FeGain = new double[m_Danl_NUMBER];


            string fileName = "RfDanlCalDefault.csv";
            using (Stream ms = TRxModuleUtility.ReadFromFileOrEmbeddedResource(fileName, TRxConfiguration))
            {
                CsvReader reader = new CsvReader(ms, 1000);
                reader.Read();//Ignore the first row
                string[] items = reader.GetPopulatedFields();

                // Counts data rows; more than 273 rows in the CSV makes the array write throw
                // IndexOutOfRangeException, and fewer leaves the remaining entries at 0.
                int readRow = 0;
                // Read the data with a while loop that stops on EOF.
                while (reader.Read() != 0)
                {
                    items = reader.GetPopulatedFields();

                    //Get Frequency Array 
                    //1 FD1_FE_Gain_dB(dB) ,  
                    hdFrequency1[readRow] = Convert.ToDouble(items[1]) * 1e6;
                    hdFeGain1[readRow] = Convert.ToDouble(items[2]);
                    hdDanl1[readRow] = Convert.ToDouble(items[3]);

                    //2 FD2_FE_Gain_dB(dB) ,   
                    hdFrequency2[readRow] = Convert.ToDouble(items[5]) * 1e6;
                    hdFeGain2[readRow] = Convert.ToDouble(items[6]);
                    hdDanl2[readRow] = Convert.ToDouble(items[7]);

                    //3 Loopback1_FE_Gain_dB(dB) , 
                    loopBackFrequency[readRow] = Convert.ToDouble(items[9]) * 1e6;
                    loopBackFeGain[readRow] = Convert.ToDouble(items[10]);
                    loopBackDanl[readRow] = Convert.ToDouble(items[11]);

                    //4 Loopback2_FE_Gain_dB(dB)
                    loopBack2Frequency[readRow] = Convert.ToDouble(items[13]) * 1e6;
                    loopBack2FeGain[readRow] = Convert.ToDouble(items[14]);
                    loopBack2Danl[readRow] = Convert.ToDouble(items[15]);
                    readRow++;
                }
            }

            double hdValue1 = 0;
            double hdValue2 = 0;
            double loopBackValue = 0;
            double loopBack2Value = 0;

            // Column j of each table row takes frequency for j = 0, FE gain for j = 1 and DANL for
            // j = 2, matching the column order that GenerateRfDanlCalTable and Interpolated
            // assume.
            for (int i = 0; i < m_Danl_NUMBER; i++)
            {
                for (int j = 0; j < m_Column_NUMBER; j++)
                {

                    switch (j)
                    {
                        case 0:
                            hdValue1 = hdFrequency1[i];
                            hdValue2 = hdFrequency2[i];
                            loopBackValue = loopBackFrequency[i];
                            loopBack2Value = loopBack2Frequency[i];
                            break;
                        case 1:
                            hdValue1 = hdFeGain1[i];
                            hdValue2 = hdFeGain2[i];
                            loopBackValue = loopBackFeGain[i];
                            loopBack2Value = loopBack2FeGain[i];
                            break;
                        case 2:
                            hdValue1 = hdDanl1[i];
                            hdValue2 = hdDanl2[i];
                            loopBackValue = loopBackDanl[i];
                            loopBack2Value = loopBack2Danl[i];
                            break;
                    }
                    //1 FD1_FE_Gain_dB(dB) ,  2 FD2_FE_Gain_dB(dB) ,  3 Loopback1_FE_Gain_dB(dB) , 4 Loopback2_FE_Gain_dB(dB)
                    m_PORT_FD1_DANL[i, j] = hdValue2;
                    m_PORT_FD2_DANL[i, j] = hdValue2;
                    m_PORT_FD3_DANL[i, j] = hdValue2;
                    m_PORT_FD4_DANL[i, j] = hdValue2;
                    m_PORT_RX1_DANL[i, j] = hdValue2;
                    m_PORT_HD1_DANL[i, j] = hdValue1;
                    m_PORT_HD2_DANL[i, j] = hdValue1;
                    m_PORT_Loopback1_DANL[i, j] = loopBackValue;
                    m_PORT_Loopback2_DANL[i, j] = loopBack2Value;
                }
            }
        }
        #endregion Queries

        #region Data Interface

        /// <summary>
        /// Adds one DataTable named tablename with Frequency, FE Gain and Danl columns and copies
        /// DanlGroup into it row for row. A null group yields a table with columns but no rows.
        /// </summary>
        private void GenerateRfDanlCalTable(DataSet dataSet, string tablename, double[,] DanlGroup)
        {
            DataTable rfDanlCal = dataSet.Tables.Add(tablename);
            // The count is read after the table is added, so the first table after a clear gets
            // TableNumber 1, the second gets 2, and so on.
            rfDanlCal.ExtendedProperties.Add("TableNumber", dataSet.Tables.Count);
            rfDanlCal.Columns.Add("Frequency", typeof(double));
            rfDanlCal.Columns.Add("FE Gain", typeof(double));
            rfDanlCal.Columns.Add("Danl", typeof(double));

            if (DanlGroup != null)
            {
                for (int i = 0; i < DanlGroup.GetLength(0); i++)
                {
                    object[] values = new object[DanlGroup.GetLength(1)];

                    for (int j = 0; j < DanlGroup.GetLength(1); j++)
                        values[j] = Convert.ToDouble(DanlGroup[i, j]);

                    rfDanlCal.Rows.Add(values);
                }
            }
        }


        /// <summary>
        /// Partial clean up and regeneration as needed to make the dataset ready to export.
        /// </summary>
        protected override void GenerateTables()
        {
            // The base call runs first and the tables are cleared afterward, so the TableNumber
            // values assigned below start again at 1.
            base.GenerateTables();
            m_dataSet.Tables.Clear();

            // This call order fixes the TableNumbers (FD1 = 1, FD2 = 2, HD1 = 3, HD2 = 4,
            // Loopback1 = 5, Loopback2 = 6, FD3 = 7, FD4 = 8, RX1 = 9). It must match the cases in
            // TransTableNumber, or updates land in the wrong array.
            GenerateRfDanlCalTable(m_dataSet, "PORT_FD1_DANL", this.m_PORT_FD1_DANL);
            GenerateRfDanlCalTable(m_dataSet, "PORT_FD2_DANL", this.m_PORT_FD2_DANL);
            GenerateRfDanlCalTable(m_dataSet, "PORT_HD1_DANL", this.m_PORT_HD1_DANL);
            GenerateRfDanlCalTable(m_dataSet, "PORT_HD2_DANL", this.m_PORT_HD2_DANL);

            GenerateRfDanlCalTable(m_dataSet, "PORT_Loopback1_DANL", this.m_PORT_Loopback1_DANL);
            GenerateRfDanlCalTable(m_dataSet, "PORT_Loopback2_DANL", this.m_PORT_Loopback2_DANL);

            GenerateRfDanlCalTable(m_dataSet, "PORT_FD3_DANL", this.m_PORT_FD3_DANL);
            GenerateRfDanlCalTable(m_dataSet, "PORT_FD4_DANL", this.m_PORT_FD4_DANL);
            GenerateRfDanlCalTable(m_dataSet, "PORT_RX1_DANL", this.m_PORT_RX1_DANL);
        }
        /// <summary>
        /// Maps a 1-based table number to the backing array, using the same order as
        /// GenerateTables. Any other number gives null, which makes every Update method return
        /// false.
        /// </summary>
        private void TransTableNumber(out double[,] TargetPort, int tableNumber)
        {
            TargetPort = null; ;
            switch (tableNumber)
            {
                case 1:
                    TargetPort = m_PORT_FD1_DANL;
                    break;
                case 2:
                    TargetPort = m_PORT_FD2_DANL;
                    break;
                case 3:
                    TargetPort = m_PORT_HD1_DANL;
                    break;
                case 4:
                    TargetPort = m_PORT_HD2_DANL;
                    break;

                case 5:
                    TargetPort = m_PORT_Loopback1_DANL;
                    break;
                case 6:
                    TargetPort = m_PORT_Loopback2_DANL;
                    break;

                case 7:
                    TargetPort = m_PORT_FD3_DANL;
                    break;
                case 8:
                    TargetPort = m_PORT_FD4_DANL;
                    break;
                case 9:
                    TargetPort = m_PORT_RX1_DANL;
                    break;

            }

        }
        /// <summary>
        /// Partial loading of the data from external source. Can only access the values inside.
        /// </summary>
        /// <param name="tableNumber"></param>
        /// <param name="rowNumber"></param>
        /// <param name="columnNumber"></param>
        /// <param name="value"></param>
        /// <returns>true if success</returns>
        protected override bool UpdateSingleValueFromTables(int tableNumber, int rowNumber, int columnNumber, double value)
        {
            // Writes one cell directly into the backing array. It returns false for an unknown
            // table or for a row or column at or beyond the array size.
            bool retVal = false;
            double[,] TargetPort = null;
            TransTableNumber(out TargetPort, tableNumber);

            if (TargetPort != null)
            {
                // Only the upper bounds are compared here. For example, row 273 or column 3 is
                // rejected and the method returns false.
                if ((rowNumber < TargetPort.GetLength(0)) && (columnNumber < TargetPort.GetLength(1)))
                {
                    TargetPort[rowNumber, columnNumber] = Convert.ToDouble(value);
                    retVal = true;
                }
            }

            return retVal;
        }


        /// <summary>
        /// Replaces one whole row. values must contain exactly three elements in the order
        /// frequency, FE gain, DANL, or nothing is written and false is returned.
        /// </summary>
        protected override bool UpdateSingleRowFromTables(int tableNumber, int rowNumber, object[] values)
        {
            bool retVal = false;
            double[,] TargetPort = null;
            TransTableNumber(out TargetPort, tableNumber);
            if (TargetPort != null)
            {
                if ((rowNumber < TargetPort.GetLength(0)) && (values.Length == TargetPort.GetLength(1)))
                {
                    for (int j = 0; j < TargetPort.GetLength(1); j++)
                        TargetPort[rowNumber, j] = (double)values[j];
                    retVal = true;
                }
            }
            return retVal;
        }


        /// <summary>
        /// Replaces one whole column. values must hold exactly 273 entries, one per row across all
        /// 13 FE gain groups, or nothing is written and false is returned.
        /// </summary>
        protected override bool UpdateSingleColumnFromTables(int tableNumber, int columnNumber, double[] values)
        {
            bool retVal = false;
            double[,] TargetPort = null;
            TransTableNumber(out TargetPort, tableNumber);
            if (TargetPort != null)
            {
                if ((columnNumber < TargetPort.GetLength(1)) && (values.Length == TargetPort.GetLength(0)))
                {
                    for (int i = 0; i < TargetPort.GetLength(0); i++)
                        TargetPort[i, columnNumber] = (double)values[i];
                    retVal = true;
                }
            }
            return retVal;
        }
        #endregion Data Interface


        #region Calibration Alignment
         [AlignmentMethod("RF Danl Cal", (uint)AlignSequencePriority.RF_DANL)]
        [System.Reflection.Obfuscation(Exclude = true)]
        public void Align(AlignMgr exec, object[] resources, AlignmentOptionsBase options, AlignDoneStatusEventArgs eventArgs)
        {
            throw new NotImplementedException("Rf Danl have no align method");
        }

        #endregion  Calibration Alignment

        #region Queries
        /// <summary>
        /// Query Danl from the calibration.
        /// </summary>
        /// <param name="frequency">Frequency</param>
        /// <param name="power">Power Level of the Center Frequency</param>
        /// <param name="RFIOPath">The Rfio Path to use</param>
        /// <param name="LoopBackLimiting">The Limit Path to use</param>
        /// <returns>DANL</returns>
        public double QueryDanl(double frequency, double power, RFIOPath RFIOPath, bool LoopBackLimiting)
        {
            // Selects the table for the RF path. For the loopback path, LoopBackLimiting chooses
            // Loopback2 when true and Loopback1 when false. Any other path throws.
            double DanlValue = 0;
            double[,] Danl = new double[m_Danl_NUMBER, m_Column_NUMBER];

            switch (RFIOPath)
            {
                case RFIOPath.PathFullDuplex1:
                    Danl = m_PORT_FD1_DANL;
                    break;
                case RFIOPath.PathFullDuplex2:
                    Danl = m_PORT_FD2_DANL;
                    break;
                case RFIOPath.PathFullDuplex3:
                    Danl = m_PORT_FD3_DANL;
                    break;
                case RFIOPath.PathFullDuplex4:
                    Danl = m_PORT_FD4_DANL;
                    break;
                case RFIOPath.PathHalfDuplex1:
                    Danl = m_PORT_HD1_DANL;
                    break;
                case RFIOPath.PathHalfDuplex2:
                    Danl = m_PORT_HD2_DANL;
                    break;
                case RFIOPath.PathLoopback:
                    if (LoopBackLimiting)
                    {
                        Danl = m_PORT_Loopback2_DANL;
                    }
                    else
                    {
                        Danl = m_PORT_Loopback1_DANL;
                    }
                    break;
                case RFIOPath.PathRx1:
                    Danl = m_PORT_RX1_DANL;
                    break;
                default:
                    throw new Exception("Not supported RFIO Path");
            }
            // The FE gain of each group's first row is the breakpoint. Power at or below group 0's
            // gain uses group 0 alone, power above group 12's gain (row 252) uses group 12 alone,
            // and power in between blends the two neighbouring groups.
            double InterpolatedValue1 = 0;
            double InterpolatedValue2 = 0;
            //ifpower <Fegain index 0
            //no power up ,fegain index 0
            //power up 0 -12 , fegain power <=%s 
            //power up 12 , fegain index 12
            if (power <= Danl[0, 1])
            {
                DanlValue = Interpolated(Danl, frequency, 0);
            }
            //fix floating point incoming power problem
            else if (power <= Danl[252, 1])
            {
                // Finds the first group i + 1 whose gain is at least the power. The result blends
                // groups i and i + 1, which assumes the group gains rise with the group index.
                for (int i = 0; i < 12; i++)
                {
                    if (power <= Danl[(i + 1) * m_Freq_NUMBER, 1])
                    {
                        InterpolatedValue1 = Interpolated(Danl, frequency, i);
                        InterpolatedValue2 = Interpolated(Danl, frequency, i + 1);
                        // Linear blend by power. For example, if group i has gain 0 dB with
                        // frequency-interpolated DANL −150 and group i + 1 has gain 2 dB with DANL
                        // −146, then power 1 dB gives a weight of 0.5 and a result of −148.
                        DanlValue = InterpolatedValue1 + (InterpolatedValue2 - InterpolatedValue1) * ((power - Danl[i * m_Freq_NUMBER, 1]) / (Danl[(i + 1) * m_Freq_NUMBER, 1] - Danl[i * m_Freq_NUMBER, 1]));
                        return DanlValue;
                    }

                }

            }
            else
            {
                // Power above the last group's gain is clamped to group 12 rather than
                // extrapolated.
                DanlValue = Interpolated(Danl, frequency, 12);
            }

            return DanlValue;
        }
        /// <summary>
        /// Interpolates DANL over the 21 frequency rows of one FE gain group, starting at row
        /// Fegainindex × 21. Frequencies outside the group's range are clamped to the end values.
        /// This expects the frequencies within a group to be ascending.
        /// </summary>
        private double Interpolated(double[,] DanlValue, double frequency, int Fegainindex)
        {
            double Danl = 0;
            int StepofRow = Fegainindex * m_Freq_NUMBER;
            //Frequency > The Frequency Range
            if (DanlValue[m_Freq_NUMBER - 1 + StepofRow, 0] < frequency)
            {
                // Frequency above the group's last point returns the DANL of row 20 of the group,
                // with no extrapolation.
                Danl = DanlValue[m_Freq_NUMBER - 1 + StepofRow, 2];
            }
            else if (DanlValue[0 + StepofRow, 0] >= frequency)
            {
                // Frequency at or below the group's first point returns that point's DANL.
                Danl = DanlValue[0 + StepofRow, 2];
            }
            else
            {
                // Finds the first point whose frequency is at least the requested one and
                // interpolates between it and the point before.
                for (int i = 1; i < m_Freq_NUMBER; i++)
                {
                    if (DanlValue[i + StepofRow, 0] >= frequency)
                    {
                        // For example, points at 100e6 (DANL −150) and 200e6 (DANL −140) with a
                        // request of 150e6 give −150 + 50e6 × 10 / 100e6 = −145.
                        Danl = (DanlValue[i - 1 + StepofRow, 2]) + (frequency - DanlValue[i - 1 + StepofRow, 0]) * (DanlValue[i + StepofRow, 2] - DanlValue[i - 1 + StepofRow, 2]) / (DanlValue[i + StepofRow, 0] - DanlValue[i - 1 + StepofRow, 0]);
                        break;
                    }

                }

            }
            return Danl;
        }
        #endregion Queries
        #region CalOptions

        [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
        public class AlignmentOptions : AlignmentOptionsBase
        {
            public AlignmentOptions()
            {

            }
            public bool SuppressGraphics { get; set; }
            public bool ExcludeFieldCalLevelAlignment { get; set; }
        }
        #endregion CalOptions

    }

}
