/*
 * Drives receiver measurement setups and reads back what they write to digitizer and downconverter
 * registers, what the spectrum and power calls compute, and how triggers, peer-to-peer ports, MIMO
 * sync, DANL tables and shifted-IF bands behave. Tones writes synthetic IQ words into capture
 * memory, and PowerSpectrum reads them back through GetPowerSpectrum, so a test can place a tone
 * in a known FFT bin and find it in the result. Settings such as averaging type, sync mode,
 * trigger source and peer-to-peer selection are restored at the end of tests, because the
 * collection shares one receiver between all test classes.
 */
using System;
using System.Linq;
using System.Reflection;
using Agilent.MimeVia.ModuleDriver;
using Agilent.MimeVia.ModuleDriver.TRxModule.Acquisition;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Digitizer;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.DownConverter;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver;
using Agilent.MimeVia.ModuleDriver.TRxModule.Peer2Peer;
using Agilent.MimeVia.ModuleDriver.TRxModule.Receiver;
using Agilent.ModularInstruments.Common.IO;
using Agilent.ModularInstruments.M9214.MoonstoneAPI;
using Agilent.ModularInstruments.Receiver;
using Agilent.ModularInstruments.Trigger;
using Xunit;

namespace TRxModule.Tests
{
    /// <summary>Spectrum, FFT, power, channel filter, trigger, peer-to-peer and sync jobs of the receiver.</summary>
    [Collection("transceiver")]
    public class ReceiverMeasurementTests
    {
        /// <summary>
        /// Shared transceiver fixture; receiver settings made here carry into later tests.
        /// </summary>
        private readonly TransceiverFixture mFixture;

        public ReceiverMeasurementTests(TransceiverFixture fixture)
        {
            mFixture = fixture;
        }

        /// <summary>
        /// The fixture's receiver, used for every configure, apply and read call below.
        /// </summary>
        private ReceiverModule Rx => mFixture.Receiver;

        /// <summary>Places raw capture words where the digitizer reads channel A's output.</summary>
        private void PlaceCapture(int[] words)
        {
            // Capture words are written from offset 0 through the receiver session, where the
            // digitizer reads channel A's output.
            mFixture.ReceiverSession.MoveOut32((short)AddressSpace.Cap0Output, 0, words.Length, words, 0);
        }

        /// <summary>64-bit IQ words (I then Q, overload bit clear) of tones: each (bin, first, count) over an FFT of n points.</summary>
        private static int[] Tones(int n, params (int Bin, int First, int Count)[] tones)
        {
            // Sized to cover the furthest sample any tone reaches; samples outside all tones stay
            // zero.
            var words = new int[2 * tones.Max(t => t.First + t.Count)];
            foreach (var t in tones)
                for (int i = t.First; i < t.First + t.Count; i++)
                {
                    // Phase advances 2π·bin/n per sample, so the tone lands in bin `bin` of an
                    // n-point FFT; a negative bin turns backwards and lands below the centre.
                    double phase = 2 * Math.PI * t.Bin * i / n;
                    words[2 * i] = (int)(Math.Cos(phase) * (1 << 28)) & ~1;
                    words[2 * i + 1] = (int)(Math.Sin(phase) * (1 << 28));
                }
            return words;
        }

        private double[] PowerSpectrum(out double fstart, out double fdelta)
        {
            // The buffer must hold exactly Bins values; a shorter one is refused.
            var data = new double[Rx.SpectrumAcquisition.Bins];
            // Preset to true so the following assert proves the call cleared it.
            bool overload = true;
            fstart = fdelta = 0;
            Rx.GetPowerSpectrum(0, PowerUnits.dBm, ref data, ref overload, ref fstart, ref fdelta);
            Assert.False(overload);
            return data;
        }

        /// <summary>
        /// Index of the first maximum.
        /// </summary>
        private static int Peak(double[] data) => Array.IndexOf(data, data.Max());

        [Fact]
        public void SpectrumToneLandsInItsBinAndAveragingCombinesTheRecords()
        {
            Rx.Frequency = 1e9;
            var spectrum = (SpectrumAcquisition)Rx.SpectrumAcquisition;
            var averaging = spectrum.Averaging;
            averaging.AveragingType = SpectrumAveragingTypes.None;
            // 1 MHz span and 10 kHz RBW with the boolean argument true.
            Rx.ConfigureSpectrumAcquisition(1e6, 10e3, true);
            int record = spectrum.Samples, fft = spectrum.FftLength;
            PlaceCapture(Tones(fft, (20, 0, record)));
            double[] single = PowerSpectrum(out double fstart, out double fdelta);
            // The bin spacing is the 1.25 MHz sample rate over the FFT length.
            Assert.Equal(1.25e6 / fft, fdelta);
            // The peak bin's frequency is 1e9 + 20·fdelta within 1 mHz.
            Assert.Equal(1e9 + 20 * fdelta, fstart + Peak(single) * fdelta, 1e-3);

            // Two records, a tone in each, no overlap: rms halves each tone's power, peak keeps it.
            averaging.Count = 2;
            averaging.Overlap = 0;
            // The bin 20 tone fills the first record and a bin -30 tone the second, 50 bins apart.
            PlaceCapture(Tones(fft, (20, 0, record), (-30, record, record)));
            foreach (var (type, loss) in new[] { (SpectrumAveragingTypes.Rms, 10 * Math.Log10(2)), (SpectrumAveragingTypes.Peak, 0.0) })
            {
                averaging.AveragingType = type;
                Rx.ConfigureSpectrumAcquisition(1e6, 10e3, true);
                // Two records with no overlap double the samples the acquisition asks for.
                Assert.Equal(2 * record, spectrum.Samples);
                double[] averaged = PowerSpectrum(out fstart, out fdelta);
                int upper = Peak(single), lower = upper - 50;
                // Rms averaging over two records, each tone present in only one, lowers each tone
                // by 10·log10(2) ≈ 3.01 dB; peak averaging keeps the single-record level.
                Assert.Equal(single[upper] - loss, averaged[upper], 0.01);
                Assert.Equal(single[upper] - loss, averaged[lower], 0.01);
            }
            // Puts averaging back to None for later tests.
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
                // Configures a 256-point FFT with the given averages; block count is averages - 1
                // (4 gives 3, 1 gives 0), and accumulation is set only when more than one average
                // is asked for.
                Rx.ConfigureFFTAcquisition(size, 1e6, averages, FftWindows.FFTHann, true);
                Assert.Equal(averages - 1, reg.Meas0Blocks.Field(MeasBlocksBF.Blocks).Read());
                Assert.Equal(averages > 1 ? 1 : 0, reg.Meas0Blocks.Field(MeasBlocksBF.Accumulate).Read());
                // The measurement period is the FFT size less one, and results are read as
                // unsigned.
                Assert.Equal(size - 1, reg.Meas0Period.Field(MeasPeriodBF.MeasPeriod).Read());
                Assert.Equal(1, reg.Meas0Ctrl.Field(MeasCtrlBF.Unsigned).Read());
            }
            var data = new double[size];
            bool overload = true;
            // Bin 37 holds 2^30 and the rest 2^10, so the peak is at 37 and its ratio to bin 36 is
            // 2^20.
            Rx.GetFFTPowerSpectrum(0, 0, size, ref data, ref overload);
            Assert.False(overload);
            Assert.Equal(37, Peak(data));
            Assert.Equal(1 << 20, data[37] / data[36], 1e-6);
        }

        [Fact]
        public void SpectrumRulesRefuseWhatTheyCannotMeasure()
        {
            var spectrum = (SpectrumAcquisition)Rx.SpectrumAcquisition;
            // A 5 Hz resolution bandwidth and a negative averaging count are both refused when
            // set.
            Assert.ThrowsAny<Exception>(() => spectrum.ResolutionBandwidth = 5);
            Assert.ThrowsAny<Exception>(() => spectrum.Averaging.Count = -1);
            Rx.ConfigureSpectrumAcquisition(1e6, 10e3);
            // One value short of Bins, so the read throws.
            var data = new double[spectrum.Bins - 1];
            bool overload = false;
            double fstart = 0, fdelta = 0;
            Assert.ThrowsAny<Exception>(() => Rx.GetPowerSpectrum(0, PowerUnits.dBm, ref data, ref overload, ref fstart, ref fdelta));
            // After switching to IQ acquisition, spectrum reads are refused with a message naming
            // IQ mode.
            Rx.ConfigureIQAcquisition(OutputDomains.Time, 1024, 1e6);
            data = new double[spectrum.Bins];
            var error = Assert.ThrowsAny<Exception>(() => Rx.GetPowerSpectrum(0, PowerUnits.dBm, ref data, ref overload, ref fstart, ref fdelta));
            Assert.Contains("IQ mode", error.Message);
        }

        /// <summary>The simulated receiver's own spectra: a one-cycle tone (I = sin, Q = cos) with a little noise.</summary>
        [Fact]
        public void SimulatedSpectraComputeTheirSyntheticTone()
        {
            const int size = 128;
            var power = new double[size];
            bool overload = false;
            // The tone's power is expected at about 1.0 in the peak bin.
            Rx.GetIQPowerSpectrum(0, 0, size, FftWindowShapes.Hanning, ref power, ref overload);
            Assert.Equal(size / 2 - 1, Peak(power));        // sin + j cos turns backwards: bin -1 after the halves swap
            Assert.Equal(1.0, power[size / 2 - 1], 0.1);

            Rx.ConfigureSpectrumAcquisition(1e6, 10e3);
            int n = Rx.SpectrumAcquisition.Samples;
            double[] complex = null;
            double fstart = 0, fdelta = 0;
            // The complex result is interleaved: element 2i holds the sin part and 2i+1 the cos
            // part of sample i, within 0.15 to allow for the noise.
            Rx.GetComplexSpectrum(0, ref complex, ref overload, ref fstart, ref fdelta);
            for (int i = 0; i < n; i++)
            {
                Assert.Equal(Math.Sin(2 * Math.PI * i / n), complex[2 * i], 0.15);
                Assert.Equal(Math.Cos(2 * Math.PI * i / n), complex[2 * i + 1], 0.15);
            }
        }

        [Fact]
        public void PowerAcquisitionSumsMagnitudeSquaredOverItsDuration()
        {
            // 1 MHz span with a 100 µs duration: at the 1.25 MHz sample rate that is 1.25e6 × 1e-4
            // = 125 samples per block.
            Rx.ConfigurePowerAcquisition(1e6, 1e-4, true);
            DigitizerChannel channel = Rx.Digitizer.Channels[0];
            Assert.Equal(1.25e6, channel.SampleRate);
            Assert.Equal(125, channel.BlockSize);
            var reg = Rx.Digitizer.Reg;
            // The power measurement sums magnitude squared and reads the result as unsigned; a 20
            // s duration is refused.
            Assert.Equal(1, reg.ILPCControlMeas0.Field(ILPCControlBF.Sum).Read());
            Assert.Equal(1, reg.Meas0Ctrl.Field(MeasCtrlBF.Unsigned).Read());
            Assert.ThrowsAny<Exception>(() => Rx.PowerAcquisition.Duration = 20);
        }

        [Fact]
        public void ChannelFilterShapesReachTheFeldsparFilter()
        {
            Rx.ConfigureIQAcquisition(OutputDomains.Time, 1024, 1.25e6, true);
            DigitizerChannel channel = Rx.Digitizer.Channels[0];
            int[] Coefficients(ChannelFilterShapes shape, double alpha)
            {
                // Each shape is requested at 1 MHz bandwidth and applied, then the filter 2A
                // coefficients are read from the digitizer.
                Rx.SetupChannelFilter(channel, new ChannelFilter { Shape = shape, Alpha = alpha, Bandwidth = 1e6 });
                Rx.Apply();
                // The bandwidth is stored relative to the sample rate: 1e6 / 1.25e6 = 0.8.
                Assert.Equal(0.8, channel.ChannelFilter.Bandwidth, 1e-12);
                return Rx.Digitizer.Feldspar.Filter2ACoefficients;
            }
            int[] rectangle = Coefficients(ChannelFilterShapes.Rectangle, 0.5);
            // A rectangle's alpha is set to 0.03, and it gives the same coefficients as a raised
            // cosine with alpha 0.03.
            Assert.Equal(0.03, channel.ChannelFilter.Alpha);
            Assert.Equal(Coefficients(ChannelFilterShapes.RaisedCosine, 0.03), rectangle);
            Assert.NotEqual(Coefficients(ChannelFilterShapes.Gaussian, 0.5), rectangle);
            var filterMode = Rx.Digitizer.RegFeldspar.FilterMode2.Field(FilterMode2BF.Function);
            // The filter function field is 1 while a shape is set and 0 after None is applied.
            Assert.Equal(1, filterMode.Value);
            Coefficients(ChannelFilterShapes.None, 0.5);
            Assert.Equal(0, filterMode.Value);
            // Alpha is range-checked in its setter: 1.5 throws.
            Assert.ThrowsAny<Exception>(() => new ChannelFilter { Alpha = 1.5 });
        }

        [Fact]
        public void TriggersSelectTheLineTheDigitizerListensTo()
        {
            DigitizerChannel channel = Rx.Digitizer.Channels[0];
            var select = Rx.Digitizer.Reg.AdcCtrl.Field(AdcCtrlBF.TrigSel);
            void Configure(bool isInternal, bool useTrigger)
            {
                // Edge trigger, active low, delay 10, then 0 and 0.7; Apply writes the chosen line
                // into the ADC control register.
                Rx.ConfigureTrigger(channel, isInternal, useTrigger, TriggerMode.Edge, TriggerPolarity.ActiveLow, 10, 0, 0.7);
                Rx.Apply();
            }
            Configure(true, true);      // backplane line 3 driven by the software trigger
            Assert.Equal(7, select.Read());
            Configure(false, true);     // front panel line 2
            Assert.Equal(5, select.Read());
            // The trigger delay is kept on the channel as given.
            Assert.Equal(10, channel.TriggerDelay);
            Assert.False(Rx.IsTriggered);                 // no capture was started, so none finished
            // With the trigger not in use, the select field is 0 and the channel falls back to
            // Auto.
            Configure(false, false);
            Configure(true, false);
            Assert.Equal(0, select.Read());
            Assert.Equal(TriggerSources.Auto, channel.TriggerSource);
        }

        [Fact]
        public void RfBurstTriggerSettingsReachTheDownconverter()
        {
            DownConverterSubModule downConverter = Rx.DownConverter;
            // Hold times are given in nanoseconds: 3000 becomes 300 and 700 becomes 70.
            downConverter.RfTriggerTimePosHold = 3000;
            downConverter.RfTriggerTimeNegHold = 700;
            downConverter.RfTriggerEnable = false;
            Rx.UseRfTriggerCorrection = false;
            Rx.Apply();
            var reg = downConverter.Reg;
            Assert.Equal(300, reg.RfTriggerTime.Field(RfTriggerTimeBF.PosHoldTime).Read());     // 10 ns steps
            Assert.Equal(70, reg.RfTriggerTime.Field(RfTriggerTimeBF.NegHoldTime).Read());
            // With RF trigger disabled the trigger power enable bit is clear; turning it and the
            // correction back on sets it.
            Assert.Equal(0, reg.RfAtten.Field(RfAttenBF.TriggerPowerEnable).Read());
            Assert.Equal(0xFFFFFF, reg.GetRegForPlugIn(9).Read());      // no calibrated trigger level
            downConverter.RfTriggerEnable = true;
            Rx.UseRfTriggerCorrection = true;
            Rx.Apply();
            Assert.Equal(1, reg.RfAtten.Field(RfAttenBF.TriggerPowerEnable).Read());
        }

        /// <summary>With no VISA session the ports move no data: the digitizer side is prepared.</summary>
        [Fact]
        public void PeerToPeerPortPreparesTheDigitizerWithoutAVisaSession()
        {
            Rx.InitializePeerToPeerPorts();
            // One port is offered, and it is already the selected one.
            IPeerToPeerPort port = Assert.Single(Rx.AvailablePeerToPeerPorts);
            Assert.Same(port, Rx.SelectedPeerToPeerPort);
            // The port's role is fixed as master producer; other roles throw.
            Assert.Equal(PeerToPeerPortRoleEnum.MasterProducer, port.Role);
            Assert.ThrowsAny<Exception>(() => port.Role = PeerToPeerPortRoleEnum.SlaveConsumer);

            Rx.ConfigureIQAcquisition(OutputDomains.Time, 1024, 1e6, true);
            // Overload is preset true to show that Prepare clears it.
            var args = new PeerToPeerDigitizerArgs { StartSample = 0, NumSamples = 512, Overload = true };
            port.Prepare(args);
            // 512 samples at 4 bytes each.
            Assert.Equal(512 * 4, args.NumBytes);           // 16-bit I and Q
            Assert.Equal(PeerToPeerDataFormatEnum.I16, args.DataFormat);
            // Samples are scaled by 2^-31.
            Assert.Equal(Math.Pow(2, -31), args.ScaleFactor);
            Assert.False(args.Overload);
            // A digitizer port refuses vector modulator arguments.
            Assert.Throws<ComErrorException>(() => port.Prepare(new PeerToPeerVectorModulatorArgs()));

            // With no peer-to-peer module selected, reading the port list throws; re-initialising
            // restores the ports for later tests.
            Rx.SelectedPeerToPeerModule = null;
            Assert.Throws<ComErrorException>(() => Rx.AvailablePeerToPeerPorts);
            Rx.InitializePeerToPeerPorts();
        }

        [Fact]
        public void MimoSyncSetsTheBackplaneConnection()
        {
            var sync = Rx.Digitizer.Reg.SyncConfig;
            // Master with sync enabled, listening to modules 2 and 3.
            Rx.Digitizer.SetupSyncForMIMO(true, true, new[] { 2, 3 }, true);
            Assert.Equal(1, sync.Field(SyncConfigBF.SyncConnection).Read());   // backplane
            // The mask has one bit per listed module at 0x10 << module: 0x40 | 0x80 = 0xC0.
            Assert.Equal(0x10 << 2 | 0x10 << 3, sync.Field(SyncConfigBF.SyncMask).Read());
            Assert.Equal(4, sync.Field(SyncConfigBF.SyncOut).Read());           // own module number + 4
            Rx.Digitizer.SetupSyncForMIMO(true, false, new[] { 2 }, true);
            // As a slave the mask is cleared, SyncIn is the master's module number plus 4 and the
            // channel trigger source is Off.
            Assert.Equal(0, sync.Field(SyncConfigBF.SyncMask).Read());
            Assert.Equal(2 + 4, sync.Field(SyncConfigBF.SyncIn).Read());        // listens to the master
            Assert.Equal(TriggerSources.Off, Rx.Digitizer.Channels[0].TriggerSource);
            // Turning MIMO off sets the sync connection back to 0.
            Rx.Digitizer.SetupSyncForMIMO(false, false, null, true);
            Assert.Equal(0, sync.Field(SyncConfigBF.SyncConnection).Read());
            // Restores master sync mode and auto trigger and applies them for later tests.
            Rx.Digitizer.SyncMode = SyncModes.Master;
            Rx.Digitizer.Channels[0].TriggerSource = TriggerSources.Auto;
            Rx.Apply();
        }

        [Fact]
        public void DanlInterpolatesTheTableOverFrequencyAndPower()
        {
            // 13 power steps of 21 frequencies; DANL rises 1 dB per power step and 0.1 dB per 100 MHz.
            const int rows = 13 * 21;
            // Row i holds power step i / 21 and frequency index i % 21.
            double[] Column(Func<int, int, double> value) => Enumerable.Range(0, rows).Select(i => value(i / 21, i % 21)).ToArray();
            // Columns are frequency (100 MHz to 2.1 GHz), power (-50 to +10 dBm in 5 dB steps) and
            // DANL.
            RfDanlCalTable(Column((step, f) => 100e6 * (f + 1)), Column((step, f) => -50 + 5 * step), Column((step, f) => -170 + step + 0.1 * f));
            // 1050 MHz lies halfway between 1000 MHz (+0.9) and 1100 MHz (+1.0), giving +0.95;
            // -32.5 dBm is step 3.5, giving +3.5.
            Assert.Equal(-170 + 3.5 + 0.95, Rx.GetDanlValue(1050e6, -32.5, RFIOPath.PathFullDuplex1, false), 1e-9);
            // Power below the first step is clamped to step 0.
            Assert.Equal(-170 + 0.95, Rx.GetDanlValue(1050e6, -60, RFIOPath.PathFullDuplex1, false), 1e-9);
            // Both axes clamp at the top: 5 GHz uses the 2.1 GHz entry (+2) and 20 dBm uses step
            // 12 (+12).
            Assert.Equal(-170 + 12 + 2, Rx.GetDanlValue(5e9, 20, RFIOPath.PathFullDuplex1, false), 1e-9);
            // The Tx1 path has no DANL table and throws; Rx1 reads its own table, which holds the
            // same data.
            Assert.ThrowsAny<Exception>(() => Rx.GetDanlValue(1e9, 0, RFIOPath.PathTx1, false));
            Assert.Equal(-170 + 3.5 + 0.95, Rx.GetDanlValue(1050e6, -32.5, RFIOPath.PathRx1, false), 1e-9);
            // cal data stored without the Rx1 table: Rx1 reads full duplex port 2's data
            RfDanlCal danl = Rx.ReceiverCalibrationModel.RfDanlCal;
            // Reflection sets the private Rx1 table to null only while serializing, so the loaded
            // copy lacks it.
            FieldInfo rx1 = typeof(RfDanlCal).GetField("m_PORT_RX1_DANL", BindingFlags.NonPublic | BindingFlags.Instance);
            rx1.SetValue(danl, null);
            RfDanlCal loaded = RfDanlCal.Deserialize(danl.Serialize());
            // Puts a table back on the live object before its content is cleared.
            rx1.SetValue(danl, new double[rows, 3]);
            Assert.Equal(-170 + 3.5 + 0.95, loaded.QueryDanl(1050e6, -32.5, RFIOPath.PathRx1, false), 1e-9);
            danl.ClearAllTableContent();
        }

        private void RfDanlCalTable(params double[][] columns)
        {
            // Each column goes to the same position in all three tables.
            for (int c = 0; c < columns.Length; c++)
            {
                Rx.ReceiverCalibrationModel.RfDanlCal.SetTableColumn(1, c, columns[c]);    // table 1: full duplex port 1
                Rx.ReceiverCalibrationModel.RfDanlCal.SetTableColumn(2, c, columns[c]);    // table 2: full duplex port 2
                Rx.ReceiverCalibrationModel.RfDanlCal.SetTableColumn(9, c, columns[c]);    // table 9: Rx1
            }
        }

        [Fact]
        public void TuningIntoAShiftedIFBandShiftsTheIF()
        {
            // First band that needs a shifted IF; its range and maximum span must be valid for the
            // test to mean anything.
            var band = Rx.GetFrequencyBandsWithShiftedIF().First();
            Assert.True(band.startFreq < band.stopFreq && band.maxSpan > 0);
            bool useShiftIF = Rx.UseShiftIF;
            Rx.UseShiftIF = true;
            // The IF bandwidth is capped at the smaller of 40 MHz and the band's maximum span, so
            // the band's conditions hold.
            Rx.IFBandwidth = Math.Min(40e6, band.maxSpan);
            // Tuning to the band's centre makes the receiver shift its IF and report this band.
            Rx.Frequency = (band.startFreq + band.stopFreq) / 2;
            Rx.Apply();
            Assert.True(Rx.NeedShiftIF);
            Assert.Equal(band, Rx.CurrentFrequencyBand);
            // 100 MHz above the band's stop, the receiver is outside any special band.
            Rx.Frequency = band.stopFreq + 100e6;
            Rx.Apply();
            Assert.False(Rx.InSpecialFrequencyBand);
            // Restores the shifted-IF setting saved before the test.
            Rx.UseShiftIF = useShiftIF;
        }
    }
}
