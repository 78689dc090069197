/*
 * Gives each source error condition its own single-bit value, so several conditions can share one
 * status word and each can be tested with a mask.
 */
namespace Agilent.MimeVia.ModuleDriver.TRxModule.Source {
    /// <summary>
    /// The values are not contiguous, and 0x08000 and 0x02000 are among the unused bits.
    /// </summary>
    public enum SourceErrorBits {
        RfFlashError                        = 0x20000,
        AecOverflow                         = 0x10000,
        DacAlignErr                         = 0x04000,
        DacDcm                              = 0x01000,          
        FlashErr                            = 0x00800,
        FeldPll                             = 0x00040,
        FeldDcm                             = 0x00020,
        FeldInPll                           = 0x00010,
        MrkErr                              = 0x00008,
        DacDrop                             = 0x00004, 
        DacOvld                             = 0x00002
    }
}
