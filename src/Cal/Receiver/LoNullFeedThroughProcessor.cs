/*
 * Turns a jagged array of number series into CSV text for saving: each non-null inner array
 * becomes a column and each index becomes a row, formatted with the invariant culture so the
 * decimal point is always a dot.
 */
using System.Globalization;
using System.Text;
using Agilent.Etms.Utilities;
using Agilent.Etms.Constants;
using Agilent.CalTest.PersistenceManager;
using Agilent.Etms.MeasurementDrivers.Interfaces.ch01;
using Agilent.Etms.MeasurementDrivers.MBO.Interfaces.ch01;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.Etms.MeasurementDrivers.Interfaces.configuration;
using Agilent.Etms.MeasurementDrivers.Interfaces.capabilities;

using Agilent.ModularInstruments;
using Agilent.ModularInstruments.Core.DspLib;

using Agilent.MimeVia.ModuleDriver.TRxModule.Common;
using Agilent.MimeVia.ModuleDriver.TRxModule.Receiver;

using Agilent.ModularInstruments.Core.Registers;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver;



namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    class LoNullFeedThroughProcessor : IDataToBeSave
    {
        #region IDataToBeSave Members
        /// <summary>
        /// Copy taken by the Data setter. Array.Clone is shallow, so the inner arrays are still
        /// shared with the caller.
        /// </summary>
        private double[][] mData;
        /// <summary>
        /// path file.
        /// </summary>
        public string FilePath
        {
            get;
            set;
        }

        /// <summary>
        /// align SaData to be set.
        /// </summary>
        public double[][] Data
        {
            set
            {
                // Assigning null is ignored and keeps the previously stored data.
                if (value != null)
                {
                    mData = (double[][])value.Clone();
                }
            }
        }
        /// <summary>
        /// formatting the data into required csv content.
        /// </summary>
        /// <returns>string with required content.</returns>
        public string FormatToString()
        {
            return SaveFeedThrough2File(mData);

        }

        string SaveFeedThrough2File(double[][] data)
        {
            // Null data yields an empty string instead of CSV content.
            if (data == null)
                return string.Empty;
            int num = 0;
            foreach (double[] a in data)
            {
                if (a != null)
                    num++;
            }
            StringBuilder str = new StringBuilder(num);
            double[][] data2 = new double[num][];
            int tmp = 0;
            foreach (double[] ss in data)
            {
                if (ss != null)
                    data2[tmp++] = (double[])ss.Clone();
            }
            // The row count comes from the first non-null series, so every other series needs at
            // least that many points. Example: {[1,2], null, [3,4]} skips the null entry and gives
            // the lines "1,3," and "2,4,", each ending with a comma.
            int rowNumber = data2[0].Length;
            for (int i = 0; i < rowNumber; i++)
            {
                string temp = string.Empty;
                for (int j = 0; j < data2.GetLength(0); j++)
                {
                    temp = temp + data2[j][i].ToString(CultureInfo.InvariantCulture) + ",";
                }
                str.AppendLine(temp);
            }
            return str.ToString();
        }
        #endregion
    }
}
