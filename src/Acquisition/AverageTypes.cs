/*
 * Lists averaging choices: none, or RMS or peak, each counted or by duration.
 */
namespace Agilent.MimeVia.ModuleDriver.TRxModule.Acquisition
{
    public enum AverageTypes
    {
        None,
        RmsCounted,
        PeakCounted,
        RmsDuration,
        PeakDuration,
    }
}
