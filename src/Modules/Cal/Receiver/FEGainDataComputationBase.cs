/*
 * Base for front-end gain handlers that compare measured FE gain point lists against a stored
 * reference set, band by band. A two-column state table supplies the states to process and, from
 * its second column, the reference states, and the constructor also builds index ranges that
 * StateReflect uses to map one gain-state index to another. Setting ReferenceList clones the
 * reference and then calls the subclass's Prepare. Subclasses implement Handle and can use the
 * helpers to cut per-state point lists to a band range and to combine them. ComputeWholeList
 * splits points by band, pairs bands through the abstract BandReflect and combines amplitudes with
 * linear interpolation, and the Save overloads write intermediate lists as CSV text.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Modules.Cal.Receiver
{
    internal abstract class FeGainDataComputationBase : IFeGainHandler
    {
        /// <summary>
        /// Selects the arithmetic in Compute; assign, like any other value, replaces the amplitude
        /// with the interpolated reference value.
        /// </summary>
        protected enum operation { minus = 0, plus = 1, assign = 2 };

        /// <summary>
        /// Holds the new list built by CloneList with deep cloning whenever ReferenceList is set.
        /// </summary>
        private List<FEGain> _Reference;

        /// <summary>
        /// Distinct second-column states of _handlingState, in first-appearance order: 32*, 24*, 8
        /// and -8.
        /// </summary>
        private List<string> _referenState;

        /// <summary>
        /// Each row pairs a state to process with a reference state; the constructor copies column
        /// 0 into _needHandleState and the distinct values of column 1 into _referenState.
        /// </summary>
        protected string[,] _handlingState = new string[,] { {"32","32*"}, 
	                                            {"22","24*"},
                                                {"16", "8"},
                                                {"14", "8"},
                                                {"12", "8"},
                                                {"10", "8"},
                                                {"8", "8"}, 
                                                {"0", "-8"},
                                                {"-2", "-8"},
                                                {"-4", "-8"},
                                                {"-6", "-8"},
                                                {"-8", "-8"}
                                               };


        protected List<string> _needHandleState;

        /// <summary>
        /// Each inner list holds either three indices, an inclusive low-high range plus the index
        /// it maps to, or two indices, an exact index plus its target; StateReflect reads them in
        /// order.
        /// </summary>
        private List<List<int>> _rangIndexList;

        internal FeGainDataComputationBase()
        {
            // Both calls read _handlingState, which is already filled because field initializers
            // run before the constructor body.
            _referenState = ReferenceStates();
            _needHandleState = GetNeedHandleStates();

            // State strings are converted once to FE gain indices; the first dictionary holds
            // range ends and exact keys, and the second holds the targets they map to.
            Dictionary<string, int> _indexDic = new Dictionary<string, int>();

            string state = "-44";
            int index = GetFeGainIndexByState(state);
            _indexDic[state] = index;


            state = "-10";
            index = GetFeGainIndexByState(state);
            _indexDic[state] = index;

            state = "2";
            index = GetFeGainIndexByState(state);
            _indexDic[state] = index;

            state = "6";
            index = GetFeGainIndexByState(state);
            _indexDic[state] = index;

            state = "18";
            index = GetFeGainIndexByState(state);
            _indexDic[state] = index;

            state = "20";
            index = GetFeGainIndexByState(state);
            _indexDic[state] = index;

            state = "24";
            index = GetFeGainIndexByState(state);
            _indexDic[state] = index;

            state = "30";
            index = GetFeGainIndexByState(state);
            _indexDic[state] = index;

            Dictionary<string, int> _indexDic2 = new Dictionary<string, int>();

            state = "-8";
            index = GetFeGainIndexByState(state);
            _indexDic2[state] = index;

            state = "8";
            index = GetFeGainIndexByState(state);
            _indexDic2[state] = index;

            state = "12";
            index = GetFeGainIndexByState(state);
            _indexDic2[state] = index;

            state = "32";
            index = GetFeGainIndexByState(state);
            _indexDic2[state] = index;


           // Entries are added in this order, so StateReflect takes the first match: indices from
           // -44 to -10 map to -8, from 2 to 6 map to 8, exactly 18 maps to 8, exactly 20 maps to
           // 12, and from 24 to 30 map to 32, all compared as index values.
           _rangIndexList = new List<List<int>>();

            List<int> list = new List<int>();



            list.Add(_indexDic["-44"]);
            list.Add(_indexDic["-10"]);
            list.Add(_indexDic2["-8"]);

  
            _rangIndexList.Add(list);

            List<int> list2 = new List<int>();
            
            list2.Add(_indexDic["2"]);
            list2.Add(_indexDic["6"]);
            list2.Add(_indexDic2["8"]);
  
            _rangIndexList.Add(list2);

            List<int> list3 = new List<int>();
            list3.Add(_indexDic["18"]);
            list3.Add(_indexDic2["8"]);
  
            _rangIndexList.Add(list3);

            List<int> list4 = new List<int>();

            list4.Add(_indexDic["20"]);
            list4.Add(_indexDic2["12"]);
            _rangIndexList.Add(list4);

            List<int> list5 = new List<int>();

            list5.Add(_indexDic["24"]);
            list5.Add(_indexDic["30"]);
            list5.Add(_indexDic2["32"]);
            _rangIndexList.Add(list5);

        }

        /// <summary>
        /// The soft-auto flag produced by the string conversion is passed on together with the
        /// integer state.
        /// </summary>
        private int GetFeGainIndexByState(string state)
        { 
            bool isRxSoftAuto = false;
            int intstate = RxFeGainStateUtil.ToIntFeGainState(state, out isRxSoftAuto);
            return RfResponseUtility.FeGainStateToIndex(intstate, isRxSoftAuto);
        }


        private List<string> GetNeedHandleStates()
        {
            List<string> needHandleStates = new List<string>();
            for (int i = 0; i < _handlingState.GetLength(0); i++)
            {
                needHandleStates.Add(_handlingState[i, 0]);
            }
            return needHandleStates;
        }

        /// <summary>
        /// For each state in _needHandleState, takes the gain entry at that state's index and keeps
        /// the points whose band lies in the half-open range from start up to but excluding stop; a
        /// state whose index is past the end of the list is left out of the dictionary.
        /// </summary>
        protected Dictionary<string, List<Point>> GetPortListFromFeGain(List<FEGain> _handledFeGaian, int start, int stop)
        {
            Dictionary<string, List<Point>> p_list = new Dictionary<string, List<Point>>();
            foreach (string state in _needHandleState)
            {
                bool isRxSoftAuto = false;
                int index = RfResponseUtility.FeGainStateToIndex(RxFeGainStateUtil.ToIntFeGainState(state, out isRxSoftAuto), isRxSoftAuto);
                if (index >= _handledFeGaian.Count)
                {
                    continue;
                }
                p_list[state] = _handledFeGaian[index].PointList
                                                      .Where(points => points.band >= start && points.band < stop)
                                                      .ToList();
            }
            return p_list;
        }

        /// <summary>
        /// Keyed by state; only keys present in both dictionaries appear in the result, each as the
        /// des points minus the reference amplitude interpolated at their frequencies. Both input
        /// lists are sorted in place along the way.
        /// </summary>
        protected Dictionary<string, List<Point>> GetDiffer(Dictionary<string, List<Point>> des, Dictionary<string, List<Point>> refere)
        {
            Dictionary<string, List<Point>> result = new Dictionary<string, List<Point>>();
            foreach (KeyValuePair<string, List<Point>> kvp in des)
            {
                if (refere.ContainsKey(kvp.Key))
                {
                    result[kvp.Key] = ComputeWholeList(kvp.Value,
                                                       refere[kvp.Key], operation.minus);

                }
            }
            return result;
        }

        #region GetReferenceList

        /// <summary>
        /// Applies the same half-open band filter as GetPortListFromFeGain, but over the reference
        /// states; the parameter, not the field of the same name, is what gets read.
        /// </summary>
        protected Dictionary<string, List<Point>> GetReferenceList(List<FEGain> _Reference, int start, int end)
        {
            Dictionary<string, List<Point>> p_list = new Dictionary<string, List<Point>>();
            foreach (string state in _referenState)
            {
                bool isRxSoftAuto = false;
                int index = RfResponseUtility.FeGainStateToIndex(RxFeGainStateUtil.ToIntFeGainState(state, out isRxSoftAuto), isRxSoftAuto);
                if (index >= _Reference.Count)
                {
                    continue;
                }
                p_list[state] = _Reference[index].PointList
                                                 .Where(points => points.band >= start && points.band < end)
                                                 .ToList();
            }
            return p_list;
        }

        protected List<string> ReferenceStates()
        {
            List<string> reference = new List<string>();
            for (int i = 0; i < _handlingState.GetLength(0); i++)
            {
                reference.Add(_handlingState[i, 1]);
            }
            reference = reference.Distinct().ToList();
            return reference;
        }
        #endregion

        /// <summary>
        /// A three-entry list matches when the index lies between its first two entries inclusive,
        /// and a two-entry list matches when the index equals its first entry; -1 comes back when
        /// nothing matches. Example: the index of state 18 returns the index of state 8 unless an
        /// earlier range already contains it.
        /// </summary>
        protected int StateReflect(int stateIndex)
        {
            int index = -1;
            foreach (List<int> list in _rangIndexList)
            {
                if (list.Count > 2)
                {
                    if (stateIndex >= list[0] && stateIndex <= list[1])
                    {
                        index = list[2];
                        break;
                    }
                }
                else if (list.Count == 2)
                {
                    if (stateIndex == list[0])
                    {
                        index = list[1];
                        break;
                    }
                }
            }
            return index;
        }



        #region Save

        /// <summary>
        /// Writes one CSV row per point of the first non-null state: band, frequency in MHz, then
        /// each state's amplitude to four decimals. A state list shorter than the first one leaves
        /// its trailing cells out of the later rows.
        /// </summary>
        protected void Save(string name, Dictionary<string, List<Point>> list)
        {
            StringBuilder sb = new StringBuilder();
            List<List<double>> ampList = new List<List<double>>();
            List<string> stateList = new List<string>();

            // This is same for all FE GAIN STATE.
            List<double> freqList = new List<double>();
            List<int> bandList = new List<int>();


            foreach (KeyValuePair<string, List<Point>> kvp in list)
            {
                if (kvp.Value == null)
                {
                    continue;
                }
                stateList.Add(kvp.Key);
                ampList.Add(new List<double>());
                int i = ampList.Count - 1;
                List<Point> points = kvp.Value;

                if (points != null)
                {
                    for (int k = 0; k < points.Count; k++)
                    {
                        if (i == 0)
                        {
                            freqList.Add(points[k].frequency / 1e6);
                            bandList.Add(points[k].band);
                        }
                        ampList[i].Add(points[k].amp);
                    }
                }
            }


            string line = "Band,Frequency";

            for (int j = 0; j < stateList.Count; j++)
            {
                line = line + "," + stateList[j];
            }

            sb.AppendLine(line);



            for (int j = 0; j < freqList.Count; j++)
            {
                if (j < bandList.Count)
                {
                    line = bandList[j].ToString() + "," + freqList[j].ToString(CultureInfo.InvariantCulture);

                    for (int k = 0; k < stateList.Count; k++)
                    {
                        if (j < ampList[k].Count)
                        {
                            line = line + "," + ampList[k][j].ToString("F4");
                        }

                    }
                    sb.AppendLine(line);
                }
            }
            DataSaveUtil.Save(name, sb.ToString(), false);
        }

        /// <summary>
        /// Writes the lists as columns headed by their position, with every line starting with a
        /// comma; shorter columns get empty cells up to the length of the longest one.
        /// </summary>
        protected void Save(string name, List<List<Point>> list)
        {
            StringBuilder sb = new StringBuilder();


            List<List<double>> ampList = new List<List<double>>();
            List<string> indexList = new List<string>();

            for (int i = 0; i < list.Count; i++)
            {
                if (list.Count < 1)
                {
                    continue;
                }
                indexList.Add(i.ToString());
                ampList.Add(new List<double>());
                List<Point> points = list[i];

                if (points != null)
                {
                    for (int k = 0; k < points.Count; k++)
                    {
                        ampList[i].Add(points[k].amp);

                    }
                }
            }

            string line = String.Empty;

            for (int j = 0; j < indexList.Count; j++)
            {
                line = line + "," + indexList[j];
            }

            sb.AppendLine(line);

            // Starts below any count so the first list sets it; with no lists it stays negative,
            // and only the empty header line is written.
            int maxCount = Int32.MinValue;

            foreach (List<double> tempList in ampList)
            {
                maxCount = maxCount < tempList.Count ? tempList.Count : maxCount;
            }

            for (int j = 0; j < maxCount; j++)
            {
                line = String.Empty;
                for (int k = 0; k < indexList.Count; k++)
                {
                    if (j < ampList[k].Count)
                    {
                        line = line + "," + ampList[k][j].ToString("F4");
                    }
                    else
                    {
                        line = line + ",";
                    }
                }
                sb.AppendLine(line);
            }
            DataSaveUtil.Save(name, sb.ToString(), false);
        }


        /// <summary>
        /// Writes the points twice, as per-band columns under name plus _1 and as band, MHz and
        /// amplitude lines under name. Splitting sorts the caller's list in place, so the second
        /// file is ordered by band and then by frequency.
        /// </summary>
        protected void Save(string name, List<Point> list)
        {
            List<int> bands = null;
            List<List<Point>> segmentList =  BandBasedPointList(list, out bands);
            
           
            Save(name + "_1", segmentList);


            StringBuilder sb = new StringBuilder();
            foreach (Point p in list)
            {
                sb.AppendFormat("{0},{1},{2}\n", p.band, p.frequency / 1000000, p.amp);
            }
            DataSaveUtil.Save(name, sb.ToString(), false);
        }
        #endregion
        /// <summary>
        /// Always builds a new list; with deepclone each element is copied by DeepClone, otherwise
        /// by Clone.
        /// </summary>
        protected List<FEGain> CloneList(List<FEGain> list, bool deepclone)
        {
            List<FEGain> clone = new List<FEGain>();
            if (deepclone)
            {
                foreach (FEGain fegain in list)
                {
                    clone.Add(fegain.DeepClone());
                }
            }
            else
            {
                foreach (FEGain fegain in list)
                {
                    clone.Add((FEGain)fegain.Clone());
                }
            }
            return clone;

        }
        // copy list
        protected List<Point> CloneList(List<Point> list)
        {
            // Copies index, band, frequency and amp into new Point values, so the result does not
            // hold the input's elements.
            List<Point> copy = new List<Point>();
            foreach (Point p in list)
            {
                copy.Add(new Point()
                {
                    index = p.index,
                    band = p.band,
                    frequency = p.frequency,
                    amp = p.amp
                });
            }
            return copy;
        }

        /// <summary>
        /// Splits both lists by band, sorting them in place. For each source band, BandReflect
        /// gives a position in the destination segment list, which is ordered by ascending band
        /// rather than indexed by band number. A position out of range drops that band, and results
        /// are concatenated in ascending source band order.
        /// </summary>
        protected List<Point> ComputeWholeList(List<Point> sor, List<Point> des, operation operate)
        {
            List<int> sorBands = null;
            List<int> desBands = null;


           List<List<Point>> sorSegmentList =  BandBasedPointList(sor, out sorBands);
           List<List<Point>> desSegmentList =  BandBasedPointList(des, out desBands);

            List<Point> resultList = new List<Point>();

            for (int i = 0; i < sorSegmentList.Count; i++)
            {
                // reflection
                int desBandIndex = BandReflect(sorBands[i]);


                if (desBandIndex >= 0 && desBandIndex < desSegmentList.Count)
                {
                    resultList.AddRange(Compute(sorSegmentList[i], desSegmentList[desBandIndex], operate));
                }

            }

            return resultList;
        }

        /// <summary>
        /// Called by the ReferenceList setter just after the clone is stored, so an implementation
        /// can read the new reference through ReferenceList.
        /// </summary>
        protected abstract void Prepare();
        /// <summary>
        /// Must return a position in the destination segment list used by ComputeWholeList, or a
        /// negative or too-large value to skip that source band.
        /// </summary>
        protected abstract int BandReflect(int bandin);

        // Create area computation, return area point list.
        private List<List<Point>> BandBasedPointList(List<Point>list, out List<int> bands )
        {
            List<List<Point>> segmentList = new List<List<Point>>();

            // Sorting by band and then by frequency keeps each band's points ascending in
            // frequency, which QueryAndInterplate relies on; this changes the caller's list.
            list.Sort((Point x, Point y) => { return x.band < y.band ? -1 : (x.band > y.band) ? 1 : x.frequency.CompareTo(y.frequency); });


            // Because the list is sorted, distinct bands are collected in ascending order, and
            // bands comes back aligned with the segment list.
            List<int> speList = new List<int>();
            int currentIndex = -1;
            foreach (Point p in list)
            {
                if (currentIndex != p.band)
                {
                    currentIndex = p.band;
                    speList.Add(currentIndex);
                }
            }

            foreach (int band in speList)
            {
                 segmentList.Add(list.Where(points => points.band == band).ToList());
            }
            bands = speList;

            return segmentList;
        }

        /// <summary>
        /// Result points copy index, band and frequency from sor. Example: a sor amp of 5.0 with an
        /// interpolated 2.0 gives 3.0 for minus, 7.0 for plus and 2.0 for assign.
        /// </summary>
        protected List<Point> Compute(List<Point> sor, List<Point> des, operation operate)
        {

            List<Point> result = new List<Point>();
            Point p;
            double temp;
            foreach (Point p0 in sor)
            {
                p = new Point() { index = p0.index, band = p0.band, frequency = p0.frequency };
                temp = QueryAndInterplate(p0.frequency, des);
                switch (operate)
                {
                    case operation.minus:
                        p.amp = p0.amp - temp;
                        break;
                    case operation.plus:
                        p.amp = p0.amp + temp;
                        break;
                    case operation.assign:
                    default:
                        p.amp = temp;
                        break;
                }
                result.Add(p);
            }
            return result;
        }

        /// <summary>
        /// Expects the list in ascending frequency. A null or empty list gives 0, outside the
        /// covered range the nearest end amplitude is used, and inside it the value is interpolated
        /// linearly. Example: 100 MHz at 1.0 and 200 MHz at 3.0 give 2.0 at 150 MHz.
        /// </summary>
        private double QueryAndInterplate(double frequency, List<Point> list)
        {
            if (list == null || list.Count < 1)
            {
                return 0;
            }
            if (frequency <= list.First().frequency)
            {
                return list.First().amp;
            }
            if (frequency >= list.Last().frequency)
            {
                return list.Last().amp;
            }
            for (int i = 1; i < list.Count; i++)
            {
                if (frequency == list[i].frequency)
                {
                    return list[i].amp;
                }
                if (frequency < list[i].frequency)
                {
                    return (list[i - 1].amp + (list[i].amp - list[i - 1].amp) * (frequency - list[i - 1].frequency) / (list[i].frequency - list[i - 1].frequency));
                }
            }
            return 0;
        }

        #region IFeGainHandler Members

        public List<FEGain> ReferenceList
        {
            get
            {
                return _Reference;
            }
            set
            {
                // Storing the clone before calling Prepare means Prepare works on the new copy;
                // the getter returns that copy, not the list that was assigned.
                _Reference = CloneList(value, true);
                Prepare();
            }
        }

        #endregion



        #region IFeGainHandler 成员
        public bool SaveFile
        {
            get;
            set;
        }
        public string FileName
        {
            get;
            set;
        }

        #endregion

        #region IFeGainHandler 成员

        public abstract List<FEGain> Handle(List<FEGain> fegainList);

        #endregion
    }
}
