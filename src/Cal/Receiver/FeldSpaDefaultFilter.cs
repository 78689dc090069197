/*
 * Builds the digitizer's capture correction filter from a target frequency response and writes it,
 * with a mark delay and scale mode, to the Feldspar registers. DefaultFeldsparFilter makes a
 * default target response of half the channel block size and passes it on.
 * WriteFeldsparCaptureFilter places the response in a double-length spectrum by IF orientation,
 * transforms it to time, splits it into coefficient sets A and B, and transforms each back. When
 * converting either set to integers flags possible overflow, SafeScaleAB scales both sets down and
 * returns the scale the registers then use.
 */
using System.Linq;
using Agilent.ModularInstruments.Core.DspLib;
using Agilent.ModularInstruments.M9214.MoonstoneAPI;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Digitizer;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.DownConverter;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
	internal class FeldSpaDefaultFilter
	{
		/// <summary>
		/// Used both as the target response delay and as the mark delay written to the register.
		/// </summary>
		internal static double Dealy = 512;

		internal static void DefaultFeldsparFilter(global::Agilent.MimeVia.ModuleDriver.TRxModule.Receiver.ReceiverModule receiver, TargetResponse response,
            bool NormalIfOrientation, bool arg)
		{
			int block = receiver.Digitizer.Channels[0].BlockSize/2;
			var defaultTargetResponse = response.CeateAndMakeDefaultTargetResponse(block, Dealy, 1);
            WriteFeldsparCaptureFilter(receiver, defaultTargetResponse, Dealy, NormalIfOrientation, arg);
		}

        internal static void WriteFeldsparCaptureFilter(global::Agilent.MimeVia.ModuleDriver.TRxModule.Receiver.ReceiverModule rcvr, Complex[] H,
            double delay, bool NormalIfOrientation, bool arg)
        {
            if(rcvr.IsSimulated)
                return;
            DownConverterSubModule dc = rcvr.DownConverter;
            DigitizerSubModule dig = rcvr.Digitizer;

            int numPoints = H.Length;
            int num = 2*numPoints;

            Complex[] targetARe = new Complex[num];
            Complex[] targetBRe = new Complex[num];
            Complex[] targetBc = new Complex[num];

            // When arg is false the orientation follows the sign of IfCenterFrequency; when it is
            // true NormalIfOrientation decides.
            bool isNormal;
            if (!arg)
            {
                isNormal = dig.IfCenterFrequency >= 0;
            }
            else
                isNormal = NormalIfOrientation;
            // Normal orientation puts H in the upper half of the 2N buffer. Otherwise the lower
            // half gets the conjugate of H at (N - i) mod N, so bin 0 takes H[0] and bin 1 takes
            // H[N-1].
            if (isNormal) 
            {
                for (int i = 0, B = numPoints; i < numPoints; i++, B++) {
                    
                    targetBc[B]  = H[i];
                }
            } 
            else
            {
                
                for (int i = 0, B = 0; i < numPoints; i++, B--) {
                    if (B < 0) {
                        B+=numPoints;
                    }
                    targetBc[i] = H[B].Conj();
                }
            }

            Dsp.fft(targetBc, num, -1);         //  do FFT to convert this into a time series response

            // Odd samples form A and even samples form B: A = (x_odd - j·x_even)/(2N) and B =
            // (x_odd + j·x_even)/(2N), e.g. recip is 0.125 for N = 4. Only the first N entries are
            // filled and the rest stay zero.
            double recip = 0.5/numPoints;
            for (int i = 0, A = 1, B = 0; i < numPoints; i++, A=A+2, B=B+2)
            {
                if (A >= num) {
                    A = A - num;
                }
                targetARe[i].re = recip*(targetBc[A].re + targetBc[B].im);
                targetARe[i].im = recip*(targetBc[A].im - targetBc[B].re);
                targetBRe[i].re = recip*(targetBc[A].re - targetBc[B].im);
                targetBRe[i].im = recip*(targetBc[A].im + targetBc[B].re);
            }

            Dsp.fft(targetARe, num, 1);         // do FFT to reconvert these back into the frequency domain.
            Dsp.fft(targetBRe, num, 1);

            int[] cfA = new int[2 * num]; 
            bool isAzeroReals;
            double gainA;

            Feldspar.ConvertFilterCoefToInt(targetARe, cfA, out isAzeroReals, out gainA);
            dig.Feldspar.Filter1ACoefficients = cfA;
            bool isBzeroReals;
            double gainB;
            Feldspar.ConvertFilterCoefToInt(targetBRe, cfA, out isBzeroReals, out gainB);
            dig.Feldspar.Filter1BCoefficients = cfA;
            // 0x200000 is what SafeScaleAB returns for a scale of 1, so any other value means the
            // coefficients were rescaled and the scale registers take that value.
            int reScaleAB = 0x200000;
            if (isAzeroReals || isBzeroReals)
            {
                // Potential overflow on output filter coefficients!
                // Don't panic! We're going to save this with a safe scale adjustment
                reScaleAB = SafeScaleAB(dc, System.Math.Max(gainA, gainB), targetARe, targetBRe);
                Feldspar.ConvertFilterCoefToInt(targetARe, cfA, out isAzeroReals);
                dig.Feldspar.Filter1ACoefficients = cfA;
                Feldspar.ConvertFilterCoefToInt(targetBRe, cfA, out isBzeroReals);
                dig.Feldspar.Filter1BCoefficients = cfA;
            }

            dig.Reg.FeldsparMarkDelayA.Field(FeldsparMarkDelayBF.InMarkDelay).Value = (int) System.Math.Round(delay);
            if (reScaleAB != 0x200000)
            {
                dig.RegFeldspar.ModeA.Field(ModeBF.Mult2Select).Value = 1;
                dig.RegFeldspar.ModeA.Field(ModeBF.ScaleMode).Value = 0;
                dig.RegFeldspar.ScaleA.I.Value = reScaleAB;
                dig.RegFeldspar.ScaleA.Q.Value = 0;
            }
            else
            {
                dig.RegFeldspar.ModeA.Field(ModeBF.Mult2Select).Value = 2;
            }
            dig.Feldspar.Apply();
        }



        /// <summary>
        /// scaleA is 2097151/(max·2^20), roughly 2/max, and is clamped near 0.25 with a warning
        /// once its reciprocal passes about 4. Both arrays are scaled in place, and the result is
        /// 2^21/scaleA. Example: max = 4 gives a scaleA just under 0.5 and a result just over
        /// 4194304.
        /// </summary>
        private static int SafeScaleAB(DownConverterSubModule dc, double max, Complex[] aCoef, Complex[] bCoef)
        {
            double scaleA = 2097151.0 / (max * 1048576.0);

            if (1 / scaleA > 3.999999523162842)
            {
                scaleA = 0.25000002980232594;  // No more than this!
                string err = $"Correction filter coefficients have been clipped ({1 / scaleA:f6}).";
                dc.ErrorLog.AddWarning(err);
            }

            for (int i = 0; i < aCoef.Length; i++)
            {
                aCoef[i] *= scaleA;
                bCoef[i] *= scaleA;
            }

            return (int)System.Math.Floor(1 / scaleA * 2097152);
        }


    }
}
