/*
 * Describes the licensable hardware options of one transceiver model as bits in a long mask, and
 * derives the reported limits of the model from those bits. OptionMask and OptionName convert
 * between option names and single bits, and GetAliasOptions and the extra names in OptionMask fold
 * alternate names onto shared bits. During a pending license change, ForceValidHardwareOptions
 * strips the bits that DuplicateOptionsMask says a higher option already covers. m_prereq collects
 * prerequisite bits through the Add, Remove and Clear overrides, for PrerequisiteOptionsMask to
 * report. The bandwidth, sample rate, frequency range and port power members read the licensed
 * bits through HasOption, and OpenCapablityForCal opens the widest settings where it is checked.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Agilent.ModularInstruments.Core;
using Agilent.ModularInstruments.Core.License;
using Agilent.ModularInstruments.Core.Secure;
using Agilent.MimeVia.ModuleDriver.Core;
using Agilent.MimeVia.ModuleDriver.Interfaces;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio;


namespace Agilent.MimeVia.ModuleDriver.TRxModule
{
    /// <summary>
    /// Supports secure tuner settings specific for beagle
    /// </summary>
    public class BeagleTransceiverSecureSettings : TransceiverSecureSettings
    {
        #region BeagleDefinitions

        /// <summary>
        /// Each option owns one bit, from 0x1 to 0x80, so a set of licensed options is the bitwise
        /// OR of these masks. OptionName resolves only a value that holds exactly one of them.
        /// </summary>
        public const long OPTION_504_MASK = 0x1;
        public const long OPTION_5WC_MASK = 0x2;
        public const long OPTION_506_MASK = 0x4;
        public const long OPTION_B40_MASK = 0x8;
        public const long OPTION_B85_MASK = 0x10;
        public const long OPTION_B1X_MASK = 0x20;
        public const long OPTION_5FM_MASK = 0x40;
        public const long OPTION_5LF_MASK = 0x80;

        /// <summary>
        /// HRESULT carried by the COMException that OptionName or OptionMask throws for an unknown
        /// mask or name.
        /// </summary>
        private const int E_INVALID_OPTION = unchecked((int)0x80044002);

        /// <summary>
        /// Bits of the prerequisite options gathered for the pending license change. Only the three
        /// pending-prerequisite overrides below change it, and PrerequisiteOptionsMask returns it
        /// as is.
        /// </summary>
        private long m_prereq;

        #endregion

        #region Constructors

        /// <summary>
        /// Forwards a nonvolatile writer and an upgrade model name to the base constructor and sets
        /// no state of its own.
        /// </summary>
        public BeagleTransceiverSecureSettings(SecureSettings.NonvolatileWrite writer, string modelName, 
            string modelUpgradeName, ILicenseProxy licenseProxy)
            : base(writer, modelName, modelUpgradeName, licenseProxy)
        {
        }

        /// <summary>
        /// Forwards the serial number and model name to the base constructor and sets no state of
        /// its own.
        /// </summary>
        public BeagleTransceiverSecureSettings(string serialNumber, string modelName, ILicenseProxy licenseProxy)
            : base(serialNumber, modelName, licenseProxy)
        {
        }

        /// <summary>
        /// Passes the saved state bytes and unique id to the base constructor to restore from them.
        /// </summary>
        public BeagleTransceiverSecureSettings(byte[] state, ulong uniqueId, SecureSettings.NonvolatileWrite writer, 
            string modelName, SecureSettings.LicenseModelDelegate getLicenseModelName, ILicenseProxy licenseProxy)
            : base(state, uniqueId, writer, modelName, getLicenseModelName, licenseProxy)
        {
            // Only this constructor sets m_commonTransceiverSecureSettings to the instance; the
            // other two constructors leave that field to the base.
            m_commonTransceiverSecureSettings = this;
        }

        #endregion

        #region Overloaded Methods

        /// <summary>
        /// 0x08 is the value of OPTION_B40_MASK, so the default set is 0x9, which is B40 plus 504.
        /// </summary>
        protected override long DefaultHardwareOptions
        {
            get { return 0x08 | OPTION_504_MASK; }  // default to include options B40 and 504 
        }

        protected override long BaseHardwareOptions
        {
            get { return 0x08; }  // Only include option B40 as base 
        }

        /// <summary>
        /// Ensures hardware options are consistent and public so all drivers can call it making the behavior consistent for both driver modes
        /// </summary>
        protected override void ForceValidHardwareOptions()
        {
            // Does nothing when no Hardware entry is pending.
            if (mPendingAuthorizedSettings.ContainsKey("Hardware"))
            {
                // The cast unboxes, so the pending value must be stored as a boxed long; any other
                // type throws InvalidCastException.
                long requestedOptions = (long)mPendingAuthorizedSettings["Hardware"];
                // Clears the bits already covered by a higher option. With 506, 504 and 5WC
                // requested (0x7), DuplicateOptionsMask gives 0x3 and 0x4 remains. With B1X, B85
                // and B40 (0x38), it gives 0x18 and only 0x20 remains.
                long validatedOptions = requestedOptions & ~DuplicateOptionsMask(requestedOptions);
                // Writes back only when a bit was removed, and leaves the dictionary untouched
                // otherwise.
                if (requestedOptions != validatedOptions) mPendingAuthorizedSettings["Hardware"] = validatedOptions;
            }
        }
        

        protected override void ClearPendingPrerequisite()
        {
            // Drops every collected prerequisite bit, so the next pending set starts empty.
            m_prereq = 0;
        }

        protected override void RemovePendingPrerequisites(string option)
        {
            // Clears the option's prerequisite bits even if another pending option added the same
            // bits. An option with no prerequisite leaves m_prereq unchanged.
            m_prereq &= ~GetPrerequisite(option);
        }

        protected override void AddToPendingPrerequisites(string option)
        {
            // ORs in the option's prerequisite bits, so adding the same option twice has no
            // further effect.
            m_prereq |= GetPrerequisite(option);
        }

        protected override long PrerequisiteOptionsMask(long options)
        {
            // Ignores options and returns the bits collected so far, so the result depends on the
            // earlier Add, Remove and Clear calls.
            return m_prereq;
        }

        /// <summary>
        /// Returns the option itself first, then its alternate names: B1X gives [B1X, BU5], 506
        /// gives [506, 526, 516], and any other name gives a one-element list. Matching ignores
        /// case, and the first entry keeps the caller's spelling.
        /// </summary>
        protected override List<string> GetAliasOptions(string option)
        {
            List<string> allOptions = new List<string>();
            allOptions.Add(option);

            if ("B1X".Equals(option, StringComparison.InvariantCultureIgnoreCase))
            {
                allOptions.Add("BU5");
            }
            else if ("506".Equals(option, StringComparison.InvariantCultureIgnoreCase))
            {
                allOptions.Add("526");
                allOptions.Add("516");
            }

            return allOptions;
        }
        
        /// <summary>
        /// Maps an option name to the bits it requires, ignoring case. BU5 needs B85 (0x10), 516
        /// needs 0x1 (the OPTION_504_MASK bit) and 526 needs 0x2 (the OPTION_5WC_MASK bit). Any
        /// other name, including null, gives 0.
        /// </summary>
        public static long GetPrerequisite(string option)
        {
            if ("BU5".Equals(option, StringComparison.InvariantCultureIgnoreCase))
            {
                return OPTION_B85_MASK | 0;
            }
            else if ("516".Equals(option, StringComparison.InvariantCultureIgnoreCase))
            {
                return 1;
            }
            else if ("526".Equals(option, StringComparison.InvariantCultureIgnoreCase))
            {
                return 2;
            }
            return 0;
        }

        /// <summary>
        /// Builds the bits to drop when a higher option is present: 506 covers 504 and 5WC, B85
        /// covers B40, and B1X covers B85 and B40. The checks accumulate, so 0x30 (B85 plus B1X)
        /// yields 0x18, which can include bits that were themselves in the input.
        /// </summary>
        protected override long DuplicateOptionsMask(long options)
        {
            long mask = 0;
            if ((options & OPTION_506_MASK) != 0)
            {
                mask |= OPTION_5WC_MASK | OPTION_504_MASK;
            }
            if ((options & OPTION_B85_MASK) != 0)
            {
                mask |=  OPTION_B40_MASK;
            }
            if((options & OPTION_B1X_MASK) != 0)
            {
                mask |= OPTION_B85_MASK | OPTION_B40_MASK;
            }
            return mask;            
        }
        /// <summary>
        /// Needs a mask with exactly one known bit. Zero, combined values such as 0x9, and unknown
        /// bits throw a COMException with E_INVALID_OPTION.
        /// </summary>
        public override string OptionName(long mask)
        {
            if(mask == OPTION_504_MASK)
            {
                return "504";
            }
            else if(mask == OPTION_5WC_MASK)
            {
                return "5WC";
            }
            else if(mask == OPTION_506_MASK)
            {
                return "506";
            }
            else if(mask == OPTION_B40_MASK)
            {
                return "B40";
            }
            else if(mask == OPTION_B85_MASK)
            {
                return "B85";
            }
            else if(mask == OPTION_B1X_MASK)
            {
                return "B1X";
            }
            else if(mask == OPTION_5FM_MASK)
            {
                return "5FM";
            }
            else if(mask == OPTION_5LF_MASK)
            {
                return "5LF";
            }
            else
            {
                throw new COMException("Invalid option mask", E_INVALID_OPTION);
            }
        }

        /// <summary>
        /// Looks up the name ignoring case. Alias names share a bit: BU5 resolves to the B1X bit,
        /// and 516 and 526 resolve to the 506 bit, so OptionName(OptionMask("BU5")) returns "B1X".
        /// Unknown or null names throw a COMException.
        /// </summary>
        public override long OptionMask(string name)
        {
            if ("504".Equals(name, StringComparison.InvariantCultureIgnoreCase))
            {
                return OPTION_504_MASK;
            }
            else if ("5WC".Equals(name, StringComparison.InvariantCultureIgnoreCase))
            {
                return OPTION_5WC_MASK;
            }
            else if ("506".Equals(name, StringComparison.InvariantCultureIgnoreCase))
            {
                return OPTION_506_MASK;
            }
            else if ("B40".Equals(name, StringComparison.InvariantCultureIgnoreCase))
            {
                return OPTION_B40_MASK;
            }
            else if ("B85".Equals(name, StringComparison.InvariantCultureIgnoreCase))
            {
                return OPTION_B85_MASK;
            }
            else if ("B1X".Equals(name, StringComparison.InvariantCultureIgnoreCase))
            {
                return OPTION_B1X_MASK;
            }
            else if ("BU5".Equals(name, StringComparison.InvariantCultureIgnoreCase))
            {
                return OPTION_B1X_MASK;
            }
            else if ("516".Equals(name, StringComparison.InvariantCultureIgnoreCase))
            {
                return OPTION_506_MASK;
            }
            else if ("526".Equals(name, StringComparison.InvariantCultureIgnoreCase))
            {
                return OPTION_506_MASK;
            }
            else if ("5FM".Equals(name, StringComparison.InvariantCultureIgnoreCase))
            {
                return OPTION_5FM_MASK;
            }
            else if ("5LF".Equals(name, StringComparison.InvariantCultureIgnoreCase))
            {
                return OPTION_5LF_MASK;
            }
            else
            {
                throw new COMException("Invalid option name", E_INVALID_OPTION);
            }
        }

        /// <summary>
        /// The first matching branch wins, so with B40 and B85 both licensed (0x18) the result is
        /// 80E6. With none of B1X, B85 or B40 and no calibration flag, the result is 10 MHz.
        /// </summary>
        public override double MaxBwReported
        {
            get
            {
                // Every branch below replaces this starting value.
                double bw = 10000000; ;

                // IF B1X is licensed or OpenCapablityForCal is set FORCE 160 Mhz (i.e B85 + B1X)
                if (HasOption(OPTION_B1X_MASK) || OpenCapablityForCal)          
                {
                    bw = 160E6;
                }
                // IF B85 is licensed we CANNOT be B40+B85 so 80 Mhz
                else if(HasOption(OPTION_B85_MASK))
                {
                    bw = 80E6;
                }
                else if(HasOption(OPTION_B40_MASK))
                {
                    bw = 40E6;
                }
                else
                {
                    bw = 10000000;
                }

                return bw;
            }
        }

        /// <summary>
        /// Uses the same priority as MaxBwReported, and each rate is 1.25 times the matching
        /// bandwidth: 160 MHz gives 200 MHz, 80 gives 100, 40 gives 50 and 10 gives 12.5.
        /// </summary>
        public override double MaxSourceSampleRate
        {
            get
            {
                double Rate = 12.5E6; ;

                // IF B1X is licensed or OpenCapablityForCal is set FORCE 200 MHz
                if (HasOption(OPTION_B1X_MASK) || OpenCapablityForCal)          
                {
                    Rate = 200E6;
                }
                else if(HasOption(OPTION_B85_MASK))               
                {
                    Rate = 100E6;
                }
                else if(HasOption(OPTION_B40_MASK))
                {
                    Rate = 50E6;
                }
                else
                {
                    Rate = 12.5E6;
                }

                return Rate;
            }
        }

        public override int MaxSampleMemoryMB
        {
            get { return 512; }     // Currently all Beagle SKUs have 512 MB memory
        }
    
        /// <summary>
        /// Fills all four ref arguments from the licensed options. minFreqReported and the low ends
        /// of the reported ranges come from tempMinFreq, and the low ends of the enforced limits
        /// come from tempMinFreq1. Enforced limits are wider than reported ranges, for example 1100
        /// MHz–1.8 GHz reported against 1000 MHz–1.9 GHz enforced. The branch order is 506 or
        /// calibration, then 5WC, then 504, then base, and the first match wins.
        /// </summary>
        public override void MaxFreqeuncyRelative(ref double m_MaxFreqReported, ref double minFreqReported, 
            ref Tuple<double, double>[] m_FrequencyRangesReported, ref Tuple<double, double>[] m_FrequencyRangesEnforcedLimit)
        {
            // Without 5FM or 5LF, the reported minimum is 380 MHz and the enforced minimum is 280
            // MHz.
            double tempMinFreq  = 380E6;
            double tempMinFreq1 = 280E6;

            Boolean licensedFor5FM = HasOption(OPTION_5FM_MASK);
            Boolean licensedFor5LF = HasOption(OPTION_5LF_MASK);

            // 5LF is tested first, so with both 5LF and 5FM licensed both minimums become 76 MHz
            // rather than 75 MHz.
            if (licensedFor5LF)
            {
                tempMinFreq  = 76E6;
                tempMinFreq1 = 76E6;
            }else if (licensedFor5FM)
            {
                tempMinFreq  = 75E6;
                tempMinFreq1 = 75E6;
            }

            // This is set before the range branches, so every branch, including base, reports this
            // minimum.
            minFreqReported = tempMinFreq;

            // Load reported frequency ranges
            if (HasOption(OPTION_506_MASK) || OpenCapablityForCal)
            {
                // Option 506
                m_FrequencyRangesReported = new Tuple<double, double>[1] 
                { 
                    new Tuple<double, double>(tempMinFreq, 6E9),
                };
                m_FrequencyRangesEnforcedLimit = new Tuple<double, double>[1] 
                { 
                    new Tuple<double, double>(tempMinFreq1, 6.1E9),
                };
                m_MaxFreqReported = 6E9;
            }
            else if (HasOption(OPTION_5WC_MASK))
            {
                // Option 5WC
                if (licensedFor5FM | licensedFor5LF)
                {
                    m_FrequencyRangesReported = new Tuple<double, double>[4]
                    {
                        new Tuple<double, double>(tempMinFreq, 380E6),
                        new Tuple<double, double>(1100E6, 1.8E9),
                        new Tuple<double, double>(2300E6, 2.6E9),
                        new Tuple<double, double>(4800E6, 6E9)
                    };

                    // Load Tuner enforced frequency limits
                    m_FrequencyRangesEnforcedLimit = new Tuple<double, double>[4]
                    { 
                        new Tuple<double, double>(tempMinFreq1, 380E6),
                        new Tuple<double, double>(1000E6, 1.9E9),
                        new Tuple<double, double>(2200E6, 2.7E9),
                        new Tuple<double, double>(4700E6, 6.1E9)
                    };
                }
                else
                {
                    // Without 5FM or 5LF the first reported range starts at 1100 MHz, while
                    // minFreqReported above is still 380 MHz.
                    m_FrequencyRangesReported = new Tuple<double, double>[3]
                    {
                        new Tuple<double, double>(1100E6, 1.8E9),
                        new Tuple<double, double>(2300E6, 2.6E9),
                        new Tuple<double, double>(4800E6, 6E9)
                    };

                    // Load Tuner enforced frequency limits
                    m_FrequencyRangesEnforcedLimit = new Tuple<double, double>[3]
                    { 
                        new Tuple<double, double>(1000E6, 1.9E9),
                        new Tuple<double, double>(2200E6, 2.7E9),
                        new Tuple<double, double>(4700E6, 6.1E9)
                    };
                }
                // 5WC reports the same 6 GHz maximum as 506, but only inside the listed bands.
                m_MaxFreqReported = 6E9;
            }
            else if (HasOption(OPTION_504_MASK))
            {
                // Option 504
                m_FrequencyRangesReported = new Tuple<double, double>[1] 
                { 
                    new Tuple<double, double>( tempMinFreq, 3.8E9 )
                };
                m_FrequencyRangesEnforcedLimit = new Tuple<double, double>[1] 
                { 
                    new Tuple<double, double>( tempMinFreq1, 3.9E9 )
                };
                m_MaxFreqReported = 3.8E9;
            }
            else
            {
                // Base
                m_MaxFreqReported = 380E6;
                // In the base case both range arrays are null rather than empty. Without 5FM or
                // 5LF, minFreqReported stays at 380 MHz, which equals this maximum.
                m_FrequencyRangesReported = null; 
                m_FrequencyRangesEnforcedLimit = null;
            }
        }

        /// <summary>
        /// The max input power allowed for a given RFIO port, in dBm
        /// </summary>
        /// <param name="port">The RFIO port</param>
        public override double MaxPortPower(RFIOPort port)
        {
            double power = 0;
            // Full-duplex ports allow 20 dBm, while half-duplex ports and any other port value get
            // 0 dBm. No option or calibration flag is checked.
            switch (port)
            {
                case RFIOPort.PortFullDuplex1:
                case RFIOPort.PortFullDuplex2:
                    power = 20;
                    break;
                case RFIOPort.PortHalfDuplex1:
                case RFIOPort.PortHalfDuplex2:
                    power = 0;
                    break;
                default:
                    power = 0;
                    break;
            }
            return power;
        }

        #endregion
    }
}
