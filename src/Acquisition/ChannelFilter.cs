/*
 * Holds a channel filter's alpha, bandwidth and shape. Out-of-range alpha and bandwidth values
 * throw an exception before they are stored, so the backing fields only ever hold accepted values.
 */
using System;
using Agilent.ModularInstruments.Receiver;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Acquisition
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ChannelFilter : IChannelFilter
    {
        private double mAlpha;
        private double mBandwidth;

        public ChannelFilter()
        {
            // Starts at 1e6 Hz with alpha 0 and no shape, and both values pass the setters'
            // checks.
            Bandwidth = 1e6;
            Alpha = 0;
            Shape = ChannelFilterShapes.None;
        }

        public double Alpha
        {
            get { return mAlpha; }
            set
            {
                if (value < 0 || value > 1)
                    throw new Exception("The Channel Filter Alpha value must be between 0 and 1 inclusive.");

                mAlpha = value;
            }
        }

        public double Bandwidth
        {
            get { return mBandwidth; }
            set
            {
                // Values below 1 Hz, including 0 and negatives, throw; exactly 1 is accepted.
                if (value < 1)
                    throw new Exception("The Channel Filter Bandwidth value must be greater than or equal to 1 Hz.");

                mBandwidth = value;
            }
        }

        public ChannelFilterShapes Shape { get; set; }
    }
}
