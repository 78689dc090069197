/*
 * Holds event-argument types and a progress counter for alignment, plus routines that build a
 * chirp test waveform and band-limit a waveform. Chirp builds repeating quadratic-phase segments
 * and shifts the whole signal by one bin. Each EffectiveBW overload works in place: a forward FFT
 * scaled by the length, then either replacing out-of-band bins or multiplying by a window, then an
 * inverse FFT and a rescale so the largest sample has magnitude 1. GetEffectiveArb clones the
 * input first and applies EffectiveBW only when the bandwidth is below 2E8.
 */
using System;
using Agilent.ModularInstruments.Core.DspLib;
using Agilent.MimeVia.ModuleDriver.TRxModule.Source;
using Agilent.ModularInstruments.Core.Settings;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Source;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Modulator;
using Agilent.ModularInstruments.Core.DspLib;
namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common
{
    public class AlignExceptionStatusEventArgs : EventArgs
    {
        internal AlignExceptionStatusEventArgs(string exceptionMessage)
        {
            Exception = null;
            Message = exceptionMessage;
        }
        internal AlignExceptionStatusEventArgs(string exceptionMessage, Exception ex)
        {
            Exception = ex;
            Message = exceptionMessage;
        }
        public Exception Exception { get; internal set; }
        public string Message { get; internal set; }
    }

    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(int progressPercentage)
        {
            ProgressPercentage = progressPercentage;
        }
        public int ProgressPercentage { get; internal set; }
    }

    public class StatusEventArgs : EventArgs
    {
        public StatusEventArgs(string msg)
        {
            StatusMessage = msg;
        }
        public string StatusMessage { get; internal set; }
    }
    public class AlignmentProgressBar
    {
        private double progressInter;
        private double progress;

        public AlignmentProgressBar(int totalsize)
        {
            progress = 0;
            // Spreads 99 percent over totalsize reads. Example: with totalsize 4, each read adds
            // 24.75, and successive reads return 25, 50, 74 and 99.
            progressInter = (99d - progress) / totalsize;
        }
        public int Step
        {
            get
            {
                // Reading Step advances the counter, so every read counts as one step.
                progress += progressInter;
                return (int)(progress + 0.5);
            }
        }
    }
    public class ChirpUtil
    {
        public static Complex[] Chirp(int chirp, ref int chirpLength, int captureLength = 2 * 1024) 
        {
            // A chirp count below 1 is treated as 1. The segment length goes back through
            // chirpLength using integer division, e.g. 2048 / 4 = 512.
            chirp = chirp < 1 ? 1 : chirp;
            chirpLength = captureLength / chirp;

            Complex[] x = new Complex[captureLength];

            double trig_interval = 2 * Math.PI / captureLength;

            // a is a unit phasor advancing 2π/captureLength per sample. Accumulating it in c turns
            // the whole signal by one cycle per capture, i.e. one FFT bin.
            Complex a = new Complex(Math.Cos(trig_interval), Math.Sin(trig_interval));
            Complex c = new Complex(1, 0);

            //相位每次累加a

            //相位是线性增加时就变为多频的信号，欲抵消相邻积累的相移其中c=c*a;

            for (uint i = 0; i < captureLength; i++)
            {
                // Quadratic phase π·n²/chirpLength, where n restarts at 0 at each segment start,
                // so each segment sweeps the same way.
                double foc = ((i % chirpLength) * (i % chirpLength)) * Math.PI / chirpLength;

                //chirp信号的生成

                x[i].re = Math.Cos(foc);
                x[i].im = Math.Sin(foc);

                // c is applied before it advances, so sample 0 gets no extra rotation.
                x[i] = x[i] * c;
                c = c * a;
            }
            return x;
        }

        public static Complex[] EffectiveBW(double effectivebw, double samplerate, Complex[] arb)
        {
            ///添加FTT变换w
            Dsp.fft(arb, arb.Length, 1);
            for (int i = 0; i < arb.Length; i++)
            {
                arb[i] /= arb.Length;
            }
            ///中心频率在零频点，若给的带宽较窄则将零频两边内容全部置零，对应控制具体带宽下的噪声，设zerost:arnum点，噪声为：aa  ****起始位置**
            int zerost = (int)Math.Round((arb.Length / 2 / samplerate) * effectivebw);
            ///这个对应噪声值  ***严格精确到数值至关重要；
            int zeroen = (int)Math.Round(arb.Length * (1.0 - effectivebw / 2.0 / samplerate));

            ///将除零频附近的其他频率都置为1E-9内容正负对齐，保证实际信号中不存在没用频率干扰信号
            for (int i = zerost; i < zeroen; i++)
            {
                arb[i] = 1E-9;
            }

            ////逆傅里叶变换
            Dsp.fft(arb, arb.Length, -1);

            //找能量最大值出现的位置
            int maxindex = 0;
            double bb = double.MinValue;
            // Finds the sample with the largest magnitude. Because the comparison is strict, the
            // first of equal peaks wins.
            for (int i = 0; i < arb.Length; i++)
            {
                double mm = 20.0 * Math.Log10(arb[i].Mag() / arb.Length);
                if (bb < mm)
                {
                    bb = mm;
                    maxindex = i;
                }
            }

            //根据最大值出现位置归一化数据长度
            double peak = Math.Abs(arb[maxindex].Mag());
            for (int i = 0; i < arb.Length; i++)
            {
                arb[i] /= peak;
            }
            return arb;
        }

        public static Complex[] EffectiveBW(double effectivebw, Complex[] arb, Complex[] window)
        {
            ///添加FTT变换f
            Dsp.fft(arb, arb.Length, 1);  //Fourier变换 
            for (int i = 0; i < arb.Length; i++)
            {
                arb[i] /= arb.Length;
            }
            // The window is applied bin by bin in FFT order and must be at least as long as arb.
            for (int i = 0; i < arb.Length; i++)
            {
                arb[i] *= window[i];
            }

            Dsp.fft(arb, arb.Length, -1);

            //找能量最大值出现的位置
            int maxindex = 0;
            double bb = double.MinValue;
            for (int i = 0; i < arb.Length; i++)
            {
                double mm = 20.0 * Math.Log10(arb[i].Mag() / arb.Length);
                if (bb < mm)
                {
                    bb = mm;
                    maxindex = i;
                }
            }

            //根据最大值出现位置归一化数据长度
            double peak = Math.Abs(arb[maxindex].Mag());

            for (int i = 0; i < arb.Length; i++)
            {
                arb[i] /= peak;
            }

            return arb;
        }

        /// <summary>
        ///  计算修正channel误差的有效arb，主要满足频谱干净，以减少错误
        /// </summary>
        /// <param name="x"> arb内容 </param>
        /// <param name="EffectiveBW"> 去噪后的带宽 </param>
        /// <param name="bw"> 驱动器带宽 </param>
        /// <param name="power"> 插值滤波器</param>
        /// <param name="latency"> 默认为0 </param>
        /// <param name="alpha"> 频谱参数,设为 0.08，理论传递函数 beta 因子 (0 to 1) </param>
        /// <returns> 修正后的arb内容 </returns>
        public static Complex[] GetEffectiveArb(Complex[] x, double EffectiveBW, double bw, int power, int latency = 0, double alpha = 0.08)
        {
            // 对待修正ARB进行复制
            Complex[] newArb = (Complex[])x.Clone();
            // At 2E8 or above, the cloned waveform is returned unfiltered.
            if (EffectiveBW < 2E8)
            {
                // The target response has the same length as the waveform, so it can serve as the
                // per-bin window.
                Complex[] mTargetComplex = TargetResponseUtil.Target(newArb.Length, latency, bw, alpha, power);
                newArb = ChirpUtil.EffectiveBW(EffectiveBW, newArb, mTargetComplex);
            }
            //得到去除噪声后的ARB
            return (newArb);
        }

        public static Complex[] GetEffectiveArb(Complex[] x, double EffectiveBW, double samplerate)
        {
            // 对待修正ARB进行复制
            Complex[] newArb = (Complex[])x.Clone();
            if (EffectiveBW < 2E8)
            {
                newArb = ChirpUtil.EffectiveBW(EffectiveBW, samplerate, newArb);
            }
            //得到去除噪声后的ARB
            return (newArb);
        }
    }
}
