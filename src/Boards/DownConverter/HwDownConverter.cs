/*
 * Holds the fixed hardware description of a receiver down-converter board and the default
 * per-board behaviour that board variants override. The constructor fills the frequency limits,
 * the receiver band table, the eight-entry conversion plan table, the IF output settings and the
 * flash block numbers. It also creates the attenuator, the two VCO/PLL driver objects, the align
 * constants and the gain handler. The virtual methods map a plan index, band or frequency to
 * hardware choices such as spectral inversion, the second-LO filter range and the two VCO
 * frequencies, and apply the IF offset shifts used in calibration. Subclasses run this constructor
 * first and then replace whichever tables differ.
 */
using System;
using System.Collections.Generic;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver;
using Agilent.MimeVia.ModuleDriver.TRxModule.Common;
using Agilent.MimeVia.ModuleDriver.TRxModule.Modules.Cal.Receiver;
using Agilent.ModularInstruments;
using Agilent.ModularInstruments.Core.DspLib;
using Agilent.ModularInstruments.Core.Flash;
using Agilent.ModularInstruments.Core.Register;
using Agilent.ModularInstruments.Core.PhysDriver;
using Agilent.ModularInstruments.Core.Module;
using Agilent.ModularInstruments.Core.SysUtil;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Boards.DownConverter
{
    internal class HwDownConverterBase
    {


        /// <summary>
        /// Lower edge of the default VCO/PLL tuning range; Get2ndFilterFromFreq also uses it as the
        /// boundary between its range1 and range2.
        /// </summary>
        protected const double DOWNCONVERTOR_VCOPLL_DEFAULT_FREQ_MIN = 1500e6;//FL
        protected const double DOWNCONVERTOR_VCOPLL_DEFAULT_FREQ_MAX = 3000e6;//FU
        protected const double DOWNCONVERTOR_VCOPLL_DEFAULT_FREQ_STEP = 1e6;//Tuning

        /// <summary>
        /// One static array shared by the class. The constructor assigns it to
        /// RxVcoPllFrequencyRanges by reference, so every instance that keeps the default points at
        /// this same array, and a change to its elements is seen by all of them.
        /// </summary>
        protected static FrequencyRange4VcoTuning[] DefaultRxVcoPllFrequencyRanges = new FrequencyRange4VcoTuning[] { new FrequencyRange4VcoTuning(DOWNCONVERTOR_VCOPLL_DEFAULT_FREQ_MIN, DOWNCONVERTOR_VCOPLL_DEFAULT_FREQ_MAX, DOWNCONVERTOR_VCOPLL_DEFAULT_FREQ_STEP) };
        
        /// <summary>
        /// Pairs each IF output filter setting with its bandwidth in hertz: 40, 80 and 160 MHz.
        /// </summary>
        internal List<MappingBW> IFFilterDefs = new List<MappingBW>()
		{
				new MappingBW(){IFFilter = IfOutputFilters.OutputBW40 ,IFFilterHz = 40e6 },
			    new MappingBW(){IFFilter = IfOutputFilters.OutputBw80 ,IFFilterHz = 80e6 },
			    new MappingBW(){IFFilter = IfOutputFilters.OutputBw160 ,IFFilterHz = 160e6 },
		};

        /// <summary>
        /// Pairs the two second-IF choices with their frequencies, 300 MHz for Low and 1400 MHz for
        /// High; GetIfFrequenciesHz returns the same two values from an integer.
        /// </summary>
        internal List<MappingIfFreq> IFFreqDefs = new List<MappingIfFreq>(){ 
                 new MappingIfFreq(){IFFreq = IfFrequencies.Low ,IFFreqHz = 300e6 },
			    new MappingIfFreq(){IFFreq = IfFrequencies.High ,IFFreqHz = 1400e6 }
    };
        internal class MappingBW
        {
            internal IfOutputFilters IFFilter;
            internal double IFFilterHz;
        }
        internal class MappingIfFreq
        {
            internal IfFrequencies IFFreq;
            internal double IFFreqHz;
        }
        internal AbstractIFAttenuator IFAtt { get; set; }
        internal AbstractHMCBase FirstVco { get; set; }
        internal AbstractHMCBase SecondVco { get; set; }
        internal int[] _2IFFreqPathRegValue { get; set; }
        internal int[] _2IFHighIFPathRegValue { get; set; }
        internal int[] IfOutputFiltersRegValue { get; set; }
        internal double loopAdjust { get; set; }

        internal ReceiverBandSettings[] ReceiverBandSettings { get; set; }
        internal DoubleDownConversionSettings[] DoubleDownConversionPlan { get; set; }
        internal FlashBlocks FactoryBlockStart { get; set; }
        internal FlashBlocks FactoryBlockNum { get; set; }
        internal FlashBlocks BoardInfoPlugInBlockNum { get; set; }
        internal OutputIfFreq OutputIfFreq { get; set; }
        internal double FrequencyMin { get; set; }
        internal double FrequencyMax { get; set; }
        internal double MaxCalibratedFrequency { get; set; }
        internal FrequencyRange4VcoTuning[] RxVcoPllFrequencyRanges { get; set; }


        internal RxAlignConfigure RxAlignConstants { get; set; }
        internal IFeGainHandler FeGainHandler { get; set; }

        /// <summary>
        /// Each range is a two-element pair giving the first and last index into
        /// ReceiverBandSettings; null means no range is defined for that mode.
        /// </summary>
        internal int[] BandIndexRangeNormal { get; set; }
        internal int[] BandIndexRangeNF { get; set; }
        internal int[] BandIndexRangeGPSA { get; set; }

        public HwDownConverterBase()
        {
   
            IFAtt = new IFAttP15();
            FirstVco = new HMC704();
            SecondVco = new HMC830R();
            loopAdjust = 10;
           
            // Supported RF range of this board is 140 MHz to 6080 MHz, while the band table below
            // reaches from 10 MHz to 6.1 GHz.
            this.FrequencyMin = 140E6;
            this.FrequencyMax = 6080E6;

            FactoryBlockStart = 0;
            FactoryBlockNum = (FlashBlocks)31;
            BoardInfoPlugInBlockNum = (FlashBlocks)31;

            _2IFFreqPathRegValue = new int[] { 9, 6 };
            _2IFHighIFPathRegValue = new int[] { 1, 1, 2 };
            IfOutputFiltersRegValue = new int[] { 7, 2, 8, 13 };
            // Every bandwidth setting centres the output IF at 300 MHz except the 15 MHz setting,
            // which uses 326 MHz; the second IF is the Low 300 MHz choice.
            OutputIfFreq = new OutputIfFreq()
            {
                bw160_OutputIfFreq_Hz = 300e6,
                bw80_OutputIfFreq_Hz = 300e6,
                bw40_OutputIfFreq_Hz = 300e6,
                bw15_OutputIfFreq_Hz = 326e6,
                _2stIF = IfFrequencies.Low
            };
            
             
         
            // Six contiguous bands from 10 MHz to 6.1 GHz. Each band's MaxFreq_Hz equals the next
            // band's MinFreq_Hz, and the flags choose which mixers carry the signal in that band.
            ReceiverBandSettings = new ReceiverBandSettings[]
			{
				new ReceiverBandSettings(){         MinFreq_Hz = 10E+06   ,  MaxFreq_Hz = 1E+09      , FilterIndex = RfInputFilters._1000MHz, FilterRegValue = 36, useFirstMixer=false, useSecondMixerHigh=true, useThirdMixer=true, useThirdMixerLow=false      },
				new ReceiverBandSettings(){         MinFreq_Hz = 1E+09    ,  MaxFreq_Hz = 2.11E+09    , FilterIndex = RfInputFilters._2000MHz, FilterRegValue = 222, useFirstMixer=false, useSecondMixerHigh=true, useThirdMixer=false, useThirdMixerLow=false     },
				new ReceiverBandSettings(){         MinFreq_Hz = 2.11E+09 ,  MaxFreq_Hz = 3.2E+09     , FilterIndex = RfInputFilters._3200MHz, FilterRegValue = 30, useFirstMixer=false, useSecondMixerHigh=false, useThirdMixer=false, useThirdMixerLow=false    },
				new ReceiverBandSettings(){         MinFreq_Hz = 3.2E+09  ,  MaxFreq_Hz = 3.9E+09     , FilterIndex = RfInputFilters._3900MHz, FilterRegValue = 46, useFirstMixer=false, useSecondMixerHigh=false, useThirdMixer=true, useThirdMixerLow=false      },
                new ReceiverBandSettings(){         MinFreq_Hz = 3.9E+09  ,  MaxFreq_Hz = 4.5E+09     , FilterIndex = RfInputFilters._4500MHz, FilterRegValue = 211, useFirstMixer=true, useSecondMixerHigh=false, useThirdMixer=false, useThirdMixerLow=false      },
                new ReceiverBandSettings(){         MinFreq_Hz = 4.5E+09  ,  MaxFreq_Hz = 6.1E+09     , FilterIndex = RfInputFilters._6000MHz, FilterRegValue = 25, useFirstMixer=true, useSecondMixerHigh=true, useThirdMixer=false, useThirdMixerLow=false      },
			};

            // Computed from the table length at this moment, giving {0, 5}, so a subclass that
            // replaces ReceiverBandSettings must set this again.
            BandIndexRangeNormal = new int[] { 0, ReceiverBandSettings.Length - 1 };
            BandIndexRangeNF = null;
            BandIndexRangeGPSA = null;


            // Eight entries, matching the plan indexes 0 to 7 handled by GetSpectralInversion.
            // Plans 4 and 5 are left as default-constructed settings, and only plans 6 and 7
            // enable the third mixer and use the High 1400 MHz second IF.
            DoubleDownConversionPlan = new DoubleDownConversionSettings[8];
            DoubleDownConversionPlan[0] = new DoubleDownConversionSettings(){
				_1MixEnable = false ,
                _2MixHighSide = false,
				_3MixEnable = false ,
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
				    _3LoOffsetMidFreq_Hz = 1697.5E+06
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
				    _3LoOffsetMidFreq_Hz = 1697.5E+06
			};
            // Calibration is held to 6 GHz, below the 6080 MHz FrequencyMax.
            MaxCalibratedFrequency = 6e9;
        

            RxVcoPllFrequencyRanges = DefaultRxVcoPllFrequencyRanges;

            // CreateRxAlignConfiguration is virtual and called from this constructor, so a
            // subclass override runs before that subclass's own constructor body and must not rely
            // on fields set there.
            RxAlignConstants = CreateRxAlignConfiguration();
            FeGainHandler = new FeGainDataComputationGeneric();
        }

        internal enum _2LoFilter_Default
        { 
             _300MHz = 0,
             _1000_1500MHz = 1, 
             _1500_2200MHz = 2,
             _2000_3000MHz = 3,       
        }

        /// <summary>
        /// Maps an integer to an IF frequency: 1 gives 1400 MHz, and any other value, including 0
        /// or a negative number, gives 300 MHz.
        /// </summary>
        internal virtual double GetIfFrequenciesHz(int value) 
        {
            return value == 1 ? 1400e6 : 300e6; 
        }
        /// <summary>
        /// Plans 1, 2, 5 and 6 report an inverted spectrum; plans 0, 3, 4 and 7, and any index
        /// outside 0 to 7, report none.
        /// </summary>
        internal virtual bool GetSpectralInversion(int RfFreqPlanIndex)
        {
            switch (RfFreqPlanIndex)
            {
                case 7: return false;
                case 1: return true;
                case 0: return false;
                case 6: return true;
                case 2: return true;
                case 3: return false;
                case 5: return true;
                case 4: return false; 
                default: return false;
            }
        }
        /// <summary>
        /// Base boards do no clipping: the band index comes back unchanged whatever the frequency
        /// or image-protection flag.
        /// </summary>
        internal virtual int GetClipImageProtectionBand(double freq, int band, bool imageProtection)
        { 
            return band;
        }
       
        /// <summary>
        /// Picks the second-LO filter range by thresholds: below 995 MHz gives range0, below 1500
        /// MHz range1, below 2200 MHz range2, and anything else range3. For example, 1600 MHz is
        /// not below 1500 MHz but is below 2200 MHz, so it gives range2; a value exactly on a
        /// threshold falls into the higher range.
        /// </summary>
        internal virtual _2LoFilter Get2ndFilterFromFreq(double _2LoFreq)
        {
            _2LoFilter currentFilter = _2LoFilter.range0;

            double threshold = 995e6;
            if (_2LoFreq < threshold) currentFilter = _2LoFilter.range0;
            else if (_2LoFreq < DOWNCONVERTOR_VCOPLL_DEFAULT_FREQ_MIN) currentFilter = _2LoFilter.range1;
            else if (_2LoFreq < 2200e6) currentFilter = _2LoFilter.range2;
            else currentFilter = _2LoFilter.range3;
            return currentFilter;
        }
        /// <summary>
        /// Selects the B20 configuration: the 4FD variant when four full-duplex ports are present,
        /// and COMBO otherwise.
        /// </summary>
        internal virtual TRxConfig GetTRxConfig(bool has4FullDuplexPorts)
        {
            if (has4FullDuplexPorts)
                return TRxConfig.CFG_B20_4FD;
            else
                return TRxConfig.CFG_B20_COMBO;
        }

        /// <summary>
        /// Chooses both VCO frequencies for a plan and writes them to vcoControl at the end. Plans
        /// 0, 1, 5, 6 and 7 keep the first VCO at 3.4 GHz and let the second VCO carry the tuning.
        /// Other plans in combine mode derive the first VCO from the LO frequency returned by
        /// DownConverterSubModule.Get13LOFrequency.
        /// </summary>
        internal virtual void CombineTuning(int freqPlanIndex, int freqBandIndex, double centerFreq, double outputIF, double secondVcoFreq, CommonLOCntrl vcoControl)
        {
            int FreqPlanIndex = freqPlanIndex;

            double vco2 = 0;
            double vco1 = 0;

            switch (FreqPlanIndex)
            { 
                case 0:
                case 1:
                case 5:
                case 6:
                case 7:
                    {
                        //in fplan1: vco2 stays fixed and vco1 applies frequency
                        if (vcoControl.CombineMode)
                        {
                            // Rounds to the nearest 2.5 MHz multiple. For 2001.3 MHz: 2001.3 / 2.5
                            // = 800.52, plus 0.5 is 801.02, floored to 801, times 2.5 gives 2002.5
                            // MHz.
                            vco2 = Math.Floor(secondVcoFreq / 2.5e6 + 0.5) * 2.5e6;
                        }
                          else
                        {
                            vco2 = secondVcoFreq;
                        }
                        vco1 = 3.4e9; //max vco frequency to avoid output limiter error
                    }
                    break;
                default:
                    {
                        if (vcoControl.CombineMode)
                        {
                            vco2 = Math.Floor(secondVcoFreq / 2.5e6 + 0.5) * 2.5e6;

                            // The magnitude of outputIF is passed, so a negative output IF is
                            // treated the same as its positive value.
                            double LO3Freq = DownConverterSubModule.Get13LOFrequency(FreqPlanIndex, centerFreq, vco2, Math.Abs(outputIF));
                            if (FreqPlanIndex == 2 || FreqPlanIndex == 3)
                            {
                                // For plans 2 and 3 the first VCO runs at half the computed LO;
                                // for example, a 6800 MHz LO gives 3400 MHz.
                                vco1 = LO3Freq / 2;
                            }
                            else if (FreqPlanIndex == 7 || FreqPlanIndex == 6)
                            {
                                vco1 = LO3Freq * 2;
                            }
                        }
                        else
                        {
                            // Outside combine mode, the requested second VCO frequency is used
                            // unrounded and the first VCO is set to 3.4 GHz, as in the fixed
                            // plans.
                            vco2 = secondVcoFreq;
                            vco1 = 3.4e9;
                        }
                    }
                    break;        
            }
            vcoControl.Vco1.VCOFrequency = vco1;
            vcoControl.Vco2.VCOFrequency = vco2;
        }

        /// <summary>
        /// The base returns null, so only a subclass override supplies a calibration-data file
        /// system.
        /// </summary>
        internal virtual AtmelFlash_CalData CreateCalDataFileSystem(CommonModule ParentModule, object lockObject, IBitField RFFlashPageSize, IBitField flashError, Reg32T<SlugFlashCmdBF> flashCmdReg, Reg32 flashLockReg, Reg32 flashSpiAddrReg)
        {
            return null;
        }

        /// <summary>
        /// When needShiftIF is set, the output IF is moved by ifOutputOffset. If useShiftedForCal
        /// is also set, the RF calibration shift is the offset, positive when the spectrum is
        /// inverted and negative otherwise. For example, outputIF 300 MHz, offset 2 MHz, no
        /// inversion and useShiftedForCal give 302 MHz and a shift of -2 MHz. Without needShiftIF,
        /// the IF comes back unchanged and the shift is 0.
        /// </summary>
        internal virtual double UpdateOutputIFOffset(bool needShiftIF, bool useShiftedForCal, bool needNFShift, bool spectralInversion, double outputIF, double ifOutputOffset, out double rfCenterFrequencyShiftForCal)
        {

            // Assigned first because the out parameter must be set on every path.
            rfCenterFrequencyShiftForCal = 0;
            if (needShiftIF)
            {
                if (useShiftedForCal)
                {
                        rfCenterFrequencyShiftForCal = ifOutputOffset * (spectralInversion ? 1 : -1);
                     
                }

                outputIF += ifOutputOffset;
            }
            return outputIF;
        }
        /// <summary>
        /// Base boards use 0 as the normalization point whatever shift is passed.
        /// </summary>
        internal virtual double GetRfResponseNormPoint(double rfCenterFrequencyShiftForCal, bool needshiftIF)
        {
            return 0;
        }
        /// <summary>
        /// Returns the calibration shift unchanged; the NF flag has no effect here.
        /// </summary>
        internal virtual double GetIFSlopeShiftFrequency(double rfCenterFrequencyShiftForCal, bool needNFshiftIF)
        {
            return rfCenterFrequencyShiftForCal;
        }
        /// <summary>
        /// Base boards apply no slope delta and return 0 for any input.
        /// </summary>
        internal virtual double GetIFSlopeDeltaFreq(double deltaFreq, bool needShiftIF)
        {
            return 0;
        }
        /// <summary>
        /// Adds the calibration shift to the centre: a 1 GHz centre with a -2 MHz shift from
        /// UpdateOutputIFOffset gives 998 MHz.
        /// </summary>
        internal virtual double GetActualTargetGainFrequency(double centerfreq, double RfCenterFrequencyShiftForCal, bool needNFShiftIF)
        {
            return centerfreq + RfCenterFrequencyShiftForCal;
        }
        /// <summary>
        /// Always reports 300 MHz, ignoring the argument.
        /// </summary>
        internal virtual double GetActualIFGainFrequency(double ifOutCenterFrequency)
        {

            return 300E+06;
        }

        /// <summary>
        /// Normalizes a response in place to its value at the IF bin and flattens it outside the
        /// band; the array passed in is the one returned. The array is taken to span 200 MHz
        /// centred on 300 MHz, so the IF bin is found from its offset from 300 MHz.
        /// </summary>
        internal virtual Complex[] TruncateDataInBand(Complex[] response, double defaultIF, double bandwidth)
        { 
                double ifFrequency = defaultIF;
                // For 1024 points and a 300 MHz IF this is round(1024 × 0.5) = 512, the middle
                // bin. The magnitude of defaultIF is used, so its sign does not matter.
                int index = (int)System.Math.Round(response.Length * ((System.Math.Abs(ifFrequency) - 300e6) / 200e6 + 0.5));
                Complex c0dB = response[index];

                // Half-width in bins of the bandwidth plus 4 MHz. With 1024 points and 40 MHz:
                // ceil(1024 × 44e6 / 200e6 / 2) = ceil(112.64) = 113, so bins 399 to 625 are kept.
                // index ± delta must lie inside the array, or the indexing below throws.
                int delta = (int)Math.Ceiling((double)response.Length * (bandwidth + 4e6) / 200e6 / 2);
                int startIndex = index - delta;
                int stopIndex = index + delta;
                // The edge values are normalized before the loops run, so bins outside the band
                // are filled with normalized edge values rather than raw data.
                Complex start = response[startIndex] / c0dB;
                Complex stop = response[stopIndex] / c0dB;
                int freqIndex = 0;
                while (freqIndex < startIndex)
                    response[freqIndex++] = start;

                // Divides each in-band bin by the centre value, which turns the centre bin into
                // unity gain.
                while (freqIndex <= stopIndex)
                    response[freqIndex++] /= c0dB;

                while (freqIndex < response.Length)
                    response[freqIndex++] = stop;
                return response;
         }
        /// <summary>
        /// Base boards use the P1 align constants; HwDownConverter_3 overrides this.
        /// </summary>
        internal virtual RxAlignConfigure CreateRxAlignConfiguration()
        {
            return new RxAlignConstantBeagleP1();
        }

        /// <summary>
        /// Base boards need no frequency shift in NF mode.
        /// </summary>
        internal virtual bool NeedShiftFreqInNF(DownConverterSubModule dc)
        {
            return false;
        }
        /// <summary>
        /// Returns false for every mode and frequency unless a subclass overrides it.
        /// </summary>
        internal virtual bool UpdataConverstionMode(ModularInstruments.ConversionMode mode, double centerFrequency)
        {
            return false;
        }
        /// <summary>
        /// Reported as false, consistent with BandIndexRangeGPSA being null.
        /// </summary>
        internal virtual bool IsGPSASurpported
        {
            get { return false; }
        }

    }
}
