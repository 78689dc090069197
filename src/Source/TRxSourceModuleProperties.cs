/*
 * Holds the source module's frequency, LO, power-level and C25 mixer-channel properties, which
 * push accepted values into the modulator and the baseband generator (BBG). Setters clip to limits
 * and act only when SetIfPropertyChanged reports a change. A frequency or power change recomputes
 * the LO, which depends on both. A frequency change also refreshes the baseband centre offset and
 * IQOffsetForCoeScale, which UpdatePowerLevelSettings reads.
 */
#region --- using declarations ---
using Agilent.ModularInstruments.Common;
using Agilent.ModularInstruments.Core.Utility;
using Agilent.ModularInstruments.M9202.API;
using Agilent.ModularInstruments.M9214.MoonstoneAPI;
using Agilent.ModularInstruments.Source;
using Agilent.ModularInstruments.Source.Filter;
using Agilent.ModularInstruments.Source.M8190.ClientServer.Messages;
using Agilent.ModularInstruments.Source.M8190.Spectral_correction;
using Agilent.ModularInstruments.Source.M9184;
using Agilent.MimeVia.Common.Enumeration;
using Agilent.MimeVia.Common.Value;
using Agilent.MimeVia.ModuleDriver.Interfaces.Common;
using Agilent.MimeVia.ModuleDriver.Interfaces.Filter;
using Agilent.MimeVia.ModuleDriver.Interfaces.Instruments;
using Agilent.MimeVia.ModuleDriver.Interfaces.Utility;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards;
using Agilent.MimeVia.ModuleDriver.TRxModule.Common;
using Agilent.MimeVia.ModuleDriver.TRxModule.Source.Modulation;
#endregion

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Source
{
    public partial class SourceModule
    {
        #region Module Properties ---------------------------------------

        internal bool IsWorkingAsFullModule { get; set; }
        internal bool IsModulatorBoardPresent { get; set; }
        internal bool IsRfioBoardPresent { get; set; }

        internal eModulatorType ModulatorType { get; set; }

        [StateBackup]
        public double Frequency
        {
            get { return m_Frequency; }
            set
            {
                // Requests are clipped to the modulator's frequency limits before the change
                // check, so two requests that clip to the same value cause one update.
                value = mModulator.mLimitsFrequencyHz.Clip(value);
                if (SetIfPropertyChanged(ref m_Frequency, value, PropertyChanged.Frequency))
                {
                    double freqOffset = 0.0;
                    bool usingC25SwBand;
                    // The LO depends on frequency, the current power level and LockSoftwareBand.
                    // The call also reports whether the C25 software band is used, which can flag
                    // the IF filters for reversal.
                    LOFrequency = mModulator.HWModulator.GetLOFrequency(m_Frequency, PowerLevel,
                                                                        LockSoftwareBand,
                                                                        out usingC25SwBand);
                    IsUsingC25MixerChannel = usingC25SwBand;
                    // Near the bottom of the range, both channels' baseband centre moves down by
                    // LowFrequencyBaseBandOffset; at or above Minimum plus that offset, the offset
                    // is set back to 0.
                    if (value < mModulator.mLimitsFrequencyHz.Minimum + mModulator.HWModulator.LowFrequencyBaseBandOffset)
                    {
                        //This shifts Baseband center frequency so that no frequencies exist below
                        //the minimum specified range of the source module.
                        freqOffset = -1 * mModulator.HWModulator.LowFrequencyBaseBandOffset;

                    }
                    mModulator.Frequency = value;
                    // Read back so that Frequency and ActualFrequency report the value the
                    // modulator accepted, which may differ from the clipped request.
                    m_Frequency = mModulator.Frequency;
                    m_BBG.Channels[0].InternalCenterFrequencyOffset = freqOffset;
                    m_BBG.Channels[1].InternalCenterFrequencyOffset = freqOffset;
                    m_BBG.Frequency = mModulator.Frequency;

                    //Must fetch the reserved headroom for the actual hardware band (even though we're modulating on the software band)
                    IQOffsetForCoeScale = Modulator.GetHardwareBandSetting(Frequency, PowerLevel).ReservedDriveLevelForCoeScale;
                }
            }
        }

        /// <summary>
        /// Gets or sets the LO frequency.
        /// </summary>
        /// <value>The LO frequency.</value>
        public double LOFrequency
        {
            get { return m_LOFrequency; }
            set
            {
                // Only a changed value is forwarded, to both BBG and the modulator.
                if (SetIfPropertyChanged(ref m_LOFrequency, value, PropertyChanged.Frequency))
                {
                    m_BBG.LOFrequency = m_LOFrequency;
                    mModulator.LOFrequency = m_LOFrequency;
                }
            }
        }

        /// <summary>
        /// Actual center frequency.
        /// </summary>
        public double ActualFrequency
        {
            get { return m_Frequency; }
        }

        /// <summary>
        /// Frequency error.
        /// </summary>
        public double FrequencyError
        {
            // Read live from the modulator's second VCO controller; nothing is cached here.
            get { return mModulator.VCOCntrl.Vco2.ErrorFreq; }
        }

        /// <summary>
        /// Gets or sets the baseband frequency offset.
        /// </summary>
        /// <value>The baseband frequency offset.</value>
        public double BasebandFrequencyOffset
        {
            // Pass-through to the baseband generator.
            get { return m_BBG.BasebandFrequencyOffset; }
            set { m_BBG.BasebandFrequencyOffset = value; }

        }

        [StateBackup]
        public double PowerLevel
        {
            get { return mSettingPowerLevel; }
            set
            {
                // Clipped to mLimitsPowerLeveldBm. The setter stores the request and recomputes
                // the LO; attenuators and IQ drive change only in UpdatePowerLevelSettings.
                value = mLimitsPowerLeveldBm.Clip(value);
                if (SetIfPropertyChanged(ref mSettingPowerLevel, value, PropertyChanged.PowerLevel))
                {
                    // When changing the power level we may still be required to change the LO setting
                    bool usingC25SwBand;
                    LOFrequency =
                        mModulator.HWModulator.GetLOFrequency(Frequency, mSettingPowerLevel,
                                                              LockSoftwareBand, out usingC25SwBand);
                    IsUsingC25MixerChannel = usingC25SwBand;
                }
            }
        }

        /// <summary>
        /// Holds the value from the last UpdatePowerLevelSettings call: the request plus the
        /// headroom offset minus fixture loss.
        /// </summary>
        internal double ActualPowerLevel // rms
        {
            get { return mActualPowerLevel; }
        }

        public double BasebandPowerOffset
        {
            get { return m_BBG.BasebandPowerOffset; }
            set { m_BBG.BasebandPowerOffset = value; }
        }
        #endregion

        #region Source ---------------------------------------
        /// <summary>
        /// Gets or sets a value indicating whether [disable C25 mixer channel].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [disable C25 mixer channel]; otherwise, <c>false</c>.
        /// </value>
        internal bool DisableC25MixerChannel
        {
            get { return Modulator.HWModulator.DisableC25MixerChannel; }
            set { Modulator.HWModulator.DisableC25MixerChannel = value; }
        }

        internal bool IsUsingC25MixerChannel
        {
            get { return mIsUsingC25MixerChannel; }

            set
            {
                // Only a change in C25 mixer-channel use sets BBG.NeedReverseIFFilters, so
                // repeated tuning within one band does not force a filter update.
                if (value != mIsUsingC25MixerChannel)
                {
                    mIsUsingC25MixerChannel = value;
                    BBG.NeedReverseIFFilters = true;
                }
            }
        }
        #endregion
    }
}
