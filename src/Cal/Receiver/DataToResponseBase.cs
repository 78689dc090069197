/*
 * Turns a captured spectrum into a normalized response estimate through a model whose poles and
 * zeros are the variables of the cost optimization. DataToResponse has the subclass's Differ apply
 * the model. DataToResp then moves to the time domain, rotates the first half sample by sample and
 * transforms that half back, normalizing at a chosen bin. In the pole/zero subclass,
 * ProcessWithDefault must run before Differ and Var, because it rebuilds the arrays that both of
 * them read.
 */
using System;
using System.Collections.Generic;
using Agilent.ModularInstruments.Core.DspLib;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    internal abstract class DataToResponseBase : IDataToResponse
    {

        protected int mBlockSize;
        protected PoleZeroData mDefaultZeros;
        protected PoleZeroData mPoleZero;
        
        protected double[] mVar;

        protected abstract Complex[] Differ(Complex[] data, bool sincFix);

        public abstract double ProcessWithDefault(double[] data);

        protected abstract double[] MakeVar();



        public PoleZeroData PoleOrZero
        {
            get { return mPoleZero; }
            set
            {
                // A null assignment is ignored and the previous value stays.
                if(value!=null)
                    mPoleZero = value;
            }
        }
        public PoleZeroData PoleOrZeroDedault
        {
            get { return mDefaultZeros; }
            set
            {
                if (value != null)
                    mDefaultZeros = value;
            }
        }

        public double[] Var
        {
            get
            {
                // Rebuilt from the current model state on every read.
                mVar = this.MakeVar();
                return mVar;
            }
        }

        public DataToResponseBase(int blockSize)
        {
            // A non-positive blockSize leaves mBlockSize at 0.
            if(blockSize>0)
                mBlockSize = blockSize;
            
        }

        public Complex[] DataToResponse(Complex[] data, Complex dsgn, int normBin, bool sincFix)
        {
            Complex[] outp = new Complex[this.mBlockSize];
            this.DataToResp(data, outp, this.Differ(data, sincFix), dsgn, normBin);
            return outp;
        }

        protected void DataToResp(Complex[] data, Complex[] resp,
            Complex[] tmp, Complex dsgn, int normBin)
        {
            int Length = data.Length;
            Complex CorrMag = 1;

            Dsp.fft(tmp, Length, -1);

            // 使用CostNorm处的频点对 ：X(j*w)Y(j*w)* 中的两项分开。之所以这样做，是为了
            // 纠正来自最终系统的调制模式和解调模式之间很小的失融问题，在FFT的后期处理滤波中测量
            // calculate the freq response with the signal before preparation process and after the process.
            for (int i = 0; i < Length / 2; i++)
            {
                // Multiplies sample i by dsgn to the power i, so dsgn -1 gives signs +1, -1, +1,
                // and so on; only this first half feeds the next transform.
                tmp[i] *= CorrMag;
                CorrMag *= dsgn;
            }

            Dsp.fft(tmp, Length / 2);
            // Dividing by bin normBin makes resp[normBin] exactly 1; only the first Length/2
            // entries of resp are written and the rest stay zero.
            Complex Norm = 1 / tmp[normBin];
            for (int i = 0; i < Length / 2; i++)
                resp[i] = Norm * tmp[i];

        }
    }

    internal class DataToResponsePoleZeroCombin : DataToResponseBase
    {
        private Complex[] polezero;
        private Complex[] polezeroDefault;

        public DataToResponsePoleZeroCombin(int blockSize)
            : base(blockSize)
        {
            // Three poles, then three zeros, all real; the pole at exactly 1 is never varied,
            // because parts equal to 0 or 1 are held fixed.
            mDefaultZeros = new PoleZeroData()
            {
                Pole = new Complex[]{ 
                    new Complex(1, 0),
                    new Complex(0.98, 0),
                    new Complex(0.997, 0)},
                Zero = new Complex[]{
                    new Complex(0.9971, 0),
                    new Complex(0.8645, 0),
                    new Complex(0.8400, 0)}
            };
        }

        /// <summary>
        /// 计算优化量
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        public override double  ProcessWithDefault(double[] v)
        {
            // Both arrays are rebuilt from the current PoleZeroData on each call; PoleOrZero must
            // be set and must hold at least as many entries as the defaults.
            polezeroDefault = Comebine(PoleOrZeroDedault);

            polezero = Comebine(PoleOrZero);

            double ret = 0;
            int index = 0;
            for (int i = 0; i < polezeroDefault.Length; i++)
            {
                // A part whose default is exactly 0 or 1 keeps that default, and any other part
                // takes the next entry of v; with the constructor defaults that is five real
                // parts, v[0] to v[4], in pole-then-zero order.
                polezero[i].re = (polezeroDefault[i].re == 0 || polezeroDefault[i].re == 1) ? polezeroDefault[i].re : v[index++];
                polezero[i].im = (polezeroDefault[i].im == 0 || polezeroDefault[i].im == 1) ? polezeroDefault[i].im : v[index++];

                // The penalty grows with the distance from the default, scaled by the default's
                // distance from 1: moving the 0.98 pole to 0.99 adds (0.01/0.02)^2 = 0.25.
                if (polezeroDefault[i].re != 1)
                {
                    double scale = (1 - polezeroDefault[i].re);
                    ret += (polezero[i] - polezeroDefault[i]).MagSqr() / (scale * scale);
                }
            }
            return ret;
            
        }

        protected override Complex[] Differ(Complex[] data, bool sincFix)
        {
            Complex[] outp = new Complex[this.mBlockSize];
            this.Differentiate(polezero, data, outp, sincFix);
            // Writing the values back means PoleOrZero reflects the last vector evaluated.
            this.PoleOrZero = BackTo(polezero);
            return outp;
        }

        protected override double[] MakeVar()
        {
            // Uses the same 0-or-1 rule and the same order as ProcessWithDefault, so the vector
            // returned can be fed straight back in.
            return MakeVar(polezero, polezeroDefault);
        }


        /// <summary>
        /// 微分
        /// </summary>
        /// <param name="v"></param>
        /// <param name="data"></param>
        /// <param name="resp"></param>
        /// <param name="sincFix"></param>
        private void Differentiate(Complex[] v, Complex[] data, Complex[] resp, bool sincFix)
        {
            int Length = data.Length;
            double Arg = 0;
            // For each bin i ≥ 1, z = e^(j2πi/N), and (z-1)/z is a first difference. With sincFix,
            // freq is πi/N folded at the middle; N=8 and i=2 give π/4 and a factor of about 1.111.
            double Andle = 2 * Math.PI / Length;
            Complex rotater = 0;
            resp[0] = 0;
            for (int i = 1; i < Length; i++)
            {
                Arg += Andle;
                rotater.re = Math.Cos(Arg);
                rotater.im = Math.Sin(Arg);
                double freq = i < Length / 2 ? i * Andle / 2 : (Length - i) * Andle / 2;
                resp[i] = data[i] * ((rotater - 1) / rotater);
                if (sincFix)
                    resp[i] *= freq / Math.Sin(freq);
                //POLES and ZEROS
                for (int j = 0; j < v.Length; j++)
                {
                    // The first half of v holds poles, which divide; the second half holds zeros,
                    // which multiply.
                    if (j < v.Length / 2)
                        resp[i] /= (rotater - v[j]);
                    else
                        resp[i] *= (rotater - v[j]);
                }
            }
        }

        private double[] MakeVar(Complex[] compensator, Complex[] def)
        {
            int nVar = 0;
            for (int i = 0; i < def.Length; i++)
            {
                if (def[i].re != 0 && def[i].re != 1) nVar++;
                if (def[i].im != 0 && def[i].im != 1) nVar++;
            }

            double[] var = new double[nVar];
            int j = 0;
            for (int i = 0; i < def.Length; i++)
            {
                if (def[i].re != 0 && def[i].re != 1) var[j++] = compensator[i].re;
                if (def[i].im != 0 && def[i].im != 1) var[j++] = compensator[i].im;
            }

            return var;
        }

        private Complex[] Comebine(PoleZeroData data)
        {
            if (data != null)
            {
                Complex[] outp = new Complex[data.Pole.Length + data.Zero.Length];
                data.Pole.CopyTo(outp, 0);
                data.Zero.CopyTo(outp, data.Pole.Length);
                return outp;
            }
            else
                return null;
        }

        private PoleZeroData BackTo(Complex[] data)
        {
            // Splits the combined array back into equal pole and zero halves; with an odd count
            // the last entry is dropped, and fewer than two entries give null.
            if (data != null && data.Length > 1)
            {
                int halfperiod = data.Length / 2;
                PoleZeroData outp = new PoleZeroData();

                outp.Pole = new Complex[halfperiod];

                for (int i = 0; i < outp.Pole.Length; i++)
                {
                    outp.Pole[i] = data[i];
                }

                outp.Zero = new Complex[halfperiod];
                for (int i = 0; i < outp.Zero.Length; i++)
                {
                    outp.Zero[i] = data[i + halfperiod];
                }

                return outp;
            }
            return null;
        }
    }
}
