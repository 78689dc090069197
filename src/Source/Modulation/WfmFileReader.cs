using System;
using System.Runtime.InteropServices;
using Agilent.BasebandStudio.AgtWfmPkgLib2;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Source.Modulation
{
	/// <summary>
	/// Reads a waveform package file (.wfm) through the waveform-package library: its header,
	/// its I/Q data (4 bytes a sample: I then Q, each a big-endian 16-bit value) and its markers
	/// (one byte a sample).  Data and markers are read in order, each from where the last read stopped.
	/// </summary>
	[ComVisible(false)]
	public class WfmFileReader : IDisposable
	{
		#region Fields
		WaveformPkg2 mPackage;
		int mDataRead;
		int mMarkersRead;
		#endregion

		#region Constructor
		/// <summary>
		/// Opens the waveform package file and reads it.
		/// </summary>
		/// <param name="fileName">Path of the .wfm file.</param>
		public WfmFileReader(string fileName)
		{
			mPackage = WaveformPkg2.CreateInstance();
			mPackage.Open(fileName);
			Header = mPackage.GetWaveformHeader();
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets the waveform header (sample rate, RMS, marker routing, licence specification, ...).
		/// </summary>
		public WaveformHeader Header { get; private set; }

		/// <summary>
		/// Gets the number of I/Q samples in the file.
		/// </summary>
		public ulong DataLength
		{
			get { return Package.DataLength; }
		}

		private WaveformPkg2 Package
		{
			get
			{
				if (mPackage == null) throw new ObjectDisposedException("WfmFileReader");
				return mPackage;
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Reads the next I/Q data bytes.
		/// </summary>
		/// <param name="buffer">Buffer receiving the bytes.</param>
		/// <param name="size">Maximum number of bytes to read.</param>
		/// <returns>The number of bytes read.</returns>
		public ulong GetData(byte[] buffer, int size)
		{
			// mDataRead persists between calls, so each read continues where the last one stopped;
			// there is no way to rewind.
			return (ulong)Copy(Package.IqData, ref mDataRead, buffer, size);
		}

		/// <summary>
		/// Reads the next markers, one byte a sample.
		/// </summary>
		/// <param name="buffer">Buffer receiving the markers.</param>
		/// <param name="count">Maximum number of markers to read.</param>
		/// <returns>The number of markers read.</returns>
		public ulong GetMarkers(byte[] buffer, int count)
		{
			return (ulong)Copy(Package.Markers, ref mMarkersRead, buffer, count);
		}

		/// <summary>
		/// Releases the waveform data.
		/// </summary>
		public void Dispose()
		{
			// Only drops the reference. After this, the Package getter throws
			// ObjectDisposedException, but Header stays readable.
			mPackage = null;
		}

		private static int Copy(byte[] source, ref int position, byte[] buffer, int count)
		{
			// Copies the smallest of count, the buffer length and the bytes remaining, and never a
			// negative amount. Example: a 10-byte source at position 8 with count 4 copies 2 bytes
			// and leaves position at 10.
			int n = Math.Max(0, Math.Min(Math.Min(count, buffer.Length), source.Length - position));
			Array.Copy(source, position, buffer, 0, n);
			position += n;
			return n;
		}
		#endregion
	}
}
