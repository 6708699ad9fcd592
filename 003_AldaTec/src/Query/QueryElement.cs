namespace AldaTec.Query
{
	using System.Xml;

	using AldaTec.ComponentModel;

	/// <summary>
	/// Defines a base type for a formal query model.
	/// </summary>
	public abstract class QueryElement :
		Element
	{
		#region Constructors

		protected QueryElement()
		{
		}

		#endregion // Constructors

		#region Operators

		/// <summary>
		/// Accepts the specified visitor.
		/// </summary>
		/// <param name="visitor">The visitor.</param>
		/// <param name="data">The data.</param>
		public abstract void Accept(IQueryVisitor visitor, object data);

		/// <summary>
		/// Accepts the specified visitor.
		/// </summary>
		/// <param name="visitor">The visitor.</param>
		/// <param name="context">The context.</param>
		public override void Accept(IElementVisitor visitor, object context)
		{
			// Only visitors that implement the query visitor interface are dispatched; any other
			// element visitor is ignored without error.
			var queryVisitor = visitor as IQueryVisitor;
			if (queryVisitor != null)
			{
				this.Accept(queryVisitor, context);
			}
		}

		/// <summary>
		/// Writes an XML representation of the query to the specified <see cref="XmlWriter"/>.
		/// </summary>
		/// <param name="writer">The writer.</param>
		public override void WriteXml(XmlWriter writer)
		{
			// A new writer visitor is built for each call, so no state is carried between separate
			// writes.
			this.Accept(new XmlWriterQueryVisitor(writer), null);
		}

		#endregion // Operators

		#region Nested Types

		/// <summary>
		/// Defines a query visitor used to generate XML representations of the query model.
		/// </summary>
		private class XmlWriterQueryVisitor :
			IQueryVisitor
		{
			#region Variables

			/// <summary>
			/// The visitor writes to the caller's writer and never closes or flushes it.
			/// </summary>
			private readonly XmlWriter writer;

			#endregion // Variables

			#region Constructors

			/// <summary>
			/// Initializes a new instance of the <see cref="XmlWriterQueryVisitor"/> class.
			/// </summary>
			/// <param name="writer">The writer.</param>
			internal XmlWriterQueryVisitor(XmlWriter writer)
			{
				this.writer = writer;
			}

			#endregion // Constructors

			#region Operators

			/// <summary>
			/// Visits the specified <see cref="Query"/> instance.
			/// </summary>
			/// <param name="query">The <see cref="Query"/> instance to visit.</param>
			/// <param name="data">The implementor defined data to pass to the visitor.</param>
			public void Visit(Query query, object data)
			{
				this.writer.WriteStartElement("Query");

				// A query with no where expression is written as an empty Query element.
				if (query.WhereExpression != null)
				{
					this.writer.WriteStartElement("Expression");
					query.WhereExpression.Accept(this, data);
					this.writer.WriteEndElement();
				}

				this.writer.WriteEndElement();
			}

			/// <summary>
			/// Visit the specified <see cref="QueryColumn"/> instance.
			/// </summary>
			/// <param name="column">The <see cref="QueryColumn"/> instance to visit.</param>
			/// <param name="data">The implementor defined data to pass to the visitor.</param>
			public void Visit(QueryColumn column, object data)
			{
			}

			/// <summary>
			/// Visits the specified <see cref="QueryAndExpression"/> instance.
			/// </summary>
			/// <param name="expression">The <see cref="QueryAndExpression"/> instance to visit.</param>
			/// <param name="data">The implementor defined data to pass to the visitor.</param>
			public void Visit(QueryAndExpression expression, object data)
			{
				this.writer.WriteStartElement("And");

				// An empty group still writes its element, so an empty And comes out as an empty
				// And element.
				if (expression.Count > 0)
				{
					foreach (var child in expression)
					{
						// Children are written in list order inside the group element, which keeps
						// nesting in the output the same as in the tree.
						child.Accept(this, data);
					}
				}

				this.writer.WriteEndElement();
			}

			/// <summary>
			/// Visits the specified <see cref="QueryOrExpression"/> instance.
			/// </summary>
			/// <param name="expression">The <see cref="QueryOrExpression"/> instance to visit.</param>
			/// <param name="data">The implementor defined data to pass to the visitor.</param>
			public void Visit(QueryOrExpression expression, object data)
			{
				this.writer.WriteStartElement("Or");

				// Same layout as the And group: the element is always written, and children are
				// nested in order.
				if (expression.Count > 0)
				{
					foreach (var child in expression)
					{
						child.Accept(this, data);
					}
				}

				this.writer.WriteEndElement();
			}

			/// <summary>
			/// Visits the specified <see cref="QueryPropertyExpression"/> instance.
			/// </summary>
			/// <param name="expression">The <see cref="QueryPropertyExpression"/> instance to visit.</param>
			/// <param name="data">The implementor defined data to pass to the visitor.</param>
			public void Visit(QueryPropertyExpression expression, object data)
			{
				// The operator is written as its enum name and the value as element text, so the
				// writer escapes any markup characters in the value.
				this.writer.WriteStartElement("Property");
				this.writer.WriteAttributeString("name", expression.Name);
				this.writer.WriteAttributeString("operator", expression.Operator.ToString());
				this.writer.WriteString(expression.Value);
				this.writer.WriteEndElement();
			}

			/// <summary>
			/// Visits the specified <see cref="QueryKeywordExpression"/> instance.
			/// </summary>
			/// <param name="expression">The <see cref="QueryKeywordExpression"/> instance to visit.</param>
			/// <param name="data">The implementor defined data to pass to the visitor.</param>
			public void Visit(QueryKeywordExpression expression, object data)
			{
				this.writer.WriteStartElement("Keyword");
				this.writer.WriteString(expression.Value);
				this.writer.WriteEndElement();
			}

			#endregion // Operators
		}

		#endregion // Nested Types
	}
}
