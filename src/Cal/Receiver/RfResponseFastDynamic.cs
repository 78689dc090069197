using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.IO;
using System.Collections.Generic;

using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;

using Agilent.ModularInstruments.Core.Utility;
using Agilent.ModularInstruments.Core.Calibration;
using Agilent.MimeVia.ModuleDriver.TRxModule.Receiver;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    /// <summary>
    ///  Contains the Fast Dynamic RF response data for the downconverter. Tables 1,2,3 correspond to FEGainState of -8, 8, 32dB
    /// </summary>
    /// <remarks>
    /// <c>RF Response Fast Dynamic</c> alignment algorithm alignment the FEGainStates which are integers of -8, 8, 32.For -8 gain state, all frequency band only added 3 frequencies into table.For 8/32 gain state, the start band and the end band added extra 3 frequencies into table.<p></p>
    /// For external mixing instruments, alignment for the multiple bands are added using 
    /// proper adjustments to the IFGain.<p></p>
    /// If you want to click the preset button, do not click the preset when perform "fast alignment" in the open dialog box.
    /// The recommended steps and options for alignment are as follows.
    /// <list type="number">
    ///     <item>
    ///     <description>Analog Alignment:Align <c>IF Response Offset</c>, 
    ///     <c>RF Response Dynamic</c>, <c>RF Response Fast Dynamic</c> in table number <c>1</c>.</description>
    ///     <para>This alignment algorithm calculate the dynamic compensation settings,which needs align <c>IF Response Offset</c> and <c>RF Response Dynamic</c> in table number <c>1</c> first. </para>
    ///     </item>
    ///     <item>
    ///     <description>Optional: Align <c>RF Response Dynamic</c>,<c>RF Response Fast Dynamic</c>  
    ///     in table number <c>2</c>.</description>
    ///     <para>To reduce the time your instrument is disconnected from the UUT, use
    ///     the optimal (&lt; -80dBm) attenuator at the output of the UUT's RF signal source.</para>
    ///    </item>
    /// </list>
    /// </remarks>
    [Serializable]

    public class RfResponseFastDynamic : RfResponseAlignmentBase
    {
        

        #region private
        /// <summary>
        /// This field is not serialized, so a deserialized object arrives without it. The
        /// constructor and InitializeOptionalFields rebuild it. It maps a fast table position
        /// (0..2) to the full gain index used by the full dynamic data.
        /// </summary>
        [NonSerialized]
        private int[] FastStateIndex;
        /// <summary>
        /// This is serialized with the object. It holds the three fast tables, numbered 1..3 by
        /// copyFast.
        /// </summary>
        private List<FEGain> mFastDynamicAlignment;
        #endregion


        /// <summary>
        /// Constructor
        /// </summary>
        internal RfResponseFastDynamic()
        {
            // The lookup is rebuilt whenever it is missing, so it never has to be stored.
            if (FastStateIndex == null)
                this.InitFastStateIndex();
        }

        #region Data Initialization-related methods
        protected override void InitializeProperties()
        {
            // Temperature stays zero until RfResponseDynamic copies its own value over during its
            // ResetRelativeAlignmentData.
            Name = "RfResponseFastDynamic";
            ID = 12;
            Version = 0;
            DataSource = CalDataSources.Default;
            TimeStamp = DateTime.Now;
            DataSize = 0;
            Temperature = 0;
        }
        protected override void InitializeAlignmentOptions()
        {
            AlignOptions = new RfResponseFastAlignmentOptions();
        }

        /// <summary>
        /// Initializes the optional fields associated with this AlignmentModule's properties.
        /// Optional fields are present to ensure backwards compatibility when
        /// deserializing older calibration objects.
        /// </summary>
        protected override void InitializeOptionalFields()
        {
            // Base optional fields are set up first. Then the non-serialized lookup is rebuilt,
            // because a deserialized object comes back without it.
            base.InitializeOptionalFields();
            if (FastStateIndex == null)
                this.InitFastStateIndex();
        }

        /// <summary>
        /// deserialize
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        internal static RfResponseFastDynamic Deserialize(byte[] data)
        {
            MemoryStream rsMemStr = new MemoryStream(data);
            // The cast yields null when the stream holds another type. In that case OnDeserialized
            // is skipped and null is returned. Formatter exceptions are not caught here.
            RfResponseFastDynamic resp_a = BaseCal.ObjectFormatter.Deserialize(rsMemStr) as RfResponseFastDynamic;
            if (resp_a != null)
                resp_a.OnDeserialized();
            return resp_a;
        }

        /// <summary>
        /// Initialize the FastState look up table
        /// </summary>
        private void InitFastStateIndex()
        {
            // The array is sized by FEGainStates_Refer_NUMBER, which is 3 here: one slot per fast
            // table.
            this.FastStateIndex = new int[FEGainStates_Refer_NUMBER];
            // -8 dB maps to (-8 + 44) / 2 = 18.
            this.FastStateIndex[0] = RfResponseUtility.FeGainStateToIndex(-8);
            // 8 dB maps to (8 + 44) / 2 = 26.
            this.FastStateIndex[1] = RfResponseUtility.FeGainStateToIndex(8);
            // 32 dB is taken as the extended state, index 45, not the normal 32 dB index 38.
            // GetTableName marks it "32*".
            this.FastStateIndex[2] = RfResponseUtility.FeGainStateToIndex(32, true);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Align method for receiver's RfResponse Fast Dynamic.
        /// </summary>
        /// <remarks>
        /// The <see cref="RfResponseFastDynamic.Align"/> method guides user to align Keysight N9048B in three FEGainState from band 0 Hz to highest band in frequency range with specific sensor.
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
        [AlignmentMethod("RF Response Fast Dynamic Alignment", 13)]
        [Obfuscation(Exclude = true)]
        public override void Align(AlignMgr exec, object[] resources, AlignmentOptionsBase options,
            AlignDoneStatusEventArgs eventArgs)
        {
            // When ValidationMode is 2, the method returns before the base alignment runs, and
            // eventArgs is left as passed in.
            if (options.ValidationMode == 2)
                return;

            base.Align(exec, resources, options, eventArgs);
        }



        /// <summary>
        /// Builds the three fast tables from the full dynamic gain list.
        /// </summary>
        private List<FEGain> copyFast(List<FEGain> lists)
        {
            // Positions 18, 26 and 45 are the indices FastStateIndex holds for -8, 8 and 32* dB.
            // The list must be ordered by gain index and have at least 46 entries, otherwise the
            // indexer throws ArgumentOutOfRangeException.
            int[] feGainState = new int[] { 18,26,45};
            List<FEGain> tlist = new List<FEGain>(3);
            for (int i = 0; i < feGainState.Length; i++)
            {
                FEGain tempGain = new FEGain();
                FEGain feGain = lists[feGainState[i]];
                tempGain.port = feGain.port;
                // Each table is renumbered 1..3, whatever number the source entry had, so it falls
                // inside m_TABLE_NUMBER_MIN..m_TABLE_NUMBER_MAX.
                tempGain.tablenumber = i + 1;
                tempGain.FEGainState = feGain.FEGainState;
                // Points are copied one by one, so edits to the fast tables do not alter the
                // source list.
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
                   // copyFast throws before this assignment when the list is too short, so
                   // AlignData is kept. If GenerateTables throws, the new data and TimeStamp are
                   // already stored and false is returned.
                   AlignData = copyFast(lists);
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

                // Three tables, one per fast gain state.
                return 3;
            }
        }


        /// <summary>
        /// The FEGainStates amount with extended FE gain State.For Fast RfResonse alignment, FEGainStates and FEGainStates_Refer_NUMBER are the same.
        /// </summary>
        protected override short FEGainStates_Refer_NUMBER
        {
            get
            {
                return 3;
            }
        }

        /// <summary>
        /// The total FEGainStates amount for a group of alignment table.
        /// </summary>
        protected override short m_FEGainStates_NUMBER
        {
            get
            {

                return 3;
            }
        }

        protected override bool IsFast
        {
            get
            {
                return true;
            }
        }

        protected override string GetTableName(int index)
        {
          
            // The order must match FastStateIndex: -8, 8, then extended 32 dB. An index of 3 or
            // more throws IndexOutOfRangeException.
            string[] ExtendedState = new string[] { "-8", "8", "32*" };

            string  tableName = "Fast Dynamic Alignment FEGain:" + ExtendedState[index];

            return tableName;

        }

        protected override void ResetRelativeAlignmentData(TRxModule.Receiver.ReceiverModule receiver)
        {
           // Unlike RfResponseDynamic, this does not refresh another module. It only rebuilds the
           // total compensation table.
           receiver.DownConverter.Cal.RfResponseCal.GenerateTotalCompensationTable();
        }

        protected override int CorrectStateIndex(int index)
        {
            // Any position past the three tables falls back to the -8 dB index, 18. A negative
            // index still throws.
            if (index < this.FastStateIndex.Length)

                return this.FastStateIndex[index];
            else
                return this.FastStateIndex[0];
        }

        /// <summary>
        /// Gets the AlignData.
        /// </summary>
        internal override List<FEGain> AlignData
        {
            get
            {
                return this.mFastDynamicAlignment;
            }
            set
            {
                this.mFastDynamicAlignment = value;
            }
        }
        /// <summary>
        /// Class define the default alignment options for Full Dynamic alignment.
        /// The default parameters are set at AlignOptionsDefinition.xml
        /// </summary>
        [Obfuscation(Exclude = true, ApplyToMembers = true)]
        public class RfResponseFastAlignmentOptions : RfResponseAlignmentOptionsBase
        {
            public RfResponseFastAlignmentOptions()
            {

                // SelectMode takes the length of the "RfResponseFastDynamic" configuration entry
                // when that entry exists; otherwise the base default is kept.
                this.SelectMode = RxAlignConstant.RxAlignConfiguration.RfResponseAdditionalCfg.Configuration["RfResponseFastDynamic"] != null ? RxAlignConstant.RxAlignConfiguration.RfResponseAdditionalCfg.Configuration["RfResponseFastDynamic"].Length : this.SelectMode;
            }
        }
    }
}
