/*
 * Lets a calibration station drive a signal-source module through the IObtSource contract.
 * Frequency, power and output properties forward to the wrapped module, and their setters commit
 * each change with Apply. The waveform members play files from a load directory or an embedded
 * resource; for binary files they first copy the sample rate and RMS value from a companion header
 * file. RFState depends on ARBState, which reads the baseband generator's run bit from hardware,
 * so turning RF on with nothing playing starts a CW waveform first.
 */
using System;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using System.IO;
using Agilent.MimeVia.ModuleDriver.TRxModule.Source;
using Agilent.MimeVia.ModuleDriver.TRxModule.Common;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.FactoryDrivers
{
    public class TRxModuleCrfsImplement : IObtSource, IDisposable
    {
        /// <summary>
        /// Result of an 'as' cast in the constructor: it is null when the supplied ISource is not a
        /// SourceModule, and every member that uses it then throws NullReferenceException.
        /// </summary>
        private SourceModule mSourceModule;
        private bool mDigModState;
        /// <summary>
        /// Expected first UInt32 of a waveform header file; any other value makes
        /// LoadArbHeaderInformation return without touching the module.
        /// </summary>
        private const uint HEADERFILEID = 0x87868584;
        /// <summary>
        /// Byte offset from the start of the header file where the sample-rate double is read.
        /// </summary>
        private const int SAMPLERATEPOSITION = 50;
        /// <summary>
        /// Byte offset of the RMS double; it is read after a seek, not right after the sample-rate
        /// value.
        /// </summary>
        private const int RMSPOSITION = 73;

        public TRxModuleCrfsImplement(Agilent.ModularInstruments.Source.ISource sourceModule)
        {
            mSourceModule = sourceModule as SourceModule;
        }

        /// <summary>
        /// Clears the digital-modulation flag, then goes through the ARBState setter, which stops
        /// the baseband generator.
        /// </summary>
        public void Reset()
        {
            this.DigModState = false;
            this.ARBState = false;
        }

        #region IObtSource Members

        public bool AlcHold
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public bool AlcOpen
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public string AlcPowerSearchRef
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Value is in dBm and passes straight through to PowerLevel with no conversion.
        /// </summary>
        public double Amplitude_dBm
        {
            get
            {
                return this.mSourceModule.PowerLevel;
            }
            set
            {
                this.mSourceModule.PowerLevel = value;
                // Each setter here assigns the module property and then calls Apply; the getters
                // read the property without applying anything.
                this.mSourceModule.Apply();
            }
        }

        /// <summary>
        /// Maps onto the module's RfChannelLock, and commits through the Apply(bool) overload
        /// rather than plain Apply.
        /// </summary>
        public bool AttenHoldState
        {
            get
            {
                return this.mSourceModule.RfChannelLock;
            }
            set
            {
                this.mSourceModule.RfChannelLock = value;
                this.mSourceModule.Apply(true);
            }
        }

        public int AttenStep
        {
            set { throw new NotImplementedException(); }
        }

        public double BBFreqOffset
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Plain cached flag: nothing here sends it to hardware, and only Reset and PlayCWArb set
        /// it.
        /// </summary>
        public bool DigModState
        {
            get
            {
                return this.mDigModState;
            }
            set
            {
                this.mDigModState = value;
            }
        }

        /// <summary>
        /// Starts the fixed CW text waveform immediately and records the source as non-digital with
        /// a waveform playing; RFState uses this when output is switched on with nothing playing.
        /// </summary>
        private void PlayCWArb()
        {
            var name = "CWSignal_1v.txt";

            this.mSourceModule.PlayArbFile(name, ModularInstruments.Receiver.StartTriggerType.Immediate);
            this.DigModState = false;
            this.ARBState = true;
        }

        public void DoPowerSearch()
        {
            throw new NotImplementedException();
        }

        public double Frequency_MHz
        {
            get
            {
                // The module works in Hz, so 2400 MHz is stored as 2.4e9 and read back as 2.4e9 /
                // 1e6 = 2400.
                return this.mSourceModule.Frequency / 1e6;
            }
            set
            {
                this.mSourceModule.Frequency = value * 1e6;
                this.mSourceModule.Apply();
            }
        }

        public bool InternalFrequencyReference
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public bool IsDigital
        {
            get { throw new NotImplementedException(); }
        }

        public double MaxFrequency_MHz
        {
            get
            {
                double minFreq;
                double maxFreq;
                // Both limits come back from one call; this property keeps only the maximum and
                // converts it from Hz to MHz.
                this.mSourceModule.FrequencyLimits(out minFreq, out maxFreq);

                return maxFreq / 1e6;
            }
        }

        public double MinFrequency_MHz
        {
            get
            {
                double minFreq;
                double maxFreq;
                this.mSourceModule.FrequencyLimits(out minFreq, out maxFreq);
                return minFreq / 1e6;
            }
        }

        public bool RFState
        {
            get
            {
                return this.mSourceModule.OutputEnabled;
            }
            set
            {
                // Enabling output when the baseband generator's run bit is clear first starts the
                // CW waveform, so the output is never switched on with nothing playing. Disabling
                // output leaves any running waveform alone.
                if (value == true)
                {
                    if (this.ARBState == false)
                    {
                        this.PlayCWArb();
                    }
                }
                this.mSourceModule.OutputEnabled = value;
                this.mSourceModule.Apply();
            }
        }

        public void SetVernier(VernierLevelEnum vernier)
        {
            throw new NotImplementedException();
        }

        public double GetVernier(VernierLevelEnum vernier)
        {
            throw new NotImplementedException();
        }

        public double SynthFrequency_MHz
        {
            set { throw new NotImplementedException(); }
        }

        public bool Unleveled
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// waveformName is the name used for playback and resource lookup, and fileName is its full
        /// path. For "wave.bin" at "X\wave.bin" the header is looked up as "wave_hdr.bin" /
        /// "X\wave_hdr.bin", and the marker file is "X\wave_mkr.bin". Files with a .txt name skip
        /// both steps.
        /// </summary>
        public void PlayDigWaveform(string waveformName, string fileName)
        {
            this.mSourceModule.PlayArbFile(waveformName, ModularInstruments.Receiver.StartTriggerType.Immediate);

            //Load header files for reading sample rate and RMS value
            if (waveformName.EndsWith(".bin") == true)
            {
                //Header File
                string binaryHeaderFile = waveformName.Insert(waveformName.IndexOf(".bin"), "_hdr");
                // IndexOf finds the first ".bin", so "_hdr" goes in front of the earliest
                // occurrence of ".bin" in the path.
                string binaryHdrfile = fileName.Insert(fileName.IndexOf(".bin"), "_hdr");

                LoadArbHeaderInformation(binaryHeaderFile, binaryHdrfile);

                string markerTableFile = fileName.Insert(fileName.IndexOf(".bin"), "_mkr");

                LoadArbMarkerInformation(markerTableFile);
            }
            // Sets the stored flag only; reading ARBState afterwards still reports the hardware
            // run bit.
            this.ARBState = true;
        }

        private void LoadArbHeaderInformation(string baseName, string headerFile)
        {
            try
            {
                // Opens the header from disk or from an embedded resource with the same base name.
                // Any failure here or while reading is swallowed by the empty catch below, leaving
                // the sample rate and RMS unchanged.
                Stream binaryReader = TRxModuleUtility.ReadFromFileOrEmbeddedResource(baseName, headerFile, TRxConfig.CFG_ALL);
                
                using(BinaryReader2 reader = new BinaryReader2(binaryReader))
                { 
                    uint fileHeader = reader.ReadUInt32();
                    // An ID mismatch means the file is not a digital-modulation header, so the
                    // method exits and the module keeps its current settings.
                    if (fileHeader != HEADERFILEID)
                    {
                        //if it is not digital modulation arb file then return
                        return;
                    }
                    //Read the sample rate value at 50th postion
                    reader.BaseStream.Position = SAMPLERATEPOSITION;
                    // ReadDouble consumes 8 bytes, so the sample rate occupies bytes 50–57 and the
                    // RMS value bytes 73–80.
                    double sampleRate = reader.ReadDouble();
                    //Read RMS value at 73th postion
                    reader.BaseStream.Position = RMSPOSITION;
                    double rmsValue = reader.ReadDouble();
                    // Only baseband channel 0 receives the sample rate. Both values are committed
                    // together by the single Apply that follows.
                    this.mSourceModule.BBG.Channels[0].SampleRate = sampleRate;
                    this.mSourceModule.RmsModulation = rmsValue;
                    this.mSourceModule.Apply();
                }
            }
            catch
            {
            }
        }

        private void LoadArbMarkerInformation(string markerFile)
        {
        }

        /// <summary>
        /// The getter ignores mArbState: it reads the status register fresh each time and reports
        /// true only when the Run field equals 1.
        /// </summary>
        public bool ARBState
        {
            get
            {
                this.mSourceModule.BBG.Reg.Status.Read();
                if (this.mSourceModule.BBG.Reg.Status.Field(Boards.BBG.StatusBF_BBG.Run).Value == 1)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            set
            {
                // Setting true only stores the flag; setting false also stops the baseband
                // generator.
                this.mArbState = value;
                if (this.mArbState == false)
                {
                    this.mSourceModule.BBG.Stop();
                }
            }
        }

        private bool mArbState;
        private const string ARBFOLDER = "D:\\NVARB";
        /// <summary>
        /// Starts at the base folder and is changed only by ChangeArbLoadDirectory.
        /// </summary>
        private string mArbLoadDirectory = ARBFOLDER;

        public void ChangeArbLoadDirectory(string fullDirectoryName)
        {
            // Keeps everything from the first backslash onward and puts ARBFOLDER in front of it,
            // so "C:\Waves\Set1" becomes ARBFOLDER + "\Waves\Set1". A name without a backslash
            // makes IndexOf return -1, and Substring then throws ArgumentOutOfRangeException.
            this.mArbLoadDirectory = TRxModuleCrfsImplement.ARBFOLDER + fullDirectoryName.Substring(fullDirectoryName.IndexOf(@"\"));
        }

        /// <summary>
        /// Throws if the load directory is missing. Otherwise it deletes only the top-level files
        /// whose names end in ".txt" or ".bin"; the match is case-sensitive, and subfolders are not
        /// touched.
        /// </summary>
        public void DeleteAllArb()
        {
            if (Directory.Exists(this.mArbLoadDirectory) == false)
                throw new Exception(string.Format("Arb file directory {0} does not exist", this.mArbLoadDirectory));
            string[] files = Directory.GetFiles(mArbLoadDirectory);
            foreach (String file in files)
            {
                if (file.EndsWith(".txt") || file.EndsWith(".bin"))
                    File.Delete(file);
            }
            ;
        }
        public void DeleteArb(string arbName)
        {
            // A missing file is ignored and nothing is thrown.
            string path = mArbLoadDirectory + "\\" + arbName;

            if (File.Exists(path))
                File.Delete(path);
        }

        /// <summary>
        /// A file found in the load directory must end in .txt or .bin, or the call throws. When
        /// the file is absent, the name is also tried as an embedded resource and the call throws
        /// only if neither source exists.
        /// </summary>
        public void LoadArbWaveform(string waveFormName)
        {
            string path = mArbLoadDirectory + "\\" + waveFormName;
            if (File.Exists(path))
            {
                if (waveFormName.EndsWith(".txt") || waveFormName.EndsWith(".bin"))
                    PlayDigWaveform(waveFormName, path);
                else
                    throw new Exception(string.Format("Unsupported ARB file type:{0}", waveFormName));
            }
            else
            {
                // The stream is opened only to prove the waveform exists and is closed at once;
                // PlayDigWaveform opens it again by name.
                Stream arbstream = TRxModuleUtility.ReadFromFileOrEmbeddedResource(waveFormName, path, TRxConfig.CFG_ALL);
                if (arbstream != null)
                {
                    arbstream.Close();
                    PlayDigWaveform(waveFormName, path);
                }
                else
                    throw new Exception(string.Format("Arb file {0} does not exist", path));
            }
        }

        #endregion


        #region IDisposable Members

        /// <summary>
        /// Only drops the module reference; the module itself is not disposed or stopped.
        /// </summary>
        public void Dispose()
        {
            this.mSourceModule = null;
        }
        #endregion
    }
}
