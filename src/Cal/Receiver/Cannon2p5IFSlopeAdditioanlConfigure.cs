/*
 * Builds the IF slope alignment settings for the C25 receiver, one entry per IfOutputFilters value
 * in the inherited mConfiguration dictionary. Each entry pairs a filter configuration with a
 * frequency builder. The builder's skip-band and special attenuation-index callbacks are delegates
 * bound to this instance's methods. Those methods read NFBandNunber and GpsaBandNumber each time
 * they are called, so the two counts can be set after construction and the callbacks see the
 * current values. Narrow and Wide use IsSkippedBand, Medium uses IsSkippedBand40MHz, and all three
 * use SpecialIFAttIndexMethod.
 */
using System.Collections.Generic;

using Agilent.ModularInstruments;

using Agilent.MimeVia.ModuleDriver.TRxModule.Modules.Cal.Receiver;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    /// <summary>
    /// Addition configure information when C25 align the if response
    /// </summary>
    internal class Cannon2p5IFSlopeAdditioanlConfigure:IFSlopeAdditionalCfg
    {
        /// <summary>
        /// Replaces mConfiguration with a fresh dictionary and fills exactly three keys, so a
        /// lookup for any other IfOutputFilters value finds no entry.
        /// </summary>
        internal Cannon2p5IFSlopeAdditioanlConfigure()
        {
            this.mConfiguration = new Dictionary<IfOutputFilters, IFSlopeAdditionalCfgSingle>();

            // All three entries use the same single-element chirp array. They differ in the
            // IFSlopeFilterConfigure arguments and in the builder's start, step and stop
            // references, and Medium also differs in its skip-band callback.
            this.mConfiguration[IfOutputFilters.Narrow] = new IFSlopeAdditionalCfgSingle 
                                                    { 
                                                        FilterCfg = new IFSlopeFilterConfigure(
                                                                                    164, 
                                                                                    7)
                                                                    {
                                                                        CHipSignalCfg = new ChirpBw[]{new ChirpBw(int.MaxValue,_AlignBW._200MHz)}
                                                                    }, 
                                                        BuildConfiguration = 
                                                            new IFSlopeFrequencyBuilderCfg()
                                                            { 
                                                                FilterStartRef=400e6,
                                                                FilterStepRef=20e+6,
                                                                FilterStopRef=80e+6,
                                                                IsSkipBand=new IFSlopeFrequencyBuilderCfg.IsSkipBandDelegate(IsSkippedBand),
                                                                SpecialIFAttIndex= new IFSlopeFrequencyBuilderCfg.SpecialIFATTIndexDelegate(SpecialIFAttIndexMethod)
                                                            },                                                   
                                                    };
            // Wide keeps the Narrow skip rule and the 20e6 step, but it starts just above 230e6
            // and stops at 40e6, where Narrow uses 400e6 and 80e6.
            this.mConfiguration[IfOutputFilters.Wide] = new IFSlopeAdditionalCfgSingle 
                                                    { 
                                                        FilterCfg = new IFSlopeFilterConfigure(
                                                                                    84, 
                                                                                    5)
                                                                    {
                                                                        CHipSignalCfg = new ChirpBw[]{new ChirpBw(int.MaxValue,_AlignBW._200MHz)}
                                                                    }, 
                                                        BuildConfiguration = 
                                                            new IFSlopeFrequencyBuilderCfg()
                                                            { 
                                                                FilterStartRef=2.30000001e+8,
                                                                FilterStepRef=20e+6,
                                                                FilterStopRef=40e+6,
                                                                IsSkipBand=new IFSlopeFrequencyBuilderCfg.IsSkipBandDelegate(IsSkippedBand),
                                                                SpecialIFAttIndex= new IFSlopeFrequencyBuilderCfg.SpecialIFATTIndexDelegate(SpecialIFAttIndexMethod)
                                                            },                                                   
                                                    };
            // Medium is the only entry with a 10e6 step and the only one using IsSkippedBand40MHz.
            // That callback keeps every band below GpsaBandNumber, not just the bands below
            // NFBandNunber plus 34 to 36.
            this.mConfiguration[IfOutputFilters.Medium] = new IFSlopeAdditionalCfgSingle 
                                                    { 
                                                        FilterCfg = new IFSlopeFilterConfigure(
                                                                                    44, 
                                                                                    4)
                                                                    {
                                                                        CHipSignalCfg = new ChirpBw[]{new ChirpBw(int.MaxValue,_AlignBW._200MHz)}
                                                                    },                                                    
                                                        BuildConfiguration = 
                                                            new IFSlopeFrequencyBuilderCfg()
                                                            { 
                                                                FilterStartRef=2.20000001e+8,
                                                                FilterStepRef=10e+6,
                                                                FilterStopRef=20e+6,
                                                                IsSkipBand=new IFSlopeFrequencyBuilderCfg.IsSkipBandDelegate(IsSkippedBand40MHz),
                                                                SpecialIFAttIndex= new IFSlopeFrequencyBuilderCfg.SpecialIFATTIndexDelegate(SpecialIFAttIndexMethod)
                                                            },                        
                                                        
                                                    };
 
        }

        /// <summary>
        /// Returns false (band kept) for an index that is below GpsaBandNumber and is either below
        /// NFBandNunber or equal to 34, 35 or 36; every other index returns true. With NFBandNunber
        /// 10 and GpsaBandNumber 40: band 5 is kept, band 20 skipped, band 35 kept and band 40
        /// skipped. If GpsaBandNumber were 30, band 35 would be skipped. With both counts still
        /// zero, every non-negative index is skipped.
        /// </summary>
        private bool IsSkippedBand(int bandIndex,bool isverify)
        {
            if (bandIndex < GpsaBandNumber)
            {
                return (bandIndex < NFBandNunber || 
                        34 == bandIndex || 
                        35 == bandIndex || 
                        36 == bandIndex)? false : true;
            }
            return true;
        }

        /// <summary>
        /// Keeps every index below GpsaBandNumber regardless of NFBandNunber. With GpsaBandNumber
        /// 40, band 20 is kept here, although IsSkippedBand skips it when NFBandNunber is 10.
        /// </summary>
        private bool IsSkippedBand40MHz(int bandIndex, bool isverify)
        {
            return (bandIndex < GpsaBandNumber) ? false : true;
        }

        /// <summary>
        /// Returns 8 for indices in the half-open range from NFBandNunber up to GpsaBandNumber and
        /// -1 elsewhere. With 10 and 40, index 9 gives -1, indices 10 and 39 give 8, and index 40
        /// gives -1. If NFBandNunber is not below GpsaBandNumber, the range is empty and every
        /// index gives -1.
        /// </summary>
        internal override int SpecialIFAttIndexMethod(int index)
        {
            return (index >= NFBandNunber && index < GpsaBandNumber)? 8 : -1;
        }

        /// <summary>
        /// Both counts are auto-properties that start at zero and are read on every callback call.
        /// Set them before the IsSkipBand or SpecialIFAttIndex delegates are invoked, or the
        /// callbacks work from zero.
        /// </summary>
        internal int NFBandNunber { get; set; }

        internal int GpsaBandNumber { get; set; }

    }
}
