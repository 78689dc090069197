/*
 * Moves step-cal data back and forth between StepCalData and DataTables, with one table class for
 * each kind of data. Path data has six scalar columns and one row per channel. Filter responses
 * get a re/im column pair per channel and one row per frequency point. Poles and zeros get re/im
 * pairs per IF path, all poles first, with zero padding. Nulling DACs get one int column per IF
 * path and nulling frequency, and two reference values sit in a single row. In each class,
 * GenerateColumns fixes the column order that GenerateRows and the three Update methods rely on.
 * The Update methods write an edited cell, row or column back into StepCalData and return false
 * when indexes or inputs don't fit. TargetResponse chooses a TargetResponseCreatorBase by filter
 * name, and that creator builds a windowed complex response with a linear phase.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.ModularInstruments;
using Agilent.ModularInstruments.Core.DspLib;
using Agilent.CalTest.ModuleCommon;
using System.Data;
using System.Diagnostics.CodeAnalysis;


namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    /// <summary>
    /// Table with one row per entry of data.PathData and six fixed scalar columns.
    /// </summary>
    internal class StepCalTablePath : StepCalTableTableBase
    {
        internal StepCalTablePath(DataSet dataSet, int tableIndex, string name, IRxIFChannels cfg)
            : base(dataSet, tableIndex, name, cfg)
        {
        }

        /// <summary>
        /// The order of these columns defines the 0 to 5 column indexes used by all three Update
        /// methods below.
        /// </summary>
        protected override void GenerateColumns(StepCalData data)
        {
            mTable.Columns.Add("AttPre", typeof(int));
            mTable.Columns.Add("AttPost", typeof(int));
            mTable.Columns.Add("FullScaledBm", typeof(double));
            mTable.Columns.Add("LoFeedThrough", typeof(double));
            mTable.Columns.Add("Evm", typeof(double));
            mTable.Columns.Add("NormIndex", typeof(double));
        }

        /// <summary>
        /// Rows follow the enumeration order of PathData. The Update methods find a row's channel
        /// through mStepCfg.Pathes[rowNumber], so an edit reaches the displayed channel only when
        /// the two orders agree.
        /// </summary>
        internal override void GenerateRows(StepCalData data)
        {
            if (data == null)
                return;
            foreach (KeyValuePair<IRxIFChannel, IStepCalDataVersusPath> kv in data.PathData)
            {
                // Value order must match the columns added in GenerateColumns.
                object[] vlaue = {kv.Value.IFAttIndex.PreAtt,
                                  kv.Value.IFAttIndex.PostAtt,
                                  kv.Value.FullScaleDBm,
                                  kv.Value.LoFeedthrough,
                                  kv.Value.Evm,
                                  kv.Value.NormlIndex
                                 };
                mTable.Rows.Add(vlaue);
            }
        }

        /// <summary>
        /// Rejects null data, rows outside mStepCfg.Pathes, and columns outside 0 to 5. The
        /// incoming double is truncated for the int-valued columns, so 3.9 stored as AttPre becomes
        /// 3.
        /// </summary>
        internal override bool UpdateSingleValueFromTables(StepCalData data, int rowNumber, int ColumnNumber, double value)
        {
            if (data != null && rowNumber >= 0 && rowNumber < mStepCfg.Pathes.Count &&
                  ColumnNumber >= 0 && ColumnNumber < 6)
            {
                switch (ColumnNumber)
                {    /*"AttPre"*/
                    case 0: data.PathData[mStepCfg.Pathes[rowNumber]].IFAttIndex.PreAtt = (int)value;
                        break; /*"AttPost"*/
                    case 1: data.PathData[mStepCfg.Pathes[rowNumber]].IFAttIndex.PostAtt = (int)value;
                        break;
                    /*"FullScaledBm"*/
                    case 2: data.PathData[mStepCfg.Pathes[rowNumber]].FullScaleDBm = (double)value;
                        break;
                    /*"LoFeedThrough"*/
                    case 3: data.PathData[mStepCfg.Pathes[rowNumber]].LoFeedthrough = (double)value;
                        break;
                    /*"Evm"*/
                    case 4: data.PathData[mStepCfg.Pathes[rowNumber]].Evm = (double)value;
                        break;
                    /*"NormIndex"*/
                    case 5: data.PathData[mStepCfg.Pathes[rowNumber]].NormlIndex = (int)value;
                        break;

                }
                return true;
            }
            return false;

        }

        internal override bool UpdateSingleRowFromTables(StepCalData data, int rowNumber, object[] values)
        {
            if (data != null && rowNumber >= 0 && rowNumber < mStepCfg.Pathes.Count && values != null && values.Length >= data.PathData.Count)
            {
                /*"AttPre"*/
                data.PathData[mStepCfg.Pathes[rowNumber]].IFAttIndex.PreAtt =  (int)values[0];
                /*"AttPost"*/
                data.PathData[mStepCfg.Pathes[rowNumber]].IFAttIndex.PostAtt = (int)values[1];
                /*"FullScaledBm"*/
                data.PathData[mStepCfg.Pathes[rowNumber]].FullScaleDBm = (double)values[2];
                /*"LoFeedThrough"*/
                data.PathData[mStepCfg.Pathes[rowNumber]].LoFeedthrough = (double)values[3];
                /*"Evm"*/
                data.PathData[mStepCfg.Pathes[rowNumber]].Evm = (double)values[4];
                /*"NormIndex"*/
                data.PathData[mStepCfg.Pathes[rowNumber]].NormlIndex = (int)Convert.ToDouble(values[5]);
                return true;
            }
            return false;

        }
        /// <summary>
        /// Writes one column across all channels, matching values by position to PathData's
        /// enumeration order.
        /// </summary>
        internal override bool UpdateSingleColumnFromTables(StepCalData data, int ColumnNumber, double[] values)
        {
            if (data != null && ColumnNumber >= 0 && ColumnNumber < 6 &&
               values != null && values.Length >= data.PathData.Count)
            {
                // Advances once per channel, so values[0] goes to the first channel enumerated,
                // values[1] to the second, and so on.
                int count = 0;
                switch (ColumnNumber)
                {
                     /*"AttPre"*/
                    case 0: foreach (KeyValuePair<IRxIFChannel, IStepCalDataVersusPath> kv in data.PathData)
                            kv.Value.IFAttIndex.PreAtt = (int)values[count++];
                        break; /*"AttPost"*/
                    case 1: foreach (KeyValuePair<IRxIFChannel, IStepCalDataVersusPath> kv in data.PathData)
                        kv.Value.IFAttIndex.PostAtt = (int)values[count++];
                        break; 
                     /*"FullScaledBm"*/
                    case 2: foreach (KeyValuePair<IRxIFChannel, IStepCalDataVersusPath> kv in data.PathData)
                                kv.Value.FullScaleDBm =  values[count++];
                        break; 
                    /*"LoFeedThrough"*/
                    case 3: foreach (KeyValuePair<IRxIFChannel, IStepCalDataVersusPath> kv in data.PathData)
                            kv.Value.LoFeedthrough = values[count++];
                        break; 
                    /*"Evm"*/
                    case 4: foreach (KeyValuePair<IRxIFChannel, IStepCalDataVersusPath> kv in data.PathData)
                            kv.Value.Evm = values[count++];
                        break; 
                    /*"NormIndex"*/
                    case 5:foreach (KeyValuePair<IRxIFChannel, IStepCalDataVersusPath> kv in data.PathData)
                            kv.Value.NormlIndex = (int) values[count++];
                        break; 
                }
                return true;
            }

            return false;
        }

    }


    /// <summary>
    /// Table with a Re/IM column pair per channel and one row per frequency point of the response.
    /// </summary>
    internal class StepCalTableFilte : StepCalTableTableBase 
    {
        internal StepCalTableFilte(DataSet dataSet, int tableIndex, string name, IRxIFChannels cfg)
            : base(dataSet, tableIndex, name, cfg)
        {
        }

        protected override void GenerateColumns(StepCalData data)
        {
            if (data == null)
                return;
            foreach (KeyValuePair<IRxIFChannel, IStepCalDataVersusPath> kv in data.PathData)
            {
                // Names are the path and filter joined, for example "{IfPath}{IfFilters}Re", with
                // a matching "IM" column.
                string reColumnName = string.Format("{0}{1}Re", kv.Key.IfPath, kv.Key.IfFilters);
                string imColumnName = string.Format("{0}{1}IM", kv.Key.IfPath, kv.Key.IfFilters);
                mTable.Columns.Add(reColumnName, typeof(double));
                mTable.Columns.Add(imColumnName, typeof(double));
            }
        }

        /// <summary>
        /// Rows are read from data.Response. The Update methods instead write each channel's Filt
        /// array, mapping column pair i to mStepCfg.Pathes[i].
        /// </summary>
        internal override void GenerateRows(StepCalData data)
        {
            if (data == null)
                return;
            Complex[][] filte = data.Response;
            // The row count comes from the first response array, and every other response array is
            // indexed up to this length.
            int len = filte[0].Length;
            for (int freqIndex = 0; freqIndex < len; freqIndex++)
            {
                List<object> oList = new List<object>();
                // Add freq cols
                for (int i = 0; i < filte.Length; i++)
                {
                    // Each row interleaves re and im for each response array in turn, matching the
                    // column pairs.
                    oList.Add(filte[i][freqIndex].re);
                    oList.Add(filte[i][freqIndex].im);
                }
                mTable.Rows.Add(oList.ToArray());
            }
        }

        /// <summary>
        /// ColumnNumber / 2 picks the channel and the parity picks the part, even for re and odd
        /// for im. For example, column 5 maps to channel 2, imaginary part. The row must lie inside
        /// that channel's Filt array.
        /// </summary>
        internal override bool UpdateSingleValueFromTables(StepCalData data, int rowNumber, int ColumnNumber, double value)
        {
            if (data == null)
                return false;
            bool succ = false;
            int tempColumnNumber = ColumnNumber / 2;
            if (data.PathData.ContainsKey(mStepCfg.Pathes[tempColumnNumber]) && rowNumber >= 0 &&
                rowNumber < data.PathData[mStepCfg.Pathes[tempColumnNumber]].Filt.Length)
            {
                if (ColumnNumber % 2 == 0)
                    data.PathData[mStepCfg.Pathes[tempColumnNumber]].Filt[rowNumber].re = value;
                else
                    data.PathData[mStepCfg.Pathes[tempColumnNumber]].Filt[rowNumber].im = value;
                succ = true;
            }
            return succ;
        }

        /// <summary>
        /// Consumes two boxed doubles per channel in PathData order. A channel whose Filt is too
        /// short for rowNumber is skipped and does not advance the value index. Returns true if at
        /// least one channel was written.
        /// </summary>
        internal override bool UpdateSingleRowFromTables(StepCalData data, int rowNumber, object[] values)
        {
            if (data == null)
                return false;
            bool succ = false;
            if (values == null)
                return false;
            int tempColumnNumber = 0;
            foreach (KeyValuePair<IRxIFChannel, IStepCalDataVersusPath> kv in data.PathData)
            {
                if (rowNumber >= 0 && rowNumber < kv.Value.Filt.Length)
                {
                    kv.Value.Filt[rowNumber].re = (double)values[tempColumnNumber++];
                    kv.Value.Filt[rowNumber].im = (double)values[tempColumnNumber++];
                    succ = true;
                }
            }
            return succ;
        }

        /// <summary>
        /// Writes one re or im column of a channel's Filt, using the same column-pair mapping as
        /// the single-value update. values needs at least Filt.Length entries.
        /// </summary>
        internal override bool UpdateSingleColumnFromTables(StepCalData data, int ColumnNumber, double[] values)
        {
            bool succ = false;
            if (values == null || data == null)
                return false;
            int tempColumnNumber = ColumnNumber / 2;
            if (data.PathData.ContainsKey(mStepCfg.Pathes[tempColumnNumber]))
            {
                IStepCalDataVersusPath pathData = data.PathData[mStepCfg.Pathes[tempColumnNumber]];
                if (ColumnNumber % 2 == 0)
                    for (int i = 0; i < pathData.Filt.Length; i++)
                    {
                        data.PathData[mStepCfg.Pathes[tempColumnNumber]].Filt[i].re = values[i];
                    }
                else
                    for (int i = 0; i < pathData.Filt.Length; i++)
                    {
                        data.PathData[mStepCfg.Pathes[tempColumnNumber]].Filt[i].im = values[i];
                    }
                succ = true;
            }
            return succ;

        }
    }



    /// <summary>
    /// Table with a re/im pair for each IF path's poles, followed by a pair for each IF path's
    /// zeros. Row i holds the i-th pole and i-th zero of every path.
    /// </summary>
    internal class StepCalTablePoleZero : StepCalTableTableBase
    {
        internal StepCalTablePoleZero(DataSet dataSet, int tableIndex, string name, IRxIFChannels cfg)
            : base(dataSet, tableIndex, name, cfg)
        {
        }

        protected override void GenerateColumns(StepCalData data)
        {
            if (data == null)
                return;

            // Pole columns are added for every path before any zero column, for example
            // "HighIfPolesRE", "HighIfPolesIM", and then the next path.
            foreach (KeyValuePair<IfFrequencies, IStepCalDataVersusIFPathes> kv in data.IFPathData)
            {
                string columnPoleRe = string.Format("{0}PolesRE", kv.Key);
                string columnPoleIm = string.Format("{0}PolesIM", kv.Key);
                mTable.Columns.Add(columnPoleRe, typeof(double));
                mTable.Columns.Add(columnPoleIm, typeof(double));
            }
            // Zero columns follow all pole columns. The update methods use this split to tell
            // poles from zeros.
            foreach (KeyValuePair<IfFrequencies, IStepCalDataVersusIFPathes> kv in data.IFPathData)
            {
                string columnZeroRe = string.Format("{0}ZeroRE", kv.Key);
                string columnZeroIm = string.Format("{0}ZeroIM", kv.Key);
                mTable.Columns.Add(columnZeroRe, typeof(double));
                mTable.Columns.Add(columnZeroIm, typeof(double));
            }
        }

        /// <summary>
        /// Builds as many rows as the longest pole or zero array among paths that have both arrays.
        /// Shorter or null arrays are padded with zeros.
        /// </summary>
        internal override void GenerateRows(StepCalData data)
        {
            if (data == null)
                return;
            // If no path has both arrays, len stays at int.MinValue and no row is added.
            int len = int.MinValue;
            foreach (KeyValuePair<IfFrequencies, IStepCalDataVersusIFPathes> ifPath in data.IFPathData)
            {
                if (ifPath.Value.PoleAndZero.Pole != null && ifPath.Value.PoleAndZero.Zero != null)
                {
                    len = len < ifPath.Value.PoleAndZero.Pole.Length ? ifPath.Value.PoleAndZero.Pole.Length :len;
                    len = len < ifPath.Value.PoleAndZero.Zero.Length ? ifPath.Value.PoleAndZero.Zero.Length : len;
                }
            }
            for (int i = 0; i < len; i++)
            {
                List<object> oList = new List<object>();
                // Add pole cols
                for (int j = 0; j < mStepCfg.IFPaths.Length; j++)
                {
                    if (data.IFPathData[mStepCfg.IFPaths[j].IfPath].PoleAndZero.Pole != null &&
                        i < data.IFPathData[mStepCfg.IFPaths[j].IfPath].PoleAndZero.Pole.Length)
                    {
                        oList.Add(data.IFPathData[mStepCfg.IFPaths[j].IfPath].PoleAndZero.Pole[i].re);
                        oList.Add(data.IFPathData[mStepCfg.IFPaths[j].IfPath].PoleAndZero.Pole[i].im);
                    }
                    else
                    {
                        // The zero placeholder keeps later values in their column positions.
                        oList.Add(0);
                        oList.Add(0);
                    }
                }
                // Add zero cols
                for (int j = 0; j < mStepCfg.IFPaths.Length; j++)
                {
                    if (data.IFPathData[mStepCfg.IFPaths[j].IfPath].PoleAndZero.Zero != null &&
                        i < data.IFPathData[mStepCfg.IFPaths[j].IfPath].PoleAndZero.Zero.Length)
                    {
                        oList.Add(data.IFPathData[mStepCfg.IFPaths[j].IfPath].PoleAndZero.Zero[i].re);
                        oList.Add(data.IFPathData[mStepCfg.IFPaths[j].IfPath].PoleAndZero.Zero[i].im);
                    }
                    else
                    {
                        oList.Add(0);
                        oList.Add(0);
                    }
                }

                mTable.Rows.Add(oList.ToArray());
            }
        }

        /// <summary>
        /// Finds the path as tableCol = ColumnNumber / 2. Values below IFPathData.Count address
        /// poles, and larger ones, after subtracting the count, address zeros. Example with two IF
        /// paths: column 5 gives tableCol 2, which is zero side path 0, and the odd column makes it
        /// the imaginary part.
        /// </summary>
        internal override bool UpdateSingleValueFromTables(StepCalData data, int rowNumber, int ColumnNumber, double value)
        {
            if (data == null)
                return false;
            bool succ = false;
            int tableCol = ColumnNumber / 2;

            bool poleFlagTemp = (tableCol < data.IFPathData.Count);
            if (poleFlagTemp)
            {
                // Pole
                if (data.IFPathData.ContainsKey(mStepCfg.IFPaths[tableCol].IfPath) &&
                    data.IFPathData[mStepCfg.IFPaths[tableCol].IfPath].PoleAndZero.Pole != null &&
                    rowNumber < data.IFPathData[mStepCfg.IFPaths[tableCol].IfPath].PoleAndZero.Pole.Length &&
                    rowNumber >= 0)
                {
                    if (ColumnNumber % 2 == 0)
                        data.IFPathData[mStepCfg.IFPaths[tableCol].IfPath].PoleAndZero.Pole[rowNumber].re = value;
                    else
                        data.IFPathData[mStepCfg.IFPaths[tableCol].IfPath].PoleAndZero.Pole[rowNumber].im = value;
                    succ = true;
                }
            }
            else
            {
                // In this branch poleFlagTemp is false, so the path count is always subtracted
                // here.
                tableCol = poleFlagTemp ? tableCol : tableCol - data.IFPathData.Count;
                // Zero
                if (data.IFPathData.ContainsKey(mStepCfg.IFPaths[tableCol].IfPath) &&
                    data.IFPathData[mStepCfg.IFPaths[tableCol].IfPath].PoleAndZero.Zero != null &&
                    rowNumber < data.IFPathData[mStepCfg.IFPaths[tableCol].IfPath].PoleAndZero.Zero.Length &&
                    rowNumber >= 0)
                {
                    if ((ColumnNumber % 2) == 0)
                        data.IFPathData[mStepCfg.IFPaths[tableCol].IfPath].PoleAndZero.Zero[rowNumber].re = value;
                    else
                        data.IFPathData[mStepCfg.IFPaths[tableCol].IfPath].PoleAndZero.Zero[rowNumber].im = value;
                    succ = true;
                }
            }

            return succ;
        }

        /// <summary>
        /// Consumes boxed doubles in the same pole-then-zero order as GenerateRows. A path whose
        /// array is null or too short for rowNumber is skipped without consuming values. Always
        /// returns true.
        /// </summary>
        internal override bool UpdateSingleRowFromTables(StepCalData data, int rowNumber, object[] values)
        {
            if (data == null)
                return false;
            int valueIndex = 0;

            for (int columnIndex = 0; columnIndex < mStepCfg.IFPaths.Length; columnIndex++)
            {
                // Pole
                if (data.IFPathData[mStepCfg.IFPaths[columnIndex].IfPath].PoleAndZero.Pole != null &&
                    rowNumber < data.IFPathData[mStepCfg.IFPaths[columnIndex].IfPath].PoleAndZero.Pole.Length)
                {
                    data.IFPathData[mStepCfg.IFPaths[columnIndex].IfPath].PoleAndZero.Pole[rowNumber].re = (double)values[valueIndex++];
                    data.IFPathData[mStepCfg.IFPaths[columnIndex].IfPath].PoleAndZero.Pole[rowNumber].im = (double)values[valueIndex++];
                }
            }
            for (int columnIndex = 0; columnIndex < mStepCfg.IFPaths.Length; columnIndex++)
            {
                // Zero
                if (data.IFPathData[mStepCfg.IFPaths[columnIndex].IfPath].PoleAndZero.Zero != null &&
                    rowNumber < data.IFPathData[mStepCfg.IFPaths[columnIndex].IfPath].PoleAndZero.Zero.Length)
                {
                    data.IFPathData[mStepCfg.IFPaths[columnIndex].IfPath].PoleAndZero.Zero[rowNumber].re = (double)values[valueIndex++];
                    data.IFPathData[mStepCfg.IFPaths[columnIndex].IfPath].PoleAndZero.Zero[rowNumber].im = (double)values[valueIndex++];
                }
            }
            return true;
        }

        /// <summary>
        /// Uses the same pole/zero column split as the single-value update, but values.Length must
        /// equal the target array's length exactly or nothing is written.
        /// </summary>
        internal override bool UpdateSingleColumnFromTables(StepCalData data, int ColumnNumber, double[] values)
        {
            if (data == null)
                return false;

            bool succ = false;
            int tableCol = ColumnNumber / 2;

            bool poleFlagTemp = (tableCol < data.IFPathData.Count);
            if (poleFlagTemp)
            {
                // Pole
                if (data.IFPathData.ContainsKey(mStepCfg.IFPaths[tableCol].IfPath) &&
                    data.IFPathData[mStepCfg.IFPaths[tableCol].IfPath].PoleAndZero.Pole != null &&
                    values.Length == data.IFPathData[mStepCfg.IFPaths[tableCol].IfPath].PoleAndZero.Pole.Length)
                {
                    for (int i = 0; i < values.Length; i++)
                    {
                        if (ColumnNumber % 2 == 0)
                            data.IFPathData[mStepCfg.IFPaths[tableCol].IfPath].PoleAndZero.Pole[i].re = (double)values[i];
                        else
                            data.IFPathData[mStepCfg.IFPaths[tableCol].IfPath].PoleAndZero.Pole[i].im = (double)values[i];
                    }
                    succ = true;
                }
            }
            // The zero branch below also requires !poleFlagTemp, so a pole column never writes
            // into zeros.
            tableCol = poleFlagTemp ? tableCol : tableCol - data.IFPathData.Count;
            // Zero
            if (!poleFlagTemp && data.IFPathData.ContainsKey(mStepCfg.IFPaths[tableCol].IfPath) &&
                data.IFPathData[mStepCfg.IFPaths[tableCol].IfPath].PoleAndZero.Zero != null &&
                values.Length == data.IFPathData[mStepCfg.IFPaths[tableCol].IfPath].PoleAndZero.Zero.Length)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    if ((ColumnNumber % 2) == 0)
                        data.IFPathData[mStepCfg.IFPaths[tableCol].IfPath].PoleAndZero.Zero[i].re = (double)values[i];
                    else
                        data.IFPathData[mStepCfg.IFPaths[tableCol].IfPath].PoleAndZero.Zero[i].im = (double)values[i];
                }
                succ = true;
            }
            return succ;
        }
    }
    /// <summary>
    /// Table with one int column per IF path and nulling frequency. Each row is one index into the
    /// inner DAC arrays.
    /// </summary>
    internal class StepCalTableNulling : StepCalTableTableBase
    {
        internal StepCalTableNulling(DataSet dataSet, int tableIndex, string name, IRxIFChannels cfg)
            : base(dataSet, tableIndex, name, cfg)
        {
        }

        protected override void GenerateColumns(StepCalData data)
        {
            if (data == null)
                return;

            foreach (KeyValuePair<IfFrequencies, IStepCalDataVersusIFPathes> ifPath in data.IFPathData)
            {
                // Frequencies come from the global LO nulling configuration for this path, not
                // from data.
                foreach (double nullingFrequency in RxAlignConstant.RxAlignConfiguration.AlignLoNullingCfg.Get(ifPath.Key, false).NullingFrequency.Frequencies)
                {
                    // The frequency is rounded to whole MHz with Math.Round's default to-even
                    // rule, so 2.5e6 names a "2MHz" column and 3.5e6 a "4MHz" column.
                    string columnName = string.Format("{0}{1}MHzNullDac", ifPath.Key, Math.Round(nullingFrequency / 1e6));
                    mTable.Columns.Add(columnName, typeof(int));
                }
            }
        }

        /// <summary>
        /// NullingDac is indexed [column][row] per IF path. The row count comes from the first
        /// path's first column.
        /// </summary>
        internal override void GenerateRows(StepCalData data)
        {
            if (data == null)
                return;
            List<int[][]> pathData = new List<int[][]>();

            foreach (KeyValuePair<IfFrequencies, IStepCalDataVersusIFPathes> ifPath in data.IFPathData)
            {
                pathData.Add(ifPath.Value.NullingDac);
            }

            int[][][] d = pathData.ToArray();
            int len = d[0][0].Length;
            for (int i = 0; i < len; i++)
            {
                List<object> oList = new List<object>();
                // Add Nulling Dac cols
                for (int j = 0; j < d.Length; j++)
                {
                    for (int column = 0; column < d[j].Length; column++)
                    {
                        // Flattens path, then column, for the fixed row i, following the order
                        // GenerateColumns used.
                        oList.Add(d[j][column][i]);
                    }
                }
                mTable.Rows.Add(oList.ToArray());
            }
        }

        /// <summary>
        /// Locates the path by subtracting each path's column count until colNo falls inside one.
        /// With column counts 3 and 4, column 5 becomes column 2 of the second path. Returns true
        /// once the column is found, even when rowNumber is out of range and nothing is written.
        /// </summary>
        internal override bool UpdateSingleValueFromTables(StepCalData data, int rowNumber, int ColumnNumber, double value)
        {
            if (data == null)
                return false;
            bool succ = false;
            int colNo = ColumnNumber;
            foreach (KeyValuePair<IfFrequencies, IStepCalDataVersusIFPathes> ifPath in data.IFPathData)
            {
                if (colNo - ifPath.Value.NullingDac.Length < 0)
                {
                    if (ifPath.Value.NullingDac[colNo].Length > rowNumber && rowNumber >= 0)
                        ifPath.Value.NullingDac[colNo][rowNumber] = (int)value;
                    succ = true;
                    break;
                }
                colNo -= ifPath.Value.NullingDac.Length;
            }

            return succ;
        }

        /// <summary>
        /// Does no bounds checks. Values are consumed path by path and column by column and must be
        /// boxed ints.
        /// </summary>
        internal override bool UpdateSingleRowFromTables(StepCalData data, int rowNumber, object[] values)
        {
            if (data == null)
                return false;
            int columnIndex = 0;
            foreach (KeyValuePair<IfFrequencies, IStepCalDataVersusIFPathes> ifPath in data.IFPathData)
            {
                for (int col = 0; col < ifPath.Value.NullingDac.Length; col++)
                    ifPath.Value.NullingDac[col][rowNumber] = (int)values[columnIndex++];
            }
            return true;
        }

        /// <summary>
        /// Uses the same column lookup as the single-value update, then writes one entry of values
        /// per DAC row, truncated to int.
        /// </summary>
        internal override bool UpdateSingleColumnFromTables(StepCalData data, int ColumnNumber, double[] values)
        {
            if (data == null)
                return false;
            bool succ = false;
            int colNo = ColumnNumber;
            foreach (KeyValuePair<IfFrequencies, IStepCalDataVersusIFPathes> ifPath in data.IFPathData)
            {
                if (colNo - ifPath.Value.NullingDac.Length < 0)
                {
                    for (int i = 0; i < ifPath.Value.NullingDac[colNo].Length; i++)
                    {
                        ifPath.Value.NullingDac[colNo][i] = (int)values[i] ;
                    }
                    succ = true;
                    break;
                }
                colNo -= ifPath.Value.NullingDac.Length;
            }

            return succ;
        }
    }
    /// <summary>
    /// Single-row table holding the two StepCalData-level values.
    /// </summary>
    internal class StepCalTablePathOthers : StepCalTableTableBase
    {
        internal StepCalTablePathOthers(DataSet dataSet, int tableIndex, string name, IRxIFChannels cfg)
            : base(dataSet, tableIndex, name, cfg)
        {
        }

        protected override void GenerateColumns(StepCalData data)
        {
            mTable.Columns.Add("Ref10PhaseDetectVolts", typeof(double));
            mTable.Columns.Add("mAdcClockShift", typeof(double));
        }

        internal override void GenerateRows(StepCalData data)
        {
            if (data == null)
                return;
            mTable.Rows.Add(new object[] { data.Ref10PhaseDetectVolts, data.AdcClockShift });
        }

        /// <summary>
        /// Only row 0 and columns 0 and 1 exist. Column 0 is Ref10PhaseDetectVolts and column 1 is
        /// AdcClockShift.
        /// </summary>
        internal override bool UpdateSingleValueFromTables(StepCalData data, int rowNumber, int ColumnNumber, double value)
        {
            if (rowNumber != 0 ||
                ColumnNumber < 0 || ColumnNumber >= 2)
                return false;
            if (ColumnNumber == 0)
                data.Ref10PhaseDetectVolts = value;
            else
                data.AdcClockShift = value;
            return true;
        }

        internal override bool UpdateSingleRowFromTables(StepCalData data, int rowNumber, object[] values)
        {
            // Needs exactly two boxed doubles in column order.
            if (rowNumber != 0 || values == null || values.Length != 2)
                return false;
            int valueIndex = 0;
            data.Ref10PhaseDetectVolts = (double)values[valueIndex++];
            data.AdcClockShift = (double)values[valueIndex];
            return true;
        }

        internal override bool UpdateSingleColumnFromTables(StepCalData data, int ColumnNumber, double[] values)
        {
            // A column has one cell, so it takes a one-element array and reuses the single-value
            // update at row 0.
            if (ColumnNumber < 0 || ColumnNumber >= 2 ||
                values == null || values.Length != 1)
                return false;
            return UpdateSingleValueFromTables(data, 0, ColumnNumber, values[0]);
        }
    }

    /// <summary>
    /// Holds the shape parameters of a target response over nfreq bins. This class assigns only
    /// nfreq, and the other fields stay 0 unless set outside it.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
    [SuppressMessage("Microsoft.Design", "CA1032:ImplementStandardExceptionConstructors")]
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
    [SuppressMessage("Microsoft.Performance", "CA1814")]
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1")]
    [SuppressMessage("Microsoft.Reliability", "CA2007")]
    internal class TargetResponseCreatorBase
    {
        protected double alpha;
        protected double bw2;
        protected double center;
        protected double norm;
        protected double passBW;
        protected int nfreq;

        /// <summary>
        /// Rounds norm with the to-even rule, so 12.5 gives 12 and 12.6 gives 13.
        /// </summary>
        internal int normalizeIndex
        {
            get { return (int)Math.Round(norm); }
        }

        /// <summary>
        /// size is the number of frequency bins each generated response has.
        /// </summary>
        internal TargetResponseCreatorBase(int size)
        {
            nfreq = size;
        }

        /// <summary>
        /// Magnitude comes from a window of a bin's distance from center, raised to power. nn
        /// starts at phase norm*DelFreq and is multiplied by dd, which is phase -DelFreq, at each
        /// bin. Bin k therefore has phase (norm-k)*DelFreq, which is zero at bin norm.
        /// </summary>
        private Complex[] TargetResponse(double delay, int power, double alpha, 
            double bw2, double center, double norm)
        {
            Complex[] RespWin = new Complex[nfreq];
            // A delay of d bins becomes a phase step of d*2π/nfreq per bin.
            double DelFreq = delay * 2 * Math.PI / nfreq;
            Complex dd = new Complex(Math.Cos(DelFreq), -Math.Sin(DelFreq));
            double normDel = norm * DelFreq;
            Complex nn = new Complex(Math.Cos(normDel), Math.Sin(normDel));

            // Series coefficients for the transition band. Entry 0 is not used by the loop below.
            double[] win = {1, 1.45875529058, 0.543087184, 0.08816718498, 0.00390252806};

            for (int k=0;k<nfreq;k++ )
            {
                // a is below -1 inside the passband, between -1 and 1 in the transition band, and
                // above 1 outside. Example with center 100, bw2 40, alpha 0.25: k=100 gives a=-4,
                // so w=1, and k=150 gives a=1, where the series makes w close to 0.
                double a = (Math.Abs(k-center)/bw2-1)/alpha ;
                double w;
                if (a<-1)
                    w = 1;
                else if (a>1)
                    w=0;
                else
                {
                    // At a=-1 every sine term is 0, so y=2 and w=1, which meets the passband value
                    // without a jump.
                    double y = 1 - a;
                    for (int j=1;j<5;j++)
                    {
                        y=y-win[j]*Math.Sin(j*Math.PI*a)/(j*Math.PI) ;
                    }
                    w=y/2;
                }
                // Raises w to power. A power of 1 or less leaves w itself.
                double ww=w;
                for (int j=1;j<power;j++)
                {
                    ww=ww*w;
                }


                RespWin[k] = ww*nn;

                // Advances the phase by one bin after writing, so bin 0 gets the starting phase
                // norm*DelFreq.
                nn=nn*dd;
            }
            return RespWin;
        }

        /// <summary>
        /// Builds the response from the stored field values.
        /// </summary>
        internal Complex[] TargetResponse(double delay, int power)
        {
            return TargetResponse(delay, power, alpha, bw2, center, norm);
        }
    }

    /// <summary>
    /// Derived classes supply the filter-name lookup, the default name and the creator. This base
    /// class turns those into a response and its normalization index.
    /// </summary>
    [Serializable]
    internal abstract class TargetResponse
    {

        /// <summary>
        /// Get IFFitlerName by IFFreq and IFOutputFilter
        /// </summary>
        /// <param name="iffreq"> IF Freq</param>
        /// <param name="ifFilter"> IF OutputFilter</param>
        /// <returns> IFFilterName</returns>
        internal abstract string GetIFFilterName(IfFrequencies iffreq, IfOutputFilters ifFilter);

        /// <summary>
        /// Create Target Response for the given filter bandwidth
        /// </summary>
        /// <param name="bandwidth"> IF filter name</param>
        /// <param name="size"> spectrum size</param>
        /// <param name="delay"> </param>
        /// <param name="power"> </param>
        /// <param name="normIndex"> normIndex</param>
        /// <returns> TargetResponse</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1")]
        internal Complex[] CeateAndMakeTargetResponse(string bandwidth, int size, double delay, int power, ref int normIndex)
        {
            // Reset first so a missing creator reports index 0 together with a null response.
            normIndex = 0;
            // The creator is built for each call, and normIndex comes from that same creator.
            TargetResponseCreatorBase response = CreateTargetResponse(bandwidth, size);
            if (response != null)
            {
                normIndex = response.normalizeIndex;
                return response.TargetResponse(delay, power);
            }

            return null;
        }
        /// <summary>
        /// Resolves the filter name from the IF frequency and output filter, then delegates.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2")]
        internal Complex[] CeateAndMakeTargetResponse(IfFrequencies iffreq, IfOutputFilters ifFilter, int size, double delay, int power, ref int normIndex)
        {
            return CeateAndMakeTargetResponse(GetIFFilterName(iffreq, ifFilter), size, delay, power, ref normIndex);
        }
        /// <summary>
        /// Same as the overload above, but drops the normalization index.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1")]
        internal Complex[] CeateAndMakeTargetResponse(IfFrequencies iffreq, IfOutputFilters ifFilter, int size, double delay, int power)
        {
            int tempIndex=0;
            return CeateAndMakeTargetResponse(GetIFFilterName(iffreq, ifFilter), size, delay, power,ref tempIndex); 
        }

        /// <summary>
        /// Uses the derived class's default filter name.
        /// </summary>
        internal Complex[] CeateAndMakeDefaultTargetResponse(int size, double delay, int power, ref int normIndex)
        {
            return CeateAndMakeTargetResponse(DefaultFilterName, size, delay, power,ref normIndex);
        }

        /// <summary>
        /// Default filter, with the normalization index dropped.
        /// </summary>
        internal Complex[] CeateAndMakeDefaultTargetResponse(int size, double delay, int power)
        {
            int tempIndex = 0;
            return CeateAndMakeTargetResponse(DefaultFilterName, size, delay, power, ref tempIndex);
        }

        /// <summary>
        /// Builds a creator only to read its index. Returns 0 when the name yields no creator.
        /// </summary>
        internal int CreatAndGetNormalizedIndex(string bandwidth, int size)
        {
            TargetResponseCreatorBase response = CreateTargetResponse(bandwidth, size);
            if (response != null)
            {
                return response.normalizeIndex;
            }
            return 0;
        }

        internal int CreatAndGetNormalizedIndex(IfFrequencies iffreq, IfOutputFilters ifFilter, int size)
        {
            return CreatAndGetNormalizedIndex(GetIFFilterName(iffreq, ifFilter), size);
        }

        /// <summary>
        /// Returns null when the derived class has no response for the given filter name. Both
        /// callers above check for that.
        /// </summary>
        protected abstract TargetResponseCreatorBase CreateTargetResponse(string bandwidth, int size);

        protected abstract string DefaultFilterName { get;}

    }
}
