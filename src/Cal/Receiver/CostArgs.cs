/*
 * Estimates a receiver's frequency response from three captures (a mid capture plus up and down
 * captures offset by FreqShift) and turns it into a correction filter that maps that response onto
 * Target. The caller fills DataMid, DataUp, DataDown, Target and Inorm and assigns DataToResponse,
 * then calls ComputeRespone. That method optionally time-aligns the captures, transforms them in
 * place, blanks DC and even bins, runs Cost once or under Optimizer.Minimize, and finally divides
 * Target by the combined response. Cost writes the shared Resp buffer, EvmEst and, through
 * DataToResponse, the pole/zero state, so synthesis only sees the result of the last Cost call.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Agilent.ModularInstruments.Core.DspLib;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    /// <summary>
    /// This class define the procedure for compute the cost between the target and
    ///  the est-response.
    /// </summary>
    internal class CostArgs
    {
        /// <summary>
        /// Half-block response buffers; Cost fills Resp and RespErr in place, but replaces its
        /// local views of RespMid, RespUp and RespDown with fresh arrays from DataToResponse, so
        /// these three fields keep their initial contents.
        /// </summary>
        private Complex[] RespMid;
        private Complex[] RespUp;
        private Complex[] RespDown;
        private Complex[] Resp;
        private Complex[] RespErr;
        private Complex[] RespTmp;

        /// <summary>
        /// Per-bin weights of each capture in the combined response, built once in the constructor
        /// from the initial FreqShift; changing FreqShift later alters the phase rotation in Cost
        /// but not these weights.
        /// </summary>
        private double[] WgtMid;
        private double[] WgtUp;
        private double[] WgtDown;

        internal Complex[] DataMid;
        internal Complex[] DataUp;
        internal Complex[] DataDown;
        internal Complex[] Target;

        public double EvmEst;

        /// <summary>
        /// Bin at which Cost normalizes the combined response to 1; it also indexes the weight
        /// arrays, so it must be below half the block size.
        /// </summary>
        internal int Inorm;

        /// <summary>
        /// DC bin magnitude of the transformed mid capture divided by the block size, set by
        /// ComputeRespone before DC is blanked.
        /// </summary>
        internal double Feedthrough;

        internal double FreqShift;

        private double stiffness;
        private double dcCostWgt;

        private int mBlockSize;
        private int mHalfBlockSize;

        public IDataToResponse DataToResponse { get; set; }
        /// <summary>
        /// Write-only selector: Up or Down makes Cost use that capture alone, and any other value
        /// combines all three captures.
        /// </summary>
        public StepCalDataName OnlyData
        {
            set
            {
                switch (value)
                {
                    case StepCalDataName.Up:
                        OnlyUp = true;
                        OnlyDown = false;
                        break;
                    case StepCalDataName.Down:
                        OnlyDown = true;
                        OnlyUp = false;
                        break;
                    default:
                        OnlyDown=false;
                        OnlyUp=false;
                        break;
                }
            }
        }
        public bool Synchronize { get; set; }
        public bool Optimize { get; set; }
        private bool OnlyDown { get; set; }
        private bool OnlyUp { get; set; }
        public CostArgs(int blocksize)
        {
            OnlyData = StepCalDataName.None;
            Synchronize = false;
            Optimize = false;
 

            mBlockSize = blocksize;
            mHalfBlockSize = mBlockSize / 2;

            this.RespMid = new Complex[this.mHalfBlockSize];
            this.RespUp = new Complex[this.mHalfBlockSize];
            this.RespDown = new Complex[this.mHalfBlockSize];
            this.RespErr = new Complex[this.mHalfBlockSize];
            this.RespTmp = new Complex[this.mHalfBlockSize];
            this.Resp = new Complex[this.mHalfBlockSize];

            this.Target = new Complex[this.mHalfBlockSize];

            this.DataMid = new Complex[this.mHalfBlockSize];
            this.DataUp = new Complex[this.mHalfBlockSize];
            this.DataDown = new Complex[this.mHalfBlockSize];

            stiffness = 0.00001;
            dcCostWgt = 0.01;

            this.FreqShift = 25e6;

            this.WgtUp = new double[mHalfBlockSize];
            this.WgtMid = new double[mHalfBlockSize];
            this.WgtDown = new double[mHalfBlockSize];


            // WgtMid is indexed at 934 just below, so blocksize must be at least 1870 or
            // construction throws.
            Dsp.Window(this.WgtMid, mHalfBlockSize, 4, 0, 0.999999, 0.075 * mHalfBlockSize, 0.4375 * mHalfBlockSize + 0.5);
            this.WgtMid[0] = 1; this.WgtMid[934] = 1;
            // Each pass reads the already updated previous entry, so WgtMid[n] becomes 1 minus the
            // running sum of window values 1..n; window values 0.2 and 0.3 give 0.8 then 0.5. Each
            // result is mirrored to index half-n.
            for (int n = 1; n <= mBlockSize / 4; n++)
                this.WgtMid[mHalfBlockSize - n] =
                    this.WgtMid[n] = this.WgtMid[n - 1] - this.WgtMid[n];

            // Bin offset matching FreqShift; with 25e6 and blocksize 2048 it is 25e6*2048/4e8 =
            // 128. WgtUp is WgtMid moved up by that many bins and WgtDown is moved down; bins the
            // loop does not reach keep weight 0.
            int shifter = (int)(this.FreqShift * mBlockSize / 4e8);
            for (int n = shifter; n < mHalfBlockSize; n++)
            {
                this.WgtUp[n] = this.WgtMid[n - shifter];
                this.WgtDown[n - shifter] = this.WgtMid[n];
            }

            // Over these fixed bin ranges, one weight is recomputed so that the three weights sum
            // to exactly 2.
            for (int n = 0; n < 358; n++)
                this.WgtUp[n] = 2 - this.WgtMid[n] - this.WgtDown[n];
            for (int n = 667; n < mHalfBlockSize; n++)
                this.WgtDown[n] = 2 - this.WgtMid[n] - this.WgtUp[n];

        }

        internal Complex[] ComputeRespone(int latency)
        {
            // Alignment acts on the captures before they are transformed below, so it must come
            // first.
            if (Synchronize)
                this.SyncSamples();

            Dsp.fft(DataMid, this.mBlockSize);
            Dsp.fft(DataDown, this.mBlockSize);
            Dsp.fft(DataUp, this.mBlockSize);

            //设置 无核心价值数据
            Feedthrough = DataMid[0].Mag() / this.mBlockSize;
            // Feedthrough is read on the line above, before bin 0 is cleared here; SetEvenToZero
            // then overwrites bin 0 and every other even bin with 1e-7.
            DataMid[0] = DataDown[0] = DataUp[0] = 0;
            this.SetEvenToZero(DataDown);
            this.SetEvenToZero(DataMid);
            this.SetEvenToZero(DataUp);

            // The returned vector is not used; what matters is the state that the final Cost call
            // leaves in Resp, EvmEst and the pole/zero model.
            this.OptimizeCost();
            return this.SyntheesizeCorrectionFilter(latency);
        }

        private double[] OptimizeCost()
        {
            Random rnd = new Random();

            // The start point is the model's current free pole/zero parameters, as listed by Var.
            double[] v = (double[])this.DataToResponse.Var.Clone();

            if (this.Optimize)
                Optimizer.Minimize(new Optimizer.Cost(Cost),
                      ref v, this, 1e-3, rnd, 1e-10);
            // Runs Cost once more with the final vector, or with the start vector when Optimize is
            // false, so that the shared state matches v.
            Cost(v, this);
            return v;
        }

        private void SetEvenToZero(Complex[] data)
        {
            // Despite the name, each even index (0 included) gets 1e-7 rather than zero.
            for (int i = 0; i < data.Length; i++)
                if (i % 2 == 0)
                    data[i] = 0.0000001;
        }

        /// <summary>
        ///   Core CostFunction with Optimize option provided
        /// </summary>
        /// <param name="v"></param>
        /// <param name="Args"></param>
        /// <returns></returns>
        double Cost(double[] v, object Args)
        {
            // OptimizeCost passes this same instance as Args.
            CostArgs cArgs = (CostArgs)Args;
            int Length = cArgs.DataDown.Length;
            Complex[] RespUp = cArgs.RespUp;
            Complex[] RespDown = cArgs.RespDown;
            Complex[] RespMid = cArgs.RespMid;
            Complex[] RespErr = cArgs.RespErr;
            Complex[] Resp = cArgs.Resp;
            double[] WgtDown = cArgs.WgtDown;
            double[] WgtUp = cArgs.WgtUp;
            double[] WgtMid = cArgs.WgtMid;
            Complex[] Target = cArgs.Target;
            // Phase step per sample for the side captures: with FreqShift 25e6 it is 0.75π. Down
            // uses this rotation and up uses its conjugate, while mid uses -1, an alternating
            // sign.
            double slewRate = Math.PI * (1 - cArgs.FreqShift / 1e8);
            Complex rotater = new Complex(Math.Cos(slewRate), Math.Sin(slewRate));
            // This must run before the DataToResponse calls, because it loads v into the pole/zero
            // model they apply; it returns a penalty for deviating from the defaults, which is
            // scaled by stiffness (1e-5).
            double SpectralSphaping = this.DataToResponse.ProcessWithDefault(v);
            SpectralSphaping *= cArgs.stiffness;

            int Inorm = cArgs.Inorm;

            RespDown = cArgs.DataToResponse.DataToResponse(cArgs.DataDown, rotater, Inorm, true);
            RespMid = cArgs.DataToResponse.DataToResponse(cArgs.DataMid, -1.0, Inorm, true);
            RespUp = cArgs.DataToResponse.DataToResponse(cArgs.DataUp, rotater.Conj(), Inorm, true);

            Complex scale = 0;
            // In a single-capture mode that response is copied unchanged: no level matching and no
            // normalization at Inorm is done.
            if (this.OnlyUp && !this.OnlyDown)
            {
                for (int i = 0; i < Length / 2; i++)
                    Resp[i] = RespUp[i];
            }
            else if (this.OnlyDown && !this.OnlyUp)
            {
                for (int i = 0; i < Length / 2; i++)
                    Resp[i] = RespDown[i];
            }
            else
            {

                // 如果 核心数据位置相同，则对遥数据进行调整，使得 台阶处的偶尔突变顺滑
                // 使得台阶处的偶尔突变得到修正
                int count = 0;
                // Averages the up/down ratio over bins where both side weights exceed 0.9 and
                // Target power exceeds 0.9; multiplying the down response by this ratio matches
                // its level to the up response.
                for (int i = 0; i < Length / 2; i++)
                {
                    if (WgtUp[i] > 0.9 && WgtDown[i] > 0.9 && Target[i].MagSqr() > 0.9)
                    {
                        scale += RespUp[i] / RespDown[i];
                        count++;
                    }
                }
                // Model Error is Irrelevant, since it cancels.
                // Estimate Scalar and remove it from the Down Channel
                if (count > 0)
                {
                    scale /= count;
                    for (int i = 0; i < Length / 2; i++)
                        RespDown[i] *= scale;
                }

                // 如果 核心数据位置相同，则对遥数据进行调整，使得遥测量
                // 在 DC耦合两侧可以不失连续性
                scale = 0;
                // Same averaging, now of each side response over mid, at bins where mid and that
                // side both exceed 0.9; each qualifying pair adds one term, and the mean rescales
                // the mid response.
                count = 0;
                for (int i = 0; i < Length / 2; i++)
                    if (WgtMid[i] > 0.9 && Target[i].MagSqr() > 0.9)
                    {
                        if (WgtUp[i] > 0.9)
                        {
                            scale += RespUp[i] / RespMid[i];
                            count++;
                        }
                        if (WgtDown[i] > 0.9)
                        {
                            scale += RespDown[i] / RespMid[i];
                            count++;
                        }
                    }
                scale /= count;
                for (int i = 0; i < Length / 2; i++)
                {
                    RespMid[i] *= scale;
                }



                // Weighted combination at Inorm; dividing all three responses by it makes the
                // combined Resp exactly 1 at that bin.
                scale = WgtUp[Inorm] * RespUp[Inorm] + WgtDown[Inorm] * RespDown[Inorm] + WgtMid[Inorm] * RespMid[Inorm];
                scale /= WgtUp[Inorm] + WgtDown[Inorm] + WgtMid[Inorm];
                for (int i = 0; i < Length / 2; i++)
                {
                    RespUp[i] /= scale;
                    RespDown[i] /= scale;
                    RespMid[i] /= scale;
                }

                // The combined response is the per-bin weighted mean of the three captures.
                for (int i = 0; i < Length / 2; i++)
                {
                    double totW = WgtUp[i] + WgtDown[i] + WgtMid[i];
                    Resp[i] = (WgtUp[i] * RespUp[i] + WgtDown[i] * RespDown[i] + WgtMid[i] * RespMid[i]) / totW;
                }
            }

            double normer = 0;
            double responseErr = 0;
            double evm = 0;
            // Per-bin weighted spread of the three responses around Resp, scaled by Target power.
            // EvmEst is the square root of the summed spread over the total Target power; spreads
            // 0.01 and 0.03 with unit targets give sqrt(0.04/2) ≈ 0.141.
            for (int i = 0; i < Length / 2; i++)
            {
                double temp;
                temp = (RespUp[i] - Resp[i]).MagSqr() * WgtUp[i];
                temp += (RespMid[i] - Resp[i]).MagSqr() * WgtMid[i];
                temp += (RespDown[i] - Resp[i]).MagSqr() * WgtDown[i];
                temp /= WgtUp[i] + WgtDown[i] + WgtMid[i];
                temp *= Target[i].MagSqr();
                RespErr[i] = Math.Sqrt(temp);
                responseErr += temp;
                normer += Target[i].MagSqr();
            }
            cArgs.EvmEst = evm = Math.Sqrt(responseErr / normer);
            SpectralSphaping += evm;

            // Second cost term: the RMS distance of the mid response from Resp over bins where the
            // mid weight is below 0.1, weighted by dcCostWgt (0.01).
            normer = responseErr = 0;
            for (int i = 0; i < Length / 2; i++)
                if (WgtMid[i] < 0.1)
                {
                    responseErr += (RespMid[i] - Resp[i]).MagSqr();
                    normer++;
                }
            responseErr = Math.Sqrt(responseErr / normer);
            SpectralSphaping += responseErr * cArgs.dcCostWgt;
            return SpectralSphaping;
        }

        /// <summary>
        /// 由反解响应信息构造补偿滤波器
        /// </summary>
        /// <param name="latency"></param>
        /// <returns></returns>
        private Complex[] SyntheesizeCorrectionFilter(int latency)
        {
            // Linear phase equal to a delay of latency samples over half a block; latency 8 with
            // 1024 bins gives a step of -2π·8/1024. The rotation starts at one step, so bin i gets
            // i+1 steps.
            double slewRate = -latency * 2 * Math.PI / mHalfBlockSize;
            Complex rotater = new Complex(Math.Cos(slewRate), Math.Sin(slewRate));
            Complex rotaterObj = rotater;

            Complex[] outp = new Complex[mHalfBlockSize];

            for (int i = 0; i < mHalfBlockSize; i++)
            {
                // The correction is Target over Resp for each bin, and a copy is kept in RespTmp.
                outp[i] = RespTmp[i] = Target[i] / this.Resp[i] * rotaterObj;
                rotaterObj *= rotater;
            }

            return outp;
        }

        // 对数据进行同步
        private void SyncSamples()
        {
            // Aligns DataDown and DataUp to DataMid: each capture is reduced to the magnitudes of
            // successive differences and cross-correlated against mid. The offset of each peak
            // from the mid autocorrelation peak is then applied as a delay.
            int N = Math.Min(this.DataMid.Length / 2, Math.Min(this.DataDown.Length / 2, this.DataUp.Length / 2));
            Complex[] MidDiff = this.DifferenceMag(this.DataMid, N);
            Complex[] DnDiff = this.DifferenceMag(this.DataDown, N);
            Complex[] UpDiff = this.DifferenceMag(this.DataUp, N);

            Complex[] XCorMidMid = this.Xcross(MidDiff, MidDiff, N - 1);
            Complex[] XCorMidDn = this.Xcross(MidDiff, DnDiff, N - 1);
            Complex[] XCorMidUp = this.Xcross(MidDiff, UpDiff, N - 1);

            int IntMid = this.MaxIndex(XCorMidMid);
            int IntDn = this.MaxIndex(XCorMidDn);
            int IntUp = this.MaxIndex(XCorMidUp);

            // The int lag converts to double, which selects the phase-ramp overload of Delay.
            if (IntMid != IntDn)
                this.Delay(this.DataDown, IntDn - IntMid);
            if (IntMid != IntUp)
                this.Delay(this.DataUp, IntUp - IntMid);
        }

        private Complex[] Xcross(Complex[] data1, Complex[] data2, int length)
        {
            Complex[] xcorr = new Complex[2 * length - 1];
            // Zero-pads to the next power of two that is at least 2*length-1; length 1000 gives
            // 1999 and then 2048. Any scaling of the -1 transform does not move the peak that
            // MaxIndex looks for.
            int fftLen = (int)(Math.Ceiling(Math.Log(2 * length - 1, 2)));

            fftLen = (int)Math.Pow(2, fftLen);
            Complex[] tmp1 = new Complex[fftLen];
            Complex[] tmp2 = new Complex[fftLen];
            for (int i = 0; i < length; i++)
            {
                tmp1[i] = data1[i];
                tmp2[i] = data2[i];
            }
            for (int i = length; i < fftLen; i++)
            {
                tmp1[i] = 0;
                tmp2[i] = 0;
            }

            Dsp.fft(tmp1, fftLen);
            Dsp.fft(tmp2, fftLen);

            for (int i = 0; i < fftLen; i++)
            {
                tmp1[i] = tmp1[i] * tmp2[i].Conj();
            }

            Dsp.fft(tmp1, fftLen, -1);

            // Negative lags sit at the end of the circular result; copying them first puts lag 0
            // at index length-1 of the 2*length-1 outputs.
            int pst = fftLen - length + 1;

            for (int i = 0; i < length - 1; i++)
                xcorr[i] = tmp1[pst + i];
            for (int i = 0; i < length; i++)
                xcorr[length - 1 + i] = tmp1[i];

            return xcorr;
        }

        /// <summary>
        /// 计算相邻的两个数字的差值。
        /// </summary>
        /// <param name="data"></param>
        /// <param name="length">data中需要处理的项的数目</param>
        /// <returns></returns>
        private Complex[] DifferenceMag(Complex[] data, int length)
        {
            // Returns length-1 real values |data[i+1]-data[i]|; a length below 1 throws.
            Complex[] outp = new Complex[length - 1];

            for (int i = 0; i < outp.Length; i++)
            {
                outp[i] = data[i + 1] - data[i];
                outp[i].re = outp[i].Mag();
                outp[i].im = 0;
            }

            return outp;
        }

        /// <summary>
        /// Returns the first index of the largest magnitude; an empty array throws on data[0].
        /// </summary>
        private int MaxIndex(Complex[] data)
        {
            int id = 0;
            double max = data[0].Mag();
            for (int i = 1; i < data.Length; i++)
            {
                double mag = data[i].Mag();
                if (max < mag)
                {
                    id = i;
                    max = mag;
                }
            }
            return id;
        }

        /// <summary>
        /// Shifts the data by delay samples with a frequency-domain phase ramp, then divides by the
        /// length after the -1 transform; an integer delay acts as a circular shift.
        /// </summary>
        private void Delay(Complex[] data, double delay)
        {
            Dsp.fft(data, data.Length);
            for (int i = 0; i < data.Length; i++)
            {
                Complex corr = new Complex();
                double slewrate = delay * -2.0 * Math.PI * i / data.Length;
                corr.re = Math.Cos(slewrate);
                corr.im = Math.Sin(slewrate);
                data[i] *= corr;
            }
            Dsp.fft(data, data.Length, -1);
            for (int i = 0; i < data.Length; i++)
                data[i] /= data.Length;
        }

        /// <summary>
        /// Integer shift through a temporary buffer: a positive delay moves samples to higher
        /// indices. The displaced tail wraps round when rotate is true and is zero-filled
        /// otherwise; delay 2 on length 5 with rotate gives data[3], data[4], data[0], data[1],
        /// data[2].
        /// </summary>
        private void Delay(Complex[] data, int delay, bool rotate)
        {
            Complex[] tmp = new Complex[data.Length];

            int absDelay = System.Math.Abs(delay);

            int trailer1Indx = absDelay;
            int trailer0Indx = 0;

            if (delay < 0)
            {
                trailer1Indx = 0;
                trailer0Indx = absDelay;
            }

            for (int i = 0; i < data.Length - absDelay; i++)
            {
                tmp[i + trailer1Indx].re = data[i + trailer0Indx].re;
                tmp[i + trailer1Indx].im = data[i + trailer0Indx].im;
            }

            // Sets where the displaced samples are read from and written to: for a positive delay
            // they go to the start, for a negative delay to the end.
            trailer1Indx = data.Length - absDelay + trailer1Indx; trailer0Indx = data.Length - absDelay + trailer0Indx;

            if (trailer1Indx == data.Length)
                trailer1Indx = 0;
            else
                trailer0Indx = 0;

            for (int i = 0; i < absDelay; i++)
                if (rotate)
                {
                    tmp[i + trailer1Indx].re = data[i + trailer0Indx].re;
                    tmp[i + trailer1Indx].im = data[i + trailer0Indx].im;
                }
                else
                {
                    tmp[i + trailer1Indx].re = 0;
                    tmp[i + trailer1Indx].im = 0;
                }

            for (int i = 0; i < data.Length; i++)
            {
                data[i].re = tmp[i].re;
                data[i].im = tmp[i].im;
            }
        }
    }
}
