namespace Agilent.ModularInstruments.M9214.MoonstoneAPI
{
    /// <summary>
    /// Types of data that can be loaded into a carrier's playback engine.
    /// </summary>
    public enum ArbDataFormat
    {
        /// <summary>
        /// 16-Bit I-only data.
        /// </summary>
        IOnly16Bit = 0x42,
        /// <summary>
        /// 32-Bit I-only data.
        /// </summary>
        IOnly32Bit = 0x63,
        /// <summary>
        /// 32-Bit I+Q data, encoded 16 bits per field.
        /// </summary>
        IQ32Bit = 3,
        /// <summary>
        /// 64-Bit I+Q data, encoded 10 bits per field, with padding to 32 bits per field.
        /// </summary>
        IQ64Bit = 0x24,
        /// <summary>
        /// 32-bit symbol data, 4 bits per symbol.  8 symbols per 32-bit common word
        /// </summary>
        Symbol4Bit = 128,
        /// <summary>
        /// 32-bit symbol data, 8 bits per symbol.  4 symbols per 32-bit common word.
        /// </summary>
        Symbol8Bit = 129,
        /// <summary>
        /// 32-bit DUC input data, 16 bits per symbol.  2 symbols per 32-bit common word.
        /// </summary>
        Symbol16Bit = 130,
        /// <summary>
        /// 32-bit DUC input data, 32 bits per symbol.  1 symbols per 32-bit common word.
        /// </summary>
        Symbol32Bit = 131,
        /// <summary>
        /// 64-bit DUC input data, 32 bits each for I and Q channel.
        /// </summary>
        Symbol64Bit = 132,
        /// <summary>
        /// Control Stream data.
        /// </summary>
        Control = 4,
        /// <summary>
        /// ASCII text I+Q data, loaded as 64-Bit I+Q data.
        /// </summary>
        ASCII = IQ64Bit,
        /// <summary>
        /// Signed 16-Bit I and Q fields, i.e. 32-Bit I+Q data.
        /// </summary>
        IQ16BitSigned = IQ32Bit,
    }
}
