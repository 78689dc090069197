/*
 * Lists the source calibration IDs and declares a reporting contract through which calibration
 * code posts status, errors, progress and graphs and polls for an abort. Also declares plain
 * structs for source frequency, RF channel and module settings. The structs are public but their
 * fields are internal, so outside code can create them but only this assembly can read or set
 * their fields.
 */
using System;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Source
{
    public enum CalIDs_Source
    {
        ABusCal,
        TxVcoTuningCal,
        CModeVoltageCal,
        IqMapCal,
        RfResponseCal,
        RfGainCal,
        IfResponseCal,
        SourceOffsetCal,
        AttLoopbackCal,
        SourceExternalLoopback
    }

    public interface IReporting
    {
        void SetError(string message);
        void UpdateStatus(string message);
        void UpdateProgess(int progress);
        void UpdateStatus(object param, string message);
        void UpdateGraphic(double[] data);
        void SetProgressMax(int max);
        bool CheckAbortion();
    }

    public struct SourceFrequencySetting
    {
        internal double Frequency;
    }

    public struct SourceRfChannelSetting
    {
        internal int ATT1;
        internal int ATT2;
        internal int OutputChannel;
        internal int ATT3_4;
        internal int ATT5;
        internal int ATT6;
        internal int SrcRfio1HiPwrEn;
        internal int SrcRfio1LoPwrEn;
        internal int SrcRfio2HiPwrEn;
        internal int SrcRfio2LoPwrEn;
    }

    public struct TRxSetting
    {
        internal bool m_SourceUseIFCorrection;
        internal bool m_SourceUseOnly1TapIqMapCal;
        internal bool m_SourceEnableCalFilter;
        internal bool m_SourceUseIQMapCalOffsetCorrection;
        internal bool m_SourceUseRfResponseCorrection;
        internal bool m_BBGUseResidualErrorCorrections;
        internal bool m_BBGEnableCCTrim;
        internal bool m_SourceRfChannelLock;
        internal int m_BBGIQDriveLevel_mdB;
        internal RFIOPort m_SourcePortout;
        internal bool m_ReceiverRFIOLoopback;
        internal bool m_ReceiverUseShiftIF;
    }

    public struct TableColumn
    {
        internal string name;
        internal Type type;
    }

    /// <summary>
    /// This generic delegate returns a 2-D array and a 1-D array through out parameters for a table
    /// number, so any method bound to it must assign both before it returns.
    /// </summary>
    public delegate void TransTableNumber2ArrayDelegate<T>(out T[,] array2Dim, out T[] array1Dim, int tableNumber);
}
