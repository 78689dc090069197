namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common
{
    /// <summary>
    /// The order in which alignments run.
    /// </summary>
    public static class AlignSequence
    {
        /// <summary>
        /// Sequence numbers (<see cref="AlignmentMethodAttribute.SequenceNumber"/>) for alignments that have
        /// no fixed place: HIGH runs before the numbered alignments, LOW after them.
        /// </summary>
        public enum AlignPriority : uint
        {
            /// <summary>Runs first.</summary>
            HIGH = 1,
            /// <summary>Runs last.</summary>
            LOW = 100
        }
    }
}
