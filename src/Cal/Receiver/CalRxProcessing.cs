/*
 * Lists the receiver calibration IDs and declares copyable contracts for step-calibration data per
 * IF path and per signal path, plus delegates that give a table name or an IF center frequency for
 * a path index. CalIDs_Receiver takes its numbers from declaration order, from ABusCal at 0 to
 * ConversionGain at 13, so inserting an ID shifts every later one.
 */
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.DownConverter;
using Agilent.ModularInstruments.Core.DspLib;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    public enum CalIDs_Receiver
    {
        ABusCal,
        RxVcoTuningCal,
        VcoPowerLevelCal,
        LoNulling,
        StepCal,
        AttenCal,
        RfResponseAlignment,
        RfResponse,
        RfResponseDyn,
        IfSlopeCal,
        RfBurstCal,
        RfDanlCalcIndex,
        RfResponseFastDyn,
        ConversionGain
    }

    internal interface IStepCalDataVersusIFPathes
    {
        PoleZeroData PoleAndZero { get; set; }
        int[][] NullingDac { get; set; }
        IStepCalDataVersusIFPathes Copy();
    }

    internal interface IStepCalDataVersusPath
    {
        IfAttenSetting IFAttIndex { get; set; }
        double FullScaleDBm { get; set; }
        double LoFeedthrough { get; set; }
        double Evm { get; set; }
        Complex[] Filt { get; set; }
        int NormlIndex { get; set; }
        IStepCalDataVersusPath Copy();
    }
    internal enum StepCalDataName
    {
        Up,
        Middle,
        Down,
        None
    }


    public delegate string TableName(int PathIndex);
    public delegate double GetIFCenterFrequency(int path);
}
