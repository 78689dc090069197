// Stand-in for Agilent.ModularInstruments.Core.DspLib.Complex (the DSP library's complex number).
using System;

namespace Agilent.ModularInstruments.Core.DspLib
{
    /// <summary>A complex number with public real (re) and imaginary (im) parts.</summary>
    [Serializable]
    public struct Complex
    {
        /// <summary>How Log expresses the magnitude.</summary>
        public enum LogBase
        {
            /// <summary>20*log10 of the magnitude.</summary>
            dB,
            /// <summary>20*log10 of the magnitude (named by its factor).</summary>
            dB20,
            /// <summary>log2 of the magnitude.</summary>
            BASE_2
        }

        /// <summary>How Log expresses the angle.</summary>
        public enum LogAngle
        {
            /// <summary>Degrees.</summary>
            Degrees,
            /// <summary>Cycles (turns).</summary>
            Cycles,
            /// <summary>Degrees.</summary>
            ANGLE_DEG
        }

        /// <summary>Real part.</summary>
        public double re;
        /// <summary>Imaginary part.</summary>
        public double im;

        /// <summary>A complex number from its parts.</summary>
        public Complex(double re, double im) { this.re = re; this.im = im; }

        /// <summary>A real number.</summary>
        public Complex(double re) : this(re, 0.0) { }

        /// <summary>A copy of another complex number.</summary>
        public Complex(Complex c) : this(c.re, c.im) { }

        /// <summary>Magnitude.</summary>
        public double Mag() { return Math.Sqrt(re * re + im * im); }

        /// <summary>Squared magnitude.</summary>
        public double MagSqr() { return re * re + im * im; }

        /// <summary>Complex conjugate.</summary>
        public Complex Conj() { return new Complex(re, -im); }

        /// <summary>Log of the magnitude in re and the angle in im, in the given units.</summary>
        public Complex Log(LogBase logBase, LogAngle logAngle)
        {
            double mag = Mag();
            double l = logBase == LogBase.BASE_2 ? Math.Log(mag, 2.0) : 20.0 * Math.Log10(mag);
            double a = Math.Atan2(im, re);
            a = logAngle == LogAngle.Cycles ? a / (2.0 * Math.PI) : a * 180.0 / Math.PI;
            return new Complex(l, a);
        }

        /// <summary>A real number as a complex number.</summary>
        public static implicit operator Complex(double x) { return new Complex(x, 0.0); }

        public static Complex operator -(Complex a) { return new Complex(-a.re, -a.im); }
        public static Complex operator +(Complex a, Complex b) { return new Complex(a.re + b.re, a.im + b.im); }
        public static Complex operator -(Complex a, Complex b) { return new Complex(a.re - b.re, a.im - b.im); }
        public static Complex operator *(Complex a, Complex b) { return new Complex(a.re * b.re - a.im * b.im, a.re * b.im + a.im * b.re); }
        public static Complex operator /(Complex a, Complex b)
        {
            double d = b.re * b.re + b.im * b.im;
            return new Complex((a.re * b.re + a.im * b.im) / d, (a.im * b.re - a.re * b.im) / d);
        }
        public static bool operator ==(Complex a, Complex b) { return a.re == b.re && a.im == b.im; }
        public static bool operator !=(Complex a, Complex b) { return !(a == b); }

        /// <inheritdoc/>
        public override bool Equals(object obj) { return obj is Complex c && c == this; }
        /// <inheritdoc/>
        public override int GetHashCode() { return HashCode.Combine(re, im); }
        /// <inheritdoc/>
        public override string ToString() { return "(" + re + ", " + im + ")"; }
    }
}

