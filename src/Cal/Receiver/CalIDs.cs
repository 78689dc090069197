namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    /// <summary>
    /// Calibration IDs of the receiver calibrations that carry a module-wide name; each is the calibration's
    /// slot in the receiver calibration collection (<see cref="CalIDs_Receiver"/>).
    /// </summary>
    public enum CalIDs
    {
        /// <summary>RF burst calibration.</summary>
        TRxModuleRFBurst = (int)CalIDs_Receiver.RfBurstCal,
        /// <summary>RF DANL calibration.</summary>
        TRxModuleRfDanlCal = (int)CalIDs_Receiver.RfDanlCalcIndex
    }

    /// <summary>
    /// Sequence numbers (<see cref="Common.AlignmentMethodAttribute.SequenceNumber"/>) of receiver alignments
    /// that run after the RF response alignments (sequence 5 to 14).
    /// </summary>
    public enum AlignSequencePriority : uint
    {
        /// <summary>RF burst alignment.</summary>
        RF_BURST = 15,
        /// <summary>RF DANL alignment.</summary>
        RF_DANL = 16
    }
}
