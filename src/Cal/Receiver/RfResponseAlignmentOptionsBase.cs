/*
 * Carries the settings that RfResponseAlignmentBase.Align reads to choose between calibrating,
 * comparing, response testing and CSV export. The whole object is also handed to the aligner
 * factory and the aligner. The constructor sets every property except ResponseTest, which keeps
 * the bool default of false.
 */
#region Using Directives

using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;
using System.Reflection;
using A = Agilent.MimeVia.ModuleDriver.TRxModule;


#endregion

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    #region RF Response Alignment Options Base
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class RfResponseAlignmentOptionsBase : AlignmentOptionsBase
    {
        #region Contructors
        /// <summary>
        /// Defaults switch off all exports and tests; SelectMode starts at 1, IFFilter at 0 and
        /// SingleState empty.
        /// </summary>
        public RfResponseAlignmentOptionsBase()
            : base()
        {
            Plot = false;
            ExportCalData = false;
            SaveLog = false;
            ExportOriginalCalData = false;
            ExportRawCalData = false;
            SingleState = "";
            IFFilter = 0;
            UseTempCorrection = false;
            SelectMode = 1;
            RunCompTest = false;
            UseShiftCorrestion = false;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// When true, Align stores nothing and only exports the measured data.
        /// </summary>
        public bool ResponseTest { get; set; }
        public bool Plot {get; set; }
        /// <summary>
        /// Writes the merged, compared or response data after a run, depending on the mode.
        /// </summary>
        public bool ExportCalData { get; set; }
        /// <summary>
        /// When true, Align writes the current stored data and returns without measuring.
        /// </summary>
        public bool ExportOriginalCalData { get; set; }
        /// <summary>
        /// Writes the aligner's full measured data before it is merged or compared.
        /// </summary>
        public bool ExportRawCalData { get; set; }
        public bool SaveLog { get; set; }
        public bool UseShiftCorrestion {get;set;}
        public bool UseTempCorrection { get; set; }
        public bool RunCompTest { get; set; }
        public double SelectMode { get; set; }
        public string SingleState { get; set; }
        public double IFFilter { get; set; }
        #endregion
    }
    #endregion
}
