using System;
using System.Collections.Generic;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    /// <summary>
    /// The RF response of one front end gain state: the measured amplitude at each band/frequency point,
    /// with the table number and the RF port the data belongs to. Stored with the calibration objects.
    /// </summary>
    [Serializable]
    public class FEGain : ICloneable
    {
        #region Fields

        /// <summary>
        /// The front end gain state (dB) this response belongs to.
        /// </summary>
        public int FEGainState;

        /// <summary>
        /// The calibration table number of this gain state.
        /// </summary>
        public int tablenumber;

        /// <summary>
        /// The RF port (path) the data was aligned on.
        /// </summary>
        public int port;

        /// <summary>
        /// The response points, ordered by band and frequency.
        /// </summary>
        public List<Point> PointList;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the number of bands in the point list (each change of band counts once).
        /// </summary>
        public int MaxBandNumber
        {
            get
            {
                int num = 0;
                // Starting from int.MinValue makes the first point always count. Only changes are
                // counted, so bands 0, 0, 1, 0 give 3.
                int lastBand = int.MinValue;
                if (PointList != null)
                {
                    foreach (Point p in PointList)
                    {
                        if (p.band != lastBand)
                        {
                            num++;
                            lastBand = p.band;
                        }
                    }
                }
                return num;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Shallow copy: the copy shares the point list with this object.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }

        /// <summary>
        /// Deep copy: the copy has its own point list.
        /// </summary>
        public FEGain DeepClone()
        {
            FEGain clone = (FEGain)MemberwiseClone();
            // A new list, so adding or removing points on the clone leaves this object's list
            // untouched.
            clone.PointList = (PointList == null) ? null : new List<Point>(PointList);
            return clone;
        }

        #endregion
    }

    /// <summary>
    /// Helpers on lists of <see cref="FEGain"/>.
    /// </summary>
    public static class FEGainListExtension
    {
        /// <summary>
        /// Returns an independent copy of the list and of every gain state in it.
        /// </summary>
        public static List<FEGain> DeepClone(this List<FEGain> list)
        {
            // Null entries stay null in the copy.
            return (list == null) ? null : list.ConvertAll(fegain => fegain?.DeepClone());
        }
    }
}
