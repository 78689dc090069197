// Stands in for the module framework's register interfaces (Agilent.ModularInstruments.Core.Register).
using System;
using System.Threading;
using Agilent.ModularInstruments.Common.IO;

namespace Agilent.ModularInstruments.Core.Register
{
	/// <summary>
	/// A flag shared by a group of registers that is set when any of them needs applying.
	/// </summary>
	public interface IDirtyBit
	{
		/// <summary>True when a register of the group has a value not yet written.</summary>
		bool IsDirty { get; set; }
	}

	/// <summary>
	/// Register access to one module: 32/64-bit register reads and writes and block transfers.
	/// </summary>
	public interface IRegDriver
	{
		/// <summary>The mutex that serializes multi-step sequences on the device.</summary>
		Mutex Resource { get; }
		/// <summary>Reads the 32-bit register at byte offset <paramref name="offset"/>.</summary>
		int RegRead(int offset);
		/// <summary>Writes the 32-bit register at byte offset <paramref name="offset"/>.</summary>
		void RegWrite(int offset, int value);
		/// <summary>Reads the 64-bit register at byte offset <paramref name="offset"/>.</summary>
		long RegRead64(int offset);
		/// <summary>Writes the 64-bit register at byte offset <paramref name="offset"/>.</summary>
		void RegWrite64(int offset, long value);
		/// <summary>Reads <paramref name="count"/> words from consecutive registers into data[index..].</summary>
		void ArrayRead(int offset, int[] data, int count, int index = 0);
		/// <summary>Writes <paramref name="count"/> words (all when negative) of data[index..] to consecutive registers.</summary>
		void ArrayWrite(int offset, int[] data, int count = -1, int index = 0);
		/// <summary>Writes <paramref name="count"/> words of data[index..] into an address space.</summary>
		void ArrayWrite(AddressSpace space, int offset, int[] data, int count, int index = 0);
		/// <summary>Reads <paramref name="count"/> words from an address space into data[index..].</summary>
		void ReadFifo(AddressSpace space, int offset, int count, int[] data, int index = 0);
	}

	/// <summary>
	/// A bit field of a register.
	/// </summary>
	public interface IBitField
	{
		/// <summary>The field's name.</summary>
		string Name { get; }
		/// <summary>The field's value in the register's software copy; setting it marks the register for applying.</summary>
		int Value { get; set; }
		/// <summary>The field's bits in place.</summary>
		int Mask { get; }
		/// <summary>Lowest bit of the field.</summary>
		int StartBit { get; }
		/// <summary>Width in bits.</summary>
		int BitCount { get; }
		/// <summary>Reads the register from the device and returns the field.</summary>
		int Read();
		/// <summary>Sets the field and writes the register to the device now.</summary>
		void Write(int value);
		/// <summary>Sets the field and writes the register through <paramref name="driver"/> now.</summary>
		void Write(IRegDriver driver, int value);
		/// <summary>Writes the field's register through <paramref name="driver"/> if it changed (or always when forced).</summary>
		void Apply(IRegDriver driver, bool force);
	}

	/// <summary>
	/// A register with a software copy and bit fields.
	/// </summary>
	public interface IRegister
	{
		/// <summary>The dirty flag of the group the register belongs to.</summary>
		IDirtyBit GroupDirtyBit { get; set; }
		/// <summary>True when the software copy has not been written yet.</summary>
		bool NeedApply { get; }
		/// <summary>The register name.</summary>
		string Name { get; }
		/// <summary>Byte offset of the register.</summary>
		int Offset { get; }
		/// <summary>The access type.</summary>
		RegType RegType { get; }
		/// <summary>The software copy (32 bits); setting it does not mark the register for applying.</summary>
		int Value32 { get; set; }
		/// <summary>The enum naming the bit fields, or null.</summary>
		Type BFType { get; }
		/// <summary>Reads the register (from the device unless write-only).</summary>
		int Read32();
		/// <summary>Sets the software copy and writes it now.</summary>
		void Write32(int value);
		/// <summary>Sets the software copy and writes it through <paramref name="driver"/> now.</summary>
		void Write32(IRegDriver driver, int value);
		/// <summary>Sets the software copy without writing.</summary>
		void UpdateRegVal32(int value);
		/// <summary>Sets the software copy without writing.</summary>
		void UpdateRegVal64(long value);
		/// <summary>Reads the device into the software copy.</summary>
		void UpdateRegVal();
		/// <summary>Writes the software copy if it changed (or always when forced).</summary>
		void Apply(bool ForceApply);
		/// <summary>Writes the software copy through <paramref name="Driver"/> if it changed (or always when forced).</summary>
		void Apply(IRegDriver Driver, bool ForceApply);
		/// <summary>Adds a bit field (at the index its enum member gives).</summary>
		void AddField(IBitField bf);
		/// <summary>Checks the bit fields fit in the register.</summary>
		void VerifyBitFields();
	}

	/// <summary>
	/// Owner of a board's register arrays.
	/// </summary>
	public interface IRegManager
	{
		/// <summary>Reads the plug-in registers back from the device.</summary>
		void UpdatePlugInRegistersFromHw();
	}
}
