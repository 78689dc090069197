/*
 * Declares the COM-visible transceiver interface, which exposes receiver and source modules, a
 * host ID and installed licenses. It also declares a factory that builds either a single module
 * from one VISA string or a transceiver from receiver and source VISA strings.
 */
using System.Runtime.InteropServices;
using Agilent.ModularInstruments;
using Agilent.ModularInstruments.Receiver;
using Agilent.ModularInstruments.Source;

namespace Agilent.MimeVia.ModuleDriver.TRxModule
{
    [ComVisible(true)]
    [System.Reflection.Obfuscation(Exclude = true)]
    public interface ITRxModule : IInstrument
    {
        IReceiver ReceiverModule { get; }

        ISource SourceModule { get; }

        string HostId { get; }

        string InstalledLicenses { get; }
    }

    [ComVisible(true)]
    [System.Reflection.Obfuscation(Exclude = true)]
    public interface ITRxModuleFactory
    {
        IModule CreateModule(string visa, string resource, string options, bool simulated);

        ITRxModule CreateTransceiver(string receiverVisa, string sourceVisa, string options, bool simulated);
    }
}
