/*
 * Holds one named fixture-loss table of frequencies and dB offsets and turns it into correction
 * factors on an evenly spaced frequency grid. SetTable stores the points and a complex form of the
 * offsets. GenerateFlatnessTable interpolates that complex form into the active flatness array,
 * which QueryFlatness reads. GetFlatnessTable builds a separate real-valued table from the base
 * table, normalized to the loss at an RF center frequency. Both builders share the mLast* fields
 * as a one-entry cache, and mLastTableFromGetter records which builder filled it so
 * GenerateFlatnessTable never reuses a table made by the getter.
 */
using System;

using Agilent.ModularInstruments.Core.DspLib;
using Agilent.ModularInstruments.Core.DspToolbox;
using Agilent.ModularInstruments.Core.Instrument;
using Agilent.ModularInstruments.Core.Utility.ErrorHelper;
using Agilent.ModularInstruments.Receiver;
using Agilent.MimeVia.ModuleDriver.TRxModule.Common;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Common
{
    /// <summary>
    /// Adds to FixtureLossTable the complex and flatness arrays plus the cache of the last grid
    /// requested.
    /// </summary>
    class ExternalFixtureLoss : FixtureLossTable, IFixtureLoss
    {
        /// <summary>
        /// Frequency points as last passed to SetTable. Both interpolations binary-search them, so
        /// they must ascend.
        /// </summary>
        double[] frequencyList;
        /// <summary>
        /// Complex form of the offsets. GenerateFlatnessTable reads the real part as dB and the
        /// imaginary part as a phase in cycles. It has a single entry when the table has one
        /// offset.
        /// </summary>
        Complex[] mActiveComplexTable;
        /// <summary>
        /// Output of GenerateFlatnessTable, one entry per grid point, read by QueryFlatness.
        /// </summary>
        Complex[] mActiveFlatnessTable;
        /// <summary>
        /// Scratch buffer of linear complex gains, reused across calls and regrown only when the
        /// complex table is longer.
        /// </summary>
        Complex[] mLinearComplexTable;
        /// <summary>
        /// Cache key for the last grid. GenerateFlatnessTable compares start and step within 1.0;
        /// GetFlatnessTable compares them exactly.
        /// </summary>
        private double mLastListStartFrequency;
        private double mLastListFrequencyStep;
        private int mLastListNumPoints;
        /// <summary>
        /// Only GetFlatnessTable sets or checks the RF center frequency.
        /// </summary>
        private double mLastListRFCenterFrequency;
        /// <summary>
        /// Cleared by SetTable and at the start of a rebuild; set true only once a table is
        /// finished.
        /// </summary>
        private bool mValidLastTable;
        /// <summary>
        /// Last finished table. GenerateFlatnessTable stores a clone here, while GetFlatnessTable
        /// returns this array itself to its caller.
        /// </summary>
        private Complex[] mLastFlatnessTable;
        /// <summary>
        /// True when mLastFlatnessTable came from GetFlatnessTable, whose result is real and
        /// normalized, so GenerateFlatnessTable must rebuild rather than reuse it.
        /// </summary>
        private bool mLastTableFromGetter;

        /// <summary>
        /// Replaces the table and drops the cache. A single offset becomes one complex value with
        /// zero imaginary part; longer offset arrays are passed through DspToolbox.Hilbert.
        /// </summary>
        public void SetTable(string tableName, double[] frequency, double[] offset)
        {
            // Cleared first so no cached flatness from the old table survives.
            mValidLastTable = false;
            base.SetTable(tableName, frequency, offset);
            // Keeps a reference to the caller's array, not a copy.
            frequencyList = frequency;
            // At least one offset is required, since offset[0] is read.
            if (offset.Length < 2)
            {
                mActiveComplexTable = new Complex[1];
                mActiveComplexTable[0] = new Complex(offset[0], 0);
                return;
            }
            mActiveComplexTable = DspToolbox.Hilbert(offset);  
        }

        /// <summary>
        /// Fills mActiveFlatnessTable for nPoints grid points from startFrequency by frequencyStep.
        /// Each complex entry is converted to a linear gain, end values are held beyond the table's
        /// range, and real and imaginary parts are interpolated linearly between neighbouring
        /// entries. Returns false only if the forward index walk runs past the table's end;
        /// otherwise it returns true, including when disabled.
        /// </summary>
        public bool GenerateFlatnessTable(double startFrequency, double frequencyStep, int nPoints)
        {
            // Disabled: the active table is left untouched and success is reported.
            if (!Enabled) return true;

            mActiveFlatnessTable = new Complex[nPoints];
            
            // Last grid frequency, e.g. start 1e9, step 1e6 and 101 points give 1.1e9.
            double stopFrequency = startFrequency + (nPoints - 1) * frequencyStep;

            if (!Enabled || mActiveComplexTable.Length == 0) return true;
            // Reuses only a table this method built whose start and step match within 1.0 and
            // whose point count is equal.
            if (mValidLastTable && !mLastTableFromGetter)
            {
                if (mLastFlatnessTable != null && Math.Abs(mLastListStartFrequency - startFrequency) < 1.0 &&
                    Math.Abs(mLastListFrequencyStep - frequencyStep) < 1.0 && mLastListNumPoints == nPoints)
                {
                    // Cloned so later writes to the active table cannot alter the cache.
                    mActiveFlatnessTable = (Complex[])mLastFlatnessTable.Clone();
                    return true;
                }
            }
            // Records the new grid and keeps the cache invalid until the rebuild completes; an
            // early return below leaves it invalid.
            mLastListStartFrequency = startFrequency;
            mLastListFrequencyStep = frequencyStep;
            mLastListNumPoints = nPoints;
            mValidLastTable = false;
            if (mLinearComplexTable == null || mLinearComplexTable.Length < mActiveComplexTable.Length)
            {
                mLinearComplexTable = new Complex[mActiveComplexTable.Length];                
            }

            //Convert to linear 
            Complex cnum;
            for (int i = 0; i < mActiveComplexTable.Length; i++)
            {
                cnum = mActiveComplexTable[i];
                // dB to linear amplitude, e.g. re = -6 gives 10^(-0.3) ≈ 0.501.
                double lin = Math.Pow(10, cnum.re / 20);
                // The imaginary part is taken as cycles, so im = 0.25 gives π/2 radians and the -6
                // dB entry becomes about 0 + 0.501i.
                double ang = 2 * Math.PI * cnum.im;
                mLinearComplexTable[i].re = lin * Math.Cos(ang);
                mLinearComplexTable[i].im = lin * Math.Sin(ang);
            }

            // Grid points from firstIndex up to lastIndex (exclusive) are interpolated; the two
            // range checks below shrink this span.
            int lowerIndex = 0;
            int upperIndex = mActiveComplexTable.Length - 1;
            int firstIndex = 0;
            int lastIndex = nPoints;

            // Grid starts below the table, so the first table value is held. E.g. a table starting
            // at 1.0e9 with grid start 0.99e9 and step 3e6 gives Ceiling(1e7/3e6) = 4, so points 0
            // to 3 take entry 0.
            if (startFrequency < frequencyList[lowerIndex] || stopFrequency < frequencyList[lowerIndex])
            {
                int stopIndex = 0;
                if (stopFrequency < frequencyList[lowerIndex])
                {
                    stopIndex = nPoints;
                }
                else
                {
                    stopIndex = (int) Math.Ceiling((frequencyList[lowerIndex] - startFrequency)/frequencyStep);
                }
                for (int i = 0; i < stopIndex; i++)
                {
                    mActiveFlatnessTable[i].re = mLinearComplexTable[lowerIndex].re;
                    mActiveFlatnessTable[i].im = mLinearComplexTable[lowerIndex].im;
                }
                // The whole grid lies below the table, so every point already holds entry 0.
                if (stopIndex >= nPoints) return true;
                firstIndex = stopIndex;
            }
            // Grid ends above the table, so the last value is held from the first grid point past
            // its end. E.g. a table ending at 2e9 with start 1.99e9 and step 3e6 gives
            // (int)(1e7/3e6) + 1 = 4, so points 4 onward take the last entry and lastIndex becomes
            // 4.
            if (startFrequency > frequencyList[upperIndex] || stopFrequency > frequencyList[upperIndex])
            {
                int stopIndex = 0;
                if (startFrequency > frequencyList[upperIndex])
                {
                    stopIndex = 0;
                }
                else
                {
                    stopIndex = (int)((frequencyList[upperIndex] - startFrequency) / frequencyStep) + 1;
                }
                for (int i = stopIndex; i < nPoints; i++)
                {
                    mActiveFlatnessTable[i].re = mLinearComplexTable[upperIndex].re;
                    mActiveFlatnessTable[i].im = mLinearComplexTable[upperIndex].im;
                }
                lastIndex = stopIndex;
            }

            //Find bounding index
            double searchFrequency = startFrequency + firstIndex * frequencyStep;
            // Binary search near the first interpolated grid frequency. A match within 1.0 stops
            // early; otherwise lowerIndex ends at the first entry above that frequency.
            while (lowerIndex <= upperIndex)
            {
                int testIndex = (lowerIndex + upperIndex)/2;
                if (Math.Abs(searchFrequency - frequencyList[testIndex]) < 1)
                {
                    lowerIndex = testIndex;
                    break;
                }
                if (searchFrequency < frequencyList[testIndex])
                {
                    upperIndex = testIndex - 1;
                }
                else
                {
                    lowerIndex = testIndex + 1;
                }                
            }

            // Clamped so lowerIndex + 1 stays inside the table.
            if (lowerIndex > mActiveComplexTable.Length - 2) lowerIndex = mActiveComplexTable.Length - 2;
            double prevMag = 1.0, prevIm = 1.0, nextMag = 1.0, nextIm = 1.0;
            // -10 matches no real index, so the first point always loads its neighbour values.
            int lastPrevIndex = -10, lastNextIndex = -10;
            for (int i = firstIndex; i < lastIndex; i++)
            {
                double frequencyPoint = startFrequency + i*frequencyStep;
                
                // Steps back one entry when the search left lowerIndex above the point.
                if (lowerIndex > 0 && frequencyList[lowerIndex] > frequencyPoint)
                {
                    lowerIndex--;
                }
                int upperIndex1 = lowerIndex + 1;

                double x0 = frequencyList[upperIndex1] - frequencyList[lowerIndex];
                double x = frequencyPoint - frequencyList[lowerIndex];
                // When the neighbours are closer than 1.0, or the point lies within 1.0 of the
                // lower entry, the lower entry's value is used directly, avoiding a divide by a
                // near-zero span.
                if ((Math.Abs(x0) < 1.0) || Math.Abs(x) < 1.0)
                {

                    // Neighbour values are reloaded only when the bracketing index changes.
                    if (lowerIndex != lastPrevIndex)
                    {
                        prevMag = mLinearComplexTable[lowerIndex].re;
                        prevIm = mLinearComplexTable[lowerIndex].im;
                        lastPrevIndex = lowerIndex;
                    }
                    mActiveFlatnessTable[i].re = prevMag;
                    mActiveFlatnessTable[i].im = prevIm;
                } else
                {

                    if (lowerIndex != lastPrevIndex)
                    {
                        prevMag = mLinearComplexTable[lowerIndex].re;
                        prevIm = mLinearComplexTable[lowerIndex].im;
                        lastPrevIndex = lowerIndex;
                    }
                    if (upperIndex1 != lastNextIndex)
                    {
                        nextMag = mLinearComplexTable[upperIndex1].re;
                        nextIm = mLinearComplexTable[upperIndex1].im;
                        lastNextIndex = upperIndex1;
                    }
                    // Linear interpolation, e.g. prev 0.5, next 0.7 and x/x0 = 0.25 give 0.55.
                    mActiveFlatnessTable[i].re = (nextMag - prevMag) * x / x0 + prevMag;
                    mActiveFlatnessTable[i].im = (nextIm - prevIm) * x / x0 + prevIm;
                    // Moves the bracket to the next grid frequency before the next pass; running
                    // out of table entries returns false and leaves the cache invalid.
                    if (i < lastIndex - 1)
                    {
                        frequencyPoint += frequencyStep; 
                        while (frequencyList[upperIndex1] < frequencyPoint)
                        {
                            upperIndex1++;
                            if (upperIndex1 >= mActiveComplexTable.Length) return false;
                        }
                        lowerIndex = upperIndex1 - 1;
                    }
                }
            }
            // Stores a private clone as the cache and marks it as this method's own result.
            mLastListStartFrequency = startFrequency;
            mLastListFrequencyStep = frequencyStep;
            mLastListNumPoints = nPoints;
            mLastFlatnessTable = (Complex[])mActiveFlatnessTable.Clone();
            mLastTableFromGetter = false;
            mValidLastTable = true;
            return true;
        }

        /// <summary>
        /// Builds a real flatness table from the stored base table. Each grid point's loss in dB is
        /// interpolated linearly, held flat outside the table, and converted to 10^((rfMag -
        /// loss)/20), where rfMag is the loss at rfCenterFrequency. Returns null when disabled, and
        /// returns the cached array itself when all four grid inputs match exactly.
        /// </summary>
        internal Complex[] GetFlatnessTable(double startFrequency, double frequencyStep, double rfCenterFrequency, int nPoints)
        {
            if (!Enabled) return null;

            if (mValidLastTable &&
                mLastListStartFrequency == startFrequency &&
                mLastListFrequencyStep == frequencyStep &&
                mLastListNumPoints == nPoints &&
                mLastListRFCenterFrequency == rfCenterFrequency) return mLastFlatnessTable;

            double stopFrequency = startFrequency + (nPoints - 1)*frequencyStep;
            
            // Reallocated only when the length changes, so an array returned earlier is
            // overwritten in place.
            if (mLastFlatnessTable == null || mLastFlatnessTable.Length != nPoints)
            {
                mLastFlatnessTable = new Complex[nPoints];
            }

            // A center outside the grid is replaced by the grid midpoint, e.g. start 1e9 and stop
            // 1.1e9 give 1.05e9.
            if (rfCenterFrequency < startFrequency || rfCenterFrequency > stopFrequency)
            {
                rfCenterFrequency = (startFrequency + stopFrequency)/2;
            }

            double[] fixtureLossFrequencies;
            double[] fixtureLoss;
            string tableName;
            // Reads the table back from the base class rather than using frequencyList or the
            // complex table.
            GetTable(out tableName, out fixtureLossFrequencies, out fixtureLoss);

            bool foundRFPoint = false;
            double rfMag = 0;
            int index = 0;
            //handle local f less than first freq point
            double localFrequency = startFrequency;
            // Grid points at or below the first table frequency take the first loss value; rfMag
            // is captured here if the center falls among them.
            while ((localFrequency <= fixtureLossFrequencies[0]) && (index < nPoints))
            {
                mLastFlatnessTable[index].re = fixtureLoss[0];
                if (!foundRFPoint && (localFrequency >= rfCenterFrequency))
                {
                    foundRFPoint = true;
                    rfMag = fixtureLoss[0];
                }
                localFrequency = startFrequency + ((++index) * frequencyStep);
            }
            //search
            int lastFLIndex = fixtureLossFrequencies.Length - 1;
            // Interpolation runs only while grid points remain and the current point lies below
            // the last table frequency.
            if (index < nPoints && localFrequency < fixtureLossFrequencies[lastFLIndex])
            {
                // On an exact hit, low and high both land on the match. Otherwise high ends just
                // below the frequency and low just above it, giving the lower/upper bracket.
                int low = 0;
                int high = lastFLIndex;
                while (low <= high)
                {
                    int mid = (low + high) / 2;
                    int cmp = Math.Sign(localFrequency - fixtureLossFrequencies[mid]);
                    if (cmp < 0)
                    {
                        high = mid - 1;
                    }
                    else if (cmp > 0)
                    {
                        low = mid + 1;
                    }
                    else
                    {
                        high = mid;
                        low = mid;
                        break;
                    }
                }
                int lower = high;
                int upper = low;
                do
                {
                    if (localFrequency == fixtureLossFrequencies[lower])
                    {
                        mLastFlatnessTable[index].re = fixtureLoss[lower];
                    }
                    else
                    {
                        // lower at the last entry means the grid has passed the table; the tail
                        // loop below fills the remaining points.
                        if (lower == lastFLIndex)
                        {
                            break;
                        }
                        //It's not lastFLIndex so that means upper > lower
                        double deltaF = fixtureLossFrequencies[upper] - fixtureLossFrequencies[lower];
                        double deltaT = localFrequency - fixtureLossFrequencies[lower];
                        // Linear interpolation in dB, e.g. losses 1.0 and 3.0 at 1e9 and 2e9 give
                        // 1.0 + 2.0 × 0.25 = 1.5 at 1.25e9.
                        mLastFlatnessTable[index].re = fixtureLoss[lower] + (((fixtureLoss[upper] - fixtureLoss[lower]) * deltaT) / deltaF);
                    }
                    //rf part
                    if (!foundRFPoint && (localFrequency >= rfCenterFrequency))
                    {
                        // At the first grid point at or past the center, its value is taken if it
                        // equals the center; otherwise the table is interpolated at the center
                        // itself.
                        if (localFrequency == rfCenterFrequency)
                        {
                            rfMag = mLastFlatnessTable[index].re;
                        }
                        else
                        {
                            //Find rfIndex
                            int rfIndex = lower;
                            // Steps back from lower to the table entry at or below the center.
                            while (rfCenterFrequency < fixtureLossFrequencies[rfIndex])
                            {
                                rfIndex--;
                            }
                            double deltaF = fixtureLossFrequencies[rfIndex + 1] - fixtureLossFrequencies[rfIndex];
                            double deltaT = rfCenterFrequency - fixtureLossFrequencies[rfIndex];
                            rfMag = (((fixtureLoss[rfIndex + 1] - fixtureLoss[rfIndex]) * deltaT) / deltaF) + fixtureLoss[rfIndex];
                        }
                        foundRFPoint = true;
                    }

                    if (++index >= nPoints)
                    {
                        break;
                    }
                    localFrequency = startFrequency + (index * frequencyStep);
                    // Advances the bracket until the upper entry lies above the next grid
                    // frequency. Passing the last entry ends the do-while and leaves the rest to
                    // the tail loop.
                    while (localFrequency >= fixtureLossFrequencies[upper])
                    {
                        lower = upper;
                        upper = upper + 1;
                        if (upper > lastFLIndex) break;
                    }
                } while (upper <= lastFLIndex);                
            }
            // Points beyond the last table frequency hold the last loss value.
            while (index < nPoints)
            {
                mLastFlatnessTable[index].re = fixtureLoss[lastFLIndex];
                index++;
            }

            if (!foundRFPoint) rfMag = fixtureLoss[lastFLIndex]; //handle freqs greater than last fixture loss point freq

            for (index = 0; index < nPoints; index++)
            {
                // Normalizes to the center: a point with 2 dB more loss than rfMag gives 10^(-0.1)
                // ≈ 0.794, and the center itself gives 1.
                mLastFlatnessTable[index].re = Math.Pow(10, (rfMag - mLastFlatnessTable[index].re) / 20);
                mLastFlatnessTable[index].im = 0;
            }

            mLastListStartFrequency = startFrequency;
            mLastListFrequencyStep = frequencyStep;
            mLastListRFCenterFrequency = rfCenterFrequency;
            // Marks the cache as a getter table so GenerateFlatnessTable rebuilds instead of
            // reusing it.
            mLastTableFromGetter = true;
            mLastListNumPoints = nPoints;
            mValidLastTable = true;

            return mLastFlatnessTable;
        }

        /// <summary>
        /// Truncates (currentFreq - start)/step to an index, clamps it to the active table, and
        /// returns (1,0) when disabled. E.g. start 1e9, step 1e6 and 1.0025e9 give index 2. The
        /// active table comes from the last GenerateFlatnessTable call.
        /// </summary>
        public Complex QueryFlatness(double currentFreq)
        {
            Complex flatness = new Complex(1, 0);
            if (!Enabled) return flatness;
            int index = (int) ((currentFreq - mLastListStartFrequency)/mLastListFrequencyStep);
            if (index < 0) index = 0;
            if (index >= mActiveFlatnessTable.Length) index = mActiveFlatnessTable.Length - 1;
            flatness = mActiveFlatnessTable[index];
            return flatness;
        }
    }
}
