/*
 * Extends the HwDownConverter_12 board with a 20-row band table. Rows 0 to 11 repeat the parent's
 * normal bands, and rows 12 to 19 form a second set reserved for GPSA use. The constructor records
 * both index ranges and creates a GPSA gain handler. CreateRxAlignConfiguration builds an
 * alignment configuration from the same start row of 12. The board also lowers the first second-LO
 * filter threshold to 600 MHz and reports GPSA support. Its conversion-mode logic repeats the
 * parent's.
 */
namespace Agilent.MimeVia.ModuleDriver.TRxModule.Boards.DownConverter
{
    using Agilent.ModularInstruments.Core.DspLib;
    using Agilent.ModularInstruments.Core.Flash;
    using Agilent.ModularInstruments.Core.Module;
    using Agilent.ModularInstruments.Core.Register;
    using Agilent.MimeVia.ModuleDriver.TRxModule.Boards;
    using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver;
    using Agilent.MimeVia.ModuleDriver.TRxModule.Common;
    using Agilent.MimeVia.ModuleDriver.TRxModule.Modules.Cal.Receiver;

    class HwDownConverter_13 : HwDownConverter_12
    {
        /// <summary>
        /// Fixed at −1, consistent with BandIndexRangeNF being set to null in the constructor.
        /// </summary>
        internal int NoiseFigureStartBand
        {
            get { return -1; }
        }
        /// <summary>
        /// Index of the first GPSA row. It must stay equal to the lower bound of BandIndexRangeGPSA
        /// if the table changes.
        /// </summary>
        internal int GPSAStartBand
        {
            get { return 12; }
        }
        /// <summary>
        /// Equals the number of rows, one past the last index of 19. It is passed as the end value
        /// to the GPSA gain handler.
        /// </summary>
        internal int TotalEndBand
        {
            get { return 20; }
        }

        public HwDownConverter_13()
            : base()
        {
            this.MaxCalibratedFrequency = 6.08e9;
            // Each GPSA row from index 12 onward flips useSecondMixerHigh relative to the normal
            // row with the same start frequency. For example, row 12 is false where row 0 is true,
            // and row 16 is true where row 5 is false. The GPSA set has no rows for 820–1000 MHz,
            // 3.2–3.31 GHz, 3.62–3.9 GHz or 5.64–6.1 GHz; HighSide mode in UpdataConverstionMode
            // returns false across these spans, and across 1.0–1.2 GHz as well.
            ReceiverBandSettings[] _AgSA_160MHz_FULL = new ReceiverBandSettings[] {  
                new ReceiverBandSettings(){MinFreq_Hz =    10000000 , MaxFreq_Hz =   230000000  ,FilterIndex = RfInputFilters._1000MHz ,FilterRegValue = 0x24, useFirstMixer = false  , useSecondMixerHigh = true   , useThirdMixer=true  , useThirdMixerLow = true},
                new ReceiverBandSettings(){MinFreq_Hz =   230000000  , MaxFreq_Hz =   510000000     ,FilterIndex = RfInputFilters._1000MHz ,FilterRegValue = 0x24, useFirstMixer = false  , useSecondMixerHigh = true   , useThirdMixer=true  , useThirdMixerLow = false},
                new ReceiverBandSettings(){MinFreq_Hz =   510000000  , MaxFreq_Hz =   820000000     ,FilterIndex = RfInputFilters._1000MHz ,FilterRegValue = 0x24, useFirstMixer = false  , useSecondMixerHigh = true   , useThirdMixer=true  , useThirdMixerLow = true},
                new ReceiverBandSettings(){MinFreq_Hz =   820000000  , MaxFreq_Hz =   1000000000    ,FilterIndex = RfInputFilters._1000MHz ,FilterRegValue = 0x24, useFirstMixer = false  , useSecondMixerHigh = true   , useThirdMixer=true  , useThirdMixerLow = false},
                new ReceiverBandSettings(){MinFreq_Hz =   1000000000 , MaxFreq_Hz =   2110000000   ,FilterIndex = RfInputFilters._2000MHz ,FilterRegValue = 0xde, useFirstMixer = false  , useSecondMixerHigh = true   , useThirdMixer=false  , useThirdMixerLow = false},
                new ReceiverBandSettings(){MinFreq_Hz =   2110000000 , MaxFreq_Hz =   3200000000   ,FilterIndex = RfInputFilters._3200MHz ,FilterRegValue = 0x1e, useFirstMixer = false  , useSecondMixerHigh = false   , useThirdMixer=false  , useThirdMixerLow = false},
                new ReceiverBandSettings(){MinFreq_Hz =   3200000000 , MaxFreq_Hz =   3310000000   ,FilterIndex = RfInputFilters._3900MHz ,FilterRegValue = 0x2e, useFirstMixer = false  , useSecondMixerHigh = false   , useThirdMixer=true  , useThirdMixerLow = false},
                new ReceiverBandSettings(){MinFreq_Hz =   3310000000 , MaxFreq_Hz =   3620000000   ,FilterIndex = RfInputFilters._3900MHz ,FilterRegValue = 0x2e, useFirstMixer = false  , useSecondMixerHigh = true   , useThirdMixer=false  , useThirdMixerLow = false}, 
                new ReceiverBandSettings(){MinFreq_Hz =   3620000000 , MaxFreq_Hz =   3900000000   ,FilterIndex = RfInputFilters._3900MHz ,FilterRegValue = 0x2e, useFirstMixer = false  , useSecondMixerHigh = false   , useThirdMixer=true  , useThirdMixerLow = false},
                new ReceiverBandSettings(){MinFreq_Hz =   3900000000 , MaxFreq_Hz =   4500000000   ,FilterIndex = RfInputFilters._4500MHz ,FilterRegValue = 0xd3, useFirstMixer = true  , useSecondMixerHigh = false  , useThirdMixer=false , useThirdMixerLow = false},
                new ReceiverBandSettings(){MinFreq_Hz =   4500000000 , MaxFreq_Hz =   6100000000   ,FilterIndex = RfInputFilters._6000MHz ,FilterRegValue = 0x19, useFirstMixer = true  , useSecondMixerHigh = true   , useThirdMixer=false , useThirdMixerLow = false},
                new ReceiverBandSettings(){MinFreq_Hz =   5650000000 , MaxFreq_Hz =   6100000000   ,FilterIndex = RfInputFilters._6000MHz ,FilterRegValue = 0x91, useFirstMixer = true  , useSecondMixerHigh = true   , useThirdMixer=false , useThirdMixerLow = false},

                new ReceiverBandSettings(){MinFreq_Hz =    10000000 , MaxFreq_Hz =   230000000  ,FilterIndex = RfInputFilters._1000MHz ,FilterRegValue = 0x24, useFirstMixer = false  , useSecondMixerHigh = false   , useThirdMixer=true  , useThirdMixerLow = true},
                new ReceiverBandSettings(){MinFreq_Hz =   230000000  , MaxFreq_Hz =   510000000     ,FilterIndex = RfInputFilters._1000MHz ,FilterRegValue = 0x24, useFirstMixer = false  , useSecondMixerHigh = false   , useThirdMixer=true  , useThirdMixerLow = false},
                new ReceiverBandSettings(){MinFreq_Hz =   510000000  , MaxFreq_Hz =   820000000     ,FilterIndex = RfInputFilters._1000MHz ,FilterRegValue = 0x24, useFirstMixer = false  , useSecondMixerHigh = false   , useThirdMixer=true  , useThirdMixerLow = true},

                new ReceiverBandSettings(){MinFreq_Hz =   1000000000 , MaxFreq_Hz =   2110000000   ,FilterIndex = RfInputFilters._2000MHz ,FilterRegValue = 0xde, useFirstMixer = false  , useSecondMixerHigh = false   , useThirdMixer=false  , useThirdMixerLow = false},
                new ReceiverBandSettings(){MinFreq_Hz =   2110000000 , MaxFreq_Hz =   3200000000   ,FilterIndex = RfInputFilters._3200MHz ,FilterRegValue = 0x1e, useFirstMixer = false  , useSecondMixerHigh = true   , useThirdMixer=false  , useThirdMixerLow = false},

                new ReceiverBandSettings(){MinFreq_Hz =   3310000000 , MaxFreq_Hz =   3620000000   ,FilterIndex = RfInputFilters._3900MHz ,FilterRegValue = 0x2e, useFirstMixer = false  , useSecondMixerHigh = false   , useThirdMixer=false , useThirdMixerLow = false},

                new ReceiverBandSettings(){MinFreq_Hz =   3900000000 , MaxFreq_Hz =   4500000000   ,FilterIndex = RfInputFilters._4500MHz ,FilterRegValue = 0xd3, useFirstMixer = true  , useSecondMixerHigh = true  , useThirdMixer=false , useThirdMixerLow = false},

                new ReceiverBandSettings(){MinFreq_Hz =   4500000000 , MaxFreq_Hz =   5640000000   ,FilterIndex = RfInputFilters._6000MHz ,FilterRegValue = 0x19, useFirstMixer = true  , useSecondMixerHigh = false   , useThirdMixer=false , useThirdMixerLow = false},
            };

            this.ReceiverBandSettings = _AgSA_160MHz_FULL;
            // The normal range is hard-coded at 0 to 11. Unlike the GPSA range, it does not follow
            // the array length, so inserting rows before index 12 requires updating it.
            this.BandIndexRangeNormal = new int[] { 0, 11 };
            this.BandIndexRangeNF = null;
            // Evaluates to 12 to 19 with the current table.
            this.BandIndexRangeGPSA = new int[] { 12,this.ReceiverBandSettings.Length-1};
            // Uses the same start row and end count as the properties above, so the gain handler
            // and the alignment configuration agree on where GPSA rows begin.
            FeGainHandler = new FeGainDataComputationGPSA(this.GPSAStartBand, this.TotalEndBand);
        }
        /// <summary>
        /// Ignores the port flag.
        /// </summary>
        internal override TRxConfig GetTRxConfig(bool has4FullDuplexPorts)
        {
            return TRxConfig.CFG_C20_13;
        }
        internal override RxAlignConfigure CreateRxAlignConfiguration()
        {
            // Passes the GPSA start row so that alignment can separate the two band sets.
            return new RxAlignConstantCannon213(GPSAStartBand);
        }

       /// <summary>
       /// Same mapping as the inherited method: Automatic false, LowSide true, HighSide false only
       /// inside the four listed spans.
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

        /// <summary>
        /// Identical to the parent's method except that the first threshold is 600 MHz instead of
        /// 800 MHz. For example, 700 MHz gives range1 here but range0 on the parent, provided the
        /// VCO-PLL minimum is above 700 MHz.
        /// </summary>
        internal override _2LoFilter Get2ndFilterFromFreq(double _2LoFreq)
        {
            var ret = _2LoFilter.range0;
            var freqRange0Max = 600e6;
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
        /// This is the only board in these classes that reports GPSA support, matching the non-null
        /// BandIndexRangeGPSA set in its constructor.
        /// </summary>
        internal override bool IsGPSASurpported
        {
            get
            {
                return true;
            }
        }
    }
}
