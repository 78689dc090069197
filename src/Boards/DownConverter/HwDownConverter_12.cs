/*
 * Board variant that keeps every table and tuning rule of HwDownConverter_11. It only caps the
 * calibrated frequency and reports a different TRx configuration.
 */
namespace Agilent.MimeVia.ModuleDriver.TRxModule.Boards.DownConverter
{
    using Agilent.ModularInstruments.Core.Module;
    using Agilent.ModularInstruments.Core.Register;
    using Agilent.ModularInstruments.Core.DspLib;
    using Agilent.ModularInstruments.Core.Flash;
    using Agilent.MimeVia.ModuleDriver.TRxModule.Boards;
    using Agilent.MimeVia.ModuleDriver.TRxModule.Common;
    using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver;

    class HwDownConverter_12:HwDownConverter_11
    {
        public HwDownConverter_12()
            : base()
        {
            // 6.08 GHz is 20 MHz below the 6.1 GHz FrequencyMax set by the parent constructor,
            // which has already run.
            this.MaxCalibratedFrequency = 6.08e9;
       }

        internal override TRxConfig GetTRxConfig(bool has4FullDuplexPorts)
        {
            return TRxConfig.CFG_C20_12;
        }
        internal override RxAlignConfigure CreateRxAlignConfiguration()
        {
            return new RxAlignConstantCannon();
        }
    }
}
