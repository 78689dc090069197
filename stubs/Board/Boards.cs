// Stands in for the module framework's boards (Agilent.ModularInstruments.Core.Board: ICommonBoard, AbstractBoard, BoardCarrier, BoardPlugIn, WbuBoardPlugIn, WbuBoardInfo).
using System;
using System.Text;
using Agilent.ModularInstruments.Core.Flash;
using Agilent.ModularInstruments.Core.Module;
using Agilent.ModularInstruments.Core.Register;

namespace Agilent.ModularInstruments.Core.Board
{
	/// <summary>A board of a module: its header information and its flash file system.</summary>
	public interface ICommonBoard
	{
		/// <summary>The board header.</summary>
		WbuBoardInfo BoardInfo { get; }
		/// <summary>The board's flash file system.</summary>
		IFlashFileSystem FileSystem { get; }
		/// <summary>The flash that holds the file system.</summary>
		AbstractFlash Flash { get; }
	}

	/// <summary>A board whose header is read from its flash file system.</summary>
	public abstract class AbstractBoard : ICommonBoard
	{
		private readonly IFlashFileSystem mFileSystem;
		private readonly WbuBoardInfo mBoardInfo;

		/// <summary>A board with file system <paramref name="fileSystem"/> and FPGA version <paramref name="fpgaVersion"/>.</summary>
		protected AbstractBoard(IFlashFileSystem fileSystem, AbstractFlash headerFlash, string fpgaVersion)
		{
			mFileSystem = fileSystem;
			mBoardInfo = new WbuBoardInfo(fileSystem, headerFlash ?? (fileSystem != null ? fileSystem.Flash : null), fpgaVersion);
		}

		/// <inheritdoc/>
		public WbuBoardInfo BoardInfo
		{
			get { return mBoardInfo; }
		}

		/// <inheritdoc/>
		public IFlashFileSystem FileSystem
		{
			get { return mFileSystem; }
		}

		/// <inheritdoc/>
		public AbstractFlash Flash
		{
			get { return mFileSystem != null ? mFileSystem.Flash : null; }
		}
	}

	/// <summary>The carrier board of a module.</summary>
	public abstract class BoardCarrier : AbstractBoard
	{
		/// <inheritdoc/>
		protected BoardCarrier(IFlashFileSystem fileSystem, AbstractFlash headerFlash, string fpgaVersion)
			: base(fileSystem, headerFlash, fpgaVersion)
		{
		}
	}

	/// <summary>A plug-in board of a module.</summary>
	public abstract class BoardPlugIn : AbstractBoard
	{
		/// <inheritdoc/>
		protected BoardPlugIn(IFlashFileSystem fileSystem, AbstractFlash headerFlash, string fpgaVersion)
			: base(fileSystem, headerFlash, fpgaVersion)
		{
		}
	}

	/// <summary>A WBU plug-in board.</summary>
	public class WbuBoardPlugIn : BoardPlugIn
	{
		/// <summary>A plug-in board with an FPGA whose version is read from <paramref name="fpgaMajor"/>, <paramref name="fpgaMinor"/> and <paramref name="fpgaBuild"/>.</summary>
		public WbuBoardPlugIn(IFlashFileSystem fileSystem, AbstractFlash headerFlash, int plugInNumber,
			IBitField fpgaMajor, IBitField fpgaMinor, IBitField fpgaBuild,
			ICoreModule module, IBitField plugInJtagEnable, string name)
			: base(fileSystem, headerFlash, ReadVersion(fpgaMajor, fpgaMinor, fpgaBuild))
		{
		}

		/// <summary>A plug-in board without its own FPGA version register, of version <paramref name="version"/>.</summary>
		public WbuBoardPlugIn(IFlashFileSystem fileSystem, ICoreModule module, string version)
			: base(fileSystem, null, version)
		{
		}

		private static string ReadVersion(params IBitField[] fields)
		{
			var parts = new string[fields.Length];
			for (int i = 0; i < fields.Length; i++)
				parts[i] = fields[i] == null ? "0" : fields[i].Read().ToString();
			return string.Join(".", parts);
		}
	}

	/// <summary>
	/// The header of a board, read from the board-info file of its flash file system: the text
	/// "hardwareRevision,partNumber,serialNumber,materialRevision" ended by 0 or 0xFF. An erased header reads as
	/// revision 0 with empty numbers.
	/// </summary>
	[Serializable]
	public class WbuBoardInfo
	{
		/// <summary>Reads the header from <paramref name="fileSystem"/>; <paramref name="idFlash"/> gives the unique flash ID.</summary>
		public WbuBoardInfo(IFlashFileSystem fileSystem, AbstractFlash idFlash, string fpgaVersion)
		{
			FpgaVersion = fpgaVersion ?? string.Empty;
			PartNumber = PendingSerialNumber = PendingMaterialRevision = string.Empty;
			ulong id = 0;
			if (idFlash != null)
				idFlash.UniqueFlashID(out id);
			FlashID = id;
			FlashFileSystem fs = fileSystem as FlashFileSystem;
			FlashFileInfo header = fs != null ? fs.Find(FlashFileType.BoardInfo) : null;
			if (header == null)
				return;
			byte[] raw = fs.ReadFlashFileAsBinary(header.Id);
			int end = Array.FindIndex(raw, b => b == 0 || b == 0xFF);
			string[] fields = Encoding.ASCII.GetString(raw, 0, end < 0 ? raw.Length : end).Split(',');
			ushort revision;
			if (fields.Length > 0 && ushort.TryParse(fields[0], out revision))
				PendingHardwareRevision = revision;
			if (fields.Length > 1)
				PartNumber = fields[1];
			if (fields.Length > 2)
				PendingSerialNumber = fields[2];
			if (fields.Length > 3)
				PendingMaterialRevision = fields[3];
		}

		/// <summary>Hardware revision: board ID in the upper 11 bits, revision in the lower 5.</summary>
		public ushort PendingHardwareRevision { get; private set; }
		/// <summary>Hardware revision: board ID in the upper 11 bits, revision in the lower 5.</summary>
		public ushort HardwareRevision
		{
			get { return PendingHardwareRevision; }
		}
		/// <summary>Part number.</summary>
		public string PartNumber { get; private set; }
		/// <summary>Serial number.</summary>
		public string PendingSerialNumber { get; private set; }
		/// <summary>Material revision.</summary>
		public string PendingMaterialRevision { get; private set; }
		/// <summary>Version of the board's FPGA.</summary>
		public string FpgaVersion { get; private set; }
		/// <summary>Lowest FPGA version the driver supports on this board.</summary>
		public string MinimumFpgaVersion { get; set; }
		/// <summary>Unique ID of the board's flash.</summary>
		public ulong FlashID { get; private set; }
	}
}
