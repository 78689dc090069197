using System;
using System.Globalization;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Modules.Cal.Receiver {
    /// <summary>
    /// Conversions of the FE gain state names used by the RF response alignment's driving data and tables.
    /// A state name is the gain in dB ("-44" ... "32"); a trailing '*' ("16*", "22*" ... "32*") marks the
    /// equivalent state, which reaches the same gain with another hardware setting.
    /// </summary>
    public static class RxFeGainStateUtil {
        /// <summary>
        /// The gain (dB) of the FE chain with both preamplifiers on and no attenuation.
        /// </summary>
        private const int MaxFeGain = 32;

        /// <summary>
        /// Converts a state name to its gain in dB.
        /// </summary>
        /// <param name="state">The state name, e.g. "-8" or "24*".</param>
        /// <param name="isEquivalentState">True when the name marks an equivalent state ('*').</param>
        /// <returns>The FE gain state in dB.</returns>
        public static int ToIntFeGainState(string state, out bool isEquivalentState) {
            if (state == null) {
                throw new ArgumentNullException("state");
            }
            // Spaces around the name and before the '*' are ignored, and all trailing '*' are
            // removed: " 24 * " gives 24 as an equivalent state.
            string name = state.Trim();
            isEquivalentState = name.EndsWith("*");
            if (isEquivalentState) {
                name = name.TrimEnd('*').Trim();
            }
            // Invariant culture makes sign and digits independent of the machine's locale. A name
            // that isn't an integer throws FormatException; one outside the int range throws
            // OverflowException.
            return int.Parse(name, NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Gets the hardware setting of an equivalent state, in the layout of the receiver's FE gain table
        /// (FeGainTable.csv): { RFIO Att7 (dB, negative), RFIO preamp Amp11 (0/1), downconverter AMP12 (0/1),
        /// downconverter ATT8 (dB, negative) }.
        /// An equivalent state reaches its gain with both preamplifiers on and the whole attenuation
        /// (32 dB - state) in the downconverter's ATT8, the RFIO's Att7 staying at 0 dB.
        /// </summary>
        /// <param name="state">The equivalent state name, e.g. "24*".</param>
        /// <returns>The four settings.</returns>
        public static int[] GetEquivalentFeGainTable(string state) {
            bool isEquivalentState;
            int gain = ToIntFeGainState(state, out isEquivalentState);
            if (!isEquivalentState) {
                throw new ArgumentException(string.Format("FE gain state {0} is not an equivalent state", state), "state");
            }
            // throws for a state that has no equivalent setting
            RfResponseUtility.FeGainStateToIndex(gain, true);
            // Example: "24*" gives { 0, 1, 1, -8 } and "32*" gives { 0, 1, 1, 0 }.
            return new int[] { 0, 1, 1, -(MaxFeGain - gain) };
        }
    }
}
