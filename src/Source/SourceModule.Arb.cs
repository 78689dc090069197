using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Agilent.ModularInstruments;
using Agilent.ModularInstruments.Core;
using Agilent.ModularInstruments.Core.DspLib;
using Agilent.ModularInstruments.Core.Instrument;
using Agilent.ModularInstruments.Core.Logging;
using Agilent.ModularInstruments.Core.Register;
using Agilent.ModularInstruments.Core.Utility;
using Agilent.ModularInstruments.DeprecatedObsFx;
using Agilent.ModularInstruments.M9214.MoonstoneAPI;
using Agilent.ModularInstruments.Receiver;
using Agilent.ModularInstruments.Source;
using Agilent.ModularInstruments.Trigger;
using Agilent.ModularInstruments.Utility;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.BBG;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Modulator;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio;
using Agilent.MimeVia.ModuleDriver.TRxModule.Common;
using Agilent.MimeVia.ModuleDriver.TRxModule.Source.Modulation;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Source {
	#region Partial Class (BECAUSE SubmoduleContainer DOESNT WORK WITH SourceModule)
	public partial class SourceModule : CommonParentModule, IArbSequence, IModule, IInstrument, ISource, IModuleService, IImpairments {
		#region Construction, Initialization, and Disposal

		// ARBITRARY WAVEFORM MARKERS
		private const int SYNC_OUT_PER_ARB_MARKER = 1;
		/// <summary>
		/// Each marker number is paired with the signal source that carries it. Waveform and
		/// sequence markers reuse numbers 1 and 2 on different sources.
		/// </summary>
		private const SignalSources SYNC_OUT_PER_ARB_SOURCE = SignalSources.FieldMark0;
		private const int SYNC_OUT_PER_SEQ_STEP_MARKER = 2;
		private const SignalSources SYNC_OUT_PER_SEQ_STEP_SOURCE = SignalSources.FieldMark1;
		// ARBITRARY SEQUENCE MARKERS
		private const int SYNC_OUT_PER_SEQ_MARKER = 1;
		private const SignalSources SYNC_OUT_PER_SEQ_SOURCE = SignalSources.SeqMark0;
		private const int ARB_COMPLETE_MARKER = 2;
		private const SignalSources ARB_COMPLETE_SOURCE = SignalSources.SeqMark1;

		/// <summary>
		/// 256 interleaved values, which is 128 IQ pairs. Shorter uploads are lengthened to this,
		/// and their markers to 128.
		/// </summary>
		private const int SHORTEST_ARB_FOR_NO_DISTORTION = 256;
		private Field mCwField;
		private SequenceList mCwSequenceList;
		private SequenceList mLastSequenceList;
		private WaveformLicenseMonitor mLicenseMonitor;

		/// <summary>Sets the modulation signal to a 0 value</summary>
		/// <remarks>Simulates generating an all zero arbitrary modulation waveform</remarks>
		/// <exception cref="System.Exception">Generic exception that could arise from invalid waveform names, API corruption, etc...</exception>
		/// <example>
		/// <code>SourceObj.PlayCwSignal()</code>
		/// </example>
		public void PlayCwSignal() {
			// Set it so that it won't conflict with the predefined ARB CW at 1V.
			if (RmsModulation != 1.0) {
				// Assigned only when different, so an existing 1.0 setting is not written again.
				RmsModulation = 1.0;
			}
			// The file name says 1 V, matching the RmsModulation set above.
			PlayArbFile("CWSignal_1v.txt", StartTriggerType.Immediate);
		}

		#region Submodules

		private const string BBG_NAME = "BBG";
		private const string MODULATOR_NAME = "Modulator";
		private const string RFIO_NAME = "RFIO";

		private List<SelfTestMeasurement> mSelfTestLog;

		#region Private member variables
		// Submodules		
		private BBG_SubModule m_BBG;
		private ModulatorSubModule mModulator;
		private RFIO_SubModule m_rfioSubModule;

		// Associated transceiver object, if any
		internal Transceiver m_associatedTransceiver = null;

		private bool mARBStateOn;

		#region VersaRack
		private bool mModulationStateOn;

		private bool mRFStateOn;

		private double mSettingPowerLevel;
		private double mRmsIQDriveLevelOffset;
		private double mRmsPowerLevelOffset;
		private double mFixtureLossPowerLevelOffset;

		private double mActualPowerLevel;
		
		/// <summary>Private storage of our LimitsRmsModulation property.  See the corresponding public property for more information</summary>
		PropertyLimits<double> mLimitsRmsModulation;
		/// <summary>Private storage of our LimitsPowerLeveldBm property.  See the corresponding public property for more information</summary>
		PropertyLimits<double> mLimitsPowerLeveldBm;

		private FixtureLossCollection mFixtureLoss = null;

		private bool mIQDriveOverride = true;
		#endregion VersaRack

		#endregion
		#endregion Submodules

		/// <summary>
		/// Each line gives node name, units, nominal, lower limit and upper limit. The TempSensor
		/// line adds a flag and a message whose {0} and {1} take the module and the slot.
		/// </summary>
		private const string DEFAULT_ABUS_TEST_CONFIGURATION =
@"RefVolt_5V,         V,   5,   4.74,  5.29
Backplane_12V,      V,  12,  11.14, 12.5
Backplane_3_3V,     V, 3.3,   3.02,  3.4
SlugConnector_28V,  V,  28,  26.0,  30.0
SlugConnector_8V,   V,   8,   6.0,  10.0
SlugConnector_15V,  V,  15,  13.99, 16.03
SlugConnector_5_4V, V, 5.4,   4.98,  5.75
SlugConnector_n7V,  V,  -7,  -7.49, -6.64
SlugConnector_n15V, V, -15, -16.04,-14.19
Analog_29V,         V,  29,  28.0,  30.0
Analog_9V,          V,   9,   8.0,  10.0
Analog_16V,         V,  16,  15.15, 17.08
Analog_6_2V,        V, 6.2,   5.5,   6.9
Analog_n8V,         V,  -8,  -8.75, -7.25
Analog_n16V,        V, -16, -17.19,-15.25
Digital_2_5V,       V, 2.5,   2.36,  2.67
Digital_1_8V,       V, 1.8,   1.69,  1.91
Digital_1_2V,       V, 1.2,   1.1,   1.3
DigitalGTP_1_2V,    V, 1.2,   1.1,   1.3
TempSensor,         C,  25,   0.0,  75.0, true, Module {0} in slot {1}:  INFO  Please check air flow and fan speed.

";

		internal bool m_calledFromTransceiver = false;
		#region Version 2
		private bool isClosing = false;
		private EventHandler OverTempEventHandler;
		private EventHandler ALM0EventHandler;
		#endregion Version 2

		public EventHandler TemperatureOverDetectedReportHandler;
		public EventHandler TemperatureAlarmDetectedReportHandler;
		public EventHandler TemperatureAlarmClearedReportHandler;
		private int alrmEventCnt = 0;
		private bool AlrmEventing = false;
		private System.Timers.Timer TempAlrm;
		internal bool EnableLateApply = false;

		/// <summary>
		/// The first two lists differ only in their UHF trigger channel. Lists 3 and 4 differ the
		/// same way, and lists 5 and 6 hold identical entries.
		/// </summary>
		private static readonly TriggerSource[] mTriggerSources1 = new TriggerSource[] {
			TriggerSource.Internal,
			TriggerSource.AChUhfTrigger,
			TriggerSource.External1,
			TriggerSource.External2,
			TriggerSource.External3,
			TriggerSource.ExternalTrigger,
			TriggerSource.SlotClock,
			TriggerSource.SlotStar,
			TriggerSource.FrontTrigger,
			TriggerSource.PxiTriggerLine0,
			TriggerSource.PxiTriggerLine1,
			TriggerSource.PxiTriggerLine2,
			TriggerSource.PxiTriggerLine3,
			TriggerSource.PxiTriggerLine4,
			TriggerSource.PxiTriggerLine5,
			TriggerSource.PxiTriggerLine6,
			TriggerSource.PxiTriggerLine7,
			TriggerSource.PxiStarTrigger,
			TriggerSource.PxieDStarA,
			TriggerSource.Slot7PxieDStarA,
			TriggerSource.Slot7PxieDStarB
		};
		private static readonly TriggerSource[] mTriggerSources2 = new TriggerSource[] {
			TriggerSource.Internal,
			TriggerSource.BChUhfTrigger,
			TriggerSource.External1,
			TriggerSource.External2,
			TriggerSource.External3,
			TriggerSource.ExternalTrigger,
			TriggerSource.SlotClock,
			TriggerSource.SlotStar,
			TriggerSource.FrontTrigger,
			TriggerSource.PxiTriggerLine0,
			TriggerSource.PxiTriggerLine1,
			TriggerSource.PxiTriggerLine2,
			TriggerSource.PxiTriggerLine3,
			TriggerSource.PxiTriggerLine4,
			TriggerSource.PxiTriggerLine5,
			TriggerSource.PxiTriggerLine6,
			TriggerSource.PxiTriggerLine7,
			TriggerSource.PxiStarTrigger,
			TriggerSource.PxieDStarA,
			TriggerSource.Slot7PxieDStarA,
			TriggerSource.Slot7PxieDStarB
		};
		private static readonly TriggerSource[] mTriggerSources3 = new TriggerSource[] {
			TriggerSource.Internal,
			TriggerSource.CChUhfTrigger,
			TriggerSource.PxiTriggerLine0,
			TriggerSource.PxiTriggerLine1,
			TriggerSource.PxiTriggerLine2,
			TriggerSource.PxiTriggerLine3,
			TriggerSource.PxiTriggerLine4,
			TriggerSource.PxiTriggerLine5,
			TriggerSource.PxiTriggerLine6,
			TriggerSource.PxiTriggerLine7,
			TriggerSource.PxiStarTrigger,
			TriggerSource.PxieDStarA,
			TriggerSource.ExternalTrigger,
			TriggerSource.SlotClock,
			TriggerSource.SlotStar,
			TriggerSource.FrontTrigger
		};
		private static readonly TriggerSource[] mTriggerSources4 = new TriggerSource[] {
			TriggerSource.Internal,
			TriggerSource.DChUhfTrigger,
			TriggerSource.PxiTriggerLine0,
			TriggerSource.PxiTriggerLine1,
			TriggerSource.PxiTriggerLine2,
			TriggerSource.PxiTriggerLine3,
			TriggerSource.PxiTriggerLine4,
			TriggerSource.PxiTriggerLine5,
			TriggerSource.PxiTriggerLine6,
			TriggerSource.PxiTriggerLine7,
			TriggerSource.PxiStarTrigger,
			TriggerSource.PxieDStarA,
			TriggerSource.ExternalTrigger,
			TriggerSource.SlotClock,
			TriggerSource.SlotStar,
			TriggerSource.FrontTrigger
		};
		private static readonly TriggerSource[] mTriggerSources5 = new TriggerSource[] {
			TriggerSource.Internal,
			TriggerSource.PxiTriggerLine0,
			TriggerSource.PxiTriggerLine1,
			TriggerSource.PxiTriggerLine2,
			TriggerSource.PxiTriggerLine3,
			TriggerSource.PxiTriggerLine4,
			TriggerSource.PxiTriggerLine5,
			TriggerSource.PxiTriggerLine6,
			TriggerSource.PxiTriggerLine7,
			TriggerSource.PxiStarTrigger,
			TriggerSource.PxieDStarB,
			TriggerSource.Chassis3PxieDStarB,
			TriggerSource.ExternalTrigger,
			TriggerSource.SlotClock,
			TriggerSource.SlotStar,
			TriggerSource.FrontTrigger
		};
		private static readonly TriggerSource[] mTriggerSources6 = new TriggerSource[] {
			TriggerSource.Internal,
			TriggerSource.PxiTriggerLine0,
			TriggerSource.PxiTriggerLine1,
			TriggerSource.PxiTriggerLine2,
			TriggerSource.PxiTriggerLine3,
			TriggerSource.PxiTriggerLine4,
			TriggerSource.PxiTriggerLine5,
			TriggerSource.PxiTriggerLine6,
			TriggerSource.PxiTriggerLine7,
			TriggerSource.PxiStarTrigger,
			TriggerSource.PxieDStarB,
			TriggerSource.Chassis3PxieDStarB,
			TriggerSource.ExternalTrigger,
			TriggerSource.SlotClock,
			TriggerSource.SlotStar,
			TriggerSource.FrontTrigger
		};
		private static readonly TriggerSource[] mTriggerSources7 = new TriggerSource[] {
			TriggerSource.Internal,
			TriggerSource.PxiTriggerLine0,
			TriggerSource.PxiTriggerLine1,
			TriggerSource.PxiTriggerLine2,
			TriggerSource.PxiTriggerLine3,
			TriggerSource.PxiTriggerLine4,
			TriggerSource.PxiTriggerLine5,
			TriggerSource.PxiTriggerLine6,
			TriggerSource.PxiTriggerLine7,
			TriggerSource.PxiStarTrigger,
			TriggerSource.ExternalTrigger,
			TriggerSource.SlotClock,
			TriggerSource.SlotStar,
			TriggerSource.FrontTrigger
		};
		private const double MAX_RMSIQDRIVEOFFSET = -12.2;
		private bool mStartPlaybackOn10MHzClock = false;
		private int mTriggerCount = 0;
		private bool mIsUsingC25MixerChannel = false;
		private double m_Frequency;
		private double m_LOFrequency;
		private double mIQOffsetForCoeScale;
		private bool m_OutputEnabled;
		private RFIOPort m_PortOut;
		private eRfBlankingMode m_RfBlankingMode;
		private eRfBlankingTriggerSource m_RfBlankingTriggerSource;
		private int controlvalue;
		private bool m_useOnly1TapIqMapCal = false;
		private bool m_holdCalFilter = false;
		private int m_iqDriveLevel = 0;
		public bool m_rfChannelLock = true;
		private bool m_useCalDiskFile = false;
		private bool m_EnableLOPllBWSelection = false;
		private bool m_EnableHmc833RefSelection = false;
		private bool m_OptimizeForIM3 = false;
		private bool m_DisableMixerChannel = false;
		private int m_RfBlankEnhance = 0;
		private SourceModuleState BackupState;
		#endregion Construction, Initialization, and Disposal

		/// <summary>The catalog of the modulation content held in the module's memory.</summary>
		public Catalog ModulationCatalog {
			get;
			private set;
		}

		/// <summary>The catalog of the waveform licenses.</summary>
		public WaveformPackCatalog WaveformLicenseCatalog {
			get;
			private set;
		}

		/// <summary>The name of the last waveform that was started.</summary>
		public string LastPlayedReferenceName {
			get {
				return mLastPlayedReferenceName;
			}
			private set {
				mLastPlayedReferenceName = value;
			}
		}

		/// <summary>Reports the free and the used modulation memory, and the largest block still free.</summary>
		/// <param name="Available">Free modulation memory.</param>
		/// <param name="Allocated">Used modulation memory.</param>
		/// <param name="LargestBlock">Largest free block, limited by the free modulation memory.</param>
		public void CheckAvailableMemory(out long Available, out long Allocated, out long LargestBlock) {
			Available = ModulationCatalog.FreeSpace;
			Allocated = ModulationCatalog.MemoryUsed;
			// MaxFreeBlock is widened to long before the shift by 3 (times 8), so the shift cannot
			// overflow an int. A block of 1,000,000 gives 8,000,000, and the smaller of that and
			// FreeSpace is reported.
			LargestBlock = Math.Min(ModulationCatalog.FreeSpace, (long)BBG.Channels[0].Arb.DramSegmentList.MaxFreeBlock << 3);
		}

		private static long lcm(long a, long b) {
			// Least common multiple through the greatest common divisor. For 10,000,000 and
			// 30,720,000 the gcd is 80,000 and the lcm is 3,840,000,000.
			return Math.Abs(a * b) / Dsp.Gcd(a, b);
		}
		/// <summary>
		/// Stops current playback, configures the named sequence, applies the settings and starts
		/// the BBG, in that order.
		/// </summary>
		public void PlaySequence(string ReferenceName, StartTriggerType StartEvent = StartTriggerType.Immediate) {
			#region Throw exceptions for invalid inputs
			// Only immediate and internal starts are accepted. StartEvent is not used past this
			// check in this method.
			if (StartEvent != StartTriggerType.Immediate && StartEvent != StartTriggerType.InternalTimer && StartEvent != StartTriggerType.Internal) {
				throw new Exception("Invalid start event type");
			}
			ModulationContent content;
			if (ModulationCatalog.TryGetModulatedContent(ReferenceName, out content)) {
				throw new Exception(string.Format("The name {0} is not in the uploaded ARB waveform catalog", ReferenceName));
			}
			if (!ModulationCatalog.EvaluateLicense(this.LicenseProxy, WaveformLicenseCatalog, ReferenceName)) {
				throw new Exception(string.Format("The name {0} cannot be played because there is no available license", ReferenceName));
			}
			#endregion Throw exceptions for invalid inputs
			// Simulation returns only after validation, so bad names and missing licenses still
			// throw.
			if (IsSimulated) {
				return;
			}
			#region Engine API
			ArbSequence ArbSeq;
			if (!ModulationCatalog.TryGetSequence(ReferenceName, out ArbSeq)) {
				throw new Exception(string.Format("The Sequence referred to by {0} hasn't been defined.", ReferenceName));
			}

			try {
				// Playback is stopped before reconfiguring so the engine is not running while its
				// setup changes.
				StopModulation();
			} catch (Exception ex) {
				throw new Exception("Unexpected error in ARB Abort", ex);
			}

			try {
				m_BBG.Stop();

				ConfigureSequencePlayback(ArbSeq);
			} catch (Exception ex) {
				throw new Exception("Unexpected error in Sequence Stop/Configure", ex);
			}
			try {
				// Settings are applied before Start so that playback begins with the new
				// configuration.
				Apply();
			} catch (Exception ex) {
				throw new Exception("Unexpected error in Sequence Stop/Configure", ex);
			}
			// Unlike PlayArb, this leaves LastPlayedReferenceName and the state flags as they
			// were.
			m_BBG.Start();
			#endregion Engine API
		}

		
		#region ARB API
		/// <summary>Starts playback of the named content in the instrument's memory.</summary>
		/// <param name="ReferenceName">The previously defined name which corresponds to the data that should be played.</param>
		/// <param name="StartEvent">The event used to begin playback of this ARB waveform.</param>
		/// <remarks>See also: <see cref="Agilent.ModularInstruments.Core.Modulation.Trigger"/>, the API help files, and remarks associated
		/// <exception cref="Exception">Will throw an exception if the ARB waveform has not been defined, or can not be played due to licensing restrictions.</exception>
		/// <remarks>
		/// The functionality available via the Playback paradigm is a generalization of the ARB HTTP command, which included arbitrary wave form generation and user designated trigger modes.
		/// <para>User NOTE:  Prior to playing back a waveform, an initial StopModulation must occur, especially if not all of the playback memory is used.</para>
		/// <para>
		/// RMS Difference between ArbSequence and Monotone when RmsModulation = 1
		/// The ARB S10k CW file:(AT+21dBm):ActualPowerLevelCal(20MHz for Arb, 19.95MHz for Monotone) = -2.833955
		/// The Sequence pls10k file using (UsePowerLevels = false):ActualPowerLevelCal(20MHz for Arb, 19.95MHz for Monotone) = -2.126077
		/// -----------------------------------------------------------------------------------------------------------------------
		///	In HW driver 1.12.70, the ActualPowerLevelCal measurement based on calibration data in b00exx.cal file, which were not revised per
		/// the modification of RFoutput level, so the ActualPowerLevelCal is not accurate. However we are comparing the difference between "ARB S10k CW file" and Sequence pls10k file. The difference cannot be explained by the reason that the calibration data is not accurate.
		/// </para>
		/// </remarks>
		/// <example>
		/// <code>SourceObj.PlayArb("PathDiversity_1.txt")</code>
		/// or
		/// <code>SourceObj.PlayArb("TimeDiversity_0_Complex_2M_60")</code>
		/// </example>
		public void PlayArb(string ReferenceName, StartTriggerType StartEvent = StartTriggerType.Immediate) {
			#region Throw exceptions for invalid inputs
			// Same start-event check as PlaySequence. StartEvent is not passed on further.
			if (StartEvent != StartTriggerType.Immediate && StartEvent != StartTriggerType.InternalTimer && StartEvent != StartTriggerType.Internal) {
				throw new Exception("Invalid start event type");
			}
			ModulationContent entry;
			if (!ModulationCatalog.TryGetModulatedContent(ReferenceName, out entry)) {
				throw new Exception(string.Format("The name {0} is not in the uploaded ARB waveform catalog", ReferenceName));
			}
			if (!ModulationCatalog.EvaluateLicense(this.LicenseProxy, WaveformLicenseCatalog, ReferenceName)) {
				throw new Exception(string.Format("The name {0} cannot be played because there is no available license", ReferenceName));
			}
			#endregion Throw exceptions for invalid inputs

			if (IsSimulated) {
				return;
			}

			#region Engine API
			try {
				StopModulation();
			} catch (Exception ex) {
				throw new Exception("Unexpected error in ARB Abort", ex);
			}
			// -1 fills the duration position that PlayArbSubset uses for ShortTime.
			this.ConfigureArbPlayback(entry, -1);

			Apply();

			m_BBG.Start();
			#endregion Engine API

			// Marker CW waveforms do not replace the last user waveform name and do not set the
			// state flags.
			if (!ReferenceName.StartsWith(mMarkerCWReferencePrefix)) {
				LastPlayedReferenceName = ReferenceName;
				mModulationStateOn = true;
				mARBStateOn = true;
			}
		}

		/// <summary>
		/// Starts playback of the named content in the instrument's memory with a shortened duration.
		/// </summary>
		/// <param name="ReferenceName">The previously defined name which corresponds to the data that should be played.</param>
		/// <param name="ShortTime"> Time duration needed to Play the Arb. This is short time when compared to original file length.</param>
		/// <param name="StartEvent">The event used to begin playback of this ARB waveform.</param>
		/// <remarks>See also: <see cref="Agilent.ModularInstruments.Core.Modulation.Modulation"/>, the API help files, and remarks associated
		/// <exception cref="Exception">Will throw an exception if the ARB waveform has not been defined, or can not be played due to licensing restrictions.</exception>
		/// <remarks>
		/// The content is played for a shorter time when compared to original file duration.<para>
		/// The functionality available via the Playback paradigm is a generalization of the ARB HTTP command, which included arbitrary wave form generation and user designated trigger modes.</para>
		/// </remarks>
		public void PlayArbSubset(string ReferenceName, double ShortTime, StartTriggerType StartEvent = StartTriggerType.Immediate) {
			#region Throw exceptions for invalid inputs
			if (StartEvent != StartTriggerType.Immediate && StartEvent != StartTriggerType.InternalTimer && StartEvent != StartTriggerType.Internal) {
				throw new Exception("Invalid start event type");
			}
			ModulationContent entry;
			if (!ModulationCatalog.TryGetModulatedContent(ReferenceName, out entry)) {
				throw new Exception(string.Format("The name {0} is not in the uploaded ARB waveform catalog", ReferenceName));
			}
			if (!ModulationCatalog.EvaluateLicense(this.LicenseProxy, WaveformLicenseCatalog, ReferenceName)) {
				throw new Exception(string.Format("The name {0} cannot be played because there is no available license", ReferenceName));
			}
			#endregion Throw exceptions for invalid inputs

			if (IsSimulated) {
				return;
			}

			#region Engine API
			try {
				StopModulation();
			} catch (Exception ex) {
				throw new Exception("Unexpected error in ARB Abort", ex);
			}
			// When playback starts on the 10 MHz clock, ShortTime is rounded to a whole number of
			// periods where the 10 MHz clock and the sample clock align. At 30.72 MSa/s the lcm is
			// 3.84 GHz and the period is 12.5 us (125 clock cycles, 384 samples), so 1.01 ms
			// becomes 1.0125 ms. Math.Round sends halves to even, and anything under half a period
			// rounds to 0.
			if (this.StartPlaybackOn10MHzClock) {
				long aClockHz = 10000000;
				long bClockHz = (long)entry.SampleRate;
				long lcmClockHZ = lcm(aClockHz, bClockHz);
				double modRepPeriodSec = ((double)lcmClockHZ) / aClockHz / entry.SampleRate;
				ShortTime = Math.Round(ShortTime / modRepPeriodSec) * modRepPeriodSec;
			}
			ConfigureArbPlayback(entry, ShortTime);

			Apply();

			m_BBG.Start();
			#endregion Engine API
			if (!ReferenceName.StartsWith(mMarkerCWReferencePrefix)) {
				LastPlayedReferenceName = ReferenceName;
				mModulationStateOn = true;
				mARBStateOn = true;
			}
		}

		/// <summary>
		/// Playback the CW signal with Arb Markers using ARB player.
		/// Generate and Upload the cw arb if it does not exist or it doesn't contain what is needed.
		/// </summary>
		/// <param name="ReferenceName">
		/// The ReferenceName of the arb waveform for which we are going to add Arb markers. From this we will generate a CW signal with the marker.
		/// </param>
		public void PlayCWWithArbMarkers(string ReferenceName) {
			if (IsSimulated) {
				return;
			}
			// Only one marker CW is kept at a time. Its name is this prefix plus the source
			// waveform name.
			string cwReferenceName = mMarkerCWReferencePrefix + ReferenceName;
			ModulationContent markerContent;
			if (ModulationCatalog.TryGetModulatedContent(ReferenceName, out markerContent)) {
				// The source must have a first memory reference in DRAM, because its markers are
				// read back from there.
				if (markerContent.DramMemoryReferences[0] == null || markerContent.DramMemoryReferences[0].IsDram == false) {
					throw new Exception("Wrong ReferenceName for PlayCWWithArbMarkers");
				}
				// Same source as last time, so the CW is regenerated only if it has been removed
				// from the catalog.
				if (cwReferenceName.Equals(mLastMarkerCWReferenceName)) {
					ModulationContent cwForMarkerContents;
					if (!ModulationCatalog.TryGetModulatedContent(cwReferenceName, out cwForMarkerContents)) {
						GenerateAndUploadCwSignalWithArbMarker(markerContent, cwReferenceName);
					}
				} else {
					// Now remove the last cw signal with the arb markers
					RemoveArb(mLastMarkerCWReferenceName);
					// Update mLastMarkerCWReferenceName to current cw file name
					mLastMarkerCWReferenceName = cwReferenceName;
					// Generate the new cw signal with the arb markers
					GenerateAndUploadCwSignalWithArbMarker(markerContent, cwReferenceName);
				}
			} else {
				// An unknown name falls back to a plain CW without markers.
				PlayCwSignal();
				return;
			}
			#region Engine API
			try {
				StopModulation();
				// PlayArb stops playback again. Because of the prefix, it leaves
				// LastPlayedReferenceName on the user waveform.
				PlayArb(cwReferenceName);
			} catch (Exception ex) {
				throw new Exception("Unexpected error in ARB Abort", ex);
			}
			#endregion Engine API
		}


		/// <summary>
		/// Reads the first DRAM segment of entry back and keeps the low byte of the first word of
		/// each sample as its marker. It then uploads a CW of the same length and sample rate, so
		/// the markers keep their timing.
		/// </summary>
		private void GenerateAndUploadCwSignalWithArbMarker(ModulationContent entry, string CwReferenceName) {
			if (IsSimulated) {
				return;
			}
			try {
				//Extract first marker
				int[] data = new int[entry.DramMemoryReferences[0].Length * 2];
				byte[] marker0 = new byte[entry.DramMemoryReferences[0].Length];
				ArraySegment<int> segment = new ArraySegment<int>(data, 0, data.Length);
				// The current mux and DRAM enable values are saved so they can be restored after
				// the read.
				int oldMux = this.BBG.Reg.MuxEnable.Value;
				int oldDramEn = this.BBG.Reg.Control.Field(ControlBF_BBG.DramEn).Value;
				// reset dram interface
				this.BBG.Reg.Control.Field(ControlBF_BBG.DramEn).Value = 0;
				// Clearing and then setting DramEn, applying each step, resets the DRAM interface
				// before the read.
				this.BBG.Reg.Control.Apply();
				this.BBG.Reg.Control.Field(ControlBF_BBG.DramEn).Value = 1;
				this.BBG.Reg.Control.Apply();

				// Routes DRAM data to the processor for the read.
				this.BBG.Reg.MuxEnable.Field(MuxStreamBF.FromDram_ToProc).Value = 1;
				this.BBG.Reg.MuxEnable.Apply();

				this.BBG.TxFpga.ReadDram(entry.DramMemoryReferences[0].MemoryAddress, segment);

				// Waits 5 ns per word: 100,000 samples are 200,000 words, which is 1 ms.
				HiPerfTimer.BusyWait((data.Length) * 5.0e-9);
				this.BBG.Reg.MuxEnable.Value = oldMux;
				this.BBG.Reg.MuxEnable.Apply();
				this.BBG.Reg.Control.Field(ControlBF_BBG.DramEn).Value = oldDramEn;
				this.BBG.Reg.Control.Apply();

				for (int i = 0; i < marker0.Length; i++) {
					// There are two ints per sample, and only the low byte of the first one is
					// taken.
					marker0[i] = (byte)(data[2 * i] & 0xFF);
				}

				// Create waveform for cw signal
				var dataForCw = new double[(int)entry.DramMemoryReferences[0].Length * 2];
				for (int i = 0; i < (dataForCw.Length / 2); i++) {
					dataForCw[2 * i] = 1.0;
				}

				double SampleRate = entry.SampleRate;
				UploadArbDoublesWithMarkers(CwReferenceName, ref dataForCw, ref SampleRate, 1.0, 1.0, marker0, entry.RfBlankingMarker, entry.AlcHoldMarker);
			} catch (Exception ex) {
				throw new Exception("Unexpected error in GenerateAndUploadCwSignalWithArbMarker", ex);
			}
		}

		/// <summary>Stop ARB signal.</summary>
		public void StopModulation() {
			// Only stops the BBG. The catalog and memory are left untouched.
			m_BBG.Stop();
		}

		/// <summary>Removes the previously uploaded ARB with the given name, or any memory reference IDs held by a sequence.</summary>
		/// <param name="ReferenceName">The name which was used to identify the waveform, previously uploaded, used for removal from memory.</param>
		/// <param name="modulationStop">
		/// Option to stop the modulation before removing the arb. 
		/// If true, modulation will be stopped.
		/// If false, modulation will not be stopped.
		/// Default is true.
		/// </param>
		/// <exception cref="Exception">Will throw an exception if the specified valid is used by an ARB List, or ARB Sequence.  The user will have to remove those sequences or lists before removing the ARB from the instrument's memory</exception>
		/// <remarks>ARB I/Q waveforms can be removed individually.  When an waveform is no longer necessary, the user can remove it from the module catalog which recovers the memory.<br/><br/>
		/// NOTE: modulation is stopped prior to removing the arb from the instrument.  Applications are responsible for explicitly starting the playback at the user's leisure.  This should be seamless, but is necessary for the download process.
		/// </remarks>
		public void RemoveArb(string ReferenceName, bool modulationStop = true) {
			ModulationContent content;
			// An unknown name is ignored rather than reported.
			if (!ModulationCatalog.TryGetModulatedContent(ReferenceName, out content)) {
				return;
			}
			// Modulation is stopped before the reference check, so it stays stopped even if the
			// removal then throws.
			if (modulationStop) {
				m_BBG.Stop();
			}
			// Content still used by a list or sequence cannot be removed, and in that case the
			// catalog is left unchanged.
			if (content.ReferenceCount == 0) {
				if (!IsSimulated) {
					SourceChannel hwchannel = this.m_BBG.Channels[0];
					// Hardware segments are freed before the catalog entry is removed. In
					// simulation only the catalog changes.
					foreach (MemorySegment ms in content.DramMemoryReferences) {
						hwchannel.Arb.DramSegmentList.Remove(ms);
					}
				}
				this.ModulationCatalog.RemoveModulationContent(ReferenceName);
				// Scenario control streams are invalidated after every removal from the catalog.
				this.ModulationCatalog.InvalidateScenarioControlStreams();
			} else {
				throw new Exception(
					string.Format("The ARB referenced by {0} has {1} references by lists or sequences, it can not be removed before those lists  "+
					              "or sequences.", ReferenceName, content.ReferenceCount));
			}
		}

		/// <summary>Uploads the specified file to the moonstone data player memory, and allows the user to specify the IQ format, sample rate, RMS power, and markers that accompany the modulation data.</summary>
		/// <param name="ReferenceName">The name used to refer the this waveform form this point on.  This name will be used to play, query, and erase the ARB modulation files.</param>
		/// <param name="FileName">Name of the IQ file that should be imported.  This supports both the Moonstone binary format (16 bit fixed point I, Q) as well as the unformatted text file used by Waveform Architect.</param>
		/// <param name="format">Describes the layout of the modulation waveform file, including text, 16/32/64 bit, etc...</param>
		/// <param name="sampleRate">Sets the arbitrary or desired data rate in Hz.  This SHOULD be the rate at which the data was intended to be played back.  Because more modulation data can be imported into the instrument's memory than is available at sample rates.
		/// 
		/// UXG and PXG Signal Generators track maximum bandwidth settings in the lab studio scenario control loop.
		/// If the modulation data exceeds the b/w setting, an error is sent and min/max values are sent to the loop to let remote program know where
		/// to get the next update to use the maximum modulation bandwidth settings</param>
		/// <param name="rmsPower">Sets the expected RMS power of the modulation file.
		/// Current known analog low-pass spec is 120MHz, so sample rate limit is 240MSa/s. (90MHz spec need 180MSa/s, found 1dB diff at sample rate 175MHz.)
		/// Digital low-pass filter (used with Waveform architect) is design with spec 500MHz, worst case limit is 480MSa/s.
		/// </param>
		/// <param name="scaleFactor">Sets the overall scaling factor which is applied to the entire waveform.</param>
		/// <param name="rfBlankingMarker">Describes which of the available markers should be used for internal RFblanking signals.</param>
		/// <param name="alcHoldMarker">Describes which of the available markers should be used for internal ALCHold signals</param>
		/// <param name="markerPolarity">User method to force the markers to be inverted, using high-reject, or low-reject.</param>
		/// <remarks>Users can send IQ modulation data from MATLAB or other sources using this paradigm.
		/// The differences between this version of the function is that it accepts the reference to a FILE to be imported and played back, while the other function imports
		/// data directly from a array.<br/><br/>
		/// This method handles read failure
		/// </remarks>
		/// <seealso cref="SourceModule.RemoveArb(string,bool)"/>
		/// <exception cref="ApplicationException">Encountered an unhandled type trying to upload IQ.</exception>
		/// <example>"C:","Projects","Wifi_speed12","data","Coexistence_4MWiFiG1_Burst_clibratedWifiGen_1.txt"</example>
		public void UploadArbFile(string ReferenceName, string FileName, BinaryFileFormats format, double sampleRate,
															double rmsPower, double scaleFactor, Marker rfBlankingMarker, Marker alcHoldMarker, ushort markerPolarity = 0) {
			// Parameters are checked before the file is opened, so a bad value throws without
			// touching the catalog.
			ValidateUploadParameters(sampleRate, rmsPower, scaleFactor);
			bool entryAdded = false;

			try {
				using (BinaryIQReader iqreader = new BinaryIQReader(format, FileName)) {
					// Text and double files are stored as 64-bit IQ, and all other formats as
					// 32-bit IQ.
					ArbDataFormat arbFormat = ArbDataFormat.IQ32Bit;
					if (format == BinaryFileFormats.ASCII || format == BinaryFileFormats.Double) {
						arbFormat = ArbDataFormat.IQ64Bit;
					}
					ModulationContent avlEntry = new ModulationContent(sampleRate, rmsPower, arbFormat, iqreader.SamplesRemaining) {
						Name = ReferenceName,
						ScaleFactor = scaleFactor,
						RfBlankingMarker = rfBlankingMarker, AlcHoldMarker = alcHoldMarker, MarkerPolarity=markerPolarity
					};
					// The entry is added before reading so that each block's segment can be
					// attached to it.
					this.ModulationCatalog.Add(ReferenceName, avlEntry);
					// Set only after Add succeeds, so a failing Add does not remove an entry it
					// did not create.
					entryAdded = true;
					// Each block read becomes a separate segment of the same entry.
					while (!(iqreader.EndOfData)) {
						MemorySegment ms;
						int iqLength;
						switch (format) {
							case BinaryFileFormats.Double: {
									double[] readVals;
									iqreader.ReadBlock(out readVals, out iqLength);
									// Short blocks are lengthened with AppendArray to 256 values,
									// and iqLength is recomputed in pairs, so 256 values give 128.
									if (readVals.Length < SHORTEST_ARB_FOR_NO_DISTORTION)
									{
										readVals = AppendArray<double>(readVals, SHORTEST_ARB_FOR_NO_DISTORTION).ToArray();
										iqLength = readVals.Length / 2;
									}
									ms = new MemorySegment((uint)iqLength, ArbDataFormat.IQ64Bit);
									avlEntry.AddDramMemoryReference(ms);
									if (!IsSimulated) {
										SourceChannel hwchannel = this.m_BBG.Channels[0];
										hwchannel.Arb.DramSegmentList.Add(ms);
										hwchannel.Arb.SetMemory(ms, 0, new ArraySegment<double>(readVals));
									}
									break;
								}
							case BinaryFileFormats.Int16: {
									float[] readVals;
									iqreader.ReadBlock(out readVals, out iqLength);
									if (readVals.Length < SHORTEST_ARB_FOR_NO_DISTORTION)
									{
										readVals = AppendArray<float>(readVals, SHORTEST_ARB_FOR_NO_DISTORTION).ToArray();
										iqLength = readVals.Length / 2;
									}
									ms = new MemorySegment((uint)iqLength, ArbDataFormat.IQ32Bit);
									avlEntry.AddDramMemoryReference(ms);
									if (!IsSimulated) {
										SourceChannel hwchannel = this.m_BBG.Channels[0];
										hwchannel.Arb.DramSegmentList.Add(ms);
										hwchannel.Arb.SetMemory(ms, 0, new ArraySegment<float>(readVals));
									}
									break;
								}
							case BinaryFileFormats.Int32: {
									short[] readVals;
									iqreader.ReadBlock(out readVals, out iqLength);
									if (readVals.Length < SHORTEST_ARB_FOR_NO_DISTORTION)
									{
										readVals = AppendArray<short>(readVals, SHORTEST_ARB_FOR_NO_DISTORTION).ToArray();
										iqLength = readVals.Length / 2;
									}
									ms = new MemorySegment((uint)iqLength, ArbDataFormat.IQ32Bit);
									avlEntry.AddDramMemoryReference(ms);
									if (!IsSimulated) {
										SourceChannel hwchannel = this.m_BBG.Channels[0];
										hwchannel.Arb.DramSegmentList.Add(ms);
										hwchannel.Arb.SetMemory(ms, 0, new ArraySegment<short>(readVals));
									}
									break;
								}
							case BinaryFileFormats.ASCII: {
									double[] readVals;
									byte[] marksVals;
									iqreader.ReadBlock(out readVals, out marksVals, out iqLength);
									if (readVals.Length < SHORTEST_ARB_FOR_NO_DISTORTION)
									{
										readVals = AppendArray<double>(readVals, SHORTEST_ARB_FOR_NO_DISTORTION).ToArray();
										// Markers are one per IQ pair, so they are lengthened to
										// 128 to match the 256 values.
										marksVals = AppendArray<byte>(marksVals, 128).ToArray();
										iqLength = readVals.Length / 2;
									}
									ms = new MemorySegment((uint)iqLength, ArbDataFormat.IQ64Bit);
									avlEntry.AddDramMemoryReference(ms);
									if (!IsSimulated) {
										SourceChannel hwchannel = this.m_BBG.Channels[0];
										hwchannel.Arb.DramSegmentList.Add(ms);
										hwchannel.Arb.SetMemory(ms, 0, new ArraySegment<double>(readVals), new ArraySegment<byte>(marksVals));
									}
									break;
								}
							// Formats not listed here throw, and the catch below then removes the
							// entry.
							default:
								throw new ApplicationException(string.Format("Encountered an unhandled type {0} uploading IQ", Description.GetAttribute(format)));
						}
					}
				}
			} catch (Exception ex) {
				// The catalog entry is removed on any failure, and the original exception is kept
				// as the inner exception.
				if (entryAdded) {
					ModulationCatalog.RemoveModulationContent(ReferenceName);
				}
				throw new Exception(
					string.Format("An error occurred opening/reading the ARB file {0}\nMessage:{1}",
							FileName, ex.Message), ex);
			}
		}


		/// <summary>
		/// Upload an Encrypted WFMX file, which was generated using Waveform Architect, to the Module.
		/// This command will not Upload Multi-carrier WFMX waveform files.
		/// </summary>
		/// <param name="ReferenceName">The unique string used to refer to the uploaded waveform.</param>
		/// <param name="FileName">Filepath of the WFMX file to upload to the module.</param>
		/// <exception cref="Exception">Generic exception that could arise from invalid waveform names, API corruption, etc...</exception>
		/// <example>
		///		<code>UploadEncryptedArb("FourAntennaWaveform",
		///								 Path.Combine(Globals.Root, "v185070_4TxCDD_16QAM.wfmx"))</code>
		/// </example>
		public void UploadEncryptedArb(string ReferenceName, string FileName) {
			try {
				WfmFileReader wfmReader = new WfmFileReader(FileName);
				var header = wfmReader.Header;
				double SampleRate = header.Platform_SampleRate;
				double RMS_Power = header.Platform_RMS;
				ulong waveformLength = wfmReader.DataLength;

				// Four bytes per sample: 1,000 samples take 4,000 data bytes and 1,000 marker
				// bytes, one per sample.
				uint DataBufferSize = (uint)(waveformLength * 4);  //# of iq samples in uint8
				byte[] DataBuffer = new byte[DataBufferSize];
				int MarkersBufferSize = (int)(DataBufferSize);
				byte[] MarkersBuffer = new byte[MarkersBufferSize / 4];
				ulong readSize = wfmReader.GetData(DataBuffer, (int)DataBufferSize); // return value is "the number of readed iq samples". here the unit is I/Q sample rather than "byte"
				wfmReader.GetMarkers(MarkersBuffer, (int)(readSize / 4));
				wfmReader.Dispose();

				// create the mod entity in deviceEntry
				ModulationContent avlEntry = new ModulationContent(SampleRate, RMS_Power, ArbDataFormat.IQ64Bit, (uint)waveformLength) {
					Name = ReferenceName,
					RfBlankingMarker = Byte2MarkerType(header.Platform_PulseRouting),
					AlcHoldMarker = Byte2MarkerType(header.Platform_AlcHoldRouting),
					MarkerPolarity = header.Platform_MarkerPolarity,
					IsLicensed = (header.Base_RequiredOption != 0),
					LicenseSpecification = header.License_Specification,
					ScaleFactor = header.Platform_RuntimeScaling / 100.0,
					WaveformIdentifier = header.Base_UniqueWaveformId,
					ExpirationDate = WaveformLicenseCatalog.ComputeExpirationDate(header.Base_UniqueWaveformId)
				};

				// Runtime scaling in the header is a percentage and is stored divided by 100, so
				// 80 becomes 0.8. A nonzero required option marks the waveform as licensed.
				this.ModulationCatalog.Add(ReferenceName, avlEntry);
				// In simulation only the catalog entry is created.
				if (!this.IsSimulated) {
					SourceChannel hwchannel = this.m_BBG.Channels[0];
					byte[] prtMarker = null;
					double[] prtData = null;
					// FormatWaveformAndMarkerData produces the doubles and markers that are
					// written below.
					FormatWaveformAndMarkerData(DataBuffer, MarkersBuffer, waveformLength, out prtData, out prtMarker);
					MemorySegment ms = new MemorySegment((uint)waveformLength, ArbDataFormat.IQ64Bit);
					avlEntry.AddDramMemoryReference(ms);
					hwchannel.Arb.DramSegmentList.Add(ms);
					hwchannel.Arb.SetMemory(ms, 0, new ArraySegment<double>(prtData), new ArraySegment<byte>(prtMarker), true);
				}
			} catch (Exception e) {
				// Any failure removes the name from the catalog. The message is kept and the
				// original exception is wrapped.
				ModulationCatalog.RemoveModulationContent(ReferenceName);
				throw new Exception(e.Message, e);
			}
		}

		/// <summary>
		/// Uploads the specified IQ and Marks data into the module
		/// </summary>
		/// <param name="referenceName">The name used to refer the this waveform form this point on.</param>
		/// <param name="interleavedIQ">The IQ vector to send to the instrument to play.
		/// This is interleaved style, meaning interleavedIQ[0] = I, interleavedIQ[1] = Q, interleavedIQ[2]=I, interleavedIQ[3]=Q...</param>
		/// <param name="sampleRate">Sets the arbitrary or desired data rate in Hz.  This SHOULD be the rate at which the data was intended to be played back.  Because more modulation data can be imported into the instrument's memory than is available at sample rates below 120 MHz, the data will be stored in user 16k blocks.  
		/// 
		/// UXG and PXG Signal Generators track maximum bandwidth settings in the lab studio scenario control loop.
		/// If the modulation data exceeds the b/w setting, an error is sent and min/max values are sent to the loop to let remote program know where
		/// to get the next update to use the maximum modulation bandwidth settings</param>
		/// <param name="rmsPower">Sets the expected RMS power of the modulation file.
		/// Current known analog low-pass spec is 120MHz, so sample rate limit is 240MSa/s. (90MHz spec need 180MSa/s, found 1dB diff at sample rate 175MHz.)
		/// Digital low-pass filter (used with Waveform architect) is design with spec 500MHz, worst case limit is 480MSa/s.
		/// </param>
		/// <param name="scaleFactor">Sets the overall scaling factor which is applied to the entire waveform.</param>
		/// <param name="markers">Twice as long as the IQ vector.  This vector holds all of the marker data set separately from the IQ data.  Marker data indicates to the platform hardware to automatically perform a sanctioned action.<br/>
		/// 0x0 - No actions are generated.<br/>
		/// 0x1 - ALC Holds are generated.<br/>
		/// 0x2 - Reserved for future use.<br/>
		/// 0x3 - Both RFOut and MODOut are nulled.<br/>
		/// 0x4 - RFOut is nulled.<br/>
		/// 0x5 - MODOut is nulled.<br/><br/>
		/// NOTE:  Users should use the marker masks to obtain the desired hardware triggers from the markers vector.
		/// </param>
		/// <param name="rfBlankingMarker">Describes which of the available markers should be used for internal RFblanking signals.</param>
		/// <param name="alcHoldMarker">Describes which of the available markers should be used for internal ALCHold signals</param>
		/// <param name="isLicensed">Indicates whether this waveform requires a license.</param>
		/// <param name="licenseSpecification">Defines the license spec.</param>
		/// <param name="waveformIdentifier">Unique identifier corresponding to this waveform.</param>
		/// <remarks>
		/// This method handles read failure
		/// </remarks>
		/// <seealso cref="SourceModule.RemoveArb(string,bool)"/>
		public void UploadArbDm(string referenceName, double[] interleavedIQ, double sampleRate, double rmsPower, double scaleFactor, byte[] markers, Marker rfBlankingMarker, Marker alcHoldMarker, bool isLicensed = false, string licenseSpecification = "", uint waveformIdentifier = 0u) {
			// One marker per IQ pair: 512 interleaved values need 256 markers.
			if (markers.Length != interleavedIQ.Length / 2) {
				throw new Exception("Interleaved IQ vector length must be twice the length of the Marks vector");
			}
			ValidateUploadParameters(sampleRate, rmsPower, scaleFactor);
			// Short input is lengthened with AppendArray to 256 values, and the markers to 128.
			if (interleavedIQ.Length < SHORTEST_ARB_FOR_NO_DISTORTION) {
				interleavedIQ = AppendArray<double>(interleavedIQ, SHORTEST_ARB_FOR_NO_DISTORTION).ToArray();
				markers = AppendArray<byte>(markers, 128).ToArray();
			}
			// The segment length is in IQ pairs, half the interleaved length.
			MemorySegment ms = new MemorySegment((uint)(interleavedIQ.Length / 2), ArbDataFormat.IQ64Bit);
			ModulationContent avlEntry = new ModulationContent(sampleRate, rmsPower, ArbDataFormat.IQ64Bit, ms) {
				Name = referenceName,
				ScaleFactor = scaleFactor,
				RfBlankingMarker = rfBlankingMarker,
				AlcHoldMarker = alcHoldMarker,
				IsLicensed = isLicensed,
				LicenseSpecification = licenseSpecification,
				WaveformIdentifier = waveformIdentifier
			};
			try {
				ModulationCatalog.Add(referenceName, avlEntry);
				if (!IsSimulated) {
					SourceChannel hwchannel = this.m_BBG.Channels[0];
					hwchannel.Arb.DramSegmentList.Add(ms);
					hwchannel.Arb.SetMemory(ms, 0, new ArraySegment<double>(interleavedIQ), new ArraySegment<byte>(markers));
				}
			} catch (OutOfMemoryException ex) {
				// Only an OutOfMemoryException removes the entry before it is rethrown as a host
				// memory error.
				ModulationCatalog.RemoveModulationContent(referenceName);
				throw new Exception("Not enough physical host memory to transform IQ data.", ex);
			}
		}
		#endregion ARB API
	}



	#endregion
}
