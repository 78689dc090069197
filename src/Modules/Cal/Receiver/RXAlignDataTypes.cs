using System;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Modules.Cal.Receiver
{
    /// <summary>
    /// One measured (or calculated) RF response alignment point: band, frequency and value.
    /// </summary>
    [Serializable]
    public class RXAlignCalPoint
    {
        /// <summary>
        /// Creates an empty point.
        /// </summary>
        public RXAlignCalPoint()
        {
        }

        /// <summary>
        /// Creates a point.
        /// </summary>
        /// <param name="hwBand">The hardware band index.</param>
        /// <param name="freq_Hz">The frequency in Hz.</param>
        /// <param name="calValue">The measured or calculated value (dB).</param>
        public RXAlignCalPoint(int hwBand, double freq_Hz, double calValue)
        {
            // No checks are made here. Band, frequency and value are stored as given, so a
            // negative band or frequency is kept.
            HWBand = hwBand;
            Freq_Hz = freq_Hz;
            CalValue = calValue;
        }

        /// <summary>
        /// The hardware band index.
        /// </summary>
        public int HWBand { get; set; }

        /// <summary>
        /// The frequency in Hz.
        /// </summary>
        public double Freq_Hz { get; set; }

        /// <summary>
        /// The measured or calculated value (dB).
        /// </summary>
        public double CalValue { get; set; }
    }

    /// <summary>
    /// One step of the RF response alignment's driving data: an FE gain state and what to do with it
    /// ("CALIBRATE", "CALCULATE" or "ZERO GAIN STATE").
    /// </summary>
    [Serializable]
    public class RXAlignDatapoint
    {
        /// <summary>
        /// The FE gain state, e.g. "-44" or "32*" (a trailing '*' marks the equivalent state).
        /// </summary>
        public string FeGainState { get; set; }

        /// <summary>
        /// The action for the gain state.
        /// </summary>
        public string Measurement { get; set; }
    }

    /// <summary>
    /// One term of a calculated FE gain state: the data of State, added ("+") or subtracted ("-").
    /// </summary>
    [Serializable]
    public class RXAlignCalcTerm
    {
        /// <summary>
        /// The FE gain state whose data the term uses.
        /// </summary>
        public string State { get; set; }

        /// <summary>
        /// "+" or "-".
        /// </summary>
        public string Sign { get; set; }
    }
}
