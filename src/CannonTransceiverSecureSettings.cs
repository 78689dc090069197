/*
 * Maps this transceiver model's option codes to single bits of a 64-bit hardware mask and turns
 * the licensed bits into capability limits: analysis bandwidth, source sample rate, sample memory,
 * frequency ranges and per-port power. OptionMask and OptionName convert between codes and bits.
 * DuplicateOptionsMask feeds ForceValidHardwareOptions, which strips options made redundant by a
 * higher-tier one from the pending "Hardware" setting. The prerequisite methods collect their bits
 * in one instance field between a clear and the next query. Every limit member also consults
 * OpenCapablityForCal, so setting that flag lifts each limit to its top tier.
 */
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio;
using Agilent.ModularInstruments.Core.Module;
using Agilent.ModularInstruments.Core.RTSA;
using Agilent.ModularInstruments.Core.Utility;
using Agilent.ModularInstruments.Core.Resource;
using Agilent.ModularInstruments.Core.Secure;
using Agilent.ModularInstruments.Core.License;
using Agilent.ModularInstruments.Core.Data;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Agilent.MimeVia.ModuleDriver.TRxModule
{
    /// <summary>
    /// Chosen by TransceiverSecureSetting.TransceiverSecureFatctory when the transceiver's generic
    /// name is neither "M943x" nor "M9421A".
    /// </summary>
    public class CannonTransceiverSecureSettings : TransceiverSecureSettings
    {
        /// <summary>
        /// Each option owns one bit, so masks combine with | and are tested with &amp;.
        /// OPTION_504_MASK is 1 and OPTION_HDX_MASK is 2048.
        /// </summary>
        public const Int64 OPTION_504_MASK = 1 << 0;
        public const Int64 OPTION_506_MASK = 1 << 1;
        public const Int64 OPTION_B40_MASK = 1 << 2;
        public const Int64 OPTION_B85_MASK = 1 << 3;
        public const Int64 OPTION_B1X_MASK = 1 << 4;
        public const Int64 OPTION_FP3_MASK = 1 << 5;
        public const Int64 OPTION_PS1_MASK = 1 << 6;
        public const Int64 OPTION_M02_MASK = 1 << 7;
        public const Int64 OPTION_M05_MASK = 1 << 8;
        public const Int64 OPTION_1EA_MASK = 1 << 9;
        public const Int64 OPTION_FDX_MASK = 1 << 10;
        public const Int64 OPTION_HDX_MASK = 1 << 11;

        /// <summary>
        /// Prerequisite bits collected by AddToPendingPrerequisites and RemovePendingPrerequisites,
        /// reset by ClearPendingPrerequisite and reported by PrerequisiteOptionsMask.
        /// </summary>
        private Int64 m_prereq;
        public CannonTransceiverSecureSettings(SecureSettings.NonvolatileWrite writer, string modelName, string modelUpgradeName, ILicenseProxy licenseProxy)
           : base(writer, modelName, modelUpgradeName, licenseProxy) { }

        public CannonTransceiverSecureSettings(string serialNumber, string modelName, ILicenseProxy licenseProxy)
            : base(serialNumber, modelName, licenseProxy) { }

        public CannonTransceiverSecureSettings(byte[] state, ulong uniqueId, SecureSettings.NonvolatileWrite writer, string modelName, SecureSettings.LicenseModelDelegate getLicenseModelName, ILicenseProxy licenseProxy)
            : base(state, uniqueId, writer, modelName, getLicenseModelName, licenseProxy)
        {
            // Only this state-restoring constructor publishes the instance as the shared one
            // returned by CommonTransceiverSecureSettings; the other two leave the static field
            // unchanged.
            TransceiverSecureSettings.m_commonTransceiverSecureSettings = this;
        }

        protected override Int64 DefaultHardwareOptions
        {
            get
            {
                // Bits 0 and 2, so the default mask is 1 | 4 = 5.
                return OPTION_504_MASK | OPTION_B40_MASK;
            }
        }

        protected override Int64 BaseHardwareOptions
        {
            get
            {
                // Only B40 (value 4) is in the base set, unlike the default, which also carries
                // 504.
                return OPTION_B40_MASK;
            }
        }

        protected override void ForceValidHardwareOptions()
        {
            // Runs only when a "Hardware" value is pending; other pending keys are left alone.
            if (mPendingAuthorizedSettings.ContainsKey("Hardware"))
            {
                Int64 value = (Int64)mPendingAuthorizedSettings["Hardware"];
                // Clears every bit that DuplicateOptionsMask reports as superseded. Example:
                // pending 28 (B40 4 + B85 8 + B1X 16) gives a mask of 12, and 28 & ~12 leaves 16,
                // just B1X.
                Int64 correctedvalue = value & (~DuplicateOptionsMask(value));
                // The dictionary is written back only when a bit was actually removed.
                if (value != correctedvalue)
                {
                    mPendingAuthorizedSettings["Hardware"] = correctedvalue;
                }
            }
        }

        protected override void ClearPendingPrerequisite()
        {
            m_prereq = 0;
        }

        protected override void RemovePendingPrerequisites(string option)
        {
            // Clears the bits GetPrerequisite returns for this option; for any option but BU5 that
            // mask is 0, so the field is unchanged.
            m_prereq= m_prereq & (~GetPrerequisite(option));
        }

        protected override void AddToPendingPrerequisites(string option)
        {
            // ORs in the option's prerequisite bits; repeating a call sets the same bits again, so
            // duplicates have no further effect.
            m_prereq = m_prereq | GetPrerequisite(option);
        }

        protected override Int64 PrerequisiteOptionsMask(Int64 options)
        {
            // Returns the bits gathered since the last ClearPendingPrerequisite; the result does
            // not depend on the options argument.
            return m_prereq;
        }

        protected override List<string> GetAliasOptions(string option)
        {
            List<string> options = new List<string>();
            options.Add(option);
            // The list always starts with the option as given; "B16", matched case-insensitively,
            // also adds "BX1", giving two entries.
            if ("B16".Equals(option, StringComparison.InvariantCultureIgnoreCase))
            {
                options.Add("BX1");
            }
            return options;
        }

        /// <summary>
        /// Return the mask for the options that are prerequisite to the option specified
        /// e.g.
        ///   GetPrerequisite("BU5") ==> OPTION_B1X_MASK   (because BU5 requires B1X)
        /// </summary>
        /// <param name="option"></param>
        /// <returns></returns>
        public static Int64 GetPrerequisite(string option)
        {
            // Case-insensitive. BU5 is the only option with a prerequisite, and every other name,
            // including null, returns 0.
            if ("BU5".Equals(option, StringComparison.InvariantCultureIgnoreCase))
            {
                return OPTION_B1X_MASK;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Builds the set of lower-tier bits implied by higher ones in options: 506 supersedes 504,
        /// B85 supersedes B40, B1X supersedes both B85 and B40, and M05 supersedes M02. Bits for
        /// FP3, PS1, 1EA, FDX and HDX never enter the mask.
        /// </summary>
        protected override Int64 DuplicateOptionsMask(Int64 options)
        {
            Int64 mask = 0;
            if ((options & OPTION_506_MASK) != 0)
            {
                mask |= OPTION_504_MASK;
            }
            if ((options & OPTION_B85_MASK) != 0)
            {
                mask |= OPTION_B40_MASK;
            }
            // B1X adds both lower bandwidth bits directly, so a mask holding B1X and B40 without
            // B85 still loses B40.
            if ((options & OPTION_B1X_MASK) != 0)
            {
                mask |= OPTION_B85_MASK;
                mask |= OPTION_B40_MASK;
            }
            if ((options & OPTION_M05_MASK) != 0)
            {
                mask |= OPTION_M02_MASK;
            }
            return mask;
        }

        /// <summary>
        /// Maps a mask back to its code only on an exact single-bit match, so a combined value such
        /// as 5 or an unlisted bit returns the empty string.
        /// </summary>
        public override string OptionName(Int64 mask)
        {
            if(mask == OPTION_504_MASK)
            {
                return "504";
            }
            if(mask == OPTION_506_MASK)
            {
                return "506";
            }
            if(mask == OPTION_B40_MASK)
            {
                return "B40";
            }
            if(mask == OPTION_B85_MASK)
            {
                return "B85";
            }
            if(mask == OPTION_B1X_MASK)
            {
                return "B1X";
            }
            if(mask == OPTION_FP3_MASK)
            {
                return "FP3";
            }
            if(mask == OPTION_PS1_MASK)
            {
                return "PS1";
            }
            if(mask == OPTION_M02_MASK)
            {
                return "M02";
            }
            if(mask == OPTION_M05_MASK)
            {
                return "M05";
            }
            if(mask == OPTION_1EA_MASK)
            {
                return "1EA";
            }
            if (mask == OPTION_HDX_MASK)
            {
                return "HDX";
            }
            if (mask == OPTION_FDX_MASK)
            {
                return "FDX";
            }
            return "";
        }

        /// <summary>
        /// Case-insensitive lookup from code to bit. It is the inverse of OptionName, except that
        /// "BU5" also resolves here.
        /// </summary>
        public override Int64 OptionMask(string name)
        {
            if("504".Equals(name, StringComparison.InvariantCultureIgnoreCase))
            {
                return OPTION_504_MASK;
            }
            if("506".Equals(name, StringComparison.InvariantCultureIgnoreCase))
            {
                return OPTION_506_MASK;
            }
            if("B40".Equals(name, StringComparison.InvariantCultureIgnoreCase))
            {
                return OPTION_B40_MASK;
            }
            if("B85".Equals(name, StringComparison.InvariantCultureIgnoreCase))
            {
                return OPTION_B85_MASK;
            }
            if("B1X".Equals(name, StringComparison.InvariantCultureIgnoreCase))
            {
                return OPTION_B1X_MASK;
            }
            // "BU5" shares the B1X bit, so OptionName never returns "BU5", and a round trip turns
            // it into "B1X".
            if("BU5".Equals(name, StringComparison.InvariantCultureIgnoreCase))
            {
                return OPTION_B1X_MASK;
            }
            if("FP3".Equals(name, StringComparison.InvariantCultureIgnoreCase))
            {
                return OPTION_FP3_MASK;
            }
            if("PS1".Equals(name, StringComparison.InvariantCultureIgnoreCase))
            {
                return OPTION_PS1_MASK;
            }
            if("M02".Equals(name, StringComparison.InvariantCultureIgnoreCase))
            {
                return OPTION_M02_MASK;
            }
            if("M05".Equals(name, StringComparison.InvariantCultureIgnoreCase))
            {
                return OPTION_M05_MASK;
            }
            if("1EA".Equals(name, StringComparison.InvariantCultureIgnoreCase))
            {
                return OPTION_1EA_MASK;
            }
            if ("FDX".Equals(name, StringComparison.InvariantCultureIgnoreCase))
            {
                return OPTION_FDX_MASK;
            }
            if ("HDX".Equals(name, StringComparison.InvariantCultureIgnoreCase))
            {
                return OPTION_HDX_MASK;
            }
            // Any name not listed, including null, ends in a COMException rather than a zero mask.
            throw new COMException("Invalid option name", -2147205118);
        }

        public override double MaxBwReported 
        {
            get
            {
                double maxBw = 10E+06;
                // Picks the highest tier present: B1X or the calibration flag give 160e6, else B85
                // gives 80e6, else B40 gives 40e6, else 10e6. Example: the default options 504|B40
                // yield 40e6.
                if(HasOption(OPTION_B1X_MASK) || OpenCapablityForCal)
                {
                    maxBw = 160E+06;
                }
                else if (HasOption(OPTION_B85_MASK))
                {
                    maxBw = 80E+06;
                }
                else if (HasOption(OPTION_B40_MASK))
                {
                    maxBw = 40E+06;
                }
                else
                {
                    maxBw = 10E+06;
                }
                return maxBw;
            }
        }

        public override double MaxSourceSampleRate
        {
            get
            {
                double maxSourceSampleRate = 12.5E+06;
                // Same tier order as MaxBwReported, and each rate is 1.25 times that tier's
                // bandwidth: 200e6, 100e6, 50e6 or 12.5e6.
                if (HasOption(OPTION_B1X_MASK) || OpenCapablityForCal)
                {
                    maxSourceSampleRate = 200E+06;
                }
                else if (HasOption(OPTION_B85_MASK))
                {
                    maxSourceSampleRate = 100E+06;
                }
                else if (HasOption(OPTION_B40_MASK))
                {
                    maxSourceSampleRate = 50E+06;
                }
                else
                {
                    maxSourceSampleRate = 12.5E+06;
                }
                return maxSourceSampleRate;
            }
        }

	  public override int MaxSampleMemoryMB
	  {
            get
            {
                int maxSampleMemoryMB = 0;
                // Memory depends only on M05 or the calibration flag; M02 alone gives the same 256
                // as having neither.
                if(HasOption(OPTION_M05_MASK) || OpenCapablityForCal)
                {
                    maxSampleMemoryMB = 512;
                }
                else
                {
                   maxSampleMemoryMB = 256;
                }
                return maxSampleMemoryMB;
            }
        }

        /// <summary>
        /// Fills the four ref outputs from the frequency options. The reported minimum is fixed at
        /// 55e6, while the enforced ranges start 5e6 lower at 50e6, and each enforced upper bound
        /// sits 20e6 above the reported one.
        /// </summary>
        public override void MaxFreqeuncyRelative(ref double m_MaxFreqReported, ref double minFreqReported, 
                                                 ref Tuple<double, double>[] m_FrequencyRangesReported,
                                                 ref Tuple<double, double>[] m_FrequencyRangesEnforcedLimit)
        { 
            double  m_MinFreqReported = 55E+6;
            double  m_MinFreqEnforcedLimit = 50E+6;
            minFreqReported = m_MinFreqReported;

            // 506 outranks 504, so a mask holding both reports the 6.08e9 range.
            if (HasOption(OPTION_506_MASK) || OpenCapablityForCal)
            {
                m_FrequencyRangesReported = new Tuple<double, double>[] { new Tuple<double, double>(m_MinFreqReported, 6.08E+9) };
                m_FrequencyRangesEnforcedLimit = new Tuple<double, double>[] { new Tuple<double, double>(m_MinFreqEnforcedLimit, 6.10E+9) };
                // With the calibration flag, the reported maximum rises to the enforced 6.10e9,
                // though the reported range array still ends at 6.08e9.
                m_MaxFreqReported = OpenCapablityForCal ? 6.10E+9 : 6.08E+9;
            }
            else if (HasOption(OPTION_504_MASK))
            {
                m_FrequencyRangesReported = new Tuple<double, double>[] { new Tuple<double, double>(m_MinFreqReported, 3.88E+9) };
                m_FrequencyRangesEnforcedLimit = new Tuple<double, double>[] { new Tuple<double, double>(m_MinFreqEnforcedLimit, 3.90E+9) };
                m_MaxFreqReported = 3.88E+9;
            }
            else
            {
                //no 504 and no 506
                m_MaxFreqReported = 380E+6;
                // Without 504 or 506, only the 380e6 maximum is given and both range arrays become
                // null, so readers of them must check for null.
                m_FrequencyRangesReported = null;
                m_FrequencyRangesEnforcedLimit = null;
            }
        }

        /// <summary>
        /// Returns a per-port limit from one of three tiers: the calibration flag first, then 1EA,
        /// then the base table. The full-duplex ports and any unlisted port get 0 in every tier.
        /// </summary>
        public override double MaxPortPower(RFIOPort port)
        {
            double maxPortPower = 0;
            if (OpenCapablityForCal)
            {
                switch (port)
                {
                    case RFIOPort.PortFullDuplex1:
                    case RFIOPort.PortFullDuplex2:
                        maxPortPower = 0;
                        break;
                    case RFIOPort.PortHalfDuplex1:
                    case RFIOPort.PortHalfDuplex2:
                        maxPortPower = 20;
                        break;
                    case RFIOPort.PortTx1:
                        maxPortPower = 30;
                        break;
                    default:
                        maxPortPower = 0;
                        break;
                }
            }
            else if (HasOption(OPTION_1EA_MASK))
            {
                // With 1EA, the half-duplex ports rise from 10 to 15 and PortTx1 from 10 to 25,
                // five below the calibration values of 20 and 30.
                switch (port)
                {
                    case RFIOPort.PortFullDuplex1:
                    case RFIOPort.PortFullDuplex2:
                        maxPortPower = 0;
                        break;
                    case RFIOPort.PortHalfDuplex1:
                    case RFIOPort.PortHalfDuplex2:
                        maxPortPower = 15;
                        break;
                    case RFIOPort.PortTx1:
                        maxPortPower = 25;
                        break;
                    default:
                        maxPortPower = 0;
                        break;
                }
            }
            else
            {
                // Base table: both half-duplex ports and PortTx1 share the value 10.
                switch (port)
                {
                    case RFIOPort.PortFullDuplex1:
                    case RFIOPort.PortFullDuplex2:
                        maxPortPower = 0;
                        break;
                    case RFIOPort.PortHalfDuplex1:
                    case RFIOPort.PortHalfDuplex2:
                        maxPortPower = 10;
                        break;
                    case RFIOPort.PortTx1:
                        maxPortPower = 10;
                        break;
                    default:
                        maxPortPower = 0;
                        break;
                }
            }
            return maxPortPower;
        }
    }
}
