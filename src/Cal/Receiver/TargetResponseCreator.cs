/*
 * Each Cannon target response creator sets the base shape fields bw2, alpha, center and norm as
 * multiples of base.nfreq, which is read after the base constructor has run on size.
 */
namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    using System;

    [Serializable]
    internal class CannonMake170MHztargetResponse : TargetResponseCreatorBase
    {
        internal CannonMake170MHztargetResponse(int size) : base(size)
        {
            base.passBW = 0.425;
            // Only this creator derives bw2 and alpha from passBW. With passBW 0.425, bw2 is
            // 0.4625 × nfreq (462.5 for nfreq 1000), and alpha is 0.075 / 0.925, about 0.081.
            base.bw2 = ((0.5 + base.passBW) / 2.0) * base.nfreq;
            base.alpha = (0.5 - base.passBW) / (0.5 + base.passBW);
            base.center = 0.5 * base.nfreq;
            base.norm = 0.5 * base.nfreq;
        }
    }

    [Serializable]
    internal class CannonMake40MHztargetResponse325 : TargetResponseCreatorBase
    {
        internal CannonMake40MHztargetResponse325(int size) : base(size)
        {
            base.bw2 = 0.135 * base.nfreq;
            base.alpha = 0.2;
            // Uses the same width and alpha as the plain 40 MHz creator below, but is centred at
            // 0.625 × nfreq instead of 0.375 × nfreq, the mirror position about the midpoint.
            base.center = 0.625 * base.nfreq;
            base.norm = 0.625 * base.nfreq;
        }
    }

    [Serializable]
    internal class CannonMake40MHztargetResponse : TargetResponseCreatorBase
    {
        internal CannonMake40MHztargetResponse(int size) : base(size)
        {
            base.bw2 = 0.135 * base.nfreq;
            base.alpha = 0.2;
            base.center = 0.375 * base.nfreq;
            base.norm = 0.375 * base.nfreq;
        }
    }

    [Serializable]
    internal class CannonMake80MHztargetResponse : TargetResponseCreatorBase
    {
        internal CannonMake80MHztargetResponse(int size) : base(size)
        {
            base.bw2 = 0.25 * base.nfreq;
            base.alpha = 0.16;
            base.center = 0.5 * base.nfreq;
            base.norm = 0.5 * base.nfreq;
        }
    }

    [Serializable]
    internal class CannonMake160MHztargetResponse : TargetResponseCreatorBase
    {
        internal CannonMake160MHztargetResponse(int size) : base(size)
        {
            base.bw2 = 0.45 * base.nfreq;
            // 0.1111111111111 is close to 1/9.
            base.alpha = 0.1111111111111;
            base.center = 0.5 * base.nfreq;
            base.norm = 0.5 * base.nfreq;
        }
    }
}
