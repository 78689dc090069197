using System.Linq;
using System.IO;

using Agilent.ModularInstruments.Core.Register;
using Agilent.ModularInstruments.Core.Module;
using Agilent.ModularInstruments.M9214.MoonstoneAPI;
using Agilent.ModularInstruments.Core.Tools;
using Agilent.MimeVia.ModuleDriver.TRxModule.Common;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Boards.BBG
{
    /// <summary>
    /// Register client for the BBG board. Carrier registers and their typed wrappers are built in
    /// the constructor. Wrappers over common registers wait for FinishConstruction, and only
    /// carrier registers are applied.
    /// </summary>
    internal class BBG_Reg : CommonRegClient
    {
        #region Private register members
        /// <summary>
        /// Assigned in the constructor, unlike the private fields below it.
        /// </summary>
        private Reg32T<CommonModeOutSetupBF> mRegCommonModeOutSetup;
        /// <summary>
        /// These stay null until FinishConstruction runs, so Event, InterruptMask, Status, Command
        /// and Trig1 to Trig7 return null before then.
        /// </summary>
        private Reg32T<EventBF_BBG> mRegEvent;
        private Reg32T<EventBF_BBG> mRegInterruptMask;
        private Reg32T<StatusBF_BBG> mRegStatus;
        private Reg32T<CommandBF_BBG> mRegCommand;
        private Reg32T<TrigBF> mRegTrig1;
        private Reg32T<TrigBF> mRegTrig2;
        private Reg32T<TrigBF> mRegTrig3;
        private Reg32T<TrigBF> mRegTrig4;
        private Reg32T<TrigBF> mRegTrig5;
        private Reg32T<TrigBF> mRegTrig6;
        private Reg32T<TrigBF> mRegTrig7;
        #endregion
        #region Public register members
        /// <summary>
        /// Each readonly wrapper is assigned exactly once in the constructor, over the carrier
        /// register named by the matching BBG_RegDefs entry.
        /// </summary>
        internal readonly Reg32T<ControlBF_BBG> Control;
        internal readonly Reg32T<ControlStreamRegBF_BBG> ControlStreamReg;
        internal readonly Reg32T<ErrorBF_BBG> Error;
        /// <summary>
        /// Error and ErrorMask share the ErrorBF_BBG layout, so a bit-field name selects the same
        /// bit position in both registers.
        /// </summary>
        internal readonly Reg32T<ErrorBF_BBG> ErrorMask;
        internal readonly Reg32T<FeldsparMarkDelayBF> FeldsparMarkDelayA;
        internal readonly Reg32T<FeldsparMarkDelayBF> FeldsparMarkDelayB;
        internal readonly Reg32T<MarkerMaskBF> FeldsparMarkerMask;
        internal readonly Reg32T<SignalSelect0BF> SignalSelect0;
        internal readonly Reg32T<SignalSelect1BF> SignalSelect1;
        /// <summary>
        /// MuxEnable, MuxPause and MuxFlow share the MuxStreamBF layout.
        /// </summary>
        internal readonly Reg32T<MuxStreamBF> MuxEnable;
        internal readonly Reg32T<MuxStreamBF> MuxPause;
        internal readonly Reg32T<MuxStreamBF> MuxFlow;
        internal readonly Reg32T<SyncControlBF> SyncControl;
        internal readonly Reg32T<SyncConfigBF> SyncConfig;
        internal readonly Reg32T<DacConstantBF> DacConstant;
        internal readonly Reg32T<DramConfig0BF> DramConfig0;
        internal readonly Reg32T<DramConfig1BF> DramConfig1;
        internal readonly Reg32T<DramConfig2BF> DramConfig2;
        internal readonly Reg32T<DramConfig3BF> DramConfig3;
        internal readonly Reg32T<DramConfig4BF> DramConfig4;
        internal readonly Reg32T<TriggerDelayBF> Trigger1Delay;
        internal readonly Reg32T<TriggerDelayBF> Trigger2Delay;
        internal readonly Reg32T<TriggerDelayBF> Trigger3Delay;
        internal readonly Reg32T<TriggerDelayBF> Trigger4Delay;
        /// <summary>
        /// Resume uses the same EventBF_BBG layout as Event and InterruptMask.
        /// </summary>
        internal readonly Reg32T<EventBF_BBG> Resume;
        internal readonly Reg32T<DacCntrlBF> DacCntrl;
        internal readonly Reg32T<DacIQCntrlBF> DacICntrl;
        internal readonly Reg32T<DacIQCntrlBF> DacQCntrl;
        internal readonly Reg32T<DacAuxCntrlBF> DacAux1Cntrl;
        internal readonly Reg32T<DacAuxCntrlBF> DacAux2Cntrl;
        internal readonly Reg32T<FeldsparPLLBF> FeldsparPllCore;
        internal readonly Reg32T<FeldsparPLLBF> FeldsparPllLvds;
        internal readonly Reg32T<FeldsparPLLBF> FeldsparPllDefaults;
        internal readonly Reg32T<DmaControl4BF> Dma3Control4;
        internal readonly Reg32T<LedBlinkBF> LedBlink;

        #region Conveniece Accessors
        /// <summary>
        /// These return the fields set by FinishConstruction and are null before it runs.
        /// </summary>
        internal Reg32T<TrigBF> Trig1 { get { return mRegTrig1; } }
        internal Reg32T<TrigBF> Trig2 { get { return mRegTrig2; } }
        internal Reg32T<TrigBF> Trig3 { get { return mRegTrig3; } }
        internal Reg32T<TrigBF> Trig4 { get { return mRegTrig4; } }
        internal Reg32T<TrigBF> Trig5 { get { return mRegTrig5; } }
        internal Reg32T<TrigBF> Trig6 { get { return mRegTrig6; } }
        internal Reg32T<TrigBF> Trig7 { get { return mRegTrig7; } }

        /// <summary>Event Handling Registers.  Read clears.  Write clears bit values which are set.</summary>
        public Reg32T<EventBF_BBG> Event { get { return mRegEvent; } }
        /// <summary>Masks interrupt generation when bit is SET</summary>
        public Reg32T<EventBF_BBG> InterruptMask { get { return mRegInterruptMask; } }
        /// <summary>High when event is triggered</summary>
        public Reg32T<StatusBF_BBG> Status { get { return mRegStatus; } }
        /// <summary>Individual command bit clears completed on trigger (typically first negative trigger logic transition).</summary>
        public Reg32T<CommandBF_BBG> Command { get { return mRegCommand; } }
        /// <summary>Level that indicates Analog MIN/MAX.</summary>
        public Reg32 LevelStretch { get { return (Reg32)RegArrayCarrier[9]; } }
        /// <summary>Lower 8 bits of applications keys used to enable or disable certain features within the module process.</summary>
        public Reg32 AppKeyLower { get { return (Reg32)RegArrayCarrier[43]; } }
        /// <summary>Upper 8 bits of applications keys used to enable or disable certain features within the module process.</summary>
        public Reg32 AppKeyUpper { get { return (Reg32)RegArrayCarrier[44]; } }
        /// <summary>Lower 8 bits of hardware keys used to enable or disable certain features within the hardware.</summary>
        public Reg32 HwKeyLower { get { return (Reg32)RegArrayCarrier[45]; } }
        /// <summary>Upper 8 bits of hardware keys used to enable or disable certain features within the hardware.</summary>
        public Reg32 HwKeyUpper { get { return (Reg32)RegArrayCarrier[46]; } }
        /// <summary>This value is written for clock generation.  First, write the value 32'h0004_0000 then write the desired value.</summary>
        public Reg32 ClockGen { get { return (Reg32)RegArrayCarrier[73]; } }
        /// <summary>How long to let all licensed sequences run before an abort (if mode=Normal in the trigger block)
        /// 10 nsec tics</summary>
        public Reg32 SequenceAbortInterval { get { return (Reg32)RegArrayCarrier[38]; } }
        /// <summary>Register that sets the common mode out for channels during &quot;disabled&quot; mode.</summary>
        internal Reg32T<CommonModeOutSetupBF> CommonModeOutSetup { get { return mRegCommonModeOutSetup; } }
        /// <summary>Common mode voltage output of the I Stream DAC, after QAMDacChannelSetup values. Corresponds to
        /// QAM ICMOutA/B. Same data as ICMOutA|B coming from constant streamer.</summary>
        public Reg32 ICommonModeOut { get { return (Reg32)RegArrayCarrier[25]; } }
        /// <summary>Common mode voltage output of the Q Stream DAC, after QAMDacChannelSetup values. Corresponds to
        /// QAM QCMOutA/B. Same data as QCMOutA|B coming from constant streamer.</summary>
        public Reg32 QCommonModeOut { get { return (Reg32)RegArrayCarrier[26]; } }
        #region Older Digital/QAM registers
        /// <summary>Offset applied by DAC controller to DAC control signals from Rise offset in worldCount that
        /// specifiesstreaming start.  Corresponds to QAM IInstOff.</summary>
        public Reg32 IOffsetPos { get { return (Reg32)RegArrayCarrier[16]; } }
        /// <summary>Offset applied by DAC controller to DAC control signals from Rise offset in worldCount that
        /// specifiesstreaming start.  Corresponds to QAM QInstOff.</summary>
        public Reg32 QOffsetPos { get { return (Reg32)RegArrayCarrier[20]; } }
        /// <summary>Common mode voltage set in DAC controller. Corresponds to QAM ICMOutA.</summary>
        public Reg32 ICommonModeA { get { return (Reg32)RegArrayCarrier[18]; } }
        /// <summary>Common mode voltage set in DAC controller. Corresponds to QAM ICMOutB.</summary>
        public Reg32 ICommonModeB { get { return (Reg32)RegArrayCarrier[19]; } }
        /// <summary>Offset applied by DAC controller to DAC control signals from Rise offset in worldCount that
        /// specifiesstreaming stop. Corresponds to QAM IInstOff.</summary>
        public Reg32 IOffsetNeg { get { return (Reg32)RegArrayCarrier[17]; } }
        /// <summary>Offset applied by DAC controller to DAC control signals from Rise offset in worldCount that
        /// specifiesstreaming stop. Corresponds to QAM QInstOff.</summary>
        public Reg32 QOffsetNeg { get { return (Reg32)RegArrayCarrier[21]; } }
        /// <summary>Common mode voltage set in DAC controller. Corresponds to QAM QCMOutA.</summary>
        public Reg32 QCommonModeA { get { return (Reg32)RegArrayCarrier[22]; } }
        /// <summary>Common mode voltage set in DAC controller. Corresponds to QAM QCMOutB.</summary>
        public Reg32 QCommonModeB { get { return (Reg32)RegArrayCarrier[23]; } }
        /// <summary>Symbol constellation mapping configuration.</summary>
        public Reg32 SymbolMapControl { get { return (Reg32)RegArrayCarrier[34]; } }
        /// <summary>Upsampling and downsampling configuration.</summary>
        public Reg32 DownUpSampling { get { return (Reg32)RegArrayCarrier[35]; } }
        /// <summary>Uniform random number generator seed for DAC noise streamer. Corresponds to QAM UniformSeed.</summary>
        public Reg32 NoiseSeedUniform { get { return (Reg32)RegArrayCarrier[32]; } }
        /// <summary>Normal random number generator seed for DAC noise streamer. Corresponds to QAM NormalSeed.</summary>
        public Reg32 NoiseSeedNormal { get { return (Reg32)RegArrayCarrier[33]; } }
        /// <summary>Number of sef words between periodic marks. Corresponds to QAM PeriodicMarkCount.</summary>
        public Reg32 PeriodicMarkCount { get { return (Reg32)RegArrayCarrier[36]; } }
        /// <summary>Offset from highest start address of play back memory for periodic marks. Corresponds to QAM PeriodicMarkOffset.</summary>
        public Reg32 PeriodicMarkOffset { get { return (Reg32)RegArrayCarrier[37]; } }
        #endregion
        #region Waveform request and DMA registers
        /// <summary>Read address of sample being sent to DAC buffers. Corresponds to StreamPntr.</summary>
        public Reg32 DramReadAddress { get { return (Reg32)RegArrayCarrier[48]; } }
        /// <summary>Write address of sample being loaded into playback buffer. Corresponds to StreamWritePntr.</summary>
        public Reg32 DramWriteAddress { get { return (Reg32)RegArrayCarrier[47]; } }
        /// <summary>Number of segments in BBG memory. Corresponds to SeqLength.</summary>
        public Reg32 DramReadLength { get { return (Reg32)RegArrayCarrier[49]; } }
        #endregion
        /// <summary>
        /// Indexes here are positions in RegArrayCarrier as built from RegDefs_BBG. Reordering
        /// those definitions moves the register that every index-based accessor reaches.
        /// </summary>
        internal Reg32 TemperatureReg { get { return (Reg32)RegArrayCarrier[72]; } }
        #region Sequencer registers
        /// <summary>Current timer comparisons.  Sequencer will timeout, advance, and lookup next control.</summary>
        internal Reg32 CS_Timer { get { return RegArrayCarrier[5] as Reg32; } }
        /// <summary>
        /// A second name for the same register object as CS_Timer.
        /// </summary>
        internal Reg32 Timer { get { return CS_Timer; } }
        /// <summary>
        /// Accessors using "as" return null when the element is not a Reg32, whereas the "(Reg32)"
        /// casts above throw InvalidCastException.
        /// </summary>
        internal Reg32 ControlStreamForward { get { return RegArrayCarrier[59] as Reg32; } }
        #endregion
        #region Sequencer Misc. Status
        internal Reg32 ControlStreamStatus0 { get { return RegArrayCarrier[55] as Reg32; } }
        internal Reg32 ControlStreamStatus1 { get { return RegArrayCarrier[56] as Reg32; } }
        internal Reg32 ControlStreamStatus2 { get { return RegArrayCarrier[57] as Reg32; } }
        internal Reg32 ControlStreamStatus3 { get { return RegArrayCarrier[58] as Reg32; } }
        #endregion

        internal Reg32 SystemMonitorControl { get { return RegArrayCarrier[77] as Reg32; } }
        #endregion

        #endregion

        #region Constructor
        /// <summary>
        /// Passes 0 and null to the base. The steps run in a fixed order: create the carrier array,
        /// attach bit fields, verify them, then build the typed wrappers.
        /// </summary>
        internal BBG_Reg(string moduleName, AbstractCoreModule endpoint, CommonRegServer parentReg, FeldsparReg feldsparRegisters)
            : base(moduleName, endpoint, parentReg, 0, null)
        {
            // Each register is built through Reg32.ConstructReg, and the accessors above cast
            // array elements to Reg32.
            RegFactory factory = new RegFactory(endpoint, Reg32.ConstructReg);
            var regDefs = new BBG_RegDefs();

            #region All carrier registers and bit fields
            #region Register Creation
            // Assigned before anything else, because every later call passes this array or looks
            // up registers in it.
            RegArrayCarrier = factory.CreateRegArray(regDefs.RegDefs_BBG, typeof(CarrierReg_BBG), endpoint.RegDriver, mModuleName);
            #endregion

            #region Shared Bitfield Constants
            // Attaches the general bit-field set across the whole array. The calls after it add
            // definitions for single registers or for a first-to-last pair of CarrierReg_BBG
            // entries.
            factory.CreateBitFields(regDefs.BFDefs_BBG, RegArrayCarrier, mModuleName, string.Empty);
            factory.CreateBitFields(BBG_RegDefs.BFDefs_Cntrl,            GetRegForCarrier(BBG_RegDefs.Cntrl),            mModuleName, string.Empty);
            factory.CreateBitFields(BBG_RegDefs.BFDefs_ControlStream, GetRegForCarrier(BBG_RegDefs.ControlStreamReg), mModuleName, string.Empty);
            factory.CreateBitFields(regDefs.BFdefs_MuxStream, RegArrayCarrier, CarrierReg_BBG.MuxEnable, CarrierReg_BBG.MuxFlow, mModuleName, string.Empty);
            factory.CreateBitFields(regDefs.BFDefs_Error, RegArrayCarrier, CarrierReg_BBG.Error, CarrierReg_BBG.ErrorMask, mModuleName, string.Empty);
            factory.CreateBitFields(regDefs.BFdefs_FeldsparMarkDelay, RegArrayCarrier,CarrierReg_BBG.FeldsparMarkDelayA, CarrierReg_BBG.FeldsparMarkDelayB, mModuleName, string.Empty);
            factory.CreateBitFields(regDefs.BFdefs_FeldsparPll, RegArrayCarrier,CarrierReg_BBG.FeldsparPLLcore, CarrierReg_BBG.FeldsparPLLdefaults, mModuleName, string.Empty);
            factory.CreateBitFields(BBG_RegDefs.BFDefs_Event,                                       GetRegForCarrier(BBG_RegDefs.Event),           mModuleName, string.Empty);

            factory.CreateBitFields(regDefs.BFdefs_DacIQCntrl, GetRegForCarrier(BBG_RegDefs.DacICntrl), mModuleName, string.Empty);
            factory.CreateBitFields(regDefs.BFdefs_DacIQCntrl, GetRegForCarrier(BBG_RegDefs.DacQCntrl), mModuleName, string.Empty);
            factory.CreateBitFields(regDefs.BFdefs_DacAuxCntrl, GetRegForCarrier(BBG_RegDefs.DacAux1Cntrl), mModuleName, string.Empty);
            factory.CreateBitFields(regDefs.BFdefs_DacAuxCntrl, GetRegForCarrier(BBG_RegDefs.DacAux2Cntrl), mModuleName, string.Empty);

            factory.CreateBitFields(regDefs.BFdefs_DmaControl4, GetRegForCarrier(BBG_RegDefs.Dma3Control4), mModuleName, string.Empty);

            // Flash command bit fields come from the shared commonRegDefs rather than from
            // BBG_RegDefs.
            factory.CreateBitFields(commonRegDefs.SlugDefs_SlugFlashCmd, GetRegForCarrier(BBG_RegDefs.SlugFlashCmd), mModuleName, string.Empty);

            // Runs after every CreateBitFields call, so bit fields attached after this line are
            // not covered by the check.
            VerifyBitFields(RegArrayCarrier);
            #endregion

            #region Construct Registers
            // Built after the bit fields, so each wrapper sits on a register that already carries
            // its definitions.
            Control = new Reg32T<ControlBF_BBG>(GetRegForCarrier(BBG_RegDefs.Cntrl));
            ControlStreamReg = new Reg32T<ControlStreamRegBF_BBG>(GetRegForCarrier(BBG_RegDefs.ControlStreamReg));
            Error = new Reg32T<ErrorBF_BBG>(GetRegForCarrier(BBG_RegDefs.Error));
            ErrorMask = new Reg32T<ErrorBF_BBG>(GetRegForCarrier(BBG_RegDefs.ErrorMask));
            MuxEnable = new Reg32T<MuxStreamBF>(GetRegForCarrier(BBG_RegDefs.MuxEnable));
            MuxPause = new Reg32T<MuxStreamBF>(GetRegForCarrier(BBG_RegDefs.MuxPause));
            MuxFlow = new Reg32T<MuxStreamBF>(GetRegForCarrier(BBG_RegDefs.MuxFlow));
            DramConfig0 = new Reg32T<DramConfig0BF>(GetRegForCarrier(BBG_RegDefs.DramConfig0));
            DramConfig1 = new Reg32T<DramConfig1BF>(GetRegForCarrier(BBG_RegDefs.DramConfig1));
            DramConfig2 = new Reg32T<DramConfig2BF>(GetRegForCarrier(BBG_RegDefs.DramConfig2));
            DramConfig3 = new Reg32T<DramConfig3BF>(GetRegForCarrier(BBG_RegDefs.DramConfig3));
            DramConfig4 = new Reg32T<DramConfig4BF>(GetRegForCarrier(BBG_RegDefs.DramConfig4));
            SignalSelect0 = new Reg32T<SignalSelect0BF>(GetRegForCarrier(BBG_RegDefs.SignalSelect0));
            SignalSelect1 = new Reg32T<SignalSelect1BF>(GetRegForCarrier(BBG_RegDefs.SignalSelect1));
            SyncControl = new Reg32T<SyncControlBF>(GetRegForCarrier(BBG_RegDefs.SyncControl));
            SyncConfig = new Reg32T<SyncConfigBF>(GetRegForCarrier(BBG_RegDefs.SyncConfig));
            DacConstant = new Reg32T<DacConstantBF>(GetRegForCarrier(BBG_RegDefs.DacConstant));
            FeldsparMarkDelayA = new Reg32T<FeldsparMarkDelayBF>(GetRegForCarrier(BBG_RegDefs.FeldsparMarkDelayA));
            FeldsparMarkDelayB = new Reg32T<FeldsparMarkDelayBF>(GetRegForCarrier(BBG_RegDefs.FeldsparMarkDelayB));
            FeldsparMarkerMask = new Reg32T<MarkerMaskBF>(GetRegForCarrier(BBG_RegDefs.FeldsparMarkerMask));
            // Backs the internal CommonModeOutSetup accessor. Unlike the other private fields, it
            // is ready once the constructor returns.
            mRegCommonModeOutSetup = new Reg32T<CommonModeOutSetupBF>(GetRegForCarrier(BBG_RegDefs.CommonModeOutSetup));
            Resume = new Reg32T<EventBF_BBG>(GetRegForCarrier(BBG_RegDefs.Resume));
            DacCntrl = new Reg32T<DacCntrlBF>(GetRegForCarrier(BBG_RegDefs.DacCntrl));
            DacICntrl = new Reg32T<DacIQCntrlBF>(GetRegForCarrier(BBG_RegDefs.DacICntrl));
            DacQCntrl = new Reg32T<DacIQCntrlBF>(GetRegForCarrier(BBG_RegDefs.DacQCntrl));
            DacAux1Cntrl = new Reg32T<DacAuxCntrlBF>(GetRegForCarrier(BBG_RegDefs.DacAux1Cntrl));
            DacAux2Cntrl = new Reg32T<DacAuxCntrlBF>(GetRegForCarrier(BBG_RegDefs.DacAux2Cntrl));
            FeldsparPllCore = new Reg32T<FeldsparPLLBF>(GetRegForCarrier(BBG_RegDefs.FeldsparPllCore));
            FeldsparPllLvds = new Reg32T<FeldsparPLLBF>(GetRegForCarrier(BBG_RegDefs.FeldsparPllLvds));
            FeldsparPllDefaults = new Reg32T<FeldsparPLLBF>(GetRegForCarrier(BBG_RegDefs.FeldsparPllDefaults));
            Trigger1Delay = new Reg32T<TriggerDelayBF>(GetRegForCarrier(BBG_RegDefs.Trigger1Delay));
            Trigger2Delay = new Reg32T<TriggerDelayBF>(GetRegForCarrier(BBG_RegDefs.Trigger2Delay));
            Trigger3Delay = new Reg32T<TriggerDelayBF>(GetRegForCarrier(BBG_RegDefs.Trigger3Delay));
            Trigger4Delay = new Reg32T<TriggerDelayBF>(GetRegForCarrier(BBG_RegDefs.Trigger4Delay));
            LedBlink = new Reg32T<LedBlinkBF>(GetRegForCarrier(BBG_RegDefs.LedBlink));
            Dma3Control4 = new Reg32T<DmaControl4BF>(GetRegForCarrier(BBG_RegDefs.Dma3Control4));

            #endregion


            #endregion

        }

        /// <summary>Delayed construction initializer for the register members that are built on the common registers.</summary>
        public override void FinishConstruction()
        {
            // The guard makes repeated calls do nothing. The flag is set only after all eleven
            // assignments, so if GetRegCommon throws midway, the next call rebuilds every wrapper.
            if (IsFinishedConstruction == false)
            {
                // Wraps common registers obtained from base.GetRegCommon; the carrier array is not
                // used here.
                mRegEvent = new Reg32T<EventBF_BBG>(base.GetRegCommon(eCommonReg.EventReg));
                mRegInterruptMask = new Reg32T<EventBF_BBG>(base.GetRegCommon(eCommonReg.IntMask));
                mRegStatus = new Reg32T<StatusBF_BBG>(base.GetRegCommon(eCommonReg.Status));
                mRegCommand = new Reg32T<CommandBF_BBG>(base.GetRegCommon(eCommonReg.ModCmd));
                mRegTrig1 = new Reg32T<TrigBF>(base.GetRegCommon(eCommonReg.Trig1));
                mRegTrig2 = new Reg32T<TrigBF>(base.GetRegCommon(eCommonReg.Trig2));
                mRegTrig3 = new Reg32T<TrigBF>(base.GetRegCommon(eCommonReg.Trig3));
                mRegTrig4 = new Reg32T<TrigBF>(base.GetRegCommon(eCommonReg.Trig4));
                mRegTrig5 = new Reg32T<TrigBF>(base.GetRegCommon(eCommonReg.Trig5));
                mRegTrig6 = new Reg32T<TrigBF>(base.GetRegCommon(eCommonReg.Trig6));
                mRegTrig7 = new Reg32T<TrigBF>(base.GetRegCommon(eCommonReg.Trig7));
                IsFinishedConstruction = true;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Empty, so it writes nothing. All BBG registers are applied through ApplyCarrierRegs.
        /// </summary>
        public override void ApplyPlugInRegs(IRegDriver driver, bool bForceApply)
        {
            //Nothing to do in the plugin registers.  ApplyCarrierRegs()
        }

        public override void ApplyCarrierRegs(IRegDriver driver, bool bForceApply)
        {
            // Writes the CarrierReg_BBG span from Control to HwKeyUpper and passes bForceApply
            // straight through.
            mModule.RegApply(driver, RegArrayCarrier, CarrierReg_BBG.Control, CarrierReg_BBG.HwKeyUpper, bForceApply);
        }
        #endregion
    }
}
