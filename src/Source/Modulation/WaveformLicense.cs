/*
 * Decides whether a waveform's license requirements are met. EvaluateLicense takes a specifier
 * made of option names joined by '&', '|' and parentheses. A shunting-yard pass turns it into
 * Reverse Polish Notation, checking each option against the license proxy as it is read and
 * replacing it with '1' or '0'. A small boolean stack then evaluates the result. Option checks
 * expand wildcard and demo suffixes, and they fall back to entries from WaveformYLicenseInfo for
 * the configured model name. Static helpers test an option's family prefix and build a readable
 * description of a ten-character option string.
 */
namespace Agilent.MimeVia.ModuleDriver.TRxModule.Source.Modulation
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;
    using Agilent.ModularInstruments.Core.License;
    using System.Collections.Generic;
    using Agilent.MimeVia.ModuleDriver.TRxModule.Modules.Source.Modulation;

    /// <summary>
    /// Class for managing wavefrom licences
    /// </summary>
    [ComVisible(false)]
    public class WaveformLicense
    {
        private const string SIGNAL_STUDIO_PRODUCT_FAMILY_PREFIX = "N76";
        private const char CONNECTIVITY_CHARACTER = '9';
        /// <summary>
        /// An option containing "??" passes if either its "FP" or its "TP" form validates.
        /// </summary>
        private const string SIGNAL_STUDIO_LICENSE_WILDCARD_SUFFIX = "??";
        private const string SIGNAL_STUDIO_LICENSE_FIXED_PERPETUAL_SUFFIX = "FP";
        private const string SIGNAL_STUDIO_LICENSE_TRANSPORTABLE_PERPETUAL_SUFFIX = "TP";
        private const string SIGNAL_STUDIO_LICENSE_DEMO_TIME_WILDCARD_SUFFIX = "##";
        /// <summary>
        /// This is "-D" followed by "##". In a demo option only the "##" part is replaced, with
        /// "24", before validation.
        /// </summary>
        private const string SIGNAL_STUDIO_LICENSE_DEMO_SUFFIX = "-D" + SIGNAL_STUDIO_LICENSE_DEMO_TIME_WILDCARD_SUFFIX;

        private readonly ILicenseProxy mLicenseProxy;
        /// <summary>
        /// Model name passed to WaveformYLicenseInfo.GetInstance when validating an option directly
        /// fails.
        /// </summary>
        private string mLicenseModelName = "";

        public WaveformLicense(ILicenseProxy licenseProxy, string licenseModelName)
        {
            this.mLicenseProxy = licenseProxy;
            this.mLicenseModelName = licenseModelName;
        }

        public bool EvaluateLicense(string licenseSpecifier)
        {
            bool licensePassed = false;

            string rpn;
            // ReportParseError throws from inside the parse. A false return is therefore only one
            // of the two ways a malformed specifier reaches this method, and both end in an
            // exception rather than a false result.
            if (ParseLicenseSpecIntoBooleanRpn(licenseSpecifier, out rpn))
            {
                licensePassed = EvaluateRpnExpression(rpn);
            }
            else
            {
                throw new Exception(string.Format("Waveform license checking could not parse the license specifier: {0}", licenseSpecifier));
            }

            return licensePassed;
        }

        public static bool IsKnownOption(string licenseOption)
        {
            // Checks the prefix alone, not the length or layout that OptionDescription expects.
            return licenseOption.StartsWith(SIGNAL_STUDIO_PRODUCT_FAMILY_PREFIX);
        }

        public static string OptionDescription(string licenseOption)
        {
            // The required layout is a six-character product id, '-' at index 6, then three
            // configuration characters. For example, a configuration "9TP" gives functionality
            // "9", kind "T" and duration "P". Any other shape returns the fixed unrecognized text.
            if ((10 != licenseOption.Length) ||
                ('-' != licenseOption[6]))
            {
                return ("Unrecognized License Option");
            }

            string productId = licenseOption.Substring(0, 6);
            string configuration = licenseOption.Substring(7, 3);
            string functionality = configuration.Substring(0, 1);
            string licenseKind = configuration.Substring(1, 1);
            string licenseDuration = configuration.Substring(2, 1);

            // Decides whether the kind and duration words are appended. Only the demo product id
            // and the default branch clear it.
            bool knownProduct = true;
            string productName;
            switch (productId)
            {
                case "N7600B":
                    // Within every listed product id, an unmatched functionality falls to the bare
                    // family name, so a listed id always produces a description.
                    switch (functionality)
                    {
                        case "9": productName = "3GPP W-CDMA Connectivity"; break;
                        case "E": productName = "Basic W-CDMA/HSPA R7"; break;
                        case "F": productName = "Basic W-CDMA/HSPA+ R8"; break;
                        case "Q": productName = "Advanced W-CDMA/HSPA+ R8 UL, HSDPA R6 DL"; break;
                        default: productName = "3GPP W-CDMA"; break;
                    }
                    break;
                case "N7601B":
                    switch (functionality)
                    {
                        case "9": productName = "3GPP2 CDMA Connectivity"; break;
                        case "E": productName = "Basic IS95A/CDMA2000"; break;
                        case "F": productName = "Basic 1xEV-DO"; break;
                        case "Q": productName = "Advanced CDMA2000"; break;
                        case "R": productName = "Advanced 1xEV-DO"; break;
                        case "S": productName = "Advanced 1xEV-DO Enhanced"; break;
                        default: productName = "3GPP2 CDMA"; break;
                    }
                    break;
                case "N7602B":
                    switch (functionality)
                    {
                        case "9": productName = "GSM/EDGE Connectivity"; break;
                        case "E": productName = "Basic GSM/EDGE"; break;
                        case "F": productName = "Basic EGPRS2"; break;
                        case "Q": productName = "Advanced GSM/EDGE/EGPRS2"; break;
                        default: productName = "GSM/EDGE"; break;
                    }
                    break;
                case "N7606B":
                    switch (functionality)
                    {
                        case "9": productName = "Bluetooth Connectivity"; break;
                        case "Q": productName = "Advanced Bluetooth V 1.1"; break;
                        case "R": productName = "Advanced Bluetooth V 2.1+EDR"; break;
                        case "S": productName = "Advanced Bluetooth Ultra Low Power"; break;
                        default: productName = "Bluetooth"; break;
                    }
                    break;
                case "N7611B":
                    switch (functionality)
                    {
                        case "9": productName = "Broadcast Radio Connectivity"; break;
                        case "Q": productName = "Advanced FM stereo/RDS"; break;
                        case "R": productName = "Advanced DAB/DAB+/DMB"; break;
                        case "S": productName = "ETI support for DAB/DMB"; break;
                        default: productName = "Broadcast Radio"; break;
                    }
                    break;
                case "N7612B":
                    switch (functionality)
                    {
                        case "9": productName = "TD-SCDMA Connectivity"; break;
                        case "E": productName = "Basic TD-SCDMA"; break;
                        case "Q": productName = "Advanced TD-SCDMA"; break;
                        default: productName = "TD-SCDMA"; break;
                    }
                    break;
                case "N7615B":
                    switch (functionality)
                    {
                        case "9": productName = "802.16 OFDMA Connectivity"; break;
                        case "E": productName = "Basic 802.16 OFDMA"; break;
                        case "Q": productName = "Advanced 802.16 OFDMA"; break;
                        case "R": productName = "Advanced 802.16Rev2 OFDMA"; break;
                        default: productName = "802.16 OFDMA"; break;
                    }
                    break;
                case "N7617B":
                    switch (functionality)
                    {
                        case "9": productName = "802.11 WLAN Connectivity"; break;
                        case "E": productName = "Basic 802.11 a/b/g/j/p WLAN"; break;
                        case "F": productName = "Basic 802.11n WLAN"; break;
                        case "G": productName = "Basic 802.11ac WLAN"; break;
                        case "Q": productName = "Advanced 802.11 a/b/g/j/p WLAN"; break;
                        case "R": productName = "Advanced 802.11n WLAN"; break;
                        case "S": productName = "Update to 802.11n WLAN"; break;
                        case "T": productName = "Advanced 802.11ac WLAN"; break;
                        default: productName = "802.11 WLAN"; break;
                    }
                    break;
                case "N7620A":
                    // Two product ids ignore functionality and map straight to one name, but they
                    // still get the kind and duration words.
                    productName = "Pulse Building"; break;
                case "N7621B":
                    switch (functionality)
                    {
                        case "9": productName = "Multitone Distortion Connectivity"; break;
                        case "E": productName = "Enhanced Multitone"; break;
                        case "F": productName = "Noise Power Ratio (NPR)"; break;
                        default: productName = "Multitone Distortion"; break;
                    }
                    break;
                case "N7622A":
                    productName = "Signal Studio Toolkit"; break;
                case "N7623B":
                    switch (functionality)
                    {
                        case "9": productName = "Digital Video Connectivity"; break;
                        case "M": productName = "Advanced ISDB-Tmm, ISDB-T"; break;
                        case "N": productName = "Advanced ATSC-M/H"; break;
                        case "P": productName = "Advanced BER tools"; break;
                        case "Q": productName = "Advanced DVB-T/H/C/J.83 Annex A/C"; break;
                        case "R": productName = "Advanced ISDB-T"; break;
                        case "S": productName = "Advanced DTMB"; break;
                        case "U": productName = "Advanced ATSC"; break;
                        case "V": productName = "Advanced DVB-S"; break;
                        case "W": productName = "Advanced DVB-S2"; break;
                        case "X": productName = "Advanced J.83 Annex B, DOCSIS DS"; break;
                        case "Y": productName = "Advanced CMMB"; break;
                        case "Z": productName = "Advanced DVB-T2"; break;
                        default: productName = "Digital Video"; break;
                    }
                    break;
                case "N7624B":
                    switch (functionality)
                    {
                        case "9": productName = "LTE FDD Connectivity"; break;
                        case "H": productName = "Basic LTE FDD R9"; break;
                        case "J": productName = "Basic LTE-A FDD R10"; break;
                        case "S": productName = "Advanced LTE FDD R9"; break;
                        default: productName = "LTE FDD"; break;
                    }
                    break;
                case "N7625B":
                    switch (functionality)
                    {
                        case "9": productName = "LTE TDD Connectivity"; break;
                        case "E": productName = "Basic LTE TDD R9"; break;
                        case "J": productName = "Basic LTE-A TDD R10"; break;
                        case "Q": productName = "Advanced LTE TDD R9"; break;
                        default: productName = "LTE TDD"; break;
                    }
                    break;
                case "N7699A":
                    {
                        // For this id only functionality "D" is recognised. Because knownProduct
                        // is false, kind and duration are not appended.
                        knownProduct = false;
                        productName = "Signal Studio";
                        switch (functionality)
                        {
                            case "D": productName += ", Demo License"; break;
                            default: productName += ", Unknown"; break;
                        }
                    }
                    break;
                default:
                    {
                        knownProduct = false;
                        productName = "Signal Studio License";
                    }
                    break;
            }

            // For example, a known product with configuration "9TP" ends in ", Transportable,
            // Perpetual". An unrecognised character in either position adds ", Unknown" for that
            // position.
            if (knownProduct)
            {
                switch (licenseKind)
                {
                    case "F": productName += ", Fixed"; break;
                    case "T": productName += ", Transportable"; break;
                    default: productName += ", Unknown"; break;
                }
                switch (licenseDuration)
                {
                    case "P": productName += ", Perpetual"; break;
                    case "1": productName += ", 1 month"; break;
                    default: productName += ", Unknown"; break;
                }
            }

            return productName;
        }

        private bool ParseLicenseSpecIntoBooleanRpn(string licenseSpecifier, out string rpn)
        {
            // Collects the output in postfix order: '1' or '0' for each operand, and '&' or '|'
            // for operators.
            StringBuilder rpnBuilder = new StringBuilder();
            int i = 0;
            // Holds the text before the first '-' of the latest option that contained one. Options
            // that begin with '-' are prefixed with it.
            string demoModel = null;

            // Implement the Shunting Yard algorithm to translate infix notation into Reverse Polish Notation
            //
            // This implementation has been extended to recognize tilde (~) as a wild-card character akin
            // to questionmark (?) with the distinction that tilde instances are replaced with connectivity
            // character (9).  An option that begins with a dash (-) inherits the Model ID of the option
            // (the N76xxxx part) from a previous option.
            bool lastTokenWasOperand = true;
            // Sized to the specifier length. Each character pushes at most once, so the stack
            // cannot overflow; -1 in the top index means empty.
            char[] symbolsStack = new char[licenseSpecifier.Length];
            int symbolsStackTop = -1;

            rpn = null;

            for (; i < licenseSpecifier.Length; i++)
            {
                char ch = licenseSpecifier[i];

                // '(' is pushed without checking the operand flag. The matching ')' later pops
                // operators back down to it.
                if (ch == '(')
                {
                    symbolsStack[++symbolsStackTop] = ch;
                }
                else if (ch == ')')
                {
                    // Emits operators until the nearest '(' is reached, and then discards that
                    // '('.
                    while ((symbolsStackTop > -1) && (symbolsStack[symbolsStackTop] != '('))
                    {
                        rpnBuilder.Append(symbolsStack[symbolsStackTop--]);
                    }

                    if (-1 < symbolsStackTop)
                    {
                        symbolsStackTop--;
                    }
                    else
                    {
                        // ReportParseError always throws, so this branch and the other error
                        // branches end the parse with an exception.
                        ReportParseError("encountered ')' without matching '('", licenseSpecifier);
                        return false;
                    }
                }
                else if (ch == '&')
                {
                    // A binary operator is accepted only directly after an operand, so a leading
                    // operator or two operators in a row are reported.
                    if (lastTokenWasOperand == false)
                    {
                        // '&' pops only other '&' entries, while '|' below pops everything down to
                        // '(', including '&'. This gives '&' higher precedence than '|'. For
                        // example, with A valid, B not and C valid, "A|B&C" becomes "101&|", which
                        // evaluates as A|(B&C), which is true.
                        while ((-1 < symbolsStackTop) && (symbolsStack[symbolsStackTop] == '&'))
                        {
                            rpnBuilder.Append(symbolsStack[symbolsStackTop--]);
                        }

                        if (i < licenseSpecifier.Length)
                        {
                            symbolsStack[++symbolsStackTop] = ch;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        ReportParseError("encountered an unexpected '&'", licenseSpecifier);
                        return false;
                    }

                    lastTokenWasOperand = true;
                }
                else if (ch == '|')
                {
                    if (lastTokenWasOperand == false)
                    {
                        // Pops both '&' and '|', so '|' chains are evaluated left to right.
                        while ((-1 < symbolsStackTop) && (symbolsStack[symbolsStackTop] != '('))
                        {
                            rpnBuilder.Append(symbolsStack[symbolsStackTop--]);
                        }

                        if (i < licenseSpecifier.Length)
                        {
                            symbolsStack[++symbolsStackTop] = ch;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        ReportParseError("encountered unexpected '|'", licenseSpecifier);
                        return false;
                    }

                    lastTokenWasOperand = true;
                }
                else if (IsOptionChar(ch))
                {
                    // An operand that follows another operand, with at most parentheses between
                    // them, is rejected.
                    if (lastTokenWasOperand == false)
                    {
                        ReportParseError("encountered an unexpected operand", licenseSpecifier);
                        return false;
                    }

                    // A leading '~' becomes the connectivity character '9', the same as a '~'
                    // later in the option.
                    if (ch == '~')
                    {
                        ch = '9';
                    }

                    StringBuilder licenseOption = new StringBuilder(ch.ToString(), 10);
                    ++i;
                    // Consumes the rest of the option. At the first non-option character, i steps
                    // back one so the outer loop's increment lands on that character. At the end
                    // of the string, i equals Length and the outer loop stops.
                    while (i < licenseSpecifier.Length)
                    {
                        char nextCh = licenseSpecifier[i];
                        if (nextCh == '~')
                        {
                            licenseOption.Append('9');
                            ++i;
                            continue;
                        }

                        if (IsOptionChar(nextCh))
                        {
                            licenseOption.Append(nextCh);
                            ++i;
                            continue;
                        }

                        --i;
                        break;
                    }

                    if (ch == '-')
                    {
                        // For example, in "X1-??|-E??" the second option becomes "X1-E??" before
                        // it is checked.
                        licenseOption.Insert(0, demoModel);
                    }
                    else
                    {
                        // Takes the first '-' in the option.
                        int lastDashPos = licenseOption.ToString().IndexOf('-');
                        if (lastDashPos != -1)
                        {
                            demoModel = licenseOption.ToString().Substring(0, lastDashPos);
                        }
                    }

                    char operandToken;
                    // Each option is validated as soon as it is read, left to right. Every option
                    // therefore queries the proxy, even when the final result would not depend on
                    // it.
                    if (EvaluateLicenseOption(licenseOption.ToString()))
                    {
                        operandToken = '1';
                    }
                    else
                    {
                        operandToken = '0';
                    }
                    rpnBuilder.Append(operandToken);

                    lastTokenWasOperand = false;
                }
                else
                {
                    ReportParseError("encountered an unexpected character", licenseSpecifier);
                    return false;
                }
            }

            // A trailing operator such as "A|" leaves the flag true and is rejected. An empty
            // specifier skips this check and produces an empty RPN string.
            if ((licenseSpecifier.Length > 0) && lastTokenWasOperand)
            {
                ReportParseError("expected an operand", licenseSpecifier);
                return false;
            }

            // Remaining operators are emitted in stack order. Any '(' still on the stack means a
            // parenthesis was never closed.
            while (-1 < symbolsStackTop)
            {
                if (symbolsStack[symbolsStackTop] == '(')
                {
                    ReportParseError("encountered a mismatched '('", licenseSpecifier);
                    return false;
                }
                rpnBuilder.Append(symbolsStack[symbolsStackTop--]);
            }

            rpn = rpnBuilder.ToString();
            return true;
        }

        private static void ReportParseError(string parseError, string licenseSpecifier)
        {
            throw new Exception(string.Format("Waveform license checking encountered a parse error due to: {0}. License Specifier: {1}", parseError, licenseSpecifier));
        }

        private bool EvaluateLicenseOption(string optionName)
        {
            bool evaluatedTrue = false;
            if (optionName.Contains(SIGNAL_STUDIO_LICENSE_WILDCARD_SUFFIX))
            {
                // Run query on fixed option
                string fixedOption = optionName.Replace(SIGNAL_STUDIO_LICENSE_WILDCARD_SUFFIX, SIGNAL_STUDIO_LICENSE_FIXED_PERPETUAL_SUFFIX);
                // Besides checking both perpetual forms, the code replaces optionName with the
                // fixed form, so the fallback lookup below uses a name with no "??" in it.
                string transportableOption = optionName.Replace(SIGNAL_STUDIO_LICENSE_WILDCARD_SUFFIX, SIGNAL_STUDIO_LICENSE_TRANSPORTABLE_PERPETUAL_SUFFIX);
                evaluatedTrue = mLicenseProxy.Validate(fixedOption, "1.000") || mLicenseProxy.Validate(transportableOption, "1.000");
                optionName = fixedOption;
            }
            else if (optionName.Contains(SIGNAL_STUDIO_LICENSE_DEMO_SUFFIX))
            {
                // Only the "##" is replaced. The "-D" stays in the name that is validated.
                string demoOption = optionName.Replace(SIGNAL_STUDIO_LICENSE_DEMO_TIME_WILDCARD_SUFFIX, "24");
                evaluatedTrue = mLicenseProxy.Validate(demoOption, "1.000");
            }
            else
            {
                evaluatedTrue = mLicenseProxy.Validate(optionName, "1.000");
            }
            if (!evaluatedTrue)
            {
                // The fallback looks up entries for the possibly rewritten option name. Each
                // entry's name is tried with "FP" and then "TP" appended, stopping at the first
                // that validates. A null or empty list leaves the result false.
                List<YLicenseInfoEntry> entries = WaveformYLicenseInfo.GetInstance(this.mLicenseModelName).GetYLicenses(optionName, "1.000");
                if (entries != null && entries.Count > 0)
                {
                    foreach (YLicenseInfoEntry entry in entries)
                    {
                        string fixedOption = string.Format("{0}{1}", entry.Name, SIGNAL_STUDIO_LICENSE_FIXED_PERPETUAL_SUFFIX);
                        string transportableOption = string.Format("{0}{1}", entry.Name, SIGNAL_STUDIO_LICENSE_TRANSPORTABLE_PERPETUAL_SUFFIX);
                        evaluatedTrue = mLicenseProxy.Validate(fixedOption, "1.000") || mLicenseProxy.Validate(transportableOption, "1.000");
                        if (evaluatedTrue)
                            break;
                    }
                }
            }

            return evaluatedTrue;
        }

        private static bool IsOptionChar(char c)
        {
            // Valid operand characters are letters, digits, '#', '?', '-', '~' and '@'. Whitespace
            // falls to the unexpected-character error, so specifiers must not contain spaces.
            return char.IsLetterOrDigit(c) || (c == '#') || (c == '?') || (c == '-') || (c == '~') || (c == '@');
        }

        private static bool EvaluateRpnExpression(string rpn)
        {
            // An empty RPN string, which comes from an empty specifier, counts as satisfied.
            if (rpn.Length == 0)
            {
                return true;
            }

            int evaluationStackTop = -1;
            const int evaluationSize = 256;
            // The stack has a fixed depth of 256. Pushing beyond that returns false instead of
            // growing.
            bool[] evaluationStack = new bool[evaluationSize];

            for (int i = 0; i < rpn.Length; ++i)
            {
                char ch = rpn[i];
                if (ch == '0')
                {
                    if (evaluationStackTop == (evaluationSize - 1))
                    {
                        return false;
                    }

                    evaluationStack[++evaluationStackTop] = false;
                    continue;
                }

                if (ch == '1')
                {
                    if (evaluationStackTop == (evaluationSize - 1))
                    {
                        return false;
                    }

                    evaluationStack[++evaluationStackTop] = true;
                    continue;
                }

                if (ch == '&')
                {
                    // Each operator needs two values. It combines them into the lower slot and
                    // drops the top, and with fewer than two values it returns false.
                    if (evaluationStackTop < 1)
                    {
                        return false;
                    }

                    evaluationStack[evaluationStackTop - 1] &= evaluationStack[evaluationStackTop];
                    evaluationStackTop--;
                    continue;
                }

                if (ch == '|')
                {
                    if (evaluationStackTop < 1)
                    {
                        return false;
                    }

                    evaluationStack[evaluationStackTop - 1] |= evaluationStack[evaluationStackTop];
                    evaluationStackTop--;
                    continue;
                }

                // Any character other than '0', '1', '&' or '|' makes the whole expression false.
                return false;
            }

            // For parser output, exactly one value remains and it is the result. For example,
            // "101&|" ends with the stack holding only true.
            return (evaluationStack[evaluationStackTop]);
        }
    }
}
