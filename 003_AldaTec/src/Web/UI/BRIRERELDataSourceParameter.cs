namespace AldaTec.Web.UI
{
    /// <summary>
    /// Represents a parameter of the data source control. An object of this class can be added into
    /// the SelectParameters property collection of the ASP.Net SqlDataSource or ObjectDataSource controls. The main
    /// difference from the embedded classes is that this class can store a pair of (name-value) rather than a quatriplet
    /// (name-value-type-direction) that is defined in the base parameter classes of ASP.Net. The later two arguments pairs
    /// are not needed.
    /// </summary>
    public class BRIRERELDataSourceParameter
    {
        #region Private Fields

        private readonly string _name;

        /// <summary>
        /// Set only through the constructor. Value is read-only but virtual, so a derived class can
        /// supply the value by overriding it.
        /// </summary>
        private object _value;

        #endregion

        /// <summary>
        /// Constructor that takes the requred parameter name.
        /// </summary>
        /// <param name="name">Parameter name.</param>
        public BRIRERELDataSourceParameter(string name)
        {
            // Value stays null with this constructor; Name is fixed for the object's lifetime.
            _name = name;
        }

        /// <summary>
        /// Constructor that takes the required name and the parameter value.
        /// </summary>
        /// <param name="name">Parameter name.</param>
        /// <param name="value">Parameter value.</param>
        public BRIRERELDataSourceParameter(string name, object value)
        {
            _name = name;
            _value = value;
        }

        #region Public Properties

        /// <summary>
        /// Return parameter name.
        /// </summary>
        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Returns parameter value.
        /// </summary>
        public virtual object Value
        {
            get { return _value; }
        }

        #endregion
    }
}
