/*
 * Tests for the self-test and alignment logging services, the transceiver's text log, the
 * temperature monitor, external fixture loss on the receiver and the source, and the RF flatness
 * test. The logging tests add a LoggerTraceListener around a service, so text written through
 * Trace reaches that service. They remove the listener in finally because Trace listeners are
 * shared by the whole process. Private members of Transceiver are reached by reflection, so
 * temperature samples can be taken at once instead of waiting for the sample period. Fixture loss
 * tables and correction flags changed on the shared receiver and source are cleared and applied
 * again at the end of each test.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Agilent.MimeVia.ModuleDriver.TRxModule;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;
using Agilent.MimeVia.ModuleDriver.TRxModule.Modules.Cal.FactoryDrivers;
using Agilent.CalTest.Common.Services;
using Xunit;

namespace TRxModule.Tests
{
    /// <summary>Self-test and alignment logging, the temperature monitor, fixture loss, the RF flatness test.</summary>
    [Collection("transceiver")]
    public class TransceiverServicesTests
    {
        private readonly TransceiverFixture mFixture;

        public TransceiverServicesTests(TransceiverFixture fixture)
        {
            mFixture = fixture;
        }

        /// <summary>
        /// This is the folder the driver assembly was loaded from; the AddLogIntoFile output is
        /// expected in its TestData subfolder.
        /// </summary>
        private static string AssemblyFolder => Path.GetDirectoryName(typeof(Transceiver).Assembly.Location);

        /// <summary>
        /// Reads a private instance field by name. GetField returns null for an unknown name, so a
        /// renamed field shows up here as a null reference.
        /// </summary>
        private static object Field(object owner, string name) =>
            owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

        [Fact]
        public void SelfTestLoggingFedByTraceCollectsTheFailures()
        {
            string folder = Path.Combine(Path.GetTempPath(), "w15_selftest");
            // The service writes into WorkingDirectory, naming its files from the open key and the
            // serial string. For example, Abus_B2 with MY1 gives _AbusCurrentResult_B2_MY1.txt and
            // _AbusLog_B2_MY1.rtf.
            var service = new SelfTestLoggingService { WorkingDirectory = folder, TrxGenericName = "M9420A", SerialNumberString = "MY1", LogErrorMessage = true };
            var listener = new LoggerTraceListener(service, null);
            Trace.Listeners.Add(listener);
            try
            {
                service.OpenFile("Abus_B2");
                service.OpenLog();
                // The text arrives in separate Trace.Write pieces: a test name, a firmware line,
                // blank lines, then one passing and one failing measurement row.
                foreach (string text in new[] { "Test Name: ABus Check\n", "Instrument FW Rev: 1\n", "\n", "\n", "P5V rev 4.9 4.9 PASS\n", "N5V rev -4.2 -5.1 FAIL\n", "\n" })
                    Trace.Write(text);
                service.CloseLog();
                service.CloseFile("Abus_B2");
                // The result file has eight entries: the title with the space removed from the
                // test name at index 4, and the two rows at indexes 6 and 7.
                string[] lines = File.ReadAllLines(Path.Combine(folder, "_AbusCurrentResult_B2_MY1.txt"));
                Assert.Equal("Test for ABusCheck:", lines[4]);
                // Comparing split tokens ignores column padding. A passing row keeps a single
                // limit, while a failing row shows its range as -4.2 - -5.1.
                Assert.Equal(new[] { "P5V,", "rev,", "4.9,", "Pass" }, lines[6].Split(' ', StringSplitOptions.RemoveEmptyEntries));
                Assert.Equal(new[] { "N5V,", "rev,", "-4.2", "-", "-5.1,", "Fail" }, lines[7].Split(' ', StringSplitOptions.RemoveEmptyEntries));
                Assert.Equal(8, lines.Length);
                // Because LogErrorMessage is on, the failing row also produces an error message
                // that names the measurement and its range.
                Assert.Contains("N5V failed, measure value rev is out of range[-4.2--5.1]", service.GetErrorMessage());
                Assert.True(File.Exists(Path.Combine(folder, "_AbusLog_B2_MY1.rtf")));
            }
            finally
            {
                Trace.Listeners.Remove(listener);
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void AlignmentLoggingFedByTraceReportsFailuresAboveTheFilterLevel()
        {
            // Any receiver calibration with alignment options will do. Its filter level and the
            // manager's status callback are shared, so both are saved here and restored in
            // finally.
            var cal = mFixture.Receiver.CalModel.Cast<BaseCal>().First(c => c.AlignOptions != null);
            var manager = AlignMgr.GetAlignMgrInstance;
            var reported = new List<string>();
            var previous = manager.ReportStatusMethod;
            double level = cal.AlignOptions.StatusMessageFilterLevel;
            manager.ReportStatusMethod = (s, e) => reported.Add(e.StatusMessage);
            // At the PassFail filter level only the line containing Failed is reported, and the
            // plain progress line is dropped.
            cal.AlignOptions.StatusMessageFilterLevel = (int)StatusMessageFilterLevels.PassFail;
            var service = new AlignmentLoggingService { AlignMgrExec = manager, CurrentCalObject = cal };
            var listener = new LoggerTraceListener(service, null);
            Trace.Listeners.Add(listener);
            try
            {
                Trace.WriteLine("step 1 done");
                Trace.WriteLine("step 2 Failed");
            }
            finally
            {
                Trace.Listeners.Remove(listener);
                manager.ReportStatusMethod = previous;
                cal.AlignOptions.StatusMessageFilterLevel = level;
            }
            // Each report is prefixed with the calibration name and keeps the newline that
            // WriteLine added.
            Assert.Equal(new[] { cal.Name + ": step 2 Failed\n" }, reported);
        }

        [Fact]
        public void AddLogIntoFileAppendsTimedLinesUnderTestData()
        {
            var transceiver = mFixture.Transceiver;
            // The file name is built from the serial number and the source slot. The file is
            // deleted first so it holds only this test's two lines.
            string file = Path.Combine(AssemblyFolder, string.Format(@"TestData\{0}_Slot{1}_LogInfo.txt", transceiver.SerialNumber, mFixture.Source.Slot));
            File.Delete(file);
            transceiver.AddLogIntoFile("first");
            transceiver.AddLogIntoFile("second");
            string[] lines = File.ReadAllLines(file);
            File.Delete(file);
            Assert.Equal(2, lines.Length);
            // Each line is a timestamp with milliseconds, then " : ", then the text.
            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3} : second$", lines[1]);
        }

        [Fact]
        public void TemperatureMonitorMarksStableTemperaturesAndLogsThemToCsv()
        {
            // A separate transceiver is opened with TemperatureLog=true, which gives it a
            // temperature monitor and a CSV log; the shared transceiver is left without them.
            var transceiver = TransceiverFixture.Open("TemperatureLog=true");
            try
            {
                Assert.NotNull(Field(transceiver, "mTempMon"));
                var monitor = (TemperatureSubscription)Field(transceiver, "mLogTempSub");
                // Sampling starts every 20 s and moves to 60 s once the temperatures are stable.
                Assert.Equal(20000, monitor.SamplePeriod);
                // TemperatureReport is private, so it is invoked by reflection to take each sample
                // straight away.
                MethodInfo report = typeof(Transceiver).GetMethod("TemperatureReport", BindingFlags.NonPublic | BindingFlags.Instance);
                report.Invoke(transceiver, new object[] { monitor });     // first sample: the temperatures moved from nothing
                var receiver = (Agilent.MimeVia.ModuleDriver.TRxModule.Receiver.ReceiverModule)transceiver.ReceiverModule;
                Assert.False(receiver.TempStable);
                report.Invoke(transceiver, new object[] { monitor });     // second sample: unchanged, so stable
                Assert.True(receiver.TempStable);
                Assert.Equal(60000, monitor.SamplePeriod);
                var csv = (StreamWriter)Field(transceiver, "mLogTemp");
                string path = ((FileStream)csv.BaseStream).Name;
                // ShutdownTemperatureMonitor must clear mTempMon. The writer is then disposed here
                // so that its text is flushed before the file is read.
                transceiver.ShutdownTemperatureMonitor();
                Assert.Null(Field(transceiver, "mTempMon"));
                csv.Dispose();
                string[] lines = File.ReadAllLines(path);
                File.Delete(path);
                Assert.StartsWith("Sample, Date, Time, Source,", lines[0]);
                // Each data row starts with its sample number, 1 and then 2, and the second row
                // ends with 3.
                Assert.Equal(new[] { "1", "2" }, lines.Skip(1).Select(l => l.Split(',')[0]));
                Assert.Equal("3", lines[2].Split(',').Last().Trim());
                Assert.Contains("TempLog_", Path.GetFileName(path));
            }
            finally
            {
                transceiver.Close();
            }
        }

        [Fact]
        public void ReceiverFixtureLossBecomesTheFlatnessOfTheCorrectionFilter()
        {
            var rx = mFixture.Receiver;
            var collection = rx.ExternalFixtureLoss;
            rx.Frequency = 1e9;
            collection.SetTable("w15", new[] { 0.5e9, 1.5e9 }, new[] { 10.0, 30.0 });   // 20 dB at 1 GHz, 2 dB more every 100 MHz
            collection.Enabled = true;
            rx.UseExtRfCorrection = true;
            // Turning on the correction flag leaves a change pending until Apply runs.
            Assert.True(rx.AnyPropertyChangePending);
            rx.Apply();
            try
            {
                // Apply clears the collection's Modified flag.
                Assert.False(collection.Modified);
                foreach (double f in new[] { 0.98e9, 1e9, 1.02e9 })   // the correction filter's bins, relative to the loss at the centre
                    Assert.Equal(Math.Pow(10, (1e9 - f) / 100e6 * 2 / 20), collection.QueryFlatness(f).re, 3);
                Assert.True(collection.GetOffset(rx.Frequency, out double offset));
                // At the tuned 1 GHz the loss lies halfway between the table's 10 dB and 30 dB
                // points.
                Assert.Equal(20.0, offset, 9);
                // A second table is added and applied, then disabled and applied again, so the
                // 0.98 GHz value must match the single-table value again.
                collection.SetTable("w15b", new[] { 0.5e9, 1.5e9 }, new[] { 10.0, 30.0 });
                rx.Apply();
                collection.Disable("w15b");
                rx.Apply();
                Assert.Equal(Math.Pow(10, (1e9 - 0.98e9) / 100e6 * 2 / 20), collection.QueryFlatness(0.98e9).re, 3);   // a disabled table no longer counts

                // A sequenced setup with two entries gives each sequence index its own collection,
                // distinct from the module's collection. Turning the setup off brings the module's
                // own collection back.
                rx.SetupFixtureLoss(true, true, 2);
                var first = rx.ExternalFixtureLoss;
                rx.SetupFixtureLossSequenceIndex(1);
                Assert.NotSame(first, rx.ExternalFixtureLoss);
                Assert.NotSame(collection, first);
                rx.SetupFixtureLoss(false, false, 0);
                Assert.Same(collection, rx.ExternalFixtureLoss);
                Assert.Empty(collection.GetTableNames());     // a sequenced setup clears the module's own tables
            }
            finally
            {
                // The tables and the correction flag are cleared and applied so that the shared
                // receiver returns to an uncorrected state.
                collection.Clear();
                rx.UseExtRfCorrection = false;
                rx.Apply();
            }
        }

        [Fact]
        public void SourceFixtureLossOffsetsTheLevelTheSourceSetsAndKeepsAFlatLossFlat()
        {
            var tx = mFixture.Source;
            tx.Frequency = 1e9;
            tx.PowerLevel = -30;
            tx.OutputEnabled = true;
            tx.UseFixtureLossCorrection = false;
            tx.Apply();
            // This is the level reached without correction, which is the reference for the 6 dB
            // comparison below.
            double actual = tx.ActualPowerLevel;
            tx.ExternalFixtureLoss.SetTable("w15", new[] { 0.5e9, 2e9 }, new[] { 6.0, 6.0 });
            tx.ExternalFixtureLoss.Enabled = true;
            tx.UseFixtureLossCorrection = true;
            tx.Apply(true);
            try
            {
                // With correction on, the reported actual level is lower by exactly the table's
                // flat 6 dB.
                Assert.Equal(actual - 6.0, tx.ActualPowerLevel, 9);
                Assert.False(tx.ExternalFixtureLoss.Modified);
                Assert.Equal(1.0, tx.ExternalFixtureLoss.QueryFlatness(0.95e9).re, 6);     // a flat loss leaves the response flat
            }
            finally
            {
                tx.ExternalFixtureLoss.Clear();
                tx.UseFixtureLossCorrection = false;
                tx.OutputEnabled = false;
                tx.Apply();
            }
        }

        [Fact]
        public void RfFlatnessTestWithDefaultCallbacksMeasuresTheCapturedTone()
        {
            bool abort = false;
            double Measure(int amplitude)
            {
                // a tone in the capture memory the digitizer reads (I then Q words, overload bit clear)
                var words = new int[1024];
                for (int i = 0; i < 512; i++)
                {
                    words[2 * i] = (int)(amplitude * Math.Cos(2 * Math.PI * 64 * i / 512)) & ~1;
                    words[2 * i + 1] = (int)(amplitude * Math.Sin(2 * Math.PI * 64 * i / 512)) & ~1;
                }
                // The words are written into the receiver's simulated memory, where the capture
                // read by RfFlatnessTest picks them up.
                mFixture.ReceiverSession.MoveOut32(16, 0, words.Length, words, 0);
                // All the callbacks are null, so the default ones run; only the single measured
                // level is kept.
                Assert.True(mFixture.Transceiver.RfFlatnessTest(1000, 1000, 100, -20, -20, 10, 100, false, ref abort,
                    out double[,] levels, out _, out _, null, null, null, null, null, null));
                return levels[0, 0];
            }
            // A tenfold amplitude step is 20·log10(10) = 20 dB, and the difference is compared to
            // one decimal place.
            Assert.Equal(20.0, Measure(1 << 28) - Measure((1 << 28) / 10), 1);
        }

        [Fact]
        public void RfFlatnessTestSweepsLevelsAndFrequenciesThroughTheCallbacks()
        {
            var transceiver = mFixture.Transceiver;
            var tx = mFixture.Source;
            var progress = new List<int>();
            bool abort = false;
            // the default source setup tunes the source; the meter reads back 0.25 dB above it, 0.5 dB more at 1.1 GHz
            Transceiver.RfFlatGetMaxPowerDelegate meter = (double f, double expected, double rate, out bool overload) =>
            {
                overload = false;
                Assert.Equal(f, tx.Frequency);
                // The reading is the tuned level plus 0.25 dB, plus another 0.5 dB above 1.05 GHz,
                // so the 1000 MHz and 1100 MHz points differ by 0.5 dB.
                return tx.PowerLevel + 0.25 + (f > 1.05e9 ? 0.5 : 0);
            };
            // Frequencies run from 1000 to 1100 in steps of 100 and levels from -30 to -20 dBm in
            // steps of 10, which gives four points, 2 levels by 2 frequencies.
            Assert.True(transceiver.RfFlatnessTest(1000, 1100, 100, -30, -20, 10, 0, false, ref abort,
                out double[,] levels, out double[,] absErrors, out double[,] relErrors, null, meter, (a, p) => progress.Add(p), null, null, null));
            // The flattened arrays are ordered level by level: -29.75 and -29.25 at -30 dBm, then
            // -19.75 and -19.25 at -20 dBm. The absolute errors are the readings minus the level.
            Assert.Equal(new[] { -29.75, -29.25, -19.75, -19.25 }, levels.Cast<double>());
            Assert.Equal(new[] { 0.25, 0.75, 0.25, 0.75 }, absErrors.Cast<double>());
            Assert.Equal(new[] { 0.0, 0, 0, 0 }, relErrors.Cast<double>());
            // Four points produce five progress values, 0 through 4.
            Assert.Equal(new[] { 0, 1, 2, 3, 4 }, progress);

            var calls = new List<string>();
            // The setup callback records a frequency change as f followed by Hz and a power change
            // as p followed by dBm.
            Transceiver.RfFlatSourceSetupDelegate setup = (sf, f, sp, p) => calls.Add(sf ? "f" + f : "p" + p);
            Transceiver.RfFlatGetMaxPowerDelegate overloaded = (double f, double expected, double rate, out bool overload) =>
            {
                overload = f > 1.05e9;
                // Overload is reported above 1.05 GHz. abort becomes true once more than four
                // calls are recorded, which first happens at the second level's first frequency,
                // so the run returns false.
                abort = calls.Count > 4;
                return expected;
            };
            Assert.False(transceiver.RfFlatnessTest(1100, 1000, -100, -10, -20, -10, 3, true, ref abort,
                out levels, out absErrors, out relErrors, setup, overloaded, null, null, (a, s) => calls.Add(s), null));
            // The sweep runs downward from 1100 MHz and from -10 dBm. A status line comes before
            // each level, the power is set before its frequencies, and the run stops after 1100
            // MHz at -20 dBm.
            Assert.Equal(new[] { "Testing level=-10dBm", "p-10", "f1100000000", "f1000000000", "Testing level=-20dBm", "p-20", "f1100000000" }, calls);
            // Entry [0,1] is -10 dBm at 1000 MHz, the point that was not overloaded. It reads -7
            // with an absolute error of 3.
            Assert.Equal(-7, levels[0, 1]);
            Assert.Equal(3, absErrors[0, 1]);
            // A zero step is rejected with its own message, and a negative step with a stop above
            // the start is rejected with another.
            Assert.Contains("step cannot be zero", Assert.ThrowsAny<Exception>(() => transceiver.RfFlatnessTest(1, 2, 0, 1, 2, 1, 0, false, ref abort,
                out levels, out absErrors, out relErrors, null, null, null, null, null, null)).Message);
            Assert.Contains("Invalid frequency or level step", Assert.ThrowsAny<Exception>(() => transceiver.RfFlatnessTest(1, 2, -1, 1, 2, 1, 0, false, ref abort,
                out levels, out absErrors, out relErrors, null, null, null, null, null, null)).Message);
        }
    }
}
