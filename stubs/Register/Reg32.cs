// Stands in for the module framework's registers and bit fields (Agilent.ModularInstruments.Core.Register).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Agilent.ModularInstruments.Core.Register
{
	/// <summary>
	/// A register at a byte offset reached through an <see cref="IRegDriver"/>: a software copy,
	/// bit fields indexed by their enum value, and a dirty flag for read-modify-write and apply.
	/// </summary>
	public abstract class RegBase : IRegister
	{
		private readonly object mLock = new object();
		private IBitField[] mFields = new IBitField[0];
		private IDirtyBit mGroupDirtyBit;
		private bool mDirty;
		/// <summary>The software copy.</summary>
		protected long mValue;

		/// <summary>Creates a register.</summary>
		protected RegBase(string name, int offset, Type bfEnum, IRegDriver driver, RegType regType, int sizeInBytes)
		{
			Name = name;
			Offset = offset;
			BFType = bfEnum;
			Driver = driver;
			RegType = regType;
			SizeInBytes = sizeInBytes;
		}

		#region Properties
		/// <inheritdoc/>
		public string Name { get; private set; }

		/// <inheritdoc/>
		public int Offset { get; private set; }

		/// <inheritdoc/>
		public Type BFType { get; private set; }

		/// <inheritdoc/>
		public RegType RegType { get; private set; }

		/// <summary>The driver used when none is given.</summary>
		public IRegDriver Driver { get; private set; }

		/// <summary>Size of the register in bytes (4 or 8).</summary>
		protected int SizeInBytes { get; private set; }

		/// <summary>Object to lock while the register is written, or null.</summary>
		internal object Resource { get; set; }

		/// <inheritdoc/>
		public IDirtyBit GroupDirtyBit
		{
			get { return mGroupDirtyBit; }
			set
			{
				mGroupDirtyBit = value;
				if (mDirty && mGroupDirtyBit != null)
				{
					mGroupDirtyBit.IsDirty = true;
				}
			}
		}

		/// <inheritdoc/>
		public bool NeedApply
		{
			get { return mDirty; }
			protected set
			{
				mDirty = value;
				if (value && mGroupDirtyBit != null)
				{
					mGroupDirtyBit.IsDirty = true;
				}
			}
		}

		/// <summary>True when the register is never read back from the device.</summary>
		private bool IsWriteOnly
		{
			get
			{
				return RegType == RegType.WO || RegType == RegType.WO16 || RegType == RegType.WO32 ||
					RegType == RegType.WriteOnly || RegType == RegType.WriteOnTrigger || RegType == RegType.Trigger;
			}
		}

		/// <summary>True when the register is never written.</summary>
		private bool IsReadOnly
		{
			get { return RegType == RegType.ReadOnly || RegType == RegType.Status || RegType == RegType.Read; }
		}

		/// <summary>The bit fields that exist, in index order.</summary>
		public IBitField[] Fields
		{
			get { return Array.FindAll(mFields, f => f != null); }
		}

		/// <inheritdoc/>
		public int Value32
		{
			get { return (int)mValue; }
			set { UpdateRegVal64((uint)value); }
		}

		/// <summary>The software copy (64 bits).</summary>
		public long Value64
		{
			get { return mValue; }
		}
		#endregion

		#region Bit fields
		/// <summary>The bit field with index <paramref name="i"/>, or null.</summary>
		public IBitField Field(int i)
		{
			return (i >= 0 && i < mFields.Length) ? mFields[i] : null;
		}

		/// <summary>The bit field with index <paramref name="i"/>, or null.</summary>
		public IBitField Field(uint i)
		{
			return Field((int)i);
		}

		/// <summary>The bit field <paramref name="bf"/>, or null.</summary>
		public IBitField this[Enum bf]
		{
			get { return Field(Convert.ToInt32(bf)); }
		}

		/// <inheritdoc/>
		public void AddField(IBitField bf)
		{
			BitField field = bf as BitField;
			int index = field != null ? field.Index : mFields.Length;
			if (index >= mFields.Length)
			{
				Array.Resize(ref mFields, index + 1);
			}
			mFields[index] = bf;
		}

		/// <inheritdoc/>
		public void VerifyBitFields()
		{
			foreach (IBitField f in Fields)
			{
				if ((f.StartBit < 0 || f.StartBit + f.BitCount > 8 * SizeInBytes))
				{
					throw new InvalidOperationException(string.Format("Bit field {0} (bits {1}..{2}) does not fit register {3}",
						f.Name, f.StartBit, f.StartBit + f.BitCount - 1, Name));
				}
			}
		}
		#endregion

		#region Software copy
		/// <inheritdoc/>
		public int Read32()
		{
			return (int)ReadValue(Driver);
		}

		/// <inheritdoc/>
		public void Write32(int value)
		{
			WriteValue(Driver, (uint)value);
		}

		/// <inheritdoc/>
		public void Write32(IRegDriver driver, int value)
		{
			WriteValue(driver, (uint)value);
		}

		/// <inheritdoc/>
		public void UpdateRegVal32(int value)
		{
			UpdateRegVal64((uint)value);
		}

		/// <inheritdoc/>
		public void UpdateRegVal64(long value)
		{
			lock (mLock)
			{
				mValue = Trim(value);
			}
		}

		/// <inheritdoc/>
		public void UpdateRegVal()
		{
			if (!IsWriteOnly && Driver != null)
			{
				UpdateRegVal64(ReadDevice(Driver));
			}
		}

		/// <summary>Changes bits of the software copy; marks the register for applying when they change.</summary>
		internal long SetBits(long mask, long bits)
		{
			lock (mLock)
			{
				long value = Trim((mValue & ~mask) | (bits & mask));
				if (value != mValue)
				{
					mValue = value;
					NeedApply = true;
				}
				return mValue;
			}
		}

		private long Trim(long value)
		{
			return SizeInBytes >= 8 ? value : value & 0xFFFFFFFFL;
		}
		#endregion

		#region Device access
		/// <summary>Reads the register from the device (the software copy when write-only) and returns it.</summary>
		public long ReadValue(IRegDriver driver)
		{
			if (IsWriteOnly || driver == null)
			{
				return mValue;
			}
			long value = Trim(ReadDevice(driver));
			if (!NeedApply)
			{
				UpdateRegVal64(value);
			}
			return value;
		}

		/// <summary>Sets the software copy and writes it to the device.</summary>
		public void WriteValue(IRegDriver driver, long value)
		{
			lock (mLock)
			{
				mValue = Trim(value);
				NeedApply = true;
				Apply(driver, true);
			}
		}

		/// <summary>Writes the software copy if it changed.</summary>
		public void Apply()
		{
			Apply(Driver, false);
		}

		/// <inheritdoc/>
		public void Apply(bool ForceApply)
		{
			Apply(Driver, ForceApply);
		}

		/// <inheritdoc/>
		public void Apply(IRegDriver Driver, bool ForceApply)
		{
			lock (Resource ?? mLock)
			{
				if ((ForceApply || mDirty) && !IsReadOnly && Driver != null)
				{
					WriteDevice(Driver, mValue);
				}
				mDirty = false;
			}
		}

		/// <summary>Reads the register from the device.</summary>
		protected abstract long ReadDevice(IRegDriver driver);

		/// <summary>Writes the register to the device.</summary>
		protected abstract void WriteDevice(IRegDriver driver, long value);
		#endregion
	}

	/// <summary>
	/// A 32-bit register.
	/// </summary>
	public class Reg32 : RegBase
	{
		/// <summary>Creates a 32-bit register at byte offset <paramref name="offset"/>.</summary>
		public Reg32(string name, int offset, Type bfEnum, IRegDriver driver, RegType regType)
			: base(name, offset, bfEnum, driver, regType, 4)
		{
		}

		/// <summary>Factory delegate: a Reg32 at baseAddr + the definition's byte offset.</summary>
		public static IRegister ConstructReg(string name, RegDef regDef, IRegDriver driver, int baseAddr, object[] args)
		{
			return new Reg32(name, baseAddr + regDef.BARoffset, regDef.BFenum, driver, regDef.RegType);
		}

		/// <summary>The software copy; setting it marks the register for applying.</summary>
		public int Value
		{
			get { return (int)mValue; }
			set { SetBits(0xFFFFFFFFL, (uint)value); }
		}

		/// <summary>Reads the register (from the device unless write-only).</summary>
		public int Read()
		{
			return (int)ReadValue(Driver);
		}

		/// <summary>Sets the register and writes it now.</summary>
		public void Write(int value)
		{
			WriteValue(Driver, (uint)value);
		}

		/// <summary>Sets the register and writes it through <paramref name="driver"/> now.</summary>
		public void Write(IRegDriver driver, int value)
		{
			WriteValue(driver, (uint)value);
		}

		/// <inheritdoc/>
		protected override long ReadDevice(IRegDriver driver)
		{
			return (uint)driver.RegRead(Offset);
		}

		/// <inheritdoc/>
		protected override void WriteDevice(IRegDriver driver, long value)
		{
			driver.RegWrite(Offset, (int)value);
		}
	}

	/// <summary>
	/// A 64-bit register.
	/// </summary>
	public class Reg64 : RegBase
	{
		/// <summary>Creates a 64-bit register at byte offset <paramref name="offset"/>.</summary>
		public Reg64(string name, int offset, Type bfEnum, IRegDriver driver, RegType regType)
			: base(name, offset, bfEnum, driver, regType, 8)
		{
		}

		/// <inheritdoc/>
		protected override long ReadDevice(IRegDriver driver)
		{
			return driver.RegRead64(Offset);
		}

		/// <inheritdoc/>
		protected override void WriteDevice(IRegDriver driver, long value)
		{
			driver.RegWrite64(Offset, value);
		}
	}

	/// <summary>
	/// A view of a 32-bit register whose bit fields can be reached by index and enumerated.
	/// </summary>
	public class Reg32Enumerable : IEnumerable<IBitField>
	{
		private readonly Reg32 mReg;

		/// <summary>Wraps <paramref name="reg"/>; checks its bit fields fit when <paramref name="verifyBitFields"/>.</summary>
		public Reg32Enumerable(Reg32 reg, bool verifyBitFields)
		{
			mReg = reg;
			if (verifyBitFields)
			{
				reg.VerifyBitFields();
			}
		}

		/// <summary>The register.</summary>
		public Reg32 Reg32
		{
			get { return mReg; }
		}

		/// <summary>The bit field with index <paramref name="i"/>, or null.</summary>
		public IBitField this[int i]
		{
			get { return mReg.Field(i); }
		}

		/// <summary>The software copy; setting it marks the register for applying.</summary>
		public int Value
		{
			get { return mReg.Value; }
			set { mReg.Value = value; }
		}

		/// <summary>Byte offset of the register.</summary>
		public int Offset
		{
			get { return mReg.Offset; }
		}

		/// <summary>True when the software copy has not been written yet.</summary>
		public bool NeedApply
		{
			get { return mReg.NeedApply; }
		}

		/// <summary>Reads the register.</summary>
		public int Read()
		{
			return mReg.Read();
		}

		/// <summary>Sets the register and writes it now.</summary>
		public void Write(int value)
		{
			mReg.Write(value);
		}

		/// <summary>Sets the register and writes it through <paramref name="driver"/> now.</summary>
		public void Write(IRegDriver driver, int value)
		{
			mReg.Write(driver, value);
		}

		/// <summary>Writes the register if it changed.</summary>
		public void Apply()
		{
			mReg.Apply(false);
		}

		/// <summary>Writes the register if it changed (or always when forced).</summary>
		public void Apply(bool force)
		{
			mReg.Apply(force);
		}

		/// <summary>Writes the register through <paramref name="driver"/> if it changed (or always when forced).</summary>
		public void Apply(IRegDriver driver, bool force)
		{
			mReg.Apply(driver, force);
		}

		/// <summary>The bit fields that exist, in index order.</summary>
		public IEnumerator<IBitField> GetEnumerator()
		{
			foreach (IBitField f in mReg.Fields)
			{
				yield return f;
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>The wrapped register.</summary>
		public static implicit operator Reg32(Reg32Enumerable reg)
		{
			return reg == null ? null : reg.mReg;
		}
	}

	/// <summary>
	/// A 32-bit register whose bit fields are named by <typeparamref name="T"/>.
	/// </summary>
	public class Reg32T<T> : Reg32Enumerable where T : struct
	{
		/// <summary>Wraps <paramref name="reg"/>.</summary>
		public Reg32T(Reg32 reg)
			: base(reg, false)
		{
		}

		/// <summary>Wraps <paramref name="reg"/>; checks its bit fields fit when <paramref name="verifyBitFields"/>.</summary>
		public Reg32T(Reg32 reg, bool verifyBitFields)
			: base(reg, verifyBitFields)
		{
		}

		/// <summary>The bit field <paramref name="bf"/>.</summary>
		public IBitField Field(T bf)
		{
			return Reg32.Field(Convert.ToInt32(bf));
		}
	}

	/// <summary>
	/// A bit field: bits StartBit..StartBit+BitCount-1 of a register, read-modify-written over the register.
	/// </summary>
	public class BitField : IBitField
	{
		private readonly RegBase mReg;

		/// <summary>Creates field <paramref name="index"/> of <paramref name="reg"/>.</summary>
		public BitField(RegBase reg, string name, int index, int startBit, int bitCount)
		{
			mReg = reg;
			Name = name;
			Index = index;
			StartBit = startBit;
			BitCount = bitCount;
		}

		/// <inheritdoc/>
		public string Name { get; private set; }

		/// <summary>Index of the field in its register (its enum value).</summary>
		public int Index { get; private set; }

		/// <inheritdoc/>
		public int StartBit { get; private set; }

		/// <inheritdoc/>
		public int BitCount { get; private set; }

		private long FieldMask
		{
			get { return (BitCount >= 64 ? -1L : (1L << BitCount) - 1) << StartBit; }
		}

		/// <inheritdoc/>
		public int Mask
		{
			get { return (int)FieldMask; }
		}

		/// <inheritdoc/>
		public int Value
		{
			get { return Extract(mReg.Value64); }
			set { mReg.SetBits(FieldMask, (long)value << StartBit); }
		}

		/// <inheritdoc/>
		public int Read()
		{
			return Extract(mReg.ReadValue(mReg.Driver));
		}

		/// <inheritdoc/>
		public void Write(int value)
		{
			Write(mReg.Driver, value);
		}

		/// <inheritdoc/>
		public void Write(IRegDriver driver, int value)
		{
			mReg.SetBits(FieldMask, (long)value << StartBit);
			mReg.Apply(driver, true);
		}

		/// <inheritdoc/>
		public void Apply(IRegDriver driver, bool force)
		{
			mReg.Apply(driver, force);
		}

		private int Extract(long registerValue)
		{
			return (int)((registerValue & FieldMask) >> StartBit);
		}
	}

	/// <summary>
	/// A block of 32-bit words at a byte offset (buffer RAM reached through the register driver).
	/// </summary>
	public class Buffer32
	{
		private readonly int mOffset;
		private readonly IRegDriver mDriver;

		/// <summary>Creates a buffer at byte offset <paramref name="offset"/>.</summary>
		public Buffer32(int offset, IRegDriver driver)
		{
			mOffset = offset;
			mDriver = driver;
		}

		/// <summary>Writes <paramref name="count"/> words of data from word <paramref name="offset"/> on, to the same words of the buffer.</summary>
		public void Write(IRegDriver driver, int[] data, int count, int offset = 0)
		{
			driver.ArrayWrite(mOffset + 4 * offset, data, count, offset);
		}

		/// <summary>Reads the first <paramref name="count"/> words.</summary>
		public int[] Read(int count)
		{
			int[] data = new int[count];
			mDriver.ArrayRead(mOffset, data, count);
			return data;
		}
	}
}
