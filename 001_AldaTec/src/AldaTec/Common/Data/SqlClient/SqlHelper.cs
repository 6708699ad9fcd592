/*
 * Maps CLR types to SQL Server types and reads a table's column metadata without fetching any
 * rows. GetColumnMetaInfo quotes the table name through QuoteTableName, runs a schema-only SELECT
 * and hands the reader to BuildSchema. BuildSchema turns each schema row into an SqlColumnInfo and
 * sorts the results. GetDBType works on its own: it lets a SqlParameter turn a DbType into its
 * matching SqlDbType.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using AldaTec.Diagnostics;

namespace AldaTec.Common.Data.SqlClient
{
    /// <summary>
    /// Helper methods for mapping types to SQL Server types and for reading
    /// the column metadata of a table.
    /// </summary>
    public static class SqlHelper
    {
        private static readonly ILog logger = LogManager.GetLogger("SqlHelper");

        /// <summary>
        /// Mapping system type to sql dbtype
        /// </summary>
        /// <param name="theType">The Type to map</param>
        /// <returns>SqlDbType</returns>
        public static SqlDbType GetDBType(Type theType)
        {
            // The parameter exists only to do the mapping: assigning its DbType sets its
            // SqlDbType. For example, typeof(Int32) has the name "Int32", which parses to
            // DbType.Int32 and then reads back as SqlDbType.Int.
            SqlParameter p1 = new SqlParameter();
            System.ComponentModel.TypeConverter tc = System.ComponentModel.TypeDescriptor.GetConverter(p1.DbType);
            if (tc.CanConvertFrom(theType))
            {
                // The enum converter parses the type's short Name, not the Type itself, as a
                // DbType member name.
                p1.DbType = (DbType)tc.ConvertFrom(theType.Name);
            }
            else try
                {
                    p1.DbType = (DbType)tc.ConvertFrom(theType.Name);
                }
                catch (Exception ex)
                {
                    // A name that matches no DbType member, such as a custom class name, ends up
                    // here with the converter's error as the inner exception.
                    throw new ArgumentException("No SQL type maps the type " + theType.Name, "theType", ex);
                }
            return p1.SqlDbType;
        }

        public static SqlColumnInfoCollection GetColumnMetaInfo(SqlConnection con, string tableName)
        {
            SqlColumnInfo[] schema = null;
            SqlCommand dbCommand = null;
            bool conOpened = false;
            try
            {
                // The connection is opened only if it was closed, and conOpened records this. The
                // finally block then closes only a connection this method opened, so a caller's
                // open connection stays open.
                if (con.State == ConnectionState.Closed)
                {
                    con.Open();
                    conOpened = true;
                }

                dbCommand = con.CreateCommand();
                dbCommand.CommandText = "SELECT * FROM " + QuoteTableName(tableName);
                // SchemaOnly returns column information without reading any table rows, so the
                // call costs little even on large tables.
                using (SqlDataReader o = dbCommand.ExecuteReader(CommandBehavior.SchemaOnly))
                {
                    schema = BuildSchema(o);
                }
            }
            finally
            {
                if (dbCommand != null)
                    dbCommand.Dispose();
                if (conOpened)
                    con.Close();
            }
            return new SqlColumnInfoCollection(schema);
        }

        private static string QuoteTableName(string tableName)
        {
            if (string.IsNullOrEmpty(tableName))
                return tableName;

            // QuoteIdentifier wraps each part in brackets and doubles any ']' inside it. For
            // example, "dbo.[Orders]" splits into "dbo" and "[Orders]", the existing brackets are
            // stripped, and the result is "[dbo].[Orders]".
            SqlCommandBuilder builder = new SqlCommandBuilder();
            string[] nameParts = tableName.Split('.');
            for (int i = 0; i < nameParts.Length; i++)
                nameParts[i] = builder.QuoteIdentifier(nameParts[i].Trim().TrimStart('[').TrimEnd(']'));
            return string.Join(".", nameParts);
        }

        private static SqlColumnInfo[] BuildSchema(SqlDataReader reader)
        {
            System.Collections.Generic.List<SqlColumnInfo> tableSchema = new System.Collections.Generic.List<SqlColumnInfo>();

            DataTable schemaTable = reader.GetSchemaTable();

            foreach (DataRow row in schemaTable.Rows)
            {
                string columnName = (string)row["ColumnName"];
                // These casts assume the schema table's columns are filled in; a DBNull value in
                // any of them would make its cast throw.
                int ordinal = (int)row["ColumnOrdinal"];
                int size = (int)row["ColumnSize"];
                Type type = ((Type)row["DataType"]);
                string dbType = ((string)row["DataTypeName"]);
                bool allowNull = (bool)row["AllowDBNull"];
                bool isIdentity = (bool)row["IsIdentity"];
                bool isAutoIncrement = (bool)row["IsAutoIncrement"];
                bool isReadOnly = (bool)row["IsReadOnly"];

                System.Data.SqlDbType sqlDbType;

                switch (dbType)
                {
                    case "bigint": sqlDbType = SqlDbType.BigInt; break;
                    case "int": sqlDbType = SqlDbType.Int; break;
                    case "smallint": sqlDbType = SqlDbType.SmallInt; break;
                    case "tinyint": sqlDbType = SqlDbType.TinyInt; break;
                    case "decimal": sqlDbType = SqlDbType.Decimal; break;
                    // Both numeric and decimal map to SqlDbType.Decimal.
                    case "numeric": sqlDbType = SqlDbType.Decimal; break;
                    case "float": sqlDbType = SqlDbType.Float; break;
                    case "real": sqlDbType = SqlDbType.Real; break;
                    case "datetime": sqlDbType = SqlDbType.DateTime; break;
                    case "char": sqlDbType = SqlDbType.Char; break;
                    case "nchar": sqlDbType = SqlDbType.NChar; break;
                    case "varchar": sqlDbType = SqlDbType.VarChar; break;
                    case "nvarchar": sqlDbType = SqlDbType.NVarChar; break;
                    case "text": sqlDbType = SqlDbType.Text; break;
                    case "ntext": sqlDbType = SqlDbType.NText; break;
                    case "uniqueidentifier": sqlDbType = SqlDbType.UniqueIdentifier; break;
                    case "bit": sqlDbType = SqlDbType.Bit; break;
                    case "xml": sqlDbType = SqlDbType.Xml; break;
                    // Only the type names listed above are accepted. Any other column type, such
                    // as date or varbinary, makes the whole call throw, so no partial schema is
                    // returned.
                    default: string errorMessage = "Unsupported column type: {0}"; string msg = string.Format(errorMessage, dbType); throw new NotSupportedException(msg);
                }

                tableSchema.Add(new SqlColumnInfo(columnName, type, sqlDbType, ordinal, size, allowNull, isReadOnly, isIdentity, isAutoIncrement));
            }

            // Sorts the columns by each SqlColumnInfo's Position, so the returned array follows
            // that order whatever order the schema rows came in.
            tableSchema.Sort(delegate(SqlColumnInfo a, SqlColumnInfo b)
            {
                return a.Position.CompareTo(b.Position);
            });


            return tableSchema.ToArray();
        }
    }
}
