using Agilent.ModularInstruments.Core;
using Agilent.ModularInstruments.Core.Module;
using Agilent.ModularInstruments.Core.Register;
using Agilent.MimeVia.ModuleDriver.TRxModule.Common;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio
{
    /// <summary>Fields of the receiver carrier's control register (carrier register 0) that concern the RF I/O board.</summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum RcvCarrierCtrlBF
    {
        /// <summary>Platform select: tells the plug-in flash which RF I/O hardware answers.</summary>
        PlatformSel0 = 0,
    }

    /// <summary>
    /// Receive-path registers of the RF I/O board, in the receiver module's plug-in register space.
    /// </summary>
    internal class RFIO_RcvReg : CommonRegClient
    {
        /// <summary>Receive-path control register.</summary>
        public Reg32T<RfioRcvControlBF> Control;
        /// <summary>Read-back of the control register.</summary>
        public Reg32T<RfioRcvControlBF> ControlShadow;

        internal RFIO_RcvReg(string moduleName, AbstractCoreModule endpoint, CommonRegServer parentReg, object lockObject)
            : base(moduleName, endpoint, parentReg, 1, lockObject)
        {
            RegFactory factory = new RegFactory(endpoint, Reg32.ConstructReg);
            RegArrayPlugIn = factory.CreateRegArray(RfioRegDefs.ControlDefs(typeof(RfioRcvControlBF)), typeof(RfioReg),
                endpoint.RegDriver, mModuleName, string.Empty, lockObject);
            UpdateBitField(endpoint);
        }

        /// <summary>(Re)creates the bit fields on the registers and reads the board's current setting.</summary>
        internal void UpdateBitField(AbstractCoreModule module)
        {
            if (Control == null)
            {
                RegFactory factory = new RegFactory(module, Reg32.ConstructReg);
                int count = System.Enum.GetNames(typeof(RfioRcvControlBF)).Length;
                factory.CreateBitFields(RfioRegDefs.ControlBitFields(0, count, (int)RfioRcvControlBF.ATT7), RegArrayPlugIn, mModuleName, string.Empty);
                factory.CreateBitFields(RfioRegDefs.ControlBitFields(1, count, (int)RfioRcvControlBF.ATT7), RegArrayPlugIn, mModuleName, string.Empty);
                Control = new Reg32T<RfioRcvControlBF>(GetRegForPlugIn((int)RfioReg.RfioControl));
                ControlShadow = new Reg32T<RfioRcvControlBF>(GetRegForPlugIn((int)RfioReg.RfioControlShadow));
            }
            else
            {
                RefreshPlugInRegs();
            }
        }

        public override void FinishConstruction()
        {
        }

        public override void ApplyPlugInRegs(IRegDriver driver, bool bForceApply)
        {
            Control.Apply(driver, bForceApply);
        }

        public override void ApplyCarrierRegs(IRegDriver driver, bool bForceApply)
        {
        }
    }
}
