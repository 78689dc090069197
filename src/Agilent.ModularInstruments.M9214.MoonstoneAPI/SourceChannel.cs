/*
 * Holds one baseband source channel's settings and records, as ApplyMasks flags, which hardware
 * register groups must be rewritten after they change. Every public setter stores a value only
 * when it differs from the current one, then ORs its group's flags into m_NeedApply, so several
 * changes accumulate into one pending set. The NeedApply property also folds in the channel
 * filter's own pending flag, and its setter replaces the whole set and keeps that filter flag in
 * step. Reset restores defaults by writing the fields directly and then requests ApplyAll.
 */
using System;
using Boards = Agilent.MimeVia.ModuleDriver.TRxModule.Boards;

namespace Agilent.ModularInstruments.M9214.MoonstoneAPI
{
    /// <summary>
    ///   Represents a Basic source configuration on the 9211A
    /// </summary>
    public class SourceChannel
    {
        /// <summary>
        /// These are internal fields, so code in the assembly can change them directly without
        /// raising any ApplyMasks flag; only the properties record changes.
        /// </summary>
        internal double m_DeviationScale;
        internal double m_Level;
        internal double m_CenterFrequency;
        internal double m_SampleRate;

        private bool m_EnablePhaseNoise;
        private double m_PhaseNoiseLevel;
        private double m_PhaseNoiseBreakLow;
        private double m_PhaseNoiseBreakHigh;

        /// <summary>
        /// Reset sets this to 1024, and changes through MarkPeriod flag only the FPGA register
        /// group.
        /// </summary>
        internal uint m_MarkPeriod;

        internal Boards.BBG.BBG_SubModule.ModulationTypes m_Modulation;
        internal Boards.BBG.BBG_SubModule.Inputs m_Input;
        internal Boards.BBG.BBG_SubModule.Outputs m_Output;

        /// <summary>
        /// The calibration filter is created in the constructor, but unlike the channel filter it
        /// is neither reset by Reset nor checked by NeedApply.
        /// </summary>
        internal Filter m_CalibrationFilter;
        internal Filter m_ChannelFilter;
        internal Arb m_Arb;

        /// <summary>
        /// Accumulated ApplyMasks flags. Setters only add bits; bits are removed only by the
        /// NeedApply setter, and Reset replaces the whole set with ApplyAll.
        /// </summary>
        internal Boards.BBG.BBG_SubModule.ApplyMasks m_NeedApply;

        /// <summary>
        /// Captured at construction so that Reset can restore the center frequency and sample rate
        /// supplied by the creator.
        /// </summary>
        private double m_defaultSampleRate;
        private double m_defaultCF;

        // Property limits
        private bool m_EnableIQErrors;
        private double m_IOffsetError;
        private double m_QOffsetError;
        private double m_IQGainError;
        private double m_IQPhaseError;
        private double m_IQSkewError;
        /// <summary>
        /// Ranges handed to Clip in the I/Q error setters; IOffsetError and QOffsetError share the
        /// same offset range.
        /// </summary>
        private Agilent.ModularInstruments.Core.Utility.PropertyLimits<double> m_Limits_IQOffsetError
            = new Agilent.ModularInstruments.Core.Utility.PropertyLimits<double>(-0.25, 0.25);
        private Agilent.ModularInstruments.Core.Utility.PropertyLimits<double>  m_Limits_IQGainError
            = new Agilent.ModularInstruments.Core.Utility.PropertyLimits<double>(-1.0, 1.0);
        private Agilent.ModularInstruments.Core.Utility.PropertyLimits<double> m_Limits_IQPhaseError
            = new Agilent.ModularInstruments.Core.Utility.PropertyLimits<double>(-0.125, 0.125);
        private Agilent.ModularInstruments.Core.Utility.PropertyLimits<double> m_Limits_IQSkewError
            = new Agilent.ModularInstruments.Core.Utility.PropertyLimits<double>(-50.0, 50.0);

        private double m_internalCenterFrequencyOffset;

        internal SourceChannel (double defaultSampleRate, double defaultCF, Arb arb)
        {
            // The filters, arb and defaults must be assigned before Reset runs, because Reset
            // reads m_defaultCF, m_defaultSampleRate and m_Arb and resets the channel filter; a
            // null arb is tolerated by Reset's guard.
            m_ChannelFilter = new Filter();
            m_CalibrationFilter = new Filter();
            m_Arb = arb;
            m_defaultSampleRate = defaultSampleRate;
            m_defaultCF = defaultCF;
            this.Reset();
        }

        /// <summary>
        ///   Arbitrary waveform generator of this channel
        /// </summary>
        public Arb Arb
        {
            get { return m_Arb; }
            // Replacing the Arb raises no apply flag.
            internal set
            {
                m_Arb = value;
            }
        }

        internal Filter CalibrationFilter
        {
            get { return m_CalibrationFilter; }
        }

        /// <summary>
        ///   User specified center frequency
        /// </summary>
        public double CenterFrequency
        {
            get
            {
                return m_CenterFrequency;
            }
            set
            {
                // This is an exact floating-point comparison: any change, however small, flags the
                // center-frequency group, and assigning the current value flags nothing.
                if (value != m_CenterFrequency)
                {
                    m_CenterFrequency = value;
                    m_NeedApply |= Boards.BBG.BBG_SubModule.ApplyMasks.ApplyCenterFreqChanges;
                }
            }
        }

        // Do not expose the following for end users
        //               User Specified Center Frequency               Dynamic Portion (+/-50E6 Hz)
        // |--------------------------------------------------------+--------------------------------------------|
        // Sample Rate/2                                      CF+Offset                                  CF

        internal double InternalCenterFrequencyOffset
        {
            get { return m_internalCenterFrequencyOffset; }
            set
            {
                if (value != m_internalCenterFrequencyOffset)
                {
                    m_internalCenterFrequencyOffset = value;
                    // Shares the center-frequency flag with CenterFrequency, so a change to either
                    // one marks the same group for applying.
                    m_NeedApply |= Boards.BBG.BBG_SubModule.ApplyMasks.ApplyCenterFreqChanges;
                }
            }
        }

        /// <summary>  
        ///  Output Filter for front panel +81E06
        /// </summary>
        public Filter ChannelFilter
        {
            get { return m_ChannelFilter; }
        }

        /// <summary>  
        ///  Signal Deviation Scale
        /// </summary>
        public double DeviationScale
        {
            get
            {
                return m_DeviationScale;
            }
            set
            {
                if (value != m_DeviationScale)
                {
                    m_DeviationScale = value;
                    m_NeedApply |= Boards.BBG.BBG_SubModule.ApplyMasks.ApplyFeldsparRegisters;
                }
            }
        }

        /// <summary>  
        ///  External Signal Input
        /// </summary>
        public Boards.BBG.BBG_SubModule.Inputs Input
        {
            get
            {
                return m_Input;
            }
            set
            {
                if (value != m_Input)
                {
                    m_Input = value;
                    // A new input touches both register groups, so ApplyFpgaRegisters and
                    // ApplyFeldsparRegisters are set together; Output does the same.
                    m_NeedApply |=  Boards.BBG.BBG_SubModule.ApplyMasks.ApplyFpgaRegisters | Boards.BBG.BBG_SubModule.ApplyMasks.ApplyFeldsparRegisters;
                }
            }
        }

        /// <summary>  
        ///  Signal Level
        /// </summary>
        public double Level
        {
            get
            {
                return m_Level;
            }
            set
            {
                if (value != m_Level)
                {
                    // Clamping to 0.6..1.0 happens after the test against the stored level, so 0.4
                    // is stored as 0.6 and 1.5 as 1.0. The flag is raised even when the clamped
                    // result equals the stored level, for example setting 1.5 while the level is
                    // already 1.0.
                    if (value < 0.6)
                    {
                        value = 0.6;
                    }
                    else if (value > 1.0)
                    {
                        value = 1.0;
                    }
                    m_Level = value;
                    m_NeedApply |= Boards.BBG.BBG_SubModule.ApplyMasks.ApplyFeldsparLevelChanges;
                }
            }
        }

        /// <summary>  
        ///  Signal Mark Period
        /// </summary>
        public UInt32 MarkPeriod
        {
            get
            {
                return m_MarkPeriod;
            }
            set
            {
                if (value != m_MarkPeriod)
                {
                    m_MarkPeriod = value;
                    m_NeedApply |= Boards.BBG.BBG_SubModule.ApplyMasks.ApplyFpgaRegisters;
                }
            }
        }

        /// <summary>  
        ///  Off, Analog Mod, I/Q
        /// </summary>
        public Boards.BBG.BBG_SubModule.ModulationTypes Modulation
        {
            get
            {
                return m_Modulation;
            }
            set
            {               
                if (value != m_Modulation)
                {
                    m_Modulation = value;
                    m_NeedApply |= Boards.BBG.BBG_SubModule.ApplyMasks.ApplyModulationChanges;
                }
            }
        }

        /// <summary>  
        ///  Indicates if there are changes which need to be applied to internal BBG registers.
        /// </summary>
        internal Boards.BBG.BBG_SubModule.ApplyMasks NeedApply
        {
            get
            {
                // The getter is not read-only. A pending channel-filter change is copied into
                // m_NeedApply as ApplyChanFilter and stays there until the setter replaces the
                // mask, even if the filter's own flag is cleared by other means.
                if (m_ChannelFilter.m_NeedApply)
                    m_NeedApply |= Boards.BBG.BBG_SubModule.ApplyMasks.ApplyChanFilter;
                return m_NeedApply;
            }
            
            set
            {
                // Writing a mask also sets or clears the channel filter's flag to match its
                // ApplyChanFilter bit. Assigning 0 therefore clears both, and assigning a mask
                // that includes ApplyChanFilter marks the filter pending.
                this.m_NeedApply = value;
                m_ChannelFilter.m_NeedApply = (value & Boards.BBG.BBG_SubModule.ApplyMasks.ApplyChanFilter) != 0;
            }
        }

        /// <summary>  
        ///  Output
        /// </summary>
        public Boards.BBG.BBG_SubModule.Outputs Output
        {
            get
            {
                return m_Output;
            }
            set
            {
                if (value != m_Output)
                {
                    m_Output = value;
                    m_NeedApply |= Boards.BBG.BBG_SubModule.ApplyMasks.ApplyFpgaRegisters | Boards.BBG.BBG_SubModule.ApplyMasks.ApplyFeldsparRegisters;
                }
            }
        }


        /// <summary>  
        ///  Phase Noise Break High
        /// </summary>
        public double PhaseNoiseBreakHigh
        {
            get 
            {
                return m_PhaseNoiseBreakHigh;
            }
            set 
            {
                // All four phase-noise settings share the Feldspar register flag, so changing any
                // one of them flags that whole group.
                if (value != m_PhaseNoiseBreakHigh)
                {
                    m_PhaseNoiseBreakHigh = value;
                    m_NeedApply |= Boards.BBG.BBG_SubModule.ApplyMasks.ApplyFeldsparRegisters;
                }
            }
        }

        /// <summary>  
        ///  Phase Noise Break Low
        /// </summary>
        public double PhaseNoiseBreakLow
        {
            get
            {
                return m_PhaseNoiseBreakLow;
            }
            set
            {
                if (value != m_PhaseNoiseBreakLow)
                {
                    m_PhaseNoiseBreakLow = value;
                    m_NeedApply |= Boards.BBG.BBG_SubModule.ApplyMasks.ApplyFeldsparRegisters;
                }
            }
        }

        /// <summary>  
        ///  Phase Noise Level
        /// </summary>
        public double PhaseNoiseLevel
        {
            get
            {
                return m_PhaseNoiseLevel;
            }
            set
            {
                if (value != m_PhaseNoiseLevel)
                {
                    m_PhaseNoiseLevel = value;
                    m_NeedApply |= Boards.BBG.BBG_SubModule.ApplyMasks.ApplyFeldsparRegisters;
                }
            }
        }

        /// <summary>  
        ///  Enable internal phase noise source limiting
        /// </summary>
        public Boolean EnablePhaseNoise
        {
            get
            {
                return m_EnablePhaseNoise;
            }
            set
            {
                if (value != m_EnablePhaseNoise)
                {
                    m_EnablePhaseNoise = value;
                    m_NeedApply |= Boards.BBG.BBG_SubModule.ApplyMasks.ApplyFeldsparRegisters;
                }
            }
        }     

        /// <summary>  
        ///  Sample Rate
        /// </summary>
        public double SampleRate
        {
            get
            {
                return m_SampleRate;
            }

            set
            {
                // The sign is dropped before comparing and storing, so -100e6 and 100e6 are the
                // same rate: setting -100e6 while 100e6 is stored changes nothing and raises no
                // flag.
                if (Math.Abs(value) != m_SampleRate)
                {
                    m_SampleRate = Math.Abs(value);
                    m_NeedApply |= Boards.BBG.BBG_SubModule.ApplyMasks.ApplySampleRateChanges;
                }
            }
        }

        /// <summary>  
        /// Enable I/Q errors (offset, gain, phase, skew)
        /// </summary>
        public Boolean EnableIQErrors
        {
            get { return this.m_EnableIQErrors; }
            set
            {
                if (value != m_EnableIQErrors)
                {
                    m_EnableIQErrors = value;
                    // Toggling the enable always flags the I/Q error group. ApplyChanFilter is
                    // added only when gain, phase or skew is non-zero, matching those three
                    // setters, which also flag the channel filter; the offsets are not considered
                    // here.
                    m_NeedApply |= Boards.BBG.BBG_SubModule.ApplyMasks.ApplyIQErrorChanges;
                    if(IQGainError != 0 || IQPhaseError != 0 || IQSkewError != 0)
                        m_NeedApply |= Boards.BBG.BBG_SubModule.ApplyMasks.ApplyChanFilter;
                }
            }
        }

        /// <summary>  
        /// I path Offset error
        /// </summary>
        /// <remarks> +/- 25% FS  </remarks>
        public Double IOffsetError
        {
            get { return this.m_IOffsetError; }
            set
            {
                // Clip runs before the change test, so both the comparison and the stored value
                // use the clipped result. A value that Clip maps to the current one raises no
                // flag.
                value = m_Limits_IQOffsetError.Clip(value);
                if (value != m_IOffsetError)
                {
                    m_IOffsetError = value;
                    m_NeedApply |= Boards.BBG.BBG_SubModule.ApplyMasks.ApplyIQErrorChanges;
                }
            }
        }

        /// <summary> 
        /// Q path offset error
        /// </summary>
        /// <remarks> +/- 25% FS  </remarks>
        public Double QOffsetError
        {
            get { return m_QOffsetError; }
            set
            {
                value = m_Limits_IQOffsetError.Clip(value);
                if (value != m_QOffsetError)
                {
                    m_QOffsetError = value;
                    m_NeedApply |= Boards.BBG.BBG_SubModule.ApplyMasks.ApplyIQErrorChanges;
                }
            }
        }

        /// <summary> 
        /// I/Q path gain imbalance error
        /// </summary>
        /// <remarks> +/- 1.0 </remarks>
        public Double IQGainError
        {
            get { return m_IQGainError; }
            set 
            {
                value = m_Limits_IQGainError.Clip(value);
                if (value != m_IQGainError)
                {
                    m_IQGainError = value;
                    // Gain, phase and skew also raise ApplyChanFilter, unlike the two offsets, so
                    // the channel-filter group is applied along with the I/Q error group.
                    m_NeedApply |= Boards.BBG.BBG_SubModule.ApplyMasks.ApplyChanFilter | Boards.BBG.BBG_SubModule.ApplyMasks.ApplyIQErrorChanges;
                }
            }
        }

        /// <summary> 
        /// I/Q path quadrature phase error
        /// </summary>
        /// <remarks> +/- 0.125 </remarks>
        public Double IQPhaseError
        {
            get { return m_IQPhaseError; }
            set 
            {
                value = m_Limits_IQPhaseError.Clip(value);
                if (value != m_IQPhaseError)
                {
                    m_IQPhaseError = value;
                    m_NeedApply |= Boards.BBG.BBG_SubModule.ApplyMasks.ApplyChanFilter | Boards.BBG.BBG_SubModule.ApplyMasks.ApplyIQErrorChanges;
                }
            }
        }

        /// <summary> 
        /// I/Q path Skew
        /// </summary>
        /// <remarks> 0 to +/-50 ps (200 MHz measured setting rate) </remarks>
        public Double IQSkewError
        {
            get { return m_IQSkewError; }
            set
            {
                value = m_Limits_IQSkewError.Clip(value);
                if (value != m_IQSkewError)
                {
                    m_IQSkewError = value;
                    m_NeedApply |= Boards.BBG.BBG_SubModule.ApplyMasks.ApplyChanFilter | Boards.BBG.BBG_SubModule.ApplyMasks.ApplyIQErrorChanges;
                }
            }
        }
        
        /// <summary>
        /// Reset all members to their default state
        /// </summary>
        public void Reset()
        {
            // Defaults are written straight to the fields, bypassing the setters, so no clamping,
            // clipping or per-setter flags occur; the single ApplyAll at the end covers every
            // group.
            m_CenterFrequency = m_defaultCF;
            m_SampleRate = m_defaultSampleRate;
            m_DeviationScale = 0.0;

            m_Input = Boards.BBG.BBG_SubModule.Inputs.None;
            m_Level = 1.0;
            m_MarkPeriod = 1024;
            m_Modulation = Boards.BBG.BBG_SubModule.ModulationTypes.ModQAM;

            m_EnablePhaseNoise = false;
            m_PhaseNoiseLevel = -170.0;
            m_PhaseNoiseBreakLow = 1000.0;
            m_PhaseNoiseBreakHigh = 100000.0;

            m_EnableIQErrors = false;
            m_IOffsetError = 0.0;
            m_QOffsetError = 0.0;
            m_IQGainError = 0.0;
            m_IQPhaseError = 0.0;
            m_IQSkewError = 0.0;

            // m_Arb may be null because the constructor stores whatever arb it is given. When
            // present, its sequence list and block RAM segment list are cleared before Arb.Reset
            // is called.
            if (m_Arb != null)
            {
                m_Arb.SequenceList.Clear();
                m_Arb.BlockRamSegmentList.Clear();
                m_Arb.Reset();
            }
            // The filter's Reset runs first. ApplyAll is then assigned to the field rather than
            // through the NeedApply setter, so the filter's own flag is left as its Reset leaves
            // it.
            if (m_ChannelFilter != null)
                m_ChannelFilter.Reset();
            m_NeedApply = Boards.BBG.BBG_SubModule.ApplyMasks.ApplyAll;
        }
    }


}
