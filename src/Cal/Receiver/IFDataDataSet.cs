/*
 * Presents another IFAttDataBase as a DataSet, with one table per path, a Re column and an Im
 * column per attenuator, and one row per data point. Edits through SetRow, SetColumn and SetSingle
 * write only to the wrapped data. RefreshTables or RefreshTable then rebuild the rows from that
 * data. GenerateTables needs GetTableNames set; BWNumber decides how a table index maps to a path.
 */
using System;
using System.Linq;
using System.Data;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{  
    class IFDataDataSet: IFAttDataBase
    {
        IFAttDataBase mIFDatas;
        DataSet mDataSet;

        internal IFDataDataSet(DataSet dataset, IFAttDataBase datas)
        {
            mIFDatas = datas;
            mDataSet = dataset;
        }

        #region generate tabls
        void SetSingleRe(int pathIndex, int AttIndex, int dataIndex, double value)
        {
            mIFDatas.SetRe(pathIndex, AttIndex, dataIndex, value);
        }

        void SetSingleIm(int pathIndex, int AttIndex, int dataIndex, double value)
        {
            mIFDatas.SetIm(pathIndex,AttIndex,dataIndex, value);
        }

        void SetColumnRe(int pathIndex, int AttIndex, double[] values)
        {
            for (int i = 0; i < values.Length; i++)
            {
                mIFDatas.SetRe(pathIndex, AttIndex, i, values[i]);
            }
        }

        void SetColumnIm(int pathIndex, int AttIndex, double[] values)
        {
            for (int i = 0; i < values.Length; i++)
            {
                mIFDatas.SetIm(pathIndex, AttIndex, i, values[i]);
            }
        }

        /// <summary>
        /// Indices at or above BWNumber are shifted down by it. For example, with BWNumber 2, table
        /// 3 maps to path 1, and table 1 stays path 1.
        /// </summary>
        int GetPathIndex(int tableIndex)
        {
            if (tableIndex < BWNumber)
            {
                return tableIndex;
            }
            else
            {
                return tableIndex - BWNumber;
            }
        }

        /// <summary>
        /// Does nothing when no data is wrapped or the data was never created. Otherwise it
        /// discards all existing tables and rebuilds them. Columns are added in ATTj_Re, ATTj_Im
        /// pairs, which is the order SetColumn and SetSingle decode.
        /// </summary>
        internal void GenerateTables()
        {
            if (mIFDatas == null || isCreated == false)
            {
                return;
            }

            mDataSet.Tables.Clear();                      
            for (int i = 0; i < PathNumber; i++)
            {
                DataTable table = mDataSet.Tables.Add(GetTableNames(i));
                // Stored 1-based; GeneratRows reads it back to find the path, so only tables made
                // here can be filled.
                table.ExtendedProperties.Add("TableNumber", i + 1);
                for (int j = 0; j < AttNumber; j++)
                {
                    table.Columns.Add("ATT" + j.ToString() + "_Re", typeof(double));
                    table.Columns.Add("ATT" + j.ToString() + "_Im", typeof(double));
                }
                GeneratRows(table);
            }
        }

        /// <summary>
        /// Each row holds AttNumber * 2 values, interleaved Re then Im for attenuator 0, 1, and so
        /// on, all for point i.
        /// </summary>
        internal void GeneratRows(DataTable table)
        {
            for (int i = 0; i < DataNumber; i++)
            {
                 object[] values = new object[AttNumber*2];
                 int j = GetPathIndex((int)table.ExtendedProperties["TableNumber"] - 1);
                 {
                     long attNumber = 0, attNumber2 = 0;
                     while (attNumber < AttNumber)
                     {
                         values[attNumber2] = mIFDatas.GetRe(j, (int)attNumber, i);
                         attNumber2++;
                         values[attNumber2] = mIFDatas.GetIm(j, (int)attNumber, i);
                         attNumber2++;
                         attNumber++;
                     }
                 }
                 table.Rows.Add(values);
            }
        
        }

        /// <summary>
        /// values must hold 2 * AttNumber entries in the same interleaved order. Each must be a
        /// boxed double, since unboxing a different type throws. The table itself is not updated.
        /// </summary>
        internal void SetRow(int tableIndex, int dataIndex, object[] values)
        {
            int j = GetPathIndex(tableIndex);
            {
                int attNumber = 0, attNumber2 = 0;
                while (attNumber < AttNumber)
                {
                    mIFDatas.SetRe(j, attNumber, dataIndex, (double)values[attNumber2]);
                    attNumber2++;
                    mIFDatas.SetIm(j, attNumber, dataIndex, (double)values[attNumber2]);
                    attNumber2++;
                    attNumber++;
                }
            }
        }

        /// <summary>
        /// Decodes a table column into attenuator and part. For example, column 5 is attenuator 2,
        /// and odd means Im. It writes one entry per value, starting at point 0.
        /// </summary>
        internal void SetColumn(int tableIndex, int ColumnIndex, double[] Values)
        {            
            int pathIndex = GetPathIndex(tableIndex);             
            int attIndex = ColumnIndex / 2;
            int remaind = ColumnIndex % 2;
            if( remaind == 0)
            {
                SetColumnRe(pathIndex, attIndex, Values);
            }
            else
            {
                SetColumnIm(pathIndex, attIndex, Values);
            }
        }

        /// <summary>
        /// Uses the same column decoding as SetColumn, for a single point.
        /// </summary>
        internal void SetSingle(int tableNumber, int rowNumber, 
            int ColumnNumber,  double value)
        {
            int pathIndex = GetPathIndex(tableNumber);            
            int attIndex = ColumnNumber / 2;
            int remaind = ColumnNumber % 2;
            if (remaind == 0)
            {
                SetSingleRe(pathIndex, attIndex, rowNumber, value);
            }
            else
            {
                SetSingleIm(pathIndex, attIndex, rowNumber, value);
            }
        }

        internal bool ResetTables()
        {
            ResetTable(1);      // resets every path's data and redraws every table
            return true;
        }

        internal bool ResetTable(int tableNumber)
        {
            // tableNumber is 1-based and only gates the call. Reset acts on the whole wrapped
            // store.
            long dataTableNumber = tableNumber - 1;
            if(dataTableNumber >=0 && mDataSet.Tables.Count > dataTableNumber)
            {
                mIFDatas.Reset();
                RefreshTables();
                return true;
            }
            return false;
        }

        internal bool RefreshTables()
        {
            if (mDataSet != null)
            {
                for (int i = 0; i < mDataSet.Tables.Count; i++)
                {
                    RefreshTable(i + 1);
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Clears and refills the rows of one 1-based table while keeping its columns. The data's
        /// AttNumber must therefore still match the columns built by GenerateTables.
        /// </summary>
        internal bool RefreshTable(int tableNumber)
        {
            if (mDataSet != null)
            {
                int dataTableNumber = tableNumber - 1;
                if (dataTableNumber >= 0 && mDataSet.Tables.Count > dataTableNumber)
                {
                    mDataSet.Tables[tableNumber - 1].Rows.Clear();
                    GeneratRows(mDataSet.Tables[tableNumber - 1]);
                    return true;
                }
                return false;
            }
            else
            {
                return false;
            }
        }
        #endregion

        #region property 

        internal override int DataNumber
        {
            get { return mIFDatas.DataNumber; }
        }

        internal override int AttNumber
        {
            get { return mIFDatas.AttNumber; }
        }

        internal override int PathNumber
        {
            get { return mIFDatas.PathNumber; }
        }

        internal int BWNumber{ get; set; }

        internal override bool isCreated
        {
            get
            {
                return mIFDatas.isCreated;
            }
        }

        internal TableName GetTableNames
        {
            get;
            set;
        }
        #endregion

        internal override bool Create()
        {
            return true;
        }
    }
}
