using System;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    /// <summary>
    /// One alignment frequency and the hardware band it is measured in.
    /// </summary>
    [Serializable]
    public struct FrequencyBand
    {
        /// <summary>
        /// The hardware frequency band index.
        /// </summary>
        public int BandIndex { get; set; }

        /// <summary>
        /// The frequency in Hz.
        /// </summary>
        public double Frequency { get; set; }
    }
}
