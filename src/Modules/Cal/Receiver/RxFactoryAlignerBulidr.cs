/*
 * Builds the top-level receiver RF response alignment and attaches a builder for its per-unit
 * routines.
 */
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Modules.Cal.Receiver
{
    /// <summary>
    /// RxResponseAlignment Factory
    /// </summary>
    public class RxFactoryAlignerBuilder
    {
        /// <summary>
        /// Create RxResponseAlignment by collection and options
        /// </summary>
        /// <param name="collection"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        public IRxRfResponseAlignment Create(RFResponseAlignmentConfigrationUnitCollection collection,
            RfResponseAlignmentOptionsBase options, string alignName)
        {
            // Returns null when there is no collection, the collection has no units, or there are
            // no options.
            if (collection == null || collection.Length < 1 || options == null)
            {
                return null;
            }
            IRxRfResponseAlignment alignment = new RxResponseAlignment();
            alignment.AligConfiguration = collection;
            alignment.Options = options;
            alignment.AlignmentName = alignName;
            // The builder factory currently returns the normal builder, which splits the
            // collection using options.SelectMode.
            alignment.AlignmentsBuilder = new RfResponeBasicAlignmentsBuilderFactory().
                Create(collection, options, alignName);

            return alignment;
        }
    }
}
