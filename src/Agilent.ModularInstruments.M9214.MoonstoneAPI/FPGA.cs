/*
 * Drives the baseband generator FPGA through an IRegDriver port and the BBG_Reg register set. It
 * keeps host-side copies of the field, sequence and block RAM tables, moves data to and from DRAM,
 * and pushes register state out. Callers fill the arrays returned by the table properties in place
 * and set the matching counts. They then call SetArb, which writes the first count entries of each
 * table to its FPGA address. ReadDram and WriteDram turn on the DramEn control bit only when it is
 * off and turn it off again afterwards; MoveDram holds the bit on, so its inner reads and writes
 * skip that toggling. The nested Field and Sequence classes pack and unpack the bit layouts of
 * single table entries.
 */
using System;
using System.Linq;
using Agilent.ModularInstruments.Core;
using Agilent.ModularInstruments.Core.Module;
using Agilent.ModularInstruments.Core.Register;
using Agilent.ModularInstruments.Core.Utility;
using Agilent.ModularInstruments.Core.DspLib;
using Agilent.ModularInstruments.Common.IO;
using Agilent.MimeVia.ModuleDriver.Core;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.BBG;


namespace Agilent.ModularInstruments.M9214.MoonstoneAPI
{
	class TxFpga
	{
		// Reserved Registers (M9046/48)
		internal const uint timerAddr                   = 0x000054;

		// PLDA Root Complex (M9046/48)
		const uint dramDataAddr                         = 0x010000;

		// PLDA Root Complex Descriptor Array (M9046/48)
		const uint pldaDma1Control4Addr                 = 0x020110;
		const uint pldaDmaChanAddrIncrement             = 0x040;                // PLDA Root Complex Descriptor Array Offset Address Increment For Bridges 3 and 4
		internal const uint dma1FreeAddr                = 0x02013c;
		internal const uint dma2FreeAddr                = 0x02017c;
		internal const uint dma3CountAddr               = 0x0201bc;


		// FPGA Controlled Registers
		const int blockRamAddr                          = 0x030000;
		/// <summary>
		/// Base addresses of the field parameter, field length, field start, sequence and sequence
		/// repeat tables, spaced 0x4000 apart; SetArb writes each table from its base.
		/// </summary>
		const int fieldParameterAddr                    = 0x038000;
		const int fieldLengthAddr                       = 0x03c000;
		const int fieldStartAddr                        = 0x040000;
		const int sequenceAddr                          = 0x044000;
		const int sequenceRepeatsAddr                   = 0x048000;
		internal const uint symbolMapAddr               = 0x050000;


		/// <summary>
		/// The field and sequence tables hold 0x1000 (4096) entries each, which matches the 12-bit
		/// FieldAddress and Next fields of Sequence.
		/// </summary>
		const int fieldLength                           = 0x1000;
		const int sequenceLength                        = 0x1000;
		/// <summary>
		/// Counted in 64-bit block RAM entries; the host buffer holds two ints per entry.
		/// </summary>
		internal const int blockRamLength				= 0x1000;

		/// <summary>
		/// Port used by the DRAM, block RAM and parameterless SetArb paths; the register objects in
		/// mModRegs are pushed through their own Apply and Write calls.
		/// </summary>
		IRegDriver mIOPort;		
		HardwareType mHwType;
		/// <summary>
		/// Number of leading entries of mField, mFieldLength and mFieldStartAddress that SetArb
		/// sends; keep it at most 4096, the array length.
		/// </summary>
		int mFieldCount;
		int[] mField;
		int[] mFieldLength;
		int[] mFieldStartAddress;
		int mSequenceCount;
		int[] mSequence;
		int[] mSequenceRepeats;
		/// <summary>
		/// Number of 64-bit block RAM entries in use; WriteBlockRam raises it to cover what it
		/// writes, and SetArb sends that many entries, which is twice as many ints.
		/// </summary>
		int mBlockRamCount;
		int[] mBlockRam;

		/// <summary>
		/// Register set cast from the CommonReg given to the constructor; the cast throws
		/// InvalidCastException if the object is not a BBG_Reg.
		/// </summary>
		BBG_Reg mModRegs;

		/// <summary>
		/// Allocates every table at full size, so the counts, not the array lengths, decide how
		/// much SetArb sends. ForceIdle is only assigned on the control register object here;
		/// elsewhere in this class such assignments are followed by an Apply before they take
		/// effect.
		/// </summary>
		public TxFpga(IRegDriver ioPort, HardwareType hwType, CommonReg registers)
		{
			mIOPort = ioPort;
			mHwType = hwType;
			mModRegs = (BBG_Reg)registers;

			mField = new int[fieldLength];
			mFieldLength = new int[fieldLength];
			mFieldStartAddress = new int[fieldLength];

			mSequence = new int[sequenceLength];
			mSequenceRepeats = new int[sequenceLength];

			// Two ints per 64-bit entry, since WriteBlockRam places entries at address * 8 bytes.
			mBlockRam = new int[blockRamLength * 2];

			mModRegs.Control.Field(ControlBF_BBG.ForceIdle).Value = 1;
		}

        #region Public Properties

        /// <summary>
        /// Returns the live array, not a copy, so callers edit entries in place before SetArb; the
        /// other table properties work the same way.
        /// </summary>
        public int[] FieldParameters
        {
			get { return mField; }
		}

		public int[] FieldLength
        {
			get { return mFieldLength; }
		}

		public int[] FieldStartAddress
        {
			get { return mFieldStartAddress; }
		}

		public int[] Sequences
        {
			get { return mSequence; }
		}

		public int[] SequenceRepeats
        {
			get { return mSequenceRepeats; }
		}

		public int[] BlockRam
        {
			get { return mBlockRam; }
		}

		/// <summary>
		/// SetArb passes this value straight to ArrayWrite as the number of entries to send; 0
		/// makes it skip the three field tables.
		/// </summary>
		public int FieldCount
        {
			get { return mFieldCount; }
			set { mFieldCount = value; }
		}

		public int SequenceCount
        {
			get { return mSequenceCount; }
			set { mSequenceCount = value; }
		}

		public int BlockRamCount
        {
			get { return mBlockRamCount; }
			set { mBlockRamCount = value; }
		}

		#endregion

		#region Public Methods

        public void Apply(bool force)
        {
			Apply(mIOPort, force);
		}

		/// <summary>
		/// Pushes the nineteen register objects in the listed order, Control first, passing force
		/// through to each Apply.
		/// </summary>
		public void Apply(IRegDriver port, bool force)
		{
			mModRegs.Control.Apply(force);
			mModRegs.MuxEnable.Apply(force);
			mModRegs.MuxFlow.Apply(force);
			mModRegs.MuxPause.Apply(force);
			mModRegs.SignalSelect0.Apply(force);
			mModRegs.SignalSelect1.Apply(force);
			mModRegs.LevelStretch.Apply(force);
			mModRegs.SyncControl.Apply(force);
			mModRegs.FeldsparMarkerMask.Apply(force);
			mModRegs.FeldsparMarkDelayA.Apply(force);
			mModRegs.FeldsparMarkDelayB.Apply(force);
			mModRegs.Timer.Apply(force);
			mModRegs.DacConstant.Apply(force);
			mModRegs.NoiseSeedNormal.Apply(force);
			mModRegs.NoiseSeedUniform.Apply(force);
			mModRegs.SymbolMapControl.Apply(force);
			mModRegs.DownUpSampling.Apply(force);
			mModRegs.PeriodicMarkCount.Apply(force);
			mModRegs.PeriodicMarkOffset.Apply(force);
		}

		/// <summary>
		/// Sets the DRAM read address first, then reads from there; the read has to follow the
		/// address write.
		/// </summary>
		public void ReadDram<T>(int address, ArraySegment<T> data)
        {
			mModRegs.DramReadAddress.Write(address);
			ReadDram<T>(data);
		}

		/// <summary>
		/// Reads the segment from the DRAM memory FIFO. T must be a primitive type, because
		/// Buffer.ByteLength rejects other arrays; the element size is the array's byte length
		/// divided by its element count.
		/// </summary>
		public void ReadDram<T>(ArraySegment<T> data)
        {
			int ElementSize = System.Buffer.ByteLength(data.Array) / data.Array.Length;
			int srcOffset = data.Offset * ElementSize;
			// Example: a 100-int segment is 400 bytes, and clearing the low five bits below leaves
			// 384, a multiple of 32, so up to 31 trailing bytes are not read.
			int byteLength = data.Count * ElementSize;
			// round length to burst size
			byteLength &= ~0x1f;

			// dramEn is true when DramEn was off. Only in that case does this method switch it on
			// and, at the end, back off, so a DRAM that was already enabled is left as it was.
			var dramEn = mModRegs.Control.Field(ControlBF_BBG.DramEn).Value == 0;
			if (dramEn)
            {
				// enable dram for reading
				mModRegs.Control.Field(ControlBF_BBG.DramEn).Value = 1;
				mModRegs.Control.Apply(true);
			}

			// With 384 bytes this writes 384 / 8 - 4 = 44.
			mModRegs.DramReadLength.Write(byteLength / 8 - 4);  // burst length in contexts (8 bytes)

			// Word count for the FIFO read: 384 bytes gives 96 ints.
			int transferSize = byteLength / 4;
			// An int[] backing array is read into directly at the segment's int offset; any other
			// element type goes through a temporary int buffer and a byte copy to srcOffset.
			int[] temp = data.Array as int[];
			if (temp != null)
				mIOPort.ReadFifo(AddressSpace.MemoryFifo, 0, transferSize, temp, srcOffset / 4);
			else
            {
				temp = new int[transferSize];
				mIOPort.ReadFifo(AddressSpace.MemoryFifo, 0, transferSize, temp);
				Buffer.BlockCopy(temp, 0, data.Array, srcOffset, byteLength);
			}

			if (dramEn) {
				mModRegs.Control.Field(ControlBF_BBG.DramEn).Value = 0;
				mModRegs.Control.Apply(true);
			}

		}

		/// <summary>
		/// Writes the segment to DRAM starting at address, streamed through the Memory space in
		/// chunks of at most 0x10000 bytes; the length is rounded down to a multiple of 32 bytes as
		/// in ReadDram.
		/// </summary>
		public void WriteDram<T>(int address, ArraySegment<T> data)
        {
			var dramEnBitField = mModRegs.Control.Field(ControlBF_BBG.DramEn);

			int elementSize = Buffer.ByteLength(data.Array) / data.Array.Length;
			int byteLength = data.Count * elementSize;
			// round length to burst size
			byteLength &= ~0x1f;

			// Same rule as ReadDram: DramEn is turned on only if it was off, and is then cleared
			// at the end. Here the bit field is written at once with Write rather than assigned
			// and applied.
			var dramEn = dramEnBitField.Value == 0;
			if (dramEn)
            {
				// enable dram for writing
				dramEnBitField.Write(1);
			}

			mModRegs.DramWriteAddress.Write(address);

			// An int[] array is sent directly from the caller's buffer; any other type is copied
			// chunk by chunk into a reusable buffer of up to 0x4000 ints (0x10000 bytes).
			var temp = data.Array as int[];
			bool copyNeeded = temp == null;
			if (copyNeeded)
            {
				temp = new int[Math.Min(0x10000, byteLength) >> 2];
			}
			int bytesLeft = byteLength;
			// srcOffset counts ints, not bytes, so it advances by transferWords after each chunk.
			int srcOffset = (data.Offset * elementSize) >> 2;

			// Opens the FromProc1_ToDram stream before any data is sent.
			mModRegs.MuxEnable.Field(MuxStreamBF.FromProc1_ToDram).Write(1);

			while (bytesLeft > 0)
            {
				// Example: 0x18000 bytes go out as 0x4000 words, then 0x2000 words, after which
				// bytesLeft reaches 0.
				int transferWords = Math.Min(bytesLeft, 0x10000) >> 2;
				if (copyNeeded)
                {
					Buffer.BlockCopy(data.Array, srcOffset * 4, temp, 0, transferWords * 4);
					mIOPort.ArrayWrite(AddressSpace.Memory, 0, temp, transferWords);
				}
                else
                {
					mIOPort.ArrayWrite(AddressSpace.Memory, 0, temp, transferWords, srcOffset);
				}
				srcOffset += transferWords;
				bytesLeft -= transferWords * 4;
			}

			// Both the DramEn bit and the stream bit are cleared only when this call was the one
			// that enabled DramEn.
			if (dramEn)
            {
				dramEnBitField.Write(0);
				mModRegs.MuxEnable.Field(MuxStreamBF.FromProc1_ToDram).Write(0);
			}

		}

		/// <summary>
		/// Copies length units from srcAddr to dstAddr in DRAM. Each pass reads up to 256 units
		/// into a 512-int buffer, at 8 bytes per unit, and writes them back; the saved MuxEnable
		/// value and DramEn bit are restored at the end.
		/// </summary>
		public void MoveDram(int srcAddr, int dstAddr, int length)
        {
			int[] temp = new int[512];

			// Saves MuxEnable, then clears its bits 9 to 11 (mask 0xe00) before the copy.
			int muxCtrl = mModRegs.MuxEnable.Value;
			mModRegs.MuxEnable.Value = mModRegs.MuxEnable.Value & ~0xe00;
			mModRegs.MuxEnable.Apply();

			mIOPort.RegWrite(0x020024, 0x40);

			// Saves DramEn, then drives it to 0 and then 1 with an Apply after each, so the bit is
			// on for the whole loop; ReadDram and WriteDram then see it set and leave it alone.
			int ramSel = mModRegs.Control.Field(ControlBF_BBG.DramEn).Value;
			mModRegs.Control.Field(ControlBF_BBG.DramEn).Value = 0;
			mModRegs.Control.Apply();

			mModRegs.Control.Field(ControlBF_BBG.DramEn).Value = 1;
			mModRegs.Control.Apply();

			mModRegs.MuxEnable.Field(MuxStreamBF.FromDram_ToProc).Value = 1;
			mModRegs.MuxEnable.Apply();

			int remainingWords = length;
			while (remainingWords > 0)
			{
				// Example: length 600 moves 256, 256, then 88 units; each pass reads moveLength *
				// 2 ints, and both addresses advance by moveLength.
				int moveLength = Math.Min(remainingWords, 256);

				ArraySegment<int> src = new ArraySegment<int>(temp, 0, moveLength * 2);
				ReadDram<int>(srcAddr, src);
				WriteDram<int>(dstAddr, src);

				srcAddr += moveLength;
				dstAddr += moveLength;
				remainingWords -= moveLength;
			}

			HiPerfTimer.BusyWait(2E-6);

			// After a short busy-wait, restores the saved mux value and then DramEn, undoing the
			// changes made above.
			mModRegs.MuxEnable.Value = muxCtrl;
			mModRegs.MuxEnable.Apply();

			mModRegs.Control.Field(ControlBF_BBG.DramEn).Value = ramSel;
			mModRegs.Control.Apply();
		}


		/// <summary>
		/// Copies the segment into the host block RAM buffer at entry address, 8 bytes per entry.
		/// It grows mBlockRamCount to cover the new data and writes only that byte range to the
		/// FPGA.
		/// </summary>
		public void WriteBlockRam<T>(int address, ArraySegment<T> data)
        {
			int destOffset = address * 8;

			int elementSize = Buffer.ByteLength(data.Array) / data.Array.Length;
			int srcOffset = data.Offset * elementSize;
			int length = data.Count * elementSize;
			// copy to local buffer
			Buffer.BlockCopy(data.Array, srcOffset, mBlockRam, destOffset, length);

			// Example: address 10 with 16 ints (64 bytes) gives 10 + 64 / 8 = 18, so the count
			// becomes at least 18 and at most 4096 (mBlockRam.Length / 2).
			mBlockRamCount = Math.Min(mBlockRam.Length / 2, Math.Max(mBlockRamCount, address + length / 8));

			// The destination is blockRamAddr plus the byte offset; length / 4 ints are sent,
			// starting at int index destOffset / 4, which is 16 ints from index 20 in the example.
			mIOPort.ArrayWrite(blockRamAddr + destOffset, mBlockRam, length / 4, destOffset / 4);
		}

		/// <summary>
		/// Moves length 8-byte entries inside the host copy, then writes the destination range
		/// (length * 2 ints) back to the FPGA; mBlockRamCount is left unchanged.
		/// </summary>
		public void MoveBlockRam(int srcAddr, int dstAddr, int length)
        {
			// move in 64 bit spaces
			Buffer.BlockCopy(mBlockRam, srcAddr * 8, mBlockRam, dstAddr * 8, length * 8);

			// write back to FPGA
			mIOPort.ArrayWrite(blockRamAddr + dstAddr * 8, mBlockRam, length * 2, dstAddr * 2);
		}

		public void SetArb()
        {
			SetArb(mIOPort);
		}

		/// <summary>
		/// Writes the first FieldCount entries of the three field tables, the first SequenceCount
		/// entries of the two sequence tables, and the first BlockRamCount entries of block RAM at
		/// two ints each; a count of 0 skips its group.
		/// </summary>
		public void SetArb(IRegDriver port)
        {
			if (mFieldCount > 0)
            {
				port.ArrayWrite(fieldParameterAddr, mField, mFieldCount);
				port.ArrayWrite(fieldLengthAddr, mFieldLength, mFieldCount);
				port.ArrayWrite(fieldStartAddr, mFieldStartAddress, mFieldCount);
			}

			if (mSequenceCount > 0)
            {
				port.ArrayWrite(sequenceAddr, mSequence, mSequenceCount);
				port.ArrayWrite(sequenceRepeatsAddr, mSequenceRepeats, mSequenceCount);
			}

			if (mBlockRamCount > 0)
            {
				port.ArrayWrite(blockRamAddr, mBlockRam, mBlockRamCount * 2);
			}
		}
		#endregion

		#region Local Classes

		/// <summary>
		/// Packs one field table entry into a 32-bit word: bit 0 Map, bits 1-8 MapSelect, 9-11
		/// Pack, 12 Real, 13 Size, 14-16 Extend, 17-19 DataSource, 20 Accumulate, 21-24 Marks, 25
		/// End, 26 Constant and 28-31 DataMarkMask; bit 27 has no accessor.
		/// </summary>
		public class Field
		{
			private const int MapShift = 0x00;
			private const int MapMask = 0x01;

			private const int MapSelectShift = 0x01;
			private const int MapSelectMask = 0xff;

			private const int PackShift = 0x09;
			private const int PackMask = 0x07;

			private const int RealShift = 0x0c;
			private const int RealMask = 0x01;

			private const int SizeShift = 0x0d;
			private const int SizeMask = 0x01;

			private const int ExtendShift = 0x0e;
			private const int ExtendMask = 0x07;

			private const int DataSourceShift = 0x11;
			private const int DataSourceMask = 0x07;

			private const int AccumulateShift = 0x14;
			private const int AccumulateMask = 0x01;

			private const int MarksShift = 0x15;
			private const int MarksMask = 0x0f;

			private const int EndShift = 0x19;
			private const int EndMask = 0x01;

			private const int ConstantShift = 0x1a;
			private const int ConstantMask = 0x01;

			private const int DataMarkMaskShift = 0x1c;
			private const int DataMarkMaskMask = 0x0f;

			int m_field;
			uint m_length;
			int m_startAddress;

			/// <summary>
			/// Sets DataMarkMask to 15, so a default entry starts as 0xF0000000, which is negative
			/// as an int, with every other bit clear.
			/// </summary>
			public Field()
            {
				DataMarkMask = 15;
			}

			/// <summary>
			/// Takes the raw parameter word unchanged, so DataMarkMask keeps whatever value that
			/// word holds.
			/// </summary>
			public Field(int parameters, uint length, int startAddress)
            {
				m_field = parameters;
				m_length = length;
				m_startAddress = startAddress;
			}

            #region Public Methods

			public int Parameters
            {
				set { m_field = value; }
				get { return m_field; }
			}

            /// <summary>
            /// Gets or sets field length
            /// </summary>
            public uint Length
            {
                set { m_length = value; }
                get { return m_length; }
            }

            /// <summary>
            /// Gets or sets field start address
            /// </summary>
            public int StartAddress
            {
                set { m_startAddress = value; }
                get { return m_startAddress; }
            }

            /// <summary>
            /// Gets or sets field's mapping system choice
            /// </summary>
            public int Map
            {
                set { m_field = (m_field & ~MapMask) | (value & MapMask); }
                get { return (m_field >> MapShift) & MapMask; }
            }

            /// <summary>
            /// Gets or sets field's map system selection
            /// for mapping system A.
            /// 
            /// Range: [0..255]
            /// </summary>
            public int MapSelect
            {
                // Each setter masks its value before shifting, so out-of-range input is truncated:
                // MapSelect = 300 stores 300 & 0xff = 44.
                set { m_field = (m_field & ~(MapSelectMask << MapSelectShift)) | ((value & MapSelectMask) << MapSelectShift); }
                get { return (m_field >> MapSelectShift) & MapSelectMask; }
            }

            /// <summary>
            /// Gets or sets field's pack
            /// </summary>
            public int Pack
            {
                set { m_field = (m_field & ~(PackMask << PackShift)) | ((value & PackMask) << PackShift); }
                get { return (m_field >> PackShift) & PackMask; }
            }

            /// <summary>
            /// Gets or sets whether field is real or complex
            /// </summary>
            public int Real
            {
                set { m_field = (m_field & ~(RealMask << RealShift)) | ((value & RealMask) << RealShift); }
                get { return (m_field >> RealShift) & RealMask; }
            }

            /// <summary>
            /// Gets or sets the field's size bit
            /// </summary>
            public int Size
            {
                set { m_field = (m_field & ~(SizeMask << SizeShift)) | ((value & SizeMask) << SizeShift); }
                get { return (m_field >> SizeShift) & SizeMask; }
            }

            /// <summary>
            /// Gets or sets dac length to extend
            /// 
            /// Range: [0..7]
            /// </summary>
            public int Extend
            {
                set { m_field = (m_field & ~(ExtendMask << ExtendShift)) | ((value & ExtendMask) << ExtendShift); }
                get { return (m_field >> ExtendShift) & ExtendMask; }
            }

            /// <summary>
            /// Gets or sets data source for field when
            /// in DataMarkMgr Mode 0 else ignored.
            /// </summary>
            public DataSource DataSource
            {
                // Only three bits are stored, enough for the five DataSource values 0 to 4.
                set { m_field = (m_field & ~(DataSourceMask << DataSourceShift)) | (((int)value & DataSourceMask) << DataSourceShift); }
                get { return (DataSource)((m_field >> DataSourceShift) & DataSourceMask); }
            }

            /// <summary>
            /// Gets or sets whether or not field is accumulated.
            /// </summary>
            public int Accumulate
            {
                set { m_field = (m_field & ~(AccumulateMask << AccumulateShift)) | ((value & AccumulateMask) << AccumulateShift); }
                get { return (m_field >> AccumulateShift) & AccumulateMask; }
            }

            /// <summary>
            /// Gets or sets marks to be asserted by field.
            /// </summary>
            public int Marks
            {
                set { m_field = (m_field & ~(MarksMask << MarksShift)) | ((value & MarksMask) << MarksShift); }
                get { return (m_field >> MarksShift) & MarksMask; }
            }

            /// <summary>
            /// Gets or sets the end field bit.
            /// </summary>
            public int End
            {
                set { m_field = (m_field & ~(EndMask << EndShift)) | ((value & EndMask) << EndShift); }
                get { return (m_field >> EndShift) & EndMask; }
            }

            /// <summary>
            /// Gets or sets the constant field bit.
            /// </summary>
            public int Constant
            {
                set { m_field = (m_field & ~(ConstantMask << ConstantShift)) | ((value & ConstantMask) << ConstantShift); }
                get { return (m_field >> ConstantShift) & ConstantMask; }
            }

            /// <summary>
            /// Gets or sets the data mark mask bits the enable specified data marker
            /// when DataMarkMgr is in Mode 1.
            /// </summary>
            public int DataMarkMask
            {
                set { m_field = (m_field & ~(DataMarkMaskMask << DataMarkMaskShift)) | ((value & DataMarkMaskMask) << DataMarkMaskShift); }
                get { return (m_field >> DataMarkMaskShift) & DataMarkMaskMask; }
            }

			#endregion
		}

		/// <summary>
		/// Values 0 to 4 in declaration order, which fit the 3-bit DataSource field of Field.
		/// </summary>
		public enum DataSource
        {
			BlockRam = 0,
			Dram,
			GaussianNoise,
			UniformNoise,
			Control
		};
		

        /// <summary>
        /// Packs a sequence entry. The list word holds Marks in bits 0-3, FieldAddress in 4-15,
        /// TrigAdv in 17, Next in 18-29 and Abort in 31; Repeats is the low 16 bits of a separate
        /// repeats word.
        /// </summary>
        public class Sequence
        {
			const int MarksShift				= 0x00;
			const int MarksMask					= 0x0f;
			const int FieldAddressShift			= 0x04;
			const int FieldAddressMask			= 0xfff;
			const int TrigAdvShift				= 0x11;
			const int TrigAdvMask				= 0x01;
			const int NextShift					= 0x12;
			const int NextMask					= 0xfff;
			const int AbortShift				= 0x1f;
			const int AbortMask					= 0x01;
			const int RepeatsShift				= 0x00;
			const int RepeatsMask				= 0xffff;

			int m_sequence;
			int m_repeats;

			public Sequence()
            {
			}

			public Sequence(int listReg, int repeatsReg)
            {
				m_sequence = listReg;
				m_repeats = repeatsReg;
			}

			public int Marks
            {
				set { m_sequence = (m_sequence & ~MarksMask) | (value & MarksMask); }
				get { return (m_sequence >> MarksShift) & MarksMask; }
			}

			public int FieldAddress
            {
				set { m_sequence = (m_sequence & ~(FieldAddressMask << FieldAddressShift)) | ((value & FieldAddressMask) << FieldAddressShift); }
				get { return (m_sequence >> FieldAddressShift) & FieldAddressMask; }
			}

			public int TrigAdv
            {
				set { m_sequence = (m_sequence & ~(TrigAdvMask << TrigAdvShift)) | ((value & TrigAdvMask) << TrigAdvShift); }
				get { return (m_sequence >> TrigAdvShift) & TrigAdvMask; }
			}

			public int Next
            {
				set { m_sequence = (m_sequence & ~(NextMask << NextShift)) | ((value & NextMask) << NextShift); }
				get { return (m_sequence >> NextShift) & NextMask; }
			}

			public int Abort
            {
				// AbortMask << 31 is the sign bit, so setting Abort makes ListRegister negative.
				set { m_sequence = (m_sequence & ~(AbortMask << AbortShift)) | ((value & AbortMask) << AbortShift); }
				get { return (m_sequence >> AbortShift) & AbortMask; }
			}

			public int ListRegister
            {
				set { m_sequence = value; }
				get { return m_sequence; }
			}

			public int Repeats
            {
				// Keeps the upper 16 bits of the repeats word and truncates larger values, so
				// setting 70000 stores 4464.
				set { m_repeats = (m_repeats & ~(RepeatsMask << RepeatsShift)) | ((value & RepeatsMask) << RepeatsShift); }
				get { return (m_repeats >> RepeatsShift) & RepeatsMask; }
			}

			/// <summary>
			/// Raw repeats word, replaced whole, unlike Repeats.
			/// </summary>
			public int RepeatsRegister
            {
				set { m_repeats = value; }
				get { return m_repeats; }
			}
		}

		#endregion
	}
}
