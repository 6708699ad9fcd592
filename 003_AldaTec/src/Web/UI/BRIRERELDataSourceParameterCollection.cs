namespace AldaTec.Web.UI
{
    #region Using Directives

    using System.Collections;
    using System.Collections.Generic;

    #endregion

    /// <summary>
    /// Represents a collection of parameters of a data source control. An object of this class can be added as a value
    /// of the SelectParameters property of the ASP.Net SqlDataSource or ObjectDataSource controls. This is an alternative
    /// for the framework native SqlDataSourceParameterCollection and ObjectDataSourceParameterCollection classes. The later
    /// two classes act as internal collection helper classes, however, and are difficult to instantiate programmatically. This
    /// is a special purpose class that provides all necessary functionality for data source controls and can be instantiated
    /// easily.
    /// </summary>
    public sealed class BRIRERELDataSourceParameterCollection : ICollection<BRIRERELDataSourceParameter>
    {
        #region Private Fields

        /// <summary>
        /// Backed by a List, so insertion order is preserved and duplicates and nulls are accepted.
        /// </summary>
        private readonly List<BRIRERELDataSourceParameter> _list;

        #endregion

        /// <summary>
        /// Default constructor.
        /// </summary>
        public BRIRERELDataSourceParameterCollection()
        {
            _list = new List<BRIRERELDataSourceParameter>();
        }

        #region Public Methods

        /// <summary>
        /// Adds a data source parameter into the collection.
        /// </summary>
        /// <param name="item">Parameter object.</param>
        public void Add(BRIRERELDataSourceParameter item)
        {
            // No check for duplicate names; two parameters with the same name are both kept.
            _list.Add(item);
        }

        /// <summary>
        /// Adds a data source parameter into the collection. This is a strongly typed version of the Add() method,
        /// which throws an exception in the .Net framework data source classes when it encounters an untyped parameter.
        /// </summary>
        /// <param name="name">Parameter name.</param>
        /// <param name="value">Parameter value.</param>
        public void Add(string name, object value)
        {
            // Creates an untyped parameter with only a name and value.
            _list.Add(new BRIRERELDataSourceParameter(name, value));
        }

        /// <summary>
        /// Removes all parameters from the data source control.
        /// </summary>
        public void Clear()
        {
            _list.Clear();
        }

        /// <summary>
        /// Returns true if the collection of data source parameters contains the given parameter.
        /// </summary>
        /// <param name="item">Data source parameter to look for.</param>
        /// <returns>True if the specified data source parameter was found in the collection.</returns>
        public bool Contains(BRIRERELDataSourceParameter item)
        {
            // BRIRERELDataSourceParameter does not override Equals, so matching is by reference. A
            // new parameter with the same name and value is not found.
            return _list.Contains(item);
        }

        /// <summary>
        /// Copies the contents of the data source parameter collection into the given array.
        /// </summary>
        /// <param name="array">Target array, into which to copy the collection.</param>
        /// <param name="arrayIndex">Starting array index.</param>
        public void CopyTo(BRIRERELDataSourceParameter[] array, int arrayIndex)
        {
            // List.CopyTo throws when the target array has too little room after arrayIndex.
            _list.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Returns the number of items in the collection.
        /// </summary>
        public int Count
        {
            get { return _list.Count; }
        }

        /// <summary>
        /// Returns always false indicating that it is NOT read-only.
        /// </summary>
        public bool IsReadOnly
        {
            // Always false, so Add, Remove and Clear are always allowed.
            get { return false; }
        }

        /// <summary>
        /// Removes the data source parameter from the collection.
        /// </summary>
        /// <param name="item">Data source parameter to remove.</param>
        /// <returns>True if the parameter was removed from the collection.</returns>
        public bool Remove(BRIRERELDataSourceParameter item)
        {
            // Removes only the first reference-equal occurrence.
            return _list.Remove(item);
        }

        /// <summary>
        /// Returns the enumerator over the parameters collection.
        /// </summary>
        /// <returns>Type parameter enumerator.</returns>
        public IEnumerator<BRIRERELDataSourceParameter> GetEnumerator()
        {
            // List enumerators fail if the collection is modified during enumeration.
            return _list.GetEnumerator();
        }

        /// <summary>
        /// Explicit non-generic implementation required by IEnumerable.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        #endregion
    }
}
