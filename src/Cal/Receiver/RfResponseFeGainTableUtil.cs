using System.Collections.Generic;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    /// <summary>
    /// Util class to create the default FEGainState table.
    /// </summary>
    public class RfResponseFeGainTableUtil
    {
        /// <summary>
        /// Create the default FEGainState table.
        /// </summary>
        /// <param name="ListFEGain"></param>
        /// <param name="startIndex">The start index of the FEGainState.</param>
        /// <param name="feGainStateNumber">The number of the FEGainState need be created.</param>
        /// <param name="bandlist"></param>
        /// <param name="toZero">Whether the create all FEGain PowerList item as zero.</param>
        public static void CreateDefaultFeGainTable(List<FEGain> ListFEGain, int startIndex, int feGainStateNumber, FrequencyBandList bandlist, bool toZero,bool isFast,int port = 0)
        {
            // isFast chooses the three-level table. Otherwise the base table computes amplitudes
            // from the gain index.
            if (!isFast)
            {
                new RfResponseFeGainTableCreate().CreateDefaultFeGainTable(ListFEGain, startIndex, feGainStateNumber, port, bandlist, toZero);
            }
            else
            {
                new FastDefaultTable().CreateDefaultFeGainTable(ListFEGain, startIndex, feGainStateNumber, port, bandlist, toZero);
            }
        }
        /// <summary>
        /// Create the default FEGainState.
        /// </summary>
        /// <param name="ListFEGain"></param>
        /// <param name="feGainIndex">The index of the FEGainState.</param>
        /// <param name="tableNumber">The table number of the FEGainState.</param>
        /// <param name="bandlist"></param>
        /// <param name="toZero">Whether the create FEGainState PowerList item as zero.</param>
        public static void CreateDefaultFeGainState(List<FEGain> ListFEGain, int feGainIndex, int tableNumber, FrequencyBandList bandlist, bool toZero,bool isFast,int port=0)
        {
            // This uses the same choice as the table method, for a single entry.
            if (!isFast)
            {
                new RfResponseFeGainTableCreate().CreateDefaultFeGainState(ListFEGain, feGainIndex, tableNumber, port, bandlist, toZero);
            }
            else
            {
                new FastDefaultTable().CreateDefaultFeGainState(ListFEGain, feGainIndex, tableNumber, port, bandlist, toZero);
            }
        }
    }
}
