/*
 * Builds the array of per-unit routines for a configuration collection. It selects a range of
 * units from options.SelectMode and creates one routine per unit through RfResponseBasicFactory.
 */
using System;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Modules.Cal.Receiver
{
    /// <summary>
    /// Classs for creating RfResponseAlignmentBasic Array
    /// </summary>
    public class RfResponeBasicAlignmentsBuilderFactory
    {
        /// <summary>
        /// Create RfResponseAlignmentBasic Array by collection and options
        /// </summary>
        /// <param name="collection"></param>
        /// <param name="option"></param>
        /// <returns></returns>
        public IRxRFResBasicAlignmentsBuilder Create(RFResponseAlignmentConfigrationUnitCollection collection,
            RfResponseAlignmentOptionsBase option, string  alignName)
        {
            // Ignores its arguments and returns a new normal builder.
            return new RfResponseBasicAlignmnetBuilderNoarmal();
        }
    }

    /// <summary>
    /// Normal Alignment
    /// </summary>
    public class RfResponseBasicAlignmnetBuilderNoarmal : IRxRFResBasicAlignmentsBuilder
    {
        /// <summary>
        /// Create Rf Response Alignment Basic array
        /// </summary>
        /// <param name="collection"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        public IRxRfResponseAlignmentBasic[] CreateBasicArray(RFResponseAlignmentConfigrationUnitCollection collection,
            RfResponseAlignmentOptionsBase options, string alignName)
        {
            IRxRfResponseAlignmentBasic[] alignerArr = null;
            // SelectMode at or above the collection length selects every unit. A value above 1
            // selects the single unit at (int)SelectMode - 1, and anything else selects the first
            // unit. With four units: 0 or 1 gives range [0,1), 2.5 gives [1,2), and 4 gives [0,4).
            int maxIndex = ((options.SelectMode >= collection.Length) ? collection.Length :
                            (options.SelectMode > 1.0 ? (int)options.SelectMode : 1));
            int minIndex = ((int)options.SelectMode >= collection.Length ? 0 :
                            (options.SelectMode > 1.0 ? (int)options.SelectMode - 1 : 0));
            alignerArr = new IRxRfResponseAlignmentBasic[maxIndex - minIndex];
            for (int i = 0; i < alignerArr.Length; i++)
            {
                alignerArr[i] = new RfResponseBasicFactory().
                    Create(collection[i+minIndex], options, alignName);
                // Each routine gets its own unit and the shared options after it is created.
                alignerArr[i].AligConfiguration = collection[i+minIndex];
                alignerArr[i].Options = options;
            }

            return alignerArr;
        }
    }
}
