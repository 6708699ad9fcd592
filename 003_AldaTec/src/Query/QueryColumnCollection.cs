namespace AldaTec.Query
{
	using System.Collections.Generic;

	/// <summary>
	/// The columns a query selects or sorts by, in order.
	/// </summary>
	public class QueryColumnCollection : List<QueryColumn>
	{
		public QueryColumnCollection()
		{
		}

		/// <summary>
		/// Adds a column for each of the specified names.
		/// </summary>
		public void Add(IEnumerable<string> names)
		{
			foreach (var name in names)
			{
				this.Add(new QueryColumn(name));
			}
		}

		/// <summary>
		/// Adds a column of the specified name.
		/// </summary>
		public void Add(string name)
		{
			this.Add(new QueryColumn(name));
		}
	}
}
