using System.Data;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver {
    /// <summary>
    /// Implements a base class for the step cal tables.
    /// </summary>
    internal abstract class StepCalTableTableBase : BaseTable<StepCalData> {
        protected IRxIFChannels mStepCfg;
        /// <summary>
        /// Derived step cal tables read the channel config through mStepCfg; index and name pass
        /// unchanged to BaseTable.
        /// </summary>
        internal StepCalTableTableBase(DataSet dataSet, int tableIndex, string name, IRxIFChannels cfg)
            : base(dataSet, tableIndex, name) {

            mStepCfg = cfg;
            }
    }
}
