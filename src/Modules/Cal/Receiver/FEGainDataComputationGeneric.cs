/*
 * Pass-through FE gain handler: Handle returns the given list unchanged, and ReferenceList,
 * SaveFile and FileName are plain stored values with no cloning or Prepare step.
 */
using System.Collections.Generic;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Modules.Cal.Receiver
{
    internal class FeGainDataComputationGeneric : IFeGainHandler
    {
        #region IFeGainHandler Members

        /// <summary>
        /// The same list instance comes back, so callers get no copy.
        /// </summary>
        public List<FEGain> Handle(List<FEGain> fegainList)
        {
            return fegainList;
        }

        #endregion

        #region IFeGainHandler Members


        public List<FEGain> ReferenceList
        {
            get;
            set;
        }

        #endregion

        #region IFeGainHandler Members

        public bool SaveFile
        {
            get;
            set;
        }

        public string FileName
        {
            get;
            set;
        }

        #endregion
    }
}
