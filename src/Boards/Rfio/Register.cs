/*
 * Names the RFIO board's control registers and the fields of its receive and source control words,
 * and declares public enums for source path, port and path. Within each enum the values count up
 * from zero with no gaps.
 */
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.FactoryDrivers;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio
{
    #region RfioRcvControlBF

    [System.Reflection.Obfuscation(Exclude = true)] internal enum RfioRcvControlBF
    {
        RecRfio2PinEn = 0,
        RecLoopbackEn = 1,
        RecLoopbackEn2 = 2,
        RecRfio2En = 3,
        ATT7 = 4,
        RecPreampEn = 5,
        RecPathSel = 6,
        RecRfAtten = 7,
        RecRfio1PinEn = 8,
        RecRfio1En = 9,
        SW21 = 10,
        SW33_34 = 11,
        SW35_36 = 12,
        SW30 = 13,
        SW29 = 14,
        SW31 = 15,
        NFPath = 16,
        NFFiltersU12_U13 = 17,
        NFFiltersU7_U9 = 18,
        NFFiltersU1_U2 = 19,
        NFFiltersU8_U11 = 20,
        NA = 21,
    }
    #endregion

    #region RfioReg
    [System.Reflection.Obfuscation(Exclude = true)] internal enum RfioReg
    {
        RfioControl = 0x00,
        RfioControlShadow = 0x01,

    }
    #endregion

    #region RfioSrcControlBF

    /// <summary>
    /// The source control word has 24 fields, 0 to 23, against 22 fields in the receive control
    /// word.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] internal enum RfioSrcControlBF
    {
        VCO_UNCON = 0,
        PLL_PWR_EN = 1,
        SrcRfio1PortEn = 2,
        LO_PWR_EN = 3,
        SrcRfio2LoPwrEn = 4,
        SrcRfio2HiPwrEn = 5,
        SrcRfio1HiPwrEn = 6,
        SrcRfio1LoPwrEn = 7,
        SrcRfio1ThruEn = 8,
        SrcPathSel = 9,
        SrcRfio2PortEn = 10,
        SrcAttn2 = 11,
        SrcAttn1 = 12,
        SrcRfio2En = 13,
        SrcRfio1En = 14,
        SW53 = 15,
        SW52 = 16,
        SW28 = 17,
        SW27 = 18,
        SW22 = 19,
        ATT5 = 20,
        ATT6 = 21,
        EVMSelect = 22,
        NA = 23,
    }
    #endregion

    #region RFIO Enums

    public enum RFIOSrcPath
    {
        /// <summary>
        /// Through (2) has no alias. Because every alias shares 0 or 1, a switch cannot list LowPwr
        /// and Bypass, or HighPwr and AMP9, as separate cases.
        /// </summary>
        LowPwr = 0,
        HighPwr = 1,
        Through = 2,
        // names the alignments use: the path with the AMP9 amplifier (high power) or without it (low power)
        HighPower = HighPwr, Hi_PWR_Enable = HighPwr, AMP9 = HighPwr, PreAmp = HighPwr, Path2 = HighPwr,
        LowPower = LowPwr, Hi_PWR_Bypass = LowPwr, Bypass = LowPwr, Power15 = LowPwr, Path1 = LowPwr
    }

    public enum RFIOPort
    {
        PortHalfDuplex1 = 0,
        PortHalfDuplex2 = 1,
        PortFullDuplex1 = 2,
        PortFullDuplex2 = 3,
        PortFullDuplex3 = 4,
        PortFullDuplex4 = 5,
        PortTx1 = 6,
        PortRx1 = 7,
        PortNone = 8
    }

    /// <summary>
    /// RFIOPath repeats RFIOPort's names and values 0 to 8 one for one and adds PathLoopback at 9.
    /// Casting a port to a path through int keeps its meaning, but casting PathLoopback to RFIOPort
    /// gives 9, which names no port.
    /// </summary>
    public enum RFIOPath
    {
        PathHalfDuplex1 = 0,
        PathHalfDuplex2 = 1,
        PathFullDuplex1 = 2,
        PathFullDuplex2 = 3,
        PathFullDuplex3 = 4,
        PathFullDuplex4 = 5,
        PathTx1 = 6,
        PathRx1 = 7,
        PathNone = 8,
        PathLoopback = 9
    }
    #endregion
}
