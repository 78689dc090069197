using System;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Digitizer
{
    /// <summary>
    /// Accumulation settings of a digitizer channel: vector averaging, power summing or histogram binning of the captured samples.
    /// </summary>
    [Serializable]
    public class Accumulation
    {
        #region Member Variables
        private AccumulationModes m_Mode = AccumulationModes.Off;
        internal bool m_NeedApply;
        internal int m_HistogramCounterSize;
        internal int m_HistogramISize;
        internal int m_HistogramQSize;
        internal int m_HistogramIGain;
        internal int m_HistogramQGain;
        internal bool m_HistogramOutOfRange;
        internal double m_HistogramIOffset;
        internal double m_HistogramQOffset;
        #endregion

        /// <summary>
        /// The accumulation mode; a change is applied to the hardware on the next apply.
        /// </summary>
        public AccumulationModes Mode
        {
            get { return m_Mode; }
            // Mode flags an apply only on a real change. The histogram setters below flag it on
            // every set, even when the value is the same.
            set { if (m_Mode != value) { m_Mode = value; m_NeedApply = true; } }
        }

        /// <summary>Number of histogram bits of I.</summary>
        public int HistogramISize
        {
            get { return m_HistogramISize; }
            set { m_HistogramISize = value; m_NeedApply = true; }
        }

        /// <summary>Number of histogram bits of Q.</summary>
        public int HistogramQSize
        {
            get { return m_HistogramQSize; }
            set { m_HistogramQSize = value; m_NeedApply = true; }
        }

        /// <summary>Gain (left shift) of I before binning.</summary>
        public int HistogramIGain
        {
            get { return m_HistogramIGain; }
            set { m_HistogramIGain = value; m_NeedApply = true; }
        }

        /// <summary>Gain (left shift) of Q before binning.</summary>
        public int HistogramQGain
        {
            get { return m_HistogramQGain; }
            set { m_HistogramQGain = value; m_NeedApply = true; }
        }

        /// <summary>Whether out-of-range samples are counted in the edge bins.</summary>
        public bool HistogramOutOfRange
        {
            get { return m_HistogramOutOfRange; }
            set { m_HistogramOutOfRange = value; m_NeedApply = true; }
        }

        /// <summary>
        /// Back to no accumulation and empty histogram settings.
        /// </summary>
        public void Reset()
        {
            m_Mode = AccumulationModes.Off;
            // Counter size and offsets have no public setter here, and only Reset clears them.
            m_HistogramCounterSize = m_HistogramISize = m_HistogramQSize = 0;
            m_HistogramIGain = m_HistogramQGain = 0;
            m_HistogramOutOfRange = false;
            m_HistogramIOffset = m_HistogramQOffset = 0;
            // Flagged even when everything was already at default, so the next apply always sees a
            // change.
            m_NeedApply = true;
        }
    }
}
