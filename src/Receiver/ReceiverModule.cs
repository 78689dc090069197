/*
 * Drives a receiver module built from four sub-modules: digitizer, down-converter, RFIO and power
 * supply. The constructor creates them in a fixed slot order, and when the module is paired with a
 * transceiver it shares the RFIO and power supply with it. Start-up runs FinishConstruction, a
 * carrier reset, plug-in power-up and a property sync before Apply. Property setters mark
 * pending-change bits, and UpdateRegValues turns those bits into sub-module settings in
 * down-converter, RFIO, power supply, digitizer order before ApplyRegValuesToHw writes the
 * registers out in a similar sequence. Acquisition methods configure digitizer channel 0, register
 * wait objects for the trigger and done events, restart the digitizer, and scale fetched data by
 * an RF input level derived from the front-end gain. Software latches can freeze calibration and
 * debug properties, and Save/Recall snapshot the settings around the hardware re-initialisation
 * that follows recovery of the external reference.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Text;
using System.Threading;
using Agilent.ModularInstruments;
using Agilent.ModularInstruments.Common.IO;
using Agilent.ModularInstruments.Core.ABus;
using Agilent.ModularInstruments.Core.Board;
using Agilent.ModularInstruments.Core.DspLib;
using Agilent.ModularInstruments.Core.Events;
using Agilent.ModularInstruments.Core.FileSystem;
using Agilent.ModularInstruments.Core.Flash;
using Agilent.ModularInstruments.Core.License;
using Agilent.ModularInstruments.Core.Module;
using Agilent.ModularInstruments.Core.Register;
using Agilent.ModularInstruments.Core.Secure;
using Agilent.ModularInstruments.Core.Settings;
using Agilent.ModularInstruments.Core.Utility;
using static Agilent.ModularInstruments.M9214.MoonstoneAPI.Filter;
using Agilent.ModularInstruments.Receiver;
using Agilent.ModularInstruments.Trigger;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Digitizer;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.DownConverter;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.PowerSupply;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio;
using Agilent.MimeVia.ModuleDriver.TRxModule.Common;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver;
using Agilent.MimeVia.ModuleDriver.TRxModule.Peer2Peer;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Receiver
{
	public partial class ReceiverModule : CommonParentModule, IModule, IInstrument, IReceiver, IModuleService
	{
		private ReceiverReg Reg { get { return (ReceiverReg)CommonReg; } }
		/// <summary>
		/// Names for the four sub-modules. Each is used once when its sub-module is constructed and
		/// again as the Name of its mEntries slot.
		/// </summary>
		private const string DIGITIZER_NAME = "Digitizer";
		private const string DOWNCONVERTER_NAME = "DownConverter";
		private const string RFIO_NAME = "RFIO";
		private const string POWERSUPPLY_NAME = "PowerSupply";
		/// <summary>
		/// Public delegate field raised near the end of InitHardwareAfterExtRefRecover. It fires
		/// after Recall and the forced Apply, and before digitizer measurements are unlocked again.
		/// </summary>
		public System.EventHandler SignalResetAfterExtRefRecover;

		/// <summary>
		/// Created lazily by the trigger self-tests. Each ABus reading those tests take is appended
		/// as a pass/fail SelfTestMeasurement.
		/// </summary>
		private List<SelfTestMeasurement> mSelfTestLog;
		/// <summary>
		/// Stored in the base field mABus. The getter casts it back, so only a ReceiverABus may be
		/// assigned; FinishConstruction does this.
		/// </summary>
		public ReceiverABus ABus
		{
			get
			{
				return (ReceiverABus)mABus;
			}
			set
			{
				mABus = value;
			}
		}
		private Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Digitizer.DigitizerSubModule mDigitizer;
		private Agilent.MimeVia.ModuleDriver.TRxModule.Boards.DownConverter.DownConverterSubModule mDownConverter;
		private Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio.RFIO_SubModule m_rfioSubModule;
		/// <summary>
		/// Stays null for a standalone receiver. In that case the RFIO and power supply belong to
		/// this module alone, and TransceiverModule throws.
		/// </summary>
		private Transceiver m_associatedTransceiver = null;
		private Agilent.MimeVia.ModuleDriver.TRxModule.Boards.PowerSupply.PowerSupplySubModule mPowerSupply;

		/// <summary>
		/// Acquisition parameter objects. They are built in the constructor from the shared
		/// sample-count and bandwidth limits below.
		/// </summary>
		private Acquisition.IQAcquisition mIQAcquisition;
		private Acquisition.PowerAcquisition mPowerAcquisition;
		private Acquisition.SpectrumAcquisition mSpectrumAcquisition;
		private AcquisitionMode mAcquisitionMode;
		private double mFrequency;
		private double mFEGain;
		private double mFEGainState;
		private double mPower;
		private bool mFEGainModeAuto = true;
		/// <summary>
		/// Front-end gain in dBm is limited to ±100. The gain-state limits of -44 to 32 match the
		/// clamp that UpdateFeGain applies in manual mode.
		/// </summary>
		private PropertyLimits<double> mLimitsFEGaindBm;
		private PropertyLimits<double> mLimitsFEGainState;
		/// <summary>
		/// Sample counts run from 2 up to 536870912 (2^29). Bandwidth runs from 1 Hz to 160 MHz,
		/// which is also the default IF bandwidth.
		/// </summary>
		private PropertyLimits<int> mSamplesLimits;
		private PropertyLimits<double> mBWLimits;

		/// <summary>
		/// Each row holds name, unit, nominal, lower limit and upper limit. The temperature row
		/// adds a flag and a message whose {0} and {1} placeholders take the model and the slot.
		/// </summary>
		private const string DEFAULT_ABUS_TEST_CONFIGURATION =
		   "RefVolt_5V,         V,   5,   4.74,  5.29\n" +
		   "Backplane_12V,      V,  12,  11.14, 12.5\n" +
		   "Backplane_3_3V,     V, 3.3,   3.02,  3.4\n" +
		   "SlugConnector_28V,  V,  28,  26.0,  30.0\n" +
		   "SlugConnector_8V,   V,   8,   6.0,  10.0\n" +
		   "SlugConnector_15V,  V,  15,  13.99, 16.03\n" +
		   "SlugConnector_5_4V, V, 5.4,   4.98,  5.75\n" +
		   "SlugConnector_n7V,  V,  -7,  -7.49, -6.64\n" +
		   "SlugConnector_n15V, V, -15, -16.04,-14.19\n" +
		   "Analog_29V,         V,  29,  28.0,  30.0\n" +
		   "Analog_9V,          V,   9,   8.0,  10.0\n" +
		   "Analog_16V,         V,  16,  15.15, 17.08\n" +
		   "Analog_6_2V,        V, 6.2,   5.5,   6.9\n" +
		   "Analog_n8V,         V,  -8,  -8.75, -7.25\n" +
		   "Analog_n16V,        V, -16, -17.19,-15.25\n" +
		   "Digital_2_5V,       V, 2.5,   2.36,  2.67\n" +
		   "Digital_1_8V,       V, 1.8,   1.69,  1.91\n" +
		   "Digital_1_2V,       V, 1.2,   1.1,   1.3\n" +
		   "DigitalGTP_1_2V,    V, 1.2,   1.1,   1.3\n" +
		   "TempSensor,         C,  25,   0.0,  75.0, true, Module {0} in slot {1}:  INFO  Please check air flow and fan speed.\n\n";
		/// <summary>
		/// True only while Close is forwarding to the paired transceiver. A re-entrant Close during
		/// that call then takes the local close path instead of forwarding again.
		/// </summary>
		internal bool m_calledFromTransceiver = false;
		/// <summary>
		/// Set on the first local close so that base.Close and the nulling of sub-module references
		/// happen only once.
		/// </summary>
		private bool isClosing;
		/// <summary>
		/// A reference reading below this many volts on the first ABus value counts as a missing
		/// external reference.
		/// </summary>
		private const double REFERENCE_MISSING_VOLTAGE = 0.1;
		private double m_BasebandFrequencyOffset;
		private RFIOPort mPortIn;
		private bool mLoopBackEnabled;
		private double mIFBandwidth = 160e6;
		/// <summary>
		/// SignalTriggered is set by ArmAndWait and reused by IsArmed. SignalDone is overwritten by
		/// ArmAndWait and by every IsTriggered call.
		/// </summary>
		private ICoreWaitObject SignalTriggered;
		private ICoreWaitObject SignalDone;

		/// <summary>
		/// One source list per logical trigger, returned by TriggerSupportedReceiver when
		/// CreateTriggers builds the trigger objects.
		/// </summary>
		private static readonly TriggerSource[] mTriggerSources1;
		private static readonly TriggerSource[] mTriggerSources2;
		private static readonly TriggerSource[] mTriggerSources3;
		private static readonly TriggerSource[] mTriggerSources4;
		private static readonly TriggerSource[] mTriggerSources5;
		private static readonly TriggerSource[] mTriggerSources6;
		private static readonly TriggerSource[] mTriggerSources7;
		/// <summary>
		/// Counted by OnTriggerDetected during the front-panel self-tests. The AutoResetEvent wakes
		/// one WaitOne per Set and then clears itself.
		/// </summary>
		private int mTriggerCount;
		private readonly AutoResetEvent mTriggerEvent = new AutoResetEvent(false);

		/// <summary>
		/// Rows of four integers read by LoadFeGainTable. AutoFEGainStateIndex refuses any index at
		/// or beyond its row count.
		/// </summary>
		internal List<int[]> FEGainStateTable;
		private const double ADCHeadroom = 5.0;
		/// <summary>
		/// Filled from the band CSV in FinishConstruction and scanned in file order by
		/// CheckInSpecialFrequencyBand.
		/// </summary>
		private List<FrequencyBandWithShiftedIF> mFrequencyBandWithShiftedIFTable;
		private bool m_InSpecialFrequencyBand;
		/// <summary>
		/// Fallback band covering 0 to 6 GHz with no IF offset, all three bandwidth flags set and
		/// band index -1, meaning any band. CheckInSpecialFrequencyBand selects it whenever no
		/// table row matches.
		/// </summary>
		private FrequencyBandWithShiftedIF DefaultFrequencyBand = new FrequencyBandWithShiftedIF
		{
			bandIndex = -1,
			startFreq = 0,
			stopFreq = 6e9,
			ifOffset = 0,
			maxSpan = 160e6,
			_160M = true,
			_80M = true,
			_40M = true
		};

		/// <summary>
		/// Backing fields for latch-guarded properties. Each setter returns early, leaving the
		/// field alone, while its software latch is Locked.
		/// </summary>
		private bool m_triggerSaveNullingDAC;
		private int m_triggerFeedThrough = 255;
		private int m_lockBand = -1;
		private bool m_useStepCalCorrection;
		private bool m_useLoNullingCorrection;
		private bool m_useVcoTuningCorrection;
		private bool m_useRfTriggerCorrection;
		private bool m_useIfSlopeCorrection;
		private bool m_useIfAttenCorrection;
		private bool m_useRfCorrection;
		private bool m_useExtRfCorrection;
		private bool m_useOptimumMixerLevelOffset;
		private bool m_useTemperatureCorrection;
		private bool m_useCalDiskFile;
		/// <summary>
		/// The sentinel scale factor. ActualRfInputLevel treats exactly this value as "no scale
		/// factor given" and then returns the mixer input level.
		/// </summary>
		private const double ScaleFactorDefault = 65535.0;
		private double m_ScaleFactorLatch = ScaleFactorDefault;
		/// <summary>
		/// The IF output filter that IfFilter last requested. ResetIFBWToLatchValue forces it back
		/// onto the down-converter while the filter latch is locked.
		/// </summary>
		private IfOutputFilters m_ifOutputFiltersLatchValue = (IfOutputFilters)Enum.ToObject(typeof(IfOutputFilters), 2);
		private bool m_IFBWAutoMode = true;
		private bool m_UseShiftIF;
		private bool m_UseIFResponse2Offset;
		private bool m_UseShiftedFrequencyForCal = true;
		private bool m_UseAllCalFilterTaps = true;
		private double m_RfTriggerTimeNegHold = 1000;
		private double m_RfTriggerTimePosHold = 5000;
		/// <summary>
		/// Started when the object is built; RunTime reports its elapsed whole seconds.
		/// </summary>
		private Stopwatch m_RunWatch = Stopwatch.StartNew();
		private bool m_ForceImageProtectionEnabled;
		private bool m_FetchIntEnabled;
		private int m_FetchIntCount = 1;
		private bool mClipFeGainState;
		/// <summary>
		/// Snapshot that Save fills and Recall restores; it stays null until the first Save.
		/// </summary>
		private ReceiverModuleState BackupState;
		/// <summary>
		/// Filled by InitializePeerToPeerPorts with a single port that wraps the digitizer's first
		/// port.
		/// </summary>
		public IPeerToPeerPort[] mAvailablePeerToPeerPortsDigitizer;
		public const int PRIMARY_MEASUREMENT_CHANNEL = 0;
		/// <summary>
		/// Starts as Unknown. CheckPostAcquisitionOverloadState reads the hardware only while the
		/// state is still Unknown, then caches the answer.
		/// </summary>
		private OverloadDetectState mOverloadDetectState;

		/// <summary>
		/// Full linear convolution: result has a.Length + b.Length - 1 entries. Array.Resize keeps
		/// any existing elements and the loop adds onto them, so pass an empty or zeroed array.
		/// Example: a = [1, 2] and b = [3, 4] give [3, 10, 8].
		/// </summary>
		private void Convolution(double[] a, double[] b, ref double[] result)
		{
			try
			{
				var aSize = a.Length;
				var bSize = b.Length;
				var resultSize = aSize + bSize - 1;
				Array.Resize(ref result, resultSize);
				for (var i = 0; i < resultSize; i++)
				{
					// j stops at i and at the end of a, and the check below skips terms whose b
					// index would pass the end of b. Together these keep every product inside both
					// arrays.
					for (var j = 0; j < aSize && j <= i; j++)
					{
						if (i - j < bSize)
							result[i] += a[j] * b[i - j];
					}
				}
			}
			catch (Exception)
			{
				// The original exception is replaced by one with a fixed message and is not
				// attached as an inner exception.
				throw new Exception("Convolution error");
			}
		}
		/// <summary>
		/// Symmetric nine-point filter with wrap-around. Each output is the sample itself plus each
		/// pair of neighbours at distance 4, 3, 2 and 1 weighted by FDP[0] to FDP[3]. Indices wrap
		/// modulo the length, so sample 0 of an 8-sample record uses samples 4 and 4, then 5 and 3,
		/// 6 and 2, and 7 and 1.
		/// </summary>
		private void FDPConvolution(double[] IQ, ref double[] result)
		{
			var FDP = new double[4]
			{ 0.001951217651367, -0.044082641601563, 0.271545410156250, -0.729377746582031 };
			var samples = IQ.Length;
			var resultSamples = samples + FDP.Length - 1;
			try
			{
				if (IQ == null)
				{
					throw new Exception("empty input data");
				}
				if (result == null)
				{
					result = new double[resultSamples];
				}
				// The result grows to samples + 3 entries, but only the first samples entries are
				// written. The last three keep whatever they held before, which is zero for a new
				// array.
				Array.Resize(ref result, resultSamples);
				for (var i = 0; i < samples; i++)
				{
					// Adding samples before the modulo keeps the index non-negative only when
					// samples is at least 4. With 3 samples, i = 0 gives -1 and the catch below
					// converts the resulting error.
					result[i] = (IQ[((i - 4 + samples) % samples)] + IQ[(i + 4) % samples]) * FDP[0] +
					   (IQ[((i - 3 + samples) % samples)] + IQ[(i + 3) % samples]) * FDP[1] +
					   (IQ[((i - 2 + samples) % samples)] + IQ[(i + 2) % samples]) * FDP[2] +
					   (IQ[((i - 1 + samples) % samples)] + IQ[(i + 1) % samples]) * FDP[3] + IQ[i];
				}
			}
			catch (Exception)
			{
				throw new Exception("FDPConvolution error");
			}
		}

		/// <summary>
		/// Standalone form: chains to the main constructor with no transceiver.
		/// </summary>
		public ReceiverModule(string moduleName, int deviceID, ISession visaSession, IRegDriver regDriver, Dictionary<string, string> options)
			: this(null, moduleName, deviceID, visaSession, regDriver, options)
		{
		}

		/// <summary>
		/// Builds all four sub-modules and the acquisition objects. Hardware is not touched here;
		/// FinishConstruction and Initialize do that later.
		/// </summary>
		public ReceiverModule(Transceiver associatedTransceiver, string moduleName, int deviceID, ISession visaSession, IRegDriver regDriver, Dictionary<string, string> options)
			: base(4, moduleName, deviceID, visaSession, regDriver, options)
		{
			m_associatedTransceiver = associatedTransceiver;
			if (m_associatedTransceiver != null)
			{
				// Registers this receiver with the transceiver before any sub-module exists, so
				// the transceiver already knows it when GetRfioModule is asked below.
				m_associatedTransceiver.Register(this);
			}
			SelfTestManager.RootFolder = Transceiver.InternalFileRootFolder;
			// A new register set with the plug-in, 64-bit plug-in and carrier dirty bits cleared,
			// so the first apply does not see stale pending writes.
			RegManager = new ReceiverReg(ModuleName, this);
			CommonReg.RegArrayPlugInDirtyBit.IsDirty = false;
			CommonReg.RegArrayPlugIn64DirtyBit.IsDirty = false;
			CommonReg.RegArrayCarrierDirtyBit.IsDirty = false;
			// Lock object shared by the down-converter, RFIO and power supply created here; the
			// digitizer is not given it.
			SubLockObject = new object();
			mDigitizer = new DigitizerSubModule(DIGITIZER_NAME, 0, this, options);
			mDownConverter = new DownConverterSubModule(DOWNCONVERTER_NAME, 0, this, SubLockObject, options);
			// A standalone receiver owns its RFIO. A paired receiver reuses the transceiver's
			// RFIO, and if none exists yet it creates one and registers it so the transmit side
			// can share it.
			if (m_associatedTransceiver == null)
			{
				m_rfioSubModule = new RFIO_SubModule(RFIO_NAME, 0, this, SubLockObject, options);
			}
			else
			{
				m_rfioSubModule = m_associatedTransceiver.GetRfioModule(this);
				if (m_rfioSubModule == null)
				{
					m_rfioSubModule = new RFIO_SubModule(RFIO_NAME, 0, this, SubLockObject, options);
					m_associatedTransceiver.RegisterSubModule(m_rfioSubModule);
				}
			}
			// Runs in every branch, so a shared RFIO always points at this receiver.
			m_rfioSubModule.SetReceiverModule(this);
			mPowerSupply = new PowerSupplySubModule(POWERSUPPLY_NAME, 0, this, SubLockObject, options);
			if (m_associatedTransceiver != null)
			{
				// The power supply is always created here and, when paired, handed to the
				// transceiver.
				m_associatedTransceiver.RegisterSubModule(mPowerSupply);
			}

			// The slot order matches the ReceiverSubModules enum used by GetBoard. Only the power
			// supply's board is known now; CreateAllBoards fills the other three.
			mEntries[0] = new SubModuleEntry { Name = DIGITIZER_NAME, Board = null, SubModule = mDigitizer };
			mEntries[1] = new SubModuleEntry { Name = DOWNCONVERTER_NAME, Board = null, SubModule = mDownConverter };
			mEntries[2] = new SubModuleEntry { Name = RFIO_NAME, Board = null, SubModule = m_rfioSubModule };
			mEntries[3] = new SubModuleEntry { Name = POWERSUPPLY_NAME, Board = mPowerSupply.Board, SubModule = mPowerSupply };

			mLimitsFEGaindBm = new PropertyLimits<double>(-100.0, 100.0);
			mLimitsFEGainState = new PropertyLimits<double>(-44.0, 32.0);
			// NaN marks gain and power as not yet set, until ResetParentProperties or UpdateFeGain
			// assigns them.
			mFEGain = double.NaN;
			mPower = double.NaN;
			// The internal fixture-loss collection is current until SetupFixtureLoss selects a
			// sequenced one.
			mFixtureLoss = new FixtureLossCollection();
			mFixtureLossCurrent = mFixtureLoss;
			mFrequencyBandWithShiftedIFTable = new List<FrequencyBandWithShiftedIF>();
			mSamplesLimits = new PropertyLimits<int>(2, 536870912);
			mBWLimits = new PropertyLimits<double>(1.0, 160e6);
			mIQAcquisition = new Acquisition.IQAcquisition(mSamplesLimits);
			mSpectrumAcquisition = new Acquisition.SpectrumAcquisition(mBWLimits, mSamplesLimits);
			mPowerAcquisition = new Acquisition.PowerAcquisition(mBWLimits, mSamplesLimits);
			// Cleared here so the one-time setup in FinishConstruction still runs.
			IsFinishedConstruction = false;
			// Needs mDigitizer, which was created above.
			InitializePeerToPeerPorts();
		}

		public override string LicenseModelNumber
		{
			get
			{
				return SecureSettings.LicenseModelName;
			}
		}

		/// <summary>
		/// A paired receiver closes through its transceiver. A standalone receiver, or a re-entrant
		/// call made while the transceiver is closing, runs the local close once and drops its cal
		/// model, power supply and RFIO references.
		/// </summary>
		public override void Close()
		{
			if ((!m_calledFromTransceiver) && (m_associatedTransceiver != null))
			{
				m_calledFromTransceiver = true;
				m_associatedTransceiver.Close();
				m_calledFromTransceiver = false;
			}
			else if (!isClosing)
			{
				isClosing = true;
				base.Close();
				CalModel = null;
				mPowerSupply = null;
				m_rfioSubModule = null;
			}

		}

		public override bool PlugInPresent
		{
			get
			{
				return true;
			}
		}
		/// <summary>
		/// Returns four sessions indexed by purpose. A mock session is reused for all four. A real
		/// VISA session keeps the original at 0, gets a new read-DMA session at 1 and a new
		/// write-DMA session at 2, and reuses the write session at 3.
		/// </summary>
		protected override ISession[] CreatePxiSessions(Agilent.ModularInstruments.Common.IO.ISession session)
		{
			var isMock = (session is MockSession);

			if (isMock)
			{
				return new ISession[] { session, session, session, session };
			}

			// Any session that is not a mock must be a VisaSession, or this cast throws.
			var visaSession = (VisaSession)session;
			var pxiSessions = new Agilent.ModularInstruments.Common.IO.ISession[] { session, null, null, null };

			pxiSessions[1] = visaSession.NewSession();
			SetVisaSessionDmaAttributes(pxiSessions[1], AbstractCoreModule.DMA.Read); // START pipe is read only

			pxiSessions[2] = visaSession.NewSession();
			SetVisaSessionDmaAttributes(pxiSessions[2], AbstractCoreModule.DMA.Write); // DATA pipe is write only
			pxiSessions[3] = pxiSessions[2];
			return pxiSessions;
		}

		public override double Temperature
		{
			get
			{
				return mDownConverter.Temperature;
			}
		}

		/// <summary>
		/// Forwards an averaged temperature read to the down-converter; averages defaults to one
		/// reading.
		/// </summary>
		public double TemperatureQ(ushort averages = 1)
		{
			return mDownConverter.TemperatureQ(averages);
		}

		protected override IBitField LedStatusBitField { get { return Reg.Control.Field(Boards.Digitizer.ControlBF_Digitizer.SyncAssert); } } // Yes, Digitizer

		/// <summary>
		/// Order matters: registers and boards must exist before the carrier reset, the plug-ins
		/// must be powered before events are wired, and the property sync must precede Apply so the
		/// first write reflects consistent sub-module values.
		/// </summary>
		public override void Initialize()
		{
			FinishConstruction();
			InitializeCarrierBoard();
			InitializePluginBoards();
			SyncPropertiesWithSubModules();
			Apply();
		}

		/// <summary>
		/// Installs the slug event handler, then reinitialises down-converter events on plug-in
		/// registers 16 and 17 and turns the step-cal switch off.
		/// </summary>
		public override void InitEvent()
		{
			slugEventHandler = new System.EventHandler(SlugEventParser);
			AddSlugEvent();
			DownConverter.InitEvent(Reg.GetRegForPlugIn(16), Reg.GetRegForPlugIn(17));
			DownConverter.StepCalSwitch = false;
		}
		/// <summary>
		/// The handler is attached and any pending User1 event is cleared before the event is
		/// enabled, so a stale event does not reach the new handler.
		/// </summary>
		public override void AddSlugEvent()
		{
			Digitizer.Events.S2C_User1 += slugEventHandler;
			DownConverter.InitEvent(Reg.GetRegForPlugIn(16), Reg.GetRegForPlugIn(17));
			Digitizer.ClearEvent(BoardPlugInEvents.User1);
			Digitizer.Events.EnableEvent(BoardPlugInEvents.User1);
		}
		/// <summary>
		/// Reverses AddSlugEvent: detaches the handler, clears and disables User1, then disables
		/// the down-converter events on the same two registers.
		/// </summary>
		public override void RemoveSlugEvent()
		{
			Digitizer.Events.S2C_User1 -= slugEventHandler;
			Digitizer.ClearEvent(BoardPlugInEvents.User1);
			Digitizer.Events.DisableEvent(BoardPlugInEvents.User1);
			DownConverter.DisableEvent(Reg.GetRegForPlugIn(16), Reg.GetRegForPlugIn(17));
		}

		/// <summary>
		/// Decodes LO1 and LO2 lock changes. It refreshes the plug-in registers, reads status (15),
		/// event (16) and event status (17), and writes 0xFF back to the event register. It then
		/// raises lock or unlock events, updates the VCO unlock flags, and tracks whether the
		/// external reference is missing.
		/// </summary>
		public override void SlugEventParser(object sender, System.EventArgs args)
		{
			// The lock object belongs to the paired transceiver, and TransceiverModule throws when
			// there is none, so this handler needs a transceiver.
			lock (TransceiverModule.HandlingSlugEvent)
			{
				var regCarrierEvent = Reg.GetRegForPlugIn(16);
				var regCarrierEventStatus = Reg.GetRegForPlugIn(17);
				var SlugStatus = Reg.GetRegForPlugIn(15);

				// Refreshes the plug-in register copies from hardware so the three reads below see
				// current values.
				DownConverter.Reg.UpdatePlugInRegistersFromHw();

				var slugStatus = SlugStatus.Read();
				var whichEvent = regCarrierEvent.Read();
				var eventStatus = regCarrierEventStatus.Read();

				regCarrierEvent.Write(0xFF);

				// Only events whose status bit is also set count. Example: whichEvent 0b11 with
				// eventStatus 0b01 leaves only bit 0.
				var event1 = whichEvent & eventStatus;

				// Events that involve neither LO1 nor LO2 are ignored after the event register has
				// been written.
				if ((event1 & ((1 << (int)(DownConverterModule.DownConverterSubModules.Lo1PLL)) | (1 << (int)(DownConverterModule.DownConverterSubModules.Lo2PLL)))) == 0)
				{
					return;
				}
				TransceiverModule.AddLogIntoFile(string.Format("Event coming from Receiver Module, whichEvent = {0}, slugStatus = {1}", event1, slugStatus));
				if ((event1 & (1 << (int)(DownConverterModule.DownConverterSubModules.Lo1PLL))) != 0)
				{
					// When both the event value and the slug status read back as the FPGA
					// read-error code, the registers cannot be trusted. The whole transceiver is
					// reinitialised and decoding stops.
					if ((event1 == (int)FPGA_ERROR.READ_ERROR) && (slugStatus == (int)FPGA_ERROR.READ_ERROR))
					{
						TransceiverModule.AddLogIntoFile("Reinit transceiver after reading EVENT and Status error.");
						TransceiverModule.InitHardwareAfterExtRefRecover();
						return;
					}

					// A clear LO1 status bit means LO1 is locked. If the reference had been
					// flagged missing and the ABus now shows it, the flag is cleared and the
					// hardware is reinitialised.
					if ((slugStatus & (1 << (int)(DownConverterModule.DownConverterSubModules.Lo1PLL))) == 0)
					{
						DownConverter.RaiseSlugEvent(AbstractCommonSlug.SlugEventBits.Lo1Lock);
						if (TransceiverModule.ExtRefMissingFlag && CheckExtRefABusStatus())
						{
							TransceiverModule.ExtRefMissingFlag = false;
							TransceiverModule.AddLogIntoFile("ExtRefMissing is set to false in Receiver Module");
							DownConverter.RaiseSlugEvent(AbstractCommonSlug.SlugEventBits.ExtRefRecover);
							TransceiverModule.InitHardwareAfterExtRefRecover();
						}
						DownConverter.VCOCntrl.Vco1.UnLocked = false;
						TransceiverModule.AddLogIntoFile("Set Recevier LO1 unlock = false");

					}
					else
					{
						DownConverter.RaiseSlugEvent(AbstractCommonSlug.SlugEventBits.Lo1Unlock);
						// On LO1 unlock the reference is checked only if it is not already flagged
						// missing, so the missing event is raised once per loss.
						if (!TransceiverModule.ExtRefMissingFlag && !CheckExtRefABusStatus())
						{
							TransceiverModule.ExtRefMissingFlag = true;
							DownConverter.RaiseSlugEvent(AbstractCommonSlug.SlugEventBits.ExtRefMissing);
							TransceiverModule.AddLogIntoFile("ExtRefMissing is set to true in Receiver Module");
						}
						DownConverter.VCOCntrl.Vco1.UnLocked = true;
						TransceiverModule.AddLogIntoFile("Set Receiver LO1 unlock = true");
					}
				}
				// LO2 is checked independently of LO1, so one call can report changes on both
				// loops.
				if ((event1 & (1 << (int)(DownConverterModule.DownConverterSubModules.Lo2PLL))) != 0)
				{
					if ((slugStatus & (1 << (int)(DownConverterModule.DownConverterSubModules.Lo2PLL))) == 0)
					{
						DownConverter.RaiseSlugEvent(AbstractCommonSlug.SlugEventBits.Lo2Lock);
						DownConverter.VCOCntrl.Vco2.UnLocked = false;
						TransceiverModule.AddLogIntoFile("Set Receiver LO2 unlock = false");
					}
					else
					{
						DownConverter.RaiseSlugEvent(AbstractCommonSlug.SlugEventBits.Lo2Unlock);
						DownConverter.VCOCntrl.Vco2.UnLocked = true;
						TransceiverModule.AddLogIntoFile("Set Receiver LO2 unlock = true");
					}
				}
			}

		}

		/// <summary>
		/// Takes an ABus reading of the 100 MHz reference channel and logs the first value. It
		/// returns false when that value is under REFERENCE_MISSING_VOLTAGE: 0.05 V gives false,
		/// 0.5 V gives true.
		/// </summary>
		public bool CheckExtRefABusStatus()
		{
			var valueList = MeasureABus("Vrms100MHzA", 800, 10);

			TransceiverModule.AddLogIntoFile(string.Format("Abus readout for reference voltage = {0} v", valueList[0]));

			if (valueList[0] < REFERENCE_MISSING_VOLTAGE)//0.1V
			{

				return false;
			}
			return true;
		}

		/// <summary>
		/// Rebuilds the receiver hardware after the reference returns, without losing user
		/// settings. Measurements are locked and settings saved first, then the FPGA, power,
		/// down-converter and RFIO are reset and reinitialised. Finally the saved state is recalled
		/// and force-applied before subscribers are told and measurements are unlocked.
		/// </summary>
		public void InitHardwareAfterExtRefRecover()
		{
			TransceiverModule.AddLogIntoFile("Init Receiver After Ext Ref Recover");
			Digitizer.LockMeasurement();
			// Save must run before the reset, because the reset clears the hardware state that the
			// settings are written into.
			Save();
			Digitizer.TryInitializeClocksToFrontPanel();
			Reg.Control.Field(ControlBF_Digitizer.RfFpgaHardReset).Write(0);
			// delay at lease 90 cycles of 125 MHz , 0.72us
			HiPerfTimer.BusyWait(0.001);
			Reg.Control.Field(ControlBF_Digitizer.RfFpgaHardReset).Write(1);
			// delay at lease 1000000 cycles of 125 MHz , 8ms
			HiPerfTimer.BusyWait(0.200);

			// Power On sequence should be followed, otherwise LO Lock fails occasionally.
			mPowerSupply.RePowerOnRefInit();
			// Short settle after the power-on sequence before the down-converter and RFIO are
			// initialised.
			HiPerfTimer.BusyWait(0.005);


			mDownConverter.InitializeHardware();
			m_rfioSubModule.InitializeHardware();
			DownConverter.InitEvent(Reg.GetRegForPlugIn(16), Reg.GetRegForPlugIn(17));
			// Writes a fixed value to down-converter plug-in register 5 after its events are
			// re-enabled.
			mDownConverter.Reg.GetRegForPlugIn(5).Write(31);

			TemperatureQ(1);
			// The sync pushes the parent's fields into the freshly initialised sub-modules. Recall
			// then reapplies the backup through the property setters, so latch locks and
			// calibration-validity checks still apply.
			SyncPropertiesWithSubModules();
			Recall();

			// A forced apply rewrites every register, not just dirty ones, because the hardware
			// lost its state in the reset.
			Apply(true);

			if (SignalResetAfterExtRefRecover != null)
			{
				SignalResetAfterExtRefRecover(this, new EventArgs());
			}
			Digitizer.UnlockMeasurement();

			// The setter ignores the value and writes a latch dump with the receiver prefix.
			DumpLatchValues = 1;
		}

		public override void InitializeHardware()
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Initialises the carrier, enables subscribed events and initialises the digitizer. It
		/// then pulses the plug-in FPGA hard reset low and high; the waits are longer than the
		/// cycle counts in the comments require.
		/// </summary>
		public void InitializeCarrierBoard()
		{
			CommonReg.Command.Field(CommandBF.CMD_INIT_CARRIER).Write(1);
			CommonEvents.EnableSubscribedEvents();
			mDigitizer.InitializeHardware();

			Reg.Control.Field(ControlBF_Digitizer.RfFpgaHardReset).Write(0);
			// delay at lease 90 cycles of 125 MHz , 0.72us
			HiPerfTimer.BusyWait(0.001);
			Reg.Control.Field(ControlBF_Digitizer.RfFpgaHardReset).Write(1);
			// delay at lease 1000000 cycles of 125 MHz , 8ms
			HiPerfTimer.BusyWait(0.200);
		}
		/// <summary>
		/// The power supply comes up first, because the down-converter and RFIO need its rails;
		/// events are wired last.
		/// </summary>
		public void InitializePluginBoards()
		{
			mPowerSupply.InitializeHardware();
			// Delay 5 millisecond, baseband FPGA need power rail band gap referane stablish. 
			HiPerfTimer.BusyWait(0.005);
			mDownConverter.InitializeHardware();
			m_rfioSubModule.InitializeHardware();
			InitEvent();
		}

		public override Type ModuleEventType
		{
			get { return typeof(ReceiverModuleEvent); }
		}

		/// <summary>
		/// Maps each receiver event to the event bit field of the same name; any other event goes
		/// to the base mapping.
		/// </summary>
		protected override EventBF ModuleEventToBF(Agilent.ModularInstruments.ModuleEvent value)
		{
			switch ((ReceiverModuleEvent)(Enum)value)
			{
				case ReceiverModuleEvent.Tagged1:
					return EventBF.Tagged1;
				case ReceiverModuleEvent.Ovld1:
					return EventBF.Ovld1;
				case ReceiverModuleEvent.Done1:
					return EventBF.Done1;
				case ReceiverModuleEvent.RunState1:
					return EventBF.RunState1;
				case ReceiverModuleEvent.TrigState1:
					return EventBF.TrigState1;
				case ReceiverModuleEvent.IdleState1:
					return EventBF.IdleState1;
				case ReceiverModuleEvent.Tagged0:
					return EventBF.Tagged0;
				case ReceiverModuleEvent.Ovld0:
					return EventBF.Ovld0;
				case ReceiverModuleEvent.Done0:
					return EventBF.Done0;
				case ReceiverModuleEvent.RunState0:
					return EventBF.RunState0;
				case ReceiverModuleEvent.TrigState0:
					return EventBF.TrigState0;
				case ReceiverModuleEvent.IdleState0:
					return EventBF.IdleState0;
				case ReceiverModuleEvent.Stall:
					return EventBF.Stall;
				case ReceiverModuleEvent.FlashError:
					return EventBF.FlashError;
				case ReceiverModuleEvent.Sync:
					return EventBF.Sync;
				case ReceiverModuleEvent.FeldStat:
					return EventBF.FeldStat;
				case ReceiverModuleEvent.FeldDcm:
					return EventBF.FeldDcm;
				case ReceiverModuleEvent.FeldInPll:
					return EventBF.FeldInPll;
				case ReceiverModuleEvent.FeldPll:
					return EventBF.FeldPll;
				case ReceiverModuleEvent.AdcOvld:
					return EventBF.AdcOvld;
				case ReceiverModuleEvent.AdcDrop:
					return EventBF.AdcDrop;
				case ReceiverModuleEvent.UserEvent2:
					return EventBF.UserEvent2;
				case ReceiverModuleEvent.SchedDet:
					return EventBF.SchedDet;
				case ReceiverModuleEvent.RfFlashError:
					return EventBF.RfFlashError;
				default:
					return base.ModuleEventToBF(value);
			}
		}

		/// <summary>
		/// Fixed XML listing the two supported interfaces.
		/// </summary>
		public override string InstrumentCapability
		{
			get
			{
				return "<InstrumentCapability>" +
					" <General>" +
					"  <Supported>" +
					"   <Interface>IModule</Interface>" +
					"   <Interface>IReceiver</Interface>" +
					"  </Supported>" +
					" </General>" +
					"</InstrumentCapability>";
			}
		}

		/// <summary>
		/// One-time setup that needs the registers. It registers software latches, post-register
		/// init, events, ABus, triggers, the frequency-band table, sub-module construction, the
		/// basic file system and the calibration model. The flag is set in finally, so a failure
		/// part-way still marks construction as done and a later call will not retry.
		/// </summary>
		public override void FinishConstruction()
		{
			if (!IsFinishedConstruction)
			{
				try
				{
					Reg.FinishConstruction();

					// Each latch-backed property is exposed under the name passed to its Register
					// call in the Variables region.
					AddSoftwareLatchAccess(m_LockBandSoftwareLatch);
					AddSoftwareLatchAccess(m_ReadCurrentUnlockedBandSoftwareLatch);
					AddSoftwareLatchAccess(m_UseStepCalCorrectionSoftwareLatch);
					AddSoftwareLatchAccess(m_UseLoNullingCorrectionSoftwareLatch);
					AddSoftwareLatchAccess(m_UseVcoTuningCorrectionSoftwareLatch);
					AddSoftwareLatchAccess(m_UseRfTriggerCorrectionSoftwareLatch);
					AddSoftwareLatchAccess(m_UseIfSlopeCorrectionSoftwareLatch);
					AddSoftwareLatchAccess(m_UseIfAttenCorrectionSoftwareLatch);
					AddSoftwareLatchAccess(m_UseRfCorrectionSoftwareLatch);
					AddSoftwareLatchAccess(m_UseExtRfCorrectionSoftwareLatch);
					AddSoftwareLatchAccess(m_UseTemperatureCorrectionSoftwareLatch);
					AddSoftwareLatchAccess(m_UseOptimumMixerLevelOffsetSoftwareLatch);
					AddSoftwareLatchAccess(m_TriggerSaveNullingDACSoftwareLatch);
					AddSoftwareLatchAccess(m_TriggerFeedThroughSoftwareLatch);
					AddSoftwareLatchAccess(m_UseCalDiskFileSoftwareLatch);
					AddSoftwareLatchAccess(m_ScaleFactorLatchSoftwareLatch);
					AddSoftwareLatchAccess(m_ifFilterSoftwareLatch);
					AddSoftwareLatchAccess(m_UseShiftIFSoftwareLatch);
					AddSoftwareLatchAccess(m_UseIFResponse2OffsetSoftwareLatch);
					AddSoftwareLatchAccess(m_UseShiftedFrequencyForCalSoftwareLatch);
					AddSoftwareLatchAccess(m_WriteRegisterLogSoftwareLatch);
					AddSoftwareLatchAccess(m_resetTransceiverSoftwareLatch);
					AddSoftwareLatchAccess(m_DumpLatchValuesSoftwareLatch);
					AddSoftwareLatchAccess(m_UseAllCalFilterTapsSoftwareLatch);
					AddSoftwareLatchAccess(m_FeGainStateSoftwareLatch);
					AddSoftwareLatchAccess(m_RfTriggerTimeNegHoldSoftwareLatch);
					AddSoftwareLatchAccess(m_RfTriggerTimePosHoldSoftwareLatch);
					AddSoftwareLatchAccess(m_DebugReceiverTempLatch);
					AddSoftwareLatchAccess(m_DebugRfioTempLatch);
					AddSoftwareLatchAccess(m_RunTimeLatch);
					AddSoftwareLatchAccess(m_TempStableLatch);
					AddSoftwareLatchAccess(m_ForceImageProtectionEnabledLatch);
					AddSoftwareLatchAccess(m_OnlySelecetCalDataEnabledLatch);
					AddSoftwareLatchAccess(m_IsFacotoryPresentLatch);
					AddSoftwareLatchAccess(m_SyncRef10SoftwareLatch);
					AddSoftwareLatchAccess(m_ClipFeGainState);
					AddSoftwareLatchAccess(m_FetchIntEnabledLatch);
					AddSoftwareLatchAccess(m_FetchIntCountLatch);

					PostRegCreationInit(Reg.Control.Field(ControlBF_Digitizer.JtagEnable),
									   Reg.Error.Field(ErrorBF_Digitizer.FlashError),
									   Reg.Error.Field(ErrorBF_Digitizer.SlugFlashError),
									   Reg.SlugFlashCmd,
									   Reg.GetRegForCarrier(61),
									   Reg.GetRegForCarrier(70));

					// These must exist before the sub-modules finish construction: the event
					// object, the ABus on plug-in register 5, the trigger array and the shifted-IF
					// band table.
					CoreEvents = new Boards.Digitizer.DigitizerEvents(this);
					ABus = new ReceiverABus(this, Reg.GetRegForPlugIn(5).Field(0u), Reg.GetRegForPlugIn(5));
					CreateTriggers();
					LoadFrequencyBand(mFrequencyBandWithShiftedIFTable);
					mDigitizer.FinishConstruction();
					mPowerSupply.FinishConstruction();
					mDownConverter.FinishConstruction();
					m_rfioSubModule.FinishConstruction();
					// After RFIO construction, its receiver register view gets this module's bit
					// fields, and the RFIO completes its link to this receiver.
					m_rfioSubModule.RcvReg.UpdateBitField(this);
					m_rfioSubModule.PostSetReceiverModule(this);

					FileSystem = CreateBasicFileSystem();
					// The calibration model reads the factory block start and count from the
					// down-converter hardware, so the down-converter must have finished
					// construction.
					ReceiverCalibrationModel = new ReceiverCal(this, TRxConfiguration,
					   mDownConverter.HWDownConverter.FactoryBlockStart, mDownConverter.HWDownConverter.FactoryBlockNum);
					CalModel = ReceiverCalibrationModel;

					// Sets parent defaults and marks every property pending. The digitizer then
					// gets its down-converter reference for later cal lookups.
					ResetParentProperties();
					mDigitizer.DownConverter = mDownConverter;
				}
				finally
				{
					IsFinishedConstruction = true;
				}

			}

		}

		/// <summary>
		/// Triggers 1 and 2 are analog front-panel triggers with a 4 ns parameter; triggers 3 to 7
		/// are card-to-card triggers. Each gets its source list and the select-code mapper.
		/// </summary>
		protected override void CreateTriggers()
		{
			Triggers = new ICoreTrigger[]
			{
			new AnalogTrigger(LogicalTrigger.Trigger1, 4e-9, this, TriggerSupportedReceiver(LogicalTrigger.Trigger1), TriggerReceiverToSelect),
			new AnalogTrigger(LogicalTrigger.Trigger2, 4e-9, this, TriggerSupportedReceiver(LogicalTrigger.Trigger2), TriggerReceiverToSelect),
			new CardToCardTrigger(LogicalTrigger.Trigger3, this, TriggerSupportedReceiver(LogicalTrigger.Trigger3), TriggerReceiverToSelect),
			new CardToCardTrigger(LogicalTrigger.Trigger4, this, TriggerSupportedReceiver(LogicalTrigger.Trigger4), TriggerReceiverToSelect),
			new CardToCardTrigger(LogicalTrigger.Trigger5, this, TriggerSupportedReceiver(LogicalTrigger.Trigger5), TriggerReceiverToSelect),
			new CardToCardTrigger(LogicalTrigger.Trigger6, this, TriggerSupportedReceiver(LogicalTrigger.Trigger6), TriggerReceiverToSelect),
			new CardToCardTrigger(LogicalTrigger.Trigger7, this, TriggerSupportedReceiver(LogicalTrigger.Trigger7), TriggerReceiverToSelect),
			};

			// The resource list holds the same seven trigger objects in the same order.
			TriggerResources = new ICoreTrigger[]
			{
			Triggers[0], Triggers[1], Triggers[2], Triggers[3], Triggers[4], Triggers[5], Triggers[6],

			};
		}

		public override ModuleErrors ValidateModule(ModuleErrors throwExceptionOn)
		{
			return base.ValidateModule(ModuleNameDeviceID.ReceiverModule, throwExceptionOn);
		}

		/// <summary>
		/// Accepts any FPGA source file and reports no error.
		/// </summary>
		public override ModuleErrors ValidateFpgaSource(string sourceFile, ModuleErrors throwExceptionOn)
		{
			return ModuleErrors.NoError;
		}

		/// <summary>
		/// Adds a data entry for block 5, offset 0, length 0x8000 (32768 bytes), so flash handling
		/// leaves that region as it is.
		/// </summary>
		protected override List<FlashFileInfo> CreateCarrierFlashFileInfo()
		{
			List<FlashFileInfo> mList = base.CreateCarrierFlashFileInfo();

			// We don't want the Driver to touch the IO Data block and FPGA NVRAM block, so we are adding the user block here
			// the driver will ignore it and leave it untouched during Flash Burns and will never try to read and write it.
			// This is similar to what we did for the CalBlock.
			var obj = new FlashFileInfo(5, FlashFileType.Data, (ushort)130, 0x00000000, 0x00008000);
			mList.Add(obj);

			return mList;
		}

		/// <summary>
		/// Builds secure settings from the secure block in the carrier flash, that board's flash
		/// ID, the model number and the license proxy, with getLicenseModelNumber as the callback.
		/// </summary>
		protected override Agilent.ModularInstruments.ISecureSettings CreateSecureSettings()
		{
			var carrBoard = GetBoard(CommonBoardIndex.Carrier);
			return TransceiverSecureSetting.TransceiverSecureFatctory(
			   carrBoard.FileSystem.ReadFlashFileAsBinary(FG3040G_FLASH.SECURE_BLOCK_ID),
			   carrBoard.BoardInfo.FlashID,
			   new SecureSettings.NonvolatileWrite(SecureSettingsWriter),
			   ModelNumber,
			   getLicenseModelNumber,
			   LicenseProxy
			   );
		}
		/// <summary>
		/// For the generic transceiver family name, the license model starts from a base prefix.
		/// The prefix switches to the other series when pending system identification contains it,
		/// and the suffix depends on whether the RFIO has four full-duplex ports. Any other family
		/// name is returned unchanged.
		/// </summary>
		private string getLicenseModelNumber(SecureSettings ss)
		{
			if (Transceiver.TrxGenericName == "M943x")
			{
				var trxModelNumber = "M943";
				if (ss != null && ss.PendingSystemIdentification.Contains("M944"))
				{
					trxModelNumber = "M944";
				}
				if (RFIO != null && RFIO.Has4FullDuplexPorts)
					return trxModelNumber + "1A";
				else
					return trxModelNumber + "0A";
			}
			else
				return Transceiver.TrxGenericName;
		}

		/// <summary>
		/// Falls back to the base proxy whenever the shared license proxy instance cannot be
		/// obtained.
		/// </summary>
		protected override Agilent.ModularInstruments.Core.License.ILicenseProxy CreateLicenseProxy()
		{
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
			if (disposing)
			{
				// Before disposing "don't care" resources (features that we don't use) that can't interfere with Windows File unlocking, 
				// we need to make sure that our component does not contain any open Windows File Locks for any of our Feature DLLs.
				try
				{
					// Make sure the regs are synced with the hw.  If they match, but we don't set that here, it won't doit later.
					Reg.Control.Apply(true);
				}
				catch
				{
					// swallow errors as this isn't crucial to be able to unload licensed assemblies as hardware may be absent.
				}

				// Then close any shared resources from our License Proxy.  When the next shared resource client starts up, unlocking will be completed.
				if (LicenseProxy is Agilent.ModularInstruments.Core.License.LicenseProxy)
				{
					try
					{
						Agilent.ModularInstruments.Core.License.LicenseProxy.ReleaseInstance();
						// Cleared after release so this module no longer holds the released shared
						// instance.
						LicenseProxy = null;
					}
					catch
					{
						// swallow errors as this isn't crucial to be able to unload licensed assemblies as hardware may be absent.
					}
				}
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Looks up a board by sub-module; the enum's numeric value is the mEntries slot.
		/// </summary>
		public ICommonBoard GetBoard(ReceiverSubModules SubModule)
		{
			return GetBoard((int)SubModule);
		}

		/// <summary>
		/// Order must match the mEntries slots filled in the constructor: 0 digitizer, 1
		/// down-converter, 2 RFIO, 3 power supply.
		/// </summary>
		public enum ReceiverSubModules
		{
			Digitizer,
			DownConverter,
			RFIO,
			PowerSupply
		}

		/// <summary>
		/// Creates the board objects for all four slots. Before the down-converter board is
		/// created, it tries up to five times to bring up the RFIO power rail, each time with a
		/// clock setup, an FPGA hard reset and power enables. It then derives the configuration,
		/// loads the FE gain table and sets minimum FPGA versions.
		/// </summary>
		public override void CreateAllBoards(IBitField PlugInJtagEnable,
											 IBitField FlashError, IBitField RfFlashError,
											 Reg32T<SlugFlashCmdBF> RfFlashCmdReg,
											 Reg32 RfFlashLockReg,
											 Reg32 RfFlashSpiAddreg)
		{
			// Passed by reference into the digitizer, RFIO and power-supply CreateBoard calls, so
			// a carrier flash object set by one call can reach the later ones.
			AbstractFlash mCarrierFlash = null;

			mEntries[0].Board = mDigitizer.CreateBoard(ref mCarrierFlash, null, FlashError, null, null, RfFlashSpiAddreg);

			// Counts down the remaining attempts: five attempts run before the loop gives up.
			uint attemptCount = 5;	// To have a possibility that locking RFIO power can be success by resetting this plug-in module when it fails at the first time.
			bool retVal = false;
			while (true)
			{
				// For reasonable communication
				mDigitizer.Reg.Control2.Field(Control2BF.SPIClockSpeedDivider).Write(8);

				// The SPI clock inside of the RefclkModule's DigitizerModule for Slug FPGA should be applied prior to the first RFIO power rail on.
				mDigitizer.TryInitializeClocksToFrontPanel();
				// Issue a hard reset to the PlugInFpgaReset 
				Reg.Control.Field(ControlBF_Digitizer.RfFpgaHardReset).Write(0);
				HiPerfTimer.BusyWait(0.001);	// delay at least 90 cycles of 125 MHz , 0.72us
				Reg.Control.Field(ControlBF_Digitizer.RfFpgaHardReset).Write(1);
				HiPerfTimer.BusyWait(0.5);	// delay at lease 1000000 cycles of 125 MHz , 8ms, make it 0.5 s just to be on safe side


				// Typed view of power-supply plug-in register 1, used for the DC-DC and RFIO
				// enable bits.
				var powerTable = new Reg32T<SlugPowerSupplyBF>(mPowerSupply.Reg.GetRegForPlugIn(1));

				// Enable "5V Digital" DC-DC power
				powerTable.Field(SlugPowerSupplyBF.DCDC_PWR_EN).Write(1);
				// Delay 5 millisecond, baseband needs
				HiPerfTimer.BusyWait(0.005);
				// Enable RFIO
				powerTable.Field(SlugPowerSupplyBF.RFIO_PWR_EN).Write(1);
				// Delay 5 millisecond, baseband FPGA need power rail band gap referane stablish. 
				HiPerfTimer.BusyWait(0.005);
				// Refreshes the register copies, then reads the RFIO enable bit back. A value of 1
				// means the rail stayed on and the loop stops.
				mPowerSupply.Reg.RefreshPlugInRegs();

				if (mPowerSupply.Reg.pwrCntrl.Field(SlugPowerSupplyBF.RFIO_PWR_EN).Value == 1)
				{
					retVal = true;
					attemptCount = 0;
					break;
				}

				// The counter is unsigned, so "<= 0" fires only when it reaches exactly zero,
				// after the fifth failed attempt.
				if (--attemptCount <= 0)
					break;
			}

			// The down-converter board is created whether or not the RFIO power came up; a failure
			// is only traced and saved as text.
			mEntries[1].Board = mDownConverter.CreateBoard(PlugInJtagEnable, RfFlashError, RfFlashCmdReg, RfFlashLockReg, RfFlashSpiAddreg);
			if (!retVal)
			{
				string str = string.Format("Rx slot {0}'s RFIO power enbale fail at ", Slot);
				System.Diagnostics.Trace.WriteLine(str);
				DataSaveUtil.Save(str, string.Empty);
			}
			mEntries[2].Board = m_rfioSubModule.CreateBoard(ref mCarrierFlash, PlugInJtagEnable, RfFlashError, RfFlashCmdReg, RfFlashLockReg, RfFlashSpiAddreg);
			mEntries[3].Board = mPowerSupply.CreateBoard(ref mCarrierFlash, PlugInJtagEnable, RfFlashError, RfFlashCmdReg, RfFlashLockReg, RfFlashSpiAddreg);
			// The configuration depends on the RFIO port count, so the RFIO board must exist
			// first. The FE gain table and minimum FPGA versions are then chosen for that
			// configuration.
			TRxConfiguration = mDownConverter.HWDownConverter.GetTRxConfig(m_rfioSubModule.Has4FullDuplexPorts);
			FEGainStateTable = new List<int[]>();
			LoadFeGainTable(FEGainStateTable);
			var fpgaVersionFinder = FpgaMinimumVersionReader.Instance(TRxConfiguration);
			((WbuBoardInfo)mEntries[0].Board.BoardInfo).MinimumFpgaVersion = fpgaVersionFinder.WDIF_MinimumVersion;
			((WbuBoardInfo)mEntries[1].Board.BoardInfo).MinimumFpgaVersion = fpgaVersionFinder.Downconverter_MinimumVersion;
		}

		/// <summary>
		/// Returns null because all boards come from CreateAllBoards; the same holds for the
		/// plug-in override below.
		/// </summary>
		protected override BoardCarrier CreateBoardCarrier(IBitField flashError)
		{
			// No individual carrier.
			return null;
		}
		protected override BoardPlugIn CreateBoardPlugIn(IBitField plugInJtagEnable, IBitField flashError, Reg32T<SlugFlashCmdBF> flashCmdReg, Reg32 flashLockReg)
		{
			// No individual plug-in.
			return null;
		}

		/// <summary>
		/// Throws for a standalone receiver, so every caller here depends on pairing.
		/// </summary>
		public Transceiver TransceiverModule
		{
			get
			{
				if (m_associatedTransceiver == null)
				{
					throw new Exception("No Traceiver Module");
				}
				return m_associatedTransceiver;
			}

		}

		/// <summary>
		/// Validates only the sub-modules that flag NeedValidate.
		/// </summary>
		public override void Validate()
		{
			if (mDigitizer.NeedValidate)
				mDigitizer.Validate();

			if (mDownConverter.NeedValidate)
				mDownConverter.Validate();

			if (m_rfioSubModule.NeedValidate)
				m_rfioSubModule.Validate();

			if (mPowerSupply.NeedValidate)
				mPowerSupply.Validate();

		}

		/// <summary>
		/// True if the parent, the ABus, any sub-module or any trigger has a pending change, or if
		/// the current fixture-loss collection is modified. Every trigger is visited even after one
		/// returns true.
		/// </summary>
		public override bool AnyPropertyChangePending
		{
			get
			{
				var result = base.AnyPropertyChangePending || ABus.AnyPropertyChangePending
				   || mDigitizer.AnyPropertyChangePending || mDownConverter.AnyPropertyChangePending
				   || m_rfioSubModule.AnyPropertyChangePending || mPowerSupply.AnyPropertyChangePending;

				foreach (ICoreTrigger item in Triggers)
				{
					result |= item.AnyPropertyChangePending;
				}

				result |= ExternalFixtureLoss.Modified;

				return result;
			}
		}

		/// <summary>
		/// Covers only the four sub-modules; ABus and common register dirtiness are checked
		/// separately in ApplyRegValuesToHw.
		/// </summary>
		public override bool AnyRegSettingsDirty
		{
			get
			{
				return mDigitizer.AnyRegSettingsDirty || mDownConverter.AnyRegSettingsDirty
				   || m_rfioSubModule.AnyRegSettingsDirty || mPowerSupply.AnyRegSettingsDirty;
			}
		}

		/// <summary>
		/// Turns pending property bits into sub-module settings. The order matters: the
		/// down-converter updates before the RFIO and digitizer, because they take its RF centre,
		/// band, IF centre and cal-filter flag. ForceApply marks everything pending, and all bits
		/// are cleared at the end.
		/// </summary>
		public override void UpdateRegValues(bool ForceApply)
		{
			if (ForceApply)
				SetPropertyChangePending(PropertyChanged.All);


			// A changed external fixture loss forces a cal-filter reapply and a power-level
			// update.
			if (UseExtRfCorrection && mFixtureLossCurrent.Modified)
			{
				DownConverter.CalFilterNeedApply = true;
				SetPropertyChangePending(PropertyChanged.UpdatePowerPending);
			}

			// The digitizer's offset corrects the down-converter's frequency error, with the sign
			// flipped when the spectrum is inverted. Example: an error of 1000 Hz, inversion on
			// and a 50 Hz baseband offset give -950 Hz.
			if (PropertyChangePending(PropertyChanged.Frequency | PropertyChanged.BasebandFrequencyOffset))
			{
				mDigitizer.Channels[0].OffsetFrequency =
				   (mDownConverter.SpectralInversion ? -mDownConverter.FrequencyError : mDownConverter.FrequencyError) + BasebandFrequencyOffset;
			}

			// A frequency change also sets the IFBW bit (see the PropertyChanged values), so
			// retuning re-evaluates IF shifting too.
			if (PropertyChangePending(PropertyChanged.IFBW))
			{
				DownConverter.UpdateNeedShiftIF();
				UpdateIFBW();
			}

			if (PropertyChangePending(PropertyChanged.UpdatePowerPending))
				UpdatePowerLevelSettings();

			if (ABus.AnyPropertyChangePending)
			{
				ABus.UpdateRegValues(ForceApply);
			}

			if (ForceApply || AnyPropertyChangePending_CommonProperties)
			{
				UpdateRegValues_CommomProperties(ForceApply);
			}

			if (ForceApply || mDownConverter.AnyPropertyChangePending)
			{
				mDownConverter.UpdateRegValues(ForceApply);
				// The RFIO follows the down-converter's final RF centre and band index, which may
				// differ from the requested frequency.
				m_rfioSubModule.UpdateRcvProperty(mDownConverter.RfCenterFrequency, mDownConverter.RfFreqBandIndex);
			}

			if (ForceApply || m_rfioSubModule.AnyPropertyChangePending)
			{
				m_rfioSubModule.UpdateRegValues(ForceApply);
			}

			if (ForceApply || mPowerSupply.AnyPropertyChangePending)
				mPowerSupply.UpdateRegValues(ForceApply);

			// Update any digitizer values based on the results from the downconverter.
			mDigitizer.IfCenterFrequency = mDownConverter.IfOutCenterFrequency;
			mDigitizer.CalFilterNeedApply |= mDownConverter.CalFilterNeedApply;


			if (ForceApply || mDigitizer.AnyPropertyChangePending)
				mDigitizer.UpdateRegValues(ForceApply);

			ClearPropertyChangePending(PropertyChanged.All);
		}

		/// <summary>
		/// Parent defaults, then sub-module defaults, then a sync so the sub-modules hold the same
		/// values as the parent fields.
		/// </summary>
		public override void ResetProperties()
		{
			ResetParentProperties();
			ResetSubmoduleProperties();
			// Get any defaults set by the submodules and make sure the parent has the same values.
			SyncPropertiesWithSubModules();
		}

		/// <summary>
		/// Marks all properties pending and writes default values straight into the backing fields.
		/// This bypasses the latch locks and calibration checks in the public setters.
		/// </summary>
		void ResetParentProperties()
		{
			SetPropertyChangePending(PropertyChanged.All);
			ResetCommonProperties();

			// Dispatch settings.
			m_lockBand = -1;
			m_useStepCalCorrection = true;
			m_useLoNullingCorrection = true;
			m_useVcoTuningCorrection = true;
			m_useRfTriggerCorrection = true;
			m_useIfSlopeCorrection = true;
			m_useIfAttenCorrection = true;
			m_UseIFResponse2Offset = false;
			m_UseShiftedFrequencyForCal = true;
			m_useRfCorrection = true;
			m_useExtRfCorrection = true;
			m_useTemperatureCorrection = true;
			m_useOptimumMixerLevelOffset = true;
			// Test related settings.
			m_UseShiftIF = true;
			m_UseAllCalFilterTaps = false;
			m_ScaleFactorLatch = ScaleFactorDefault;
			m_IFBWAutoMode = true;
			m_OnlySelecetCalData = false;

			// Make sure these are safe to change at reset (before setting values).
			mFrequency = 1.0e9;
			mPower = -10.0;
			mFEGain = 0;
			mFEGainModeAuto = true;
			mFEGainState = 0;
			// Needs the RFIO sub-module, which the constructor creates before FinishConstruction
			// calls this.
			mPortIn = RFIO.HWRFIO.DefaultRcvPort;
			mLoopBackEnabled = false;
			mIFBandwidth = 160e6;
			// These are cal only, but still should initialize.
			m_RfTriggerTimeNegHold = 1000;
			m_RfTriggerTimePosHold = 5000;

			// Re-evaluates conversion mode for the 1 GHz reset frequency. With the flag false, the
			// setter selects conversion mode OFF and the low charge pump.
			EmhencePhoisNoise = false;
		}

		void ResetSubmoduleProperties()
		{
			mDigitizer.ResetProperties();
			mDownConverter.ResetProperties();

			m_rfioSubModule.ResetProperties();
			mPowerSupply.ResetProperties();
		}

		/// <summary>
		/// Pushes every parent setting into the sub-module that uses it, including values the
		/// sub-modules may have reset themselves.
		/// </summary>
		public void SyncPropertiesWithSubModules()
		{
			// Individual submodules have interdependencies and all needs to be correct.
			DownConverter.LockBand = LockBand;
			Digitizer.UseStepCalCorrection = UseStepCalCorrection;
			DownConverter.UseLoNulling = UseLoNullingCorrection;
			DownConverter.UseVcoTuning = UseVcoTuningCorrection;
			DownConverter.UseRfTrigger = UseRfTriggerCorrection;
			Digitizer.UseIfSlopeCorrection = UseIfSlopeCorrection;
			Digitizer.UseIfAttenCorrection = UseIfAttenCorrection;
			Digitizer.UseIfResponse2Offset = UseIFResponse2Offset;
			Digitizer.UseRfCorrection = UseRfCorrection;
			DownConverter.UseRfCorrection = UseRfCorrection;
			Digitizer.UseExtRfCorrection = UseExtRfCorrection;
			DownConverter.UseExtRfCorrection = UseExtRfCorrection;
			DownConverter.UseTemperatureCorrection = UseTemperatureCorrection;
			DownConverter.UseShiftIF = UseShiftIF;
			Digitizer.UseAllCalFilterTaps = UseAllCalFilterTaps;
			DownConverter.RfCenterFrequency = Frequency;		// Even something like this has numerous checks, limits.
			// Auto FE gain loads the optimal mixer offsets file; manual gain passes null.
			SyncMixerOffsets();

			// Port and loopback go to the RFIO first, because the down-converter's input path is
			// read back from the RFIO afterwards.
			RFIO.PortIn = PortIn;
			RFIO.LoopBack = mLoopBackEnabled;
			DownConverter.PathIn = RFIO.PathIn;
			DownConverter.IFBandwidth = IFBandwidth;

			DownConverter.RfTriggerTimeNegHold = RfTriggerTimeNegHold;
			DownConverter.RfTriggerTimePosHold = RfTriggerTimePosHold;
		}

		/// <summary>
		/// Resets common registers, common carrier registers and each sub-module's defaults.
		/// </summary>
		public override void ResetDefaultRegValues()
		{
			ResetCommonRegs();
			ResetCommonCarrierRegs();
			mDigitizer.ResetDefaultRegValues();
			mDownConverter.ResetDefaultRegValues();
			m_rfioSubModule.ResetDefaultRegValues();
			mPowerSupply.ResetDefaultRegValues();
		}

		public override void Apply()
		{
			Apply(false);
		}
		public override void Apply(bool forceApply)
		{
			base.Apply(forceApply);
		}

		/// <summary>
		/// Writes registers out. Debug trigger marks bracket the work, ABus and common registers go
		/// first, then this module's own registers, then down-converter, RFIO, power supply and
		/// digitizer. While recording, forwarding is enabled only around these writes.
		/// </summary>
		public override void ApplyRegValuesToHw(bool ForceApply)
		{
			SoftwareTriggerIfPropertySet(DebugTrigger.TriggerTimeDelayStart);

			if (ABus.AnyRegSettingsDirty)
			{
				ABus.ApplyRegValuesToHw(ForceApply);
			}
			// Record all register writes(and IO) for CoreModule, ParentModule and any submodule
			// events that need to be delivered.  Note that this includes triggers, etc.
			if (IsRecording == true)
			{
				RecordingDriver.EnablePeerForwarding();
			}

			if (AnyRegSettingsDirty_Common)
			{
				ApplyRegValuesToHw_CommonOnly(ForceApply);
			}

			ApplyRegValuesToHw(this.ActiveDriver, Reg, ForceApply);

			mDownConverter.ApplyRegValuesToHw(ForceApply);

			m_rfioSubModule.ApplyRegValuesToHw(ForceApply);

			mPowerSupply.ApplyRegValuesToHw(ForceApply);

			mDigitizer.ApplyRegValuesToHw(ForceApply);

			// Stop forwarding local register writes to the recorder.  Any remaining writes will still
			// be forwarded by the normal mechanism (direct register writes outside of Apply() calls).
			if (IsRecording == true)
			{
				RecordingDriver.DisablePeerForwarding();
			}
			SoftwareTriggerIfPropertySet(DebugTrigger.TriggerTimeDelayEnd);
		}

		public virtual long GetAttributeLong(string Name)
		{
			throw new NotImplementedException("GetAttributeLong not implemented");
		}

		public virtual double GetAttributeDouble(string Name)
		{
			throw new NotImplementedException("GetAttributeDouble not implemented");
		}
		#region Variables

		/// <summary>
		/// Each Register call names a latch, its owning type and its default value.
		/// FinishConstruction hands every backing in this region to AddSoftwareLatchAccess so the
		/// latch can be reached by name.
		/// </summary>
		internal SoftwareLatchPropertyBacking m_FeGainStateSoftwareLatch = SoftwareLatchPropertyBacking.Register(
			"CurrentFeGainState", typeof(ReceiverModule), -1);
		private SoftwareLatchPropertyBacking m_TriggerSaveNullingDACSoftwareLatch = SoftwareLatchPropertyBacking.Register("TriggerSaveNullingDAC", typeof(ReceiverModule), false);
		private SoftwareLatchPropertyBacking m_TriggerFeedThroughSoftwareLatch = SoftwareLatchPropertyBacking.Register("TriggerFeedThrough", typeof(ReceiverModule), 255);
		private SoftwareLatchPropertyBacking m_LockBandSoftwareLatch = SoftwareLatchPropertyBacking.Register("LockBand", typeof(ReceiverModule), -1);
		private SoftwareLatchPropertyBacking m_ReadCurrentUnlockedBandSoftwareLatch = SoftwareLatchPropertyBacking.Register("ReadCurrentUnlockedBand", typeof(ReceiverModule), -1);
		private SoftwareLatchPropertyBacking m_UseStepCalCorrectionSoftwareLatch = SoftwareLatchPropertyBacking.Register("UseStepCalCorrection", typeof(ReceiverModule), false);
		private SoftwareLatchPropertyBacking m_UseLoNullingCorrectionSoftwareLatch = SoftwareLatchPropertyBacking.Register("UseLoNullingCorrection", typeof(ReceiverModule), false);
		private SoftwareLatchPropertyBacking m_UseVcoTuningCorrectionSoftwareLatch = SoftwareLatchPropertyBacking.Register("UseVcoTuningCorrection", typeof(ReceiverModule), false);
		private SoftwareLatchPropertyBacking m_UseRfTriggerCorrectionSoftwareLatch = SoftwareLatchPropertyBacking.Register("UseRfTriggerCorrection", typeof(ReceiverModule), false);
		private SoftwareLatchPropertyBacking m_UseIfSlopeCorrectionSoftwareLatch = SoftwareLatchPropertyBacking.Register("UseIfSlopeCorrection", typeof(ReceiverModule), false);
		private SoftwareLatchPropertyBacking m_UseIfAttenCorrectionSoftwareLatch = SoftwareLatchPropertyBacking.Register("UseIfAttenCorrection", typeof(ReceiverModule), false);
		private SoftwareLatchPropertyBacking m_UseRfCorrectionSoftwareLatch = SoftwareLatchPropertyBacking.Register("UseRfCorrection", typeof(ReceiverModule), false);
		private SoftwareLatchPropertyBacking m_UseExtRfCorrectionSoftwareLatch = SoftwareLatchPropertyBacking.Register("UseExtRfCorrection", typeof(ReceiverModule), false);
		private SoftwareLatchPropertyBacking m_UseOptimumMixerLevelOffsetSoftwareLatch = SoftwareLatchPropertyBacking.Register("UseOptimumMixerLevelOffset", typeof(ReceiverModule), false);
		private SoftwareLatchPropertyBacking m_UseTemperatureCorrectionSoftwareLatch = SoftwareLatchPropertyBacking.Register("UseTemperatureCorrection", typeof(ReceiverModule), false);
		private SoftwareLatchPropertyBacking m_UseCalDiskFileSoftwareLatch = SoftwareLatchPropertyBacking.Register("UseCalDiskFile", typeof(ReceiverModule), false);
		private SoftwareLatchPropertyBacking m_ScaleFactorLatchSoftwareLatch = SoftwareLatchPropertyBacking.Register("ScaleFactorLatch", typeof(ReceiverModule), ScaleFactorDefault);
		internal SoftwareLatchPropertyBacking m_ifFilterSoftwareLatch = SoftwareLatchPropertyBacking.Register("IfFilter", typeof(ReceiverModule), 0);
		internal SoftwareLatchPropertyBacking m_UseShiftIFSoftwareLatch = SoftwareLatchPropertyBacking.Register("UseShiftIF", typeof(ReceiverModule), false);
		internal SoftwareLatchPropertyBacking m_UseIFResponse2OffsetSoftwareLatch = SoftwareLatchPropertyBacking.Register("UseIFResponse2Offset", typeof(ReceiverModule), false);
		internal SoftwareLatchPropertyBacking m_UseShiftedFrequencyForCalSoftwareLatch = SoftwareLatchPropertyBacking.Register("UseShiftedFrequencyForCal", typeof(ReceiverModule), false);
		internal SoftwareLatchPropertyBacking m_WriteRegisterLogSoftwareLatch = SoftwareLatchPropertyBacking.Register("WriteRegisterLog", typeof(ReceiverModule), 0);
		internal SoftwareLatchPropertyBacking m_resetTransceiverSoftwareLatch = SoftwareLatchPropertyBacking.Register("ResetTransceiver", typeof(ReceiverModule), 0);
		internal SoftwareLatchPropertyBacking m_DumpLatchValuesSoftwareLatch = SoftwareLatchPropertyBacking.Register("DumpLatchValues", typeof(ReceiverModule), 0);
		internal SoftwareLatchPropertyBacking m_UseAllCalFilterTapsSoftwareLatch = SoftwareLatchPropertyBacking.Register("UseAllCalFilterTaps", typeof(ReceiverModule), true);
		internal SoftwareLatchPropertyBacking m_RfTriggerTimeNegHoldSoftwareLatch = SoftwareLatchPropertyBacking.Register("RfTriggerTimeNegHold", typeof(ReceiverModule), 1000.0);
		internal SoftwareLatchPropertyBacking m_RfTriggerTimePosHoldSoftwareLatch = SoftwareLatchPropertyBacking.Register("RfTriggerTimePosHold", typeof(ReceiverModule), 5000.0);
		internal SoftwareLatchPropertyBacking m_DebugReceiverTempLatch = SoftwareLatchPropertyBacking.Register("DebugReceiverTemp", typeof(ReceiverModule), 0.0);
		internal SoftwareLatchPropertyBacking m_DebugRfioTempLatch = SoftwareLatchPropertyBacking.Register("DebugRfioTemp", typeof(ReceiverModule), 0.0);
		internal SoftwareLatchPropertyBacking m_RunTimeLatch = SoftwareLatchPropertyBacking.Register("RunTime", typeof(ReceiverModule), 0.0);
		internal SoftwareLatchPropertyBacking m_TempStableLatch = SoftwareLatchPropertyBacking.Register("TempStable", typeof(ReceiverModule), false);
		internal SoftwareLatchPropertyBacking m_ForceImageProtectionEnabledLatch = SoftwareLatchPropertyBacking.Register("ForceImageProtectionEnabled", typeof(ReceiverModule), false);
		internal SoftwareLatchPropertyBacking m_IsFacotoryPresentLatch = SoftwareLatchPropertyBacking.Register("FactoryPresent", typeof(ReceiverModule), 255);
		private SoftwareLatchPropertyBacking m_SyncRef10SoftwareLatch = SoftwareLatchPropertyBacking.Register("SyncRef10", typeof(ReceiverModule), 0);
		internal SoftwareLatchPropertyBacking m_FetchIntEnabledLatch = SoftwareLatchPropertyBacking.Register("FetchIntEnabled", typeof(ReceiverModule), false);
		internal SoftwareLatchPropertyBacking m_FetchIntCountLatch = SoftwareLatchPropertyBacking.Register("FetchIntCount", typeof(ReceiverModule), 1);
		private SoftwareLatchPropertyBacking m_ClipFeGainState = SoftwareLatchPropertyBacking.Register("ClipFeGainState", typeof(ReceiverModule), false);

		/// <summary>
		/// Setting the frequency also picks conversion mode and VCO1 charge pump for the noise
		/// option. The down-converter may adjust the value, so the field is read back from it. The
		/// block runs whenever the Frequency bit is pending, even if the value did not change.
		/// </summary>
		[StateBackup]
		public double Frequency
		{
			get { return mFrequency; }
			set
			{
				SetIfPropertyChanged(ref mFrequency, value, PropertyChanged.Frequency);
				if (PropertyChangePending(PropertyChanged.Frequency))
				{
					// Enable / Disable noise reduction (charge pump)
					if (this.EmhencePhoisNoise && needEmhencePhoiseNoise())
					{
						// High Mixing
						this.ConversionMode = Agilent.ModularInstruments.ConversionMode.ON;  // enable noise redcution options
						this.DownConverter.VCOCntrl.Vco1.ChangeChargePump(true);
					}
					else
					{
						// Low Mix
						this.ConversionMode = Agilent.ModularInstruments.ConversionMode.OFF; // disable noise redcution options
						this.DownConverter.VCOCntrl.Vco1.ChangeChargePump(false);
					}

					this.mDownConverter.RfCenterFrequency = this.mFrequency;

					// reflect changed frequency property
					this.mFrequency = this.mDownConverter.RfCenterFrequency;

				}

			}
		}

		/// <summary>
		/// The getter reads the digitizer's value. The setter records a pending change and passes
		/// the new value through only while that bit is pending.
		/// </summary>
		public double BasebandFrequencyOffset
		{
			get { return mDigitizer.BasebandFrequencyOffset; }
			set
			{
				SetIfPropertyChanged(ref m_BasebandFrequencyOffset, value, PropertyChanged.BasebandFrequencyOffset);
				if (PropertyChangePending(PropertyChanged.BasebandFrequencyOffset))
				{
					mDigitizer.BasebandFrequencyOffset = value;
				}
			}
		}
		/// <summary>
		/// Changing conversion mode marks Frequency pending, so the next update also refreshes IFBW
		/// and power.
		/// </summary>
		public Agilent.ModularInstruments.ConversionMode ConversionMode
		{
			get
			{
				return mDownConverter.ConversionMode;
			}
			set
			{
				SetPropertyChangePending(PropertyChanged.Frequency);
				mDownConverter.ConversionMode = value;
			}
		}
		[StateBackup]
		public double Power
		{
			get { return mPower; }
			set { SetIfPropertyChanged(ref mPower, value, PropertyChanged.Power); }
		}
		/// <summary>
		/// Computed by UpdateFeGain; only this class and Recall write it.
		/// </summary>
		[StateBackup]
		public double FEGain
		{
			get
			{
				return mFEGain;
			}
			private set
			{
				mFEGain = value;
			}
		}
		/// <summary>
		/// A real change of mode reloads the mixer offsets: from the file in auto mode, cleared in
		/// manual mode.
		/// </summary>
		[StateBackup]
		public bool FEGainModeAuto
		{
			get { return mFEGainModeAuto; }
			set
			{
				if (SetIfPropertyChanged(ref mFEGainModeAuto, value, PropertyChanged.FeGain))
				{
					SyncMixerOffsets();
				}
			}
		}

		private void SyncMixerOffsets()
		{
			if (FEGainModeAuto)
			{
				DownConverter.LoadOptimalMixerOffsets("OptimalMixerOffsets.csv");
			}
			else
			{
				DownConverter.LoadOptimalMixerOffsets(null);
			}
		}
		/// <summary>
		/// In auto mode UpdateFeGain overwrites this; in manual mode it is rounded toward zero to
		/// an even value and clamped.
		/// </summary>
		[StateBackup]
		public double FEGainState
		{
			get { return mFEGainState; }
			set { SetIfPropertyChanged(ref mFEGainState, value, PropertyChanged.FeGain); }
		}
		/// <summary>
		/// The state shifted by 100, so -44 reads as 56 and 32 reads as 132.
		/// </summary>
		public int CurrentFeGainState
		{
			get
			{
				return (int)FEGainState + 100;
			}
			set
			{

			}
		}
		/// <summary>
		/// With RF correction on, this is the mixer input level minus FE gain: -10 dBm at the mixer
		/// with 20 dB of gain gives -30 dBm. The acquisition paths convert it to volts to scale
		/// fetched data.
		/// </summary>
		public double ActualRfInputLevel
		{
			get
			{
				if (UseRfCorrection)
					return DownConverter.MixerInputLevel - FEGain;
				else
				{
					// To compensate a unexpected feature of ScaleFactor property of aglMxaSignalAnalysis dll,  
					// a default scaleFactor value 65535(0xffff, 1.0) is used 
					// if a scale factor is not real valid target power.  
					// So the target power value is the same with the mixer out target if the scaleFactor is 65535.  
					// Otherwise, the ActalRfInputLevel becomes power valu from the scaleFactor after test property setting for power.  
					if (ScaleFactorLatch == ScaleFactorDefault)
						return DownConverter.MixerInputLevel;
					else
						return UnitUtil.Convert(ScaleFactorLatch / 10000.0, Units.Volts, Units.DBm);
				}
			}
		}
		/// <summary>
		/// The RFIO normalises the requested port, and the normalised value is stored. The
		/// down-converter then takes the RFIO's resulting path.
		/// </summary>
		[StateBackup]
		public Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio.RFIOPort PortIn
		{
			get { return mPortIn; }
			set
			{
				RFIO.PortIn = value;                // Normalizes the value.
				SetIfPropertyChanged(ref mPortIn, RFIO.PortIn, PropertyChanged.InputPort);
				DownConverter.PathIn = RFIO.PathIn;
			}
		}
		/// <summary>
		/// The getter reads the RFIO, not mLoopBackEnabled, so it reflects the normalised value.
		/// </summary>
		[StateBackup]
		public bool LoopBack
		{
			get { return RFIO.LoopBack; }
			set
			{
				RFIO.LoopBack = value;              // Normalizes the value.
				SetIfPropertyChanged(ref mLoopBackEnabled, RFIO.LoopBack, PropertyChanged.InputPort);
				DownConverter.PathIn = RFIO.PathIn;
			}
		}
		[StateBackup]
		public double IFBandwidth
		{
			get { return mIFBandwidth; }
			set
			{
				// Forwarded only on a real change. The IFBW bit later triggers UpdateIFBW.
				if (SetIfPropertyChanged(ref mIFBandwidth, value, PropertyChanged.IFBW))
				{
					DownConverter.IFBandwidth = mIFBandwidth;
				}
			}
		}

		public void FrequencyLimits(out double Min, out double Max)
		{
			Min = DownConverter.HWDownConverter.FrequencyMin;
			Max = DownConverter.HWDownConverter.FrequencyMax;
		}

		public void FrequencyLimits(Agilent.ModularInstruments.ConversionMode mode, out double Min, out double Max)
		{
			FrequencyLimits(out Min, out Max);
		}

		/// <summary>
		/// Fixed range of -100 to 36 dBm.
		/// </summary>
		public void PowerLimits(PreampModes PreampMode, out double Min, out double Max)
		{
			Min = -100.0;
			Max = 36;
		}

		public void IFBandwidthLimits(out double Min, out double Max)
		{
			Min = mBWLimits.Minimum;
			Max = mBWLimits.Maximum;
		}
		public int SystemTimeout
		{
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}

		public bool ScaleCorrectionEnabled
		{
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}

		#endregion

		#region Functions

		public void Abort()
		{
			mDigitizer.Stop();
		}

		/// <summary>
		/// Stops first so that an already running capture restarts. Only a non-Auto trigger source
		/// needs an explicit arm of channel 1.
		/// </summary>
		public void Arm()
		{
			mDigitizer.Stop();      // If already running, this makes us restart.

			mDigitizer.Start(false);

			if (mDigitizer.Channels[0].TriggerSource != TriggerSources.Auto)
				mDigitizer.TriggerArm(1);
		}

		/// <summary>
		/// Returns a Samples-point spectrum in dBm. It captures interleaved IQ in volts, with or
		/// without reconfiguring the digitizer, then negates alternate IQ pairs and applies a
		/// flat-top window. Finally it runs an in-place FFT and converts each bin's magnitude.
		/// </summary>
		public void GetTraceData(int Samples, ref double[] Data, ref bool Overload, double SampleRate, bool WithoutSetting = false)
		{
			double[] rawIQData = new double[Samples * 2];
			double[] windowData = Dsp.Window(Samples, (long)Dsp.WindowType.Flattop, 0, 1.0);
			if (WithoutSetting)
			{
				GetDataWithOutSetting<double>(AcquisitionDataType.Trace, 0, IQUnits.Volts, 0, Samples, ref rawIQData, ref Overload, SampleRate, false);
			}
			else
			{
				GetData<double>(AcquisitionDataType.Trace, 0, IQUnits.Volts, 0, Samples, ref rawIQData, ref Overload, SampleRate);
			}
			for (int i = 0; i < rawIQData.Length; i++)
			{
				// Elements 2 and 3 of every group of four are negated, which multiplies pair k by
				// (-1)^k. Pair 0 is kept, pair 1 negated, pair 2 kept, and so on. This moves zero
				// frequency to the middle of the FFT output.
				if ((i % 4) > 1)
					rawIQData[i] *= -1;

				rawIQData[i] *= windowData[i / 2];
			}
			Dsp.fft(rawIQData, Samples);
			for (int i = 0; i < Samples; i++)
			{
				double I = (rawIQData[2 * i]);
				double Q = (rawIQData[2 * i + 1]);
				Data[i] = UnitUtil.Convert(Math.Sqrt(I * I + Q * Q), Units.Volts, Units.DBm);
			}
		}

		/// <summary>
		/// The data is fetched first because the overload flag belongs to the samples that were
		/// read. Ratio returns (I² + Q²) × 10 per sample; Volts returns the interleaved buffer
		/// itself.
		/// </summary>
		public void GetIQData(int CaptureID, IQUnits Units, int StartSample, int Samples, ref double[] Data, ref bool Overload)
		{
			// Have to read data first so we know whether we've overloaded those samples.
			double[] iqjunk = new double[Samples * 2];

			GetDataOnly(ref iqjunk, ref Overload);

			// And convert to requested units.
			// Scaling IQ(volts) uses a mapping of bits
			// to volts - i.e. the units are built in.  After processing
			// these are scaled by the scale factor already.
			switch (Units)
			{
				case IQUnits.Ratio:							// OBT DLL also uses Ratio to present Spectrum - "Ratio" does not mean “linear, scaled to reference power”
					{
						for (int i = 0; i < Samples; i++)
						{
							// Normalised values into ratios.
							double I = iqjunk[2 * i];
							double Q = iqjunk[2 * i + 1];
							// Example: I = 0.1 and Q = 0.2 give (0.01 + 0.04) × 10 = 0.5.
							Data[i] = (I * I + Q * Q) * 10.0;
						}
					}
					break;
				case IQUnits.Volts:
					{
						if (Data.Length != Samples * 2)
							Array.Resize(ref Data, Samples * 2);
						// Data is replaced by the fetch buffer, so the caller receives that 2 ×
						// Samples array.
						Data = iqjunk;
					}
					break;
			}
		}

		static double GetIQUnitScaleFactor(IQUnits unit, double scaleFactor)
		{
			switch (unit)
			{
				case IQUnits.Ratio:
					return 1 * scaleFactor;
				case IQUnits.Volts:
					return Math.Sqrt(REFERENCE_MISSING_VOLTAGE) * scaleFactor;
				default:
					// Units other than Ratio and Volts raise a COM error whose message names the
					// unit.
					throw new ComErrorException(
					   unchecked((int)0x80044002),
					  string.Format("Unable to GetIQData in {0} units.", Agilent.ModularInstruments.Utility.Description.GetAttribute(unit)));
			}
		}
		/// <summary>
		/// In simulation this returns a synthetic tone and never touches the hardware.
		/// </summary>
		public void GetIQData(int CaptureID, IQUnits Units, int StartSample, int Samples, ref double[] Data, ref bool Overload, double SampleRate = -1, bool UseDefaultScaleFactor = false, int NumAverages = 1)
		{
			if (this.IsSimulated)
			{
				GetSimulatedData(AcquisitionDataType.Trace, Samples, ref Data);
				return;
			}

			GetData(AcquisitionDataType.Trace, CaptureID, Units, StartSample, Samples, ref Data, ref Overload, SampleRate, UseDefaultScaleFactor, NumAverages);
		}
		/// <summary>
		/// When true, each fetch also writes its data to a timestamped CSV under the assembly's
		/// TestData\Receiver folder.
		/// </summary>
		public bool SaveIQData { get; set; }
		/// <summary>
		/// Single-shot capture on channel 0. It configures the channel for the request, applies
		/// only the digitizer, restarts it, and waits for trigger and done. It then fetches into
		/// all of Data, scaled by ActualRfInputLevel in volts, or by 1.0 when UseDefaultScaleFactor
		/// is set.
		/// </summary>
		public void GetData<T>(AcquisitionDataType DataType, int CaptureID, IQUnits UnitsParam, int StartSample, int Samples, ref T[] Data, ref bool Overload, double SampleRate = -1, bool UseDefaultScaleFactor = false, int NumAverages = 1)
		{
			DigitizerChannel measChannel = mDigitizer.Channels[0];
			mDigitizer.IfInputLevel = 0.0;
			mDigitizer.MultiCaptureMode = false;
			mDigitizer.Options = ReceiverOptions.None;
			mDigitizer.Channels[0].BlockSize = Samples;
			// The CW tone might be offset due to inverted inputs, so need to correct for that.
			mDigitizer.Channels[0].OffsetFrequency = (DownConverter.SpectralInversion ? -DownConverter.FrequencyError : DownConverter.FrequencyError) + BasebandFrequencyOffset;
			// -1 is the "keep current rate" sentinel.
			if (SampleRate != -1)
				mDigitizer.Channels[0].SampleRate = SampleRate;

			// Averaging is only switched on here; a count of 1 leaves the earlier accumulation
			// mode and blocks-per-capture unchanged.
			if (NumAverages > 1)
			{
				mDigitizer.Channels[0].BlocksPerCapture = NumAverages;
				mDigitizer.Channels[0].Accumulation.Mode = AccumulationModes.VectorAverage;
			}

			if (DataType == AcquisitionDataType.Spectrum)
			{
				// Frequency-domain output is limited to 512 points; larger requests throw before
				// anything is applied.
				if (Samples > 512)
					throw new System.Exception("FFT sample size too large");

				mDigitizer.Channels[0].OutputDataType = DataTypes.Complex;
				mDigitizer.Channels[0].OutputDomain = OutputDomains.Frequency;
				mDigitizer.Channels[0].FftWindow = FftWindows.FFTGaussTop;
			}
			else	// Trace
			{
				mDigitizer.Channels[0].OutputDataType = DataTypes.Complex;
				mDigitizer.Channels[0].OutputDomain = OutputDomains.Time;
				mDigitizer.Channels[0].FftWindow = FftWindows.FFTFlatTop;
			}

			mDigitizer.Apply(false);
			// The wait objects are registered before the digitizer restarts, so a fast trigger or
			// done event is not missed.
			ICoreWaitObject signalTriggered = CoreEvents.RegisterWaitForEvent(DigitizerEventBits.TrigState0);
			ICoreWaitObject signalDone = CoreEvents.RegisterWaitForEvent(DigitizerEventBits.Done0);
			try
			{
				mDigitizer.Stop();
				mDigitizer.Start(false);

				// more than one measurment channel?
				if (mDigitizer.Channels[0].TriggerArmRequired)
					mDigitizer.TriggerArm(1);
				if (mDigitizer.Channels[1].TriggerArmRequired)
					mDigitizer.TriggerArm(2);

				// Each phase gets 1000 ms before the capture is reported as failed.
				if (!CoreEvents.WaitForEvent(signalTriggered, 1000))
					throw new InternalApplicationException("Measurement did not trigger (TrigState0)");

				if (!CoreEvents.WaitForEvent(signalDone, 1000))
					throw new InternalApplicationException("Measurement did not finish (Done0)");
				// measurment done
				double scaleFactor = 1.0;
				if (!UseDefaultScaleFactor)
					scaleFactor = UnitUtil.Convert(this.ActualRfInputLevel, Units.DBm, Units.Volts);
				// reading data from digitizer - measChannel
				mDigitizer.GetData<T>(0, new ArraySegment<T>(Data, 0, Data.Length), scaleFactor, null, out Overload);

				if (SaveIQData)
				{
					using (System.IO.TextWriter writer = new StreamWriter(GenerateFileName("IQData", "CSV")))
					{
						// double data is written as I,Q pairs per row; Complex data is written as
						// one sample per row.
						if (typeof(double) == typeof(T))
						{
							for (int i = 0; i < Data.Length; i += 2)
							{
								writer.WriteLine("{0},{1}", Data[i], Data[i + 1]);
							}
						}
						if (typeof(Complex) == typeof(T))
						{
							for (int i = 0; i < Data.Length; i++)
							{
								Complex complex = (Complex)(object)Data[i];
								writer.WriteLine("{0},{1}", complex.re, complex.im);
							}
						}
					}
				}
			}
			finally
			{
				CoreEvents.RemoveSignal(signalTriggered);
				CoreEvents.RemoveSignal(signalDone);
			}
		}
		/// <summary>
		/// Same capture and fetch as above, but it uses the channel as already configured and waits
		/// with the event object's default timeout.
		/// </summary>
		public void GetData<T>(ref T[] Data, ref bool Overload)
		{
			ICoreWaitObject signalTriggered = CoreEvents.RegisterWaitForEvent(DigitizerEventBits.TrigState0);
			ICoreWaitObject signalDone = CoreEvents.RegisterWaitForEvent(DigitizerEventBits.Done0);
			try
			{
				mDigitizer.Stop();
				mDigitizer.Start(false);
				if (mDigitizer.Channels[0].TriggerSource != TriggerSources.Auto)
					mDigitizer.TriggerArm(1);

				if (!CoreEvents.WaitForEvent(signalTriggered))
					throw new InternalApplicationException("Measurement did not trigger (TrigState0)");

				if (!CoreEvents.WaitForEvent(signalDone))
					throw new InternalApplicationException("Measurement did not finish (Done0)");

				double scaleFactor = UnitUtil.Convert(this.ActualRfInputLevel, Units.DBm, Units.Volts);
				mDigitizer.GetData<T>(0, new ArraySegment<T>(Data, 0, Data.Length), scaleFactor, null, out Overload);
				if (SaveIQData)
				{
					using (System.IO.TextWriter writer = new StreamWriter(GenerateFileName("IQData", "CSV")))
					{
						if (typeof(double) == typeof(T))
						{
							for (int i = 0; i < Data.Length; i += 2)
							{
								writer.WriteLine("{0},{1}", Data[i], Data[i + 1]);
							}
						}
						if (typeof(Complex) == typeof(T))
						{
							for (int i = 0; i < Data.Length; i++)
							{
								Complex complex = (Complex)(object)Data[i];
								writer.WriteLine("{0},{1}", complex.re, complex.im);
							}
						}
					}
				}
			}
			finally
			{
				CoreEvents.RemoveSignal(signalTriggered);
				CoreEvents.RemoveSignal(signalDone);
			}
		}

		/// <summary>
		/// Keeps the wait objects in fields so IsArmed and IsTriggered can check them later. Each
		/// wait times out after 1000 ms with an exception.
		/// </summary>
		public void ArmAndWait()
		{
			SignalTriggered = CoreEvents.RegisterWaitForEvent(DigitizerEventBits.TrigState0);
			SignalDone = CoreEvents.RegisterWaitForEvent(DigitizerEventBits.Done0);
			Arm();

			if (!CoreEvents.WaitForEvent(SignalTriggered, 1000))
				throw new InternalApplicationException("Measurement did not trigger (TrigState0)");

			if (!CoreEvents.WaitForEvent(SignalDone, 1000))
				throw new InternalApplicationException("Measurement did not finish (Done0)");
		}
		/// <summary>
		/// Fetches the first length elements of an already completed capture without arming or
		/// waiting. The data is scaled by ActualRfInputLevel converted to volts.
		/// </summary>
		public void GetDataOnly<T>(ref T[] Data, int length, ref bool Overload)
		{
			double scaleFactor = UnitUtil.Convert(ActualRfInputLevel, Units.DBm, Units.Volts);
			mDigitizer.GetData(0, new ArraySegment<T>(Data, 0, length), scaleFactor, null, out Overload);

			// For debugging:
			if (SaveIQData)
			{
				using (System.IO.TextWriter writer = new StreamWriter(GenerateFileName("IQData", "CSV")))
				{
					if (typeof(double) == typeof(T))
					{
						for (int i = 0; i < length; i += 2)
						{
							writer.WriteLine("{0},{1}", Data[i], Data[i + 1]);
						}
					}
					if (typeof(Complex) == typeof(T))
					{
						for (int i = 0; i < length; i++)
						{
							Complex complex = (Complex)(object)Data[i];
							writer.WriteLine("{0},{1}", complex.re, complex.im);
						}
					}
				}
			}
		}
		public void GetDataOnly<T>(ref T[] Data, ref bool Overload)
		{
			this.GetDataOnly<T>(ref Data, Data.Length, ref Overload);
		}
		/// <summary>
		/// Builds TestData\Receiver\&lt;name&gt;_MMddyy_HHmmss.&lt;suffix&gt; under the folder of
		/// the executing assembly and creates the folder if needed. Two calls within the same
		/// second give the same name.
		/// </summary>
		internal string GenerateFileName(string filename, string suffix)
		{
			var now = DateTime.Now;
			string nowstr = System.DateTime.Now.ToString("_MMddyy_HHmmss");
			var Filepath = "TestData" + "\\" + "Receiver" + "\\" + filename + nowstr + "." + suffix;
			string modulePath = System.IO.Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);

			string fullPath = System.IO.Path.Combine(modulePath, Filepath);

			string dirPath = fullPath.Substring(0, fullPath.LastIndexOf("\\"));

			if (!Directory.Exists(dirPath))
			{
				Directory.CreateDirectory(dirPath);
			}
			return fullPath;
		}

		public void GetIQData32(int CaptureID, IQUnits Units, int StartSample, int Samples, ref float[] Data, ref bool Overload)
		{
			if (this.IsSimulated)
			{
				GetSimulatedData(AcquisitionDataType.Trace, Samples, ref Data);
				return;
			}

			GetData(AcquisitionDataType.Trace, CaptureID, Units, StartSample, Samples, ref Data, ref Overload);
		}
		static int ConvertToWindowStyle(FftWindowShapes shape)
		{
			switch (shape)
			{
				case FftWindowShapes.None: return Dsp.WIN_RECTANGULAR;
				case FftWindowShapes.Hanning: return Dsp.WIN_HANNING;
				case FftWindowShapes.Blackman: return Dsp.WIN_FLATTOP;
				case FftWindowShapes.KaiserBessel: return Dsp.WIN_KAISER;
				case FftWindowShapes.FlatTop: return Dsp.WIN_BLACKMAN;
			}

			throw new ApplicationException(string.Format("Unmapped window shape {0}", shape));
		}

		/// <summary>
		/// Maps each channel filter shape to the digitizer filter of the same name; any other shape
		/// throws.
		/// </summary>
		static FilterShapes MappingFilterShape(ChannelFilterShapes shape)
		{
			switch (shape)
			{
				case ChannelFilterShapes.None: return FilterShapes.None;
				case ChannelFilterShapes.Gaussian: return FilterShapes.Gaussian;
				case ChannelFilterShapes.Rectangle: return FilterShapes.Rectangle;
				case ChannelFilterShapes.RaisedCosine: return FilterShapes.RaisedCosine;
				case ChannelFilterShapes.RootCosine: return FilterShapes.RootCosine;
				default: break;
			}
			throw new ApplicationException(string.Format("Unmapped filter shape {0}", shape));
		}
		/// <summary>
		/// In simulation it builds a windowed spectrum of a synthetic tone and swaps the halves.
		/// Otherwise it captures FFTSize IQ pairs and converts them with
		/// TransferTimeIQ2FreqSpectrum.
		/// </summary>
		public void GetIQPowerSpectrum(int CaptureID, int StartSample, int FFTSize, FftWindowShapes Shape, ref double[] Data, ref bool Overload)
		{
			if (this.IsSimulated)
			{
				int simFFTSize = FFTSize * 2;	// Need IQ pairs.
				double[] TraceData = new double[simFFTSize];
				double[] windowData = Dsp.Window(simFFTSize, (long)Dsp.WindowType.Flattop, 0, 1.0);
				GetSimulatedData(AcquisitionDataType.Trace, FFTSize, ref TraceData);
				double[] spectrum = new double[Data.Length];
				spectrum = Dsp.Spectrum(TraceData, windowData);
				// Swapping halves moves the upper half to the front. For 8 points, spectrum[0..3]
				// goes to Data[4..7] and spectrum[4..7] to Data[0..3]; Data must hold at least
				// spectrum.Length entries.
				int splitPoint = spectrum.Length / 2;

				for (int i = 0; i < splitPoint; i++)
				{
					Data[splitPoint + i] = spectrum[i];
				}
				for (int i = splitPoint; i < spectrum.Length; i++)
				{
					Data[i - splitPoint] = spectrum[i];
				}
				return;
			}

			double[] IqData = new double[FFTSize * 2];

			GetData(ref IqData, ref Overload);

			TransferTimeIQ2FreqSpectrum(ref IqData, ref Data);
		}
		/// <summary>
		/// Converts interleaved IQ to a power spectrum of IqData.Length / 2 bins. It uses the same
		/// alternate-pair negation, flat-top window and FFT as GetTraceData, and reports (I² + Q²)
		/// × 10 per bin.
		/// </summary>
		public void TransferTimeIQ2FreqSpectrum(ref double[] IqData, ref double[] spectrum)
		{
			int FFTSize;
			int totalSamples = IqData.Length;
			FFTSize = totalSamples / 2;
			// Works on a copy, so the caller's time-domain IQ is left unchanged.
			double[] rawIQData = (double[])IqData.Clone();

			if (spectrum.Length != FFTSize)
			{
				Array.Resize(ref spectrum, FFTSize);
			}

			double[] windowData = Dsp.Window(FFTSize, (long)Dsp.WindowType.Flattop, 0, 1.0);

			// DSP for window & IQ FFT
			for (int i = 0; i < totalSamples; i++)
			{
				if ((i % 4) > 1)
					rawIQData[i] *= -1;

				rawIQData[i] *= windowData[i / 2];
			}

			Dsp.fft(rawIQData, FFTSize);

			for (int i = 0; i < FFTSize; i++)
			{
				double I = (rawIQData[2 * i]);
				double Q = (rawIQData[2 * i + 1]);

				spectrum[i] = (I * I + Q * Q) * 10.0;
			}
		}
		/// <summary>
		/// Reads FFTSize values from a completed frequency-domain capture and rescales each one by
		/// 10 divided by the channel's accumulation scale factor. Example: 0.5 with a factor of 2
		/// gives 2.5.
		/// </summary>
		public void GetFFTPowerSpectrum(int CaptureID, int StartSample, int FFTSize, ref double[] Data, ref bool Overload)
		{
			double[] iqjunk = new double[FFTSize];
			GetDataOnly(ref iqjunk, ref Overload);

			double scaleFactor = mDigitizer.Channels[0].AccumulationScaleFactor;
			int dataLength = Data.Length;

			if (dataLength != FFTSize)
			{
				Array.Resize<double>(ref Data, FFTSize);
				dataLength = FFTSize;
			}

			for (int i = 0; i < dataLength; i++)
			{
				Data[i] = iqjunk[i] * 10.0  /scaleFactor;
			}
		}
		/// <summary>
		/// Resets the digitizer and sets it up for plain complex time-domain capture: small dither
		/// at 20 MHz, no accumulation and no arming.
		/// </summary>
		public void SetupIQAcquisition(int blockSize)
		{
			Digitizer.Reset();
			Digitizer.DitherEnable = true;
			Digitizer.DitherLevelLarge = false;
			Digitizer.DitherRate = 20e6;
			Digitizer.MultiCaptureMode = false;
			Digitizer.Channels[0].BlockSize = blockSize;
			Digitizer.Channels[0].OutputDataType = DataTypes.Complex; // for possible faster transfer use of short.
			Digitizer.Channels[0].Accumulation.Mode = AccumulationModes.Off;
			Digitizer.Channels[0].InputDataSelect = DataSelection.Complex;
			Digitizer.Channels[0].OffsetFrequency = (DownConverter.SpectralInversion ? -DownConverter.FrequencyError : DownConverter.FrequencyError) + BasebandFrequencyOffset;
			Digitizer.Channels[0].OutputDomain = OutputDomains.Time;
			// The sample rate is 1.25 × the IF bandwidth, so 160 MHz gives 200 MHz.
			Digitizer.Channels[0].SampleRate = 1.25 * DownConverter.IFBandwidth;
			Digitizer.Channels[0].SyncFreeRun = false;
			Digitizer.Channels[0].TriggerArmRequired = false;
			Digitizer.Channels[0].TriggerPeriod = 0;
		}
		/// <summary>
		/// Trace mode writes interleaved sine (I) and cosine (Q) samples, one cycle over the
		/// record, with small Gaussian phase and amplitude noise; Data must hold 2 × Samples
		/// values. Other modes return 10·log10(I² + Q²) per point.
		/// </summary>
		public void GetSimulatedData<T>(AcquisitionDataType DataType, int Samples, ref T[] Data) where T : struct
		{
			Random rand = new Random();
			if (DataType == AcquisitionDataType.Trace)
			{
				// Generate a tone in gaussian noise.
				for (int i = 0; i < Samples; i++)
				{
					float vI = (float)RandomGaussian(rand, 0.0, 0.001);
					float pI = (float)RandomGaussian(rand, 0.0, 0.02);
					Data[i * 2] = (T)Convert.ChangeType(System.Math.Sin(2 * Math.PI * i / Samples + pI) + (double)vI, typeof(T));
					float vQ = (float)RandomGaussian(rand, 0.0, 0.002);
					float pQ = (float)RandomGaussian(rand, 0.0, 0.010);
					Data[i * 2 + 1] = (T)Convert.ChangeType(System.Math.Cos(2 * Math.PI * i / Samples + pQ) + (double)vQ, typeof(T));
				}
			}
			else		// True power spectrum.
			{
				int halfLength = Samples;
				// The cycle is spread over twice the record length, so the spectrum path covers
				// half a cycle.
				Samples *= 2;	// Requesting power spectrum in Pwr/length() so need to compensate for that.

				// Generate a tone in gaussian noise.
				double[] tempData = new double[Samples];
				for (int i = 0; i < halfLength; i++)
				{
					float vI = (float)RandomGaussian(rand, (double)0.0, (double)0.001);
					float pI = (float)RandomGaussian(rand, (double)0.0, (double)(0.02));
					tempData[i * 2] = (float)System.Math.Sin(2 * Math.PI * i / Samples + pI) + vI;
					float vQ = (float)RandomGaussian(rand, (double)0.0, (double)0.002);
					float pQ = (float)RandomGaussian(rand, (double)0.0, (double)(0.010));
					tempData[i * 2 + 1] = (float)System.Math.Cos(2 * Math.PI * i / Samples + pQ) + vQ;
				}

				int j = 0;
				for (int i = 0; i < halfLength; i++)
				{
					double vI = tempData[j++];
					double vQ = tempData[j++];
					Data[i] = (T)(object)(10.0 * Math.Log10(vI * vI + vQ * vQ));
				}
			}
		}
		/// <summary>
		/// Box-Muller transform: two uniform values in [0, 1) give a standard normal value, which
		/// is then scaled by stdDev and shifted by mean.
		/// </summary>
		private static double RandomGaussian(Random rand, double mean, double stdDev)
		{
			double u1 = rand.NextDouble(); //these are uniform(0,1) random doubles
			double u2 = rand.NextDouble();
			double randStdNormal = Math.Sqrt(-2.0 * Math.Log(u1)) *
						 Math.Sin(2.0 * Math.PI * u2); //random normal(0,1)
			double randNormal =
						 mean + stdDev * randStdNormal; // random normal(mean,stdDev^2)
			return randNormal;
		}
		/// <summary>
		/// Reads a 64-bit power accumulator and converts it to dBm. Simulation returns a Gaussian
		/// value around -40 with spread 10 and no overload.
		/// </summary>
		public void GetPower(int CaptureID, PowerUnits Units, ref double Power, ref bool Overload)
		{
			// Simulation.
			if (this.IsSimulated)
			{
				Overload = false;
				Random rand = new Random();
				Power = 0 + RandomGaussian(rand, -40, 10);
				return;
			}
			// Support 4-byte and 8-byte power integration values.
			int[] powerArray = new int[2];
			ArraySegment<int> powerData = new ArraySegment<int>(powerArray, 0, powerArray.Length);
			Digitizer.GetRawData(0, powerData);
			double lpower = 0.0;
			// The low word is widened through uint so its sign bit does not spread into the high
			// word.
			ulong uPower = (ulong)(uint)(powerArray[0]) | (((ulong)(powerArray[1])) << 32);
			// 1 / 2^62; combined with 65536 this gives 2^-46 as the count-to-power scale.
			double scaleFactor = 1.0 / 4611686018427387904.0;
			double magScale = 65536.0 * scaleFactor;
			// The RF input level with 10 dB removed, as linear power; the same 10 dB is added back
			// after the log. Example: an input level of 10 dBm gives 1.0.
			double inPower = Math.Pow(10.0, (this.ActualRfInputLevel - 10.0) / 10.0);


			lpower = uPower * magScale * inPower;
			// Bit 0 of the raw accumulator is a sticky overload flag. It is ORed in, so an
			// overload already reported by the caller stays set.
			Overload |= (uPower & 0x01) != 0; // bit 0 sticky overload
			// Normalised per sample. Example: a raw value of 2^46, one sample and a 10 dBm level
			// give 1.0, so Power = 10·log10(1) + 10 = 10 dBm.
			lpower /= Digitizer.Channels[0].BlockSize;
			// return power in units of dBm.
			Power = 10.0 * Math.Log10(lpower) + 10.0;
		}
		/// <summary>
		/// Ensures Data can hold two values per FFT point, then fills it with a synthetic tone in
		/// simulation. Otherwise it captures Bins IQ pairs and lets the spectrum acquisition
		/// compute the complex spectrum together with its start frequency and step.
		/// </summary>
		public void GetComplexSpectrum(int CaptureID, ref double[] Data, ref bool Overload, ref double Fstart, ref double Fdelta)
		{
			int Fftsize = SpectrumAcquisition.Samples;
			if ((Data == null) || (Data.Length < Fftsize * 2))
			{
				Data = new double[Fftsize * 2];
			}
			double[] iqjunk = new double[Fftsize * 2];

			// Simulation.
			if (this.IsSimulated)
			{
				Overload = false;
				Random rand = new Random();
				for (int i = 0; i < Fftsize; i++)
				{
					double vI = RandomGaussian(rand, (double)0.0, (double)0.001);
					double pI = RandomGaussian(rand, (double)0.0, (double)(0.02));
					Data[i * 2] = System.Math.Sin(2 * Math.PI * i / Fftsize + pI) + vI;
					double vQ = RandomGaussian(rand, (double)0.0, (double)0.002);
					double pQ = RandomGaussian(rand, (double)0.0, (double)(0.01));
					Data[i * 2 + 1] = System.Math.Cos(2 * Math.PI * i / Fftsize + pQ) + vQ;
				}
			}
			else
			{
				int timeRecordSamples = SpectrumAcquisition.TimeRecordSamples;
				double[] rawData = new double[SpectrumAcquisition.Bins * 2];
				GetData(ref rawData, ref Overload);
				SpectrumAcquisition.ComputeComplexSpectrum(rawData, Data, ref Fstart, ref Fdelta);
			}
		}

		/// <summary>
		/// Requires Spectrum mode and a Data array of at least Bins entries. It reads an already
		/// completed capture, computes the power spectrum, and shifts Fstart to RF by adding the
		/// tuned frequency and the acquisition's baseband frequency. Example: -5 MHz at 1 GHz
		/// tuning with zero baseband gives 995 MHz.
		/// </summary>
		public void GetPowerSpectrum(int CaptureID, PowerUnits Units, ref double[] Data, ref bool Overload, ref double Fstart, ref double Fdelta)
		{
			if (AcquisitionMode != AcquisitionMode.Spectrum)
			{
				throw new Exception(String.Format("Unable to GetPowerSpectrum in {0} mode.", AcquisitionMode));
			}

			if (Data == null || Data.Length < SpectrumAcquisition.Bins)
			{
				throw new Exception("Data array length must be >= SpectrumAcquisition.Bins");
			}

			double[] rawData = new double[SpectrumAcquisition.Samples * 2];

			GetDataOnly(ref rawData, ref Overload);
			SpectrumAcquisition.ComputePowerSpectrum(rawData, Units, Data, ref Fstart, ref Fdelta);
			Fstart = Fstart + (this.Frequency + SpectrumAcquisition.BasebandFrequency);
		}

		/// <summary>
		/// A real mode change stops the digitizer first, so no capture from the old mode keeps
		/// running.
		/// </summary>
		public AcquisitionMode AcquisitionMode
		{
			get { return mAcquisitionMode; }
			set
			{
				if (value != mAcquisitionMode)
				{
					Abort();
				}
				mAcquisitionMode = value;
			}
		}

		public IIQAcquisition IQAcquisition
		{
			get { return mIQAcquisition; }
		}

		public ISpectrumAcquisition SpectrumAcquisition
		{
			get { return mSpectrumAcquisition; }
		}

		public IPowerAcquisition PowerAcquisition
		{
			get { return mPowerAcquisition; }
		}

		public bool IsSettled
		{
			get { throw new NotImplementedException(); }
		}

		/// <summary>
		/// Auto triggering always counts as armed. Otherwise it waits up to 1000 ms for a
		/// trigger-state event, on the object from ArmAndWait if one exists, or on a newly
		/// registered one.
		/// </summary>
		public bool IsArmed
		{
			get
			{
				if (mDigitizer.Channels[0].TriggerSource != TriggerSources.Auto)
				{
					ICoreWaitObject signalTriggered = (this.SignalTriggered == null) ? CoreEvents.RegisterWaitForEvent(DigitizerEventBits.TrigState0) : this.SignalTriggered;

					if (!CoreEvents.WaitForEvent(signalTriggered, 1000))
					{
						return false;
					}
					return true;
				}
				else
					return true;
			}
		}

		/// <summary>
		/// Auto triggering always counts as triggered. Otherwise each call registers a new
		/// done-event object, stores it in SignalDone, and waits up to 1000 ms.
		/// </summary>
		public bool IsTriggered
		{
			get
			{
				if (mDigitizer.Channels[0].TriggerSource != TriggerSources.Auto)
				{
					SignalDone = CoreEvents.RegisterWaitForEvent(DigitizerEventBits.Done0);
					if (!CoreEvents.WaitForEvent(SignalDone, 1000))
						return false;
					else
						return true;
				}
				else
					return true;

			}
		}

		public bool HasData
		{
			get { throw new NotImplementedException(); }
		}

		public bool WaitUntilSettled(int Timeout)
		{
			return true;
		}

		/// <summary>
		/// Returns true once the trigger-state event arrives and throws when Timeout expires. The
		/// wait object is always removed.
		/// </summary>
		public bool WaitUntilArmed(int Timeout)
		{
			ICoreWaitObject signalTriggered = CoreEvents.RegisterWaitForEvent(DigitizerEventBits.TrigState0);
			try
			{
				if (!CoreEvents.WaitForEvent(signalTriggered, Timeout))
				{
					throw new InternalApplicationException("Measurement did not trigger (TrigState0)");
				}
			}
			finally
			{
				CoreEvents.RemoveSignal(signalTriggered);
			}
			return true;
		}

		/// <summary>
		/// Waits on the run-state event rather than the trigger-state event, with the same
		/// throw-on-timeout and cleanup.
		/// </summary>
		public bool WaitUntilTriggered(int Timeout)
		{
			ICoreWaitObject signalTriggered = CoreEvents.RegisterWaitForEvent(DigitizerEventBits.RunState0);
			try
			{
				if (!CoreEvents.WaitForEvent(signalTriggered, Timeout))
				{
					throw new InternalApplicationException("Measurement did not trigger (RunState0)");
				}
			}
			finally
			{
				CoreEvents.RemoveSignal(signalTriggered);
			}

			return true;
		}

		/// <summary>
		/// Waits for the done event; returns true or throws on timeout.
		/// </summary>
		public bool WaitForData(int Timeout)
		{
			ICoreWaitObject signalDone = CoreEvents.RegisterWaitForEvent(DigitizerEventBits.Done0);
			try
			{
				if (!CoreEvents.WaitForEvent(signalDone, Timeout))
				{
					throw new InternalApplicationException("Measurement did not finish (Done0)");
				}
			}
			finally
			{
				CoreEvents.RemoveSignal(signalDone);
			}
			return true;
		}

		public long StatusEventRegister
		{
			get
			{
				throw new NotImplementedException();
			}
			set
			{
				throw new NotImplementedException();
			}
		}

		public void ClearStatusEvent(StatusEvent Value)
		{
			throw new NotImplementedException();
		}

		public void SetStatusEvent(StatusEvent Value)
		{
			throw new NotImplementedException();
		}

		public bool GetStatusEventState(StatusEvent Value)
		{
			throw new NotImplementedException();
		}

		#region Other member variables
		public event EventHandler ReleaseResourcesEvent;
		#endregion

		#region Unimplemented interface methods
		public void AlignIF()
		{
			throw new NotImplementedException();
		}

		public void AlignLO()
		{
			throw new NotImplementedException();
		}

		public void AlignAmplitude()
		{
			throw new NotImplementedException();
		}

		public void AlignAmplitudeFull()
		{
			throw new NotImplementedException();
		}

		public void AlignAll()
		{
			throw new NotImplementedException();
		}

		public void ClearAmplitudeAlignments()
		{
			throw new NotImplementedException();
		}

		public double AlignAmplitudeCorrection
		{
			get { throw new NotImplementedException(); }
		}

		public string Seed
		{
			get { throw new NotImplementedException(); }
		}

		public void BindModules(string Authorization)
		{
			throw new NotImplementedException();
		}
		#endregion
		
		#region list mode scenarios not implemented
		public void PlayList(string Reference, int Timeout, StartTriggerType StartTriggerType)
		{
			throw new NotImplementedException();
		}

		public void RelearnScenario(string Reference)
		{
			throw new NotImplementedException();
		}

		public void ReleaseAcquisitionMemoryForScenario(string Reference)
		{
			throw new NotImplementedException();
		}

		public void GetAcquisitionMemoryRequiredForScenario(string Reference, out long TotalSize, out long MaxContiguousSize)
		{
			throw new NotImplementedException();
		}

		public void GetFreeMemorySize(out long TotalSize, out long MaxContiguousSize)
		{
			throw new NotImplementedException();
		}

		public bool AcquisitionMemoryAllocatedForScenario(string Reference)
		{
			throw new NotImplementedException();
		}

		public void AllocateAcquisitonMemoryForScenario(string Reference)
		{
			throw new NotImplementedException();
		}

		public ListStatusEnum WaitUntilListComplete(int Timeout)
		{
			throw new NotImplementedException();
		}

		public ListAcquisitionStatusEnum WaitForListData(int CaptureID, int Timeout)
		{
			throw new NotImplementedException();
		}
		public void StopList()
		{ }
		public string CurrentEntryPlaying
		{
			get { throw new NotImplementedException(); }
		}

		public IScenario Scenario
		{
			get { throw new NotImplementedException(); }
		}

		public IReceiverScenario ReceiverScenario
		{
			get { throw new NotImplementedException(); }
		}
		#endregion

		public void SoftwareTrigger()
		{
			throw new NotImplementedException();
		}
		public double ScaleFactor
		{
			get { throw new NotImplementedException(); }
		}

		private FixtureLossCollection mFixtureLoss;
		private FixtureLossCollection mFixtureLossCurrent;
		/// <summary>
		/// Per-step collections for sequenced measurements with external loss; SetupFixtureLoss
		/// resizes this array.
		/// </summary>
		private FixtureLossCollection[] mFixtureLossSequenced =
			new FixtureLossCollection[1];
		/// <summary>
		/// Whichever collection is current: the internal one or one step of the sequence.
		/// </summary>
		public FixtureLossCollection ExternalFixtureLoss
		{
			get
			{
				return mFixtureLossCurrent;
			}
		}
		/// <summary>
		/// Sequenced mode empties the internal collection. With external loss per step it allocates
		/// sequenceSize fresh collections and selects the first; otherwise it uses the internal
		/// collection.
		/// </summary>
		public void SetupFixtureLoss(bool sequenced, bool sequenceUsesExternalLoss, int sequenceSize)
		{
			if (sequenced)
			{
				mFixtureLoss.Clear();
				if (sequenceUsesExternalLoss)
				{
					mFixtureLossSequenced = new FixtureLossCollection[sequenceSize];
					for (int i = 0; i < sequenceSize; i++)
					{
						mFixtureLossSequenced[i] = new FixtureLossCollection();
					}
					mFixtureLossCurrent = mFixtureLossSequenced[0];
				}
				else
				{
					// Otherwise, switches to internal.
					mFixtureLossCurrent = mFixtureLoss;
				}
			}
			else
			{
				mFixtureLossCurrent = mFixtureLoss;
			}
		}

		/// <summary>
		/// Selects the loss table for one sequence step; the index must be below the size passed to
		/// SetupFixtureLoss.
		/// </summary>
		public void SetupFixtureLossSequenceIndex(int index)
		{
			mFixtureLossCurrent = mFixtureLossSequenced[index];
		}

		public IFixtureLoss FixtureLoss
		{
			get { throw new NotImplementedException(); }
		}

		public IAcquisitionTriggers AcquisitionTrigger
		{
			get { throw new NotSupportedException("Acquisition Triggering is not supported without a digitizer."); }
		}

		public void GetAcquisitionInformation(int CaptureID, AcquisitionInfoTag InfoTag, out double Value)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Written by CheckPostAcquisitionOverloadState, with 1 or 0 under WasOverloadDetected.
		/// </summary>
		private readonly Dictionary<AcquisitionInfoTag, double> mAcquisitionMetaData = new Dictionary<AcquisitionInfoTag, double>();

		#endregion

		public Boards.Digitizer.DigitizerSubModule Digitizer
		{
			get { return mDigitizer; }
		}

		public Boards.DownConverter.DownConverterSubModule DownConverter
		{
			get { return mDownConverter; }
		}

		public Boards.Rfio.RFIO_SubModule RFIO
		{
			get { return m_rfioSubModule; }
		}

		public Boards.PowerSupply.PowerSupplySubModule PowerSupply
		{
			get { return mPowerSupply; }
		}

		/// <summary>
		/// Null until FinishConstruction. While it is null, most Use*Correction setters skip their
		/// calibration-validity checks.
		/// </summary>
		public ReceiverCal ReceiverCalibrationModel { get; private set; }

		public double GetDanlValue(double Frequency, double Power, RFIOPath RFIOPath, bool LoopBackLimiting)
		{
			return DownConverter.QueryDanlValue(Frequency, Power, RFIOPath, LoopBackLimiting);
		}

		/// <summary>
		/// Ignored while the force latch is locked. Otherwise the force flag ORs in, so the forced
		/// setting cannot be switched off here.
		/// </summary>
		public bool ImageProtectionEnabled
		{
			get { return DownConverter.ImageProtectionEnabled; }
			set
			{
				if (m_ForceImageProtectionEnabledLatch.Locked)
				{
					return;
				}
				DownConverter.ImageProtectionEnabled = value || ForceImageProtectionEnabled;
			}
		}

		/// <summary>
		/// Plain snapshot of the parent settings that Save and Recall copy. Sub-module and trigger
		/// state are saved separately.
		/// </summary>
		public class ReceiverModuleState
		{
			public int LockBand;
			public bool UseStepCalCorrection;
			public bool UseLoNullingCorrection;
			public bool UseVcoTuningCorrection;
			public bool UseRfTriggerCorrection;
			public bool UseIfSlopeCorrection;
			public bool UseIfAttenCorrection;
			public bool UseRfCorrection;
			public bool UseExtRfCorrection;
			public bool UseTemperatureCorrection;
			public bool UseShiftIF;
			public bool UseIFResponse2Offset;
			public bool UseAllCalFilterTaps;
			public bool UseOptimumMixerLevelOffset;
			public bool UseShiftedFrequencyForCal;
			public bool IFBandwidthAutoMode;
			public bool OnlySelectCalData;
			public double Frequency;
			public double Power;
			public double FEGain;
			public bool FEGainModeAuto;
			public double FEGainState;
			public RFIOPort PortIn;
			public bool LoopBack;
			public double IFBandwidth;
			public bool IfFilterLock;
		}

		/// <summary>
		/// Validates if flagged, turns pending changes into register values, clears all pending
		/// bits, and finally lets the digitizer run its own pre-apply.
		/// </summary>
		public void PreApply()
		{
			if (this.NeedValidate)
			{
				Validate();
				this.NeedValidate = false;
			}

			if (AnyPropertyChangePending)
			{
				UpdateRegValues(false);
				ClearPropertyChangePending(CorePropertyChanged.All);
			}

			mDigitizer.PreApply();
		}

		/// <summary>
		/// Stores the flag, then picks conversion mode ON with the high charge pump only when the
		/// flag is set and the frequency is in the band below. Every other case selects OFF.
		/// </summary>
		public bool EmhencePhoisNoise
		{
			get { return this._emhencePhoisNoise; }
			set
			{
				this._emhencePhoisNoise = value;
				if (this._emhencePhoisNoise && needEmhencePhoiseNoise())
				{
					// High Mixing
					this.ConversionMode = Agilent.ModularInstruments.ConversionMode.ON;
					this.DownConverter.VCOCntrl.Vco1.ChangeChargePump(true);
				}
				else
				{
					// Low Mix
					this.ConversionMode = Agilent.ModularInstruments.ConversionMode.OFF;
					this.DownConverter.VCOCntrl.Vco1.ChangeChargePump(false);
				}
			}
		}

		private bool _emhencePhoisNoise = false;

		/// <summary>
		/// Half-open band from 4.9 GHz to 6.08 GHz: 5.5e9 is inside, 6.08e9 is not.
		/// </summary>
		private bool needEmhencePhoiseNoise()
		{
			return 4.9e9 <= Frequency && Frequency < 6.08e9;
		}

		/// <summary>
		/// Simulation keeps the file system in a file under the user's application data folder,
		/// with one stream shared for reading and writing. Hardware uses separate read and write
		/// streams over carrier flash block 96.
		/// </summary>
		private IFileSystem CreateBasicFileSystem()
		{
			Stream readStream, writeStream;
			if (this.IsSimulated)
			{
				string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Agilent\\Receiver");
				Directory.CreateDirectory(folder);
				readStream = new FileStream(Path.Combine(folder, "basic.bin"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
				writeStream = readStream;
			}
			else
			{
				readStream = new FlashStream(GetBoard(CommonBoardIndex.Carrier).Flash, (int)ReceiverFlashBlocks.BasicFileSystemBlock, (int)ReceiverFlashBlocks.BasicFileSystemSize, FileAccess.Read);
				writeStream = new FlashStream(GetBoard(CommonBoardIndex.Carrier).Flash, (int)ReceiverFlashBlocks.BasicFileSystemBlock, (int)ReceiverFlashBlocks.BasicFileSystemSize, FileAccess.Write);
			}
			// Capacity is blocks × block size: 29 × 131072 = 3801088 bytes.
			return new BasicFileSystem(readStream, writeStream, (int)ReceiverFlashBlocks.BasicFileSystemSize * (int)ReceiverFlashBlocks.BasicFileSystemBlockSize);
		}

		/// <summary>
		/// Attaches the receiver simulation only to a mock session that has no write hook yet, so a
		/// second call leaves the first simulation in place.
		/// </summary>
		protected override void SetupHardwareSimulation(ISession visaSession)
		{
			if (visaSession is MockSession)
			{
				MockSession s = (MockSession)visaSession;
				// This means Simulation mode
				if (s.WriteNotify == null)
				{
					mHardwareSimulation = new ReceiverHardwareSimulation(s);
					s.WriteNotify = mHardwareSimulation.WriteNotify;
				}
			}
		}

		/// <summary>
		/// Computes FEGainState and FEGain. Auto mode with RF correction asks the down-converter
		/// for the state that meets a target gain. Otherwise the manual state is rounded and
		/// clamped, and its gain is looked up (RF correction) or copied. External fixture loss is
		/// subtracted from the gain in both paths.
		/// </summary>
		internal void UpdateFeGain()
		{
			double feGainOffset = 0;
			if (UseExtRfCorrection)
			{
				this.ExternalFixtureLoss.GetOffset(Frequency, out feGainOffset);
			}

			if (FEGainModeAuto && UseRfCorrection)
			{
				// Example: mixer input level -10 dBm, Power 0 dBm, a 2 dB fixture offset and no
				// loopback give a target of -10 - 5 - 0 - (0 - 2) = -13 dB.
				double targetFEGain = GetTargetFEGain(DownConverter.MixerInputLevel, Power - feGainOffset);

				double actualFEGain = 0; double temperatureGain = 0;
				FEGainState = GetFeGainState(targetFEGain, out actualFEGain, out temperatureGain, UseTemperatureCorrection, UseTemperatureCorrection && (!DownConverter.NoiseFigure));
				// With clipping on, states 18 and 20 are replaced by 16 and its gain is
				// recomputed; the method returns before the noise-figure branch below.
				if (ClipFeGainState)
				{
					if ((FEGainState == 18) || (FEGainState == 20))
					{
						FEGainState = 16;
						FEGain = GetActualFeGain(FEGainState, out temperatureGain, UseTemperatureCorrection, UseTemperatureCorrection && (!DownConverter.NoiseFigure)) - feGainOffset;
						return;
					}
				}
				if (DownConverter.NoiseFigure)
				{
					FEGain = actualFEGain - feGainOffset + temperatureGain;
				}
				else
				{
					FEGain = actualFEGain - feGainOffset;
				}
			}
			else
			{
				// The cast truncates toward zero before doubling, so 7 becomes 6 and -7 becomes
				// -6. The result is then clamped to 32 at most and -44 at least.
				double newValue = (int)(FEGainState / 2) * 2;
				newValue = Math.Min(newValue, 32);
				FEGainState = Math.Max(newValue, -44);
				if (UseRfCorrection)
				{
					double temperatureGain;
					FEGain = GetActualFeGain(FEGainState, out temperatureGain, UseTemperatureCorrection, UseTemperatureCorrection && (!DownConverter.NoiseFigure)) - feGainOffset;
					if (DownConverter.NoiseFigure)
					{
						FEGain += temperatureGain;
					}
				}
				else
				{
					FEGain = FEGainState;
				}

			}
		}

		/// <summary>
		/// Predicts the gain state for any power, frequency and input path without changing module
		/// state; no fixture loss is applied.
		/// </summary>
		public double GetFeGainState(double power, double frequency, RFIOPath inputPath)
		{
			double targetFEGain = GetTargetFEGain(DownConverter.MixerInputLevel, power);

			double actualFEGain; double temperatureGain;
			double feGainState = DownConverter.QueryRfResponseTargetGain(targetFEGain, out actualFEGain,
																		 out temperatureGain, DownConverter.GetRfInputBand(frequency), frequency, inputPath,
																		 UseTemperatureCorrection, UseTemperatureCorrection);
			return feGainState;
		}

		/// <summary>
		/// Marks only the power bit, so the next update recomputes IF attenuation and front-end
		/// gain.
		/// </summary>
		public void RequestPowerLevelUpdate()
		{
			SetPropertyChangePending(PropertyChanged.UpdatePowerPending);
		}

		/// <summary>
		/// IF attenuation is updated before the gain is computed, and the resulting state is then
		/// pushed to both the RFIO and the down-converter.
		/// </summary>
		private void UpdatePowerLevelSettings()
		{
			DownConverter.UpdateIFAtt();
			UpdateFeGain();
			RFIO.RcvFeGainState = FEGainState;
			DownConverter.FeGainState = FEGainState;
		}

		/// <summary>
		/// The digitizer and the down-converter get the same bandwidth and shift-IF decision; only
		/// the down-converter also takes auto mode.
		/// </summary>
		public void UpdateIFBW()
		{
			Digitizer.UpdateIFBW(IFBandwidth, NeedShiftIF);
			DownConverter.UpdateIFBW(IFBandwidth, IFBandWidthAutoMdoe, NeedShiftIF);
		}
		/// <summary>
		/// Restores the IF filter saved by IfFilter, but only while that latch is locked and the
		/// down-converter has drifted from it.
		/// </summary>
		internal void ResetIFBWToLatchValue()
		{
			if (m_ifFilterSoftwareLatch.Locked && DownConverter.IfOutputFilters != m_ifOutputFiltersLatchValue)
			{
				DownConverter.ForceSetIfOutputFilters(m_ifOutputFiltersLatchValue);
			}
		}

		#region Receiver Triggering
		/// <summary>
		/// Returns the static source list for each of the seven logical triggers; any other value
		/// throws.
		/// </summary>
		protected static TriggerSource[] TriggerSupportedReceiver(LogicalTrigger which)
		{
			switch (which)
			{
				case LogicalTrigger.Trigger1:
					return mTriggerSources1;
				case LogicalTrigger.Trigger2:
					return mTriggerSources2;
				case LogicalTrigger.Trigger3:
					return mTriggerSources3;
				case LogicalTrigger.Trigger4:
					return mTriggerSources4;
				case LogicalTrigger.Trigger5:
					return mTriggerSources5;
				case LogicalTrigger.Trigger6:
					return mTriggerSources6;
				case LogicalTrigger.Trigger7:
					return mTriggerSources7;
				default:
					throw new InternalApplicationException(string.Format("Unsupported LogicalTriggers ({0})", which));
			}
		}

		/// <summary>
		/// Translates a trigger source into the select code that each trigger object uses for its
		/// input. Sources not listed throw.
		/// </summary>
		protected static int TriggerReceiverToSelect(TriggerSource source)
		{
			switch (source)
			{
				case TriggerSource.FrontPanel1: return 17;
				case TriggerSource.FrontPanel2: return 18;
				case TriggerSource.MigTrigger1: return 19;
				case TriggerSource.MigTrigger2: return 20;
				case TriggerSource.Backplane0: return 22;
				case TriggerSource.Backplane7: return 21;
				case TriggerSource.SoftwareTrigger: return 0;
				case TriggerSource.StarTriggerDown: return 1;
				case TriggerSource.StarTriggerUp: return 6;
				case TriggerSource.StarAutoDown: return 2;
				case TriggerSource.StarAutoUp: return 7;
				case TriggerSource.Star2Down: return 3;
				case TriggerSource.Star2Up: return 8;
				case TriggerSource.Trigger257Down: return 4;
				case TriggerSource.Trigger257Up: return 9;
				case TriggerSource.NoLoFrequency: return 11;
				case TriggerSource.NoLoPath: return 12;
				case TriggerSource.OvldTriggerDown: return 13;
				case TriggerSource.MasterDsbEvent: return 15;
				case TriggerSource.GTLevelDown: return 24;
				case TriggerSource.GTLevelUp: return 25;
				case TriggerSource.LTLevelDown: return 26;
				case TriggerSource.LTLevelUp: return 27;
				default:
					throw new InternalApplicationException(string.Format("Unsupported TriggerSource ({0}), should have been detected in Validate()", source));
			}
		}

		/// <summary>
		/// Resets the module, then runs the threshold and trigger test on front-panel triggers 1
		/// and 2. Each failure adds a line, and the message is the pass text only when both pass.
		/// </summary>
		public bool TriggerSelfTest(out string message)
		{
			Reset();
			bool result = true;
			StringBuilder str = new StringBuilder();
			if (mSelfTestLog == null)
			{
				mSelfTestLog = new List<SelfTestMeasurement>();
			}
			foreach (LogicalTrigger trigger in new LogicalTrigger[] { LogicalTrigger.Trigger1, LogicalTrigger.Trigger2 })
			{
				string description;

				if (!TriggerTestFP(trigger, out description))
				{
					result = false;
					str.AppendLine(String.Format("Module {0} in Slot {1}: Front panel trigger {2} failed test.  Description: {3}  Note: Cables are not required.",
						ModelNumber, Slot, trigger, description));
				}
			}
			if (result)
				message = "Selftest passed.";
			else
				message = str.ToString();

			return result;
		}

		/// <summary>
		/// Loops each front-panel trigger output into the other input, in both directions.
		/// Afterwards it zeroes both trigger registers and both threshold registers so the outputs
		/// stop driving.
		/// </summary>
		public bool TriggerSignalSelfTest(out string message)
		{
			Reset();
			bool result = true;
			StringBuilder str = new StringBuilder();
			if (mSelfTestLog == null)
			{
				mSelfTestLog = new List<SelfTestMeasurement>();
			}
			string description;
			if (!TriggerSignalTestFP(LogicalTrigger.Trigger1, LogicalTrigger.Trigger2, out description))
			{
				result = false;
				str.AppendLine(String.Format("Module {0} in Slot {1}: Front panel trigger failed test.  Description: {2};",
					ModelNumber, Slot, description));
			}
			if (!TriggerSignalTestFP(LogicalTrigger.Trigger2, LogicalTrigger.Trigger1, out description))
			{
				result = false;
				str.AppendLine(String.Format("Module {0} in Slot {1}: Front panel trigger failed test.  Description: {2};",
					ModelNumber, Slot, description));
			}

			// Turn off transceiver trigger output port
			CommonReg.Trig1.Write(0);
			CommonReg.Trig2.Write(0);

			CommonReg.TrigThreshld1.Write(0);
			CommonReg.TrigThreshld2.Write(0);

			if (result)
				message = "Selftest passed.";
			else
				message = str.ToString();

			return result;
		}

		private void SetTriggerOutputPortSource(ICoreTrigger trigger)
		{
		}

		/// <summary>
		/// Null when CoreEvents is not a CommonCoreEvents, in which case the wiring methods below
		/// would fail.
		/// </summary>
		private CommonCoreEvents CommonEvents
		{
			get { return CoreEvents as CommonCoreEvents; }
		}

		/// <summary>
		/// Subscribes OnTriggerDetected to one trigger's transition event, waits 10 ms and resets
		/// the event. That way a transition caused by the wiring itself does not count.
		/// </summary>
		private void WireTriggerTransitionDetected(LogicalTrigger trigger)
		{
			switch (trigger)
			{
				case LogicalTrigger.Trigger1:
					CommonEvents.Trig1TransitionDetected += OnTriggerDetected;
					break;

				case LogicalTrigger.Trigger2:
					CommonEvents.Trig2TransitionDetected += OnTriggerDetected;
					break;

				case LogicalTrigger.Trigger3:
					CommonEvents.Trig3TransitionDetected += OnTriggerDetected;
					break;

				default:
					throw new COMException(String.Format("Unhandled logical trigger ({0}) ", trigger), COMError.E_INVALIDARG);
			}

			HiPerfTimer.BusyWait(10E-3);
			mTriggerEvent.Reset();
		}

		/// <summary>
		/// Only input triggers were wired, so only they are unsubscribed. Removing a handler that
		/// is not attached has no effect.
		/// </summary>
		private void UnwireTriggerTransitionDetected(LogicalTrigger trigger, TriggerDirection direction)
		{
			if (direction == TriggerDirection.Input)
			{
				switch (trigger)
				{
					case LogicalTrigger.Trigger1:
						CommonEvents.Trig1TransitionDetected -= OnTriggerDetected;
						break;

					case LogicalTrigger.Trigger2:
						CommonEvents.Trig2TransitionDetected -= OnTriggerDetected;
						break;

					case LogicalTrigger.Trigger3:
						CommonEvents.Trig3TransitionDetected -= OnTriggerDetected;
						break;

					default:
						throw new COMException(String.Format("Unhandled logical trigger ({0}) ", trigger), COMError.E_INVALIDARG);
				}

				mTriggerEvent.Reset();
			}
		}

		/// <summary>
		/// Puts a front-panel trigger into a fixed test setup: static, active-high, not inverted, 1
		/// µs, 50 Ω, threshold 1.0. Inputs are wired to the detector after the apply, and outputs
		/// are applied without wiring.
		/// </summary>
		private void TriggerConfigureFP(LogicalTrigger triggerEnum, TriggerDirection direction)
		{
			ICoreTrigger trigger = GetICoreTriggerFp(triggerEnum);
			trigger.Mode = TriggerMode.Static;
			trigger.Polarity = TriggerPolarity.ActiveHigh;
			trigger.Invert = false;
			trigger.Duration = 1.0e-6;
			trigger.InputTermination = TriggerTermination.F50Ohms; // Higher risk of transient damage with high impedance.
			trigger.Threshold = 1.0;

			if (direction == TriggerDirection.Input)
			{
				trigger.Direction = TriggerDirection.Input;
				trigger.Apply();
				WireTriggerTransitionDetected(triggerEnum);
			}
			else if (direction == TriggerDirection.Output)
			{
				trigger.Direction = TriggerDirection.Output;
				SetTriggerOutputPortSource(trigger);
				trigger.Apply();
			}
			else
			{
				throw new ApplicationException(string.Format("Coding error...  The {0} doesn't support selftest for {1}->{2}.", ModelNumber, trigger, direction));
			}
		}

		private void TriggerCleanup(LogicalTrigger trigger, TriggerDirection direction)
		{
			UnwireTriggerTransitionDetected(trigger, direction);
		}

		/// <summary>
		/// Indexes Triggers by the enum value, so it relies on the LogicalTrigger values matching
		/// the order in CreateTriggers.
		/// </summary>
		private ICoreTrigger GetICoreTriggerFp(LogicalTrigger triggerEnum)
		{
			return Triggers[(int)triggerEnum];
		}


		/// <summary>
		/// Checks that a front-panel input is not railed, then drives the module's own threshold
		/// high and then low. Each threshold level is measured on the ABus and must fall in its
		/// range. No trigger may arrive after the high setting, and exactly one must arrive after
		/// the low one.
		/// </summary>
		private bool TriggerTestFP(LogicalTrigger whichTrig, out string description)
		{
			IBitField reginTrig;
			string key;
			try
			{
				switch (whichTrig)
				{
					case LogicalTrigger.Trigger1:
						key = "Trigger0Threshold";
						reginTrig = CommonReg.TrigThreshld1.Field(TrigThreshldBF.Trig1Threshld);
						break;
					case LogicalTrigger.Trigger2:
						key = "Trigger1Threshold";
						reginTrig = CommonReg.TrigThreshld2.Field(TrigThreshldBF.Trig2Threshld);
						break;
					default:
						throw new COMException(String.Format("Unsupported trigger ({0}) for TriggerTestFP", whichTrig), COMError.E_INVALIDARG);
				}

				// A railed input would make the counts meaningless, so that case is reported and
				// the threshold steps are skipped.
				if (IsTriggerLevelValid(whichTrig))
				{
					try
					{
						// Configure in/out trigger properties
						TriggerConfigureFP(whichTrig, TriggerDirection.Input);

						//////////////////////////////////////
						// +5V Test -> Trigger
						//////////////////////////////////////
						// Set the Transceiver trigger output threshold
						reginTrig.Write(0x0E67);  // 3695
						// Only the second returned value is used as the measured threshold
						// voltage.
						double[] valueList = ABus.Measure(key, 800, 10, 0, 2);

						SelfTestMeasurement selfMeas = new SelfTestMeasurement(
							 (valueList[1] < 3.5 || valueList[1] > 5.0) ? false : true, ModelNumber,
							 SerialNumber, key, 3.5, 5.0, valueList[1], Temperature);
						mSelfTestLog.Add(selfMeas);

						// The count is zeroed only here, so the final check counts triggers from
						// both steps. Any trigger within 100 ms of the high setting fails the test
						// at once.
						mTriggerCount = 0;
						mTriggerEvent.Reset();
						mTriggerEvent.WaitOne(100);
						if (mTriggerCount > 0)
						{
							description = "Received unexpected trigger.  Please remove possible trigger input.";
							return false;
						}

						//////////////////////////////////////
						// -5V Test -> Trigger
						//////////////////////////////////////
						// Set the Transceiver trigger output threshold
						reginTrig.Write(0x0190);  // 400
						valueList = ABus.Measure(key, 800, 10, 0, 2);

						selfMeas = new SelfTestMeasurement(
							 (valueList[1] < -5.0 || valueList[1] > -3.5) ? false : true, ModelNumber,
							 SerialNumber, key, -5.0, -3.5, valueList[1], Temperature);
						mSelfTestLog.Add(selfMeas);

						mTriggerEvent.WaitOne(100);
						// Exactly one transition is required across both steps; zero and more than
						// one give different messages.
						if (mTriggerCount != 1)
							description = mTriggerCount > 1 ? "Multiple triggers received." : "Did not receive trigger.";
						else   // test passed
						{
							description = string.Empty;
							return true;
						}
					}
					finally
					{
						// Restore to initial value after validating is done.
						ICoreTrigger triggerOptions = GetICoreTriggerFp(whichTrig);
						// The threshold goes back to 0.5 and is force-applied, whether the test
						// passed, failed or threw.
						triggerOptions.Threshold = 0.5;
						triggerOptions.Apply(true);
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
				// Both front-panel inputs are unwired whichever trigger was tested.
				TriggerCleanup(LogicalTrigger.Trigger1, TriggerDirection.Input);
				TriggerCleanup(LogicalTrigger.Trigger2, TriggerDirection.Input);
			}

			return false;
		}

		/// <summary>
		/// Wires the input, configures the output, zeroes the count, then makes the output register
		/// drive front-panel output. Exactly one transition must arrive within 100 ms.
		/// </summary>
		private bool TriggerSignalTestFP(LogicalTrigger outTrigger, LogicalTrigger inTrigger, out string description)
		{
			bool result = true;
			description = "";
			int timeout = 100;
			try
			{
				// Configure in/out trigger properties
				TriggerConfigureFP(inTrigger, TriggerDirection.Input);
				TriggerConfigureFP(outTrigger, TriggerDirection.Output);

				mTriggerCount = 0;
				mTriggerEvent.Reset();

				if (outTrigger == LogicalTrigger.Trigger1)
				{
					// Enable Trigger1 core's drive
					CommonReg.Trig1.Write(0x40000);
					// Select 'FrontPanel1' as output source in TRIG1 register
					CommonReg.Trig1.Write(0x140000);
				}
				else
				{
					// Enable Trigger2 core's drive
					CommonReg.Trig2.Write(0x40000);
					// Select 'FrontPanel2' as output source in TRIG2 register
					CommonReg.Trig2.Write(0x140000);
				}
				mTriggerEvent.WaitOne(timeout);
				if (mTriggerCount != 1)
				{
					description = inTrigger.ToString() + (mTriggerCount > 1 ? " Multiple triggers received." : " Did not receive trigger.");
					result = false;
				}
			}

			finally
			{
				TriggerCleanup(LogicalTrigger.Trigger1, TriggerDirection.Input);
				TriggerCleanup(LogicalTrigger.Trigger2, TriggerDirection.Input);
			}
			return result;

		}

		/// <summary>
		/// Ignored in simulation. Otherwise it counts the transition and wakes the single waiter on
		/// the auto-reset event.
		/// </summary>
		private void OnTriggerDetected(object sender, EventArgs arg)
		{
			if (this.IsSimulated)
				return;

			mTriggerCount++;
			mTriggerEvent.Set();
		}

		/// <summary>
		/// Measures the trigger input on the ABus and logs the result. The input is valid only
		/// between -3.5 V and 3.5 V inclusive.
		/// </summary>
		private bool IsTriggerLevelValid(LogicalTrigger whichTrig)
		{
			string key;
			switch (whichTrig)
			{
				case LogicalTrigger.Trigger1:
					key = "Trigger0Input";
					break;
				case LogicalTrigger.Trigger2:
					key = "Trigger1Input";
					break;
				default:
					throw new COMException(String.Format("Unsupported trigger ({0}) for IsTriggerLevelValid", whichTrig), COMError.E_INVALIDARG);
			}

			double[] valueList = ABus.Measure(key, 800, 10, 0, 2);

			bool isValid = (valueList[1] < -3.5 || valueList[1] > 3.5) ? false : true;
			SelfTestMeasurement selfMeas = new SelfTestMeasurement(
				 isValid, ModelNumber,
				 SerialNumber, key, -3.5, 3.5, valueList[1], Temperature);
			mSelfTestLog.Add(selfMeas);

			return isValid;
		}
		#endregion

		#region Private areas

		/// <summary>
		/// Fixture loss offset of the current collection at the given frequency.
		/// </summary>
		internal double ExternalResponseGain(double centerfreq)
		{
			double externalGain = 0;
			mFixtureLossCurrent.GetOffset(centerfreq, out externalGain);
			return externalGain;
		}

		/// <summary>
		/// Target gain is the mixer input level minus 5 dB headroom, minus 5 dB more on the
		/// loopback path, minus the expected power. A NaN power counts as 0. Example: -10 dBm mixer
		/// level, -20 dBm power and no loopback give 5.
		/// </summary>
		internal double GetTargetFEGain(double mixerInputLevel, double peakPower)
		{
			double externalLoopattenqation = RFIO.PathIn == RFIOPath.PathLoopback ? 5 : 0;

			if (double.IsNaN(peakPower)) peakPower = 0;
			var result = mixerInputLevel - 5 - externalLoopattenqation - peakPower;

			return result;
		}

		/// <summary>
		/// Clips the state into the limits, then maps 2 dB steps downward from 32. Example: 32
		/// gives 0, 10 gives 11, -44 gives 38. An index at or beyond the table size throws.
		/// </summary>
		internal int AutoFEGainStateIndex(double gainState)
		{
			gainState = mLimitsFEGainState.Clip(gainState);
			int index = (int)Math.Floor((32.0 - gainState) / 2.0 + 0.5);
			if (index >= FEGainStateTable.Count)
			{
				throw new InvalidDataException("FEGainStateTable outof index");
			}
			return index;
		}

		private double GetFeGainState(double targetFEGain, out double actualFEGain, out double temperatureGain, bool queryTemperatureGain, bool useTemperatureCorrection)
		{
			return DownConverter.QueryRfResponseTargetGain(targetFEGain, out actualFEGain, out temperatureGain, queryTemperatureGain, useTemperatureCorrection);
		}

		/// <summary>
		/// Truncates the state to an integer before asking the down-converter for its gain.
		/// </summary>
		private double GetActualFeGain(double targetFEGain, out double temperatureGain, bool queryTemperatureGain, bool useTemperatureCorrection)
		{
			return DownConverter.QueryRfResponseGain((int)targetFEGain, out temperatureGain, queryTemperatureGain, useTemperatureCorrection);
		}
		/// <summary>
		/// Reads the FE gain CSV for the current configuration, skipping the header row. Each later
		/// row is stored as four integers taken from columns 1 to 4; column 0 is ignored.
		/// </summary>
		internal bool LoadFeGainTable(List<int[]> feGainTable)  // feGainState RFIO Amplitude 0.1 dB;HBA0;RBO;F8
		{
			using (Stream inStream = TRxModuleUtility.ReadFromFileOrEmbeddedResource("FeGainTable.csv", TRxConfiguration))
			{
				CsvReader reader = new CsvReader(inStream, 1000);

				int row = 0;
				int column = 4;//4 inputpath
				while (reader.Read() != 0)
				{
					if ((row) > 0)	// to skip Title
					{
						string[] strFeGainData = reader.GetPopulatedFields();
						int[] FeGain = new int[column];
						for (int i = 0; i < FeGain.Length; i++)
						{
							FeGain[i] = Convert.ToInt32(strFeGainData[i + 1]);
						}
						(feGainTable).Add(FeGain);
					}
					row++;
				}
			}
			return true;
		}

		/// <summary>
		/// Leaving the special band also clears the shift-IF request; entering it does not set one.
		/// </summary>
		internal bool InSpecialFrequencyBand
		{
			get { return m_InSpecialFrequencyBand; }
			set
			{
				m_InSpecialFrequencyBand = value;
				if (!m_InSpecialFrequencyBand)
				{
					NeedShiftIF = false;
				}
			}
		}
		/// <summary>
		/// Stored on the down-converter, so the receiver and the down-converter never disagree on
		/// it.
		/// </summary>
		internal bool NeedShiftIF
		{
			get { return DownConverter.NeedShiftIf; }
			set { DownConverter.NeedShiftIf = value; }
		}
		public IEnumerable<FrequencyBandWithShiftedIF> GetFrequencyBandsWithShiftedIF()
		{
			return mFrequencyBandWithShiftedIFTable;
		}

		/// <summary>
		/// Resets to the default band, then takes the first table row whose range contains the
		/// centre frequency. The range excludes its start and includes its stop, and the row's band
		/// index must be -1 or equal the given band. Example: with a row from 2.4 GHz to 2.5 GHz,
		/// 2.4 GHz does not match and 2.5 GHz does.
		/// </summary>
		internal bool CheckInSpecialFrequencyBand(double centerFreq, int bandIndex)
		{
			bool rtn = false;
			CurrentFrequencyBand = DefaultFrequencyBand;
			foreach (var parameter in mFrequencyBandWithShiftedIFTable)
			{
				if ((centerFreq > parameter.startFreq) && (centerFreq <= parameter.stopFreq))
				{
					if (parameter.bandIndex == -1 || parameter.bandIndex == bandIndex)
					{
						CurrentFrequencyBand = parameter;
						rtn = true;
						break;
					}
				}
			}
			return rtn;
		}
		/// <summary>
		/// One row of the shifted-IF band table: frequency range, IF offset and maximum span in Hz,
		/// plus flags for which bandwidths allow the shift.
		/// </summary>
		public struct FrequencyBandWithShiftedIF
		{
			public int bandIndex;
			public double startFreq; // Hz
			public double stopFreq; // Hz
			public double ifOffset; // Hz
			public double maxSpan; // Hz
			public bool _160M; // enable the frequency shift when the BW >=160M
			public bool _80M; // enable the frequency shift when the BW >=80M
			public bool _40M; // enable the frequency shift when the BW >=40M
		}

		/// <summary>
		/// The band picked by the last CheckInSpecialFrequencyBand call, or DefaultFrequencyBand
		/// when no row matched.
		/// </summary>
		internal FrequencyBandWithShiftedIF CurrentFrequencyBand;
		/// <summary>
		/// Reads the band CSV for the current configuration after skipping its title row. The first
		/// four columns are in MHz and are multiplied by 1e6, and the next three are integers
		/// turned into flags. Example: "2400,2500,80,10,1,1,0" gives 2.4–2.5 GHz, 80 MHz span and
		/// 10 MHz offset, with the 160 and 80 MHz flags on. A missing eighth column means band
		/// index -1.
		/// </summary>
		private bool LoadFrequencyBand(List<FrequencyBandWithShiftedIF> freqBandTable)
		{
			using (Stream inStream = TRxModuleUtility.ReadFromFileOrEmbeddedResource("FrequencyBand.csv", TRxConfiguration))
			{

				CsvReader reader = new CsvReader(inStream, 1000);

				reader.Read(); // to skip Title
				while (reader.Read() != 0)
				{
					string[] strFreqBandTable = reader.GetPopulatedFields();
					FrequencyBandWithShiftedIF bandElement;
					bandElement.startFreq = Convert.ToDouble(strFreqBandTable[0]) * 1.0e6;
					bandElement.stopFreq = Convert.ToDouble(strFreqBandTable[1]) * 1.0e6;
					bandElement.maxSpan = Convert.ToDouble(strFreqBandTable[2]) * 1.0e6;
					bandElement.ifOffset = Convert.ToDouble(strFreqBandTable[3]) * 1.0e6;
					int value = Convert.ToInt32(strFreqBandTable[4]);
					bandElement._160M = Convert.ToBoolean(value);
					value = Convert.ToInt32(strFreqBandTable[5]);
					bandElement._80M = Convert.ToBoolean(value);
					value = Convert.ToInt32(strFreqBandTable[6]);
					bandElement._40M = Convert.ToBoolean(value);
					if (strFreqBandTable.Length > 7)
					{
						value = Convert.ToInt32(strFreqBandTable[7]);
						bandElement.bandIndex = value;
					}
					else
					{
						bandElement.bandIndex = -1;
					}
					freqBandTable.Add(bandElement);
				}
			}
			return true;
		}

		/// <summary>
		/// Unless latched, storing a value makes the down-converter save its LO nulling DAC values,
		/// whatever the value is.
		/// </summary>
		public bool TriggerSaveNullingDAC
		{
			get { return m_triggerSaveNullingDAC; }
			set
			{
				if (m_TriggerSaveNullingDACSoftwareLatch.Locked)
				{
					return;
				}
				m_triggerSaveNullingDAC = value;
				DownConverter.SaveLoNullingDacValue();
			}
		}

		/// <summary>
		/// The raw value is stored, but values above 2 are passed to validation as 2. Example: 255
		/// is kept in the field and validated as 2.
		/// </summary>
		public int TriggerFeedThrough
		{
			get { return m_triggerFeedThrough; }
			set
			{
				if (m_TriggerFeedThroughSoftwareLatch.Locked)
				{
					return;
				}
				m_triggerFeedThrough = value;
				// re-validating the supported values after testing purpose
				if (value > 2)
				{
					value = 2;
				}
				DownConverter.FeedThroughValidate(value);
			}
		}

		/// <summary>
		/// Unless latched, kept in the field and on the down-converter together.
		/// </summary>
		[StateBackup]
		public int LockBand
		{
			get { return m_lockBand; }
			set
			{
				if (m_LockBandSoftwareLatch.Locked)
				{
					return;
				}
				m_lockBand = value;
				DownConverter.LockBand = value;
			}
		}

		/// <summary>
		/// Reads the down-converter's current RF band index.
		/// </summary>
		public int ReadCurrentUnlockedBand
		{
			get { return DownConverter.RfFreqBandIndex; }
			set
			{
			}
		}

		/// <summary>
		/// Unless latched, turning the correction on is refused while the step calibration is
		/// invalid; turning it off always works. A change marks the power update pending. The other
		/// Use*Correction setters follow the same pattern with their own calibration.
		/// </summary>
		[StateBackup]
		public bool UseStepCalCorrection
		{
			get { return m_useStepCalCorrection; }
			set
			{
				if (m_UseStepCalCorrectionSoftwareLatch.Locked)
				{
					return;
				}
				if (ReceiverCalibrationModel != null && !ReceiverCalibrationModel.StepCal.IsValid)
				{
					if (value)
					{
						// Attempt to turn on StepCal correction, but StepCal is not valid
						// This cannot be done
						return;
					}
				}
				m_useStepCalCorrection = value;
				Digitizer.UseStepCalCorrection = value;
				SetPropertyChangePending(PropertyChanged.UpdatePowerPending);
			}
		}

		[StateBackup]
		public bool UseLoNullingCorrection
		{
			get { return m_useLoNullingCorrection; }
			set
			{
				if (m_UseLoNullingCorrectionSoftwareLatch.Locked)
				{
					return;
				}
				if (ReceiverCalibrationModel != null && !ReceiverCalibrationModel.LoNullingCal.IsValid)
				{
					if (value)
					{
						// Attempt to turn on LoNulling correction, but LoNulling is not valid
						// This cannot be done
						return;
					}
				}
				m_useLoNullingCorrection = value;
				DownConverter.UseLoNulling = value;
			}
		}

		/// <summary>
		/// Unlike the other correction setters, this one ignores the request entirely until a
		/// calibration model exists. With an invalid calibration the request is stored as false
		/// instead of being dropped.
		/// </summary>
		[StateBackup]
		public bool UseVcoTuningCorrection
		{
			get { return m_useVcoTuningCorrection; }
			set
			{
				if (m_UseVcoTuningCorrectionSoftwareLatch.Locked)
				{
					return;
				}
				if (ReceiverCalibrationModel == null)
				{
					return;
				}
				if (!ReceiverCalibrationModel.RxVcoTuningCal.IsValid)
				{
					if (value)
					{
						// Attempt to turn on VcoTuning correction, but VcoTuningCal is not valid
						// This cannot be done and VCO Tuning Cal must remain OFF
						value = false;
					}
				}
				m_useVcoTuningCorrection = value;
				DownConverter.UseVcoTuning = value;
			}
		}

		[StateBackup]
		public bool UseRfTriggerCorrection
		{
			get { return m_useRfTriggerCorrection; }
			set
			{
				if (m_UseRfTriggerCorrectionSoftwareLatch.Locked)
				{
					return;
				}
				if (ReceiverCalibrationModel != null && !ReceiverCalibrationModel.RfBurstCal.IsValid)
				{
					if (value)
					{
						// Attempt to turn on RfBurst cal, but RfBurstCal is not valid
						// This cannot be done
						return;
					}
				}
				m_useRfTriggerCorrection = value;
				DownConverter.UseRfTrigger = value;
			}
		}

		[StateBackup]
		public bool UseIfSlopeCorrection
		{
			get { return m_useIfSlopeCorrection; }
			set
			{
				if (m_UseIfSlopeCorrectionSoftwareLatch.Locked)
				{
					return;
				}
				if (ReceiverCalibrationModel != null && !ReceiverCalibrationModel.IfSlopeCal.IsValid)
				{
					if (value)
					{
						// Attempt to turn on IfSlopeCal correction, but IfSlopeCal is not valid
						// This cannot be done
						return;
					}
				}
				m_useIfSlopeCorrection = value;
				Digitizer.UseIfSlopeCorrection = value;
			}
		}

		[StateBackup]
		public bool UseIfAttenCorrection
		{
			get { return m_useIfAttenCorrection; }
			set
			{
				if (m_UseIfAttenCorrectionSoftwareLatch.Locked)
				{
					return;
				}
				if (ReceiverCalibrationModel != null && !ReceiverCalibrationModel.IfAttenCal.IsValid)
				{
					if (value)
					{
						// Attempt to turn on IfAttenCal correction, but IfAttenCal is not valid
						// This cannot be done
						return;
					}
				}
				m_useIfAttenCorrection = value;
				Digitizer.UseIfAttenCorrection = value;
			}
		}

		/// <summary>
		/// Also forwarded to the digitizer, and a change marks the power update pending, because
		/// the front-end gain calculation depends on it.
		/// </summary>
		[StateBackup]
		public bool UseRfCorrection
		{
			get { return m_useRfCorrection; }
			set
			{
				if (m_UseRfCorrectionSoftwareLatch.Locked)
				{
					return;
				}
				if (ReceiverCalibrationModel != null && !ReceiverCalibrationModel.RfResponseCal.IsValid)
				{
					if (value == true)
					{
						// Attempt to turn on Rf correction, but Rf is not valid
						// This cannot be done
						return;
					}
				}
				m_useRfCorrection = value;
				DownConverter.UseRfCorrection = value;
				Digitizer.UseRfCorrection = value;
				SetPropertyChangePending(PropertyChanged.UpdatePowerPending);
			}
		}

		/// <summary>
		/// No calibration check: fixture loss comes from user tables, not from module calibration.
		/// </summary>
		[StateBackup]
		public bool UseExtRfCorrection
		{
			get { return m_useExtRfCorrection; }
			set
			{
				if (m_UseExtRfCorrectionSoftwareLatch.Locked)
				{
					return;
				}
				m_useExtRfCorrection = value;
				DownConverter.UseExtRfCorrection = value;
				Digitizer.UseExtRfCorrection = value;
				SetPropertyChangePending(PropertyChanged.UpdatePowerPending);
			}
		}

		/// <summary>
		/// Only stored and marks the power update pending.
		/// </summary>
		[StateBackup]
		public bool UseOptimumMixerLevelOffset
		{
			get { return m_useOptimumMixerLevelOffset; }
			set
			{
				if (m_UseOptimumMixerLevelOffsetSoftwareLatch.Locked)
				{
					return;
				}
				m_useOptimumMixerLevelOffset = value;
				SetPropertyChangePending(PropertyChanged.UpdatePowerPending);
			}
		}

		/// <summary>
		/// Validity is checked against the RF response calibration, as for UseRfCorrection.
		/// </summary>
		[StateBackup]
		public bool UseTemperatureCorrection
		{
			get { return m_useTemperatureCorrection; }
			set
			{
				if (m_UseTemperatureCorrectionSoftwareLatch.Locked)
				{
					return;
				}
				if (ReceiverCalibrationModel != null && !ReceiverCalibrationModel.RfResponseCal.IsValid)
				{
					if (value == true)
					{
						// Attempt to turn on Temperature correction, but Temperature is not valid
						// This cannot be done
						return;
					}
				}
				m_useTemperatureCorrection = value;
				DownConverter.UseTemperatureCorrection = value;
				SetPropertyChangePending(PropertyChanged.UpdatePowerPending);
			}
		}

		public bool UseCalDiskFile
		{
			get { return m_useCalDiskFile; }
			set
			{
				if (m_UseCalDiskFileSoftwareLatch.Locked)
				{
					return;
				}
				m_useCalDiskFile = value;
			}
		}

		public double ScaleFactorLatch
		{
			get { return m_ScaleFactorLatch; }
			set
			{
				if (m_ScaleFactorLatchSoftwareLatch.Locked)
				{
					return;
				}
				m_ScaleFactorLatch = value;
			}
		}

		/// <summary>
		/// Not latch-guarded; read by UpdateIFBW for the down-converter.
		/// </summary>
		public bool IFBandWidthAutoMdoe
		{
			get { return m_IFBWAutoMode; }
			set
			{
				m_IFBWAutoMode = value;
			}
		}

		/// <summary>
		/// The getter reads the down-converter's filter. Unless latched, the setter records the
		/// value for ResetIFBWToLatchValue and forces that filter onto the down-converter.
		/// </summary>
		public int IfFilter
		{
			get
			{
				return (int)DownConverter.IfOutputFilters;
			}
			set
			{
				if (m_ifFilterSoftwareLatch.Locked)
				{
					return;
				}
				m_ifOutputFiltersLatchValue = (IfOutputFilters)Enum.ToObject(typeof(IfOutputFilters), value);
				DownConverter.ForceSetIfOutputFilters((IfOutputFilters)Enum.ToObject(typeof(IfOutputFilters), value));
			}
		}

		[StateBackup]
		public bool UseShiftIF
		{
			get { return m_UseShiftIF; }
			set
			{
				if (m_UseShiftIFSoftwareLatch.Locked)
				{
					return;
				}
				m_UseShiftIF = value;
				DownConverter.UseShiftIF = value;
			}
		}

		[StateBackup]
		public bool UseIFResponse2Offset
		{
			get { return m_UseIFResponse2Offset; }
			set
			{
				if (m_UseIFResponse2OffsetSoftwareLatch.Locked)
				{
					return;
				}
				m_UseIFResponse2Offset = value;
				Digitizer.UseIfResponse2Offset = value;
			}
		}

		/// <summary>
		/// Only stored; it is not pushed to a sub-module here.
		/// </summary>
		[StateBackup]
		public bool UseShiftedFrequencyForCal
		{
			get { return m_UseShiftedFrequencyForCal; }
			set
			{
				if (m_UseShiftedFrequencyForCalSoftwareLatch.Locked)
				{
					return;
				}
				m_UseShiftedFrequencyForCal = value;
			}
		}

		/// <summary>
		/// Any value written prints the register log; the getter always reads 0.
		/// </summary>
		public int WriteRegisterLog
		{
			get
			{
				return 0;
			}
			set
			{
				this.DriverLogPrint("RegisterLog");
			}
		}

		/// <summary>
		/// Any value written resets the paired transceiver.
		/// </summary>
		public int ResetTransceiver
		{
			get
			{
				return 0;
			}
			set
			{
				m_associatedTransceiver.Reset();
			}
		}

		/// <summary>
		/// Any value written dumps all latch values to a file prefixed for the receiver.
		/// </summary>
		public int DumpLatchValues
		{
			get
			{
				return 0;
			}
			set
			{
				base.DumpLatchValues("LatchDump_Receiver_");
			}
		}

		/// <summary>
		/// Unless latched, a change marks Frequency pending, which by the bit layout also marks
		/// IFBW and the power update.
		/// </summary>
		[StateBackup]
		public bool UseAllCalFilterTaps
		{
			get { return m_UseAllCalFilterTaps; }
			set
			{
				if (m_UseAllCalFilterTapsSoftwareLatch.Locked)
				{
					return;
				}
				SetPropertyChangePending(PropertyChanged.Frequency);
				m_UseAllCalFilterTaps = value;
				Digitizer.UseAllCalFilterTaps = value;
			}
		}

		/// <summary>
		/// Unless latched, kept in the field and on the down-converter together;
		/// RfTriggerTimePosHold works the same way.
		/// </summary>
		public double RfTriggerTimeNegHold
		{
			get { return m_RfTriggerTimeNegHold; }
			set
			{
				if (m_RfTriggerTimeNegHoldSoftwareLatch.Locked)
				{
					return;
				}
				m_RfTriggerTimeNegHold = value;
				DownConverter.RfTriggerTimeNegHold = value;
			}
		}

		public double RfTriggerTimePosHold
		{
			get { return m_RfTriggerTimePosHold; }
			set
			{
				if (m_RfTriggerTimePosHoldSoftwareLatch.Locked)
				{
					return;
				}
				m_RfTriggerTimePosHold = value;
				DownConverter.RfTriggerTimePosHold = value;
			}
		}

		/// <summary>
		/// Debug temperature overrides stored on the down-converter and the RFIO.
		/// </summary>
		public double DebugReceiverTemp
		{
			get { return mDownConverter.DebugDownconverterTemp; }
			set { mDownConverter.DebugDownconverterTemp = value; }
		}

		public double DebugRfioTemp
		{
			get { return m_rfioSubModule.DebugRfioTemp; }
			set { m_rfioSubModule.DebugRfioTemp = value; }
		}

		/// <summary>
		/// Integer division, so 2500 ms reads as 2 seconds.
		/// </summary>
		public double RunTime
		{
			get { return m_RunWatch.ElapsedMilliseconds / 1000; }
			set { }
		}

		public bool TempStable
		{
			get;
			set;
		}

		/// <summary>
		/// Writes straight to the down-converter, bypassing the latch check in
		/// ImageProtectionEnabled.
		/// </summary>
		public bool ForceImageProtectionEnabled
		{
			get { return m_ForceImageProtectionEnabled; }
			set
			{
				m_ForceImageProtectionEnabled = value;
				DownConverter.ImageProtectionEnabled = value;
			}
		}

		/// <summary>
		/// Stored table code, 0xff when no factory table is known.
		/// </summary>
		int m_IsFacotoryPresent = 0xff;
		public int FactoryPresent
		{
			// Parses the stored code into table and item numbers; a table number still at -2 means
			// it did not parse, and 0xff is returned. The code is kept only while the factory file
			// for that table exists, otherwise it resets to 0xff. Any exception also reads as
			// 0xff.
			get
			{
				int tableNum = -2;
				int itemNum = -1;
				try
				{
					CalModel.ParseCalTableNumber(m_IsFacotoryPresent, out tableNum, out itemNum);
					if (tableNum == -2)
					{
						return 0xff;
					}
					m_IsFacotoryPresent = CalModel.FilePresent(tableNum, Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common.CalDataSources.Factory) ? m_IsFacotoryPresent : 0xff;
					return m_IsFacotoryPresent;
				}
				catch
				{
					return 0xff;
				}
			}
			set
			{
				m_IsFacotoryPresent = value;
			}
		}
		public int SyncRef10
		{
			get
			{
				return 0;
			}
			// Any value written re-initialises the digitizer's 10 MHz sync reference.
			set
			{
				Digitizer.InitializeSyncRef10();
			}
		}

		public bool FetchIntEnabled
		{
			get { return m_FetchIntEnabled; }
			set { m_FetchIntEnabled = value; }
		}

		public int FetchIntCount
		{
			get { return m_FetchIntCount; }
			set { m_FetchIntCount = value; }
		}

		/// <summary>
		/// When true, UpdateFeGain replaces auto states 18 and 20 with 16.
		/// </summary>
		public bool ClipFeGainState
		{
			get
			{
				return mClipFeGainState;
			}
			set
			{
				mClipFeGainState = value;
			}
		}
		/// <summary>
		/// Copies the parent settings, including whether the IF filter latch is locked, then saves
		/// trigger and sub-module state. Only one snapshot is kept; a second Save overwrites the
		/// first.
		/// </summary>
		public void Save()
		{
			if (BackupState == null)
				BackupState = new ReceiverModuleState();
			BackupState.LockBand = LockBand;
			BackupState.UseStepCalCorrection = UseStepCalCorrection;
			BackupState.UseLoNullingCorrection = UseLoNullingCorrection;
			BackupState.UseVcoTuningCorrection = UseVcoTuningCorrection;
			BackupState.UseRfTriggerCorrection = UseRfTriggerCorrection;
			BackupState.UseIfSlopeCorrection = UseIfSlopeCorrection;
			BackupState.UseIfAttenCorrection = UseIfAttenCorrection;
			BackupState.UseRfCorrection = UseRfCorrection;
			BackupState.UseExtRfCorrection = UseExtRfCorrection;
			BackupState.UseTemperatureCorrection = UseTemperatureCorrection;
			BackupState.UseShiftIF = UseShiftIF;
			BackupState.UseIFResponse2Offset = UseIFResponse2Offset;
			BackupState.UseAllCalFilterTaps = UseAllCalFilterTaps;
			BackupState.UseOptimumMixerLevelOffset = UseOptimumMixerLevelOffset;
			BackupState.UseShiftedFrequencyForCal = UseShiftedFrequencyForCal;
			BackupState.Frequency = Frequency;
			BackupState.Power = Power;
			BackupState.FEGain = FEGain;
			BackupState.FEGainModeAuto = FEGainModeAuto;
			BackupState.FEGainState = FEGainState;
			BackupState.PortIn = PortIn;
			BackupState.LoopBack = LoopBack;
			BackupState.IFBandwidth = IFBandwidth;
			BackupState.IfFilterLock = m_ifFilterSoftwareLatch.Locked;
			BackupState.OnlySelectCalData = OnlySelecetCalData;
			BackupState.IFBandwidthAutoMode = IFBandWidthAutoMdoe;

			SaveTriggers(Triggers);

			Digitizer.Save();
			DownConverter.Save();
			RFIO.Save();
		}
		/// <summary>
		/// Does nothing until Save has run. The IF filter latch lock is restored first, then the
		/// settings go back through their setters, so latch locks and calibration checks still act,
		/// then triggers and sub-modules are restored.
		/// </summary>
		public void Recall()
		{
			if (BackupState == null)
				return;
			// These need to be restored in stages.
			m_ifFilterSoftwareLatch.Locked = BackupState.IfFilterLock;
			LockBand = BackupState.LockBand;
			UseStepCalCorrection = BackupState.UseStepCalCorrection;
			UseLoNullingCorrection = BackupState.UseLoNullingCorrection;
			UseVcoTuningCorrection = BackupState.UseVcoTuningCorrection;
			UseRfTriggerCorrection = BackupState.UseRfTriggerCorrection;
			UseIfSlopeCorrection = BackupState.UseIfSlopeCorrection;
			UseIfAttenCorrection = BackupState.UseIfAttenCorrection;
			UseRfCorrection = BackupState.UseRfCorrection;
			UseExtRfCorrection = BackupState.UseExtRfCorrection;
			UseTemperatureCorrection = BackupState.UseTemperatureCorrection;
			UseShiftIF = BackupState.UseShiftIF;
			UseIFResponse2Offset = BackupState.UseIFResponse2Offset;
			UseAllCalFilterTaps = BackupState.UseAllCalFilterTaps;
			UseOptimumMixerLevelOffset = BackupState.UseOptimumMixerLevelOffset;
			UseShiftedFrequencyForCal = BackupState.UseShiftedFrequencyForCal;
			OnlySelecetCalData = BackupState.OnlySelectCalData;
			IFBandWidthAutoMdoe = BackupState.IFBandwidthAutoMode;
			// Frequency follows the correction flags, so its setter and the down-converter see the
			// recalled corrections.
			Frequency = BackupState.Frequency;
			Power = BackupState.Power;
			FEGain = BackupState.FEGain;
			FEGainModeAuto = BackupState.FEGainModeAuto;
			FEGainState = BackupState.FEGainState;
			PortIn = BackupState.PortIn;
			LoopBack = BackupState.LoopBack;
			IFBandwidth = BackupState.IFBandwidth;

			RecallTriggers(Triggers);

			Digitizer.Recall();
			DownConverter.Recall();
			RFIO.Recall();
		}

		/// <summary>
		/// Tunes, picks the gain mode, then sets the expected power (auto) or the fixed gain state
		/// (manual) before applying.
		/// </summary>
		public void TestSetupReceiver(double frequency, bool autoFeGainMode, double expectedPower, double feGainState)
		{
			Frequency = frequency;
			FEGainModeAuto = autoFeGainMode;
			if (autoFeGainMode)
			{
				Power = expectedPower;
			}
			else
			{
				FEGainState = feGainState;
			}

			Apply();
		}
		/// <summary>
		/// Auto-gain setup with a mixer level offset written directly to the down-converter before
		/// the apply.
		/// </summary>
		public void TestSetupMixerLevelOffset(double frequency, double expectedPower, double mixerLevelOffset)
		{
			Frequency = frequency;
			FEGainModeAuto = true;
			Power = expectedPower;
			DownConverter.MixerLevelOffset = mixerLevelOffset;

			Apply();
		}
		/// <summary>
		/// Optionally sets up the receiver, takes a 512-point dBm trace at the given sample rate,
		/// optionally writes one value per line to a file, and returns the largest bin.
		/// </summary>
		public double TestGetMaxPower(bool setupReceiver, double frequency, bool autoFeGainMode, double expectedPower, double feGainState, double sampleRate, out bool overload, string traceDataFileName)
		{
			if (setupReceiver)
			{
				TestSetupReceiver(frequency, autoFeGainMode, expectedPower, feGainState);
			}

			int samples = 512;
			double[] trace = new double[samples];
			overload = false;
			GetTraceData(samples, ref trace, ref overload, sampleRate);
			if (traceDataFileName != null)
			{
				using (System.IO.TextWriter writer = new StreamWriter(traceDataFileName))
				{
					for (int i = 0; i < trace.Length; i++)
					{
						writer.WriteLine(trace[i].ToString());
					}
				}
			}
			return trace.Max();
		}

		public double TestGetMaxPower(double frequency, double expectedPower, double sampleRate, out bool overload)
		{
			return TestGetMaxPower(true, frequency, true, expectedPower, 0, sampleRate, out overload, null);
		}

		/// <summary>
		/// Optionally sets up the receiver, then captures length complex samples with nAve averages
		/// through GetData and optionally writes I,Q rows to a file.
		/// </summary>
		public Complex[] TestCaptureIQ(bool setupReceiver, double frequency, bool autoFeGainMode, double expectedPower, double feGainState, ref bool overload, int length, double sampleRate, int nAve, string traceDataFileName)
		{
			Complex[] iqData = new Complex[length];

			if (setupReceiver)
			{
				TestSetupReceiver(frequency, autoFeGainMode, expectedPower, feGainState);
			}
			GetData<Complex>(AcquisitionDataType.Trace, 0, IQUnits.Volts, 0, length, ref iqData, ref overload, sampleRate, false, nAve);
			if (traceDataFileName != null)
			{
				using (System.IO.TextWriter writer = new StreamWriter(traceDataFileName))
				{
					for (int i = 0; i < iqData.Length; i++)
					{
						Complex complex = iqData[i];
						writer.WriteLine("{0},{1}", complex.re, complex.im);
					}
				}
			}
			return iqData;
		}
		#region Base Driver address encapsulation
		// Base driver method names collide with local ones, so use this to clearly
		// Distinguish where the property, event and method comes from.
		private bool SetIfPropertyChanged<T>(ref T memberVar, T newValue, PropertyChanged bit)
		{
			// These wrappers call the base versions directly, so the local PropertyChanged enum
			// reaches the base methods unchanged.
			return base.SetIfPropertyChanged<T>(ref memberVar, newValue, bit);
		}

		private void SetPropertyChangePending(PropertyChanged bit)
		{
			base.SetPropertyChangePending(bit);
		}

		private void ClearPropertyChangePending(PropertyChanged bit)
		{
			base.ClearPropertyChangePending(bit);
		}

		private bool PropertyChangePending(PropertyChanged bit)
		{
			return base.PropertyChangePending(bit);
		}
		#endregion
		#endregion Private areas
		#region spectrum - trace API (For Legacy auto test support)
		/// <summary>
		/// Reads an FFTSize-point power spectrum from an already completed capture.
		/// </summary>
		public void GetFFTSpectrum(int FFTSize, ref double[] Data, ref bool Overload)
		{
			GetFFTPowerSpectrum(0, 0, FFTSize, ref Data, ref Overload);
		}

		/// <summary>
		/// To configure each register builder's paramters
		/// </summary>
		public void ConfigureGetData(OutputDomains DataDomain, DataTypes DataType, int Samples, double SampleRate)
		{
			// Sets sample rate, data type and domain, uses Gauss-top for both the FFT window and
			// the complex channel filter, then applies only the digitizer.
			mDigitizer.Channels[0].SampleRate = SampleRate;
			mDigitizer.Channels[0].OutputDataType = DataType;
			mDigitizer.Channels[0].OutputDomain = DataDomain;
			mDigitizer.Channels[0].FftWindow = FftWindows.FFTGaussTop;
			mDigitizer.Channels[0].ChannelFilter.Shape = FilterShapes.FFTGaussTop;
			mDigitizer.Channels[0].ChannelFilter.Mode = FilterModes.Complex;

			mDigitizer.Apply(false);
		}
		/// <summary>
		/// Used for FFT calculation
		/// </summary>
		public void GetDataWithOutSetting<T>(AcquisitionDataType DataType, int CaptureID, IQUnits UnitsParam, int StartSample, int Samples, ref T[] Data, ref bool Overload, double SampleRate, bool UseDefaultScaleFactor)
		{
			// Runs the capture on the channel as already configured, with 1000 ms waits, and
			// unregisters the wait objects in finally; unlike GetData it changes no channel
			// settings.
			ICoreWaitObject signalTriggered = CoreEvents.RegisterWaitForEvent(DigitizerEventBits.TrigState0);
			ICoreWaitObject signalDone = CoreEvents.RegisterWaitForEvent(DigitizerEventBits.Done0);
			try
			{
				mDigitizer.Stop();
				mDigitizer.Start(false);

				if (mDigitizer.Channels[0].TriggerSource != TriggerSources.Auto)
					mDigitizer.TriggerArm(1);

				if (!CoreEvents.WaitForEvent(signalTriggered, 1000))
					throw new InternalApplicationException("Measurement did not trigger (TrigState0)");

				if (!CoreEvents.WaitForEvent(signalDone, 1000))
					throw new InternalApplicationException("Measurement did not finish (Done0)");

				double scaleFactor = 1.0;
				if (!UseDefaultScaleFactor)
					scaleFactor = UnitUtil.Convert(this.ActualRfInputLevel, Units.DBm, Units.Volts);
				mDigitizer.GetData<T>(0, new ArraySegment<T>(Data, 0, Data.Length), scaleFactor, null, out Overload);
			}
			finally
			{
				CoreEvents.RemoveSignal(signalTriggered);
				CoreEvents.RemoveSignal(signalDone);
			}
		}
		#endregion
		#region API for test automation
		/// <summary>
		/// Sets Power mode and the IF and acquisition bandwidth, then configures channel 0 as a
		/// power integrator. The sample rate is 1.25 × the bandwidth, with multi-capture on.
		/// </summary>
		public void ConfigurePowerAcquisition(double bandwidth, double pwrDuration, bool needApply = false)
		{
			DigitizerChannel measChannel = Digitizer.Channels[0];

			this.AcquisitionMode = Agilent.ModularInstruments.Receiver.AcquisitionMode.Power;
			this.IFBandwidth = bandwidth;
			this.PowerAcquisition.Bandwidth = bandwidth;
			this.PowerAcquisition.Duration = pwrDuration;
			double sampleRate = 1.25 * this.PowerAcquisition.Bandwidth;
			uint blockSize = (uint)Math.Ceiling(sampleRate * this.PowerAcquisition.Duration);
			Digitizer.MultiCaptureMode = true;
			Digitizer.UseChannelAFDPMag = false;
			// Sets the channel sample rate first, because SetupChannelFilter normalises the filter
			// bandwidth by that rate.
			this.SetPowerMeasRegisters(measChannel, sampleRate, this.PowerAcquisition.Duration);
			this.SetupChannelFilter(measChannel, this.PowerAcquisition.ChannelFilter);
			if (needApply)
			{
				Apply();
			}
		}
		/// <summary>
		/// Sets IQ mode with an IF bandwidth of SampleRate / 1.25 (200 MHz gives 160 MHz). It
		/// validates sample count and rate before programming channel 0. Averaging is vector
		/// averaging over Averaging.Count blocks unless averaging is off.
		/// </summary>
		public void ConfigureIQAcquisition(Boards.Digitizer.OutputDomains domain, int Samples, double SampleRate, bool needApply = false)
		{
			this.AcquisitionMode = Agilent.ModularInstruments.Receiver.AcquisitionMode.IQ;
			this.IFBandwidth = SampleRate / 1.25;
			this.IQAcquisition.SampleRate = SampleRate;
			this.IQAcquisition.Samples = Samples;
			this.IQAcquisition.Validate();
			Digitizer.Channels[0].BlockSize = Samples;
			Digitizer.Channels[0].SampleRate = SampleRate;
			Digitizer.Channels[0].OutputDataType = DataTypes.Complex;
			Digitizer.Channels[0].OutputDomain = domain;
			Digitizer.UseChannelAFDPMag = false;
			Digitizer.Channels[0].FifoMode = false;
			Digitizer.Channels[0].Accumulation.Mode = (this.IQAcquisition.Averaging.AveragingType == IQAveragingType.Off) ? Boards.Digitizer.AccumulationModes.Off : Boards.Digitizer.AccumulationModes.VectorAverage;
			Digitizer.Channels[0].BlocksPerCapture = (this.IQAcquisition.Averaging.AveragingType == IQAveragingType.Off) ? 1 : this.IQAcquisition.Averaging.Count;
			Digitizer.MultiCaptureMode = false;
			Digitizer.Options = ReceiverOptions.None;
			Digitizer.Channels[0].FftWindow = FftWindows.FFTFlatTop;	// Just set it to something.
			if (needApply)
			{
				Apply();
			}
		}
		/// <summary>
		/// Like ConfigureIQAcquisition, but the IF bandwidth is given directly. Multi-capture,
		/// options and window are left as they are.
		/// </summary>
		public void ConfigureIQ(Boards.Digitizer.OutputDomains domain, int Samples, double IFBW, double SampleRate, bool needApply = false)
		{
			this.AcquisitionMode = Agilent.ModularInstruments.Receiver.AcquisitionMode.IQ;
			this.IFBandwidth = IFBW;
			this.IQAcquisition.SampleRate = SampleRate;
			this.IQAcquisition.Samples = Samples;
			this.IQAcquisition.Validate();
			Digitizer.Channels[0].BlockSize = Samples;
			Digitizer.Channels[0].SampleRate = SampleRate;
			Digitizer.Channels[0].OutputDataType =DataTypes.Complex;
			Digitizer.Channels[0].OutputDomain = domain;
			Digitizer.UseChannelAFDPMag = false;
			Digitizer.Channels[0].FifoMode = false;
			Digitizer.Channels[0].Accumulation.Mode = (this.IQAcquisition.Averaging.AveragingType == IQAveragingType.Off) ? AccumulationModes.Off : AccumulationModes.VectorAverage;
			Digitizer.Channels[0].BlocksPerCapture = (this.IQAcquisition.Averaging.AveragingType == IQAveragingType.Off) ? 1 : this.IQAcquisition.Averaging.Count;

			if (needApply)
			{
				Apply();
			}
		}
		/// <summary>
		/// Configures channel 0 for frequency-domain output with 64-bit samples, a Hanning channel
		/// filter and the given FFT window. More than one average switches on vector averaging over
		/// averageCount blocks.
		/// </summary>
		public void ConfigureFFTAcquisition(int FFTSize, double SampleRate, int averageCount, Boards.Digitizer.FftWindows fftwindow, bool needApply = false)
		{
			AcquisitionMode = Agilent.ModularInstruments.Receiver.AcquisitionMode.IQ;
			IFBandwidth = SampleRate / 1.25;
			Digitizer.Channels[0].BlockSize = FFTSize;
			Digitizer.UseChannelAFDPMag = true;
			Digitizer.Channels[0].SampleRate = SampleRate;
			Digitizer.Channels[0].DataSampleSize = DataSizes.Size64Bits;
			Digitizer.Channels[0].OutputDataType = DataTypes.Complex;
			Digitizer.Channels[0].OutputDomain = OutputDomains.Frequency;
			Digitizer.Channels[0].FifoMode = false;
			Digitizer.Channels[0].FftWindow = fftwindow;
			Digitizer.Channels[0].ChannelFilter.FftShape = FFTShapes.FFTHanning;
			Digitizer.Channels[0].ChannelFilter.Shape = FilterShapes.FFTHanning;
			Digitizer.Channels[0].Accumulation.Mode = (averageCount > 1) ? AccumulationModes.VectorAverage : AccumulationModes.Off;
			Digitizer.Channels[0].BlocksPerCapture = averageCount;
			Digitizer.MultiCaptureMode = false;

			if (needApply)
			{
				Apply();
			}
		}
		/// <summary>
		/// Clears averaging before switching to Spectrum mode. The spectrum acquisition then
		/// derives sample rate and sample count from span and RBW, and those values program the
		/// channel and the IF bandwidth.
		/// </summary>
		public void ConfigureSpectrumAcquisition(double span, double rbw, bool needApply = false)
		{
			Digitizer.Channels[0].BlocksPerCapture = 1;
			Digitizer.Channels[0].Accumulation.Mode = Boards.Digitizer.AccumulationModes.Off;
			AcquisitionMode = Agilent.ModularInstruments.Receiver.AcquisitionMode.Spectrum;
			SpectrumAcquisition.Span = span;
			SpectrumAcquisition.ResolutionBandwidth = rbw;
			SpectrumAcquisition.Validate();
			IFBandwidth = SpectrumAcquisition.SampleRate / 1.25;
			Digitizer.Channels[0].SampleRate = SpectrumAcquisition.SampleRate;
			Digitizer.Channels[0].BlockSize = SpectrumAcquisition.Samples;
			Digitizer.Channels[0].FifoMode = false;
			Digitizer.UseChannelAFDPMag = false;
			Digitizer.Channels[0].OutputDataType = DataTypes.Complex;
			Digitizer.Channels[0].OutputDomain = OutputDomains.Time;
			Digitizer.Channels[0].ChannelFilter.Shape = Agilent.ModularInstruments.M9214.MoonstoneAPI.Filter.FilterShapes.None;
			// The filter bandwidth is a fraction of the sample rate: a 10 MHz span at 12.5 MHz
			// gives 0.8.
			Digitizer.Channels[0].ChannelFilter.Bandwidth = SpectrumAcquisition.Span / SpectrumAcquisition.SampleRate;
			Digitizer.Channels[0].ChannelFilter.Alpha = 0.0;
			Digitizer.MultiCaptureMode = false;
			Digitizer.Options = Boards.Digitizer.ReceiverOptions.None;
			Digitizer.Channels[0].FftWindow = FftWindows.FFTFlatTop;
			if (needApply)
			{
				Apply();
			}
		}
		/// <summary>
		/// Current added for IQ/PWR acqusition setup, may also affect trace
		/// </summary>
		/// <param name="channel"></param>
		/// <param name="filterPara"></param>
		public void SetupChannelFilter(DigitizerChannel channel, IChannelFilter filterPara)
		{
			// Bandwidth is stored as a fraction of the channel's current sample rate: 8 MHz at 10
			// MHz gives 0.8.
			channel.ChannelFilter.Alpha = filterPara.Alpha;
			channel.ChannelFilter.Bandwidth = filterPara.Bandwidth / channel.SampleRate;
			channel.ChannelFilter.Shape = MappingFilterShape(filterPara.Shape);
			// A rectangle request becomes a raised cosine with alpha 0.03, overriding the alpha
			// copied above.
			if (channel.ChannelFilter.Shape == Agilent.ModularInstruments.M9214.MoonstoneAPI.Filter.FilterShapes.Rectangle)
			{
				//Synonymous with RaisedCosine(0.03)
				channel.ChannelFilter.Shape = Agilent.ModularInstruments.M9214.MoonstoneAPI.Filter.FilterShapes.RaisedCosine;
				channel.ChannelFilter.Alpha = 0.03;
			}
			// Marks the channel filter for reapply on the next digitizer apply.
			channel.NeedApply |= DigitizerSubModule.ApplyMasks.ApplyChanFilter;
		}

		/// <summary>
		/// Turns the channel into a single-block power integrator. The previous capture segment is
		/// freed before a 2048-element fast-capture segment is allocated, and the output is 64-bit
		/// magnitude-squared in FIFO mode.
		/// </summary>
		private void SetPowerMeasRegisters(DigitizerChannel powerChannel, double sampleRate, double pwrDuration)
		{
			if (powerChannel.CaptureSegment != null)
			{
				Digitizer.MemoryManager.Free(powerChannel.CaptureSegment);
			}
			powerChannel.CaptureSegment = Digitizer.MemoryManager.Allocate(1024 * 2, Boards.Digitizer.CaptureMemoryType.FastCap);
			powerChannel.OutputDataType = Boards.Digitizer.DataTypes.MagnitudeSquared;
			powerChannel.OutputDomain = Boards.Digitizer.OutputDomains.Time;
			// Truncating cast: 10 MHz for 1 ms gives 10000 samples per block.
			powerChannel.BlockSize = (int)(sampleRate * pwrDuration);
			powerChannel.BlocksPerCapture = 1;
			powerChannel.Accumulation.Mode = AccumulationModes.Power;
			powerChannel.DataSampleSize = DataSizes.Size64Bits;
			powerChannel.FifoMode = true;
			powerChannel.InputDataSelect = DataSelection.Complex;
			powerChannel.SampleRate = sampleRate;
			powerChannel.TriggerArmRequired = false;
			powerChannel.SyncFreeRun = false;
			powerChannel.SampleSelectEnable = false;
		}

		/// <summary>
		/// With a trigger, the internal choice uses trigger 3 with a software-trigger output driven
		/// onto it, and the external choice uses front-panel trigger 2. Either is set as the
		/// channel source for per-capture triggering. Without a trigger, the same trigger object is
		/// disabled and the channel returns to Auto.
		/// </summary>
		public void ConfigureTrigger(DigitizerChannel channel, bool isInternal, bool useTrigger, TriggerMode mode, TriggerPolarity polarity, int delay, double holdoff, double level, TriggerTermination termination = TriggerTermination.HighImpedance)
		{
			if (useTrigger)
			{
				channel.TriggerPeriod = 512;	// PSA default.
				channel.TriggerMode = TriggerModes.PerCapture;	//Auto fails on slow down conversion.
				TriggerSources triggerOnChannel;
				ICoreTrigger triggerOnBackplane;
				if (isInternal)
				{
					triggerOnChannel = TriggerSources.Trigger3;
					triggerOnBackplane = this.Triggers[2];
					triggerOnBackplane.Direction = TriggerDirection.Input;
					triggerOnBackplane.OutputPortSource = TriggerSource.SoftwareTrigger;
					triggerOnBackplane.OutputDriveEnabled = true;
					triggerOnBackplane.PxiTriggerSelect = PxiTrigger.None;

				}
				else
				{
					// Get the industry standard trigger on the back of the PSA to the
					// specified input source.

					triggerOnChannel = TriggerSources.Trigger2;
					triggerOnBackplane = this.Triggers[1];
					triggerOnBackplane.Direction = TriggerDirection.Input;
				}
				triggerOnBackplane.Mode = mode;
				triggerOnBackplane.Polarity = polarity;
				triggerOnBackplane.Threshold = level;
				triggerOnBackplane.Enabled = true;
				channel.TriggerSource = triggerOnChannel;
				channel.TriggerDelay = delay;
				channel.TriggerArmRequired = false;
				channel.ContinuousMode = false;
				channel.SyncFreeRun = false; // Always start receivers synchronously.
				channel.TriggerMode = TriggerModes.PerCapture;	//Auto fails on slow down conversion.
				// Force-applied so the trigger object is written even when its cached settings
				// look unchanged.
				triggerOnBackplane.Apply(true);
			}
			else	// No trigger.
			{
				ICoreTrigger trigger;
				if (isInternal)
				{
					trigger = this.Triggers[2];
				}
				else
				{
					trigger = this.Triggers[1];
				}
				trigger.Enabled = false;
				trigger.Apply(true);
				channel.TriggerArmRequired = false;
				channel.TriggerSource = TriggerSources.Auto;
			}
		}
		/// <summary>
		/// Enabling turns on large dither. Disabling only clears the large level, so dither stays
		/// enabled.
		/// </summary>
		internal void OptimizeForIM3(bool enable)
		{
			// Enable/Disable dither mode for noise reduction
			if (enable == true)
			{
				Digitizer.DitherLevelLarge = true;
				Digitizer.DitherEnable = true;
			}
			else
			{
				Digitizer.DitherLevelLarge = false;
			}
			Digitizer.Apply();
		}
		#endregion
		#region debug Methods
		public override string GetValue(string key)
		{
			// Keys are case-insensitive. "ExtRefMissingFlag" reads the paired transceiver's flag;
			// other keys go to the base class.
			if (String.Compare(key, "test", StringComparison.InvariantCultureIgnoreCase) == 0)
			{
				return "TEST";
			}
			if (String.Compare(key, "ExtRefMissingFlag", StringComparison.InvariantCultureIgnoreCase) == 0)
			{
				return m_associatedTransceiver.ExtRefMissingFlag.ToString();
			}

			return base.GetValue(key);
		}

		public override void SetValue(string key, string value)
		{
			base.SetValue(key, value);
		}

		#endregion

		public IPeerToPeer SelectedPeerToPeerModule { get; set; }
		public IPeerToPeerPort SelectedPeerToPeerPort { get; set; }
		/// <summary>
		/// Only the digitizer has peer-to-peer ports; any other selection throws.
		/// </summary>
		public IPeerToPeerPort[] AvailablePeerToPeerPorts
		{
			get
			{
				if (SelectedPeerToPeerModule is DigitizerSubModule)
				{
					return mAvailablePeerToPeerPortsDigitizer;
				}
				throw new ComErrorException(COMError.E_INVALIDARG, "Select a peer to peer module.");
			}
		}

		/// <summary>
		/// Selects the digitizer as the peer-to-peer module and wraps its first port in a single
		/// port that forwards through this receiver. Called from the constructor.
		/// </summary>
		public void InitializePeerToPeerPorts()
		{
			if (mDigitizer == null)
				throw new ComErrorException(COMError.E_INVALIDARG, "Digitizer cannot be null.");

			var module = mDigitizer as DigitizerSubModule;
			if (module == null)
				throw new ComErrorException(COMError.E_INVALIDARG, "Digitizer must be of type DigitizerModule");

			SelectedPeerToPeerModule = module;

			var digitizerPeerToPeerPort = module.AvailablePeerToPeerPorts[0];
			var vsaPort = new VsaDigitizerPeerToPeerPort(this, digitizerPeerToPeerPort);

			mAvailablePeerToPeerPortsDigitizer = new IPeerToPeerPort[] { vsaPort };
			SelectedPeerToPeerPort = AvailablePeerToPeerPorts[0];
		}

		//Parameter matching with Chopper (IQDataStream())
		public void PrepareDigitizer(IPeerToPeerDigitizerArgs digitizerArgs)
		{
			// Prepares a peer-to-peer IQ transfer: validates the range, starts output from the
			// digitizer, and fills in scale factor, byte count, data format and overload. Problems
			// are reported through ErrorLog instead of stopping the method here.
			int captureId = digitizerArgs.CaptureID;
			int startSample = digitizerArgs.StartSample;
			int numSamples = digitizerArgs.NumSamples;
			double units = 1.0;

			if (this.AcquisitionMode != AcquisitionMode.IQ)
				ErrorLog.AddError(string.Format("Acquisition mode must be IQ for peer to peer."));

			// Holds the hardware resource lock while the digitizer output is started and the
			// overload bit is read.
			lock (HardwareResources)
			{
				int sampleSize;
				int samples;

				if (IsSimulated)
				{
					// Short samples take 4 bytes per IQ pair, any other size 8.
					sampleSize = (IQAcquisition.SampleSize == SampleWordSize.Short) ? 4 : 8;
					samples = IQAcquisition.Samples;

					ValidateIQDataInputParameters(startSample, numSamples, samples);
				}
				else
				{
					sampleSize = (IQAcquisition.SampleSize == SampleWordSize.Short) ? 4 : 8;
					samples = IQAcquisition.Samples;

					ValidateIQDataInputParameters(startSample, numSamples, samples);

					Digitizer.StartDataOutput(0, startSample, numSamples);
					units = UnitUtil.Convert(this.ActualRfInputLevel, Agilent.ModularInstruments.Core.Utility.Units.DBm, Agilent.ModularInstruments.Core.Utility.Units.Volts);
				}

				// Chopper also assigns CorrectionScale parameters which is exactly the same with ScaleFactor
				digitizerArgs.ScaleFactor = DigitizerChannel.GetDataScaleFactor(DataTypes.Complex) * units; // DigitizerActalScaleFactor
				// Limited to the available samples: 1500 requested of 1000 short samples gives
				// 1000 × 4 = 4000 bytes.
				digitizerArgs.NumBytes = Math.Min(samples, numSamples) * sampleSize;

				switch (sampleSize)
				{
					case 4:
						digitizerArgs.DataFormat = PeerToPeerDataFormatEnum.I16;
						break;
					case 8:
						digitizerArgs.DataFormat = PeerToPeerDataFormatEnum.K_I31V1;
						break;
					default:
						digitizerArgs.DataFormat = PeerToPeerDataFormatEnum.Opaque;
						break;
				}
				if (IsSimulated)
				{
					digitizerArgs.Overload = false;
				}
				else
				{
					try
					{
						CheckPostAcquisitionOverloadState();
						digitizerArgs.Overload = (mOverloadDetectState == OverloadDetectState.Overload);
					}
					catch (Exception)
					{
						ErrorLog.AddError(string.Format("An exception occurred getting overload bit in peer-to-peer Prepare"));
					}
				}
			}
		}
		/// <summary>
		/// Logs a non-positive count, a negative offset, and any range beyond the record. Example:
		/// offset 100 plus 1000 samples against 1050 available logs the third message.
		/// </summary>
		private void ValidateIQDataInputParameters(int startSample, int samples, int numAvailableSamples)
		{
			if (samples <= 0)
			{
				ErrorLog.AddError(string.Format("Sample count, {0}, has to be greater than zero.", samples));
			}

			if (startSample < 0)
			{
				ErrorLog.AddError(string.Format("Sample offset, {0}, has to be positive.", startSample));
			}

			if (numAvailableSamples < samples + startSample)
			{
				ErrorLog.AddError(string.Format(
				   "The sum of the sample offset, {0}, and sample count, {1}, exceeds the available sample count, {2}.",
				   startSample, samples, numAvailableSamples));
			}
		}
		/// <summary>
		/// Reads the hardware at most once while the state is Unknown; simulation always reports no
		/// overload.
		/// </summary>
		private void CheckPostAcquisitionOverloadState()
		{
			if (mOverloadDetectState != OverloadDetectState.Unknown)
			{
				return;
			}
			if (this.IsSimulated)
			{
				mOverloadDetectState = OverloadDetectState.NoOverload;
				return;
			}
			// Bit 5 of the digitizer status register is the overload flag.
			bool overloadDetected = (Digitizer.Reg.Status.Read() & (1 << 5)) > 0;

			mOverloadDetectState = overloadDetected ? OverloadDetectState.Overload : OverloadDetectState.NoOverload;
			mAcquisitionMetaData[AcquisitionInfoTag.WasOverloadDetected] = overloadDetected ? 1 : 0;
		}
		private enum OverloadDetectState
		{
			Unknown,
			NoOverload,
			Overload
		}

		/// <summary>
		/// Pending-change bits. Most values include the top bit, which is UpdatePowerPending, so
		/// marking them also requests a power update. Frequency also contains the IFBW bit 0x20 and
		/// the extra bit 0x08. BasebandFrequencyOffset and SimpleValue carry no power bit.
		/// </summary>
		[Flags]
		private enum PropertyChanged : uint
		{
			SimpleValue = 0x00000001,
			Power = 0x80000002,
			FeGain = 0x80000004,
			Frequency = 0x80000028,
			InputPort = 0x80000010,
			IFBW = 0x80000020,
			BasebandFrequencyOffset = 0x00000040,
			UpdatePowerPending = 0x80000000,
			All = 0xFFFFFFFF
		}

		/// <summary>
		/// Basic file system layout in carrier flash: starting block, block count, and bytes per
		/// block.
		/// </summary>
		private enum ReceiverFlashBlocks
		{
			BasicFileSystemBlockSize = 131072,
			BasicFileSystemBlock = 96,
			BasicFileSystemSize = 29
		}
	}
}
