/*
 * Bundles a transceiver's generic name, the device IDs of its source and receiver halves, and a
 * backplane-reference flag. The source and receiver names are derived by appending "S" or "R", so
 * "ABC" yields "ABCS" and "ABCR".
 */
using Agilent.ModularInstruments.Core.Interface;
using Agilent.ModularInstruments.Core.License;
using Agilent.ModularInstruments.Core.Module;

namespace Agilent.MimeVia.ModuleDriver.TRxModule
{
    public class ModuleType
    {
        public string TrxGenericName;
        public ModuleNameDeviceID SourceDeviceID;
        public ModuleNameDeviceID ReceiverDeviceID;
        public bool CanUseBackplaneReference;
        public string SourceGenericName
        {
            get
            {
                return TrxGenericName + "S";
            }
        }

        public string ReceiverGenericName
        {
            get
            {
                return TrxGenericName + "R";
            }
        }
    }
}
