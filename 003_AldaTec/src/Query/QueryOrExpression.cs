namespace AldaTec.Query
{
	using System;
	using System.Xml.Serialization;

	/// <summary>
	/// Defines an expression that can be used to perform logical
	/// ORing of subexpressions.
	/// </summary>
	[Serializable]
	[XmlInclude(typeof(QueryKeywordExpression))]
	[XmlInclude(typeof(QueryPropertyExpression))]
	[XmlInclude(typeof(QueryOrExpression))]
	[XmlInclude(typeof(QueryAndExpression))]
	[XmlRoot("Or", Namespace = "http://www.aldatec.example/query", IsNullable = false)]
	public class QueryOrExpression : QueryCompositeExpression
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="QueryOrExpression"/> class.
		/// </summary>
		public QueryOrExpression()
		{
		}

		/// <summary>
		/// Double dispatch selects the OR overload of the visitor.
		/// </summary>
		public override void Accept(IQueryVisitor visitor, object data)
		{
			visitor.Visit(this, data);
		}

		/// <summary>
		/// True when any subexpression evaluates true; an empty OR evaluates false.
		/// </summary>
		public override bool Evaluate(IValueProvider provider)
		{
			foreach (var item in this)
			{
				if (item.Evaluate(provider))
				{
					return true;
				}
			}

			return false;
		}
	}
}
