namespace AldaTec.Query
{
	using System;

	/// <summary>
	/// Defines a query: the columns to select, the expression the results must match, the
	/// columns to sort by and the number of rows to return.
	/// </summary>
	[Serializable]
	public abstract class Query : QueryElement
	{
		private readonly QueryColumnCollection selectColumns = new QueryColumnCollection();
		private readonly QueryColumnCollection sortColumns = new QueryColumnCollection();
		private QueryExpression whereExpression;
		private int rowLimit;

		protected Query()
		{
		}

		/// <summary>
		/// Gets the columns to select.
		/// </summary>
		public QueryColumnCollection SelectColumns
		{
			get
			{
				return this.selectColumns;
			}
		}

		/// <summary>
		/// Gets the columns to sort by.
		/// </summary>
		public QueryColumnCollection SortColumns
		{
			get
			{
				return this.sortColumns;
			}
		}

		/// <summary>
		/// Gets or sets the expression the results must match (<c>null</c> = all).
		/// </summary>
		public QueryExpression WhereExpression
		{
			get
			{
				return this.whereExpression;
			}

			set
			{
				this.FailIfFrozen();
				this.whereExpression = value;
			}
		}

		/// <summary>
		/// Gets or sets the number of rows to return (0 or less = no limit of its own).
		/// </summary>
		public int RowLimit
		{
			get
			{
				return this.rowLimit;
			}

			set
			{
				this.FailIfFrozen();
				this.rowLimit = value;
			}
		}

		public override void Accept(IQueryVisitor visitor, object data)
		{
			visitor.Visit(this, data);
		}
	}
}
