/*
 * Supplies the receiver's analog-bus node tables to the generic slug/carrier base. Each node enum
 * gets an array of node info entries, indexed by the enum value, that holds a scaling factor, a
 * units string or a conversion delegate. The constructor passes the select bit field and register
 * to the base, builds both arrays from their enum types, then overrides selected entries. Any
 * entry it does not touch keeps what CreateAndInitializeNodeInfoArray gave it. Two static
 * routines, attached as delegates, turn a raw slug reading into a temperature or a current.
 */
using System;
using Agilent.ModularInstruments.Core.ABus;
using Agilent.ModularInstruments.Core.Module;
using Agilent.ModularInstruments.Core.Register;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Receiver
{
    public class ReceiverABus : ABusSlugT<ReceiverSlugABusNode, ReceiverCarrierABusNode>
    {

        
        /// <summary>
        /// Each array must be created before any entry is indexed, since it is only assigned
        /// through the out parameter; a node added to either enum gets an entry automatically but
        /// no scaling, units or conversion until it is set here.
        /// </summary>
        public ReceiverABus(AbstractCoreModule modulebase,  IBitField RfAbusSelectBF, RegBase RfAbusSelectReg)
            : base(modulebase, RfAbusSelectBF, RfAbusSelectReg, ReceiverCarrierABusNode.RfABus, 5)
        {
            
            // Create ABus Node Information

            // Create the ABUS_CARRIER node information structure.
            CreateAndInitializeNodeInfoArray(typeof(ReceiverCarrierABusNode), out mNodeInfoArrayCarrier);

            // Set the carrier node scaling factors.
            mNodeInfoArrayCarrier[(int)ReceiverCarrierABusNode.V_5V_SENSE].Scaling = .5f;
            mNodeInfoArrayCarrier[(int)ReceiverCarrierABusNode.PEER_VOLTAGE].Scaling = .25f;
            mNodeInfoArrayCarrier[(int)ReceiverCarrierABusNode.PEER_CURRENT].Scaling = .25f;
            mNodeInfoArrayCarrier[(int)ReceiverCarrierABusNode.V_6V].Scaling = .5f;
            mNodeInfoArrayCarrier[(int)ReceiverCarrierABusNode.V_B].Scaling = .25f;
            mNodeInfoArrayCarrier[(int)ReceiverCarrierABusNode.V_1V5].Scaling = (float).5;
            mNodeInfoArrayCarrier[(int)ReceiverCarrierABusNode.V_XNOR].Scaling = (float).5;
            mNodeInfoArrayCarrier[(int)ReceiverCarrierABusNode.MEMORY_VOLTAGE].Scaling = (float).5;
            mNodeInfoArrayCarrier[(int)ReceiverCarrierABusNode.V_LP_LOGIC].Scaling = (float).5;
            mNodeInfoArrayCarrier[(int)ReceiverCarrierABusNode.V_S_LOGIC].Scaling = (float).5;
            mNodeInfoArrayCarrier[(int)ReceiverCarrierABusNode.V_LOGIC].Scaling = (float).5;
            mNodeInfoArrayCarrier[(int)ReceiverCarrierABusNode.SPARE_V1].Scaling = (float).5;
            // These two carrier nodes change only their units string and keep the scaling the
            // array was created with.
            mNodeInfoArrayCarrier[(int)ReceiverCarrierABusNode.MEMORY_CURRENT].Units = "A";
            mNodeInfoArrayCarrier[(int)ReceiverCarrierABusNode.CALMODULE_V_3V].Units = "A";

            // Create the ABUS_SLUG node information structure
            CreateAndInitializeNodeInfoArray(typeof(ReceiverSlugABusNode), out mNodeInfoArraySlug);

            // Set the DC Ground as the slug
            NodeSlug = ReceiverSlugABusNode.DC_GND;
            // Set the slug node scaling factors.            
            mNodeInfoArraySlug[(int)ReceiverSlugABusNode.TIME_BASE_TEMPERATURE].Units = "C";
            // Temperature nodes use a conversion delegate instead of a scaling factor, and both
            // temperature sources share ConversionRoutine_Temp.
            mNodeInfoArraySlug[(int)ReceiverSlugABusNode.TIME_BASE_TEMPERATURE].Convert = ConversionRoutine_Temp;
            mNodeInfoArraySlug[(int)ReceiverSlugABusNode.CALMODULE_TEMP].Units = "C";
            mNodeInfoArraySlug[(int)ReceiverSlugABusNode.CALMODULE_TEMP].Convert = ConversionRoutine_Temp;
            mNodeInfoArraySlug[(int)ReceiverSlugABusNode.CALMODULE_V_3V].Scaling = (float).5;
            mNodeInfoArraySlug[(int)ReceiverSlugABusNode.V_LP_ANALOG].Scaling = (float).5;
            mNodeInfoArraySlug[(int)ReceiverSlugABusNode.V_P].Scaling = (float).5;
            mNodeInfoArraySlug[(int)ReceiverSlugABusNode.V_N].Scaling = (float).5;
            mNodeInfoArraySlug[(int)ReceiverSlugABusNode.LO_SIG_REJECTION].Scaling = (float).5;
            mNodeInfoArraySlug[(int)ReceiverSlugABusNode.LO_REF_REJECTION].Scaling = (float).5;
            mNodeInfoArraySlug[(int)ReceiverSlugABusNode.SPARE_V2].Scaling = (float).5;

            // These nodes share one fractional scaling factor, while P3_POWER_MONITOR_VOLTS below
            // uses its own.
            mNodeInfoArraySlug[(int)ReceiverSlugABusNode.OPTIMUM_CLIP_LEVEL].Scaling = (float).17695473;
            mNodeInfoArraySlug[(int)ReceiverSlugABusNode.P24V_POWER_MONITOR_VOLTS].Scaling = (float).17695473;
            mNodeInfoArraySlug[(int)ReceiverSlugABusNode.P12_POWER_MONITOR_VOLTS].Scaling = (float).17695473;
            mNodeInfoArraySlug[(int)ReceiverSlugABusNode.N12_POWER_MONITOR_VOLTS].Scaling = (float).17695473;
            mNodeInfoArraySlug[(int)ReceiverSlugABusNode.N5_POWER_MONITOR_VOLTS].Scaling = (float).17695473;
            mNodeInfoArraySlug[(int)ReceiverSlugABusNode.N15_POWER_MONITOR_VOLTS].Scaling = (float).17695473;
            mNodeInfoArraySlug[(int)ReceiverSlugABusNode.P3_POWER_MONITOR_VOLTS].Scaling = (float).31664214;
            // The current and power monitor nodes and the two calibration-module current nodes are
            // converted through ConversionRoutine_Current rather than scaled.
            mNodeInfoArraySlug[(int)ReceiverSlugABusNode.RCVR_POWER_MONITOR_CURRENT].Convert = ConversionRoutine_Current;
            mNodeInfoArraySlug[(int)ReceiverSlugABusNode.RCVR_POWER_MONITOR_POWER].Convert = ConversionRoutine_Current;
            mNodeInfoArraySlug[(int)ReceiverSlugABusNode.CALMODULE_I_3V_A].Convert = ConversionRoutine_Current;
            mNodeInfoArraySlug[(int)ReceiverSlugABusNode.CALMODULE_I_3V_B].Convert = ConversionRoutine_Current;
        }

        /// <summary>
        /// Subtracts a 0.5 offset and multiplies by 100, so a reading of 0.75 gives (0.75 - 0.5) *
        /// 100 = 25 and a reading of 0.5 gives 0; readings below 0.5 come out negative.
        /// </summary>
        static double ConversionRoutine_Temp(double abusReading)
        {
            abusReading = (abusReading - .500) * 100;
            return (abusReading);
        }

        /// <summary>
        /// Divides the reading by 1.5, so 3.0 gives 2.0; there is no range check, so zero gives
        /// zero and negative readings stay negative.
        /// </summary>
        static double ConversionRoutine_Current(double abusReading)
        {
            abusReading = abusReading / 1.5;
            return (abusReading);
        }
    }
}
