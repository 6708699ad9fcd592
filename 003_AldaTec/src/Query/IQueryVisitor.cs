namespace AldaTec.Query
{
	/// <summary>
	/// Defines a visitor of the query model: one method per kind of query element.
	/// </summary>
	public interface IQueryVisitor
	{
		/// <summary>
		/// Visits the specified <see cref="Query"/> instance.
		/// </summary>
		void Visit(Query query, object data);

		/// <summary>
		/// Visits the specified <see cref="QueryColumn"/> instance.
		/// </summary>
		void Visit(QueryColumn column, object data);

		/// <summary>
		/// Visits the specified <see cref="QueryAndExpression"/> instance.
		/// </summary>
		void Visit(QueryAndExpression expression, object data);

		/// <summary>
		/// Visits the specified <see cref="QueryOrExpression"/> instance.
		/// </summary>
		void Visit(QueryOrExpression expression, object data);

		/// <summary>
		/// Visits the specified <see cref="QueryPropertyExpression"/> instance.
		/// </summary>
		void Visit(QueryPropertyExpression expression, object data);

		/// <summary>
		/// Visits the specified <see cref="QueryKeywordExpression"/> instance.
		/// </summary>
		void Visit(QueryKeywordExpression expression, object data);
	}
}
