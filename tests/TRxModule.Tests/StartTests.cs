/*
 * Tests that open the simulated transceiver through its factory and check what it reports about
 * itself: its modules, the limits taken from its options, self-test results, defaults after Reset,
 * assembly headers and the front-panel LED. Most tests share the one transceiver that the
 * collection fixture opens, so each test sees whatever state the tests before it left on that
 * device. Tests that need other open options create their own module or transceiver and close it
 * themselves. Settings that are changed on shared objects, such as the root logger level, are put
 * back in finally blocks.
 */
using System;
using System.Linq;
using System.Threading;
using Agilent.MimeVia.ModuleDriver.TRxModule;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.BBG;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.FactoryDrivers;
using Agilent.MimeVia.ModuleDriver.TRxModule.Receiver;
using Agilent.ModularInstruments.Core.Module;
using Agilent.ModularInstruments.Core.Utility.Log;
using Xunit;

namespace TRxModule.Tests
{
    /// <summary>Opening the transceiver the way the host does, and what it reports about itself.</summary>
    [Collection("transceiver")]
    public class StartTests
    {
        /// <summary>
        /// xUnit injects the same fixture instance into every class in the "transceiver"
        /// collection, so the transceiver behind it is opened once and shared by all of them.
        /// </summary>
        private readonly TransceiverFixture mFixture;

        public StartTests(TransceiverFixture fixture)
        {
            mFixture = fixture;
        }

        [Fact]
        public void FactoryOpensTheSimulatedTransceiverWithBothModules()
        {
            Assert.True(mFixture.Transceiver.IsSimulated);
            Assert.NotNull(mFixture.Receiver);
            Assert.NotNull(mFixture.Source);
            // The ReceiverModule property and a lookup by the receiver generic name must return
            // the same registered module.
            Assert.Equal(mFixture.Transceiver.ReceiverModule, mFixture.Transceiver.GetModule(Transceiver.ReceiverGenericName));
        }

        [Fact]
        public void UnknownForceModelEndsInInvalidConfiguration()
        {
            // The factory must reject an unknown ForceModel value. ToString is searched instead of
            // Message because ToString also includes the text of any inner exceptions.
            var error = Assert.ThrowsAny<Exception>(() => new TRxModuleFactory().CreateModule(null, "M943xR", "ForceModel=M9999X", true));
            Assert.Contains("Invalid configuration", error.ToString());
        }

        [Fact]
        public void CreateModuleOpensTheForcedModelWithTheGivenOptionsAndInitializesIt()
        {
            // The resource name passed is the source generic name, but ForceModel makes the
            // factory build a receiver module, which the cast depends on. The remaining options
            // turn off table generation and set a timeout.
            var module = (ReceiverModule)new TRxModuleFactory().CreateModule(null, Transceiver.SourceGenericName,
                "ForceModel=" + Transceiver.ReceiverGenericName + ",History=false,WithoutGenerateTable=true,Timeout=2000", true);
            try
            {
                Assert.True(module.WithoutGenerateTable);
                // Opening with these options leaves the shared root logger at its minimum level,
                // so the finally block must restore the informational level or later tests would
                // log differently.
                Assert.Equal(LogLevel.MINIMUM_LOG_LEVEL, LogManager.RootLogger.LoggingLevel);
                // 1 GHz is the frequency that Reset restores elsewhere in these tests, so reading
                // it here shows that the module was initialized during creation.
                Assert.Equal(1e9, module.Frequency);
            }
            finally
            {
                // This module is separate from the fixture's transceiver, so it has to be closed
                // here even when an assertion fails.
                module.Close();
                LogManager.RootLogger.LoggingLevel = LogLevel.INFORMATIONAL_MESSAGE;
            }
        }

        [Fact]
        public void InitializeLaterReadsTheOptionLimitsAndCloseReleasesTheModules()
        {
            // With Initialize=false the option limits are not read yet, so even 1 GHz, which lies
            // inside the allowed range, is rejected until Initialize runs.
            var transceiver = TransceiverFixture.Open("Initialize=false");
            Assert.False(transceiver.CheckFrequency(1e9));
            transceiver.Initialize();
            Assert.True(transceiver.CheckFrequency(1e9));
            transceiver.Close();
            // After Close, lookups by either generic name return null.
            Assert.Null(transceiver.GetModule(Transceiver.ReceiverGenericName));
            Assert.Null(transceiver.GetModule(Transceiver.SourceGenericName));
        }

        [Fact]
        public void ApplyWritesPendingSettingsAndResetBringsBackDefaults()
        {
            var transceiver = mFixture.Transceiver;
            var receiver = mFixture.Receiver;
            var memory = mFixture.ReceiverSession.Memory;
            // Reset runs first so that the snapshot holds the default register contents, whatever
            // earlier tests wrote.
            transceiver.Reset();
            // The snapshot is copied into a new dictionary so that later writes to the simulated
            // memory do not change it.
            var defaults = memory.ToDictionary(p => p.Key, p => p.Value);
            receiver.Frequency = 2.5e9;
            transceiver.Apply();
            // Apply must write the pending 2.5 GHz setting into the simulated memory, so the
            // memory no longer matches the defaults.
            Assert.NotEqual(defaults, memory);
            // RestoreDefaultProperties brings the property back to 1 GHz; the memory is not
            // checked at this point.
            transceiver.RestoreDefaultProperties();
            Assert.Equal(1e9, receiver.Frequency);
            receiver.Frequency = 2.5e9;
            // When a change is still pending and Reset is called, both the property and the
            // register memory must end exactly at the defaults.
            transceiver.Reset();
            Assert.Equal(1e9, receiver.Frequency);
            Assert.Equal(defaults, memory);
        }

        [Fact]
        public void SelfTestRunsTheModuleTestsAndReportsTheMissingABusTest()
        {
            var transceiver = mFixture.Transceiver;
            // On the simulated device the overall self-test returns -100 with the ABus message.
            // Module tests 0 and 1 pass and test 2100 fails.
            transceiver.SelfTest(out int code, out string message);
            Assert.Equal(-100, code);
            Assert.Equal("Unable to run ABus SelfTest", message);
            Assert.True(transceiver.RunSelfTest(0));
            Assert.True(transceiver.RunSelfTest(1));
            Assert.False(transceiver.RunSelfTest(2100));
        }

        [Fact]
        public void IdentityAndLimitsFollowTheStoredOptions()
        {
            var transceiver = mFixture.Transceiver;
            Assert.Equal("M9430A", transceiver.ModelNumber);
            Assert.Equal("M9430A", transceiver.LicenseModelName);
            Assert.Equal("504,B40,MSS", transceiver.Options);
            // With false, the allowed range is a single [min, max] pair from 380 MHz to 3.8 GHz;
            // with true the result is null.
            Assert.Equal(new[] { new[] { 380e6, 3.8e9 } }, transceiver.GetAllowedFreqRanges(false));
            Assert.Null(transceiver.GetAllowedFreqRanges(true));
            Assert.True(transceiver.CheckFrequency(3.9e9));     // the tuner's enforced limit of option 504: 280 MHz to 3.9 GHz
            // CheckFrequency therefore accepts 3.9 GHz even though it lies above the listed 3.8
            // GHz range, and rejects 3.91 GHz and 270 MHz.
            Assert.False(transceiver.CheckFrequency(3.91e9));
            Assert.False(transceiver.CheckFrequency(270e6));
            // Bandwidth is accepted at 40 MHz and rejected at 41 MHz.
            Assert.True(transceiver.CheckBandwith(40e6));
            Assert.False(transceiver.CheckBandwith(41e6));
            // The power limit depends on the port: 20 for full-duplex port 1 and 0 for port 3.
            Assert.Equal(20, transceiver.MaxPortPower(RFIOPort.PortFullDuplex1));
            Assert.Equal(0, transceiver.MaxPortPower(RFIOPort.PortFullDuplex3));
        }

        [Fact]
        public void BoardSerialNumberIsWrittenToTheBoardHeaderButTheModuleSerialNeedsAnAuthorization()
        {
            var receiver = mFixture.Receiver;
            // Writing a board header succeeds, and the same text is expected back at index 1 of
            // the headers read below.
            Assert.True(receiver.SetAssemblyHeader("139,2,N9999-60001,MY12345678,A,1,Downconverter,0,0", false));
            var transceiver = mFixture.Transceiver;
            string serial = transceiver.SerialNumber;
            receiver.GetAllAssemblyHeaders(out string[] headers, true);
            Assert.Equal("139,2,N9999-60001,MY12345678,A,1,Downconverter,0,0", headers[1]);
            Assert.StartsWith("142,0,," + serial + ",", headers[4]);    // the module (TRX) header carries the secure settings' serial
            // Writing the module header with a different serial throws, and the serial number the
            // transceiver reports stays the same.
            var error = Assert.ThrowsAny<Exception>(() => receiver.SetAssemblyHeader("142,0,MY1,MY87654321,0,0,M9430A TRX,9,0", false));
            Assert.Contains("Error Loading Utility", error.Message);
            Assert.Equal(serial, transceiver.SerialNumber);
        }

        [Fact]
        public void DriverAccessTurnsTheSourceLedGreen()
        {
            var transceiver = mFixture.Transceiver;
            // The LED is switched off first so that green can only come from
            // SetLedForDriverAccess.
            mFixture.Source.SetFrontPanelLed(LedColors.Off);
            transceiver.SetLedForDriverAccess();
            var led = mFixture.Source.Reg.Control.Field(ControlBF_BBG.LedStatus);
            // The LED field is polled up to 50 times at 20 ms intervals, about one second in
            // total, so the register is allowed to change some time after the call returns.
            for (int wait = 0; wait < 50 && led.Read() != (int)LedColors.Green; wait++)
                Thread.Sleep(20);
            Assert.Equal((int)LedColors.Green, led.Read());
        }
    }
}
