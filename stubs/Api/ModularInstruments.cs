// Stands in for the instrument API's root namespace Agilent.ModularInstruments (module interfaces and shared enums).
using System;

namespace Agilent.ModularInstruments
{
    /// <summary>A module of the instrument, as a host program sees it.</summary>
    public interface IModule
    {
        /// <summary>The module's service (board data, register and latch access) interface.</summary>
        IModuleService Service { get; }

        /// <summary>The module's secure (serial number, options) settings.</summary>
        ISecureSettings SecureSettings { get; }

        /// <summary>Brings the module's hardware to its initial state.</summary>
        void Initialize();

        /// <summary>Runs the module's self test.</summary>
        void SelfTest(out int selfTestCode, out string selfTestMessage);
    }

    /// <summary>The service interface of a module: board data, registers, bit fields and software latches by name.</summary>
    public interface IModuleService
    {
        int GetBoardCount();
        string GetBoardName(int board);
        ushort GetBoardHardwareRevision(int board);
        string GetBoardPartNumber(int board);
        string GetBoardSerialNumber(int board);
        string GetBoardMaterialRevision(int board);
        char GetBoardOfRevision(int board);
        int GetBoardOptionFlags(int board);
        void SetBoardName(int board, string value);
        void SetBoardHardwareRevision(int board, ushort value);
        void SetBoardPartNumber(int board, string value);
        void SetBoardSerialNumber(int board, string value);
        void SetBoardMaterialRevision(int board, string value);
        void SetBoardOfRevision(int board, char value);
        void SetBoardOptionFlags(int board, ushort value);
        /// <summary>Writes the board's header data to its flash.</summary>
        void BoardWrite(int board, string data);
        string GetFpgaVersion(int board);

        /// <summary>The names of the analog bus nodes, comma separated.</summary>
        string GetABusNodeNames();
        double[] MeasureABus(string nodeName, int sampleRate, int samples, int delay, int average);

        /// <summary>The register groups, comma separated.</summary>
        string GetRegisterGroups();
        /// <summary>The registers of a group, comma separated.</summary>
        string GetRegisterNames(string group);
        string GetRegisterDefinition(string group, string register);
        long ReadRegisterByName(string group, string register);
        void WriteRegisterByName(string group, string register, long value, bool forceApply);
        long ReadField(string group, string register, string field);
        void WriteField(string group, string register, string field, long value);
        void LockRegisterByName(string group, string register);
        void UnlockRegisterByName(string group, string register);
        bool RegisterLockedByName(string group, string register);
        void LockField(string group, string register, string field);
        void UnlockField(string group, string register, string field);
        bool FieldLocked(string group, string register, string field);

        /// <summary>The software latches, comma separated.</summary>
        string GetSoftwareLatchNames();
        long ReadSoftwareLatchValue(string latch);
        void WriteSoftwareLatchValue(string latch, long value, bool forceApply);
        bool GetSoftwareLatchLockStatus(string latch);
        void SetSoftwareLatchLockStatus(string latch, bool locked);
    }

    /// <summary>The secure settings of a module (serial number, options).</summary>
    public interface ISecureSettings
    {
        string SerialNumber { get; }
        bool SerialNumberValid { get; }
        string PendingSerialNumber { set; }
        string ManufacturingNumber { get; }
        string OptionSummary { get; }
        string LicenseModelName { get; }
        void AddOption(string options);
        void Clear();
        void Write(SecureWriteType writeType, string authorization);
        bool VerifyCapability(string feature);
    }

    /// <summary>The arguments of a hardware event.</summary>
    public interface IHardwareEventArgs { }

    /// <summary>The status events of an instrument.</summary>
    public interface IStatusEvents { }

    /// <summary>Handles a hardware event of a module.</summary>
    public delegate void HardwareEventHandler(IModule module, IHardwareEventArgs args);

    /// <summary>A module event; a module converts its own event enum to and from this.</summary>
    public enum ModuleEvent { }
    /// <summary>
    /// The receiver's IF output filters. The value is the filter's index (0..3), which the down converter
    /// uses to pick the filter's register setting; the board generations and alignments name the same
    /// four filters differently, so those names share the index. The callers number the filters from the
    /// widest (0 = 160 MHz, 1 = 80 MHz, 2 = 40 MHz, 3 = bypass: the analyzer's IfPath "B160M" ... "B15M");
    /// a name that says a bandwidth has that filter's index.
    /// </summary>
    public enum IfOutputFilters
    {
        BW160_MHz_3190_MHz = 0,
        BW80_MHz_3190_MHz = 1,
        BW40_MHz_3429_MHz = 2,
        BypassFilter = 3,

        OutputBW40 = 2, _45MHz = 2, filter41MHz = 2, stopBand80MHz = 2, Narrow = 0, Narrowest = 0, qtrFilter = 2,
        Flat = 0, Quick = 0, Filter25M_67M = 0, ifOutputLessThanOrEqualTo10MHz = 0,

        OutputBw80 = 1, _90MHz = 1, filter82MHz = 1, stopBand160MHz = 1, Filter_160_MHz = 1, Medium = 1, Widest = 1,
        halfFilter = 1, SlopeLowIf = 1, Thru_Filter_50Hz_Bandwidth = 1, ifOutputLessThanOrEqualTo60MHz = 1,

        OutputBw160 = 0, _180MHz = 0, filter164MHz = 0, stopBand320MHz = 0, Filter_320_MHz = 0, Wide = 2, fullFilter = 0,
        SlopeHighIf = 2, Filter_2 = 2, MBoards_Thruput_2Hz = 2,

        BYPASS = 3, filter21MHz = 3, Filter300M_300kg = 3,
    }

    /// <summary>
    /// The receiver's second IF paths. The value is the path's index, which the down converter uses to pick
    /// the path's register setting; the names of the board generations share the index.
    /// </summary>
    public enum IfFrequencies
    {
        Low = 0,
        High = 1,
        Mid = 2,

        LowIf = 0, LowSideIF = 0, IF1 = 0, _300MHz = 0,
        HighIf = 1, HighSideIF = 1, IF2 = 1, _1400MHz = 1,
        _2000MHz = 2, XOverMinus7p5 = 2,
    }

    /// <summary>The receiver's frequency conversion (mixing) mode.</summary>
    public enum ConversionMode
    {
        Automatic, LowSide, HighSide, Single, Double, Triple, ConvertToIf, ConvertToIfCmplxTrack, Passband,
        OFF = LowSide, ON = HighSide,
    }

    /// <summary>The reference clock source of a module.</summary>
    public enum ClockSources
    {
        Internal, External, Backplane,
        FrontPanel = External, FrontPanelClockIn = External, Reference_10_MHz = Backplane,
    }

    /// <summary>The kind of data a receiver acquisition returns.</summary>
    public enum AcquisitionDataType { Trace, Complex, Spectrum, DEMODULATED }

    /// <summary>The units of returned IQ data.</summary>
    public enum IQUnits { Volts, Ratio, U08_07 }

    /// <summary>The state of a module's list (sequence) operation.</summary>
    public enum ListStatusEnum { }

    /// <summary>How secure settings are written to the module's flash.</summary>
    public enum SecureWriteType { Unlocked, FlashBackup }
}
