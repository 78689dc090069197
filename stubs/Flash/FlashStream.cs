// Stands in for the module framework's flash streams (Agilent.ModularInstruments.Core.Flash.FlashStream, FlashStreamWriter, FlashStreamException).
using System;
using System.Collections.Generic;
using System.IO;

namespace Agilent.ModularInstruments.Core.Flash
{
	/// <summary>
	/// A stream over a run of flash blocks. A write stream erases each block the first time it writes into it
	/// (again after seeking backwards) and programs the bytes; a read stream reads them.
	/// </summary>
	public class FlashStream : Stream
	{
		#region Member Variables
		private readonly AbstractFlash mFlash;
		private readonly long mStart;
		private readonly long mLength;
		private readonly FileAccess mAccess;
		private readonly HashSet<int> mErasedBlocks = new HashSet<int>();
		private long mPosition;
		#endregion

		/// <summary>Opens <paramref name="numBlocks"/> blocks of <paramref name="flash"/> from <paramref name="startBlock"/> for reading or writing.</summary>
		public FlashStream(AbstractFlash flash, int startBlock, int numBlocks, FileAccess readWrite)
		{
			if (flash == null)
				throw new ArgumentNullException("flash");
			mFlash = flash;
			mStart = flash.BlockAddress(startBlock);
			mLength = flash.BlockAddress(startBlock + numBlocks) - mStart;
			mAccess = readWrite;
		}

		#region Stream
		/// <inheritdoc/>
		public override bool CanRead
		{
			get { return (mAccess & FileAccess.Read) != 0; }
		}

		/// <inheritdoc/>
		public override bool CanWrite
		{
			get { return (mAccess & FileAccess.Write) != 0; }
		}

		/// <inheritdoc/>
		public override bool CanSeek
		{
			get { return true; }
		}

		/// <inheritdoc/>
		public override long Length
		{
			get { return mLength; }
		}

		/// <inheritdoc/>
		public override long Position
		{
			get { return mPosition; }
			set { Seek(value, SeekOrigin.Begin); }
		}

		/// <inheritdoc/>
		public override int Read(byte[] buffer, int offset, int count)
		{
			if (!CanRead)
				throw new FlashStreamException("FlashStream: Stream is write only.");
			int n = (int)Math.Max(0, Math.Min(count, mLength - mPosition));
			mFlash.ReadBytes(mStart + mPosition, buffer, offset, n);
			mPosition += n;
			return n;
		}

		/// <inheritdoc/>
		public override void Write(byte[] buffer, int offset, int count)
		{
			if (!CanWrite)
				throw new FlashStreamException("FlashStream: Stream is read only.");
			if (mPosition + count > mLength)
				throw new FlashStreamException("FlashStream: Write past the end of the flash area.");
			long address = mStart + mPosition;
			for (int block = mFlash.BlockOf(address); count > 0 && block < mFlash.BlockOf(address + count - 1) + 1; block++)
			{
				if (mErasedBlocks.Add(block))
					mFlash.EraseFlashBlock(block);
			}
			mFlash.ProgramBytes(address, buffer, offset, count);
			mPosition += count;
		}

		/// <inheritdoc/>
		public override long Seek(long offset, SeekOrigin origin)
		{
			long pos = origin == SeekOrigin.Begin ? offset : origin == SeekOrigin.Current ? mPosition + offset : mLength + offset;
			if (pos < 0 || pos > mLength)
				throw new FlashStreamException("FlashStream: Seek outside the flash area.");
			if (pos < mPosition)
				mErasedBlocks.Clear();
			mPosition = pos;
			return pos;
		}

		/// <summary>Nothing is buffered: each write is programmed at once.</summary>
		public override void Flush()
		{
		}

		/// <summary>The length is fixed by the flash blocks: a length within the area leaves it as it is (a write erases the blocks it reaches).</summary>
		public override void SetLength(long value)
		{
			if (value < 0 || value > mLength)
				throw new NotSupportedException("FlashStream: the length is fixed by the flash blocks.");
		}
		#endregion
	}

	/// <summary>Writes binary values to a flash stream.</summary>
	public class FlashStreamWriter : BinaryWriter
	{
		/// <summary>Writes to <paramref name="stream"/>.</summary>
		public FlashStreamWriter(Stream stream) : base(stream)
		{
		}
	}

	/// <summary>Thrown when a flash stream cannot do what was asked.</summary>
	public class FlashStreamException : IOException
	{
		/// <summary>Creates the exception with <paramref name="message"/>.</summary>
		public FlashStreamException(string message) : base(message)
		{
		}
	}
}
