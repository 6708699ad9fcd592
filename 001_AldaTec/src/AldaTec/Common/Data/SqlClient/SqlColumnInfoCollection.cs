using System;
using System.Collections;

namespace AldaTec.Common.Data.SqlClient
{
	/// <summary>
	/// Stores a collection of SqlColumnInfo instances.
	/// </summary>
	public sealed class SqlColumnInfoCollection : IEnumerable
	{
		/// <summary>
		/// A null array becomes an empty one, so Count, the indexers and enumeration never hit
		/// null.
		/// </summary>
		internal SqlColumnInfoCollection( SqlColumnInfo[] columns )
		{
			if ( columns != null )
			{
				// The array is kept, not copied, so the caller must not change it afterwards.
				this.columns = columns;
				return;
			}
			this.columns = new SqlColumnInfo[ 0 ];
		}

		/// <summary>
		/// Returns an enumerator that can iterate over the column informations.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return this.columns.GetEnumerator();
		}

		/// <summary>
		/// Gets the number of column informations stored in this container.
		/// </summary>
		public int Count
		{
			get
			{
				return this.columns.Length;
			}
		}

		/// <summary>
		/// Gets a column info at a given index.
		/// </summary>
		public SqlColumnInfo this[ int index ]
		{
			get
			{
				return this.columns[ index ];
			}
		}

		/// <summary>
		/// Gets a column info by its name, ignoring case. Returns null if there is none.
		/// </summary>
		public SqlColumnInfo this[ string name ]
		{
			get
			{
				// A linear scan in which the first match wins if names differ only by case. A
				// column with a null Name throws here.
				for ( int i = 0; i < this.columns.Length; i++ )
				{
                    SqlColumnInfo column = this.columns[i];
                    if (column.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                        return column;
                    }
				}
				// An unknown name gives null rather than an exception.
				return null;
			}
		}

		private readonly SqlColumnInfo[] columns;
	}
}
