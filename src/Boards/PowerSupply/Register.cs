/*
 * Names the power-supply board's registers and its four power-enable fields. The two register
 * enums set no explicit values, so their members take 0, 1, 2 in declaration order, and reordering
 * them changes the numbers.
 */
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.FactoryDrivers;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Boards.PowerSupply
{
    #region SlugReg_PowerSupplySrc
    [System.Reflection.Obfuscation(Exclude = true)] internal enum SlugReg_PowerSupplySrc
    {
        RfioSrcControlCopy,
    }
    #endregion

    #region SlugReg_PowerSupply
    [System.Reflection.Obfuscation(Exclude = true)] internal enum SlugReg_PowerSupply
    {
        RfAbusCntrlCopy,
        RfPowerSupply,
        RfioRcvControlCopy,
    }
    #endregion

    #region SlugPowerSupplyBF

    [System.Reflection.Obfuscation(Exclude = true)] 
    internal enum SlugPowerSupplyBF
    {
        SOURCE_PWR_EN = 0,
        DOWNCONVERTER_PWR_EN = 1,
        RFIO_PWR_EN = 2,
        DCDC_PWR_EN = 3,
    }

    #endregion
}
