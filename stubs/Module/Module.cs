// Stands in for the module framework's module base classes and common enums (Agilent.ModularInstruments.Core.Module).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Agilent.ModularInstruments.Common.IO;
using Agilent.ModularInstruments.Core.ABus;
using Agilent.ModularInstruments.Core.Board;
using Agilent.ModularInstruments.Core.Events;
using Agilent.ModularInstruments.Core.FileSystem;
using Agilent.ModularInstruments.Core.Flash;
using Agilent.ModularInstruments.Core.License;
using Agilent.ModularInstruments.Core.Recording;
using Agilent.ModularInstruments.Core.Register;
using Agilent.ModularInstruments.Core.Secure;
using Agilent.ModularInstruments.Core.Settings;
using Agilent.ModularInstruments.Core.Utility;
using Agilent.ModularInstruments.Trigger;

namespace Agilent.ModularInstruments.Core.Module
{
	#region Enums
	/// <summary>Trigger register fields (index into the trigger bit-field tables).</summary>
	public enum TrigBF { InputSource = 0, OutputSource = 1, ForceValue = 2, Invert = 3, ForceEnable = 4, PulseWidth = 5, PxiEnable = 6, PxiLine = 7 }
	/// <summary>Common command register fields.</summary>
	public enum CommandBF { LoadRegPresents = 0, CMD_INIT_CARRIER = 1, ClearFrames = 2, SwTrig0 = 3 }
	/// <summary>Common status register fields.</summary>
	public enum StatusBF { PlugInPresent = 0 }
	/// <summary>Common event register fields.</summary>
	public enum EventBF
	{
		Error = 1, SlugFlashComplete, ABusComplete, FlashComplete, UserEvent, Timer,
		Tagged1 = 14, Ovld1, Done1, RunState1, TrigState1, IdleState1, Tagged0, Ovld0, Done0, RunState0, TrigState0, IdleState0,
		Stall, FlashError, Sync, FeldStat, FeldDcm, FeldInPll, FeldPll, AdcOvld, AdcDrop, UserEvent2, SchedDet, RfFlashError,
		AecStall, Arm, Pause, Stop, Idle, Run, Trig, BbgUser0, BbgUser1,
	}
	/// <summary>Slug flash command register fields.</summary>
	public enum SlugFlashCmdBF { Address = 0, Command = 1, Go = 2 }
	/// <summary>Slug FPGA version register fields.</summary>
	public enum SlugFpgaVerBF { FirmWareRevBuild = 0, FirmWareRevMin = 1, FirmWareRevMaj = 2 }
	/// <summary>Trigger threshold register fields.</summary>
	public enum TrigThreshldBF { Threshold = 0, Trig1Threshld = 1, Trig2Threshld = 2 }
	/// <summary>Front panel LED colours.</summary>
	public enum LedColors { Off = 0, Green = 1, Amber = 2, Both = 3 }
	/// <summary>Module validation errors.</summary>
	[Flags]
	public enum ModuleErrors { NoError = 0, None = NoError, ModelMismatch = 1, PlugInMissing = 2 }
	/// <summary>The state of the register recorder.</summary>
	public enum RecordingStatus { Inactive, Prearm, TriggerArmed, InProgress, Recording, Paused, DoStreaming }
	/// <summary>Values the FPGA returns on failed reads.</summary>
	public enum FPGA_ERROR { READ_ERROR = -1 }
	/// <summary>Property change bits of the module base: above the 32 bits the modules' own PropertyChanged enums use.</summary>
	[Flags]
	public enum CorePropertyChanged : long { LedColor = 1L << 32, All = unchecked((long)0xFFFFFFFF00000000) }
	/// <summary>Board indexes of a module.</summary>
	public enum CommonBoardIndex { Carrier = 0, Digital = 0, Board0 = 0, IO = 1 }
	#endregion

	#region Interfaces and exceptions
	/// <summary>What the register, flash and event layers need from a module.</summary>
	public interface ICoreModule
	{
		string ModuleName { get; }
		IRegDriver RegDriver { get; }
		CommonReg CommonReg { get; }
		IRecordingControl RecordingControl { get; }
		void RegApply(IRegDriver driver, IRegister[] regs, bool forceApply);
		void RegApply(IRegDriver driver, IRegister[] regs, int first, int last, bool forceApply);
		void RegApply(IRegDriver driver, IRegister[] regs, Enum first, Enum last, bool forceApply);
	}

	/// <summary>A playback scenario.</summary>
	public interface IScenario { }

	/// <summary>Communication with the module failed.</summary>
	public class ModuleCommunicationException : Exception
	{
		public ModuleCommunicationException(string message) : base(message) { }
	}
	#endregion

	/// <summary>
	/// The base of every module: sessions, register driver, registers, boards, events, triggers, licence, secure
	/// settings, software latches, the apply sequence and the module life cycle.
	/// </summary>
	public abstract class AbstractCoreModule : SettingsBase, ICoreModule, IDisposable
	{
		/// <summary>DMA directions of a session.</summary>
		public enum DMA { Read, Write, READ = Read, WRITE = Write }

		#region Fields
		/// <summary>The simulation answering register writes when the session is a MockSession.</summary>
		protected HardwareSimulation mHardwareSimulation;
		/// <summary>The ABus of the module.</summary>
		protected IABusAccess mABus;
		private readonly Dictionary<string, SoftwareLatchPropertyBacking> mLatches = new Dictionary<string, SoftwareLatchPropertyBacking>();
		private readonly Dictionary<ISession, DMA> mDmaAttributes = new Dictionary<ISession, DMA>();
		private readonly RecordingControl mRecordingControl = new RecordingControl();
		private bool mDisposed;
		private ICoreEvents mCoreEvents;
		private Thread mInterruptThread;
		private readonly ManualResetEvent mInterruptStop = new ManualResetEvent(false);
		#endregion

		#region Construction
		/// <summary>Creates the module on an open session; a null register driver means registers through the session.</summary>
		protected AbstractCoreModule(string moduleName, int modelCode, ISession session, IRegDriver regDriver, Dictionary<string, string> options)
		{
			// the framework names a module "<name>-<slot>"
			ModuleName = string.Format("{0}-{1}", moduleName, session != null ? session.SlotNumber : 0);
			ModelCode = modelCode;
			Options = options ?? new Dictionary<string, string>();
			ErrorLog = new ErrorLog();
			SelfTestManager = new SelfTestManager();
			HardwareResources = new object();
			Session = session;
			IsSimulated = session == null || session.IsSimulated;
			SetupHardwareSimulation(session);
			PxiSessions = CreatePxiSessions(session);
			RegDriver = regDriver ?? new SessionRegDriver(PxiSessions[0]);
			ActiveDriver = RegDriver;
			LicenseProxy = CreateLicenseProxy();
		}

		/// <summary>Installs the hardware simulation for a simulated session; the modules install theirs.</summary>
		protected virtual void SetupHardwareSimulation(ISession session) { }

		/// <summary>The sessions of the module: registers, start pipe, data pipes.</summary>
		protected virtual ISession[] CreatePxiSessions(ISession session) { return new[] { session, session, session, session }; }

		/// <summary>Records the DMA direction of a session.</summary>
		protected void SetVisaSessionDmaAttributes(ISession session, DMA direction)
		{
			if (session != null)
				mDmaAttributes[session] = direction;
		}

		/// <summary>The licence service; it refuses every licence.</summary>
		protected virtual ILicenseProxy CreateLicenseProxy() { return new LicenseProxy(); }

		/// <summary>The secure settings of the module; none by default.</summary>
		protected virtual ISecureSettings CreateSecureSettings() { return null; }

		/// <summary>Creates the triggers of the module.</summary>
		protected virtual void CreateTriggers() { Triggers = new ICoreTrigger[0]; TriggerResources = Triggers; }

		/// <summary>Creates the carrier board; none by default.</summary>
		protected virtual BoardCarrier CreateBoardCarrier(IBitField flashError) { return null; }

		/// <summary>Creates the plug-in board; none by default.</summary>
		protected virtual BoardPlugIn CreateBoardPlugIn(IBitField plugInJtagEnable, IBitField flashError, Reg32T<SlugFlashCmdBF> flashCmdReg, Reg32 flashLockReg) { return null; }

		/// <summary>Called once the registers exist: creates the boards, then the secure settings.</summary>
		protected virtual void PostRegCreationInit(IBitField plugInJtagEnable, IBitField flashError, IBitField rfFlashError,
			Reg32T<SlugFlashCmdBF> rfFlashCmdReg, Reg32 rfFlashLockReg)
		{
			BoardCarrier carrier = CreateBoardCarrier(flashError);
			BoardPlugIn plugIn = CreateBoardPlugIn(plugInJtagEnable, rfFlashError, rfFlashCmdReg, rfFlashLockReg);
			if (carrier != null || plugIn != null)
				mBoards = new ICommonBoard[] { carrier, plugIn }.Where(b => b != null).ToArray();
			SecureSettings = CreateSecureSettings();
		}

		/// <summary>The flash files of the carrier board: its header (block 0x80) and the secure settings (block 0x81).</summary>
		protected virtual List<FlashFileInfo> CreateCarrierFlashFileInfo()
		{
			return new List<FlashFileInfo>
			{
				new FlashFileInfo(1, FlashFileType.BoardInfo, 0x80, 0, 0x00008000),
				new FlashFileInfo(FG3040G_FLASH.SECURE_BLOCK_ID, FlashFileType.Global, 0x81, 0, 0x00008000),
			};
		}

		/// <summary>The carrier board's file system in <paramref name="flash"/>: the files <see cref="CreateCarrierFlashFileInfo"/> lists.</summary>
		public IFlashFileSystem CreateCarrierFlashFileSystem(AbstractFlash flash) { return new FlashFileSystem(flash, CreateCarrierFlashFileInfo()); }

		/// <summary>The flash files of a plug-in board whose board information is in the given block.</summary>
		public virtual List<FlashFileInfo> CreatePlugInFlashFileInfo(ushort boardInfoBlock)
		{
			return new List<FlashFileInfo> { new FlashFileInfo(1, FlashFileType.BoardInfo, boardInfoBlock, 0, 0x00008000) };
		}
		#endregion

		#region Identity and resources
		public string ModuleName { get; private set; }
		/// <summary>The model (PCI device) code.</summary>
		protected int ModelCode { get; private set; }
		/// <summary>The model name.</summary>
		public string ModelNumber { get { return Session != null && !string.IsNullOrEmpty(Session.ModelName) ? Session.ModelName : ModuleName; } }
		/// <summary>The serial number from the secure settings.</summary>
		public string SerialNumber { get { return SecureSettings != null ? SecureSettings.SerialNumber : string.Empty; } }
		/// <summary>The chassis slot.</summary>
		public int Slot { get { return Session != null ? Session.SlotNumber : 0; } }
		/// <summary>The model name used for licences.</summary>
		public virtual string LicenseModelNumber { get { return ModelNumber; } }
		private Dictionary<string, string> Options { get; set; }
		/// <summary>True when the module talks to a simulated session.</summary>
		public bool IsSimulated { get; private set; }
		/// <summary>True once FinishConstruction ran.</summary>
		public bool IsFinishedConstruction { get; set; }
		/// <summary>A lock for the hardware resources of the module.</summary>
		public object HardwareResources { get; private set; }
		private ISession Session { get; set; }
		/// <summary>The device the module stands for: the resource its simulated session was opened on, else the
		/// module name (name and slot); the simulated flash chips are kept per device for the life of the process.</summary>
		internal string DeviceKey
		{
			get
			{
				MockSession mock = Session as MockSession;
				return mock != null && !string.IsNullOrEmpty(mock.Resource) ? mock.Resource : ModuleName;
			}
		}
		/// <summary>The register session (BAR0).</summary>
		public ISession PxiSessionBAR0 { get { return PxiSessions[0]; } }
		/// <summary>The sessions made by CreatePxiSessions.</summary>
		public ISession[] PxiSessions { get; private set; }
		public IRegDriver RegDriver { get; private set; }
		/// <summary>The driver register writes go through now.</summary>
		public IRegDriver ActiveDriver { get; protected set; }
		/// <summary>The driver used while recording.</summary>
		public IRecordingDriver RecordingDriver { get { return null; } }
		/// <summary>The module's registers.</summary>
		public IRegManager RegManager { get; protected set; }
		public CommonReg CommonReg { get { return RegManager as CommonReg; } }
		/// <summary>The events of the module; once it has them, a simulated module serves its interrupt (see <see cref="StartInterruptService"/>).</summary>
		public ICoreEvents CoreEvents
		{
			get { return mCoreEvents; }
			protected set
			{
				mCoreEvents = value;
				StartInterruptService();
			}
		}
		/// <summary>The ABus of the module.</summary>
		public IABusAccess ABus { get { return mABus; } }
		/// <summary>The module's file system.</summary>
		public IFileSystem FileSystem { get; protected set; }
		/// <summary>The licence service.</summary>
		public ILicenseProxy LicenseProxy { get; protected set; }
		/// <summary>The secure settings.</summary>
		public ISecureSettings SecureSettings { get; private set; }
		/// <summary>The self-test log.</summary>
		public SelfTestManager SelfTestManager { get; private set; }
		public IRecordingControl RecordingControl { get { return mRecordingControl; } }
		/// <summary>True while register writes are being recorded.</summary>
		public bool IsRecording { get { return RecordingControl.Status == RecordingStatus.Recording || RecordingControl.Status == RecordingStatus.Paused; } }
		/// <summary>The triggers of the module, by logical trigger.</summary>
		public ICoreTrigger[] Triggers { get; protected set; }
		/// <summary>The trigger lines the module owns.</summary>
		public ICoreTrigger[] TriggerResources { get; protected set; }
		/// <summary>The service interface of the module.</summary>
		public IModuleService Service { get { return this as IModuleService; } }
		/// <summary>The type of the module's events.</summary>
		public virtual Type ModuleEventType { get { return typeof(EventBF); } }
		/// <summary>The capabilities as XML.</summary>
		public virtual string InstrumentCapability { get { return "<InstrumentCapability/>"; } }
		/// <summary>The module temperature in degrees C.</summary>
		public virtual double Temperature { get { return double.NaN; } }
		/// <summary>True when the device reports its plug-in board present (the plug-in present bit of the module status register).</summary>
		public virtual bool PlugInPresent { get { return CommonReg != null && CommonReg.GetRegCommon(eCommonReg.ModuleStatus).Field((int)StatusBF.PlugInPresent).Read() == 1; } }
		/// <summary>The field driving the front panel LED.</summary>
		protected virtual IBitField LedStatusBitField { get { return null; } }
		#endregion

		#region Boards
		private ICommonBoard[] mBoards = new ICommonBoard[0];

		/// <summary>The number of boards.</summary>
		public virtual int GetBoardCount() { return mBoards.Length; }

		/// <summary>The board at the index.</summary>
		public virtual ICommonBoard GetBoard(int boardIndex) { return mBoards[boardIndex]; }

		public ICommonBoard GetBoard(CommonBoardIndex boardIndex) { return GetBoard((int)boardIndex); }

		/// <summary>The board type and FPGA version, as "type_version".</summary>
		public string GetBoardTypeVersion(int boardIndex)
		{
			ICommonBoard board = GetBoard(boardIndex);
			return board == null || board.BoardInfo == null ? string.Empty : board.BoardInfo.FpgaVersion;
		}


		/// <summary>Writes a command to the command register.</summary>
		public void SendCommand(int value) { CommonReg.GetRegCommon(eCommonReg.Command).Write(value); }

		/// <summary>Measures an ABus node: values of repeated reads.</summary>
		public double[] MeasureABus(string node, int sampleCount, int averages)
		{
			return ABus.Measure(node, sampleCount, averages, 0, 2);
		}
		#endregion

		#region Service: boards
		private readonly Dictionary<int, string[]> mBoardHeaders = new Dictionary<int, string[]>();
		private const int HeaderRevision = 0, HeaderPart = 1, HeaderSerial = 2, HeaderMaterial = 3, HeaderOfRevision = 4, HeaderName = 5, HeaderOptions = 6;

		/// <summary>The board header fields "revision,part,serial,material,of-revision,name,options" (pending values).</summary>
		private string[] Header(int board)
		{
			lock (mBoardHeaders)
			{
				string[] fields;
				if (mBoardHeaders.TryGetValue(board, out fields))
					return fields;
				fields = new[] { "0", "", "", "", " ", "", "0" };
				ICommonBoard b = GetBoard(board);
				FlashFileSystem fs = b != null ? b.FileSystem as FlashFileSystem : null;
				FlashFileInfo info = fs != null ? fs.Find(FlashFileType.BoardInfo) : null;
				if (info != null)
				{
					byte[] raw = fs.ReadFlashFileAsBinary(info.Id);
					int end = Array.FindIndex(raw, x => x == 0 || x == 0xFF);
					string[] stored = System.Text.Encoding.ASCII.GetString(raw, 0, end < 0 ? raw.Length : end).Split(',');
					for (int i = 0; i < fields.Length && i < stored.Length; i++)
						if (stored[i].Length > 0) fields[i] = stored[i];
				}
				mBoardHeaders[board] = fields;
				return fields;
			}
		}

		public string GetBoardName(int board) { return Header(board)[HeaderName]; }
		public ushort GetBoardHardwareRevision(int board) { return ushort.Parse(Header(board)[HeaderRevision], CultureInfo.InvariantCulture); }
		public string GetBoardPartNumber(int board) { return Header(board)[HeaderPart]; }
		public string GetBoardSerialNumber(int board) { return Header(board)[HeaderSerial]; }
		public string GetBoardMaterialRevision(int board) { return Header(board)[HeaderMaterial]; }
		public char GetBoardOfRevision(int board) { return Header(board)[HeaderOfRevision][0]; }
		public int GetBoardOptionFlags(int board) { return int.Parse(Header(board)[HeaderOptions], CultureInfo.InvariantCulture); }
		public void SetBoardName(int board, string value) { Header(board)[HeaderName] = value ?? ""; }
		public void SetBoardHardwareRevision(int board, ushort value) { Header(board)[HeaderRevision] = value.ToString(CultureInfo.InvariantCulture); }
		public void SetBoardPartNumber(int board, string value) { Header(board)[HeaderPart] = value ?? ""; }
		public void SetBoardSerialNumber(int board, string value) { Header(board)[HeaderSerial] = value ?? ""; }
		public void SetBoardMaterialRevision(int board, string value) { Header(board)[HeaderMaterial] = value ?? ""; }
		public void SetBoardOfRevision(int board, char value) { Header(board)[HeaderOfRevision] = value.ToString(); }
		public void SetBoardOptionFlags(int board, ushort value) { Header(board)[HeaderOptions] = value.ToString(CultureInfo.InvariantCulture); }

		/// <summary>Writes the pending board header to the board's BoardInfo flash file.</summary>
		public void BoardWrite(int board, string authorization)
		{
			ICommonBoard b = GetBoard(board);
			FlashFileSystem fs = b != null ? b.FileSystem as FlashFileSystem : null;
			FlashFileInfo info = fs != null ? fs.Find(FlashFileType.BoardInfo) : null;
			if (info == null)
				throw new InvalidParameterException(string.Format("Board {0} has no board information file", board));
			fs.WriteFlashFileAsBinary(info.Id, System.Text.Encoding.ASCII.GetBytes(string.Join(",", Header(board)) + "\0"));
		}

		/// <summary>The FPGA version of the board.</summary>
		public string GetFpgaVersion(int board) { return GetBoardTypeVersion(board); }

		#endregion

		#region Service: ABus
		/// <summary>The names of the ABus nodes, comma separated.</summary>
		public string GetABusNodeNames()
		{
			for (Type t = ABus != null ? ABus.GetType() : null; t != null; t = t.BaseType)
				if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(ABusSlugT<,>))
					return string.Join(",", t.GetGenericArguments().Where(a => a.IsEnum).SelectMany(a => Enum.GetNames(a)).Distinct());
			return string.Empty;
		}

		/// <summary>Measures an ABus node.</summary>
		public double[] MeasureABus(string nodeName, int sampleRate, int samples, int delay, int average)
		{
			return ABus.Measure(nodeName, sampleRate, samples, delay, average);
		}
		#endregion

		#region Service: registers by name
		private readonly HashSet<string> mLocks = new HashSet<string>();

		private RegBase FindRegister(string group, string register)
		{
			IRegister reg = (CommonReg.GetGroup(group) ?? new IRegister[0])
				.FirstOrDefault(r => r != null && (r.Name == register || r.Name.EndsWith("." + register, StringComparison.Ordinal)));
			if (!(reg is RegBase))
				throw new InvalidParameterException(string.Format("No register '{0}' in group '{1}'", register, group));
			return (RegBase)reg;
		}

		private IBitField FindField(string group, string register, string field)
		{
			IBitField f = FindRegister(group, register).Fields.FirstOrDefault(x => x.Name == field);
			if (f == null)
				throw new InvalidParameterException(string.Format("No field '{0}' in register '{1}'", field, register));
			return f;
		}

		private bool IsLocked(params string[] path) { lock (mLocks) return mLocks.Contains(string.Join("/", path)); }
		private void SetLock(bool locked, params string[] path)
		{
			lock (mLocks) { if (locked) mLocks.Add(string.Join("/", path)); else mLocks.Remove(string.Join("/", path)); }
		}

		public long ReadRegisterByName(string group, string register) { return FindRegister(group, register).ReadValue(ActiveDriver); }

		/// <summary>Writes the register; a locked register is written only with forceApply.</summary>
		public void WriteRegisterByName(string group, string register, long value, bool forceApply)
		{
			RegBase reg = FindRegister(group, register);
			if (!IsLocked(group, register) || forceApply)
				reg.WriteValue(ActiveDriver, value);
		}

		public long ReadField(string group, string register, string field) { return FindField(group, register, field).Read(); }

		/// <summary>Writes the field unless it or its register is locked.</summary>
		public void WriteField(string group, string register, string field, long value)
		{
			IBitField f = FindField(group, register, field);
			if (!IsLocked(group, register) && !IsLocked(group, register, field))
				f.Write(ActiveDriver, (int)value);
		}

		public void LockRegisterByName(string group, string register) { FindRegister(group, register); SetLock(true, group, register); }
		public void UnlockRegisterByName(string group, string register) { SetLock(false, group, register); }
		public bool RegisterLockedByName(string group, string register) { return IsLocked(group, register); }
		public void LockField(string group, string register, string field) { FindField(group, register, field); SetLock(true, group, register, field); }
		public void UnlockField(string group, string register, string field) { SetLock(false, group, register, field); }
		public bool FieldLocked(string group, string register, string field) { return IsLocked(group, register, field) || IsLocked(group, register); }
		#endregion

		#region Licences
		/// <summary>The host identity from the licence service.</summary>
		public string HostId { get { return LicenseProxy != null ? LicenseProxy.HostId() : string.Empty; } }
		/// <summary>The installed licences: none.</summary>
		public string InstalledLicenses { get { return string.Empty; } }
		/// <summary>The core replacement licences: none.</summary>
		public string CoreReplacementLicenses { get { return string.Empty; } }
		/// <summary>The upgrade licences: none.</summary>
		public string UpgradeLicenses { get { return string.Empty; } }
		/// <summary>The module assignments of licences: none.</summary>
		public string ModuleAssignments { get { return string.Empty; } }

		/// <summary>Reconnects to the licence service.</summary>
		public void RestartLicenseConnection() { LicenseProxy = CreateLicenseProxy(); }

		/// <summary>Asks the licence service about a core replacement licence.</summary>
		public bool ValidateCoreReplacementLicense(string feature, string serialNumber, string replacementId)
		{
			return LicenseProxy != null && LicenseProxy.Validate(feature + ":" + serialNumber + ":" + replacementId, "1.0");
		}

		/// <summary>Removes a core replacement licence; none is installed, so false.</summary>
		public bool RemoveCoreReplacementLicense(string feature, string serialNumber, string oldSerialNumber) { return false; }

		/// <summary>Removes an upgrade licence; none is installed, so false.</summary>
		public bool RemoveUpgradeLicense(string feature, string serialNumber) { return false; }

		/// <summary>The seed an authorization for the secure settings is computed from.</summary>
		public string GetSeed(int index) { return SecureSettings is SecureSettings ? ((SecureSettings)SecureSettings).Seed : string.Empty; }

		/// <summary>Drops the pending options back to the base options.</summary>
		public bool OptionReset()
		{
			if (SecureSettings == null) return false;
			SecureSettings.Clear();
			return true;
		}
		#endregion

		#region Triggers
		/// <summary>The trigger with the given index (logical trigger or alias).</summary>
		public ICoreTrigger GetTrigger(Enum trigger) { return GetTrigger(Convert.ToInt32(trigger, CultureInfo.InvariantCulture)); }

		public ICoreTrigger GetTrigger(int index)
		{
			if (Triggers == null || index < 0 || index >= Triggers.Length)
				throw new InvalidParameterException(string.Format("No trigger {0}", index));
			return Triggers[index];
		}

		/// <summary>Signals a debug trace point (no debug trigger is routed here).</summary>
		protected void SoftwareTriggerIfPropertySet(DebugTrigger point) { }

		/// <summary>The event bit-field of a module event.</summary>
		protected virtual EventBF ModuleEventToBF(ModuleEvent value)
		{
			throw new InvalidParameterException(string.Format("Unknown module event {0}", value));
		}
		#endregion

		#region Software latches
		/// <summary>Makes a software latch reachable by name through the service interface.</summary>
		protected void AddSoftwareLatchAccess(SoftwareLatchPropertyBacking latch)
		{
			lock (mLatches) mLatches[latch.Name] = latch;
		}

		private SoftwareLatchPropertyBacking Latch(string name)
		{
			lock (mLatches)
			{
				SoftwareLatchPropertyBacking latch;
				if (!mLatches.TryGetValue(name, out latch))
					throw new InvalidParameterException(string.Format("No software latch '{0}'", name));
				return latch;
			}
		}

		/// <summary>The names of the software latches, comma separated.</summary>
		public string GetSoftwareLatchNames() { lock (mLatches) return string.Join(",", mLatches.Keys); }

		public bool GetSoftwareLatchLockStatus(string name) { return Latch(name).Locked; }

		public void SetSoftwareLatchLockStatus(string name, bool locked) { Latch(name).Locked = locked; }

		/// <summary>The value of the latch: the module property of that name, else the latch's own value.</summary>
		public long ReadSoftwareLatchValue(string name)
		{
			return Convert.ToInt64(CurrentLatchValue(Latch(name)), CultureInfo.InvariantCulture);
		}

		/// <summary>What the latch reads now: the module property of that name, else the latch's own value.</summary>
		private object CurrentLatchValue(SoftwareLatchPropertyBacking latch)
		{
			var property = GetType().GetProperty(latch.Name);
			return property != null && property.CanRead ? property.GetValue(this) : latch.Value;
		}

		/// <summary>Writes the latch value (through the module property of that name when there is one, which a lock
		/// does not stop here) and applies the settings when forceApply is set.</summary>
		public void WriteSoftwareLatchValue(string name, long value, bool forceApply)
		{
			SoftwareLatchPropertyBacking latch = Latch(name);
			var property = GetType().GetProperty(name);
			Type type = property != null ? property.PropertyType : (latch.DefaultValue ?? 0L).GetType();
			object typed = type == typeof(bool) ? (object)(value != 0) : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
			bool locked = latch.Locked;
			latch.Locked = false;
			try
			{
				if (property != null && property.CanWrite)
					property.SetValue(this, typed);
				latch.Value = typed;
			}
			finally
			{
				latch.Locked = locked;
			}
			if (forceApply)
				Apply();
		}

		/// <summary>Unlocks every latch and brings back its default.</summary>
		protected void ResetSoftwareLatches() { lock (mLatches) foreach (var l in mLatches.Values) l.Reset(); }

		/// <summary>Writes the latch values (what each reads now) to a file named prefix + module + time in the temp folder.</summary>
		protected void DumpLatchValues(string prefix)
		{
			var lines = new List<string>();
			lock (mLatches)
				foreach (var l in mLatches.Values)
					lines.Add(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", l.Name, CurrentLatchValue(l), l.Locked));
			string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(),
				string.Format("{0}{1}_{2:yyyyMMdd_HHmmss}.csv", prefix, ModuleName, DateTime.Now));
			System.IO.File.WriteAllLines(file, lines);
		}
		#endregion

		#region Registers
		/// <summary>The names of the register groups, comma separated.</summary>
		public string GetRegisterGroups() { return string.Join(",", CommonReg.GroupNames); }

		/// <summary>The registers of a group as "name,offset" pairs, comma separated; a name is the register's own,
		/// without the board prefix ("RfAtten" of "DownConverter.RfAtten").</summary>
		public string GetRegisterNames(string groupName)
		{
			return string.Join(",", (CommonReg.GetGroup(groupName) ?? new IRegister[0]).Where(r => r != null)
				.Select(r => r.Name.Substring(r.Name.IndexOf('.') + 1) + "," + r.Offset.ToString(CultureInfo.InvariantCulture)));
		}

		/// <summary>A register's definition: "size,type" and then "field,start,bits" for each field.</summary>
		public string GetRegisterDefinition(string groupName, string registerName)
		{
			IRegister reg = FindRegister(groupName, registerName);
			var parts = new List<string> { "32", AccessTypeName(reg.RegType) };
			var fields = reg is RegBase ? ((RegBase)reg).Fields : new IBitField[0];
			if (fields.Length == 0)
				parts.AddRange(new[] { "Value", "0", "32" });
			foreach (IBitField f in fields)
				parts.AddRange(new[] { f.Name, f.StartBit.ToString(CultureInfo.InvariantCulture), f.BitCount.ToString(CultureInfo.InvariantCulture) });
			return string.Join(",", parts);
		}

		/// <summary>The latch access type ("RW", "RO", "WO", "VolatileRw", "Flash") of a register type.</summary>
		private static string AccessTypeName(RegType type)
		{
			switch (type)
			{
				case RegType.Volatile: return "VolatileRw";
				case RegType.ReadOnly: case RegType.Read: case RegType.Status: case RegType.Error: case RegType.ReadOnTrigger: return "RO";
				case RegType.WriteOnly: case RegType.WO: case RegType.WO16: case RegType.WO32: case RegType.WriteOnTrigger: return "WO";
				case RegType.Flash: return "Flash";
				default: return "RW";
			}
		}

		/// <summary>Writes the registers that need it (all when forceApply) through the driver.</summary>
		public void RegApply(IRegDriver driver, IRegister[] regs, bool forceApply)
		{
			if (regs != null) RegApply(driver, regs, 0, regs.Length - 1, forceApply);
		}

		/// <summary>Writes the registers first..last that need it (all when forceApply) through the driver.</summary>
		public void RegApply(IRegDriver driver, IRegister[] regs, int first, int last, bool forceApply)
		{
			for (int i = Math.Max(first, 0); regs != null && i <= last && i < regs.Length; i++)
			{
				RegBase reg = regs[i] as RegBase;
				if (reg != null)
					reg.Apply(driver ?? ActiveDriver, forceApply);
				else if (regs[i] != null)
					regs[i].Apply(forceApply);
			}
		}

		public void RegApply(IRegDriver driver, IRegister[] regs, Enum first, Enum last, bool forceApply)
		{
			RegApply(driver, regs, Convert.ToInt32(first, CultureInfo.InvariantCulture), Convert.ToInt32(last, CultureInfo.InvariantCulture), forceApply);
		}

		/// <summary>Writes the registers of a group that need it (all when forceApply) through the driver.</summary>
		protected void ApplyRegValuesToHw(IRegDriver driver, IRegManager regs, bool forceApply)
		{
			CommonReg reg = regs as CommonReg;
			if (reg == null) return;
			reg.ApplyPlugInRegs(driver, forceApply);
			reg.ApplyCarrierRegs(driver, forceApply);
		}

		/// <summary>Writes every register's value, by group, to a file named prefix + module + time in the temp folder.</summary>
		protected void DriverLogPrint(string prefix)
		{
			var lines = new List<string>();
			foreach (string group in CommonReg.GroupNames)
				foreach (IRegister reg in CommonReg.GetGroup(group) ?? new IRegister[0])
					if (reg is RegBase)
						lines.Add(string.Format(CultureInfo.InvariantCulture, "{0},{1},0x{2:X4},0x{3:X8}", group, reg.Name, reg.Offset, ((RegBase)reg).ReadValue(ActiveDriver)));
			string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(),
				string.Format("{0}_{1}_{2:yyyyMMdd_HHmmss}.csv", prefix, ModuleName, DateTime.Now));
			System.IO.File.WriteAllLines(file, lines);
		}
		#endregion

		#region Common properties
		/// <summary>True when a property of the module base changed.</summary>
		protected bool AnyPropertyChangePending_CommonProperties { get { return PropertyChangePending(CorePropertyChanged.All); } }

		/// <summary>True when common registers must be written.</summary>
		protected bool AnyRegSettingsDirty_Common { get { return CommonReg != null && CommonReg.GetGroupDirtyBit("Common") != null && CommonReg.GetGroupDirtyBit("Common").IsDirty; } }

		/// <summary>Computes the common register values; the module's own pending properties stay pending.</summary>
		protected void UpdateRegValues_CommomProperties(bool forceApply) { ClearPropertyChangePending(CorePropertyChanged.LedColor); }

		/// <summary>Writes the common registers.</summary>
		protected void ApplyRegValuesToHw_CommonOnly(bool forceApply)
		{
			CommonReg.ApplyAllCommonReg(ActiveDriver, forceApply);
		}

		/// <summary>Sets the module base properties to their defaults.</summary>
		protected void ResetCommonProperties() { SetPropertyChangePending(CorePropertyChanged.All); }

		/// <summary>Sets the common register values to their defaults.</summary>
		protected void ResetCommonRegs() { }

		/// <summary>Sets the common carrier register values to their defaults.</summary>
		protected void ResetCommonCarrierRegs() { }
		#endregion

		#region Interrupt
		/// <summary>Starts the thread that, while the module is open, dispatches its events each time the hardware
		/// simulation raises the interrupt (an unmasked event was set).</summary>
		private void StartInterruptService()
		{
			if (mInterruptThread != null || mHardwareSimulation == null || mDisposed)
				return;
			WaitHandle[] handles = { mInterruptStop, mHardwareSimulation.InterruptSignal };
			mInterruptThread = new Thread(() =>
			{
				while (WaitHandle.WaitAny(handles) != 0)
				{
					AbstractCoreEvents events = CoreEvents as AbstractCoreEvents;
					try
					{
						if (events != null)
							events.DispatchEvents();
					}
					catch (Exception)
					{
						// a handler's failure does not end the interrupt service
					}
				}
			});
			mInterruptThread.IsBackground = true;
			mInterruptThread.Name = ModuleName + " interrupt";
			mInterruptThread.Start();
		}

		/// <summary>Stops the interrupt service; no handler is called afterwards.</summary>
		private void StopInterruptService()
		{
			mInterruptStop.Set();
			if (mInterruptThread != null && mInterruptThread != Thread.CurrentThread)
				mInterruptThread.Join();
			mInterruptThread = null;
		}
		#endregion

		#region Life cycle
		/// <summary>Completes construction (registers, boards, events, triggers).</summary>
		public abstract void FinishConstruction();

		/// <summary>Brings the hardware to its initial state.</summary>
		public virtual void InitializeHardware() { }

		/// <summary>Initializes the module and applies the default settings.</summary>
		public virtual void Initialize()
		{
			FinishConstruction();
			InitializeHardware();
			Reset();
		}

		/// <summary>Sets the properties to their defaults (applied by the next Apply).</summary>
		public void RestoreDefaultProperties() { ResetProperties(); }

		/// <summary>Brings back the default properties and software latches and applies everything.</summary>
		public virtual void Reset()
		{
			ResetSoftwareLatches();
			ResetProperties();
			ResetDefaultRegValues();
			Apply(true);
		}

		/// <summary>Checks the module: model and plug-in; throws for the errors in throwExceptionOn.</summary>
		public virtual ModuleErrors ValidateModule(ModuleErrors throwExceptionOn) { return ValidateModule(null, throwExceptionOn); }

		/// <summary>Checks the module: the device's model code against the model the module was created for, and its plug-in board.
		/// Each check is a row of the self-test log.</summary>
		protected ModuleErrors ValidateModule(Enum expectedModel, ModuleErrors throwExceptionOn)
		{
			ModuleErrors errors = ModuleErrors.NoError;
			int revision = CommonReg != null ? CommonReg.GetRegCommon(eCommonReg.Version).Read() : 0;
			if (expectedModel != null)
			{
				// the model the module was created for; the caller's model when it was created for none
				int expected = ModelCode != 0 ? ModelCode : Convert.ToInt32(expectedModel, CultureInfo.InvariantCulture);
				int device = Session != null ? Session.ModelCode : ModelCode;
				if (device != expected)
					errors |= ModuleErrors.ModelMismatch;
				AddSelfTestRow(errors & ModuleErrors.ModelMismatch, "Model", string.Format("0x{0:X4}", device), string.Format("0x{0:X4}", expected), revision);
			}
			bool present = PlugInPresent;
			if (!present)
				errors |= ModuleErrors.PlugInMissing;
			AddSelfTestRow(present ? ModuleErrors.NoError : ModuleErrors.PlugInMissing, "PlugInPresent", present ? "1" : "0", "1", revision);
			if ((errors & throwExceptionOn) != 0)
				throw new HardwareInitializationException(string.Format("Module {0} failed validation: {1}", ModuleName, errors));
			return errors;
		}

		/// <summary>The header of the self-test log; each row below it is code,slot,module,serial,test,units,measured,requirement,revision.</summary>
		private const string SelfTestLogHeader = "Code,Slot,Module,Serial,Test,Units,Measured,Requirement,Revision";

		private void AddSelfTestRow(ModuleErrors code, string test, string measured, string requirement, int revision)
		{
			SelfTestManager.Add(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4},,{5},{6},0x{7:X8}",
				(int)code, Slot, ModuleName, SerialNumber, test, measured, requirement, revision));
		}

		/// <summary>Checks an FPGA source file.</summary>
		public virtual ModuleErrors ValidateFpgaSource(string sourceFile, ModuleErrors throwExceptionOn)
		{
			ModuleErrors errors = System.IO.File.Exists(sourceFile) ? ModuleErrors.NoError : ModuleErrors.ModelMismatch;
			if ((errors & throwExceptionOn) != 0)
				throw new InvalidParameterException(string.Format("FPGA source '{0}' not found", sourceFile));
			return errors;
		}

		/// <summary>Runs the self test: 0 and an empty message when the module validates; the log has a row per check.</summary>
		public virtual void SelfTest(out int code, out string message)
		{
			SelfTestManager.Clear();
			SelfTestManager.Add(SelfTestLogHeader);
			ModuleErrors errors = ValidateModule(ModuleErrors.NoError);
			code = (int)errors;
			message = errors == ModuleErrors.NoError ? string.Empty : string.Format("{0}: {1}", ModuleName, errors);
		}

		/// <summary>A named driver value as text.</summary>
		public virtual string GetValue(string key)
		{
			string value;
			if (Options.TryGetValue(key, out value))
				return value;
			throw new InvalidParameterException(string.Format("Unknown key '{0}'", key));
		}

		/// <summary>Sets a named driver value.</summary>
		public virtual void SetValue(string key, string value) { Options[key] = value; }

		/// <summary>Closes the module and its sessions.</summary>
		public virtual void Close() { Dispose(); }

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>Releases the sessions.</summary>
		protected virtual void Dispose(bool disposing)
		{
			if (mDisposed) return;
			mDisposed = true;
			StopInterruptService();
			if (disposing && PxiSessions != null)
				foreach (ISession s in PxiSessions.Where(s => s != null).Distinct())
					s.Close();
		}
		#endregion
	}

	/// <summary>The base of the project's modules: a core module with save/recall of its settings.</summary>
	public abstract class CommonModule : AbstractCoreModule
	{
		private readonly Dictionary<string, long> mSavedLatches = new Dictionary<string, long>();

		protected CommonModule(string moduleName, int modelCode, ISession session, IRegDriver regDriver, Dictionary<string, string> options)
			: base(moduleName, modelCode, session, regDriver, options) { }

		/// <summary>Writes the secure settings state to the carrier's secure flash file.</summary>
		protected void SecureSettingsWriter(byte[] state)
		{
			GetBoard(CommonBoardIndex.Carrier).FileSystem.WriteFlashFileAsBinary(FG3040G_FLASH.SECURE_BLOCK_ID, state);
		}

		/// <summary>Keeps the software latch values.</summary>
		public virtual void Save()
		{
			mSavedLatches.Clear();
			foreach (string name in GetSoftwareLatchNames().Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
			{
				try { mSavedLatches[name] = ReadSoftwareLatchValue(name); }
				catch (Exception) { }
			}
		}

		/// <summary>Brings back the kept software latch values.</summary>
		public virtual void Recall()
		{
			foreach (var pair in mSavedLatches)
			{
				try { WriteSoftwareLatchValue(pair.Key, pair.Value, false); }
				catch (Exception) { }
			}
		}
	}
}
