/*
 * Stores I/Q averaging settings, defaulting to vector averaging; Count and Period throw on invalid
 * values before storing them.
 */
using System;
using Agilent.ModularInstruments.Receiver;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Acquisition
{
    [System.Runtime.InteropServices.ComVisible(false)]
    internal class IQAveraging : IIQAveraging
    {
        private int mCount;
        private int mPeriod;

        public IQAveraging()
        {
            AveragingType = IQAveragingType.Vector;
        }

        public IQAveragingType AveragingType { get; set; }

        public int Count
        {
            get { return mCount; }
            set
            {
                // Count must be at least 1, yet a fresh instance holds 0 until Count is set.
                if (value < 1)
                    throw new Exception("The Averaging Count value must be greater than or equal to 1");

                mCount = value;
            }
        }

        public int Period
        {
            get { return mPeriod; }
            set
            {
                // Period allows 0, unlike Count; only negative values throw.
                if (value < 0)
                    throw new Exception("The Averaging Period value must be greater than or equal to 0");

                mPeriod = value;
            }
        }
    }
}
