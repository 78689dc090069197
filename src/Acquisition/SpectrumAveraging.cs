/*
 * Holds spectrum averaging settings (averaging type, count, duration and overlap), starting with
 * averaging off and a count of 10.
 */
using System;
using Agilent.ModularInstruments.Receiver;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Acquisition
{
    [System.Runtime.InteropServices.ComVisible(false)]
    internal sealed class SpectrumAveraging : ISpectrumAveraging
    {
        int mCount;
        public SpectrumAveraging()
        {
            AveragingType = SpectrumAveragingTypes.Off;
            Count = 10;
        }

        public SpectrumAveragingTypes AveragingType { get; set; }
        /// <summary>
        /// Only negative values are rejected, with a plain Exception; zero is accepted and stored.
        /// </summary>
        public int Count
        {
            get
            {
                return mCount;
            }

            set
            {
                if (value < 0)
                {
                    throw new Exception(
                        @"The spectrum averaging Count must be greater than 0.");
                }

                mCount = value;
            }
        }
        /// <summary>
        /// Duration and Overlap are stored as given, without checks, and start at 0.
        /// </summary>
        public double Duration { get; set; }
        public double Overlap { get; set; }
    }
}
