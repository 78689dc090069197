/*
 * Keeps an ordered list of band-index/frequency pairs for receiver calibration and exposes it by
 * position, as a frequency array, as a count of band runs and through a snapshot enumerator.
 * Entries are copied in on add, so later changes to the caller's objects do not reach the list.
 * Only the band/frequency overload of Add skips entries already present; the other two Add
 * overloads append every entry. FreqBandEnumerator walks a private array copy, so editing the list
 * during a foreach does not affect the loop in progress.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    [Serializable]
    public class FrequencyBandList : IEnumerable<FrequencyBand>
    {
        /// <summary>
        /// Backing store; order of insertion is kept and is what MaxBandNumber and Frequencies rely
        /// on.
        /// </summary>
        private List<FrequencyBand> mList;
        /// <summary>
        /// Read-only access by position; an index outside 0..Length-1 throws from List&lt;T&gt;.
        /// </summary>
        public FrequencyBand this[int frequencyIndex]
        {
            get { return mList[frequencyIndex]; }
        }
        /// <summary>
        /// Builds a new entry and appends it only if the list holds no equal entry under
        /// FrequencyBand's equality, so repeated calls with the same pair add it once.
        /// </summary>
        public void Add(int band, double freqeuncy)
        {
            FrequencyBand bandFreq = new FrequencyBand(){BandIndex = band,Frequency = freqeuncy};
             if (!mList.Contains(bandFreq))
             {
                mList.Add(bandFreq);
            }
        }

        /// <summary>
        /// Appends a copy built from bd's BandIndex and Frequency, with no duplicate check.
        /// </summary>
        public void Add(FrequencyBand bd)
        {
            mList.Add(new FrequencyBand() { BandIndex = bd.BandIndex, Frequency = bd.Frequency });
        }
        /// <summary>
        /// A null or empty list is ignored; each item goes through Add(FrequencyBand), so items are
        /// copied and duplicates are kept.
        /// </summary>
        public void Add(FrequencyBandList list)
        {
            if (list != null && list.Length > 0)
            {
                foreach (var item in list)
                {
                    this.Add(item);
                }
            }
        }

        public void Clear()
        {
            mList.Clear();
        }
        /// <summary>
        /// Removing an entry that is not present leaves the list unchanged.
        /// </summary>
        public void Remove(FrequencyBand freqBand)
        {
            if (mList.Contains(freqBand))
            {
                mList.Remove(freqBand);
            }
        }
        public int Length
        {
            get
            {
                return mList.Count;
            }
        }
        /// <summary>
        /// Returns a new array with one frequency per entry in list order, duplicates included; an
        /// empty list gives an empty array.
        /// </summary>
        public double[] Frequencies
        {
            get { 
                List<double> list = new List<double>();
                foreach(var item in mList){
                    list.Add(item.Frequency);
                }
                return list.ToArray();
            }
        }
        /// <summary>
        /// Makes sure the backing list exists and is empty before any member uses it.
        /// </summary>
        public FrequencyBandList()
        {
            if (mList != null)
            {
                this.Clear();
            }
            else
            {
                mList = new List<FrequencyBand>();
            }
        }
        /// <summary>
        /// Counts runs of consecutive entries with the same band index, not distinct bands; e.g.
        /// bands 1,1,2,2,1 give 3 because band 1 starts a new run after band 2. The result equals
        /// the number of distinct bands only when entries are grouped by band.
        /// </summary>
        public int MaxBandNumber
        {
            get
            {
                int num = 0;
                int lastBand = -1;
                foreach (FrequencyBand freqBand in mList)
                {
                    if (lastBand != freqBand.BandIndex)
                    {
                        num++;
                        lastBand = freqBand.BandIndex;
                    }
                }
                return num;
            }
        }
        #region IEnumerable<FrequencyBand> 成员

        public IEnumerator<FrequencyBand> GetEnumerator()
        {
            // Hands the enumerator a copy of the entries, so later Add, Remove or Clear calls do
            // not disturb an enumeration in progress.
            return new FreqBandEnumerator(this.mList.ToArray());
        }

        #endregion

        #region IEnumerable 成员

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
    /// <summary>
    /// Walks a fixed array; position starts at -1, so MoveNext must be called before Current.
    /// </summary>
    public class FreqBandEnumerator : IEnumerator<FrequencyBand>
    {
        public FrequencyBand[] _list;
        int position = -1;
        public FreqBandEnumerator(FrequencyBand[] list)
        {
            _list = list;
        }
        public bool MoveNext()
        {
            // Advances first, then compares; e.g. with 2 items the calls return true, true, false.
            return (++position < _list.Length);
        }

        public void Reset()
        {
            position = -1;
        }

        object System.Collections.IEnumerator.Current
        {
            get { return Current; }
        }

        void IDisposable.Dispose() { }

        /// <summary>
        /// Before the first MoveNext or after the end, the array index is out of range and is
        /// reported as InvalidOperationException, as IEnumerator callers expect.
        /// </summary>
        public FrequencyBand Current
        {
            get
            {
                try
                {
                    return _list[position];
                }
                catch (IndexOutOfRangeException)
                {
                    throw new InvalidOperationException();
                }
            }
        }
    }
}
