using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Diagnostics;

using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;
using Agilent.MimeVia.ModuleDriver.TRxModule.Modules.Cal.Receiver;

using Agilent.ModularInstruments.Core.Utility;
namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    /// <summary>Stores the Factory Reference Alignment data from a receiver.</summary>
    /// <remarks>
    /// The RfResponseAlignment object stores the alignment data used internally by the instrument's 
    /// software when setting the RF downconverter to its factory reference offset. This 
    /// cal type contains a single 46x101 table containing frequency and amplitude 
    /// points. It is only used by passing the RfResponseAlignment object to the receiver's 
    /// AlignAbsolute method.
    /// </remarks>
    [Serializable]
    public class RfResponseAlignment : RfResponseAlignmentBase
    {
        #region private
        /// <summary>The alignedvalue buffer.</summary>
        private System.Collections.Generic.List<FEGain> mFactoryAlignmentReference;

        #endregion

        #region Constructor


        /// <summary>Initializes a new instance of the RfResponseAlignment class.</summary>
        internal RfResponseAlignment()
        {

        }
        #endregion

        #region Data Initialization-related methods
        
        /// <summary>
        /// Initializes the data associated with this AlignmentModule's properties.
        /// </summary>
        protected override void InitializeProperties()
        {
            // Name is also the key into RfResponseAdditionalCfg.Configuration for Align and
            // DoExtendFreuqueyn. The options constructor repeats this literal, so the spelling
            // must match in every place or those lookups return null.
            Name = "RfResponseFactoryRefrenceAlignment";
            ID = 6;
            Version = 1;
            DataSource = CalDataSources.Default;
            TimeStamp = DateTime.Now;
            DataSize = 0;
            Temperature = 0;
        }


        /// <summary>
        /// Initializes the AlignmentOptions data associated with this AlignmentModule.
        /// Most Align methods take an AlignmentOptions-derived object – initialize 
        /// the AlignOptions field to a new instance of the options class associated with the alignment.
        /// </summary>
        protected override void InitializeAlignmentOptions()
        {
            AlignOptions = new RfResponseAlignmentOptions();

        }

        /// <summary>
        /// The number used to identify the specific alignment module within a calibration object.
        /// </summary>
        /// <remarks>
        /// RF response alignment data is stored in a collection of "tables", which are identified by table 
        /// numbers. Each AlignmentModule object requires a unique set of table numbers, which is defined by 
        /// the implementation of NumberOfTables and RelativeTableID.
        /// Internal alignment data can be placed in the collection of tables, but that data is only retrievable 
        /// through methods internal to the driver. The AlignmentTableNumber property is the least-significant of 
        /// the internal set of table numbers, specifying a table number that is only placed in the collection 
        /// of tables when writing an externalized file with the driver. The AlignmentModule objects in the driver
        /// are assumed to use internal table numbers starting from AlignmentTableNumber and increasing according to:
        /// internaltablenumber = AlignmentTableNumber*100 + [0..(NumberOfTables-1)]
        /// In most cases, the table numbers are identical between the external and internal
        /// alignment data because most AlignmentModule objects use data from only one internal table.
        /// Most internal tables are the same size, but NumberOfTables*100 is not required to equal to the 
        /// size of an external data file. Though the API provides access to a full collection of tables for 
        /// flexibility, in most cases the ExportCalFile method is used, and only the alignment data related
        /// to this object will be exported. 
        /// Because the full collection is not used, internal tables do not need to be concatenated into 
        /// consecutive table numbers. However, the driver assumes that internal table numbers increase sequentially; 
        /// it is best to make the AlignmentTableNumber discontinuities increase monotonically.
        /// Do not set this property outside the constructor.
        /// </remarks>

        public override int NumberOfTables
        {
            get
            {
                return 100;
            }
        }

        #endregion

        protected override short m_TABLE_NUMBER_MIN
        {
            get
            {

                // Valid table numbers run from 1 to 46 inclusive. GetTable maps table number n to
                // AlignData index n - 1 and rejects numbers outside this range.
                return 1;
            }
        }


        protected override short m_TABLE_NUMBER_MAX
        {
            get
            {

                return 46;
            }
        }

        protected override short FEGainStates_Refer_NUMBER
        {
            get
            {

                // 46 is 39 regular states plus 7 starred extended states.
                // GenerateFactoryReferenceAlignmentTable builds one table per state, so AlignData
                // must hold at least 46 entries and GetTableName must cover indexes 0 to 45.
                return 46;
            }
        }

        protected override short m_FEGainStates_NUMBER
        {
            get
            {

                // This is the count of regular FEGain states that GetTableName names with a
                // number. Indexes from 39 upward get the extended names.
                return 39;
            }
        }

        protected override bool IsFast
        {
            get
            {
                return false;
            }
        }

        protected override string GetTableName(int index)
        {
            int FEGainState = 0;
            string tableName = "";
            // Extended names are taken in this order for indexes 39 to 45. An index of 46 or above
            // would run past the array.
            string[] ExtendedState = new string[] { "22*", "24*", "26*", "28*", "30*", "16*", "32*" };

            if (index < m_FEGainStates_NUMBER)
            {
                // States go up in steps of 2 from -44: index 0 gives -44, index 22 gives 0 and
                // index 38 gives 32. For indexes below 39 the modulo leaves the index unchanged.
                FEGainState = -44 + ((index % m_FEGainStates_NUMBER) * 2);
                tableName = "Factory Reference Alignment FEGain:" + FEGainState;
            }
            else
            {
                // Index 39 gives "22*", index 44 gives "16*" and index 45 gives "32*".
                tableName = "Factory Reference Alignment FEGain:" + ExtendedState[index - m_FEGainStates_NUMBER];
            }
            return tableName;

        }

        /// <summary>
        /// This is backed by the field that the base constructor fills, and that the base replaces
        /// with defaults when it is null after deserialization.
        /// </summary>
        internal override List<FEGain> AlignData
        {
            get
            {
                return this.mFactoryAlignmentReference;
            }
            set
            {
                this.mFactoryAlignmentReference = value;
            }
        }
      
        /// <summary>
        /// Align method for receiver's RfResponse Factory reference Alignment.
        /// </summary>
        /// <remarks>
        /// The <see cref="RfResponseDynamic.Align"/> method guides user to align Keysight N9048B from band 0 Hz to highest band in frequency range with specific sensor.
        /// The <paramref name="options"/>.Mode selected which stepped gain should be performance alignment. FeGainState means Keysight N9048B should be allined 
        /// on that state. FeGainState==0 means the alignment will performance all states of RfResponse.<p/>
        /// For example, the default PointOfAlignment.12 is a median frequency in 1 GHz band. That means user has to push the alignment key 12 times.<p/>
        /// FID1 is signal generator for N8973A noise figure meter, best not used.
        /// Examples, if choose N9039A consistent with 328xxxxxx model, pow meter must be connected to 10 MHz output on rear panel of N9039A. The frequency is adjusted automatically. If you use PSA or other else, you can set the frequency of power meter according to the prompted dialog box.
        /// </remarks>
        /// <param name="exec">  alignment configuration information.</param>
        /// <param name="resources">alignment resource list.</param>
        /// <param name="options"> Alignment time options</param>
        /// <param name="eventArgs"> The return status by alignment.</param>
        [AlignmentMethod("RF Response Factory Reference Alignment", 7)]
        [Obfuscation(Exclude = true)]
        public override void Align(AlignMgr exec, object[] resources, AlignmentOptionsBase options,
            AlignDoneStatusEventArgs eventArgs)
        {
            base.Align(exec, resources, options, eventArgs);

        }

        /// <summary>
        /// Pushes the new data into both dynamic cals. Temperature is copied from this object, so
        /// Align sets it beforehand. The total compensation table is generated last, after both
        /// refreshes.
        /// </summary>
        protected override void ResetRelativeAlignmentData(TRxModule.Receiver.ReceiverModule receiver)
        {
            receiver.DownConverter.Cal.RfResponseDynamic.Refresh(this.AlignData);
            receiver.DownConverter.Cal.RfResponseDynamic.Temperature = Temperature;
            // Refresh the relative state
            receiver.DownConverter.Cal.RfResponseFastDynamic.Refresh(this.AlignData);
            receiver.DownConverter.Cal.RfResponseFastDynamic.Temperature = Temperature;
            receiver.DownConverter.Cal.RfResponseCal.GenerateTotalCompensationTable();
         
        }
        /// <summary>
        /// deserialize
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        internal static RfResponseAlignment Deserialize(byte[] data)
        {
            // The as cast yields null when the stream holds a different type. OnDeserialized runs
            // only on a non-null result, and callers must handle a null return.
            MemoryStream rsMemStr = new MemoryStream(data);
            RfResponseAlignment resp_a = BaseCal.ObjectFormatter.Deserialize(rsMemStr) as RfResponseAlignment;
            if (resp_a != null)
                resp_a.OnDeserialized();
            return resp_a;
        }
      
        /// <summary>
        /// Do ExtendFrequeny.
        /// </summary>
        /// <param name="referFeGainList">Reference Gain List.</param>
        internal  void DoExtendFreuqueyn( List<FEGain> referFeGainList)
        {

            // Widens each band of every FEGain state to the frequency span listed in the
            // configured frequency index files. Missing low and high points are copied from
            // referFeGainList when it has a state with points for every AlignData entry. Otherwise
            // they are filled flat from the nearest aligned point.
            Stopwatch sw = new Stopwatch();
            sw.Start();
            RFResponseAlignmentConfigrationUnitCollection cfgs = RxAlignConstant.RxAlignConfiguration.RfResponseAdditionalCfg.Configuration[this.Name];
            // With no configuration for this Name, AlignData is left unchanged.
            if (cfgs == null) return;
            List<FrequencyBandList> freqFullList = new List<FrequencyBandList>();
            foreach (RFResponseAlignmentConfigrationUnit cfg in cfgs.Units)
            {

                freqFullList.Add(RxXMLReadUitl.ReadFreqIndexXML(string.Empty, cfg.FrequencyIndex.FileName, cfg.FrequencyIndex.TrxCfg));
            }

            List<FrequencyBand> flatFreqFullList = new System.Collections.Generic.List<FrequencyBand>();
            foreach (FrequencyBandList item in freqFullList)
            {
                foreach (FrequencyBand Item in item)
                    flatFreqFullList.Add(Item);
            }

            // Each tuple is (band, lowest frequency, highest frequency) across all index files.
            // Example: band 2 listed at 1.0, 1.5 and 2.0 GHz in one file and at 2.5 GHz in another
            // gives (2, 1.0 GHz, 2.5 GHz).
            var groupingFreqFullList = flatFreqFullList.GroupBy(x => x.BandIndex);
            List<Tuple<int, double, double>> groupingFreqNewRangeList = new List<Tuple<int, double, double>>();
            foreach (var group in groupingFreqFullList)
            {
                groupingFreqNewRangeList.Add(Tuple.Create<int, double, double>(group.Key, group.Min(x => x.Frequency), group.Max(x => x.Frequency)));
            }

            sw.Stop();
            Trace.WriteLine(string.Format("it spend {0} ms to get reference frequency list", sw.ElapsedMilliseconds));
            sw.Restart();
            List<Point> AddPointList = new List<Point>();
            bool flag = false;
            for (int fegainCase = 0; fegainCase < this.AlignData.Count; fegainCase++)
            {
                bool isASeries = false;
                FEGain item = this.AlignData[fegainCase];
                FEGain referlist;
                if (referFeGainList != null && referFeGainList.Count == this.AlignData.Count)
                    referlist = referFeGainList[fegainCase];
                else
                    referlist = new FEGain() { PointList = null };
                // The PointList test short-circuits before referFeGainList.Count is read. This
                // matters when referFeGainList is null and the placeholder FEGain was used.
                isASeries = (referlist.PointList != null && referFeGainList.Count == this.AlignData.Count) ? false : true;
                var alignGroups = item.PointList.GroupBy(x => x.band).ToArray();
                for (int j = 0; j < alignGroups.Length; j++)
                {
                    var alignGroup = alignGroups[j];

                    // Tuples are ordered by the first appearance of each band. A band is used only
                    // when the tuple at its own position carries that band, so with bands listed
                    // in the order 0, 2, 1 only band 0 is extended.
                    if (alignGroup.Key >= groupingFreqNewRangeList.Count) continue;
                    if (alignGroup.Key != groupingFreqNewRangeList[alignGroup.Key].Item1) continue;
                    double freqMix = alignGroup.Min(x => x.frequency);
                    double freqMax = alignGroup.Max(x => x.frequency);

                    // A band is extended only when its aligned points fail to reach the reference
                    // span on either side.
                    if (freqMix > groupingFreqNewRangeList[alignGroup.Key].Item2)
                        flag = true;
                    if (freqMax < groupingFreqNewRangeList[alignGroup.Key].Item3)
                        flag = true;

                    if (flag)
                    {
                        if (isASeries)
                        {
                            // Bounds are exclusive here, so the end frequencies of the reference
                            // span and the aligned range itself are never added. With fewer than
                            // two candidate points the band is left as it is.
                            var oneAbandList = flatFreqFullList.Where(x => (x.BandIndex == alignGroup.Key) && ((x.Frequency > groupingFreqNewRangeList[alignGroup.Key].Item2) && (x.Frequency < freqMix) || ((x.Frequency > freqMax) && (x.Frequency < groupingFreqNewRangeList[alignGroup.Key].Item3)))); ;
                            if (oneAbandList.Count() > 1)
                            {
                                // Flat extrapolation: points above the aligned range take the
                                // amplitude at the highest aligned frequency, and points below
                                // take the amplitude at the lowest.
                                double amp = alignGroup.Aggregate((l, r) => l.frequency > r.frequency ? l : r).amp;
                                double ampLow = alignGroup.Aggregate((l, r) => l.frequency < r.frequency ? l : r).amp;
                                List<Point> pointList = new List<Point>();
                                foreach (FrequencyBand fb in oneAbandList)
                                {
                                    pointList.Add(new Point()
                                    {
                                        index = -1,
                                        band = fb.BandIndex,
                                        amp = fb.Frequency < freqMix ? ampLow : amp,
                                        frequency = fb.Frequency
                                    });
                                }
                                AddPointList.AddRange(pointList);
                            }
                        }
                        else
                        {
                            // Reference points are copied with inclusive outer bounds, unlike the
                            // flat-fill branch.
                            AddPointList.AddRange(referlist.PointList.Where(x => (x.band == alignGroup.Key) && ((x.frequency >= groupingFreqNewRangeList[alignGroup.Key].Item2) && (x.frequency < freqMix) || ((x.frequency > freqMax) && (x.frequency <= groupingFreqNewRangeList[alignGroup.Key].Item3)))).ToList());

                        }
                        // flag outlives the band loop, so it must be cleared here. Otherwise every
                        // later band and state would be extended regardless of its range.
                        flag = false;
                    }


                  
                }


                if (AddPointList.Count > 0)
                {
                    item.PointList.AddRange(AddPointList);
                    // Orders by band, then by frequency within a band.
                    item.PointList.Sort((x, y) => x.band >= y.band ? x.band <= y.band ? x.frequency.CompareTo(y.frequency) : 1 : -1);
                    Point[] pointList = item.PointList.ToArray<Point>();
                    for (int i = 0; i < (pointList.ToArray<Point>()).Length; i++)
                    {
                        // Rewrites index so that it equals the position after sorting. Added
                        // points arrived with index -1.
                        pointList[i].index = i;
                    }
                    item.PointList.Clear();
                    item.PointList.AddRange(pointList.ToList<Point>());
                    // AddPointList is shared across states, so it must be emptied before the next
                    // state.
                    AddPointList.Clear();
                }




            }
            sw.Stop();
            Trace.WriteLine(string.Format("it spend {0} ms to deal ", sw.ElapsedMilliseconds));

        }

        [Obfuscation(Exclude = true, ApplyToMembers = true)]
        /// <summary>
        /// Class define the default alignment options for factory reference alignemnt
        /// The default parameters are set at AlignOptionsDefinition.xml
        /// </summary>
        public class RfResponseAlignmentOptions : RfResponseAlignmentOptionsBase
        {
            public RfResponseAlignmentOptions()
            {
                // SelectMode becomes the number of configuration units for this alignment. Without
                // a configuration the base default stays. The key must equal the Name set in
                // InitializeProperties.
                this.SelectMode = RxAlignConstant.RxAlignConfiguration.RfResponseAdditionalCfg.Configuration["RfResponseFactoryRefrenceAlignment"] != null ? RxAlignConstant.RxAlignConfiguration.RfResponseAdditionalCfg.Configuration["RfResponseFactoryRefrenceAlignment"].Length : this.SelectMode;
            }
        }
    }
}
