using Agilent.ModularInstruments.Core;
using Agilent.ModularInstruments.Core.Module;
using Agilent.ModularInstruments.Core.Register;
using Agilent.MimeVia.ModuleDriver.TRxModule.Common;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio
{
    /// <summary>Fields of the receiver carrier's control register (carrier register 0) that concern the RF I/O board.</summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum RcvCarrierCtrlBF
    {
        /// <summary>Platform select: tells the plug-in flash which RF I/O hardware answers.</summary>
        PlatformSel0 = 0,
    }

    /// <summary>
    /// Receive-path registers of the RF I/O board, in the receiver module's plug-in register space.
    /// </summary>
    internal class RFIO_RcvReg : RfioPathReg<RfioRcvControlBF>
    {
        /// <summary>
        /// ATT7 is the only 5-bit attenuator in the receive control register; every other field
        /// takes one bit.
        /// </summary>
        internal RFIO_RcvReg(string moduleName, AbstractCoreModule endpoint, CommonRegServer parentReg, object lockObject)
            : base(moduleName, endpoint, parentReg, lockObject, (int)RfioRcvControlBF.ATT7)
        {
        }
    }
}
