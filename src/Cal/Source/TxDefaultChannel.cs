/*
 * Loads default transmit attenuator, amplifier and drive settings, keyed by hardware band,
 * software band and frequency, from a CSV file or embedded resource, and answers queries for any
 * frequency by linear interpolation. TxDefaulChannelBuilder picks the file and the lowest hardware
 * band to keep from the TRx configuration, then calls ReadDefaultChannelFromFile, which fills a
 * static list shared by every query. QueryChannelSetting maps a frequency to its filter band,
 * GetATTDefaultSettings narrows the list to that band pair sorted by frequency, and Find
 * interpolates between the two neighbouring rows. The file must be read before any query.
 */
namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Source
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Globalization;
    using System.Linq;
    using Agilent.MimeVia.ModuleDriver.TRxModule.Common;

    internal class TxDefaultChannelFile
    {
        internal string FileName;
        internal int UncalibrateBandNo;
        internal TxDefaultChannelFile(string name, int band)
        {
            this.FileName = name;
            this.UncalibrateBandNo = band;
        }
    }
    internal class TxDefaulChannelBuilder
    {
        public enum BoardType
        {
            BOARD_DC_P1p0,
            BOARD_DC_P1p5,
            BOARD_DC_PPilot,
            BOARD_DC_P2P2,
        }

        static internal void CreateDefaultChannelSetting(TRxConfig trxConfig)
        {
            TxDefaultChannelFile file = null;
            // The six listed configurations keep every hardware band (skip band 0); all others
            // drop rows for hardware bands below 3.
            switch (trxConfig)
            {
                case TRxConfig.CFG_P17:
                case TRxConfig.CFG_P18:
                case TRxConfig.CFG_12P1:
                case TRxConfig.CFG_08P3:
                case TRxConfig.CFG_06P5:
                case TRxConfig.CFG_C25:
                    file = new TxDefaultChannelFile("SrcAttSettings.csv", 0);
                    break;
                default:
                    file = new TxDefaultChannelFile("SrcAttSettings.csv", 3);
                    break;
            }

            if (file != null)
            {
                TxDefaultChannel.ReadDefaultChannelFromFile(file.FileName, file.UncalibrateBandNo, trxConfig);
            }
            else
            {
                throw new Exception("unrecongnized modulator borad, channel setting initilizing fail");
            }
        }
    }


    /// <summary>
    /// One row of defaults; as ReadDefaultChannelFromFile sets them, the CNP values are stored 20
    /// above the file value and IQDrive is stored negated.
    /// </summary>
    class ATTDefaultSettings
    {
        internal int HardwareBand;
        internal int SoftwareBand;
        internal double Frequency;		        //in MHz
        internal double CNP_Bypass;
        internal double CNP_Atten;
        internal double IQDrive;

        internal short Att1_Bypass;
        internal short Att2_Bypass;
        internal short Att5_Bypass;
        internal short Att6_Bypass;
        internal short Att3x_Bypass;

        internal short Att1_Atten;
        internal short Att2_Atten;
        internal short Att3x_Atten;
        internal short Att5_Atten;
        internal short Att6_Atten;

        internal bool AMP7;
        internal bool AMP9;
    }
    class TxDefaultChannel
    {
        
        /// <summary>
        /// The lowest hardware band kept by the last read; it stays 0 until a file has been read.
        /// </summary>
        static int mStartHardband = 0;

        /// <summary>
        /// Shared by all queries; it is null until the first read, and QueryChannelSetting throws
        /// in that state.
        /// </summary>
        static List<ATTDefaultSettings> mATTDefaultSettingsList;

        internal static int StartHardBand
        {
            get {
                return mStartHardband;
            }
        }

        internal static void ReadDefaultChannelFromFile(string fileName, int skipBand, TRxConfig trxConfig)
        {
            // A second read replaces the previous contents instead of appending to them.
            if (mATTDefaultSettingsList == null)
            {
                mATTDefaultSettingsList = new List<ATTDefaultSettings>();
            }
            else
            {
                mATTDefaultSettingsList.Clear();
            }

            using (Stream stream = TRxModuleUtility.ReadFromFileOrEmbeddedResource(fileName, trxConfig))
            {
                // Open a CSV document and read it
                CsvReader rd = new CsvReader(stream, 1000);
                // Numbers are parsed with the English culture, so a period is the decimal
                // separator whatever the system locale.
                CultureInfo Enus = new CultureInfo("en");

                // The first record is the header row and is not loaded as data.
                rd.Read(); string[] fieldsDesc = rd.GetPopulatedFields();
                mStartHardband = skipBand;
                while (rd.Read() != 0)
                {
                    string[] fields = rd.GetPopulatedFields();
                    // Rows are dropped by the hardware band in column 0; with skipBand 3, rows for
                    // bands 0 to 2 are skipped.
                    if (short.Parse(fields[0]) < skipBand)
                    {
                        continue;
                    }

                    ATTDefaultSettings p = new ATTDefaultSettings();
                    p.HardwareBand = int.Parse(fields[0], Enus);
                    p.SoftwareBand = int.Parse(fields[1], Enus);
                    p.Frequency = double.Parse(fields[2], Enus);
                    // Both CNP columns are shifted up by 20, so a file value of -3.5 becomes 16.5.
                    p.CNP_Bypass = double.Parse(fields[3],Enus) + 20;
                    p.CNP_Atten = double.Parse(fields[4],Enus) + 20;
                    p.Att1_Bypass = short.Parse(fields[5], Enus);
                    p.Att2_Bypass = short.Parse(fields[6], Enus);
                    p.Att5_Bypass = short.Parse(fields[7], Enus);
                    p.Att6_Bypass = short.Parse(fields[8], Enus);
                    p.Att1_Atten = short.Parse(fields[9], Enus);
                    p.Att2_Atten = short.Parse(fields[10], Enus);
                    p.Att3x_Atten = short.Parse(fields[11], Enus);
                    p.Att5_Atten = short.Parse(fields[12], Enus);
                    p.Att6_Atten = short.Parse(fields[13], Enus);
                    // IQDrive is stored with its sign flipped, so 6.0 in the file becomes -6.0.
                    p.IQDrive = double.Parse(fields[14], Enus) * -1;
                    // Att3x_Bypass is the sum of columns 15 and 16, so 3 and 2 give 5.
                    p.Att3x_Bypass = short.Parse(fields[15], Enus);
                    p.Att3x_Bypass += short.Parse(fields[16], Enus);
                    // The amplifier flags are true only for the exact text "1"; "1.0", " 1" or
                    // "TRUE" read as false.
                    p.AMP7 = fields[17].CompareTo("1") == 0 ? true : false;
                    p.AMP9 = fields[18].CompareTo("1") == 0 ? true : false;
                    mATTDefaultSettingsList.Add(p);
                }
            }
        }

        /// <summary>
        /// Expects a non-empty list sorted by ascending Frequency in MHz, while freq is given in
        /// Hz.
        /// </summary>
        static ATTDefaultSettings Find(double freq, List<ATTDefaultSettings> curBandSettingsList)
        {
            double			freqMHz = freq / 1E6;
            int				index;
            ATTDefaultSettings	curSet = new ATTDefaultSettings();
            ATTDefaultSettings	highSet;
            ATTDefaultSettings	lowSet;
            double			scale;

            // With a single row, or at or below the first point, the first row is returned; above
            // the last point, the last row is returned. These are the list's own objects, not
            // interpolated copies.
            if (curBandSettingsList.Count == 1 || freqMHz <= curBandSettingsList[0].Frequency)
            {
                curSet = curBandSettingsList[0];
            }
            else if (freqMHz >= curBandSettingsList[curBandSettingsList.Count - 1].Frequency)
            {
                curSet = (ATTDefaultSettings)curBandSettingsList[curBandSettingsList.Count - 1];
            }
            else
            {
                // Stops at the first row strictly above the target. Because the target lies
                // strictly between the end points, index is at least 1 and the two neighbours have
                // different frequencies, so the scale below never divides by zero.
                for (index = 0; index < curBandSettingsList.Count; index++)
                {
                    if (freqMHz < curBandSettingsList[index].Frequency) { break; }
                }
                lowSet = curBandSettingsList[index - 1];
                highSet = curBandSettingsList[index];

                // Example: rows at 1000 and 2000 MHz with Att1_Atten 10 and 20, queried at 1.5e9
                // Hz, give a scale of 0.5 and a value of 15; the short casts truncate, so 12.7
                // becomes 12.
                scale = (freqMHz - lowSet.Frequency) / (highSet.Frequency - lowSet.Frequency);

                //Generate a default setting by liner interpolating the defalt settings around it.
                curSet.HardwareBand = highSet.HardwareBand;
                // The band numbers and the AMP7/AMP9 flags are not interpolated; they are taken
                // from the upper neighbour.
                curSet.SoftwareBand = highSet.SoftwareBand;

                curSet.Frequency = freqMHz;
                curSet.CNP_Bypass = GetInterpolationValue(lowSet.CNP_Bypass, highSet.CNP_Bypass, scale);
                curSet.CNP_Atten = GetInterpolationValue(lowSet.CNP_Atten, highSet.CNP_Atten, scale);
                curSet.Att1_Bypass = (short)GetInterpolationValue(lowSet.Att1_Bypass, highSet.Att1_Bypass, scale);
                curSet.Att2_Bypass = (short)GetInterpolationValue(lowSet.Att2_Bypass, highSet.Att2_Bypass, scale);
                curSet.Att5_Bypass = (short)GetInterpolationValue(lowSet.Att5_Bypass, highSet.Att5_Bypass, scale);
                curSet.Att6_Bypass = (short)GetInterpolationValue(lowSet.Att6_Bypass, highSet.Att6_Bypass, scale);
                curSet.Att1_Atten = (short)GetInterpolationValue(lowSet.Att1_Atten, highSet.Att1_Atten, scale);
                curSet.Att2_Atten = (short)GetInterpolationValue(lowSet.Att2_Atten, highSet.Att2_Atten, scale);
                curSet.Att3x_Atten = (short)GetInterpolationValue(lowSet.Att3x_Atten, highSet.Att3x_Atten, scale);
                curSet.Att5_Atten = (short)GetInterpolationValue(lowSet.Att5_Atten, highSet.Att5_Atten, scale);
                curSet.Att6_Atten = (short)GetInterpolationValue(lowSet.Att6_Atten, highSet.Att6_Atten, scale);
                curSet.IQDrive = GetInterpolationValue(lowSet.IQDrive, highSet.IQDrive, scale);
                curSet.Att3x_Bypass = (short)GetInterpolationValue(lowSet.Att3x_Bypass, highSet.Att3x_Bypass, scale);
                curSet.AMP7 = highSet.AMP7;
                curSet.AMP9 = highSet.AMP9;
            }

            return curSet;
        }
        private static double GetInterpolationValue(double start, double stop, double scale)
        {
            return start + (stop - start) * scale;
        }
        internal static ATTDefaultSettings GetATTDefaultSettings(int hardwareband, int softwareband, double freq)
        {
            // Filters to the exact band pair and sorts by frequency, which Find relies on; returns
            // null when the pair has no rows.
            var settingList = (from em in mATTDefaultSettingsList
                               where em.SoftwareBand == softwareband && em.HardwareBand == hardwareband
                               orderby em.Frequency
                               select em).ToList();
            if (settingList.Count > 0)
            {
                return Find(freq, settingList);
            }
            return null;
        }

        internal static ATTDefaultSettings QueryChannelSetting(double frequency, bool useC25MixerChannel = false)
        {
            // Picks the first filter entry, in table order, whose pass band reaches the frequency
            // and whose C25 mixer status matches the flag. First throws InvalidOperationException
            // when no entry qualifies, and this happens before the loaded-list check.
            FilterSelection sel = (from em in HardwareConstants.FilterSelectionTable
                                   where em.MaxPassBand_Hz >= frequency && useC25MixerChannel == HardwareConstants.IsC25MixerChannel(em.HardwareBandNumber)
                                   select em).First<FilterSelection>();

            ATTDefaultSettings resultSet;

            if (mATTDefaultSettingsList != null)
            {
                resultSet = GetATTDefaultSettings(sel.HardwareBandNumber, sel.SoftwareBandNumber, frequency);
            }
            else
            {
                throw new NullReferenceException("the setting need be read from file first");
            }
            
            return resultSet;
        }

        internal static List<double> GetATTDefaultFrequencyList()
        {
            // Frequencies are listed in file order across all bands, after skipped rows, so
            // positions line up with GetATTDefaultSettings(int).
            return (from element in mATTDefaultSettingsList
                    select element.Frequency).ToList();
        }
        internal static ATTDefaultSettings GetATTDefaultSettings(int index)
        {
            // Indexes the loaded list in file order; an index outside the list throws
            // ArgumentOutOfRangeException.
            return mATTDefaultSettingsList[index];
        }

    }
}
