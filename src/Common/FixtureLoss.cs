/*
 * Keeps named ExternalFixtureLoss tables in a dictionary, tracks a collection-wide enable flag and
 * a Modified flag, and combines the enabled tables into one flatness array. SetTable creates or
 * updates a table and enables it; Enable, Disable, Remove and Clear change membership or state and
 * invalidate the combined array. GenerateFlatnessTable must run for a grid before QueryFlatness
 * returns anything other than (1,0). GetOffset sums the enabled tables' offsets at one frequency.
 */
using System;
using System.Collections.Generic;
using Agilent.ModularInstruments.Core.DspLib;
using Agilent.ModularInstruments.Core.Utility.ErrorHelper;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Common
{
    public class FixtureLossCollection
    {
        bool mEnabled;
        private double mLastListStartFrequency;
        private double mLastListFrequencyStep;
        private double mLastListNumPoints;
        private bool mValidLastList;
        private Complex[] mFlatnessArray;
        /// <summary>
        /// Tables keyed by the name given to SetTable.
        /// </summary>
        private readonly Dictionary<string, ExternalFixtureLoss> mTableCache = new Dictionary<string, ExternalFixtureLoss>();

        public bool Enabled
        {
            get
            {
                return mEnabled;
            }
            set
            {
                // Raises Modified only on an actual change of value.
                Modified |= (value != mEnabled);
                mEnabled = value;
            }
        }

        /// <summary>
        /// Sticky change flag: members here only set it true or OR true into it, never back to
        /// false.
        /// </summary>
        public bool Modified {get; set;}
        public void Clear()
        {
            // Records a change only if the collection was enabled; the tables being dropped are
            // not checked.
            Modified |= Enabled;
            Enabled = false;
            mValidLastList = false;
            mFlatnessArray = null;
            mTableCache.Clear();
        }

        /// <summary>
        /// Throws for an unknown name; Modified is raised only if the table was enabled.
        /// </summary>
        public void Disable(string tableName)
        {
            if (!mTableCache.ContainsKey(tableName))
                throw new Exception(String.Format("tableName \"{0}\" not found in FixtureLoss tables", tableName));
            ExternalFixtureLoss table = mTableCache[tableName];
            Modified |= table.Enabled;
            mValidLastList = false;
            table.Enabled = false;
        }

        public void DisableAll()
        {
            mValidLastList = false;
            foreach (var item in mTableCache)
            {
                Modified |= item.Value.Enabled;
                item.Value.Enabled = false;
            }
        }

        public void Enable(string tableName)
        {
            if (!mTableCache.ContainsKey(tableName))
                throw new Exception(String.Format("tableName \"{0}\" not found in FixtureLoss tables", tableName));
            ExternalFixtureLoss table = mTableCache[tableName];
            Modified |= (!table.Enabled);
            mValidLastList = false;
            table.Enabled = true;
        }

        public void GetTable(string tableName, out double[] frequency, out double[] offset)
        {
            if (!mTableCache.ContainsKey(tableName))
                throw new Exception(String.Format("tableName \"{0}\" not found in FixtureLoss tables", tableName));
            string name;
            mTableCache[tableName].GetTable(out name, out frequency, out offset);
        }

        /// <summary>
        /// Returns false with offset 0 for an unknown name instead of throwing, unlike the other
        /// lookups.
        /// </summary>
        public bool GetTableOffset(string tableName, int index, out double offset)
        {
            if (!mTableCache.ContainsKey(tableName))
            {
                offset = 0;
                return false;
            }
            return mTableCache[tableName].GetTableValue(index, out offset);
        }

        public string[] GetTableNames()
        {
            string[] names = new string[mTableCache.Count];
            mTableCache.Keys.CopyTo(names, 0);
            return names;
        }

        public List<string> GetEnabledTables()
        {
            List<string> enabletables = new List<string>();
            foreach (var item in mTableCache)
            {
                if (mTableCache[item.Key].Enabled) enabletables.Add(item.Key);
            }

            return enabletables;
        }

        public void Remove(string tableName)
        {
            if (!mTableCache.ContainsKey(tableName))
                throw new Exception(String.Format("tableName \"{0}\" not found in FixtureLoss tables", tableName));
            Modified |= mTableCache[tableName].Enabled;
            mValidLastList = false;
            mTableCache.Remove(tableName);
        }

        /// <summary>
        /// Same as Remove but ignores unknown names.
        /// </summary>
        public void RemoveSafely(string tableName)
        {
            if (mTableCache.ContainsKey(tableName))
            {
                Modified |= mTableCache[tableName].Enabled;
                mValidLastList = false;
                mTableCache.Remove(tableName);
            }
        }

        /// <summary>
        /// Requires equal-length arrays and a non-empty name. An existing table is updated in
        /// place, otherwise a new one is added; either way it ends up enabled and Modified is set.
        /// </summary>
        public void SetTable(string tableName, double[] frequency, double[] offset)
        {
            if (frequency.Length != offset.Length)
                throw new Exception("The frequency and offset vector lengths are not matched.  Unable to set the Fixture Loss table");
            if (String.IsNullOrEmpty(tableName))
                throw new Exception("The table identification argument cannot be null or empty.");
            Modified = true;
            mValidLastList = false;
            ExternalFixtureLoss table;
            if (mTableCache.ContainsKey(tableName))
            {
                table = mTableCache[tableName];
                table.SetTable(tableName, frequency, offset);
            }
            else
            {
                table = new ExternalFixtureLoss();
                table.SetTable(tableName, frequency, offset);
                mTableCache.Add(tableName, table);
            }
            table.Enabled = true;
        }

        /// <summary>
        /// Multiplies the enabled tables' GetFlatnessTable results point by point into
        /// mFlatnessArray; with no enabled table every point is (1,0). The array is rebuilt when
        /// any grid input differs exactly or a change invalidated it. Returns true in every case.
        /// </summary>
        public bool GenerateFlatnessTable(double startFrequency, double frequencyStep, int nPoints)
        {
            if (!Enabled) return true;
            if (!(mValidLastList &&
                (mFlatnessArray != null) &&
                (mLastListStartFrequency == startFrequency) &&
                (mLastListFrequencyStep == frequencyStep) &&
                (mLastListNumPoints == nPoints)))
            {
                if (mFlatnessArray == null || mFlatnessArray.Length != nPoints)
                {
                    mFlatnessArray = new Complex[nPoints];
                }                
                bool firstInterpolate = true;
                foreach (var kvp in mTableCache)
                {
                    ExternalFixtureLoss table = kvp.Value;
                    if (!table.Enabled) continue;
                    // The center is the grid point at index nPoints/2 using integer division, e.g.
                    // 101 points give point 50.
                    double rfCenterFrequency = startFrequency + frequencyStep * (nPoints / 2);
                    var tableFlatness = table.GetFlatnessTable(startFrequency, frequencyStep, rfCenterFrequency, nPoints);
                    if (firstInterpolate)
                    {
                        // Copied rather than assigned, because GetFlatnessTable returns the
                        // table's own cached array.
                        tableFlatness.CopyTo(mFlatnessArray, 0);
                        firstInterpolate = false;
                    }
                    else
                    {
                        for (int j = 0; j < nPoints; j++)
                        {
                            mFlatnessArray[j] *= tableFlatness[j];
                        }
                    }
                }
                if (firstInterpolate)
                {
                    for (int i = 0; i < mFlatnessArray.Length; i++)
                    {
                        mFlatnessArray[i] = new Complex(1, 0);
                    }
                }
            }
            mLastListStartFrequency = startFrequency;
            mLastListFrequencyStep = frequencyStep;
            mLastListNumPoints = nPoints;
            mValidLastList = true;
            return true;
        }

        /// <summary>
        /// Returns false with offset 0 only when the collection is disabled; otherwise it returns
        /// the sum over enabled tables, which is 0 if none is enabled.
        /// </summary>
        public bool GetOffset(double frequency, out double offset)
        {
            offset = 0;
            if (!Enabled) return false;
            foreach (var kvp in mTableCache)
            {
                ExternalFixtureLoss table = kvp.Value;
                if (!table.Enabled) continue;
                double value;
                table.GetOffset(frequency, out value);
                offset += value;
            }
            return true;
        }

        public Complex QueryFlatness(double currentFreq)
        {
            if (!Enabled || mFlatnessArray == null)
            {
                return new Complex(1, 0);
            }
            // Rounds rather than truncates, e.g. start 1e9, step 1e6 and 1.0026e9 give index 3,
            // which is then clamped to the array.
            int index = (int)System.Math.Round((currentFreq - mLastListStartFrequency) / mLastListFrequencyStep);
            index = System.Math.Max(0, System.Math.Min(index, mFlatnessArray.Length - 1));
            return mFlatnessArray[index];
        }
    }
}
