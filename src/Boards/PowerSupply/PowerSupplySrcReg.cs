/*
 * Exposes one read-only power-supply register at address 1576, built from
 * SlugRegPowerSupplySrc32Defs through a RegFactory. Unlike PowerSupplyReg, it attaches no bit
 * fields. All three overrides are empty, so this class applies nothing to the driver.
 */
using Agilent.ModularInstruments.Core;
using Agilent.ModularInstruments.Core.Module;
using Agilent.ModularInstruments.Core.Register;
using Agilent.MimeVia.ModuleDriver.TRxModule.Common;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Boards.PowerSupply
{
    internal class PowerSupplySrcReg : CommonRegClient
    {
        public Reg32 rfioSrcControlCopy;

        internal PowerSupplySrcReg(string moduleName, AbstractCoreModule endpoint, CommonRegServer parentReg, object lockObject)
            : base(moduleName, endpoint, parentReg, 2, lockObject)
        {
            RegFactory factory = new RegFactory(endpoint, Reg32.ConstructReg);
            PowerSupplyRegDefs powerSupplyRegDefs = new PowerSupplyRegDefs();

            RegArrayPlugIn = factory.CreateRegArray(powerSupplyRegDefs.SlugRegPowerSupplySrc32Defs,
                typeof(SlugReg_PowerSupplySrc), endpoint.RegDriver, mModuleName, string.Empty, lockObject);

            // The as cast yields null rather than throwing if the element is not a Reg32.
            rfioSrcControlCopy = RegArrayPlugIn[0] as Reg32;
        }

        public override void FinishConstruction()
        {

        }

        public override void ApplyPlugInRegs(IRegDriver driver, bool bForceApply)
        {

        }

        public override void ApplyCarrierRegs(IRegDriver driver, bool bForceApply)
        {

        }
    }
}
