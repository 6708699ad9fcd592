namespace AldaTec.Query
{
	using System;
	using System.Xml.Serialization;

	/// <summary>
	/// Defines a column a query selects or sorts by; a sort column may start with '+' or '-' for
	/// the direction.
	/// </summary>
	[Serializable]
	[XmlRoot("Column", Namespace = "http://www.aldatec.example/query", IsNullable = false)]
	public class QueryColumn : QueryElement
	{
		private string name;

		public QueryColumn()
		{
		}

		public QueryColumn(string name)
		{
			if (name == null)
			{
				throw new ArgumentNullException("name");
			}

			this.name = name;
		}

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

		public override void Accept(IQueryVisitor visitor, object data)
		{
			visitor.Visit(this, data);
		}
	}
}
