/*
 * Overrides Create to set the inherited mMaxSourcePower to 10.0 and mNormalizeIFCF to false; no
 * other inherited setting is touched here.
 */
using System;

using Agilent.MimeVia.ModuleDriver.TRxModule.Modules.Cal.Receiver;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    /// <summary>
    /// Additional configuration for period table estimate
    /// </summary>
    [Serializable]
    internal class CannonIfattAdditionalCFG : IFAttAdditioanalCFG
    {
        protected override void Create()
        {
            this.mMaxSourcePower = 10.0;
            this.mNormalizeIFCF = false;
        }
    }
}
