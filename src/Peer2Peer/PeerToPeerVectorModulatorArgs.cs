/*
 * Settable property bag for a vector modulator peer-to-peer transfer: reference name, modulation
 * type, data format and byte count, with no validation.
 */
using System.Reflection;
using Agilent.ModularInstruments.M9214.MoonstoneAPI;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Peer2Peer
{
    [System.Runtime.InteropServices.ComVisible(true)]
    [Obfuscation(Exclude = true)]
    public class PeerToPeerVectorModulatorArgs : IPeerToPeerVectorModulatorArgs
    {
        public string ReferenceName { get; set; }
        public ArbDataFormat ModulationType { get; set; }
        public PeerToPeerDataFormatEnum DataFormat { get; set; }
        public long NumBytes { get; set; }
    }
}
