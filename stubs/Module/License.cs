// Stands in for the licence service (Agilent.ModularInstruments.Core.License): it holds no licence and refuses every check.
using System;

namespace Agilent.ModularInstruments.Core.License
{
	/// <summary>The licence service.</summary>
	public interface ILicenseProxy
	{
		/// <summary>True when the licensing system is running.</summary>
		bool LicensingEnabled { get; }
		/// <summary>The host identity as "model,serial".</summary>
		string HostId();
		/// <summary>True when the feature is licensed in the given version.</summary>
		bool Validate(string feature, string version);
	}

	/// <summary>
	/// The licence service of this host: the licensing system runs, but no licence is installed and none can be
	/// added, so every check answers no.
	/// </summary>
	public class LicenseProxy : ILicenseProxy
	{
		private static readonly object mLock = new object();
		private static LicenseProxy mInstance;
		private static int mCount;

		internal LicenseProxy() { }

		/// <summary>The shared instance; counted, released by ReleaseInstance.</summary>
		public static LicenseProxy GetInstance()
		{
			lock (mLock)
			{
				if (mCount++ == 0)
					mInstance = new LicenseProxy();
				return mInstance;
			}
		}

		/// <summary>Releases one reference to the shared instance.</summary>
		public static void ReleaseInstance()
		{
			lock (mLock)
			{
				if (mCount > 0 && --mCount == 0)
					mInstance = null;
			}
		}

		/// <inheritdoc/>
		public bool LicensingEnabled { get { return true; } }

		/// <inheritdoc/>
		public string HostId() { return Environment.MachineName + ",0"; }

		/// <summary>No licence is installed: always false.</summary>
		public bool Validate(string feature, string version) { return false; }
	}
}
