using System;
using System.Windows.Threading;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using Agilent.MimeVia.ModuleDriver.TRxModule.Common;
using Agilent.MimeVia.ModuleDriver.TRxModule.Receiver;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common
{
    /*=========================================================================

    TRxAdjuster Execution Manager Class

    Provide the specification for alignment execution control methods and events

    =======================================================================	*/
    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    public class AlignMgr
    {
        #region Nested Public Types

        /// <summary>
        /// Delegate producting the code which performs the actual alignment procedures
        /// </summary>
        public delegate void AlignmentMethodDelegate(AlignMgr exec, object[] resources, AlignmentOptionsBase options, AlignDoneStatusEventArgs e);

        /// <summary>
        /// Receives the objects passed to ReportAlignmentResults, as one array.
        /// </summary>
        public delegate void AlignmentResultsDelegate(object[] results);

        public delegate void DataTabDelegate(object parameter);

        public delegate void GraphBoxDelegate(object parameter);

        public delegate void RunAlignmentDelegate(object sender, AlignDoneStatusEventArgs e);

        #endregion

        #region Private Data

        bool m_bAlignmentRunning;

        Exception m_WorkerException;

        AlignDoneStatusEventArgs m_DoneStatusEventArgs;

        #endregion

        #region Private Static Data

        /// <summary>
        /// Instance of AlignHandler
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        private static AlignMgr mInstance;

        #endregion

        #region Public Events

        /// <summary>
        /// Alignment Status reporter
        /// </summary>
        internal event ProgressChangedEventHandler ProgressChanged;

        /// <summary>
        /// Alignment Status reporter
        /// </summary>
        internal event StatusChangedEventHandler StatusChanged;

        /// <summary>
        /// Alignment Cancelled reporter
        /// </summary>
        internal event AlignmentCancelledDelegateHandler AlignmentCancelled;

        /// <summary>
        /// Alignment Done reporter
        /// </summary>
        internal event AlignmentDoneEventHandler AlignmentDone;

        /// <summary>
        /// Alignment Exception reporter
        /// </summary>
        internal event AlignmentExceptionEventHandler AlignmentException;

        #endregion

        #region Public Properties

        /// <summary>
        /// Delegate referencing the run alignment method
        /// </summary>
        public AlignmentMethodDelegate AlignmentMethod { get; set; }

        /// <summary>
        /// Alignment Resources
        /// The resources which are passed into the AlignmentMethod
        /// </summary>
        public object[] AlignmentResources { get; set; }

        /// <summary>
        /// Alignment options which are passed into the AlignmentMethod
        /// </summary>
        public AlignmentOptionsBase AlignmentOptions { get; set; }

        /// <summary>
        /// Interface for external platform's power measurement method 
        /// </summary>
        public PowerMeasDelegate PowerMeasMethod { get; set; }

        /// <summary>
        /// Interface for external platform's power measurement method 
        /// for TRX module
        /// </summary>
        public RcvrPowerMeasDelegate RcvrPowerMeasMethod { get; set; }

        /// <summary>
        /// Interface for external platform's IQ Capture method 
        /// </summary>
        public IQCaptureMeasDelegate IQCaptureMeasMethod { get; set; }

        /// <summary>
        /// Interface for external platform's IQ Max Sample Rate method 
        /// </summary>
        public MaxSampleRateDelegate MaxSampleRateMethod { get; set; }

        /// <summary>
        /// Method defined to report alignment progress
        /// </summary>
        public ProgressChangedEventHandler ReportProgressMethod { get; set; }

        /// <summary>
        /// Method defined to report alignment status
        /// </summary>
        public StatusChangedEventHandler ReportStatusMethod { get; set; }

        /// <summary>
        /// Method defined to report alignment cancelled
        /// </summary>
        public AlignmentCancelledDelegateHandler ReportAlignmentCancelledMethod { get; set; }

        /// <summary>
        /// Method defined to report alignment done
        /// </summary>
        public AlignmentDoneEventHandler ReportAlignmentDoneMethod { get; set; }

        /// <summary>
        /// Method defined to report alignment exception
        /// </summary>
        public AlignmentExceptionEventHandler ReportAlignmentExceptionMethod { get; set; }

        /// <summary>
        /// Read-only property
        /// Queries whether cancellation is pending when true, the alignment process
        /// is ongoing, executes and/or validates.
        /// </summary>
        public bool CancellationPending { get; private set; }

        /// <summary>
        /// Method defined to report alignment results
        /// </summary>
        public AlignmentResultsDelegate ReportAlignmentResultsMethod { get; set; }

        /// <summary>
        /// A dispatcher to the windows UI thread, allowing updates to controls
        /// </summary>
        public Dispatcher GraphBoxDispatcher { get; set; }

        /// <summary>
        /// Method defined to report alignment results
        /// </summary>
        public GraphBoxDelegate GraphBoxSetupMethod { get; set; }

        /// <summary>
        /// Method defined to report alignment results
        /// </summary>
        public GraphBoxDelegate GraphBoxAddSeriesMethod { get; set; }

        /// <summary>
        /// Method defined to report alignment results
        /// </summary>
        public GraphBoxDelegate GraphBoxRenderMethod { get; set; }

        /// <summary>
        /// A dispatcher to the windows UI thread, allowing updates to controls
        /// </summary>
        public Dispatcher DataTabDispatcher { get; set; }

        /// <summary>
        /// Method defined to report alignment results
        /// </summary>
        public DataTabDelegate DataTabUpdateMethod { get; set; }
        #endregion

        #region Constructor

        /// <summary>
        /// The constructor is private, so the only instance is the one handed out by
        /// GetAlignMgrInstance.
        /// </summary>
        private AlignMgr() { }

        #endregion

        #region Public Static Members

        /// <summary>
        /// Static property GetInstance
        /// Provides access to the one and only instance of the AlignExecManager class.
        /// </summary>
        public static AlignMgr GetAlignMgrInstance
        {
            get
            {
                // The instance is created on first access and reused afterwards, so all property
                // settings persist between alignments.
                if (mInstance == null)
                {
                    mInstance = new AlignMgr();
                }

                return mInstance;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Start the alignment by its own worker thread
        /// </summary>
        public void StartAlignment()
        {
            StartAlignment(false, null);
        }

        /// <summary>
        /// Start the alignment by its own worker thread
        /// </summary>
        public void StartAlignment(bool inSynchronous, AlignDoneStatusEventArgs doneArgs)
        {
            // The flag is reset before any check, even when this call then throws.
            CancellationPending = false;

            if (AlignmentMethod != null)
            {
                // Only one alignment at a time. The flag is cleared by the worker done handler, or
                // directly on the synchronous path.
                if (m_bAlignmentRunning == false)
                {
                    m_bAlignmentRunning = true;
                    m_WorkerException = null;

                    if (ReportStatusMethod != null)
                    {
                        // Removing before adding keeps each report handler attached exactly once,
                        // however often StartAlignment is called.
                        StatusChanged -= ReportStatusMethod;
                        StatusChanged += ReportStatusMethod;
                    }

                    if (ReportProgressMethod != null)
                    {
                        ProgressChanged -= ReportProgressMethod;
                        ProgressChanged += ReportProgressMethod;
                    }

                    if (ReportAlignmentCancelledMethod != null)
                    {
                        AlignmentCancelled -= ReportAlignmentCancelledMethod;
                        AlignmentCancelled += ReportAlignmentCancelledMethod;
                    }

                    if (ReportAlignmentExceptionMethod != null)
                    {
                        AlignmentException -= ReportAlignmentExceptionMethod;
                        AlignmentException += ReportAlignmentExceptionMethod;
                    }

                    if (ReportAlignmentDoneMethod != null)
                    {
                        AlignmentDone -= ReportAlignmentDoneMethod;
                        AlignmentDone += ReportAlignmentDoneMethod;
                    }

                    // The status starts as NotRunning so that AlignmentDoneMethod can tell whether
                    // the alignment method set a status itself. A caller-supplied args object is
                    // reused and its status overwritten.
                    if (doneArgs == null)
                    {
                        m_DoneStatusEventArgs = new AlignDoneStatusEventArgs(AlignDoneStatusEnum.NotRunning);
                    }
                    else
                    {
                        m_DoneStatusEventArgs = doneArgs;
                        m_DoneStatusEventArgs.Status = AlignDoneStatusEnum.NotRunning;
                    }

                    // Removing before adding keeps a single subscription to the ThreadUtil events
                    // across repeated starts.
                    ThreadUtil.WorkerDone -= AlignmentWorkerDoneMethod;
                    ThreadUtil.WorkerDone += AlignmentWorkerDoneMethod;
                    ThreadUtil.WorkerException -= AlignmentWorkerExceptionMethod;
                    ThreadUtil.WorkerException += AlignmentWorkerExceptionMethod;

                    // The synchronous path runs the method on the calling thread, then clears the
                    // running flag and reports completion directly. The WorkerException handler
                    // stays attached until the next start replaces it.
                    if (inSynchronous)
                    {
                        ThreadUtil.InvokeWrappedDelegate(AlignmentMethod, this, AlignmentResources, AlignmentOptions, m_DoneStatusEventArgs);
                        m_bAlignmentRunning = false;
                        AlignmentDoneMethod();
                    }
                    else
                    {
                        // This returns at once. Completion is reported through
                        // AlignmentWorkerDoneMethod when ThreadUtil raises WorkerDone.
                        ThreadUtil.RunWorker(this.AlignmentMethod, this, this.AlignmentResources, this.AlignmentOptions, this.m_DoneStatusEventArgs);
                    }
                }
                else
                {
                    throw new Exception("An alignment method is already running.");
                }
            }
            else
            {
                // The call throws before any handler is attached or any status object is created.
                m_bAlignmentRunning = false;
                throw new Exception("An alignment method must be set: Property AlignmentMethod.");
            }
        }

        /// <summary>
        /// Cancel the alignment progress and wait for copies of task threads to finish.
        /// </summary>
        public void CancelAlignment()
        {
            if (m_bAlignmentRunning)
            {
                // This only raises the flag and returns at once. Nothing stops unless the
                // alignment method polls CancellationPending. When no alignment is running, the
                // call has no effect.
                CancellationPending = true;
            }
        }

        /// <summary>
        /// Report Alignment Status
        /// Called periodically during alignments to keep alignment status message up to date with current alignment
        /// </summary>
        /// <param name="cal">The cal for which we're reporting the status</param>
        /// <param name="status">Current status of alignment</param>
        public void ReportStatus(BaseCal cal, string status)
        {
	        // Automatically start the status line with the ref point name if there is one.
	        string fullStatus = cal.Name + ": " + status;

	        // cal must not be null, because its Name prefixes the message. The delegate is called
	        // on the caller's thread, not through a dispatcher.
	        if (this.ReportStatusMethod != null)
	        {
		        StatusEventArgs statusArgs = new StatusEventArgs(fullStatus);
		        this.ReportStatusMethod(this, statusArgs);
	        }
        }

        /// <summary>
        /// Report Alignment Progress
        /// Called periodically during alignments to keep alignment progress bar up to date with current alignment
        /// </summary>
        /// <param name="percentProgress">
        /// Percent progress that the alignment is currently at, between 0 and 100;
        /// </param>
        public void ReportProgress(int percentProgress)
        {
	        // The percentage is passed on as given, without clamping to 0..100.
	        if (this.ReportProgressMethod != null)
	        {
		        ProgressEventArgs args = new ProgressEventArgs(percentProgress);
		        this.ReportProgressMethod(this, args);
	        }
        }
        #endregion

        #region Validation Codelogic helpers

        /// <summary>
        /// Setup Graphbox
        /// Setup the graph box to have the right shape (type and scales)
        /// This information is derived from the alignment itself
        /// </summary>
        internal void SetupGraphBox(object parameter)
        {
            // Nothing happens unless both the setup method and the dispatcher are set.
            // Dispatcher.Invoke waits until the UI thread has run the call.
            if (GraphBoxSetupMethod != null)
            {
                if (GraphBoxDispatcher != null)
                {
                    GraphBoxDispatcher.Invoke(new GraphBoxDelegate(GraphBoxSetupMethod), new object[] { parameter });
                }
            }
        }

        /// <summary>
        /// Add Series to GraphBox
        /// Add a traces to a graphbox when the validation methods produce instances of table and
        /// we are doing automatic graphics derivation.
        /// </summary>
        internal void AddSeriesToGraphBox(object parameter)
        {
            // This needs both the add-series method and the dispatcher. The call blocks until the
            // UI thread has run it.
            if (GraphBoxAddSeriesMethod != null)
            {
                if (GraphBoxDispatcher != null)
                {
                    GraphBoxDispatcher.Invoke(new GraphBoxDelegate(GraphBoxAddSeriesMethod), new object[] { parameter });
                }
            }
        }

        /// <summary>
        /// Render Graphics
        /// Close the graph box and show it to the user
        /// </summary>
        internal void RenderGraphics(object parameter)
        {
            // This needs both the render method and the dispatcher. The call blocks until the UI
            // thread has run it.
            if (GraphBoxRenderMethod != null)
            {
                if (GraphBoxDispatcher != null)
                {
                    GraphBoxDispatcher.Invoke(new GraphBoxDelegate(GraphBoxRenderMethod), new object[] { parameter });
                }
            }
        }

        /// <summary>
        /// Update the Datatab
        /// Update the Datatab on the UI with validation results.
        /// It should be called often for any significant
        /// validation step.
        /// </summary>
        /// <param name="cal">The cal for which the data tab is updated</param>
        /// <param name="level">Filter level of this message</param>
        /// <param name="rowStrings">Strings shown on the data tab</param>
        internal void UpdateDataTab(BaseCal cal, StatusMessageFilterLevels level, params string[] rowStrings)
        {
            // A message is shown only when its level is numerically at or below the configured
            // filter level. With no options nothing is shown.
            if ((cal.AlignOptions != null)
             && ((int)cal.AlignOptions.StatusMessageFilterLevel - (int)level >= 0))
            {
                // The first row string becomes the status line, so at least one string must be
                // passed.
                ReportStatus(cal, rowStrings[0]);

                // Now all the data built up, gather entire string of the names and data, and send
                // it to the alignment window.
                if (DataTabUpdateMethod != null && DataTabDispatcher != null)
                {
	                // The string array is wrapped so that Invoke passes it as the single delegate
	                // argument. Unwrapped, a string[] would be spread into separate arguments.
	                DataTabDispatcher.Invoke(new DataTabDelegate(DataTabUpdateMethod), new object[] { rowStrings });
                }
            }
        }

        internal void ReportAlignmentResults(params object[] results)
        {
	        // Results are dropped when no results method is set.
	        if (ReportAlignmentResultsMethod != null)
	        {
		        ReportAlignmentResultsMethod(results);
	        }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Handling of alignment results produced by the alignment worker thread
        /// </summary>
        void AlignmentDoneMethod()
        {
            // Cancellation is reported first. A worker exception that follows still turns the
            // final status into Error.
            if (m_DoneStatusEventArgs.Status == AlignDoneStatusEnum.Cancel && AlignmentCancelled != null)
            {
                AlignmentCancelled(this, new EventArgs());
            }

            // The message comes from the inner exception, so the stored worker exception must
            // carry an InnerException.
            if (m_WorkerException != null)
            {
                m_DoneStatusEventArgs.Status = AlignDoneStatusEnum.Error;
                if (AlignmentException != null)
                {
                    new AlignExceptionStatusEventArgs(m_WorkerException.InnerException.Message);
                    AlignmentException(this, new AlignExceptionStatusEventArgs(m_WorkerException.InnerException.Message));
                }
            }

            // Complete is set only when neither the alignment method nor an exception changed the
            // status.
            if (m_DoneStatusEventArgs.Status == AlignDoneStatusEnum.NotRunning)
            {
                m_DoneStatusEventArgs.Status = AlignDoneStatusEnum.Complete;
            }

            // AlignmentDone is raised before the report handlers are detached, so subscribers
            // receive this run's done event. The next StartAlignment attaches them again.
            if (AlignmentDone != null)
            {
                AlignmentDone(this, m_DoneStatusEventArgs);
            }

            ThreadUtil.WorkerDone -= AlignmentWorkerDoneMethod;

            if (ReportStatusMethod != null)
            {
                StatusChanged -= ReportStatusMethod;
            }

            if (ReportProgressMethod != null)
            {
                ProgressChanged -= ReportProgressMethod;
            }

            if (ReportAlignmentCancelledMethod != null)
            {
                AlignmentCancelled -= ReportAlignmentCancelledMethod;
            }

            if (ReportAlignmentExceptionMethod != null)
            {
                AlignmentException -= ReportAlignmentExceptionMethod;
            }

            if (ReportAlignmentDoneMethod != null)
            {
                AlignmentDone -= ReportAlignmentDoneMethod;
            }
        }

        /// <summary>
        /// Alignment worker method
        /// </summary>
        void AlignmentWorkerDoneMethod(ThreadUtil.WorkerThreadCompletionStatus exitStatus)
        {
            // The running flag is cleared before the done handlers run, so a handler may start
            // another alignment.
            m_bAlignmentRunning = false;
            ThreadUtil.WorkerDone -= AlignmentWorkerDoneMethod;
            ThreadUtil.WorkerException -= AlignmentWorkerExceptionMethod;
            AlignmentDoneMethod();
        }

        /// <summary>
        /// Alignment worker exception method
        /// </summary>
        /// <param name="ex">Exception object</param>
        void AlignmentWorkerExceptionMethod(Exception ex)
        {
            // The exception is only stored here. It is reported when WorkerDone arrives, so it has
            // to be raised before that event.
            m_WorkerException = ex;
        }

        #endregion

    }

    /*=========================================================================

    AlignDoneStatusEventArgs class

    class to provide arguments that inform the application if the alignment
    completed successfully.

    =======================================================================	*/
    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    public class AlignDoneStatusEventArgs : EventArgs
    {
        #region Constructors

        /// <summary>
        /// Constructor 
        /// </summary>
        internal AlignDoneStatusEventArgs(AlignDoneStatusEnum status, string errorMessage) { Status = status; Message = errorMessage; }

        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="status">AlignDoneStatusEnum value</param>
        internal AlignDoneStatusEventArgs(AlignDoneStatusEnum status) { Status = status; Message = string.Empty; }

        #endregion

        #region Properties

        /// <summary>
        /// Status
        /// </summary>
        public AlignDoneStatusEnum Status { get; internal set; }

        /// <summary>
        /// Message
        /// </summary>
        public string Message { get; internal set; }

        /// <summary>
        /// Stored
        /// </summary>
        public bool Stored { get; internal set; }

        #endregion

    }

}
