// Stand-in for Agilent.ModularInstruments.Core.DspLib.Dsp, DspToolbox and Optimizer (DSP helpers; FFTs, windows, fits on MathNet.Numerics).
using System;
using System.Linq;
using MathNet.Numerics;
using MathNet.Numerics.IntegralTransforms;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.Optimization;
using NComplex = System.Numerics.Complex;

namespace Agilent.ModularInstruments.Core.DspLib
{
    /// <summary>FFTs, windows, spectra, fits and standard filter responses.</summary>
    public static class Dsp
    {
        /// <summary>Window styles as named constants.</summary>
        public const int WIN_RECTANGULAR = 0, WIN_HANNING = 1, WIN_FLATTOP = 2, WIN_KAISER = 3, WIN_BLACKMAN = 4;

        /// <summary>Window styles.</summary>
        public enum WindowType { Flattop = WIN_FLATTOP }

        /// <summary>Standard filter responses.</summary>
        public enum FilterTypes { RaisedCosineFilterIq }

        #region FFT
        /// <summary>In-place FFT of the first n points: direction 1 forward (e^-j), -1 inverse (e^+j), neither scaled.</summary>
        public static void fft(Complex[] data, int n, int direction = 1)
        {
            var x = new NComplex[n];
            for (int i = 0; i < n; i++) x[i] = new NComplex(data[i].re, data[i].im);
            Transform(x, direction);
            for (int i = 0; i < n; i++) { data[i].re = x[i].Real; data[i].im = x[i].Imaginary; }
        }

        /// <summary>In-place FFT of n complex points stored as interleaved re, im pairs (see the Complex[] overload).</summary>
        public static void fft(double[] data, int n, int direction = 1)
        {
            var x = new NComplex[n];
            for (int i = 0; i < n; i++) x[i] = new NComplex(data[2 * i], data[2 * i + 1]);
            Transform(x, direction);
            for (int i = 0; i < n; i++) { data[2 * i] = x[i].Real; data[2 * i + 1] = x[i].Imaginary; }
        }

        internal static void Transform(NComplex[] x, int direction)
        {
            if (direction >= 0) Fourier.Forward(x, FourierOptions.NoScaling);
            else Fourier.Inverse(x, FourierOptions.NoScaling);
        }

        /// <summary>Power spectrum |X(k)|^2/(sum w)^2 of interleaved IQ data weighted by the window, in FFT order.</summary>
        public static double[] Spectrum(double[] iq, double[] window)
        {
            int n = iq.Length / 2;
            var x = new NComplex[n];
            double sum = 0;
            for (int i = 0; i < n; i++)
            {
                double w = window[(int)((long)i * window.Length / n)];
                sum += w;
                x[i] = new NComplex(iq[2 * i] * w, iq[2 * i + 1] * w);
            }
            Fourier.Forward(x, FourierOptions.NoScaling);
            return x.Select(c => c.Magnitude * c.Magnitude / (sum * sum)).ToArray();
        }

        /// <summary>Multiplies the interleaved spectrum points 0..n by exp(-j*pi*k*delay/n), a delay of delay samples on 2n points.</summary>
        public static void ApplyPhaseRamp(double[] resp, int n, double delay)
        {
            for (int k = 0; k <= n && 2 * k + 1 < resp.Length; k++)
            {
                double a = -Math.PI * k * delay / n, re = resp[2 * k], im = resp[2 * k + 1];
                resp[2 * k] = re * Math.Cos(a) - im * Math.Sin(a);
                resp[2 * k + 1] = re * Math.Sin(a) + im * Math.Cos(a);
            }
        }
        #endregion

        #region Windows
        /// <summary>A window of the given style and length, scaled by scale; param is the Kaiser beta (0: 6).</summary>
        public static double[] Window(long length, long style, double param = 0, double scale = 1.0)
        {
            return Shape((int)length, style, param).Select(w => w * scale).ToArray();
        }

        /// <summary>Fills dest[0..length) with a window of width taperLength centred at center, scaled by scale; zero elsewhere.</summary>
        public static void Window(double[] dest, long length, long style, double param, double scale, double taperLength, double center)
        {
            int width = Math.Max(1, (int)Math.Round(taperLength));
            double[] w = Shape(width, style, param);
            int start = (int)Math.Round(center - (width - 1) / 2.0);
            for (int i = 0; i < length; i++)
                dest[i] = i >= start && i - start < width ? w[i - start] * scale : 0.0;
        }

        internal static double[] Shape(int n, long style, double param)
        {
            if (n <= 1) return Enumerable.Repeat(1.0, n).ToArray();
            switch (style)
            {
                case WIN_RECTANGULAR: return Enumerable.Repeat(1.0, n).ToArray();
                case WIN_HANNING: return MathNet.Numerics.Window.Hann(n);
                case WIN_FLATTOP: return MathNet.Numerics.Window.FlatTop(n);
                case WIN_KAISER:
                    double beta = param > 0 ? param : 6.0;
                    return Enumerable.Range(0, n).Select(i => SpecialFunctions.BesselI0(beta * Math.Sqrt(1 - Math.Pow(2.0 * i / (n - 1) - 1, 2)))
                        / SpecialFunctions.BesselI0(beta)).ToArray();
                case WIN_BLACKMAN: return MathNet.Numerics.Window.Blackman(n);
            }
            throw new ArgumentException("Unknown window style " + style);
        }
        #endregion

        #region Fits and filters
        /// <summary>Least-squares polynomial (nTerms coefficients, ascending powers) through y[first..] at x = x0 + i*dx, optionally weighted.</summary>
        public static double[] PolyFit(double[] y, double x0, double dx, int nTerms, int first, double[] weights = null)
        {
            int n = y.Length - first;
            double[] x = Enumerable.Range(first, n).Select(i => x0 + i * dx).ToArray();
            double[] yy = y.Skip(first).ToArray();
            return weights == null ? Fit.Polynomial(x, yy, nTerms - 1)
                : Fit.PolynomialWeighted(x, yy, weights.Skip(first).Take(n).ToArray(), nTerms - 1);
        }

        /// <summary>Greatest common divisor.</summary>
        public static long Gcd(long a, long b) { return Euclid.GreatestCommonDivisor(a, b); }

        /// <summary>
        /// Magnitude response of a standard filter over length FFT bins in FFT order; for the raised cosine, nyquist is
        /// half the symbol rate in bins and alpha the roll-off.
        /// </summary>
        public static double[] FilterStdResponse(FilterTypes type, double nyquist, double alpha, int length)
        {
            var h = new double[length];
            double lo = nyquist * (1 - alpha), hi = nyquist * (1 + alpha);
            for (int k = 0; k < length; k++)
            {
                double f = Math.Abs(k < (length + 1) / 2 ? k : k - length);
                h[k] = f <= lo ? 1.0 : f >= hi ? 0.0 : 0.5 * (1 + Math.Cos(Math.PI * (f - lo) / (hi - lo)));
            }
            return h;
        }
        #endregion
    }

    /// <summary>Interpolation and minimum-phase helpers.</summary>
    public static class DspToolbox
    {
        /// <summary>Polynomial interpolation of the given degree at a fractional index, using samples within [minIndex, maxIndex].</summary>
        public static double Interpolate(double[] samples, double index, int minIndex, int maxIndex, int degree)
        {
            int start, d = Points(index, minIndex, maxIndex, degree, out start);
            if (d == 0) return samples[start];
            return MathNet.Numerics.Interpolate.Polynomial(Enumerable.Range(start, d + 1).Select(i => (double)i),
                samples.Skip(start).Take(d + 1)).Interpolate(index);
        }

        /// <summary>Polynomial interpolation of real and imaginary parts (see the double overload).</summary>
        public static Complex Interpolate(Complex[] samples, double index, int minIndex, int maxIndex, int degree)
        {
            return new Complex(Interpolate(samples.Select(c => c.re).ToArray(), index, minIndex, maxIndex, degree),
                Interpolate(samples.Select(c => c.im).ToArray(), index, minIndex, maxIndex, degree));
        }

        /// <summary>Polynomial interpolation over the whole array.</summary>
        public static double Interpolate(double[] samples, double index, int degree)
        {
            return Interpolate(samples, index, 0, samples.Length - 1, degree);
        }

        static int Points(double index, int minIndex, int maxIndex, int degree, out int start)
        {
            int d = Math.Max(0, Math.Min(degree, maxIndex - minIndex));
            start = (int)Math.Floor(index) - (d == 0 ? 0 : (d - 1) / 2);
            start = Math.Max(minIndex, Math.Min(start, maxIndex - d));
            return d;
        }

        /// <summary>
        /// A minimum-phase response from a table of magnitudes in dB: re is the dB value, im the phase in cycles
        /// (minus the Hilbert transform of the log magnitude, taken over the table mirrored to avoid edge steps).
        /// </summary>
        public static Complex[] Hilbert(double[] dB)
        {
            int n = dB.Length, m = 2 * n;
            var x = new NComplex[m];
            for (int i = 0; i < n; i++) x[i] = x[m - 1 - i] = dB[i] * Math.Log(10) / 20;
            Fourier.Forward(x, FourierOptions.NoScaling);
            for (int k = 1; k < m; k++)
                x[k] = k == n ? 0 : x[k] * (k < n ? -NComplex.ImaginaryOne : NComplex.ImaginaryOne);
            x[0] = 0;
            Fourier.Inverse(x, FourierOptions.NoScaling);
            var r = new Complex[n];
            for (int i = 0; i < n; i++) r[i] = new Complex(dB[i], -x[i].Real / m / (2 * Math.PI));
            return r;
        }
    }

    /// <summary>Multidimensional minimiser.</summary>
    public static class Optimizer
    {
        /// <summary>A cost to minimise over v, with the caller's arguments.</summary>
        public delegate double Cost(double[] v, object args);

        /// <summary>
        /// Minimises cost over v (Nelder-Mead simplex from v, initial steps of size step with random signs) until the
        /// cost changes by less than tolerance; v receives the best point. Returns the cost there.
        /// </summary>
        public static double Minimize(Cost cost, ref double[] v, object args, double step, Random rnd, double tolerance)
        {
            var f = ObjectiveFunction.Value(p => cost(p.ToArray(), args));
            var steps = Vector<double>.Build.Dense(v.Length, i => rnd.Next(2) == 0 ? step : -step);
            try
            {
                var result = NelderMeadSimplex.Minimum(f, Vector<double>.Build.DenseOfArray(v), steps, tolerance, 1000 * (v.Length + 1));
                v = result.MinimizingPoint.ToArray();
                return result.FunctionInfoAtMinimum.Value;
            }
            catch (MaximumIterationsException)
            {
                return cost(v, args);
            }
        }
    }
}
