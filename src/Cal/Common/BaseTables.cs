/*
 * Keeps one data object of type T and an array of per-table BaseTable<T> handlers that all share
 * one DataSet. GenerateTables clears the DataSet, has each handler add its named table tagged with
 * a TableNumber extended property, and fills its rows. GenerateRows refills rows without
 * rebuilding tables. The update methods find a table by that TableNumber tag and hand the edit to
 * the handler in slot TableNumber - 1, passing the data stored by the last generate call. mTables
 * must be assigned before any of these calls.
 */
using System.Data;
namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common
{
    /// <summary>
    /// Provides data encapsulation and management for a type T of data in tabular form for standard .NET DataTable/DataSets.  
    /// Each inherited class refines the methods of this object to support a specific calibration adds methods to generate and update tables.
    /// </summary>
    abstract class BaseTables<T>
    {
        protected T mData;

        internal T Data 
        {
            get { return mData; }
            set { mData = value; }
        }

        protected DataSet mDataSet;        
        /// <summary>
        /// Handler order matters: the update methods map table number N to mTables[N - 1], while
        /// GenerateRows(int, T) indexes the array directly.
        /// </summary>
        protected BaseTable<T>[] mTables;

        internal BaseTables(DataSet dataSet)
        {
            // A null dataSet is ignored and mDataSet stays null, but GenerateTables and the update
            // methods read it.
            if (dataSet != null)
            {
                this.mDataSet = dataSet;
            }
        }

        internal void GenerateTables(T data)
        {
            if (data == null)
            {
                return;
            }
            Data = data;
            // Clearing first lets each handler add its table by name again; adding a name that
            // still exists in the DataSet would throw.
            mDataSet.Tables.Clear();
            foreach (BaseTable<T> baseTable in mTables)
            {
                baseTable.GenerateTables(Data);
                baseTable.GenerateRows(Data); 
            }

        }

        internal void GenerateRows(T data)
        {
            if (data == null)
            {
                return;
            }
            Data = data;

            foreach (BaseTable<T> baseTable in mTables)
            {
                baseTable.GenerateRows(Data); 
            }

        }

        internal void GenerateRows(int tableIndex, T data)
        {
            if (data == null)
            {
                return;
            }
            Data = data;

            if (mTables[tableIndex] != null)
            {
                mTables[tableIndex].GenerateRows(Data);
            }
        }

        internal bool UpdateSingleValueFromTables(int tableNumber, int rowNumber, int ColumnNumber, double value)
        {
            bool updated = false;
            foreach(DataTable table in mDataSet.Tables)
            {
                // Table numbers are 1-based: for tableNumber 2 the matching DataTable is found
                // here and the edit goes to mTables[1]. The result stays false when no table
                // carries that number or the handler reports no change.
                if (tableNumber == (int)table.ExtendedProperties["TableNumber"])
                {
                    updated = mTables[tableNumber - 1].UpdateSingleValueFromTables(Data, rowNumber, ColumnNumber, value);
                    break;
                }
            }

            return updated;
        } // end UpdateSingleValueFromTables

        internal bool UpdateSingleRowFromTables(int tableNumber, int rowNumber, object[] values)
        {
            bool updated = false;
            foreach (DataTable table in mDataSet.Tables)
            {
                if (tableNumber == (int)table.ExtendedProperties["TableNumber"])
                {
                    updated = mTables[tableNumber - 1].UpdateSingleRowFromTables(Data, rowNumber, values);
                    break;
                }
            }

            return updated;
        } // end UpdateSingleRowFromTables

        internal bool UpdateSingleColumnFromTables(int tableNumber, int ColumnNumber, double[] values)
        {
            bool updated = false;
            foreach (DataTable table in mDataSet.Tables)
            {
                if (tableNumber == (int)table.ExtendedProperties["TableNumber"])
                {
                    updated = mTables[tableNumber - 1].UpdateSingleColumnFromTables(Data, ColumnNumber, values);
                    break;
                }
            }

            return updated;
        } // end UpdateSingleColumnFromTables

    } // end class BaseTables
}
