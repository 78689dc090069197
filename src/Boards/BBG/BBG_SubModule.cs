using System;
using System.Collections.Generic;
using Agilent.ModularInstruments;
using Agilent.ModularInstruments.Common.IO;
using Agilent.ModularInstruments.Core.DspLib;
using Agilent.ModularInstruments.Core.Module;
using Agilent.ModularInstruments.Core.Register;
using Agilent.ModularInstruments.Core.Utility;
using Agilent.ModularInstruments.M9214.MoonstoneAPI;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.BBG.Peer2Peer;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Source;
using Agilent.MimeVia.ModuleDriver.TRxModule.Common;
using Agilent.MimeVia.ModuleDriver.TRxModule.Peer2Peer;
using Agilent.MimeVia.ModuleDriver.TRxModule.Source;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Boards.BBG
{
    /// <summary>
    /// Driver of the baseband generator (BBG) board, the source module's carrier: the arb sequencer and DRAM playback
    /// (<see cref="TxFpga"/>, <see cref="Arb"/>), the Feldspar DSP that resamples, tunes, scales and corrects the two
    /// channels, the markers and sync of the playback, and the I/Q DAC.
    /// </summary>
    public class BBG_SubModule : AbstractCommonCarrier, IPeerToPeer
    {
        #region Nested types
        /// <summary>Parts of a channel's setup that need to be applied.</summary>
        [Flags]
        public enum ApplyMasks : uint
        {
            None = 0,
            ApplyCenterFreqChanges = 0x01,
            ApplyFeldsparRegisters = 0x02,
            ApplyFpgaRegisters = 0x04,
            ApplyFeldsparLevelChanges = 0x08,
            ApplyModulationChanges = 0x10,
            ApplyChanFilter = 0x20,
            ApplySampleRateChanges = 0x40,
            ApplyIQErrorChanges = 0x80,
            ApplyCalFilter = 0x100,
            ApplyAll = 0xFFFFFFFF
        }

        /// <summary>Signal that feeds a channel's Feldspar path.</summary>
        public enum Inputs { None = 0, Arb = 1, Processor = 2 }

        /// <summary>Where a channel's Feldspar output goes.</summary>
        public enum Outputs { None = 0, Dac = 1, Processor = 2 }

        /// <summary>Modulation the Feldspar applies to the channel's samples (ModeBF.Modulation).</summary>
        public enum ModulationTypes { ModQAM = 0, ModFM = 1, ModPM = 2 }

        [Flags]
        private enum PropertyChanged : uint
        {
            None = 0,
            Frequency = 0x01,
            Level = 0x02,
            CalFilter = 0x04,
            IQAdjust = 0x08,
            Sync = 0x10,
            Markers = 0x20,
            Control = 0x40,
            All = 0xFFFFFFFF
        }

        /// <summary>Saved state of the BBG settings (see <see cref="Save"/>, <see cref="Recall"/>).</summary>
        public class BBG_SubModuleState
        {
            public bool IQModulationOn, EnableCalFilter, HoldCalFilter, UseRfOutputCorrections, UseIFCorrection;
            public bool UseOnly1TapIqMapCal, UseResidualErrorCorrections, UseIQMapCalOffsetCorrection, EnableCCTrim, Use128TapsFilter;
            public double RmsModulation, BasebandPowerOffset, BasebandFrequencyOffset, SampleRate, Level;
            public int IQDriveLevel_mdB;
        }
        #endregion

        #region Constants
        /// <summary>DAC / Feldspar sample clock.</summary>
        internal const double DacClock = 200.0E6;
        private const int UnityScale = 0x200000;
        private const int FullScaleOffset = 1 << 21;
        private const int ClockGenPrepare = 0x40000;
        #endregion

        #region Member Variables
        private readonly SourceChannel[] mChannels;
        private Encryption mEncryption;
        private ClockSources mClockSource = ClockSources.Internal;
        private BBG_SubModuleState mBackupState;
        private IPeerToPeerPort mSelectedPeerToPeerPort;

        private double mFrequency, mLOFrequency, mBasebandFrequencyOffset, mBasebandPowerOffset;
        private double mRmsModulation = 1.0;
        private int mIQDriveLevel_mdB;
        private bool mIQModulationOn = true;
        private bool mUse128TapsFilter, mUseRfOutputCorrections, mUseIFCorrection, mUseOnly1TapIqMapCal;
        private bool mUseResidualErrorCorrections, mEnableCalFilter, mHoldCalFilter, mUseIQMapCalOffsetCorrection, mEnableCCTrim;
        private double mOffsetAdjustI, mOffsetAdjustQ, mGainImbalance, mQuadratureError;
        private SyncConnections mSyncConnection;
        private int mSyncIn, mSyncOut, mSyncMask, mDataDelayCount, mNoDelayMarkMask;
        private bool mForceModuleTriggerTrue;
        #endregion

        #region Construction
        /// <summary>Creates the BBG driver with its registers, Feldspar, arb sequencer and two channels.</summary>
        public BBG_SubModule(string boardName, int boardType, CommonModule parentModule, Dictionary<string, string> options)
            : base(boardName, boardType, parentModule, options)
        {
            // The registers must exist before TxFpga, which takes Reg.
            RegManager = new BBG_Reg(boardName, parentModule, (CommonRegServer)parentModule.CommonReg, RegFeldspar);
            TxFpga = new TxFpga(parentModule.RegDriver, HardwareType.Scb, Reg);
            // one arb sequencer on the board; both channels see it
            Arb arb = new Arb(parentModule.RegDriver, TxFpga, this);
            // Both channels get the same Arb instance.
            mChannels = new SourceChannel[] { new SourceChannel(DacClock, 0.0, arb), new SourceChannel(DacClock, 0.0, arb) };
            // This only sets the cached Control field; the hardware sees it when Control is
            // applied.
            EnableTemperatureReporting = true;
            // This forces a cal filter build on the first apply.
            CalFilterNeedApply = true;
            InitializePeerToPeerPorts();
        }

        /// <summary>Finishes construction once the module's common registers exist.</summary>
        public override void FinishConstruction()
        {
            // Repeated calls do nothing.
            if (IsFinishedConstruction)
                return;
            Reg.FinishConstruction();
            AddRegisterGroups();
            IsFinishedConstruction = true;
        }

        /// <summary>Brings the board up: clocks, DRAM, defaults, and the generator stopped.</summary>
        public override void InitializeHardware()
        {
            TryInitializeClocksToFrontPanel();
            // DRAM init is pulsed high for 400 µs and then released.
            Reg.DramConfig4.Field(DramConfig4BF.init).Write(1);
            HiPerfTimer.BusyWait(4.0E-4);
            Reg.DramConfig4.Field(DramConfig4BF.init).Write(0);
            // Settings are reset before the register defaults, and Apply(true) then writes every
            // register whatever the cache holds.
            ResetProperties();
            ResetDefaultRegValues();
            Apply(true);
            // The generator is left idle.
            Stop();
        }
        #endregion

        #region Accessors
        /// <summary>The BBG registers.</summary>
        internal BBG_Reg Reg { get { return (BBG_Reg)RegManager; } }

        /// <summary>The arb sequencer, block RAM and DRAM of the FPGA.</summary>
        internal TxFpga TxFpga { get; private set; }

        /// <summary>The source module this board belongs to.</summary>
        internal SourceModule SourceModule { get { return (SourceModule)ParentModule; } }

        /// <summary>The two generator channels (A, B).</summary>
        public SourceChannel[] Channels { get { return mChannels; } }

        /// <summary>The key pipeline for encrypted waveforms, created from the board's hardware key on first use.</summary>
        internal Encryption Encryption
        {
            get
            {
                if (mEncryption == null)
                    mEncryption = new Encryption(((ulong)(uint)Reg.HwKeyUpper.Read() << 32) | (uint)Reg.HwKeyLower.Read());
                return mEncryption;
            }
        }

        /// <summary>Board temperature register.</summary>
        public override Reg32 TemperatureReg { get { return Reg.TemperatureReg; } }

        /// <summary>Reference clock the board is locked to.</summary>
        public override ClockSources ClockSource { get { return mClockSource; } }

        /// <summary>Phase of the 200 MHz sample clock against the 10 MHz reference, in sample clocks (set by <see cref="InitializeSyncRef10"/>).</summary>
        internal double Clk200vs10 { get; private set; }

        /// <summary>Number of taps of the calibration filter.</summary>
        public int FilterTaps { get { return mUse128TapsFilter ? 128 : 256; } }

        /// <summary>Frequency spacing of the calibration filter's response bins.</summary>
        public double FStep { get { return DacClock / (2 * FilterTaps); } }

        /// <summary>True when the calibration filter must be recomputed on the next apply.</summary>
        internal bool CalFilterNeedApply { get; set; }

        /// <summary>When set, the next cal filter computation recomputes every correction term.</summary>
        internal bool CalFilterComputeAllTerms { get; set; }

        /// <summary>Set when the IF spectrum orientation changed (mixer channel), so the IF filters are rebuilt.</summary>
        internal bool NeedReverseIFFilters { get; set; }

        /// <summary>Reset the Feldspar resampler state before each start.</summary>
        public bool EnableResetResamplerBeforeStart { get; set; }

        /// <summary>True while the board reports its temperature (Control.DisableTemp cleared).</summary>
        public bool EnableTemperatureReporting
        {
            // The register sense is inverted: reporting is on when DisableTemp is 0.
            get { return Reg.Control.Field(ControlBF_BBG.DisableTemp).Value == 0; }
            set { Reg.Control.Field(ControlBF_BBG.DisableTemp).Value = value ? 0 : 1; }
        }
        #endregion

        #region Settings
        /// <summary>RF output frequency of the source.</summary>
        public double Frequency { get { return mFrequency; } set { SetIfChanged(ref mFrequency, value, PropertyChanged.Frequency); } }
        /// <summary>LO frequency; the baseband is offset by Frequency - LOFrequency when set.</summary>
        public double LOFrequency { get { return mLOFrequency; } set { SetIfChanged(ref mLOFrequency, value, PropertyChanged.Frequency); } }
        /// <summary>Extra digital frequency offset of the baseband.</summary>
        public double BasebandFrequencyOffset { get { return mBasebandFrequencyOffset; } set { SetIfChanged(ref mBasebandFrequencyOffset, value, PropertyChanged.Frequency); } }
        /// <summary>Digital level offset of the baseband, dB.</summary>
        public double BasebandPowerOffset { get { return mBasebandPowerOffset; } set { SetIfChanged(ref mBasebandPowerOffset, value, PropertyChanged.Level); } }
        /// <summary>True: the channels play their input; false: a CW (unmodulated) carrier.</summary>
        public bool IQModulationOn { get { return mIQModulationOn; } set { SetIfChanged(ref mIQModulationOn, value, PropertyChanged.Level); } }
        /// <summary>RMS level of the modulation relative to full scale (0..1].</summary>
        public double RmsModulation { get { return mRmsModulation; } set { SetIfChanged(ref mRmsModulation, value, PropertyChanged.Level); } }
        /// <summary>I/Q drive level, milli-dB (negative values attenuate).</summary>
        public int IQDriveLevel_mdB { get { return mIQDriveLevel_mdB; } set { SetIfChanged(ref mIQDriveLevel_mdB, value, PropertyChanged.Level); } }
        /// <summary>Use the 128-tap instead of the 256-tap calibration filter.</summary>
        public bool Use128TapsFilter { get { return mUse128TapsFilter; } set { SetIfChanged(ref mUse128TapsFilter, value, PropertyChanged.CalFilter); } }
        /// <summary>Apply the RF output flatness correction in the cal filter.</summary>
        public bool UseRfOutputCorrections { get { return mUseRfOutputCorrections; } set { SetIfChanged(ref mUseRfOutputCorrections, value, PropertyChanged.CalFilter); } }
        /// <summary>Apply the IF response correction in the cal filter.</summary>
        public bool UseIFCorrection { get { return mUseIFCorrection; } set { SetIfChanged(ref mUseIFCorrection, value, PropertyChanged.CalFilter); } }
        /// <summary>Apply the IQ map as a single tap (no image filter).</summary>
        public bool UseOnly1TapIqMapCal { get { return mUseOnly1TapIqMapCal; } set { SetIfChanged(ref mUseOnly1TapIqMapCal, value, PropertyChanged.CalFilter); } }
        /// <summary>Apply the IF response residual error correction.</summary>
        public bool UseResidualErrorCorrections { get { return mUseResidualErrorCorrections; } set { SetIfChanged(ref mUseResidualErrorCorrections, value, PropertyChanged.CalFilter); } }
        /// <summary>Enable the Feldspar calibration filter.</summary>
        public bool EnableCalFilter { get { return mEnableCalFilter; } set { SetIfChanged(ref mEnableCalFilter, value, PropertyChanged.CalFilter); } }
        /// <summary>Keep the cal filter coefficients as they are while set.</summary>
        public bool HoldCalFilter { get { return mHoldCalFilter; } set { SetIfChanged(ref mHoldCalFilter, value, PropertyChanged.CalFilter); } }
        /// <summary>Apply the IQ map alignment's I/Q offsets.</summary>
        public bool UseIQMapCalOffsetCorrection { get { return mUseIQMapCalOffsetCorrection; } set { SetIfChanged(ref mUseIQMapCalOffsetCorrection, value, PropertyChanged.IQAdjust); } }
        /// <summary>Apply the carrier cancellation trim (user I/Q offset adjustments) at the Feldspar output.</summary>
        public bool EnableCCTrim { get { return mEnableCCTrim; } set { SetIfChanged(ref mEnableCCTrim, value, PropertyChanged.IQAdjust); } }
        /// <summary>I offset adjustment, fraction of full scale.</summary>
        public double OffsetAdjustI { get { return mOffsetAdjustI; } set { SetIfChanged(ref mOffsetAdjustI, value, PropertyChanged.IQAdjust); } }
        /// <summary>Q offset adjustment, fraction of full scale.</summary>
        public double OffsetAdjustQ { get { return mOffsetAdjustQ; } set { SetIfChanged(ref mOffsetAdjustQ, value, PropertyChanged.IQAdjust); } }
        /// <summary>I/Q gain imbalance, dB.</summary>
        public double GainImbalance { get { return mGainImbalance; } set { SetIfChanged(ref mGainImbalance, value, PropertyChanged.CalFilter); } }
        /// <summary>I/Q quadrature error, degrees.</summary>
        public double QuadratureError { get { return mQuadratureError; } set { SetIfChanged(ref mQuadratureError, value, PropertyChanged.CalFilter); } }
        /// <summary>Where the sync signals are connected.</summary>
        public SyncConnections SyncConnection { get { return mSyncConnection; } set { SetIfChanged(ref mSyncConnection, value, PropertyChanged.Sync); } }
        /// <summary>Sync input line.</summary>
        public int SyncIn { get { return mSyncIn; } set { SetIfChanged(ref mSyncIn, value, PropertyChanged.Sync); } }
        /// <summary>Sync output line.</summary>
        public int SyncOut { get { return mSyncOut; } set { SetIfChanged(ref mSyncOut, value, PropertyChanged.Sync); } }
        /// <summary>Mask of the sync lines waited for.</summary>
        public int SyncMask { get { return mSyncMask; } set { SetIfChanged(ref mSyncMask, value, PropertyChanged.Sync); } }
        /// <summary>Start playback at once instead of waiting for the module trigger.</summary>
        public bool ForceModuleTriggerTrue { get { return mForceModuleTriggerTrue; } set { SetIfChanged(ref mForceModuleTriggerTrue, value, PropertyChanged.Sync); } }
        /// <summary>Delay of the data against the markers, Feldspar samples.</summary>
        public int DataDelayCount { get { return mDataDelayCount; } set { SetIfChanged(ref mDataDelayCount, value, PropertyChanged.Markers); } }
        /// <summary>Markers routed without the data delay.</summary>
        public int NoDelayMarkMask { get { return mNoDelayMarkMask; } set { SetIfChanged(ref mNoDelayMarkMask, value, PropertyChanged.Markers); } }

        /// <summary>Records a new baseband power offset whose scale the caller writes itself.</summary>
        internal void UpdateBasebandPowerOffsetWithoutPropertyChanged(double basebandPowerOffset)
        {
            // This bypasses the pending flags, so the call triggers no level recompute.
            mBasebandPowerOffset = basebandPowerOffset;
        }

        /// <summary>
        /// Frequency and cal filter changes also mark the cal filter for recompute, since the RF
        /// and IF corrections are looked up by frequency. Level, sync and marker changes do not.
        /// </summary>
        private void SetIfChanged<T>(ref T member, T value, PropertyChanged bit)
        {
            if (SetIfPropertyChanged(ref member, value, bit) && (bit & (PropertyChanged.Frequency | PropertyChanged.CalFilter)) != 0)
                CalFilterNeedApply = true;
        }

        /// <summary>True when a BBG or channel setting waits to be applied.</summary>
        public override bool AnyPropertyChangePending
        {
            get
            {
                // CalFilterNeedApply starts true from the constructor, so the first apply always
                // counts as pending.
                return base.AnyPropertyChangePending || CalFilterNeedApply
                    || mChannels[0].NeedApply != ApplyMasks.None || mChannels[1].NeedApply != ApplyMasks.None;
            }
        }
        #endregion

        #region Settings base
        /// <summary>Sets the BBG and its channels to their defaults.</summary>
        public override void ResetProperties()
        {
            base.ResetProperties();
            foreach (SourceChannel channel in mChannels)
                channel.Reset();
            IQModulationOn = true;
            RmsModulation = 1.0;
            IQDriveLevel_mdB = 0;
            BasebandPowerOffset = 0.0;
            BasebandFrequencyOffset = 0.0;
            OffsetAdjustI = OffsetAdjustQ = GainImbalance = QuadratureError = 0.0;
            SyncConnection = SyncConnections.None;
            ForceModuleTriggerTrue = false;
            // Everything is marked pending, even where the setters saw no change, so the next
            // apply rewrites all of it.
            SetPropertyChangePending(PropertyChanged.All);
        }

        /// <summary>Puts the register cache back to the power-on setup: generator idle, DRAM enabled, DAC gains nominal.</summary>
        public override void ResetDefaultRegValues()
        {
            // These set the cache only; the next apply writes them.
            Reg.Control.Field(ControlBF_BBG.ForceIdle).Value = 1;
            Reg.Control.Field(ControlBF_BBG.SrcEn).Value = 0;
            Reg.Control.Field(ControlBF_BBG.DramEn).Value = 1;
            Reg.Control.Field(ControlBF_BBG.MrkFlowEn).Value = 1;
            Reg.MuxEnable.Value = 0;
            Reg.DacICntrl.Value = 0x1CC;
            Reg.DacQCntrl.Value = 0x1CC;
        }

        /// <summary>Checks the channels' arb setups.</summary>
        public override void Validate()
        {
            // Only channel 0's Arb is validated, since both channels share the same instance.
            mChannels[0].Arb.Validate();
            base.Validate();
        }

        /// <summary>Computes the FPGA and Feldspar register values from the settings and channels.</summary>
        public override void UpdateRegValues(bool forceApply)
        {
            if (forceApply)
            {
                SetPropertyChangePending(PropertyChanged.All);
                CalFilterNeedApply = true;
            }
            for (int ch = 0; ch < mChannels.Length; ch++)
            {
                SourceChannel channel = mChannels[ch];
                ApplyMasks need = forceApply ? ApplyMasks.ApplyAll : channel.NeedApply;
                // BBG-level pending changes are merged into every channel's mask. The pending bits
                // stay set until the end of the method so both channels see them.
                if (PropertyChangePending(PropertyChanged.Frequency))
                    need |= ApplyMasks.ApplyCenterFreqChanges;
                if (PropertyChangePending(PropertyChanged.Level | PropertyChanged.IQAdjust))
                    need |= ApplyMasks.ApplyFeldsparLevelChanges | ApplyMasks.ApplyIQErrorChanges;
                // Routing is recomputed whenever either FPGA or Feldspar registers are flagged.
                if ((need & (ApplyMasks.ApplyFpgaRegisters | ApplyMasks.ApplyFeldsparRegisters)) != 0)
                    SetRouting(ch, channel);
                if ((need & ApplyMasks.ApplySampleRateChanges) != 0)
                    Feldspar.SetResamplerRatio(channel.SampleRate / DacClock, ch);
                if ((need & ApplyMasks.ApplyCenterFreqChanges) != 0)
                    Feldspar.SetCfmRegisters(ch == 0 ? RegFeldspar.LO1A : RegFeldspar.LO1B, BasebandCenter(channel) / DacClock);
                if ((need & (ApplyMasks.ApplyModulationChanges | ApplyMasks.ApplyFeldsparRegisters)) != 0)
                    SetModulation(ch, channel);
                if ((need & (ApplyMasks.ApplyFeldsparLevelChanges | ApplyMasks.ApplyIQErrorChanges)) != 0)
                    SetLevelAndOffsets(ch, channel);
                if ((need & ApplyMasks.ApplyChanFilter) != 0)
                    SetChannelFilter(channel);
                // IQ error changes also rebuild the cal filter.
                if ((need & ApplyMasks.ApplyIQErrorChanges) != 0)
                    CalFilterNeedApply = true;
                // Clearing the mask after each channel keeps a later apply from redoing the same
                // work.
                channel.NeedApply = ApplyMasks.None;
            }
            // Both channels share one arb sequencer, so it is applied once through channel 0.
            mChannels[0].Arb.Apply(ActiveDriver, forceApply);
            // A held cal filter is not rebuilt, and CalFilterNeedApply stays set.
            if (CalFilterNeedApply && !mHoldCalFilter)
                SetCalFilter();
            if (PropertyChangePending(PropertyChanged.Sync))
                SetSync();
            if (PropertyChangePending(PropertyChanged.Markers))
            {
                // The data delay is capped at 1023 and written identically to both channels.
                Reg.FeldsparMarkDelayA.Field(FeldsparMarkDelayBF.InMarkDelay).Value = Math.Min(mDataDelayCount, 1023);
                Reg.FeldsparMarkDelayB.Field(FeldsparMarkDelayBF.InMarkDelay).Value = Math.Min(mDataDelayCount, 1023);
                Reg.FeldsparMarkerMask.Value = mNoDelayMarkMask;
            }
            // All bits are cleared here, after both channels, which is what lets the loop test
            // them for each channel.
            ClearPropertyChangePending(PropertyChanged.All);
            // This marks the cache as differing from the hardware until ApplyRegValuesToHw writes
            // it.
            m_bRegSettingsDirty_CarrierHw = true;
        }

        /// <summary>Writes the changed FPGA and Feldspar registers to the board.</summary>
        public override void ApplyRegValuesToHw(bool forceApply)
        {
            // Control is left out here. LateApplyRegValues writes it after the other boards so the
            // DAC enables go last.
            TxFpga.Apply(ActiveDriver, forceApply);
            Reg.SyncConfig.Apply(ActiveDriver, forceApply);
            Reg.DacICntrl.Apply(ActiveDriver, forceApply);
            Reg.DacQCntrl.Apply(ActiveDriver, forceApply);
            Feldspar.Apply(ActiveDriver, forceApply);
            m_bRegSettingsDirty_CarrierHw = false;
        }

        /// <summary>Writes what must follow the other boards' apply (the DAC enables).</summary>
        public void LateApplyRegValues(bool forceApply)
        {
            Reg.Control.Apply(ActiveDriver, forceApply);
        }
        #endregion

        #region Register computation
        /// <summary>
        /// The IF offset counts only when an LO frequency is set. Frequency 1.00 GHz with LO 0.99
        /// GHz adds 10 MHz to the channel's center and offsets.
        /// </summary>
        private double BasebandCenter(SourceChannel channel)
        {
            double ifOffset = mLOFrequency > 0.0 ? mFrequency - mLOFrequency : 0.0;
            return channel.CenterFrequency + channel.InternalCenterFrequencyOffset + mBasebandFrequencyOffset + ifOffset;
        }

        /// <summary>
        /// Channel A may take the arb or the processor stream and is the only path to the DAC.
        /// Channel B takes only processor input. Each channel can send its output to the processor.
        /// </summary>
        private void SetRouting(int ch, SourceChannel channel)
        {
            bool a = ch == 0;
            Reg.MuxEnable.Field(a ? MuxStreamBF.FromArb_ToFeldA : MuxStreamBF.FromProc1_ToFeldB).Value =
                channel.Input == (a ? Inputs.Arb : Inputs.Processor) ? 1 : 0;
            if (a)
            {
                Reg.MuxEnable.Field(MuxStreamBF.FromProc1_ToFeldA).Value = channel.Input == Inputs.Processor ? 1 : 0;
                Reg.MuxEnable.Field(MuxStreamBF.FromFeldA_ToDac).Value = channel.Output == Outputs.Dac ? 1 : 0;
            }
            Reg.MuxEnable.Field(a ? MuxStreamBF.FromFeldA_ToProc : MuxStreamBF.FromFeldB_ToProc).Value = channel.Output == Outputs.Processor ? 1 : 0;
        }

        private void SetModulation(int ch, SourceChannel channel)
        {
            Reg32T<ModeBF> mode = ch == 0 ? RegFeldspar.ModeA : RegFeldspar.ModeB;
            mode.Field(ModeBF.Modulation).Value = (int)channel.Modulation;
            // DeviationScale is rounded to the nearest integer for the FmScale field.
            mode.Field(ModeBF.FmScale).Value = (int)Math.Round(channel.DeviationScale);
            Feldspar.SetPhaseNoise(channel.EnablePhaseNoise, channel.PhaseNoiseLevel, channel.SampleRate,
                channel.PhaseNoiseBreakLow, channel.PhaseNoiseBreakHigh, ch);
        }

        private void SetLevelAndOffsets(int ch, SourceChannel channel)
        {
            // This is the linear gain from the level and the dB terms. Level 0.5 with
            // BasebandPowerOffset -6 dB and IQDriveLevel_mdB 0 gives 0.5 × 0.501 = 0.2506.
            double gain = channel.Level * Math.Pow(10.0, (mBasebandPowerOffset + mIQDriveLevel_mdB / 1000.0) / 20.0);
            // Dividing by the RMS level raises the scale so a waveform at that RMS reaches the
            // requested level; RMS 0.5 doubles the gain. The division is skipped for CW and for
            // RMS <= 0, so it never divides by zero.
            if (mIQModulationOn && mRmsModulation > 0.0)
                gain /= mRmsModulation;
            Reg32T<ModeBF> mode = ch == 0 ? RegFeldspar.ModeA : RegFeldspar.ModeB;
            RegSetIQ scale = ch == 0 ? RegFeldspar.ScaleA : RegFeldspar.ScaleB;
            mode.Field(ModeBF.Mult1Select).Value = mIQModulationOn ? 0 : 1;   // 1: constant (CW) instead of the input
            mode.Field(ModeBF.Mult2Select).Value = 1;
            mode.Field(ModeBF.ScaleMode).Value = 0;
            // 0x200000 (2^21) is unity. The clamp keeps the scale below 4 times unity, so 3.99
            // gives 8367636.
            scale.I.Value = (int)Math.Round(Math.Min(gain, 3.99) * UnityScale);
            scale.Q.Value = 0;

            // The three offset sources add up, and each one counts only while its switch is on.
            double offsetI = 0.0, offsetQ = 0.0;
            if (channel.EnableIQErrors)
            {
                offsetI += channel.IOffsetError;
                offsetQ += channel.QOffsetError;
            }
            if (mEnableCCTrim)
            {
                offsetI += mOffsetAdjustI;
                offsetQ += mOffsetAdjustQ;
            }
            // The IQ map offset applies only to channel A and only when a calibration model
            // exists.
            if (mUseIQMapCalOffsetCorrection && ch == 0 && SourceModule.SourceCalibrationModel != null)
            {
                double[] calOffset = SourceModule.SourceCalibrationModel.IqMapCal.QueryOffset(HardwareBand(), mFrequency);
                offsetI += calOffset[0];
                offsetQ += calOffset[1];
            }
            RegSetIQ dcOut = ch == 0 ? RegFeldspar.DCOffsetAout : RegFeldspar.DCOffsetBout;
            // Offsets are fractions of full scale with 2^21 as 1.0, so 0.01 gives 20972.
            dcOut.I.Value = (int)Math.Round(offsetI * FullScaleOffset);
            dcOut.Q.Value = (int)Math.Round(offsetQ * FullScaleOffset);
        }

        private void SetChannelFilter(SourceChannel channel)
        {
            Filter filter = channel.ChannelFilter;
            // Off only clears Function. The coefficients, mode and marker delay stay as last
            // written.
            if (filter.Shape == Filter.FilterShapes.Off)
            {
                RegFeldspar.FilterMode2.Field(FilterMode2BF.Function).Value = 0;
                return;
            }
            // Oversampling is forced to 1 on the channel's own filter object before its
            // coefficients are generated.
            filter.m_OverSample = 1;
            filter.GenerateCoefficients();
            int tapLog = 0;
            // tapLog ends as the smallest value in 0..7 with 2^(tapLog+1) >= TapCount. 20 taps
            // give 4 (room for 32); more than 256 taps still give 7.
            while (tapLog < 7 && (1 << (tapLog + 1)) < filter.TapCount)
                tapLog++;
            RegFeldspar.FilterMode2.Field(FilterMode2BF.Function).Value = 1;
            RegFeldspar.FilterMode2.Field(FilterMode2BF.FastUpdate).Value = 1;
            RegFeldspar.FilterMode2.Field(FilterMode2BF.Mode).Value = (int)filter.Mode;
            RegFeldspar.FilterMode2.Field(FilterMode2BF.TapCount).Value = tapLog;
            // Four coefficients are copied per tap slot, so tapLog 4 copies 4 << 5 = 128 values.
            // m_A and m_B must hold at least that many, or Array.Copy throws.
            int length = 4 << (tapLog + 1);
            int[] coefA = new int[length], coefB = new int[length];
            Array.Copy(filter.m_A, coefA, length);
            Array.Copy(filter.m_B, coefB, length);
            Feldspar.Filter2ACoefficients = coefA;
            Feldspar.Filter2BCoefficients = coefB;
            // Only channel A's marker delay register takes the filter delay.
            Reg.FeldsparMarkDelayA.Field(FeldsparMarkDelayBF.OutMarkDelay).Value = (int)filter.Delay;
        }

        /// <summary>
        /// Builds the channel A calibration filter (Feldspar filter 1, frequency domain, A: signal, B: image) from the
        /// enabled corrections, the IQ map matrix and the I/Q gain imbalance and quadrature error.
        /// </summary>
        private void SetCalFilter()
        {
            // There are two bins per tap. With 256 taps that is 512 complex bins, FStep = 200 MHz
            // / 512 = 390.625 kHz apart.
            int length = 2 * FilterTaps;
            Complex[] ha = new Complex[length], hb = new Complex[length];
            // ha starts flat at 1 in every bin so each enabled correction multiplies in. hb keeps
            // its array default unless the IF B response is used.
            for (int i = 0; i < length; i++)
                ha[i] = 1.0;
            SourceCal cal = SourceModule.SourceCalibrationModel;
            // The identity IQ map is used when the cal filter is off or no calibration model
            // exists, so only the user impairments remain.
            double[,] m = { { 1.0, 0.0 }, { 0.0, 1.0 } };
            if (mEnableCalFilter && cal != null)
            {
                if (mUseRfOutputCorrections)
                    Multiply(ha, SourceModule.Modulator.QueryRfResponseArray(mFrequency, false));
                if (mUseIFCorrection)
                {
                    Multiply(ha, cal.IfResponseCal.QueryA(mLOFrequency));
                    if (!mUseOnly1TapIqMapCal)
                        Multiply(hb, 0.0, cal.IfResponseCal.QueryB(mLOFrequency));
                }
                if (mUseResidualErrorCorrections)
                {
                    double[] re = cal.IfResponseCal.QueryARealError(HardwareBand(), mFrequency);
                    double[] im = cal.IfResponseCal.QueryAImagError(HardwareBand(), mFrequency);
                    Complex[] residual = new Complex[re.Length];
                    for (int i = 0; i < re.Length; i++)
                        residual[i] = new Complex(re[i], i < im.Length ? im[i] : 0.0);
                    Multiply(ha, residual);
                }
                m = cal.IqMapCal.QueryMatrix(HardwareBand(), mFrequency);
            }
            if (NeedReverseIFFilters && SourceModule.IsUsingC25MixerChannel)
                Array.Reverse(ha, 1, length - 1);
            // The flag is cleared on every computation, even when the reverse was skipped because
            // the mixer channel is not in use.
            NeedReverseIFFilters = false;

            // user impairments as a matrix on top of the IQ map: I' = gI(I cos h + Q sin h), Q' = gQ(I sin h + Q cos h)
            double h = mQuadratureError * Math.PI / 360.0, gI = Math.Pow(10.0, mGainImbalance / 40.0), gQ = 1.0 / gI;
            double[,] u = { { gI * Math.Cos(h), gI * Math.Sin(h) }, { gQ * Math.Sin(h), gQ * Math.Cos(h) } };
            // The product is u times m, so the user impairments act after the IQ map matrix.
            double m00 = u[0, 0] * m[0, 0] + u[0, 1] * m[1, 0], m01 = u[0, 0] * m[0, 1] + u[0, 1] * m[1, 1];
            double m10 = u[1, 0] * m[0, 0] + u[1, 1] * m[1, 0], m11 = u[1, 0] * m[0, 1] + u[1, 1] * m[1, 1];
            // widely linear form y = alpha x + beta conj(x)
            Complex alpha = new Complex((m00 + m11) / 2, (m10 - m01) / 2);
            // These alpha and beta reproduce the real 2x2 matrix exactly. The identity matrix
            // gives alpha = 1 and beta = 0, which the bypass test below relies on.
            Complex beta = new Complex((m00 - m11) / 2, (m10 + m01) / 2);
            Complex[] coefA = new Complex[length], coefB = new Complex[length];
            for (int i = 0; i < length; i++)
            {
                coefA[i] = alpha * ha[i];
                // The image term reads the mirrored bin because conjugating a signal moves
                // frequency bin k to bin length-k. The modulo keeps bin 0 on itself. With 512
                // bins, i = 1 reads bin 511 and i = 0 reads bin 0.
                coefB[i] = beta * ha[(length - i) % length].Conj() + hb[i];
            }

            // The exact float comparison holds with zero impairments and the identity matrix,
            // because cos 0 = 1, sin 0 = 0 and 10^0 = 1. An enabled cal filter is loaded even when
            // it is flat.
            bool bypass = !mEnableCalFilter && alpha == new Complex(1.0) && beta == new Complex(0.0);
            RegFeldspar.FilterMode1.Field(FilterMode1BF.Function).Value = bypass ? 0 : 1;
            if (!bypass)
            {
                Feldspar.SetFilterCoefficients(coefA, coefB, Feldspar.FeldsparFilter.Filter1);
                RegFeldspar.FilterMode1.Field(FilterMode1BF.Mode).Value = 3;
                // TapCount holds log2 of the taps minus 3, so 256 taps give 5 and 128 taps give 4.
                RegFeldspar.FilterMode1.Field(FilterMode1BF.TapCount).Value = (int)Math.Round(Math.Log(FilterTaps, 2)) - 3;
                RegFeldspar.FilterMode1.Field(FilterMode1BF.FastUpdate).Value = 1;
            }
            // The flag is cleared only here. While HoldCalFilter skips this method the flag stays
            // set, so AnyPropertyChangePending keeps reporting a change and the filter is rebuilt
            // once the hold is released.
            CalFilterNeedApply = false;
            CalFilterComputeAllTerms = false;
        }

        /// <summary>
        /// This picks the nearest lower bin. With 512 filter bins and a 1024-point response, bin i
        /// takes response[2i]; with 256 points it takes response[i/2]. The long cast keeps i times
        /// the length from overflowing int. A null or empty response leaves target unchanged.
        /// </summary>
        private static void Multiply(Complex[] target, Complex[] response)
        {
            // the response may have another length than the filter: sample it at the filter's bins
            for (int i = 0; i < target.Length && response != null && response.Length > 0; i++)
                target[i] *= response[(int)((long)i * response.Length / target.Length)];
        }

        /// <summary>
        /// This uses the same index mapping as above and yields target times weight plus the
        /// sampled addend. A null or empty addend leaves target unchanged.
        /// </summary>
        private static void Multiply(Complex[] target, double weight, Complex[] addend)
        {
            for (int i = 0; i < target.Length && addend != null && addend.Length > 0; i++)
                target[i] = target[i] * weight + addend[(int)((long)i * addend.Length / target.Length)];
        }

        private int HardwareBand()
        {
            return SourceModule.Modulator.GetBandInformation(mFrequency, SourceModule.PowerLevel).HardwareBandNumber;
        }

        private void SetSync()
        {
            Reg.SyncConfig.Field(SyncConfigBF.SyncConnection).Value = (int)mSyncConnection;
            Reg.SyncConfig.Field(SyncConfigBF.SyncIn).Value = mSyncIn;
            Reg.SyncConfig.Field(SyncConfigBF.SyncOut).Value = mSyncOut;
            Reg.SyncConfig.Field(SyncConfigBF.SyncMask).Value = mSyncMask;
            // AutoStart and TrigEn are always opposite, so a forced start ignores the module
            // trigger.
            Reg.SyncControl.Field(SyncControlBF.AutoStart).Value = mForceModuleTriggerTrue ? 1 : 0;
            Reg.SyncControl.Field(SyncControlBF.TrigEn).Value = mForceModuleTriggerTrue ? 0 : 1;
        }
        #endregion

        #region Playback
        /// <summary>Applies pending settings and starts playback.</summary>
        public void Start()
        {
            // Settings are applied before the source is enabled.
            Apply();
            if (EnableResetResamplerBeforeStart)
                Feldspar.Apply(ActiveDriver, true);
            Reg.Control.Field(ControlBF_BBG.ForceIdle).Value = 0;
            Reg.Control.Field(ControlBF_BBG.SrcEn).Value = 1;
            // Control must reach the hardware before ABusStart.
            Reg.Control.Apply(ActiveDriver, false);
            Reg.Command.Field(CommandBF_BBG.ABusStart).Write(ActiveDriver, 1);
        }

        /// <summary>Aborts playback and idles the generator.</summary>
        public void Stop()
        {
            // Before FinishConstruction this does nothing.
            if (!IsFinishedConstruction)
                return;
            // The abort is sent before the source is disabled and idled.
            Reg.Command.Field(CommandBF_BBG.ABusAbort).Write(ActiveDriver, 1);
            Reg.Control.Field(ControlBF_BBG.SrcEn).Value = 0;
            Reg.Control.Field(ControlBF_BBG.ForceIdle).Value = 1;
            Reg.Control.Apply(ActiveDriver, false);
        }

        /// <summary>Raises the sync/trigger output of the generator.</summary>
        public override void Trigger()
        {
            Reg.Command.Field(CommandBF_BBG.SyncAssert).Write(ActiveDriver, 1);
        }

        /// <summary>Writes a command word.</summary>
        public override void SendCommand(int value)
        {
            Reg.Command.Value = value;
            // The forced apply writes the value even when it equals the cached one, so a repeated
            // command still reaches the board.
            Reg.Command.Apply(ActiveDriver, true);
        }

        /// <summary>Reads the status register.</summary>
        public override int ReadStatus()
        {
            return Reg.Status.Read();
        }

        /// <summary>Clears the given event bits (writing a set bit clears it).</summary>
        public override void ClearEvent(int value)
        {
            Reg.Event.Value = value;
            // The forced apply writes the bits even when they equal the cached value, so repeated
            // event clears still reach the board.
            Reg.Event.Apply(ActiveDriver, true);
        }

        /// <summary>User register 0 is the scratch register; others read 0.</summary>
        public override int ReadUserRegister(int index)
        {
            // Only index 0 maps to hardware.
            return index == 0 ? CommonReg.GetRegCommon(eCommonReg.Scratch0).Read() : 0;
        }

        /// <summary>User register 0 is the scratch register; others are ignored.</summary>
        public override void WriteUserRegister(int index, int value)
        {
            if (index == 0)
                CommonReg.GetRegCommon(eCommonReg.Scratch0).Write(value);
        }
        #endregion

        #region Clocks
        /// <summary>Locks the sample clock generator to the given reference.</summary>
        public override void InitializeClocks(ClockSources clockSource)
        {
            // clock generator source: 0 internal, 1 front panel / external, 2 backplane, 3 10 MHz reference
            int select = clockSource == ClockSources.Internal ? 0
                : clockSource == ClockSources.Reference_10_MHz ? 3
                : clockSource == ClockSources.Backplane ? 2 : 1;
            // The prepare word is written before the source selection.
            Reg.ClockGen.Write(ClockGenPrepare);
            Reg.ClockGen.Write(select);
            Reg.Control.Field(ControlBF_BBG.PLLRSTDRVn).Write(1);
            // The source is recorded only after the clock generator was programmed.
            mClockSource = clockSource;
        }

        /// <summary>Aligns the sample clock to the 10 MHz reference and records the clock phases.</summary>
        public void InitializeSyncRef10(bool apply)
        {
            Reg.SyncControl.Field(SyncControlBF.RefAlignSel).Write(1);
            Reg.Command.Field(CommandBF_BBG.SyncRefClk).Write(ActiveDriver, 1);
            // Ref10Select counts half sample clocks, so a read of 3 gives 1.5. Clk100XorPhase is
            // in 1/32 units, so 8 gives 0.25.
            Clk200vs10 = Reg.SyncConfig.Field(SyncConfigBF.Ref10Select).Read() / 2.0;
            Clk200vs100 = Reg.SyncConfig.Field(SyncConfigBF.Clk100XorPhase).Read() / 32.0;
            if (apply)
                Apply();
        }
        #endregion

        #region Tests and alignments
        /// <summary>Writes a pattern into DRAM, reads it back and compares.</summary>
        public override bool DramSelfTest(out string log)
        {
            // This overwrites DRAM words 0 to 1023, so any waveform stored there is lost.
            const int words = 1024;
            int[] pattern = new int[words], readBack = new int[words];
            for (int i = 0; i < words; i++)
                pattern[i] = (i * 0x01010101) ^ unchecked((int)0xA5A5A5A5);
            TxFpga.WriteDram(0, new ArraySegment<int>(pattern));
            TxFpga.ReadDram(0, new ArraySegment<int>(readBack));
            int errors = 0;
            for (int i = 0; i < words; i++)
                if (pattern[i] != readBack[i])
                    errors++;
            log = string.Format("BBG DRAM self test: {0} of {1} words differ.", errors, words);
            return errors == 0;
        }

        internal override void RunAlignment(BaseCal resources, int setup)
        {
        }

        /// <summary>Saves the BBG settings.</summary>
        public void Save()
        {
            // Only channel 0's sample rate and level are saved. Sync, marker and IQ adjustment
            // settings are not part of the state.
            mBackupState = new BBG_SubModuleState
            {
                IQModulationOn = mIQModulationOn, EnableCalFilter = mEnableCalFilter, HoldCalFilter = mHoldCalFilter,
                UseRfOutputCorrections = mUseRfOutputCorrections, UseIFCorrection = mUseIFCorrection,
                UseOnly1TapIqMapCal = mUseOnly1TapIqMapCal, UseResidualErrorCorrections = mUseResidualErrorCorrections,
                UseIQMapCalOffsetCorrection = mUseIQMapCalOffsetCorrection, EnableCCTrim = mEnableCCTrim,
                Use128TapsFilter = mUse128TapsFilter, RmsModulation = mRmsModulation, BasebandPowerOffset = mBasebandPowerOffset,
                BasebandFrequencyOffset = mBasebandFrequencyOffset, SampleRate = mChannels[0].SampleRate,
                Level = mChannels[0].Level, IQDriveLevel_mdB = mIQDriveLevel_mdB
            };
        }

        /// <summary>Restores the settings saved by <see cref="Save"/>.</summary>
        public void Recall()
        {
            BBG_SubModuleState s = mBackupState;
            // Without a prior Save this does nothing. A saved state can be recalled repeatedly.
            if (s == null)
                return;
            // The setters mark changes pending, while channel values are set directly on the
            // channel.
            IQModulationOn = s.IQModulationOn; EnableCalFilter = s.EnableCalFilter; HoldCalFilter = s.HoldCalFilter;
            UseRfOutputCorrections = s.UseRfOutputCorrections; UseIFCorrection = s.UseIFCorrection;
            UseOnly1TapIqMapCal = s.UseOnly1TapIqMapCal; UseResidualErrorCorrections = s.UseResidualErrorCorrections;
            UseIQMapCalOffsetCorrection = s.UseIQMapCalOffsetCorrection; EnableCCTrim = s.EnableCCTrim;
            Use128TapsFilter = s.Use128TapsFilter; RmsModulation = s.RmsModulation; BasebandPowerOffset = s.BasebandPowerOffset;
            BasebandFrequencyOffset = s.BasebandFrequencyOffset; mChannels[0].SampleRate = s.SampleRate;
            mChannels[0].Level = s.Level; IQDriveLevel_mdB = s.IQDriveLevel_mdB;
        }
        #endregion

        #region IPeerToPeer
        /// <summary>The peer-to-peer port that streams into the BBG DRAM.</summary>
        public IPeerToPeerPort[] AvailablePeerToPeerPorts { get; private set; }

        /// <summary>The selected peer-to-peer port.</summary>
        public IPeerToPeerPort SelectedPeerToPeerPort
        {
            get { return mSelectedPeerToPeerPort; }
            set
            {
                // Any port other than the BBG's own is rejected with a COM error.
                if (!(value is BBG_SubModulePeerToPeerPort))
                    throw new ComErrorException(unchecked((int)0x80044008), "Invalid peer-to-peer port.");
                mSelectedPeerToPeerPort = value;
            }
        }

        /// <summary>Creates the DRAM peer-to-peer port on the module's DMA write session.</summary>
        public void InitializePeerToPeerPorts()
        {
            ISession pxi = ParentModule.PxiSessions[Digitizer.ModuleAddressSpace.FeldsparOutput];
            // In simulation the port gets no VISA session.
            VisaSession session = pxi.IsSimulated ? null : (VisaSession)pxi;
            AvailablePeerToPeerPorts = new IPeerToPeerPort[]
            {
                new BBG_SubModulePeerToPeerPort(this, session, 2, 0, 0, PeerToPeerPortRoleEnum.MasterConsumer)
            };
            SelectedPeerToPeerPort = AvailablePeerToPeerPorts[0];
        }
        #endregion
    }
}
