/*
 * Exercises the transceiver's calibration framework against a shared fixture: the calibration
 * object's alignment list and event sequence, alignments run on a worker thread, alignment option
 * files, storing and reloading calibration tables, damaged storage files, table numbering, the
 * non-volatile storage self-test and the folders alignment data is saved under. RunLogged
 * subscribes to the calibration object's events, turns each event into a text line and
 * unsubscribes afterwards, so most tests compare whole event sequences. Tests that change the
 * shared receiver or source models (file paths, table values, selection flags, model objects) put
 * them back in finally blocks, because later tests see the same objects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver;
using Agilent.MimeVia.ModuleDriver.TRxModule.Common;
using Agilent.ModularInstruments.Core.DspLib;
using Xunit;

namespace TRxModule.Tests
{
    /// <summary>The calibration framework: calibration object and alignment manager, alignment options, calibration storage, alignment data files.</summary>
    [Collection("transceiver")]
    public class CalibrationFrameworkTests
    {
        /// <summary>
        /// Shared by every test in the "transceiver" collection; xUnit does not run tests of one
        /// collection in parallel, which these tests rely on since they change its state.
        /// </summary>
        private readonly TransceiverFixture mFixture;

        public CalibrationFrameworkTests(TransceiverFixture fixture)
        {
            mFixture = fixture;
        }

        /// <summary>
        /// Read from the fixture on each use and cast to Calibration to reach its alignment events
        /// and methods.
        /// </summary>
        private Calibration Cal => (Calibration)mFixture.Transceiver.GetCalibrationObject();

        /// <summary>
        /// True selects the source module's cal models, false the receiver's.
        /// </summary>
        private CalModelCollection Models(bool source) =>
            source ? mFixture.Source.SourceCalibrationModel : (CalModelCollection)mFixture.Receiver.ReceiverCalibrationModel;

        /// <summary>Runs <paramref name="run"/> and returns the calibration object's events as lines (elapsed times cut off); <paramref name="onLine"/> sees each line as it comes.</summary>
        private List<string> RunLogged(Action run, bool validate = false, bool wait = false, Action<string> onLine = null)
        {
            // Handlers may fire on the alignment worker thread, so every access to this list is
            // taken under a lock on it.
            var log = new List<string>();
            var done = new ManualResetEventSlim();
            // The regex drops everything from " - Elapsed time" on, so a line such as "X:
            // Alignment finished - Status: Complete - Elapsed time 1.2" is stored as "X: Alignment
            // finished - Status: Complete"; onLine still gets the full line.
            Action<string> add = line => { lock (log) log.Add(Regex.Replace(line, " - Elapsed time.*", "")); onLine?.Invoke(line); };
            EventHandler<StatusEventArgs> status = (s, e) => add("status " + e.StatusMessage);
            EventHandler<ProgressEventArgs> progress = (s, e) => add("progress " + e.ProgressPercentage);
            EventHandler<AlignExceptionStatusEventArgs> exception = (s, e) => add("exception " + e.Message);
            // Only the completed event signals done; validation completion is logged but not
            // waited for.
            EventHandler<AlignDoneStatusEventArgs> completed = (s, e) => { add("done " + e.Status); done.Set(); };
            EventHandler<AlignDoneStatusEventArgs> validated = (s, e) => add("validated " + e.Status);
            Cal.AlignmentStatus += status; Cal.AlignmentProgress += progress; Cal.AlignmentException += exception; Cal.AlignmentCompleted += completed;
            if (validate) Cal.ValidationCompleted += validated;
            try
            {
                run();
                // When wait is false the condition is already true and nothing blocks; when true
                // the test fails if AlignmentCompleted does not arrive within 60 seconds.
                Assert.True(!wait || done.Wait(TimeSpan.FromSeconds(60)), "the alignment did not finish");
            }
            finally
            {
                // Handlers are removed even if run throws; validated is removed whether or not it
                // was added.
                Cal.AlignmentStatus -= status; Cal.AlignmentProgress -= progress; Cal.AlignmentException -= exception; Cal.AlignmentCompleted -= completed; Cal.ValidationCompleted -= validated;
            }
            // A copy is returned under the lock so events arriving later cannot change what the
            // caller compares.
            lock (log) return new List<string>(log);
        }

        #region Calibration object and alignment manager

        [Fact]
        public void CalibrationObjectListsBothModulesAlignmentsAndRunsAlignmentThenValidationWithItsEvents()
        {
            // The calibration object lists the alignments of both the receiver and the source
            // collections, so the count is the sum of the two.
            var names = Cal.GetAlignmentNames().ToList();
            Assert.Equal(Models(false).CalModelCount + Models(true).CalModelCount, names.Count);
            Assert.Contains(names, a => a.ID == 2 && a.Name == "VcoPowerLevel");
            Assert.Contains(names, a => a.ID == 1 && a.Name == "TxVcoTuning");

            // No wait is requested, so the whole sequence, alignment first and then its quick
            // validation, must be logged by the time RunAlignment returns; "done" comes before the
            // validation lines.
            Assert.Equal(new[] { "status VcoPowerLevel: Alignment started", "progress 100", "status VcoPowerLevel: Alignment finished - Status: Complete", "done Complete",
                                 "status VcoPowerLevel: Quick validation started", "progress 100", "status VcoPowerLevel: Quick validation finished - Status: Complete", "validated Complete" },
                         RunLogged(() => Cal.RunAlignment(2, 0), validate: true));
            // Setup -1 verifies with the options of AlignmentOption_Verify.xml; an ID no module knows runs nothing.
            Assert.Equal(new[] { "status VcoPowerLevel: Quick validation started", "progress 100", "status VcoPowerLevel: Quick validation finished - Status: Complete", "done Complete" },
                         RunLogged(() => Cal.RunAlignment(2, -1)));
            // No status, progress or done event at all is raised for the unknown ID.
            Assert.Empty(RunLogged(() => Cal.RunAlignment(99, 0)));
        }

        [Fact]
        public void CancelAlignmentStopsTheRunningAlignment()
        {
            // RX VCO tuning reports progress over about 1500 points; cancelled at its first point it stops there and reports Cancel.
            var log = RunLogged(() => Cal.RunAlignment(1, 0), onLine: line => { if (line == "progress 0") Cal.CancelAlignment(); });
            // Only the last two lines are checked, because the run may log status and progress
            // before reaching the cancel point.
            Assert.Equal(new[] { "status RxVcoTuning: Alignment finished - Status: Cancel", "done Cancel" }, log.Skip(log.Count - 2));
            // Any intermediate progress value would mean the sweep went on past the point where it
            // was cancelled.
            Assert.DoesNotContain(log, l => l.StartsWith("progress") && l != "progress 0" && l != "progress 100");
        }

        [Fact]
        public void WorkerThreadReportsProgressStatusAndTheAlignmentsException()
        {
            var models = Models(false);
            // Single also fails the test if the receiver has no model, or more than one, with ID
            // 2.
            BaseCal model = models.Cast<BaseCal>().Single(c => c.ID == 2);
            int worker = 0;
            object[] resources = null;
            // Replaces the alignment body: it records the thread and resources it was given,
            // reports progress and a status, then throws to drive the error path.
            AlignMgr.AlignmentMethodDelegate method = (exec, res, options, e) =>
            {
                worker = Thread.CurrentThread.ManagedThreadId;
                resources = res;
                exec.ReportProgress(40);
                exec.ReportStatus(model, "half way");
                throw new InvalidOperationException("no signal");
            };
            // The alignment runs on a worker thread, so the log is only complete once
            // AlignmentCompleted has fired, hence wait.
            var log = RunLogged(() => models.RunSingleAlignment(model, method, new VcoPowerLevelCal.VcoPowerLevelAlignmentOptions(), Cal, 0, false), wait: true);
            // A thrown exception is reported twice (as a status line and as an exception event),
            // progress is still finished at 100, and the run ends with status Error.
            Assert.Equal(new[] { "status VcoPowerLevel: Alignment started", "progress 40", "status VcoPowerLevel: half way", "status Exception: no signal", "exception no signal",
                                 "progress 100", "status VcoPowerLevel: Alignment finished - Status: Error", "done Error" }, log);
            Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, worker);
            // The resources handed to the alignment are the receiver and then the source, in that
            // order.
            Assert.Equal(new object[] { mFixture.Receiver, mFixture.Source }, resources);
        }

        [Fact]
        public void AlignmentOptionsFilesHoldAlignAndVerifyOptionsOfEveryAlignment()
        {
            var withoutOptions = new List<string>();
            foreach (bool source in new[] { false, true })
            {
                // The models are copied to a list before the options files are read for each of
                // them.
                foreach (BaseCal cal in Models(source).Cast<BaseCal>().ToList())
                {
                    Type type = cal.AlignOptions.GetType();
                    // Options are looked up by the alignment's options type in the module's
                    // configuration; null means that alignment has no options entry.
                    AlignmentOptionsBase align = TRxModuleUtility.ReadAlignmentOptions(type, Models(source).TRxConfiguration);
                    AlignmentOptionsBase verify = TRxModuleUtility.ReadAlignmentVerifyOptions(type, Models(source).TRxConfiguration);
                    // Align and verify options must be present or absent together.
                    Assert.Equal(align == null, verify == null);
                    if (align == null)
                    {
                        withoutOptions.Add(cal.Name);
                        continue;
                    }
                    Assert.IsType(type, align);
                    // Options for a normal run never ask for a validation afterwards, while verify
                    // options ask for a quick one; the cast puts both sides of the comparison in
                    // the same type.
                    Assert.False(align.Validate);
                    Assert.Equal((double)ValidationModes.Quick, verify.ValidationMode);
                }
            }
            // Only the cal models that no alignment writes (GetAlignmentInfo has no method for them) lack options.
            Assert.Equal(new[] { "RxA-Bus", "RFBurst", "RfDanlCal", "A-Bus" }, withoutOptions);
        }

        #endregion

        #region Calibration storage

        /// <summary>
        /// The same table is checked in all four stores; the last row checks a second table through
        /// the file store.
        /// </summary>
        [Theory]
        [InlineData(false, CalDataSources.Factory, "2ndLOATTDefault")]
        [InlineData(false, CalDataSources.User, "2ndLOATTDefault")]
        [InlineData(false, CalDataSources.File, "2ndLOATTDefault")]
        [InlineData(false, CalDataSources.DebugFile, "2ndLOATTDefault")]
        [InlineData(false, CalDataSources.File, "PORT_FD1_DANL")]
        public void CalTablesWrittenToAStoreLoadBackTheSameAndAreGoneOnceDeleted(bool source, CalDataSources store, string tableName)
        {
            CalModelCollection models = Models(source);
            // Table numbers are the keys of GetAllTableInformation, found here by table name.
            int table = models.GetAllTableInformation().Single(t => t.Value == tableName).Key;
            models.GetTableData(table, 1, 1, out double original);
            // A fixed temp file is deleted first so a file left by an earlier run cannot be loaded
            // by mistake.
            models.FileAndPath = Path.Combine(Path.GetTempPath(), "w12-roundtrip.cal");
            File.Delete(models.FileAndPath);
            // Writes of default data are allowed only for this test and turned off again in
            // finally.
            models.AllowDefaultWrites = true;
            // Loading replaces the shared transceiver's cal model objects: put the originals back afterwards.
            var slots = (BaseCal[])typeof(CalModelCollection).GetField("mCalModelCollection", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(models);
            var originals = (BaseCal[])slots.Clone();
            try
            {
                // With an original value of 5: 6 is written to the store, the reset brings memory
                // back to 5, the load must give 6, and then 7 is set on the loaded model.
                models.SetTableData(table, 1, 1, original + 1);
                models.Cast<BaseCal>().ToList().ForEach(m => m.Selected = true);
                Assert.True(models.WriteCalModels(store, true));
                models.ResetTableData(table);
                models.GetTableData(table, 1, 1, out double reset);
                Assert.Equal(original, reset);

                Assert.True(models.LoadCalModels(store, true));
                models.GetTableData(table, 1, 1, out double loaded);
                Assert.Equal(original + 1, loaded);
                models.SetTableData(table, 1, 1, original + 2);   // the loaded model takes new values as well
                models.GetTableData(table, 1, 1, out loaded);
                Assert.Equal(original + 2, loaded);
                var all = models.Cast<BaseCal>().ToList();
                // After the load each model must report this store as its source, have a file
                // there and hold some data.
                Assert.All(all, m => Assert.True(m.DataSource == store && models.FilePresent(m, store) && m.DataSize > 0, m.Name));
                if (store != CalDataSources.DebugFile)
                    Assert.True(models.FileSystemSize(store) >= all.Sum(m => m.DataSize) + (all.Count + 1) * 128);

                // ResetTableData(0) empties the user and factory stores; the others are deleted directly. A missing file loads nothing.
                if (store == CalDataSources.Factory || store == CalDataSources.User)
                    models.ResetTableData(0);
                else
                    models.DeleteCalModels(store, true);
                // Models are selected again so the load tries every one of them.
                models.Cast<BaseCal>().ToList().ForEach(m => m.Selected = true);
                Assert.False(models.LoadCalModels(store, true));
                // FilePresent is checked by model ID here, after the model objects may have been
                // replaced.
                Assert.All(all, m => Assert.False(models.FilePresent(m.ID, store), m.Name));
            }
            finally
            {
                // Everything is selected so the delete removes every model's file from this store.
                models.Cast<BaseCal>().ToList().ForEach(m => m.Selected = true);
                models.DeleteCalModels(store, true);   // the user store is read again at the next start
                // Copying into the live array puts the original model objects back into the
                // collection.
                originals.CopyTo(slots, 0);
                models.Cast<BaseCal>().ToList().ForEach(m => m.Selected = false);
                // Resets the table changed above; the models are first deselected.
                models.ResetTableData(table);
                models.AllowDefaultWrites = false;
            }
        }

        /// <summary>
        /// Each value is a byte offset into the written file to damage, or -1 to load with no file
        /// present.
        /// </summary>
        [Theory]
        [InlineData(200)]   // in the directory entry: the directory hash fails and the directory is cleared
        [InlineData(300)]   // in the file data: the file hash fails and the file is dropped
        [InlineData(-1)]    // no file at all
        public void DamagedOrMissingCalFileLoadsNothing(int damagedByte)
        {
            CalModelCollection models = Models(false);
            BaseCal model = models.Cast<BaseCal>().Single(c => c.ID == 2);
            models.FileAndPath = Path.Combine(Path.GetTempPath(), "w12-damaged.cal");
            File.Delete(models.FileAndPath);
            models.AllowDefaultWrites = true;
            model.Selected = true;
            try
            {
                if (damagedByte >= 0)
                {
                    // Only the selected model, ID 2, is written.
                    models.WriteCalModels(CalDataSources.File);
                    byte[] bytes = File.ReadAllBytes(models.FileAndPath);
                    // XOR with 0x5A flips four bits, so the byte always differs from its written
                    // value.
                    bytes[damagedByte] ^= 0x5A;
                    File.WriteAllBytes(models.FileAndPath, bytes);
                }
                Assert.False(models.LoadCalModels(CalDataSources.File));
                Assert.False(models.FilePresent(model, CalDataSources.File));
                // A failed load must leave the collection's existing model object in place rather
                // than replacing it.
                Assert.Same(model, models.Cast<BaseCal>().Single(c => c.ID == 2));
            }
            finally
            {
                model.Selected = false;
                models.AllowDefaultWrites = false;
            }
        }

        [Fact]
        public void CalDataHoldingATypeOtherThanCalDataIsNotRead()
        {
            var stream = new MemoryStream();
            // A serialized Hashtable stands in for data of the wrong type.
            new BinaryFormatter().Serialize(stream, new System.Collections.Hashtable());
            Assert.Throws<SerializationException>(() => RfDanlCal.Deserialize(stream.ToArray()));
        }

        [Fact]
        public void TableNumbersReachEachCalModelsTablesAndTheCalibrationInformationTable()
        {
            CalModelCollection models = Models(false);
            var info = models.GetAllTableInformation();
            // Table 0 is the calibration information table, and GetTableInformation(-1) names it
            // too.
            Assert.Equal("CalibrationInformationTable", info[0]);
            Assert.Equal(models.GetTableInformation(-1)[0], info[0]);
            BaseCal model = models.Cast<BaseCal>().Single(c => c.ID == 2);
            int table = info.Single(t => t.Value == "2ndLOATTDefault").Key;
            // The collection's GetTableInformation is given the model ID, 2, and must match the
            // model's own table information.
            Assert.Equal(model.GetTableInformation()[1], models.GetTableInformation(2)[1]);
            // GetTableSize returns rows times columns; these tables have two columns, so the size
            // is twice the row count.
            Assert.Equal(model.DataContent.Tables[0].Rows.Count * 2, models.GetTableSize(table, out int rows, out int columns));
            Assert.Equal(2, columns);

            var calInfo = models.GetCalibrationInformationTable();
            // The calibration information table has one row per entry in
            // GetCalibrationInformationTable, also two columns wide.
            Assert.Equal(calInfo.Length * 2, models.GetTableSize(0, out rows, out columns));
            int row = Array.FindIndex(calInfo, i => i.CalName == "VcoPowerLevel");
            double temperature = model.Temperature;
            try
            {
                // Column 0 of a model's row in table 0 is its temperature: writing 33.5 there
                // changes model.Temperature.
                models.SetTableData(0, row, 0, 33.5);
                models.GetTableData(0, row, 0, out double read);
                Assert.Equal(33.5, read);
                Assert.Equal(33.5, model.Temperature);
            }
            finally
            {
                // The model's temperature is restored even if an assertion fails.
                models.SetTableData(0, row, 0, temperature);
            }
            // A table number 1000 past the largest known one must be rejected with a "not
            // supported" message.
            var error = Assert.ThrowsAny<Exception>(() => models.GetTableSize(info.Keys.Max() + 1000, out rows, out columns));
            Assert.Contains("is not supported", error.Message);
        }

        [Theory]
        [InlineData(CalDataSources.Factory)]
        [InlineData(CalDataSources.File)]
        public void TestNvStorageReadsBackWhatItWrote(CalDataSources store)
        {
            CalModelCollection models = Models(false);
            models.FileAndPath = Path.Combine(Path.GetTempPath(), "w12-nv.cal");
            // The flash is written through the block stream in whole 1024-byte buffers, here three of them.
            Assert.True(models.TestNvStorage(store, 20 * 0x10000, 3 * 1024));
        }

        #endregion

        #region Alignment data files

        [Fact]
        public void AlignmentDataFilesAreWrittenUnderTheFolderTheCodeNames()
        {
            // A GUID in "N" form (32 hex digits, no hyphens) makes the folder unique for each run.
            string root = Path.Combine(Path.GetTempPath(), "w12-data-" + Guid.NewGuid().ToString("N"));
            // The current directory is saved because the DataSaveUtil check changes it.
            string cwd = Environment.CurrentDirectory;
            Directory.CreateDirectory(root);
            try
            {
                // The folder the alignments name: TestData\Module_<serial>_DCP<rev>__MSOP<rev>\Rx<alignment>\<temperature>Deg.
                var creator = new AlignmentDataSaverDirectoryCreator(mFixture.Transceiver, false, "VCOTuning", string.Empty, false, 25);
                // The temperature 25 appears as "25.00Deg", and the folder is built with
                // backslashes and is relative until a root folder is set.
                Assert.Equal(string.Format("TestData\\Module_{0}_DCP{1}__MSOP{2}\\RxVCOTuning\\25.00Deg", mFixture.Transceiver.SerialNumber,
                    mFixture.Receiver.DownConverter.BoardRevision, mFixture.Source.Modulator.BoardRevision), creator.CreatDirectory());

                // Its root folder can be chosen; IQ data saved through the data processors land there.
                creator.RootFolerName = root + Path.DirectorySeparatorChar;
                // The file name comes from the data's Sufix "If" and "IQ" with the "csv"
                // extension, giving "IfIQ.csv" in the creator's folder.
                var pathor = new GetFileNameWithLocalPath { DirectoryCreator = creator, SufixName = "csv" };
                var iq = new ComplexDataBase { Data = new[] { new[] { new Complex(1, -2), new Complex(0.5, 3) } }, Sufix = "If" };
                Assert.False(new TextDataSaver { Pathor = pathor, MessageCreator = new ComplexSaverIQ(iq) }.Save());   // false: no error
                Assert.StartsWith(root, pathor.DirectoryName);
                // Each complex sample becomes one "real,imaginary," line, so (1, -2) is written as
                // "1,-2,"; the expected text ends with a newline after the last sample and one
                // more.
                Assert.Equal(string.Join(Environment.NewLine, "1,-2,", "0.5,3,", "", ""), File.ReadAllText(pathor.DirectoryName + "\\IfIQ.csv"));

                // DataSaveUtil names TestData relative to the current directory.
                Environment.CurrentDirectory = root;
                // Save is given a name without an extension and the header text; ".csv" and a
                // trailing newline are added to form the file checked below.
                Assert.True(DataSaveUtil.Save("ifbwlist", "freq, band,", false));
                Assert.Equal("freq, band," + Environment.NewLine, File.ReadAllText(Path.Combine(root, "TestData\\ifbwlist.csv")));
            }
            finally
            {
                // The current directory is restored before the delete so the root folder is no
                // longer the process's current directory.
                Environment.CurrentDirectory = cwd;
                Directory.Delete(root, true);
            }
        }

        #endregion

        [Fact]
        public void PowerSensorZeroEndsWithAnErrorWhenTheSensorDoesNotAnswer()
        {
            // Zero runs on a pool thread so the test can limit how long it waits for it.
            Task zero = Task.Run(() => new USBPwrSensor(0).Zero(false));
            // Wait rethrows the task's failure wrapped in an AggregateException; if Zero is still
            // running after 10 seconds, Wait returns false instead and the assertion fails.
            Assert.Throws<AggregateException>(() => zero.Wait(TimeSpan.FromSeconds(10)));
        }
    }
}
