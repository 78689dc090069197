using System;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common
{
    /// <summary>
    /// Static helper that runs a client delegate on a background thread and reports through the
    /// static WorkerDone and WorkerException events. The events and the exit status are shared by
    /// every caller. Handlers stay attached until they are removed, and they see the notifications
    /// of every worker.
    /// </summary>
    internal class ThreadUtil
    {
        // define a wrapper class/delegate that will wrap around the client's delegate
        private delegate void DelegateWrapper(System.Delegate d, object[] args);

        // define an instance of our delegate
        private static DelegateWrapper wrapperInstance = new DelegateWrapper(InvokeWrappedDelegate);

        // declare a callback, which our wrapper method will call when the invoked delegate exits
        private static AsyncCallback wrapperDoneCallback = new AsyncCallback(WrapperDelegateDone);

        // declare an ExitStatus enum that the thread can use to tell us how it exited
        internal enum WorkerThreadCompletionStatus { NormalExit = 0, ExceptionExit }

        // private member variable that says how the thread terminated (normal or exception)
        private static WorkerThreadCompletionStatus mExitStatus;

        #region Delegate Definitions
        // declare a delegate that our clients can use to hook the Done notification
        internal delegate void WorkerDoneEventHandler(WorkerThreadCompletionStatus status);

        // declare a delegate that our clients can use to hook the WorkerException notification
        internal delegate void WorkerExceptionEventHandler(System.Exception ex);
        #endregion



        #region Event Declarations
        // declare an event that our Worker class can use to notify the client when it's done executing
        internal static event WorkerDoneEventHandler WorkerDone;

        // declare an event that our Worker class can use to notify the client when it throws an exception
        internal static event WorkerExceptionEventHandler WorkerException;
        #endregion

        /// <summary>
        /// Returns as soon as the work item is queued. The client delegate runs on a thread-pool
        /// thread, and WorkerDone is raised on that same thread right after the invocation, so
        /// handlers must not assume the caller's thread. Exceptions from the delegate never reach
        /// the caller because InvokeWrappedDelegate catches them. DynamicInvoke wraps them, so
        /// WorkerException receives a TargetInvocationException whose InnerException holds the
        /// original.
        /// </summary>
        internal static void RunWorker(System.Delegate d, params object[] args)
        {
            // dynamically invoke our delegate on a thread-pool thread (delegates have no BeginInvoke/EndInvoke on .NET Core),
            // then notify the client as WrapperDelegateDone does
            System.Threading.ThreadPool.QueueUserWorkItem(state => { InvokeWrappedDelegate(d, args); OnWorkerDone(mExitStatus); });
        }

        // subroutine that our DelegateWrapper delegate instance will invoke
        internal static void InvokeWrappedDelegate(System.Delegate d, params object[] args)
        {
            // dynamically invoke the delegate, and trap any exceptions that the client's delegate raises
            try
            {
                // we don't have an exception yet, so indicate a normal exit
                mExitStatus = WorkerThreadCompletionStatus.NormalExit;

                // invoke the client's delegate
                d.DynamicInvoke(args);
            }
            catch (Exception ex)
            {
                // set the ExitStatus flag to exit on exception
                mExitStatus = WorkerThreadCompletionStatus.ExceptionExit;

                // notify the client of the exception
                if (WorkerException != null)
                    OnWorkerException(ex);
            }
        }

        // private subroutine that our DelegateWrapper calls when it's done (so we can clean up and notify the client that we're done)
        private static void WrapperDelegateDone(IAsyncResult ar)
        {
            // call EndInvoke to clean up
            wrapperInstance.EndInvoke(ar);

            // close ar's WaitHandle member, since we don't need it anymore
            ar.AsyncWaitHandle.Close();

            // notify the client by raising our WorkerDone event
            OnWorkerDone(mExitStatus);
        }

        #region OnWorkerDone and OnWorkerException
        /// <summary>
        /// Subscribers are optional. With none attached nothing is raised and the status is
        /// dropped.
        /// </summary>
        private static void OnWorkerDone(WorkerThreadCompletionStatus exitStatus)
        {
            // raise our workerDone event
            if (WorkerDone != null) WorkerDone(exitStatus);
        }
        // OnWorkerException
        private static void OnWorkerException(System.Exception ex)
        {
            // raise our WorkerException event
            if (WorkerException != null) WorkerException(ex);
        }
        #endregion
    }
}
