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
        Unknown, Auto, ASCII, Int16, Int32, Double,
    }
}
