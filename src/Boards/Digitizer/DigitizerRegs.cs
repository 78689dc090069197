/*
 * Names the digitizer board's registers, register fields, event and status bits, and the public
 * settings for capture, triggering and measurement. Enums ending in BF list field identifiers by
 * position from 0 unless a value is given. ReceiverCommand and the enums ending in Bits hold
 * single-bit masks. CarrierReg_Digitizer numbers the register bank in declaration order, with
 * aliases appended at the end. Many names recur across these enums with different values, so each
 * enum's numbering stands on its own.
 */
namespace Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Digitizer
{
    public enum AccumulationModes : int
    {
        Off = 0,
        VectorAverage = 1,
        Histogram = 2,
        Power = 3,
        /// <summary>
        /// Capture is an alias for Off, so both equal 0 and a switch cannot hold separate case
        /// labels for them.
        /// </summary>
        Capture = Off,  // plain capture: no accumulation
    }

    [System.Reflection.Obfuscation( Exclude=true )]
    internal enum AdcCtrlBF : int
    {
       TrigEdge,
       TrigSel,
       TrigMarks,
       SyncMarks,
    }

    [System.Reflection.Obfuscation( Exclude=true )]
    internal enum AdcTrigAlignBF : int
    {
       StartPhase,
       TrigDelay,
       TrigTimeAdj,
    }

    [System.Reflection.Obfuscation( Exclude=true )]
    internal enum AdcTrigLevelBF : int
    {
       /// <summary>
       /// Threshold2 is declared first, so Threshold2 is 0 and Threshold1 is 1.
       /// </summary>
       Threshold2,
       Threshold1,
    }

    [System.Reflection.Obfuscation( Exclude=true )]
    internal enum AdcTrigStretchBF : int
    {
       State,
       Count,
    }

    public enum CaptureMemoryType : int
    {
        Dram = 0,
        FastCap = 1,
        /// <summary>
        /// DataMemory aliases Dram (0), leaving FastCap (1) as the only other distinct value.
        /// </summary>
        DataMemory = Dram,
    }

    [System.Reflection.Obfuscation( Exclude=true )]
    internal enum CommandBF_Digitizer : int
    {
       /// <summary>
       /// Thirty-three members with values 0–32 by position. ForceIdle1 (20), ForceIdle0 (21) and
       /// SyncAssert (26) differ from the same names in ControlBF_Digitizer (10, 11 and 12).
       /// </summary>
       SlugRegRead            ,
       ABusNext               ,
       ABusStart              ,
       ABusAbort              ,
       ABusCtrl               ,
       CmdAbort               ,
       UserEvent              ,
       SchedRst               ,
       FdpReset               ,
       AdcFlush               ,
       FeldCFlush             ,
       RstFeldDcm             ,
       RstFeldPll             ,
       RstFeldCtrl            ,
       DramSpdRead            ,
       Resume                 ,
       LinkToSync1            ,
       Cap1StartXfer          ,
       Cap0StartXfer          ,
       Pulse                  ,
       ForceIdle1             ,
       ForceIdle0             ,
       LinkToSync0            ,
       Meas1ArmEn             ,
       Meas0ArmEn             ,
       DramFlush              ,
       SyncAssert             ,
       FastCapFlush           ,
       FastCapDone            ,
       Cap1Flush              ,
       Cap1Done               ,
       Cap0Flush              ,
       Cap0Done               ,

    }

    [System.Reflection.Obfuscation( Exclude=true )]
    internal enum UtilityBF : int
    {
        ClkGenRst         ,
        RefAlignSel       ,
        RefAlignEn        ,
        RefSel            ,
        LedRed            ,
        LedGreen          ,
        LedStatus         ,
        AdcAtten          ,
    }

    [System.Reflection.Obfuscation( Exclude=true )]
    internal enum Command2BF : int
    {
        SlugRegRead            ,
        UserEvent2             ,
    }

    [System.Reflection.Obfuscation( Exclude=true )]
    internal enum ILPCControlBF : int
    {
       SampleSelectEnable,
       SegmentCount,
       Sum,
       MagSquaredEnable,
    }

    public enum DataSelection : int
    {
        /// <summary>
        /// Only 0 and 3 are named: Disabled and OFF are further aliases of Off, and 1 and 2 have no
        /// name.
        /// </summary>
        Off = 0,
        Complex = 3,
        Disabled = Off,
        OFF = Off,
    }

    public enum DataSizes : int
    {
        Size32Bits = 0,
        Size64Bits = 1,
    }

    public enum DataTypes : int
    {
        /// <summary>
        /// Value 4 is skipped, so PolarFrequency is 5 and LogFrequency is 6.
        /// </summary>
        Complex = 0,
        Polar = 1,
        Log = 2,
        MagnitudeSquared = 3,
        PolarFrequency = 5,
        LogFrequency = 6,
    }

    public enum DigitalInputs : int
    {
        ProcessorIn1 = 0,
        Adc = 1,
    }

    [System.Flags]
    public enum DigitizerErrorBits : int
    {
    /// <summary>
    /// FlashErr (13) and the Feld and Adc bits (4, 5 and 7–9) sit at the same positions as in
    /// DigitizerEventBits. RfFlashError, however, is bit 17 here and bit 0 there.
    /// </summary>
    RfFlashError  = 1<<17,
    FlashErr      = 1<<13,
    FeldDcm       = 1<<9,
    FeldInPll     = 1<<8,
    FeldPll       = 1<<7,
    AdcOvld       = 1<<5,
    AdcDrop       = 1<<4,
    }

    [System.Flags]
    public
    enum DigitizerEventBits : int
    {
    /// <summary>
    /// Every bit from 0 to 31 is named. Bits 20–25 hold the idle, trig, run, done, ovld and tagged
    /// flags of the 0 set, and bits 26–31 hold the same six for the 1 set. Each 1-set bit is
    /// therefore its 0-set bit plus 6 (RunState0 is 1&lt;&lt;22, RunState1 is 1&lt;&lt;28).
    /// </summary>
    RfFlashError = 1<<0,
    SchedDet     = 1<<1, 
    S2C_User1    = 1<<2,
    UserEvent2   = 1<<3, 
    Trig3        = 1<<3,
    Trig2        = 1<<18,
    Trig1        = 1<<19,
    Sync         = 1<<11,
    Timer        = 1<<15,   
    Stall        = 1<<14,
    UserEvent    = 1<<12,
    FlashComplete =  1<<17,
    SlugFlashComplete =  1<<16,
    FlashError    = 1<<13,
    FeldStat      = 1<<10,
    FeldDcm       =  1<<9,
    FeldInPll     =  1<<8,
    FeldPll       =  1<<7,
    ABusComplete  =  1<<6,
    AdcOvld       =  1<<5,  
    AdcDrop       =  1<<4,  
    IdleState0    =  1<<20,
    TrigState0    =  1<<21,
    RunState0     =  1<<22,
    Done0         =  1<<23,
    Ovld0         =  1<<24,
    Tagged0       =  1<<25,
    IdleState1    =  1<<26,
    TrigState1    =  1<<27,
    RunState1     =  1<<28,
    Done1         =  1<<29,
    Ovld1         =  1<<30,
    /// <summary>
    /// Bit 31 is the int sign bit, so Tagged1 is negative (int.MinValue), and so is any mask that
    /// includes it.
    /// </summary>
    Tagged1       = unchecked((int) (1<<31)),
    }

    [System.Reflection.Obfuscation( Exclude=true )]
    public enum EventBF_Digitizer : int
    {
        /// <summary>
        /// Numbering starts at 1, leaving 0 unnamed, and jumps from Timer4 (9) to Trig3 (11). With
        /// S2C_User1 at 10, each value from 1 to 37 is used exactly once.
        /// </summary>
        Error                        = 1,
        SlugFlashComplete            ,
        ABusComplete                 ,
        FlashComplete                ,
        UserEvent                    ,
        Timer                        ,
        Timer2                       ,
        Timer3                       ,
        Timer4                       ,
        /// <summary>
        /// These are identifiers, not DigitizerEventBits bit positions: Trig1 is 13 here but bit 19
        /// there.
        /// </summary>
        Trig3                        = 11,
        Trig2                        ,
        Trig1                        ,
        Tagged1                      ,
        Ovld1                        ,
        Done1                        ,
        RunState1                    ,
        TrigState1                   ,
        IdleState1                   ,
        Tagged0                      ,
        Ovld0                        ,
        Done0                        ,
        RunState0                    ,
        TrigState0                   ,
        IdleState0                   ,
        Stall                        ,
        FlashError                   ,
        Sync                         ,
        FeldStat                     ,
        FeldDcm                      ,
        FeldInPll                    ,
        FeldPll                      ,
        AdcOvld                      ,
        AdcDrop                      ,
        UserEvent2                   ,
        SchedDet                     ,
        RfFlashError                 ,

        /// <summary>
        /// Without its explicit value, this last member would follow RfFlashError (37) and become
        /// 38.
        /// </summary>
        S2C_User1 = 10,
    }

    [System.Flags]
    public
    enum DigitizerStatusBits : int
    {
    /// <summary>
    /// Declared out of bit order; the bits used are 1, 2, 13, 14, 20, 22 and 24–29.
    /// </summary>
    RfFlashBusy     = 1<<22,
    ABusBusy        = 1<<20,
    FlashBusy       = 1<<26,
    Meas0_0         = 1<<24,
    Meas0_1         = 1<<25,
    Meas1_0         = 1<<28,
    Meas1_1         = 1<<29,
    FeldStat        = 1<<2,
    Timer           = 1<<13,
    Stall           = 1<<14,
    RfShadowBusy    = 1<<27,
    SyncOutAssert   = 1<<1,
    }

    [System.Reflection.Obfuscation( Exclude=true )]
    internal enum StatusBF_Digitizer : int
    {
        /// <summary>
        /// Numbering starts at 1, so SlugShadowBusy is 1, SyncIn is 15, and no member is 0.
        /// </summary>
        SlugShadowBusy = 1,
        SlugFlashBusy,
        FlashBusy,
        ABusBusy,
        Meas1,
        Meas0,
        Stall,
        Timer,
        FeldIOClk_OOL,
        ABusClk_OOL,
        IODelayClk_OOL,
        DramClk_OOL,
        FeldStat,
        SyncOutAssert,
        SyncIn,
    }

    [System.Reflection.Obfuscation( Exclude=true )]
    internal enum Control2BF : int
    {
       MaxBandwidthMode,
       SPIClockSpeedDivider,
    }

    [System.Reflection.Obfuscation( Exclude=true )]
    internal enum ControlBF_Digitizer : int
    {
    /// <summary>
    /// Values start at 3, leaving 0–2 unnamed; ForceIdle1, ForceIdle0 and SyncAssert are 10, 11 and
    /// 12.
    /// </summary>
    JtagEnable       = 3,
    DisableTemp      = 4,
    RFFlashPageSize  = 5,
    RfFpgaSoftReset  = 6,
    RfFpgaHardReset  = 7,
    CtrlStreamFwrdEn = 8,
    Signal           = 9,
    ForceIdle1       = 10,
    ForceIdle0       = 11,
    SyncAssert       = 12,
    }

    [System.Reflection.Obfuscation( Exclude=true )]
    internal enum FastCapCtrlBF : int
    {
       OrMask,
       DblBuf,
       OutputHoldoff,
       Mode,
       Pack,
       ReadClr,
       Loop,
    }

    [System.Reflection.Obfuscation( Exclude=true )]
    public enum ErrorBF_Digitizer : int
    {
       /// <summary>
       /// Values 0–7 by position. FlashLocked (2) has no counterpart in DigitizerErrorBits.
       /// </summary>
       SlugFlashError,
       FlashError,
       FlashLocked,
       FeldDcm,
       FeldInPll,
       FeldPll,
       AdcOvld,
       AdcDrop,
    }

    [System.Reflection.Obfuscation( Exclude=true )]
    internal enum FeldsparMarkDelayBF : int
    {
       /// <summary>
       /// InMarkDelay is 0 and OutMarkDelay is 1, the reverse of their order in the baseband
       /// generator's FeldsparMarkDelayBF, where they are 2 and 1.
       /// </summary>
       InMarkDelay,
       OutMarkDelay,
    }

    public enum FftWindows : int
    {
        FFTFlatTop = 0,
        FFTGaussTop = 1,
        FFTUniform = 2,
        FFTHann = 3,
    }

    [System.Flags]
    [System.Reflection.Obfuscation( Exclude=true )]
    internal enum Marks : int
    {
        /// <summary>
        /// Flag values: Mark0 | Mark1 is 3, and None (0) sets neither.
        /// </summary>
        None = 0,
        Mark0 = 1,
        Mark1 = 2,
    }

    [System.Reflection.Obfuscation( Exclude=true )]
    internal enum MeasBlocksBF : int
    {
       Accumulate,
       Blocks,
       DataDelay,
    }

    [System.Reflection.Obfuscation( Exclude=true )]
    internal enum MeasCtrlBF : int
    {
       /// <summary>
       /// Eleven field identifiers numbered 0–10 by position; QShift is declared before IShift.
       /// </summary>
       QShift,
       IShift,
       TrigArmReq,
       MagTrigSlope,
       MagTrigMode,
       Continuous,
       Pack,
       FreeRun,
       PeriodEnable,
       Unsigned,
       TrigMode,
    }

    [System.Reflection.Obfuscation( Exclude=true )]
    internal enum MeasMagStretchBF : int
    {
       MagStretchState,
       MagStretch,
    }

    [System.Reflection.Obfuscation( Exclude=true )]
    internal enum MeasPeriodBF : int
    {
       MeasPeriod,
       PeriodMode,
    }

    [System.Reflection.Obfuscation( Exclude=true )]
    internal enum MuxStreamBF : int
    {
       /// <summary>
       /// Values 0–25 by position; FromFlash_ToProc2 is 25 despite the blank line before it. This
       /// internal enum shares its name with the baseband generator's public MuxStreamBF but not
       /// its numbering.
       /// </summary>
       FromADC_ToFeldA        ,
       FromFeldA_ToMeas0      ,
       FromMeas0_ToCap0       ,
       FromCap0_ToProc1       ,
       FromADC_ToFeldB        ,
       FromProc_ToFeldA       ,
       FromFeldB_ToMeas1      ,
       FromMeas1_ToCap1       ,
       FromCap1_ToProc2       ,
       FromFeldAMagSq_ToMeas0 ,
       FromFeldBMagSq_ToMeas1 ,
       FromFeldA_ToProc1      ,
       FromMeas0_ToProc2      ,
       FromProc_ToCap0        ,
       FromMeas0_ToFastCap    ,
       FromFastCap_ToProc1    ,
       FromADC_ToProc1        ,
       FromFeldB_ToProc2      ,
       FromADC_ToMeas0        ,
       FromProc_ToProc1       ,
       FromMeas0Ovld_ToCap0   ,
       FromMeas1Ovld_ToCap1   ,
       FromMeas0Ovld_ToFastCap,
       FromSpd_ToProc1        ,
       FromProc_ToCtrl        ,

       FromFlash_ToProc2      ,

    }

    public enum OutputDomains : int
    {
        Time = 0,
        Frequency = 1,
    }

    [System.Flags]
    public enum ReceiverCommand : int
    {
    /// <summary>
    /// Declared out of bit order, using bits 2, 6, 11, 13, 14 and 20. SyncAssert (1&lt;&lt;6) and
    /// UserEvent (1&lt;&lt;11) sit at different bits from SourceCommand's SyncAssert (1&lt;&lt;0)
    /// and UserEvent (1&lt;&lt;28).
    /// </summary>
    SyncAssert      = 1<<6,
    ForceSyncIdle0  = 1<<13,
    ForceSyncIdle1  = 1<<14,
    ReseedNoiseGen  = 1<<2,
    UserEvent       = 1<<11,
    Resume          = 1<<20,
    }

    [System.Flags]
    public enum ReceiverOptions : int
    {
        /// <summary>
        /// Flags: BypassFeldspar | BypassInputFilter is 3, and None (0) sets neither.
        /// </summary>
        None = 0,
        BypassFeldspar = 1,
        BypassInputFilter = 2,
    }

    [System.Reflection.Obfuscation( Exclude=true )]
    internal enum SchedCtrlBF : int
    {
       SchedModEnable,
       TrigTimeCap,
       SchedRst,
       SchedAction,
    }

    public enum ScheduleResetModes : int
    {
        None = 0,
        Trigger = 1,
        Sync = 2,
    }

    [System.Reflection.Obfuscation( Exclude=true )]
    internal enum SyncConfigBF : int
    {
       /// <summary>
       /// The same first six fields as the baseband generator's SyncConfigBF, numbered 0–5, without
       /// Clk100XorPhase.
       /// </summary>
       SyncMask,
       SyncIn,
       SyncOut,
       SyncConnection,
       ABusOutSel,
       Ref10Select,
    }

    [System.Reflection.Obfuscation( Exclude=true )]
    internal enum TagPushBF : int
    {
       Done,
       ToCapTag1,
       ToCapTag0,
       Address,
    }

    [System.Reflection.Obfuscation( Exclude=true )]
    internal enum TrigSel : int
    {
        /// <summary>
        /// Internal selector codes. The public TriggerSources numbers the same names differently:
        /// Trigger2 is 5 here and 2 there, and Adc is 3 here and 5 there. Casting one enum to the
        /// other therefore changes which source is meant.
        /// </summary>
        Off = 0,
        Trigger1 = 1,
        Sandbox = 2,
        Adc = 3,
        Schedule = 4,
        Trigger2 = 5,
        Immediate = 6,
        Trigger3 = 7,
        Trigger4 = 8,
    }

    public enum TriggerModes : int
    {
        PerStart = 0,
        PerCapture = 1,
        PerBlock = 2,
    }

    public enum TriggerSources : int
    {
        /// <summary>
        /// Auto, Magnitude, FrequencyMask, RFBurst, Fifo and External1 (7–12) have no counterpart
        /// in TrigSel. Likewise, TrigSel's Sandbox and Immediate have none here.
        /// </summary>
        Off = 0,
        Trigger1 = 1,
        Trigger2 = 2,
        Trigger3 = 3,
        Trigger4 = 4,
        Adc = 5,
        Schedule = 6,
        Auto = 7,
        Magnitude = 8,
        FrequencyMask = 9,
        RFBurst = 10,
        Fifo = 11,
        External1 = 12,
    }

    [System.Reflection.Obfuscation( Exclude=true )]
    internal enum MagTrigDelayBF : int
    {
       /// <summary>
       /// The Meas1 fields come first (0 and 1), followed by the Meas0 fields (2 and 3).
       /// </summary>
       Meas1PackDelay,
       Meas1TrigDelay,
       Meas0PackDelay,
       Meas0TrigDelay,
    }

    [System.Reflection.Obfuscation( Exclude=true )]
    internal enum MeasHistBF : int
    {
       Enable,
       Mode,
       Depth,
       PosI,
       PosQ,
       BitsI,
       BitsQ,
       BitsCnt,
    }

    [System.Reflection.Obfuscation( Exclude=true )]
    internal enum DramConfig0BF : int
    {
       /// <summary>
       /// DramConfig0BF through DramConfig4BF each number their fields from 0 by position; in this
       /// one, Reg is 18.
       /// </summary>
       RdCs1,
       RdCs0,
       WrCs1,
       WrCs0,
       RdWr,
       RdRd,
       WrWr,
       Mrd,
       AutoRef,
       TCyclSel,
       TCycl,
       Qoff,
       PwrDn,
       Term,
       Rdqs,
       Drv,
       Bt,
       Bl,
       Reg,
    }

    [System.Reflection.Obfuscation( Exclude=true )]
    internal enum DramConfig1BF : int
    {
       /// <summary>
       /// The lower-case names follow the same positional numbering, from bbits at 0 to rcd at 10.
       /// </summary>
       bbits,
       rbits,
       cbits,
       wtr,
       wr,
       al,
       cl,
       rtp,
       rp,
       rrd,
       rcd,
    }

    [System.Reflection.Obfuscation( Exclude=true )]
    internal enum DramConfig2BF : int
    {
       xsnr,
       rfc,
       refPer,
    }

    [System.Reflection.Obfuscation( Exclude=true )]
    internal enum DramConfig3BF : int
    {
       faw,
       ras,
       rc,
       startupDelay,
    }

    [System.Reflection.Obfuscation( Exclude=true )]
    internal enum DramConfig4BF : int
    {
       dllDisable,
       AltCfg,
       pwrDown,
       selfRefresh,
       init,
    }

    [System.Reflection.Obfuscation( Exclude=true )]
    internal enum DitherBF : int
    {
       Enable,
       LevelLarge,
       Rate,
    }

    [System.Reflection.Obfuscation( Exclude=true )]
    internal enum SchedModFracBF : int
    {
       SchedModFrac,
    }

    [System.Reflection.Obfuscation( Exclude=true )]
    internal enum FreqDomainCtrlBF : int
    {
       DeSel_I,
       DeClipEn_I,
       DeDly_I,
       DeSel_Q,
       DeClipEn_Q,
       DeDly_Q,
       FiltEn,
       MagSel,
       MuxSel,
       RstMrk1,
       RstMrk0,
    }

    [System.Reflection.Obfuscation( Exclude=true )]
    internal enum CapWrCtrlBF : int
    {
       /// <summary>
       /// OrMask and DblBuf are 2 and 4 here but 0 and 1 in FastCapCtrlBF; only Mode (3) lines up
       /// between the two.
       /// </summary>
       TagWrMask,
       WrMask,
       OrMask,
       Mode,
       DblBuf,
       Packing,
    }

    [System.Reflection.Obfuscation( Exclude=true )]
    internal enum CapRdCtrlBF : int
    {
       TagRdMask,
       RdMask,
       Offset,
       MultiCapture,
       AutoStart,
       ClearOnRead,
       Loop,
    }

    [System.Reflection.Obfuscation( Exclude=true )]
    internal enum CapRdAddrBF : int
    {
       Tag,
       RdAddr,
    }

    /// <summary>
    /// Specifies the bank of registers.
    /// </summary>
    [System.Reflection.Obfuscation( Exclude=true )]
    internal enum CarrierReg_Digitizer : int
    {
    /// <summary>
    /// Register indices run from Control (0) to Dma3Control4 (94) in declaration order. The Meas1
    /// block repeats the Meas0 block eight entries later (Meas0Period 15, Meas1Period 23). The Cap1
    /// block repeats Cap0 six entries later (Cap0RdCtrl 31, Cap1RdCtrl 37).
    /// </summary>
    Control = 0,
    MuxEnable,
    MuxPause,
    MuxFlow,
    CommandExt,
    CS_Timer,
    Resume,
    FeldsparMarkDelayA,
    FeldsparMarkDelayB,
    AdcCtrl,
    AdcTrigLevel,
    TrigHoldoff,
    TrigWait,
    Meas0Ctrl,
    Meas0BlockSize,
    Meas0Period,
    Meas0MagStretch,
    Meas0Blocks,
    Meas0Hist,
    Meas0HistInc,
    Meas0TrigDelay,
    Meas1Ctrl,
    Meas1BlockSize,
    Meas1Period,
    Meas1MagStretch,
    Meas1Blocks,
    Meas1Hist,
    Meas1HistInc,
    Meas1TrigDelay,
    SchedDet,
    SchedCtrl,
    Cap0RdCtrl,
    Cap0RdLen,
    Cap0RdAddr,
    Cap0WrCtrl,
    Cap0WrAddr,
    Cap0TagAddr,
    Cap1RdCtrl,
    Cap1RdLen,
    Cap1RdAddr,
    Cap1WrCtrl,
    Cap1WrAddr,
    Cap1TagAddr,
    FastCapOffset,
    FastCapLen,
    FastCapCtrl,
    DramConfig0,
    DramConfig1,
    DramConfig2,
    DramConfig3,
    DramConfig4,
    TagPush,
    AdcTrigStretch,
    SyncConfig,
    FreqDomainCoef0,
    FreqDomainCoef1,
    FreqDomainCoef2,
    FreqDomainCoef3,
    FreqDomainCtrl,
    SchedModulus,
    SchedModFrac,
    RfFlashLock,
    RfFlashCmd,
    Utility,
    ClockGen,
    Dither,
    ControlStreamForward,
    ILPCControlMeas0,
    ILPCControlMeas1,
    Control2,
    RfFlashSpiAddress,
    ControlStreamStatus0,
    ControlStreamStatus1,
    ControlStreamStatus2,
    ControlStreamStatus3,
    MagTrigDelay,
    AdcTrigAlign,
    Temperature,
    ClockGenRead,
    Meas0SampCount,
    Meas1SampCount,
    TrigTime0,
    TrigTime1,
    Error,
    ErrorMask,
    DmaComplete,
    DmaMask,
    DmaMaskSet,
    DmaMaskClear,
    Command2,
    Dma1Free,
    Dma2Count,
    Dma3Count,
    Dma2Control4,
    Dma3Control4,
    /// <summary>
    /// Aliases repeat existing values (CommandEx 4, Event 6, Error2 84). An implicit member placed
    /// after an alias takes the alias's value plus one, so a register added after Error2 without a
    /// value would get 85, the same as DmaComplete.
    /// </summary>
    CommandEx = CommandExt,
    Event = Resume,
    SlugFlashCmd = RfFlashCmd,
    TemperatureReg = Temperature,
    ClockGenReadback = ClockGenRead,
    Error2 = ErrorMask,
    }

    [System.Reflection.Obfuscation( Exclude=true )]
    internal enum CommandExtBF : int
    {
       /// <summary>
       /// Numbered 0–2 with the ABus reset first. StatusBF_Digitizer lists the matching out-of-lock
       /// fields with FeldIO first (9, 10, 11).
       /// </summary>
       ABusClk_reset,
       FeldIOClk_reset,
       IODelayClk_reset,
    }

    [System.Reflection.Obfuscation( Exclude=true )]
    internal enum ClockGenBF : int
    {
       Reg,
       Data,
    }

    [System.Reflection.Obfuscation( Exclude=true )]
    internal enum DmaCompleteBF : int
    {
       /// <summary>
       /// Numbered in reverse: Dma3 is 0 and Dma1 is 2.
       /// </summary>
       Dma3,
       Dma2,
       Dma1,
    }
}
