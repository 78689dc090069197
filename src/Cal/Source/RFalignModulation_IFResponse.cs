using System;
using System.Globalization;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Agilent.ModularInstruments;
using Agilent.ModularInstruments.Core.DspLib;
using Agilent.ModularInstruments.Core.DspToolbox;
using Agilent.ModularInstruments.Core.Events;
using Agilent.ModularInstruments.Core.Module;
using Agilent.ModularInstruments.Core.Utility;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Digitizer;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;
using Agilent.MimeVia.ModuleDriver.TRxModule.Receiver;
using Agilent.MimeVia.ModuleDriver.TRxModule.Source;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.BBG;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Modulator;
using Agilent.Etms.MeasurementDrivers.MBO.Interfaces;
using System.IO;
using Agilent.ModularInstruments.Common.IO;


namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Source
{

	/// <summary>
	/// Stored through BaseCal.ObjectFormatter; fields marked NonSerialized are not part of the
	/// stored data and are recreated in InitializeNonSerializedObjects, set again in Deserialize,
	/// or set during Align.
	/// </summary>
	[Serializable]
	public class IfResponseCal : BaseCal{

        #region IfResponseArrays
        /// <summary>
        /// Single-array form of the A correction; Deserialize copies it into the 200 MHz slot of
        /// mIfResponseA when that jagged array is missing or has fewer slots than the _AlignBW enum
        /// has names.
        /// </summary>
        Complex[] mA = null;
        /// <summary>
        /// Single-array form of the B correction, converted into mIfResponseB by Deserialize in the
        /// same way as mA.
        /// </summary>
        Complex[] mB = null;

        /// <summary>
        /// One measurement point; frequencyBandIndex and frequencyIndex address
        /// residualData[band].alignData3Dim[q][index] in SlopeAndOffset, and -1 in those two fields
        /// marks a point that is not on the grid, such as the LO or a midpoint between two grid
        /// points.
        /// </summary>
        public struct AlignmentFrequency{

            internal int frequencyBandIndex;
            internal int frequencySoftwareBand;
            internal int frequencyIndex;
            internal double frequencyValue;
            internal _AlignBW frequencyAlignBW;
            public AlignmentFrequency(int bandIndex, int softwareBand, int frequencyIndex, double frequency, _AlignBW alignBW)
            {
                frequencyBandIndex = bandIndex;
                frequencySoftwareBand = softwareBand;
                this.frequencyIndex = frequencyIndex;
                frequencyValue = frequency;
                frequencyAlignBW = alignBW;
            }

            /// <summary>
            /// Display form; for example 1325 MHz in band 6, software band 6, index 3 at _200MHz
            /// prints as "1325000000--&gt;[6_6_3__200MHz]".
            /// </summary>
            public override string ToString()
            {
               return String.Format("{0}-->[{1}_{2}_{3}_{4}]", frequencyValue, frequencyBandIndex, frequencySoftwareBand, frequencyIndex, frequencyAlignBW.ToString());
            }

        }
        /// <summary>
        /// Indexed by (int)_AlignBW; each non-null entry holds ChirpLength (512) complex bins, and
        /// a null entry means no alignment band used that bandwidth, which QueryA answers with a
        /// synthesized array.
        /// </summary>
        Complex[][] mIfResponseA = null;
        /// <summary>
        /// B counterpart of mIfResponseA with the same indexing; a null slot makes QueryB return
        /// all-zero bins.
        /// </summary>
        Complex[][] mIfResponseB = null;
        #endregion

        #region MemberVariables

		// Latency without residual errors.
		int mLatency = 0;
        // Clk200vs100 without residual errors.
        double mClk200vs100 = 0;
        /// <summary>
        /// LO frequency at which A and B were measured; the residual queries return their neutral
        /// defaults when asked for exactly this frequency.
        /// </summary>
        double mLoFrequency = 0;
        /// <summary>
        /// Analysis width for the 200 MHz polynomial fit in PolyFitRealImagTool; Align sets 160 MHz
        /// for the receiver path and 156 MHz when the external analyzer is used.
        /// </summary>
        double mValidBandwidth = 0;

        /// <summary>
        /// Returned by QueryAT3Index and restored if Align is cancelled; Align itself does not
        /// compute a new value for it.
        /// </summary>
        int  mAT3index = 0;

        /// <summary>
        /// mSlope form of the residual data; Deserialize rebuilds mSlopeData from it, one hardware
        /// band per array entry.
        /// </summary>
        FrequencyBand[] mSlope = null;
        /// <summary>
        /// Residual data per alignment band; alignData3Dim[q][f][c] holds coefficient c at grid
        /// frequency f, where q 0..3 are A real, A imaginary, B real, B imaginary and q 4 is the
        /// latency offset.
        /// </summary>
        AlignBand[] mSlopeData = null;
   
        // Default Value.
        [NonSerialized] const double DEFAULT_ARB_LEVEL  = 0.4;
        /// <summary>
        /// Not a constant because Align replaces it with half the baseband filter tap count; it is
        /// the default latency in samples for the target responses, the synthesized QueryA fallback
        /// and mLatency.
        /// </summary>
        [NonSerialized] int DEFAULT_LATENCY  = 128;
        [NonSerialized] int[] m_rfFilters = { 66, 1122, 2050, 8580, 8332, 8448, 3106, 8200, 12305, 12801, 4099 };
        /// <summary>
        /// Added to DEFAULT_LATENCY for the stored latency on the receiver path, e.g. 128 + 34 =
        /// 162 samples, which is also the value InitializeProperties starts with.
        /// </summary>
        [NonSerialized] const int APEX_LATENCY_OFFSET = 34; // APEX receiver measured latency offset (empirically derived)
        [NonSerialized] const int PXA_LATENCY_OFFSET = 18; // Measured latency offset from PXA quad chirp

        // There is one temporary variable used to track the pxie receiver input level setting.
        [NonSerialized] double mRcvrInputLevel;
        /// <summary>
        /// Starting receiver input level in dB; Align and every residual frequency reset
        /// mRcvrInputLevel to it, and IqCapture raises mRcvrInputLevel by 2 after each digitizer
        /// overload.
        /// </summary>
        [NonSerialized] const double DEFAULT_RCVR_INPUT_LEVEL = -10.0;

        /// <summary>
        /// Input level passed to every analyzer capture; GetData also uses this same 10.0 as the
        /// base of its dB-to-linear conversion.
        /// </summary>
        [NonSerialized] const double DEFAULT_PXA_INPUT_LEVEL = 10.0;
        /// <summary>
        /// Source power used by ReceiverIqCapture when the RF channel is neither frozen nor taken
        /// from the default channel table.
        /// </summary>
        [NonSerialized] const double DEFAULT_SRC_OUTPUT_LEVEL = -10.0;
        /// <summary>
        /// Default LO in Hz, used by the options' Reset and as the default argument of QueryA and
        /// QueryB.
        /// </summary>
        [NonSerialized] const double DEFAULT_LO_FREQUENCY = 1325.0E6;
        [NonSerialized] const int DEFAULT_LO_FREQUENCY_BAND = 6;
        [NonSerialized] double mRcvrMixerLevel = 0.0;

        /// <summary>
        /// Created in Align only when UsePxaQuadChirp is set; PXAIqCapture reads it, so the
        /// analyzer capture path requires Align to have opened the session first.
        /// </summary>
        [NonSerialized] PXA m_PXA = null;

        // The Trigger Delay Offset is hardware dependent.
        [NonSerialized] double mTriggerDelayOffset = 0;
        [NonSerialized] string mLogPath = null;

        /// <summary>
        /// Searches receiver power settings by calling GetData; the search value is doubled into
        /// receiver.Power, so the range -20..20 spans -40 to 40.
        /// </summary>
        [NonSerialized] BinarySearch mBinSearch = null;


        /// <summary>
        /// Set at the start of Align and read by the helpers below, so calling one of them before
        /// Align finds it null.
        /// </summary>
        [NonSerialized] IfResponseAlignmentOptions m_RespOptions = null;

        /// <summary>
        /// Refreshed after each source.Apply in Align and SlopeAndOffset; ReceiverIqCapture passes
        /// it to the default channel lookup so the channel setting matches the mixer channel the
        /// source reported.
        /// </summary>
        [NonSerialized] bool mAlignC25MixerChannel = false;
        
		#endregion

		#region CalData Property

            /// <summary>
            /// Parameterless constructor; the field defaults come from InitializeProperties.
            /// </summary>
            public IfResponseCal() { }
            
            /// <summary>
            /// Defaults for a cal that has never been aligned: latency 128 + 34 = 162 samples, LO
            /// 1325 MHz and a 160 MHz valid bandwidth, with no response arrays, so QueryA and
            /// QueryB fall back to synthesized data.
            /// </summary>
            protected override void InitializeProperties()
            {
                Name         = "IfResponse";
                ID           = 0x6;
                Version      = 0x1;
                DataSource = CalDataSources.Default;
                TimeStamp    = DateTime.Now;
                DataSize     = 0;
                Temperature  = 0;
                mLatency      = DEFAULT_LATENCY + APEX_LATENCY_OFFSET;
                mClk200vs100 = 0;
                mLoFrequency = DEFAULT_LO_FREQUENCY;
                mValidBandwidth = 160.0E6;

            }

            #region AlignFrequencies

            /// <summary>
            /// Table of start, step and point count per band; for the first entry the points are
            /// 150.1, 168.36, 186.62 and 204.88 MHz, just below the next band's 205.1 MHz start.
            /// </summary>
            private FrequencyBand[] DefineFrequencyBands()
            {
                 FrequencyBand[] BandTable  = new FrequencyBand[]
                {
                    //start [Hz], step[Hz], numberFrequency
                    SetFreqBand(1.501e8, 1.826e7, 4),
                    SetFreqBand(2.051e8, 2.326e7, 4),
                    SetFreqBand(2.751e8, 3.160e7, 4),
                    SetFreqBand(3.701e8, 4.196e7, 6),
                    SetFreqBand(5.801e8, 2.830e7, 7),
                    SetFreqBand(7.501e8, 4.830e7, 7),
                    SetFreqBand(1.0401e9, 4.398e7, 16),
                    SetFreqBand(1.7001e9, 3.499e7, 21),
                    SetFreqBand(2.4001e9, 3.998e7, 16),
                    SetFreqBand(3.0001e9, 3.749e7, 41),
                    SetFreqBand(4.5001e9, 3.749e7, 41)
                };
                return (BandTable);
            }

            /// <summary>
            /// Fills one band's coverage; response stays null until residual data is stored in it.
            /// </summary>
            private FrequencyBand SetFreqBand(double start, double step, int n)
            {
                FrequencyBand bandData;
                bandData.freq.start = start;
                bandData.freq.step = step;
                bandData.freq.n = n;
                bandData.response = null;
                return (bandData);
            }

            #endregion

            protected override void InitializeAlignmentOptions()
			{AlignOptions = new IfResponseAlignmentOptions();}

            /// <summary>
            /// Recreates the search object, which is not serialized, and drops any cached m_dataSet
            /// so the tables are built from the current arrays.
            /// </summary>
            protected override void InitializeNonSerializedObjects()
            {
                // BinarySearch calls GetData with candidate values in -20..20; GetData answers Low
                // on a digitizer overload and High otherwise, including when a capture times out.
                mBinSearch = new BinarySearch(-20, 20, BinarySearchResult.High, new BinarySearch.GetResultDelegate(GetData), 2);
                m_dataSet = null;

            }

            protected override void InitializeOptionalFields()
            {
                
            }

            /// <summary>
            /// Serializes the whole object with the shared formatter; NonSerialized fields are left
            /// out of the bytes.
            /// </summary>
            internal override byte[] Serialize()
                {
                MemoryStream stream = new MemoryStream();
                ObjectFormatter.Serialize(stream, this);
                return stream.ToArray();
               }

            /// <summary>
            /// Restores a stored cal and converts older layouts: it derives mSlopeData from mSlope
            /// and widens single-array A/B data into one slot per _AlignBW value.
            /// </summary>
            internal static IfResponseCal Deserialize(byte[] buffer)
            {
                MemoryStream stream = new MemoryStream(buffer);
                IfResponseCal cal = BaseCal.ObjectFormatter.Deserialize(stream) as IfResponseCal;
                // Runs the base post-load step before the conversions below read the fields.
                cal.OnDeserialized();

                // Each mSlope index becomes its hardware band number, so mSlope must hold one
                // entry per hardware band in order; SoftwareBandNumber and AlignBandwidth are left
                // at their defaults.
                if (cal.mSlope != null)
                {
                    cal.mSlopeData = new AlignBand[cal.mSlope.Length];
                    for (int i = 0; i < cal.mSlope.Length; i++)
                    {
                        // assume all bands are there in order
                        cal.mSlopeData[i].HardwareBandNumber = i;
                        cal.mSlopeData[i].frequencyCoverage.startFrequency = cal.mSlope[i].freq.start;
                        cal.mSlopeData[i].frequencyCoverage.stepFrequency = cal.mSlope[i].freq.step;
                        cal.mSlopeData[i].frequencyCoverage.numberFrequency = cal.mSlope[i].freq.n;
                        // The response array is assigned, not copied, so later edits through
                        // mSlopeData also show up in mSlope.
                        cal.mSlopeData[i].alignData3Dim = cal.mSlope[i].response;
                    }
                    
                }

                // check if any of the aligned bandwidth is missing
                if ((cal.mIfResponseA == null && cal.mA != null) ||
                    (((cal != null) && (cal.mIfResponseA != null)) && (cal.mIfResponseA.Length < Enum.GetNames(typeof(_AlignBW)).Length)))
                {
                    // One slot per _AlignBW name; the four narrower slots start null, so queries
                    // at those bandwidths use the fallback arrays.
                    cal.mIfResponseA = new Complex[Enum.GetNames(typeof(_AlignBW)).Length][];
                    cal.mIfResponseA[(int)_AlignBW._12p5MHz] = null;
                    cal.mIfResponseA[(int)_AlignBW._25MHz] = null;
                    cal.mIfResponseA[(int)_AlignBW._50MHz] = null;
                    cal.mIfResponseA[(int)_AlignBW._100MHz] = null;
                    if (cal.mA != null)
                    {
                        // the non-align values were as the same as the align at 200MHz bandwidth 
                        cal.mIfResponseA[(int)_AlignBW._200MHz] = (Complex[])cal.mA.Clone();
                    }
                    else
                    {
                        cal.mIfResponseA[(int)_AlignBW._200MHz] = null;
                    }
                }
                // check if any of the aligned bandwidth is missing
                if ((cal.mIfResponseB == null && cal.mB != null) ||
                    (((cal != null) && (cal.mIfResponseB != null)) && (cal.mIfResponseB.Length < Enum.GetNames(typeof(_AlignBW)).Length)))
                {
                    // Same conversion for B; mB goes into the 200 MHz slot and a null slot makes
                    // QueryB return zero bins.
                    cal.mIfResponseB = new Complex[Enum.GetNames(typeof(_AlignBW)).Length][];
                    cal.mIfResponseB[(int)_AlignBW._12p5MHz] = null;
                    cal.mIfResponseB[(int)_AlignBW._25MHz] = null;
                    cal.mIfResponseB[(int)_AlignBW._50MHz] = null;
                    cal.mIfResponseB[(int)_AlignBW._100MHz] = null;
                    if (cal.mB != null)
                    {
                        // the non-align values were as the same as the align at 200MHz bandwidth 
                        cal.mIfResponseB[(int)_AlignBW._200MHz] = (Complex[])cal.mB.Clone();
                    }
                    else
                    {
                        cal.mIfResponseB[(int)_AlignBW._200MHz] = null;
                    }
                }
                // DEFAULT_LATENCY is NonSerialized, so it is set back to 128 here; the next Align
                // replaces it with half the filter tap count.
                cal.DEFAULT_LATENCY = 128;
                return cal;
            }

            /// <summary>
            /// Rebuilds the seven editable tables; each carries a TableNumber extended property (1
            /// and 2 for A and B, 3 to 6 for the four residual coefficient sets, 7 for latency
            /// offsets), which the Update methods match to find the backing array.
            /// </summary>
            protected override void GenerateTables()
            {
                base.GenerateTables();
                // Tables added by the base are removed so only the seven below remain.
                m_dataSet.Tables.Clear();

                #region Complex A Table
                DataTable complexA = m_dataSet.Tables.Add("Complex A");
                complexA.ExtendedProperties.Add("TableNumber", 1);
                // Without A data the table exists with no columns or rows, so every edit to it
                // fails the range checks in the Update methods.
                if (mIfResponseA != null)
                {
                    for (int b = 0; b < mIfResponseA.Length; b++)
                    {
                        // Columns come in Re/Im pairs, so bandwidth k occupies columns 2k and
                        // 2k+1; the Update methods reverse this with ColumnNumber / 2 and
                        // ColumnNumber % 2.
                        complexA.Columns.Add(String.Format("Re{0}", Enum.GetName(typeof(_AlignBW), b)), typeof(Double));
                        complexA.Columns.Add(String.Format("Im{0}", Enum.GetName(typeof(_AlignBW), b)), typeof(Double));
                    }

                    // The row count follows the 200 MHz array, or a single row when that slot is
                    // null; every other non-null array is read with the same row index.
                    int numCoefficientsBw4 = (mIfResponseA[(int)_AlignBW._200MHz] == null) ? 1 : mIfResponseA[(int)_AlignBW._200MHz].Length;
                    for (int i = 0; i < numCoefficientsBw4; i++)
                        {
              
                        object[] rowValues = new object[mIfResponseA.Length * 2];
                        for (int k = 0; k < mIfResponseA.Length; k++)
                        {
                            // A null bandwidth slot is shown as zeros in its two columns.
                            if (mIfResponseA[k] == null)
                            {
                                rowValues[2 * k] = 0.0;
                                rowValues[2 * k + 1] = 0.0;
                            }
                            else
                            {
                                rowValues[2 * k] = mIfResponseA[k][i].re;
                                rowValues[2 * k + 1] = mIfResponseA[k][i].im;
                            }
                        }  
                     
                        complexA.Rows.Add(rowValues);
                    }
                }
                #endregion

                #region Complex B Table
                DataTable complexB = m_dataSet.Tables.Add("Complex B");
                complexB.ExtendedProperties.Add("TableNumber", 2);
                if (mIfResponseB != null)
                {
                    for (int b = 0; b < mIfResponseB.Length; b++)
                    {
                        complexB.Columns.Add(String.Format("Re{0}", Enum.GetName(typeof(_AlignBW), b)), typeof(Double));
                        complexB.Columns.Add(String.Format("Im{0}", Enum.GetName(typeof(_AlignBW), b)), typeof(Double));
                    }
                    // Same row rule as table 1: the 200 MHz B array sets the row count.
                    int numCoefficientsBw4 = (mIfResponseB[(int)_AlignBW._200MHz] == null) ? 1 : mIfResponseB[(int)_AlignBW._200MHz].Length;
                    for (int i = 0; i < numCoefficientsBw4; i++)
                        {
                        object[] rowValues = new object[mIfResponseB.Length * 2];
                        for (int k = 0; k < mIfResponseB.Length; k++)
                        {
                            if (mIfResponseB[k] == null)
                            {
                                rowValues[2 * k] = 0.0;
                                rowValues[2 * k + 1] = 0.0;
                            }
                            else
                            {
                                rowValues[2 * k] = mIfResponseB[k][i].re;
                                rowValues[2 * k + 1] = mIfResponseB[k][i].im;
                            }
                        }  
                        complexB.Rows.Add(rowValues);
                    }
                }
                #endregion
                #region Slope Tables
                // Rows list every grid frequency of every band in band order; column 0 holds the
                // frequency and the rest hold coefficients, so a cell at column c maps to
                // coefficient c - 1.
                DataTable AslopeReal = m_dataSet.Tables.Add("Slope A Real");
                AslopeReal.ExtendedProperties.Add("TableNumber", 3);
                AslopeReal.Columns.Add("Frequency", typeof(double));
                if (mSlopeData != null)
                {
                    // The coefficient column count comes from the first frequency of the last
                    // band, so every filled row is expected to have at least that many
                    // coefficients.
                    for (int i = 1; i <= mSlopeData[mSlopeData.Length - 1].alignData3Dim[0][0].Length; i++)
                    {
                        AslopeReal.Columns.Add(String.Format("Areal{0}", i), typeof(double));
                    }
                    foreach (AlignBand band in mSlopeData)
                    {
                        for (int f = 0; f < band.frequencyCoverage.numberFrequency; f++)
                        {
                            object[] values = new object[band.alignData3Dim[0][f].Length + 1];
                            // Frequency of grid point f, e.g. start 1.0401 GHz, step 43.98 MHz and
                            // f = 2 give 1.12806 GHz.
                            values[0] = band.frequencyCoverage.startFrequency + band.frequencyCoverage.stepFrequency * f;
                            for (int i = 1; i <= band.alignData3Dim[0][f].Length; i++)
                                values[i] = band.alignData3Dim[0][f][i - 1];
                            AslopeReal.Rows.Add(values);
                        }
                    }
                }

                // Same layout as table 3, filled from alignData3Dim[1].
                DataTable AslopeImag = m_dataSet.Tables.Add("Slope A Imag");
                AslopeImag.ExtendedProperties.Add("TableNumber", 4);
                AslopeImag.Columns.Add("Frequency", typeof(double));
                if (mSlopeData != null)
                {
                    for (int i = 1; i <= mSlopeData[mSlopeData.Length - 1].alignData3Dim[1][0].Length; i++)
                    {
                        AslopeImag.Columns.Add(String.Format("Aimag{0}", i), typeof(double));
                    }
                    foreach (AlignBand band in mSlopeData)
                    {
                        for (int f = 0; f < band.frequencyCoverage.numberFrequency; f++)
                        {
                            object[] values = new object[band.alignData3Dim[1][f].Length + 1];
                            values[0] = band.frequencyCoverage.startFrequency + band.frequencyCoverage.stepFrequency * f;
                            for (int i = 1; i <= band.alignData3Dim[1][f].Length; i++)
                                values[i] = (double)(band.alignData3Dim[1][f][i - 1]);
                            AslopeImag.Rows.Add(values);
                        }
                    }
                }
                // Same layout, filled from alignData3Dim[2].
                DataTable BslopeReal = m_dataSet.Tables.Add("Slope B Real");
                BslopeReal.ExtendedProperties.Add("TableNumber", 5);
                BslopeReal.Columns.Add("Frequency", typeof(double));
                if (mSlopeData != null)
                {
                    for (int i = 1; i <= mSlopeData[mSlopeData.Length - 1].alignData3Dim[2][0].Length; i++)
                    {
                        BslopeReal.Columns.Add(String.Format("Breal{0}", i), typeof(double));
                    }
                    foreach (AlignBand band in mSlopeData)
                    {
                        for (int f = 0; f < band.frequencyCoverage.numberFrequency; f++)
                        {
                            object[] values = new object[band.alignData3Dim[2][f].Length + 1];
                            values[0] = band.frequencyCoverage.startFrequency + band.frequencyCoverage.stepFrequency * f;
                            for (int i = 1; i <= band.alignData3Dim[2][f].Length; i++)
                                values[i] = band.alignData3Dim[2][f][i - 1];
                            BslopeReal.Rows.Add(values);
                        }
                    }
                }
                // Same layout, filled from alignData3Dim[3].
                DataTable BslopeImag = m_dataSet.Tables.Add("Slope B Imag");
                BslopeImag.ExtendedProperties.Add("TableNumber", 6);
                BslopeImag.Columns.Add("Frequency", typeof(double));

                if (mSlopeData != null)
                {

                    for (int i = 1; i <= mSlopeData[mSlopeData.Length - 1].alignData3Dim[3][0].Length; i++)
                    {
                        BslopeImag.Columns.Add(String.Format("Bimag{0}", i), typeof(double));
                    }
                    foreach (AlignBand band in mSlopeData)
                    {
                        for (int f = 0; f < band.frequencyCoverage.numberFrequency; f++)
                        {
                            object[] values = new object[band.alignData3Dim[3][f].Length + 1];
                            values[0] = band.frequencyCoverage.startFrequency + band.frequencyCoverage.stepFrequency * f;
                            for (int i = 1; i <= band.alignData3Dim[3][f].Length; i++)
                                values[i] = band.alignData3Dim[3][f][i - 1];
                            BslopeImag.Rows.Add(values);
                        }
                    }
                }
                // Filled from alignData3Dim[4]; IfResidualResponse stores one value per frequency
                // there, so this table normally has a single LatencyOffset1 column.
                DataTable latencyoffset = m_dataSet.Tables.Add("Latency Offset");
                latencyoffset.ExtendedProperties.Add("TableNumber", 7);
                latencyoffset.Columns.Add("Frequency", typeof(double));
                if (mSlopeData != null)
                {
                    for (int i = 1; i <= mSlopeData[mSlopeData.Length - 1].alignData3Dim[4][0].Length; i++)
                    {
                        latencyoffset.Columns.Add(String.Format("LatencyOffset{0}", i), typeof(double));
                    }
                    foreach (AlignBand band in mSlopeData)
                    {
                        for (int f = 0; f < band.frequencyCoverage.numberFrequency; f++)
                        {
                            object[] values = new object[band.alignData3Dim[4][f].Length + 1];
                            values[0] = band.frequencyCoverage.startFrequency + band.frequencyCoverage.stepFrequency * f;
                            for (int i = 1; i <= band.alignData3Dim[4][f].Length; i++)
                                values[i] = band.alignData3Dim[4][f][i - 1];
                            latencyoffset.Rows.Add(values);
                        }
                    }
                }
                #endregion
            }
        
        //Handles user modifying the Cal DataSet
        protected override bool UpdateSingleValueFromTables(int tableNumber, int rowNumber, int ColumnNumber, double value)
            {
                // Writes one edited cell back into the arrays; returns true only when a table with
                // that TableNumber exists and the row and column fall inside it.
                bool inputIsValid = false;
                foreach (DataTable dt in m_dataSet.Tables)
                {
                    if (tableNumber == (int)(dt.ExtendedProperties["TableNumber"]))
                    {
                        // For A and B, column c maps to bandwidth c / 2, with even columns real
                        // and odd imaginary; e.g. column 5 edits the imaginary part of bandwidth
                        // index 2 at row r.
                        if (tableNumber == 1 || tableNumber == 2) //IF Response Table
                    {
                        Complex[][] refTable = null;
                        if (tableNumber == 1)
                        {
                            refTable = mIfResponseA;
                        }
                        else
                        {
                            refTable = mIfResponseB;
                        }

                        //if the data is valid, update the table
                        if (rowNumber < dt.Rows.Count && ColumnNumber < dt.Columns.Count)
                        {
                            int column = ColumnNumber % 2;
                            switch (column)
                            {
                                case 0:
                                    refTable[ColumnNumber / 2][rowNumber].re = value;
                                   break;
                                case 1:
                                    refTable[ColumnNumber / 2][rowNumber].im = value;
                                    break;
                            }
                           
                            inputIsValid = true;
                            // Leaves the table loop once the cell is stored.
                            break;
                        }

                    }

                        else if (rowNumber < dt.Rows.Count && ColumnNumber > 0 && ColumnNumber < dt.Columns.Count)
                        {
                            // get which frequency row 
                            int fNumber = rowNumber;

                            // rowNumber counts rows across all bands, so band sizes are subtracted
                            // until it falls inside one; e.g. with bands of 4, 4 and 6 points, row
                            // 9 becomes point 1 of the third band.
                            foreach (AlignBand band in mSlopeData)
                            {
                                if (fNumber >= band.frequencyCoverage.numberFrequency)
                                {
                                    fNumber -= band.frequencyCoverage.numberFrequency;
                                    continue;
                                }

                                // Table numbers 3 to 7 select alignData3Dim[0..4]; ColumnNumber -
                                // 1 skips the frequency column, which is why column 0 is rejected
                                // by the check above.
                                switch (tableNumber)
                                {
                                    case 3:
                                        //Areal coefficient
                                        band.alignData3Dim[0][fNumber][ColumnNumber - 1] = value;
                                        break;
                                    case 4:
                                        //Aimag coefficient
                                        band.alignData3Dim[1][fNumber][ColumnNumber - 1] = value;
                                        break;
                                    case 5:
                                        //Breal coefficient
                                        band.alignData3Dim[2][fNumber][ColumnNumber - 1] = value;
                                        break;
                                    case 6:
                                        //Bimag coefficient
                                        band.alignData3Dim[3][fNumber][ColumnNumber - 1] = value;
                                        break;
                                    case 7:
                                        //Latency coefficient
                                        band.alignData3Dim[4][fNumber][ColumnNumber - 1] = value;
                                        break;
                                }
                                // The write goes through the band's alignData3Dim array reference,
                                // so it reaches the data held in mSlopeData.
                                inputIsValid = true;
                                break;
                            }
                        }
                    }
                }
                return inputIsValid;
            }

        //Handles user modifying the Cal DataSet
        protected override bool UpdateSingleRowFromTables(int tableNumber, int rowNumber, object[] values)
        {
            // Replaces a whole row; each value must be a boxed double because entries are unboxed
            // with a (double) cast.
            bool inputIsValid = false;
            foreach (DataTable dt in m_dataSet.Tables)
            {
                if (tableNumber == (int)(dt.ExtendedProperties["TableNumber"]))
                {
                    if (tableNumber == 1 || tableNumber == 2) //IF Response Table
                    {
                        Complex[][] refTable = null;
                        if (tableNumber == 1)
                        {
                            refTable = mIfResponseA;
                        }
                        else
                        {
                            refTable = mIfResponseB;
                        }
                        //if the data is valid, update the table.
                        if (rowNumber < dt.Rows.Count && values.Length == dt.Columns.Count)
                        {
                            // For A and B the row needs one value per column, and entry i goes to
                            // bandwidth i / 2, real for even i and imaginary for odd i.
                            for (int i = 0; i < values.Length; i++)
                            {
                                if (i % 2 == 0)
                                {
                                    refTable[i / 2][rowNumber].re = (double)values[i];
                                }
                                else
                                {
                                    refTable[i / 2][rowNumber].im = (double)values[i];
                                }
                            }
                           
                            inputIsValid = true;
                             break;
                        }

                    }

                    else if (rowNumber < dt.Rows.Count && values.Length == dt.Columns.Count - 1)
                    {
                        // get which frequency row 
                        int fNumber = rowNumber;
                        // Same row-to-band walk as in UpdateSingleValueFromTables; here values
                        // omit the frequency column, so values.Length must be the column count
                        // minus one and values[i] becomes coefficient i.
                        foreach (AlignBand band in mSlopeData)
                        {
                            if (fNumber >= band.frequencyCoverage.numberFrequency)
                            {
                                fNumber -= band.frequencyCoverage.numberFrequency;
                                continue;
                            }
                            //determine which index 
                            int index = 0;
                            // Maps tables 3..7 to alignData3Dim index 0..4.
                            switch (tableNumber)
                                {
                                    case 3:
                                        index = 0;
                                        break;
                                    case 4:
                                        index  = 1;
                                        break;
                                    case 5:
                                        index = 2;
                                        break;
                                    case 6:
                                        index = 3;
                                        break;
                                    case 7:
                                        index = 4;
                                        break;

                                }
                            for (int i = 0; i < values.Length; i++)
                                {
                                    band.alignData3Dim[index][fNumber][i] = (double)values[i];
                                }
                                
                            inputIsValid = true;
                            break;
                        }
                    }
                }
            }
            return inputIsValid;
            }


        //Handles user modifying the Cal DataSet
        protected override bool UpdateSingleColumnFromTables(int tableNumber, int ColumnNumber, double[] values)
        {
            // Replaces one column; for A and B it needs one value per table row, for the residual
            // tables one value per grid frequency.
            bool inputIsValid = false;
            foreach (DataTable dt in m_dataSet.Tables)
            {
                if (tableNumber == (int)(dt.ExtendedProperties["TableNumber"]))
                {
                    if (tableNumber == 1 || tableNumber == 2) //IF Response Table
                    {
                        Complex[][] refTable = null;
                        if (tableNumber == 1)
                        {
                            refTable = mIfResponseA;
                        }
                        else
                        {
                            refTable = mIfResponseB;
                        }
                        
                        //if the data is valid, update the table.
                        if (ColumnNumber < dt.Columns.Count && values.Length == dt.Rows.Count)
                        {
                            // Column parity picks the real or imaginary part and ColumnNumber / 2
                            // picks the bandwidth, as in the single-cell update.
                            for (int i = 0; i < values.Length; i++)
                            {
                                int column = ColumnNumber % 2;
                                switch (column)
                                {
                                    case 0:
                                        refTable[ColumnNumber / 2][i].re = values[i];
                                        break;
                                    case 1:
                                        refTable[ColumnNumber / 2][i].im = values[i];
                                        break;
                                }
                            }
                            inputIsValid = true;
                            break;
                        }

                    }

                    else 
                    {
                        //count number of values accepted
                        
                        int numValues = 0;
                        // The expected length is counted from HardwareConstants' band definition
                        // rather than from mSlopeData, so both must describe the same number of
                        // grid points.
                        foreach (AlignBand band in HardwareConstants.DefineAlignmentFrequencyBands4IfResponse())
                        {
                            numValues += band.frequencyCoverage.numberFrequency;
                        }

                        if (ColumnNumber > 0 && ColumnNumber < dt.Columns.Count && values.Length == numValues)
                        {
                            // get which frequency row 
                            int bandCtr = 0;
                            int freqCtr = 0;
                            // numFreqBands bounds the loop below so values are never written past
                            // the last band.
                            int numFreqBands = mSlopeData.Length;
                            //determine which index 
                            int index = 0;
                            switch (tableNumber)
                            {
                                case 3:
                                    index = 0;
                                    break;
                                case 4:
                                    index = 1;
                                    break;
                                case 5:
                                    index = 2;
                                    break;
                                case 6:
                                    index = 3;
                                    break;
                                case 7:
                                    index = 4;
                                    break;

                            }

                            // Values are consumed in table row order with bandCtr and freqCtr
                            // advancing together; e.g. bands of 4 and 6 points send values[0..3]
                            // to band 0 and values[4..9] to band 1.
                            for (int i = 0; i < values.Length && bandCtr < numFreqBands; i++)
                            {
                               //+1 becaus first column always contains frequencey
                                mSlopeData[bandCtr].alignData3Dim[index][freqCtr][ColumnNumber - 1] = values[i];
                                if (++freqCtr == mSlopeData[bandCtr].frequencyCoverage.numberFrequency)
                                {
                                    freqCtr = 0;
                                    bandCtr++;
                                }
                            }
                            inputIsValid = true;
                            break;
                        }
                    }
                   
                    
                }
            }
            return inputIsValid;
        }

        /// <summary>
        /// Maps a frequency to its software band and then to the bandwidth used to align that band,
        /// which selects the slot in mIfResponseA and mIfResponseB.
        /// </summary>
        public _AlignBW QueryAlignBandwidth(double frequency)
        {
            return ((AlignDataCreateIFRespponseBase)HardwareConstants.IFResponseAlignDataCreator).QueryAlignBandwidth4IfResponse(HardwareConstants.QuerySWBand(frequency));
        }

            /// <summary>
            /// Returns a copy of the A array for the bandwidth covering loFrequency; without stored
            /// data it synthesizes 512 unit-magnitude bins with phase -2π·i·DEFAULT_LATENCY/512, a
            /// pure delay of DEFAULT_LATENCY samples, so with 128 the values cycle 1, -j, -1, j.
            /// </summary>
            public Complex[] QueryA(double loFrequency = DEFAULT_LO_FREQUENCY)
            {
                if ((mIfResponseA == null) || ((int)QueryAlignBandwidth(loFrequency) > mIfResponseA.Length) || (mIfResponseA[(int)QueryAlignBandwidth(loFrequency)] == null))
                {
                    //create empty chirp
                    int captureLength = 256;
                    Complex[] emptyChirp = new Complex[captureLength * 2];
                    for (int i = 0; i < captureLength * 2; i++)
                    {
                        double xval = -Math.PI * 2 * ((double)i)*DEFAULT_LATENCY/(captureLength * 2);
                        emptyChirp[i].re = Math.Cos(xval);
                        emptyChirp[i].im = Math.Sin(xval);
                    }
                    return (emptyChirp);
                }
                else
                {
                    // Clone keeps callers from changing the stored correction.
                    return (Complex[])mIfResponseA[(int)QueryAlignBandwidth(loFrequency)].Clone();
                }
            }

            /// <summary>
            /// Same slot lookup as QueryA; without data it returns 512 zero bins, i.e. no B term.
            /// </summary>
            public Complex[] QueryB(double loFrequency = DEFAULT_LO_FREQUENCY)
            {
                if ((mIfResponseB == null) || ((int)QueryAlignBandwidth(loFrequency) > mIfResponseB.Length) || (mIfResponseB[(int)QueryAlignBandwidth(loFrequency)] == null))
                {
                    return new Complex[256 * 2];
                }
                else
                {
                    return (Complex[])mIfResponseB[(int)QueryAlignBandwidth(loFrequency)].Clone();
                }
            }

            /// <summary>
            /// Stored latency in samples, returned as a double.
            /// </summary>
            public double QueryLatency()
            {
                return mLatency;
            }
         
            public double QueryClk200vs100()
            {
                return mClk200vs100;
            }

            public double QueryLoFrequency()
            {
                return mLoFrequency;
            }
        

            public int QueryAT3Index()
            {
                return mAT3index;
            }

            //	Interpolation Methods

            private enum QueryTypes
            {
                Areal = 0,
                Aimag = 1,
                Breal = 2,
                Bimag = 3,
            };

            /// <summary>
            /// Interpolates one coefficient set: bands below the first stored hardware band are
            /// raised to it, the entries for that hardware band are collected, the last sub-band
            /// starting at or below the frequency is chosen, the frequency is clamped into it, and
            /// each coefficient is interpolated across the stored frequencies.
            /// </summary>
            private double[] InterpolateCoefficients(
                int band,
                double frequency,
                QueryTypes q,	// Areal, Aimag, Breal, Bimag
                int order)	// Polynomial order.
            {
                if (band < mSlopeData[0].HardwareBandNumber)
                    band = mSlopeData[0].HardwareBandNumber;
                // Get band that consistes of the requested band and region
                List<AlignBand> alignDatabands = new List<AlignBand>();
                // The scan stops at the first larger hardware band number, so mSlopeData must be
                // sorted by hardware band and the requested band must appear in it for
                // alignDatabands to have an entry.
                for (int i = 0; i < mSlopeData.Count(); i++)
                {
                    if (mSlopeData[i].HardwareBandNumber == band)
                        alignDatabands.Add(mSlopeData[i]);
                    if (mSlopeData[i].HardwareBandNumber > band)
                        break;
                }

                
                AlignBand foundBand = new AlignBand();
                // A frequency below every sub-band start uses the first sub-band; otherwise the
                // search runs from the last sub-band down to the first whose start is not above
                // the frequency.
                if (frequency < alignDatabands.ElementAt(0).frequencyCoverage.startFrequency)
                {
                    foundBand = alignDatabands.ElementAt(0);
                }
                else
                {
                    for (int i = alignDatabands.Count - 1; i >= 0; i--)
                    {
                        if(frequency>= alignDatabands[i].frequencyCoverage.startFrequency)
                        {
                            foundBand = alignDatabands[i];
                            break;
                        }
                    }
                }

                double fMin = foundBand.frequencyCoverage.startFrequency;
                double fMax = foundBand.frequencyCoverage.startFrequency + (foundBand.frequencyCoverage.numberFrequency - 1) * foundBand.frequencyCoverage.stepFrequency;
                // Clamped into [start, start + (n - 1)·step], so the fractional index below stays
                // within 0..n - 1.
                frequency = Math.Max(Math.Min(frequency, fMax), fMin);
                // Convert the requested frequency from Hz to a floating pt offset
                //   into the array.
                double fIndex = (frequency - foundBand.frequencyCoverage.startFrequency) / foundBand.frequencyCoverage.stepFrequency;
                // The fractional grid position is (frequency - start) / step; e.g. start 1.0401
                // GHz, step 43.98 MHz and 1.1 GHz give 59.9 / 43.98 ≈ 1.362, between the second
                // and third stored points.
                double[] c;
                // A missing table or missing first row yields null, which the public queries turn
                // into their neutral defaults.
                if ((foundBand.alignData3Dim[(int)q] == null) ||
                                  (foundBand.alignData3Dim[(int)q][0] == null))
                    return null;
                int nSlope = foundBand.alignData3Dim[(int)q].Length;
                int nCoef = foundBand.alignData3Dim[(int)q][0].Length;
                double[] p = new double[nSlope];
                // The order is capped so a sub-band with one point uses order 0 and one with two
                // points at most order 1.
                int nOrder = Math.Min(order, nSlope - 1);	// Limit interpolating order
                c = new double[nCoef];

                for (int j =0; j<nCoef; j++)
                {
                    for(int i=0; i<nSlope; i++)
                    {
                        // p gathers coefficient j at every stored frequency, so interpolation runs
                        // along frequency for each coefficient separately.
                        p[i] = foundBand.alignData3Dim[(int)q][i][j];
                    }
                    c[j] = DspToolbox.Interpolate(p, fIndex, nOrder);
                }

                return (c);
            }

            /// <summary>
            /// Returns A real-part residual coefficients; {1.0} is the neutral result used when
            /// there is no slope data, when frequency equals mLoFrequency exactly, or when
            /// interpolation finds no data.
            /// </summary>
            public double[] QueryARealError(int band, double frequency)
            {
                // On Enter, Set Return value to  Null Compensation Array.
                double[] a = { 1.0 };
                if ((mSlopeData != null) && (frequency != mLoFrequency))
                {
                    // Compute Array using interpolation.
                    double[] ret = InterpolateCoefficients(band, frequency, QueryTypes.Areal, 1);
                    if (ret != null)
                        a = ret;
                }
                // On Exit, Return Array.
                return a;
            }

            // Return Imaginary Part of Compensation Waveform using Slope Data.
            public double[] QueryAImagError(int band, double frequency)
            {
                // The neutral imaginary result is a single zero, returned in the same three cases
                // as in QueryARealError.
                double[] ret = new double[1];
                if ((mSlopeData != null) && (frequency != mLoFrequency))
                {
                    // Compute Array using interpolation.
                    double[] interpolated =
                        InterpolateCoefficients(band, frequency, QueryTypes.Aimag, 1);
                    if (interpolated != null)
                        ret = interpolated;
                }
                // On Exit, Return Array.
                return ret;
            }

            /// <summary>
            /// B real part; its neutral result is a single zero rather than the 1.0 used for A
            /// real.
            /// </summary>
            public double[] QueryBRealError(int band, double frequency)
            {
                double[] ret = new double[1];
                if ((mSlopeData != null) && (frequency != mLoFrequency))
                {
                    // Compute Array using interpolation.
                    double[] interpolated =
                        InterpolateCoefficients(band, frequency, QueryTypes.Breal, 1);
                    if (interpolated != null)
                        ret = interpolated;
                }
                // On Exit, Return Array.
                return ret;
            }

            // Return Imaginary Part of Compensation Waveform using Slope Data.
            public double[] QueryBImagError(int band, double frequency)
            {
                // B imaginary part, with a single zero as the neutral result.
                double[] ret = new double[1];
                if ((mSlopeData != null) && (frequency != mLoFrequency))
                {
                    // Compute Array using interpolation.
                    double[] interpolated =
                        InterpolateCoefficients(band, frequency, QueryTypes.Bimag, 1);
                    if (interpolated != null)
                        ret = interpolated;
                }
                // On Exit, Return Array.
                return ret;
            }

            /// <summary>
            /// Returns the interpolated latency offset using the same band and sub-band selection
            /// and clamping as InterpolateCoefficients, but only value 0 of each table-4 row and
            /// order at most 1; the result is 0 with no slope data or at exactly mLoFrequency.
            /// </summary>
            public double QueryLatencyOffset(int band, double frequency)
            {
                double ret = 0;
                if ((mSlopeData != null) && (frequency != mLoFrequency))
                {
                    if (band < mSlopeData.ElementAt(0).HardwareBandNumber)
                        band = mSlopeData.ElementAt(0).HardwareBandNumber;
                    // Get band that consistes of the requested band and region
                    List<AlignBand> alignDatabands = new List<AlignBand>();
                    for (int i = 0; i < mSlopeData.Count(); i++)
                    {
                        if (mSlopeData[i].HardwareBandNumber == band)
                            alignDatabands.Add(mSlopeData[i]);
                        if (mSlopeData[i].HardwareBandNumber > band)
                            break;
                    }


                    AlignBand foundBand = new AlignBand();
                    if (frequency < alignDatabands.ElementAt(0).frequencyCoverage.startFrequency)
                    {
                        foundBand = alignDatabands.ElementAt(0);
                    }
                    else
                    {
                        for (int i = alignDatabands.Count - 1; i >= 0; i--)
                        {
                            if (frequency >= alignDatabands[i].frequencyCoverage.startFrequency)
                            {
                                foundBand = alignDatabands[i];
                                break;
                            }
                        }
                    }

                    double fMin = foundBand.frequencyCoverage.startFrequency;
                    double fMax = foundBand.frequencyCoverage.startFrequency + (foundBand.frequencyCoverage.numberFrequency - 1) * foundBand.frequencyCoverage.stepFrequency;
                    frequency = Math.Max(Math.Min(frequency, fMax), fMin);
                    // Convert the requested frequency from Hz to a floating pt offset
                    //   into the array.
                    double fIndex = (frequency - foundBand.frequencyCoverage.startFrequency) / foundBand.frequencyCoverage.stepFrequency;
                    
                    // These bounds keep the index within 0..n after the frequency clamp above.
                    if (fIndex < 0.0)
                        fIndex = 0.0;

                    int nFreq = foundBand.frequencyCoverage.numberFrequency;
                    if (fIndex > nFreq)
                        fIndex = nFreq;

                    int nSlope = foundBand.alignData3Dim[1].Length;
                    double[] p = new double[nSlope];
                    int nOrder = Math.Min(1, nSlope - 1);	// Limit interpolating order
                    
                    // Query the latency offset
                    for (int i = 0; i < nSlope; i++)
                    {
                        // Only the first value of each latency row is read, matching the single
                        // value IfResidualResponse stores there.
                        p[i] = foundBand.alignData3Dim[4][i][0];
                    }
                    ret = DspToolbox.Interpolate(p, fIndex, nOrder); 
                }
                // On Exit, Return Array.
                return ret;
           }

		//	Properties

            public double QueryValidBandwidth()
            {
               return mValidBandwidth;
            }

            /// <summary>
            /// Returns the first band whose last grid frequency is at or above frequency, or the
            /// last band when none is; e.g. bands ending at 204.88 and 274.88 MHz put 250 MHz in
            /// band 1, and anything above the final band's end goes to the last index.
            /// </summary>
            private int QueryBand(double frequency, AlignBand[] sourceBands)
            {
                int i = 0;
                while (i < sourceBands.Length)
                {
                    if (sourceBands[i].frequencyCoverage.startFrequency + (sourceBands[i].frequencyCoverage.numberFrequency - 1) * sourceBands[i].frequencyCoverage.stepFrequency >= frequency)
                        break;
                    i++;
                }

                if (i >= sourceBands.Length)
                    i = sourceBands.Length - 1;

                return (i);
            }

            /// <summary>
            /// Looks for a grid point equal to frequency; with no match the band and frequency
            /// indices stay -1, which GetFrequencyList uses to fall back to measuring a whole band.
            /// </summary>
            private AlignmentFrequency QueryIntegerFrequency(double frequency)
            {
                // different from QueryBand in the way that it find a specific frequency
                AlignBand[] tmpAlignBands = HardwareConstants.DefineAlignmentFrequencyBands4IfResponse(false);
                // frequencyAlignBW starts at _200MHz; GetFrequencyList replaces it with the
                // bandwidth of the matched band's software band.
                AlignmentFrequency alignFrequency = new AlignmentFrequency() {  frequencyBandIndex=-1, frequencyIndex=-1,  frequencyValue=0.0, frequencyAlignBW = _AlignBW._200MHz};

                for (int i = 0; i < tmpAlignBands.Length; i++)
                {
                    AlignBand tmpband = tmpAlignBands[i];
                    for (int j = 0; j < tmpband.frequencyCoverage.numberFrequency; j++)
                    {
                        // Exact double comparison, so a requested frequency matches only if it
                        // equals the same start + j·step product.
                        if (frequency == tmpband.frequencyCoverage.startFrequency + j * tmpband.frequencyCoverage.stepFrequency)
                        {
                            alignFrequency.frequencyBandIndex = i;
                            alignFrequency.frequencySoftwareBand = tmpband.SoftwareBandNumber;
                            alignFrequency.frequencyIndex = j;
                            alignFrequency.frequencyValue = tmpband.frequencyCoverage.startFrequency + j * tmpband.frequencyCoverage.stepFrequency;
                            // break leaves only the inner loop; later bands are still scanned and
                            // a later exact match overwrites this one.
                            break;
                        }
                    }
                }
                return (alignFrequency);
            }

            //To check Loss/Gain due to ATT3/4
            public eOutputChannel QueryLoFrequencyChannel()
            {
                // The channel comes from the default table at the stored LO frequency; AMP7
                // cleared maps to the low output channel.
                ATTDefaultSettings loFreqCh = TxDefaultChannel.QueryChannelSetting(mLoFrequency);

                if (!loFreqCh.AMP7)
                    return eOutputChannel.Low;
                else
                    return eOutputChannel.High;

            }

            //To check Loss/Gain due to ATT3/4
            public int QueryLoFrequencyTotalATT()
            {
                // Sums the bypass attenuation settings at the stored LO, counting Att3x only when
                // AMP7 is cleared; e.g. Att1 6, Att2 0, Att5 10, Att6 0 and Att3x 3 give 19 with
                // AMP7 cleared and 16 with it set, and 33 is returned when no setting is found.
                ATTDefaultSettings loFreqCh = TxDefaultChannel.QueryChannelSetting(mLoFrequency);

                if (loFreqCh != null)
                {
                    int ret = loFreqCh.Att1_Bypass + loFreqCh.Att2_Bypass + loFreqCh.Att5_Bypass + loFreqCh.Att6_Bypass +
                              ((!loFreqCh.AMP7) ? loFreqCh.Att3x_Bypass : 0);
                    return ret;
                }
                return 33;
            }

            //To check Loss/Gain due to ATT3/4
            public int QueryLoFrequencyATT6()
            {
                // Att6 bypass setting from the default channel table at the stored LO frequency.
                ATTDefaultSettings loFreqCh = TxDefaultChannel.QueryChannelSetting(mLoFrequency);

                return loFreqCh.Att6_Bypass;
            }

        #endregion

		//	Alignments

            #region Automation_Alignment

            // Interface method called by the AlignMgr.
            [AlignmentMethod("IfResponse", 7u)]
            [System.Reflection.Obfuscation(Exclude = true)]
            public void Align(AlignMgr exec, object[] resources, AlignmentOptionsBase options, AlignDoneStatusEventArgs eventArgs)
            {
                // Alignment entry point: it resolves the options, configures the source and the
                // receiver or analyzer, and then either clears stored data, runs a flatness
                // validation, or measures new A/B arrays and optional residual data and commits
                // them unless cancelled.
                m_RespOptions = options as IfResponseAlignmentOptions;
                if (m_RespOptions == null)
                    m_RespOptions = new IfResponseAlignmentOptions(); //load default
              
                ReceiverModule receiver = (ReceiverModule)resources[(int)eAlignresources.Receiver];
                SourceModule source = (SourceModule)resources[(int)eAlignresources.Source];
                BBG_SubModule baseband = source.BBG;
                ModulatorSubModule modulator = source.Modulator;
                // Latency in samples is half the baseband filter tap count, e.g. 256 taps give
                // 128.
                DEFAULT_LATENCY = baseband.FilterTaps / 2;

                int latency = DEFAULT_LATENCY;
                int port = 0;
                // rm = -1 and port = 0 mean no VISA session is open; the finally block closes only
                // the handles that moved off these values.
                int rm = -1;

                mRcvrInputLevel = DEFAULT_RCVR_INPUT_LEVEL;

                SourceFrequencySetting backupSetting = new SourceFrequencySetting();
                AlignBand[] slopeData = null;
                Complex[][] ifresponseA = null;
                Complex[][] ifresponseB = null;


                exec.UpdateDataTab(this, StatusMessageFilterLevels.DataAndResults, "IfResponse Begin.");

                try
                {
                    // Clearing sets every existing A bin to 1 + 0j and every B bin to 0 without
                    // changing sizes or touching hardware, then returns; the finally block still
                    // reports progress.
                    if (m_RespOptions.ClearAlignDatainMemory)
                    {
                        if (mIfResponseA != null)
                        {
                            foreach (Complex[] ifresponseData in mIfResponseA)
                            {
                                if (ifresponseData == null)
                                    continue;
                                for (int i = 0; i < ifresponseData.Length; i++)
                                {
                                    ifresponseData[i] = new Complex(1.0, 0.0);
                                }
                            }
                        }

                        if (mIfResponseB != null)
                        {
                            foreach (Complex[] ifresponseData in mIfResponseB)
                            {
                                if (ifresponseData == null)
                                    continue;
                                for (int i = 0; i < ifresponseData.Length; i++)
                                {
                                    ifresponseData[i] = new Complex(0.0, 0.0);
                                }
                            }
                    }
                        exec.UpdateDataTab(this, StatusMessageFilterLevels.DataAndResults, "IfResponse Option \"ClearAlignDatainMemory\" Done.");

                        exec.ReportProgress(100);

                        return;
                    }

                    exec.UpdateDataTab(this, StatusMessageFilterLevels.DataAndResults, "IfResponse TRx Setting Backup.");
                    //Get the Source Frequency Setting
                    BaseCalUtil.BackupSourceFrequencySetting(this, source, ref backupSetting);

                    exec.UpdateDataTab(this, StatusMessageFilterLevels.DataAndResults, "IfResponse Preparation for Tx / Rx / PXA");
                    // Compute Chirp Length / Sample Rate / Measure Bandwidth.
                    const int aveDefault = 1024;
                    // ArbLevel below 0.05 is raised to 0.05 in the options object itself, so the
                    // change is visible to the caller.
                    if (m_RespOptions.ArbLevel < 0.05)
                        m_RespOptions.ArbLevel = 0.05;

                    // 1000 averages with the analyzer, 1024 with the receiver.
                    int averages = (m_RespOptions.UsePxaQuadChirp == true) ? (aveDefault - 24) : aveDefault;

                    const double sampleRateDefault = 200.0E6;
                    // The receiver path runs just below 200 MHz: 200e6·(1 - 1/(1024·2048)) ≈
                    // 199,999,904.6 Hz, while the analyzer path uses exactly 200 MHz.
                    double sampleRate = (m_RespOptions.UsePxaQuadChirp == true) ? sampleRateDefault : sampleRateDefault * (1.0 - 1.0 / (averages * 2048));
                   
                    // -1 means no single residual frequency was chosen, so the source's current
                    // frequency is used.
                    if (m_RespOptions.SingleFrequency4ResidualError == -1)
                        m_RespOptions.SingleFrequency4ResidualError = backupSetting.Frequency;

                    if (!m_RespOptions.UsePxaQuadChirp)
                    {
                        if (m_RespOptions.RFIOPort4Rx < 1 || m_RespOptions.RFIOPort4Rx > 4)
                        {
                            m_RespOptions.RFIOPort = (int)0;
                        }
                    }

                    // open pxa and configure pxa
                    if (m_RespOptions.UsePxaQuadChirp)
                    {
                        // Attribute flag for viOpen, 0 here.
                        int viAttrUsed = 0; //VI_FALSE = 0, VI_TRUE = 1

                        //  Open the Default Resource Manager
                        int status = AgVisa32.viOpenDefaultRM(out rm);
                        // The instrument session is opened only if the default resource manager
                        // opened; any non-zero status ends the alignment with an exception that
                        // the catch block reports.
                        if (status == 0)
                            //  Last Param: Reserved for future use. Must be zero.
                            status = AgVisa32.viOpen(rm, m_RespOptions.PxaAddress, 0, viAttrUsed, out port);
                        if (status != 0)
                            throw new Exception("No PXA detected or invalid PXA VISA address.");

                        // Initialize PXA
                        m_PXA = new PXA(port, 20000);
                        // Selects the basic mode and the waveform measurement unless the
                        // configuration query already reports it, then presets the system before
                        // any capture.
                        m_PXA.SendCommand(":INST:SEL BASIC");

                        // Select wideband IF path
                        m_PXA.SendCommand(":CONF?");
                        if (m_PXA.ReadResponse().StartsWith("WAV") == false)
                            m_PXA.SendCommand(":CONF:WAV");
                        
                        m_PXA.SendCommand(":SYSTem:PRESet");
                        exec.UpdateDataTab(this, StatusMessageFilterLevels.Verbose, "PXA Initialization.");
                    }

                    // configure PXIe Receiver if no PXA is available
                    else
                    {

                        // The receiver path needs a receiver; a null one ends the alignment
                        // through the catch block.
                        if (receiver == null)
                            throw new Exception("No PXIe receiver detected.");
                        receiver.Reset();
                        receiver.UseShiftIF = false;
                        // Clears the receiver power search state before a new run.
                        mBinSearch.Reset();
                    }

                    // configure Source
                    // reset if not freeze
                    if (m_RespOptions.SourceRFChannelFreeze == false)
                        source.Reset();

                    // Source Setting
                    source.Frequency = m_RespOptions.LoFrequency;
                    // The RF channel is locked when frozen or when the default channel table
                    // drives the RF path, and unlocked otherwise.
                    if (m_RespOptions.SourceRFChannelFreeze == true || m_RespOptions.SourceRFChannelDefault == true)
                        source.RfChannelLock = true;
                    else
                        source.RfChannelLock = false;

                    //Measure and Validate
                    if (m_RespOptions.Validate == true)
                        {

                        // Validation measures the present correction instead of creating one: all
                        // corrections are enabled, the verification runs over
                        // GetValidateFrequencies, and its status becomes the result while stored
                        // data stays unchanged.
                        TxIFFlatnessVerification IFResp = new TxIFFlatnessVerification(receiver, source);
                        IFResp.ArbDirectory = "Modules.Cal.FactoryDrivers.";
                        IFResp.Plot = true;
							//Reporter Object is here
                        AlignmentReporter.ReporterArg rptArg = new AlignmentReporter.ReporterArg();
                        rptArg.Execor = exec;
                        rptArg.thiscal = this;
                        IFResp.Reporter = new AlignmentReporter(rptArg);
                        
                        if (m_RespOptions.UsePxaQuadChirp)
                            {
                            IFResp.UsePXA = true;
                            IFResp.PXA = m_PXA;
                        }
                        else
                        {

                            // Thresholds are set only for the receiver path; Quick uses 1.0 and
                            // 40, other modes 1.5 and 30.
                            if ((ValidationModes)(int)m_RespOptions.ValidationMode == ValidationModes.Quick)
                            {
                                IFResp.IFTestSignalThreshold = 1.0;
                                IFResp.IFTestImageThreshold = 40;
                            }
                            else
                            {
                                IFResp.IFTestSignalThreshold = 1.5;
                                IFResp.IFTestImageThreshold = 30;
                            }
                        }

                        if (m_RespOptions.IFFlatnessValidateSave)
                        {
                            GetFileNameWithLocalPath validatePathNameCreator = new GetFileNameWithLocalPath();

                            // Results are saved as csv files under a directory built from the
                            // module, the measurement path in use and the receiver temperature.
                            validatePathNameCreator.DirectoryCreator = new AlignmentDataSaverDirectoryCreator(source.TransceiverModule, true, "IFResp",  (m_RespOptions.UsePxaQuadChirp == true) ? "PXA" : "IR", true, receiver.Temperature);
                            validatePathNameCreator.SufixName = "csv";

                            IFResp.Pather = validatePathNameCreator;

                        }

                        IFResp.UseDefaultChannelSetting = m_RespOptions.SourceRFChannelDefault;
                        IFResp.SaveResult = m_RespOptions.IFFlatnessValidateSave;

                        source.RfChannelLock = false;
                        
                        source.EnableCalFilter = true;
                        source.UseOnly1TapIqMapCal = false;
                        source.UseIQMapCalOffsetCorrection = true;
                        baseband.UseRfOutputCorrections = true;
                        source.UseIfCorrection = true;
                        source.UseResidualErrorCorrection = true;
                        source.Apply();

                        #region Receiver Setting

                        receiver.Reset();
                        receiver.UseShiftIF = false;
                        receiver.Apply();

                        SetRFIOPort(source, receiver, (int)m_RespOptions.RFIOPort, (int)m_RespOptions.RFIOPort4Rx,
                            m_RespOptions.SourceRFChannelFreeze);

                        #endregion

                        //Get Validation Frequency Data
                        List<AlignmentFrequency> FrequencyList = null;
                        // The list passed in is replaced, so null is acceptable here.
                        FrequencyList = GetValidateFrequencies(FrequencyList, source);

                        IFResp.WithCalculationResult = m_RespOptions.IFFlatnessValidateVerboseInfor;
                        IFResp.FlatnessTest(FrequencyList);
                        eventArgs.Status = IFResp.IFFlatnessTestStatus;

                        if (port != 0)
                            AgVisa32.viClose(port);
                        if (rm != -1)
                            AgVisa32.viClose(rm);
                        return;

                    }

                    // Configure Modulation/Tx
                    exec.UpdateDataTab(this, StatusMessageFilterLevels.Verbose, "Tx Configuration.");
                    source.OutputEnabled = true;

                    // The clock is switched to external and checked again; if it still is not
                    // external the alignment fails.
                    if (source.BBG.ClockSource != ClockSources.External)
                        source.BBG.SetClockSource(ClockSources.External);
                    if (source.BBG.ClockSource != ClockSources.External)
                        throw new HardwareInitializationException("BBG fail to lock to external reference!");

                    // Either modulator VCO reporting unlocked stops the alignment.
                    if (source.Modulator.VCOCntrl.Vco1.UnLocked || source.Modulator.VCOCntrl.Vco2.UnLocked)
                        throw new HardwareInitializationException("Modulator DLL unlocked!");
                    
                    source.Apply();
                    // Read after Apply so it reflects the channel the source settled on.
                    mAlignC25MixerChannel = source.IsUsingC25MixerChannel;

                    // Prepare Tx Wfm
                    exec.UpdateDataTab(this, StatusMessageFilterLevels.Verbose, "Tx's Arb Configuration.");
                    ModulatorSettings modArgs;

                    modArgs.ArbLevel = m_RespOptions.ArbLevel;
                    modArgs.ChirpLength = 512; // must be greater than RF filter length (which can be changed) and power of 2.
                    modArgs.CaptureLength = 2048; // must be greater than chirp length and power of 2.
                    modArgs.LoFrequency = m_RespOptions.LoFrequency;
                    modArgs.SampleRate = sampleRate;
                    modArgs.Validate = m_RespOptions.Validate;
                    modArgs.Averages = averages;
                    modArgs.Latency = latency;

                    // generate chirpsignal
                    int delay = 0;
                    // 2048-sample reference chirp; with ChirpLength 512 against CaptureLength 2048
                    // the helpers keep every fourth bin.
                    Complex[] chirpSignal = ChirpUtil.Chirp(4, ref delay, captureLength: 2048);
                    TxAlignUitl.SetupForChirpMeas(source, m_RespOptions.ArbLevel, m_RespOptions.UsePxaQuadChirp, sampleRate, _AlignBW._200MHz, chirpSignal);

                    // Kept for the residual pass, which reuses this chirp, latency, averaging
                    // count and sample rate at every grid frequency.
                    ResidualSettings ifResp;
                    ifResp.Latency = latency;
                    ifResp.RefChirpSignal = (Complex[])chirpSignal.Clone();
                    ifResp.Averages = averages;
                    ifResp.SampleRate = sampleRate;

                    exec.UpdateDataTab(this, StatusMessageFilterLevels.Verbose, "Compensation Data Initial.");
                    // The slope grid (quick or complete) decides which bandwidths get A/B arrays
                    // and is later filled by SlopeAndOffset.
                    slopeData = CreateSlopeData((ValidationModes)(int)m_RespOptions.ValidationMode);
                    ifresponseA = CreateIfResponseData(slopeData, modArgs.ChirpLength);
                    ifresponseB = CreateIfResponseData(slopeData, modArgs.ChirpLength);

                    // Fills ifresponseA and ifresponseB in place; bandwidth slots left null stay
                    // null.
                    IfResponseAlignment(exec, resources, modArgs, (Complex[])chirpSignal.Clone(), ref ifresponseA, ref ifresponseB);

                    #region Slope


                    // Extract Slope.
                    if (!m_RespOptions.Validate )
                    {
                        exec.UpdateDataTab(this, StatusMessageFilterLevels.DataAndResults, "IfResponse Compensation Data Assignment.");
                        #region Compute Larger Ifresponse Arrays.

                        // Snapshot of every member committed below, restored if the run is
                        // cancelled.
                        Complex[][] mIfResponseATMP = mIfResponseA;
                        Complex[][] mIfResponseBTMP = mIfResponseB;
                        int mLatencyTMP = mLatency;
                        double mClk200vs100TMP = mClk200vs100;
                        double mLoFrequencyTMP = mLoFrequency;
                        int mAT3indexTMP = mAT3index;
                        double mValidBandwidthTMP = mValidBandwidth;
                        AlignBand[] mSlopeDataTMP = mSlopeData;
                       
                        // New values are committed before the residual pass, which reads
                        // mValidBandwidth in PolyFitRealImagTool while it runs.
                        mIfResponseA = ifresponseA;
                        mIfResponseB = ifresponseB;
                        mLoFrequency = m_RespOptions.LoFrequency;
                        mValidBandwidth = (m_RespOptions.UsePxaQuadChirp == true) ? 156.0E6 : 160.0E6;

                        // Clk200vs100 is read after the sync reference is initialized again.
                        baseband.InitializeSyncRef10(false);
                        mClk200vs100 = baseband.Clk200vs100;

                        // Stored latency adds 36 samples on the analyzer path and 34 on the
                        // receiver path, e.g. 164 or 162 with a default latency of 128.
                        if (m_RespOptions.UsePxaQuadChirp)
                            mLatency = DEFAULT_LATENCY + 36;
                        else
                            mLatency = DEFAULT_LATENCY + APEX_LATENCY_OFFSET;

                        #endregion

                        if (m_RespOptions.ComputeResidualError == true)
                        {
                            exec.UpdateDataTab(this, StatusMessageFilterLevels.DataAndResults, "IfResponse Residual Alignment.");
                            // this is the tough part. Measuring Residuals
                            SlopeAndOffset(exec, resources, m_RespOptions, eventArgs, ifResp, ref slopeData);
                            // slopeData was filled in place by SlopeAndOffset and now becomes the
                            // stored residual data.
                            mSlopeData = slopeData;
                        }
                        else
                        {
                            // Without residual data the residual queries return their neutral
                            // values.
                            mSlopeData = null;
                        }


                        // Metadata and the baseband recomputation happen only for a completed run;
                        // a cancel restores the snapshot and reports Cancel.
                        if (!exec.CancellationPending)
                        {
                            DataSource = CalDataSources.Align;
                            TimeStamp = DateTime.Now;
                            Temperature = source.Temperature;
                            // Asks the baseband to compute all cal filter terms on the following
                            // Apply.
                            baseband.CalFilterComputeAllTerms = true;
                            baseband.Apply();
                            exec.UpdateDataTab(this, StatusMessageFilterLevels.PassFail, "IfResponse Successful.");
                        }
                        else
                        {

                            mIfResponseA = mIfResponseATMP;
                            mIfResponseB = mIfResponseBTMP;
                            mLatency = mLatencyTMP;
                            mClk200vs100 = mClk200vs100TMP;
                            mLoFrequency = mLoFrequencyTMP;
                            mAT3index = mAT3indexTMP;
                            mValidBandwidth = mValidBandwidthTMP;
                            mSlopeData = mSlopeDataTMP;
                            eventArgs.Status = AlignDoneStatusEnum.Cancel;

                        }
                    }
                    #endregion
                }
                catch (Exception e)
                {
                    // Any exception is logged and reported as Error.
                    exec.UpdateDataTab(this, StatusMessageFilterLevels.Off, String.Format("Alignment error! errormessage is {0}", e.Message));
                    eventArgs.Status = AlignDoneStatusEnum.Error;
                }
                finally
                {
                    // Progress ends at 100 and any opened VISA handles are closed on every exit
                    // from the try block.
                    exec.ReportProgress(100);
                    if (port != 0)
                        AgVisa32.viClose(port);
                    if (rm != -1)
                        AgVisa32.viClose(rm);
                }
            }
            #endregion


        #region IfResponse
        #region Validate Overlapped Freqs



        /// <summary>
        /// With residual alignment the whole grid (quick or complete) becomes the validation list;
        /// otherwise only the LO frequency is checked.
        /// </summary>
        private List<AlignmentFrequency> GetValidateFrequencies(List<AlignmentFrequency> FrequencyList, SourceModule source)
        {
            AlignBand[] slopeData = CreateSlopeData((ValidationModes)(int)m_RespOptions.ValidationMode);

            if (m_RespOptions.ComputeResidualError)
            {
                List<AlignmentFrequency> frequencies = GetFrequencyList(slopeData);
                FrequencyList = ReorganizeValidateFrequencies(frequencies, source);
            }
            else
            {
                FrequencyList = new List<AlignmentFrequency>(1);
                FrequencyList.Add(new AlignmentFrequency(-1,(int)source.Modulator.HWModulator.QuerySWBand(m_RespOptions.LoFrequency), -1, m_RespOptions.LoFrequency, QueryAlignBandwidth(m_RespOptions.LoFrequency)));
            }

            return FrequencyList;
        }

        /// <summary>
        /// Builds the validation list: either every grid point plus a midpoint between neighbours
        /// in the same software band, or only the grid points, leaving out frequencies the
        /// modulator reports as skipped; the LO is added when missing.
        /// </summary>
        private List<AlignmentFrequency> ReorganizeValidateFrequencies(List<AlignmentFrequency> frequencyPoints, SourceModule source)
        {
            List<AlignmentFrequency> freqList = null;
            if (!m_RespOptions.IFFlatnessValidateOnlyAlignFrequencies)
            {
                //Add a seam frequency between bands
                freqList = new List<AlignmentFrequency>();
                // frequencyPoints must have at least one entry; the first is taken as it is.
                freqList.Add(frequencyPoints[0]);
                for (int i = 1; i < frequencyPoints.Count; i++)
                {
                    if (source.Modulator.HWModulator.IsSkippedBand(frequencyPoints[i].frequencyValue))
                        continue;

                    // Midpoint example: 1.0401 GHz and 1.08408 GHz in one software band add
                    // 1.06209 GHz between them, with -1 indices since it is not on the grid.
                    if ((frequencyPoints[i].frequencySoftwareBand == frequencyPoints[i - 1].frequencySoftwareBand) &&
                        (frequencyPoints[i].frequencyValue != frequencyPoints[i - 1].frequencyValue) && 
                        !source.Modulator.HWModulator.IsSkippedBand(frequencyPoints[i-1].frequencyValue))  // seam point
                    {
                        freqList.Add(new AlignmentFrequency(-1, frequencyPoints[i].frequencySoftwareBand, -1, 
                                   (frequencyPoints[i].frequencyValue + frequencyPoints[i - 1].frequencyValue) * 0.5, frequencyPoints[i].frequencyAlignBW));
                        freqList.Add(frequencyPoints[i]);
                    }
                    else
                    {
                        // Across a software-band change a repeated frequency, such as a shared
                        // band edge, is added only once.
                        if (freqList.Last().frequencyValue != frequencyPoints[i].frequencyValue)
                            freqList.Add(frequencyPoints[i]);
                          }
                }
            }
            else
            {
                //Filter out frequency bands to skip
                freqList = new List<AlignmentFrequency>();
                foreach (AlignmentFrequency freqPoint in frequencyPoints)
                {
                    if (source.Modulator.HWModulator.IsSkippedBand(freqPoint.frequencyValue))
                        continue;
                    freqList.Add(freqPoint);
                }
            }

            // add lo frequency if it is not in the freqList, so that the result contains that information
            if (!freqList.Select(freqPoint => freqPoint.frequencyValue).Contains(m_RespOptions.LoFrequency))
            {
                // The LO is appended with -1 indices and the list re-sorted by software band and
                // then frequency so it lands in order.
                freqList.Add(new AlignmentFrequency(-1,(int)source.Modulator.HWModulator.QuerySWBand(m_RespOptions.LoFrequency), -1, m_RespOptions.LoFrequency,
                    QueryAlignBandwidth(m_RespOptions.LoFrequency)));

                freqList = freqList.OrderBy(freqPoint => freqPoint.frequencySoftwareBand).ThenBy(freqPoint => freqPoint.frequencyValue).ToList();
            }
            

            

            return freqList;
        }

        /// <summary>
        /// Measures A and B at the LO: it turns off IF, residual and RF-response corrections,
        /// captures once, and solves every non-null bandwidth slot from copies of that one capture.
        /// </summary>
        private void IfResponseAlignment(AlignMgr exec, object[] resources, ModulatorSettings modArgs, Complex[] chirpSignal, ref Complex[][]  ifresponseA, ref Complex[][]  ifresponseB)
        {
            bool valid = true;
            ReceiverModule receiver = (ReceiverModule)resources[(int)eAlignresources.Receiver];
            SourceModule source = (SourceModule)resources[(int)eAlignresources.Source];

            // Measure at LO Frequency.
            Complex[] rawIQ = null;
            exec.UpdateDataTab(this, StatusMessageFilterLevels.DataAndResults, "IfResponse for LO Frquency.");

            if (valid)
            {
                // Missing arrays skip every step and leave them untouched.
                if (ifresponseA == null || ifresponseB == null)
                {
                    valid = false;
                }
            }
            if (valid)
            {
                source.UseRfResponseCorrection = false;
                source.EnableCalFilter = true;
                source.UseIQMapCalOffsetCorrection = true;
                source.UseOnly1TapIqMapCal = true;
                source.UseIfCorrection = false;
                source.UseResidualErrorCorrection = false;
                source.BBG.EnableCCTrim = false;
                source.Apply();
            }
            if (valid)
            {
                rawIQ = IqCapture(exec, modArgs.SampleRate, modArgs.CaptureLength, modArgs.Averages,
                    new AlignmentFrequency() {frequencyValue =m_RespOptions.LoFrequency, frequencyAlignBW = QueryAlignBandwidth(m_RespOptions.LoFrequency), frequencyBandIndex = -1, frequencySoftwareBand = -1, frequencyIndex = -1 },
                    (int)(20.0 * Math.Log10(m_RespOptions.OverallScalingLevel /source.BBG.Channels[0].Level) * 1000.0), //Currently LO is being calibrated to 0.2 Vrms 
                    receiver, source, m_RespOptions.PXASettingFreeze, m_RespOptions.SoftwareAverage);

                if (rawIQ == null)
                {
                    valid = false;
                }
                else
                {

                    if (m_RespOptions.CaptureIQData)
                    {
                        // Saved under a name with the frequency in MHz when CaptureIQData is set.
                        SaveComple(rawIQ, source.Frequency, "IFResponseIQ" + (source.Frequency / 1000000.0).ToString());
                    }
                }

                exec.UpdateDataTab(this, StatusMessageFilterLevels.Verbose, String.Format("Capturing Raw IQ at {0}MHz.", m_RespOptions.LoFrequency / 1.0e6));

            }

            if (valid)
            {
                for (int i = 0; i < ifresponseA.Length; i++)
                {
                    if (ifresponseA[i] != null)
                    {
                        exec.UpdateDataTab(this, StatusMessageFilterLevels.DataAndResults, String.Format("IfResponse for LO Frequency at {0}MHz Chirp Bandwidth", HardwareConstants.AlignBWDictionary[(_AlignBW)i] / 1.0E6));
                        // Each bandwidth gets its own clones because the FFTs in
                        // IfResponse4LoFrequency work in place.
                        IfResponse4LoFrequency(exec, resources, modArgs, (Complex[])chirpSignal.Clone(), 
                            (_AlignBW)i, (Complex[])rawIQ.Clone(), ref ifresponseA[i], ref ifresponseB[i]);

                    }
                }
            }
        }



        /// <summary>
        /// Turns one LO capture into 512-bin A and B corrections for one bandwidth: spectra are
        /// divided by the chirp spectrum, the impulse response is gated around its peak, and a
        /// two-by-two system is solved per bin against the target response.
        /// </summary>
        private void IfResponse4LoFrequency(AlignMgr exec, object[] resources, ModulatorSettings modArgs, Complex[] chirpSignal, _AlignBW alignBW, Complex[] rawIQ,
            ref Complex[] ifresponseASingle, ref Complex[] ifresponseBSingle)
        {


            exec.UpdateDataTab(this, StatusMessageFilterLevels.Verbose, "IfResponse for LO Frquency Algorithm Begin.");

            // Both FFTs run in place, which is why callers pass clones.
            Dsp.fft(rawIQ, modArgs.CaptureLength, 1);	// 1 = Forward
            Dsp.fft(chirpSignal, modArgs.CaptureLength, 1);	// 1 = Forward
            Complex[] delta = new Complex[(int)modArgs.CaptureLength];
            Complex[] delta2 = new Complex[(int)modArgs.CaptureLength];
            // Scale factor sqrt(131072) / 2048 = 2^-2.5 ≈ 0.1768 for a 2048-point capture.
            double rs = (Math.Sqrt(131072) / modArgs.CaptureLength);

            int j = 1;
            int k = (int)modArgs.CaptureLength - 1;

            // Only bins 1, 5, 9, ... carry the chirp; delta gets the direct response at bin +j and
            // delta2 the image at the mirror bin -j (2047, 2043, ...), divided by the conjugate
            // chirp bin, and every other bin stays zero, 512 pairs in all.
            while (j < modArgs.CaptureLength)
            {
                delta[j] = rs * (rawIQ[j]) / chirpSignal[j];
                delta2[k] = (rs * (rawIQ[k]) / chirpSignal[j].Conj());
                j += 4;
                k -= 4;
            }

            Dsp.fft(delta, modArgs.CaptureLength, -1);	// -1 = Inverse
            Dsp.fft(delta2, modArgs.CaptureLength, -1);	// -1 = Inverse

            int chirpLength = (int)modArgs.ChirpLength;
            // The peak search covers -256..254 with negative indices wrapped to the end, so the
            // returned index is signed.
            int impulsePeakIndex = GetIndexImpulseResponsePeak(delta, -chirpLength / 2, chirpLength);

            // Zeros every sample outside the 512-sample span from peak - 256 to peak + 255; e.g. a
            // peak at 3 keeps 1795..2047 and 0..258.
            for (int i = (chirpLength / 2) + impulsePeakIndex; i < modArgs.CaptureLength - ((chirpLength / 2) - impulsePeakIndex); i++)
            {
                delta[i] = (delta2[i] = new Complex(0.0, 0.0));
            }

            if (!m_RespOptions.Validate)
            {
                // The peak offset in seconds is kept for the analyzer's triggered captures that
                // follow.
                mTriggerDelayOffset = (double)impulsePeakIndex / modArgs.SampleRate;
            }
            // This magnitude application is somewhat optional....

            if (m_RespOptions.ApplyWindow == true)
            {
                // Flat-topped window with 128-sample tapers at each end, laid over the same 512
                // kept samples starting at peak - 256 and wrapping past 2048.
                double[] window = GetWindow(chirpLength, chirpLength / 2);
                for (int i = 0, x = (int)modArgs.CaptureLength - (chirpLength / 2) + impulsePeakIndex; i < chirpLength; i++, x++)
                {
                    if (x >= modArgs.CaptureLength)
                        x -= (int)modArgs.CaptureLength;
                    delta[x] *= window[i];
                    delta2[x] *= window[i];
                }
            }

            Dsp.fft(delta, modArgs.CaptureLength, 1);	// 1 = Forward
            Dsp.fft(delta2, modArgs.CaptureLength, 1);	// 1 = Forward

            int m = (int)modArgs.ChirpLength;
            Complex[] a = new Complex[m];
            Complex[] b = new Complex[m];
            // Keeps bins 0, 4, 8, ... of the 2048-bin spectrum, giving 512 bins per array.
            for (int i = 0, x = 0; i < modArgs.ChirpLength; x += 4, i++)
            {
                a[i] = delta[x];
                b[i] = delta2[x];
            }

            int latency = modArgs.Latency;
            if (!m_RespOptions.Validate)
            {
                // When not validating, the target latency adds the measured peak offset.
                latency = (int)(latency + impulsePeakIndex);  // modArgs.Latency
            }
            Complex[] target = GetTargetFrequencyResponse(m, latency, m_RespOptions.Validate, m_RespOptions.UsePxaQuadChirp, alignBW);
            // Configure for Solving SVD

            Complex det;

            // d runs 0, m - 1, m - 2, ..., the mirror bin -i mod m; per bin, det =
            // conj(a[-i])·a[i] - b[i]·conj(b[-i]), A = conj(a[-i])·target[i] / det and B =
            // -b[i]·conj(target[-i]) / det.
            for (int i = 0, d = 0; i < m; i++, d--)
            {
                if (d < 0)
                    d += m;
                det = (a[d].Conj() * a[i]) - (b[i] * b[d].Conj());
                ifresponseASingle[i] = (a[d].Conj() * target[i]) / det;
                ifresponseBSingle[i] = (-b[i] * target[d].Conj()) / det;
            }

            // In the time domain the second half (taps 256..511) is zeroed, so each correction
            // keeps only its first 256 taps before returning to bins.
            Dsp.fft(ifresponseASingle, m, -1);	// -1 = Inverse
            Dsp.fft(ifresponseBSingle, m, -1);	// -1 = Inverse

            for (int i = m / 2; i < m; i++)
            {
                ifresponseASingle[i] = (ifresponseBSingle[i] = new Complex(0, 0));
            }

            Dsp.fft(ifresponseASingle, m, 1);	// 1 = Forward
            Dsp.fft(ifresponseBSingle, m, 1);	// 1 = Forward

            // Normalizes A and B in place so their combined real part at bin 0 is 1.
            Complex scale = ApplyScaleAndRotationCorrection(ifresponseASingle, ifresponseBSingle);

            Complex arbScale = ApplyScaleAndRotationCorrection(a, b) * (rawIQ[0] * m_RespOptions.ArbLevel / Math.Sqrt(modArgs.ChirpLength));

            exec.UpdateDataTab(this, StatusMessageFilterLevels.Verbose, "IfResponse for LO Frquency Algorithm End.");
        }

                /// <summary>
                /// Captures averaged IQ through the analyzer or the receiver and retries failed
                /// captures; the counter allows 20 failed attempts before a TimeoutException.
                /// </summary>
                private Complex[] IqCapture(AlignMgr exec, double samplerate, int length, int nAve, AlignmentFrequency lofreq,
                int iqDrivemdB,  
            ReceiverModule receiver, SourceModule source, bool pxaSettingFreeze = false, bool softwareAverage = false)
        {
            bool done = false;
            int counter = 20;
            Complex[] ret = null;
            while (done == false)
            {
				try
                {
                    ret = (m_RespOptions.UsePxaQuadChirp == true) ? PXAIqCapture(source, samplerate, length, nAve, source.ActualFrequency,
                        iqDrivemdB, exec, choose: 2, checkSetting: pxaSettingFreeze, softwareAverage: softwareAverage) :
                        ReceiverIqCapture(receiver, source, lofreq, mRcvrInputLevel, iqDrivemdB, samplerate,
                        length, nAve);
                    // Each capture is plotted before it counts as done, so a plotting failure is
                    // retried like a capture failure.
                    exec.AddSeriesToGraphBox(GraphUtil.ConverToDouble(ret));
                    done = true;
                }
                catch (IndexOutOfRangeException)
                {
                    if (counter-- > 0)
                        throw;
                }
				catch (Exception e)
                {
                    // Trigger and done timeouts are simply retried; a digitizer overload also
                    // raises mRcvrInputLevel by 2, e.g. -10 becomes -8, for the next attempt, and
                    // other messages are retried with no change.
                    counter--;
                    if (counter <= 0)
                    {
                        throw new TimeoutException("\n" + e.Message + "\nModulator output level is too high for the specified PXIeRcvrInputLevel.");
                    }
                    else if (e.Message == "Measurement did not trigger (TrigState0)")
                    {
                        //okay to repeat...
                    }
                    else if (e.Message == "Measurement did not finish (Done0)")
                    {
                        //okay to repeat...
                    }
                    else if (e.Message == "Digitizer overload detected in RfReceiver.IQCapture().")
                    {
                        mRcvrInputLevel += 2;
                    }
				}
			}
            return (ret);
		}

        /// <summary>
        /// Returns the signed index of the largest magnitude in startIndex..startIndex + count - 2,
        /// wrapping negative indices to the array end; the first maximum wins and 0 is returned if
        /// every magnitude is zero.
        /// </summary>
        private int GetIndexImpulseResponsePeak(Complex[] delta, int startIndex, int count)
        {
            int stopIndex = startIndex + count - 1;
            double mag = 0.0; // magnitude
            double magmax = 0;
            int iimpulsepeak = 0;

            for (int i = startIndex; i < stopIndex; i++)
            {
                int ii = i;
                if (i < 0)
                    ii = i + delta.Length;

                mag = (double)delta[ii].Mag();
                if (mag > magmax)
                {
                    magmax = mag;
                    iimpulsepeak = i;     // Find the peak of the impulse response
                }
            }

            return iimpulsepeak;
        }

        /// <summary>
        /// Builds a window of length samples with width/2-sample tapers: the Dsp window is scaled
        /// so its centre sample is 1, then split into a rising and a falling half around a flat
        /// middle; e.g. length 512 and width 256 give 0..127 rising, 128..383 flat and 384..511
        /// falling.
        /// </summary>
        private double[] GetWindow(int length, int width)
        {
            double[] window = Dsp.Window((uint)width, 4);

            double windowMax = 1.0 / window[(int)(width / 2)];
            for (int i = 0; i < width; i++)
                window[i] *= windowMax;

            // Equal width and length return the scaled window with no flat part.
            if (width == length)
                return (window);

            double[] partialWindow = new double[(int)length];

            for (int i = width / 2; i < length - width / 2; i++)
                partialWindow[i] = 1.0;
            for (int i = 0; i < width / 2; i++)
            {
                partialWindow[i] = window[i];
                partialWindow[length - width / 2 + i] = window[width / 2 + i];
            }

            return (partialWindow);
        }

        /// <summary>
        /// Picks target parameters and returns a copy of the target response; validation uses a
        /// slightly lower targetx than alignment, and on the receiver path targetx halves with each
        /// halving of the alignment bandwidth, from 0.8 at 200 MHz to 0.05 at 12.5 MHz.
        /// </summary>
        private Complex[] GetTargetFrequencyResponse(int length, int latency, bool validate, bool usePxa, _AlignBW alignBW)
        {
            double targetx;
            double targetd;
            int ntotsl;

            if (usePxa == true)
            {
                targetx = (validate == true) ? (0.84500) : (0.855);
                targetd = 0.08; // dFIFLTBWratio;
                // ntotsl is 10 for validation and 5 for alignment on the analyzer path; the
                // receiver path uses 12 and 10.
                ntotsl = (validate == true) ? (10) : (5);
            }
            else
            {
                switch (alignBW)
                {
                    case _AlignBW._200MHz:
                    default:
                        targetx = (validate == true) ? 0.8 : 0.81;      //.8
                        break;
                    case _AlignBW._100MHz:
                        targetx = (validate == true) ? DEFAULT_ARB_LEVEL : 0.41;        //.4
                        break;
                    case _AlignBW._50MHz:
                        targetx = (validate == true) ? 0.2 : 0.21;      //.2
                        break;
                    case _AlignBW._25MHz:
                        targetx = (validate == true) ? 0.1 : 0.11;      //.1
                        break;
                    case _AlignBW._12p5MHz:
                        targetx = (validate == true) ? 0.05 : 0.055;    //.05
                        break;
                }
                targetd = 0.08; // dFIFLTBWratio;
                ntotsl = (validate == true) ? 12 : 10;
           }
            return (Complex[])TargetResponseUtil.Target((int)length, (int)latency, targetx, targetd, (int)ntotsl).Clone();
       }

        // compute Value combined using A and B under the asumption A = S(A+B),  B = I(A-B)
        private Complex ApplyScaleAndRotationCorrection(Complex[] A, Complex[] B)
        {
            // Converts A and B into four real sums and differences, rotates and scales every bin
            // by one angle and factor taken from bin 0, and writes the result back into A and B.
            double[] a = new double[(int)A.Length];
            double[] b = new double[(int)A.Length];
            double[] c = new double[(int)A.Length];
            double[] d = new double[(int)A.Length];
            for (int i = 0; i < A.Length; i++)
            {
                a[i] = A[i].re + B[i].re;										// I + I
                b[i] = -A[i].im + B[i].im;										// Q - Q
                c[i] = A[i].im + B[i].im;										// Q + Q	
                d[i] = A[i].re - B[i].re;										// I - I
            }
            double[] a1 = new double[(int)A.Length];
            double[] b1 = new double[(int)A.Length];
            double[] c1 = new double[(int)A.Length];
            double[] d1 = new double[(int)A.Length];
            // a0 = atan(-c[0]/d[0]) makes the rotated c1[0] zero and scale makes a1[0] exactly 1,
            // so afterwards A[0].re + B[0].re = 1 and A[0].im + B[0].im = 0.
            double a0 = Math.Atan(-c[0] / d[0]);
            double scale = 1.0 / ((a[0] * Math.Cos(a0)) + (b[0] * Math.Sin(a0)));
            for (int i = 0; i < A.Length; i++)
            {
                a1[i] = scale * ((a[i] * Math.Cos(a0)) + (b[i] * Math.Sin(a0)));
                b1[i] = scale * ((-a[i] * Math.Sin(a0)) + (b[i] * Math.Cos(a0)));
                c1[i] = scale * ((c[i] * Math.Cos(a0)) + (d[i] * Math.Sin(a0)));
                d1[i] = scale * ((-c[i] * Math.Sin(a0)) + (d[i] * Math.Cos(a0)));
            }
            for (int i = 0; i < A.Length; i++)
            {
                A[i].re = (a1[i] + d1[i]) / 2.0;
                A[i].im = (c1[i] - b1[i]) / 2.0;
                B[i].re = (a1[i] - d1[i]) / 2.0;
                B[i].im = (c1[i] + b1[i]) / 2.0;
            }
            // Returns the applied factor scale·e^(j·a0).
            return (new Complex(scale * Math.Cos(a0), scale * Math.Sin(a0)));
        }
        #endregion

        #region Residual Fine Alignment
        /// <summary>
        /// Residual pass: with IF and RF corrections on and residual correction off, it measures
        /// each grid point from GetFrequencyList and stores the five result rows from
        /// IfResidualResponse in residualData at that point's band and frequency index.
        /// </summary>
        private void SlopeAndOffset(AlignMgr exec, object[] resources, AlignmentOptionsBase options, AlignDoneStatusEventArgs eventArgs,
            ResidualSettings ifResp, ref AlignBand[] residualData)
        {
            ReceiverModule receiver = (ReceiverModule)resources[(int)eAlignresources.Receiver];
            SourceModule source = (SourceModule)resources[(int)eAlignresources.Source];
            BBG_SubModule baseband = source.BBG;
            ModulatorSubModule modulator = source.Modulator;

            source.UseRfResponseCorrection = true;
            source.UseRfCalTables = true;
            source.UseRfGainCorrection = true;
            source.UseIQMapCalOffsetCorrection = true;
            source.EnableCalFilter = true;
            source.UseOnly1TapIqMapCal = false;
            source.UseIfCorrection = true;
            baseband.EnableCCTrim = false;
            source.UseResidualErrorCorrection = false;
            baseband.CalFilterComputeAllTerms = true;
             
            exec.UpdateDataTab(this, StatusMessageFilterLevels.Verbose, "IfResponse Residual Tx Configuration.");
            List<AlignmentFrequency> frequencyPoints = GetFrequencyList(residualData);


            double progress = 0;
            // Progress is split evenly up to 99, e.g. 200 points add 0.495 each, rounded when
            // reported.
            double dp = (99.0 - progress) / ((double)frequencyPoints.Count); //Each frequency adds the same progress.
            exec.ReportProgress(0);
            // Starts at _200MHz to match the chirp set up in Align; a point with another bandwidth
            // reloads the chirp setup for it.
            _AlignBW channelBW = _AlignBW._200MHz;
            foreach (AlignmentFrequency freqPoint in frequencyPoints)
            {
                // Cancellation returns at once, leaving points already measured in residualData;
                // Align then restores its snapshot.
                if (exec.CancellationPending)
                    return;
                
                if (channelBW != freqPoint.frequencyAlignBW)
                {
                    channelBW = freqPoint.frequencyAlignBW;
                    int delay = 0;
                    Complex[] chirpSignal = ChirpUtil.Chirp(4, ref delay, captureLength: 2048);

                    TxAlignUitl.SetupForChirpMeas(source, m_RespOptions.ArbLevel, m_RespOptions.UsePxaQuadChirp, ifResp.SampleRate, channelBW, chirpSignal);
                }

                // Each point starts the receiver level again from the default.
                mRcvrInputLevel = DEFAULT_RCVR_INPUT_LEVEL;

                // The power level depends on whether the point's software band uses the C25 mixer
                // channel.
                if (source.Modulator.HWModulator.IsUsingC25MixerChannel(freqPoint.frequencySoftwareBand))
                    source.PowerLevel = HardwareConstants.MinPowerSettingForC25MixerChannel;
                else
                    source.PowerLevel = -100.0;
                source.Frequency = freqPoint.frequencyValue;
                source.Apply();
                mAlignC25MixerChannel = source.IsUsingC25MixerChannel;

                exec.UpdateDataTab(this, StatusMessageFilterLevels.DataPoints, String.Format("IfResponse Residual at {0}MHz.", freqPoint.frequencyValue / 1.0e6));
                double[][] ifResidual = IfResidualResponse(exec, receiver, source, ifResp, freqPoint, options);

                for (int i = 0; i < ifResidual.Length; i++)
                    residualData[freqPoint.frequencyBandIndex].alignData3Dim[i][freqPoint.frequencyIndex] = ifResidual[i];

                progress += dp;
                exec.ReportProgress((int)(progress + 0.5));
            }
                    
        }

        /// <summary>
        /// Lists the residual points: a single exact grid point, the whole band holding the single
        /// frequency, or every point of every band.
        /// </summary>
        private List<AlignmentFrequency> GetFrequencyList(AlignBand[] alignmentData)
        {
            List<AlignmentFrequency> frequencies = new List<AlignmentFrequency>();
            if (m_RespOptions.ResidualErrorAlignSingleFrequency)
            {
                AlignmentFrequency alignFreq = QueryIntegerFrequency(m_RespOptions.SingleFrequency4ResidualError);
                if (alignFreq.frequencyBandIndex != -1)
                {
                    alignFreq.frequencyAlignBW = ((AlignDataCreateIFRespponseBase)HardwareConstants.IFResponseAlignDataCreator).QueryAlignBandwidth4IfResponse(alignFreq.frequencySoftwareBand);
                    frequencies.Add(alignFreq);
                }
                else
                {
                    // With no exact grid match the band holding the requested frequency is
                    // measured in full.
                    int bandIndex = QueryBand(m_RespOptions.SingleFrequency4ResidualError, alignmentData);

                    for (int j = 0; j < alignmentData[bandIndex].frequencyCoverage.numberFrequency; j++)
                        frequencies.Add(new AlignmentFrequency() { frequencyBandIndex = bandIndex,
                            frequencySoftwareBand = alignmentData[bandIndex].SoftwareBandNumber,
                            frequencyIndex = j,
                            frequencyValue = alignmentData[bandIndex].frequencyCoverage.startFrequency + alignmentData[bandIndex].frequencyCoverage.stepFrequency * (double)j,
                            frequencyAlignBW = alignmentData[bandIndex].AlignBandwidth

                        });
                }
            }
            else
            {
                for (int i = 0; i < alignmentData.Length; i++)
                {
                    for (int j = 0; j < alignmentData[i].frequencyCoverage.numberFrequency; j++)
                        frequencies.Add(new AlignmentFrequency() { frequencyBandIndex = i, 
                                                                   frequencySoftwareBand = alignmentData[i].SoftwareBandNumber,
                                                                   frequencyIndex = j,
                                                                   frequencyValue = alignmentData[i].frequencyCoverage.startFrequency + alignmentData[i].frequencyCoverage.stepFrequency * (double)j,
                                                                   frequencyAlignBW = alignmentData[i].AlignBandwidth                                                             
                        });
                }
            }
            return frequencies;
        }

        /// <summary>
        /// Returns the grid for the chosen mode; existing mSlopeData is reused as the same array,
        /// so new measurements overwrite it in place, when continuing or in Complete mode, and
        /// otherwise five empty tables per band are allocated.
        /// </summary>
        private AlignBand[] CreateSlopeData(ValidationModes validationMode)
        {
            AlignBand[] slopeData = HardwareConstants.DefineAlignmentFrequencyBands4IfResponse(validationMode == ValidationModes.Quick);
            if ((m_RespOptions.ResidualErrorContinueAlign == true || validationMode == ValidationModes.Complete) && mSlopeData != null)
            {
                slopeData = mSlopeData;
            }
            else
            {
                for (int i = 0; i < slopeData.Length; i++)
                {
                    slopeData[i].alignData3Dim = new double[5][][];
                    for (int j = 0; j < 5; j++)
                    {
                        // Rows start null and SlopeAndOffset fills each with a coefficient array.
                        slopeData[i].alignData3Dim[j] = new double[(int)(slopeData[i].frequencyCoverage.numberFrequency)][];
                    }
                }
            }
            return slopeData;
        }

        /// <summary>
        /// Allocates A or B storage with one slot per _AlignBW value; a slot gets chirpLength bins
        /// only if at least one alignment band uses that bandwidth, and null slopeData leaves every
        /// slot null.
        /// </summary>
        private Complex[][] CreateIfResponseData(AlignBand[] slopeData, int chirpLength)
        {
            bool valid = true;
            Complex[][] ifData = new Complex[Enum.GetNames(typeof(_AlignBW)).Length][];
            Dictionary<_AlignBW, bool> alignBandHasAlignData = new Dictionary<_AlignBW, bool>();

          if (valid)
            {
                foreach (_AlignBW _alignBW in Enum.GetValues(typeof(_AlignBW)))
                {
                    ifData[(int)_alignBW] = null;
                }
            }
            if (valid)
            {
            
                // Preparation 
                foreach (_AlignBW _alignBW in (_AlignBW[])Enum.GetValues(typeof(_AlignBW)))
                {
                    alignBandHasAlignData.Add(_alignBW, false);
                }                          

            }
             if (valid)
            {
               if(slopeData == null)
                {
                    valid = false;
                }
                else 
                {
                //loop through each AlignBand in AlignData:
                    foreach (AlignBand band in slopeData)
                    {
                        alignBandHasAlignData[band.AlignBandwidth] = true;
                    }   
                } 
            }
            if (valid)
            {
                foreach (_AlignBW _alignBW in (_AlignBW[])Enum.GetValues(typeof(_AlignBW)))
                {
                    if (alignBandHasAlignData[_alignBW])
                    {
                        ifData[(int)_alignBW] = new Complex[(int)chirpLength];
                    }
                }
            }
            return ifData;
        }

        //---------------------------------------------------------------------------
        // Measure Offset/Slope for Fine Alignment zone.
        //---------------------------------------------------------------------------
        private double[][] IfResidualResponse(AlignMgr exec, ReceiverModule receiver, SourceModule source,
            ResidualSettings args, AlignmentFrequency loFrequency, AlignmentOptionsBase options)
        {
            // Measures one residual point: the capture is divided by the chirp spectrum as at the
            // LO, gated to 512 samples around index 0, solved for A and B against the validation
            // target, normalized, stripped of its phase ramp and fitted with polynomials.
            double[][] correction = null;

            bool applyWindow = ((IfResponseAlignmentOptions)options).ApplyWindow;

            // The sample rate comes from the baseband channel, and the latency target is
            // DEFAULT_LATENCY with no peak offset.
            double sampleRate = source.BBG.Channels[0].SampleRate;
            Complex[] chirpSignal = (Complex[])args.RefChirpSignal.Clone();
            int captureLength = chirpSignal.Length;
            int latency = DEFAULT_LATENCY;

            Complex[] rawIQ = IqCapture(exec, sampleRate, (int)captureLength, args.Averages,
                loFrequency,
                (int)(20.0 * Math.Log10(m_RespOptions.OverallScalingLevel / source.BBG.Channels[0].Level) * 1000.0), //Currently LO is being calibrated to 0.2 Vrms 
                receiver, source, ((IfResponseAlignmentOptions)options).PXASettingFreeze, ((IfResponseAlignmentOptions)options).ResidualErroSoftwareAverage);
            if(m_RespOptions.CaptureIQData)
            {
                SaveComple(rawIQ, source.Frequency, "IFResponseIQResidule" + (source.Frequency / 1000000.0).ToString());
            }

            // A null capture ends this point with an exception that reaches Align's catch block.
            if (rawIQ != null)
            {
                Dsp.fft(rawIQ, captureLength, 1);	// 1 = Forward
                Dsp.fft(chirpSignal, captureLength, 1);	// 1 = Forward

                Complex[] residualNumerator = new Complex[captureLength];
                Complex[] residualDenominator = new Complex[captureLength];
                double rs = (Math.Sqrt(131072) / captureLength);

                int j = 1;
                int k = captureLength - 1;
                while (j < captureLength)
                {
                    residualNumerator[j] = rs * (rawIQ[j]) / chirpSignal[j];
                    residualDenominator[k] = (rs * (rawIQ[k]) / chirpSignal[j].Conj());
                    j += 4;
                    k -= 4;
                }

                Dsp.fft(residualNumerator, captureLength, -1);	// -1 = Inverse
                Dsp.fft(residualDenominator, captureLength, -1);	// -1 = Inverse

                // 2048 / 4 = 512, the same length as ChirpLength at the LO.
                int chirpLength = (int)captureLength / 4;

                // Remove multipath
                for (int i = chirpLength / 2; i < captureLength - (chirpLength / 2); i++)
                {
                    // Keeps -256..255 around index 0 and zeros 256..1791.
                    residualNumerator[i] = residualDenominator[i] = new Complex(0.0, 0.0);
                }

                // This magnitude application is somewhat optional....

                if (applyWindow == true)
                {
                    double[] window = GetWindow(chirpLength, chirpLength / 2);
                    // The window starts at -256, wrapped to 1792, and covers the 512 kept samples.
                    for (int i = 0, x = captureLength - (chirpLength / 2); i < chirpLength; i++, x++)
                    {
                        if (x >= captureLength)
                            x -= captureLength;
                        residualNumerator[x] *= window[i];
                        residualDenominator[x] *= window[i];
                    }
                }

                Dsp.fft(residualNumerator, captureLength, 1);	// 1 = Forward
                Dsp.fft(residualDenominator, captureLength, 1);	// 1 = Forward

                // Source Fix , End of lowpass filter
                int m = captureLength / 4;
                Complex[] a = new Complex[m];
                Complex[] b = new Complex[m];
                // Keeps every fourth bin, 512 per array.
                for (int i = 0, x = 0; i < m; x += 4, i++)
                {
                    a[i] = residualNumerator[x];
                    b[i] = residualDenominator[x];
                }

                Complex[] target = GetTargetFrequencyResponse(m, latency, true, m_RespOptions.UsePxaQuadChirp, loFrequency.frequencyAlignBW);	// Use UNYQUIST ARB, or a PXA Quad
                Complex[] ifresponseA = new Complex[m];
                Complex[] ifresponseB = new Complex[m];
                Complex det;
                // For each chirp index....
                for (int i = 0, d = 0; i < m; i++, d--)
                {
                    if (d < 0)
                        d += m;
                    // Same mirror-bin solve as at the LO.
                    det = (a[d].Conj() * a[i]) - (b[i] * b[d].Conj());
                    ifresponseA[i] = (a[d].Conj() * target[i]) / det;
                    ifresponseB[i] = (-b[i] * target[d].Conj()) / det;
                }

                Dsp.fft(ifresponseA, (int)m, -1);	// -1 = Inverse
                Dsp.fft(ifresponseB, (int)m, -1);	// -1 = Inverse

                // Truncates each correction to its first 256 taps, as at the LO.
                for (int i = m / 2; i < m; i++)
                {
                    ifresponseA[i] = (ifresponseB[i] = new Complex(0.0, 0.0));
                }

                Dsp.fft(ifresponseA, (int)m, 1);	// 1 = Forward
                Dsp.fft(ifresponseB, (int)m, 1);	// 1 = Forward

                ApplyScaleAndRotationCorrection(ifresponseA, ifresponseB);
                // The returned phase ramp becomes the latency offset after subtracting latency.
                double phaseRamp = RemovePhaseRamp(ifresponseA, ifresponseB, exec, loFrequency.frequencyValue);

                Complex[] calAShifted = new Complex[m]; //used for sending to the polyfit tool
                Complex[] calBShifted = new Complex[m]; //used for sending to the polyfit tool
                // Bin i moves to (i + m/2) mod m, e.g. 0 goes to 256 and 256 to 0, so the fit sees
                // frequencies from negative to positive in order.
                for (int i = 0, d = m / 2; i < m; i++, d++)
                {
                    if (m <= d)
                        d -= m;
                    calAShifted[d] = ifresponseA[i];
                    calBShifted[d] = ifresponseB[i];
                }

                correction = new double[5][];

                
                // A is fitted over the nominal analysis bandwidth and B over 5 % more.
                PolyFitRealImagTool(exec, calAShifted, sampleRate, ref correction,
                    (int)(eCalTable.Areal), (int)(eCalTable.Aimag), loFrequency.frequencyAlignBW, analysisBandwidth:1.0);
                
                PolyFitRealImagTool(exec, calBShifted, sampleRate, ref correction,
                    (int)(eCalTable.Breal), (int)(eCalTable.Bimag), loFrequency.frequencyAlignBW, analysisBandwidth: 1.05);

                // The latency entry is a single value, the measured ramp minus the target latency,
                // e.g. 130.4 - 128 = 2.4 samples.
                correction[4] = new double[] { phaseRamp - latency };
                
            }
            else
            {
                throw new Exception("\nReceiver IQ capture failed.");
            }

            return (correction);

        }

        /// <summary>
        /// Estimates the impulse peak position p via GetImpulseResponseLatency and applies a linear
        /// phase of p·2π/N radians per bin to bins 1..N/2 and its conjugate to the mirror bins;
        /// returns p.
        /// </summary>
        private double RemovePhaseRamp(Complex[] a, Complex[] b, AlignMgr exec, double loFrequency)
        {
            int captureLength = a.Length;

            Complex[] ifcorrectA2 = (Complex[])a.Clone();
            Complex[] ifcorrectB2 = (Complex[])b.Clone();

            Dsp.fft(ifcorrectA2, captureLength, -1);
            Dsp.fft(ifcorrectB2, captureLength, -1);

            double[] phaseRamps = new double[] { GetImpulseResponseLatency(ifcorrectA2), GetImpulseResponseLatency(ifcorrectB2) };
            double theta = phaseRamps[0] * 2 * Math.PI / captureLength;
            Complex w = new Complex(Math.Cos(theta), Math.Sin(theta));
            Complex wn = w;

            // For even N, bin N/2 is multiplied by wn and then by its conjugate, a net factor of
            // 1; bin 0 is never changed.
            for (int i = 1; i <= captureLength / 2; i++)
            {
                a[i] *= wn;
                a[captureLength - i] *= wn.Conj();
                wn *= w;
            }

            theta = phaseRamps[0] * 2 * Math.PI / captureLength;
            w = new Complex(Math.Cos(theta), Math.Sin(theta));
            wn = w;

            for (int i = 1; i <= captureLength / 2; i++)
            {
                b[i] *= wn;
                b[captureLength - i] *= wn.Conj();
                wn *= w;
            }
            return phaseRamps[0];
        }

        /// <summary>
        /// Finds the largest magnitude in the first half, then fits a parabola through it and its
        /// two neighbours and returns the vertex position; e.g. magnitudes 0.5, 1.0 and 0.7 at 9,
        /// 10 and 11 give 10.125.
        /// </summary>
        private double GetImpulseResponseLatency(Complex[] array)
        {
            int arrayLength = array.Length / 2;
            double mag;
            double magmax = 0;
            int peakIndex = 0;

            for (int k = 0; k < arrayLength; k++)
            {
                mag = array[k].Mag();

                if (mag > magmax)
                {
                    magmax = mag;
                    peakIndex = k;     // Find the peak of the impulse response
                }
            }

            // Do a polynomial interpolation to get the best estimate of the peak.
            double[] x = new double[3];
            x[0] = peakIndex - 1; x[1] = peakIndex; x[2] = peakIndex + 1;

            // Save values around the peak
            double[] y = new double[3];
            if (peakIndex > 0)
            {
                y[0] = array[peakIndex - 1].Mag();
                y[1] = array[peakIndex].Mag();
                y[2] = array[peakIndex + 1].Mag();
            }
            else
            {
                y[0] = array[0].Mag();
                y[1] = array[0].Mag();
                y[2] = array[0].Mag();
            }

            // Calculate the second derivative using Newton's Interpolation.
            double y2a = (2.0) * (y[0] / ((x[0] - x[1]) * (x[0] - x[2])) + y[1] / ((x[1] - x[0]) * (x[1] - x[2])) + y[2] / ((x[2] - x[0]) * (x[2] - x[1])));

            // Calculate the first derivative using Newton's Interpolation.
            double y1a = (-(y[0] * (x[1] + x[2]) / ((x[0] - x[1]) * (x[0] - x[2])) + y[1] * (x[0] + x[2]) / ((x[1] - x[0]) * (x[1] - x[2])) + y[2] * (x[0] + x[1]) / ((x[2] - x[0]) * (x[2] - x[1]))));

            // Calculate the best estimate of delay in samples
            return -y1a / y2a;
        }

        /// <summary>
        /// Fits polynomials to the real and imaginary parts of one shifted correction over the
        /// analysis bandwidth; width and order grow with the alignment bandwidth, from 10 MHz and
        /// order 3 up to mValidBandwidth and order 8.
        /// </summary>
        private void PolyFitRealImagTool(AlignMgr exec, Complex[] coefficient, double fs, ref double[][] correction, int realIndex, int imagIndex, _AlignBW alignBW,
            double analysisBandwidth)
        {
            int captureLength = coefficient.Length;

            // Add convolution effect to the analysis bandwidth.
            int fitOrder = 8;
            double bw = mValidBandwidth;

            switch (alignBW)
            {
                case _AlignBW._12p5MHz:
                    {
                        bw = 10.0E6;
                        fitOrder = 3;
                        break;
                    }
                case _AlignBW._25MHz:
                    {
                        bw = 20.0E6;
                        fitOrder = 3;
                        break;
                    }
                case _AlignBW._50MHz:
                    {
                        bw = 40.0E6;
                        fitOrder = 4;
                        break;
                    }

                case _AlignBW._100MHz:
                    {
                        bw = 80.0E6;
                        fitOrder = 6;
                        break;
                    }
                case _AlignBW._200MHz:
                default:
                    {
                        bw = mValidBandwidth;
                        fitOrder = 8;
                        break;
                    }
            }

            // analysisBandwidth scales the width, so 1.05 for B widens it by 5 %.
            double bandwidth = bw * analysisBandwidth;

            double startfreq = -100E6;
            double stepFreq = fs / captureLength;
            // Bin indices of the fitted span around the centre of the shifted array; e.g. fs 200
            // MHz and 512 bins give 390.625 kHz steps, and a 160 MHz span selects bins 52..460.
            int idxMinFreq = -(int)Math.Floor((bandwidth / 2 + startfreq) / stepFreq);
            int idxMaxFreq = (int)Math.Floor((bandwidth / 2 - startfreq) / stepFreq);
            int N2 = idxMaxFreq - idxMinFreq + 1;

            // First fitted frequency, -79.6875 MHz in that example.
            startfreq += idxMinFreq * stepFreq;

            double[] real = new double[N2];
            double[] imag = new double[N2];
            
            for (int freqIndex = idxMinFreq, i=0; freqIndex <= idxMaxFreq; freqIndex++, i++)
            {
                real[i] = coefficient[freqIndex].re;
                imag[i] = coefficient[freqIndex].im;
            }
            int fitOrderReal = fitOrder;
            // PolyFit receives the samples, the first frequency, the step and fitOrder + 1, e.g. 9
            // for the 200 MHz case.
            correction[realIndex] = Dsp.PolyFit(real, startfreq, stepFreq, fitOrderReal + 1, 0);

            int fitOrderImag = fitOrder;
            correction[imagIndex] = Dsp.PolyFit(imag, startfreq, stepFreq, fitOrderImag + 1, 0);
        }

        /// <summary>
        /// PXA : I/Q capture of the source output at the given frequency.
        /// </summary>
        /// <param name="choose">1 = plain PXA capture; otherwise the externally triggered capture delayed by the measured trigger delay offset.</param>
        /// <param name="checkSetting">Keep the current PXA settings (reference level, attenuation).</param>
        /// <param name="softwareAverage">Average single PXA captures here instead of in the PXA.</param>
        private Complex[] PXAIqCapture(SourceModule source, double sampleRate, int blockSize, int averages, double frequency,
            int iqDrivemdB, AlignMgr exec, int choose = 1, bool checkSetting = false, bool softwareAverage = false)
        {
            // The drive level is set as the negated value; with software averaging |averages|
            // single captures are each divided by their count and summed, otherwise one capture is
            // averaged in the analyzer.
            source.IQDriveLevel_nmdB = -1 * iqDrivemdB;
            source.Apply();
            int captures = softwareAverage ? Math.Max(1, Math.Abs(averages)) : 1;
            Complex[] iq = new Complex[blockSize];
            for (int n = 0; n < captures; n++)
            {
                Complex[] data = (choose == 1) ?
                    m_PXA.IQCapture(frequency, DEFAULT_PXA_INPUT_LEVEL, sampleRate, blockSize, softwareAverage ? 1 : averages) :
                    m_PXA.IQCapture(frequency, DEFAULT_PXA_INPUT_LEVEL, sampleRate, blockSize, softwareAverage ? 1 : averages, mTriggerDelayOffset, checkSetting || n > 0);
                // A capture shorter than blockSize leaves the remaining bins zero.
                for (int i = 0; i < blockSize && i < data.Length; i++)
                    iq[i] += data[i] / captures;
            }
            exec.UpdateDataTab(this, StatusMessageFilterLevels.Verbose, "PXA I/Q capture done.");
            return (iq);
        }

        /// <summary>
        /// Receiver capture: tunes to the source's actual frequency, picks the IF filter for the
        /// bandwidth, selects the input port, sets the digitizer for triggered vector averaging,
        /// routes the trigger, configures the source path, then lets the binary search over
        /// receiver power fill iq.
        /// </summary>
        private Complex[] ReceiverIqCapture(ReceiverModule receiver, SourceModule source,
            AlignmentFrequency  frequency, double inputLevel, int iqDrivemdB, double sampleRate, int blockSize, int average,
            int triggerDelay = int.MinValue, bool useSync = false)
        {
            DigitizerSubModule digitizer = receiver.Digitizer;
            Boards.DownConverter.DownConverterSubModule rfDownConv = receiver.DownConverter;
            if (digitizer.ClockSource != ClockSources.External)
                digitizer.SetClockSource(ClockSources.External);

            receiver.Frequency = source.ActualFrequency;
            receiver.Power = inputLevel;
            receiver.Apply();
            // The latch is unlocked around the IfFilter change and locked again afterwards.
            receiver.m_ifFilterSoftwareLatch.Locked = false;
            switch (frequency.frequencyAlignBW)
            {
                case _AlignBW._200MHz:
                default:
                    {
                        receiver.IfFilter = 0;
                        break;
                    }
                case _AlignBW._100MHz:
                    {
                        receiver.IfFilter = 1;
                        break;
                    }
                case _AlignBW._50MHz:
                case _AlignBW._25MHz:
                case _AlignBW._12p5MHz:
                    {
                        receiver.IfFilter = 2;
                        break;
                    }

            }
            receiver.m_ifFilterSoftwareLatch.Locked = true;
            // RFIOPort4Rx picks the RX port: 1 and 2 depend on whether RFIO has four full-duplex
            // ports, 4 prefers PortRx1 when the source offers it, and any other value uses
            // loopback.
            switch ((int)m_RespOptions.RFIOPort4Rx)
            {
                case 1: // Used for RX Path 1
                    if (receiver.RFIO.Has4FullDuplexPorts)
                        receiver.PortIn = RFIOPort.PortFullDuplex4;
                    else
                        receiver.PortIn = RFIOPort.PortHalfDuplex1;
                    break;
                case 2: // Used for RX Path 2
                    if (receiver.RFIO.Has4FullDuplexPorts)
                        receiver.PortIn = RFIOPort.PortFullDuplex3;
                    else
                        receiver.PortIn = RFIOPort.PortHalfDuplex2;
                    break;
                case 3:
                    receiver.PortIn = RFIOPort.PortFullDuplex1;
                    break;
                case 4:
                    if(source.RFIO.GetValidPorts().Contains(RFIOPort.PortRx1)) //module has port tx3 and rx1 with common antenna
                        receiver.PortIn = RFIOPort.PortRx1;
                    else
                        receiver.PortIn = RFIOPort.PortFullDuplex2;
                    break;
                default:
                    receiver.LoopBack = true;
                    break;
            }
            DigitizerChannel diChannel = digitizer.Channels[0];
            diChannel.SampleRate = sampleRate;
            diChannel.BlockSize = blockSize;
            // Each capture averages |average| blocks.
            diChannel.BlocksPerCapture = Math.Abs(average);
            diChannel.Accumulation.Mode = AccumulationModes.VectorAverage;
            diChannel.TriggerPeriod = blockSize;
            // The default trigger delay is half a block, 1024 for 2048 samples.
            diChannel.TriggerDelay = (triggerDelay != int.MinValue) ? triggerDelay : (blockSize / 2);
            diChannel.TriggerMode = TriggerModes.PerCapture;
            diChannel.ContinuousMode = true;
            diChannel.TriggerArmRequired = true;
            diChannel.TriggerSource = TriggerSources.Trigger3;
            receiver.Apply();

            //Setup Trigger
            Agilent.ModularInstruments.Trigger.ICoreTrigger trigger = receiver.Triggers[2];
            // Receiver trigger index 2 is driven as an active-high output pulse on the PXIe
            // DSTARB3 line.
            trigger.Direction = Agilent.ModularInstruments.Trigger.TriggerDirection.Output;
            trigger.OutputPortSource = Agilent.ModularInstruments.Trigger.TriggerSource.PxieDstarb3;
            trigger.Mode = Agilent.ModularInstruments.Trigger.TriggerMode.Pulse;
            trigger.Polarity = Agilent.ModularInstruments.Trigger.TriggerPolarity.ActiveHigh;
            trigger.Apply();

            // configure source
            if (m_RespOptions.SourceRFChannelFreeze == false)
            {
                // TX port mapping matches SetRFIOPort; other values turn off the output port and
                // use loopback.
                switch ((int)m_RespOptions.RFIOPort)
                {                
                    case 1: // Used for TX Path 1
                        if (source.RFIO.Has4FullDuplexPorts)
                            source.PortOut = RFIOPort.PortFullDuplex4;
                        else if (source.RFIO.GetValidPorts().Contains(RFIOPort.PortTx1)) //module has port tx3 and rx1 with common antenna
                            source.PortOut = RFIOPort.PortTx1;
                        else
                            source.PortOut = RFIOPort.PortHalfDuplex1;
                        break;
                    case 2: // Used for TX Path 2
                        if (source.RFIO.Has4FullDuplexPorts)
                            source.PortOut = RFIOPort.PortFullDuplex3;
                        else
                            source.PortOut = RFIOPort.PortHalfDuplex2;
                        break;
                    case 3:
                        source.PortOut = RFIOPort.PortFullDuplex1;
                        break;
                    case 4:
                        source.PortOut = RFIOPort.PortFullDuplex2;
                        break;
                    default:
                        source.PortOut = RFIOPort.PortNone;
                        source.LoopBack = true;
                        break;
                }
            }
            // Frozen keeps the RF channel and sets only the drive level; default applies the
            // table's channel, path and attenuators; otherwise the source uses
            // DEFAULT_SRC_OUTPUT_LEVEL.
            if (m_RespOptions.SourceRFChannelFreeze == true)
            {
                source.IQDriveLevel_nmdB = -1 * iqDrivemdB;
            }
            else if (m_RespOptions.SourceRFChannelDefault == true)
            {
                // The default table is queried at the point frequency and recorded mixer channel;
                // AMP7 set selects the low output channel and AMP9 set selects path 2.
                ATTDefaultSettings defChannel = TxDefaultChannel.QueryChannelSetting(frequency.frequencyValue, mAlignC25MixerChannel);
                source.Modulator.OutputChannel = (defChannel.AMP7) ? eOutputChannel.Low : eOutputChannel.High;
                source.RFIO.SrcHiPwrPath = (defChannel.AMP9) ? RFIOSrcPath.Path2 : RFIOSrcPath.Path1;
                source.RFIO.SrcMixerChannel = mAlignC25MixerChannel;
                source.Modulator.ATT1 = defChannel.Att1_Bypass;
                source.Modulator.ATT2 = defChannel.Att2_Bypass;
                source.Modulator.ATT3_4 = defChannel.Att3x_Bypass;
                source.RFIO.Att5 = defChannel.Att5_Bypass;
                source.RFIO.Att6 = defChannel.Att6_Bypass;

                source.IQDriveLevel_nmdB = -1 * iqDrivemdB;
            }
            else
            {
                source.PowerLevel = DEFAULT_SRC_OUTPUT_LEVEL;
                source.IQDriveLevel_nmdB = -1 * iqDrivemdB;
            }
            source.Apply();

            // iq is wrapped in an ArraySegment so GetData writes captures straight into it; the
            // returned array holds whatever the last probe of the search left there.
            Complex[] iq = new Complex[diChannel.BlockSize];

            // Finally measure by coupling with Binarysearch
            DataParam dataParam = new DataParam();
            dataParam.receiver = receiver;
            dataParam.data = new ArraySegment<Complex>(iq);
            mBinSearch.Search(dataParam, false);

            return (iq);
        }

        /// <summary>
        /// Search probe: value v sets receiver power 2v, e.g. -5 gives -10, before one capture.
        /// </summary>
        private BinarySearchResult GetData(int value, object paramArg)
        {
            DataParam param = paramArg as DataParam;
            ReceiverModule receiver = param.receiver;
            receiver.Power = value * 2;
            receiver.Apply();
            return GetData(receiver, param.data);
        }

        /// <summary>
        /// One triggered capture: restarts the digitizer, arms it and waits up to 1000 per event
        /// for trigger and done; a timeout reports High without reading data, and an overload
        /// reports Low.
        /// </summary>
        private BinarySearchResult GetData(ReceiverModule receiver, ArraySegment<Complex> data)
        {
            DigitizerSubModule digitizer = receiver.Digitizer;
            bool overload = false;
            ICoreWaitObject triggerWait =
                receiver.CoreEvents.RegisterWaitForEvent(DigitizerEventBits.TrigState0);
            ICoreWaitObject doneWait =
                receiver.CoreEvents.RegisterWaitForEvent(DigitizerEventBits.Done0);
            try
            {
                digitizer.Stop();
                digitizer.Start();
                digitizer.TriggerArm(1);

                if (!receiver.CoreEvents.WaitForEvent(triggerWait, 1000))
                    return BinarySearchResult.High;
                if (!receiver.CoreEvents.WaitForEvent(doneWait, 1000))
                    return BinarySearchResult.High;
                // Full-scale amplitude from the receiver's actual input level, 10^((level -
                // 13.01)/20)·sqrt(2); e.g. -10 gives about 0.1.
                double full_scale_level = (Math.Pow(DEFAULT_PXA_INPUT_LEVEL, ((receiver.ActualRfInputLevel - 13.01) / (20.0)))) * Math.Sqrt(2);
                digitizer.GetData(0, data, full_scale_level, null, out overload);
				}
            finally
            {
                // Event registrations are removed and the digitizer stopped even when a wait
                // returned early.
                receiver.CoreEvents.RemoveSignal(triggerWait);
                receiver.CoreEvents.RemoveSignal(doneWait);
                digitizer.Stop();
            }
            return (overload) ? BinarySearchResult.Low : BinarySearchResult.High;
        }

        #endregion
        /// <summary>
        /// Applies the TX mapping unless frozen and the RX mapping, then makes receiver loopback
        /// follow the source; RX values outside 1..4 leave PortIn unchanged.
        /// </summary>
        private void SetRFIOPort(SourceModule source,ReceiverModule receiver, int TxPort, int RxPort, bool RfChannelFreeze)
        {
          
             if (RfChannelFreeze == false)
            {
                switch (TxPort)
                {
                    case 1: // Used for TX Path 1
                        if (source.RFIO.Has4FullDuplexPorts)
                            source.PortOut = RFIOPort.PortFullDuplex4;
                        else if (source.RFIO.GetValidPorts().Contains(RFIOPort.PortTx1)) //module has port tx3 and rx1 with common antenna
                            source.PortOut = RFIOPort.PortTx1;
                        else
                            source.PortOut = RFIOPort.PortHalfDuplex1;
                        break;
                    case 2: // Used for TX Path 2
                        if (source.RFIO.Has4FullDuplexPorts)
                            source.PortOut = RFIOPort.PortFullDuplex3;
                        else
                            source.PortOut = RFIOPort.PortHalfDuplex2;
                        break;
                    case 3:
                        source.PortOut = RFIOPort.PortFullDuplex1;
                        break;
                    case 4:
                        source.PortOut = RFIOPort.PortFullDuplex2;
                        break;
                    default:
                        source.PortOut = RFIOPort.PortNone;
                        source.LoopBack = true;
                        break;
                }
            }

            source.Apply();

            switch (RxPort)
            {
                case 1: // Used for RX Path 1
                    if (receiver.RFIO.Has4FullDuplexPorts)
                        receiver.PortIn = RFIOPort.PortFullDuplex4;
                    else
                        receiver.PortIn = RFIOPort.PortHalfDuplex1;
                    break;
                case 2: // Used for RX Path 2
                    if (receiver.RFIO.Has4FullDuplexPorts)
                        receiver.PortIn = RFIOPort.PortFullDuplex3;
                    else
                        receiver.PortIn = RFIOPort.PortHalfDuplex2;
                    break;
                case 3:
                    receiver.PortIn = RFIOPort.PortFullDuplex1;
                    break;
                case 4:
                    if (source.RFIO.GetValidPorts().Contains(RFIOPort.PortRx1)) //module has port tx3 and rx1 with common antenna
                              receiver.PortIn = RFIOPort.PortRx1;
                    else
                        receiver.PortIn = RFIOPort.PortFullDuplex2;
                    break;
                }
            
       receiver.LoopBack = source.LoopBack;
       receiver.Apply();

        }
        /// <summary>
        /// Writes a capture as text: a first line with the frequency in MHz and a comma, then one
        /// "re,im," line per sample, in invariant culture; e.g. 1.325 GHz gives the header "1325,".
        /// </summary>
        private void SaveComple(Complex[] complexData, double frequnecy, string header)
        {
            DataSaver Saver = new DataSaver();
            StringBuilder data = new StringBuilder(complexData.Length + 1);
            data.AppendLine((frequnecy / 1000000.0).ToString(CultureInfo.InvariantCulture)+",");
            for (int i = 0; i < complexData.Length; i++)
            {
                data.AppendLine(String.Format(CultureInfo.InvariantCulture, "{0},{1},", complexData[i].re, complexData[i].im));
            }
            Saver.Save(header, data.ToString());
        }
        #endregion

        #region Nested Types

        /// <summary>
        /// Carries the receiver and the output buffer through BinarySearch to GetData.
        /// </summary>
        private class DataParam
        {
            public ReceiverModule receiver;
            public ArraySegment<Complex> data;
        }

        /// <summary>
        /// RFIOPort and RFIOPort4Rx are doubles that the port switches cast to int, with 0 meaning
        /// loopback.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
        public class IfResponseAlignmentOptions : AlignmentOptionsBase
        {
            public IfResponseAlignmentOptions()
            {
                Reset();
            }

            public double LoFrequency { get; set; }
            public double ArbLevel { get; set; }
            public double RFIOPort { get; set; }
            public double RFIOPort4Rx { get; set; }
            public double OverallScalingLevel { get; set; }
            public double SingleFrequency4ResidualError { get; set; }
            public bool ComputeResidualError { get; set; }
            public bool ApplyWindow { get; set; }
            public bool UsePxaQuadChirp { get; set; }
            public bool CaptureIQData { get; set; }
            public bool SoftwareAverage { get; set; }
            public bool ResidualErroSoftwareAverage { get; set; }
            public bool ClearAlignDatainMemory { get; set; }
            public bool SourceRFChannelDefault { get; set; }
            public bool SourceRFChannelFreeze { get; set; }
            public bool PXASettingFreeze { get; set; }
            public bool ResidualErrorContinueAlign { get; set; }
            public bool ResidualErrorAlignSingleFrequency { get; set; }
            public bool IFFlatnessValidateOnlyAlignFrequencies { get; set; }
            public bool IFFlatnessValidateVerboseInfor { get; set; }
            public bool IFFlatnessValidateSave { get; set; }
            public string PxaAddress { get; set; }

            /// <summary>
            /// Defaults: residual alignment and window on, receiver path, default RF channel, 1325
            /// MHz LO, arb level 0.4, scaling level 0.2 and -1 meaning no single residual
            /// frequency.
            /// </summary>
            public void Reset()
            {
                ValidationMode = 0.0;
                ComputeResidualError = true;
                ApplyWindow = true;
                UsePxaQuadChirp = false;
                CaptureIQData = false;
                SoftwareAverage = false;
                ResidualErroSoftwareAverage = false;
                ClearAlignDatainMemory = false;
                SourceRFChannelDefault = true;
                SourceRFChannelFreeze = false;
                PXASettingFreeze = false;
                ResidualErrorContinueAlign = false;
                ResidualErrorAlignSingleFrequency = false;
                LoFrequency = DEFAULT_LO_FREQUENCY;
                ArbLevel = DEFAULT_ARB_LEVEL;
                RFIOPort = 0.0;
                RFIOPort4Rx = 0.0;
                OverallScalingLevel = 0.2;
                SingleFrequency4ResidualError = -1.0;
                PxaAddress = String.Empty;
                IFFlatnessValidateOnlyAlignFrequencies = false;
                IFFlatnessValidateVerboseInfor = false;
                IFFlatnessValidateSave = false;
            }
        }

        /// <summary>
        /// Coverage record of the mSlope form: start in Hz, step in Hz and point count.
        /// </summary>
        [Serializable]
        private struct FreqCoverage
        {
            internal double start;
            internal double step;
            internal int n;
        }

        /// <summary>
        /// Band record of the mSlope form; response is copied by reference into alignData3Dim
        /// during Deserialize.
        /// </summary>
        [Serializable]
        private struct FrequencyBand
        {
            internal FreqCoverage freq;
            internal double[][][] response;
        }

        /// <summary>
        /// Measurement parameters that Align passes to IfResponseAlignment for the LO measurement.
        /// </summary>
        private struct ModulatorSettings
        {
            internal double SampleRate;
            internal int ChirpLength;
            internal int CaptureLength;
            internal int Averages;
            internal bool Validate;
            internal double LoFrequency;
            internal double ArbLevel;
            internal int Latency;
        }

        /// <summary>
        /// Settings shared by every residual point in SlopeAndOffset.
        /// </summary>
        [Serializable]
        private struct ResidualSettings
        {
            internal int Latency;
            internal Complex[] RefChirpSignal;
            internal int Averages;
            internal double SampleRate;
        }

        #endregion
	}
}
