/*
 * Drives one modulator board of a source module. API values are kept in fields, and each setter
 * that sees a new value sets a bit of ModulatorPropertyChanged. BeforeApply then calls
 * UpdateRegValues, which turns the pending bits into register field values (band filters, LO,
 * attenuator latches, output channel, blanking, IQ offset DACs) and clears every bit.
 * ApplyRegValuesToHw writes those registers with register events disabled. Band tables and limits
 * come from an HwModulatorBase picked by hardware revision in CreateBoard and copied out by
 * SyncBoardVersion, so both must run before any setter that clips to those limits.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Agilent.ModularInstruments.Core;
using Agilent.ModularInstruments.Core.Board;
using Agilent.ModularInstruments.Core.DspLib;
using Agilent.ModularInstruments.Core.Flash;
using Agilent.ModularInstruments.Core.Module;
using Agilent.ModularInstruments.Core.Register;
using Agilent.ModularInstruments.Core.Settings;
using Agilent.ModularInstruments.Core.Utility;

using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Source;
using Agilent.MimeVia.ModuleDriver.TRxModule.Common;
using Agilent.MimeVia.ModuleDriver.TRxModule.Source;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Modulator
{
    /// <summary>
    /// Summary description for ModulatorSubModule_P3E
    /// </summary>
    public class ModulatorSubModule : AbstractCommonSlug
    {
        public const Int32 BOARD_P1 = 0;
        public const Int32 BOARD_P1p5 = 1;
        public const Int32 BOARD_PILOT = 2;
        public const Int32 BOARD_EXM1p2 = 3;
        public const Int32 BOARD_CANNON2p0 = 11;
        /// <summary>
        /// Bit flags passed to the base class's pending-change mask; several properties share a bit
        /// (ATT1, ATT2 and ATT3_4 share OutputLevel; LOFrequency, LockBand and the two PLL
        /// selections share Frequency), and All sets every bit so a forced update runs every branch
        /// of UpdateRegValues.
        /// </summary>
        private enum ModulatorPropertyChanged : uint
        {
            None = 0x00000000,
            All = 0xFFFFFFFF,
            OutputLevel = 0x00000001,
            Frequency = 0x00000002,
            OutputChannel = 0x00000004,
            OutputChannelAuto = 0x00000008,
            OutputEnabled = 0x00000010,
            RfBlankingMode = 0x00000020,
            RfBlankingTriggerSource = 0x00000040,
            IQModulatorEnabled = 0x00000080,
            UseVcoTuning = 0x00000100,
            UseIQMapCalOffsetCorrection = 0x00000200,
        };

        #region Internal members

        /// <summary>
        /// Revision-specific hardware description created by CreateHwDependence; band lookups, the
        /// IQ-map frequency choice, SyncBoardVersion and the
        /// EnableLOPllBWSelection/EnableHmc833RefSelection setters all read it.
        /// </summary>
        internal HwModulatorBase HWModulator;

        #endregion //Internal members
        #region Private members

        private Boolean m_UseVcoTuning;
        private Double mFreqHz;
        private Double mATT1;		// PilotFalcon: range 12 to 43.5
        private Double mATT2;		// PilotFalcon: range 0 to 27
        private Double mATT3_4;		// PilotFalcon: range -10 to 50
        /// <summary>
        /// -1 lets the band be chosen from frequency and power; any other value forces that
        /// hardware band in every band lookup below.
        /// </summary>
        private Int32 mLockBand = -1;
        /// <summary>
        /// Only takes effect while LockBand is not -1; it then replaces LockBand as the software
        /// band number passed to calibration queries.
        /// </summary>
        private Int32 mLockSoftwareBand = -1;
        private eOutputChannel mOutputChannel = eOutputChannel.Low;
        private Boolean mOutputChannelAuto = true;
        private Boolean mOutputEnabled = false;
        private Int32 mRFBlankEnhance;
        private SourceModule.eRfBlankingMode mRfBlankingMode;
        private SourceModule.eRfBlankingTriggerSource mRfBlankingTriggerSource;
        private Boolean mIQModulatorEnabled;
        private Boolean mUseIQMapCalOffsetCorrection;
        /// <summary>
        /// Set by UpdateRegValues_CalOffsets and cleared by ApplyIQOffsetDAC, so the four offset
        /// DACs are written only after new offsets were computed or on a forced apply.
        /// </summary>
        private Boolean mOffsetRegNeedApply;
        public Boolean mEnableLOPllBWSelection;
        public Boolean mEnableHmc833RefSelection;
        private Boolean mIsHmc833UsingExternalReference = false;

        internal PropertyLimits<Double> mLimitsFrequencyHz;
        private PropertyLimits<Int32> mLimitsLockBand;
        private PropertyLimits<Int32> mLimitsLockSoftwareBand;
        private PropertyLimits<Double> mLimitsAtt3_4dB;   //PilotFalcon: range -10 to 50 for OPT130
        private PropertyLimits<Double> mLimitsAtt1dB;    //5dB per step	12 to 43.5
        private PropertyLimits<Double> mLimitsAtt2dB;    //1dB per step  0 to 27
        private const int DAC_A = 0;
        private const int DAC_B = 0x10000;
        private const int DAC_C = 0x20000;
        private const int DAC_D = 0x30000;
        private const int DAC_E = 0x40000;
        private const int DAC_F = 0x50000;
        private const int DAC_G = 0x60000;
        private const int DAC_H = 0x70000;
        private const int UPDATE_INIT = 0x300000;

        /// <summary>
        /// Four offset codes written by ApplyIQOffsetDAC, in order, to DAC_C, DAC_D, DAC_G and
        /// DAC_H.
        /// </summary>
        private int[] mDCOffsetDacSettings;

        /// <summary>
        /// Last value written to each DAC, indexed by (int)eIQControlDac; ReadDacControlReg returns
        /// it from here instead of reading hardware.
        /// </summary>
        private int[] mDacSettings;
        private object mNumOfDisableEventLock;
        /// <summary>
        /// Nesting depth of DisableEvent calls, guarded by mNumOfDisableEventLock; only the first
        /// disable and the last enable touch the event registers.
        /// </summary>
        private int mNumOfDisableEvent;
        private int mRFIOBoardVersion;	//throw an exception when board does not exist
        private double m_DebugModulatorTemp;
        /// <summary>
        /// Set when a frequency update changes the Hmc833RefSel field; ApplyRegValuesToHw writes
        /// that field alone and waits before programming the LO.
        /// </summary>
        private Boolean mHmc833RefSelNeedApply;
        /// <summary>
        /// These three flags mark attenuator latches whose write was deferred by
        /// UpdateRegValues_PowerLevels; LateApplyRegValues performs the deferred writes.
        /// </summary>
        private Boolean m_LateApplyATT1 = false;
        private Boolean m_LateApplyATT2 = false;
        private Boolean m_LateApplyATT3X = false;

        /// <summary>
        /// Created on the first Save; stays null until then, which makes Recall a no-op.
        /// </summary>
        private ModulatorSubModuleState BackupState;
        #endregion //Private members

        #region constructor
        /// <summary>
        /// Field initializers run before this body, so DACCount is already 6 when mDacSettings is
        /// sized here; attenuator limits are set here, but frequency and band limits stay null
        /// until SyncBoardVersion.
        /// </summary>
        internal ModulatorSubModule(String boardName,
            Int32 boardType,
            CommonModule parentModule,
            Object lockObject,
            Dictionary<String, String> options
            ) : base(boardName, boardType, parentModule, lockObject, options)
        {
            // Separate lock object for the DisableEvent/EnableEvent counter, distinct from the
            // board's LockObject.
            mNumOfDisableEventLock = new object();
            // Reg is a cast of this register manager, so every accessor below depends on this
            // assignment coming first.
            RegManager = new ModulatorReg(boardName, parentModule, (CommonRegServer)parentModule.CommonReg, LockObject);

            // Get accessors.
            SlugSoftwareRestFPGA = Reg.GetRegForPlugIn(19);
            StatusSPICompelete = Reg.RfStatus.Field(RfEventBF.SPIFinished);
            CommandTrig = Reg.RfCmd.Field(RfCmdBF.SwTrig1);
            // One LO controller holding both synthesizers; in combine mode it calls
            // CombineTuningFreq to split a frequency between the two.
            VCOCntrl = new CommonLOCntrl(new HMC830(), new HMC833());
            VCOCntrl.CombineMode = true;
            VCOCntrl.CombineTuningFreqHook = CombineTuningFreq;
            // Each VCO is bound to its data register, the send-on-trigger mask bit and the
            // read-pointer reset command, and gets hooks for applying the LO and reading tuning
            // calibration.
            VCO1Reg.Reg = Reg.RfHmc830;
            VCO1Reg.MaskOnTrigger = Reg.RfSendMask.Field(RfSendMaskBF.SendHmc830OnTrig);
            VCO1Reg.CommandReadPointer = Reg.RfCmd.Field(RfCmdBF.ResetHmc830Read);
            VCOCntrl.Vco1.ApplyLoHook = ApplyLo1;
            VCOCntrl.Vco1.QueryVcoCalDataHook = QueryVco1CalData;

            VCO2Reg.Reg = Reg.RfHmc833;
            VCO2Reg.MaskOnTrigger = Reg.RfSendMask.Field(RfSendMaskBF.SendHmc833OnTrig);
            VCO2Reg.CommandReadPointer = Reg.RfCmd.Field(RfCmdBF.ResetHmc833Read);
            VCOCntrl.Vco2.ApplyLoHook = ApplyLo2;
            VCOCntrl.Vco2.QueryVcoCalDataHook = QueryVco2CalData;

            // Setters of ATT1, ATT2 and ATT3_4 clip to these ranges, so out-of-range requests are
            // clamped rather than rejected; for example ATT1 = 40 stores 31.5.
            mLimitsAtt3_4dB = new PropertyLimits<double>(0, 60);
            mLimitsAtt1dB = new PropertyLimits<double>(0, 31.5);
            mLimitsAtt2dB = new PropertyLimits<double>(0, 31.5);

            // Four entries match the four offset DACs written by ApplyIQOffsetDAC.
            mDCOffsetDacSettings = new int[4];
            mDacSettings = new int[DACCount];

        }
        #endregion //constructor
        /// <summary>
        /// Casts the parent on every access, so this board assumes its parent module is a
        /// SourceModule; Cal and the power-level paths depend on that.
        /// </summary>
        internal SourceModule SourceModule
        {
            get
            {
                return (SourceModule)ParentModule;
            }
        }

        internal ModulatorReg Reg
        {
            get
            {
                return (ModulatorReg)CommonReg;
            }
        }
        internal SourceABus SrcABus { get { return (SourceABus)ParentModule.ABus; } }
        internal Cal.Source.SourceCal Cal
        {
            get
            {
                return ((SourceModule)ParentModule).SourceCalibrationModel;
            }
        }
        /// <summary>
        /// Computed in BeforeApply from the pending bits before UpdateRegValues clears them; true
        /// when output level, frequency or output channel changed.
        /// </summary>
        internal Boolean CalFilterNeedApply { get; set; }
        #region Properties
        #region Bulk data for back-end operations

        /// <summary>
        /// Output channel, low or high.
        /// </summary>
        [StateBackup]
        public eOutputChannel OutputChannel
        {
            get
            {
                return mOutputChannel;
            }
            set
            {
                // Stores the channel and marks it pending; hardware is touched only when
                // UpdateRegValues_OutputChannel runs and output is enabled.
                SetIfPropertyChanged(ref mOutputChannel, value, ModulatorPropertyChanged.OutputChannel);
            }
        }


        /// <summary>
        /// If true, driver chooses output channel (that is, low vs high port).
        /// If false, it obeys any settings made through OutputChannel.
        /// </summary>
        internal Boolean OutputChannelAuto
        {
            get
            {
                return mOutputChannelAuto;
            }
            set
            {
                SetIfPropertyChanged(ref mOutputChannelAuto, value, ModulatorPropertyChanged.OutputChannelAuto);
            }
        }

        /// <summary>
        /// ATT3+4 value, no validation.
        /// Range is 0 to 50 in 1dB steps.
        /// </summary>
        internal Double ATT3_4
        {
            get
            {
                return mATT3_4;
            }
            set
            {
                // Clipping happens before the change check, so two requests that clip to the same
                // value (such as 70 and 80, both 60) mark no change the second time.
                value = mLimitsAtt3_4dB.Clip(value);
                SetIfPropertyChanged(ref mATT3_4, value, ModulatorPropertyChanged.OutputLevel);
            }
        }

        /// <summary>
        /// ATT1 value, no validation.
        /// Range is 12 to 35 in 5dB steps.
        /// </summary>
        internal Double ATT1
        {
            get
            {
                return mATT1;
            }
            set
            {
                value = mLimitsAtt1dB.Clip(value);
                SetIfPropertyChanged(ref mATT1, value, ModulatorPropertyChanged.OutputLevel);
            }
        }

        /// <summary>
        /// ATT2 value, no validation.
        /// Range is 0 to 27 in 1dB steps.
        /// </summary>
        internal Double ATT2
        {
            get
            {
                return mATT2;
            }
            set
            {
                value = mLimitsAtt2dB.Clip(value);
                SetIfPropertyChanged(ref mATT2, value, ModulatorPropertyChanged.OutputLevel);
            }
        }


        /// <summary>
        /// IQ modulation on/off.
        /// True to turn it on, false to turn it off.
        /// </summary>
        [StateBackup]
        internal Boolean IQModulationOn
        {
            get
            {
                return mIQModulatorEnabled;
            }
            set
            {
                SetIfPropertyChanged(ref mIQModulatorEnabled, value, ModulatorPropertyChanged.IQModulatorEnabled);
            }
        }

        internal Double FrequencyMin
        {
            get { return mLimitsFrequencyHz.Minimum; }
        }

        internal Double FrequencyMax
        {
            get { return mLimitsFrequencyHz.Maximum; }
        }

        [StateBackup]
        internal Boolean UseIQMapCalOffsetCorrection
        {
            get
            {
                return mUseIQMapCalOffsetCorrection;
            }
            set
            {
                // A request to enable is dropped silently when calibration exists but its IQ map
                // table is invalid; with no calibration model at all the request is accepted.
                if ((this.Cal != null) && (!this.Cal.IqMapCal.IsValid) && (value == true))
                {
                    return;
                }
                SetIfPropertyChanged(ref mUseIQMapCalOffsetCorrection, value, ModulatorPropertyChanged.UseIQMapCalOffsetCorrection);
            }
        }
        #endregion
        #region RF IO Board

        internal Boolean IsRfioBoardPresent { get { return SourceModule.IsRfioBoardPresent; } }
        internal SourceModule.eModulatorType ModulatorType { get { return SourceModule.ModulatorType; } }
        /// <summary>
        /// Wait after writing Hmc833RefSel; ApplyRegValuesToHw resets it to 20 or 100 before every
        /// use, so values set from outside are overwritten.
        /// </summary>
        internal UInt16 DelayAfterHMC833RefSelChanged_us { get; set; } = 100;
        /// <summary>
        /// Chooses which frequency, LO or RF, keys the IQ map compensation lookup; the
        /// revision-specific modulator decides, and Other is handled like an unknown value and
        /// throws.
        /// </summary>
        internal double IQMapCompensationFrequency
        {
            get
            {
                switch (this.HWModulator.IQMapCompFreqType)
                {
                    case HwModulatorBase.IQMapCompensationFrequecyType.LoFrequency:
                        return LOFrequency;

                    case HwModulatorBase.IQMapCompensationFrequecyType.RfFrequency:
                        return Frequency;

                    case HwModulatorBase.IQMapCompensationFrequecyType.Other:

                    default:
                        throw new Exception("Wrong IQMap Compensation Frequency type");
                }
            }
        }

        internal bool UseMixerChannel { get; set; } = false;

        internal Int32 RFIOBoardVersion
        {
            get
            {
                return mRFIOBoardVersion;
            }
            set
            {
                mRFIOBoardVersion = value;
            }
        }

        #endregion
        #region Output settings

        /// <summary>
        /// Source frequency, in Hz
        /// </summary>
        [StateBackup]
        public Double Frequency
        {
            get
            {
                return mFreqHz;
            }
            set
            {
                // Clips to the range of the band table loaded by SyncBoardVersion, then marks
                // Frequency pending, which triggers band, LO, power and offset updates.
                value = mLimitsFrequencyHz.Clip(value);
                SetIfPropertyChanged(ref mFreqHz, value, ModulatorPropertyChanged.Frequency);
            }
        }

        /// <summary>
        /// The frequency actually programmed into the LO by UpdateRegValues_SettingFrequency; it
        /// shares the Frequency bit, so changing either one reruns the whole frequency path.
        /// </summary>
        internal Double LOFrequency
        {
            get
            {
                return mLOFrequency;
            }
            set
            {
                SetIfPropertyChanged(ref mLOFrequency, value, ModulatorPropertyChanged.Frequency);
            }
        }
        /// <summary>
        /// Frequency and power last used to pick a hardware band; UpdateRegValues_SettingFrequency
        /// compares against them to decide whether a settling delay is needed.
        /// </summary>
        private Double mLOFrequency = 1e9;
        private Double mCurrentHwFrequency = 1e9;
        private Double mCurrentPowerSetting = -200;
        /// <summary>
        /// Starts true so the first apply after construction always waits 20 µs.
        /// </summary>
        private Boolean mDelayNeededAfterFrequencyAndChannelSetting = true;
        /// <summary>
        /// used for manually select band.<para/>
        /// -1 means automaticly select band.<para/>
        /// 0~15 means manual. note that band number must fit selected frequency.<para/>
        /// use FrequencyMinOfBand/FrequencyMaxOfBand to get frequency range
        /// </summary>
        [StateBackup]
        public Int32 LockBand
        {
            get
            {
                return mLockBand;
            }
            set
            {
                // Limits come from the band table (-1 up to the last hardware band number), so
                // locking to a band beyond the table clamps to the last one.
                value = mLimitsLockBand.Clip(value);
                SetIfPropertyChanged(ref mLockBand, value, ModulatorPropertyChanged.Frequency);
            }
        }
        /// <summary>
        /// used for manually select band.<para/>
        /// -1 means do not lock band.<para/>
        /// 0~15 means lock band. note that band number must fit selected frequency.<para/>
        /// use FrequencyMinOfBand/FrequencyMaxOfBand to get frequency range
        /// </summary>
        [StateBackup]
        public Int32 LockSoftwareBand
        {
            get
            {
                return mLockSoftwareBand;
            }
            set
            {
                // Same clipping against the last software band number; it only has an effect while
                // LockBand is set.
                value = mLimitsLockSoftwareBand.Clip(value);
                SetIfPropertyChanged(ref mLockSoftwareBand, value, ModulatorPropertyChanged.Frequency);
            }
        }

        /// <summary>
        /// True to turn output on, false to turn it off.
        /// </summary>
        [StateBackup]
        public Boolean OutputEnabled
        {
            get
            {
                return mOutputEnabled;
            }
            set
            {
                SetIfPropertyChanged(ref mOutputEnabled, value, ModulatorPropertyChanged.OutputEnabled);
            }
        }



        /// <summary>
        /// RF Blanking Mode.  Blocking, non-blocking, or disabled.
        /// </summary>
        [StateBackup]
        public SourceModule.eRfBlankingMode RfBlankingMode
        {
            get
            {
                return mRfBlankingMode;
            }
            set
            {
                SetIfPropertyChanged(ref mRfBlankingMode, value, ModulatorPropertyChanged.RfBlankingMode);
            }
        }

        /// <summary>
        /// C2S_USER value
        /// </summary>
        [StateBackup]
        public Int32 RFBlankEnhance
        {
            get
            {
                return mRFBlankEnhance;
            }
            set
            {
                // Shares the RfBlankingMode bit, so a change here rewrites all three blanking
                // fields in UpdateRegValues_RfBlanking.
                SetIfPropertyChanged(ref mRFBlankEnhance, value, ModulatorPropertyChanged.RfBlankingMode);
            }
        }

        /// <summary>
        /// RF Blanking Source.  Common-node or software trigger.
        /// </summary>
        [StateBackup]
        public SourceModule.eRfBlankingTriggerSource RfBlankingTriggerSource
        {
            get
            {
                return mRfBlankingTriggerSource;
            }
            set
            {
                SetIfPropertyChanged(ref mRfBlankingTriggerSource, value, ModulatorPropertyChanged.RfBlankingTriggerSource);
            }
        }

        #endregion

        #region Heat Sensor
        // Temperature Sensor Layout
        // BBG RF-1  (inside)
        // BBG RF-0  (Power Density)
        // Power Density is the effect of different number of Zones that are being used.
        // support by COS4.2: BBG Version 2.1 or Version 2.5
        // support by COS4.3: BBG Version 1.2,10dB gain version, it use port_0's TS of BBG

        /// <summary>
        /// Temperature of the source hardware
        /// </summary>
        /// <returns></returns>
        public Double TemperatureQ(UInt16 averages = 1)
        {
            // A non-zero debug value overrides the sensor: the setter has already stored debug
            // minus 100 in Temperature, and that is returned without reading hardware.
            if (DebugModulatorTemp != 0)
            {
                return Temperature;
            }
            Double temp;
            // A failed ABus read leaves Temperature unchanged and returns the previous reading
            // instead of throwing.
            try
            {
                temp = SrcABus.ReadABusNode(SourceSlugABusNode.SourceTemp, averages);
            }
            catch (Exception)
            {
                return Temperature;
            }
            // Rounded to three decimals and cached, so Temperature always holds the most recent
            // successful reading.
            Temperature = Math.Round(temp, 3);
            return Temperature;
        }

        /// <summary>
        /// last queried temperature value
        /// </summary>
        public Double Temperature { get; private set; }

        /// <summary>
        /// set the debug modulator temperature.
        /// To use with calibration to test temperature gain value.
        /// </summary>
        public Double DebugModulatorTemp
        {
            get { return m_DebugModulatorTemp; }
            // Temperature is set to the value minus 100; for example 125 gives 25 °C. Writing 0
            // turns the override off in TemperatureQ but still leaves Temperature at -100 until
            // the next real read.
            set
            {
                m_DebugModulatorTemp = value;
                Temperature = m_DebugModulatorTemp - 100;
            }
        }
        #endregion
        #region Vco
        /// <summary>
        /// Enable or disable VCO tuning mode or not
        /// default is false ( Frequency Sequence Loop )
        /// </summary>
        [StateBackup]
        public Boolean UseVcoTuning
        {
            get
            {
                return m_UseVcoTuning;
            }
            set
            {
                // Enabling is ignored when a calibration model exists but its VCO tuning table is
                // invalid, so the property can read false right after being set to true.
                if ((this.Cal != null) && (!this.Cal.TxVcoTuningCal.IsValid) && (value == true))
                {
                    return;
                }
                SetIfPropertyChanged(ref m_UseVcoTuning, value, ModulatorPropertyChanged.UseVcoTuning);
            }
        }
        [StateBackup]
        public Boolean EnableLOPllBWSelection
        {
            get
            {
                return mEnableLOPllBWSelection;
            }
            set
            {
                // The revision-specific modulator may veto the request, so the stored value can
                // differ from the one passed; the Frequency bit makes the LO path recompute the
                // PLL bandwidth field.
                Boolean bool2Wr = HWModulator.GetEnableLOPllBWSelection(value);
                SetIfPropertyChanged(ref mEnableLOPllBWSelection, bool2Wr, ModulatorPropertyChanged.Frequency);
            }
        }

        [StateBackup]
        public Boolean EnableHmc833RefSelection
        {
            get
            {
                return mEnableHmc833RefSelection;
            }
            set
            {
                // Also filtered by the modulator; the stored result decides in
                // UpdateRegValues_SettingFrequency whether the reference select may switch on 5
                // MHz multiples.
                Boolean bool2Wr = HWModulator.GetEnableHmc833RefSelection(value);
                SetIfPropertyChanged(ref mEnableHmc833RefSelection, bool2Wr, ModulatorPropertyChanged.Frequency);
            }
        }
        #endregion
        #endregion
        #region Instrument Control Support Functions

        /// <summary>
        /// Create the Board object and return it.
        /// ModulatorSubModule should be sub-Module of 3/21/87<para/>
        /// Create another class whose name start with "ModulatorSubmodule(OP130)" to contain all of these struff.
        /// <para/>
        /// UXA is a little bit different than implementation for PXIe digitizers.
        /// </summary>
        public override AbstractBoard CreateBoard(ref AbstractFlash headerFlash,
            IBitField plugInJtagEnable, IBitField flashError, Reg32T<SlugFlashCmdBF> flashCmdReg,
            Reg32 flashLockReg, Reg32 flashSpiAddrReg)
        {
            // Register accessors must be complete before any flash or board object is built from
            // them.
            Reg.FinishConstruction();
            //PilotFalcon project: two flash chips onstrip, choose between 2Mb and 4Mb
            IBitField Flash2MbBf = null;

            if (Agilent.ModularInstruments.Core.Utility.Support.CompareFpgaVersion(ParentModule.GetBoard(0).BoardInfo.FpgaVersion, "2.0.0.4") >= 0)//2.0.x setting
            {
                Flash2MbBf = Reg.GetRegForCarrier(0).Field(10u);
            }

            // First built with default geometry just to read the chip ID; it is rebuilt below if
            // the ID matches.
            AtmelFlash flash2Mb = new AtmelFlash(flashSpiAddrReg, 1, Flash2MbBf,
                                                 true, ParentModule, flashError,
                                                 flashCmdReg, flashLockReg, LockObject);

            // The ID check runs only if the probe object reports a valid flash, so a missing chip
            // keeps the default object.
            if (flash2Mb.FlashValid)
            {
                uint flashId = flash2Mb.GetFlashID();
                if (flashId == 0x1F280001)   // AT45DB642D chip
                {
                    //the AT45DB642D chip uses page size adjustment and 8Mb
                    flash2Mb = new AtmelFlash(256, 8388608, 262144, 32, flashSpiAddrReg,
                                              1, Flash2MbBf, true, ParentModule, flashError, flashCmdReg,
                                              flashLockReg, LockObject);
                }
            }

            bool isFlash2MbValid = flash2Mb.FlashValid;

            IFlashFileSystem fileSystem = CreateModFlashFileSystem(flash2Mb);


            //Address of CFG4 - for board serial number etc
            AtmelFlash headerFlash2Mb = new AtmelFlash(256, 0x80000, 0x10000, 8, flashSpiAddrReg,
                                                       3, Flash2MbBf, true, ParentModule, flashError,
                                                       flashCmdReg, flashLockReg, LockObject);

            // Header flash is a separate object on select 3 with its own geometry; it is returned
            // through headerFlash and also passed to the board.
            bool headerFlashValid = headerFlash2Mb.FlashValid;

            // Save Nios reference to header flash, for our use.
            headerFlash = headerFlash2Mb;

            //Get the FPGA version from the BBG
            Reg32T<SlugFpgaVerBF> fpgaVersionReg = CommonReg.SlugFpgaVersion;

            //THE CONSTRUCTOR SETS THE NIOS RESET BIT - 
            //DON'T CALL THE CONSTRUCTOR UNLESS YOU WANT TO RESET THE NIOS!!!
            Board = new WbuBoardPlugIn(fileSystem, headerFlash2Mb, 4,
                                       fpgaVersionReg.Field(SlugFpgaVerBF.FirmWareRevMaj),
                                       fpgaVersionReg.Field(SlugFpgaVerBF.FirmWareRevMin),
                                       fpgaVersionReg.Field(SlugFpgaVerBF.FirmWareRevBuild),
                                       ParentModule,
                                       plugInJtagEnable,
                                       String.Empty);

            // Runs after the board exists because the hardware revision comes from its board info;
            // HWModulator is needed by SyncBoardVersion and every band lookup.
            CreateHwDependence((WbuBoardInfo)Board.BoardInfo);

            return Board;
        }

        /// <summary>
        /// not same as m1965/m1966 path, so add this virtual function to allow child class to override
        /// </summary>
        /// <param name="flash"></param>
        /// <returns></returns>
        public virtual IFlashFileSystem CreateModFlashFileSystem(AtmelFlash flash)
        {
            //Module (slug) flash file system
            List<FlashFileInfo> modFlashFileInfo = ParentModule.CreatePlugInFlashFileInfo
                ((ushort)31);
            // Builds the slug flash file system over the given flash, using the file table that
            // the parent module supplies for index 31.
            IFlashFileSystem fileSystem = new FlashFileSystem(flash, modFlashFileInfo);
            return fileSystem;
        }

        /// <summary>
        /// Validate the board's property values.
        /// </summary>
        /// <exception cref="System.ArgumentException"></exception>
        ///  <example> This function is empty. </example>
        public override void Validate()
        {
            // Only resets the NeedValidate flag; no property is checked.
            if (!NeedValidate)
            {
                return;
            }

            NeedValidate = false;
        }

        /// <summary>
        /// board-level hook43400
        /// </summary>
        public override void BeforeApply()
        {
            // BeforeApply sequence: base hook, optional validation, cal-filter flag from the
            // pending bits, then register update only if some bit is pending.
            base.BeforeApply();
            if (ParentModule.NeedValidate)
            {
                Validate();
            }
            // Must run before UpdateRegValues, which clears every pending bit; computed afterwards
            // it would always be false.
            CalFilterNeedApply = CheckCalFilterNeedApply();
            if (AnyPropertyChangePending)  // any related property changed
            {
                UpdateRegValues(false);
            }
        }

        /// <summary>
        /// Apply register values to the hardware.
        /// </summary>
        /// <remarks>
        /// The  parameter is unused in these slot objects.
        /// Avoid unnecessary writes: just skip it if nothing changed.
        /// </remarks>
        /// <param name="bForceApply"></param>
        public override void ApplyRegValuesToHw(Boolean bForceApply)
        {
            // Without a force, nothing is written unless some register is dirty.
            if (!AnyRegSettingsDirty && !bForceApply)
            {
                return;
            }

            // Events stay off for the whole write sequence; every DisableEvent here must be
            // matched by the EnableEvent below or the counter never returns to zero.
            DisableEvent(Reg.GetRegForPlugIn(16), Reg.GetRegForPlugIn(17));

            // The reference select is applied and allowed to settle before ApplyLo reprograms the
            // synthesizers.
            if (mHmc833RefSelNeedApply)
            {
                mHmc833RefSelNeedApply = false;
                Reg.RfLoControl.Field(RfLoControlBF.Hmc833RefSel).Apply(ActiveDriver, bForceApply);
                //when vco tuning mode, we use predistortion, so the delay was not needed
                if ((UseVcoTuning == true) && ((this.Cal != null) && (this.Cal.TxVcoTuningCal.IsValid)))
                {
                    // 20 µs when VCO tuning is on with valid tuning calibration, 100 µs otherwise;
                    // Wait takes seconds, so 20 becomes 20e-6.
                    DelayAfterHMC833RefSelChanged_us = 20;
                }
                else
                {
                    DelayAfterHMC833RefSelChanged_us = 100;
                }
                Wait(DelayAfterHMC833RefSelChanged_us * 1e-6);
            }
            // Order after the reference select: LO, IQ offset DACs, then RF control and LO control
            // registers, then the settling wait, then the rest of the plug-in registers.
            ApplyLo(bForceApply);

            ApplyIQOffsetDAC(bForceApply);
            Reg.RfControl.Apply(ActiveDriver, false);
            Reg.RfLoControl.Apply(ActiveDriver, false);

            // Flag is set by UpdateRegValues_SettingFrequency on a band change or a jump over 100
            // MHz, and cleared here once the wait is done.
            if (mDelayNeededAfterFrequencyAndChannelSetting)
            {
                Wait(20e-6);//must wait more than 20us to generate fixed delay for predistortion;
                mDelayNeededAfterFrequencyAndChannelSetting = false;
            }

            // The dirty flag is cleared only after the plug-in registers have been written.
            Reg.ApplyPlugInRegs(ActiveDriver, bForceApply);
            m_bRegSettingsDirty_PlugInHw = false;

            EnableEvent(Reg.GetRegForPlugIn(16), Reg.GetRegForPlugIn(17));
            RecordingStatus status = ParentModule.RecordingControl.Status;
            // VCO unlock events are re-enabled except during streaming or prearm.
            if (status != RecordingStatus.DoStreaming && status != RecordingStatus.Prearm)
            {
                VCOCntrl.Vco1.EnableUnlockEvent();
                VCOCntrl.Vco2.EnableUnlockEvent();
            }
        }

        /// <summary>
        /// Update the board's register values, based on API property values.
        /// </summary>
        /// <param name="ForceApply"></param>
        public override void UpdateRegValues(Boolean ForceApply)
        {
            // A forced update marks every bit, so all branches below run once; at the end every
            // bit is cleared whether or not its branch ran.
            if (ForceApply)
            {
                SetPropertyChangePending(ModulatorPropertyChanged.All);
            }
            // Frequency comes first so the band and filter fields are set before power levels and
            // offsets, which depend on the chosen band.
            if (PropertyChangePending(ModulatorPropertyChanged.Frequency))
            {
                // Programs the LO from LOFrequency, while band and filter choice use Frequency.
                UpdateRegValues_SettingFrequency(LOFrequency);
                m_bRegSettingsDirty_PlugInHw = true;
            }

            // Power levels are recomputed on level, frequency or enable changes, but
            // UpdateRegValues_PowerLevels returns at once while output is disabled.
            if (PropertyChangePending(ModulatorPropertyChanged.OutputLevel |
                ModulatorPropertyChanged.Frequency |
                ModulatorPropertyChanged.OutputEnabled))
            {
                UpdateRegValues_PowerLevels();
                m_bRegSettingsDirty_PlugInHw = true;
            }

            if (PropertyChangePending(ModulatorPropertyChanged.RfBlankingMode |
                ModulatorPropertyChanged.RfBlankingTriggerSource))
            {
                UpdateRegValues_RfBlanking();
                m_bRegSettingsDirty_PlugInHw = true;
            }

            // Tuning with valid calibration turns HMC auto-calibration off on both VCOs; otherwise
            // auto-calibration is on.
            if (PropertyChangePending(ModulatorPropertyChanged.UseVcoTuning))
            {
                if ((UseVcoTuning == true)
                    && ((this.Cal != null) && (this.Cal.TxVcoTuningCal.IsValid)))
                {
                    ((HMC830)VCOCntrl.Vco1).AutoCal = false; // if not auto cal , then predistortion
                    ((HMC833)VCOCntrl.Vco2).AutoCal = false;
                }
                else
                {
                    ((HMC830)VCOCntrl.Vco1).AutoCal = true; // if try to calibrate/ loop lock , should be true;
                    ((HMC833)VCOCntrl.Vco2).AutoCal = true;
                }
                m_bRegSettingsDirty_PlugInHw = true;
            }

            // Must precede the OutputChannel branch: enabling output sets the OutputChannel bit,
            // which the next branch then handles in the same pass.
            if (PropertyChangePending(ModulatorPropertyChanged.OutputEnabled))
            {
                UpdateRegValues_OutputEnabled();
                m_bRegSettingsDirty_PlugInHw = true;
            }

            // Runs after power levels, so a high-channel ATT3X latch of 31 written here replaces
            // the value written by UpdateRegValues_PowerLevels.
            if (PropertyChangePending(ModulatorPropertyChanged.OutputChannel))
            {
                UpdateRegValues_OutputChannel();
                m_bRegSettingsDirty_PlugInHw = true;
            }

            // Offsets are recomputed only while IQ modulation is on; a change made while it is off
            // is cleared below without recomputing.
            if (PropertyChangePending(ModulatorPropertyChanged.Frequency |
                ModulatorPropertyChanged.IQModulatorEnabled |
                ModulatorPropertyChanged.UseIQMapCalOffsetCorrection) &&
                IQModulationOn)
            {
                UpdateRegValues_CalOffsets();
                m_bRegSettingsDirty_PlugInHw = true;
            }



            //Clear out all pending changes.

            ClearPropertyChangePending(ModulatorPropertyChanged.All);
        }

        /// <summary>
        /// Initializes the hardware, if something needs to be done at first power-on.
        /// This is for startup only - generally, we don't want to put the
        /// hardware in a known state.
        /// </summary>
        public override void InitializeHardware()
        {
            // For PXE6.
            Reg.RfLoControl.Field(RfLoControlBF.Hmc830).Value = 1;
            // Power-up order: set the HMC830 and reference select fields, write the HMC833 enable
            // bit, wait 100 ms, initialize the LO, then wait 1 ms before the DACs.
            Reg.RfLoControl.Field(RfLoControlBF.Hmc833RefSel).Value = 0;
            Reg.RfLoControl.Field(RfLoControlBF.Hmc833).Write(0x1);
            HiPerfTimer.BusyWait(.1);
            InitLo();
            HiPerfTimer.BusyWait(.001);

            WriteDacControlReg(eIQControlDac.DAC_A, Cal.CModeVoltageCal.QueryQCommonModeDac(SourceModule.ModulatorType));
            WriteDacControlReg(eIQControlDac.DAC_B, Cal.CModeVoltageCal.QueryICommonModeDac(SourceModule.ModulatorType));
            HiPerfTimer.BusyWait(.00001);
            // Register cache is refreshed from hardware before Reset and a forced Apply rewrite
            // everything.
            Reg.RefreshPlugInRegs();
            Reset(true);
            Apply(true);
        }

        /// <summary>
        /// ResetDefaultRegValues resets all registers to default values.
        /// The intent of this function is to be a lightweight call
        /// that gets called everytime Preset is called.
        /// </summary>
        /// Use ResetProperties() for first time initialization.
        ///
        public override void ResetDefaultRegValues()
        {
            // Lightweight preset: clears RfControl, selects output channel field 0x08, picks
            // filters for the current frequency and power, and puts all attenuators at maximum.
            base.ResetDefaultRegValues();

            Reg.RfControl.Value = 0x00000000;
            Reg.RfControl.Field(RfControlBF.OutputChannel).Value = 0x08;

            // Band filters are chosen by GetHardwareBandSetting, so a locked band still wins over
            // frequency here.
            Reg.RfControl.Field(RfControlBF.RfChannel).Value = GetHardwareBandSetting(Frequency, SourceModule.PowerLevel).OutFilterSetting;

            //In case of reset (relay disabled), use smalle value to fit the real value;
            ATT1 = mLimitsAtt1dB.Maximum;
            // Each attenuator property is set to its clip maximum before its latch value is
            // derived, so the register field and the property agree.
            ATT2 = mLimitsAtt2dB.Maximum;
            ATT3_4 = mLimitsAtt3_4dB.Maximum;

            // Register fields are filled directly here instead of through
            // UpdateRegValues_PowerLevels, which would skip them while output is off.
            Reg.RfAtten.Field(RfAttenBF.ATT1).Value = AttenLatchVal(ATT1, AbstractCommonSlug.eAttenuator.ATT1);
            Reg.RfAtten.Field(RfAttenBF.ATT2).Value = AttenLatchVal(ATT2, AbstractCommonSlug.eAttenuator.ATT2);//power up for RF IO board is high output
            Reg.RfAtten.Field(RfAttenBF.ATT3X).Value = AttenLatchVal(ATT3_4, AbstractCommonSlug.eAttenuator.ATT3X);

            Reg.RfLoControl.Field(RfLoControlBF.LOFilter).Value = GetHardwareBandSetting(Frequency, SourceModule.PowerLevel).LOFilterSetting;
            m_bRegSettingsDirty_PlugInHw = true;
        }

        /// <summary>
        /// ResetProperties sets all the API properties to default values.
        /// The intent of this function is to be a heavy call,
        /// only is called when ParentModule is constructed.
        /// Use ResetDefaultRegValues() for normal register resets.
        /// </summary>
        public override void ResetProperties()
        {
            // Defaults are set through the setters, so limits from SyncBoardVersion and
            // HWModulator must already exist.
            OutputChannel = eOutputChannel.Low;
            Frequency = 1e9;
            // Copies the clipped Frequency, so LO and RF start equal.
            LOFrequency = Frequency;
            LockBand = -1;
            LockSoftwareBand = -1;
            OutputEnabled = false;
            RfBlankingMode = SourceModule.eRfBlankingMode.None;
            RfBlankingTriggerSource = SourceModule.eRfBlankingTriggerSource.C2S_USER2;
            // Default true is kept only if tuning calibration is valid or there is no calibration
            // model.
            UseVcoTuning = true;
            EnableLOPllBWSelection = false;
            EnableHmc833RefSelection = false;
            IQModulationOn = true;
            UseIQMapCalOffsetCorrection = true;
        }

        #region Register Event Related
        /// <summary>
        /// <see cref="Agilent.ModularInstruments.Core.Module.CommonEventGatherer.FinishConstruction"/>
        /// </summary>
        public override void FinishConstruction()
        {
            // Copies limits and tables from HWModulator once the board is fully built.
            SyncBoardVersion();
        }

        /// <summary>
        /// override AbstractCommonSlug.InitEvent <see cref="Agilent.MimeVia.ModuleDriver.TRxModule.Common.AbstractCommonSlug.InitEvent"/>
        /// </summary>
        /// <param name="Event"></param>
        /// <param name="EventMask"></param>
        override internal void InitEvent(Reg32 Event, Reg32 EventMask)
        {
            // Resets the nesting counter along with the event registers, so it drops any
            // DisableEvent calls still outstanding.
            lock (mNumOfDisableEventLock)
            {
                mNumOfDisableEvent = 0;
                base.InitEvent(Event, EventMask);
            }
        }

        /// <summary>
        /// Throws if called more times than DisableEvent; events are re-initialized only when the
        /// count reaches zero, so nested disable/enable pairs keep them off until the outermost
        /// enable.
        /// </summary>
        internal void EnableEvent(Reg32 Event, Reg32 EventMask)
        {
            lock (mNumOfDisableEventLock)
            {
                if (mNumOfDisableEvent <= 0)
                {
                    throw new Exception("Number of DisableEvent cannot be less than zero");
                }
                mNumOfDisableEvent--;
                if (mNumOfDisableEvent == 0)
                {
                    base.InitEvent(Event, EventMask);
                }
            }
        }

        /// <summary>
        /// Only the first of several nested calls actually disables events; for example two nested
        /// disables need two enables before events come back.
        /// </summary>
        override internal void DisableEvent(Reg32 Event, Reg32 EventMask)
        {
            lock (mNumOfDisableEventLock)
            {
                mNumOfDisableEvent++;
                if (mNumOfDisableEvent == 1)
                {
                    base.DisableEvent(Event, EventMask);
                }
            }
        }
        #endregion

        #endregion
        #region Interface methods with other class in this assembly
        internal void SyncBoardVersion()
        {
            // Default channel settings are built before the tables are copied.
            TxDefaulChannelBuilder.CreateDefaultChannelSetting(this.TRxConfiguration);
            HardwareConstants.FilterSelectionTable = HWModulator.FilterSelectionTable;
            HardwareConstants.RfOutputFilterSettings = HWModulator.RfOutputFilterSettings;
            HardwareConstants.LowFrequencyBaseBandOffset = HWModulator.LowFrequencyBaseBandOffset;
            HardwareConstants.MinFrequencyToUseIFCorrection = HWModulator.MinFrequencyToUseIFCorrection;
            HardwareConstants.MaxFrequency4Calibration = HWModulator.MaxFrequency4Calibration;
            HardwareConstants.FrequencyCount4Calibration = HWModulator.FrequencyCount4Calibration;
            HardwareConstants.CALIBRATION_MODULATOR_PATH = HWModulator.Calibration_Modulator_Path;
            HardwareConstants.CALIBRATION_PORT_PATH = HWModulator.Calibration_Port_Path;
            HardwareConstants.CALIBRATION_ATT6_DIFFERENTIATE = HWModulator.Calibration_Att6_Differentiate;
            HardwareConstants.CALIBRATION_LOOPBACK_PATH = HWModulator.Calibration_Loopback_Path;
            HardwareConstants.CALIBRATION_VALID_PORTS = HWModulator.Calibration_Valid_Ports;
            HardwareConstants.GuaranteeBands4Align = HWModulator.GuaranteeBands4Align;
            HardwareConstants.IQMapConversionfactorStableFrequency = HWModulator.IQMapConversionFactorStableFrequency;
            HardwareConstants.AlignBWPartition4IQMap = HWModulator.AlignBWPartition4IQMap;
            HardwareConstants.IQMapAlignDataCreator = (AlignDataCreateIQMapBase)HWModulator.IQMapAlignDataCreator;
            HardwareConstants.AlignBWPartition4IfResponse = HWModulator.AlignBWPartition4IfResponse;
            HardwareConstants.IFResponseAlignDataCreator = HWModulator.IFResponseAlignDataCreator;
            HardwareConstants.MinPowerSettingForC25MixerChannel = HWModulator.MinPowerSettingForC25MixerChannel;
            HardwareConstants.RFMinStepForGenerateToltalCompensationTable = HWModulator.RFMinStepForGenerateToltalCompensationTable();

            // Treats the first table entry as the lowest band and the last as the highest: the
            // frequency range runs from the first band's start to the last band's maximum pass
            // band.
            mLimitsFrequencyHz = new PropertyLimits<double>(HWModulator.FilterSelectionTable.First().StartFrequency_Hz, HWModulator.FilterSelectionTable.Last().MaxPassBand_Hz);
            // -1 stays legal for both lock properties so that automatic selection always remains
            // possible.
            mLimitsLockBand = new PropertyLimits<Int32>(-1, HWModulator.FilterSelectionTable.Last().HardwareBandNumber);
            mLimitsLockSoftwareBand = new PropertyLimits<Int32>(-1, HWModulator.FilterSelectionTable.Last().SoftwareBandNumber);
        }
        internal FilterSelection GetBandInformation(Double freq, Double power)
        {
            return GetBandInformation(freq, power, false);
        }
        /// <summary>
        /// With ignoreLockBand or no lock, the band comes from frequency and power; otherwise the
        /// table entry with the locked hardware band number is returned, and First throws
        /// InvalidOperationException if none matches.
        /// </summary>
        internal FilterSelection GetBandInformation(Double freq, Double power, Boolean ignoreLockBand)
        {
            if (ignoreLockBand || (LockBand == -1))
            {
                return HWModulator.GetBandInformation(freq, power);
            }
            else
            {
                return HWModulator.FilterSelectionTable.First(band => band.HardwareBandNumber == LockBand);
            }
        }
        /// <summary>
        /// Calibration lookups always ignore LockBand and use 0 for power.
        /// </summary>
        internal FilterSelection GetCalBandInformation(Double calFreq)
        {
            return GetBandInformation(calFreq, 0, true);
        }
        /// <summary>
        /// Same choice as GetBandInformation but over the output filter settings table, and without
        /// a way to ignore the lock.
        /// </summary>
        internal RfOutputFilterSettings GetHardwareBandSetting(Double freq, Double power)
        {
            if (LockBand == -1)
            {
                return HWModulator.GetHardwareBandSetting(freq, power);
            }
            else
            {
                return HWModulator.RfOutputFilterSettings.First(band => band.HardwareBandNumber == LockBand);
            }
        }
        internal Int32 GetHardwareBandNumber(Double freq, Double power)
        {
            return GetBandInformation(freq, power).HardwareBandNumber;
        }
        internal int GetCalHardwareBandNumber(double calFreq)
        {
            return GetCalBandInformation(calFreq).HardwareBandNumber;
        }
        #region RfGain Response
        /// <summary>
        /// Returns a complex gain residual for one offset frequency, keyed by band, path and total
        /// attenuation, optionally multiplied by fixture loss.
        /// </summary>
        internal Complex QueryRfResponse(Double frequency, Boolean queryForIFCalFreq)
        {
            Double absFreq = Math.Abs(frequency);
            Complex response = 1;//initlized with value 1
            FilterSelection currentBand;
            // For IF calibration the band comes from the calibration LO frequency; otherwise from
            // the current Frequency and power.
            if (queryForIFCalFreq)
            {
                Double calFreq = Cal.IfResponseCal.QueryLoFrequency();
                currentBand = GetCalBandInformation(calFreq);
            }
            else
            {
                currentBand = GetBandInformation(Frequency, SourceModule.PowerLevel);
            }

            int hardwareBandNumber = 0;
            int softwareBandNumber = 0;
            // With a locked band, the hardware band is LockBand, and the software band is
            // LockSoftwareBand if set, else LockBand; for example LockBand 3 with LockSoftwareBand
            // -1 gives 3 and 3.
            if (LockBand == -1)
            {
                hardwareBandNumber = currentBand.HardwareBandNumber;
                softwareBandNumber = currentBand.SoftwareBandNumber;
            }
            else
            {
                int bandToUse;
                if (LockSoftwareBand == -1)
                {
                    bandToUse = LockBand;
                }
                else
                {
                    bandToUse = LockSoftwareBand;
                }
                hardwareBandNumber = LockBand;
                softwareBandNumber = bandToUse;
            }

            // The IF-cal case uses attenuation, ATT6 and channel stored with the IF calibration
            // and the loopback path, not the current settings.
            if (queryForIFCalFreq)
            {
                response = Cal.RfGainCal.QueryRfResponseResidual(frequency,
                Cal.IfResponseCal.QueryLoFrequencyTotalATT(),
                Cal.IfResponseCal.QueryLoFrequencyATT6(),
                Cal.IfResponseCal.QueryLoFrequencyChannel(),
                SourceModule.RFIO.SrcHiPwrPath,
                RFIOPath.PathLoopback,
                hardwareBandNumber,
                softwareBandNumber);
            }
            else
            {
                // Total attenuation is truncated to an int: high channel sums ATT1, ATT2, Att5 and
                // Att6, for example 20 + 8.5 + 0 + 10 = 38.5 which becomes 38; low channel uses
                // ATT3_4 instead of ATT1 plus ATT2.
                if (OutputChannel == eOutputChannel.High)
                {
                    response = Cal.RfGainCal.QueryRfResponseResidual(frequency,
                                                                     (int)(ATT1 + ATT2 + SourceModule.RFIO.Att5 + SourceModule.RFIO.Att6),
                                                                     SourceModule.RFIO.Att6,
                                                                     OutputChannel,
                                                                     SourceModule.RFIO.SrcHiPwrPath,
                                                                     SourceModule.RFIO.PathOut,
                                                                     hardwareBandNumber,
                                                                     softwareBandNumber);
                }
                else
                {
                    response = Cal.RfGainCal.QueryRfResponseResidual(frequency,
                                                                     (int)(ATT3_4 + SourceModule.RFIO.Att5 + SourceModule.RFIO.Att6),
                                                                     SourceModule.RFIO.Att6,
                                                                     OutputChannel,
                                                                     SourceModule.RFIO.SrcHiPwrPath,
                                                                     SourceModule.RFIO.PathOut,
                                                                     hardwareBandNumber,
                                                                     softwareBandNumber);
                }
            }

            Complex responseFlatness = response;
            // Fixture loss is looked up at the absolute frequency, so positive and negative
            // offsets use the same loss value.
            if (SourceModule.UseFixtureLossCorrection)
            {
                Complex responseExternalFixtureLoss = SourceModule.ExternalFixtureLoss.QueryFlatness(absFreq);
                responseFlatness = response * responseExternalFixtureLoss;
            }
            // Negative offsets get the complex conjugate, giving the mirrored half of the
            // spectrum.
            if (frequency < 0)
            {
                responseFlatness = responseFlatness.Conj();
            }
            return responseFlatness;

        }

        /// <summary>
        /// Array form of QueryRfResponse: residuals on a uniform grid starting 100 MHz below the
        /// center, with the baseband generator's frequency step and twice its filter tap count of
        /// points.
        /// </summary>
        internal Complex[] QueryRfResponseArray(Double frequency, Boolean queryForIFCalFreq)
        {
            Double absFreq = Math.Abs(frequency);
            double df = SourceModule.BBG.FStep;
            double f0 = 0;
            FilterSelection loseFilter;
            if (queryForIFCalFreq)
            {
                Double calFreq = Cal.IfResponseCal.QueryLoFrequency();
                loseFilter = GetCalBandInformation(calFreq);
                // For example a calibration LO of 2 GHz gives f0 = 1.9 GHz; point i is then f0 +
                // i*df.
                f0 = calFreq - 100E6;
            }
            else
            {
                loseFilter = GetBandInformation(Frequency, SourceModule.PowerLevel);
                f0 = Frequency - 100E6;
            }

            int hardwareBandNumber;
            int softwareBandNumber;
            if (LockBand == -1)
            {
                hardwareBandNumber = loseFilter.HardwareBandNumber;
                softwareBandNumber = loseFilter.SoftwareBandNumber;
            }
            else //LockBand != -1
            {
                int bandToUse;
                if (LockSoftwareBand == -1)
                {
                    bandToUse = LockBand;
                }
                else
                {
                    bandToUse = LockSoftwareBand;
                }
                hardwareBandNumber = LockBand;
                softwareBandNumber = bandToUse;
            }

            // The number of points is fixed by the baseband filter, not by the frequency span.
            int length = SourceModule.BBG.FilterTaps * 2;
            double[] freqList = new double[length];
            Complex[] response = new Complex[length];
            if (queryForIFCalFreq)
            {
                response = Cal.RfGainCal.QueryRfResponseResidualArray(
                    Cal.IfResponseCal.QueryLoFrequencyTotalATT(),
                    Cal.IfResponseCal.QueryLoFrequencyATT6(),
                    Cal.IfResponseCal.QueryLoFrequencyChannel(),
                    SourceModule.RFIO.SrcHiPwrPath,
                    RFIOPath.PathLoopback,
                    hardwareBandNumber,
                    softwareBandNumber,
                    f0, df, length);
            }
            else
            {
                if (OutputChannel == eOutputChannel.High)
                {
                    response = Cal.RfGainCal.QueryRfResponseResidualArray(
                                                     (int)(ATT1 + ATT2 + SourceModule.RFIO.Att5 + SourceModule.RFIO.Att6),
                                                     SourceModule.RFIO.Att6,
                                                     OutputChannel,
                                                     SourceModule.RFIO.SrcHiPwrPath,
                                                     SourceModule.RFIO.PathOut,
                                                     hardwareBandNumber,
                                                     softwareBandNumber,
                                                     f0, df, length);
                }
                else
                {
                    response = Cal.RfGainCal.QueryRfResponseResidualArray(
                                                     (int)(ATT3_4 + SourceModule.RFIO.Att5 + SourceModule.RFIO.Att6),
                                                     SourceModule.RFIO.Att6,
                                                     OutputChannel,
                                                     SourceModule.RFIO.SrcHiPwrPath,
                                                     SourceModule.RFIO.PathOut,
                                                     hardwareBandNumber,
                                                     softwareBandNumber,
                                                     f0, df, length);
                }
            }
            // Fixture loss is queried per grid point at its absolute RF frequency; for example
            // Frequency 1 GHz and df 1 MHz give 905 MHz for i = 5.
            if (SourceModule.UseFixtureLossCorrection)
            {
                for (int i = 0; i < length; i++)
                {
                    double f = f0 + i * df;
                    Complex responseExternalFixtureLoss = SourceModule.ExternalFixtureLoss.QueryFlatness(f);
                    response[i] *= responseExternalFixtureLoss;
                }
            }
            return response;
        }
        #endregion
        #region VCO readback
        /// <summary>
        /// Builds a read command for register 16 of the first VCO, then runs it through the
        /// trigger/SPI read sequence; the second VCO uses the same sequence with its own mask bit
        /// and register.
        /// </summary>
        internal Int32 ReadVCO1CalData()
        {
            Int32 readData = VCOCntrl.Vco1.CombineLOData(AbstractHMCBase.RW.R, 16, 0);
            return ReadData(Reg.RfSendMask.Field(RfSendMaskBF.SendHmc830OnTrig), Reg.Command.Field(CommandBF.SwTrig0), Reg.RfUtility.Field(RfUtilityBF.SpiClockSwitch), readData, Reg.RfHmc830);
        }

        internal Int32 ReadVCO2CalData()
        {
            Int32 readData = VCOCntrl.Vco2.CombineLOData(AbstractHMCBase.RW.R, 16, 0);
            return ReadData(Reg.RfSendMask.Field(RfSendMaskBF.SendHmc833OnTrig), Reg.Command.Field(CommandBF.SwTrig0), Reg.RfUtility.Field(RfUtilityBF.SpiClockSwitch), readData, Reg.RfHmc833);
        }
        #endregion

        /// <summary>
        /// Sets channel and attenuators for the requested path and returns the digital IQ level
        /// correction through IQDriverValue, from calibration tables when enabled or from fixed
        /// formulas otherwise.
        /// </summary>
        internal void UpdatePowerLevelSettings(eOutputChannel RFPath, Int32 CommonNodePower, Int32 residualPortCorrection, out Double IQDriverValue)
        {
            // The calibration frequency index depends on the band, so a locked band replaces the
            // automatically chosen one, as in QueryRfResponse.
            if (SourceModule.UseRfCalTables)
            {
                FilterSelection selectedFilter = GetBandInformation(Frequency, SourceModule.PowerLevel);

                Double exactFrequencyIndex;
                if (LockBand == -1)
                {
                    exactFrequencyIndex = Cal.RfResponseCal.QueryFrequencyIndex(selectedFilter.HardwareBandNumber, selectedFilter.SoftwareBandNumber, Frequency);
                }
                else
                {
                    int bandToUse;
                    if (LockSoftwareBand == -1)
                    {
                        bandToUse = LockBand;
                    }
                    else
                    {
                        bandToUse = LockSoftwareBand;
                    }

                    exactFrequencyIndex = Cal.RfResponseCal.QueryFrequencyIndex(LockBand, bandToUse, Frequency);
                }
                // Sets the channel property directly, which marks OutputChannel pending for the
                // next update.
                OutputChannel = RFPath;


                // The power row is chosen from the requested path, common-node power and frequency
                // index, and then keys every attenuator and correction lookup below.
                Int32 referencePowerIndex = Cal.RfGainCal.QueryPowerRow(RFPath, CommonNodePower, exactFrequencyIndex);
                ATT1 = Cal.RfGainCal.QueryATT1(RFPath, exactFrequencyIndex, referencePowerIndex);
                ATT2 = Cal.RfGainCal.QueryATT2(RFPath, exactFrequencyIndex, referencePowerIndex);
                if (RFPath == eOutputChannel.Low)
                {
                    ATT3_4 = Cal.RfGainCal.QueryATT3X(RFPath, exactFrequencyIndex, referencePowerIndex);
                }
                else
                {
                    // 60 is the ATT3_4 clip maximum, so the low path is fully attenuated when the
                    // high port is used.
                    ATT3_4 = 60; //Turn off this path for HIGH PORT
                }

                Int32 rfGainOffset = 0;
                Int32 residualError = 0;
                // With gain correction off, both terms stay 0 and only the target IQ power is
                // used.
                if (SourceModule.UseRfGainCorrection)
                {
                    rfGainOffset = Cal.RfGainCal.QueryAttenCorrectionFactor(RFPath, exactFrequencyIndex, referencePowerIndex);
                    residualError = Cal.RfGainCal.QueryResidualError(RFPath, CommonNodePower, residualPortCorrection, referencePowerIndex);
                }

                Int32 requestedPower = (-1 * Cal.RfResponseCal.QueryTargetIQPower(exactFrequencyIndex));

                // For example a target IQ power of 15, gain offset 2 and residual 1 give -15 + 2 -
                // 1 = -14.
                requestedPower = requestedPower + rfGainOffset - residualError;
                IQDriverValue = requestedPower;

                // Temperature correction uses the RFIO board's temperature, not this board's
                // TemperatureQ.
                if (((SourceModule)ParentModule).UseTemperatureCorrection == true)
                {
                    Double presentTemperature = ((SourceModule)ParentModule).RFIO.Temperature;  //always use the EXTERNAL
                    Double tempRfResponse = Cal.RfResponseCal.Temperature;
                    Double tempOffset = Cal.SourceOffsetCal.Temperature;

                    Double tempSlopeRf = Cal.SourceOffsetCal.QueryTempSlope4RFIO(exactFrequencyIndex,
                        ((SourceModule)ParentModule).RFIO.PortOut,
                        ((SourceModule)ParentModule).RFIO.SrcHiPwrPath);

                    Double tempSlopeLowPath = Cal.SourceOffsetCal.QueryTempSlope4RFPath(exactFrequencyIndex, RFPath);
                    // Two linear terms relative to the two calibration temperatures; for example T
                    // = 35, RF response cal at 25 with slope 0.02, offset cal at 30 with slope
                    // 0.01 give 0.2 + 0.05 = 0.25 added.
                    Double temperatureCorrection = (presentTemperature - tempRfResponse) * tempSlopeRf + (presentTemperature - tempOffset) * tempSlopeLowPath;
                    IQDriverValue += temperatureCorrection;
                }
            }
            else
            {
                // Fallback without calibration tables: the power level alone picks the port, above
                // -50 the high one.
                Double requestedPower = ((SourceModule)ParentModule).PowerLevel;
                if (requestedPower > -50)
                {
                    OutputChannel = eOutputChannel.High;
                }
                else
                {
                    OutputChannel = eOutputChannel.Low;
                }

                if (OutputChannel == eOutputChannel.High)
                {
                    // For example a request of 0 gives ATT1 20 and ATT2 28; -10 gives 38, clipped
                    // by the setter to 31.5.
                    const Double ATT2ADJ = 28; //must equal att1+att2 in HPW calc
                    ATT1 = 20;
                    ATT2 = ATT2ADJ - requestedPower;
                }
                else
                {
                    const Double ATT3ADJ = -10;
                    ATT1 = 12;
                    ATT2 = 0;
                    // For example -60 gives ATT3_4 = 50; -80 gives 70, clipped to 60.
                    ATT3_4 = ATT3ADJ - requestedPower;
                }
                // Without calibration there is no digital level correction.
                IQDriverValue = 0;
            }
        }

        /// <summary>
        /// Maximum attenuation possible (pwr = -10) (RF OUTPUT OFF)
        /// </summary>
        internal void SetSourceAttsToMaximum()
        {
            // Sets properties and latch fields, then applies only RfAtten, so the attenuation
            // reaches hardware without a full UpdateRegValues pass.
            ATT1 = mLimitsAtt1dB.Maximum;
            ATT2 = mLimitsAtt2dB.Maximum;
            ATT3_4 = mLimitsAtt3_4dB.Maximum;

            Reg.RfAtten.Field(RfAttenBF.ATT1).Value = AttenLatchVal(ATT1, AbstractCommonSlug.eAttenuator.ATT1);  //12,17,22,27
            Reg.RfAtten.Field(RfAttenBF.ATT2).Value = AttenLatchVal(ATT2, AbstractCommonSlug.eAttenuator.ATT2);  //0-27
            Reg.RfAtten.Field(RfAttenBF.ATT3X).Value = AttenLatchVal(ATT3_4, AbstractCommonSlug.eAttenuator.ATT3X);  //0-31

            // Not forced, so it writes only if RfAtten is dirty.
            Reg.RfAtten.Apply(false);

        }
        #region DacReg
        /// <summary>
        /// Caches the raw value, then writes UPDATE_INIT, the DAC select and the value in one word;
        /// for example DAC_C with 0x7800 gives 0x300000 | 0x20000 | 0x7800 = 0x327800.
        /// </summary>
        public void WriteDacControlReg(eIQControlDac dacType, int value)
        {
            // The cache is indexed by (int)dacType, so every type used must be below DACCount.
            mDacSettings[(int)dacType] = value;

            int writeValue = 0;
            switch (dacType)
            {
                case eIQControlDac.DAC_A:
                    writeValue = UPDATE_INIT |
                    DAC_A;
                    break;
                case eIQControlDac.DAC_B:
                    writeValue = UPDATE_INIT |
                    DAC_B;
                    break;
                case eIQControlDac.DAC_C:
                    writeValue = UPDATE_INIT |
                    DAC_C;
                    break;
                case eIQControlDac.DAC_D:
                    writeValue = UPDATE_INIT |
                    DAC_D;
                    break;
                case eIQControlDac.DAC_G:
                    writeValue = UPDATE_INIT |
                    DAC_G;
                    break;
                case eIQControlDac.DAC_H:
                    writeValue = UPDATE_INIT |
                    DAC_H;
                    break;
                // Types not listed add no select or update bits, so only the bare value is
                // written.
                default:
                    break;
            }

            // The value is OR-ed in unmasked, so only values below 0x10000 leave the select bits
            // unchanged.
            writeValue = writeValue | value;
            Reg.DacControl.Write(ActiveDriver, writeValue);


        }
        public int ReadDacControlReg(eIQControlDac dacType)
        {
            return mDacSettings[(int)dacType];
        }
        #endregion
        /// <summary>
        /// Set the specified attenuator to the specified value, bypassing the cal file.
        /// </summary>
        /// <param name="att"></param>
        /// <param name="value"></param>
        public void SetAttValue(AbstractCommonSlug.eAttenuator att, Double value)
        {
            // All writes go through the clipping setters, so out-of-range values are clamped and
            // mark OutputLevel pending.
            switch (att)
            {
                case AbstractCommonSlug.eAttenuator.ATT1:
                    ATT1 = value;
                    break;
                case AbstractCommonSlug.eAttenuator.ATT2:
                    ATT2 = value;
                    break;
                case AbstractCommonSlug.eAttenuator.ATT3X:
                    ATT3_4 = value;
                    break;
                // Unknown attenuators are ignored, and GetAttValue returns 0 for them.
                default:
                    return;
            }
        }
        public double GetAttValue(AbstractCommonSlug.eAttenuator att)
        {
            switch (att)
            {
                case AbstractCommonSlug.eAttenuator.ATT1:
                    return ATT1;
                case AbstractCommonSlug.eAttenuator.ATT2:
                    return ATT2;
                case AbstractCommonSlug.eAttenuator.ATT3X:
                    return ATT3_4;
            }
            return 0;
        }
        #endregion
        #region Private methods

        private void CreateHwDependence(WbuBoardInfo boardInfo)
        {
            // Only the low five bits of the hardware revision pick the class; for example revision
            // 0x23 gives 3 and looks up HwModulator_3.
            int HwMajorRevision = boardInfo.HardwareRevision & 0x001F;

            try
            {
                // The name is resolved with Type.GetType, so the type must be found from this
                // assembly; a missing type falls back to HwModulatorBase.
                Type hwModulatorType = Type.GetType(String.Format("Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Modulator.HwModulator_{0}", HwMajorRevision));
                if (hwModulatorType == null)
                {
                    hwModulatorType = Type.GetType("Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Modulator.HwModulatorBase");
                }
                // The constructor is given this board; any exception from lookup or construction
                // is caught and HWModulator keeps its previous value.
                HWModulator = (HwModulatorBase)Activator.CreateInstance(hwModulatorType, this);
            }
            catch
            {
            }
        }
        private Boolean CheckCalFilterNeedApply()
        {
            return PropertyChangePending(ModulatorPropertyChanged.OutputLevel
                | ModulatorPropertyChanged.Frequency | ModulatorPropertyChanged.OutputChannel);
        }
        //   -------------------------------------------------------------
        //  | UpdateRegValues                                             |
        //  |-------------------------------------------------------------|
        private void UpdateRegValues_SettingFrequency(Double dFreqHz)
        {
            // Band and filter choice use the RF Frequency, while dFreqHz (the LO frequency) drives
            // the PLL bandwidth, reference select and VCO programming.
            Double wantedFreq = Frequency;//this.Frequency is updated, this function is called after LO Frequency setting, the RF Response has not been updated.
            // The band in use is recomputed from the last programmed frequency and power rather
            // than read back from registers.
            RfOutputFilterSettings presentSettings = GetHardwareBandSetting(mCurrentHwFrequency, mCurrentPowerSetting);
            RfOutputFilterSettings wantedSettings = GetHardwareBandSetting(wantedFreq, SourceModule.PowerLevel);
            // A settling delay is requested on a band change or a step over 100 MHz; for example
            // 1.00 GHz to 1.15 GHz is a 150 MHz step and sets the flag even within one band.
            if (presentSettings.HardwareBandNumber != wantedSettings.HardwareBandNumber
                || Math.Abs(wantedFreq - mCurrentHwFrequency) > 100e6)
            {
                mDelayNeededAfterFrequencyAndChannelSetting = true;
            }
            else
            {
                mDelayNeededAfterFrequencyAndChannelSetting = false;
            }
            // Recorded here, so the next call compares against this request even before it is
            // applied.
            mCurrentHwFrequency = wantedFreq;
            mCurrentPowerSetting = SourceModule.PowerLevel;

            Reg.RfControl.Field(RfControlBF.RfChannel).Value = wantedSettings.OutFilterSetting;
            Reg.RfLoControl.Field(RfLoControlBF.LOFilter).Value = wantedSettings.LOFilterSetting;

            Reg.RfControl.Field(RfControlBF.RfHpfSel_RfChannelLow).Value = wantedSettings.RfHpfSelRfChannelLowSetting;

            // Narrow PLL bandwidth field is 1 only when selection is enabled and the LO is below 3
            // GHz; otherwise 0.
            if (EnableLOPllBWSelection)
            {
                if (dFreqHz < 3.0E9)
                {
                    Reg.RfLoControl.Field(RfLoControlBF.LOPllBwSel).Value = 1;
                }
                else
                {
                    Reg.RfLoControl.Field(RfLoControlBF.LOPllBwSel).Value = 0;
                }
            }
            else
            {
                Reg.RfLoControl.Field(RfLoControlBF.LOPllBwSel).Value = 0;
            }

            // Keeps the old reference select so a change can be detected and flagged for
            // ApplyRegValuesToHw.
            Int32 oldfundval = Reg.RfLoControl.Field(RfLoControlBF.Hmc833RefSel).Value;

            if (EnableHmc833RefSelection)
            {
                // With selection enabled, an LO on an exact 5 MHz multiple selects value 0 and the
                // external-reference mode; for example 2.45 GHz gives 0 and 2.4501 GHz gives 1.
                if (dFreqHz % 5e6 == 0)
                {
                    Reg.RfLoControl.Field(RfLoControlBF.Hmc833RefSel).Value = 0;
                    mIsHmc833UsingExternalReference = true;
                }
                else
                {
                    Reg.RfLoControl.Field(RfLoControlBF.Hmc833RefSel).Value = 1;
                    mIsHmc833UsingExternalReference = false;
                }
            }
            else
            {
                Reg.RfLoControl.Field(RfLoControlBF.Hmc833RefSel).Value = 1;
                mIsHmc833UsingExternalReference = false;
            }

            // Only a real change sets the flag, so the settling wait happens only when the
            // reference actually switches.
            if (oldfundval != Reg.RfLoControl.Field(RfLoControlBF.Hmc833RefSel).Value)
            {
                mHmc833RefSelNeedApply = true;
            }
            // mIsHmc833UsingExternalReference, which CombineTuningFreq reads, is set before the LO
            // frequency is assigned here.
            VCOCntrl.OutputFreq = dFreqHz;
        }

        /// <summary>
        /// not use it , for vco tuning mode
        /// hook it to the lo control
        /// Called inside LO.OutputFreq Configuration)
        /// Used to combine the tuning frequency for the modulator
        /// </summary>
        /// <param name="secondVcoFreq"></param>

        override internal void CombineTuningFreq(Double secondVcoFreq)
        {
            // External-reference mode: the second VCO uses a 100 MHz input and 50 MHz phase
            // detector, and the first VCO is set to 100 MHz.
            if (mIsHmc833UsingExternalReference)
            {
                VCOCntrl.Vco2.InputRefFrequency = 100e6;
                VCOCntrl.Vco2.PhaseDetectFrequcy = 50e6;
                VCOCntrl.Vco2.VCOFrequency = secondVcoFreq;
                VCOCntrl.Vco1.VCOFrequency = 100e6;
                return;
            }
            // for 3GPP projects
            Double[] modDev = new Double[7] { 0.0, 0.25, 0.3333333333, 0.5, 0.6666666667, 0.75, 1.0 };
            // Paired with modDev: each fraction gets a window of ± this width around it in units
            // of the 50 MHz step.
            Double[] nominalLimL = new Double[7] { 0.03125, 0.015625, 0.015625, 0.03125, 0.015625, 0.015625, 0.03125 };

            // 33 entries, indexed by the second VCO's integer N from 29 to 61; values are in MHz.
            Double[] vco1F = new double[]
                {
                    48.99, 49, 49.04, 48.68, 49.09, 48.75, 49.14, 48.82,
                    48.85, 48.88, 48.05, 48.93, 48.96, 48.98, 49, 48.26,
                    48.8, 48.83, 48.85, 48.6, 48.9, 48.92, 48.94, 48.96,
                    48.98, 49, 48.59, 48.62, 48.64, 48.66, 48.68, 48.7, 48.89
                };

            // Default first-VCO frequency when the second VCO's fractional part is not near a
            // listed fraction.
            Double vco1Frequency = 50e6;
            Double vco2Frequency = 50e6;

            // The phase detector frequency is set to 50 MHz only to compute the fundamental and
            // integer N, and then restored.
            Double fund_freq_old = VCOCntrl.Vco2.PhaseDetectFrequcy;

            VCOCntrl.Vco2.InputRefFrequency = 50e6;
            VCOCntrl.Vco2.PhaseDetectFrequcy = 50e6;
            VCOCntrl.Vco2.VCOFrequency = secondVcoFreq;
            Double fund_freq2 = VCOCntrl.Vco2.FundamentalFreq;

            Int32 N_int2 = VCOCntrl.Vco2.Nint;

            VCOCntrl.Vco2.PhaseDetectFrequcy = fund_freq_old;

            Boolean isNearIntN = false;
            // Looks for a fractional part close to, but not exactly at, one of the listed
            // fractions; for example N = 60 and a fundamental of (60.26)*50 MHz lie between 60.25
            // and 60.265625 times 50 MHz and match.
            for (int i = 0; i < modDev.Length; i++)
            {
                Double fund_low = (N_int2 + modDev[i] - nominalLimL[i]) * vco2Frequency;
                Double fund_norm = (N_int2 + modDev[i]) * vco2Frequency;
                Double fund_high = (N_int2 + modDev[i] + nominalLimL[i]) * vco2Frequency;
                // Both comparisons are strict at fund_norm, so an exact fractional hit does not
                // count as near.
                if ((fund_freq2 >= fund_low && fund_freq2 < fund_norm) ||
                    (fund_freq2 > fund_norm && fund_freq2 <= fund_high))
                {
                    isNearIntN = true;
                    break;
                }
            }

            if (isNearIntN)
            {
                int N_VCO2 = 0;
                // N below 29 uses the first entry, above 61 the last, otherwise N - 29; for
                // example N = 60 reads index 31.
                if (N_int2 < 29)
                {
                    N_VCO2 = 0;
                }
                else if (N_int2 > 61)
                {
                    N_VCO2 = vco1F.Length - 1;
                }
                else
                {
                    N_VCO2 = N_int2 - 29;
                }
                vco1Frequency = vco1F[N_VCO2] * 1e6;
            }
            VCOCntrl.Vco1.VCOFrequency = vco1Frequency;
            // The second VCO's reference is taken from the first VCO's normalized frequency, so
            // the first VCO is set before the second VCO's frequency.
            VCOCntrl.Vco2.InputRefFrequency = VCOCntrl.Vco1.VCOFrequencyNormalized;
            VCOCntrl.Vco2.VCOFrequency = secondVcoFreq;
        }

        /// <summary>
        /// Used to transfer the freq to get the VCO1 CAL Data
        /// </summary>
        private Int32 QueryVco1CalData(Double fund_freq)
        {
            // These two hooks feed the LO controller values from VCO tuning calibration, keyed by
            // fundamental frequency.
            return Cal.TxVcoTuningCal.QueryVcoRef(fund_freq);
        }


        /// <summary>
        /// Used to transfer the freq to get the VCO2 CAL Data
        /// </summary>
        private Int32 QueryVco2CalData(Double fund_freq)
        {
            return Cal.TxVcoTuningCal.QueryVcoPll(fund_freq);
        }

        //   -------------------------------------------------------------
        //  | UpdateRegValues                                             |
        //  |-------------------------------------------------------------|
        private Boolean mAutoSetCMVolDone = true;

        /// <summary>
        /// Converts each attenuator property to a latch value; with EnableLateApply on, a latch
        /// value lower than the one now in the register is not written here but deferred to
        /// LateApplyRegValues.
        /// </summary>
        private void UpdateRegValues_PowerLevels()
        {
            // Output off leaves every attenuator latch as it is.
            if (!OutputEnabled)
            {
                return;
            }
            // Runs the common-mode trim only while mAutoSetCMVolDone is false.
            AutoSetCommonModeVoltage();

            //  ATT1
            Int32 latchATT1;
            latchATT1 = AttenLatchVal(ATT1, AbstractCommonSlug.eAttenuator.ATT1);
            // For example with late apply on, a current latch of 20 and a new one of 12, the write
            // is deferred; 12 to 20 is written at once.
            if (latchATT1 < Reg.RfAtten.Field(RfAttenBF.ATT1).Value
                && SourceModule.EnableLateApply == true)
            {
                m_LateApplyATT1 = true;
            }
            else
            {
                m_LateApplyATT1 = false;
                Reg.RfAtten.Field(RfAttenBF.ATT1).Value = latchATT1;
            }

            // ATT2
            Int32 latchATT2;
            latchATT2 = AttenLatchVal(ATT2, AbstractCommonSlug.eAttenuator.ATT2);
            if (latchATT2 < Reg.RfAtten.Field(RfAttenBF.ATT2).Value
                && SourceModule.EnableLateApply == true)
            {
                m_LateApplyATT2 = true;
            }
            else
            {
                m_LateApplyATT2 = false;
                Reg.RfAtten.Field(RfAttenBF.ATT2).Value = latchATT2;
            }

            // ATT3X
            Int32 latchATT3X;
            latchATT3X = AttenLatchVal(ATT3_4, AbstractCommonSlug.eAttenuator.ATT3X);
            if (latchATT3X < Reg.RfAtten.Field(RfAttenBF.ATT3X).Value
                && SourceModule.EnableLateApply == true)
            {
                m_LateApplyATT3X = true;
            }
            else
            {
                m_LateApplyATT3X = false;
                Reg.RfAtten.Field(RfAttenBF.ATT3X).Value = latchATT3X;
            }
        }

        /// <summary>
        /// Writes only the deferred latches and applies RfAtten only if any was deferred; the flags
        /// are left set until UpdateRegValues_PowerLevels reassigns them.
        /// </summary>
        public void LateApplyRegValues(Boolean forceApply)
        {
            if (m_LateApplyATT1)
            {
                Reg.RfAtten.Field(RfAttenBF.ATT1).Value = AttenLatchVal(ATT1, AbstractCommonSlug.eAttenuator.ATT1);
            }
            if (m_LateApplyATT2)
            {
                Reg.RfAtten.Field(RfAttenBF.ATT2).Value = AttenLatchVal(ATT2, AbstractCommonSlug.eAttenuator.ATT2);
            }
            if (m_LateApplyATT3X)
            {
                Reg.RfAtten.Field(RfAttenBF.ATT3X).Value = AttenLatchVal(ATT3_4, AbstractCommonSlug.eAttenuator.ATT3X);
            }
            if (m_LateApplyATT1 || m_LateApplyATT2 || m_LateApplyATT3X)
            {
                Reg.RfAtten.Apply(forceApply);
            }
        }
        /// <summary>
        /// Output off: the channel field is set by port, 0x08 for high and 0x01 for low, and Full
        /// blanking on the low port also sets the ATT3X latch to 31; blanking modes other than
        /// None, Low and Full change nothing.
        /// </summary>
        private void UpdateRegValues_OutputEnabled()
        {
            //If the output is disabled lower the atten and set channel1 by default
            //It is recommended to use a higher atten when switching from low port to high port.
            if (!OutputEnabled)
            {
                switch (RfBlankingMode)
                {
                    case SourceModule.eRfBlankingMode.None:
                    case SourceModule.eRfBlankingMode.Low:
                        if (OutputChannel == eOutputChannel.High)
                        {
                            Reg.RfControl.Field(RfControlBF.OutputChannel).Value = 0x08;
                        }
                        else
                        {
                            Reg.RfControl.Field(RfControlBF.OutputChannel).Value = 0x01;
                        }
                        break;
                    case SourceModule.eRfBlankingMode.Full:
                        if (OutputChannel == eOutputChannel.High)
                        {
                            Reg.RfControl.Field(RfControlBF.OutputChannel).Value = 0x08;
                        }
                        else
                        {
                            Reg.RfControl.Field(RfControlBF.OutputChannel).Value = 0x01;
                            Reg.RfAtten.Field(RfAttenBF.ATT3X).Value = 31;
                        }
                        break;
                }
            }
            else
            {
                // Output on: the channel is marked pending so UpdateRegValues_OutputChannel, which
                // runs later in the same UpdateRegValues pass, selects the path.
                SetPropertyChangePending(ModulatorPropertyChanged.OutputChannel);
            }
        }

        /// <summary>
        /// Enum values are written as raw field codes, so the enums must match the register
        /// encoding.
        /// </summary>
        private void UpdateRegValues_RfBlanking()
        {
            Reg.RfUtility.Field(RfUtilityBF.RfBlankMode).Value = (int)RfBlankingMode;
            Reg.RfUtility.Field(RfUtilityBF.RfBlankTrigSource).Value = (int)RfBlankingTriggerSource;
            Reg.RfUtility.Field(RfUtilityBF.RFBlankEnhance).Value = RFBlankEnhance;
        }


        /// <summary>
        /// Asserts a software trigger to toggle RF blanking.
        /// Also sets the RF Blanking Mode to use software trigger.
        /// </summary>
        public void SoftTriggerRfBlanking()
        {
            // Also updates the property, which marks the trigger source pending for the next
            // UpdateRegValues.
            RfBlankingTriggerSource = SourceModule.eRfBlankingTriggerSource.SoftTrigger;
            Reg.RfUtility.Field(RfUtilityBF.RfBlankTrigSource).Value = (int)RfBlankingTriggerSource;
            // Flips the soft trigger bit with an immediate write: |v - 1| turns 1 into 0 and 0
            // into 1, so each call toggles.
            Reg.RfUtility.Field(RfUtilityBF.RfBlankSoftTrigger).Write(Math.Abs(Reg.RfUtility.Field(RfUtilityBF.RfBlankSoftTrigger).Value - 1));
            Reg.RfUtility.Field(RfUtilityBF.RFBlankEnhance).Value = RFBlankEnhance;
        }
        /// <summary>
        /// Only acts when output is enabled: high uses channel field 0x07 with the ATT3X latch at
        /// 31, low uses 0x08.
        /// </summary>
        private void UpdateRegValues_OutputChannel()
        {
            if (!OutputEnabled)
            {
                return;
            }
            //If the output is enabled switch to the correct path depending on the power requested.
            if (OutputChannel == eOutputChannel.High)
            {
                Reg.RfControl.Field(RfControlBF.OutputChannel).Value = 0x07;
                Reg.RfAtten.Field(RfAttenBF.ATT3X).Value = 31;
            }
            else
            {
                Reg.RfControl.Field(RfControlBF.OutputChannel).Value = 0x08;
            }
        }

        /// <summary>
        /// Offsets are looked up by the band of the IQ-map compensation frequency, which may be the
        /// LO or RF frequency.
        /// </summary>
        private void UpdateRegValues_CalOffsets()
        {
            Int32 hardwareBandNumber = GetBandInformation(IQMapCompensationFrequency, SourceModule.PowerLevel).HardwareBandNumber;

            if (UseIQMapCalOffsetCorrection)
            {
                // The calibration result replaces the array, and ApplyIQOffsetDAC reads indices 0
                // to 3, so it must have at least four entries.
                mDCOffsetDacSettings
                = Cal.IqMapCal.QueryDifferentialOffset(hardwareBandNumber, IQMapCompensationFrequency);
            }
            else
            {
                for (int i = 0; i < 4; i++)
                {
                    // Without IQ map correction all four offset DACs get the fixed code 0x7800.
                    mDCOffsetDacSettings[i] = 0x7800;
                }
            }

            mOffsetRegNeedApply = true;
        }
        int DACCount = 6;
        private void ApplyRfAtten(Boolean forceApply)
        {

        }

        private void ApplyIQOffsetDAC(Boolean forceApply)
        {
            // Skipped unless new offsets were computed or the apply is forced.
            if (!mOffsetRegNeedApply && !forceApply)
            {
                return;
            }
            WriteDacControlReg(eIQControlDac.DAC_C, mDCOffsetDacSettings[0]);
            WriteDacControlReg(eIQControlDac.DAC_D, mDCOffsetDacSettings[1]);
            WriteDacControlReg(eIQControlDac.DAC_G, mDCOffsetDacSettings[2]);
            WriteDacControlReg(eIQControlDac.DAC_H, mDCOffsetDacSettings[3]);

            mOffsetRegNeedApply = false;
        }

        /// <summary>
        /// used during calibration of each modulator (or a single modulator if driver is restarted)
        /// </summary>

        public void AutoSetCommonModeVoltage()
        {
            if (mAutoSetCMVolDone == true) return;

            Int32 QCmDacValue = 0;
            Double QCmExpected = 0.0;
            // both IQ are set to the same value
            switch (ModulatorType)
            {
                case SourceModule.eModulatorType.Hitite:
                    QCmDacValue = 30902;
                    QCmExpected = 0.46;
                    break;
                case SourceModule.eModulatorType.ADI:
                    QCmDacValue = 30797;  //chinese value is 30680
                    QCmExpected = 0.5;
                    break;
                default:
                    throw new Exception("Wrong modulator type ");
            }
            // Each loop stops after at most 2001 passes, keeping the last code even if the target
            // was not reached.
            Int32 loops = 0;
            Double diff;
            while (true)
            {
                loops++;
                // Written directly, bypassing WriteDacControlReg, so the cache is updated only
                // once the final code is chosen.
                Int32 cmCommand = 0x200000 | QCmDacValue; //Add ATB select A
                Reg.DacControl.Write(cmCommand);
                // For example with target 0.46 and a reading of 0.47, diff is +0.01, so the code
                // goes up by 10; a reading below the target lowers it.
                diff = SrcABus.Measure(SourceSlugABusNode.Q_CM_B.ToString(), 800, 10, 0, 2)[0] - QCmExpected; //for MD_360i & 300i model use the I channel measurement value for both I and Q output channel;
                if (Math.Abs(diff) < .0001 || loops > 2000)
                {
                    WriteDacControlReg(eIQControlDac.DAC_A, QCmDacValue);
                    break;
                }
                if (diff < 0.0)
                {
                    QCmDacValue = (QCmDacValue - 10);
                }
                else
                {
                    QCmDacValue = (QCmDacValue + 10);
                }
            }
            // I is set to the file value
            Int32 ICmDacValue;

            //get the starting value
            //UxA cal file does not have good value. For UxA hardware, I-autotrim to get q start. For P3E, I is digital, so just start at Q
            ICmDacValue = QCmDacValue;

            loops = 0;
            while (true)
            {
                loops++;
                Int32 cmCommand = 0x210000 //Add ATB select control register
                    | ICmDacValue;
                Reg.DacControl.Write(cmCommand);
                // each board has its own CM ABUS node.
                diff = SrcABus.ReadABusNode(SourceSlugABusNode.I_CM_B, 5) - QCmExpected;
                if (Math.Abs(diff) < .0001 || loops > 2000)
                {
                    WriteDacControlReg(eIQControlDac.DAC_B, ICmDacValue);
                    break;
                }
                if (diff < 0.0)
                {
                    ICmDacValue -= 10;
                }
                else
                {
                    ICmDacValue += 10;
                }
            }
            // Marks the trim done so later power updates skip it.
            mAutoSetCMVolDone = true;
        }
        #endregion

        #region Save and Recall

        /// <summary>
        /// Holds only the API properties; attenuators, LOFrequency and RFBlankEnhance are not
        /// included.
        /// </summary>
        public class ModulatorSubModuleState
        {
            public eOutputChannel OutputChannel;
            public Double Frequency;
            public Int32 LockBand;
            public Int32 LockSoftwareBand;
            public Boolean OutputEnabled;
            public SourceModule.eRfBlankingMode RfBlankingMode;
            public SourceModule.eRfBlankingTriggerSource RfBlankingTriggerSource;
            public Boolean UseVcoTuning;
            public Boolean EnableLOPllBWSelection;
            public Boolean EnableHmc833RefSelection;
            public Boolean IQModulationOn;
            public Boolean UseIQMapCalOffsetCorrection;
        }

        /// <summary>
        /// Save the board configuration that is mapped to API properties.
        /// </summary>
        public void Save()
        {
            // Overwrites the single backup each time, so only the latest Save can be recalled.
            if (BackupState == null)
            {
                BackupState = new ModulatorSubModuleState();
            }
            BackupState.OutputChannel = OutputChannel;
            BackupState.Frequency = Frequency;
            BackupState.LockBand = LockBand;
            BackupState.LockSoftwareBand = LockSoftwareBand;
            BackupState.OutputEnabled = OutputEnabled;
            BackupState.RfBlankingMode = RfBlankingMode;
            BackupState.RfBlankingTriggerSource = RfBlankingTriggerSource;
            BackupState.UseVcoTuning = UseVcoTuning;
            BackupState.EnableLOPllBWSelection = EnableLOPllBWSelection;
            BackupState.EnableHmc833RefSelection = EnableHmc833RefSelection;
            BackupState.IQModulationOn = IQModulationOn;
            BackupState.UseIQMapCalOffsetCorrection = UseIQMapCalOffsetCorrection;
        }

        /// <summary>
        /// Recall a saved board configuration.
        /// </summary>
        public void Recall()
        {
            if (BackupState == null)
            {
                return;
            }
            // Values go back through the setters, so they are clipped, marked pending, and subject
            // to the calibration checks; for example UseVcoTuning true is not restored if tuning
            // calibration has become invalid.
            OutputChannel = BackupState.OutputChannel;
            Frequency = BackupState.Frequency;
            LockBand = BackupState.LockBand;
            LockSoftwareBand = BackupState.LockSoftwareBand;
            OutputEnabled = BackupState.OutputEnabled;
            RfBlankingMode = BackupState.RfBlankingMode;
            RfBlankingTriggerSource = BackupState.RfBlankingTriggerSource;
            UseVcoTuning = BackupState.UseVcoTuning;
            EnableLOPllBWSelection = BackupState.EnableLOPllBWSelection;
            EnableHmc833RefSelection = BackupState.EnableHmc833RefSelection;
            IQModulationOn = BackupState.IQModulationOn;
            UseIQMapCalOffsetCorrection = BackupState.UseIQMapCalOffsetCorrection;
        }

        /// <summary>
        /// These wrappers cast the private flag enum to the uint mask the base class tracks.
        /// </summary>
        private Boolean SetIfPropertyChanged<T>(ref T memberVar, T newValue, ModulatorPropertyChanged bit)
        {
            return base.SetIfPropertyChanged<T>(ref memberVar, newValue, (uint)bit);
        }

        private void SetPropertyChangePending(ModulatorPropertyChanged bit)
        {
            SetPropertyChangePending((uint)bit);
        }

        private void ClearPropertyChangePending(ModulatorPropertyChanged bit)
        {
            ClearPropertyChangePending((uint)bit);
        }

        private Boolean PropertyChangePending(ModulatorPropertyChanged bit)
        {
            return PropertyChangePending((uint)bit);
        }

        #endregion
    }
}
