namespace AldaTec.Query
{
	/// <summary>
	/// Defines the comparison of a property match expression.
	/// </summary>
	public enum QueryPropertyOperator
	{
		/// <summary>'=' or '=='</summary>
		EqualTo,

		/// <summary>'!=' or '!'</summary>
		NotEqualTo,

		/// <summary>'&gt;'</summary>
		GreaterThan,

		/// <summary>'&gt;='</summary>
		GreaterThanOrEqualTo,

		/// <summary>'&lt;'</summary>
		LessThan,

		/// <summary>'&lt;='</summary>
		LessThanOrEqualTo,

		/// <summary>':' (the value is contained in the property)</summary>
		Contains,

		/// <summary>'~' (the value is a pattern, '%' standing for any text)</summary>
		Like,

		/// <summary>The property starts with the value.</summary>
		StartsWith
	}
}
