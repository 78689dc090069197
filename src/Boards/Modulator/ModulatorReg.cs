/*
 * Wraps a modulator's plug-in register array and gives callers typed views of its registers. The
 * constructor builds the array from ModulatorRegDefs, attaches bit-field layouts to index ranges,
 * verifies them, then binds each property to an array index. FinishConstruction must run
 * afterwards to bind the carrier Control register. Command and Status are borrowed from the parent
 * register server, and ApplyPlugInRegs writes two index ranges back through the module.
 */
using Agilent.ModularInstruments.Core.Module;
using Agilent.ModularInstruments.Core.Register;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.BBG;
using Agilent.MimeVia.ModuleDriver.TRxModule.Common;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Modulator
{
    class ModulatorReg : CommonRegClient 
    {
        // Carrier Board registers
        internal Reg32T<ControlBF_BBG> Control { get; private set; }

        // Slug registers
        internal Reg32T<RfControlBF> RfControl { get; private set; } 

        internal Reg32T<RfUtilityBF> RfUtility { get; private set; } 
        internal Reg32T<RfEventBF> RfStatus { get; private set; } 
        internal Reg32T<RfCmdBF> RfCmd { get; private set; } 
        internal Reg32T<RfEventBF> RfEvent { get; private set; } 
        internal Reg32T<RfAttenBF> RfAtten { get; private set; } 
        internal Reg32T<RfEventBF> RfEventMask { get; private set; } 
        internal Reg32T<RfLoControlBF> RfLoControl { get; private set; } 
        internal Reg32T<RfSendMaskBF> RfSendMask { get; private set; } 
        /// <summary>
        /// Indices 7 to 10 have a null type in RegDefs_Modulator, so these four stay untyped Reg32
        /// values.
        /// </summary>
        internal Reg32 RfHmc830 { get; private set; } 
        internal Reg32 RfHmc833 { get; private set; }
        internal Reg32 RfHmc704 { get; private set; } 
        internal Reg32 DacControl { get; private set; }


        /// <summary>
        /// The same lockObject is handed to both the base class and the register array created
        /// below.
        /// </summary>
        internal ModulatorReg(string moduleName, AbstractCoreModule endpoint, CommonRegServer parentReg, object lockObject)
            : base(moduleName, endpoint, parentReg, 0, lockObject) 
        {
            RegFactory factory = new RegFactory(endpoint, Reg32.ConstructReg);

            ModulatorRegDefs modulatorRegDefs = new ModulatorRegDefs();
            RegArrayPlugIn = factory.CreateRegArray(modulatorRegDefs.RegDefs_Modulator, typeof(SlugReg_Modulator), endpoint.RegDriver, this.mModuleName, string.Empty, lockObject);
            factory.CreateBitFields(modulatorRegDefs.BFDefs_Modulator, RegArrayPlugIn, this.mModuleName, string.Empty);
            // Each index pair matches a writable and read-only pair in RegDefs_Modulator, such as
            // 0 and 1, which are both typed RfControlBF. The range 15 to 17 covers the three
            // RfEventBF entries.
            factory.CreateBitFields(modulatorRegDefs.BFdefs_RfCntrl, RegArrayPlugIn, 0, 1, this.mModuleName, string.Empty);
            factory.CreateBitFields(modulatorRegDefs.BFdefs_RfAtten, RegArrayPlugIn, 2, 3, this.mModuleName, string.Empty);
            factory.CreateBitFields(modulatorRegDefs.BFdefs_RfLoControl, RegArrayPlugIn, 4, 5, this.mModuleName, string.Empty);
            factory.CreateBitFields(modulatorRegDefs.BFdefs_RfEvent, RegArrayPlugIn, 15, 17, this.mModuleName, string.Empty);
            // The version layout comes from the shared common definitions and is attached to index
            // 18 alone.
            factory.CreateBitFields(commonRegDefs.BFDefs_SlugFpgaVersion, GetRegForPlugIn(18), this.mModuleName, string.Empty);

            // Runs after every CreateBitFields call, so it sees each layout attached above.
            VerifyBitFields(RegArrayPlugIn);

            // RfStatus, RfEvent and RfEventMask all use RfEventBF, because indices 15, 16 and 17
            // share that layout.
            RfCmd = new Reg32T<RfCmdBF>(this.GetRegForPlugIn(14));
            RfControl = new Reg32T<RfControlBF>(this.GetRegForPlugIn(0));
            RfUtility = new Reg32T<RfUtilityBF>(this.GetRegForPlugIn(11));
            RfAtten = new Reg32T<RfAttenBF>(this.GetRegForPlugIn(2));
            RfLoControl = new Reg32T<RfLoControlBF>(this.GetRegForPlugIn(4));
            RfSendMask = new Reg32T<RfSendMaskBF>(this.GetRegForPlugIn(13));
            RfStatus = new Reg32T<RfEventBF>(this.GetRegForPlugIn(15));
            RfEvent = new Reg32T<RfEventBF>(this.GetRegForPlugIn(16));
            RfEventMask = new Reg32T<RfEventBF>(this.GetRegForPlugIn(17));
            SlugFpgaVersion = new Reg32T<SlugFpgaVerBF>(this.GetRegForPlugIn(18),true);
            RfHmc830 = this.GetRegForPlugIn(7);
            RfHmc833 = this.GetRegForPlugIn(8);
            DacControl = this.GetRegForPlugIn(9);
            RfHmc704 = this.GetRegForPlugIn(10);

        }


        // Intermodule register Address 00h offset 0
        public override void FinishConstruction()
        {
            // Index 0 of the carrier registers; reading Control before this runs gives null.
            Control = new Reg32T<ControlBF_BBG>(GetRegForCarrier(0));
        }

        /// <summary>
        /// Returns the parent's register object, so command and status are shared with the parent
        /// and are not held in this plug-in array.
        /// </summary>
        public override Reg32T<CommandBF> Command
        {
            get { return this.mParentReg.Command; }
        }

        public override Reg32T<StatusBF> Status
        {
            get { return this.mParentReg.Status; }
        }

        public override void ApplyPlugInRegs(IRegDriver driver, bool bForceApply)
        {
            // The two calls skip the untyped indices 7 to 10 and the version registers at 18 and
            // 19.
            mModule.RegApply(driver, this.RegArrayPlugIn, 0, 6, bForceApply);
            mModule.RegApply(driver, this.RegArrayPlugIn, 11, 17, bForceApply);
        }

        /// <summary>
        /// Left empty, so carrier registers such as Control are not written by this class.
        /// </summary>
        public override void ApplyCarrierRegs(IRegDriver driver, bool bForceApply)
        {
        }
    }
}
