/*
 * Runs and stores the receiver step calibration, and answers later queries for per-channel
 * correction data. Align is the entry point. It LO-nulls each IF path, then measures every
 * selected IF path and IF filter pair with a single-step measurement. When the run is not a
 * validation, it normalizes the full scales and replaces the stored StepCalData. The Query methods
 * look up an IF channel in the shared configuration. When there is no result for that channel, or
 * a run is in progress, they fall back to target responses or fixed defaults. Serialization, table
 * generation and table editing go through the BaseCal overrides. These keep the stored data, the
 * configuration and the attached config consistent with the current format version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.IO;

using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;

using Agilent.ModularInstruments;
using Agilent.ModularInstruments.Core;
using Agilent.ModularInstruments.Core.DspLib;
using Agilent.ModularInstruments.Core.Settings;
using Agilent.ModularInstruments.M9214.MoonstoneAPI;
using Agilent.MimeVia.ModuleDriver.TRxModule.Receiver;
using System.Reflection;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.DownConverter;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    /// <summary>
    /// Binary-serialized through BaseCal.ObjectFormatter. Fields marked NonSerialized come back at
    /// their default values and are rebuilt through InitializeNonSerializedObjects or
    /// GenerateTables.
    /// </summary>
    [Serializable]
    public class StepCal : BaseCal
    {
        #region Alignment Options
        [ObfuscationAttribute(Exclude = true, ApplyToMembers = true)]
        public class StepCalAlignmentOptions : AlignmentOptionsBase
        {
            public StepCalAlignmentOptions()
            {
                // Defaults to the count of IF paths. Align treats any index at or beyond that
                // count as "run every IF path".
                this.SelectIfFreq = RxAlignConstant.RxAlignConfiguration.AlignConfiguration.IFPaths.Length;
                // Same convention as SelectIfFreq: the filter count selects every IF output
                // filter.
                this.SelectIfBw = RxAlignConstant.RxAlignConfiguration.AlignConfiguration.IfOutfilters.Length;
                this.Optimize = true;
                this.DiscardPrevious = false;
                this.TriggerDelay = StepCal.defaultTriggerDelay;
                this.Latency = StepCal.defaultLatency;
                // A negative value reaches the measurement step as -1 after the int cast in Align.
                this.SelectedIFAtt = -1.0;
                this.DisableLoNulling = false;
                // Negative means no plotting. Align sets the step's Plot flag only for values of
                // zero or more, and Plot truncates only for values above zero.
                this.SelectGraph = -1;
                this.ValidateIFAtt = false;
                this.SaveResult2File = false;
            }
            public bool Optimize { get; set; }
            public bool DiscardPrevious { get; set; }
            public bool DisableLoNulling { get; set; }
            public double SelectIfFreq { get; set; }
            public double SelectIfBw { get; set; }
            public double SelectGraph { get; set; }
            public double TriggerDelay { get; set; }
            public double Latency { get; set; }
            public double SelectedIFAtt { get; set; }
            public bool ValidateIFAtt { get; set; }
            public bool SaveResult2File { get; set; }

        }
        #endregion

        [NonSerialized]
        static readonly int mCurrentVersion = 3;



        /// <summary>
        /// IF path and filter configuration that maps a path-filter pair to the IRxIFChannel used
        /// as the key into the PathData dictionary.
        /// </summary>
        IRxIFChannels mIFcfg; // step cal configuration
        /// <summary>
        /// Measured results per channel and per IF path. Align replaces it with a clone of the new
        /// data only after a complete, non-validation run.
        /// </summary>
        StepCalData mStepCalData;   //step cal numberical data
        [NonSerialized]
        const int defaultTriggerDelay = -62;   //step cal doesn't use trigger
        [NonSerialized]
        const int defaultLatency = 512;   // default is the normal latency for step cal
        [NonSerialized]
        bool mStepCalRunning;   // this is the condition flag which go along with blind ceal
        [NonSerialized]
        const int mBlockSize = 2048;
        [NonSerialized]
        double[] mFullScaleDBmOriginal;    // original full scale is different from receiver full scale of each path
        [NonSerialized]
        StepCalTable mTables;
        int mTriggerDelay = defaultTriggerDelay;
        int mLatency = defaultLatency;

        /// <summary>
        /// Attached step-cal settings: target response model, default poles and zeros, fixed
        /// attenuation index, per-filter LO offsets and per-channel overrides.
        /// </summary>
        StepAlignCalAttachConfig mAttachedCfg;

        internal StepCal()
        {
            // Builds default configuration and data unless both references are already set and the
            // attached config does not ask to be recreated.
            if (mIFcfg == null || mAttachedCfg == null || mAttachedCfg.NeedCreate)
            {
                this.CreateAndInitializeDataStructure();
            }
        }

        #region serialize
        /// <summary>
        /// Resets identity and metadata. Name "StepCal" and ID 4 identify this calibration, and
        /// DataSource Default marks data that was not produced by an alignment.
        /// </summary>
        protected override void InitializeProperties()
        {
            this.Name = "StepCal";
            this.ID = 4;
            this.Version = mCurrentVersion;
            this.DataSource = CalDataSources.Default;
            this.TimeStamp = DateTime.Now;
            this.Temperature = 0;
            this.DataSize = 0;
            this.mTriggerDelay = defaultTriggerDelay;
            this.mLatency = defaultLatency;
        }
        protected override void InitializeAlignmentOptions()
        {
            this.AlignOptions = new StepCal.StepCalAlignmentOptions();
        }

        /// <summary>
        /// The run flag and the table data set are not serialized, so they start cleared after
        /// construction or load.
        /// </summary>
        protected override void InitializeNonSerializedObjects()
        {
            this.mStepCalRunning = false;
            this.m_dataSet = null;
        }

        protected override void InitializeOptionalFields()
        {
        }

        /// <summary>
        /// Example with current version 3: a saved version 2 breaks, and a saved version 3 does
        /// not. A version-1 reader also rejects any file saved above version 1.
        /// </summary>
        internal override bool IsBreakingVersionDifference(int currentVersion, int savedFileVersion)
        {
            // a file saved by an older version breaks, so does a newer file for V 1.*
            if (currentVersion >= mCurrentVersion && savedFileVersion < mCurrentVersion)
            {
                return true;
            }
            else
            {
                return currentVersion == 1 && savedFileVersion > 1;
            }
        }
        /// <summary>
        /// Writes the whole object, including configuration and data, into a byte array using the
        /// shared BaseCal formatter.
        /// </summary>
        internal override Byte[] Serialize()
        {
            MemoryStream fs = new MemoryStream();

            BaseCal.ObjectFormatter.Serialize(fs, this);

            return fs.ToArray();
        }

        /// <summary>
        /// Returns null when the bytes do not hold a StepCal, because the cast uses "as".
        /// </summary>
        internal static StepCal Deserialize(Byte[] data)
        {
            MemoryStream fs = new MemoryStream(data);

            StepCal cal = BaseCal.ObjectFormatter.Deserialize(fs) as StepCal;
            if (cal != null)
            {
                cal.OnDeserialized();
                // Missing configuration, a recreate request or an older saved version all rebuild
                // the default data. This discards the loaded measurement values.
                if ((cal.mIFcfg == null || cal.mAttachedCfg == null) || (cal.mAttachedCfg.NeedCreate || cal.Version < mCurrentVersion))
                {
                    cal.CreateAndInitializeDataStructure();

                    // for breaking back compatible version it should use the default id
                    cal.DataSource = CalDataSources.Default;
                }
            }
            return cal;
        }
        #endregion

        /// <summary>
        /// Reference-10 phase detector voltage from the last successful alignment. The default of
        /// 1.25 is used until a sync measurement succeeds.
        /// </summary>
        public double Ref10PhaseDetectVolts
        {
            get { return this.mStepCalData.Ref10PhaseDetectVolts; }
        }

        /// <summary>
        /// ADC clock shift recorded after alignment, 0 by default or when the sync measurement
        /// failed.
        /// </summary>
        public double AdcClockShift
        {
            get { return this.mStepCalData.AdcClockShift; }
        }

        // for CPE measurement this it to call recvsoftcompensation 

        public Complex[] QueryFilt(bool UseStepCal, IfOutputFilters IfBw, IfFrequencies IfFreq, out double delay)
        {
            // The delay output is always the stored latency, whichever branch supplies the filter.
            delay = mLatency;
            // if step cal is not done, return the default value
            if (mStepCalRunning || !UseStepCal)
            {
                // While a run is active or correction is off, the result is the default
                // wide-filter target response. It comes from the attached config, or from the
                // global step-cal config when none is attached. The clone keeps callers from
                // changing the shared array.
                if (mAttachedCfg != null)
                {
                    return (Complex[])mAttachedCfg.TargetResponse.CeateAndMakeDefaultTargetResponse(mBlockSize / 2, mLatency, (int)IfOutputFilters.Wide).Clone();
                }
                else
                {
                    return (Complex[])RxAlignConstant.RxAlignConfiguration.StepCalAttachCfg.TargetResponse.CeateAndMakeDefaultTargetResponse(mBlockSize / 2, mLatency, (int)IfOutputFilters.Wide).Clone();
                }
            }
            else
            {
                // MIMO cal only, low frequency exclude
                if (this.DataSource == CalDataSources.Default && IfFreq == IfFrequencies.IF1)
                {
                    IfFreq = IfFrequencies.IF2;
                }
                return this.QueryFilt(IfBw, IfFreq);
            }
        }

        /// <summary>
        /// Returns a copy of the measured filter for the path-filter pair. When the pair is
        /// unknown, unmeasured or has a null filter, it builds the target response instead. In that
        /// fallback IF1 is mapped to IF2.
        /// </summary>
        public Complex[] QueryFilt(IfOutputFilters IfBw, IfFrequencies IfFreq)
        {
            IRxIFChannel ifpath = mIFcfg.Get(IfFreq, IfBw);
            if (ifpath == null || !mStepCalData.PathData.ContainsKey(ifpath) || mStepCalData.PathData[ifpath].Filt == null)
            {
                // there is no corresponding step cal result, use a default alginment with all 0
                IfFreq = (IfFreq == IfFrequencies.IF1) ? (IfFrequencies.IF2) : IfFreq;

                if (mAttachedCfg != null)
                {
                    return (Complex[])mAttachedCfg.TargetResponse.CeateAndMakeTargetResponse(IfFreq, IfBw, mBlockSize / 2, mLatency, (int)IfOutputFilters.Wide).Clone();
                }
                else
                {
                    // Without an attached config the fallback ignores the requested path and
                    // filter and returns the default wide response.
                    return (Complex[])RxAlignConstant.RxAlignConfiguration.StepCalAttachCfg.TargetResponse.CeateAndMakeDefaultTargetResponse(mBlockSize / 2, mLatency, (int)IfOutputFilters.Wide).Clone();
                }
            }
            else
            {
                return (Complex[])mStepCalData.PathData[ifpath].Filt.Clone();
            }
        }

        /// <summary>
        /// return the full scale of a specified ifPath-IfBw pair
        /// </summary>
        /// <param name="IfBw"> IF output filter for a receiver </param>
        /// <param name="IfFreq"> IF path for a receiver </param>
        /// <returns> the full scale for specified IFpath-IFBW pair</returns>
        public double QueryFullScaleDBm(IfOutputFilters IfBw, IfFrequencies IfFreq)
        {
            // A null channel from the configuration, or a channel without data, falls through to
            // the fixed 0.5 value.
            IRxIFChannel ifpath = mIFcfg.Get(IfFreq, IfBw);
            if (ifpath != null && mStepCalData.PathData.ContainsKey(ifpath))
            {
                return mStepCalData.PathData[ifpath].FullScaleDBm;
            }
            // normally, the value set to the defaut value is -20,in order to merge step cal to softcompensation
            // process, set it to 0.5
            else
            {
                return 0.5;
            }
        }

        public double QueryLoFeedThrough(IfOutputFilters IfBw, IfFrequencies IfFreq)
        {
            IRxIFChannel ifpath = mIFcfg.Get(IfFreq, IfBw);
            if (ifpath != null && mStepCalData.PathData.ContainsKey(ifpath))
            {
                return mStepCalData.PathData[ifpath].LoFeedthrough;
            }
            // value which don't make a big deal for transceiver module
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Returns null when the IF path has no entry. Otherwise it returns the stored pole array
        /// itself, not a copy, so callers share it with the calibration.
        /// </summary>
        public Complex[] QueryModelPoles(IfFrequencies IfFreq)
        {
            if (!mStepCalData.IFPathData.ContainsKey(IfFreq))
            {
                return null;
            }

            return mStepCalData.IFPathData[IfFreq].PoleAndZero.Pole;
        }

        public Complex[] QueryModelZeros(IfFrequencies IfFreq)
        {
            if (!mStepCalData.IFPathData.ContainsKey(IfFreq))
            {
                return null;
            }

            return mStepCalData.IFPathData[IfFreq].PoleAndZero.Zero;
        }

        /// <summary>
        /// Returns the EVM estimate saved by the last run for the channel, or 0 when the channel
        /// has no data.
        /// </summary>
        public double QueryEvm(IfOutputFilters IfBw, IfFrequencies IfFreq)
        {
            IRxIFChannel ifpath = mIFcfg.Get(IfFreq, IfBw);

            if (ifpath != null && mStepCalData.PathData.ContainsKey(ifpath))
            {
                return mStepCalData.PathData[ifpath].Evm;
            }

            return 0;
        }

        /// <summary>
        /// Never returns null. A missing channel or missing index both give attenuation setting (0,
        /// 0).
        /// </summary>
        public IfAttenSetting QueryATTIndex(IfOutputFilters IfBw, IfFrequencies IfFreq)
        {
            IRxIFChannel ifpath = mIFcfg.Get(IfFreq, IfBw);

            if (ifpath != null && mStepCalData.PathData.ContainsKey(ifpath))
            {
                if (mStepCalData.PathData[ifpath].IFAttIndex != null)
                {
                    return mStepCalData.PathData[ifpath].IFAttIndex;
                }
                else
                {
                    return new IfAttenSetting(0, 0);
                }
            }

            return new IfAttenSetting(0, 0);
        }

        /// <summary>
        /// Returns the per-frequency DAC sets produced by LoNull. The result is null while
        /// alignment is running or when the IF path has no entry.
        /// </summary>
        public int[][] QueryLoNulling(Agilent.ModularInstruments.IfFrequencies ifFreq)
        {
            if (this.mStepCalData.IFPathData.ContainsKey(ifFreq) && !this.mStepCalRunning)
            {
                return this.mStepCalData.IFPathData[ifFreq].NullingDac;
            }
            return null;
        }

        /// <summary>
        /// Unknown or unmeasured channels fall back to the normalize index computed from the target
        /// response at half the block size.
        /// </summary>
        public int QueryNormIndex(IfOutputFilters IfBw, IfFrequencies IfFreq)
        {
            // if step cal is not done, return the default value
            IRxIFChannel ifpath = mIFcfg.Get(IfFreq, IfBw);
            if (ifpath == null || !this.mStepCalData.PathData.ContainsKey(ifpath))
            {
                // clipping use the default normalize index
                return this.mAttachedCfg.TargetResponse.CreatAndGetNormalizedIndex(IfFreq, IfBw, mBlockSize / 2);
            }
            return mStepCalData.PathData[ifpath].NormlIndex;
        }

        //-----------------------------------------------------------------------------
        // Align
        //-----------------------------------------------------------------------------
        [AlignmentMethod("StepCal Alignment", 5)]
        [ObfuscationAttribute(Exclude = true)]
        public void Align(AlignMgr exec,
                                        object[] resources,
                                        AlignmentOptionsBase options,
                                        AlignDoneStatusEventArgs eventArgs)
        {
            // A non-null options object of another type becomes null here, and the first property
            // access then throws.
            StepCalAlignmentOptions alignOptions = (options == null) ? new StepCalAlignmentOptions() : options as StepCalAlignmentOptions;
            // alignment start     
            this.mStepCalRunning = true;
            // The run flag is set before any measurement, so concurrent queries see default
            // responses until Cleanup or validation clears it.
            exec.ReportProgress(0);

            // Validation mode 2 forces the Wide filter. Otherwise the option's filter selector is
            // used.
            int ValidateifBw = (alignOptions.ValidationMode == 2) ? (int)IfOutputFilters.Wide : (int)alignOptions.SelectIfBw;

            ReceiverModule receiver = (ReceiverModule)resources[0];
            // A normal run reloads the global configuration. A validation run keeps the
            // configuration that produced the stored data, so PathData lookups by channel still
            // match.
            if (!alignOptions.Validate)
            {
                this.mIFcfg = RxAlignConstant.RxAlignConfiguration.AlignConfiguration;
                mAttachedCfg = RxAlignConstant.RxAlignConfiguration.StepCalAttachCfg;
            }

            // An out-of-range selector runs every path. Example: with 2 IF paths, SelectIfFreq 2
            // gives the loop 0..2, and SelectIfFreq 1 gives 1..2.
            int ifPathLoopStart = ((int)alignOptions.SelectIfFreq) >= mIFcfg.IFPaths.Count() ? 0 : ((int)alignOptions.SelectIfFreq);
            int ifPathLoopEnd = ((int)alignOptions.SelectIfFreq) >= mIFcfg.IFPaths.Count() ? mIFcfg.IFPaths.Count() : ((int)alignOptions.SelectIfFreq) + 1;

            // The filter loop uses the same selector rule against the IF output filter list.
            int ifBwLoopStart = ValidateifBw >= mIFcfg.IfOutfilters.Count() ? 0 : ValidateifBw;
            int ifBwLoopEnd = ValidateifBw >= mIFcfg.IfOutfilters.Count() ? mIFcfg.IfOutfilters.Count() : ValidateifBw + 1;


            StepCalPathAdditionalCFG addCFG;
            StepCalData newData = null;
            string warning = null;
            try
            {
                SignleStep step = new SingleStepWithFindIFAtt(mBlockSize);
                step.AlignMgrExec = exec;
                step.thisCal = this;

                step.Validate = alignOptions.Validate;
                step.ValidateIFAtt = alignOptions.ValidateIFAtt;
                step.SelectedIFAtt = (int)alignOptions.SelectedIFAtt;
                step.SkipLoNulling = alignOptions.DisableLoNulling;

                step.latency = (int)Math.Round(alignOptions.Latency);

                step.Optimize = alignOptions.Optimize;

                int triggerDelay = (int)Math.Round(alignOptions.TriggerDelay);
                // In validation the trigger delay is multiplied by four. The assignment inside the
                // expression also updates the local value later passed to CheckConnections.
                step.TriggerDealy = step.Validate ? triggerDelay = triggerDelay * 4 : triggerDelay;

                step.Args = new CostArgs(mBlockSize);
                // step cal uses its own model 
                step.Args.DataToResponse = new DataToResponsePoleZeroSep(mBlockSize / 2);
                step.FixAttIndex = this.mAttachedCfg.FixAttIndex;
                step.TargetResponse = this.mAttachedCfg.TargetResponse;

                step.Plot = (int)alignOptions.SelectGraph >= 0;
                // New results go into a separate StepCalData. The stored data stays in use for
                // queries and validation until the run completes.
                newData = new StepCalData(this.mIFcfg);

                // Lo Nulling, DAC midscale is 43614
                double progress = 0;
                // Progress budget of 99 is split over loop-end products. Example: 2 paths and 4
                // filters with all selected gives 99 / 8 = 12.375 per channel.
                double unit = (99 - progress) / ((ifPathLoopEnd) * (ifBwLoopEnd));
                if (!step.SkipLoNulling)
                {
                    // lo nulling, always on regardless validation or not
                    receiver.DownConverter.LoNullingSwitch = true;
                    foreach (IRxIFPath ifpath in mIFcfg.IFPaths)
                    {
                        // 43614 is the DAC midscale passed as the centre value. LoNull returns
                        // offsets around it for each nulling frequency.
                        newData.IFPathData[ifpath.IfPath].NullingDac = this.LoNull(receiver, 43614, ifpath.IfPath);
                    }
                }
                else
                {
                    // copy from current model
                    foreach (IRxIFPath ifpath in mIFcfg.IFPaths)
                    {
                        // Skipping nulling reuses the stored DAC sets, so the new data keeps the
                        // previous nulling result.
                        newData.IFPathData[ifpath.IfPath].NullingDac = mStepCalData.IFPathData[ifpath.IfPath].NullingDac;
                    }
                    receiver.DownConverter.LoNullingSwitch = false;
                }


                // Step Cal checks the cable connection
                step.CheckConnections(receiver, mIFcfg.IFPaths[0], mIFcfg.IfOutfilters[0].IfFilter, triggerDelay);

                #region
                for (int i = ifPathLoopStart; i < ifPathLoopEnd; i++)
                {
                    if (exec.CancellationPending) break;

                    // if user select not use the filters, the default filter is used as the target response
                    step.Args.DataToResponse.PoleOrZeroDedault = this.mAttachedCfg.DefaultPoleAndZero[mIFcfg.IFPaths[i].IfPath].Clone();
                    // if user doesn't select reuse step cal, do not use the previous
                    step.Args.DataToResponse.PoleOrZero = alignOptions.DiscardPrevious ?
                                                          this.mAttachedCfg.DefaultPoleAndZero[mIFcfg.IFPaths[i].IfPath].Clone() :
                                                          this.mStepCalData.IFPathData[mIFcfg.IFPaths[i].IfPath].PoleAndZero.Clone();

                    for (int j = ifBwLoopStart; j < ifBwLoopEnd; j++)
                    {
                        if (exec.CancellationPending) break;
                        // current filter and radio frequency
                        IRxIFChannel passData = mIFcfg.Get(mIFcfg.IFPaths[i].IfPath, mIFcfg.IfOutfilters[j].IfFilter);

                        step.LoNullingDacValue = newData.IFPathData[mIFcfg.IFPaths[i].IfPath].NullingDac;

                        step.LoOffsetFreqeuncy = mAttachedCfg.IFBwCfg[mIFcfg.IfOutfilters[j].IfFilter].LoFrequencyOffSet;
                        // IF1 uses the negated LO offset of the filter.
                        if (mIFcfg.IFPaths[i].IfPath == IfFrequencies.IF1)
                            step.LoOffsetFreqeuncy *= -1;

                        // validation run use the same ifatt and full scaldbm as blind cal
                        if (step.Validate)
                        {
                            // Validation measures with the stored attenuation, full scale and
                            // latency. This makes the new response comparable with the stored one.
                            step.IFAttIndex = this.mStepCalData.PathData[passData].IFAttIndex;
                            step.FullScaleInDBm = this.mStepCalData.PathData[passData].FullScaleDBm;
                            step.latency = this.mLatency;
                            // The run flag is cleared during validation, so QueryFilt returns the
                            // stored filters while the measurement runs.
                            this.mStepCalRunning = false;
                            // if the option is selected, use the blind cal corrected att or use the ifatt being measured
                            if (step.ValidateIFAtt)
                            {
                                receiver.UseIfAttenCorrection = true;
                            }
                        }


                        // additional configuration, which is designed for special configuration
                        addCFG = null;
                        // Overrides are matched by filter and path values rather than by
                        // dictionary key. The first match wins.
                        foreach (KeyValuePair<IRxIFChannel, StepCalPathAdditionalCFG> AddCFG in mAttachedCfg.PathAdditiionalCfg)
                        {
                            if (AddCFG.Key.IfFilters == passData.IfFilters && AddCFG.Key.IfPath == passData.IfPath)
                            {
                                addCFG = AddCFG.Value;
                                break;
                            }
                        }
                        // for additional configuration modify cost argument 
                        if (addCFG != null)
                        {
                            // These settings stay in Args for later channels that have no override
                            // of their own.
                            step.Args.OnlyData = addCFG.OnlyData;
                            step.Args.Optimize = addCFG.Optimize;
                            step.Args.Synchronize = addCFG.Synchronize;
                        }

                        step.Measure(receiver, mIFcfg.IFPaths[i], mIFcfg.IfOutfilters[j]);

                        // save the results into the list;
                        newData.PathData[passData].IFAttIndex = step.IFAttIndex;
                        newData.PathData[passData].FullScaleDBm = step.FullScaleInDBm;
                        newData.PathData[passData].LoFeedthrough = step.LoFeedThrough;
                        newData.PathData[passData].NormlIndex = step.Args.Inorm;
                        newData.PathData[passData].Filt = step.Response;
                        newData.PathData[passData].Evm = step.Args.EvmEst;

                        // updateprogress;
                        newData.IFPathData[mIFcfg.IFPaths[i].IfPath].PoleAndZero.Copy(step.Args.DataToResponse.PoleOrZero);

                        progress += unit;
                        exec.ReportProgress((int)(progress + 0.5));
                    }
                }
                #endregion

                if (!exec.CancellationPending)
                {
                    if (!step.Validate)
                    {
                        // Each path's full scale becomes relative to that path's widest-filter
                        // value. Example: widest -10 dBm and narrow -12 dBm become 0 and -2.
                        this.NormalizeFullScaleDBm(newData, IfOutputFilters.Widest); //use the 80MHz path fullscale to normalize all other paths.  

                        // copy all the data to STEP CAL DATA
                        this.mStepCalData = (StepCalData)newData.Clone();

                        // check for result which are the same as configured
                        FiltScaleCheck(receiver.DownConverter);
                        // end of step cal
                        this.mStepCalRunning = false;
                        //  simple data can be calculate now!
                        mStepCalData.AdcClockShift = 0;
                        // These defaults stay in place if the sync measurement below throws. The
                        // exception text becomes a warning rather than an error.
                        mStepCalData.Ref10PhaseDetectVolts = 1.25;
                        try
                        {
                            receiver.Digitizer.InitializeSyncRef10();
                            mStepCalData.AdcClockShift = receiver.Digitizer.AdcClockShift;
                            mStepCalData.Ref10PhaseDetectVolts = receiver.Digitizer.Ref10PhaseDetectVolts;
                        }
                        catch (Exception ex)
                        {
                            warning = ex.Message;
                        }

                        // update CalDataSource
                        this.DataSource = CalDataSources.Align;
                        this.TimeStamp = DateTime.Now;
                        this.Temperature = receiver.Temperature;
                        // Saving stamps the current format version, so a later Deserialize does
                        // not discard this data as old.
                        if (this.Version < mCurrentVersion)
                            this.Version = mCurrentVersion;
                        this.RefreshTables();

                        // downloada all correction filter again!
                        receiver.Digitizer.InitializeStepCalFilterTables();
                    }
                    // update data grid
                    exec.UpdateDataTab(this, StatusMessageFilterLevels.DataAndResults, new string[] { newData.ToString() });
                    // Plotting and saving run for validation runs too, on the new measured
                    // responses.
                    Plot(exec, (int)alignOptions.SelectGraph, (ValidationModes)(int)alignOptions.ValidationMode, newData.Response);
                    SaveResult(exec, (ValidationModes)(int)alignOptions.ValidationMode, alignOptions.SaveResult2File, receiver, newData);
                }
                else
                {
                    eventArgs.Status = AlignDoneStatusEnum.Cancel;
                }
            }
            catch (Exception ex)
            {
                // On the first error the warning is null, and string concatenation then yields
                // just the message.
                warning += ex.Message;
                exec.UpdateDataTab(this, StatusMessageFilterLevels.Off, new string[] { "Alignment error." + ex.Message });
                eventArgs.Status = AlignDoneStatusEnum.Error;
            }
            finally
            {
                // any exception should cleanup resource first
                this.Cleanup(receiver);
                if (warning != null)
                {
                    ((SettingsBase)receiver).ErrorLog.AddWarning(warning);
                }
            }
        }

        /// <summary>
        /// Returns one four-value DAC set per nulling frequency: midscale plus and minus the real
        /// part, then plus and minus the imaginary part. Example: adjustment (12.7, -3.2) around
        /// 43614 truncates to 12 and -3, giving {43626, 43602, 43611, 43617}.
        /// </summary>
        private int[][] LoNull(ReceiverModule receiver, int defaultDacValue, IfFrequencies iffreq)
        {
            NullingIFPathCfg ifpathCfg = RxAlignConstant.RxAlignConfiguration.AlignLoNullingCfg.Get(iffreq,false);
            LoNullingAlign nulling = new LoNullingAlign(receiver, defaultDacValue);
            nulling.OpenStepCalSginal = true;
            nulling.UseHighStepCalFrequency = false;
            nulling.SlopeValue = new Complex(ifpathCfg.SlopeValue);
            nulling.IterateValue = new Complex(ifpathCfg.IterationValue);
            nulling.CentralFreqeuncy = ifpathCfg.IFPath.CenterFrequency;
            nulling.SecondLoFrequency = ifpathCfg.IFPath.FrequencyOfIfPath;


            try
            {
                nulling.LoNullingAlignment(iffreq, ifpathCfg.NullingFrequency.Frequencies);

                int[][] result = new int[nulling.Ajustment.Length][];

                for (int i = 0; i < result.Length; i++)
                {
                    Complex temp = nulling.Ajustment[i];
                    result[i] = new int[4]  { defaultDacValue + (int)temp.re,
                                              defaultDacValue - (int)temp.re,
                                              defaultDacValue + (int)temp.im,
                                              defaultDacValue - (int)temp.im
                                            };
                }
                return result;
            }
            catch { throw new Exception("Lo Nulling fail!"); }
        }


        /// <summary>
        /// Checks only the narrowest filter on the enum's default IF path. It rebuilds its integer
        /// coefficients and logs a warning on clipping, without changing any data.
        /// </summary>
        private void FiltScaleCheck(DownConverterSubModule dc)
        {
            Complex[] halffft = new Complex[mBlockSize];
            Complex[] ifirstPFCoef = new Complex[mBlockSize];
            Complex[] ifirstPFCoefCplx = new Complex[mBlockSize];

            int i, j;

            int[] intCoefI = new int[2 * mBlockSize];

            IfOutputFilters ifbwIndex = IfOutputFilters.Narrowest;
            IfFrequencies ifpathindex = default(IfFrequencies);

            bool clippedI;
            bool clippedQ;
            double maxPeakI;
            double maxPeakQ;

            // Runs after mStepCalData is replaced, so this reads the new filter or its fallback.
            Complex[] firstPFCoef = this.QueryFilt(ifbwIndex, ifpathindex);

            // must reverse bin ordering
            for (i = 0, j = mBlockSize / 2; i < (mBlockSize / 2); i++, j++)
            {
                ifirstPFCoef[j] = firstPFCoef[i];
            }

            Dsp.fft(ifirstPFCoef, mBlockSize, -1);

            // unravel and scale by 1/2048
            double temp = 1.0 / 1024 / 2;
            // Splits the transform into two sequences from odd and even samples, scaled by 1/2048.
            // One is built with the sum and one with the difference of the cross terms.
            for (i = 0; i < (mBlockSize / 2); i++)
            {
                halffft[i].re = temp * (ifirstPFCoef[2 * i + 1].re + ifirstPFCoef[2 * i].im);
                halffft[i].im = temp * (ifirstPFCoef[2 * i + 1].im - ifirstPFCoef[2 * i].re);

                ifirstPFCoefCplx[i].re = temp * (ifirstPFCoef[2 * i + 1].re - ifirstPFCoef[2 * i].im);
                ifirstPFCoefCplx[i].im = temp * (ifirstPFCoef[2 * i + 1].im + ifirstPFCoef[2 * i].re);
            }

            Dsp.fft(halffft, mBlockSize, +1);
            Dsp.fft(ifirstPFCoefCplx, mBlockSize, +1);

            //
            // convert to integer coefficients
            //
            intCoefI = new int[2 * mBlockSize];
            // Both conversions write into the same buffer. Only the clipping flags and peak values
            // are used afterwards.
            Feldspar.ConvertFilterCoefToInt(halffft, intCoefI, out clippedI, out maxPeakI);
            Feldspar.ConvertFilterCoefToInt(ifirstPFCoefCplx, intCoefI, out clippedQ, out maxPeakQ);

            bool hasClipped = clippedI || clippedQ;
            double maxPeak = Math.Max(maxPeakI, maxPeakQ);

            // return data
            string warning = "Excessive peaking in correction filter response";

            // A warning needs both clipping and a peak above 8. Clipping with a smaller peak is
            // ignored.
            if (hasClipped && maxPeak > 8)
            {
                warning += " will force clipping of filter coefficients.";
                if (dc.ErrorLog != null)
                {
                    dc.ErrorLog.AddWarning(warning);
                }
            }
        }

        /// <summary>
        /// Restores the initial nulling DAC and the normal step-cal switch states after any
        /// alignment.
        /// </summary>
        private void Cleanup(ReceiverModule receiver)
        {
            receiver.DownConverter.ApplyInitLoNullingDac();
            // back to normal configuration
            receiver.DownConverter.StepCalHighFreqEnable = true;
            receiver.DownConverter.StepCalSwitch = false;
            this.mStepCalRunning = false;
        }

        /// <summary>
        /// Only a graph level above zero truncates the responses. Validation modes use full
        /// per-channel truncation, and mode 0 uses the quick wide-filter truncation.
        /// </summary>
        private void Plot(AlignMgr exec, int graphlevel, ValidationModes validationMode, Complex[][] filt)
        {
            Complex[][] response = null;
            if (graphlevel > 0)
            {
                ComplexDataBase data = new ComplexDataBase();
                TruncateProcessor processer = new TruncateProcessor(data);
                if ((int)validationMode != 0)
                {
                    processer.TruncateMethod = new Cal.Common.Truncate(this.TruncateFull);
                }
                else
                {
                    processer.TruncateMethod = new Cal.Common.Truncate(this.TruncateQuick);
                }

                data.Data = filt;
                processer.Process();

                response = processer.Data;
            }
            else
            {
                response = filt;
            }

            exec.AddSeriesToGraphBox(this.ConverToDouble(response));
        }
        /// <summary>
        /// Shows maximum, minimum and their difference for one filter response, formatted to four
        /// decimals.
        /// </summary>
        private void UpdateMaxMin(AlignMgr exec, Complex[] tFilt)
        {
            if (exec != null)
            {
                double[] tResult = AlignCommonMethod.GetMaxMin(tFilt);
                exec.UpdateDataTab(this, StatusMessageFilterLevels.PassFail, new string[] { String.Format("{0:F4}, {1:F4}, {2:F4}", tResult[0], tResult[1], tResult[0] - tResult[1]) });
            }
        }
        /// <summary>
        /// Binds to the global configuration and attached config, then fills the data with default
        /// responses at 1024 points and the current latency.
        /// </summary>
        private void CreateAndInitializeDataStructure()
        {
            this.mIFcfg = RxAlignConstant.RxAlignConfiguration.AlignConfiguration;
            this.mStepCalData = new StepCalData(this.mIFcfg);

            this.mStepCalData.Ref10PhaseDetectVolts = 1.25;
            this.mStepCalData.AdcClockShift = 0;

            // step cal attach
            this.mAttachedCfg = RxAlignConstant.RxAlignConfiguration.StepCalAttachCfg;

            this.ResetDataStructure();
        }

        /// <summary>
        /// Also restores the sync defaults, which ResetDataStructure on the data does not set here.
        /// </summary>
        private void ResetDataStructure()
        {
            this.mStepCalData.ResetDataStructure(mBlockSize / 2, mLatency, this.mAttachedCfg.DefaultPoleAndZero, this.mAttachedCfg.TargetResponse);
            this.mStepCalData.Ref10PhaseDetectVolts = 1.25;
            this.mStepCalData.AdcClockShift = 0;
        }

        /// <summary>
        /// A path without a widest-filter entry keeps its absolute values.
        /// </summary>
        private void NormalizeFullScaleDBm(StepCalData data, IfOutputFilters refbw)
        {
            if (data == null)
                return;
            

            foreach (IRxIFPath ifpath in this.mIFcfg.IFPaths)
            {                
                double refdBm = 0;
                IRxIFChannel refpathdata = this.mIFcfg.Get(ifpath.IfPath, refbw);
                if (data.PathData.ContainsKey(refpathdata))
                {
                    refdBm = data.PathData[refpathdata].FullScaleDBm;

                    foreach (IRxIFFilter ifbw in this.mIFcfg.IfOutfilters)
                    {                        
                        IRxIFChannel thisifdata = this.mIFcfg.Get(ifpath.IfPath, ifbw.IfFilter);
                        if (data.PathData.ContainsKey(thisifdata))
                        {
                            data.PathData[thisifdata].FullScaleDBm -= refdBm;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Converts each non-null response to dB as 20·log10(magnitude / length) and concatenates
        /// them. Example: magnitude 1024 in a 1024-point array gives 0 dB.
        /// </summary>
        private double[] ConverToDouble(Complex[][] tFilt)
        {
            int ifpathCount = 0;
            // assigment
            foreach (Complex[] temp in tFilt)
            {
                if (temp != null)
                    ifpathCount++;
            }
            double[][] result = new double[ifpathCount][];

            int paths = 0;
            foreach (Complex[] inFilt in tFilt)
            {
                if (inFilt != null)
                {
                    result[paths] = new double[inFilt.Length];
                    int indexFilt = 0;
                    foreach (Complex complex in inFilt)
                    {
                        result[paths][indexFilt] = complex.Mag();
                        // A zero magnitude is raised to 1e-19, so Log10 gives a finite value
                        // instead of negative infinity.
                        if (result[paths][indexFilt] == 0) result[paths][indexFilt] += 1e-19;
                        result[paths][indexFilt] = 20 * Math.Log10(result[paths][indexFilt] / result[paths].Length); // normalize the amplitude!
                        indexFilt++;
                    }

                    paths++;
                }
            }

            // flatten up
            List<double> flatten = new List<double>();
            paths = 0;
            foreach (double[] temp in result)
            {
                foreach (double complex in temp)
                {
                    flatten.Add(complex);
                }
            }
            return flatten.ToArray();
        }

        /// <summary>
        /// Truncates a response to the filter of the channel registered under the index. It returns
        /// null when the index or the filter is unknown.
        /// </summary>
        private Complex[] TruncateFull(Complex[] response, int index)
        {
            if (this.mIFcfg.Pathes.ContainsKey(index))
            {
                IRxIFFilter ifBW = this.mIFcfg.Get(this.mIFcfg.Pathes[index].IfFilters);
                if (ifBW == null)
                {
                    return null;
                }
                return AlignCommonMethod.Truncate(response, ifBW, false);
            }
            return null;
        }

        /// <summary>
        /// Always truncates to the Wide filter, whatever the index.
        /// </summary>
        private Complex[] TruncateQuick(Complex[] response, int index)
        {
            // only step cal
            IRxIFFilter ifBW = this.mIFcfg.Get(IfOutputFilters.Wide);
            return AlignCommonMethod.Truncate(response, ifBW, false);
        }

        /// <summary>
        /// Checks the response against fixed level limits and reports them. When requested, it
        /// saves six CSV outputs in turn: raw IQ, raw amplitude-phase, truncated IQ, truncated
        /// amplitude-phase, limits and full scales.
        /// </summary>
        private void SaveResult(AlignMgr exec, ValidationModes validationMode, bool needsave, ReceiverModule receiver, StepCalData data)
        {
            bool skipOut = ((int)validationMode != 0);
                

            ComplexDataBase cplxData = new ComplexDataBase();
            TruncateProcessor convertion = new TruncateProcessor(cplxData);
            convertion.TruncateMethod = new Cal.Common.Truncate(this.TruncateFull);

            // "Val" marks validation output and "Ori" marks original alignment output, both in the
            // file path and in the data suffix.
            string messageHeadding = skipOut ? "Val" : "Ori";

            if (skipOut && validationMode == ValidationModes.Quick)
                convertion.TruncateMethod = new Cal.Common.Truncate(this.TruncateQuick);

            cplxData.Data = data.Response;
            cplxData.Sufix += messageHeadding;

            LimitationChecker limites = new LimitationChecker(new ResponseLimitation(convertion));
            limites.UpLevelLimits = -40;
            limites.DownLevelLimits = -80;
            // Allowed deviation depends on the mode: 0.2 for Complete, 1 for Quick, and 13 for any
            // other mode.
            limites.DeltaLimits = (validationMode == ValidationModes.Complete) ? 0.2 : ((validationMode == ValidationModes.Quick) ? 1 : 13); // this is the value for deviation between filt before save and filt from module!
            // validate the answers
            if (limites.Message == null)
                limites.FormatToString();

            // show data
            if (exec != null && limites.Message != null) // for step cal, not pass fail information!
            {
                exec.UpdateDataTab(this, StatusMessageFilterLevels.PassFail, new string[] { limites.Message });
            }

            if (needsave)
            {
                GetFileNameWithLocalPath pather = new GetFileNameWithLocalPath();
                pather.DirectoryCreator = new AlignmentDataSaverDirectoryCreator(receiver.TransceiverModule, false, "StepCal", messageHeadding, true, receiver.Temperature);
                pather.SufixName = "csv";

                TextDataSaver saver = new TextDataSaver();
                saver.Pathor = pather;

                AbstractComplexDataSaver message = new ComplexSaverIQ(cplxData);
                // save original value

                saver.MessageCreator = message;
                saver.Save();
                message = new ComplexSaverAP(cplxData);
                saver.MessageCreator = message;
                saver.Save();
                // convert it into valiadting value
                message = new ComplexSaverIQ(convertion);
                saver.MessageCreator = message;
                saver.Save();
                message = new ComplexSaverAP(convertion);
                saver.MessageCreator = message;
                saver.Save();

                // sending limites
                saver.MessageCreator = limites;
                saver.Save();

                // sending full scaledbm
                FullScaleSaver fullSacle = new FullScaleSaver();
                fullSacle.FullSacle = data.FullScalDBm;
                saver.MessageCreator = fullSacle;
                saver.Save();
            }

            // validate for pass/fail
            limites.Validate();

            return;
        }

        /// <summary>
        /// Restores defaults in the data first, so the regenerated rows show the reset values.
        /// </summary>
        protected override bool ResetTables()
        {
            this.ResetDataStructure();
            return this.RefreshTables();
        }

        protected override bool ResetTable(int tableNumber)
        {
            return this.RefreseTable(tableNumber);
        }

        /// <summary>
        /// Returns false when no table data set exists yet. Otherwise it clears every table and
        /// regenerates all rows from the stored data.
        /// </summary>
        internal bool RefreshTables()
        {
            if (this.m_dataSet != null)
            {
                for (int i = 0; i < m_dataSet.Tables.Count; i++)
                {
                    this.m_dataSet.Tables[i].Rows.Clear();
                }

                this.mTables.GenerateRows(mStepCalData);
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Table numbers are 1-based. Number 1 clears and refills table index 0, and out-of-range
        /// numbers return false.
        /// </summary>
        internal bool RefreseTable(int tableNumber)
        {
            if (this.m_dataSet != null)
            {
                int table = tableNumber - 1;
                if (table >= 0 && table < m_dataSet.Tables.Count)
                {
                    this.m_dataSet.Tables[table].Rows.Clear();

                    this.mTables.GenerateRows(table, mStepCalData);
                    return true;
                }
                else
                    return false;
            }
            else
                return false;
        }

        /// <summary>
        /// Rebuilds the table helper from scratch against the current configuration, after clearing
        /// any tables the base class created.
        /// </summary>
        protected override void GenerateTables()
        {
            base.GenerateTables();

            this.m_dataSet.Tables.Clear();

            this.mTables = new StepCalTable(this.m_dataSet, this.mIFcfg);
            this.mTables.GenerateTables(this.mStepCalData);
        }


        /// <summary>
        /// Passes the edit to the table helper only when a table carries the matching TableNumber
        /// property. Without a match the result stays false.
        /// </summary>
        protected override bool UpdateSingleValueFromTables(int tableNumber, int rowNumber, int ColumnNumber, double value)
        {
            bool result = false;

            foreach (System.Data.DataTable dtble in m_dataSet.Tables)
            {
                if (tableNumber == (int)dtble.ExtendedProperties["TableNumber"])
                {
                    result = this.mTables.UpdateSingleValueFromTables(tableNumber, rowNumber, ColumnNumber, value);
                }
            }
            return result;
        }

        /// <summary>
        /// Same TableNumber matching as the single-value update, applied to a whole row.
        /// </summary>
        protected override bool UpdateSingleRowFromTables(int tableNumber, int rowNumber, object[] values)
        {
            bool result = false;
            foreach (System.Data.DataTable dtble in m_dataSet.Tables)
            {
                if (tableNumber == (int)dtble.ExtendedProperties["TableNumber"])
                {
                    result = this.mTables.UpdateSingleRowFromTables(tableNumber, rowNumber, values);
                }
            }
            return result;
        }

        /// <summary>
        /// Same TableNumber matching, applied to a whole column of values.
        /// </summary>
        protected override bool UpdateSingleColumnFromTables(int tableNumber, int ColumnNumber, double[] values)
        {
            bool result = false;
            foreach (System.Data.DataTable dtble in m_dataSet.Tables)
            {
                if (tableNumber == (int)dtble.ExtendedProperties["TableNumber"])
                {
                    result = this.mTables.UpdateSingleColumnFromTables(tableNumber, ColumnNumber, values);
                }
            }
            return result;
        }
    }
}
