/*
       MODULE NAME :
           DigitizerSubModule.cs
       
       GENERAL DESCRIPTION:  
           This module defines the interface for the M924xA Digitizer board. It allows reading and writing to the registers and 
           data memory of the digitizer board and configuring the filters and other parameters.
 */

using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Threading;
using Agilent.ModularInstruments;
using Agilent.ModularInstruments.Common.IO;
using Agilent.ModularInstruments.Core.ABus;
using Agilent.ModularInstruments.Core.DspLib;
using Agilent.ModularInstruments.Core.Events;
using Agilent.ModularInstruments.Core.Module;
using Agilent.ModularInstruments.Core.Register;
using Agilent.ModularInstruments.Core.Utility;
using Agilent.ModularInstruments.M9214.MoonstoneAPI;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.DownConverter;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;
using Agilent.MimeVia.ModuleDriver.TRxModule.Common;
using Agilent.MimeVia.ModuleDriver.TRxModule.Peer2Peer;
using Agilent.MimeVia.ModuleDriver.TRxModule.Receiver;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Digitizer
{
    // ReSharper disable once ClassTooBig
    public class DigitizerSubModule : AbstractDigitizer, IPeerToPeer
    {
        /// <summary>
        /// Flags that mark which parts of the setup need to be applied.
        /// </summary>
        [Flags]
        [Obfuscation(Exclude = true)]
        internal enum ApplyMasks: uint
        {
            /// <summary>
            /// While this bit is set in m_NeedApply or in either channel's NeedApply, Validated
            /// returns false, and the next UpdateRegValues runs Validate before computing anything.
            /// Validate removes the bit from all three masks only as its last step. A
            /// ValidateFailedException therefore leaves it set, and the check repeats on the next
            /// apply.
            /// </summary>
            NotValidated = 1,
            /// <summary>
            /// Makes UpdateRegValues rebuild the input correction filter through SetCalFilter. It
            /// is raised by IF center changes, Ref10PhaseDetectVolts and AdcClockShift changes,
            /// downconverter requests, and anti-alias edge moves found by SetAntiAliasFilter.
            /// </summary>
            ApplyCalFilter = 2,
            /// <summary>
            /// When set in a channel's mask, or when an IF change is pending, SetFeldsparChannel
            /// rewrites that channel's resampler ratio and its LO coarse, fine and modulus values.
            /// It also triggers the anti-alias edge recomputation.
            /// </summary>
            ApplyResampler = 4,
            /// <summary>
            /// Makes SetFeldsparChannel copy the channel's Decimations into the DecimationOctaves
            /// field. Only the channel's own mask is consulted there, not the merged one.
            /// </summary>
            ApplyDecimator = 8,
            /// <summary>
            /// UpdateRegValues runs SetChannelFilter only if this bit is still set after two steps.
            /// The frequency-domain branch removes it whenever it reprograms the FFT registers, and
            /// the BypassFeldspar masking removes it as well.
            /// </summary>
            ApplyChanFilter = 0x10,         // Channel filter common setup bits.
            /// <summary>
            /// Set by almost every sync and schedule property setter. ApplyTrigger contains this
            /// same bit, so any request for it reruns the whole trigger, mux, schedule and
            /// measurement/capture block setup. It also forces the FFT register rewrite when
            /// channel 0 outputs frequency-domain data.
            /// </summary>
            ApplyFpga = 0x20,               // Measurement common setup bits.
            /// <summary>
            /// One of the bits that make UpdateRegValues recompute the anti-alias edges. It is also
            /// among the bits stripped under BypassFeldspar and among those that raise
            /// m_ApplyFeldsparHW.
            /// </summary>
            ApplySampleRate = 0x40,
            ApplyFpgaDataCntrl = 0x80,      // Data cap and stream common setup bits.
            /// <summary>
            /// Added whenever DC offsets, noise masks, the cal filter or the input selection
            /// change, and it marks the Feldspar register images for writing. SetFeldsparChannel
            /// uses a channel's copy of this bit to refresh that channel's OutputType field.
            /// </summary>
            ApplyFeldsparRegisters = 0x100,       // Requires update of feldspar registers.
            /// <summary>
            /// Combines 0x200 with the ApplyFpga bit 0x20. The test (needApply &amp; ApplyTrigger)
            /// != 0 therefore passes when either bit is present. Raising ApplyTrigger after
            /// CalcTrigDelayAdjust reports a change also raises ApplyFpga.
            /// </summary>
            ApplyTrigger = 0x200 | 0x20,
            /// <summary>
            /// SetFeldsparChannel reads this bit from each channel's mask and rewrites that
            /// channel's two magnitude thresholds only when it is set.
            /// </summary>
            ApplyMagTrigLevel = 0x400,      // Requires update of mag trigger threshold.
            /// <summary>
            /// Forces the cal filter block, and with it a possible deferred B output enable, plus
            /// the anti-alias recomputation. A different input selection changes the filter switch
            /// outputs.
            /// </summary>
            ApplyInputDataSelect = 0x800,
            ApplyIQTrigThresholds = 0x1000,
            ApplyFreqMaskTrigThreshold = 0x2000,  // Requires update of freq mask trigger threshold.
            /// <summary>
            /// The UseChannelAFDPMag setter sets this bit on channel 0's mask. When channel 0
            /// outputs frequency-domain data, it forces the FFT register rewrite in
            /// UpdateRegValues.
            /// </summary>
            ApplyFDPMag = 0x4000,
            /// <summary>
            /// Sets every bit, NotValidated included. Any assignment of it therefore also forces
            /// validation before the next register update: the Options setter, ResetProperties,
            /// forced applies and the bandwidth-mode switches in Validate.
            /// </summary>
            ApplyAll = 0xFFFFFFFF
        }

        /// <summary>
        /// A second, independent dirty set held in m_ePropertyChangePending. Only the
        /// IfCenterFrequency bit is ever raised, by both the IfCenterFrequency and the
        /// BasebandFrequencyOffset setters. UpdateRegValues clears the whole set once it has used
        /// it, and ResetProperties sets All so the first update after a reset treats the IF as
        /// changed.
        /// </summary>
        private enum PropertyChanged : uint
        {
            None = 0,
            IfCenterFrequency = 8,
            All = 0xFFFFFFFF
        }

        /// <summary>
        /// Index constant for the master producer port. InitializePeerToPeerPorts places its single
        /// producer port at index 0 of AvailablePeerToPeerPorts.
        /// </summary>
        public const int PORT_INDEX_MASTER_PRODUCER = 0;

        /// <summary>
        /// Only ever holds a DigitizerPeerToPeerPort, because the SelectedPeerToPeerPort setter
        /// refuses every other value.
        /// </summary>
        private Peer2Peer.IPeerToPeerPort mSelectedPeerToPeerPort;

        /// <summary>
        /// Gets list of available Peer-To-Peer ports.
        /// </summary>
        public IPeerToPeerPort[] AvailablePeerToPeerPorts { get; private set; }

        /// <summary>
        /// Gets/Sets the selected Peer-To-Peer port.
        /// </summary>
        public Peer2Peer.IPeerToPeerPort SelectedPeerToPeerPort
        {
            get { return mSelectedPeerToPeerPort; }
            set
            {
                // The is test fails for null as well as for any other IPeerToPeerPort
                // implementation. Both are refused with a ComErrorException, and the previous
                // selection is kept.
                if (value is DigitizerPeerToPeerPort)
                    mSelectedPeerToPeerPort = value;
                else
                    throw new ComErrorException(unchecked((int)0x80044008),"Invalid peer-to-peer port.");
            }
        }

        /// <summary>
        /// Initializes available peer to peer port(s).
        /// </summary>
        // ReSharper disable once InconsistentNaming
        public void InitializePeerToPeerPorts()
        {
            // Each call replaces the array, so ports created by an earlier call are dropped; the
            // board exposes exactly one port.
            AvailablePeerToPeerPorts = new IPeerToPeerPort[1];

            // A simulated FeldsparOutput session is replaced by null, so the port gets no hardware
            // session. Otherwise the PXI session is cast to VisaSession, and that cast throws
            // InvalidCastException if the session is another type.
            VisaSession session = ParentModule.PxiSessions[ModuleAddressSpace.FeldsparOutput].IsSimulated
                ? null
                : (VisaSession) ParentModule.PxiSessions[ModuleAddressSpace.FeldsparOutput];
            // The port is created as a producer from the eIoDir enum; the trailing 0 and 1 go to
            // the DigitizerPeerToPeerPort constructor unchanged.
            AvailablePeerToPeerPorts[0] = new DigitizerPeerToPeerPort(session, (int) eIoDir.Producer, 0, 1);
            // Assigning through the property runs its type check, which this port passes.
            SelectedPeerToPeerPort = AvailablePeerToPeerPorts[0];
        }

        /// <summary>
        /// Monitor object taken by Apply, UpdateRegValues, ApplyRegValuesToHw and ForceTrigger. C#
        /// locks are re-entrant on one thread, so Apply can hold it while it calls the other two,
        /// which lock it again.
        /// </summary>
        private object m_lock;
        private bool m_MaxBandwidthMode;
        /// <summary>
        /// 2^11, so FastCapSize is 2048 words. It sizes the initial raw-data buffers and the IF
        /// attenuation response arrays, and it is the largest capture size UseFastCap accepts.
        /// </summary>
        internal const int FastCapSizeLog = 11;
        private const int FastCapSize = 1 << FastCapSizeLog;
        /// <summary>
        /// 4094. It is reported as MaxMeasDataDelay and bounds a negative TriggerDelay in Validate.
        /// It also caps the extra data delay, multiplied by pack, in SetMeasRegisters and
        /// GetMinimumSegmentSize.
        /// </summary>
        private const int DataDelayMax = 0xFFE;

        private const double m_feldsparCclkRate = 2.0E8;
        /// <summary>
        /// Validate rejects any channel sample rate above this clock as well as above
        /// m_adcSampleRate. With 250 MHz here, the 200 MHz ADC rate is the limit that actually
        /// binds.
        /// </summary>
        private const double m_fpgaSandboxClockRate = 250.0E6;
        /// <summary>
        /// 200 MHz. It is the channel sample-rate ceiling and the basis for schedule tick counts.
        /// It is the base of TimeShift's input-rate ratio and the reference for the
        /// MaxBandwidthMode and shared-filter rate limits.
        /// </summary>
        private const double m_adcSampleRate = 2.0E8;
        /// <summary>
        /// 4096 MB. The memory size properties honor MaxSampleMemoryMB values in (0, 4096], and
        /// this value also enters channel 1's DRAM write address in SetCapRegisters.
        /// </summary>
        private const int m_memorySizeMBytes = 4*1024;
        private const int m_maxCaptures = 2000;
        /// <summary>
        /// Board-level pending mask. UpdateRegValues ORs it with both channels' masks and the
        /// filter objects' flags into a local needApply, then zeros it once all register images are
        /// built.
        /// </summary>
        private ApplyMasks m_NeedApply;
        private PropertyChanged m_ePropertyChangePending;
        /// <summary>
        /// Normalized spectral edges last computed by SetAntiAliasFilter and passed to
        /// SetCalFilter. A change in either edge raises ApplyCalFilter. Equal edges, including the
        /// 0/0 fallback, make SetCalFilter skip the band window.
        /// </summary>
        private double m_aafLower;
        private double m_aafUpper;
        /// <summary>
        /// Per-channel scratch buffers for GetData. They start at FastCapSize ints, are replaced by
        /// a larger array when a request needs more, and never shrink.
        /// </summary>
        private int[][] m_rawData;
        /// <summary>
        /// Snapshot of the applied setup, refreshed by SaveCaptureSettings in the constructor and
        /// at the end of every ApplyRegValuesToHw. GetCaptureSettings returns clones, so callers
        /// cannot alter it.
        /// </summary>
        private CaptureSettings m_captureSettings;
        /// <summary>
        /// Set by PreApply and consumed by the next ApplyRegValuesToHw. That call pulses Mark1 and
        /// issues Feldspar trigger 2 only when the apply is not forced, and it clears the flag
        /// either way.
        /// </summary>
        private bool m_preApplied;
        /// <summary>
        /// Latched in UpdateRegValues when any Feldspar-related mask bit was pending.
        /// ApplyRegValuesToHw writes the Feldspar registers only when this flag or force is true,
        /// and then clears it.
        /// </summary>
        private bool m_ApplyFeldsparHW;
        /// <summary>
        /// Requests the mark-clearing write sequence in ApplyRegValuesToHw. It collects requests
        /// across updates from SetChannelFilter, the cal filter block and the deferred B-output
        /// logic, and it resets after the next Feldspar write.
        /// </summary>
        private bool m_clearMarks;
        /// <summary>
        /// True when FilterMode1's B output was 4 and the new value is not. UpdateRegValues then
        /// leaves BOut untouched, and ApplyRegValuesToHw writes m_BOut only after the rest of
        /// Feldspar has been applied.
        /// </summary>
        private bool m_delayTurnOnBChannel;
        /// <summary>
        /// B output chosen by InputSwitchSetup (4 under MaxBandwidthMode), kept so the deferred
        /// write in ApplyRegValuesToHw can use it.
        /// </summary>
        private int m_BOut;
        /// <summary>
        /// ModeA and ModeB values captured after each Feldspar write. The next apply tests these
        /// earlier values against mask 0x7C0, together with the new DecimationOctaves field, to
        /// decide whether ClearDecimatorOverload must run.
        /// </summary>
        private int m_modeARegValue;
        private int m_modeBRegValue;

        /// <summary>
        /// Guards only locked. LockMeasurement and UnlockMeasurement set and clear it, and a
        /// non-forced Start polls it every 50 ms until it is false.
        /// </summary>
        private readonly object m_lockobject = new object();
        private bool locked;
        /// <summary>
        /// Set by a non-forced Start once the lock wait ends and cleared when Start finishes. It is
        /// therefore true only while a Start call is in progress, and a second non-forced Start
        /// during that time returns at once.
        /// </summary>
        private bool isStarted;

        /// <summary>
        /// Index 0 drives the A-side registers (ModeA, Meas0, Cap0, fast capture) and index 1 the B
        /// side; the array always has two entries.
        /// </summary>
        private DigitizerChannel[] m_Channels;
        private DigitalInputs m_DigitalInput;
        private double m_IfCenterFrequency;
        private bool m_MultiCaptureMode;
        private ReceiverOptions m_Options;
        private SyncModes m_SyncMode;
        private SyncConnections m_SyncConnection;
        private int m_SyncIn;
        private int m_SyncOut;
        private int m_SyncMask;
        private ScheduleResetModes m_ScheduleResetMode;
        private bool m_ScheduleSync;
        private uint m_ScheduleNext;
        private bool m_SchedulePeriodEnabled;
        private double m_SchedulePeriod;
        private double m_SchedulePeriodOffset;
        private bool m_SyncTriggerTime;
        private bool m_UseChannelAFDPMag;
        /// <summary>
        /// Correction filter work arrays. m_H has CalFilterTaps entries, the complex arrays twice
        /// that, and m_iCoef four times that for the int conversion. The constructor sizes them and
        /// SetCalFilter reallocates them when CalFilterTaps changes; GetFilterCoefficientsCal
        /// replaces m_H with the step-cal result.
        /// </summary>
        private Complex[] m_H;
        private Complex[] m_HZeroPad;
        private Complex[] m_aCoef;
        private Complex[] m_bCoef;
        private Complex[] m_userCoef;
        /// <summary>
        /// When UseIfAttenCorrection is on, m_IfAttenResponse is replaced by the downconverter's
        /// response. Otherwise it refers to m_IfAttenResponseDefault.
        /// </summary>
        private Complex[] m_IfAttenResponse;
        private Complex[] m_IfAttenResponseDefault;
        private int[] m_iCoef;

        /// <summary>
        /// Converts a phase-detect voltage difference into clock-shift steps in
        /// GetFilterCoefficientsCal. The factor is about 7.94 per volt, so a 0.1 V difference from
        /// the step-cal reading contributes about 0.79 steps.
        /// </summary>
        private const double REF10_PHASE_DETECT_SLOPE = 2.8/0.3528;

        /// <summary>
        /// 1.25 V: the target for DiscoverRef10PhaseDetectVolts and the starting
        /// Ref10PhaseDetectVolts value set by InitializeHardware.
        /// </summary>
        internal const double REF10_PHASE_DETECT_VOLTS = 2.8/2.24;

        private double m_BasebandFrequencyOffset;
        /// <summary>
        /// Set by DiscoverRef10PhaseDetectVolts and used with the step-cal reading to compute the
        /// integer threshold shift of the correction filter.
        /// </summary>
        private double m_dRef10PhaseDetectVolts;
        private double m_dAdcClockShift;

        /// <summary>
        /// Fixed pipeline delays summed by both EstimateTransitDelay overloads, in the same units
        /// as the other stage estimates those methods add.
        /// </summary>
        private const int adcDelay = 81;
        private const int feldInDelay = 1;
        private const int preResampleDelay = 63;
        private const int postResampleDelay = 0;
        private const int measDelay = 6;

        /// <summary>
        /// Counters and timestamps for LogAnError's rate limiting. Starting at DateTime(0) makes
        /// the first warning and the first exception always report; after that, each severity
        /// reports at most once per MINUTES_BETWEEN_ERROR_UPDATES.
        /// </summary>
        private int m_ExceptionCount;
        private int m_WarningCount;
        private DateTime m_TimeOfLastExceptionUpdate = new DateTime(0);
        private DateTime m_TimeOfLastWarningUpdate = new DateTime(0);
        private const int MINUTES_BETWEEN_ERROR_UPDATES = 5;
        /// <summary>
        /// Created by the first Save; Recall does nothing while it is null.
        /// </summary>
        private DigitizerSubModuleState BackupState;

        /// <summary>
        /// Construction order matters. Channels, raw buffers and coefficient arrays must exist
        /// before SaveCaptureSettings reads them, and InitializePeerToPeerPorts needs
        /// ParentModule's sessions, so it comes after the base constructor call.
        /// </summary>
        public DigitizerSubModule( string boardName, int boardType, CommonModule parentModule,
            Dictionary<string, string> options ): base( boardName, boardType, parentModule, options )
        {
            m_lock = new object();

            m_Channels = new DigitizerChannel[2];
            m_Channels[0] = new DigitizerChannel( m_adcSampleRate );
            m_Channels[1] = new DigitizerChannel( m_adcSampleRate );

            m_rawData = new int[2][];
            m_rawData[0] = new int[FastCapSize];
            m_rawData[1] = new int[FastCapSize];

            // m_H holds CalFilterTaps complex values and the frequency-domain work arrays twice
            // that; m_iCoef stores an int pair per complex coefficient of the doubled length.
            int sizeDouble = CalFilterTaps * 2;
            m_H = new Complex[CalFilterTaps];
            m_HZeroPad = new Complex[sizeDouble];
            m_aCoef = new Complex[sizeDouble];
            m_bCoef = new Complex[sizeDouble];
            m_userCoef = new Complex[sizeDouble];
            m_iCoef = new int[sizeDouble * 2];

            m_IfAttenResponse = new Complex[FastCapSize];
            m_IfAttenResponseDefault = new Complex[FastCapSize];

            // The memory manager receives a log2 size derived from 1 << 29.
            MemoryManager = new CaptureMemoryManager( Utility.Log2Floor( 1 << 29 ) );
            m_captureSettings = new CaptureSettings();
            // An initial snapshot exists before any apply, so GetCaptureSettings works right after
            // construction.
            SaveCaptureSettings();

            InitializePeerToPeerPorts();

            // Call out to subclasses (e.g. RecordingModule) to instantiate their own version of the recording control...
            CreateRecordingControl( null );
        }

        public DigitizerEvents Events
        {
            get
            {
                // The as cast yields null when CoreEvents is not a DigitizerEvents.
                return CoreEvents as DigitizerEvents;
            }
        }

        public DigitizerChannel[] Channels
        {
            get
            {
                return m_Channels;
            }
        }

        public DigitalInputs DigitalInput
        {
            get
            {
                return m_DigitalInput;
            }
            set
            {
                // A new input source needs revalidation, because Validate rejects ProcessorIn1
                // together with BypassFeldspar. It also needs a mux rewrite, which ApplyFpga
                // brings about through the trigger block.
                if ( value != m_DigitalInput ) {
                    m_DigitalInput = value;
                    m_NeedApply |= ApplyMasks.NotValidated | ApplyMasks.ApplyFpga;
                }
            }
        }

        public double IfCenterFrequency
        {
            get
            {
                return m_IfCenterFrequency;
            }
            set
            {
                // Goes through SetIfPropertyChanged, which raises the IF pending bit only on a
                // real change. UpdateRegValues overwrites this value from
                // DownConverter.IfOutCenterFrequency whenever a downconverter is attached.
                SetIfPropertyChanged( ref m_IfCenterFrequency, value, PropertyChanged.IfCenterFrequency );
            }
        }

        public double BasebandFrequencyOffset
        {
            get
            {
                return m_BasebandFrequencyOffset;
            }
            set
            {
                // Shares the IF pending bit, so a new offset causes the same resampler, LO and cal
                // filter refresh as a new IF center.
                SetIfPropertyChanged( ref m_BasebandFrequencyOffset, value, PropertyChanged.IfCenterFrequency );
            }
        }

        public CaptureMemoryManager MemoryManager { get; private set; }

        [StateBackup]
        public bool MultiCaptureMode
        {
            get
            {
                return m_MultiCaptureMode;
            }
            set
            {
                if ( m_MultiCaptureMode != value ) {
                    m_MultiCaptureMode = value;
                    // Capture mode decides between segment-based and linear DRAM addressing in
                    // SetCapRegisters, so a change needs the trigger/capture block rerun.
                    m_NeedApply |= ApplyMasks.ApplyFpga;
                }
            }
        }

        public ReceiverOptions Options
        {
            get
            {
                return m_Options;
            }
            set
            {
                if ( value != m_Options ) {
                    m_Options = value;
                    // ApplyAll includes NotValidated, so option changes such as BypassFeldspar are
                    // checked by Validate before they are used.
                    m_NeedApply |= ApplyMasks.ApplyAll;
                }
            }
        }

        [StateBackup]
        public ScheduleResetModes ScheduleResetMode
        {
            get
            {
                return m_ScheduleResetMode;
            }
            set
            {
                if ( m_ScheduleResetMode != value ) {
                    m_ScheduleResetMode = value;
                    m_NeedApply |= ApplyMasks.ApplyFpga;
                }
            }
        }

        [StateBackup]
        public uint ScheduleNext
        {
            get
            {
                return m_ScheduleNext;
            }
            set
            {
                if ( m_ScheduleNext != value ) {
                    m_ScheduleNext = value;
                    m_NeedApply |= ApplyMasks.ApplyFpga;
                }
            }
        }

        [StateBackup]
        public bool ScheduleSync
        {
            get
            {
                return m_ScheduleSync;
            }
            set
            {
                if ( m_ScheduleSync != value ) {
                    m_ScheduleSync = value;
                    m_NeedApply |= ApplyMasks.ApplyFpga;
                }
            }
        }

        [StateBackup]
        public bool SyncTriggerTime
        {
            get
            {
                return m_SyncTriggerTime;
            }
            set
            {
                if ( m_SyncTriggerTime != value ) {
                    m_SyncTriggerTime = value;
                    m_NeedApply |= ApplyMasks.ApplyFpga;
                }
            }
        }

        [StateBackup]
        public bool SchedulePeriodEnabled
        {
            get
            {
                return m_SchedulePeriodEnabled;
            }
            set
            {
                if ( m_SchedulePeriodEnabled != value ) {
                    m_SchedulePeriodEnabled = value;
                    m_NeedApply |= ApplyMasks.ApplyFpga;
                }
            }
        }

        [StateBackup]
        public double SchedulePeriod
        {
            get
            {
                return m_SchedulePeriod;
            }
            set
            {
                // Clamps to [20 ns, 21 s]: 30 becomes 21 and 1e-9 becomes 2e-8. At the 200 MHz ADC
                // rate, 21 s is 4.2e9 ticks, which still fits the uint conversion done when the
                // schedule modulus is programmed.
                value = Math.Max( 1 / 50.0E6, Math.Min( 21.0, value ) );
                if ( Math.Abs( m_SchedulePeriod - value ) > 1e-30 ) {

                    m_SchedulePeriod = value;
                    m_NeedApply |= ApplyMasks.ApplyFpga;
                }
            }
        }

        public double SchedulePeriodOffset
        {
            get
            {
                return m_SchedulePeriodOffset;
            }
            set
            {
                // No range check here: the offset is wrapped into [0, SchedulePeriod) when the
                // schedule registers are computed.
                if ( Math.Abs( m_SchedulePeriodOffset - value ) > 1e-30 ) {
                    m_SchedulePeriodOffset = value;
                    m_NeedApply |= ApplyMasks.ApplyFpga;
                }
            }
        }

        [StateBackup]
        public SyncModes SyncMode
        {
            get
            {
                return m_SyncMode;
            }
            set
            {
                // No pending bit is raised; Start and ForceIdle read m_SyncMode directly when they
                // run.
                m_SyncMode = value;
            }
        }

        [StateBackup]
        public SyncConnections SyncConnection
        {
            get
            {
                return m_SyncConnection;
            }
            set
            {
                if ( value != m_SyncConnection ) {
                    m_SyncConnection = value;
                    m_NeedApply |= ApplyMasks.ApplyFpga;
                }
            }
        }

        [StateBackup]
        public int SyncIn
        {
            get
            {
                return m_SyncIn;
            }
            set
            {
                // Clamped to 0..7. SetupSyncForMIMO passes the zero-based module number + 4, so
                // modules 0..3 map to 4..7 and any higher number clamps to 7.
                value = Math.Max( 0, Math.Min( 7, value ) );
                if ( value != m_SyncIn ) {
                    m_SyncIn = value;
                    m_NeedApply |= ApplyMasks.ApplyFpga;
                }
            }
        }

        [StateBackup]
        public int SyncOut
        {
            get
            {
                return m_SyncOut;
            }
            set
            {
                value = Math.Max( 0, Math.Min( 7, value ) );
                if ( value != m_SyncOut ) {
                    m_SyncOut = value;
                    m_NeedApply |= ApplyMasks.ApplyFpga;
                }
            }
        }

        [StateBackup]
        public int SyncMask
        {
            get
            {
                return m_SyncMask;
            }
            set
            {
                // Only the low 8 bits are kept. SetupSyncForMIMO sets bit 4 + slaveIndex, so slave
                // 2 gives 0x40 and slave indices above 3 fall outside the mask.
                value &= 0xFF;
                if ( value != m_SyncMask ) {
                    m_SyncMask = value;
                    m_NeedApply |= ApplyMasks.ApplyFpga;
                }
            }
        }

        public bool Validated
        {
            get
            {
                // True once NotValidated is absent from the board mask and from both channel
                // masks.
                return ( ( (uint) m_NeedApply | (uint) m_Channels[0].NeedApply | (uint) m_Channels[1].NeedApply ) & (uint) ApplyMasks.NotValidated ) == 0;
            }
        }

        public double MaxSampleRate
        {
            get
            {
                return m_adcSampleRate;
            }
        }

        public int MaxMeasDataDelay
        {
            get
            {
                return DataDelayMax;
            }
        }

        public long TotalMemorySizeWords
        {
            get
            {
                // Requires ParentModule.SecureSettings to be a TransceiverSecureSettings;
                // otherwise the as cast gives null and the property read throws.
                int maxMemSizeMB = ( ParentModule.SecureSettings as TransceiverSecureSettings ).MaxSampleMemoryMB;
                // Honors a configured size in (0, 4096] MB. The long literals keep the product
                // from overflowing int: 1024 MB gives 1024 × 1048576 × 8 = 8,589,934,592. Zero,
                // negative or larger settings fall back to 2^31.
                if ( maxMemSizeMB <= m_memorySizeMBytes && maxMemSizeMB > 0 ) {
                    return maxMemSizeMB * 1024L * 1024L * 8;
                } else {
                    return 2147483648;
                }
            }
        }

        public int MaxCaptures
        {
            get
            {
                return m_maxCaptures;
            }
        }

        public int Max64BitSamplesPerCapture
        {
            get
            {
                int maxMemSizeMB = ( ParentModule.SecureSettings as TransceiverSecureSettings ).MaxSampleMemoryMB;
                if ( maxMemSizeMB <= m_memorySizeMBytes && maxMemSizeMB > 0 ) {
                    // Multiplies the configured MB count by CALFILTER_MAXTAPS squared in int
                    // arithmetic, and the 32-bit variant below doubles this product. Outside (0,
                    // 4096], each property returns a fixed count.
                    return maxMemSizeMB * CALFILTER_MAXTAPS * CALFILTER_MAXTAPS;
                } else {
                    return 315621376;
                }
            }
        }

        public int Max32BitSamplesPerCapture
        {
            get
            {
                int maxMemSizeMB = ( ParentModule.SecureSettings as TransceiverSecureSettings ).MaxSampleMemoryMB;
                if ( maxMemSizeMB <= m_memorySizeMBytes && maxMemSizeMB > 0 ) {
                    return maxMemSizeMB * CALFILTER_MAXTAPS * CALFILTER_MAXTAPS * 2;
                } else {
                    return 631242752;
                }
            }
        }

        [StateBackup]
        public bool UseChannelAFDPMag
        {
            get { return m_UseChannelAFDPMag; }
            set
            {
                if ( value != m_UseChannelAFDPMag ) {
                    // The flag goes onto channel 0's mask rather than the board mask.
                    // UpdateRegValues folds it in and uses it to reprogram the FFT registers when
                    // channel 0 is in the frequency domain.
                    Channels[0].NeedApply |= ApplyMasks.ApplyFDPMag;
                    m_UseChannelAFDPMag = value;
                }
            }
        }

        internal double Ref10PhaseDetectVolts
        {
            get
            {
                return m_dRef10PhaseDetectVolts;
            }
            set
            {
                if ( m_dRef10PhaseDetectVolts != value ) {
                    m_dRef10PhaseDetectVolts = value;
                    // GetFilterCoefficientsCal uses this voltage to compute the correction
                    // filter's threshold shift, so a change needs a cal filter rebuild.
                    m_NeedApply |= ApplyMasks.ApplyCalFilter;
                }
            }
        }

        internal double AdcClockShift
        {
            get
            {
                return m_dAdcClockShift;
            }
            set
            {
                if ( m_dAdcClockShift != value ) {
                    m_dAdcClockShift = value;
                    // The clock shift enters the correction filter's linear phase term, so a
                    // change needs a cal filter rebuild.
                    m_NeedApply |= ApplyMasks.ApplyCalFilter;
                }
            }
        }

        public void InitializeSyncRef10()
        {
            // Discovery writes Ref10PhaseDetectVolts, which raises ApplyCalFilter, and the Apply
            // that follows pushes the new correction filter to hardware.
            DiscoverRef10PhaseDetectVolts();
            Apply();
        }

        public void SetupSyncForMIMO( bool isEnabled, bool isMaster, int[] connectedModules, bool doApply )
        {
            // Clearing the mask first means a master's mask ends up holding only the modules
            // listed in this call.
            this.SyncMask = 0;
            var zeroBasedModuleNumber = this.GetZeroIndexModuleNumber();

            if ( isEnabled ) {
                // Enabled MIMO always routes sync over the backplane. Disabling only sets
                // SyncConnection to None and leaves SyncMode, SyncIn and SyncOut as they were.
                this.SyncConnection = SyncConnections.Backplane;
                if ( isMaster ) {
                    this.SyncMode = SyncModes.Master;
                    this.SyncIn = zeroBasedModuleNumber + 4; // Boards track their own module number + 4
                    this.SyncOut = zeroBasedModuleNumber + 4; // Boards track their own module number + 4

                    foreach ( int slaveIndex in connectedModules ) {
                        // Each slave index sets bit 4 + index, and the SyncMask setter keeps only
                        // the low byte. For example, slaves {0, 2} give 0x10 | 0x40 = 0x50.
                        this.SyncMask |= ( 0x10 << slaveIndex );
                    }
                } else {
                    this.SyncMode = SyncModes.Slave;
                    // A slave turns off channel 0's own trigger and listens to the first listed
                    // module. connectedModules must therefore hold at least one entry here, or the
                    // index throws.
                    this.Channels[0].TriggerSource = TriggerSources.Off;
                    this.SyncIn = connectedModules[0] + 4; // Boards track their own module number + 4
                    this.SyncOut = zeroBasedModuleNumber + 4; // Boards track their own module number + 4
                }
            } else {
                this.SyncConnection = SyncConnections.None;
            }

            // Applies through the parent ReceiverModule rather than this board alone; a parent of
            // another type makes the as cast null.
            if ( doApply ) {
                ( this.ParentModule as ReceiverModule ).Apply();
            }
        }

        public int GetSlot()
        {
            // The slot number comes from bit field 4 of the common Identification1 register.
            RegBase reg = CommonReg.GetRegCommon( eCommonReg.Identification1 );
            return reg.Field( 4 ).Value;
        }

        public void SendCommand( ReceiverCommand command )
        {
            // Goes through the parent module, unlike the SendCommand(int) override, which writes
            // this board's Command register directly.
            ParentModule.SendCommand( (int) command );
        }

        public override void Apply()
        {
            Apply( false );
        }

        public override void Apply( bool force )
        {
            // Both phases run under one lock, so no other locked caller can change register images
            // between computing them and writing them. force rebuilds every section and rewrites
            // every register.
            lock ( m_lock ) {
                UpdateRegValues( force );
                ApplyRegValuesToHw( force );
            }
        }

        public void PreApply()
        {
            // Stages Feldspar state and records that it did. The next non-forced
            // ApplyRegValuesToHw then pulses Mark1 around Feldspar trigger 2 before it writes the
            // new setup.
            Feldspar.PreApply( ActiveDriver );
            m_preApplied = true;
        }

        public void ClearFeldSparMark1()
        {
            // Only the cached Mark1 value changes; hardware sees it at the next Feldspar write.
            RegFeldspar.Mark1.Value = 0;
        }

        /// <summary>
        /// Builds register images without touching hardware. It validates, merges pending bits, and
        /// programs the frequency-domain path, channel filter, Feldspar channels, input switch,
        /// anti-alias and correction filters, then the trigger, mux, schedule and
        /// measurement/capture blocks. Last it clears all pending bits. ApplyRegValuesToHw later
        /// writes what m_ApplyFeldsparHW and the base dirty flag request.
        /// </summary>
        public override void UpdateRegValues( bool force )
        {
            lock ( m_lock ) {

                DigitizerChannel[] channels = m_Channels;

                // Clear all of the user properties executed bits. They are set in the SetRegisters methods down below if any
                // change is detected and an Apply() is required. In this way the user properties of this driver are like the physical registers. You only
                // need to write a register when the new value is different than the old.
                if ( !Validated ) {
                    // Validate runs before the merge below, so whatever it changes is taken into
                    // this same update. That covers ApplyAll raised on a bandwidth-mode change, a
                    // cleared UseChannelAFDPMag, and a rewritten channel 0 TriggerDelay. If it
                    // throws, nothing below runs and all pending bits stay set.
                    Validate();
                }

                base.UpdateRegValues( force );

                ApplyMasks needApply;
                if ( force ) {
                    // Forcing sets both channel masks too, because SetFeldsparChannel tests each
                    // channel's own mask rather than the merged one.
                    needApply = ApplyMasks.ApplyAll;
                    channels[0].NeedApply = ApplyMasks.ApplyAll;
                    channels[1].NeedApply = ApplyMasks.ApplyAll;
                } else {
                    needApply = m_NeedApply;
                    if ( this.DownConverter != null ) {
                        if ( this.DownConverter.CalFilterNeedApply ) {
                            needApply |= ApplyMasks.ApplyCalFilter;
                        }
                        // Copying the downconverter's IF output each time lets the setter raise
                        // the IF pending bit only when the value actually moved.
                        IfCenterFrequency = this.DownConverter.IfOutCenterFrequency;
                    }
                    if ( PropertyChangePending( PropertyChanged.IfCenterFrequency ) ) {
                        // A new IF needs a new correction filter and new resampler/LO settings.
                        needApply |= ApplyMasks.ApplyCalFilter | ApplyMasks.ApplyResampler;
                    }
                    for ( int ch = 0; ch < 2; ch++ ) {
                        DigitizerChannel chan = channels[ch];
                        // The filter and accumulation objects keep their own bool flags. They are
                        // converted into mask bits here and cleared at the end of the update.
                        if ( chan.ChannelFilter.m_NeedApply ) {
                            chan.NeedApply |= ApplyMasks.ApplyChanFilter;
                        }
                        if ( chan.CalibrationFilter.m_NeedApply ) {
                            chan.NeedApply |= ApplyMasks.ApplyCalFilter;
                        }
                        if ( chan.Accumulation.m_NeedApply ) {
                            chan.NeedApply |= ApplyMasks.ApplyFpga;
                        }
                        needApply |= channels[ch].NeedApply;
                    }
                    if ( m_CalFilterNeedApply ) {
                        needApply |= ApplyMasks.ApplyCalFilter;
                    }
                }

                // Computed before the frequency-domain branch, which may override it to None when
                // FFT output takes over FilterMode2.
                FilterShareModes chanFilterShareMode = GetChannelFilterShareMode();

                // MuxSel is 1 only when channel 0 outputs frequency-domain data through the FDP
                // magnitude path.
                Reg.FreqDomainCtrl.Field( FreqDomainCtrlBF.MuxSel ).Value =
                    (m_Channels[0].OutputDomain == OutputDomains.Frequency && UseChannelAFDPMag) ? 1 : 0;

                if ( m_Channels[0].OutputDomain == OutputDomains.Frequency ) {

                    int outputCrossing = 0;

                    // The full FFT setup is rewritten only when an FDP magnitude or FPGA change is
                    // pending. ApplyChanFilter is removed from both the merged and channel 0
                    // masks, so SetChannelFilter cannot overwrite the FilterMode2 values set here.
                    if ( ( needApply & ApplyMasks.ApplyFDPMag ) != 0 || ( needApply & ApplyMasks.ApplyFpga ) != 0 ) {

                        needApply &= ~( ApplyMasks.ApplyChanFilter );
                        m_Channels[0].NeedApply &= ~( ApplyMasks.ApplyChanFilter );

                        // turn off time domain channel filters
                        chanFilterShareMode = FilterShareModes.None;
                        RegFeldspar.FilterMode2.Value = 0;

                        // turn off delay
                        Reg.FeldsparMarkDelayA.Value = 0;
                        Reg.FeldsparMarkDelayB.Value = 0;

                        // Counts halvings from BlockSize down to 4: 64 passes 64, 32, 16 and 8,
                        // giving 4 steps; 4 gives 0 and 512 gives 7. When both channels are
                        // enabled, Validate limits a frequency-domain BlockSize to powers of two
                        // from 4 to 512.
                        for ( int sampSize = m_Channels[0].BlockSize; sampSize > 4; sampSize >>= 1 ) {
                            outputCrossing++;
                        }
                        RegFeldspar.FilterMode2.Field( FilterMode2BF.TapCount ).Value = outputCrossing;
                        RegFeldspar.FilterMode2.Field( FilterMode2BF.Function ).Value = 2;
                        // The Ofdm offset is half the block, e.g. 32 for a 64-point block.
                        RegFeldspar.Ofdm.Field( OfdmBF.Offset ).Value = m_Channels[0].BlockSize >> 1;
                        Reg.FreqDomainCtrl.Field( FreqDomainCtrlBF.MagSel ).Value = 1;
                        Reg.FreqDomainCtrl.Field( FreqDomainCtrlBF.RstMrk1 ).Value = 1;
                        Reg.FreqDomainCtrl.Field( FreqDomainCtrlBF.RstMrk0 ).Value = 0;

                        RegFeldspar.FilterMode2.Apply( false );
                        RegFeldspar.Ofdm.Apply( false );

                        // A Uniform window turns the frequency-domain filter off. Each of the
                        // three listed windows turns it on and loads four fixed coefficients. A
                        // window not named in the switch enables the filter and keeps whatever
                        // coefficients were last set.
                        FftWindows window = m_Channels[0].FftWindow;
                        if ( window == FftWindows.FFTUniform ) {
                            Reg.FreqDomainCtrl.Field( FreqDomainCtrlBF.FiltEn ).Value = 0;
                        } else {
                            Reg.FreqDomainCtrl.Field( FreqDomainCtrlBF.FiltEn ).Value = 1;
                            switch ( window ) {
                                case FftWindows.FFTGaussTop:
                                    Reg.FreqDomainCoef0.Value = (int)Math.Round( -95600.98672345089 );
                                    Reg.FreqDomainCoef1.Value = (int)Math.Round( 35591.761690624 );
                                    Reg.FreqDomainCoef2.Value = (int)Math.Round( -23112.49853939712 );
                                    Reg.FreqDomainCoef3.Value = (int)Math.Round( 8184.19452608512 );
                                    break;
                                case FftWindows.FFTFlatTop:
                                    Reg.FreqDomainCoef0.Value = (int)Math.Round( -127212.533579776 );
                                    Reg.FreqDomainCoef1.Value = (int)Math.Round( 85746.111217664 );
                                    Reg.FreqDomainCoef2.Value = (int)Math.Round( -105906.46960128 );
                                    Reg.FreqDomainCoef3.Value = (int)Math.Round( 73628.548857856 );
                                    break;
                                case FftWindows.FFTHann:
                                    Reg.FreqDomainCoef0.Value = (int)Math.Round( (double)-(1 << 16) );
                                    Reg.FreqDomainCoef1.Value = (int)Math.Round( 0.0 );
                                    Reg.FreqDomainCoef2.Value = (int)Math.Round( 0.0 );
                                    Reg.FreqDomainCoef3.Value = (int)Math.Round( 0.0 );
                                    break;
                            }
                        }


                    } else {

                        // With no FFT change pending, only the tap count and the offset follow
                        // BlockSize; the other FFT fields keep their previous image.
                        for ( int sampSize = m_Channels[0].BlockSize; sampSize > 4; sampSize >>= 1 ) {
                            outputCrossing++;
                        }
                        RegFeldspar.FilterMode2.Field( FilterMode2BF.TapCount ).Value = outputCrossing;
                        RegFeldspar.Ofdm.Field( OfdmBF.Offset ).Value = m_Channels[0].BlockSize >> 1;
                        RegFeldspar.FilterMode2.Apply( false );
                        RegFeldspar.Ofdm.Apply( false );
                    }
                } else {

                    // Time-domain output clears every frequency-domain field and coefficient, and
                    // then the whole FreqDomainCtrl register. This matches the MuxSel value of 0
                    // computed above for this case.
                    Reg.FreqDomainCtrl.Field( FreqDomainCtrlBF.RstMrk0 ).Value = 0;
                    Reg.FreqDomainCtrl.Field( FreqDomainCtrlBF.RstMrk1 ).Value = 0;
                    Reg.FreqDomainCtrl.Field( FreqDomainCtrlBF.FiltEn ).Value = 0;
                    Reg.FreqDomainCtrl.Field( FreqDomainCtrlBF.MagSel ).Value = 0;
                    Reg.FreqDomainCtrl.Field( FreqDomainCtrlBF.RstMrk1 ).Value = 0;
                    Reg.FreqDomainCtrl.Field( FreqDomainCtrlBF.RstMrk0 ).Value = 0;
                    RegFeldspar.Ofdm.Field( OfdmBF.Offset ).Value = 0;

                    Reg.FreqDomainCoef0.Value = 0;
                    Reg.FreqDomainCoef1.Value = 0;
                    Reg.FreqDomainCoef2.Value = 0;
                    Reg.FreqDomainCoef3.Value = 0;

                    Reg.FreqDomainCtrl.Value = 0;
                }

                // Sample rates are recomputed before the BypassFeldspar mask is applied, and
                // whatever bits the channels hold afterwards join the merged mask.
                for ( int ch = 0; ch < 2; ch++ ) {
                    channels[ch].CalculateSampleRate();
                    needApply |= channels[ch].NeedApply;
                }
                // In bypass mode the Feldspar-related bits are removed, so they cannot raise
                // m_ApplyFeldsparHW below. A forced apply still writes Feldspar, because
                // ApplyRegValuesToHw also tests force.
                if ( ( Options & ReceiverOptions.BypassFeldspar ) != 0 ) {
                    needApply &= ~(ApplyMasks.ApplyCalFilter | ApplyMasks.ApplyResampler | ApplyMasks.ApplyDecimator |
                        ApplyMasks.ApplyChanFilter | ApplyMasks.ApplySampleRate | ApplyMasks.ApplyFeldsparRegisters |
                        ApplyMasks.ApplyMagTrigLevel | ApplyMasks.ApplyInputDataSelect);
                }

                // Channel filter setup.
                if ( ( needApply & ApplyMasks.ApplyChanFilter ) != 0 ) {
                    // SetChannelFilter may set m_clearMarks when it turns the filter on or grows
                    // its tap count. After it, both channels pass through SetFeldsparChannel,
                    // which decides from each channel's own mask and the IF pending bit.
                    SetChannelFilter( chanFilterShareMode, ref m_clearMarks );
                }

                // Setup for Channel A.
                SetFeldsparChannel( channels[0], 0 );

                // Setup for Channel B.
                SetFeldsparChannel( channels[1], 1 );

                // Filter synchronization setup.
                // aouput is the input for filter 1
                // boutput is the input for filter 2
                int aOuput;
                // Looks up the A and B filter outputs from the two InputDataSelect values; B is
                // kept in m_BOut for a possible deferred write.
                InputSwitchSetup( out aOuput, out m_BOut );

                // When the cal filter or input selection changes, a switch of B away from output
                // value 4 is deferred and marks are cleared. Example: the register image has BOut
                // 4, as under MaxBandwidthMode, and the new m_BOut is 2, so the flag becomes true.
                // ApplyCalFilter is re-added so the filter block below runs even for a
                // selection-only change.
                if ( ( needApply & (ApplyMasks.ApplyCalFilter | ApplyMasks.ApplyInputDataSelect)) != 0 ) {
                    m_delayTurnOnBChannel |=
                        (RegFeldspar.FilterMode1.Field( FilterMode1BF.BOut ).Value == 4)
                        && (m_BOut != 4);
                    m_clearMarks |= m_delayTurnOnBChannel;

                    needApply |= ApplyMasks.ApplyFeldsparRegisters;
                    needApply |= ApplyMasks.ApplyCalFilter;
                }

                // The edges are recomputed when resampling, decimation, rates, input selection or
                // the IF changed. SetAntiAliasFilter adds ApplyCalFilter if an edge moves, and the
                // next block then acts on it.
                if ( ( needApply & ( ApplyMasks.ApplyResampler | ApplyMasks.ApplyDecimator | ApplyMasks.ApplySampleRate |
                    ApplyMasks.ApplyInputDataSelect ) ) != 0 || PropertyChangePending( PropertyChanged.IfCenterFrequency ) ) {
                    SetAntiAliasFilter( ref needApply );
                }

                // Calibration filter setup.
                if ( ( needApply & ApplyMasks.ApplyCalFilter ) != 0 ) {
                    // Channel 0's filter is used unless it is Shared, in which case channel 1's
                    // settings drive the common input filter. When both channels are enabled,
                    // Validate requires non-shared settings to be equal.
                    Filter filter = channels[0].CalibrationFilter;

                    if ( filter.Shape == Filter.FilterShapes.Shared ) {
                        filter = channels[1].CalibrationFilter;
                    }
                    // BypassInputFilter turns the input filter off and zeros the input mark
                    // delays. It puts both mode registers in the same Mult2Select state that is
                    // used for an unscaled filter.
                    if ( ( Options & ReceiverOptions.BypassInputFilter ) != 0 ) {
                        RegFeldspar.FilterMode1.Field( FilterMode1BF.Function ).Value = 0;
                        Reg.FeldsparMarkDelayA.Field( FeldsparMarkDelayBF.InMarkDelay ).Value = 0;
                        Reg.FeldsparMarkDelayB.Field( FeldsparMarkDelayBF.InMarkDelay ).Value = 0;
                        RegFeldspar.ModeA.Field( ModeBF.Mult2Select ).Value = 2;
                        RegFeldspar.ModeB.Field( ModeBF.Mult2Select ).Value = 2;
                    } else {

                        // You need to clear the marks when a new filter is applied.
                        m_clearMarks |= RegFeldspar.FilterMode1.Field( FilterMode1BF.Function ).Value != 1
                                     || RegFeldspar.FilterMode1.Field( FilterMode1BF.TapCount ).Value < CalFilterTapCount;

                        // SetCalFilter returns two values: the mark delay for both paths, and the
                        // fixed-point scale that keeps the coefficients in range.
                        int delayA;     // estimated delay contributed by ModeA scaling
                        int scale;      // Filter coefficients use an unsigned fixed point format with 20 g bits,
                        // filter coefficients are in the range [0, 4), scale them if necessary 
                        SetCalFilter( filter, m_aafLower, m_aafUpper, out delayA, out scale );

                        // The filter function, mode, tap count and fast update are fixed here.
                        // AOut always follows the switch table, while BOut waits when the deferred
                        // B enable is pending.
                        RegFeldspar.FilterMode1.Field( FilterMode1BF.Function ).Value = 1;
                        RegFeldspar.FilterMode1.Field( FilterMode1BF.Mode ).Value = 3;
                        RegFeldspar.FilterMode1.Field( FilterMode1BF.TapCount ).Value = CalFilterTapCount;
                        RegFeldspar.FilterMode1.Field( FilterMode1BF.FastUpdate ).Value = 1;
                        RegFeldspar.FilterMode1.Field( FilterMode1BF.AOut ).Value = aOuput;
                        if ( !m_delayTurnOnBChannel ) {
                            RegFeldspar.FilterMode1.Field( FilterMode1BF.BOut ).Value = m_BOut;
                        }

                        Reg.FeldsparMarkDelayA.Field( FeldsparMarkDelayBF.InMarkDelay ).Value = delayA;
                        Reg.FeldsparMarkDelayB.Field( FeldsparMarkDelayBF.InMarkDelay ).Value = delayA;

                        // 0x200000 (2^21) is the unscaled value SetCalFilter returns when nothing
                        // clipped. Any other value is loaded as a real-only scale into both ScaleA
                        // and ScaleB, with Mult2Select 1.
                        if ( scale != 0x200000 ) {
                            RegFeldspar.ModeA.Field( ModeBF.Mult2Select ).Value = 1;
                            RegFeldspar.ModeA.Field( ModeBF.ScaleMode ).Value = 0;
                            RegFeldspar.ScaleA.I.Value = scale;
                            RegFeldspar.ScaleA.Q.Value = 0;
                            RegFeldspar.ModeB.Field( ModeBF.Mult2Select ).Value = 1;
                            RegFeldspar.ModeB.Field( ModeBF.ScaleMode ).Value = 0;
                            RegFeldspar.ScaleB.I.Value = scale;
                            RegFeldspar.ScaleB.Q.Value = 0;
                        } else {
                            RegFeldspar.ModeA.Field( ModeBF.Mult2Select ).Value = 2;
                            RegFeldspar.ModeB.Field( ModeBF.Mult2Select ).Value = 2;
                        }
                    }
                }

                // Mark0 takes one of two fixed values, depending on whether the FDP magnitude path
                // is in use.
                if ( UseChannelAFDPMag ) {
                    RegFeldspar.Mark0.Value = 0x500000;
                } else {
                    RegFeldspar.Mark0.Value = 0xC00000;
                }

                // A changed trigger delay adjustment on either channel must reach the measurement
                // blocks, so it forces the trigger block.
                if ( CalcTrigDelayAdjust() ) {
                    needApply |= ApplyMasks.ApplyTrigger;
                }

                // Because ApplyTrigger includes the ApplyFpga bit, any FPGA-level change also runs
                // this block.
                if ( ( needApply & ( ApplyMasks.ApplyTrigger ) ) != 0  ) {
                    // Digitizer main trigger setup.
                    bool[] channelEnabled = new bool[2];
                    for ( int chIdx = 0; chIdx < 2; chIdx++ ) {
                        DigitizerChannel chan = channels[chIdx];
                        // The capture size and data type are latched here. SetMux, the capture
                        // register setup and SaveCaptureSettings use the Applied values.
                        chan.AppliedCaptureSize = chan.CaptureSize;
                        chan.AppliedDataType = chan.OutputDataType;

                        int wps = 2;
                        // DataLen is two words per captured sample, e.g. 1000 samples give 2000.
                        chan.DataLen = chan.AppliedCaptureSize * wps;

                        // Here enabled means InputDataSelect is not Off; the same test decides the
                        // ForceIdle bits below.
                        channelEnabled[chIdx] = ( chan.InputDataSelect != DataSelection.Off );
                    }

                    bool useFastCap;
                    bool[] usingCap = new bool[2];
                    int numDramCaptureChannels;
                    // SetMux rebuilds the stream routing. It reports whether channel 0 uses fast
                    // capture and how many channels capture to DRAM, and both results drive the
                    // capture register addressing below.
                    SetMux( channelEnabled, out useFastCap, usingCap, out numDramCaptureChannels );

                    // The schedule fields come straight from the properties; SchedRst takes the
                    // integer value of ScheduleResetMode.
                    Reg.SchedCtrl.Field( SchedCtrlBF.SchedAction ).Value = m_ScheduleSync ? 1 : 0;
                    Reg.SchedCtrl.Field( SchedCtrlBF.SchedRst ).Value = (int) m_ScheduleResetMode;
                    Reg.SchedCtrl.Field( SchedCtrlBF.TrigTimeCap ).Value = m_SyncTriggerTime ? 2 : 1; // for testing fpga counter vs cpu event
                    Reg.SchedCtrl.Field( SchedCtrlBF.SchedModEnable ).Value = m_SchedulePeriodEnabled ? 1 : 0;
                    Reg.SchedDet.Value = (int) m_ScheduleNext;

                    if ( m_SchedulePeriodEnabled ) {
                        // The period is converted to ADC ticks. For 0.01 s × 200e6 = 2,000,000
                        // ticks, SchedModulus gets 1,999,998 and the fraction is 0. For
                        // 0.0100000025 s, about 2,000,000.5 ticks, the fraction is floor(0.5 ×
                        // 65536) = 32768.
                        double schedModulus = m_SchedulePeriod * m_adcSampleRate;
                        // work around: firmware overflows the value from the counter below at 2, so set modulus to 2 less
                        var schedModulusInt = (uint)Math.Floor( schedModulus );
                        // ReSharper disable once UseObjectOrCollectionInitializer
                        Reg.SchedModulus.Value = unchecked( (int)( schedModulusInt - 2 ) );
                        // The fraction is a 16-bit value; Math.Min stops a remainder just under 1
                        // from producing 65536.
                        int fraction = Math.Min( 65535, (int)Math.Floor( ( schedModulus - schedModulusInt ) * ( 1 << 16 ) ) );
                        Reg.SchedModFrac.Value = fraction;

                        // Wraps the offset into [0, period). With a 0.01 s period, an offset of
                        // -0.003 s becomes 0.007 s, and about 1,400,000 ticks are added on top of
                        // ScheduleNext in SchedDet.
                        double effectiveOffset = m_SchedulePeriodOffset - Math.Floor( m_SchedulePeriodOffset / m_SchedulePeriod ) * m_SchedulePeriod;

                        Reg.SchedDet.Value += (int) ( effectiveOffset * m_adcSampleRate );
                    }

                    Reg32T<AdcCtrlBF> mainTrigCtrl = Reg.AdcCtrl;

                    // Record time at which trigger is enabled on the ADC Sampling clock or sandbox clock
                    // that will be used for pack trigger delay alignment correction. This replaces AdcTrigTime
                    mainTrigCtrl.Field( AdcCtrlBF.SyncMarks ).Value = 2;

                    // Record time at which trigger is detected on the ADC Sampling clock or sandbox clock
                    // that will be used for pack trigger delay alignment correction
                    mainTrigCtrl.Field( AdcCtrlBF.TrigMarks ).Value = 1;

                    // set up main trigger with whichever channel is enabled, prefer channel A
                    // unless channel A if off or uses a meas block trigger and channel B does not.
                    int triggerCh = channelEnabled[0] ? 0 : 1;
                    // Channel 0 is used when enabled, but channel 1 replaces it whenever channel 1
                    // is enabled with a source other than Off. Examples: A Auto and B Adc select
                    // B; A enabled with B Off selects A; A disabled selects B.
                    if ( channelEnabled[1] && m_Channels[1].TriggerSource != TriggerSources.Off ) {
                        triggerCh = 1;
                    }
                    DigitizerChannel triggerChan = m_Channels[triggerCh];
                    mainTrigCtrl.Field( AdcCtrlBF.TrigEdge ).Value = (int) triggerChan.TriggerSlope;
                    // The holdoff is zeroed for a measurement-block trigger unless the sandbox
                    // trigger path is active; otherwise the trigger channel's holdoff is used.
                    Reg.TrigHoldoff.Value = (int) ( MeasBlockTrigger( m_SyncConnection, triggerChan.TriggerSource ) && !UsingSandboxTrigger() ? 0 : triggerChan.TriggerHoldoff );
                    Reg.TrigWait.Value = (int) triggerChan.TriggerWait;

                    // TrigSel takes a fixed selection code per source; only the Adc case also
                    // loads AdcTrigLevel from CalcTrigThreshold.
                    switch ( triggerChan.TriggerSource ) {
                        case TriggerSources.Trigger1:
                            mainTrigCtrl.Field( AdcCtrlBF.TrigSel ).Value = 1;
                            break;
                        case TriggerSources.Trigger2:
                            mainTrigCtrl.Field( AdcCtrlBF.TrigSel ).Value = 5;
                            break;
                        case TriggerSources.Trigger3:
                            mainTrigCtrl.Field( AdcCtrlBF.TrigSel ).Value = 7;
                            break;
                        case TriggerSources.Trigger4:
                            mainTrigCtrl.Field( AdcCtrlBF.TrigSel ).Value = 8;
                            break;
                        case TriggerSources.Adc:
                            mainTrigCtrl.Field( AdcCtrlBF.TrigSel ).Value = 3;
                            Reg.AdcTrigLevel.Value = CalcTrigThreshold( triggerChan );
                            break;
                        case TriggerSources.Schedule:
                            mainTrigCtrl.Field( AdcCtrlBF.TrigSel ).Value = 4;
                            break;
                        // UsingSandboxTrigger is false whenever SyncConnection is None, so an Auto
                        // source without a sync connection always selects 0 here.
                        case TriggerSources.Auto:
                            // Without a sync connection, fall back to the software trigger selection.
                            mainTrigCtrl.Field( AdcCtrlBF.TrigSel ).Value = ( m_SyncConnection != SyncConnections.None ) ? 6 :
                                ( this.UsingSandboxTrigger() ? 2 : 0 );
                            break;
                        // Off, Fifo and any source not listed get the same selection as Auto
                        // without a connection: 0, or 2 when sandbox triggering is active.
                        case TriggerSources.Fifo:
                        case TriggerSources.Off:
                        default:
                            mainTrigCtrl.Field( AdcCtrlBF.TrigSel ).Value = this.UsingSandboxTrigger() ? 2 : 0;   // 2 will just be passed through to adc trigger out in FPGA
                            break;
                    }

                    // The sync configuration is copied from the clamped SyncConnection, SyncMask,
                    // SyncIn and SyncOut fields.
                    Reg.SyncConfig.Field( SyncConfigBF.SyncConnection ).Value = (int) m_SyncConnection;
                    Reg.SyncConfig.Field( SyncConfigBF.SyncMask ).Value = m_SyncMask;
                    Reg.SyncConfig.Field( SyncConfigBF.SyncIn ).Value = m_SyncIn;
                    Reg.SyncConfig.Field( SyncConfigBF.SyncOut ).Value = m_SyncOut;

                    // Setup the idle streams 0 and 1.
                    Reg.Control.Field( ControlBF_Digitizer.ForceIdle0 ).Value = channelEnabled[0] ? 0 : 1;
                    // A disabled channel's stream is forced idle; an enabled channel's stream is
                    // released.
                    Reg.Control.Field( ControlBF_Digitizer.ForceIdle1 ).Value = channelEnabled[1] ? 0 : 1;

                    // Setup measurement blocks.
                    for ( int chIdx = 0; chIdx < 2; chIdx++ ) {
                        // SetMeasRegisters programs the measurement block. It returns the values
                        // that the Feldspar DC-offset and noise registers and the capture setup
                        // need.
                        DigitizerChannel chan = channels[chIdx];
                        SetMeasRegisters( chIdx, out int offsetI, out int offsetQ, out int noiseMask,
                            out int trigDelay, out int accumulate, out int histEnable, out bool sequential );

                        // optionally apply DC-offset a and noiseMask changes to modeA and modeB
                        if ( chIdx == 0 ) {
                            // The DC offset and noise mask are compared with the cached Feldspar
                            // values and written only on a change. A change then requires a
                            // Feldspar register write.
                            if ( RegFeldspar.DCOffsetAout.I.Value != offsetI
                              || RegFeldspar.DCOffsetAout.Q.Value != offsetQ
                              || RegFeldspar.NoiseConfig.Field( 0 ).Value != noiseMask ) {
                                RegFeldspar.DCOffsetAout.I.Value = offsetI;
                                RegFeldspar.DCOffsetAout.Q.Value = offsetQ;
                                RegFeldspar.NoiseConfig.Field( 0 ).Value = noiseMask;
                                needApply |= ApplyMasks.ApplyFeldsparRegisters;
                            }
                        } else {
                            if ( RegFeldspar.DCOffsetBout.I.Value != offsetI
                              || RegFeldspar.DCOffsetBout.Q.Value != offsetQ
                              || RegFeldspar.NoiseConfig.Field( 1 ).Value != noiseMask ) {
                                RegFeldspar.DCOffsetBout.I.Value = offsetI;
                                RegFeldspar.DCOffsetBout.Q.Value = offsetQ;
                                RegFeldspar.NoiseConfig.Field( 1 ).Value = noiseMask;
                                needApply |= ApplyMasks.ApplyFeldsparRegisters;
                            }
                        }

                        // Channel 0 uses block 2 (fast capture) or block 0 (capture unit 0);
                        // channel 1 always uses block 1. SetMux leaves useFastCap true when
                        // channel 0 is disabled or has zero capture size, so block 2 is chosen and
                        // its registers are programmed in those cases too.
                        int blockIndex = ( chIdx == 0 ) ? ( useFastCap ? 2 : 0 ) : 1;
                        chan.CaptureBlockIndex = blockIndex;

                        // The fast capture path is programmed without testing channelEnabled; the
                        // DRAM capture units are programmed only for enabled channels.
                        if ( blockIndex == 2 ) {
                            SetFastCapRegisters( trigDelay, accumulate, histEnable, sequential );
                        } else if ( channelEnabled[chIdx] ) {

                            SetCapRegisters( chIdx, chan, trigDelay, accumulate, histEnable, sequential, numDramCaptureChannels,
                                m_MultiCaptureMode, chan.CaptureSegment );
                        }
                    }
                }

                // Any remaining bit marks the base carrier registers for writing.
                m_bRegSettingsDirty_CarrierHw |= ( needApply != 0 );
                // Only the Feldspar-related bits request a Feldspar write. The flag is ORed in, so
                // an earlier request that was not yet written is kept.
                m_ApplyFeldsparHW |= ( ( needApply & ( ApplyMasks.ApplyCalFilter | ApplyMasks.ApplyResampler | ApplyMasks.ApplyDecimator |
                    ApplyMasks.ApplyChanFilter | ApplyMasks.ApplySampleRate | ApplyMasks.ApplyFeldsparRegisters | ApplyMasks.ApplyMagTrigLevel |
                    ApplyMasks.ApplyInputDataSelect ) ) != 0 );

                // All pending state is cleared only after every section has been built. The
                // downconverter's CalFilterNeedApply and the IF pending bit are cleared as well,
                // so the next update starts from nothing pending.
                channels[0].NeedApply = 0;
                channels[0].CalibrationFilter.m_NeedApply = false;
                channels[0].ChannelFilter.m_NeedApply = false;
                channels[0].Accumulation.m_NeedApply = false;

                channels[1].NeedApply = 0;
                channels[1].CalibrationFilter.m_NeedApply = false;
                channels[1].ChannelFilter.m_NeedApply = false;
                channels[1].Accumulation.m_NeedApply = false;

                m_NeedApply = 0;
                if ( this.DownConverter != null ) {
                    this.DownConverter.CalFilterNeedApply = false;
                }
                m_CalFilterNeedApply = false;
                ClearPropertyChangePending( PropertyChanged.All );
            }
        }

        //  ReSharper disable CyclomaticComplexity
        public override void ApplyRegValuesToHw( bool force )
        {
            lock ( m_lock ) {

                // ActiveDriver is captured for the pre-apply pulse; the later writes read
                // ActiveDriver again.
                IRegDriver csl = ActiveDriver;

                // Consumes PreApply: Mark1 is set to 1, Feldspar trigger 2 is issued, and Mark1 is
                // set back to 0, all before any new setup is written. A forced apply skips this
                // pulse.
                if ( m_preApplied && !force ) {
                    RegFeldspar.Mark1.Write( csl, 1 );
                    Feldspar.Trigger( csl, 2 );
                    RegFeldspar.Mark1.Write( csl, 0 );
                }
                m_preApplied = false;
                // The Feldspar section runs when UpdateRegValues requested it or when the apply is
                // forced.
                if ( m_ApplyFeldsparHW | force ) {
                    // RF-bypass check for each path: the earlier mode value had a bit under 0x7C0,
                    // and the new image has DecimationOctaves 0. ClearDecimatorOverload then
                    // writes a temporary decimating configuration, and one microsecond passes
                    // before the real setup is written.
                    bool modeARfBypass = ( m_modeARegValue & 0x7C0 ) != 0 && RegFeldspar.ModeA.Field( ModeBF.DecimationOctaves ).Value == 0;
                    if ( modeARfBypass ) {
                        ClearDecimatorOverload( RegFeldspar.ModeA, RegFeldspar.ScaleA );
                    }
                    bool modeBRfBypass = ( m_modeBRegValue & 0x7C0 ) != 0 && RegFeldspar.ModeB.Field( ModeBF.DecimationOctaves ).Value == 0;
                    if ( modeBRfBypass ) {
                        ClearDecimatorOverload( RegFeldspar.ModeB, RegFeldspar.ScaleB );
                    }
                    if ( modeARfBypass | modeBRfBypass ) {
                        Wait( 1e-6 );
                    }

                    // Mark clearing saves MuxEnable and temporarily routes only ADC data into
                    // Feldspar A, with no measurement outputs. Then Feldspar is written, a
                    // deferred B output is enabled and Feldspar trigger 48 runs. Finally the saved
                    // routing is restored with a forced write, so the restored value reaches
                    // hardware whatever the cached state.
                    if ( m_clearMarks ) {
                        // needed when changing filter taps, because it puts strobe patterns in the filter,
                        // bypass the filter to detect any strobe injected by other modules in this FPGA.

                        Reg32T<MuxStreamBF> muxStream = Reg.MuxEnable;
                        int save = muxStream.Value;
                        muxStream.Field( MuxStreamBF.FromADC_ToFeldA ).Value = 1;
                        muxStream.Field( MuxStreamBF.FromProc_ToFeldA ).Value = 0;
                        muxStream.Field( MuxStreamBF.FromFeldA_ToMeas0 ).Value = 0;
                        muxStream.Field( MuxStreamBF.FromFeldB_ToMeas1 ).Value = 0;
                        muxStream.Field( MuxStreamBF.FromFeldAMagSq_ToMeas0 ).Value = 0;
                        muxStream.Field( MuxStreamBF.FromFeldBMagSq_ToMeas1 ).Value = 0;

                        muxStream.Apply( ActiveDriver, force );

                        Feldspar.Apply( ActiveDriver, force );
                        if ( m_delayTurnOnBChannel ) {
                            RegFeldspar.FilterMode1.Field( FilterMode1BF.BOut ).Value = m_BOut;
                            RegFeldspar.FilterMode1.Apply( ActiveDriver, force );
                        }

                        Feldspar.Trigger( ActiveDriver, 48 );

                        muxStream.Value = save;
                        muxStream.Apply( ActiveDriver, force: true );

                    } else {
                        // Without mark clearing the same order holds: Feldspar first, then the
                        // deferred B output.
                        Feldspar.Apply( ActiveDriver, force );

                        if ( m_delayTurnOnBChannel ) {
                            RegFeldspar.FilterMode1.Field( FilterMode1BF.BOut ).Value = m_BOut;
                            RegFeldspar.FilterMode1.Apply( ActiveDriver, force );
                        }
                    }

                    // Both one-shot requests are consumed by this write.
                    m_delayTurnOnBChannel = false;
                    m_clearMarks = false;

                    // Recorded for the RF-bypass test in the next apply.
                    m_modeARegValue = RegFeldspar.ModeA.Value;
                    m_modeBRegValue = RegFeldspar.ModeB.Value;

                    // When the cached Mark1 image has ResetDeciCounter set, Feldspar trigger 8 is
                    // issued after the write.
                    if ( RegFeldspar.Mark1.Field( MarkBF.ResetDeciCounter ).Value != 0 ) {
                        Feldspar.Trigger( ActiveDriver, 8 );
                    }

                    m_ApplyFeldsparHW = false;
                }

                // The base class writes its own registers after the Feldspar section.
                base.ApplyRegValuesToHw( force );

                for ( int ch = 0; ch < 2; ch++ ) { // 2 measurement blocks for M9214

                    DigitizerChannel chan = m_Channels[ch];
                    // A sample-select table is written when the apply is forced or when the
                    // channel flags a new table. The write covers SampleSelectSegmentcount + 1
                    // entries and is skipped when the array holds fewer. The flag is cleared
                    // either way.
                    if ( force || chan.m_applySampleSelectArray ) {
                        if ( chan.SampleSelectArray != null ) {
                            int sampleSelectArrayLength = m_Channels[ch].SampleSelectSegmentcount + 1;
                            // to prevent out of range  out of range(observed when force apply is called after the trigger command)
                            if ( sampleSelectArrayLength <= chan.SampleSelectArray.Length ) {
                                Reg.GetBuffer_ILPC( (DigitizerReg.ILPCMemory)ch )
                                    .Write( ActiveDriver, chan.SampleSelectArray, sampleSelectArrayLength );
                            }
                        }
                        chan.m_applySampleSelectArray = false;
                    }
                }

                // The snapshot used by GetData, GetCaptureSettings and the trigger adjustment code
                // now reflects the setup just written.
                SaveCaptureSettings();
            }
        }

        public void ArmFeldsparChannelSynchronization()
        {
            // Writes a fixed Mark1 value straight to hardware, then issues Feldspar trigger 8, the
            // same trigger used after a write with ResetDeciCounter set.
            RegFeldspar.Mark1.Write( ActiveDriver, 0x4A000 );
            Feldspar.Trigger( ActiveDriver, 8 );
        }
        //  ReSharper restore CyclomaticComplexity

        private bool CalcTrigDelayAdjust()
        {
            // Returns true when either channel's TrigDelayAdjust changed. UpdateRegValues then
            // forces the trigger block, so SetMeasRegisters picks up the new value.
            bool anyChanged = false;

            bool usingSandboxTrigger = UsingSandboxTrigger();

            DigitizerChannel[] channels = m_Channels;

            // Measurement block triggers occur after a sandbox crossing which must be adjusted out,
            // but still reported as-is in AQT Info. This is especially needed when both ADC and Meas
            // block triggers are used since the Feldspar would estimate a fractional amount of sandbox
            // crossing latency for the meas block trigger above.
            double measBlockTriggerDelay = 0.0;
            if ( usingSandboxTrigger ) {
                // The measurement-block channel is channel 0 when its source is ordered at or
                // after Fifo in TriggerSources, otherwise channel 1.
                int measBlockIndex = ( channels[0].TriggerSource >= TriggerSources.Fifo ) ? 0 : 1;
                DigitizerChannel measBlockChannel = channels[measBlockIndex];
                // That channel's transit delay in samples, divided by its rate, gives seconds.
                // Example: 300 samples at 50 MHz give 6 µs.
                measBlockTriggerDelay = EstimateTransitDelay( measBlockIndex ) / measBlockChannel.SampleRate;
            }

            for ( int ch = 0; ch < 2; ch++ ) {
                DigitizerChannel chan = channels[ch];
                double trigDelayAdjustDouble = 0;

                // Each enabled channel converts that time into its own samples. Continuing the
                // example, a 25 MHz channel gets 150 samples and an adjustment of -150. Without a
                // sandbox trigger the adjustment is 0. The bool & evaluates both operands.
                if ( chan.IsEnabled & usingSandboxTrigger ) {
                    trigDelayAdjustDouble = measBlockTriggerDelay * chan.SampleRate;
                }

                // Ceiling followed by negation rounds toward the larger advance: 149.2 samples
                // give -150.
                int trigDelayAdjust = -(int)Math.Ceiling( trigDelayAdjustDouble );
                if ( chan.TrigDelayAdjust != trigDelayAdjust ) {
                    chan.TrigDelayAdjust = trigDelayAdjust;
                    anyChanged = true;
                }
            }
            return anyChanged;
        }


        public void ForceTrigger( int channel )
        {
            lock ( m_lock ) {

                int trigMode;
                Reg32 calThreshold0, calThreshold1;
                StatusBF_Digitizer trigStatusbf;

                // Channel 0 or 1 selects the Meas0 or Meas1 status field, trigger mode and the A
                // or B thresholds. Any other index returns without doing anything.
                if ( channel == 0 ) {
                trigStatusbf = StatusBF_Digitizer.Meas0;
                // MagTrigMode is read from hardware, not from the register image.
                trigMode = Reg.Meas0Ctrl.Field( MeasCtrlBF.MagTrigMode ).Read();
                calThreshold0 = RegFeldspar.MagThresholdA_0;
                calThreshold1 = RegFeldspar.MagThresholdA_1;
            } else if ( channel == 1 ) {
                trigStatusbf = StatusBF_Digitizer.Meas1;
                trigMode = Reg.Meas1Ctrl.Field( MeasCtrlBF.MagTrigMode ).Read();
                calThreshold0 = RegFeldspar.MagThresholdB_0;
                calThreshold1 = RegFeldspar.MagThresholdB_1;
            } else {
                    // need to supply a valid channel index.
                    return;
                }

                // In mode 2 the thresholds are written as zero and then restored from their cached
                // values, threshold 1 before threshold 0. This fires the magnitude trigger without
                // changing the setup.
                if ( trigMode == 2 ) {
                    // If MagTrigMode = 2 (MagTrigNoStretch) then we can simulate a "Force Trigger" by toggling
                    // the threshold values. You need to do this by setting them to zero and then back.
                    int current0 = calThreshold0.Value;
                    int current1 = calThreshold1.Value;
                    calThreshold0.Write( 0 );
                    calThreshold1.Write( 0 );
                    calThreshold1.Write( current1 );
                    calThreshold0.Write( current0 );
                    return;
                } else if ( trigMode != 3 ) {
                    // Otherwise, only force the trigger if the measurement blocks are armed,
                    // and then only if the source is set to "Adc".
                    int save = Reg.AdcCtrl.Field( AdcCtrlBF.TrigSel ).Read();
                    // Otherwise TrigSel is parked at 0 while the status is read. The trigger is
                    // asserted only when the measurement status field is 2 and SyncOutAssert is 1,
                    // then TrigSel is written back. Mode 3 matches neither branch and does
                    // nothing.
                    Reg.AdcCtrl.Field( AdcCtrlBF.TrigSel ).Write( 0 );
                    Reg.Status.Read();
                    if ( Reg.Status.Field( trigStatusbf ).Value == 2 && Reg.Status.Field( StatusBF_Digitizer.SyncOutAssert ).Value == 1 ) {
                        Trigger();
                    }
                    Reg.AdcCtrl.Field( AdcCtrlBF.TrigSel ).Write( save );
                }
            }
        }

        public CaptureSettings GetCaptureSettings()
        {
            // Returns a clone, so callers can change it without altering the stored snapshot.
            return (CaptureSettings)m_captureSettings.Clone();
        }

        public TagTriggerState GetCaptureTagData( int channelIndex )
        {
            // Tag data is read from live registers through ReadTagData.
            return new TagTriggerState( ReadTagData( channelIndex ) );
        }

        public TagTriggerState GetCaptureTagData( int channelIndex, CaptureMemorySegment segment )
        {
            // Tag data is read from a segment's tag memory through capture unit channelIndex.
            return new TagTriggerState( ReadTagData( channelIndex, segment ) );
        }

        // ReSharper disable once TooManyArguments
        public static int EstimateTransitDelay(
            int channelIndex, double sampleRate, Filter.FilterShapes filterShape,
            int filterTapCount, double otherChanSampleRate, bool magTrig
        )
        {
            // Static estimate from explicit settings, built like the instance overload but with a
            // fixed 256 plus a 6-tap input filter estimate and no bypass options. The fixed parts
            // sum to 81 + 1 + 256 + 63 + 0 + (37 or 32) + 6, plus 15 for a magnitude trigger, plus
            // the Feldspar library estimates.
            double delay = adcDelay;

            delay += feldInDelay;

            // delay for input filter function
            delay += 256;
            delay += Feldspar.EstimateInputFilterLatency( Feldspar.FilterModes.General, 6 );

            int Q;
            double D;
            // A sampleRate of 0 passes 0 as the ratio; otherwise the ratio is the ADC rate over
            // the requested rate, so 50 MHz gives 4. D decides whether the resampler estimate
            // applies, and Q whether the decimator estimate replaces the single extra cycle.
            DigitizerChannel.CalculateResampleRatio( sampleRate == 0.0 ? 0.0 : ( m_adcSampleRate / sampleRate ), out D, out Q );

            // delay for pre and post filters
            delay += preResampleDelay;

            if ( D != 1.0 ) {
                delay = Feldspar.EstimateResamplerLatency( delay, D );
            }

            delay += postResampleDelay;

            if ( Q > 0 ) {
                delay = Feldspar.EstimateDecimatorLatency( delay, Q );
            } else {
                delay++;
            }

            // Channel filter terms: with log2Taps 7 (padded 128) and 100 taps this adds 256 + 42 +
            // 10 + 50 + 50, plus 1 on channel 0, for 409 in all.
            if ( filterShape != Filter.FilterShapes.Off ) {
                int log2Taps = Utility.Log2Ceiling( (uint)filterTapCount );
                int paddedTaps = 1 << log2Taps;
                delay += 2 * paddedTaps;                       // FFT padding
                delay += 6 * log2Taps;                         // FFT latency is approximately 6 clock cycles per bit;
                delay += 10;                                   // FFT function unit overflow
                delay += filterTapCount / 2;                   // symetric filter latency
                int resBW = filterTapCount / 2;                // multiply function unit latency
                delay += resBW;
                delay += ( channelIndex == 0 ) ? 1 : 6;         // P2P for ChA, compactor+faldspar2 for ChB
            }

            delay += ( channelIndex == 0 ) ? 37 : 32;

            // When both rates are known, the half-Nyquist straddle correction subtracts 16 × other
            // / (own + other); equal rates subtract 8.
            if ( sampleRate > 0.0 && otherChanSampleRate > 0.0 ) {
                const int resBW2 = 16; // for straddling half Nyquist, 2*resBW
                double val = ( resBW2 * otherChanSampleRate ) / ( sampleRate + otherChanSampleRate );
                delay -= val;
            }

            delay += measDelay;
            if ( magTrig ) {
                delay += 15;
            }
            // Rounds half up to an int, e.g. 412.5 becomes 413.
            return (int)Math.Floor( delay + 0.5 );
        }

        public int EstimateTransitDelay( int channelIndex )
        {
            // On hardware, the correction filter delay has a small amount of sensitivity to LO frequency our
            // of range of the stepcal measurements.
            double corrFilterDelay = QueryStepCalFilterDelay();

            // In MaxBandwidthMode, channel 0's path is estimated for either index, and the
            // other-channel correction below is skipped.
            bool forceSplitBW = m_MaxBandwidthMode;
            if ( forceSplitBW ) {
                channelIndex = 0;
            }

            DigitizerChannel chan = Channels[channelIndex];

            double delay = adcDelay;

            // With BypassFeldspar only the ADC, measurement and magnitude-trigger delays are
            // counted. BypassInputFilter drops the step-cal filter delay and the input filter
            // latency.
            if ( ( Options & ReceiverOptions.BypassFeldspar ) == 0 ) {
                delay += feldInDelay;

                if ( ( Options & ReceiverOptions.BypassInputFilter ) == 0 ) {
                    // delay for input filter function
                    delay += corrFilterDelay;                                       // delay between input and await_pipe
                    delay += Feldspar.EstimateInputFilterLatency( Feldspar.FilterModes.General, CalFilterTapCount );
                }

                // delay for pre and post filters
                delay += preResampleDelay;

                // The resampler estimate applies only when ResampleRatio is not exactly 1. The
                // decimator estimate replaces the single extra cycle when Decimations is above 0.
                if ( chan.ResampleRatio != 1 ) {
                    delay = Feldspar.EstimateResamplerLatency( delay, chan.ResampleRatio );
                }

                delay += postResampleDelay;

                if ( chan.Decimations > 0 ) {
                    delay = Feldspar.EstimateDecimatorLatency( delay, chan.Decimations );
                } else {
                    delay++;
                }

                if ( chan.ChannelFilter.Shape != Filter.FilterShapes.Off ) {
                    int Log2Taps = Utility.Log2Ceiling( (uint)chan.ChannelFilter.TapCount );
                    int paddedTaps = 1 << Log2Taps;
                    delay += 2 * paddedTaps;                        // FFT padding
                    delay += 6 * Log2Taps;                          // FFT latency is approximately 6 clock cycles per bit;
                    delay += 10;                                    // FFT function unit overflow
                    delay += chan.ChannelFilter.Delay;              // symetric filter latency
                    // With a nonzero output decimation field, delay = (delay + 33) / (1 + dec) −
                    // 36; for example, 300 with dec 1 gives 333 / 2 − 36 = 130.5.
                    int dec =                                       // multiply function unit latency
                        ( channelIndex == 0 ? RegFeldspar.FilterMode2.Field( FilterMode2BF.DecimationA ).Value :
                                RegFeldspar.FilterMode2.Field( FilterMode2BF.DecimationB ).Value );
                    if ( dec != 0 ) {
                        delay = ( delay + 33 ) / ( 1 + dec ) - 36;
                    }

                    // The programmed output mark delay for this path, set by SetChannelFilter, is
                    // added to the estimate.
                    int delayRegister = ( channelIndex == 0 ?
                        Reg.FeldsparMarkDelayA.Field( FeldsparMarkDelayBF.OutMarkDelay ).Value :
                        Reg.FeldsparMarkDelayB.Field( FeldsparMarkDelayBF.OutMarkDelay ).Value );
                    delay += delayRegister;
                    delay += ( channelIndex == 0 ) ? 1 : 6;         // P2P for ChA, compactor+faldspar2 for ChB
                }

                delay += ( channelIndex == 0 ) ? 37 : 32;

                DigitizerChannel chanOther = Channels[1 - channelIndex];
                // The straddle correction applies only when the other channel is enabled. For
                // example, 50 MHz here and 100 MHz there subtract 16 × 100 / 150 ≈ 10.67.
                if ( chanOther.IsEnabled && !forceSplitBW ) {
                    const int resBW2 = 16; // for straddling half Nyquist, 2*resBW
                    double val = ( resBW2 * chanOther.SampleRate ) / ( chan.SampleRate + chanOther.SampleRate );
                    delay -= val;
                }
            }

            delay += measDelay;
            // A magnitude trigger adds 15 more.
            if ( chan.TriggerSource == TriggerSources.Magnitude ) {
                delay += 15;
            }

            return (int)Math.Floor( delay + 0.5 );
        }

        public void GetData<T>( int channel, ArraySegment<T> data, double scaleFactor, CaptureSettings capSettings, out bool overload )
        {
            // Requests as many samples as the segment holds.
            GetData( channel, data, scaleFactor, capSettings, data.Count, out overload );
        }

        public void GetData<T>( int channel, ArraySegment<T> storeBuffer, double scaleFactor, CaptureSettings capSettings, int dataCount, out bool overload )
        {
            // Null settings mean the current snapshot, cloned.
            if ( capSettings == null ) {
                capSettings = GetCaptureSettings();
            }

            // Buffer overload or bit-shifting affect output data, and hence, the output data buffer must be of certain minimum size
            // With Output scale CPX, No Scale and MagSq, user buffer size must be twice of the capture size
            // With other output scale values, use as per the capture size
            // Validation of user buffer size for MagSq happens in measurement driver

            int bufferSize = 0;
            // The int buffer size depends on the target element type and the output format. Double
            // or float: dataCount / pack for normal data, while MagnitudeSquared and the channel 0
            // FDP magnitude path treat pack as 1 and double the count. Complex: 2 × dataCount /
            // pack. For example, 1000 doubles at Pack 2 need 500 ints, the same request as
            // MagnitudeSquared needs 2000, and 1000 Complex values at Pack 2 need 1000.
            if ( storeBuffer.GetType() == typeof( ArraySegment<double> ) || storeBuffer.GetType() == typeof( ArraySegment<float> ) )
            {
                int pack;
                if ( UseChannelAFDPMag && channel == 0 ) 
                    pack = 1;
                else
                    pack = capSettings.Channel[channel].OutputDataType == DataTypes.MagnitudeSquared ? 1 : capSettings.Channel[channel].Pack;

                if ( UseChannelAFDPMag && channel == 0 )
                    bufferSize = 2 * dataCount / pack;
                else
                    bufferSize = ( capSettings.Channel[channel].OutputDataType == DataTypes.MagnitudeSquared ? 2 : 1 )
                        * dataCount / pack;
            } else if ( storeBuffer.GetType() == typeof( ArraySegment<Complex> ) )
            {
                int bitsPerDataType = 2;
                bufferSize = dataCount * bitsPerDataType / capSettings.Channel[channel].Pack;
            } else
            {
                // This exception occurs when the supplied buffer type to this function does not match one of the above types.
                throw new Exception( "Unexpected data type in GetData()." );
            }

            // The scratch buffer grows to fit and is reused by later calls for the same channel.
            if ( bufferSize > m_rawData[channel].Length ) {
                m_rawData[channel] = new int[bufferSize];
            }
            ArraySegment<int> rawBuffer = new ArraySegment<int>( m_rawData[channel], 0, bufferSize );
            // Reads exactly bufferSize ints from the channel's capture output FIFO.
            GetRawData( channel, rawBuffer );

            overload = false;
            // The channel 0 FDP magnitude path is always scaled as MagnitudeSquared by the static
            // FPGA magnitude routine. Other data go through the channel's ScaleData with the
            // format stored in the snapshot. Both paths multiply the caller's scale by the
            // snapshot's accumulation scale factor and may set overload.
            if ( UseChannelAFDPMag && channel == 0 ) {
                DataTypes outputFormat = DataTypes.MagnitudeSquared;
                DigitizerChannel.ScaleFPGAMagData( rawBuffer, storeBuffer, outputFormat, capSettings.Channel[channel].DataSampleSize,
                  scaleFactor * capSettings.Channel[channel].ScaleFactor, capSettings.Channel[channel].SampleRate, ref overload );
            } else {
                DataTypes outputFormat = capSettings.Channel[channel].OutputDataType;
                m_Channels[channel].ScaleData( rawBuffer, storeBuffer, scaleFactor * capSettings.Channel[channel].ScaleFactor,
                    capSettings.Channel[channel].SampleRate, outputFormat, capSettings.Channel[channel].DataSampleSize, ref overload );
            }
        }

        // ReSharper restore CyclomaticComplexity

        public uint GetMinimumSegmentSize( int channelIndex )
        {
            // Computes how many words a segment needs so that the pre-trigger part the data delay
            // cannot absorb still fits.
            int trigDelayAdjust = 0;

            bool usingSandboxTrigger = UsingSandboxTrigger();
            if ( usingSandboxTrigger ) {
                // Sandbox triggering adds DataDelayMax + 6 = 4100 words of advance, and a stable
                // measurement-block trigger other than Auto adds TriggerLevelStable.
                trigDelayAdjust -= DataDelayMax + 6;
            }
            DigitizerChannel chan = m_Channels[channelIndex];
            if ( ( MeasBlockTrigger( SyncConnection, chan.TriggerSource ) && chan.TriggerSource != TriggerSources.Auto )
              && chan.TriggerLevelStable > 0 ) {
                trigDelayAdjust -= chan.TriggerLevelStable;
            }

            int packMode = chan.Pack;
            // Example at Pack 1 with a total advance of 5000: the data delay absorbs 4094 and
            // leaves -906, so a 500-word capture is too short and 907 is returned. At Pack 2 the
            // data delay can absorb up to 8188, so an advance of 4150 is fully absorbed and
            // CaptureSize is returned.
            int dataDelayExtra = Math.Min( DataDelayMax * packMode, Math.Max( 0, -trigDelayAdjust ) );
            trigDelayAdjust += dataDelayExtra;
            trigDelayAdjust /= packMode;
            int captureSizeInWords = chan.CaptureSize;
            if ( -trigDelayAdjust < captureSizeInWords ) {
                return (uint)captureSizeInWords;
            } else {
                return (uint)( -trigDelayAdjust + 1 );
            }
        }

        public void GetRawData( int channel, ArraySegment<int> rawData )
        {
            int samples = rawData.Count;
            // Channel 0 reads the Cap0 output FIFO and every other index reads Cap1; the data land
            // at the segment's offset within its array.
            AddressSpace addressSpace = channel == 0 ? AddressSpace.Cap0Output : AddressSpace.Cap1Output;
            RegDriver.ReadFifo( addressSpace, 0, samples, rawData.Array, rawData.Offset );
        }

        public long GetTriggerTime()
        {
            // The low word is masked to 32 bits, so its sign does not spread into the high word
            // taken from TrigTime1.
            return ( Reg.TrigTime0.Read() & 0xffffffffL ) | ( (long)Reg.TrigTime1.Read() << 32 );
        }

        public void PhaseShift( double delta, int channel )
        {
            Feldspar.PhaseShift( delta, channel, 1 );
        }

        public override int ReadUserRegister( int index )
        {
            // Only indices 0..3 are accepted. The mask test also rejects negative indices, and
            // anything rejected reads as 0.
            if ( ( index & ~3 ) != 0 ) {
                return 0;
            }
            return Reg.RegArrayCarrier[(int)Reg.Carrier.SoftwareReg0 + index].Read32();
        }

        public override void ResetProperties()
        {
            // Properties are reset through their setters. Afterwards m_NeedApply and the IF
            // pending set are forced to all bits, so the next update validates and rebuilds
            // everything regardless of which values changed.
            base.ResetProperties();

            DigitalInput = DigitalInputs.Adc;
            IfCenterFrequency = 300.0E6;
            MultiCaptureMode = false;
            Options = ReceiverOptions.None;
            SyncConnection = SyncConnections.None;
            SyncMask = 0;
            Channels[0].Reset();
            Channels[1].Reset();
            // After the reset only channel 0 is active; channel 1's input is turned off.
            Channels[1].InputDataSelect = DataSelection.Off;
            SyncMode = SyncModes.Master;
            SyncIn = 0;
            SyncOut = 0;
            ScheduleResetMode = ScheduleResetModes.None;
            ScheduleSync = false;
            ScheduleNext = 0;
            SchedulePeriodEnabled = false;
            // 0.01 s, i.e. 2,000,000 ADC ticks per schedule period.
            SchedulePeriod = 0.01;
            SyncTriggerTime = false;
            UseChannelAFDPMag = false;
            BasebandFrequencyOffset = 0;
            UseIfSlopeCorrection = true;
            UseIfAttenCorrection = true;
            UseRfCorrection = true;
            UseExtRfCorrection = true;
            UseStepCalCorrection = true;
            m_NeedApply = ApplyMasks.ApplyAll;
            m_ePropertyChangePending = PropertyChanged.All;
        }

        public void SaveTriggerState( int channelIndex )
        {
            // Feldspar does not latch in any input data outside of ADC sample rate, also known as the sandbox clock.
            // Empirically determined: Several extra sandbox crossings are needed for frequency and phase domain output data
            // to pull in extra samples from the FFT.
            ICoreWaitObject feldEvent = Events.RegisterWaitForEvent( DigitizerEventBits.FeldStat );
            // The FeldStat event is cleared through the recording control while recording, and
            // through the core events otherwise. This happens before Feldspar trigger 128 is
            // issued and the tags are pushed.
            if ( IsRecording ) {
                RecordingControl.ClearEvent( feldEvent );
            } else {
                CoreEvents.ClearEvent( DigitizerEventBits.FeldStat );
            }
            Events.RemoveSignal( feldEvent );
            // Trigger 128 starts the Feldspar mark reset whose completion is awaited further down.
            Feldspar.Trigger( ActiveDriver, 128 );

            // Save the tag valid flag in the tags.
            Reg.TagPush.Field( TagPushBF.ToCapTag0 ).Value = ~channelIndex;
            // ToCapTag0 gets the bitwise complement of channelIndex and ToCapTag1 the index
            // itself, so the two tag fields carry opposite values for the channel.
            Reg.TagPush.Field( TagPushBF.ToCapTag1 ).Value = channelIndex;

            // address for 1 tag that is 32-bits
            Reg.TagPush.Field( TagPushBF.Done ).Value = 0;
            // Register byte offsets shifted right by 2 give word addresses, and each Apply pushes
            // one word into the tag stream.
            Reg.TagPush.Field( TagPushBF.Address ).Value = Reg.AdcTrigAlign.Reg32.Offset >> 2;
            Reg.TagPush.Apply( ActiveDriver, true );

            // address for 1 tag that is 64-bits
            Reg.TagPush.Field( TagPushBF.Address ).Value = Reg.TrigTime0.Offset >> 2;
            // The 64-bit trigger time is pushed as two words, low then high.
            Reg.TagPush.Apply( ActiveDriver, true );
            Reg.TagPush.Field( TagPushBF.Address ).Value = Reg.TrigTime1.Offset >> 2;
            Reg.TagPush.Apply( ActiveDriver, true );

            Reg.TagPush.Field( TagPushBF.Address ).Value = Reg.Meas0SampCount.Offset >> 2;
            Reg.TagPush.Apply( ActiveDriver, true );
            Reg.TagPush.Field( TagPushBF.Address ).Value = Reg.Meas1SampCount.Offset >> 2;
            Reg.TagPush.Apply( ActiveDriver, true );

            // address for 1 tag that is 32-bits (no registration with ClaimTagSpace for this one)
            Reg.TagPush.Field( TagPushBF.Address ).Value = Reg.MagTrigDelay.Reg32.Offset >> 2;
            Reg.TagPush.Apply( ActiveDriver, true );

            // Wait for Feldspar marks to reset before saving tag values that feldspar provides
            if ( IsRecording ) {
                // While recording, the recording control performs the wait; otherwise the core
                // events wait with a limit of 20 and no extra handle.
                RecordingControl.WaitForEvent( feldEvent, 0 );
            } else {
                Events.WaitForEvent( feldEvent, 20, (WaitHandle)null );
            }

            // Feldspar status words are pushed from 0x2000 plus each entry. The loop stops one
            // short, and the last word is pushed after Done is set, so it closes the tag record.
            int[] feldAddrList = { 0x2, 0x3, 0x4, 0x6, 0x7, 0x8, 0x9, 0xA };

            // Save the tag value in the tags
            for ( int i = 0; i < feldAddrList.Length - 1; i++ ) {
                Reg.TagPush.Field( TagPushBF.Address ).Value = 0x2000 + feldAddrList[i];
                Reg.TagPush.Apply( ActiveDriver, true );
            }
            Reg.TagPush.Field( TagPushBF.Done ).Value = 1;
            Reg.TagPush.Field( TagPushBF.Address ).Value = 0x2000 + feldAddrList[feldAddrList.Length - 1];
            Reg.TagPush.Apply( ActiveDriver, true );
        }

        public void ScheduleReset()
        {
            // Writes only the SchedRst command field.
            Reg.Command.Field( CommandBF_Digitizer.SchedRst ).Write( ActiveDriver, 1 );
        }

        public void SetTimer( uint ticks )
        {
            // The uint tick count is stored as its int bit pattern and written at once.
            Reg.Timer.Value = (int)ticks;
            Reg.Timer.Apply( ActiveDriver, true );
        }

        public void SetTriggerTimeCounter( long increment )
        {
            // The 64-bit value is written low word first, then the high word.
            Reg.TrigTime0.Write( ActiveDriver, (int)( increment & 0xffffffff ) );
            Reg.TrigTime1.Write( ActiveDriver, (int)( ( increment >> 32 ) & 0xffffffff ) );
        }

        public void SetUserEvent()
        {
            Reg.Command.Field( CommandBF_Digitizer.UserEvent ).Write( ActiveDriver, 1 );
        }

        public void SetUserEvent2()
        {
            Reg.Command2.Field( Command2BF.UserEvent2 ).Write( ActiveDriver, 1 );
        }

        public void Start( bool forceStart = false )
        {
            // Non-forced starts honor the measurement lock; forceStart skips both the in-progress
            // check and the lock.
            if ( !forceStart ) {
                if ( isStarted ) {
                    // already started return with out doing any thing
                    return;
                }
                while ( true ) {
                    lock ( m_lockobject ) {
                        if ( !locked ) {
                            isStarted = true;
                            break;
                        }
                        Thread.Sleep( 50 );
                    }
                }
            }
            if ( Reg.Control.Field( ControlBF_Digitizer.SyncAssert ).Value != 0 ) {
                Reg.Control.Field( ControlBF_Digitizer.SyncAssert ).Write( ActiveDriver, 0 );
            }

            if ( m_SyncConnection == SyncConnections.None || m_SyncConnection == SyncConnections.Local || m_SyncMode == SyncModes.Master ) {
                Reg.Command.Field( CommandBF_Digitizer.SyncAssert ).Write( ActiveDriver, 1 );
            }

            if ( UseChannelAFDPMag ) {
                // FDP mark clearing is enabled in conjunction with DecimateEnable, which is driven by ModeA/BSyncEnable in PCIe clock domain
                Feldspar.Trigger( 12 );
            }

            isStarted = false;
        }

        public int QueryStartFieldInReg()
        {
            return Reg.Command.Field( CommandBF_Digitizer.SyncAssert ).Read();
        }

        public void LockMeasurement()
        {
            lock ( m_lockobject ) {
                locked = true;
            }
        }

        public void UnlockMeasurement()
        {
            lock ( m_lockobject ) {
                locked = false;
            }
        }

        public void StartDataOutput( int channel, int offset, int length )
        {
            StartDataOutput( channel, (CaptureSettings)null, offset, length );
        }

        public void StartDataOutput( int channel, CaptureSettings capSettings, int offset, int length )
        {
            CommandBF_Digitizer completeMask = CommandBF_Digitizer.SlugRegRead;

            int pack;
            int baseOffset;
            int blockIndex;
            if ( capSettings == null ) {
                DigitizerChannel chan = m_Channels[channel];
                pack = chan.Pack;
                baseOffset = chan.CaptureOffset + offset / pack;
                blockIndex = chan.CaptureBlockIndex;
            } else {
                pack = capSettings.Channel[channel].Pack;
                baseOffset = capSettings.Channel[channel].CaptureOffset + offset / pack;
                blockIndex = capSettings.Channel[channel].CaptureBlockIndex;
            }

            int mask = length / pack - 1;
            switch ( blockIndex ) {
                case 0:
                    Reg.Cap0RdCtrl.Field( CapRdCtrlBF.Offset ).Value = 1;
                    Reg.Cap0RdCtrl.Apply( true );
                    Reg.Cap0RdAddr.Field( CapRdAddrBF.Tag ).Value = 0;
                    Reg.Cap0RdAddr.Field( CapRdAddrBF.RdAddr ).Value = baseOffset;
                    Reg.Cap0RdAddr.Apply( true );
                    Reg.Cap0RdLen.Value = mask;
                    Reg.Cap0RdLen.Apply( true );
                    completeMask = CommandBF_Digitizer.Cap0StartXfer;
                    break;
                case 1:
                    Reg.Cap1RdCtrl.Field( CapRdCtrlBF.Offset ).Value = 1;
                    Reg.Cap1RdCtrl.Apply( true );
                    Reg.Cap1RdAddr.Field( CapRdAddrBF.Tag ).Value = 0;
                    Reg.Cap1RdAddr.Field( CapRdAddrBF.RdAddr ).Value = baseOffset;
                    Reg.Cap1RdAddr.Apply( true );
                    Reg.Cap1RdLen.Value = mask;
                    Reg.Cap1RdLen.Apply( true );
                    completeMask = CommandBF_Digitizer.Cap1StartXfer;
                    break;
                case 2:
                    Reg.FastCapOffset.Value = baseOffset;
                    Reg.FastCapOffset.Apply( true );
                    Reg.FastCapLen.Value = mask;
                    Reg.FastCapLen.Apply( true );
                    completeMask = CommandBF_Digitizer.FastCapDone;
                    break;
            }
            Reg.Command.Field( completeMask ).Write( ActiveDriver, 1 );
        }

        public void StartDataOutput( int channelIndex, CaptureMemorySegment segment, int offset, int length )
        {
            StartDataOutput( channelIndex, (CaptureSettings)null, segment, offset, length );
        }

        public void StartDataOutput( int channelIndex, CaptureSettings capSettings, CaptureMemorySegment segment, int offset, int length )
        {
            int pack;
            int prePackOffset;

            if ( capSettings == null ) {
                DigitizerChannel chan = m_Channels[channelIndex];
                pack = chan.Pack;
                prePackOffset = chan.CaptureOffset;
            } else {
                pack = capSettings.Channel[channelIndex].Pack;
                prePackOffset = capSettings.Channel[channelIndex].CaptureOffset;
            }

            int captureSizeInWords = length / pack;
            int mask = captureSizeInWords - 1;
            offset = prePackOffset + offset / pack;
            // used in SetAllocate(...) overridden function to retrieve updated channel settings
            if ( capSettings != null ) {
                capSettings.Channel[channelIndex].AppliedCaptureSize = captureSizeInWords;
                capSettings.Channel[channelIndex].DataLen = captureSizeInWords * 2; // sizeof(eDataFormat)
            }

            int[] tagInts = ReadTagData( channelIndex, segment );

            // Setup read start address to point after the "Pre-pack" offset address of the specified segment
            int capLengthLog = (int)segment.LogSize;
            int lengthMask = ( 1 << capLengthLog ) - 1;
            int fillMask = ~lengthMask;
            int start = ( tagInts[0] & fillMask ) | ( ( tagInts[0] + offset ) & lengthMask );

            CommandBF_Digitizer cmd;
            Reg32T<CapRdCtrlBF> capCtrl;
            Reg32T<CapRdAddrBF> capRdAddr;
            Reg32 cap_rdLen;
            if ( channelIndex == 0 ) {
                cmd = CommandBF_Digitizer.Cap0StartXfer;
                capCtrl = Reg.Cap0RdCtrl;
                capRdAddr = Reg.Cap0RdAddr;
                cap_rdLen = Reg.Cap0RdLen;
            } else {
                cmd = CommandBF_Digitizer.Cap1StartXfer;
                capCtrl = Reg.Cap1RdCtrl;
                capRdAddr = Reg.Cap1RdAddr;
                cap_rdLen = Reg.Cap1RdLen;
            }

            capCtrl.Field( CapRdCtrlBF.Offset ).Value = 0;
            capCtrl.Field( CapRdCtrlBF.RdMask ).Value = capLengthLog;
            capCtrl.Apply( true );
            cap_rdLen.Value = mask;
            cap_rdLen.Apply( true );
            capRdAddr.Field( CapRdAddrBF.Tag ).Value = 0;
            capRdAddr.Field( CapRdAddrBF.RdAddr ).Value = start;
            capRdAddr.Apply( true );
            Reg.Command.Field( cmd ).Write( ActiveDriver, 1 );
        }

        /// <summary>
        /// Causes the measurement blocks to go to the idle state and causes the capture memory writes to complete.
        /// </summary>
        public void ForceIdle()
        {
            if ( m_SyncMode == SyncModes.Master && m_SyncConnection != SyncConnections.None ) {
                Reg.Control.Field( ControlBF_Digitizer.SyncAssert ).Write( ActiveDriver, 1 );
            }

            Reg.Command.Write( ActiveDriver, Reg.Command.Field( CommandBF_Digitizer.ForceIdle0 ).Mask | Reg.Command.Field( CommandBF_Digitizer.ForceIdle1 ).Mask );
        }

        public void Stop()
        {
            ForceIdle();
            // flush decimators, stop strobegen, and clear marks
            Feldspar.Trigger( 48 );

            Reg.Command.Write( ActiveDriver, Reg.Command.Field( CommandBF_Digitizer.Cap0Flush ).Mask | Reg.Command.Field( CommandBF_Digitizer.Cap1Flush ).Mask | Reg.Command.Field( CommandBF_Digitizer.FastCapFlush ).Mask );
            Reg.Dma2Control4.Write( ActiveDriver, 2 );
            Reg.Dma3Control4.Write( ActiveDriver, 2 );
        }

        public void StopWithoutForceIdle()
        {
            Reg.Command.Write( ActiveDriver, Reg.Command.Field( CommandBF_Digitizer.ForceIdle0 ).Mask | Reg.Command.Field( CommandBF_Digitizer.ForceIdle1 ).Mask );
            // flush decimators, stop strobegen, and clear marks
            Feldspar.Trigger( 48 );

            Reg.Command.Write( ActiveDriver, Reg.Command.Field( CommandBF_Digitizer.Cap0Flush ).Mask | Reg.Command.Field( CommandBF_Digitizer.Cap1Flush ).Mask | Reg.Command.Field( CommandBF_Digitizer.FastCapFlush ).Mask );
            Reg.Dma2Control4.Write( ActiveDriver, 2 );
            Reg.Dma3Control4.Write( ActiveDriver, 2 );
        }

        public void StartTriggerArm( int channel )
        {
            Reg.Status.Read();
            if ( Reg.Status.Field( channel == 0 ? StatusBF_Digitizer.Meas0 : StatusBF_Digitizer.Meas1 ).Value == 0 ) {
                // the syncMode is set to Slave for Twister LPT, and hence, the device should not start when trigger is armed. AQT doesn't start device when
                // syncMode is set to Slave
                Start( false );
            }
            if ( m_Channels[channel].TriggerSource != TriggerSources.Auto && m_Channels[channel].TriggerArmRequired ) {
                TriggerArm( channel + 1 );
            }
        }

        public void TimeShift( double delta, int channel )
        {
            DigitizerChannel chan = m_Channels[channel];
            double spb = chan.InputSampleRate / m_adcSampleRate;
            delta *= chan.InputSampleRate / chan.SampleRate;
            Feldspar.TimeShift( delta, channel, spb );
        }

        public override void Trigger()
        {
            Reg.Command.Field( CommandBF_Digitizer.SyncAssert ).Write( ActiveDriver, 1 );
        }

        #region overridden methods
        // ReSharper disable once InconsistentNaming
        public override void SendCommand( int value )
        {
            Reg.Command.Value = value;
            Reg.Command.Apply( ActiveDriver, true );
        }

        // ReSharper disable once InconsistentNaming
        public override int ReadStatus()
        {
            return Reg.Status.Read();
        }

        public override void ClearEvent( int value )
        {
            Reg.Event.Value = value;
            Reg.Event.Apply( ActiveDriver, true );
        }
        #endregion

        /// <summary>
        ///     Supplies the Arm command to the two measurement blocks, one or both, according to the bit mask argument.
        /// </summary>
        /// <param name="channels">Bit mask: 1 arms measurement 0 (the default), 2 measurement 1.</param>
        public void TriggerArm( int channels = 1 )
        {
            int value = 0;
            if ( ( channels & 1 ) != 0 ) {
                value |= (int)Reg.Command.Field( CommandBF_Digitizer.Meas0ArmEn ).Mask;
            }
            if ( ( channels & 2 ) != 0 ) {
                value |= (int)Reg.Command.Field( CommandBF_Digitizer.Meas1ArmEn ).Mask;
            }
            Reg.Command.Write( ActiveDriver, value );
        }

        public void GetTriggerAdjustments( int channelIndex, CaptureMemorySegment segment, CaptureSettings settings, out double trigOffset0, out double trigOffset1 )
        {
            TagTriggerState tags = new TagTriggerState( ReadTagData( channelIndex, segment ) );

            bool enabled0 = settings.Channel[0].Enabled;
            bool enabled1 = settings.Channel[1].Enabled;
            bool sandboxTrigger = UsingSandboxTrigger( settings );
            bool bothMeasBlocksWithSandboxTrigger = sandboxTrigger & enabled0 & enabled1;
            bool measBlock0 = enabled0 && MeasBlockTrigger( settings.SyncConnection, settings.Channel[0].TriggerSource );
            bool measBlock1 = enabled1 && MeasBlockTrigger( settings.SyncConnection, settings.Channel[1].TriggerSource );

            double syncTrigDelay = 0;
            double offset0 = 0;
            double offset1 = 0;
            double offsetMeas0 = 0;
            double offsetMeas1 = 0;

            Reg32T<MagTrigDelayBF> magTrigDelay = Reg.MagTrigDelay;
            magTrigDelay.Value = tags.MagTrigDelay;

            // Measurement triggers that follow sandbox triggers are sensitive to fractional sandbox crossing delay,
            // and hence, need to be adjusted. Otherwise, the measBlockTrigger uses the whole-sandbox crossing delay
            // calculated in the driver and the small numbers will end up spread out however they may.
            // The general idea is to apply a little delay to measBlockTrigger, but the other channel with the ADC or FIFO trigger
            // will have a little more trigger delay applied.

            if ( bothMeasBlocksWithSandboxTrigger ) {
                uint samples0 = tags.Meas0SampCount * (uint)settings.Channel[0].Pack;
                uint samples1 = tags.Meas1SampCount * (uint)settings.Channel[1].Pack;

                if ( measBlock0 ) {
                    offsetMeas0 = magTrigDelay.Field( MagTrigDelayBF.Meas0TrigDelay ).Value;// Sandbox cross error
                    double transitTime = ( samples0 - (uint)offsetMeas0 ) / settings.Channel[0].SampleRate;
                    offsetMeas1 = ( samples1 / settings.Channel[1].SampleRate - transitTime ) * settings.Channel[1].SampleRate;
                } else {
                    offsetMeas1 = magTrigDelay.Field( MagTrigDelayBF.Meas1TrigDelay ).Value;// Sandbox cross error
                    double transitTime = ( samples1 - (uint)offsetMeas1 ) / settings.Channel[1].SampleRate;
                    offsetMeas0 = ( samples0 / settings.Channel[0].SampleRate - transitTime ) * settings.Channel[0].SampleRate;
                }
            } else {
                if ( measBlock0 ) {
                    if ( sandboxTrigger ) {
                        offsetMeas0 = magTrigDelay.Field( MagTrigDelayBF.Meas0TrigDelay ).Value; // Sandbox cross error
                    }
                } else if ( measBlock1 ) {
                    if ( sandboxTrigger ) {
                        offsetMeas1 = magTrigDelay.Field( MagTrigDelayBF.Meas1TrigDelay ).Value; // Sandbox cross error
                    }
                } else {
                    // It is expected that you will not use these settings with a meas block trigger since it is not initialized,
                    // but if you just want to get the default calculations, they are below.

                    int inFilterState0, decStatus0, outputFilterState0, outputDecimation0;
                    int inFilterState1, decStatus1, outputFilterState1, outputDecimation1;

                    double inFilterDec = 1.0 + settings.InFilterDecimation;

                    if ( enabled0 ) {
                        inFilterState0 = tags.InputFilterState & 0x3;
                        inFilterState1 = tags.ResamplerTimeA; // No need for sandbox crossing error since it is one ADC sampling clock cycle
                        decStatus0 = ( tags.DecimationStateA << 8 ) >> 8;
                        outputFilterState0 = tags.OutputFilterState & 0x7;
                        outputDecimation0 = settings.Channel[0].OutFilterDecimation + 1;
                        double outputCrossingError = settings.Channel[0].SampleRate / settings.Channel[0].InputSampleRate;
                        offset0 =
                            ( inFilterState0 + ( inFilterState1 * inFilterDec / (double)( 1u << 22 ) ) ) * outputCrossingError +
                            ( outputFilterState0 - ( decStatus0 / (double)( 1u << 23 ) ) ) / outputDecimation0;
                    }

                    if ( enabled1 ) {
                        inFilterState0 = ( tags.InputFilterState >> 2 ) & 0x3;
                        inFilterState1 = tags.ResamplerTimeB; // No need for sandbox crossing error since it is one ADC sampling clock cycle
                        decStatus1 = ( tags.DecimationStateB << 8 ) >> 8;
                        outputFilterState1 = ( tags.OutputFilterState >> 3 ) & 0x7;
                        outputDecimation1 = settings.Channel[1].OutFilterDecimation + 1;

                        double outputCrossingError = settings.Channel[1].SampleRate / settings.Channel[1].InputSampleRate;
                        offset1 =
                            ( inFilterState0 + ( inFilterState1 * inFilterDec / (double)( 1u << 22 ) ) ) * outputCrossingError +
                            ( outputFilterState1 - ( decStatus1 / (double)( 1u << 23 ) ) ) / outputDecimation1;
                    }

                    // Sandbox crossing error just magnitude in samples at lower sampling rate
                    if ( settings.SyncConnection != SyncConnections.None ) {
                        syncTrigDelay += tags.TrigDelay; // Channel 0 and Channel 1 are the same, since sandbox clock is synced between them.
                    }
                }
            }

            // Add in the trigger delay adjustments without include the packing delay.
            offsetMeas0 += ( settings.Channel[0].TrigDelayAdjust - magTrigDelay.Field( MagTrigDelayBF.Meas0PackDelay ).Value );
            offsetMeas1 += ( settings.Channel[1].TrigDelayAdjust - magTrigDelay.Field( MagTrigDelayBF.Meas1PackDelay ).Value );

            trigOffset0 = offset0 + offsetMeas0 + syncTrigDelay * settings.Channel[0].SampleRate / settings.Channel[0].InputSampleRate;
            trigOffset1 = offset1 + offsetMeas1 + syncTrigDelay * settings.Channel[1].SampleRate / settings.Channel[1].InputSampleRate;
        } //  ReSharper restore CyclomaticComplexity

        public void GetTriggerAdjustments( out double trigOffset0, out double trigOffset1 )
        {
            TriggerAdjustment adjust = GetTriggerAdjustments();

            double error = adjust.SyncTrigDelay - 0.5 * adjust.AdcPackingDelay;

            DigitizerChannel chan = Channels[0];
            trigOffset0 = adjust.FeldsparDelay0 + adjust.MeasTrigDelay0 + error * chan.SampleRate / chan.InputSampleRate;

            chan = Channels[1];
            trigOffset1 = adjust.FeldsparDelay1 + adjust.MeasTrigDelay1 + error * chan.SampleRate / chan.InputSampleRate;
        }

        private TriggerAdjustment GetTriggerAdjustments()
        {
            TriggerAdjustment ret = new TriggerAdjustment();
            DigitizerChannel[] channels = Channels;
            bool enabled0 = (uint)channels[0].InputDataSelect != (uint)DataSelection.Off;
            bool enabled1 = (uint)channels[1].InputDataSelect != (uint)DataSelection.Off;
            bool sandboxTrigger = UsingSandboxTrigger();
            bool bothMeasBlocksWithSandboxTrigger = sandboxTrigger & enabled0 & enabled1;
            bool measBlock0 = enabled0 && Reg.Meas0Ctrl.Field( MeasCtrlBF.MagTrigMode ).Value != 0;
            bool measBlock1 = enabled1 && Reg.Meas1Ctrl.Field( MeasCtrlBF.MagTrigMode ).Value != 0;
            bool tpTrigger = false;
            // ReSharper disable once UnusedVariable
            Reg.MagTrigDelay.Read();

            if ( bothMeasBlocksWithSandboxTrigger ) {
                // Measured sandbox crossing errors
                ret.MeasTrigDelay0 = Reg.MagTrigDelay.Field( MagTrigDelayBF.Meas0TrigDelay ).Value;
                ret.MeasTrigDelay1 = Reg.MagTrigDelay.Field( MagTrigDelayBF.Meas1TrigDelay ).Value;

                int meas0SamplesTs1 = Reg.Meas0SampCount.Read();
                int meas1SamplesTs1 = Reg.Meas1SampCount.Read();

                if ( measBlock0 ) {
                    int transitTime = meas0SamplesTs1 - (int)ret.MeasTrigDelay0;
                    ret.MeasTrigDelay1 = meas1SamplesTs1 - transitTime * channels[1].SampleRate / channels[0].SampleRate;
                } else {
                    int transitTime = meas1SamplesTs1 - (int)ret.MeasTrigDelay1;
                    ret.MeasTrigDelay0 = meas0SamplesTs1 - transitTime * channels[0].SampleRate / channels[1].SampleRate;
                }
            } else {
                if ( measBlock0 ) {
                    if ( sandboxTrigger ) {
                        ret.MeasTrigDelay0 = Reg.MagTrigDelay.Field( MagTrigDelayBF.Meas0TrigDelay ).Value;
                    }
                } else if ( measBlock1 ) {
                    if ( sandboxTrigger ) {
                        ret.MeasTrigDelay1 = Reg.MagTrigDelay.Field( MagTrigDelayBF.Meas1TrigDelay ).Value;
                    }
                } else {
                    // It is expected that you will not use these settings with a meas block trigger since it is not initialized,
                    // but if you just want to get the default calculations, they are below.

                    Reg.AdcTrigAlign.Read();
                    ret.AdcPackingDelay = Reg.AdcTrigAlign.Field( AdcTrigAlignBF.StartPhase ).Value;
                    RegFeldspar.RefreshFeldsparStatusRegs();
                    double inFilterDec = 1.0 + RegFeldspar.FilterMode1.Field( FilterMode1BF.Decimate ).Value;

                    // The sync trigger delay is only read for a test point trigger, which is no longer available.
                    tpTrigger = false;

                    if ( enabled0 ) {
                        int filterStepA = RegFeldspar.StatusRegisters.InputFilter.Field( InputFilterBF.Dia ).Value;
                        int filterTA = RegFeldspar.StatusRegisters.Ta.Value;
                        int filterDA = ( RegFeldspar.StatusRegisters.Da.Value << 8 ) >> 8;
                        int decStatusA = RegFeldspar.StatusRegisters.OutputFilter.Field( OutputFilterBF.Doa ).Value;
                        int decRateA = RegFeldspar.FilterMode2.Field( FilterMode2BF.DecimationA ).Value + 1;

                        double xSpadifA = channels[0].SampleRate / channels[0].InputSampleRate;
                        ret.FeldsparDelay0 = ( ( filterStepA + ( filterTA * inFilterDec / (double)( 1u << 22 ) ) ) * xSpadifA +
                                            ( decStatusA - ( filterDA / (double)( 1u << 23 ) ) ) / decRateA );
                    }

                    if ( enabled1 ) {
                        int filterStepB = RegFeldspar.StatusRegisters.InputFilter.Field( InputFilterBF.Dib ).Value;
                        int filterTB = RegFeldspar.StatusRegisters.Tb.Value;
                        int filterDB = ( RegFeldspar.StatusRegisters.Db.Value << 8 ) >> 8;
                        int decStatusB = RegFeldspar.StatusRegisters.OutputFilter.Field( OutputFilterBF.Dob ).Value;
                        int decRateB = RegFeldspar.FilterMode2.Field( FilterMode2BF.DecimationB ).Value + 1;

                        double xSpadifB = channels[1].SampleRate / channels[1].InputSampleRate;
                        ret.FeldsparDelay1 = ( ( filterStepB + ( filterTB * inFilterDec / (double)( 1u << 22 ) ) ) * xSpadifB +
                                            ( decStatusB - ( filterDB / (double)( 1u << 23 ) ) ) / decRateB );
                    }

                    if ( tpTrigger ) {
                        ret.SyncTrigDelay = Reg.AdcTrigAlign.Field( AdcTrigAlignBF.TrigDelay ).Value;
                    }
                }
            }
            ret.MeasTrigDelay0 += channels[0].TrigDelayAdjust - Reg.MagTrigDelay.Field( MagTrigDelayBF.Meas0PackDelay ).Value;
            ret.MeasTrigDelay1 += channels[1].TrigDelayAdjust - Reg.MagTrigDelay.Field( MagTrigDelayBF.Meas1PackDelay ).Value;

            return ret;
        }

        public override void Validate()
        {
            string errorMessage;

            if ( ( Options & ReceiverOptions.BypassFeldspar ) != 0 && ( m_DigitalInput == DigitalInputs.ProcessorIn1 ) ) {
                errorMessage = "Rx FPGA mux does not allow DigitalInput = ProcessorIn1 and Options = BypassFeldspar.";
                throw new ValidateFailedException( errorMessage );
            }

            if ( ( Options & ReceiverOptions.BypassFeldspar ) != 0 && ( m_Channels[1].InputDataSelect != DataSelection.Off ) ) {
                errorMessage = "Rx FPGA mux does not allow Options = BypassFeldspar when channel 1 is used.";
                throw new ValidateFailedException( errorMessage );
            }

            double totalRate = 0;

            for ( int ch = 0; ch < 2; ch++ ) {

                DigitizerChannel chan = m_Channels[ch];

                if ( !chan.IsEnabled )
                    continue;

                double sampleRate = chan.SampleRate;
                double minimumSampleRate = chan.InputSampleRate / ( 1<<24 );
                if ( sampleRate > m_adcSampleRate || sampleRate > m_fpgaSandboxClockRate || sampleRate < minimumSampleRate ) {
                    errorMessage = "SampleRate exceeds hardware capability.";
                    throw new ValidateFailedException( errorMessage );
                }

                totalRate += sampleRate;

                if ( chan.Accumulation.Mode == AccumulationModes.VectorAverage ) {
                    int minimumFragment = ( ch == 0 && UseFastCap() ) ? 4 : 64;
                    if ( chan.BlockSize < minimumFragment && chan.BlockSize != 0 ) {
                        errorMessage = "BlockSize is too small for Accumulation.Mode = VectorAverage. Minimum is 64 " +
                            "for DRAM and " + "" + "4 for BlockRAM.";
                        throw new ValidateFailedException( errorMessage );
                    }
                }

                // Check for incompatible triggerDelay settings
                if ( chan.TriggerDelay < -DataDelayMax ) {
                    if ( chan.BlocksPerCapture > 1
                        || chan.ContinuousMode
                        || chan.FifoMode
                        || chan.TriggerPeriod != 0
                        || chan.Accumulation.Mode != AccumulationModes.Off ) {
                        errorMessage = "DigitizerChannel.TriggerDelay < -" + DataDelayMax + " not allowed with ";
                        if ( chan.BlocksPerCapture > 1 ) {
                            errorMessage += "DigitizerChannel.BlocksPerCapture > 1";
                        } else if ( chan.ContinuousMode ) {
                            errorMessage += "DigitizerChannel.ContinuousMode = true";
                        } else if ( chan.FifoMode ) {
                            errorMessage += "DigitizerChannel.FifoMode = true";
                        } else if ( chan.TriggerPeriod != 0 ) {
                            errorMessage += "DigitizerChannel.TriggerPeriod != 0";
                        } else if ( chan.Accumulation.Mode != AccumulationModes.Off ) {
                            errorMessage += "DigitizerChannel.Accumulation.Mode != AccumulationModes.Off";
                        } else {
                            errorMessage = errorMessage ?? "";
                        }
                        throw new ValidateFailedException( errorMessage );
                    }
                }

                if ( ( chan.FifoMode && chan.Accumulation.Mode == AccumulationModes.Histogram ) ||
                     ( chan.FifoMode && chan.Accumulation.Mode == AccumulationModes.VectorAverage ) ) {
                    errorMessage = "Accumulation conflicts with FifoMode.";
                    throw new ValidateFailedException( errorMessage );
                }
                if ( ch == 0 && chan.OutputDomain == OutputDomains.Time ) {
                    UseChannelAFDPMag = false;
                }
                if ( ch == 0 && chan.OutputDomain == OutputDomains.Frequency && chan.OutputDataType == DataTypes.MagnitudeSquared ) {
                    UseChannelAFDPMag = false;
                }
                if ( ch == 0 && UseChannelAFDPMag ) {
                    bool triggerEnable = chan.TriggerSource != TriggerSources.Auto && chan.TriggerSource != TriggerSources.Off;
                    chan.TriggerDelay = ChooseFFTTriggerDelay( triggerEnable, chan.BlockSize, chan.TriggerDelay );
                }
            }

            if ( m_Channels[0].IsEnabled && m_Channels[1].IsEnabled ) {
                if ( m_DigitalInput == DigitalInputs.Adc && totalRate > m_adcSampleRate ) {
                    if ( !m_MaxBandwidthMode ) {
                        m_MaxBandwidthMode = true;
                        m_Channels[0].NeedApply |= ApplyMasks.ApplyAll;
                        m_Channels[1].NeedApply |= ApplyMasks.ApplyAll;
                    }
                } else if ( m_MaxBandwidthMode ) {
                    m_MaxBandwidthMode = false;
                    m_Channels[0].NeedApply |= ApplyMasks.ApplyAll;
                    m_Channels[1].NeedApply |= ApplyMasks.ApplyAll;
                }

                // If you have more than one type of trigger, they have to all be measblocks.
                if ( m_Channels[0].TriggerSource != m_Channels[1].TriggerSource
                  && m_Channels[0].TriggerSource != TriggerSources.Off
                  && m_Channels[1].TriggerSource != TriggerSources.Off ) {
                    if ( !MeasBlockTrigger( m_SyncConnection, m_Channels[0].TriggerSource )
                      || !MeasBlockTrigger( m_SyncConnection, m_Channels[1].TriggerSource ) ) {
                        errorMessage = "Channels have conflicting TriggerSource values.";
                        throw new ValidateFailedException( errorMessage );
                    }
                }

                Filter filtA = m_Channels[0].CalibrationFilter;
                Filter filtB = m_Channels[1].CalibrationFilter;
                if ( filtA.Shape != Filter.FilterShapes.Shared
                     && filtB.Shape != Filter.FilterShapes.Shared && !Equals( filtA, filtB ) ) {
                    errorMessage = "InputFilter settings differ between channels.";
                    throw new ValidateFailedException( errorMessage );
                }

                if ( m_Channels[1].OutputDomain == OutputDomains.Frequency ) {
                    errorMessage = "Frequency domain output not available on channel 1";
                    throw new ValidateFailedException( errorMessage );
                }

                if ( ( filtB.Shape != Filter.FilterShapes.Off && m_Channels[0].OutputDomain == OutputDomains.Frequency ) ||
                     ( filtA.Shape != Filter.FilterShapes.Off && m_Channels[1].OutputDomain == OutputDomains.Frequency ) ) {
                    errorMessage = "Frequency domain output cannot be selected when the other channel uses a channel filter.";
                    throw new ValidateFailedException( errorMessage );
                }

                if ( m_Channels[0].OutputDomain == OutputDomains.Frequency ) {
                    int blockBits = m_Channels[0].BlockSize / 4;
                    for ( int idx = 0; idx < 7; idx++ ) {
                        if ( ( blockBits & 1 ) == 1 ) {
                            break;
                        }
                        blockBits >>= 1;
                    }
                    if ( blockBits != 1 ) {
                        errorMessage = "Frequency domain blocksize must be 4, 8, 16, 32, 64, 128, 256, or 512";
                        throw new ValidateFailedException( errorMessage );
                    }
                }

                FilterShareModes share = GetChannelFilterShareMode();
                if ( share == FilterShareModes.Alternating
                     || share == FilterShareModes.Independent ) {
                    if ( m_Channels[0].SampleRate != m_Channels[1].SampleRate ) {
                        errorMessage = "Channel filter is shared, but channels have different sample rates.";
                        throw new ValidateFailedException( errorMessage );
                    }
                    double maxIndependentSampleRate =
                        ( share == FilterShareModes.Alternating ? 0.5 : 0.25 ) * m_adcSampleRate;
                    if ( m_Channels[0].SampleRate > maxIndependentSampleRate
                         && m_DigitalInput == DigitalInputs.Adc ) {
                        errorMessage = "Sample rate too high for independent channel filters.";
                        throw new ValidateFailedException( errorMessage );
                    }
                    int maximumTaps = ( share == FilterShareModes.Alternating ) ? 128 : 64;
                    filtA = m_Channels[0].ChannelFilter;
                    filtB = m_Channels[1].ChannelFilter;
                    if ( ( filtA.Shape != Filter.FilterShapes.Shared && filtA.TapCount > maximumTaps )
                         || ( filtB.Shape != Filter.FilterShapes.Shared && filtB.TapCount > maximumTaps ) ) {
                        errorMessage = "Channel filter tap count exceeds maximum for a shared mode.";
                        throw new ValidateFailedException( errorMessage );
                    }
                }
            } else if ( m_MaxBandwidthMode ) {
                m_MaxBandwidthMode = false;
                m_Channels[0].NeedApply |= ApplyMasks.ApplyAll;
                m_Channels[1].NeedApply |= ApplyMasks.ApplyAll;
            }
            m_NeedApply &= ~ApplyMasks.NotValidated;
            m_Channels[0].NeedApply &= ~ApplyMasks.NotValidated;
            m_Channels[1].NeedApply &= ~ApplyMasks.NotValidated;
        }

        public override void WriteUserRegister( int index, int value )
        {
            if ( ( index & ~3 ) == 0 ) {
                Reg.RegArrayCarrier[(int)Reg.Carrier.SoftwareReg0 + index].Write32( ActiveDriver, value );
            }
        }

        public override void ResetDefaultRegValues()
        {
        }

        public override void InitializeHardware()
        {
            Reg.Control2.Field( Control2BF.SPIClockSpeedDivider ).Write( 8 );

            TryInitializeClocksToFrontPanel();

            Reset( true );
            Ref10PhaseDetectVolts = REF10_PHASE_DETECT_VOLTS;
            AdcClockShift = 0.0;
            Apply( true );
            InitializeSyncRef10();

            // flush decimators, stop strobegen, and clear marks
            Stop();

            // enable outputs
            int da3 = Reg.Dma3Control4.Offset;
            RegDriver.RegWrite( da3, 2 );
            int da2 = Reg.Dma2Control4.Offset;
            RegDriver.RegWrite( da2, 2 );

            // reset DRAM as this is no longer done by IOcarrier
            Reg.DramConfig4.Field( DramConfig4BF.init ).Write( 1 );
            HiPerfTimer.BusyWait( 4.0E-4 );
            Reg.DramConfig4.Field( DramConfig4BF.init ).Write( 0 );
            HiPerfTimer.BusyWait( 8.0E-4 );

            // Enable events that the FPGA will generate
            CoreEvents.EnableSubscribedEvents();
        }
        #region ReceiverSubmodule_Private_Section

        /// <summary>
        /// Iterates through all available reference 10 slot combinations, find the one that puts phase detector in its
        /// linear range and is closest to the center of that range.
        /// </summary>
        private void DiscoverRef10PhaseDetectVolts()
        {
            const int nSlots = 40;
            double[] dRef10Readings = new double[nSlots + 1];
            double ret1, ret2;
            string retString;
            // Too short a capture causes inaccurate voltage measurements that are not stable across all valid reference values.
            const int numDacSamples = 800;

            Reg.SyncConfig.Field( SyncConfigBF.ABusOutSel ).Write( (int)Receiver.ReceiverCarrierABusNode.PhaseDetect );

            for ( int nSlot = 0; nSlot < nSlots; ++nSlot ) {
                Reg.SyncConfig.Field( SyncConfigBF.Ref10Select ).Write( (int)nSlot );

                double[] returnValue = ABus.ReadABusNode( Receiver.ReceiverCarrierABusNode.PhaseDetect,
                    numDacSamples, 100, 2, out ret1, out ret2, out retString );
                dRef10Readings[nSlot] = returnValue[1];
            }
            dRef10Readings[nSlots] = dRef10Readings[0];

            // Skip the leading readings above the target, then find the first crossing of the target.
            int index = 0;
            while ( dRef10Readings[index] > REF10_PHASE_DETECT_VOLTS && index < nSlots ) {
                ++index;
            }
            while ( dRef10Readings[index] < REF10_PHASE_DETECT_VOLTS && index < nSlots ) {
                ++index;
            }

            // find which delta is larger then pick the closer point.
            double error1 = dRef10Readings[index] - REF10_PHASE_DETECT_VOLTS;
            double error2 = REF10_PHASE_DETECT_VOLTS - dRef10Readings[index - 1];
            if ( error1 > error2 ) {
                --index;
            }

            index = index % nSlots;
            Reg.SyncConfig.Field( SyncConfigBF.ABusOutSel ).Write( (int)Receiver.ReceiverCarrierABusNode.DownconvAdcDac );
            Reg.SyncConfig.Field( SyncConfigBF.Ref10Select ).Write( (int)index );
            Ref10PhaseDetectVolts = dRef10Readings[index];
        }

        private static int CalcTrigThreshold( DigitizerChannel chan )
        {
            int trigEdge = (int)chan.TriggerSlope == 0 ? -1 : 0;

            int paramA = (int)Math.Ceiling( 32768 * ( chan.TriggerLevel + trigEdge * chan.TriggerHysteresis ) );
            int paramB = (int)Math.Floor( 32768 * ( chan.TriggerLevel + ( trigEdge + 1 ) * chan.TriggerHysteresis ) );
            return ( ( paramA & 0xffff ) | ( ( paramB & 0xffff ) << 16 ) );
        }

        /// <summary>
        /// The decimator will sometimes come out of reset in an overload (range error) condition.
        /// This method clears this state and performs a third measurement to see if the input waveform
        /// can really be supported.  In testing, it was found that the decimator performs more dynamic
        /// range detection than necessary because there are some states that can be excited by an
        /// overload; after clearing the state, the algorithm arrives in the correct range.
        /// </summary>
        /// <param name="mode"></param>
        /// <param name="scale"></param>
        // ReSharper disable once ParameterTooLong
        private void ClearDecimatorOverload( Reg32T<ModeBF> mode, RegSetIQ scale )
        {
            int saveMode = mode.Value;
            mode.Field( ModeBF.DecimationOctaves ).Value = 1;
            mode.Field( ModeBF.Mult1Select ).Value = 1;
            int saveScaleI = scale.I.Value;
            int saveScaleQ = scale.Q.Value;
            scale.I.Value = 0;
            scale.Q.Value = 0;
            scale.Apply( ActiveDriver, false );
            mode.Apply( ActiveDriver, true );
            mode.Value = saveMode;
            scale.I.Value = saveScaleI;
            scale.Q.Value = saveScaleQ;
        }

        internal static uint DoubleToUInt( double doubleValue, double scaleFactor, uint maxValue )
        {
            doubleValue = doubleValue * scaleFactor;

            if ( doubleValue >= maxValue ) {
                return maxValue;
            } else if ( doubleValue <= 0 ) {
                return 0;
            } else {
                return (uint)( doubleValue + 0.5 );
            }
        }

        /// <summary>
        /// The shift mode parameter tell which standard configuration the filter is set to, as well as how
        /// many outputs the caller wants sharing the filter
        /// </summary>
        /// <returns></returns>
        internal FilterShareModes GetChannelFilterShareMode()
        {
            int cnt = 0;
            Filter ch0Filt = m_Channels[0].ChannelFilter;
            Filter ch1Filt = m_Channels[1].ChannelFilter;

            if ( m_Channels[0].InputDataSelect != DataSelection.Off ) {
                if ( ch0Filt.Shape == Filter.FilterShapes.Shared ) {
                    cnt++;
                } else if ( ch0Filt.Shape != Filter.FilterShapes.Off ) {
                    cnt += 3;
                }
            }
            if ( m_Channels[1].InputDataSelect != DataSelection.Off ) {
                if ( ch1Filt.Shape == Filter.FilterShapes.Shared ) {
                    cnt++;
                } else if ( ch1Filt.Shape != Filter.FilterShapes.Off ) {
                    cnt += 5;
                }
            }
            if ( cnt < 3 ) {
                return FilterShareModes.None;
            }
            if ( cnt == 3 ) {
                return FilterShareModes.ChannelA;
            }
            if ( cnt == 5 ) {
                return FilterShareModes.ChannelB;
            }
            if ( cnt == 8 && !Filter.Equals( ch0Filt, ch1Filt ) ) {
                return FilterShareModes.Independent;
            }
            return FilterShareModes.Alternating;
        }

        private void InputSwitchSetup( out int aOut, out int bOut )
        {
            int[] inputSwitch =
            {
                0, 0, 4,
                0, 1, 4,
                1, 1, 4,
                0, 0, 4,
                1, 0, 2,
                2, 0, 1,
                1, 1, 2,
                0, 0, 1,
                0, 0, 2,
                0, 1, 2,
                3, 1, 1,
                0, 0, 2,
                0, 0, 1,
                0, 1, 1,
                0, 0, 1,
                0, 0, 1
            };
            DigitizerChannel[] chan = m_Channels;
            int val = 12 * (int)chan[1].InputDataSelect + 3 * (int)chan[0].InputDataSelect;

            aOut = inputSwitch[val + 1];
            bOut = inputSwitch[val + 2];
            if ( m_MaxBandwidthMode ) {
                bOut = 4;       // DISABLED
            }
        }

        internal static bool MeasBlockTrigger( SyncConnections syncConn, TriggerSources trigSource )
        {
            return ( trigSource >= TriggerSources.Fifo || trigSource == TriggerSources.Auto && syncConn == SyncConnections.None );
        }

        internal int[] ReadTagData( int channelIndex )
        {
            RegFeldspar.RefreshFeldsparStatusRegs();
            return new[] {
                0,
                Reg.AdcTrigAlign.Read(),
                Reg.TrigTime0.Read(),
                Reg.TrigTime1.Read(),
                Reg.Meas0SampCount.Read(),
                Reg.Meas1SampCount.Read(),
                Reg.MagTrigDelay.Read(),
                RegFeldsparStatus.Db.Value,
                RegFeldsparStatus.Tb.Value,
                RegFeldsparStatus.Da.Value,
                RegFeldsparStatus.Ta.Value,
                0,
                RegFeldsparStatus.InputFilter.Value,
                RegFeldsparStatus.OutputFilter.Value,
                0,
                0
            };
        }

        internal int[] ReadTagData( int channelIndex, CaptureMemorySegment segment )
        {
            if ( channelIndex == 0 ) {
                Reg.Cap0RdCtrl.Field( CapRdCtrlBF.TagRdMask ).Value = (int)segment.TagLogSize;
                Reg.Cap0RdAddr.Field( CapRdAddrBF.Tag ).Value = 1;
                Reg.Cap0RdAddr.Field( CapRdAddrBF.RdAddr ).Value = (int)segment.TagAddress;
                Reg.Cap0RdCtrl.Apply( true );
                Reg.Cap0RdAddr.Apply( true );
                Reg.Command.Field( CommandBF_Digitizer.Cap0StartXfer ).Write( ActiveDriver, 1 );
            } else {
                Reg.Cap1RdCtrl.Field( CapRdCtrlBF.TagRdMask ).Value = (int)segment.TagLogSize;
                Reg.Cap1RdAddr.Field( CapRdAddrBF.Tag ).Value = 1;
                Reg.Cap1RdAddr.Field( CapRdAddrBF.RdAddr ).Value = (int)segment.TagAddress;
                Reg.Cap1RdCtrl.Apply( true );
                Reg.Cap1RdAddr.Apply( true );
                Reg.Command.Field( CommandBF_Digitizer.Cap1StartXfer ).Write( ActiveDriver, 1 );
            }

            AddressSpace outputFifo = ( channelIndex == 0 ) ? AddressSpace.Cap0Output : AddressSpace.Cap1Output;
            int length = 1 << ( (int)segment.TagLogSize + 1 );
            int[] iVal = new int[length];
            RegDriver.ReadFifo( outputFifo, 0, length, iVal );
            return iVal;
        }

        private void SaveCaptureSettings()
        {
            // record capture setup
            CaptureSettings setup = m_captureSettings;
            setup.MultiCaptureMode = m_MultiCaptureMode;
            setup.SyncConnection = m_SyncConnection;
            setup.InFilterDecimation = RegFeldspar.FilterMode1.Field( FilterMode1BF.Decimate ).Value;

            for ( int i = 0; i < 2; i++ ) {
                DigitizerChannel chan = m_Channels[i];
                ChannelCaptureSettings chanSetup = setup.Channel[i];

                chanSetup.InputDataSelect = chan.InputDataSelect;
                chanSetup.InputSampleRate = chan.InputSampleRate;
                chanSetup.Pack = chan.Pack;
                chanSetup.CaptureOffset = chan.CaptureOffset;
                chanSetup.CaptureBlockIndex = chan.CaptureBlockIndex;
                chanSetup.SampleRate = chan.SampleRate;
                chanSetup.ScaleFactor = chan.AccumScaleFactor;
                chanSetup.Size = chan.CaptureSize;
                chanSetup.TriggerSource = chan.TriggerSource;
                chanSetup.TriggerDelay = chan.TriggerDelay;
                chanSetup.BlockSize = chan.BlockSize;
                chanSetup.OutputDataType = chan.OutputDataType;
                chanSetup.DataSampleSize = chan.DataSampleSize;
                chanSetup.OutputDomain = chan.OutputDomain;
                chanSetup.FilterShape = chan.ChannelFilter.Shape;
                chanSetup.FftWindow = chan.FftWindow;
                chanSetup.OffsetFrequency = chan.OffsetFrequency;
                chanSetup.TrigDelayAdjust = chan.TrigDelayAdjust;

            }
            setup.Channel[0].OutFilterDecimation = RegFeldspar.FilterMode2.Field( FilterMode2BF.DecimationA ).Value;
            setup.Channel[1].OutFilterDecimation = RegFeldspar.FilterMode2.Field( FilterMode2BF.DecimationB ).Value;
        }

        private void SetAntiAliasFilter( ref ApplyMasks needApply )
        {
            const double channelResamplerBwThreshold = 10.0 / 9.0;
            double maxSpectralEdge = Double.MinValue;
            double minSpectralEdge = Double.MaxValue;
            double maxHalfWidth = 0;
            bool anyReal = false;
            bool anyDecimator = false;
            bool anyResampler = false;

            for ( int ch = 0; ch < 2; ch++ ) {
                DigitizerChannel chan = m_Channels[ch];
                if ( !chan.IsEnabled )
                    continue;

                anyReal |= ( chan.InputDataSelect != DataSelection.Complex );
                double bandwidth = 1.0 / chan.ResampleRatio / ( 1 << chan.Decimations );
                double span = ( chan.OffsetFrequency + IfCenterFrequency ) / chan.InputSampleRate;

                maxSpectralEdge = Math.Max( maxSpectralEdge, span + bandwidth / 2 );
                minSpectralEdge = Math.Min( minSpectralEdge, span - bandwidth / 2 );
                maxHalfWidth = Math.Max( maxHalfWidth, bandwidth );
                if ( chan.Decimations == 0 && chan.ResampleRatio > channelResamplerBwThreshold ) {
                    anyResampler = true;
                    anyDecimator |= ( span != 0 );
                }

                ( ch == 0 ? RegFeldspar.ModeA : RegFeldspar.ModeB ).Field( ModeBF.ResamplerBW ).Value =
                    chan.Decimations == 0 ? 0 : 1;
            }

            if ( anyResampler ) {
                if ( ( maxSpectralEdge - minSpectralEdge - maxHalfWidth ) < 0.01 && !( anyReal & anyDecimator ) ) {
                    // if the LO frequency is unambiguous, use it to reduce the computational demand of the filter
                    maxSpectralEdge -= Math.Floor( maxSpectralEdge );
                    minSpectralEdge -= Math.Floor( minSpectralEdge );
                } else {
                    // otherwise match any decimator shift with a shift of 0.25 < f < 0.75 in the Resampler FFT to avoid aliasing
                    maxSpectralEdge = 0;
                    minSpectralEdge = 0;
                    for ( int ch = 0; ch < 2; ch++ ) {
                        DigitizerChannel chan = m_Channels[ch];
                        if ( chan.IsEnabled && chan.Decimations == 0 && chan.ResampleRatio > channelResamplerBwThreshold ) {
                            ( ch == 0 ? RegFeldspar.ModeA : RegFeldspar.ModeB ).Field( ModeBF.ResamplerBW ).Value = 1;
                        }
                    }
                }
            } else {
                maxSpectralEdge = 0;
                minSpectralEdge = 0;
            }
            if ( maxSpectralEdge != m_aafUpper || minSpectralEdge != m_aafLower ) {
                m_aafUpper = maxSpectralEdge;
                m_aafLower = minSpectralEdge;
                needApply |= ApplyMasks.ApplyCalFilter;
            }
        }

        private void SetCalFilter( Filter filt, double lower, double upper, out int delay, out int scale )
        {
            int sizeDouble = 2 * m_H.Length; // complex
            delay = m_H.Length / 2;
            scale = 0x200000;

            if ( this.DownConverter != null ) {
                if ( CalFilterTaps != m_H.Length || 2 * CalFilterTaps != m_aCoef.Length ) {
                    sizeDouble = 2 * CalFilterTaps; // complex
                    m_H = new Complex[CalFilterTaps];
                    m_HZeroPad = new Complex[sizeDouble];
                    m_aCoef = new Complex[sizeDouble];
                    m_bCoef = new Complex[sizeDouble];
                    m_userCoef = new Complex[sizeDouble];
                    m_iCoef = new int[sizeDouble * 2];
                }
                GetFilterCoefficientsCal( out delay );
            } else {
                GetFilterCoefficientsDefault( out delay );
            }

            if ( filt.Shape != Filter.FilterShapes.Off && filt.Shape != Filter.FilterShapes.Shared ) {
                delay += (int)filt.Delay;
                filt.m_OverSample = 1;
                filt.TapCount = m_H.Length;
                filt.GenerateCoefficients();
                filt.GetResponse( m_userCoef );

                for ( int i = 0; i < sizeDouble; i++ ) {
                    m_aCoef[i] *= m_userCoef[i];
                    m_bCoef[i] *= m_userCoef[i];
                }
            }

            if ( lower != upper ) {
                double[] sinc = { 0.5, 0.42311119056515099, 0.3489217101480272, 0.27986668080667203, 0.21789296130761791, 0.16430741492843125,
                     0.11971562830056575, 0.084052384355335997, 0.056689381170477347, 0.036594192132391071, 0.022509299178760332, 0.01312154043017501,
                     0.007199251495464374, 0.0036844224893316521, 0.0017376690082521355, 0.00074242479188885789, 0.00028007933328548176, 8.9426449683133531e-005,
                     2.2287982030005999e-005, 3.6161809159949921e-006 };

                int N2Wave = sizeDouble;
                int NWave = N2Wave - 1;  // This maintains a working mask for calculation with "&" operations
                int rStop = (int)Math.Round( ( upper * N2Wave ) ) & NWave;    // Top of falling edge,   in samples
                int rStart = (int)Math.Round( ( lower * N2Wave ) ) & NWave;   // Top of rising edge in samples

                for ( int n = 0; n < N2Wave; n++ ) {
                    int r2 = n - rStop;
                    r2 &= NWave;
                    int r1 = n - rStart;
                    r1 &= NWave;
                    double window = ( ( r2 < r1 ) ? 0.0 : 1.0 );
                    // taper on both sides of each edge, wrapping around the end of the buffer
                    if ( r1 < 20 ) {
                        window -= sinc[r1];
                    }
                    if ( r2 < 20 ) {
                        window += sinc[r2];
                    }
                    if ( r1 > N2Wave - 20 ) {
                        window += sinc[N2Wave - r1];
                    }
                    if ( r2 > N2Wave - 20 ) {
                        window -= sinc[N2Wave - r2];
                    }
                    m_aCoef[n] *= window;
                    m_bCoef[n] *= window;

                }
            }

            bool aClipped;
            double aMax;
            Feldspar.ConvertFilterCoefToInt( m_aCoef, m_iCoef, out aClipped, out aMax );
            Feldspar.Filter1ACoefficients = m_iCoef;

            bool bClipped;
            double bMax;
            Feldspar.ConvertFilterCoefToInt( m_bCoef, m_iCoef, out bClipped, out bMax );
            Feldspar.Filter1BCoefficients = m_iCoef;

            if ( aClipped || bClipped ) {
                // if either filter happens to have a pass band higher than two
                // then both filters must be scaled down to have a pass band of 2.

                scale = SafeScaleAB( Math.Max( aMax, bMax ) );

                //dump Ha complex FIR filter
                Feldspar.ConvertFilterCoefToInt( m_aCoef, m_iCoef, out aClipped );
                Feldspar.Filter1ACoefficients = m_iCoef;

                //dump Hb complex FIR filter
                Feldspar.ConvertFilterCoefToInt( m_bCoef, m_iCoef, out bClipped );
                Feldspar.Filter1BCoefficients = m_iCoef;
            }
        }

        // ReSharper disable once ParameterTooLong
        private void SetChannelFilter( FilterShareModes filterShareMode, ref bool clearMarks )
        {
            RegFeldspar.FilterMode2.Field( FilterMode2BF.Function ).Value = 0;
            RegFeldspar.FilterMode2.Field( FilterMode2BF.DecimationA ).Value = 0;
            RegFeldspar.FilterMode2.Field( FilterMode2BF.DecimationB ).Value = 0;
            Reg.FeldsparMarkDelayA.Field( FeldsparMarkDelayBF.OutMarkDelay ).Value = 0;
            Reg.FeldsparMarkDelayB.Field( FeldsparMarkDelayBF.OutMarkDelay ).Value = 0;

            if ( filterShareMode != FilterShareModes.None ) {
                int chIndex = (filterShareMode == FilterShareModes.ChannelB) ? 1
                    : (filterShareMode == FilterShareModes.ChannelA) ? 0 :
                      m_Channels[0].ChannelFilter.Shape == Filter.FilterShapes.Shared ? 1 : 0;
                Filter chFilt = m_Channels[chIndex].ChannelFilter;

                bool is1DFftWindow = chFilt.Shape == Filter.FilterShapes.FFTFlatTop
                                     || chFilt.Shape == Filter.FilterShapes.FFTGaussTop
                                     || chFilt.Shape == Filter.FilterShapes.FFTUniform
                                     || chFilt.Shape == Filter.FilterShapes.FFTHanning;

                if ( chFilt.Shape != Filter.FilterShapes.Off ) {
                    clearMarks |= RegFeldspar.FilterMode2.Field( FilterMode2BF.Function ).Value == 0;
                    RegFeldspar.FilterMode2.Field( FilterMode2BF.Function ).Value = is1DFftWindow ? 2 : 1;
                    RegFeldspar.FilterMode2.Field( FilterMode2BF.FastUpdate ).Value = 1;
                    RegFeldspar.FilterMode2.Field( FilterMode2BF.SW2 ).Value = (int)filterShareMode;

                    int decimation = 1;
                    if ( filterShareMode == FilterShareModes.Independent ) {
                        decimation *= 2;
                    }
                    RegFeldspar.FilterMode2.Field( FilterMode2BF.DecimationA ).Value = decimation - 1;
                    RegFeldspar.FilterMode2.Field( FilterMode2BF.DecimationB ).Value = decimation - 1;

                    chFilt.m_OverSample = 1;
                    chFilt.ShareMode = filterShareMode;
                    chFilt.GenerateCoefficients();
                    RegFeldspar.FilterMode2.Field( FilterMode2BF.Mode ).Value = (int)chFilt.Mode;

                    int tapCount = chFilt.TapCount;
                    int tapLog = 0;
                    for ( ; tapLog < 7; tapLog++ ) {
                        if ( ( 1 << ( tapLog + 1 ) ) >= tapCount ) {
                            break;
                        }
                    }
                    if ( filterShareMode == FilterShareModes.Alternating ) {
                        tapLog++;
                    }
                    int paddedTaps = 1 << ( tapLog + 1 );
                    clearMarks |= tapLog > RegFeldspar.FilterMode2.Field( FilterMode2BF.TapCount ).Value;
                    RegFeldspar.FilterMode2.Field( FilterMode2BF.TapCount ).Value = tapLog;

                    int coefLength = 2 * ( ( chFilt.Mode == Filter.FilterModes.Real || chFilt.Mode == Filter.FilterModes.DualReal )
                        ? paddedTaps + 1 : paddedTaps * 2 );
                    int[] coefA = new int[coefLength];
                    int[] coefB = new int[coefLength];
                    Array.Copy( chFilt.m_A, coefA, coefLength );
                    Array.Copy( chFilt.m_B, coefB, coefLength );
                    Feldspar.Filter2ACoefficients = coefA;
                    Feldspar.Filter2BCoefficients = coefB;

                    Filter filtA = m_Channels[0].ChannelFilter;
                    Filter filtB = m_Channels[1].ChannelFilter;
                    double delayA = ( filtA.Shape == Filter.FilterShapes.Off
                                      || filtA.Shape == Filter.FilterShapes.FFTFlatTop
                                      || filtA.Shape == Filter.FilterShapes.FFTGaussTop
                                      || filtA.Shape == Filter.FilterShapes.FFTUniform
                                      || filtA.Shape == Filter.FilterShapes.FFTHanning ) ? 0.0 : filtA.Delay;
                    double delayB = ( filtB.Shape == Filter.FilterShapes.Off
                                      || filtB.Shape == Filter.FilterShapes.FFTFlatTop
                                      || filtB.Shape == Filter.FilterShapes.FFTGaussTop
                                      || filtB.Shape == Filter.FilterShapes.FFTUniform
                                      || filtB.Shape == Filter.FilterShapes.FFTHanning ) ? 0.0 : filtB.Delay;

                    double markDelay = filtA.Shape == Filter.FilterShapes.Off ? 0.0 :
                        filtA.Shape == Filter.FilterShapes.Shared ? delayB : delayA;
                    Reg.FeldsparMarkDelayA.Field( FeldsparMarkDelayBF.OutMarkDelay ).Value = (int)( markDelay / decimation );
                    markDelay = filtB.Shape == Filter.FilterShapes.Off ? 0.0 :
                        filtB.Shape == Filter.FilterShapes.Shared ? filtA.Delay : filtB.Delay;
                    Reg.FeldsparMarkDelayB.Field( FeldsparMarkDelayBF.OutMarkDelay ).Value = (int)( markDelay / decimation );
                }
            }
        }

        // ReSharper disable once RedundantAssignment
        // ReSharper disable once FunctionComplexityOverflow
        // ReSharper disable once TooManyArguments
        private void SetFastCapRegisters( int triggerDelay, int accumulate, int histEnable, bool sequential )
        {
            DigitizerChannel chan = m_Channels[0];

            int capLength = chan.AppliedCaptureSize - 1;
            Reg.FastCapLen.Value = capLength;

            int capOffset = Math.Min( triggerDelay / chan.Pack, 0 );
            chan.CaptureOffset = capOffset;
            Reg.FastCapOffset.Value = capOffset;

            Reg.FastCapCtrl.Field( FastCapCtrlBF.OutputHoldoff ).Value = chan.AutoDataOutput ? 0 : 1;
            Reg.FastCapCtrl.Field( FastCapCtrlBF.Pack ).Value =
                ( m_Channels[0].OutputDataType == DataTypes.MagnitudeSquared || ( chan.OutputDomain == OutputDomains.Frequency && UseChannelAFDPMag ) ) ? 1 : 0;

            int mode;
            int readClear;
            int orMask;

            if ( histEnable == 0 ) {
                mode = chan.FifoMode ? (int)CapMode.Fifo : (int)CapMode.Single;
                readClear = 0;
                orMask = accumulate;
            } else {
                mode = sequential ? (int)CapMode.Sequential : (int)CapMode.Histogram;
                readClear = 1;
                orMask = 0;
            }
            Reg.FastCapCtrl.Field( FastCapCtrlBF.Mode ).Value = mode;
            Reg.FastCapCtrl.Field( FastCapCtrlBF.ReadClr ).Value = readClear;
            Reg.FastCapCtrl.Field( FastCapCtrlBF.OrMask ).Value = orMask;
            Reg.FastCapCtrl.Field( FastCapCtrlBF.DblBuf ).Value =
                (chan.ContinuousMode && capLength < CALFILTER_MAXTAPS && capOffset >= 0) ? 0 : 0;
        }

        private void SetFeldsparChannel( DigitizerChannel chan, int channelIndex )
        {
            Reg32T<ModeBF> mode;
            RegSetCFM cfm;
            Reg32 threshold0, threshold1;
            if ( channelIndex == 0 ) {
                mode = RegFeldspar.ModeA;
                cfm = RegFeldspar.LO1A;
                threshold0 = RegFeldspar.MagThresholdA_0;
                threshold1 = RegFeldspar.MagThresholdA_1;
            } else {
                mode = RegFeldspar.ModeB;
                cfm = RegFeldspar.LO1B;
                threshold0 = RegFeldspar.MagThresholdB_0;
                threshold1 = RegFeldspar.MagThresholdB_1;
            }

            if ( ( chan.NeedApply & ApplyMasks.ApplyDecimator ) != 0 ) {
                mode.Field( ModeBF.DecimationOctaves ).Value = chan.Decimations;
            }

            if ( ( chan.NeedApply & ApplyMasks.ApplyResampler ) != 0 || PropertyChangePending( PropertyChanged.IfCenterFrequency )) {
                mode.Field( ModeBF.ResamplerMode ).Value = 1; // 1 = CFM
                Feldspar.SetResamplerRatio( chan.ResampleRatio, channelIndex );

                double loFreq = ( chan.OffsetFrequency + IfCenterFrequency ) / chan.InputSampleRate;
                loFreq -= Math.Floor( loFreq );

                int crs;
                int fin;
                int mod;
                if ( loFreq == 0 ) {
                    mode.Field( ModeBF.Mult1Select ).Value = 2; // Disable CFM1
                    crs = 0;
                    fin = 0;
                    mod = 0;
                } else {
                    mode.Field( ModeBF.Mult1Select ).Value = 0; // 0 = CFM mode
                    double loFineFrequency = ( 1.0 - loFreq ) * ( 1 << 24 );
                    Feldspar.CalculateCFM( loFineFrequency, out crs, out fin, out mod );
                }
                cfm.Coarse.Value = crs;
                cfm.Fine.Value = fin;
                cfm.Modulus.Value = mod;
            }
            if ( ( chan.NeedApply & ApplyMasks.ApplyFeldsparRegisters ) != 0 ) {
                mode.Field( ModeBF.OutputType ).Value = (chan.OutputDomain == OutputDomains.Frequency) ? (int)DataTypes.Complex :
                    (int)chan.OutputDataType & 0x3;

                if ( m_MaxBandwidthMode ) {
                    RegFeldspar.ModeA.Field( ModeBF.OutputType ).Value = (int)DataTypes.Complex;
                }
            }
            // OK, thresholds are constructed carefully to make sure that the final threshold corresponds or slightly
            // over-estimates the anticipated trigger level.  This is ensured in the Validate() function by choosing
            // a good value for the hysteresis setting.  They are also sometimes used to suppress measurement of
            // LOs in higher frequency bands; this is done implicitly by the calibration procedure.
            if ( ( chan.NeedApply & ApplyMasks.ApplyMagTrigLevel ) != 0 ) {
                if ( chan.TriggerSource == TriggerSources.Magnitude ) {
                    if ( (int)chan.TriggerSlope == 0 ) {
                        if ( m_MaxBandwidthMode ) {
                            RegFeldspar.MagThresholdA_1.Value = (int)DoubleToUInt( chan.TriggerLevel, 1 << 23, 0xffffff );
                            RegFeldspar.MagThresholdA_0.Value = (int)DoubleToUInt( chan.TriggerLevel -
                                                                          chan.TriggerHysteresis, 1 << 23, 0xfffffe ) + 1;
                        } else {
                            threshold1.Value = (int)DoubleToUInt( chan.TriggerLevel, 1 << 23, 0xffffff );
                            threshold0.Value = (int)DoubleToUInt( chan.TriggerLevel -
                                                     chan.TriggerHysteresis, 1 << 23, 0xfffffe ) + 1;
                        }
                    } else {
                        if ( m_MaxBandwidthMode ) {
                            RegFeldspar.MagThresholdA_1.Value = (int)DoubleToUInt( chan.TriggerLevel + chan.TriggerHysteresis,
                                                                          1 << 23, 0xffffff );
                            RegFeldspar.MagThresholdA_0.Value = (int)DoubleToUInt( chan.TriggerLevel,
                                                                          1 << 23, 0xfffffe ) + 1;
                        } else {
                            threshold1.Value = (int)DoubleToUInt( chan.TriggerLevel +
                                                     chan.TriggerHysteresis, 1 << 23, 0xffffff );
                            threshold0.Value = (int)DoubleToUInt( chan.TriggerLevel, 1 << 23, 0xfffffe ) + 1;
                        }
                    }
                } else {
                    // this is how measblocks decide not to trigger on noise
                    threshold1.Value = 0;
                    threshold0.Value = 16777215;
                }
            }
        }

        // ReSharper disable once TooManyArguments
        private void SetCapRegisters( int chanIdx, DigitizerChannel chan, int triggerDelay, int accumulate, int histEnable, bool sequential, int numDramCaptureChannels, bool multiCaptureMode, CaptureMemorySegment segment )
        {
            int captureSizeInWords = 0;
            int readMask = 0;
            int orMask;
            int clearOnRead;
            int outputOffset;
            int outputLength;
            int logCaptureSize;
            int dataPack;
            int tagLogSize = 0;
            int capAddr;
            int captureMode;
            int tagAddr = 0;

            int captureOffset = Math.Min( triggerDelay / chan.Pack, 0 );

            if ( chanIdx == 0 && UseChannelAFDPMag ) {
                dataPack = 1;
            } else {
                dataPack = chan.OutputDataType == DataTypes.MagnitudeSquared ? 1 : 0;
            }

            if ( histEnable == 0 ) {
                captureMode = chan.FifoMode ? (int)CapMode.Fifo : (int)CapMode.Single;
                clearOnRead = 0;
                orMask = accumulate;
            } else {
                captureMode = sequential ? (int)CapMode.Sequential : (int)CapMode.Histogram;
                clearOnRead = 1;
                orMask = 0;
            }

            if ( multiCaptureMode ) {
                if ( segment == null ) {
                    return;
                }
                int capLengthLog = (int)segment.LogSize;
                outputOffset = 0;
                outputLength = 0;
                logCaptureSize = capLengthLog;
                tagLogSize = (int)segment.TagLogSize;
                capAddr = (int)segment.Address;
                tagAddr = (int)segment.TagAddress;
            } else {
                captureSizeInWords = chan.AppliedCaptureSize - 1;
                outputLength = chan.AutoDataOutput ? 1 : 0;
                outputOffset = 1;
                logCaptureSize = readMask = 29 - numDramCaptureChannels + 1;
                capAddr = chanIdx * ( numDramCaptureChannels - 1 ) * m_memorySizeMBytes * CALFILTER_MAXTAPS * 64;
            }

            chan.CaptureOffset = captureOffset;
            chan.CaptureBlockIndex = chanIdx;

            if ( chanIdx == 0 ) {
                // Capture Unit 0.
                Reg.Cap0RdCtrl.Field( CapRdCtrlBF.MultiCapture ).Value = ( multiCaptureMode ? 1 : 0 );
                Reg.Cap0RdCtrl.Field( CapRdCtrlBF.ClearOnRead ).Value = ( clearOnRead );
                Reg.Cap0RdCtrl.Field( CapRdCtrlBF.Offset ).Value = ( outputOffset );
                Reg.Cap0RdCtrl.Field( CapRdCtrlBF.AutoStart ).Value = ( outputLength );

                Reg.Cap0WrCtrl.Field( CapWrCtrlBF.Mode ).Value = ( captureMode );
                Reg.Cap0WrCtrl.Field( CapWrCtrlBF.OrMask ).Value = ( orMask );
                Reg.Cap0WrCtrl.Field( CapWrCtrlBF.WrMask ).Value = ( logCaptureSize );
                Reg.Cap0WrCtrl.Field( CapWrCtrlBF.Packing ).Value = ( dataPack );
                Reg.Cap0WrAddr.Value = ( capAddr );

                if ( multiCaptureMode ) {
                    Reg.Cap0WrCtrl.Field( CapWrCtrlBF.TagWrMask ).Value = ( tagLogSize );
                    Reg.Cap0TagAddr.Value = ( tagAddr );
                } else {
                    Reg.Cap0RdCtrl.Field( CapRdCtrlBF.RdMask ).Value = ( readMask );
                    Reg.Cap0RdAddr.Field( CapRdAddrBF.RdAddr ).Value = ( captureOffset );
                    Reg.Cap0RdLen.Value = ( captureSizeInWords );
                }
            } else {
                // Capture Unit 1.
                Reg.Cap1RdCtrl.Field( CapRdCtrlBF.MultiCapture ).Value = ( multiCaptureMode ? 1 : 0 );
                Reg.Cap1RdCtrl.Field( CapRdCtrlBF.ClearOnRead ).Value = ( clearOnRead );
                Reg.Cap1RdCtrl.Field( CapRdCtrlBF.Offset ).Value = ( outputOffset );
                Reg.Cap1RdCtrl.Field( CapRdCtrlBF.AutoStart ).Value = ( outputLength );

                Reg.Cap1WrCtrl.Field( CapWrCtrlBF.Mode ).Value = ( captureMode );
                Reg.Cap1WrCtrl.Field( CapWrCtrlBF.OrMask ).Value = ( orMask );
                Reg.Cap1WrCtrl.Field( CapWrCtrlBF.WrMask ).Value = ( logCaptureSize );
                Reg.Cap1WrCtrl.Field( CapWrCtrlBF.Packing ).Value = ( dataPack );
                Reg.Cap1WrAddr.Value = ( capAddr );

                if ( multiCaptureMode ) {
                    Reg.Cap1WrCtrl.Field( CapWrCtrlBF.TagWrMask ).Value = ( tagLogSize );
                    Reg.Cap1TagAddr.Value = ( tagAddr );
                } else {
                    Reg.Cap1RdCtrl.Field( CapRdCtrlBF.RdMask ).Value = ( readMask );
                    Reg.Cap1RdAddr.Field( CapRdAddrBF.RdAddr ).Value = ( captureOffset );
                    Reg.Cap1RdLen.Value = ( captureSizeInWords );
                }
            }
        }

        // ReSharper disable once RedundantAssignment
        private void SetMeasRegisters( int chanIndex,
            out int offsetI, out int offsetQ, out int noiseMask, out int triggerDelay, out int accumulate, out int histEnable, out bool sequential )
        {
            Reg32T<MeasCtrlBF> measCtrl;
            Reg32T<MeasBlocksBF> measBlocks;
            Reg32T<MeasHistBF> measHist;
            Reg32T<MeasMagStretchBF> measMagStretch;

            Reg32 measBlockSize;
            Reg32T<MeasPeriodBF> measPeriod;
            Reg32 measHistInc;
            Reg32 measTrigDelay;

            Reg32T<ILPCControlBF> measILPC_Control;

            if ( chanIndex == 0 ) {
                measCtrl = Reg.Meas0Ctrl;
                measBlocks = Reg.Meas0Blocks;
                measHist = Reg.Meas0Hist;
                measMagStretch = Reg.Meas0MagStretch;
                measBlockSize = Reg.Meas0BlockSize;
                measPeriod = Reg.Meas0Period;
                measHistInc = Reg.Meas0HistInc;
                measTrigDelay = Reg.Meas0TrigDelay;
                measILPC_Control = Reg.ILPCControlMeas0;
            } else {
                measCtrl = Reg.Meas1Ctrl;
                measBlocks = Reg.Meas1Blocks;
                measHist = Reg.Meas1Hist;
                measMagStretch = Reg.Meas1MagStretch;
                measBlockSize = Reg.Meas1BlockSize;
                measPeriod = Reg.Meas1Period;
                measHistInc = Reg.Meas1HistInc;
                measTrigDelay = Reg.Meas1TrigDelay;
                measILPC_Control = Reg.ILPCControlMeas1;
            }

            DigitizerChannel chan = m_Channels[chanIndex];
            int packMode = chan.Pack;
            triggerDelay = chan.TriggerDelay + chan.TrigDelayAdjust;

            measCtrl.Field( MeasCtrlBF.TrigArmReq ).Value = chan.TriggerArmRequired ? 1 : 0;
            if ( !MeasBlockTrigger( m_SyncConnection, chan.TriggerSource ) ) {
                measCtrl.Field( MeasCtrlBF.MagTrigMode ).Value = 0; // Mag stretch trigger
                if ( chan.IsEnabled ) {
                    switch ( chan.TriggerSource ) {
                        case TriggerSources.Adc:
                        case TriggerSources.Fifo:
                        case TriggerSources.Schedule:
                        case TriggerSources.External1:
                        case TriggerSources.RFBurst:
                            if ( chan.TriggerLevelStable < 0 ) {
                                Reg.AdcTrigStretch.Field( AdcTrigStretchBF.State ).Value = 1 - (int)chan.TriggerSlope;
                                Reg.AdcTrigStretch.Field( AdcTrigStretchBF.Count ).Value = -chan.TriggerLevelStable;
                            } else {
                                Reg.AdcTrigStretch.Field( AdcTrigStretchBF.State ).Value = (int)chan.TriggerSlope;
                                Reg.AdcTrigStretch.Field( AdcTrigStretchBF.Count ).Value = chan.TriggerLevelStable;
                            }
                            break;
                        default:
                            Reg.AdcTrigStretch.Field( AdcTrigStretchBF.Count ).Value = 0;
                            break;
                    }
                }
            } else if ( chan.TriggerSource == TriggerSources.Auto ) {
                measCtrl.Field( MeasCtrlBF.MagTrigMode ).Value = 3; // Capture immediately but wait for sync out counter value.
            } else {
                measCtrl.Field( MeasCtrlBF.MagTrigMode ).Value = UsingSandboxTrigger() ? 1 : 2;    // MagTrigStretch = 1 or MagTrigNoStretch = 2
                measCtrl.Field( MeasCtrlBF.MagTrigSlope ).Value = (int)chan.TriggerSlope;
                if ( chan.TriggerLevelStable < 0 ) {
                    // For StretchLow we need a negative magnitude stretch of the trigger of
                    // equal magnitude to the digital filter latency.
                    measMagStretch.Field( MeasMagStretchBF.MagStretchState ).Value = 1 - (int)chan.TriggerSlope;
                    measMagStretch.Field( MeasMagStretchBF.MagStretch ).Value = -chan.TriggerLevelStable;
                } else {
                    measMagStretch.Field( MeasMagStretchBF.MagStretchState ).Value = (int)chan.TriggerSlope;
                    measMagStretch.Field( MeasMagStretchBF.MagStretch ).Value = chan.TriggerLevelStable;
                }
            }
            measCtrl.Field( MeasCtrlBF.TrigMode ).Value = (int)chan.TriggerMode;
            measCtrl.Field( MeasCtrlBF.Continuous ).Value = ( chan.ContinuousMode ? 1 : 0 );
            if ( chanIndex == 0 && UseChannelAFDPMag ) {
                measCtrl.Field( MeasCtrlBF.Unsigned ).Value = 1; //USE MAG SQUARED
            } else {
                measCtrl.Field( MeasCtrlBF.Unsigned ).Value = ( chan.OutputDataType == DataTypes.MagnitudeSquared ? 1 : 0 );
            }
            measCtrl.Field( MeasCtrlBF.FreeRun ).Value = ( chan.SyncFreeRun ? 1 : 0 );
            if ( chanIndex == 0 && UseChannelAFDPMag ) {
                measCtrl.Field( MeasCtrlBF.Pack ).Value = 2; //PACK MAG SQUARED
            } else {
                measCtrl.Field( MeasCtrlBF.Pack ).Value = ( chan.OutputDataType == DataTypes.MagnitudeSquared ? 2 : ( packMode == 1 ? 1 : 0 ) );
            }
            if ( chan.OutputDomain == OutputDomains.Frequency ) {
                measCtrl.Field( MeasCtrlBF.PeriodEnable ).Value = 1;
                if ( chanIndex == 0 && UseChannelAFDPMag ) {
                    if ( ( chan.TriggerSource == TriggerSources.Auto || chan.TriggerSource == TriggerSources.Off ) ) {
                        measPeriod.Field( MeasPeriodBF.PeriodMode ).Value = 1;
                    } else {
                        measPeriod.Field( MeasPeriodBF.PeriodMode ).Value = 0;
                    }
                } else {
                    measPeriod.Field( MeasPeriodBF.PeriodMode ).Value = 1;
                }
                measPeriod.Field( MeasPeriodBF.MeasPeriod ).Value = chan.BlockSize - 1;
            } else if ( chan.TriggerPeriod <= 1 ) {
                measCtrl.Field( MeasCtrlBF.PeriodEnable ).Value = 0;
                measPeriod.Field( MeasPeriodBF.PeriodMode ).Value = 0;
            } else {
                measPeriod.Field( MeasPeriodBF.PeriodMode ).Value = 0;
                measPeriod.Field( MeasPeriodBF.MeasPeriod ).Value = chan.TriggerPeriod - 1;
                measCtrl.Field( MeasCtrlBF.PeriodEnable ).Value = 1;
            }

            offsetI = 0;
            offsetQ = 0;
            sequential = false;
            accumulate = 0;
            histEnable = 0;

            int iShift = 16;
            int qShift = 16;

            chan.AccumScaleFactor = 1;

            if ( chan.Accumulation.Mode == AccumulationModes.Power ) {
                iShift = 0;
                qShift = 0;
            } else if ( chan.Accumulation.Mode == AccumulationModes.VectorAverage ) {
                accumulate = 1;
                int temp = chan.BlocksPerCapture;
                int exponentOut;
                double av;
                Utility.FractionExponent( 1.0 / temp, out av, out exponentOut );
                chan.AccumScaleFactor = av * 2; /* remove loss of 1-bit */
                int cr = 1 - exponentOut;
                iShift = 16 - cr;
                qShift = 16 - cr;
            } else if ( chan.Accumulation.Mode == AccumulationModes.Histogram ) {
                Accumulation acc = chan.Accumulation;
                accumulate = 1;
                histEnable = 1;

                int hitI = acc.HistogramISize;
                int hitQ = acc.HistogramQSize;
                int hitCount = acc.m_HistogramCounterSize;

                sequential = hitCount > 5;
                iShift = 16 + acc.HistogramIGain;
                qShift = 16 + acc.HistogramQGain;

                measHist.Field( MeasHistBF.BitsI ).Value = hitI;
                measHist.Field( MeasHistBF.BitsQ ).Value = hitQ;
                measHist.Field( MeasHistBF.BitsCnt ).Value = hitCount;
                measHist.Field( MeasHistBF.PosI ).Value = hitI == 0 ? 0 : hitCount;
                measHist.Field( MeasHistBF.PosQ ).Value = hitQ == 0 ? 0 : hitI + hitCount;
                measHist.Field( MeasHistBF.Mode ).Value = acc.HistogramOutOfRange ? 1 : 0;
                measHistInc.Value = 1;

                if ( chan.OutputDataType == DataTypes.MagnitudeSquared && chan.OutputDomain != OutputDomains.Frequency ) {
                    offsetI = -(int)Math.Round( acc.m_HistogramIOffset * ( 1 << 22 ) ); // Feldspar 23-bit to ADC 24-bit conversion
                    offsetQ = 0;
                } else {
                    // Since we are binning IQ, we must convert the Feldspar 23-bit to match the ADC 24-bit.
                    offsetI = -(int)Math.Round( acc.m_HistogramIOffset * ( 1 << 23 ) );
                    offsetQ = -(int)Math.Round( acc.m_HistogramQOffset * ( 1 << 23 ) );
                }
            }
            measBlocks.Field( MeasBlocksBF.Accumulate ).Value = accumulate;
            measHist.Field( MeasHistBF.Enable ).Value = histEnable;
            measCtrl.Field( MeasCtrlBF.IShift ).Value = iShift;
            measCtrl.Field( MeasCtrlBF.QShift ).Value = qShift;

            measILPC_Control.Field( ILPCControlBF.MagSquaredEnable ).Value = ( m_MaxBandwidthMode && chanIndex == 0 ) ? 1 : 0;
            measILPC_Control.Field( ILPCControlBF.SampleSelectEnable ).Value = chan.SampleSelectEnable ? 1 : 0;
            measILPC_Control.Field( ILPCControlBF.SegmentCount ).Value = chan.SampleSelectSegmentcount;
            measILPC_Control.Field( ILPCControlBF.Sum ).Value = chan.Accumulation.Mode == AccumulationModes.Power ? 1 : 0;

            // noise mask
            noiseMask = 0;
            if ( packMode == 2 ) {
                noiseMask = 8;
            } else if ( iShift < 9 && chan.OutputDataType != DataTypes.MagnitudeSquared ) {
                noiseMask = 9 - iShift;
            }

            measBlocks.Field( MeasBlocksBF.Blocks ).Value = Math.Max( 0, chan.BlocksPerCapture - 1 );
            int dataDelayExtra = Math.Min( DataDelayMax * packMode, Math.Max( 0, -triggerDelay ) );
            triggerDelay += dataDelayExtra;
            measBlocks.Field( MeasBlocksBF.DataDelay ).Value = dataDelayExtra / packMode;
            measTrigDelay.Value = triggerDelay / packMode;
            measBlockSize.Value = Math.Max( 0, chan.BlockSize / packMode - 3 + Math.Min( 0, triggerDelay / packMode ) );
        }

        /// <summary>
        /// Sets up the following bit fields : "from_proc_to_cap*", "from_proc_to_meas*" and "idleH*" from channelEnabled[0],
        /// useFastCap, usingCap, and m_Channels[0].AppliedDataType.
        /// </summary>
        /// <param name="channelEnabled">Which of the two channels are enabled.</param>
        /// <param name="useFastCap"></param>
        /// <param name="usingCap"></param>
        /// <param name="numDramCaptureChannels">output filled with the number of DRAM capture channels, no fastCapture is counted.</param>
        private void SetMux( bool[] channelEnabled, out bool useFastCap, bool[] usingCap,
           out int numDramCaptureChannels )
        {
            numDramCaptureChannels = 0;
            useFastCap = true;

            Reg32T<MuxStreamBF> muxEnable = Reg.MuxEnable;

            muxEnable.Value = 0; // muxEnable setup

            if ( IsRecording ) {
                muxEnable.Field( MuxStreamBF.FromProc_ToCtrl ).Value = 1;
            }

            if ( ( m_Options & ReceiverOptions.BypassFeldspar ) == 0 ) {
                if ( m_DigitalInput == DigitalInputs.ProcessorIn1 ) {
                    muxEnable.Field( MuxStreamBF.FromProc_ToFeldA ).Value = 1;
                } else {
                    muxEnable.Field( MuxStreamBF.FromADC_ToFeldA ).Value = 1;
                }
            }

            // muxEnable connects Feldspar.streams.(A|B)Output to one of these destinations:

            if ( channelEnabled[0] ) {
                DigitizerChannel chan = m_Channels[0];
                if ( ( m_Options & ReceiverOptions.BypassFeldspar ) == 0 ) {
                    if ( ( chan.OutputDomain == OutputDomains.Frequency && UseChannelAFDPMag ) ||
                         chan.OutputDataType == DataTypes.MagnitudeSquared ) {
                        muxEnable.Field( MuxStreamBF.FromFeldAMagSq_ToMeas0 ).Value = 1;
                    } else {
                        muxEnable.Field( MuxStreamBF.FromFeldA_ToMeas0 ).Value = 1;
                    }
                } else {
                    muxEnable.Field( MuxStreamBF.FromADC_ToMeas0 ).Value = 1;
                }

                if ( chan.AppliedCaptureSize > 0 ) {

                    useFastCap = UseFastCap();
                    bool histMode = chan.Accumulation.Mode == AccumulationModes.Histogram;

                    if ( useFastCap ) {
                        if ( histMode ) {
                            muxEnable.Field( MuxStreamBF.FromMeas0_ToFastCap ).Value = 1;
                        } else {
                            muxEnable.Field( MuxStreamBF.FromMeas0Ovld_ToFastCap ).Value = 1;
                        }
                        muxEnable.Field( MuxStreamBF.FromFastCap_ToProc1 ).Value = 1;
                    } else {
                        ++numDramCaptureChannels;
                        usingCap[0] = true;

                        if ( histMode ) {
                            muxEnable.Field( MuxStreamBF.FromMeas0_ToCap0 ).Value = 1;
                        } else {
                            muxEnable.Field( MuxStreamBF.FromMeas0Ovld_ToCap0 ).Value = 1;
                        }
                        muxEnable.Field( MuxStreamBF.FromCap0_ToProc1 ).Value = 1;
                    }
                }
            }

            if ( channelEnabled[1] ) {
                DigitizerChannel chan = m_Channels[1];

                if ( chan.OutputDataType == DataTypes.MagnitudeSquared ) {
                    muxEnable.Field( MuxStreamBF.FromFeldBMagSq_ToMeas1 ).Value = 1;
                } else {
                    muxEnable.Field( MuxStreamBF.FromFeldB_ToMeas1 ).Value = 1;
                }

                if ( chan.AppliedCaptureSize > 0 ) {
                    ++numDramCaptureChannels;
                    usingCap[1] = true;
                    if ( chan.Accumulation.Mode == AccumulationModes.Histogram ) {
                        muxEnable.Field( MuxStreamBF.FromMeas1_ToCap1 ).Value = 1;
                    } else {
                        muxEnable.Field( MuxStreamBF.FromMeas1Ovld_ToCap1 ).Value = 1;
                    }
                    muxEnable.Field( MuxStreamBF.FromCap1_ToProc2 ).Value = 1;
                }
            }
            Reg.Control2.Field( Control2BF.MaxBandwidthMode ).Value = m_MaxBandwidthMode ? 1 : 0;

            Reg.MuxPause.Value = 0;
            Reg.MuxFlow.Value = 0;
        }

        internal bool UseFastCap()
        {
            DigitizerChannel chan = m_Channels[0];
            if ( m_MultiCaptureMode ) {
                return ( chan.CaptureSegment != null && chan.CaptureSegment.MemoryType == CaptureMemoryType.FastCap );
            } else {
                int capSize = chan.CaptureSize;
                int triggerDelay = chan.TriggerDelay + chan.TrigDelayAdjust;

                return ( capSize > 0 && capSize <= FastCapSize && triggerDelay > -6141 );
            }
        }

        /// <summary>
        /// Determines whether or not a particular condition has occurred in which synchOut through this module, __including via the front panel of the instrument__, will cause the measurement blocks to capture a frame.
        /// </summary>
        /// <param name="triggerSource">The way in which a measurement block is triggered.</param>
        /// <returns>True if measurement blocks are entirely (but not just partially) taking orders from this board. However, consider the context that this method was called in; this method will be called for both channels and then "and"-ed for Trigger Adjustments to occur.</returns>
        private static bool IsMeasDetectedTrigger( TriggerSources triggerSource )
        {
            return ( triggerSource == TriggerSources.Fifo ) || ( triggerSource == TriggerSources.Magnitude );
        }

        /// <summary>
        /// Determines whether or not a particular condition has occurred in which synchOut from this module through the backplane will cause the measurement blocks to capture a frame. Applied to all channels.
        /// </summary>
        /// <returns>True if the synchOut from this board is being associated with meas block triggers on this board or others. It is undetermined how robust this determination is; there may be differences between it and what is applied in hardware.</returns>
        // ReSharper disable once InconsistentNaming
        private bool UsingSandboxTrigger()
        {
            DigitizerChannel[] chan = m_Channels;

            return ( m_SyncConnection != SyncConnections.None &&
                    ( ( chan[0].IsEnabled && IsMeasDetectedTrigger( chan[0].TriggerSource ) ) ||
                      ( chan[1].IsEnabled && IsMeasDetectedTrigger( chan[1].TriggerSource ) ) ) );
        }

        /// <summary>
        /// Determines whether or not a particular condition has occurred in which synchOut from one module, __including via the front panel of the instrument__, will cause the measurement blocks to capture a frame.
        /// </summary>
        /// <returns>True if measurement blocks are entirely (but not just partially) taking orders from this board. However, consider the context that this method was called in; this method will be called for both channels and then "and"-ed for Trigger Adjustments to occur.</returns>
        // ReSharper disable once InconsistentNaming
        private static bool UsingSandboxTrigger( CaptureSettings setup )
        {
            ChannelCaptureSettings[] chan = setup.Channel;

            return ( setup.SyncConnection != SyncConnections.None &&
                    ( ( chan[0].Enabled && IsMeasDetectedTrigger( chan[0].TriggerSource ) ) ||
                      ( chan[1].Enabled && IsMeasDetectedTrigger( chan[1].TriggerSource ) ) ) );
        }

        private void GetFilterCoefficientsDefault( out int delay )
        {
            int sizeDouble = 2 * m_H.Length;
            if ( m_aCoef.Length != sizeDouble || m_bCoef.Length != sizeDouble ) {
                throw new Exception( "Wrong length correction filter." );
            }
            Array.Clear( m_aCoef, 0, sizeDouble );
            Array.Clear( m_bCoef, 0, sizeDouble );

            int len = 128;
            bool specInv = false;

            if ( this.DownConverter != null ) {
                specInv = this.DownConverter.SpectralInversion;
            }
            bool fd = true;

            Complex[] cTemp = new Complex[sizeDouble];
            double[] filter;

            double[] Hstep = { 0.450060142406708, 0.31406907918712, 0.0489176346162319, -0.0936726355508052,
                            -0.0459436989528981, 0.0438848924329942, 0.0412846279958182, -0.0196533104557365,
                            -0.0353477534388868, 0.00513256751679776, 0.0286316193372475, 0.00392968680662021,
                            -0.0216673683422301, -0.00924402243627382, 0.0149595322254792, 0.0117728383280004,
                            -0.00893438010703869, -0.0122290466770419, 0.00390234921439029, 0.0112267337195219,
                            -3.85016388706983E-05, -0.00931513640169144, -0.00261808060954885, 0.00697147084971439,
                            0.00414797784723536, -0.00458336075195117, -0.00472253337909701, 0.00243502669130456,
                            0.00456809025234027, -0.000703390151548961, -0.00392937317707488, -0.00053452878876043,
                            0.00303729553478716, 0.001284600271043, -0.00208498181085122, -0.0016124136454553,
                            0.00121389531070884, 0.00161805781657583, -0.000510057860255615, -0.00141269676242104,
                            8.75826052521203E-06, 0.00109984693382458, 0.000294870466143968, -0.000762959723680287,
                            -0.000432426199326701, 0.000459592548220158, 0.000448743491835839, -0.00022129176392026,
                            -0.000390507484190224, 5.76479901279118E-05, 0.000298168396130605, 3.74383708857923E-05,
                            -0.000201624423834073, -7.88819239530252E-05, 0.000119068550656527, 8.45650030038982E-05,
                            -5.85093309322321E-05, -7.07990325156119E-05, 2.02129120263118E-05, 5.02698067463678E-05,
                            -3.28062850446953E-07, -3.05955935176643E-05, -7.29614763628249E-06, 1.60440695028575E-05,
                            7.47444150940393E-06, -6.42488670453621E-06, -5.61955619107164E-06, 2.42086174737376E-06,
                            2.65046532626676E-06
                          };
            filter = Hstep;

            delay = len;
            for ( int n = 0; n < sizeDouble; n++ ) {
                int m = Math.Abs( n - delay * 2 );
                cTemp[n] = (Complex)( ( m < filter.Length ) ? filter[m] : 0.0 );
            }

            Complex c = (Complex)1.0;
            int nn = 0;
            int i;

            if ( specInv ^ fd ) {
                // c(t)exp(-i2pi*ft); filter is c(-t)
                for ( i = 1; i < sizeDouble && nn < m_aCoef.Length; i += 2 ) {
                    m_aCoef[nn] = ( cTemp[i] + cTemp[i - 1] ) * c;
                    m_bCoef[nn] = ( cTemp[i] - cTemp[i - 1] ) * c;
                    c *= -1.0;
                    ++nn;
                }
            } else {
                // c(t)exp(+i2pi*ft); filter is c(t)
                for ( i = 1; i < sizeDouble && nn < m_aCoef.Length; i += 2 ) {
                    m_aCoef[nn] = ( cTemp[i] - cTemp[i - 1] ) * c;
                    m_bCoef[nn] = ( cTemp[i] + cTemp[i - 1] ) * c;
                    c *= -1.0;
                    ++nn;
                }
            }
            while ( nn < m_aCoef.Length ) {
                m_aCoef[nn] = m_bCoef[nn] = (Complex)0.0;
                ++nn;
            }

            Dsp.fft( m_aCoef, sizeDouble, 1 );
            Dsp.fft( m_bCoef, sizeDouble, 1 );
        }

        private double GetFilterFrequency( double ifBandwidth, IfOutputFilters outputFilter )
        {
            double ret;

            ret = this.DownConverter.MappingIfbandwidthtoHz( outputFilter );
            if ( ifBandwidth < ret ) {
                return ifBandwidth;
            }

            return ret;
        }

        private void GetFilterCoefficientsCal( out int delay )
        {
            int taps = CalFilterTaps;
            int sizeDouble = taps * 2;
            Array.Clear( m_aCoef, taps, taps );
            Array.Clear( m_bCoef, taps, taps );

            DownConverterSubModule downConverterFrontend = DownConverter;

            double filterDelay;
            m_H = QueryStepCalFilter( out filterDelay );
            double adcClockshift = downConverterFrontend.Cal.StepCal.AdcClockShift;
            double rawClockShift = AdcClockShift - adcClockshift;
            int thresholdShift = (int)Math.Round( rawClockShift - REF10_PHASE_DETECT_SLOPE * ( Ref10PhaseDetectVolts - downConverterFrontend.Cal.StepCal.Ref10PhaseDetectVolts ) );
            rawClockShift -= thresholdShift;
            double w = -rawClockShift * 2.0 * Math.PI / taps;
            Complex cshift = new Complex( Math.Cos( w ), Math.Sin( w ) ); // per step alterantion
            Complex wadj = new Complex( Math.Cos( -w * taps / 2 ), Math.Sin( -w * taps / 2 ) ); // I -> Q

            int attenLen = 0;
            if ( UseIfAttenCorrection ) {
                m_IfAttenResponse = downConverterFrontend.QueryIfAttenResponse();
                attenLen = m_IfAttenResponse.Length / taps;

            } else {
                m_IfAttenResponse = m_IfAttenResponseDefault;
            }

            double sampleRateCorrFilter = Channels[0].InputSampleRate / taps;  // 1/2 of ADC sample rate for Receiver
            double filterFrequency = GetFilterFrequency( downConverterFrontend.IFBandwidth, downConverterFrontend.IfOutputFilters ) / taps;

            double measuredBW = ( Math.Abs( DownConverter.IfOutCenterFrequency ) - 300.0E6 ); //for IF slope and IF phase

            FixtureLossCollection fixtureLosses = ( (ReceiverModule)ParentModule ).ExternalFixtureLoss;
            //Queries fixture loss frequency response and sets eStepCalCorrection flag.
            double calFrequencyBase = downConverterFrontend.RfCenterFrequency
                - taps / 2 * sampleRateCorrFilter;
            fixtureLosses.GenerateFlatnessTable( calFrequencyBase, sampleRateCorrFilter, taps );

            fixtureLosses.Modified = false;

            double[] aIfSlopeCal = null;
            double ifSlopeCalOffsetCorr = 0;

            bool isKHz = downConverterFrontend.HWDownConverter.NeedShiftFreqInNF( downConverterFrontend );

            double rfCalibrationFrequencyLocalShift = downConverterFrontend.HWDownConverter.GetIFSlopeShiftFrequency(
                downConverterFrontend.RfCenterFrequencyShiftForCal, isKHz );
            double deltaIfSlopeFreq = downConverterFrontend.HWDownConverter.GetIFSlopeDeltaFreq(
                measuredBW, isKHz );

            if ( UseIfSlopeCorrection && (1e7 <= Math.Abs( downConverterFrontend.RfCenterFrequency ))) {
                aIfSlopeCal = downConverterFrontend.Cal.IfSlopeCal.QueryIfSlope(
                    downConverterFrontend.IfOutputFilters,
                    downConverterFrontend.RfCenterFrequency + rfCalibrationFrequencyLocalShift,
                    downConverterFrontend.GetRfInputBand(
                        downConverterFrontend.RfCenterFrequency + rfCalibrationFrequencyLocalShift ) );
            }

            //Uses difference in RF calibration and Module temperatures; adjust IfSlope bias term by this amount.
            if (aIfSlopeCal != null) {
                ifSlopeCalOffsetCorr = aIfSlopeCal[0];
            } else {
                aIfSlopeCal = new double[2];
                aIfSlopeCal[0] = 0;
                aIfSlopeCal[1] = 0;
            }

            double calFrequencyStart = -taps / 2 * sampleRateCorrFilter;
            downConverterFrontend.QueryRfResponse( m_HZeroPad, calFrequencyStart, sampleRateCorrFilter, taps, false );

            Complex RFResponseCalNorm = 1.0 / downConverterFrontend.QueryRfResponse(
                downConverterFrontend.HWDownConverter.GetRfResponseNormPoint(
                    downConverterFrontend.RfCenterFrequencyShiftForCal, isKHz ), true );

            double ifBWWithMargin = DownConverter.MappingIfbandwidthtoHz( DownConverter.IfOutputFilters ) + 6 * 1.0E6;  // margin for settings in the past and jitter //

            if ( IfCenterFrequency >= 0 ) {
                double rangeStart = ( -ifBWWithMargin * 0.5 + deltaIfSlopeFreq ) / 1.0E6;
                double rangeStop = ( ifBWWithMargin * 0.5 + deltaIfSlopeFreq ) / 1.0E6;

                for ( int i = 0; i < taps; ++i ) {
                    Complex rfNorm = RFResponseCalNorm * m_HZeroPad[i];
                    Complex ifResponse = UseIfAttenCorrection ? m_IfAttenResponse[i * attenLen] : (Complex)1.0;
                    double slopeCorrectionAmplitude = 0;
                    double frequency = ( i - taps / 2 ) * ( UseIfResponse2Offset ? filterFrequency : sampleRateCorrFilter ) / 1.0E+06;
                    double bwCompensation = 1.0;

                    if ( frequency >= rangeStart && frequency <= rangeStop ) {
                        for ( int j = 0; j < aIfSlopeCal.Length; ++j ) {
                            slopeCorrectionAmplitude += aIfSlopeCal[j] * bwCompensation;
                            bwCompensation *= frequency - deltaIfSlopeFreq / 1.0E+06;
                        }
                    } else {
                        slopeCorrectionAmplitude = 0;
                    }
                    m_HZeroPad[i + taps] = m_H[i] * wadj * Math.Exp( ( -slopeCorrectionAmplitude + ifSlopeCalOffsetCorr ) * 0.11512925465 ) / ( rfNorm * ifResponse );
                    wadj *= cshift;
                }
                Array.Clear( m_HZeroPad, 0, taps );
            } else {
                // flip spectrum in complex representation
                double rangeStart = ( -ifBWWithMargin * 0.5 - deltaIfSlopeFreq ) / 1.0E6;
                double rangeStop = ( ifBWWithMargin * 0.5 - deltaIfSlopeFreq ) / 1.0E6;

                for ( int i = 0; i < taps; ++i ) {
                    int mapIndex = ( i == 0 ) ? 0 : taps - i;
                    Complex rfNorm = ( RFResponseCalNorm * m_HZeroPad[i] ).Conj();
                    Complex ifResponse = UseIfAttenCorrection ? m_IfAttenResponse[mapIndex * attenLen].Conj() : (Complex)1.0;
                    double slopeCorrectionAmplitude = 0.0;
                    double frequency = ( i - taps / 2 ) * ( UseIfResponse2Offset ? filterFrequency : sampleRateCorrFilter ) / 1.0E6;
                    double bwCompensation = 1;

                    if ( frequency >= rangeStart && frequency <= rangeStop ) {
                        for ( int j = 0; j < aIfSlopeCal.Length; ++j ) {
                            slopeCorrectionAmplitude += aIfSlopeCal[j] * bwCompensation;
                            bwCompensation *= frequency + deltaIfSlopeFreq / 1.0E+06;
                        }
                    } else {
                        slopeCorrectionAmplitude = 0;
                    }
                    m_HZeroPad[i] = m_H[mapIndex].Conj() * wadj * Math.Exp( ( -slopeCorrectionAmplitude + ifSlopeCalOffsetCorr ) * 0.11512925465 ) / ( rfNorm * ifResponse );
                    wadj *= cshift;
                }
                Array.Clear( m_HZeroPad, taps, taps );
            }

            Dsp.fft( m_HZeroPad, sizeDouble, -1 );

            double norm = 0.5 / taps;
            for ( int i = 0; i < taps; ++i ) {
                m_aCoef[i].re = norm * ( m_HZeroPad[2 * i + 1].re + m_HZeroPad[2 * i].im );
                m_aCoef[i].im = norm * ( m_HZeroPad[2 * i + 1].im - m_HZeroPad[2 * i].re );
                m_bCoef[i].re = norm * ( m_HZeroPad[2 * i + 1].re - m_HZeroPad[2 * i].im );
                m_bCoef[i].im = norm * ( m_HZeroPad[2 * i + 1].im + m_HZeroPad[2 * i].re );
            }

            Dsp.fft( m_aCoef, sizeDouble, 1 );
            Dsp.fft( m_bCoef, sizeDouble, 1 );

            delay = (int)Math.Round( filterDelay );
        }

        private int SafeScaleAB( double max )
        {
            // Tests whether the supplied max value is a potential overflow for the fixed point
            // coefficient format and scales the coefficients down if necessary.
            const double clipLimit = 3.999999523162842;
            const double nearClipLimit = 3.333332935969035;

            double scale = 2.0971510e+06 / ( max * 1.048576e+06 );
            if ( 1.0 / scale > clipLimit ) {
                string msg = String.Format( "Correction filter coefficients have been clipped (peak {0:f3}, limit {1:f1}).", 1.0 / scale, clipLimit );
                LogAnError( ErrorType.Warning, msg );
                // reduce the scale by a little it is better to loose a dB or so than to clip
                scale = 0.25000002980232594;
            } else if ( 1.0 / scale > nearClipLimit ) {
                string msg = String.Format( "Correction filter coefficients nearly clipped (peak {0:f3}, limit {1:f1}).", 1.0 / scale, clipLimit );
                LogAnError( ErrorType.Warning, msg );
            }

            for ( int n = 0; n < m_aCoef.Length; n++ ) {
                m_aCoef[n] *= scale;
                m_bCoef[n] *= scale;
            }
            return (int)Math.Floor( 1.0 / scale * 2.097152e+06 );
        }

        private void LogAnError( ErrorType e, string msg )
        {
            DownConverterSubModule downconverter = DownConverter;
            msg += String.Format( " {0:f2}MHz CF, ", Math.Abs( downconverter.RfCenterFrequency ) / 1e6 );
            msg += downconverter.IfOutputFilters.ToString().TrimStart( new char[] { '_' } ) + " IF BW, ";
            msg += ( ( downconverter.IfOutCenterFrequency ) / 1E6 ).ToString( "+###;-###;0" ) + "MHz IF out.";
            if ( e == ErrorType.Warning ) {
                m_WarningCount++;
                if ( ( DateTime.Now - m_TimeOfLastWarningUpdate ) > TimeSpan.FromMinutes( MINUTES_BETWEEN_ERROR_UPDATES ) ) {

                    msg = msg + String.Format( " {0} warnings since last report.", m_WarningCount - 1 );
                    base.ErrorLog.AddWarning( msg );
                    Utility.DumpCoefficients( "RcvrABcoefs", m_aCoef, m_bCoef, Utility.AmplitudeDumpType.dB );
                    m_WarningCount = 0;
                    m_TimeOfLastWarningUpdate = DateTime.Now;
                }
            } else {
                m_ExceptionCount++;
                if ( ( DateTime.Now - m_TimeOfLastExceptionUpdate ) > TimeSpan.FromMinutes( MINUTES_BETWEEN_ERROR_UPDATES ) ) {
                    msg = msg + String.Format( " {0} exceptions since last report.", m_ExceptionCount - 1 );
                    base.ErrorLog.AddError( new Exception( msg ) );
                    Utility.DumpCoefficients( "RcvrABcoefs", m_aCoef, m_bCoef, Utility.AmplitudeDumpType.dB );
                    m_ExceptionCount = 0;
                    m_TimeOfLastExceptionUpdate = DateTime.Now;
                }
            }
        }

        private void WriteDebugInfo()
        {
            DownConverterSubModule downconverter = DownConverter;
            double ifCenter = Math.Abs( downconverter.LoInputFrequency - Math.Abs( downconverter.RfCenterFrequency ) );
        }

        internal void UpdateIFBW( double ifbw, bool needShiftIF )
        {
        }

        #endregion ReceiverSubmodule_Private_Section
        #region PropertyChangeTracking_Methods

        public override bool AnyPropertyChangePending
        {
            get
            {
                return m_ePropertyChangePending != 0 ||
                       base.AnyPropertyChangePending ||
                       m_NeedApply != 0 ||
                       m_Channels[0].NeedApply != 0 ||
                       m_Channels[1].NeedApply != 0 ||
                       m_Channels[0].Accumulation.m_NeedApply ||
                       m_Channels[1].Accumulation.m_NeedApply ||
                       m_CalFilterNeedApply;
            }
        }

        private void SetPropertyChangePending( PropertyChanged bits )
        {
            m_ePropertyChangePending |= bits;
        }

        private void ClearPropertyChangePending( PropertyChanged bits )
        {
            m_ePropertyChangePending &= ~bits;
        }

        private bool PropertyChangePending( PropertyChanged bits )
        {
            return ( ( m_ePropertyChangePending & bits ) != 0 );
        }


        private void SetIfPropertyChanged<T>( ref T memberVar, T newValue, PropertyChanged eDirtyBit )
        {
            if ( !memberVar.Equals( newValue ) ) {
                memberVar = newValue;
                m_ePropertyChangePending |= eDirtyBit;
            }
        }

        private void SetIfPropertyChanged<T>( ref T memberVar, T newValue, PropertyChanged eDirtyBit,
          bool bRequiresValidation )
        {
            if ( !memberVar.Equals( newValue ) ) {
                memberVar = newValue;
                m_ePropertyChangePending |= eDirtyBit;
                NeedValidate = NeedValidate || bRequiresValidation;
            }
        }
        #endregion PropertyChangeTracking_Methods

        #region TriggerDelay_Manipulation

        private static int ChooseFFTTriggerDelay( bool triggerEnable, int fftsize, int triggerDelay )
        {
            if ( !triggerEnable ) {
                // This is the default FMT value.
                return 1;
            }
            if ( triggerDelay == 0 ) {
                return 1;
            }
            int sign = triggerDelay < 0 ? -1 : 1;
            int newDelay = (int)Math.Round( Math.Abs( (double)triggerDelay ) / fftsize ) * fftsize * sign;
            const int upperLimit = 0x7FFFFE00;
            const int lowerLimit = -3854;
            if ( newDelay > upperLimit ) {
                newDelay = upperLimit;
            } else if ( newDelay < lowerLimit ) {
                newDelay = lowerLimit;
            }
            return newDelay + 1; // default value unintialized, or 1
        }
        #endregion TriggerDelay_Manipulation

        #region Hacky IQ Properties
        public override string GetValue( string key )
        {
            if ( String.Compare( key, "measure", StringComparison.InvariantCultureIgnoreCase ) == 0 ) {
                // Set up the HACKY registers
                IfCenterFrequency = 0.04 * 1.0E+09;
                IfInputLevel = 0.0;
                MultiCaptureMode = false;
                Options = ReceiverOptions.None;
                Channels[0].Reset();
                Channels[0].BlockSize = 64;
                Channels[0].TriggerSource = TriggerSources.Auto;
                Apply( false );
                ICoreWaitObject triggered = CoreEvents.RegisterWaitForEvent( DigitizerEventBits.TrigState0 );
                ICoreWaitObject done = CoreEvents.RegisterWaitForEvent( DigitizerEventBits.Done0 );
                try {
                    Stop();
                    Start();
                    if ( !CoreEvents.WaitForEvent( triggered, 1000 ) )
                        throw new InternalApplicationException( "measurement did not trigger (TrigState0)" );
                    if ( !CoreEvents.WaitForEvent( done, 1000 ) )
                        throw new InternalApplicationException( "measurement did not finish (Done0)" );
                    int[] data = new int[64];
                    GetRawData( 0, new ArraySegment<Int32>( data ) );
                    StringBuilder result = new StringBuilder();
                    foreach ( int word in data ) {
                        result.Append( word ).Append( "\r\n" );
                    }
                    return result.ToString();
                } finally {
                    CoreEvents.RemoveSignal( triggered );
                    CoreEvents.RemoveSignal( done );
                }
            } else {
                return base.GetValue( key );
            }
        }
        #endregion

        internal override void RunAlignment( BaseCal resources, int setup )
        {

        }

        #region IStateBackups_Methods

        public void Save()
        {
            if ( BackupState == null ) {
                BackupState = new DigitizerSubModuleState();
            }
            BackupState.MultiCaptureMode = MultiCaptureMode;
            BackupState.ScheduleResetMode = ScheduleResetMode;
            BackupState.ScheduleNext = ScheduleNext;
            BackupState.ScheduleSync = ScheduleSync;
            BackupState.SchedulePeriodEnabled = SchedulePeriodEnabled;
            BackupState.SchedulePeriod = SchedulePeriod;
            BackupState.SyncTriggerTime = SyncTriggerTime;
            BackupState.SyncMode = SyncMode;
            BackupState.SyncConnection = SyncConnection;
            BackupState.SyncIn = SyncIn;
            BackupState.SyncOut = SyncOut;
            BackupState.SyncMask = SyncMask;
            BackupState.DitherEnable = DitherEnable;
            BackupState.DitherLevelLarge = DitherLevelLarge;
            BackupState.DitherRate = DitherRate;
            BackupState.IfInputLevel = IfInputLevel;
            BackupState.UseIfAttenCorrection = UseIfAttenCorrection;
            BackupState.UseRfCorrection = UseRfCorrection;
            BackupState.UseExtRfCorrection = UseExtRfCorrection;
            BackupState.UseStepCalCorrection = UseStepCalCorrection;
            BackupState.UseIfSlopeCorrection = UseIfSlopeCorrection;
            BackupState.UseAllCalFilterTaps = UseAllCalFilterTaps;
            BackupState.UseIfResponse2Offset = UseIfResponse2Offset;
            BackupState.UseChannelAFDPMag = UseChannelAFDPMag;
        }

        public void Recall()
        {
            if ( BackupState == null ) {
                return;
            }
            MultiCaptureMode = BackupState.MultiCaptureMode;
            ScheduleResetMode = BackupState.ScheduleResetMode;
            ScheduleNext = BackupState.ScheduleNext;
            ScheduleSync = BackupState.ScheduleSync;
            SchedulePeriodEnabled = BackupState.SchedulePeriodEnabled;
            SchedulePeriod = BackupState.SchedulePeriod;
            SyncTriggerTime = BackupState.SyncTriggerTime;
            SyncMode = BackupState.SyncMode;
            SyncConnection = BackupState.SyncConnection;
            SyncIn = BackupState.SyncIn;
            SyncOut = BackupState.SyncOut;
            SyncMask = BackupState.SyncMask;
            DitherEnable = BackupState.DitherEnable;
            DitherLevelLarge = BackupState.DitherLevelLarge;
            DitherRate = BackupState.DitherRate;
            IfInputLevel = BackupState.IfInputLevel;
            UseIfAttenCorrection = BackupState.UseIfAttenCorrection;
            UseRfCorrection = BackupState.UseRfCorrection;
            UseExtRfCorrection = BackupState.UseExtRfCorrection;
            UseStepCalCorrection = BackupState.UseStepCalCorrection;
            UseIfSlopeCorrection = BackupState.UseIfSlopeCorrection;
            UseAllCalFilterTaps = BackupState.UseAllCalFilterTaps;
            UseIfResponse2Offset = BackupState.UseIfResponse2Offset;
            UseChannelAFDPMag = BackupState.UseChannelAFDPMag;
        }
        #endregion IStateBackups_Methods

        /// <summary>
        /// Recorded setup of digitization blocks.
        /// </summary>
        public class DigitizerSubModuleState
        {
            public bool MultiCaptureMode;
            public ScheduleResetModes ScheduleResetMode;
            public uint ScheduleNext;
            public bool ScheduleSync ;
            public bool SchedulePeriodEnabled;
            public double SchedulePeriod;
            public bool SyncTriggerTime;
            public SyncModes SyncMode;
            public SyncConnections SyncConnection;
            public int SyncIn;
            public int SyncOut;
            public int SyncMask;
            public bool DitherEnable;
            public bool DitherLevelLarge;
            public double DitherRate;
            public double IfInputLevel;
            public bool UseIfAttenCorrection;
            public bool UseRfCorrection;
            public bool UseExtRfCorrection;
            public bool UseStepCalCorrection;
            public bool UseIfSlopeCorrection;
            public bool UseAllCalFilterTaps;
            public bool UseIfResponse2Offset;
            public bool UseChannelAFDPMag;
        }
        /// <summary>
        /// Struct holding points of interest in the measurement.
        /// </summary>
        private struct TriggerAdjustment
        {
            // known arguments return values
            internal double FeldsparDelay0;
            internal double FeldsparDelay1;
            internal double MeasTrigDelay0;
            internal double MeasTrigDelay1;
            internal int SyncTrigDelay;
            internal int AdcPackingDelay;
        }

        /// <summary>
        /// Enumeration of the types of errors that is used to determined the severity of the error.
        /// </summary>
        private enum ErrorType
        {
            Warning,    // use this when the hardware is close to being in error, but doesn't appear to be so
            Exception   // only use this when the output is clearly wrong, or really should not be occurring
        }


        public class SampleSelect
        {
            private const int SampleCountShift = 0;
            private const int SampleCountMask = 1048575;    // 2^20-1
            private const int KeepShift = 30;           // keep the sample range
            private const int KeepMask = 1;
            private const int SegmentDoneShift = 31;    // indicate its the end of segment
            private const int SegmentDoneMask = 1;

            private int m_value;
            public SampleSelect()
            {
            }

            public SampleSelect( int keep, int segmentDone, int count )
            {
                this.Keep = keep;
                this.SegmentDone = segmentDone;
                this.SampleCount = count;
            }

            public int SampleCount
            {
                get
                {
                    return ( m_value >> SampleCountShift ) & SampleCountMask;
                }
                set
                {
                    m_value = ( m_value & ~( SampleCountMask << SampleCountShift ) ) | ( value & SampleCountMask );
                }
            }
            public int Keep
            {
                get
                {
                    return ( m_value >> KeepShift ) & KeepMask;
                }
                set
                {
                    m_value = ( m_value & ~( KeepMask << KeepShift ) ) | ( ( value & KeepMask ) << KeepShift );
                }
            }
            public int SegmentDone
            {
                get
                {
                    return ( m_value >> SegmentDoneShift ) & SegmentDoneMask;
                }
                set
                {
                    m_value = ( m_value & ~( SegmentDoneMask << SegmentDoneShift ) ) | ( ( value & SegmentDoneMask ) << SegmentDoneShift );
                }
            }

            public int ToInt32()
            {
                return this.m_value;
            }
        }
    }
}
