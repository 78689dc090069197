using System;

using Agilent.ModularInstruments.Core;
using Agilent.ModularInstruments.Core.ABus;
using Agilent.ModularInstruments.Core.Module;
using Agilent.ModularInstruments.Core.Register;
using Agilent.ModularInstruments.Core.Settings;
using Agilent.ModularInstruments.Core.Utility;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Source
{

    /// <summary>
    /// Represents the ABus for the Source module.
    /// </summary>
    public class SourceABus : ABusSlugT<SourceSlugABusNode, SourceCarrierABusNode>
    {
        /// <summary>
        /// Initializes the Source's ABus.
        /// </summary>
        /// <param name="modulebase">The ModuleBase object reference.</param>
        /// <param name="RfAbusSelectBF">The carrier selection bit field object within this ABus.</param>
        /// <param name="RfAbusSelectReg">The register containing the carrier selection bit field.</param>
        public SourceABus(AbstractCoreModule modulebase, IBitField RfAbusSelectBF, RegBase RfAbusSelectReg)
            : base(modulebase, RfAbusSelectBF, RfAbusSelectReg, SourceCarrierABusNode.RfABus, 5)
        {
            // The indices below are positions in the array built from SourceCarrierABusNode, so
            // they must stay in step with that type's members. Entries not set here keep the
            // defaults from the base.
            base. CreateAndInitializeNodeInfoArray(typeof(SourceCarrierABusNode), out mNodeInfoArrayCarrier);
            mNodeInfoArrayCarrier[0].Scaling = 0.5F;
            mNodeInfoArrayCarrier[4].Scaling = 0.25F;
            mNodeInfoArrayCarrier[5].Scaling = 0.25F;
            mNodeInfoArrayCarrier[7].Scaling = 0.5F;

            mNodeInfoArrayCarrier[15].Scaling = 0.25F;
            mNodeInfoArrayCarrier[17].Scaling = 0.5F;
            mNodeInfoArrayCarrier[21].Scaling = 0.5F;
            mNodeInfoArrayCarrier[22].Scaling = 0.5F;
            mNodeInfoArrayCarrier[25].Scaling = 0.5F;
            mNodeInfoArrayCarrier[26].Scaling = 0.5F;
            mNodeInfoArrayCarrier[27].Scaling = 0.5F;
            // Nodes 30 and 31 report current, so they get a converter and the "A" unit instead of
            // a scaling factor.
            mNodeInfoArrayCarrier[30].Convert = CurrentConversionRoutine;
            mNodeInfoArrayCarrier[30].Units = "A";
            mNodeInfoArrayCarrier[31].Convert = CurrentConversionRoutine;
            mNodeInfoArrayCarrier[31].Units = "A";

            base.CreateAndInitializeNodeInfoArray(typeof(SourceSlugABusNode), out mNodeInfoArraySlug);
            // Slug nodes 55 and 50 use different temperature formulas. Swapping the converters
            // would shift a 0.5 V reading from 0 C to 50 C.
            mNodeInfoArraySlug[55].Convert = TempConversionRoutine;
            mNodeInfoArraySlug[55].Units = "C";
            mNodeInfoArraySlug[50].Convert = RFIOTempConversionRoutine;
            mNodeInfoArraySlug[50].Units = "C";
        }

        /// <summary>
        /// Conversion routine for source temperature
        /// </summary>
        /// <param name="abusReading">The ABus reading in Volt.</param>
        /// <returns>Indication temperature C</returns>
        private double TempConversionRoutine(double abusReading)
        {
            // Offset of 0.5 V at 100 C per volt: 0.75 V gives 25 C, and readings below 0.5 V give
            // negative temperatures.
            return (abusReading - 0.5) * 100;
        }

        /// <summary>
        /// Conversion routine for RFIO module temperature
        /// </summary>
        /// <param name="abusReading">The ABus reading in Volt.</param>
        /// <returns>Indication temperature C</returns>
        private double RFIOTempConversionRoutine(double abusReading)
        {
            // No offset here: 0.25 V gives 25 C.
            return abusReading * 100;
        }
        /// <summary>
        /// Conversion routine for source current
        /// </summary>
        /// <param name="abusReading">The ABus reading in Volt.</param>
        /// <returns>Current in Amperes</returns>
        private double CurrentConversionRoutine(double abusReading)
        {
            // Divides by 1.5 V per ampere, so 0.3 V gives 0.2 A.
            return abusReading / 1.5;
        }
    }
}
