/*
 * Unpacks the integer value of an ArbDataFormat into bit fields: the pack code in bits 0-4, then
 * single flag bits for size (bit 5), real (bit 6) and symbol mapping (bit 7). Whether marks are
 * accepted is not taken from these bits; it is true only for IOnly32Bit and IQ64Bit. MemorySegment
 * reads Pack from here to work out how many samples fit in one word.
 */
namespace Agilent.ModularInstruments.M9214.MoonstoneAPI {
    /// <summary>
    /// The Field parameters data format.
    /// </summary>
    /// <remarks>
    /// Data Format
    /// Format 
    /// 0		16 bits		
    /// 1		32 bits		
    /// 2		64 bits		
    /// 3		128 bits		
    /// 0		4 bits/Sample		
    /// 1     2 bits/Sample		
    /// 2		1 bit/Sample		
    /// 3		Reserved
    /// </remarks>
    internal struct DataFormat {
        private int m_dataFormat;
        private bool m_bAcceptsMarks;

        public DataFormat(ArbDataFormat dataFormat) {
            m_dataFormat = (int)dataFormat;
            m_bAcceptsMarks = (dataFormat == ArbDataFormat.IOnly32Bit || dataFormat == ArbDataFormat.IQ64Bit);
        }

        public int Pack {
            get {
                // Five bits are kept, so Pack can be 0 to 31.
                return m_dataFormat & 0x1f;
            }
        }
        public int Size {
            get {
                return (m_dataFormat >> 5) & 1;
            }
        }
        public int Real {
            get {
                return (m_dataFormat >> 6) & 1;
            }
        }
        public int Map {
            get {
                return (m_dataFormat >> 7) & 1;
            }
        }
        public bool IsSymbol {
            get {
                return Map == 1;
            }
        }
        public bool IsReal {
            get {
                return Real == 1;
            }
        }
        public bool AcceptsMarks {
            get {
                return this.m_bAcceptsMarks;
            }
        }
        public int SamplesPerWord {
            get {
                // Pack 0 gives 16 samples per word and Pack 2 gives 4. For Pack 0 to 4 this is the
                // same value as MemorySegment's 16 >> pack.
                return (1 << (4 - Pack));
            }
        }
    }
}
