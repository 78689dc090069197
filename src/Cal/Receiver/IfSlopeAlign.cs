/*
 * Fits a polynomial to a receiver's IF frequency response, measured with a known reference signal
 * from the source. SourceCorrectionSetup and ReceiverCorrectionSetup turn the module corrections
 * off or on for the measurement and transform mArbSignal with Dsp.fft. DecimateSpec divides the
 * captured spectrum by mArbSignal bin by bin. Process narrows a spectrum with DecimateByBW and
 * returns the polynomial coefficients of its fit.
 */
using System;
using Agilent.MimeVia.ModuleDriver.TRxModule.Receiver;
using Agilent.MimeVia.ModuleDriver.TRxModule.Source;
using Agilent.ModularInstruments.Core.DspLib;
using Agilent.ModularInstruments;
using Agilent.CalTest.ModuleCommon.Properties;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Digitizer;
using Agilent.ModularInstruments.Core.Utility;
using Agilent.ModularInstruments.Core.Events;
using Agilent.ModularInstruments.Trigger;
using Agilent.ModularInstruments.Core.Settings;
using System.Diagnostics;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    /// <summary>
    /// IF power and phase curvefitting
    /// </summary>
    internal class IfSlopeAlign:IfSlopeBase
    {
        #region IfSlope

        private string mHeader = "Align";

        public override string Header
        {
            get
            {
                return mHeader;
            }
        }

        public IfSlopeAlign(SourceModule source, ReceiverModule receiver)
            : base(source, receiver)
        {
        }


        /// <summary>
        /// Evaluates the polynomial with coefficients slope[j] (ascending powers) at n points
        /// fstart + i*fstep; for example, slope {1,2}, fstart 0, fstep 1 and n 3 give {1,3,5}.
        /// </summary>
        private double[] ToSlope(double[] slope, double fstart, double fstep, int n)
        {
            double[] values = new double[n];
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = 0;
            }
            for (int i = 0; i < values.Length; i++)
            {
                for (int j = 0; j < slope.Length; j++)
                {
                    values[i] += slope[j] * Math.Pow((fstart + i * fstep), j);
                }
            }
            return values;
        }

        /// <summary>
        /// IF power and phase curvefitting
        /// </summary>
        /// <param name="A">Spectrum</param>
        /// <returns>Array of the polynomial coefficients of the frequency response</returns>
        internal override double[] Process(double[] A, IfOutputFilters filter)
        {
            double fstart, fstep;
            int n;
            // fstart, fstep and n describe the frequency grid of A1 and are used for both the fit
            // and the curve evaluation.
            double[] A1 = DecimateByBW(A, out fstart, out fstep, out n, filter);
            if (SaveMore)
            {
                slopeList.Add((double[])A1.Clone());
            }

            int terms;

            // The polynomial degree is read from FilterConfigure when that filter has an entry;
            // otherwise it is 2, giving three coefficients (a quadratic).
            if (FilterConfigure != null && FilterConfigure.ContainsKey(filter))
            {
                terms = FilterConfigure[filter].Terms;
            }
            else
            {
                terms = 2;
            }
            // PolyFit is asked for terms + 1 coefficients, one more than the degree.
            double[] slope = Dsp.PolyFit(A1, fstart, fstep, terms + 1, 0, null);

            // With SaveMore, slopeList gets the decimated data first and then the fitted curve on
            // the same grid.
            if (SaveMore)
            {
                slopeList.Add(ToSlope(slope, fstart, fstep, n));
            }

            if (Plot == 2  && exec != null)
            {
                exec.AddSeriesToGraphBox(ToSlope(slope, fstart, fstep, n));
            }
            return slope;
        }

        /// <summary>
        ///  This function aims to decimate the If spectrum
        /// </summary>
        internal override Complex[] DecimateSpec(Complex[] iq)
        {
            // Bins that the loop skips keep the default value, Complex zero.
            Complex[] temp = new Complex[mCaptureLength];
            double amp = Math.Sqrt(131072) / mCaptureLength;
            // Only bins 1, 5, 9, ... are filled, so one bin in every four is kept.
            for (int i = 1; i < mCaptureLength; i = i + 4)
            {
                // Dividing by the reference spectrum removes the stimulus and leaves the path
                // response, scaled by the fixed factor amp.
                temp[i] = amp * iq[i] / mArbSignal[i];
            }
            return temp;
        }

        internal override void SourceCorrectionSetup()
        {
            mSource.UseIfCorrection = false;
            mSource.UseResidualErrorCorrection = false;
            mSource.UseRfResponseCorrection = false;
            mSource.EnableCalFilter=true;
            mSource.UseIQMapCalOffsetCorrection = true;
            mSource.UseOnly1TapIqMapCal = false;
            mSource.BBG.EnableCCTrim = false;
            // DecimateSpec divides by mArbSignal bin by bin, using it after this call.
            Dsp.fft(mArbSignal, mCaptureLength, 1);
        }

        internal override void ReceiverCorrectionSetup()
        {
            // Each flag is set and then read back, because the setter can leave the old value in
            // place; if it does, an ArgumentException stops the alignment.
            mReceiver.UseIfSlopeCorrection = false;
            if (mReceiver.UseIfSlopeCorrection)
            {
                throw new ArgumentException("UseIfSlopeCorrection was locked");
            }
            mReceiver.UseAllCalFilterTaps = true;
            if (!mReceiver.UseAllCalFilterTaps)
            {
                throw new ArgumentException("UseAllCalFilterTaps was locked");
            }
            mReceiver.UseShiftIF = false;
            if (mReceiver.UseShiftIF)
            {
                throw new ArgumentException("UseShiftIF was locked");
            }
        }
        #endregion
    }
}
