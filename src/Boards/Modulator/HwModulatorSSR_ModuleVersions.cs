/*
 * Supplies the band tables and frequency rules for one modulator board version, layered on the _12
 * classes it derives from. The constructor fills two tables. FilterSelectionTable maps frequency
 * ranges to software and hardware band numbers, and RfOutputFilterSettings holds register values
 * for each hardware band. Both tables end with extra bands that serve the mixer channel.
 * IsUsingC25MixerChannel chooses the mixer path, and the band lookups then search only that path's
 * part of a table. The two alignment-data classes at the end change the frequency step for the
 * lowest bands and the sweep limits, and the IQ-map class also filters band separation points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.MimeVia.ModuleDriver.TRxModule.Common;

using Agilent.ModularInstruments.Core.Register;
using Agilent.ModularInstruments.Core.Utility;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Modulator
{
    /// <summary>
    /// Every mixer-channel decision hinges on the first hardware band flagged IsMixerChannel, which
    /// the constructor resolves after both tables are filled.
    /// </summary>
    internal class HwModulator_21 : HwModulator_12
    {
        #region declaration for private constants
        /// <summary>
        /// Mixer-channel frequencies are mirrored around this value in both directions: for example
        /// 6.8e9 - 5.0e9 = 1.8e9, and 6.8e9 - 1.8e9 = 5.0e9.
        /// </summary>
        private const double MIXERCHANNEL_OFFSET = 6.8e9;
        private const double MIXERCHANNEL_STARTHWBAND = 14;
        private const double MIXERCHANNEL_STARTSWBAND = 26d;
        #endregion

        #region declaration for private fields
        /// <summary>
        /// Both start fields are replaced in the constructor by lookups in the tables, so the
        /// initial values never reach a band decision.
        /// </summary>
        private int mMixerChannelSoftwareBandStart = 99;
        private int mMixerChannelHardwareBandStart = 99;
        #endregion

        /// <summary>
        /// Power range for the mixer channel; its Minimum is also published through
        /// MinPowerSettingForC25MixerChannel.
        /// </summary>
        PropertyLimits<double> MIXERCHANNEL_POWERRANGE = new PropertyLimits<double>(-50d, 10d);
        /// <summary>
        /// A frequency must be inside this range, and the power inside the power range, before the
        /// mixer channel is used in the mode with no locked band.
        /// </summary>
        PropertyLimits<double> MIXERCHANNEL_FREQUENCYRANGE = new PropertyLimits<double>(4.9e9, 6.1e9);

        #region constructor
        public HwModulator_21(ModulatorSubModule modulator) : base(modulator)
        {
            // Band lookups return the first row whose MaxPassBand_Hz is at or above the frequency,
            // so rows must stay ascending within each group. Software bands 26 to 31 cover 4.9e9
            // to 6.08e9 again, overlapping bands 23 to 25, but they belong to hardware bands 14 to
            // 16, the mixer-channel path.
            this.FilterSelectionTable = new FilterSelection[] 
            {
                new FilterSelection() {HardwareBandNumber = 0, SoftwareBandNumber = 0, StartFrequency_Hz = 5.5e7, MaxPassBand_Hz = 7.5e7 },
                new FilterSelection() {HardwareBandNumber = 1, SoftwareBandNumber = 1, StartFrequency_Hz = 7.50010e7, MaxPassBand_Hz = 1.0e8 },
                new FilterSelection() {HardwareBandNumber = 2, SoftwareBandNumber = 2, StartFrequency_Hz = 1.00001e8, MaxPassBand_Hz = 1.45e8 },
                new FilterSelection() {HardwareBandNumber = 3, SoftwareBandNumber = 3, StartFrequency_Hz = 1.45001e8, MaxPassBand_Hz = 2.2e8 },
                new FilterSelection() {HardwareBandNumber = 4, SoftwareBandNumber = 4, StartFrequency_Hz = 2.20001e8, MaxPassBand_Hz = 3.4e8 },
                new FilterSelection() {HardwareBandNumber = 5, SoftwareBandNumber = 5, StartFrequency_Hz = 3.40001e8, MaxPassBand_Hz = 4.0e8 },
                new FilterSelection() {HardwareBandNumber = 5, SoftwareBandNumber = 6, StartFrequency_Hz = 4.00001e8, MaxPassBand_Hz = 5.8e8 },
                new FilterSelection() {HardwareBandNumber = 6, SoftwareBandNumber = 7, StartFrequency_Hz = 5.80001e8, MaxPassBand_Hz = 7.5e8 },
                new FilterSelection() {HardwareBandNumber = 7, SoftwareBandNumber = 8, StartFrequency_Hz = 7.50001e8, MaxPassBand_Hz = 9.2e8 },
                new FilterSelection() {HardwareBandNumber = 7, SoftwareBandNumber = 9, StartFrequency_Hz = 9.20001e8, MaxPassBand_Hz = 1.04e9 },
                new FilterSelection() {HardwareBandNumber = 8, SoftwareBandNumber = 10, StartFrequency_Hz = 1.040001e9, MaxPassBand_Hz = 1.1e9 },
                new FilterSelection() {HardwareBandNumber = 8, SoftwareBandNumber = 11, StartFrequency_Hz = 1.100001e9, MaxPassBand_Hz = 1.325e9 },
                new FilterSelection() {HardwareBandNumber = 8, SoftwareBandNumber = 12, StartFrequency_Hz = 1.325001e9, MaxPassBand_Hz = 1.45e9 },
                new FilterSelection() {HardwareBandNumber = 8, SoftwareBandNumber = 13, StartFrequency_Hz = 1.450001e9, MaxPassBand_Hz = 1.7e9 },
                new FilterSelection() {HardwareBandNumber = 9, SoftwareBandNumber = 14, StartFrequency_Hz = 1.700001e9, MaxPassBand_Hz = 2.04e9 },
                new FilterSelection() {HardwareBandNumber = 9, SoftwareBandNumber = 15, StartFrequency_Hz = 2.040001e9, MaxPassBand_Hz = 2.3e9 },
                new FilterSelection() {HardwareBandNumber = 9, SoftwareBandNumber = 16, StartFrequency_Hz = 2.300001e9, MaxPassBand_Hz = 2.4e9 },
                new FilterSelection() {HardwareBandNumber = 10, SoftwareBandNumber = 17, StartFrequency_Hz = 2.400001e9, MaxPassBand_Hz = 2.7e9 },
                new FilterSelection() {HardwareBandNumber = 10, SoftwareBandNumber = 18, StartFrequency_Hz = 2.700001e9, MaxPassBand_Hz = 3.0e9 },
                new FilterSelection() {HardwareBandNumber = 11, SoftwareBandNumber = 19, StartFrequency_Hz = 3.000001e9, MaxPassBand_Hz = 3.2e9 },
                new FilterSelection() {HardwareBandNumber = 11, SoftwareBandNumber = 20, StartFrequency_Hz = 3.200001e9, MaxPassBand_Hz = 3.8e9 },
                new FilterSelection() {HardwareBandNumber = 11, SoftwareBandNumber = 21, StartFrequency_Hz = 3.800001e9, MaxPassBand_Hz = 4.5e9 },
                new FilterSelection() {HardwareBandNumber = 12, SoftwareBandNumber = 22, StartFrequency_Hz = 4.500001e9, MaxPassBand_Hz = 4.9e9 },
                new FilterSelection() {HardwareBandNumber = 13, SoftwareBandNumber = 23, StartFrequency_Hz = 4.900001e9, MaxPassBand_Hz = 5.4e9 },
                new FilterSelection() {HardwareBandNumber = 13, SoftwareBandNumber = 24, StartFrequency_Hz = 5.400001e9, MaxPassBand_Hz = 5.82e9 },
                new FilterSelection() {HardwareBandNumber = 13, SoftwareBandNumber = 25, StartFrequency_Hz = 5.820001e9, MaxPassBand_Hz = 6.08e9 },

                new FilterSelection() {HardwareBandNumber = 14, SoftwareBandNumber = 26, StartFrequency_Hz = 4.900001e9, MaxPassBand_Hz = 5.099999e9 },
                new FilterSelection() {HardwareBandNumber = 15, SoftwareBandNumber = 27, StartFrequency_Hz = 5.100000e9, MaxPassBand_Hz = 5.410000e9 },
                new FilterSelection() {HardwareBandNumber = 15, SoftwareBandNumber = 28, StartFrequency_Hz = 5.410001e9, MaxPassBand_Hz = 5.590000e9 },
                new FilterSelection() {HardwareBandNumber = 15, SoftwareBandNumber = 29, StartFrequency_Hz = 5.590001e9, MaxPassBand_Hz = 5.68e9 },
                new FilterSelection() {HardwareBandNumber = 15, SoftwareBandNumber = 30, StartFrequency_Hz = 5.680001e9, MaxPassBand_Hz = 5.759999e9 },
                new FilterSelection() {HardwareBandNumber = 16, SoftwareBandNumber = 31, StartFrequency_Hz = 5.760000e9, MaxPassBand_Hz = 6.08e9 }
            };


            // One row per hardware band, and it is matched the same way: first row at or above the
            // frequency within the mixer or non-mixer group. The rows flagged IsMixerChannel reuse
            // register values from lower bands; for example band 15 has the same values as band 8.
            this.RfOutputFilterSettings = new RfOutputFilterSettings[] 
            {
                new RfOutputFilterSettings() {HardwareBandNumber = 0, StartFrequency_Hz = 5.5e7, MaxPassBand_Hz = 7.5e7, LOFilterSetting = 0x2040, OutFilterSetting = 0x0802, RfHpfSelRfChannelLowSetting = 0x0011, ReservedDriveLevelForCoeScale = -6},
                new RfOutputFilterSettings() {HardwareBandNumber = 1, StartFrequency_Hz = 7.50010e7, MaxPassBand_Hz = 1.0e8, LOFilterSetting = 0x2040, OutFilterSetting = 0x0802, RfHpfSelRfChannelLowSetting = 0x001e, ReservedDriveLevelForCoeScale = -3},
                new RfOutputFilterSettings() {HardwareBandNumber = 2, StartFrequency_Hz = 1.00001e8, MaxPassBand_Hz = 1.45e8, LOFilterSetting = 0x2040, OutFilterSetting = 0x0802, RfHpfSelRfChannelLowSetting = 0x001b},
                new RfOutputFilterSettings() {HardwareBandNumber = 3, StartFrequency_Hz = 1.45001e8, MaxPassBand_Hz = 2.2e8, LOFilterSetting = 0x2460, OutFilterSetting = 0x0042, RfHpfSelRfChannelLowSetting = 0x0014},
                new RfOutputFilterSettings() {HardwareBandNumber = 4, StartFrequency_Hz = 2.20001e8, MaxPassBand_Hz = 3.4e8, LOFilterSetting = 0x000A, OutFilterSetting = 0x0462, RfHpfSelRfChannelLowSetting = 0x0024},
                new RfOutputFilterSettings() {HardwareBandNumber = 5, StartFrequency_Hz = 3.40001e8, MaxPassBand_Hz = 5.8e8, LOFilterSetting = 0x1203, OutFilterSetting = 0x2184, RfHpfSelRfChannelLowSetting = 0x0024},
                new RfOutputFilterSettings() {HardwareBandNumber = 6, StartFrequency_Hz = 5.80001e8, MaxPassBand_Hz = 7.5e8, LOFilterSetting = 0x0102, OutFilterSetting = 0x208C, RfHpfSelRfChannelLowSetting = 0x0024},
                new RfOutputFilterSettings() {HardwareBandNumber = 7, StartFrequency_Hz = 7.50001e8, MaxPassBand_Hz = 1.04e9, LOFilterSetting = 0x008E, OutFilterSetting = 0x2100, RfHpfSelRfChannelLowSetting = 0x0024},
                new RfOutputFilterSettings() {HardwareBandNumber = 8, StartFrequency_Hz = 1.040001e9, MaxPassBand_Hz = 1.7e9, LOFilterSetting = 0x2800, OutFilterSetting = 0x0C22, RfHpfSelRfChannelLowSetting = 0x0024},
                new RfOutputFilterSettings() {HardwareBandNumber = 9, StartFrequency_Hz = 1.700001e9, MaxPassBand_Hz = 2.4e9, LOFilterSetting = 0x2C20, OutFilterSetting = 0x2008, RfHpfSelRfChannelLowSetting = 0x0024},
                new RfOutputFilterSettings() {HardwareBandNumber = 10, StartFrequency_Hz = 2.400001e9, MaxPassBand_Hz = 3.0e9, LOFilterSetting = 0x0186, OutFilterSetting = 0x3011, RfHpfSelRfChannelLowSetting = 0x0024},
                new RfOutputFilterSettings() {HardwareBandNumber = 11, StartFrequency_Hz = 3.000001e9, MaxPassBand_Hz = 4.5e9, LOFilterSetting = 0x1013, OutFilterSetting = 0x3201, RfHpfSelRfChannelLowSetting = 0x0024},
                new RfOutputFilterSettings() {HardwareBandNumber = 12, StartFrequency_Hz = 4.500001e9, MaxPassBand_Hz = 4.9e9, LOFilterSetting = 0x3001, OutFilterSetting = 0x1003, RfHpfSelRfChannelLowSetting = 0x0024, },

                new RfOutputFilterSettings() {HardwareBandNumber = 13, StartFrequency_Hz = 4.900001e9, MaxPassBand_Hz = 6.08e9, LOFilterSetting = 0x3001, OutFilterSetting = 0x1003, RfHpfSelRfChannelLowSetting = 0x0024},
                new RfOutputFilterSettings() {HardwareBandNumber = 14, StartFrequency_Hz = 4.900001e9, MaxPassBand_Hz = 5.099999e9, LOFilterSetting = 0x2C20, OutFilterSetting = 0x2008, RfHpfSelRfChannelLowSetting = 0x0024, IsMixerChannel = true},
                new RfOutputFilterSettings() {HardwareBandNumber = 15, StartFrequency_Hz = 5.100000e9, MaxPassBand_Hz = 5.759999e9, LOFilterSetting = 0x2800, OutFilterSetting = 0x0C22, RfHpfSelRfChannelLowSetting = 0x0024, IsMixerChannel = true},
                new RfOutputFilterSettings() {HardwareBandNumber = 16, StartFrequency_Hz = 5.760000e9, MaxPassBand_Hz = 6.08e9, LOFilterSetting = 0x008E, OutFilterSetting = 0x2100, RfHpfSelRfChannelLowSetting = 0x0024, IsMixerChannel = true},
            };

            // With these tables the first IsMixerChannel row is hardware band 14, and the first
            // FilterSelection row with hardware band 14 is software band 26. First throws
            // InvalidOperationException if either lookup finds no row, so both tables must be
            // assigned before these two lines.
            mMixerChannelHardwareBandStart = RfOutputFilterSettings.First(filter => filter.IsMixerChannel).HardwareBandNumber;
            mMixerChannelSoftwareBandStart = FilterSelectionTable.First(filter => filter.HardwareBandNumber == this.mMixerChannelHardwareBandStart).SoftwareBandNumber;

            //Iq map align
            IQMapAlignDataCreator = new AlignDataCreateIQMap_21(FilterSelectionTable, GuaranteeBands4Align);
            //IFResponse align
            IFResponseAlignDataCreator = new AlignDataCreateIFResponse_21(FilterSelectionTable, GuaranteeBands4Align);
            //IQ Map compesnsation Frequecy
            IQMapCompFreqType = IQMapCompensationFrequecyType.RfFrequency;
            // Publishes the lower power limit of the mixer channel, -50, through a member of the
            // base class.
            this.MinPowerSettingForC25MixerChannel = MIXERCHANNEL_POWERRANGE.Minimum;
        }
        #endregion

        #region methods
        /// <summary>
        /// This board version reports the C25 configuration.
        /// </summary>
        internal override TRxConfig GetTRxConfig(bool has4FullDuplexPorts)
        {
            return TRxConfig.CFG_C25;
        }

        /// <summary>
        /// Returns the frequency to program. On the mixer path it is the mirrored value; otherwise
        /// it is the RF setting unchanged. Example with no locked band: 5.0e9 Hz at 0 dBm is inside
        /// both ranges, so the result is 6.8e9 - 5.0e9 = 1.8e9 and isUsingC25MixerChannel is true.
        /// </summary>
        internal override double GetLOFrequency(double rfFreqSetting, double powerLevelSetting, int lockedSoftwareBand, out bool isUsingC25MixerChannel)
        {
            double freq = rfFreqSetting;

            isUsingC25MixerChannel = false;
            // A locked software band of -1 means no band is locked. Any other value decides by
            // band number alone, and frequency and power are ignored.
            if (lockedSoftwareBand != -1) //means XSA Main is runing
            {
                isUsingC25MixerChannel = IsUsingC25MixerChannel(lockedSoftwareBand);
            }
            else //disagg mode
            {
                isUsingC25MixerChannel = IsUsingC25MixerChannel(rfFreqSetting, powerLevelSetting);
            }

            if (isUsingC25MixerChannel)
            {
                freq = MIXERCHANNEL_OFFSET - rfFreqSetting;
            }

            return freq;
        }

        /// <summary>
        /// Decides from frequency and power. DisableC25MixerChannel overrides both, and if it is
        /// set the result is false even for in-range values.
        /// </summary>
        internal override bool IsUsingC25MixerChannel(double freq, double power)
        {
            if (DisableC25MixerChannel == false && MIXERCHANNEL_FREQUENCYRANGE.IsValid(freq) && MIXERCHANNEL_POWERRANGE.IsValid(power))
            {
                return true;
            }
            else
            {
                    return false;
            }
        }
        /// <summary>
        /// Decides from a locked band: software band 26 and above (with the tables above) means the
        /// mixer path unless it is disabled.
        /// </summary>
        internal override bool IsUsingC25MixerChannel(int softwareband)
        {
            if (DisableC25MixerChannel == false && softwareband >= this.mMixerChannelSoftwareBandStart)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// The mixer decision is made first, then only rows of the matching group are searched.
        /// Example at 5.2e9 Hz: on the mixer path band 14 (max 5.099999e9) is passed over and band
        /// 15 (max 5.759999e9) is returned. Off that path band 13 (max 6.08e9) is the first match.
        /// Only the upper edge is checked, so frequencies below 5.5e7 return band 0, and
        /// frequencies above the last row of the group throw.
        /// </summary>
        internal override RfOutputFilterSettings GetHardwareBandSetting(double freq, double power)
        {
            bool isUsingC25MixerChannel = IsUsingC25MixerChannel(freq, power);
            foreach (RfOutputFilterSettings filterSetting in this.RfOutputFilterSettings)
            {
                if (isUsingC25MixerChannel == filterSetting.IsMixerChannel &&
                            freq <= filterSetting.MaxPassBand_Hz)
                {
                    return filterSetting;
                }
            }
            throw new Exception(string.Format("Coud not find the band for the input frequency {0}", freq));
        }

        /// <summary>
        /// Splits the table by hardware band number against the mixer start, 14, instead of a flag.
        /// Example at 5.5e9 Hz: on the mixer path software band 28 (max 5.59e9) is returned.
        /// Otherwise band 24 (max 5.82e9) is returned. If no row matches, the method throws, as the
        /// hardware-band lookup does.
        /// </summary>
        internal override FilterSelection GetBandInformation(double freq, double power)
        {
            bool isUsingC25MixerChannel = IsUsingC25MixerChannel(freq, power);
            foreach (FilterSelection bandInformation in FilterSelectionTable)
            {
                if (isUsingC25MixerChannel == (bandInformation.HardwareBandNumber >= this.mMixerChannelHardwareBandStart) &&
                    freq <= bandInformation.MaxPassBand_Hz)
                {
                    return bandInformation;
                }
            }
            throw new Exception(string.Format("Coud not find the band for the input frequency {0}", freq));
        }

        /// <summary>
        /// Reverses the mirroring done in GetLOFrequency. The mirroring is its own inverse, so a
        /// programmed 1.8e9 on the mixer path gives 5.0e9 back.
        /// </summary>
        internal override double GetActualFreqeuncy(double VCONormalizedFrequency, bool isUsingMixerChannel)
        {
            if (isUsingMixerChannel)//already calculated on general module driver
            {
                return MIXERCHANNEL_OFFSET - VCONormalizedFrequency;
            }

            return VCONormalizedFrequency;
        }
        #endregion

        #region RFIO only     
        /// <summary>
        /// Sends a fixed list of pulse values to the RfHmc704 register through the send-mask field,
        /// waits, then reads the board version from the status register.
        /// </summary>
        internal override void RFIOHWDependentInit()
        {
            // List of pulses to send to the HMC704
            List<int> hmcPulses = new List<int>();
            // Pulses calculated from "LP_PLL_C25_new_06.xls"
            hmcPulses.Add(33554436);
            // The pulse values are sent in list order, so entries must not be reordered.
            hmcPulses.Add(67108868);
            hmcPulses.Add(167772170);
            hmcPulses.Add(205526676);
            hmcPulses.Add(234881690);
            hmcPulses.Add(268664318);
            hmcPulses.Add(326270974);
            hmcPulses.Add(335561738);
            hmcPulses.Add(370082018);
            hmcPulses.Add(402653184);
            hmcPulses.Add(503316738);
            hmcPulses.Add(100663432);
            hmcPulses.Add(134217728);

            mModulator.SendData(mModulator.Reg.RfSendMask.Field(RfSendMaskBF.SendHmc704OnTrig), hmcPulses, mModulator.Reg.RfHmc704);
            // Delay to wait until HMC704 is done locking
            HiPerfTimer.BusyWait(1E-3);
            // The status register is read first so that the board version is taken from the value
            // just read.
            mModulator.Reg.RfStatus.Read();
            mModulator.RFIOBoardVersion = mModulator.Reg.RfStatus.Field(RfEventBF.RfioBoardVersion).Value;
        }

        #endregion
    }

    /// <summary>
    /// Matches the IQ-map class below except in sweep limits. It only changes the sweep limits and
    /// the frequency step for the lowest software bands.
    /// </summary>
    internal class AlignDataCreateIFResponse_21 : AlignDataCreateIFResponse_12
    {
        const double LOW_FREQUENCY_RESOLUTION = 5e6;
        /// <summary>
        /// Software band numbers with the fine step. The int band number converts to double for the
        /// Contains check.
        /// </summary>
        double[] LOW_FREQUNCY_BANDS = new double[] { 0, 1, 2, 3, 4, 5 };

        #region constructor
        internal AlignDataCreateIFResponse_21(FilterSelection[] table, double[] guaranteeBands4Align)
            : base(table, guaranteeBands4Align)
        {
        }
        #endregion

        #region methods
        /// <summary>
        /// Sets the alignment sweep to run from 60e6 to 6e9 Hz for this board version.
        /// </summary>
        protected override void InitConstGurranteeBands()
        {
            ALIGN_BEGIN_FREQUENCY = 60e6;
            ALIGN_END_FREQUENCY = 6e9;
        }

        /// <summary>
        /// Software bands 0 to 5 get a fixed 5e6 Hz step. For example band 3 (1.45001e8 to 2.2e8)
        /// is stepped every 5 MHz. All other bands use the step the base class computes.
        /// </summary>
        protected override double FrequencyStep(IOrderedEnumerable<FilterSelection> bands4Alignment, FilterSelection currentFilterSelection, int indexFilter)
        {
            double frequencyResolution;
            if (LOW_FREQUNCY_BANDS.Contains(currentFilterSelection.SoftwareBandNumber))
            {
                frequencyResolution = LOW_FREQUENCY_RESOLUTION;
            }
            else
            {
                frequencyResolution = base.FrequencyStep(bands4Alignment, currentFilterSelection, indexFilter);
            }
            return frequencyResolution;
        }
        #endregion
    }

    /// <summary>
    /// Alignment data for the IQ map of this board version, with a wider sweep than the IF-response
    /// class and its own filtering of band separation points.
    /// </summary>
    internal class AlignDataCreateIQMap_21 : AlignDataCreateIQMap_12
    {
        #region fields
        const double LOW_FREQUENCY_RESOLUTION = 5e6;
        double[] LOW_FREQUNCY_BANDS = new double[] { 0, 1, 2, 3, 4, 5 };
        #endregion

        #region constructor
        internal AlignDataCreateIQMap_21(FilterSelection[] table, double[] guaranteeBands4Align)
            : base(table, guaranteeBands4Align)
        {
        }
        #endregion

        #region method
        protected override void InitConstGurranteeBands()
        {
            // Sweep limits that match the table's full span, 5.5e7 to 6.08e9 Hz.
            ALIGN_BEGIN_FREQUENCY = 55e6;
            ALIGN_END_FREQUENCY = 6.08e9;
        }

        /// <summary>
        /// Same rule as the IF-response class: a 5e6 Hz step for software bands 0 to 5, and the
        /// base step elsewhere.
        /// </summary>
        protected override double FrequencyStep(IOrderedEnumerable<FilterSelection> bands4Alignment, FilterSelection currentFilterSelection, int indexFilter)
        {
            double frequencyResolution;
            if (LOW_FREQUNCY_BANDS.Contains(currentFilterSelection.SoftwareBandNumber))
            {
                frequencyResolution = LOW_FREQUENCY_RESOLUTION;
            }
            else
            {
                frequencyResolution = base.FrequencyStep(bands4Alignment, currentFilterSelection, indexFilter);
            }
            return frequencyResolution;
        }

        /// <summary>
        /// Builds the list of separation frequencies from BandSeparationFrequency4TxAlign, then
        /// from the optional dynamic points, in that order. The same filters apply to both sets. A
        /// point is dropped if it exactly equals a table row's start or max frequency, if it is
        /// already in the list, or if it is not above ALIGN_BEGIN_FREQUENCY +
        /// BEGIN_FREQUENCY_MAGRIN. It is also dropped if the first row whose MaxPassBand_Hz exceeds
        /// it has a software band outside CONST_GUARANTEE_BANDS.
        /// </summary>
        internal override List<double> SepratationBand(double[] dynamicFrequencySeparationPoints)
        {
            List<double> frequncyList = new List<double>();
            foreach (double frequencyPoint in this.BandSeparationFrequency4TxAlign)
            {
                bool isFreqPtFilterEdgeFreq = false;
                foreach (FilterSelection filterSelect in FilterSelectionTable)
                {
                    // Comparison is exact double equality, so a point that differs from a filter
                    // edge by any amount counts as a separation point.
                    if (frequencyPoint == filterSelect.StartFrequency_Hz || frequencyPoint == filterSelect.MaxPassBand_Hz)
                    {
                        isFreqPtFilterEdgeFreq = true;
                        break;
                    }
                }

                // Conditions are evaluated left to right. The band lookup with First runs only
                // when the earlier checks pass, and it throws if the point is at or above 6.08e9,
                // because no row then has a larger MaxPassBand_Hz. The rows are scanned in table
                // order, so a point between 4.9e9 and 6.08e9 resolves to software band 23, 24 or
                // 25, never to the mixer rows 26 to 31.
                if (!isFreqPtFilterEdgeFreq && !frequncyList.Contains(frequencyPoint) && frequencyPoint > ALIGN_BEGIN_FREQUENCY + BEGIN_FREQUENCY_MAGRIN &&
                    CONST_GUARANTEE_BANDS.Contains(FilterSelectionTable.First(filterSelection => filterSelection.MaxPassBand_Hz > frequencyPoint).SoftwareBandNumber))
                {
                    frequncyList.Add(frequencyPoint);
                }
            }

            // A null array adds nothing, and the fixed points alone are returned.
            if (dynamicFrequencySeparationPoints != null)
            {
                List<double> dynamicFrequencySeparationPointsHz = new List<double>();

                foreach (double frequencyValueGhz in dynamicFrequencySeparationPoints)
                {
                    // Each dynamic value becomes value * 2 - BEGIN_FREQUENCY_MAGRIN + 1 before
                    // filtering.
                    dynamicFrequencySeparationPointsHz.Add(frequencyValueGhz * 2 - BEGIN_FREQUENCY_MAGRIN + 1);
                }

                foreach (double frequencyValue in dynamicFrequencySeparationPointsHz)
                {
                    bool isFreqPtFilterEdgeFreq = false;
                    foreach (FilterSelection filterSelect in FilterSelectionTable)
                    {
                        if (frequencyValue == filterSelect.StartFrequency_Hz || frequencyValue == filterSelect.MaxPassBand_Hz)
                        {
                            isFreqPtFilterEdgeFreq = true;
                            break;
                        }
                    }

                    // Checks the converted dynamic points against the same conditions as the fixed
                    // points. A dynamic point equal to a fixed point already kept is not added
                    // twice.
                    if (!isFreqPtFilterEdgeFreq && !frequncyList.Contains(frequencyValue) && frequencyValue > ALIGN_BEGIN_FREQUENCY + BEGIN_FREQUENCY_MAGRIN &&
                        CONST_GUARANTEE_BANDS.Contains(FilterSelectionTable.First(filterSelection => filterSelection.MaxPassBand_Hz > frequencyValue).SoftwareBandNumber))
                    {
                        frequncyList.Add(frequencyValue);
                    }
                }
            }

            return frequncyList;
        }
        #endregion
    }
}
