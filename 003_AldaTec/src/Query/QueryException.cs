namespace AldaTec.Query
{
	using System;

	/// <summary>
	/// Defines the exception raised when a query cannot be parsed or evaluated.
	/// </summary>
	[Serializable]
	public class QueryException :
		Exception
	{
		public QueryException()
		{
		}

		public QueryException(string message) :
			base(message)
		{
		}

		public QueryException(string message, Exception inner) :
			base(message, inner)
		{
		}
	}
}
