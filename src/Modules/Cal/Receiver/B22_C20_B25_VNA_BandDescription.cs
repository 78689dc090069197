/*
 * Widens each receiver filter band by a frequency-dependent margin on both edges, clamps it to a
 * 50 MHz to 6.099 GHz window and emits sweep segments with a fixed step. Create loops over the
 * filters, GetRangeStep picks the margin, ProcessStop widens the upper edge, and Add writes one or
 * two entries per band, using the array position as BandIndex. The C25 subclass changes only the
 * margin rule.
 */
using System.Collections.Generic;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Modules.Cal.Receiver
{
    internal class FreqBandListBandConfCreatorB22C20 : IFreqBandConfigureCreator
    {
        internal double MinStart { get; set; }
        internal double MaxStop { get; set; }

        /// <summary>
        /// Step in Hz for every segment except the sub-100 MHz piece that Add splits off, which
        /// uses 5 MHz.
        /// </summary>
        internal double Step { get; set; }

        internal FreqBandListBandConfCreatorB22C20()
        {
            MinStart = 50e+6;
            MaxStop = 6.099e+9;
            Step = 10e+6;
        }

        public List<FreqBandListBandConfiguration> Create(ReceiverBandSettings[] filters)
        {
            List<FreqBandListBandConfiguration> vnaBandList = new List<FreqBandListBandConfiguration>();
            double start = 0;
            double stop = 0;
            // An empty array yields an empty list. Example: a 200-300 MHz filter becomes 180-340
            // MHz, because 200 MHz takes a 20 MHz margin and 300 MHz takes a 40 MHz one.
            for (int i = 0; i < filters.Length; i++)
            {
                start = filters[i].MinFreq_Hz;
                stop = filters[i].MaxFreq_Hz;

                #region  calculate start

                // The margin is chosen from the unwidened start frequency; the clamp below keeps
                // the result from falling under MinStart.
                start = start - GetRangeStep(start, i);

                if (start < MinStart)
                {
                    start = MinStart;
                }  

                #endregion

                #region calculate stop

                stop = ProcessStop(stop, i);

                #endregion

                Add(vnaBandList, start, stop, Step, i);
            }
            return vnaBandList;
        }

        /// <summary>
        /// A band that straddles 100 MHz is split into a part ending at 95 MHz with a 5 MHz step
        /// and a part starting at exactly 100 MHz, and both keep the same BandIndex. Example:
        /// 50-170 MHz gives 50-95 MHz and 100-170 MHz.
        /// </summary>
        protected virtual void Add(List<FreqBandListBandConfiguration> list, double start, double stop, double step, int i)
        {
            if (start < 100e6 && stop > 100e6)
            {
                list.Add(new FreqBandListBandConfiguration()
                {
                    BandIndex = i,
                    Start = start,
                    Stop = 95e6,
                    Step = 5e6
                });

                list.Add(new FreqBandListBandConfiguration()
                {
                    BandIndex = i,
                    Start = 100e6,
                    Stop = stop,
                    Step = step
                });

            }
            else
            {
                list.Add(new FreqBandListBandConfiguration()
                {
                    BandIndex = i,
                    Start = start,
                    Stop = stop,
                    Step = step
                });
            }
        }


        /// <summary>
        /// Up to 230 MHz the margin is 20 MHz, up to 400 MHz it is 40 MHz, and above that it is 80
        /// MHz; the band index is ignored here.
        /// </summary>
        protected virtual double GetRangeStep(double frequency, int bandIndex)
        {
            double rangeStep = 0;
            if (frequency <= 230e+6)
            {
                rangeStep = 20e6;
            }
            else if (frequency <= 400e+6)
            {
                rangeStep = 40e6;
            }
            else
            {
                rangeStep = 80e6;
            }
            return rangeStep;
        }


        /// <summary>
        /// Clamping happens after widening, so a stop near the top edge ends exactly at MaxStop.
        /// </summary>
        private double ProcessStop(double stop, int bandIndex)
        {
            double newStop = stop + GetRangeStep(stop, bandIndex);
            if (newStop > MaxStop)
            {
                return MaxStop;
            }
            return newStop;
        }
    }

    internal class FreqBandListBandConfCreatorC25 : FreqBandListBandConfCreatorB22C20
    {
        /// <summary>
        /// Positions 12 through 37 take a margin by position alone, 80 MHz for 34 to 36 and 20 MHz
        /// otherwise; other positions use the same frequency thresholds as the base class.
        /// </summary>
        protected override double GetRangeStep(double frequency, int bandIndex)
        {
            double rangeStep = 0;

            if ((bandIndex >= 12) && (bandIndex <= 37))
            {
                if ((bandIndex == 34) || (bandIndex == 35) || (bandIndex == 36))
                {
                    rangeStep = 80e6;
                }
                else
                {
                    rangeStep = 20e6;
                }
            }
            else
            {
                if (frequency <= 230e+6)
                {
                    rangeStep = 20e6;
                }
                else if (frequency <= 400e+6)
                {
                    rangeStep = 40e6;
                }
                else
                {
                    rangeStep = 80e6;
                }
            }
            return rangeStep;
        }
    }

}
