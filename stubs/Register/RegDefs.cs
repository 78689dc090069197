// Stands in for the module framework's register definition types (Agilent.ModularInstruments.Core.Register).
using System;

namespace Agilent.ModularInstruments.Core.Register
{
	/// <summary>
	/// How a register is accessed. Write-only kinds are never read back from the device
	/// (a read returns the last value written); all others read the device.
	/// </summary>
	public enum RegType
	{
		Normal = 0,
		Volatile,
		ReadOnly,
		Read,
		Status,
		Error,
		ErrorMask,
		Flash,
		Trigger,
		ReadOnTrigger,
		WriteOnTrigger,
		WriteOnly,
		WO,
		WO16,
		WO32,
	}

	/// <summary>
	/// Definition of one register: its index in the register array, its offset, its bit-field enum and its type.
	/// </summary>
	public class RegDef
	{
		/// <summary>Defines register <paramref name="index"/> at <paramref name="barOffset"/>.</summary>
		public RegDef(int index, int barOffset, Type bfEnum = null, RegType regType = RegType.Normal)
		{
			Index = index;
			BARoffset = barOffset;
			BFenum = bfEnum;
			RegType = regType;
		}

		/// <summary>Index of the register in its array.</summary>
		public int Index { get; private set; }

		/// <summary>Offset of the register within the BAR (in the unit the construct delegate expects).</summary>
		public int BARoffset { get; private set; }

		/// <summary>The enum naming the register's bit fields, or null.</summary>
		public Type BFenum { get; private set; }

		/// <summary>The access type.</summary>
		public RegType RegType { get; private set; }
	}

	/// <summary>
	/// Definition of one bit field of a register: its index (the value of its enum member) and its bits.
	/// </summary>
	public class BitFieldDefBase
	{
		/// <summary>Field <paramref name="bfIndex"/> occupies bits startBit..endBit (inclusive).</summary>
		public BitFieldDefBase(int bfIndex, int startBit, int endBit)
		{
			BFIndex = bfIndex;
			StartBit = Math.Min(startBit, endBit);
			EndBit = Math.Max(startBit, endBit);
		}

		/// <summary>Field <paramref name="bfIndex"/> is the single bit <paramref name="bit"/>.</summary>
		public BitFieldDefBase(int bfIndex, int bit)
			: this(bfIndex, bit, bit)
		{
		}

		/// <summary>Index of the field (its enum member's value).</summary>
		public int BFIndex { get; private set; }

		/// <summary>Lowest bit of the field.</summary>
		public int StartBit { get; private set; }

		/// <summary>Highest bit of the field.</summary>
		public int EndBit { get; private set; }

		/// <summary>Width of the field in bits.</summary>
		public int BitCount
		{
			get { return EndBit - StartBit + 1; }
		}
	}

	/// <summary>
	/// A bit-field definition that also names the register (its index in the register array).
	/// </summary>
	public class BitFieldDef : BitFieldDefBase
	{
		/// <summary>Field <paramref name="bfIndex"/> of register <paramref name="regIndex"/>, bits startBit..endBit.</summary>
		public BitFieldDef(int regIndex, int bfIndex, int startBit, int endBit)
			: base(bfIndex, startBit, endBit)
		{
			RegIndex = regIndex;
		}

		/// <summary>Field <paramref name="bfIndex"/> of register <paramref name="regIndex"/>, the single bit <paramref name="bit"/>.</summary>
		public BitFieldDef(int regIndex, int bfIndex, int bit)
			: this(regIndex, bfIndex, bit, bit)
		{
		}

		/// <summary>Index of the register in its array.</summary>
		public int RegIndex { get; private set; }
	}

	/// <summary>
	/// Module-specific byte offset of one of the common registers.
	/// </summary>
	public class CommonRegAddr
	{
		/// <summary>Places common register <paramref name="reg"/> at byte offset <paramref name="address"/>.</summary>
		public CommonRegAddr(eCommonReg reg, int address)
		{
			Reg = reg;
			Address = address;
		}

		/// <summary>The common register.</summary>
		public eCommonReg Reg { get; private set; }

		/// <summary>Its byte offset in the register BAR.</summary>
		public int Address { get; private set; }
	}

	/// <summary>
	/// Index of the registers every module has (see <see cref="CommonReg.GetRegCommon"/>).
	/// </summary>
	public enum eCommonReg
	{
		Command, Status, Event, EventReg, InterruptMask, Interrupt, IntMask, CondMask, ExtCommand, ModCmd, ModuleStatus,
		ErrorStatus, ErrorEnable, ErrorMask, ErrorAck, Version, FirmwareVerID, AXIRev, BoardID, Identification1,
		DigMuxSpeed, Scratch0, SlotIDPxi, ChasisIDPxi, IPCore, MiscControl,
		EventRetrig, EventChn0, EventChn1, EventPLLRef, EventPXITrig, MboCapability, StrobeCheck, TriggerDelayChn1ns,
		MBODecimation, MBOOverflow, DmaControl0, DmaControl1,
		TrigOut0Ctrl, TrigOut1Ctrl, TrigOut2Ctrl, TrigOut3Ctrl, TrigOut4Ctrl,
		Trig1, Trig2, Trig3, Trig4, Trig5, Trig6, Trig7,
		TrigSource0, TrigSource1, TrigSource2, TrigSource3, TrigSource4, TrigSource5, TrigSource6,
		CONTROL, MODULE_OUTPUT_CONTROL, MODULE_OUTPUT_SEL, CLK_ALIGN_SRC_SEL, MODULE_TRIGGER_SEL, TRIG_INPUTS,
		TRIGGER_ENABLES, TRIGGER_STATE, RF_TRIGGER_DIO,
		TRIG_BITS_00, TRIG_BITS_01, TRIG_BITS_02, TRIG_BITS_03, TRIG_BITS_04, TRIG_BITS_05, TRIG_BITS_CNT_00,
		COMMAND, FAULT, ERRORS, CHANNEL_PLL_STATUS, EXTENDED_STATUS, CHANNEL_STATUS, PROG_MEMORY_READ, SPI_OUT,
		MODULE_CIO_INPUTS,
		ARB_CTRL, ARB_ADDRESS, ARB_COUNTS, ARB_MARKER_CTRL0, ARB_MARKER_ADDRESS0, ARB_MARKER_CTRL1, ARB_MARKER_ADDRESS1,
		TrigThreshld1, TrigThreshld2, Timer,
		ABusSelect, ABusData,
	}
}
