// Stands in for the module framework's flash file system (Agilent.ModularInstruments.Core.Flash: FlashFileSystem, IFlashFileSystem, FlashFileInfo, FlashFileType, FlashBlocks, FG3040G_FLASH).
using System;
using System.Collections.Generic;

namespace Agilent.ModularInstruments.Core.Flash
{
	/// <summary>What a flash file holds.</summary>
	public enum FlashFileType
	{
		/// <summary>The board header (revision, part and serial number).</summary>
		BoardInfo,
		/// <summary>Data shared by the module.</summary>
		Global,
		/// <summary>Data owned by one user of the module.</summary>
		Data,
	}

	/// <summary>Flash block numbers and counts the modules name.</summary>
	public enum FlashBlocks
	{
		/// <summary>No block.</summary>
		None = 0,
		/// <summary>Block 5.</summary>
		FLASH_BLOCK_5 = 5,
		/// <summary>The blocks of the core card's calibration data.</summary>
		CoreCardCal = 0x0F,
		/// <summary>The blocks of the front-end card's calibration data.</summary>
		FrontEndCardCal = 0x10,
		/// <summary>The last block of the second SPI chip of a two-chip (2 x 8 MB) calibration flash.</summary>
		SpiBlockB = 63,
		/// <summary>Every block (-1: no flash area, use a disk file).</summary>
		All = -1,
	}

	/// <summary>Flash constants of the FG3040G carrier.</summary>
	public static class FG3040G_FLASH
	{
		/// <summary>ID of the file that holds the module's secure settings.</summary>
		public const int SECURE_BLOCK_ID = 4;
	}

	/// <summary>Where a file lives in the flash: block, offset in the block and size.</summary>
	public class FlashFileInfo
	{
		/// <summary>Describes file <paramref name="id"/> of <paramref name="size"/> bytes at <paramref name="offset"/> in <paramref name="block"/>.</summary>
		public FlashFileInfo(int id, FlashFileType type, ushort block, uint offset, uint size)
		{
			Id = id;
			Type = type;
			Block = block;
			Offset = offset;
			Size = size;
		}

		/// <summary>File ID.</summary>
		public int Id { get; private set; }
		/// <summary>What the file holds.</summary>
		public FlashFileType Type { get; private set; }
		/// <summary>Flash block the file starts in.</summary>
		public ushort Block { get; private set; }
		/// <summary>Byte offset in the block.</summary>
		public uint Offset { get; private set; }
		/// <summary>Size in bytes.</summary>
		public uint Size { get; private set; }
	}

	/// <summary>Files at fixed places in a flash.</summary>
	public interface IFlashFileSystem
	{
		/// <summary>The flash that holds the files.</summary>
		AbstractFlash Flash { get; }
		/// <summary>The whole content of file <paramref name="fileId"/>.</summary>
		byte[] ReadFlashFileAsBinary(int fileId);
		/// <summary>Replaces the content of file <paramref name="fileId"/>; the rest of the file reads as erased (0xFF).</summary>
		void WriteFlashFileAsBinary(int fileId, byte[] data);
	}

	/// <summary>Files at the places a list of <see cref="FlashFileInfo"/> gives, in one flash.</summary>
	public class FlashFileSystem : IFlashFileSystem
	{
		private readonly AbstractFlash mFlash;
		private readonly List<FlashFileInfo> mFiles;

		/// <summary>Files <paramref name="files"/> in <paramref name="flash"/>.</summary>
		public FlashFileSystem(AbstractFlash flash, List<FlashFileInfo> files)
		{
			mFlash = flash;
			mFiles = files ?? new List<FlashFileInfo>();
		}

		/// <inheritdoc/>
		public AbstractFlash Flash
		{
			get { return mFlash; }
		}

		/// <summary>The first file of type <paramref name="type"/>, or null.</summary>
		internal FlashFileInfo Find(FlashFileType type)
		{
			return mFiles.Find(f => f.Type == type);
		}

		/// <inheritdoc/>
		public byte[] ReadFlashFileAsBinary(int fileId)
		{
			FlashFileInfo file = File(fileId);
			byte[] data = new byte[file.Size];
			lock (mFlash)
				mFlash.ReadBytes(mFlash.BlockAddress(file.Block) + file.Offset, data, 0, data.Length);
			return data;
		}

		/// <inheritdoc/>
		public void WriteFlashFileAsBinary(int fileId, byte[] data)
		{
			FlashFileInfo file = File(fileId);
			if (data.Length > file.Size)
				throw new ArgumentException(string.Format("Flash file {0} holds at most {1} bytes.", fileId, file.Size));
			long start = mFlash.BlockAddress(file.Block) + file.Offset;
			lock (mFlash)
			{
				// Read back every block the file touches, replace the file's bytes, erase and program again.
				for (int block = file.Block; mFlash.BlockAddress(block) < start + file.Size; block++)
				{
					long blockStart = mFlash.BlockAddress(block);
					byte[] content = new byte[mFlash.BlockSize(block)];
					mFlash.ReadBytes(blockStart, content, 0, content.Length);
					for (long a = Math.Max(start, blockStart); a < Math.Min(start + file.Size, blockStart + content.Length); a++)
						content[a - blockStart] = a - start < data.Length ? data[a - start] : (byte)0xFF;
					mFlash.EraseFlashBlock(block);
					mFlash.ProgramBytes(blockStart, content, 0, content.Length);
				}
			}
		}

		private FlashFileInfo File(int fileId)
		{
			FlashFileInfo file = mFiles.Find(f => f.Id == fileId);
			if (file == null)
				throw new ArgumentException(string.Format("No flash file with ID {0}.", fileId));
			return file;
		}
	}
}
