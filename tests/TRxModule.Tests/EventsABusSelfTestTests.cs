/*
 * Tests in the shared "transceiver" fixture collection that drive the module through its mock
 * sessions. Device events raised in the hardware simulation must reach the source's report
 * handlers, and must stop after Close. Analog bus conversions must use the result word of the
 * module that converted. The self test must pass or fail on the ModuleStatus word and log one
 * result row per check. Each test that changes session memory restores it afterwards, because the
 * fixture is shared.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Agilent.MimeVia.ModuleDriver.TRxModule;
using Agilent.MimeVia.ModuleDriver.TRxModule.Source;
using Agilent.ModularInstruments.Core.Module;
using Agilent.ModularInstruments.Core.Register;
using Agilent.ModularInstruments.Core.Utility;
using Xunit;

namespace TRxModule.Tests
{
    /// <summary>Device events reaching the driver, the analog bus conversion and the module self test.</summary>
    [Collection("transceiver")]
    public class EventsABusSelfTestTests
    {
        private readonly TransceiverFixture mFixture;

        public EventsABusSelfTestTests(TransceiverFixture fixture)
        {
            mFixture = fixture;
        }

        [Fact]
        public void SimulatedOverTemperatureAndAlarmReachTheSourceReportsUntilClose()
        {
            // A separate transceiver is opened so that closing it at the end leaves the shared
            // fixture usable.
            var transceiver = TransceiverFixture.Open("");
            var source = (SourceModule)transceiver.SourceModule;
            // The simulation is reached as the target of the mock session's WriteNotify delegate,
            // so this cast assumes that delegate is a HardwareSimulation method.
            var simulation = (HardwareSimulation)((Agilent.ModularInstruments.Common.IO.MockSession)source.PxiSessions[0]).WriteNotify.Target;
            var overTemp = new ManualResetEventSlim();
            var alarm = new ManualResetEventSlim();
            var cleared = new ManualResetEventSlim();
            source.TemperatureOverDetectedReportHandler += (s, e) => overTemp.Set();
            source.TemperatureAlarmDetectedReportHandler += (s, e) => alarm.Set();
            source.TemperatureAlarmClearedReportHandler += (s, e) => cleared.Set();

            // RaiseEvent signals the interrupt only for bits the mask enables, so these waits pass
            // only if the driver has unmasked both bits.
            simulation.RaiseEvent((int)SourceEventBits.OverTemp);
            simulation.RaiseEvent((int)SourceEventBits.ALM0);
            Assert.True(overTemp.Wait(5000));
            Assert.True(alarm.Wait(5000));
            // No further bit is raised, so the test expects the cleared report to follow the alarm
            // on its own.
            Assert.True(cleared.Wait(5000));

            transceiver.Close();
            overTemp.Reset();
            simulation.RaiseEvent((int)SourceEventBits.OverTemp);
            // After Close, the same event must produce no report. The wait is short because it
            // only proves absence.
            Assert.False(overTemp.Wait(300));
        }

        [Fact]
        public void AbusConversionGivesTheResultWordOfTheModuleThatConverted()
        {
            // The same ABusData offset is used in both sessions' memory.
            int data = mFixture.Source.CommonReg.GetRegCommon(eCommonReg.ABusData).Offset;
            // The float's bit pattern is stored as the register word: 0.3 V here and 0.75 V for
            // the receiver.
            mFixture.SourceSession.Memory[data] = BitConverter.SingleToInt32Bits(0.3f);
            mFixture.ReceiverSession.Memory[data] = BitConverter.SingleToInt32Bits(0.75f);
            try
            {
                // 0.3 V at 100 C per volt gives 30.0. Getting 75 instead would mean the receiver's
                // own word was used.
                Assert.Equal(30.0, mFixture.Receiver.RFIO.TemperatureQ(4), 3);          // the source's ABus: 100 C per volt
                // 0.75 V divided by 0.5 gives 1.5.
                Assert.Equal(1.5, mFixture.Receiver.ABus.Measure("V_P", 800, 2, 0, 1)[0], 6);   // node scaled by 0.5
            }
            finally
            {
                mFixture.SourceSession.Memory[data] = 0;
                mFixture.ReceiverSession.Memory[data] = 0;
            }
        }

        [Fact]
        public void SourceSelfTestChecksModelAndPlugInAndLogsAResultRowForEach()
        {
            var transceiver = mFixture.Transceiver;
            // The instrument's own folder takes the logs when it exists; its name is relative here, so it lies in the tests' temporary folder.
            string folder = Directory.CreateDirectory(Transceiver.InternalInstrumentDirectory).FullName;
            string log = Path.Combine(folder, "_RowsCurrentResult_B1.txt");
            string all = Path.Combine(folder, "_RowsLog_" + transceiver.SerialNumber + "_B1.rtf");
            // The ModuleStatus word is saved so that the finally block can restore it for the
            // other tests.
            int status = mFixture.Source.CommonReg.GetRegCommon(eCommonReg.ModuleStatus).Offset;
            int present = mFixture.SourceSession.Memory[status];
            try
            {
                transceiver.StartSelfTestLog("Rows_B1");
                Assert.True(transceiver.RunSelfTest(0));
                mFixture.SourceSession.Memory[status] = 0;          // the device no longer reports its modulator board
                Assert.False(transceiver.RunSelfTest(0));
                transceiver.CloseSelfTestLog("Rows_B1");
                string text = File.ReadAllText(log);
                // The current-result log, minus its first line, must be the tail of the cumulative
                // log once line endings are normalized.
                Assert.EndsWith(string.Join("\n", File.ReadAllLines(log).Skip(1)), File.ReadAllText(all).Replace("\r\n", "\n").TrimEnd('\n'));
                Assert.Matches(@"-Model,\s+\S+,\s+0x4302,\s+Pass", text);
                Assert.Matches(@"-PlugInPresent,\s+\S+,\s+1,\s+Pass", text);
                // The failing row shows "0 - 1" where the passing row shows "1".
                Assert.Matches(@"-PlugInPresent,\s+\S+,\s+0 - 1,\s+Fail", text);
                // While the status word is still 0, the module's own SelfTest reports the
                // PlugInMissing code.
                mFixture.Source.SelfTest(out int code, out string message);
                Assert.Equal((int)ModuleErrors.PlugInMissing, code);
                Assert.Contains("PlugInMissing", message);
            }
            finally
            {
                mFixture.SourceSession.Memory[status] = present;
                Directory.Delete(folder, true);
            }
        }
    }
}
