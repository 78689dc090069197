/*
 * Builds the receiver step-cal table set: one shared DataSet and IF channel configuration go to
 * five sub-tables, each with its own index and name, stored in the inherited table array.
 */
using System.Data;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver {
    /// <summary>
    /// Implements the receiver step cal calibration data table.
    /// </summary>
    internal class StepCalTable : Cal.Common.BaseTables<StepCalData> {
        private IRxIFChannels mStepCfg;

        internal StepCalTable(DataSet dataSet, IRxIFChannels cfg)
            : base(dataSet) {

            mStepCfg = cfg;
            // Indices run 1 to 5 in array order, and each sub-table receives the same
            // configuration object.
            mTables = new Cal.Common.BaseTable<StepCalData>[] {
                new StepCalTablePath(dataSet, 1, "PathParameters",mStepCfg),
                new StepCalTableFilte(dataSet, 2, "FiltResponse",mStepCfg),
                new StepCalTablePoleZero(dataSet, 3, "PolesAndZeros",mStepCfg), 
                new StepCalTableNulling(dataSet, 4, "LoNulling",mStepCfg),
                new StepCalTablePathOthers(dataSet, 5, "others",mStepCfg)
            };
        }
    }
}
