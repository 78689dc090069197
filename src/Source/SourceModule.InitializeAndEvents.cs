/*
 * Drives the source module and handles its hardware events. The constructor builds the BBG,
 * modulator and RFIO sub-modules, taking the RFIO and power-supply sub-modules from the parent
 * transceiver when there is one, and sets the power and RMS limits. Initialize runs a fixed order:
 * finish construction, reset and probe the carrier board, initialize the plug-in boards (which
 * ends by enabling events), sync properties, then Apply. SlugEventParser turns PLL status bits
 * into LO lock and unlock events and tracks a missing external reference through flags on the
 * transceiver. A 5 ms one-shot timer turns bursts of ALM0 alarms into one detected report and one
 * cleared report.
 */
using System;

using System.Timers;
using System.Threading;

using System.Collections.Generic;

using Agilent.ModularInstruments.Core.Events;
using Agilent.ModularInstruments.Core.Fpga;
using Agilent.ModularInstruments.Core.Module;
using Agilent.ModularInstruments.Core.Register;
using Agilent.ModularInstruments.Core.Utility;

using Reg = Agilent.ModularInstruments.Core.Register;

using Agilent.ModularInstruments.Source;
using Agilent.ModularInstruments.Source.Fpgas;
using Agilent.CalTest.ModuleCommon.Data;
using Agilent.MimeVia.ModuleDriver.TRxModule.Source.Modulation;

using Agilent.MimeVia.ModuleDriver.TRxModule.Common;
using System.Data;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.BBG;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.PowerSupply;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Modulator;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio;





namespace Agilent.MimeVia.ModuleDriver.TRxModule.Source
{
    
   
    /// <summary>
    /// This class is the driver of Source Module.
    /// </summary>
	public partial class SourceModule : CommonParentModule,
		IArbSequence, IImpairments
	{

        #region Fields

        /// <summary>
        /// The name of ARB waveform file for CW, also used as default source file.
        /// </summary>
        string mCWWaveformFile = "CWSignal_1v.txt";

        /// <summary>
        /// Starts as the CW file name, so before anything else has played it names the default CW
        /// waveform.
        /// </summary>
        string mLastPlayedReferenceName = "CWSignal_1v.txt";

        /// <summary>
        /// The referfence name for the debug marker test to indicate the last playback.
        /// </summary>
        string mMarkerCWReferencePrefix = "_DEBUG_MARKER_CW_";

        string mLastMarkerCWReferenceName ="_DEBUG_MARKER_CW_" ;

        /// <summary>
        /// The modulation RMS setting.
        /// </summary>
        double mRmsModulation = 1.0;

        /// <summary>
        /// Flag which determines whether to enable modulation.
        /// </summary>
        bool mIQModulationOn = true;

        #endregion
       
        /// <summary>
        /// Keeps the arguments of the ALM0 event that opened the current alarm burst, so the
        /// cleared report carries the same arguments as the detected report.
        /// </summary>
        EventArgs ALM0EventArgs = new EventArgs();

        readonly AutoResetEvent mTriggerEvent = new AutoResetEvent(false);

        /// <summary>
        /// Each latch is registered under a name for SourceModule with a default value. Where a
        /// plain field sits beside a latch, it starts at that same default: -1 for the band locks,
        /// true for the correction switches.
        /// </summary>
        SoftwareLatchPropertyBacking m_LockBandSoftwareLatch = SoftwareLatchPropertyBacking.Register("LockBand", typeof(SourceModule), -1);
        int m_lockBand = -1;
        SoftwareLatchPropertyBacking m_LockSoftwareBandSoftwareLatch = SoftwareLatchPropertyBacking.Register("LockSoftwareBand", typeof(SourceModule), -1);
        int m_lockSoftwareBand = -1;
        SoftwareLatchPropertyBacking m_ReadCurrentUnlockedBandSoftwareLatch = SoftwareLatchPropertyBacking.Register("ReadCurrentUnlockedBand", typeof(SourceModule), -1);
        SoftwareLatchPropertyBacking m_ReadCurrentUnlockedSoftwareBandSoftwareLatch = SoftwareLatchPropertyBacking.Register("ReadCurrentUnlockedSoftwareBand", typeof(SourceModule), -1);
        SoftwareLatchPropertyBacking m_UseRfResponseCorrectionSoftwareLatch = SoftwareLatchPropertyBacking.Register("UseRfResponseCorrection", typeof(SourceModule), true);
        bool m_useRfResponseCorrection = true;
        SoftwareLatchPropertyBacking m_UseRfGainCorrectionSoftwareLatch = SoftwareLatchPropertyBacking.Register("UseRfGainCorrection", typeof(SourceModule), true);
        bool m_useRfGainCorrection = true;
        SoftwareLatchPropertyBacking m_UseRfCalTablesSoftwareLatch = SoftwareLatchPropertyBacking.Register("UseRfCalTables", typeof(SourceModule), true);
        bool m_useRfCalTables = true;
        SoftwareLatchPropertyBacking m_UseIfCorrectionSoftwareLatch = SoftwareLatchPropertyBacking.Register("UseIfCorrection", typeof(SourceModule), true);
        bool m_useIfCorrection = true;
        SoftwareLatchPropertyBacking m_UseOnly1TapIqMapCalSoftwareLatch = SoftwareLatchPropertyBacking.Register("UseOnly1TapIqMapCal", typeof(SourceModule), true);
        SoftwareLatchPropertyBacking m_UseResidualErrorCorrectionSoftwareLatch = SoftwareLatchPropertyBacking.Register("UseResidualErrorCorrection", typeof(SourceModule), true);
        bool m_useResidualErrorCorrection = true;
        SoftwareLatchPropertyBacking m_UseTemperatureCorrectionSoftwareLatch = SoftwareLatchPropertyBacking.Register("UseTemperatureCorrection", typeof(SourceModule), true);
        public bool m_useTemperatureCorrection = true;
        SoftwareLatchPropertyBacking m_UseVCOTuningCorrectionSoftwareLatch = SoftwareLatchPropertyBacking.Register("UseVCOTuningCorrection", typeof(SourceModule), true);
        bool m_useVCOTuningCorrection = true;
        SoftwareLatchPropertyBacking m_EnableCalFilterSoftwareLatch = SoftwareLatchPropertyBacking.Register("EnableCalFilter", typeof(SourceModule), true);
        bool m_enableCalFilter = true;
        SoftwareLatchPropertyBacking m_HoldCalFilterSoftwareLatch = SoftwareLatchPropertyBacking.Register("HoldCalFilter", typeof(SourceModule), false);
        SoftwareLatchPropertyBacking m_UseIQMapCalOffsetCorrectionSoftwareLatch = SoftwareLatchPropertyBacking.Register("UseIQMapCalOffsetCorrection", typeof(SourceModule), true);
        public bool m_useIQMapCalOffsetCorrection = true;
        SoftwareLatchPropertyBacking m_IQDriveLevel_nmdBSoftwareLatch = SoftwareLatchPropertyBacking.Register("IQDriveLevel_nmdB", typeof(SourceModule), 0);
        SoftwareLatchPropertyBacking m_RfChannelLockSoftwareLatch = SoftwareLatchPropertyBacking.Register("RfChannelLock", typeof(SourceModule), false);
        SoftwareLatchPropertyBacking m_UseFixtureLossCorrectionSoftwareLatch = SoftwareLatchPropertyBacking.Register("UseFixtureLossCorrection", typeof(SourceModule), true);
        public bool m_useFixtureLossCorrection = true;
        SoftwareLatchPropertyBacking m_UseCalDiskFileSoftwareLatch = SoftwareLatchPropertyBacking.Register("UseCalDiskFile", typeof(SourceModule), false);
        SoftwareLatchPropertyBacking m_EnableLOPllBWSelectionSoftwareLatch = SoftwareLatchPropertyBacking.Register("EnableLOPllBWSelection", typeof(SourceModule), false);
        SoftwareLatchPropertyBacking m_EnableHmc833RefSelectionSoftwareLatch = SoftwareLatchPropertyBacking.Register("EnableHmc833RefSelection", typeof(SourceModule), false);
        SoftwareLatchPropertyBacking m_resetTransceiverSoftwareLatch = SoftwareLatchPropertyBacking.Register("ResetTransceiver", typeof(SourceModule), 0);
        SoftwareLatchPropertyBacking m_Use128TapsFilterSoftwareLatch = SoftwareLatchPropertyBacking.Register("Use128TapsFilter", typeof(SourceModule), false);
        SoftwareLatchPropertyBacking m_HDLoopBackSoftwareLatch = SoftwareLatchPropertyBacking.Register("HDLoopBack", typeof(SourceModule), 0);
        SoftwareLatchPropertyBacking m_HDLoopBackInitSoftwareLatch = SoftwareLatchPropertyBacking.Register("HDLoopBackInit", typeof(SourceModule), 0);
        internal SoftwareLatchPropertyBacking m_DumpLatchValuesSoftwareLatch = SoftwareLatchPropertyBacking.Register("DumpLatchValues", typeof(SourceModule), 0);
        internal SoftwareLatchPropertyBacking m_DebugSourceTempLatch = SoftwareLatchPropertyBacking.Register("DebugSourceTemp", typeof(SourceModule), 0.0);
        /// <summary>
        /// Starts at 255, the same value as the FactoryPresent latch default on the next line.
        /// </summary>
        int m_IsFacotoryPresent = 255;
        internal SoftwareLatchPropertyBacking m_IsFacotoryPresentLatch = SoftwareLatchPropertyBacking.Register("FactoryPresent", typeof(SourceModule), 255);
        SoftwareLatchPropertyBacking m_EnableOverTemperatureReporting = SoftwareLatchPropertyBacking.Register("EnableOverTemperatureReporting", typeof(SourceModule), true);
        SoftwareLatchPropertyBacking m_OptimizeForIM3SoftwareLatch = SoftwareLatchPropertyBacking.Register("OptimizeForIM3", typeof(SourceModule), true);
        SoftwareLatchPropertyBacking m_SyncRef10SoftwareLatch = SoftwareLatchPropertyBacking.Register("SyncRef10", typeof(SourceModule), 0);
        SoftwareLatchPropertyBacking m_DisableMixerChannelSoftwareLatch = SoftwareLatchPropertyBacking.Register("DisableMixerChannel", typeof(SourceModule), false);
        SoftwareLatchPropertyBacking m_RfBlankEnhanceSoftwareLatch = SoftwareLatchPropertyBacking.Register("RfBlankEnhance", typeof(SourceModule), 0);

        /// <summary>
        /// Initialize the module.
        /// </summary>
        /// <param name="associatedTransceiver"> The parent transceiver module.</param>
        /// <param name="moduleName"> The module name.</param>
        /// <param name="deviceID"> The module device ID.</param>
        /// <param name="visaSession"> The Visa session.</param>
        /// <param name="regDriver"> The register driver.</param>
        /// <param name="options"> The options.</param>
		public SourceModule(Transceiver associatedTransceiver, string moduleName, int deviceID, Agilent.ModularInstruments.Common.IO.ISession visaSession, Agilent.ModularInstruments.Core.Register.IRegDriver regDriver, Dictionary<string, string> options)
			: base(3, moduleName, deviceID, visaSession, regDriver, options)
		{

            // A null transceiver means the module runs on its own. Below, that choice decides
            // whether the module registers itself and where its RFIO sub-module comes from.
            m_associatedTransceiver = associatedTransceiver;
			base.SelfTestManager.RootFolder = Transceiver.InternalFileRootFolder;

			if (m_associatedTransceiver != null)
			{
				IsWorkingAsFullModule = true;
				m_associatedTransceiver.Register(this);
			}
			else
			{
				IsWorkingAsFullModule = false;
			}

			// The register manager has to exist before the dirty bits are touched. The three
			// common register arrays are then marked not dirty before any initialization write.
			base.RegManager = new SourceReg(base.ModuleName, this);
			base.CommonReg.RegArrayPlugInDirtyBit.IsDirty = false;
			base.CommonReg.RegArrayPlugIn64DirtyBit.IsDirty = false;
			base.CommonReg.RegArrayCarrierDirtyBit.IsDirty = false;
			// One lock object is handed to both the modulator and the RFIO sub-modules, so their
			// work can be serialized on a single monitor. The BBG sub-module does not get it.
			SubLockObject = new Object();
			m_BBG = new BBG_SubModule(BBG_NAME, 0, this, options);
            mModulator = new ModulatorSubModule(MODULATOR_NAME, 0, this, SubLockObject, options);


			// A standalone module always creates its own RFIO sub-module. Under a transceiver it
			// reuses the transceiver's RFIO for this module and creates and registers a new one
			// only when none comes back.
			if (m_associatedTransceiver == null)
			{
				m_rfioSubModule = new RFIO_SubModule(RFIO_NAME, 0, this, SubLockObject, options);
			}
			else
			{
				m_rfioSubModule = m_associatedTransceiver.GetRfioModule(this);
				if (m_rfioSubModule == null)
				{
					m_rfioSubModule = new RFIO_SubModule(RFIO_NAME, 0, this,SubLockObject,options);
					m_associatedTransceiver.RegisterSubModule(m_rfioSubModule);
				}
			}
			// Let the RFIO module knows the SourceModule just created
			m_rfioSubModule.SetSourceModule(this);

			// A power-supply sub-module exists only through a transceiver. A null result is
			// tolerated and simply skipped.
			if (m_associatedTransceiver != null)
			{
				PowerSupplySubModule psSubModule = m_associatedTransceiver.GetPsModule(this);
				if (psSubModule != null)
				{
					psSubModule.SetSourceModule(this);
				}
			}

            // The entry slots are fixed: 0 is BBG, 1 is the modulator and 2 is RFIO, each with a
            // null board.
            mEntries[0] = new SubModuleEntry() { Name = BBG_NAME, Board = null, SubModule = m_BBG };
            mEntries[1] = new SubModuleEntry() { Name = MODULATOR_NAME, Board = null, SubModule = mModulator };
            mEntries[2] = new SubModuleEntry() { Name = RFIO_NAME, Board = null, SubModule = m_rfioSubModule };

            // Marks the module as not yet finished. Initialize calls FinishConstruction as its
            // first step.
            this.IsFinishedConstruction = false;


            // RMS modulation is limited to 0.1 to 1.0, and power level to -140 to 30 dBm.
            mLimitsRmsModulation = new PropertyLimits<double>(0.1, 1.0);
            mLimitsPowerLeveldBm = new PropertyLimits<double>(-140.0, 30.0);
			
			mFixtureLoss = new FixtureLossCollection();
            mSettingPowerLevel = mLimitsPowerLeveldBm.Minimum;
            mRmsIQDriveLevelOffset = 0;
            mRmsPowerLevelOffset = 0;
            mFixtureLossPowerLevelOffset = 0;
            // With the setting at its minimum and all offsets at zero, the actual level starts at
            // -140 + 0 - 0 = -140 dBm.
            mActualPowerLevel = mSettingPowerLevel + mRmsPowerLevelOffset - mFixtureLossPowerLevelOffset;
		}

    	/// <summary>
    	/// Writes the colour's enum value straight into the LedStatus field of the BBG control
    	/// register. LedStatusBitField returns this same field.
    	/// </summary>
    	public void SetFrontPanelLed(LedColors ledColor)
        {
            Reg.Control.Field(ControlBF_BBG.LedStatus).Write((Int32)ledColor);
        }

        /// <inheritdoc />
        public override string LicenseModelNumber
        {
			get
			{
                return base.SecureSettings.LicenseModelName;
			}
        }

        /// <inheritdoc />
        public override void Close()
        {
            // When the module belongs to a transceiver and this call did not come from it, the
            // close goes to the transceiver instead. The flag is true for the length of that call,
            // so a Close that comes back into this module during it skips the forwarding and
            // closes the module itself.
            if (!m_calledFromTransceiver && (m_associatedTransceiver != null))
            {
                m_calledFromTransceiver = true;
                m_associatedTransceiver.Close();
                m_calledFromTransceiver = false;
                return;
            }

            // isClosing makes any later Close a no-op. CalModel is dropped only after the base
            // close has run.
            if (!isClosing)
            {
                isClosing = true;
                base.Close();
                this.CalModel = null;
            }
        }

        /// <summary>
        /// Return the number of Boards in a module.
        /// </summary>
		public override int GetBoardCount()
		{
            return 2;
		}

        /// <summary>
        /// /* Create the various PXI sessions used by the module */
        /// </summary>
        override protected Agilent.ModularInstruments.Common.IO.ISession[] CreatePxiSessions(Agilent.ModularInstruments.Common.IO.ISession session)
        {
        	
			// A mock session fills all four slots with itself.
			if (session is Agilent.ModularInstruments.Common.IO.MockSession)
			{
				return new Agilent.ModularInstruments.Common.IO.ISession[] { session, session, session, session};
			}
            
            // Any other session must be a VisaSession, or the cast throws InvalidCastException.
            // Slot 0 keeps the original session, slot 1 is a new session set up for DMA read, slot
            // 2 shares slot 1, and slot 3 is a separate session set up for DMA write.
            Agilent.ModularInstruments.Common.IO.VisaSession visaSession = (Agilent.ModularInstruments.Common.IO.VisaSession)session;
            Agilent.ModularInstruments.Common.IO.ISession[] pxiSessions = new Agilent.ModularInstruments.Common.IO.ISession[] { session, null, null, null };

            pxiSessions[1] = visaSession.NewSession();
            SetVisaSessionDmaAttributes(pxiSessions[1], AbstractCoreModule.DMA.READ);

            pxiSessions[2] = pxiSessions[1];

            pxiSessions[3] = visaSession.NewSession();
            SetVisaSessionDmaAttributes(pxiSessions[3], AbstractCoreModule.DMA.WRITE);

            return pxiSessions;
        }

        /// <summary>
        /// Set LED to the desired value.
        /// </summary>
		protected override Agilent.ModularInstruments.Core.Register.IBitField LedStatusBitField
		{
			get
			{
				return Reg.Control.Field(ControlBF_BBG.LedStatus);
			}
		}		

        /// <summary>
        /// Perform the minimal initialization.
        /// </summary>
        public override void Initialize()
        {
			// The order matters. The carrier board is reset and probed before the plug-ins, whose
			// presence flags come from GetBoardsInfo. Events are enabled at the end of
			// InitializePluginBoards, and Apply runs last with events already live.
			FinishConstruction();
            InitializeCarrierBoard();
            InitializePluginBoards();
			SyncPropertiesWithSubModules();
            Apply();

            
           
        }

        public override void InitEvent()
        { 
           
               
            // The handlers are kept in fields so RemoveSlugEvent and RemoveCarrierEvent can detach
            // these same delegates. Plug-in registers 16 and 17 are the event dirty-bit and
            // event-status registers that SlugEventParser reads.
            slugEventHandler = new EventHandler(SlugEventParser);

            OverTempEventHandler = new EventHandler(OnOverTempEvent);
            ALM0EventHandler = new EventHandler(OnALM0Event);
            AddCarrierEvent();
            AddSlugEvent();
            Modulator.InitEvent(Reg.GetRegForPlugIn(16), Reg.GetRegForPlugIn(17));       

        }

        public override void AddSlugEvent()
        {
            
            // Subscribes first, then clears any User1 event already latched before enabling it, so
            // an earlier event does not reach the new handler.
            SourceEvents BbgPlugInEvents = BBG.CoreEvents as SourceEvents;

            BbgPlugInEvents.S2C_User1 += slugEventHandler;
            Modulator.InitEvent(Reg.GetRegForPlugIn(16), Reg.GetRegForPlugIn(17));
            BBG.ClearEvent((int)PlugInEventBits.User1Event);
            BbgPlugInEvents.EnableEvent((int)PlugInEventBits.User1Event);

        }
       

        /// <summary>
        /// Undoes AddSlugEvent: unsubscribe, clear the pending User1 event, disable it, then
        /// disable the modulator's events on registers 16 and 17.
        /// </summary>
        public override void RemoveSlugEvent()
        {
           
            SourceEvents BbgPlugInEvents = BBG.CoreEvents as SourceEvents;
            BbgPlugInEvents.S2C_User1 -= slugEventHandler;
            BBG.ClearEvent((int)PlugInEventBits.User1Event);
            BbgPlugInEvents.DisableEvent((int)PlugInEventBits.User1Event);
            Modulator.DisableEvent(Reg.GetRegForPlugIn(16), Reg.GetRegForPlugIn(17));
        }

        public override void SlugEventParser(object sender, EventArgs args)
        {
            // Every handler that locks TransceiverModule.HandlingSlugEvent runs one at a time, so
            // lock flags and the external-reference flag are updated in sequence.
            lock (TransceiverModule.HandlingSlugEvent)
            {
                // Plug-in register 16 holds the event dirty bits, 17 the event status source and
                // 15 the live PLL status.
                Reg32 EventDirtyBitReg = Reg.GetRegForPlugIn(16);
                Reg32 PLLEventStatusReg = Reg.GetRegForPlugIn(17);
                Reg32 PLL_StatusReg = Reg.GetRegForPlugIn(15);

                // Refreshes the modulator's plug-in register copies from hardware before the three
                // reads below.
                Modulator.Reg.UpdatePlugInRegistersFromHw();

                int pllstatus = PLL_StatusReg.Read();
                int whichEvent = EventDirtyBitReg.Read();
                int EventStatusSrc = PLLEventStatusReg.Read();
                // 0xFF is written back only after the read has captured the pending bits. The
                // event bits used below are those both pending and set in the status source.
                EventDirtyBitReg.Write(0xFF);
                int EventStatus = (whichEvent & EventStatusSrc);
                // 0x8 watches only LO2; 0xC watches both LO bits. In the PLL status, bit 0x4 is
                // LO1 unlocked and bit 0x8 is LO2 unlocked.
                int HMC_LO2_PLL_LOCK_UNLOCK = 0x00000008;
                int HMC_PLL_LOCK_UNLOCK = 0x0000000C;

                bool optionalHMC = false;
                int optionalEventMask = HMC_PLL_LOCK_UNLOCK;

                // LO2-only handling applies when EnableHmc833RefSelection is on and the frequency
                // is a whole multiple of 5 MHz. For example, 1.0e9 % 5e6 is 0, so only the LO2 bit
                // is watched; 1.0001e9 leaves a remainder, so both bits are watched.
                if (this.EnableHmc833RefSelection && (Frequency % 5.0E6 == 0.0))
                {
                    optionalHMC    = true;
                    optionalEventMask = HMC_LO2_PLL_LOCK_UNLOCK;
                }

                // Events without any watched PLL bit end here. The dirty bits have already been
                // written.
                if ((EventStatus & optionalEventMask) == 0)
                {
                    return;
                }

                bool lo1UnlockStatus = ((pllstatus & 0x00000004) != 0);
                bool lo2UnlockStatus = ((pllstatus & 0x00000008) != 0);
                

                // In this mode only LO2's status bit decides the result. It is reported through
                // the Lo1Lock and Lo1Unlock slug events and stored on Vco2. LO1 and the external
                // reference are not checked.
                if (optionalHMC)
                {   
                    /* first time sequencing:
                     * (1) lo2 unlocks,
                     * (2) LO2 does several internal unlocks
                     * (3) lo2 locks
                     * hence instead of monitoring the bit all the time
                     * read LO2_PLL_STATUS = UNLOCK prevent from possible
                     * endless event firings.
                    */
                    if ((EventStatus & HMC_LO2_PLL_LOCK_UNLOCK) != 0)
                    {
                        if ((pllstatus & 0x00000008) == 0)
                        {
                            Modulator.RaiseSlugEvent(AbstractCommonSlug.SlugEventBits.Lo1Lock);
                            Modulator.VCOCntrl.Vco2.UnLocked = false;
                        }
                        else
                        {
                            Modulator.RaiseSlugEvent(AbstractCommonSlug.SlugEventBits.Lo1Unlock);
                            Modulator.VCOCntrl.Vco2.UnLocked = true;
                        }
                    }
                }
                else
                {
                    // Lock is reported only when both LO status bits are clear. Either bit set
                    // reports an unlock.
                    if ((EventStatus & HMC_PLL_LOCK_UNLOCK) != 0)
                    {
                        TransceiverModule.AddLogIntoFile(string.Format(
                            "Event coming from Source Module, whichEvent = {0}, bit3Status = {1}, bit4Status = {2}",
                            EventStatus, lo1UnlockStatus, lo2UnlockStatus));
                        
                        if (!lo1UnlockStatus && !lo2UnlockStatus)
                        {
                            Modulator.RaiseSlugEvent(AbstractCommonSlug.SlugEventBits.Lo1Lock);
                            
                            // Recovery happens only on the transition: the flag must be set and
                            // the bus check must now pass. The flag is cleared and ExtRefRecover
                            // raised before the transceiver re-initializes hardware.
                            if (TransceiverModule.ExtRefMissingFlag && TransceiverModule.CheckExtRefABusStatus())
                            {
                                TransceiverModule.ExtRefMissingFlag = false;
                                TransceiverModule.AddLogIntoFile("ExtRefMissing is set to false in Source Module");
                                Modulator.RaiseSlugEvent(AbstractCommonSlug.SlugEventBits.ExtRefRecover);
                                TransceiverModule.InitHardwareAfterExtRefRecover();
                            }

                            // Both VCO unlock flags are cleared together on a full lock.
                            Modulator.VCOCntrl.Vco1.UnLocked = false;
                            Modulator.VCOCntrl.Vco2.UnLocked = false;
                            TransceiverModule.AddLogIntoFile("Set Source LO1 and LO2 unlock = false");
                        }
                        else
                        {
                            Modulator.RaiseSlugEvent(AbstractCommonSlug.SlugEventBits.Lo1Unlock);

                            // The missing flag is set only once, so ExtRefMissing is raised a
                            // single time until a later lock with the bus check passing clears it.
                            if (!TransceiverModule.ExtRefMissingFlag && !TransceiverModule.CheckExtRefABusStatus())
                            {
                                TransceiverModule.ExtRefMissingFlag = true;
                                TransceiverModule.AddLogIntoFile("ExtRefMissing is set to true in Source Module");
                                Modulator.RaiseSlugEvent(AbstractCommonSlug.SlugEventBits.ExtRefMissing);
                            }
                        
                            // Only the VCO whose status bit is set is marked unlocked. The other
                            // VCO's flag keeps its previous value.
                            if (lo1UnlockStatus)
                            {
                                Modulator.VCOCntrl.Vco1.UnLocked = true;
                                TransceiverModule.AddLogIntoFile("Set Source LO1 unlock = true");
                            }

                            if (lo2UnlockStatus)
                            {
                                Modulator.VCOCntrl.Vco2.UnLocked = true;
                                TransceiverModule.AddLogIntoFile("Set Source LO2 unlock = true");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Also attaches the empty debug handlers, so the three temperature report events always
        /// have a subscriber. Each carrier event is cleared before it is enabled.
        /// </summary>
        public void AddCarrierEvent()
        {
            ((SourceEvents)this.CoreEvents).OverTemp += OverTempEventHandler;
            ((SourceEvents)this.CoreEvents).ALM0 += ALM0EventHandler;

            TemperatureOverDetectedReportHandler += new EventHandler(DebugTemperatureOverReport);
            TemperatureAlarmDetectedReportHandler += new EventHandler(DebugTemperatureAlarmReport);
            TemperatureAlarmClearedReportHandler += new EventHandler(DebugTemperatureAlarmClearReport);

            BBG.ClearEvent((int)CarrierEventBits.AlarmEvent);
            ((SourceEvents)this.CoreEvents).EnableEvent((int)CarrierEventBits.AlarmEvent);
            
            BBG.ClearEvent((int)CarrierEventBits.OverTempEvent);
            ((SourceEvents)this.CoreEvents).EnableEvent((int)CarrierEventBits.OverTempEvent);
        }

        public void RemoveCarrierEvent()
        {
            ((SourceEvents)this.CoreEvents).OverTemp -= OverTempEventHandler;
            ((SourceEvents)this.CoreEvents).ALM0 -= ALM0EventHandler;

            // Removing a new delegate works because delegates with the same target and method
            // compare equal, so the instances added in AddCarrierEvent are detached.
            TemperatureOverDetectedReportHandler -= new EventHandler(DebugTemperatureOverReport);
            TemperatureAlarmDetectedReportHandler -= new EventHandler(DebugTemperatureAlarmReport);
            TemperatureAlarmClearedReportHandler -= new EventHandler(DebugTemperatureAlarmClearReport);

            BBG.ClearEvent((int)CarrierEventBits.AlarmEvent);
            ((SourceEvents)this.CoreEvents).DisableEvent((int)CarrierEventBits.AlarmEvent);
            
            BBG.ClearEvent((int)CarrierEventBits.OverTempEvent);
            ((SourceEvents)this.CoreEvents).DisableEvent((int)CarrierEventBits.OverTempEvent);
        }

        /// <summary>
        /// Forwards the over-temperature event to the report handler when one is attached.
        /// </summary>
        void OnOverTempEvent(object sender, EventArgs args)
        {
            if (TemperatureOverDetectedReportHandler != null)
            {
                TemperatureOverDetectedReportHandler(sender, args);
            }
        }
        /// <summary>
        /// Only the first ALM0 of a burst starts the timer and reports detection. Every event,
        /// including that first one, increments the count, so the count is 1 right after the first
        /// event.
        /// </summary>
        void OnALM0Event(object sender, EventArgs args)
        {
            if (!AlrmEventing)
            {
                if (TempAlrm == null)
                {
                    // The timer is created once on first use. With AutoReset false, each Start
                    // gives exactly one tick 5 ms later.
                    TempAlrm = new System.Timers.Timer(5);
                    TempAlrm.Elapsed += new ElapsedEventHandler(TimerCheckTempAlrmEvent);
                    TempAlrm.AutoReset = false;
                }
                this.ALM0EventArgs = args;
                TempAlrm.Enabled = true;
                TempAlrm.Start();
                AlrmEventing = true;
                alrmEventCnt = 0;
                if (TemperatureAlarmDetectedReportHandler != null)
                {
                    TemperatureAlarmDetectedReportHandler(sender, args);
                }
            }
            alrmEventCnt++;
        }

        /// <summary>
        /// Any alarms since the last tick reset the count and re-arm the timer for another 5 ms;
        /// only a quiet period ends the burst. Example: one ALM0 at t=0 leaves the count at 1; the
        /// tick at 5 ms sees 1 and re-arms; the tick at 10 ms sees 0 and reports cleared with the
        /// stored arguments.
        /// </summary>
        private void TimerCheckTempAlrmEvent(object sender, ElapsedEventArgs e)
        {
            if (alrmEventCnt > 0)
            {
                alrmEventCnt = 0;
                TempAlrm.Start();
            }
            else
            {
                TempAlrm.Enabled = false;
                TempAlrm.Stop();
                AlrmEventing = false;
                if (TemperatureAlarmClearedReportHandler != null)
                {
                    TemperatureAlarmClearedReportHandler(sender, ALM0EventArgs);
                }
            }
        }

        /// <summary>
        /// These three empty handlers give the report events a default subscriber.
        /// </summary>
        void DebugTemperatureOverReport(object sender, EventArgs args)
        {
        }
        void DebugTemperatureAlarmReport(object sender, EventArgs args)
        {
        }
        void DebugTemperatureAlarmClearReport(object sender, EventArgs args)
        {
        }

        /// <summary>
        /// After the external reference returns, the modulator hardware is initialized again and
        /// the properties re-synced before Apply is called with true.
        /// </summary>
        public void InitHardwareAfterExtRefRecover()
        {
            TransceiverModule.AddLogIntoFile("Init Source After Ext Ref Recover");
            Modulator.InitializeHardware();
            SyncPropertiesWithSubModules();
            Apply(true);
        }

        /// <summary>
        /// Initialize the hardware slugs based on the action requested
        /// Get the Source module board information and set the power up state for all source boards
        /// </summary>
		public void InitializeCarrierBoard()
		{
            /* Clear hardware frames only on the initial ResetHardware
            */
            this.CommonReg.Command.Field(CommandBF.ClearFrames).Write(1);

			((Agilent.ModularInstruments.Core.Events.AbstractCoreEvents)this.CommonEvents).EnableSubscribedEvents();
            // The modulator type is read before the BBG hardware is initialized.
            GetModulatorType();
            m_BBG.InitializeHardware();
			
			// The RF FPGA hard-reset field is held at 0 for 1 ms and then set to 1. The 200 ms
			// wait comes before GetBoardsInfo reads which boards are present.
			Reg.Control.Field(ControlBF_BBG.RfFpgaHardReset).Write(0);
			Agilent.ModularInstruments.Core.Utility.HiPerfTimer.BusyWait(0.001);

			Reg.Control.Field(ControlBF_BBG.RfFpgaHardReset).Write(1);
			Agilent.ModularInstruments.Core.Utility.HiPerfTimer.BusyWait(0.200);

			GetBoardsInfo();
			
			if (IsModulatorBoardPresent)
			{
				//Writing init data at DacICntrl and DacQCntrl for dac control
        	    m_BBG.Reg.DacICntrl.Write(0x1CC);
        	    m_BBG.Reg.DacQCntrl.Write(0x1CC);
			}
			
			// RFIO bit fields are also updated in simulation, where no RFIO board is reported.
			if ((IsRfioBoardPresent) || (IsSimulated))
			{
				m_rfioSubModule.SrcReg.UpdateBitField(this);
			}
		}
        /// <summary>
        /// Initialize Plugin boards
        /// </summary>
        public void InitializePluginBoards()
        {
			// Each plug-in is initialized only if present, but InitEvent below runs either way.
			if (IsModulatorBoardPresent) mModulator.InitializeHardware();

        	if (IsRfioBoardPresent)
        	{
        		m_rfioSubModule.InitializeHardware();
        	}

            //Need to enable events after plugins are initialized
            /* Enable Events */
            InitEvent();
        }

		public override System.Type ModuleEventType
		{
			get
			{
				return typeof(SourceModuleEvent);
			}
		}

		 // Convert the provided software based events into hardware based events
		protected override EventBF ModuleEventToBF(Agilent.ModularInstruments.ModuleEvent value)
		{
			// Twelve source events map one-to-one onto hardware event bit fields. Any other value
			// falls back to the base mapping.
			switch ((SourceModuleEvent)value)
			{
				case SourceModuleEvent.SyncTrig:
					return EventBF.Trig;
				case SourceModuleEvent.SyncRun:
					return EventBF.Run;
				case SourceModuleEvent.SyncIdle:
					return EventBF.Idle;
				case SourceModuleEvent.Sync:
					return EventBF.Sync;
				case SourceModuleEvent.Stop:
					return EventBF.Stop;
				case SourceModuleEvent.Pause:
					return EventBF.Pause;
				case SourceModuleEvent.Arm:
					return EventBF.Arm;
				case SourceModuleEvent.BbgUser0:
					return EventBF.BbgUser0;
				case SourceModuleEvent.BbgUser1:
					return EventBF.BbgUser1;
				case SourceModuleEvent.Stall:
					return EventBF.Stall;
				case SourceModuleEvent.FeldStat:
					return EventBF.FeldStat;
				case SourceModuleEvent.AecStall:
					return EventBF.AecStall;
				default:
					return base.ModuleEventToBF(value);
			}
		}

        /// <summary>
        /// A fixed capability description listing the IModule and ISource interfaces.
        /// </summary>
        public override string InstrumentCapability
        {
            get { return "<InstrumentCapability> <General>  <Supported>   <Interface>IModule</Interface>   <Interface>ISource</Interface>  </Supported> </General></InstrumentCapability>"; }
        }

        #region IMPAIRMENT_PROPERTY
        /// <summary>
        /// Impairment limits: IQ offset ±25 %, IQ gain error ±1 dB and quadrature skew ±10 degrees.
        /// </summary>
        internal PropertyLimits<Double> mLimits_IMPAIRMENT_IQ_OFFSET_Percentage = new PropertyLimits<Double>(-25.0, 25.0);
        internal PropertyLimits<Double> mLimits_IMPAIRMENT_IQ_GAIN_ERROR_dB = new PropertyLimits<Double>(-1.0, 1.0);
        internal PropertyLimits<Double> mLimits_IMPAIRMENT_IQ_QUAD_SKEW_Degree = new PropertyLimits<Double>(-10.0, 10.0);
        #endregion
        readonly Impairments mImpairments = new Impairments();
	}
}
