/*
 * Describes the licensable hardware options of a second transceiver model as bits in a long mask
 * and derives its reported limits from them, in the same way as BeagleTransceiverSecureSettings.
 * OptionMask and OptionName convert between names and single bits, and ForceValidHardwareOptions
 * strips the bits that DuplicateOptionsMask says another pending option covers. m_prereq gathers
 * prerequisite bits through the Add, Remove and Clear overrides. Bandwidth, sample rate, sample
 * memory, frequency range and port power read the licensed bits through HasOption, and
 * OpenCapablityForCal, where checked, selects the widest or calibration-specific values.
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
    /// Supports secure tuner settings specific for cannon2p5
    /// </summary>
    public class Cannon2p5TransceiverSecureSettings : TransceiverSecureSettings
    {
        #region CannonDefinitions

        /// <summary>
        /// Each option owns one bit, and bits 0x20, 0x400, 0x1000 and 0x2000 belong to no option
        /// here. The bit values differ from the Beagle class: for example, 0x2 is 5WC there but 506
        /// here.
        /// </summary>
        public const long OPTION_504_MASK = 0x1;
        public const long OPTION_506_MASK = 0x2;
        public const long OPTION_B40_MASK = 0x4;
        public const long OPTION_B85_MASK = 0x8;
        public const long OPTION_B1X_MASK = 0x10;
        public const long OPTION_PS1_MASK = 0x40;
        public const long OPTION_M02_MASK = 0x80;
        public const long OPTION_M05_MASK = 0x100;
        public const long OPTION_1EA_MASK = 0x200;
        public const long OPTION_HDX_MASK = 0x800;
        public const long OPTION_MMO_MASK = 0x4000;
        public const long OPTION_MTS_MASK = 0x8000;

        /// <summary>
        /// HRESULT carried by the COMException that OptionMask throws for an unknown name.
        /// </summary>
        private const int E_INVALID_OPTION = unchecked((int)0x80044002);

        /// <summary>
        /// Prerequisite bits gathered for the pending change. Only the three pending-prerequisite
        /// overrides change it, and PrerequisiteOptionsMask returns it unchanged.
        /// </summary>
        private long m_prereq;

        #endregion

        #region Constructors

        /// <summary>
        /// Forwards a nonvolatile writer and an upgrade model name to the base constructor and sets
        /// no state of its own.
        /// </summary>
        public Cannon2p5TransceiverSecureSettings(SecureSettings.NonvolatileWrite writer, string modelName, 
            string modelUpgradeName, ILicenseProxy licenseProxy)
            : base(writer, modelName, modelUpgradeName, licenseProxy)
        {
        }

        /// <summary>
        /// Forwards the serial number and model name to the base constructor and sets no state of
        /// its own.
        /// </summary>
        public Cannon2p5TransceiverSecureSettings(string serialNumber, string modelName, ILicenseProxy licenseProxy)
            : base(serialNumber, modelName, licenseProxy)
        {
        }

        public Cannon2p5TransceiverSecureSettings(byte[] state, ulong uniqueId, SecureSettings.NonvolatileWrite writer, 
            string modelName, SecureSettings.LicenseModelDelegate getLicenseModelName, ILicenseProxy licenseProxy)
            : base(state, uniqueId, writer, modelName, getLicenseModelName, licenseProxy)
        {
            // Only the state-restoring constructor sets m_commonTransceiverSecureSettings to the
            // instance.
            m_commonTransceiverSecureSettings = this;
        }

        #endregion

        #region Overloaded Methods

        /// <summary>
        /// 0x04 is the value of OPTION_B40_MASK, so the default set is 0x5, which is B40 plus 504.
        /// </summary>
        protected override long DefaultHardwareOptions
        {
            get { return 0x04 | OPTION_504_MASK; }  // default to include option 504 
        }

        protected override long BaseHardwareOptions
        {
            get { return 0x04; }  // Only include option B40 as base 
        }

        /// <summary>
        /// Ensures hardware options are consistent and public so all drivers can call it making the behavior consistent for both driver modes
        /// </summary>
        protected override void ForceValidHardwareOptions()
        {
            if (mPendingAuthorizedSettings.ContainsKey("Hardware"))
            {
                // The cast unboxes, so the pending Hardware value must be a boxed long.
                long requestedOptions = (long)mPendingAuthorizedSettings["Hardware"];
                // With 506 and 504 requested (0x3), the 504 bit is dropped and 0x2 remains. With
                // M02 and M05 (0x180), only 0x100 remains.
                long validatedOptions = requestedOptions & ~DuplicateOptionsMask(requestedOptions);
                // Writes back only when at least one bit was stripped.
                if (requestedOptions != validatedOptions) mPendingAuthorizedSettings["Hardware"] = validatedOptions;
            }
        }
        

        protected override void ClearPendingPrerequisite()
        {
			// Resets the collected prerequisites before a new pending change.
			m_prereq = 0;
        }

        protected override void RemovePendingPrerequisites(string option)
        {
            // Clears the option's prerequisite bits even if another pending option also added
            // them.
            m_prereq &= ~GetPrerequisite(option);
        }

        protected override void AddToPendingPrerequisites(string option)
        {
            // ORs in the option's prerequisite bits, so adding an option again has no further
            // effect.
            m_prereq |= GetPrerequisite(option);
        }

        protected override long PrerequisiteOptionsMask(long options)
        {
            // Ignores options, so the result depends only on the earlier Add, Remove and Clear
            // calls.
            return m_prereq;
        }

        /// <summary>
        /// Returns the option first, then adds BX1 when the option is B16 in any case. Every other
        /// name gives a one-element list.
        /// </summary>
        protected override List<string> GetAliasOptions(string option)
        {
            List<string> allOptions = new List<string>();
            allOptions.Add(option);

            if ("B16".Equals(option, StringComparison.InvariantCultureIgnoreCase))
            {
                allOptions.Add("BX1");
            }

            return allOptions;
        }

        /// <summary>
        /// Only BU5, in any case, has a prerequisite: the B1X bit 0x10, which is also the bit
        /// OptionMask returns for BU5. Other names, including null, give 0.
        /// </summary>
        public static long GetPrerequisite(string option)
        {
            if ("BU5".Equals(option, StringComparison.InvariantCultureIgnoreCase))
            {
                return OPTION_B1X_MASK | 0;
            }
            return 0;
        }

        /// <summary>
        /// Marks lower options covered by a higher one: 506 covers 504, B85 covers B40, B1X covers
        /// B85 and B40, and M05 covers M02. Unlike in the Beagle class, 506 here covers only 504.
        /// </summary>
        protected override long DuplicateOptionsMask(long options)
        {
            long mask = 0;
            if ((options & OPTION_506_MASK) != 0)
            {
                mask |= OPTION_504_MASK;
            }
            if ((options & OPTION_B85_MASK) != 0)
            {
                mask |= OPTION_B40_MASK;
            }
            if((options & OPTION_B1X_MASK) != 0)
            {
                mask |= OPTION_B85_MASK | OPTION_B40_MASK;
            }
            //M05 M02 are differnt. M02 Level 3-4 M05 Level 4
            if ((options & OPTION_M05_MASK) != 0)
            {
                mask |= OPTION_M02_MASK;
            }
            return mask;            
        }
        /// <summary>
        /// Needs exactly one known bit. An unknown, zero or combined mask returns an empty string
        /// here instead of throwing.
        /// </summary>
        public override string OptionName(long mask)
        {
            if(mask == OPTION_504_MASK)
            {
                return "504";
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
            else if(mask == OPTION_PS1_MASK)
            {
                return "PS1";
            }
            else if(mask == OPTION_M02_MASK)
            {
                return "M02";
            }
            else if (mask == OPTION_M05_MASK)
            {
                return "M05";
            }
            else if (mask == OPTION_1EA_MASK)
            {
                return "1EA";
            }
            else if (mask == OPTION_HDX_MASK)
            {
                return "HDX";
            }
            else if (mask == OPTION_MMO_MASK)
            {
                return "MMO";
            }
            else if (mask == OPTION_MTS_MASK)
            {
                return "MTS";
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Looks up the name ignoring case. BU5 shares the B1X bit, so
        /// OptionName(OptionMask("BU5")) gives "B1X". Unknown or null names throw a COMException
        /// with E_INVALID_OPTION.
        /// </summary>
        public override long OptionMask(string name)
        {
            if ("504".Equals(name, StringComparison.InvariantCultureIgnoreCase))
            {
                return OPTION_504_MASK;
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
            else if ("PS1".Equals(name, StringComparison.InvariantCultureIgnoreCase))
            {
                return OPTION_PS1_MASK;
            }
            else if ("M02".Equals(name, StringComparison.InvariantCultureIgnoreCase))
            {
                return OPTION_M02_MASK;
            }
            else if ("M05".Equals(name, StringComparison.InvariantCultureIgnoreCase))
            {
                return OPTION_M05_MASK;
            }
            else if ("1EA".Equals(name, StringComparison.InvariantCultureIgnoreCase))
            {
                return OPTION_1EA_MASK;
            }
            else if ("HDX".Equals(name, StringComparison.InvariantCultureIgnoreCase))
            {
                return OPTION_HDX_MASK;
            }
            else if ("MMO".Equals(name, StringComparison.InvariantCultureIgnoreCase))
            {
                return OPTION_MMO_MASK;
            }
            else if ("MTS".Equals(name, StringComparison.InvariantCultureIgnoreCase))
            {
                return OPTION_MTS_MASK;
            }
            else
            {
                throw new COMException("Invalid option name", E_INVALID_OPTION);
            }
        }

        /// <summary>
        /// The first matching branch wins: B1X or calibration gives 160 MHz, then B85 gives 80 MHz,
        /// then B40 gives 40 MHz. With B40 and B85 both licensed (0x0C) the result is 80 MHz.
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
        /// bandwidth: 200, 100, 50 or 12.5 MHz.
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
            get { 
                    int MaxMemmory = 0;
                    // Only M05 or calibration gives 512 MB. M02 is not consulted, so a unit
                    // licensed only for M02 reports 256 MB.
                    if (HasOption(OPTION_M05_MASK) || OpenCapablityForCal)
                    {
                        MaxMemmory = 512;
                    }
                    else
                    {
                        MaxMemmory = 512 / 2;
                    }
                    return MaxMemmory ;
                }     
        }
    
        /// <summary>
        /// Reported ranges start at 55 MHz and enforced limits at 50 MHz for every option set,
        /// because no option here changes the minimum. The branch order is 506 or calibration, then
        /// 504, then base.
        /// </summary>
        public override void MaxFreqeuncyRelative(ref double m_MaxFreqReported, ref double minFreqReported, 
            ref Tuple<double, double>[] m_FrequencyRangesReported, ref Tuple<double, double>[] m_FrequencyRangesEnforcedLimit)
        {
            double tempMinFreq  = 55E6;
            double tempMinFreq1 = 50E6;

            // Set before the branches, so the base case also reports 55 MHz as its minimum.
            minFreqReported = tempMinFreq;

            // Load reported frequency ranges
            if (HasOption(OPTION_506_MASK) || OpenCapablityForCal)
            {
                // Option 506
                m_FrequencyRangesReported = new Tuple<double, double>[1] 
                { 
                    new Tuple<double, double>(tempMinFreq, 6.08E9),
                };
                m_FrequencyRangesEnforcedLimit = new Tuple<double, double>[1] 
                { 
                    new Tuple<double, double>(tempMinFreq1, 6.1E9),
                };
                // Calibration reports the full 6.1 GHz enforced limit as its maximum, while a
                // licensed 506 alone reports 6.08 GHz, the top of its reported range.
                m_MaxFreqReported = OpenCapablityForCal ? 6.1E9 : 6.08E9;
            }
            else if (HasOption(OPTION_504_MASK))
            {
                // Option 504
                m_FrequencyRangesReported = new Tuple<double, double>[1] 
                { 
                    new Tuple<double, double>( tempMinFreq, 3.88E9 )
                };
                // The enforced limit runs 20 MHz past the reported 3.88 GHz top.
                m_FrequencyRangesEnforcedLimit = new Tuple<double, double>[1] 
                { 
                    new Tuple<double, double>( tempMinFreq1, 3.9E9 )
                };
                m_MaxFreqReported = 3.88E9;
            }
            else
            {
                // Base
                m_MaxFreqReported = 380E6;
                // Base leaves both arrays null rather than empty and reports a 380 MHz maximum.
                m_FrequencyRangesReported = null;
                m_FrequencyRangesEnforcedLimit = null;
            }
        }

        /// <summary>
        /// Picks one of three port tables: calibration first, then 1EA, then the default, so the
        /// calibration table applies whether or not 1EA is licensed. Full-duplex ports and unlisted
        /// ports get 0 dBm in every table.
        /// </summary>
        public override double MaxPortPower(RFIOPort port)
        {
            double power = 0;

            // In calibration, half-duplex ports get 20 dBm and PortTx1 gets 30 dBm.
            if (OpenCapablityForCal)
            {
                switch (port)
                {
                    case RFIOPort.PortFullDuplex1:
                    case RFIOPort.PortFullDuplex2:
                        power = 0;
                        break;
                    case RFIOPort.PortHalfDuplex1:
                    case RFIOPort.PortHalfDuplex2:
                        power = 20;
                        break;
                    case RFIOPort.PortTx1:  // Specially for license mode in Cal
                        power = 30;
                        break;
                    default:
                        power = 0;
                        break;
                }
            }
			else if (HasOption(OPTION_1EA_MASK))
			{
				// With 1EA licensed, half-duplex ports get 15 dBm and PortTx1 gets 25 dBm.
				switch (port)
				{
					case RFIOPort.PortFullDuplex1:
					case RFIOPort.PortFullDuplex2:
						power = 0;
						break;
					case RFIOPort.PortHalfDuplex1:
					case RFIOPort.PortHalfDuplex2:
						power = 15;
						break;
					case RFIOPort.PortTx1:
						power = 25;
						break;
					default:
						power = 0;
						break;
				}
			}
			else
			{
				// Without calibration or 1EA, half-duplex ports and PortTx1 each get 10 dBm.
				switch (port)
				{
					case RFIOPort.PortFullDuplex1:
					case RFIOPort.PortFullDuplex2:
						power = 0;
						break;
					case RFIOPort.PortHalfDuplex1:
					case RFIOPort.PortHalfDuplex2:
						power = 10;
						break;
					case RFIOPort.PortTx1:
						power = 10;
						break;
					default:
						power = 0;
						break;
				}
			}          

            return power;
        }

        #endregion
    }
}
