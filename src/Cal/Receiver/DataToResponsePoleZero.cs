/*
 * Models a receiver response as a spectrum shaped by differencing, an optional sinc correction and
 * a set of poles and zeros, whose free parameters travel as a flat vector. MakeVar reads the
 * current components into that vector. ProcessWithDefault writes a vector back into PoleOrZero and
 * scores how far it strays from PoleOrZeroDedault. Differ then applies the current PoleOrZero to a
 * spectrum. A component is a variable only when its default is neither 0 nor 1, and packing and
 * unpacking both walk poles then zeros, real before imaginary, so the two orders must stay
 * identical.
 */
using Agilent.ModularInstruments.Core.DspLib;
using System;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    internal class DataToResponsePoleZeroSep : DataToResponseBase
    {
        public DataToResponsePoleZeroSep(int blockSize) : base(blockSize) { }

        protected override Complex[] Differ(Complex[] data, bool sincFix)
        {
            var resp = new Complex[data.Length];
            Differentiate(PoleOrZero.Pole, PoleOrZero.Zero, data, resp, sincFix);
            return resp;
        }

        /// <summary>
        /// Unpacks v in MakeVar's order, so v needs at least GetVarCount entries. It returns, for
        /// each pole and zero whose default real part is not 1, the squared distance from the
        /// default divided by (1 - default re) squared. Example: a default pole of 0.9+0.1i moved
        /// to 0.91+0.1i gives 0.0001 / 0.01 = 0.01. Defaults with a real part of 1 are skipped,
        /// since fac would be zero.
        /// </summary>
        public override double ProcessWithDefault(double[] v)
        {
            double sum = 0;
            int count = 0;

            for (int i = 0; i < PoleOrZeroDedault.Pole.Length; i++)
            {
                PoleOrZero.Pole[i].re = PoleOrZeroDedault.Pole[i].re != 0 && PoleOrZeroDedault.Pole[i].re != 1 ? v[count++] : PoleOrZeroDedault.Pole[i].re; 
                PoleOrZero.Pole[i].im = PoleOrZeroDedault.Pole[i].im != 0 && PoleOrZeroDedault.Pole[i].im != 1 ? v[count++] : PoleOrZeroDedault.Pole[i].im;


                if (PoleOrZeroDedault.Pole[i].re != 1)
                {
                    double fac = 1 - PoleOrZeroDedault.Pole[i].re;
                    sum += (PoleOrZero.Pole[i] - PoleOrZeroDedault.Pole[i]).MagSqr() / (fac * fac);
                }
            }

            var zeroDef = PoleOrZeroDedault.Zero;
            var zeros = PoleOrZero.Zero;
            for (int i = 0; i < zeroDef.Length; i++)
            {


                zeros[i].re = zeroDef[i].re != 0 && zeroDef[i].re != 1 ? v[count++] : zeroDef[i].re; 
                zeros[i].im = zeroDef[i].im != 0 && zeroDef[i].im != 1 ? v[count++] : zeroDef[i].im;

                if (zeroDef[i].re != 1)
                {
                    double fac = 1 - zeroDef[i].re;
                    sum += (PoleOrZero.Zero[i] - zeroDef[i]).MagSqr() / (fac * fac);
                }
            }

            return sum;
        }

        protected override double[] MakeVar()
        {
            return MakeVar(PoleOrZero.Pole, PoleOrZero.Zero, PoleOrZeroDedault.Pole, PoleOrZeroDedault.Zero);
        }

        /// <summary>
        /// For each bin i from 1, z is e^(j·2πi/N). The method multiplies data[i] by (z - 1)/z,
        /// optionally by x/sin(x), divides by (z - p) for each pole and multiplies by (z - q) for
        /// each zero. Bin 0 is set to 0, where z is 1 and (z - 1) vanishes.
        /// </summary>
        private void Differentiate(Complex[] poles, Complex[] zeros, Complex[] data, Complex[] resp, bool sincFix)
        {

            int nPts = data.Length;
            double ph = 0;
            double w = 2 * Math.PI / nPts;
            Complex zm1 = 0;
            resp[0] = 0;
            for (int i = 1; i < nPts; i++)
            {


                ph += w;

                zm1.re = Math.Cos(ph);
                zm1.im = Math.Sin(ph);

                // Half the bin angle, folded so bins above N/2 use their distance from N; e.g. N =
                // 8 gives π/8 at i = 1 and π/4 at i = 6.
                double arg = (i < nPts / 2) ? ((i) * w / 2.0) : ((nPts - i) * w / 2.0);
                resp[i] = data[i] * (zm1 - 1.0) / zm1;
                if (sincFix)
                {
                    resp[i] *= arg / Math.Sin(arg);
                }
                for (int m = 0; m < poles.Length; m++)
                {

                    // A real pole gives one factor, a positive imaginary part gives the pole and
                    // its conjugate, and a negative one gives two real poles at re + im and re -
                    // im.
                    if (poles[m].im == 0)
                    { // lone pole
                        resp[i] /= (zm1 - poles[m]);

                    }
                    else if (poles[m].im > 0)
                    {
                        resp[i] /= (zm1 - poles[m]);
                        resp[i] /= (zm1 - poles[m].Conj());
                    }
                    else
                    {
                        resp[i] /= (zm1 - (poles[m].re + poles[m].im));
                        resp[i] /= (zm1 - (poles[m].re - poles[m].im));
                    }


                }
                // Zeros follow the same three cases as poles, multiplying instead of dividing.
                for (int m = 0; m < zeros.Length; m++)
                {
                    if (zeros[m].im == 0)
                    { // lone zero
                        resp[i] *= (zm1 - zeros[m]);

                    }
                    else if (zeros[m].im > 0)
                    {
                        resp[i] *= (zm1 - zeros[m]);
                        resp[i] *= (zm1 - zeros[m].Conj());
                    }
                    else
                    {
                        resp[i] *= (zm1 - (zeros[m].re + zeros[m].im));
                        resp[i] *= (zm1 - (zeros[m].re - zeros[m].im));
                    }
                }
            }
        }

        /// <summary>
        /// Gives the vector length; e.g. a default pole of 0.5+0.2i and a default zero of 1+0i give
        /// 2.
        /// </summary>
        private int GetVarCount(Complex[] poleDef, Complex[] zeroDef)
        {
            int count = 0;
            for (int i = 0; i < poleDef.Length; i++)
            {
                if (poleDef[i].re != 0 && poleDef[i].re != 1) count++;
                if (poleDef[i].im != 0 && poleDef[i].im != 1) count++;
            }

            for (int i = 0; i < zeroDef.Length; i++)
            {

                if (zeroDef[i].re != 0 && zeroDef[i].re != 1) count++;
                if (zeroDef[i].im != 0 && zeroDef[i].im != 1) count++;
            }

            return count;
        }

        private double[] MakeVar(Complex[] poles, Complex[] zeros, Complex[] poleDef, Complex[] zeroDef)
        {
            int count = GetVarCount(poleDef, zeroDef);
            return MakeVar(poles, zeros, poleDef, zeroDef, count);
        }

        private double[] MakeVar(Complex[] poles, Complex[] zeros, Complex[] poleDef, Complex[] zeroDef, int nvar)
        {
            double[] v = new double[nvar];
            int count = 0;
            for (int i = 0; i < poleDef.Length; i++)
            {
                if (poleDef[i].re != 0 && poleDef[i].re != 1) v[count++] = poles[i].re;
                if (poleDef[i].im != 0 && poleDef[i].im != 1) v[count++] = poles[i].im;
            }

            for (int i = 0; i < zeroDef.Length; i++)
            {
                if (zeroDef[i].re != 0 && zeroDef[i].re != 1) v[count++] = zeros[i].re;
                if (zeroDef[i].im != 0 && zeroDef[i].im != 1) v[count++] = zeros[i].im;
            }

            return v;
        }
    }
}
