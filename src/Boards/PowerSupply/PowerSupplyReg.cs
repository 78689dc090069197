/*
 * Builds the three power-supply plug-in registers from the PowerSupplyRegDefs tables through a
 * RegFactory and exposes them as typed fields. The register array must exist before bit fields are
 * attached to it and before the fields index into it. Only plug-in registers are applied to the
 * driver, while finishing construction and carrier apply do nothing.
 */
using Agilent.ModularInstruments.Core;
using Agilent.ModularInstruments.Core.Module;
using Agilent.ModularInstruments.Core.Register;
using Agilent.MimeVia.ModuleDriver.TRxModule.Common;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Boards.PowerSupply
{
    internal class PowerSupplyReg : CommonRegClient
    {
        public Reg32 rfAbusCntrlCopy;
        public Reg32T<SlugPowerSupplyBF> pwrCntrl;
        public Reg32 rfioRcvControlCopy;

        internal PowerSupplyReg(string moduleName, AbstractCoreModule endpoint, CommonRegServer parentReg, object lockObject)
            : base(moduleName, endpoint, parentReg, 2, lockObject)
        {
            RegFactory factory = new RegFactory(endpoint, Reg32.ConstructReg);
            PowerSupplyRegDefs powerSupplyRegDefs = new PowerSupplyRegDefs();

            // Registers come out in the order of the def array, so positions 0 to 2 match the
            // defs' first arguments.
            RegArrayPlugIn = factory.CreateRegArray(powerSupplyRegDefs.SlugRegPowerSupply32Defs, 
                typeof(SlugReg_PowerSupply), endpoint.RegDriver, mModuleName, string.Empty, lockObject);
            factory.CreateBitFields(powerSupplyRegDefs.BFDefs_PowerSupply, RegArrayPlugIn, mModuleName, string.Empty);

            rfAbusCntrlCopy = RegArrayPlugIn[0] as Reg32;
            // Position 1 is the only def typed SlugPowerSupplyBF, the one the bit fields on the
            // line above refer to.
            pwrCntrl = new Reg32T<SlugPowerSupplyBF>(GetRegForPlugIn(1));
            rfioRcvControlCopy = RegArrayPlugIn[2] as Reg32;
        }

        public override void FinishConstruction()
        {

        }

        public override void ApplyPlugInRegs(IRegDriver driver, bool bForceApply)
        {
            // The force flag is passed through unchanged to RegApply.
            mModule.RegApply(driver, RegArrayPlugIn, bForceApply);
        }

        public override void ApplyCarrierRegs(IRegDriver driver, bool bForceApply)
        {

        }
    }
}
