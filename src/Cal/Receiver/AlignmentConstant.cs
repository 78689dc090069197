/*
 * Receiver alignment constants for several hardware variants, each subclass picking which
 * configuration objects to use by assigning fields in an overridden setup hook (Creat or
 * Initialize). The target-response classes turn an IF output filter into a bandwidth label, and
 * the label into a creator whose constructor sets shaping numbers scaled by nfreq. The RF response
 * configuration fills a dictionary keyed by alignment kind, each entry holding two units that
 * differ only in their frequency index file. The IF slope configuration builds one entry per
 * output filter, with band-skip predicates that read GpsaBandNumber at call time, so the band
 * number can be set after construction.
 */
using Agilent.ModularInstruments;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio;
using Agilent.MimeVia.ModuleDriver.TRxModule.Common;
using Agilent.MimeVia.ModuleDriver.TRxModule.Modules.Cal.Receiver;
using System;
using System.Collections.Generic;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    /// <summary>
    /// Align constant for Beagle P1, for Rx modification align
    /// </summary>
    [Serializable]
    internal class RxAlignConstantBeagleP1 : RxAlignConstantBeagle
    {
        #region Initialize
        internal RxAlignConstantBeagleP1() :
            base()
        {
        }
        #endregion

        #region Overridden methods
        /// <summary>
        /// Only the step cal attach, IF slope and RF response objects are replaced here; any other
        /// configuration field keeps whatever the base assigned.
        /// </summary>
        protected override void Creat()
        {
            this.mStepCalAttachCfg = new BeagleP1StepAlignCalAttachConfige();
            this.mIFSlopeAdditionalCfg = new BeagleB1p0IFSlopeAdditioanlConfigure();
            this.mRfResponseAdditionalCfg = new Beagle1p0RfResponseAdditionCfg();
        }
        #endregion
    }

    /// <summary>
    /// Beagle's target response
    /// </summary>
    [Serializable]
    internal class BeagleTargetResponse : TargetResponse
    {
        #region Field and Property
        /// <summary>
        /// CreateTargetResponse maps the "Default" label to the 170 MHz creator, so the default
        /// filter gets that shape.
        /// </summary>
        protected override string DefaultFilterName
        {
            get
            {
                return "Default";
            }
        }
        #endregion

        #region Internal methods
        /// <summary>
        /// The mapping depends only on ifFilter. For example, stopBand160MHz gives "80MHz", and any
        /// filter not listed in the switch falls through to "15MHz". Each result is a label that
        /// CreateTargetResponse recognises.
        /// </summary>
        internal override string GetIFFilterName(IfFrequencies iffreq, IfOutputFilters ifFilter)
        {
            string ret = "15MHz";
            switch (ifFilter)
            {
                case IfOutputFilters.stopBand80MHz:
                    ret = "40MHz";
                    break;
                case IfOutputFilters.stopBand160MHz:
                    ret = "80MHz";
                    break;
                case IfOutputFilters.stopBand320MHz:
                    ret = "160MHz";
                    break;
            }
            return ret;
        }
        #endregion

        #region Protected methods
        /// <summary>
        /// The label match is case-sensitive except for the two spellings of default. Any other
        /// string, such as "20MHz", leaves ret null, so callers must handle a null creator.
        /// </summary>
        protected override TargetResponseCreatorBase CreateTargetResponse(string bandwidth, int size)
        {
            TargetResponseCreatorBase ret = null;
            switch (bandwidth)
            {
                case "160MHz":
                    ret = new Make160MHztargetResponse(size);
                    break;
                case "80MHz":
                    ret = new Make80MHztargetResponse(size);
                    break;
                case "40MHz":
                    ret = new Make40MHztargetResponse(size);
                    break;
                case "15MHz":
                    ret = new Make15MHztargetResponse(size);
                    break;
                case "Default":
                case "default":
                case "170MHz":
                    ret = new Make170MHztargetResponse(size);
                    break;
            }

            return ret;
        }
        #endregion
    }

    /// <summary>
    /// Target response creator for 170 MHz
    /// </summary>
    [Serializable]
    internal class Make170MHztargetResponse : TargetResponseCreatorBase
    {
        #region Initialize
        internal Make170MHztargetResponse(int size)
            : base(size)
        {
            // These lines read nfreq, so base(size) must already have set it. For nfreq = 1000:
            // bw2 = (0.5 + 0.425) / 2 * 1000 = 462.5, alpha = 0.075 / 0.925 ≈ 0.0811, and center =
            // norm = 500.
            this.passBW = 0.425;
            this.bw2 = (0.5 + (passBW)) / 2 * nfreq;
            this.alpha = (0.5 - (passBW)) / (0.5 + (passBW));
            this.center = 0.5 * nfreq;
            this.norm = 0.5 * nfreq;
        }
        #endregion
    }

    /// <summary>
    /// Target response creator for 40 MHz
    /// </summary>
    [Serializable]
    internal class Make40MHztargetResponse : TargetResponseCreatorBase
    {
        #region Initialize
        internal Make40MHztargetResponse(int size)
            : base(size)
        {
            // For nfreq = 1000 this gives bw2 = 135 and center = norm = 500. Unlike the 170 MHz
            // case, alpha is a fixed constant here rather than derived from a pass-band ratio.
            this.bw2 = 0.135 * nfreq;
            this.alpha = 0.2;
            this.center = 0.5 * nfreq;
            this.norm = 0.5 * nfreq;
        }
        #endregion
    }

    /// <summary>
    /// Target response creator for 15 MHz
    /// </summary>
    [Serializable]
    internal class Make15MHztargetResponse : TargetResponseCreatorBase
    {
        #region Initialize
        internal Make15MHztargetResponse(int size)
            : base(size)
        {
            // This is the only creator whose center differs from its norm. For nfreq = 1000:
            // center = 630, norm = 625, bw2 = 46.875.
            this.bw2 = 0.046875 * nfreq;
            this.alpha = 0.2;
            this.center = 0.63 * nfreq;
            this.norm = 0.625 * nfreq;
        }
        #endregion
    }

    /// <summary>
    /// Target response creator for 80 MHz
    /// </summary>
    [Serializable]
    internal class Make80MHztargetResponse : TargetResponseCreatorBase
    {
        #region Initialize
        internal Make80MHztargetResponse(int size)
            : base(size)
        {
            // For nfreq = 1000 this gives bw2 = 250 and center = norm = 500, with alpha = 0.16.
            this.bw2 = 0.25 * nfreq;
            this.alpha = 0.16;
            this.center = 0.5 * nfreq;
            this.norm = 0.5 * nfreq;
        }
        #endregion
    }

    /// <summary>
    /// Target response creator for 160 MHz
    /// </summary>
    [Serializable]
    internal class Make160MHztargetResponse : TargetResponseCreatorBase
    {
        #region Initialize
        internal Make160MHztargetResponse(int size)
            : base(size)
        {
            // alpha is approximately 1/9. For nfreq = 1000 this gives bw2 = 450 and center = norm
            // = 500.
            this.bw2 = 0.45 * nfreq;
            this.alpha = 0.1111111111111;
            this.center = 0.5 * nfreq;
            this.norm = 0.5 * nfreq;
        }
        #endregion
    }

    /// <summary>
    /// Rx align constant for Cannon 2.0:1 OEM
    /// </summary>
    [Serializable]
    internal class RxAlignConstantCannon213 : RxAlignConstantCannon
    {
        #region Constructor
        /// <summary>
        /// The `as` cast yields null if mIFSlopeAdditionalCfg does not hold a
        /// Cannon2p013IFSlopeAdditioanlConfigure, and the assignment then throws
        /// NullReferenceException. Initialize must therefore have assigned that type before this
        /// body runs.
        /// </summary>
        internal RxAlignConstantCannon213(int gpsaBand)
        {
            (this.mIFSlopeAdditionalCfg as Cannon2p013IFSlopeAdditioanlConfigure).GpsaBandNumber = gpsaBand;
        }
        #endregion

        #region Overridden
        /// <summary>
        /// Order matters: the LO nulling configuration is built from mAlignCfg, so mAlignCfg has to
        /// be assigned first or a null would be passed in.
        /// </summary>
        protected override void Initialize()
        {
            this.mStepCalAttachCfg = new CannonStepAlignCalAttachConfige();
            this.mAlignCfg = new CannonRxAlignIFConfigure();
            this.mAlignLoNullingCfg = new CannonRxAlignLoNullingConfigure(mAlignCfg);
            this.mIFAttAdditionalCfg = new CannonIfattAdditionalCFG();
            this.mIFSlopeAdditionalCfg = new Cannon2p013IFSlopeAdditioanlConfigure();
            this.mRfResponseAdditionalCfg = new CannonRfResponseAdditionCfg2p013();
        }
        #endregion
    }

    /// <summary>
    /// RF response additional cfg for cannon 2.0:1 OEM
    /// </summary>
    [Serializable]
    internal class CannonRfResponseAdditionCfg2p013 : RFResponseAdditionalCfg
    {
        #region Initialize
        /// <summary>
        ///  Construct!
        /// </summary>
        internal CannonRfResponseAdditionCfg2p013()
            : base()
        {
        }
        #endregion

        #region Internal methods
        /// <summary>
        /// Maps each RF IO path to a slot in the calibration data. PathRx1 shares index 1 with
        /// PathFullDuplex2, so both read the same slot. Any other path returns -1, which callers
        /// must check before indexing.
        /// </summary>
        internal override int ConvertRFIOPathToCalIndex(RFIOPath path)
        {
            switch (path)
            {
                case RFIOPath.PathFullDuplex1:
                    return 0;
                case RFIOPath.PathFullDuplex2:
                    return 1;
                case RFIOPath.PathHalfDuplex1:
                    return 2;
                case RFIOPath.PathHalfDuplex2:
                    return 3;
                case RFIOPath.PathLoopback:
                    return 4;
                case RFIOPath.PathFullDuplex3:
                    return 5;
                case RFIOPath.PathFullDuplex4:
                    return 6;
                case RFIOPath.PathRx1:
                    return 1;
                default:
                    return -1;
            }
        }
        #endregion

        #region Protected methods
        /// <summary>
        /// Configure RF response additional configure data.
        /// </summary>
        protected override void Configure()
        {
            // The indexer assignment overwrites existing keys, so calling Configure again replaces
            // entries instead of throwing. In each of the four collections, the first unit uses
            // AlignFreqIndex.xml and the second uses AlignFreqIndexHS.xml. Data point and
            // calculation files apply to CFG_ALL, while frequency index files apply only to
            // CFG_C20_13.
            mConfiguration["RfResponseFactoryRefrenceAlignment"] = new RFResponseAlignmentConfigrationUnitCollection()
            {
                Units = new RFResponseAlignmentConfigrationUnit[]
                {
                    new RFResponseAlignmentConfigrationUnit()
                    {
                        DataPoint = new RfResposneAlignmentFileConfigure(TRxConfig.CFG_ALL, "FactoryAlignDatapoints"),            
                        CalCulateState = new RfResposneAlignmentFileConfigure(TRxConfig.CFG_ALL, "AlignCalcs"),            
                        FrequencyIndex = new RfResposneAlignmentFileConfigure(TRxConfig.CFG_C20_13,"AlignFreqIndex.xml"),
                    },
                    new RFResponseAlignmentConfigrationUnit()
                    {
                        DataPoint = new RfResposneAlignmentFileConfigure(TRxConfig.CFG_ALL, "FactoryAlignDatapoints"),            
                        CalCulateState = new RfResposneAlignmentFileConfigure(TRxConfig.CFG_ALL, "AlignCalcs"),            
                        FrequencyIndex = new RfResposneAlignmentFileConfigure(TRxConfig.CFG_C20_13,"AlignFreqIndexHS.xml"),
                    }
                }
            };

            // Apart from its key, this collection is identical to
            // RfResponseFactoryRefrenceAlignment.
            mConfiguration["RfResponseDynamic"] = new RFResponseAlignmentConfigrationUnitCollection()
            {
                Units = new RFResponseAlignmentConfigrationUnit[]
                {
                    new RFResponseAlignmentConfigrationUnit()
                    {
                        DataPoint = new RfResposneAlignmentFileConfigure(TRxConfig.CFG_ALL, "FactoryAlignDatapoints"),
                        CalCulateState = new RfResposneAlignmentFileConfigure(TRxConfig.CFG_ALL, "AlignCalcs"),
                        FrequencyIndex = new RfResposneAlignmentFileConfigure(TRxConfig.CFG_C20_13,"AlignFreqIndex.xml"), 
                    },
                    new RFResponseAlignmentConfigrationUnit()
                    {
                        DataPoint = new RfResposneAlignmentFileConfigure(TRxConfig.CFG_ALL, "FactoryAlignDatapoints"),
                        CalCulateState = new RfResposneAlignmentFileConfigure(TRxConfig.CFG_ALL, "AlignCalcs"),
                        FrequencyIndex = new RfResposneAlignmentFileConfigure(TRxConfig.CFG_C20_13,"AlignFreqIndexHS.xml"), 
                    }
                }
            };

            // This differs from the two factory-datapoint entries above only in its DataPoint
            // source, FastAlignDatapoints.
            mConfiguration["RfResponseFastDynamic"] = new RFResponseAlignmentConfigrationUnitCollection()
            {
                Units = new RFResponseAlignmentConfigrationUnit[]
                {
                    new RFResponseAlignmentConfigrationUnit()
                    {
                        DataPoint = new RfResposneAlignmentFileConfigure(TRxConfig.CFG_ALL, "FastAlignDatapoints"), 
                        CalCulateState = new RfResposneAlignmentFileConfigure(TRxConfig.CFG_ALL, "AlignCalcs"),
                        FrequencyIndex = new RfResposneAlignmentFileConfigure(TRxConfig.CFG_C20_13,"AlignFreqIndex.xml"),
                    },
                    new RFResponseAlignmentConfigrationUnit()
                    {
                        DataPoint = new RfResposneAlignmentFileConfigure(TRxConfig.CFG_ALL, "FastAlignDatapoints"),
                        CalCulateState = new RfResposneAlignmentFileConfigure(TRxConfig.CFG_ALL, "AlignCalcs"),
                        FrequencyIndex = new RfResposneAlignmentFileConfigure(TRxConfig.CFG_C20_13,"AlignFreqIndexHS.xml"),
                    }
                }
            };

            // This uses exactly the same files as RfResponseFastDynamic.
            mConfiguration["ConversionGain"] = new RFResponseAlignmentConfigrationUnitCollection()
            {
                Units = new RFResponseAlignmentConfigrationUnit[]
                {
                    new RFResponseAlignmentConfigrationUnit()
                    {
                        DataPoint = new RfResposneAlignmentFileConfigure(TRxConfig.CFG_ALL, "FastAlignDatapoints"), 
                        CalCulateState = new RfResposneAlignmentFileConfigure(TRxConfig.CFG_ALL, "AlignCalcs"),
                        FrequencyIndex = new RfResposneAlignmentFileConfigure(TRxConfig.CFG_C20_13,"AlignFreqIndex.xml"),
                    },
                    new RFResponseAlignmentConfigrationUnit()
                    {
                        DataPoint = new RfResposneAlignmentFileConfigure(TRxConfig.CFG_ALL, "FastAlignDatapoints"),
                        CalCulateState = new RfResposneAlignmentFileConfigure(TRxConfig.CFG_ALL, "AlignCalcs"),
                        FrequencyIndex = new RfResposneAlignmentFileConfigure(TRxConfig.CFG_C20_13,"AlignFreqIndexHS.xml"),
                    }
                }
            };
        }
        #endregion
    }

    /// <summary>
    /// IFSlopeAdditionalCfg for 2.0:1 OEM cannon
    /// </summary>
    internal class Cannon2p013IFSlopeAdditioanlConfigure : IFSlopeAdditionalCfg
    {
        #region Field and Property
        /// <summary>
        /// Gpsa band number, 1) get from dut info; 2) got from hw alarm while power up
        /// </summary>
        internal int GpsaBandNumber
        {
            // This stays 0 until set. With 0, the skip predicates return true for every
            // non-negative band index, so every band is skipped.
            get;
            set;
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Construct
        /// </summary>
        internal Cannon2p013IFSlopeAdditioanlConfigure()
        {
            // Dictionary.Add throws on a duplicate key, so each filter can be added only once. The
            // predicates are bound to this instance, so a later change to GpsaBandNumber is seen
            // whenever they are called.
            this.mConfiguration = new Dictionary<IfOutputFilters, IFSlopeAdditionalCfgSingle>();

            // For the 320 MHz stop band, the single chirp entry pairs int.MaxValue with a 200 MHz
            // bandwidth, and skip decisions use IsSkippedBand.
            this.mConfiguration.Add(IfOutputFilters.stopBand320MHz,
                new IFSlopeAdditionalCfgSingle()
                {
                    FilterCfg = new IFSlopeFilterConfigure(164, 7)
                    {
                        CHipSignalCfg = new ChirpBw[] { new ChirpBw(int.MaxValue, _AlignBW._200MHz)},
                    },
                    BuildConfiguration = new IFSlopeFrequencyBuilderCfg()
                    {
                        FilterStartRef = 4.0e+8,
                        FilterStepRef = 2.0e+7,
                        FilterStopRef = 8.0e+7,
                        IsSkipBand = this.IsSkippedBand,
                        SpecialIFAttIndex = this.SpecialIFAttIndexMethod
                    }
                });

            // This is the 160 MHz stop band entry. It uses the same step reference as the 320 MHz
            // entry but smaller start and stop references and a different filter configure pair.
            this.mConfiguration.Add(IfOutputFilters.stopBand160MHz,
                new IFSlopeAdditionalCfgSingle()
                {
                    FilterCfg = new IFSlopeFilterConfigure(84, 5)
                    {
                        CHipSignalCfg = new ChirpBw[] { new ChirpBw(int.MaxValue, _AlignBW._200MHz) },
                    },
                    BuildConfiguration = new IFSlopeFrequencyBuilderCfg()
                    {
                        FilterStartRef = 2.3e+8,
                        FilterStepRef = 2.0e+7,
                        FilterStopRef = 4.0e+7,
                        IsSkipBand = this.IsSkippedBand,
                        SpecialIFAttIndex = this.SpecialIFAttIndexMethod
                    }
                });

            // The 80 MHz stop band is the only entry wired to IsSkippedBand40MHz. That method
            // currently has the same logic as IsSkippedBand, but it can be changed independently.
            this.mConfiguration.Add(IfOutputFilters.stopBand80MHz,
                new IFSlopeAdditionalCfgSingle()
                {
                    FilterCfg = new IFSlopeFilterConfigure(44, 4)
                    {
                        CHipSignalCfg = new ChirpBw[] { new ChirpBw(int.MaxValue, _AlignBW._200MHz) },
                    },
                    BuildConfiguration = new IFSlopeFrequencyBuilderCfg()
                    {
                        FilterStartRef = 2.2e+8,
                        FilterStepRef = 1.0e+7,
                        FilterStopRef = 2.0e+7,
                        IsSkipBand = this.IsSkippedBand40MHz,
                        SpecialIFAttIndex = this.SpecialIFAttIndexMethod
                    }
                });
        }
        #endregion

        #region Private methods
        /// <summary>
        /// A band runs only when its index is below GpsaBandNumber. For example, with
        /// GpsaBandNumber = 3, bands 0, 1 and 2 return false (kept) and band 3 upward returns true
        /// (skipped).
        /// </summary>
        private bool IsSkippedBand(int bandIndex, bool isverify)
        {
            if (bandIndex < this.GpsaBandNumber)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same rule as IsSkippedBand: with GpsaBandNumber = 2, band 1 is kept and band 2 is
        /// skipped.
        /// </summary>
        private bool IsSkippedBand40MHz(int bandIndex, bool isverify)
        {
            if (bandIndex < this.GpsaBandNumber)
            {
                return false;
            }
            return true;
        }
        #endregion

        #region Internal methods
        /// <summary>
        /// Passes the index unchanged to the base class's generic method, so this variant adds no
        /// special index handling of its own.
        /// </summary>
        internal override int SpecialIFAttIndexMethod(int index)
        {
            return this.GenericSpecialIFAttIndexMethod(index);
        }
        #endregion
    }

    /// <summary>
    /// Rx align constant for Cannon 2.5 OEM
    /// </summary>
    [Serializable]
    internal class RxAlignConstantCannon2p5 : RxAlignConstantCannon
    {
        #region Constructor
        /// <summary>
        /// Both assignments use the same `as` cast, so Initialize must already have stored a
        /// Cannon2p5IFSlopeAdditioanlConfigure, or the first line throws NullReferenceException.
        /// </summary>
        internal RxAlignConstantCannon2p5(int nfBand, int gpsaBand)
        {
            (this.mIFSlopeAdditionalCfg as Cannon2p5IFSlopeAdditioanlConfigure).NFBandNunber = nfBand;
            (this.mIFSlopeAdditionalCfg as Cannon2p5IFSlopeAdditioanlConfigure).GpsaBandNumber = gpsaBand;
        }
        #endregion

        #region Overridden
        /// <summary>
        /// This is the same sequence as the 2.0:1 variant, including building LO nulling from
        /// mAlignCfg first. Only the IF slope and RF response types differ.
        /// </summary>
        protected override void Initialize()
        {
            this.mStepCalAttachCfg = new CannonStepAlignCalAttachConfige();
            this.mAlignCfg = new CannonRxAlignIFConfigure();
            this.mAlignLoNullingCfg = new CannonRxAlignLoNullingConfigure(mAlignCfg);
            this.mIFAttAdditionalCfg = new CannonIfattAdditionalCFG();
            this.mIFSlopeAdditionalCfg = new Cannon2p5IFSlopeAdditioanlConfigure();
            this.mRfResponseAdditionalCfg = new CannonRfResponseAdditionCfg2p5();
        }
        #endregion
    }
}
