/*
 * Stores receiver step-calibration results in two maps. The first is keyed by IF channel:
 * attenuation setting, full-scale level, LO feedthrough, EVM, complex filter response and an
 * index. The second is keyed by IF frequency: pole/zero data and rows of nulling DAC values. The
 * constructor that takes a channel configuration builds one entry per configured channel and IF
 * path. ResetDataStructure then overwrites those entries with defaults without adding or removing
 * any. The copy constructor and Clone deep-copy every entry through each entry's own Copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.DownConverter;
using SDBackusLib;
using Agilent.ModularInstruments;
using Agilent.ModularInstruments.Core.DspLib;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    [Serializable]
    internal class StepCalPathData : IStepCalDataVersusPath
    {

        IfAttenSetting mIFAttIndex;
        double mFullScaleDBm;
        double mLoFeedthrough;
        double mEvm;
        Complex[] mFilt;
        int mNormlIndex;

        public IfAttenSetting IFAttIndex
        {
            get
            {
                return mIFAttIndex;
            }

            set
            {
                mIFAttIndex = value;
            }
        }
        public double FullScaleDBm
        {
            get
            {
                return mFullScaleDBm;
            }

            set
            {
                mFullScaleDBm = value;
            }
        }
        public double LoFeedthrough
        {
            get
            {
                return mLoFeedthrough;
            }

            set
            {
                mLoFeedthrough = value;
            }
        }
        public double Evm
        {
            get
            {
                return mEvm;
            }

            set
            {
                mEvm = value;
            }
        }
        public Complex[] Filt
        {
            get
            {
                return mFilt;
            }

            // Stores the result of NewAndCopy rather than the caller's array.
            set
            {
                mFilt = value.NewAndCopy();
            }
        }
        public int NormlIndex
        {
            get
            {
                return mNormlIndex;
            }

            set
            {
                mNormlIndex = value;
            }
        }

        public IStepCalDataVersusPath Copy()
        {
            var tmp = new StepCalPathData();
            // The value passes through the Filt setter, so NewAndCopy is applied a second time.
            tmp.Filt = Filt.NewAndCopy();
            tmp.FullScaleDBm = this.FullScaleDBm;
            // Builds a new IfAttenSetting from the current one instead of sharing the reference.
            tmp.IFAttIndex = new IfAttenSetting(this.IFAttIndex);
            tmp.LoFeedthrough = this.LoFeedthrough;
            tmp.Evm = this.Evm;
            tmp.NormlIndex = this.NormlIndex;
            return tmp;
        }

        public override string ToString()
        {
            // Pre- and post-attenuation print as 0 when no setting exists. NormlIndex is an int
            // but uses F3 too, so an index of 2 prints as 2.000.
            return string.Format("{0}, {1}, {2:F3}, {3:F3}, {4:F3}, {5:F3}", mIFAttIndex != null ? mIFAttIndex.PreAtt : 0, mIFAttIndex != null ? mIFAttIndex.PostAtt : 0, mFullScaleDBm, mLoFeedthrough, mEvm, mNormlIndex);
        }

    }

    [Serializable]
    internal class StepCalIFPathData : IStepCalDataVersusIFPathes
    {

        PoleZeroData mPoleAndZero;
        int[][] mNullingDac;

        public PoleZeroData PoleAndZero
        {
            get
            {
                return mPoleAndZero;
            }

            // Null is ignored. A non-null value is stored by reference, not copied.
            set
            {
                if (value != null)
                {
                    mPoleAndZero = value;
                }
            }
        }

        public int[][] NullingDac
        {
            get
            {
                return mNullingDac;
            }

            set
            {
                if (value != null)
                {
                    // Array.Clone on a jagged array copies only the outer array, so the rows stay
                    // shared with the caller. That is why Copy rebuilds each row element by
                    // element.
                    mNullingDac = (int[][])value.Clone();
                }
            }
        }

        public IStepCalDataVersusIFPathes Copy()
        {
            IStepCalDataVersusIFPathes newCopy = new StepCalIFPathData();
            newCopy.PoleAndZero = mPoleAndZero.Clone();
            // The setter clones this outer array. The row writes below still land in the stored
            // array, because the getter returns that stored array.
            newCopy.NullingDac = new int[mNullingDac.Length][];
            for (int i = 0; i < newCopy.NullingDac.Length; i++)
            {
                newCopy.NullingDac[i] = new int[mNullingDac[i].Length];
                for (int k = 0; k < newCopy.NullingDac[i].Length; k++)
                {
                    newCopy.NullingDac[i][k] = mNullingDac[i][k];
                }
            }
            return newCopy;
        }

        public override string ToString()
        {
            var tmp = new StringBuilder();
            // After the pole/zero text, each nulling row becomes one line with a comma after every
            // value. For example, a row {1, 2} prints as "1,2,".
            tmp.AppendLine(mPoleAndZero.ToString());
            for (int i = 0; i < mNullingDac.Length; i++)
            {
                for (int k = 0; k < mNullingDac[i].Length; k++)
                {
                    tmp.Append(string.Format("{0},", mNullingDac[i][k]));
                }
                tmp.AppendLine();
            }
            return tmp.ToString();
        }

    }

    [Serializable]
    internal class StepCalData : ICloneable
    {
        Dictionary<IRxIFChannel, IStepCalDataVersusPath> mPathesData;
        Dictionary<IfFrequencies, IStepCalDataVersusIFPathes> mIFPathData;

        public Dictionary<IRxIFChannel, IStepCalDataVersusPath> PathData
        {
            get { return mPathesData; }
        }
        public Dictionary<IfFrequencies, IStepCalDataVersusIFPathes> IFPathData
        {
            get { return mIFPathData; }
        }
        /// <summary>
        /// Ref10PhaseDetectVolts and AdcClockShift are copied by the copy constructor and printed
        /// by ToString, but the reset methods don't touch them.
        /// </summary>
        public double Ref10PhaseDetectVolts { get; set; }
        public double AdcClockShift { get; set; }

        public Complex[][] Response
        {

            // Channels whose filter is null are skipped. The result can therefore be shorter than
            // PathData, and its positions need not line up with FullScalDBm, which has one value
            // per channel.
            get
            {
                var tmpData = new List<Complex[]>();
                foreach (var e in mPathesData)
                {
                    if (e.Value.Filt != null)
                    {
                        tmpData.Add((Complex[])e.Value.Filt.Clone());
                    }
                }


                return tmpData.ToArray();
            }
        }

        public double[] FullScalDBm
        {
            get
            {
                var tmpData = new List<double>();
                foreach (var e in mPathesData)
                {
                    tmpData.Add(e.Value.FullScaleDBm);
                }
                return tmpData.ToArray();
            }
        }

        /// <summary>
        /// If the configuration is null, both maps stay null, just as with the parameterless
        /// constructor.
        /// </summary>
        internal StepCalData(IRxIFChannels ifcfg)
        {
            CreateAndInitializeDataStructure(ifcfg);
        }

        internal StepCalData()
        {
        }

        /// <summary>
        /// deep copy
        /// </summary>
        internal StepCalData(StepCalData data)
        {
            // Builds new dictionaries and copies every value through its Copy method. The key
            // objects themselves are shared with the source.
            mPathesData = new Dictionary<IRxIFChannel, IStepCalDataVersusPath>();
            foreach (var e in data.PathData)
            {
                mPathesData[e.Key] = e.Value.Copy();
            }
            mIFPathData = new Dictionary<IfFrequencies, IStepCalDataVersusIFPathes>();
            foreach (var e in data.IFPathData)
            {
                mIFPathData[e.Key] = e.Value.Copy();
            }
            Ref10PhaseDetectVolts = data.Ref10PhaseDetectVolts;
            AdcClockShift = data.AdcClockShift;
        }

        /// <summary>
        /// clear and reset
        /// </summary>
        internal void ResetDataStructure(int size, double delay, Dictionary<IfFrequencies, PoleZeroData> defaultPolse, TargetResponse targetResponse)
        {
            // Only entries that already exist are reset, so the maps must first be built from a
            // configuration.
            ResetPathData(mPathesData, size, delay, targetResponse);
            ResetIFPathData(mIFPathData, defaultPolse);
        }

        public object Clone()
        {
            return new StepCalData(this);
        }

        public override string ToString()
        {
            var tmp = new StringBuilder();
            tmp.AppendLine();
            foreach (var e in this.PathData)
            {
                tmp.AppendLine(string.Format("{0},{1},{2}",e.Key.IfFilters,e.Key.IfPath, e.Value.ToString()));
            }
            foreach (var e in this.IFPathData)
            {
                // The key and value text are joined with no separator.
                tmp.AppendLine(string.Format("{0}{1}", e.Key, e.Value.ToString()));
            }
            tmp.AppendLine(this.Ref10PhaseDetectVolts.ToString("F3"));
            tmp.AppendLine(this.AdcClockShift.ToString("F3"));
            return tmp.ToString();
        }

        private void CreateAndInitializeDataStructure(IRxIFChannels ifcfg)
        {
            if (ifcfg != null)
            {
                CreatPataData(ref mPathesData, ifcfg);
                CreateIFPathData(ref mIFPathData, ifcfg);
            }
        }
        private void CreateIFPathData(ref Dictionary<IfFrequencies, IStepCalDataVersusIFPathes> data, IRxIFChannels cfg)
        {
            if (data == null)
            {
                data = new Dictionary<IfFrequencies, IStepCalDataVersusIFPathes>();
            }
            else
            {
                // Reusing an existing map clears it first, so entries from an earlier
                // configuration don't survive.
                data.Clear();
            }
            foreach (var e in cfg.IFPaths)
            {
                // Assigns through the indexer, so a repeated IF path in the configuration
                // overwrites the earlier entry rather than throwing.
                data[e.IfPath] = new StepCalIFPathData();
                // The outer array gets one slot per nulling frequency configured for this IF path.
                // For example, 3 frequencies give 3 rows, which stay null until ResetIFPathData
                // fills them.
                data[e.IfPath].NullingDac = new int[RxAlignConstant.RxAlignConfiguration.AlignLoNullingCfg.Get(e.IfPath, false).NullingFrequency.Frequencies.Length][];
                // Starts with null pole and zero arrays; ResetIFPathData fills them through Copy.
                data[e.IfPath].PoleAndZero = new PoleZeroData();

            }
        }

        private void CreatPataData(ref Dictionary<IRxIFChannel, IStepCalDataVersusPath> data, IRxIFChannels cfg)
        {
            if (cfg != null)
            {


                if (data == null)
                {
                    data = new Dictionary<IRxIFChannel, IStepCalDataVersusPath>();
                }
                else
                {
                    data.Clear();
                }

                foreach (var e in cfg.Pathes)
                {
                    // Keyed by the value of each configuration entry, so two entries with the same
                    // channel value collapse into one.
                    data[e.Value] = new StepCalPathData();

                }
            }
        }

        private void ResetIFPathData(Dictionary<IfFrequencies, IStepCalDataVersusIFPathes> data, Dictionary<IfFrequencies, PoleZeroData> defaultPolse)
        {
            // Runs only when the default pole/zero map has exactly as many entries as the IF map.
            // On a count mismatch nothing is reset, not even the nulling DAC rows.
            if ((data != null) && (defaultPolse != null) && defaultPolse.Count == data.Count)
            {
                foreach (var e in data)
                {

                    if (defaultPolse.ContainsKey(e.Key))
                    {
                        // Copy returns false and leaves this entry's poles and zeros unchanged if
                        // the default's arrays are null.
                        e.Value.PoleAndZero.Copy(defaultPolse[e.Key]);
                    }
                    for (int i = 0; i < e.Value.NullingDac.Length; i++)
                    {
                        // A fresh four-element array is created for every row, so no two rows or
                        // frequencies share storage.
                        e.Value.NullingDac[i] = new int[] { 43614, 43614, 43614, 43614 };
                    }
                }
            }
        }

        private void ResetPathData(Dictionary<IRxIFChannel, IStepCalDataVersusPath> data, int size, double delay, TargetResponse targetResponse)
        {
            if (data != null)
            {
                foreach (var e in data)
                {
                    e.Value.Evm = 0;
                    e.Value.FullScaleDBm = -6;
                    e.Value.IFAttIndex = new IfAttenSetting(8, 10);
                    e.Value.LoFeedthrough = 0;
                    // Without a target response, the channel keeps its previous filter while its
                    // other fields are reset.
                    if (targetResponse != null)
                    {
                        // The filter is generated per channel from that channel's IF path and
                        // filter setting, at the requested size and delay.
                        e.Value.Filt = targetResponse.CeateAndMakeTargetResponse(e.Key.IfPath, e.Key.IfFilters, size, delay, 1);
                    }

                }
            }
        }
    }
}
