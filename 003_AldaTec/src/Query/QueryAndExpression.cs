namespace AldaTec.Query
{
	using System;
	using System.Xml.Serialization;

	/// <summary>
	/// Defines an expression that can be used to perform logical
	/// ANDing of subexpressions.
	/// </summary>
	[Serializable]
	[XmlInclude(typeof(QueryKeywordExpression))]
	[XmlInclude(typeof(QueryPropertyExpression))]
	[XmlInclude(typeof(QueryOrExpression))]
	[XmlInclude(typeof(QueryAndExpression))]
	[XmlRoot("And", Namespace = "http://www.aldatec.example/query", IsNullable = false)]
	public class QueryAndExpression : QueryCompositeExpression
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="QueryAndExpression"/> class.
		/// </summary>
		public QueryAndExpression()
		{
		}

		/// <summary>
		/// Double dispatch selects the AND overload of the visitor.
		/// </summary>
		public override void Accept(IQueryVisitor visitor, object data)
		{
			visitor.Visit(this, data);
		}
	}
}
