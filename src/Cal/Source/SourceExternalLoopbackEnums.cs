namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Source
{
    /// <summary>
    /// The order in which the source alignments run (the sequence number of their AlignmentMethod),
    /// one after the calibration's ID as the other source alignments do.
    /// </summary>
    public enum AlignSequenceOrder : uint
    {
        TxVcoTuning = 2,
        SourceOffset = 8,
        AttLoopback = 9,
        /// <summary>
        /// Sequence numbers order the alignments, so the external loopback (10) runs after the
        /// source offset (8) and attenuator loopback (9) alignments.
        /// </summary>
        SourceExternalLoopback = 10
    }

    /// <summary>
    /// Positions of the modules in the resources handed to an alignment method.
    /// </summary>
    public enum Adapter4RxTxModule
    {
        ReceiverModuleIndex = 0,
        /// <summary>
        /// Align casts resources at these positions, so callers must put the receiver first and the
        /// source second.
        /// </summary>
        SourceModuleIndex = 1
    }

    /// <summary>
    /// Rows of the RF response calibration's source frequency index table (SRC_FREQUENCY_INDEX).
    /// </summary>
    public enum Adapter4FrequencyDomain
    {
        /// <summary>Hardware band row; -1 marks the end of the used frequency points.</summary>
        FrequencyIndicator4Effect = 0
    }

    /// <summary>
    /// Layout of the external loopback calibration data: the offset table holds four rows
    /// (high power set/measured, low power set/measured) for each port path; the frequency is
    /// row 2 of the source frequency index table.
    /// </summary>
    public enum Adapter4CalSequence
    {
        Path4Effect = 0,
        Frequency2Effect = 2,
        /// <summary>
        /// Eight rows at four per port path cover two port paths.
        /// </summary>
        PathNumber = 8
    }
}
