/*
 * Gathers complex attenuation responses arranged as path, then attenuation step, then samples, and
 * flattens them into the base class's mData through Process. Each IFATTResultsaver wraps another
 * saver: its constructor runs the wrapped saver's PreProcess, then keeps a copy of that saver's
 * response with null paths dropped. The compare and truncate subclasses then reshape their own
 * copy in PreProcess, so stages can be chained, each adding its text to Sufix.
 * IFATTTruncateAnlaycis runs a saver's PreProcess and turns every row of its response into a
 * per-row double array in Limitation.
 */
using System.Collections.Generic;
using System.Linq;
using Agilent.ModularInstruments.Core.DspLib;
using Agilent.ModularInstruments;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.DownConverter;
using System.Xml.Serialization;
using Agilent.MimeVia.ModuleDriver.TRxModule.Receiver;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    internal class IFATTResultsaverBase : ComplexDataBase
    {
        /// <summary>
        /// Indexed as [path][attenuation step][sample]; a null path is skipped wherever the array
        /// is walked.
        /// </summary>
        protected Complex[][][] mResponse;

        internal IFATTResultsaverBase()
        {
            Sufix = "IFAtt";
        }

        internal Complex[][][] Response
        {
            // A null value leaves the current response in place. Otherwise only the outer array is
            // cloned, so path and row arrays stay shared with the caller's array.
            set 
            {
                if (value != null)
                {
                    Get(value);
                } 
            }
            get
            {
                return mResponse;
            }
        }

        /// <summary>
        /// Allocates PathNumber by AttNumber rows and clones each row from the source, so later
        /// edits here never reach the data object.
        /// </summary>
        internal void Get(IFAttDataBase data)
        {
            mResponse = new Complex[data.PathNumber][][];
            for (int i = 0; i < mResponse.Length; i++)
            {
                mResponse[i] = new Complex[data.AttNumber][];
            }

            for (int i = 0; i < mResponse.Length; i++)
            {
                for (int j = 0; j < mResponse[i].Length; j++)
                {
                    mResponse[i][j] = (Complex[])data.Get(i, j).Clone();
                }
            }
        }

        private void Get(Complex[][][] data)
        {
            mResponse = (Complex[][][])data.Clone();
        }

        /// <summary>
        /// Null paths are dropped and the rest move down, so {A, null, B} becomes {A, B}. New path
        /// arrays are built and each row is cloned, so the result shares no row with the original.
        /// </summary>
        internal Complex[][][] GetACopy(Complex[][][] original)
        {
            if (original == null)
            {
                return null;
            }
            int size = 0;
            for (int i = 0; i < original.Length; i++)
            {
                if (original[i] != null)
                {
                    size++;
                }
            }
            Complex[][][] result = new Complex[size][][];
            int index = 0;
            for (int i = 0; i < original.Length; i++)
            {
                if (original[i] != null)
                {
                    result[index++] = new Complex[original[i].Length][];
                }
            }
            index = 0;
            for (int i = 0; i < original.Length; i++)
            {
                if (original[i] != null)
                {
                    for (int j = 0; j < original[i].Length; j++)
                    {
                        result[index][j] = (Complex[])original[i][j].Clone();
                    }
                    index++;
                }
            }

            return result;
        }


        /// <summary>
        /// The rows are flattened path by path after PreProcess, so two paths with three rows each
        /// give six entries in mData.
        /// </summary>
        internal override void Process()
        {
            List<Complex[]> temp = new List<Complex[]>();
            PreProcess();
            for (int i = 0; i < mResponse.Length; i++)
            {
                if (mResponse[i] != null)
                {
                    for (int j = 0; j < mResponse[i].Length; j++)
                    {
                        if (mResponse[i][j] != null)
                        {
                            temp.Add(mResponse[i][j]);
                        }
                    }
                }
            }
            mData = temp.ToArray();
        }

        internal virtual void PreProcess()
        {

        }
    }
    /// <summary>
    /// The wrapped saver is stored so that PreProcess can pull a fresh copy from it; this stage
    /// never writes into that saver's arrays.
    /// </summary>
    internal class IFATTResultsaver : IFATTResultsaverBase
    {
        private IFATTResultsaverBase processor;
        internal IFATTResultsaver(IFATTResultsaverBase dataProcessor)
        {
            processor = dataProcessor;
            // The wrapped stage is processed before copying, so this copy holds its finished
            // result.
            dataProcessor.PreProcess();
            Response = GetACopy(dataProcessor.Response);
        }

        internal override void PreProcess()
        {
            processor.PreProcess();
            Response = GetACopy(processor.Response);
        }

    }
    

    internal class IFATTresultsaverCompare : IFATTResultsaver
    {
        internal IFATTresultsaverCompare(IFATTResultsaverBase dataProcessor)
            : base(dataProcessor)
        {
            Sufix = dataProcessor.Sufix + "Com";
        }

        internal GetCompareIndex GetComparaIndex
        {
            set;
            get;
        }

        internal ReceiverModule receiver
        {
            set;
            get;
        }

        /// <summary>
        /// Divides each row of a path by that path's reference row, sample by sample.
        /// GetComparaIndex and receiver must be set before this runs. This override does not call
        /// the wrapped saver again.
        /// </summary>
        internal override void PreProcess()
        {
            for (int i = 0; i < mResponse.Length; i++)
            {
                if (mResponse[i] != null)
                {
                    // i is the position after GetACopy removed null paths, which can differ from
                    // the source path number.
                    int index = GetComparaIndex(i, receiver);
                    if (mResponse[i][index] != null )
                    {
                        // The reference row is cloned because it is divided as well. Without the
                        // clone, rows after it would be divided by ones. For example, a reference
                        // of [2, 4] turns a row of [4, 8] into [2, 2], and the reference itself
                        // becomes [1, 1].
                        Complex[] cmp = (Complex[])mResponse[i][index].Clone();
                        for (int j = 0; j < mResponse[i].Length; j++)
                        {
                            if (mResponse[i][j] != null)
                            {
                                for (int k = 0; k < mResponse[i][j].Length; k++)
                                {
                                    mResponse[i][j][k] /= cmp[k];
                                }
                            }
                        }
                    }
                }
            }
        }
    }


    internal class IFATTresultsaverTruncate : IFATTResultsaver
    {
        internal IFATTresultsaverTruncate(IFATTResultsaverBase dataProcessor)
            : base(dataProcessor)
        {
            Sufix = dataProcessor.Sufix + "Trunc";
        }

        internal Truncate TruncateMethod
        {
            set;
            get;
        }

        /// <summary>
        /// TruncateMethod must be set first. Like the compare stage, this override works only on
        /// its own copy.
        /// </summary>
        internal override void PreProcess()
        {
            for (int i = 0; i < mResponse.Length; i++)
            {
                if (mResponse[i] != null)
                {
                    for (int j = 0; j < mResponse[i].Length; j++)
                    {
                        if (mResponse[i] != null)
                        {
                            // The delegate gets all the rows of one path plus its position, and
                            // its return value replaces that path.
                            mResponse[i] = TruncateMethod(mResponse[i], i);
                        }
                    }
                }
            }
        }
    }

    internal class IFATTTruncateAnlaycis
    {
        internal IFATTTruncateAnlaycis(IFATTResultsaverBase dataProcessor)
        {
            this.dataProcessor = dataProcessor;
            Sufix = dataProcessor.Sufix + "Limits";
        }

        internal string Sufix
        {
            get;
            set;
        }

        
        private IFATTResultsaverBase dataProcessor;
        internal double[][][] Limitation
        {
            get;
            private set;
        }
        /// <summary>
        /// The result uses the same compaction as GetACopy, so its first index counts only non-null
        /// paths.
        /// </summary>
        internal void Process()
        {
            dataProcessor.PreProcess();
            // This is the saver's own array, not a copy, so it reflects what its PreProcess just
            // did.
            Complex[][][] response = dataProcessor.Response;
            mSize = 0;
            mAttNumber = 0;
            for (int i = 0; i < response.Length; i++)
            {
                if (response[i] != null)
                {
                    mSize++;
                    // Keeps the longest row count, so paths with 3 and 5 steps give 5.
                    mAttNumber = mAttNumber > response[i].Length ? mAttNumber : response[i].Length;
                }
            }
            double[][][] limit = new double[mSize][][];
            int index = 0;
            for (int i = 0; i < response.Length; i++)
            {
                if (response[i] != null)
                {
                    limit[index++] = new double[response[i].Length][];
                }
            }
            index = 0;
            for (int i = 0; i < response.Length; i++)
            {
                if (response[i] != null)
                {
                    for (int j = 0; j < response[i].Length; j++)
                    {
                        // Each row is reduced on its own by AlignCommonMethod.GetMaxMin, keeping
                        // the path and step layout.
                        limit[index][j] = AlignCommonMethod.GetMaxMin(response[i][j]);
                    }
                    index++;
                }

            }

            // Only the outer array is cloned, so Limitation and the local array share their inner
            // arrays.
            Limitation = (double[][][])limit.Clone();
        }

        private int mSize;
        private int mAttNumber;
    }

}
