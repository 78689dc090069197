using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.IO;
using Agilent.ModularInstruments.Source;


namespace Agilent.MimeVia.ModuleDriver.TRxModule.Source.Modulation
{
	/// <summary>
	/// This represents an object that can read a binary file and create IQ data
	/// out of it.  It can only do so in the supported formats (<see langword="16bit"/>,
	/// <see langword="32bit"/>, <see langword="64bit"/>, or <see langword="M9214_64bit"/>).
	/// </summary>
	[ComVisible(false)]
	public class BinaryIQReader : IDisposable
	{
		bool mDisposed;
		readonly FileStream mFile;
		readonly BinaryReader2 mReader;
		/// <summary>
		/// Indexed by the integer value of Format, so its order must match BinaryFileFormats; a
		/// value outside 0..3 makes SamplesRemaining throw IndexOutOfRangeException. The 17-byte
		/// entry matches the marker overload of ReadBlock, which consumes two 8-byte doubles and
		/// one marker byte per sample.
		/// </summary>
		readonly int[] mBytesPerRecord = new int[4] { 17, 16, 8, 4 };
		public BinaryIQReader(BinaryFileFormats format, String filePath)
		{
			// Caps a single ReadBlock call. For example, 2,500,000 remaining samples come back as
			// blocks of 1,024,000, 1,024,000 and 452,000.
			this.MaximumSamplesPerBlock = 1024000;

			// Opens the file read-only and throws if it is missing. The stream stays open until
			// Dispose.
			mFile = File.OpenRead(filePath);
			mReader = new BinaryReader2(mFile);
			Format = format;
			Position = 0;
			// Length is captured once, so bytes appended to the file after construction are never
			// counted or read.
			Length = mFile.Length;
		}

		/// <summary>
		/// Gets or sets the maximum number of samples to return in a
		/// block of data from this reader.
		/// </summary>
		public int MaximumSamplesPerBlock { get; set; }

		/// <summary>
		/// Gets or sets the position in the file at which the next read will
		/// start executing from.
		/// </summary>
		private Int64 Position { get; set; }

		/// <summary>
		/// Gets the length in bytes of the file.  Reading beyond this length
		/// will throw an exception.
		/// </summary>
		private Int64 Length { get; set; }

		/// <summary>
		/// Gets the format of the data in this file.
		/// </summary>
		public BinaryFileFormats Format { get; private set; }

		/// <summary>
		/// Gets a <see cref="Boolean"/> value indicating whether the end of the
		/// data has been reached.
		/// </summary>
		public Boolean EndOfData
		{
			get { return SamplesRemaining == 0; }
		}

		/// <summary>
		/// Reads a block of I/Q information from the file.
		/// </summary>
		/// <param name="IQ">An interleaved array of I/Q values.
		/// The length of this array will be equal to twice the number of
		/// samples in this block of data.  Due to horrors in the function
		/// calling hierarchy, this parameter is passed to you rather than
		/// a passed in array being utilized.  This is because the I/Q is displayed
		/// both as a <see cref="double"/> array and as a <see cref="short"/> array and
		/// the function would have to be written twice.</param>
		/// <param name="markers">An array containing the marker bytes for this
		/// block of data.</param>
		/// <param name="samplesRead">The number of samples actually read.</param>
		public void ReadBlock(out double[] IQ, out byte[] markers, out int samplesRead)
		{
			// The result is at most MaximumSamplesPerBlock, so it fits in an int. Once no whole
			// record remains, samplesRead is 0 and both arrays are empty.
			samplesRead = (int)Math.Min(SamplesRemaining, MaximumSamplesPerBlock);
			IQ = new double[2 * samplesRead];
			markers = new byte[samplesRead];
			for (int i = 0; i < samplesRead; i++)
			{
				IQ[2 * i] = ReadDouble();
				IQ[2 * i + 1] = ReadDouble();
                markers[i] = ReadByte();
			}
		}
        /// <summary>
        /// Reads a block of I/Q information from the file.
        /// </summary>
        /// <param name="IQ">An interleaved array of I/Q values.
        /// The length of this array will be equal to twice the number of
        /// samples in this block of data.  Due to horrors in the function
        /// calling hierarchy, this parameter is passed to you rather than
        /// a passed in array being utilized.  This is because the I/Q is displayed
        /// both as a <see cref="double"/> array and as a <see cref="short"/> array and
        /// the function would have to be written twice.</param>
        /// <param name="samplesRead">The number of samples actually read.</param>
        public void ReadBlock(out double[] IQ, out int samplesRead)
        {
            // Reads 16 bytes per sample, while the sample count still comes from the record size
            // of Format. The format must describe two doubles per record for the two to agree.
            samplesRead = (int)Math.Min(SamplesRemaining, MaximumSamplesPerBlock);
            IQ = new double[2 * samplesRead];
            for (int i = 0; i < samplesRead; i++)
            {
                IQ[2 * i] = ReadDouble();
                IQ[2 * i + 1] = ReadDouble();
            }
        }

        /// <summary>
        /// Reads a block of I/Q information from the file.
        /// </summary>
        /// <param name="IQ">An interleaved array of I/Q values.
        /// The length of this array will be equal to twice the number of
        /// samples in this block of data.  Due to horrors in the function
        /// calling hierarchy, this parameter is passed to you rather than
        /// a passed in array being utilized.  This is because the I/Q is displayed
        /// both as a <see cref="double"/> array and as a <see cref="short"/> array and
        /// the function would have to be written twice.</param>
        /// <param name="samplesRead">The number of samples actually read.</param>
        public void ReadBlock(out float[] IQ, out int samplesRead)
        {
            // Reads 8 bytes per sample, so Format's record size must be 8 for the sample count to
            // match what is consumed.
            samplesRead = (int)Math.Min(SamplesRemaining, MaximumSamplesPerBlock);
            IQ = new float[2 * samplesRead];
            for (int i = 0; i < samplesRead; i++)
            {
                IQ[2 * i] = ReadFloat();
                IQ[2 * i + 1] = ReadFloat();
            }
        }

        /// <summary>
        /// Reads a block of I/Q information from the file.
        /// </summary>
        /// <param name="IQ">An interleaved array of I/Q values.
        /// The length of this array will be equal to twice the number of
        /// samples in this block of data.  Due to horrors in the function
        /// calling hierarchy, this parameter is passed to you rather than
        /// a passed in array being utilized.  This is because the I/Q is displayed
        /// both as a <see cref="double"/> array and as a <see cref="short"/> array and
        /// the function would have to be written twice.</param>
        /// <param name="samplesRead">The number of samples actually read.</param>
        public void ReadBlock(out short[] IQ, out int samplesRead)
        {
            // Reads 4 bytes per sample, so Format's record size must be 4 for the sample count to
            // match what is consumed.
            samplesRead = (int)Math.Min(SamplesRemaining, MaximumSamplesPerBlock);
            IQ = new short[2 * samplesRead];
            for (int i = 0; i < samplesRead; i++)
            {
                IQ[2 * i] = ReadShort();
                IQ[2 * i + 1] = ReadShort();
            }
        }

       
        private byte ReadByte()
        {
            if (this.Position <= Length)
            {
                Position++;
                return mReader.ReadByte();
            }
            throw new ApplicationException("Error reading off the end of the file, wrong file type used with file?");
        }


        private short ReadShort()
        {
            // Position mirrors the stream offset and advances only when the value fits inside
            // Length. A value cut short by the end of the file therefore raises an
            // ApplicationException before any bytes are read.
            if (Position + 2 <= Length)
            {
                Position += 2;
                return mReader.ReadInt16();
            }
            throw new ApplicationException("Error reading off the end of the file, wrong file type used with file?");
        }



        private float ReadFloat()
        {
            if (Position + 4 <= Length)
            {
                Position += 4;
                return mReader.ReadSingle();
            }
            throw new ApplicationException("Error reading off the end of the file, wrong file type used with file?");
        }

        private Double ReadDouble()
        {
            if (Position + 8 <= Length)
            {
                Position += 8;
                return mReader.ReadDouble();
            }
            throw new ApplicationException("Error reading off the end of the file, wrong file type used with file?");
        }

        /// <summary>
        /// Gets the number of samples remaining in this file.
        /// </summary>
        /// <returns>The number of remaining samples.</returns>
        public UInt32 SamplesRemaining
        {
            // Integer division drops a trailing partial record. With 40 bytes left and a 16-byte
            // record, 2 samples remain and the last 8 bytes are never returned; EndOfData turns
            // true at that point.
            get { return (UInt32)((Length - Position) / mBytesPerRecord[(int)Format]); }
        }

        /// <summary>
        /// Destructor.  Calls <see cref="Dispose"/> if it hasn't already been
        /// called.
        /// </summary>
        ~BinaryIQReader()
        {
            Dispose(false);
        }

        /// <summary>
        /// Disposes of the object freeing all resource used.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // The finalizer would only repeat work already done, so it is suppressed.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Performs internal disposal of this object.
        /// </summary>
        /// <param name="disposing">Controls whether you're disposing
        /// or whether the garbage collector is cleaning us up.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Makes repeated Dispose calls no-ops; only the first one closes the reader.
            if (!mDisposed)
            {
                if (mReader != null)
                    mReader.Close();

                mDisposed = true;
            }
        }
	}
}
