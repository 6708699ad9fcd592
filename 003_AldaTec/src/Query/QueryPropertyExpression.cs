namespace AldaTec.Query
{
	using System;
	using System.Globalization;
	using System.Text.RegularExpressions;
	using System.Xml.Serialization;

	/// <summary>
	/// Defines an expression that matches the value of a named property.
	/// </summary>
	[Serializable]
	[XmlRoot("Property", Namespace = "http://www.aldatec.example/query", IsNullable = false)]
	public class QueryPropertyExpression : QueryExpression
	{
		#region Variables

		private string name = string.Empty;
		private string value = string.Empty;
		private QueryPropertyOperator oper;

		#endregion // Variables

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="QueryPropertyExpression"/> class.
		/// </summary>
		public QueryPropertyExpression()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="QueryPropertyExpression"/> class.
		/// </summary>
		/// <param name="name">The property name.</param>
		/// <param name="value">The value to match.</param>
		/// <param name="oper">The comparison.</param>
		public QueryPropertyExpression(string name, string value, QueryPropertyOperator oper)
		{
			if (name == null)
			{
				throw new ArgumentNullException("name");
			}

			if (value == null)
			{
				throw new ArgumentNullException("value");
			}

			this.name = name;
			this.value = value;
			this.oper = oper;
		}

		#endregion // Constructors

		#region Properties

		[XmlAttribute("name")]
		public string Name
		{
			get
			{
				return this.name;
			}

			set
			{
				this.FailIfFrozen();
				this.name = value;
			}
		}

		[XmlText]
		public string Value
		{
			get
			{
				return this.value;
			}

			set
			{
				this.FailIfFrozen();
				this.value = value;
			}
		}

		[XmlAttribute("operator")]
		public QueryPropertyOperator Operator
		{
			get
			{
				return this.oper;
			}

			set
			{
				this.FailIfFrozen();
				this.oper = value;
			}
		}

		#endregion // Properties

		#region Operators

		/// <summary>
		/// Gets the operator written by the specified text.
		/// </summary>
		/// <param name="text">The operator text ("=", "==", ":", "!", "!=", "&lt;", "&lt;=", "&gt;", "&gt;=", "~").</param>
		/// <returns>The operator.</returns>
		/// <exception cref="QueryException">The text is no operator.</exception>
		public static QueryPropertyOperator GetOperator(string text)
		{
			switch (text)
			{
				case "=":
				case "==":
					return QueryPropertyOperator.EqualTo;
				case "!":
				case "!=":
					return QueryPropertyOperator.NotEqualTo;
				case ">":
					return QueryPropertyOperator.GreaterThan;
				case ">=":
					return QueryPropertyOperator.GreaterThanOrEqualTo;
				case "<":
					return QueryPropertyOperator.LessThan;
				case "<=":
					return QueryPropertyOperator.LessThanOrEqualTo;
				case ":":
				case ":=":
					return QueryPropertyOperator.Contains;
				case "~":
				case "~=":
					return QueryPropertyOperator.Like;
				default:
					throw new QueryException(string.Format("Unknown operator '{0}'", text));
			}
		}

		/// <summary>
		/// Compares the provider's value of the property with the value of this expression. Numbers
		/// are compared as numbers, everything else as text ignoring case; a missing property
		/// matches only NotEqualTo.
		/// </summary>
		public override bool Evaluate(IValueProvider provider)
		{
			object actual;
			if (!provider.TryGetValue(this.name, out actual) || actual == null)
			{
				return this.oper == QueryPropertyOperator.NotEqualTo;
			}

			string text = Convert.ToString(actual, CultureInfo.InvariantCulture);
			int compare;
			double left, right;
			if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out left) &&
				double.TryParse(this.value, NumberStyles.Float, CultureInfo.InvariantCulture, out right))
			{
				compare = left.CompareTo(right);
			}
			else
			{
				compare = string.Compare(text, this.value, StringComparison.OrdinalIgnoreCase);
			}

			switch (this.oper)
			{
				case QueryPropertyOperator.EqualTo:
					return compare == 0;
				case QueryPropertyOperator.NotEqualTo:
					return compare != 0;
				case QueryPropertyOperator.GreaterThan:
					return compare > 0;
				case QueryPropertyOperator.GreaterThanOrEqualTo:
					return compare >= 0;
				case QueryPropertyOperator.LessThan:
					return compare < 0;
				case QueryPropertyOperator.LessThanOrEqualTo:
					return compare <= 0;
				case QueryPropertyOperator.Contains:
					return text.IndexOf(this.value, StringComparison.OrdinalIgnoreCase) >= 0;
				case QueryPropertyOperator.StartsWith:
					return text.StartsWith(this.value, StringComparison.OrdinalIgnoreCase);
				case QueryPropertyOperator.Like:
					string pattern = "^" + Regex.Escape(this.value).Replace("%", ".*") + "$";
					return Regex.IsMatch(text, pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
				default:
					return false;
			}
		}

		public override void Accept(IQueryVisitor visitor, object data)
		{
			visitor.Visit(this, data);
		}

		public override bool Equals(object obj)
		{
			var other = obj as QueryPropertyExpression;
			if (other == null)
			{
				return false;
			}

			return this.name.Equals(other.name) && this.value.Equals(other.value) && this.oper == other.oper;
		}

		public override int GetHashCode()
		{
			return this.name.GetHashCode() ^ this.value.GetHashCode() ^ this.oper.GetHashCode();
		}

		#endregion
	}
}
