using System;
using System.Data;

namespace AldaTec.Common.Data.SqlClient
{
    /// <summary>
    /// Stores information about a column in an ADO.NET DataReader
    /// </summary>
    public sealed class SqlColumnInfo
    {
        /// <summary>
        /// Internal, so instances come only from this library; every value is fixed at
        /// construction.
        /// </summary>
        internal SqlColumnInfo( string name, Type dataType, SqlDbType dbDataType, int position, int size, bool nullable, bool readOnly, bool identity, bool autoIncrement )
        {
            // Values are stored exactly as given, with no validation of name, size or position.
            this.name = name;
            this.dataType = dataType;
            this.dbDataType = dbDataType;
            this.position = position;
            this.size = size;
            this.nullable = nullable;
            this.readOnly = readOnly;
            this.identity = identity;
            this.autoIncrement = autoIncrement;
        }

        /// <summary>
        /// Gets the name of the column.
        /// </summary>
        public string Name
        {
            get
            {
                return this.name;
            }
        }

        /// <summary>
        /// Gets the System.Type of the column.
        /// </summary>
        public Type DataType
        {
            get
            {
                return this.dataType;
            }
        }

        /// <summary>
        /// Gets the System.Data.SqlDbType of the column.
        /// </summary>
        public SqlDbType DbDataType
        {
            get
            {
                return this.dbDataType;
            }
        }

        /// <summary>
        /// Gets whether the column accepts nulls.
        /// </summary>
        public bool Nullable
        {
            get
            {
                return this.nullable;
            }
        }

        /// <summary>
        /// Gets the ordinal position of the column within the result set.
        /// </summary>
        public int Position
        {
            get
            {
                return this.position;
            }
        }

        /// <summary>
        /// Gets the max length size of the column.
        /// </summary>
        public int Size
        {
            get
            {
                return this.size;
            }
        }

        /// <summary>
        /// Gets whether the column is readonly.
        /// </summary>
        public bool IsReadonly
        {
            get
            {
                return this.readOnly;
            }
        }

        /// <summary>
        /// Gets whether the column is an IDENTITY column.
        /// </summary>
        public bool IsIdentity
        {
            get
            {
                return this.identity;
            }
        }

        /// <summary>
        /// Gets whether the column is an AUTO_INCREMENT column.
        /// </summary>
        public bool IsAutoIncement
        {
            get
            {
                return this.autoIncrement;
            }
        }

        /// <summary>
        /// All fields are readonly, so a column description never changes after it is built.
        /// </summary>
        private readonly string name;
        private readonly Type dataType;
        private readonly SqlDbType dbDataType;
        private readonly int position;
        private readonly bool nullable;
        private readonly int size;
        private readonly bool readOnly;
        private readonly bool identity;
        private readonly bool autoIncrement;
    }
}
