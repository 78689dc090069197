using System.Reflection;
using System.Runtime.CompilerServices;
using Agilent.ModularInstruments.Core.Calibration;

using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;
using System.Collections.Generic;
using System;
using System.IO;


namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    /// <summary>
    ///  Contains the dynamic RF response data for the PXA refer to the module configuration maual.
    /// </summary>
    /// <remarks>
    /// <c>RF Response Dynamic</c> alignment algorithm alignment all FEGainStates which are integers from -24 to 8 except 2. For each
    /// FEGainState, a point is added to the specified data table at the specified frequency. For
    /// instruments that have multiple bands, two points are actually added: one at the band start
    /// frequency, and one at the band stop frequency. This alignment type generates the same
    /// corrections as, but does not store the generated correction tables within the RfResponseCal
    /// object, which is an optimization used in preselected instruments because the alignment of the
    /// extended gains from 22dB to 32dB is improved when adding the leveling corrections to the
    /// extended-gain calibration tables.
    /// For external mixing instruments, alignment for the multiple bands are added using 
    /// proper adjustments to the IFGain.
    /// The recommended steps and options for alignment are as follows.
    /// <list type="number">
    ///     <item>
    ///     <description>Analog Alignment: Align <c>IF Response Offset</c>, 
    ///     Factory Reference Alignment and <c>RF Response Dynamic</c> with only Table Number <c>1</c></description>
    ///     <para>This alignment algorithm calculate the dynamic compensation settings,which needs align <c>IF Response Offset</c> and <c>Factory Reference Alignment </c> first. </para>
    ///     </item>
    ///     <item>
    ///     <description>Optional: Align <c>RF Response Dynamic</c> 
    ///     in table number <c>2</c>.</description>
    ///     <para>To reduce the time your instrument is disconnected from the UUT, use
    ///     the optimal (&lt; -80dBm) attenuator at the output of the UUT's RF signal source.</para>
    ///    </item>
    /// </list>
    /// </remarks>
    [Serializable]

    public class RfResponseDynamic : RfResponseAlignmentBase
    {
        #region Private
        /// <summary>
        /// RfResponseFastDynamic.copyFast reads positions 18, 26 and 45 of this list, so it is
        /// expected in gain index order: 39 normal states followed by the 7 extended ones.
        /// </summary>
        private List<FEGain> mFullDynamicAlignment;
        #endregion

        
 

        /// <summary>
        /// Constructor
        /// </summary>
        internal RfResponseDynamic()
        {
        }

        #region Data Initialization-related methods
        /// <summary>
        /// Initializes the data associated with this AlignmentModule's properties.
        /// </summary>
        protected override void InitializeProperties()
        {
            Name = "RfResponseDynamic";
            ID = 8;
            Version = 1;
            DataSource = CalDataSources.Default;
            TimeStamp = DateTime.Now;
            DataSize = 0;
            // Temperature stays zero until an alignment sets it. ResetRelativeAlignmentData copies
            // it to the fast module.
            Temperature = 0;
        }

        /// <summary>
        /// Initializes the AlignmentOptions data associated with this AlignmentModule.
        /// Most Align methods take an AlignmentOptions-derived object – initialize 
        /// the AlignOptions field to a new instance of the options class associated with the alignment.
        /// </summary>
        protected override void InitializeAlignmentOptions()
        {
            AlignOptions = new RfResponseFullAlignmentOptions();
        }
        /// <summary>
        /// deserialize
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        internal static RfResponseDynamic Deserialize(byte[] data)
        {
            MemoryStream rsMemStr = new MemoryStream(data);
            // The cast yields null when the stream holds another type. In that case OnDeserialized
            // is skipped and null is returned. Formatter exceptions are not caught here.
            RfResponseDynamic resp_a = BaseCal.ObjectFormatter.Deserialize(rsMemStr) as RfResponseDynamic;
            if (resp_a != null)
                resp_a.OnDeserialized();
            return resp_a;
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
                // Reserves 100 internal table numbers, AlignmentTableNumber*100 + 0..99, of which
                // 46 are used.
                return 100;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Align method for receiver's RfResponse Full Dynamic.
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
        [AlignmentMethod("RF Response Full Dynamic Alignment", 9)]
        [Obfuscation(Exclude = true)]
        public override void Align(AlignMgr exec, object[] resources, AlignmentOptionsBase options,
            AlignDoneStatusEventArgs eventArgs)
        {
            base.Align(exec, resources, options, eventArgs);
        }

        /// <summary>
        /// Makes a deep copy that keeps each entry's tablenumber and order, so the stored data does
        /// not change with the caller's list. Every entry and its PointList must be non-null.
        /// </summary>
        private List<FEGain> copy(List<FEGain> lists)
        {
 
                List<FEGain> tlist = new List<FEGain>();
                foreach (FEGain feGain in lists)
                {
                    FEGain tempGain = new FEGain();
                    tempGain.port = feGain.port;
                    tempGain.tablenumber = feGain.tablenumber;
                    tempGain.FEGainState = feGain.FEGainState;
                    tempGain.PointList = new List<Point>();
                    foreach (Point point in feGain.PointList)
                    {
                        Point tempPoint = new Point();
                        tempPoint.amp = point.amp;
                        tempPoint.band = point.band;
                        tempPoint.frequency = point.frequency;
                        tempPoint.index = point.index;
                        tempGain.PointList.Add(tempPoint);
                    }
                    tlist.Add(tempGain);

                }
                return tlist;
          

        }

        /// <summary>
        /// Flush the full gain states by List&lt;FEGain&gt;.   
        /// </summary>
        /// <param name="lists">A list of FEGain include 45 gain states ranging from -44 to 32dB.</param>
        /// <returns>If the refresh is successful it returns true, otherwise it returns false.</returns>
        public bool Refresh(List<FEGain> lists)
        {
            // A null list leaves AlignData untouched and still returns true.
            if (lists != null)
            {
                try
                {
                    // If copy throws, AlignData is unchanged. If GenerateTables throws, the new
                    // data and TimeStamp are already stored and false is returned.
                    AlignData = copy(lists);
                    this.TimeStamp = DateTime.Now;
                    GenerateTables();
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return true;
        }

    
        #endregion

        /// <summary>
        /// The table data number minimum for a group of alignment table from external file.
        /// The size of alignment table number shall in the range from m_TABLE_NUMBER_MIN to
        /// m_TABLE_NUMER_MAX.
        /// </summary>
        protected override short m_TABLE_NUMBER_MIN
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// The table data number maximum for a group of alignment table from external file.
        /// The size of alignment table number shall in the range from m_TABLE_NUMBER_MIN to
        /// m_TABLE_NUMER_MAX.
        /// </summary>
        protected override short m_TABLE_NUMBER_MAX
        {
            get
            {

                // 46 tables: 39 normal states plus 7 extended ones.
                return 46;
            }
        }


        /// <summary>
        /// The FEGainStates amount with extended FE gain State.
        /// </summary>
        protected override short FEGainStates_Refer_NUMBER
        {
            get
            {
                // Equal to m_TABLE_NUMBER_MAX, one gain state per table.
                return 46;
            }
        }

        /// <summary>
        /// The total FEGainStates amount for a group of alignment table.
        /// </summary>
        protected override short m_FEGainStates_NUMBER
        {
            get
            {

                // The normal states run from -44 to 32 dB in 2 dB steps: (32 + 44) / 2 + 1 = 39.
                // Indices from 39 upward are the extended states.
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
            string[] ExtendedState = new string[] { "22*", "24*", "26*", "28*", "30*", "16*", "32*" };

            // Index 0..38 maps to -44 + 2 * index, e.g. 18 -> -8 and 38 -> 32. The modulo leaves
            // the index unchanged here.
            if (index < m_FEGainStates_NUMBER)
            {
                FEGainState = -44 + ((index % m_FEGainStates_NUMBER) * 2);
                tableName = "Full Dynamic Alignment FEGain:" + FEGainState;
            }
            else
            {
                // Index 39..45 maps to the extended labels in the same order as
                // RfResponseUtility.FeGainIndexToStringState, e.g. 45 -> "32*". An index of 46 or
                // more throws IndexOutOfRangeException.
                tableName = "Full Dynamic Alignment FEGain:" + ExtendedState[index - m_FEGainStates_NUMBER];
            }
            return tableName;

        }

        /// <summary>
        /// Order matters: the fast module is rebuilt from this module's AlignData and given its
        /// temperature, and only then is the total compensation table regenerated. The Refresh
        /// result is not checked; when it is false, the fast tables stay as they were.
        /// </summary>
        protected override void ResetRelativeAlignmentData(TRxModule.Receiver.ReceiverModule receiver)
        {
            // Refresh the relative state
            receiver.DownConverter.Cal.RfResponseFastDynamic.Refresh(this.AlignData);
            receiver.DownConverter.Cal.RfResponseFastDynamic.Temperature = Temperature;
            receiver.DownConverter.Cal.RfResponseCal.GenerateTotalCompensationTable();
        }

        /// <summary>
        /// Gets the AlignData.
        /// </summary>
        internal override List<FEGain> AlignData
        {
            get
            {
                return this.mFullDynamicAlignment;
            }
            set
            {
                this.mFullDynamicAlignment = value;
            }
        }

        /// <summary>
        /// Class define the default alignment options for Full Dynamic alignment.
        /// The default parameters are set at AlignOptionsDefinition.xml
        /// </summary>
        [Obfuscation(Exclude = true, ApplyToMembers = true)]
        public class RfResponseFullAlignmentOptions : RfResponseAlignmentOptionsBase
        {
            public RfResponseFullAlignmentOptions()
            {

                // SelectMode takes the length of the "RfResponseDynamic" configuration entry when
                // that entry exists; otherwise the base default is kept.
                this.SelectMode = RxAlignConstant.RxAlignConfiguration.RfResponseAdditionalCfg.Configuration["RfResponseDynamic"] != null ? RxAlignConstant.RxAlignConfiguration.RfResponseAdditionalCfg.Configuration["RfResponseDynamic"].Length : this.SelectMode;
            }
        }

    }
}
