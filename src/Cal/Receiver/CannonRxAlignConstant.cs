/*
 * Installs the Cannon set of receiver alignment settings by filling each configuration slot of
 * RxAlignConfigure with its Cannon class when Initialize runs.
 */
namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    using Agilent.MimeVia.ModuleDriver.TRxModule.Modules.Cal.Receiver;
    using System;

    [Serializable]
    internal class RxAlignConstantCannon : RxAlignConfigure
    {
        internal RxAlignConstantCannon()
        {
        }

        protected override void Initialize()
        {
            this.mStepCalAttachCfg = new CannonStepAlignCalAttachConfige();
            this.mAlignCfg = new CannonRxAlignIFConfigure();
            // Must follow the IF align setup, because the LO nulling settings are built from
            // mAlignCfg.
            this.mAlignLoNullingCfg = new CannonRxAlignLoNullingConfigure(this.mAlignCfg);
            this.mIFAttAdditionalCfg = new CannonIfattAdditionalCFG();
            this.mIFSlopeAdditionalCfg = new Cannon2p0IFSlopeAdditioanlConfigure();
            this.mRfResponseAdditionalCfg = new CannonRfResponseAdditionCfg();
        }
    }
}
