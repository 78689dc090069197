/*
 * Configures the modulator variant that reports TRxConfig.CFG_C20_12. Its constructor assigns the
 * calibration limit, alignment band list, IF-response bandwidth thresholds, software filter band
 * table and per-hardware-band RF output filter settings. The software table splits 55 MHz to 6.08
 * GHz into 26 software bands mapped onto 13 hardware bands. The RF settings table holds one row
 * per hardware band, covering the union of its software bands. After the tables are set, the
 * constructor builds the IQ-map and IF-response alignment-data creators from them, so those
 * creators work on this variant's bands.
 */
using Agilent.MimeVia.ModuleDriver.TRxModule.Common;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Modulator
{
    /// <summary>
    /// Derives from HwModulator_11 and defines only construction-time data and the configuration it
    /// reports; all other behavior comes from the base.
    /// </summary>
    internal class HwModulator_12 : HwModulator_11
    {
        /// <summary>
        /// Every assignment follows base(modulator), so each takes precedence over whatever the
        /// base constructor set for the same member. The order matters: FilterSelectionTable and
        /// GuaranteeBands4Align must be assigned before the alignment-data creators are built,
        /// because each creator receives those values as constructor arguments.
        /// </summary>
        public HwModulator_12(ModulatorSubModule modulator)
            : base(modulator)
        {
            // 6.08 GHz matches the MaxPassBand_Hz of the last software band (6,080,000,000) and
            // the end frequency set by AlignDataCreateIQMap_12. AlignDataCreateIFResponse_12 ends
            // lower, at 6.0 GHz.
            MaxFrequency4Calibration = 6.08e9;
            // Lists every software band number in the filter table, 0 through 25 (26 entries), and
            // is passed to both alignment-data creators. A software band added to the table but
            // not added here would be missing from this list that the creators receive.
            GuaranteeBands4Align = new double[]
                                       {
                                           0, 1, 2, 3, 4, 5, 6, 7, 8, 9,
                                           10, 11, 12, 13, 14, 15, 16, 17, 18, 19,
                                           20, 21, 22, 23, 24, 25
                                       };

            // Four thresholds in ascending order, each paired with an alignment bandwidth: 3 with
            // 25 MHz, 4 with 50 MHz, 5 with 100 MHz, and int.MaxValue with 200 MHz. The final
            // entry uses the largest int as its threshold, so no int value is greater than it.
            AlignBWPartition4IfResponse = new[]
                                              {
                                                  new Threshold4AlignBW(3, _AlignBW._25MHz),

                                                  new Threshold4AlignBW(4, _AlignBW._50MHz),

                                                  new Threshold4AlignBW(5, _AlignBW._100MHz),
                                                  new Threshold4AlignBW(int.MaxValue, _AlignBW._200MHz)
                                              };

            // Software band table in ascending frequency order, where each band starts 1,000 Hz
            // above the previous band's MaxPassBand_Hz: band 0 ends at 75,000,000 and band 1
            // starts at 75,001,000. The IQ-map creators' SepratationBand treats the first entry
            // whose MaxPassBand_Hz exceeds a frequency as that frequency's band, which relies on
            // this order. For 1.2 GHz that entry is software band 11 (1,100,001,000 to
            // 1,325,000,000). SoftwareBandNumber runs 0 to 25 without gaps.
            FilterSelectionTable = new[]
                                       {
                                           new FilterSelection
                                               {
                                                   // Software bands 0 to 5 (55 MHz up to 400 MHz) use
                                                   // hardware bands of the same number, and the
                                                   // alignment creators step them at 5 MHz. Higher
                                                   // hardware bands are shared: 5 also serves software
                                                   // band 6, 6 serves 7, 7 serves 8–9, 8 serves 10–13,
                                                   // 9 serves 14–16, 10 serves 17–18, 11 serves 19–21
                                                   // and 12 serves 22–25. Each hardware row in
                                                   // RfOutputFilterSettings spans the union of its
                                                   // software ranges, so a band edge moved here needs
                                                   // the same move there.
                                                   HardwareBandNumber = 0,
                                                   SoftwareBandNumber = 0,
                                                   StartFrequency_Hz = 55000000,
                                                   MaxPassBand_Hz = 75000000,
                                               },

                                           new FilterSelection
                                               {
                                                   HardwareBandNumber = 1,
                                                   SoftwareBandNumber = 1,
                                                   StartFrequency_Hz = 75001000,
                                                   MaxPassBand_Hz = 100000000,
                                               },

                                           new FilterSelection
                                               {
                                                   HardwareBandNumber = 2,
                                                   SoftwareBandNumber = 2,
                                                   StartFrequency_Hz = 100001000,
                                                   MaxPassBand_Hz = 145000000,
                                               },

                                           new FilterSelection
                                               {
                                                   HardwareBandNumber = 3,
                                                   SoftwareBandNumber = 3,
                                                   StartFrequency_Hz = 145001000,
                                                   MaxPassBand_Hz = 220000000,
                                               },

                                           new FilterSelection
                                               {
                                                   HardwareBandNumber = 4,
                                                   SoftwareBandNumber = 4,
                                                   StartFrequency_Hz = 220001000,
                                                   MaxPassBand_Hz = 340000000,
                                               },

                                           new FilterSelection
                                               {
                                                   HardwareBandNumber = 5,
                                                   SoftwareBandNumber = 5,
                                                   StartFrequency_Hz = 340001000,
                                                   MaxPassBand_Hz = 400000000,
                                               },

                                           new FilterSelection
                                               {
                                                   HardwareBandNumber = 5,
                                                   SoftwareBandNumber = 6,
                                                   StartFrequency_Hz = 400001000,
                                                   MaxPassBand_Hz = 580000000,
                                               },

                                           new FilterSelection
                                               {
                                                   HardwareBandNumber = 6,
                                                   SoftwareBandNumber = 7,
                                                   StartFrequency_Hz = 580001000,
                                                   MaxPassBand_Hz = 750000000,
                                               },

                                           new FilterSelection
                                               {
                                                   HardwareBandNumber = 7,
                                                   SoftwareBandNumber = 8,
                                                   StartFrequency_Hz = 750001000,
                                                   MaxPassBand_Hz = 920000000,
                                               },

                                           new FilterSelection
                                               {
                                                   HardwareBandNumber = 7,
                                                   SoftwareBandNumber = 9,
                                                   StartFrequency_Hz = 920001000,
                                                   MaxPassBand_Hz = 1040000000,
                                               },

                                           new FilterSelection
                                               {
                                                   HardwareBandNumber = 8,
                                                   SoftwareBandNumber = 10,
                                                   StartFrequency_Hz = 1040001000,
                                                   MaxPassBand_Hz = 1100000000,
                                               },

                                           new FilterSelection
                                               {
                                                   HardwareBandNumber = 8,
                                                   SoftwareBandNumber = 11,
                                                   StartFrequency_Hz = 1100001000,
                                                   MaxPassBand_Hz = 1325000000,
                                               },

                                           new FilterSelection
                                               {
                                                   HardwareBandNumber = 8,
                                                   SoftwareBandNumber = 12,
                                                   StartFrequency_Hz = 1325001000,
                                                   MaxPassBand_Hz = 1450000000,
                                               },

                                           new FilterSelection
                                               {
                                                   HardwareBandNumber = 8,
                                                   SoftwareBandNumber = 13,
                                                   StartFrequency_Hz = 1450001000,
                                                   MaxPassBand_Hz = 1700000000,
                                               },

                                           new FilterSelection
                                               {
                                                   HardwareBandNumber = 9,
                                                   SoftwareBandNumber = 14,
                                                   StartFrequency_Hz = 1700001000,
                                                   MaxPassBand_Hz = 2040000000,
                                               },

                                           new FilterSelection
                                               {
                                                   HardwareBandNumber = 9,
                                                   SoftwareBandNumber = 15,
                                                   StartFrequency_Hz = 2040001000,
                                                   MaxPassBand_Hz = 2300000000,
                                               },

                                           new FilterSelection
                                               {
                                                   HardwareBandNumber = 9,
                                                   SoftwareBandNumber = 16,
                                                   StartFrequency_Hz = 2300001000,
                                                   MaxPassBand_Hz = 2400000000,
                                               },

                                           new FilterSelection
                                               {
                                                   HardwareBandNumber = 10,
                                                   SoftwareBandNumber = 17,
                                                   StartFrequency_Hz = 2400001000,
                                                   MaxPassBand_Hz = 2700000000,
                                               },

                                           new FilterSelection
                                               {
                                                   HardwareBandNumber = 10,
                                                   SoftwareBandNumber = 18,
                                                   StartFrequency_Hz = 2700001000,
                                                   MaxPassBand_Hz = 3000000000,
                                               },

                                           new FilterSelection
                                               {
                                                   HardwareBandNumber = 11,
                                                   SoftwareBandNumber = 19,
                                                   StartFrequency_Hz = 3000001000,
                                                   MaxPassBand_Hz = 3200000000,
                                               },

                                           new FilterSelection
                                               {
                                                   HardwareBandNumber = 11,
                                                   SoftwareBandNumber = 20,
                                                   StartFrequency_Hz = 3200001000,
                                                   MaxPassBand_Hz = 3800000000,
                                               },

                                           new FilterSelection
                                               {
                                                   HardwareBandNumber = 11,
                                                   SoftwareBandNumber = 21,
                                                   StartFrequency_Hz = 3800001000,
                                                   MaxPassBand_Hz = 4500000000,
                                               },

                                           new FilterSelection
                                               {
                                                   HardwareBandNumber = 12,
                                                   SoftwareBandNumber = 22,
                                                   StartFrequency_Hz = 4500001000,
                                                   MaxPassBand_Hz = 4900000000,
                                               },

                                           new FilterSelection
                                               {
                                                   HardwareBandNumber = 12,
                                                   SoftwareBandNumber = 23,
                                                   StartFrequency_Hz = 4900001000,
                                                   MaxPassBand_Hz = 5400000000,
                                               },

                                           new FilterSelection
                                               {
                                                   HardwareBandNumber = 12,
                                                   SoftwareBandNumber = 24,
                                                   StartFrequency_Hz = 5400001000,
                                                   MaxPassBand_Hz = 5820000000,
                                               },

                                           new FilterSelection
                                               {
                                                   HardwareBandNumber = 12,
                                                   SoftwareBandNumber = 25,
                                                   StartFrequency_Hz = 5820001000,
                                                   MaxPassBand_Hz = 6080000000,
                                               }
                                       };

            // One row per hardware band, 0 through 12 (13 rows), in ascending order. Each row's
            // StartFrequency_Hz and MaxPassBand_Hz span exactly the software bands mapped to it in
            // FilterSelectionTable. For example, hardware band 8 runs from 1,040,001,000 (start of
            // software band 10) to 1,700,000,000 (end of software band 13), so a 1.2 GHz signal in
            // software band 11 falls in this row. Hardware bands 0 to 2 share the same
            // LOFilterSetting and OutFilterSetting values.
            RfOutputFilterSettings = new[]
                                         {
                                             new RfOutputFilterSettings
                                                 {
                                                     // ReservedDriveLevelForCoeScale is set only in the
                                                     // rows for hardware bands 0 (−6) and 1 (−3), and
                                                     // every other row leaves it at its default value.
                                                     // RfHpfSelRfChannelLowSetting differs across
                                                     // hardware bands 0 to 3 (17, 30, 27, 20) and is 36
                                                     // from hardware band 4 upward. This row and software
                                                     // band 0 both cover 55,000,000 to 75,000,000.
                                                     HardwareBandNumber = 0,
                                                     StartFrequency_Hz = 55000000,
                                                     MaxPassBand_Hz = 75000000,
                                                     LOFilterSetting = 0X2040,
                                                     OutFilterSetting = 0X802,
                                                     RfHpfSelRfChannelLowSetting = 17,
                                                     ReservedDriveLevelForCoeScale = -6
                                                 },
                                             new RfOutputFilterSettings
                                                 {
                                                     HardwareBandNumber = 1,
                                                     StartFrequency_Hz = 75001000,
                                                     MaxPassBand_Hz = 100000000,
                                                     LOFilterSetting = 0X2040,
                                                     OutFilterSetting = 0X802,
                                                     RfHpfSelRfChannelLowSetting = 30,
                                                     ReservedDriveLevelForCoeScale = -3
                                                 },
                                             new RfOutputFilterSettings
                                                 {
                                                     HardwareBandNumber = 2,
                                                     StartFrequency_Hz = 100001000,
                                                     MaxPassBand_Hz = 145000000,
                                                     LOFilterSetting = 0X2040,
                                                     OutFilterSetting = 0X802,
                                                     RfHpfSelRfChannelLowSetting = 27
                                                 },
                                             new RfOutputFilterSettings
                                                 {
                                                     HardwareBandNumber = 3,
                                                     StartFrequency_Hz = 145001000,
                                                     MaxPassBand_Hz = 220000000,
                                                     LOFilterSetting = 0X2460,
                                                     OutFilterSetting = 0X42,
                                                     RfHpfSelRfChannelLowSetting = 20
                                                 },
                                             new RfOutputFilterSettings
                                                 {
                                                     HardwareBandNumber = 4,
                                                     StartFrequency_Hz = 220001000,
                                                     MaxPassBand_Hz = 340000000,
                                                     LOFilterSetting = 0X0A,
                                                     OutFilterSetting = 0X462,
                                                     RfHpfSelRfChannelLowSetting = 36
                                                 },
                                             new RfOutputFilterSettings
                                                 {
                                                     HardwareBandNumber = 5,
                                                     StartFrequency_Hz = 340001000,
                                                     MaxPassBand_Hz = 580000000,
                                                     LOFilterSetting = 0X1203,
                                                     OutFilterSetting = 0X2184,
                                                     RfHpfSelRfChannelLowSetting = 36
                                                 },
                                             new RfOutputFilterSettings
                                                 {
                                                     HardwareBandNumber = 6,
                                                     StartFrequency_Hz = 580001000,
                                                     MaxPassBand_Hz = 750000000,
                                                     LOFilterSetting = 0X0102,
                                                     OutFilterSetting = 0X208C,
                                                     RfHpfSelRfChannelLowSetting = 36
                                                 },
                                             new RfOutputFilterSettings
                                                 {
                                                     HardwareBandNumber = 7,
                                                     StartFrequency_Hz = 750001000,
                                                     MaxPassBand_Hz = 1040000000,
                                                     LOFilterSetting = 0X008E,
                                                     OutFilterSetting = 0X2100,
                                                     RfHpfSelRfChannelLowSetting = 36
                                                 },
                                             new RfOutputFilterSettings
                                                 {
                                                     HardwareBandNumber = 8,
                                                     StartFrequency_Hz = 1040001000,
                                                     MaxPassBand_Hz = 1700000000,
                                                     LOFilterSetting = 0X2800,
                                                     OutFilterSetting = 0X0C22,
                                                     RfHpfSelRfChannelLowSetting = 36
                                                 },
                                             new RfOutputFilterSettings
                                                 {
                                                     HardwareBandNumber = 9,
                                                     StartFrequency_Hz = 1700001000,
                                                     MaxPassBand_Hz = 2400000000,
                                                     LOFilterSetting = 0X2C20,
                                                     OutFilterSetting = 0X2008,
                                                     RfHpfSelRfChannelLowSetting = 36
                                                 },
                                             new RfOutputFilterSettings
                                                 {
                                                     HardwareBandNumber = 10,
                                                     StartFrequency_Hz = 2400001000,
                                                     MaxPassBand_Hz = 3000000000,
                                                     LOFilterSetting = 0X0186,
                                                     OutFilterSetting = 0X3011,
                                                     RfHpfSelRfChannelLowSetting = 36
                                                 },
                                             new RfOutputFilterSettings
                                                 {
                                                     HardwareBandNumber = 11,
                                                     StartFrequency_Hz = 3000001000,
                                                     MaxPassBand_Hz = 4500000000,
                                                     LOFilterSetting = 0X1013,
                                                     OutFilterSetting = 0X3201,
                                                     RfHpfSelRfChannelLowSetting = 36
                                                 },
                                             new RfOutputFilterSettings
                                                 {
                                                     HardwareBandNumber = 12,
                                                     StartFrequency_Hz = 4500001000,
                                                     MaxPassBand_Hz = 6080000000,
                                                     LOFilterSetting = 0X3001,
                                                     OutFilterSetting = 0X1003,
                                                     RfHpfSelRfChannelLowSetting = 36
                                                 }
                                         };

            // Built after FilterSelectionTable and GuaranteeBands4Align are assigned, so it
            // receives this variant's 26-band table and band list. AlignDataCreateIQMap_12 aligns
            // from 55 MHz to 6.08 GHz and steps software bands 0 to 5 at 5 MHz.
            IQMapAlignDataCreator = new AlignDataCreateIQMap_12(FilterSelectionTable, GuaranteeBands4Align);
            // Shares the same table and band list as the IQ-map creator, but its alignment limits
            // (60 MHz to 6.0 GHz) are narrower than the table's 55 MHz to 6.08 GHz range.
            IFResponseAlignDataCreator = new AlignDataCreateIFResponse_12(FilterSelectionTable,
                                                                          GuaranteeBands4Align);


            IQMapCompFreqType = IQMapCompensationFrequecyType.RfFrequency;
        }

        /// <summary>
        /// has4FullDuplexPorts is not read, so this variant reports the same configuration for
        /// either argument value.
        /// </summary>
        internal override TRxConfig GetTRxConfig(bool has4FullDuplexPorts)
        {
            return TRxConfig.CFG_C20_12;
        }
    }
}
