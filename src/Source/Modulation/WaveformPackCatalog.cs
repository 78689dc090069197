using Agilent.MimeVia.ModuleDriver.Common.IO;
using Agilent.ModularInstruments.Core.License;
using Agilent.ModularInstruments.Core.Utility;
using Agilent.ModularInstruments.Utility;
using Agilent.SA.BackusDsp;
using Agilent.BasebandStudio.AgtWfmPkgLib2;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Source.Modulation
// Singleton instance of the Waveform License Manager

{
	[ComVisibleAttribute(false)]
	public class WaveformPackCatalog : IDisposable
	{
		// Waveform License Constants
		private const int MAX_NUM_5_PACK_LICENSES = 9;
		private const int MAX_NUM_50_PACK_LICENSES = 10;
		private const int SLOTS_PER_5_PACK_LICENSE = 5;
		private const int SLOTS_PER_50_PACK_LICENSE = 50;
		private const int MAX_NUM_5_PACK_SLOTS = (MAX_NUM_5_PACK_LICENSES * SLOTS_PER_5_PACK_LICENSE);
		private const int MAX_NUM_50_PACK_SLOTS = (MAX_NUM_50_PACK_LICENSES * SLOTS_PER_50_PACK_LICENSE);
		/// <summary>
		/// Nine five-packs give 45 slots and ten fifty-packs give 500, so Slots always has 545
		/// entries.
		/// </summary>
		private const int MAX_LICENSE_SLOTS = (MAX_NUM_5_PACK_SLOTS + MAX_NUM_50_PACK_SLOTS);
		private const string PACK_PRODUCT_BASE_NAME = "N7650B-";
		/// <summary>
		/// Five-pack options run from N7650B-221 to N7650B-229, and fifty-pack options from
		/// N7650B-250 to N7650B-259.
		/// </summary>
		private const int FIRST_5_PACK_LICENSE_NUMBER = 221;
		private const int LAST_5_PACK_LICENSE_NUMBER = (FIRST_5_PACK_LICENSE_NUMBER + MAX_NUM_5_PACK_LICENSES - 1);
		private const int FIRST_50_PACK_LICENSE_NUMBER = 250;
		private const int LAST_50_PACK_LICENSE_NUMBER = (FIRST_50_PACK_LICENSE_NUMBER + MAX_NUM_50_PACK_LICENSES - 1);
		private const int SLOT_TRIAL_PERIOD_IN_HOURS = 48;

		// Persistant data format.
		private const string MULTI_PACK_SUB_DIRECTORY = @"..\{094E6CEF-6876-47b5-A68A-7EEF0ACF07CD}";
		private const string MULTI_PACK_FILENAME = @"135DF5D3-FC7B-4a69-84D0-02407C890BE1";
		private const string MULTI_PACK_BACKUP_SUB_DIRECTORY = @"N7650B";
		private const string MULTI_PACK_BACKUP_FILENAME = @"WaveformLicenseBackup.bin";
		// The second place to backup the slot data (for recovering from system re-flash)
		private const string MULTI_PACK_SECOND_BACKUP_SUB_DIRECTORY = @"M9381A";
		private const string MULTI_PACK_SECOND_BACKUP_FILENAME = @"M9381A_Configuration.bin";
		// Locked waveform file directory: for moving from one controller to another
		private const string LOCKED_WAVEFORM_SUB_DIRECTORY = @"N7650B\Locked Waveforms";

		// Locking singelton initialisation
		private static readonly object mInstanceLock = new object();
		private static WaveformPackCatalog mInstance;
		private static int mCount;
		// Used to hold the root directory name as it was set externally
		private static string mRooFolder = "Keysight";

		// Name of the licensing system (we need to know this to pass on to the
		// sub-system when validating waveform files license requirements.)
		private string mLicenseModelName = "";

		// Locking
		private readonly object mPackLock = new object();
		private bool mDisposed;

		// Slots
		private readonly ILicenseProxy mLicenseProxy; // Reference to the Licensing system...
		/// <summary>
		/// Negative on purpose: a clock change counts as rollback only when time goes back by more
		/// than 30 minutes.
		/// </summary>
		private readonly TimeSpan mMaximumAllowedClockRollback = TimeSpan.FromMinutes(-30.0); // A negative maximum allowed backward clock shift
		private readonly TimeSpan mClockRollbackPenalty = TimeSpan.FromHours(2); // Apply this penalty to all slot times

		/// <summary>
		/// Order matters. The licensed count comes first, then the persisted slots are read.
		/// Initialize then turns any licensed slot that is empty or NotLicensed into Available,
		/// leaving persisted Trial, LockRequired and Locked slots alone. Finally the result is
		/// written back. With licensing disabled, NumLicensedSlots stays 0.
		/// </summary>
		private WaveformPackCatalog(ILicenseProxy licenseProxy, string licenseModelName)
		{
			mLicenseProxy = licenseProxy;
			mLicenseModelName = licenseModelName;
			Enabled = mLicenseProxy.LicensingEnabled;
			if (Enabled)
			{
				// Determine the number of licensed slots based on installed 
				// MPT licenses
				DetermineNumberLicensedSlots();
			}

			Slots = new WaveformLicenseSlot[MAX_LICENSE_SLOTS];

			// Read slot details from the secure storage.
			ReadSlotDetailsFromSecureStorage();

			Initialize();
			StoreSlotDetailsToSecureStorage();
		}
		/// <summary>
		/// The arguments are used only by the call that creates the instance; later calls return
		/// the existing instance as it is. Each call must be paired with one ReleaseInstance.
		/// </summary>
		public static WaveformPackCatalog GetInstance(ILicenseProxy LicenseProxy, string licenseModelName)
		{
			lock (mInstanceLock)
			{
				// Create the object if this is the first reference.
				if (mCount == 0)
					mInstance = new WaveformPackCatalog(LicenseProxy, licenseModelName);
				// Increment the reference count.
				mCount++;
				// Return the singleton instance.
				return mInstance;
			}
		}
		/// <summary>
		/// The release that brings the count to zero disposes the instance, which writes the slots
		/// out. It then clears the field so the next GetInstance builds a new instance.
		/// </summary>
		public static void ReleaseInstance()
		{
			lock (mInstanceLock)
			{
				// Degrement the reference count
				mCount--;

				// Free the object the if this is the last reference.
				if (mCount == 0)
				{
					mInstance.Dispose();
					mInstance = null;
				}
			}
		}
		private bool Enabled {get; set;}
		
		private int NumLicensedSlots {get; set;}
		
		/// <summary>
		/// After Initialize, NumAssignedSlots is never below NumLicensedSlots, and it only grows on
		/// recall. Slots assigned under licenses that are no longer installed therefore stay in the
		/// array.
		/// </summary>
		private int NumAssignedSlots {get; set;}
		
		/// <summary>The Slots array holds the current history of assigned trial, locked and not
		/// licensed state of the licensed and assigned slots.
		/// </summary>
		private WaveformLicenseSlot[] Slots {get; set;}
		private static string RootFolder
		{
			get
			{
				return mRooFolder;
			}
			set
			{
				mRooFolder = value;
			}
		}
		
		private string ControllerModelNumber
		{
			get
			{
				if (!mLicenseProxy.LicensingEnabled)
					return "";
				// HostId is split on commas; the model is the text before the first comma.
				return mLicenseProxy.HostId().Split(new char[] { ',' })[0];
			}
		}
		
		private string ControllerSerialNumber
		{
			get
			{
				if (!mLicenseProxy.LicensingEnabled)
					return "";
				// Throws IndexOutOfRangeException when HostId has no comma. The storage read and
				// write paths turn that into their own error.
				return mLicenseProxy.HostId().Split(new char[] { ',' })[1];
			}
		}

		public string Summary
		{
			get
			{
				lock (mPackLock)
				{
					if (!Enabled)
					return "Waveform multi-pack licenses are not available due to a licensing system problem.*";

					// Be sure to refresh the slot status array before reporting it.
					ReadSlotDetailsFromSecureStorage();

					StringBuilder sb = new StringBuilder();
					int nAvailable = 0;
					int nTrialSlots = 0;
					int nLockedSlots = 0;
					int nLockRequiredSlots = 0;
					for (int i = 0; i < NumLicensedSlots; i++)
					{
						WaveformLicenseSlot slot = Slots[i];
						if (slot == null)
						{
							sb.Append(string.Format("Error reading summary information for slot #{0}.", i));
							continue;
						}
						string slotTime = "";
						switch (slot.Status)
						{
							case WaveformSlotStatus.Available:
							   nAvailable++;
								break;
							case WaveformSlotStatus.Trial:
								nTrialSlots++;
								slotTime = slot.TrialTimeRemaining.ToString();
								break;
							case WaveformSlotStatus.LockRequired:
								nLockRequiredSlots++;
								break;
							case WaveformSlotStatus.Locked:
								nLockedSlots++;
								slotTime = slot.TimeLocked.ToString();
								break;
						}
						sb.Append(i + "|" + slot.Status.GetAttribute() + "|" + slotTime + "|" +
							string.Format("{0}", slot.WaveformName) + "|" + slot.WaveformId + "*");
					}

					// Slots between the licensed and assigned counts keep their waveform data but
					// are reported as NotLicensed.
					for (int i = NumLicensedSlots; i < NumAssignedSlots; i++)
					{
						WaveformLicenseSlot slot = Slots[i];
						if (slot == null)
						{
							sb.Append(string.Format("Error reading summary information for slot #{0}.", i));
							continue;
						}
						sb.Append(i + "|" + WaveformSlotStatus.NotLicensed.GetAttribute() + "|" + "" + "|" +
							slot.WaveformName + "|" + slot.WaveformId + "*");
					}
					// The Not Licensed total counts all 545 possible slots not covered by a
					// license, not only the assigned ones; for example, 55 licensed slots report
					// 490. Each record is a set of '|'-separated fields ending in '*'.
					sb.Insert(0, string.Format("Slot Summary\nAvailable: {0}   Trial: {1}   Lock Required: {2}   Locked: {3}   Not Licensed: {4}*",
						nAvailable, nTrialSlots, nLockRequiredSlots, nLockedSlots, MAX_LICENSE_SLOTS - NumLicensedSlots));
					return sb.ToString();
				}
			}
		}

		/// <summary>
		/// Each installed option adds its pack size. For example, if N7650B-221 and N7650B-250 are
		/// both valid, there are 55 licensed slots, indices 0 to 54.
		/// </summary>
		private void DetermineNumberLicensedSlots()
		{
			int nLicensedSlots = 0;

			for (int i = FIRST_5_PACK_LICENSE_NUMBER; i <= LAST_5_PACK_LICENSE_NUMBER; ++i)
			{
				string packName = PACK_PRODUCT_BASE_NAME + i;
				if (Validate(packName))
				{
					nLicensedSlots += 5;
				}
			}
			for (int i = FIRST_50_PACK_LICENSE_NUMBER; i <= LAST_50_PACK_LICENSE_NUMBER; ++i)
			{
				string packName = PACK_PRODUCT_BASE_NAME + i;
				if (Validate(packName))
				{
					nLicensedSlots += SLOTS_PER_50_PACK_LICENSE;
				}
			}
			NumLicensedSlots = nLicensedSlots;
		}

		// Initialize to the empty state
		private void Initialize()
		{
			for (int i = 0; i < NumLicensedSlots; i++)
			{
				if ((Slots[i] == null) || (WaveformSlotStatus.NotLicensed == Slots[i].Status))
					Slots[i] = new WaveformLicenseSlot(WaveformSlotStatus.Available, 0, "", DateTime.MaxValue);
			}
			if (NumAssignedSlots < NumLicensedSlots)
				NumAssignedSlots = NumLicensedSlots;
		}
		
		/// <summary>Reads the state of the requested waveform slot.
		/// 
		/// This function returns the state of one of the waveform license slots
		/// defined within the waveform multi-pack license slots. State is held
		/// in an array  of slot status items which is refreshed in situations
		/// where the slot state is required.
		/// </summary>
		/// <param name="index">Slot index for which status is required.</param>
		public bool ReadSlot(int index, out string status, out string time, out string filename, out string id)
		{
			lock (mPackLock)
			{
				// Initialize out variables.
				status = "";
				time = "";
				filename = "";
				id = "";
				// Refresh the slot status array from the persistant storage
				ReadSlotDetailsFromSecureStorage();
				// Validate passed index.
				if (index >= NumAssignedSlots)
					return false;
				if (index >= NumLicensedSlots)
					status = WaveformSlotStatus.NotLicensed.GetAttribute();
				else
					status = Slots[index].Status.GetAttribute();

				switch (Slots[index].Status)
				{
					case WaveformSlotStatus.Trial:
						time = Slots[index].TrialTimeRemaining.ToString();
						break;
					case WaveformSlotStatus.Locked:
						time = Slots[index].TimeLocked.ToString();
						break;
					default:
						time = "";
						break;
				}

				// Return the slot data.
				filename = Slots[index].WaveformName;
				id = Slots[index].WaveformId.ToString();
				return true;
			}
		}
		/// <summary>Update slot:
		/// Call this function to update a multi-pack slot. It will transition the state of that
		/// 'slot' and handle the changing of the state from an unavailable slot to a Trial slot.
		/// Once the slot has been updated then the settings stored within that slot will be used
		/// whilst the slot state is Trial or Locked.
		/// </summary>
		/// <param name="Index">The index of the slot being updated</param>
		/// <param name="Filename">The filename the licensing system needs to look at to get the required
		/// licensing for that waveform file.</param>
		public bool UpdateSlot(int Index, string Filename)
		{
			// If the header cannot be read here, the id stays empty and the overload below reads
			// the file itself.
			string waveformId = "";
			try
			{
				Agilent.BasebandStudio.AgtWfmPkgLib2.WaveformHeader waveformHeader;
				WfmFileReader wfmReader = new WfmFileReader(Filename);
				waveformHeader = wfmReader.Header;
				wfmReader.Dispose();
				waveformId = waveformHeader.Base_UniqueWaveformId.ToString();
			}
			catch
			{
			}
			return UpdateSlot(Index, Filename, waveformId);
		}
		/// <summary>Update slot:
		/// Call this function to update a multi-pack slot. It will transition the state of that
		/// 'slot' and handle the changing of the state from a Lock Required slot to a Trial slot.
		/// Once the slot has been updated then the settings stored within that slot will be used
		/// whilst the slot state is Trial or Locked.
		/// </summary>
		/// <param name="index">The index of the slot being updated</param>
		/// <param name="filename">The filename the licensing system needs to look at to get the required
		/// licensing for that waveform file.</param>
		public bool UpdateSlot(int index, string filename, string waveformId)
		{
			lock (mPackLock)
			{
				// Refresh the slot status array from the persistant storage
				ReadSlotDetailsFromSecureStorage();
				// Validate the passed index
				if (index >= NumLicensedSlots)
					return false;
				if (index >= NumAssignedSlots)
				{
					return false;
				}

				// Read the waveform header from the waveform file
				WaveformHeader waveformHeader;
				WfmFileReader wfmReader = new WfmFileReader(filename);
				waveformHeader = wfmReader.Header;
				wfmReader.Dispose();
				// A waveform may take a slot only if it needs a license and is not already
				// playable with the installed licenses.
				if (waveformHeader.Base_RequiredOption == 0 ||
					string.IsNullOrEmpty(waveformHeader.License_Specification))
				{
					ThrowException(string.Format(
						"Attempt to update slot #{0} with a waveform file which doesn't require licensing: {1}.",
						index, filename));
					return false;
				}

				WaveformLicense currentLicenses = new WaveformLicense(mLicenseProxy, mLicenseModelName);
				if (currentLicenses.EvaluateLicense(waveformHeader.License_Specification))
				{
					ThrowException(string.Format(
						"Attempt to update slot #{0} with a waveform which is already playable on this system using installed Connectivity and Capability licenses: {1}.",
						index, filename));
					return false;
				}

				// Set the file's unique id
				uint fileUniqueId = Convert.ToUInt32(waveformId);
				if (fileUniqueId != waveformHeader.Base_UniqueWaveformId)
				{
					ThrowException(string.Format(
						"Attempt to update slot #{0} using an inconsistent waveform identifier: {1}, {2}.",
						index, filename, waveformId));
					return false;
				}
				// Check to see if we've already used this id.
				int existingSlotIndex = SearchWaveformIds(fileUniqueId, NumAssignedSlots);
				if (existingSlotIndex >= 0 && existingSlotIndex != index)
				{
					ThrowException(string.Format(
						"Attempt to update slot #{0} with a waveform containing same license identifier as an existing waveform in slot #{1}.",
						index, existingSlotIndex));
					return false;
				}

				switch (Slots[index].Status)
				{
					case WaveformSlotStatus.LockRequired:
						// All we're doing is updating the waveform file name and tag.
						Slots[index].WaveformName = filename;
						Slots[index].WaveformId = fileUniqueId;
						break;
					case WaveformSlotStatus.Trial:
						// All we're doing is updating the waveform file name and tag.
						// Also update the trial time based on the current time.
						Slots[index].WaveformName = filename;
						Slots[index].WaveformId = fileUniqueId;
						// Replacing the waveform in a Trial slot does not restart the trial; the
						// elapsed time is charged.
						UpdateTrialTime(index, DateTime.Now);
						break;
					case WaveformSlotStatus.NotLicensed:
						ThrowException(string.Format("Attempt to update a Not Licensed waveform slot #{0}.", index));
						return false;
					// Only an Available slot starts a new 48-hour trial.
					case WaveformSlotStatus.Available:
						Slots[index].Status = WaveformSlotStatus.Trial;
						Slots[index].TrialTimeLastWrite = DateTime.Now;
						Slots[index].TrialTimeRemaining = new TimeSpan(SLOT_TRIAL_PERIOD_IN_HOURS, 0, 0);
						Slots[index].WaveformName = filename;
						Slots[index].WaveformId = fileUniqueId;
						break;
					case WaveformSlotStatus.Locked:
						ThrowException(string.Format("Attempt to update Locked waveform slot #{0}.", index));
						return false;
					default:
						ThrowException(string.Format("Unsupported WaveformSlotStatus: {0}", Slots[index].Status.GetAttribute()));
						return false;
				}
				StoreSlotDetailsToSecureStorage();

				return true;
			}
		}
		/// <summary>Requests that a slot be locked
		/// Call this function to change the state of a slot from Trial to Locked so that the
		/// stored waveform file within that slot cannot be over-written or the slot cleared.
		/// </summary>
		/// <param name="index">The index of the slot to be locked</param>
		public bool LockSlot(int index)
		{
			lock (mPackLock)
			{
				// Refresh the slot status array from the persistant storage
				ReadSlotDetailsFromSecureStorage();
				// Validate index request
				if (index >= NumLicensedSlots)
					return false;
				if (index >= NumAssignedSlots)
				{
					return false;
				}
				switch (Slots[index].Status)
				{
					case WaveformSlotStatus.Trial:
					case WaveformSlotStatus.LockRequired:
						// A WaveformId of 0 means the slot is empty.
						if (Slots[index].WaveformId == 0)
						{
							ThrowException(string.Format("Attempt to Lock empty waveform slot #{0}.", index));
							return false;
						}
						// Change the state to locked, will not lock an empty slot
						Slots[index].Status = WaveformSlotStatus.Locked;
						Slots[index].TimeLocked = DateTime.Now;
						break;
					case WaveformSlotStatus.NotLicensed:
						ThrowException(string.Format("Attempt to Lock unlicensed waveform slot #{0}.", index));
						return false;
					case WaveformSlotStatus.Available:
						ThrowException(string.Format("Attempt to Lock empty waveform slot #{0}.", index));
						return false;
					case WaveformSlotStatus.Locked:
						ThrowException(string.Format("Attempt to Lock already locked waveform slot #{0}.", index));
						return false;
					default:
						ThrowException(string.Format("Unsupported WaveformSlotStatus: {0}", Slots[index].Status.GetAttribute()));
						return false;
				}

				// Save the slot info before creating the backup file
				StoreSlotDetailsToSecureStorage();

				// Backup the waveform file. Put a copy of the waveform file into the N7650B\Locked Waveforms
				// backup folder location. The files will be named by slot number and the orignal waveform
				// file name: e.g. Slot0_LTE_TUX.wfm
				try
				{
					// The lock is stored before the copy, so a failed backup still leaves the slot
					// Locked while the caller gets an exception. Example name: slot 3 holding
					// C:\w\LTE.wfm gives Slot3_LTE.wfm. The copy is made read-only.
					string filename = string.Format("Slot{0}_{1}", index, Path.GetFileName(Slots[index].WaveformName));
					string pathName = Support.CreateDirectory(true, LOCKED_WAVEFORM_SUB_DIRECTORY, filename, RootFolder);
					if (File.Exists(pathName))
					{
						ThrowException("Waveform file was not backed up because a backup file with the same name already exists.");
					}
					File.Copy(Slots[index].WaveformName, pathName, true);
					File.SetAttributes(pathName, FileAttributes.ReadOnly);
				}
				catch (Exception error)
				{
					// An error occured backing up the file. Let the caller decide what to do about it.
					ThrowException(string.Format(
						"Could not write backup copy of locked waveform in slot {0}. {1}",
						index, error.Message));
				}

				return true;
			}
		}
		/// <summary>Restores the backed-up waveform file of a locked slot.
		/// Call this function to copy the backup of the waveform file held for a Locked slot
		/// into the given directory. The slot then refers to the restored file.
		/// </summary>
		/// <param name="index">The index of the slot to be restored</param>
		/// <param name="directoryName">The directory the waveform file is restored to</param>
		public bool RestoreSlot(int index, string directoryName)
		{
			lock (mPackLock)
			{
				// Refresh the slot status array from the persistant storage
				ReadSlotDetailsFromSecureStorage();
				// Validate index request
				if (index >= NumLicensedSlots)
					return false;
				if (index >= NumAssignedSlots)
				{
					return false;
				}
				switch (Slots[index].Status)
				{
					case WaveformSlotStatus.Locked:
						break;
					case WaveformSlotStatus.NotLicensed:
					case WaveformSlotStatus.Available:
					case WaveformSlotStatus.Trial:
					case WaveformSlotStatus.LockRequired:
						ThrowException(string.Format("Attempt to Restore waveform slot #{0} which is not Locked.", index));
						return false;
					default:
						ThrowException(string.Format("Unsupported WaveformSlotStatus: {0}", Slots[index].Status.GetAttribute()));
						return false;
				}

				// Copy the backup of the waveform file from the locked waveform folder into
				// the given directory. The backup files are named by slot number and the orignal waveform
				// file name: e.g. Slot0_LTE_TUX.wfm
				try
				{
					// Finds the backup with the same Slot{index}_{name} rule that LockSlot used.
					// The slot index and file name must therefore match those in use at lock time.
					string fileName = Path.GetFileName(Slots[index].WaveformName);
					string filename = string.Format("Slot{0}_{1}", index, fileName);
					string lockedWave = Support.CreateDirectory(true, LOCKED_WAVEFORM_SUB_DIRECTORY, filename, RootFolder);
					if (File.Exists(lockedWave))
					{
						string outputWave = Path.Combine(directoryName, fileName);
						if (File.Exists(outputWave))
						{
							ThrowException(string.Format(
								"Waveform file was not restored because a file with the same name already exists in the specified directory: {0}", directoryName));
						}
						// Read back the Waveform id and check it against what we think we've got:
						WaveformHeader waveformHeader;
						WfmFileReader wfmReader = new WfmFileReader(lockedWave);
						waveformHeader = wfmReader.Header;
						wfmReader.Dispose();
						// The backup must carry the waveform id recorded for the slot.
						if (waveformHeader.Base_UniqueWaveformId != Slots[index].WaveformId)
						{
							ThrowException("Waveform file was not restored because WaveformId are different.");
						}

						File.Copy(lockedWave, outputWave, true);
						// After a restore, the slot refers to the copy in directoryName.
						Slots[index].WaveformName = outputWave;
					}
					else
					{
						ThrowException(string.Format(
							"Could not locate backup copy of waveform. File not restored to directory: {0}", directoryName));
					}
				}
				catch (Exception error)
				{
					// An error occured restoring the file. Let the caller decide what to do about it.
					ThrowException(string.Format(
						"Could not restore locked waveform in slot {0}. {1}",
						index, error.Message));
					return false;
				}

				// Save the slot info
				StoreSlotDetailsToSecureStorage();

				return true;
			}
		}
		/// <summary>Perform the licence check.
		/// Determine if a licence is present and has required revision number.
		/// </summary>
		/// <param name="name">Name of the licence being checked.</param>
		/// <returns>
		/// True if licence is valid, otherwise false.
		/// </returns>
		private bool Validate(string name)
		{
			// Check the sub system licensing.
			return mLicenseProxy.Validate(name, "1.0");
		}

		/// <summary>Report an error about the check of the waveform packs.
		/// </summary>
		/// <param name="error">The string to report.</param>
		private void ReportError(string error)
		{	
			// Errors reported here go only to Trace.
			System.Diagnostics.Trace.WriteLine(error);
		}
		
		/// <summary>
		/// Always throws a plain Exception carrying the message.
		/// </summary>
		private void ThrowException(string error)
		{
			throw new System.Exception(error);
		}

		private void InitializeSlots()
		{
			DateTime emptyTime = new DateTime();

			foreach (WaveformLicenseSlot slot in Slots)
			{
				slot.Status = WaveformSlotStatus.Available;
				slot.WaveformName = "";
				slot.WaveformId = 0;
				slot.TrialTimeLastWrite = emptyTime;
				slot.TrialTimeRemaining = TimeSpan.Zero;
				slot.TimeLocked = emptyTime;
			}
		}
		
		/// <summary>Updates the trial time of all slots in the Trial state.
		/// </summary>
		public void UpdateAllTrialTimes()
		{
			lock (mPackLock)
			{
				DateTime timeNow = DateTime.Now;
				for (int i = 0; i < NumAssignedSlots; i++)
				{
					if (WaveformSlotStatus.Trial == Slots[i].Status)
						UpdateTrialTime(i, timeNow);
				}
			}
		}

		private void UpdateTrialTime(int index, DateTime timeNow)
		{
			WaveformLicenseSlot slot = Slots[index];
			if (WaveformSlotStatus.Trial != slot.Status)
				return;
			// Elapsed time since the last charge. A clock set back by up to 30 minutes still costs
			// trial time, because Duration() makes the negative delta positive. For example, a
			// last write at 10:00 and a current time of 09:50 gives -10 minutes, which is charged
			// as 10.
			TimeSpan delta = timeNow - slot.TrialTimeLastWrite;
			// A larger step back (below -30 minutes) is charged a flat 2 hours. For example, a
			// last write at 10:00 and a current time of 07:00 costs 2 hours, not 3.
			if (delta < mMaximumAllowedClockRollback)
			{
				delta = mClockRollbackPenalty;
			}
			delta = delta.Duration();

			// TrialTimeLastWrite must move to timeNow on every charge, or the same interval would
			// be subtracted again on the next call.
			slot.TrialTimeLastWrite = timeNow;
			slot.TrialTimeRemaining = slot.TrialTimeRemaining.Subtract(delta);
			// An exhausted trial is clamped to zero and becomes LockRequired. It never goes back
			// to Available here.
			if (slot.TrialTimeRemaining <= TimeSpan.Zero)
			{
				slot.TrialTimeLastWrite = timeNow;
				slot.TrialTimeRemaining = TimeSpan.Zero;
				slot.Status = WaveformSlotStatus.LockRequired;
			}
		}

		/// <summary>Determines if a waveform is licensed or if it is not licensed.
		/// </summary>
		/// <param name="waveformId">The unique identifier of the waveform.</param>
		/// <returns>True if the waveform may be played.</returns>
		public bool IsWaveformLicensed(uint waveformId)
		{
			lock (mPackLock)
			{
				bool isLicensed = false;
				// Only licensed slots are searched, so a waveform held in a NotLicensed slot is
				// never reported as licensed.
				int slotIndex = SearchWaveformIds(waveformId, NumLicensedSlots);
				if (-1 < slotIndex)
				{
					// Trial time is charged before the check, so an expired trial has already
					// become LockRequired.
					UpdateTrialTime(slotIndex, DateTime.Now);
					isLicensed = Slots[slotIndex].AllowWaveformPlay(waveformId);
				}
				return isLicensed;
			}
		}

		/// <summary>
		/// Returns null when the waveform is in no licensed slot or its slot is not in Trial.
		/// Returns DateTime(0) when the trial time is used up, and otherwise now plus the remaining
		/// time. Remaining time is not charged here first, so it reflects the last charge.
		/// </summary>
		public DateTime? ComputeExpirationDate(uint waveformId)
		{
			lock (mPackLock)
			{
				int slotIndex = SearchWaveformIds(waveformId, NumLicensedSlots);
				DateTime? expirationDate = null;
				if (-1 < slotIndex)
				{
					WaveformLicenseSlot slot = Slots[slotIndex];
					if (WaveformSlotStatus.Trial == slot.Status)
					{
						if (slot.TrialTimeRemaining > TimeSpan.Zero)
						{
							expirationDate = DateTime.Now.Add(slot.TrialTimeRemaining);
						}
						else
						{
							expirationDate = new DateTime(0);
						}
					}
				}
				return expirationDate;
			}
		}


		/// <summary>
		/// Returns the first slot below nSlots holding the id, or -1 if none does. Null entries are
		/// skipped.
		/// </summary>
		private int SearchWaveformIds(uint waveformId, int nSlots)
		{
			int nFound = -1;
			bool fFound = false;
			for (int i = 0; !fFound && i < nSlots; i++)
			{
				if (Slots[i] != null && Slots[i].WaveformId == waveformId)
				{
					fFound = true;
					nFound = i;
				}
			}
			return nFound;
		}


		#region encoding/decoding

		/// <summary>
		/// These codes are the persisted status byte. ByteToStatus and StatusToByte must stay exact
		/// inverses, or stored files decode to different states.
		/// </summary>
		private static WaveformSlotStatus ByteToStatus(byte value)
		{
			switch (value)
			{
				case 0:
					return WaveformSlotStatus.NotLicensed;
				case 1:
					return WaveformSlotStatus.Available;
				case 2:
					return WaveformSlotStatus.Trial;
				case 3:
					return WaveformSlotStatus.LockRequired;
				case 4:
					return WaveformSlotStatus.Locked;
				default:
					throw new ApplicationException(string.Format("Unmapped WaveformSlotStatus {0}", value));
			}
		}

		private static Byte StatusToByte(WaveformSlotStatus value)
		{
			switch (value)
			{
				case WaveformSlotStatus.NotLicensed:
					return 0;
				case WaveformSlotStatus.Available:
					return 1;
				case WaveformSlotStatus.Trial:
					return 2;
				case WaveformSlotStatus.LockRequired:
					return 3;
				case WaveformSlotStatus.Locked:
					return 4;
				default:
					throw new ApplicationException(string.Format("Unmapped WaveformSlotStatus {0}", value));
			}
		}

		private static readonly Type SecureStorageEncodingType = typeof(ArrayList);

		/// <summary>A reference point for all time based counting at one minute resolution
		/// </summary>
		static readonly DateTime mBaseTime = new DateTime(2012, 1, 1);
		
		/// <summary>
		/// Stores a time as tenths of a minute since 1 Jan 2012, rounded up. The values -1 and 0
		/// are reserved for DateTime.MaxValue and the default DateTime. Example: 1 Jan 2012
		/// 01:00:30 is 60.5 minutes and is stored as 605.
		/// </summary>
		private static int TimeToStorageInt(DateTime value)
		{
			int intValue = 0;
			if (value == DateTime.MaxValue)
				intValue = -1; // Use 0xFFFFFFFF to represent a DateTime.MaxValue.
			else if (value == new DateTime())
				intValue = 0; // Use default(uint) to represent a DateTime() with 0 time.
			else
				intValue = (int)Math.Ceiling((value - mBaseTime).TotalMinutes*10);
			return intValue;
		}

		private static DateTime StorageIntToTime(int value)
		{
			DateTime time;
			if (value == -1)
			{
				time = DateTime.MaxValue;
			}
			else if (value == 0)
			{
				time = new DateTime();
			}
			else
			{
				// Inverse of TimeToStorageInt: 605 gives the base time plus 60.5 minutes.
				double minutes = value/10.0;
				time = mBaseTime.AddMinutes(minutes);
			}
			return time;
		}


		/// <summary>
		/// Stored in tenths of a minute, rounded up. The full 48-hour trial is 2880 minutes, stored
		/// as 28800.
		/// </summary>
		private static int TimeSpanToStorageInt(TimeSpan value)
		{
			int intValue = 0;
			if (value == TimeSpan.MaxValue)
				intValue = -1; // Use 0xFFFFFFFF to represent TimeSpan.MaxValue.
			else if (value == new TimeSpan())
				intValue = 0; // Use default(uint) to represent a TimeSpan with 0 time.
			else
				intValue = (int)Math.Ceiling(value.TotalMinutes * 10);
			return intValue;
		}

		private static TimeSpan StorageIntToTimeSpan(int value)
		{
			TimeSpan time;
			if (value == -1)
				time = TimeSpan.MaxValue;
			else if (value == 0)
				time = new TimeSpan();
			else
				time = new TimeSpan(0, (int)(value / 10.0), 0);
			return time;
		}
		/// <summary>The definitive storage format for multi-pack waveform slots
		/// The persisted data is a set of arrays which consists of:
		///   One array for Header data containing:
		///     (int) storageVersion number 
		///     (int) NumAssignedSlots.
		///   One array per valid slot composed of:
		///     (Int16) slotnumber
		///     (Byte) status
		///     (int) time the slot was locked.
		///     (int) waveformId
		///     (int) TrialTimeLastWrite
		///     (int) TrialTimeRemaining
		///     (string) WaveformName
		/// </summary>
		private void StoreSlotDetailsToSecureStorage()
		{
			// Nothing is written while no slot is assigned, for example when no pack is licensed
			// and nothing was recalled. Trial times are charged first so that the stored
			// TrialTimeLastWrite and remaining time agree.
			if (NumAssignedSlots > 0)
			{
				// Bring the trial times up to date before saving them
				UpdateAllTrialTimes();

				WriteToSecureStorage(CreateSecureStorageData());
			}
		}

		private void WriteToSecureStorage(ArrayList data)
		{
			string fileHeader = "Default header";
			try
			{
				fileHeader = ControllerModelNumber + "," + ControllerSerialNumber;
			}
			catch
			{
				ThrowException("Error enabling multi-pack waveform slots.");
				return;
			}

			int numErrors = 0;

			try
			{
				WriteToFile(GetPersistedSlotInfoFilename(), SLOT_INFO_FILE_HEADER + fileHeader, data);
			}
			catch
			{
				numErrors++;
			}
			try
			{
				WriteToFile(GetBackupFilename(), SLOT_INFO_BACKUP_FILE_HEADER + fileHeader, data);
			}
			catch
			{
				numErrors++;
			}
			try
			{
				WriteToFile(GetSecondBackupFilename(), SLOT_INFO_SECOND_BACKUP_FILE_HEADER + fileHeader, data);
			}
			catch
			{
				numErrors++;
			}

			// The same data goes to three files. An error is raised only when all three writes
			// throw.
			if (numErrors >= 3)
			{
				ThrowException("Error updating multi-pack waveform slots.");
			}
		}

		private void ReadSlotDetailsFromSecureStorage()
		{
			ReadFromSecureStorage();
		}

		/// <summary>Read back the persisted slot data. This sets up all of the defined
		/// pack slots.
		/// 
		/// Reads the persistant slot states from the primary file and both backup files.
		/// </summary>
		internal void ReadFromSecureStorage()
		{
			string fileHeader = "Default header";
			try
			{
				fileHeader = ControllerModelNumber + "," + ControllerSerialNumber;
			}
			catch
			{
				ThrowException("Error retrieving multi-pack waveform slots.");
				return;
			}

			int numErrors = 0;

			try
			{
				ReadFromFile(GetPersistedSlotInfoFilename(), SLOT_INFO_FILE_HEADER + fileHeader);
			}
			catch
			{
				numErrors++;
			}
			try
			{
				ReadFromFile(GetBackupFilename(), SLOT_INFO_BACKUP_FILE_HEADER + fileHeader);
			}
			catch
			{
				numErrors++;
			}
			try
			{
				ReadFromFile(GetSecondBackupFilename(),
					SLOT_INFO_SECOND_BACKUP_FILE_HEADER + fileHeader);
			}
			catch
			{
				numErrors++;
			}

			// Likewise, reading fails only when all three files throw.
			if (numErrors >= 3)
			{
				ThrowException("Error retrieving multi-pack waveform slots.");
			}
		}

		/// <summary>
		/// Layout: an 8-byte header holds the version and the assigned count, both Int32 in
		/// BitConverter's machine byte order. Each assigned slot then gets 2+1+4+4+4+4 = 19 bytes
		/// followed by its UTF-16 name. For example, the name "a.wfm" makes a 29-byte record.
		/// </summary>
		private ArrayList CreateSecureStorageData()
		{
			ArrayList secStorageData = new ArrayList();

			// Save header info
			List<byte> header = new List<byte>();
			header.AddRange(BitConverter.GetBytes(CURRENT_STORAGE_VERSION));
			header.AddRange(BitConverter.GetBytes(NumAssignedSlots));
			secStorageData.Add(header.ToArray());
			// Save the slot info by index for ease of identification and so that
			// slot ordering and contention can be determined.
			for (Int16 slot = 0; slot < NumAssignedSlots; ++slot)
			{
				WaveformLicenseSlot slotInfo = Slots[slot];

				List<byte> slotData = new List<byte>();
				slotData.AddRange(BitConverter.GetBytes(slot));
				slotData.Add(StatusToByte(slotInfo.Status));
				slotData.AddRange(BitConverter.GetBytes(TimeToStorageInt(slotInfo.TimeLocked)));
				slotData.AddRange(BitConverter.GetBytes(slotInfo.WaveformId));
				slotData.AddRange(BitConverter.GetBytes(TimeToStorageInt(slotInfo.TrialTimeLastWrite)));
				slotData.AddRange(BitConverter.GetBytes(TimeSpanToStorageInt(slotInfo.TrialTimeRemaining)));
				slotData.AddRange(Encoding.Unicode.GetBytes(slotInfo.WaveformName));
				secStorageData.Add(slotData.ToArray());
			}
			return secStorageData;
		}

		private bool RecallSecureStorageData(ArrayList secStorageData)
		{
			//  Data must consist of single header array followed by at least single slot status array
			Exception headerException = null;
			int storageVersion = -1;
			int assignedSlots = 0;
			if (secStorageData[0] is byte[])
			{
				storageVersion = DecodeSecureStorageHeader(
					secStorageData[0] as byte[], out assignedSlots, out headerException);
				if (!ValidStorageVersion(storageVersion))
				{
					ThrowException(string.Format(
						"Waveform Slot decode from Secure Storage error. First entry is not a known header version: {0}",
						storageVersion));
					return false;
				}

				if (headerException != null)
				{
					ThrowException("Waveform Slot decode from Secure Storage error. Header decode error");
					return false;
				}
			}
			else
			{
				ThrowException(string.Format(
					"Waveform Slot decode from Secure Storage error. First entry is not a Header: {0}",
					secStorageData[0].GetType().Name));
				return false;
			}
			// The count read from the file must fit the 545-entry Slots array.
			if (assignedSlots < 0 || assignedSlots > Slots.Length)
			{
				ThrowException(string.Format(
					"Waveform Slot decode from Secure Storage error. Invalid number of assigned slots: {0}",
					assignedSlots));
				return false;
			}
			// Strip off the Header
			secStorageData.RemoveAt(0);
			if (secStorageData.Count > Slots.Length)
			{
				ThrowException(string.Format(
					"Waveform Slot decode from Secure Storage error. Too many slots in recalled data: {0}", secStorageData.Count));
				return false;
			}
			// Use the maximum of the passed number of expected slots and received number already knwon about.
			NumAssignedSlots = Math.Max(NumAssignedSlots, assignedSlots);

			//  Data must consist of array of Slot status arrays
			for (int ssNum = 0; ssNum < secStorageData.Count; ssNum++)
			{
				Exception slotEx = null;
				WaveformLicenseSlot slot;
				if (!(secStorageData[ssNum] is byte[]))
				{
					ThrowException(string.Format(
						"Waveform Slot decode from Secure Storage error. secStorageData[{0}] invalid type: {1}",
						ssNum, secStorageData[ssNum].GetType().Name));
					return false;
				}
				int index = DecodeSecureStorageSlot(
					storageVersion, secStorageData[ssNum] as byte[], out slot, out slotEx);
				// A record with an out-of-range index is skipped silently when decoding threw.
				// Otherwise it raises an error.
				if (index >= 0 && index < Slots.Length)
				{
					UpdateSlotUsingPersistedInformation(index, slot);
					// Check information with local data
					Slots[index] = slot;
				}
				else
				{
					if (null == slotEx)
					{
						ThrowException(string.Format(
							"Waveform Slot decode from Secure Storage error. secStorageData[{0}] invalid data: {1}",
							ssNum, secStorageData[ssNum].ToString()));
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>Current version of persisted data format
		/// </summary>
		private const int CURRENT_STORAGE_VERSION = 1;
		private const int MIN_SECURE_STORAGE_HEADER_LENGTH = 8;
		private const int MIN_SECURE_STORAGE_SLOT_LENGTH = 11;
		/// <summary>Prefix of the error messages raised while decoding the persisted slot data.
		/// </summary>
		private const string ASSERT_UTIL_CONTEXT_NAME = "Waveform Slot decode from Secure Storage error. ";
		/// <summary>Header for primary secure storage record
		/// </summary>
		private const string SLOT_INFO_FILE_HEADER = "Waveform license slot data for Host ID = ";
		/// <summary>Header for second instance secure storage record
		/// </summary>
		private const string SLOT_INFO_BACKUP_FILE_HEADER = "Waveform license slot data backup for ";
		/// <summary>Header for third instance secure storage record
		/// </summary>
		private const string SLOT_INFO_SECOND_BACKUP_FILE_HEADER = "Waveform license slot data secondary backup for ";

		/// <summary>True version of the version number defined in the file
		/// </summary>
		private static bool ValidStorageVersion(int storageVersion)
		{
			if (storageVersion == CURRENT_STORAGE_VERSION)
			{
				return true;
			}
			return false;
		}

		/// <summary>Decode the secure storage header.
		/// The structure of the data is defined in WaveformLicenseSlot()
		/// All data calls are nested in a try-catch block.
		/// </summary>
		/// <param name="headerData">A byte stream holding the persisted header data
		/// </param>
		/// <param name="assignedSlots">Thr passed back value which identifies the number of slots which must
		/// be allocted by the object.
		/// </param>
		/// <param name="exception">Any exception which has been generated
		/// </param>
		/// <returns>Should be -1 if header has an error, otherwise it should be a valid format number</returns>
		private static int DecodeSecureStorageHeader(byte[] headerData, out int assignedSlots, out Exception exception)
		{
			// Header data shorter than 8 bytes yields -1, which RecallSecureStorageData reports as
			// an unknown version.
			exception = null;
			assignedSlots = 0;
			// A structure of Int32s is used.
			if (headerData.Length < MIN_SECURE_STORAGE_HEADER_LENGTH)
				return -1;
			int storageVersion = -1;
			int storageIndex = 0;
			try
			{
				storageVersion = BitConverter.ToInt32(headerData, storageIndex);
				storageIndex += 4;
				assignedSlots = BitConverter.ToInt32(headerData, storageIndex);
				storageIndex += 4;
			}
			catch (Exception ex)
			{
				exception = ex;
				return -1;
			}
			return storageVersion;
		}

		/// <summary>Decode the secure storage records for a single slot.
		/// The structure of the data is defined in WaveformLicenseSlot()
		/// All data calls are nested in a try-catch block.
		/// </summary>
		/// <param name="storageVersion">The version of the persisted data structure
		/// </param>
		/// <param name="slotData">A byte stream holding the persisted slot data
		/// </param>
		/// <param name="slot">The slot data foer this instance of the storage
		/// </param>
		/// <param name="exception">Any exception which has been generated
		/// </param>
		/// <returns>Should be -1 if header has an error, otherwise it's the slots index within the slots array
		/// </returns>
		private static int DecodeSecureStorageSlot(int storageVersion, 
			byte[] slotData, out WaveformLicenseSlot slot, out Exception exception)
		{
			exception = null;
			slot = new WaveformLicenseSlot();
			if (false == ValidStorageVersion(storageVersion))
				return -1;
			if (slotData.Length < MIN_SECURE_STORAGE_SLOT_LENGTH)
				return -1;
			int storageIndex = 0;
			Int16 index = 0;
			try
			{
				index = BitConverter.ToInt16(slotData, storageIndex);
				storageIndex += 2;
				slot.Status = ByteToStatus(slotData[storageIndex]);
				storageIndex += 1;
				slot.TimeLocked = StorageIntToTime(BitConverter.ToInt32(slotData, storageIndex));
				storageIndex += 4;
				slot.WaveformId = BitConverter.ToUInt32(slotData, storageIndex);
				storageIndex += 4;
				slot.TrialTimeLastWrite = StorageIntToTime(BitConverter.ToInt32(slotData, storageIndex));
				storageIndex += 4;
				slot.TrialTimeRemaining = StorageIntToTimeSpan(BitConverter.ToInt32(slotData, storageIndex));
				storageIndex += 4;
				// The name is whatever follows the fixed 19 bytes, so a record that ends there has
				// an empty name.
				if (storageIndex >= slotData.Length)
				{
					slot.WaveformName = string.Empty;
				}
				else
				{
					slot.WaveformName = Encoding.Unicode.GetString(slotData, storageIndex, slotData.Length - storageIndex);
				}
			}
			catch (Exception ex)
			{
				exception = ex;
				return -1;
			}
			// Return whatever index value was read.
			// This is checked by the caller in RecallSecureStorageData()
			return index;
		}

		/// <summary>
		/// Merges one persisted record into the in-memory slot by precedence. Locked wins over
		/// everything, then LockRequired, then Trial. Between two Trial records, the one with less
		/// time remaining wins. A Locked in-memory slot is never replaced here.
		/// </summary>
		private void UpdateSlotUsingPersistedInformation(int index, WaveformLicenseSlot slot)
		{
			if (Slots[index] == null)
			{
				Slots[index] = slot;
			}
			else if (WaveformSlotStatus.Locked == Slots[index].Status)
			{
				//Don't do anything.
			}
			else if (WaveformSlotStatus.Locked == slot.Status)
			{
				Slots[index] = slot;
			}
			else
				if (WaveformSlotStatus.LockRequired == Slots[index].Status)
			{
				//Don't do anything.
			}
			else if (WaveformSlotStatus.LockRequired == slot.Status)
			{
				Slots[index] = slot;
			}
			else if (WaveformSlotStatus.Trial == Slots[index].Status &&
				WaveformSlotStatus.Trial == slot.Status &&
				Slots[index].TrialTimeRemaining > slot.TrialTimeRemaining)
			{
				Slots[index] = slot;
			}
			else
			{
				// At this point only a persisted Trial record can replace a non-Trial slot. For
				// example, an Available slot stays as it is when the record is also Available.
				if (WaveformSlotStatus.Trial != Slots[index].Status &&
					WaveformSlotStatus.Trial == slot.Status)
				{
					Slots[index] = slot;
				}
			}
		}
		#endregion encoding/decoding

		#region IO

		/// <summary>Local instance of the encryption variable.
		/// </summary>
		private DESCryptoServiceProvider mDes;
		/// <summary>Local instance of the encryption variable.
		/// </summary>
		private DESCryptoServiceProvider DesProvider
		{
			// Keyed by this controller's model and serial, so slot entries written on another
			// controller do not decrypt here.
			get
			{
				if (mDes == null)
				{
					mDes = SetupEncryptionKey(ControllerModelNumber, ControllerSerialNumber, KEY_STRING_FOR_DES);
				}
				return mDes;
			}
		}

		private DESCryptoServiceProvider mDesHeader;
		/// <summary>Local instance of the encryption variable for persisted header only.
		/// </summary>
		private DESCryptoServiceProvider DesProviderForHeader
		{
			// The header uses fixed model and serial constants, so any host can decrypt it and
			// then compare the host text it contains.
			get
			{
				if (mDesHeader == null)
				{
					mDesHeader = SetupEncryptionKey(HEADER_MODEL_NUMBER, HEADER_SERIAL_NUMBER, KEY_STRING_FOR_DES);
				}
				return mDesHeader;
			}
		}
		/// <summary>
		/// These feed the header key. Changing any of them makes the header of every existing slot
		/// file undecryptable.
		/// </summary>
		private const string HEADER_MODEL_NUMBER = "N7650B";
		private const string HEADER_SERIAL_NUMBER = "US12345678";
		private const string KEY_STRING_FOR_DES = "KEY_PLACEHOLDER";

		/// <summary>
		/// Builds a KeySize/8-byte DES key. Each byte is its own index XORed with the bytes at the
		/// same position in the model, serial and key strings. A string shorter than the key adds
		/// nothing to the remaining positions. The IV uses the same bytes. Changing any input makes
		/// files written earlier unreadable.
		/// </summary>
		private static DESCryptoServiceProvider SetupEncryptionKey(string modelNumber, 
			string serialNumber, string key)
		{
			DESCryptoServiceProvider des = new DESCryptoServiceProvider();
			byte[] modelBytes = Encoding.ASCII.GetBytes(modelNumber);
			byte[] serialBytes = Encoding.ASCII.GetBytes(serialNumber);
			byte[] keyBytes = Encoding.ASCII.GetBytes(key);

			int keyLength = des.KeySize/8;
			byte[] theKey = new byte[keyLength];
			for (byte kIndex = 0; kIndex < keyLength; ++kIndex)
			{
				byte ki = kIndex;
				if (kIndex < modelBytes.Length)
					ki ^= modelBytes[kIndex];
				if (kIndex < serialBytes.Length)
					ki ^= serialBytes[kIndex];
				if (kIndex < keyBytes.Length)
					ki ^= keyBytes[kIndex];
				theKey[kIndex] = ki;
			}
			des.Key = theKey;
			des.IV = theKey;
			return des;
		}
		private ICryptoTransform mEncryptTransform = null;
		private ICryptoTransform mDecryptTransform = null;
		private ICryptoTransform mEncryptTransformHeader = null;
		private ICryptoTransform mDecryptTransformHeader = null;

		/// <summary>Persist the slot data to the given filename
		/// 
		/// Writing data to the file uses DES encryption.
		/// </summary>
		/// <param name="filename">A string containing the full path to the persistance file
		/// </param>
		/// <param name="data">The data to be persisted
		/// </param>
		internal void WriteToFile(string filename, string fileHeader, ArrayList data)
		{
			// Remove the existing file
			if (File.Exists(filename))
				File.Delete(filename);
			FileStream file = null;
			try
			{
				file = File.Create(filename);
				// Write out the header
				byte[] headerBytes = Encoding.Unicode.GetBytes(fileHeader);
				byte[] encodedHeader = GetEncryptedHeaderData(headerBytes);
				WriteBackupFileEntry(file, encodedHeader);
				foreach (object obj in data)
				{
					byte[] slotData = obj as byte[];
					if (slotData != null)
					{
						WriteBackupFileEntry(file, GetEncryptedSlotData(slotData));
					}
				}
			}
			catch (Exception exception)
			{
				ReportError("Error writing Waveform License Slot backup file" + exception.Message);
			}
			finally
			{
				if (file != null)
					file.Close();
			}
		}

		/// <summary>
		/// Each entry is a 16-bit big-endian length followed by the bytes. Example: a 300-byte
		/// entry is prefixed with 0x01, 0x2C.
		/// </summary>
		private static void WriteBackupFileEntry(FileStream file, byte[] entry)
		{
			// Write the length of this entry as a 16-bit binary value at the front of the entry. 
			int msgLen = entry.Length;
			// Restrict to to 0x7FFF in order to enture nevatve numbers are never sent as this breaks
			// the file backup reader.
			if (msgLen > 32767) // SHRT_MAX
				msgLen = 32767;
			byte LSByte = (byte)(msgLen & 0x00FF);
			byte MSByte = (byte)((msgLen & 0xFF00) >> 8);
			file.WriteByte(MSByte); // write the high byte first (for external compatibility)
			file.WriteByte(LSByte); // write the low byte
			// Write the actual data
			file.Write(entry, 0, msgLen);
		}

		/// <summary>Read back the persisted file for the given filename
		/// 
		/// Reading data from files uses DES decryption.
		/// </summary>
		/// <param name="filename">A string containing the full path to the persistance file
		/// </param>
		/// <returns>False if the file does not exist, otherwise true.</returns>
		private bool ReadFromFile(string filename, string fileHeader)
		{
			// Returns false only when the file is missing. Any read, decrypt or decode failure is
			// sent to Trace and the method still returns true.
			if (false == File.Exists(filename))
				return false;
			ArrayList data = new ArrayList();
			FileStream file = null;
			try
			{
				file = File.OpenRead(filename);
				// This is only a rough guard: it compares the byte length of the file with the
				// header's character count.
				if (file.Length < fileHeader.Length)
					throw new InvalidDataException("File does not contain a header");
				byte[] headerEntry = ReadNextEntry(file);
				byte[] headerData;
				if (false == GetDecryptedHeaderData(headerEntry, out headerData))
					throw new InvalidDataException("Could not decrypt header info");
				// The decrypted header must equal the expected text, which includes this
				// controller's model and serial. A file carried over from another controller is
				// therefore rejected.
				if (Encoding.Unicode.GetString(headerData) != fileHeader)
					throw new InvalidDataException("Header info has incorrect format");
				while (file.Position < file.Length)
				{
					byte[] encrBuf = ReadNextEntry(file);
					byte[] buf;
					// GetDecryptedData either returns true or throws, so one bad entry abandons
					// the rest of this file.
					if (GetDecryptedSlotData(encrBuf, out buf))
					{
						// After GetDecryptedSlotData(), buf contains the encoded data of a single entry.
						data.Add(buf);
					}
				}
				// Merges this file's slots into Slots. ReadFromSecureStorage calls this for each
				// of the three files in turn.
				RecallSecureStorageData(data);
			}
			catch (Exception ex)
			{
				ReportError("Waveform Multi-pack read failed." + ex.Message);
			}
			finally
			{
				if (file != null)
					file.Close();
			}
			return true;
		}

		private static byte[] ReadNextEntry(FileStream file)
		{
			// Get the 16-bit length of the record - assumes that the file holding the data is big-endian.
			int MSByte = file.ReadByte();
			int LSByte = file.ReadByte();
			// Must mirror WriteBackupFileEntry, with the high byte first.
			int buflen = (MSByte << 8) + LSByte;
			// ... create a buffer ...
			byte[] buf = new byte[buflen];
			// ... and fill to the length ..
			file.Read(buf, 0, buflen);
			return buf;
		}

		/// <summary>Read only storage filename.
		/// 
		/// Name of the file holding persisted slot information
		/// </summary>
		/// <returns>The stored file name
		/// </returns>
		private static string GetPersistedSlotInfoFilename()
		{
			return Support.CreateDirectory(true, MULTI_PACK_SUB_DIRECTORY, MULTI_PACK_FILENAME, RootFolder);
		}

		/// <summary>Read only backup storage filename.
		/// 
		/// Name of the file holding information on the first backup of persisted slot information
		/// </summary>
		/// <returns>The stored file name
		/// </returns>
		private static string GetBackupFilename()
		{
			return Support.CreateDirectory(true, MULTI_PACK_BACKUP_SUB_DIRECTORY, MULTI_PACK_BACKUP_FILENAME, RootFolder);
		}

		/// <summary>Read only backup storage filename.
		/// 
		/// Name of the file holding information on the second backup of persisted slot information
		/// </summary>
		/// <returns>The stored file name
		/// </returns>
		private static string GetSecondBackupFilename()
		{
			return Support.CreateDirectory(true, MULTI_PACK_SECOND_BACKUP_SUB_DIRECTORY,
				MULTI_PACK_SECOND_BACKUP_FILENAME, RootFolder);
		}

		private static byte[] GetEncryptedData(byte[] source, 
			ICryptoTransform encryptTransform)
		{
			byte[] ret;
			try
			{
				MemoryStream memStream = new MemoryStream();
				CryptoStream crptStream = new CryptoStream(memStream, encryptTransform, CryptoStreamMode.Write);
				crptStream.Write(source, 0, source.Length);
				crptStream.Close();
				ret = memStream.ToArray();
				memStream.Close();
			}
			catch (Exception error)
			{
				// An error occured trying to encode the data. Let the caller decide what to do about it.
				throw new Exception("Error encoding WaveformLicenseSlot data" + error.Message);
			}
			return ret;
		}

		private byte[] GetEncryptedHeaderData(byte[] source)
		{
			// Created once and reused for every entry.
			if (mEncryptTransformHeader == null)
			{
				mEncryptTransformHeader = DesProviderForHeader.CreateEncryptor();
			}
			return GetEncryptedData(source, mEncryptTransformHeader);
		}
		private byte[] GetEncryptedSlotData(byte[] source)
		{
			if (mEncryptTransform == null)
			{
				mEncryptTransform = DesProvider.CreateEncryptor();
			}
			return GetEncryptedData(source, mEncryptTransform);
		}
		private static bool GetDecryptedData(byte[] data, 
			out byte[] decryptedData, ICryptoTransform encryptTransform)
		{
			decryptedData = new byte[0];
			try
			{
				MemoryStream memStream = new MemoryStream();
				CryptoStream crptStream = new CryptoStream(memStream, encryptTransform, CryptoStreamMode.Write);
				crptStream.Write(data, 0, data.Length);
				crptStream.Close();
				decryptedData = memStream.ToArray();
				memStream.Close();
			}
			catch (Exception error)
			{
				// An error occured trying to decode the data. Let the caller decide what to do about it.
				throw new Exception("Error decoding WaveformLicenseSlot data" + error.Message);
			}
			return true;
		}
		private bool GetDecryptedHeaderData(byte[] data, out byte[] decryptedData)
		{
			if (mDecryptTransformHeader == null)
			{
				mDecryptTransformHeader = DesProviderForHeader.CreateDecryptor();
			}
			return GetDecryptedData(data, out decryptedData, mDecryptTransformHeader);
		}
		private bool GetDecryptedSlotData(byte[] data, out byte[] decryptedData)
		{
			if (mDecryptTransform == null)
			{
				mDecryptTransform = DesProvider.CreateDecryptor();
			}
			return GetDecryptedData(data, out decryptedData, mDecryptTransform);
		}
		#endregion IO

		/// <summary>
		/// Takes mInstanceLock, which ReleaseInstance already holds. Monitor locks are re-entrant,
		/// so this does not deadlock. The files are read again before the write, so what is written
		/// includes whatever they hold at that moment.
		/// </summary>
		public virtual void Dispose()
		{
			lock (mInstanceLock)
			{
				if (mDisposed == true)
				{
					return;
				}
				if (0 < NumAssignedSlots)
				{
					// Ensure a refresh with any external data.
					ReadSlotDetailsFromSecureStorage();
					// Ensure that only longest timeout is persisted.
					StoreSlotDetailsToSecureStorage();
				}
				mDisposed = true;
				return;
			}
		}
	}
}
