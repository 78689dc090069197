/*
 * Holds a list of per-band alignment entries and keeps one entry per band value. Assigning a list
 * sorts it in place, drops later entries whose band repeats the one before, then caches the total
 * number of frequencies across the kept entries.
 */
namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// all bands slope and tolerence alignment
    /// </summary>
    internal class BandsAlignmentData
    {
        #region member
        private List<SingleBandAlignmentData> mAlignDataList;
        /// <summary>
        /// Cached frequency count; only the AlignDataList setter refreshes it, so edits through the
        /// getter's live list leave it stale.
        /// </summary>
        private int mTotalNumber = 0;
        #endregion

        #region cstor
        internal BandsAlignmentData()
        {
            if (mAlignDataList == null)
            {
                mAlignDataList = new List<SingleBandAlignmentData>();
            }
            else
            {
                mAlignDataList.Clear();
            }
        }
        #endregion

        #region internal variable
        internal List<SingleBandAlignmentData> AlignDataList
        {
            get
            {
                return mAlignDataList;
            }
            set
            {
                if (value!=null)
                {
                    mAlignDataList.Clear();
                    // The caller's list itself is kept, so the sort and removals below also change
                    // the list that was passed in.
                    mAlignDataList = value;
                    mAlignDataList.Sort();
                    // Must run after the sort, which puts entries with equal bands next to each
                    // other.
                    RemoveRedundant();
                    mTotalNumber = CountTotalFrequecnyNumber();
                }
            }
        }

        internal int TotalFrequenciesNumber
        {
            get
            {
                return mTotalNumber;
            }
        }

        #endregion


        #region private method
  
        /// <summary>
        /// get the total frequnecies number
        /// </summary>
        /// <returns></returns>
        private int CountTotalFrequecnyNumber()
        {
            int totalNumber = 0;
            foreach (var item in AlignDataList)
            {
                // Entries without a frequency array add nothing to the count.
                if (item.Frequencies != null)
                {
                    totalNumber += item.Frequencies.Length;
                }
            }
            return totalNumber;
        }

        /// <summary>
        /// remove duplicated frequencies in one certain band but keep the band slope and tolerence alignment number do not change
        /// </summary>
        private void RemoveRedundant()
        {
            int lastBand = -1;
            int index = 0;
            while (index < AlignDataList.Count)
            {
                SingleBandAlignmentData item = AlignDataList[index];
                // Only the first entry of each run of equal bands is kept; for example, bands
                // 1,1,2 become 1,2.
                if (item.Band!=lastBand)
                {
                    lastBand = item.Band;
                    index++;
                }
                else
                {
                    // Index stays put because the next entry shifts into this slot.
                    AlignDataList.RemoveAt(index);
                }
            }
        }
        #endregion
    }
}
