/*
 * Bundles arguments tied to an AlignMgr: one class carries a debug message with its filter level
 * and calibration, the other carries progress values. The executor and calibration are fixed at
 * construction, and the remaining values are set afterwards.
 */
namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;

    internal class PrintDebugInforArgs
    {
        internal AlignMgr Execer { get; private set; }

        internal BaseCal Cal { get; private set; }

        internal string Message { get; set; }

        internal StatusMessageFilterLevels Level { get; set; }

        internal PrintDebugInforArgs(AlignMgr exec, BaseCal cal)
        {
            Execer = exec;
            this.Cal = cal;
        }
    }

    internal class updateProgressArgs
    {
        internal AlignMgr Execer { get; private set; }

        internal double progress { get; set; }

        internal double progessInter { get; set; }
     
        internal updateProgressArgs(AlignMgr exec)
        {
            Execer = exec;
        }
    }
}
