/*
 * Maps RFIO paths to RF response calibration indices and registers four named alignment
 * configurations for the C25 receiver in the inherited mConfiguration. ConvertRFIOPathToCalIndex
 * returns 0 to 6 for the listed paths, with PathRx1 sharing index 1, and returns -1 for any other
 * path. Configure stores a collection under each of RfResponseFactoryRefrenceAlignment,
 * RfResponseDynamic, RfResponseFastDynamic and ConversionGain. Each collection holds three units
 * in the same order, using the AlignFreqIndex.xml, AlignFreqIndexNF.xml and AlignFreqIndexHS.xml
 * frequency-index files. The first two keys read FactoryAlignDatapoints and the last two read
 * FastAlignDatapoints, while every unit uses AlignCalcs for its calculation state.
 */
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio;
using Agilent.MimeVia.ModuleDriver.TRxModule.Modules.Cal.Receiver;
using Agilent.MimeVia.ModuleDriver.TRxModule.Common;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    /// <summary>
    /// Additional RF Response configuration for Cannon 2.5
    /// </summary>
    [System.Serializable]
    internal class CannonRfResponseAdditionCfg2p5 : RFResponseAdditionalCfg
    {
        /// <summary>
        /// Only calls the base constructor; this class declares no state of its own.
        /// </summary>
        internal CannonRfResponseAdditionCfg2p5()
            : base()
        {

        }

        /// <summary>
        /// this api is used to convert the rfio path into the cal rf response index
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        internal override int ConvertRFIOPathToCalIndex(RFIOPath path)
        {
            // The seven duplex and loopback paths take 0 to 6 in the order written, so renumbering
            // a case changes the index every caller receives for that path.
            switch(path)
            {
                case RFIOPath.PathFullDuplex1: return 0;
                case RFIOPath.PathFullDuplex2: return 1;
                case RFIOPath.PathHalfDuplex1: return 2;
                case RFIOPath.PathHalfDuplex2: return 3;
                case RFIOPath.PathLoopback: return 4;
                case RFIOPath.PathFullDuplex3: return 5;
                case RFIOPath.PathFullDuplex4: return 6;
                // PathRx1 returns 1, the same index as PathFullDuplex2, so both paths resolve to
                // one calibration index; changing either value separates or reassigns them.
                case RFIOPath.PathRx1: return 1;
            }

            // Reached for any RFIOPath value without a case here, including enum members added
            // later. Callers get -1 rather than an exception, so they must check for it before
            // using the result as an array index.
            return -1;
        }

        /// <summary>
        /// Overrides the base implementation of Configure
        /// </summary>
        protected override void Configure()
        {
            // Factory reference alignment uses three units that share FactoryAlignDatapoints and
            // AlignCalcs under TRxConfig.CFG_ALL. They differ only in the frequency-index file,
            // which is taken under TRxConfig.CFG_C25. The key is matched as an exact string, so
            // any reader must use this spelling character for character.
            mConfiguration["RfResponseFactoryRefrenceAlignment"] =
                new RFResponseAlignmentConfigrationUnitCollection
                {
                    Units = new[]
                    {
                        new RFResponseAlignmentConfigrationUnit 
                        {
                            // Only the FrequencyIndex names carry an .xml extension, while the
                            // DataPoint and CalCulateState names are written without one; keep
                            // each name in its present form when editing.
                            DataPoint = 
                                new RfResposneAlignmentFileConfigure(
                                    TRxConfig.CFG_ALL,
                                    "FactoryAlignDatapoints"
                                ),
                            CalCulateState = 
                                new RfResposneAlignmentFileConfigure(
                                    TRxConfig.CFG_ALL, 
                                    "AlignCalcs"
                                ),
                            FrequencyIndex = 
                                new RfResposneAlignmentFileConfigure(
                                    TRxConfig.CFG_C25, 
                                    "AlignFreqIndex.xml"
                                )
                        },

                        new RFResponseAlignmentConfigrationUnit
                        {
                            DataPoint = 
                                new RfResposneAlignmentFileConfigure(
                                    TRxConfig.CFG_ALL, 
                                    "FactoryAlignDatapoints"
                                ),
                            CalCulateState = 
                                new RfResposneAlignmentFileConfigure(
                                    TRxConfig.CFG_ALL, 
                                    "AlignCalcs"
                                ),
                            FrequencyIndex = 
                                new RfResposneAlignmentFileConfigure(
                                    TRxConfig.CFG_C25, 
                                    "AlignFreqIndexNF.xml"
                                )
                        },

                        new RFResponseAlignmentConfigrationUnit
                        {
                            DataPoint = 
                                new RfResposneAlignmentFileConfigure(
                                    TRxConfig.CFG_ALL, 
                                    "FactoryAlignDatapoints"
                                ),
                            CalCulateState = 
                                new RfResposneAlignmentFileConfigure(
                                    TRxConfig.CFG_ALL, 
                                    "AlignCalcs"
                                ),
                            FrequencyIndex = 
                                new RfResposneAlignmentFileConfigure(
                                    TRxConfig.CFG_C25, 
                                    "AlignFreqIndexHS.xml"
                                )
                        }
                    }
                };

            // Dynamic response repeats the factory reference units exactly, with the same files
            // and configuration selectors. The collection is built from new objects, so editing
            // one key's units does not change the other's.
            mConfiguration["RfResponseDynamic"] =
                new RFResponseAlignmentConfigrationUnitCollection
                {
                    Units = new[]
                    {
                        new RFResponseAlignmentConfigrationUnit 
                        {
                            // The first unit pairs factory data points with the AlignFreqIndex.xml
                            // file, as the first unit of the other factory-data key does.
                            DataPoint = 
                                new RfResposneAlignmentFileConfigure(
                                    TRxConfig.CFG_ALL, 
                                    "FactoryAlignDatapoints"
                                ),
                            CalCulateState = 
                                new RfResposneAlignmentFileConfigure(
                                    TRxConfig.CFG_ALL, 
                                    "AlignCalcs"
                                ),
                            FrequencyIndex = 
                                new RfResposneAlignmentFileConfigure(
                                    TRxConfig.CFG_C25, 
                                    "AlignFreqIndex.xml"
                                )
                        },

                        new RFResponseAlignmentConfigrationUnit
                        {
                            DataPoint = 
                                new RfResposneAlignmentFileConfigure(
                                    TRxConfig.CFG_ALL, 
                                    "FactoryAlignDatapoints"
                                ),
                            CalCulateState = 
                                new RfResposneAlignmentFileConfigure(
                                    TRxConfig.CFG_ALL, 
                                    "AlignCalcs"
                                ),
                            FrequencyIndex = 
                                new RfResposneAlignmentFileConfigure(
                                    TRxConfig.CFG_C25, 
                                    "AlignFreqIndexNF.xml"
                                )
                        },

                        new RFResponseAlignmentConfigrationUnit
                        {
                            DataPoint = 
                                new RfResposneAlignmentFileConfigure(
                                    TRxConfig.CFG_ALL, 
                                    "FactoryAlignDatapoints"
                                ),
                            CalCulateState = 
                                new RfResposneAlignmentFileConfigure(
                                    TRxConfig.CFG_ALL, 
                                    "AlignCalcs"
                                ),
                            FrequencyIndex = 
                                new RfResposneAlignmentFileConfigure(
                                    TRxConfig.CFG_C25, 
                                    "AlignFreqIndexHS.xml"
                                )
                        }
                    }
                };

            // Fast dynamic response keeps the same three frequency-index files and AlignCalcs, but
            // every unit's data points come from FastAlignDatapoints instead of
            // FactoryAlignDatapoints.
            mConfiguration["RfResponseFastDynamic"] =
                new RFResponseAlignmentConfigrationUnitCollection
                {
                    Units = new[]
                    {
                        new RFResponseAlignmentConfigrationUnit 
                        {
                            // Each unit here differs from its RfResponseDynamic counterpart only
                            // in this DataPoint name.
                            DataPoint = 
                                new RfResposneAlignmentFileConfigure(
                                    TRxConfig.CFG_ALL, 
                                    "FastAlignDatapoints"
                                ),
                            CalCulateState = 
                                new RfResposneAlignmentFileConfigure(
                                    TRxConfig.CFG_ALL, 
                                    "AlignCalcs"
                                ),
                            FrequencyIndex = 
                                new RfResposneAlignmentFileConfigure(
                                    TRxConfig.CFG_C25, 
                                    "AlignFreqIndex.xml"
                                )
                        },

                        new RFResponseAlignmentConfigrationUnit
                        {
                            DataPoint = 
                                new RfResposneAlignmentFileConfigure(
                                    TRxConfig.CFG_ALL, 
                                    "FastAlignDatapoints"
                                ),
                            CalCulateState = 
                                new RfResposneAlignmentFileConfigure(
                                    TRxConfig.CFG_ALL, 
                                    "AlignCalcs"
                                ),
                            FrequencyIndex = 
                                new RfResposneAlignmentFileConfigure(
                                    TRxConfig.CFG_C25, 
                                    "AlignFreqIndexNF.xml"
                                )
                        },

                        new RFResponseAlignmentConfigrationUnit
                        {
                            DataPoint = 
                                new RfResposneAlignmentFileConfigure(
                                    TRxConfig.CFG_ALL, 
                                    "FastAlignDatapoints"
                                ),
                            CalCulateState = 
                                new RfResposneAlignmentFileConfigure(
                                    TRxConfig.CFG_ALL, 
                                    "AlignCalcs"
                                ),
                            FrequencyIndex = 
                                new RfResposneAlignmentFileConfigure(
                                    TRxConfig.CFG_C25, 
                                    "AlignFreqIndexHS.xml"
                                )
                        }
                    }
                };

            // Conversion gain is configured the same as RfResponseFastDynamic, unit for unit, but
            // as a separately built collection that can be changed on its own.
            mConfiguration["ConversionGain"] =
                new RFResponseAlignmentConfigrationUnitCollection
                {
                    Units = new[]
                    {
                        new RFResponseAlignmentConfigrationUnit 
                        {
                            // Uses FastAlignDatapoints, like the fast dynamic key, rather than the
                            // factory data points of the first two keys.
                            DataPoint = 
                                new RfResposneAlignmentFileConfigure(
                                    TRxConfig.CFG_ALL, 
                                    "FastAlignDatapoints"
                                ),
                            CalCulateState = 
                                new RfResposneAlignmentFileConfigure(
                                    TRxConfig.CFG_ALL, 
                                    "AlignCalcs"
                                ),
                            FrequencyIndex = 
                                new RfResposneAlignmentFileConfigure(
                                    TRxConfig.CFG_C25, 
                                    "AlignFreqIndex.xml"
                                )
                        },

                        new RFResponseAlignmentConfigrationUnit
                        {
                            DataPoint = 
                                new RfResposneAlignmentFileConfigure(
                                    TRxConfig.CFG_ALL, 
                                    "FastAlignDatapoints"
                                ),
                            CalCulateState = 
                                new RfResposneAlignmentFileConfigure(
                                    TRxConfig.CFG_ALL, 
                                    "AlignCalcs"
                                ),
                            FrequencyIndex = 
                                new RfResposneAlignmentFileConfigure(
                                    TRxConfig.CFG_C25, 
                                    "AlignFreqIndexNF.xml"
                                )
                        },
                        new RFResponseAlignmentConfigrationUnit
                        {
                            DataPoint = 
                                new RfResposneAlignmentFileConfigure(
                                    TRxConfig.CFG_ALL, 
                                    "FastAlignDatapoints"
                                ),
                            CalCulateState = 
                                new RfResposneAlignmentFileConfigure(
                                    TRxConfig.CFG_ALL, 
                                    "AlignCalcs"
                                ),
                            FrequencyIndex = 
                                new RfResposneAlignmentFileConfigure(
                                    TRxConfig.CFG_C25, 
                                    "AlignFreqIndexHS.xml"
                                )
                        }
                    }
                };
        }
    }
}
