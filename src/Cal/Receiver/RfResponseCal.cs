/*
 * Holds the receiver RF-response calibration: persisted per-port factory tables (FD1–FD4, HD1,
 * HD2), a rebuilt loopback table and IF attenuator settings, and turns them into per-port,
 * per-FE-gain-state total compensation arrays. GenerateTotalCompensationTable combines the factory
 * data with the alignment reference, full and fast dynamic drift read from the sibling cals in
 * ReceiverCal, after LoadTempCompTables has filled the temperature-coefficient lists. The query
 * methods then interpolate those arrays on the shared frequency grids in
 * mReferenceAlignmentFreqList and mReferenceAlignmentTcFreqList, so they need FinishConstruction
 * to have run first. The DataSet tables and the Update*FromTables overrides let the factory data
 * and attenuators be edited by table, row and column number.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Agilent.ModularInstruments.Core.DspLib;
using Agilent.ModularInstruments.Core.DspToolbox;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.DownConverter;
using Agilent.MimeVia.ModuleDriver.TRxModule.Modules.Cal.Receiver;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;
using Agilent.MimeVia.ModuleDriver.TRxModule.Common;
using System.Collections.Generic;
using System.Data;
using Agilent.MimeVia.ModuleDriver.TRxModule.Receiver;
using System.Reflection;

using static Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver.RxAlignConstant;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    /// <summary>
    /// Of the fields declared here, only the six factory calibration lists and the mATT9/mATT11
    /// arrays lack NonSerialized and are written by Serialize; everything else is rebuilt after
    /// construction or deserialization.
    /// </summary>
    [Serializable]
    public class RfResponseCal : BaseCal
    {
        /// <summary>
        /// Options read by Align; each flag selects one group of CSV dumps, and none of them
        /// changes the calibration data.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
        public class RfResponseCalAlignmentOptions : AlignmentOptionsBase
        {
            /// <summary>
            /// All three flags start false, so an options object that is not changed asks Align for
            /// no output.
            /// </summary>
            public RfResponseCalAlignmentOptions()
            {
                SaveOriginalData = false;
                SaveHandleData = false;
                SaveFinalData = false;
            }

            /// <summary>
            /// When true, Align writes the six factory lists exactly as stored, before the FE gain
            /// handler has processed them.
            /// </summary>
            public bool SaveOriginalData
            {
                get;
                set;
            }

            /// <summary>
            /// When true, Align writes _fd1…_hd2, the handler output kept from the last
            /// GenerateTotalCompensationTable run.
            /// </summary>
            public bool SaveHandleData
            {
                get;
                set;
            }

            /// <summary>
            /// When true, Align writes every total compensation slot twice: as real values ("state"
            /// files) and as magnitudes of the complex copies ("Hilbert" files).
            /// </summary>
            public bool SaveFinalData
            {
                get;
                set;
            }
        }

        /// <summary>
        /// These delegates let one generic query routine do the same interpolation and temperature
        /// arithmetic on double arrays (QueryRFResponse) and on Complex arrays (QueryRFResponseIQ).
        /// </summary>
        private delegate T AddDelegate<T>(T x, T y);
        private delegate T InterpolateDelegate<T>(T[] samples, double index, int minIndex, int maxIndex, int degree);
        private delegate T MultDelegate<T>(T x, double y);

        #region Constant Variables
        internal const double MinmumFrquencyStep = 10000000;

        /// <summary>
        /// Passed to the CsvReader constructor when the temperature-coefficient files are read.
        /// </summary>
        const short m_FreqList_NUMBER = 1000;
        /// <summary>
        /// Each port table has 39 FE gain states. GenerateFactoryCalibrationTable labels index i as
        /// 2*i-44, so index 0 is -44, index 22 is 0 and index 38 is 32, which is the same set that
        /// QueryRFResponseTarget scans.
        /// </summary>
        const short m_FEGainStates_NUMBER = 39;
        /// <summary>
        /// The alignment reference has 46 rows. The drift code also uses rows 40–45, which lie
        /// above the 39 port states.
        /// </summary>
        const short m_FEGainStates_Reference_NUMBER = 46;
        /// <summary>
        /// The fast dynamic data has three rows. Row 0 serves states 0–22, row 1 serves states
        /// 23–30 and row 2 serves states 31–38.
        /// </summary>
        const short m_FEGainStates_FastDynamic_NUMBER = 3;
        /// <summary>
        /// There are seven total compensation slots: 0 FD1, 1 FD2, 2 HD1, 3 HD2, 4 loopback, 5 FD3,
        /// 6 FD4. This order is not the PORT_* numbering (PORT_FD3 is 6, but its slot is 5).
        /// </summary>
        const short m_TotalCompensation_NUMBER = 7;
        /// <summary>
        /// The number of points in a default temperature-coefficient state when no zero table is
        /// asked for.
        /// </summary>
        const short m_TCFreqList_NUMBER = 50;

        /// <summary>
        /// Each port owns 39 consecutive table numbers. Number 196 falls between the loopback and
        /// FD3 ranges and belongs to the IF attenuator table. For example, table 100 is in 79–117,
        /// so it is HD1 with FE gain index 21.
        /// </summary>
        const short m_FactoryCalibrationFD1_NUMBER_MIN = 1;
        const short m_FactoryCalibrationFD1_NUMBER_MAX = 39;
        const short m_FactoryCalibrationFD2_NUMBER_MIN = 40;
        const short m_FactoryCalibrationFD2_NUMBER_MAX = 78;
        const short m_FactoryCalibrationHD1_NUMBER_MIN = 79;
        const short m_FactoryCalibrationHD1_NUMBER_MAX = 117;
        const short m_FactoryCalibrationHD2_NUMBER_MIN = 118;
        const short m_FactoryCalibrationHD2_NUMBER_MAX = 156;
        const short m_FactoryCalibrationLoopBack_NUMBER_MIN = 157;
        const short m_FactoryCalibrationLoopBack_NUMBER_MAX = 195;
        const short m_FactoryCalibrationFD3_NUMBER_MIN = 197;
        const short m_FactoryCalibrationFD3_NUMBER_MAX = 235;
        const short m_FactoryCalibrationFD4_NUMBER_MIN = 236;
        const short m_FactoryCalibrationFD4_NUMBER_MAX = 274;

        /// <summary>
        /// Port codes are stored in FEGain.port and given to GetPortRefGain. PORT_NONE tags the
        /// internal temperature-coefficient list.
        /// </summary>
        const int PORT_NONE = 0;
        const int PORT_FD1 = 1;
        const int PORT_FD2 = 2;
        const int PORT_HD1 = 3;
        const int PORT_HD2 = 4;
        const int PORT_LOOP = 5;
        const int PORT_FD3 = 6;
        const int PORT_FD4 = 7;

        /// <summary>
        /// A fixed value subtracted from states 23–26 when the loopback-normalized alignment table
        /// is built, in place of the measured state-26 row.
        /// </summary>
        const double LOOPBACK_NORMALIZATION_AT_FE8 = -9.8;

        /// <summary>
        /// The degree given to DspToolbox.Interpolate. The guards around each call also need more
        /// than three points in the band and indexFreq + 3 inside the array.
        /// </summary>
        const int INTERPOLATION_DEGREE = 3;
        #endregion

        #region Fields
        /// <summary>
        /// The persisted factory tables. Each holds 39 FEGain entries indexed by FE gain index, and
        /// each entry has a list of band/frequency/amp points.
        /// </summary>
        private List<FEGain> mFactoryCalibrationFD1;
        private List<FEGain> mFactoryCalibrationFD2;
        private List<FEGain> mFactoryCalibrationFD3;
        private List<FEGain> mFactoryCalibrationFD4;
        private List<FEGain> mFactoryCalibrationHD1;
        private List<FEGain> mFactoryCalibrationHD2;
        [NonSerialized]
        private List<FEGain> mFactoryCalibrationLoopBack;
        [NonSerialized]
        private List<FEGain> mTemperatureCoefficientFD1;
        [NonSerialized]
        private List<FEGain> mTemperatureCoefficientFD2;
        [NonSerialized]
        private List<FEGain> mTemperatureCoefficientFD3;
        [NonSerialized]
        private List<FEGain> mTemperatureCoefficientFD4;
        [NonSerialized]
        private List<FEGain> mTemperatureCoefficientHD1;
        [NonSerialized]
        private List<FEGain> mTemperatureCoefficientHD2;
        [NonSerialized]
        private List<FEGain> mTemperatureCoefficientLoopBack;
        [NonSerialized]
        private List<FEGain> mTCCoefficientInternal;

        /// <summary>
        /// The IF attenuator settings, one entry per IF path × output filter pair, located by
        /// GetAttenIndex. The value -1 means "not set", and Serialize tests for it.
        /// </summary>
        private int[] mATT9, mATT11;

        [NonSerialized]
        private double mAlignmentTemperature;
        [NonSerialized]
        private double mAlignmentRefTemperature;
        [NonSerialized]
        private double[] mCalibrationTemperature;

        [NonSerialized]
        private List<FEGain> mFactoryAlignmentReference;
        [NonSerialized]
        private List<FEGain> mFullDynamicAlignment;
        [NonSerialized]
        private List<FEGain> mFastDynamicAlignment;

        [NonSerialized]
        private FreqList[] mReferenceAlignmentFreqList;
        [NonSerialized]
        private FreqList[] mReferenceAlignmentTcFreqList;
        [NonSerialized]
        private double[][][] mTotalCompensation;
        [NonSerialized]
        private Complex[][][] mTotalCompensationComplex;
        [NonSerialized]
        private double[][][] mTemperatureCoefficientPort;
        [NonSerialized]
        private double[][] mTemperatureCoefficientInternal;
        [NonSerialized]
        private Complex[][][] mTemperatureCoefficientPortComplex;
        [NonSerialized]
        private Complex[][] mTemperatureCoefficientInternalComplex;

        [NonSerialized]
        private double[][] ConversionCompensation;
        [NonSerialized]
        private FreqList[] mConversionGainFreqList;
        /// <summary>
        /// Set once by GenerateTotalCompensationTable if it is still null, or at any time through
        /// UpdateConversionGain.
        /// </summary>
        [NonSerialized]
        internal List<FEGain> ConversionGainFegainList;

        [NonSerialized]
        private List<FEGain> _fd1;
        [NonSerialized]
        private List<FEGain> _fd2;
        [NonSerialized]
        private List<FEGain> _fd3;
        [NonSerialized]
        private List<FEGain> _fd4;
        [NonSerialized]
        private List<FEGain> _hd1;
        [NonSerialized]
        private List<FEGain> _hd2;
        #endregion

        /// <summary>
        /// The serialized lists must exist before SetDefaultValues, because that method clears them
        /// before filling them with zeroed default states.
        /// </summary>
        internal RfResponseCal()
        {
            InitializeSerializedObjects();
            SetDefaultValues(true);
            SetDefaultIfAttenuators();
        }

        protected override void InitializeProperties()
        {
            Name = "RxRfResponse";
            ID = 7;
            Version = 1;
            DataSource = CalDataSources.Default;
            TimeStamp = DateTime.Now;
            DataSize = 0;
            Temperature = 0;
        }

        protected override void InitializeAlignmentOptions()
        {
            AlignOptions = new RfResponseCalAlignmentOptions();
        }

        /// <summary>
        /// Creates the six persisted lists empty. Callers then fill them with SetDefaultValues.
        /// </summary>
        private void InitializeSerializedObjects()
        {
            mFactoryCalibrationFD1 = new List<FEGain>();
            mFactoryCalibrationFD2 = new List<FEGain>();
            mFactoryCalibrationFD3 = new List<FEGain>();
            mFactoryCalibrationFD4 = new List<FEGain>();
            mFactoryCalibrationHD1 = new List<FEGain>();
            mFactoryCalibrationHD2 = new List<FEGain>();
        }

        /// <summary>
        /// Allocates every non-persisted container. The outer arrays are sized from the constants,
        /// and their inner rows are filled later by GenerateTemperatureCoefficientCompensation and
        /// GenerateTotalCompensationTable.
        /// </summary>
        protected override void InitializeNonSerializedObjects()
        {
            mFactoryCalibrationLoopBack = new List<FEGain>();
            mTemperatureCoefficientFD1 = new List<FEGain>();
            mTemperatureCoefficientFD2 = new List<FEGain>();
            mTemperatureCoefficientFD3 = new List<FEGain>();
            mTemperatureCoefficientFD4 = new List<FEGain>();
            mTemperatureCoefficientHD1 = new List<FEGain>();
            mTemperatureCoefficientHD2 = new List<FEGain>();
            mTemperatureCoefficientLoopBack = new List<FEGain>();
            mTCCoefficientInternal = new List<FEGain>();

            mAlignmentTemperature = 0;
            mAlignmentRefTemperature = 0;
            mCalibrationTemperature = new double[m_TotalCompensation_NUMBER];

            mReferenceAlignmentFreqList = new FreqList[m_FEGainStates_Reference_NUMBER];
            mReferenceAlignmentTcFreqList = new FreqList[m_FEGainStates_Reference_NUMBER];

            // These are only the outer slot arrays; GenerateTotalCompensationTable allocates each
            // [slot][state] row to that state's grid length.
            mTotalCompensation = new double[m_TotalCompensation_NUMBER][][];
            mTotalCompensationComplex = new Complex[m_TotalCompensation_NUMBER][][];
            mTemperatureCoefficientPort = new double[m_TotalCompensation_NUMBER][][];
            mTemperatureCoefficientInternal = new double[m_FEGainStates_NUMBER][];
            mTemperatureCoefficientPortComplex = new Complex[m_TotalCompensation_NUMBER][][];
            mTemperatureCoefficientInternalComplex = new Complex[m_FEGainStates_NUMBER][];

            // The loopback table gets defaults with real frequencies (toZeros false), starting at
            // table number 157 and tagged PORT_LOOP.
            CreateDefaultFeGainTable(mFactoryCalibrationLoopBack, false, m_FactoryCalibrationLoopBack_NUMBER_MIN, PORT_LOOP); 

            // Drops the cached DataSet, so the editable tables are regenerated from the lists
            // rebuilt here.
            m_dataSet = null;
        }

        protected override void InitializeOptionalFields()
        {
            // If any of FD1, FD2, HD1 or HD2 failed to deserialize, all six lists are rebuilt with
            // frequency defaults. SetDefaultValues(false) leaves the attenuators alone; the next
            // check covers them.
            if (DeserializationError())
            {
                InitializeSerializedObjects();
                SetDefaultValues(false);
            }
            // The attenuators are reset to -1 when missing, or when the stored length no longer
            // equals the configured IFPathSum.
            if (mATT9 == null || mATT9.Length != RxAlignConfiguration.IFPathSum)
            {
                SetDefaultIfAttenuators();
            }
            // A stream without FD3/FD4 gets deep copies of FD1/FD2. The copies keep FD1/FD2's port
            // and table numbers until GenerateTotalCompensationTable retags them as PORT_FD3/FD4
            // starting at 197/236.
            if (mFactoryCalibrationFD3 == null)
            {
                mFactoryCalibrationFD3 = mFactoryCalibrationFD1.DeepClone();                
            }

            if (mFactoryCalibrationFD4 == null)
            {
                mFactoryCalibrationFD4 = mFactoryCalibrationFD2.DeepClone();                
            }
        }

        /// <summary>
        /// The TC tables must load first, because GenerateTotalCompensationTable calls
        /// GenerateTemperatureCoefficientCompensation, which indexes 39 entries of
        /// mTCCoefficientInternal.
        /// </summary>
        public override void FinishConstruction()
        {
            LoadTempCompTables();
            GenerateTotalCompensationTable();
        }

        public override int NumberOfTables
        {
            get
            {
                return 400;
            }
        }

        /// <summary>
        /// GenerateTotalCompensationTable reads AdditionalTemperatures[0] to [3].
        /// </summary>
        public override int NumberOfAdditionalTemperatures
        {
            get { return 5; }
        }

        /// <summary>
        /// Only indexes 1–4 reach the base class; 0 and anything at or above 5 are ignored here.
        /// </summary>
        public override void SetTimeStamp(DateTime ts, int index)
        {
            if (index > 0 && index < 5)
            {
                base.SetTimeStamp(ts, index);
            }
        }

        /// <summary>
        /// Returns the live jagged array rather than a copy, so any change a caller makes shows up
        /// in later queries.
        /// </summary>
        public double[][][] TotalCompenstaionTable
        {
            get { return mTotalCompensation; }
        }

        #region Serialization
        /// <summary>
        /// Before writing, unset attenuators (first entry -1) are filled from StepCal, but only
        /// when FD1 holds real data.
        /// </summary>
        internal override byte[] Serialize()
        {
            MemoryStream stream = new MemoryStream();
            if (mATT9[0] == -1 && !DataIsZero())
            {
                ReadIFAttenuatorsFromStepCal();
            }
            ObjectFormatter.Serialize(stream, this);
            return stream.ToArray();
        }

        /// <summary>
        /// Looks only at the first point of the first FD1 state. Band, frequency and amp all 0 is
        /// taken as zeroed default data.
        /// </summary>
        private bool DataIsZero()
        {
            Point pt = mFactoryCalibrationFD1[0].PointList[0];
            return pt.band == 0 && pt.frequency == 0 && pt.amp == 0;
        }

        /// <summary>
        /// Visits every configured IF path × output filter pair, maps the pair to its flat index,
        /// and copies StepCal's PreAtt/PostAtt into mATT9/mATT11.
        /// </summary>
        private void ReadIFAttenuatorsFromStepCal()
        {
            ReceiverCal cal = CalModels as ReceiverCal;
            for (int i = 0; i < RxAlignConfiguration.AlignConfiguration.IFPaths.Length; i++)
            {
                for (int j = 0; j < RxAlignConfiguration.AlignConfiguration.IfOutfilters.Length; j++)
                {
                    int index = GetAttenIndex(RxAlignConfiguration.AlignConfiguration.IFPaths[i].IfPath, RxAlignConfiguration.AlignConfiguration.IfOutfilters[j].IfFilter);
                    IfAttenSetting setting = cal.StepCal.QueryATTIndex(RxAlignConfiguration.AlignConfiguration.IfOutfilters[j].IfFilter, RxAlignConfiguration.AlignConfiguration.IFPaths[i].IfPath);
                    mATT9[index] = setting.PreAtt;
                    mATT11[index] = setting.PostAtt;
                }
            }

        }

        /// <summary>
        /// OnDeserialized runs on the result before it is returned, so the object is complete by
        /// the time the caller receives it.
        /// </summary>
        internal static RfResponseCal Deserialize(byte[] data)
        {
            MemoryStream stream = new MemoryStream(data);
            RfResponseCal obj = ObjectFormatter.Deserialize(stream) as RfResponseCal;
            obj.OnDeserialized();
            return obj;
        }

        // Removes trailing empty points from each FE gain state and,
        // when given, sets its port and table number.
        private void FixCalibrationData(List<FEGain> data)
        {
            // Passing 0 for port and tableStart means "trim only"; existing port and table numbers
            // are kept.
            FixCalibrationData(data, 0, 0);
        }

        /// <summary>
        /// When port or tableStart is non-zero, each entry is retagged. Its table number becomes
        /// tableStart plus its index, e.g. FD3 index 5 becomes 202. The updated entry is then
        /// stored back into the list.
        /// </summary>
        private void FixCalibrationData(List<FEGain> data, int port, int tableStart)
        {
            for (int fegain = 0; fegain < data.Count; fegain++)
            {
                bool changed = false;
                FEGain gain = data[fegain];
                if (port != 0)
                {
                    gain.port = port;
                    changed = true;
                }
                if(tableStart != 0)
                {
                    gain.tablenumber = tableStart + fegain;
                    changed = true;
                }
                if(changed)
                {
                    data[fegain] = gain;
                }
                List<Point> l = gain.PointList;

                // Scans backwards. start marks the earliest point of the trailing run whose band
                // and frequency are both 0 (amp is ignored). For points [A, B, 0, 0], start
                // reaches 2 and RemoveRange(2, 2) drops the last two. If no point is non-zero, the
                // loop ends and nothing is removed.
                int start = -1;
                int end = l.Count - 1;
                for(int pt = end; pt >= 0; pt--)
                {
                    if(l[pt].band != 0 || l[pt].frequency != 0)
                    {
                        if(start == -1)
                        {
                            break;
                        }
                        l.RemoveRange(start, end - start + 1);
                        break;
                    }
                    else
                    {
                        start = pt;
                    }
                }
            }
        }

        /// <summary>
        /// Only four lists are checked; missing FD3/FD4 are handled separately in
        /// InitializeOptionalFields.
        /// </summary>
        private bool DeserializationError()
        {
            return ((mFactoryCalibrationFD1 == null) || (mFactoryCalibrationFD2 == null)
                || (mFactoryCalibrationHD1 == null) || (mFactoryCalibrationHD2 == null));
        }
        #endregion

        #region methods
        /// <summary>
        /// Resolves a table number to its list, FE gain index and port through the range constants;
        /// see the worked example at the constants. Numbers 196 and above 274 leave the list null.
        /// </summary>
        private void GetTable(int tableNumber, out List<FEGain> ListFEGain, out int feGainIndex, out int port)
        {
            ListFEGain = null;
            feGainIndex = 0;
            port = 0;
            if (tableNumber <= m_FactoryCalibrationFD1_NUMBER_MAX)
            {
                ListFEGain = mFactoryCalibrationFD1;
                feGainIndex = tableNumber - m_FactoryCalibrationFD1_NUMBER_MIN;
                port = PORT_FD1;
            }
            else if (tableNumber <= m_FactoryCalibrationFD2_NUMBER_MAX)
            {
                ListFEGain = mFactoryCalibrationFD2;
                feGainIndex = tableNumber - m_FactoryCalibrationFD2_NUMBER_MIN;
                port = PORT_FD2;
            }
            else if (tableNumber <= m_FactoryCalibrationHD1_NUMBER_MAX)
            {
                ListFEGain = mFactoryCalibrationHD1;
                feGainIndex = tableNumber - m_FactoryCalibrationHD1_NUMBER_MIN;
                port = PORT_HD1;
            }
            else if (tableNumber <= m_FactoryCalibrationHD2_NUMBER_MAX)
            {
                ListFEGain = mFactoryCalibrationHD2;
                feGainIndex = tableNumber - m_FactoryCalibrationHD2_NUMBER_MIN;
                port = PORT_HD2;
            }
            else if (tableNumber <= m_FactoryCalibrationLoopBack_NUMBER_MAX)
            {
                ListFEGain = mFactoryCalibrationLoopBack;
                feGainIndex = tableNumber - m_FactoryCalibrationLoopBack_NUMBER_MIN;
                port = PORT_LOOP;
            }
            else if (tableNumber >= m_FactoryCalibrationFD3_NUMBER_MIN && tableNumber <= m_FactoryCalibrationFD3_NUMBER_MAX)
            {
                ListFEGain = mFactoryCalibrationFD3;
                feGainIndex = tableNumber - m_FactoryCalibrationFD3_NUMBER_MIN;
                port = PORT_FD3;
            }
            else if (tableNumber >= m_FactoryCalibrationFD4_NUMBER_MIN && tableNumber <= m_FactoryCalibrationFD4_NUMBER_MAX)
            {
                ListFEGain = mFactoryCalibrationFD4;
                feGainIndex = tableNumber - m_FactoryCalibrationFD4_NUMBER_MIN;
                port = PORT_FD4;
            }
        }

        /// <summary>
        /// Resets one FE gain state to zeros and refreshes the grid for that list. Number 196
        /// resets only the attenuators. Any other number with no list returns false.
        /// </summary>
        protected override bool ResetTable(int tableNumber)
        {
            List<FEGain> ListFEGain;
            int feGainIndex;
            int port;
            GetTable(tableNumber, out ListFEGain, out feGainIndex, out port);
            if (ListFEGain == null)
            {
                if (tableNumber > m_FactoryCalibrationLoopBack_NUMBER_MAX && tableNumber < m_FactoryCalibrationFD3_NUMBER_MIN)
                {
                    SetDefaultIfAttenuators();
                    return true;
                }
                return false;
            }
            CreateDefaultFeGainState(ListFEGain, feGainIndex, true, tableNumber, port);
            RfResponseUtility.FillOutTable(ListFEGain, m_dataSet);
            //add for IF attenuator
            SetDefaultIfAttenuators();
            return true;
        }

        /// <summary>
        /// Zeros the six persisted tables and the attenuators, then refreshes every grid. The
        /// loopback table keeps its non-zero defaults because SetDefaultValues does not touch it.
        /// </summary>
        protected override bool ResetTables()
        {
            SetDefaultValues(true);
            RfResponseUtility.FillOutTable(mFactoryCalibrationFD1, m_dataSet); 
            RfResponseUtility.FillOutTable(mFactoryCalibrationFD2, m_dataSet);
            RfResponseUtility.FillOutTable(mFactoryCalibrationFD3, m_dataSet);
            RfResponseUtility.FillOutTable(mFactoryCalibrationFD4, m_dataSet);
            RfResponseUtility.FillOutTable(mFactoryCalibrationHD1, m_dataSet);
            RfResponseUtility.FillOutTable(mFactoryCalibrationHD2, m_dataSet);
            RfResponseUtility.FillOutTable(mFactoryCalibrationLoopBack, m_dataSet);
            return true;
        }

        /// <summary>
        /// With toZeros true, every state gets zero points and the attenuators go back to -1. With
        /// false, the states get the default frequency grid and the attenuators are left as they
        /// are.
        /// </summary>
        public void SetDefaultValues(bool toZeros)
        {
            mFactoryCalibrationFD1.Clear();
            mFactoryCalibrationFD2.Clear();
            mFactoryCalibrationFD3.Clear();
            mFactoryCalibrationFD4.Clear();
            mFactoryCalibrationHD1.Clear();
            mFactoryCalibrationHD2.Clear();

            CreateDefaultFeGainTable(mFactoryCalibrationFD1, toZeros, m_FactoryCalibrationFD1_NUMBER_MIN, PORT_FD1);
            CreateDefaultFeGainTable(mFactoryCalibrationFD2, toZeros, m_FactoryCalibrationFD2_NUMBER_MIN, PORT_FD2);
            CreateDefaultFeGainTable(mFactoryCalibrationFD3, toZeros, m_FactoryCalibrationFD3_NUMBER_MIN, PORT_FD3);
            CreateDefaultFeGainTable(mFactoryCalibrationFD4, toZeros, m_FactoryCalibrationFD4_NUMBER_MIN, PORT_FD4);
            CreateDefaultFeGainTable(mFactoryCalibrationHD1, toZeros, m_FactoryCalibrationHD1_NUMBER_MIN, PORT_HD1);
            CreateDefaultFeGainTable(mFactoryCalibrationHD2, toZeros, m_FactoryCalibrationHD2_NUMBER_MIN, PORT_HD2);
            if(toZeros)
                SetDefaultIfAttenuators();
        }

        /// <summary>
        /// Clears each list before loading it, so reloading never appends to old data.
        /// </summary>
        private void LoadTempCompTables()
        {
            mTemperatureCoefficientFD1.Clear();
            mTemperatureCoefficientFD2.Clear();
            mTemperatureCoefficientFD3.Clear();
            mTemperatureCoefficientFD4.Clear();
            mTemperatureCoefficientHD1.Clear();
            mTemperatureCoefficientHD2.Clear();
            mTemperatureCoefficientLoopBack.Clear();
            mTCCoefficientInternal.Clear();
            LoadTempCompTable(mTemperatureCoefficientFD1, PORT_FD1, "TC_FD1.csv");
            LoadTempCompTable(mTemperatureCoefficientFD2, PORT_FD2, "TC_FD2.csv");
            LoadTempCompTable(mTemperatureCoefficientFD3, PORT_FD3, "TC_FD3.csv");
            LoadTempCompTable(mTemperatureCoefficientFD4, PORT_FD4, "TC_FD4.csv");
            LoadTempCompTable(mTemperatureCoefficientHD1, PORT_HD1, "TC_HD1.csv");
            LoadTempCompTable(mTemperatureCoefficientHD2, PORT_HD2, "TC_HD2.csv");
            LoadTempCompTable(mTemperatureCoefficientLoopBack, PORT_LOOP, "TC_Loop.csv");
            LoadTempCompTable(mTCCoefficientInternal, PORT_NONE, "TC_Internal.csv");
        }

        /// <summary>
        /// With no file name, builds 39 default states with amp 0 and 50 points at (n+1)×1e8, i.e.
        /// 1e8 up to 5e9.
        /// </summary>
        private void LoadTempCompTable(List<FEGain> ListFeGain, int port, string fileName)
        {
            if (fileName == null || fileName == string.Empty)
            {
                for (int i = 0; i < m_FEGainStates_NUMBER; i ++)
                {
                    int FeGainState = RfResponseUtility.FeGainIndexToState(i);
                    CreateDefaultTcTable(ListFeGain, i, FeGainState, false, 0, port);
                }

                return;
            }
            // File layout: comment lines start with '#'. The first remaining line is skipped as a
            // header. Then come 39 rows: the FE gain state, followed by band, frequency, amp
            // triplets. A row of 7 fields therefore holds 2 points.
            try
            {
                using (Stream myStream = TRxModuleUtility.ReadFromFileOrEmbeddedResource(fileName, TRxConfiguration))
                {
                    if (myStream == null)
                    {
                        throw new Exception(string.Format("Cannot open {0}", fileName));
                    }
                    CsvReader csv = new CsvReader(myStream, m_FreqList_NUMBER);
                    // A fixed "en" culture makes the point values parse with '.' decimals whatever
                    // the machine's culture is.
                    System.Globalization.CultureInfo c = new System.Globalization.CultureInfo("en");
                    string[] lineFields = ReadTableLine(csv);
                    for (int i = 0; i < m_FEGainStates_NUMBER; i++)
                    {
                        if ((lineFields = ReadTableLine(csv)) == null)
                        {
                            throw new Exception("TC table does not contain one row per FE Gain State");
                        }
                        // Any field count other than 1 + 3n is rejected.
                        if (((lineFields.Length - 1) % 3) != 0)
                        {
                            throw new Exception("TC table does not contain enough columns");
                        }
                        int FreqListLength = (lineFields.Length - 1) / 3;
                        FEGain GainStateCal = new FEGain();
                        GainStateCal.FEGainState = int.Parse(lineFields[0]);
                        GainStateCal.port = port;
                        // Rows must appear in FE gain index order; FeGainIndexToState(i) gives the
                        // state expected on row i.
                        if (GainStateCal.FEGainState != RfResponseUtility.FeGainIndexToState(i))
                        {
                            throw new Exception("TC table row contains wrong FE Gain State");
                        }
                        GainStateCal.PointList = new List<Point>();
                        Point pt = new Point();
                        for (int y = 0; y < FreqListLength; y++)
                        {
                            pt.band = int.Parse(lineFields[y * 3 + 1], c);
                            pt.frequency = double.Parse(lineFields[y * 3 + 2], c);
                            pt.amp = double.Parse(lineFields[y * 3 + 3], c);
                            pt.index = y;
                            GainStateCal.PointList.Add(pt);
                        }
                        ListFeGain.Add(GainStateCal);
                    }
                }
            }
            catch (Exception ex)
            {
                // On any failure, the defaults overwrite the rows already added (index < Count)
                // and append the rest, so the list still ends with exactly 39 states.
                LoadTempCompTable(ListFeGain, port, null);
            }

        }

        /// <summary>
        /// Returns the next line whose first field does not start with '#', or null at end of
        /// input.
        /// </summary>
        string[] ReadTableLine(CsvReader csv)
        {
            string[] lineFields;
            do
            {
                if (csv.Read() == 0)
                {
                    return null;
                }
                lineFields = csv.GetPopulatedFields();
            } while (lineFields[0][0] == '#');
            return lineFields;
        }

        /// <summary>
        /// Builds a whole port table through RfResponseCalDefaultTable, passing GetPortRefGain so
        /// it can look up each port's reference gain. toZeros also selects the frequency list used.
        /// </summary>
        private void CreateDefaultFeGainTable(List<FEGain> ListFEGain, bool toZeros, int startIndex, int port)
        {
            RfResponseCalDefaultTable table
                = new RfResponseCalDefaultTable(GetPortRefGain);
            FrequencyBandList FreqVlaueList = FrequencyListUtil.GetFrequencyList(toZeros);
            table.CreateDefaultFeGainTable(ListFEGain, startIndex, m_FEGainStates_NUMBER, port, FreqVlaueList, toZeros);
        }

        private void CreateDefaultFeGainState(List<FEGain> ListFEGain, int feGainIndex, bool toZeros, int tableNumber, int port)
        {
            RfResponseCalDefaultTable table = new RfResponseCalDefaultTable(GetPortRefGain);

            FrequencyBandList FreqVlaueList = FrequencyListUtil.GetFrequencyList(toZeros);

                table.CreateDefaultFeGainState(ListFEGain, feGainIndex,
                tableNumber, port, FreqVlaueList, toZeros);
        }

        /// <summary>
        /// Ports with no case (FD3, FD4, PORT_NONE) get 0.
        /// </summary>
        private double GetPortRefGain(int port)
        {
            double refGain = 0.0;
            switch (port)
            {
                case PORT_FD1:
                    refGain = -8.0;
                    break;
                case PORT_FD2:
                    refGain = -8.0;
                    break;
                case PORT_HD1:
                    refGain = -1.0;
                    break;
                case PORT_HD2:
                    refGain = -1.0;
                    break;
                case PORT_LOOP:
                    refGain = -18.0;
                    break;
            }
            return refGain;
        }

        /// <summary>
        /// With toZeros true, the state gets 5 points (50/10) with zero band and frequency.
        /// Otherwise it gets 50 points at 1e8 steps, banded by DownConverterSubModule. A new state
        /// is appended at the end, not at feGainIndex, so callers fill indexes in ascending order.
        /// </summary>
        private void CreateDefaultTcTable(List<FEGain> ListFEGain, int feGainIndex, 
            int feGainState, bool toZeros, double defaultVal, int port)
        {
            Point p = new Point();
            p.amp = defaultVal;
            FEGain fegainState = new FEGain();
            fegainState.FEGainState = feGainState;
            fegainState.PointList = new List<Point>();
            int numPoints = m_TCFreqList_NUMBER;
            double freq = 1e8;
            if (toZeros)
            {
                numPoints /= 10;
                freq *= 10;
            }
            for (int pointNum = 0; pointNum < numPoints; pointNum++)
            {

                double freqThisPoint = (pointNum + 1) * freq;
                p.frequency = toZeros ? 0 : freqThisPoint;
                p.band = toZeros ? 0 : DownConverterSubModule.FrequencyBand(freqThisPoint, true);
                p.index = pointNum;
                fegainState.PointList.Add(p);
            }

            fegainState.port = port;
            if (ListFEGain.Count > feGainIndex)
            {
                ListFEGain[feGainIndex] = fegainState;
            }
            else
            {
                ListFEGain.Add(fegainState);
            }
        }

        /// <summary>
        /// Allocates fresh arrays every time, so any reference to the old arrays is left behind.
        /// </summary>
        private void SetDefaultIfAttenuators()
        {
            mATT9 = new int[RxAlignConfiguration.IFPathSum];
            mATT11 = new int[mATT9.Length];
            for (int i = 0; i < mATT9.Length; i++)
            {
                mATT9[i] = -1;
                mATT11[i] = -1;
            }
        }
        #endregion

        /// <summary>
        /// The order of Add calls sets table numbers. If each port table adds one DataTable,
        /// FD1–Loopback take 195 tables, the attenuator table is the 196th (matching GetTable's
        /// gap), and FD3/FD4 follow from 197. Moving FD3/FD4 earlier would break that mapping.
        /// </summary>
        protected override void GenerateTables()
        {
            base.GenerateTables();
            m_dataSet.Tables.Clear();
            GenerateFactoryCalibrationTable(m_dataSet, mFactoryCalibrationFD1, "FD1");
            GenerateFactoryCalibrationTable(m_dataSet, mFactoryCalibrationFD2, "FD2");
            GenerateFactoryCalibrationTable(m_dataSet, mFactoryCalibrationHD1, "HD1");
            GenerateFactoryCalibrationTable(m_dataSet, mFactoryCalibrationHD2, "HD2");
            GenerateFactoryCalibrationTable(m_dataSet, mFactoryCalibrationLoopBack, "Loopback");
            GenerateNominalIfAttenuatorTable(m_dataSet);

            GenerateFactoryCalibrationTable(m_dataSet, mFactoryCalibrationFD3, "FD3");
            GenerateFactoryCalibrationTable(m_dataSet, mFactoryCalibrationFD4, "FD4");
        }

        #region Generate RF response tables

        /// <summary>
        /// Emits one DataTable per FE gain index, named by FE gain: i=0 gives "-44", i=22 gives
        /// "0", i=38 gives "32". It then fills them from the list.
        /// </summary>
        private void GenerateFactoryCalibrationTable(DataSet dataSet, List<FEGain> ListFEGain, string portName)
        {
            int numFeGain = 0;
            for (int i = 0; i < m_FEGainStates_NUMBER; i++)
            {
                numFeGain = 2 * (i % m_FEGainStates_NUMBER) - 44;
                string tableName = "Factory Calibration port" + portName + " FEGain:" + numFeGain.ToString();
                RfResponseUtility.GenerateTable(
                m_dataSet, tableName,
                ListFEGain[i]);
            }

            RfResponseUtility.FillOutTable(ListFEGain, dataSet);
        }

        /// <summary>
        /// One row per attenuator index with columns ATT9 and ATT11. Its TableNumber is the table
        /// count after the add.
        /// </summary>
        private void GenerateNominalIfAttenuatorTable(DataSet dataSet)
        {
            DataTable table = m_dataSet.Tables.Add("NominalIFAttenuators");
            table.ExtendedProperties.Add("TableNumber", dataSet.Tables.Count);
            table.Columns.Add("ATT9", typeof(int));
            table.Columns.Add("ATT11", typeof(int));
            for (int i = 0; i < mATT9.Length; i++)
            {
                table.Rows.Add(new object[] { mATT9[i], mATT11[i] });
            }
        }

        /// <summary>
        /// Resolves the list for the table number and hands the probe FEGain to AddFEGainToList,
        /// which returns the point list to edit. The result is false when the number maps to no
        /// list.
        /// </summary>
        private bool CheckTableNumber(out List<Point> ListPoints, int tableNumber, FEGain FEGainState)
        {
            List<FEGain> ListFEGain;
            int feGainIndex;
            int port;
            GetTable(tableNumber, out ListFEGain, out feGainIndex, out port);
            ListPoints = null;
            if (ListFEGain == null)
            {
                return false;
            }
            return RfResponseUtility.AddFEGainToList(ListFEGain, FEGainState, out
                ListPoints);
        }

        /// <summary>
        /// Finds the DataTable whose TableNumber matches. The attenuator table goes to
        /// UpdateNominalIfAttenuators. Otherwise the value is written into the stored point at
        /// rowNumber and into the DataTable through AddPoint.
        /// </summary>
        protected override bool UpdateSingleValueFromTables(int tableNumber, int rowNumber, int columnNumber, double value)
        {
            bool updated = false;
            foreach (DataTable table in m_dataSet.Tables)
            {
                if (tableNumber == (int)table.ExtendedProperties["TableNumber"])
                {
                    if (table.TableName == "NominalIFAttenuators")
                    {
                        return UpdateNominalIfAttenuators(rowNumber, columnNumber, value, null, null);
                    }
                    List<Point> ListPoints = new List<Point>();
                    FEGain FEGainValues = new FEGain();
                    FEGainValues.PointList = new List<Point>();
                    Point PointValue = new Point();
                    RfResponseUtility.GeneratePoint(ref PointValue, columnNumber, value);
                    PointValue.index = rowNumber;
                    FEGainValues.PointList.Add(PointValue);
                    FEGainValues.tablenumber = tableNumber;
                    if (!CheckTableNumber(out ListPoints, tableNumber, FEGainValues))
                    {
                        updated = true;
                        break;
                    }
                    Point p = new Point();
                    RfResponseUtility.CheckPoint(ListPoints, rowNumber, out p);
                    RfResponseUtility.GeneratePoint(ref p, columnNumber, value);
                    RfResponseUtility.AddPoint(ref ListPoints, rowNumber, p, table);
                    updated = true;
                }
            }
            return updated;
        }

        /// <summary>
        /// For port tables, values must hold band, frequency and amp in that order. The attenuator
        /// table needs exactly two values, ATT9 then ATT11.
        /// </summary>
        protected override bool UpdateSingleRowFromTables(int tableNumber, int rowNumber, object[] values)
        {
            bool updated = false;
            foreach (DataTable table in m_dataSet.Tables)
            {
                if (tableNumber == (int)table.ExtendedProperties["TableNumber"])
                {
                    if (table.TableName == "NominalIFAttenuators")
                    {
                        if (values.Length != 2)
                        {
                            return false;
                        }
                        double[] vals = new double[2];
                        vals[0] = Convert.ToDouble(values[0]);
                        vals[1] = Convert.ToDouble(values[1]);
                        return UpdateNominalIfAttenuators(rowNumber, 0, 0, vals, null);
                    }
                    List<Point> ListPoints = new List<Point>();
                    FEGain FEGainValues = new FEGain();
                    FEGainValues.PointList = new List<Point>();
                    Point PointValue = new Point();
                    PointValue.band = Convert.ToInt32(values[0]); ;
                    PointValue.frequency = Convert.ToDouble(values[1]);
                    PointValue.amp = Convert.ToDouble(values[2]);
                    PointValue.index = rowNumber;
                    FEGainValues.PointList.Add(PointValue);
                    FEGainValues.tablenumber = tableNumber;
                    if (!CheckTableNumber(out ListPoints, tableNumber, FEGainValues))
                    {
                        updated = true;
                        break;
                    }
                    Point p = new Point();
                    RfResponseUtility.CheckPoint(ListPoints, rowNumber, out p);
                    p.band = Convert.ToInt32(values[0]); ;
                    p.frequency = Convert.ToDouble(values[1]);
                    p.amp = Convert.ToDouble(values[2]);
                    p.index = rowNumber;
                    RfResponseUtility.AddPoint(ref ListPoints, rowNumber, p, table);
                    updated = true;
                }
            }
            return updated;
        }

        /// <summary>
        /// values[i] is written to row i of the chosen column, starting at row 0.
        /// </summary>
        protected override bool UpdateSingleColumnFromTables(int tableNumber, int columnNumber, double[] values)
        {
            bool updated = false;
            foreach (DataTable table in m_dataSet.Tables)
            {
                if (tableNumber == (int)table.ExtendedProperties["TableNumber"])
                {
                    if (table.TableName == "NominalIFAttenuators")
                    {
                        return UpdateNominalIfAttenuators(0, columnNumber, 0, null, values);
                    }
                    List<Point> ListPoints = new List<Point>();
                    FEGain FEGainValues = new FEGain();
                    FEGainValues.PointList = new List<Point>();
                    Point PointValue = new Point();
                    for (int i = 0; i < values.Length; i++)
                    {
                        RfResponseUtility.GeneratePoint(ref PointValue, columnNumber, values[i]);
                        PointValue.index = i;
                        FEGainValues.PointList.Add(PointValue);
                    }
                    FEGainValues.tablenumber = tableNumber;
                    if (!CheckTableNumber(out ListPoints, tableNumber, FEGainValues))
                    {
                        updated = true;
                        break;
                    }
                    Point p = new Point();
                    for (int i = 0; i < values.Length; i++)
                    {
                        RfResponseUtility.CheckPoint(ListPoints, i, out p);
                        RfResponseUtility.GeneratePoint(ref p, columnNumber, values[i]);
                        p.index = i;
                        RfResponseUtility.AddPoint(ref ListPoints, i, p, table);
                    }
                    updated = true;
                }
            }
            return updated;
        }

        /// <summary>
        /// Validation runs before any write. Row updates write both columns, column updates need
        /// one value per attenuator index, and a single value goes to one cell. Each value is
        /// truncated by the int cast, e.g. 3.7 becomes 3.
        /// </summary>
        private bool UpdateNominalIfAttenuators(int row, int column, double value, double[] rowValues, double[] columnValues)
        {
            if (row < 0 || row >= mATT9.Length)
            {
                return false;
            }
            if (columnValues != null && columnValues.Length != mATT9.Length)
            {
                return false;
            }
            if (column < 0 || column > 1)
            {
                return false;
            }
            if (rowValues != null && rowValues.Length != 2)
            {
                return false;
            }
            if (rowValues != null)
            {
                mATT9[row] = (int)rowValues[0];
                mATT11[row] = (int)rowValues[1];
                return true;
            }
            if (columnValues != null)
            {
                for (int i = 0; i < mATT9.Length; i++)
                {
                    if (column == 0)
                    {
                        mATT9[i] = (int)columnValues[i];
                    }
                    else if (column == 1)
                    {
                        mATT11[i] = (int)columnValues[i];
                    }
                }
                return true;
            }
            if (column == 0)
            {
                mATT9[row] = (int)value;
            }
            else if (column == 1)
            {
                mATT11[row] = (int)value;
            }
            return true;
        }

        #endregion

        #region Alignment
        #region Generate compensation tables
        /// <summary>
        /// Beyond the primary reference, states 23–26 are made relative to state 26. In loopback
        /// mode, fixed constants replace the state-18 and state-26 rows. States 19–22 and 27–38
        /// pass through unchanged. In non-loopback mode, states 18 and 26 become 0.
        /// </summary>
        private void GenerateFactoryAlignmentTable
        (double[,] FactoryAlignmentTable, double[,] ReferenceAlignmentT1, bool loopbackNormalization)
        {
            // States up to 18 are normalized to state 18, the primary reference.
            int i = 0;
            int j = 0;
            for (i = 0; i <= 18; i++)
            {
                for (j = 0; j < mReferenceAlignmentFreqList[i].Length; j++)
                {
                    double normFactor = -25.8;
                    if (!loopbackNormalization)
                    {
                        normFactor = ReferenceAlignmentT1[18, j];
                    }
                    FactoryAlignmentTable[i, j] = ReferenceAlignmentT1[i, j] - normFactor;
                }
            }

            // These states keep their reference values as they are.
            for (i = 19; i <= 22; i++)
            {
                for (j = 0; j < mReferenceAlignmentFreqList[i].Length; j++)
                {
                    FactoryAlignmentTable[i, j] = ReferenceAlignmentT1[i, j];
                }
            }

            for (i = 23; i <= 26; i++)
            {
                for (j = 0; j < mReferenceAlignmentFreqList[i].Length; j++)
                {
                    double normFactor = LOOPBACK_NORMALIZATION_AT_FE8;
                    if (!loopbackNormalization)
                    {
                        normFactor = ReferenceAlignmentT1[26, j];
                    }
                    FactoryAlignmentTable[i, j] = ReferenceAlignmentT1[i, j] - normFactor;
                }
            }

            for (i = 27; i <= 38; i++)
            {
                for (j = 0; j < mReferenceAlignmentFreqList[i].Length; j++)
                {
                    FactoryAlignmentTable[i, j] = ReferenceAlignmentT1[i, j];
                }
            }
        }

        /// <summary>
        /// Each drift value is the full dynamic measurement minus the reference. States 18–22 share
        /// row 18's drift and states 26–30 share row 26's. States 31–38 are built from reference
        /// rows 40–45, which lie above the port states.
        /// </summary>
        private void GenerateFullGainDriftTable(double[,] FullGainDrift, double[,] FullGainDriftT2, double[,] ReferenceAlignmentT1)
        {
            int i = 0;
            int j = 0;
            for (i = 0; i < 18; i++)
            {
                for (j = 0; j < mReferenceAlignmentFreqList[i].Length; j++)
                {
                    FullGainDrift[i, j] = FullGainDriftT2[i, j] - ReferenceAlignmentT1[i, j];
                }
            }

            for (i = 18; i < 23; i++)
            {
                for (j = 0; j < mReferenceAlignmentFreqList[i].Length; j++)
                {
                    FullGainDrift[i, j] = FullGainDriftT2[18, j] - ReferenceAlignmentT1[18, j];
                }
            }

            for (i = 23; i < 26; i++)
            {
                for (j = 0; j < mReferenceAlignmentFreqList[i].Length; j++)
                {
                    FullGainDrift[i, j] = FullGainDriftT2[i, j] - ReferenceAlignmentT1[i, j];
                }
            }

            for (i = 26; i < 31; i++)
            {
                for (j = 0; j < mReferenceAlignmentFreqList[i].Length; j++)
                {
                    FullGainDrift[i, j] = FullGainDriftT2[26, j] - ReferenceAlignmentT1[26, j];
                }
            }

            for (i = 31; i < 34; i++)
            {
                for (j = 0; j < mReferenceAlignmentFreqList[i].Length; j++)
                {
                    FullGainDrift[i, j] = FullGainDriftT2[45, j] - ReferenceAlignmentT1[45, j]
                        + (FullGainDriftT2[40, j] - ReferenceAlignmentT1[40, j]);
                }
            }

            // For state i, the drift of row 45 is added to that of row i+7; for example, state 34
            // uses row 41 and state 37 uses row 44.
            for (i = 34; i < 38; i++)
            {
                for (j = 0; j < mReferenceAlignmentFreqList[i].Length; j++)
                {
                    FullGainDrift[i, j] = FullGainDriftT2[45, j] - ReferenceAlignmentT1[45, j]
                        + (FullGainDriftT2[i + 7, j] - ReferenceAlignmentT1[i + 7, j]);
                }
            }

            for (i = 38; i < 39; i++)
            {
                for (j = 0; j < mReferenceAlignmentFreqList[i].Length; j++)
                {
                    FullGainDrift[i, j] = FullGainDriftT2[45, j] - ReferenceAlignmentT1[45, j];
                }
            }
        }

        /// <summary>
        /// Fast drift is each fast dynamic row minus the full dynamic row it was paired with: row 0
        /// with 18, row 1 with 26, row 2 with 45. Each group of states shares one value per
        /// frequency.
        /// </summary>
        private void GenerateFastGainDriftTable(double[,] FastGainDrift, double[,] FastGainDriftT3, double[,] FullGainDriftT2)
        {
            int i = 0;
            int j = 0;
            for (i = 0; i < 23; i++)
            {
                for (j = 0; j < mReferenceAlignmentFreqList[i].Length; j++)
                {
                    FastGainDrift[i, j] = FastGainDriftT3[0, j] - FullGainDriftT2[18, j];
                }
            }
            for (i = 23; i < 31; i++)
            {
                for (j = 0; j < mReferenceAlignmentFreqList[i].Length; j++)
                {
                    FastGainDrift[i, j] = FastGainDriftT3[1, j] - FullGainDriftT2[26, j];
                }
            }
            for (i = 31; i < 39; i++)
            {
                for (j = 0; j < mReferenceAlignmentFreqList[i].Length; j++)
                {
                    FastGainDrift[i, j] = FastGainDriftT3[2, j] - FullGainDriftT2[45, j];
                }
            }
        }

        /// <summary>
        /// Linear interpolation within the requested band. It assumes that a band's points are
        /// contiguous and ascending, because it pairs a point with the one before it. Below the
        /// band's first point it returns that point's amp, above the last it returns the last amp,
        /// and with no points in the band it returns 0.
        /// </summary>
        private double QueryResponseInterpolated(int band, double frequency, List<Point> listpoint)
        {
            if (listpoint == null)
            {
                return 0;
            }
            int matchingBegin = -1;
            double result = 0;
            for (int i = 0; i < listpoint.Count; i++)
            {
                Point domintagePoint = listpoint[i];
                if (domintagePoint.band != band)
                {
                    continue;
                }
                if (matchingBegin == -1)
                {
                    matchingBegin = i;
                }
                if (frequency <= domintagePoint.frequency)
                {
                    if (i == matchingBegin)
                    {
                        return listpoint[matchingBegin].amp;
                    }
                    // Example: points at 100 (amp 2) and 200 (amp 4) in the same band; a query at
                    // 150 returns 2 + 2×50/100 = 3.
                    Point frontPoint = listpoint[i - 1];
                    result = frontPoint.amp + (domintagePoint.amp - frontPoint.amp)
                        * (frequency - frontPoint.frequency) / (domintagePoint.frequency - frontPoint.frequency);

                    return result;
                }
                result = domintagePoint.amp;
            }
            return result;
        }

        /// <summary>
        /// Resamples each state onto mReferenceAlignmentFreqList, so that grid must be built first.
        /// Rows beyond the list count or the array height are left at 0.
        /// </summary>
        private void GenerateInterpolatedTable(List<FEGain> FEGainList, double[,] values)
        {
            int count = Math.Min(FEGainList.Count, values.GetLength(0));
            for (int i = 0; i < count; i++)
            {
                FreqList f = mReferenceAlignmentFreqList[i];
                for (int j = 0; j < f.Length; j++)
                {
                    int band = f.Band(j);
                    double freq = f.Frequency(j);
                    values[i, j] = QueryResponseInterpolated(band,
                        freq, FEGainList[i].PointList);
                }
            }
        }

        /// <summary>
        /// Same as the fixed-size version, but on the TC grid and into jagged rows.
        /// </summary>
        private void GenerateInterpolatedTcTable(List<FEGain> FEGainList, double[][] values)
        {
            int count = Math.Min(FEGainList.Count, values.Length);
            for (int i = 0; i < count; i++)
            {
                FreqList f = mReferenceAlignmentTcFreqList[i];
                for (int j = 0; j < f.Length; j++)
                {
                    int band = f.Band(j);
                    double freq = f.Frequency(j);
                    values[i][j] = QueryResponseInterpolated(band,
                        freq, FEGainList[i].PointList);
                }
            }
        }

        private void GetTemperatureCoefficientFromList(double[] TCCoefficient, List<FEGain> listFEGain)
        {
            for (int fegainIndex = 0; fegainIndex < listFEGain.Count; fegainIndex++)
            {
                for (int pointIndex = 0; pointIndex < listFEGain[fegainIndex].PointList.Count; pointIndex++)
                {
                    TCCoefficient[pointIndex] = listFEGain[fegainIndex].PointList[pointIndex].amp;
                }
            }
        }

        /// <summary>
        /// Regrids the internal coefficients and builds the TC grid from them. The port
        /// coefficients are resampled onto that grid into rows of the longest length. Every row is
        /// then also packed into Complex form.
        /// </summary>
        private void GenerateTemperatureCoefficientCompensation()
        {
            FixFreqStep(mTCCoefficientInternal);

            // Every port row gets this longest length, so shorter states leave their tail at 0.
            int maxLength = 0;
            for (int i = 0; i < m_FEGainStates_NUMBER; i++)
            {
                maxLength = Math.Max(maxLength, mTCCoefficientInternal[i].PointList.Count);
            }
            for (int i = 0; i < m_FEGainStates_NUMBER; i++)
            {
                List<Point> points = mTCCoefficientInternal[i].PointList;
                int length = points.Count;
                mReferenceAlignmentTcFreqList[i] = new FreqList(points, mTCCoefficientInternal[i].MaxBandNumber);
                mTemperatureCoefficientInternal[i] = new double[length];
                mTemperatureCoefficientInternalComplex[i] = new Complex[length];
                for (int j = 0; j < length; j++)
                {
                    mTemperatureCoefficientInternal[i][j] = mTCCoefficientInternal[i].PointList[j].amp;
                }
            }
            for (int i = 0; i < m_TotalCompensation_NUMBER; i++)
            {
                mTemperatureCoefficientPort[i] = new double[m_FEGainStates_NUMBER][];
                mTemperatureCoefficientPortComplex[i] = new Complex[m_FEGainStates_NUMBER][];
                for (int j = 0; j < m_FEGainStates_NUMBER; j++)
                {
                    mTemperatureCoefficientPort[i][j] = new double[maxLength];
                    mTemperatureCoefficientPortComplex[i][j] = new Complex[maxLength];
                }
            }

            // Slot order matches the total compensation slots, so FD3 goes to 5 and FD4 to 6.
            GenerateInterpolatedTcTable(mTemperatureCoefficientFD1, mTemperatureCoefficientPort[0]);
            GenerateInterpolatedTcTable(mTemperatureCoefficientFD2, mTemperatureCoefficientPort[1]);
            GenerateInterpolatedTcTable(mTemperatureCoefficientHD1, mTemperatureCoefficientPort[2]);
            GenerateInterpolatedTcTable(mTemperatureCoefficientHD2, mTemperatureCoefficientPort[3]);
            GenerateInterpolatedTcTable(mTemperatureCoefficientLoopBack, mTemperatureCoefficientPort[4]);
            GenerateInterpolatedTcTable(mTemperatureCoefficientFD3, mTemperatureCoefficientPort[5]);
            GenerateInterpolatedTcTable(mTemperatureCoefficientFD4, mTemperatureCoefficientPort[6]);

            for (int i = 0; i < m_FEGainStates_NUMBER; i++)
            {
                for (int j = 0; j < m_TotalCompensation_NUMBER; j++)
                {
                    HilbertInBand(mReferenceAlignmentTcFreqList[i], mTemperatureCoefficientPort[j][i], ref mTemperatureCoefficientPortComplex[j][i]);
                }
                HilbertInBand(mReferenceAlignmentTcFreqList[i], mTemperatureCoefficientInternal[i], ref mTemperatureCoefficientInternalComplex[i]);
            }
        }

        /// <summary>
        /// generate rfresponse[][][]
        /// </summary>
        public void GenerateTotalCompensationTable()
        {
            // The steps run in a fixed order: extend the reference, load conversion gain once, set
            // temperatures, trim and retag, run the handler, build grids, interpolate, combine,
            // then pack into complex form. Later steps index arrays sized by earlier ones.
            ReceiverCal cal = this.CalModels as ReceiverCal;
            // The dynamic data is passed for frequency extension only when its time stamp is later
            // than the reference alignment's.
            if (DateTime.Compare(cal.RfResponseDynamic.TimeStamp, cal.RfResponseAlignment.TimeStamp) > 0)
            {
                cal.RfResponseAlignment.DoExtendFreuqueyn(cal.RfResponseDynamic.AlignData);
            }
            else
            {
                cal.RfResponseAlignment.DoExtendFreuqueyn(null);
            }

            mFactoryAlignmentReference = cal.RfResponseAlignment.AlignData;
            mFullDynamicAlignment = cal.RfResponseDynamic.AlignData;
            mFastDynamicAlignment = cal.RfResponseFastDynamic.AlignData;
            // Conversion gain is loaded only once here. Later changes must go through
            // UpdateConversionGain, which rebuilds all three derived members together.
            if (ConversionGainFegainList == null)
            {
                UpdateConversionGain(cal.ConversionGain.AlignData);
            }
            if (ConversionCompensation == null)
            {
                ConversionCompensation = AmpToDouble(ConversionGainFegainList);
            }
            if (mConversionGainFreqList == null)
            {
                mConversionGainFreqList = GenerateFrequencyList(ConversionGainFegainList);
            }
            
            // The slot-to-temperature map: FD1←[2], FD2←[3], HD1←[0], HD2←[1], loopback←0,
            // FD3←[0], FD4←[1].
            mCalibrationTemperature[0] = AdditionalTemperatures[2];
            mCalibrationTemperature[1] = AdditionalTemperatures[3];
            mCalibrationTemperature[2] = AdditionalTemperatures[0];
            mCalibrationTemperature[3] = AdditionalTemperatures[1];
            mCalibrationTemperature[4] = 0;
            mCalibrationTemperature[5] = AdditionalTemperatures[0];
            mCalibrationTemperature[6] = AdditionalTemperatures[1];
            mAlignmentRefTemperature = cal.RfResponseAlignment.Temperature;
            mAlignmentTemperature = cal.RfResponseFastDynamic.Temperature;

            // Trims trailing zero points from every list. FD3 and FD4 are also retagged with their
            // port and table numbers.
            FixCalibrationData(mFactoryCalibrationFD1);
            FixCalibrationData(mFactoryCalibrationFD2);
            FixCalibrationData(mFactoryCalibrationFD3, PORT_FD3, m_FactoryCalibrationFD3_NUMBER_MIN);
            FixCalibrationData(mFactoryCalibrationFD4, PORT_FD4, m_FactoryCalibrationFD4_NUMBER_MIN);
            FixCalibrationData(mFactoryCalibrationHD1);
            FixCalibrationData(mFactoryCalibrationHD2);
            FixCalibrationData(mFactoryAlignmentReference);
            FixCalibrationData(mFullDynamicAlignment);
            FixCalibrationData(mFastDynamicAlignment);
            ReceiverModule rxModule = cal.mModuleBase as ReceiverModule;
            DownConverterSubModule downConverterModule = rxModule.DownConverter;

            // Without a downconverter, a generic handler is used. ReferenceList must be set before
            // Handle, and FileName is changed before each port's call.
            IFeGainHandler handler = downConverterModule == null ?
                new FeGainDataComputationGeneric() :
                downConverterModule.HWDownConverter.FeGainHandler;
            handler.ReferenceList = mFactoryAlignmentReference;
            handler.FileName = "fd1";
            this._fd1 = handler.Handle(mFactoryCalibrationFD1);
            handler.FileName = "fd2";
            this._fd2 = handler.Handle(mFactoryCalibrationFD2);
            handler.FileName = "fd3";
            this._fd3 = handler.Handle(mFactoryCalibrationFD3);
            handler.FileName = "fd4";
            this._fd4 = handler.Handle(mFactoryCalibrationFD4);
            handler.FileName = "hd1";
            this._hd1 = handler.Handle(mFactoryCalibrationHD1);
            handler.FileName = "hd2";
            this._hd2 = handler.Handle(mFactoryCalibrationHD2);
            // Each reference state's points are copied, regridded to an even step per band and
            // renumbered before its grid is built. The regridding works on the copy, so
            // mFactoryAlignmentReference's own point lists stay as they were.
            for (int feIndex = 0; feIndex < mFactoryAlignmentReference.Count; feIndex++)
            {
                List<Point> listpoints = new List<Point>(mFactoryAlignmentReference[feIndex].PointList);
                FixFreqStepInSideBand(listpoints);
                for (int i = 0; i < listpoints.Count; i++)
                {
                    Point p = listpoints[i];
                    p.index = i;
                    listpoints[i] = p;
                }
                mReferenceAlignmentFreqList[feIndex] = new FreqList(listpoints, mFactoryAlignmentReference[feIndex].MaxBandNumber);
            }
            int maxLength = 0;
            for (int i = 0; i < mReferenceAlignmentFreqList.Count(); i++)
            {
                maxLength = Math.Max(maxLength, mReferenceAlignmentFreqList[i].Length);
            }
            // Every work array is [rows, longest grid]; states with shorter grids leave the tail
            // at 0.
            double[,] FactoryAlignmentReferenceValues = new double[m_FEGainStates_Reference_NUMBER, maxLength];
            double[,] FullDynamicAlignmentValues = new double[m_FEGainStates_Reference_NUMBER, maxLength];
            double[,] FastDynamicAlignmentValues = new double[m_FEGainStates_FastDynamic_NUMBER, maxLength];
            double[,] FactoryAlignmentValues = new double[m_FEGainStates_NUMBER, maxLength];
            double[,] LoopBackAlignmentValues = new double[m_FEGainStates_NUMBER, maxLength];
            double[,] FullGainDriftValues = new double[m_FEGainStates_NUMBER, maxLength];
            double[,] FastGainDriftValues = new double[m_FEGainStates_NUMBER, maxLength];
            double[,] FactoryCalibrationFD1Values = new double[m_FEGainStates_NUMBER, maxLength];
            double[,] FactoryCalibrationFD2Values = new double[m_FEGainStates_NUMBER, maxLength];
            double[,] FactoryCalibrationFD3Values = new double[m_FEGainStates_NUMBER, maxLength];
            double[,] FactoryCalibrationFD4Values = new double[m_FEGainStates_NUMBER, maxLength];
            double[,] FactoryCalibrationHD1Values = new double[m_FEGainStates_NUMBER, maxLength];
            double[,] FactoryCalibrationHD2Values = new double[m_FEGainStates_NUMBER, maxLength];
            double[,] FactoryCalibrationLoopBackValues = new double[m_FEGainStates_NUMBER, maxLength];

            GenerateInterpolatedTable(mFactoryAlignmentReference, FactoryAlignmentReferenceValues);
            GenerateInterpolatedTable(_fd1, FactoryCalibrationFD1Values);
            GenerateInterpolatedTable(_fd2, FactoryCalibrationFD2Values);
            GenerateInterpolatedTable(_fd3, FactoryCalibrationFD3Values);
            GenerateInterpolatedTable(_fd4, FactoryCalibrationFD4Values);
            GenerateInterpolatedTable(_hd1, FactoryCalibrationHD1Values);
            GenerateInterpolatedTable(_hd2, FactoryCalibrationHD2Values);
            GenerateInterpolatedTable(mFactoryCalibrationLoopBack, FactoryCalibrationLoopBackValues);
            GenerateInterpolatedTable(mFullDynamicAlignment, FullDynamicAlignmentValues);
            GenerateInterpolatedTable(mFastDynamicAlignment, FastDynamicAlignmentValues);

            // The same reference gives two alignment tables: false normalizes to measured states
            // 18/26 for the ports, true uses the fixed constants for loopback.
            GenerateFactoryAlignmentTable(FactoryAlignmentValues, FactoryAlignmentReferenceValues, false);
            GenerateFactoryAlignmentTable(LoopBackAlignmentValues, FactoryAlignmentReferenceValues, true);
            GenerateFullGainDriftTable(FullGainDriftValues, FullDynamicAlignmentValues, FactoryAlignmentReferenceValues);
            GenerateFastGainDriftTable(FastGainDriftValues, FastDynamicAlignmentValues, FullDynamicAlignmentValues);

            // This must run after the reference grid is built, and it also fills the TC grids that
            // queries use.
            GenerateTemperatureCoefficientCompensation();

            for (int i = 0; i < m_TotalCompensation_NUMBER; i++)
            {
                mTotalCompensation[i] = new double[m_FEGainStates_NUMBER][];
                mTotalCompensationComplex[i] = new Complex[m_FEGainStates_NUMBER][];
                for (int j = 0; j < m_FEGainStates_NUMBER; j++)
                {
                    int length = mReferenceAlignmentFreqList[j].Length;
                    mTotalCompensation[i][j] = new double[length];
                    mTotalCompensationComplex[i][j] = new Complex[length];

                }
            }

            // Each port value is alignment + full drift + fast drift + that port's factory data.
            // For example, 1.5 + 0.2 − 0.1 + (−3.0) = −1.4.
            double TotalComp = 0;
            for (int i = 0; i < m_FEGainStates_NUMBER; i++)
            {
                for (int j = 0; j < mReferenceAlignmentFreqList[i].Length; j++)
                {
                    TotalComp = FactoryAlignmentValues[i, j] + FullGainDriftValues[i, j] + FastGainDriftValues[i, j];
                    mTotalCompensation[0][i][j] = TotalComp + FactoryCalibrationFD1Values[i, j];
                    mTotalCompensation[1][i][j] = TotalComp + FactoryCalibrationFD2Values[i, j];
                    mTotalCompensation[2][i][j] = TotalComp + FactoryCalibrationHD1Values[i, j];
                    mTotalCompensation[3][i][j] = TotalComp + FactoryCalibrationHD2Values[i, j];
                    mTotalCompensation[5][i][j] = TotalComp + FactoryCalibrationFD3Values[i, j];
                    mTotalCompensation[6][i][j] = TotalComp + FactoryCalibrationFD4Values[i, j];
                    // Loopback alone uses the fixed-normalization alignment.
                    TotalComp = LoopBackAlignmentValues[i, j] + FullGainDriftValues[i, j] + FastGainDriftValues[i, j];
                    mTotalCompensation[4][i][j] = TotalComp + FactoryCalibrationLoopBackValues[i, j];
                }
            }
            for (int i = 0; i < m_FEGainStates_NUMBER; i++)
            {
                for (int j = 0; j < m_TotalCompensation_NUMBER; j++)
                {
                    HilbertInBand(mReferenceAlignmentFreqList[i], mTotalCompensation[j][i], ref mTotalCompensationComplex[j][i]);
                }
            }
        }

        /// <summary>
        /// Replaces the list and rebuilds the amplitude rows and grids from it in one call, so the
        /// three stay consistent.
        /// </summary>
        internal void UpdateConversionGain(List<FEGain> list)
        {
            ConversionGainFegainList = list;
            ConversionCompensation = AmpToDouble(
                ConversionGainFegainList);
            mConversionGainFreqList = GenerateFrequencyList(ConversionGainFegainList);
        }

        /// <summary>
        /// Copies and renumbers each state's points without regridding, so the conversion grid
        /// keeps the measured spacing.
        /// </summary>
        private FreqList[] GenerateFrequencyList(List<FEGain> fegainList)
        {
            FreqList[] temp = new FreqList[fegainList.Count];
            for (int i = 0; i < fegainList.Count; i++)
            {
                List<Point> listpoints = new List<Point>(
                    fegainList[i].PointList);
                for (int j = 0; j < listpoints.Count; j++)
                {
                    Point p = listpoints[j];
                    p.index = j;
                    listpoints[j] = p;
                }
                temp[i] = new FreqList(listpoints, fegainList[i].MaxBandNumber);
            }
            return temp;
        }
        #endregion

        #region Query RFResponse value
        public void ExportTotalCompensationComplex()
        {
            for (int i = 0; i < mTotalCompensationComplex.Length; i++)
            {
                ExportTotalCompensationComplex(i);
            }
        }

        public void ExportTotalCompensation()
        {
            for (int i = 0; i < mTotalCompensation.Length; i++)
            {
                ExportTotalCompensation(i);
            }
        }

        /// <summary>
        /// Writes one CSV for slot i named "state{i}". The columns list FE gain states from index
        /// 38 down to 0, and the rows run over the points of the slot's first state row.
        /// Out-of-range slots return false.
        /// </summary>
        public bool ExportTotalCompensation(int i)
        {
            if (i < 0 || i >= mTotalCompensation.Length)
            {
                return false;
            }
            StringBuilder sb = new StringBuilder();
            sb.Append("Band, Frequency,");
            for (int j = mTotalCompensation[i].Length - 1; j >= 0; j--)
            {
                sb.Append(string.Format("{0},", RfResponseUtility.FeGainIndexToState(j)));
            }
            sb.AppendLine();
            for (int freq = 0; freq < mTotalCompensation[i][0].Length; freq++)
            {
                sb.Append(string.Format("{0},{1},", mReferenceAlignmentFreqList[i].Band(freq)
                , mReferenceAlignmentFreqList[i].Frequency(freq)));
                for (int j = mTotalCompensation[i].Length - 1; j >= 0; j--)
                {
                    sb.Append(string.Format("{0},", mTotalCompensation[i][j][freq]));
                }
                sb.AppendLine();
            }
            DataSaveUtil.Save(string.Format("state{0}", i), sb.ToString(), false);
            return true;
        }

        /// <summary>
        /// Like the real export, but the columns run in ascending index order, each cell is the
        /// magnitude of the complex value, and the file is named "Hilbert{i}".
        /// </summary>
        public bool ExportTotalCompensationComplex(int i)
        {
            if (i < 0 || i >= mTotalCompensationComplex.Length)
            {
                return false;
            }
            StringBuilder sb = new StringBuilder();
            sb.Append("Band, Frequency,");
            for (int j = 0; j < mTotalCompensationComplex[i].Length; j++)
            {
                sb.Append(string.Format("{0},", RfResponseUtility.FeGainIndexToState(j)));
            }
            sb.AppendLine();
            for (int freq = 0; freq < mTotalCompensationComplex[i][0].Length; freq++)
            {
                sb.Append(string.Format("{0},{1},", mReferenceAlignmentFreqList[i].Band(freq)
                , mReferenceAlignmentFreqList[i].Frequency(freq)));
                for (int j = 0; j < mTotalCompensationComplex[i].Length; j++)
                {
                    sb.Append(string.Format("{0},", mTotalCompensationComplex[i][j][freq].Mag()));
                }
                sb.AppendLine();
            }
            DataSaveUtil.Save(string.Format("Hilbert{0}", i), sb.ToString(), false);
            return true;
        }

        /// <summary>
        /// Copies the compensation of each non-empty band into one complex array.
        /// </summary>
        private void HilbertInBand(FreqList freqList, double[] compensation, ref Complex[] totalCompensation)
        {
            // Walks bands in ascending order. Each non-empty band's slice starts at its MinIndex
            // with DataNumberInBand entries, and slices are packed end to end. Example: bands of 3
            // and 2 points fill indexes 0–2 and 3–4. The output is reallocated only when too
            // short, so entries beyond the packed length keep older values.
            if (compensation == null || freqList == null)
            {
                return;
            }
            int nNonEmptyBands = 0;
            for (int i = 0; i < freqList.MAX_BANDS; i++)
            {
                if (freqList.DataNumberInBand(i) >= 1)
                {
                    nNonEmptyBands++;
                }
            }
            double[][] bandCompensation = new double[nNonEmptyBands][];
            int bandCount = 0;
            for (int i = 0; i < freqList.MAX_BANDS; i++)
            {
                if (freqList.DataNumberInBand(i) >= 1)
                {
                    int length = freqList.DataNumberInBand(i);
                    int minIndex = freqList.MinIndex(i);
                    bandCompensation[bandCount] = new double[length];
                    for (int j = 0; j < bandCompensation[bandCount].Length; j++)
                    {
                        bandCompensation[bandCount][j] = compensation[minIndex + j];
                    }
                    bandCount++;
                }
            }
            Complex[][] bandCompensationComplex = new Complex[bandCompensation.Length][];
            for (int i = 0; i < bandCompensation.Length; i++)
            {
                bandCompensationComplex[i] = new Complex[bandCompensation[i].Length];
                for (int j = 0; j < bandCompensationComplex[i].Length; j++)
                {
                    bandCompensationComplex[i][j] = new Complex(bandCompensation[i][j]);
                }
            }
            int totalLength = 0;
            for (int i = 0; i < bandCompensation.Length; i++)
            {
                totalLength += bandCompensationComplex[i].Length;
            }
            if (totalCompensation.Length < totalLength)
            {
                totalCompensation = new Complex[totalLength];
            }
            // Uses band slice 0 without a check, so at least one non-empty band is expected here.
            int copySoFar = 0;
            bandCompensationComplex[0].CopyTo(totalCompensation, copySoFar);
            for (int i = 1; i < bandCompensation.Length; i++)
            {
                copySoFar += bandCompensationComplex[i - 1].Length;
                bandCompensationComplex[i].CopyTo(totalCompensation, copySoFar);
            }
        }

        private double MinFreqStep(List<FEGain> feGainList)
        {
            double minStep = double.MaxValue;
            for (int i = 0; i < feGainList.Count; i++)
            {
                minStep = MinFreqStep(feGainList[i].PointList);
            }
            return minStep;
        }

        /// <summary>
        /// The smallest gap between adjacent points of the same band, e.g. 100, 110, 130 gives 10.
        /// It returns double.MaxValue when no two adjacent points share a band.
        /// </summary>
        private double MinFreqStep(List<Point> pointList)
        {
            double minStep = double.MaxValue;
            double tempFreq = 0;
            for (int i = 1; i < pointList.Count; i++)
            {
                if (pointList[i].band == pointList[i - 1].band)
                {
                    tempFreq = pointList[i].frequency - pointList[i - 1].frequency;
                    minStep = minStep > tempFreq ? tempFreq : minStep;
                }
            }
            return minStep;
        }

        /// <summary>
        /// Regrids each state's points in place and renumbers them, replacing the index -1 given to
        /// inserted points.
        /// </summary>
        private void FixFreqStep(List<FEGain> feGainList)
        {
            for (int i = 0; i < feGainList.Count; i++)
            {
                List<Point> pointList = feGainList[i].PointList;
                FixFreqStepInSideBand(pointList);
                for (int j = 0; j < pointList.Count; j++)
                {
                    Point p = pointList[j];
                    p.index = j;
                    pointList[j] = p;
                }
            }
        }

        /// <summary>
        /// Splits the list into runs of equal band, regrids each run, then rebuilds the list in the
        /// same order. The list must not be empty because pointList[0] is read first.
        /// </summary>
        private void FixFreqStepInSideBand(List<Point> pointList)
        {
            List<List<Point>> listOfListPointList = new List<List<Point>>();
            List<Point> tempPointList = new List<Point>();
            tempPointList.Add(pointList[0]);
            for (int i = 1; i < pointList.Count; i++)
            {
                if (pointList[i].band == pointList[i - 1].band)
                {
                    tempPointList.Add(pointList[i]);
                }
                else
                {
                    listOfListPointList.Add(tempPointList);
                    tempPointList = new List<Point>();
                    tempPointList.Add(pointList[i]);
                }
            }
            listOfListPointList.Add(tempPointList);
            foreach (List<Point> onebandpointlist in listOfListPointList)
            {
                InterplateInsideBand(onebandpointlist);
            }
            pointList.Clear();
            for (int i = 0; i < listOfListPointList.Count; i++)
            {
                for (int j = 0; j < listOfListPointList[i].Count; j++)
                {
                    pointList.Add(listOfListPointList[i][j]);
                }
            }

        }

        /// <summary>
        /// Fills gaps wider than the band's minimum step with linear points. For 100, 110, 130 with
        /// amps 0, 1, 3, the step is 10, and the 20 gap gives one point at 120 with amp 2. Gaps are
        /// rounded to whole steps, so 25/10 gives 2 and leaves a 15 gap.
        /// </summary>
        private void InterplateInsideBand(List<Point> pointList)
        {
            double minStep = MinFreqStep(pointList);
            int startIndex = 1;
            int count = pointList.Count;
            for (int i = 1; i < count; i++)
            {
                double freqStep = pointList[startIndex].frequency
                    - pointList[startIndex - 1].frequency;
                if (freqStep < minStep)
                {
                    throw new Exception("frequency step less than predifined minimum step");
                }
                if (freqStep == minStep)
                {
                    startIndex++;
                    continue;
                }
                int steps = (int)Math.Round(freqStep / minStep);
                double freqBegin = pointList[startIndex - 1].frequency;
                double freqEnd = pointList[startIndex].frequency;
                double valueBegin = pointList[startIndex - 1].amp;
                double step = (pointList[startIndex].amp - valueBegin) / (freqEnd - freqBegin);
                double b = valueBegin - step * freqBegin;
                // Each insert shifts the gap's end point right, so startIndex moves with it and
                // the loop keeps interpolating toward the same end.
                for (int j = 1; j < steps; j++)
                {
                    Point point = new Point();
                    point.band = pointList[startIndex].band;
                    point.index = -1;
                    point.frequency = freqBegin + j * minStep;
                    point.amp = step * point.frequency + b;
                    pointList.Insert(startIndex, point);
                    startIndex = startIndex + 1;
                }
                startIndex++;
            }
        }
        private double QueryTemperatureCoefficient()
        {
            return 0;
        }

        /// <summary>
        /// Runs the real-valued generic query, turns NaN into 0, adds loopAdjust for loopback only,
        /// and then adds the conversion gain for outputFilter.
        /// </summary>
        public double QueryRFResponse(int FEGainState, int band, double frequency
            , RFIOPath RFIOpath, double loopAdjust, double CurrentTemperature, bool QueryTemperatureGain,
            bool ApplyTemperatureCompensation, Agilent.ModularInstruments.IfOutputFilters outputFilter,
            out double temperatureGain)
        {
            double res = GenericQueryRFResponse<double>(FEGainState, band, frequency,
                RFIOpath, CurrentTemperature, QueryTemperatureGain, ApplyTemperatureCompensation,
                mTotalCompensation, mTemperatureCoefficientPort, mTemperatureCoefficientInternal,
                DspToolbox.Interpolate, MultDouble, AddDouble, out temperatureGain);
            res = double.IsNaN(res)?0.0:res;           
            if (RFIOpath == RFIOPath.PathLoopback)
            {
                res += loopAdjust;
            }
            res += QueryConversionGain(FEGainState, band, frequency, outputFilter);
            return res;
        }

        /// <summary>
        /// Uses ApplyTemperatureCompensation both to compute and to apply the temperature term, and
        /// adds no conversion gain.
        /// </summary>
        public Complex QueryRFResponseIQ(int FEGainState, int band, double frequency,
            RFIOPath RFIOpath, double CurrentTemperature, bool ApplyTemperatureCompensation,
            Agilent.ModularInstruments.IfOutputFilters outputFilter)
        {
            return GenericQueryRFResponse<Complex>(FEGainState, band, frequency,
                RFIOpath, CurrentTemperature, ApplyTemperatureCompensation,
                mTotalCompensationComplex,
                mTemperatureCoefficientPortComplex, mTemperatureCoefficientInternalComplex,
                DspToolbox.Interpolate, MultComplex, AddComplex);
        }

        #region Generic static methods

        private T GenericQueryRFResponse<T>(int FEGainState, int band, double frequency
            , RFIOPath RFIOpath, double CurrentTemperature, bool ApplyTemperatureCompensation,
            T[][][] levelCalData, T[][][] tempCalData, T[][] tempALignData,
            InterpolateDelegate<T> Interpolate, MultDelegate<T> Mult, AddDelegate<T> Add)
        {
            // The same flag is passed as both the query flag and the apply flag, and the computed
            // term is discarded.
            T refcomp;
            return GenericQueryRFResponse<T>(FEGainState, band, frequency,
            RFIOpath, CurrentTemperature, ApplyTemperatureCompensation,
            ApplyTemperatureCompensation, levelCalData, tempCalData, tempALignData,
            Interpolate, Mult, Add, out refcomp);
        }
            

        /// <summary>
        /// Interpolates the stored level at the frequency and then, if asked, adds a temperature
        /// term. The term is ali×refFactor + com×calFactor, with refFactor = (T − Talign) + (Tref −
        /// Tcal) and calFactor = T − Tcal; any part whose temperature is 0 is dropped. Example: T
        /// 40, Talign 35, Tref 30, Tcal 25 gives refFactor 10, calFactor 15.
        /// </summary>
        private T GenericQueryRFResponse<T>(int FEGainState, int band, double frequency
            , RFIOPath RFIOpath, double CurrentTemperature, bool QueryTemperatureCompensation,
            bool ApplyTemperatureCompensation, T[][][] levelCalData, T[][][] tempCalData, T[][] tempALignData,
            InterpolateDelegate<T> Interpolate, MultDelegate<T> Mult, AddDelegate<T> Add,
            out T temperatureCompensation)
        {
            int FEGainStateIndex = RfResponseUtility.FeGainStateToIndex(FEGainState, false);
            T[] levelCal = null;
            T[][] tempCal = null;
            double calTemp = 0;
            int pathIndex = ConvertRFIOPathToCalIndex(RFIOpath);
            if (pathIndex >= 0)
            {
                levelCal = levelCalData[pathIndex][FEGainStateIndex];
                tempCal = tempCalData[pathIndex];
                calTemp = mCalibrationTemperature[pathIndex];
            }
            FreqList freqList = mReferenceAlignmentFreqList[FEGainStateIndex];
            int minIndex = freqList.MinIndex(band);
            int maxIndex = freqList.MaxIndex(band);
            double indexFreq = freqList.QueryFrequencyIndex(frequency, minIndex, maxIndex);
            T interperolatetemp;
            interperolatetemp = default(T);
            // When the band has three points or fewer, or the index is too close to the row end,
            // interpolation is skipped and default(T), i.e. 0, is kept.
            if ((indexFreq + INTERPOLATION_DEGREE) < levelCal.Length
                && INTERPOLATION_DEGREE < (maxIndex - minIndex + 1))
            {
                interperolatetemp = Interpolate(levelCal,
                indexFreq, minIndex, maxIndex, INTERPOLATION_DEGREE);
            }

            // A current temperature of 0 means no term is computed, and temperatureCompensation
            // returns as default(T).
            if ( QueryTemperatureCompensation && (CurrentTemperature != 0) )
            {
                // The port coefficients are indexed on the TC grid of state 0, and the internal
                // ones on the queried state's own TC grid.
                freqList = mReferenceAlignmentTcFreqList[0];
                minIndex = freqList.MinIndex(band);
                maxIndex = freqList.MaxIndex(band);
                indexFreq = freqList.QueryFrequencyIndex(frequency, minIndex, maxIndex);
                T interperolatetempcom = Interpolate(tempCal[FEGainStateIndex],
                    indexFreq, minIndex, maxIndex, INTERPOLATION_DEGREE);
                freqList = mReferenceAlignmentTcFreqList[FEGainStateIndex];
                minIndex = freqList.MinIndex(band);
                maxIndex = freqList.MaxIndex(band);
                indexFreq = freqList.QueryFrequencyIndex(frequency, minIndex, maxIndex);
                T interperolatetempali;
                interperolatetempali = default(T);
                if ((indexFreq + INTERPOLATION_DEGREE) < levelCal.Length
                    && INTERPOLATION_DEGREE < (maxIndex - minIndex + 1))
                {
                    interperolatetempali = Interpolate(tempALignData[FEGainStateIndex],
                        indexFreq, minIndex, maxIndex, INTERPOLATION_DEGREE);
                }

                double refFactor = 1;
                double calFactor = 1;
                refFactor = 0;
                if (mAlignmentTemperature != 0)
                {
                    refFactor = CurrentTemperature - mAlignmentTemperature;
                }
                if ((calTemp != 0) && (mAlignmentRefTemperature != 0))
                {
                    refFactor += mAlignmentRefTemperature - calTemp;
                }
                calFactor = 0;
                if (calTemp != 0)
                {
                    calFactor = CurrentTemperature - calTemp;
                }
                // The term is always returned through the out parameter; it is added to the result
                // only when ApplyTemperatureCompensation is set.
                temperatureCompensation = Add(Mult(interperolatetempali, refFactor), Mult(interperolatetempcom, calFactor));
               
                if (ApplyTemperatureCompensation)
                {
                    interperolatetemp = Add(interperolatetemp, temperatureCompensation);
                }
            }
            else
            {
                temperatureCompensation = default(T);
            }

            return interperolatetemp;
        }

        /// <summary>
        /// The conversion gain variant. It maps the state with ConversionGain.ConversionFeGainIndex
        /// and interpolates on mConversionGainFreqList under the same guards, without any
        /// temperature term.
        /// </summary>
        private T GenericQueryRFResponse<T>(int FEGainState, int band, double frequency
            , T[][] levelCalData,
            InterpolateDelegate<T> Interpolate)
        {
            int feGainIndex = ConversionGain.ConversionFeGainIndex(FEGainState);
            T[] levelCal = levelCalData[feGainIndex];
            FreqList freqList = mConversionGainFreqList[feGainIndex];
            int minIndex = freqList.MinIndex(band);
            int maxIndex = freqList.MaxIndex(band);
            double indexFreq = freqList.QueryFrequencyIndex(frequency, minIndex, maxIndex);
            T interperolatetemp;
            interperolatetemp = default(T);
            if ((indexFreq + INTERPOLATION_DEGREE) < levelCal.Length
                && INTERPOLATION_DEGREE < (maxIndex - minIndex + 1))
            {
                interperolatetemp = Interpolate(levelCal,
                indexFreq, minIndex, maxIndex, INTERPOLATION_DEGREE);
            }

            return interperolatetemp;
        }

        /// <summary>
        /// Returns 0 when there is no conversion data, when the filter is the reference filter, or
        /// when interpolation gives NaN.
        /// </summary>
        private double QueryConversionGain(int FEGainState, int band, double frequency, Agilent.ModularInstruments.IfOutputFilters filter)
        {
            if (ConversionCompensation == null || filter == ConversionGain.ReferenceFilter)
            {
                return 0;
            }
            double res = GenericQueryRFResponse<double>(FEGainState, band, frequency,
            ConversionCompensation, DspToolbox.Interpolate);
            if (!Double.IsNaN(res))
            {
                return res;
            }
            return 0;
        }

        private Complex QueryConversionGainIQ(int FEGainState, int band, 
            double frequency, Agilent.ModularInstruments.IfOutputFilters filter)
        {
            double gain = QueryConversionGain(FEGainState, band, frequency, filter);
            return new Complex(gain, 0);
        }

        /// <summary>
        /// Flattens each state's amps into one row, giving null for a null or empty list.
        /// </summary>
        private double[][] AmpToDouble(List<FEGain> lists)
        {
            if (lists != null && lists.Count > 0)
            {
                double[][] ret = new double[lists.Count][];
                int index = 0;
                foreach (var val in lists)
                {
                    ret[index] = new double[val.PointList.Count];
                    int index1 = 0;
                    foreach (var val2 in val.PointList)
                    {
                        ret[index][index1++] = val2.amp;
                    }
                    index++;
                }
                return ret;
            }
            return null;
        }

        /// <summary>
        /// Negative results mean the path has no compensation slot.
        /// </summary>
        private int ConvertRFIOPathToCalIndex(RFIOPath path)
        {
            return RxAlignConfiguration.RfResponseAdditionalCfg.ConvertRFIOPathToCalIndex(path);
        }

        /// <summary>
        /// Wrappers that let the generic query apply * and + through delegates.
        /// </summary>
        private double MultDouble(double x, double y)
        {
            return x * y;
        }

        private double AddDouble(double x, double y)
        {
            return x + y;
        }

        private Complex MultComplex(Complex x, double y)
        {
            return x * y;
        }

        private Complex AddComplex(Complex x, Complex y)
        {
            return x + y;
        }
        #endregion
        /// <summary>
        /// Tries each FE gain state from −44 to 32 in steps of 2 and returns the one whose response
        /// is closest to TargetGain; MeasGain and temperatureGain come from that state. With target
        /// −5, a state at −4.5 beats one at −6. On ties, the lower state wins because the
        /// comparison is strict.
        /// </summary>
        public int QueryRFResponseTarget(Double TargetGain, int band
            , Double frequency, RFIOPath RFIOpath, Double loopAdjust, Double CurrentTemperature
            , out Double MeasGain, out Double temperatureGain, bool QueryTemperatureGain,
             bool ApplyTemperatureCompensation, Agilent.ModularInstruments.IfOutputFilters outputFilter)
        {
            int feIdx;
            Double overalMeasGain = 0.0;
            Double minAbsDiffGain = 1E9;
            int bestFEState = 32;
            MeasGain = 0.0;
            temperatureGain = 0.0;
            Double tempGain;
            Double rspGain = 0.0;
            Double tempDiffGain;
            for (feIdx = -44; feIdx <= 32; feIdx += 2)
            {
                // Loopback is limited to states −44…−8 and 2…8.
                if ((RFIOpath != RFIOPath.PathLoopback) ||
                     (((feIdx <= -8) || (feIdx > 0)) && (feIdx <= 8)))
                {
                    tempGain = QueryRFResponse(feIdx, band, frequency, RFIOpath, loopAdjust, CurrentTemperature,
                        QueryTemperatureGain, ApplyTemperatureCompensation, outputFilter, out rspGain);
                    tempDiffGain = Math.Abs(tempGain - TargetGain);
                    if (tempDiffGain < minAbsDiffGain)
                    {
                        overalMeasGain = tempGain;
                        minAbsDiffGain = tempDiffGain;
                        bestFEState = feIdx;
                        temperatureGain = rspGain;
                    }
                }
            }
            MeasGain = overalMeasGain;
            return bestFEState;
        }

        internal Complex QueryGain(int inputPath, int rfFilter, double frequency)
        {
            double gain = -2e-9*frequency + 5;
            return new Complex(gain, 0);
        }

        /// <summary>
        /// Turns the complex response into a linear phasor: the magnitude is 10^(re/20) and the
        /// phase is 2π·im radians. For example, re 6 and im 0.25 give about (0, 1.995).
        /// </summary>
        internal Complex QueryGainIQ(int FEGainState, int band, double frequency, RFIOPath RFIOpath,
             double Currenttemperature, bool ApplyTemperatureCompensation, Agilent.ModularInstruments.IfOutputFilters outputFilter)
        {
            Complex cplx = QueryRFResponseIQ(FEGainState, band, frequency, RFIOpath,
                Currenttemperature, ApplyTemperatureCompensation, outputFilter);
            double res = Math.Pow(10.0, cplx.re / 20.0);
            double phase = 2 * Math.PI * cplx.im;
            cplx.re = res * Math.Cos(phase);
            cplx.im = res * Math.Sin(phase);
            return cplx;
        }

        /// <summary>
        /// Computes the complex gain for a series of equally spaced frequencies.
        /// </summary>
        internal void QueryGainIQ(Complex[] response, int FEGainState, int band, double startfrequency,
            double freqStep, int count, RFIOPath RFIOpath, double currentTemperature,
            bool ApplyTemperatureCompensation, Agilent.ModularInstruments.IfOutputFilters outputFilter)
        {
            // A batch version of the complex query for count frequencies spaced by freqStep. The
            // TC lookups use cursors that only move forward, so freqStep must not be negative, and
            // they use linear interpolation through Interpolate1 instead of the degree-3
            // Interpolate.
            Complex[] levelCal = null;
            Complex[] tempCal = null;
            double calTemp = 0;
            int FEGainStateIndex = RfResponseUtility.FeGainStateToIndex(FEGainState, false);
            int pathIndex = ConvertRFIOPathToCalIndex(RFIOpath);
            if (pathIndex >= 0)
            {
                levelCal = mTotalCompensationComplex[pathIndex][FEGainStateIndex];
                tempCal = mTemperatureCoefficientPortComplex[pathIndex][FEGainStateIndex];
                calTemp = mCalibrationTemperature[pathIndex];
            }
            FreqList freqList = mReferenceAlignmentFreqList[FEGainStateIndex];

            int minIndex = freqList.MinIndex(band);
            int maxIndex = freqList.MaxIndex(band);

            double[] alignTCFreq = null;
            double[] pathTCFreq = null;
            int alignTCMin = 0;
            int alignTCMax = 0;
            int pathTCMin = 0;
            int pathTCMax = 0;
            // The TC grids are read only when compensation is applied; otherwise the cursors stay
            // at 0 and are never used.
            if (ApplyTemperatureCompensation)
            {
                FreqList alignTCFreqList = mReferenceAlignmentTcFreqList[0];
                alignTCFreq = alignTCFreqList.Frequencies;
                alignTCMin = alignTCFreqList.MinIndex(band);
                alignTCMax = alignTCFreqList.MaxIndex(band);
                FreqList pathTCFreqList = mReferenceAlignmentTcFreqList[FEGainStateIndex];
                pathTCFreq = pathTCFreqList.Frequencies;
                pathTCMin = pathTCFreqList.MinIndex(band);
                pathTCMax = pathTCFreqList.MaxIndex(band);
            }


            int curAlignIndex = alignTCMin;
            int curPathIndex = pathTCMin;
            for (int n = 0; n < count; n++)
            {
                double frequency = startfrequency + n*freqStep;
                double indexFreq = freqList.QueryFrequencyIndex(frequency, minIndex, maxIndex);
                Complex interperolatetemp =  new Complex(0);
                if ((indexFreq + INTERPOLATION_DEGREE) < levelCal.Length
                    && INTERPOLATION_DEGREE < (maxIndex - minIndex + 1))
                {
                    interperolatetemp = DspToolbox.Interpolate(
                    levelCal, indexFreq, minIndex, maxIndex, INTERPOLATION_DEGREE);
                }

                if (ApplyTemperatureCompensation && (currentTemperature != 0))
                {
                    // Advances the cursor to the last TC point at or below the frequency, stopping
                    // at the band's last index.
                    while ( curAlignIndex<alignTCMax && frequency >= alignTCFreq[curAlignIndex+1] )
                    {
                        curAlignIndex++;
                    }
                    Complex interperolatetempcom;
                    double tempFreq = alignTCFreq[curAlignIndex];
                    // At the band's last point, or on an exact grid hit, the coefficient is taken
                    // directly with no interpolation.
                    if ((curAlignIndex == alignTCMax) | (frequency == tempFreq) )
                    {
                        interperolatetempcom = tempCal[curAlignIndex];
                    }
                    else
                    {
                        interperolatetempcom = Interpolate1(frequency, tempFreq, alignTCFreq[curAlignIndex + 1]
                            , tempCal[curAlignIndex], tempCal[curAlignIndex + 1]);                        
                    }

                    Complex[] internalCoefficient = mTemperatureCoefficientInternalComplex[FEGainStateIndex];
                    while ( curPathIndex<pathTCMax && frequency >= pathTCFreq[curPathIndex+1] )
                    {
                        curPathIndex++;
                    }
                    Complex interperolatetempali;
                    tempFreq = pathTCFreq[curPathIndex];
                    if ((curPathIndex == pathTCMax) | (frequency == tempFreq))
                    {
                        interperolatetempali = internalCoefficient[curPathIndex];
                    }
                    else
                    {
                        interperolatetempali = Interpolate1(frequency, tempFreq, pathTCFreq[curPathIndex + 1]
                            , internalCoefficient[curPathIndex], internalCoefficient[curPathIndex + 1]);
                    }

                    double refFactor = 0;
                    if (mAlignmentTemperature != 0)
                    {
                        refFactor = currentTemperature - mAlignmentTemperature;
                    }
                    if ((calTemp != 0) && (mAlignmentRefTemperature != 0))
                    {
                        refFactor += mAlignmentRefTemperature - calTemp;
                    }
                    double calFactor = 0;
                    if (calTemp != 0)
                    {
                        calFactor = currentTemperature - calTemp;
                    }
                    Complex temperatureCompensation = interperolatetempali * refFactor + interperolatetempcom * calFactor;
                    interperolatetemp += temperatureCompensation;
                }

                // The same dB-and-cycles to phasor conversion as the single-point QueryGainIQ.
                double res = Math.Pow(10.0, interperolatetemp.re / 20.0);
                double phase = 2 * Math.PI * interperolatetemp.im;
                interperolatetemp.re = res * Math.Cos(phase);
                interperolatetemp.im = res * Math.Sin(phase);
                response[n] = interperolatetemp;
            }
        }

        /// <summary>
        /// Straight-line interpolation between two complex samples; x midway between x1 and x2
        /// gives their average.
        /// </summary>
        private Complex Interpolate1(double x, double x1, double x2, Complex y1, Complex y2)
        {
            return y1 + (x - x1) / (x2 - x1) * (y2 - y1);
        }

        /// <summary>
        /// Returns -1 when the filter/frequency pair indexes past the table.
        /// </summary>
        internal int QueryATT9(Agilent.ModularInstruments.IfOutputFilters iffilter, Agilent.ModularInstruments.IfFrequencies iffreq)
        {
            int index = GetAttenIndex(iffreq, iffilter);
            if (index != -1)
            {
                return mATT9[index];
            }
            return -1;
        }

        internal int QueryATT11(Agilent.ModularInstruments.IfOutputFilters iffilter, Agilent.ModularInstruments.IfFrequencies iffreq)
        {
            int index = GetAttenIndex(iffreq, iffilter);
            if (index != -1)
            {
                return mATT11[index];
            }
            return -1;
        }

        /// <summary>
        /// The flat index is the filter plus IFOutputFilterSum times the IF frequency. With a
        /// filter sum of 4, filter 1 and frequency 2, the index is 9. Only the upper bound is
        /// checked.
        /// </summary>
        private int GetAttenIndex(Agilent.ModularInstruments.IfFrequencies iffreq, Agilent.ModularInstruments.IfOutputFilters iffilter)
        {
            int index = (int)iffilter + RxAlignConfiguration.IFOutputFilterSum * (int)iffreq;
            if (index < mATT9.Length)
            {
                return index;
            }
            return -1;
        }
        #endregion
        #endregion

        /// <summary>
        /// Does not measure or change any calibration data; it only writes the CSV dumps chosen in
        /// the options, using the ReceiverModule in resources[0].
        /// </summary>
        [AlignmentMethodAttribute("RF Response Alignment", 8)]
        [System.Reflection.Obfuscation(Exclude = true)]
        public void Align(AlignMgr exec, object[] resources, AlignmentOptionsBase options, AlignDoneStatusEventArgs eventArgs)
        {
            ReceiverModule rxModule = resources[0] as ReceiverModule;
            RfResponseCalAlignmentOptions localOptions = options as RfResponseCalAlignmentOptions;
            
            // The raw persisted lists are written, before any handler processing.
            if ((options as RfResponseCalAlignmentOptions).SaveOriginalData)
            {
                ListFeGainSaveUtil.WriteFeGainStateDataToCSV(rxModule, "mFactoryCalibrationFD1", mFactoryCalibrationFD1, "RfResponseCal", "PortFD1");
                ListFeGainSaveUtil.WriteFeGainStateDataToCSV(rxModule, "mFactoryCalibrationFD2", mFactoryCalibrationFD2, "RfResponseCal", "PortFD2");
                ListFeGainSaveUtil.WriteFeGainStateDataToCSV(rxModule, "mFactoryCalibrationFD3", mFactoryCalibrationFD3, "RfResponseCal", "PortFD3");
                ListFeGainSaveUtil.WriteFeGainStateDataToCSV(rxModule, "mFactoryCalibrationFD4", mFactoryCalibrationFD4, "RfResponseCal", "PortFD4");
                ListFeGainSaveUtil.WriteFeGainStateDataToCSV(rxModule, "mFactoryCalibrationHD1", mFactoryCalibrationHD1, "RfResponseCal", "PortHD1");
                ListFeGainSaveUtil.WriteFeGainStateDataToCSV(rxModule, "mFactoryCalibrationHD2", mFactoryCalibrationHD2, "RfResponseCal", "PortHD2");

            }
            if (localOptions.SaveHandleData)
            {
                ListFeGainSaveUtil.WriteFeGainStateDataToCSV(rxModule, "fd1", _fd1, "RfResponseCal", "PortFD1");
                ListFeGainSaveUtil.WriteFeGainStateDataToCSV(rxModule, "fd2", _fd2, "RfResponseCal", "PortFD2");
                ListFeGainSaveUtil.WriteFeGainStateDataToCSV(rxModule, "fd3", _fd3, "RfResponseCal", "PortFD3");
                ListFeGainSaveUtil.WriteFeGainStateDataToCSV(rxModule, "fd4", _fd4, "RfResponseCal", "PortFD4");
                ListFeGainSaveUtil.WriteFeGainStateDataToCSV(rxModule, "hd1", _hd1, "RfResponseCal", "PortHD1");
                ListFeGainSaveUtil.WriteFeGainStateDataToCSV(rxModule, "hd2", _hd2, "RfResponseCal", "PortHD2");

            }

            // Both exports read the arrays from the last GenerateTotalCompensationTable run.
            if (localOptions.SaveFinalData)
            {
                this.ExportTotalCompensation();
                this.ExportTotalCompensationComplex();
            }
        }
    }
}
