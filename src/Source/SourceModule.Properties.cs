/*
 * Exposes the source module's settings as properties that keep a cached copy and push each change
 * to the baseband generator (BBG), the modulator or the RFIO submodule. Many setters read the
 * value back from that object, so the cache holds what the hardware layer accepted.
 * Calibration-correction switches are ignored while their software latch is locked, and cannot be
 * turned on while the calibration table they depend on is invalid. The RF, ARB and modulation
 * flags together choose between CW, ARB and CW-with-ARB-markers playback. Save and Recall copy
 * this state through the same setters, and the explicit IImpairments members convert user units
 * into BBG channel values.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;

using Agilent.BasebandStudio.AgtWfmPkgLib2;
using Agilent.ModularInstruments;
using Agilent.ModularInstruments.DigitalServices;
using Agilent.ModularInstruments.Common.ModuleComms;
using Agilent.ModularInstruments.Common.ModuleInventory;
using Agilent.ModularInstruments.Core.Moduleware;
using Agilent.ModularInstruments.Core.Communication;
using Agilent.ModularInstruments.Core.Register;
using Agilent.ModularInstruments.Core.Settings;
using Agilent.ModularInstruments.Core.Utility;
using Agilent.ModularInstruments.Source;
using Agilent.ModularInstruments.StimulusModel;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.BBG;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio;
using Agilent.MimeVia.ModuleDriver.TRxModule.Common;
using Agilent.MimeVia.ModuleDriver.TRxModule.Peer2Peer;
using Agilent.MimeVia.ModuleDriver.TRxModule.Source.Modulation;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Source
{
	public partial class SourceModule : CommonParentModule, Modulation.IArbSequence
	{
		/// <summary>
		/// PORTING NOTE:
		/// This function is kept here just for compatibility purpose.
		/// "FastApplyBaseBandPowerOffset" will not be required to be called from after Windows driver switches to MT interface.
		/// </summary>
		/// <param name="newBaseBandPowerOffset"></param>
		public void FastApplyBaseBandPowerOffset(double newBaseBandPowerOffset)
		{
			// The dB difference is taken against the offset currently stored, so it must be
			// computed before UpdateBasebandPowerOffsetWithoutPropertyChanged replaces that stored
			// value.
			double dBOffset = newBaseBandPowerOffset - BasebandPowerOffset;

			// Returning early leaves the register untouched when the offset is unchanged.
			if (dBOffset == 0)
				return;

			BBG.UpdateBasebandPowerOffsetWithoutPropertyChanged(newBaseBandPowerOffset);

			// Converts the dB step to an amplitude factor: a +6 dB step gives 10^(6/20) ≈ 1.995.
			var linearMag = Math.Pow(10.0, dBOffset / 20);
      
			BBG.RegFeldspar.ScaleA.I.Value = (int)Math.Floor(BBG.RegFeldspar.ScaleA.I.Value * linearMag + 0.5);
			BBG.RegFeldspar.ScaleA.I.Apply(true);          
		}
		
		public double IQOffsetForCoeScale
		{
			get { return this.mIQOffsetForCoeScale; }
			set { this.mIQOffsetForCoeScale = value; }
		}

		#region ModuleProperties

		[StateBackup]
		public bool IQModulationOn
		{
			get { return mIQModulationOn; }
			set
			{
				// The BBG and modulator are updated only when SetIfPropertyChanged returns true,
				// which also passes the IQModulatorEnabled change bit to the base class.
				if (SetIfPropertyChanged(ref mIQModulationOn, value, PropertyChanged.IQModulatorEnabled))
				{
					m_BBG.IQModulationOn = value;
					mModulator.IQModulationOn = value;
				}
			}
		}

		[StateBackup]
		public bool ModulationStateOn
		{
			get { return mModulationStateOn; }
			set
			{
				// Picks the playback path when the flag changes. With ARB off a plain CW signal is
				// played. With ARB on, true plays the last ARB reference and false plays CW while
				// keeping that reference's markers.
				if (mModulationStateOn != value)
				{
					mModulationStateOn = value;

					if(!ARBStateOn)
						PlayCwSignal();
					else if(value)
						PlayArb(LastPlayedReferenceName);
					else
						PlayCWWithArbMarkers(LastPlayedReferenceName);
				}
			}
		}

		[StateBackup]
		public bool ARBStateOn
		{
			get { return mARBStateOn; }
			set
			{
				if (mARBStateOn != value)
				{
					// Turning ARB on needs catalog content for LastPlayedReferenceName. Without it
					// the flag stays false and nothing is played. Turning ARB off has no such
					// check.
					if (value)
					{
						ModulationContent modContent;
						if(!ModulationCatalog.TryGetModulatedContent(LastPlayedReferenceName, out modContent))
						{
							//No content to use. Don't turn on.
							mARBStateOn = false;
							return;
						}
					}

					mARBStateOn = value;

					//Trying Arb playback if ARBStateOn is true
					if (mARBStateOn)
					{
						// Mirrors the ModulationStateOn decision: full ARB playback when
						// modulation is on, CW with ARB markers when it is off.
						if (ModulationStateOn)
							PlayArb(LastPlayedReferenceName);
						else
							PlayCWWithArbMarkers(LastPlayedReferenceName);
					}
					else
						PlayCwSignal();
				}
			}
		}		

		[StateBackup]
		public bool RFStateOn
		{
			get { return mRFStateOn; }
			set
			{
				if (mRFStateOn != value)
				{
					// The field is set before OutputEnabled runs. Because a false OutputEnabled
					// also clears mRFStateOn, both paths leave the two flags consistent.
					mRFStateOn = value;
					//If RF is now switching on, start CW & modulation off to apply level right away
					if (value && !ARBStateOn)
						PlayCwSignal();

					// Setting OutputEnabled directly to true does not set mRFStateOn. Only this
					// setter raises both.
					OutputEnabled = value;
				}
			}
		}

		[StateBackup]
		public bool OutputEnabled
		{
			get { return m_OutputEnabled; }
			set
			{
				// Disabling clears the RF state and marks PowerLevel as pending, so the
				// attenuators, now forced to maximum, get their level set again the next time the
				// output is used.
				if (!value)
				{
					mRFStateOn = false;

					// May be disabling the output path - mark attenuators as needing a set and
					// drop them to max safety
					SetPropertyChangePending(PropertyChanged.PowerLevel);
					SetSourceAttsToMaximum();
				}

				// There is no change check: every write, including a repeated one, is pushed to
				// the modulator and the RFIO port.
				m_OutputEnabled = value;
				mModulator.OutputEnabled = value;
				m_rfioSubModule.PortOutEnabled = value;
			}
		}

		[StateBackup]
		public RFIOPort PortOut
		{
			get { return m_PortOut; }
			set
			{
				// The submodule value is read back after the write, so the cached port is whatever
				// RFIO accepted, and the OutputPort bit is flagged only if that differs.
				m_rfioSubModule.PortOut = value;
				SetIfPropertyChanged(ref m_PortOut, m_rfioSubModule.PortOut, PropertyChanged.OutputPort);
			}
		}

		/// <summary>
		/// This property sets or gets the SA/Analyzer LoopBack mode to or from the Transceiver/Source module.
		/// When Loop Back is enabled, Source RF Out will get looped back as SA/Analyzer RF In without passing through the SA/Analyzer RF Out chain
		/// </summary>
		public bool LoopBack
		{
			get { return m_rfioSubModule.LoopBack; }
			set
			{
				// No cached copy exists; the value lives in the RFIO submodule. Each write flags
				// OutputPort as pending so the port path is set up again.
				m_rfioSubModule.LoopBack = value;
				SetPropertyChangePending(PropertyChanged.OutputPort);
			}
		}

		[StateBackup]
		public eRfBlankingMode RfBlankingMode
		{
			get { return m_RfBlankingMode; }
			set
			{
				m_RfBlankingMode = value;
				mModulator.RfBlankingMode = value;
			}
		}

		[StateBackup]
		public eRfBlankingTriggerSource RfBlankingTriggerSource
		{
			get { return m_RfBlankingTriggerSource; }
			set
			{
				m_RfBlankingTriggerSource = value;
				mModulator.RfBlankingTriggerSource = value;
			}
		}

		public void SoftTriggerRfBlanking()
		{
			mModulator.SoftTriggerRfBlanking();
		}

		public void UpdateRFIOControl()
		{
			// Requests a register read-back through the BBG command field, waits briefly with a
			// busy wait, then copies the RFIO source control register into controlvalue. The wait
			// lets the requested read complete before the register is sampled.
			BBG.Reg.Command.Field(CommandBF_BBG.SlugRegRead).Write(1);
			HiPerfTimer.BusyWait(0.010);
			controlvalue = m_rfioSubModule.SrcReg.Control.Read();
		}

		//RFIO productionline control 1/0 Toggle test
		public void RFIOTest()
		{
			// Flips the port-enable bit: |0 - 1| = 1 and |1 - 1| = 0, so each call toggles its
			// current value.
			m_rfioSubModule.SrcReg.Control.Field(RfioSrcControlBF.SrcRfio1PortEn).Write(Math.Abs(m_rfioSubModule.SrcReg.Control.Field(RfioSrcControlBF.SrcRfio1PortEn).Value - 1));
		}

		#endregion

		#region SourceProperties

		[StateBackup]
		public double RmsModulation
		{
			get { return mRmsModulation; }
			set
			{
				//Clip to limits if required
				value = mLimitsRmsModulation.Clip(value);

				if (SetIfPropertyChanged(ref mRmsModulation, value, PropertyChanged.RmsModulation))
				{
					BBG.RmsModulation = mRmsModulation;
				}
			}
		}

		public void FrequencyLimits(out double minimum, out double maximum)
		{
			// The frequency range comes from the modulator, while the power range comes from this
			// module's own limits object.
			minimum = mModulator.FrequencyMin;
			maximum = mModulator.FrequencyMax;
		}

		public void PowerLevelLimits(out double minimum, out double maximum)
		{
			minimum = mLimitsPowerLeveldBm.Minimum;
			maximum = mLimitsPowerLeveldBm.Maximum;
		}

		public override double Temperature
		{
			get
			{
				return (mModulator.Temperature);
			}
		}

		public double TemperatureQ(ushort averages = 1)
		{
			return (mModulator.TemperatureQ(averages));
		}
		#endregion

		#region External Fixture Loss
		public FixtureLossCollection ExternalFixtureLoss
		{
			get { return mFixtureLoss; }
		}

		#endregion

		#region API Corrections
		[StateBackup]
		public int LockBand
		{
			get { return m_lockBand; }
			set
			{
				// While the latch is locked, writes are ignored silently. Otherwise the
				// modulator's resulting band is read back, so the cached value may differ from the
				// request.
				if (m_LockBandSoftwareLatch.Locked)
					return;

				mModulator.LockBand = value;
				m_lockBand = mModulator.LockBand;
			}
		}

		[StateBackup]
		public int LockSoftwareBand
		{
			get { return m_lockSoftwareBand; }
			set
			{
				if (m_LockSoftwareBandSoftwareLatch.Locked)
					return;

				// Acts only when the modulator's band differs. A change recomputes the LO
				// frequency for the current Frequency and PowerLevel under the new software band
				// and records whether the C25 mixer channel is in use.
				if (mModulator.LockSoftwareBand != value)
				{
					mModulator.LockSoftwareBand = value;
					m_lockSoftwareBand = mModulator.LockSoftwareBand;

					var mixerOn = false;
					LOFrequency = mModulator.HWModulator.GetLOFrequency(Frequency, PowerLevel, m_lockSoftwareBand, out mixerOn);
					IsUsingC25MixerChannel = mixerOn;
				}
			}
		}

		public int ReadCurrentUnlockedBand
		{
			// Computed live from the current frequency and power on every read; writes are
			// discarded.
			get { return Modulator.GetBandInformation(Frequency, PowerLevel).HardwareBandNumber; }
			set
			{
				//Not allowed to programmatically write to this property
			}
		}

		public int ReadCurrentUnlockedSoftwareBand
		{
			get { return Modulator.GetBandInformation(Frequency, PowerLevel).SoftwareBandNumber; }
			set
			{
				//Not allowed to programmatically write to this property
			}
		}

		[StateBackup]
		public bool UseRfResponseCorrection
		{
			get { return m_useRfResponseCorrection; }
			set
			{
				if (m_UseRfResponseCorrectionSoftwareLatch.Locked)
					return;

				// Common pattern for the correction switches: turning off is always allowed,
				// turning on is refused while the needed calibration is invalid, and with no
				// calibration model loaded no check is made.
				if (SourceCalibrationModel != null && !SourceCalibrationModel.RfResponseCal.IsValid)
				{
					if (value)
					{
						return;
					}
				}

				BBG.UseRfOutputCorrections = value;
				// Reads back from the BBG so the cached flag reflects what the BBG actually
				// applied.
				m_useRfResponseCorrection = BBG.UseRfOutputCorrections;
			}
		}

		[StateBackup]
		public bool UseRfGainCorrection
		{
			get { return m_useRfGainCorrection; }
			set
			{
				if (m_UseRfGainCorrectionSoftwareLatch.Locked)
					return;

				if (SourceCalibrationModel != null)
				{
					// Gain correction needs both the RF response and RF gain calibrations to be
					// valid. The flag is only cached here and is not sent to the BBG.
					if (!SourceCalibrationModel.RfResponseCal.IsValid
						|| !SourceCalibrationModel.RfGainCal.IsValid)
					{
						if (value)
						{
							return;
						}
					}
				}

				m_useRfGainCorrection = value;
			}
		}

		[StateBackup]
		public bool UseRfCalTables
		{
			get { return m_useRfCalTables; }
			set
			{
				if (m_UseRfCalTablesSoftwareLatch.Locked)
					return;

				if (SourceCalibrationModel != null)
				{
					// Cal tables depend only on the RF gain calibration being valid.
					if (!SourceCalibrationModel.RfGainCal.IsValid)
					{
						if (value)
						{
							return;
						}
					}
				}
				m_useRfCalTables = value;
			}
		}

		[StateBackup]
		public bool UseIfCorrection
		{
			get { return m_useIfCorrection; }
			set
			{
				if (m_UseIfCorrectionSoftwareLatch.Locked)
					return;

				if (SourceCalibrationModel != null && !SourceCalibrationModel.IfResponseCal.IsValid)
				{
					if (value)
					{
						return;
					}
				}

				BBG.UseIFCorrection = value;
				m_useIfCorrection = BBG.UseIFCorrection;
			}
		}

		[StateBackup]
		public bool UseOnly1TapIqMapCal
		{
			get { return m_useOnly1TapIqMapCal; }
			set
			{
				if (m_UseOnly1TapIqMapCalSoftwareLatch.Locked)
					return;

				if (SourceCalibrationModel != null && !SourceCalibrationModel.IqMapCal.IsValid)
				{
					if (value)
					{
						return;
					}
				}

				BBG.UseOnly1TapIqMapCal = value;
				m_useOnly1TapIqMapCal = BBG.UseOnly1TapIqMapCal;
			}
		}

		[StateBackup]
		public bool UseResidualErrorCorrection
		{
			get { return m_useResidualErrorCorrection; }
			set
			{
				if (m_UseResidualErrorCorrectionSoftwareLatch.Locked)
					return;

				// Residual error correction is gated on the IF response calibration, the same
				// table used by UseIfCorrection.
				if (SourceCalibrationModel != null && !SourceCalibrationModel.IfResponseCal.IsValid)
				{
					if (value)
					{
						return;
					}
				}

				BBG.UseResidualErrorCorrections = value;
				m_useResidualErrorCorrection = BBG.UseResidualErrorCorrections;
			}
		}

		[StateBackup]
		public bool UseTemperatureCorrection
		{
			get { return m_useTemperatureCorrection; }
			set
			{
				if (m_UseTemperatureCorrectionSoftwareLatch.Locked)
					return;

				//Disallow C/I RF correction enable, unless cable & RF cals are valid
				if (SourceCalibrationModel != null)
				{
					// Uses the same two-table requirement as UseRfGainCorrection, and likewise
					// only caches the flag.
					if (!SourceCalibrationModel.RfResponseCal.IsValid
						|| !SourceCalibrationModel.RfGainCal.IsValid)
					{
						if (value)
						{
							return;
						}
					}
				}

				m_useTemperatureCorrection = value;
			}
		}

		[StateBackup]
		public bool UseVCOTuningCorrection
		{
			get { return m_useVCOTuningCorrection; }
			set
			{
				if (m_UseVCOTuningCorrectionSoftwareLatch.Locked)
					return;

				// Unlike the other switches, a missing calibration model blocks every write,
				// including turning the correction off.
				if (SourceCalibrationModel == null)
				{
					//no cal model yet
					return;
				}

				// An invalid VCO tuning calibration does not ignore a request to enable; it turns
				// the request into false, so the modulator is actively switched off.
				if (!SourceCalibrationModel.TxVcoTuningCal.IsValid)
				{
					if (value)
						value = false;
				}

				mModulator.UseVcoTuning = value;
				m_useVCOTuningCorrection = mModulator.UseVcoTuning;
			}
		}

		[StateBackup]
		public bool EnableCalFilter
		{
			get { return m_enableCalFilter; }
			set
			{
				if (m_EnableCalFilterSoftwareLatch.Locked)
					return;

				BBG.EnableCalFilter = value;
				m_enableCalFilter = BBG.EnableCalFilter;
			}
		}

		[StateBackup]
		public bool HoldCalFilter
		{
			get { return m_holdCalFilter; }
			set
			{
				if (m_HoldCalFilterSoftwareLatch.Locked)
					return;

				BBG.HoldCalFilter = value;
				m_holdCalFilter = BBG.HoldCalFilter;
			}
		}

		[StateBackup]
		public bool UseIQMapCalOffsetCorrection
		{
			get { return m_useIQMapCalOffsetCorrection; }
			set
			{
				if (m_UseIQMapCalOffsetCorrectionSoftwareLatch.Locked)
					return;

				// Enabling needs a valid IQ map calibration. The same value is pushed to both the
				// BBG and the modulator, and the request is cached without read-back.
				if (SourceCalibrationModel != null && !SourceCalibrationModel.IqMapCal.IsValid)
				{
					if (value)
					{
						return;
					}
				}

				BBG.UseIQMapCalOffsetCorrection = value;
				mModulator.UseIQMapCalOffsetCorrection = value;
				m_useIQMapCalOffsetCorrection = value;
			}
		}

		[StateBackup]
		public int IQDriveLevel_nmdB
		{
			get { return m_iqDriveLevel; }
			set
			{
				if (m_IQDriveLevel_nmdBSoftwareLatch.Locked)
					return;

				// The BBG is written even when the value is unchanged. It receives the negated
				// value: 3000 becomes -3000 in IQDriveLevel_mdB.
				SetIfPropertyChanged(ref m_iqDriveLevel, value, PropertyChanged.IQDriveLevel);
				BBG.IQDriveLevel_mdB = (-1 * value);
				// Records that the drive level was set explicitly.
				mIQDriveOverride = true;
			}
		}

		[StateBackup]
		public bool RfChannelLock
		{
			get { return m_rfChannelLock; }
			set
			{
				if (m_RfChannelLockSoftwareLatch.Locked)
					return;

				m_rfChannelLock = value;
			}
		}

		[StateBackup]
		public bool UseFixtureLossCorrection
		{
			get { return m_useFixtureLossCorrection; }
			set
			{
				if (m_UseFixtureLossCorrectionSoftwareLatch.Locked)
					return;

				m_useFixtureLossCorrection = value;
			}
		}

		[StateBackup]
		public bool UseCalDiskFile
		{
			get { return m_useCalDiskFile; }
			set
			{
				if (m_UseCalDiskFileSoftwareLatch.Locked)
					return;

				m_useCalDiskFile = value;
			}
		}

		[StateBackup]
		public bool EnableLOPllBWSelection
		{
			// The getter reads the modulator's live value rather than the cached field.
			get { return Modulator.EnableLOPllBWSelection; }
			set
			{
				if (m_EnableLOPllBWSelectionSoftwareLatch.Locked)
					return;

				Modulator.EnableLOPllBWSelection = value;
				m_EnableLOPllBWSelection = Modulator.EnableLOPllBWSelection;
			}
		}

		[StateBackup]
		public bool EnableHmc833RefSelection
		{
			// As with EnableLOPllBWSelection, reads come from the modulator each time.
			get { return Modulator.EnableHmc833RefSelection; }
			set
			{
				if (m_EnableHmc833RefSelectionSoftwareLatch.Locked)
					return;

				Modulator.EnableHmc833RefSelection = value;
				m_EnableHmc833RefSelection = Modulator.EnableHmc833RefSelection;
			}
		}

		/// <summary>
		/// Works as a command: any write resets the associated transceiver, and reads always return
		/// 0.
		/// </summary>
		public int ResetTransceiver
		{
			get { return 0; }
			set { m_associatedTransceiver.Reset(); }
		}

		bool m_Use128TapsFilter = false;
		[StateBackup]
		public bool Use128TapsFilter
		{
			get { return m_Use128TapsFilter; }
			set
			{
				if (m_Use128TapsFilterSoftwareLatch.Locked)
					return;

				// Only a real change, as reported by SetIfPropertyChanged, is forwarded to the
				// BBG.
				if (SetIfPropertyChanged(ref m_Use128TapsFilter, value, PropertyChanged.Use128TapsFilter))
				{
					BBG.Use128TapsFilter = value;
				}
			}
		}

		int m_HDLoopBack = 0;
		public int HDLoopBack
		{
			get { return m_HDLoopBack; }
			set
			{
				if (m_HDLoopBackSoftwareLatch.Locked)
					return;

				// The value is stored and then passed straight to HDLoopBackInvoke on every
				// unlatched write, even when unchanged.
				m_HDLoopBack = value;
				HDLoopBackInvoke(m_HDLoopBack);
			}
		}

		int m_HDLoopBackInit = 0;
		public int HDLoopBackInit
		{
			get { return m_HDLoopBackInit; }
			set
			{
				if (m_HDLoopBackInitSoftwareLatch.Locked)
					return;

				m_HDLoopBackInit = value;
				HDLoopBackInitInvoke(m_HDLoopBackInit);
			}
		}

		/// <summary>
		/// Works as a command: any write dumps latch values under the "LatchDump_Source_" prefix,
		/// and reads return 0.
		/// </summary>
		public int DumpLatchValues
		{
			get { return 0; }
			set { base.DumpLatchValues("LatchDump_Source_"); }
		}

		public double DebugSourceTemp
		{
			get { return mModulator.DebugModulatorTemp; }
			set { mModulator.DebugModulatorTemp = value; }
		}

		public int FactoryPresent
		{
			get
			{
				// The -2 default acts as a marker that ParseCalTableNumber did not produce a
				// serial number.
				var serialNumber = -2;
				var calUnit = -1;
				try
				{
					CalModel.ParseCalTableNumber(m_IsFacotoryPresent, out serialNumber, out calUnit);
					if (serialNumber == -2)
					{
						return 255;
					}

					// Keeps the stored value only if a factory calibration file exists for the
					// parsed serial number. Otherwise 255 is stored as well as returned, and later
					// reads then parse 255.
					m_IsFacotoryPresent = (CalModel.FilePresent(serialNumber, Cal.Common.CalDataSources.Factory) ? m_IsFacotoryPresent : 255);
					return m_IsFacotoryPresent;
				}
				catch
				{
					// Any failure while parsing or checking the file is reported as 255 rather
					// than thrown.
					return 255;
				}
			}
			set
			{
				m_IsFacotoryPresent = value;
			}
		}

		public bool EnableOverTemperatureReporting
		{
			get { return BBG.EnableTemperatureReporting; }
			set { BBG.EnableTemperatureReporting = value; }
		}

		public bool OptimizeForIM3
		{
			get { return m_OptimizeForIM3; }
			set
			{
				m_OptimizeForIM3 = value;
				m_associatedTransceiver.OptimizeForIM3(m_OptimizeForIM3);
			}
		}

		/// <summary>
		/// Works as a command: any write runs InitializeSyncRef10, and reads return 0.
		/// </summary>
		public int SyncRef10
		{
			get { return 0; }
			set { InitializeSyncRef10(); }
		}

		public bool DisableMixerChannel
		{
			get { return m_DisableMixerChannel; }
			set
			{
				m_DisableMixerChannel = value;
				// Also mirrored into DisableC25MixerChannel, so both names always agree after a
				// write.
				DisableC25MixerChannel = m_DisableMixerChannel;
			}
		}

		[StateBackup]
		public int RfBlankEnhance
		{
			get { return Modulator.RFBlankEnhance; }
			set
			{
				if (m_RfBlankEnhanceSoftwareLatch.Locked)
					return;

				Modulator.RFBlankEnhance = value;
			}
		}

		public void Save()
		{
			// The backup object is created on first save only; later saves overwrite the same
			// instance.
			if (BackupState == null)
			{
				BackupState = new SourceModuleState();
			}

			BackupState.LockBand = LockBand;
			BackupState.LockSoftwareBand = LockSoftwareBand;
			BackupState.UseRfResponseCorrection = UseRfResponseCorrection;
			BackupState.UseRfGainCorrection = UseRfGainCorrection;
			BackupState.UseRfCalTables = UseRfCalTables;
			BackupState.UseIfCorrection = UseIfCorrection;
			BackupState.UseOnly1TapIqMapCal = UseOnly1TapIqMapCal;
			BackupState.UseResidualErrorCorrection = UseResidualErrorCorrection;
			BackupState.UseTemperatureCorrection = UseTemperatureCorrection;
			BackupState.UseVCOTuningCorrection = UseVCOTuningCorrection;
			BackupState.EnableCalFilter = EnableCalFilter;
			BackupState.HoldCalFilter = HoldCalFilter;
			BackupState.UseIQMapCalOffsetCorrection = UseIQMapCalOffsetCorrection;
			BackupState.IQDriveLevel_nmdB = IQDriveLevel_nmdB;
			BackupState.RfChannelLock = RfChannelLock;
			BackupState.UseFixtureLossCorrection = UseFixtureLossCorrection;
			BackupState.UseCalDiskFile = UseCalDiskFile;
			BackupState.EnableLOPllBWSelection = EnableLOPllBWSelection;
			BackupState.EnableHmc833RefSelection = EnableHmc833RefSelection;
			BackupState.Use128TapsFilter = Use128TapsFilter;
			BackupState.Frequency = Frequency;
			BackupState.PowerLevel = PowerLevel;
			BackupState.IQModulationOn = IQModulationOn;
			BackupState.OutputEnabled = OutputEnabled;
			BackupState.PortOut = PortOut;
			BackupState.RfBlankingMode = RfBlankingMode;
			BackupState.RfBlankingTriggerSource = RfBlankingTriggerSource;
			BackupState.RmsModulation = RmsModulation;
			BackupState.OnlySelectCalData = OnlySelecetCalData;

			// After the module's own fields, the triggers are saved, then the BBG, the modulator
			// and the RFIO each save their own state.
			SaveTriggers(Triggers);

			BBG.Save();
			Modulator.Save();
			RFIO.Save();
		}

		public void Recall()
		{
			// Recall does nothing until Save has run at least once.
			if (BackupState == null)
			{
				return;
			}

			// Values go back through the public setters, so latches and calibration validity still
			// apply. A locked latch or an invalid calibration can leave a saved value unrestored.
			// Latch-guarded settings come first, then frequency and power, then output and port
			// state.
			LockBand = BackupState.LockBand;
			LockSoftwareBand = BackupState.LockSoftwareBand;
			UseRfResponseCorrection = BackupState.UseRfResponseCorrection;
			UseRfGainCorrection = BackupState.UseRfGainCorrection;
			UseRfCalTables = BackupState.UseRfCalTables;
			UseIfCorrection = BackupState.UseIfCorrection;
			UseOnly1TapIqMapCal = BackupState.UseOnly1TapIqMapCal;
			UseResidualErrorCorrection = BackupState.UseResidualErrorCorrection;
			UseTemperatureCorrection = BackupState.UseTemperatureCorrection;
			UseVCOTuningCorrection = BackupState.UseVCOTuningCorrection;
			EnableCalFilter = BackupState.EnableCalFilter;
			HoldCalFilter = BackupState.HoldCalFilter;
			UseIQMapCalOffsetCorrection = BackupState.UseIQMapCalOffsetCorrection;
			IQDriveLevel_nmdB = BackupState.IQDriveLevel_nmdB;
			RfChannelLock = BackupState.RfChannelLock;
			UseFixtureLossCorrection = BackupState.UseFixtureLossCorrection;
			UseCalDiskFile = BackupState.UseCalDiskFile;
			EnableLOPllBWSelection = BackupState.EnableLOPllBWSelection;
			EnableHmc833RefSelection = BackupState.EnableHmc833RefSelection;
			Use128TapsFilter = BackupState.Use128TapsFilter;

			Frequency = BackupState.Frequency;
			PowerLevel = BackupState.PowerLevel;
			IQModulationOn = BackupState.IQModulationOn;
			// Restoring a disabled output also forces the attenuators to maximum and marks
			// PowerLevel as pending, as in the OutputEnabled setter.
			OutputEnabled = BackupState.OutputEnabled;
			PortOut = BackupState.PortOut;
			RfBlankingMode = BackupState.RfBlankingMode;
			RfBlankingTriggerSource = BackupState.RfBlankingTriggerSource;
			RmsModulation = BackupState.RmsModulation;
			OnlySelecetCalData = BackupState.OnlySelectCalData;

			RecallTriggers(Triggers);

			BBG.Recall();
			Modulator.Recall();
			RFIO.Recall();
		}

		public void TestSetupSource(bool setFrequency, double frequency, bool setPower, double power)
		{
			if (setFrequency)
				Frequency = frequency;

			if (setPower)
			{
				// Setting a power level also turns the output on. Frequency alone does not.
				PowerLevel = power;
				OutputEnabled = true;
			}

			// Apply runs even when neither flag is set.
			Apply();
		}

		#region Optimization Helpers

		private bool SetIfPropertyChanged<T>(ref T memberVar, T newValue, PropertyChanged bit)
		{
			// Casting to Enum sends the call to the base class's Enum-based overload instead of
			// back into this generic wrapper.
			return (base.SetIfPropertyChanged(ref memberVar, newValue, (Enum)bit));
		}

		private void SetPropertyChangePending(PropertyChanged bit)
		{
			base.SetPropertyChangePending(bit);
		}

		private void ClearPropertyChangePending(PropertyChanged bit)
		{
			base.ClearPropertyChangePending(bit);
		}

		private bool PropertyChangePending(PropertyChanged bit)
		{
			return (base.PropertyChangePending(bit));
		}

		#endregion

		public override string GetValue(string key)
		{
			// Keys match case-insensitively, and each value is returned as its ToString text.
			// Unknown keys are passed to the base class.
			if (string.Compare(key, "Clk200vs10", System.StringComparison.InvariantCultureIgnoreCase) == 0)
			{
				return BBG.Clk200vs10.ToString();
			}
			else if (string.Compare(key, "ExtRefMissingFlag", System.StringComparison.InvariantCultureIgnoreCase) == 0)
			{
				return m_associatedTransceiver.ExtRefMissingFlag.ToString();
			}
			else if (String.Compare(key, "EnableResetResamplerBeforeStart", System.StringComparison.InvariantCultureIgnoreCase) == 0)
			{
				return BBG.EnableResetResamplerBeforeStart.ToString();
			}
			else
				return base.GetValue(key);
		}

		public override void SetValue(string key, string value)
		{
			// The "test" key is accepted and does nothing here.
			if (string.Compare(key, "test", System.StringComparison.InvariantCultureIgnoreCase) == 0)
			{

			}
			else if (string.Compare(key, "EnableResetResamplerBeforeStart", System.StringComparison.InvariantCultureIgnoreCase) == 0)
			{
				// Only "True", in any letter case, gives true. Any other text, including "1" or
				// "yes", gives false.
				BBG.EnableResetResamplerBeforeStart = string.Compare((string)value, "True", System.StringComparison.InvariantCultureIgnoreCase) == 0 ? true : false;
			}
			// The base class is always called afterwards, including for the keys handled above.
			base.SetValue(key, value);
		}

		#region IPeerToPeer
		/// <summary>
		/// Null until InitializePeerToPeerPorts runs. The two members below dereference it, so that
		/// call has to come first.
		/// </summary>
		public IPeerToPeer SelectedPeerToPeerModule
		{
			get;
			set;
		}

		public IPeerToPeerPort[] AvailablePeerToPeerPorts
		{
			get { return SelectedPeerToPeerModule.AvailablePeerToPeerPorts; }
		}

		public IPeerToPeerPort SelectedPeerToPeerPort
		{
			get { return SelectedPeerToPeerModule.SelectedPeerToPeerPort; }
			set { SelectedPeerToPeerModule.SelectedPeerToPeerPort = value; }
		}

		public void InitializePeerToPeerPorts()
		{
			SelectedPeerToPeerModule = BBG;
		}
		#endregion IPeerToPeer

		public IImpairments Impairments
		{
			// The impairment settings are the explicit IImpairments members below, reached through
			// this cast of the module itself.
			get { return this; }
		}
		#endregion API Corrections
		double IImpairments.DCAlignmentTemperature
		{
			get
			{
				return mImpairments.DCAlignmentTemperature;
			}
			set
			{
				mImpairments.DCAlignmentTemperature = value;
			}
		}

		double IImpairments.IOffsetDcAlignment
		{
			get
			{
				return mImpairments.IOffsetDcAlignment;
			}
			set
			{

				// The raw value is cached even when simulated. Hardware receives it divided by
				// 100: 2.5 becomes 0.025.
				mImpairments.IOffsetDcAlignment = value;

				if (!IsSimulated)
					BBG.OffsetAdjustI = value / 100;
			}
		}

		double IImpairments.QOffsetDcAlignment
		{
			get
			{
				return mImpairments.QOffsetDcAlignment;
			}
			set
			{
				mImpairments.QOffsetDcAlignment = value;

				if (!IsSimulated)
					BBG.OffsetAdjustQ = value / 100;
			}
		}

		double IImpairments.GainRatioDcAlignment
		{
			get
			{
				return mImpairments.GainRatioDcAlignment;
			}
			set
			{
				// Gain ratio and quadrature DC alignment are passed to the BBG without scaling.
				mImpairments.GainRatioDcAlignment = value;

				if (!IsSimulated)
					BBG.GainImbalance = value;
			}
		}

		double IImpairments.QuadratureDcAlignment
		{
			get
			{
				return mImpairments.QuadratureDcAlignment;
			}
			set
			{
				mImpairments.QuadratureDcAlignment = value;

				if (!IsSimulated)
					BBG.QuadratureError = value;
			}
		}

		bool IImpairments.Enabled
		{
			get
			{
				return mImpairments.Enabled;
			}
			set
			{
				mImpairments.Enabled = value;

				// Only channel 0 is configured by these impairment setters.
				if (!IsSimulated)
					BBG.Channels[0].EnableIQErrors = value;
			}
		}

		double IImpairments.IOffset
		{
			get
			{
				return mImpairments.IOffset;
			}
			set
			{
				// The offset is clipped to its percentage limits before caching, and channel 0
				// receives it as a fraction: 10 becomes 0.1.
				value = mLimits_IMPAIRMENT_IQ_OFFSET_Percentage.Clip(value);

				mImpairments.IOffset = value;

				if (!IsSimulated)
					BBG.Channels[0].IOffsetError = value / 100.0;
			}
		}

		double IImpairments.QOffset
		{
			get
			{
				return mImpairments.QOffset;
			}
			set
			{
				value = mLimits_IMPAIRMENT_IQ_OFFSET_Percentage.Clip(value);

				mImpairments.QOffset = value;

				if (!IsSimulated)
					BBG.Channels[0].QOffsetError = value / 100.0;
			}
		}

		double IImpairments.Ratio
		{
			get
			{
				return mImpairments.Ratio;
			}
			set
			{
				value = mLimits_IMPAIRMENT_IQ_GAIN_ERROR_dB.Clip(value);

				mImpairments.Ratio = value;

				if (!IsSimulated)
				{
					// Converts a dB gain imbalance to a linear error of 2(r - 1)/(r + 1) with r =
					// 10^(dB/20). For 1 dB, r ≈ 1.122 and the error ≈ 0.115. For 0 dB it is 0.
					var expRatio = Math.Pow(10.0, value / 20);
					var linear = 2.0 * (expRatio - 1.0) / (expRatio + 1.0);
					BBG.Channels[0].IQGainError = linear;
				}
			}
		}

		double IImpairments.Skew
		{
			get
			{
				return mImpairments.Skew;
			}
			set
			{

				// The skew limit depends on the sample rate: ceil(50 / rate / 1e-9). At 100e6 this
				// gives 500, so 600 is clamped to 500 and -600 to -500, keeping the sign.
				var maxSkew = Math.Ceiling(50.0 / BBG.Channels[0].SampleRate / 1.0E-9);

				if (Math.Abs(value) > maxSkew)
					value = Math.Sign(value) * maxSkew;

				mImpairments.Skew = value;

				if (!IsSimulated)
				{
					// Multiplies by 1e-9 times the sample rate: at 100e6, a skew of 500 becomes 50
					// on channel 0, so the clamp above keeps this figure near 50 at any rate.
					var delayMs = value * (1.0E-9 * BBG.Channels[0].SampleRate);
					BBG.Channels[0].IQSkewError = delayMs;
				}
			}
		}

		double IImpairments.QuadratureSkew
		{
			get
			{
				return mImpairments.QuadratureSkew;
			}
			set
			{
				// Clipped to the degree limits, then sent as a negated fraction of a full turn: 90
				// becomes -0.25.
				value = mLimits_IMPAIRMENT_IQ_QUAD_SKEW_Degree.Clip(value);

				mImpairments.QuadratureSkew = value;

				if (!IsSimulated)
					BBG.Channels[0].IQPhaseError = -1d * (value / 360.0);

			}
		}
	}
}
