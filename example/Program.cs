// The host's part: open the transceiver in simulated mode through the factory, show what it is, tune it, take one IQ capture, close it.
using System;
using Agilent.MimeVia.ModuleDriver.TRxModule;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Digitizer;
using Agilent.MimeVia.ModuleDriver.TRxModule.Receiver;
using Agilent.MimeVia.ModuleDriver.TRxModule.Source;
using Agilent.ModularInstruments;

/// <summary>
/// Prints the transceiver's identity and self-test result, tunes receiver and source to the same
/// frequency, then reads one block of time-domain IQ data and prints its size and first sample
/// before closing.
/// </summary>
class Program
{
    static void Main()
    {
        // The cast to the concrete Transceiver throws InvalidCastException if the factory returns
        // another implementation.
        var transceiver = (Transceiver)new TRxModuleFactory().CreateTransceiver(null, null, "", true);
        Console.WriteLine("Model:             {0}", transceiver.ModelNumber);
        Console.WriteLine("Serial number:     {0}", transceiver.SerialNumber);
        Console.WriteLine("Firmware revision: {0}", transceiver.FirmwareRevision);
        Console.WriteLine("Options:           {0}", transceiver.Options);
        Console.WriteLine("Licences:          {0}", transceiver.InstalledLicenses);
        Console.WriteLine("Host id:           {0}", transceiver.HostId);
        int code;
        string message;
        transceiver.SelfTest(out code, out message);
        Console.WriteLine("Self test:         {0} {1}", code, message);

        var receiver = (ReceiverModule)transceiver.ReceiverModule;
        var source = (SourceModule)transceiver.SourceModule;
        receiver.Frequency = 1.0e9;
        source.Frequency = 1.0e9;
        source.PowerLevel = -10;
        receiver.ConfigureIQAcquisition(OutputDomains.Time, 1024, 1.0e6, true);
        receiver.Arm();
        double[] iq = new double[2048];
        bool overload = false;
        // Asks for the same 1024 samples the acquisition was configured for.
        receiver.GetIQData(0, IQUnits.Volts, 0, 1024, ref iq, ref overload);
        Console.WriteLine("Receiver at {0} Hz, source at {1} Hz, {2} dBm", receiver.Frequency, source.Frequency, source.PowerLevel);
        Console.WriteLine("IQ capture:        {0} samples, first ({1:G4}, {2:G4}), overload {3}", iq.Length / 2, iq[0], iq[1], overload);
        transceiver.Close();
    }
}
