using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Agilent.MimeVia.ModuleDriver.TRxModule;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Modulator;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Source;
using Agilent.MimeVia.ModuleDriver.TRxModule.Common;
using Agilent.MimeVia.ModuleDriver.TRxModule.Source;
using Agilent.ModularInstruments.Common.IO;
using Xunit;

namespace TRxModule.Tests
{
    /// <summary>
    /// The source alignments, run to their own end on the factory-made simulated transceiver through
    /// SourceCal.RunSingleAlignment (setup 0: align, -1: verify, with the shipped option files).
    /// The simulated device has no RF model: captures hold no signal and the receiver's GetPower is random
    /// (the driver's own simulated branch: -40 dBm, 10 dB sigma).
    /// </summary>
    [Collection("transceiver")]
    public class SourceAlignmentTests
    {
        private const int Align = 0;
        private const int Verify = -1;

        private readonly TransceiverFixture mFixture;
        private readonly List<string> mMessages = new List<string>();

        public SourceAlignmentTests(TransceiverFixture fixture)
        {
            mFixture = fixture;
        }

        private SourceCal Model => mFixture.Source.SourceCalibrationModel;

        /// <summary>Runs one source alignment by its ID with the status messages of every level; returns its done status.
        /// (Calibration.RunAlignment cannot reach them: their IDs are also receiver IDs, and the receiver's are looked up first.)</summary>
        private AlignDoneStatusEnum Run(BaseCal cal, int setup)
        {
            return Run(cal, () => Model.RunSingleAlignment(cal.ID, Calibration, setup));
        }

        private AlignDoneStatusEnum Run(BaseCal cal, Action start)
        {
            var status = AlignDoneStatusEnum.NotRunning;
            double level = cal.AlignOptions.StatusMessageFilterLevel;
            mMessages.Clear();
            EventHandler<AlignDoneStatusEventArgs> done = (s, e) => status = e.Status;
            EventHandler<StatusEventArgs> note = (s, e) => mMessages.Add(e.StatusMessage);
            Calibration.AlignmentCompleted += done;
            Calibration.AlignmentStatus += note;
            cal.AlignOptions.StatusMessageFilterLevel = (double)StatusMessageFilterLevels.Verbose;
            try
            {
                start();
            }
            finally
            {
                cal.AlignOptions.StatusMessageFilterLevel = level;
                Calibration.AlignmentCompleted -= done;
                Calibration.AlignmentStatus -= note;
            }
            return status;
        }

        private Calibration Calibration => (Calibration)mFixture.Transceiver.GetCalibrationObject();

        /// <summary>Runs the body with the calibration frequency table ended (-1) after its first three points;
        /// puts the tables of the shared transceiver's cal model back to their defaults afterwards.</summary>
        private void OnFirstFrequencies(Action body, BaseCal cal)
        {
            double[,] index = Model.RfResponseCal.m_SRC_FREQUENCY_INDEX;
            double kept = index[0, 3];
            index[0, 3] = -1;
            try { body(); }
            finally
            {
                index[0, 3] = kept;
                cal.ClearAllTableContent();
            }
        }

        /// <summary>Clears channel A's capture memory, as a freshly opened simulated device has it: no signal
        /// (other tests leave captured tones there).</summary>
        private void NoSignalCaptured()
        {
            int[] zeros = new int[1 << 16];
            mFixture.ReceiverSession.MoveOut32((short)AddressSpace.Cap0Output, 0, zeros.Length, zeros, 0);
        }

        private void Expect(AlignDoneStatusEnum expected, AlignDoneStatusEnum actual, string message)
        {
            Assert.True(expected == actual, string.Join(" | ", mMessages));
            Assert.Contains(mMessages, m => m.Contains(message));
            Assert.DoesNotContain(mMessages, m => m.Contains("Exception:"));
        }

        [Fact]
        public void IqMapAlignsABandAndVerifiesWithTheSineWaveform()
        {
            IqMapCal cal = Model.IqMapCal;
            NoSignalCaptured();
            var options = (IqMapCal.IqMapAlignmentOptions)TRxModuleUtility.ReadAlignmentOptions(typeof(IqMapCal.IqMapAlignmentOptions), mFixture.Source.TRxConfiguration);
            options.AlignSingleBand = true;
            options.Band4AlignSingle = 5;
            Expect(AlignDoneStatusEnum.Complete, Run(cal, () => Model.RunSingleAlignment(cal, cal.Align, options, Calibration, Align, true)), "Data Processing.");
            Assert.Equal(CalDataSources.Align, cal.DataSource);

            // the verification plays the 1 MHz sine (one period, 100 IQ samples) and checks each frequency's tone
            Expect(AlignDoneStatusEnum.Complete, Run(cal, Verify), "verifying 1040 MHz");
            Assert.Equal(100u, mFixture.Source.BBG.Channels[0].Arb.BlockRamSegmentList[0].Length);
        }

        [Fact]
        public void IfResponseAlignsAndVerifiesTheIfFlatness()
        {
            IfResponseCal cal = Model.IfResponseCal;
            NoSignalCaptured();
            Expect(AlignDoneStatusEnum.Complete, Run(cal, Align), "IfResponse Successful.");
            Assert.Equal(CalDataSources.Align, cal.DataSource);

            Expect(AlignDoneStatusEnum.Complete, Run(cal, Verify), "IF Flatness: test 5919.999MHz!");

            // an impulse captured gives a flat spectrum: the signal out of the band fails at each frequency, not only at the first of its bandwidth
            int[] impulse = new int[1 << 16];
            impulse[0] = 0x10001000;
            mFixture.ReceiverSession.MoveOut32((short)AddressSpace.Cap0Output, 0, impulse.Length, impulse, 0);
            Expect(AlignDoneStatusEnum.Error, Run(cal, Verify), "Signal delta 0 <= 40 at 398.33MHz");
            NoSignalCaptured();
        }

        [Fact]
        public void SourceOffsetStoresAnOffsetPerPathAndItsVerificationKeepsThem()
        {
            SourceOffsetCal cal = Model.SourceOffsetCal;
            OnFirstFrequencies(() =>
            {
                Expect(AlignDoneStatusEnum.Complete, Run(cal, Align), "Alignment completed successfully.");
                Assert.Equal(CalDataSources.Align, cal.DataSource);
                int high = cal.QuerySourceAlignOffset(eOutputChannel.High, 2), low = cal.QuerySourceAlignOffset(eOutputChannel.Low, 2);
                Assert.NotEqual(0, high | low);

                // two random readings never agree within the 0.5 dB limit
                Expect(AlignDoneStatusEnum.Error, Run(cal, Verify), "Source offset validation failed");
                Assert.Equal(high, cal.QuerySourceAlignOffset(eOutputChannel.High, 2));
                Assert.Equal(low, cal.QuerySourceAlignOffset(eOutputChannel.Low, 2));
            }, cal);
        }

        [Fact]
        public void AttLoopbackStoresTheAttenuatorStepsAndItsVerificationKeepsThem()
        {
            AttLoopbackCal cal = Model.AttLoopbackCal;
            Func<double[]> stored = () => cal.DataContent.Tables[0].Rows.Cast<DataRow>().Select(r => Convert.ToDouble(r[2])).ToArray();
            OnFirstFrequencies(() =>
            {
                Expect(AlignDoneStatusEnum.Complete, Run(cal, Align), "Alignment completed successfully.");
                Assert.Equal(CalDataSources.Align, cal.DataSource);
                double[] attenuation = stored();   // ATT1, ATT2, ATT3/4 at the third point
                Assert.Contains(attenuation, a => a != 0);

                Expect(AlignDoneStatusEnum.Error, Run(cal, Verify), "Attenuator loopback validation failed");
                Assert.Equal(attenuation, stored());
            }, cal);
        }

        [Fact]
        public void SourceExternalLoopbackEndsInItsMeasurementCheckAndStoresNothing()
        {
            SourceExternalLoopbackCal cal = Model.SourceExternalLoopbackCal;
            // a random reading around -40 dBm for a 5 dBm tone is more than the 40 dB the check allows
            Expect(AlignDoneStatusEnum.Error, Run(cal, Align), "Please check Tx / Rx / Cable setting");
            Assert.NotEqual(CalDataSources.Align, cal.DataSource);
            Assert.Equal(0, cal.QueryHighPwrPathOffset(0));
        }

        [Fact]
        public void CModeVoltageSetsTheCommonModeDacsToTheABusTarget()
        {
            CModeVoltageCal cal = Model.CModeVoltageCal;
            SourceModule source = mFixture.Source;
            var type = source.ModulatorType;
            var options = (CModeVoltageCal.CModeVoltageAlignmentOptions)cal.AlignOptions;
            source.ModulatorType = SourceModule.eModulatorType.ADI;
            try
            {
                // the analog bus reads 0 V: a 0 V target is met at once, 0.5 V is out of reach
                options.UseNonDefaultVoltage = true;
                options.NonDefaultVoltage = 0;
                int start = cal.QueryICommonModeDac(SourceModule.eModulatorType.ADI);
                Expect(AlignDoneStatusEnum.Complete, Run(cal, () => Model.RunSingleAlignment(cal, cal.Align, options, Calibration, Align, true)), "finished - Status: Complete");
                Assert.Equal(CalDataSources.Align, cal.DataSource);
                Assert.Equal(start, cal.QueryQCommonModeDac(SourceModule.eModulatorType.ADI));

                options.NonDefaultVoltage = 0.5;
                options.MaxTryTimes = 3;
                Expect(AlignDoneStatusEnum.Error, Run(cal, () => Model.RunSingleAlignment(cal, cal.Align, options, Calibration, Align, true)), "cannot be set to the target value:0.5V in 3 cycles");
            }
            finally
            {
                source.ModulatorType = type;
                cal.AlignOptions = new CModeVoltageCal.CModeVoltageAlignmentOptions();
            }
        }

        [Fact]
        public void TxVcoTuningRecordsASwitchValueForEveryTunedFrequency()
        {
            TxVcoTuningCal cal = Model.TxVcoTuningCal;
            Expect(AlignDoneStatusEnum.Complete, Run(cal, Align), "finished - Status: Complete");
            foreach (DataTable table in cal.DataContent.Tables)   // reference VCO, PLL VCO
            {
                double[] frequencies = table.Rows.Cast<DataRow>().Select(r => (double)r[0]).ToArray();
                Assert.True(frequencies.Length > 10);
                Assert.Equal(frequencies.Length, frequencies.Distinct().Count());
            }
        }
    }
}
