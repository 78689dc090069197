/*
 * Builds the register set for the source's BBG board. The constructor creates the common registers
 * from the BBG definitions and wraps them as typed bitfield registers, and FinishConstruction
 * wraps the carrier-specific ones. Control, Error, ErrorMask and SlugFlashCmd stay null until
 * FinishConstruction has run, so callers must let construction finish before touching them.
 */
using System;
using Agilent.ModularInstruments.Core.Register;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Modulator;
using Agilent.ModularInstruments.Core.Module;
using Agilent.ModularInstruments.Core.Utility;
using Agilent.MimeVia.ModuleDriver.Core;
using Agilent.MimeVia.ModuleDriver.TRxModule.Common;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.BBG;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Source
{
    public class SourceReg : CommonRegServer
    {
        /// <summary>
        /// Returns the underlying integer value of the bitfield enum.
        /// </summary>
        internal static int ToIntEventBF(EventBF_BBG bf)
        {
            return (int)bf;
        }

        /// <summary>
        /// Casts the array element, so an index that holds a register of another type throws
        /// InvalidCastException; the carrier and 64-bit variants behave the same way.
        /// </summary>
        internal Reg32 GetRegForPlugIn(int reg)
        {
            return (Reg32)RegArrayPlugIn[reg];
        }

        internal Reg32 GetRegForCarrier(int reg)
        {
            return (Reg32)RegArrayCarrier[reg];
        }

        internal Reg64 GetRegForPlugIn64(int reg)
        {
            return (Reg64)RegArrayPlugIn64[reg];
        }

        public override void ApplyPlugInRegs(IRegDriver driver, bool bForceApply)
        {
            
        }
        public override void ApplyCarrierRegs(IRegDriver driver, Boolean bForceApply)
        {
           
        }

        internal Reg32T<SlugFlashCmdBF> SlugFlashCmd { get; private set; }
        internal Reg32T<ErrorBF_BBG> Error { get; private set; }
        internal Reg32T<ErrorBF_BBG> ErrorMask{get; private set;}
        internal Reg32T<EventBF_BBG> Event{get; private set;}
        internal Reg32T<EventBF_BBG> InterruptMask{get; private set;}
        internal Reg32T<ControlBF_BBG> Control{get; private set;}
        internal Reg32T<StatusBF_BBG> Status { get; private set; }
        internal Reg32T<TrigBF> Trig1 { get; private set; }
        internal Reg32T<TrigBF> Trig2 { get; private set; }
        internal Reg32T<TrigBF> Trig3 { get; private set; }
        internal Reg32T<TrigBF> Trig4 { get; private set; }
        internal Reg32T<TrigBF> Trig5 { get; private set; }
        internal Reg32T<TrigBF> Trig6 { get; private set; }
        /// <summary>
        /// Looked up again from carrier index 70 on every access, where the typed wrappers are
        /// built once.
        /// </summary>
        internal Reg32 SlugFlashLock { get { return GetRegForCarrier(70); } }



        /// <summary>
        /// Creates a RegFactory for the module with Reg32.ConstructReg, then builds the common
        /// registers from the BBG event, status, command and trigger bitfield definitions. Event,
        /// Interrupt, ModuleStatus and Trig1 to Trig6 are wrapped with their bitfield types.
        /// </summary>
        internal SourceReg(string moduleName, ICoreModule module)
            : base(moduleName, module, 3)
        {
            new RegFactory(module, Reg32.ConstructReg);
            commonRegDefs = CreateCommonRegisters(null, null, typeof(EventBF_BBG), BBG_RegDefs.BFDefs_Event,
                typeof(StatusBF_BBG), BBG_RegDefs.BFDefs_Status, typeof(CommandBF_BBG), BBG_RegDefs.BFDefs_Command,
                typeof(TrigBF), BBG_RegDefs.BFdefs_Trigger, typeof(TrigBF),
                BBG_RegDefs.BFdefs_TriggerPxi, null, null, BBG_RegDefs.CommonRegAddr_BBG);

            this.Event = new Reg32T<EventBF_BBG>(GetRegCommon(eCommonReg.Event));
            this.InterruptMask = new Reg32T<EventBF_BBG>(GetRegCommon(eCommonReg.Interrupt));
            this.Status = new Reg32T<StatusBF_BBG>(GetRegCommon(eCommonReg.ModuleStatus));
            this.Trig1 = new Reg32T<TrigBF>(GetRegCommon(eCommonReg.Trig1));
            this.Trig2 = new Reg32T<TrigBF>(GetRegCommon(eCommonReg.Trig2));
            this.Trig3 = new Reg32T<TrigBF>(GetRegCommon(eCommonReg.Trig3));
            this.Trig4 = new Reg32T<TrigBF>(GetRegCommon(eCommonReg.Trig4));
            this.Trig5 = new Reg32T<TrigBF>(GetRegCommon(eCommonReg.Trig5));
            this.Trig6 = new Reg32T<TrigBF>(GetRegCommon(eCommonReg.Trig6));
        }

        public override void FinishConstruction()
        {
            // Carrier indices 0, 69, 68 and 71 back Control, ErrorMask, Error and SlugFlashCmd,
            // while index 70 is served separately by SlugFlashLock.
            this.Control = new Reg32T<ControlBF_BBG>(GetRegForCarrier(0));
            this.ErrorMask = new Reg32T<ErrorBF_BBG>(GetRegForCarrier(69));
            this.Error = new Reg32T<ErrorBF_BBG>(GetRegForCarrier(68));
            this.SlugFlashCmd = new Reg32T<SlugFlashCmdBF>(GetRegForCarrier(71));

        }
    }
}
