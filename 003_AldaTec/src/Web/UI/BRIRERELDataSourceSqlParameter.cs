namespace AldaTec.Web.UI
{
    using System.Data;

    /// <summary>
    /// Represents a parameter of the data source control. An object of this class can be added into
    /// the SelectParameters property collection of the ASP.Net SqlDataSource or ObjectDataSource controls. This parameter explicitly
    /// adds the [SqlDbType] to reflect the original .Net parameter type definition.
    /// </summary>
    public class BRIRERELDataSourceSqlParameter : BRIRERELDataSourceParameter
    {
        #region Private Fields

        private readonly SqlDbType _dbType;

        private readonly int _size;

        #endregion

        #region Public Constructors

        /// <summary>
        /// Constructor that takes two required arguments.
        /// </summary>
        /// <param name="name">Parameter name.</param>
        /// <param name="dbType">Parameter type.</param>
        public BRIRERELDataSourceSqlParameter(string name, SqlDbType dbType)
            : base(name)
        {
            // Size is 0 when not supplied, and Value stays null with this constructor.
            _dbType = dbType;
            _size = 0;
        }

        /// <summary>
        /// Constructor that takes the required parameter name, type, and maximum size of the value (in bytes).
        /// </summary>
        /// <param name="name">Parameter name.</param>
        /// <param name="dbType">Parameter type.</param>
        /// <param name="size">Maximum size of the value.</param>
        public BRIRERELDataSourceSqlParameter(string name, SqlDbType dbType, int size)
            : base(name)
        {
            // Size is stored as given without range checks.
            _dbType = dbType;
            _size = size;
        }

        /// <summary>
        /// Constructor that takes the required name, value, and type.
        /// </summary>
        /// <param name="name">Parameter name.</param>
        /// <param name="value">Parameter value.</param>
        /// <param name="dbType">Parameter type.</param>
        public BRIRERELDataSourceSqlParameter(string name, object value, SqlDbType dbType)
            : base(name, value)
        {
            // Value comes before the type here, which separates this overload from the
            // name-and-type constructor.
            _dbType = dbType;
            _size = 0;
        }

        /// <summary>
        /// Constructor that takes the required name, value, type, and the maximum size.
        /// </summary>
        /// <param name="name">Parameter name.</param>
        /// <param name="value">Parameter value.</param>
        /// <param name="dbType">Parameter type.</param>
        /// <param name="size">Maximum size of the value.</param>
        public BRIRERELDataSourceSqlParameter(string name, object value, SqlDbType dbType, int size)
            : base(name, value)
        {
            _dbType = dbType;
            _size = size;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Returns the parameter type.
        /// </summary>
        public SqlDbType DbType
        {
            // Type and size are read-only and fixed at construction; only Value can vary, through
            // the base class's virtual property.
            get { return _dbType; }
        }

        /// <summary>
        /// Returns the maximum allowed value size.
        /// </summary>
        public int Size
        {
            get { return _size; }
        }

        #endregion
    }
}
