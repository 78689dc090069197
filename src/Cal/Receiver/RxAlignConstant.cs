/*
 * Holds one process-wide receiver alignment configuration in a static field.
 */
namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    using Agilent.MimeVia.ModuleDriver.TRxModule.Modules.Cal.Receiver;

    internal class RxAlignConstant
    {
        private static RxAlignConfigure mAlignCfg;

        internal static Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver.RxAlignConfigure RxAlignConfiguration
        {
            // Creates an RxAlignConstantBeagle on first read if nothing was set. The setter
            // ignores null, so once the field is set it cannot be cleared.
            get
            {
                if (mAlignCfg == null)
                {
                    mAlignCfg = new RxAlignConstantBeagle();
                }
                return mAlignCfg;
            }
            set
            {
                if (value != null)
                {
                    mAlignCfg = value;
                }
            }
        }
    }
}
