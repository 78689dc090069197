/*
 * Builds a target transfer function in FFT bin order: bin 0 is 1, and each positive bin i and its
 * mirror length - i take a raised-cosine response value raised to power, with a linear phase set
 * by latency.
 */
using System;
using Agilent.ModularInstruments.Core.DspLib;
namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common
{
    /// <summary>
    /// 目标传递函数
    /// </summary>
    public class TargetResponseUtil
    {
        #region Static Method
        public static Complex[] Target(int length, int latency, double bw, double alpha, int power)
        {
            // Phase step per bin for a delay of latency samples. A latency of 0 makes ph equal 1,
            // so no phase is added.
            double delay = -latency * 2 * Math.PI / length;
            Complex ph = new Complex(Math.Cos(delay), Math.Sin(delay));
            Complex phnext = ph;

            // The standard raised-cosine response is requested with bw scaled by 1/(1 - alpha) and
            // length/2, and its values feed the bin loop below.
            var filtData = Dsp.FilterStdResponse(Dsp.FilterTypes.RaisedCosineFilterIq, bw / (1.0 - alpha) * length / 2.0, alpha, length);

            var target = new Complex[length];
            target[0].re = 1;

            for (int i = 1; i <= filtData.Length / 2; i++)
            {
                var d = Math.Pow(filtData[i], power);
                target[i] = d * phnext;
                // The mirror bin gets the same magnitude with conjugate phase, which keeps the
                // delay a pure time shift.
                target[length - i] = d * phnext.Conj();
                phnext *= ph;
            }
            return target;
        }
        #endregion
    }
}
