using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Agilent.ModularInstruments.Core.Utility;

namespace Agilent.MimeVia.ModuleDriver.TRxModule
{
    /// <summary>
    /// Class that supports monitoring a temperature and alerting users if the temperature crosses a limit.
    /// </summary>
    internal class TemperatureMonitor
    {
        #region private members
        private TemperatureQueryDelegate mTempQuery;
        private EventWaitHandle mWaitHandle;
        private List<InternalSubscription> mSubscriptions;   // synchronized using 'lock' statements
        private bool mMonitorRunning;
        private bool mMonitorExit;
        private const int MIN_WAIT_TIME = 10;   // minimum time to wait to check for expired subscriptions

        /// <summary>
        /// An internal class used to support subscriptions. Any access must be thread protected!
        /// </summary>
        private class InternalSubscription : TemperatureSubscription, IDisposable
        {
            public int mTempId;
            public double[] mMaxChange;
            public int mChangeIndex;
            public int mSamplePeriod;
            public bool mUseTempCache;
            public TemperatureChangeDelegate mReportMethod;
            public bool mActive;
            public double mInitialTemp;
            public double mCurrentTemp;
            public int mRemainingWaitTime;
            public TemperatureMonitor mMonitor;
            private bool disposed = false;
            public double mTestOffset;
            public double mTestStep = 1.0;

            public override int TempId
            {
                get
                {
                    return mTempId;
                }
            }

            public override double InitialTemp
            {
                get
                {
                    return mInitialTemp;
                }
            }

            public override double CurrentTemp
            {
                get
                {
                    return mCurrentTemp;
                }
            }

            public override int SamplePeriod
            {
                get
                {
                    return mSamplePeriod;
                }
                set
                {
                    mSamplePeriod = value;
                }
            }

            ~InternalSubscription()
            {
                Dispose(false);
            }

            /// <summary>
            /// Gets either the original, or the soft-iterated temperature change
            /// before the TemperatureChangeDelegate gets called. All changes are relative to
            /// the initial temperature.
            /// </summary>
            public override double MaxChange(int changeIndex)
            {
                // An index past the end reads as 0.0, the value the polling loop treats as never
                // reporting.
                if (changeIndex >= mMaxChange.Length)
                    return 0.0;
                else
                    return mMaxChange[changeIndex];
            }

            public override void RecenterWindow(double initialTemp = 0.0)
            {
                // Passing 0.0 is treated the same as omitting the argument, so the window is
                // recentered on the last sampled temperature.
                mInitialTemp = initialTemp == 0.0 ? mCurrentTemp : initialTemp;
                // Thresholds start again from the first entry after a recenter.
                mChangeIndex = 0;
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            protected virtual void Dispose(bool disposing)
            {
                if (!disposed)
                {
                    if (disposing)
                    {
                        // Only the explicit Dispose path unsubscribes; while subscribed, the
                        // monitor's list keeps this object reachable, so the finalizer cannot run
                        // first.
                        mMonitor.Unsubscribe(this);
                    }
                    disposed = true;
                }
            }
        }
        #endregion
        #region public members
        /// <summary>
        /// The constructor - allocates all needed resources.
        /// </summary>
        /// <param name="tempQuery">
        /// A delegate for the specific instrument driver with the method that
        /// executes a temperature query on the instrument.
        /// </param>
        public TemperatureMonitor(TemperatureQueryDelegate tempQuery)
        {
            mTempQuery = tempQuery;
            // With auto-reset, several Set calls made before the next wait wake the thread only
            // once, which is enough because each pass rescans every subscription.
            mWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);
            mSubscriptions = new List<InternalSubscription>();
            // start the polling thread
            mMonitorRunning = true;
            mMonitorExit = false;
            // The polling loop holds a thread-pool thread for the monitor's whole lifetime.
            ThreadPool.QueueUserWorkItem(new WaitCallback(PollingThread), this);
        }

        /// <summary>
        /// Shuts down the monitoring thread and frees up all resources.
        /// </summary>
        public void Shutdown()
        {
            // The flag is set before signalling so the woken thread sees the exit request.
            mMonitorExit = true;
            mWaitHandle.Set();
            // This busy-waits until the polling thread clears mMonitorRunning on its way out.
            while (mMonitorRunning) // block until polling thread exits
            {
                Thread.Sleep(MIN_WAIT_TIME);
            }
        }

        private static void PollingThread(object parameterObject)
        { // static method has no 'this' ptr, so we use the passed-in parameter
            TemperatureMonitor monitor = parameterObject as TemperatureMonitor;
            int lastWaitTime = -1;  // first pass will force a query of all temperatures
            //
            // Loop forever, or until we're told to exit. This method doesn't return
            // until the Shutdown function is executed.
            //
            while (monitor.mMonitorRunning)
            {
                // exit when told
                if (monitor.mMonitorExit)
                {
                    monitor.mMonitorRunning = false;
                    return;
                }

                long startWaitTime = ModularInstruments.Core.Utility.HiPerfTimer.TimeStamp;
                // Use the event handle to determine when to exit or service a subscription.
                monitor.mWaitHandle.WaitOne(lastWaitTime);
                // the next bit of code figures out the actual time between waits
                long stopWaitTime = ModularInstruments.Core.Utility.HiPerfTimer.TimeStamp;
                // WaitOne returns early whenever the handle is set, so remaining times are reduced
                // by the measured elapsed time, not by the requested timeout.
                int actualWaitTime_mS = (int)ModularInstruments.Core.Utility.HiPerfTimer.ElapsedTime_mS(startWaitTime, stopWaitTime);

                // exit when told
                if (monitor.mMonitorExit)
                {
                    monitor.mMonitorRunning = false;
                    return;
                }
                
                // The lock is held while temperatures are queried and callbacks run, so Subscribe
                // and Unsubscribe on other threads block until the pass ends.
                lock (monitor.mSubscriptions)
                {   // prevent external threads from adding/removing subscriptions while consuming CPU on this thread
                    monitor.ServiceExpiredWaits(actualWaitTime_mS);
                    // New subscriptions are activated after expired waits are serviced, so a new
                    // one is not charged for time that passed before it existed and starts with
                    // its full sample period.
                    monitor.ProcessNewSubscriptions();
                    lastWaitTime = monitor.GetNewWaitTime();
                }
            }
        }

        private void ServiceExpiredWaits(int lastWaitTime)
        {
            // The loop walks a copy because the report delegate may call Unsubscribe or Dispose on
            // this same thread; the lock is re-entrant, so Remove succeeds, and changing the list
            // being enumerated would throw.
            foreach (InternalSubscription subscription in mSubscriptions.ToList())
            {
                if (subscription.mActive)
                {
                    // check for an expired subscription
                    subscription.mRemainingWaitTime -= lastWaitTime;
                    // Anything due within MIN_WAIT_TIME is sampled now instead of scheduling a
                    // wait of only a few milliseconds.
                    if (subscription.mRemainingWaitTime < MIN_WAIT_TIME)
                    {   // an expired subscription is a timeout waiting for a query to start
                        subscription.mCurrentTemp = mTempQuery(subscription.mTempId, subscription.mUseTempCache);
                        // check the current max change
                        double maxChange = -1.0;     // -1 means an unlimited max change
                        if (subscription.mMaxChange != null)    // if it's null, it's also unlimited
                            maxChange = subscription.mMaxChange[subscription.mChangeIndex];
                        // A limit of 0.0 never reports, while -1 (or a null array) makes the
                        // difference always exceed it, so every sample reports. Example: initial
                        // 25.0, thresholds {0.5, 1.0}, sample 25.6 gives 0.6 > 0.5, so it reports
                        // and moves to 1.0.
                        if (maxChange != 0.0 &&
                            Math.Abs(subscription.mCurrentTemp - subscription.mInitialTemp) > maxChange)
                        {   // when a subscription's max change is crossed, call the user's delegate
                            subscription.mReportMethod(subscription);
                            // increment the change index for the next max change (unless we've exhausted the list)
                            if (subscription.mMaxChange != null &&
                                subscription.mChangeIndex < subscription.mMaxChange.Length - 1)
                            {
                                subscription.mChangeIndex++;
                            }
                        }
                        // restore the wait time (overwriting the value from above)
                        subscription.mRemainingWaitTime = subscription.mSamplePeriod;
                    }
                }
            }
        }

        private void ProcessNewSubscriptions()
        {
            foreach (InternalSubscription subscription in mSubscriptions)
            {
                if (!subscription.mActive)
                {   // here is how we process new subscriptions.
                    // The first reading skips the cache so the initial temperature is a fresh
                    // query.
                    subscription.mCurrentTemp = mTempQuery(subscription.mTempId, false);
                    subscription.mInitialTemp = subscription.mCurrentTemp;
                    subscription.mRemainingWaitTime = subscription.mSamplePeriod;
                    subscription.mActive = true;    // mark it as active
                }
            }
        }

        private int GetNewWaitTime()
        {
            int lastWaitTime = -1;    // -1 means wait forever for a new subscription
            // reset our last waiting time to the smallest from the current list of subscriptions
            foreach (InternalSubscription subscription in mSubscriptions)
            {
                if (subscription.mActive)
                {
                    // The wait is the smallest remaining time, e.g. 40 and 100 give 40; with no
                    // active subscriptions it stays -1, which WaitOne treats as infinite.
                    if ((lastWaitTime == -1) || (subscription.mRemainingWaitTime < lastWaitTime))
                    { // set a new last wait time
                        lastWaitTime = subscription.mRemainingWaitTime;
                    }
                }
            }

            return lastWaitTime;
        }

        /// <summary>
        /// Adds a new temperature subscription to the monitor.
        /// </summary>
        /// <param name="tempId">The ID of the temperature sensor to monitor.</param>
        /// <param name="maxChange">An array of sequential, allowable change temperatures in Celcius.</param>
        /// <param name="samplePeriod">The time in milliseconds between temperature samples.</param>
        /// <param name="reportMethod">A delegate of the method to call when a subscription's max change is crossed.</param>
        /// <param name="useTempCache">If true, the temperature query may return the cached value.</param>
        /// <returns>A TemperatureSubscription object interface.</returns>
        public TemperatureSubscription Subscribe(
            int tempId,
            double[] maxChange,
            int samplePeriod,
            TemperatureChangeDelegate reportMethod,
            bool useTempCache)
        {
            InternalSubscription newSub = new InternalSubscription();

            newSub.mTempId = tempId;
            newSub.mMaxChange = maxChange;
            newSub.mSamplePeriod = samplePeriod;
            newSub.mReportMethod = reportMethod;
            newSub.mUseTempCache = useTempCache;
            newSub.mMonitor = this;
            // Activation, including the first temperature query, happens on the polling thread.
            newSub.mActive = false;     // we'll make it active in the polling thread for thread safety
            lock (mSubscriptions)
            {
                mSubscriptions.Add(newSub);
            }
            // The signal wakes a wait that could otherwise be infinite, so the subscription is
            // activated at once.
            mWaitHandle.Set();  // signal that a new subscription is available
            return newSub;
        }

        /// <summary>
        /// Removes the specified subscription.
        /// </summary>
        public void Unsubscribe(TemperatureSubscription subscription)
        {
            InternalSubscription sub = subscription as InternalSubscription;
            lock (mSubscriptions)
            {
                mSubscriptions.Remove(sub);
            }
            // The signal makes the loop recompute its wait, which may have been set by the removed
            // subscription.
            mWaitHandle.Set();     // force polling loop to rebuild waiting time
            sub.mActive = false;     // an extra protection mechanism...
        }
        #endregion
    }

    /// <summary>
    /// A subscription to a monitored temperature sensor.
    /// </summary>
    public abstract class TemperatureSubscription
    {
        /// <summary>Gets the temperature sensor ID.</summary>
        public abstract int TempId { get; }
        /// <summary>Gets the temperature in Celcius when the object was subscribed.</summary>
        public abstract double InitialTemp { get; }
        /// <summary>Gets the last sampled temperature in Celcius.</summary>
        public abstract double CurrentTemp { get; }
        /// <summary>Gets or sets the time in milliseconds between temperature samples.</summary>
        public abstract int SamplePeriod { get; set; }
        /// <summary>Gets either the original, or the soft-iterated temperature change
        /// before the TemperatureChangeDelegate gets called. All changes are relative to
        /// the initial temperature.</summary>
        public abstract double MaxChange(int changeIndex);
        /// <summary>Use this to indicate a temperature transition has been completed. It
        /// resets the initial temperture to it's parameter, or the current temperature if the
        /// parameter is not specified.</summary>
        /// <param name="initialTemp">Optional - if left out, uses the current temperature.</param>
        public abstract void RecenterWindow(double initialTemp = 0.0);

        protected internal TemperatureSubscription()
        {
        }
    }
}
