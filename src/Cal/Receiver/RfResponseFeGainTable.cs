/*
 * Builds default front-end gain tables, where each entry is an FEGain holding a state, a table
 * number, a port and a point list with one amplitude at every frequency. CreateDefaultFeGainTable
 * calls the virtual CreateDefaultFeGainState for each index, which gets the state and amplitude
 * from FeGainAndAmp and, in the base class, from GetAmp. FastDefaultTable replaces FeGainAndAmp
 * with three fixed tiers. RfResponseCalDefaultTable replaces GetAmp with a state offset plus a
 * per-port reference gain from a delegate.
 */
using System;
using System.Collections.Generic;
using Agilent.MimeVia.ModuleDriver.Interfaces.DataModels;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver;
namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    /// <summary>
    ///用于构造RfResponseData.FESetList时的类
    /// </summary>
    public class RfResponseFeGainTableCreate
    {
        /// <summary>
        /// 创建一个Default的FeGainState
        /// </summary>
        /// <param name="listFEGain"></param>
        /// <param name="feGainIndex"></param>
        /// <param name="bandlist"></param>
        /// <param name="toZero"></param>
        /// <param name="tableNumber"></param>
        public virtual void CreateDefaultFeGainState(List<FEGain> listFEGain, int feGainIndex, int tableNumber, int port, FrequencyBandList bandlist, bool toZero)
        {
            // A new FEGain with an empty point list is built on each call, so earlier points at
            // that slot are not kept.
            FEGain feGainState = new FEGain();

            feGainState.PointList = new List<Point>();

            int feGainState1;
            double amp = FeGainAndAmp(feGainIndex, toZero, out feGainState1, port);

            CreateDefaultFreqList(bandlist, amp, ref feGainState);
            feGainState.FEGainState = feGainState1;
            feGainState.tablenumber = tableNumber;
            feGainState.port = port;
            // An existing slot at feGainIndex is replaced; otherwise the entry is appended, and it
            // lands at feGainIndex only when the list is exactly that long.
            if (listFEGain.Count > feGainIndex)
            {
                listFEGain[feGainIndex] = feGainState;
            }
            else
            {
                listFEGain.Add(feGainState);
            }
        }


        /// <summary>
        /// 创建一个Default的FeGainState		
        /// </summary>
        public void CreateDefaultFeGainTable(List<FEGain> listFEGain, int startIndex, int stateNumber,int port, FrequencyBandList bandlist, bool toZero)
        {
            // Gain indices always run from 0 to stateNumber-1, and startIndex only offsets the
            // table numbers; startIndex 5 with 3 states gives indices 0, 1, 2 and tables 5, 6, 7.
            int tableNumber = startIndex;
            for (int i = 0; i < stateNumber; ++i)
            {
                CreateDefaultFeGainState(listFEGain, i, tableNumber, port, bandlist, toZero);
                tableNumber++;
            }
        }

        private void CreateDefaultFreqList(FrequencyBandList bandlist, double amp, ref FEGain FEGainState)
        {
            Point point = new Point();
            point.amp = amp;
            // Every point gets the same amplitude, and each point's index is its position in the
            // list.
            if (bandlist != null)
            {
                for (int i = 0; i < bandlist.Length; ++i)
                {
                    point.frequency = bandlist[i].Frequency;
                    point.band = bandlist[i].BandIndex;
                    point.index = i;
                    if (FEGainState.PointList.Count > i)
                    {
                        FEGainState.PointList[i] = point;
                    }
                    else
                    {
                        FEGainState.PointList.Add(point);
                    }
                }
            }
            else
            {
                // Without a band list, six points are made at 0 to 5e9 in steps of 1e9, all in
                // band 0.
                for (int i = 0; i < 6; ++i)
                {
                    point.frequency = 1e9 * i;
                    point.band = 0;
                    point.index = i;
                    if (FEGainState.PointList.Count > i)
                    {
                        FEGainState.PointList[i] = point;
                    }
                    else
                    {
                        FEGainState.PointList.Add(point);
                    }

                }
            }

        }
        /// <summary>
        /// 得到当前FeGainState的幅度信息.
        /// </summary>
        /// <param name="feGainState">隶属于FeGainIndex的中的第几个状态</param>
        /// <param name="feGainIndex">FeGainIndex</param>
        /// <param name="isEqiv">可用于FeGainState的某一个状态与下一个状态之间是否为一个等价态。</param>
        /// <returns></returns>
        protected virtual double GetAmp(int feGainIndex,int feGainState, bool isEqiv,int port)
        {
            double amp = 0.0;
            // For an equivalent state the amplitude follows the index mapped back from the state
            // through FeGainStateToIndex; otherwise it follows the gain index itself.
            int tempgainState = isEqiv ? RfResponseUtility.FeGainStateToIndex(feGainState, false) : feGainIndex;

            // Indices 19-22 and 27-30 get 0 and indices 31-38 get a fixed value from the table
            // below; all others get -66 plus 2 per step, so step 10 gives -46.
            if ((feGainIndex >= 19 && feGainIndex < 23) ||
                (feGainIndex >= 27 && feGainIndex < 31)
                )
            {
                //do nothing
                amp = 0.0;
            }
            else
            {
                if (feGainIndex>=31 && feGainIndex < 39)
                {
                    switch (feGainIndex)
                    {
                        case 31:
                            amp = 10;
                            break;
                        case 32:
                            amp = 8;
                            break;
                        case 33:
                            amp = 8;
                            break;
                        case 34:
                            amp = 8;
                            break;
                        case 35:
                            amp = 10;
                            break;
                        case 36:
                            amp = 12;
                            break;
                        case 37:
                            amp = 14;
                            break;
                        case 38:
                            amp = 16;
                            break;
                        default:
                            break;
                    }
                    return amp;
                }
                //normal
                amp = -66 + tempgainState * 2;
            }
            return amp;
        }
        protected virtual double FeGainAndAmp(int feGainIndex, bool toZero, out int feGainState, int port)
        {
            bool isEqIv = false;
            // The state is always filled through the index-to-state mapping, even when toZero
            // makes the amplitude 0.
            feGainState = RfResponseUtility.FeGainIndexToState(feGainIndex, out isEqIv);

            if (toZero)
            {
                return 0.0;
            }
            return GetAmp(feGainIndex, feGainState, isEqIv,port);
        }
    }


    /// <summary>
    /// 快速校准使用的默认FeGain表。
    /// </summary>
    public class FastDefaultTable : RfResponseFeGainTableCreate
    {
        protected override double FeGainAndAmp(int feGainIndex, bool toZero, out int feGainState, int port)
        {
             double amp = 0.0;

            // Three tiers by index: below 1 gives state -8 and -30, 1 gives state 8 and -14, and 2
            // or more gives state 32 and 16; toZero zeroes only the amplitude.
            if (feGainIndex < 1)
            {
                feGainState = -8;
                amp = -15 * 2;
            }
            else if (feGainIndex<2)
            {
                feGainState = 8;
                amp =  -7 * 2;
            }
            else
            {
                feGainState = 32;
                amp = 8 * 2;
            }

            if (toZero)
            {
                return 0.0;
            }
            else
            {
                return amp;
            }
        }
    }
    public class RfResponseCalDefaultTable : RfResponseFeGainTableCreate
    {
        public RfResponseCalDefaultTable(RefGainDelegate refgainDelegate)
        {
            // A null delegate leaves RefGain unset; it can still be assigned later, and GetAmp
            // throws until it is.
            if (refgainDelegate != null)
            {
                RefGain = refgainDelegate;
            }
        }
        public delegate double RefGainDelegate(int port);

        public RefGainDelegate RefGain { get; set; }

        protected override double GetAmp(int feGainIndex, int feGainState, bool isEqiv, int port)
        {
            // The state is replaced by index range: below 19 gives -8, 23-26 gives 8, 31-38 comes
            // from the table and anything higher gives 0, while 19-22 and 27-30 keep the incoming
            // state. The port's reference gain is added to the result, so index 32 with a
            // reference gain of -20 gives -8.
            int state = feGainState;
            if (feGainIndex < 19)
            {
                state = -8;
            }
            else if (feGainIndex >=23 && feGainIndex <27 )
            {
                state = 8;
            }
            else if (feGainIndex >= 31 )
            {
                switch (feGainIndex)
                {
                    case 31:
                        state = 8;
                        break;
                    case 32:
                        state = 12;
                        break;
                    case 33:
                        state = 14;
                        break;
                    case 34:
                        state = 16;
                        break;
                    case 35:
                        state = 16;
                        break;
                    case 36:
                        state = 16;
                        break;
                    case 37:
                        state = 16;
                        break;
                    case 38:
                        state = 16;
                        break;
                    default:
                        state = 0;
                        break;
                }
            }
            if (RefGain == null)
            {
                throw new Exception("please assign the delegation!");
            }
            return state + this.RefGain(port);
        }

    }
}
