/*
 * Decodes a capture's tag record, an array of int words, into trigger and filter-state fields by
 * word index and bit mask. GetTimeOffset and GetPhaseOffset combine these fields with a channel's
 * capture settings to give the time and phase offset of the captured data; channel 0 reads the A
 * fields and any other channel reads the B fields.
 */
using System;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Digitizer
{
    public class TagTriggerState
    {
        int[] m_tagData;

        public TagTriggerState(int[] tagData)
        {
            // Keeps the array reference, so later changes to the array show through the
            // properties.
            m_tagData = tagData;
        }

        internal int[] TagData
        {
            get { return m_tagData; }
        }

        internal uint StartAddress
        {
            get { return (uint)m_tagData[0]; }
        }

        public int TrigDelay
        {
            // Word 1 packs bits 0-7 as TrigDelay, bits 8-15 as TrigTimeAdj and bit 16 as
            // StartPhase; e.g. 0x00010305 gives 5, 3 and 1.
            get { return m_tagData[1] & 0xff; }
        }

        public int TrigTimeAdj
        {
            get { return (m_tagData[1] >> 8) & 0xff; }
        }

        internal int StartPhase
        {
            get
            {
                return (m_tagData[1] >> 16) & 1; 
            }
        }

        public Int64 TrigTime
        {
            // Masking word 2 with 0xffffffff yields a long holding its bits unsigned, so a word of
            // -1 adds 4294967295 rather than -1 before word 3 is added as the upper 32 bits.
            get { return (Int64)(m_tagData[2] & 0xffffffff) + ((Int64)m_tagData[3] << 32); }
        }
        internal uint Meas0SampCount
        {
            get { return (uint)m_tagData[4]; }
        }

        internal uint Meas1SampCount
        {
            get { return (uint)m_tagData[5]; }
        }

        internal int MagTrigDelay
        {
            get { return m_tagData[6]; }
        }

        internal int DecimationStateB
        {
            // Words 7 to 14 keep only their low 24 bits.
            get { return m_tagData[7] & 0xffffff; }
        }

        internal int ResamplerTimeB
        {
            get { return m_tagData[8] & 0xffffff; }
        }

        internal int FirstLoPhaseB
        {
            get { return m_tagData[9] & 0xffffff; }
        }

        public int DecimationStateA
        {
            get { return m_tagData[10] & 0xffffff; }
        }

        public int ResamplerTimeA
        {
            get { return m_tagData[11] & 0xffffff; }
        }

        public int FirstLoPhaseA
        {
            get { return m_tagData[12] & 0xffffff; }
        }
        internal int InputFilterState
        {
            get { return m_tagData[13] & 0xffffff; }
        }

        internal int OutputFilterState
        {
            get { return m_tagData[14] & 0xffffff; }
        }

        public double GetTimeOffset(int channel, CaptureSettings settings)
        {
            return GetTimeOffset(channel, settings, TimeOffsets.Total);
        }

        /// <summary>
        /// Sums an input-rate part and an output-rate part; choice Input skips the output part,
        /// Output skips the input part and Total keeps both.
        /// </summary>
        private double GetTimeOffset(int channel, CaptureSettings settings, TimeOffsets choice)
        {
            double offset = 0;
            int filterSelection = 0;
            double inputSampleTime = 1 / settings.Channel[channel].InputSampleRate;
            double outputSampleTime = 1 / settings.Channel[channel].SampleRate;
        
            if (choice != TimeOffsets.Output)
            {
                offset += this.TrigTimeAdj * inputSampleTime;
                filterSelection = channel == 0 ? 0 : 2;
                // Channel 0 reads bits 0-1 of InputFilterState and other channels bits 2-3; e.g. a
                // state of 0b1110 gives 2 for channel 0 and 3 for channel 1.
                offset += ((InputFilterState >> filterSelection) & 3) * inputSampleTime;
            }

            if (choice != TimeOffsets.Input)
            {
                int resamplerTime = (channel == 0 ? this.ResamplerTimeA : this.ResamplerTimeB);
                int decimationState = (channel == 0 ? this.DecimationStateA : this.DecimationStateB);
                // Resampler time in input periods minus half the decimation state in output
                // periods, divided by 4194304 (2^22).
                offset += ((resamplerTime * inputSampleTime) - ((decimationState * outputSampleTime) / 2)) / 4194304;
                filterSelection = channel == 0 ? 0 : 3;
                // The output filter state uses 3 bits, bits 0-2 for channel 0 and bits 3-5
                // otherwise.
                offset += ((OutputFilterState >> filterSelection) & 7) * outputSampleTime;
                offset += settings.Channel[channel].TriggerDelay * outputSampleTime;
            }

            return offset;
        }

        /// <summary>
        /// Uses only the output-rate time offset; the 24-bit FirstLoPhase field divided by 16777216
        /// (2^24) adds a fraction in [0, 1), and an odd TrigTimeAdj adds 0.5.
        /// </summary>
        public double GetPhaseOffset(int channel, CaptureSettings settings)
        {
            double StablePhase = 0.0;
            double offsetFreq = settings.Channel[channel].OffsetFrequency + StablePhase;
            double tOffset = GetTimeOffset(channel, settings, TimeOffsets.Output);
            return (-1.0 * offsetFreq * tOffset) +
                ((channel == 0 ? this.FirstLoPhaseA : this.FirstLoPhaseB) / 16777216.0) +
                (.5 * (TrigTimeAdj & 1));
        }

        enum TimeOffsets
        {
            Total = 0,
            Input,
            Output
        }
    }
}
