/*
 * Builds the down-converter's register map and pushes it to hardware. The constructor turns the
 * definitions from DownConverterRegDefs into a register array through a RegFactory and attaches
 * bit-field layouts to it. It verifies them, and only then wraps chosen entries in typed handles
 * by index. ApplyPlugInRegs later writes two index ranges of that same array in a fixed order.
 */
using Agilent.ModularInstruments.Core.Module;
using Agilent.ModularInstruments.Core.Register;
using Agilent.MimeVia.ModuleDriver.TRxModule.Common;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Boards.DownConverter
{
    internal class DownConverterReg : CommonRegClient
    {
        /// <summary>
        /// Each handle wraps one entry of RegArrayPlugIn, found by its register number in the
        /// definitions.
        /// </summary>
        internal Reg32T<RfCntrlBF> SlugControl { get; private set; }
        internal Reg32T<RfAttenBF> RfAtten { get; private set; }
        internal Reg32T<RfCalPeriodBF> RfCalPeriod { get ; private set; }
        internal Reg32T<Rf2LoNullDacRamBF> Rf2LoNullDacRam { get ; private set; }
        internal Reg32T<RfSendMaskBF> RfSendMask { get ; private set; }
        internal Reg32T<RfCmdBF> RfCmd { get ; private set; }
        internal Reg32T<RfStatusBF> RfStatus { get ; private set; }
        internal Reg32T<RfUtilityBF> RfUtility { get ; private set; }
        internal Reg32T<RfTriggerTimeBF> RfTriggerTime { get ; private set; }
        internal Reg32T<RfModeBF> RfMode { get; private set; }

        internal DownConverterReg(string moduleName, AbstractCoreModule endpoint, CommonRegServer parentReg, object lockObject)
            : base(moduleName, endpoint, parentReg, 0, lockObject)
        {
            RegFactory regFactory = new RegFactory(endpoint, Reg32.ConstructReg);
            DownConverterRegDefs regDefs = new DownConverterRegDefs();

            // The array must exist before the CreateBitFields and GetRegForPlugIn calls below,
            // since all of them work on RegArrayPlugIn.
            RegArrayPlugIn = regFactory.CreateRegArray(regDefs.RegDefs_DownConverter, typeof(SlugReg_DownConverter), endpoint.RegDriver, mModuleName, string.Empty, new object[] { lockObject });
            regFactory.CreateBitFields(regDefs.BFDefs_DownConverter, RegArrayPlugIn, mModuleName, string.Empty);
            // Ranged calls lay one shared layout over a span of registers: status on 15 to 17,
            // attenuator on 1 to 2, control on 3 to 4, matching the bit-field types in the
            // definitions.
            regFactory.CreateBitFields(regDefs.RfStatusBFDefs, RegArrayPlugIn, 15, 17, mModuleName, string.Empty);
            regFactory.CreateBitFields(regDefs.RfAttenBFDefs, RegArrayPlugIn, 1, 2, mModuleName, string.Empty);
            regFactory.CreateBitFields(regDefs.RfCntrlBFDefs, RegArrayPlugIn, 3, 4, mModuleName, string.Empty);
            regFactory.CreateBitFields(regDefs.RfStatusBFDefs, RegArrayPlugIn, 15, 17, mModuleName, string.Empty);
            // Register 18 takes its layout from the common definitions instead of this board's.
            regFactory.CreateBitFields(commonRegDefs.BFDefs_SlugFpgaVersion, GetRegForPlugIn(18), mModuleName, string.Empty);

            VerifyBitFields(RegArrayPlugIn);
            // Indices are register numbers from DownConverterRegDefs, so renumbering a definition
            // means changing the matching index here.
            SlugControl = new Reg32T<RfCntrlBF>(GetRegForPlugIn(3));//3
            RfAtten = new Reg32T<RfAttenBF>(GetRegForPlugIn(1));//1
            RfCalPeriod = new Reg32T<RfCalPeriodBF>(GetRegForPlugIn(0));//0
            Rf2LoNullDacRam = new Reg32T<Rf2LoNullDacRamBF>(GetRegForPlugIn(8));//8
            RfSendMask = new Reg32T<RfSendMaskBF>(GetRegForPlugIn(13));//13
            RfCmd = new Reg32T<RfCmdBF>(GetRegForPlugIn(14));//14
            RfStatus = new Reg32T<RfStatusBF>(GetRegForPlugIn(15));//15
            RfUtility = new Reg32T<RfUtilityBF>(GetRegForPlugIn(11));//11
            RfTriggerTime = new Reg32T<RfTriggerTimeBF>(GetRegForPlugIn(10));//10
            RfMode = new Reg32T<RfModeBF>(GetRegForPlugIn(12));//12

            // Uses the same register 18 that received the common version layout above.
            SlugFpgaVersion = new Reg32T<SlugFpgaVerBF>(GetRegForPlugIn(18), true);//18
        }
        /// <summary>
        /// Nothing is left to finish for this board after the constructor.
        /// </summary>
        public override void FinishConstruction()
        {
        }
        /// <summary>
        /// Activation registers go first, then configuration. Registers 6 to 8 and 18 to 19 fall
        /// outside both ranges and are not written here.
        /// </summary>
        public override void ApplyPlugInRegs(IRegDriver driver, bool bForceApply)
        {
            //## apply all regs needed to activate the slug
            mModule.RegApply(driver, RegArrayPlugIn, 0, 5, bForceApply);
            //## apply all regs needed to set the slug configuration
            mModule.RegApply(driver, RegArrayPlugIn, 9, 17, bForceApply);
        }
        /// <summary>
        /// This board writes no carrier registers.
        /// </summary>
        public override void ApplyCarrierRegs(IRegDriver driver, bool bForceApply)
        {
        }
    }
}
