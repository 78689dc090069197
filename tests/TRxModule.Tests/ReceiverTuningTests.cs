/*
 * Tests of the receiver module on the fixture's simulated transceiver, judged mostly by the
 * simulated receiver session's register memory, which maps offsets to values. xUnit builds a new
 * instance of the class for each test, but the fixture's transceiver and its memory carry over, so
 * the constructor sets the receiver back to a known tune and applies it every time. Changed copies
 * that memory, runs a setter, applies, and returns the offsets whose values moved, which lets a
 * test see which registers a property reaches. Rfio reads one bit field of the RFIO receive
 * control word.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Digitizer;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio;
using Agilent.MimeVia.ModuleDriver.TRxModule.Receiver;
using Agilent.ModularInstruments;
using Agilent.ModularInstruments.Core.Utility;
using Agilent.ModularInstruments.Core.DspLib;
using Agilent.ModularInstruments.Receiver;
using Xunit;

namespace TRxModule.Tests
{
    /// <summary>Receiver tuning, correction switches, state save/recall and IQ capture, on the factory-made transceiver.</summary>
    [Collection("transceiver")]
    public class ReceiverTuningTests
    {
        private readonly TransceiverFixture mFixture;
        private ReceiverModule R => mFixture.Receiver;

        /// <summary>
        /// Runs before every test: it puts back the settings that other tests change, and Apply
        /// writes them to the device so that each test starts from the same register image.
        /// </summary>
        public ReceiverTuningTests(TransceiverFixture fixture)
        {
            mFixture = fixture;
            R.LoopBack = false;
            R.PortIn = RFIOPort.PortHalfDuplex2;
            R.FEGainModeAuto = true;
            R.Frequency = 1e9;
            R.BasebandFrequencyOffset = 0;
            R.IFBandwidth = 160e6;
            R.Apply();
        }

        /// <summary>Register offsets whose value the action changed in the simulated device.</summary>
        private HashSet<int> Changed(Action action)
        {
            // This is a copy, not a reference, so the snapshot keeps the old values while the
            // action and Apply write new ones.
            var before = new Dictionary<int, int>(mFixture.ReceiverSession.Memory);
            action();
            // Apply is needed here, or the setter's effect may not have reached memory when the
            // comparison runs.
            R.Apply();
            // An offset counts when it is new since the snapshot or holds another value; offsets
            // that disappeared are not reported. For example, before {0x10:5} and after {0x10:6,
            // 0x14:0} give {0x10, 0x14}.
            return new HashSet<int>(mFixture.ReceiverSession.Memory.Where(p => !before.TryGetValue(p.Key, out int v) || v != p.Value).Select(p => p.Key));
        }

        /// <summary>A field of the RFIO receive control register as the device holds it.</summary>
        private int Rfio(RfioRcvControlBF field)
        {
            var control = R.RFIO.RcvReg.Control;
            // The mask keeps the field's bits and the shift right-aligns them. With mask 0x30 and
            // start bit 4, the word 0x25 gives 0x20 >> 4 = 2.
            return (mFixture.ReceiverSession.Memory[control.Offset] & control.Field(field).Mask) >> control.Field(field).StartBit;
        }

        [Fact]
        public void TuningReachesTheDownconverterRfioAndDigitizerRegisters()
        {
            // Register image at 1 GHz, kept to prove that tuning back restores the same words.
            var at1G = new Dictionary<int, int>(mFixture.ReceiverSession.Memory);
            var tuned = Changed(() => R.Frequency = 2.4e9);
            Assert.Equal(2.4e9, R.DownConverter.RfCenterFrequency);
            Assert.NotEmpty(tuned);
            Changed(() => R.Frequency = 1e9);
            Assert.All(tuned, offset => Assert.Equal(at1G[offset], mFixture.ReceiverSession.Memory[offset]));   // same tune, same words

            // Read before the change, so the 1 MHz step is checked against whatever NCO offset the
            // base tune gave, to 3 decimal places.
            double nco = R.Digitizer.Channels[0].OffsetFrequency;
            Assert.NotEmpty(Changed(() => R.BasebandFrequencyOffset = 1e6));
            Assert.Equal(nco + 1e6, R.Digitizer.Channels[0].OffsetFrequency, 3);

            Assert.NotEmpty(Changed(() => R.IFBandwidth = 10e6));
            Assert.Equal(10e6, R.DownConverter.IFBandwidth);
            Changed(() => R.ConversionMode = ConversionMode.ON);
            Assert.Equal(ConversionMode.ON, R.DownConverter.ConversionMode);
            Changed(() => R.ImageProtectionEnabled = true);
            Assert.True(R.DownConverter.ImageProtectionEnabled);
            // Locks the band one above the one now in use, so the lock is bound to change
            // something.
            int band = R.ReadCurrentUnlockedBand + 1;
            Assert.NotEmpty(Changed(() => R.LockBand = band));
            Assert.Equal(band, R.ReadCurrentUnlockedBand);
            // Undoes the lock, image protection and bandwidth so that later tests on the shared
            // receiver start untouched.
            Changed(() => { R.LockBand = -1; R.ImageProtectionEnabled = false; R.IFBandwidth = 160e6; });

            // Input port and loop back switch the RFIO receive path (the input is enabled by a reset; opening leaves it off).
            R.Reset();
            Changed(() => R.PortIn = RFIOPort.PortFullDuplex3);
            // Full-duplex port 3 drives RFIO input 1 and leaves input 2 off.
            Assert.Equal((1, 0), (Rfio(RfioRcvControlBF.RecRfio1En), Rfio(RfioRcvControlBF.RecRfio2En)));
            Changed(() => R.LoopBack = true);
            // Loop back turns input 1 off and enables the loop-back path instead.
            Assert.Equal((0, 1), (Rfio(RfioRcvControlBF.RecRfio1En), Rfio(RfioRcvControlBF.RecLoopbackEn)));
            Assert.Equal(RFIOPath.PathLoopback, R.DownConverter.PathIn);
        }

        [Fact]
        public void FeGainStateSetsTheRfioAttenuatorFromTheGainTable()
        {
            // Auto mode is turned off first so that the written state is kept; -19 is odd and
            // lands on -18.
            Changed(() => { R.FEGainModeAuto = false; R.FEGainState = -19; });
            Assert.Equal(-18, R.FEGainState);                       // even states only
            Assert.Equal(20, Rfio(RfioRcvControlBF.ATT7));          // FeGainTable.csv: -18 -> Att7 20
            Changed(() => R.FEGainState = 40);
            Assert.Equal(32, R.FEGainState);                        // clipped to the top state
            Assert.Equal(0, Rfio(RfioRcvControlBF.ATT7));

            // Auto: without calibration data every state has the same response, so the first (lowest) one is chosen.
            Changed(() => { R.FEGainModeAuto = true; R.Power = -30; });
            Assert.Equal(-44, R.FEGainState);
            Assert.Equal(30, Rfio(RfioRcvControlBF.ATT7));
            // The same auto choice can be asked for directly: -30 dBm at 1 GHz on half-duplex port
            // 2 also gives -44.
            Assert.Equal(-44, R.GetFeGainState(-30, 1e9, RFIOPath.PathHalfDuplex2));
        }

        [Fact]
        public void OutOfRangeValuesEndInTheLimits()
        {
            R.Frequency = 10e9;
            Assert.Equal(6.1e9, R.Frequency);                       // clipped to the downconverter's tuning limit
            R.Frequency = 1e9;
            // Limits on the acquisition throw a plain Exception, while the digitizer channel
            // throws InvalidParameterException; Assert.Throws needs the exact type.
            Assert.Throws<Exception>(() => R.IQAcquisition.SampleRate = 250e6);
            Assert.Throws<Exception>(() => R.IQAcquisition.Averaging.Count = 0);
            Assert.Throws<InvalidParameterException>(() => R.Digitizer.Channels[0].BlocksPerCapture = int.MaxValue);
        }

        [Fact]
        public void CorrectionSwitchesReachTheBoardsAndSaveRecallRestoresThem()
        {
            R.Frequency = 2e9;
            // Records the 2 GHz state; the switches turned off below must be back on after Recall.
            R.Save();
            R.UseStepCalCorrection = R.UseLoNullingCorrection = R.UseIfAttenCorrection = R.UseRfCorrection = R.UseTemperatureCorrection = false;
            // Each receiver switch reaches the digitizer, the downconverter or both:
            // UseRfCorrection clears the flag on both boards.
            Assert.False(R.Digitizer.UseStepCalCorrection || R.DownConverter.UseLoNulling || R.Digitizer.UseIfAttenCorrection
                || R.DownConverter.UseRfCorrection || R.Digitizer.UseRfCorrection || R.DownConverter.UseTemperatureCorrection);
            bool shift = R.UseShiftIF;
            R.m_UseShiftIFSoftwareLatch.Locked = true;              // a locked latch ignores the setter
            R.UseShiftIF = !shift;
            R.m_UseShiftIFSoftwareLatch.Locked = false;
            // Neither the receiver nor the downconverter took the flipped value.
            Assert.Equal((shift, shift), (R.UseShiftIF, R.DownConverter.UseShiftIF));
            R.Frequency = 3e9;

            // Recall undoes both the 3 GHz tune and the switches turned off after Save.
            R.Recall();
            Assert.Equal(2e9, R.Frequency);
            Assert.True(R.UseRfCorrection && R.UseLoNullingCorrection && R.UseStepCalCorrection && R.UseTemperatureCorrection);
            Assert.True(R.Digitizer.UseIfAttenCorrection && R.DownConverter.UseRfCorrection && R.DownConverter.UseTemperatureCorrection);
        }

        [Fact]
        public void CaptureMemoryComesBackAsIqScaledByTheDriver()
        {
            R.IQAcquisition.Averaging.AveragingType = IQAveragingType.Vector;
            R.IQAcquisition.Averaging.Count = 4;
            R.ConfigureIQAcquisition(OutputDomains.Time, 64, 1e6, true);
            // Vector averaging over 4 becomes four blocks per capture with vector-average
            // accumulation.
            Assert.Equal((4, AccumulationModes.VectorAverage), (R.Digitizer.Channels[0].BlocksPerCapture, R.Digitizer.Channels[0].Accumulation.Mode));
            R.IQAcquisition.Averaging.AveragingType = IQAveragingType.Off;   // two samples capture without averaging
            R.ConfigureIQAcquisition(OutputDomains.Time, 2, 1e6, true);
            Assert.Equal((1, AccumulationModes.Off), (R.Digitizer.Channels[0].BlocksPerCapture, R.Digitizer.Channels[0].Accumulation.Mode));

            int[] raw = { 0x1000, -0x2000, 0x4000, 0x7fff };        // I0, Q0, I1, Q1 in the channel 0 capture memory
            // The words go into the simulated memory at offset 0, so the next read returns them as
            // captured data.
            mFixture.ReceiverSession.MoveOut32(16, 0, raw.Length, raw, 0);
            R.Arm();
            R.Abort();
            R.ArmAndWait();
            // One count in volts: 2^31 counts equal ActualRfInputLevel converted from dBm to
            // volts.
            double lsb = Math.Pow(2, -31) * UnitUtil.Convert(R.ActualRfInputLevel, Units.DBm, Units.Volts);

            double[] iq = new double[4];
            bool overload = true;
            R.GetIQData(0, IQUnits.Volts, 0, 2, ref iq, ref overload);
            Assert.Equal(raw.Select(v => v * lsb), iq);
            Assert.False(overload);
            R.GetIQData(0, IQUnits.Ratio, 0, 2, ref iq, ref overload);
            // In ratio units the first value is expected as (I0² + Q0²) · lsb² · 10, that is
            // (4096² + 8192²) · lsb² · 10.
            Assert.Equal((0x1000 * 0x1000 + 0x2000 * 0x2000) * lsb * lsb * 10, iq[0], 12);

            var complex = new Complex[2];
            R.GetData(ref complex, ref overload);
            // Complex element 1 holds the second sample: I1 = 0x4000 and Q1 = 0x7fff, each times
            // lsb.
            Assert.Equal((raw[2] * lsb, raw[3] * lsb), (complex[1].re, complex[1].im));
            raw[0] |= 1;                                             // LSB of an I word flags overload
            mFixture.ReceiverSession.MoveOut32(16, 0, raw.Length, raw, 0);
            iq = new double[4];
            R.GetData(AcquisitionDataType.Trace, 0, IQUnits.Volts, 0, 2, ref iq, ref overload);
            Assert.True(overload);
            // The flagged word keeps its set bit in the scaled value: 0x1001 · lsb.
            Assert.Equal(raw[0] * lsb, iq[0]);
        }

        [Fact]
        public void SimulatedIqIsAUnitToneOverTheCapture()
        {
            const int n = 64;
            double[] iq = new double[2 * n];
            float[] iq32 = new float[2 * n];
            bool overload = false;
            R.GetIQData(0, IQUnits.Volts, 0, n, ref iq, ref overload, -1, false, 1);
            R.GetIQData32(0, IQUnits.Volts, 0, n, ref iq32, ref overload);
            for (int i = 0; i < n; i++)
            {
                Assert.InRange(iq[2 * i] - Math.Sin(2 * Math.PI * i / n), -0.15, 0.15);       // noise: 0.02 rad, 1 mV
                Assert.InRange(iq[2 * i + 1] - Math.Cos(2 * Math.PI * i / n), -0.15, 0.15);
                Assert.InRange(iq32[2 * i] - Math.Sin(2 * Math.PI * i / n), -0.15, 0.15);
            }
        }
    }
}
