/*
 * Calibrates and stores the I/Q modulator corrections of a source module: per-frequency phase and
 * gain imbalance terms, I/Q offset terms and differential offset DAC codes. Align drives the
 * hardware. It plays a quad-chirp through the source and captures it with the receiver, or with a
 * PXA over VISA. IqChirpMeasurementAlgorithm and IqChirpCorrection turn each capture into
 * correction terms, and CorrectionIteration settles the offset DACs. Results land in
 * m_compensation4Matrix, m_compensation4Offset or the singleAlignDatas dictionary. QueryMatrix,
 * QueryOffset and QueryDifferentialOffset read them back, trying an exact single-frequency entry
 * first and then interpolating inside the matching band. The table overrides expose the same
 * arrays as two editable data tables, and Deserialize converts FrequencyBand arrays and fills in
 * missing fields.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using Agilent.BasebandStudio.AgtWfmPkgLib2;
using Agilent.ModularInstruments;
using Agilent.ModularInstruments.Common.IO;
using Agilent.ModularInstruments.Core.DspLib;
using Agilent.ModularInstruments.Core.DspToolbox;
using Agilent.ModularInstruments.Core.Utility;
using Agilent.ModularInstruments.M9214.MoonstoneAPI;
using Agilent.ModularInstruments.Receiver;
using Agilent.ModularInstruments.Trigger;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.BBG;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Digitizer;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Modulator;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;
using Agilent.MimeVia.ModuleDriver.TRxModule.Receiver;
using Agilent.MimeVia.ModuleDriver.TRxModule.Source;
using DownConverter = Agilent.MimeVia.ModuleDriver.TRxModule.Boards.DownConverter.DownConverterSubModule;
using Modulator = Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Modulator.ModulatorSubModule;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Source
{
    ///<summary>
    /// IQMapCal holds the Quadrature IQ path miss match correction coefficents used to 
    /// accomplish IQ modulation upconversion.
    ///</summary>
    [Serializable]
    public partial class IqMapCal : BaseCal
    {
        #region Public Type Definitions

        /**************************************************************
         * AlignmentMethod
         * *************************************************************/
        #region AlignmentMethod
        [Obfuscation(Exclude = true, ApplyToMembers = true)]
        public class IqMapAlignmentOptions : AlignmentOptionsBase
        {
            /// <summary>
            /// Calls Reset so a newly built options object starts from the same defaults that a
            /// later Reset call restores.
            /// </summary>
            public IqMapAlignmentOptions()
            {
                Reset();
            }

            public bool SuppressGraphics { get; set; }

            #region project custom options
            public bool ContinueAlign { get; set; }    // continue based on existing iqmap cals, otherwise, new
            /// <summary>
            /// When true, Align opens a PXA at PxaAddress through VISA and captures with it instead
            /// of the receiver. Align also forces UseExternalTrigger on, and SetupForChirpMeas uses
            /// 1000 averages instead of 1024.
            /// </summary>
            public bool UsePxaQuadChirp { get; set; }
            /// <summary>
            /// Keeps the PXA reference level: IQMap4FrequencyPoint and CalibrateOffsetDac read it
            /// back as the expected input level instead of using fixed values. It is also passed as
            /// the keep-settings flag to the PXA captures made from IQMap4FrequencyPoint.
            /// </summary>
            public bool PxaSettingFreeze { get; set; }
            /// <summary>
            /// When true (the default), ReceiverIqCapture sets the modulator output channel,
            /// high-power path, mixer channel and attenuators from TxDefaultChannel for each
            /// frequency, and Align locks the source RF channel.
            /// </summary>
            public bool SourceRFChannelDefault { get; set; }
            /// <summary>
            /// Freezes the source RF channel. Align skips the source Reset, restores the backed-up
            /// channel setting at every point and uses the backed-up IQ drive level.
            /// ReceiverIqCapture leaves the output port unchanged.
            /// </summary>
            public bool SourceRFChannelFreeze { get; set; }
            /// <summary>
            /// Requested ARB level; Align clamps it to 0.05..0.9999, so the default 1.0 is played
            /// as 0.9999 and that value is stored for QueryOffset.
            /// </summary>
            public Double ArbLevel { get; set; }
            /// <summary>
            /// Source output port index. Values 1 to 4 select physical ports in ReceiverIqCapture
            /// and SetRFIOPort; any other value sets PortNone with loopback.
            /// </summary>
            public Double RFIOPort { get; set; }
            public Double RFIOPort4Rx { get; set; }  // input of receiver
            /// <summary>
            /// Aligns only at the source frequency found when Align started. It cancels
            /// AlignSingleFrequency and AlignSingleBand, and the band tables are then not replaced
            /// at the end of the run.
            /// </summary>
            public bool SourceFrequencyFreeze { get; set; }
            /// <summary>
            /// Aligns only at Frequency4AlignSingle and clears AlignSingleBand. The result becomes
            /// a single-frequency entry or an exact band point, and the band tables are not
            /// otherwise replaced.
            /// </summary>
            public bool AlignSingleFrequency { get; set; }
            public Double Frequency4AlignSingle { get; set; }
            /// <summary>
            /// Mixer channel choice that SetFrequency uses for single points. It also filters which
            /// offset band may receive a single result at the end of Align.
            /// </summary>
            public bool UseC25MixerChannelForSingleFrequency { get; set; }
            /// <summary>
            /// Aligns every point of the software band Band4AlignSingle. A negative value is
            /// replaced from the current source frequency before the points are listed.
            /// </summary>
            public bool AlignSingleBand { get; set; }
            public Double Band4AlignSingle { get; set; }
            /// <summary>
            /// Saves the next captured I/Q record to a file. IqCaptureCommon clears the flag after
            /// one save, so only the first capture of a run is written.
            /// </summary>
            public bool CaptureIQData { get; set; }
            /// <summary>
            /// Skips alignment and makes a single corrected capture at Frequency4PlayandCapture;
            /// Align sets CaptureIQData as well so that capture is saved.
            /// </summary>
            public bool JustCaptureIQData { get; set; }
            /// <summary>
            /// Only plays the chirp file at Frequency4PlayandCapture and leaves it running; nothing
            /// is measured or stored.
            /// </summary>
            public bool JustPlaySignal { get; set; }
            public Double Frequency4PlayandCapture { get; set; }
            public bool SoftwareAverage { get; set; }
            /// <summary>
            /// When true, the digitizer triggers from Trigger2 through an input trigger line.
            /// Otherwise it triggers from Trigger3, which is driven as an output from Markers0.
            /// </summary>
            public bool UseExternalTrigger { get; set; }
            /// <summary>
            /// In validation, checks exactly the alignment frequencies; when false, midpoints
            /// between neighbouring points of the same band are checked too.
            /// </summary>
            public bool ValidateAlignFrequencies { get; set; }
            /// <summary>
            /// Writes the validation result to a csv file, in a directory built from the module,
            /// the capture mode and the receiver temperature.
            /// </summary>
            public bool ValidateSave { get; set; }
            /// <summary>
            /// VISA resource string passed to viOpen when UsePxaQuadChirp is set; the empty default
            /// makes that open fail.
            /// </summary>
            public String PxaAddress { get; set; }
            #endregion

            /// <summary>
            /// Restores every option to its default, including the base-class ValidationMode, which
            /// is set to the TYP factory validation type.
            /// </summary>
            public void Reset()
            {
                SuppressGraphics = false;
                // Align compares ValidationMode against the factory types: FAC selects the
                // large-step band layout, and GRD raises the validation thresholds from 30 to 40.
                ValidationMode = (double)FactoryValidationType.TYP;

                ContinueAlign = false;
                UsePxaQuadChirp = false;
                PxaSettingFreeze = false;
                SourceRFChannelDefault = true;
                SourceRFChannelFreeze = false;            

                SourceFrequencyFreeze = false;
                UseC25MixerChannelForSingleFrequency = false;
                AlignSingleFrequency = false;                
                AlignSingleBand = false;
                CaptureIQData = false;
                JustCaptureIQData = false;
                JustPlaySignal = false;

                SoftwareAverage = false;
                UseExternalTrigger = false;
                ValidateAlignFrequencies = false;
                ValidateSave = false;

                ArbLevel             = 1.0;
                RFIOPort             = 0; // use Tx RF port;
                RFIOPort4Rx          = 0; // if RFIOPort4Rx Value equals to 0, Output to RxLo;
                Frequency4AlignSingle            = 1.5e9;
                // A negative band tells Align to derive the band from the current source frequency
                // through QueryBand.
                Band4AlignSingle                 = -1;
                Frequency4PlayandCapture         = 1.5e9;
                PxaAddress                       = string.Empty;
            }
        }
        #endregion
        
        /// <summary>
        /// FRBand Type Definition
        /// </summary>
        [Serializable]
        internal struct FrequencyBand
        {
            internal FreqCoverage freq;				                     // freq.start : Starting Frequency ; freq.step : Step; freq.n : Number of Points
            internal double[][] response;		                        // [mirror][alignment frequency] / QmagCorrection, QrefCorrection
        }

        /// <summary>
        /// Frequency Coverage Type Definition
        /// </summary>
        [Serializable]
        internal struct FreqCoverage
        {
            /// <summary>
            /// A coverage spans start, start+step, …, start+(n-1)·step; Deserialize copies these
            /// three values into the AlignFrequencyCoverage of each converted band.
            /// </summary>
            internal double start;
            internal double step;
            internal int n;
        }

        public enum AlignmentFrequencyType
        {
            /// <summary>
            /// Single points go to singleAlignDatas, or onto an exact band grid point. Band points
            /// write straight into the band arrays at their band index and point index.
            /// </summary>
            Single,
            Band
        }
        #endregion

        #region Public Constructor
        /// <summary>
        /// IQMapCal constructor.
        /// </summary>
        public IqMapCal()
            : base()
        {
        }
        #endregion

        #region Protected Override Functions

        /// <summary>
        /// Initialize any (optional) fields that are not initialized in the constructor for the
        /// cal class derived from BaseCal which implements IalCal. Note this routine is 
        /// called by the constructor of the base class.
        /// </summary>
        protected override void InitializeProperties()
        {
            // The IQMap name, ID 3 and version 2 identify this cal to BaseCal. DataSource stays
            // Default until a completed Align switches it to Align and stamps time and
            // temperature.
            Name        = "IQMap";
            ID          = 3;
            Version     = 2;
            DataSource  = CalDataSources.Default;
            TimeStamp   = DateTime.Now;
            DataSize    = 0;
            Temperature = 0;
            // Start tables from the Default methods: an identity matrix (gain row 1, every other
            // term 0) and zero DAC offsets at every band point.
            m_compensation4Matrix = DefaultCompensation4Matrix();
            m_compensation4Offset = DefaultCompensation4Offset();
            m_arbLevel            = DEFAULT_ARB_LEVEL;
            m_rcvrInputLevel      = DEFAULT_RCVR_INPUT_LEVEL;
            // These four frequencies (1.04, 2.4, 3 and 4.5 GHz) are aligned as Single points at
            // the end of every full alignment.
            m_defaultSingleAlignFreqs = DefaultSingleAlignFreqs();           
        }

        /// <summary>
        /// Initialize any (optional) fields that are not initialized in the constructor for the
        /// cal class derived from BaseCal which implements IalCal. Note this routine is 
        /// called by the constructor of the base class. Note you may reference any of the
        /// other members such as Version which were initialized in InitializeFixedProperties.
        /// </summary>
        protected override void InitializeAlignmentOptions()
        {
            AlignOptions = new IqMapAlignmentOptions();
        }
        
        /// <summary>
        /// Initialize private objects not marked as [Serializable] 
        /// </summary>
        protected override void InitializeNonSerializedObjects()
        {
            // The binary search calls GetData(int, object) with each trial value. GetData doubles
            // the value into receiver.Power and answers Low on overload and High otherwise, which
            // steers the search.
            mBinSearch = new BinarySearch(-20, 20, BinarySearchResult.High, this.GetData, 4);
            // m_dataSet starts null here and is set null again after Align stores new data, so
            // GenerateTables works from the current arrays.
            m_dataSet = null;
        }
   
        /// <summary>
        /// Initialize any (optional) fields that are not initialized in the constructor for the
        /// cal class derived from BaseCal which implements IalCal. Note this routine is 
        /// called by the constructor of the base class. Note you may reference any of the
        /// other members such as Version which were initialized in InitializeFixedProperties;
        /// alignment options from InitializeAlignmentOptions, and non serialized objects
        /// from InitializeNonSerializedObjects.
        /// </summary>
        protected override void InitializeOptionalFields()
        {
        }
    
        /// <summary>
        /// Returns the default IQMap compensation data.
        /// IQMap is stepped across the entire frequency range to allow compensation in the 
        /// nearest 25% of the next 100 MHz band (to the bandwidth).
        /// </summary>
        AlignBand[] DefaultCompensation4Matrix(bool largeFreqStep = false)
        {
            // Band layout comes from HardwareConstants. Once CalModels is set, the source cal's
            // VCO switch setting is passed too, so the bands follow it. largeFreqStep selects the
            // coarser layout that Align uses in FAC validation mode.
            AlignBand[] tempCorrection = null;
            if (this.CalModels == null)
            {
                tempCorrection = HardwareConstants.DefineAlignmentFrequencyBands4IqMap(largeFreqStep);
            }
            else
            {
                tempCorrection =
                  HardwareConstants.DefineAlignmentFrequencyBands4IqMap(largeFreqStep, (CalModels as SourceCal).TxVcoTuningCal.QueryVCOSwitch());
            }
            for (int i = 0; i < tempCorrection.Length; i++)
            {
                tempCorrection[i].alignData2Dim     = new double[4][];
                AlignFrequencyCoverage frqCoverage  = tempCorrection[i].frequencyCoverage;
				for (int j = 0; j < 4; j++)
				{
                    tempCorrection[i].alignData2Dim[j] = new double[frqCoverage.numberFrequency];
				}
				for (int j = 0; j < frqCoverage.numberFrequency; j++)
				{
                    tempCorrection[i].alignData2Dim[1][j] = 1.0;
				}
            }

            return tempCorrection;
        }

        AlignBand[] DefaultCompensation4Offset(bool largeFreqStep = false)
        {
            AlignBand[] tempCorrection = null;
            if (this.CalModels == null)
            {
                tempCorrection = HardwareConstants.DefineAlignmentFrequencyBands4IqMap(largeFreqStep);
            }
            else
            {
                tempCorrection =
                  HardwareConstants.DefineAlignmentFrequencyBands4IqMap(largeFreqStep, (CalModels as SourceCal).TxVcoTuningCal.QueryVCOSwitch());
            }
            for (int i = 0; i < tempCorrection.Length; i++)
            {
                tempCorrection[i].alignData2Dim = new double[2][];
                AlignFrequencyCoverage frqCoverage = tempCorrection[i].frequencyCoverage;
                for (int j = 0; j < 2; j++)
                {
                    tempCorrection[i].alignData2Dim[j] = new double[frqCoverage.numberFrequency];
                }                
            }

            return tempCorrection;
        }

        /// <summary>
        /// Returns a new list on each call, so each cal owns and can change its own copy.
        /// </summary>
        static List<double> DefaultSingleAlignFreqs()
        {
            return new List<double>(){1.04e9,2.4e9,3e9,4.5e9};
        }

        #endregion

        #region BaseCal Override Functions
        /// <summary>
        /// Serializes the whole object with BaseCal.ObjectFormatter. NonSerialized fields (PXA,
        /// binary search, options, chirp length and mixer flag) are not written.
        /// </summary>
        internal override byte[] Serialize()
        {
            MemoryStream stream = new MemoryStream();
            BaseCal.ObjectFormatter.Serialize(stream, this);
            byte[] buffer = stream.ToArray();
            return buffer;
        }

        /// <summary>
        /// Inverse of Serialize. After the formatter builds the object, fields absent from the
        /// stream are filled in: an empty single-alignment dictionary, AlignBand tables built from
        /// FrequencyBand arrays when those are present, default tables otherwise, and the default
        /// single frequencies.
        /// </summary>
        internal static IqMapCal Deserialize(byte[] buffer)
        {
            MemoryStream stream = new MemoryStream(buffer);
            IqMapCal deserializedCal = BaseCal.ObjectFormatter.Deserialize(stream) as IqMapCal;
            // The dictionary is created with the same capacity as the field initializer, because
            // the formatter builds the object without running field initializers.
            if (deserializedCal.singleAlignDatas == null)
            {
                deserializedCal.singleAlignDatas = new Dictionary<int, SingleAlignmentData>(CAPACITY_4_SINGLE_ALIGN);
            }
            deserializedCal.OnDeserialized();
            if (deserializedCal.m_offsetCorrection != null)
            {
                // Each FrequencyBand becomes an AlignBand whose hardware band number is its array
                // position. The response rows are shared, not copied. The FrequencyBand array is
                // then set null, so the next Serialize writes only the AlignBand form.
                deserializedCal.m_compensation4Offset = new AlignBand[deserializedCal.m_offsetCorrection.Length];
                for (int i = 0; i < deserializedCal.m_offsetCorrection.Length; i++)
                {
                    deserializedCal.m_compensation4Offset[i].HardwareBandNumber                  = i;
                    deserializedCal.m_compensation4Offset[i].frequencyCoverage.startFrequency    = deserializedCal.m_offsetCorrection[i].freq.start;
                    deserializedCal.m_compensation4Offset[i].frequencyCoverage.stepFrequency     = deserializedCal.m_offsetCorrection[i].freq.step;
                    deserializedCal.m_compensation4Offset[i].frequencyCoverage.numberFrequency   = deserializedCal.m_offsetCorrection[i].freq.n;
                    deserializedCal.m_compensation4Offset[i].alignData2Dim                       = deserializedCal.m_offsetCorrection[i].response;
                }

                deserializedCal.m_offsetCorrection = null;
            }
            
            if (deserializedCal.m_compensation != null)
            {
                // Same conversion for the matrix corrections: entry i gets HardwareBandNumber i
                // and keeps its response arrays as its four rows.
                deserializedCal.m_compensation4Matrix = new AlignBand[deserializedCal.m_compensation.Length];
                for (int i = 0; i< deserializedCal.m_compensation.Length;i++)
                {
                    deserializedCal.m_compensation4Matrix[i].HardwareBandNumber                 = i;
                    deserializedCal.m_compensation4Matrix[i].frequencyCoverage.startFrequency   = deserializedCal.m_compensation[i].freq.start;
                    deserializedCal.m_compensation4Matrix[i].frequencyCoverage.stepFrequency    = deserializedCal.m_compensation[i].freq.step;
                    deserializedCal.m_compensation4Matrix[i].frequencyCoverage.numberFrequency  = deserializedCal.m_compensation[i].freq.n;
                    deserializedCal.m_compensation4Matrix[i].alignData2Dim                      = deserializedCal.m_compensation[i].response;
                }

                deserializedCal.m_compensation = null;
            }

            // Defaults cover streams that carry neither the AlignBand nor the FrequencyBand form
            // of a table.
            if (deserializedCal.m_compensation4Matrix == null)
            {
                deserializedCal.m_compensation4Matrix = deserializedCal.DefaultCompensation4Matrix();
            }

            if (deserializedCal.m_compensation4Offset == null)
            {
                deserializedCal.m_compensation4Offset = deserializedCal.DefaultCompensation4Offset();
            }

            if (deserializedCal.m_defaultSingleAlignFreqs == null)
            {
                deserializedCal.m_defaultSingleAlignFreqs = DefaultSingleAlignFreqs();
            }
            return deserializedCal;
        }

        /// <summary>
        /// Generate tables necessary for reading the IQ module cal.
        /// </summary>
        protected override void GenerateTables()
        {
            base.GenerateTables();
            
            // Clean tables.
            m_dataSet.Tables.Clear();

            // DC Offset Correction Data
            DataTable table             = m_dataSet.Tables.Add("DC Offset Correction");
            // The update methods find the table by this TableNumber and map 1 to
            // m_compensation4Offset and 2 to m_compensation4Matrix.
            table.ExtendedProperties.Add("TableNumber", 1);
            table.Columns.Add("Frequency", typeof(double));
            table.Columns.Add("I", typeof(double));
            table.Columns.Add("Q", typeof(double));

            for (int i = 0; i < m_compensation4Offset.Length; i++)
            {                
                for (int j = 0; j < m_compensation4Offset[i].frequencyCoverage.numberFrequency; j++)
                {
                    // Frequency is derived as start + j·step and is not stored; for example, start
                    // 1e9, step 25e6 and j 2 give 1.05e9.
                    table.Rows.Add(new object[] 
                                  {
                                      m_compensation4Offset[i].frequencyCoverage.startFrequency + j * m_compensation4Offset[i].frequencyCoverage.stepFrequency,
                                      m_compensation4Offset[i].alignData2Dim[0][j],
                                      m_compensation4Offset[i].alignData2Dim[1][j]
                                  });
                }
            }

            // I/Q Compensation 
            table                       = m_dataSet.Tables.Add("Modulator Compensation");
            table.ExtendedProperties.Add("TableNumber", 2);
            table.Columns.Add("Frequency", typeof(double));
            table.Columns.Add("Phase Imbalance", typeof(double));
            table.Columns.Add("Gain Imbalance", typeof(double));
            table.Columns.Add("I Offset", typeof(double));
            table.Columns.Add("Q Offset", typeof(double));

            // Rows follow band order. A flat row number maps back to a (band, point) pair by
            // subtracting each band's point count in turn, as the update methods do.
            for (int i = 0; i < m_compensation4Matrix.Length; i++)
            {                
                for (int j = 0; j < m_compensation4Matrix[i].frequencyCoverage.numberFrequency; j++)
                {
                    table.Rows.Add(new object[] 
                                  {
                                      m_compensation4Matrix[i].frequencyCoverage.startFrequency + j * m_compensation4Matrix[i].frequencyCoverage.stepFrequency,
                                      m_compensation4Matrix[i].alignData2Dim[0][j],
                                      m_compensation4Matrix[i].alignData2Dim[1][j],
                                      m_compensation4Matrix[i].alignData2Dim[2][j],
                                      m_compensation4Matrix[i].alignData2Dim[3][j]
                                  });
                }
            }
        }

        /// <summary>
        /// Update the IQ module cal corresponding to a change in an individual value in the 
        /// tables.
        /// </summary>
        /// <param name="tableNumber">Table number of affected table.</param>
        /// <param name="rowNumber">Row of affected cell.</param>
        /// <param name="ColumnNumber">Column of affected cell.</param>
        /// <param name="value">New value of affected cell.</param>
        protected override bool UpdateSingleValueFromTables(int tableNumber, int rowNumber, int ColumnNumber, double value)
        {
            // assume that there is no change in the structure of the table but only the value.
            bool changed            = false;
            // Finds the table by TableNumber, maps the flat row to a band and point, and writes
            // value into row ColumnNumber-1 of that band. Example: with bands of 5 and 3 points,
            // row 6 is at least 5, so curRow becomes 1 in the second band. Returns false when no
            // table matches, an index is out of range or the row lies past the last band.
            foreach (DataTable table in m_dataSet.Tables)
            {
                if (tableNumber == (int)table.ExtendedProperties["TableNumber"])
                {
                    AlignBand[] CorrectionData = null;                 

                    if (tableNumber == 1)
                    {
                        CorrectionData = m_compensation4Offset;
                    }
                    else if (tableNumber == 2)
                    {
                        CorrectionData = m_compensation4Matrix;
                    }
                    else
                        continue;

                    // Column 0 is the derived Frequency column and has no stored row, so it is
                    // refused along with out-of-range indices.
                    if (rowNumber >= table.Rows.Count || ColumnNumber <= 0 ||  ColumnNumber >= table.Columns.Count) 
                        continue;

                    int curRow = rowNumber;
                    foreach (AlignBand band in CorrectionData)
                    {
                        // The write goes into the alignData2Dim arrays the band holds, so it
                        // reaches the stored correction data.
                        AlignBand cordData = band;
                        if (curRow >= cordData.frequencyCoverage.numberFrequency)
                        {
                            curRow -= cordData.frequencyCoverage.numberFrequency;
                            continue;
                        }

                        cordData.alignData2Dim[ColumnNumber-1][curRow] = value;
                        changed = true;
                        break;
                    }
                }
            }
            
            return changed;
        }

        /// <summary>
        /// Update the IQ module cal corresponding to a change in a row in the 
        /// tables.
        /// </summary>
        /// <param name="tableNumber">Table number of affected table.</param>
        /// <param name="rowNumber">Row of affected cells.</param>
        /// <param name="values">New values of the row.</param>
        protected override bool UpdateSingleRowFromTables(int tableNumber, int rowNumber, object [] values)
        {
            // assume that there is no change in the structure of the table but only the value.
            bool changed            = false;
            // Uses the same row mapping as the single-value update. values must carry every
            // column; values[0] (frequency) is ignored and the rest go into rows 0..n-2 of the
            // band. Each of those entries must be a boxed double, because unboxing another type
            // throws InvalidCastException.
            foreach (DataTable table in m_dataSet.Tables)
            {
                if (tableNumber == (int)table.ExtendedProperties["TableNumber"])
                {
                    AlignBand[] CorrectionData = null;

                    if (tableNumber == 1)
                    {
                        CorrectionData = m_compensation4Offset;
                    }
                    else if (tableNumber == 2)
                    {
                        CorrectionData = m_compensation4Matrix;
                    }
                    else
                        continue;

                    if (rowNumber >= table.Rows.Count || values.Length != table.Columns.Count) 
                        continue;

                    int curRow = rowNumber;
                    foreach (AlignBand band in CorrectionData)
                    {
                        AlignBand cordData = band;
                        if (curRow >= cordData.frequencyCoverage.numberFrequency)
                        {
                            curRow -= cordData.frequencyCoverage.numberFrequency;
                            continue;
                        }
                        
                        for (int i = 1; i < table.Columns.Count; i++)
                        {
                            cordData.alignData2Dim[i - 1][curRow] = (double)values[i];
                        }
                        changed = true;
                        break;
                    }
                }
            }
            return changed;
        }

        /// <summary>
        /// Update the IQ module cal corresponding to a change in a column in the 
        /// tables.
        /// </summary>
        /// <param name="tableNumber">Table number of affected table.</param>
        /// <param name="ColumnNumber">Column of affected cells.</param>
        /// <param name="values">New values of the column.</param>
        protected override bool UpdateSingleColumnFromTables(int tableNumber, int ColumnNumber, double[] values)
        {
            // assume that there is no change in the structure of the table but only the value.
            bool changed = false;
            // numFreqPoints is the total point count over all bands of the chosen array. values
            // must have exactly that many entries; they are written in band order into row
            // ColumnNumber-1. Example: bands of 5 and 3 points need 8 values, and values[5] lands
            // at point 0 of the second band.
            int numFreqPoints = 0;
            foreach (DataTable table in m_dataSet.Tables)
            {
                if (tableNumber == (int)table.ExtendedProperties["TableNumber"])
                {
                    AlignBand[] CorrectionData = null;

                    if (tableNumber == 1)
                    {
                        CorrectionData = m_compensation4Offset;
                    }
                    else if (tableNumber == 2)
                    {
                        CorrectionData = m_compensation4Matrix;
                    }
                    else
                        continue;
                    
                    if (CorrectionData != null)
                    {
                        
                        foreach (AlignBand band in CorrectionData)
                        {
                            AlignBand cordData = band;
                            numFreqPoints += cordData.frequencyCoverage.numberFrequency;
                        }                        
                    }

                    if (CorrectionData == null || ColumnNumber <= 0 || ColumnNumber >= table.Columns.Count || values.Length != numFreqPoints) 
                        continue;

                    int colBand = 0;
                    int rowFreq = 0;
                    for (int i = 0; i < values.Length; i++)
                    {   
                        if (colBand >= CorrectionData.Length)
                            break;
                        CorrectionData[colBand].alignData2Dim[ColumnNumber - 1][rowFreq] = values[i];                    
                        // When a band is full, rowFreq wraps to 0 and colBand moves to the next
                        // band.
                        if (++rowFreq == CorrectionData[colBand].frequencyCoverage.numberFrequency)
                        {
                            colBand++;
                            rowFreq = 0;
                        }
                    }
                    changed = true;
                }
            }
            return changed;
        }
        #endregion
        #region IQ Map Calibration
        /// <summary>
        /// Get the I, Q matrix coefficients.
        /// </summary>
        /// <param name="frequency"> Tx center frequency.</param>
        public double[,] QueryMatrix(int band, double frequency)
        {         
            double[,] matrix = new double[2, 2];
            matrix[0, 0] = 1;
            matrix[1, 1] = 1;            
            bool suc     = false;            
            SingleAlignmentData alignData = new SingleAlignmentData();         
            // A single-frequency entry takes priority over the band tables. The match is exact
            // floating-point equality, so only the exact frequency used when aligning hits it.
            foreach (SingleAlignmentData i in singleAlignDatas.Values)
            {
                if (i.frequency == frequency)
                {
                    suc = true;
                    alignData = i;
                    break;
                }
            }
            if (suc)
            {
                // The phase term goes to matrix[0,1] and the gain term to matrix[1,1]; matrix[1,0]
                // stays 0.
                matrix[0, 0] = 1;                              
                matrix[0, 1] = alignData.matrixCorrection[0];
                matrix[1, 1] = alignData.matrixCorrection[1];                
            }
            else
            {
                // Search calibration table 
                List<AlignBand> bands = new List<AlignBand>();
                // Collects every entry with this hardware band number and stops at the first
                // larger number, which relies on the array being ordered by hardware band number.
                for (int i = 0; i < m_compensation4Matrix.Count(); i++)
                {
                    if (m_compensation4Matrix[i].HardwareBandNumber == band)
                    {
                        bands.Add(m_compensation4Matrix[i]);
                    }
                    if (m_compensation4Matrix[i].HardwareBandNumber > band)
                    {
                        break;
                    }
                }
                if (bands.Count == 0)
                {
                    return matrix;
                }
                else
                {
                    AlignBand alignBand = new AlignBand();
                    // Below the first entry's start, the first entry is used; otherwise the last
                    // entry whose start is at or below the frequency is chosen.
                    if (frequency < bands[0].frequencyCoverage.startFrequency)
                    {
                        alignBand = bands[0];
                    }
                    else
                    {
                        for (int i = bands.Count - 1; i >= 0; i--)
                        {
                            if (frequency >= bands[i].frequencyCoverage.startFrequency)
                            {
                                alignBand = bands[i];
                                break;
                            }
                        }
                    }
                    if (alignBand.alignData2Dim != null)
                    {
                        // Fractional point index into the chosen entry, clamped to
                        // 0..numberFrequency. Example: start 1e9, step 25e6 and frequency 1.0375e9
                        // give 1.5, between points 1 and 2, which Interpolate evaluates on row 0
                        // (phase) and row 1 (gain).
                        double step = (frequency - alignBand.frequencyCoverage.startFrequency) / alignBand.frequencyCoverage.stepFrequency;
                        if (step < 0)
                        {
                            step = 0;
                        }
                        int capacity = alignBand.frequencyCoverage.numberFrequency;
                        if (step > capacity)
                        {
                            step = capacity;
                        }

                        matrix[0, 0] = 1;
                        matrix[0, 1] = DspToolbox.Interpolate(alignBand.alignData2Dim[0], step, 3);
                        matrix[1, 1] = DspToolbox.Interpolate(alignBand.alignData2Dim[1], step, 3);
                    }
                }           
            }

            return matrix;
        }

        /// <summary>
        /// Get the I, Q Offset correction coefficients.
        /// </summary>
        /// <param name="frequency"> Tx center frequency.</param>
        public double[] QueryOffset(int band, double frequency)
        {
            double[] offset     = new double[2];
            // A non-positive stored ARB level is treated as 1, so offsets are never scaled by zero
            // or a negative level. Every returned offset is multiplied by this factor.
            double modifyArbLevel = 0 < m_arbLevel ? m_arbLevel : 1;
            bool suc            = false;
            SingleAlignmentData alignData = new SingleAlignmentData();
            foreach (SingleAlignmentData i in singleAlignDatas.Values)
            {
                if (i.frequency == frequency)
                {
                    suc = true;
                    alignData = i;
                    break;
                }
            }
            if (suc)
            {
                offset[0] = alignData.matrixCorrection[2] * modifyArbLevel;
                offset[1] = alignData.matrixCorrection[3] * modifyArbLevel;
            }
            else
            {
                // Search calibration table 
                List<AlignBand> bands = new List<AlignBand>();
                for (int i = 0; i < m_compensation4Matrix.Count(); i++)
                {
                    if (m_compensation4Matrix[i].HardwareBandNumber == band)
                    {
                        bands.Add(m_compensation4Matrix[i]);
                    }
                    if (m_compensation4Matrix[i].HardwareBandNumber > band)
                    {
                        break;
                    }
                }
                if (bands.Count == 0)
                {
                    // Returns zeros when the hardware band has no entries in the matrix table.
                    return offset;
                }
                else
                {
                    AlignBand alignBand = new AlignBand();
                    if (frequency < bands[0].frequencyCoverage.startFrequency)
                    {
                        alignBand = bands[0];
                    }
                    else
                    {
                        for (int i = bands.Count - 1; i >= 0; i--)
                        {
                            if (frequency >= bands[i].frequencyCoverage.startFrequency)
                            {
                                alignBand = bands[i];
                                break;
                            }
                        }
                    }
                    if (alignBand.alignData2Dim != null)
                    {
                        double cursor = (frequency - alignBand.frequencyCoverage.startFrequency) / alignBand.frequencyCoverage.stepFrequency;
                        if (cursor < 0)
                        {
                            cursor = 0;
                        }
                        int capacity = alignBand.frequencyCoverage.numberFrequency;
                        if (cursor > capacity)
                        {
                            cursor = capacity;
                        }

                        offset[0] = DspToolbox.Interpolate(alignBand.alignData2Dim[2], cursor, 3) * modifyArbLevel;
                        offset[1] = DspToolbox.Interpolate(alignBand.alignData2Dim[3], cursor, 3) * modifyArbLevel;
                    }
                }
            }           

            return offset;
        }

        /// <summary>
        /// Get the I Offset correction DAC setting.
        /// </summary>
        /// <param name="frequency"> Tx center frequency.</param>
        public int[] QueryDifferentialOffset(int band, double frequency)
        {
            // Returns four DAC codes in the order DAC_C, DAC_D, DAC_G, DAC_H, the order
            // SetDifferentialOffset writes them. Each pair sits symmetrically around
            // DEFAULT_DIFFERENTIAL_OFFSET_SETTING.
            int[] dif = new int[4];
            int[] offset = new int[2];

            bool suc = false;
            SingleAlignmentData alignData = new SingleAlignmentData();
            foreach (SingleAlignmentData i in singleAlignDatas.Values)
            {
                if (i.frequency == frequency)
                {
                    suc = true;
                    alignData = i;
                    break;
                }
            }
            if (suc)
            {
                // Single entries round their stored offset corrections to whole DAC codes.
                offset[0] = (int)Math.Round(alignData.offsetCorrection[0]);
                offset[1] = (int)Math.Round(alignData.offsetCorrection[1]);                
            }
            else
            {
                offset = QueryRelativeDifferentialOffset(m_compensation4Offset, band, frequency);
            }
                        
            // Example: offset[0] = 12 gives 0x7800+12 = 30732 and 0x7800−12 = 30708. With no data
            // both offsets are 0, and all four codes are 30720.
            dif[0] = DEFAULT_DIFFERENTIAL_OFFSET_SETTING + offset[0];
            dif[1] = DEFAULT_DIFFERENTIAL_OFFSET_SETTING - offset[0];
            dif[2] = DEFAULT_DIFFERENTIAL_OFFSET_SETTING + offset[1];
            dif[3] = DEFAULT_DIFFERENTIAL_OFFSET_SETTING - offset[1];

            return dif;
        }
        
        private int[] QueryRelativeDifferentialOffset(AlignBand[] alignmentData, int band, double frequency)
        {
            // Uses the same entry lookup as QueryMatrix on the given array, reads rows 0 and 1,
            // and rounds the interpolated values to integers. Returns {0, 0} when the hardware
            // band is absent.
            int[] offset = new int[2];
            // Search calibration table 
            List<AlignBand> bands = new List<AlignBand>();            
            for (int i = 0; i < alignmentData.Count(); i++)
            {
                if (alignmentData[i].HardwareBandNumber == band)
                {
                    bands.Add(alignmentData[i]);
                }
                if (alignmentData[i].HardwareBandNumber > band)
                {
                    break;
                }
            }
            if (bands.Count == 0)
            {
                return offset;
            }
            else
            {
                AlignBand alignBand = new AlignBand();
                if (frequency < bands[0].frequencyCoverage.startFrequency)
                {
                    alignBand = bands[0];
                }
                else
                {
                    for (int i = bands.Count - 1; i >= 0; i--)
                    {
                        if (frequency >= bands[i].frequencyCoverage.startFrequency)
                        {
                            alignBand = bands[i];
                            break;
                        }
                    }
                }
                if (alignBand.alignData2Dim != null)
                {
                    double step = (frequency - alignBand.frequencyCoverage.startFrequency) / alignBand.frequencyCoverage.stepFrequency;
                    if (step < 0)
                    {
                        step = 0;
                    }
                    int capacity = alignBand.frequencyCoverage.numberFrequency;
                    if (step > capacity)
                    {
                        step = capacity;
                    }

                    offset[0] = (int)Math.Round(DspToolbox.Interpolate(alignBand.alignData2Dim[0], step, 3));
                    offset[1] = (int)Math.Round(DspToolbox.Interpolate(alignBand.alignData2Dim[1], step, 3));
                }
                
            }

            return offset;
        }

        private int QueryBand(double frequency, AlignBand[] sourceBands)
        {
            // Walks the bands in order and stops at the first one whose last point, start +
            // (n−1)·step, is at or above the frequency. Frequencies past every band map to the
            // last index. Example: a band from 1e9 with step 25e6 and 5 points ends at 1.1e9, so
            // 1.05e9 returns that band. An empty array returns −1.
            int bandIndex = 0;

            while ((bandIndex < sourceBands.Length) &&
                 ((sourceBands[bandIndex].frequencyCoverage.startFrequency + (sourceBands[bandIndex].frequencyCoverage.numberFrequency - 1) * sourceBands[bandIndex].frequencyCoverage.stepFrequency) < frequency))
            {
                bandIndex++;
            }
            if (bandIndex >= sourceBands.Length) { bandIndex = sourceBands.Length - 1; }
            return bandIndex;
        }

        #region Calibration Routine

        // IQMapEntry
        [AlignmentMethod("IQ Map Alignment", 4)]
        [Obfuscation(Exclude = true)]
        public void Align(AlignMgr exec, object[] resources, AlignmentOptionsBase options, AlignDoneStatusEventArgs eventArgs)
        {         
            // AlignmentOptions did not create correctly.
            m_MapOptions = options as IqMapAlignmentOptions;
           
           // A null or differently typed options object is replaced by defaults, so the rest of
           // Align can read m_MapOptions without null checks.
           if (m_MapOptions == null)
            {
                m_MapOptions = new IqMapAlignmentOptions();
            }
           
            // Cal Amplitute Definition 
            double    arbLevel               = 0.0;
            // arbFlag gates every later stage. JustPlaySignal and JustCaptureIQData clear it,
            // which skips every stage after theirs, including storing results.
            bool      arbFlag                = true;
            // pxaHandle and defaultRm keep these start values unless the VISA opens succeed; the
            // finally block closes only handles that differ from 0 and −1.
            int       pxaHandle              = 0;
            int       defaultRm              = -1;
            ArbSetup  arbSettings            = new ArbSetup{source = null,level = 0.0,signal = null, averages = 0};
            
            // CorrectionData Definition
            AlignBand[] matrixCorrection4Band               = null; // IQ matrix
            // Working tables filled during the loop; after a completed, uncancelled run they
            // replace the stored tables.
            AlignBand[] offsetCorrection4Band               = null; // IQ DAC
            // Buffers reused for every single point. The SingleAlignmentData constructor copies
            // them, so each stored result has its own arrays.
            double[] offsetSingle = new double[2];
            double[] matrixSingle = new double[4];
            
            // Coverage
            List<AlignmentFrequency> alignFreqs = new List<AlignmentFrequency>();

            // Align 4 one frequency
            Dictionary<AlignmentFrequency, SingleAlignmentData> singleAlignResults = new Dictionary<AlignmentFrequency, SingleAlignmentData>();
            
            try
            {
                // With ContinueAlign the stored tables are edited in place, so points not
                // re-aligned keep their earlier values. Otherwise fresh default tables are used,
                // with the large-step layout in FAC validation mode.
                if (m_MapOptions.ContinueAlign)
                {
                    if (m_compensation4Matrix != null)
                    {
                        matrixCorrection4Band = m_compensation4Matrix;
                    }
                    else
                    {
                        m_compensation4Matrix = DefaultCompensation4Matrix();
                    }
                    if (m_compensation4Offset != null)
                    {
                        offsetCorrection4Band = m_compensation4Offset;
                    }
                    else
                    {
                        m_compensation4Offset = DefaultCompensation4Offset();
                    }
                }
                else
                {
                    bool largeStep = m_MapOptions.ValidationMode == (double)FactoryValidationType.FAC;
                    matrixCorrection4Band = DefaultCompensation4Matrix(largeStep);
                    offsetCorrection4Band = DefaultCompensation4Offset(largeStep);
                }

                exec.UpdateDataTab(this, StatusMessageFilterLevels.Verbose, "Internal Parameter Initialization.");
              
              // Get Target Object
                ReceiverModule moduleReceiver = (ReceiverModule)resources[0];
                // resources[0] must be the receiver and resources[1] the source; the casts throw
                // on other types, which ends the run with an error status.
                SourceModule moduleSouce = (SourceModule)resources[1];
                BBG_SubModule submoduleBbg = moduleSouce.BBG;
                Modulator modulatorFpga = moduleSouce.Modulator;
               
                // Setting Backup
                TRxSetting tRxSetting = new TRxSetting();
                // The frequency backup supplies the frozen frequency, and the RF channel backup is
                // restored at each point when the channel is frozen.
                BaseCalUtil.BackupTRxSetting(this, moduleSouce, moduleReceiver, ref tRxSetting);

                SourceRfChannelSetting sourceRfChannelSetting = new SourceRfChannelSetting();
                BaseCalUtil.BackupSourceRfChannelSetting(this, moduleSouce, ref sourceRfChannelSetting);

                SourceFrequencySetting sourceFrequencySetting = new SourceFrequencySetting();
                BaseCalUtil.BackupSourceFrequencySetting(this, moduleSouce, ref sourceFrequencySetting);
                
                // PXA PreSetting Backup
                PXASetting pXASetting = new PXASetting();
                 
                exec.UpdateDataTab(this, StatusMessageFilterLevels.Verbose, "TRx Setting Bakcup.");

                if (arbFlag)
                {
                    // Example: ArbLevel 0.02 is raised to 0.05, and 1.0 is lowered to 0.9999.
                    arbLevel = m_MapOptions.ArbLevel;
                    if (arbLevel < 0.05) arbLevel = 0.05;
                    if (arbLevel > 0.9999) arbLevel = 0.9999;
                 
                    // Option precedence: JustCaptureIQData implies CaptureIQData,
                    // SourceFrequencyFreeze cancels both single modes, AlignSingleFrequency
                    // cancels single-band mode, and PXA capture switches on the external trigger.
                    if (m_MapOptions.JustCaptureIQData)
                    {
                        m_MapOptions.CaptureIQData = true;
                    }

                    if (m_MapOptions.SourceFrequencyFreeze)
                    {
                        m_MapOptions.AlignSingleFrequency = false;
                        m_MapOptions.AlignSingleBand      = false;
                    }
                    else if (m_MapOptions.AlignSingleFrequency)
                    {
                        m_MapOptions.AlignSingleBand = false;
                    }

                    if (m_MapOptions.UsePxaQuadChirp)
                    {
                        m_MapOptions.UseExternalTrigger = true;
                    }

                    if (!m_MapOptions.UsePxaQuadChirp)
                    {
                        if (m_MapOptions.RFIOPort4Rx<1 || m_MapOptions.RFIOPort4Rx>4)
                        {
                            m_MapOptions.RFIOPort = 0;
                        }
                    }
                }

                // PXA Check
                // PXA Initialisation
                if (arbFlag)
                {
                    if (m_MapOptions.UsePxaQuadChirp)
                    {
                        // Open PXA VISA Manager;
                        int accessmode = 0;
                        // Opens the default VISA resource manager and then the PXA at PxaAddress.
                        // Either failure throws, and the catch block turns that into an error
                        // status.
                        int res = AgVisa32.viOpenDefaultRM(out defaultRm);
                        if (res == AgVisa32.VI_SUCCESS)
                        {
                            res = AgVisa32.viOpen(defaultRm, m_MapOptions.PxaAddress, 0, accessmode, out pxaHandle);
                        }

                        if (res != AgVisa32.VI_SUCCESS)
                        {
                            throw new Exception("No PXA detected or invalid PXA VISA address.");
                        }
                        m_PXA = new PXA(pxaHandle, 10000);

                        // The reference level and attenuation are read before the preset, so
                        // RestorePXASetting can put them back before each point.
                        BackupPXASetting(m_PXA, ref pXASetting);
                        m_PXA.SendCommand(":SYSTem:PRESet");
                        exec.UpdateDataTab(this, StatusMessageFilterLevels.Verbose, "PXA Initialization.");
                    }
                    else
                    {
                        // Without PXA capture the receiver is required for every measurement.
                        if (moduleReceiver == null)
                        {
                            throw new Exception("No PXIe receiver detected.");
                        }
                    }
                }

                // Source Initialisation
                if (arbFlag)
                {
                    // The source is reset unless its RF channel is frozen. Every correction that
                    // would act on the chirp is then switched off, so captures see the uncorrected
                    // modulator; only VCO tuning correction stays on.
                    if (!m_MapOptions.SourceRFChannelFreeze)
                    { 
                        moduleSouce.Reset();
                    }
                    moduleSouce.UseVCOTuningCorrection       = true;
                    moduleSouce.EnableCalFilter              = false;
                    moduleSouce.UseOnly1TapIqMapCal          = false;
                    moduleSouce.UseIQMapCalOffsetCorrection  = false;
                    submoduleBbg.UseRfOutputCorrections      = false;
                    moduleSouce.UseIfCorrection              = false;                  
                    moduleSouce.UseResidualErrorCorrection   = false;

                    if (m_MapOptions.SourceRFChannelFreeze || m_MapOptions.SourceRFChannelDefault)
                    {
                        moduleSouce.RfChannelLock            = true;
                    }
                    else
                    {
                        moduleSouce.RfChannelLock            = false;
                    }

                    // The BBG is stopped and switched to the external clock. The second check
                    // throws if the clock did not switch.
                    submoduleBbg.Stop();
                    if (submoduleBbg.ClockSource != ClockSources.External)
                    {
                        submoduleBbg.SetClockSource(ClockSources.External);
                    }
                    if (submoduleBbg.ClockSource != ClockSources.External)
                    {
                        throw new HardwareInitializationException("BBG fail to lock to external reference!");
                    }

                    // An unlocked modulator VCO aborts the run before any measurement is made.
                    if (moduleSouce.Modulator.VCOCntrl.Vco1.UnLocked || moduleSouce.Modulator.VCOCntrl.Vco2.UnLocked)
                    {
                        throw new HardwareInitializationException("Modulator PLL unlocked!");
                    }

                    moduleSouce.Apply();
                    exec.UpdateDataTab(this, StatusMessageFilterLevels.Verbose, "Source Configuration.");                   
                }

                // Receiver Initialisation
                if (arbFlag)
                {
                    // The receiver starts from Reset without shifted IF, and the binary search
                    // state is reset before the first attenuation search.
                    moduleReceiver.Reset();
                    moduleReceiver.UseShiftIF = false;
                    mBinSearch.Reset();
                }
                
                // Signal Generation
                if (arbFlag && m_MapOptions.JustPlaySignal)
                {
                    // Plays the stored chirp file on an immediate trigger and tunes the source.
                    // Clearing arbFlag skips setup, capture, alignment and storing.
                    moduleSouce.PlayArbFile("BBGQuadChirp_200MHzSamplingRate_100.txt", StartTriggerType.IMMEDIATE);
                    submoduleBbg.IQModulationOn = true;

                    submoduleBbg.Apply();
                    SetFrequency(moduleSouce, m_MapOptions.Frequency4PlayandCapture, m_MapOptions.UseC25MixerChannelForSingleFrequency, false);
                    arbFlag = false;
                }

                if (arbFlag)
                {
                    // Initial chirp setup at the 50 MHz alignment bandwidth; the alignment loop
                    // repeats it per frequency with that frequency's bandwidth.
                    arbSettings = SetupForChirpMeas(exec, moduleSouce, arbLevel,_AlignBW._50MHz);
                    exec.UpdateDataTab(this, StatusMessageFilterLevels.Verbose, "Quad-Chirp Signal Configuration.");
                }

                if (arbFlag && m_MapOptions.JustCaptureIQData)
                {
                    // Turns on the stored corrections so the capture shows the corrected output.
                    // It then captures once at Frequency4PlayandCapture with the default channel's
                    // IQ drive and stops; CaptureIQData makes IqCaptureCommon save the record.
                    moduleSouce.EnableCalFilter = true;
                    moduleSouce.UseOnly1TapIqMapCal = false;
                    moduleSouce.UseIQMapCalOffsetCorrection = true;
                    submoduleBbg.UseRfOutputCorrections = false;
                    moduleSouce.UseIfCorrection = true;
                    moduleSouce.UseResidualErrorCorrection = true;
                    moduleSouce.Apply();

                    SetFrequency(moduleSouce, m_MapOptions.Frequency4PlayandCapture, m_MapOptions.UseC25MixerChannelForSingleFrequency, false);
                    IqCaptureCommon(exec, moduleReceiver, arbSettings, new AlignmentFrequency(AlignmentFrequencyType.Single, -1,-1, -1, m_MapOptions.Frequency4PlayandCapture, HardwareConstants.IQMapAlignDataCreator.QueryAlignBandwidth4IQMap(HardwareConstants.QuerySWBand(m_MapOptions.Frequency4PlayandCapture))),
                                                        (int)(TxDefaultChannel.QueryChannelSetting(m_MapOptions.Frequency4PlayandCapture,m_mAlignC25MixerChannel).IQDrive * 1000),
                                                        m_MapOptions.Validate, m_MapOptions.PxaSettingFreeze);

                    arbFlag = false;
                }
                
                // Align
                if (arbFlag)
                {
                    // offset holds the DAC codes being iterated for the current point and is
                    // zeroed at the start of each frequency.
                    int[] offset = { 0, 0 };
                    double[] iqDcOffsetConFac = null;                    

                    // limit Frequency Range
                    if (m_MapOptions.SourceFrequencyFreeze)
                    {
                        // Frozen frequency: one Single point at the frequency backed up from the
                        // source, with the bandwidth of its software band.
                        alignFreqs.Add(new AlignmentFrequency(AlignmentFrequencyType.Single, -1,-1, -1, sourceFrequencySetting.Frequency , HardwareConstants.IQMapAlignDataCreator.QueryAlignBandwidth4IQMap(HardwareConstants.QuerySWBand(sourceFrequencySetting.Frequency))));
                    }
                    else if (m_MapOptions.AlignSingleFrequency)
                    {                
                        alignFreqs.Add(new AlignmentFrequency(AlignmentFrequencyType.Single, -1,-1,-1,m_MapOptions.Frequency4AlignSingle, HardwareConstants.IQMapAlignDataCreator.QueryAlignBandwidth4IQMap(HardwareConstants.QuerySWBand(m_MapOptions.Frequency4AlignSingle))));
                    }
                    else
                    {
                        if (m_MapOptions.AlignSingleBand)
                        {
                            // A negative band number is replaced by QueryBand's result for the
                            // current source frequency, and a value past the array is clamped to
                            // the last index.
                            if (m_MapOptions.Band4AlignSingle<0)
                            {
                                m_MapOptions.Band4AlignSingle = QueryBand(sourceFrequencySetting.Frequency,offsetCorrection4Band);
                            }
                            if (m_MapOptions.Band4AlignSingle >= offsetCorrection4Band.Length)
                            {
                                m_MapOptions.Band4AlignSingle = offsetCorrection4Band.Length - 1;
                            }

                            // Every entry of that software band contributes all its points. j is
                            // the entry's position in the array, which is where
                            // IQMap4FrequencyPoint and CorrectionIteration write the results.
                            IEnumerable<AlignBand> bands = offsetCorrection4Band.Where(band => band.SoftwareBandNumber == (int)m_MapOptions.Band4AlignSingle).OrderBy(band => band.SoftwareBandNumber);
                            foreach (AlignBand ab in bands)
                            {
                                _AlignBW alignBW = HardwareConstants.IQMapAlignDataCreator.QueryAlignBandwidth4IQMap(ab.SoftwareBandNumber);
                                int j = -1;
                                for (int k = 0; k < offsetCorrection4Band.Length; k++)
                                {
                                    if (offsetCorrection4Band[k].SoftwareBandNumber == ab.SoftwareBandNumber && offsetCorrection4Band[k].frequencyCoverage == ab.frequencyCoverage)
                                    {
                                        j = k;
                                        break;
                                    }
                                }
                                for (int k = 0; k < ab.frequencyCoverage.numberFrequency; k++)
                                {
                                    alignFreqs.Add(new AlignmentFrequency(AlignmentFrequencyType.Band, j, ab.SoftwareBandNumber, k, ab.frequencyCoverage.startFrequency + ab.frequencyCoverage.stepFrequency * k,alignBW));
                                }
                            }
                        }
                        else
                        {                       
                            // Full alignment lists every point of every band as a Band entry with
                            // its array index and point index, followed by the default single
                            // frequencies.
                            for (int i = 0; i < offsetCorrection4Band.Length; i++)
                            {
                                AlignBand ab = offsetCorrection4Band[i];
                                _AlignBW alignBW = HardwareConstants.IQMapAlignDataCreator.QueryAlignBandwidth4IQMap(ab.SoftwareBandNumber);
                                for (int k = 0; k < ab.frequencyCoverage.numberFrequency; k++)
                                {
                                    alignFreqs.Add(new AlignmentFrequency(AlignmentFrequencyType.Band, i, ab.SoftwareBandNumber, k, ab.frequencyCoverage.startFrequency + ab.frequencyCoverage.stepFrequency * k,alignBW));
                                }
                            }

                            foreach (double freq in m_defaultSingleAlignFreqs)
                            {
                                alignFreqs.Add(new AlignmentFrequency(AlignmentFrequencyType.Single, -1, -1, -1, freq, HardwareConstants.IQMapAlignDataCreator.QueryAlignBandwidth4IQMap(HardwareConstants.QuerySWBand(freq))));
                            }
                        }
                    }

                    double progress = 0;
                    // Progress steps evenly toward 99. With 104 frequencies, each point adds
                    // 99/105 ≈ 0.943; the finally block reports 100.
                    double deltaProgress = (99 - progress) / (alignFreqs.Count + 1);
                    exec.ReportProgress(0);

                    // Validate
                    if (m_MapOptions.Validate)
                    {
                        // Validation measures with the stored corrections instead of aligning. It
                        // configures an IQMapVerification test, runs it on the chosen frequencies
                        // and returns its status without changing stored data.
                        IQMapVerification iqMapTest = new IQMapVerification(moduleReceiver, moduleSouce);
                        iqMapTest.ArbDirectory = "Modules.Data.All.Cal.FactoryDrivers.";                        
                        iqMapTest.DefaultDacValude = DEFAULT_DIFFERENTIAL_OFFSET_SETTING;
                        iqMapTest.Plot = true;
                        iqMapTest.IqMapTestUseDefaultChannelSetting = m_MapOptions.SourceRFChannelDefault;
                        AlignmentReporter.ReporterArg reporterArg = new AlignmentReporter.ReporterArg();                        
                        reporterArg.Execor = exec;                        
                        reporterArg.thiscal = this;
                        iqMapTest.Reporter = new AlignmentReporter(reporterArg);

                        if (m_MapOptions.UsePxaQuadChirp)
                        {
                            iqMapTest.UsePxa = true;
                            iqMapTest.PXA = m_PXA;
                        }
                        else if ((int)m_MapOptions.ValidationMode == (int)FactoryValidationType.GRD)
                        {
                            // Thresholds are 40 in GRD mode and 30 otherwise; the PXA branch keeps
                            // the test's own thresholds.
                            iqMapTest.IQMapTestImageThreshold = 40;
                            iqMapTest.IQMapTestLOThreshold    = 40;
                        }
                        else
                        {
                            iqMapTest.IQMapTestImageThreshold = 30;
                            iqMapTest.IQMapTestLOThreshold    = 30;
                        }                      

                        if (m_MapOptions.ValidateSave)
                        {
                            GetFileNameWithLocalPath getFileName = new GetFileNameWithLocalPath();
                            getFileName.DirectoryCreator = new AlignmentDataSaverDirectoryCreator(moduleSouce.TransceiverModule, true, "IQMap", m_MapOptions.UsePxaQuadChirp ? "PXA" : "IR", true, moduleReceiver.Temperature);
                            getFileName.SufixName = "csv";
                            iqMapTest.FileName = getFileName.FileName("IQMapTestResult");
                        }
                        iqMapTest.SaveResult = m_MapOptions.ValidateSave;

                        List<AlignmentFrequency> validateFreqInfo = null;                        
                        if (m_MapOptions.ValidateAlignFrequencies)
                        {
                            validateFreqInfo = new List<AlignmentFrequency>();
                            for (int i = 0; i < alignFreqs.Count; i++)
                            {
                                // Frequencies the modulator reports as skipped bands are left out
                                // of validation.
                                if (!moduleSouce.Modulator.HWModulator.IsSkippedBand(alignFreqs[i].frequencyValue))
                                {
                                    validateFreqInfo.Add(alignFreqs[i]);
                                }
                            }
                        }
                        else
                        {
                            validateFreqInfo = new List<AlignmentFrequency>();
                            for (int i = 0; i < alignFreqs.Count; i++)
                            {
                                if (!moduleSouce.Modulator.HWModulator.IsSkippedBand(alignFreqs[i].frequencyValue))
                                {
                                    switch(alignFreqs[i].frequencyType)
                                    {
                                        case AlignmentFrequencyType.Band:
                                            {
                                                validateFreqInfo.Add(alignFreqs[i]);
                                                // Besides each band point, the midpoint to the next
                                                // point of the same software band is checked.
                                                // Example: 1.0e9 and 1.025e9 add 1.0125e9, carrying
                                                // the left point's indices.
                                                if (i < alignFreqs.Count - 1)
                                                {
                                                    if (alignFreqs[i + 1].frequencySoftwareBand == alignFreqs[i].frequencySoftwareBand)
                                                    {
                                                        validateFreqInfo.Add(new AlignmentFrequency(AlignmentFrequencyType.Band, alignFreqs[i].frequencyBandIndex, alignFreqs[i].frequencySoftwareBand, alignFreqs[i].frequencyIndex, (alignFreqs[i].frequencyValue + alignFreqs[i + 1].frequencyValue) * 0.5, alignFreqs[i].frequencyAlignBW));
                                                    }
                                                }
                                            }
                                            break;

                                        case AlignmentFrequencyType.Single:
                                            {
                                                validateFreqInfo.Add(alignFreqs[i]);
                                            }
                                            break;
                                    }
                                }
                            }
                        }

                        // Validation runs with the cal filter and the IQ map offset correction on,
                        // while RF output, IF and residual corrections stay off.
                        moduleSouce.EnableCalFilter                 = true;
                        moduleSouce.UseOnly1TapIqMapCal             = false;
                        moduleSouce.UseIQMapCalOffsetCorrection     = true;
                        submoduleBbg.UseRfOutputCorrections         = false;
                        moduleSouce.UseIfCorrection                 = false;
                        moduleSouce.UseResidualErrorCorrection      = false;
                        moduleSouce.Apply();
                        moduleReceiver.Reset();
                        moduleReceiver.UseShiftIF                   = false;
                        moduleReceiver.Apply();
                        SetRFIOPort(moduleSouce, moduleReceiver, (int)m_MapOptions.RFIOPort, (int)m_MapOptions.RFIOPort4Rx, m_MapOptions.SourceFrequencyFreeze);
                        iqMapTest.IQMapTest(validateFreqInfo);
                        eventArgs.Status = iqMapTest.IQMapStatus;
                        // The finally block still runs after this return: it reports 100 and
                        // closes any VISA handles.
                        return;
                    }
                    else
                    {
                        double[] dcOffsetRef = null;
                        foreach (AlignmentFrequency i in alignFreqs)
                        {        
                            // The chirp is rebuilt for each point because the alignment bandwidth
                            // depends on the point's band.
                            arbSettings = SetupForChirpMeas(exec, moduleSouce, arbLevel, i.frequencyAlignBW);                          
                            offset[0] = 0;
                            offset[1] = 0;
                            // Cancellation is checked before each point. A cancelled run leaves
                            // the stored tables unreplaced and reports Cancel.
                            if (exec.CancellationPending)
                                break;

                            // set source frequency.
                            if (m_MapOptions.SourceFrequencyFreeze)
                            {
                                // A frozen frequency restores the backed-up source frequency
                                // setting instead of tuning through SetFrequency.
                                BaseCalUtil.RestoreSourceFrequencySetting(this, moduleSouce, sourceFrequencySetting, true);
                                moduleSouce.OutputEnabled = true;
                                moduleSouce.Apply();
                            }
                            else
                            {
                                // Band points use the mixer channel the modulator uses for their
                                // software band; single points (band −1) use the option.
                                SetFrequency(moduleSouce, i.frequencyValue,i.frequencySoftwareBand == -1 ? m_MapOptions.UseC25MixerChannelForSingleFrequency : moduleSouce.Modulator.HWModulator.IsUsingC25MixerChannel(i.frequencySoftwareBand), m_MapOptions.Validate);
                            }
                            
                            if (m_MapOptions.SourceRFChannelFreeze)
                            {
                                BaseCalUtil.RestoreSourceRfChannelSetting(this, moduleSouce, sourceRfChannelSetting);
                            }

                            // Calibrate the D/A Convertion Coefficents.
                            bool refFreqConFac = false;
                            if (!m_MapOptions.Validate)
                            {
                                // At or below IQMapConversionfactorStableFrequency, the DC offset
                                // conversion factors are measured once at that frequency and a
                                // clone is reused for every later low point. Above it they are
                                // measured at each point.
                                if (i.frequencyValue <= HardwareConstants.IQMapConversionfactorStableFrequency)
                                {
                                    if (dcOffsetRef == null)
                                    {
                                        refFreqConFac               = true;
                                        double refFreq              = HardwareConstants.IQMapConversionfactorStableFrequency;
                                        SetFrequency(moduleSouce, refFreq, false, m_MapOptions.Validate);
                                        dcOffsetRef = CalibrateOffsetDac(exec, moduleReceiver, arbSettings, moduleSouce, new AlignmentFrequency(AlignmentFrequencyType.Single, -1,-1,-1, refFreq, HardwareConstants.IQMapAlignDataCreator.QueryAlignBandwidth4IQMap(HardwareConstants.QuerySWBand(refFreq))),-9000);
                                    }
                                    iqDcOffsetConFac = (double[])dcOffsetRef.Clone();
                                }
                                else
                                {
                                    iqDcOffsetConFac = CalibrateOffsetDac(exec, moduleReceiver, arbSettings, moduleSouce, i,-9000);
                                }
                                exec.UpdateDataTab(this, StatusMessageFilterLevels.Verbose, string.Format("Frequency {0}MHz Estimate the Change Associate with Differential Offset Register Adjustments.",i.frequencyValue/1e6));
                            }
                           
                            // Reset Source Frequency to capture I/Q at target frequency
                            if (refFreqConFac)
                            {
                                // The reference measurement retuned the source, so the source is
                                // tuned back to the point before capturing.
                                SetFrequency(moduleSouce, i.frequencyValue,i.frequencySoftwareBand == -1 ? m_MapOptions.UseC25MixerChannelForSingleFrequency : moduleSouce.Modulator.HWModulator.IsUsingC25MixerChannel(i.frequencySoftwareBand), m_MapOptions.Validate);
                            }

                            int iqDriveLeve = 0;
                            // IQ drive in milli-dB. It is the backed-up BBG level when the channel
                            // is frozen; otherwise it is the default channel's IQDrive in dB times
                            // 1000.
                            if (m_MapOptions.SourceRFChannelFreeze)
                            {
                                iqDriveLeve = tRxSetting.m_BBGIQDriveLevel_mdB;
                            }
                            else
                            {
                                iqDriveLeve = (int)(TxDefaultChannel.QueryChannelSetting(i.frequencyValue, m_mAlignC25MixerChannel).IQDrive*1e3); 
                            }

                            if (m_MapOptions.UsePxaQuadChirp)
                            {
                                // The PXA reference level and attenuation are put back before each
                                // point, so one point's capture cannot carry its settings into the
                                // next.
                                RestorePXASetting(m_PXA, pXASetting);
                            }
                            // Band points write straight into offsetCorrection4Band and
                            // matrixCorrection4Band; single points fill offsetSingle and
                            // matrixSingle.
                            IQMap4FrequencyPoint(exec, moduleSouce, moduleReceiver, arbSettings, i, iqDriveLeve, iqDcOffsetConFac, offset, offsetCorrection4Band, matrixCorrection4Band, offsetSingle, matrixSingle, i.frequencyType);
                            if (i.frequencyType == AlignmentFrequencyType.Single)
                            {
                                // The key is the whole AlignmentFrequency, so a repeated identical
                                // point overwrites its earlier result.
                                if (singleAlignResults.ContainsKey(i))
                                {
                                    singleAlignResults[i] = new SingleAlignmentData(i.frequencyValue, offsetSingle, matrixSingle);
                                }
                                else
                                {
                                    singleAlignResults.Add(i, new SingleAlignmentData(i.frequencyValue, offsetSingle, matrixSingle));
                                }
                            }
                            exec.UpdateDataTab(this, StatusMessageFilterLevels.Verbose, string.Format("Frequency {0}MHz Measuring IQ Gain Imbalance, Phase Imbalance and Offsets.", i.frequencyValue / 1e6));
                            progress += deltaProgress;
                            exec.ReportProgress((int)(progress + 0.5));
                        }
                    }
                }

                if (arbFlag)
                {
                    if (!exec.CancellationPending)
                    {
                        if (!m_MapOptions.Validate)
                        {
                            // Band tables are committed only when the run was not limited to one
                            // frequency. Without ContinueAlign, the single entries from earlier
                            // runs are cleared as well.
                            if (!m_MapOptions.SourceFrequencyFreeze && !m_MapOptions.AlignSingleFrequency)
                            {
                                m_compensation4Matrix = matrixCorrection4Band;
                                m_compensation4Offset = offsetCorrection4Band;

                                // inite continue single cal 
                                if (!m_MapOptions.ContinueAlign)
                                {
                                    singleAlignDatas.Clear();
                                }
                            }

                            if (singleAlignResults.Count != 0)
                            {                        
                                foreach (KeyValuePair<AlignmentFrequency, SingleAlignmentData> entry in singleAlignResults)
                                {
                                    // band
                                    AlignBand offsetBand = new AlignBand();
                                    bool recorded        = false;
                                    int posit            = 0;

                                    // A single result goes into the band tables when an offset
                                    // band spans its frequency, matches
                                    // UseC25MixerChannelForSingleFrequency in mixer channel use,
                                    // and has a grid point exactly at that frequency. The matrix
                                    // band used is the first one with the same start frequency.
                                    var offsetBands = m_compensation4Offset.Where(alignBand => { return entry.Key.frequencyValue >= alignBand.frequencyCoverage.startFrequency &&
                                                                                                       moduleSouce.Modulator.HWModulator.IsUsingC25MixerChannel(alignBand.SoftwareBandNumber) == m_MapOptions.UseC25MixerChannelForSingleFrequency &&
                                                                                                       entry.Key.frequencyValue <= alignBand.frequencyCoverage.startFrequency + alignBand.frequencyCoverage.stepFrequency * (alignBand.frequencyCoverage.numberFrequency - 1);});
                                    
                                    AlignBand matrixBand = new AlignBand();
                                    if (offsetBands.Count() != 0)
                                    {
                                        offsetBand = offsetBands.ElementAt(0);
                                        for (int i = 0; i < offsetBand.frequencyCoverage.numberFrequency; i++)
                                        {
                                            if (entry.Key.frequencyValue == offsetBand.frequencyCoverage.startFrequency + i * offsetBand.frequencyCoverage.stepFrequency)
                                            {
                                                recorded = true;
                                                posit = i;
                                                var matrixBands = m_compensation4Matrix.Where(alignBand => { return alignBand.frequencyCoverage.startFrequency == offsetBand.frequencyCoverage.startFrequency; });
                                                matrixBand = matrixBands.ElementAt(0);
                                                break;
                                            }
                                        }
                                    }

                                    if (recorded)
                                    {
                                        for (int i = 0; i < entry.Value.offsetCorrection.Length; i++)
                                        {
                                            offsetBand.alignData2Dim[i][posit] = entry.Value.offsetCorrection[i];
                                        }
                                        for (int i = 0; i < entry.Value.matrixCorrection.Length; i++)
                                        {
                                            matrixBand.alignData2Dim[i][posit] = entry.Value.matrixCorrection[i];
                                        }
                                    }
                                    else
                                    {
                                        // Otherwise the result is kept in singleAlignDatas.
                                        // Entries at the same frequency are removed, the lowest
                                        // key is evicted at 100 entries, and the new entry gets
                                        // the largest key + 1 (1 when empty). Example: keys 3..102
                                        // → key 3 is removed and the new key is 103.
                                        IOrderedEnumerable<int> aligns = this.singleAlignDatas.Keys.Where(alignDataKey => { return (this.singleAlignDatas[alignDataKey].frequency == entry.Key.frequencyValue); }).OrderByDescending(alignDataKey => { return alignDataKey; });
                                        if (aligns.Any())
                                        {
                                            foreach (int alignDataKey in aligns)
                                            {
                                                short ask = (short)alignDataKey;
                                                singleAlignDatas.Remove(ask);
                                            }
                                        }
                                        if (singleAlignDatas.Count == CAPACITY_4_SINGLE_ALIGN)
                                        {
                                            singleAlignDatas.Remove(singleAlignDatas.Keys.Min());
                                        }
                                        singleAlignDatas.Add(singleAlignDatas.Count == 0 ? 1 : singleAlignDatas.Keys.Max() + 1, new SingleAlignmentData(entry.Key.frequencyValue, entry.Value.offsetCorrection, entry.Value.matrixCorrection));
                                    }
                                }
                            }
                            
                            // The ARB level used is stored because QueryOffset scales every
                            // returned offset by it.
                            m_arbLevel = arbLevel;
                            // Dropping the data set lets the tables be generated again from the
                            // new arrays.
                            m_dataSet = null; 

                            // Set header fields.
                            DataSource = CalDataSources.Align;
                            TimeStamp = DateTime.Now;
                            Temperature = moduleSouce.Temperature;
                            exec.UpdateDataTab(this, StatusMessageFilterLevels.Verbose, "Data Processing.");                          
                        }                        
                    }
                    else
                    {
                        eventArgs.Status = AlignDoneStatusEnum.Cancel;
                    }
                }
            }
            catch(Exception e)
            {
                // Any exception ends the run with an Error status and its message in the data tab;
                // the stored tables are not reassigned.
                eventArgs.Status = AlignDoneStatusEnum.Error;
                exec.UpdateDataTab(this, StatusMessageFilterLevels.Off, string.Format("Alignment error! errormessage is {0}",e.Message));
            }
            finally
            {
                //PXA settings
                exec.ReportProgress(100);
                // Each VISA handle is closed only when it was opened, checked against its start
                // value.
                if (pxaHandle != 0)
                {
                    AgVisa32.viClose(pxaHandle);
                }
                if (defaultRm != -1)
                {
                    AgVisa32.viClose(defaultRm);
                }
            }
        }
                
        private void BackupPXASetting(PXA pxa, ref PXASetting pxaSetting)
        {
            // Switches the PXA to the basic waveform measurement if another measurement is active.
            // It then reads the Y reference level and input attenuation, parsing them with the
            // invariant culture. A null PXA leaves the struct unchanged.
            if (pxa == null) return;
            pxa.SendCommand(":INST:SEL BASIC");
            pxa.SendCommand(":CONF?");
            if (!pxa.ReadResponse().StartsWith("WAV"))
                pxa.SendCommand(":CONF:WAV");
            pxa.SendCommand("DISP:WAV:VIEW:WIND:TRAC:Y:RLEV?");
            pxaSetting.m_PXAReferenceLevel = Convert.ToDouble(pxa.ReadResponse(), CultureInfo.InvariantCulture);            
            pxa.SendCommand(":POW:ATT?");
            pxaSetting.m_PXAAtt = Convert.ToDouble(pxa.ReadResponse(), CultureInfo.InvariantCulture);
        }
                
        private void RestorePXASetting(PXA pxa,PXASetting pxaSetting)
        {
            if (pxa == null) return;
            
            // Values are formatted with the invariant culture, so the decimal point is the same in
            // any locale.
            pxa.SendCommand(":DISP:WAV:VIEW:WIND:TRAC:Y:RLEV " + pxaSetting.m_PXAReferenceLevel.ToString(CultureInfo.InvariantCulture) + "dBm");
            pxa.SendCommand(":POW:ATT " + pxaSetting.m_PXAAtt.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Setup For Chirp Measurement
        /// </summary>
        /// <param name="exec">Calibration Manager</param>
        /// <param name="source">Source</param>
        private ArbSetup SetupForChirpMeas(AlignMgr exec, SourceModule source, double arbLevel, _AlignBW alignBW)
        {
            
            BBG_SubModule subModuleBbg   = source.BBG;
            Modulator modulatorFpga      = source.Modulator;
            Arb arbCorrectionDacA        = subModuleBbg.Channels[0].Arb;
            // ARB segments and sequences left from earlier setups are cleared before the new chirp
            // is loaded.
            arbCorrectionDacA.BlockRamSegmentList.Clear();
            arbCorrectionDacA.SequenceList.Clear();

            double opDivide              = 200e6;
            int    averages              = m_MapOptions.UsePxaQuadChirp ? 1000 : 1024;
            int    tpOverlaps            = 0;
            // tpOverlaps is fixed at 0, so both branches give 200e6 samples per second.
            double channelSampleRate     = (m_MapOptions.UsePxaQuadChirp || tpOverlaps == 0) ? opDivide : opDivide * (1 - 1.0 / (averages * tpOverlaps));
            subModuleBbg.Channels[0].SampleRate = channelSampleRate;

            // ChirpUtil.Chirp also writes the chirp length to m_ChirpLegth, which later sizes the
            // impulse-response window in IqChirpMeasurementAlgorithm.
            Complex[] signal             = ChirpUtil.Chirp(4, ref m_ChirpLegth, 2048);
            TxAlignUitl.SetupForChirpMeas(source, arbLevel, false, opDivide, alignBW, signal);

            exec.UpdateDataTab(this, StatusMessageFilterLevels.DataPoints, String.Format("IQMap Alignment : Quad-Chirp Signal Configuration_Start BBG."));
           
            // The returned setup (source, level, chirp samples and average count) is what the
            // capture and analysis steps reuse for this point.
            ArbSetup arbUsed;
            arbUsed.source               = source;
            arbUsed.level                = arbLevel;
            arbUsed.signal               = signal;
            arbUsed.averages             = averages;
            exec.UpdateDataTab(this, StatusMessageFilterLevels.DataPoints, String.Format("IQMap Alignment : Quad-Chirp Signal Configuration_Save BBG setup."));

            return arbUsed;
        }

        private void SetFrequency(SourceModule source, double frequency, bool isC25MixerChannel, bool useFeldsparCorrections)
        {
            BBG_SubModule submoduleBbg = source.BBG;
            Modulator modulatorFpga    = source.Modulator;
            // Output power is set to the HardwareConstants minimum on the C25 mixer channel and to
            // −100 otherwise, before the frequency is applied.
            if (isC25MixerChannel)
            {
                source.PowerLevel = HardwareConstants.MinPowerSettingForC25MixerChannel;
            }
            else
            {
                source.PowerLevel = -100;
            }
            
            source.Frequency = frequency;
            source.OutputEnabled = true;         
            source.Apply();
            // Stores the mixer channel actually chosen; later TxDefaultChannel lookups for IQ
            // drive and attenuators depend on it.
            m_mAlignC25MixerChannel = source.IsUsingC25MixerChannel;
            if (!useFeldsparCorrections)
            {
                // Without Feldspar corrections, all eight DC offset registers are zeroed so that
                // only the modulator DACs set the offset. The event register is then written with
                // −1 and the status registers refreshed.
                submoduleBbg.RegFeldspar.DCOffsetAin.I.Value  = 0;
                submoduleBbg.RegFeldspar.DCOffsetAin.Q.Write(0);
                submoduleBbg.RegFeldspar.DCOffsetAout.I.Value = 0;
                submoduleBbg.RegFeldspar.DCOffsetAout.Q.Write(0);
                submoduleBbg.RegFeldspar.DCOffsetBin.I.Value  = 0;
                submoduleBbg.RegFeldspar.DCOffsetBin.Q.Write(0);
                submoduleBbg.RegFeldspar.DCOffsetBout.I.Value = 0;
                submoduleBbg.RegFeldspar.DCOffsetBout.Q.Write(0); 
                submoduleBbg.Reg.Event.Write(-1);
                submoduleBbg.RefreshFeldsparStatusRegs();
                var overloadStatus = submoduleBbg.RegFeldsparStatus.Overload.Value;
            }
            // 30 ms wait after retuning before anything is measured.
            Thread.Sleep(30);
        }

        /// <summary>
        /// Measure the I/Q demodulated response to the chirp signal, with optional 
        /// I/Q DAC corrections.
        /// </summary>
        private double[] MeasureOutputUsingOffsetCorrections(AlignMgr exec, ReceiverModule receiver, ArbSetup arbSettings, AlignmentFrequency frequency, int iqDrivemdB, int[] offset, bool pxaSettingFreeze = false)
        {
            // Set optional DAC corrections.
            if ((offset != null) && (offset.Length == 2))
            {
                // Offsets are applied only as a two-element array. A null offset leaves the DACs
                // alone and is passed on as validate = true.
                SetDifferentialOffset(arbSettings.source, offset);
            }

            return IqChirpMeasurement(exec, receiver, arbSettings, frequency, iqDrivemdB, offset == null, pxaSettingFreeze);
        }
               
        /// <summary>
        /// Set the differential offsets
        /// </summary>
        private void SetDifferentialOffset(SourceModule source, int[] offset)
        {
            // Each channel uses a complementary pair around 0x7800: DAC_C/DAC_D carry offset[0]
            // and DAC_G/DAC_H carry offset[1]. Example: offset[0] = −50 writes 30670 and 30770.
            source.Modulator.WriteDacControlReg(eIQControlDac.DAC_C, DEFAULT_DIFFERENTIAL_OFFSET_SETTING + offset[0]);
            source.Modulator.WriteDacControlReg(eIQControlDac.DAC_D, DEFAULT_DIFFERENTIAL_OFFSET_SETTING - offset[0]);
            source.Modulator.WriteDacControlReg(eIQControlDac.DAC_G, DEFAULT_DIFFERENTIAL_OFFSET_SETTING + offset[1]);
            source.Modulator.WriteDacControlReg(eIQControlDac.DAC_H, DEFAULT_DIFFERENTIAL_OFFSET_SETTING - offset[1]);
            Thread.Sleep(1); // This Thread.Sleep is necessary and can not be removed.
        }

        /// <summary>
        /// Setups the source for the chirp measurement and measures the 
        /// resulting I/Q signals through the receiver to extract the I/Q
        /// phase and gain offset corrections.  Generic function.
        /// </summary>
        /// <param name="exec">AlignMgr object for interface to calling application to display messages, progress.</param>
        /// <param name="receiver">Receiver relative to signal's RF output.</param>
        /// <param name="arbSettings">ARB play settings used for quad chirp measurement.</param>
        /// <param name="iqDrivemdB">DAC level for >I and >Q differential outputs.</param>
        /// <param name="pxaSettingFreeze">flag to keep the current PXA settings</param>
        /// <returns>IQ correction parameters - 2 offset terms, followed by 2 magnitude correction terms.</returns>
        private double[] IqChirpMeasurement(AlignMgr exec, ReceiverModule receiver, ArbSetup arbSettings, AlignmentFrequency frequency, int iqDrivemdB, bool validate, bool pxaSettingFreeze)
        {      
            Complex[] iq = IqCaptureCommon(exec, receiver, arbSettings, frequency, iqDrivemdB, validate, pxaSettingFreeze);
            return IqChirpMeasurementAlgorithm(exec,arbSettings,validate,frequency.frequencyAlignBW,iq);
        }

        private Complex[] IqCaptureCommon(AlignMgr exec, ReceiverModule receiver, ArbSetup arbSettings, AlignmentFrequency frequency, int iqDrivemdB, bool validate, bool pxaSettingFreeze)
        {
            // The block size equals the chirp sample count, so each captured record has the same
            // length as the reference signal it is divided by.
            double sampleRate       = arbSettings.source.BBG.Channels[0].SampleRate;
            Complex[] Iqwfm         = (Complex[])arbSettings.signal.Clone();
            Complex[] measurement   = null;

            // Setup receiver.
            int blockSize           = Iqwfm.Length;

            if (m_MapOptions.UsePxaQuadChirp)
            {
                // The PXA path uses the externally triggered capture (choose 2) at
                // m_rcvrInputLevel. The receiver path runs the attenuation search, then averages
                // arbSettings.averages blocks.
                measurement = PXAIqCapture(arbSettings.source, sampleRate, blockSize, arbSettings.averages, frequency, iqDrivemdB, exec, 2, pxaSettingFreeze, m_rcvrInputLevel);
            }
            else
            {
                measurement = ReceiverIqCapture(receiver, arbSettings.source, frequency,m_rcvrInputLevel, iqDrivemdB, sampleRate, blockSize, arbSettings.averages); 
            }
                               
            exec.AddSeriesToGraphBox(GraphUtil.ConverToDouble(measurement));
            
            // Save IQ Data option selected.
            if (m_MapOptions.CaptureIQData)
            {
                // Saves once, then clears the option so later captures in the run are not saved.
                DataSaveUtil.SaveIQ(String.Format("IQMap_IQData_{0}MHz_", (frequency.frequencyValue / 1e6).ToString()), measurement);
                m_MapOptions.CaptureIQData = false;
            }
            
            return measurement;
        }

        private double[] IqChirpMeasurementAlgorithm(AlignMgr exec, ArbSetup arbSettings, bool validate, _AlignBW alignBW, Complex[] iq)
        {
            double[] result = null;
            Complex[] Iqwfm         = (Complex[])arbSettings.signal.Clone();
            // Measure error terms - Q, then I (matches measurement sequencing).
            int blockSize           = Iqwfm.Length;

            // A null capture throws, and Align's catch block turns that into an error status.
            if (iq != null)
            {
                /**FFT of captured waveform. */
                Dsp.fft(iq, blockSize, 1);

                // Normalize phase of IQ waveform to 0 deg
                double phA              = Math.Atan(iq[0].im / iq[0].re);
                // Rotates every bin by −atan(im/re) of the DC bin, so the DC term becomes real.
                // Atan keeps the angle within ±90°, so a DC bin with a negative real part stays
                // negative real.
                Complex phasor          = new Complex(Math.Cos(phA * -1.0), Math.Sin(phA * -1.0));
                for (int i = 0; i < blockSize; i++)
                {
                    iq[i] *= phasor;
                }

                // FFT of real waveform data.
                Dsp.fft(Iqwfm, blockSize, 1);

                // I/Q ratios at the chirp frequencies.
                Complex[] IqFreqData = new Complex[blockSize];
                Complex[] IqFreqData_mirror = new Complex[blockSize];

                // Scale factor sqrt(131072)/blockSize; for example, a 2048-sample block gives
                // about 362.04/2048 ≈ 0.177.
                double convScale = Math.Sqrt(131072.0) / blockSize;

                // Compute frequency data I/Q & I/Qd*
                int index = 1;
                // Ratios are taken at every fourth bin. Direct ratios use bins 1, 5, 9, … against
                // the reference bin; mirror ratios use bins N−1, N−5, … against the conjugate of
                // the same reference bin. Every other bin stays zero.
                int index_mirror = (blockSize - 1);
                while (index < blockSize)
                {
                    IqFreqData[index] = convScale * iq[index] / Iqwfm[index];
                    IqFreqData_mirror[index_mirror] = convScale * iq[index_mirror] / Iqwfm[index].Conj();
                    index       += 4;
                    index_mirror-= 4;
                }
                // Transforms both ratio sets with direction −1 into impulse responses for the time
                // gating that follows.
                Dsp.fft(IqFreqData, blockSize, -1);
                Dsp.fft(IqFreqData_mirror, blockSize, -1);

                // Inverse transform
                int impulseResponseIndex = m_ChirpLegth;
                // The peak is searched in a window of m_ChirpLegth samples centred on index 0,
                // wrapping at the buffer ends. Both responses are then zeroed outside a window of
                // that length around the peak. Example: N 1024, length 64 and peak 2 clear indices
                // 33..992, keeping 0..32 and 993..1023.
                int peakIndex = GetIndexImpulseResponsePeak(IqFreqData, -impulseResponseIndex / 2, impulseResponseIndex);
                for (int i = (impulseResponseIndex / 2 + peakIndex-1); i < (blockSize - impulseResponseIndex / 2 + peakIndex-1); i++)
                {
                    IqFreqData[i] = IqFreqData_mirror[i] = 0;
                }

                // Back to frequency domain after the gating.
                Dsp.fft(IqFreqData, blockSize, 1);
                Dsp.fft(IqFreqData_mirror, blockSize, 1);

                // Skip to samples spaced at the capture BW.
                int numXCorrSamples = blockSize / 4;
                Complex[] Xcorr_Q   = new Complex[numXCorrSamples];   // correlation =  >Q
                Complex[] Xcorr_I   = new Complex[numXCorrSamples];   // correlation = >I

                int index2 = 0, index3 = 0;
                while (index3 < numXCorrSamples)
                {
                    Xcorr_Q[index3]     = IqFreqData[index2];
                    Xcorr_I[index3]     = IqFreqData_mirror[index2];
                    index3++;
                    index2              += 4;
                }
                // For the PXA, the target has a fixed bandwidth (0.76 in validation, 0.7875
                // otherwise), alpha 1/9 and order 3. For the receiver, bandwidth and alpha come
                // from BW4TargetResponse, and the order is 20 in validation and 10 otherwise.
                int peakRespPlotDivisor = m_MapOptions.UsePxaQuadChirp ? 128 : 160;

                Complex[] Target       = null;
                double targetBandwidth;
                double targetAlpha;
                int targetOrder;
                if (m_MapOptions.UsePxaQuadChirp)
                {
                    targetBandwidth = validate ? 0.76 : 0.7875;
                    targetAlpha     = 1.0 / 9.0;
                    targetOrder     = 3;
                    Target          = TargetResponseUtil.Target(numXCorrSamples, peakRespPlotDivisor, targetBandwidth, targetAlpha, targetOrder);
                }
                else
                {
                    targetOrder     = validate ? 20 : 10;
                    targetBandwidth = BW4TargetResponse(alignBW, out targetAlpha);
                    Target          = TargetResponseUtil.Target(numXCorrSamples, peakRespPlotDivisor, targetBandwidth, targetAlpha, targetOrder);
                }
                // Normal equations to solve
                Complex[] corr_1 = new Complex[numXCorrSamples];
                Complex[] corr_2 = new Complex[numXCorrSamples];


                // Pairs each bin k with its mirror −k (nind wraps from −1 to N−1) and solves a 2×2
                // system. det = conj(Q[−k])·Q[k] − I[k]·conj(I[−k]), corr_1 =
                // conj(Q[−k])·T[k]/det, and corr_2 = −I[k]·conj(T[−k])/det. For k = 0 both indices
                // are 0.
                int index_4 = 0;
                int nind = 0;
                while (index_4 < numXCorrSamples)
                {
                    if (nind < 0)
                    {
                        nind += numXCorrSamples; // Wrap around
                    }
                    Complex detInverse = (Xcorr_Q[nind].Conj() * Xcorr_Q[index_4] - Xcorr_I[index_4] * Xcorr_I[nind].Conj());
                    corr_1[index_4] = Xcorr_Q[nind].Conj() * Target[index_4] / detInverse;
                    corr_2[index_4] = -Xcorr_I[index_4] * Target[nind].Conj() / detInverse;
                    nind--;
                    index_4++;
                }
                
                // In the time domain, taps from index N/2 upward are zeroed, and the filters are
                // then transformed back to frequency domain.
                Dsp.fft(corr_1, numXCorrSamples, -1);
                Dsp.fft(corr_2, numXCorrSamples, -1);
                // Truncate known to be bogus correction terms.
                for (int i = numXCorrSamples / 2; i < numXCorrSamples; i++)
                {
                    corr_1[i] = corr_2[i] = 0;
                }

                Dsp.fft(corr_1, numXCorrSamples, 1);
                Dsp.fft(corr_2, numXCorrSamples, 1);

                // octave gives zero freq term corrections (gain term correction is aberrant)
                double[] mag =IqChirpCorrection(Xcorr_Q, Xcorr_I, iq[0],true);

                
                // The solved correction filters give the imbalance terms in [0] and [1]. The raw
                // cross-correlations, in the call above with recordScale, give the offset terms in
                // [2] and [3] and set m_IqChirpCorrectionScale.
                result = IqChirpCorrection(corr_1, corr_2, iq[0]);

                result[2] = mag[2];
                result[3] = mag[3];
                             
            }
            else
                throw new Exception("\nReceiver IQ capture failed.");

            return result;
        }

        double BW4TargetResponse(_AlignBW aligbw, out double alpha)
        {            
            // The normalised bandwidth doubles with each alignment bandwidth step: 12.5 → 0.05, 25
            // → 0.1, 50 → 0.2, 100 → 0.4, anything else → 0.8. Alpha is always 0.08.
            alpha = 0.08;
            double rBW;
            switch (aligbw)
            {
                case _AlignBW._12p5MHz:
                    {
                        rBW = 0.05;
                    }
                    break;
                case _AlignBW._25MHz:
                    {
                        rBW = 0.1 ;
                    }
                    break;
                case _AlignBW._50MHz:
                    {
                        rBW = 0.2;
                    }
                    break;
                case _AlignBW._100MHz:
                    {
                        rBW = 0.4;
                    }
                    break;
                default:
                    {
                        rBW = 0.8;
                    }
                    break;
            }

            return rBW;
        }
      
        /// <summary>
        /// IQ gain, phase and offset Correction estimate based on chirpy cross correlation source.
        /// </summary>
        private double[] IqChirpCorrection(Complex[] a, Complex[] b, Complex dc, bool recordScale = false)
        {
            // Uses only bin 0 of a and b. It forms yi, xi, yq and xq from their real and imaginary
            // parts and takes theta = atan(−yq/xq). The terms are scaled by 1/(yi·cosθ + xi·sinθ)
            // and the rotated imbalance terms are returned in [0] and [1].
            double[] mqc = new double[4];
            
            // // Correct I/Q gain and phase imbalance
            double yi = a[0].re + b[0].re;
            double xi = -a[0].im + b[0].im;
            double yq = a[0].im + b[0].im;
            double xq = a[0].re - b[0].re;
            
            double thta = Math.Atan(-yq / xq);
            double nomalise = 1 / (yi * Math.Cos(thta) + xi * Math.Sin(thta));
            mqc[0] = nomalise * (-yi * Math.Sin(thta) + xi * Math.Cos(thta));
            mqc[1] = nomalise * (-yq * Math.Sin(thta) + xq * Math.Cos(thta));
            // Only the call with recordScale keeps the normalising factor; IQMap4FrequencyPoint
            // multiplies the offset terms by its absolute value.
            if (recordScale)
            {
                m_IqChirpCorrectionScale = nomalise;
            }
            // // Offset compensation factors.
            Complex Cpm = new Complex(0, 0);

            // The offset is the DC bin rotated by theta and divided by sqrt(a.Length), with the
            // rotation flipped by 180° when the normaliser is negative. Example: a length of 512
            // divides by about 22.6.
            if (nomalise > 0)
            {
                Cpm = new Complex(Math.Cos(thta), Math.Sin(thta)) * dc / Math.Sqrt(a.Length);
            }
            else
            {
                Cpm = new Complex(-Math.Cos(thta), -Math.Sin(thta)) * dc / Math.Sqrt(a.Length);
            }
            mqc[2] = Cpm.re;
            mqc[3] = Cpm.im;
            return mqc;
        }
        
        /// <summary>
        /// Identify the peak impulse response in I/Q measured signal.
        /// </summary>
        /// <param name="a">Impusle response.</param>
        /// <param name="startIndex">Start index in the data buffer for the first sample of the impusle.</param>
        /// <param name="count">Number of samples to examine for peak response.</param>
        /// <returns>Index into data buffer for peak of impusle response function.</returns>
        private int GetIndexImpulseResponsePeak(Complex[] a, int startIndex, int count)
        {
            // Scans i from startIndex to startIndex+count−2, wrapping negative indices into the
            // buffer. It returns the unwrapped i of the largest magnitude, which may be negative;
            // the caller uses it directly in its gating range. Ties keep the first; all-zero data
            // returns 0.
            int    endIndex         = startIndex + count - 1;
            double mag              = 0;
            double maxMag           = 0;
            int    indexImpResponse = 0;
            for (int i = startIndex; i < endIndex; i++)
            {
                int index = i;
                if (i < 0)
                {
                    index += a.Length; // Wrap on ends of time-domain waveform buffer.
                }
                mag = a[index].Mag();

                if (mag > maxMag)
                {
                    maxMag = mag;
                    indexImpResponse = i;
                }
            }
            return indexImpResponse;
        }

        /// <summary>
        /// PXA : Response given input from the source with frequency ARB signals played.
        /// </summary>
        /// <param name="choose">1 = plain PXA capture; otherwise the externally triggered capture that can keep the PXA settings.</param>
        /// <param name="checkSetting">Keep the current PXA settings (reference level, attenuation).</param>
        /// <param name="expectedLevel">Expected level at the PXA input, in dBm.</param>
        private Complex[] PXAIqCapture(SourceModule source, double sampleRate, int blockSize, int averages, AlignmentFrequency frequency, int iqDrivemdB, AlignMgr exec, int choose, bool checkSetting, double expectedLevel)
        {
            // The drive is stored negated in IQDriveLevel_nmdB. choose 1 uses the plain capture
            // overload; any other value calls the overload that takes an extra 0.0 and
            // checkSetting.
            source.IQDriveLevel_nmdB = -1 * iqDrivemdB;
            source.Apply();
            exec.UpdateDataTab(this, StatusMessageFilterLevels.Verbose, String.Format("PXA I/Q capture at {0} MHz.", frequency.frequencyValue / 1e6));
            if (choose == 1)
            {
                return m_PXA.IQCapture(source.ActualFrequency, expectedLevel, sampleRate, blockSize, averages);
            }
            return m_PXA.IQCapture(source.ActualFrequency, expectedLevel, sampleRate, blockSize, averages, 0.0, checkSetting);
        }

        /// <summary>
        /// Receiver : Response given input from the source with frequency ARB signals played
        /// </summary>
        private Complex[] ReceiverIqCapture(ReceiverModule receiver, SourceModule source, AlignmentFrequency frequency, double inputLevel, int iqDrivemdB, double sampleRate, int blockSize, int average, int triggerDelay = int.MinValue, bool useSync = false)
        {
            // Setup receiver.
            DigitizerSubModule receiverDigitizer  = receiver.Digitizer;
            DownConverter receiverDownConverter   = receiver.DownConverter;

            // The digitizer is moved to the external clock, and the receiver is tuned to the
            // source's actual frequency so the LO matches.
            if (receiverDigitizer.ClockSource != ClockSources.External)
            {
                receiverDigitizer.SetClockSource(ClockSources.External);
            }
            receiver.Frequency = source.ActualFrequency;     // Keep LO
            receiver.Apply();

            // The IF filter latch is opened, the filter is set from the alignment bandwidth (12.5,
            // 25 or 50 → 50 MHz; 100 → 100 MHz; anything else → 200 MHz), and the latch is closed
            // again.
            receiver.m_ifFilterSoftwareLatch.Locked = false;
            switch (frequency.frequencyAlignBW)
            {
                case _AlignBW._12p5MHz:
                    {                        
                        receiver.IfFilter = (int)IF_Filter.BW50MHZ;
                    }
                    break;
                case _AlignBW._25MHz:
                    {                        
                        receiver.IfFilter = (int)IF_Filter.BW50MHZ;
                    }
                    break;
                case _AlignBW._50MHz:
                    {                       
                        receiver.IfFilter = (int)IF_Filter.BW50MHZ;
                    }
                    break;
                case _AlignBW._100MHz:
                    {                       
                        receiver.IfFilter = (int)IF_Filter.BW100MHZ;
                    }
                    break;
                default:
                    {                       
                        receiver.IfFilter = (int)IF_Filter.BW200MHZ;
                    }
                    break;
            }
            receiver.m_ifFilterSoftwareLatch.Locked     = true;

            // RFIOPort4Rx 1 to 4 pick an input port that depends on the RFIO hardware; any other
            // value switches the receiver to loopback.
            switch ((int)m_MapOptions.RFIOPort4Rx)
            {
                case 1:
                    {
                        if (receiver.RFIO.Has4FullDuplexPorts)
                        {
                            receiver.PortIn = RFIOPort.PortFullDuplex4;
                        }
                        else
                        {
                            receiver.PortIn = RFIOPort.PortHalfDuplex1;
                        }
                    }
                    break;
                case 2:
                    {
                        if (receiver.RFIO.Has4FullDuplexPorts)
                        {
                            receiver.PortIn = RFIOPort.PortFullDuplex3;
                        }
                        else
                        {
                            receiver.PortIn = RFIOPort.PortHalfDuplex2;
                        }
                    }
                    break;
                case 3:
                    {
                        receiver.PortIn = RFIOPort.PortFullDuplex1;
                    }
                    break;
                case 4:
                    {
                        if (source.RFIO.GetValidPorts().Contains(RFIOPort.PortRx1))
                        {
                            receiver.PortIn = RFIOPort.PortRx1;
                        }
                        else
                        {
                            receiver.PortIn = RFIOPort.PortFullDuplex2;
                        }
                    }
                    break;
                default:
                    {
                        receiver.LoopBack = true;
                    }
                    break;
            }

            // During the power search, one block is captured per trigger and vector averaged. The
            // trigger period is one block, and the delay defaults to half a block unless
            // triggerDelay is given.
            DigitizerChannel captureChannel     = receiverDigitizer.Channels[0];
            captureChannel.SampleRate           = sampleRate;
            captureChannel.BlockSize            = blockSize;
            captureChannel.BlocksPerCapture     = 1;
            captureChannel.Accumulation.Mode    = AccumulationModes.VectorAverage;
            captureChannel.TriggerPeriod        = blockSize;
            captureChannel.TriggerDelay         = triggerDelay == int.MinValue ? blockSize / 2 : triggerDelay;
            captureChannel.TriggerMode          = TriggerModes.PerCapture;
            captureChannel.ContinuousMode       = true;
            captureChannel.TriggerArmRequired   = true;
            // With the external trigger, Triggers[1] is set as a rising-edge input. Otherwise the
            // capture triggers from Trigger3, and Triggers[2] outputs Markers0 edges.
            if (m_MapOptions.UseExternalTrigger)
            {
                captureChannel.TriggerSource = TriggerSources.Trigger2;
            }
            else
            {
                captureChannel.TriggerSource = TriggerSources.Trigger3;
            }
            receiver.Apply();

            if (m_MapOptions.UseExternalTrigger)
            {
                var trigger = receiver.Triggers[1];
                trigger.Direction = TriggerDirection.INPUT;
                trigger.Mode = TriggerMode.EDGE;
                trigger.Polarity = TriggerPolarity.POSITIVE;
                trigger.Apply();
            }
            else
            {
                var trigger = receiver.Triggers[2];
                trigger.Direction = TriggerDirection.OUTPUT;
                trigger.OutputPortSource = TriggerSource.Markers0;
                trigger.Mode = TriggerMode.EDGE;
                trigger.Polarity = TriggerPolarity.POSITIVE;
                trigger.Apply();
            }

            // Setup signal sources.
            if (!m_MapOptions.SourceRFChannelFreeze)
            {
                // Same output port mapping as SetRFIOPort; it is skipped when the RF channel is
                // frozen.
                switch ((int)m_MapOptions.RFIOPort)
                {
                    case 1:
                        {
                            if (source.RFIO.Has4FullDuplexPorts)
                            {
                                source.PortOut = RFIOPort.PortFullDuplex4;
                            }
                            else if (source.RFIO.GetValidPorts().Contains(RFIOPort.PortTx1))
                            {
                                source.PortOut = RFIOPort.PortTx1;
                            }
                            else
                            {
                                source.PortOut = RFIOPort.PortHalfDuplex1;
                            }
                        }
                        break;
                    case 2:
                        {
                            if (source.RFIO.Has4FullDuplexPorts)
                            {
                                source.PortOut = RFIOPort.PortFullDuplex3;
                            }
                            else
                            {
                                source.PortOut = RFIOPort.PortHalfDuplex2;
                            }
                        }
                        break;
                    case 3:
                        {
                            source.PortOut = RFIOPort.PortFullDuplex1;
                        }
                        break;
                    case 4:
                        {
                            source.PortOut = RFIOPort.PortFullDuplex2;
                        }
                        break;
                    default:
                        {
                            source.PortOut = RFIOPort.PortNone;
                            source.LoopBack = true;
                        }
                        break;
                }
            }
            
            // A frozen channel only sets the drive. The default channel also applies
            // TxDefaultChannel's amplifier, path, mixer and attenuator settings. Otherwise the
            // power level is set to DEFAULT_SRC_OUTPUT_LEVEL.
            if (m_MapOptions.SourceRFChannelFreeze)
            {
                source.IQDriveLevel_nmdB = -1 * iqDrivemdB;
            }
            else if (m_MapOptions.SourceRFChannelDefault)
            {
                ATTDefaultSettings attDefaultSetting = TxDefaultChannel.QueryChannelSetting(frequency.frequencyValue, m_mAlignC25MixerChannel);
                source.Modulator.OutputChannel = attDefaultSetting.AMP7 ? eOutputChannel.HighPower : eOutputChannel.LowPower;
                source.RFIO.SrcHiPwrPath       = attDefaultSetting.AMP9 ? RFIOSrcPath.AMP9 : RFIOSrcPath.Bypass;
                source.RFIO.SrcMixerChannel    = m_mAlignC25MixerChannel;
                source.Modulator.ATT1          = attDefaultSetting.Att1_Bypass;
                source.Modulator.ATT2          = attDefaultSetting.Att2_Bypass;
                source.Modulator.ATT3_4        = attDefaultSetting.Att3x_Bypass;
                source.RFIO.Att5               = attDefaultSetting.Att5_Bypass;
                source.RFIO.Att6               = attDefaultSetting.Att6_Bypass;
                source.IQDriveLevel_nmdB = -1 * iqDrivemdB;
            }
            else
            {
                source.PowerLevel              = DEFAULT_SRC_OUTPUT_LEVEL;
                source.IQDriveLevel_nmdB = -1 * iqDrivemdB;
            }
            

            source.Apply();

            Complex[] I = new Complex[captureChannel.BlockSize];
            DataParam captureParam  = new DataParam();
            captureParam.receiver   = receiver;
            captureParam.data       = new ArraySegment<Complex>(I);
            captureParam.errString  = null;

            // Runs GetData with the search's trial values; GetData reports overload as Low and any
            // other outcome as High.
            mBinSearch.Search(captureParam, false);

            // Check if the binary search failed.
            if (captureParam.errString != null)
            {
                // errString reflects only the last trial, because GetData clears it at the start
                // of each call.
                throw new InternalApplicationException(captureParam.errString);
            }

            // Acquire measurement data
            captureChannel.BlocksPerCapture = Math.Abs(average);
            receiver.Apply();

            // Data from signals passed through receiver.
            bool overload = false;
            I = GetData(receiver, ref overload);

            return I;
        }

        // Callback function for binary search to determine the attenutation setting for the desired
        // measurement power inputed to the receiver. (200MHz part number: 0/-10/-20dBm
        private BinarySearchResult GetData(int value, object paramArg)
        {
            // The trial power is value·2. One block is captured into dataParam.data. A trigger or
            // completion timeout of 1000 sets errString and returns High; otherwise the result is
            // Low on overload and High without. Event waits are always removed and the digitizer
            // stopped.
            DataParam dataParam                 = paramArg as DataParam;
            ReceiverModule receiver             = dataParam.receiver;
            DigitizerSubModule receiverDigitizer         = receiver.Digitizer;
            bool overload                       = false;
            receiver.Power                      = value*2;
            receiver.Digitizer.Channels[0].BlocksPerCapture = 1;
            receiver.Apply();
            var dig_trig0                       = receiver.CoreEvents.RegisterWaitForEvent(DigitizerEventBits.TrigState0);
            var dig_done                        = receiver.CoreEvents.RegisterWaitForEvent(DigitizerEventBits.Done0);
            try
            {
                dataParam.errString             = null;
                receiverDigitizer.Stop();
                receiverDigitizer.Start(false);  // Do NOT reset channels//
                receiverDigitizer.TriggerArm(1);

                if (!receiver.CoreEvents.WaitForEvent(dig_trig0, 1000))
                {
                    dataParam.errString = "Measurement did not trigger (TrigState0)";
                    return BinarySearchResult.High;
                }
                else if (!receiver.CoreEvents.WaitForEvent(dig_done, 1000))
                {
                    dataParam.errString = "Measurement did not finish (Done0)";
                    return BinarySearchResult.High;
                }
                else
                {
                    // Get captured data - this goes overload when the level is exceeded or when the gain is
                    // in gross disagreement with the preceding correction gain estimate.  This is
                    // done in the binary search for the power level to set the attenuation to accumulate 
                    // capture data for analysis.
                    double ad7641RangeFactor = Math.Pow(10, (receiver.ActualRfInputLevel - 13.01) / 20.0) * Math.Sqrt(2);
                    // The scale comes from ActualRfInputLevel as 10^((level − 13.01)/20)·√2; for
                    // example, −10 gives about 0.0707·1.414 ≈ 0.1.
                    receiverDigitizer.GetData<Complex>(0, dataParam.data, ad7641RangeFactor, null, out overload);
                }
            }
            finally
            {
                receiver.CoreEvents.RemoveSignal(dig_trig0);
                receiver.CoreEvents.RemoveSignal(dig_done);
                receiverDigitizer.Stop();
            }

            if (!overload)
            {
                return BinarySearchResult.High;
            }
            return BinarySearchResult.Low;
        }
        
        // Actual receiver response capturing.
        private Complex[] GetData(ReceiverModule receiver, ref bool overload)
        {
            // Same capture sequence as the callback with the current settings, but timeouts throw
            // InternalApplicationException and overload is returned through the ref flag.
            Complex[] Data = new Complex[receiver.Digitizer.Channels[0].BlockSize];

            var dig_trig0 = receiver.CoreEvents.RegisterWaitForEvent(DigitizerEventBits.TrigState0);
            var dig_done = receiver.CoreEvents.RegisterWaitForEvent(DigitizerEventBits.Done0);

            try
            {
                receiver.Digitizer.Stop();
                receiver.Digitizer.Start(false);  // Do NOT reset channels//
                receiver.Digitizer.TriggerArm(1);            

                if (!receiver.CoreEvents.WaitForEvent(dig_trig0, 1000))
                {
                    throw new InternalApplicationException("Measurement did not trigger (TrigState0)");
                }

                if (!receiver.CoreEvents.WaitForEvent(dig_done, 1000))
                {
                    throw new InternalApplicationException("Measurement did not finish (Done0)");
                }

                // Get captured data - this goes overload when the level is exceeded or when the gain is
                // in gross disagreement with the preceding correction gain estimate.  This is
                // done in the binary search for the power level to set the attenuation to accumulate 
                // capture data for analysis.
                double ad7641RangeFactor = Math.Pow(10, (receiver.ActualRfInputLevel - 13.01) / 20.0) * Math.Sqrt(2);
                receiver.Digitizer.GetData<Complex>(0, new ArraySegment<Complex>(Data), ad7641RangeFactor, null, out overload);
            }
            finally
            {
                receiver.CoreEvents.RemoveSignal(dig_trig0);
                receiver.CoreEvents.RemoveSignal(dig_done);
                receiver.Digitizer.Stop();
            }            

            return Data;
        }

        /// <summary>
        /// Iteratively computes the I/Q gain, phase imbalance and the I/Q DAC DC offsets 
        /// that remove the source's I/Q analog LO correction minimum.
        /// </summary>
        private void IQMap4FrequencyPoint(AlignMgr exec, SourceModule source, ReceiverModule receiver, ArbSetup arbSettings, AlignmentFrequency frequency, int iqDrivemdB, double[] conversionFactor, int[] offset, AlignBand[] dcOffsetData, AlignBand[] alignmentData
                                          ,double[] dcOffsetDataSingle = null,double[] alignmentDataSingle = null ,AlignmentFrequencyType type = AlignmentFrequencyType.Single)
        {            
            double[] result  = null; // GAIN  phase
            // For PXA capture, the expected input level is the PXA reference level when its
            // settings are frozen and DEFAULT_PXA_INPUT_LEVEL otherwise.
            if (m_MapOptions.UsePxaQuadChirp)
            {
                if (m_MapOptions.PxaSettingFreeze)
                {
                    m_PXA.SendCommand("DISP:WAV:VIEW:WIND:TRAC:Y:RLEV?");
                    m_rcvrInputLevel =Convert.ToDouble(m_PXA.ReadResponse(), CultureInfo.InvariantCulture);   
                }
                else
                {
                     m_rcvrInputLevel = DEFAULT_PXA_INPUT_LEVEL;
                }
            }
            // Calculation of the D/A Coefficients 
            if (!m_MapOptions.Validate)
            {
                // Up to five DAC iterations, stopping early once both codes change by fewer than
                // 10; validation skips them and measures with the given codes.
                for (int i = 0; i < 5; i++) // Iterative Calculation
                {
                    if (CorrectionIteration(exec, receiver, arbSettings, frequency, iqDrivemdB, conversionFactor, offset, dcOffsetData, dcOffsetDataSingle, type))
                    {
                        break;
                    }
                }
            }
           
            // A final measurement with the settled DAC codes gives the stored terms.
            result = MeasureOutputUsingOffsetCorrections(exec, receiver, arbSettings, frequency, iqDrivemdB, offset, m_MapOptions.PxaSettingFreeze);

            if (type == AlignmentFrequencyType.Single)
            {                
                // With the base constant 10.0, powerRat = 10^((IQDrive dB + 20·log10(channel
                // level))/20). Example: IQDrive −6 dB and level 0.5 give 10^(−0.601) ≈ 0.25. The
                // offset terms are multiplied by it and by |m_IqChirpCorrectionScale|.
                double powerRat = Math.Pow(DEFAULT_PXA_INPUT_LEVEL, (TxDefaultChannel.QueryChannelSetting(frequency.frequencyValue, m_mAlignC25MixerChannel).IQDrive + 20 * Math.Log10(source.BBG.Channels[0].Level)) / 20);
                result[2] *= powerRat * Math.Abs(m_IqChirpCorrectionScale);
                result[3] *= powerRat * Math.Abs(m_IqChirpCorrectionScale);
                for (int i = 0; i < result.Length; i++)
                {
                    alignmentDataSingle[i] = result[i];
                }
            }
            else
            {
                double powerRat             = Math.Pow(DEFAULT_PXA_INPUT_LEVEL,(TxDefaultChannel.QueryChannelSetting(frequency.frequencyValue, m_mAlignC25MixerChannel).IQDrive + 20 * Math.Log10(source.BBG.Channels[0].Level)) / 20);
                result[2]                   *= powerRat * Math.Abs(m_IqChirpCorrectionScale);
                result[3]                   *= powerRat * Math.Abs(m_IqChirpCorrectionScale);
                // frequencyBandIndex is a position in the offset array and is used on the matrix
                // array too. Both arrays must therefore share one band layout, as they do when
                // both are built by the Default methods with the same step size.
                AlignBand band              = alignmentData[frequency.frequencyBandIndex];

                for (int i = 0; i < result.Length; i++)
                {
                    band.alignData2Dim[i][frequency.frequencyIndex] = result[i];
                }
            }
            exec.UpdateDataTab(this, StatusMessageFilterLevels.DataPoints, String.Format("Correcton A\\B\\C\\D"));
            exec.UpdateDataTab(this, StatusMessageFilterLevels.DataPoints, result.Select((bd) => { return string.Format("{0}", bd); }).ToArray());
            exec.UpdateDataTab(this, StatusMessageFilterLevels.DataPoints, String.Format("Offset 0\\1"));
            exec.UpdateDataTab(this, StatusMessageFilterLevels.DataPoints, offset.Select((bd) => { return string.Format("{0}", bd); }).ToArray());
        }

        /// <summary>
        /// Iteratively calculates the I/Q DAC register settings that covers the analog LO leakage
        /// for a given carrier frequency.
        /// </summary>
        private bool CorrectionIteration(AlignMgr exec, ReceiverModule receiver, ArbSetup arbSettings, AlignmentFrequency frequency, int iqDrivemdB, double[] conversionFactor, int[] offset, AlignBand[] dcOffsetData, double[] dcOffsetDataSingle, AlignmentFrequencyType type)
        {
            // Measures with the current codes, then estimates new ones as offset + factor[0] +
            // factor[1]·measured, using result[2] for correctionQ and result[3] for correctionI.
            // Example: offset 0, factor[0] 0.002, factor[1] −5000 and measured 0.004 give −19.998,
            // rounded to −20.
            double[] result       = MeasureOutputUsingOffsetCorrections(exec, receiver, arbSettings, frequency, iqDrivemdB, offset, m_MapOptions.PxaSettingFreeze);

            // calculate the required change in register setting at the source that yields the same I/Q analog
            // LO leakage.
            double correctionQ    = offset[0] + conversionFactor[0] + conversionFactor[1] * result[2];
            double correctionI    = offset[1] + conversionFactor[2] + conversionFactor[3] * result[3];
            
            // The unrounded estimates are stored on every pass, so the last pass's values remain
            // in the table.
            if (type == AlignmentFrequencyType.Single)
            {
                dcOffsetDataSingle[0] = correctionQ;
                dcOffsetDataSingle[1] = correctionI;
            }
            else
            {
                AlignBand band        = dcOffsetData[frequency.frequencyBandIndex];
                band.alignData2Dim[0][frequency.frequencyIndex] = correctionQ;
                band.alignData2Dim[1][frequency.frequencyIndex] = correctionI;
            }
           
           

            // Record current I, Q DAC settings
            Int32 offsetMin      = offset[0];
            Int32 offsetMax      = offset[1];

            // Change the current I, Q settings to the best setting (closest to the required setting computed above)
            offset[0] = (Int32)Math.Round(correctionQ);
            offset[1] = (Int32)Math.Round(correctionI);

            // Because of the possibility of hardwarefailure,You must add judgment condition and force plug-out.
            if (Math.Abs((Int32)offset[0] - offsetMin) < 10 && Math.Abs((Int32)offset[1] - offsetMax) < 10)
            {
                // Converged only when both codes moved by fewer than 10. Example: a move from 0 to
                // −20 is 20, so another pass follows.
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Set TRx's input and output port for source or receiver module.
        /// </summary>
        /// <param name="source">The source module that want to change the output port.</param>
        /// <param name="receiver">The receiver module that want to chanage the input port.</param>
        /// <param name="TxPort">The TRx port index where the source output signal prodeced by 'source' shall loopback.</param>
        /// <param name="RxPort">The TRx port index where the receiver module get input.</param>
        /// <param name="RfChannelFreeze">Indicate whether RF channel fixed or not.</param>
        private void SetRFIOPort (SourceModule source, ReceiverModule receiver, int TxPort, int RxPort, bool RfChannelFreeze)
        {
            // The output port mapping is skipped when the channel is frozen. Values outside 1..4
            // select PortNone with loopback.
            if (!RfChannelFreeze)
            {
                switch (TxPort)
                {
                    case 1:
                        {
                            if (source.RFIO.Has4FullDuplexPorts)
                            {
                                source.PortOut = RFIOPort.PortFullDuplex4;
                            }
                            else if (source.RFIO.GetValidPorts().Contains(RFIOPort.PortTx1))
                            {
                                source.PortOut = RFIOPort.PortTx1;
                            }
                            else
                            {
                                source.PortOut = RFIOPort.PortHalfDuplex1;
                            }
                            
                            
                        }
                        break;
                    case 2:
                        {
                            if (source.RFIO.Has4FullDuplexPorts)
                            {
                                source.PortOut = RFIOPort.PortFullDuplex3;
                            }
                            else
                            {
                                source.PortOut = RFIOPort.PortHalfDuplex2;
                            }


                        }
                        break;
                    case 3:
                        {
                            source.PortOut = RFIOPort.PortFullDuplex1;
                        }
                        break;
                    case 4:
                        {
                            source.PortOut = RFIOPort.PortFullDuplex2;
                        }
                        break;
                    default:
                        {
                            source.PortOut = RFIOPort.PortNone;
                            source.LoopBack = true;
                        }
                        break;
                }
            }
            source.Apply();

            // Receiver input values outside 1..4 leave PortIn as it is. Loopback then follows the
            // source's setting.
            switch (RxPort)
            {
                case 1:
                    {
                        if (receiver.RFIO.Has4FullDuplexPorts)
                        {
                            receiver.PortIn = RFIOPort.PortFullDuplex4;
                        }
                        else
                        {
                            receiver.PortIn = RFIOPort.PortHalfDuplex1;
                        }
                    }
                    break;
                case 2:
                    {
                        if (receiver.RFIO.Has4FullDuplexPorts)
                        {
                            receiver.PortIn = RFIOPort.PortFullDuplex3;
                        }
                        else
                        {
                            receiver.PortIn = RFIOPort.PortHalfDuplex2;
                        }
                    }
                    break;
                case 3:
                    {
                        receiver.PortIn = RFIOPort.PortFullDuplex1;
                    }
                    break;
                case 4:
                    {
                        if (source.RFIO.GetValidPorts().Contains(RFIOPort.PortRx1))
                        {
                            receiver.PortIn = RFIOPort.PortRx1;
                        }
                        else
                        {
                            receiver.PortIn = RFIOPort.PortFullDuplex2;
                        }
                    }
                    break;
            }
            receiver.LoopBack = source.LoopBack;
            receiver.Apply();
        }
        
        /// <summary>
        /// Calibrate the D/A Convertion Coefficents.
        /// </summary>
        private double[] CalibrateOffsetDac(AlignMgr exec, ReceiverModule receiver, ArbSetup arbSettings, SourceModule source, AlignmentFrequency frequency, int iqDrivemdB)
        {
            double[] conversionFactor = new double[4];
            
            exec.UpdateDataTab(this, StatusMessageFilterLevels.DataPoints, String.Format("IQMap Alignment : Align the differential offset reg at {0:F1}MHz.", frequency.frequencyValue / 1e6));
            
            // Sets the expected input level: for the PXA, the reference level + 20 when frozen and
            // 30 otherwise; for the receiver, DEFAULT_RCVR_INPUT_LEVEL.
            if (m_MapOptions.UsePxaQuadChirp)
            {            
                if (m_MapOptions.PxaSettingFreeze)
                {
                    m_PXA.SendCommand("DISP:WAV:VIEW:WIND:TRAC:Y:RLEV?");
                    m_rcvrInputLevel = Convert.ToDouble(m_PXA.ReadResponse(), CultureInfo.InvariantCulture) + 20.0;
                }
                else
                {
                    m_rcvrInputLevel = 30.0;
                }

            }
            else
            {
                m_rcvrInputLevel = DEFAULT_RCVR_INPUT_LEVEL;
            }

            // Measures the offset terms at codes +1000 and −1000. factor[1] and factor[3] are 2000
            // divided by the change. Example: 0.01 at +1000 and −0.01 at −1000 give 2000/−0.02 =
            // −100000.
            int[] Offset     = { 1000, 1000 };
            double[] RefIqMag = MeasureOutputUsingOffsetCorrections(exec, receiver, arbSettings, frequency,iqDrivemdB, Offset, false);

            Offset[0] = Offset[0] * (-1);
            Offset[1] = Offset[1] * (-1);

            double[] IqMag = MeasureOutputUsingOffsetCorrections(exec, receiver, arbSettings, frequency, iqDrivemdB, Offset, false);

            conversionFactor[1] = (2000.0 / (IqMag[2] - RefIqMag[2]));
            conversionFactor[3] = (2000.0 / (IqMag[3] - RefIqMag[3]));
            exec.UpdateDataTab(this, StatusMessageFilterLevels.DataPoints, String.Format("IQMap Alignment : Gain conversion factors [{0}, {1}]..", conversionFactor[1], conversionFactor[3]));

            Offset[0] = 0;
            Offset[1] = 0;

            double[] IqMagRefBist = MeasureOutputUsingOffsetCorrections(exec, receiver, arbSettings,frequency, iqDrivemdB, Offset, false);

            // At codes 0, the negated offset terms become factor[0] and factor[2].
            conversionFactor[0] = -IqMagRefBist[2];
            conversionFactor[2] = -IqMagRefBist[3];
            exec.UpdateDataTab(this, StatusMessageFilterLevels.DataPoints, String.Format("IQMap Alignment : Offset conversion factors [{0}, {1}]..", conversionFactor[0], conversionFactor[2]));
            return conversionFactor;
        }
        #endregion

        #endregion

        #region Non-public Configuration Options
        /// <summary>
        /// Default levels: ARB 1.0, receiver input −10, PXA input 10 (also the base of powerRat in
        /// IQMap4FrequencyPoint), source output −10.
        /// </summary>
        const double DEFAULT_ARB_LEVEL = 1.0;
        const double DEFAULT_RCVR_INPUT_LEVEL = -10.0;
        const double DEFAULT_PXA_INPUT_LEVEL = 10.0;
        const double DEFAULT_SRC_OUTPUT_LEVEL = -10.0;

        // R/W DAC Index
        const int DAC_C = 0x0002 << 16; //Differential Offset DAC registers
        const int DAC_D = 0x0003 << 16;
        const int DAC_G = 0x0006 << 16;
        const int DAC_H = 0x0007 << 16;
        const int UPDATE_INIT = 0x0003 << 20;

        //Udpate scaling
        const int SCALING_4_SLOPE = -9;

        //Diferential DAC reg setting
        public const int DEFAULT_DIFFERENTIAL_OFFSET_SETTING = 0x7800;

        //Size of Align Single Field
        const int CAPACITY_4_SINGLE_ALIGN             = 100;

        // Correction indices
        const int A = 0;
        const int B = 1;
        const int C = 2;
        const int D = 3;

        /// <summary>
        /// Hardware handles and per-run state are not serialized. InitializeNonSerializedObjects
        /// rebuilds the binary search, Align sets the options, and SetupForChirpMeas sets the chirp
        /// length before they are used.
        /// </summary>
        [NonSerialized]
        PXA m_PXA;
        [NonSerialized]
        BinarySearch mBinSearch;        
        [NonSerialized]
        private IqMapAlignmentOptions m_MapOptions;
        [NonSerialized]
        private int m_ChirpLegth;

        [NonSerialized]
        const double m_EffectiveBW = 50e6;
        [NonSerialized]
        bool m_mAlignC25MixerChannel = false;

        /// <summary>
        /// Read only by Deserialize, which converts these arrays into the AlignBand tables and then
        /// sets them null.
        /// </summary>
        private FrequencyBand[] m_offsetCorrection;
        private FrequencyBand[] m_compensation;
        /// <summary>
        /// Offset table: for each band, rows 0 and 1 are the DAC code corrections read by
        /// QueryDifferentialOffset.
        /// </summary>
        private AlignBand[] m_compensation4Offset;
        private AlignBand[] m_compensation4Matrix;
        private List<double> m_defaultSingleAlignFreqs;
        private double m_arbLevel;
        private double m_rcvrInputLevel;
        /// <summary>
        /// Single-frequency results that do not sit on a band grid point, keyed by increasing
        /// counters. It holds at most CAPACITY_4_SINGLE_ALIGN entries, and the lowest key is
        /// evicted first.
        /// </summary>
        private Dictionary<int, SingleAlignmentData> singleAlignDatas = new Dictionary<int, SingleAlignmentData>(CAPACITY_4_SINGLE_ALIGN);
        /// <summary>
        /// Set by IqChirpCorrection when recordScale is true; its absolute value multiplies the
        /// offset terms in IQMap4FrequencyPoint.
        /// </summary>
        private double m_IqChirpCorrectionScale = 1.0;

        [Serializable]
        struct ArbSetup
        {
            internal SourceModule source;
            internal double level;
            internal Complex[] signal;
            internal int averages;
        }

        struct PXASetting
        {
            /// <summary>
            /// Holds the values read by BackupPXASetting and written back by RestorePXASetting
            /// before each point.
            /// </summary>
            internal double m_PXAReferenceLevel;
            internal double m_PXAAtt;
        }

        [Serializable]
        private struct SingleAlignmentData
        {
            public double frequency;
            public double[] offsetCorrection;
            public double[] matrixCorrection;

            /// <summary>
            /// Copies offset and comp only when they have exactly 2 and 4 elements; otherwise the
            /// arrays stay zero. Stored entries never share arrays with the caller.
            /// </summary>
            public SingleAlignmentData(double freq, double[] offset, double[] comp)
            {
                frequency        = freq;
                offsetCorrection = new double[2];
                if (offset.Length == offsetCorrection.Length)
                {
                    Array.Copy(offset, offsetCorrection, offset.Length);
                }
                matrixCorrection = new double[4];
                if (comp.Length == matrixCorrection.Length)
                {
                    Array.Copy(comp, matrixCorrection, comp.Length);
                }
            }

            public override string ToString()
            {
                return string.Format("{6}MHz : I Offset {0} || Q Offset {1} \n Phase Imbalance Correction {2} || Gain Imbalance Correction {3} || I Offset Correction {4} || Q Offset Correction {5}",
                                     offsetCorrection[0], offsetCorrection[1], matrixCorrection[0], matrixCorrection[1], matrixCorrection[2], matrixCorrection[3], frequency / 1e6);
            }
        }

        /// <summary>
        /// Also the key of Align's single-result dictionary. Being a struct without an Equals
        /// override, two keys match only when all six fields are equal.
        /// </summary>
        public struct AlignmentFrequency
        {
            internal AlignmentFrequencyType frequencyType;
            internal int frequencyBandIndex;
            internal int frequencySoftwareBand;
            internal int frequencyIndex;
            internal double frequencyValue;
            internal _AlignBW frequencyAlignBW;
            public AlignmentFrequency(AlignmentFrequencyType type, int bandIndex,int softwareBand,int frequencyIndex, double frequency, _AlignBW alignBW)
            {
                this.frequencyType                  = type;
                this.frequencyBandIndex             = bandIndex;
                this.frequencySoftwareBand          = softwareBand;
                this.frequencyIndex                 = frequencyIndex;
                this.frequencyValue                 = frequency;
                this.frequencyAlignBW               = alignBW;
            }

            public override string ToString()
            {
                return string.Format("{0}__{1}[{2}_{5}_{4}-->{3}]", frequencyType == AlignmentFrequencyType.Band ? "Band" : "Single",frequencyValue,frequencyBandIndex,frequencyIndex,frequencyAlignBW.ToString(),frequencySoftwareBand);
            }
        }

        /// <summary>
        /// DataParam - Class that holds the data parameters between methods
        /// </summary>
        private class DataParam
        {
            /// <summary>
            /// Carries the receiver, the capture buffer and the error text from ReceiverIqCapture
            /// through the binary search into the GetData callback.
            /// </summary>
            public ReceiverModule receiver;
            public ArraySegment<Complex> data;
            public string errString;
        }
        #endregion
    }
}
