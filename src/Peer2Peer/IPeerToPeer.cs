/*
 * Declares the COM-visible peer-to-peer transfer types. A provider lists its ports and exposes a
 * selected one. Each port has a role and a VISA session and runs an asynchronous job. Argument
 * interfaces describe data for a digitizer or a vector modulator. Both argument interfaces extend
 * one base that carries the byte count, so Prepare accepts either, and an implementation must test
 * which one it got.
 */
using System.Reflection;
using System.Runtime.InteropServices;
using Agilent.ModularInstruments.M9214.MoonstoneAPI;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Peer2Peer
{
    /// <summary>
    /// Because these types are COM-visible, reordering, adding or removing members changes the
    /// layout that COM clients bind to, and enum values cross that boundary as bare numbers.
    /// </summary>
    [ComVisible(true)]
    [Obfuscation(Exclude = true)]
    public interface IPeerToPeer
    {
        IPeerToPeerPort[] AvailablePeerToPeerPorts { get; }
        IPeerToPeerPort SelectedPeerToPeerPort { get; set; }
        void InitializePeerToPeerPorts();
    }

    [ComVisible(true)]
    [Obfuscation(Exclude = true)]
    public interface IPeerToPeerArgs
    {
        long NumBytes { get; set; }
    }

    [ComVisible(true)]
    [Obfuscation(Exclude = true)]
    public interface IPeerToPeerDigitizerArgs : IPeerToPeerArgs
    {
        int CaptureID { get; set; }
        int StartSample { get; set; }
        int NumSamples { get; set; }
        double ScaleFactor { get; set; }
        bool Overload { get; set; }
        PeerToPeerDataFormatEnum DataFormat { get; set; }
    }

    [ComVisible(true)]
    [Obfuscation(Exclude = true)]
    public interface IPeerToPeerPort
    {
        int PortID { get; }
        PeerToPeerPortRoleEnum Role { get; set; }
        int VisaSessionID { get; }
        int JobID { get; }
        bool IsFifo { get; }
        void Prepare(IPeerToPeerArgs Args);
        /// <summary>
        /// StartAsync hands back the job id only through JobId, which the implementation must
        /// assign before it returns.
        /// </summary>
        void StartAsync(int PeerVisaSessionId, short PeerSpace, ulong PeerOffset, long Length, out int JobId);
        bool Wait(int TimeoutMs);
        void Stop();
    }

    [ComVisible(true)]
    [Obfuscation(Exclude = true)]
    public interface IPeerToPeerVectorModulatorArgs : IPeerToPeerArgs
    {
        string ReferenceName { get; set; }
        ArbDataFormat ModulationType { get; set; }
        PeerToPeerDataFormatEnum DataFormat { get; set; }
    }

    [ComVisible(true)]
    [Obfuscation(Exclude = true)]
    public enum PeerToPeerDataFormatEnum
    {
        [Description("Unknown or Opaque")]
        Opaque = 0,
        [Description("8-bit signed integer")]
        I8 = 1,
        [Description("16-bit signed, 2’s complement, little-endian")]
        I16 = 2,
        [Description("32-bit signed, 2’s complement, little-endian")]
        I32 = 3,
        [Description("32-bit IEEE floating-point, little-endian")]
        F32 = 4,
        [Description("64-bit IEEE floating-point, little-endian")]
        F64 = 5,
        /// <summary>
        /// Shifting the raw value right by one drops the overload bit; for example, raw 7 gives
        /// sample 3 with overload set.
        /// </summary>
        [Description("31-bits same as I32.  LSB is overload")]
        K_I31V1 = 101,
        /// <summary>
        /// Shifting the raw value right by eight drops the marks; for example, raw 0x103 gives
        /// sample 1 with marks 0x03.
        /// </summary>
        [Description("24-bits same as I32LE.  Least significant 8 bits for marks")]
        K_I24M8 = 102,
        /// <summary>
        /// With 13 fraction bits, a raw value is divided by 8192, so raw 8192 is 1.0 and the
        /// largest raw value, 32767, is just under 4.0.
        /// </summary>
        [Description("16-bit signed I and Q, 2 integer and 13 fraction bits, little-endian")]
        S2p13B = 103,
        /// <summary>
        /// With 11 fraction bits, the divisor is 2048, so raw 2048 is 1.0.
        /// </summary>
        [Description("Signed I and Q, 10 integer and 11 fraction bits, in the DSP's 64-bit sample layout")]
        S10p11B4DspLayout = 104,
    }

    [ComVisible(true)]
    [Obfuscation(Exclude = true)]
    public enum PeerToPeerPortRoleEnum
    {
        [Description("Master Producer Peer-To-Peer Port Role")]
        MasterProducer = 0,
        [Description("Master Consumer Peer-To-Peer Port Role")]
        MasterConsumer = 1,
        [Description("Slave Producer Peer-To-Peer Port Role")]
        SlaveProducer = 2,
        [Description("Slave Consumer Peer-To-Peer Port Role")]
        SlaveConsumer = 3,
    }
}
