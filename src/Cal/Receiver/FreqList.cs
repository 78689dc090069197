using System;
using System.Collections.Generic;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    /// <summary>
    /// The frequency list of one FE gain state's response table: the band and frequency of each table index,
    /// with the index range of each band, used to look up (interpolated) table indices by frequency.
    /// </summary>
    [Serializable]
    public class FreqList
    {
        #region Fields

        private readonly int[] mBands;
        private readonly double[] mFrequencies;
        private readonly int[] mMinIndex;
        private readonly int[] mMaxIndex;

        /// <summary>
        /// The number of bands the list covers; band indices run from 0 to MAX_BANDS - 1.
        /// </summary>
        public readonly int MAX_BANDS;

        #endregion

        #region Constructor

        /// <summary>
        /// Builds the list from the response points (in table order, grouped by band and sorted by frequency).
        /// </summary>
        /// <param name="points">The points of the table; a point's position in the list is its table index.</param>
        /// <param name="maxBandNumber">The number of bands of the table.</param>
        public FreqList(List<Point> points, int maxBandNumber)
        {
            int count = (points == null) ? 0 : points.Count;
            mBands = new int[count];
            mFrequencies = new double[count];
            // MAX_BANDS is at least maxBandNumber and grows to cover the highest band seen. For
            // example, maxBandNumber 2 with a point in band 4 gives 5.
            int bands = Math.Max(maxBandNumber, 0);
            for (int i = 0; i < count; i++)
            {
                mBands[i] = points[i].band;
                mFrequencies[i] = points[i].frequency;
                bands = Math.Max(bands, points[i].band + 1);
            }
            MAX_BANDS = bands;
            mMinIndex = new int[bands];
            mMaxIndex = new int[bands];
            for (int b = 0; b < bands; b++)
            {
                // An empty band keeps min 0 and max -1, so DataNumberInBand returns 0 for it.
                mMinIndex[b] = 0;
                mMaxIndex[b] = -1;
            }
            // Walking backwards, the first hit for a band sets its max and the last hit sets its
            // min. A band split into separate runs gets a range that spans the gap. Negative bands
            // are ignored.
            for (int i = count - 1; i >= 0; i--)
            {
                int b = mBands[i];
                if (b < 0)
                {
                    continue;
                }
                if (mMaxIndex[b] < 0)
                {
                    mMaxIndex[b] = i;
                }
                mMinIndex[b] = i;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the number of points in the list.
        /// </summary>
        public int Length
        {
            get { return mFrequencies.Length; }
        }

        /// <summary>
        /// Gets a copy of the frequencies (Hz) of all points, in table order.
        /// </summary>
        public double[] Frequencies
        {
            // A copy, so callers cannot change the table.
            get { return (double[])mFrequencies.Clone(); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the band of the point at the table index.
        /// </summary>
        public int Band(int index)
        {
            return mBands[index];
        }

        /// <summary>
        /// Gets the frequency (Hz) of the point at the table index.
        /// </summary>
        public double Frequency(int index)
        {
            return mFrequencies[index];
        }

        /// <summary>
        /// Gets the first table index of the band (0 when the band holds no point).
        /// </summary>
        public int MinIndex(int band)
        {
            return (band >= 0 && band < MAX_BANDS) ? mMinIndex[band] : 0;
        }

        /// <summary>
        /// Gets the last table index of the band (-1 when the band holds no point).
        /// </summary>
        public int MaxIndex(int band)
        {
            return (band >= 0 && band < MAX_BANDS) ? mMaxIndex[band] : -1;
        }

        /// <summary>
        /// Gets the number of points of the band.
        /// </summary>
        public int DataNumberInBand(int band)
        {
            return MaxIndex(band) - MinIndex(band) + 1;
        }

        /// <summary>
        /// Gets the fractional table index of the frequency between the table indices minIndex and maxIndex:
        /// the index of the point below plus the linear fraction of the way to the next point.
        /// Frequencies outside the range are clipped to minIndex or maxIndex.
        /// </summary>
        public double QueryFrequencyIndex(double frequency, int minIndex, int maxIndex)
        {
            // Requires ascending frequencies between minIndex and maxIndex. An empty or inverted
            // range returns minIndex.
            if (maxIndex <= minIndex || frequency <= mFrequencies[minIndex])
            {
                return minIndex;
            }
            if (frequency >= mFrequencies[maxIndex])
            {
                return maxIndex;
            }
            int low = minIndex;
            int high = maxIndex;
            // Keeps mFrequencies[low] <= frequency < mFrequencies[high] until the two indices are
            // adjacent.
            while (high - low > 1)
            {
                int mid = (low + high) / 2;
                if (mFrequencies[mid] <= frequency)
                {
                    low = mid;
                }
                else
                {
                    high = mid;
                }
            }
            double step = mFrequencies[high] - mFrequencies[low];
            // For 1.0e9 Hz at index 4, 1.1e9 Hz at index 5 and a query of 1.025e9 Hz, the result
            // is 4.25. Equal neighbouring frequencies return low.
            return (step > 0) ? low + (frequency - mFrequencies[low]) / step : low;
        }

        #endregion
    }
}
