/*
 * Exercises the simulated source's waveform paths on the shared transceiver fixture: uploads go
 * into the modulation catalog, and playback, sequences and licence checks read them from there.
 * Register and memory effects are checked through the fixture's source session and the BBG
 * register fields. Each test removes what it uploads or resets what it changes, because the
 * fixture and its catalog outlive the test. The Error helper turns an expected failure into its
 * message, so assertions can match on text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.BBG;
using Agilent.MimeVia.ModuleDriver.TRxModule.Source;
using Agilent.MimeVia.ModuleDriver.TRxModule.Source.Modulation;
using Agilent.ModularInstruments.M9214.MoonstoneAPI;
using Agilent.ModularInstruments.Receiver;
using Xunit;

namespace TRxModule.Tests
{
    /// <summary>ARB playback, the modulation catalog, sequences, markers, impairments, waveform licences.</summary>
    [Collection("transceiver")]
    public class SourceArbTests
    {
        private const int BlockRamAddress = 0x030000; // the FPGA's block RAM in the register space
        private readonly TransceiverFixture mFixture;

        public SourceArbTests(TransceiverFixture fixture)
        {
            mFixture = fixture;
        }

        private SourceModule Source => mFixture.Source;

        /// <summary>
        /// Sixty-four values cycling 0, 0.125 … 0.875. Read as interleaved I/Q pairs they make 32
        /// samples, which is why the marker arrays below are 32 bytes long.
        /// </summary>
        private static double[] Iq() => Enumerable.Range(0, 64).Select(i => (i % 8) / 8.0).ToArray();

        /// <summary>
        /// Fails the test if the action throws nothing. Otherwise it returns the exception's
        /// message, whatever the exception type.
        /// </summary>
        private static string Error(Action action) => Assert.ThrowsAny<Exception>(action).Message;

        [Fact]
        public void PlayArbNeedsTheWaveformInTheCatalogAndRemoveArbFreesItsMemory()
        {
            Source.UploadArbD("w11b.play", Iq(), 1e6, 1, 1);
            Assert.True(Source.ModulationCatalog.TryGetModulatedContent("w11b.play", out ModulationContent content));
            // This snapshot is taken while the waveform is stored, so the later difference
            // isolates exactly the memory that RemoveArb frees.
            Source.CheckAvailableMemory(out long free, out long used, out long largest);
            Source.PlayArb("w11b.play");
            // An internal-timer start is accepted for a subset play, but a programmed trigger is
            // rejected for a full play.
            Source.PlayArbSubset("w11b.play", 1e-5, StartTriggerType.InternalTimer);
            Assert.Contains("Invalid start event type", Error(() => Source.PlayArb("w11b.play", StartTriggerType.ProgrammedTrigger)));

            Source.RemoveArb("w11b.play");
            Source.CheckAvailableMemory(out long freeAfter, out long usedAfter, out largest);
            // Each sample costs 8 bytes: the freed amount equals Samples × 8, and free space grows
            // by the same figure.
            Assert.Equal(content.Samples * 8L, used - usedAfter);
            Assert.Equal(free + content.Samples * 8L, freeAfter);
            Assert.Contains("is not in the uploaded ARB waveform catalog", Error(() => Source.PlayArb("w11b.play")));
            Assert.Contains("is not in the uploaded ARB waveform catalog", Error(() => Source.PlayArbSubset("w11b.play", 1e-5)));
        }

        [Fact]
        public void PlayArbFileWritesTheSamplesToBlockRamAndStartsUntilStopModulation()
        {
            string path = Path.Combine(Path.GetTempPath(), "w11b_arb.txt");
            // One I/Q pair per line, separated by a space, giving three samples.
            File.WriteAllLines(path, new[] { "0.5 -0.25", "0.125 0", "-1 0.75" });
            try
            {
                Source.PlayArbFile(path, StartTriggerType.Immediate);
            }
            finally
            {
                // The temporary file is deleted even if PlayArbFile throws.
                File.Delete(path);
            }
            // 23-bit samples in the top of each 32-bit word: I, Q, I, Q, ...
            int[] expected = { 0x40000000, unchecked((int)0xE0000000), 0x10000000, 0, unchecked((int)0x80000000), 0x60000000 };
            // The memory map is addressed in bytes, so consecutive 32-bit words sit 4 apart. For
            // example, I = 0.5 is 0.5 × 2^31 = 0x40000000, and Q = -0.25 is 0xE0000000.
            Assert.Equal(expected, Enumerable.Range(0, 6).Select(i => mFixture.SourceSession.Memory[BlockRamAddress + 4 * i]));
            var control = Source.BBG.Reg.Control;
            Assert.Equal(1, control.Field(ControlBF_BBG.SrcEn).Read());

            // Stopping both clears the source enable and forces the BBG idle. The next two
            // assertions check both bits.
            Source.StopModulation();
            Assert.Equal(0, control.Field(ControlBF_BBG.SrcEn).Read());
            Assert.Equal(1, control.Field(ControlBF_BBG.ForceIdle).Read());
        }

        /// <summary>
        /// Records every assignment event in arrival order, so the test can compare the whole
        /// sequence.
        /// </summary>
        private sealed class Listener : IModuleAssignmentListener
        {
            public readonly List<ModuleAssignmentEventEnum> Actions = new List<ModuleAssignmentEventEnum>();

            public void ModuleAssignmentEvent(ModuleAssignmentEventEnum action) => Actions.Add(action);
        }

        [Fact]
        public void CatalogReportsItsContentAndTellsListenersWhenLicensedContentComesAndGoes()
        {
            Catalog catalog = Source.ModulationCatalog;
            var listener = new Listener();
            catalog.Subscribe(listener);
            Source.UploadArbDm("w11b.cat1", Iq(), 2e6, 1, 1, new byte[32], Marker.None, Marker.None, true, "", 11);
            Source.UploadArbDm("w11b.cat2", Iq(), 1e6, 1, 1, new byte[32], Marker.None, Marker.None, true, "", 12);
            Assert.True(catalog.TryGetModulatedContent("w11b.cat1", out ModulationContent content));
            string report = catalog.CatalogContentReport();
            Assert.Contains("\tw11b.cat1," + content.Samples + ",2000000", report);
            Assert.Contains("\tw11b.cat2," + content.Samples + ",1000000", report);
            // The sum is a constant 4 GiB of bytes, that is 512M samples at 8 bytes each, however
            // much is in use.
            Assert.Equal(4096L << 20, catalog.FreeSpace + catalog.MemoryUsed); // 512 MB of sample memory: the largest allocation
            Source.RemoveArb("w11b.cat1");
            Source.RemoveArb("w11b.cat2");
            catalog.UnSubscribe(listener);
            // Two uploads and two removals produce exactly one assign event followed by one
            // unassign event.
            Assert.Equal(new[] { ModuleAssignmentEventEnum.AssignModule, ModuleAssignmentEventEnum.UnassignModule }, listener.Actions);
            Assert.False(catalog.TryGetModulatedContent("w11b.cat1", out content));
        }

        [Fact]
        public void SequenceOfStepsHoldsItsSegmentsUntilItIsRemoved()
        {
            IArbSequence sequence = Source.Sequence;
            Source.UploadArbD("w11b.seg", Iq(), 1e6, 1, 1);
            sequence.Create("w11b.seq");
            sequence.AddStep("one");
            sequence.AddSegment("w11b.seg");
            sequence.StepRepetitions = 3;
            sequence.AddStep("two");
            sequence.AddSegment("w11b.seg");
            sequence.NextStep("one");
            sequence.End();
            Assert.True(Source.ModulationCatalog.TryGetSequence("w11b.seq", out ArbSequence stored));
            Assert.Equal(new[] { 3u, 1u }, stored.Steps.Select(step => step.Repetitions));
            // Step one has no NextStep call yet moves on to "two". Step two loops back to "one" as
            // set.
            Assert.Equal(new[] { "two", "one" }, stored.Steps.Select(step => step.NextSequenceStep));
            Assert.Contains("Defined Sequences", Source.ModulationCatalog.CatalogContentReport());
            Source.PlaySequence("w11b.seq");
            // The segment is referenced by both steps of the stored sequence, so removing it fails
            // until the sequence is removed.
            Assert.Contains("has 2 references", Error(() => Source.RemoveArb("w11b.seg")));
            // Zero is rejected; the accepted repetition range is 1 to 65535.
            Assert.Contains("[1,65535]", Error(() => sequence.StepRepetitions = 0));

            sequence.Create("w11b.bad");
            sequence.AddStep("one");
            sequence.NextStep("nowhere");
            // End validates every NextStep target against the defined steps, so an unknown step
            // name fails there.
            Assert.Contains("refers to step nowhere", Error(() => sequence.End()));

            sequence.Remove("w11b.seq");
            Source.RemoveArb("w11b.seg");
            Assert.False(Source.ModulationCatalog.TryGetModulatedContent("w11b.seg", out _));
        }

        [Fact]
        public void MarkersMustMatchTheSamplesAndGoInTheLowByteOfTheIWord()
        {
            // With 32 samples, a 31-byte marker array is rejected.
            Assert.Contains("Marks vector", Error(() => Source.UploadArbDm("w11b.m0", Iq(), 1e6, 1, 1, new byte[31], Marker.One, Marker.None)));
            Source.UploadArbDm("w11b.m1", Iq(), 1e6, 1, 1, new byte[32], Marker.One, Marker.None);
            Source.UploadArbDm("w11b.m2", Iq(), 1e6, 1, 1, new byte[32], Marker.Two, Marker.None);
            IArbSequence sequence = Source.Sequence;
            sequence.Create("w11b.mseq");
            sequence.AddStep("one");
            sequence.AddSegment("w11b.m1");
            // m1 uses Marker.One and m2 uses Marker.Two. The step refuses to mix segments that
            // disagree on the RF blanking marker.
            Assert.Contains("RF blanking marker", Error(() => sequence.AddSegment("w11b.m2")));
            sequence.End();
            sequence.Remove("w11b.mseq");
            Source.RemoveArb("w11b.m1");
            Source.RemoveArb("w11b.m2");

            Arb arb = Source.BBG.Channels[0].Arb;
            var segment = new MemorySegment(4, ArbDataFormat.IQ64Bit);
            arb.BlockRamSegmentList.Clear();
            arb.BlockRamSegmentList.Add(segment);
            // Four 64-bit samples: the first two are I = 0.5, Q = 0.25, carrying markers 0x5 and
            // 0xA.
            arb.SetMemory(segment, 0, new ArraySegment<double>(new[] { 0.5, 0.25, 0.5, 0.25, 0, 0, 0, 0 }), new ArraySegment<byte>(new byte[] { 0x5, 0xA, 0, 0 }));
            // Raw long data cannot be written into block RAM.
            Assert.Contains("not currently supported", Error(() => arb.SetMemory(segment, 0, new ArraySegment<long>(new long[8]))));
            arb.BlockRamSegmentList.Clear();
            var dram = new MemorySegment(4, ArbDataFormat.IQ64Bit);
            arb.DramSegmentList.Add(dram);
            // The encrypted write to DRAM is only expected to throw; its message is not checked.
            Error(() => arb.SetMemory(dram, 0, new ArraySegment<long>(new long[8]), true));
            arb.DramSegmentList.Remove(dram);
            Assert.Equal(0, Source.BBG.Reg.Control.Field(ControlBF_BBG.CryptEn).Read());   // a failed encrypted upload leaves the decipher off
            // The segment's address counts samples, so it is scaled by 8 bytes to reach a byte
            // offset.
            int at = BlockRamAddress + segment.MemoryAddress * 8;
            Assert.Equal(new[] { 0x40000005, 0x20000000, 0x4000000A, 0x20000000 }, Enumerable.Range(0, 4).Select(i => mFixture.SourceSession.Memory[at + 4 * i]));
        }

        [Fact]
        public void ArbChangesMadeBeforeItsSymbolSizesChangeAreWrittenToo()
        {
            Arb arb = Source.BBG.Channels[0].Arb;
            var accumulation = Source.BBG.Reg.DownUpSampling.Field(2);
            var upSample = Source.BBG.Reg.DownUpSampling.Field(1);
            try
            {
                arb.AccumulationCount = 3;
                arb.SymbolCounterSize = 1;
                arb.Apply(Source.BBG.RegDriver, false);
                // The register field holds the count minus one: 3 is written as 2.
                Assert.Equal(2, accumulation.Read());
                arb.UpSample1Count = 5;
                arb.SymbolSize = 3;
                arb.Apply(Source.BBG.RegDriver, false);
                // Same rule for the up-sample count: 5 is written as 4. The second Apply must
                // still write it after the symbol size changes.
                Assert.Equal(4, upSample.Read());
            }
            finally
            {
                // Restores and rewrites the default ARB settings, because the fixture's registers
                // are shared with other tests.
                arb.Reset();
                arb.Apply(Source.BBG.RegDriver, false);
            }
        }

        [Fact]
        public void ImpairmentsAreClippedToTheirLimitsAndTheBbgWritesTheOffsets()
        {
            IImpairments impairments = Source.Impairments;
            SourceChannel channel = Source.BBG.Channels[0];
            impairments.IOffset = 150;
            impairments.Ratio = -5;
            impairments.Skew = 1e6;
            impairments.QuadratureSkew = 100;
            // Each setting is clipped to its limit: 150 becomes 25, -5 becomes -1, the skew
            // becomes the ceiling of 50 / sample rate in nanoseconds, and 100 becomes 10.
            Assert.Equal(new[] { 25.0, -1.0, Math.Ceiling(50.0 / channel.SampleRate / 1e-9), 10.0 },
                new[] { impairments.IOffset, impairments.Ratio, impairments.Skew, impairments.QuadratureSkew });

            channel.EnableIQErrors = true;
            channel.IOffsetError = 0.1;
            channel.QOffsetError = -0.5; // clipped to -0.25
            Source.BBG.Apply();
            var offset = Source.BBG.RegFeldspar.DCOffsetAout;
            // Worked: 0.1 × 2^21 = 209715.2, stored as 209715; the clipped -0.25 × 2^21 gives
            // -524288.
            Assert.Equal(new[] { 209715, -524288 }, new[] { offset.I.Read(), offset.Q.Read() }); // 2^21 is full scale
            channel.EnableIQErrors = false;
            Source.BBG.Apply();
            // With IQ errors disabled, the next Apply writes a zero offset even though the channel
            // still holds its error values.
            Assert.Equal(0, offset.I.Read());
        }

        [Fact]
        public void LicensedWaveformNeedsALicenceToPlayAndItsSpecifierMustParse()
        {
            // A non-empty licence specifier makes playback need a licence, which this simulated
            // module lacks. The empty specifier on the next upload plays freely.
            Source.UploadArbDm("w11b.wcdma", Iq(), 1e6, 1, 1, new byte[32], Marker.None, Marker.None, true, "N7600B-9FP|N7600B-EFP", 7);
            Source.UploadArbDm("w11b.open", Iq(), 1e6, 1, 1, new byte[32], Marker.None, Marker.None, true, "", 8);
            Source.PlayArb("w11b.open");
            Assert.Contains("no available license", Error(() => Source.PlayArb("w11b.wcdma")));
            Source.RemoveArb("w11b.wcdma");
            Source.RemoveArb("w11b.open");
            var license = new WaveformLicense(Source.LicenseProxy, Source.SecureSettings.LicenseModelName);
            // A trailing separator with no entry after it fails to parse.
            Assert.Contains("parse error", Error(() => license.EvaluateLicense("N7600B-9FP|")));
        }
    }
}
