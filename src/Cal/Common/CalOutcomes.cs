/*
 * Declares the end states of an alignment run and the delegate types its events use. Each handler
 * takes the sender and an event-args object; the cancel handler takes plain EventArgs, which is
 * why System is imported.
 */
using System;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common
{
    public enum AlignDoneStatusEnum
    {
        NotRunning,
        Complete,
        Cancel,
        Error
    };

    public delegate void AlignmentDoneEventHandler(object sender, AlignDoneStatusEventArgs e);
    public delegate void StatusChangedEventHandler(object sender, StatusEventArgs e);
    public delegate void ProgressChangedEventHandler(object sender, ProgressEventArgs e);
    public delegate void AlignmentCancelledDelegateHandler(object sender, EventArgs e);

    public delegate void AlignmentExceptionEventHandler(object sender, AlignExceptionStatusEventArgs e);


}
