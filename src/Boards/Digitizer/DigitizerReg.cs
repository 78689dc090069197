/*
 * Builds and holds the register map of a digitizer board. The constructor works in stages: it
 * creates the carrier register array from DigitizerRegDefs, attaches bit-field definitions, checks
 * them, wraps chosen registers in typed Reg32T views, and then creates two threshold buffers and
 * two ILPC buffers. Registers from the common register set (event, mask, status, command, trigger
 * sources) are wrapped later, in FinishConstruction, so their properties return null until that
 * call. The Feldspar register arrays are not built here; they are shared from a FeldsparReg
 * object, and a carrier refresh also makes that object re-read its state and status registers.
 */
using System;
using Agilent.ModularInstruments.Core;
using Agilent.ModularInstruments.Core.Module;
using Agilent.ModularInstruments.Core.Register;
using Agilent.ModularInstruments.M9214.MoonstoneAPI;
using Agilent.MimeVia.ModuleDriver.TRxModule.Common;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Digitizer
{
    /// <summary>
    /// Register client for one digitizer endpoint. Members used here but not declared here come
    /// from CommonRegClient: RegArrayCarrier, mModule, mModuleName, commonRegDefs, CreateBuffer,
    /// GetRegCommon, GetRegForCarrier, CarrierFpgaVersionGTE and IsFinishedConstruction.
    /// </summary>
    class DigitizerReg
        : CommonRegClient
    {
		#region fields
        //Private Fields
        IRegister[] mRegArray_Feldspar;
        /// <summary>
        /// This is the same array object as in the FeldsparReg given to the constructor, so reads
        /// through GetReg_FeldsparStatus see whatever that object last refreshed; it stays null
        /// when no FeldsparReg was given.
        /// </summary>
        IRegister[] mRegArray_FeldsparStatus;
        /// <summary>
        /// Threshold buffers, indexed by DigitizerBuf value; the constructor sizes this array from
        /// that enum's member count.
        /// </summary>
        Buffer32[] mBuffers;
        /// <summary>
        /// ILPC memory buffers, indexed by ILPCMemory value (Meas0 = 0, Meas1 = 1).
        /// </summary>
        Buffer32[] mBuffers_ILPC;
	
		#region Mandatory Registers
		/// <summary>
		/// Owner of the shared Feldspar arrays; all Feldspar refreshes delegate to it, so they
		/// throw NullReferenceException when the constructor received a null FeldsparReg.
		/// </summary>
		FeldsparReg mRegFeldspar;
        /// <summary>
        /// Only FinishConstruction assigns these wrappers over common registers; before that call,
        /// the properties that expose them return null.
        /// </summary>
        Reg32T<EventBF_Digitizer> mRegEvent;
        Reg32T<EventBF_Digitizer> mRegInterruptMask;

        Reg32T<StatusBF_Digitizer> mRegStatus;
	    Reg32T<CommandBF_Digitizer> mRegCommand;
        Reg32T<Command2BF> mRegCommand2;

        /// <summary>
        /// Views over the common trigger-source registers TrigSource0 to TrigSource6 in that order,
        /// so Trig1 wraps TrigSource0.
        /// </summary>
        Reg32T<TrigBF> mRegTrig1;
        Reg32T<TrigBF> mRegTrig2;
        Reg32T<TrigBF> mRegTrig3;
        Reg32T<TrigBF> mRegTrig4;
        Reg32T<TrigBF> mRegTrig5;
        Reg32T<TrigBF> mRegTrig6;
        Reg32T<TrigBF> mRegTrig7;

        #region From CarrierReg  reg 0-94
        /// <summary>
        /// These fields are readonly, so each carrier view must be assigned inside the constructor;
        /// each one wraps the Reg32 at the CarrierReg_Digitizer index that the constructor picks
        /// for it.
        /// </summary>
        internal readonly Reg32T<ControlBF_Digitizer> Control;
        internal readonly Reg32T<Control2BF> Control2;
        internal readonly Reg32T<MuxStreamBF> MuxEnable;
	    internal readonly Reg32T<MuxStreamBF> MuxPause;
	    internal readonly Reg32T<MuxStreamBF> MuxFlow;
        internal readonly Reg32T<CommandExtBF> CommandExt;
        /// <summary>
        /// Resume uses the same EventBF_Digitizer field layout as Event and InterruptMask, so the
        /// same flag values apply to all three.
        /// </summary>
        internal readonly Reg32T<EventBF_Digitizer> Resume;
        internal readonly Reg32T<FeldsparMarkDelayBF> FeldsparMarkDelayA;
	    internal readonly Reg32T<FeldsparMarkDelayBF> FeldsparMarkDelayB;
        internal readonly Reg32T<AdcCtrlBF> AdcCtrl; //ADC27 // wideband ADC
        internal readonly Reg32T<SchedCtrlBF> SchedCtrl;
	    internal readonly Reg32T<SchedModFracBF> SchedModFrac;
        internal readonly Reg32T<AdcTrigLevelBF> AdcTrigLevel;
        internal readonly Reg32T<MeasCtrlBF> Meas0Ctrl;
	    internal readonly Reg32T<MeasCtrlBF> Meas1Ctrl;
        internal readonly Reg32T<MeasMagStretchBF> Meas0MagStretch;
	    internal readonly Reg32T<MeasMagStretchBF> Meas1MagStretch;
        internal readonly Reg32T<MeasBlocksBF> Meas0Blocks;
	    internal readonly Reg32T<MeasBlocksBF> Meas1Blocks;
        internal readonly Reg32T<MeasHistBF> Meas0Hist;
	    internal readonly Reg32T<MeasHistBF> Meas1Hist;
        internal readonly Reg32T<CapRdCtrlBF> Cap0RdCtrl;
	    internal readonly Reg32T<CapRdCtrlBF> Cap1RdCtrl;
        internal readonly Reg32T<CapRdAddrBF> Cap0RdAddr;
	    internal readonly Reg32T<CapRdAddrBF> Cap1RdAddr;
        internal readonly Reg32T<CapWrCtrlBF> Cap0WrCtrl;
	    internal readonly Reg32T<CapWrCtrlBF> Cap1WrCtrl;
        internal readonly Reg32T<FastCapCtrlBF> FastCapCtrl;
        internal readonly Reg32T<DramConfig0BF> DramConfig0;
	    internal readonly Reg32T<DramConfig1BF> DramConfig1;
	    internal readonly Reg32T<DramConfig2BF> DramConfig2;
	    internal readonly Reg32T<DramConfig3BF> DramConfig3;
	    internal readonly Reg32T<DramConfig4BF> DramConfig4;
        internal readonly Reg32T<TagPushBF> TagPush;
        internal readonly Reg32T<AdcTrigStretchBF> AdcTrigStretch;
        internal readonly Reg32T<AdcTrigAlignBF> AdcTrigAlign;
        internal readonly Reg32T<SyncConfigBF> SyncConfig;
        internal readonly Reg32T<FreqDomainCtrlBF> FreqDomainCtrl;
        internal readonly Reg32T<UtilityBF> Utility;
        internal readonly Reg32T<ClockGenBF> ClockGen;
        internal readonly Reg32T<MagTrigDelayBF> MagTrigDelay;
        internal readonly Reg32T<DmaCompleteBF> DmaComplete;
        internal readonly Reg32T<MeasPeriodBF> Meas0Period;
	    internal readonly Reg32T<MeasPeriodBF> Meas1Period;
        internal readonly Reg32T<DitherBF> Dither;
	    #endregion

	    #region ILPC
	    /// <summary>
	    /// One ILPC control register per measurement path; the matching ILPC data buffers are
	    /// reached through GetBuffer_ILPC.
	    /// </summary>
	    internal readonly Reg32T<ILPCControlBF> ILPCControlMeas0;
	    internal readonly Reg32T<ILPCControlBF> ILPCControlMeas1;
		#endregion

		#endregion
		#endregion
	
		#region properties
		/// <summary>
		/// This property is evaluated on every read, so it follows whatever version the base class
		/// reports at that moment; it just calls CarrierFpgaVersionGTE with 18.
		/// </summary>
		internal bool FpgaVersion_00_1_2 => CarrierFpgaVersionGTE(18);
		/// <summary>Indexes of carrier registers that the code reaches by role.</summary>
		internal readonly CarrierIndexes Carrier = new CarrierIndexes();
		/// <summary>
		/// Holds CarrierReg_Digitizer enum values, not register objects; pass one to GetReg_Carrier
		/// to get the Reg32 itself.
		/// </summary>
		internal class CarrierIndexes
		{
			/// <summary>The first of the four user (software) registers: plain registers without bit fields.</summary>
			internal readonly CarrierReg_Digitizer SoftwareReg0 = CarrierReg_Digitizer.ControlStreamStatus0;
		}
		/// <summary>
		/// Member values are the indexes into mBuffers and the index argument passed to
		/// CreateBuffer. The member count sizes mBuffers, so a new member needs its own
		/// CreateBuffer call in the constructor, or its slot stays null.
		/// </summary>
		[System.Reflection.Obfuscation(Exclude = true)]
		internal enum DigitizerBuf { LowerThreshold, UpperThreshold, };
        /// <summary>
        /// These return the buffers created in the constructor at 0x7000 (lower) and 0x7800
        /// (upper), with 2048 entries each.
        /// </summary>
        internal Buffer32 LowerThreshold => mBuffers[(int)DigitizerBuf.LowerThreshold];  
        internal Buffer32 UpperThreshold => mBuffers[(int)DigitizerBuf.UpperThreshold];  

        /// <summary>
        /// Indexes mBuffers_ILPC. It is declared public, but it is nested in a class with default
        /// (internal) access, so it is reachable only where DigitizerReg is.
        /// </summary>
        public enum ILPCMemory { Meas0, Meas1 };
		/// <summary>
		/// Like the other views of common registers, these trigger properties return null until
		/// FinishConstruction has run.
		/// </summary>
		internal Reg32T<Agilent.ModularInstruments.Core.Module.TrigBF> Trig1 => mRegTrig1;
		internal Reg32T<Agilent.ModularInstruments.Core.Module.TrigBF> Trig2 => mRegTrig2;
		internal Reg32T<Agilent.ModularInstruments.Core.Module.TrigBF> Trig3 => mRegTrig3;
		internal Reg32T<Agilent.ModularInstruments.Core.Module.TrigBF> Trig4 => mRegTrig4;
		/// <summary>
		/// Typed views over common registers; each one returns null before FinishConstruction.
		/// </summary>
		public Reg32T<EventBF_Digitizer> Event => mRegEvent;
		public Reg32T<EventBF_Digitizer> InterruptMask => mRegInterruptMask;
		public Reg32T<StatusBF_Digitizer> Status => mRegStatus;
		public Reg32T<CommandBF_Digitizer> Command => mRegCommand;
		public Reg32T<Command2BF> Command2 => mRegCommand2;

		#region From CarrierReg

		#region useful when signed firmware is enabled
		/// <summary>
		/// These properties use a direct cast, so an entry that is not a Reg32 throws
		/// InvalidCastException, whereas GetReg_Carrier uses 'as' and returns null. They give raw
		/// 32-bit access without a Reg32T wrapper and index the array again on every read.
		/// </summary>
		internal Reg32 SchedDet => (Reg32)RegArrayCarrier[(int)CarrierReg_Digitizer.SchedDet];
        internal Reg32 SchedModulus => (Reg32)RegArrayCarrier[(int)CarrierReg_Digitizer.SchedModulus];
        internal Reg32 Cap0RdLen => (Reg32)RegArrayCarrier[(int)CarrierReg_Digitizer.Cap0RdLen];
        internal Reg32 Cap0TagAddr => (Reg32)RegArrayCarrier[(int)CarrierReg_Digitizer.Cap0TagAddr];
        internal Reg32 Cap0WrAddr => (Reg32)RegArrayCarrier[(int)CarrierReg_Digitizer.Cap0WrAddr];
        internal Reg32 Cap1RdLen => (Reg32)RegArrayCarrier[(int)CarrierReg_Digitizer.Cap1RdLen];
        internal Reg32 Cap1TagAddr => (Reg32)RegArrayCarrier[(int)CarrierReg_Digitizer.Cap1TagAddr];
        internal Reg32 Cap1WrAddr => (Reg32)RegArrayCarrier[(int)CarrierReg_Digitizer.Cap1WrAddr];
        internal Reg32 FastCapLen => (Reg32)RegArrayCarrier[(int)CarrierReg_Digitizer.FastCapLen];
        internal Reg32 FastCapOffset => (Reg32)RegArrayCarrier[(int)CarrierReg_Digitizer.FastCapOffset];
        internal Reg32 Meas0BlockSize => (Reg32)RegArrayCarrier[(int)CarrierReg_Digitizer.Meas0BlockSize];
        internal Reg32 Meas0HistInc => (Reg32)RegArrayCarrier[(int)CarrierReg_Digitizer.Meas0HistInc];
        internal Reg32 ClockGenReadback => (Reg32)RegArrayCarrier[(int)CarrierReg_Digitizer.ClockGenReadback]; 
        internal Reg32 Meas0SampCount => (Reg32)RegArrayCarrier[(int)CarrierReg_Digitizer.Meas0SampCount];
        internal Reg32 Meas0TrigDelay => (Reg32)RegArrayCarrier[(int)CarrierReg_Digitizer.Meas0TrigDelay];
        internal Reg32 Meas1BlockSize => (Reg32)RegArrayCarrier[(int)CarrierReg_Digitizer.Meas1BlockSize];
        internal Reg32 Meas1HistInc => (Reg32)RegArrayCarrier[(int)CarrierReg_Digitizer.Meas1HistInc];
        internal Reg32 Meas1SampCount => (Reg32)RegArrayCarrier[(int)CarrierReg_Digitizer.Meas1SampCount];
        internal Reg32 Meas1TrigDelay => (Reg32)RegArrayCarrier[(int)CarrierReg_Digitizer.Meas1TrigDelay];
        internal Reg32 TrigHoldoff => (Reg32)RegArrayCarrier[(int)CarrierReg_Digitizer.TrigHoldoff];
        internal Reg32 TrigTime0 => (Reg32)RegArrayCarrier[(int)CarrierReg_Digitizer.TrigTime0];
        internal Reg32 TrigTime1 => (Reg32)RegArrayCarrier[(int)CarrierReg_Digitizer.TrigTime1]; 
        internal Reg32 TrigWait => (Reg32)RegArrayCarrier[(int)CarrierReg_Digitizer.TrigWait];
        internal Reg32 FreqDomainCoef0 => (Reg32)RegArrayCarrier[(int)CarrierReg_Digitizer.FreqDomainCoef0];
        internal Reg32 FreqDomainCoef1 => (Reg32)RegArrayCarrier[(int)CarrierReg_Digitizer.FreqDomainCoef1];
        internal Reg32 FreqDomainCoef2 => (Reg32)RegArrayCarrier[(int)CarrierReg_Digitizer.FreqDomainCoef2];
        internal Reg32 FreqDomainCoef3 => (Reg32)RegArrayCarrier[(int)CarrierReg_Digitizer.FreqDomainCoef3];
        internal Reg32 Dma2Control4 => (Reg32)RegArrayCarrier[(int)CarrierReg_Digitizer.Dma2Control4];
        internal Reg32 Dma3Control4 => (Reg32)RegArrayCarrier[(int)CarrierReg_Digitizer.Dma3Control4];
        internal Reg32 CS_Timer => (Reg32)RegArrayCarrier[(int)CarrierReg_Digitizer.CS_Timer];
        internal Reg32 ControlStreamForward => (Reg32)RegArrayCarrier[(int)CarrierReg_Digitizer.ControlStreamForward];
        internal Reg32 ControlStreamStatus0 => (Reg32)RegArrayCarrier[(int)CarrierReg_Digitizer.ControlStreamStatus0];
        internal Reg32 ControlStreamStatus1 => (Reg32)RegArrayCarrier[(int)CarrierReg_Digitizer.ControlStreamStatus1];
        internal Reg32 ControlStreamStatus2 => (Reg32)RegArrayCarrier[(int)CarrierReg_Digitizer.ControlStreamStatus2];
        internal Reg32 ControlStreamStatus3 => (Reg32)RegArrayCarrier[(int)CarrierReg_Digitizer.ControlStreamStatus3];
        internal Reg32 TemperatureReg => (Reg32)RegArrayCarrier[(int)CarrierReg_Digitizer.TemperatureReg];

        #endregion
        #endregion

        #endregion //properties

        #region methods
        /// <summary>
        /// Casts the enum to int, so a combined value keeps its bit pattern.
        /// </summary>
        internal static int ToInt_EventBF(EventBF_Digitizer bf) { return (int)bf; }
        /// <summary>
        /// 'as' yields null instead of throwing when the entry is not a Reg32; an enum value
        /// outside the array length throws IndexOutOfRangeException.
        /// </summary>
        internal Reg32 GetReg_Carrier(CarrierReg_Digitizer reg) { return RegArrayCarrier[(int)reg] as Reg32; }     
		/// <summary>
		/// Both Feldspar lookups index the arrays shared from FeldsparReg, so they throw
		/// NullReferenceException if the constructor received null.
		/// </summary>
		internal Reg32 GetReg_Feldspar(eFeldsparReg eReg) { return mRegArray_Feldspar[(int)eReg] as Reg32; }
		internal Reg32 GetReg_FeldsparStatus(eFeldsparStatusReg eReg) { return mRegArray_FeldsparStatus[(int)eReg] as Reg32; }
		internal IRegister[] GetRegArray_Feldspar => mRegArray_Feldspar;
		internal IRegister[] GetRegArray_FeldsparStatus => mRegArray_FeldsparStatus;
		/// <summary>
		/// Meas0 returns the buffer at 0x4000 and Meas1 the buffer at 0x5000, each with 4096
		/// entries.
		/// </summary>
		internal Buffer32 GetBuffer_ILPC(ILPCMemory meas) { return mBuffers_ILPC[(int)meas]; }

		/// <summary>
		/// Empty override: a plug-in apply request through this client writes nothing.
		/// </summary>
		public override void ApplyPlugInRegs(IRegDriver driver, bool bForceApply)
		{

		}

		/// <summary>
		/// Passes start 0 and bound 80 to RegApply, so only that span of RegArrayCarrier is written
		/// through the driver; bForceApply is passed on unchanged.
		/// </summary>
		public override void ApplyCarrierRegs(IRegDriver driver, bool bForceApply)
		{
			mModule.RegApply(driver, RegArrayCarrier, 0, 80, bForceApply);
		}

		/// <summary>
		/// The base refresh runs first; then the shared FeldsparReg re-reads its state registers
		/// and then its status registers. Because the arrays are shared, GetReg_Feldspar and
		/// GetReg_FeldsparStatus return the new values afterwards.
		/// </summary>
		public override void RefreshCarrierRegs()
		{
			base.RefreshCarrierRegs();

			mRegFeldspar.RefreshFeldsparStateRegs();
			mRegFeldspar.RefreshFeldsparStatusRegs();
		}

		/// <summary>
		/// Re-reads only the Feldspar status registers; the carrier copies and the Feldspar state
		/// copies are left as they are.
		/// </summary>
		internal void RefreshFeldsparStatusRegs()
		{
			mRegFeldspar.RefreshFeldsparStatusRegs();
		}

		/// <summary>
		/// Re-reads only the Feldspar state registers, without touching carrier or status copies.
		/// </summary>
		internal void RefreshFeldsparStateRegs()
		{
			mRegFeldspar.RefreshFeldsparStateRegs();
		}

		/// <summary>
		/// The base receives 0 and null as its last two arguments. Order matters here:
		/// RegArrayCarrier must exist before bit fields are attached, the check must follow every
		/// CreateBitFields call, and the Reg32T views and buffers come last. Common-register views
		/// are left to FinishConstruction.
		/// </summary>
		internal DigitizerReg(string moduleName, AbstractCoreModule endpoint, CommonRegServer parentReg, FeldsparReg feldsparRegisters)
			: base(moduleName, endpoint, parentReg, 0, null)
		{

			// With a null FeldsparReg, both Feldspar arrays and mRegFeldspar stay null, and the
			// Feldspar getters and refresh methods then throw NullReferenceException.
			if (feldsparRegisters != null)
			{
				// Arrays are reference types, so these fields share the FeldsparReg's arrays
				// instead of copying them.
				mRegArray_Feldspar = feldsparRegisters.mRegArray_Feldspar;
				mRegArray_FeldsparStatus = feldsparRegisters.mRegArray_FeldsparStatus;
				mRegFeldspar = feldsparRegisters;
			}

            // Create Register Factory objects for defining array(s) of Regs
            // Carrier access of Plug-In card starts at offset 0x200 in carrier system register space
            RegFactory fa = new RegFactory(endpoint, Reg32.ConstructReg);
			// pa supplies the register and bit-field definitions, and fa turns them into Reg32
			// objects bound to the endpoint.
			DigitizerRegDefs pa = new DigitizerRegDefs();
			RegFactory fa_FS = new RegFactory(endpoint, FeldsparReg.ConstructReg);	
			FeldsparRegDefs pa_FS = new FeldsparRegDefs();

            //=======================
            // Create internal/local register arrays
            RegDef[] regDefArray = pa.RegDefs_Digitizer;
            // CreateRegArray receives this enum type together with the definitions; the enum
            // values then serve as array indexes throughout this class.
            Type carrierType = typeof(CarrierReg_Digitizer); // get the enum type of the register array we are making
            RegArrayCarrier = fa.CreateRegArray(regDefArray, carrierType, endpoint.RegDriver, mModuleName);
            
			// Create bit fields
			fa.CreateBitFields(pa.BFdefs_Digitizer, RegArrayCarrier, mModuleName);
			// After the array-wide BFdefs_Digitizer pass, some registers get extra definition sets
			// applied to the single register object.
			fa.CreateBitFields(pa.BFdefs_Utility2, RegArrayCarrier[(int)(CarrierReg_Digitizer.Utility)], mModuleName);   //2.52 new
			fa.CreateBitFields(pa.BFdefs_Dither, RegArrayCarrier[(int)(CarrierReg_Digitizer.Dither)], mModuleName);   //2.52 new
			// SlugFlashCmd takes its fields from the inherited commonRegDefs instead of
			// DigitizerRegDefs.
			fa.CreateBitFields(commonRegDefs.SlugDefs_SlugFlashCmd, RegArrayCarrier[(int)(CarrierReg_Digitizer.SlugFlashCmd)], mModuleName);   //2.52 new

			// This range overload applies the definitions to 3 consecutive indexes starting at
			// MuxEnable; for example, with MuxEnable at index n it covers n, n+1 and n+2. The next
			// call does the same for 8 indexes starting at FeldsparMarkDelayA.
			fa.CreateBitFields(pa.BFdefs_MuxStream, RegArrayCarrier, (int)CarrierReg_Digitizer.MuxEnable, 3, mModuleName); 
			fa.CreateBitFields(pa.BFdefs_FeldsparMarkDelay, RegArrayCarrier, (int)CarrierReg_Digitizer.FeldsparMarkDelayA, 8, mModuleName);
			// Meas0 and Meas1 registers share one definition set per register kind, applied to
			// each register separately.
			fa.CreateBitFields(pa.BFdefs_MeasCtrl, RegArrayCarrier[(int)(CarrierReg_Digitizer.Meas0Ctrl)], mModuleName);
			fa.CreateBitFields(pa.BFdefs_MeasCtrl, RegArrayCarrier[(int)(CarrierReg_Digitizer.Meas1Ctrl)], mModuleName);
			fa.CreateBitFields(pa.BFdefs_MeasMagStretch, RegArrayCarrier[(int)(CarrierReg_Digitizer.Meas0MagStretch)], mModuleName);
			fa.CreateBitFields(pa.BFdefs_MeasMagStretch, RegArrayCarrier[(int)(CarrierReg_Digitizer.Meas1MagStretch)], mModuleName);
			fa.CreateBitFields(pa.BFdefs_MeasBlocks, RegArrayCarrier[(int)(CarrierReg_Digitizer.Meas0Blocks)], mModuleName);
			fa.CreateBitFields(pa.BFdefs_MeasBlocks, RegArrayCarrier[(int)(CarrierReg_Digitizer.Meas1Blocks)], mModuleName);
			fa.CreateBitFields(pa.BFdefs_MeasHist, RegArrayCarrier[(int)(CarrierReg_Digitizer.Meas0Hist)], mModuleName);
			fa.CreateBitFields(pa.BFdefs_MeasHist, RegArrayCarrier[(int)(CarrierReg_Digitizer.Meas1Hist)], mModuleName);
			fa.CreateBitFields(pa.BFdefs_CapRdCtrl, RegArrayCarrier[(int)(CarrierReg_Digitizer.Cap0RdCtrl)], mModuleName);
			fa.CreateBitFields(pa.BFdefs_CapRdCtrl, RegArrayCarrier[(int)(CarrierReg_Digitizer.Cap1RdCtrl)], mModuleName);
			fa.CreateBitFields(pa.BFdefs_CapRdAddr, RegArrayCarrier[(int)(CarrierReg_Digitizer.Cap0RdAddr)], mModuleName);
			fa.CreateBitFields(pa.BFdefs_CapRdAddr, RegArrayCarrier[(int)(CarrierReg_Digitizer.Cap1RdAddr)], mModuleName);
			fa.CreateBitFields(pa.BFdefs_CapWrCtrl, RegArrayCarrier[(int)(CarrierReg_Digitizer.Cap0WrCtrl)], mModuleName);
			fa.CreateBitFields(pa.BFdefs_CapWrCtrl, RegArrayCarrier[(int)(CarrierReg_Digitizer.Cap1WrCtrl)], mModuleName);
			// Event fields come from a static definition set on DigitizerRegDefs, unlike the
			// instance sets read from pa.
			fa.CreateBitFields(DigitizerRegDefs.BFDefs_Event, RegArrayCarrier[(int)(CarrierReg_Digitizer.Event)], mModuleName);
			fa.CreateBitFields(pa.BFdefs_MeasPeriod, RegArrayCarrier[(int)(CarrierReg_Digitizer.Meas0Period)], mModuleName);
			fa.CreateBitFields(pa.BFdefs_MeasPeriod, RegArrayCarrier[(int)(CarrierReg_Digitizer.Meas1Period)], mModuleName);
			// Error and Error2 get the same field layout.
			fa.CreateBitFields(pa.BFdefs_Error, RegArrayCarrier[(int)CarrierReg_Digitizer.Error], mModuleName);
			fa.CreateBitFields(pa.BFdefs_Error, RegArrayCarrier[(int)CarrierReg_Digitizer.Error2], mModuleName);

			#region verify
			// Runs after every CreateBitFields call, so each register is checked with its complete
			// field set; the direct cast throws InvalidCastException for any entry that is not a
			// Reg32.
			foreach (IRegister reg in RegArrayCarrier)
			{
				((Reg32)reg).VerifyBitFields();
			}
			#endregion //verify

			#region Reg32T declarations
			// 'as Reg32' would give null for an entry that is not a Reg32, but the check loop
			// above has already cast every entry directly, so a wrong type fails there first.
			Control = new Reg32T<ControlBF_Digitizer>(RegArrayCarrier[(int)CarrierReg_Digitizer.Control] as Reg32);

            Control2 = new Reg32T<Control2BF>(RegArrayCarrier[(int)CarrierReg_Digitizer.Control2] as Reg32);
            MuxEnable = new Reg32T<MuxStreamBF>(RegArrayCarrier[(int)CarrierReg_Digitizer.MuxEnable] as Reg32);
			MuxPause = new Reg32T<MuxStreamBF>(RegArrayCarrier[(int)CarrierReg_Digitizer.MuxPause] as Reg32);
			MuxFlow = new Reg32T<MuxStreamBF>(RegArrayCarrier[(int)CarrierReg_Digitizer.MuxFlow] as Reg32);
            // CommandExt wraps the register at the CommandEx index.
            CommandExt = new Reg32T<CommandExtBF>(RegArrayCarrier[(int)CarrierReg_Digitizer.CommandEx] as Reg32);
            Resume = new Reg32T<EventBF_Digitizer>(RegArrayCarrier[(int)CarrierReg_Digitizer.Resume] as Reg32);
	        FeldsparMarkDelayA = new Reg32T<FeldsparMarkDelayBF>(RegArrayCarrier[(int)CarrierReg_Digitizer.FeldsparMarkDelayA] as Reg32);
			FeldsparMarkDelayB = new Reg32T<FeldsparMarkDelayBF>(RegArrayCarrier[(int)CarrierReg_Digitizer.FeldsparMarkDelayB] as Reg32);
			AdcCtrl = new Reg32T<AdcCtrlBF>(RegArrayCarrier[(int)CarrierReg_Digitizer.AdcCtrl] as Reg32);
			SchedCtrl = new Reg32T<SchedCtrlBF>(RegArrayCarrier[(int)CarrierReg_Digitizer.SchedCtrl] as Reg32);
            SchedModFrac = new Reg32T<SchedModFracBF>(RegArrayCarrier[(int)CarrierReg_Digitizer.SchedModFrac] as Reg32);
            AdcTrigLevel = new Reg32T<AdcTrigLevelBF>(RegArrayCarrier[(int)CarrierReg_Digitizer.AdcTrigLevel] as Reg32);
            Meas0Ctrl = new Reg32T<MeasCtrlBF>(RegArrayCarrier[(int)CarrierReg_Digitizer.Meas0Ctrl] as Reg32);
			Meas0MagStretch = new Reg32T<MeasMagStretchBF>(RegArrayCarrier[(int)CarrierReg_Digitizer.Meas0MagStretch] as Reg32);
			Meas0Blocks = new Reg32T<MeasBlocksBF>(RegArrayCarrier[(int)CarrierReg_Digitizer.Meas0Blocks] as Reg32);
			Meas0Hist = new Reg32T<MeasHistBF>(RegArrayCarrier[(int)CarrierReg_Digitizer.Meas0Hist] as Reg32);
			Meas0Period = new Reg32T<MeasPeriodBF>(RegArrayCarrier[(int)CarrierReg_Digitizer.Meas0Period] as Reg32);
			Meas1Ctrl = new Reg32T<MeasCtrlBF>(RegArrayCarrier[(int)CarrierReg_Digitizer.Meas1Ctrl] as Reg32);
			Meas1MagStretch = new Reg32T<MeasMagStretchBF>(RegArrayCarrier[(int)CarrierReg_Digitizer.Meas1MagStretch] as Reg32);
			Meas1Blocks = new Reg32T<MeasBlocksBF>(RegArrayCarrier[(int)CarrierReg_Digitizer.Meas1Blocks] as Reg32);
			Meas1Hist = new Reg32T<MeasHistBF>(RegArrayCarrier[(int)CarrierReg_Digitizer.Meas1Hist] as Reg32);
			Meas1Period = new Reg32T<MeasPeriodBF>(RegArrayCarrier[(int)CarrierReg_Digitizer.Meas1Period] as Reg32);
			ILPCControlMeas0 = new Reg32T<ILPCControlBF>(RegArrayCarrier[(int)CarrierReg_Digitizer.ILPCControlMeas0] as Reg32);
			ILPCControlMeas1 = new Reg32T<ILPCControlBF>(RegArrayCarrier[(int)CarrierReg_Digitizer.ILPCControlMeas1] as Reg32);
			Cap0RdCtrl = new Reg32T<CapRdCtrlBF>(RegArrayCarrier[(int)CarrierReg_Digitizer.Cap0RdCtrl] as Reg32);
			Cap0RdAddr = new Reg32T<CapRdAddrBF>(RegArrayCarrier[(int)CarrierReg_Digitizer.Cap0RdAddr] as Reg32);
			Cap0WrCtrl = new Reg32T<CapWrCtrlBF>(RegArrayCarrier[(int)CarrierReg_Digitizer.Cap0WrCtrl] as Reg32);
			Cap1RdCtrl = new Reg32T<CapRdCtrlBF>(RegArrayCarrier[(int)CarrierReg_Digitizer.Cap1RdCtrl] as Reg32);
			Cap1RdAddr = new Reg32T<CapRdAddrBF>(RegArrayCarrier[(int)CarrierReg_Digitizer.Cap1RdAddr] as Reg32);
			Cap1WrCtrl = new Reg32T<CapWrCtrlBF>(RegArrayCarrier[(int)CarrierReg_Digitizer.Cap1WrCtrl] as Reg32);
			FastCapCtrl = new Reg32T<FastCapCtrlBF>(RegArrayCarrier[(int)CarrierReg_Digitizer.FastCapCtrl] as Reg32);
			DramConfig0 = new Reg32T<DramConfig0BF>(RegArrayCarrier[(int)CarrierReg_Digitizer.DramConfig0] as Reg32);
			DramConfig1 = new Reg32T<DramConfig1BF>(RegArrayCarrier[(int)CarrierReg_Digitizer.DramConfig1] as Reg32);
			DramConfig2 = new Reg32T<DramConfig2BF>(RegArrayCarrier[(int)CarrierReg_Digitizer.DramConfig2] as Reg32);
			DramConfig3 = new Reg32T<DramConfig3BF>(RegArrayCarrier[(int)CarrierReg_Digitizer.DramConfig3] as Reg32);
			DramConfig4 = new Reg32T<DramConfig4BF>(RegArrayCarrier[(int)CarrierReg_Digitizer.DramConfig4] as Reg32);
			TagPush = new Reg32T<TagPushBF>(RegArrayCarrier[(int)CarrierReg_Digitizer.TagPush] as Reg32);
			AdcTrigStretch = new Reg32T<AdcTrigStretchBF>(RegArrayCarrier[(int)CarrierReg_Digitizer.AdcTrigStretch] as Reg32);
			AdcTrigAlign = new Reg32T<AdcTrigAlignBF>(RegArrayCarrier[(int)CarrierReg_Digitizer.AdcTrigAlign] as Reg32);
			SyncConfig = new Reg32T<SyncConfigBF>(RegArrayCarrier[(int)CarrierReg_Digitizer.SyncConfig] as Reg32);
			FreqDomainCtrl = new Reg32T<FreqDomainCtrlBF>(RegArrayCarrier[(int)CarrierReg_Digitizer.FreqDomainCtrl] as Reg32);
			// Utility and Dither go through GetReg_Carrier, which does the same 'as Reg32' lookup
			// as the surrounding lines.
			Utility = new Reg32T<UtilityBF>(GetReg_Carrier(CarrierReg_Digitizer.Utility));
			Dither = new Reg32T<DitherBF>(GetReg_Carrier(CarrierReg_Digitizer.Dither));
			ClockGen = new Reg32T<ClockGenBF>(RegArrayCarrier[(int)CarrierReg_Digitizer.ClockGen] as Reg32);
			MagTrigDelay = new Reg32T<MagTrigDelayBF>(RegArrayCarrier[(int)CarrierReg_Digitizer.MagTrigDelay] as Reg32);
			DmaComplete = new Reg32T<DmaCompleteBF>(RegArrayCarrier[(int)CarrierReg_Digitizer.DmaComplete] as Reg32);
			#endregion //Reg32T

			// ===================================================
			// Create Buffer objects for data transfers across PCIe

			// Define Buffer Enums
			Type LowerUpperThreshType = typeof(DigitizerBuf);
			// Sized by the DigitizerBuf member count, which is two.
			mBuffers = new Buffer32[Enum.GetNames(typeof(DigitizerBuf)).Length];
			// The two start addresses are 0x7800 − 0x7000 = 0x800 = 2048 apart, which equals the
			// entry count of the first buffer.
			mBuffers[(int)DigitizerBuf.LowerThreshold] = CreateBuffer(LowerUpperThreshType, (int)DigitizerBuf.LowerThreshold, 0x7000, 2048); // Creates buffer at 0x7000 [2048 entries]
			mBuffers[(int)DigitizerBuf.UpperThreshold] = CreateBuffer(LowerUpperThreshType, (int)DigitizerBuf.UpperThreshold, 0x7800, 2048);  // Creates buffer at 0x7800 [2048 entries]
			// The fixed length 2 matches the two ILPCMemory members but is not derived from the
			// enum, so a third member without a longer array would make GetBuffer_ILPC throw for
			// it.
			mBuffers_ILPC = new Buffer32[2];
			Type ILPCMemoryType = typeof(ILPCMemory);
			// The two start addresses are 0x5000 − 0x4000 = 0x1000 = 4096 apart, which equals each
			// buffer's entry count.
			mBuffers_ILPC[(int)ILPCMemory.Meas0] = CreateBuffer(ILPCMemoryType, (int)ILPCMemory.Meas0, 0x4000, 4096); 
			mBuffers_ILPC[(int)ILPCMemory.Meas1] = CreateBuffer(ILPCMemoryType, (int)ILPCMemory.Meas1, 0x5000, 4096); 
		}

		/// <summary>
		/// Builds the typed views over common registers, which the constructor does not touch.
		/// Thanks to the IsFinishedConstruction guard, repeat calls do nothing; the flag is set
		/// only after every view is built, so if a lookup throws, a later call starts over.
		/// </summary>
		public override void FinishConstruction()
		{
			if (!IsFinishedConstruction)
			{
				#region Reg32T
				mRegEvent = new Reg32T<EventBF_Digitizer>(GetRegCommon(eCommonReg.Event));
				mRegInterruptMask = new Reg32T<EventBF_Digitizer>(GetRegCommon(eCommonReg.InterruptMask));
				mRegStatus = new Reg32T<StatusBF_Digitizer>(GetRegCommon(eCommonReg.Status));
				mRegCommand = new Reg32T<CommandBF_Digitizer>(GetRegCommon(eCommonReg.Command));
                // Command2 is looked up with GetRegForCarrier, using the ExtCommand enum value
                // cast to int, instead of with GetRegCommon like the registers around it.
                mRegCommand2 = new Reg32T<Command2BF>(GetRegForCarrier((int)(eCommonReg.ExtCommand)));
                mRegTrig1 = new Reg32T<TrigBF>(GetRegCommon(eCommonReg.TrigSource0));
				mRegTrig2 = new Reg32T<TrigBF>(GetRegCommon(eCommonReg.TrigSource1));
				mRegTrig3 = new Reg32T<TrigBF>(GetRegCommon(eCommonReg.TrigSource2));
				mRegTrig4 = new Reg32T<TrigBF>(GetRegCommon(eCommonReg.TrigSource3));
				mRegTrig5 = new Reg32T<TrigBF>(GetRegCommon(eCommonReg.TrigSource4));
				mRegTrig6 = new Reg32T<TrigBF>(GetRegCommon(eCommonReg.TrigSource5));
				mRegTrig7 = new Reg32T<TrigBF>(GetRegCommon(eCommonReg.TrigSource6));
				#endregion
				IsFinishedConstruction = true;
			}
		}
		#endregion //methods
		
	}//DigitizerReg
} //end namespace
