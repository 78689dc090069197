/*
 * Gives the digitizer's hardware registers typed bit-field views. The constructor hands the
 * digitizer's event, status, command and trigger definitions to the CommonRegServer base, then
 * wraps the common Event, condition-mask, Status and four trigger registers that the base returns.
 * FinishConstruction later wraps the carrier registers Command2, Control, Error, ErrorMask and
 * SlugFlashCmd. UpdatePlugInRegistersFromHw uses Command2 and Status to request a shadow-register
 * update and then waits for it, so FinishConstruction must have run first. The Apply overrides
 * write nothing.
 */
using Agilent.ModularInstruments.Core.Module;
using Agilent.ModularInstruments.Core.Register;
using Agilent.ModularInstruments.Core.Utility;
using Agilent.MimeVia.ModuleDriver.TRxModule.Common;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Digitizer;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Receiver
{
    internal class ReceiverReg : CommonRegServer
    {
        /// <summary>
        /// These three, like Command2 and Control, stay null until FinishConstruction assigns them,
        /// and they are read from the carrier register array.
        /// </summary>
        internal Reg32T<SlugFlashCmdBF> SlugFlashCmd { get; private set; }		// from PlugIn
        internal Reg32T<ErrorBF_Digitizer> Error { get; private set; }			// from PlugIn
        internal Reg32T<ErrorBF_Digitizer> ErrorMask { get; private set; }			// from PlugIn

        //---------------------------------------------------
        //  Common Registers
        //---------------------------------------------------
        internal Reg32T<EventBF_Digitizer> Event { get; private set; }
        /// <summary>
        /// Wraps the common CondMask register, so it shares the EventBF_Digitizer field layout with
        /// Event.
        /// </summary>
        internal Reg32T<EventBF_Digitizer> InterruptMask { get; private set; }
        internal Reg32T<Command2BF> Command2 { get; private set; }
        internal Reg32T<ControlBF_Digitizer> Control { get; private set; }
        
        //  Status and Trig register
        internal Reg32T<StatusBF_Digitizer> Status { get; private set; }
        /// <summary>
        /// All four trigger registers use TrigBF; the constructor supplies both the standard and
        /// the PXI trigger definitions under that type.
        /// </summary>
        internal Reg32T<TrigBF> Trig1 { get; private set; }
        internal Reg32T<TrigBF> Trig2 { get; private set; }
        internal Reg32T<TrigBF> Trig3 { get; private set; }
        internal Reg32T<TrigBF> Trig4 { get; private set; }



        //-------------------------------------------------------
        //  function:  ReceiverReg
        //  abstract:  module specific register constructor
        // register definition as defined in files:
        //  ReceiverRegDefs.cs
        //  DigitizerRegDefs.cs
        //  SgPlugInRegDefs.cs
        //  SgCarrierRegDefs.cs
        //-------------------------------------------------------
        internal ReceiverReg(string moduleName, ICoreModule module) : base(moduleName, module, 3)
        {
            RegFactory regFactory = new RegFactory(module, Reg32.ConstructReg);

            // Runs before the GetRegCommon calls below, which fetch the common registers from the
            // base class. The null arguments pass no type or definition for those slots.
            commonRegDefs = CreateCommonRegisters(null,
                                                  null,
                                                  typeof(EventBF_Digitizer),
                                                  DigitizerRegDefs.BFDefs_Event,
                                                  typeof(StatusBF_Digitizer),
                                                  DigitizerRegDefs.BFDefs_Status,
                                                  typeof(CommandBF_Digitizer),
                                                  DigitizerRegDefs.BFDefs_Command,
                                                  typeof(TrigBF),
                                                  DigitizerRegDefs.BFDefs_Trigger,
                                                  typeof(TrigBF),
                                                  DigitizerRegDefs.BFDefs_TriggerPxi,
                                                  null,
                                                  null,
                                                  DigitizerRegDefs.CommonRegAddr_Digitizer);

            // CommonReg() --> CommonRegServer  -- in this case CommonReg is the base class
            //----------------------------------------------------------
            Event = new Reg32T<EventBF_Digitizer>(base.GetRegCommon(eCommonReg.Event));
            InterruptMask = new Reg32T<EventBF_Digitizer>(base.GetRegCommon(eCommonReg.CondMask));

            Status = new Reg32T<StatusBF_Digitizer>(base.GetRegCommon(eCommonReg.Status));

            Trig1 = new Reg32T<TrigBF>(base.GetRegCommon(eCommonReg.Trig1));
            Trig2 = new Reg32T<TrigBF>(base.GetRegCommon(eCommonReg.Trig2));
            Trig3 = new Reg32T<TrigBF>(base.GetRegCommon(eCommonReg.Trig3));
            Trig4 = new Reg32T<TrigBF>(base.GetRegCommon(eCommonReg.Trig4));
        }

        //--------------------------
        public override void FinishConstruction()
        {
            // PlugIn
            Command2 = new Reg32T<Command2BF>(GetRegForCarrier((int)RegAddrVxt2.Command2));
            // The carrier-backed registers, including Command2 above, are only wrapped here, so
            // any use of them before FinishConstruction hits a null property.
            Control = new Reg32T<ControlBF_Digitizer>(GetRegForCarrier((int)RegAddrVxt2.Control));
            ErrorMask = new Reg32T<ErrorBF_Digitizer>(GetRegForCarrier((int)RegAddrVxt2.ErrorMask));
            Error = new Reg32T<ErrorBF_Digitizer>(GetRegForCarrier((int)RegAddrVxt2.Error));
            SlugFlashCmd = new Reg32T<SlugFlashCmdBF>(GetRegForCarrier((int)RegAddrVxt2.SlugFlashCmd));
        }

        public override void UpdatePlugInRegistersFromHw()
        {
            // If Command2 has no SlugRegRead field, the update is skipped without error.
            IBitField regFromPlugInBF = Command2.Field(Command2BF.SlugRegRead);

            if (regFromPlugInBF == null)
                return;

            // Setting SlugRegRead starts the request; the loop below then polls SlugShadowBusy in
            // Status until it no longer reads TRUE.
            regFromPlugInBF.Write((int)OS.BOOLEAN.TRUE);

            IBitField statusBF = Status.Field(StatusBF_Digitizer.SlugShadowBusy);
            HiPerfTimer.MarkTime();
            while ((int)statusBF.Read() == (int)OS.BOOLEAN.TRUE)
            {
                HiPerfTimer.BusyWait(0);

                // The timer is marked just before the loop, so the 0.5 s limit covers the whole
                // poll; once it is exceeded, a ModuleCommunicationException ends the wait.
                if (HiPerfTimer.ElapsedTime() > 0.5)
                {
                    // Raise an exception to stop the process due to register retrieving, for pxie module, failure
                    throw new ModuleCommunicationException(
                        "PXIe module communications error: Register read failure.\n\r" +
                        "RFShadow registers failed to update  from Plug-in after .5 seconds.\n\r");
                }
            }
        }

        //------------------------------------------------
        internal Reg32 GetRegForPlugIn(int reg)
        {
            // Casts the stored entry to Reg32, so an entry of another type throws
            // InvalidCastException; the carrier and 64-bit lookups below behave the same way.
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

        //-----------------------------
        // converters
        // to int
        internal static int ToIntEventBF(EventBF_Digitizer bf)
        {
            // Returns the member's underlying numeric value.
            return (int)bf;
        }

        //-----------------------------
        public override void ApplyPlugInRegs(IRegDriver driver, bool bForceApply)
        { }
        /// <summary>
        /// Both Apply overrides are empty, so nothing is written to the driver whatever the value
        /// of bForceApply.
        /// </summary>
        public override void ApplyCarrierRegs(IRegDriver driver, bool bForceApply)
        { }

    }
}
