/*
 * Settable property bag describing a digitizer capture for a peer-to-peer transfer: capture ID,
 * sample range, scale, overload flag, data format and byte count, none of them validated.
 */
using System.Reflection;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Peer2Peer
{
    [System.Runtime.InteropServices.ComVisible(true)]
    [Obfuscation(Exclude = true)]
    public class PeerToPeerDigitizerArgs : IPeerToPeerDigitizerArgs
    {
        public int CaptureID { get; set; }
        public int StartSample { get; set; }
        public int NumSamples { get; set; }
        public double ScaleFactor { get; set; }
        public bool Overload { get; set; }
        public PeerToPeerDataFormatEnum DataFormat { get; set; }
        public long NumBytes { get; set; }
    }
}
