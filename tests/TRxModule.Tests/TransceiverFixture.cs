using System;
using System.IO;
using Agilent.MimeVia.ModuleDriver.TRxModule;
using Agilent.MimeVia.ModuleDriver.TRxModule.Receiver;
using Agilent.MimeVia.ModuleDriver.TRxModule.Source;
using Agilent.ModularInstruments.Common.IO;
using Xunit;

// One simulated transceiver at a time: the driver keeps static state (generic names, folders, readers).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TRxModule.Tests
{
    /// <summary>The transceiver as a host opens it: through the factory, simulated.</summary>
    public sealed class TransceiverFixture : IDisposable
    {
        /// <summary>
        /// Kept so Dispose can put the current folder back.
        /// </summary>
        private readonly string mPreviousFolder = Environment.CurrentDirectory;

        // The tests' current folder, a new temporary one: the driver writes its files (user calibration, logs) relative to it.
        private readonly string mFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "trx-tests-" + Guid.NewGuid().ToString("N"))).FullName;

        public TransceiverFixture()
        {
            // Set before Open, so files the driver writes while opening already land in the
            // temporary folder.
            Environment.CurrentDirectory = mFolder;
            Transceiver = Open("");
        }

        public Transceiver Transceiver { get; }

        public ReceiverModule Receiver => (ReceiverModule)Transceiver.ReceiverModule;

        public SourceModule Source => (SourceModule)Transceiver.SourceModule;

        /// <summary>The simulated device memory behind the receiver's registers.</summary>
        public MockSession ReceiverSession => (MockSession)Receiver.PxiSessions[0];

        /// <summary>The simulated device memory behind the source's registers.</summary>
        public MockSession SourceSession => (MockSession)Source.PxiSessions[0];

        public static Transceiver Open(string options)
        {
            // Null resource names with true as the last argument; the transceiver opened this way
            // reports IsSimulated.
            return (Transceiver)new TRxModuleFactory().CreateTransceiver(null, null, options, true);
        }

        public void Dispose()
        {
            // Closed first, so nothing the driver still holds in the folder blocks the recursive
            // delete.
            Transceiver.Close();
            Environment.CurrentDirectory = mPreviousFolder;
            Directory.Delete(mFolder, true);
        }
    }

    /// <summary>
    /// xUnit creates one fixture for all classes marked [Collection("transceiver")] and disposes it
    /// after the last of them.
    /// </summary>
    [CollectionDefinition("transceiver")]
    public class TransceiverCollection : ICollectionFixture<TransceiverFixture>
    {
    }
}
