/*
 * Carries one band's alignment frequencies and IF attenuation index. CompareTo orders instances by
 * band number only, so sorting a list of them puts the bands in ascending order.
 */
namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    using System;

    /// <summary>
    /// single band slope and tolerence dertermine data
    /// </summary>
    internal class SingleBandAlignmentData : IComparable
    {
        private double[] mFrequencies;
        internal int Band
        {
            get;
            set;
        }

        internal int IFAttIndex
        {
            get;
            set;
        }

        internal double[] Frequencies
        {
            get
            {
                return mFrequencies;
            }
            set
            {
                mFrequencies = value;
            }
        }

        /// <summary>
        /// Casts obj directly, so passing an object of any other type throws instead of returning a
        /// result.
        /// </summary>
        public int CompareTo(object obj)
        {
            return Band.CompareTo(((SingleBandAlignmentData)obj).Band);
        }
    }
}
