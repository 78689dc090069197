/*
 * Defines the limit members every transceiver model must supply on top of SecureSettings, plus a
 * factory that picks the model-specific subclass by comparing Transceiver.TrxGenericName. Each
 * constructor clears OpenCapablityForCal, so license limits apply until a caller sets the flag. A
 * static slot holds one shared instance; subclass code fills it, and two static methods read or
 * clear it.
 */
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio;
using Agilent.ModularInstruments.Core.Secure;
using Agilent.ModularInstruments.Core.License;
using Agilent.ModularInstruments.Core.Utility;
using Agilent.ModularInstruments.Core.Resource;
using Agilent.ModularInstruments.Core.RTSA;
using System;

namespace Agilent.MimeVia.ModuleDriver.TRxModule
{
    /// <summary>
    /// Subclasses implement the abstract limits below; MaxFreqeuncyRelative returns its results
    /// through the ref parameters rather than a return value.
    /// </summary>
    public abstract class TransceiverSecureSettings : SecureSettings
    {
        public abstract double MaxBwReported { get; }
        public abstract double MaxSourceSampleRate { get; }
        public abstract int MaxSampleMemoryMB { get; }

        public abstract double MaxPortPower(RFIOPort port);
        public abstract void MaxFreqeuncyRelative(ref double m_MaxFreqReported, ref double minFreqReported, 
                                                  ref Tuple<double, double>[] m_FrequencyRangesReported,
                                                  ref Tuple<double, double>[] m_FrequencyRangesEnforcedLimit);

        /// <summary>
        /// Static, so one instance is shared across all subclasses; it stays set until
        /// DisposeCommonTransceiverSecureSettings runs or another instance overwrites it.
        /// </summary>
        protected static TransceiverSecureSettings m_commonTransceiverSecureSettings;
        public TransceiverSecureSettings(SecureSettings.NonvolatileWrite writer, string modelName, string modelUpgradeName, ILicenseProxy licenseProxy)
            : base(writer, modelName, modelUpgradeName, licenseProxy)
        {
            OpenCapablityForCal = false;
        }

        public TransceiverSecureSettings(string serialNumber, string modelName, ILicenseProxy licenseProxy)
            : base(serialNumber, modelName, licenseProxy) 
        {
            OpenCapablityForCal = false;
        }
        public TransceiverSecureSettings(byte[] state, ulong uniqueId, SecureSettings.NonvolatileWrite writer, string modelName, SecureSettings.LicenseModelDelegate getLicenseModelName, ILicenseProxy licenseProxy)
            : base(state, uniqueId, writer, modelName, getLicenseModelName, licenseProxy) 
        {
            OpenCapablityForCal = false;
        }

        /// <summary>
        /// Returns null until a subclass has stored an instance, and again after
        /// DisposeCommonTransceiverSecureSettings.
        /// </summary>
        public static TransceiverSecureSettings CommonTransceiverSecureSettings()
        {
            return m_commonTransceiverSecureSettings;
        }
        
        /// <summary>
        /// Only drops the static reference; the instance itself is not disposed or altered.
        /// </summary>
        public static void DisposeCommonTransceiverSecureSettings()
        {
            m_commonTransceiverSecureSettings = null;
        }

        /// <summary>
        /// Removes superseded bits from a pending "Hardware" value, using the subclass's
        /// DuplicateOptionsMask to decide which bits go.
        /// </summary>
        protected override void ForceValidHardwareOptions()
        {
            if (mPendingAuthorizedSettings.ContainsKey("Hardware"))
            {
                Int64 value = (Int64)mPendingAuthorizedSettings["Hardware"];
                Int64 correctedvalue = value & (~DuplicateOptionsMask(value));
                if (value != correctedvalue)
                {
                    mPendingAuthorizedSettings["Hardware"] = correctedvalue;
                }
            }
        }

        /// <summary>
        /// Open the capability for performance calibration to ignore license options
        /// </summary>
        public bool OpenCapablityForCal { get; set; }

    }

    /// <summary>
    /// Holds three factory overloads, one for each constructor shape of the settings classes.
    /// </summary>
    public class TransceiverSecureSetting
    {
        public static TransceiverSecureSettings TransceiverSecureFatctory(SecureSettings.NonvolatileWrite writer, string modelName, string modelUpgradeName, ILicenseProxy licenseProxy)
        {
            // Exact, case-sensitive comparison: only "M943x" selects the Beagle settings and only
            // "M9421A" selects the Cannon2p5 settings; any other value, including null, falls
            // through to CannonTransceiverSecureSettings.
            if (Transceiver.TrxGenericName == "M943x")
            {
                return new BeagleTransceiverSecureSettings(writer, modelName, modelUpgradeName, licenseProxy);
            }
            else if (Transceiver.TrxGenericName == "M9421A")
            {
                return new Cannon2p5TransceiverSecureSettings(writer, modelName, modelUpgradeName, licenseProxy);
            }
            else
            {
                return new CannonTransceiverSecureSettings(writer, modelName, modelUpgradeName, licenseProxy);
            }
        }

        /// <summary>
        /// Same selection as the first overload, for the serial-number constructor.
        /// </summary>
        public static TransceiverSecureSettings TransceiverSecureFatctory(string serialNumber, string modelName, ILicenseProxy licenseProxy)
        {
            if (Transceiver.TrxGenericName == "M943x")
            {
                return new BeagleTransceiverSecureSettings(serialNumber, modelName, licenseProxy);
            }
            else if (Transceiver.TrxGenericName == "M9421A")
            {
                return new Cannon2p5TransceiverSecureSettings(serialNumber, modelName, licenseProxy);
            }
            else
            {
                return new CannonTransceiverSecureSettings(serialNumber, modelName, licenseProxy);
            }
        }
        /// <summary>
        /// Same selection for the state-restoring constructor. Of the three
        /// CannonTransceiverSecureSettings constructors, only this one also records the new object
        /// as the shared instance.
        /// </summary>
        public static TransceiverSecureSettings TransceiverSecureFatctory(byte[] state, ulong uniqueId, SecureSettings.NonvolatileWrite writer, string modelName, SecureSettings.LicenseModelDelegate getLicenseModelName, ILicenseProxy licenseProxy)
        {
            if (Transceiver.TrxGenericName == "M943x")
            {
                return new BeagleTransceiverSecureSettings(state, uniqueId, writer, modelName, getLicenseModelName, licenseProxy);
            }
            else if (Transceiver.TrxGenericName == "M9421A")
            {
                return new Cannon2p5TransceiverSecureSettings(state, uniqueId, writer, modelName, getLicenseModelName, licenseProxy);
            }
            else
            {
                return new CannonTransceiverSecureSettings(state, uniqueId, writer, modelName, getLicenseModelName, licenseProxy);
            }
        }
    }
}
