namespace Agilent.ModularInstruments.M9214.MoonstoneAPI {
    /// <summary>Represents a field from a waveform file or online data producer</summary>
    public class Field {
        // the following are identical with the instance fields of FieldRec
        private bool m_Constant;
        private ArbDataFormat m_DataFormat;
        private int m_DataMarkMask;
        private ArbDataSource m_DataSource;
        private uint m_Length;
        private int m_Marks;
        private int m_MapSelect;
        private MemorySegment m_MemorySegment;

        internal int FieldIndex;    // record position

        #region Constructors

        /// <summary>
        /// Default (blank) Field constructor.  
        /// This is provided so  it's possible to manually create an IField for usage.
        /// If this is not called no Fields created by the GetWaveFile Method must have 
        /// their properties set (other than Constant - false is default).
        /// DataMark=15
        /// </summary>
        public Field() {
            // Both parameterized constructors chain here, so the mask is 0xF unless a mask is
            // passed explicitly.
            m_DataMarkMask = 0xF;  // Default to processing all marks
        }

        /// <summary>
        /// Parameterized Field constructor.  
        /// This is provided so it's possible to manually create an IField for usage.
        /// If this is not called no Fields created by the GetWaveFile Method must have their 
        /// properties set (other than Constant - false is default), otherwise exceptions may 
        /// result when calling the Modulation Instrument and using said created Field
        /// </summary>
        /// <param name="constant">true if the field contains a single data value; false otherwise</param>
        /// <param name="dataFormat">An ArbDataFormat indicating the format of the arb data</param>
        /// <param name="dataSource">An ArbDataSource value indicating the source of the data</param>
        /// <param name="length">The number of samples to output in the field</param>
        /// <param name="marks">the specification marks to be output while outputting the field</param>
        /// <param name="mapSelect">map bank to select for a symbol-mapped data field</param>
        /// <param name="memorySegment">a memory segment object used to store the field data on the board</param>
        public Field(bool constant, ArbDataFormat dataFormat,
                     ArbDataSource dataSource, uint length,
                    int marks, int mapSelect, MemorySegment memorySegment)
            : this() {
            // DataMarkMask keeps the 0xF default from this(), because this overload takes no mask.
            m_Constant = constant;
            m_DataFormat = dataFormat;
            m_DataSource = dataSource;
            m_Length = length;
            m_Marks = marks;
            m_MapSelect = mapSelect;
            m_MemorySegment = memorySegment;
        }

        /// <summary>
        /// Parameterized Field constructor.  This is provided so it's possible to manually create an IField for usage.
        /// If this is not called no Fields created by the GetWaveFile Method must have 
        /// their properties set (other than Constant - false is default), otherwise exceptions may result when calling 
        /// the Modulation Instrument and using said created Field
        /// </summary>
        /// <param name="constant">True if the field contains a single data value; false otherwise</param>
        /// <param name="dataFormat">An ArbDataFormat indicating the format of the arb data</param>
        /// <param name="dataSource">An ArbDataSource indicating the source of the data</param>
        /// <param name="length">The number of samples to output in the field</param>
        /// <param name="marks">The specification marks to be output while outputting the field</param>
        /// <param name="mapSelect">Map bank to select for a symbol-mapped data field</param>
        /// <param name="memorySegment">A memory segment object used to store the field data on the board</param>
        /// <param name="dataMarkMask">Mask off the this.Marks before writing to register</param>
        public Field(bool constant, ArbDataFormat dataFormat,
            ArbDataSource dataSource, uint length, int marks,
            int mapSelect, MemorySegment memorySegment, int dataMarkMask)
            : this() {
            m_Constant = constant;
            m_DataFormat = dataFormat;
            m_DataSource = dataSource;
            m_Length = length;
            m_Marks = marks;
            m_MapSelect = mapSelect;
            m_MemorySegment = memorySegment;
            // Overrides the default set by this(). It is stored as given, without the & 0xF
            // applied by the DataMarkMask setter, so bits above 3 can survive here.
            m_DataMarkMask = dataMarkMask;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Single data point indicator
        /// </summary>
        public bool Constant {
            get {
                return this.m_Constant;
            }
            set {
                m_Constant = value;
            }
        }

        /// <summary>
        /// The format of the field data
        /// </summary>
        public ArbDataFormat DataFormat {
            get {
                return this.m_DataFormat;
            }
            set {
                this.m_DataFormat = value;
            }
        }

        /// <summary>
        /// Is an ANDing expression that this.Marks is masked with before writing out.
        /// </summary>
        public int DataMarkMask {
            get {
                return this.m_DataMarkMask;
            }
            set {
                // Keeps only bits 0-3. For example, 0x1F is stored as 0xF and 0x10 as 0.
                m_DataMarkMask = value & 0xF;
            }
        }

        /// <summary>
        /// The source of the data
        /// </summary>
        public ArbDataSource DataSource {
            get {
                return this.m_DataSource;
            }
            set {
                this.m_DataSource = value;
            }
        }

        /// <summary>
        /// Number of samples in the field
        /// </summary>
        public uint Length {
            get {
                return this.m_Length;
            }
            set {
                // Not checked against MemorySegment.Length. The two lengths can differ.
                this.m_Length = value;
            }
        }

        /// <summary>
        /// Maps mark data through the one of 256 output map lookup b, 0 through 255, only 0 through 4 Utilized
        /// </summary>
        public int MapSelect {
            get {
                return this.m_MapSelect;
            }
            set {
                // No range check is applied. Any int is stored.
                this.m_MapSelect = value;
            }
        }

        /// <summary>
        /// Mark Bit values, only four are utilized, any value above 0xf will be masked off by Marks and 0xF, only 
        /// bits 0-3 are utilized in Marks
        /// </summary>
        public int Marks {
            get {
                return this.m_Marks;
            }
            set {
                // Stored unmasked. DataMarkMask is a separate value and is not applied here.
                m_Marks = value;
            }
        }

        /// <summary>
        /// Memmory Segment that this field is associated with
        /// </summary>
        public MemorySegment MemorySegment {
            get {
                return this.m_MemorySegment;
            }
            set {
                // May be left null, which the default constructor does.
                this.m_MemorySegment = value;
            }
        }
        #endregion
    }
}
