using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;
using Agilent.MimeVia.ModuleDriver.TRxModule.Modules.Cal.Receiver;
using Agilent.MimeVia.ModuleDriver.TRxModule.Receiver;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    /// <summary>
    /// Saves RF response alignment data as CSV files (through <see cref="DataSaveUtil"/>), one row per gain state:
    /// the state, then band, frequency (Hz) and amplitude (dB) of each point - the layout the RF response
    /// tables are read in.
    /// </summary>
    public static class ListFeGainSaveUtil
    {
        #region Public methods

        /// <summary>
        /// Saves the points of each FE gain state of the list.
        /// </summary>
        /// <param name="receiver">The receiver the data belongs to (its serial number is put in the file name), or null.</param>
        /// <param name="name">The name of the data.</param>
        /// <param name="feGainList">The gain states to save.</param>
        /// <param name="calName">The name of the calibration.</param>
        /// <param name="subName">The part of the calibration (port, kind of data).</param>
        /// <returns>True if the file was written.</returns>
        public static bool WriteFeGainStateDataToCSV(ReceiverModule receiver, string name, List<FEGain> feGainList, string calName, string subName)
        {
            StringBuilder sb = new StringBuilder();
            // The leading '#' marks the column legend line; every later line is one gain state.
            sb.AppendLine("# FEGainState, {Band, Frequency, Amplitude}");
            if (feGainList != null)
            {
                foreach (FEGain fegain in feGainList)
                {
                    // Invariant culture keeps '.' as the decimal separator, so numbers never add
                    // stray commas to the CSV.
                    sb.Append(fegain.FEGainState.ToString(CultureInfo.InvariantCulture));
                    // A state with null or no points still gets a row that holds only the state.
                    if (fegain.PointList != null)
                    {
                        foreach (Point p in fegain.PointList)
                        {
                            AppendPoint(sb, p.band, p.frequency, p.amp);
                        }
                    }
                    sb.AppendLine();
                }
            }
            return DataSaveUtil.Save(FileHeader(receiver, name, calName, subName), sb.ToString(), true);
        }

        /// <summary>
        /// Saves the raw alignment data of each gain state.
        /// </summary>
        /// <param name="receiver">The receiver the data belongs to (its serial number is put in the file name), or null.</param>
        /// <param name="name">The name of the data.</param>
        /// <param name="calData">The points of each gain state, by state name.</param>
        /// <param name="calName">The name of the calibration.</param>
        /// <param name="subName">The part of the calibration (kind of data).</param>
        /// <returns>True if the file was written.</returns>
        public static bool WriteAllCalDataToCSV(ReceiverModule receiver, string name, Dictionary<string, List<RXAlignCalPoint>> calData, string calName, string subName)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("# FEGainState, {Band, Frequency, Amplitude}");
            if (calData != null)
            {
                // Rows follow the dictionary's enumeration order, not a sorted order of the state
                // names.
                foreach (KeyValuePair<string, List<RXAlignCalPoint>> state in calData)
                {
                    sb.Append(state.Key);
                    if (state.Value != null)
                    {
                        foreach (RXAlignCalPoint p in state.Value)
                        {
                            AppendPoint(sb, p.HWBand, p.Freq_Hz, p.CalValue);
                        }
                    }
                    sb.AppendLine();
                }
            }
            return DataSaveUtil.Save(FileHeader(receiver, name, calName, subName), sb.ToString(), true);
        }

        #endregion

        #region Private methods

        private static void AppendPoint(StringBuilder sb, int band, double frequency, double amp)
        {
            // The leading comma joins each point to the state or previous point on the row. For
            // example, band 3, 2.4e9 Hz and -1.5 dB append ",3,2400000000,-1.5".
            sb.AppendFormat(CultureInfo.InvariantCulture, ",{0},{1},{2}", band, frequency, amp);
        }

        private static string FileHeader(ReceiverModule receiver, string name, string calName, string subName)
        {
            // For example, calName "RxCal", subName "Port1" and name "Amp" give "RxCal_Port1_Amp".
            // With a receiver, "Module_" plus the serial number plus "_" is prefixed.
            string header = string.Format("{0}_{1}_{2}", calName, subName, name);
            return (receiver == null) ? header : string.Format("Module_{0}_{1}", receiver.SerialNumber, header);
        }

        #endregion
    }
}
