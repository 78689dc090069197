/*
 * Supplies the Cannon variant of the RF response alignment settings. It turns an RFIO path into a
 * calibration table index, and in Configure it fills the inherited mConfiguration map with one
 * alignment unit per response kind. Each unit names three files through TRxConfig scopes: a
 * datapoint list, the calculation states and a frequency index.
 */
namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio;
    using Agilent.MimeVia.ModuleDriver.TRxModule.Common;
    using Agilent.MimeVia.ModuleDriver.TRxModule.Modules.Cal.Receiver;
    using System;

    [Serializable]
    internal class CannonRfResponseAdditionCfg : RFResponseAdditionalCfg
    {
        internal CannonRfResponseAdditionCfg()
        {
        }

        /// <summary>
        /// Returns a fixed index for each listed path: full duplex 1 and 2 give 0 and 1, half
        /// duplex 1 and 2 give 2 and 3, loopback gives 4, and full duplex 3 and 4 give 5 and 6.
        /// PathRx1 shares index 1 with PathFullDuplex2, so both read the same slot. Any path not
        /// listed falls through to -1.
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
            }
            return -1;
        }

        /// <summary>
        /// Writes four entries, each a collection holding exactly one unit, and overwrites any
        /// earlier value under the same key. Every unit reads AlignCalcs from CFG_ALL and
        /// C20AlignFreqIndex.xml from CFG_C20; only the datapoint file differs between them.
        /// </summary>
        protected override void Configure()
        {
            this.mConfiguration["RfResponseFactoryRefrenceAlignment"] = new RFResponseAlignmentConfigrationUnitCollection { 
                Units = new RFResponseAlignmentConfigrationUnit[] { 
                    new RFResponseAlignmentConfigrationUnit { 
                        DataPoint = new RfResposneAlignmentFileConfigure(TRxConfig.CFG_ALL, "FactoryAlignDatapoints"),
                        CalCulateState = new RfResposneAlignmentFileConfigure(TRxConfig.CFG_ALL, "AlignCalcs"),
                        FrequencyIndex = new RfResposneAlignmentFileConfigure(TRxConfig.CFG_C20, "C20AlignFreqIndex.xml")
                    }
                }
            };
            this.mConfiguration["RfResponseDynamic"] = new RFResponseAlignmentConfigrationUnitCollection { 
                Units = new RFResponseAlignmentConfigrationUnit[] { 
                    new RFResponseAlignmentConfigrationUnit { 
                        DataPoint = new RfResposneAlignmentFileConfigure(TRxConfig.CFG_ALL, "FactoryAlignDatapoints"),
                        CalCulateState = new RfResposneAlignmentFileConfigure(TRxConfig.CFG_ALL, "AlignCalcs"),
                        FrequencyIndex = new RfResposneAlignmentFileConfigure(TRxConfig.CFG_C20, "C20AlignFreqIndex.xml")
                    }
                }
            };
            // The fast dynamic and conversion gain entries use FastAlignDatapoints, while the two
            // entries above use FactoryAlignDatapoints; apart from that, all four units are
            // identical.
            this.mConfiguration["RfResponseFastDynamic"] = new RFResponseAlignmentConfigrationUnitCollection { 
                Units = new RFResponseAlignmentConfigrationUnit[] { 
                    new RFResponseAlignmentConfigrationUnit { 
                        DataPoint = new RfResposneAlignmentFileConfigure(TRxConfig.CFG_ALL, "FastAlignDatapoints"),
                        CalCulateState = new RfResposneAlignmentFileConfigure(TRxConfig.CFG_ALL, "AlignCalcs"),
                        FrequencyIndex = new RfResposneAlignmentFileConfigure(TRxConfig.CFG_C20, "C20AlignFreqIndex.xml")
                    }
                }
            };
            this.mConfiguration["ConversionGain"] = new RFResponseAlignmentConfigrationUnitCollection { 
                Units = new RFResponseAlignmentConfigrationUnit[] { 
                    new RFResponseAlignmentConfigrationUnit { 
                        DataPoint = new RfResposneAlignmentFileConfigure(TRxConfig.CFG_ALL, "FastAlignDatapoints"),
                        CalCulateState = new RfResposneAlignmentFileConfigure(TRxConfig.CFG_ALL, "AlignCalcs"),
                        FrequencyIndex = new RfResposneAlignmentFileConfigure(TRxConfig.CFG_C20, "C20AlignFreqIndex.xml")
                    }
                }
            };
        }
    }
}
