/*
 * Runs a source module made of three submodules: a baseband generator (BBG), a modulator and an
 * RFIO board, all sharing one register map. FinishConstruction wires up latches, boards, triggers,
 * calibration and the modulation catalog once, and marks the module constructed even if a step
 * throws. Settings reach hardware in stages. ResetProperties and SyncPropertiesWithSubModules copy
 * parent values into the submodules. UpdateRegValues turns pending change flags into register
 * values, parent first and then each submodule. Apply and ApplyRegValuesToHw write those values
 * out. Dispose stops the generator, releases the licensing singletons and turns the LEDs off.
 */
using System;
using System.Collections.Generic;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.BBG;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Modulator;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Source;
using Agilent.MimeVia.ModuleDriver.TRxModule.Common;
using Agilent.MimeVia.ModuleDriver.TRxModule.Source.Modulation;
using Agilent.ModularInstruments;
using Agilent.ModularInstruments.Core.Board;
using Agilent.ModularInstruments.Core.Flash;
using Agilent.ModularInstruments.Core.License;
using Agilent.ModularInstruments.Core.Module;
using Agilent.ModularInstruments.Core.Register;
using Agilent.ModularInstruments.Core.Utility;
using Agilent.ModularInstruments.Source;
using Agilent.ModularInstruments.Trigger;
using Agilent.ModularInstruments.Core.Settings;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Source
{

    /// <summary>
    /// Source module driver. Inherits from the <see cref="AbstractCoreModule"/> base class.
    /// </summary>
    public partial class SourceModule : CommonParentModule, IArbSequence, IModule, IInstrument, ISource, IModuleService, IImpairments
    {
        /// <summary>
        /// Guarded by IsFinishedConstruction, so the body runs at most once per instance. The
        /// register map is finished first because every later step reads fields from Reg.
        /// </summary>
        public override void FinishConstruction()
        {
            if (!IsFinishedConstruction)
            {
                try
                {
                    Reg.FinishConstruction();

                    // Each software latch field is passed to AddSoftwareLatchAccess one at a time.
                    // A latch that is left out of this list is never handed to the base class.
                    AddSoftwareLatchAccess(m_UseTemperatureCorrectionSoftwareLatch);
                    AddSoftwareLatchAccess(m_RfChannelLockSoftwareLatch);

                    AddSoftwareLatchAccess(m_UseVCOTuningCorrectionSoftwareLatch);
                    AddSoftwareLatchAccess(m_EnableCalFilterSoftwareLatch);

                    // BBG properties
                    AddSoftwareLatchAccess(m_LockBandSoftwareLatch);
                    AddSoftwareLatchAccess(m_LockSoftwareBandSoftwareLatch);
                    AddSoftwareLatchAccess(m_ReadCurrentUnlockedBandSoftwareLatch);
                    AddSoftwareLatchAccess(m_ReadCurrentUnlockedSoftwareBandSoftwareLatch);
                    AddSoftwareLatchAccess(m_UseRfResponseCorrectionSoftwareLatch);
                    AddSoftwareLatchAccess(m_UseRfGainCorrectionSoftwareLatch);
                    AddSoftwareLatchAccess(m_UseRfCalTablesSoftwareLatch);
                    AddSoftwareLatchAccess(m_UseFixtureLossCorrectionSoftwareLatch);
                    AddSoftwareLatchAccess(m_UseIfCorrectionSoftwareLatch);
                    AddSoftwareLatchAccess(m_UseOnly1TapIqMapCalSoftwareLatch);
                    AddSoftwareLatchAccess(m_UseResidualErrorCorrectionSoftwareLatch);
                    AddSoftwareLatchAccess(m_HoldCalFilterSoftwareLatch);
                    AddSoftwareLatchAccess(m_UseIQMapCalOffsetCorrectionSoftwareLatch);
                    AddSoftwareLatchAccess(m_IQDriveLevel_nmdBSoftwareLatch);
                    AddSoftwareLatchAccess(m_UseCalDiskFileSoftwareLatch);
                    AddSoftwareLatchAccess(m_EnableLOPllBWSelectionSoftwareLatch);
                    AddSoftwareLatchAccess(m_EnableHmc833RefSelectionSoftwareLatch);

                    AddSoftwareLatchAccess(m_Use128TapsFilterSoftwareLatch);
                    AddSoftwareLatchAccess(m_resetTransceiverSoftwareLatch);
                    AddSoftwareLatchAccess(m_HDLoopBackInitSoftwareLatch);
                    AddSoftwareLatchAccess(m_HDLoopBackSoftwareLatch);
                    AddSoftwareLatchAccess(m_DumpLatchValuesSoftwareLatch);
                    AddSoftwareLatchAccess(m_DebugSourceTempLatch);
                    AddSoftwareLatchAccess(m_OnlySelecetCalDataEnabledLatch);
                    AddSoftwareLatchAccess(m_IsFacotoryPresentLatch);

                    AddSoftwareLatchAccess(m_OptimizeForIM3SoftwareLatch);

                    AddSoftwareLatchAccess(m_SyncRef10SoftwareLatch);

                    AddSoftwareLatchAccess(m_RfBlankEnhanceSoftwareLatch);

                    AddSoftwareLatchAccess(m_DisableMixerChannelSoftwareLatch);

                    // The arguments line up position by position with CreateAllBoards' parameters:
                    // JTAG enable, flash error, slug flash error, slug flash command register,
                    // slug flash lock register and carrier register 75.
                    PostRegCreationInit(
                        Reg.Control.Field(ControlBF_BBG.JtagEnable),
                        Reg.Error.Field(ErrorBF_BBG.FlashError),
                        Reg.Error.Field(ErrorBF_BBG.SlugFlashError),
                        Reg.SlugFlashCmd,
                        Reg.SlugFlashLock,
                        Reg.GetRegForCarrier(75));

                    // CoreEvents and ABus are built here, after the register map, because both
                    // take the module or its registers at construction.
                    CoreEvents = new SourceEvents(this);

                    // The A-bus takes field 0 of plug-in register 6 together with the whole
                    // register.
                    ABus = new SourceABus(this, Reg.GetRegForPlugIn(6).Field(0), Reg.GetRegForPlugIn(6));

                    // Triggers must exist before AnyPropertyChangePending is read, since that
                    // getter iterates over every entry in Triggers.
                    CreateTriggers();

                    mModulator.FinishConstruction();

                    FileSystem = CreateBasicFileSystem();
                    // One SourceCal instance is stored in both SourceCalibrationModel and
                    // CalModel, so both names refer to the same calibration object.
                    var sourceCalibrationModel = new SourceCal(this, TRxConfiguration);
                    SourceCalibrationModel = sourceCalibrationModel;
                    CalModel = sourceCalibrationModel;

                    // The catalog reads SecureSettings and LicenseProxy, so those must already be
                    // set when this runs.
                    CreateModulationCatalog();

                    // The RFIO submodule finishes first. ResetParentProperties can then take the
                    // default output port from RFIO.HWRFIO. If that is null it falls back to
                    // PortNone.
                    m_rfioSubModule.FinishConstruction();
                    ResetParentProperties();
                    m_BBG.FinishConstruction();
                    m_rfioSubModule.PostSetSourceModule(this);

                    // Both front-panel LEDs are lit once construction steps have run.
                    SetFrontPanelLed(LedColors.Both);
                }
                finally
                {
                    // pretend it worked: to avoid exceptions in destructor
                    IsFinishedConstruction = true;
                }
            }
        }

        /// <summary>
        /// The license model name is left empty when SecureSettings is null, and both catalogs are
        /// still created with it. In that case the method returns before setting sample rate or
        /// memory and before creating mLicenseMonitor, which Dispose tolerates by null-checking it.
        /// </summary>
        internal void CreateModulationCatalog()
        {
            string licenseModelName = "";
            if (SecureSettings != null)
                licenseModelName = SecureSettings.LicenseModelName;

                WaveformLicenseCatalog = WaveformPackCatalog.GetInstance(LicenseProxy, licenseModelName);
            ModulationCatalog = new Catalog(ErrorLog, licenseModelName);

            if (SecureSettings == null)
                return;

            ModulationCatalog.MaxSampleRate = (SecureSettings as TransceiverSecureSettings).MaxSourceSampleRate;
            int maxMemoryForWaveFormStorageMB = (SecureSettings as TransceiverSecureSettings).MaxSampleMemoryMB;
            // Only an exact 512 MB sample memory selects M40. Any other size, such as 256 or 1024,
            // selects M20.
            if (maxMemoryForWaveFormStorageMB == 512)
                ModulationCatalog.MemoryAllocation = MemorySizeOption.M40;
            else
                ModulationCatalog.MemoryAllocation = MemorySizeOption.M20;

            // The license monitor is created last, after the catalog's rate and memory limits are
            // set.
            mLicenseMonitor = new WaveformLicenseMonitor(this);
        }

        /// <summary>
        /// Builds seven triggers in fixed order. Core0 and Core1 are analog triggers built with the
        /// 4e-9 argument; Core2 to Core6 are card-to-card triggers. Each gets its own
        /// supported-source list and the shared TriggerSourceToSelect mapping.
        /// </summary>
        protected override void CreateTriggers()
        {
            Triggers = new ICoreTrigger[]
                           {
                               new AnalogTrigger(
                                   LogicalTrigger.Core0,
                                   4e-9,
                                   this,
                                   TriggerSupportedSources(LogicalTrigger.Core0),
                                   TriggerSourceToSelect),

                               new AnalogTrigger(
                                   LogicalTrigger.Core1,
                                   4e-9,
                                   this,
                                   TriggerSupportedSources(LogicalTrigger.Core1),
                                   TriggerSourceToSelect),

                               new CardToCardTrigger(
                                   LogicalTrigger.Core2,
                                   this,
                                   TriggerSupportedSources(LogicalTrigger.Core2),
                                   TriggerSourceToSelect),

                               new CardToCardTrigger(
                                   LogicalTrigger.Core3,
                                   this,
                                   TriggerSupportedSources(LogicalTrigger.Core3),
                                   TriggerSourceToSelect),

                               new CardToCardTrigger(
                                   LogicalTrigger.Core4,
                                   this,
                                   TriggerSupportedSources(LogicalTrigger.Core4),
                                   TriggerSourceToSelect),

                               new CardToCardTrigger(
                                   LogicalTrigger.Core5,
                                   this,
                                   TriggerSupportedSources(LogicalTrigger.Core5),
                                   TriggerSourceToSelect),

                               new CardToCardTrigger(
                                   LogicalTrigger.Core6,
                                   this,
                                   TriggerSupportedSources(LogicalTrigger.Core6),
                                   TriggerSourceToSelect),
                           };

            // TriggerResources holds the same seven objects in the same order, so index i in
            // either array refers to the same trigger instance.
            TriggerResources = new ICoreTrigger[]
                                   {
                                       Triggers[0],
                                       Triggers[1],
                                       Triggers[2],
                                       Triggers[3],
                                       Triggers[4],
                                       Triggers[5],
                                       Triggers[6],
                           };
        }

        /// <summary>
        /// Reads the Status register of the CommonModule to determine what boards are present
        /// </summary>
        private void GetBoardsInfo()
        {
            // The status register is read fresh before its SlugPresent field is tested.
            Reg.Status.Read();

            // When the slug is present, LoadRegPresents is commanded with 1 before the modulator's
            // RfStatus is read. RFIO presence is then taken from that register. ModulatorType is
            // not set on this branch.
            if (Reg.Status.Field(StatusBF_BBG.SlugPresent).Value == 1)
            {
                IsModulatorBoardPresent = true;
                Reg.Command.Field(Agilent.ModularInstruments.Core.Module.CommandBF.LoadRegPresents).Write(1);

                Modulator.Reg.RfStatus.Read();
                IsRfioBoardPresent = ((Modulator.Reg.RfStatus.Field(RfEventBF.RfioPresent).Value == 1) ? true : false);
            }
            else
            {
                // With no slug, both boards are reported absent and the modulator type is forced
                // to None.
                IsModulatorBoardPresent = false;
                IsRfioBoardPresent = false;
                ModulatorType = eModulatorType.None;
            }
        }

        private void GetModulatorType()
        {
            // Only bit 0 of board option flag word 1 matters. For example, flags 0x3 give Hitite
            // and 0x2 give ADI.
            if((GetBoardOptionFlags(1) & 0x1) != 0)
                ModulatorType = eModulatorType.Hitite;
            else
                ModulatorType = eModulatorType.ADI;
        }

        public override ModuleErrors ValidateModule(ModuleErrors throwExceptionOn)
        {
            // Validation is delegated to the base class with the XSGModule device ID.
            return base.ValidateModule(ModuleNameDeviceID.XSGModule, throwExceptionOn);
        }

        public override ModuleErrors ValidateFpgaSource(
                string sourceFile, 
                ModuleErrors        throwExceptionOn)
        {
            // Reports no errors for any source file and any throwExceptionOn value.
            return ModuleErrors.None;
        }

        protected override List<FlashFileInfo> CreateCarrierFlashFileInfo()
        {
            // The base carrier entries are kept, and one extra global-type entry is appended after
            // them.
            List<FlashFileInfo> fileInfoList = base.CreateCarrierFlashFileInfo();

            //
            // Support older boards using the PNA4VXarea
            //
            var info = new FlashFileInfo(5, FlashFileType.Global, 0x82, 0, 0x00008000);
            fileInfoList.Add(info);

            return fileInfoList;
        }

        protected override ISecureSettings CreateSecureSettings()
        {
            // Secure settings come from the shared transceiver factory rather than the base
            // implementation.
            return TransceiverSecureSettings.CommonTransceiverSecureSettings();
        }

        protected override ILicenseProxy CreateLicenseProxy()
        {
            // Any exception from the shared license proxy falls back to the base class's proxy.
            // Dispose later releases the singleton only when the shared proxy type was obtained.
            try
            {
                return Agilent.ModularInstruments.Core.License.LicenseProxy.GetInstance();
            }
            catch (Exception)
            {
                return base.CreateLicenseProxy();
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Managed cleanup runs only when disposing is true. base.Dispose is called in both
            // cases.
            if (disposing)
            {
                // Cleanup Object Models
                BBG.Stop();

                // After the BBG is stopped, the source attenuators are set to maximum before
                // licensing and LED teardown.
                SetSourceAttsToMaximum();

                if (mLicenseMonitor != null)
                {
                    // The monitor is disposed and the field nulled, so a second Dispose skips it.
                    mLicenseMonitor.Dispose();
                    mLicenseMonitor = null;
                }

                try
                {
                    // A failure while clearing the catalog is swallowed so the remaining cleanup
                    // still runs.
                    ModulationCatalog.Clear();
                }
                catch
                {
                }

                // ... and this is only here until we limit the Catalog class's lifetime to one module instance
                if (WaveformLicenseCatalog != null)
                {
                    // The shared waveform pack catalog is released only if this module obtained an
                    // instance in CreateModulationCatalog.
                    WaveformPackCatalog.ReleaseInstance();
                }

                try
                {
                    // Turn OFF LEDs on shutdown
                    Reg.Control.Field(ControlBF_BBG.LedRed).Value = 0;
                    // Both LED bits are staged as 0 and then forced to hardware with Apply(true).
                    // Register failures are ignored.
                    Reg.Control.Field(ControlBF_BBG.LedGreen).Value = 0;
                    Reg.Control.Apply(true);
                }
                catch
                {
                }

                // Only the shared LicenseProxy singleton is released. A base-provided proxy from
                // the fallback path is left alone.
                if (LicenseProxy is LicenseProxy)
                {
                    try
                    {
                        Agilent.ModularInstruments.Core.License.LicenseProxy.ReleaseInstance();
                        LicenseProxy = null;
                    }
                    catch
                    {
                    }
                }
            }
            base.Dispose(disposing);
        }

        public ICommonBoard GetBoard(SourceModule.SourceSubModules SubModule)
        {
            // The submodule enum value is used directly as the board index.
            return GetBoard((int)SubModule);
        }

        public override void CreateAllBoards(IBitField PlugInJtagEnable, IBitField FlashError, IBitField RfFlashError,
                                             Reg32T<SlugFlashCmdBF> RfFlashCmdReg, Reg32 RfFlashLockReg, Reg32 RfFlashSpiAddreg)
        {
            // The BBG board receives only the flash error bit and the SPI address register. The
            // other board arguments are passed as null.
            mEntries[(int)SourceModule.SourceSubModules.BBG].Board = m_BBG.CreateBoard(
                null, FlashError, null, null, RfFlashSpiAddreg);

            // Hold the HW reset on the FPGA
            Reg.Control.Field(ControlBF_BBG.RfFpgaHardReset).Write(1);

            // Wait 200ms
            HiPerfTimer.BusyWait(0.200);
            
            mEntries[(int)SourceModule.SourceSubModules.Modulator].Board = mModulator.CreateBoard(
                PlugInJtagEnable, RfFlashError, RfFlashCmdReg, RfFlashLockReg, RfFlashSpiAddreg);

            // TRxConfiguration depends on the modulator hardware and on whether the RFIO has four
            // full-duplex ports. It then selects the minimum FPGA versions below.
            TRxConfiguration = mModulator.HWModulator.GetTRxConfig(m_rfioSubModule.Has4FullDuplexPorts);

            // Both board infos are cast to WbuBoardInfo to receive their minimum FPGA version from
            // the configuration-specific reader.
            FpgaMinimumVersionReader fpgaReader = FpgaMinimumVersionReader.Instance(TRxConfiguration);
            ((WbuBoardInfo)mEntries[(int)SourceModule.SourceSubModules.BBG].Board.BoardInfo).MinimumFpgaVersion = fpgaReader.BBG_MinimumVersion;
            ((WbuBoardInfo)mEntries[(int)SourceModule.SourceSubModules.Modulator].Board.BoardInfo).MinimumFpgaVersion = fpgaReader.Modulator_MinimumVersion;
        }

        protected override BoardCarrier CreateBoardCarrier(IBitField flashError)
        {
            // No carrier board object is created through this hook; boards come from
            // CreateAllBoards instead.
            return null;
        }
        
        protected override BoardPlugIn CreateBoardPlugIn(
                IBitField            plugInJtagEnable, 
                IBitField            flashError, 
                Reg32T<SlugFlashCmdBF> flashCmdReg, 
                Reg32                flashLockReg)
        {
            // No plug-in board object is created through this hook either.
            return null;
        }

        public Transceiver TransceiverModule
        {
            get
            {
                // Reading this property with no associated transceiver throws instead of returning
                // null.
                if(m_associatedTransceiver == null)
                    throw new Exception("No Traceiver Module");

                return m_associatedTransceiver;
            }
        }

        #region IInstrument Members

        /// <summary>
        /// Validate settings.
        /// </summary> 
        public override void Validate()
        {
            // Each submodule is validated only when it reports NeedValidate, in the order BBG,
            // modulator, RFIO.
            if (m_BBG.NeedValidate)
                m_BBG.Validate();

            if (mModulator.NeedValidate)
                mModulator.Validate();

            if (m_rfioSubModule.NeedValidate)
                m_rfioSubModule.Validate();
        }

        /// <summary>
        /// Determine if any property changes are pending to be applied to the module.
        /// </summary>
        public override bool AnyPropertyChangePending
        {
            get
            {
                // The result is the OR of the base flags, the A-bus, all three submodules and
                // every trigger.
                bool anyChangePending = base.AnyPropertyChangePending ||
                    ABus.AnyPropertyChangePending ||
                    m_BBG.AnyPropertyChangePending || 
                    mModulator.AnyPropertyChangePending ||
                    m_rfioSubModule.AnyPropertyChangePending ;

                foreach (ICoreTrigger iCoreTrigger in Triggers)
                {
                    // Using |= reads every trigger's flag even after one is already true.
                    anyChangePending |= iCoreTrigger.AnyPropertyChangePending;
                }


                return anyChangePending;
            }
        }

        /// <summary>
        /// Get a logical or of the AnyDirty methods.
        /// </summary>
        public override bool AnyRegSettingsDirty
        {
            get
            {
                // Only the three submodules are consulted here; the A-bus and common registers
                // have their own dirty checks in ApplyRegValuesToHw.
                return m_BBG.AnyRegSettingsDirty ||
                    mModulator.AnyRegSettingsDirty ||
                    m_rfioSubModule.AnyRegSettingsDirty ;
            }
        }
        /// <summary>
        /// Update the hardware settings. 
        /// <param name="ForceApply">If true, all hardware settings will be recalculated, otherwise, only
        /// those settings flaged as dirty are updated</param>
        /// </summary>
        public override void UpdateRegValues(bool ForceApply)
        {
            // ForceApply marks every property pending, so each PropertyChangePending test below
            // sees a change.
            if(ForceApply)
                SetPropertyChangePending(PropertyChanged.All);

            // The A-bus is updated before common properties and before any submodule.
            if(ABus.AnyPropertyChangePending | ForceApply)
                ABus.UpdateRegValues(ForceApply);

            // handle source specific properties

            if (AnyPropertyChangePending_CommonProperties | ForceApply)
                UpdateRegValues_CommomProperties(ForceApply);

            // Fixture loss is recomputed after a port or frequency change, or when the loss table
            // was modified, but only while UseFixtureLossCorrection is on.
            if (PropertyChangePending(PropertyChanged.RF_OutputPort | PropertyChanged.Frequency) ||
                mFixtureLoss.Modified)
            {
                if (UseFixtureLossCorrection)
                    UpdateFixtureLoss();
            }

            // Power-level settings are recalculated for power, correction, RMS or Ucap changes.
            // This is skipped entirely while RfChannelLock is true, and it runs before the
            // submodules update their registers.
            if (PropertyChangePending(PropertyChanged.RfSourcePowerLevel | PropertyChanged.FrequencyCorrection |
                                 PropertyChanged.ResidualErrorCorrection| PropertyChanged.RMS_Modulation| PropertyChanged.Ucap))
                if (!RfChannelLock) // when RF chain is locked, don't apply power level related settings
                    UpdatePowerLevelSettings();


            if (m_BBG.AnyPropertyChangePending | ForceApply)
                m_BBG.UpdateRegValues(ForceApply);

            if (mModulator.AnyPropertyChangePending | ForceApply)
                mModulator.UpdateRegValues(ForceApply);

            // Because && binds looser than |, this reads as IsRfioBoardPresent && (pending |
            // ForceApply). Without an RFIO board, the RFIO registers are not updated even on a
            // forced apply.
            if ((IsRfioBoardPresent && m_rfioSubModule.AnyPropertyChangePending | ForceApply))
                m_rfioSubModule.UpdateRegValues(ForceApply);

            // Pending flags are cleared only after every stage has run, so each stage above saw
            // the same set of changes.
            ClearPropertyChangePending(PropertyChanged.All);

            // The IQ drive override lasts for a single update pass.
            mIQDriveOverride = false;
        }

        /// <summary>
        /// Reset the object model back to its default state.
        /// </summary>
        public override void ResetProperties()
        {
            // Order matters: parent defaults first, then submodule defaults, then the parent
            // values are pushed down to overwrite the submodules.
            ResetParentProperties();
            ResetSubmoduleProperties();
            SyncPropertiesWithSubModules();
        }

        private void ResetParentProperties()
        {
            // Marks everything pending so the next UpdateRegValues recomputes all registers from
            // these defaults.
            SetPropertyChangePending(PropertyChanged.All);
            ResetCommonProperties();

            // Defaults: 1 GHz with the LO at the same frequency, power at -100, output disabled
            // and IQ modulation on.
            m_Frequency = 1.0e9;
            m_LOFrequency = m_Frequency;
            mSettingPowerLevel = -100.0;
            mIQModulationOn = true;
            m_OutputEnabled = false;
            if ((RFIO == null) || (RFIO.HWRFIO == null))
                m_PortOut = Boards.Rfio.RFIOPort.PortNone;
            else
                m_PortOut = RFIO.HWRFIO.DefaultSrcPort;
            m_RfBlankingMode = eRfBlankingMode.None;
            m_RfBlankingTriggerSource = eRfBlankingTriggerSource.C2S_USER2;
            mRmsModulation = 1;

            m_iqDriveLevel = 0;

            m_Use128TapsFilter = false;

            // A lock band of -1 is the reset state for both hardware and software band locks.
            m_lockBand = -1;
            m_lockSoftwareBand = -1;
            m_useRfResponseCorrection = true;
            m_useRfGainCorrection = true;
            m_useRfCalTables = true;
            m_useIfCorrection = true;
            m_useOnly1TapIqMapCal = false;
            m_useResidualErrorCorrection = true;
            m_useTemperatureCorrection = true;
            m_useVCOTuningCorrection = true;
            m_enableCalFilter = true;
            m_holdCalFilter = false;
            m_useIQMapCalOffsetCorrection = true;

            m_rfChannelLock = false;

            m_useFixtureLossCorrection = false;

            m_useCalDiskFile = false;

            m_EnableLOPllBWSelection = false;
            m_EnableHmc833RefSelection = false;

            m_OnlySelecetCalData = false;

            m_RfBlankEnhance = 0;

            StartPlaybackOn10MHzClock = false;

            ARBStateOn = false;
            ModulationStateOn = false;

            DisableC25MixerChannel = false;
        }

        private void ResetSubmoduleProperties()
        {
            m_BBG.ResetProperties();
            mModulator.ResetProperties();
            // RFIO defaults are reset only when the RFIO board was detected.
            if (IsRfioBoardPresent)
            {
                m_rfioSubModule.ResetProperties();
            }
        }

        /// <summary>
        /// Copies each listed parent property onto the submodule that uses it. Frequency goes to
        /// both the modulator and BBG, and the IQ-map offset correction goes to both as well.
        /// Properties not listed here are not pushed by this method.
        /// </summary>
        public void SyncPropertiesWithSubModules()
        {
            // Frequency related properties are being set by the LO and BBG modules independently
            // however they need to stay in sync since they will both be used to generate an interpolator
            // input frequency based on desired RF frequency and IFNonlinearity.
            Modulator.Frequency = Frequency;
            BBG.Frequency = Frequency;

            Modulator.IQModulationOn = IQModulationOn;
            BBG.IQModulationOn = IQModulationOn;

            Modulator.OutputEnabled = OutputEnabled;
            RFIO.PortOutEnabled = OutputEnabled;
            RFIO.PortOut = PortOut;

            Modulator.RfBlankingMode = RfBlankingMode;
            Modulator.RfBlankingTriggerSource = RfBlankingTriggerSource;


            // BB module prop synchronization
            BBG.RmsModulation = RmsModulation;
            // The parent's IQDriveLevel_nmdB value is assigned to the BBG's IQDriveLevel_mdB
            // property.
            BBG.IQDriveLevel_mdB = IQDriveLevel_nmdB;
            BBG.Use128TapsFilter = Use128TapsFilter;

            Modulator.LockBand = LockBand;
            Modulator.LockSoftwareBand = LockSoftwareBand;

            BBG.UseRfOutputCorrections = UseRfResponseCorrection;

            BBG.UseIFCorrection = UseIfCorrection;
            BBG.UseOnly1TapIqMapCal = UseOnly1TapIqMapCal;
            BBG.UseResidualErrorCorrections = UseResidualErrorCorrection;
            Modulator.UseVcoTuning = UseVCOTuningCorrection;
            BBG.EnableCalFilter = EnableCalFilter;
            BBG.HoldCalFilter = HoldCalFilter;
            BBG.UseIQMapCalOffsetCorrection = UseIQMapCalOffsetCorrection;
            Modulator.UseIQMapCalOffsetCorrection = UseIQMapCalOffsetCorrection;

            Modulator.mEnableLOPllBWSelection = EnableLOPllBWSelection;
            Modulator.EnableHmc833RefSelection = EnableHmc833RefSelection;

        }

        /// <summary>
        /// Reset hardware CSR's to their default value. 
        /// </summary>
        public override void ResetDefaultRegValues()
        {
            // The common and carrier registers are reset first, then the LED bits are staged as
            // green on and red off without an immediate write.
            ResetCommonRegs();
            ResetCommonCarrierRegs();

            Reg.Control.Field(ControlBF_BBG.LedRed).Value = 0;
            Reg.Control.Field(ControlBF_BBG.LedGreen).Value = 1;

            m_BBG.ResetDefaultRegValues();
            mModulator.ResetDefaultRegValues();
            // As with property reset, RFIO registers are reset only when that board is present.
            if (IsRfioBoardPresent)
            {
                m_rfioSubModule.ResetDefaultRegValues();
            }
        }
        /// <summary>
        /// Applies all dirty parazmeters to the module, and applies any dirty 
        /// hardware regsiter settings to hardware.
        /// </summary>
        /// <param name="forceApply">If true, hardware registers will be recalaculated, even if their setting hasn't changed.</param>
        public override void Apply(bool forceApply)
        {
            // Disable LateApply during capture 
            if (IsRecording == false)
                EnableLateApply = true;
            else
                EnableLateApply = false;

            // The base apply runs before the BBG's own Apply.
            base.Apply(forceApply);

            m_BBG.Apply(forceApply);

            // Late apply for submodule registers should be enabled

            if (EnableLateApply)
                LateApplyRegValues(forceApply);
        }

        private void LateApplyRegValues(bool forceApply)
        {
            // Late apply runs in the order BBG, modulator, RFIO, with no board-presence check.
            m_BBG.LateApplyRegValues(forceApply);
            mModulator.LateApplyRegValues(forceApply);

            m_rfioSubModule.LateApplyRegValues(forceApply);
        }

        /// <summary>
        /// Applies hardware registers settings to hardware if they are marked as dirty.
        /// </summary>
        /// <param name="ForceApply">Recalculcate all hardware settings.</param>
        public override void ApplyRegValuesToHw(bool ForceApply)
        {
            // A debug software trigger fires on entry and another on exit, bracketing all hardware
            // writes.
            SoftwareTriggerIfPropertySet(DebugTrigger.ApplyRegValuesToHw);

            if (ABus.AnyRegSettingsDirty)
                ABus.ApplyRegValuesToHw(ForceApply);

            // While recording, peer forwarding stays enabled from before the modulator write until
            // after the module's own registers are written.
            if (IsRecording == true)
                RecordingDriver.EnablePeerForwarding();

            // The modulator and RFIO are called unconditionally, unlike the A-bus and common
            // registers, which are gated on their dirty flags.
            mModulator.ApplyRegValuesToHw(ForceApply);

            m_rfioSubModule.ApplyRegValuesToHw(ForceApply);

            if (AnyRegSettingsDirty_Common)
                ApplyRegValuesToHw_CommonOnly(ForceApply);

            // The module's own register set is written last, through the active driver.
            ApplyRegValuesToHw(ActiveDriver, Reg, ForceApply);

            if (IsRecording == true)
                RecordingDriver.DisablePeerForwarding();

            SoftwareTriggerIfPropertySet(DebugTrigger.ApplyRegValuesToHw_Exit);
        }

        #endregion

        #region IModuleServices Members

        /// <summary>
        /// Get a long integer attribute.
        /// </summary>
        /// <param name="Name">The name oh the string attribute.</param>
        /// <returns>The long integer attribute value.</returns>
        public virtual long GetAttributeLong(string Name)
        {
            // Every name throws; no long attribute is supported.
            throw new NotImplementedException("GetAttributeLong not implemented");
        }

        /// <summary>
        /// Get a double attribute.
        /// </summary>
        /// <param name="Name">The name oh the string attribute.</param>
        /// <returns>The double integer attribute value.</returns>
        public virtual double GetAttributeDouble(string Name)
        {
            // Every name throws; no double attribute is supported.
            throw new NotImplementedException("GetAttributeDouble not implemented");
        }

        #endregion

        #region Submodule Properties

        /// <summary>
        /// Get the object model for the Baseband Generator submodule
        /// </summary>
        public BBG_SubModule BBG
        {
            get { return m_BBG; }
        }

        /// <summary>
        /// Get the object model for the Modulator submodule
        /// </summary>
        public ModulatorSubModule Modulator
        {
            get { return mModulator; }
        }

        /// <summary>
        /// Get the object model for the RFIO submodule.
        /// </summary>
        /// 
        public RFIO_SubModule RFIO
        {
            get { return m_rfioSubModule; }
        }

        #endregion

        public SourceCal SourceCalibrationModel { get; private set; }

        public new SourceReg Reg
        {
            // Hides the base Reg and returns the shared common register object cast to SourceReg.
            get { return (SourceReg)base.CommonReg; }
        }

        public SourceABus ABus
        {
            // The A-bus is stored in the base mABus field and cast back to SourceABus on each
            // read.
            get { return (SourceABus)mABus; }
            set { mABus = value; }
        }

        protected static TriggerSource[] TriggerSupportedSources(LogicalTrigger which)
        {
            // Core0 to Core6 map one-to-one onto the seven source arrays mTriggerSources1 to
            // mTriggerSources7. Any other logical trigger throws.
            switch (which)
            {
                case LogicalTrigger.Core0:
                    return mTriggerSources1;
                case LogicalTrigger.Core1:
                    return mTriggerSources2;
                case LogicalTrigger.Core2:
                    return mTriggerSources3;
                case LogicalTrigger.Core3:
                    return mTriggerSources4;
                case LogicalTrigger.Core4:
                    return mTriggerSources5;
                case LogicalTrigger.Core5:
                    return mTriggerSources6;
                case LogicalTrigger.Core6:
                    return mTriggerSources7;
                default:
                    throw new InternalApplicationException(
                        string.Format("Unsupported LogicalTriggers ({0})", which));
            }
        }

        protected static int TriggerSourceToSelect(TriggerSource source)
        {
            // Returns the hardware select code for a trigger source. For example, Ext1 gives 0,
            // Command gives 1 and Ext2 gives 16.
            switch (source)
            {
                case TriggerSource.Ext1:
                    return 0;
                case TriggerSource.Ext2:
                    return 16;
                case TriggerSource.AdvTrg:
                    return 17;
                case TriggerSource.Ext1Rising:
                    return 19;
                case TriggerSource.Ext2Rising:
                    return 20;
                case TriggerSource.Command:
                    return 1;
                case TriggerSource.Timer:
                    return 18;

                //
                // Cradle trigger lines
                //
                case TriggerSource.C2S_USER_TR1:
                    // Cradle lines are not numbered in sequence. TR1 to TR4 give 12 to 15, TR5 to
                    // TR8 give 8 to 11, and TR9 to TR12 give 4 to 7.
                    return 12;
                case TriggerSource.C2S_USER_TR2:
                    return 13;
                case TriggerSource.C2S_USER_TR3:
                    return 14;
                case TriggerSource.C2S_USER_TR4:
                    return 15;
                case TriggerSource.C2S_USER_TR5:
                    return 8;
                case TriggerSource.C2S_USER_TR6:
                    return 9;
                case TriggerSource.C2S_USER_TR7:
                    return 10;
                case TriggerSource.C2S_USER_TR8:
                    return 11;
                case TriggerSource.C2S_USER_TR9:
                    return 4;
                case TriggerSource.C2S_USER_TR10:
                    return 5;
                case TriggerSource.C2S_USER_TR11:
                    return 6;
                case TriggerSource.C2S_USER_TR12:
                    return 7;

                case TriggerSource.Ext3Rist:
                    return 3;

                case TriggerSource.RxTriggerEvent:
                    return 2;

                // Trigger groups 1 to 4 give codes 21 to 24.
                case TriggerSource.ExtTriggerGroup1:
                    return 21;
                case TriggerSource.ExtTriggerGroup2:
                    return 22;
                case TriggerSource.ExtTriggerGroup3:
                    return 23;
                case TriggerSource.ExtTriggerGroup4:
                    return 24;
                default:
                    // Any source without a case, including a valid enum value not listed above,
                    // throws instead of returning a code.
                    throw new InternalApplicationException(
                            string.Format(
                                "Unsupported TriggerSource ({0}), should have been detected in Validate()", source));
            }
        }
    }
}
