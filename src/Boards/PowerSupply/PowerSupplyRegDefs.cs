/*
 * Supplies address and bit-field tables for the power-supply registers, each address being a
 * multiple of nSlug above SlugRegOffset.
 */
using Agilent.ModularInstruments.Core.Register;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Boards.PowerSupply
{
    internal class PowerSupplyRegDefs
    {
        const int SlugRegOffset = 1536;

        internal RegDef[] SlugRegPowerSupply32Defs
        {
            get
            {
                int nSlug = 4;
                // With nSlug 4 the addresses are 4*8+1536=1568, then 1572 and 1576, one 4-byte
                // word apart. Only the middle one is not marked ReadOnly.
                RegDef[] regDefs = {
					new RegDef(0, nSlug * 8 +  SlugRegOffset, null, RegType.ReadOnly),
					new RegDef(1, nSlug * 9 +  SlugRegOffset, typeof(SlugPowerSupplyBF)),
					new RegDef(2, nSlug * 10 +  SlugRegOffset, null, RegType.ReadOnly),
                };
                return regDefs;
            }

        }

        internal RegDef[] SlugRegPowerSupplySrc32Defs
        {
            get
            {
                int nSlug = 4;
                RegDef[] regDefs = {
					new RegDef(0, nSlug * 10 +  SlugRegOffset, typeof(SlugPowerSupplyBF), RegType.ReadOnly),
                };
                return regDefs;
            }

        }

        internal BitFieldDef[] BFDefs_PowerSupply
        {
            get
            {
                BitFieldDef[] bfDefs = {
					new BitFieldDef(1, 3, 3),
					new BitFieldDef(1, 2, 2),
					new BitFieldDef(1, 1, 1),
					new BitFieldDef(1, 0, 0),
                };
                return bfDefs;
            }
        }
    }
}
