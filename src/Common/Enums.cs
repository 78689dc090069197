/*
 * Declares module configurations, MIMO roles and three delegates: one applies the LO, one combines
 * a tuning frequency from a second VCO frequency, and one queries VCO calibration data for a
 * fundamental frequency. CFG_ALL is 0, so a default TRxConfig field holds it.
 */
namespace Agilent.MimeVia.ModuleDriver.TRxModule.Common
{
    public enum TRxConfig
    {
        CFG_ALL,
        CFG_B20,
        CFG_B20_COMBO,
        CFG_B20_4FD,
        CFG_B22,
        CFG_B22_COMBO,
        CFG_B22_4FD,
        CFG_C20,
        CFG_C20_12,
        CFG_C20_13,
        CFG_C25,
        CFG_P17,
        CFG_P18,
        CFG_12P1,
        CFG_08P3,
        CFG_06P5
    }
    public enum eMimoRole
    {
        None,
        InternalMaster,
        InternalSlave,
        SystemMater,
        SystemSlave,
        GroupMaster,
        GroupSlave
    }

    public delegate void DelegateApplyLo();
    public delegate void DelegateCombineTuningFreq(double secondVcoFreq);
    public delegate int DelegateQueryVcoCalData(double fund_freq);
}
