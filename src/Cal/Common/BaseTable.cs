using System.Data;


namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common
{
    /// <summary>
    /// Provides data encapsulation and management of data in a standard table format of a .NET DataSet.  
    /// Each inherited class refines a specific (single) DataSet table and methods to generate that table and update from it.
    /// </summary>
    internal abstract class BaseTable<T>
    {
        protected DataSet mDataSet;
        protected DataTable mTable;
        internal int TableIndex { get; private set; }
        internal string TableName { get; private set; }

        internal BaseTable(DataSet dataSet, int tableIndex, string tableName)
        {
            if (dataSet != null)
            {
                this.mDataSet = dataSet;
                TableIndex = tableIndex;
                TableName = tableName;
            }
        }

        internal void GenerateTables(T data)
        {
            // Adding a table whose name already exists in the DataSet throws, so callers clear the
            // DataSet before regenerating.
            mTable = mDataSet.Tables.Add(TableName);
            // BaseTables routes updates by this property and expects mTables[TableNumber - 1] to
            // be this table, so TableIndex is one-based.
            mTable.ExtendedProperties.Add("TableNumber", TableIndex);
            GenerateColumns(data);

        }

        protected abstract void GenerateColumns(T data);
        internal abstract void GenerateRows(T data);

        internal abstract bool UpdateSingleValueFromTables(T data, int rowNumber, int ColumnNumber, double value);

        internal abstract bool UpdateSingleRowFromTables(T data, int rowNumber, object[] values);

        internal abstract bool UpdateSingleColumnFromTables(T data, int ColumnNumber, double[] values);
    }
}
