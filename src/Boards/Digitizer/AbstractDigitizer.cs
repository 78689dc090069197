using System;
using System.Collections.Generic;
using Agilent.ModularInstruments;
using Agilent.ModularInstruments.Core.DspLib;
using Agilent.ModularInstruments.Core.Flash;
using Agilent.ModularInstruments.Core.Module;
using Agilent.ModularInstruments.Core.Register;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.DownConverter;
using Agilent.MimeVia.ModuleDriver.TRxModule.Common;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Digitizer
{
    /// <summary>
    /// Base of the digitizer board driver: the receiver's carrier board. It owns the digitizer registers, the dither,
    /// and the correction switches and taps of the calibration filter that corrects the downconverter in front of it.
    /// </summary>
    public abstract class AbstractDigitizer : AbstractCommonCarrier
    {
        /// <summary>Number of taps of the full calibration filter.</summary>
        internal const int CALFILTER_MAXTAPS = 1024;

        #region Member Variables
        /// <summary>
        /// Starts true so the first apply computes and downloads the calibration filter. The
        /// correction switches below start on, except the IF-response offset.
        /// </summary>
        protected bool m_CalFilterNeedApply = true;
        private bool m_UseAllCalFilterTaps = true;
        private bool m_UseIfAttenCorrection = true;
        private bool m_UseIfSlopeCorrection = true;
        private bool m_UseIfResponse2Offset;
        private bool m_UseRfCorrection = true;
        private bool m_UseExtRfCorrection = true;
        private bool m_UseStepCalCorrection = true;
        private bool m_DitherEnable;
        private bool m_DitherLevelLarge;
        private double m_DitherRate;
        private ClockSources m_ClockSource = ClockSources.Internal;
        #endregion

        public AbstractDigitizer(string boardName, int boardType, CommonModule parentModule, Dictionary<string, string> options)
            : base(boardName, boardType, parentModule, options)
        {
            RegManager = new DigitizerReg(boardName, (AbstractCoreModule)parentModule, (CommonRegServer)((AbstractCoreModule)parentModule).CommonReg, RegFeldspar);
        }

        /// <summary>The digitizer registers.</summary>
        internal DigitizerReg Reg
        {
            // Throws InvalidCastException if CommonReg is not a DigitizerReg.
            get { return (DigitizerReg)CommonReg; }
        }

        /// <summary>
        /// The downconverter that feeds this digitizer (set by the receiver module); its IF settings and calibration shape the calibration filter.
        /// </summary>
        public DownConverterSubModule DownConverter { get; set; }

        public override void FinishConstruction()
        {
            Reg.FinishConstruction();
            IsFinishedConstruction = true;
        }

        /// <summary>Writes the changed digitizer carrier registers (all when <paramref name="force"/>) to the board.</summary>
        public override void ApplyRegValuesToHw(bool force)
        {
            Reg.ApplyCarrierRegs(ActiveDriver, force);
        }

        /// <summary>The digitizer's carrier flash, read and programmed through the digitizer's flash interface.</summary>
        protected override AbstractFlash CreateCarrierFlash(IBitField flashError)
        {
            // The flash takes its busy bit from Reg.Status, so Reg is finished here.
            // FinishConstruction calls the same method again.
            Reg.FinishConstruction();
            return new NumonyxFlash_Digitizer(0x2000000, 0x20000, 256, 0, 0, this, flashError, false,
                Reg.Status.Field(StatusBF_Digitizer.FlashBusy), null, null, null, null, null, null);
        }

        #region clocks
        /// <summary>The digitizer's temperature register.</summary>
        public override Reg32 TemperatureReg
        {
            get { return Reg.TemperatureReg; }
        }

        /// <summary>Reference the sample clock generator is locked to.</summary>
        public override ClockSources ClockSource
        {
            get { return m_ClockSource; }
        }

        /// <summary>
        /// Programs the AD9518 clock generator (register address in bits 16 and up, data in the low byte of each word)
        /// and selects its reference input.
        /// </summary>
        public override void InitializeClocks(ClockSources clockSource)
        {
            // Order matters: first the fixed sequence, then the reference select, then the update
            // write.
            foreach (int word in AD9518_4_RegSequence)
            {
                WriteClockGen(word);
            }
            // reference input select (register 0x1C): internal, backplane or front-panel reference
            WriteClockGen((0x1C << 16) | (clockSource == ClockSources.Internal ? 0x26 : clockSource == ClockSources.Backplane ? 0x86 : 0x46));
            // 0x2320001 splits into register 0x232 and data 0x01. It goes last so the reference
            // select above is included in the update.
            WriteClockGen(0x2320001); // update registers
            // Set only after every write has gone out, so a failing write leaves the previous
            // source reported.
            m_ClockSource = clockSource;
        }

        private void WriteClockGen(int word)
        {
            // Example: 0x1C0026 gives register 0x1C and data 0x26. Bits 8 to 15 of the word are
            // dropped.
            Reg.ClockGen.Field(ClockGenBF.Reg).Value = word >> 16;
            Reg.ClockGen.Field(ClockGenBF.Data).Value = word & 0xFF;
            // Forced, so each word reaches the chip even when its field values repeat the previous
            // word.
            Reg.ClockGen.Apply(ActiveDriver, true);
        }

        /// <summary>
        /// Writes a pattern to the digitizer's trigger-threshold memory and reads it back.
        /// </summary>
        public override bool DramSelfTest(out string log)
        {
            const int words = 2048;
            int[] pattern = new int[words];
            for (int i = 0; i < words; i++)
            {
                // Neighbouring words differ, so stuck bits and address faults show up. i = 0 gives
                // 0xA5A5A5A5 and i = 1 gives 0xA4A4A4A4. The product wraps from i = 128 on.
                pattern[i] = (i * 0x01010101) ^ unchecked((int)0xA5A5A5A5);
            }
            // This overwrites the upper-threshold memory, and its earlier contents are not
            // restored.
            Reg.UpperThreshold.Write(ActiveDriver, pattern, words);
            int[] readBack = Reg.UpperThreshold.Read(words);
            int errors = 0;
            for (int i = 0; i < words; i++)
            {
                if (readBack[i] != pattern[i])
                {
                    errors++;
                }
            }
            log = string.Format("Digitizer memory test: {0} of {1} words wrong.", errors, words);
            return errors == 0;
        }
        #endregion

        /// <summary>Called at construction for a subclass that records the captured data; the digitizer itself records nothing.</summary>
        protected virtual void CreateRecordingControl(object recordingBuffer)
        {
        }

        #region calibration filter
        /// <summary>Whether the settings must be validated before the next apply.</summary>
        public bool NeedValidate { get; set; }

        /// <summary>Whether the calibration filter must be computed and downloaded on the next apply.</summary>
        public bool CalFilterNeedApply
        {
            get { return m_CalFilterNeedApply; }
            set { m_CalFilterNeedApply = value; }
        }

        /// <summary>Whether the calibration filter uses all its taps (else half of them).</summary>
        public bool UseAllCalFilterTaps
        {
            get { return m_UseAllCalFilterTaps; }
            set { SetCalFilterSwitch(ref m_UseAllCalFilterTaps, value); }
        }

        /// <summary>Number of taps of the calibration filter.</summary>
        internal int CalFilterTaps
        {
            get { return m_UseAllCalFilterTaps ? CALFILTER_MAXTAPS : CALFILTER_MAXTAPS / 2; }
        }

        /// <summary>The Feldspar tap-count code of the calibration filter (taps = 2^(code + 3)).</summary>
        internal int CalFilterTapCount
        {
            // Round guards against Math.Log landing just below the integer. 1024 taps give code 7,
            // and 512 give 6.
            get { return (int)Math.Round(Math.Log(CalFilterTaps, 2)) - 3; }
        }

        /// <summary>Whether the IF attenuator response is corrected.</summary>
        public bool UseIfAttenCorrection
        {
            get { return m_UseIfAttenCorrection; }
            set { SetCalFilterSwitch(ref m_UseIfAttenCorrection, value); }
        }

        /// <summary>Whether the IF slope is corrected.</summary>
        public bool UseIfSlopeCorrection
        {
            get { return m_UseIfSlopeCorrection; }
            set { SetCalFilterSwitch(ref m_UseIfSlopeCorrection, value); }
        }

        /// <summary>Whether the IF response is evaluated at the filter's own frequency spacing.</summary>
        public bool UseIfResponse2Offset
        {
            get { return m_UseIfResponse2Offset; }
            set { SetCalFilterSwitch(ref m_UseIfResponse2Offset, value); }
        }

        /// <summary>Whether the RF response is corrected.</summary>
        public bool UseRfCorrection
        {
            get { return m_UseRfCorrection; }
            set { SetCalFilterSwitch(ref m_UseRfCorrection, value); }
        }

        /// <summary>Whether the external (fixture) RF loss is corrected.</summary>
        public bool UseExtRfCorrection
        {
            get { return m_UseExtRfCorrection; }
            set { SetCalFilterSwitch(ref m_UseExtRfCorrection, value); }
        }

        /// <summary>Whether the step-calibration filter is used (else the default target response).</summary>
        public bool UseStepCalCorrection
        {
            get { return m_UseStepCalCorrection; }
            set { SetCalFilterSwitch(ref m_UseStepCalCorrection, value); }
        }

        /// <summary>Marks the calibration filters to be computed and downloaded again, e.g. after a new step calibration.</summary>
        public void InitializeStepCalFilterTables()
        {
            m_CalFilterNeedApply = true;
        }

        /// <summary>The step-calibration filter of the downconverter's IF path and bandwidth, and its delay.</summary>
        protected Complex[] QueryStepCalFilter(out double delay)
        {
            // Needs DownConverter set, else NullReferenceException. The switch is passed so that a
            // disabled step calibration yields the default target response and its delay.
            return DownConverter.Cal.StepCal.QueryFilt(m_UseStepCalCorrection, DownConverter.IfOutputFilters, DownConverter.IfFrequencies, out delay);
        }

        /// <summary>The delay of the step-calibration filter in use.</summary>
        protected double QueryStepCalFilterDelay()
        {
            double delay;
            // The filter is computed only for its delay, and its taps are discarded.
            QueryStepCalFilter(out delay);
            return delay;
        }

        private void SetCalFilterSwitch(ref bool member, bool value)
        {
            // Only a real change marks the filter dirty, so setting a switch to its current value
            // causes no recompute.
            if (member != value)
            {
                member = value;
                m_CalFilterNeedApply = true;
            }
        }
        #endregion

        #region ADC
        /// <summary>Input level of the IF into the ADC, in dBm.</summary>
        public double IfInputLevel { get; set; }

        /// <summary>ADC dither on or off.</summary>
        public bool DitherEnable
        {
            get { return m_DitherEnable; }
            set
            {
                m_DitherEnable = value;
                // Dither settings go to the hardware at once and on every set. The calibration
                // switches instead wait for the next apply.
                Reg.Dither.Field(DitherBF.Enable).Write(ActiveDriver, value ? 1 : 0);
            }
        }

        /// <summary>Large (true) or small ADC dither level.</summary>
        public bool DitherLevelLarge
        {
            get { return m_DitherLevelLarge; }
            set
            {
                m_DitherLevelLarge = value;
                Reg.Dither.Field(DitherBF.LevelLarge).Write(ActiveDriver, value ? 1 : 0);
            }
        }

        /// <summary>Dither rate in Hz, written in MHz.</summary>
        public double DitherRate
        {
            get { return m_DitherRate; }
            set
            {
                m_DitherRate = value;
                // Written in whole MHz, rounded to even and capped at 0xFFFF: 2.5e6 Hz writes 2
                // and 3.5e6 Hz writes 4. The getter still returns the unrounded Hz.
                Reg.Dither.Field(DitherBF.Rate).Write(ActiveDriver, Math.Min(0xFFFF, (int)Math.Round(value / 1e6)));
            }
        }
        #endregion

        /// <summary>
        /// Brings the properties back to their defaults; with resetHardware, the register defaults too.
        /// </summary>
        public void Reset(bool resetHardware = false)
        {
            ResetProperties();
            if (resetHardware)
            {
                // Registers return to their defaults only on request, while the properties are
                // reset either way.
                ResetDefaultRegValues();
            }
        }
    }
}
