/*
 * Runs receiver alignments through the calibration object's RunAlignment and checks their outcome
 * from the events it raises and from the calibration data model they fill. Before a run,
 * PlaceCapture fills the digitizer's capture memory with one constant I,Q pair, and some tests
 * override a status register or a frequency table, so each alignment sees a known input. Setup -1
 * runs an alignment's verification; the tests compare time stamps to show that a verification
 * stores nothing. Shared state is put back in finally blocks because the fixture is shared across
 * the collection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Agilent.MimeVia.ModuleDriver.TRxModule;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.DownConverter;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver;
using Xunit;

namespace TRxModule.Tests
{
    /// <summary>The receiver alignments as a host runs them: Calibration.RunAlignment on the factory-made transceiver.</summary>
    [Collection("transceiver")]
    public class ReceiverAlignmentTests
    {
        private const short CaptureMemory0 = 16;    // AddressSpace.Cap0Output: where the digitizer's capture is read from
        /// <summary>
        /// Shared transceiver fixture; the capture memory written here stays in place for later
        /// tests.
        /// </summary>
        private readonly TransceiverFixture mFixture;

        public ReceiverAlignmentTests(TransceiverFixture fixture)
        {
            mFixture = fixture;
        }

        /// <summary>
        /// Receiver calibration data model, read after each run to check the data source, tables
        /// and time stamp.
        /// </summary>
        private ReceiverCal Cals => mFixture.Receiver.ReceiverCalibrationModel;

        /// <summary>Runs alignment <paramref name="id"/> (setup -1: its verification); gives the done status (null when none) and the status messages.</summary>
        private AlignDoneStatusEnum? Run(int id, List<string> messages, int setup = 0)
        {
            // Both handlers are attached before the run and detached in finally, so events from
            // later runs never reach this call's list or status.
            var cal = (Calibration)mFixture.Transceiver.GetCalibrationObject();
            // Stays null when the alignment raises no AlignmentCompleted event.
            AlignDoneStatusEnum? done = null;
            EventHandler<StatusEventArgs> status = (s, e) => messages.Add(e.StatusMessage);
            EventHandler<AlignDoneStatusEventArgs> completed = (s, e) => done = e.Status;
            cal.AlignmentStatus += status;
            cal.AlignmentCompleted += completed;
            try
            {
                cal.RunAlignment(id, setup);
            }
            finally
            {
                cal.AlignmentStatus -= status;
                cal.AlignmentCompleted -= completed;
            }
            return done;
        }

        /// <summary>Fills the channel 0 capture memory with one I,Q pair repeated.</summary>
        private void PlaceCapture(int i, int q)
        {
            // 2048 I,Q pairs, stored as alternating words.
            int[] words = new int[2 * 2048];
            for (int n = 0; n < words.Length; n += 2)
            {
                words[n] = i;
                words[n + 1] = q;
            }
            // Writes all 4096 words from offset 0 of capture memory 0 through the receiver
            // session.
            mFixture.ReceiverSession.MoveOut32(CaptureMemory0, 0, words.Length, words, 0);
        }

        [Fact]
        public void RxVcoTuningTakesOneSwitchValuePerLockedFrequencyAndStopsOnUnlock()
        {
            HwDownConverterBase hw = mFixture.Receiver.DownConverter.HWDownConverter;
            // Saved so the finally block can restore the full tuning range.
            var ranges = hw.RxVcoPllFrequencyRanges;
            var status = mFixture.Receiver.DownConverter.Reg.RfStatus;
            // One range from 2.000 to 2.002 GHz in 1 MHz steps gives three frequencies, which is
            // why three VcoPll rows are expected.
            hw.RxVcoPllFrequencyRanges = new[] { new FrequencyRange4VcoTuning(2.0e9, 2.002e9, 1e6) };
            try
            {
                var messages = new List<string>();
                Assert.Equal(AlignDoneStatusEnum.Complete, Run(1, messages));
                Assert.Equal(CalDataSources.Align, Cals.RxVcoTuningCal.DataSource);
                Assert.Equal(3, Cals.RxVcoTuningCal.DataContent.Tables["VcoPll"].Rows.Count);
                // The verification run also completes while the PLL reports lock.
                Assert.Equal(AlignDoneStatusEnum.Complete, Run(1, messages, -1));

                mFixture.ReceiverSession.Memory[status.Offset] = status.Field(RfStatusBF._2LoPllUnlock).Mask;   // the 2nd LO reports unlock
                Assert.Equal(AlignDoneStatusEnum.Error, Run(1, messages));
                // The unlock error is reported through a status message as well as the Error
                // status.
                Assert.Contains(messages, m => m.Contains("unlock status"));
            }
            finally
            {
                // Removing the memory entry drops the forced unlock value for later tests.
                mFixture.ReceiverSession.Memory.Remove(status.Offset);
                hw.RxVcoPllFrequencyRanges = ranges;
            }
        }

        [Fact]
        public void LoNullingKeepsTheFrequenciesWhereTheCapturedFeedThroughIsNulled()
        {
            var messages = new List<string>();
            PlaceCapture(0x10000000, 0x10000000);   // a strong LO feed-through that the nulling DAC does not move
            // With the feed-through left unchanged the alignment ends in Error and reports that it
            // could not null it.
            Assert.Equal(AlignDoneStatusEnum.Error, Run(3, messages));
            Assert.Contains(messages, m => m.Contains("Unable to sufficiently nil LO feed through"));

            PlaceCapture(0, 0);                     // no feed-through left
            Assert.Equal(AlignDoneStatusEnum.Complete, Run(3, messages));
            // After a successful run the LO nulling data comes from the alignment, and its
            // verification completes too.
            Assert.Equal(CalDataSources.Align, Cals.LoNullingCal.DataSource);
            Assert.Equal(AlignDoneStatusEnum.Complete, Run(3, messages, -1));
        }

        [Fact]
        public void VcoPowerLevelLeavesTheCsvAttenuationOnABoardBelowRevision11()
        {
            // The revision check is a precondition: on this board the alignment completes without
            // replacing the CSV data.
            Assert.True(mFixture.Receiver.DownConverter.BoardRevision < 11);
            Assert.Equal(AlignDoneStatusEnum.Complete, Run(2, new List<string>()));
            Assert.NotEqual(CalDataSources.Align, Cals.VcoPowerLevelCal.DataSource);
            Assert.Equal(6, Cals.VcoPowerLevelCal.QueryLoAttenuation(1.5e9, 0));   // VcoPowerLevel.csv
        }

        [Fact]
        public void StepCalStoresThePathDataItMeasuredAndEndsInItsLimitCheck()
        {
            PlaceCapture(0, 0);                     // no signal: the full scale it finds is NaN
            var messages = new List<string>();
            // The alignment ends in Error after its limit check, yet still stores its path data
            // with a NaN full scale in every row.
            Assert.Equal(AlignDoneStatusEnum.Error, Run(4, messages));
            Assert.Contains(messages, m => m.Contains("Limits checking fail!"));
            Assert.Equal(CalDataSources.Align, Cals.StepCal.DataSource);
            Assert.All(Cals.StepCal.DataContent.Tables["PathParameters"].Rows.Cast<DataRow>(),
                row => Assert.True(double.IsNaN((double)row["FullScaledBm"])));

            // The verification fails the same limit check, and the unchanged time stamp shows it
            // stored nothing.
            DateTime aligned = Cals.StepCal.TimeStamp;
            messages.Clear();
            Assert.Equal(AlignDoneStatusEnum.Error, Run(4, messages, -1));
            Assert.Contains(messages, m => m.Contains("Limits checking fail!"));
            Assert.Equal(aligned, Cals.StepCal.TimeStamp);
        }

        [Fact]
        public void IfAttenuatorStoresTheResponseItCapturedAndItsVerificationStoresNothing()
        {
            PlaceCapture(0, 0);
            // First configured IF path and first IF output filter, used to query the stored
            // response.
            var path = RxAlignConstant.RxAlignConfiguration.AlignConfiguration.IFPaths[0].IfPath;
            var filter = RxAlignConstant.RxAlignConfiguration.AlignConfiguration.IfOutfilters[0].IfFilter;
            var messages = new List<string>();
            Assert.NotNull(Cals.IfAttenCal.DataContent);      // the tables were read before the alignment
            Assert.Equal(AlignDoneStatusEnum.Complete, Run(5, messages));
            Assert.Equal(CalDataSources.Align, Cals.IfAttenCal.DataSource);
            Assert.All(Cals.IfAttenCal.QueryResponse(path, filter, 1), c => Assert.Equal(0.0, c.Mag()));   // the capture held no signal
            Assert.All(Cals.IfAttenCal.DataContent.Tables[0].Rows[0].ItemArray, v => Assert.Equal(0.0, (double)v));   // and so do its tables

            // The verification completes without error messages and leaves the time stamp
            // unchanged.
            DateTime aligned = Cals.IfAttenCal.TimeStamp;
            Assert.Equal(AlignDoneStatusEnum.Complete, Run(5, messages, -1));
            Assert.Equal(aligned, Cals.IfAttenCal.TimeStamp);
            Assert.DoesNotContain(messages, m => m.Contains("Error"));
        }

        [Fact]
        public void RfResponseStoresTheLevelItReadAtEachPointAndItsQuickValidationMeasuresNothing()
        {
            PlaceCapture(0, 0);                     // no FFT line rises above the start level double.MinValue
            var messages = new List<string>();
            Assert.Equal(AlignDoneStatusEnum.Complete, Run(6, messages));
            RfResponseAlignment cal = Cals.RfResponseAlignment;
            Assert.Equal(CalDataSources.Align, cal.DataSource);
            // Every point of every gain list keeps the start level double.MinValue, showing that
            // the level read at each point was stored as found.
            Assert.All(cal.AlignData, gain => Assert.All(gain.PointList, p => Assert.Equal(double.MinValue, p.amp)));

            // The quick validation completes and does not touch the stored data's time stamp.
            DateTime aligned = cal.TimeStamp;
            Assert.Equal(AlignDoneStatusEnum.Complete, Run(6, messages, -1));
            Assert.Equal(aligned, cal.TimeStamp);
        }

        [Fact]
        public void IfSlopeStoresItsCoefficientsAndItsVerificationFailsItsLimitOnAnEmptyCapture()
        {
            PlaceCapture(0, 0);
            var messages = new List<string>();
            // The alignment completes and stores coefficients while its verification, on the same
            // empty capture, ends in Error.
            Assert.Equal(AlignDoneStatusEnum.Complete, Run(9, messages));
            Assert.Equal(CalDataSources.Align, Cals.IfSlopeCal.DataSource);
            Assert.Equal(3, messages.Count(m => m.Contains("Start to align")));     // the three IF filters

            DateTime aligned = Cals.IfSlopeCal.TimeStamp;
            Assert.Equal(AlignDoneStatusEnum.Error, Run(9, messages, -1));    // the slope of a -Infinity spectrum is off its limit
            Assert.Equal(aligned, Cals.IfSlopeCal.TimeStamp);
        }

        [Fact]
        public void AnAlignmentWithoutAnAlignmentEntryDoesNotRun()
        {
            var messages = new List<string>();
            // With no alignment entry, no completion event is raised, so Run gives null.
            Assert.Null(Run(10, messages));         // RFBurst
            Assert.Empty(messages);
        }
    }
}
