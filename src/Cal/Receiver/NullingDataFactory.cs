/*
 * Builds default LO nulling data from the path configurations: one LoNullingData per IF path,
 * holding a copy of its frequency list and reset adjustments.
 */
using Agilent.ModularInstruments;
using System.Collections.Generic;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    class NullingDataFactory
    {
        internal static Dictionary<IfFrequencies, LoNullingData> CreateNullingData(NullingIFPathCfg[] cfgs)
        {
            Dictionary<IfFrequencies, LoNullingData> nullingData=null;
            if(cfgs!=null)
            {
                nullingData = new Dictionary<IfFrequencies, LoNullingData>();
                foreach(NullingIFPathCfg cfg in cfgs)
                {
                   // Entries are keyed by IF path, so a later config with the same path replaces
                   // an earlier one. Null cfgs returns null, and an empty array returns an empty
                   // dictionary.
                   nullingData[cfg.IFPath.IfPath] = new LoNullingData();
                   nullingData[cfg.IFPath.IfPath].IfFrequency = cfg.IFPath.IfPath;
                   nullingData[cfg.IFPath.IfPath].FistIFFrequency = cfg.IFPath.FrequencyOfIfPath;
                   nullingData[cfg.IFPath.IfPath].Frequencis = (double[])cfg.NullingFrequency.Frequencies.Clone();
                   nullingData[cfg.IFPath.IfPath].ResetAdjusetmentToDefault();
                }
            }
            return nullingData;

        }
    }
}
