using System.Reflection;
using Agilent.MimeVia.ModuleDriver.TRxModule;
using Agilent.MimeVia.ModuleDriver.TRxModule.Receiver;
using Agilent.MimeVia.ModuleDriver.TRxModule.Source;
using Xunit;

namespace TRxModule.Tests
{
    /// <summary>Opening and closing the modules and the transceiver the ways a host may do it (issue 19).</summary>
    public class OpenCloseTests
    {
        private static object Field(object owner, string name) =>
            owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

        [Fact]
        public void LoneModulesOpenAndCloseAndTheTransceiverClosesWhateverWayItWasInitialized()
        {
            // a lone module as the first call of the process: no transceiver has set the generic names yet
            Transceiver.TrxGenericName = Transceiver.ReceiverGenericName = Transceiver.SourceGenericName = null;
            var factory = new TRxModuleFactory();
            ((ReceiverModule)factory.CreateModule(null, "M943xR", "", true)).Close();
            Assert.Equal("M943xS", Transceiver.SourceGenericName);

            // a lone source has no receiver to build the RF IO board
            var source = (SourceModule)factory.CreateModule("", "M943xS", "", true);
            source.Frequency = 2e9;
            source.Apply();
            source.SelfTest(out int code, out string message);
            Assert.Equal(0, code);
            source.Close();

            // Initialize called again stops the factory's temperature monitor before it starts its own
            var transceiver = TransceiverFixture.Open("");
            object firstMonitor = Field(transceiver, "mTempMon");
            transceiver.Initialize();
            Assert.False((bool)Field(firstMonitor, "mMonitorRunning"));
            transceiver.Close();

            // closed without ever being initialized
            TransceiverFixture.Open("Initialize=false").Close();
        }
    }
}
