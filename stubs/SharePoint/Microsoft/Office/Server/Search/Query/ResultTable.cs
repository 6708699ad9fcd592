// Stand-in for SharePoint Server 2013: a table of search results, read row by row.
using System;
using System.Data;

namespace Microsoft.Office.Server.Search.Query
{
    public sealed class ResultTable
    {
        private readonly DataTableReader reader;

        internal ResultTable(string tableType, DataTable table, int totalRows)
        {
            this.TableType = tableType;
            this.Table = table;
            this.TotalRows = totalRows;
            this.reader = table.CreateDataReader();
        }

        public string TableType { get; private set; }

        public DataTable Table { get; private set; }

        public int TotalRows { get; private set; }

        /// <summary>
        /// Always true in this stub, whereas SharePoint reports false when TotalRows is only an
        /// estimate of the matching items.
        /// </summary>
        public bool IsTotalRowsExact
        {
            get { return true; }
        }

        public int RowCount
        {
            get { return this.Table.Rows.Count; }
        }

        public bool Read()
        {
            return this.reader.Read();
        }

        /// <summary>The column of the property; -1 when the results have no such column.</summary>
        public int GetOrdinal(string name)
        {
            return this.Table.Columns.IndexOf(name);
        }

        public string GetString(int ordinal)
        {
            object value = this.reader.GetValue(ordinal);
            return value == DBNull.Value ? null : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }

        public bool GetBoolean(int ordinal)
        {
            return Convert.ToBoolean(this.reader.GetValue(ordinal), System.Globalization.CultureInfo.InvariantCulture);
        }

        public DateTime GetDateTime(int ordinal)
        {
            return Convert.ToDateTime(this.reader.GetValue(ordinal), System.Globalization.CultureInfo.InvariantCulture);
        }

        public bool IsDBNull(int ordinal)
        {
            return this.reader.IsDBNull(ordinal);
        }
    }
}
