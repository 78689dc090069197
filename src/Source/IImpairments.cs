using System.Reflection;
using System.Runtime.InteropServices;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Source {

    /// <summary>
    /// Exposed to COM, where callers bind to vtable slots in declaration order. Add members only at
    /// the end and keep existing signatures. Offsets are in volts. GainRatioDcAlignment is Q-path
    /// gain over I-path gain, so 1.0 means the two paths match.
    /// </summary>
    [ComVisible(true)]
    [Obfuscation(Exclude = true)]
    public interface IImpairments {
        /// <summary>
        /// Analog modulator temperature at last DC Cal in degrees celcius.
        /// </summary>
        double DCAlignmentTemperature { get; set; }

        /// <summary>
        /// I Offset value from last DC Cal. (V)
        /// </summary>
        double IOffsetDcAlignment { get; set; }

        /// <summary>
        /// Q Offset value from last DC Cal. (V)
        /// </summary>
        double QOffsetDcAlignment { get; set; }

        /// <summary>
        /// Gain value from last DC Cal. (Q-path/I-path)
        /// </summary>
        double GainRatioDcAlignment { get; set; }
        
        /// <summary>
        /// Quadrature value from last DC Cal.
        /// </summary>
        double QuadratureDcAlignment { get; set; }

        /// <summary>
        /// Manually applied I Offset impairment. (V)
        /// </summary>
        double IOffset { get; set; }

        /// <summary>
        /// Manually applied Q Offset impairment. (V)
        /// </summary>
        double QOffset { get; set; }

        /// <summary>
        /// True to apply Manual impairments. NOTE that impairments are additive.
        /// If DC alignment Cals have been applied they are combined additively with any manually applied impairments. 
        /// </summary>
        bool Enabled { get; set; }

        /// <summary>
        /// Manual Ratio impairment (Q-path/I-path). Requires low-level support. Not used at this time.
        /// </summary>
        double Ratio { get; set; }

        /// <summary>
        /// Manual Skew impairment. Requires low-level support. Not used at this time.
        /// </summary>
        double Skew { get; set; }

        /// <summary>
        /// Manual Quadrature Skew impairment. Requires low-level support. Not used at this time.
        /// </summary>
        double QuadratureSkew { get; set; }
    }
}
