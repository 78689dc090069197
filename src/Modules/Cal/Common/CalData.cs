/*
 * Records IF attenuation settings per band and IF channel, and writes them to a file as
 * comma-separated lines. IfAttCollector keeps a list of IFAttInforUnit entries and skips any entry
 * equal to one it already holds. Save joins each entry's ToString output into one text and passes
 * it to DataSaveUtil.Save.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.XPath;


using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Modules.Cal.Common
{
    internal class IFAttInforUnit : IEquatable<IFAttInforUnit>
    {
        internal int Band
        {
            get; set;
        }

        internal IFChannel IFChannel
        {
            get; set;
        }

        /// <summary>
        /// Indicate the IF Att table index.
        /// </summary>
        internal int IFAttIndex
        {
            get; set;
        }

        internal int Att9
        {
            get; set;
        }

        internal double Att11
        {
            get; set;
        }

        /// <summary>
        /// If Band, IFChannel Att9 and Att11 are equal, these two object are equal.
        /// </summary>
        public bool Equals(IFAttInforUnit other)
        {
            if (other == null)
                return false;

            // The IFChannel must be the same instance, not just one with equal contents.
            // IFAttIndex is not compared, so two units that differ only in index count as
            // duplicates.
            if (this.Band == other.Band
                && object.ReferenceEquals(this.IFChannel, other.IFChannel)
                && this.Att9 == other.Att9
                && this.Att11 == other.Att11)
                return true;
            else
                return false;
        }

        public override string ToString()
        {
            // IFChannel must be non-null here. Each line ends with a comma. For example, band 2,
            // index 5, Att9 10 and Att11 3.5 give "2,<path>,<filters>,5,10,3.5,".
            return string.Format("{0},{1},{2},{3},{4},{5},",
                this.Band, this.IFChannel.IfPath, this.IFChannel.IfFilters, this.IFAttIndex, this.Att9, this.Att11);
        }
    }

    /// <summary>
    /// Only for save calibration values to a file.
    /// </summary>

    internal class IfAttCollector
    {
        private List<IFAttInforUnit> _ifAttInfors;

        internal IfAttCollector()
        {
            _ifAttInfors = new List<IFAttInforUnit>();
        }

        public List<IFAttInforUnit> IFAttInformations
        {
            get { return _ifAttInfors; }
            // Replacing the list makes later Add and Save calls work on the new list.
            set { _ifAttInfors = value; }
        }

        public void Add(IFAttInforUnit info)
        {
            // List.Contains calls the IEquatable Equals above, so the first of several equal units
            // is kept. Each call scans the whole list.
            if (!_ifAttInfors.Contains(info))
                _ifAttInfors.Add(info);
        }

        public void Save(string filename)
        {
            StringBuilder strBdr = new StringBuilder();
            foreach (IFAttInforUnit ifAttInfo in _ifAttInfors)
            {
                strBdr.AppendLine(ifAttInfo.ToString());
            }
            DataSaveUtil.Save(filename, strBdr.ToString());
        }
    }
}
