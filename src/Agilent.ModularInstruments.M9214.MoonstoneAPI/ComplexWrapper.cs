/*
 * ComplexWrapper reads and writes a flat double array as complex values, with element i's real
 * part at index 2i and its imaginary part at 2i+1, and writes go straight into the caller's array.
 * ComplexWrapperForReal presents a real array as read-only complex values whose imaginary part is
 * zero.
 */
using Agilent.ModularInstruments.Core.DspLib;

namespace Agilent.ModularInstruments.M9214.MoonstoneAPI {
    internal class ComplexWrapper {
        private double[] m_array;

        internal ComplexWrapper(double[] array) {
            m_array = array;
        }

        public Complex this[int index] {
            get {
                return new Complex(m_array[index * 2], m_array[index * 2 + 1]);
            }
            set {
                m_array[index * 2] = value.re;
                m_array[index * 2 + 1] = value.im;
            }
        }

        public int Length {
            get {
                // Integer division drops an odd trailing element, so a 7-element array gives
                // Length 3.
                return m_array.Length / 2;
            }
        }

    }

    internal class ComplexWrapperForReal {
        private double[] m_array;

        internal ComplexWrapperForReal(double[] array) {
            m_array = array;
        }

        public Complex this[int index] {
            get {
                return new Complex(m_array[index], 0.0);
            }
        }

        public int Length {
            get {
                return m_array.Length;
            }
        }
    }
}
