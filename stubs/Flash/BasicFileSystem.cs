// Stands in for the module framework's basic file system (Agilent.ModularInstruments.Core.FileSystem: IFileSystem, BasicFileSystem).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Agilent.ModularInstruments.Core.FileSystem
{
	/// <summary>Named files kept by a module.</summary>
	public interface IFileSystem
	{
		/// <summary>The content of file <paramref name="name"/>, or null if there is none.</summary>
		byte[] ReadFile(string name);
		/// <summary>Creates or replaces file <paramref name="name"/>.</summary>
		void WriteFile(string name, byte[] data);
		/// <summary>Removes file <paramref name="name"/>; false if there was none.</summary>
		bool DeleteFile(string name);
	}

	/// <summary>
	/// Named files stored one after another in a stream (a flash area or a disk file): a count, then per file
	/// its name, length and bytes. An erased area (count 0xFFFFFFFF) or an empty stream holds no files.
	/// </summary>
	public class BasicFileSystem : IFileSystem
	{
		#region Member Variables
		private readonly Stream mReadStream;
		private readonly Stream mWriteStream;
		private readonly int mSize;
		private Dictionary<string, byte[]> mFiles;
		#endregion

		/// <summary>Files read from <paramref name="readStream"/> and written to <paramref name="writeStream"/>, at most <paramref name="size"/> bytes in all.</summary>
		public BasicFileSystem(Stream readStream, Stream writeStream, int size)
		{
			mReadStream = readStream;
			mWriteStream = writeStream;
			mSize = size;
		}

		/// <inheritdoc/>
		public byte[] ReadFile(string name)
		{
			lock (this)
			{
				byte[] data;
				return Files.TryGetValue(name, out data) ? (byte[])data.Clone() : null;
			}
		}

		/// <inheritdoc/>
		public void WriteFile(string name, byte[] data)
		{
			lock (this)
			{
				Files[name] = (byte[])data.Clone();
				Save();
			}
		}

		/// <inheritdoc/>
		public bool DeleteFile(string name)
		{
			lock (this)
			{
				if (!Files.Remove(name))
					return false;
				Save();
				return true;
			}
		}

		private Dictionary<string, byte[]> Files
		{
			get
			{
				if (mFiles == null)
					mFiles = Load();
				return mFiles;
			}
		}

		private Dictionary<string, byte[]> Load()
		{
			var files = new Dictionary<string, byte[]>();
			if (mReadStream == null || mReadStream.Length < 4)
				return files;
			mReadStream.Seek(0, SeekOrigin.Begin);
			using (var reader = new BinaryReader(mReadStream, Encoding.UTF8, true))
			{
				int count = reader.ReadInt32();
				if (count < 0)
					return files;
				for (int i = 0; i < count; i++)
				{
					string name = reader.ReadString();
					int length = reader.ReadInt32();
					if (length < 0 || length > mSize)
						throw new IOException("Basic file system: file table is corrupt.");
					files[name] = reader.ReadBytes(length);
				}
			}
			return files;
		}

		private void Save()
		{
			if (mWriteStream == null)
				throw new IOException("Basic file system: opened read only.");
			var image = new MemoryStream();
			using (var writer = new BinaryWriter(image, Encoding.UTF8, true))
			{
				writer.Write(mFiles.Count);
				foreach (KeyValuePair<string, byte[]> file in mFiles)
				{
					writer.Write(file.Key);
					writer.Write(file.Value.Length);
					writer.Write(file.Value);
				}
			}
			if (image.Length > mSize)
				throw new IOException(string.Format("Basic file system: {0} bytes of files do not fit in {1} bytes.", image.Length, mSize));
			mWriteStream.Seek(0, SeekOrigin.Begin);
			mWriteStream.Write(image.GetBuffer(), 0, (int)image.Length);
			mWriteStream.Flush();
		}
	}
}
