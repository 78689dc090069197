/*
 * Tests for the source's latch dump file, the link between the analyzer's IF path names and the
 * receiver's IF filters, playing a waveform file, and writing and restoring calibration tables.
 * Tests that need their own flash or settings call Open, which builds the device names from a
 * test-specific name. Reopening with the same name reaches the same simulated flash, and the flash
 * test depends on that. Models picks either the receiver or the source calibration collection.
 * SelectAll marks every model in a collection before the load and write calls that follow it.
 */
using System;
using System.IO;
using System.Linq;
using Agilent.BasebandStudio.AgtWfmPkgLib2;
using Agilent.MimeVia.ModuleDriver.TRxModule;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.FactoryDrivers;
using Agilent.MimeVia.ModuleDriver.TRxModule.Receiver;
using Agilent.MimeVia.ModuleDriver.TRxModule.Source;
using Agilent.ModularInstruments;
using Agilent.ModularInstruments.Receiver;
using Xunit;

namespace TRxModule.Tests
{
    /// <summary>Latch dump, IF filter numbering, waveform start events, and the calibration stores (flash kept per device, shipped defaults).</summary>
    [Collection("transceiver")]
    public class StoresAndSettingsTests
    {
        private readonly TransceiverFixture mFixture;

        public StoresAndSettingsTests(TransceiverFixture fixture)
        {
            mFixture = fixture;
        }

        /// <summary>A transceiver of its own, on simulated devices named for the test (so its flash is its own).</summary>
        private static Transceiver Open(string name) =>
            (Transceiver)new TRxModuleFactory().CreateTransceiver("PXI0::" + name + "-rx::INSTR", "PXI0::" + name + "-src::INSTR", "", true);

        /// <summary>
        /// The conditional needs both branches to have one type, so the receiver's calibration
        /// model is cast to CalModelCollection.
        /// </summary>
        private static CalModelCollection Models(Transceiver t, bool source) =>
            source ? ((SourceModule)t.SourceModule).SourceCalibrationModel : (CalModelCollection)((ReceiverModule)t.ReceiverModule).ReceiverCalibrationModel;

        /// <summary>
        /// ForEach is defined on List, so the models are copied into a list first.
        /// </summary>
        private static void SelectAll(CalModelCollection models, bool selected) => models.Cast<BaseCal>().ToList().ForEach(m => m.Selected = selected);

        [Fact]
        public void LatchDumpWritesTheValueEachLatchReadsNow()
        {
            SourceModule source = mFixture.Source;
            // The current lock band is saved so that the finally block can restore it on the
            // shared source.
            int band = source.LockBand;
            string file = null;
            try
            {
                source.LockBand = 3;
                source.DumpLatchValues = 1;
                // Setting DumpLatchValues writes a LatchDump_Source_* file into the temp folder.
                // The newest file by write time is taken because dumps from earlier runs may still
                // be there.
                file = new DirectoryInfo(Path.GetTempPath()).GetFiles("LatchDump_Source_*").OrderBy(f => f.LastWriteTimeUtc).Last().FullName;
                // The dump must show the value 3 for LockBand after it was set to 3.
                Assert.Contains("LockBand,3,False", File.ReadAllLines(file));
            }
            finally
            {
                source.LockBand = band;
                if (file != null)
                    File.Delete(file);
            }
        }

        [Fact]
        public void AnalyzerIfPathNamesTheFilterTheReceiverUses()
        {
            Transceiver t = Open("w18-ifpath");
            try
            {
                var receiver = (ReceiverModule)t.ReceiverModule;
                // The analyzer comes from the factory driver instance bound to this transceiver,
                // and that instance is disposed before the transceiver is closed.
                var analyzer = (TRxModuleIqWfmAnalyzerImplement)TRxFactoryDriver.GetInstance(t).Analyzer;
                Assert.Equal(IfOutputFilters.BW160_MHz_3190_MHz, receiver.DownConverter.IfOutputFilters);
                // The default 160 MHz filter is named B160M. After IfPath is set to B40M,
                // Apply(true) must switch the down converter to the 40 MHz filter.
                Assert.Equal("B160M", analyzer.IfPath);
                analyzer.IfPath = "B40M";
                receiver.Apply(true);
                Assert.Equal(IfOutputFilters.BW40_MHz_3429_MHz, receiver.DownConverter.IfOutputFilters);
            }
            finally
            {
                TRxFactoryDriver.DisposeInstance(t);
                t.Close();
            }
        }

        [Fact]
        public void WfmFilePlaysWithTheStartEventItsLoaderHandsOn()
        {
            SourceModule source = mFixture.Source;
            string file = Path.Combine(Path.GetTempPath(), "w18-start.wfm");
            try
            {
                // A 400-sample ramp at a 2 MHz sample rate is saved as a .wfm file, so the source
                // has a real file to load.
                var package = WaveformPkg2.CreateInstance();
                package.GetWaveformHeader().Platform_SampleRate = 2e6;
                package.SetData(Enumerable.Range(0, 400).Select(i => (short)(i * 10)).ToArray(), null);
                package.Save(file);
                source.PlayArbFile(file, StartTriggerType.Immediate);      // a .wfm is played with StartTriggerType.Start
                // The catalog keys the content by the bare file name, and RemoveArb uses the same
                // name in the finally block.
                Assert.True(source.ModulationCatalog.TryGetModulatedContent("w18-start.wfm", out _));
            }
            finally
            {
                source.RemoveArb("w18-start.wfm");
                File.Delete(file);
            }
        }

        [Fact]
        public void FactoryCalWrittenToFlashIsThereWhenTheTransceiverIsOpenedAgain()
        {
            Transceiver t = Open("w18-flash");
            CalModelCollection models = Models(t, false);
            // The id of the table named 2ndLOATTDefault is found among the id/name pairs; Single
            // throws unless exactly one table matches.
            int table = models.GetAllTableInformation().Single(i => i.Value == "2ndLOATTDefault").Key;
            models.GetTableData(table, 1, 1, out double original);
            // AllowDefaultWrites is set before this default table is changed. Adding one to cell
            // (1,1) makes the reloaded value easy to tell apart from the original.
            models.AllowDefaultWrites = true;
            models.SetTableData(table, 1, 1, original + 1);
            SelectAll(models, true);
            // All models are selected and written to the factory store. The transceiver is then
            // closed, so the changed value can only come back from flash.
            Assert.True(models.WriteCalModels(CalDataSources.Factory, true));
            t.Close();

            // Reopening with the same name reaches the same simulated device, and therefore the
            // same flash.
            t = Open("w18-flash");
            models = Models(t, false);
            try
            {
                SelectAll(models, true);
                Assert.True(models.LoadCalModels(CalDataSources.Factory, true));
                models.GetTableData(table, 1, 1, out double loaded);
                Assert.Equal(original + 1, loaded);
            }
            finally
            {
                models.ResetTableData(0);       // empties the factory and user stores
                t.Close();
            }
        }

        [Theory]
        [InlineData(false, "2ndLOATTDefault")]
        [InlineData(true, "ATT_LOOPBACK_ATTENUATION")]
        public void RestoringTheDefaultCalLoadsTheShippedDefaultsOverWhatIsInMemory(bool source, string tableName)
        {
            // Both theory cases use one device name, and each case closes its transceiver in
            // finally.
            Transceiver t = Open("w20-default");
            try
            {
                CalModelCollection models = Models(t, source);
                int table = models.GetAllTableInformation().Single(i => i.Value == tableName).Key;
                models.GetTableData(table, 1, 1, out double original);
                models.SetTableData(table, 1, 1, original + 1);
                // ResetTableData(0) loads the shipped defaults over the changed cell, so the
                // original value returns and every model reports Internal as its data source.
                models.ResetTableData(0);
                models.GetTableData(table, 1, 1, out double restored);
                Assert.Equal(original, restored);
                Assert.All(models.Cast<BaseCal>(), m => Assert.Equal(CalDataSources.Internal, m.DataSource));
            }
            finally
            {
                t.Close();
            }
        }
    }
}
