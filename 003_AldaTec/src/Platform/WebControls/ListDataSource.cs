/*
 * Exposes items of a SharePoint list, found by URL, as a sortable, read-only DataView for
 * data-bound controls. The control's properties hold the list URL, an optional list view name, a
 * row limit, the selected and ordering fields and a where expression. A single cached
 * ListDataSourceView reads them on each select, opens the site and web, runs a BRIRERELListQuery
 * and copies the results into a DataTable. Each selected field gets a column typed from its
 * SharePoint field type and a FieldValueReader that pulls its value from an item. URL, access,
 * missing-list and SPException failures are rethrown as ListDataSourceException.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using AldaTec.Collections;
using AldaTec.Diagnostics;
using AldaTec.Platform.Query;
using AldaTec.Query;
using AldaTec.Web.UI;
using Microsoft.SharePoint;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;
using System.ComponentModel.Design;

namespace AldaTec.Platform.WebControls
{
    public class ListDataSource : BRIRERELDataSourceControl
    {
        private static readonly ILog Logger = LogManager.GetLogger();

        #region ListDataSourceView

        // The ListDataSourceView class is nested within the ListDataSource class.
        private class ListDataSourceView : DataSourceView
        {
            /// <summary>
            /// Owning control, read for all query settings on every select.
            /// </summary>
            private ListDataSource dataSource;
            internal const string Name = "DefaultView";

            internal ListDataSourceView(ListDataSource owner, string viewName)
                : base(owner, viewName)
            {
                this.dataSource = owner;
            }

            public override bool CanInsert
            {
                get
                {
                    return false;
                }
            }
            public override bool CanDelete
            {
                get
                {
                    return false;
                }
            }
            public override bool CanUpdate
            {
                get
                {
                    return false;
                }
            }
            /// <summary>
            /// Sorting is applied to the returned DataView, so only the request's sort expression
            /// is needed; paging stays off.
            /// </summary>
            public override bool CanSort
            {
                get
                {
                    return true;
                }
            }
            public override bool CanPage
            {
                get
                {
                    return false;
                }
            }

            protected override IEnumerable ExecuteSelect(DataSourceSelectArguments arguments)
            {
                return LoadData(arguments);
            }

            protected override int ExecuteInsert(IDictionary values)
            {
                throw new NotSupportedException();
            }

            protected override int ExecuteUpdate(IDictionary keys, IDictionary values, IDictionary oldValues)
            {
                throw new NotSupportedException();
            }

            protected override int ExecuteDelete(System.Collections.IDictionary keys, System.Collections.IDictionary oldValues)
            {
                throw new NotSupportedException();
            }


            private IEnumerable LoadData(DataSourceSelectArguments arguments)
            {
                // Turns off SharePoint's own handling of access-denied errors while the query
                // runs, so they reach the catch blocks below as exceptions; the finally block
                // restores the saved setting even when the query fails.
                var saveCatchAccessDeniedFlag = Microsoft.SharePoint.SPSecurity.CatchAccessDeniedException;
                Microsoft.SharePoint.SPSecurity.CatchAccessDeniedException = false;
                BRIRERELUrl aspnetUrl = null;
                SPSite site = null;
                SPWeb web = null;
                try
                {
                    aspnetUrl = new BRIRERELUrl(dataSource.ListUrl);
                    // Site and web are opened fresh for each select and disposed in finally, web
                    // before site.
                    site = new SPSite(aspnetUrl.ToString());
                    web = site.OpenWeb();
                    // query for list items
                    SPList list = web.GetList(aspnetUrl.CanonicalPath);
                    BRIRERELListQuery query = new BRIRERELListQuery(list);
                    // Selected and ordering fields are copied straight from ViewFields and
                    // OrderByFields; the table's column order follows SelectColumns.
                    query.SelectColumns.Add(dataSource.ViewFields);
                    query.SortColumns.Add(dataSource.OrderByFields);
                    if (!string.IsNullOrEmpty(dataSource.WhereExpression))
                    {
                        // Parsed anew on each select; a null or empty WhereExpression skips
                        // parsing entirely.
                        query.WhereExpression = QueryExpression.Parse(dataSource.WhereExpression);
                    }
                    if (arguments.MaximumRows > 0)
                    {
                        // The request's MaximumRows takes precedence over the control's RowLimit:
                        // MaximumRows 20 limits to 20, MaximumRows 0 with RowLimit 50 limits to
                        // 50, and both at 0 leave the query's RowLimit unset.
                        query.RowLimit = arguments.MaximumRows;
                    }
                    else if (dataSource.RowLimit > 0)
                    {
                        query.RowLimit = (int)dataSource.RowLimit;
                    }
                    SPListItemCollection items;
                    if (dataSource.ListView != null)
                    {
                        // A named list view, when set, is passed to Execute; otherwise the query
                        // runs without one.
                        items = query.Execute(dataSource.ListView);
                    }
                    else
                    {
                        items = query.Execute();
                    }
                    // init column to be returned
                    DataTable table = new DataTable();
                    // Column 0 always holds the item ID; the selected fields follow from column 1.
                    DataColumn column = new DataColumn("Id", typeof(int));
                    column.ReadOnly = true;
                    table.Columns.Add(column);

                    int i = 0;
                    SPFieldCollection listFields = list.Fields;
                    FieldValueReader[] readers = new FieldValueReader[query.SelectColumns.Count];
                    foreach (QueryColumn colynm in query.SelectColumns)
                    {
                        // Fields are looked up by internal name, and DataTypeForSPField also names
                        // the column by internal name.
                        SPField listField = listFields.GetFieldByInternalName(colynm.Name);
                        FieldValueReader accessor;
                        DataTypeForSPField(table, listField, out column, out accessor);
                        table.Columns.Add(column);
                        // readers[i] fills column i + 1: with ViewFields "Title" and "Modified",
                        // reader 0 fills Title at index 1 and reader 1 fills Modified at index 2.
                        readers[i++] = accessor;
                    }

                    // populate data table
                    foreach (SPListItem item in items)
                    {
                        DataRow dataRow = table.NewRow();
                        dataRow[0] = item.ID;
                        i = 0;
                        for (; i < readers.Length; i++)
                        {
                            object fieldValue = readers[i].GetValue(item);
                            // A null value is not written, so that cell keeps the DBNull a new row
                            // starts with.
                            if (fieldValue != null)
                            {
                                dataRow[i + 1] = fieldValue;
                            }
                        }
                        table.Rows.Add(dataRow);
                    }

                    // Marks all rows as unchanged before they are wrapped in the view.
                    table.AcceptChanges();

                    DataView dataView = new DataView(table);
                    // There is no default sort; without a sort expression in the request, rows
                    // keep the order the query returned them in.
                    if (!string.IsNullOrEmpty(arguments.SortExpression))
                    {
                        dataView.Sort = arguments.SortExpression;
                    }
                    return dataView;

                }
                catch (UriFormatException exception)
                {
                    throw new ListDataSourceException(exception.Message, exception);
                }
                catch (UnauthorizedAccessException exception)
                {
                    throw new ListDataSourceException(exception.Message, exception);
                }
                catch (FileNotFoundException exception)
                {
                    // A missing site or list surfaces here, and the message names the list URL.
                    throw new ListDataSourceException(string.Format("Cannot find the list {0}", aspnetUrl.ToString()), exception);
                }
                catch (SPException exception)
                {
                    // Only these four exception types are wrapped; any other exception passes
                    // through unchanged.
                    throw new ListDataSourceException(exception.Message, exception);
                }
                finally
                {
                    if (web != null) web.Dispose();
                    if (site != null) site.Dispose();
                    Microsoft.SharePoint.SPSecurity.CatchAccessDeniedException = saveCatchAccessDeniedFlag;
                }
            }

            private void DataTypeForSPField(DataTable table, SPField spField, out DataColumn dataColumn, out FieldValueReader reader)
            {
                Type type;
                // Maps the field type to a column type and a reader: Text, Choice, MultiChoice,
                // Lookup, URL, Note and File become string; DateTime stays DateTime; Integer and
                // Counter become Int32; Currency becomes Double; Boolean stays Boolean; unlisted
                // types throw.
                switch (spField.Type)
                {
                    case SPFieldType.Text:
                    case SPFieldType.Choice:
                    case SPFieldType.MultiChoice:
                    case SPFieldType.Lookup:
                    case SPFieldType.URL:
                    case SPFieldType.Note:
                    case SPFieldType.File:
                        type = typeof(string);
                        reader = new SFieldValueToFieldArrayReader(spField.Id);
                        break;
                    case SPFieldType.DateTime:
                        type = typeof(System.DateTime);
                        reader = new SFieldValueToFieldArrayReader(spField.Id);
                        break;
                    case SPFieldType.Integer:
                    case SPFieldType.Counter:
                        type = typeof(System.Int32);
                        reader = new SFieldValueToFieldArrayReader(spField.Id);
                        break;
                    case SPFieldType.Currency:
                        type = typeof(System.Double);
                        reader = new SFieldValueToFieldArrayReader(spField.Id);
                        break;
                    case SPFieldType.Boolean:
                        type = typeof(System.Boolean);
                        reader = new SFieldValueToFieldArrayReader(spField.Id);
                        break;
                    case SPFieldType.Invalid:
                        // For Invalid-typed fields, "PublishingPageImage" becomes a string column
                        // holding the image URL; any other such field becomes an object column
                        // holding the raw value.
                        if (spField.InternalName == "PublishingPageImage")
                        {
                            type = typeof(string);
                            reader = new SPublishingFieldToStringReader(spField.Id);
                        }
                        else
                        {
                            type = typeof(object);
                            reader = new SFieldValueToFieldArrayReader(spField.Id);
                        }
                        break;
                    default:
                        throw new ListDataSourceException("Field type not supported: " + spField.Type);
                }

                // Naming the column by internal name matches the name LoadData uses to look the
                // field up.
                dataColumn = new DataColumn(spField.InternalName, type);
                dataColumn.ReadOnly = true;
            }

            #region FieldValueReader

            /// <summary>
            /// Pulls one field's value from an item, keyed by the field's Guid; LoadData keeps one
            /// reader per selected column, in column order.
            /// </summary>
            private abstract class FieldValueReader
            {
                protected readonly Guid _id;

                internal abstract object GetValue(SPListItem spListItem);

                internal FieldValueReader(Guid id)
                {
                    this._id = id;
                }
            }

            private class SFieldValueToFieldArrayReader : FieldValueReader
            {
                internal SFieldValueToFieldArrayReader(Guid id)
                    : base(id)
                {
                }
                /// <summary>
                /// Returns the item's raw value for the field; a null result leaves the cell unset.
                /// </summary>
                internal override object GetValue(SPListItem spListItem) { return spListItem[_id]; }
            }

            private class SPublishingFieldToStringReader : FieldValueReader
            {
                internal SPublishingFieldToStringReader(Guid id)
                    : base(id)
                {
                }
                internal override object GetValue(SPListItem spListItem)
                {
                    string publishingFieldAsString = null;
                    // Only an ImageFieldValue yields a URL; any other value, including null,
                    // returns null, which leaves the cell as DBNull.
                    if (spListItem[_id] is Microsoft.SharePoint.Publishing.Fields.ImageFieldValue)
                    {
                        publishingFieldAsString = ((Microsoft.SharePoint.Publishing.Fields.ImageFieldValue)spListItem[_id]).ImageUrl;
                    }
                    return publishingFieldAsString;
                }
            }

            #endregion FieldValueReader
        }
        #endregion ListDataSourceView


        #region Properties

        private string listUrl;

        public string ListUrl
        {
            get { return listUrl; }
            set { listUrl = value; }
        }

        private string listView;

        public string ListView
        {
            get { return listView; }
            set { listView = value; }
        }

        /// <summary>
        /// Zero means no limit from the control; values above zero apply only when the request's
        /// MaximumRows is not above zero.
        /// </summary>
        private uint rowLimit;

        public uint RowLimit
        {
            get { return rowLimit; }
            set { rowLimit = value; }
        }

        /// <summary>
        /// Both lists are created once and exposed read-only, so callers add names to them rather
        /// than replacing them.
        /// </summary>
        private readonly StringList viewFields = new StringList();

        public StringList ViewFields
        {
            get { return viewFields; }
        }

        private readonly StringList orderByFields = new StringList();
        public StringList OrderByFields
        {
            get { return orderByFields; }
        }

        private string whereExpression;

        /// <summary>
        /// Expression text given to QueryExpression.Parse on each select when non-empty.
        /// </summary>
        public string WhereExpression
        {
            get { return whereExpression; }
            set { whereExpression = value; }
        }

        #endregion Properties

        #region Data

        private ListDataSourceView view;

        /// <summary>
        /// Creates the one view on the first request and returns that same view for every later
        /// name.
        /// </summary>
        protected override DataSourceView GetView(string viewName)
        {
            if (view == null)
            {
                view = new ListDataSourceView(this, viewName);
            }
            return view;
        }

        protected override ICollection GetViewNames()
        {
            StringCollection names = new StringCollection();
            // Advertises only "DefaultView".
            names.Add(ListDataSourceView.Name);
            return names;
        }
        #endregion Data
    }
}
