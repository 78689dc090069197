/*
 * A down-converter variant that keeps the base-class defaults and then replaces the frequency
 * limits, the band table and the conversion plan table. Because the base constructor runs first,
 * its six-band table and its plans are built and then discarded here. Everything not reassigned,
 * such as the IF settings, VCO ranges, flash blocks and MaxCalibratedFrequency, is inherited.
 * Three overrides change behaviour: band 8 is clipped to band 7 without image protection, the TRx
 * configuration moves to the B22 family, and the align constants change.
 */
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver;
using Agilent.MimeVia.ModuleDriver.TRxModule.Common;
using Agilent.ModularInstruments;
using Agilent.ModularInstruments.Core.Flash;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Boards.DownConverter
{
    internal class HwDownConverter_3:HwDownConverterBase
    {
        
        public HwDownConverter_3()
            : base()
        {
            // Lowers the bottom limit from the base's 140 MHz to 75 MHz; the upper limit stays
            // 6080 MHz.
            FrequencyMin = 75E+06;
            FrequencyMax = 6080e+6;

            // Nine bands. The base's single 10 MHz to 1 GHz band is split at 600 MHz and 800 MHz,
            // keeping the same filter and register value; the third mixer is off only in the 600
            // to 800 MHz band. The last band, 5.69 to 6.1 GHz, overlaps band 7 (4.5 to 6.1 GHz)
            // and uses filter register value 145 instead of 25.
            ReceiverBandSettings = new ReceiverBandSettings[]
			{
				new ReceiverBandSettings(){         MinFreq_Hz = 10E+06   ,  MaxFreq_Hz = 600e+6      , FilterIndex = RfInputFilters._1000MHz, FilterRegValue = 36, useFirstMixer=false, useSecondMixerHigh=true, useThirdMixer=true, useThirdMixerLow=false      },
				new ReceiverBandSettings(){         MinFreq_Hz = 600e+6 ,  MaxFreq_Hz = 8.0e+8      , FilterIndex = RfInputFilters._1000MHz, FilterRegValue = 36, useFirstMixer=false, useSecondMixerHigh=true, useThirdMixer=false, useThirdMixerLow=false      },
				new ReceiverBandSettings(){         MinFreq_Hz =800e+6 ,  MaxFreq_Hz = 1E+09     , FilterIndex = RfInputFilters._1000MHz, FilterRegValue = 36, useFirstMixer=false, useSecondMixerHigh=true, useThirdMixer=true, useThirdMixerLow=false      },
				new ReceiverBandSettings(){         MinFreq_Hz = 1E+09    ,  MaxFreq_Hz = 2.11E+09    , FilterIndex = RfInputFilters._2000MHz, FilterRegValue = 222, useFirstMixer=false, useSecondMixerHigh=true, useThirdMixer=false, useThirdMixerLow=false     },
				new ReceiverBandSettings(){         MinFreq_Hz = 2.11E+09 ,  MaxFreq_Hz = 3.2E+09     , FilterIndex = RfInputFilters._3200MHz, FilterRegValue = 30, useFirstMixer=false, useSecondMixerHigh=false, useThirdMixer=false, useThirdMixerLow=false    },
				new ReceiverBandSettings(){         MinFreq_Hz = 3.2E+09  ,  MaxFreq_Hz = 3.9E+09     , FilterIndex = RfInputFilters._3900MHz, FilterRegValue = 46, useFirstMixer=false, useSecondMixerHigh=false, useThirdMixer=true, useThirdMixerLow=false      },
                new ReceiverBandSettings(){         MinFreq_Hz = 3.9E+09  ,  MaxFreq_Hz = 4.5E+09     , FilterIndex = RfInputFilters._4500MHz, FilterRegValue = 211, useFirstMixer=true, useSecondMixerHigh=false, useThirdMixer=false, useThirdMixerLow=false      },
                new ReceiverBandSettings(){         MinFreq_Hz = 4.5E+09  ,  MaxFreq_Hz = 6.1E+09     , FilterIndex = RfInputFilters._6000MHz, FilterRegValue = 25, useFirstMixer=true, useSecondMixerHigh=true, useThirdMixer=false, useThirdMixerLow=false      },
				new ReceiverBandSettings(){         MinFreq_Hz = 5.69E+09  ,  MaxFreq_Hz = 6.1E+09     , FilterIndex = RfInputFilters._6000MHz, FilterRegValue = 145, useFirstMixer=true, useSecondMixerHigh=true, useThirdMixer=false, useThirdMixerLow=false      },
			};

            // Recomputed because the table was replaced after the base constructor set this; it is
            // now {0, 8}, so the overlapping band 8 is part of the normal range.
            BandIndexRangeNormal = new int[] { 0, ReceiverBandSettings.Length - 1 };
            BandIndexRangeNF = null;
            BandIndexRangeGPSA = null;

            // Same plans as the base except that plans 6 and 7 use a 1700 MHz third-LO offset mid
            // frequency instead of 1697.5 MHz; plans 4 and 5 stay default-constructed.
            DoubleDownConversionPlan = new DoubleDownConversionSettings[8];

            DoubleDownConversionPlan[0] = new DoubleDownConversionSettings()
            {
                _1MixEnable = false,
                _2MixHighSide = false,
                _3MixEnable = false,
                _2IF = IfFrequencies.Low,
                _1LoFreq_Hz = 6800E+06,
                _3LoFreq_Hz = 1700E+06,
                _1LoOffsetMidFreq_Hz = 6795E+06,
                _3LoOffsetMidFreq_Hz = 1697.5E+06
            };

            DoubleDownConversionPlan[1] = new DoubleDownConversionSettings()
            {
                _1MixEnable = false,
                _2MixHighSide = true,
                _3MixEnable = false,
                _2IF = IfFrequencies.Low,
                _1LoFreq_Hz = 6800E+06,
                _3LoFreq_Hz = 1700E+06,
                _1LoOffsetMidFreq_Hz = 6795E+06,
                _3LoOffsetMidFreq_Hz = 1697.5E+06
            };

            DoubleDownConversionPlan[2] = new DoubleDownConversionSettings()
            {
                _1MixEnable = true,
                _2MixHighSide = false,
                _3MixEnable = false,
                _2IF = IfFrequencies.Low,
                _1LoFreq_Hz = 6800E+06,
                _3LoFreq_Hz = 1700E+06,
                _1LoOffsetMidFreq_Hz = 6795E+06,
                _3LoOffsetMidFreq_Hz = 1697.5E+06
            };

            DoubleDownConversionPlan[3] = new DoubleDownConversionSettings()
            {
                _1MixEnable = true,
                _2MixHighSide = false,
                _3MixEnable = false,
                _2IF = IfFrequencies.Low,
                _1LoFreq_Hz = 6800E+06,
                _3LoFreq_Hz = 1700E+06,
                _1LoOffsetMidFreq_Hz = 6795E+06,
                _3LoOffsetMidFreq_Hz = 1697.5E+06
            };

            DoubleDownConversionPlan[4] = new DoubleDownConversionSettings();

            DoubleDownConversionPlan[5] = new DoubleDownConversionSettings();

            DoubleDownConversionPlan[6] = new DoubleDownConversionSettings()
            {
                _1MixEnable = false,
                _2MixHighSide = false,
                _3MixEnable = true,
                _2IF = IfFrequencies.High,
                _1LoFreq_Hz = 6800E+06,
                _3LoFreq_Hz = 1700E+06,
                _1LoOffsetMidFreq_Hz = 6795E+06,
                _3LoOffsetMidFreq_Hz = 1700E+06
            };

            DoubleDownConversionPlan[7] = new DoubleDownConversionSettings()
            {
                _1MixEnable = false,
                _2MixHighSide = true,
                _3MixEnable = true,
                _2IF = IfFrequencies.High,
                _1LoFreq_Hz = 6800E+06,
                _3LoFreq_Hz = 1700E+06,
                _1LoOffsetMidFreq_Hz = 6795E+06,
                _3LoOffsetMidFreq_Hz = 1700E+06
            };




        }

        /// <summary>
        /// Only band 8 is affected. With imageProtection false it falls back to band 7, the wider
        /// 4.5 to 6.1 GHz band; with imageProtection true, or for any other band, the index is
        /// returned as given. For example, band 8 with false gives 7, and band 8 with true gives 8.
        /// </summary>
        internal override int GetClipImageProtectionBand(double freq, int band, bool imageProtection)
        {
            if (band == 8 && !imageProtection)
            {
                band = 7;
            }
            return band;
        }
        
        

        /// <summary>
        /// Same port test as the base, but it selects the B22 configurations.
        /// </summary>
        internal override TRxConfig GetTRxConfig(bool has4FullDuplexPorts)
        {
            if (has4FullDuplexPorts)
                return TRxConfig.CFG_B22_4FD;
            else
                return TRxConfig.CFG_B22_COMBO;
        }

        /// <summary>
        /// Runs from the base constructor through virtual dispatch, so RxAlignConstants already
        /// holds this variant's object before this class's constructor body starts.
        /// </summary>
        internal override RxAlignConfigure CreateRxAlignConfiguration()
        {
            return new RxAlignConstantBeagle();
        }
    }
}
