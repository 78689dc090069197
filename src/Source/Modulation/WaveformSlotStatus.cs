/*
 * Lists the license states a waveform slot can report, numbered 0 to 4 in declaration order.
 */
using Agilent.ModularInstruments.Utility;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Source.Modulation {

    public enum WaveformSlotStatus {
        [Description("Not Licensed")]
        NotLicensed = 0, 
        [Description("Available")]
        Available, 
        [Description("Trial")]
        Trial, 
        [Description("Lock Required")]
        LockRequired, 
        [Description("Locked")]
        Locked
    }
}
