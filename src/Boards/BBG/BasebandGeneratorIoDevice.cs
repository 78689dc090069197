/*
 * Names the fields and selectable sources of the baseband generator's registers as enums. Most of
 * these enums give no explicit values, so each member's value is its position counted from 0.
 * Adding or reordering a member renumbers every member after it. MarkerMaskBF and SignalSources
 * instead spell out every value. Several names here also appear in the digitizer's enums or in
 * SourceStatus under other numbers, so casting a value from one enum to another changes its
 * meaning.
 */
using System.Threading;
using Agilent.MimeVia.ModuleDriver.Common.IO;
using Agilent.MimeVia.ModuleDriver.Interfaces;


namespace Agilent.MimeVia.ModuleDriver.TRxModule.Boards.BBG
{
    #region Register Definitions

    [System.Reflection.Obfuscation( Exclude=true )]
    internal enum MarkerMaskBF : int
    {
        /// <summary>
        /// Two parallel groups of 17: Mark0 and its sources take 0–16, and Mark1 with the same
        /// sources takes 17–33. Each Mark1 entry is therefore its Mark0 counterpart plus 17
        /// (Mark1_Trigger1 = 2 + 17 = 19).
        /// </summary>
        Mark0 = 0,
        Mark0_UserEvent = 1,
        Mark0_Trigger1 = 2,
        Mark0_SrcEnMark = 3,
        Mark0_PeriodicMark = 4,
        Mark0_DataMark0 = 5,
        Mark0_DataMark1 = 6,
        Mark0_DataMark2 = 7,
        Mark0_DataMark3 = 8,
        Mark0_FieldMark0 = 9,
        Mark0_FieldMark1 = 10,
        Mark0_FieldMark2 = 11,
        Mark0_FieldMark3 = 12,
        Mark0_SeqMark0 = 13,
        Mark0_SeqMark1 = 14,
        Mark0_SeqMark2 = 15,
        Mark0_SeqMark3 = 16,
        Mark1 = 17,
        Mark1_UserEvent = 18,
        Mark1_Trigger1 = 19,
        Mark1_SrcEnMark = 20,
        Mark1_PeriodicMark = 21,
        Mark1_DataMark0 = 22,
        Mark1_DataMark1 = 23,
        Mark1_DataMark2 = 24,
        Mark1_DataMark3 = 25,
        Mark1_FieldMark0 = 26,
        Mark1_FieldMark1 = 27,
        Mark1_FieldMark2 = 28,
        Mark1_FieldMark3 = 29,
        Mark1_SeqMark0 = 30,
        Mark1_SeqMark1 = 31,
        Mark1_SeqMark2 = 32,
        Mark1_SeqMark3 = 33,
    }

    [System.Reflection.Obfuscation( Exclude=true )]
    internal enum SyncConfigBF : int
    {
       /// <summary>
       /// Implicit values 0–6. Clk100XorPhase (6) has no counterpart in the digitizer's
       /// SyncConfigBF, which ends at Ref10Select (5).
       /// </summary>
       SyncMask,
       SyncIn                  ,
       SyncOut                 ,
       SyncConnection          ,
       ABusOutSel              ,
       Ref10Select             ,
       Clk100XorPhase          ,
    }

    [System.Reflection.Obfuscation( Exclude=true )]
    public enum ErrorBF_BBG : int
    {
       /// <summary>
       /// Values 0–18 in declaration order. PeakQ (10) comes before PeakI (11), and ComModeQ (12)
       /// before ComModeI (13).
       /// </summary>
       SlugFlashError,
       FlashError,
       FlashLocked,
       BlazeError             ,
       DacOvld                ,
       DacDrop                ,
       MrkErr                 ,
       FeldInPll              ,
       FeldDcm                ,
       FeldPll                ,
       PeakQ                  ,
       PeakI,
       ComModeQ               ,
       ComModeI               ,
       DacDcm                 ,
       RefAlignErr            ,
       DacAlignErr            ,
       DacPll                 ,
       AecOverFlow            ,
    }

    [System.Reflection.Obfuscation( Exclude=true )]
    public enum EventBF_BBG : int
    {
        /// <summary>
        /// Values 0–29 in declaration order. Trig4 through Trig1 run downward, so Trig4 is 10 and
        /// Trig1 is 13.
        /// </summary>
        SlugError                    ,
        Error                        ,
        SlugFlashComplete            ,
        ABusComplete                 ,
        FlashComplete                ,
        UserEvent                    ,
        Timer                        ,
        Timer2                       ,
        Timer3                       ,
        Timer4                       ,
        Trig4                        ,
        Trig3                        ,
        Trig2                        ,
        Trig1                        ,
        SyncTrig                     ,
        SyncRun                      ,
        SyncIdle                     ,
        Sync                         ,
        Stop                         ,
        Pause                        ,
        Arm                          ,
        User0                        ,
        User1                        ,
        Stall                        ,
        FeldStat                     ,
        AecStall                     ,
        UserEvent2                   ,
        S2C_User1                    ,
        OverTemp                     ,
        ALM0                         ,
    }

    [System.Reflection.Obfuscation( Exclude=true )]
    internal enum TriggerStaticBF : int
    {
       /// <summary>
       /// Level and enable alternate for each trigger, so LevelN is 2N and EnableN is 2N+1 (Enable2
       /// = 5).
       /// </summary>
       Level0,
       Enable0,
       Level1,
       Enable1,
       Level2,
       Enable2,
       Level3,
       Enable3,
    }

    [System.Reflection.Obfuscation( Exclude=true )]
    internal enum SyncControlBF : int
    {
        AutoStart,
        Continuous,
        QueueFall,
        TrigSource,
        TrigEn,
        RefAlignSel,
        RefAlignMrk,
        DacAlignSel,
        TrigConfig,
        TrigEdge,
        QueueTrig,
        StallDelay,
        DelayLoad,
    }

    [System.Reflection.Obfuscation( Exclude=true )]
    internal enum TriggerDelayBF : int
    {
        DelayEnabled,
        DelayCount,
    }

    [System.Reflection.Obfuscation( Exclude=true )]
    internal enum SymbolMapControlBF : int
    {
      SymbolMask,
      MapSelectMask,
    }

    [System.Reflection.Obfuscation( Exclude=true )]
    internal enum LedBlinkBF : int
    {
        BlinkDuration,
        BlinkEnable,
    }

    [System.Reflection.Obfuscation( Exclude=true )]
    public enum StatusBF_BBG : int
    {
        /// <summary>
        /// Trig, Run, Idle and Sync take 9–12 here, whereas SourceStatus uses bits 4–7 for the same
        /// names, so the two enums are not interchangeable.
        /// </summary>
        SlugPresent,
        SlugShadowBusy,
        SlugFlashBusy,
        FlashBusy,
        ABusBusy,
        FeldClkLock,
        FeldCClkLock,
        FeldDRLock,
        FpgaDRLock,
        Trig,
        Run,
        Idle,
        Sync,
        Stop,
        Pause,
        Arm,
        Timer,
        Stall,
        FeldStatus,
        AecStall,
        DramCalDone,
        DramInitDone,
        DramInit,
        DacOvldChanged,
    }

    [System.Reflection.Obfuscation( Exclude=true )]
    public enum MuxStreamBF : int
    {
       /// <summary>
       /// Values 0–13. The digitizer's MuxStreamBF is a separate internal enum with its own
       /// numbering, so which one the shared name refers to depends only on the namespace.
       /// </summary>
       FromProc2_ToCtrl       ,
       FromProc1_ToDram       ,
       FromArb_ToFeldA        ,
       FromFeldA_ToDac        ,
       FromFade_ToFeldC       ,
       FromDram_ToProc        ,
       FromFeldA_ToProc       ,
       FromFeldB_ToProc       ,
       FromArb_ToProc         ,
       FromProc1_ToFeldA      ,
       FromProc1_ToFeldB      ,
       FromProc1_ToFade       ,
       FromFlash_ToProc       ,
       FromSpd_ToProc         ,

    }

    [System.Reflection.Obfuscation( Exclude=true )]
    internal enum SignalSelect0BF : int
    {
        /// <summary>
        /// Both signal-select enums take 0–3 by position.
        /// </summary>
        User0                        ,
        User1                        ,
        Stop                         ,
        Pause                        ,
    }

    [System.Reflection.Obfuscation( Exclude=true )]
    internal enum SignalSelect1BF : int
    {
        BurstMark,
        Arm,
        ArbReset,
        SeqAdvance,
    }

    [System.Reflection.Obfuscation( Exclude=true )]
    internal enum FeldsparMarkDelayBF : int
    {
       /// <summary>
       /// InMarkDelay is 2 here but 0 in the digitizer's FeldsparMarkDelayBF, which has no Scaling
       /// field.
       /// </summary>
       Scaling,
       OutMarkDelay,
       InMarkDelay,
    }

    [System.Reflection.Obfuscation( Exclude=true )]
    internal enum FeldsparPLLBF : int
    {
       CntLmt,
       JitLmt,
       Href,
       LResetN,
       P,
       Z,
       Bypass,
       Hdiv,
       RSEL_NODIV,
       EnArst,
       En,
    }

    #endregion

    public enum SignalSources : int
    {
        /// <summary>
        /// Explicit selector values 0–20. The marker sources follow Off in the same order as in
        /// MarkerMaskBF, but Trigger1 moves to 16. As a result, every entry from SrcEnMark onward
        /// is one lower than its Mark0 counterpart (SrcEnMark is 2 here, Mark0_SrcEnMark is 3).
        /// </summary>
        Off = 0,
        UserEvent = 1,
        SrcEnMark = 2,
        PeriodicMark = 3,
        DataMark0 = 4,
        DataMark1 = 5,
        DataMark2 = 6,
        DataMark3 = 7,
        FieldMark0 = 8,
        FieldMark1 = 9,
        FieldMark2 = 10,
        FieldMark3 = 11,
        SeqMark0 = 12,
        SeqMark1 = 13,
        SeqMark2 = 14,
        SeqMark3 = 15,
        Trigger1 = 16,
        Trigger2 = 17,
        /// <summary>
        /// TimerExpired (18) sits between Trigger2 (17) and Trigger3 (19), so the four triggers do
        /// not form one contiguous range.
        /// </summary>
        TimerExpired = 18,
        Trigger3 = 19,
        Trigger4 = 20,
    }
}
