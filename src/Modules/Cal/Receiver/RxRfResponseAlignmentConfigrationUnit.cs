/*
 * Declares the contracts of the receiver RF response alignment. A builder makes one basic
 * alignment from a configuration unit, options and a name, or an array of them from a unit
 * collection. Each alignment exposes a frequency band list and calibration points grouped by
 * string key. An aligner holds the analyzer, source, manager and current calibration and does
 * setup, measurement, logging and reporting for them.
 */
using System.Collections.Generic;
using Agilent.ModularInstruments;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver;
using Agilent.MimeVia.ModuleDriver.TRxModule.Receiver;
using Agilent.MimeVia.ModuleDriver.TRxModule.Source;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Modules.Cal.Receiver
{
    public interface IRxRFBasicAlignmentBuilder
    {
        IRxRfResponseAlignmentBasic Create(RFResponseAlignmentConfigrationUnit collection, RfResponseAlignmentOptionsBase options, string alignmentName);
    }

    public interface IRxRFResBasicAlignmentsBuilder
    {
        IRxRfResponseAlignmentBasic[] CreateBasicArray(RFResponseAlignmentConfigrationUnitCollection collection, RfResponseAlignmentOptionsBase options, string alignmentName);
    }

    public interface IRxRfResponseAligner
    {
        AlignMgr AligMgrExecutor { get; set; }
        ReceiverModule Analyzer { get; set; }
        IfOutputFilters MeasuredFilter { get; set; }
        RfResponseAlignmentOptionsBase Options { get; set; }
        SourceModule Source { get; set; }
        PrimaryOutcome Status { get; set; }
        BaseCal ThisCal { get; set; }
        void PreSetup();
        double ReadDUTPower();
        void Reset();
        void SavelogToFile(string name);
        /// <summary>
        /// SetMeasurementPara takes the same index, band and frequency, here in hertz, that the
        /// Point struct carries.
        /// </summary>
        void SetMeasurementPara(int index, int band, double frequencyHZ);
        void StartLog();
        void AddLogInfor(string message);
        void UpdateInfo(StatusMessageFilterLevels level, string message);
        void UpdateProgress(int percentage);
        void UpdateStatus(bool passStatus);
        void UserCleanup();
    }

    /// <summary>
    /// The full alignment holds a unit collection and an array builder. The basic alignment holds a
    /// single unit and adds a progress bar, a measured filter, a progress count and
    /// PreConfiguration.
    /// </summary>
    public interface IRxRfResponseAlignment
    {
        Dictionary<string, List<RXAlignCalPoint>> CalData { get; }
        FrequencyBandList FrequencyBandList { get; }
        RFResponseAlignmentConfigrationUnitCollection AligConfiguration { get; set; }
        IRxRfResponseAligner Aligner { get; set; }
        IRxRFResBasicAlignmentsBuilder AlignmentsBuilder { get; set; }
        string AlignmentName { get; set; }
        RfResponseAlignmentOptionsBase Options { get; set; }
        void RunAlignment();
    }

    public interface IRxRfResponseAlignmentBasic
    {
        Dictionary<string, List<RXAlignCalPoint>> CalData { get; }
        FrequencyBandList FrequencyBandList { get; }
        int TotalPregressNumber { get; }
        RFResponseAlignmentConfigrationUnit AligConfiguration { get; set; }
        IRxRfResponseAligner Aligner { get; set; }
        RfResponseAlignmentOptionsBase Options { get; set; }
        AlignmentProgressBar ProgressBar { get; set; }
        IfOutputFilters MeasureFilter { get; set; }
        void PreConfiguration();
        void RunAlignment();
    }
}
