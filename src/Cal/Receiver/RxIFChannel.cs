/*
 * Defines the receiver alignment configuration model: IF paths, IF output filters and the indexed
 * IF channels made by pairing them, LO nulling settings per IF path, and the step-cal, IF
 * attenuation, IF slope and RF response settings that RxAlignConfigure gathers. Most abstract
 * classes here call an abstract Creat, Create, Configure or Initialize from their base
 * constructor. A subclass fills the protected fields there, and the getters only expose them.
 * RxAlignIFCfg crosses every path with every filter to number the channels, and its lookups
 * convert between those numbers and the path, filter and channel objects. NormalFrequency and
 * StepCalFrequencies supply the LO nulling frequency lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.ModularInstruments;
using Agilent.ModularInstruments.Core.DspLib;
using Agilent.ModularInstruments.Core;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio;
using Agilent.MimeVia.ModuleDriver.TRxModule.Modules.Cal.Receiver;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    /// <summary>
    /// Record of one IF path: its enum value, IF frequency and center frequency. The setters are
    /// private, so the values are fixed at construction.
    /// </summary>
    [Serializable]
    public class RxIFPath : IRxIFPath
    {
        public IfFrequencies IfPath
        {
            get;
            private set;
        }

        public double FrequencyOfIfPath
        {
            get;
            private set;
        }

        public double CenterFrequency { get; private set; }

        public RxIFPath(IfFrequencies ifpath,double ifFreq,double cf)
        {
            IfPath = ifpath;
            FrequencyOfIfPath = ifFreq;
            CenterFrequency = cf;
        }
    }

    /// <summary>
    /// Same pattern for an IF output filter: enum value, center frequency and bandwidth, all fixed
    /// at construction.
    /// </summary>
    [Serializable]
    public class RxIFOutPutFilter : IRxIFFilter
    {
        public IfOutputFilters IfFilter
        {
            get;
            private set;
        }


        public double FilterCenterFreqeuncy
        {
            get;
            private set;
        }

        public double FilterBw
        {
            get;
            private set;
        }

        public RxIFOutPutFilter(IfOutputFilters filter, double cf, double bw)
        {
            IfFilter = filter;
            FilterCenterFreqeuncy = cf;
            FilterBw = bw;
        }
    }

    /// <summary>
    /// Identifies an IF channel only by its path and filter enum values. Equals(IFChannel) is true
    /// when both match and false for a null argument.
    /// </summary>
    [Serializable]
    public class IFChannel : IRxIFChannel,IEquatable<IFChannel>
    {

        #region Implementation of IRxIFChannel
        /// <summary>
        /// 读取中频的SPATH的值
        /// </summary>
        public IfFrequencies IfPath
        {
            get;
            private set;
        }

        /// <summary>
        /// 读取中频的滤波器的值
        /// </summary>
        public IfOutputFilters IfFilters
        {
            get;
            private set;
        }
    
       #endregion

       public IFChannel(IfFrequencies ifPath, IfOutputFilters filter)
       {
           this.IfPath = ifPath;
           this.IfFilters = filter;
       }

       /// <summary>
       /// Copies only the two enum values; the frequencies in ifPath and filter are not kept. A
       /// null argument throws NullReferenceException.
       /// </summary>
       public IFChannel(RxIFPath ifPath,RxIFOutPutFilter filter)
       {
           IfPath = ifPath.IfPath;
           IfFilters = filter.IfFilter;
       }
    
       #region Implementation of IEquatable<IFChannel>

       public bool Equals(IFChannel other)
       {
           if (other == null)
           {
               return false;
           }
           if (IfFilters == other.IfFilters && IfPath == other.IfPath)
           {
               return true;
           }
           return false;
       }

       #endregion
    }

    /// <summary>
    /// Base for IF channel tables. The subclass's Creat supplies the path and filter arrays, and
    /// the constructor numbers every path-by-filter pairing.
    /// </summary>
    [Serializable]
    public abstract class RxAlignIFCfg :IRxIFChannels
    {
        #region Implementation of IRxIFChannelsConfigure

        public IRxIFPath[] IFPaths
        {
            get
            {
                return mIFPath;
            }
        }

        public IRxIFFilter[] IfOutfilters
        {
            get
            {
                return mIFFilter;
            }
        }

        public Dictionary<int, IRxIFChannel> Pathes
        {
            get
            {
                return mPath;
            }
        }

        /// <summary>
        /// Number of entries in mPath: paths × filters when both arrays were set, otherwise 0.
        /// </summary>
        public int Summation
        {
            get
            {
                return mPath.Count;
            }
        }

        #endregion

        /// <summary>
        /// Returns the first path object with a matching enum. Unlike the filter overload, it
        /// throws InvalidOperationException from First when nothing matches.
        /// </summary>
        public IRxIFPath Get(IfFrequencies ifFrequency)
        {
            return mIFPath.Where(path => path.IfPath == ifFrequency).First();
        }

        /// <summary>
        /// Returns the first filter object with a matching enum, or null when none matches.
        /// </summary>
        public IRxIFFilter Get(IfOutputFilters iffilter)
        {
            var tFilter = mIFFilter.Where(filter => filter.IfFilter == iffilter);
            if (tFilter != null && tFilter.Count() > 0)
            {
                return tFilter.First();
            }
            return null;
        }

        /// <summary>
        /// Maps a channel index back to its path object through the channel's path enum. Returns
        /// null for an index not in the table.
        /// </summary>
        public IRxIFPath GetPath(int index)
        {
            if (!mPath.ContainsKey(index))
            {
                return null;
            }
            return Get(mPath[index].IfPath);
        }

        /// <summary>
        /// Maps a channel index back to its filter object through the channel's filter enum.
        /// Returns null for an index not in the table.
        /// </summary>
        public IRxIFFilter GetFilter(int index)
        {
            if (!mPath.ContainsKey(index))
            {
                return null;
            }
            return Get(mPath[index].IfFilters);
        }

        /// <summary>
        /// Reverse lookup from a path and filter pair to its channel index. It returns 0 when no
        /// channel matches, which is also the index of the first path paired with the first filter.
        /// </summary>
        public int GetIndex(IfFrequencies ifFrequency, IfOutputFilters iffilter)
        {
            var hasKey = mPath.Where(path => path.Value.IfFilters == iffilter && path.Value.IfPath == ifFrequency);
            if (hasKey != null && hasKey.Count() > 0)
            {
                return hasKey.First().Key;
            }
            return 0;
        }

        /// <summary>
        /// Same search as GetIndex, but returns the channel object, or null when nothing matches.
        /// </summary>
        public IRxIFChannel Get(IfFrequencies ifFrequency, IfOutputFilters iffilter)
        {
            var hasKey = mPath.Where(path => path.Value.IfFilters == iffilter && path.Value.IfPath == ifFrequency);
            if (hasKey != null && hasKey.Count() > 0)
            {
                return hasKey.First().Value;
            }
            return null;
        }

        /// <summary>
        /// Must assign mIFPath and mIFFilter. It runs from the base constructor, before any derived
        /// constructor body, so it cannot use state that body sets.
        /// </summary>
        protected abstract void Creat();

        protected IRxIFPath[] mIFPath;
        protected IRxIFFilter[] mIFFilter;
        protected Dictionary<int, IRxIFChannel> mPath;

        public RxAlignIFCfg()
        {
            // Creat must run first, because the pairing loop below reads the arrays it fills.
            Creat();
            mPath = new Dictionary<int, IRxIFChannel>();
            // If either array is left null, the table stays empty and Summation is 0.
            if (mIFFilter != null && mIFPath != null)
            {
                int index = 0;
                foreach (var path in mIFPath)
                {
                    foreach (var filter in mIFFilter)
                    {
                        // Index = pathPosition × filterCount + filterPosition. For example, with 2
                        // paths and 3 filters, the second path with the third filter gets 1 × 3 +
                        // 2 = 5.
                        mPath[index++] = new IFChannel(path.IfPath, filter.IfFilter);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Supplies a list of LO nulling frequencies; NormalFrequency and StepCalFrequencies fill it.
    /// </summary>
    [Serializable]
    internal abstract class LoNullingFrequencies
    {
        internal abstract double[] Frequencies
        {
            get;
        }
    }

    /// <summary>
    /// Nulling settings for one IF path: slope and iteration values, the frequencies to null at and
    /// a verification limit. All are read-only after construction.
    /// </summary>
    [Serializable]
    internal class NullingIFPathCfg
    {
        private Complex mSlopeValue;
        internal Complex SlopeValue
        {
            get { return mSlopeValue; }
        }

        private Complex mIterationValue;

        internal Complex IterationValue
        {
            get { return mIterationValue; }
        }

        private LoNullingFrequencies mNullingFrequency;

        internal LoNullingFrequencies NullingFrequency
        {
            get { return mNullingFrequency; }
        }

        private IRxIFPath mIFPath;

        internal IRxIFPath IFPath
        {
            get { return mIFPath; }
        }

        private double mVerificationLimits;

        internal double VerificationLimits
        {
            get { return mVerificationLimits; }
        }

        internal NullingIFPathCfg(IRxIFPath path, LoNullingFrequencies frequencies, Complex slope, Complex iterate, double limits)
        {
            mSlopeValue = slope;
            mIterationValue = iterate;
            // A null path or frequency set leaves the field null, so IFPath and NullingFrequency
            // can return null.
            if (frequencies != null)
            {
                mNullingFrequency = frequencies;
            }
            if (path != null)
            {
                mIFPath = path;
            }
            mVerificationLimits = limits;
        }
    }

    /// <summary>
    /// Holds two nulling tables, one for normal use and one for step cal. The subclass's Creat
    /// builds both from the IF channel configuration passed to the constructor.
    /// </summary>
    [Serializable]
    internal abstract class RxAlignLoNullingIFCfg
    {
        protected NullingIFPathCfg[] mNulingIFPathNormal;

        internal NullingIFPathCfg[] NulingIFPathNormal
        {
            get { return mNulingIFPathNormal; }
        }

        protected NullingIFPathCfg[] mNulingIFPathStepCal;

        internal NullingIFPathCfg[] NulingIFPathStepCal
        {
            get { return mNulingIFPathStepCal; }
        }

        /// <summary>
        /// Chooses the normal or step-cal table by the flag and returns the first entry for the IF
        /// path, or null. Every entry in the chosen table needs a non-null IFPath, because the
        /// filter reads cfg.IFPath.IfPath.
        /// </summary>
        internal NullingIFPathCfg Get(IfFrequencies ifFrequency,bool normal)
        {
            var pathCfgs = normal ? mNulingIFPathNormal.Where(cfg => cfg.IFPath.IfPath == ifFrequency) : mNulingIFPathStepCal.Where(cfg => cfg.IFPath.IfPath == ifFrequency);

            if (pathCfgs != null && pathCfgs.Count() > 0)
            {
                return pathCfgs.First();
            }
            return null;
        }

        protected abstract void Creat(IRxIFChannels ifCfg);

        internal RxAlignLoNullingIFCfg(IRxIFChannels ifCfg)
        {
            Creat(ifCfg);
        }
    }


    /// <summary>
    /// Root of the receiver alignment settings. Initialize runs from the constructor and must set
    /// the six protected parts that the getters expose.
    /// </summary>
    [Serializable]
    internal abstract class RxAlignConfigure
    {
        protected StepAlignCalAttachConfig mStepCalAttachCfg;

        protected IRxIFChannels mAlignCfg;
        protected RxAlignLoNullingIFCfg mAlignLoNullingCfg;
        protected IFAttAdditioanalCFG mIFAttAdditionalCfg;
        protected IFSlopeAdditionalCfg mIFSlopeAdditionalCfg;
        protected RFResponseAdditionalCfg mRfResponseAdditionalCfg;

        internal RxAlignConfigure()
        {
            Initialize();
        }

        internal IRxIFChannels AlignConfiguration
        {
            get
            {
                return mAlignCfg;
            }
        }

        internal RxAlignLoNullingIFCfg AlignLoNullingCfg
        {
            get
            {
                return mAlignLoNullingCfg;
            }
        }

        internal StepAlignCalAttachConfig StepCalAttachCfg
        {
            get
            {
                return mStepCalAttachCfg;
            }
        }

        internal IFAttAdditioanalCFG IFAttAdditionalCfg
        {
            get
            {
                return mIFAttAdditionalCfg;
            }
        }

        internal IFSlopeAdditionalCfg IFSlopeAdditionalCfg
        {
            get
            {
                return mIFSlopeAdditionalCfg;
            }
        }

        internal RFResponseAdditionalCfg RfResponseAdditionalCfg
        {
            get
            {
                return mRfResponseAdditionalCfg;
            }
        }

        /// <summary>
        /// Channel count of the IF channel table. This sum and the two below throw
        /// NullReferenceException if Initialize left mAlignCfg null.
        /// </summary>
        internal int IFPathSum
        {
            get
            {
                return AlignConfiguration.Summation;
            }
        }

        /// <summary>
        /// Counts IF path objects, not channels.
        /// </summary>
        internal int IFFrequencySum
        {
            get
            {
                return AlignConfiguration.IFPaths.Length;
            }
        }

        internal int IFOutputFilterSum
        {
            get
            {
                return AlignConfiguration.IfOutfilters.Length;
            }
        }

        protected abstract void Initialize();
    }


    /// <summary>
    /// Normal LO nulling frequencies: -25 MHz to 90 MHz in 5 MHz steps, plus an extra point 1 kHz
    /// below each of 0, 25, 50 and 75 MHz.
    /// </summary>
    [Serializable]
    internal class NormalFrequency : LoNullingFrequencies
    {
        private double[] mFrequencies;

        internal override double[] Frequencies
        {
            get { return mFrequencies; }
        }
        internal NormalFrequency()
        {
            mFrequencies = ConfigueFrequencies(-25e6, 9E7, 5e6);
        }

        /// <summary>
        /// Offset and tolerance for the extra points, in hertz. As a field initializer it is set
        /// before the constructor body calls ConfigueFrequencies.
        /// </summary>
        private double specialStep = 1000;

        private double[] ConfigueFrequencies(double start = -25e6, double stop = 9E7, double step = 5e6)
        {
            
            // Length = round((stop − start) / step) + 5. With the defaults that is 23 + 5 = 28:
            // the 24 grid points from -25 MHz to 90 MHz plus the 4 extra points.
            double[] list = new double[(int)Math.Round(((stop - start) / step))+5];
            int indexI = 0;
            int indexJ = 0;
            for(int index = 0;index<list.Length;index++)
            {          
                double f = start + indexJ * step;
                // When the grid value is within specialStep of the next multiple of 25 MHz (indexI
                // × 25e6, starting at 0), it is stored 1 kHz lower and only indexI advances. The
                // next pass then stores the same grid value unchanged. For example, at f = 0 the
                // list gets -1000 and then 0. -25 MHz is not doubled, because the first multiple
                // compared is 0.
                if(Math.Abs(f - indexI * 25e6)<specialStep)
                {
                    list[index] = f - specialStep;
                    indexI++;
                }
                else
                {
                    list[index] = f;
                    indexJ++;
                }
            }
            return list;
        }
    }
    /// <summary>
    /// Step-cal LO nulling frequencies: -25, 0, 25 and 50 MHz.
    /// </summary>
    [Serializable]
    internal class StepCalFrequencies : LoNullingFrequencies
    {
        private double[] mFrequencies;

        internal override double[] Frequencies
        {
            get { return mFrequencies; }
        }

        internal StepCalFrequencies()
        {
            mFrequencies = ConfigueFrequencies();
        }

        protected double[] ConfigueFrequencies()
        {
            double[] freqs = new double[] { -25e6,
          
            0, 25e6,
           
            50e6 };
            // t is 0, so the loop leaves the four values as listed.
            double t = 0;
            for (int i = 0; i < freqs.Length; i++)
            {
                freqs[i] += t;
            }
            return freqs;
        }
    }

    /// <summary>
    /// LO frequency offset kept per IF output filter in StepAlignCalAttachConfig.IFBwCfg.
    /// </summary>
    [Serializable]
    internal class StepCalCfgIFBwFilterUnit
    {
        internal double LoFrequencyOffSet
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Per-channel step-cal flags. OnlyData is StepCalDataName.None when not given.
    /// </summary>
    [Serializable]
    internal class StepCalPathAdditionalCFG
    {
        internal bool Optimize
        {
            get;
            set;
        }

        internal bool Synchronize
        {
            get;
            set;
        }

        internal StepCalDataName OnlyData
        {
            get;
            set;
        }

        internal StepCalPathAdditionalCFG(bool optimize, bool sync, StepCalDataName only = StepCalDataName.None)
        {
            OnlyData = only;
            Optimize = optimize;
            Synchronize = sync;
        }
    }
    /// <summary>
    /// Step-cal settings: target response, per-filter LO offsets, default pole and zero data per IF
    /// path, a fixed attenuation index and per-channel flags.
    /// </summary>
    [Serializable]
    internal abstract class StepAlignCalAttachConfig
    {
        protected TargetResponse mTargetRespponse;

        protected Dictionary<IfOutputFilters, StepCalCfgIFBwFilterUnit> mIFBwCfg;

        protected Dictionary<IfFrequencies, PoleZeroData> mDefaultPoleZero;

        protected int mFixAttIndex;

        protected Dictionary<IRxIFChannel, StepCalPathAdditionalCFG> mPathAdditiionalCfg;

        internal StepAlignCalAttachConfig()
        {
            // The dictionaries are created before Create runs so the subclass can fill them.
            // mTargetRespponse and mFixAttIndex are left for Create to set; mFixAttIndex stays 0
            // otherwise.
            mIFBwCfg = new Dictionary<IfOutputFilters, StepCalCfgIFBwFilterUnit>();
            mDefaultPoleZero = new Dictionary<IfFrequencies, PoleZeroData>();
            mPathAdditiionalCfg = new Dictionary<IRxIFChannel, StepCalPathAdditionalCFG>();
            Create();
        }

        internal TargetResponse TargetResponse
        {
            get
            {
                return mTargetRespponse;
            }
        }

        internal Dictionary<IfOutputFilters, StepCalCfgIFBwFilterUnit> IFBwCfg
        {
            get
            {
                return mIFBwCfg;
            }
        }

        internal Dictionary<IfFrequencies, PoleZeroData> DefaultPoleAndZero
        {
            get
            {
                return mDefaultPoleZero;
            }
        }

        internal int FixAttIndex
        {
            get
            {
                return mFixAttIndex;
            }
        }

        internal Dictionary<IRxIFChannel, StepCalPathAdditionalCFG> PathAdditiionalCfg
        {
            get
            {
                return mPathAdditiionalCfg;
            }
        }

        protected abstract void Create();

        /// <summary>
        /// True if any part is null. The constructor creates the dictionaries, so this is true only
        /// when Create left the target response null or set a dictionary to null.
        /// </summary>
        internal bool NeedCreate
        {
            get
            {
                return mTargetRespponse == null || mIFBwCfg == null || mDefaultPoleZero == null || mPathAdditiionalCfg == null;
            }
        }
    }

    /// <summary>
    /// IF attenuation settings. Create runs from the constructor and sets MaxSourcePower and
    /// NormalizeIFCF; if it does not, they stay 0 and false.
    /// </summary>
    [Serializable]
    internal abstract class IFAttAdditioanalCFG
    {
        protected double mMaxSourcePower;
        protected bool mNormalizeIFCF;

        internal double MaxSourcePower
        {
            get
            {
                return mMaxSourcePower;
            }
        }

        internal bool NormalizeIFCF
        {
            get
            {
                return mNormalizeIFCF;
            }
        }

        internal IFAttAdditioanalCFG()
        {
            Create();
        }

        protected abstract void Create();
    }

    /// <summary>
    /// Inputs for building IF slope frequency lists: start, stop and step references, a per-index
    /// Step table (empty at construction) and two hooks.
    /// </summary>
    [Serializable]
    internal class IFSlopeFrequencyBuilderCfg
    {
        internal double FilterStartRef
        {
            get;
            set;
        }

        internal double FilterStopRef
        {
            get;
            set;
        }

        internal double FilterStepRef
        {
            get;
            set;
        }

        internal Dictionary<int, double> Step
        {
            get;
            set;
        }

        internal IFSlopeFrequencyBuilderCfg()
        {
            this.Step = new Dictionary<int, double>();
        }

        /// <summary>
        /// Both hooks stay null until assigned, and invoking an unassigned one throws
        /// NullReferenceException.
        /// </summary>
        internal delegate bool IsSkipBandDelegate(int bandIndex, bool isVerifying);

        internal IsSkipBandDelegate IsSkipBand
        {
            get;
            set;
        }

        internal delegate int SpecialIFATTIndexDelegate(int bandIndex);

        internal SpecialIFATTIndexDelegate SpecialIFAttIndex
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Pairs a band index with an _AlignBW value.
    /// </summary>
    [Serializable]
    internal class ChirpBw
    {
        internal int Band
        {
            get;
            set;
        }

        internal _AlignBW BW
        {
            get;
            set;
        }

        internal ChirpBw(int band,_AlignBW bw)
        {
            Band = band;
            BW = bw;
        }
    }

    /// <summary>
    /// Filter bandwidth and term count for IF slope alignment. CHipSignalCfg is not set by the
    /// constructor and stays null until assigned.
    /// </summary>
    [Serializable]
    internal class IFSlopeFilterConfigure
    {
        internal double FilterBW
        {
            get;
            set;
        }

        internal int Terms
        {
            get;
            set;
        }

        internal ChirpBw[] CHipSignalCfg { get; set; }


        internal IFSlopeFilterConfigure(double bw,int term)
        {
            FilterBW = bw;
            Terms = term;
        }
    }

    [Serializable]
    internal class IFSlopeAdditionalCfgSingle
    {
        internal IFSlopeFilterConfigure FilterCfg { get; set; }

        internal IFSlopeFrequencyBuilderCfg BuildConfiguration
        {
            get;
            set;
        }
    }

    /// <summary>
    /// IF slope settings keyed by IF output filter. Nothing here creates mConfiguration, so a
    /// subclass must assign it.
    /// </summary>
    [Serializable]
    internal abstract class IFSlopeAdditionalCfg
    {
        protected IfOutputFilters[] mFilters;

        internal IfOutputFilters[] Filters
        {
            get
            {
                // Built once from the keys of Configuration and then cached. Filters added to
                // Configuration later do not appear here.
                if (mFilters == null)
                {
                    List<IfOutputFilters> filters = new List<IfOutputFilters>();
                    foreach (var item in Configuration)
                    {
                        filters.Add(item.Key);
                    }
                    mFilters = filters.ToArray();
                }
                return mFilters;
            }
        }

        protected Dictionary<IfOutputFilters, IFSlopeAdditionalCfgSingle> mConfiguration;
        internal Dictionary<IfOutputFilters, IFSlopeAdditionalCfgSingle> Configuration
        {
            get
            {
                return mConfiguration;
            }
        }


        /// <summary>
        /// Default hooks matching IsSkipBandDelegate and SpecialIFATTIndexDelegate: no band is
        /// skipped, and every band gets -1.
        /// </summary>
        protected bool GenericIsSkippedBand(int bandIndex, bool isverifying)
        {
            return false;
        }

        protected int GenericSpecialIFAttIndexMethod(int bandIndex)
        {
            return -1;
        }

        internal abstract int SpecialIFAttIndexMethod(int index);

        /// <summary>
        /// Upper alignment frequency of 6 GHz unless a subclass overrides it.
        /// </summary>
        public virtual double MaxAlignFrequency { get { return 6e9; } }
    }

    /// <summary>
    /// RF response unit collections keyed by alignment name, which FrequencyListUtil looks up. The
    /// dictionary is created before the abstract Configure fills it.
    /// </summary>
    [Serializable]
    internal abstract class RFResponseAdditionalCfg
    {
        protected Dictionary<string, RFResponseAlignmentConfigrationUnitCollection> mConfiguration;

        internal RFResponseAdditionalCfg()
        {
            mConfiguration = new Dictionary<string, RFResponseAlignmentConfigrationUnitCollection>();
            Configure();
        }
        

        internal Dictionary<string, RFResponseAlignmentConfigrationUnitCollection> Configuration
        {
            get { return mConfiguration; }
            private set { mConfiguration = value; }
        }
        internal abstract int ConvertRFIOPathToCalIndex(RFIOPath path);
        protected abstract void Configure();
    }
}
