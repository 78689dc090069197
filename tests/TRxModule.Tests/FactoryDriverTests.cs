/*
 * Exercises the factory driver through the shared transceiver fixture. Each test gets the
 * singleton driver with every latch unlocked, drives a property or method, and then reads back
 * latches, board registers, cal tables or source and receiver state to see what reached the
 * hardware model. Latches run through most tests: writing one, or choosing a fixed gain state or a
 * latch-control path, locks it, so later property writes leave it alone until UnlockLatch releases
 * it. The collection attribute makes all transceiver test classes share one fixture and run one
 * after another, so tests undo settings such as cal values, auto mode, source and analyzer state
 * and temporary files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.BBG;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.FactoryDrivers;
using Agilent.MimeVia.ModuleDriver.TRxModule.Common;
using Agilent.ModularInstruments.Core.Board;
using Xunit;

namespace TRxModule.Tests
{
    /// <summary>The factory (calibration test stand) drivers: latches, gain states, paths, bands, cal arrays, headers, source and analyzer.</summary>
    [Collection("transceiver")]
    public class FactoryDriverTests
    {
        /// <summary>
        /// One fixture instance, injected by xUnit for the "transceiver" collection; its receiver,
        /// source and sessions keep their state from test to test.
        /// </summary>
        private readonly TransceiverFixture mFixture;

        public FactoryDriverTests(TransceiverFixture fixture)
        {
            mFixture = fixture;
        }

        /// <summary>
        /// Returns the process-wide driver for the fixture's transceiver, checking that a second
        /// GetInstance call gives the same object, and releases every latch lock so a lock left by
        /// an earlier test cannot block this test's writes.
        /// </summary>
        private TRxFactoryDriver Driver()
        {
            var driver = TRxFactoryDriver.GetInstance(mFixture.Transceiver);
            Assert.Same(driver, TRxFactoryDriver.GetInstance(mFixture.Transceiver));
            driver.UnlockLatch("ALL");
            return driver;
        }

        /// <summary>
        /// Accepts any exception type and returns only its message, so tests can match on text with
        /// Assert.Contains.
        /// </summary>
        private static string Error(Action action) => Assert.ThrowsAny<Exception>(action).Message;

        [Fact]
        public void FixedFeGainStateWritesAndLocksItsLatchesAndANumberUnlocksThem()
        {
            var driver = Driver();
            // The four front-end latches that a fixed gain state writes: two on the RFIO control
            // register and two on the RF attenuator register.
            string[] latches = { "Receiver RfioControl-ATT7", "Receiver RfioControl-RecPreampEn", "Receiver RfAtten-PreampEnable", "Receiver RfAtten-ATT8" };
            // The trailing '*' selects a fixed state; the test expects it to write all four
            // latches and lock them.
            driver.FEGainState = "26*";
            Assert.Equal("26*", driver.FEGainState);
            // Expected latch values in the same order as the names above: ATT7 = 30, both preamp
            // enables = 1, ATT8 = 6.
            Assert.Equal(new double[] { 30, 1, 1, 6 }, latches.Select(driver.ReadLatch));
            Assert.All(latches, l => Assert.True(driver.LockLatchState(l)));
            // Reading the RFIO register field directly shows that the 30 reached the board model
            // and is not only held in the driver.
            Assert.Equal(30, mFixture.Receiver.RFIO.RcvReg.Control.Field(RfioRcvControlBF.ATT7).Read());
            // AssertLatch reports locked latches by their full "Module Latch" name, so a non-empty
            // result begins with the module name.
            Assert.StartsWith("Receiver ", driver.AssertLatch());

            // Auto mode is turned off before a plain numeric state is set; the numeric state
            // unlocks the four latches and passes 10 to the receiver's own gain state.
            driver.FEGainStateAutoMode = false;
            driver.FEGainState = "10";
            Assert.All(latches, l => Assert.False(driver.LockLatchState(l)));
            Assert.Equal(10, mFixture.Receiver.FEGainState);
            Assert.Equal("10", driver.FEGainState);
            // An empty string means no latch is locked.
            Assert.Equal("", driver.AssertLatch());
            // Restores auto mode for the later tests that share the fixture.
            driver.FEGainStateAutoMode = true;
        }

        [Fact]
        public void WrittenLatchIsLockedAgainstTheDriverUntilUnlocked()
        {
            var driver = Driver();
            // WriteLatch both sets the latch and locks it, which AssertLatch then reports.
            driver.WriteLatch("Receiver UseRfCorrection", "0");
            Assert.Equal("Receiver UseRfCorrection", driver.AssertLatch());
            // While UseRfCorrection is locked at 0, setting RxFlatnessComp has no effect, so it
            // still reads false.
            driver.RxFlatnessComp = true;
            Assert.False(driver.RxFlatnessComp);
            driver.UnlockLatch("Receiver UseRfCorrection");
            driver.RxFlatnessComp = true;
            Assert.True(mFixture.Receiver.UseRfCorrection);

            // The mdB setting lands unchanged as 12000 in the source's IQDriveLevel_nmdB; the test
            // then expects UnlockLatch("ALL") to leave that latch unlocked.
            driver.IqPowerSetting_mdB = 12000;
            Assert.Equal(12000, mFixture.Source.IQDriveLevel_nmdB);
            driver.UnlockLatch("ALL");
            Assert.False(driver.LockLatchState("Source IQDriveLevel_nmdB"));

            // A separately constructed instrument driver is enough to look up latch names;
            // FindLatch matches module and latch together, so IfFilter exists on Receiver but not
            // on Source.
            var fresh = new TRxModuleInstrumentDriver(mFixture.Transceiver);
            Assert.True(fresh.FindLatch("Receiver IfFilter"));
            Assert.False(fresh.FindLatch("Source IfFilter"));
            // "Digitizer" is not accepted as a latch module, and an unknown latch name on a valid
            // module also throws.
            Assert.Contains("Wrong latch module name", Error(() => driver.ReadLatch("Digitizer Control")));
            Assert.ThrowsAny<Exception>(() => driver.WriteLatch("Receiver NoSuchLatch", 1));
        }

        [Fact]
        public void RfPathSettingsSelectPortsLoopbackAndLockedLoopbackLatches()
        {
            var driver = Driver();
            var rx = mFixture.Receiver;
            var tx = mFixture.Source;
            // LOOPBACK2 turns on loopback in both receiver and source and enables limiting on the
            // RFIO loopback path.
            driver.RfPathSettingRx = "LOOPBACK2";
            Assert.True(rx.LoopBack && tx.LoopBack && rx.RFIO.LoopBackLimiting);
            // A bare number selects a port and clears both loopbacks; the test expects "2" to give
            // PortFullDuplex1 on the receiver.
            driver.RfPathSettingRx = "2";
            Assert.False(rx.LoopBack || tx.LoopBack);
            Assert.Equal(RFIOPort.PortFullDuplex1, rx.PortIn);
            // Port names outside the known set are refused with "Invalid Port" for both the Rx and
            // the Tx path setting.
            Assert.Contains("Invalid Port", Error(() => driver.RfPathSettingRx = "RFIO9"));

            // The "Latch Control" form sets source latches directly (output channel 7, RFIO2
            // low-power enable 1) and also locks a receiver RFIO latch.
            driver.RfPathSettingTx = "Latch Control HD2 LOPWR";
            Assert.Equal(7, driver.ReadLatch("Source RfControl-OutputChannel"));
            Assert.Equal(1, driver.ReadLatch("Source RfioControl-SrcRfio2LoPwrEn"));
            Assert.True(driver.LockLatchState("Receiver RfioControl-RecRfio2PinEn"));
            // A named port path releases the latch-control locks and sets the source output port.
            driver.RfPathSettingTx = "RFOut";
            Assert.False(driver.LockLatchState("Source RfControl-OutputChannel"));
            Assert.Equal(RFIOPort.PortTx1, tx.PortOut);
            driver.RfPathSettingTx = "2";
            Assert.Contains("Invalid Port", Error(() => driver.RfPathSettingTx = "RFIO9"));
        }

        [Fact]
        public void CalArraysByNameAreScaledByNumberRawAndRefreshKeepsThem()
        {
            var driver = Driver();
            const string name = "Source_PORT_HD1_SWITCHPOINT";   // source table 87 = cal file 7087
            // Saved so the table can be written back and stored again, leaving the cal file as it
            // was for other tests.
            double original = driver.ReadCal(name, 3);
            // Name and file number refer to the same array, so both report the same size.
            Assert.Equal(driver.GetCalArraySize(name), driver.GetCalArraySize(7087));
            // Reads and writes by name are scaled by 1000 against the raw value by number: -12.5
            // by name is -12500 raw.
            driver.WriteCal(name, 3, -12.5);
            Assert.Equal(-12500, driver.ReadCal(7087, 3));
            // The test expects element [1] of GetCalRow(name, 2, 3) to be the value written at
            // index 3, in scaled units.
            Assert.Equal(-12.5, driver.GetCalRow(name, 2, 3)[1]);
            // Storing before RefreshCals matters: the refresh reloads tables, and the written
            // value only survives because it was stored.
            driver.StoreCal(name);
            driver.RefreshCals();
            Assert.Equal(-12.5, driver.GetCalArray(name)[3]);
            driver.WriteCal(name, 3, original);
            driver.StoreCal(name);
            // Receiver cal file 6121 is the table named "Factory Reference Alignment FEGain:-44";
            // a raw 7 written by number reads back as 7 by name, so this table is not scaled.
            double rxOriginal = driver.ReadCal(6121, 0);
            driver.WriteCal(6121, 0, 7);
            Assert.Equal(7, driver.ReadCal("Receiver_Factory Reference Alignment FEGain:-44", 0));
            driver.WriteCal(6121, 0, rxOriginal);
            double ifAtten = driver.ReadCal("Receiver_NominalIFAttenuators", 0);
            driver.InitAndWriteCalArray("Receiver_NominalIFAttenuators", new List<double> { ifAtten }, 0);   // the IF attenuator table is reset, then written
            Assert.Equal(ifAtten, driver.ReadCal("Receiver_NominalIFAttenuators", 0));
            // An unknown name and an unknown file number both fail with "Array Name Not Found".
            Assert.Contains("Array Name Not Found", Error(() => driver.ReadCal("Source_NO_SUCH_TABLE", 0)));
            Assert.Contains("Array Name Not Found", Error(() => driver.ReadCal(5000, 0)));
        }

        [Fact]
        public void AbusTestPointsCoverEveryNodeAndAReadNamesItsModule()
        {
            var driver = Driver();
            // The source's test points are keyed by ABus node name, in the same order as the
            // comma-separated node list from its service.
            var points = mFixture.Source.GetAllTestPoints();
            Assert.Equal(mFixture.Source.Service.GetABusNodeNames().Split(','), points.Keys);
            // ReadAbus refuses this node with the same "Wrong latch module name" error that bad
            // latch names give.
            Assert.Contains("Wrong latch module name", Error(() => driver.ReadAbus("TEMP_RFIO", 1, 0, 0)));
        }

        [Fact]
        public void HeadersAndHardwareRevisionsFollowTheHardwareIds()
        {
            var driver = Driver();
            // The first header field is the hardware id (137 = 0x89) and the second is the board
            // hardware revision (7); false as the second argument is passed through to
            // SetAssemblyHeader.
            Assert.True(mFixture.Source.SetAssemblyHeader("137,7,N9999-60002,MY7,B,2,Modulator,0,0", false));
            // GetHeaderInfo returns the header string unchanged for id 0x89, and BoardHwRev takes
            // its second field.
            Assert.Equal("137,7,N9999-60002,MY7,B,2,Modulator,0,0", driver.GetHeaderInfo(0x89));
            Assert.Equal(7, driver.BoardHwRev(0x89));
            // Id 0x8a (138) is the receiver's board, so its header matches the receiver's assembly
            // header 0.
            Assert.Equal(mFixture.Receiver.GetAssemblyHeader(0), driver.GetHeaderInfo(0x8a));
            // Id 0x8e (142) has revision 0; id 0x90 (144) has no header, which gives null and a
            // revision of -1.
            Assert.StartsWith("142,0,", driver.GetHeaderInfo(0x8e));
            Assert.Equal(0, driver.BoardHwRev(0x8e));
            Assert.Null(driver.GetHeaderInfo(0x90));
            Assert.Equal(-1, driver.BoardHwRev(0x90));
            // The source refuses a header carrying id 138, the receiver board's id.
            Assert.False(mFixture.Source.SetAssemblyHeader("138,1,P,S,A,1,WDIF,0,0", false));
        }

        [Fact]
        public void FpgaMinimumVersionsFromTheResourceReachTheBoards()
        {
            // Reader of minimum FPGA versions built from the receiver's configuration.
            var reader = FpgaMinimumVersionReader.Instance(mFixture.Receiver.TRxConfiguration);
            string Minimum(ICommonBoard board) => ((WbuBoardInfo)board.BoardInfo).MinimumFpgaVersion;
            // Receiver boards 0 and 1 are expected to carry the WDIF and downconverter minimums,
            // and source boards 0 and 1 the BBG and modulator minimums, in that order.
            Assert.Equal(new[] { reader.WDIF_MinimumVersion, reader.Downconverter_MinimumVersion, reader.BBG_MinimumVersion, reader.Modulator_MinimumVersion },
                new[] { Minimum(mFixture.Receiver.GetBoard(0)), Minimum(mFixture.Receiver.GetBoard(1)), Minimum(mFixture.Source.GetBoard(0)), Minimum(mFixture.Source.GetBoard(1)) });
        }

        [Fact]
        public void AttenuatorConversionsAreInverse()
        {
            var driver = Driver();
            // Attenuator selector 0, cast from the enum's underlying integer.
            var att = (Agilent.Etms.MeasurementDrivers.Interfaces.M9430xAttenuator)0;
            // Converting 10 dB to a latch value and back gives exactly 10 dB, and the driver's
            // latch value equals the modulator's own conversion.
            int latch = driver.AttenLatchVal(10.0, att);
            Assert.Equal(10.0, driver.AttenValue_dB(latch, att));
            Assert.Equal(mFixture.Source.Modulator.AttenLatchVal(10.0, 0), latch);
        }

        [Fact]
        public void CrfsSourceSetsFrequencyLevelHoldAndPlaysTheCwArbForRfOn()
        {
            // The driver's Source is expected to be this concrete class, which the cast relies on.
            var crfs = (TRxModuleCrfsImplement)Driver().Source;
            var tx = mFixture.Source;
            // Frequency is given in MHz and reaches the source in Hz (1234.5 becomes 1234.5e6);
            // the attenuation hold maps onto the source's RfChannelLock.
            crfs.Frequency_MHz = 1234.5;
            crfs.Amplitude_dBm = -23;
            crfs.AttenHoldState = true;
            Assert.Equal((1234.5e6, -23.0, true), (tx.Frequency, tx.PowerLevel, tx.RfChannelLock));
            crfs.AttenHoldState = false;
            var control = tx.BBG.Reg.Control;
            // RF on enables the source output and sets SrcEn in the BBG control register; RF off
            // followed by Reset clears both.
            crfs.RFState = true;
            Assert.True(tx.OutputEnabled);
            Assert.Equal(1, control.Field(ControlBF_BBG.SrcEn).Read());
            crfs.RFState = false;
            crfs.Reset();
            Assert.False(tx.OutputEnabled);
            Assert.Equal(0, control.Field(ControlBF_BBG.SrcEn).Read());
        }

        [Fact]
        public void CrfsBinaryWaveformTakesSampleRateAndRmsFromItsHeaderFile()
        {
            var crfs = (TRxModuleCrfsImplement)Driver().Source;
            // Temporary folder holding a waveform file and its "_hdr" companion, which is read for
            // sample rate and RMS.
            string dir = Path.Combine(Path.GetTempPath(), "w15_arb");
            Directory.CreateDirectory(dir);
            string wave = Path.Combine(dir, "tone.bin");
            File.WriteAllBytes(wave, new byte[] { 0x40, 0, 0, 0, 0, 0, 0x40, 0 });
            // An 81-byte header with big-endian fields at fixed offsets: a 32-bit marker at 0, the
            // sample rate double at 50 and the RMS double at 73.
            var header = new byte[81];
            BigEndian(BitConverter.GetBytes(0x87868584u)).CopyTo(header, 0);
            BigEndian(BitConverter.GetBytes(50e6)).CopyTo(header, 50);
            BigEndian(BitConverter.GetBytes(0.5)).CopyTo(header, 73);
            File.WriteAllBytes(Path.Combine(dir, "tone_hdr.bin"), header);
            try
            {
                // The same path is passed for both waveform arguments; the test then checks that
                // channel 0's sample rate and the source's RMS came from the header.
                crfs.PlayDigWaveform(wave, wave);
                Assert.Equal(50e6, mFixture.Source.BBG.Channels[0].SampleRate);
                Assert.Equal(0.5, mFixture.Source.RmsModulation);
            }
            finally
            {
                // Reset stops playback before the folder is deleted, and both run even when an
                // assertion fails.
                crfs.Reset();
                Directory.Delete(dir, true);
            }
            // A file that cannot be found is reported as a missing resource.
            Assert.Contains("Could not find resource", Error(() => crfs.LoadArbWaveform("w15_missing.txt")));
        }

        [Fact]
        public void CrfsDeletesArbFilesInItsLoadFolder()
        {
            // A new instance rather than the driver's Source, so changing its load folder does not
            // affect other tests.
            var crfs = new TRxModuleCrfsImplement(mFixture.Source);
            // Before a load folder is set, the code's base folder D:\NVARB does not exist here,
            // and deletion reports that.
            Assert.Contains(@"D:\NVARB does not exist", Error(() => crfs.DeleteAllArb()));
            // Only the last folder name of the argument is used: "C:\w15" leads to files under
            // D:\NVARB\w15.
            crfs.ChangeArbLoadDirectory(@"C:\w15");
            string dir = @"D:\NVARB\w15";      // the folder the code names; relative here
            Directory.CreateDirectory(dir);
            foreach (var f in new[] { "a.txt", "b.bin", "c.dat" })
                File.WriteAllText(Path.Combine(dir, f), "0 0");
            File.WriteAllText(dir + @"\d.txt", "0 0");
            try
            {
                // DeleteArb removes the one named file in the load folder.
                crfs.DeleteArb("d.txt");
                Assert.False(File.Exists(dir + @"\d.txt"));
                // DeleteAllArb removes the .txt and .bin files and leaves the .dat file.
                crfs.DeleteAllArb();
                Assert.Equal(new[] { "c.dat" }, Directory.GetFiles(dir).Select(Path.GetFileName));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void AnalyzerTraceMarkersAndPowersComeFromTheMeasuredTrace()
        {
            var driver = Driver();
            var analyzer = (TRxModuleIqWfmAnalyzerImplement)driver.Analyzer;
            // Reset returns the analyzer to known settings before single-sweep averaging is set
            // up.
            analyzer.Reset();
            analyzer.Frequency_MHz = 1000;
            analyzer.SweepContinuous = false;
            analyzer.AveragingOn = true;
            // Averages above the limit are clamped: 20000 becomes 8192.
            analyzer.NumAverages = 20000;
            Assert.Equal(8192, analyzer.NumAverages);
            analyzer.NumAverages = 4;
            analyzer.InitiateMeasurement();
            double[] trace = analyzer.ReadTrace();
            // The trace keeps 80 % of 512 points: 512 * 0.8 = 409.6, truncated to 409.
            Assert.Equal((int)(512 * 0.8), trace.Length);
            Assert.Equal(trace.Max(), analyzer.PeakPower);
            // With this trace the test expects mean power to equal the trace maximum, like peak
            // power.
            Assert.Equal(trace.Max(), analyzer.MeanPower_dBm);
            // A marker beyond the sweep is clamped to StopFrequency and reads the last trace
            // point.
            analyzer.MarkerFrequency = 1e12;
            Assert.Equal(analyzer.StopFrequency, analyzer.MarkerFrequency);
            Assert.Equal(trace[trace.Length - 1], analyzer.MarkerPower);
            analyzer.BandMarkerOn = true;
            analyzer.MarkerSetBand(0, 1e12);
            // Band power is the sum of all bins in linear power converted back to dB, less the
            // fixed 10·log10(3.822108760) term the code applies.
            double band = 10 * Math.Log10(trace.Sum(p => Math.Pow(10, p / 10))) - 10 * Math.Log10(3.822108760);
            Assert.Equal(band, analyzer.MarkerPower, 9);
            // Each measurement gives a new array, so a trace read earlier keeps its values after
            // the next InitiateMeasurement.
            double[] kept = trace.ToArray();
            analyzer.InitiateMeasurement();
            Assert.NotEqual(kept, analyzer.ReadTrace());
            Assert.Equal(kept, trace);      // a trace read before keeps its values

            analyzer.AutoRange = true;
            // UseRfCorrection is written as 0 and locked; the test expects it to read 1 after an
            // auto-range measurement.
            driver.WriteLatch("Receiver UseRfCorrection", 0);
            analyzer.InitiateMeasurement();
            Assert.Equal(1, driver.ReadLatch("Receiver UseRfCorrection"));
            // B80M sets the IF filter latch to 1; path names the analyzer does not know are
            // refused.
            analyzer.IfPath = "B80M";
            mFixture.Receiver.Apply(true);      // the locked latch holds the filter against the bandwidth's choice
            Assert.Equal(1, driver.ReadLatch("Receiver IfFilter"));
            Assert.Contains("Invalid IF path", Error(() => analyzer.IfPath = "B1M"));
            // Reset and unlocking all latches leave the analyzer and latches ready for the next
            // test.
            analyzer.Reset();
            driver.UnlockLatch("ALL");
        }

        [Fact]
        public void AnalyzerRunsAnAlignmentByNameOrId()
        {
            // Completion events are gathered so the test can count which RunAlignment calls really
            // ran an alignment.
            var analyzer = (TRxModuleIqWfmAnalyzerImplement)Driver().Analyzer;
            var calibration = (Calibration)mFixture.Transceiver.GetCalibrationObject();
            var done = new List<string>();
            EventHandler<AlignDoneStatusEventArgs> handler = (s, e) => done.Add(e.Status.ToString());
            calibration.AlignmentCompleted += handler;
            try
            {
                // An unknown name and RxA-Bus both return without raising AlignmentCompleted.
                analyzer.RunAlignment("No such alignment");
                analyzer.RunAlignment("RxA-Bus");       // the analog bus check has no alignment of its own
                Assert.Empty(done);
                // By name and by id 2, so exactly two completions are expected.
                analyzer.RunAlignment("VcoPowerLevel");
                analyzer.RunAlignment(2);
            }
            finally
            {
                // The handler is removed in finally so later tests on the shared calibration
                // object do not add to this list.
                calibration.AlignmentCompleted -= handler;
            }
            Assert.Equal(2, done.Count);
            Assert.All(done, s => Assert.Equal("Complete", s));
        }

        /// <summary>
        /// BitConverter gives host-order bytes; reversing them in place gives big-endian order on a
        /// little-endian host and returns the same array.
        /// </summary>
        private static byte[] BigEndian(byte[] bytes)
        {
            Array.Reverse(bytes);
            return bytes;
        }
    }
}
