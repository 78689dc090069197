/*
 * Declares StateBackupAttribute, a memberless marker that the compiler allows only on properties,
 * and Impairments, a class hidden from COM that implements IImpairments as plain auto-properties.
 * Every value is stored and returned as set, with no validation, defaults beyond the language's
 * zero and false, or links between properties.
 */
using System;
using Agilent.ModularInstruments.Core;
using Agilent.ModularInstruments.Core.ABus;
using Agilent.ModularInstruments.Core.Module;
using Agilent.ModularInstruments.Core.Register;
using Agilent.ModularInstruments.Core.Utility;
using Agilent.ModularInstruments.Core.Utility.Log;
using Agilent.MimeVia.ModuleDriver.TRxModule.Receiver;
using System.Runtime.InteropServices;


namespace Agilent.MimeVia.ModuleDriver.TRxModule
{
    /// <summary>
    /// Marks a property whose state is backed up
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class StateBackupAttribute : Attribute
    {
    }
}

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Source
{
    /// <summary>
    /// Impairments interface
    /// </summary>
    [ComVisible(false)]
    class Impairments : IImpairments
    {
        public double DCAlignmentTemperature { get; set; }
        public double IOffsetDcAlignment { get; set; }
        public double QOffsetDcAlignment { get; set; }
        public double GainRatioDcAlignment { get; set; }
        public double QuadratureDcAlignment { get; set; }
        public double IOffset { get; set; }
        public double QOffset { get; set; }
        /// <summary>
        /// Enabled is stored on its own; nothing in this class makes the offset, ratio or skew
        /// values depend on it.
        /// </summary>
        public bool Enabled { get; set; }
        public double Ratio { get; set; }
        public double Skew { get; set; }
        public double QuadratureSkew { get; set; }
    }
}
