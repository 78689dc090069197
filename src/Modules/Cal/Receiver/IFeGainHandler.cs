/*
 * Declares a handler that takes a list of FEGain entries and returns a list, with a settable
 * reference list, a file name and a SaveFile switch beside it.
 */
using System.Collections.Generic;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver;


namespace Agilent.MimeVia.ModuleDriver.TRxModule.Modules.Cal.Receiver
{
    #region IFeGainHandler, FeGainWriter and FeGainless
    internal interface IFeGainHandler
    {
        bool SaveFile { get; set; }
        string FileName { get; set; }
        List<FEGain> ReferenceList { get; set; }
        List<FEGain> Handle(List<FEGain> fegainList);
    }
    #endregion
}
