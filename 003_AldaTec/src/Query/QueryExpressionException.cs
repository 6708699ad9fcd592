namespace AldaTec.Query
{
	/// <summary>
	/// Defines a general exception type that can occur during 
	/// query expression parsing.
	/// </summary>
	public class QueryExpressionException :
		QueryException
	{
		#region Variables

		/// <summary>
		/// The text of the query that failed to parse, kept so it can be reported.
		/// </summary>
		private readonly string expr;

		#endregion // Variables

		#region Constructors

		/// <summary>
		/// Constructs a new instance of the <see cref="QueryExpressionException"/> type.
		/// </summary>
		/// <param name="expression">The expression being parsed.</param>
		public QueryExpressionException(string expression)
		{
			// This constructor passes no message to the base exception.
			this.expr = expression;
		}

		/// <summary>
		/// Constructs a new instance of the <see cref="QueryExpressionException"/> type.
		/// </summary>
		/// <param name="expression">The expression being parsed.</param>
		/// <param name="message">The message associated with this exception.</param>
		public QueryExpressionException(string expression, string message) :
		base(message)
		{
			this.expr = expression;
		}

		#endregion // Constructors

		#region Properties

		/// <summary>
		/// Gets the value of the expression being parsed.
		/// </summary>
		public string Expression
		{
			get
			{
				return this.expr;
			}
		}

		#endregion // Properties
	}
}
