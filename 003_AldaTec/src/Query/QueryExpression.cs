namespace AldaTec.Query
{
	using System.Collections.Generic;

	using AldaTec.Collections;
	using AldaTec.Diagnostics;

	/// <summary>
	/// Defines a query expression used to filter a object scontents.
	/// </summary>
	public abstract class QueryExpression :
		QueryElement
	{
		private static readonly ILog Log = LogManager.GetLogger();

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="QueryExpression"/> class.
		/// </summary>
		protected QueryExpression()
		{
		}

		#endregion // Constructors

		#region Operators

		/// <summary>
		/// Determines whether a is the specified instance is contained in this equation.
		/// </summary>
		/// <param name="provider"></param>
		/// <returns>
		///   <c>true</c> if contained in the collection and satisfies the property match; otherwise, <c>false</c>.
		/// </returns>
		public abstract bool Evaluate(IValueProvider provider);

		/// <summary>
		/// Reduces the query by flattening nested expressions of the same kind.
		/// </summary>
		/// <returns>
		/// The reduced <see cref="QueryExpression"/>.
		/// </returns>
		public QueryExpression Reduce()
		{
			// A new reducer is used for each call because it keeps the last result in a field.
			var visitor = new _Reducer();
			return visitor.Reduce(this, null);
		}

		/// <summary>
		/// Parses the specified query string into a <see cref="QueryExpression"/>.
		/// </summary>
		/// <param name="expression">The query string to parse.</param>
		/// <returns>
		/// The parsed <see cref="QueryExpression"/>.
		/// </returns>
		public static QueryExpression Parse(string expression)
		{
			// Each parse gets a new parser, so parses never share state.
			return new QueryParser().Parse(expression);
		}

		/// <summary>
		/// Reduces the query by flattening nested expressions of the same kind.
		/// </summary>
		/// <remarks>
		/// This method employs a query visitor to visit each element of the query in a recursive manner.  
		/// Nested AND and OR expressions are merged into their parent of the same kind.
		/// </remarks>
		private class _Reducer :
			QueryVisitor
		{
			#region Variables

			/// <summary>
			/// Holds the output of the most recent visit; the reducer reads it right after each
			/// child visit.
			/// </summary>
			private QueryExpression result;

			#endregion // Variables

			#region Constructors

			public _Reducer()
			{
			}

			#endregion // Constructors

			#region Operators

			internal QueryExpression Reduce(QueryExpression query, object data)
			{
				// Nested calls overwrite the result, so it has to be read right after Accept
				// returns and before the next child is visited.
				query.Accept(this, data);
				return this.result;
			}

			public override void Visit(QueryKeywordExpression expr, object data)
			{
				this.result = expr;
			}

			public override void Visit(QueryPropertyExpression expr, object data)
			{
				this.result = expr;
			}

			public override void Visit(QueryAndExpression expr, object data)
			{
				var expressions = new List<QueryExpression>();

				for (int i = 0; i < expr.Count; i++)
				{
					var expression = this.Reduce(expr[i], data);
					// The child has already been reduced, so at most one level of same-kind
					// nesting is left to splice in. For example, And(a, And(b, c)) becomes And(a,
					// b, c).
					var and = expression as QueryAndExpression;
					if (and != null)
					{
						expressions.AddRange(and);
					}
					else if (expression != null)
					{
						expressions.Add(expression);
					}
				}

				// An empty group reduces to null, and one item reduces to that item itself, so a
				// group with one child disappears.
				if (expressions.Count == 0)
				{
					this.result = null;
				}
				else if (expressions.Count == 1)
				{
					this.result = expressions[0];
				}
				else
				{
					// A new group is built, so the input tree is not changed, even when it is
					// frozen.
					var result = new QueryAndExpression();

					foreach (var expression in expressions)
					{
						result.Add(expression);
					}

					this.result = result;
				}
			}

			/// <summary>
			/// Visits the specified expression.
			/// </summary>
			/// <param name="expr">The expr.</param>
			/// <param name="data">The data.</param>
			public override void Visit(QueryOrExpression expr, object data)
			{
				var expressions = new List<QueryExpression>();

				for (int i = 0; i < expr.Count; i++)
				{
					var expression = this.Reduce(expr[i], data);
					// Only OR children are merged here; an AND inside an OR is kept as a separate
					// child.
					var or = expression as QueryOrExpression;
					if (or != null)
					{
						expressions.AddRange(or);
					}
					else if (expression != null)
					{
						expressions.Add(expression);
					}
				}

				if (expressions.Count == 0)
				{
					this.result = null;
				}
				else if (expressions.Count == 1)
				{
					this.result = expressions[0];
				}
				else
				{
					var result = new QueryOrExpression();

					foreach (var expression in expressions)
					{
						result.Add(expression);
					}

					this.result = result;
				}
			}

			#endregion // Operators
		}

		#endregion
	}
}
