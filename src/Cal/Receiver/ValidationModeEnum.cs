using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    /// <summary>
    /// Values of <see cref="AlignmentOptionsBase.ValidationMode"/> (a double) as the RF response alignments use them.
    /// </summary>
    public static class ValidationModeEnum
    {
        /// <summary>No validation: the alignment measures and stores new data.</summary>
        public const double Normal = (double)ValidationModes.None;

        /// <summary>Quick validation: the RF response alignments are skipped.</summary>
        public const double Verification = (double)ValidationModes.Quick;
    }
}
