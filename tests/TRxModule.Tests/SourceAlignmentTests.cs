using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.MimeVia.ModuleDriver.TRxModule;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Modulator;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Source;
using Agilent.MimeVia.ModuleDriver.TRxModule.Source;
using Xunit;

namespace TRxModule.Tests
{
    /// <summary>The source alignments that SourceCal registers, run on the factory-made simulated transceiver.</summary>
    [Collection("transceiver")]
    public class SourceAlignmentTests
    {
        private readonly TransceiverFixture mFixture;
        private readonly List<string> mMessages = new List<string>();

        public SourceAlignmentTests(TransceiverFixture fixture)
        {
            mFixture = fixture;
        }

        private SourceCal Model => mFixture.Source.SourceCalibrationModel;

        /// <summary>Runs one source alignment through SourceCal.RunSingleAlignment with the options given; returns its done status.
        /// (Calibration.RunAlignment cannot reach them: their IDs 0-9 are also receiver IDs, and the receiver's are looked up first.)</summary>
        private AlignDoneStatusEnum Run(BaseCal cal, AlignMgr.AlignmentMethodDelegate align, AlignmentOptionsBase options)
        {
            var calibration = (Calibration)mFixture.Transceiver.GetCalibrationObject();
            var status = AlignDoneStatusEnum.NotRunning;
            mMessages.Clear();
            EventHandler<AlignDoneStatusEventArgs> done = (s, e) => status = e.Status;
            EventHandler<StatusEventArgs> note = (s, e) => mMessages.Add(e.StatusMessage);
            calibration.AlignmentCompleted += done;
            calibration.AlignmentStatus += note;
            try
            {
                Model.RunSingleAlignment(cal, align, options, calibration, 0, true);
            }
            finally
            {
                calibration.AlignmentCompleted -= done;
                calibration.AlignmentStatus -= note;
            }
            return status;
        }

        /// <summary>Runs the body with the calibration frequency table ended (-1) after its first point.</summary>
        private void OnFirstFrequencyOnly(Action body)
        {
            double[,] index = Model.RfResponseCal.m_SRC_FREQUENCY_INDEX;
            double kept = index[0, 1];
            index[0, 1] = -1;
            try { body(); }
            finally { index[0, 1] = kept; }
        }

        private void Expect(AlignDoneStatusEnum expected, AlignDoneStatusEnum actual, string message = null)
        {
            Assert.True(expected == actual, string.Join(" | ", mMessages));
            if (message != null)
                Assert.Contains(mMessages, m => m.Contains(message));
        }

        // The simulated receiver's GetPower reads no capture memory: the project's own simulation returns a random
        // reading (-40 dBm, 10 dB spread), so the loopback alignments are checked on what they store and on their rules.
        [Fact]
        public void SourceOffsetStoresItsTableAndValidatesAgainstIt()
        {
            SourceOffsetCal cal = Model.SourceOffsetCal;
            OnFirstFrequencyOnly(() =>
            {
                Expect(AlignDoneStatusEnum.Complete, Run(cal, cal.Align, new SourceOffsetCal.SourceOffsetAlignmentOptions()));
                Assert.Equal(CalDataSources.Align, cal.DataSource);
                Assert.NotEqual(0, cal.QuerySourceAlignOffset(eOutputChannel.High, 0) | cal.QuerySourceAlignOffset(eOutputChannel.Low, 0));
                Expect(AlignDoneStatusEnum.Error, Run(cal, cal.Align, new SourceOffsetCal.SourceOffsetAlignmentOptions { ValidationMode = 1, ValidationLimit = 0 }));
                Expect(AlignDoneStatusEnum.Complete, Run(cal, cal.Align, new SourceOffsetCal.SourceOffsetAlignmentOptions { ValidationMode = 1, ValidationLimit = 1000 }));
            });
        }

        [Fact]
        public void AttLoopbackStoresItsTableAndValidatesAgainstIt()
        {
            AttLoopbackCal cal = Model.AttLoopbackCal;
            OnFirstFrequencyOnly(() =>
            {
                Expect(AlignDoneStatusEnum.Complete, Run(cal, cal.Align, new AttLoopbackCal.AttLoopbackAlignmentOptions()));
                Assert.Equal(CalDataSources.Align, cal.DataSource);
                Expect(AlignDoneStatusEnum.Error, Run(cal, cal.Align, new AttLoopbackCal.AttLoopbackAlignmentOptions { ValidationMode = 1, ValidationLimit = 0 }));
                Expect(AlignDoneStatusEnum.Complete, Run(cal, cal.Align, new AttLoopbackCal.AttLoopbackAlignmentOptions { ValidationMode = 1, ValidationLimit = 1000 }));
            });
        }

        [Fact]
        public void SourceExternalLoopbackRefusesAReadingThatTheExternalAttenuationCannotExplain()
        {
            SourceExternalLoopbackCal cal = Model.SourceExternalLoopbackCal;
            var options = new SourceExternalLoopbackCal.SourceExternalLoopbackAlignmentOption { ExperimentFixedATT = 1000 };
            OnFirstFrequencyOnly(() => Expect(AlignDoneStatusEnum.Error, Run(cal, cal.Align, options), "Please check Tx / Rx / Cable setting"));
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
                Expect(AlignDoneStatusEnum.Complete, Run(cal, cal.Align, options));
                Assert.Equal(CalDataSources.Align, cal.DataSource);
                Assert.Equal(start, cal.QueryQCommonModeDac(SourceModule.eModulatorType.ADI));

                options.NonDefaultVoltage = 0.5;
                options.MaxTryTimes = 3;
                options.StatusMessageFilterLevel = (double)StatusMessageFilterLevels.Verbose;
                Expect(AlignDoneStatusEnum.Error, Run(cal, cal.Align, options), "cannot be set to the target value:0.5V in 3 cycles");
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
            Expect(AlignDoneStatusEnum.Complete, Run(cal, cal.Align, new TxVcoTuningCal.TxVcoTuningAlignmentOptions()));
            foreach (System.Data.DataTable table in cal.DataContent.Tables)   // reference VCO, PLL VCO
            {
                double[] frequencies = table.Rows.Cast<System.Data.DataRow>().Select(r => (double)r[0]).ToArray();
                Assert.True(frequencies.Length > 10);
                Assert.Equal(frequencies.Length, frequencies.Distinct().Count());
            }
        }

        [Fact]
        public void ModulatorRevisionsCreateTheirOwnAlignmentFrequencies()
        {
            // as ModulatorSubModule makes them for boards of hardware revision 11 and 12
            var rev11 = new HwModulator_11(mFixture.Source.Modulator);
            var rev12 = new HwModulator_12(mFixture.Source.Modulator);
            AlignBand[] iq11 = rev11.IQMapAlignDataCreator.DefineAlignmentFrequencyBands(false, null, rev11.AlignBWPartition4IQMap);
            AlignBand[] iq12 = rev12.IQMapAlignDataCreator.DefineAlignmentFrequencyBands(false, null, rev12.AlignBWPartition4IQMap);
            AlignBand[] if12 = rev12.IFResponseAlignDataCreator.DefineAlignmentFrequencyBands(false, null, rev12.AlignBWPartition4IfResponse);
            Assert.Equal(60.1e6, iq11[0].frequencyCoverage.startFrequency);     // from 60 MHz, 100 kHz in
            Assert.Equal(55.1e6, iq12[0].frequencyCoverage.startFrequency);     // revision 12's table starts at 55 MHz
            Assert.All(iq12.Where(b => b.SoftwareBandNumber <= 5), b => Assert.True(b.frequencyCoverage.stepFrequency <= 5e6));
            Assert.Equal(_AlignBW._25MHz, if12[0].AlignBandwidth);
            Assert.Equal(_AlignBW._200MHz, if12[if12.Length - 1].AlignBandwidth);
        }

        [Fact]
        public void IqMapAndIfResponseNeedTheTriggerTheSourceCannotDriveOrAPxa()
        {
            IqMapCal iqMap = Model.IqMapCal;
            IfResponseCal ifResponse = Model.IfResponseCal;
            // play only: the quad chirp resource (1024 IQ samples) goes into the arb's block RAM
            Expect(AlignDoneStatusEnum.Complete, Run(iqMap, iqMap.Align, new IqMapCal.IqMapAlignmentOptions { JustPlaySignal = true }));
            Assert.Equal(1024u, mFixture.Source.BBG.Channels[0].Arb.BlockRamSegmentList[0].Length);
            // external analyser: VISA finds no resource
            Expect(AlignDoneStatusEnum.Error, Run(iqMap, iqMap.Align, new IqMapCal.IqMapAlignmentOptions { UsePxaQuadChirp = true, PxaAddress = "TCPIP0::pxa::INSTR" }), "No PXA detected");
            Expect(AlignDoneStatusEnum.Error, Run(ifResponse, ifResponse.Align, new IfResponseCal.IfResponseAlignmentOptions { UsePxaQuadChirp = true, PxaAddress = "TCPIP0::pxa::INSTR" }), "No PXA detected");
        }
    }
}
