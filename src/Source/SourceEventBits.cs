using System;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Source {
    /// <summary>
    /// Flags over the 32-bit event register: values combine with | and are tested with &amp;.
    /// </summary>
    [Flags]
    public enum SourceEventBits {
        /// <summary>
        /// -1 sets all 32 bits, so All matches every event, including Error.
        /// </summary>
        All                  = -1,              /* All event bits */
        /// <summary>
        /// int.MinValue is bit 31 (0x80000000), which an Int32 hex literal cannot hold without a
        /// cast.
        /// </summary>
        Error                = int.MinValue,    /* Error event !EStat */
        SlugError            = 0x40000000,      /* Slug has an error */
        Trig1                = 0x20000000,      /* Trigger pattern 1 */
        Trig2                = 0x10000000,      /* Trigger pattern 2 */
        UserEvent            = 0x08000000,      /* User Event Input */
        Trig3                = 0x04000000,      /* Trigger pattern 3 */
        Trig4                = 0x02000000,      /* Trigger pattern 4 */
        UserEvent2           = 0x00400000,      /* User Event Input */
        AecStall             = 0x00100000,      /* AEC stall */
        FlashComplete        = 0x00040000,      
        RfFlashComplete      = 0x00020000,      
        ABusComplete         = 0x00010000,      
        FeldStat             = 0x00008000,      /* Clock DCM unlocked, PLL out of lock */
        Stall                = 0x00004000,      /* FIFO status */
        Timer                = 0x00002000,      /* BBG2.0 timers expired */
        User1                = 0x00001000,
        User0                = 0x00000800,
        Arm                  = 0x00000400,      /* AECE Arm Done */
        Pause                = 0x00000200,      /* AECE Pause Done */
        Stop                 = 0x00000100,      /* AECE Stop Done */
        Sync                 = 0x00000080,      /* BBG2.0 sync_module_event output */
        Idle                 = 0x00000040,      /* BBG2.0 idle state */
        Run                  = 0x00000020,      /* BBG2.0 running state */
        Trig                 = 0x00000010,      /* BBG2.0 trigger idle state */
        S2C_User1            = 0x00000008,      /* Backpack S2C User 1 */
        OverTemp             = 0x00000002,      /* BBG2.0 ot_module_event output */
        ALM0                 = 0x00000001,      /* BBG2.0 alm0_module_event output */
        /// <summary>
        /// These aliases add no bits of their own. Testing FlashCmdComplete is the same as testing
        /// FlashComplete, and ToString on a shared value may show either name.
        /// </summary>
        FlashCmdComplete     = FlashComplete,   /* names the event handlers use */
        SlugFlashCmdComplete = RfFlashComplete,
        TimerExpired         = Timer,
        Trig1TransitionDetected = Trig1,
        Trig2TransitionDetected = Trig2,
        Trig3TransitionDetected = Trig3,
        Trig4TransitionDetected = Trig4
    } 
}
