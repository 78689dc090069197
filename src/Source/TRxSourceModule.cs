/*
 * Drives the source half of a transceiver module. It builds the module's small persistent file
 * system: a file in simulation, flash on hardware. It hooks a write-notifying hardware simulation
 * onto mock sessions and turns a requested power level into attenuator and IQ drive settings.
 * Power setup runs RFIO first, then the modulator, then an optional IM3 rebalance, and ends by
 * clamping the IQ drive level. Self tests share mTriggerCount, mTriggerEvent and mSelfTestLog:
 * triggers are configured, OnTriggerDetected is wired to count edges, the test waits, and a
 * finally block unwires the handlers. Half-duplex loopback helpers unlock registers, set RF paths
 * and attenuations, apply them and relock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

using Agilent.ModularInstruments.AWGinator;
using Agilent.ModularInstruments.Core;
using Agilent.ModularInstruments.Core.Events;
using Agilent.ModularInstruments.Core.FileSystem;
using Agilent.ModularInstruments.Core.Flash;
using Agilent.ModularInstruments.Core.LoadFileSystem;
using Agilent.ModularInstruments.Core.Module;
using Agilent.ModularInstruments.Core.Register;
using Agilent.ModularInstruments.Core.Test;
using Agilent.ModularInstruments.Core.Utility;
using Agilent.ModularInstruments.Infrastructure.Logging;
using Agilent.ModularInstruments.M9214.MoonstoneAPI;
using Agilent.ModularInstruments.Source.FirmwareDownload;
using Agilent.ModularInstruments.Source.M8190.Spectral_correction;
using Agilent.ModularInstruments.Trigger;
using Agilent.MimeVia.Common.DriverDiagnostics;
using Agilent.MimeVia.Common.Enumeration;
using Agilent.MimeVia.ModuleDriver.Interfaces.Common;
using Agilent.MimeVia.ModuleDriver.Interfaces.Cost;
using Agilent.MimeVia.ModuleDriver.Interfaces.Diagnostics;
using Agilent.MimeVia.ModuleDriver.Interfaces.Instruments;
using Agilent.MimeVia.ModuleDriver.Interfaces.Threshold;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Modulator;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio;
using Agilent.MimeVia.ModuleDriver.TRxModule.Common;
using Agilent.MimeVia.ModuleDriver.TRxModule.Source.Modulation;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Source
{
    public partial class SourceModule :
        CommonParentModule, IArbSequence
    {
        #region construction/destruction ---------------------------------------
        /// <summary>
        /// Builds the store for a BasicFileSystem sized 4063232. In simulation it uses a basic.bin
        /// file under the user's ApplicationData\Agilent\Simple folder, opened OpenOrCreate so
        /// earlier contents survive restarts. On hardware it uses separate read and write
        /// FlashStreams over Board0's flash, both given the same 96 and 31 arguments.
        /// </summary>
        private IFileSystem CreateBasicFileSystem()
        {
            Stream readStream;
            Stream writeStream;
            if (IsSimulated)
            {
                var appDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                var folder = Path.Combine(appDataFolder, @"Agilent\Simple");
                // CreateDirectory does nothing when the folder already exists, so this step can
                // run on every call.
                Directory.CreateDirectory(folder);
                var fileName = "basic.bin";
                var file = Path.Combine(folder, fileName);
                // The chained assignment makes readStream and writeStream the same FileStream
                // object.
                readStream = 
                writeStream = new FileStream(file, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
            }
            else
            {
#pragma warning disable CS0618 // Type or member is obsolete
                readStream = new FlashStream(GetBoard(CommonBoardIndex.Board0).Flash, 96, 31, FileAccess.Read);
                writeStream = new FlashStream(GetBoard(CommonBoardIndex.Board0).Flash, 96, 31, FileAccess.Write);
#pragma warning restore CS0618 // Type or member is obsolete
            }
            return new BasicFileSystem(readStream, writeStream, 4063232);
        }
        /// <summary>
        /// Installs SourceHardwareSimulation only on a MockSession whose WriteNotify is still null,
        /// so a second call keeps the simulation already hooked up; any other session type is left
        /// alone.
        /// </summary>
        protected override void SetupHardwareSimulation(Agilent.ModularInstruments.Common.IO.ISession visaSession)
        {
            if (visaSession is Agilent.ModularInstruments.Common.IO.MockSession)
            {
                var MockViSession = (Agilent.ModularInstruments.Common.IO.MockSession)visaSession;
                if (MockViSession.WriteNotify == null)
                {
                    mHardwareSimulation = new SourceHardwareSimulation(MockViSession);
                    // Hooking WriteNotify lets the simulation see the writes made through this
                    // mock session.
                    MockViSession.WriteNotify = mHardwareSimulation.WriteNotify;
                }
            }
        }

        #endregion

        #region AWG setting ---------------------------------------
        /// <summary>
        /// Turns mSettingPowerLevel into hardware settings. It reserves headroom for the
        /// modulation's RMS loss and the cal-filter offset, rounded up to whole dB as
        /// mRmsPowerLevelOffset, and subtracts fixture loss. RFIO and the modulator then pick paths
        /// and attenuations, an optional IM3 step rebalances them, and the result sets
        /// IQDriveLevel_nmdB. It also fills ActualPowerLevel.
        /// </summary>
        private void UpdatePowerLevelSettings()
        {
            // Without late apply, the attenuators go to maximum before the new settings are
            // computed and applied.
            if (!EnableLateApply)
            {
                SetSourceAttsToMaximum();
            }
            double rmsPowerLossDrive = 0.0;
            // Only sub-unity RMS modulation with IQ modulation on gives a loss. For example,
            // mRmsModulation 0.5 gives 20·log10(0.5) ≈ -6.02 dB, while 1.0 or more leaves 0.
            if (mIQModulationOn && (mRmsModulation < 1.0))
            {
                rmsPowerLossDrive = 20.0 * Math.Log10(mRmsModulation);
            }   
            
            double tempIQOffset = 0.0;
            // IQOffsetForCoeScale is refreshed by the Frequency setter from the hardware band's
            // reserved drive level.
            if (BBG.EnableCalFilter)
            {
                tempIQOffset = IQOffsetForCoeScale;
            }

            //Restrict max total power to 0dBfs
            if ((rmsPowerLossDrive + tempIQOffset) >= MAX_RMSIQDRIVEOFFSET)
            {
                // When the combined loss already reaches the limit, no power offset is added and
                // the IQ drive offset is just the modulation loss.
                mRmsPowerLevelOffset = 0.0;
                mRmsIQDriveLevelOffset = rmsPowerLossDrive;
            }
            else
            {
                // Math.Ceiling keeps the power offset in whole dB and at least as large as the gap
                // to the limit. For example, a sum 1.4 dB below MAX_RMSIQDRIVEOFFSET gives an
                // offset of 2, and the IQ drive offset becomes the loss plus 2.
                mRmsPowerLevelOffset = Math.Ceiling((MAX_RMSIQDRIVEOFFSET) - (rmsPowerLossDrive+ tempIQOffset));
                mRmsIQDriveLevelOffset = rmsPowerLossDrive + mRmsPowerLevelOffset;
            }

            double fixturelossPowerLevelOffset;
            if (UseFixtureLossCorrection)
            {
                double offset = 0.0;
                // A frequency for which GetOffset returns false contributes no fixture-loss
                // correction.
                if (mFixtureLoss.GetOffset(m_Frequency, out offset))
                {
                    fixturelossPowerLevelOffset = offset;
                }
                else
                {
                    fixturelossPowerLevelOffset = 0.0;
                }
            }
            else
            {
                fixturelossPowerLevelOffset = 0.0;
            }

            mFixtureLossPowerLevelOffset = fixturelossPowerLevelOffset;
            // The requested level raised by the headroom offset and lowered by fixture loss is the
            // level the RF chain is set up for.
            mActualPowerLevel = mSettingPowerLevel + mRmsPowerLevelOffset - fixturelossPowerLevelOffset;
            // Scaled by 1000 and truncated toward zero for the RFIO call, e.g. -10.5678 becomes
            // -10567.
            int actualPowerLevel = (int)(mActualPowerLevel * 1000.0);

            double Rfsw17;
            int Rfsw19;
            Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Modulator.eOutputChannel path;
            int rfAttenSharedPath;
            int rfAttenRfioPath;

            // RFIO runs first because its chosen output path and attenuations are inputs to the
            // modulator's update, which yields Rfsw17.
            RFIO.UpdateSrcPowerLevelSettings(Frequency, actualPowerLevel, out rfAttenSharedPath, out path, out rfAttenRfioPath, out Rfsw19);

            Modulator.UpdatePowerLevelSettings(path, rfAttenSharedPath, rfAttenRfioPath, out Rfsw17);

            double attError = 0.0;
            // Optimize for IM3
            if (OptimizeForIM3)
            {
                // Runs after both boards have chosen attenuations, so it can move attenuation
                // between ATT1 and Att6; the fractional remainder comes back in attError.
                OptimizeAttsForIM3(out attError);
            }

            // With mIQDriveOverride set, IQDriveLevel_nmdB keeps whatever value was set elsewhere.
            if (!mIQDriveOverride)
            {
                Rfsw17 += Rfsw19;
                Rfsw17 -= mRmsIQDriveLevelOffset * 1000.0;
                Rfsw17 += attError * 1000.0; // takes care of fractional differences as well
                // The negated sum is clamped to 3000..40000. For example, Rfsw17 -2000, Rfsw19
                // -1000, a drive offset of 2 and no attError give -2000 - 1000 - 2000 = -5000, so
                // the level is 5000.
                IQDriveLevel_nmdB = -(int)Rfsw17;
                if (IQDriveLevel_nmdB < 3000)
                {
                    IQDriveLevel_nmdB = 3000;
                }
                else if (IQDriveLevel_nmdB > 40000)
                {
                    IQDriveLevel_nmdB = 40000;
                }
            }
            // Flags BBG's calibration filter for reapplication on every call, including when the
            // drive level was overridden.
            BBG.CalFilterNeedApply = true;
        }

        /// <summary>
        /// Moves attenuation onto ATT1 (capped at 31) and puts the rest on Att6. On the low-power
        /// RFIO path it first switches to Through and adds 17 to the total. For example, ATT1 20
        /// and Att6 15 on the low-power path give a total of 52, so ATT1 31, Att6 21 and attError
        /// 0; any fraction cut off by Att6's int cast is returned in attError.
        /// </summary>
        private void OptimizeAttsForIM3(out double attError)
        {
            double og = 0.0;
            if (RFIO.SrcHiPwrPath == RFIOSrcPath.LowPwr)
            {
                RFIO.SrcHiPwrPath = RFIOSrcPath.Through;
                og = 17.0;
            }

            double enhAtt = mModulator.ATT1 + RFIO.Att6 + og;
            mModulator.ATT1 = Math.Min(31, enhAtt);
            RFIO.Att6 = (int)(enhAtt - mModulator.ATT1);

            attError = enhAtt - (mModulator.ATT1 + RFIO.Att6);
        }

        /// <summary>
        /// The RFIO board is only touched when present, so a module without it still sets the
        /// modulator attenuators.
        /// </summary>
        private void SetSourceAttsToMaximum()
        {
            mModulator.SetSourceAttsToMaximum();
            if (IsRfioBoardPresent)
            {
                RFIO.SetSourceAttsToMaximum();
            }
        }
        #endregion

        #region Self Test ---------------------------------------
        /// <summary>
        /// When fixture loss is enabled, rebuilds the flatness table using twice the baseband
        /// filter tap count and the baseband frequency step as bin spacing. A failed build throws
        /// and leaves Modified unchanged. Otherwise Modified is cleared, whether or not fixture
        /// loss is enabled.
        /// </summary>
        public void UpdateFixtureLoss()
        {
            if (mFixtureLoss.Enabled)
            {
                int numTaps = BBG.FilterTaps * 2;
                double baseBandFreqGapHz = BBG.FStep;

                // The source module uses Low-IF which shifts the center frequency by -100MHz.  The flatness response center frequency must also be shifted accordingly
                // so that the FFT bins get flatness and gain values corresponding to the correct (shifted) center frequency.
                double offsetFrequencyHz = Frequency - 100e+6;
                // For example, at Frequency 2 GHz the table is centred at 1.9 GHz.
                if (!mFixtureLoss.GenerateFlatnessTable(offsetFrequencyHz, baseBandFreqGapHz, numTaps))
                {
                    throw new Exception("GenerateFlatnessTable failed");
                }
            }
            mFixtureLoss.Modified = false;
        }

        /// <summary>
        /// Resets the module, then runs TriggerTestFP on front-panel triggers 0 and 1, collecting
        /// one line per failure. Both triggers are tested even if the first fails. mSelfTestLog is
        /// created on first use because the tests append measurements to it.
        /// </summary>
        public bool TriggerSelfTest(out string message)
        {
            this.Reset();

            bool passed = true;
            StringBuilder sb = new StringBuilder();
            if (mSelfTestLog == null)
            {
                mSelfTestLog = new List<SelfTestMeasurement>();
            }

            foreach (var trigger in new LogicalTrigger[] { LogicalTrigger.Trigger0, LogicalTrigger.Trigger1 })
            {
                string description;
                if (!TriggerTestFP(trigger, out description))
                {
                    passed = false;
                    sb.AppendLine(
                        string.Format("Module {0} in Slot {1}: Front panel trigger {2} failed test.  Description: {3}  Note: Cables are not required.", this.ModelNumber, this.Slot, trigger, description));
                }
            }

            if (passed)
            {
                message = "Selftest passed.";
            }
            else
            {
                message = sb.ToString();
            }
            return passed;
        }


        /// <summary>
        ///     Triggers the signal self test.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <returns>True if the test passed</returns>
        public bool TriggerSignalSelfTest(out string message)
        {
            this.Reset();

            bool passed = true;
            StringBuilder sb = new StringBuilder();
            if (mSelfTestLog == null)
            {
                mSelfTestLog = new List<SelfTestMeasurement>();
            }

            {
                string description;

                // Drives Trigger0 and expects one edge on Trigger1; the next block reverses the
                // roles.
                if (!TriggerSignalTestFP(LogicalTrigger.Trigger0, LogicalTrigger.Trigger1, out description))
                {
                    passed = false;
                    sb.AppendLine(
                        string.Format("Module {0} in Slot {1}: Front panel trigger failed test.  Description: {2};",
                                      this.ModelNumber, this.Slot, description));
                }
            }
            {
                string description;

                if (!TriggerSignalTestFP(LogicalTrigger.Trigger1, LogicalTrigger.Trigger0, out description))
                {
                    passed = false;
                    sb.AppendLine(
                        string.Format("Module {0} in Slot {1}: Front panel trigger failed test.  Description: {2};",
                                      this.ModelNumber, this.Slot, description));
                }
            }
            
            // Once both directions complete, pass or fail, the forced pulse values in Trig1/Trig2
            // and both threshold registers are returned to 0.
            CommonReg.Trig1.Write(0);
            CommonReg.Trig2.Write(0);
            CommonReg.TrigThreshld1.Write(0);
            CommonReg.TrigThreshld2.Write(0);
            if (passed)
            {
                message = "Selftest passed.";
            }
            else
            {
                message = sb.ToString();
            }
            return passed;
        }

        /// <summary>
        /// Calls into BBG only when a modulator exists; otherwise it does nothing.
        /// </summary>
        public void InitializeSyncRef10()
        {
            if (Modulator != null)
            {
                BBG.InitializeSyncRef10(true);
            }
        }
        #endregion
        #region Start Playback on 10 Mhz ---------------------------------------

        /// <summary>
        /// The stored flag always updates, but hardware is touched only outside simulation. Turning
        /// it on forces the module trigger, routes the baseband trigger out on trigger 0 in single
        /// mode, and sets backplane sync with SyncIn and SyncOut 7 and mask 0. Turning it off only
        /// clears sync and the forced trigger, leaving trigger 0 as configured.
        /// </summary>
        public bool StartPlaybackOn10MHzClock
        {
            get { return mStartPlaybackOn10MHzClock; }
            set
            {
                mStartPlaybackOn10MHzClock = value;
                if (!IsSimulated)
                {
                    if (value)
                    {
                        BBG.ForceModuleTriggerTrue = true;
                        Agilent.ModularInstruments.Trigger.ICoreTrigger trigger;
                        trigger = GetTrigger(0);
                        trigger.Direction = Agilent.ModularInstruments.Trigger.TriggerDirection.Out;
                        trigger.OutputPortSource = TriggerSource.BasebandTrigger;
                        trigger.Enabled = true;
                        trigger.Mode = TriggerMode.Single;
                        trigger.Apply();

                        BBG.SyncConnection = SyncConnections.Backplane;
                        BBG.SyncIn = 7;
                        BBG.SyncOut = 7;
                        BBG.SyncMask = 0;
                    }
                    else
                    {
                        BBG.SyncConnection = SyncConnections.None;
                        BBG.ForceModuleTriggerTrue = false;
                    }
                }
            }
        }
        #endregion
        #region Trigger ---------------------------------------

        /// <summary>
        /// Output triggers set up for the self tests take DCLogic as their source;
        /// TriggerSignalTestFP then drives them by writing Trig1 or Trig2.
        /// </summary>
        private void SetTriggerOutputPortSource(Agilent.ModularInstruments.Trigger.ICoreTrigger trigger)
        {
            trigger.OutputPortSource = TriggerSource.DCLogic;
        }

        /// <summary>
        /// The as-cast yields null when CoreEvents is not a CommonCoreEvents.
        /// </summary>
        private CommonCoreEvents CommonEvents
        {
            get { return this.CoreEvents as CommonCoreEvents; }
        }

        /// <summary>
        /// Subscribes OnTriggerDetected to the matching transition event; Trigger0..Trigger3 map to
        /// the Trig1..Trig4 events. Other triggers throw a COMException with code -2147205112. Each
        /// call adds another handler, so it must be paired with UnwireTriggerTransitionDetected or
        /// one edge is counted more than once.
        /// </summary>
        private void WireTriggerTransitionDetected(LogicalTrigger trigger)
        {
            switch (trigger)
            {
                case LogicalTrigger.Trigger0: CommonEvents.Trig1TransitionDetected += OnTriggerDetected; break;
                case LogicalTrigger.Trigger1: CommonEvents.Trig2TransitionDetected += OnTriggerDetected; break;
                case LogicalTrigger.Trigger2: CommonEvents.Trig3TransitionDetected += OnTriggerDetected; break;
                case LogicalTrigger.Trigger3: CommonEvents.Trig4TransitionDetected += OnTriggerDetected; break;
                default:
                    throw new COMException(string.Format("Unhandled logical trigger ({0}) ", trigger), -2147205112);
            }

            // Wait for pin to stabilize
            HiPerfTimer.BusyWait(0.01);

            // Resetting after the settle wait discards any signal raised while the pin settled;
            // callers zero mTriggerCount themselves.
            mTriggerEvent.Reset();
        }

        /// <summary>
        /// Only input triggers are ever wired, so the output direction is a no-op. The event is
        /// reset after unsubscribing so the next test starts from a cleared event.
        /// </summary>
        private void UnwireTriggerTransitionDetected(LogicalTrigger trigger, TriggerDirection direction)
        {
            if (direction == TriggerDirection.In)
            {
                switch (trigger)
                {
                    case LogicalTrigger.Trigger0: CommonEvents.Trig1TransitionDetected -= OnTriggerDetected; break;
                    case LogicalTrigger.Trigger1: CommonEvents.Trig2TransitionDetected -= OnTriggerDetected; break;
                    case LogicalTrigger.Trigger2: CommonEvents.Trig3TransitionDetected -= OnTriggerDetected; break;
                    case LogicalTrigger.Trigger3: CommonEvents.Trig4TransitionDetected -= OnTriggerDetected; break;
                    default:
                        throw new COMException(string.Format("Unhandled logical trigger ({0}) ", trigger), -2147205112);
                }
                mTriggerEvent.Reset();
            }
        }

        /// <summary>
        /// Applies the shared self-test setup: sync mode, positive edge, no inversion, duration
        /// 1E-6, high termination and threshold 1.0. An input trigger is then applied and wired for
        /// edge counting; an output trigger gets DCLogic as its source and is applied. Any other
        /// direction throws ApplicationException.
        /// </summary>
        public void TriggerConfigureFP(LogicalTrigger triggerEnum, TriggerDirection direction)
        {
            var trigger = GetICoreTriggerFp(triggerEnum);

            trigger.Mode = TriggerMode.Sync;
            trigger.Polarity = TriggerPolarity.PositiveEdge;
            trigger.Invert = false;
            trigger.Duration = 1E-6;
            trigger.InputTermination = TriggerTermination.TermHigh;
            trigger.Threshold = 1.0;

            if (direction == TriggerDirection.In)
            {
                trigger.Direction = TriggerDirection.In;
                // Apply precedes wiring, so the pin is already reconfigured during the settle wait
                // in WireTriggerTransitionDetected.
                trigger.Apply();

                WireTriggerTransitionDetected(triggerEnum);
            }
            else if (direction == TriggerDirection.Out)
            {
                trigger.Direction = TriggerDirection.Out;
                SetTriggerOutputPortSource(trigger);
                trigger.Apply();
            }
            else
            {
                throw new ApplicationException(string.Format("Coding error...  The {0} doesn't support selftest for {1}->{2}.",
                                                            this.ModelNumber, trigger, direction));
            }
        }

        private void TriggerCleanup(LogicalTrigger trigger, TriggerDirection direction)
        {
            UnwireTriggerTransitionDetected(trigger, direction);
        }

        private ICoreTrigger GetICoreTriggerFp(LogicalTrigger triggerEnum)
        {
            // Triggers is indexed by the enum's integer value, so the enum order must match the
            // trigger list.
            return Triggers[(int)triggerEnum];
        }

        /// <summary>
        /// Tests one front-panel input in stages. The idle level must lie within ±3.5. With
        /// threshold 3695 the reading must be 3.5..5.0 with no trigger in 100 ms; with 0x190 it
        /// must be -5.0..-3.5 and give exactly one trigger. Every ABus reading goes to
        /// mSelfTestLog, which must already exist. Afterwards the threshold returns to 0.5 and both
        /// triggers are unwired, even when an exception is thrown.
        /// </summary>
        private bool TriggerTestFP(LogicalTrigger whichTrig, out string description)
        {
            try
            {
                IBitField threshold;
                string col;

                switch (whichTrig)
                {
                    case LogicalTrigger.Trigger0: 
                        threshold = CommonReg.TrigThreshld1.Field(TrigThreshldBF.Threshold);
                        col = "Trigger0Threshold";
                        break;
                    case LogicalTrigger.Trigger1:
                        threshold = CommonReg.TrigThreshld2.Field(TrigThreshldBF.Threshold);
                        col = "Trigger1Threshold";
                        break;
                    default:
                        // Thrown inside the try, so the outer finally still unwires both triggers.
                        throw new COMException(string.Format("Unsupported trigger ({0}) for TriggerTestFP", whichTrig), -2147205112);
                }

                if (IsTriggerLevelValid(whichTrig))
                {
                    try
                    {
                            TriggerConfigureFP(whichTrig, TriggerDirection.In);

                            //
                            // Exercise positive reference
                            //
                            threshold.Write(3695);
                            // Only element [1] of the ABus result is checked and logged.
                            double[] peakLevel = ABus.Measure(col, 800, 10, 0, 2);
                            Agilent.ModularInstruments.Core.Utility.SelfTestMeasurement PTest = new Agilent.ModularInstruments.Core.Utility.SelfTestMeasurement(
                                    !(peakLevel[1] < 3.5 || peakLevel[1] > 5.0),
                                    this.ModelNumber, this.SerialNumber, col, 3.5, 5.0, peakLevel[1],Temperature);
                            mSelfTestLog.Add(PTest);
                            mTriggerCount = 0;
                            mTriggerEvent.Reset();
                            // WaitOne(100) waits up to 100 ms; at this threshold any trigger seen
                            // in that time fails the test.
                            mTriggerEvent.WaitOne(100);
                            if (mTriggerCount > 0)
                            {
                                description = "Received unexpected trigger.  Please remove possible trigger input.";
                                return false;
                            }
                            // Apply a threshold below the input signal
                            threshold.Write(0x190);
                            double[] actualLevel = ABus.Measure(col, 800, 10, 0, 2);
                            Agilent.ModularInstruments.Core.Utility.SelfTestMeasurement NTest = new Agilent.ModularInstruments.Core.Utility.SelfTestMeasurement(
                                    !(actualLevel[1] < -5.0 || actualLevel[1] > -3.5),
                                    this.ModelNumber, this.SerialNumber, col, -5.0, -3.5, actualLevel[1],Temperature);
                            mSelfTestLog.Add(NTest);
                            // mTriggerCount is not zeroed again; it was shown to be 0 above, so
                            // exactly one edge is required after the threshold drops. WaitOne
                            // returns on the first edge, so "Multiple" appears only if more edges
                            // arrive before the count is read.
                            mTriggerEvent.WaitOne(100);
                            if (mTriggerCount != 1)
                            {
                                description = (mTriggerCount > 1)
                                                   ? "Multiple triggers received."
                                                   : "Did not receive trigger.";
                                return false;
                            }                         
                    }
                    finally
                    {
                        // Runs whether the stages pass or fail, returning the threshold to 0.5 and
                        // applying it.
                        var trigger = GetICoreTriggerFp(whichTrig);
                        trigger.Threshold = 0.5;
                        trigger.Apply(true);
                    }
                }
                else
                {
                    description = "Signal is railed.  Please remove possible signal input.";
                    return false;
                }
            }
            finally
            {
                TriggerCleanup(LogicalTrigger.Trigger0, TriggerDirection.In);
                TriggerCleanup(LogicalTrigger.Trigger1, TriggerDirection.In);
            }

            description = string.Empty;
            return true;
        }

        
        // Drives a pulse on one front panel trigger and checks that it is detected once on the other.
        private bool TriggerSignalTestFP(LogicalTrigger outTrigger, LogicalTrigger inTrigger, out string description)
        {
            bool passed = true;
            description = "";
            try
            {
                // The input is wired first. The count and event are reset only after both triggers
                // are configured, so edges caused by configuring the output are not counted.
                TriggerConfigureFP(inTrigger, TriggerDirection.In);
                TriggerConfigureFP(outTrigger, TriggerDirection.Out);
                mTriggerCount = 0;
                mTriggerEvent.Reset();
                if (outTrigger == LogicalTrigger.Trigger0)
                {
                    CommonReg.Trig1.Write(0x40000); // Force low pulse
                    CommonReg.Trig1.Write(0x140000); // Force high pulse
                }
                else
                {
                    CommonReg.Trig2.Write(0x40000); // Force low pulse
                    CommonReg.Trig2.Write(0x140000); // Force high pulse
                }

                // Waits up to 100 ms, and exactly one edge must arrive. The description starts
                // with the input trigger's name, e.g. "Trigger1 Did not receive trigger."
                mTriggerEvent.WaitOne(100); 
                if (mTriggerCount != 1)
                {
                    description = inTrigger + (mTriggerCount > 1
                                               ? " Multiple triggers received."
                                               : " Did not receive trigger.");
                    passed = false;
                }
            }
            finally
            {
                // Only input wiring is undone; the output trigger keeps its setup and Trig
                // register value, which TriggerSignalSelfTest clears later.
                TriggerCleanup(LogicalTrigger.Trigger0, TriggerDirection.In);
                TriggerCleanup(LogicalTrigger.Trigger1, TriggerDirection.In);
            }

            return passed;
        }

        /// <summary>
        /// The count is raised before Set, so a thread woken by WaitOne sees it. In simulation,
        /// edges are ignored and neither the count nor the event changes.
        /// </summary>
        private void OnTriggerDetected(object sender, EventArgs arg)
        {
            if (IsSimulated)
            {
                return;
            }
            ++mTriggerCount;
            mTriggerEvent.Set();
        }

        /// <summary>
        /// Measures the idle trigger input on the ABus and logs it, accepting only values from -3.5
        /// to 3.5 inclusive. The caller reports a reading outside that range as a railed signal.
        /// </summary>
        private bool IsTriggerLevelValid(LogicalTrigger whichTrig)
        {
            string col;
            switch (whichTrig)
            {
                case LogicalTrigger.Trigger0: col = "Trigger0Input"; break;
                case LogicalTrigger.Trigger1: col = "Trigger1Input"; break;
                default:
                    throw new COMException(string.Format("Unsupported trigger ({0}) for IsTriggerLevelValid", whichTrig), -2147205112);
            }

            double[] actualLevel = ABus.Measure(col, 800, 10, 0, 2);
            var genTest = new SelfTestMeasurement(
                    !(actualLevel[1] < -3.5 || actualLevel[1] > 3.5),
                    ModelNumber, SerialNumber, col, -3.5, 3.5, actualLevel[1],Temperature);
            mSelfTestLog.Add(genTest);

            return !(actualLevel[1] < -3.5 || actualLevel[1] > 3.5);
        }

        /// <summary>
        ///     Performs a loop back for high/low power and sets the loop back attenuations
        /// </summary>
        /// <param name="value">1 to 4 for half duplex 1/2 LOW and HI Power loop backs, other values turn the loop back off</param>
        internal void HDLoopBackInitInvoke(int value)
        {
            // HDLoopBackInvoke relocks RfioControl for values 1 to 4, so both registers are
            // unlocked again here before the attenuations are written.
            HDLoopBackInvoke(value);
            Service.UnlockRegisterByName(MODULATOR_NAME, "RfAtten");
            Service.UnlockRegisterByName("RFIO-Src", "RfioControl");
            // For 0 the loopback is off and no attenuation is written.
            if (value == 0)
            {
                return;
            }

            // Fixed loopback attenuations: RFIO Att5 0 and Att6 31, modulator ATT1..ATT4 48, 42, 1
            // and 15. All are applied with Apply(true) before the two registers are locked again.
            RFIO.Att5 = 0;
            RFIO.Att6 = 31;
            Modulator.Reg.RfAtten.Field(RfAttenBF.ATT1).Value = 48;
            Modulator.Reg.RfAtten.Field(RfAttenBF.ATT2).Value = 42;
            Modulator.Reg.RfAtten.Field(RfAttenBF.ATT3).Value = 1;
            Modulator.Reg.RfAtten.Field(RfAttenBF.ATT4).Value = 15;
            Modulator.Reg.RfAtten.Apply(true);
            RFIO.Apply(true);
            Service.LockRegisterByName(MODULATOR_NAME, "RfAtten");
            Service.LockRegisterByName("RFIO-Src", "RfioControl");


        }

        /// <summary>
        ///     Performs a loop back for high/low power
        /// </summary>
        /// <param name="value">1 to 4 for half duplex 1/2 LOW and HI Power loop backs, other values turn the loop back off</param>
        internal void HDLoopBackInvoke(int value)
        {
            //
            // Unlock all registers that the loopback may have to change...
            //
            Service.UnlockRegisterByName(MODULATOR_NAME, "RfControl");
            Service.UnlockRegisterByName(MODULATOR_NAME, "RfAtten");
            Service.UnlockRegisterByName("RFIO-Src", "RfioControl");
            // The receiver's RFIO register is unlocked too when this source belongs to a
            // transceiver.
            if (m_associatedTransceiver != null)
            {
                m_associatedTransceiver.ReceiverModule.Service.UnlockRegisterByName("RFIO-Rcv", "RfioControl");
            }


            // Cases 1 and 2 use half-duplex port 1, cases 3 and 4 port 2. Odd cases take the
            // low-power source path and even cases the high-power path. Each points input and
            // output at the same port, enables only that port's loopback and sets RfChannelLock.
            switch (value)
            {
                case 1:
                    RFIO.PortIn = RFIOPort.PortHalfDuplex1;
                    RFIO.PortOut = RFIOPort.PortHalfDuplex1;
                    RFIO.PortOutEnabled = true;
                    RFIO.PortInEnabled = true;
                    RFIO.HD1LoopBackEnable = true;
                    RFIO.HD2LoopBackEnable = false;
                    RFIO.SrcHiPwrPath = RFIOSrcPath.LowPwr;
                    RfChannelLock = true;
                    break;
                case 2:
                    RFIO.PortIn = RFIOPort.PortHalfDuplex1;
                    RFIO.PortOut = RFIOPort.PortHalfDuplex1;
                    RFIO.PortOutEnabled = true;
                    RFIO.PortInEnabled = true;
                    RFIO.HD1LoopBackEnable = true;
                    RFIO.HD2LoopBackEnable = false;
                    RFIO.SrcHiPwrPath = RFIOSrcPath.HighPwr;
                    RfChannelLock = true;
                    break;
                case 3:
                    RFIO.PortIn = RFIOPort.PortHalfDuplex2;
                    RFIO.PortOut = RFIOPort.PortHalfDuplex2;
                    RFIO.PortOutEnabled = true;
                    RFIO.PortInEnabled = true;
                    RFIO.HD1LoopBackEnable = false;
                    RFIO.HD2LoopBackEnable = true;
                    RFIO.SrcHiPwrPath = RFIOSrcPath.LowPwr;
                    RfChannelLock = true;
                    break;
                case 4:
                    RFIO.PortIn = RFIOPort.PortHalfDuplex2;
                    RFIO.PortOut = RFIOPort.PortHalfDuplex2;
                    RFIO.PortOutEnabled = true;
                    RFIO.PortInEnabled = true;
                    RFIO.HD1LoopBackEnable = false;
                    RFIO.HD2LoopBackEnable = true;
                    RFIO.SrcHiPwrPath = RFIOSrcPath.HighPwr;
                    RfChannelLock = true;
                    break;
                // Any other value clears RfChannelLock and both loopbacks, applies RFIO and
                // returns early, skipping the modulator switch settings and the lock calls below.
                default:
                    RfChannelLock = false;
                    RFIO.HD1LoopBackEnable = false;
                    RFIO.HD2LoopBackEnable = false;
                    RFIO.Apply(true);
                    return;
            }

            // Shared by cases 1 to 4: the general RFIO loopback is cleared in favour of the
            // half-duplex one, SW17 is set to 0 and SW20 to 1, then the modulator and RFIO are
            // applied.
            RFIO.LoopBack = false;
            Modulator.Reg.RfControl.Field(RfControlBF.OutputChannel_SW17).Value = 0;
            Modulator.Reg.RfControl.Field(RfControlBF.OutputChannel_SW20).Value = 1;
            Modulator.Reg.RfControl.Apply(true);
            RFIO.Apply(true);

            // Lock the changed registers again...
            Service.LockRegisterByName(MODULATOR_NAME, "RfControl");
            Service.LockRegisterByName("RFIO-Src", "RfioControl");
            if (m_associatedTransceiver != null)
            {
                m_associatedTransceiver.ReceiverModule.Service.LockRegisterByName("RFIO-Rcv", "RfioControl");
            }
        }
        #endregion
    }
}
