using System;
using Agilent.ModularInstruments.Core;
using Agilent.ModularInstruments.Core.Utility;
using Agilent.ModularInstruments.Core.DspLib;
using Agilent.ModularInstruments.M9214.MoonstoneAPI;
using Agilent.MimeVia.ModuleDriver.Common.IO;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Digitizer
{
    public partial class DigitizerChannel
    {
        private Accumulation m_Accumulation;
        private bool m_AutoDataOutput;
        private int m_BlockSize;
        private int m_BlocksPerCapture;
        private Filter m_CalibrationFilter;
        private double m_OffsetFrequency;
        private Filter m_ChannelFilter;
        private bool m_ContinuousMode;
        private DataSizes m_DataSampleSize;
        private DataTypes m_DataType;
        private bool m_FifoMode;
        private double m_InputSampleRate;
        private DataSelection m_InputDataSelect;
        private double m_SampleRate;
        private int[] m_SampleSelectArray;
        private bool m_SampleSelectEnable;
        private int m_SampleSelectSegmentcount;
        private bool m_SyncFreeRun;
        private bool m_TriggerArmRequired;
        private int m_TrigDelay;
        private uint m_TrigHoldoff;
        private double m_TrigHysteresis;
        private double m_TrigLevel;
        private int m_TriggerLevelStable;
        private TriggerModes m_TrigMode;
        private int m_TrigPeriod;
        private TriggerSlopes m_TrigSlope;
        private TriggerSources m_TrigSource;
        private uint m_TrigWait;
        private OutputDomains m_OutputDomain;
        private FftWindows m_FftWindow;
        private double[] m_TriggerFrequencyMaskUpper;
        private double[] m_TriggerFrequencyMaskLower;
        private double m_defaultInputSampleRate;
        private CaptureMemorySegment m_captureSegment;
        internal bool m_applySampleSelectArray;
        private PropertyLimits<int> mBlocksPerCaptureLimits = new PropertyLimits<int>(1, 65536, default(Units));

        #region Constructors

        /// <summary>
        /// Initialize new DigitizerChannel class with a specified inputSampleRate
        /// </summary>
        /// <param name="inputSampleRate">the base sampling rate (in Hz) of the destination chip on the module</param>
        internal DigitizerChannel(double inputSampleRate)
        {
            // The filters and accumulation must exist before Reset, which calls their Reset.
            m_ChannelFilter = new Filter();
            m_CalibrationFilter = new Filter();
            m_Accumulation = new Accumulation();

            // This must be set before Reset, which copies it into both SampleRate and
            // InputSampleRate.
            m_defaultInputSampleRate = inputSampleRate;

            Reset();
        }

        public Accumulation Accumulation
        {
            get { return m_Accumulation; }
            set { m_Accumulation = value; }
        }

        /// <summary>
        /// Gets AccumulationScaleFactor
        /// </summary>
        public double AccumulationScaleFactor
        {
            get
            {
                int exponent;
                double mantissa;

                // Every mode except VectorAverage returns a factor of exactly 1.
                if (m_Accumulation.Mode != AccumulationModes.VectorAverage)
                    return 1.0;

                // Only the mantissa of 1/BlocksPerCapture is used, doubled, and the exponent is
                // discarded. BlocksPerCapture is limited to 1..65536 by its setter and is 1 after
                // Reset.
                Feldspar.FractionExponent(1.0 / (double)m_BlocksPerCapture, out mantissa, out exponent);

                return mantissa * 2.0;
            }
        }

        /// <summary>
        /// Gets or sets AutoDataOutput
        /// </summary>
        public bool AutoDataOutput
        {
            get { return m_AutoDataOutput; }
            set
            {
                if (value != m_AutoDataOutput)
                {
                    m_AutoDataOutput = value;
                    NeedApply = NeedApply | DigitizerSubModule.ApplyMasks.ApplyFpga;
                }
            }
        }

        /// <summary>
        /// Gets or sets BlockSize
        /// </summary>
        public int BlockSize
        {
            get { return m_BlockSize; }
            set
            {
                // The value is stored even when unchanged. The flag is set only when it differs.
                if (value != m_BlockSize)
                    NeedApply = NeedApply | DigitizerSubModule.ApplyMasks.ApplyFpga;
                m_BlockSize = value;
            }
        }

        /// <summary>
        /// Gets or sets BlocksPerCapture
        /// </summary>
        public int BlocksPerCapture
        {
            get { return m_BlocksPerCapture; }
            set
            {
                // The value is checked against the limits of 1..65536 before anything is stored.
                mBlocksPerCaptureLimits.CheckValidity(value, "BlocksPerCapture", null);

                if(value != m_BlocksPerCapture)
                {
                    m_BlocksPerCapture = value;
                    NeedApply = NeedApply | DigitizerSubModule.ApplyMasks.NotValidated | DigitizerSubModule.ApplyMasks.ApplyFpga;
                }
            }
        }

        /// <summary>
        /// Gets or sets CaptureSegment
        /// </summary>
        public CaptureMemorySegment CaptureSegment
        {
            get { return m_captureSegment; }
            set
            {
                // The object casts force a reference comparison, so any == defined on
                // CaptureMemorySegment is not used.
                if ((object)m_captureSegment != (object)value)
                {
                    m_captureSegment = value;
                    NeedApply = NeedApply | DigitizerSubModule.ApplyMasks.ApplyFpga;
                }
            }
        }

        /// <summary>
        /// Gets or sets OffsetFrequency
        /// </summary>
        public double OffsetFrequency
        {
            get { return m_OffsetFrequency; }
            set
            {
                if (value != m_OffsetFrequency)
                {
                    NeedApply = NeedApply | DigitizerSubModule.ApplyMasks.ApplyResampler;
                    m_OffsetFrequency = value;
                }
            }
        }

        /// <summary>
        /// Gets ChannelFilter
        /// </summary>
        public Filter ChannelFilter
        {
            get { return m_ChannelFilter; }
        }

        public OutputDomains OutputDomain
        {
            get { return m_OutputDomain; }
            set
            {
                if (value != m_OutputDomain)
                {
                    NeedApply = NeedApply |
                            DigitizerSubModule.ApplyMasks.ApplyCalFilter |
                            DigitizerSubModule.ApplyMasks.ApplyChanFilter |
                            DigitizerSubModule.ApplyMasks.ApplyFpga |
                            DigitizerSubModule.ApplyMasks.ApplyFeldsparRegisters;
                    m_OutputDomain = value;
                }
            }
        }

        public FftWindows FftWindow
        {
            get { return m_FftWindow; }
            set
            {
                if (value != m_FftWindow)
                {
                    NeedApply = NeedApply | DigitizerSubModule.ApplyMasks.ApplyFpga;
                    m_FftWindow = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets frequency mask threshold for Upper trigger
        /// </summary>
        public double[] TriggerFrequencyMaskUpper
        {
            get 
            {
                if (m_TriggerFrequencyMaskUpper == null)
                    return null;
                // The getter returns a copy, so callers cannot change the stored mask through it.
                // The setter stores the passed array itself.
                return (double[])m_TriggerFrequencyMaskUpper.Clone(); 
            }
            set 
            { 
                m_TriggerFrequencyMaskUpper = value; 
                // The mask setters flag on every write, with no change check.
                NeedApply = NeedApply | DigitizerSubModule.ApplyMasks.ApplyFreqMaskTrigThreshold;
            }
        }


        /// <summary>
        /// Gets or sets frequency mask threshold for Lower trigger
        /// </summary>
        public double[] TriggerFrequencyMaskLower
        {
            get 
            {
                if (m_TriggerFrequencyMaskLower == null)
                    return null;
                return (double[])m_TriggerFrequencyMaskLower.Clone(); 
            }
            set 
            { 
                m_TriggerFrequencyMaskLower = value; 
                NeedApply = NeedApply | DigitizerSubModule.ApplyMasks.ApplyFreqMaskTrigThreshold;
            }
        }

        /// <summary>
        /// Gets or sets ContinuousMode
        /// </summary>
        public bool ContinuousMode
        {
            get { return m_ContinuousMode; }
            set
            {
                if (value != m_ContinuousMode)
                {
                    m_ContinuousMode = value;
                    NeedApply = NeedApply | DigitizerSubModule.ApplyMasks.NotValidated | DigitizerSubModule.ApplyMasks.ApplyFpga;
                }
            }
        }

        /// <summary>
        /// Gets or sets DataSampleSize
        /// </summary>
        public DataSizes DataSampleSize
        {
            get { return m_DataSampleSize; }
            set
            {
                if (value != m_DataSampleSize)
                {
                    m_DataSampleSize = value;
                    NeedApply = NeedApply | DigitizerSubModule.ApplyMasks.ApplyFpga;
                }
            }
        }

        /// <summary>
        /// Gets DataScaleFactor
        /// </summary>
        public double DataScaleFactor
        {
            get { return GetDataScaleFactor(m_DataType); }
        }

        /// <summary>
        /// Gets or sets FifoMode
        /// </summary>
        public bool FifoMode
        {
            get { return m_FifoMode; }
            set
            {
                if (value != m_FifoMode)
                {
                    m_FifoMode = value;
                    NeedApply = NeedApply | DigitizerSubModule.ApplyMasks.NotValidated | DigitizerSubModule.ApplyMasks.ApplyFpga;
                }
            }
        }

        /// <summary>
        /// Gets or sets InputDataSelect
        /// </summary>
        public DataSelection InputDataSelect
        {
            get { return m_InputDataSelect; }
            set
            {
                if (value != m_InputDataSelect)
                {
                    m_InputDataSelect = value;
                    NeedApply = NeedApply | DigitizerSubModule.ApplyMasks.NotValidated | DigitizerSubModule.ApplyMasks.ApplyChanFilter | DigitizerSubModule.ApplyMasks.ApplyFpga | DigitizerSubModule.ApplyMasks.ApplyInputDataSelect;
                }
            }
        }

        /// <summary>
        /// Gets CalibrationFilter
        /// </summary>
        public Filter CalibrationFilter
        {
            get { return m_CalibrationFilter; }
        }

        /// <summary>
        /// Gets or sets InputSampleRate
        /// </summary>
        public double InputSampleRate
        {
            get { return m_InputSampleRate; }
            set
            {
                if (value != m_InputSampleRate)
                {
                    m_InputSampleRate = value;
                    // The ratio to SampleRate is recomputed in CalculateSampleRate under
                    // ApplySampleRate. This value is not clamped.
                    NeedApply = NeedApply | DigitizerSubModule.ApplyMasks.NotValidated | DigitizerSubModule.ApplyMasks.ApplySampleRate;
                }
            }
        }

        /// <summary>
        /// Gets or sets OutputDataType
        /// </summary>
        public DataTypes OutputDataType
        {
            get { return m_DataType; }
            set
            {
                // Values outside the DataTypes enum are ignored without an error, and the type
                // stays as it was.
                if (Enum.IsDefined(typeof(DataTypes), value))
                {
                    if (value != m_DataType)
                    {
                        NeedApply = NeedApply | DigitizerSubModule.ApplyMasks.ApplyChanFilter | DigitizerSubModule.ApplyMasks.ApplyFpga | DigitizerSubModule.ApplyMasks.ApplyFeldsparRegisters;
                    }
                    m_DataType = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets SampleRate
        /// </summary>
        public double SampleRate
        {
            get { return m_SampleRate; }
            set
            {
                // The clamp uses the base rate given to the constructor, not InputSampleRate. The
                // comparison follows the clamp, so repeated out-of-range writes that clamp to the
                // same value set no flag.
                double sampleRate = Math.Min(m_defaultInputSampleRate, Math.Max(m_defaultInputSampleRate / 16777216.0, value));

                if (sampleRate != m_SampleRate)
                {
                    NeedApply = NeedApply | DigitizerSubModule.ApplyMasks.NotValidated | DigitizerSubModule.ApplyMasks.ApplySampleRate;
                    m_SampleRate = sampleRate;
                }
            }
        }

        /// <summary>
        /// Gets or sets for SampleSelectArray
        /// </summary>
        public int[] SampleSelectArray
        {
            get { return m_SampleSelectArray; }
            set
            {
                // This marks m_applySampleSelectArray rather than NeedApply, and it does so on
                // every write, even with the same array.
                m_SampleSelectArray = value;
                m_applySampleSelectArray = true;
            }
        }
        /// <summary>
        /// Gets or sets for SampleSelectEnable
        /// </summary>
        public bool SampleSelectEnable
        {
            get { return m_SampleSelectEnable; }
            set
            {
                if (value != m_SampleSelectEnable)
                {
                    m_SampleSelectEnable = value;

                    NeedApply = NeedApply | DigitizerSubModule.ApplyMasks.ApplyFpga;
                }
            }
        }
        /// <summary>
        /// Gets or sets value for  SampleSelectSegementCount
        /// </summary>
        public int SampleSelectSegmentcount
        {
            get { return m_SampleSelectSegmentcount; }
            set
            {
                if (value != m_SampleSelectSegmentcount)
                {
                    NeedApply = NeedApply | DigitizerSubModule.ApplyMasks.ApplyFpga;
                    // Only a larger segment count marks the select array to be re-sent. Shrinking
                    // does not mark it.
                    if (value > m_SampleSelectSegmentcount)
                    {
                        m_applySampleSelectArray = true;
                    }
                    m_SampleSelectSegmentcount = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets SyncFreeRun
        /// </summary>
        public bool SyncFreeRun
        {
            get { return m_SyncFreeRun; }
            set
            {
                if (value != m_SyncFreeRun)
                {
                    NeedApply = NeedApply | DigitizerSubModule.ApplyMasks.ApplyFpga;
                    m_SyncFreeRun = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets TriggerArmRequired
        /// </summary>
        public bool TriggerArmRequired
        {
            get { return m_TriggerArmRequired; }
            set
            {
                if (value != m_TriggerArmRequired)
                {
                    m_TriggerArmRequired = value;
                    NeedApply = NeedApply | DigitizerSubModule.ApplyMasks.ApplyTrigger;
                }
            }
        }

        /// <summary>
        /// Gets or sets TriggerDelay
        /// </summary>
        public int TriggerDelay
        {
            get { return m_TrigDelay; }
            set
            {
                if (value != m_TrigDelay)
                {
                    m_TrigDelay = value;
                    NeedApply = NeedApply | DigitizerSubModule.ApplyMasks.NotValidated | DigitizerSubModule.ApplyMasks.ApplyTrigger;
                }
            }
        }

        /// <summary>
        /// Gets or sets TriggerLevelStable
        /// </summary>
        public int TriggerLevelStable
        {
            get { return m_TriggerLevelStable; }
            set
            {
                if (value != m_TriggerLevelStable)
                {
                    m_TriggerLevelStable = value;
                    NeedApply = NeedApply | DigitizerSubModule.ApplyMasks.ApplyTrigger;
                }
            }
        }

        /// <summary>
        /// Gets or sets TriggerHoldoff
        /// </summary>
        public uint TriggerHoldoff
        {
            get { return m_TrigHoldoff; }
            set
            {
                if(value != m_TrigHoldoff)
                    NeedApply = NeedApply | DigitizerSubModule.ApplyMasks.ApplyTrigger;

                m_TrigHoldoff = value;
            }
        }

        /// <summary>
        /// Gets or sets TriggerHysteresis
        /// </summary>
        public double TriggerHysteresis
        {
            get { return m_TrigHysteresis; }
            set
            {
                if (value != m_TrigHysteresis)
                {
                    m_TrigHysteresis = value;
                    // The flag chosen depends on the current TriggerSource. Values set before the
                    // source changes are flagged for the old source.
                    NeedApply = NeedApply |
                        (m_TrigSource == TriggerSources.Magnitude ?
                            DigitizerSubModule.ApplyMasks.ApplyMagTrigLevel :
                            DigitizerSubModule.ApplyMasks.ApplyIQTrigThresholds);
                }
            }
        }

        /// <summary>
        /// Gets or sets TriggerLevel
        /// </summary>
        public double TriggerLevel
        {
            get { return m_TrigLevel; }
            set
            {
                if (value != m_TrigLevel)
                {
                    m_TrigLevel = value;
                    NeedApply = NeedApply |
                        (m_TrigSource == TriggerSources.Magnitude ?
                            DigitizerSubModule.ApplyMasks.ApplyMagTrigLevel :
                            DigitizerSubModule.ApplyMasks.ApplyIQTrigThresholds);
                }
            }
        }

        /// <summary>
        /// Gets or sets TriggerMode
        /// </summary>
        public TriggerModes TriggerMode
        {
            get { return m_TrigMode; }
            set
            {
                if (value != m_TrigMode)
                {
                    m_TrigMode = value;
                    NeedApply = NeedApply | DigitizerSubModule.ApplyMasks.ApplyTrigger;
                }
            }
        }

        /// <summary>
        /// Gets or sets TriggerPeriod
        /// </summary>
        public int TriggerPeriod
        {
            get { return m_TrigPeriod; }
            set
            {
                if (value != m_TrigPeriod)
                {
                    NeedApply = NeedApply | DigitizerSubModule.ApplyMasks.NotValidated | DigitizerSubModule.ApplyMasks.ApplyTrigger;
                    m_TrigPeriod = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets TriggerSlope
        /// </summary>
        public TriggerSlopes TriggerSlope
        {
            get { return m_TrigSlope; }
            set
            {
                if (value != m_TrigSlope)
                {
                    m_TrigSlope = value;
                    NeedApply = NeedApply | DigitizerSubModule.ApplyMasks.ApplyTrigger;

                    // The magnitude trigger level is also flagged on a slope change, but only
                    // while the source is Magnitude.
                    if (m_TrigSource == TriggerSources.Magnitude)
                        NeedApply = NeedApply | DigitizerSubModule.ApplyMasks.ApplyMagTrigLevel;
                }
            }
        }

        /// <summary>
        /// Gets or sets TriggerSource
        /// </summary>
        public TriggerSources TriggerSource
        {
            get { return m_TrigSource; }
            set
            {
                if (value != m_TrigSource)
                {
                    // Switching to or from Magnitude rewrites the magnitude level. Switching
                    // between two non-magnitude sources does not re-flag the IQ thresholds.
                    if (value == TriggerSources.Magnitude || m_TrigSource == TriggerSources.Magnitude)
                        NeedApply = NeedApply | DigitizerSubModule.ApplyMasks.ApplyMagTrigLevel;

                    NeedApply = NeedApply | DigitizerSubModule.ApplyMasks.ApplyTrigger;
                    m_TrigSource = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets TriggerWait
        /// </summary>
        public uint TriggerWait
        {
            get { return m_TrigWait; }
            set
            {
                if (value != m_TrigWait)
                {
                    m_TrigWait = value;
                    NeedApply = NeedApply | DigitizerSubModule.ApplyMasks.ApplyTrigger;
                }
            }
        }

        /// <summary>
        /// Gets RawDataSize
        /// </summary>
        public int RawDataSize
        {
            // DataLen counts 32-bit words, so this is bytes. For example, 256 words give 1024
            // bytes.
            get { return DataLen * 4; }
        }

        #endregion

        #region Related private methods

        /// <summary>
        /// Gets or sets NeedApply
        /// </summary>
        internal DigitizerSubModule.ApplyMasks NeedApply { get; set; }

        /// <summary>
        /// Gets a Boolean that is true if this channel is enabled, false otherwise.
        /// </summary>
        internal bool IsEnabled { get { return m_InputDataSelect != DataSelection.OFF; } }

        internal int CaptureSize 
        { 
            get 
            {
                // The size unit depends on the mode. VectorAverage gives one block, Histogram
                // gives 2^(counter + I + Q size bits), and Capture gives packed blocks. For
                // example, sizes 4, 3 and 3 give 16 * 8 * 8 = 1024.
                switch (this.Accumulation.Mode )
                {
                    case AccumulationModes.VectorAverage:
                        return m_BlockSize;
                    case AccumulationModes.Histogram:
                        return (1 << m_Accumulation.m_HistogramCounterSize) * (1 << m_Accumulation.m_HistogramISize) * (1 << m_Accumulation.m_HistogramQSize);
                }

                // The division is integer division. With 32-bit samples in Capture mode, Pack is
                // 2, so a BlockSize of 1024 with 4 blocks gives 512 * 4 = 2048.
                return (m_BlockSize / Pack) * m_BlocksPerCapture;
            }
        }

        /// <summary>
        /// Gets Pack
        /// </summary>
        internal int Pack
        {
            // Samples are packed two per unit only in Capture mode with samples smaller than 64
            // bits.
            get { return (m_Accumulation.Mode == AccumulationModes.Capture) ? (m_DataSampleSize == DataSizes.Size64Bits ? 1 : 2) : 1; }
        }

        /// <summary>
        /// Gets DataDims
        /// </summary>
        private int DataDims
        {
            // MagnitudeSquared gives one value per sample (1 << 0), and every other type gives two
            // (1 << 1).
            get { return m_DataType == DataTypes.MagnitudeSquared ? 0 : 1; }
        }

        /// <summary>
        /// Gets or sets Decimations
        /// </summary>
        internal int Decimations { get; private set; }

        /// <summary>
        /// Gets or sets ResampleRatio
        /// </summary>
        internal double ResampleRatio { get; private set; }

        /// <summary>
        /// Gets or sets TrigDelayAdjust
        /// </summary>
        internal int TrigDelayAdjust { get; set; }

        /// <summary>
        /// Gets or sets DataLen
        /// </summary>
        internal int DataLen { get; set; }

        internal int AppliedCaptureSize { get; set; }
        internal DataTypes AppliedDataType { get; set; }

        internal int CaptureOffset { get; set; }

        /// <summary>
        /// The block index to start capture from - used to offset the capture segment start address
        /// </summary>
        internal int CaptureBlockIndex { get; set; }

        /// <summary>
        /// Gets or sets AccumulationScaleFactor
        /// </summary>
        internal double AccumScaleFactor { get; set; }

        public void GetDataInfo(out int captureSize, out DataTypes dataType, out int valuesPerSample, out int rawDataSizeBytes)
        {
            // These are the Applied* values, not CaptureSize and OutputDataType, so settings
            // changed since those were last set are not reported.
            captureSize = AppliedCaptureSize;
            dataType = AppliedDataType;
            rawDataSizeBytes = RawDataSize;
            valuesPerSample = 1 << DataDims;
        }

        #endregion


        /// <summary>
        /// Returns the scale factor to covert to raw data to data values.
        /// Assumes the numbers are normailzed at unit gain.
        /// </summary>
        /// <param name="dataType">data type</param>
        /// <returns>The scale factor</returns>
        public static double GetDataScaleFactor(DataTypes dataType)
        {
            switch (dataType)
            {
                case DataTypes.Log:
                case DataTypes.LogFrequency:     // log/phase: phase is scaled to half cycles
                    // 20*log10(2) is about 6.02 dB per factor of two, with 26 fractional bits. A
                    // raw value of 2^26 gives about 6.02.
                    return 20.0 * Math.Log10(2.0) / (double)(1 << 26);
                case DataTypes.PolarFrequency:   // freq: scaled to hz later
                    // With 2^-31, a full-scale signed 32-bit word maps to about ±1.0.
                    return Math.Pow(2.0, -31);
                case DataTypes.MagnitudeSquared:
                    // 2^-62 is the square of the 2^-31 sample scale.
                    return Math.Pow(2.0, -62);   // this is the averaging case not used normally
                default:
                    return Math.Pow(2.0, -31);
            }
        }


        /// <summary>
        /// Resets this instance to its default state
        /// </summary>
        public void Reset()
        {
            // Fields are written directly so the setters raise no individual flags. Everything is
            // marked by ApplyAll at the end.
            m_AutoDataOutput = true;
            m_BlockSize = 1024; // 16K/16
            m_BlocksPerCapture = 1;
            m_OffsetFrequency = 0.0;
            m_ContinuousMode = false;
            m_DataSampleSize = DataSizes.Size64Bits;
            m_DataType = DataTypes.Complex;
            m_FifoMode = false;
            m_InputDataSelect = DataSelection.Complex;
            // Both rates return to the base rate, giving a ratio of 1.
            m_SampleRate = m_InputSampleRate = m_defaultInputSampleRate;
            m_SampleSelectArray = null;
            m_SampleSelectEnable = false;
            m_SampleSelectSegmentcount = 0;
            m_SyncFreeRun = false;
            m_TriggerArmRequired = false;
            m_TriggerLevelStable = 0;
            m_TrigDelay = 0;
            m_TrigLevel = 0.5;
            m_TrigHysteresis = 0.0;
            m_TrigSlope = TriggerSlopes.Positive;
            m_TrigSource = TriggerSources.Auto;
            m_TrigMode = TriggerModes.PerCapture;
            m_TrigPeriod = 0;
            m_TrigHoldoff = 0;
            m_TrigWait = 0;
            m_OutputDomain = OutputDomains.Time;
            m_FftWindow = FftWindows.FFTFlatTop;
            m_captureSegment = null;
            m_TriggerFrequencyMaskUpper = null;
            m_TriggerFrequencyMaskLower = null;


            SampleSelectEnable = false;
            SampleSelectSegmentcount = 0;
            m_ChannelFilter.Reset();
            m_CalibrationFilter.Reset();
            m_Accumulation.Reset();
            // This replaces any earlier flags rather than adding to them.
            NeedApply = DigitizerSubModule.ApplyMasks.ApplyAll;
        }

        /// <summary>
        /// Verifies that the number of data values is what is expected and applies scaling to the raw data
        /// </summary>
        /// <typeparam name="T">element type the channel data should be cast to when provided as a TemporalData object</typeparam>
        /// <param name="rawData">A two's complement integers for each I, Q</param>
        /// <param name="dataSegment">Either Complex, float or double single array, or 2D double where elements represent - in row major order - the I and Q of each sample</param>
        /// <param name="scaleFactor">The multiplicative scale factor to scale the data, back to include any front-end and backend gains</param>
        /// <param name="overload">Simply set to true if the data was overloaded</param>
        public void ScaleData<T>(ArraySegment<int> rawData, ArraySegment<T> dataSegment, double scaleFactor, ref bool overload)
        {
            ScaleData<T>(rawData, dataSegment, m_DataType, m_DataSampleSize, scaleFactor, this.SampleRate, ref overload);
        }


        /// <summary>
        /// Verifies that the number of data values is what is expected and applies scaling to the raw data
        /// </summary>
        /// <typeparam name="T">element type the channel data should be cast to when provided as a TemporalData object</typeparam>
        /// <param name="rawData">A two's complement integers for each I, Q</param>
        /// <param name="dataSegment">Either Complex, float or double single array, or 2D double where elements represent - in row major order - the I and Q of each sample</param>
        /// <param name="scaleFactor">The multiplicative scale factor to scale the data, back to include any front-end and backend gains</param>
        /// <param name="overload">Simply set to true if the data was overloaded</param>
        public void ScaleData<T>(ArraySegment<int> rawData, ArraySegment<T> dataSegment, double scaleFactor, double sampleRate, DataTypes dataType, DataSizes sampleSize, ref bool overload)
        {
            // The arguments are reordered to match the static overload.
            ScaleData<T>(rawData, dataSegment, dataType, sampleSize, scaleFactor, sampleRate, ref overload);
        }


        /// <summary>
        /// Verifies that the number of data values is what is expected and applies scaling to the raw data
        /// </summary>
        /// <typeparam name="T">element type the channel data should be cast to when provided as a TemporalData object</typeparam>
        /// <param name="rawData">A two's complement integers for each I, Q</param>
        /// <param name="dataSegment">Either Complex, float or double single array, or 2D double where elements represent - in row major order - the I and Q of each sample</param>
        /// <param name="scaleFactor">The multiplicative scale factor to scale the data, back to include any front-end and backend gains</param>
        /// <param name="overload">Simply set to true if the data was overloaded</param>
        public static void ScaleData<T>(ArraySegment<int> rawData, ArraySegment<T> dataSegment, DataTypes dataType, DataSizes dataSampleSize, double scaleFactor, double sampleRate, ref bool overload)
        {
            int sampleCount;
            double scale = GetDataScaleFactor(dataType) * scaleFactor;

            if (dataType == DataTypes.MagnitudeSquared)
            {
                // Magnitude squared uses two ints per sample but only one destination element per
                // sample.
                sampleCount = Math.Min(rawData.Count / 2, dataSegment.Count);
                ScaleMagSquared<T>(rawData, dataSegment, sampleCount, scale, ref overload);
            }
            else
            {
                // For non-Complex types the second word is scaled by 2^-32, independent of
                // scaleFactor. The frequency types then multiply it by sampleRate.
                double scaleQ = (dataType == DataTypes.Complex ? scale : Math.Pow(2.0, -32)); // Complex I & Q same scaling

                if(dataType == DataTypes.LogFrequency || dataType == DataTypes.PolarFrequency)
                    scaleQ *= sampleRate;   // scale to Hertz

                int segmentSamples = dataSegment.GetType() == typeof(ArraySegment<Complex>) ? dataSegment.Count : dataSegment.Count / 2;

                if (dataSampleSize == DataSizes.Size64Bits)
                {
                    // Each 64-bit sample uses two ints, and the count is the smaller of what the
                    // source and the destination can hold. Surplus data on either side is left
                    // untouched.
                    sampleCount = Math.Min(rawData.Count / 2, segmentSamples);
                    ScaleRaw64<T>(rawData, dataSegment, sampleCount, scale, scaleQ, ref overload);
                }
                else
                {
                    // A 32-bit sample uses one int. The overload flag is never set on this path.
                    sampleCount = Math.Min(rawData.Count, segmentSamples);
                    ScaleRaw32<T>(rawData, dataSegment, sampleCount, scale, scaleQ);
                }
            }
        }


        /// <summary>
        /// Verifies that the number of data values is what is expected and applies scaling to the raw data
        /// </summary>
        /// <typeparam name="T">element type the channel data should be cast to when provided as a TemporalData object</typeparam>
        /// <param name="rawData">A two's complement integers for each I, Q</param>
        /// <param name="dataSegment">Either Complex, float or double single array, or 2D double where elements represent - in row major order - the I and Q of each sample</param>
        /// <param name="scaleFactor">The multiplicative scale factor to scale the data, back to include any front-end and backend gains</param>
        /// <param name="overload">Simply set to true if the data was overloaded</param>
        public static void ScaleFPGAMagData<T>(ArraySegment<int> rawData, ArraySegment<T> dataSegment, DataTypes dataType, DataSizes dataSampleSize, double scaleFactor, double sampleRate, ref bool overload)
        {
            int sampleCount;
            // The Complex factor is always used here, whatever dataType is.
            double scale = GetDataScaleFactor(DataTypes.Complex) * scaleFactor; // Assume operating on complex raw data

            if (dataType == DataTypes.MagnitudeSquared)
            {
                // Squaring a value scaled by s scales it by s². With scaleFactor 1 this gives
                // 2^-62, the same factor GetDataScaleFactor uses for MagnitudeSquared.
                scale *= scale;

                sampleCount = Math.Min(rawData.Count / 2, dataSegment.Count);
                ScaleMagSquared<T>(rawData, dataSegment, sampleCount, scale, ref overload);
            }
            else
            {
                double scaleQ = (dataType == DataTypes.Complex ? scale : Math.Pow(2.0, -32)); // Complex I & Q same scaling

                if (dataType == DataTypes.LogFrequency || dataType == DataTypes.PolarFrequency)
                    scaleQ *= sampleRate;   // scale to Hertz

                int segmentSamples = dataSegment.GetType() == typeof(ArraySegment<Complex>) ? dataSegment.Count : dataSegment.Count / 2;

                if (dataSampleSize == DataSizes.Size64Bits)
                {
                    sampleCount = Math.Min(rawData.Count / 2, segmentSamples);
                    ScaleRaw64<T>(rawData, dataSegment, sampleCount, scale, scaleQ, ref overload);
                }
                else
                {
                    sampleCount = Math.Min(rawData.Count, segmentSamples);
                    ScaleRaw32<T>(rawData, dataSegment, sampleCount, scale, scaleQ);
                }
            }
        }



        #region AWG utilities

        /// <summary>
        /// This is a converter for the desired resample ratio to two numbers:
        /// mantissa and the exponent of the IP. The IP provides both downsampling
        /// and upsampling but we are only interested in downsampling, therefore
        /// the limited range of the resample ratio [0, 4[
        /// </summary>
        /// <param name="sampleRateRatio">The sample Rate Ratio.</param>
        /// <param name="resampleRatio">The dsp resample ratio.</param>
        /// <param name="ndeci">The ndeci.</param>
        internal static void CalculateResampleRatio(double sampleRateRatio, out double resampleRatio, out int ndeci)
        {
            // Each adjustment below trades one decimation for a doubling of the ratio, or the
            // reverse, so resampleRatio * 2^ndeci stays equal to what FractionExponent returned.
            // For example, (0.75, 3) becomes (1.5, 2). (0.5, 3) becomes (1.0, 2), and the last
            // step then turns it into (2.0, 1).
            Feldspar.FractionExponent(sampleRateRatio, out resampleRatio, out ndeci);

            if (ndeci > 0)
            {
                ndeci -= 1;
                resampleRatio = resampleRatio * 2.0;
            }
            else if (ndeci < 0)
            {
                // A negative exponent is folded into the ratio, because the decimation count
                // cannot go below zero.
                resampleRatio /= 1 << -ndeci;
                ndeci = 0;
            }

            // With more than one decimation left, a ratio below 1.166 gives up one more
            // decimation. The ratio then lands at 2.332 or above.
            if (ndeci > 1 && resampleRatio < 1.166)
            {
                ndeci -= 1;
                resampleRatio = resampleRatio * 2.0;
            }
        }

        /// <summary>
        /// Sets NeedApply to set to force SetSampleRate
        /// </summary>
        internal void CalculateSampleRate()
        {
            // Nothing is recomputed unless ApplySampleRate is pending.
            if ((NeedApply & DigitizerSubModule.ApplyMasks.ApplySampleRate) != 0)
            {
                int decimations;
                double resampleRatio;

                // The ratio is InputSampleRate over SampleRate, and 0 when SampleRate is 0. The
                // SampleRate setter clamps to [base/2^24, base], so with InputSampleRate at its
                // base value the ratio lies between 1 and 16777216.
                CalculateResampleRatio(m_SampleRate != 0.0 ? m_InputSampleRate / m_SampleRate : 0.0, out resampleRatio, out decimations);

                // Decimations must stay in 0..23 and the resampler ratio in [0, 4). Anything else
                // throws, and the flags set by the setters remain as they were.
                if (decimations > 23 || decimations < 0 || resampleRatio < 0.0 || resampleRatio >= 4.0)
                    throw new Exception("SampleRate out of range");

                // Compare before storing, so the resampler and decimator are flagged only when
                // their own value changes.
                if (resampleRatio != this.ResampleRatio)
                    NeedApply = NeedApply | DigitizerSubModule.ApplyMasks.ApplyResampler;

                if (decimations != this.Decimations)
                    NeedApply = NeedApply | DigitizerSubModule.ApplyMasks.ApplyDecimator;

                this.ResampleRatio = resampleRatio;
                this.Decimations = decimations;
            }
        }

        #endregion

        /// <summary>
        /// Converts two raw int values to a ulong
        /// </summary>
        private static ulong RawToUInt64(int[] rawData, int offset)
        {
            // The low word is cast to uint so that its sign does not spread into the high 32 bits.
            // A low word of -1 with a high word of 0 gives 4294967295.
            return ((ulong)rawData[offset + 1] << 32) | (uint)rawData[offset + 0];                    
        }


        private static void ScaleMagSquared<T>(ArraySegment<int> rawData, ArraySegment<T> dataSegment, int sampleCount, double scaleFactor, ref bool overload)
        {
            int offset = rawData.Offset;
            int[] array = rawData.Array;

            int dataOffset = dataSegment.Offset;

            // Destinations other than double, float or Complex are left unwritten.
            if (dataSegment.GetType() == typeof(ArraySegment<double>))
            {
                double[] dest = dataSegment.Array as double[];

                for (int i = 0; i < sampleCount; i++)
                {
                    // Bit 0 of the low word flags an overload. The bit is not masked off, so it
                    // still adds to the value.
                    if ((array[offset] & 0x1) != 0)
                        overload = true;
                    dest[dataOffset] = (double)RawToUInt64(array, offset) * scaleFactor;
                    offset += 2;
                    dataOffset++;
                }
            }
            else if (dataSegment.GetType() == typeof(ArraySegment<float>))
            {
                float[] dest = dataSegment.Array as float[];

                for (int i = 0; i < sampleCount; i++)
                {
                    if ((array[offset] & 0x1) != 0)
                        overload = true;
                    dest[dataOffset] = (float)((double)RawToUInt64(array, offset) * scaleFactor);
                    offset += 2;
                    dataOffset++;
                }
            }
            else if (dataSegment.GetType() == typeof(ArraySegment<Complex>))
            {
                Complex[] dest = dataSegment.Array as Complex[];

                for (int i = 0; i < sampleCount; i++)
                {
                    if ((array[offset] & 0x1) != 0)
                        overload = true;
                    // Only the real part is set from the scaled value.
                    dest[dataOffset] = (Complex)((double)RawToUInt64(array, offset) * scaleFactor);
                    offset += 2;
                    dataOffset++;
                }
            }
        }

        /// <summary>
        /// Scales 64 bit samples: a 32 bit I word then a 32 bit Q word, the I word's LSB flagging an overload
        /// </summary>
        private static void ScaleRaw64<T>(ArraySegment<int> rawData, ArraySegment<T> dataSegment, int sampleCount, double scaleI, double scaleQ, ref bool overload)
        {
            int offset = rawData.Offset;
            int[] array = rawData.Array;

            int dataOffset = dataSegment.Offset;
            // Only the cast that matches the destination's element type gives a non-null array.
            // For any other element type the loop runs but writes nothing.
            double[] destD = dataSegment.Array as double[];
            float[] destF = dataSegment.Array as float[];
            Complex[] destC = dataSegment.Array as Complex[];

            for (int i = 0; i < sampleCount; i++)
            {
                if ((array[offset] & 0x1) != 0)
                    overload = true;
                double re = array[offset++] * scaleI;
                double im = array[offset++] * scaleQ;
                if (destC != null)
                {
                    destC[dataOffset].re = re;
                    destC[dataOffset++].im = im;
                }
                else if (destD != null)
                {
                    destD[dataOffset++] = re;
                    destD[dataOffset++] = im;
                }
                else if (destF != null)
                {
                    destF[dataOffset++] = (float)re;
                    destF[dataOffset++] = (float)im;
                }
            }
        }

        private static void ScaleRaw32<T>(ArraySegment<int> rawData, ArraySegment<T> dataSegment, int sampleCount, double scaleI, double scaleQ)
        {
            int offset = rawData.Offset;
            int[] array = rawData.Array;

            int dataOffset = dataSegment.Offset;

            if (dataSegment.GetType() == typeof(ArraySegment<double>))
            {
                double[] dest = dataSegment.Array as double[];

                for (int i = 0; i < sampleCount; i++)
                {
                    dest[dataOffset++] = (array[offset] << 16) * scaleI;
                    // Masking keeps Q in place with its sign. A high half of 0x4000 gives
                    // 0x40000000 * 2^-31 = 0.5 when scaleQ equals scaleI.
                    dest[dataOffset++] = (array[offset++] & ~0xFFFF) * scaleQ;
                }
            }
            else if (dataSegment.GetType() == typeof(ArraySegment<float>))
            {
                float[] dest = dataSegment.Array as float[];

                for (int i = 0; i < sampleCount; i++)
                {
                    dest[dataOffset++] = (float)((array[offset] << 16) * scaleI);
                    dest[dataOffset++] = (float)((array[offset++] & ~0xFFFF) * scaleQ);
                }
            }
            else if (dataSegment.GetType() == typeof(ArraySegment<Complex>)) // must be Complex
            {
                Complex[] dest = dataSegment.Array as Complex[];

                for (int i = 0; i < sampleCount; i++)
                {
                    dest[dataOffset].re = (array[offset] << 16) * scaleI;
                    dest[dataOffset].im = (array[offset++] & ~0xFFFF) * scaleQ;
                    dataOffset++;
                }
            }
        }
    }
}
