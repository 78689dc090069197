/*
 * Declares a debug-print delegate and the contract for turning measured complex data into a
 * response, given a design value, a normalization bin and a sinc-fix switch, with current and
 * default pole-zero data alongside.
 */
using Agilent.ModularInstruments.Core.DspLib;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    internal delegate void PrintDebugInfor(PrintDebugInforArgs e);

    internal interface IDataToResponse
    {
        PoleZeroData PoleOrZero { get; set; }
        PoleZeroData PoleOrZeroDedault { get; set; }
        double[] Var { get; }
        double ProcessWithDefault(double[] data);
        Complex[] DataToResponse(Complex[] data, Complex dsgn, int normBin, bool sincFix);

    }
}
