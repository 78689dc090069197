using System;
using Agilent.ModularInstruments.Core.Register;
using Agilent.ModularInstruments.Core.DspLib;
using Agilent.ModularInstruments.Core.Recording;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.BBG;
using Agilent.ModularInstruments.Core.Utility;

namespace Agilent.ModularInstruments.M9214.MoonstoneAPI
{
    public class Arb
    {
        // Private Fields
        private ApplyMasks m_NeedApply;
        
        private SequenceList m_SequenceList;
        private MemorySegmentList m_BlockRamSegmentList;
        private MemorySegmentList m_DramSegmentList;

        private IRegDriver m_port;
        private TxFpga m_txFpga;

        private int m_SymbolSize;
        private int m_SymbolCounterSize;
        private BBG_SubModule m_SourceModule;
        private int m_AccumulationCount;
        private int m_UpSample1Count;
        private int m_UpSample2Count;
        private UpSampleMode m_UpSample1Mode;
        private UpSampleMode m_UpSample2Mode;

        // flags
        [FlagsAttribute]
        enum ApplyMasks : uint
        {
            None = 0,
            ApplySequencer = 1 << 0,
            ApplySymbolMapControl = 1 << 1,
            ApplyFpgaDownUpSampling = 1 << 2,
            ApplyFeldsparUpSampling = 1 << 3,
            ApplyAll = 0xFFFFFFFF
        }

        internal Arb(IRegDriver port, TxFpga txFpga, Agilent.MimeVia.ModuleDriver.TRxModule.Common.CommonSubModule TxMod)
        {
            m_port = port;
            m_txFpga = txFpga;
            m_SourceModule = (BBG_SubModule)TxMod;
            m_SequenceList = new SequenceList();
            m_BlockRamSegmentList = new MemorySegmentList(4096, 1);
            m_DramSegmentList = new MemorySegmentList(512*1024*1024, 4);
            Reset();
        }

        private Boolean PropertyChangePending(ApplyMasks bit)
        {
            return (m_NeedApply & bit) != 0;
        }

        private void ClearPropertyChangePending(ApplyMasks bit)
        {
            m_NeedApply &= ~bit;
        }

        /// <summary>
        /// This method is used by both of the SetMemory methods. It contains the entire contents of the
        /// each method. They are still separate methods for backwards compatibility reasons
        /// </summary>
        /// <typeparam name="T"> Data type of the samples contained in arbData </typeparam>
        /// <param name="segment"> MemorySegment to place the samples to.</param>
        /// <param name="sampleOffset">Sample offset within the data segment</param>
        /// <param name="arbData">ArraySegment containing samples to be placed into memory segment</param>
        /// <param name="marks">The marks for the samples to be placed into memory segment</param>
        private void SetMemoryBase<T>(MemorySegment segment, int sampleOffset, ArraySegment<T> arbData, Object marks, Boolean decrypt)
        {
            int remainingSamples;
            DataFormat format = new DataFormat(segment.DataFormat);
            int frameSize = format.SamplesPerWord;
            bool newPureRawData = !format.IsSymbol && !format.IsReal && arbData.GetType() != typeof(System.ArraySegment<Agilent.ModularInstruments.Core.DspLib.Complex>);

            // handle various types of Arb data
            if (newPureRawData)
            {
                remainingSamples = arbData.Count / 2;
            }
            else
            {
                remainingSamples = arbData.Count;
            }

            int outIndex = segment.MemoryAddress + sampleOffset / frameSize;

            // each frame is a 64 bit word
            int length = (segment.Raw) ? (int)(arbData.Count * (System.Buffer.ByteLength(arbData.Array) / (long)arbData.Array.Length) / 8) : (remainingSamples + frameSize - 1) / frameSize;
            int word32Length = length; // save this, for use converting the input data, we will modify length based on whether it is dram or block ram

            // write the data to memory
            if (segment.IsDram)
            {
                //////////////////////////////////////////////////////////
                // DRAM
                BitField cryptEn = null;
                try
                {
                    if (decrypt)
                    {
                        cryptEn = (BitField)m_SourceModule.Reg.Control.Field(ControlBF_BBG.CryptEn);
                        cryptEn.Write(1);
                        // Initialize the crypto pipeline keys before writing encrypted samples.
                        var key=m_SourceModule.Encryption.InitAppKey();
                        m_SourceModule.Reg.AppKeyLower.Write((int)(key&0xFFFFFFFF));
                        m_SourceModule.Reg.AppKeyUpper.Write((int)((key>>32)&0xFFFFFFFF));
                    }


                    // length of the resutls in 64-bit words, must be quad-aligned
                    length = (length + 3) & ~3;


                    // if this is raw data and fits the size then so we can take a quick path
                    if (segment.Raw && arbData is ArraySegment<int> && arbData.Count == length * 2 && !decrypt)
                    {
                        m_txFpga.WriteDram(outIndex, arbData);
                    }
                    else
                    {
                        // the input may not be quad-aligned
                        // so we must use the result array in this case
                        int[] result = new int[length * 2];

                        ConvertData(arbData.Array, arbData.Offset, word32Length, result, 0, segment.DataFormat, segment.Raw, marks, newPureRawData);
                        if (decrypt)
                        {
                            for (int i = 0; i < result.Length; i++)
                                result[i]=m_SourceModule.Encryption.Encrypt(result[i]);
                        }
                        m_txFpga.WriteDram(outIndex, new ArraySegment<int>(result));
                    }
                }
                finally
                {
                    // the decipher is switched off again whatever happened, or later plain uploads would go through it
                    if (cryptEn != null)
                        cryptEn.Write(0);
                }
            }
            else
            {
                //////////////////////////////////////////////////////////
                // Block Ram
                //
                //
                int[] result = new int[length * 2];
                int offset = 0; //destination array index

                ConvertData(arbData.Array, arbData.Offset, word32Length, result, offset, segment.DataFormat, segment.Raw, marks, newPureRawData);

                m_txFpga.WriteBlockRam(outIndex, new ArraySegment<int>(result));
            }

        }

        /// <summary>
        /// This method places the specified data samples into a specific memory segment, starting at the sample offset.
        /// </summary>
        /// <typeparam name="T"> Data type of the samples contained in arbData </typeparam>
        /// <param name="segment"> MemorySegment to place the samples to.</param>
        /// <param name="sampleOffset">Sample offset within the data segment</param>
        /// <param name="arbData">ArraySegment containing samples to be placed into memory segment</param>
        public void SetMemory<T>(MemorySegment segment, int sampleOffset, ArraySegment<T> arbData)
        {
            SetMemoryBase(segment, sampleOffset, arbData, null, false);
        }
        public void SetMemory<T>(MemorySegment segment, int sampleOffset, ArraySegment<T> arbData, Boolean encrypt)
        {
            SetMemoryBase(segment, sampleOffset, arbData, null, encrypt);
        }

        /// <summary>
        /// This method places the specified data with associated Mark Data into a specific memory segment,
        /// starting at the sample offset.
        /// </summary>
        /// <typeparam name="T"> Data type of the samples contained in arbData </typeparam>
        /// <param name="segment">MemorySegment to place the samples to.</param>
        /// <param name="sampleOffset">Sample offset within the data segment</param>
        /// <param name="arbData">ArraySegment containing samples to be placed into memory segment</param>
        /// <param name="markData">One byte stores 8 bits of mark data</param>
        public void SetMemory<T>(MemorySegment segment, int sampleOffset, ArraySegment<T> arbData, ArraySegment<byte> markData, Boolean encrypt)
        {
            SetMemoryBase(segment, sampleOffset, arbData, markData, encrypt);
        }
        public void SetMemory<T>(MemorySegment segment, int sampleOffset, ArraySegment<T> arbData, ArraySegment<byte> markData)
        {
            SetMemoryBase(segment, sampleOffset, arbData, markData, false);
        }

        /// <summary>
        /// This method will write the embedded control stream neccessary for the recording to the 
        /// control stream memory segment.
        /// </summary>
        /// <param name="segment">Memory segment to place the ControlStreamBuffer data into.
        /// This segment cannot be a Dram Segment.  Attempting to place a control stream into 
        /// a Dram segment will throw an exception.  </param>
        /// <param name="controlStream">ControlStreamBuffer resulting from a recording.</param>       
        public void SetMemory(MemorySegment segment, IRecordingBuffer controlStream)
        {
            if (segment.IsDram)
            {
                throw new Core.Utility.RecordingBufferException("ControlStreamBuffers cannot be added to Dram Memory segments.\n\r" + 
                    "ControlStreamBuffers can only be added to Block Ram Segments.");
            }

            int[] embeddedBuffer = controlStream.ConvertToArbEmbeddedControlStream();
            // This ArraySegment must have Raw=true set so the samples are "placed as is"
            //  and the Arb's internal logic does not perform unwanted calculations when selecting samples
            //  to be converted and placed into the destination memory segment
            segment.Raw = true;
            ArraySegment<int> embeddedBufferArraySegment = new ArraySegment<int>(embeddedBuffer);
            SetMemoryBase(segment, 0, embeddedBufferArraySegment, null, false);
        }
        /// <summary>
        /// This method consolidates the memory segments from the supplied list into a sorted list
        /// that contain a maximum of a single free space between segments. The order of the elements
        /// will be preserved.
        /// </summary>
        public void PackDram()
        {
            DramSegmentList.Pack((MemoryMoveDelegate)m_txFpga.MoveDram);
        }

        /// <summary>
        /// This method consolidates the memory segments from the supplied list into a sorted list
        /// that contain a maximum of a single free space between segments. The order of the elements
        /// will be preserved.
        /// </summary>
        public void PackBlockRam()
        {
            BlockRamSegmentList.Pack((MemoryMoveDelegate)m_txFpga.MoveBlockRam);
        }

        private void ConvertData(Object src, int srcOffset, int size, int[] dest, int destOffset, ArbDataFormat format, bool raw, object marks, bool InterleavedData)
        {
            Array arr = src as Array;

            if (arr == null)
                return;

            Type arrType = arr.GetType();

            bool hasMarks = false;
            ArraySegment<byte> markSegment;
            byte[] marksArray = null;

            DataFormat destFmt = new DataFormat(format);

            if (marks != null && destFmt.AcceptsMarks)
            {
                hasMarks = true;
                markSegment = (ArraySegment<byte>)marks;
                marksArray = markSegment.Array;
            }

            int count = Math.Min(size, (dest.Length / 2 - destOffset));

            if (raw)
            {
                int elementSize = System.Buffer.ByteLength(arr) / arr.Length;
                int bytesToCopy = Math.Min(count * 8, System.Buffer.ByteLength(arr));
                System.Buffer.BlockCopy(arr, srcOffset * elementSize, dest, destOffset * 8, bytesToCopy);
                return;
            }

            if (destFmt.IsSymbol)
            {
                int elementSize = System.Buffer.ByteLength(arr) / arr.Length;
                int symbolSize = ((1<<destFmt.Pack)<<2);
                int inputElementSize = symbolSize>>3;

                if(elementSize==inputElementSize)
                {
                    int bytesToCopy = Math.Min(count * 8, System.Buffer.ByteLength(arr));
                    System.Buffer.BlockCopy(arr, srcOffset * elementSize, dest, destOffset * 8, bytesToCopy);
                    return;
                }
                int elementsPerFrame = 1 << (4 - destFmt.Pack);
                int outElementCount = (arr.Length + elementsPerFrame - 1) / elementsPerFrame;
                count = Math.Min(count, outElementCount); // get count of output elements
                ulong mask = ~(ulong.MaxValue << symbolSize); // mask input values to required size
                int inIndx = srcOffset;
                for (int outIndx = 0; outIndx < count; ++outIndx)
                {
                    ulong value = 0;
                    int elements = Math.Min(elementsPerFrame, arr.Length - inIndx);
                    for (int i = 0; i < elements; ++i)
                    {
                        ulong element = Convert.ToUInt64(arr.GetValue(inIndx++));
                        value |= ((element) & mask) << i*symbolSize;
                    }
                    System.Buffer.BlockCopy(BitConverter.GetBytes(value), 0, dest, outIndx * 8, 8);
                }
                return;
            }

            if (arrType == typeof(Complex[]))
            {
                Complex[] complexes = (Complex[])src;

                if (destFmt.Size == 0) // 15 bit data
                {
                    int max = Math.Min(count * 2, arr.Length - srcOffset);
                    for (int i = 0; i < max; ++srcOffset)
                    {
                        double iVal = Math.Round(complexes[srcOffset].re * 32768);
                        double qVal = Math.Round(complexes[srcOffset].im * 32768);

                        short iShort = (short)(Math.Min(32767, Math.Max(-32768, iVal)));
                        short qShort = (short)(Math.Min(32767, Math.Max(-32768, qVal)));

                        int arbVal = (iShort & 0xFFFF);
                        arbVal |= (qShort << 16);

                        dest[destOffset++] = arbVal;
                        i++;
                    }
                }
                else // 23 bit data 
                {
                    int indeces = srcOffset;
                    int max = Math.Min(count, arr.Length - srcOffset);

                    for (int i = 0; i < max; ++indeces)
                    {

                        double iVal = Math.Round(complexes[indeces].re * 8388608);
                        double qVal = Math.Round(complexes[indeces].im * 8388608);

                        Int32 iint = (int)(Math.Min(8388607, Math.Max(-8388608, iVal)));
                        Int32 qint = (int)(Math.Min(8388607, Math.Max(-8388608, qVal)));

                        iint = iint << 8;
                        if (hasMarks)
                        {
                            iint |= marksArray[indeces];
                        }
                        qint = qint << 8;

                        dest[destOffset++] = iint;
                        dest[destOffset++] = qint;

                        i++;
                    }

                }
                return;
            }
            else if (arrType == typeof(float[]) || arrType == typeof(double[])) // two formats possible here
            {
                double[] doubles = null;
                float[] floats = null;
                if (arrType == typeof(double[]))
                {
                    doubles = (double[])arr;
                }
                else
                {
                    floats = (float[])arr;
                }

                if (destFmt.Size == 0) // 15 bit data
                {
                    int index = srcOffset;
                    int ivar = 0;
                    int max = Math.Min(count * 4, arr.Length - srcOffset);

                    for (int i = 0; i < max; ++index)
                    {
                        double value = 0;
                        if (arrType == typeof(double[]))
                        {
                            value = Math.Round(doubles[index] * 32768);
                        }
                        else
                        {
                            value = Math.Round(floats[index] * 32768);
                        }

                        Int16 valueShort = (short)(Math.Min(32767, Math.Max(-32768, value)));
                        if ((i & 1) == 0)
                        {
                            ivar = (valueShort & 0xFFFF);
                        }
                        else
                        {
                            ivar |= (valueShort) << 16;
                            dest[destOffset++] = ivar;
                        }

                        i++;
                    }
                }
                else // 23 bit data
                {
                    int count2 = 0;
                    int index = srcOffset;
                    int max = Math.Min(count * 2, arr.Length - srcOffset);

                    for (int i = 0; i < max; ++index)
                    {
                        double value = 0;
                        if (arrType == typeof(double[]))
                        {
                            value = Math.Round(doubles[index] * 8388608);
                        }
                        else
                        {
                            value = Math.Round(floats[index] * 8388608);
                        }

                        int valueInt = (int)(Math.Min(8388607, Math.Max(-8388608, value))) << 8;

                        //Place marks into dest array if mark data exists
                        if (hasMarks && (i & 1) == count2)
                        {
                            int markIndex = index / 2;
                            if (markIndex >= marksArray.Length) ///have to add this stop accessing of mark data beyond its end for case when we write one more time DRAM into specific location
                                markIndex = marksArray.Length - 1;
                            valueInt |= marksArray[markIndex];
                        }

                        dest[destOffset + i] = valueInt;

                        ++i;
                    }

                }

                return;
            }
            else if (arrType == typeof(short[]))
            {
                short[] shorts = (short[])arr;

                if (destFmt.Size == 0) // 15 bit data
                {
                    int ivar = 0;
                    int index = srcOffset;
                    int max = Math.Min(count * 4, arr.Length - srcOffset);
                    for (int i = 0; i < max; ++index)
                    {
                        Int16 value = shorts[index];
                        if ((i & 1) == 0)
                        {
                            ivar = (value & 0xFFFF);
                        }
                        else
                        {
                            ivar |= (value) << 16;
                            dest[destOffset++] = ivar;
                        }
                        i++;
                    }
                }
                else // 23 bit data
                {
                    int index = srcOffset;
                    int jIndex = 0;
                    int max = Math.Min(count * 2, arr.Length - srcOffset);

                    for (int i = 0; i < max; ++index)
                    {
                        int value = ((int)shorts[index]) << 16;

                        if (hasMarks && (i & 1) == jIndex)
                        {
                            value |= marksArray[index / 2];
                        }

                        dest[destOffset++] = value;

                        ++i;
                    }
                }
                return;
            }
            else
            {
                string s = string.Format("Arb Data type:{0}, not currently supported.", arr.GetType().ToString());
                throw new NotSupportedException(s);
            }
        }

        /// <summary>
        /// This method determines is the Arb has changes to be applied to the
        /// instr.
        /// </summary>
        internal void Apply(IRegDriver port, bool force)
        {
            if (force)
                m_NeedApply = ApplyMasks.ApplyAll;

            if ((m_NeedApply&ApplyMasks.ApplySequencer)!=0)
            {
                int addr = 0;

                Int32 segCount = m_SequenceList.Count;

                for (int i = 0; i < segCount; ++i)
                {
                    Sequence seq = m_SequenceList[i];

                    seq.FieldAddress = addr;

                    int count = seq.FieldList.Count;

                    foreach (Field field in seq.FieldList)
                    {
                        TxFpga.Field f = new TxFpga.Field();

                        DataFormat fieldFormat = new DataFormat(field.DataFormat);

                        f.Map = fieldFormat.Map;
                        f.MapSelect = field.MapSelect * (1 << Math.Max(0, (m_SymbolSize + m_SymbolCounterSize) - 4));
                        f.Pack = fieldFormat.Pack;
                        f.Real = fieldFormat.Real;
                        f.Size = fieldFormat.Size;

                        f.DataSource = (TxFpga.DataSource)(field).DataSource;
                        f.Marks = field.Marks;
                        bool isEnd = (field == seq.FieldList[seq.FieldList.Count - 1]);
                        f.End = isEnd ? 1 : 0;
                        f.Constant = field.Constant ? 1 : 0;
                        f.DataMarkMask = field.DataMarkMask;
                        f.Length = field.Length - 1;
                        f.StartAddress = field.MemorySegment == null ? 0 : field.MemorySegment.MemoryAddress;

                        field.FieldIndex = addr;
                        m_txFpga.FieldParameters[addr] = f.Parameters;
                        m_txFpga.FieldLength[addr] = (int)f.Length;
                        m_txFpga.FieldStartAddress[addr] = f.StartAddress;

                        ++addr;
                    }                  

                    TxFpga.Sequence s = new TxFpga.Sequence();

                    s.Repeats = seq.RepeatCount - 1;
                    s.Marks = seq.Marks;
                    s.FieldAddress = seq.FieldAddress;
                    s.Next = (seq.NextSequence);
                    s.TrigAdv = seq.TriggeredAdvance ? 1 : 0;
                    s.Abort = seq.Abort ? 1 : 0;

                    m_txFpga.Sequences[i] = s.ListRegister;
                    m_txFpga.SequenceRepeats[i] = s.RepeatsRegister;
                }

                m_txFpga.FieldCount = addr;
                m_txFpga.SequenceCount = segCount;

                m_txFpga.SetArb(port);
            }

            if ((m_NeedApply & ApplyMasks.ApplySymbolMapControl) != 0)
            {
                int MarkSize = (Math.Min(8, 12 - m_SymbolSize - m_SymbolCounterSize));
                int marks = ((1 << MarkSize) - 1) << (8 - MarkSize);
                ((RegBase)m_SourceModule.Reg.SymbolMapControl).Field(1).Value = marks;

                int SymIndex = ((1 << m_SymbolSize) - 1) << m_SymbolCounterSize;
                ((RegBase)m_SourceModule.Reg.SymbolMapControl).Field(0).Value = SymIndex;

                ((RegBase)m_SourceModule.Reg.SymbolMapControl).Apply(port, force);
            }

            if ((m_NeedApply & ApplyMasks.ApplyFpgaDownUpSampling) != 0)
            {
                ((RegBase)m_SourceModule.Reg.DownUpSampling).Field(2).Value = m_AccumulationCount - 1;
                ((RegBase)m_SourceModule.Reg.DownUpSampling).Field(1).Value = m_UpSample1Count - 1;
                ((RegBase)m_SourceModule.Reg.DownUpSampling).Field(0).Value = (m_UpSample1Mode == UpSampleMode.ZeroPad) ? 0 : 1;

                ((RegBase)m_SourceModule.Reg.DownUpSampling).Apply(port, force);
            }

            if ((m_NeedApply & ApplyMasks.ApplyFeldsparUpSampling) != 0)
            {
                m_SourceModule.RegFeldspar.FilterMode1.Field(FilterMode1BF.RepeatCount).Value = m_UpSample2Count - 1;
                m_SourceModule.RegFeldspar.FilterMode1.Field(FilterMode1BF.RepeatMode).Value = (m_UpSample2Mode == UpSampleMode.ZeroPadGainAdjust) ? 1 : 2;

                m_SourceModule.RegFeldspar.FilterMode1.Apply(port, force);
            }
            m_NeedApply = ApplyMasks.None;
        }


        /// <summary>
        /// This method sets the fields symbol map.  
        /// </summary>
        /// <typeparam name="T">Data type of the samples contained in map</typeparam>
        /// <param name="map">ArraySegment containing samples for the symbol map </param>
        /// <param name="mapSelect">Section to place the map</param>
        /// <param name="counterValue">Marco address offset</param>
        public void SetSymbolMap<T>(ArraySegment<T> map, int mapSelect, int counterValue)
        {
            int MarkSize = Math.Min(8, 12 - m_SymbolSize - m_SymbolCounterSize);

            // need to perform checks if the input makes sense
            if ((mapSelect < 0) || (mapSelect >= 1 << MarkSize))
            {
                throw new ArgumentOutOfRangeException("mapSelect");
            }

            if ((counterValue < 0) || (counterValue >= (1 << m_SymbolCounterSize)))
            {
                throw new ArgumentOutOfRangeException("counterValue");
            }

            if (map.Count < 1)
            {
                throw new ArgumentOutOfRangeException("map");
            }

            int symbolCount = map.Count >> (((typeof(T) == typeof(Complex)) ? 0 : 1));

            int symbolsize = 0;

            while (symbolCount > 1)
            {
                symbolsize++;
                symbolCount = symbolCount >> 1;
            }

            symbolsize = Math.Min(symbolsize, m_SymbolSize);

            symbolCount = 1 << symbolsize;

            int size = Math.Max(m_SymbolSize, 4 - m_SymbolCounterSize);

            int symbols = 1 << size;
            int dSize = size - symbolsize;

            // we produce 32 bits for symbol
            // and Q and I short values are in 32 bit word
            int[] map32 = new int[symbols * 2];

            if ((typeof(T) == typeof(double)) || (typeof(T) == typeof(float)))
            {
                int i = 0; int idx = map.Offset;

                // using format 23 - so we have Q and I values in 
                // lowest 24 bits
                while (i < symbolCount * 2)
                {
                    double value = Math.Round((Convert.ToDouble(map.Array.GetValue(idx)) * 8388608));

                    map32[i] = ((Int32)(Math.Min(8388607, Math.Max(-8388608, value)))) & 0xFFFFFF;

                    ++i;
                    ++idx;
                }
            }

            if (typeof(T) == typeof(Complex))
            {
                Complex[] complexes = (Complex[])(object)map.Array;
                int i = 0; int idx = map.Offset;

                while (i < symbolCount)
                {
                    double value = Math.Round(complexes[idx].re * 8388608);

                    map32[i * 2] = ((Int32)(Math.Min(8388607, Math.Max(-8388608, value)))) & 0xFFFFFF;

                    value = Math.Round(complexes[idx].im * 8388608);

                    map32[i * 2 + 1] = ((Int32)(Math.Min(8388607, Math.Max(-8388608, value)))) & 0xFFFFFF;

                    ++i;
                    ++idx;
                }
            }

            // fill up the rest
            for (int i = 0; i < dSize; i++)
            {
                System.Buffer.BlockCopy(map32, 0, map32, (symbolCount * 8) << i, ((symbolCount * 8) << i));
            }
        
            int index = 327680 + ((mapSelect * (1<<m_SymbolCounterSize)) + counterValue) * (symbols * 8);

            m_SourceModule.ActiveDriver.ArrayWrite(index, map32);
        }

        #region public properties


        internal bool NeedsValidate 
        { 
            get { return bNeedsValidate; } 
        }

        /// <summary>
        /// This method validates the state of the object, to ensure it is valid.
        /// </summary>
        internal void Validate()
        {
            if (!bNeedsValidate)
                return;
            //Symbol Map Control
            if (PropertyChangePending(ApplyMasks.ApplySymbolMapControl))
            {
                if ((m_SymbolSize + this.m_SymbolCounterSize) > 12)
                {
                    throw new ValidateFailedException("The sum of SymbolSize and SymbolCounterSize must be < 12");
                }
            }

            // IQ Mod Fpga
            if (PropertyChangePending(ApplyMasks.ApplyFpgaDownUpSampling))
            {
                if (m_UpSample1Mode == UpSampleMode.ZeroPadGainAdjust)
                {
                    throw new ValidateFailedException("UpSample1Mode cannot be set to ZeroPadGainAdjust");
                }
            }
            //Feldspar
            if (PropertyChangePending(ApplyMasks.ApplyFeldsparUpSampling))
            {
                if (m_UpSample2Mode == UpSampleMode.ZeroPad)
                {
                    throw new ValidateFailedException("UpSample2Mode cannot be set to ZeroPad");
                }
            }
            bNeedsValidate = false; 

        } // Validate

        /// <summary>
        /// This method returns value of bool property NeedApply.
        /// If we set that property to true all bits in private member m_NeedApply that determines which register should be wrote 
        /// in method Apply() or workaround related registers will be set. Otherwise we set them to zero 
        /// Thus changes that will be done to instrument wouldn't depend on current state of m_NeedApply.
        /// </summary>
        internal bool NeedApply
        {
            get 
            { 
                return m_NeedApply != 0; 
            }
            set 
            {
                m_NeedApply = ( value ) ? (ApplyMasks)uint.MaxValue : 0;
            }
        }

        public SequenceList SequenceList
        {
            get 
            { 
                m_NeedApply |= ApplyMasks.ApplySequencer;
                
                return m_SequenceList; 
            }
        }

        public MemorySegmentList BlockRamSegmentList
        {
            get { return m_BlockRamSegmentList; }
        }

        public MemorySegmentList DramSegmentList
        {
            get { return m_DramSegmentList; }
        }
        
        public int SymbolCounterSize
        {
            get { return m_SymbolCounterSize; }
            set
            {
                int val = Math.Max(0, value);
                if (val != m_SymbolCounterSize)
                {
                    m_SymbolCounterSize = val;
                    m_NeedApply |= ApplyMasks.ApplySymbolMapControl;
                    bNeedsValidate = true;
                }
            }
        }

        public int SymbolSize
        {
            get { return m_SymbolSize; }
            set 
            {
                int val = Math.Max(0, Math.Min(value, 12));
                if (val != m_SymbolSize)
                {
                    m_SymbolSize = val;
                    m_NeedApply |= ApplyMasks.ApplySymbolMapControl;
                    bNeedsValidate = true;
                }
            }
        }

        public int AccumulationCount
        {
            get { return m_AccumulationCount; }
            set
            {
                int val = Math.Max(1, Math.Min(value, 64) );
                if (val != m_AccumulationCount)
                {
                    m_AccumulationCount = val;
                    m_NeedApply |= ApplyMasks.ApplyFpgaDownUpSampling;
                }
            }
        }

        public int UpSample1Count
        {
            get { return m_UpSample1Count; }
            set
            {
                int val = Math.Max(1, Math.Min(value, 65536) );
                if (val != m_UpSample1Count)
                {
                    m_UpSample1Count = val;
                    m_NeedApply |= ApplyMasks.ApplyFpgaDownUpSampling;
                }
            }
        }

        public UpSampleMode UpSample1Mode
        {
            get 
            {
                return m_UpSample1Mode; 
            }
            set
            {
                if (value != m_UpSample1Mode)
                {
                    m_UpSample1Mode = value;
                    m_NeedApply |= ApplyMasks.ApplyFpgaDownUpSampling;
                    bNeedsValidate = true;
                }
            }
        }


        public void Reset()
        {
            m_SymbolSize = 4;
            m_SymbolCounterSize = 0;
            m_AccumulationCount = 1;
            m_UpSample1Count = 1;
            m_UpSample2Count = 1;

            m_NeedApply = ApplyMasks.ApplyAll;
            bNeedsValidate = false;
        }

        public int UpSample2Count
        {
            get { return m_UpSample2Count; }
            set
            {
                int val = Math.Max(1, Math.Min(value, 16) );
                if (val != m_UpSample2Count)
                {
                    m_UpSample2Count = val;
                    m_NeedApply |= ApplyMasks.ApplyFeldsparUpSampling;
                }
            }
        }


        private bool bNeedsValidate;


        public UpSampleMode UpSample2Mode
        {
            get
            { 
              return m_UpSample2Mode; 
            }
            set
            {
                if (value != m_UpSample2Mode)
                {
                    m_UpSample2Mode = value;
                    m_NeedApply |= ApplyMasks.ApplyFeldsparUpSampling;
                    bNeedsValidate = true;
                }
            }
        }
        #endregion
    }
}
