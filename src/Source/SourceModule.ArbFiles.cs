/*
 * Loads I/Q waveform files and plays them on channel 0 of the baseband generator's arb.
 * PlayArbFile and PlayArb4Wfm drive the hardware directly: they stop the generator, read the
 * samples, clear and reset the arb, and build a one-field sequence over a new memory segment. They
 * then apply registers, write the samples and start again. The LoadVsgWaveform methods instead
 * parse a file by its extension and hand the data to upload methods under a reference name, which
 * PlayArbFile_WAVEFORM then plays with PlayArb. A .WAVEFORM file needs .HEADER and .MARKERS files
 * beside it, and .wfm data is checked against the license before it is used.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using System.Xml.XPath;
using System.Linq;
using System.Text.RegularExpressions;

using Agilent.MimeVia.ModuleDriver.Model.ConCite;
using Agilent.MimeVia.ModuleDriver.Core;
using Agilent.MimeVia.ModuleDriver.Common;
using Agilent.MimeVia.ModuleDriver.Common.IO;
using Agilent.MimeVia.ModuleDriver.TRxModule.Common;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.BBG;
using Agilent.MimeVia.ModuleDriver.TRxModule.Source.Modulation;
using Agilent.ModularInstruments.Core.Module;
using Agilent.ModularInstruments.M9214.MoonstoneAPI;
using Agilent.Backus.DigitalIO.V1M0.StaticCalls;
using Agilent.Auxiliary.Common.Common.Interfaces.Settings;
using Agilent.Backus.Control.Clocks.ModCtrlClock.Interfaces;
using Agilent.MimeVia.ModuleDriver.Core.DigIO;
using Agilent.Backus.Control.Clocks.ModCtrlClock.V1M0.StaticCalls;
using Agilent.Backus.Digital.StaticRegister.V1;
using Agilent.Auxiliary.Common.Module.Interfaces;
using Agilent.Backus.DigitalIO.V1M0.Interfaces;
using Agilent.ModularInstruments;
using Agilent.ModularInstruments.Receiver;
using Agilent.ModularInstruments.Source;
using Agilent.Backus.FpgaServices.V1.Commands;
using Agilent.Backus.FpgaServices.V1.Interfaces;

using Agilent.ModularInstruments.Trigger;
using Agilent.Etms.Common.MeasurementDrivers.MesAdapters.A1450xMes.Interfaces.DataSet;
using Agilent.MimeVia.ModuleDriver.Features;
using Agilent.MimeVia.ModuleDriver.Core.License;
using Agilent.Etms.Common.Drivers.InstallConfigurationService;
using Agilent.Etms.Common.Drivers.InstallConfigurationService.Interfaces;
using Agilent.BasebandStudio.AgtWfmPkgLib2;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Source
{
    public partial class SourceModule : CommonParentModule, Modulation.IArbSequence, IModule, ISource, IImpairments
    {
        /// <summary>
        /// Chains to the constructor that takes a transceiver, passing null for it.
        /// </summary>
        public SourceModule(string moduleName, int deviceID, Agilent.ModularInstruments.Common.IO.ISession visaSession,
            Agilent.ModularInstruments.Core.Register.IRegDriver regDriver, Dictionary<string, string> options)
            : this((Transceiver)null, moduleName, deviceID, visaSession, regDriver, options)
        {
        }

        #region Methods

        #region PlayArb
        /// <summary>
        /// A name ending in .txt is read as whitespace-separated numbers in the invariant culture;
        /// any other name is read as 16-bit values in I, Q order. Either way at most 2097152 values
        /// are read, and the rest of the file is ignored.
        /// </summary>
        public void PlayArbFile(String FileName, StartTriggerType StartEvent, double sampleRate, int seqMarks = 0,
            int fieldMarks = 0)
        {
            m_BBG.Stop();

            // The match is case-sensitive, so a name ending in .TXT is read as binary.
            bool bASCII = FileName.EndsWith(".txt");

            int i = 0;
            Array packedArray;
            if (bASCII)
            {
                Stream fileStream = TRxModuleUtility.ReadFromFileOrEmbeddedResource(FileName, FileName, TRxConfiguration);
                StreamReader sr = new StreamReader(fileStream);
                const int maxWaves = 2097152;
                double[] samples = new Double[maxWaves];

                while (i < maxWaves)
                {
                    string line = sr.ReadLine();
                    if (line == null)
                        break;

                    // Splitting with null separators splits on any whitespace, so a line can hold
                    // several values; for example, "0.5 -0.25" adds two values.
                    string[] itemLine = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);

                    foreach (string s in itemLine)
                    {
                        samples[i] = Double.Parse(s, System.Globalization.CultureInfo.InvariantCulture);
                        // This break only leaves the foreach; the while condition then ends the
                        // outer loop at the same limit.
                        if (++i == maxWaves)
                            break;
                    }
                }
                sr.Close();
                fileStream.Close();
                packedArray = samples;
            }
            else
            {
                BinaryReader2 br = new BinaryReader2(TRxModuleUtility.ReadFromFileOrEmbeddedResource(FileName, FileName, TRxConfiguration));
                const int maxWaves = 2097152; // 16 bit for I, and 16 bit for Q (all in one in order I, Q ,I, Q,...)

                short[] samples = new short[maxWaves];

                // The value is stored before the end-of-file check, so the last value read is
                // kept. i counts values, not I/Q pairs.
                while (i < maxWaves)
                {
                    samples[i++] = br.ReadInt16();
                    if (br.AtEof())
                        break;
                    if (i == maxWaves)
                        break;
                }

                br.Close();
                packedArray = samples;
            }
            // Each sample is an I/Q pair, and integer division rounds down; for example, 10 values
            // give 5 samples and 11 values also give 5.
            uint numSamples = (uint)(i / 2);

            Arb arb = m_BBG.Channels[0].Arb;
            // These lists are cleared before MaxFreeBlock is read, so that reading reflects the
            // emptied block RAM list.
            arb.SequenceList.Clear();
            arb.BlockRamSegmentList.Clear();

            ArbDataFormat dataFormat = bASCII
                ? ArbDataFormat.ASCII
                : ArbDataFormat.IQ16BitSigned;

            int MaxBlocks = arb.BlockRamSegmentList.MaxFreeBlock;

            // For the two formats chosen above, the test compares half the sample count, rounded
            // up, with MaxFreeBlock; for example, 5 samples count as 3. Above that limit the
            // segment goes to DRAM instead of block RAM.
            bool useDram = (long)(dataFormat == ArbDataFormat.IQ64Bit ? numSamples : (numSamples + 1) / 2) > MaxBlocks;

            arb.Reset();

            // Markers are cleared and RmsModulation is fixed at 1.0 for these files, unlike the
            // header-driven paths below.
            SetupMarker(0, 0, 0);
            m_BBG.Channels[0].SampleRate = sampleRate;
            RmsModulation = 1.0;

            MemorySegment memSegment = new MemorySegment(numSamples, dataFormat);
            ArbDataSource dStream = ArbDataSource.BlockRam;

            if (useDram)
            {
                dStream = ArbDataSource.Dram;

                try
                {
                    // A DRAM allocation failure arrives as ApplicationException and is rethrown
                    // with the file name added.
                    arb.DramSegmentList.Add(memSegment);
                }
                catch (ApplicationException e)
                {
                    throw new Exception("Failed to allocate arb memory for file " + FileName + "in SourceModule.PlayArb.", e);
                }
            }
            else
            {
                arb.BlockRamSegmentList.Add(memSegment);
            }

            // One sequence with one field that covers the whole segment; seqMarks and fieldMarks
            // pass straight through as the sequence and field marks.
            Sequence sequence = new Sequence(
                            new FieldList {
                                new Field(
                                    false,
                                    memSegment.DataFormat,
                                    dStream,
                                    numSamples,
                                    fieldMarks,
                                    0,
                                    memSegment
                                    )
                                },
                            seqMarks
                            );

            arb.SequenceList.Add(sequence);
            // The sequence and registers are applied before SetMemory, so the segment is placed
            // before the samples are written into it.
            arb.Apply(RegDriver, false);
            Apply();

            // Writes all i values read, starting at offset 0 of the segment, with the element type
            // matching how the file was parsed.
            if (bASCII)
                arb.SetMemory(memSegment, 0, new ArraySegment<double>((double[])packedArray, 0, i), true);
            else
                arb.SetMemory(memSegment, 0, new ArraySegment<short>((short[])packedArray, 0, i), true);

            // After the write, a DRAM segment is removed from the list; a block RAM segment stays
            // listed.
            if (useDram)
            {
                arb.DramSegmentList.Remove(memSegment);
            }

            m_BBG.Start();
        }

        public void PlayArbFile_WAVEFORM(string ArbFile, bool playShortWaveform = false, double shortWaveformStart = 0, double shortWaveformDuration = 0.001)
        {

            // Upper-casing makes the extension check case-insensitive.
            if (!ArbFile.ToUpper().EndsWith(".WAVEFORM"))
            {
                throw new Exception("the ARB file is not a WAVEFORM file");
            }
            // A separator is appended because the loaders join the path and the file name by plain
            // concatenation.
            String filePath = Path.GetDirectoryName(ArbFile) + Path.DirectorySeparatorChar;
            String fileName = Path.GetFileName(ArbFile);

            // The names passed to PlayArb must equal the names the loaders choose when given an
            // empty reference: fileName for a full load and fileName + "Short" for a short one.
            if (playShortWaveform)
            {
                LoadShortVsgWaveform("", filePath, fileName, shortWaveformStart, shortWaveformDuration);
                PlayArb(fileName + "Short", StartTriggerType.OFF);
            }
            else
            {
                LoadVsgWaveform("", filePath, fileName);
                PlayArb(fileName, StartTriggerType.OFF);
            }


        }

        /// <summary>
        /// New 10/04/2017
        /// VSG like LoadWaveform command to load waveform as Arb waveforms
        /// Supports Secure WFM, Signal Studio Waveform and BIN files
        /// </summary>
        /// <param name="referenceNameInput"></param>
        /// <param name="filePath"></param>
        /// <param name="fileName"></param>
        public void LoadVsgWaveform(string referenceNameInput, string filePath, string fileName)
        {
            try
            {
                // An empty reference name falls back to the file name.
                String referenceName = referenceNameInput.Length == 0 ? fileName : referenceNameInput;

                // Extensions are matched as case-insensitive substrings and the first match wins;
                // for example, "a.wfm.bin" takes the encrypted path.
                if (fileName.ToUpper().Contains(".WFM") || fileName.ToUpper().Contains(".SECUREWAVE"))
                {
                    // Any arb already stored under the reference name is removed before the new
                    // upload.
                    RemoveArb(referenceName);
                    UploadEncryptedArb(referenceName, filePath + fileName);
                }

                else if (fileName.ToUpper().Contains(".WAVEFORM"))
                {
                    LoadVsgWaveform_WAVEFORM(referenceName, filePath, fileName, false);  // Full waveform
                }

                else if (fileName.ToUpper().Contains(".BIN"))
                {
                    BinaryFileReader fileReader = new BinaryFileReader(filePath + fileName, BinaryFileReader.BinaryFileFormats.Auto);
                    ModularInstruments.Source.BinaryFileFormats FormatType = ModularInstruments.Source.BinaryFileFormats.InterleavedSignedInt16;

                    // Detected formats map one to one. Unknown maps to interleaved signed 16-bit,
                    // and Auto keeps that same default.
                    switch (fileReader.Format)
                    {
                        case (BinaryFileReader.BinaryFileFormats.InterleavedDoublePlusMarkers):
                            FormatType = ModularInstruments.Source.BinaryFileFormats.InterleavedDoublePlusMarkers;
                            break;

                        case (BinaryFileReader.BinaryFileFormats.InterleavedDouble):
                            FormatType = ModularInstruments.Source.BinaryFileFormats.InterleavedDouble;
                            break;

                        case (BinaryFileReader.BinaryFileFormats.InterleavedSingle):
                            FormatType = ModularInstruments.Source.BinaryFileFormats.InterleavedSingle;
                            break;

                        case (BinaryFileReader.BinaryFileFormats.Unknown):
                            FormatType = ModularInstruments.Source.BinaryFileFormats.InterleavedSignedInt16;
                            break;

                        case (BinaryFileReader.BinaryFileFormats.InterleavedSignedInt16):
                            FormatType = ModularInstruments.Source.BinaryFileFormats.InterleavedSignedInt16;
                            break;

                        case (BinaryFileReader.BinaryFileFormats.Auto):
                            break;
                    }

                    // Uploads with the channel's current sample rate and RmsModulation, a scale of
                    // 1.0 and no pulse or ALC markers.
                    UploadArbFile(referenceName, filePath + fileName, FormatType, BBG.Channels[0].SampleRate, RmsModulation, 1.0,
                        Marker.None, Marker.None, 0);
                }
                else
                {
                    throw new Exception("Upsupported Waveform Type!");
                }
            }
            catch (Exception exception)
            {
                throw exception;
            }
        }

        /// <summary>
        /// Only .WAVEFORM files can be loaded in part; encrypted files are rejected and any other
        /// extension throws.
        /// </summary>
        public void LoadShortVsgWaveform(string referenceNameInput, string filePath, string fileName, double startTime, double timeToLoad)
        {
            if (fileName.ToUpper().Contains(".WFM") || fileName.ToUpper().Contains(".SECUREWAVE"))
            {
                throw new Exception("Can not load short version of Signal Studio Waveform");
            }

            else if (fileName.ToUpper().Contains(".WAVEFORM"))
            {
                String referenceName = referenceNameInput.Length == 0 ? fileName + "Short" : referenceNameInput;
                LoadVsgWaveform_WAVEFORM(referenceName, filePath, fileName, true, startTime, timeToLoad);
            }
            else
            {
                throw new Exception("Upsupported Waveform Type!");
            }
        }


        /// <summary>
        /// Reads the header, samples and markers from three files that share a base name. It loads
        /// from startTime for timeToLoad seconds, or the whole file when loadShort is false, and
        /// replaces the arb stored under referenceName.
        /// </summary>
        public void LoadVsgWaveform_WAVEFORM(string referenceName, string filePath, string fileName, bool loadShort = false, double startTime = 0, double timeToLoad = 0.001)
        {
            try
            {
                // Replaces the .WAVEFORM extension case-insensitively; for example, sig.waveform
                // becomes sig.HEADER.
                string headerFileName = Regex.Replace(fileName, @"\.WAVEFORM", ".HEADER", RegexOptions.IgnoreCase);
                FileStream headFileStream = new FileStream(filePath + headerFileName, FileMode.Open, FileAccess.Read);
                BinaryReader headBinaryReader = new BinaryReader(headFileStream);
                byte[] headStreamFile = headBinaryReader.ReadBytes((int)headBinaryReader.BaseStream.Length);
                headBinaryReader.Close();
                headFileStream.Close();

                WaveformHeader waveformHeader = Agilent.BasebandStudio.AgtWfmPkgLib2.WaveformPkg2.CreateInstance().GetWaveformHeader();
                waveformHeader.Header = headStreamFile;

                double SampleRate = waveformHeader.Platform_SampleRate;
                double RmsValue = waveformHeader.Platform_RMS;
                // The header's runtime scaling is divided by 100, so 70 becomes 0.7.
                double ScaleValue = (float)waveformHeader.Platform_RuntimeScaling / 100;
                bool UseOption = waveformHeader.Base_RequiredOption != 0 ? true : false;
                string LicenseSpecifications = waveformHeader.License_Specification;
                string WaveformId = waveformHeader.Base_UniqueWaveformId.ToString();

                // Routing bytes 1 to 4 select markers One to Four; any other value means no
                // marker. The same rule applies to ALC hold below.
                byte PulseData = waveformHeader.Platform_PulseRouting;
                Marker pulseMarker;
                switch (PulseData)
                {
                    case (byte)1:
                        pulseMarker = Marker.One;
                        break;
                    case (byte)2:
                        pulseMarker = Marker.Two;
                        break;
                    case (byte)3:
                        pulseMarker = Marker.Three;
                        break;
                    case (byte)4:
                        pulseMarker = Marker.Four;
                        break;
                    default:
                        pulseMarker = Marker.None;
                        break;
                }
                byte alcHoldData = waveformHeader.Platform_AlcHoldRouting;
                Marker alcHoldMarker;
                switch (alcHoldData)
                {
                    case (byte)1:
                        alcHoldMarker = Marker.One;
                        break;
                    case (byte)2:
                        alcHoldMarker = Marker.Two;
                        break;
                    case (byte)3:
                        alcHoldMarker = Marker.Three;
                        break;
                    case (byte)4:
                        alcHoldMarker = Marker.Four;
                        break;
                    default:
                        alcHoldMarker = Marker.None;
                        break;
                }

                FileInfo fileInfo = new FileInfo(filePath + fileName);
                // The file holds 2-byte values interleaved as I, Q, so each sample takes two
                // values. For example, an 8,000,000-byte file is 4,000,000 values, which is
                // 2,000,000 samples and 2 s at 1 MHz.
                long waveformLength = fileInfo.Length / 2;  // Number of  2-Byte numbers
                double waveformTime = waveformLength / (2.0 * SampleRate);

                if (!loadShort)
                {
                    startTime = 0;
                    timeToLoad = waveformTime;
                }
                // A window that runs past the end of the file throws; for example, with a 2 s
                // file, startTime 1.5 with timeToLoad 0.6 fails.
                if (waveformTime < timeToLoad + startTime)
                {
                    throw new Exception("Waveform shorter than requested time");
                }

                waveformLength = (int)(timeToLoad * (SampleRate) * 2);
                int startStep = (int)(startTime * (SampleRate) * 2);
                if (waveformLength % 2 == 1)
                {
                    waveformLength = waveformLength + 1;
                }
                if (startStep % 2 == 1)
                {
                    startStep = startStep + 1;
                }

                FileStream fileStream = new FileStream(filePath + fileName, FileMode.Open, FileAccess.Read);
                BinaryReader binaryReader = new BinaryReader(fileStream);
                double[] waveformData = new double[waveformLength];
                try
                {
                    for (int i = 0; i < startStep; ++i)
                    {
                        // Skips startStep values of 2 bytes each.
                        binaryReader.ReadBytes(2);
                    }
                    byte[] dataBuffer = new byte[2];
                    for (int i = 0; i < waveformLength; ++i)
                    {
                        dataBuffer = binaryReader.ReadBytes(2);
                        Array.Reverse((Array)dataBuffer);  //need convert from Big-Endian to Little-Endian
                        waveformData[i] = (float)System.BitConverter.ToInt16(dataBuffer, 0) / 32768.0;  // normalize to -1 to 1 range
                    }
                }

                finally
                {
                    //Close I2 file binary reader and file stream
                    binaryReader.Close();
                    fileStream.Close();
                }

                FileStream fileStream2 = null;
                BinaryReader binaryReader2 = null;
                byte[] markerData_byte = null;
                try
                {
                    string markerFileName = Regex.Replace(fileName, @"\.WAVEFORM", ".MARKERS", RegexOptions.IgnoreCase);
                    fileStream2 = new FileStream(filePath + markerFileName, FileMode.Open, FileAccess.Read);
                    binaryReader2 = new BinaryReader(fileStream2);
                    // The markers file has one byte per sample, so its offset and count are half
                    // the value counts used above.
                    markerData_byte = new byte[waveformLength / 2];
                    for (int i = 0; i < startStep / 2; ++i)
                    {
                        binaryReader2.ReadByte();
                    }
                    for (int i = 0; i < waveformLength / 2; ++i)
                    {
                        markerData_byte[i] = binaryReader2.ReadByte();
                    }
                }
                finally
                {
                    // Close marker file binary reader and file stream
                    if (binaryReader2 != null) binaryReader2.Close();
                    if (fileStream2 != null) fileStream2.Close();
                }

                // Removes the old arb under the name, then uploads with the header's rate, RMS,
                // scaling, marker routing, option flag and license data.
                RemoveArb(referenceName);
                UploadArbDoublesWithMarkers(referenceName, ref waveformData, ref SampleRate, RmsValue,
            ScaleValue, markerData_byte, pulseMarker, alcHoldMarker, UseOption,
            LicenseSpecifications, 0);
            }
            catch (Exception exception)
            {
                throw exception;
            }
        }

        /// <summary>
        /// Looks at the enabled triggers on the parent module whose output source name contains
        /// SeqMark, then at those containing FieldMark. Only the first match counts, and a SeqMark
        /// match returns before field marks are checked. Mark 1 to 4 becomes bit 1, 2, 4 or 8; for
        /// example, SourceSeqMark3 gives seqMarks 4 and fieldMarks 0.
        /// </summary>
        private void CollectArbTriggerInformation(ref int seqMarks, ref int fieldMarks)
        {
            seqMarks = 0;
            fieldMarks = 0;

            var seqMarkExportedTrigger = ((AbstractCoreModule)m_BBG.ParentModule).Triggers
                .Where(trigger => trigger.Enabled && (Enum.GetName(typeof(TriggerSource), trigger.OutputPortSource).Contains("SeqMark")));

            if (seqMarkExportedTrigger.Count() > 0)
            {
                switch (seqMarkExportedTrigger.First().OutputPortSource)
                {
                    default:
                        break;
                    case TriggerSource.SourceSeqMark1:
                        seqMarks |= 1;
                        break;
                    case TriggerSource.SourceSeqMark2:
                        seqMarks |= 2;
                        break;
                    case TriggerSource.SourceSeqMark3:
                        seqMarks |= 4;
                        break;
                    case TriggerSource.SourceSeqMark4:
                        seqMarks |= 8;
                        break;

                }
                return;
            }

            var fieldMarkExportedTrigger = ((AbstractCoreModule)m_BBG.ParentModule).Triggers
                .Where(trigger => trigger.Enabled && (Enum.GetName(typeof(TriggerSource), trigger.OutputPortSource).Contains("FieldMark")));

            if (fieldMarkExportedTrigger.Count() > 0)
            {
                switch (fieldMarkExportedTrigger.First().OutputPortSource)
                {
                    default:
                        break;
                    case TriggerSource.SourceFieldMark1:
                        fieldMarks |= 1;
                        break;
                    case TriggerSource.SourceFieldMark2:
                        fieldMarks |= 2;
                        break;
                    case TriggerSource.SourceFieldMark3:
                        fieldMarks |= 4;
                        break;
                    case TriggerSource.SourceFieldMark4:
                        fieldMarks |= 8;
                        break;

                }
            }

        }

        /// <summary>
        /// Plays a .wfm file from DRAM in 64-bit I/Q format, using the sample rate and RMS value
        /// from its header.
        /// </summary>
        public void PlayArb4Wfm(String FileName, int seqMarks = 0, int fieldMarks = 0)
        {
            double SampleRate = 0;
            double RmsValue = 0;
            try
            {
                // A failure after this point leaves the generator stopped.
                m_BBG.Stop();

                WfmFileReader fileReader = new WfmFileReader(FileName);

                Agilent.BasebandStudio.AgtWfmPkgLib2.WaveformHeader waveformHeader = fileReader.Header;

                SampleRate = waveformHeader.Platform_SampleRate;
                RmsValue = waveformHeader.Platform_RMS;
                double ScaleValue = (float)waveformHeader.Platform_RuntimeScaling;

                ulong dataLength = fileReader.DataLength;  //length in bytes
                WaveformLicense waveformLicense = new WaveformLicense(LicenseProxy, SecureSettings.LicenseModelName);

                // The header's license specification is checked before any data is read; without a
                // license the reader is disposed and loading stops.
                if (!waveformLicense.EvaluateLicense(waveformHeader.License_Specification))
                {
                    fileReader.Dispose();
                    throw new Exception("There's no license for encrypted .wfm file");
                }

                ulong waveformLength = dataLength * 4;

                byte[] waveformData = new byte[waveformLength];
                byte[] markerBytes = new byte[waveformLength / 4];

                ulong numberOfBytes = fileReader.GetData(waveformData, (int)waveformLength);
                uint numberOfSamples = (uint)dataLength;

                // The marker count follows the bytes actually returned, divided by four.
                fileReader.GetMarkers(markerBytes, (int)numberOfBytes / 4);
                fileReader.Dispose();

                Agilent.ModularInstruments.M9214.MoonstoneAPI.Arb arb = m_BBG.Channels[0].Arb;

                arb.SequenceList.Clear();
                arb.BlockRamSegmentList.Clear();
                arb.Reset();

                m_BBG.Channels[0].SampleRate = SampleRate;
                RmsModulation = RmsValue;

                // This path always uses DRAM, so the sample count has to fit within
                // DramSegmentList.FreeSpace.
                if (numberOfSamples > arb.DramSegmentList.FreeSpace)
                {
                    throw new Exception("There's no enough space for encrypted .wfm file");
                }

                MemorySegment memSegment = new MemorySegment(numberOfSamples, ArbDataFormat.IQ64Bit);
                arb.DramSegmentList.Add(memSegment);

                double[] doubleData = null;
                byte[] markers = null;


                FormatWaveformAndMarkerData(waveformData, markerBytes, dataLength, out doubleData, out markers);
                // Equals the sample count, because FormatWaveformAndMarkerData writes two doubles
                // per sample.
                ulong wavepolesAvailable = (ulong)(doubleData.Length / 2);

                Sequence sequence = new Sequence(
                            new FieldList {
                                new Field(
                                    false,
                                    memSegment.DataFormat,
                                    Agilent.ModularInstruments.M9214.MoonstoneAPI.ArbDataSource.Dram,
                                    (uint)dataLength,
                                    fieldMarks,
                                    0,
                                    memSegment
                                    )
                                },
                            seqMarks
                    );

                arb.SequenceList.Add(sequence);
                arb.Apply(RegDriver, false);
                Apply();

                // The segment is written only after the sequence and registers are applied;
                // afterwards the segment is dropped from the DRAM list and the generator restarts.
                arb.SetMemory(memSegment, 0, new ArraySegment<double>(doubleData, 0, (int)(wavepolesAvailable * 2)), new ArraySegment<byte>(markers), true);
                arb.DramSegmentList.Remove(memSegment);

                m_BBG.Start();
            }
            catch (Exception ex)
            {
                // Any failure comes back as a new Exception that holds only the original message
                // text.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Reads only the header. ArbScale is the raw runtime scaling, not divided by 100 as on the
        /// .WAVEFORM path.
        /// </summary>
        public void GetArbInformation4Wfm(String FileName, ref double ArbSampleRate, ref double ArbRmsValue, ref float ArbScale)
        {
            try
            {
                WfmFileReader fileReader = new WfmFileReader(FileName);
                Agilent.BasebandStudio.AgtWfmPkgLib2.WaveformHeader waveformHeader = fileReader.Header;

                ArbSampleRate = waveformHeader.Platform_SampleRate;
                ArbRmsValue = waveformHeader.Platform_RMS;
                ArbScale = (float)waveformHeader.Platform_RuntimeScaling;

                fileReader.Dispose();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }


        /// <summary>
        /// Each sample is 4 bytes: big-endian 16-bit I, then Q. Division by 32768 maps each value
        /// into -1 to 1; for example, bytes 40 00 give 16384, which becomes 0.5. When markerData is
        /// not null it needs numberOfSamples entries; when it is null every marker stays 0.
        /// </summary>
        private void FormatWaveformAndMarkerData(byte[] waveformData, byte[] markerData,
            ulong numberOfSamples, out double[] formattedWaveformData, out byte[] markers)
        {
            formattedWaveformData = new double[(int)numberOfSamples * 2];
            markers = new byte[numberOfSamples];

            int offset = 0;

            for (int i = 0; i < (int)numberOfSamples; i++)
            {
                // We need to use a 32 bit number to take on the 16 bit values
                offset = i * 4;

                // NetworkToHostOrder converts the big-endian value read by BitConverter into host
                // byte order before widening.
                Int32 Idata = (Int32)System.Net.IPAddress.NetworkToHostOrder(System.BitConverter.ToInt16(waveformData, offset));
                Int32 Qdata = (Int32)System.Net.IPAddress.NetworkToHostOrder(System.BitConverter.ToInt16(waveformData, offset + 2));

                formattedWaveformData[i * 2] = ((float)Idata) / 32768.0;
                formattedWaveformData[i * 2 + 1] = ((float)Qdata) / 32768.0;

                if (markerData != null)
                {
                    markers[i] = markerData[i];
                }
            }
        }

        #endregion PlayArb

        #region Source Interface Methods

        #region Sequencing

        public void PlayList(string Reference, int Timeout, int RepeatCount)
        {
            throw new NotImplementedException();
        }

        public void DefineAndPlayList(string Reference, double[] Frequencies, double[] Powers, double EntryTime, StartTriggerType TriggerType, bool TriggerEachPoint, int Timeout, int RepeatCount)
        {
            throw new NotImplementedException();
        }

        public void RelearnList(string Reference)
        {
            throw new NotImplementedException();
        }

        public ListStatusEnum WaitUntilListComplete(int Timeout)
        {
            throw new NotImplementedException();
        }

        public void StopList()
        {
            throw new NotImplementedException();
        }

        public IScenario Scenario
        {
            get { throw new NotImplementedException(); }
        }

        public ISourceScenario SourceScenario
        {
            get { throw new NotImplementedException(); }
        }

        public string CurrentEntryPlaying
        {
            get { throw new NotImplementedException(); }
        }
        #endregion Sequencing

        #endregion Source Interface Methods

        #endregion Methods
    }
}
