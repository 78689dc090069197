// Stands in for the instrument API's trigger interface, trigger classes and trigger enums (Agilent.ModularInstruments.Trigger).
using System;
using System.Linq;
using Agilent.ModularInstruments.Core.Module;
using Agilent.ModularInstruments.Core.Settings;

namespace Agilent.ModularInstruments.Trigger
{
    /// <summary>The logical triggers of a module. CoreN and TriggerN name the same trigger (index into the module's Triggers).</summary>
    public enum LogicalTrigger
    {
        Trigger0, Trigger1, Trigger2, Trigger3, Trigger4, Trigger5, Trigger6, Trigger7,
        Core0 = Trigger0, Core1 = Trigger1, Core2 = Trigger2, Core3 = Trigger3, Core4 = Trigger4, Core5 = Trigger5, Core6 = Trigger6,
    }

    /// <summary>Signals that can drive a trigger line or start an operation.</summary>
    public enum TriggerSource
    {
        NoneAndIdle, Internal, SoftwareTrigger, Command, Timer, DCLogic, ok_sw,
        FrontTrigger, FrontPanel1, FrontPanel2, ExternalTrigger, External1, External2, External3,
        Ext1, Ext2, Ext1Rising, Ext2Rising, Ext3Rist, AdvTrg, Remote3,
        ExtTriggerGroup1, ExtTriggerGroup2, ExtTriggerGroup3, ExtTriggerGroup4,
        PxiTriggerLine0, PxiTriggerLine1, PxiTriggerLine2, PxiTriggerLine3, PxiTriggerLine4, PxiTriggerLine5, PxiTriggerLine6, PxiTriggerLine7,
        Backplane0, Backplane7, PxiStarTrigger, SlotStar, SlotClock, PxieDStarA, PxieDStarB, PxieDstarb3,
        Slot7PxieDStarA, Slot7PxieDStarB, Chassis3PxieDStarB,
        StarTriggerUp, StarTriggerDown, StarAutoUp, StarAutoDown, Star2Up, Star2Down, Trigger257Up, Trigger257Down,
        C2S_USER_TR1, C2S_USER_TR2, C2S_USER_TR3, C2S_USER_TR4, C2S_USER_TR5, C2S_USER_TR6,
        C2S_USER_TR7, C2S_USER_TR8, C2S_USER_TR9, C2S_USER_TR10, C2S_USER_TR11, C2S_USER_TR12,
        GPFirmware17, GPFirmware18, GPFirmware19, GPFirmware20,
        AChUhfTrigger, BChUhfTrigger, CChUhfTrigger, DChUhfTrigger,
        MigTrigger1, MigTrigger2, Nb2p0ModuleFrontPanel, Nb2p0ModuleTrigger3, MasterDsbEvent,
        ARB3, BasebandTrigger, BbgStartWaveform, Markers0,
        SourceSeqMark1, SourceSeqMark2, SourceSeqMark3, SourceSeqMark4,
        SourceFieldMark1, SourceFieldMark2, SourceFieldMark3, SourceFieldMark4,
        AdcStartCapture, DigitizerDone0, RxTriggerEvent, StepCalAdcClock, OvldTriggerDown,
        GTLevelUp, GTLevelDown, LTLevelUp, LTLevelDown, RfPowerAboveAbsoluteThreshold,
        NoLoFrequency, NoLoPath,
    }

    /// <summary>How a trigger line responds to its signal.</summary>
    public enum TriggerMode
    {
        Normal, Edge, Level, Pulse, Gate, Single, Static, Sync, TriggerInput,
        EDGE = Edge, Pulsed = Pulse,
    }

    /// <summary>The active sense of a trigger line.</summary>
    public enum TriggerPolarity
    {
        ActiveHigh, ActiveLow,
        Positive = ActiveHigh, POSITIVE = ActiveHigh, PositiveEdge = ActiveHigh, PositivePulse = ActiveHigh,
    }

    /// <summary>Whether a trigger line is driven (output) or sensed (input).</summary>
    public enum TriggerDirection
    {
        Input, Output,
        In = Input, INPUT = Input, Out = Output, OUTPUT = Output,
    }

    /// <summary>The input termination of an analog trigger line.</summary>
    public enum TriggerTermination
    {
        HighImpedance, F50Ohms,
        TermHigh = HighImpedance,
    }

    /// <summary>Named uses of trigger lines.</summary>
    public enum TriggerAliases { RF_BLANKING }

    /// <summary>The state of a trigger line.</summary>
    public enum TrigState { State_1 = 1 }

    /// <summary>The PXI trigger line a trigger routes to.</summary>
    public enum PxiTrigger { None }

    /// <summary>Debug trace points that a module can signal on a trigger line.</summary>
    public enum DebugTrigger { ApplyRegValuesToHw, ApplyRegValuesToHw_Exit, TriggerTimeDelayStart, TriggerTimeDelayEnd }

    /// <summary>A trigger line of a module; its settings reach the hardware on Apply.</summary>
    public interface ICoreTrigger : ICoreSettings
    {
        /// <summary>True when a setting changed since the last Apply.</summary>
        bool AnyPropertyChangePending { get; }
        TriggerDirection Direction { get; set; }
        double Duration { get; set; }
        bool Enabled { get; set; }
        TriggerTermination InputTermination { get; set; }
        bool Invert { get; set; }
        TriggerMode Mode { get; set; }
        bool OutputDriveEnabled { get; set; }
        /// <summary>The signal that drives the line when it is an output.</summary>
        TriggerSource OutputPortSource { get; set; }
        TriggerPolarity Polarity { get; set; }
        PxiTrigger PxiTriggerSelect { get; set; }
        double Threshold { get; set; }
    }

    /// <summary>A backplane (card to card) trigger line: keeps its settings.</summary>
    public class CardToCardTrigger : ICoreTrigger
    {
        #region Fields
        private readonly LogicalTrigger mTrigger;
        private readonly AbstractCoreModule mModule;
        private TriggerDirection mDirection = TriggerDirection.Input;
        private double mDuration;
        private bool mEnabled;
        private TriggerTermination mInputTermination;
        private bool mInvert;
        private TriggerMode mMode;
        private bool mOutputDriveEnabled;
        private TriggerSource mOutputPortSource;
        private TriggerPolarity mPolarity;
        private PxiTrigger mPxiTriggerSelect;
        private double mThreshold;
        #endregion

        /// <summary>Creates the trigger line of a module.</summary>
        /// <param name="trigger">Which trigger line.</param>
        /// <param name="module">The module the line belongs to.</param>
        /// <param name="supportedSources">The signals the module lists for the line (not consulted here).</param>
        /// <param name="sourceToSelect">The module's signal-to-select table (not consulted here).</param>
        public CardToCardTrigger(LogicalTrigger trigger, AbstractCoreModule module, TriggerSource[] supportedSources, Func<TriggerSource, int> sourceToSelect)
        {
            mTrigger = trigger;
            mModule = module;
        }

        #region Properties
        public bool AnyPropertyChangePending { get; private set; }
        public TriggerDirection Direction { get { return mDirection; } set { Set(ref mDirection, value); } }
        public double Duration { get { return mDuration; } set { Set(ref mDuration, RoundDuration(value)); } }
        public bool Enabled { get { return mEnabled; } set { Set(ref mEnabled, value); } }
        public TriggerTermination InputTermination { get { return mInputTermination; } set { Set(ref mInputTermination, value); } }
        public bool Invert { get { return mInvert; } set { Set(ref mInvert, value); } }
        public TriggerMode Mode { get { return mMode; } set { Set(ref mMode, value); } }
        public bool OutputDriveEnabled { get { return mOutputDriveEnabled; } set { Set(ref mOutputDriveEnabled, value); } }
        public TriggerSource OutputPortSource { get { return mOutputPortSource; } set { Set(ref mOutputPortSource, value); } }
        public TriggerPolarity Polarity { get { return mPolarity; } set { Set(ref mPolarity, value); } }
        public PxiTrigger PxiTriggerSelect { get { return mPxiTriggerSelect; } set { Set(ref mPxiTriggerSelect, value); } }
        public double Threshold { get { return mThreshold; } set { Set(ref mThreshold, value); } }
        #endregion

        #region Apply
        /// <summary>Applies the pending settings.</summary>
        public void Apply()
        {
            Apply(false);
        }

        /// <summary>Takes the pending settings; all settings when forceApply is set. The line keeps what it is given: the
        /// module's source tables (other hardware versions) are not consulted, and nothing is refused.</summary>
        public void Apply(bool forceApply)
        {
            AnyPropertyChangePending = false;
        }
        #endregion

        /// <summary>Rounds a pulse duration to what the line can produce.</summary>
        protected virtual double RoundDuration(double duration)
        {
            return duration;
        }

        private void Set<T>(ref T field, T value)
        {
            if (!Equals(field, value))
            {
                field = value;
                AnyPropertyChangePending = true;
            }
        }

        /// <summary>The name of the trigger line.</summary>
        public override string ToString()
        {
            return mTrigger.ToString();
        }
    }

    /// <summary>A front panel (analog) trigger line: as a backplane line, with durations in steps of its time resolution.</summary>
    public class AnalogTrigger : CardToCardTrigger
    {
        private readonly double mResolution;

        /// <summary>Creates the trigger line of a module.</summary>
        /// <param name="trigger">Which trigger line.</param>
        /// <param name="resolution">The time resolution of the line, in seconds.</param>
        /// <param name="module">The module the line belongs to.</param>
        /// <param name="supportedSources">The signals the module lists for the line (not consulted here).</param>
        /// <param name="sourceToSelect">The module's signal-to-select table (not consulted here).</param>
        public AnalogTrigger(LogicalTrigger trigger, double resolution, AbstractCoreModule module, TriggerSource[] supportedSources, Func<TriggerSource, int> sourceToSelect)
            : base(trigger, module, supportedSources, sourceToSelect)
        {
            mResolution = resolution;
        }

        /// <summary>Rounds a pulse duration to a whole number of resolution steps.</summary>
        protected override double RoundDuration(double duration)
        {
            return mResolution > 0 ? Math.Round(duration / mResolution) * mResolution : duration;
        }
    }
}
