/*
 * Helpers for the alignment steps, all working on complex frequency-response arrays. The
 * three-argument Truncate divides a measured response by a step response bin by bin, then passes
 * the result to the filter-based Truncate with InCenter false, so the filter's own centre
 * frequency picks the reference bin. That Truncate scales the band around the reference bin by its
 * value and fills every bin outside the band with the edge values. GetMaxMin turns a response into
 * dB magnitudes and reports their max, min and spread. NewAndCopy and Copy duplicate arrays field
 * by field. Both Truncate overloads change the caller's array in place.
 */
using System;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver;
using Agilent.ModularInstruments.Core.DspLib;
namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common
{
    /// <summary>
    /// 对齐过程中使用到的共用函数 
    /// </summary>
    internal static class AlignCommonMethod
    {
        /// <summary>
        /// 频响减去阶跃响应
        /// </summary>
        /// <param name="response"></param>
        /// <param name="stepresponse"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        internal static Complex[] Truncate(Complex[] response, Complex[] stepresponse, IRxIFFilter filter)
        {
            // A null step response returns null and leaves response untouched; otherwise
            // stepresponse must be at least as long as response.
            if (stepresponse == null)
            {
                return null;
            }
            for (int i = 0; i < response.Length; i++)
            {
                // The division is written back into the caller's array, and the same array is then
                // handed on to the other Truncate.
                response[i] /= stepresponse[i];
            }
            response = AlignCommonMethod.Truncate(response, filter, false);
            return response;
        }

        /// <summary>
        /// 截取小数点两端的数据趋近于包络的线，贴着滤波器降为0的边再上延
        /// 本函数的作用是确保滤波器两端的高度相同，只留下上面一半的频谱（比如80MHz带宽留下上一半40MHz，先滤波，然后切除两边，就确保了两边高度相同）
        /// 大的范围是200MHz，通过 滤波器的中心频率- 滤波器的带宽/2 - 滤波会导致小部分锯齿不平（读取数据第一个数据开始算起的距离）  确定左边界
        ///                              滤波器的中心频率+ 滤波器的带宽/2 + 滤波会导致小部分锯齿不平                             确定右边界
        /// 采样点是4096个点，则得知左右边界的采样点
        /// </summary>
        /// <param name="response"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        internal static Complex[] Truncate(Complex[] response, IRxIFFilter filter, bool InCenter)
        {
            double filterCenterFreq = (InCenter) ? 3E8 : Math.Abs(filter.FilterCenterFreqeuncy);
            // Maps a frequency to a bin, assuming the array spans 2E8 centred on 3E8. Example:
            // length 4096 gives bin 2048 for 3E8 (and for InCenter), and bin 4096 * (0.25 + 0.5) =
            // 3072 for 3.5E8. Frequencies outside 2E8..4E8 fall outside the array.
            int offsetPoint = (int)Math.Round(response.Length * ((filterCenterFreq - 3E8) / 2E8 + 0.5));
            var center = response[offsetPoint];
            // Half the filter bandwidth converted to bins over the same 2E8 span, widened by 2%
            // and rounded up. Example: length 4096 and FilterBw 8E7 give ceil(835.584) = 836, so
            // the band runs from bin 1212 to bin 2884 around bin 2048.
            var halfFilterLen = (int)Math.Ceiling(response.Length * filter.FilterBw / 2E8 / 2 * 1.02);  //该数据分析出来的
            var beginIndex = offsetPoint - halfFilterLen;
            var endIndex = offsetPoint + halfFilterLen;
            // The edge ratios are read before the loops below overwrite those bins.
            var beginData = response[beginIndex] / center;
            var endData = response[endIndex] / center;

            int i = 0;
            // The three loops share i. Bins below beginIndex become beginData, bins
            // beginIndex..endIndex inclusive are divided by center, and bins above endIndex become
            // endData.
            for (; i < beginIndex; )
                response[i++] = beginData;
            for (; i <= endIndex; )
                response[i++] /= center;
            for (; i < response.Length; )
                response[i++] = endData;

            return response;
        }

        /// <summary>
        /// 获取频带内最大最小值
        /// </summary>
        /// <param name="tFilt"></param>
        /// <returns></returns>
        internal static double[] GetMaxMin(this Complex[] tFilt)
        {
            double[] result = new double[3];
            double[] mags = new double[tFilt.Length];
            int index = 0;
            foreach (var dataIQ in tFilt)
            {
                mags[index] = dataIQ.Mag();
                if (mags[index] == 0)
                    mags[index] += 1E-19; // so we don't try to take a log10(0)
                // Each magnitude is divided by the array length before the dB conversion. Example:
                // with 4096 points, a magnitude of 4096 gives 0 dB.
                mags[index] = 20 * Math.Log10((mags[index]) / mags.Length);
                index++;
            }
            // The result holds max in slot 0, min in slot 1 and max minus min in slot 2.
            AlignCommonMethod.GetMAxMin(mags, ref result[0], ref result[1], ref result[2]);
            return result;
        }

        internal static void GetMAxMin(double[] datas, ref double max, ref double min, ref double delta)
        {
            // Sentinel seeds. An empty array returns max -1E10, min 1E10 and delta -2E10.
            max = -1E10;
            min = 1E10;
            delta = 0;
            foreach (var data in datas)
            {
                max = max > data ? max : data;
                min = min < data ? min : data;
            }
            delta = max - min;
        }

        /// <summary>
        /// Returns null when data is null or when Copy refuses.
        /// </summary>
        internal static Complex[] NewAndCopy(this Complex[] data)
        {
            if (data != null)
            {
                Complex[] newdata = new Complex[data.Length];
                if (Copy(data, newdata))
                {
                    return newdata;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Copies only when both arrays are non-null and of equal length; otherwise it returns
        /// false and leaves des unchanged.
        /// </summary>
        internal static bool Copy(this Complex[] sor, Complex[] des)
        {
            if (sor != null && des != null && sor.Length == des.Length)
            {
                for (int i = 0; i < des.Length; i++)
                {
                    des[i].re = sor[i].re;
                    des[i].im = sor[i].im;
                }
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
