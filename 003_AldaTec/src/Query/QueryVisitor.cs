namespace AldaTec.Query
{
	/// <summary>
	/// Base for query visitors: walks the query down to its leaves, so a derived visitor
	/// overrides only the elements it handles.
	/// </summary>
	public abstract class QueryVisitor :
		IQueryVisitor
	{
		protected QueryVisitor()
		{
		}

		/// <summary>
		/// Visits the select and sort columns, then the where expression.
		/// </summary>
		public virtual void Visit(Query query, object data)
		{
			foreach (var column in query.SelectColumns)
			{
				column.Accept(this, data);
			}

			foreach (var column in query.SortColumns)
			{
				column.Accept(this, data);
			}

			if (query.WhereExpression != null)
			{
				query.WhereExpression.Accept(this, data);
			}
		}

		/// <summary>
		/// A column has no children; a derived visitor overrides this to handle it.
		/// </summary>
		public virtual void Visit(QueryColumn column, object data)
		{
			// leaf
		}

		/// <summary>
		/// Visits every subexpression in order.
		/// </summary>
		public virtual void Visit(QueryAndExpression expression, object data)
		{
			foreach (var child in expression)
			{
				child.Accept(this, data);
			}
		}

		/// <summary>
		/// Visits every subexpression in order.
		/// </summary>
		public virtual void Visit(QueryOrExpression expression, object data)
		{
			foreach (var child in expression)
			{
				child.Accept(this, data);
			}
		}

		/// <summary>
		/// A property match has no children; a derived visitor overrides this to handle it.
		/// </summary>
		public virtual void Visit(QueryPropertyExpression expression, object data)
		{
			// leaf
		}

		/// <summary>
		/// A keyword has no children; a derived visitor overrides this to handle it.
		/// </summary>
		public virtual void Visit(QueryKeywordExpression expression, object data)
		{
			// leaf
		}
	}
}
