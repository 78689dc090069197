// Stands in for the module framework's common register family (Agilent.ModularInstruments.Core.Register: CommonReg, CommonCarrierReg, CommonRegDefs).
using System;
using System.Collections.Generic;
using Agilent.ModularInstruments.Core.Module;

namespace Agilent.ModularInstruments.Core.Register
{
	/// <summary>
	/// The framework's bit-field tables for the common registers it defines itself.
	/// </summary>
	public class CommonRegDefs
	{
		/// <summary>SlugFlashCmd: 0 = address (bits 0..23), 1 = command (24..30), 2 = go/busy (31).</summary>
		public BitFieldDefBase[] SlugDefs_SlugFlashCmd = {
			new BitFieldDefBase(0, 0, 23),
			new BitFieldDefBase(1, 24, 30),
			new BitFieldDefBase(2, 31),
		};

		/// <summary>Slug FPGA version: 0 = build (bits 0..15), 1 = minor (16..23), 2 = major (24..31).</summary>
		public BitFieldDefBase[] BFDefs_SlugFpgaVersion = {
			new BitFieldDefBase(0, 0, 15),
			new BitFieldDefBase(1, 16, 23),
			new BitFieldDefBase(2, 24, 31),
		};

		/// <summary>Trigger threshold registers: fields 0, 1, 2 are the threshold (bits 0..15).</summary>
		public BitFieldDefBase[] BFDefs_TrigThreshld = {
			new BitFieldDefBase(0, 0, 15),
			new BitFieldDefBase(1, 0, 15),
			new BitFieldDefBase(2, 0, 15),
		};
	}

	/// <summary>
	/// A module's registers: the common registers every module has, the carrier, plug-in and JTAG
	/// register arrays, and named register groups with a dirty flag each.
	/// </summary>
	public abstract class CommonReg : IRegManager
	{
		private class DirtyBit : IDirtyBit
		{
			public bool IsDirty { get; set; }
		}

		#region Fields
		/// <summary>The module name.</summary>
		protected string mModuleName;
		/// <summary>The module the registers belong to.</summary>
		protected ICoreModule mModule;
		/// <summary>The carrier registers.</summary>
		protected IRegister[] mRegArrayCarrier;
		private IRegister[] mRegArrayCommon = new IRegister[0];
		private IRegister[] mRegArrayPlugIn;
		private IRegister[] mRegArrayPlugIn64;
		private Buffer32[] mBuffersCommon = new Buffer32[0];
		private readonly Dictionary<string, IRegister[]> mGroups = new Dictionary<string, IRegister[]>();
		private readonly Dictionary<string, IDirtyBit> mGroupDirtyBits = new Dictionary<string, IDirtyBit>();
		#endregion

		/// <summary>Creates the register set of <paramref name="module"/>.</summary>
		protected CommonReg(string moduleName, ICoreModule module)
		{
			mModuleName = moduleName;
			mModule = module;
			RegArrayCarrierDirtyBit = new DirtyBit();
			RegArrayPlugInDirtyBit = new DirtyBit();
			RegArrayPlugIn64DirtyBit = new DirtyBit();
		}

		#region Register arrays
		/// <summary>The common registers, indexed by <see cref="eCommonReg"/>.</summary>
		public virtual IRegister[] RegArrayCommon
		{
			get { return mRegArrayCommon; }
		}

		/// <summary>The common carrier registers (none by default).</summary>
		public virtual IRegister[] RegArrayCommonCarrier
		{
			get { return null; }
		}

		/// <summary>The JTAG registers (none by default).</summary>
		public virtual IRegister[] RegArrayJtag
		{
			get { return null; }
		}

		/// <summary>The common buffers.</summary>
		public virtual Buffer32[] BuffersCommon
		{
			get { return mBuffersCommon; }
		}

		/// <summary>The carrier registers.</summary>
		public virtual IRegister[] RegArrayCarrier
		{
			get { return mRegArrayCarrier; }
			set
			{
				AddGroup("Carrier", value);
				RegArrayCarrierDirtyBit = GetGroupDirtyBit("Carrier");
				mRegArrayCarrier = value;
			}
		}

		/// <summary>The plug-in registers.</summary>
		public virtual IRegister[] RegArrayPlugIn
		{
			get { return mRegArrayPlugIn; }
			protected set { mRegArrayPlugIn = value; }
		}

		/// <summary>The 64-bit plug-in registers.</summary>
		public virtual IRegister[] RegArrayPlugIn64
		{
			get { return mRegArrayPlugIn64; }
			protected set { mRegArrayPlugIn64 = value; }
		}

		/// <summary>Dirty flag of the carrier registers.</summary>
		public IDirtyBit RegArrayCarrierDirtyBit { get; protected set; }

		/// <summary>Dirty flag of the plug-in registers.</summary>
		public IDirtyBit RegArrayPlugInDirtyBit { get; protected set; }

		/// <summary>Dirty flag of the 64-bit plug-in registers.</summary>
		public IDirtyBit RegArrayPlugIn64DirtyBit { get; protected set; }
		#endregion

		#region Common registers
		/// <summary>Common register <paramref name="reg"/>.</summary>
		public Reg32 GetRegCommon(eCommonReg reg)
		{
			IRegister[] regs = RegArrayCommon;
			return (int)reg < regs.Length ? regs[(int)reg] as Reg32 : null;
		}

		/// <summary>The command register.</summary>
		public virtual Reg32T<CommandBF> Command
		{
			get { return Wrap<CommandBF>(eCommonReg.Command); }
		}

		/// <summary>The status register.</summary>
		public virtual Reg32T<StatusBF> Status
		{
			get { return Wrap<StatusBF>(eCommonReg.Status); }
		}

		/// <summary>Trigger register 1.</summary>
		public Reg32T<TrigBF> Trig1
		{
			get { return Wrap<TrigBF>(eCommonReg.Trig1); }
		}

		/// <summary>Trigger register 2.</summary>
		public Reg32T<TrigBF> Trig2
		{
			get { return Wrap<TrigBF>(eCommonReg.Trig2); }
		}

		/// <summary>Trigger threshold register 1.</summary>
		public Reg32T<TrigThreshldBF> TrigThreshld1
		{
			get { return Wrap<TrigThreshldBF>(eCommonReg.TrigThreshld1); }
		}

		/// <summary>Trigger threshold register 2.</summary>
		public Reg32T<TrigThreshldBF> TrigThreshld2
		{
			get { return Wrap<TrigThreshldBF>(eCommonReg.TrigThreshld2); }
		}

		/// <summary>The timer register (counts down and raises the timer event).</summary>
		public Reg32 Timer
		{
			get { return GetRegCommon(eCommonReg.Timer); }
		}

		/// <summary>The slug FPGA version register of a board.</summary>
		public Reg32T<SlugFpgaVerBF> SlugFpgaVersion { get; protected set; }

		/// <summary>
		/// Creates the common registers at their default offsets, moved where <paramref name="regAddrs"/> says,
		/// with the module's bit fields; returns the framework's own bit-field tables.
		/// </summary>
		protected CommonRegDefs CreateCommonRegisters(Type controlBF, BitFieldDefBase[] controlDefs,
			Type eventBF, BitFieldDefBase[] eventDefs, Type statusBF, BitFieldDefBase[] statusDefs,
			Type commandBF, BitFieldDefBase[] commandDefs, Type trigBF, BitFieldDefBase[] trigDefs,
			Type trigPxiBF, BitFieldDefBase[] trigPxiDefs, Type errorBF, BitFieldDefBase[] errorDefs,
			CommonRegAddr[] regAddrs)
		{
			CommonRegDefs defs = new CommonRegDefs();
			Dictionary<eCommonReg, int> addrs = new Dictionary<eCommonReg, int>();
			if (regAddrs != null)
			{
				foreach (CommonRegAddr a in regAddrs)
				{
					addrs[a.Reg] = a.Address;
				}
			}
			Array all = Enum.GetValues(typeof(eCommonReg));
			IRegister[] regs = new IRegister[all.Length];
			foreach (eCommonReg r in all)
			{
				int addr;
				if (!addrs.TryGetValue(r, out addr) && !(r == eCommonReg.ModCmd && addrs.TryGetValue(eCommonReg.Command, out addr)))
				{
					addr = DefaultAddress(r);
				}
				Type bfType = null;
				List<BitFieldDefBase> fields = new List<BitFieldDefBase>();
				switch (r)
				{
					case eCommonReg.CONTROL:
						bfType = controlBF; Add(fields, controlDefs); break;
					case eCommonReg.Event: case eCommonReg.EventReg: case eCommonReg.InterruptMask:
					case eCommonReg.Interrupt: case eCommonReg.IntMask: case eCommonReg.CondMask:
						bfType = eventBF; Add(fields, eventDefs); break;
					case eCommonReg.Status: case eCommonReg.ModuleStatus:
						bfType = statusBF; Add(fields, statusDefs); break;
					case eCommonReg.Command: case eCommonReg.ModCmd: // the module command register goes by either name
						bfType = commandBF; Add(fields, commandDefs); break;
					case eCommonReg.ErrorStatus: case eCommonReg.ErrorMask:
						bfType = errorBF; Add(fields, errorDefs); break;
					case eCommonReg.TrigThreshld1: case eCommonReg.TrigThreshld2:
						bfType = typeof(TrigThreshldBF); Add(fields, defs.BFDefs_TrigThreshld); break;
					default:
						if (r >= eCommonReg.Trig1 && r <= eCommonReg.TrigSource6)
						{
							bfType = trigBF ?? trigPxiBF; Add(fields, trigDefs); Add(fields, trigPxiDefs);
						}
						break;
				}
				Reg32 reg = new Reg32(mModuleName + "." + r, addr, bfType, mModule.RegDriver,
					r == eCommonReg.Event || r == eCommonReg.Status || r == eCommonReg.ModuleStatus ? RegType.Volatile : RegType.Normal);
				foreach (BitFieldDefBase f in fields)
				{
					string name = (bfType != null ? Enum.GetName(bfType, f.BFIndex) : null) ?? f.BFIndex.ToString();
					reg.AddField(new BitField(reg, name, f.BFIndex, f.StartBit, f.BitCount));
				}
				regs[(int)r] = reg;
			}
			mRegArrayCommon = regs;
			AddGroup("Common", regs);
			return defs;
		}

		private static void Add(List<BitFieldDefBase> fields, BitFieldDefBase[] defs)
		{
			if (defs == null) return;
			foreach (BitFieldDefBase d in defs)
			{
				if (!fields.Exists(f => f.BFIndex == d.BFIndex))
				{
					fields.Add(d);
				}
			}
		}

		/// <summary>
		/// Default byte offset of a common register: version 0x450, status 0x454, error 0x458, error mask 0x45C,
		/// event 0x460, interrupt mask 0x464, timer 0xF4, command 0; the others from 0x1000 on, 4 bytes each by index.
		/// </summary>
		private static int DefaultAddress(eCommonReg r)
		{
			switch (r)
			{
				case eCommonReg.Command: case eCommonReg.ModCmd: return 0x000;
				case eCommonReg.Timer: return 0x0F4;
				case eCommonReg.Version: return 0x450;
				case eCommonReg.Status: case eCommonReg.ModuleStatus: return 0x454;
				case eCommonReg.ErrorStatus: return 0x458;
				case eCommonReg.ErrorMask: return 0x45C;
				case eCommonReg.Event: case eCommonReg.EventReg: return 0x460;
				case eCommonReg.InterruptMask: case eCommonReg.Interrupt: case eCommonReg.IntMask: case eCommonReg.CondMask: return 0x464;
				default: return 0x1000 + 4 * (int)r;
			}
		}

		private Reg32T<T> Wrap<T>(eCommonReg r) where T : struct
		{
			Reg32 reg = GetRegCommon(r);
			return reg == null ? null : new Reg32T<T>(reg);
		}

		/// <summary>True when the carrier FPGA version (low 16 bits of the version register) is at least <paramref name="version"/>.</summary>
		public bool CarrierFpgaVersionGTE(int version)
		{
			Reg32 reg = GetRegCommon(eCommonReg.Version);
			return reg != null && (reg.Read() & 0xFFFF) >= version;
		}
		#endregion

		#region Groups
		/// <summary>Names a register group and gives it a dirty flag.</summary>
		public virtual void AddGroup(string groupName, IRegister[] group)
		{
			if (group == null) return;
			IDirtyBit dirty = GetGroupDirtyBit(groupName) ?? new DirtyBit();
			lock (mGroups)
			{
				mGroups[groupName] = group;
				mGroupDirtyBits[groupName] = dirty;
			}
			foreach (IRegister reg in group)
			{
				if (reg != null) reg.GroupDirtyBit = dirty;
			}
		}

		/// <summary>The names of the register groups.</summary>
		public string[] GroupNames
		{
			get
			{
				lock (mGroups)
				{
					return new List<string>(mGroups.Keys).ToArray();
				}
			}
		}

		/// <summary>Removes a register group.</summary>
		public virtual void RemoveGroup(string groupName)
		{
			lock (mGroups)
			{
				mGroups.Remove(groupName);
				mGroupDirtyBits.Remove(groupName);
			}
		}

		/// <summary>The registers of a group, or null.</summary>
		public virtual IRegister[] GetGroup(string groupName)
		{
			lock (mGroups)
			{
				IRegister[] group;
				return mGroups.TryGetValue(groupName, out group) ? group : null;
			}
		}

		/// <summary>The dirty flag of a group, or null.</summary>
		public IDirtyBit GetGroupDirtyBit(string groupName)
		{
			lock (mGroups)
			{
				IDirtyBit dirty;
				return mGroupDirtyBits.TryGetValue(groupName, out dirty) ? dirty : null;
			}
		}
		#endregion

		#region Apply / refresh
		/// <summary>Writes the plug-in registers.</summary>
		public abstract void ApplyPlugInRegs(IRegDriver driver, bool bForceApply);

		/// <summary>Writes the carrier registers.</summary>
		public abstract void ApplyCarrierRegs(IRegDriver driver, bool bForceApply);

		/// <summary>Writes the common registers.</summary>
		public virtual void ApplyCommonReg(IRegDriver driver, bool bForceApply)
		{
			Apply(RegArrayCommon, driver, bForceApply);
		}

		/// <summary>Writes the common carrier registers.</summary>
		public virtual void ApplyCommonCarrierRegs(IRegDriver driver, bool bForceApply)
		{
			Apply(RegArrayCommonCarrier, driver, bForceApply);
		}

		/// <summary>Writes the common and common carrier registers.</summary>
		public virtual void ApplyAllCommonReg(IRegDriver driver, bool bForceApply)
		{
			ApplyCommonReg(driver, bForceApply);
			ApplyCommonCarrierRegs(driver, bForceApply);
		}

		/// <summary>Writes all registers.</summary>
		public virtual void ApplyAllRegs(IRegDriver driver, bool bForceApply)
		{
			ApplyAllCommonReg(driver, bForceApply);
			ApplyCarrierRegs(driver, bForceApply);
			ApplyPlugInRegs(driver, bForceApply);
		}

		/// <summary>Writes the JTAG registers.</summary>
		public virtual void ApplyJtagRegs()
		{
			Apply(RegArrayJtag, mModule.RegDriver, true);
		}

		/// <summary>Creates the common buffers (none by default).</summary>
		protected virtual void CreateBuffers()
		{
			mBuffersCommon = new Buffer32[0];
		}

		/// <summary>Creates buffer <paramref name="index"/> of <paramref name="bufEnum"/>: <paramref name="size"/> words at <paramref name="offset"/>.</summary>
		protected Buffer32 CreateBuffer(Type bufEnum, int index, int offset, int size)
		{
			return new Buffer32(offset, mModule.RegDriver);
		}

		/// <summary>Reads the common registers back from the device.</summary>
		protected virtual void RefreshCommonReg()
		{
			Refresh(RegArrayCommon);
		}

		/// <summary>Reads the common carrier registers back from the device.</summary>
		public virtual void RefreshCommonCarrierRegs()
		{
			Refresh(RegArrayCommonCarrier);
		}

		/// <summary>Reads the carrier registers back from the device.</summary>
		public virtual void RefreshCarrierRegs()
		{
			Refresh(RegArrayCarrier);
		}

		/// <summary>Reads the plug-in registers back from the device.</summary>
		public virtual void UpdatePlugInRegistersFromHw()
		{
			Refresh(RegArrayPlugIn);
			Refresh(RegArrayPlugIn64);
		}

		/// <summary>Reads the plug-in registers' current values into their software copies.</summary>
		public virtual void RefreshPlugInRegs()
		{
			Refresh(RegArrayPlugIn);
			Refresh(RegArrayPlugIn64);
		}

		/// <summary>Reads all registers back from the device.</summary>
		public virtual void RefreshAllRegs()
		{
			RefreshAllRegs(true);
		}

		/// <summary>Reads all registers back from the device, the plug-in ones when <paramref name="includePlugIn"/>.</summary>
		public virtual void RefreshAllRegs(bool includePlugIn)
		{
			RefreshCommonReg();
			RefreshCommonCarrierRegs();
			RefreshCarrierRegs();
			if (includePlugIn)
			{
				UpdatePlugInRegistersFromHw();
			}
		}

		/// <summary>Checks the bit fields of each register fit it.</summary>
		protected void VerifyBitFields(IRegister[] regs)
		{
			foreach (IRegister reg in regs)
			{
				if (reg != null) reg.VerifyBitFields();
			}
		}

		private static void Apply(IRegister[] regs, IRegDriver driver, bool force)
		{
			if (regs == null) return;
			foreach (IRegister reg in regs)
			{
				if (reg != null) reg.Apply(driver, force);
			}
		}

		private static void Refresh(IRegister[] regs)
		{
			if (regs == null) return;
			foreach (IRegister reg in regs)
			{
				if (reg != null) reg.UpdateRegVal();
			}
		}
		#endregion
	}

	/// <summary>
	/// The register set of a carrier module (the parent of the boards' register sets).
	/// </summary>
	public abstract class CommonCarrierReg : CommonReg
	{
		/// <summary>Creates the register set of <paramref name="module"/>.</summary>
		protected CommonCarrierReg(string moduleName, ICoreModule module)
			: base(moduleName, module)
		{
		}
	}
}

// Named by the project's using lines and needed for no type (the register types live in Core.Register);
// an empty namespace does not reach the assembly, so it holds a marker class.
namespace Agilent.ModularInstruments.Core.Driver.Register { internal static class NamespaceMarker { } }
