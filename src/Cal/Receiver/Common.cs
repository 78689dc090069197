/*
 * Delegates for receiver calibration: a Truncate over jagged Complex arrays, distinct from the
 * flat-array Truncate in Cal.Common, plus progress and graph updates and a mapping from filter to
 * index.
 */
namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    #region Private types

    public delegate Agilent.ModularInstruments.Core.DspLib.Complex[][] Truncate(Agilent.ModularInstruments.Core.DspLib.Complex[][] response, int index);
    internal delegate void UpdateGraphDelegate(updateProgressArgs e, double[] data);
    internal delegate void UpdateProgress(updateProgressArgs e);
    public delegate int IfoutputFilterToIndexMethods(ModularInstruments.IfOutputFilters filter);


    #endregion

}
