/*
 * Connects the public calibration interface to the receiver and source modules, and defines the
 * generic base for per-module calibration model collections. Calibration looks up an alignment by
 * ID in the receiver's model collection first and then in the source's, and runs a match through
 * that collection. It relays progress, status, completion, validation and exception notifications
 * to subscribers, with itself as the sender. CalModelCollection<T> takes an enum whose values are
 * the module's cal model IDs, checks that they run 0, 1, 2 and so on without gaps, and sizes its
 * per-ID arrays to that count, so each ID doubles as an array index.
 */
using System;
using System.Collections.Generic;
using Agilent.ModularInstruments;
using Agilent.ModularInstruments.Source;
using Agilent.ModularInstruments.Core.Utility;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;
using Agilent.MimeVia.ModuleDriver.TRxModule.Receiver;
using Agilent.MimeVia.ModuleDriver.TRxModule.Source;
using Agilent.ModularInstruments.Core.Module;
using Agilent.MimeVia.ModuleDriver.TRxModule.Common;
using Agilent.ModularInstruments.Core.Flash;
using System.Linq;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common
{
    public class Calibration : ICalibration
    {
        /// <summary>
        /// Guards only the read of each event's delegate field; handlers are invoked after the lock
        /// is released, so they never run while it is held.
        /// </summary>
        private readonly object eventLock = new object();

        #region Properties

        public PowerMeasDelegate PowerMeasMethod { get; set; }

        public RcvrPowerMeasDelegate RcvrPowerMeasMethod { get; set; }

        public IQCaptureMeasDelegate IQCaptureMethod { get; set; }
        
        /// <summary>
        /// Reference to the primary engine
        /// </summary>
        internal ReceiverModule ResourceReceiverModule { get; set; }

        /// <summary>
        /// Reference to the secondary or utilitt engine
        /// </summary>
        internal SourceModule ResourceSourceModule { get; set; }

        /// <summary>
        /// Reference to the source
        /// </summary>
        internal ISource ResourceReference { get; set; }
        #endregion

        #region Ctor

        /// <summary>
        /// Neither module is checked for null; GetAlignmentNames reads both modules' collections,
        /// so both must be set before it is called.
        /// </summary>
        internal Calibration(ReceiverModule rfReceiver, SourceModule rfSource)
        {
            this.ResourceReceiverModule = rfReceiver;
            this.ResourceSourceModule = rfSource;
        }

        #endregion

        #region ICalibration Methods

        /// <summary>
        /// Gets the alignment names from the calibration system
        /// </summary>
        /// <returns>A list of Alignment Names</returns>
        public IEnumerable<AlignmentInfo> GetAlignmentNames()
        {
            // Receiver alignments come first, then source alignments, each in its collection's
            // enumeration order; an ID present in both modules is listed twice.
            var ret = new List<AlignmentInfo>();

            foreach(BaseCal cal in ResourceReceiverModule.ReceiverCalibrationModel)
            {
                ret.Add(new AlignmentInfo { Name = cal.Name, ID = (int)cal.ID });
            }

            foreach (BaseCal cal in ResourceSourceModule.SourceCalibrationModel)
            {
                ret.Add(new AlignmentInfo { Name = cal.Name, ID = (int)cal.ID });
            }
            
            return ret;
        }

        /// <summary>
        /// Runs a specific alignment
        /// </summary>
        /// <param name="alignmentID">The specific alignment to run</param>
        /// <param name="setup">The hardware setup to align with</param>
        public void RunAlignment(int alignmentID, int setup)
        {
            // The scan does not stop at the first match, and the receiver wins: if an ID exists in
            // both modules, only the receiver's alignment runs.
            bool isReceiver = false;

            foreach (BaseCal cal in ResourceReceiverModule.ReceiverCalibrationModel)
            {
                if(cal.ID == alignmentID)
                {
                    isReceiver = true;
                }
            }

            if (isReceiver)
            {
                ResourceReceiverModule.ReceiverCalibrationModel.RunSingleAlignment(alignmentID, this, setup);
            }
            else
            {
                bool isSource = false;

                foreach (BaseCal cal in ResourceSourceModule.SourceCalibrationModel)
                {
                    if (cal.ID == alignmentID)
                    {
                        isSource = true;
                    }
                }

                // An ID found in neither collection returns without running anything or reporting
                // an error.
                if(isSource) 
                    ResourceSourceModule.SourceCalibrationModel.RunSingleAlignment(alignmentID, this, setup);
            }
        }

        public void CancelAlignment()
        {
            // AlignMgr is static on BaseCal, so cancellation goes to that shared manager whichever
            // module started the alignment; with no manager set the call does nothing.
            if(BaseCal.AlignMgr != null)
            {
                BaseCal.AlignMgr.CancelAlignment();
            }
        }

        /// <summary>
        /// Gets the alignment result data from the calibration system for the given alignmentId
        /// </summary>
        /// <typeparam name="T">The type of results to be retrieved</typeparam>
        /// <param name="alignmentId">the alignment identification number</param>
        /// <returns>An enumerable collection of alignment results</returns>
        public IEnumerable<T> QueryData<T>(int alignmentId)
        {
            return null;
        }
        #endregion

        #region ICalibration Events

        /// <summary>
        /// Alignment Event
        /// </summary>
        public event EventHandler<AlignDoneStatusEventArgs> AlignmentCompleted;
        /// <summary>
        /// The sender argument is ignored, and subscribers always receive this Calibration object
        /// as sender. Because the delegate is copied before the null check, a handler removed at
        /// the same moment may still be called once, but the check and the call see the same value.
        /// </summary>
        internal void OnAlignmentCompleted(object sender, AlignDoneStatusEventArgs e)
        {
            EventHandler<AlignDoneStatusEventArgs> localCopy;
            lock (eventLock)
            {
                localCopy = AlignmentCompleted;
            }

            if (localCopy != null)
            {
                localCopy(this, e);   
            }
        }

        /// <summary>
        /// Validation Complete Event
        /// </summary>
        public event EventHandler<AlignDoneStatusEventArgs> ValidationCompleted;
        /// <summary>
        /// Same copy-then-invoke pattern as OnAlignmentCompleted, also ignoring the sender
        /// argument.
        /// </summary>
        internal void OnValidationCompleted(object sender, AlignDoneStatusEventArgs e)
        {
            EventHandler<AlignDoneStatusEventArgs> localCopy;
            lock (eventLock)
            {
                localCopy = ValidationCompleted;
            }

            if (localCopy != null)
            {
                localCopy(this, e);
            }
        }

        /// <summary>
        /// True while at least one handler is attached to ValidationCompleted; read without taking
        /// eventLock.
        /// </summary>
        public bool ValidationSubscribed
        {
            get { return ValidationCompleted != null; }
        }

        /// <summary>
        /// Alignment Status Notification event
        /// </summary>
        public event EventHandler<StatusEventArgs> AlignmentStatus;
        /// <summary>
        /// status is typed as object but cast directly to StatusEventArgs; when there are
        /// subscribers, any other type throws InvalidCastException before a handler runs.
        /// </summary>
        internal void OnAlignmentStatus(object sender, object status)
        {
            EventHandler<StatusEventArgs> localCopy;
            lock (eventLock)
            {
                localCopy = AlignmentStatus;
            }

            if (localCopy != null)
            {
                localCopy(this, (StatusEventArgs)status);     
            }
        }

        /// <summary>
        /// Alignment Progress indication event
        /// </summary>
        public event EventHandler<ProgressEventArgs> AlignmentProgress;
        internal void OnAlignmentProgress(object sender, ProgressEventArgs e)
        {
            EventHandler<ProgressEventArgs> localCopy;
            lock (eventLock)
            {
                localCopy = AlignmentProgress;
            }

            if (localCopy != null)
            {
                localCopy(this, e);  
            }
        }

        /// <summary>
        /// Alignment Exception event
        /// </summary>
        public event EventHandler<AlignExceptionStatusEventArgs> AlignmentException;
        internal void OnAlignmentException(object sender, AlignExceptionStatusEventArgs e)
        {
            // Send this through the standard status event, as well as the underlying exception event
            var tempStatus = new StatusEventArgs("Exception: " + e.Message);
            // Status subscribers see the exception first, as a message such as Exception: Timeout
            // for an exception message of Timeout, and only afterwards is AlignmentException
            // raised.
            OnAlignmentStatus(sender, tempStatus);

            EventHandler<AlignExceptionStatusEventArgs> localCopy;
            lock (eventLock)
            {
                localCopy = AlignmentException;
            }

            if (localCopy != null)
            {
                localCopy(this, e);   
            }
        }

        #endregion
    }

    /// <summary>
    /// T is meant to be an enum of cal model IDs; the struct constraint does not enforce that, and
    /// Enum.GetValues throws ArgumentException at construction if T is not an enum.
    /// </summary>
    public abstract class CalModelCollection<T> : CalModelCollection where T : struct
    {
        /// <summary>
        /// The flash block enum values reach the base constructor as plain ints for the factory and
        /// user cal areas.
        /// </summary>
        internal CalModelCollection(AbstractCoreModule pmb, TRxConfig trxConfig,
                            FlashBlocks FactoryCal_StartBlock, FlashBlocks FactoryCal_NumBlocks,
                            FlashBlocks UserCal_StartBlock, FlashBlocks UserCal_NumBlocks) :
            base(pmb, trxConfig, (int)FactoryCal_StartBlock, (int)FactoryCal_NumBlocks,
                (int)UserCal_StartBlock, (int)UserCal_NumBlocks)
        {
            // Enum.GetValues returns the values sorted, so declaration order does not matter; only
            // the set of values must be exactly 0 to n-1.
            Array values = Enum.GetValues(typeof(T));
            
            int cnt = values.Length;
            int i = 0;
            foreach (object v in values)
            {
                // Unboxing with (int) needs T's underlying type to be int, or it throws
                // InvalidCastException. Example: values {0,1,3} pass at i=0 and i=1, then 3 != 2
                // throws, so any gap stops construction.
                if ((int)v != i)
                    throw new Exception("Cal Model IDs for a module must start at 0 and be sequential.");
                i++;
            }

            // Every per-model array gets one slot per enum value, so a cal ID indexes them
            // directly; model slots start null, presence flags false and timestamps at the default
            // DateTime.
            this.mCalModelCollection = new BaseCal[cnt];
            this.mCalFilesPresent_Disk = new bool[cnt];
            this.mCalFilesPresent_Factory = new bool[cnt];
            this.mCalFilesPresent_User = new bool[cnt];
            this.mCalFilesPresent_Internal = new bool[cnt];
            this.mCalFileTime_Disk = new DateTime[cnt];
            this.mCalFileTime_Factory = new DateTime[cnt];
            this.mCalFileTime_User = new DateTime[cnt];
            this.mCalFileTime_Internal = new DateTime[cnt];
            for(int x=0; x < mCalFilesPresent_Disk.Length; x++)
                mCalFilesPresent_Disk[x] = false;
        }
    }
}
