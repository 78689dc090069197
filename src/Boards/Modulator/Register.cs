/*
 * Names the modulator's register set, with values 0x00 to 0x13 and no gaps, and names the fields
 * of several of those registers, each field enum counting up from zero. Only RfEventBF and the two
 * enums at the end, for IQ control DACs and output channels, are public; the rest stay inside the
 * assembly.
 */
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.FactoryDrivers;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Modulator
{
    #region SlugReg_Modulator

    [System.Reflection.Obfuscation(Exclude = true)] internal enum SlugReg_Modulator
    {

        /// <summary>
        /// Control, attenuation and LO control each have a shadow at the next value: 0 and 1, 2 and
        /// 3, 4 and 5.
        /// </summary>
        RfControl = 0x00,
        RfControlShadow = 0x01,
        RfAtten = 0x02,
        RfAttenShadow = 0x03,
        RfLoControl = 0x04,
        RfLoControlShadow = 0x05,

        RfAbusCntrl = 0x06,

        RfHmc830 = 0x07,
        RfHmc833 = 0x08,

        RfNullingDacRam = 0x09,

        RfHmc704 = 0x0A,

        RfUtility = 0x0B,
        RfMode = 0x0C,
        RfSendMask = 0x0D,

        RfCmd = 0x0E,
        RfStatus = 0x0F,
        RfEvent = 0x10,
        RfEventMask = 0x11,

        RfFpgaVersion = 0x12,
        RfFpgaSoftReset = 0x13,        
    }

    #endregion

    [System.Reflection.Obfuscation(Exclude = true)] internal enum RfModeBF : int
    {
        DisableLvc595 = 0,
        Mode = 1,
    }

    [System.Reflection.Obfuscation(Exclude = true)] internal enum RfSendMaskBF : int
    {
        SendHmc704OnTrig = 0,
        SendDacOnTrig = 1,
        SendHmc833OnTrig = 2,
        SendHmc830OnTrig = 3,
    }

    [System.Reflection.Obfuscation(Exclude = true)] internal enum RfCmdBF : int
    {
        ResetHmc704Read = 0,
        ResetLvc595 = 1,
        DacOutClr = 2,
        ResetDacRamRead = 3,
        ResetHmc833Read = 4,
        ResetHmc830Read = 5,
        SwTrig2 = 6,
        SwTrig1 = 7,
    }

    #region RfControl

    /// <summary>
    /// Each group name (OutputChannel, RfChannel, RfHpfSel, RfChannelLow) is followed by its
    /// numbered switches, with RfHpfSel_RfChannelLow between two groups, so the values are running
    /// ordinals from 0 to 20. Because every value is written out, a new member needs its own unused
    /// number.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] internal enum RfControlBF
    {
        OutputChannel = 0,
        OutputChannel_SW17 = 1,
        OutputChannel_SW18 = 2,
        OutputChannel_SW19 = 3,
        OutputChannel_SW20 = 4,

        RfChannel = 5,
        RfChannel_SW9 = 6,
        RfChannel_SW10 = 7,
        RfChannel_SW11 = 8,
        RfChannel_SW12 = 9,
        RfChannel_SW13 = 10,
        RfChannel_SW14 = 11,
        RfChannel_SW15 = 12,
        RfChannel_SW16 = 13,

        RfHpfSel_RfChannelLow = 14,

        RfHpfSel = 15,
        RfHpfSel_SW23 = 16,
        RfHpfSel_SW24 = 17,

        RfChannelLow = 18,
        RfChannelLow_SW21 = 19,
        RfChannelLow_SW22 = 20,
    }

    #endregion

    #region RfLoControl

    /// <summary>
    /// The same pattern holds here: LOFilter at 4 is followed by its eight switches LOFilter_SW1 to
    /// LOFilter_SW8 at 5 to 12.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] internal enum RfLoControlBF
    {
        LOPllBwSel = 0,
        Hmc833RefSel = 1,
        Hmc833 = 2,
        Hmc830 = 3,
        LOFilter = 4,
        LOFilter_SW1 = 5,
        LOFilter_SW2 = 6,
        LOFilter_SW3 = 7,
        LOFilter_SW4 = 8,
        LOFilter_SW5 = 9,
        LOFilter_SW6 = 10,
        LOFilter_SW7 = 11,
        LOFilter_SW8 = 12,
    }

    #endregion

    #region RfUtility

    /// <summary>
    /// This enum has the same name as the down-converter's RfUtilityBF, but ResetMode is 1 here and
    /// 2 there, so a value from one cannot stand for the other.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] internal enum RfUtilityBF
    {
        SpiClockSwitch = 0,
        ResetMode = 1,
        RfBlankMode = 2,

        RfBlankTrigSource = 3,
        RfBlankSoftTrigger = 4,
        RFBlankEnhance = 5
    }

    #endregion

    #region Event

    /// <summary>
    /// This enum is public, unlike the other field enums in this file, so code outside the assembly
    /// can name these event fields.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] public enum RfEventBF : int
    {
        RfioBoardVersion = 0,
        Hmc704Unlock = 1,
        Hmc833Unlock = 2,
        Hmc830Unlock = 3,
        SPIFinished = 4,
        RfioPresent = 5

    }

    #endregion

    #region RfAbusCntrl

    [System.Reflection.Obfuscation(Exclude = true)] internal enum RfAbusCntrlBF
    {
        ABusSel = 0
    }

    #endregion

    #region RfAtten

    [System.Reflection.Obfuscation(Exclude = true)] internal enum RfAttenBF
    {
        ATT3X = 0,
        ATT3 = 1,
        ATT4 = 2,
        ATT2 = 3,
        ATT1 = 4,
    }

    #endregion

    #region Modulator Enums

    /// <summary>
    /// The values run 0 to 5 with no gaps even though the letters skip E and F, so DAC_G is 4, not
    /// 6.
    /// </summary>
    public enum eIQControlDac
    {
        DAC_A = 0,
        DAC_B = 1,
        DAC_C = 2,
        DAC_D = 3,
        DAC_G = 4,
        DAC_H = 5,
    }

    /// <summary>
    /// Every alias shares value 0 or 1 with High or Low. A switch over this enum can therefore hold
    /// only two case labels, and ToString on a value may return any of the names sharing it, so
    /// compare values rather than names.
    /// </summary>
    public enum eOutputChannel
    {
        High = 0,
        Low = 1,
        HighPower = High,
        LowPower = Low,
        UpperChannel = High,
        LowerChannel = Low,
        Normalmode = High,
        Hi_PowerMode = Low,
    }

    #endregion
}
