/*
 * Builds FrequencyBandList objects for receiver RF response alignment. It reads each unit's
 * frequency index XML and combines the lists of every unit in a configuration collection. It uses
 * a fixed six-point list (0 to 5 GHz in 1 GHz steps) when a read in Get throws or when the default
 * is asked for.
 */
using System.Linq;
using Agilent.MimeVia.ModuleDriver.TRxModule.Modules.Cal.Receiver;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    internal class FrequencyListUtil
    {
        /// <summary>
        /// Reads the frequency index XML that cfg names. If anything in the try block throws,
        /// including a null cfg, it returns the fixed fallback list, so callers get a list rather
        /// than an exception.
        /// </summary>
        internal static FrequencyBandList Get(RfResposneAlignmentFileConfigure cfg)
        {
            try
            {
                return RxXMLReadUitl.ReadFreqIndexXML(string.Empty,cfg.FileName,cfg.TrxCfg);
            }
            catch
            {
                // Fallback makes six Add(0, f) calls with f = 0, 1e9, 2e9, 3e9, 4e9 and 5e9, the
                // same points GetDefaultFrequencyList builds.
                FrequencyBandList list = new FrequencyBandList();
                for (int i = 0; i < 6;i++ )
                {
                    double f = 1e9*i;
                    list.Add(0,f);
                }
                return list;
            }
        }

        /// <summary>
        /// Returns null for a null or empty collection. Otherwise it gets each non-null unit's list
        /// through Get, with that method's fallback, and passes it to Add on one new list; null
        /// units are skipped.
        /// </summary>
        internal static FrequencyBandList GetFrequencyList(RFResponseAlignmentConfigrationUnitCollection collection)
        {
            if (collection == null || collection.Length < 1)
            {
                return null;
            }
            FrequencyBandList list = new FrequencyBandList();
            for (int i = 0; i < collection.Length; i++)
            {
                if (collection[i] != null)
                {
                    list.Add(FrequencyListUtil.Get(collection[i].FrequencyIndex));
                }
            }
            return list;
        }

        /// <summary>
        /// Looks up the unit collection stored under alignName. When that collection is null or
        /// empty, it falls back to the first configuration entry, not to the default list.
        /// </summary>
        internal static FrequencyBandList GetFrequencyList(string alignName)
        {
            RFResponseAlignmentConfigrationUnitCollection collection = RxAlignConstant.RxAlignConfiguration.RfResponseAdditionalCfg.Configuration[alignName];
            if (collection == null || collection.Length < 1)
            {
                return GetFrequencyList(false);
            }
            return GetFrequencyList(collection);
        }

        /// <summary>
        /// true gives the fixed default list. false uses the first configuration entry's
        /// collection, and the result is null if that collection is null or empty.
        /// </summary>
        internal static FrequencyBandList GetFrequencyList(bool todefult)
        {
            if (todefult)
            {
                return GetDefaultFrequencyList();
            }
            return GetFrequencyList(RxAlignConstant.RxAlignConfiguration.RfResponseAdditionalCfg.Configuration.FirstOrDefault().Value);
        }

        internal static FrequencyBandList GetDefaultFrequencyList()
        {
            FrequencyBandList list = new FrequencyBandList();
            for (int i = 0; i < 6; i++)
            {
                double f = 1e9 * i;
                list.Add(0, f);
            }
            return list;
        }
    }
}
