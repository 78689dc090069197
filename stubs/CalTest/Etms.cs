// Stand-in for the ETMS test-system interfaces (Agilent.Etms.*) that the project's factory drivers implement.
using System.Collections.Generic;

namespace Agilent.Etms.Drivers.Interfaces
{
    /// <summary>Direct I/O to an instrument.</summary>
    public interface IDirectIO { }
}

namespace Agilent.Etms.MeasurementDrivers.Interfaces
{
    /// <summary>A source attenuator of the M9430x.</summary>
    public enum M9430xAttenuator { }

    /// <summary>A source vernier level.</summary>
    public enum VernierLevelEnum { }

    /// <summary>The device-under-test driver of an M9430x: calibration arrays, latches, bands and corrections.</summary>
    public interface IM9430xDutDriver
    {
        IIqWaveformAnalyzer Analyzer { get; }
        int AttenLatchVal(double attenVal, M9430xAttenuator whichAtten);
        double AttenValue_dB(int attenLatchVal, M9430xAttenuator whichAtten);
        string FEGainState { get; set; }
        bool FEGainStateAutoMode { get; set; }
        string GenerateDateOfCalString();
        List<double> GetCalArray(string calArrayName);
        int GetCalArraySize<T>(T calArrayName);
        List<double> GetCalRow(string calArrayName, int start, int length);
        List<List<double>> GetTwoDimCalArray(string calArrayName);
        void InitAndWriteCalArray(string calArrayName, List<double> calArray, double value);
        void InitAndWriteCalArray(string calArrayName, List<List<double>> calArray, double value);
        void InitCalArray(int calfile);
        double IqPowerSetting_mdB { get; set; }
        void LockLatch(string latchName);
        bool LockLatchState(string latchName);
        string AssertLatch();
        void LockRxFrequencyBand(int bandNumber);
        void LockTxFrequencyBand(int HWBandNumber, int SWBandNumber);
        double ReadCal<T>(T calArrayName, int index);
        double ReadLatch(string latchName);
        void RefreshCals();
        void RestoreCalArray<T>(T calArrayName);
        string RfPathSettingRx { get; set; }
        string RfPathSettingTx { get; set; }
        bool RxFlatnessComp { get; set; }
        bool RxTempComp { get; set; }
        void SetCalArraySize(string calArrayName, int numerOfElements);
        IObtSource Source { get; }
        void StoreCal<T>(T calArrayName);
        void UnlockLatch(string latchName);
        void UnlockRxFrequencyBand();
        void UnlockTxFrequencyBand();
        bool UseTxIqMapCorrection { get; set; }
        bool UseTxRfGainCorrection { get; set; }
        bool UseTxTemperatureCorrection { get; set; }
        void WriteCal<T>(T calArrayName, int index, double value);
        void WriteCalArray(string calArrayName, List<double> calArray);
        void WriteCalArray(string calArrayName, List<List<double>> calArray);
        bool FindLatch(string latchName);
        void WriteLatch(string latchName, ulong value);
        void WriteLatch(string latchName, string value);
        void WriteLatch(string latchName, int value);
        void WriteLatch(string latchName, double value);
        bool DevicePresent(string deviceName);
        int RfioHwRev { get; }
        void RunAlignmentPiece(string alignment);
        bool UseTxIfCompCorrection { get; set; }
        void StoreTxCalArrays();
        void InitializeAbus();
        int BoardHwRev(int hwId);
        string GetHeaderInfo(int hwId);
    }

    /// <summary>On-board test access: calibration arrays and latches.</summary>
    public interface IObt
    {
        List<double> GetCalArray(string calArrayName);
        int GetCalArraySize<T>(T calArrayName);
        List<double> GetCalRow(string calArrayName, int start, int length);
        List<List<double>> GetTwoDimCalArray(string calArrayName);
        void RestoreCalArray(string calArrayName);
        void StoreCal<T>(T calArrayName);
        double ReadCal<T>(T calArrayName, int index);
        void WriteCal<T>(T calArrayName, int index, double value);
        void InitCalArray<T>(T calArrayName);
        void WriteCalArray(string calArrayName, List<List<double>> calArray);
        void WriteCalArray(string calArrayName, List<double> calArray);
        void InitAndWriteCalArray(string calArrayName, List<double> calArray, double value);
        void InitAndWriteCalArray(string calArrayName, List<List<double>> calArray, double value);
        void RefreshCals();
        void SetCalArraySize(string calArrayName, int numberOfElements);
        void LockLatch(string latchName);
        bool LockLatchState(string latchName);
        double ReadLatch(string latchName);
        void UnlockLatch(string latchName);
        void WriteLatch(string latchName, double value);
        bool FindLatch(string latchName);
        void WriteLatch(string latchName, int value);
        void WriteLatch(string latchName, string value);
        string AssertLockStatus();
    }

    /// <summary>A signal source under test.</summary>
    public interface IObtSource
    {
        bool AlcHold { get; set; }
        bool AlcOpen { get; set; }
        string AlcPowerSearchRef { get; set; }
        double Amplitude_dBm { get; set; }
        bool AttenHoldState { get; set; }
        int AttenStep { set; }
        double BBFreqOffset { get; set; }
        bool DigModState { get; set; }
        void DoPowerSearch();
        double Frequency_MHz { get; set; }
        bool InternalFrequencyReference { get; set; }
        bool IsDigital { get; }
        double MaxFrequency_MHz { get; }
        double MinFrequency_MHz { get; }
        bool RFState { get; set; }
        void SetVernier(VernierLevelEnum vernier);
        double GetVernier(VernierLevelEnum vernier);
        double SynthFrequency_MHz { set; }
        bool Unleveled { get; }
        void PlayDigWaveform(string waveformName, string fileName);
        bool ARBState { get; set; }
        void ChangeArbLoadDirectory(string fullDirectoryName);
        void DeleteAllArb();
        void DeleteArb(string arbName);
        void LoadArbWaveform(string waveFormName);
    }

    /// <summary>An IQ waveform (spectrum) analyser.</summary>
    public interface IIqWaveformAnalyzer
    {
        int FFTSize { get; set; }
        int MeasurePoints { get; }
        bool AdcDitherAuto { get; set; }
        bool AdcDitherState { get; set; }
        bool AttenAuto { get; set; }
        int Attenuation { get; set; }
        string AutoAlign { get; set; }
        bool AutoRange { get; set; }
        bool AveragingOn { get; set; }
        bool BandMarkerOn { get; set; }
        double DigIfBw_kHz { get; set; }
        string FrequencyReference { get; set; }
        double Frequency_MHz { get; set; }
        string IfPath { get; set; }
        double MarkerFrequency { get; set; }
        double MarkerPower { get; }
        double PeakPower { get; }
        double MeanPower_dBm { get; }
        double MeasTime_ms { set; }
        int NumAverages { get; set; }
        double PkToMeanPower_dB { get; }
        double ReferenceLevel_dBm { get; set; }
        bool SweepContinuous { get; set; }
        bool TrigCont { get; set; }
        double YScale_dB { get; set; }
        void Reset();
        void ModePreset();
        void MarkerSetBand(double start, double stop);
        void RestartMeasurement();
        void RunAlignment(string AlignmentName);
        void RunAlignment(int AlignmentID);
        void InitiateMeasurement();
        double[] ReadTrace();
        bool OverloadCond { get; }
        double BurstAbsTriggerLevel { get; set; }
        string TriggerType { get; set; }
        double VideoTriggerLevel { get; set; }
        bool statusOperCond { get; }
        void OperationComplete();
        int Timeout_ms { get; set; }
    }
}

