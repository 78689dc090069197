using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Agilent.MimeVia.ModuleDriver.TRxModule.Common;
using Agilent.MimeVia.ModuleDriver.TRxModule.Modules.Cal.Receiver;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    /// <summary>
    /// Reads the XML files that drive the RF response alignment. Each file is read from the folder given
    /// (when it holds the file) or else from the embedded resource of the configuration.
    /// <list type="bullet">
    /// <item>Frequency index: <c>&lt;Point Band="0" Frequency="1.0e9"/&gt;</c> elements (frequency in Hz), in table order.</item>
    /// <item>Data points: <c>&lt;Datapoint FeGainState="-44" Measurement="CALIBRATE"/&gt;</c> elements, in execution order.</item>
    /// <item>Calculations: <c>&lt;Calculation FeGainState="32*"&gt;&lt;Term State="30" Sign="+"/&gt;...&lt;/Calculation&gt;</c> elements.</item>
    /// </list>
    /// </summary>
    public static class RxXMLReadUitl
    {
        #region Public methods

        /// <summary>
        /// Reads the alignment frequencies and their bands.
        /// </summary>
        /// <param name="path">The folder to look in first; empty to use the embedded resource only.</param>
        /// <param name="fileName">The file (resource) name.</param>
        /// <param name="trxCfg">The configuration whose resource is used.</param>
        public static FrequencyBandList ReadFreqIndexXML(string path, string fileName, TRxConfig trxCfg)
        {
            FrequencyBandList list = new FrequencyBandList();
            // Descendants finds Point elements at any depth, in document order, and the list keeps
            // that order.
            foreach (XElement point in Load(path, fileName, trxCfg).Descendants("Point"))
            {
                // Band is parsed as a double and truncated, so "2.7" becomes band 2.
                list.Add(new FrequencyBand()
                {
                    BandIndex = (int)ToDouble(point, "Band"),
                    Frequency = ToDouble(point, "Frequency")
                });
            }
            return list;
        }

        /// <summary>
        /// Reads the alignment steps (gain state and action).
        /// </summary>
        public static List<RXAlignDatapoint> ReadDatapointXML(string path, string fileName, TRxConfig trxCfg)
        {
            // Measurement is trimmed and upper-cased, so " calibrate " becomes "CALIBRATE".
            // FeGainState is kept exactly as written.
            return Load(path, fileName, trxCfg).Descendants("Datapoint")
                .Select(item => new RXAlignDatapoint()
                {
                    FeGainState = Attribute(item, "FeGainState"),
                    Measurement = Attribute(item, "Measurement").Trim().ToUpperInvariant()
                }).ToList();
        }

        /// <summary>
        /// Reads the calculated gain states: for each state name, the terms that add up to its data.
        /// </summary>
        public static Dictionary<string, List<RXAlignCalcTerm>> ReadCalculationsXML(string path, string fileName, TRxConfig trxCfg)
        {
            Dictionary<string, List<RXAlignCalcTerm>> calculations = new Dictionary<string, List<RXAlignCalcTerm>>();
            foreach (XElement calculation in Load(path, fileName, trxCfg).Descendants("Calculation"))
            {
                // A repeated FeGainState replaces the earlier entry, so the last one wins. A
                // Calculation with no Term gets an empty list.
                calculations[Attribute(calculation, "FeGainState")] = calculation.Elements("Term")
                    .Select(term => new RXAlignCalcTerm()
                    {
                        State = Attribute(term, "State"),
                        Sign = Attribute(term, "Sign").Trim()
                    }).ToList();
            }
            return calculations;
        }

        #endregion

        #region Private methods

        private static XDocument Load(string path, string fileName, TRxConfig trxCfg)
        {
            // A null or empty path gives no local file, so only the embedded resource is read.
            string localFile = string.IsNullOrEmpty(path) ? null : Path.Combine(path, fileName);
            using (Stream stream = TRxModuleUtility.ReadFromFileOrEmbeddedResource(fileName, localFile, trxCfg))
            {
                return XDocument.Load(stream);
            }
        }

        private static string Attribute(XElement element, string name)
        {
            XAttribute attribute = element.Attribute(name);
            if (attribute == null)
            {
                // A missing attribute fails the whole read, naming both the element and the
                // attribute.
                throw new FormatException(string.Format("Element {0} has no attribute {1}", element.Name, name));
            }
            return attribute.Value;
        }

        private static double ToDouble(XElement element, string name)
        {
            // Invariant culture lets "1.0e9" parse on any locale. Float accepts a sign, a decimal
            // point and an exponent, but not thousands separators.
            return double.Parse(Attribute(element, name), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        #endregion
    }
}
