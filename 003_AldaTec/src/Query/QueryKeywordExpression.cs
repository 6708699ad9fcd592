/*
 * Holds one keyword term of a query as a non-null string, written as XML element text. Visitors
 * reach it through Accept. Equality and hashing use only that string. Evaluating a keyword always
 * throws.
 */
namespace AldaTec.Query
{
	using System;
	using System.Xml.Serialization;

	using AldaTec.Collections;

	/// <summary>
	/// Defines a keyword expression.
	/// </summary>
	[Serializable]
	[XmlRoot("Keyword", Namespace = "http://www.aldatec.example/query", IsNullable = false)]
	public class QueryKeywordExpression : QueryExpression
	{
		#region Variables

		/// <summary>
		/// Starts empty rather than null, so Equals and GetHashCode work on a default-constructed
		/// instance.
		/// </summary>
		private string value = string.Empty;

		#endregion // Variables

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="QueryKeywordExpression"/> class.
		/// </summary>
		public QueryKeywordExpression()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="QueryKeywordExpression"/> class.
		/// </summary>
		/// <param name="value">The value.</param>
		public QueryKeywordExpression(string value)
		{
			if (value == null)
			{
				throw new ArgumentNullException("value");
			}

			this.value = value;
		}

		#endregion // Constructors

		#region Properties

		[XmlText]
		public string Value
		{
			get
			{
				return this.value;
			}

			set
			{
				// The freeze check runs before the null test.
				this.FailIfFrozen();
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}

				this.value = value;
			}
		}

		#endregion // Properties

		#region Operators

		public override bool Evaluate(IValueProvider provider)
		{
			throw new QueryException("Cannot evaluate keywords");
		}

		public override void Accept(IQueryVisitor visitor, object data)
		{
			// Overload resolution picks the visitor's keyword-specific Visit.
			visitor.Visit(this, data);
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}

			var other = obj as QueryKeywordExpression;
			if (other == null)
			{
				return false;
			}

			// Ordinal, case-sensitive comparison: "abc" and "ABC" are unequal, and GetHashCode
			// uses the same string so equal keywords hash alike.
			return this.value.Equals(other.value);
		}

		public override int GetHashCode()
		{
			return this.value.GetHashCode();
		}

		#endregion
	}
}
