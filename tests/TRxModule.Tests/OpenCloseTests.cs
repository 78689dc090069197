using System.Collections.Generic;
using System.Reflection;
using Agilent.MimeVia.ModuleDriver.TRxModule;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio;
using Agilent.MimeVia.ModuleDriver.TRxModule.Receiver;
using Agilent.MimeVia.ModuleDriver.TRxModule.Source;
using Agilent.ModularInstruments.Common.IO;
using Agilent.ModularInstruments.Core.Module;
using Xunit;

namespace TRxModule.Tests
{
    /// <summary>Opening and closing the modules and the transceiver the ways a host may do it.</summary>
    public class OpenCloseTests
    {
        /// <summary>
        /// Reads a private instance field by name; renaming mTempMon or mMonitorRunning in the
        /// driver breaks this test.
        /// </summary>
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
            // Without the receiver, the lone source starts on PortHalfDuplex1.
            Assert.Equal(RFIOPort.PortHalfDuplex1, source.PortOut);
            source.Frequency = 2e9;
            source.Apply();
            source.SelfTest(out int code, out string message);
            Assert.Equal(0, code);
            source.Close();

            // the M9420A receiver and source alone pass the self test on their own model's device
            var receiver = (ReceiverModule)factory.CreateModule("", "M9420AR", "ForceModel=M9420AR", true);
            receiver.SelfTest(out code, out message);
            Assert.Equal(0, code);
            receiver.Close();
            source = (SourceModule)factory.CreateModule("", "M9420AS", "ForceModel=M9420AS", true);
            source.SelfTest(out code, out message);
            Assert.Equal(0, code);
            source.Close();
            // but not on a device that reports another model than the one the module was created for
            receiver = new ReceiverModule("M9420AR", (int)ModuleNameDeviceID.M9420A_Receiver,
                new MockSession((short)ModuleNameDeviceID.M943x_Receiver, "Mock-M943xR", 2), null, new Dictionary<string, string>());
            // The session's device id is the M943x receiver's, while the module was made for the
            // M9420A.
            receiver.SelfTest(out code, out message);
            Assert.Equal((int)ModuleErrors.ModelMismatch, code);

            // Initialize called again stops the factory's temperature monitor before it starts its own
            var transceiver = TransceiverFixture.Open("");
            // The first monitor is kept so its running flag can be read after the second
            // Initialize.
            object firstMonitor = Field(transceiver, "mTempMon");
            transceiver.Initialize();
            Assert.False((bool)Field(firstMonitor, "mMonitorRunning"));
            transceiver.Close();

            // closed without ever being initialized
            TransceiverFixture.Open("Initialize=false").Close();
        }
    }
}
