/*
 * Turns each band's start, stop and step into frequency points. Any exact multiple of 50e6 is
 * moved up by 1e6, and each band ends with its stop value.
 */
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver;
using System;
using System.Collections.Generic;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Modules.Cal.Receiver
{
    internal class RFFrequenclyListB22C20 : IFreqBandListCreator
    {
        public FrequencyBandList Create(List<FreqBandListBandConfiguration> configures)
        {
            FrequencyBandList mFreqBandList = new FrequencyBandList();
            foreach (FreqBandListBandConfiguration obj in configures)
            {
                // Example: Start 100e6, Stop 250e6, Step 60e6. ceil(2.5)=3 points give 101e6,
                // 160e6 and 220e6. Since 220e6 < Stop, 251e6 is added.
                int midCounter = (int)Math.Ceiling((obj.Stop - obj.Start) / obj.Step);
                double tmpFreq = 0;
                for (int i = 0; i < midCounter; i++)
                {
                    tmpFreq = obj.Start + i * obj.Step;
                    tmpFreq = tmpFreq % 50.0e6 == 0 ? tmpFreq + 1.0e6 : tmpFreq;
                    mFreqBandList.Add(obj.BandIndex, tmpFreq);
                }
                // When Start equals Stop, no points are generated, tmpFreq stays 0, and only Stop
                // is added, and only if it is positive.
                if (tmpFreq < obj.Stop)
                {
                    tmpFreq = obj.Stop % 50.0e6 == 0 ? obj.Stop + 1.0e6 : obj.Stop;
                    mFreqBandList.Add(obj.BandIndex, tmpFreq);
                }
            }
            return mFreqBandList;
        }
    }
}
