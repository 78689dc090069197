// Stands in for the module framework's flash base class (Agilent.ModularInstruments.Core.Flash.AbstractFlash) and the simulated flash chips behind it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Agilent.ModularInstruments.Core.Module;

namespace Agilent.ModularInstruments.Core.Flash
{
	/// <summary>Called when a DMA read of the flash has finished.</summary>
	public delegate void EndFlashDmaRead();

	/// <summary>
	/// A flash device of a module: erase blocks (sectors) of one or two sizes, read and programmed through the
	/// FPGA's flash buffer. The bytes live in a simulated chip that belongs to the module's device (one per chip
	/// select) for the life of the process, so every flash object that addresses the same chip sees the same contents.
	/// </summary>
	public abstract class AbstractFlash
	{
		#region Member Variables
		/// <summary>Size of the FPGA's flash buffer: the largest single read or program.</summary>
		protected const uint BUFF_SIZE_bytes = 1024;
		/// <summary>The FPGA's flash buffer.</summary>
		protected FlashBuffer mFlashBuf = new FlashBuffer();
		/// <summary>How long each erase took (ms), as measured by <see cref="PollingDelayLoop"/>.</summary>
		protected List<double> mWriteDelayTimes = new List<double>();
		/// <summary>The module that owns the flash.</summary>
		protected readonly ICoreModule mModule;
		private readonly uint mBlockSize1;
		private readonly uint mNumBlocks1;
		private readonly uint mBlockSize2;
		#endregion

		/// <summary>Creates a flash of <paramref name="numBlocks1"/> blocks of <paramref name="blockSize1"/> bytes followed by blocks of <paramref name="blockSize2"/> bytes.</summary>
		protected AbstractFlash(ICoreModule module, uint blockSize1, uint numBlocks1, uint blockSize2)
		{
			mModule = module;
			mBlockSize1 = blockSize1;
			mNumBlocks1 = numBlocks1;
			mBlockSize2 = blockSize2 != 0 ? blockSize2 : blockSize1;
		}

		#region Properties
		/// <summary>Size of the flash buffer in bytes.</summary>
		public uint FlashBufSize_Bytes
		{
			get { return BUFF_SIZE_bytes; }
		}

		/// <summary>True when the chip answers (the simulated chip always does).</summary>
		public bool FlashValid
		{
			get { return Chip != null; }
		}

		/// <summary>The key of the chip the next operation addresses.</summary>
		protected abstract string ChipKey { get; }

		internal FlashChip Chip
		{
			get { return FlashChip.Get(mModule, ChipKey); }
		}
		#endregion

		#region Public Methods
		/// <summary>True while the chip is busy; the simulated chip finishes each operation at once.</summary>
		public bool FlashBusy()
		{
			return Chip.Busy;
		}

		/// <summary>The chip's factory-programmed unique identifier.</summary>
		public virtual void UniqueFlashID(out ulong id)
		{
			id = Chip.UniqueId;
		}
		#endregion

		#region Block layout and byte access (used by the flash streams and file systems)
		internal long BlockAddress(int block)
		{
			if (block < 0)
				throw new ArgumentOutOfRangeException("block");
			if (block <= mNumBlocks1)
				return (long)block * mBlockSize1;
			return (long)mNumBlocks1 * mBlockSize1 + (long)(block - mNumBlocks1) * mBlockSize2;
		}

		internal int BlockSize(int block)
		{
			return (int)(block < mNumBlocks1 ? mBlockSize1 : mBlockSize2);
		}

		internal int BlockOf(long address)
		{
			long first = (long)mNumBlocks1 * mBlockSize1;
			return address < first ? (int)(address / mBlockSize1) : (int)(mNumBlocks1 + (address - first) / mBlockSize2);
		}

		/// <summary>Reads bytes through the flash buffer in aligned pieces.</summary>
		internal void ReadBytes(long address, byte[] buffer, int offset, int count)
		{
			byte[] piece = new byte[BUFF_SIZE_bytes];
			while (count > 0)
			{
				long start = address & ~3L;
				int skip = (int)(address - start);
				int size = (int)Math.Min(BUFF_SIZE_bytes - start % BUFF_SIZE_bytes, (skip + count + 3) & ~3);
				ReadFlashBuf_x(piece, 0, (uint)size, (uint)start);
				int n = Math.Min(size - skip, count);
				Buffer.BlockCopy(piece, skip, buffer, offset, n);
				address += n;
				offset += n;
				count -= n;
			}
		}

		/// <summary>Programs bytes through the flash buffer in aligned pieces; padding bytes are 0xFF and leave the flash unchanged.</summary>
		internal void ProgramBytes(long address, byte[] data, int offset, int count)
		{
			byte[] piece = new byte[BUFF_SIZE_bytes];
			while (count > 0)
			{
				long start = address & ~3L;
				int skip = (int)(address - start);
				int size = (int)Math.Min(BUFF_SIZE_bytes - start % BUFF_SIZE_bytes, (skip + count + 3) & ~3);
				int n = Math.Min(size - skip, count);
				for (int i = 0; i < size; i++)
					piece[i] = 0xFF;
				Buffer.BlockCopy(data, offset, piece, skip, n);
				WriteFlashBuf_x(piece, 0, size, (uint)start);
				address += n;
				offset += n;
				count -= n;
			}
		}

		/// <summary>Erases one block.</summary>
		internal void EraseFlashBlock(int block)
		{
			EraseFlashBlockAndWait_x((int)BlockAddress(block), false);
		}
		#endregion

		#region Device operations
		/// <summary>Reads <paramref name="numBytesToRead"/> bytes at <paramref name="addressInFlashToReadFrom"/> into <paramref name="buf"/>.</summary>
		protected virtual void ReadFlashBuf_x(byte[] buf, uint index, uint numBytesToRead, uint addressInFlashToReadFrom)
		{
			Verify32BitAlignment(addressInFlashToReadFrom);
			InitiateFlashBufferRead(numBytesToRead, addressInFlashToReadFrom);
			PollingDelayLoop(0, 2000, "Flash Block Read Timeout");
			mFlashBuf.Read(buf, (int)index, (int)numBytesToRead);
		}

		/// <summary>Programs <paramref name="numBytesToWrite"/> bytes of <paramref name="data"/> at <paramref name="startingAddressOfFlashWrite"/>.</summary>
		protected virtual void WriteFlashBuf_x(byte[] data, int arrayStartIndex, int numBytesToWrite, uint startingAddressOfFlashWrite)
		{
			Verify32BitAlignment(startingAddressOfFlashWrite);
			mFlashBuf.Write(data, arrayStartIndex, numBytesToWrite);
			InitiateFlashWrite(numBytesToWrite, (int)startingAddressOfFlashWrite);
			PollingDelayLoop(0, 2000, "Flash Block Program Timeout");
		}

		/// <summary>Erases the block holding <paramref name="flashAddressInBlock"/>, locking it again if asked.</summary>
		protected virtual void EraseFlashBlockAndWait_x(int flashAddressInBlock, bool bReLock)
		{
			UnLockBlockAndWait(flashAddressInBlock);
			EraseBlock(flashAddressInBlock);
			PollingDelayLoop(100, 5000, "Flash Block Erase Timeout", mWriteDelayTimes);
			if (bReLock)
				LockBlockAndWait(flashAddressInBlock);
		}

		/// <summary>Throws unless <paramref name="address"/> is a multiple of 4.</summary>
		protected void Verify32BitAlignment(uint address)
		{
			if ((address & 3) != 0)
				throw new ArgumentException(string.Format("Flash address 0x{0:x8} is not 32-bit aligned.", address));
		}

		/// <summary>Has the chip load <paramref name="numBytes"/> bytes at <paramref name="address"/> into the flash buffer.</summary>
		protected void InitiateFlashBufferRead(uint numBytes, uint address)
		{
			Chip.Read(address, mFlashBuf.Data, 0, (int)numBytes);
		}

		/// <summary>Has the chip program the first <paramref name="numBytes"/> bytes of the flash buffer at <paramref name="address"/>.</summary>
		protected void InitiateFlashWrite(int numBytes, int address)
		{
			int block = BlockOf(address);
			if (Chip.IsLocked(block))
				throw new IOException(string.Format("Flash block {0} is locked.", block));
			Chip.Program(address, mFlashBuf.Data, 0, numBytes);
		}

		/// <summary>Starts erasing the block that holds <paramref name="addressInSector"/>.</summary>
		protected void EraseBlock(int addressInSector)
		{
			int block = BlockOf(addressInSector);
			if (Chip.IsLocked(block))
				throw new IOException(string.Format("Flash block {0} is locked.", block));
			Chip.Erase(BlockAddress(block), BlockSize(block));
		}

		/// <summary>Unlocks the block holding <paramref name="address"/> for erasing and programming.</summary>
		protected void UnLockBlockAndWait(int address)
		{
			Chip.SetLocked(BlockOf(address), false);
		}

		/// <summary>Locks the block holding <paramref name="address"/> against erasing and programming.</summary>
		protected void LockBlockAndWait(int address)
		{
			Chip.SetLocked(BlockOf(address), true);
		}

		/// <summary>Waits (after <paramref name="initialDelay"/> µs) until the chip is no longer busy; throws <paramref name="timeoutMessage"/> after <paramref name="timeout_ms"/>.</summary>
		protected void PollingDelayLoop(int initialDelay, int timeout_ms, string timeoutMessage, List<double> delayTimes = null)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (FlashBusy())
			{
				if (watch.ElapsedMilliseconds > timeout_ms)
					throw new TimeoutException(timeoutMessage);
				Thread.Sleep(Math.Max(1, initialDelay / 1000));
			}
			if (delayTimes != null)
				delayTimes.Add(watch.Elapsed.TotalMilliseconds);
		}
		#endregion

		/// <summary>The FPGA's flash buffer: reads and writes always start at its first byte.</summary>
		protected class FlashBuffer
		{
			internal readonly byte[] Data = new byte[BUFF_SIZE_bytes];

			/// <summary>Copies <paramref name="count"/> bytes out of the buffer.</summary>
			public int Read(byte[] buffer, int offset, int count)
			{
				Buffer.BlockCopy(Data, 0, buffer, offset, count);
				return count;
			}

			/// <summary>Fills the buffer with <paramref name="count"/> bytes.</summary>
			public void Write(byte[] buffer, int offset, int count)
			{
				Buffer.BlockCopy(buffer, offset, Data, 0, count);
			}
		}
	}

	/// <summary>A simulated flash chip: sparse 4 KB pages, erased bytes 0xFF, programming clears bits.</summary>
	internal class FlashChip
	{
		private const int PAGE = 4096;
		private static readonly Dictionary<string, Dictionary<string, FlashChip>> sChips = new Dictionary<string, Dictionary<string, FlashChip>>();
		private readonly Dictionary<long, byte[]> mPages = new Dictionary<long, byte[]>();
		private readonly HashSet<int> mLocked = new HashSet<int>();

		private FlashChip(ulong uniqueId)
		{
			UniqueId = uniqueId;
			PageSizeIsStandard = true;
		}

		/// <summary>The chip at <paramref name="key"/> of the device <paramref name="module"/> stands for; a module opened
		/// again on the same device finds the chips as it left them.</summary>
		public static FlashChip Get(ICoreModule module, string key)
		{
			AbstractCoreModule core = module as AbstractCoreModule;
			string device = core != null ? core.DeviceKey : module != null ? module.ModuleName : string.Empty;
			Dictionary<string, FlashChip> chips;
			lock (sChips)
				if (!sChips.TryGetValue(device, out chips))
					sChips[device] = chips = new Dictionary<string, FlashChip>();
			lock (chips)
			{
				FlashChip chip;
				if (!chips.TryGetValue(key, out chip))
				{
					uint serial = 2166136261;
					foreach (char c in key)
						serial = (serial ^ c) * 16777619;
					chip = new FlashChip(0x1F28000100000000UL | serial);
					chips[key] = chip;
				}
				return chip;
			}
		}

		public ulong UniqueId { get; private set; }
		public bool PageSizeIsStandard { get; set; }
		public bool Busy
		{
			get { return false; }
		}

		public bool IsLocked(int block)
		{
			lock (this)
				return mLocked.Contains(block);
		}

		public void SetLocked(int block, bool locked)
		{
			lock (this)
			{
				if (locked)
					mLocked.Add(block);
				else
					mLocked.Remove(block);
			}
		}

		public void Read(long address, byte[] data, int offset, int count)
		{
			lock (this)
			{
				for (int i = 0; i < count; i++)
				{
					byte[] page;
					long a = address + i;
					data[offset + i] = mPages.TryGetValue(a / PAGE, out page) ? page[a % PAGE] : (byte)0xFF;
				}
			}
		}

		public void Program(long address, byte[] data, int offset, int count)
		{
			lock (this)
			{
				for (int i = 0; i < count; i++)
				{
					if (data[offset + i] == 0xFF)
						continue;
					long a = address + i;
					Page(a)[a % PAGE] &= data[offset + i];
				}
			}
		}

		public void Erase(long address, int count)
		{
			lock (this)
			{
				for (long a = address; a < address + count; a++)
				{
					byte[] page;
					if (mPages.TryGetValue(a / PAGE, out page))
						page[a % PAGE] = 0xFF;
				}
			}
		}

		private byte[] Page(long address)
		{
			byte[] page;
			if (!mPages.TryGetValue(address / PAGE, out page))
			{
				page = new byte[PAGE];
				for (int i = 0; i < PAGE; i++)
					page[i] = 0xFF;
				mPages[address / PAGE] = page;
			}
			return page;
		}
	}
}
