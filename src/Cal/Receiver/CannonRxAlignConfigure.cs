/*
 * Builds the Cannon IF slope alignment table, keyed by IF output filter, and gives each filter a
 * chirp setup and a frequency builder setup. The builder settings carry delegates bound to this
 * object, so the skip band test and the IF attenuation index choice run through its methods
 * whenever the table is used.
 */
namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    using System;
    using System.Collections.Generic;

    [Serializable]
    internal class Cannon2p0IFSlopeAdditioanlConfigure : IFSlopeAdditionalCfg
    {
        internal Cannon2p0IFSlopeAdditioanlConfigure()
        {
            // A new dictionary replaces whatever the base held, so only the 164, 82 and 41 MHz
            // filters have entries. Each entry uses a single ChirpBw built from 0x7fffffff
            // (int.MaxValue) and _AlignBW._200MHz.
            this.mConfiguration = new Dictionary<ModularInstruments.IfOutputFilters, IFSlopeAdditionalCfgSingle>();
            this.mConfiguration[ModularInstruments.IfOutputFilters.filter164MHz] = new IFSlopeAdditionalCfgSingle { 
                FilterCfg = new IFSlopeFilterConfigure(164.0, 7) { 
                    CHipSignalCfg = new ChirpBw[] { 
                        new ChirpBw(0x7fffffff, _AlignBW._200MHz)
                    }
                },
                BuildConfiguration = new IFSlopeFrequencyBuilderCfg { 
                    FilterStartRef = 400000000.0,
                    FilterStepRef = 2.0E+07,
                    FilterStopRef = 80000000.0,
                    IsSkipBand = new IFSlopeFrequencyBuilderCfg.IsSkipBandDelegate(this.GenericIsSkippedBand),
                    SpecialIFAttIndex = new IFSlopeFrequencyBuilderCfg.SpecialIFATTIndexDelegate(this.SpecialIFAttIndexMethod)
                }
            };
            // The second constructor argument falls from 7 to 5 to 4 across the three filters. The
            // start and stop references shrink with the filter: here they are 230000001.0 and
            // 4.0E+07, against 4.0E+08 and 8.0E+07 for the 164 MHz filter; the step stays at
            // 2.0E+07.
            this.mConfiguration[ModularInstruments.IfOutputFilters.filter82MHz] = new IFSlopeAdditionalCfgSingle { 
                FilterCfg = new IFSlopeFilterConfigure(84.0, 5) { 
                    CHipSignalCfg = new ChirpBw[] { 
                        new ChirpBw(0x7fffffff, _AlignBW._200MHz)
                    }
                },
                BuildConfiguration = new IFSlopeFrequencyBuilderCfg { 
                    FilterStartRef = 230000001.0,
                    FilterStepRef = 2.0E+07,
                    FilterStopRef = 40000000.0,
                    IsSkipBand = new IFSlopeFrequencyBuilderCfg.IsSkipBandDelegate(this.GenericIsSkippedBand),
                    SpecialIFAttIndex = new IFSlopeFrequencyBuilderCfg.SpecialIFATTIndexDelegate(this.SpecialIFAttIndexMethod)
                }
            };
            this.mConfiguration[ModularInstruments.IfOutputFilters.filter41MHz] = new IFSlopeAdditionalCfgSingle { 
                FilterCfg = new IFSlopeFilterConfigure(44.0, 4) { 
                    CHipSignalCfg = new ChirpBw[] { 
                        new ChirpBw(0x7fffffff, _AlignBW._200MHz)
                    }
                },
                BuildConfiguration = new IFSlopeFrequencyBuilderCfg { 
                    FilterStartRef = 220000001.0,
                    FilterStepRef = 10000000.0,
                    FilterStopRef = 20000000.0,
                    IsSkipBand = new IFSlopeFrequencyBuilderCfg.IsSkipBandDelegate(this.GenericIsSkippedBand),
                    SpecialIFAttIndex = new IFSlopeFrequencyBuilderCfg.SpecialIFATTIndexDelegate(this.SpecialIFAttIndexMethod)
                }
            };
        }

        /// <summary>
        /// Adds nothing of its own: the index is passed unchanged to the base class's generic rule.
        /// </summary>
        internal override int SpecialIFAttIndexMethod(int index)
        {
            return base.GenericSpecialIFAttIndexMethod(index);
        }
    }
}
