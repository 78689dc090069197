/*
 * Declares the down-converter's register set as one enum and five smaller enums that number the
 * fields of the registers they are named after. The register values run from 0x00 to 0x13 with no
 * gaps, and each field enum counts up from zero.
 */
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.FactoryDrivers;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Boards.DownConverter
{
    #region SlugReg_DownConverter

    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum SlugReg_DownConverter
    {
        RfCalPeriod = 0x00,

        /// <summary>
        /// Each shadow entry is its partner's value plus one: RfAtten is 0x01 and RfAttenShadow is
        /// 0x02, and RfCntrl is 0x03 and RfCntrlShadow is 0x04.
        /// </summary>
        RfAtten = 0x01,
        RfAttenShadow = 0x02,
        RfCntrl = 0x03,
        RfCntrlShadow = 0x04,

        RfAbusCntrl = 0x05,
        Rf1LoRam = 0x06,
        Rf2LoPllRam = 0x07,
        Rf2LoNullDacRam = 0x08,
        RfTriggerDacRam = 0x09,
        RfTriggerTime = 0x0A,
        RfUtility = 0x0B,
        RfMode = 0x0C,
        RfSendMask = 0x0D,
        RfCmd = 0x0E,
        RfStatus = 0x0F,
        RfEvent = 0x10,
        RfEventMask = 0x11,
        RfFpgaVersion = 0x12,
        RfFpgaReset = 0x13,
    }

    #endregion

    #region Bit fields

    /// <summary>
    /// RfModeBF, RfSendMaskBF and RfUtilityBF also exist in the Modulator namespace with different
    /// members and values, so the using directives decide which one a file gets. For example,
    /// RfModeBF.Mode is 0 here but 1 there.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum RfModeBF : int
    {
        Mode = 0,
        RFIO_DNC_OE = 1,
        GPIO_DNC_RFIO = 2,
    }

    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum RfSendMaskBF : int
    {
        SendTriggerDac = 0,
        Send2LoNullDac = 1,
        Send2LoPll = 2,
        Send1Lo = 3,
    }

    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum RfStatusBF : int
    {
        RF_TRIGER = 0,
        _2LoPllUnlock = 1,
        _1LoUnlock = 2,
        SpiFinished = 3,
        PowerBoardPresent = 4,
    }

    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum RfTriggerTimeBF : int
    {
        NegHoldTime = 0,
        PosHoldTime = 1,
    }

    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum RfUtilityBF : int
    {
        SpiClockSwitch = 0,
        Trigger1Switch = 1,
        ResetMode = 2,
        CAL_REF_DETECTEN = 3,
    }

    #endregion
}
