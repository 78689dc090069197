/*
 * Tests of the source module on the fixture's simulated transceiver, judged by reading the
 * simulated source session's register memory and the modulation catalog. Hw reads a whole word,
 * taking an offset that was never written as 0, and its generic overload extracts one bit field by
 * the field's mask and start bit. Tests set properties, call Apply to write them, and put shared
 * settings such as lock band, offsets, blanking and HD loop back back afterwards, because the
 * transceiver outlives each test. ARB tests upload under names starting "w11a-" and remove them in
 * finally blocks, so the catalog and its memory use are left as they were.
 */
using System;
using System.IO;
using System.Linq;
using Agilent.BasebandStudio.AgtWfmPkgLib2;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Modulator;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio;
using Agilent.MimeVia.ModuleDriver.TRxModule.Source;
using Agilent.MimeVia.ModuleDriver.TRxModule.Source.Modulation;
using Agilent.ModularInstruments.Core.Register;
using Agilent.ModularInstruments.M9214.MoonstoneAPI;
using Agilent.ModularInstruments.Source;
using Xunit;

namespace TRxModule.Tests
{
    /// <summary>The source's RF settings, modulation state and ARB uploads, seen in the simulated device memory and the catalog.</summary>
    [Collection("transceiver")]
    public class SourceSettingsTests
    {
        private readonly TransceiverFixture mFixture;

        public SourceSettingsTests(TransceiverFixture fixture)
        {
            mFixture = fixture;
        }

        /// <summary>
        /// Every test works on this single source of the fixture's transceiver.
        /// </summary>
        private SourceModule Source => mFixture.Source;

        /// <summary>
        /// An offset that is absent from the simulated memory reads as 0.
        /// </summary>
        private int Hw(int offset) => mFixture.SourceSession.Memory.TryGetValue(offset, out int value) ? value : 0;

        private int Hw<T>(Reg32T<T> reg, T field) where T : struct
        {
            IBitField f = reg.Field(field);
            // The casts to uint make the shift fill with zeros: the word 0x80000000 with mask
            // 0x80000000 and start bit 31 gives 1, not -1.
            return (int)(((uint)Hw(reg.Offset) & (uint)f.Mask) >> f.StartBit);
        }

        /// <summary>
        /// Gives 2·samples interleaved values of a sine with amplitude 0.5; Wave(300) gives 600
        /// doubles.
        /// </summary>
        private static double[] Wave(int samples) => Enumerable.Range(0, 2 * samples).Select(i => 0.5 * Math.Sin(0.1 * i)).ToArray();

        private ModulationContent Entry(string name)
        {
            // Fails with the name as its message when the catalog has no such entry.
            Assert.True(Source.ModulationCatalog.TryGetModulatedContent(name, out ModulationContent entry), name);
            return entry;
        }

        /// <summary>
        /// Called from finally blocks so that later tests never see these ARBs.
        /// </summary>
        private void Remove(params string[] names)
        {
            foreach (string name in names)
                Source.RemoveArb(name);
        }

        #region RF settings
        [Fact]
        public void FrequencyAndLockBandSelectTheModulatorFiltersAndClipToTheirLimits()
        {
            SourceModule s = Source;
            // Unlocked, the frequency chooses the filters.
            s.LockBand = -1;
            foreach (double frequency in new[] { 500e6, 3.5e9 })
            {
                s.Frequency = frequency;
                s.Apply();
                // The expected band is the first entry of RfOutputFilterSettings whose
                // MaxPassBand_Hz is at or above the frequency; the output filter field and the LO
                // filter field must both match it.
                var band = s.Modulator.HWModulator.RfOutputFilterSettings.First(b => frequency <= b.MaxPassBand_Hz);
                Assert.Equal(band.OutFilterSetting, Hw(s.Modulator.Reg.RfControl, RfControlBF.RfChannel));
                Assert.Equal(band.LOFilterSetting, Hw(s.Modulator.Reg.RfLoControl, RfLoControlBF.LOFilter));
            }
            s.LockBand = 10;
            s.Apply();
            // A locked band picks its entry by HardwareBandNumber, whatever the 3.5 GHz tune would
            // choose.
            var locked = s.Modulator.HWModulator.RfOutputFilterSettings.First(b => b.HardwareBandNumber == 10);
            Assert.Equal(locked.OutFilterSetting, Hw(s.Modulator.Reg.RfControl, RfControlBF.RfChannel));

            // The out-of-range lock 99 is refused and band 10 stays.
            s.LockBand = 99;
            Assert.Equal(10, s.LockBand);
            s.LockBand = -1;
            s.FrequencyLimits(out double minimum, out double maximum);
            // 1 THz clips to the reported maximum frequency, and a power of 100 clips to the
            // maximum power.
            s.Frequency = 1e12;
            Assert.Equal(maximum, s.Frequency);
            s.PowerLevel = 100;
            s.PowerLevelLimits(out minimum, out maximum);
            Assert.Equal(maximum, s.PowerLevel);
            // A low level is left applied for the tests that follow.
            s.PowerLevel = -50;
            s.Apply();
        }

        [Fact]
        public void BasebandOffsetsReachTheFeldsparTuningAndScale()
        {
            SourceModule s = Source;
            s.Frequency = 3e9;
            s.LOFrequency = 3e9;
            s.BasebandPowerOffset = 0;
            s.BasebandFrequencyOffset = 10e6;
            s.Apply();
            // 10 MHz of the 200 MHz sample clock = 0 + 1/20: coarse 0, fine 1, modulus stored as 2^24 - 20
            RegSetCFM lo = s.BBG.RegFeldspar.LO1A;
            Assert.Equal(new[] { 0, 1, (1 << 24) - 20 }, new[] { Hw(lo.Coarse.Offset), Hw(lo.Fine.Offset), Hw(lo.Modulus.Offset) });

            // The scale word at 0 dB is the reference; at -6 dB it must be 10^(-6/20) ≈ 0.5012 of
            // that, to 4 places.
            int unity = Hw(s.BBG.RegFeldspar.ScaleA.I.Offset);
            s.BasebandPowerOffset = -6;
            s.Apply();
            Assert.Equal(Math.Pow(10, -6 / 20.0), Hw(s.BBG.RegFeldspar.ScaleA.I.Offset) / (double)unity, 4);
            // The offsets go back to zero so that later tests see plain tuning.
            s.BasebandPowerOffset = 0;
            s.BasebandFrequencyOffset = 0;
            s.Apply();
        }

        [Fact]
        public void PowerLevelSetsTheRfioAttenuatorsOfTheOpenOutput()
        {
            SourceModule s = Source;
            var control = s.RFIO.SrcReg.Control;
            // Fields ATT5 and ATT6 of the RFIO source control word, as the device holds them.
            Func<(int, int)> attenuators = () => (Hw(control, RfioSrcControlBF.ATT5), Hw(control, RfioSrcControlBF.ATT6));
            // With HD loop back off and half-duplex port 1 open, the power setting drives that
            // output's attenuators.
            s.HDLoopBack = 0;
            s.Frequency = 1e9;
            s.PortOut = RFIOPort.PortHalfDuplex1;
            s.OutputEnabled = true;
            s.PowerLevel = -10;
            s.Apply();
            var high = attenuators();
            // After Apply the register fields match the RFIO object's Att5 and Att6.
            Assert.Equal(((int)s.RFIO.Att5, (int)s.RFIO.Att6), high);
            s.PowerLevel = -100;
            s.Apply();
            Assert.Equal(((int)s.RFIO.Att5, (int)s.RFIO.Att6), attenuators());
            // -100 dBm needs another attenuator pair than -10 dBm, and ActualPowerLevel reports
            // the requested -100 to 6 places.
            Assert.NotEqual(high, attenuators());
            Assert.Equal(-100, s.ActualPowerLevel, 6);
        }

        [Fact]
        public void PortOutLoopBackAndRfStateSwitchTheRfioSourcePath()
        {
            SourceModule s = Source;
            var control = s.RFIO.SrcReg.Control;
            // Enable bits of RFIO outputs 1 and 2.
            Func<int[]> ports = () => new[] { Hw(control, RfioSrcControlBF.SrcRfio1En), Hw(control, RfioSrcControlBF.SrcRfio2En) };
            s.HDLoopBack = 0;
            s.LoopBack = false;
            s.OutputEnabled = true;
            s.PortOut = RFIOPort.PortHalfDuplex1;
            s.Apply();
            // Only the selected port's enable is set.
            Assert.Equal(new[] { 1, 0 }, ports());
            s.PortOut = RFIOPort.PortHalfDuplex2;
            s.Apply();
            Assert.Equal(new[] { 0, 1 }, ports());

            // Loop back turns both outputs off.
            s.LoopBack = true;
            s.Apply();
            Assert.Equal(new[] { 0, 0 }, ports());
            s.LoopBack = false;

            // Turning the RF state on and then off disables the output and both ports; turning it
            // on again re-enables the port still chosen, half-duplex 2.
            s.RFStateOn = true;
            s.RFStateOn = false;
            s.Apply();
            Assert.False(s.OutputEnabled);
            Assert.Equal(new[] { 0, 0 }, ports());
            s.RFStateOn = true;
            s.Apply();
            Assert.True(s.OutputEnabled);
            Assert.Equal(new[] { 0, 1 }, ports());
        }

        [Fact]
        public void HDLoopBackRoutesTheSourceToTheHalfDuplexPortAndLocksTheChannel()
        {
            SourceModule s = Source;
            // No Apply follows: the setter itself sets the channel lock and moves the output to
            // half-duplex 2, and the registers already read the new values.
            s.HDLoopBack = 3;
            Assert.True(s.RfChannelLock);
            Assert.Equal(RFIOPort.PortHalfDuplex2, s.RFIO.PortOut);
            Assert.Equal(1, Hw(s.RFIO.SrcReg.Control, RfioSrcControlBF.SrcRfio2En));
            // The modulator's output channel switches: SW20 on, SW17 off.
            Assert.Equal(1, Hw(s.Modulator.Reg.RfControl, RfControlBF.OutputChannel_SW20));
            Assert.Equal(0, Hw(s.Modulator.Reg.RfControl, RfControlBF.OutputChannel_SW17));
            // 0 releases the channel lock.
            s.HDLoopBack = 0;
            Assert.False(s.RfChannelLock);
        }

        [Fact]
        public void ForcedApplyRewritesTheRegistersThePlainApplyLeaves()
        {
            SourceModule s = Source;
            s.Frequency = 3.5e9;
            s.Apply();
            // Zeroing the word in the simulated memory stands for a register that lost its value.
            int offset = s.Modulator.Reg.RfControl.Offset, value = Hw(offset);
            mFixture.SourceSession.Memory[offset] = 0;
            // A plain Apply leaves the word at 0 because no setting changed; Apply(true) writes it
            // again.
            s.Apply();
            Assert.Equal(0, Hw(offset));
            s.Apply(true);
            Assert.Equal(value, Hw(offset));
        }

        [Fact]
        public void RecallRestoresTheSavedSettingsAndRegisters()
        {
            SourceModule s = Source;
            // Every value saved here differs from the one set after Save, so the recall shows in
            // each.
            s.HDLoopBack = 0;
            s.Frequency = 2e9;
            s.PowerLevel = -30;
            s.PortOut = RFIOPort.PortHalfDuplex2;
            s.RfBlankingMode = SourceModule.eRfBlankingMode.Full;
            s.Apply();
            int channel = Hw(s.Modulator.Reg.RfControl, RfControlBF.RfChannel);
            s.Save();
            s.Frequency = 5e9;
            s.PowerLevel = -50;
            s.PortOut = RFIOPort.PortHalfDuplex1;
            s.RfBlankingMode = SourceModule.eRfBlankingMode.None;
            s.Apply();

            // Recall restores the settings, and Apply then writes them, as the filter channel and
            // blank mode fields show.
            s.Recall();
            s.Apply();
            Assert.Equal((2e9, -30.0, RFIOPort.PortHalfDuplex2, SourceModule.eRfBlankingMode.Full), (s.Frequency, s.PowerLevel, s.PortOut, s.RfBlankingMode));
            Assert.Equal(channel, Hw(s.Modulator.Reg.RfControl, RfControlBF.RfChannel));
            Assert.Equal((int)SourceModule.eRfBlankingMode.Full, Hw(s.Modulator.Reg.RfUtility, RfUtilityBF.RfBlankMode));
            // Blanking goes back to None for later tests.
            s.RfBlankingMode = SourceModule.eRfBlankingMode.None;
            s.Apply();
        }
        #endregion

        #region Modulation state
        [Fact]
        public void IQModulationAndRfBlankingReachTheFeldsparAndTheModulator()
        {
            SourceModule s = Source;
            // With IQ modulation off, Mult1Select in mode register A reads 1; full blanking sets
            // RfBlankMode to 2.
            s.IQModulationOn = false;
            s.RfBlankingMode = SourceModule.eRfBlankingMode.Full;
            s.Apply();
            Assert.Equal(1, Hw(s.BBG.RegFeldspar.ModeA, ModeBF.Mult1Select));
            Assert.Equal(2, Hw(s.Modulator.Reg.RfUtility, RfUtilityBF.RfBlankMode));
            s.IQModulationOn = true;
            s.RfBlankingMode = SourceModule.eRfBlankingMode.None;
            s.Apply();
            Assert.Equal(0, Hw(s.BBG.RegFeldspar.ModeA, ModeBF.Mult1Select));
            Assert.Equal(0, Hw(s.Modulator.Reg.RfUtility, RfUtilityBF.RfBlankMode));
        }

        [Fact]
        public void CwSignalAndModulationStatePlayTheCwResourceFromBlockRam()
        {
            SourceModule s = Source;
            var memory = mFixture.SourceSession.Memory;
            // Removing the block RAM words means assertCw can pass only if the next call writes
            // them again.
            Action clearBlockRam = () =>
            {
                foreach (int key in memory.Keys.Where(k => k >= 0x30000 && k < 0x38000).ToList())
                    memory.Remove(key);
            };
            // CWSignal_1v.txt: 128 samples (1, 0): full scale I, zero Q in every block RAM word pair
            Action assertCw = () => Assert.All(Enumerable.Range(0, 128), i =>
                Assert.Equal((0x7FFFFF00, 0), (Hw(0x30000 + 8 * i), Hw(0x30004 + 8 * i))));
            clearBlockRam();
            // Playing CW writes the samples, sets RMS modulation to 1 and the channel sample rate
            // to 200 MHz.
            s.PlayCwSignal();
            assertCw();
            Assert.Equal(1.0, s.RmsModulation);
            Assert.Equal(2e8, s.BBG.Channels[0].SampleRate);

            clearBlockRam();
            // Toggling the modulation state alone writes the CW resource back into block RAM.
            s.ModulationStateOn = !s.ModulationStateOn;
            assertCw();
            // The ARB state cannot be switched on here; it reads back false.
            s.ARBStateOn = true;
            Assert.False(s.ARBStateOn);
        }
        #endregion

        #region ARB upload
        [Fact]
        public void UploadsEnterTheCatalogWithTheirLengthFormatAndMarkers()
        {
            SourceModule s = Source;
            double[] iq = Wave(300), shortIq = Wave(50);
            double rate = 2e6;
            // Memory use before the uploads, so that the check below counts only what they add.
            long used = s.ModulationCatalog.MemoryUsed;
            try
            {
                s.UploadArbD("w11a-d", iq, 1e6, 0.5, 1);
                s.UploadArbF("w11a-f", iq.Select(x => (float)x).ToArray(), 1e6, 0.5, 1);
                s.UploadArbS("w11a-s", iq.Select(x => (short)(x * 32767)).ToArray(), 1e6, 0.5, 1);
                s.UploadArbDm("w11a-dm", iq, 1e6, 0.5, 0.8, new byte[300], Marker.One, Marker.Two);
                // The rate and data go by ref; 2 MHz and the identifier 42 are read back from the
                // entry.
                s.UploadArbDoublesWithMarkers("w11a-short", ref shortIq, ref rate, 0.5, 1, new byte[50], Marker.None, Marker.None, false, "", 42);

                // Double uploads, with or without markers, store 64-bit IQ; float and short
                // uploads store 32-bit IQ; each entry has 300 samples.
                Assert.Equal(new[] { (300u, ArbDataFormat.IQ64Bit), (300u, ArbDataFormat.IQ32Bit), (300u, ArbDataFormat.IQ32Bit), (300u, ArbDataFormat.IQ64Bit) },
                    new[] { "w11a-d", "w11a-f", "w11a-s", "w11a-dm" }.Select(n => (Entry(n).Samples, Entry(n).ModulationType)));
                Assert.Equal((Marker.One, Marker.Two, 0.8), (Entry("w11a-dm").RfBlankingMarker, Entry("w11a-dm").AlcHoldMarker, Entry("w11a-dm").ScaleFactor));
                // 50 samples are repeated up to the shortest undistorted length (256 values): 150 samples
                Assert.Equal((150u, 2e6, 42u), (Entry("w11a-short").Samples, Entry("w11a-short").SampleRate, Entry("w11a-short").WaveformIdentifier));
                // The growth is 8 · (300 + 150 + 150 + 300 + 150) = 8400: the two 32-bit uploads
                // count half of their 300 samples.
                Assert.Equal(8 * (300 + 150 + 150 + 300 + 150), s.ModulationCatalog.MemoryUsed - used);
            }
            finally
            {
                // Runs even when an assertion failed, so the catalog is left as it was.
                Remove("w11a-d", "w11a-f", "w11a-s", "w11a-dm", "w11a-short");
            }
        }

        [Fact]
        public void UploadsOutsideTheLimitsEndInTheDriversError()
        {
            SourceModule s = Source;
            double[] iq = Wave(300);
            // A rate twice the catalog maximum, a fourth argument of 0 and a marker array of 10
            // bytes for 300 samples each throw with the driver's message.
            Assert.Contains("exceeds the limit", Assert.ThrowsAny<Exception>(() => s.UploadArbD("w11a-x", iq, 2 * s.ModulationCatalog.MaxSampleRate, 0.5, 1)).Message);
            Assert.Contains("out of the range", Assert.ThrowsAny<Exception>(() => s.UploadArbF("w11a-x", new float[600], 1e6, 0, 1)).Message);
            Assert.Contains("twice the length", Assert.ThrowsAny<Exception>(() => s.UploadArbDm("w11a-x", iq, 1e6, 0.5, 1, new byte[10], Marker.None, Marker.None)).Message);
            // None of the failed uploads left an entry behind.
            Assert.False(s.ModulationCatalog.TryGetModulatedContent("w11a-x", out _));
        }

        [Fact]
        public void UploadArbFileReadsEachRecordLayout()
        {
            SourceModule s = Source;
            string path = Path.GetTempFileName();
            // Each tuple gives the file format, the bytes per record written and the expected
            // catalog format; 200 records must give 200 samples.
            var layouts = new[] { (BinaryFileFormats.ASCII, 17, ArbDataFormat.IQ64Bit), (BinaryFileFormats.Double, 16, ArbDataFormat.IQ64Bit),
                (BinaryFileFormats.Int16, 8, ArbDataFormat.IQ32Bit), (BinaryFileFormats.Int32, 4, ArbDataFormat.IQ32Bit) };
            try
            {
                foreach (var (format, recordSize, dataFormat) in layouts)
                {
                    File.WriteAllBytes(path, new byte[200 * recordSize]);
                    s.UploadArbFile("w11a-" + format, path, format, 1e6, 0.5, 1, Marker.One, Marker.None);
                    ModulationContent entry = Entry("w11a-" + format);
                    Assert.Equal((200u, dataFormat, Marker.One), (entry.Samples, entry.ModulationType, entry.RfBlankingMarker));
                    // The entry's DRAM references add up to all 200 samples.
                    Assert.Equal(200, entry.DramMemoryReferences.Sum(m => (int)m.Length));
                }
                // A missing file throws with the driver's open/read message.
                Assert.Contains("opening/reading the ARB file", Assert.ThrowsAny<Exception>(() =>
                    s.UploadArbFile("w11a-none", path + ".missing", BinaryFileFormats.Double, 1e6, 0.5, 1, Marker.None, Marker.None)).Message);
            }
            finally
            {
                File.Delete(path);
                Remove(layouts.Select(l => "w11a-" + l.Item1).ToArray());
            }
        }

        [Fact]
        public void LoadVsgWaveformReadsBinAndWaveformFiles()
        {
            SourceModule s = Source;
            // A unique temporary directory that ends in a separator, because the test joins it to
            // file names by concatenation.
            string dir = Path.Combine(Path.GetTempPath(), "w11a-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(dir);
            try
            {
                // .bin: 301 int16 I/Q pairs, found by BinaryFileReader, uploaded at the channel's sample rate
                using (var w = new BinaryWriter(File.Create(dir + "a.bin")))
                    for (int i = 0; i < 301; i++) { w.Write((short)(1000 * Math.Sin(i))); w.Write((short)0); }
                s.BBG.Channels[0].SampleRate = 1e6;
                s.LoadVsgWaveform("w11a-bin", dir, "a.bin");
                Assert.Equal((301u, 1e6), (Entry("w11a-bin").Samples, Entry("w11a-bin").SampleRate));

                // .WAVEFORM with its .HEADER and .MARKERS: big-endian int16 values, 250 samples
                WaveformHeader header = WaveformPkg2.CreateInstance().GetWaveformHeader();
                // The header sets a 2 MHz rate, RMS 0.5 and pulse routing 2; the full load reports
                // the routing as RfBlankingMarker Two.
                header.Platform_SampleRate = 2e6;
                header.Platform_RMS = 0.5;
                header.Platform_PulseRouting = 2;
                File.WriteAllBytes(dir + "c.HEADER", header.Header);
                // 1000 bytes at 4 bytes per int16 I/Q pair give 250 samples.
                File.WriteAllBytes(dir + "c.WAVEFORM", new byte[1000]);
                File.WriteAllBytes(dir + "c.MARKERS", new byte[250]);
                s.LoadVsgWaveform("w11a-full", dir, "c.WAVEFORM");
                // Loading from 10 µs for 100 µs at 2 MHz takes 100e-6 · 2e6 = 200 samples.
                s.LoadShortVsgWaveform("w11a-part", dir, "c.WAVEFORM", 10e-6, 100e-6);
                Assert.Equal((250u, 200u, Marker.Two), (Entry("w11a-full").Samples, Entry("w11a-part").Samples, Entry("w11a-full").RfBlankingMarker));
                File.Move(dir + "c.WAVEFORM", dir + "c.waveform");   // the header and markers are found whatever the case of the extension
                s.LoadVsgWaveform("w11a-lower", dir, "c.waveform");
                File.Move(dir + "c.waveform", dir + "c.WAVEFORM");
                Assert.Equal(250u, Entry("w11a-lower").Samples);
                // Asking for 1 s, which is 2e6 samples, from a 250-sample file fails.
                Assert.Contains("shorter than requested", Assert.ThrowsAny<Exception>(() => s.LoadShortVsgWaveform("w11a-long", dir, "c.WAVEFORM", 0, 1.0)).Message);
                // An extension of no known waveform type is refused.
                Assert.Contains("Waveform Type", Assert.ThrowsAny<Exception>(() => s.LoadVsgWaveform("w11a-txt", dir, "c.txt")).Message);
                // PlayArbFile_WAVEFORM loads the file, then plays it (its start event StartTriggerType.OFF is Immediate)
                s.PlayArbFile_WAVEFORM(dir + "c.WAVEFORM");
                // The entry is named after the file name of the path.
                Assert.Equal(250u, Entry("c.WAVEFORM").Samples);
            }
            finally
            {
                // Removes every upload, including the one PlayArbFile_WAVEFORM made, and then the
                // temporary directory.
                Remove("w11a-bin", "w11a-full", "w11a-part", "w11a-lower", "c.WAVEFORM");
                Directory.Delete(dir, true);
            }
        }
        #endregion
    }
}
