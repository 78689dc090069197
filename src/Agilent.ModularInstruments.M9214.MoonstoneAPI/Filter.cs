using System;
using System.Reflection;
using Agilent.ModularInstruments.Core.DspLib;

namespace Agilent.ModularInstruments.M9214.MoonstoneAPI {
    // Classes for waveform generation
    /// <summary>
    ///    The Filter class is used to set up the interpoltor filter for real and complex arbs.  According to the various
    ///    properties for creating the shape, the <see cref="GenerateCoefficients"/> method is called internally to split the information.
    /// </summary>
    [Obfuscation(ApplyToMembers = false, Exclude = true)]
    public class Filter: ICloneable {

        #region "Constants and Fields"
        /// <summary>  Largest array Size, 1024. </summary>
        public const int MaxLength = 1024;
        internal int m_OverSample;
        internal int m_RepeatCount;
        internal const int CoefToIntFactor = 1048576;
        private const int MaxTaps = 4096;
        public int[] m_A;    // the symmetrical coefficients used in the calculation
        public int[] m_B;    // the divisor coefficients
        // Instance fields
        private double m_Alpha;
        private double m_Bandwidth;
        private double m_Delay;
        private int m_TapCount;
        private FilterShapes m_Shape;
        private FFTShapes m_FftShape;
        private FilterModes m_Mode;
        private double m_Scale;
        private object customCoefA = null;
        private object customCoefB = null;
        private CoefficientTypes coefficientType = CoefficientTypes.Time;
        private double[] m_Resp;    // the filter response for all shapes except Feldspar and Custom
        internal bool m_NeedApply = true;    // configuration has changed not been applied to the instrument
        #endregion

        #region "Constructors"
        /// <summary>Initialize an instance of the Filter class.</summary>
        public Filter() {
            m_A = new int[MaxTaps];
            m_B = new int[MaxTaps];
            // Reset must run before m_Resp is sized, because that size depends on m_TapCount (256
            // taps gives 1024 doubles).
            Reset();
            m_Resp = new double[4 * m_TapCount];
        }
        #endregion

        #region "Properties"
        /// <summary>Gets or sets the Alpha parameter for the raised cosine filter.</summary>
        /// <value>The <see cref="Alpha"/> property gets or sets the Alpha parameter for the raised cosine filter. </value>
        public double Alpha {
            get {
                return m_Alpha;
            }
            set {
                // Comparing against the absolute value means setting -0.2 when Alpha is 0.2 does
                // not mark the filter for reapply.
                if (Math.Abs(value) != m_Alpha) {
                    m_Alpha = Math.Abs(value);    // don't allow negative values
                    m_NeedApply = true;
                }
            }
        }
        /// <summary>Gets or sets the Bandwidth parameter for the standard RRC filter. </summary>
        /// <value>The <see cref="Bandwidth"/> property gets or sets the Bandwidth parameter for the standard RRC filter. </value>
        public double Bandwidth {
            get {
                return m_Bandwidth;
            }
            set {
                // Clamped to 0.0001..1.0: 2.0 is stored as 1.0 and 0 as 0.0001.
                value = Math.Min(Math.Max(value, 0.0001), 1.0);
                if (value != m_Bandwidth) {
                    m_Bandwidth = value;
                    m_NeedApply = true;
                }
            }
        }
        /// <summary>Gets or sets the delay parameter for the standard RRC filter.</summary>
        /// <value>The <see cref="Delay"/> property gets or sets the delay parameter for the standard RRC filter. </value>
        public double Delay {
            get {
                return m_Delay;
            }
            set {
                // Not clamped here. ResponseToCoefficientsReal later clamps m_Delay and stores the
                // result back.
                if (value != m_Delay) {
                    m_Delay = value;
                    m_NeedApply = true;
                }
            }
        }
        /// <summary>Gets or sets the value for filter shape.</summary>
        /// <value>The <see cref="Shape"/> property gets or sets the value for filter shape for a real arbitrary waveform generator.</value>
        public FilterShapes Shape {
            get {
                return m_Shape;
            }
            set {
                if (value != m_Shape) {
                    m_Shape = value;
                    m_NeedApply = true;
                }
            }
        }
        /// <summary>Sets flat response shapes for FFT properties.</summary>
        /// <value>The <see cref="FftShape"/> property sets the FFT shape for two FFT coefficient sets.</value>
        public FFTShapes FftShape {
            get {
                return m_FftShape;
            }
            set {
                if (value != m_FftShape) {
                    m_FftShape = value;
                    m_NeedApply = true;
                }
            }
        }
        /// <summary>Gets or sets the filter mode.</summary>
        /// <value>The <see cref="Mode"/> property gets or sets the mode of the filter.</value>
        public FilterModes Mode {
            get {
                // Only Custom reports the stored mode. GenerateCoefficients reads m_Mode directly,
                // so a stored Complex still adds the conjugate half for the standard shapes while
                // this getter reports Real.
                if (m_Shape == FilterShapes.Custom) {
                    return m_Mode;
                }
                return FilterModes.Real;
            }
            set {
                if (value != m_Mode) {
                    m_Mode = value;
                    m_NeedApply = true;
                }
            }
        }
        internal FilterShareModes ShareMode { get; set; }
        /// <summary>Sets the number of taps.</summary>
        /// <value>The <see cref="TapCount"/> property sets the number of TapCount.</value>
        public int TapCount {
            get {
                return m_TapCount;
            }
            set {
                // Rounds up to the next power of two and clamps to 2..1024: 0 or 1 gives 2, 300
                // gives 512, and anything above 512, even 5000, gives 1024.
                int i = 1;
                for (; i < 10; i++) {
                    if (value <= (1 << i)) {
                        break;
                    }
                }

                value = 1 << i;

                if (value != m_TapCount) {
                    m_TapCount = value;
                    m_NeedApply = true;
                }
            }
        }
        /// <summary>Sets the level of the waveform.</summary>
        /// <value>The <see cref="ScaleFactor"/> property sets the scale level of the waveform to be generated. The range is 0 to 1. </value>
        public double ScaleFactor {
            get {
                return m_Scale;
            }
            set {
                if (value != m_Scale) {
                    m_Scale = value;
                    m_NeedApply = true;
                }
            }
        }
        #endregion
        #region "Methods"
        /// <summary>Resets property values to power on state.</summary>
        /// <remarks>Use the <see cref="Reset"/> method to reset the property values to power on state.</remarks>
        public void Reset() {
            m_Alpha = 0.2;
            m_Bandwidth = 1.0;
            m_Shape = FilterShapes.None;
            m_FftShape = FFTShapes.FFTUniform;
            m_TapCount = 256;
            // TapCount must be set first. Integer division gives a default delay of 128.
            m_Delay = m_TapCount / 2;
            m_OverSample = 1;
            m_Mode = FilterModes.Real;
            m_Scale = 1.0;
            m_RepeatCount = 1;
            m_NeedApply = true;
        }
        /// <summary>Returns a copy of the filter.</summary>
        public object Clone() {
            // The arrays are copied so the clone can regenerate coefficients without changing this
            // instance's buffers.
            Filter obj = (Filter)MemberwiseClone();

            obj.m_A = (int[])m_A.Clone();
            obj.m_B = (int[])m_B.Clone();
            obj.m_Resp = (double[])m_Resp.Clone();
            obj.customCoefA = customCoefA == null ? null : ((Array)customCoefA).Clone();
            obj.customCoefB = customCoefB == null ? null : ((Array)customCoefB).Clone();

            return obj;
        }
        /// <summary>Copies the content of a source filter object to a destination filter object.</summary>
        /// <param name="src">The source object to be copied.</param>
        /// <param name="dst">The destination object to hold the copied contents.</param>
        public static void Copy(Filter src, Filter dst) {
            // Copies settings and custom coefficients only. dst keeps its own m_A, m_B and m_Resp
            // until they are regenerated.
            dst.m_OverSample = src.m_OverSample;
            dst.m_RepeatCount = src.m_RepeatCount;
            dst.m_NeedApply = src.m_NeedApply;
            dst.m_Alpha = src.m_Alpha;
            dst.m_Bandwidth = src.m_Bandwidth;
            dst.m_Delay = src.m_Delay;
            dst.m_TapCount = src.m_TapCount;
            dst.m_Shape = src.m_Shape;
            dst.m_FftShape = src.m_FftShape;
            dst.m_Scale = src.m_Scale;
            dst.m_Mode = src.m_Mode;
            dst.ShareMode = src.ShareMode;
            dst.coefficientType = src.coefficientType;
            dst.customCoefA = src.customCoefA == null ? null : ((Array)src.customCoefA).Clone();
            dst.customCoefB = src.customCoefB == null ? null : ((Array)src.customCoefB).Clone();
        }
        private void VectorDivideComplexReal(double[] a, int aIndex, double[] b, int bIndex, int Count) {

            for (int i = 0; i < Count; i++) {
                a[aIndex++] /= b[bIndex];
                a[aIndex++] /= b[bIndex++];
            }
        }
        private void VectorDivideComplexReal2(double[] a, int aIndex, double[] b, int bIndex, int Count) {
            // extends b by replication.  bIndex can range from 0 to 2 * Count / 2 - 1, only half of the range passed as Count parameter.
            int i = 0;
            // Runs Count/2+1 times going up, then walks back down without repeating the top entry.
            // For Count 8 the b offsets are 0,1,2,3,4,3,2,1.
            for (; i <= (Count / 2); i++) {
                a[aIndex++] /= b[bIndex];
                a[aIndex++] /= b[bIndex++];
            }
            bIndex--;
            for (; i < Count; i++) {
                a[aIndex++] /= b[--bIndex];
                a[aIndex++] /= b[bIndex];
            }
        }
        private void VectorMultiplyComplexReal(double[] a, int aIndex, double[] b, int bIndex, int Count) {

            for (int i = 0; i < Count; i++) {
                a[aIndex++] *= b[bIndex];
                a[aIndex++] *= b[bIndex++];
            }
        }
        private void VectorMultiplyComplexReal2(double[] a, int aIndex, double[] b, int bIndex, int Count) {
            // extends b by replication.  bIndex can range from 0 to 2 * Count / 2 - 1, only half of the range passed as Count parameter
            int i = 0;
            // Same mirrored b walk as VectorDivideComplexReal2: for Count 8 the offsets are
            // 0,1,2,3,4,3,2,1.
            for (; i <= Count / 2; i++) {
                a[aIndex++] *= b[bIndex];
                a[aIndex++] *= b[bIndex++];
            }
            bIndex--;
            for (; i < Count; i++) {
                a[aIndex++] *= b[--bIndex];
                a[aIndex++] *= b[bIndex];
            }
        }
        private double VectorSumAbsReal(double[] x, int n) {

            double Sum = 0.0;
            for (int i = 0; i < n; i++) {
                Sum += Math.Abs(x[i]);
            }
            return Sum;
        }
        private double VectorSumAbsComplex(double[] x, int n) {

            double Sum = 0.0;
            for (int i = 0; i < n; i++) {
                // x holds n interleaved I/Q pairs, so 2*n doubles are read.
                double I = x[i * 2];
                double Q = x[i * 2 + 1];

                Sum += Math.Sqrt(I * I + Q * Q);
            }
            return Sum;
        }
        private void ResponseToCoefficientsReal() {
            int i;
            double Scale = m_Scale;

            // The clamp is written back to m_Delay, so the Delay property reads the clamped value
            // afterwards.
            if (m_Delay < 0.0) {
                m_Delay = 0.0;
            }
            if (m_Delay >= m_TapCount) {
                m_Delay = m_TapCount - 1;
            }

            // Center the filter response, by adjusting its phase.
            Dsp.ApplyPhaseRamp(m_Resp, m_TapCount, m_Delay);

            // Flip the sign of the last sample if the delay  Is an odd number, such that our rep rates
            // are all multiples of 4 and an interpolation filter has a tap count that is a power of 2.
            int Sign = 1 - 2 * unchecked((int)Math.Round(m_Delay) & 1);
            // Index TapCount*2 is the real part of bin TapCount, the last of the TapCount+1
            // interleaved bins written by GenerateStandardFilterResponse.
            m_Resp[m_TapCount * 2] *= Sign;

            // Calculate the transform.
            Agilent.SA.BackusDsp.DspVector dsp = new Agilent.SA.BackusDsp.DspVector(m_Resp, true, m_TapCount + 1);
            try {
                dsp.Inplace_Reconstruct(false); // Make the spectrum symmetric about Fs/2
                dsp.Inplace_FFT(Agilent.SA.BackusDsp.DirectionType.Inverse);
                dsp.Inplace_Real();

                // Divides by the inverse transform length, e.g. 1/512 for 256 taps.
                // TimeRespToFeldsparCoefReal multiplies by fftSize again, so the net gain is
                // m_Scale, or 2*m_Scale in Alternating mode where fftSize doubles.
                Scale /= m_TapCount * 2;

                m_Resp = (double[])dsp.Data;
                Array.Clear(m_Resp, m_TapCount, m_TapCount);

                // Split if into two half band filters B1*z + B2*(1/z) 
                // Do symmetrical Feldspar format
                int FftSize = m_TapCount * 2;
                if (this.ShareMode == FilterShareModes.Alternating) {
                    Array.Clear(m_Resp, m_TapCount * 2, m_TapCount * 2);
                    // Runs from the top down so each sample is moved to index 2*i before that
                    // slot's old value is needed. Sample 0 stays put and the odd slots end up
                    // zero.
                    for (i = m_TapCount - 1; i > 0; i--) {
                        m_Resp[i * 2] = m_Resp[i];
                        m_Resp[i] = 0.0;
                    }
                    FftSize = m_TapCount * 4;
                }

                TimeRespToFeldsparCoefReal(dsp, FftSize, Scale);
            } finally {
                if (dsp != null) {
                    dsp.Dispose();
                }
            }
        }
        private void TimeRespToFeldsparCoefReal(Agilent.SA.BackusDsp.DspVector dspVector, int fftSize, double scale) {
            // Find FFT
            dspVector.Inplace_FFT(Agilent.SA.BackusDsp.DirectionType.Forward);
            scale *= fftSize;

            m_Resp = (double[])dspVector.Data;
            // Writes fftSize/2+1 complex bins as interleaved doubles, e.g. 514 entries for 256
            // taps.
            for (int i = 0; i < (fftSize + 2); i++) {
                m_Resp[i] *= scale;
                // Fixed point with 2^20 per unit: 1.0 becomes 1048576 and 0.5 becomes 524288.
                m_A[i] = (int)Math.Round(m_Resp[i] * CoefToIntFactor);
            }
        }
        private void TimeRespToFeldsparCoefComplex(int fftSize, double scale) {

            Dsp.fft(m_Resp, fftSize, 1);

            for (int i = 0; i < fftSize * 2; i++) {
                m_Resp[i] *= scale;
                m_A[i] = (int)Math.Round(m_Resp[i] * CoefToIntFactor);
            }
        }
        private void ConvertRealCoefToComplex() {
            // okay for FFT filters as they're even symmetric
            int Size = m_TapCount;
            if (this.ShareMode == FilterShareModes.Alternating) {
                Size *= 2;
            }

            // Mirrors the upper half as conjugates: for Size 256, bin 257 gets conj(bin 255) and
            // bin 511 gets conj(bin 1). Bins 0 and Size are left as they are.
            for (int i = 1; i < Size; i++) {
                int src = 2 * (Size - i);
                int dst = 2 * (Size + i);

                m_A[dst++] = m_A[src++];
                m_A[dst] = -m_A[src];
            }
        }
        /// <summary>Generates the FilterShapes object.</summary>
        /// <remarks>The filter shape is computed by supplying the filter response when creating a new FilterShapes object. 
        /// Use the <see cref="GenerateCoefficients"/> while obtaining the data waveform or power profile of the configured 
        /// arbitrary waveform.</remarks>
        public void GenerateCoefficients() {
            // None and the FFT shapes get all-zero coefficient arrays here. Shared reaches the
            // default case and throws.
            switch (m_Shape) {
                case FilterShapes.None:
                case FilterShapes.FFTUniform:
                case FilterShapes.FFTGaussTop:
                case FilterShapes.FFTFlatTop:
                case FilterShapes.FFTHanning:

                    Array.Clear(m_A, 0, m_A.Length);
                    Array.Clear(m_B, 0, m_B.Length);
                    break;
                case FilterShapes.RaisedCosine:
                case FilterShapes.RootCosine:
                case FilterShapes.Nyquist:
                case FilterShapes.RootNyquist:
                case FilterShapes.Gaussian:
                case FilterShapes.Rectangle:
                    // Must run first: ResponseToCoefficientsReal consumes m_Resp, and
                    // ConvertRealCoefToComplex works on the m_A it writes.
                    GenerateStandardFilterResponse();
                    ResponseToCoefficientsReal();
                    if (m_Mode == FilterModes.Complex) {
                        ConvertRealCoefToComplex();
                    }
                    break;
                case FilterShapes.Custom:
                    GenerateCustomCoefficients();
                    break;
                default:
                    throw new ApplicationException("Unimplemented FilterShape");
            }
        }
        private void GenerateCustomCoefficients() {
            // No case handles CoefficientTypes.Frequency, so for it m_A and m_B keep whatever they
            // held before.
            switch (coefficientType) {
                case CoefficientTypes.Time: {
                        double[] coef = (double[])this.customCoefA;
                        if (m_Mode == FilterModes.Real) {
                            // Used only to size the buffer for TapCount+1 complex points. Just the
                            // first 2*TapCount entries are cleared below.
                            int FftSize = (m_TapCount + 1) * 2;
                            int delayTaps;
                            if (m_Resp.Length < FftSize) {
                                m_Resp = new double[FftSize];
                            }
                            Array.Clear(m_Resp, 0, m_TapCount * 2);
                            if (coef == null) {  // delta function
                                // Truncates toward zero and clamps: a Delay of 3.7 puts the
                                // impulse at tap 3, a negative Delay at tap 0, and anything past
                                // the end at TapCount-1.
                                delayTaps = Math.Min(Math.Max(0, (int)this.Delay), m_TapCount - 1);
                                m_Resp[delayTaps] = 1.0;
                            }
                            else {
                                // Taps beyond TapCount are ignored, and a shorter array leaves the
                                // remaining taps zero.
                                Array.Copy(coef, m_Resp, Math.Min(m_TapCount, (int)coef.Length));
                            }
                            FftSize = 2 * m_TapCount;
                            using (Agilent.SA.BackusDsp.DspVector dspVector = new Agilent.SA.BackusDsp.DspVector(m_Resp, false, m_TapCount * 2)) {
                                this.TimeRespToFeldsparCoefReal(dspVector, FftSize, m_Scale);
                            }
                        }
                        else if (m_Mode == FilterModes.Complex) {
                            if (m_Resp.Length < m_TapCount * 4) {
                                m_Resp = new double[m_TapCount * 4];
                            }
                            else {
                                Array.Clear(m_Resp, 0, m_TapCount * 4);
                            }
                            if (coef == null) {  // delta function
                                int delayTaps = Math.Min(Math.Max(0, (int)this.Delay), m_TapCount - 1);
                                // The buffer is interleaved I/Q, so the impulse is the real part
                                // of tap delayTaps.
                                m_Resp[delayTaps * 2] = 1.0;
                            }
                            else {
                                // Custom taps are taken as interleaved I/Q, so at most TapCount
                                // complex taps are copied.
                                Array.Copy(coef, m_Resp, Math.Min(m_TapCount * 2, (int)coef.Length));
                            }
                            TimeRespToFeldsparCoefComplex(m_TapCount * 2, m_Scale);
                        }
                        else {
                            throw new ApplicationException("FilterModes General and DualReal are not implemented for Custom FilterShape.");
                        }
                        break;
                    }
                case CoefficientTypes.Feldspar: {
                        int[] aCoef = (int[])this.customCoefA;
                        int[] bCoef = (int[])this.customCoefB;
                        int j = 0;
                        if (aCoef != null) {
                            // Longer arrays are cut to the 4096 entries of m_A. A null array gives
                            // all zeros because j stays 0.
                            j = Math.Min((int)aCoef.Length, (int)m_A.Length);
                            Array.Copy(aCoef, m_A, j);
                        }
                        Array.Clear(m_A, j, m_A.Length - j);
                        j = 0;
                        if (bCoef != null) {
                            j = Math.Min((int)bCoef.Length, (int)m_B.Length);
                            Array.Copy(bCoef, m_B, j);
                        }
                        Array.Clear(m_B, j, m_B.Length - j);
                        break;
                    }
            }
        }
        /// <summary>Generates the <see cref="GenerateStandardFilterResponse"/> method. </summary>
        /// <remarks>The <see cref="GenerateStandardFilterResponse"/> is called by the internal <see cref="GenerateCoefficients"/> method.</remarks>
        public void GenerateStandardFilterResponse() {
            double[] NE1 = new double[] { 1.0, 1.45875529058, 0.543087184, 0.08816718498, 0.00390252806 };
            if (m_Resp.Length < ((m_TapCount + 1) * 2)) {
                m_Resp = new double[(m_TapCount + 1) * 2];
            }
            else {
                Array.Clear(m_Resp, 0, (m_TapCount + 1) * 2);
            }
            // Bin i sits at i*k of the band edge. With the defaults (oversample 1, bandwidth 1,
            // 256 taps) k is 1/256, so the edge is at bin 256; a bandwidth of 0.5 moves it to bin
            // 128. The Bandwidth clamp keeps the divisor non-zero.
            double k = m_OverSample / (m_Bandwidth * m_TapCount);
            switch (m_Shape) {
                case FilterShapes.Rectangle:

                    for (int i = 0; i <= m_TapCount; i++) {
                        // The transition is a fixed width of 0.03 rather than Alpha, so this shape
                        // does not depend on Alpha.
                        double t = (i * k - 1.0) / 0.03;

                        // 0.5*(1 - sin(pi/2*t)) falls from 1 at t = -1 through 0.5 at t = 0 to 0
                        // at t = 1, meeting the flat parts on both sides.
                        m_Resp[i * 2] = t < -1.0 ? 1.0 : (t > 1.0 ? 0.0 : 0.5 * (1 - Math.Sin(Math.PI / 2 * t)));
                    }
                    break;
                case FilterShapes.RaisedCosine:
                case FilterShapes.RootCosine:

                    for (int i = 0; i <= m_TapCount; i++) {
                        double t = (i * k - 1.0) / m_Alpha;

                        m_Resp[i * 2] = t < -1.0 ? 1.0 : (t > 1.0 ? 0.0 : 0.5 * (1 - Math.Sin(Math.PI / 2 * t)));
                    }
                    break;
                case FilterShapes.Nyquist:
                case FilterShapes.RootNyquist:

                    for (int i = 0; i <= m_TapCount; i++) {
                        double t = (i * k - 1.0) / m_Alpha;

                        if (t < -1.0) {
                            m_Resp[i * 2] = 1.0;
                        }
                        else if (t > 1.0) {
                            m_Resp[i * 2] = 0.0;
                        }
                        else {
                            double sum = 1.0 - t;

                            // NE1[0] is not used. The series adds four sine terms weighted by
                            // NE1[1..4].
                            for (int j = 1; j < 5; j++) {
                                sum -= NE1[j] * Math.Sin(j * Math.PI * t) / (j * Math.PI);
                            }
                            m_Resp[i * 2] = sum / 2.0;
                        }
                    }
                    break;
                case FilterShapes.Gaussian:

                    for (int i = 0; i <= m_TapCount; i++) {
                        double t = i * k;
                        // Equals 2^(-t*t/2), so the response is 1 at DC and about 0.707 at t = 1.
                        m_Resp[i * 2] = Math.Exp(-(t * t) * Math.Log(Math.Sqrt(2.0)));
                    }
                    break;
                default:

                    for (int i = 0; i <= m_TapCount; i++) {
                        m_Resp[i * 2] = 1.0;
                    }
                    break;
            }
            // take square root of response
            if (m_Shape == FilterShapes.RootCosine || m_Shape == FilterShapes.RootNyquist) {
                for (int i = 0; i <= m_TapCount; i++) {
                    int ix = i * 2;
                    if (m_Resp[ix] != 0.0 && m_Resp[ix] != 1.0) {   // these can cause errant negative numbers after SQRT() is applied
                        m_Resp[ix] = Math.Sqrt(Math.Abs(m_Resp[ix])); // Absolute value is taken here to avoid -0.0 values. -0.0 values will cause a mismatch showup between expected and measured result.
                    }
                }
            }
        }
        public void SetCustomFilterTaps(double[] taps) {
            double[] destArray = this.customCoefA as double[];
            CopyArray(taps, ref destArray);
            this.customCoefA = destArray;
            this.coefficientType = CoefficientTypes.Time;
            this.m_NeedApply = true;
        }
        private void CopyArray<T>(T[] src, ref T[] dest) {
            // An existing buffer is reused when it is large enough, with the tail zeroed. The
            // stored array can therefore be longer than the input. If customCoefA holds the other
            // element type, the "as" cast yields null and a new array is made.
            if (dest == null || dest.Length < src.Length) {
                dest = new T[src.Length];
            }
            Array.Copy(src, dest, src.Length);
            int numZeros = dest.Length - src.Length;
            if (numZeros > 0) {
                Array.Clear(dest, src.Length, numZeros);
            }
        }
        public void SetCustomFilterFeldsparCoefficients(int[] aCoef, int[] bCoef) {
            int[] destArray = this.customCoefA as int[];
            CopyArray(aCoef, ref destArray);
            this.customCoefA = destArray;
            destArray = this.customCoefB as int[];
            CopyArray(bCoef, ref destArray);
            this.customCoefB = destArray;
            this.coefficientType = CoefficientTypes.Feldspar;
            this.m_NeedApply = true;
        }
        internal void GetResponse(Complex[] response) {
            // In Real mode m_Resp holds TapCount+1 bins; the rest are rebuilt as response[i] =
            // conj(response[2*TapCount - i]), so for 256 taps response[300] = conj(response[212]).
            // In Complex mode all 2*TapCount bins come from m_Resp and the mirror loop does
            // nothing.
            int numRealPts = m_Mode == FilterModes.Real
                ? m_TapCount + 1
                : m_TapCount * 2;

            numRealPts = Math.Min(numRealPts, response.Length);
            for (int i = 0; i < numRealPts; i++) {
                int j = 2 * i;
                response[i].re = this.m_Resp[j];
                response[i].im = this.m_Resp[j + 1];
            }

            int numPts = 2 * m_TapCount;

            int count = Math.Min(response.Length, numPts);
            for (int i = numRealPts; i < count; i++) {
                int j = numPts - i;
                response[i] = response[j].Conj();
            }

        }
        internal static void ConvertToComplexResp(double[] coef, int nbins) {
            ComplexWrapper response = new ComplexWrapper(coef);

            // For nbins 8, bins 5, 6 and 7 become conj of bins 3, 2 and 1. Bins 0 and nbins/2 are
            // unchanged.
            int i1 = nbins / 2 + 1;
            int i2 = nbins / 2 - 1;
            for (int i = 1; i < (nbins / 2); i++) {
                response[i1++] = response[i2--].Conj();
            }
        }
        /// <summary>
        /// Starts at 2 and doubles at most nine times, so the result is always 2..1024: 0 gives 2,
        /// 1000 gives 1024, and 2000 also gives 1024.
        /// </summary>
        internal static int RoundUpToPower2(int value) {
            int roundedValue = 2;
            for (int i = 0; i < 9; i++) {
                if (value <= roundedValue) {
                    break;
                }
                else {
                    roundedValue <<= 1;
                }
            }
            return roundedValue;
        }
        /// <summary>
        /// Order matters: Shape is checked first, and later checks apply only to shapes that use
        /// them. Custom filters never compare equal, not even to themselves. ScaleFactor and Mode
        /// are never compared.
        /// </summary>
        internal static bool Equals(Filter f1, Filter f2) {

            if (f1.Shape != f2.Shape) {
                return false;
            }
            switch (f1.Shape) {
                case FilterShapes.None:
                case FilterShapes.Shared:
                    return true;
                default:
                    if (f1.TapCount != f2.TapCount) {
                        return false;
                    }
                    break;
            }
            switch (f1.Shape) {
                case FilterShapes.FFTFlatTop:
                case FilterShapes.FFTGaussTop:
                case FilterShapes.FFTUniform:
                    return true;
                case FilterShapes.Custom:
                    return false;
            }
            if (f1.Bandwidth != f2.Bandwidth) {
                return false;
            }
            if (f1.Delay != f2.Delay) {
                return false;
            }
            // Gaussian does not use Alpha, so it is skipped here.
            switch (f1.Shape) {
                case FilterShapes.Gaussian:
                    return true;
            }
            return (f1.Alpha == f2.Alpha);
        }


        #endregion


        #region "Type Definitions"
        /// <summary>The FilterShapes enumeration defines the filter shape for a real arbitrary waveform generator.</summary>
        public enum FilterShapes {
            /// <summary> No filtering, uses the micro interpolator coefficients directly.</summary>
            None = 0,
            /// <summary> Filter off: the same as None.</summary>
            Off = None,
            /// <summary> Raised Cosine RRC filter, using the computed response for Raised Cosine. </summary>
            RaisedCosine,
            /// <summary> Parameter used to set the square root of a Raised Cosine Filter.</summary>
            RootCosine,
            /// <summary> A property used to set the Nyquist response shape. </summary>
            Nyquist,
            /// <summary> The response shape for root Nyquist filter. </summary>
            RootNyquist,
            /// <summary>A property for setting the Gaussian Nyquist response.</summary>
            Gaussian,
            /// <summary> Sets the FFT filter coefficients to a flat passband with a transition band that has 20 Hz/20V cosine roll off. 
            /// This shape must be used if any of the M9710 downconverter ASIC's modes are used. </summary>
            FFTUniform,
            /// <summary> Sets the FFT filter coefficients to a Gaussian transition band with 20k:20 62% magnitude (2.6k: 20 Z),
            /// and a time mask depth of 150 dB. This shape must be used if any of the downconverter ASIC modes are used.</summary>
            FFTGaussTop,
            /// <summary> Sets the FFT filter coefficients to a flat passband with a 20 Hz/200V cosine roll off,
            /// and a time mask depth of 150 dB. This shape must be used if any of the downconverter ASIC modes are used.</summary>
            FFTFlatTop,
            /// <summary> Sets the FFT filter coefficients to a FFT_Hanning filter shape. This shape must be used 
            /// if any of the downconverter ASIC modes are used. </summary>
            FFTHanning,
            /// <summary> Enables one to download specific Filter Taps even for complex waveforms. Such a custom waveform is restricted to all data points being 
            /// purely real, and coefficients sets being complex. </summary>
            Custom,
            /// <summary> No filter in a alternating segment instrument if the share shape is set to FilterShapes.Shared.</summary>
            Shared,
            /// <summary> Property used to set square filter shape.</summary>
            Rectangle
        }
        /// <summary>The FilterModes enumeration defines the filter mode of the AWG.</summary>
        public enum FilterModes {
            /// <summary> Real filter mode, as opposed to complex. </summary>
            Real = 0,
            /// <summary>  Complex filter, as opposed to real. </summary>
            Complex,
            /// <summary> This option lets you specify different filters for the I and Q channels. It requires a M9710 with firmware version 8.20 and above. </summary>
            DualReal,
            /// <summary> This option lets you specify filter coefficients for the complex waveform. This allows you to implement a filter that does not have any 
            /// special symmetric structure with respect to DC. It requires a M9710 with firmware version 8.20 and above.</summary>
            General
        }
        /// <summary> The FFTShapes enumeration lists the FFT response shapes.</summary>
        public enum FFTShapes {
            /// <summary> FFT flat top.</summary>
            FFTFlatTop = 0,
            /// <summary> FFT Gauss top.</summary>
            FFTGaussTop,
            /// <summary> FFT uniform.</summary>
            FFTUniform,
            /// <summary> FFT Hanning.</summary>
            FFTHanning
        }
        [Obfuscation(Exclude = true)]
        internal enum CalcCoeffFlags {
            FlagFrequency = 1 << 0,
            FlagDecimate = 1 << 1,
            FlagZeroBin256 = 1 << 2,
            FlagCenterTaps = 1 << 3,
            FlagFrequencyComplex = 1 << 4,
            /// <summary>
            /// Scale so that it's ok to add the responses from many harmonics together (for Rep 2,4,8 bin clock)
            /// This is the _opposite_ of the meaning of PowerScaleSafe in the ACP.
            /// </summary>
            FlagSafeScale = 1 << 5
        }
        private enum CoefficientTypes {
            Time, Frequency, Feldspar
        }
        private enum Domains {
            Time, Frequency
        }
        #endregion
    }

}
