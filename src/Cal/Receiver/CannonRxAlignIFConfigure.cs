/*
 * Overrides Creat to fill the inherited IF path and IF output filter arrays with three entries
 * each. The paths cover the High, Mid and Low IF frequencies and the filters cover Narrow, Wide
 * and Medium, and every entry carries two frequency values.
 */
using System;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    /// <summary>
    /// Rx IF Configure for C25 module
    /// </summary>
    [Serializable]
    internal class CannonRxAlignIFConfigure : RxAlignIFCfg
    {
        protected override void Creat()
        {
            this.mIFPath = new RxIFPath[] 
            {
                new RxIFPath(Agilent.ModularInstruments.IfFrequencies.High , 2e+9 , 600e+6),
                new RxIFPath(Agilent.ModularInstruments.IfFrequencies.Mid ,1.4e+9 , 900e+6),
                new RxIFPath(Agilent.ModularInstruments.IfFrequencies.Low , 300e+6 ,1500e+6)
            };
            // Medium is the only filter whose first value, 275e6, differs from the 300e6 used by
            // Narrow and Wide.
            this.mIFFilter = new RxIFOutPutFilter[]
            {
                new RxIFOutPutFilter(Agilent.ModularInstruments.IfOutputFilters.Narrow , 300e+6 ,160e+6),
                new RxIFOutPutFilter(Agilent.ModularInstruments.IfOutputFilters.Wide , 300e+6 ,80e+6),
                new RxIFOutPutFilter(Agilent.ModularInstruments.IfOutputFilters.Medium ,275e+6 ,40e+6)
            };
       }
    }
}
