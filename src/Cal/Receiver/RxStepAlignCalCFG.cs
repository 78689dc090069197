/*
 * Holds the fixed receiver-alignment calibration settings for Beagle hardware. Each class
 * overrides a hook of a shared base (Create, Configure, Initialize or its constructor) and writes
 * constant values into fields or keyed tables the base holds. RxAlignConstantBeagle ties them
 * together: Initialize builds the IF, LO-nulling and IF-attenuation settings, then calls Creat for
 * the step-cal, IF-slope and RF-response parts. The sibling variants differ only in constants:
 * fixed attenuation index, pole/zero values, sweep start frequency, chirp setting and the
 * frequency-index file with its config set.
 */
using System.Collections.Generic;
using System;
using Agilent.MimeVia.ModuleDriver.TRxModule.Modules.Cal.Receiver;
using Agilent.MimeVia.ModuleDriver.TRxModule.Common;
using Agilent.ModularInstruments;
using Agilent.ModularInstruments.Core.DspLib;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio;
namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    /// <summary>
    /// Step-alignment attachment settings for the variant built by RxAlignConstantBeagle.Creat:
    /// fixed attenuation index 13, zero LO offsets for all three IF filters, a pole/zero pair per
    /// IF band and per-channel path flags.
    /// </summary>
    [Serializable]
    internal class BeagleStepAlignCalAttachConfige : StepAlignCalAttachConfig
    {        
        /// <summary>
        /// Writes into the inherited tables but allocates none of them, so each block runs only
        /// when the base has already created that table; a null table stays null and its defaults
        /// are skipped without an error.
        /// </summary>
        protected override void Create()
        {
            // The P1 variant below uses 8 here, and that is the only scalar in which the two
            // step-cal classes differ.
            mFixAttIndex = 13;
            mTargetRespponse = new BeagleTargetResponse();
            // All three IF output filters get the same entry with LoFrequencyOffSet set to 0, so
            // none of the filter paths shifts the LO during the step calibration.
            if (mIFBwCfg != null)
            {
                mIFBwCfg[IfOutputFilters.Flat] = new StepCalCfgIFBwFilterUnit { LoFrequencyOffSet = 0 };
                mIFBwCfg[IfOutputFilters.SlopeLowIf] = new StepCalCfgIFBwFilterUnit { LoFrequencyOffSet = 0 };                
                mIFBwCfg[IfOutputFilters.SlopeHighIf] = new StepCalCfgIFBwFilterUnit { LoFrequencyOffSet = 0 };                
            }
            if (mDefaultPoleZero != null)
            {
                // Each band gets three real poles and three real zeros. The first two pairs, 1
                // against 0.98 and 0.997 against 0.9971, are shared by both bands. The third pole
                // always equals the third zero, here 0.4.
                mDefaultPoleZero[IfFrequencies.Low] = new PoleZeroData
                {
                    Pole = new Complex[] { new Complex(1, 0), new Complex(0.997, 0), new Complex(0.4, 0) },
                    Zero = new Complex[] { new Complex(0.98, 0), new Complex(0.9971, 0), new Complex(0.4, 0) }
                };
                // Differs from the Low band only in the sign of the third pole and zero: -0.4
                // instead of 0.4.
                mDefaultPoleZero[IfFrequencies.High] = new PoleZeroData
                {
                    Pole = new Complex[] { new Complex(1, 0), new Complex(0.997, 0), new Complex(-0.4, 0) },
                    Zero = new Complex[] { new Complex(0.98, 0), new Complex(0.9971, 0), new Complex(-0.4, 0) }
                };
            }
            // Covers all six combinations of the two IF bands and three output filters. The first
            // StepCalPathAdditionalCFG argument is true only for the Flat filter; the second is
            // true for every channel.
            if (mPathAdditiionalCfg != null)
            {                
                // The channel variable is reassigned to a fresh IFChannel before each insert, so
                // every key in the table is its own instance.
                IRxIFChannel channel = new IFChannel(IfFrequencies.Low, IfOutputFilters.Flat); 
                mPathAdditiionalCfg[channel] = new StepCalPathAdditionalCFG(true, true);
                channel = new IFChannel(IfFrequencies.Low, IfOutputFilters.SlopeLowIf);
                mPathAdditiionalCfg[channel] = new StepCalPathAdditionalCFG(false, true);
                channel = new IFChannel(IfFrequencies.Low, IfOutputFilters.SlopeHighIf);
                mPathAdditiionalCfg[channel] = new StepCalPathAdditionalCFG(false, true);
                channel = new IFChannel(IfFrequencies.High, IfOutputFilters.Flat);
                mPathAdditiionalCfg[channel] = new StepCalPathAdditionalCFG(true, true);
                channel = new IFChannel(IfFrequencies.High, IfOutputFilters.SlopeLowIf);
                mPathAdditiionalCfg[channel] = new StepCalPathAdditionalCFG(false, true);
                channel = new IFChannel(IfFrequencies.High, IfOutputFilters.SlopeHighIf);
                mPathAdditiionalCfg[channel] = new StepCalPathAdditionalCFG(false, true);

            }
        }
    }
    /// <summary>
    /// P1 variant of the step-alignment settings: fixed attenuation index 8 and 0.7 as the third
    /// pole/zero. It leaves the per-channel path table untouched, so that table keeps whatever the
    /// base put in it.
    /// </summary>
    [Serializable]
    internal class BeagleP1StepAlignCalAttachConfige : StepAlignCalAttachConfig
    {
        protected override void Create()
        {
            mFixAttIndex = 8;
            mTargetRespponse = new BeagleTargetResponse();
            if (mIFBwCfg != null)
            {
                mIFBwCfg[IfOutputFilters.Flat] = new StepCalCfgIFBwFilterUnit { LoFrequencyOffSet = 0 };
                mIFBwCfg[IfOutputFilters.SlopeLowIf] = new StepCalCfgIFBwFilterUnit { LoFrequencyOffSet = 0 };
                mIFBwCfg[IfOutputFilters.SlopeHighIf] = new StepCalCfgIFBwFilterUnit { LoFrequencyOffSet = 0 };
            }
            if (mDefaultPoleZero != null)
            {
                // Unlike the non-P1 class, both bands use identical pole/zero sets here, with 0.7
                // as the third pole and the third zero.
                mDefaultPoleZero[IfFrequencies.Low] = new PoleZeroData
                {
                    Pole = new Complex[] { new Complex(1, 0), new Complex(0.997, 0), new Complex(0.7, 0) },
                    Zero = new Complex[] { new Complex(0.98, 0), new Complex(0.9971, 0), new Complex(0.7, 0) }
                };
                mDefaultPoleZero[IfFrequencies.High] = new PoleZeroData
                {
                    Pole = new Complex[] { new Complex(1, 0), new Complex(0.997, 0), new Complex(0.7, 0) },
                    Zero = new Complex[] { new Complex(0.98, 0), new Complex(0.9971, 0), new Complex(0.7, 0) }
                };
            }
        }
    }
    /// <summary>
    /// IF-attenuation extras: a maximum source power of 10 and IF centre-frequency normalisation
    /// turned on.
    /// </summary>
    [Serializable]
    internal class BeagleIfattAdditionalCFG : IFAttAdditioanalCFG
    {
        protected override void Create()
        {
            mMaxSourcePower = 10;
            mNormalizeIFCF = true;
        }
    }
    /// <summary>
    /// IF slope settings for the B1p0 variant: one entry per output filter, each pairing a filter
    /// configuration with the reference frequencies for building its sweep.
    /// </summary>
    [Serializable]
    internal class BeagleB1p0IFSlopeAdditioanlConfigure : IFSlopeAdditionalCfg
    {
        internal BeagleB1p0IFSlopeAdditioanlConfigure()
        {
            // Allocating a new dictionary here replaces any table the base constructor may have
            // set, so only these three filter keys exist afterwards.
            mConfiguration = new Dictionary<IfOutputFilters, IFSlopeAdditionalCfgSingle>();
            // Within each filter entry, FilterStopRef is twice FilterStepRef (80E6 = 2 × 40E6
            // here, 2 × 20E6 for SlopeLowIf, 2 × 10E6 for SlopeHighIf). The first
            // IFSlopeFilterConfigure argument falls with the filter: 150, 80, 40. Both delegates
            // bind to this instance, so the band-skip test and the attenuation-index mapping come
            // from this object's overrides.
            mConfiguration[IfOutputFilters.Flat] = new IFSlopeAdditionalCfgSingle
            {
                FilterCfg = new IFSlopeFilterConfigure(150, (int)FlatnessType.Good),
                BuildConfiguration = new IFSlopeFrequencyBuilderCfg
                {
                    FilterStartRef = 0.5E9,
                    FilterStepRef = 40E6,
                    FilterStopRef = 80E6,
                    IsSkipBand = this.GenericIsSkippedBand,
                    SpecialIFAttIndex = this.SpecialIFAttIndexMethod
                }

            };
            mConfiguration[IfOutputFilters.SlopeLowIf] = new IFSlopeAdditionalCfgSingle
            {
                FilterCfg = new IFSlopeFilterConfigure(80, (int)FlatnessType.Good),
                BuildConfiguration = new IFSlopeFrequencyBuilderCfg
                {
                    FilterStartRef = 0.5E9,
                    FilterStepRef = 20E6,
                    FilterStopRef = 40E6,
                    IsSkipBand = this.GenericIsSkippedBand,
                    SpecialIFAttIndex = this.SpecialIFAttIndexMethod
                }

            };
            // SlopeHighIf starts its sweep at 0.38E9, while the other two filters start at 0.5E9.
            mConfiguration[IfOutputFilters.SlopeHighIf] = new IFSlopeAdditionalCfgSingle
            {
                FilterCfg = new IFSlopeFilterConfigure(40, (int)FlatnessType.Good),
                BuildConfiguration = new IFSlopeFrequencyBuilderCfg
                {
                    FilterStartRef = 0.38E9,
                    FilterStepRef = 10E6,
                    FilterStopRef = 20E6,
                    IsSkipBand = this.GenericIsSkippedBand,
                    SpecialIFAttIndex = this.SpecialIFAttIndexMethod
                }

            };
        }

        /// <summary>
        /// Forwards to the shared base mapping unchanged. Because the delegates above bind to this
        /// override, a change here affects every filter entry at once.
        /// </summary>
        internal override int SpecialIFAttIndexMethod(int index)
        {
            return GenericSpecialIFAttIndexMethod(index);
        }
    }
    /// <summary>
    /// IF slope settings for the B1p5 variant, the one RxAlignConstantBeagle selects. It matches
    /// B1p0 except for an added chirp setting on each filter and a lower SlopeHighIf start
    /// frequency.
    /// </summary>
    [Serializable]
    internal class BeagleB1p5IFSlopeAdditioanlConfigure : IFSlopeAdditionalCfg
    {
        internal BeagleB1p5IFSlopeAdditioanlConfigure()
        {
            mConfiguration = new Dictionary<IfOutputFilters, IFSlopeAdditionalCfgSingle>();
            // Each filter carries a single ChirpBw whose first argument is int.MaxValue, paired
            // with _AlignBW._200MHz. If that argument is an upper bound, every case falls under
            // this single entry.
            mConfiguration[IfOutputFilters.Flat] = new IFSlopeAdditionalCfgSingle
            {
                FilterCfg = new IFSlopeFilterConfigure(150, (int)FlatnessType.Good)
                {
                    CHipSignalCfg = new ChirpBw[]
                                    {
                                        new ChirpBw(int.MaxValue, _AlignBW._200MHz),                                        
                                    }
                },
                BuildConfiguration = new IFSlopeFrequencyBuilderCfg
                {
                    FilterStartRef = 0.5E9,
                    FilterStepRef = 40E6,
                    FilterStopRef = 80E6,
                    IsSkipBand = this.GenericIsSkippedBand,
                    SpecialIFAttIndex = this.SpecialIFAttIndexMethod
                }

            };
            mConfiguration[IfOutputFilters.SlopeLowIf] = new IFSlopeAdditionalCfgSingle
            {
                FilterCfg = new IFSlopeFilterConfigure(80, (int)FlatnessType.Good)
                {
                    CHipSignalCfg = new ChirpBw[]
                                    {
                                        new ChirpBw(int.MaxValue, _AlignBW._200MHz),                                        
                                    }
                },
                BuildConfiguration = new IFSlopeFrequencyBuilderCfg
                {
                    FilterStartRef = 0.5E9,
                    FilterStepRef = 20E6,
                    FilterStopRef = 40E6,
                    IsSkipBand = this.GenericIsSkippedBand,
                    SpecialIFAttIndex = this.SpecialIFAttIndexMethod
                }

            };
            // Starts the SlopeHighIf sweep at 0.15E9, lower than the 0.38E9 used by B1p0; step and
            // stop references are unchanged.
            mConfiguration[IfOutputFilters.SlopeHighIf] = new IFSlopeAdditionalCfgSingle
            {
                FilterCfg = new IFSlopeFilterConfigure(40, (int)FlatnessType.Good)
                {
                    CHipSignalCfg = new ChirpBw[]
                                    {
                                        new ChirpBw(int.MaxValue, _AlignBW._200MHz),                                        
                                    }
                },
                BuildConfiguration = new IFSlopeFrequencyBuilderCfg
                {
                    FilterStartRef = 0.15E9,
                    FilterStepRef = 10E6,
                    FilterStopRef = 20E6,
                    IsSkipBand = this.GenericIsSkippedBand,
                    SpecialIFAttIndex = this.SpecialIFAttIndexMethod
                }

            };
        }
        /// <summary>
        /// Same pass-through to the generic mapping as in B1p0, and picked up by all three filter
        /// delegates.
        /// </summary>
        internal override int SpecialIFAttIndexMethod(int index)
        {
            return GenericSpecialIFAttIndexMethod(index);
        }
    }
    /// <summary>
    /// RF-response alignment settings for the B1p5 variant: a path-to-slot mapping plus four keyed
    /// file configurations, all of which take their frequency index from the B22 config set.
    /// </summary>
    [Serializable]
    internal class Beagle1p5RfResponseAdditionCfg : RFResponseAdditionalCfg
    {        
        internal Beagle1p5RfResponseAdditionCfg()
            : base()
        {            
        }
        /// <summary>
        /// Maps each RF I/O path to a calibration slot number. For example, PathHalfDuplex2 gives 3
        /// and PathRx1 gives 5.
        /// </summary>
        internal override int ConvertRFIOPathToCalIndex(RFIOPath path)
        {
            switch (path)
            {
                case RFIOPath.PathFullDuplex1: return 0;
                case RFIOPath.PathFullDuplex2: return 1;
                case RFIOPath.PathHalfDuplex1: return 2;
                case RFIOPath.PathHalfDuplex2: return 3;
                case RFIOPath.PathLoopback: return 4;
                case RFIOPath.PathFullDuplex3: return 5;
                case RFIOPath.PathFullDuplex4: return 6;
                case RFIOPath.PathRx1: return 5;
                // Any path not listed, including values added to the enum later, returns -1, so
                // callers must treat a negative slot as "no calibration entry".
                default:
                    return -1;
            }
        }
        /// <summary>
        /// Registers four keys: the factory reference alignment, dynamic, fast dynamic and
        /// conversion gain. Each holds one unit naming its data-point, calculation-state and
        /// frequency-index sources.
        /// </summary>
        protected override void Configure()
        {
            {
                // Each key is built inside its own brace block, so the local constants and
                // variables stay scoped to that block and their names can repeat in the other
                // blocks.
                const string
                factoryKey = "RfResponseFactoryRefrenceAlignment";               
                var factory = new RFResponseAlignmentConfigrationUnitCollection
                {
                    Units = new[]
                    {
                         new RFResponseAlignmentConfigrationUnit
                         {
                              DataPoint = new RfResposneAlignmentFileConfigure(TRxConfig.CFG_ALL, "FactoryAlignDatapoints"),
                              CalCulateState = new RfResposneAlignmentFileConfigure(TRxConfig.CFG_ALL, "AlignCalcs"),
                              FrequencyIndex = new RfResposneAlignmentFileConfigure(TRxConfig.CFG_B22, "B2RXAlignFreqIndex.xml"),

                         }
                    }
                };               
                // Assigning through the indexer sets this key's entry; the other keys are written
                // independently, so their order does not matter.
                mConfiguration[factoryKey] = factory;
            }

            { const string
                 dynamicKey =           "RfResponseDynamic";
                // The file settings are the same as for the factory key (FactoryAlignDatapoints,
                // AlignCalcs, B2RXAlignFreqIndex.xml); the two entries differ only by the key they
                // are stored under.
                var dynamic = new RFResponseAlignmentConfigrationUnitCollection
                {
                    Units = new[]
                    {
                         new RFResponseAlignmentConfigrationUnit
                         {
                               DataPoint = new RfResposneAlignmentFileConfigure(TRxConfig.CFG_ALL, "FactoryAlignDatapoints"),
                              CalCulateState = new RfResposneAlignmentFileConfigure(TRxConfig.CFG_ALL, "AlignCalcs"),
                              FrequencyIndex = new RfResposneAlignmentFileConfigure(TRxConfig.CFG_B22, "B2RXAlignFreqIndex.xml")

                         }
                    }

                };
                mConfiguration[dynamicKey] = dynamic;
                // The fast dynamic entry swaps in FastAlignDatapoints and keeps the same
                // calculation and frequency-index files.
                mConfiguration["RfResponseFastDynamic"] = new RFResponseAlignmentConfigrationUnitCollection
                {
                    Units = new[]
                    {
                         new RFResponseAlignmentConfigrationUnit
                         {
                              DataPoint = new RfResposneAlignmentFileConfigure(TRxConfig.CFG_ALL,    "FastAlignDatapoints"),
                              CalCulateState = new RfResposneAlignmentFileConfigure(TRxConfig.CFG_ALL,    "AlignCalcs"),
                              FrequencyIndex = new RfResposneAlignmentFileConfigure(TRxConfig.CFG_B22,    "B2RXAlignFreqIndex.xml")

                         }
                    }

                };
                
            }
            {
                // The conversion-gain entry reuses the fast data-point set, so it matches the
                // "RfResponseFastDynamic" unit field for field.
                const string convertKey = "ConversionGain";
                var convertGainTempCompensationCfg = new RFResponseAlignmentConfigrationUnitCollection
                {
                    Units = new[]
                    {
                         new RFResponseAlignmentConfigrationUnit
                         {

                              DataPoint = new RfResposneAlignmentFileConfigure(TRxConfig.CFG_ALL,    "FastAlignDatapoints"),
                              CalCulateState = new RfResposneAlignmentFileConfigure(TRxConfig.CFG_ALL,    "AlignCalcs"),
                               FrequencyIndex = new RfResposneAlignmentFileConfigure(TRxConfig.CFG_B22,  "B2RXAlignFreqIndex.xml")

                         },
                    }
                };
                mConfiguration[convertKey] = convertGainTempCompensationCfg;
            }
        }       
    }
    /// <summary>
    /// B1p0 counterpart of the RF-response settings. The path mapping and keys are identical, and
    /// every frequency index reads B20RXAlignFreqIndex.xml from the TRxConfig.CFG_B20 set instead
    /// of the B22 file.
    /// </summary>
    [Serializable]
    internal class Beagle1p0RfResponseAdditionCfg : RFResponseAdditionalCfg
    {
        internal Beagle1p0RfResponseAdditionCfg()
            : base()
        {
        }
        /// <summary>
        /// Same mapping as the B1p5 class, with -1 for unlisted paths; changing one table without
        /// the other makes the two variants assign different slots.
        /// </summary>
        internal override int ConvertRFIOPathToCalIndex(RFIOPath path)
        {
            switch (path)
            {
                case RFIOPath.PathFullDuplex1: return 0;
                case RFIOPath.PathFullDuplex2: return 1;
                case RFIOPath.PathHalfDuplex1: return 2;
                case RFIOPath.PathHalfDuplex2: return 3;
                case RFIOPath.PathLoopback: return 4;
                case RFIOPath.PathFullDuplex3: return 5;
                case RFIOPath.PathFullDuplex4: return 6;
                case RFIOPath.PathRx1: return 5;
                default:
                    return -1;
            }
        }
        /// <summary>
        /// Builds the same four keys as the B1p5 Configure; only the frequency-index source
        /// differs.
        /// </summary>
        protected override void Configure()
        {
            {
                const string
                factoryKey = "RfResponseFactoryRefrenceAlignment";                
                var factory = new RFResponseAlignmentConfigrationUnitCollection
                {
                    Units = new[]
                    {
                         new RFResponseAlignmentConfigrationUnit
                         {
                              DataPoint = new RfResposneAlignmentFileConfigure(TRxConfig.CFG_ALL, "FactoryAlignDatapoints"),
                              CalCulateState = new RfResposneAlignmentFileConfigure(TRxConfig.CFG_ALL, "AlignCalcs"),
                              FrequencyIndex = new RfResposneAlignmentFileConfigure(TRxConfig.CFG_B20, "B20RXAlignFreqIndex.xml"),

                         }
                    }

                };
               
                mConfiguration[factoryKey] = factory;
            }

            { const string
                 dynamicKey = "RfResponseDynamic";
                var dynamic = new RFResponseAlignmentConfigrationUnitCollection
                {
                    Units = new[]
                    {
                         new RFResponseAlignmentConfigrationUnit
                         {
                               DataPoint = new RfResposneAlignmentFileConfigure(TRxConfig.CFG_ALL, "FactoryAlignDatapoints"),
                              CalCulateState = new RfResposneAlignmentFileConfigure(TRxConfig.CFG_ALL, "AlignCalcs"),
                              FrequencyIndex = new RfResposneAlignmentFileConfigure(TRxConfig.CFG_B20, "B20RXAlignFreqIndex.xml")

                         }
                    }

                };
                mConfiguration[dynamicKey] = dynamic;
                mConfiguration["RfResponseFastDynamic"] = new RFResponseAlignmentConfigrationUnitCollection
                {
                    Units = new[]
                    {
                         new RFResponseAlignmentConfigrationUnit
                         {
                              DataPoint = new RfResposneAlignmentFileConfigure(TRxConfig.CFG_ALL,    "FastAlignDatapoints"),
                              CalCulateState = new RfResposneAlignmentFileConfigure(TRxConfig.CFG_ALL,    "AlignCalcs"),
                              FrequencyIndex = new RfResposneAlignmentFileConfigure(TRxConfig.CFG_B20,    "B20RXAlignFreqIndex.xml")

                         }
                    }

                };

            }
            {
                const string convertKey = "ConversionGain";
                var convertGainTempCompensationCfg = new RFResponseAlignmentConfigrationUnitCollection
                {
                    Units = new[]
                    {
                         new RFResponseAlignmentConfigrationUnit
                         {

                              DataPoint = new RfResposneAlignmentFileConfigure(TRxConfig.CFG_ALL,    "FastAlignDatapoints"),
                              CalCulateState = new RfResposneAlignmentFileConfigure(TRxConfig.CFG_ALL,    "AlignCalcs"),
                               FrequencyIndex = new RfResposneAlignmentFileConfigure(TRxConfig.CFG_B20,  "B20RXAlignFreqIndex.xml")

                         },
                    }
                };
                mConfiguration[convertKey] = convertGainTempCompensationCfg;
            }
        }
    }
    /// <summary>
    /// Puts the Beagle receiver-alignment configuration together by filling the base's
    /// configuration fields with the Beagle classes above.
    /// </summary>
    [Serializable]
    internal class RxAlignConstantBeagle : RxAlignConfigure
    {
        internal RxAlignConstantBeagle()
        {
        }
        /// <summary>
        /// The order matters: mAlignCfg must be assigned before the LO-nulling configuration is
        /// built, since that object receives it. Creat runs last.
        /// </summary>
        protected override void Initialize()
        {
            mAlignCfg = new BeagleRxAlignIFConfigure();
            // Receives the IF configuration created on the line before; moving this above that
            // line would pass the previous value of mAlignCfg, null if nothing set it earlier.
            mAlignLoNullingCfg = new BeagleRxAlignLoNullingConfigure(mAlignCfg);           
            mIFAttAdditionalCfg = new BeagleIfattAdditionalCFG();
            Creat();
        }     
        /// <summary>
        /// Virtual so a derived class can choose other step-cal, IF-slope and RF-response variants.
        /// This version picks the non-P1 step-cal settings together with the B1p5 slope and
        /// RF-response classes.
        /// </summary>
        virtual protected void Creat()
        {
            mStepCalAttachCfg = new BeagleStepAlignCalAttachConfige();        
            mIFSlopeAdditionalCfg = new BeagleB1p5IFSlopeAdditioanlConfigure();            
            mRfResponseAdditionalCfg = new Beagle1p5RfResponseAdditionCfg();
        }
       
    }
}
