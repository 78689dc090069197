/*
 * Contracts for saving calibration data: creating and reporting a save directory, turning a file
 * name into a local path, and giving a target path with its text. Also declares delegates for a
 * file message and for cutting a complex response at an index.
 */
using Agilent.ModularInstruments.Core.DspLib;


namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common
{
    public interface IDataSaveDirectoryCreator
    {
        string CreatDirectory();
        string Directory { get; }
    }
    public interface IGetFileNameWithLocalPath
    {
        string FileName(string fileName);
    }

    #region Rcvr Calibrations as IDataToBeSaved
    public interface IDataToBeSave
    {
        string FilePath { get; }
        string FormatToString();
    }


    #endregion

    public delegate string CreateFileMessageDelegate();

    internal delegate Complex[] Truncate(Complex[] response, int index);

}
