using System;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Common
{
    /// <summary>
    /// Control of a board's two synthesisers: the first VCO (reference/LO1) and the second VCO (the LO output).
    /// In combine mode the board's hook splits a requested output frequency between the two; otherwise the second VCO alone is tuned.
    /// </summary>
    public class CommonLOCntrl
    {
        #region Member Variables
        private double m_OutputFreq;
        #endregion

        public CommonLOCntrl(AbstractHMCBase vco1, AbstractHMCBase vco2)
        {
            Vco1 = vco1;
            Vco2 = vco2;
        }

        /// <summary>The first synthesiser.</summary>
        public AbstractHMCBase Vco1 { get; private set; }

        /// <summary>The second synthesiser, which gives the LO output.</summary>
        public AbstractHMCBase Vco2 { get; private set; }

        /// <summary>Whether the board's CombineTuningFreqHook tunes both synthesisers for an output frequency.</summary>
        public bool CombineMode { get; set; }

        /// <summary>The board's tuning of both synthesisers for a second-VCO frequency.</summary>
        public Action<double> CombineTuningFreqHook { get; set; }

        /// <summary>
        /// The LO output frequency in Hz; setting it tunes the synthesisers (applied by their Apply).
        /// </summary>
        public double OutputFreq
        {
            get { return m_OutputFreq; }
            set
            {
                // The value is stored before tuning, so it is kept even if tuning throws.
                m_OutputFreq = value;
                // Combine mode without a hook falls back to tuning the second VCO alone.
                if (CombineMode && CombineTuningFreqHook != null)
                {
                    CombineTuningFreqHook(value);
                }
                else
                {
                    Vco2.VCOFrequency = value;
                }
            }
        }
    }
}
