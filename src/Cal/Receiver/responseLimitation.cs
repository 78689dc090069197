/*
 * ResponseLimitation reduces every non-null complex dataset held by a ComplexDataBase to the row
 * GetMaxMin returns. LimitationChecker triggers that reduction on first use, then writes the rows
 * as text or throws on the first row outside its limits. FullScaleSaver writes full-scale values
 * under a fixed file name, and both savers expose their text through IDataToBeSave.
 */
namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;
    using System;
    using System.Text;

    internal class ResponseLimitation
    {

        ComplexDataBase mSaver;
        double[][] mLimitation;

        internal ResponseLimitation(ComplexDataBase saver)
        {
            mSaver = saver;
            this.Sufix = mSaver.Sufix + "Limits";
        }

        internal string Sufix { get; set; }

        internal double[][] Limitation { get; private set; }

        internal void Process()
        {
            // Makes two passes: it counts the non-null datasets, then fills a result array of
            // exactly that size with no gaps. Data of [a, null, b] yields two rows, and row 1
            // comes from b.
            var number = 0;
            var complexData = mSaver.Data;
            for (int i = 0; i < complexData.Length; i++)
            {
                if (mSaver.Data[i] != null)
                {
                    number++;
                }
            }

            var results = new double[number][];
            var index = 0;
            for (int i = 0; i < complexData.Length; i++)
            {
                if (complexData[i] != null)
                {
                    results[index++] = complexData[i].GetMaxMin();
                }
            }

            Limitation = (double[][])results.Clone();
        }


    }

    internal class LimitationChecker : IDataToBeSave
    {
        ResponseLimitation mProcessor;

        internal double UpLevelLimits { get; set; }
        internal double DownLevelLimits { get; set; }
        internal double DeltaLimits { get; set; }
        internal string Message { get; private set; }

        internal LimitationChecker(ResponseLimitation processor)
        {
            mProcessor = processor;
        }

        public string FilePath
        {
            get { return mProcessor.Sufix; }
        }

        public string FormatToString()
        {
            // Processing happens only while Limitation is null. Changes to the saver's data after
            // the first call are not picked up.
            if (mProcessor.Limitation == null)
            {
                mProcessor.Process();
            }

            // This loop only counts the rows; the count serves as the builder's initial capacity.
            var size = 0;
            for (int i = 0; i < mProcessor.Limitation.Length; i++)
            {
                size++;
            }


            var mStringBuder = new StringBuilder(size);
            for (int i = 0; i < mProcessor.Limitation.Length; i++)
            {
                // Each row needs at least three values and is written with four decimals and a
                // trailing comma.
                mStringBuder.AppendLine(string.Format("{0:F4},{1:F4},{2:F4},", mProcessor.Limitation[i][0], mProcessor.Limitation[i][1], mProcessor.Limitation[i][2]));
            }

            this.Message = mStringBuder.ToString();
            return this.Message;
        }
        internal void Validate()
        {
            if (mProcessor.Limitation == null)
            {
                mProcessor.Process();
            }
            for (int i = 0; i < mProcessor.Limitation.Length; i++)
            {
                // Element 0 is checked against the upper limit, element 1 against the lower limit,
                // and the magnitude of element 2 against the delta. With DeltaLimits 0.5, a row
                // ending in -0.7 fails. Limits left unset are 0.
                if (mProcessor.Limitation[i][0] > this.UpLevelLimits || mProcessor.Limitation[i][1] < this.DownLevelLimits || Math.Abs(mProcessor.Limitation[i][2]) > this.DeltaLimits)
                {
                    // The reported index counts only non-null datasets, as compacted by Process.
                    throw new Exception(string.Format("Limits checking fail! @ {0}, {1}, {2}, {3},", i, mProcessor.Limitation[i][0], mProcessor.Limitation[i][1], mProcessor.Limitation[i][2]));
                }
            }
        }

    }

    internal class FullScaleSaver : IDataToBeSave
    {
        double[] tFullScale;

        public double[] FullSacle {
            // Both accessors copy the array, so callers and this saver never share storage.
            get { return (double[])tFullScale.Clone(); }
            set { tFullScale = (double[])value.Clone(); }
        }

        public string FilePath
        {
            get { return "StepCalFullScaleDbm"; }
        }

        public string FormatToString()
        {
            string tmpStr = string.Empty;
            // Every value is followed by a comma, so {-6, -5.5} becomes "-6,-5.5,".
            for (int i = 0; i < this.tFullScale.Length; i++)
            {
                tmpStr += this.tFullScale[i].ToString() + ",";
            }
            return tmpStr;
        }
    }
}
