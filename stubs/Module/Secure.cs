// Stands in for the module framework's secure settings (Agilent.ModularInstruments.Core.Secure): serial number, model and options kept in the module's secure flash block.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Agilent.ModularInstruments.Core.License;
using Agilent.ModularInstruments.Core.Utility;

namespace Agilent.ModularInstruments.Core.Secure
{
	/// <summary>
	/// The module's secure settings. Committed values come from the stored state; changes are kept pending and
	/// need an authorized Write, which this host cannot grant (no authorization service is installed).
	/// Hardware options are the stored option bits; the licence service adds none.
	/// </summary>
	public class SecureSettings : Agilent.ModularInstruments.ISecureSettings
	{
		#region Delegates
		/// <summary>Stores the serialized settings in non-volatile memory.</summary>
		public delegate void NonvolatileWrite(byte[] state);
		/// <summary>Returns the model name used for licences.</summary>
		public delegate string LicenseModelDelegate(SecureSettings settings);
		#endregion

		#region Fields
		private const string HardwareKey = "Hardware";
		private readonly NonvolatileWrite mWriter;
		private readonly LicenseModelDelegate mGetLicenseModelName;
		private readonly ILicenseProxy mLicenseProxy;
		private readonly ulong mUniqueId;
		private readonly Dictionary<string, object> mAuthorizedSettings = new Dictionary<string, object>();
		/// <summary>The settings waiting for an authorized write.</summary>
		protected Dictionary<string, object> mPendingAuthorizedSettings = new Dictionary<string, object>();
		#endregion

		#region Constructors
		/// <summary>Settings with no stored state: the default options.</summary>
		public SecureSettings(NonvolatileWrite writer, string modelName, string modelUpgradeName, ILicenseProxy licenseProxy)
		{
			mWriter = writer;
			mLicenseProxy = licenseProxy;
			ModelName = modelName;
			SetDefaults(string.Empty);
		}

		/// <summary>Settings of a module known only by its serial number (no stored state).</summary>
		public SecureSettings(string serialNumber, string modelName, ILicenseProxy licenseProxy)
		{
			mLicenseProxy = licenseProxy;
			ModelName = modelName;
			SetDefaults(serialNumber);
		}

		/// <summary>Settings read from the stored state of the module with the given flash id.
		/// An empty or foreign state gives the defaults, which are stored through the writer.</summary>
		public SecureSettings(byte[] state, ulong uniqueId, NonvolatileWrite writer, string modelName,
			LicenseModelDelegate getLicenseModelName, ILicenseProxy licenseProxy)
		{
			mWriter = writer;
			mUniqueId = uniqueId;
			mGetLicenseModelName = getLicenseModelName;
			mLicenseProxy = licenseProxy;
			ModelName = modelName;
			if (!Load(state))
			{
				SetDefaults(string.Empty);
				if (mWriter != null)
					mWriter(Serialize());
			}
		}
		#endregion

		#region State
		private void SetDefaults(string serialNumber)
		{
			mAuthorizedSettings["SerialNumber"] = serialNumber ?? string.Empty;
			mAuthorizedSettings["ManufacturingNumber"] = string.Empty;
			mAuthorizedSettings["AssetNumber"] = string.Empty;
			mAuthorizedSettings["SystemIdentification"] = ModelName ?? string.Empty;
			mAuthorizedSettings[HardwareKey] = DefaultHardwareOptions;
			ResetPending();
		}

		private void ResetPending()
		{
			mPendingAuthorizedSettings = new Dictionary<string, object>(mAuthorizedSettings);
		}

		private bool Load(byte[] state)
		{
			if (state == null || state.Length == 0)
				return false;
			var values = new Dictionary<string, string>();
			foreach (string line in Encoding.UTF8.GetString(state).TrimEnd('\0').Split('\n'))
			{
				int eq = line.IndexOf('=');
				if (eq > 0)
					values[line.Substring(0, eq)] = line.Substring(eq + 1);
			}
			string id;
			long options;
			if (!values.TryGetValue("UniqueId", out id) || id != mUniqueId.ToString(CultureInfo.InvariantCulture)
				|| !values.ContainsKey(HardwareKey) || !long.TryParse(values[HardwareKey], out options))
				return false;
			foreach (string key in new[] { "SerialNumber", "ManufacturingNumber", "AssetNumber", "SystemIdentification" })
				mAuthorizedSettings[key] = values.ContainsKey(key) ? values[key] : string.Empty;
			mAuthorizedSettings[HardwareKey] = options;
			ResetPending();
			return true;
		}

		private byte[] Serialize()
		{
			var sb = new StringBuilder();
			sb.Append("UniqueId=").Append(mUniqueId.ToString(CultureInfo.InvariantCulture)).Append('\n');
			foreach (var pair in mAuthorizedSettings)
				sb.Append(pair.Key).Append('=').Append(Convert.ToString(pair.Value, CultureInfo.InvariantCulture)).Append('\n');
			return Encoding.UTF8.GetBytes(sb.ToString());
		}

		private string Committed(string key) { return (string)mAuthorizedSettings[key]; }
		private string Pending(string key) { return (string)mPendingAuthorizedSettings[key]; }
		#endregion

		#region Properties
		private string ModelName { get; set; }
		/// <summary>The model name used for licences.</summary>
		public string LicenseModelName { get { return mGetLicenseModelName != null ? mGetLicenseModelName(this) : ModelName; } }

		public string SerialNumber { get { return Committed("SerialNumber"); } }
		public string PendingSerialNumber { get { return Pending("SerialNumber"); } set { mPendingAuthorizedSettings["SerialNumber"] = value ?? string.Empty; } }
		/// <summary>True when a serial number is stored.</summary>
		public bool SerialNumberValid { get { return !string.IsNullOrEmpty(SerialNumber); } }
		public string ManufacturingNumber { get { return Committed("ManufacturingNumber"); } }
		public string PendingManufacturingNumber { get { return Pending("ManufacturingNumber"); } set { mPendingAuthorizedSettings["ManufacturingNumber"] = value ?? string.Empty; } }
		public string AssetNumber { get { return Committed("AssetNumber"); } }
		public string PendingAssetNumber { get { return Pending("AssetNumber"); } set { mPendingAuthorizedSettings["AssetNumber"] = value ?? string.Empty; } }
		public string PendingSystemIdentification { get { return Pending("SystemIdentification"); } set { mPendingAuthorizedSettings["SystemIdentification"] = value ?? string.Empty; } }
		/// <summary>The stored option bits.</summary>
		public long HardwareOptions { get { return (long)mAuthorizedSettings[HardwareKey]; } }
		public long PendingHardwareOptions { get { return (long)mPendingAuthorizedSettings[HardwareKey]; } set { mPendingAuthorizedSettings[HardwareKey] = value; ForceValidHardwareOptions(); } }

		/// <summary>The challenge an authorization is computed from.</summary>
		public string Seed { get { return mUniqueId.ToString("X16", CultureInfo.InvariantCulture); } }

		/// <summary>The names of the stored options, comma separated.</summary>
		public string OptionSummary
		{
			get
			{
				var names = new List<string>();
				for (int bit = 0; bit < 63; bit++)
					if ((HardwareOptions & (1L << bit)) != 0)
						names.Add(OptionName(1L << bit));
				return string.Join(",", names);
			}
		}
		#endregion

		#region Options
		/// <summary>The options of a module with no stored state.</summary>
		protected virtual long DefaultHardwareOptions { get { return 0; } }
		/// <summary>The options every module has.</summary>
		protected virtual long BaseHardwareOptions { get { return 0; } }
		/// <summary>Removes option combinations that are not allowed from the pending options.</summary>
		protected virtual void ForceValidHardwareOptions() { }
		protected virtual void ClearPendingPrerequisite() { }
		protected virtual void RemovePendingPrerequisites(string option) { }
		protected virtual void AddToPendingPrerequisites(string option) { }
		/// <summary>The options the pending options need.</summary>
		protected virtual long PrerequisiteOptionsMask(long options) { return 0; }
		/// <summary>The option and the names it also goes by.</summary>
		protected virtual List<string> GetAliasOptions(string option) { return new List<string> { option }; }
		/// <summary>Options made redundant by the given ones.</summary>
		protected virtual long DuplicateOptionsMask(long options) { return 0; }

		/// <summary>The name of the option bit.</summary>
		public virtual string OptionName(long mask) { return "0x" + mask.ToString("X", CultureInfo.InvariantCulture); }

		/// <summary>The bit of the named option.</summary>
		public virtual long OptionMask(string name)
		{
			throw new InvalidParameterException(string.Format("Unknown option '{0}'", name));
		}

		/// <summary>True when one of the option bits is stored or licensed.</summary>
		public bool HasOption(long mask)
		{
			if ((HardwareOptions & mask) != 0)
				return true;
			return mLicenseProxy != null && mLicenseProxy.Validate(LicenseModelName + "-" + OptionName(mask), "1.0");
		}

		/// <summary>True when the named feature is available.</summary>
		public bool VerifyCapability(string feature)
		{
			try
			{
				return HasOption(OptionMask(feature));
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>Adds the comma separated options (and their prerequisites) to the pending options.</summary>
		public void AddOption(string options)
		{
			long pending = PendingHardwareOptions;
			foreach (string option in (options ?? "").Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries))
			{
				foreach (string alias in GetAliasOptions(option))
				{
					pending |= OptionMask(alias);
					AddToPendingPrerequisites(alias);
				}
			}
			pending |= PrerequisiteOptionsMask(pending);
			PendingHardwareOptions = pending;
		}

		/// <summary>Drops the pending options back to the base options.</summary>
		public void Clear()
		{
			ClearPendingPrerequisite();
			mPendingAuthorizedSettings[HardwareKey] = BaseHardwareOptions;
		}

		/// <summary>Commits the pending settings. Needs an authorization; this host has no authorization service,
		/// so the write is refused and the stored settings stay unchanged.</summary>
		public void Write(SecureWriteType type, string authorization)
		{
			throw new UnauthorizedAccessException(string.Format(
				"Secure settings write ({0}) refused: the authorization cannot be verified on this host.", type));
		}
		#endregion
	}
}
