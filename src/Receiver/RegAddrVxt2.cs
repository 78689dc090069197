using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Digitizer;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Receiver
{
    /// <summary>
    /// Carrier register indexes of the receiver's digitizer that ReceiverReg binds after construction.
    /// They follow the digitizer carrier register bank (CarrierReg_Digitizer); the slug flash command
    /// register is the RF flash command register, beside the flash lock (61) and SPI address (70) registers.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum RegAddrVxt2 : int
    {
        Control = (int)CarrierReg_Digitizer.Control,
        /// <summary>
        /// SlugFlashCmd has the same index as RfFlashCmd, so writing through either name reaches
        /// the same carrier register.
        /// </summary>
        SlugFlashCmd = (int)CarrierReg_Digitizer.RfFlashCmd,
        Error = (int)CarrierReg_Digitizer.Error,
        ErrorMask = (int)CarrierReg_Digitizer.ErrorMask,
        Command2 = (int)CarrierReg_Digitizer.Command2,
    }
}
