using System;
using System.Linq;
using System.IO;
using Agilent.ModularInstruments.Core.Utility;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Source
{
    public class BinaryFileReader
    {

        public enum BinaryFileFormats
        {
            Unknown = -1,
            InterleavedDoublePlusMarkers, InterleavedDouble, InterleavedSingle, InterleavedSignedInt16,
            Auto = 99
        };

        public const double ILLEGAL_LOWER_LIMIT = -1e10;
        public const double ILLEGAL_UPPER_LIMIT = 1e10;

        private FileStream mFile;
        private BinaryReader mReader;
        private UInt64 mSampleSize;

        // Constructor
        public BinaryFileReader(String filename, BinaryFileFormats format)
        {
            // These defaults are set before the try, so any failure while opening or scanning
            // leaves the reader questionable with an Unknown format.
            Filename = filename;
            IsQuestionable = true;
            Format = BinaryFileFormats.Unknown;
            MaximumSamplesPerBlock = 1024000;
            try
            {
                mFile = File.OpenRead(filename);
                mReader = new BinaryReader(mFile);
                mSampleSize = 0;
                Position = 0;
                // Length is captured once at open, so growth of the file afterwards is not seen by
                // the reads.
                Length = mFile.Length;

                // An explicit format is applied without scanning the file, and only Auto runs the
                // content checks.
                BinaryFileFormats format2 = format;

                if (format == BinaryFileFormats.Auto)
                {
                    format2 = DiscoverFormat();
                }

                SetFormat(format2);

                // Discovery leaves the position wherever the last check stopped, so reading must
                // restart at byte 0.
                Reset();
            }
            catch
            {
            }

        }

        // Discover format
        private BinaryFileFormats DiscoverFormat()
        {
            BinaryFileFormats discoveredFormat = BinaryFileFormats.Unknown;

            // check for double without markers
            if (CheckFormatIsDouble(false))
            {
                discoveredFormat = BinaryFileFormats.InterleavedDouble;
            }
            // check for double with markers
            else if (CheckFormatIsDouble(true))
            {
                discoveredFormat = BinaryFileFormats.InterleavedDoublePlusMarkers;
            }
            // check for single without markers
            else if (CheckFormatIsSingle())
            {
                discoveredFormat = BinaryFileFormats.InterleavedSingle;
            }
            // check for short without markers
            else if (CheckFormatIsShort())
            {
                discoveredFormat = BinaryFileFormats.InterleavedSignedInt16;
            }
            return discoveredFormat;

        }

        // Set the format
        private void SetFormat(BinaryFileFormats format)
        {

            // Bytes per IQ sample are two values plus an optional marker byte: 8+8+1, 8+8, 4+4 or
            // 2+2.
            switch (format)
            {
                case BinaryFileFormats.InterleavedDoublePlusMarkers:
                    mSampleSize = 17;
                    break;
                case BinaryFileFormats.InterleavedDouble:
                    mSampleSize = 16;
                    break;
                case BinaryFileFormats.InterleavedSingle:
                    mSampleSize = 8;
                    break;
                case BinaryFileFormats.InterleavedSignedInt16:
                    mSampleSize = 4;
                    break;
                default:
                    mSampleSize = 0;
                    break;
            }

            // A size of zero means Unknown, and that also makes NumberOfSamples and
            // SamplesRemaining return 0.
            if (mSampleSize > 0)
            {
                IsQuestionable = false;
                Format = format;
            }
            else
            {
                IsQuestionable = true;
                Format = BinaryFileFormats.Unknown;
            }

        }

        // Check format is double
        private bool CheckFormatIsDouble(bool includeMarkers)
        {
            bool flag = false;
            try
            {

                // Each check scans from the start, independent of where the previous check
                // stopped.
                Reset();

                uint sampleSize = (uint)(includeMarkers ? 17 : 16);

                if (mFile.Length % sampleSize == 0)
                {
                    bool passed = true;
                    double maxPower = 0;
                    UInt32 totalSamples = (UInt32)(mFile.Length / sampleSize);
                    for (int i = 0; i < totalSamples; i++)
                    {

                        double I = ReadDouble();
                        double Q = ReadDouble();

                        if (includeMarkers)
                        {
                            // The marker byte is consumed only to keep the sample alignment, and
                            // its value is not checked.
                            ReadByte();
                        }

                        if ((Double.IsNaN(I)) || (Double.IsNaN(Q))
                            || (Double.IsInfinity(I)) || (Double.IsInfinity(Q)) ||
                            (I < ILLEGAL_LOWER_LIMIT) || (I > ILLEGAL_UPPER_LIMIT)
                            || (Q < ILLEGAL_LOWER_LIMIT) || (Q > ILLEGAL_UPPER_LIMIT))
                        {
                            passed = false;
                            break;
                        }

                        // Magnitude is sqrt(I*I + Q*Q). For example, I=0.06 and Q=0.08 gives 0.1,
                        // just enough to pass.
                        maxPower = Math.Max(maxPower, Math.Sqrt((I * I) + (Q * Q)));

                    }
                    if ((passed) && (maxPower >= 0.1))
                        flag = true;

                }
            }
            catch (Exception)
            {
                // exception happens when we run of the
                // end of the file, catch and continue
            }
            return flag;
        }

        // Check format is single
        private bool CheckFormatIsSingle()
        {
            bool flag = false;
            try
            {

                Reset();

                if (mFile.Length % 8 == 0)
                {
                    bool passed = true;
                    double maxPower = 0;
                    UInt32 totalSamples = (UInt32)(mFile.Length / 8);
                    for (int i = 0; i < totalSamples; i++)
                    {

                        float I = ReadFloat();
                        float Q = ReadFloat();

                        if ((Single.IsNaN(I)) || (Single.IsNaN(Q))
                            || (Single.IsInfinity(I)) || (Single.IsInfinity(Q)) ||
                            (I < ILLEGAL_LOWER_LIMIT) ||
                            (Q < ILLEGAL_LOWER_LIMIT) ||
                            (I > ILLEGAL_UPPER_LIMIT) ||
                            (Q > ILLEGAL_UPPER_LIMIT))
                        {
                            passed = false;
                            break;
                        }

                        maxPower = Math.Max(maxPower, Math.Sqrt((I * I) + (Q * Q)));

                    }
                    if ((passed) && (maxPower >= 0.1))
                        flag = true;

                }
            }
            catch (Exception)
            {
                // exception happens when we run of the
                // end of the file, catch and continue
            }
            return flag;
        }

        // Check format is short
        private bool CheckFormatIsShort()
        {
            bool flag = false;
            try
            {

                Reset();

                if (mFile.Length % 4 == 0)
                {
                    bool passed = true;
                    double maxPower = 0;
                    UInt32 totalSamples = (UInt32)(mFile.Length / 4);
                    for (int i = 0; i < totalSamples; i++)
                    {

                        System.Int16 I = ReadShort();
                        System.Int16 Q = ReadShort();

                        if (
                              (I < ILLEGAL_LOWER_LIMIT) ||
                              (Q < ILLEGAL_LOWER_LIMIT) ||
                              (I > ILLEGAL_UPPER_LIMIT) ||
                              (Q > ILLEGAL_UPPER_LIMIT))
                        {
                            passed = false;
                            break;
                        }

                        maxPower = Math.Max(maxPower, Math.Sqrt((I * I) + (Q * Q)));

                    }
                    if ((passed) && (maxPower >= 0.1))
                        flag = true;

                }
            }
            catch (Exception)
            {
                // exception happens when we run of the
                // end of the file, catch and continue
            }
            return flag;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Closing the BinaryReader also closes the FileStream it wraps.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (mReader != null)
                {
                    mReader.Close();
                    mReader.Dispose();
                }
            }
        }

        // Get the file name
        public String Filename
        {
            get;
            private set;
        }

        // Get whether the file contains marker data that can be queried
        public bool SupportsExternalMarkers
        {
            get
            {
                return false;
            }
        }

        // Get or set the filename of marker data
        public String MarkerFilename
        {
            get;
            set;
        }

        // Get the type of waveform file
        public String Type
        {
            get
            {
                return "Binary";
            }
        }

        // Whether or not this file is encrypted
        public bool IsEncrypted
        {
            get
            {
                return false;
            }
        }

        // Get the header ID of the file
        public UInt32 HeaderId
        {
            // Binary files have no header, so this always throws.
            get
            {
                throw new NotSupportedException();
            }
        }

        // Get the format of the data
        public BinaryFileFormats Format
        {
            get;
            private set;
        }

        // Get the peak carrier rms power in dBm
        public double RmsPower
        {
            get
            {
                return Double.NaN;
            }
        }

        // Get the sample rate
        public double SampleRate
        {
            get
            {
                return Double.NaN;
            }
        }

        // Get the marker value that denotes an ALC hold is in affect within a waveform
        public Marker AlcHoldMarker
        {
            get
            {
                return Marker.None;
            }
        }

        // Get the marker value that denotes a pulse is in affect within a waveform
        public Marker PulseMarker
        {
            get
            {
                return Marker.None;
            }
        }

        // Get the last measures scale factor
        // return: 10.0 = +20 dB , 5.3 = +14.5 dB, 1.0 = 0 db, 0.53 = -5.5db, 0.1 = -20 dB
        public double ScaleFactor
        {
            get
            {
                return 1;
            }
        }

        // The subcarrier offset of the center of the carrier in relation to the center of the VSG
        // baseband bandwidth in Hz.  The center of the VSG's baseband exists at 0 Hz.
        public double FrequencyOffset
        {
            get
            {
                return 0;
            }
        }

        // Whether or not the file contains questionable data
        public bool IsQuestionable
        {
            get;
            private set;
        }

        // Whether or not the waveform file is licensed for playback
        public bool IsLicensed
        {
            get
            {
                return false;
            }
        }

        // Whether or not the waveform is playable
        public bool IsPlayable
        {
            // True only after SetFormat has accepted a known format.
            get
            {
                return (!IsQuestionable);
            }
        }

        // Number of samples within the file
        // Note: may not be applicable for all formats
        public UInt64 NumberOfSamples
        {
            get
            {
                UInt64 samples = 0;
                if (mSampleSize > 0)
                {
                    samples = (UInt64)(Length / (long)mSampleSize);
                }
                return samples;
            }
        }

        // Number of samples left to read in file
        // Note: may not be applicable for all formats
        public UInt64 SamplesRemaining
        {
            get
            {
                UInt64 samples = 0;
                if (mSampleSize > 0)
                {
                    samples = (UInt64)((Length - Position) / (long)mSampleSize);
                }
                return samples;
            }
        }

        // Get or set the maximum number of samples in a block returned by ReadBlock
        public UInt64 MaximumSamplesPerBlock
        {
            get;
            set;
        }

        // Whether or not we are at the end of the file
        public bool EndOfData
        {
            get
            {
                return (SamplesRemaining == 0);
            }
        }

        // Read next block of data
        public void ReadBlock(out System.Int16[] iq, out int samplesRead)
        {
            if (IsPlayable)
            {
                // A block holds the smaller of the samples left and MaximumSamplesPerBlock, and is
                // empty once the end is reached.
                samplesRead = (int)Math.Min(SamplesRemaining, MaximumSamplesPerBlock);
                iq = new System.Int16[(int)(2 * samplesRead)];
                for (int index = 0; index < samplesRead; index++)
                {
                    iq[2 * index] = ReadShort();
                    iq[2 * index + 1] = ReadShort();
                }
            }
            else
            {
                throw new Exception("Cannot read from unplayable file");
            }
        }

        // Read next block of data
        public void ReadBlock(out float[] iq, out int samplesRead)
        {
            if (IsPlayable)
            {
                samplesRead = (int)Math.Min(SamplesRemaining, MaximumSamplesPerBlock);
                iq = new float[2 * samplesRead];
                for (int index = 0; index < samplesRead; index++)
                {
                    iq[2 * index] = ReadFloat();
                    iq[2 * index + 1] = ReadFloat();
                }
            }
            else
            {
                throw new Exception("Cannot read from unplayable file");
            }
        }

        // Read next block of data
        public void ReadBlock(out double[] iq, out int samplesRead)
        {
            if (IsPlayable)
            {
                samplesRead = (int)Math.Min(SamplesRemaining, MaximumSamplesPerBlock);
                iq = new double[2 * samplesRead];
                for (int index = 0; index < samplesRead; index++)
                {
                    iq[2 * index] = ReadDouble();
                    iq[2 * index + 1] = ReadDouble();
                }
            }
            else
            {
                throw new Exception("Cannot read from unplayable file");
            }
        }

        // Read next block of data
        public void ReadBlock(out double[] iq, out byte[] markers, out int samplesRead)
        {
            if (IsPlayable)
            {
                samplesRead = (int)Math.Min(SamplesRemaining, MaximumSamplesPerBlock);
                iq = new double[2 * samplesRead];
                markers = new byte[samplesRead];
                for (int index = 0; index < samplesRead; index++)
                {
                    iq[2 * index] = ReadDouble();
                    iq[2 * index + 1] = ReadDouble();
                    markers[index] = ReadByte();
                }
            }
            else
            {
                throw new Exception("Cannot read from unplayable file");
            }
        }

        // Reset to the beginning of the file
        public void Reset()
        {
            // The stream and the tracked Position must be reset together, because the Read helpers
            // check bounds against Position alone.
            mReader.BaseStream.Position = 0;
            Position = 0;
        }

        // Get the file position
        private Int64 Position { get; set; }

        // Get the file length
        private Int64 Length { get; set; }

        /// <summary>
        /// Each helper checks the bounds before advancing, so a short read throws instead of
        /// returning partial data. Position then stays in step with the stream.
        /// </summary>
        private byte ReadByte()
        {
            if ((Position + 1) <= Length)
            {
                Position += 1;
                return mReader.ReadByte();
            }
            else
            {
                throw new ApplicationException("Error reading off the end of the file, wrong file type used with file?");
            }
        }

        private System.Int16 ReadShort()
        {
            if ((Position + 2) <= Length)
            {
                Position += 2;
                return mReader.ReadInt16();
            }
            else
            {
                throw new ApplicationException("Error reading off the end of the file, wrong file type used with file?");
            }
        }

        private float ReadFloat()
        {
            if ((Position + 4) <= Length)
            {
                Position += 4;
                return mReader.ReadSingle();
            }
            else
            {
                throw new ApplicationException("Error reading off the end of the file, wrong file type used with file?");
            }
        }

        private double ReadDouble()
        {
            if ((Position + 8) <= Length)
            {
                Position += 8;
                return mReader.ReadDouble();
            }
            else
            {
                throw new ApplicationException("Error reading off the end of the file, wrong file type used with file?");
            }
        }
    };

}
