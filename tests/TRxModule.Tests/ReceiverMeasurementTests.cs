using System;
using System.Linq;
using Agilent.MimeVia.ModuleDriver.TRxModule.Acquisition;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Digitizer;
using Agilent.MimeVia.ModuleDriver.TRxModule.Receiver;
using Agilent.ModularInstruments.Common.IO;
using Agilent.ModularInstruments.Receiver;
using Xunit;

namespace TRxModule.Tests
{
    /// <summary>Spectrum, FFT, power, channel filter, trigger, peer-to-peer and sync jobs of the receiver.</summary>
    [Collection("transceiver")]
    public class ReceiverMeasurementTests
    {
        private readonly TransceiverFixture mFixture;

        public ReceiverMeasurementTests(TransceiverFixture fixture)
        {
            mFixture = fixture;
        }

        private ReceiverModule Rx => mFixture.Receiver;

        /// <summary>Places raw capture words where the digitizer reads channel A's output.</summary>
        private void PlaceCapture(int[] words)
        {
            mFixture.ReceiverSession.MoveOut32((short)AddressSpace.Cap0Output, 0, words.Length, words, 0);
        }

        /// <summary>64-bit IQ words (I then Q, overload bit clear) of tones: each (bin, first, count) over an FFT of n points.</summary>
        private static int[] Tones(int n, params (int Bin, int First, int Count)[] tones)
        {
            var words = new int[2 * tones.Max(t => t.First + t.Count)];
            foreach (var t in tones)
                for (int i = t.First; i < t.First + t.Count; i++)
                {
                    double phase = 2 * Math.PI * t.Bin * i / n;
                    words[2 * i] = (int)(Math.Cos(phase) * (1 << 28)) & ~1;
                    words[2 * i + 1] = (int)(Math.Sin(phase) * (1 << 28));
                }
            return words;
        }

        private double[] PowerSpectrum(out double fstart, out double fdelta)
        {
            var data = new double[Rx.SpectrumAcquisition.Bins];
            bool overload = true;
            fstart = fdelta = 0;
            Rx.GetPowerSpectrum(0, PowerUnits.dBm, ref data, ref overload, ref fstart, ref fdelta);
            Assert.False(overload);
            return data;
        }

        private static int Peak(double[] data) => Array.IndexOf(data, data.Max());

        [Fact]
        public void SpectrumToneLandsInItsBinAndAveragingCombinesTheRecords()
        {
            Rx.Frequency = 1e9;
            var spectrum = (SpectrumAcquisition)Rx.SpectrumAcquisition;
            var averaging = spectrum.Averaging;
            averaging.AveragingType = SpectrumAveragingTypes.None;
            Rx.ConfigureSpectrumAcquisition(1e6, 10e3, true);
            int record = spectrum.Samples, fft = spectrum.FftLength;
            PlaceCapture(Tones(fft, (20, 0, record)));
            double[] single = PowerSpectrum(out double fstart, out double fdelta);
            Assert.Equal(1.25e6 / fft, fdelta);
            Assert.Equal(1e9 + 20 * fdelta, fstart + Peak(single) * fdelta, 3);

            // Two records, a tone in each, no overlap: rms halves each tone's power, peak keeps it.
            averaging.Count = 2;
            averaging.Overlap = 0;
            PlaceCapture(Tones(fft, (20, 0, record), (-30, record, record)));
            foreach (var (type, loss) in new[] { (SpectrumAveragingTypes.Rms, 10 * Math.Log10(2)), (SpectrumAveragingTypes.Peak, 0.0) })
            {
                averaging.AveragingType = type;
                Rx.ConfigureSpectrumAcquisition(1e6, 10e3, true);
                Assert.Equal(2 * record, spectrum.Samples);
                double[] averaged = PowerSpectrum(out fstart, out fdelta);
                int upper = Peak(single), lower = upper - 50;
                Assert.Equal(single[upper] - loss, averaged[upper], 2);
                Assert.Equal(single[upper] - loss, averaged[lower], 2);
            }
            averaging.AveragingType = SpectrumAveragingTypes.None;
        }

        [Fact]
        public void FftPowerSpectrumReadsTheHardwareBinsAndSetsUpItsAveraging()
        {
            const int size = 256;
            var words = new int[2 * size];
            for (int i = 0; i < size; i++)
                words[2 * i] = i == 37 ? 1 << 30 : 1 << 10;     // magnitude squared: low word, high word
            PlaceCapture(words);
            var reg = Rx.Digitizer.Reg;
            foreach (int averages in new[] { 4, 1 })
            {
                Rx.ConfigureFFTAcquisition(size, 1e6, averages, FftWindows.FFTHann, true);
                Assert.Equal(averages - 1, reg.Meas0Blocks.Field(MeasBlocksBF.Blocks).Read());
                Assert.Equal(averages > 1 ? 1 : 0, reg.Meas0Blocks.Field(MeasBlocksBF.Accumulate).Read());
                Assert.Equal(size - 1, reg.Meas0Period.Field(MeasPeriodBF.MeasPeriod).Read());
                Assert.Equal(1, reg.Meas0Ctrl.Field(MeasCtrlBF.Unsigned).Read());
            }
            var data = new double[size];
            bool overload = true;
            Rx.GetFFTPowerSpectrum(0, 0, size, ref data, ref overload);
            Assert.False(overload);
            Assert.Equal(37, Peak(data));
            Assert.Equal(1 << 20, data[37] / data[36], 6);
        }
    }
}
