/*
 * Flags for sample rate, center frequency and level; values combine with bitwise OR.
 */
using System;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Boards.BBG
{
    [Flags]
    public enum DelayedLoad
    {
        None = 0,
        SampleRate = 64,
        CenterFrequency = 16,
        Level = 2048,
    }
}
