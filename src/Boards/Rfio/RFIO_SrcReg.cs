using Agilent.ModularInstruments.Core;
using Agilent.ModularInstruments.Core.Module;
using Agilent.ModularInstruments.Core.Register;
using Agilent.MimeVia.ModuleDriver.TRxModule.Common;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio
{
    /// <summary>
    /// Register and bit-field definitions of the RF I/O board's control registers, which sit in the plug-in (slug)
    /// register space of the module that drives them (the source path in the source module, the receive path in the receiver).
    /// </summary>
    internal static class RfioRegDefs
    {
        /// <summary>
        /// Registers sit nSlug apart above this offset: the control register at 4 * 10 + 1536 =
        /// 1576 and its shadow at 4 * 11 + 1536 = 1580.
        /// </summary>
        private const int SlugRegOffset = 1536;
        private const int nSlug = 4;

        /// <summary>Control register (RfioReg.RfioControl) and its read-back shadow, typed by the path's bit-field enum.</summary>
        internal static RegDef[] ControlDefs(System.Type bitFields)
        {
            // Both registers use the same bit-field enum, so the shadow decodes with the same
            // field names as the control register.
            return new RegDef[] {
                new RegDef((int)RfioReg.RfioControl, nSlug * 10 + SlugRegOffset, bitFields),
                new RegDef((int)RfioReg.RfioControlShadow, nSlug * 11 + SlugRegOffset, bitFields, RegType.ReadOnly),
            };
        }

        /// <summary>Bit fields of a control register: one bit per switch, 5-bit attenuators.</summary>
        /// <param name="reg">Register index.</param>
        /// <param name="fieldCount">Number of fields of the enum.</param>
        /// <param name="attenuators">Fields that are 5-bit attenuators (0..31 dB).</param>
        internal static BitFieldDef[] ControlBitFields(int reg, int fieldCount, params int[] attenuators)
        {
            // Fields are packed from bit 0 in enum order, so the enum values must run
            // 0..fieldCount-1 with no gaps, and the total width must fit in 32 bits.
            BitFieldDef[] defs = new BitFieldDef[fieldCount];
            int bit = 0;
            for (int i = 0; i < fieldCount; i++)
            {
                bool isAtten = System.Array.IndexOf(attenuators, i) >= 0;
                // For example, with single-bit fields 0 and 1 and an attenuator as field 2, the
                // attenuator takes bits 2..6 and field 3 starts at bit 7.
                defs[i] = isAtten ? new BitFieldDef(reg, i, bit, bit + 4) : new BitFieldDef(reg, i, bit);
                bit += isAtten ? 5 : 1;
            }
            return defs;
        }
    }

    /// <summary>
    /// The control register of one RF I/O path and its read-back, in the plug-in register space of the module that
    /// drives the path; <typeparamref name="TControl"/> names the path's switches and attenuators.
    /// </summary>
    internal abstract class RfioPathReg<TControl> : CommonRegClient where TControl : struct
    {
        /// <summary>Control register of the path.</summary>
        public Reg32T<TControl> Control;
        /// <summary>Read-back of the control register.</summary>
        public Reg32T<TControl> ControlShadow;

        private readonly int[] mAttenuators;

        /// <param name="attenuators">Fields of <typeparamref name="TControl"/> that are 5-bit attenuators.</param>
        protected RfioPathReg(string moduleName, AbstractCoreModule endpoint, CommonRegServer parentReg, object lockObject, params int[] attenuators)
            : base(moduleName, endpoint, parentReg, 1, lockObject)
        {
            // Must be stored before UpdateBitField runs, because that call builds the layout from
            // it.
            mAttenuators = attenuators;
            RegFactory factory = new RegFactory(endpoint, Reg32.ConstructReg);
            RegArrayPlugIn = factory.CreateRegArray(RfioRegDefs.ControlDefs(typeof(TControl)), typeof(RfioReg),
                endpoint.RegDriver, mModuleName, string.Empty, lockObject);
            UpdateBitField(endpoint);
        }

        /// <summary>(Re)creates the bit fields on the registers and reads the board's current setting.</summary>
        internal void UpdateBitField(AbstractCoreModule module)
        {
            // Bit fields are created only on the first call; later calls reload the cache from
            // hardware.
            if (Control == null)
            {
                RegFactory factory = new RegFactory(module, Reg32.ConstructReg);
                int count = System.Enum.GetNames(typeof(TControl)).Length;
                // The control and shadow registers get identical layouts, so a field read from
                // either register means the same switch.
                factory.CreateBitFields(RfioRegDefs.ControlBitFields(0, count, mAttenuators), RegArrayPlugIn, mModuleName, string.Empty);
                factory.CreateBitFields(RfioRegDefs.ControlBitFields(1, count, mAttenuators), RegArrayPlugIn, mModuleName, string.Empty);
                Control = new Reg32T<TControl>(GetRegForPlugIn((int)RfioReg.RfioControl));
                ControlShadow = new Reg32T<TControl>(GetRegForPlugIn((int)RfioReg.RfioControlShadow));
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
            // Only the control register is written, because the shadow is read-only.
            Control.Apply(driver, bForceApply);
        }

        public override void ApplyCarrierRegs(IRegDriver driver, bool bForceApply)
        {
        }
    }

    /// <summary>
    /// Source-path registers of the RF I/O board, in the source module's plug-in register space.
    /// </summary>
    internal class RFIO_SrcReg : RfioPathReg<RfioSrcControlBF>
    {
        internal RFIO_SrcReg(string moduleName, AbstractCoreModule endpoint, CommonRegServer parentReg, object lockObject)
            : base(moduleName, endpoint, parentReg, lockObject, (int)RfioSrcControlBF.ATT5, (int)RfioSrcControlBF.ATT6)
        {
        }
    }
}
