// Stands in for the module framework's register factory (Agilent.ModularInstruments.Core.Register.RegFactory).
using System;
using System.Collections.Generic;
using Agilent.ModularInstruments.Core.Module;

namespace Agilent.ModularInstruments.Core.Register
{
	/// <summary>Creates one register of a register array.</summary>
	public delegate IRegister ConstructRegDelegate(string name, RegDef regDef, IRegDriver driver, int baseAddr, object[] args);

	/// <summary>
	/// Builds register arrays, their bit fields and buffers from the project's RegDef / BitFieldDef tables.
	/// </summary>
	public class RegFactory
	{
		private static readonly Dictionary<string, Type> sTypes = new Dictionary<string, Type>();
		private readonly int mBaseAddr;
		private readonly ICoreModule mModule;
		private readonly ConstructRegDelegate mConstruct;

		/// <summary>A factory for registers at their definitions' offsets.</summary>
		public RegFactory(ICoreModule module, ConstructRegDelegate construct)
			: this(0, module, construct)
		{
		}

		/// <summary>A factory for registers at <paramref name="baseAddr"/> plus their definitions' offsets.</summary>
		public RegFactory(int baseAddr, ICoreModule module, ConstructRegDelegate construct)
		{
			mBaseAddr = baseAddr;
			mModule = module;
			mConstruct = construct;
		}

		/// <summary>Records a register class by name.</summary>
		public static void RegisterType(string name, Type type)
		{
			lock (sTypes)
			{
				sTypes[name] = type;
			}
		}

		/// <summary>Creates the registers of <paramref name="defs"/>, each at the index its definition gives.</summary>
		public IRegister[] CreateRegArray(RegDef[] defs, Type regEnum, IRegDriver driver, string moduleName, string prefix = "", object lockObject = null)
		{
			int length = 0;
			foreach (RegDef def in defs)
			{
				length = Math.Max(length, def.Index + 1);
			}
			IRegister[] regs = new IRegister[length];
			foreach (RegDef def in defs)
			{
				string name = (regEnum != null && regEnum.IsEnum ? Enum.GetName(regEnum, def.Index) : null) ?? def.Index.ToString();
				IRegister reg = mConstruct(moduleName + "." + prefix + name, def, driver, mBaseAddr, null);
				RegBase regBase = reg as RegBase;
				if (regBase != null)
				{
					regBase.Resource = lockObject;
				}
				regs[def.Index] = reg;
			}
			return regs;
		}

		/// <summary>Creates the registers of <paramref name="defs"/> on the module's driver.</summary>
		public IRegister[] CreateRegArray(RegDef[] defs, Type regEnum, ICoreModule module)
		{
			return CreateRegArray(defs, regEnum, module.RegDriver, module.ModuleName);
		}

		/// <summary>Adds each definition's field to the register its RegIndex names.</summary>
		public void CreateBitFields(BitFieldDef[] defs, IRegister[] regs, string moduleName, string prefix = "")
		{
			foreach (BitFieldDef def in defs)
			{
				AddField(def, regs[def.RegIndex]);
			}
		}

		/// <summary>Adds the fields of <paramref name="defs"/> to <paramref name="reg"/>.</summary>
		public void CreateBitFields(BitFieldDefBase[] defs, IRegister reg, string moduleName, string prefix = "")
		{
			foreach (BitFieldDefBase def in defs)
			{
				AddField(def, reg);
			}
		}

		/// <summary>Adds the fields of <paramref name="defs"/> to each register regs[first..last].</summary>
		public void CreateBitFields(BitFieldDefBase[] defs, IRegister[] regs, int first, int last, string moduleName, string prefix = "")
		{
			for (int i = first; i <= last; i++)
			{
				CreateBitFields(defs, regs[i], moduleName, prefix);
			}
		}

		/// <summary>Adds the fields of <paramref name="defs"/> to each register from <paramref name="first"/> to <paramref name="last"/>.</summary>
		public void CreateBitFields(BitFieldDefBase[] defs, IRegister[] regs, Enum first, Enum last, string moduleName, string prefix = "")
		{
			CreateBitFields(defs, regs, Convert.ToInt32(first), Convert.ToInt32(last), moduleName, prefix);
		}

		/// <summary>Creates buffer <paramref name="index"/> of <paramref name="bufEnum"/>: <paramref name="size"/> words at <paramref name="offset"/>.</summary>
		public Buffer32 CreateBuffer(Type bufEnum, int index, int offset, int size)
		{
			return new Buffer32(mBaseAddr + offset, mModule.RegDriver);
		}

		private static void AddField(BitFieldDefBase def, IRegister reg)
		{
			string name = (reg.BFType != null && reg.BFType.IsEnum ? Enum.GetName(reg.BFType, def.BFIndex) : null) ?? def.BFIndex.ToString();
			reg.AddField(new BitField(reg as RegBase, name, def.BFIndex, def.StartBit, def.BitCount));
		}
	}
}
