/*
 * Describes one down-converter board as a subclass of HwDownConverter_12: the constructor fills a
 * single receiver band table and the inherited hooks are overridden for this board. The table has
 * three back-to-back sections: normal bands, noise-figure (NF) bands and GPSA bands. The start
 * indexes of the NF and GPSA sections are passed to both the front-end gain computation and the
 * receiver align configuration, so those objects depend on the table's layout. NeedShiftFreqInNF
 * picks out the NF bands that need a shifted IF. The IF-offset, slope, norm-point and target-gain
 * overrides take a shift flag and change their results only when that flag is set.
 */
using System;
using System.Linq;
using Agilent.ModularInstruments;
using Agilent.ModularInstruments.Core.Flash;
using Agilent.ModularInstruments.Core.Module;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Boards.DownConverter
{
    /// <summary>
    /// Down-converter DownConverter_21
    /// </summary>
    class HwDownConverter_21 : HwDownConverter_12
    {
        /// <summary>
        /// Index of the first NF entry in ReceiverBandSettings. The twelve normal entries occupy
        /// indexes 0 to 11, so NF starts at 12. It must stay equal to BandIndexRangeNF[0], because
        /// FeGainDataComputation and the align configuration receive this value and not the range
        /// array.
        /// </summary>
        internal int NoiseFigureStartBand { get { return 12; } }
        /// <summary>
        /// Index of the first GPSA entry. The NF section has 26 entries at indexes 12 to 37, so
        /// GPSA starts at 38.
        /// </summary>
        internal int GPSAStartBand { get { return 38; } }
        /// <summary>
        /// One past the last GPSA entry. It equals the table length: 12 normal + 26 NF + 8 GPSA =
        /// 46. Adding or removing a band means updating this value together with
        /// BandIndexRangeGPSA.
        /// </summary>
        internal int TotalEndBand { get { return 46; } }

        /// <summary>
        /// Absolute table indexes of the NF bands whose IF is shifted in NF mode. It is read only
        /// by NeedShiftFreqInNF.
        /// </summary>
        private int[] _nfSpecialImageBands;

        /// <summary>
        /// Initialize my instance data.
        /// </summary>
        public HwDownConverter_21()
        {
            // This is the highest frequency treated as calibrated. It is below the 6.1e9 top edge
            // of the last bands in each section that reaches that edge.
            MaxCalibratedFrequency = 6.08e9;
            // The factory data and the plug-in board info both use flash block 5.
            FactoryBlockNum = Agilent.ModularInstruments.Core.Flash.FlashBlocks.FLASH_BLOCK_5;
            BoardInfoPlugInBlockNum = Agilent.ModularInstruments.Core.Flash.FlashBlocks.FLASH_BLOCK_5;
            // Each section is searched by its own index range, so frequencies may repeat across
            // sections. Inside the NF section, edges such as 1.4249999999e9 end one band just
            // below the round value, and the same value starts the next band.
            ReceiverBandSettings = new ReceiverBandSettings[]
            {
                // Normal bands
                new ReceiverBandSettings() { MinFreq_Hz = 10.0e6, MaxFreq_Hz = 230.0e6, FilterIndex = RfInputFilters._1000MHz, FilterRegValue = 0x24, useFirstMixer = false, useSecondMixerHigh = true, useThirdMixer = true, useThirdMixerLow = true},
                new ReceiverBandSettings() { MinFreq_Hz = 230.0e6, MaxFreq_Hz = 510.0e6, FilterIndex = RfInputFilters._1000MHz, FilterRegValue = 0x24, useFirstMixer = false, useSecondMixerHigh = true, useThirdMixer = true, useThirdMixerLow = false},
                new ReceiverBandSettings() { MinFreq_Hz = 510.0e6, MaxFreq_Hz = 820.0e6, FilterIndex = RfInputFilters._1000MHz, FilterRegValue = 0x24, useFirstMixer = false, useSecondMixerHigh = true, useThirdMixer = true, useThirdMixerLow = true},
                new ReceiverBandSettings() { MinFreq_Hz = 820.0e6, MaxFreq_Hz = 1.0e9, FilterIndex = RfInputFilters._1000MHz, FilterRegValue = 0x24, useFirstMixer = false, useSecondMixerHigh = true, useThirdMixer = true, useThirdMixerLow = false},
                new ReceiverBandSettings() { MinFreq_Hz = 1.0e9, MaxFreq_Hz = 2.11e9, FilterIndex = RfInputFilters._2000MHz, FilterRegValue = 0xde, useFirstMixer = false, useSecondMixerHigh = true, useThirdMixer = false, useThirdMixerLow = false},
                new ReceiverBandSettings() { MinFreq_Hz = 2.11e9, MaxFreq_Hz = 3.2e9, FilterIndex = RfInputFilters._3200MHz, FilterRegValue = 0x1e, useFirstMixer = false, useSecondMixerHigh = false, useThirdMixer = false, useThirdMixerLow = false},
                new ReceiverBandSettings() { MinFreq_Hz = 3.2e9, MaxFreq_Hz = 3.31e9, FilterIndex = RfInputFilters._3900MHz, FilterRegValue = 0x2e, useFirstMixer = false, useSecondMixerHigh = false, useThirdMixer = true, useThirdMixerLow = false},
                new ReceiverBandSettings() { MinFreq_Hz = 3.31e9, MaxFreq_Hz = 3.62e9, FilterIndex = RfInputFilters._3900MHz, FilterRegValue = 0x2e, useFirstMixer = false, useSecondMixerHigh = true, useThirdMixer = false, useThirdMixerLow = false},
                new ReceiverBandSettings() { MinFreq_Hz = 3.62e9, MaxFreq_Hz = 3.9e9, FilterIndex = RfInputFilters._3900MHz, FilterRegValue = 0x2e, useFirstMixer = false, useSecondMixerHigh = false, useThirdMixer = true, useThirdMixerLow = false},
                new ReceiverBandSettings() { MinFreq_Hz = 3.9e9, MaxFreq_Hz = 4.5e9, FilterIndex = RfInputFilters._4500MHz, FilterRegValue = 0xd3, useFirstMixer = true, useSecondMixerHigh = false, useThirdMixer = false, useThirdMixerLow = false},
                new ReceiverBandSettings() { MinFreq_Hz = 4.5e9, MaxFreq_Hz = 6.1e9, FilterIndex = RfInputFilters._6000MHz, FilterRegValue = 0x19, useFirstMixer = true, useSecondMixerHigh = true, useThirdMixer = false, useThirdMixerLow = false},
                new ReceiverBandSettings() { MinFreq_Hz = 5.64e9, MaxFreq_Hz = 6.1e9, FilterIndex = RfInputFilters._6000MHz, FilterRegValue = 0x91, useFirstMixer = true, useSecondMixerHigh = true, useThirdMixer = false, useThirdMixerLow = false},

                // NF bands
                new ReceiverBandSettings() { MinFreq_Hz = 10.0e6, MaxFreq_Hz = 230.0e6, FilterIndex = RfInputFilters._1000MHz, FilterRegValue = 0x24, useFirstMixer = false, useSecondMixerHigh = true, useThirdMixer = true, useThirdMixerLow = true},
                new ReceiverBandSettings() { MinFreq_Hz = 230.0e6, MaxFreq_Hz = 510.0e6, FilterIndex = RfInputFilters._1000MHz, FilterRegValue = 0x24, useFirstMixer = false, useSecondMixerHigh = true, useThirdMixer = true, useThirdMixerLow = false},
                new ReceiverBandSettings() { MinFreq_Hz = 510.0e6, MaxFreq_Hz = 820.0e6, FilterIndex = RfInputFilters._1000MHz, FilterRegValue = 0x24, useFirstMixer = false, useSecondMixerHigh = true, useThirdMixer = true, useThirdMixerLow = true},
                new ReceiverBandSettings() { MinFreq_Hz = 820.0e6, MaxFreq_Hz = 1.0e9, FilterIndex = RfInputFilters._1000MHz, FilterRegValue = 0x24, useFirstMixer = false, useSecondMixerHigh = true, useThirdMixer = true, useThirdMixerLow = false},
                new ReceiverBandSettings() { MinFreq_Hz = 1.0e9, MaxFreq_Hz = 1.4249999999e9, FilterIndex = RfInputFilters._2000MHz, FilterRegValue = 0xde, useFirstMixer = false, useSecondMixerHigh = true, useThirdMixer = false, useThirdMixerLow = false},
                new ReceiverBandSettings() { MinFreq_Hz = 1.4249999999e9, MaxFreq_Hz = 1.56e9, FilterIndex = RfInputFilters._2000MHz, FilterRegValue = 0xde, useFirstMixer = false, useSecondMixerHigh = true, useThirdMixer = false, useThirdMixerLow = false},
                new ReceiverBandSettings() { MinFreq_Hz = 1.56e9, MaxFreq_Hz = 1.6199999999e9, FilterIndex = RfInputFilters._2000MHz, FilterRegValue = 0xde, useFirstMixer = false, useSecondMixerHigh = true, useThirdMixer = false, useThirdMixerLow = false},
                new ReceiverBandSettings() { MinFreq_Hz = 1.6199999999e9, MaxFreq_Hz = 1.82e9, FilterIndex = RfInputFilters._2000MHz, FilterRegValue = 0xde, useFirstMixer = false, useSecondMixerHigh = true, useThirdMixer = false, useThirdMixerLow = false},
                new ReceiverBandSettings() { MinFreq_Hz = 1.82e9, MaxFreq_Hz = 2.03e9, FilterIndex = RfInputFilters._2000MHz, FilterRegValue = 0xde, useFirstMixer = false, useSecondMixerHigh = true, useThirdMixer = false, useThirdMixerLow = false},
                new ReceiverBandSettings() { MinFreq_Hz = 2.03e9, MaxFreq_Hz = 2.10e9, FilterIndex = RfInputFilters._2000MHz, FilterRegValue = 0xde, useFirstMixer = false, useSecondMixerHigh = true, useThirdMixer = false, useThirdMixerLow = false},
                new ReceiverBandSettings() { MinFreq_Hz = 2.10e9, MaxFreq_Hz = 2.20e9, FilterIndex = RfInputFilters._3200MHz, FilterRegValue = 0x1e, useFirstMixer = false, useSecondMixerHigh = false, useThirdMixer = false, useThirdMixerLow = false},
                new ReceiverBandSettings() { MinFreq_Hz = 2.20e9, MaxFreq_Hz = 2.2999999999e9, FilterIndex = RfInputFilters._3200MHz, FilterRegValue = 0x1e, useFirstMixer = false, useSecondMixerHigh = false, useThirdMixer = false, useThirdMixerLow = false},
                new ReceiverBandSettings() { MinFreq_Hz = 2.2999999999e9, MaxFreq_Hz = 2.50e9, FilterIndex = RfInputFilters._3200MHz, FilterRegValue = 0x1e, useFirstMixer = false, useSecondMixerHigh = false, useThirdMixer = false, useThirdMixerLow = false},
                new ReceiverBandSettings() { MinFreq_Hz = 2.50e9, MaxFreq_Hz = 2.70e9, FilterIndex = RfInputFilters._3200MHz, FilterRegValue = 0x1e, useFirstMixer = false, useSecondMixerHigh = false, useThirdMixer = false, useThirdMixerLow = false},
                new ReceiverBandSettings() { MinFreq_Hz = 2.70e9, MaxFreq_Hz = 3.20e9, FilterIndex = RfInputFilters._3200MHz, FilterRegValue = 0x1e, useFirstMixer = false, useSecondMixerHigh = false, useThirdMixer = false, useThirdMixerLow = false},
                new ReceiverBandSettings() { MinFreq_Hz = 3.20e9, MaxFreq_Hz = 3.31e9, FilterIndex = RfInputFilters._3900MHz, FilterRegValue = 0x2e, useFirstMixer = false, useSecondMixerHigh = false, useThirdMixer = true, useThirdMixerLow = false},
                new ReceiverBandSettings() { MinFreq_Hz = 3.31e9, MaxFreq_Hz = 3.3999999999e9, FilterIndex = RfInputFilters._3900MHz, FilterRegValue = 0x2e, useFirstMixer = false, useSecondMixerHigh = true, useThirdMixer = false, useThirdMixerLow = false},
                new ReceiverBandSettings() { MinFreq_Hz = 3.3999999999e9, MaxFreq_Hz = 3.62e9, FilterIndex = RfInputFilters._3900MHz, FilterRegValue = 0x2e, useFirstMixer = false, useSecondMixerHigh = true, useThirdMixer = false, useThirdMixerLow = false},
                new ReceiverBandSettings() { MinFreq_Hz = 3.62e9, MaxFreq_Hz = 3.80e9, FilterIndex = RfInputFilters._3900MHz, FilterRegValue = 0x2e, useFirstMixer = false, useSecondMixerHigh = false, useThirdMixer = true, useThirdMixerLow = false},
                new ReceiverBandSettings() { MinFreq_Hz = 3.80e9, MaxFreq_Hz = 4.30e9, FilterIndex = RfInputFilters._3900MHz, FilterRegValue = 0x2e, useFirstMixer = false, useSecondMixerHigh = false, useThirdMixer = true, useThirdMixerLow = false},
                new ReceiverBandSettings() { MinFreq_Hz = 4.30e9, MaxFreq_Hz = 4.5e9, FilterIndex = RfInputFilters._4500MHz, FilterRegValue = 0xd3, useFirstMixer = true, useSecondMixerHigh = false, useThirdMixer = false, useThirdMixerLow = false},
                new ReceiverBandSettings() { MinFreq_Hz = 4.5e9, MaxFreq_Hz = 4.8999999999e9, FilterIndex = RfInputFilters._6000MHz, FilterRegValue = 0x19, useFirstMixer = true, useSecondMixerHigh = true, useThirdMixer = false, useThirdMixerLow = false},
                new ReceiverBandSettings() { MinFreq_Hz = 4.8999999999e9, MaxFreq_Hz = 5.15e9, FilterIndex = RfInputFilters._6000MHz, FilterRegValue = 0x19, useFirstMixer = true, useSecondMixerHigh = true, useThirdMixer = false, useThirdMixerLow = false},
                new ReceiverBandSettings() { MinFreq_Hz = 5.15e9, MaxFreq_Hz = 5.40e9, FilterIndex = RfInputFilters._6000MHz, FilterRegValue = 0x19, useFirstMixer = true, useSecondMixerHigh = true, useThirdMixer = false, useThirdMixerLow = false},
                new ReceiverBandSettings() { MinFreq_Hz = 5.40e9, MaxFreq_Hz = 5.65e9, FilterIndex = RfInputFilters._6000MHz, FilterRegValue = 0x19, useFirstMixer = true, useSecondMixerHigh = true, useThirdMixer = false, useThirdMixerLow = false},
                new ReceiverBandSettings() { MinFreq_Hz = 5.65e9, MaxFreq_Hz = 6.1e9, FilterIndex = RfInputFilters._6000MHz, FilterRegValue = 0x91, useFirstMixer = true, useSecondMixerHigh = true, useThirdMixer = false, useThirdMixerLow = false},

                // GPSA mode bands
                new ReceiverBandSettings() { MinFreq_Hz = 10.0e6, MaxFreq_Hz = 230.0e6, FilterIndex = RfInputFilters._1000MHz, FilterRegValue = 0x24, useFirstMixer = false, useSecondMixerHigh = false, useThirdMixer = true, useThirdMixerLow = true},
                new ReceiverBandSettings() { MinFreq_Hz = 230.0e6, MaxFreq_Hz = 510.0e6, FilterIndex = RfInputFilters._1000MHz, FilterRegValue = 0x24, useFirstMixer = false, useSecondMixerHigh = false, useThirdMixer = true, useThirdMixerLow = false},
                new ReceiverBandSettings() { MinFreq_Hz = 510.0e6, MaxFreq_Hz = 820.0e6, FilterIndex = RfInputFilters._1000MHz, FilterRegValue = 0x24, useFirstMixer = false, useSecondMixerHigh = false, useThirdMixer = true, useThirdMixerLow = true},
                new ReceiverBandSettings() { MinFreq_Hz = 1.0e9, MaxFreq_Hz = 2.11e9, FilterIndex = RfInputFilters._2000MHz, FilterRegValue = 0xde, useFirstMixer = false, useSecondMixerHigh = false, useThirdMixer = false, useThirdMixerLow = false},
                new ReceiverBandSettings() { MinFreq_Hz = 2.11e9, MaxFreq_Hz = 3.2e9, FilterIndex = RfInputFilters._3200MHz, FilterRegValue = 0x1e, useFirstMixer = false, useSecondMixerHigh = true, useThirdMixer = false, useThirdMixerLow = false},
                new ReceiverBandSettings() { MinFreq_Hz = 3.31e9, MaxFreq_Hz = 3.62e9, FilterIndex = RfInputFilters._3900MHz, FilterRegValue = 0x2e, useFirstMixer = false, useSecondMixerHigh = false, useThirdMixer = false, useThirdMixerLow = false},
                new ReceiverBandSettings() { MinFreq_Hz = 3.9e9, MaxFreq_Hz = 4.5e9, FilterIndex = RfInputFilters._4500MHz, FilterRegValue = 0xd3, useFirstMixer = true, useSecondMixerHigh = true, useThirdMixer = false, useThirdMixerLow = false},
                new ReceiverBandSettings() { MinFreq_Hz = 4.5e9, MaxFreq_Hz = 5.64e9, FilterIndex = RfInputFilters._6000MHz, FilterRegValue = 0x19, useFirstMixer = true, useSecondMixerHigh = false, useThirdMixer = false, useThirdMixerLow = false}
            };

            // The normal range must cover exactly the twelve normal entries (0 to 11); it has to
            // agree with NoiseFigureStartBand.
            BandIndexRangeNormal = new int[] { 0, 11 };       // C25 config
            // The NF range is 12 to 37, ending just before GPSAStartBand.
            BandIndexRangeNF = new int[] { 12, 37 };       // C25 config
            // Built from the table length, so the GPSA range is 38 to 45 for the 46 entries shown.
            // It grows automatically if more GPSA bands are appended.
            BandIndexRangeGPSA = new int[] { 38, ReceiverBandSettings.Length-1 };

            // Indexes 34, 35 and 36 are the NF bands from 4.8999999999e9 to 5.15e9, 5.15e9 to
            // 5.40e9 and 5.40e9 to 5.65e9. They must be re-pointed if NF entries are inserted
            // before them.
            _nfSpecialImageBands = new int[] { 34, 35, 36 };

            // The gain computation gets the section boundaries (12, 38, 46), so it relies on the
            // table order normal, NF, GPSA.
            FeGainHandler = new Agilent.MimeVia.ModuleDriver.TRxModule.Modules.Cal.Receiver.FeGainDataComputation(NoiseFigureStartBand,
                GPSAStartBand, TotalEndBand);

        }

        #region Override

        #region Module/Instrument

        /// <summary>
        /// The has4FullDuplexPorts argument is ignored; this board reports the same configuration
        /// whatever the caller passes.
        /// </summary>
        internal override TRxModule.Common.TRxConfig GetTRxConfig(bool has4FullDuplexPorts)
        {
            // Always CFG_C25, which matches the configuration noted on the band index ranges.
            return TRxModule.Common.TRxConfig.CFG_C25;
        }

        /// <summary>
        /// For TRx DownConverter
        /// </summary>
        internal override AtmelFlash_CalData CreateCalDataFileSystem(CommonModule ParentModule, object lockObject,
            Agilent.ModularInstruments.Core.Register.IBitField RFFlashPageSize,
            Agilent.ModularInstruments.Core.Register.IBitField flashError,
            Agilent.ModularInstruments.Core.Register.Reg32T<SlugFlashCmdBF> flashCmdReg,
            Agilent.ModularInstruments.Core.Register.Reg32 flashLockReg,
            Agilent.ModularInstruments.Core.Register.Reg32 flashSpiAddrReg)
        {
            // Three flash device IDs. The second constructor sizes its arguments by this array's
            // length, so adding an ID scales those values automatically.
            uint[] flashIds = new uint[3] { 4, 5, 1 };
            // A first instance is built with the short constructor so its validity and ID checks
            // can be read.
            AtmelFlash_CalData calData = new AtmelFlash_CalData(flashSpiAddrReg, flashIds, RFFlashPageSize, true, ParentModule, flashError, flashCmdReg, flashLockReg, lockObject);
            // If either check fails, the first instance is returned as it is; the
            // explicit-geometry instance is built only when both checks pass.
            if (calData.AllFlashValid && calData.CheckAllFlashID)
            {
                // Per-device figures are multiplied by the device count. With three IDs the second
                // argument is 8388608 * 3 = 25165824 and the fourth is 32 * 3 = 96. The first
                // instance is discarded and replaced.
                calData = new AtmelFlash_CalData(256u, (uint)(8388608 * flashIds.Length),
                    262144u, (uint)(32 * flashIds.Length),
                    flashSpiAddrReg, flashIds, RFFlashPageSize, true, ParentModule, flashError, flashCmdReg, flashLockReg, lockObject);
            }

            // Returns the rebuilt instance when both checks passed, otherwise the first one.
            return calData;
        }

        #endregion // Module/Instrument

        #region Module computation, Conversion

        /// <summary>
        /// A new align configuration is created on each call. It is given the NF and GPSA start
        /// indexes (12 and 38) so it can tell which section a band belongs to.
        /// </summary>
        internal override Cal.Receiver.RxAlignConfigure CreateRxAlignConfiguration() { return new Cal.Receiver.RxAlignConstantCannon2p5(NoiseFigureStartBand, GPSAStartBand); }

        /// <summary>
        /// Reports whether the given conversion mode is allowed at the given center frequency.
        /// Double is always allowed; Single and any unlisted mode are never allowed.
        /// </summary>
        internal override bool UpdataConverstionMode(ConversionMode mode, double centerFrequency)
        {
            bool bResult = false;
            switch (mode)
            {
                case ConversionMode.Triple:
                    // Triple conversion is refused inside four windows, each with an inclusive
                    // lower edge and an exclusive upper edge: 8.2e8–1.2e9, 3.2e9–3.31e9,
                    // 3.62e9–3.9e9 and 5.64e9–6.1e9. For example, 3.25e9 falls in the second
                    // window and gives false, while exactly 3.31e9 and 2.0e9 give true.
                    if (((centerFrequency >= 8.2e8) && (centerFrequency < 1.2e9))
                        || ((centerFrequency >= 3.2e9) && (centerFrequency < 3.31e9)) || ((centerFrequency >= 3.62e9) && (centerFrequency < 3.9e9)) || ((centerFrequency >= 5.64e9) && (centerFrequency < 6.1e9)))
                    {
                        bResult = false;
                    }
                    else
                        bResult = true;
                    // Any frequency outside the four windows, including values above 6.1e9, allows
                    // Triple.
                    break;

                case ConversionMode.Double:
                    bResult = true;
                    break;

                case ConversionMode.Single:
                // Single shares the default branch, so it returns false just like an unknown mode.
                default:
                    bResult = false;
                    break;
            }

            return bResult;
        }

        /// <summary>
        /// Picks a second-LO filter range by comparing against three ascending thresholds in turn:
        /// 0.6e9, then the inherited VCO/PLL minimum, then the inherited maximum.
        /// </summary>
        internal override _2LoFilter Get2ndFilterFromFreq(double _2LoFreq)
        {
            _2LoFilter loFilter = _2LoFilter.range0;
            // The first comparison wins. So 0.5e9 gives range0, and a frequency at or above the
            // inherited maximum gives range3. If the inherited minimum were at or below 0.6e9,
            // range1 could never be chosen.
            double min = 0.6e9;
            if (_2LoFreq < min)
            {
                loFilter = _2LoFilter.range0;
            }
            else if (_2LoFreq < DOWNCONVERTOR_VCOPLL_DEFAULT_FREQ_MIN)
            {
                loFilter = _2LoFilter.range1;
            }
            else if (_2LoFreq < DOWNCONVERTOR_VCOPLL_DEFAULT_FREQ_MAX)
            {
                // Reached only when the frequency is at least the inherited minimum and below the
                // inherited maximum.
                loFilter = _2LoFilter.range2;
            }
            else
            {
                loFilter = _2LoFilter.range3;
            }

            return loFilter;
        }

        /// <summary>
        /// ATD_1uPm_03_C25, should use shift frequency for IFLO in NF mode.
        /// </summary>
        /// <returns></returns>
        internal override bool NeedShiftFreqInNF(DownConverterSubModule dc)
        {
            // A null sub-module gives false. Otherwise all four conditions must hold: shift IF is
            // enabled, the special-band list is set, the current RF band index is 34, 35 or 36,
            // and the IF output filter is BYPASS. For example, band 35 with BYPASS gives true,
            // while band 33, or band 35 with any other filter, gives false.
            return (dc == null) ? false : dc.UseShiftIF && (_nfSpecialImageBands != null)
                && _nfSpecialImageBands.Any((em) => em == dc.RfFreqBandIndex) && (dc.IfOutputFilters == IfOutputFilters.BYPASS);
        }

        /// <summary>
        /// In NF shift mode the IF is raised before the base class computes the offset, so the base
        /// class works on the already shifted value.
        /// </summary>
        internal override double UpdateOutputIFOffset(bool needShiftIF, bool useShiftedForCal,
            bool needNFShift, bool spectralInversion, double outputIF, double ifOutputOffset,
            out double rfCenterFrequencyShiftForCal)
        {
            // The out value is set first, but the base call below always assigns its own value,
            // which is the one returned.
            rfCenterFrequencyShiftForCal = 0.0;

            double outputIFOffset = outputIF;
            if (needNFShift) // NF mode
            {
                // Adds a fixed 63 MHz. For example, an output IF of 100e6 reaches the base class
                // as 163e6. Without NF shift the IF passes through unchanged.
                outputIFOffset = outputIFOffset + 63.0e6;
            }

            // Both the returned offset and rfCenterFrequencyShiftForCal come from the base class.
            outputIFOffset = base.UpdateOutputIFOffset(needShiftIF, useShiftedForCal,
                needNFShift, spectralInversion, outputIFOffset,
                ifOutputOffset, out rfCenterFrequencyShiftForCal);
            
            return outputIFOffset;
        }

        /// <summary>
        /// The base class is always called, but its result is used only when NF shift is off.
        /// </summary>
        internal override double GetIFSlopeShiftFrequency(double deltaFreq, bool needNFShiftIF)
        {
            double shiftFreq = base.GetIFSlopeShiftFrequency(deltaFreq, needNFShiftIF);
            if (!needNFShiftIF)
            {
                return shiftFreq;
            }
            // With NF shift on, the incoming deltaFreq is returned unchanged and the base result
            // is discarded.
            return deltaFreq;
        }

        /// <summary>
        /// Without a shift the base norm point is used, and the base receives false, matching the
        /// flag.
        /// </summary>
        internal override double GetRfResponseNormPoint(double rfCenterFrequencyShiftForCal, bool needshiftIF)
        {
            if (!needshiftIF)
            {
                return base.GetRfResponseNormPoint(rfCenterFrequencyShiftForCal, false);
            }

            // With the shift active the norm point is fixed at zero, and the shift amount passed
            // in is not used.
            return 0.0;
        }

        /// <summary>
        /// Same pattern as the norm point: the base result without a shift, zero with one.
        /// </summary>
        internal override double GetIFSlopeDeltaFreq(double deltaFreq, bool needShiftIF)
        {
            if (!needShiftIF)
            {
                return base.GetIFSlopeDeltaFreq(deltaFreq, false);
            }
            // With a shift, the slope delta is zero whatever deltaFreq was passed in.
            return 0.0;
        }

        internal override double GetActualTargetGainFrequency(double centerfreq, double RfCenterFrequencyShiftForCal, bool needNFShiftIF)
        {
            // The base class always computes the target first. Without NF shift its result is
            // returned as it is.
            double actualTargetFreq = base.GetActualTargetGainFrequency(centerfreq, RfCenterFrequencyShiftForCal, needNFShiftIF);
            if (!needNFShiftIF)
            {
                return actualTargetFreq;
            }
            // With NF shift the calibration shift is added on top of the base result. For example,
            // a base result of 2.0e9 with a shift of 63e6 gives 2.063e9.
            return actualTargetFreq + RfCenterFrequencyShiftForCal;
        }

        /// <summary>
        /// Always true for this board, in line with the GPSA section of the band table (indexes 38
        /// to 45).
        /// </summary>
        internal override bool IsGPSASurpported
        {
            get { return true; }
        }
        #endregion // Module computation, Conversion
        #endregion // Override
    }
}
