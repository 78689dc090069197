// Stand-in for Agilent.SA.BackusDsp (the spectrum analyser's DSP vector library); FFTs and windows on MathNet.Numerics.
using System;
using System.Linq;
using MathNet.Numerics.IntegralTransforms;
using NComplex = System.Numerics.Complex;

namespace Agilent.SA.BackusDsp
{
    /// <summary>FFT windows.</summary>
    public enum WindowType { AgilentVsaUniform, AgilentVsaHanning, AgilentVsaHamming, AgilentVsaFlatTop, AgilentVsaGaussian }

    /// <summary>Averaging kinds; UserScale may be or-ed in.</summary>
    [Flags]
    public enum AverageType { None = 0, RmsMagnitude = 1, PeakMagnitude = 2, UserScale = 0x100 }

    /// <summary>DFT options.</summary>
    public enum DftControlType { None }

    /// <summary>FFT direction.</summary>
    public enum DirectionType { Forward, Inverse }

    /// <summary>
    /// A real or complex (interleaved re, im) vector over a caller's double[] or float[] buffer, worked on in place.
    /// Forward FFTs are scaled by 1/N, inverse ones are not.
    /// </summary>
    public class DspVector : IDisposable
    {
        #region Fields
        Array mData;
        bool mComplex;
        int mLength;
        #endregion

        /// <summary>An empty vector; see SetData.</summary>
        public DspVector() { }

        /// <summary>A vector over data holding length real or complex points.</summary>
        public DspVector(double[] data, bool isComplex, int length) { SetData(data, isComplex, length); }

        /// <summary>Points the vector at a buffer of length real or complex points.</summary>
        public void SetData(double[] data, bool isComplex, int length) { Set(data, isComplex, length); }

        /// <summary>Points the vector at a buffer of length real or complex points.</summary>
        public void SetData(float[] data, bool isComplex, int length) { Set(data, isComplex, length); }

        void Set(Array data, bool isComplex, int length) { mData = data; mComplex = isComplex; mLength = length; }

        /// <summary>The buffer (double[] or float[]).</summary>
        public Array Data { get { return mData; } }

        /// <summary>The x-axis spacing (frequency per bin).</summary>
        public double Delta { get; set; }

        #region Element access
        double Get(int i) { return mData is double[] d ? d[i] : ((float[])mData)[i]; }

        void Put(int i, double v)
        {
            if (mData is double[] d) d[i] = v; else ((float[])mData)[i] = (float)v;
        }

        NComplex[] ToComplex(int n)
        {
            var x = new NComplex[n];
            for (int i = 0; i < Math.Min(n, mLength); i++)
                x[i] = mComplex ? new NComplex(Get(2 * i), Get(2 * i + 1)) : new NComplex(Get(i), 0);
            return x;
        }

        void FromComplex(NComplex[] x)
        {
            if (mData.Length < 2 * x.Length)
            {
                Array bigger = Array.CreateInstance(mData.GetType().GetElementType(), 2 * x.Length);
                Array.Copy(mData, bigger, mData.Length);
                mData = bigger;
            }
            for (int i = 0; i < x.Length; i++) { Put(2 * i, x[i].Real); Put(2 * i + 1, x[i].Imaginary); }
            mComplex = true;
            mLength = x.Length;
        }
        #endregion

        #region Operations
        /// <summary>
        /// Makes the full spectrum of a real signal from its half (points 0..N/2): X[N-k] = conj(X[k]), N = 2*(length-1), or
        /// 2*(length-1)+1 when odd.
        /// </summary>
        public void Inplace_Reconstruct(bool odd)
        {
            int h = mLength, n = 2 * (h - 1) + (odd ? 1 : 0);
            var x = ToComplex(h);
            var full = new NComplex[n];
            for (int k = 0; k < n; k++) full[k] = k < h ? x[k] : NComplex.Conjugate(x[n - k]);
            FromComplex(full);
        }

        /// <summary>FFT in place (a real vector is taken as complex with zero imaginary part).</summary>
        public void Inplace_FFT(DirectionType direction)
        {
            var x = ToComplex(mLength);
            if (direction == DirectionType.Forward) Fourier.Forward(x, FourierOptions.NoScaling);
            else Fourier.Inverse(x, FourierOptions.NoScaling);
            if (direction == DirectionType.Forward) for (int i = 0; i < x.Length; i++) x[i] /= x.Length;
            FromComplex(x);
        }

        /// <summary>Keeps the real parts: the vector becomes real with the same number of points.</summary>
        public void Inplace_Real()
        {
            if (!mComplex) return;
            for (int i = 0; i < mLength; i++) Put(i, Get(2 * i));
            mComplex = false;
        }

        /// <summary>Multiplies every element by scale.</summary>
        public void Inplace_Scale(double scale)
        {
            for (int i = 0; i < (mComplex ? 2 : 1) * mLength; i++) Put(i, Get(i) * scale);
        }

        /// <summary>
        /// Windowed FFT of the first timeLength points of time, zero-padded to this vector's length, into this vector as a
        /// complex spectrum with DC in the centre. The window covers the fraction windowFraction of the FFT length; the result
        /// is normalised to the window's sum so that a tone of amplitude A reads A.
        /// </summary>
        public void HighLevel_FFT(DspVector time, int timeLength, double windowFraction, WindowType window, DftControlType control)
        {
            int n = mLength;
            int span = Math.Min(timeLength, (int)Math.Round(windowFraction * n));
            double[] w = WindowShape(window, span);
            double sum = w.Sum();
            var t = time.ToComplex(timeLength);
            var x = new NComplex[n];
            for (int i = 0; i < span; i++) x[i] = t[i] * w[i] / sum;
            Fourier.Forward(x, FourierOptions.NoScaling);
            var shifted = new NComplex[n];
            for (int k = 0; k < n; k++) shifted[(k + n / 2) % n] = x[k];
            FromComplex(shifted);
        }

        /// <summary>
        /// Averages the squared magnitudes of spectrum into this real vector; count is the number of spectra already
        /// averaged (0 starts afresh). With UserScale and a non-zero scale the result is multiplied by scale. The points
        /// first..last (last -1: to the end) are averaged.
        /// </summary>
        public void HighLevel_Average(DspVector spectrum, DspVector previous, AverageType type, int count, int first, int last, double scale)
        {
            int end = last < 0 ? mLength - 1 : last;
            AverageType kind = type & ~AverageType.UserScale;
            double factor = (type & AverageType.UserScale) != 0 && scale != 0 ? scale : 1.0;
            for (int i = first; i <= end; i++)
            {
                double re = spectrum.Get(2 * i), im = spectrum.Get(2 * i + 1);
                double p = (re * re + im * im) * factor, old = count == 0 ? p : Get(i);
                Put(i, kind == AverageType.PeakMagnitude ? Math.Max(old, p)
                    : kind == AverageType.RmsMagnitude ? (old * count + p) / (count + 1) : p);
            }
            mComplex = false;
        }

        /// <summary>Equivalent noise bandwidth of a window of n points, in bins: n*sum(w^2)/sum(w)^2.</summary>
        public static double Misc_WindowEnbw(WindowType window, int n)
        {
            double[] w = WindowShape(window, n);
            double s = w.Sum();
            return n * w.Sum(x => x * x) / (s * s);
        }

        static double[] WindowShape(WindowType window, int n)
        {
            if (n <= 1) return Enumerable.Repeat(1.0, n).ToArray();
            switch (window)
            {
                case WindowType.AgilentVsaHanning: return MathNet.Numerics.Window.HannPeriodic(n);
                case WindowType.AgilentVsaHamming: return MathNet.Numerics.Window.HammingPeriodic(n);
                case WindowType.AgilentVsaFlatTop: return MathNet.Numerics.Window.FlatTop(n);
                case WindowType.AgilentVsaGaussian: return MathNet.Numerics.Window.Gauss(n, 0.25);
                default: return Enumerable.Repeat(1.0, n).ToArray();
            }
        }
        #endregion

        /// <summary>Releases the buffer.</summary>
        public void Dispose() { mData = null; }
    }
}

