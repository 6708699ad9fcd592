namespace AldaTec.Common
{
	/// <summary>
	/// A boolean value that may also be undefined.
	/// </summary>
	public enum Tribool
	{
		/// <summary>
		/// The value is not defined.
		/// </summary>
		Undefined = -1,
		/// <summary>
		/// The value is false.
		/// </summary>
		False = 0,
		/// <summary>
		/// The value is true.
		/// </summary>
		True = 1
	}
}
