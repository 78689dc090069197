using System;
using System.Collections.Generic;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common
{
    /// <summary>
    /// The calibration system of a transceiver: lists and runs its alignments and reports their progress.
    /// </summary>
    public interface ICalibration
    {
        /// <summary>
        /// Gets the alignment names from the calibration system.
        /// </summary>
        IEnumerable<AlignmentInfo> GetAlignmentNames();

        /// <summary>
        /// Runs a specific alignment.
        /// </summary>
        /// <param name="alignmentID">The specific alignment to run</param>
        /// <param name="setup">The hardware setup to align with</param>
        void RunAlignment(int alignmentID, int setup);

        /// <summary>
        /// Cancels the running alignment.
        /// </summary>
        void CancelAlignment();

        /// <summary>
        /// Gets the alignment result data for the given alignment.
        /// </summary>
        IEnumerable<T> QueryData<T>(int alignmentId);

        /// <summary>
        /// Raised when an alignment is done.
        /// </summary>
        event EventHandler<AlignDoneStatusEventArgs> AlignmentCompleted;

        /// <summary>
        /// Raised when a validation is done.
        /// </summary>
        event EventHandler<AlignDoneStatusEventArgs> ValidationCompleted;

        /// <summary>
        /// Raised with alignment status messages.
        /// </summary>
        event EventHandler<StatusEventArgs> AlignmentStatus;

        /// <summary>
        /// Raised with alignment progress.
        /// </summary>
        event EventHandler<ProgressEventArgs> AlignmentProgress;

        /// <summary>
        /// Raised when an alignment throws.
        /// </summary>
        event EventHandler<AlignExceptionStatusEventArgs> AlignmentException;
    }
}
