/*
 * Builds and holds the register model for one Feldspar block on a module endpoint: a Reg32 array
 * built from definition tables at base 0x8000, a separate status register array, and five memory
 * buffers. Typed Reg32T wrappers and RegSetIQ/RegSetCFM groups are views over entries of the same
 * register array, so writing through any of them changes the shared Reg32 objects. Apply pushes
 * cached register values out through the driver. The two Refresh methods go the other way: they
 * pulse a Trig bit field, wait, read the state buffer and copy its words into the cached
 * registers. FeldsparReg also implements IRegister so it can carry a group dirty bit.
 */
using System;
using Agilent.ModularInstruments.Core.Module;
using Agilent.ModularInstruments.Core.Register;
using Agilent.ModularInstruments.Core.Utility;

namespace Agilent.ModularInstruments.M9214.MoonstoneAPI
{
	internal class RegSetIQ : FeldsparRegSet
	{
		internal RegSetIQ(IRegister[] regArray, int indexOfFirstReg_Q) :
			base(regArray, indexOfFirstReg_Q, indexOfFirstReg_Q + 1)
		{
		}

		internal Reg32 I
		{
			get { return mRegArray[mIndexFirstReg + 1] as Reg32; }
		}
		internal Reg32 Q
		{
			get { return mRegArray[mIndexFirstReg] as Reg32; }
		}
	}

	internal class FeldsparReg : IRegister
	{
		/// <summary>
		/// Main register array, indexed by eFeldsparReg; the accessors, typed wrappers and register
		/// sets all read from this same array.
		/// </summary>
		internal IRegister[] mRegArray_Feldspar;
		internal IRegister[] mRegArray_FeldsparStatus;
		internal FeldsparStatusRegisters mRegFeldsparStatus;
		/// <summary>
		/// Indexed by FeldsparBuf. Only the entries assigned in the constructor are filled; any
		/// other slot stays null.
		/// </summary>
		internal Buffer32[] mBuffers_Feldspar;
		private AbstractCoreModule mEndPoint;

		internal readonly RegSetCFM ResamplerA;
		internal readonly RegSetCFM ResamplerB;
		internal readonly RegSetCFM LO1A;
		internal readonly RegSetCFM LO1B;
		internal readonly RegSetCFM LO2A;
		internal readonly RegSetCFM LO2B;
		internal readonly RegSetCFM UserClockResampler;
		internal readonly RegSetIQ ScaleA;
		internal readonly RegSetIQ DCOffsetAin;
		internal readonly RegSetIQ DCOffsetAout;
		internal readonly RegSetIQ ScaleB;
		internal readonly RegSetIQ DCOffsetBin;
		internal readonly RegSetIQ DCOffsetBout;
		internal readonly Reg32T<PllStatusBF> PllStatus;
		internal readonly Reg32T<FilterMode1BF> FilterMode1;
		internal readonly Reg32T<FilterMode2BF> FilterMode2;
		internal readonly Reg32T<OfdmBF> Ofdm;
		internal readonly Reg32T<ModeBF> ModeA;
		internal readonly Reg32T<ModeBF> ModeB;
		internal readonly Reg32T<PhaseNoiseBF> PhaseNoiseA;
		internal readonly Reg32T<PhaseNoiseBF> PhaseNoiseB;
		internal readonly Reg32T<MarkBF> Mark0;
		internal readonly Reg32T<MarkBF> Mark1;
		internal readonly Reg32T<TrigBF_fs> Trig;

		protected IDirtyBit mGroupDirtyBit;
		/// <summary>
		/// Backing value for NeedApply; set it only through NeedApply so the group dirty bit stays
		/// in step.
		/// </summary>
		protected bool mDirty;

		// Interface: Moonstone/Merlin/Feldspar raw compressed registers
		private const int rawStateLength = 61;
		/// <summary>
		/// Maps each word read from the state buffer to a register slot: word ii goes to register
		/// RegIndex[ii] - 4, and results below zero are skipped. For example, word 0 (30) goes to
		/// register 26, and word 13 (1) gives -3 and is dropped. The largest entry, 62, maps to
		/// index 58, the same upper bound that Apply uses.
		/// </summary>
		private readonly int[] RegIndex = new[] {30, 35, 36, 37, 38, 39, 45, 46, 40, 41, 42, 43, 44, 1, 31, 32, 33, 34, 
			7, 12, 13, 14, 15, 16, 22, 23, 17, 18, 19, 20, 21, 0, 8, 9, 10, 11, 4, 26, 27, 49, 50, 5, 6, 24, 25, 28,
			29, 47, 48, 51, 52, 53, 54, 55, 56, 57, 58, 61, 62, 59, 60 };


		#region Reg Accessors

		internal Reg32 MagThresholdA_0
		{
			// Named accessors like this one return null, not an exception, if the slot holds an
			// IRegister that is not a Reg32.
			get { return mRegArray_Feldspar[(int) eFeldsparReg.MagThresholdA_0] as Reg32; }
		}

		internal Reg32 MagThresholdA_1
		{
			get { return mRegArray_Feldspar[(int)eFeldsparReg.MagThresholdA_1] as Reg32; }
		}

		internal Reg32 MagThresholdB_0
		{
			get { return mRegArray_Feldspar[(int)eFeldsparReg.MagThresholdB_0] as Reg32; }
		}

		internal Reg32 MagThresholdB_1
		{
			get { return mRegArray_Feldspar[(int)eFeldsparReg.MagThresholdB_1] as Reg32; }
		}

		internal Reg32 UClk_Period
		{
			get { return mRegArray_Feldspar[(int)eFeldsparReg.UClk_Period] as Reg32; }
		}

		internal Reg32 NoiseConfig
		{
			get { return mRegArray_Feldspar[(int)eFeldsparReg.NoiseConfig] as Reg32; }
		}

		internal Reg32 NoiseSeed
		{
			get { return mRegArray_Feldspar[(int)eFeldsparReg.NoiseSeed] as Reg32; }
		}

		internal Reg32 LO1A_DeltaFreq
		{
			get { return mRegArray_Feldspar[(int)eFeldsparReg.LO1A_DeltaFreq] as Reg32; }
		}

		internal Reg32 LO2A_DeltaFreq
		{
			get { return mRegArray_Feldspar[(int)eFeldsparReg.LO2A_DeltaFreq] as Reg32; }
		}

		internal Reg32 LO1B_DeltaFreq
		{
			get { return mRegArray_Feldspar[(int)eFeldsparReg.LO1B_DeltaFreq] as Reg32; }
		}

		internal Reg32 LO2B_DeltaFreq
		{
			get { return mRegArray_Feldspar[(int)eFeldsparReg.LO2B_DeltaFreq] as Reg32; }
		}

		internal FeldsparStatusRegisters StatusRegisters
		{
			get { return mRegFeldsparStatus; }
		}

		internal Reg32 GetReg_Feldspar(eFeldsparReg eReg)
		{
			return mRegArray_Feldspar[(int)eReg] as Reg32;
		}

		internal Reg32 GetReg_FeldsparStatus(eFeldsparStatusReg eReg)
		{
			return mRegArray_FeldsparStatus[(int)eReg] as Reg32;
		}

		internal IRegister[] GetRegArray_Feldspar
		{
			get { return mRegArray_Feldspar; }
		}

		internal IRegister[] GetRegArray_FeldsparStatus
		{
			get { return mRegArray_FeldsparStatus; }
		}

		IDirtyBit IRegister.GroupDirtyBit
		{
			get { return mGroupDirtyBit; }
			// A newly attached group bit is marked dirty straight away if this block already has
			// pending changes, so changes made before it was attached are not lost.
			set
			{
				mGroupDirtyBit = value;
				if (NeedApply && (mGroupDirtyBit != null))
				{
					mGroupDirtyBit.IsDirty = true;
				}
			}
		}

		public bool DumpHW { get; set; }

		public bool NeedApply
		{
			get { return mDirty; }
			// Setting true marks the group dirty before storing the flag. Setting false clears
			// only the local flag and leaves the group bit as it is.
			protected set
			{
				if (value && (mGroupDirtyBit != null))
				{
					mGroupDirtyBit.IsDirty = true;
				}
				mDirty = value;
			}
		}
		#endregion
		#region Not Implemented Functions
		// The "top level" abstractions of this framework are mostly not implemented in this implementation of "FeldsparReg"

		void IRegister.UpdateRegVal32(int value)
		{
			throw new System.NotImplementedException();
		}

		void IRegister.UpdateRegVal64(long value)
		{
			throw new System.NotImplementedException();
		}

		void IRegister.Apply(bool ForceApply)
		{
			Apply(ForceApply);
		}

		void IRegister.Apply(IRegDriver Driver, bool ForceApply)
		{
			Apply(Driver, ForceApply);
		}

		public void UpdateRegVal()
		{
			throw new System.NotImplementedException();
		}

		public void Push()
		{
			throw new System.NotImplementedException();
		}

		public void Pop()
		{
			throw new System.NotImplementedException();
		}

		public void LockBits32(int lockMask)
		{
			throw new System.NotImplementedException();
		}

		public void LockBits64(long lockMask)
		{
			throw new System.NotImplementedException();
		}

		public void LockBits(int startBit, int bitCount)
		{
			throw new System.NotImplementedException();
		}

		public void LockBits()
		{
			throw new System.NotImplementedException();
		}

		public void UnlockBits(int startBit, int bitCount)
		{
			throw new System.NotImplementedException();
		}

		public void UnlockBits()
		{
			throw new System.NotImplementedException();
		}

		public int GetLockMask32()
		{
			throw new System.NotImplementedException();
		}

		public long GetLockMask64()
		{
			throw new System.NotImplementedException();
		}


		public Type BFType
		{
			get { throw new System.NotImplementedException(); }
		}

		public int FirstBF
		{
			get { throw new System.NotImplementedException(); }
		}

		public int LastBF
		{
			get { throw new System.NotImplementedException(); }
		}

		public int NumBitFields
		{
			get { throw new System.NotImplementedException(); }
		}

		public IBitField GetField(uint i)
		{
			throw new System.NotImplementedException();
		}

		public void AddField(IBitField bf)
		{
			throw new System.NotImplementedException();
		}

		public void VerifyBitFields()
		{
			throw new System.NotImplementedException();
		}

		public IBitField[] Fields
		{
			get { throw new System.NotImplementedException(); }
			set { throw new System.NotImplementedException(); }
		}


		/// <summary>
		/// Applies indexes 0 through 58 in order, which is 59 registers, and never touches any
		/// later entries. The status array is never applied.
		/// </summary>
		internal void Apply(IRegDriver driver, bool force)
		{
			for (int i = 0; i <= 58; i++)
				mRegArray_Feldspar[i].Apply(driver, force);
		}


		internal Buffer32 GetBuffer_Feldspar(FeldsparBuf buf)
		{
			return mBuffers_Feldspar[(int)buf];
		}


		public IRegDriver Driver
		{
			get { throw new System.NotImplementedException(); }
		}

		public object Resource
		{
			get { throw new System.NotImplementedException(); }
			set { throw new System.NotImplementedException(); }
		}

		public string Name
		{
			get { throw new System.NotImplementedException(); }
		}

		public string NameBase
		{
			get { throw new System.NotImplementedException(); }
		}

		public RegType RegType
		{
			get { throw new System.NotImplementedException(); }
		}

		public int Offset
		{
			get { throw new System.NotImplementedException(); }
		}

		public int SizeInBytes
		{
			get { throw new System.NotImplementedException(); }
		}

		public int Value32
		{
			get
			{ throw new System.NotImplementedException(); }
			set { throw new System.NotImplementedException(); }
		}

		public long Value64
		{
			get { throw new System.NotImplementedException(); }
			set { throw new System.NotImplementedException(); }
		}

		public int Read32()
		{
			throw new System.NotImplementedException();
		}

		public long Read64()
		{
			throw new System.NotImplementedException();
		}

		public void Write32(int RegisterValue)
		{
			throw new System.NotImplementedException();
		}

		public void Write32(IRegDriver Driver, int RegisterValue)
		{
			throw new System.NotImplementedException();
		}

		public void Write64(long RegisterValue)
		{
			throw new System.NotImplementedException();
		}

		public void Write64(IRegDriver Driver, long RegisterValue)
		{
			throw new System.NotImplementedException();
		}
		#endregion

		/// <summary>
		/// Same range as the driver overload, but each register uses its own driver.
		/// </summary>
		internal void Apply(bool force)
		{
			for (int i = 0; i <= 58; i++)
				mRegArray_Feldspar[i].Apply(force);
		}

		internal FeldsparReg(AbstractCoreModule endpoint)
		{
			mEndPoint = endpoint;
			// The factory calls ConstructReg for each definition and offsets every register from
			// 0x8000.
			RegFactory regFactory = new RegFactory(0x8000, endpoint, ConstructReg);
			FeldsparRegDefs iqRegDefs = new FeldsparRegDefs();

			// All register-level bit fields must exist before the Reg32T wrappers below are built
			// and before VerifyBitFields runs.
			mRegArray_Feldspar = regFactory.CreateRegArray(iqRegDefs.RegDefs_Feldspar, typeof(eFeldsparReg), endpoint);
			regFactory.CreateBitFields(iqRegDefs.BFdefs_Feldpspar, mRegArray_Feldspar, mEndPoint.ModuleName,
			                           string.Empty);
			// ModeA and ModeB share one definition table, so their field layouts are identical.
			// The same holds for the PhaseNoise pair and for the Mark0 to Mark1 range below.
			regFactory.CreateBitFields(iqRegDefs.BFdefs_ModeAB_BF, GetReg_Feldspar(eFeldsparReg.ModeA), endpoint.ModuleName, String.Empty);
			regFactory.CreateBitFields(iqRegDefs.BFdefs_ModeAB_BF, GetReg_Feldspar(eFeldsparReg.ModeB), endpoint.ModuleName, String.Empty);
			regFactory.CreateBitFields(iqRegDefs.BFdefs_PhaseNoiseBF, GetReg_Feldspar(eFeldsparReg.PhaseNoiseA), endpoint.ModuleName, String.Empty);
			regFactory.CreateBitFields(iqRegDefs.BFdefs_PhaseNoiseBF, GetReg_Feldspar(eFeldsparReg.PhaseNoiseB), endpoint.ModuleName, String.Empty);
			regFactory.CreateBitFields(iqRegDefs.BFdefs_MarkBF, mRegArray_Feldspar, (int)eFeldsparReg.Mark0, (int)eFeldsparReg.Mark1, endpoint.ModuleName, String.Empty);

			// Verify BitFields
			foreach (var reg in mRegArray_Feldspar)
			{
				(reg as Reg32).VerifyBitFields();
			}

			// Reg32 (non-interleaved)
			PllStatus = new Reg32T<PllStatusBF>(GetReg_Feldspar(eFeldsparReg.PllStatus));
			FilterMode1 = new Reg32T<FilterMode1BF>(GetReg_Feldspar(eFeldsparReg.FilterMode1));
			FilterMode2 = new Reg32T<FilterMode2BF>(GetReg_Feldspar(eFeldsparReg.FilterMode2));
			Ofdm = new Reg32T<OfdmBF>(GetReg_Feldspar(eFeldsparReg.Ofdm));
			ModeA = new Reg32T<ModeBF>(GetReg_Feldspar(eFeldsparReg.ModeA));
			ModeB = new Reg32T<ModeBF>(GetReg_Feldspar(eFeldsparReg.ModeB));
			PhaseNoiseA = new Reg32T<PhaseNoiseBF>(GetReg_Feldspar(eFeldsparReg.PhaseNoiseA));
			PhaseNoiseB = new Reg32T<PhaseNoiseBF>(GetReg_Feldspar(eFeldsparReg.PhaseNoiseB));
			Mark0 = new Reg32T<MarkBF>(GetReg_Feldspar(eFeldsparReg.Mark0));
			Mark1 = new Reg32T<MarkBF>(GetReg_Feldspar(eFeldsparReg.Mark1));
			Trig = new Reg32T<TrigBF_fs>(GetReg_Feldspar(eFeldsparReg.Trig));

			// RegSets
			IRegister[] ra = mRegArray_Feldspar;
			// Each set is anchored at its first enum member. A RegSetIQ takes that slot and the
			// next one, so an enum reorder that splits a pair would pair the wrong registers.
			ScaleA = new RegSetIQ(ra, (int)eFeldsparReg.ScaleA5);
			DCOffsetAin = new RegSetIQ(ra, (int)eFeldsparReg.DCOffsetAin3);
			DCOffsetAout = new RegSetIQ(ra, (int)eFeldsparReg.DCOffsetAout3);

			ScaleB = new RegSetIQ(ra, (int)eFeldsparReg.ScaleB7);
			DCOffsetBin = new RegSetIQ(ra, (int)eFeldsparReg.DCOffsetBin7);
			DCOffsetBout = new RegSetIQ(ra, (int)eFeldsparReg.DCOffsetBout7);
			ResamplerA = new RegSetCFM(ra, (int)eFeldsparReg.ResamplerACoarse);
			ResamplerB = new RegSetCFM(ra, (int)eFeldsparReg.ResamplerBCoarse);
			LO2A = new RegSetCFM(ra, (int)eFeldsparReg.LO2ACoarse);
			LO2B = new RegSetCFM(ra, (int)eFeldsparReg.LO2BCoarse);
			LO1A = new RegSetCFM(ra, (int)eFeldsparReg.LO1ACoarse);
			LO1B = new RegSetCFM(ra, (int)eFeldsparReg.LO1BCoarse);
			UserClockResampler = new RegSetCFM(ra, (int)eFeldsparReg.UserClockResamplerCoarse);

			// Feldspar Status registers
			mRegArray_FeldsparStatus = regFactory.CreateRegArray(iqRegDefs.RegDefs_FeldsparStatus, typeof(eFeldsparStatusReg),
			                    endpoint.RegDriver, endpoint.ModuleName);
			regFactory.CreateBitFields(iqRegDefs.BFdefs_Status, mRegArray_FeldsparStatus, endpoint.ModuleName, String.Empty);
			foreach (var reg in mRegArray_FeldsparStatus)
			{
				(reg as Reg32).VerifyBitFields();
			}

			// Wraps the status array just built, so it must run after the status array and its bit
			// fields are created.
			mRegFeldsparStatus = new FeldsparStatusRegisters(mRegArray_FeldsparStatus);


			// Buffers
			Type eFeldsparBuf = typeof(FeldsparBuf);
			// The array is sized by the number of FeldsparBuf names, and each buffer is stored at
			// its enum position.
			mBuffers_Feldspar = new Buffer32[Enum.GetNames(eFeldsparBuf).Length];
			mBuffers_Feldspar[(int)FeldsparBuf.bufIngest0] = regFactory.CreateBuffer(eFeldsparBuf, (int)FeldsparBuf.bufIngest0, 0x9000, 2048);
			mBuffers_Feldspar[(int)FeldsparBuf.bufIngest1] = regFactory.CreateBuffer(eFeldsparBuf, (int)FeldsparBuf.bufIngest1, 0x9800, 2048);
			mBuffers_Feldspar[(int)FeldsparBuf.bufHQ] = regFactory.CreateBuffer(eFeldsparBuf, (int)FeldsparBuf.bufHQ, 0xC000, 16384);
			mBuffers_Feldspar[(int)FeldsparBuf.bufPlayback] = regFactory.CreateBuffer(eFeldsparBuf, (int)FeldsparBuf.bufPlayback, 0xA000, 4096);
			// The state buffer starts at 0x8000, the same address passed to the register factory
			// as its base. Both Refresh methods read from it.
			mBuffers_Feldspar[(int)FeldsparBuf.bufState] = regFactory.CreateBuffer(eFeldsparBuf, (int)FeldsparBuf.bufState, 0x8000, 256);

		}

		/// <summary>
		/// Copies a hardware snapshot of the main registers into the cached Reg32 values. The call
		/// order matters: writing 1 to GrabState makes the snapshot, the busy wait gives it time to
		/// land, and only then is the buffer read.
		/// </summary>
		internal void RefreshFeldsparStateRegs()
		{
			Buffer32 reg = mBuffers_Feldspar[(int)FeldsparBuf.bufState];
			GetReg_Feldspar(eFeldsparReg.Trig).Field((int)Trig_Fields.GrabState).Write(1);
			// Waits 2E-5, twice the wait used by RefreshFeldsparStatusRegs.
			HiPerfTimer.BusyWait(2E-5);

			int[] dataRaw = reg.Read(rawStateLength);
			for (int ii = 0; ii < rawStateLength; ii++)
			{
				// Example: at ii = 31, RegIndex holds 0, which gives -4, so that word is read but
				// not stored anywhere.
				int regNum = RegIndex[ii] - 4;
				if (regNum >= 0) mRegArray_Feldspar[regNum].Value32 = dataRaw[ii];
			}
		}

		/// <summary>
		/// Same grab-wait-read pattern as the state refresh, but it triggers GrabStatusRegValues
		/// and copies words straight across without remapping.
		/// </summary>
		internal void RefreshFeldsparStatusRegs()
		{
			Buffer32 reg = mBuffers_Feldspar[(int)FeldsparBuf.bufState];
			GetReg_Feldspar(eFeldsparReg.Trig).Field((int)Trig_Fields.GrabStatusRegValues).Write(1);
			HiPerfTimer.BusyWait(1E-5);

			var dataRaw = reg.Read(rawStateLength);
			// Word ii goes to status register ii. The loop runs once per eFeldsparStatusReg name,
			// so that enum must not have more names than the 61 words read.
			for (int ii = 0; ii < Enum.GetNames(typeof(eFeldsparStatusReg)).Length; ii++)
			{
				mRegArray_FeldsparStatus[ii].Value32 = dataRaw[ii];
			}
		}

		/// <summary>
		/// Passed to RegFactory as the constructor delegate. Each register's address is baseAddr +
		/// 4 * BARoffset, so with base 0x8000 a BARoffset of 3 gives 0x800C.
		/// </summary>
		public static IRegister ConstructReg(string name, RegDef regDef, IRegDriver driver, int baseAddr, object[] args)
		{
			return new Reg32(name, baseAddr + 4 * regDef.BARoffset, regDef.BFenum, driver, regDef.RegType);
		}

		/// <summary>
		/// Registers this type with RegFactory under the name "FeldsparReg", so the factory can
		/// look it up by that string.
		/// </summary>
		public static void RegisterTypeWithFactory()
		{
			RegFactory.RegisterType("FeldsparReg", typeof(FeldsparReg));
		}
	}
}
