using System;
using System.Linq;
using Agilent.ModularInstruments.Core.Utility;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common
{
    /// <summary>
    /// Generic Binary search
    /// </summary>
    internal class BinarySearch
    {
        /// <summary>
        /// Delegate for determining the result of the algorithm at the current step through the algorithm
        /// </summary>
        /// <param name="value">The value to be observed</param>
        /// <param name="param">The user-specified parameter</param>
        /// <returns>The result of the step</returns>
        public delegate BinarySearchResult GetResultDelegate (int value, object param);

        /// <summary>
        /// The current search value
        /// </summary>
        int mCurrentValue;
        /// <summary>
        /// The minimum search value
        /// </summary>
        readonly int mMinValue;
        /// <summary>
        /// The maximum search value
        /// </summary>
        readonly int mMaxValue;
        /// <summary>
        /// The current step
        /// </summary>
        private int mCurrentStep;
        /// <summary>
        /// The next step to be performed
        /// </summary>
        private int mNextStep;
        /// <summary>
        /// Is this the first step to be performed
        /// </summary>
        private bool mFirstStep;
        /// <summary>
        /// Determines if the binary search step size auto-increments
        /// </summary>
        private readonly bool mAutoStep;
        /// <summary>
        /// The result of the target condition
        /// </summary>
        private readonly BinarySearchResult mTargetResult;
        /// <summary>
        /// Determines the result of the algorithm for a given value and parameter
        /// </summary>
        private GetResultDelegate mGetResult;

        /// <summary>
        /// No step
        /// </summary>
        public const int NO_STEP = -1;
        /// <summary>
        /// Auto-step
        /// </summary>
        public const int AUTO_STEP = -2;

        /// <summary>
        /// The default constructor
        /// </summary>
        /// <param name="minValue">Minimum value</param>
        /// <param name="maxValue">Maximum value</param>
        /// <param name="targetResult">The target binary search result</param>
        /// <param name="getResult">The result function</param>
        /// <param name="nextStep">The next Step</param>
        public BinarySearch (int minValue, int maxValue, BinarySearchResult targetResult,
                             GetResultDelegate getResult, int nextStep)
        {
            mMinValue = minValue;
            mMaxValue = maxValue;
            mNextStep = nextStep;
            mTargetResult = targetResult;
            mGetResult = getResult;
            // AUTO_STEP starts each follow-on search with a step of 1 and widens it by one
            // whenever that search has to fall back to the full step. NO_STEP makes every call a
            // fresh full-range search.
            mAutoStep = (nextStep == AUTO_STEP);
            Reset();
        }

        /// <summary>
        /// Do binary search
        /// </summary>
        /// <param name="param">The user-specified parameter to evaluate the get result function</param>
        /// <param name="resetSearch">Reset the binary search prior to execution</param>
        /// <returns>The search result</returns>
        public int Search (object param, bool resetSearch)
        {
            // force a reset if no step was requested
            if (mNextStep == NO_STEP)
            {
                resetSearch = true;
            }
            if (resetSearch)
            {
                Reset();
            }

            // Right after a reset the first pass uses FullStep. Later calls start from the
            // previous result with the smaller mNextStep, so a value that moved only a few counts
            // is found in fewer evaluations.
            var fullStepTaken = mFirstStep;
            mFirstStep = false;
            if (!fullStepTaken)
            {
                mCurrentStep = mNextStep;
            }
            // If no evaluation hits the target, the result falls back to the value this call
            // started from.
            var lastGoodValue = mCurrentValue;

            // A result is only accepted once both Low and High have been seen, so the target is
            // bracketed. The flags carry over into the full-step retry.
            bool lastEvalSeenLow = false, lastEvalSeenHigh = false;

            while (true)
            {
                var result = mGetResult(mCurrentValue, param);

                lastEvalSeenLow = lastEvalSeenLow || result == BinarySearchResult.Low;
                lastEvalSeenHigh = lastEvalSeenHigh || result == BinarySearchResult.High;

                // if we get here it means that an entire search stepsize has been taken
                if (mCurrentStep == 0)
                {
                    if (!lastEvalSeenLow || !lastEvalSeenHigh)
                    {
                        // try the full step size before bombing-out
                        if (!fullStepTaken)
                        {
                            // Retry once from the current value with the full step, keeping the
                            // flags already seen. A call that began with the full step returns 0
                            // instead.
                            mCurrentStep = FullStep;
                            fullStepTaken = true;
                            if (mAutoStep)
                            {
                                // Widen the starting step for the next call by one, capped at
                                // FullStep.
                                mNextStep = Math.Min(mNextStep + 1, FullStep);
                            }
                            continue;
                        }
                        // our criteria was not satisfied over the entire search range, return 0
                        return 0;
                    }
                    // Step back to the last value that gave the target and evaluate it again, so
                    // the delegate's last call matches the returned value.
                    if ((result != mTargetResult) && (lastGoodValue != mCurrentValue))
                    {
                        mCurrentValue = lastGoodValue;
                        mGetResult(mCurrentValue, param);
                    }
                    return mCurrentValue;
                }

                if (result == mTargetResult)
                {
                    lastGoodValue = mCurrentValue;
                }
                switch (result)
                {
                    case BinarySearchResult.Stop:
                        return mCurrentValue;
                    case BinarySearchResult.Low:
                        // Clamp so the value never passes mMaxValue. At the bound the step becomes
                        // 0 and the next pass ends the search. The High case clamps at mMinValue
                        // the same way.
                        mCurrentStep = Math.Min(mCurrentStep, mMaxValue-mCurrentValue);
                        mCurrentValue += mCurrentStep;
                        break;
                    case BinarySearchResult.High:
                        mCurrentStep = Math.Min(mCurrentStep, mCurrentValue-mMinValue);
                        mCurrentValue -= mCurrentStep;
                        break;
                    default:
                        break;
                }
                // Example with min 0 and max 100: the steps are 50, 25, 12, 6, 3, 1, then 0, after
                // which the value is evaluated once more and the search ends. Results other than
                // Low, High or Stop leave the value alone and only halve the step.
                mCurrentStep /= 2;
            }
        }
        /// <summary>
        /// Reset the binary search
        /// </summary>
        public void Reset()
        {
            // reset to the appropriate starting value
            if (mTargetResult == BinarySearchResult.Low)
            {
                // A Low target starts from the minimum; any other target starts from the maximum.
                mCurrentValue = mMinValue;
            }
            else
            {
                mCurrentValue = mMaxValue;
            }
            mCurrentStep = FullStep;
            mFirstStep = true;
            if (mAutoStep)
            {
                mNextStep = 1;
            }
        }

        private int FullStep
        {
            // For min 0 and max 100 this is 50. A range of 0 or 1 gives 0, so the start value is
            // evaluated once and, with Low and High not both seen, the search returns 0.
            get { return (mMaxValue-mMinValue) / 2; }
        }
    }
}
