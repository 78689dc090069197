/*
 * A serializable value type that holds one point's index, band, frequency and amplitude.
 */
using System;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    [Serializable] public struct Point
    {
        public int index;
        public int band;
        public double frequency;
        public double amp;
    }
}
