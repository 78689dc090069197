/*
 * Holds the receiver's band tables and builds the frequency plans used for IF-response and IQ-map
 * alignment. HardwareConstants keeps static tables (filter selection, output filter settings and
 * alignment-bandwidth partitions), each of which falls back to a built-in default until it is
 * replaced, plus two plan creators that must be assigned before
 * DefineAlignmentFrequencyBands4IfResponse or DefineAlignmentFrequencyBands4IqMap is called. A
 * creator walks its filter-selection table in software-band order and splits each band at any
 * separation frequencies inside it. For each piece it picks a start, a step rounded to 1 kHz and a
 * point count, and stores them in an AlignBand together with the bandwidth looked up from the
 * partition. Subclasses of AlignDataCreateBase supply the split points and the hooks that adjust
 * the begin frequency, count and step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.BasebandStudio.AgtWfmPkgLib2;

namespace Agilent.MimeVia.ModuleDriver.TRxModule
{
    /// <summary>
    /// Receiver path choice for one frequency range: which input filter, output filter register
    /// value and mixer stages to use.
    /// </summary>
    public struct ReceiverBandSettings
    {
        /// <summary>
        /// The lowest frequency that this setting is valid for. Frequencies from the
        /// ending frequency to the next low band's frequency are invalid. If no 
        /// settings matches the desired setting, the highest frequency setting is used.
        /// </summary>
        public double MinFreq_Hz;

        /// <summary>
        /// The highest frequency that this setting is valid for. Frequencies from the
        /// starting frequency to the next higher band's frequency are invalid. If no 
        /// settings matches the desired setting, the highest frequency setting is used.
        /// </summary>
        public double MaxFreq_Hz;

        /// <summary>
        /// Index into RfInputFilterFreqs array, used to set the input filter LPT SpInReg
        /// bits. Also used as the first index into the FilterPath and RfRouting2D arrays.
        /// </summary>
        public RfInputFilters FilterIndex;

        /// <summary>
        /// RFR Output filter setting, 2nd dimension index.
        /// </summary>
        public int FilterRegValue;

        /// <summary>
        /// True to use the receiver's first mixer in the path.
        /// </summary>
        public bool useFirstMixer;

        /// <summary>
        /// True to use the receiver's 2nd mixer in the low frequency chain (otherwise it'll pass
        /// straight through the receiver's second mixer's IF).
        /// </summary>
        public bool useSecondMixerHigh;

        /// <summary>
        /// True to use the receiver's third mixer in the path.
        /// </summary>
        public bool useThirdMixer;

        /// <summary>
        /// True to use the receiver's third mixer in the path to do another downconversion.
        /// </summary>
        public bool useThirdMixerLow;

        /// <summary>
        /// Copies each of the eight fields one by one. Because this is a value type, plain
        /// assignment yields the same copy.
        /// </summary>
        public ReceiverBandSettings(ReceiverBandSettings setting)
        {
            this.MinFreq_Hz = setting.MinFreq_Hz;
            this.MaxFreq_Hz = setting.MaxFreq_Hz;
            this.FilterIndex = setting.FilterIndex;
            this.FilterRegValue = setting.FilterRegValue;
            this.useFirstMixer = setting.useFirstMixer;
            this.useSecondMixerHigh = setting.useSecondMixerHigh;
            this.useThirdMixer = setting.useThirdMixer;
            this.useThirdMixerLow = setting.useThirdMixerLow;
        }
    }

    /// <summary>
    /// One row of a filter-selection table. Several software bands can share one hardware band; in
    /// the default table, hardware band 6 covers software bands 7 to 10.
    /// </summary>
    internal struct FilterSelection
    {
        internal int HardwareBandNumber;
        internal int SoftwareBandNumber;
        internal double StartFrequency_Hz;
        internal double MaxPassBand_Hz;
        public override string ToString()
        {
            // Prints frequencies in MHz. For example, software band 6 gives
            // "5_6_[920.001MHz--->1040MHz]".
            return string.Format("{0}_{1}_[{2}MHz--->{3}MHz]", HardwareBandNumber, SoftwareBandNumber, StartFrequency_Hz / 1e6, MaxPassBand_Hz / 1e6);
        }
    }

    /// <summary>
    /// Describes an evenly spaced set of alignment frequencies: numberFrequency points starting at
    /// startFrequency, spaced stepFrequency apart.
    /// </summary>
    [Serializable]

    internal struct AlignFrequencyCoverage
    {
        internal double startFrequency;
        internal double stepFrequency;
        internal int numberFrequency;
        public static bool operator ==(AlignFrequencyCoverage x, AlignFrequencyCoverage y)
        {
            // Compares the doubles exactly, so two coverages built with steps that differ only by
            // rounding are not equal.
            return (x.startFrequency == y.startFrequency &&
                    x.stepFrequency == y.stepFrequency &&
                    x.numberFrequency == y.numberFrequency);
        }

        public static bool operator !=(AlignFrequencyCoverage x, AlignFrequencyCoverage y)
        {
            return !(x == y);
        }
    }

    /// <summary>
    /// One alignment segment: the bands it belongs to, its frequency grid, its alignment bandwidth
    /// and slots for the measured data.
    /// </summary>
    [Serializable]
    internal struct AlignBand
    {
        internal int HardwareBandNumber;
        internal int SoftwareBandNumber;
        internal AlignFrequencyCoverage frequencyCoverage;
        internal _AlignBW AlignBandwidth;
        internal double[][] alignData2Dim;
        internal double[][][] alignData3Dim;

        /// <summary>
        /// Overwrites every field, so an array slot can be reused without keeping values from an
        /// earlier plan.
        /// </summary>
        internal void Set(int hwBand, int swBand, double start, double step, int n, _AlignBW alignBW)
        {
            this.HardwareBandNumber = hwBand;
            this.SoftwareBandNumber = swBand;
            this.frequencyCoverage.startFrequency = start;
            this.frequencyCoverage.stepFrequency = step;
            this.frequencyCoverage.numberFrequency = n;
            // Both data arrays are cleared here; the measured data has to be stored after the grid
            // is set.
            this.alignData2Dim = null;
            this.alignData3Dim = null;
            this.AlignBandwidth = alignBW;
        }
        public override string ToString()
        {
            // The bandwidth is printed in Hz through AlignBWDictionary. The dictionary indexer
            // throws KeyNotFoundException for an _AlignBW value that has no entry in it.
            return string.Format("{0},{1},{2},{3},{4},{5}", HardwareBandNumber, SoftwareBandNumber, frequencyCoverage.startFrequency, frequencyCoverage.stepFrequency,
                    frequencyCoverage.numberFrequency, HardwareConstants.AlignBWDictionary[AlignBandwidth]);
        }
    }

    /// <summary>
    /// One entry of an alignment-bandwidth partition. BW applies to every software band up to and
    /// including SeparationSWBand that an earlier entry has not already claimed (see
    /// QueryAlignBandwidth).
    /// </summary>
    internal struct Threshold4AlignBW
    {
        internal int SeparationSWBand;
        internal _AlignBW BW;
        internal Threshold4AlignBW(int swBand, _AlignBW bwInput)
        {
            SeparationSWBand = swBand;
            BW = bwInput;
        }

        internal void Set(int swBand, _AlignBW bwInput)
        {
            SeparationSWBand = swBand;
            BW = bwInput;
        }

        public override string ToString()
        {
            // Uses the enum member name, so software band 23 with _200MHz prints as "23__200MHz".
            return string.Format("{0}_{1}", SeparationSWBand, Enum.GetName(typeof(_AlignBW), BW));
        }
    }

    /// <summary>
    /// Frequency sweep limits with a step.
    /// </summary>
    internal struct FrequencyRange4VcoTuning
    {
        internal double FrequencyMin;
        internal double FrequencyMax;
        internal double FrequencyStep;
        internal FrequencyRange4VcoTuning(double m_freqMin, double m_freqMax, double m_freqStep)
        {
            FrequencyMin = m_freqMin;
            FrequencyMax = m_freqMax;
            FrequencyStep = m_freqStep;
        }

        public override string ToString()
        {
            // The step is printed between the limits. For example, (1e9, 2e9, 1e6) prints
            // "1000000000---1000000--->2000000000".
            return string.Format("{0}---{1}--->{2}", FrequencyMin, FrequencyStep, FrequencyMax);
        }
    }
    
    /// <summary>
    /// Static configuration shared by the whole driver. Each table property returns its default
    /// until a non-null value is assigned, and assigning null brings the default back.
    /// </summary>
    internal class HardwareConstants
    {
        internal static AlignBand[] DefineAlignmentFrequencyBands4IfResponse()
        {
            // Uses the fine step: INIT_FREQUENCY_STEP becomes 40 MHz instead of 400 MHz.
            return DefineAlignmentFrequencyBands4IfResponse(false);
        }
        internal static AlignBand[] DefineAlignmentFrequencyBands4IfResponse(bool largeFreqStep)
        {
            
            // The creator must be assigned first; otherwise a plain Exception is thrown. This path
            // always passes null separation points through the two-argument creator overload.
            if (IFResponseAlignDataCreator != null)
            {
                return IFResponseAlignDataCreator.DefineAlignmentFrequencyBands(largeFreqStep, AlignBWPartition4IfResponse);
            }
            else
                throw new Exception("Parameter not initialized!");
        }

        internal static AlignBand[] DefineAlignmentFrequencyBands4IqMap(double[] dynamicFrequencySeparationPoints)
        {
            return DefineAlignmentFrequencyBands4IqMap(false, dynamicFrequencySeparationPoints);
        }

        /// <summary>
        /// Same flow as the IF-response path, but with the IQ-map creator and partition. The
        /// caller's separation points go to the creator's SepratationBand.
        /// </summary>
        internal static AlignBand[] DefineAlignmentFrequencyBands4IqMap(bool largeFreqStep, double[] dynamicFrequencySeparationPoints = null)
        {
            if (IQMapAlignDataCreator != null)
            {
                return IQMapAlignDataCreator.DefineAlignmentFrequencyBands(largeFreqStep, dynamicFrequencySeparationPoints, AlignBWPartition4IQMap);
            }
            else
                throw new Exception("Parameter not initialized!");
        }


        /// <summary>
        /// Returns the array index of the first row whose MaxPassBand_Hz is at or above
        /// loFrequency. This index equals SoftwareBandNumber only while rows are stored in
        /// software-band order, as the default table is. For example, 1040e6 gives 6, 1040.0005e6
        /// gives 7, anything below 55e6 gives 0 and 7000e6 gives the last row, 23.
        /// </summary>
        internal static int QuerySWBand(double loFrequency)
        {
            int indexFilter = 0; 
            for (indexFilter = 0; indexFilter < FilterSelectionTable.Length; indexFilter++)
            {
                // Only the upper edge is tested, so a frequency in the small gap between one row's
                // MaxPassBand_Hz and the next row's StartFrequency_Hz falls to the next row.
                if (loFrequency <= FilterSelectionTable[indexFilter].MaxPassBand_Hz)
                {
                    return indexFilter;
                }

            }
            // Reached only when the loop ran to the end, so indexFilter equals Length here and is
            // clamped to the last row. An empty table would give -1.
            if (indexFilter >= FilterSelectionTable.Length)
            {
                indexFilter = FilterSelectionTable.Length - 1;
            }
            return indexFilter;
        }

        /// <summary>
        /// Attenuation is set from 0 to 31.5 dB in 0.5 dB steps, which gives 64 settings.
        /// </summary>
        internal const double AttenuationResolutioninDb = 0.5;
        internal const double MaximumAttenuationValueinDb = 31.5;
        internal const double MinimumAttenuationValueinDb = 0;

        /// <summary>
        /// Null in these backing fields means the matching Default table is in effect.
        /// </summary>
        private static RfOutputFilterSettings[] mRfOutputFilterSettings = null;

        private static FilterSelection[] m_FilterSelectionTable = null;

        private static Threshold4AlignBW[] m_AlignBWPartition4IQMap = null;
        private static Threshold4AlignBW[] m_AlignBWPartition4IfResponse = null;

        #region Calibration tone Parameters
        internal static double MinFrequencyToUseIFCorrection { get; set; }



        internal static double LowFrequencyBaseBandOffset { get; set; }

        internal static double MaxFrequency4Calibration { get; set; }

        internal static int FrequencyCount4Calibration { get; set; }

        internal static short CALIBRATION_MODULATOR_PATH { get; set; }

        internal static short CALIBRATION_PORT_PATH { get; set; }

        internal static short CALIBRATION_ATT6_DIFFERENTIATE { get; set; }

        internal static short CALIBRATION_LOOPBACK_PATH { get; set; }

        internal static int[] CALIBRATION_VALID_PORTS { get; set; }

        internal static Dictionary<int, double> RFMinStepForGenerateToltalCompensationTable { get; set; }
        #endregion

        internal static RfOutputFilterSettings[] RfOutputFilterSettings
        {
            get
            {
                // Falls back to the 11-row default while no table has been assigned.
                if (mRfOutputFilterSettings == null)
                    return DefaultRfOutputFilterSettings;
                else
                    return mRfOutputFilterSettings;
            }
            set
            {
                mRfOutputFilterSettings = value;
            }
        }

        internal static FilterSelection[] FilterSelectionTable
        {
            get
            {
                // QuerySWBand and any code reading this property see the default 24-row table
                // until a replacement is assigned.
                if (m_FilterSelectionTable == null)
                    return DefaultFilterSelectionTable;
                else
                    return m_FilterSelectionTable;
            }
            set
            {
                m_FilterSelectionTable = value;
            }
        }

        internal static double[] GuaranteeBands4Align { get; set; }

        internal static double IQMapConversionfactorStableFrequency { get; set; }

        internal static Threshold4AlignBW[] AlignBWPartition4IQMap
        {
            get
            {
                // Both partition properties fall back to the same DefaultAlignBWPartition array
                // instance, so changing an element through one is visible through the other.
                if (m_AlignBWPartition4IQMap == null)
                    return DefaultAlignBWPartition;
                else
                    return m_AlignBWPartition4IQMap;
            }
            set
            {
                m_AlignBWPartition4IQMap = value;
            }
        }

        /// <summary>
        /// Plan builder for IQ-map alignment; it must be set before
        /// DefineAlignmentFrequencyBands4IqMap is used.
        /// </summary>
        internal static Boards.Modulator.AlignDataCreateIQMapBase IQMapAlignDataCreator { get; set; }
        internal static Threshold4AlignBW[] AlignBWPartition4IfResponse
        {
            get
            {
                if (m_AlignBWPartition4IfResponse == null)
                    return DefaultAlignBWPartition;
                else
                    return m_AlignBWPartition4IfResponse;
            }
            set
            {
                m_AlignBWPartition4IfResponse = value;
            }
        }

        /// <summary>
        /// Plan builder for IF-response alignment; it must be set before
        /// DefineAlignmentFrequencyBands4IfResponse is used.
        /// </summary>
        internal static AlignDataCreateBase IFResponseAlignDataCreator { get; set; }

        /// <summary>
        /// Minimum power setting for the C25 mixer channel.
        /// </summary>
        internal static double MinPowerSettingForC25MixerChannel { get; set; }

        internal static bool IsC25MixerChannel(int hardwareband)
        {
            // First throws InvalidOperationException when no row has this hardware band. If
            // several rows match, the first one decides.
            return RfOutputFilterSettings.First(filter => filter.HardwareBandNumber == hardwareband).IsMixerChannel;
        }

        #region SET TO SUPPORT C25

        /// <summary>
        /// Software bands 0 to 23 in ascending frequency, mapped onto hardware bands 0 to 10.
        /// Neighbouring rows leave small gaps, such as 55.0e6 to 55.0001e6, between one
        /// MaxPassBand_Hz and the next StartFrequency_Hz.
        /// </summary>
        internal static FilterSelection[] DefaultFilterSelectionTable =
        {
            new FilterSelection(){HardwareBandNumber = 0, SoftwareBandNumber = 0, StartFrequency_Hz = 40.0001e6, MaxPassBand_Hz = 55.0e6},
            new FilterSelection(){HardwareBandNumber = 1, SoftwareBandNumber = 1, StartFrequency_Hz = 55.0001e6, MaxPassBand_Hz = 65.0e6},
            new FilterSelection(){HardwareBandNumber = 2, SoftwareBandNumber = 2, StartFrequency_Hz = 65.0001e6, MaxPassBand_Hz = 74.9999e6},
            new FilterSelection(){HardwareBandNumber = 3, SoftwareBandNumber = 3, StartFrequency_Hz = 75.0e6, MaxPassBand_Hz = 580.0e6},
            new FilterSelection(){HardwareBandNumber = 4, SoftwareBandNumber = 4, StartFrequency_Hz = 580.001e6, MaxPassBand_Hz = 750.0e6},
            new FilterSelection(){HardwareBandNumber = 5, SoftwareBandNumber = 5, StartFrequency_Hz = 750.001e6, MaxPassBand_Hz = 920.0e6},
            new FilterSelection(){HardwareBandNumber = 5, SoftwareBandNumber = 6, StartFrequency_Hz = 920.001e6, MaxPassBand_Hz = 1040.0e6},
            new FilterSelection(){HardwareBandNumber = 6, SoftwareBandNumber = 7, StartFrequency_Hz = 1040.001e6, MaxPassBand_Hz = 1099.999e6},
            new FilterSelection(){HardwareBandNumber = 6, SoftwareBandNumber = 8, StartFrequency_Hz = 1100.0e6, MaxPassBand_Hz = 1325.0e6},
            new FilterSelection(){HardwareBandNumber = 6, SoftwareBandNumber = 9, StartFrequency_Hz = 1325.001e6, MaxPassBand_Hz = 1424.999e6},
            new FilterSelection(){HardwareBandNumber = 6, SoftwareBandNumber = 10, StartFrequency_Hz = 1425.0e6, MaxPassBand_Hz = 1700.0e6},
            new FilterSelection(){HardwareBandNumber = 7, SoftwareBandNumber = 11, StartFrequency_Hz = 1700.001e6, MaxPassBand_Hz = 2040.0e6},
            new FilterSelection(){HardwareBandNumber = 7, SoftwareBandNumber = 12, StartFrequency_Hz = 2040.001e6, MaxPassBand_Hz = 2299.999e6},
            new FilterSelection(){HardwareBandNumber = 7, SoftwareBandNumber = 13, StartFrequency_Hz = 2300.0e6, MaxPassBand_Hz = 2400.0e6},
            new FilterSelection(){HardwareBandNumber = 8, SoftwareBandNumber = 14, StartFrequency_Hz = 2400.001e6, MaxPassBand_Hz = 2700.0e6},
            new FilterSelection(){HardwareBandNumber = 8, SoftwareBandNumber = 15, StartFrequency_Hz = 2700.001e6, MaxPassBand_Hz = 3000.0e6},
            new FilterSelection(){HardwareBandNumber = 9, SoftwareBandNumber = 16, StartFrequency_Hz = 3000.001e6, MaxPassBand_Hz = 3300.0e6},
            new FilterSelection(){HardwareBandNumber = 9, SoftwareBandNumber = 17, StartFrequency_Hz = 3300.001e6, MaxPassBand_Hz = 3399.999e6},
            new FilterSelection(){HardwareBandNumber = 9, SoftwareBandNumber = 18, StartFrequency_Hz = 3400.0e6, MaxPassBand_Hz = 3800.0e6},
            new FilterSelection(){HardwareBandNumber = 9, SoftwareBandNumber = 19, StartFrequency_Hz = 3800.001e6, MaxPassBand_Hz = 4500.0e6},
            new FilterSelection(){HardwareBandNumber = 10, SoftwareBandNumber = 20, StartFrequency_Hz = 4500.001e6, MaxPassBand_Hz = 4899.999e6},
            new FilterSelection(){HardwareBandNumber = 10, SoftwareBandNumber = 21, StartFrequency_Hz = 4900.0e6, MaxPassBand_Hz = 5400.0e6},
            new FilterSelection(){HardwareBandNumber = 10, SoftwareBandNumber = 22, StartFrequency_Hz = 5400.001e6, MaxPassBand_Hz = 5820.0e6},
            new FilterSelection(){HardwareBandNumber = 10, SoftwareBandNumber = 23, StartFrequency_Hz = 5820.001e6, MaxPassBand_Hz = 6200.0e6},
        };

        /// <summary>
        /// One row per hardware band 0 to 10. Each range roughly spans the software bands that
        /// share that hardware band in DefaultFilterSelectionTable.
        /// </summary>
        internal static RfOutputFilterSettings[] DefaultRfOutputFilterSettings =
            {
                new RfOutputFilterSettings(){HardwareBandNumber = 0,  StartFrequency_Hz = 40.0001e6, MaxPassBand_Hz = 55.0e6, LOFilterSetting = 0x2040, OutFilterSetting = 66 /* 0x42*/},
                new RfOutputFilterSettings(){HardwareBandNumber = 1,  StartFrequency_Hz = 55.0001e6, MaxPassBand_Hz = 65.0e6, LOFilterSetting = 0x2460, OutFilterSetting = 0x462},
                new RfOutputFilterSettings(){HardwareBandNumber = 2,  StartFrequency_Hz = 65.0001e6, MaxPassBand_Hz = 75.0e6, LOFilterSetting = 0xA, OutFilterSetting = 0x802},
                new RfOutputFilterSettings(){HardwareBandNumber = 3,  StartFrequency_Hz = 75.0001e6, MaxPassBand_Hz = 580.0e6, LOFilterSetting = 0x1203, OutFilterSetting = 0x2184},
                new RfOutputFilterSettings(){HardwareBandNumber = 4,  StartFrequency_Hz = 580.001e6, MaxPassBand_Hz = 750.0e6, LOFilterSetting = 0x102, OutFilterSetting = 0x208C},
                new RfOutputFilterSettings(){HardwareBandNumber = 5,  StartFrequency_Hz = 750.001e6, MaxPassBand_Hz = 1040.0e6, LOFilterSetting = 0x8E, OutFilterSetting = 0x2100},
                new RfOutputFilterSettings(){HardwareBandNumber = 6,  StartFrequency_Hz = 1040.001e6, MaxPassBand_Hz = 1700.0e6, LOFilterSetting = 0x2800, OutFilterSetting = 0xC22},
                new RfOutputFilterSettings(){HardwareBandNumber = 7,  StartFrequency_Hz = 1700.001e6, MaxPassBand_Hz = 2400.0e6, LOFilterSetting = 0x2C20, OutFilterSetting = 0x2008},
                new RfOutputFilterSettings(){HardwareBandNumber = 8,  StartFrequency_Hz = 2400.001e6, MaxPassBand_Hz = 3000.0e6, LOFilterSetting = 0x186, OutFilterSetting = 0x3011},
                new RfOutputFilterSettings(){HardwareBandNumber = 9,  StartFrequency_Hz = 3000.001e6, MaxPassBand_Hz = 4500.0e6, LOFilterSetting = 0x1013, OutFilterSetting = 0x3201},
                new RfOutputFilterSettings(){HardwareBandNumber = 10, StartFrequency_Hz = 4500.001e6, MaxPassBand_Hz = 6200.0e6, LOFilterSetting = 0x3001, OutFilterSetting = 0x1003},
            };

        /// <summary>
        /// A single entry with an Int32.MaxValue threshold, so every software band gets 200 MHz.
        /// </summary>
        internal static Threshold4AlignBW[] DefaultAlignBWPartition =
            {
                new Threshold4AlignBW(Int32.MaxValue, _AlignBW._200MHz)                
            };

        /// <summary>
        /// Converts each alignment bandwidth to Hz; AlignBand.ToString relies on it for display.
        /// </summary>
        internal static Dictionary<_AlignBW, double> AlignBWDictionary = new Dictionary<_AlignBW, double>()
        {
            {_AlignBW._12p5MHz, 12.5e6},
            {_AlignBW._25MHz, 25e6},
            {_AlignBW._50MHz, 50e6},
            {_AlignBW._100MHz, 100e6},
            {_AlignBW._200MHz, 200e6}
        };
        #endregion
    }

    /// <summary>
    /// Shared algorithm for turning a filter-selection table into alignment segments. Subclasses
    /// supply the split points and the hooks that set the begin margin, the point count, the step
    /// extension and whether the count and step may be tuned.
    /// </summary>
    internal abstract class AlignDataCreateBase
    {
        protected FilterSelection[] FilterSelectionTable;
        internal double[] CONST_GUARANTEE_BANDS { get; set; }
        /// <summary>
        /// A segment has at least this many points, so it has at least three intervals.
        /// </summary>
        protected int MIN_FREQUENCY_NUMBER = 4;
        /// <summary>
        /// Steps are rounded down to whole multiples of 1000 Hz.
        /// </summary>
        protected double FREQUENCY_RESOLUTION = 1000;
        /// <summary>
        /// When tuning is enabled, the last point may fall at most 10 kHz short of the segment end.
        /// </summary>
        protected double END_FREQUENCY_MIN_MARGIN = 10000;//10k
        /// <summary>
        /// Clamp limits for every segment: ends above ALIGN_END_FREQUENCY and begins below
        /// ALIGN_BEGIN_FREQUENCY are pulled inside. These values are not assigned in this class.
        /// </summary>
        protected double ALIGN_END_FREQUENCY;
        protected double ALIGN_BEGIN_FREQUENCY;
        protected double INIT_FREQUENCY_STEP;
        protected bool LargeFreqStep;

        abstract internal List<double> SepratationBand(double[] dynamicFrequencySeparationPoints);
        abstract internal double FrequencyBeginMargin(FilterSelection currentFilterSelection, double tempFrequencyBegin);
        abstract internal int FrequencyNumber(FilterSelection currentFilterSelection, double tempFrequencyBegin, double tempFrequencyEnd, double freqeuncyStep);
        abstract internal double ExtendedFrequencyStep(FilterSelection currentFilterSelection, double tempFrequencyStep);
        abstract internal bool BestParaPairCondition(FilterSelection currentFilterSelection);
        internal AlignDataCreateBase(FilterSelection[] table, double[] guaranteeBands4Align)
        {
            FilterSelectionTable = table;
            // The property has no initializer, so at this point it is always null and takes
            // guaranteeBands4Align. DefineAlignmentFrequencyBands needs it to be non-null, because
            // Contains throws ArgumentNullException on a null source.
            if (CONST_GUARANTEE_BANDS == null)
            {
                CONST_GUARANTEE_BANDS = guaranteeBands4Align;
            }
        }

        internal AlignBand[] DefineAlignmentFrequencyBands(bool largeFreqStep, double[] dynamicFrequencySeparationPoints, Threshold4AlignBW[] AlignBWPartition)
        {
            LargeFreqStep = largeFreqStep;
            // This is the step ceiling per band: 400 MHz or 40 MHz, halved for the last band by
            // FrequencyStep.
            INIT_FREQUENCY_STEP = LargeFreqStep ? 4e8 : 4e7;
            List<double> frequencyNeedBandSeparation = SepratationBand(dynamicFrequencySeparationPoints);

            // Keeps bands whose upper edge reaches the alignment start and orders them by software
            // band. The query is lazy, so each Count() and ElementAt() call below re-runs it
            // against the table.
            var bands4Alignment = from filterSelection in FilterSelectionTable
                                  where filterSelection.MaxPassBand_Hz >= ALIGN_BEGIN_FREQUENCY
                                  orderby filterSelection.SoftwareBandNumber
                                  select filterSelection;

            // Sized as one segment per selected band plus one per split point counted by
            // getSeparationCount.
            AlignBand[] alignmentRF = new AlignBand[bands4Alignment.Count() + getSeparationCount(frequencyNeedBandSeparation)];
            int CountBands = 0;
            for (int indexFilter = 0; indexFilter < bands4Alignment.Count(); indexFilter++)
            {
                FilterSelection currentFilterSelection = bands4Alignment.ElementAt(indexFilter);
                // Split points lying strictly inside this band, in ascending order. k points cut
                // the band into k+1 segments, which the inner loop visits with indexSeparation
                // from 0 to k.
                var frequencies4Separation = (
                    from frequency in frequencyNeedBandSeparation
                    where frequency > currentFilterSelection.StartFrequency_Hz && frequency < currentFilterSelection.MaxPassBand_Hz
                    orderby frequency
                    select frequency);

                for (int indexSeparation = 0; indexSeparation <= frequencies4Separation.Count(); indexSeparation++)
                {
                    double tempFrequencyBegin = FreqeuncyBegin(currentFilterSelection, frequencies4Separation, indexSeparation);
                    tempFrequencyBegin = FrequencyBeginMargin(currentFilterSelection, tempFrequencyBegin);

                    int Step1;
                    double tempFrequencyEnd, Step2;


                    tempFrequencyEnd = FrequencyENd(currentFilterSelection, frequencies4Separation, indexSeparation);


                    double freqeuncStepMargin = FrequencyStep(bands4Alignment, currentFilterSelection, indexFilter);

                    // Step1 is the number of intervals, so the segment gets Step1 + 1 points.
                    Step1 = FrequencyNumber(currentFilterSelection, tempFrequencyBegin, tempFrequencyEnd, freqeuncStepMargin);
                    if (Step1 < MIN_FREQUENCY_NUMBER - 1)
                    {
                        Step1 = MIN_FREQUENCY_NUMBER - 1;
                    }

                    // Software bands missing from CONST_GUARANTEE_BANDS always get the minimum of
                    // three intervals, whatever FrequencyNumber returned. The band number is
                    // compared as a double.
                    if (!CONST_GUARANTEE_BANDS.Contains(currentFilterSelection.SoftwareBandNumber))
                    {
                        Step1 = MIN_FREQUENCY_NUMBER - 1;
                    }

                    // Step rounded down to 1 kHz. For example, begin 75e6, end 580e6 and Step1 = 3
                    // give 505e6 / 3 = 168,333,333.3, floored to 168,333,000. Flooring keeps begin
                    // + Step2 * Step1 at or below the end.
                    Step2 = Math.Floor((tempFrequencyEnd - tempFrequencyBegin) / Step1 / FREQUENCY_RESOLUTION) * FREQUENCY_RESOLUTION;

                    Step2 = ExtendedFrequencyStep(currentFilterSelection, Step2);

                    // Gap between the last grid point and the segment end. In the example it is
                    // 580e6 - (75e6 + 3 * 168,333,000) = 1000 Hz.
                    double lastDelta = tempFrequencyEnd - (tempFrequencyBegin + Step2 * Step1);
                    if (BestParaPairCondition(currentFilterSelection))
                    {
                        // Adds intervals until the step is within the ceiling and the end gap is
                        // at most 10 kHz. With a 40 MHz ceiling, the 505 MHz example stops at
                        // Step1 = 13: Step2 = 38,846,000 and the gap is 2000 Hz. Steps recomputed
                        // here do not pass through ExtendedFrequencyStep again.
                        while (lastDelta > END_FREQUENCY_MIN_MARGIN || Step2 > freqeuncStepMargin)
                        {
                            Step1 += 1;
                            Step2 = Math.Floor((tempFrequencyEnd - tempFrequencyBegin) / Step1 / FREQUENCY_RESOLUTION) * FREQUENCY_RESOLUTION;
                            lastDelta = tempFrequencyEnd - (tempFrequencyBegin + Step2 * Step1);
                        }
                    }

                    // Drops trailing points that would lie above ALIGN_END_FREQUENCY. Without
                    // ExtendedFrequencyStep enlarging Step2, the floored step already keeps the
                    // grid within the clamped end.
                    while (tempFrequencyBegin + Step2 * Step1 > ALIGN_END_FREQUENCY)
                    {
                        Step1 -= 1;
                    }

                    // Writes in place through the array element, since AlignBand is a struct.
                    // Segments fill the array in band order, then in split order within each band.
                    alignmentRF[CountBands].Set(
                        currentFilterSelection.HardwareBandNumber,
                        currentFilterSelection.SoftwareBandNumber,
                        tempFrequencyBegin,
                        Step2,
                        Step1 + 1,
                        QueryAlignBandwidth(currentFilterSelection.SoftwareBandNumber, AlignBWPartition));
                    CountBands = CountBands + 1;

                }

            }
            return alignmentRF;
        }
        /// <summary>
        /// Counts split frequencies over every row of the full table, using an exclusive start and
        /// an inclusive upper edge; a frequency inside two rows' ranges would be counted twice.
        /// </summary>
        private int getSeparationCount(List<double> frequencyNeedBandSeparation)
        {
            int countSeparation = 0;
            foreach (FilterSelection filter in FilterSelectionTable)
            {
                foreach (double frequency in frequencyNeedBandSeparation)
                {
                    if (frequency > filter.StartFrequency_Hz && frequency <= filter.MaxPassBand_Hz)
                        countSeparation++;
                }
            }
            return countSeparation;
        }
        /// <summary>
        /// Step ceiling for one band: half of INIT_FREQUENCY_STEP for the last band in the ordered
        /// list and the full value for every other band. Subclasses may override it.
        /// </summary>
        virtual protected double FrequencyStep(IOrderedEnumerable<FilterSelection> bands4Alignment, FilterSelection currentFilterSelection, int indexFilter)
        {
            double freqeuncyStep;
            if (indexFilter == bands4Alignment.Count() - 1)
            {
                freqeuncyStep = INIT_FREQUENCY_STEP / 2;
            }
            else
            {
                freqeuncyStep = INIT_FREQUENCY_STEP;
            }
            return freqeuncyStep;
        }
        /// <summary>
        /// Overload without split points; SepratationBand then receives null.
        /// </summary>
        internal AlignBand[] DefineAlignmentFrequencyBands(bool largeFreqStep, Threshold4AlignBW[] AlignBWPartition)
        {
            return DefineAlignmentFrequencyBands(largeFreqStep, null, AlignBWPartition);
        }

        private double FrequencyENd(FilterSelection currentFilterSelection, IOrderedEnumerable<double> frequencies4Separation, int indexSeparation)
        {
            double tempFrequencyEnd;
            // The last segment of a band ends at the band's upper edge, and each earlier segment
            // ends at its own split point.
            if (indexSeparation == frequencies4Separation.Count())
            {
                tempFrequencyEnd = currentFilterSelection.MaxPassBand_Hz;
            }
            else
            {
                tempFrequencyEnd = frequencies4Separation.ElementAt(indexSeparation);
            }
            if (tempFrequencyEnd > ALIGN_END_FREQUENCY)
            {
                tempFrequencyEnd = ALIGN_END_FREQUENCY;
            }
            return tempFrequencyEnd;
        }

        private double FreqeuncyBegin(FilterSelection currentFilterSelection, IOrderedEnumerable<double> frequencies4Separation, int indexSeparation)
        {
            double tempFrequencyBegin;
            // The first segment starts at the band's start frequency, and each later segment
            // starts at the split point before it, so neighbouring segments share that frequency.
            if (indexSeparation == 0)
            {
                tempFrequencyBegin = currentFilterSelection.StartFrequency_Hz;
            }
            else
            {
                tempFrequencyBegin = frequencies4Separation.ElementAt(indexSeparation - 1);
            }
            if (tempFrequencyBegin < ALIGN_BEGIN_FREQUENCY)
            {
                tempFrequencyBegin = ALIGN_BEGIN_FREQUENCY;
            }
            return tempFrequencyBegin;
        }

        /// <summary>
        /// Returns the BW of the first partition entry whose threshold is at or above swBand, so
        /// entries must be in ascending threshold order to act as ranges. For example, {(10, 50
        /// MHz), (MaxValue, 200 MHz)} gives 50 MHz for band 7 and 200 MHz for band 15. If no entry
        /// matches, the result is 200 MHz.
        /// </summary>
        protected _AlignBW QueryAlignBandwidth(int swBand, Threshold4AlignBW[] AlignBWPartition)
        {
            _AlignBW returnBW = _AlignBW._200MHz;
            for (int indexpartition = 0; indexpartition < AlignBWPartition.Length; indexpartition++)
            {
                if (swBand <= AlignBWPartition[indexpartition].SeparationSWBand)
                {
                    returnBW = AlignBWPartition[indexpartition].BW;
                    break;
                }
            }
            return returnBW;
        }
    }
}
