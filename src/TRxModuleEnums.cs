/*
 * Declares module-wide types: RF input filters and paths, a COM error code with descriptions, LO
 * filter ranges, alignment bandwidths, and delegates for temperature change notices and
 * temperature queries.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Agilent.MimeVia.ModuleDriver.TRxModule
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public enum RfInputFilters
    {
        _1000MHz,
        _2000MHz,
        _3200MHz,
        _3900MHz,
        _4500MHz,
        _6000MHz,
    }

    public enum RfInputPaths
    {
        PreAmp,
        Bypass,
        /// <summary>
        /// Alias of PreAmp with the same value, so either spelling selects the same path.
        /// </summary>
        Preamp = PreAmp,
    }

    [ComVisible(true)]
    [System.Reflection.Obfuscation(Exclude = true)]
    public enum TRxModuleErrorEnums
    {
        [Description("No Error.")]
        NoError = 0,
        [Description("Internal Application Error")]
        InternalApplicationError = -2147205112,
    }

    public delegate void TemperatureChangeDelegate(TemperatureSubscription subscription);

    /// <summary>
    /// Takes a temperature ID and a flag for whether a cached reading may be used, and returns the
    /// temperature as a double.
    /// </summary>
    public delegate double TemperatureQueryDelegate(int tempId, bool useTempCache);

    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum _2LoFilter
    {
        range0,
        range1,
        range2,
        range3,
    }

    public enum _AlignBW
    {
        _12p5MHz,
        _25MHz,
        _50MHz,
        _100MHz,
        _200MHz,
    }
}
