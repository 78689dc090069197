/*
 * Groups three file configurations (data points, calculate state and frequency index) into one
 * alignment unit, and wraps an array of units with an indexer and a Length that tolerate missing
 * data.
 */
namespace Agilent.MimeVia.ModuleDriver.TRxModule.Modules.Cal.Receiver {
    public class RFResponseAlignmentConfigrationUnit {
        public RfResposneAlignmentFileConfigure DataPoint { get; set; }
        public RfResposneAlignmentFileConfigure CalCulateState { get; set; }
        public RfResposneAlignmentFileConfigure FrequencyIndex { get; set; }
    }
    public class RFResponseAlignmentConfigrationUnitCollection {
        private RFResponseAlignmentConfigrationUnit[] mUnits;

        public RFResponseAlignmentConfigrationUnit[] Units {
            get { return mUnits; }
            set { mUnits = value; }
        }

        /// <summary>
        /// An index past the end returns null rather than throwing. A negative index still throws
        /// IndexOutOfRangeException, and a null array throws NullReferenceException.
        /// </summary>
        internal RFResponseAlignmentConfigrationUnit this[int index] {
            get {
                if (index < mUnits.Length)
                    return mUnits[index];
                return null;
            }
        }

        /// <summary>
        /// A null argument leaves mUnits unset, so Length reports 0.
        /// </summary>
        internal RFResponseAlignmentConfigrationUnitCollection(RFResponseAlignmentConfigrationUnit[] units) {
            if (units != null) {
                mUnits = units;
            }
        }

        internal RFResponseAlignmentConfigrationUnitCollection() { }

        internal int Length {
            get {
                if (mUnits == null)
                    return 0;
                return mUnits.Length;
            }
        }
    }
}
