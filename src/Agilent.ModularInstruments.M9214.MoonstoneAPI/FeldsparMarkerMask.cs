using System;
using System.Linq;

namespace Agilent.ModularInstruments.M9214.MoonstoneAPI
{
    /// <summary>
    /// Configurable waveform markers from carrier.
    /// </summary>
    [Flags]
    public enum FeldsparMarkerMask
    {
        /// <summary>
        /// Bit 0 - Triggered by the UserEvent control word.
        /// </summary>
        UserEvent = 0x0001,
        /// <summary>
        /// Bit 1 - Triggered by Trigger1.
        /// </summary>
        Trigger1 = 0x0002,
        /// <summary>
        /// Bit 2 - Toggled high while waveform is playing and low when the generator is idle.
        /// </summary>
        SrcEn = 0x0004,
        /// <summary>
        /// Bit 3 - Asserted during the first repeat cycle at the period specified in the Periodic Mark config control word.
        /// </summary>
        PeriodMark = 0x0008,
        /// <summary>
        /// Bit 4 - Mask value for field 0 (mFieldSize = 4).
        /// </summary>
        DataMark0 = 0x0010,
        /// <summary>
        /// Bit 5 - Mask value for field 1.
        /// </summary>
        DataMark1 = 0x0020,
        /// <summary>
        /// Bit 6 - Mask value for field 2.
        /// </summary>
        DataMark2 = 0x0040,
        /// <summary>
        /// Bit 7 - Mask value for field 3.
        /// </summary>
        DataMark3 = 0x0080,
        /// <summary>
        /// Bit 8 - Mask value for symbol 0.
        /// </summary>
        FieldMark0 = 0x0100,
        /// <summary>
        /// Bit 9 - Mask value for symbol 1.
        /// </summary>
        FieldMark1 = 0x0200,
        /// <summary>
        /// Bit 10 - Mask value for symbol 2.
        /// </summary>
        FieldMark2 = 0x0400,
        /// <summary>
        /// Bit 11 - Mask value for symbol 3.
        /// </summary>
        FieldMark3 = 0x0800,
        /// <summary>
        /// Bit 12
        /// </summary>
        SeqMark0 = 0x1000,
        /// <summary>
        /// Bit 13
        /// </summary>
        SeqMark1 = 0x2000,
        /// <summary>
        /// Bit 14
        /// </summary>
        SeqMark2 = 0x4000,
        /// <summary>
        /// Bit 15
        /// </summary>
        SeqMark3 = 0x8000,
    }
}
