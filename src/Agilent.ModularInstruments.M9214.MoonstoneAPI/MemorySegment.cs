namespace Agilent.ModularInstruments.M9214.MoonstoneAPI {
    /// <summary>Represents a memory segment on the Modulation Instrument</summary>
    public class MemorySegment {

        private ArbDataFormat m_DataFormat;
        private uint m_Length;
        private bool m_Raw;

        // The following 4 fields are used internally by the driver.
        internal bool Configured;
        internal bool IsDram;
        internal MemoryBlock Block;
        internal MemorySegmentList SegmentList;

        #region Constructors
        /// <summary>
        /// Default Constructor. Use one of the available constructors.  Segments created this way will not 
        /// have a valid length and use the IQ64Bit data format.
        /// </summary>
        public MemorySegment() {
            // Only this constructor sets a format explicitly. Length stays 0, so the segment has
            // no valid size until Length is set.
            this.m_DataFormat = ArbDataFormat.IQ64Bit;
        }

        /// <summary>
        /// Parameterized constructor
        /// </summary>
        /// <param name="length">Size in samples</param>
        /// <param name="format">ArbDataFormat</param>
        public MemorySegment(uint length, ArbDataFormat format) {
            m_Length = length;
            m_DataFormat = format;
        }

        /// <summary>
        /// Parameterized constructor.  Should only be called when it is expected that the length of this segment will be changed.
        /// </summary>
        /// <param name="format">The ArbDataFormat to request for this segment.</param>
        public MemorySegment(ArbDataFormat format) {
            // Length stays 0 until assigned.
            m_DataFormat = format;
        }

        internal MemorySegment(uint length, ArbDataFormat format, bool raw)
            : this(length, format) {
            m_Raw = raw;
        }
        #endregion

        #region Properties

        /// <summary>
        /// The ArbDataFormat of this segment
        /// </summary>
        public ArbDataFormat DataFormat {
            get {
                return this.m_DataFormat;
            }
            set {
                this.m_DataFormat = value;
            }
        }

        /// <summary>The number of samples in this segment</summary>
        public uint Length {
            get {
                return m_Length;
            }
            set {
                // Once configured, a length change also resizes the allocated block. Before that,
                // or when the value is unchanged, only the number is recorded.
                if (this.Configured && value != this.m_Length) {
                    // Only shrinking is supported on a configured segment, because the block
                    // cannot grow in place.
                    if (value > m_Length)
                        throw new System.ApplicationException("Cannot increase the size of a MemorySegment");
                    // Rounds up to whole words. For example, 100 samples at 16 per word need 7
                    // words.
                    int newBlockSize = (int)((value + this.SamplesPerWord - 1) / this.SamplesPerWord);
                    int blkMask = SegmentList.MinBlockSize - 1;
                    // Rounds up to a multiple of MinBlockSize, which must be a power of two for
                    // this mask to work. For example, 7 words with a minimum of 4 become 8.
                    newBlockSize = (newBlockSize + blkMask) & ~blkMask;
                    this.SegmentList.ResizeBlock(this.Block, newBlockSize);
                }
                // Set after ResizeBlock, so if the resize or the size check throws, the old length
                // is kept.
                m_Length = value;
            }
        }

        internal int MemoryAddress {
            get {
                // Valid only once Block has been assigned.
                return this.Block.Address;
            }
        }

        /// <summary>
        /// If set to true, indicates that this segment contains data in the AWGs on-board bit-packed format.  
        /// Ignored if cleared, or when supplied in an alternate format.
        /// </summary>
        public bool Raw {
            get {
                return this.m_Raw;
            }
            set {
                this.m_Raw = value;
            }
        }

        internal int Size {
            get {
                uint samplesPerWord = this.SamplesPerWord;
                // Same word rounding as the resize in Length, but without block-size alignment.
                // For example, 33 samples at 16 per word give 3.
                return (int)((this.m_Length + samplesPerWord - 1) / samplesPerWord);
            }
        }

        internal uint SamplesPerWord {
            get {
                int pack = new DataFormat(this.m_DataFormat).Pack;
                // Pack 0 gives 16 samples per word, Pack 1 gives 8, and Pack 2 gives 4.
                return (uint)(16 >> pack);
            }
        }
        #endregion
    }
}
