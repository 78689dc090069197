/*
 * Sets up a down-converter board for 51 MHz to 6.1 GHz by filling inherited tables in the
 * constructor. These are the IF filter and IF frequency mappings, twelve receiver bands with their
 * RF filter and mixer choices, and eight conversion-plan entries with LO settings. The overrides
 * then read that data or fixed values. CombineTuning turns a plan index, band index and second-VCO
 * frequency into the two VCO frequencies it writes to the LO control, and Get2ndFilterFromFreq
 * picks a second-LO filter range. TruncateDataInBand reshapes a measured IF response in place, and
 * most calibration helpers pass their inputs through, apart from the output-IF shift.
 * CreateCalDataFileSystem opens calibration flash on two chip selects and rebuilds it with EEPROM
 * geometry once both chips pass their checks.
 */
namespace Agilent.MimeVia.ModuleDriver.TRxModule.Boards.DownConverter
{
    using Agilent.MimeVia.ModuleDriver.TRxModule.Boards;
    using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver;
    using Agilent.MimeVia.ModuleDriver.TRxModule.Common;
    using Agilent.MimeVia.ModuleDriver.TRxModule.Modules.Cal.Receiver;
    using Agilent.ModularInstruments;
    using Agilent.ModularInstruments.Core.DspLib;
    using Agilent.ModularInstruments.Core.Flash;
    using Agilent.ModularInstruments.Core.Module;
    using Agilent.ModularInstruments.Core.Register;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Derives from HwDownConverter_3 and replaces its range, flash blocks, IF tables, band table
    /// and conversion plan. HwDownConverter_12 derives from this class.
    /// </summary>
    class HwDownConverter_11 : HwDownConverter_3
    {
        /// <summary>
        /// The base constructor runs first, so each assignment below overrides whatever the parent
        /// set for the same member.
        /// </summary>
        public HwDownConverter_11()
            : base()
        {
            this.SecondVco = new HMC833R();
            
            // The tunable minimum of 51 MHz is above the 10 MHz start of the first receiver band.
            this.FrequencyMin = 51 * 1e6;
            this.FrequencyMax = 6100 * 1e6;


            // Factory data and plug-in board info are read from the same flash block.
            this.FactoryBlockNum = FlashBlocks.SpiBlockB;
            this.BoardInfoPlugInBlockNum = FlashBlocks.SpiBlockB;
            this._2IFFreqPathRegValue = new int[3] { 9, 6, 6 };//0x09, 0x06, 0x06
            this.IfOutputFiltersRegValue = new int[4] { 7, 2, 8, 13 };//0x07, 0x02, 0x08, 0x0d

            // The narrow bandwidths sit off the 300 MHz IF: 40 MHz at 275 MHz and 15 MHz at 325
            // MHz. UpdateOutputIFOffset derives its calibration shift as 300 MHz minus this value,
            // for example 300 − 275 = 25 MHz.
            OutputIfFreq = new OutputIfFreq()
            {
                bw160_OutputIfFreq_Hz = 300000000,
                bw80_OutputIfFreq_Hz = 300000000,
                bw40_OutputIfFreq_Hz = 275000000,
                bw15_OutputIfFreq_Hz = 325000000,
                _2stIF = IfFrequencies._300MHz,
            };

            // The filter enumeration names are wider than the nominal bandwidths they map to, for
            // example _45MHz maps to 40 MHz.
            this.IFFilterDefs = new List<MappingBW>()
            {
                 new MappingBW(){IFFilter = IfOutputFilters._45MHz, IFFilterHz  = 40000000},
                 new MappingBW(){IFFilter = IfOutputFilters._90MHz, IFFilterHz  = 80000000},
                 new MappingBW(){IFFilter = IfOutputFilters._180MHz, IFFilterHz = 160000000},
            };

            // These are the same three frequencies that GetIfFrequenciesHz returns for these
            // enumeration values.
            this.IFFreqDefs = new List<MappingIfFreq>()
            {
                 new MappingIfFreq(){IFFreq  = IfFrequencies._300MHz, IFFreqHz = 300000000},
                 new MappingIfFreq(){IFFreq  = IfFrequencies._1400MHz, IFFreqHz = 1400000000},
                 new MappingIfFreq(){IFFreq  = IfFrequencies._2000MHz, IFFreqHz = 2000000000},
            };

            // Each row gives a span in Hz, the RF input filter with its register value, and the
            // mixer and side selections. Row order matters because freqBandIndex in CombineTuning
            // (cases 0, 5 and 7) and BandIndexRangeNormal refer to positions in this array. Rows
            // run contiguously from 10 MHz to 6.1 GHz, except the last row. Its 5.65–6.1 GHz span
            // lies inside the previous row's 4.5–6.1 GHz span and uses a different filter register
            // value.
            ReceiverBandSettings[] _AgSA_160MHz_Full = new ReceiverBandSettings[] { 
                new ReceiverBandSettings(){MinFreq_Hz =    10000000 , MaxFreq_Hz =   230000000  ,FilterIndex = RfInputFilters._1000MHz ,FilterRegValue = 0x24, useFirstMixer = false  , useSecondMixerHigh = true   , useThirdMixer=true  , useThirdMixerLow = true},
                new ReceiverBandSettings(){MinFreq_Hz =   230000000  , MaxFreq_Hz =   510000000     ,FilterIndex = RfInputFilters._1000MHz ,FilterRegValue = 0x24, useFirstMixer = false  , useSecondMixerHigh = true   , useThirdMixer=true  , useThirdMixerLow = false},
                new ReceiverBandSettings(){MinFreq_Hz =   510000000  , MaxFreq_Hz =   820000000     ,FilterIndex = RfInputFilters._1000MHz ,FilterRegValue = 0x24, useFirstMixer = false  , useSecondMixerHigh = true   , useThirdMixer=true  , useThirdMixerLow = true},
                new ReceiverBandSettings(){MinFreq_Hz =   820000000  , MaxFreq_Hz =   1000000000    ,FilterIndex = RfInputFilters._1000MHz ,FilterRegValue = 0x24, useFirstMixer = false , useSecondMixerHigh = true   , useThirdMixer=true  , useThirdMixerLow = false},
                new ReceiverBandSettings(){MinFreq_Hz =   1000000000 , MaxFreq_Hz =   2110000000   ,FilterIndex = RfInputFilters._2000MHz ,FilterRegValue = 0xde, useFirstMixer = false , useSecondMixerHigh = true   , useThirdMixer=false , useThirdMixerLow = false},
                new ReceiverBandSettings(){MinFreq_Hz =   2110000000 , MaxFreq_Hz =   3200000000   ,FilterIndex = RfInputFilters._3200MHz ,FilterRegValue = 0x1e, useFirstMixer = false , useSecondMixerHigh = false  , useThirdMixer=false , useThirdMixerLow = false},
                new ReceiverBandSettings(){MinFreq_Hz =   3200000000 , MaxFreq_Hz =   3310000000   ,FilterIndex = RfInputFilters._3900MHz ,FilterRegValue = 0x2e, useFirstMixer = false , useSecondMixerHigh = false  , useThirdMixer=true  , useThirdMixerLow = false},
                new ReceiverBandSettings(){MinFreq_Hz =   3310000000 , MaxFreq_Hz =   3620000000   ,FilterIndex = RfInputFilters._3900MHz ,FilterRegValue = 0x2e, useFirstMixer = false , useSecondMixerHigh = true   , useThirdMixer=false , useThirdMixerLow = false}, 
                new ReceiverBandSettings(){MinFreq_Hz =   3620000000 , MaxFreq_Hz =   3900000000   ,FilterIndex = RfInputFilters._3900MHz ,FilterRegValue = 0x2e, useFirstMixer = false , useSecondMixerHigh = false  , useThirdMixer=true  , useThirdMixerLow = false},
                new ReceiverBandSettings(){MinFreq_Hz =   3900000000 , MaxFreq_Hz =   4500000000   ,FilterIndex = RfInputFilters._4500MHz ,FilterRegValue = 0xd3, useFirstMixer = true  , useSecondMixerHigh = false  , useThirdMixer=false , useThirdMixerLow = false},
                new ReceiverBandSettings(){MinFreq_Hz =   4500000000 , MaxFreq_Hz =   6100000000   ,FilterIndex = RfInputFilters._6000MHz ,FilterRegValue = 0x19, useFirstMixer = true  , useSecondMixerHigh = true   , useThirdMixer=false , useThirdMixerLow = false},
                new ReceiverBandSettings(){MinFreq_Hz =   5650000000 , MaxFreq_Hz =   6100000000   ,FilterIndex = RfInputFilters._6000MHz ,FilterRegValue = 0x91, useFirstMixer = true  , useSecondMixerHigh = true   , useThirdMixer=false , useThirdMixerLow = false},
            };

            this.ReceiverBandSettings = _AgSA_160MHz_Full;
            
            // Normal mode covers every row, 0 to 11. The range follows the array length, so adding
            // rows extends it automatically.
            this.BandIndexRangeNormal = new int[] { 0,this.ReceiverBandSettings.Length-1};
            // Null ranges mean no rows are set aside for noise-figure or GPSA use on this board.
            this.BandIndexRangeNF = null;
            this.BandIndexRangeGPSA = null;

            // The eight entries differ only in mixer enables, high or low side, and second IF.
            // Entries 2 and 3 are the only ones with the first mixer on, and CombineTuning treats
            // plan indices 2 and 3 separately. The first-LO mid offset is 6.8 GHz − 5 MHz = 6.795
            // GHz throughout. The third-LO mid offset is 1.6975 GHz for the 300 MHz IF entries,
            // 1.7005 GHz for the 2000 MHz ones and exactly 1.7 GHz for the 1400 MHz ones.
            DoubleDownConversionPlan = new DoubleDownConversionSettings[]
            {
                //                                _1Mix, _2Mix, _3Mix, _2IF)
                new DoubleDownConversionSettings(){ _1MixEnable =  false, _2MixHighSide = false, _3MixEnable =  false,_2IF = IfFrequencies._300MHz
                                                    , _1LoFreq_Hz =  6.8e9 , _3LoFreq_Hz =   1.7e9, _1LoOffsetMidFreq_Hz= 6800000000-10e6/2, _3LoOffsetMidFreq_Hz = 1700000000 - 5000000/2},
                new DoubleDownConversionSettings(){ _1MixEnable =  false, _2MixHighSide = true, _3MixEnable =  false,_2IF = IfFrequencies._300MHz
                                                    , _1LoFreq_Hz =  6.8e9 , _3LoFreq_Hz =   1.7e9, _1LoOffsetMidFreq_Hz= (6800000000-10e6/2), _3LoOffsetMidFreq_Hz = 1700000000 - 5000000/2},

                new DoubleDownConversionSettings(){ _1MixEnable =  true, _2MixHighSide = false, _3MixEnable =  false,_2IF = IfFrequencies._300MHz
                                                    , _1LoFreq_Hz =  6.8e9 , _3LoFreq_Hz =   1.7e9, _1LoOffsetMidFreq_Hz= (6800000000-10e6/2), _3LoOffsetMidFreq_Hz = 1700000000 - 5000000/2},

                new DoubleDownConversionSettings(){ _1MixEnable =  true, _2MixHighSide = false, _3MixEnable =  false,_2IF = IfFrequencies._300MHz
                                                    , _1LoFreq_Hz =  6.8e9 , _3LoFreq_Hz =   1.7e9, _1LoOffsetMidFreq_Hz= (6800000000-10e6/2), _3LoOffsetMidFreq_Hz = 1700000000 - 5000000/2},

                new DoubleDownConversionSettings(){ _1MixEnable =  false, _2MixHighSide = true, _3MixEnable =   true,_2IF = IfFrequencies._2000MHz
                                                    , _1LoFreq_Hz =  6.8e9 , _3LoFreq_Hz =   1.7e9, _1LoOffsetMidFreq_Hz= (6800000000-10e6/2), _3LoOffsetMidFreq_Hz = 1700000000 + 1000000/2},

                new DoubleDownConversionSettings(){ _1MixEnable =  false, _2MixHighSide = true, _3MixEnable =   true,_2IF = IfFrequencies._2000MHz
                                                    , _1LoFreq_Hz =  6.8e9 , _3LoFreq_Hz =   1.7e9, _1LoOffsetMidFreq_Hz= (6800000000-10e6/2), _3LoOffsetMidFreq_Hz = 1700000000 + 1000000/2},
                new DoubleDownConversionSettings(){ _1MixEnable =  false, _2MixHighSide = false, _3MixEnable =  true , _2IF =  IfFrequencies._1400MHz
                                                    , _1LoFreq_Hz =  6.8e9 , _3LoFreq_Hz =   1.7e9, _1LoOffsetMidFreq_Hz= (6800000000-10e6/2), _3LoOffsetMidFreq_Hz = 1700000000},
                new DoubleDownConversionSettings(){ _1MixEnable =  false, _2MixHighSide = true , _3MixEnable =  true , _2IF =  IfFrequencies._1400MHz
                                                    , _1LoFreq_Hz =  6.8e9 , _3LoFreq_Hz =   1.7e9, _1LoOffsetMidFreq_Hz= (6800000000-10e6/2), _3LoOffsetMidFreq_Hz = 1700000000},
            };
        }
        /// <summary>
        /// Labels four second-LO filter positions by frequency span with values 0 to 3.
        /// Get2ndFilterFromFreq returns the inherited _2LoFilter type instead of this enum.
        /// </summary>
        internal enum _2LoFilter_Cannon2 : int
        {
            _300MHz = 0,
            _1000_1500MHz = 1,
            _1500_3000MHz = 2,
            _3000_4000MHz = 3,
        }

        /// <summary>
        /// Any value other than the 1400 MHz or 2000 MHz enumeration falls to 300 MHz, including
        /// out-of-range integers.
        /// </summary>
        internal override double GetIfFrequenciesHz(int value)
        {
            switch (value)
            {
                case (int)IfFrequencies._1400MHz: return 1400e6;
                case (int)IfFrequencies._2000MHz: return 2000e6;
                default:
                    return 300e6;
            }
        }
        /// <summary>
        /// Thresholds are checked in ascending order: below 800 MHz gives range0, below the VCO-PLL
        /// minimum gives range1, below its maximum gives range2, and anything else gives range3.
        /// For example, 500 MHz gives range0. Range1 can only be returned if the VCO-PLL minimum is
        /// above 800 MHz.
        /// </summary>
        internal override _2LoFilter Get2ndFilterFromFreq(double _2LoFreq)
        {
            var ret = _2LoFilter.range0;
            var freqRange0Max = 800e6;
            if (_2LoFreq < freqRange0Max)
            {
                ret = _2LoFilter.range0;
            }
            else if (_2LoFreq < DOWNCONVERTOR_VCOPLL_DEFAULT_FREQ_MIN)
            {
                ret = _2LoFilter.range1;
            }
            else if (_2LoFreq < DOWNCONVERTOR_VCOPLL_DEFAULT_FREQ_MAX)
            {
                ret = _2LoFilter.range2;
            }
            else
            {
                ret = _2LoFilter.range3;
            }
            return ret;
        }
        /// <summary>
        /// Ignores the port flag and returns the same configuration every time.
        /// </summary>
        internal override TRxConfig GetTRxConfig(bool has4FullDuplexPorts)
        {
            return TRxConfig.CFG_C20;
        }
        /// <summary>
        /// Writes both VCO frequencies as its only side effect. The value used for the first VCO
        /// depends on the plan index and on CombineMode. centerFreq and outputIF only matter for
        /// plan indices 2 and 3 in combine mode.
        /// </summary>
        internal override void CombineTuning(int freqPlanIndex, int freqBandIndex, double centerFreq, double outputIF, double secondVcoFreq, CommonLOCntrl vcoControl)
        {
            var _1stLoSendToAgSA = freqPlanIndex;
            double combine2ndVcoFreq = 0;
            double combine1stVcoFreq = 0;
            double real2ndVcoFreq = 0;

            // Plans 2 and 3 are the two entries with the first mixer enabled.
            if (_1stLoSendToAgSA == 2 || _1stLoSendToAgSA == 3)
            {
                if (vcoControl.CombineMode)
                {
                    // Rounds to the nearest 2.5 MHz step: 1001.3 MHz / 2.5 MHz = 400.52, plus 0.5
                    // and floored gives 401, which is 1002.5 MHz. The rounded value, not the
                    // requested one, feeds the first/third LO computation.
                    real2ndVcoFreq = Math.Floor((secondVcoFreq) / 2.5e6 + 0.5) * 2.5e6;
                    var _2ndBinMode_3Lo = DownConverterSubModule.Get13LOFrequency(_1stLoSendToAgSA, centerFreq, real2ndVcoFreq, Math.Abs(outputIF));
                    if (_1stLoSendToAgSA == 2 || _1stLoSendToAgSA == 3)
                    {
                        // The first VCO runs at half of the frequency returned by
                        // Get13LOFrequency.
                        combine1stVcoFreq = (_2ndBinMode_3Lo) / 2;
                    }
                    else if (_1stLoSendToAgSA == 7 || _1stLoSendToAgSA == 6)
                    {
                        combine1stVcoFreq = _2ndBinMode_3Lo * 2;
                    }
                    combine2ndVcoFreq = real2ndVcoFreq;
                }
                else
                {
                    // Outside combine mode the first VCO is fixed at 3.4 GHz and the second VCO is
                    // left unrounded.
                    combine2ndVcoFreq = (secondVcoFreq);
                    combine1stVcoFreq = 3400 * 1e6;
                }
            }
            else
            {
                // All other plans always fix the first VCO at 3.4 GHz and only round the second
                // VCO in combine mode.
                if (vcoControl.CombineMode)
                {
                    real2ndVcoFreq = Math.Floor((secondVcoFreq) / 2.5e6 + 0.5) * 2.5e6;
                }
                else
                {
                    real2ndVcoFreq = (secondVcoFreq);
                }

                combine2ndVcoFreq = real2ndVcoFreq;
                combine1stVcoFreq = 3400 * 1e6;
            }
            // Only the magnitude is programmed, so a negative frequency from the caller becomes
            // positive here.
            if (combine2ndVcoFreq < 0) combine2ndVcoFreq = -combine2ndVcoFreq;
            // In bands 0, 5 and 7, a second-VCO frequency on an exact 25 MHz multiple is moved up
            // 2.5 MHz. For example, 1000 MHz becomes 1002.5 MHz, while 1002.5 MHz is left alone.
            // The modulo test is exact, so it only fires for values that divide evenly, such as
            // the rounded ones above.
            switch (freqBandIndex)
            {
                case 0:
                case 5:
                case 7:
                    if (combine2ndVcoFreq % 25e6 == 0) combine2ndVcoFreq += 2.5e6;
                    break;
            }

            vcoControl.Vco1.VCOFrequency = combine1stVcoFreq;
            vcoControl.Vco2.VCOFrequency = combine2ndVcoFreq;

        }
        /// <summary>
        /// First opens the flash with default geometry across the two chip selects. Only if every
        /// chip is valid and passes its ID check does it build a second instance with an EEPROM
        /// region and return that one. Otherwise the first instance is returned as is.
        /// </summary>
        internal override AtmelFlash_CalData CreateCalDataFileSystem(
            CommonModule ParentModule,
            object lockObject,
            IBitField RFFlashPageSize,
            IBitField flashError,
            Reg32T<SlugFlashCmdBF> flashCmdReg,
            Reg32 flashLockReg,
            Reg32 flashSpiAddrReg
            )
        {
            uint[] flashglist = new uint[] { 0x04 /*"A"*/, 0x01 /*"B"*/ };

            var flashdata = new AtmelFlash_CalData(flashSpiAddrReg, flashglist, RFFlashPageSize, true, ParentModule, flashError, flashCmdReg, flashLockReg, lockObject);

            if (flashdata.AllFlashValid && flashdata.CheckAllFlashID)
            {
                var eepromBaseAddrOfRf_B = 0x800000;
                var eepromMaskOfRf_B = 0x40000;
                var eepromSizeOfRf_B = 0x20;
                // The base and size scale with the chip count: 0x800000 × 2 = 0x1000000 and 0x20 ×
                // 2 = 0x40. The mask is not scaled.
                flashdata = new AtmelFlash_CalData(0x100u, (uint)(eepromBaseAddrOfRf_B * flashglist.Length), (uint)eepromMaskOfRf_B, (uint)(eepromSizeOfRf_B * flashglist.Length), flashSpiAddrReg, flashglist, RFFlashPageSize, true, ParentModule, flashError, flashCmdReg, flashLockReg, lockObject);
            }

            var x = flashdata.AllFlashValid;
            return flashdata;
        }
        /// <summary>
        /// Always returns outputIF unchanged and ignores the shift flags and ifOutputOffset. Its
        /// only effect is the out value. With useShiftedForCal and an output IF of ±275 MHz, the
        /// shift is 25 MHz, or −25 MHz when spectralInversion is set.
        /// </summary>
        internal override double UpdateOutputIFOffset(bool needShiftIF, bool useShiftedForCal, bool needNFShift, bool spectralInversion, double outputIF, double ifOutputOffset, out double rfCenterFrequencyShiftForCal)
        {
            rfCenterFrequencyShiftForCal = 0;
            if (useShiftedForCal)
            {
                rfCenterFrequencyShiftForCal = 300e6 - Math.Abs(outputIF);
                rfCenterFrequencyShiftForCal *= (spectralInversion ? -1 : 1);
            }
            return outputIF;
        }
        /// <summary>
        /// Negates the calibration shift, so a 25 MHz shift puts the normalization point at −25
        /// MHz.
        /// </summary>
        internal override double GetRfResponseNormPoint(double rfCenterFrequencyShiftForCal, bool needshiftIF)
        {
            return -rfCenterFrequencyShiftForCal;
        }
        /// <summary>
        /// The IF slope is never shifted on this board, whatever the inputs.
        /// </summary>
        internal override double GetIFSlopeShiftFrequency(double rfCenterFrequencyShiftForCal, bool needNFshiftIF)
        {
            return 0;
        }
        internal override double GetIFSlopeDeltaFreq(double deltaFreq, bool needShiftIF)
        {
            return deltaFreq;
        }
        internal override double GetActualTargetGainFrequency(double centerfreq, double RfCenterFrequencyShiftForCal, bool needNFShiftIF)
        {
            return centerfreq;
        }
        /// <summary>
        /// Drops the sign, so a spectrally inverted −300 MHz IF reports gain at 300 MHz.
        /// </summary>
        internal override double GetActualIFGainFrequency(double ifOutCenterFrequency)
        {
            return Math.Abs(ifOutCenterFrequency);
        }

        /// <summary>
        /// Treats the response as spanning 200 MHz centred on 300 MHz, and takes a window of about
        /// bandwidth + 6 MHz around the middle sample. It divides that window by the middle sample
        /// and writes it back in place, centred on the index matching |defaultIF|. Everything left
        /// of the window is filled with the normalized left edge value and everything right of it
        /// with the right edge value. The input array itself is overwritten and returned.
        /// </summary>
        internal override Complex[] TruncateDataInBand(Complex[] response, double defaultIF, double bandwidth)
        {
            var _300mhzIfCenter = defaultIF;
            // Index of |defaultIF| within the 200 MHz span. With 1000 points and 275 MHz, (−25 /
            // 200 + 0.5) × 1000 = 375.
            var _1g7hzIfCenter = (int)Math.Round(response.Length * (((Math.Abs(_300mhzIfCenter) - 3e8) / 2e8) + 0.5));
            var _300mhzIfCenter_index = (int)Math.Round(response.Length * 0.5);

            var _300mhzIfGainRef = response[_300mhzIfCenter_index];

            // Half-width in samples. With 1000 points and 40 MHz bandwidth, ceil(1000 × 46e6 / 2e8
            // / 2) = 115, so the copied window runs from 385 to 615 (231 points).
            var _300mhzLeftBoundTruncateLength = (int)Math.Ceiling((response.Length * (bandwidth + 6e6) / 2e8) / 2);
            var _300mhzRightBoundTruncateLength = _300mhzLeftBoundTruncateLength;
            var _300mhzLeftBoundTruncateValuePointer = _300mhzIfCenter_index - _300mhzLeftBoundTruncateLength;
            var _300mhzRightBoundTruncateValuePointer = _300mhzIfCenter_index + _300mhzRightBoundTruncateLength;

            var _1g7hzLeftBoundTruncateValuePointer = _1g7hzIfCenter - _300mhzLeftBoundTruncateLength;
            var _1g7hzRightBoundTruncateValuePointer = _1g7hzIfCenter + _300mhzRightBoundTruncateLength;

            // Edge values are read before the array is overwritten. Both window ends and the
            // shifted window must fall inside the array, or indexing throws.
            var _300mhzLeftBoundTruncateValue = response[_300mhzLeftBoundTruncateValuePointer] / _300mhzIfGainRef;
            var _300mhzRightBoundTruncateValue = response[_300mhzRightBoundTruncateValuePointer] / _300mhzIfGainRef;

            var _300mhzTruncateData = new Complex[_300mhzLeftBoundTruncateLength * 2 + 1];
            // The window is copied out first because the writes below overlap the region being
            // read.
            Array.Copy(response, _300mhzLeftBoundTruncateValuePointer, _300mhzTruncateData, 0, _300mhzTruncateData.Length);

            var i = 0;
            var x = 0;
            // In the 275 MHz example, indices 0 to 259 receive the left edge value, 260 to 490 the
            // normalized window, and 491 to the end the right edge value. The counter x reaches
            // exactly the window length.
            while (i < _1g7hzLeftBoundTruncateValuePointer)
            {
                response[i++] = _300mhzLeftBoundTruncateValue;
            }
            while (i <= _1g7hzRightBoundTruncateValuePointer)
            {
                response[i++] = _300mhzTruncateData[x++] / _300mhzIfGainRef;
            }
            while (i < response.Length)
            {
                response[i++] = _300mhzRightBoundTruncateValue;
            }
            return response;
        }
        /// <summary>
        /// Returns a new configuration object on every call.
        /// </summary>
        internal override RxAlignConfigure CreateRxAlignConfiguration()
        {
            return new RxAlignConstantCannon();
        }
        /// <summary>
        /// Returns whether the high-side second bin is enabled. Automatic, and any mode not listed,
        /// gives false. LowSide gives true. HighSide gives false only inside 0.82–1.2, 3.2–3.31,
        /// 3.62–3.9 and 5.64–6.1 GHz, and true elsewhere. For example, HighSide at 1.0 GHz gives
        /// false and at 2 GHz gives true.
        /// </summary>
        internal override bool UpdataConverstionMode(Agilent.ModularInstruments.ConversionMode mode, double centerFrequency)
        {
            bool enableHiSide2ndstBin = false;
            switch (mode)
            {
                default:
                case Agilent.ModularInstruments.ConversionMode.Automatic:
                    enableHiSide2ndstBin = false;
                    break;
                case Agilent.ModularInstruments.ConversionMode.LowSide:
                    enableHiSide2ndstBin = true;
                    break;
                case Agilent.ModularInstruments.ConversionMode.HighSide:
                    {
                        // The 3.2–3.31 GHz and 3.62–3.9 GHz spans match band rows 6 and 8, where
                        // useSecondMixerHigh is false.
                        if (((centerFrequency >= 0.82e9) && (centerFrequency < 1.2e9)) ||
                            ((centerFrequency >= 3.2e9) && (centerFrequency < 3.31e9)) || ((centerFrequency >= 3.62e9) && (centerFrequency < 3.9e9)) || ((centerFrequency >= 5.64e9) && (centerFrequency < 6.1e9))
                            )
                        {
                            enableHiSide2ndstBin = false;
                        }
                        else
                        {
                            enableHiSide2ndstBin = true;
                        }
                    }
                    break;
            }
            return enableHiSide2ndstBin;
        }
    }
}
