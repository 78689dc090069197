/*
 * Lists the marker choices, None and M1 to M4, with each value equal to its marker number.
 */
using System.Reflection;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Source {
    using Agilent.ModularInstruments.Utility;

    [Obfuscation(Exclude = true)]
    public enum Marker {
        [Description("None")]
        None = 0,
        [Description("M1")]
        One = 1,
        [Description("M2")]
        Two = 2,
        [Description("M3")]
        Three = 3,
        [Description("M4")]
        Four = 4
    }
}
