/*
 * Builds the frequency lists used for receiver alignment, with one entry per band. The configured
 * Build walks the band settings in order and clips each band to the window from FilterStartRef up
 * to systemStop minus FilterStopRef. It then picks that band's step and has SlopFreuenyBuilder
 * spread points across the clipped range. The other Build wraps one given frequency for one band.
 */
namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// builder an alignmment according to the input cfg
    /// </summary>
    internal class AlignmentDatabuilder
    {
        internal BandsAlignmentData Build(IFSlopeFrequencyBuilderCfg buildcfg, ReceiverBandSettings[] bands, bool interplate, double systemStop, bool isverify)
        {
            // Missing configuration or band settings give null rather than an empty result, so
            // callers must check for it.
            if (buildcfg == null || bands == null)
            {
                return null;
            }

            double stopwithouFileterStop = systemStop - buildcfg.FilterStopRef;
            BandsAlignmentData bandsalign = new BandsAlignmentData();
            List<SingleBandAlignmentData> list = new List<SingleBandAlignmentData>();
            
            for (int i = 0; i < bands.Length; i++)
            {
                // Bands lying wholly below the filter start reference have nothing in the window
                // and are dropped; the skip callback, when set, can drop more.
                if (bands[i].MaxFreq_Hz<buildcfg.FilterStartRef)
                {//Skip this band  
                    continue;
                }
                if ((buildcfg.IsSkipBand != null) && (buildcfg.IsSkipBand(i, isverify)))
                {
                    continue;
                }
                SingleBandAlignmentData data = new SingleBandAlignmentData();
                data.Band = i;

                // For example, a band of 1e9 to 3e9 Hz with FilterStartRef 1.5e9 and a clipped
                // system stop of 2.5e9 gives start 1.5e9 and stop 2.5e9.
                double start = Math.Max(bands[i].MinFreq_Hz, buildcfg.FilterStartRef);
                double stop = Math.Min(stopwithouFileterStop, bands[i].MaxFreq_Hz);

                double step = buildcfg.Step.ContainsKey(i) ? buildcfg.Step[i] : buildcfg.FilterStepRef;

                // Interpolation halves the step, which roughly doubles the number of points.
                step = interplate ? (step / 2) : step;
                // When the clipped stop is not above start, this returns null, and the band is
                // still added with null Frequencies.
                data.Frequencies = SlopFreuenyBuilder.BuilderFrequenciesDynamicStep(start, stop, step);

                data.IFAttIndex =  buildcfg.SpecialIFAttIndex(i);

                list.Add(data);
            }
            bandsalign.AlignDataList = list;

            return bandsalign;
        }

        /// <summary>
        /// Build the align data according to a certain frequency
        /// </summary>
        /// <param name="freqeuncy"></param>
        /// <param name="band"></param>
        /// <returns></returns>
        internal BandsAlignmentData Build(double freqeuncy,int band)
        {
            BandsAlignmentData bandsalign = new BandsAlignmentData();
            List<SingleBandAlignmentData> list = new List<SingleBandAlignmentData>();

            SingleBandAlignmentData data = new SingleBandAlignmentData();
            data.Band = band;
            data.Frequencies =SlopFreuenyBuilder.BuilderFrequenciesSingle(freqeuncy);
            list.Add(data);
            bandsalign.AlignDataList = list;

            return bandsalign;
        }
    }
}
