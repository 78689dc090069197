/*
 * Pairs a TRxConfig with a file name for one receiver RF response alignment input. The class is
 * marked Serializable, and its constructors build an empty instance, a copy, or one from both
 * values.
 */
using System;
using Agilent.MimeVia.ModuleDriver.TRxModule.Common;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Modules.Cal.Receiver {
    [Serializable()]
    public class RfResposneAlignmentFileConfigure {
        internal TRxConfig TrxCfg { get; set; }
        internal string FileName { get; set; }

       
        internal RfResposneAlignmentFileConfigure() { }
        /// <summary>
        /// Copies both properties from cfg; a null cfg throws NullReferenceException.
        /// </summary>
        internal RfResposneAlignmentFileConfigure(RfResposneAlignmentFileConfigure cfg) {
            TrxCfg = cfg.TrxCfg;
            FileName = cfg.FileName;            
        }
        internal RfResposneAlignmentFileConfigure(TRxConfig cfg, string name) {
            TrxCfg = cfg;
            FileName = name;
        }
    }
}
