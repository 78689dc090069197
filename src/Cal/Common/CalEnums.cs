/*
 * Enums for calibration: data sources as combinable flags, the outcome of a run, message filter
 * levels and the result of a binary search step.
 */
using System;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common
{
    [Flags]
    public enum CalDataSources
    {
        Default=1,
        Factory = 2,
        User = 4,
        Align = 8,

        File = 16,
        Internal = 32,
        DebugFile = 64
    }

    public enum PrimaryOutcome
    {
        NotRun,
        Incomplete,
        Complete,
        Pass,
        Fail,
        Invalid,
        Error,
        Abort
    }

    /// <summary>
    /// Each level includes every bit of the levels below it (PassFail 1, DataAndResults 3,
    /// DataPoints 7, Verbose 15), so (level &amp; PassFail) != 0 holds for every level except Off.
    /// </summary>
    public enum StatusMessageFilterLevels
    {
        Off = 0x00,
        PassFail = 0x01,
        DataAndResults = 0x02 + 0x01,
        DataPoints = 0x04 + 0x02 + 0x01,
        Verbose = 0x08 + 0x04 + 0x02 + 0x01
    }

    internal enum BinarySearchResult
    {
        Stop,
        Low,
        High
    }
}
