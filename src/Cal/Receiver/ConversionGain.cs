using System;
using System.Collections.Generic;
using System.Reflection;

using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;
using Agilent.ModularInstruments;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    /// <summary>
    /// Contains the conversion gain of the downconverter: the RF response measured through the
    /// narrow (&lt;= 10 MHz) IF output filter minus the one measured through the reference (&lt;= 60 MHz) filter,
    /// for the FE gain states -8, 8 and 32* (tables 1, 2, 3). <see cref="RfResponseCal"/> adds it to the RF
    /// response when a filter other than <see cref="ReferenceFilter"/> is in use.
    /// </summary>
    [Serializable]
    public class ConversionGain : RfResponseAlignmentBase
    {
        #region Private
        /// <summary>
        /// Not serialized; CorrectStateIndex rebuilds it on first use after deserialization because
        /// it checks for null.
        /// </summary>
        [NonSerialized]
        private int[] mStateIndex;
        private List<FEGain> mConversionGain;
        #endregion

        /// <summary>
        /// The IF output filter the RF response is aligned with; no conversion gain applies to it.
        /// </summary>
        public static IfOutputFilters ReferenceFilter
        {
            get { return IfOutputFilters.ifOutputLessThanOrEqualTo60MHz; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        internal ConversionGain()
        {
        }

        #region Data Initialization-related methods
        protected override void InitializeProperties()
        {
            Name = "ConversionGain";
            ID = (int)CalIDs_Receiver.ConversionGain;
            Version = 0;
            DataSource = CalDataSources.Default;
            TimeStamp = DateTime.Now;
            DataSize = 0;
            Temperature = 0;
        }

        protected override void InitializeAlignmentOptions()
        {
            AlignOptions = new ConversionGainAlignmentOptions();
        }

        /// <summary>
        /// Deserializes a conversion gain cal file (the counterpart of Serialize, found by the cal model collection when loading).
        /// </summary>
        /// <param name="data">The serialized cal file.</param>
        internal static ConversionGain Deserialize(byte[] data)
        {
            // Data of another type comes back as null, and OnDeserialized is skipped; callers must
            // handle null.
            ConversionGain gain = BaseCal.ObjectFormatter.Deserialize(new System.IO.MemoryStream(data)) as ConversionGain;
            if (gain != null)
                gain.OnDeserialized();
            return gain;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Gets the index of the conversion gain table (0: -8 dB, 1: 8 dB, 2: 32 dB) that applies to an FE gain state.
        /// </summary>
        /// <param name="feGainState">The FE gain state in dB.</param>
        public static int ConversionFeGainIndex(int feGainState)
        {
            // Boundaries: gains up to 0 dB use table 0, 1 to 20 dB table 1, above 20 dB table 2.
            // For example -44 gives 0, 8 gives 1 and 32 gives 2.
            if (feGainState <= 0)
            {
                return 0;
            }
            return (feGainState <= 20) ? 1 : 2;
        }

        /// <summary>
        /// Align method for receiver's conversion gain: measures the RF response through both IF output filters
        /// and keeps the difference.
        /// </summary>
        /// <param name="exec">alignment configuration information.</param>
        /// <param name="resources">alignment resource list.</param>
        /// <param name="options">Alignment time options</param>
        /// <param name="eventArgs">The return status by alignment.</param>
        [AlignmentMethod("RF Response Conversion Gain Alignment", 14)]
        [Obfuscation(Exclude = true)]
        public override void Align(AlignMgr exec, object[] resources, AlignmentOptionsBase options,
            AlignDoneStatusEventArgs eventArgs)
        {
            // In validation mode 2 the alignment returns at once and the stored tables are left
            // unchanged.
            if (options.ValidationMode == 2)
                return;

            base.Align(exec, resources, options, eventArgs);
        }

        #endregion

        protected override short m_TABLE_NUMBER_MIN
        {
            get { return 1; }
        }

        protected override short m_TABLE_NUMBER_MAX
        {
            get { return 3; }
        }

        protected override short FEGainStates_Refer_NUMBER
        {
            get { return 3; }
        }

        protected override short m_FEGainStates_NUMBER
        {
            get { return 3; }
        }

        protected override bool IsFast
        {
            get { return true; }
        }

        protected override string GetTableName(int index)
        {
            // Valid indexes are 0 to 2, one per table; any other index throws
            // IndexOutOfRangeException.
            string[] states = new string[] { "-8", "8", "32*" };
            return "Conversion Gain FEGain:" + states[index];
        }

        /// <summary>
        /// The conversion gain is a difference: a reset table holds 0 dB.
        /// </summary>
        protected override bool ResetTables()
        {
            // Defaults are set before the tables are filled out, so a reset leaves complete tables
            // of 0 dB.
            SetDefaultValues(true);
            RfResponseUtility.FillOutTable(AlignData, m_dataSet);
            return true;
        }

        protected override void ResetRelativeAlignmentData(TRxModule.Receiver.ReceiverModule receiver)
        {
            // Pushes the current tables into RfResponseCal, so corrections stop using the previous
            // conversion gain.
            receiver.DownConverter.Cal.RfResponseCal.UpdateConversionGain(AlignData);
        }

        protected override int CorrectStateIndex(int index)
        {
            if (mStateIndex == null)
            {
                mStateIndex = new int[] { RfResponseUtility.FeGainStateToIndex(-8),
                    RfResponseUtility.FeGainStateToIndex(8), RfResponseUtility.FeGainStateToIndex(32, true) };
            }
            // Indexes past the three states fall back to the -8 dB state rather than throwing.
            return (index < mStateIndex.Length) ? mStateIndex[index] : mStateIndex[0];
        }

        /// <summary>
        /// Gets the AlignData.
        /// </summary>
        internal override List<FEGain> AlignData
        {
            get { return mConversionGain; }
            set { mConversionGain = value; }
        }

        /// <summary>
        /// Class define the default alignment options for the conversion gain alignment.
        /// </summary>
        [Obfuscation(Exclude = true, ApplyToMembers = true)]
        public class ConversionGainAlignmentOptions : RfResponseAlignmentOptionsBase
        {
            public ConversionGainAlignmentOptions()
            {
                // Uses the configured entry's length when one exists; otherwise the base class
                // default SelectMode is kept.
                this.SelectMode = RxAlignConstant.RxAlignConfiguration.RfResponseAdditionalCfg.Configuration["ConversionGain"] != null ? RxAlignConstant.RxAlignConfiguration.RfResponseAdditionalCfg.Configuration["ConversionGain"].Length : this.SelectMode;
            }
        }
    }
}
