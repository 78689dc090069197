/*
 * Defines a small pipeline over jagged arrays of complex samples, one row per channel.
 * ComplexDataBase holds the rows and processes them lazily on the first read of Data.
 * AbstractDataProcessor subclasses pull input from an upstream stage, transform it (an FFT with a
 * half swap, or a caller-supplied truncation) and add a tag to the upstream suffix.
 * AbstractComplexDataSaver subclasses end a chain as IDataToBeSave: FormatToString reads the
 * upstream Data, which triggers processing back along the chain, and formats it as comma-separated
 * text named by the joined suffixes. BandFreqArray formats real-valued rows with an optional band
 * and frequency header.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;

using Agilent.ModularInstruments.Core.DspLib;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common
{
    /// <summary>
    /// Data Class
    /// </summary>
    internal class ComplexDataBase
    {
        /// <summary>
        /// One row per channel; after the Data setter, no row is null because the setter drops null
        /// rows.
        /// </summary>
        protected Complex[][] mData;

        /// <summary>
        /// Set by Process, so the Data getter runs processing at most once per object.
        /// </summary>
        protected bool IsCalled = false;
        
        /// <summary>
        /// Sufix of the Data Name
        /// </summary>
        internal string Sufix { get; set; }

        /// <summary>
        /// Data which is needed to process
        /// </summary>
        internal Complex[][] Data
        {
            get
            {
                // Data must have been set, directly or by Process, before it is read; otherwise
                // Clone on the null field throws.
                if (!IsCalled)
                    Process();
                // Only the outer array is cloned, so callers get their own row list but share the
                // row arrays with this object.
                return (Complex[][])mData.Clone();
            }
            set
            {
                // Assigning null is ignored and keeps the previous rows.
                if (value != null)
                    mData = CopyData(value);
            }
        }
        
        internal ComplexDataBase()
        {
            IsCalled = false;
        }

        internal virtual void Process()
        {
            IsCalled = true;
        }
        
        /// <summary>
        /// Deep-copies the non-null rows and packs them together. For example, input {a, null, b}
        /// gives a two-row array holding copies of a and b. The first pass counts rows so the
        /// result is sized exactly.
        /// </summary>
        private Complex[][] CopyData(Complex[][] data)
        {
            int length = 0;
            foreach (Complex[] ints in data)
            {
                if (ints != null)
                    ++length;
            }
            Complex[][] val = new Complex[length][];
            int count = 0;
            foreach (Complex[] ints in data)
            {
                if (ints != null)
                    val[count++] = (Complex[])ints.Clone();
            }
            return val;
        }
    }

    internal abstract class AbstractComplexDataSaver : ComplexDataBase,IDataToBeSave
    {
        /// <summary>
        /// Upstream stage whose Data this saver formats.
        /// </summary>
        ComplexDataBase mDataProcesser;
        internal  abstract string GetMessage();
        internal AbstractComplexDataSaver(ComplexDataBase DataProcesser)
        {
            mDataProcesser=DataProcesser;
        }

        /// <summary>
        /// Reading mDataProcesser.Data runs the upstream chain's lazy processing first. Assigning
        /// the result deep-copies the rows into this saver, so GetMessage works on its own copy.
        /// </summary>
        public  string FormatToString()
        {
            Data = mDataProcesser.Data;
            return GetMessage();
        }

        public string FilePath
        {
            // Upstream suffix followed by this saver's own. For example, a source with suffix
            // "Raw" wrapped by SpectrumComplexSaver and then ComplexSaverAP gives "RawSpecAP".
            get
            {
                return mDataProcesser.Sufix+Sufix;
            }
        }
    }

 
    internal class ComplexSaverIQ : AbstractComplexDataSaver
    {
        internal ComplexSaverIQ(ComplexDataBase saver)
            :base(saver)
        {
            Sufix = "IQ";
        }
        /// <summary>
        /// One line per sample index; each channel adds re then im in invariant-culture format,
        /// each followed by a comma. The sample count comes from the first row, so every row must
        /// be at least that long, and empty Data throws. Each Data access inside the loops clones
        /// the outer array again.
        /// </summary>
        internal override string GetMessage()
        {
            int length = Data[0].Length;
            StringBuilder str = new StringBuilder(length);
            for (int i = 0; i < length; ++i)
            {
                string temp=string.Empty;
                for (int j = 0; j < Data.Length; ++j)
                {
                    temp += Data[j][i].re.ToString(CultureInfo.InvariantCulture)+","+Data[j][i].im.ToString(CultureInfo.InvariantCulture)+",";
                }
                str.AppendLine(temp);
            }

            return str.ToString();
        }
    }

    internal class ComplexSaverAP : AbstractComplexDataSaver
    {
        internal ComplexSaverAP(ComplexDataBase saver)
            : base(saver)
        {
            Sufix = "AP";
        }
        /// <summary>
        /// Reads mData directly, which FormatToString has filled. Each line holds every channel's
        /// level in dB first, then every channel's phase in radians from Atan2.
        /// </summary>
        internal override string GetMessage()
        {
            int length = mData[0].Length;
            StringBuilder str = new StringBuilder(length);
            //Frequncy
            for (int i = 0; i < length; ++i)
            {
                string temp = string.Empty;
                //Power
                for (int j = 0; j < mData.Length; ++j)
                {
                    double f = (mData[j][i]).Mag();
                    // A zero magnitude is raised to 1e-19 so Log10 stays finite.
                    if (f == 0.0) f += 1.0E-19;
                    // Level relative to the row length plus 13.01. For example, magnitude 1024 in
                    // a 1024-point row gives 20*log10(1)+13.01 = 13.01.
                    f = 20 * Math.Log10(f / mData[j].Length) + 13.01;
                    temp += f.ToString(CultureInfo.InvariantCulture) + ",";
                }
                //AP
                for (int j = 0; j < mData.Length; ++j)
                {
                    double f = Math.Atan2(mData[j][i].im, mData[j][i].re);
                    temp += f.ToString(CultureInfo.InvariantCulture) + ",";
                }
                str.AppendLine(temp);
            }
            return str.ToString();
        }
    }

    internal class ComplexSaverWave:AbstractComplexDataSaver
    {
        internal ComplexSaverWave(ComplexDataBase saver)
            : base(saver)
        {
            Sufix = "Wave";
        }
        /// <summary>
        /// Writes linear magnitudes, one column per channel, with the same first-row length rule as
        /// the other savers.
        /// </summary>
        internal override string GetMessage()
        {
            int length = mData[0].Length;
            StringBuilder str = new StringBuilder(length);
            for (int i = 0; i < length; ++i)
            {
                string temp = string.Empty;
                //Power
                for (int j = 0; j < mData.Length; ++j)
                {
                    double f = mData[j][i].Mag();
                    temp += f.ToString(CultureInfo.InvariantCulture) + ",";
                }
                str.AppendLine(temp);
            }
            return str.ToString();
        }
    }

    internal class ComplexSaverLog : AbstractComplexDataSaver
    {
        internal ComplexSaverLog(ComplexDataBase saver)
            : base(saver)
        {
            Sufix = "Log";
        }
        internal override string GetMessage()
        {
            int length = mData[0].Length;
            StringBuilder str = new StringBuilder(length);
            for (int i = 0; i < length; ++i)
            {
                string temp = string.Empty;
                for (int j = 0; j < mData.Length; ++j)
                {
                    // Writes the real part of the library's base-2, degree-angle logarithm. Unlike
                    // the other savers, the number is formatted with the current culture through
                    // string concatenation.
                    temp += mData[j][i].Log(Complex.LogBase.BASE_2, Complex.LogAngle.ANGLE_DEG).re + ",";
                }
                str.AppendLine(temp);
            }
            return str.ToString();
        }
    }

    /// <summary>
    /// Save The data and its frequncy
    /// </summary>
    internal class BandFreqArray : IDataToBeSave
    {
        double[][] mData;
        double[] mFrequecies;

        public string FilePath
        {
            get
            {
                return  FileName;
            }
        }

        int[] mBandIndex;
        /// <summary>
        /// File fullname need to be save to
        /// </summary>
        internal string FileName { get; set; }
        /// <summary>
        /// Data which is need to be save
        /// </summary>
        internal double[][] Data
        {
            set
            {
                // Null is ignored. The clone copies only the outer array, so the row arrays stay
                // shared with the caller.
                if (value != null && value != null)
                    mData = (double[][])value.Clone();
            }
        }
        /// <summary>
        /// Frequencies corrisment to the data
        /// </summary>
        internal double[] Frequencies
        {
            set
            {
                if (value != null && value != null)
                    mFrequecies = (double[])value.Clone();
            }
        }
        /// <summary>
        /// Id of the bands
        /// </summary>
        internal int[] BandIndex
        {
            get
            {
                return mBandIndex;
            }
            set
            {
                // Stored by reference, not copied.
                if (value != null && value != null)
                    mBandIndex = value;
            }
        }

        internal bool WithFrequency { get; set; }
     
        /// <summary>
        /// Data must be set first, because the length scan reads mData's rows. The header of band
        /// indices and frequencies is written only when WithFrequency is on and both arrays are
        /// set.
        /// </summary>
        public virtual string FormatToString()
        {
            double[][] data=mData;
            //Get The maxium length of these data
            int maxlen=0;
            foreach (double[] dtan in data)
                maxlen = maxlen < dtan.Length ? dtan.Length : maxlen;

            StringBuilder str=null;

            if (WithFrequency && mFrequecies!=null)
                str=new StringBuilder(maxlen+1);
            else
                str = new StringBuilder(maxlen);

            //Build head for this part:BandIndex and Frequecny
            if (WithFrequency && mFrequecies != null && mBandIndex!=null)
            {
                //BandIndexs
                for (int j = 0; j < mBandIndex.Length; ++j)
                    str.Append(string.Format("{0},", mBandIndex[j]));
                str.Append("\n");
                for (int j = 0; j < mFrequecies.Length; ++j)
                    str.Append(string.Format("{0:f4},", mFrequecies[j]/1E6));
                str.Append("\n");
            }

            for (int i = 0; i < maxlen; i++)
            {
                for (int j = 0; j < data.Length; ++j)
                {
                    // Rows too short for index i are skipped, not padded, so later columns shift
                    // left. With rows of length 3 and 2, the third line holds only the first row's
                    // value.
                    if (i < data[j].Length)
                        str.Append(string.Format("{0:f10},", data[j][i]));

                }
                str.Append("\n");
            }

            return str.ToString();
        }
    }

    /// <summary>
    /// Abstract class used to generate complexDataprocesser,it will call to process after all befor save
    /// </summary>
    internal abstract class AbstractDataProcessor : ComplexDataBase
    {
        protected ComplexDataBase mDataProcessor;

        internal AbstractDataProcessor(ComplexDataBase processor)
        {
            mDataProcessor = processor;
        }

        /// <summary>
        /// Reading the upstream Data triggers its processing, and assigning it deep-copies the
        /// rows, so PostProcess can change mData in place without touching the upstream stage.
        /// IsCalled is set last, so if PostProcess throws, the stage is processed again on the next
        /// read.
        /// </summary>
        internal override void Process()
        {
            Data = mDataProcessor.Data;
            PostProcess();
            IsCalled = true;
        }

        internal abstract void PostProcess();
    }

    internal class SpectrumComplexSaver : AbstractDataProcessor
    {
        internal SpectrumComplexSaver(ComplexDataBase saver)
            : base(saver)
        {
            // The upstream suffix is read here, so it must be set before this constructor runs; an
            // unset one adds nothing.
            Sufix = mDataProcessor.Sufix+"Spec";
        }
        internal override void PostProcess()
        {
            for (int i = 0; i < mData.Length; ++i)
            {
                // Each row of this stage's copy is transformed in place, then its halves are
                // swapped.
                Dsp.fft(mData[i], mData[i].Length, 1);
                mData[i]=TransferSpectrum(mData[i]);
            }
        }

        /// <summary>
        /// 变换频谱数组，将数组的前半段和后半段调换位置
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private Complex[] TransferSpectrum(Complex[] data)
        {
            // Swaps the two halves. For [a,b,c,d], k is 2 and the result is [c,d,a,b].
            int M = data.Length;
            Complex[] data2 = new Complex[data.Length];
            int k = M / 2;
            for (int i = 0; i < k; i++)
                data2[k+i] = data[i];
            for (int i = k; i < M; i++)
                data2[i-k] = data[i];
            return data2;
        }
    }

    internal class TruncateProcessor : AbstractDataProcessor
    {
        internal TruncateProcessor(ComplexDataBase processer)
            : base(processer)
        {
            Sufix = mDataProcessor.Sufix + "Trunc";
        }
        /// <summary>
        /// Must be set before processing. It receives each row with its row index and returns the
        /// row that replaces it.
        /// </summary>
        internal Truncate TruncateMethod{get;set;}
        internal override void PostProcess()
        {
            for (int i = 0; i < mData.Length; ++i)
            {
                if (mData[i] != null)
                {
                    mData[i]=TruncateMethod(mData[i],i);
                }
            }
        }
    }

    internal static class GraphUtil
    {
        /// <summary>
        /// Converts each sample to dB relative to the array length, without the 13.01 offset used
        /// elsewhere. For example, magnitude 10 in a 10-point array gives 0; a zero magnitude is
        /// first raised to 1e-19.
        /// </summary>
        internal static double[] ConverToDouble(Complex[] tFilt)
        {
            double[] spec = new double[tFilt.Length];
            // Transfer to wave
            for (int i = 0; i < spec.Length; i++)
            {
                spec[i] = tFilt[i].Mag();
                if (spec[i] == 0)
                    spec[i] += 1E-19;
                spec[i] = 20 * Math.Log10(spec[i] / spec.Length);
            }
            return spec;
        }
    }
}
