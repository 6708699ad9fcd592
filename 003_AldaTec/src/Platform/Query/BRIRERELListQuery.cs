namespace AldaTec.Platform.Query
{
    using System;
    using System.Security;
    using System.Text;

    using Microsoft.SharePoint;

    using AldaTec.Platform.Extensions;
    using AldaTec.Query;

    /// <summary>
    /// Provides the ability to perform SPPQL queries against a SharePoint list.
    /// The purpose of using this class is that it will most likely have better performance 
    /// than running the corresponding query against the <c>SPSiteDataQuery</c> and 
    /// <c>SPQuery</c> classes of the SharePoint object model.
    /// </summary>
    public class BRIRERELListQuery : BRIRERELQuery
    {
        #region Fields

        /// <summary>
        /// The target list
        /// </summary>
        private readonly SPList list;

        /// <summary>
        ///     Position of next row in a collection
        /// </summary>
        private SPListItemCollectionPosition position;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="BRIRERELListQuery"/> class.
        /// </summary>
        /// <exception cref="ArgumentNullException">
        /// Thrown if the list is <c>null</c>.
        /// </exception>
        /// <param name="list">List to query</param>
        public BRIRERELListQuery(SPList list)
        {
            if (list == null)
            {
                throw new ArgumentNullException("list");
            }

            this.list = list;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the value that identifies the position in a list for the next set of returned rows.
        /// </summary>
        public SPListItemCollectionPosition Position
        {
            get
            {
                return this.position;
            }

            set
            {
                this.position = value;
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Run the query against the underlying list
        /// </summary>
        /// <returns>
        /// Collection of list items
        /// </returns>
        public SPListItemCollection Execute()
        {
            return this.list.GetItems(this.CreateSPQuery());
        }

        /// <summary>
        /// Executes the query using the specified name of the specific view to apply.
        /// </summary>
        /// <param name="viewName">
        /// Name of view to apply
        /// </param>
        /// <returns>
        /// Collection of list items
        /// </returns>
        public SPListItemCollection Execute(string viewName)
        {
            return this.list.GetItems(this.CreateSPQuery(), this.list.Views[viewName].ID.ToString());
        }

        /// <summary>
        /// Creates a new <see cref="SPQuery"/> resulting from the underlying query expression and
        /// other parameters.
        /// </summary>
        /// <returns>
        /// Newly created <see cref="SPQuery"/>
        /// </returns>
        public SPQuery CreateSPQuery()
        {
            var sb = new StringBuilder();
            var visitor = new BRIRERELListQueryExpressionVisitor(sb, this.list.Fields);
            // The default page size is 1000; the Position value lets a caller resume from an
            // earlier page.
            var query = new SPQuery { RowLimit = 1000u, ListItemCollectionPosition = this.Position };

            // A RowLimit of zero or less keeps the default of 1000.
            if (this.RowLimit > 0)
            {
                query.RowLimit = (uint)this.RowLimit;
            }

            if (this.SelectColumns != null)
            {
                foreach (QueryColumn column in this.SelectColumns)
                {
                    sb.Append("<FieldRef Name=\"");
                    sb.Append(column.Name);
                    sb.Append("\"/>");
                }

                if (sb.Length > 0)
                {
                    query.ViewFields = sb.ToString();
                }

                // The builder is shared with the visitor, so it is cleared here before the Where
                // clause is written into it.
                sb.Length = 0;
            }

            if (this.WhereExpression != null)
            {
                sb.Append("<Where>");

                this.WhereExpression.Accept(visitor, null);

                sb.Append("</Where>");
            }

            // The Where and OrderBy fragments are concatenated into a single Query string.
            if (this.SortColumns != null)
            {
                sb.Append("<OrderBy>");

                foreach (QueryColumn column in this.SortColumns)
                {
                    bool? ascending = null;
                    string name = column.Name;

                    // A leading '+' or '-' sets the sort direction, and the sign is removed; for
                    // example, "-Modified" becomes Modified with Ascending="FALSE".
                    if (name.StartsWith("+"))
                    {
                        ascending = true;
                        name = name.Substring(1);
                    }
                    else if (name.StartsWith("-"))
                    {
                        ascending = false;
                        name = name.Substring(1);
                    }
                    
                    sb.Append("<FieldRef Name=\"").Append(name).Append("\"");
                    // With no sign, no Ascending attribute is written and the server default
                    // applies.
                    if (ascending != null)
                    {
                        // bool.ToString gives "True"/"False"; upper-casing yields "TRUE"/"FALSE".
                        sb.Append(" Ascending=\"").Append(ascending.Value.ToString().ToUpper()).Append("\"");
                    }

                    sb.Append("/>");
                }

                sb.Append("</OrderBy>");
            }

            if (sb.Length > 0)
            {
                query.Query = sb.ToString();
            }

            return query;
        }

        #endregion

        #region Nested Types

        /// <summary>
        /// Translates an SPPQL expression tree into CAML.
        /// </summary>
        private class BRIRERELListQueryExpressionVisitor : QueryVisitor
        {
            /// <summary>
            /// The fields of the target list.
            /// </summary>
            private readonly SPFieldCollection fields;

            /// <summary>
            /// The builder receiving the CAML.
            /// </summary>
            private readonly StringBuilder builder;

            /// <summary>
            /// Initializes a new instance of the <see cref="BRIRERELListQueryExpressionVisitor"/> class.
            /// </summary>
            /// <param name="builder">
            /// The builder receiving the CAML.
            /// </param>
            /// <param name="fields">
            /// The fields of the target list.
            /// </param>
            internal BRIRERELListQueryExpressionVisitor(StringBuilder builder, SPFieldCollection fields)
            {
                this.builder = builder;
                this.fields = fields;
            }

            /// <summary>
            /// Writes a comparison of a field and a value.
            /// </summary>
            /// <param name="expression">
            /// The property expression.
            /// </param>
            /// <param name="data">
            /// Unused.
            /// </param>
            /// <exception cref="BRIRERELListQueryException">
            /// Thrown if the field does not exist in the list.
            /// </exception>
            public override void Visit(QueryPropertyExpression expression, object data)
            {
                // For an operator not listed below, the name stays empty and the output is
                // malformed XML.
                string operatorName = string.Empty;

                switch (expression.Operator)
                {
                    case QueryPropertyOperator.EqualTo:
                        operatorName = "Eq";
                        break;
                    case QueryPropertyOperator.NotEqualTo:
                        operatorName = "Neq";
                        break;
                    case QueryPropertyOperator.GreaterThan:
                        operatorName = "Gt";
                        break;
                    case QueryPropertyOperator.GreaterThanOrEqualTo:
                        operatorName = "Gte";
                        break;
                    case QueryPropertyOperator.LessThan:
                        operatorName = "Lt";
                        break;
                    case QueryPropertyOperator.LessThanOrEqualTo:
                        operatorName = "Lte";
                        break;
                    case QueryPropertyOperator.Contains:
                        operatorName = "Contains";
                        break;
                    case QueryPropertyOperator.Like:
                        // A leading '%' maps to Contains and anything else to BeginsWith; for
                        // example, "%abc" gives Contains and "abc%" gives BeginsWith.
                        operatorName = expression.Value.StartsWith("%") ? "Contains" : "BeginsWith";
                        break;
                    case QueryPropertyOperator.StartsWith:
                        operatorName = "BeginsWith";
                        break;
                }

                // Checked against the list's fields so that the value type can be chosen, and so
                // that unknown names fail before any CAML is sent.
                SPField field = this.fields.TryGetField(expression.Name);
                if (field == null)
                {
                    throw new BRIRERELListQueryException(string.Format("The field '{0}' does not exist in the list", expression.Name));
                }

                // URL values hold a description after the address
                if (expression.Operator == QueryPropertyOperator.EqualTo && field.Type == SPFieldType.URL)
                {
                    // An exact match on the address would fail against the stored "address,
                    // description" form, so a prefix match is used.
                    operatorName = "BeginsWith";
                }

                // Every '%' is stripped after the operator has been chosen, including any inside
                // the value.
                string value = expression.Value.Replace("%", string.Empty);

                this.builder.Append('<').Append(operatorName).Append('>');
                this.builder.Append("<FieldRef Name=\"").Append(expression.Name).Append("\"/>");
                this.builder.Append("<Value");
                // The Type attribute is written inside the open Value tag, before its closing '>'.
                this.AppendValueType(field);
                this.builder.Append(">");
                this.AppendValue(field, value);
                this.builder.Append("</Value></").Append(operatorName).Append('>');
            }

            /// <summary>
            /// Writes an Or expression.
            /// </summary>
            /// <param name="expression">
            /// The expression.
            /// </param>
            /// <param name="data">
            /// Unused.
            /// </param>
            public override void Visit(QueryOrExpression expression, object data)
            {
                this.AppendComposite(expression, "Or");
            }

            /// <summary>
            /// Writes an And expression.
            /// </summary>
            /// <param name="expression">
            /// The expression.
            /// </param>
            /// <param name="data">
            /// Unused.
            /// </param>
            public override void Visit(QueryAndExpression expression, object data)
            {
                this.AppendComposite(expression, "And");
            }

            /// <summary>
            /// Writes a composite expression, nested composites before comparisons.
            /// </summary>
            /// <param name="expression">
            /// The composite expression.
            /// </param>
            /// <param name="operatorName">
            /// The CAML element name.
            /// </param>
            /// <exception cref="BRIRERELListQueryException">
            /// Thrown if the expression holds more than two expressions.
            /// </exception>
            private void AppendComposite(QueryCompositeExpression expression, string operatorName)
            {
                // CAML And and Or elements take exactly two children, so anything wider is
                // rejected instead of being nested automatically.
                if (expression.Count > 2)
                {
                    throw new BRIRERELListQueryException("Composite expressions may not contains more than two expressions");
                }

                this.builder.Append('<').Append(operatorName).Append('>');

                // Nested composites are written before plain comparisons, so the output order can
                // differ from the order in the source expression.
                foreach (QueryExpression child in expression)
                {
                    if (child is QueryCompositeExpression)
                    {
                        child.Accept(this, null);
                    }
                }

                foreach (QueryExpression child in expression)
                {
                    if (child is QueryPropertyExpression)
                    {
                        child.Accept(this, null);
                    }
                }

                this.builder.Append("</").Append(operatorName).Append('>');
            }

            /// <summary>
            /// Writes the value converted for the field type.
            /// </summary>
            /// <param name="field">
            /// The field.
            /// </param>
            /// <param name="value">
            /// The value.
            /// </param>
            private void AppendValue(SPField field, string value)
            {
                string result = value;

                switch (field.Type)
                {
                    case SPFieldType.Boolean:
                        // Only "true" or "yes", in any case, become 1; every other value becomes
                        // 0.
                        if (value.Equals("True", StringComparison.OrdinalIgnoreCase) || value.Equals("Yes", StringComparison.OrdinalIgnoreCase))
                        {
                            result = "1";
                        }
                        else
                        {
                            result = "0";
                        }

                        break;
                    case SPFieldType.URL:
                        int index = value.IndexOf(',');
                        if (index > 0)
                        {
                            result = value.Substring(0, index);
                        }

                        break;
                }

                this.builder.Append(SecurityElement.Escape(result));
            }

            /// <summary>
            /// Writes the Type attribute of a value for the field type.
            /// </summary>
            /// <param name="field">
            /// The field.
            /// </param>
            private void AppendValueType(SPField field)
            {
                // Field types not listed here get no Type attribute.
                switch (field.Type)
                {
                    case SPFieldType.Invalid:
                    case SPFieldType.Text:
                    case SPFieldType.Note:
                    case SPFieldType.Choice:
                    case SPFieldType.Lookup:
                    case SPFieldType.URL:
                    case SPFieldType.MultiChoice:
                        this.builder.Append(" Type=\"Text\"");
                        break;
                    case SPFieldType.Boolean:
                        this.builder.Append(" Type=\"Boolean\"");
                        break;
                    case SPFieldType.DateTime:
                        this.builder.Append(" Type=\"DateTime\"");
                        // IncludeTimeValue is added only for fields that display time, so
                        // date-only fields compare by day.
                        if (((SPFieldDateTime)field).DisplayFormat == SPDateTimeFieldFormatType.DateTime)
                        {
                            this.builder.Append(" IncludeTimeValue=\"True\"");
                        }

                        break;
                    case SPFieldType.Integer:
                        this.builder.Append(" Type=\"Integer\"");
                        break;
                    case SPFieldType.Number:
                        this.builder.Append(" Type=\"Number\"");
                        break;
                    case SPFieldType.File:
                        this.builder.Append(" Type=\"File\"");
                        break;
                }
            }
        }

        #endregion
    }
}
