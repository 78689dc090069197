/*
 * Turns interleaved I/Q time data into spectra using the DSP vector library. It produces either a
 * complex spectrum from one windowed FFT record or a power spectrum averaged over several
 * overlapping records. Each compute call first re-applies the SpectrumSettings to derive record
 * length, FFT length and bin count, then checks the caller's buffers against them. It then grows
 * cached float or double work buffers as needed, reusing them between calls. Only the centred
 * NumberOfBins of each FFT are copied out, starting at StartBin. Static helpers convert magnitude
 * squared to dB, complex pairs to magnitude squared, and a window shape to its noise bandwidth.
 */
using System;
using System.Linq;
using Agilent.ModularInstruments.Receiver;
using Agilent.SA.BackusDsp;

#pragma warning disable 1591 // Ignore missing XML Docs

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Acquisition
{
    public class SpectrumProcessor
    {
        private readonly SpectrumSettings mSettings = new SpectrumSettings();

        /// <summary>
        /// Library vectors reused across calls for the time record, FFT output and running average.
        /// SetData rebinds them to the current buffers on each pass.
        /// </summary>
        readonly DspVector mDspTime = new DspVector();
        readonly DspVector mDspFft = new DspVector();
        readonly DspVector mDspAvg = new DspVector();

        public SpectrumSettings Settings { get { return mSettings; } }

        /// <summary>
        /// Time input is interleaved I/Q, so it needs two values per required sample. A complex
        /// spectrum needs two values per bin, and a power spectrum needs one.
        /// </summary>
        void CheckArraySizes(int iqTimeCount, int spectrumCount, bool spectrumIsComplex)
        {
            if (iqTimeCount < 2 * mSettings.AcquisitionRequirements.NumberOfSamples)
            {
                throw new Exception("iqTime.Count must be >= 2*AcquisitionRequirements.NumberOfSamples)");
            }
            if (spectrumIsComplex)
            {
                if (spectrumCount < 2 * mSettings.SpectrumInfo.NumberOfBins)
                {
                    throw new Exception("spectrum.Count must be >=  2*SpectrumInfo.NumberOfBins");
                }
            }
            else
            {
                if (spectrumCount < mSettings.SpectrumInfo.NumberOfBins)
                {
                    throw new Exception("spectrum.Count must be >= SpectrumInfo.NumberOfBins");
                }
            }
        }

        void AllocateArrays(bool isDouble, bool needAverage)
        {
            if (isDouble)
            {
                AllocateDoubleArrays(needAverage);
            }
            else
            {
                AllocateFloatArrays(needAverage);
            }
        }

        /// <summary>
        /// Work buffers cached between calls. The float and double sets are separate, and only the
        /// set matching the element type in use is allocated.
        /// </summary>
        private float[] mFloatTime;
        private double[] mDoubleTime;
        private float[] mFloatFft;
        private float[] mFloatAverage;
        private double[] mDoubleFft;
        private double[] mDoubleAverage;

        void AllocateFloatArrays(bool needAverage)
        {
            int fftsamples = mSettings.SpectrumInfo.NumberFftSamples;
            // Buffers only grow, so a later, smaller request reuses the larger array. This is why
            // the copies and SetData calls pass explicit lengths rather than array lengths.
            if (mFloatFft == null || mFloatFft.Length < fftsamples * 2)
            {
                // Two values per FFT point, for the interleaved complex result.
                mFloatFft = new float[fftsamples * 2];
            }
            if (needAverage)
            {
                if (mFloatAverage == null || mFloatAverage.Length < fftsamples)
                {
                    // The average holds one real value per FFT point.
                    mFloatAverage = new float[fftsamples];
                }
            }
            if (mFloatTime == null || mFloatTime.Length < mSettings.RecordLengthInSamples * 2)
            {
                mFloatTime = new float[mSettings.RecordLengthInSamples * 2];
            }
        }

        void AllocateDoubleArrays(bool needAverage)
        {
            int fftsamples = mSettings.SpectrumInfo.NumberFftSamples;
            if (mDoubleFft == null || mDoubleFft.Length < fftsamples * 2)
            {
                mDoubleFft = new double[fftsamples * 2];
            }
            if (needAverage)
            {
                if (mDoubleAverage == null || mDoubleAverage.Length < fftsamples)
                {
                    mDoubleAverage = new double[fftsamples];
                }
            }
            if (mDoubleTime == null || mDoubleTime.Length < mSettings.RecordLengthInSamples * 2)
            {
                mDoubleTime = new double[mSettings.RecordLengthInSamples * 2];
            }
        }

        const double INPUT_IMPEDENCE = 50;

        /// <summary>
        /// Index of the first bin kept, which centres NumberOfBins inside the FFT. For 2048 FFT
        /// points and 1638 bins it is (2048 − 1638) / 2 = 205.
        /// </summary>
        int StartBin { get { return (Settings.SpectrumInfo.NumberFftSamples - Settings.SpectrumInfo.NumberOfBins) / 2; } }

        public void PreCompute()
        {
            // Recomputes every derived value from the current settings, so changes made directly
            // on Settings take effect on the next compute call.
            mSettings.Apply();
        }

        /// <summary>
        /// Maps this module's window enum to the library's window type. An unlisted value throws.
        /// </summary>
        static WindowType ConvertWindow(FftWindowShapes winIn)
        {
            WindowType windOut;
            switch (winIn)
            {
                case FftWindowShapes.Hamming:
                    windOut = WindowType.AgilentVsaHamming;
                    break;
                case FftWindowShapes.Hanning:
                    windOut = WindowType.AgilentVsaHanning;
                    break;
                case FftWindowShapes.FlatTop:
                    windOut = WindowType.AgilentVsaFlatTop;
                    break;
                case FftWindowShapes.Gaussian:
                    windOut = WindowType.AgilentVsaGaussian;
                    break;
                case FftWindowShapes.Uniform:
                    windOut = WindowType.AgilentVsaUniform;
                    break;
                default:
                    throw new Exception("Unsupported window type: <" + winIn + ">");
            }
            return windOut;
        }

        /// <summary>
        /// Counted and duration variants map to the same library type. The difference between them
        /// lies only in how SpectrumSettings.Apply computes NumAverages.
        /// </summary>
        static AverageType ConvertAverage(AverageTypes avgIn)
        {
            AverageType avgOut;
            if (avgIn == AverageTypes.PeakCounted || avgIn == AverageTypes.PeakDuration)
            {
                avgOut = AverageType.PeakMagnitude;
            }
            else if (avgIn == AverageTypes.RmsCounted || avgIn == AverageTypes.RmsDuration)
            {
                avgOut = AverageType.RmsMagnitude;
            }
            else if (avgIn == AverageTypes.None)
            {
                avgOut = AverageType.None;
            }
            else
            {
                throw new Exception("Unsupported average type: <" + avgIn + ">");
            }
            return avgOut;
        }

        void ComputeComplexSpectrumG<T>(ArraySegment<T> iqTime, ArraySegment<T> spectrumOut)
        {
            // Runs before the size check, so the check uses sizes derived from the current
            // settings.
            PreCompute();
            CheckArraySizes(iqTime.Count, spectrumOut.Count, true);
            // Only double and float reach this method through the public overloads. Any type other
            // than double takes the float path.
            bool isDouble = typeof(T) == typeof(double);
            AllocateArrays(isDouble, false);
            mDspFft.Delta = mSettings.SpectrumInfo.DeltaFrequency;
            if (isDouble)
            {
                // Only the first record, RecordLengthInPoints values from the segment offset, is
                // transformed. The rest of the input is not read.
                Array.Copy(iqTime.Array, iqTime.Offset, mDoubleTime, 0, mSettings.RecordLengthInPoints);
                mDspTime.SetData(mDoubleTime, mSettings.IsTimeComplex, mSettings.RecordLengthInSamples);
                mDspFft.SetData(mDoubleFft, mSettings.IsTimeComplex, mSettings.SpectrumInfo.NumberFftSamples);
            }
            else
            {
                Array.Copy(iqTime.Array, iqTime.Offset, mFloatTime, 0, mSettings.RecordLengthInPoints);
                mDspTime.SetData(mFloatTime, mSettings.IsTimeComplex, mSettings.RecordLengthInSamples);
                mDspFft.SetData(mFloatFft, mSettings.IsTimeComplex, mSettings.SpectrumInfo.NumberFftSamples);
            }

            // Ratio of record length to FFT length, for example 1875 / 2048 ≈ 0.916, passed to the
            // FFT together with the record length.
            double window = mSettings.RecordLengthInSamples / (double)Settings.SpectrumInfo.NumberFftSamples;
            mDspFft.HighLevel_FFT(mDspTime, mSettings.RecordLengthInSamples, window, ConvertWindow(mSettings.FftWindowShape), DftControlType.None);

            // Halves each complex value. The power path scales by 0.25, the square of this factor.
            mDspFft.Inplace_Scale(0.5);


            if (isDouble)
            {
                // Copies 2 × NumberOfBins values, starting at the interleaved index of StartBin.
                Array.Copy(mDoubleFft, StartBin * 2, spectrumOut.Array, spectrumOut.Offset, 2 * mSettings.SpectrumInfo.NumberOfBins);
            }
            else
            {
                Array.Copy(mFloatFft, StartBin * 2, spectrumOut.Array, spectrumOut.Offset, 2 * mSettings.SpectrumInfo.NumberOfBins);
            }
        }

        void ComputePowerSpectrumG<T>(ArraySegment<T> iqTime, ArraySegment<T> spectrumOut)
        {
            PreCompute();
            CheckArraySizes(iqTime.Count, spectrumOut.Count, false);
            bool isDouble = typeof(T) == typeof(double);
            // Power spectra need the average buffer in addition to the time and FFT buffers.
            AllocateArrays(isDouble, true);
            if (isDouble)
            {
                mDspAvg.SetData(mDoubleAverage, false, mSettings.SpectrumInfo.NumberFftSamples);
            }
            else
            {
                mDspAvg.SetData(mFloatAverage, false, mSettings.SpectrumInfo.NumberFftSamples);
            }
            
            mDspFft.Delta = mSettings.SpectrumInfo.DeltaFrequency;
            mDspAvg.Delta = mSettings.SpectrumInfo.DeltaFrequency;

            // NumAverages records are each transformed and folded into mDspAvg, with i passed as
            // the iteration index.
            for (int i = 0; i < mSettings.NumAverages; ++i)
            {
                // Records advance by RecordLengthInSamples × (1 − overlap) complex samples,
                // doubled for the interleaved layout. With 1875 samples and 50 % overlap, record 1
                // starts 1875 values in.
                int startTime = (int)(iqTime.Offset + 2 * mSettings.RecordLengthInSamples * i * (1 - mSettings.OverlapPercentage / 100.0));
                if (startTime % 2 != 0)
                {
                    // Steps back one so the start index is even, matching the
                    // two-values-per-sample layout when the segment offset is even. For example,
                    // 1875 becomes 1874.
                    --startTime;
                }
                if (isDouble)
                {
                    Array.Copy(iqTime.Array, startTime, mDoubleTime, 0, mSettings.RecordLengthInPoints);
                    mDspTime.SetData(mDoubleTime, mSettings.IsTimeComplex, mSettings.RecordLengthInSamples);
                    mDspFft.SetData(mDoubleFft, mSettings.IsTimeComplex, mSettings.SpectrumInfo.NumberFftSamples);
                }
                else
                {
                    Array.Copy(iqTime.Array, startTime, mFloatTime, 0, mSettings.RecordLengthInPoints);
                    mDspTime.SetData(mFloatTime, mSettings.IsTimeComplex, mSettings.RecordLengthInSamples);
                    mDspFft.SetData(mFloatFft, mSettings.IsTimeComplex, mSettings.SpectrumInfo.NumberFftSamples);
                }

                double window = mSettings.RecordLengthInSamples / (double)Settings.SpectrumInfo.NumberFftSamples;
                mDspFft.HighLevel_FFT(mDspTime, mSettings.RecordLengthInSamples, window, ConvertWindow(mSettings.FftWindowShape), DftControlType.None);
                // The FFT vector is passed as both source arguments, and UserScale is or-ed onto
                // the mapped average type.
                mDspAvg.HighLevel_Average(mDspFft, mDspFft, ConvertAverage(mSettings.AverageType) | AverageType.UserScale, i, 0, -1, 0.0);
            }

            // Applied once to the averaged result, not to each record.
            mDspAvg.Inplace_Scale(0.25);

            if (isDouble)
            {
                // The power output has one real value per bin, so StartBin is used directly
                // without the factor of two.
                Array.Copy(mDoubleAverage, StartBin, spectrumOut.Array, spectrumOut.Offset, mSettings.SpectrumInfo.NumberOfBins);
            }
            else
            {
                Array.Copy(mFloatAverage, StartBin, spectrumOut.Array, spectrumOut.Offset, mSettings.SpectrumInfo.NumberOfBins);
            }
        }

        /// <summary>
        /// Convert a power (Magnitude squared) spectrum to dBm.
        /// </summary>
        /// <param name="powerSpectrum">FFT output.</param>
        /// <param name="dBm">Output Array of power levels in dBm.  Must be allocated before calling.</param>
        /// <param name="scaleFactor">1 ./ resolutionBandwidth</param>
        public static void ConvertMagSqToDBm(ArraySegment<float> powerSpectrum, ArraySegment<float> dBm, double scaleFactor)
        {
            if (dBm.Count != powerSpectrum.Count)
            {
                throw new Exception("powerSpectrum.Count must be equal to dBm.Count");
            }

            // scaleFactor is divided by 0.1, so a scale of 1 multiplies each power by 10 before
            // taking 10·log10. A power of 1e-3 then gives 10·log10(1e-2) = −20. A zero power gives
            // negative infinity from Math.Log10.
            float inverseResolutionBandwidthOverOmin = (float) (scaleFactor / 0.1);
            for (int n = powerSpectrum.Count, i = 0; i < n; ++i)
            {
                dBm.Array[dBm.Offset + i] = (float)(10f * Math.Log10(powerSpectrum.Array[powerSpectrum.Offset + i]* inverseResolutionBandwidthOverOmin));
            }
        }

        /// <summary>
        /// Convert a power (Magnitude squared) spectrum to dBm.
        /// </summary>
        /// <param name="powerSpectrum">FFT output.</param>
        /// <param name="dBm">Output Array of power levels in dBm.  Must be allocated before calling.</param>
        /// <param name="scaleFactor">1 ./ resolutionBandwidth</param>
        public static void ConvertMagSqToDBm(ArraySegment<double> powerSpectrum, ArraySegment<double> dBm, double scaleFactor)
        {
            if (dBm.Count != powerSpectrum.Count)
            {
                throw new Exception("powerSpectrum.Count must be equal to dBm.Count");
            }

            double inverseResolutionBandwidthOverOmin = scaleFactor / 0.1;
            // Each element is read before the same index is written, so powerSpectrum and dBm may
            // share one array, as SpectrumAcquisition does.
            for (int n = powerSpectrum.Count, i = 0; i < n; ++i)
            {
                dBm.Array[dBm.Offset + i] = 10 * Math.Log10(powerSpectrum.Array[powerSpectrum.Offset + i]* inverseResolutionBandwidthOverOmin);
            }

        }

        public static void ConvertComplexToMagSq(ArraySegment<float> complexIn, ArraySegment<float> magSquaredOut)
        {
            // The output needs one slot per interleaved pair. With an odd input count, the last
            // value is dropped.
            if (magSquaredOut.Count < complexIn.Count / 2)
            {
                throw new Exception("magSquaredOut.Count must be > complexIn.Count/2");
            }
            for (int n = complexIn.Count / 2, i = 0; i < n; ++i)
            {
                float real = complexIn.Array[complexIn.Offset + i * 2 + 1];
                float imag = complexIn.Array[complexIn.Offset + i * 2];
                // Sum of the squares of the two values in the pair.
                magSquaredOut.Array[magSquaredOut.Offset + i] = real * real + imag * imag;
            }
        }

        public static void ConvertComplexToMagSq(ArraySegment<double> complexIn, ArraySegment<double> magSquaredOut)
        {
            if (magSquaredOut.Count < complexIn.Count / 2)
            {
                throw new Exception("magSquaredOut.Count must be > complexIn.Count/2");
            }
            for (int n = complexIn.Count / 2, i = 0; i < n; ++i)
            {
                double real = complexIn.Array[complexIn.Offset + i * 2 + 1];
                double imag = complexIn.Array[complexIn.Offset + i * 2];
                magSquaredOut.Array[magSquaredOut.Offset + i] = real * real + imag * imag;
            }
        }


        /// <summary>
        /// Array overloads wrap the whole array as a segment. ArraySegment throws on a null array.
        /// </summary>
        public void ComputePowerSpectrum(double[] iqTime, double[] spectrumOut)
        {
            ComputePowerSpectrumG(new ArraySegment<double>(iqTime), new ArraySegment<double>(spectrumOut));
        }

        public void ComputePowerSpectrum(float[] iqTime, float[] spectrumOut)
        {
            ComputePowerSpectrumG(new ArraySegment<float>(iqTime), new ArraySegment<float>(spectrumOut));
        }

        public void ComputePowerSpectrum(ArraySegment<double> iqTime, ArraySegment<double> spectrumOut)
        {
            ComputePowerSpectrumG(iqTime, spectrumOut);
        }

        public void ComputePowerSpectrum(ArraySegment<float> iqTime, ArraySegment<float> spectrumOut)
        {
            ComputePowerSpectrumG(iqTime, spectrumOut);
        }

        public void ComputeComplexSpectrum(ArraySegment<float> iqTime, ArraySegment<float> spectrumOut)
        {
            ComputeComplexSpectrumG(iqTime, spectrumOut);
        }

        public void ComputeComplexSpectrum(ArraySegment<double> iqTime, ArraySegment<double> spectrumOut)
        {
            ComputeComplexSpectrumG(iqTime, spectrumOut);
        }

        public void ComputeComplexSpectrum(double[] iqTime, double[] spectrumOut)
        {
            ComputeComplexSpectrumG(new ArraySegment<double>(iqTime), new ArraySegment<double>(spectrumOut));
        }

        public void ComputeComplexSpectrum(float[] iqTime, float[] spectrumOut)
        {
            ComputeComplexSpectrumG(new ArraySegment<float>(iqTime), new ArraySegment<float>(spectrumOut));
        }

        public static double EquivalentNoiseBandwidth(FftWindowShapes window)
        {
            // ENBW is taken for a fixed 2048-point window, whatever FFT length is actually used.
            return DspVector.Misc_WindowEnbw(ConvertWindow(window), 2048);
        }
    }
}
