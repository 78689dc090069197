/*
 * Holds a band index with its start, stop and step values, from which that band's frequency points
 * are generated.
 */
using System;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Modules.Cal.Receiver
{
    internal class FreqBandListBandConfiguration
    {
        internal Int32 BandIndex { get; set; }
        internal double Start { get; set; }
        internal double Stop { get; set; }
        internal double Step { get; set; }
    }
}
