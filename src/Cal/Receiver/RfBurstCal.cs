/*
 * Holds the RF burst calibration as a polynomial coefficient table, leaving storage and
 * frequency/band lookups to an RFBurstStyle instance. Base-class hooks set the calibration's
 * identity fields and options, and serialization turns the object into bytes through
 * ObjectFormatter and a memory stream and back again. For export, GenerateTables rebuilds a single
 * one-column table, numbered 1, from the coefficient list. The Update methods accept imported
 * values only for table 1, append placeholder rows of 0 to that table and pass the values on to
 * the coefficient holder. Alignment is not supported.
 */
using System;
using System.IO;
using System.Reflection;
using System.Data;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;
using Agilent.MimeVia.ModuleDriver.TRxModule.Common;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    [Serializable]
    public class RfBurstCal : BaseCal
    {
        /// <summary>
        /// Coefficient holder behind every query, reset and table method here; GenerateTables reads
        /// its mLists.
        /// </summary>
        PolymialCoefficient mPolymialCoefficients;
        /// <summary>
        /// Don't allow the <see cref="RfBurstCal"/> object to be constructed by the user.
        /// </summary>
        internal RfBurstCal()
            : base()
        {
            // Created here so that queries and resets have an object to work on from construction
            // onward.
            mPolymialCoefficients = new RFBurstStyle();
        }

        protected override void InitializeProperties()
        {
            this.Name = "RFBurst";
            this.ID = (int)CalIDs.TRxModuleRFBurst;
            this.Version = 1;
            this.DataSource = CalDataSources.Default;
            // Stamped with local time when the properties are initialized; DataSize and
            // Temperature start at zero.
            this.TimeStamp = DateTime.Now;
            this.DataSize = 0;
            this.Temperature = 0;
        }


        protected override void InitializeAlignmentOptions()
        {
            this.AlignOptions = new RfBurstAlignmentOptions();
        }


        protected override void InitializeNonSerializedObjects()
        {
            // The dataset is dropped here, and the table methods below index into m_dataSet, so it
            // has to be set again before they run.
            m_dataSet = null;

        }

        protected override void InitializeOptionalFields()
        {

        }
        #region Serialization & Deserialization

        internal override byte[] Serialize()
        {
            MemoryStream ms = new MemoryStream();
            ObjectFormatter.Serialize(ms, this);
            return ms.ToArray();
        }

        internal static RfBurstCal Deserialize(byte[] data)
        {
            MemoryStream ms = new MemoryStream(data);

            // If the bytes hold some other type, the as cast gives null and the call on the next
            // line throws a NullReferenceException.
            RfBurstCal retVal = ObjectFormatter.Deserialize(ms) as RfBurstCal;
            retVal.OnDeserialized();
            return retVal;
        }

        #endregion Serialization & Deserialization



        #region Queries
        /// <summary>
        /// Query Burst DAC settings.
        /// </summary>
        /// <param name="frequency">Frequency</param>
        /// <param name="band">Band of the selection.</param>
        internal double[] QueryBurstDac(double frequency, int band)
        {
            // The answer comes straight from the coefficient holder for the given frequency and
            // band.
            return mPolymialCoefficients.Query(frequency, band);
        }
        internal double QueryBurstDac(double frequency, int band, out double[] lowCoeff, out double[] highCoeff)
        {
            // Same lookup, but also hands back the low and high coefficient arrays through the out
            // parameters alongside the single result.
            return mPolymialCoefficients.Query(frequency, band, out lowCoeff, out highCoeff);
        }
        #endregion Queries

        #region Partial Calibration

        protected override bool ResetTables()
        {
            // There is only one table, so resetting all of them means resetting table 1.
            ResetTable(1);
            return true;
        }

        protected override bool ResetTable(int tableNumber)
        {
            // Table numbers are 1-based: table 1 maps to Tables[0]. Any other number changes
            // nothing yet still reports true.
            if (tableNumber == 1)
            {
                this.m_dataSet.Tables[tableNumber - 1].Rows.Clear();
                // Dataset rows and coefficients are cleared together so the exported table does
                // not list values the holder no longer has.
                mPolymialCoefficients.ResetToDefault();
            }
            return true;
        }
        #endregion Partial Calibration

        #region Data Interface

        /// <summary>
        /// Partial clean up and regeneration as needed to make the dataset ready to export.
        /// </summary>
        protected override void GenerateTables()
        {
            base.GenerateTables();
            // Clearing after the base call leaves the coefficient table as the dataset's only
            // table.
            m_dataSet.Tables.Clear();

            //Polymial Coefficents
            DataTable polyCoeffTable = m_dataSet.Tables.Add("RFBurstCoefficient");

            // The Update methods below pick their table by this TableNumber property, not by
            // position.
            polyCoeffTable.ExtendedProperties.Add("TableNumber", 1);
            polyCoeffTable.Columns.Add("Coeffients", typeof(double));
            // One row per coefficient, so a list of 3 values gives 3 rows.
            foreach (double value in mPolymialCoefficients.mLists)
            {
                polyCoeffTable.Rows.Add(new object[] { value });
            }

        }

        
        /// <summary>
        /// Partial loading of the data from external source. Can only access the values inside.
        /// </summary>
        /// <param name="tableNumber"></param>
        /// <param name="rowNumber"></param>
        /// <param name="ColumnNumber"></param>
        /// <param name="value"></param>
        /// <returns>true if success</returns>
        protected override bool UpdateSingleValueFromTables(int tableNumber, int rowNumber, int ColumnNumber, double value)
        {
            //Warning: We only allow single to be double.
            bool retVal = false;
            foreach (DataTable table in m_dataSet.Tables)
            {
                // Only table 1, column 0 is accepted, and rowNumber is ignored. Updating with 2.5
                // appends a row holding 0, while 2.5 goes to the holder.
                if (tableNumber == (int)table.ExtendedProperties["TableNumber"] && tableNumber == 1 && ColumnNumber == 0)
                {
                    table.Rows.Add(new object[] { 0 });
                    retVal = mPolymialCoefficients.UpdateSingleValue(value);
                }
            }
            return retVal;
        }



        protected override bool UpdateSingleRowFromTables(int tableNumber, int rowNumber, object[] values)
        {
            bool retVal = false;
            foreach (DataTable table in m_dataSet.Tables)
            {
                // Any row content is accepted for table 1; the dataset gains one row of 0, and the
                // values go to the holder unchanged.
                if (tableNumber == (int)table.ExtendedProperties["TableNumber"] && tableNumber == 1)
                {
                    table.Rows.Add(new object[] { 0 });
                    retVal = mPolymialCoefficients.UpdateSingleRows(values);
                }
            }
            return retVal;
        }



        protected override bool UpdateSingleColumnFromTables(int tableNumber, int ColumnNumber, double[] values)
        {
            bool retVal = false;
            foreach (DataTable table in m_dataSet.Tables)
            {
                if (tableNumber == (int)table.ExtendedProperties["TableNumber"] && tableNumber == 1 && ColumnNumber == 0)
                {
                    // One placeholder row is added per incoming value, so 4 values append 4 rows
                    // of 0 before the holder takes the whole column.
                    for (int i = 0; i < values.Length; i++)
                    {
                        table.Rows.Add(new object[] { 0 });
                    }
                    retVal = mPolymialCoefficients.UpdateSingleColumn(values);
                }
            }
            return retVal;
        }


        #endregion Data Interface


        #region Calibration Alignment

        /// <summary>
        /// The attribute registers this method for the alignment sequence at the RF_BURST priority.
        /// </summary>
        [AlignmentMethod("RF Burst Alignment", (uint)AlignSequencePriority.RF_BURST)]
        [System.Reflection.Obfuscation(Exclude = true)]
        public void Align(AlignMgr exec, object[] resources, AlignmentOptionsBase options, AlignDoneStatusEventArgs eventArgs)
        {
            // Every call throws, so this calibration can be loaded and queried but never aligned.
            throw new NotImplementedException("Rf burst have no align method");
        }

        #endregion  Calibration Alignment

        #region CalOptions  and File
        [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
        public class RfBurstAlignmentOptions : AlignmentOptionsBase
        {
            public RfBurstAlignmentOptions()
            {

            }
        }

        #endregion CalOptions  and File
    }

    /// <summary>
    /// Hold the PolymialCoefficient Table.
    /// </summary>
    [Serializable]
    class RFBurstStyle : PolymialCoefficient
    {
        public RFBurstStyle()
            : base()
        {

        }
    }
}
