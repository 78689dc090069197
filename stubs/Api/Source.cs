// Stands in for the instrument API's source interfaces and enums (Agilent.ModularInstruments.Source).
using System;

namespace Agilent.ModularInstruments.Source
{
    public interface ISource { }
    public interface ISourceScenario { }
    /// <summary>The formats of waveform files the source loads; the interleaved ones first, in order of record size (17, 16, 8, 4 bytes).</summary>
    public enum BinaryFileFormats
    {
        InterleavedDoublePlusMarkers, InterleavedDouble, InterleavedSingle, InterleavedSignedInt16,
        Unknown, Auto,
        // the names the upload path (UploadArbFile) reads the same layouts by: doubles with markers, doubles, singles, shorts
        ASCII = InterleavedDoublePlusMarkers, Double = InterleavedDouble, Int16 = InterleavedSingle, Int32 = InterleavedSignedInt16,
    }
}
