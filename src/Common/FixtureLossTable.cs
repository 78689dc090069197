using System;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Common
{
    /// <summary>
    /// One named fixture loss table: a list of frequencies (Hz) and the loss offsets (dB) measured at them.
    /// The base of ExternalFixtureLoss; FixtureLossCollection keeps one per table name.
    /// </summary>
    public class FixtureLossTable
    {
        #region Fields
        private string mTableName = string.Empty;
        private double[] mFrequency = new double[0];
        private double[] mOffset = new double[0];
        #endregion

        #region Properties
        /// <summary>
        /// True when the table takes part in the correction.
        /// </summary>
        public bool Enabled { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Stores the table; the frequencies must be ascending and match the offsets in length.
        /// </summary>
        public void SetTable(string tableName, double[] frequency, double[] offset)
        {
            // An empty table is rejected here, so GetOffset's empty case only arises before the
            // first successful SetTable.
            if (frequency == null || offset == null || frequency.Length != offset.Length || frequency.Length == 0)
                throw new ArgumentException("The frequency and offset vectors must be non-empty and of the same length.");
            // Frequencies must be strictly ascending: Array.BinarySearch in GetOffset needs sorted
            // input, and a repeated frequency would make the interpolation divisor zero.
            for (int i = 1; i < frequency.Length; i++)
            {
                if (frequency[i] <= frequency[i - 1])
                    throw new ArgumentException("The fixture loss frequencies must be in ascending order.");
            }
            mTableName = tableName;
            // Copies are stored, so later changes to the caller's arrays do not alter the table.
            mFrequency = (double[])frequency.Clone();
            mOffset = (double[])offset.Clone();
        }

        /// <summary>
        /// Returns copies of the table name, frequencies and offsets.
        /// </summary>
        public void GetTable(out string tableName, out double[] frequency, out double[] offset)
        {
            tableName = mTableName;
            frequency = (double[])mFrequency.Clone();
            offset = (double[])mOffset.Clone();
        }

        /// <summary>
        /// Returns the offset of the table point at index; false when the index is outside the table.
        /// </summary>
        public bool GetTableValue(int index, out double offset)
        {
            offset = 0;
            if (index < 0 || index >= mOffset.Length) return false;
            offset = mOffset[index];
            return true;
        }

        /// <summary>
        /// Returns the offset (dB) at a frequency, interpolated linearly between the table points and
        /// held at the first/last point outside the table; false when the table is empty.
        /// </summary>
        public bool GetOffset(double frequency, out double offset)
        {
            offset = 0;
            int n = mFrequency.Length;
            if (n == 0) return false;
            if (frequency <= mFrequency[0]) { offset = mOffset[0]; return true; }
            if (frequency >= mFrequency[n - 1]) { offset = mOffset[n - 1]; return true; }
            // A hit returns the exact point. A miss returns the complement of the index of the
            // first larger frequency, which the two clamps above keep within 1..n-1.
            int upper = Array.BinarySearch(mFrequency, frequency);
            if (upper >= 0) { offset = mOffset[upper]; return true; }
            upper = ~upper;
            int lower = upper - 1;
            // Example: points (1e9 Hz, -1.0 dB) and (2e9 Hz, -3.0 dB) give -1.0 + (-2.0)(0.5) =
            // -2.0 dB at 1.5e9 Hz.
            offset = mOffset[lower] + (mOffset[upper] - mOffset[lower]) * (frequency - mFrequency[lower]) / (mFrequency[upper] - mFrequency[lower]);
            return true;
        }
        #endregion
    }
}
