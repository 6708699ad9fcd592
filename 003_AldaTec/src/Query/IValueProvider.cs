namespace AldaTec.Query
{
	/// <summary>
	/// Supplies the values of named properties a query expression is evaluated against.
	/// </summary>
	public interface IValueProvider
	{
		/// <summary>
		/// Gets the value of the named property.
		/// </summary>
		/// <param name="name">Name of the property.</param>
		/// <param name="value">The value, or <c>null</c>.</param>
		/// <returns><c>true</c> if the property exists; otherwise <c>false</c>.</returns>
		bool TryGetValue(string name, out object value);
	}
}
