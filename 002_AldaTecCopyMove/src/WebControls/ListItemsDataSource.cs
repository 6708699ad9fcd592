/*
 * Supplies a read-only, sortable table of the items in one SharePoint list folder to data-bound
 * controls. ListItemsDataSource holds the list, view, folder, query text, paging position and
 * selected IDs it was constructed with. A single cached view reads these values when a bound
 * control selects. SelectTable builds an SPQuery, runs it through StartQuery, and turns each
 * returned item into a row whose columns follow the Column enum. It then wraps the table in a
 * DataView sorted by the caller's sort expression; insert, update and delete throw
 * NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Web.UI;
using Microsoft.SharePoint;
using AldaTec.Common;
using AldaTec.Platform;
using AldaTec.Platform.Query;
using SPListItem = Microsoft.SharePoint.SPListItem;
using SPListItemCollection = Microsoft.SharePoint.SPListItemCollection;
using SPUtility = Microsoft.SharePoint.Utilities.SPUtility;

namespace AldaTec.CopyMove.WebControls
{
    /// <summary>
    /// A data source that retrieves the list items from a specified list and folder
    /// within that list, filtered by the IDs that you supply.
    /// </summary>
    internal class ListItemsDataSource : DataSourceControl
    {
        /// <summary>
        /// The name of the default view.
        /// </summary>
        internal const string DefaultViewName = "DefaultView";

        /// <summary>
        /// Columns retrieved in the data source.
        /// </summary>
        private enum Column
        {
            /// <summary>
            /// The enum order must match the column order in InitializeDataTable, because rows are
            /// filled by (int)Column index; reordering one without the other writes values into the
            /// wrong columns or fails on type conversion.
            /// </summary>
            ID, SubmitValue, Selected, IconUrl, IconOverlayUrl, Name, Title, Size
        }

        /// <summary>
        /// Created on the first GetView call and then reused, so the view name passed on that first
        /// call is the one the view keeps.
        /// </summary>
        private ListItemsDataSourceView _view;
        private readonly SPList List;
        private readonly SPView View;
        private readonly SPFolder Folder;
        private readonly string ViewFieldsCsv;
        private readonly string Position;
        private readonly string[] Selection;

        internal ListItemsDataSource(SPList list, SPView view, SPFolder folder, string viewFieldsCsv, string position, string[] selection)
        {
            List = list;
            View = view;
            Folder = folder;
            ViewFieldsCsv = viewFieldsCsv;
            Position = position;
            Selection = selection;
        }

        internal SPList DataList
        {
            get { return List; }
        }

        internal SPView DataView
        {
            get { return View; }
        }

        internal SPFolder DataFolder
        {
            get { return Folder; }
        }

        internal string ViewFields
        {
            get { return ViewFieldsCsv; }
        }

        internal string ListPosition
        {
            get { return Position; }
        }

        /// <summary>
        /// Returns the same cached view for any viewName once it exists.
        /// </summary>
        protected override DataSourceView GetView(string viewName)
        {
            if (_view == null)
            {
                _view = new ListItemsDataSourceView(this, viewName);
            }
            return _view;
        }

        protected override ICollection GetViewNames()
        {
            var viewNames = new StringCollection();
            // DefaultViewName is the only name this source advertises.
            viewNames.Add(DefaultViewName);
            return viewNames;
        }

        /// <summary>
        /// Exact, case-sensitive match against the selection; a null selection means nothing is
        /// selected. IDs are formatted with the invariant culture, so "12" matches a selected "12"
        /// but not "012".
        /// </summary>
        private bool Contains(string value)
        {
            return Selection != null && Selection.Any(s => s.Equals(value));
        }

        private class ListItemsDataSourceView : DataSourceView
        {
            private readonly ListItemsDataSource _dataSource;

            internal ListItemsDataSourceView(ListItemsDataSource dataSource, string viewName)
                : base(dataSource, viewName)
            {
                _dataSource = dataSource;
            }

            public override bool CanInsert
            {
                get { return false; }
            }

            public override bool CanDelete
            {
                get { return false; }
            }

            public override bool CanUpdate
            {
                get { return false; }
            }

            public override bool CanSort
            {
                get { return true; }
            }

            public override bool CanPage
            {
                get { return false; }
            }

            protected override IEnumerable ExecuteSelect(DataSourceSelectArguments arguments)
            {
                return SelectTable(arguments);
            }

            protected override int ExecuteInsert(IDictionary values)
            {
                throw new NotSupportedException();
            }

            protected override int ExecuteUpdate(IDictionary keys, IDictionary values, IDictionary oldValues)
            {
                throw new NotSupportedException();
            }

            protected override int ExecuteDelete(IDictionary keys, IDictionary oldValues)
            {
                throw new NotSupportedException();
            }

            private IEnumerable SelectTable(DataSourceSelectArguments args)
            {
                // Every row must be built against this table's schema, which the Column indexes
                // assume.
                DataTable data = InitializeDataTable();

                SPList list = _dataSource.DataList;
                var web = list.ParentWeb;
                var site = web.Site;
                var spContext = new BRIRERELContext(null, null, site, web, list, null, web.CurrentUser);
                // The ViewFields string, when given, becomes the query's Query text; otherwise the
                // factory's query is used as created.
                var query = SPQueryFactory.CreateQuery(spContext, "", null);
                if (_dataSource.ViewFields != null)
                {
                    query.Query = _dataSource.ViewFields;
                }
                // Without an explicit folder, the query is scoped to the list's root folder.
                if (_dataSource.DataFolder == null)
                {
                    query.Folder = _dataSource.DataList.RootFolder;
                }
                else
                {
                    query.Folder = _dataSource.DataFolder;
                }
                // The view's row limit applies when a view is set; otherwise at most 250 items are
                // fetched per call.
                if (_dataSource.DataView != null)
                {
                    query.RowLimit = _dataSource.DataView.RowLimit;
                }
                else
                {
                    query.RowLimit = 250;
                }

                SPListItemCollection items = StartQuery(query);

                // Resolved lazily on the first non-file item and reused for the rest of this
                // select; if it resolves to null, it is looked up again for each later such item.
                string titleColumnName = null;
                foreach (SPListItem item in items)
                {
                    DataRow row = data.NewRow();

                    string id = item.ID.ToString(CultureInfo.InvariantCulture);
                    row[(int)Column.ID] = item.ID;
                    row[(int)Column.SubmitValue] = id;
                    // Marks the row selected when its ID string appears in the selection passed to
                    // the constructor.
                    row[(int)Column.Selected] = _dataSource.Contains(id);

                    if (item.FileSystemObjectType == SPFileSystemObjectType.Folder)
                    {
                        SPFolder folder = item.Folder;

                        // Folders without this property are skipped: the row was created but is
                        // never added to the table.
                        if (folder.Properties["vti_listservertemplate"] == null)
                        {
                            continue;
                        }

                        // Folder rows set only ID, SubmitValue, Selected, IconUrl and Name; Title,
                        // Size and IconOverlayUrl stay DBNull.
                        row[(int)Column.IconUrl] = BRIRERELUrl.GetServerRelativeUrl("/~layouts/images/folder.gif");
                        row[(int)Column.Name] = folder.Name;
                    }
                    else
                    {
                        SPFile file = item.File;

                        if (file != null)
                        {
                            row[(int)Column.Name] = file.Name;
                            row[(int)Column.Title] = file.Title;

                            // MapToIcon resolves the icon file name from the file URL, using the
                            // current request's web, so this path needs an SPContext; the name is
                            // appended to the images folder URL.
                            row[(int)Column.IconUrl] =
                                Url.Combine(BRIRERELUrl.GetServerRelativeUrl("/~layouts/images"), SPUtility.MapToIcon(SPContext.Current.Web, item.File.Url, String.Empty));

                            // Any checkout type other than None adds the overlay image, which
                            // ItemTypeImage-style rendering can place over the icon.
                            if (file.CheckOutType != SPFile.SPCheckOutType.None)
                            {
                                row[(int)Column.IconOverlayUrl] = BRIRERELUrl.GetServerRelativeUrl("/~layouts/images/checkoutoverlay.gif");
                            }

                            // File length in bytes, stored in the long Size column so sorting by
                            // size is numeric.
                            row[(int)Column.Size] = file.Length;
                        }
                        else
                        {
                            // list item, show title or first field, which is probably the title

                            if (titleColumnName == null)
                            {
                                // See GetTitleColumnName: without a view this is always null, so
                                // such items show "No Title".
                                titleColumnName = GetTitleColumnName();
                            }

                            // If no title column was found, titleColumnName stays null and the
                            // item falls back to "No Title".
                            object titleFieldValue = titleColumnName != null ? item[titleColumnName] : null;
                            string title = titleFieldValue != null ? titleFieldValue.ToString() : "No Title";

                            row[(int)Column.Title] = title;
                            // Plain list items get a generic icon chosen by the list's base
                            // template, not per item.
                            row[(int)Column.IconUrl] = Url.Combine(BRIRERELUrl.GetServerRelativeUrl("/~layouts/images"), LookupListIcon());
                        }
                    }

                    data.Rows.Add(row);
                }

                // Marks every added row as Unchanged before the table is handed out.
                data.AcceptChanges();

                // CanPage is false, so all fetched rows are returned; a sort expression such as
                // "Name DESC" is applied to the view, not to the query.
                DataView view = new DataView(data);
                if (!string.IsNullOrEmpty(args.SortExpression))
                {
                    view.Sort = args.SortExpression;
                }
                return view;
            }

            private string GetTitleColumnName()
            {
                // With no SPView there are no view fields to search, so the title column comes
                // from GetTaskListColumnName, which returns null.
                if (_dataSource.DataView == null)
                {
                    return GetTaskListColumnName();
                }

                return GetNonTaskListColumnName();
            }

            /// <summary>
            /// Searches the view's fields for the column that best serves as a title, returning
            /// null when nothing fits.
            /// </summary>
            private string GetNonTaskListColumnName()
            {
                string name = null;

                foreach (string viewField in _dataSource.DataView.ViewFields)
                {
                    // An exact "Title" wins immediately.
                    if(viewField == "Title")
                    {
                        name = viewField;
                        break;
                    }
                    // Otherwise the last field containing "title" in any case is kept. For
                    // example, with fields LinkTitle and LinkTitleNoMenu the result is
                    // LinkTitleNoMenu; with LinkTitle and then Title it is Title.
                    if (viewField.IndexOf("Title", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        name = viewField;
                    }
                }

                // Fallback: take the first visible, required field of the list, in the order of
                // the list's Fields collection.
                if (name == null)
                {
                    SPField field = null;

                    foreach (SPField fld in _dataSource.DataList.Fields)
                    {
                        if (!fld.Hidden && fld.Required)
                        {
                            field = fld;
                            break;
                        }
                    }

                    if (field != null)
                    {
                        // Prefer a view field whose name equals that field's internal name
                        // exactly.
                        foreach (string viewField in _dataSource.DataView.ViewFields)
                        {
                            if (viewField == field.InternalName)
                            {
                                name = viewField;
                                break;
                            }
                        }
                    }

                    // Failing that, accept the first view field containing the internal name,
                    // ignoring case.
                    if (field != null && name == null)
                    {
                        foreach (string viewField in _dataSource.DataView.ViewFields)
                        {
                            if (viewField.IndexOf(field.InternalName, StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                name = viewField;
                                break;
                            }
                        }
                    }
                }

                return name;
            }

            private string GetTaskListColumnName()
            {
                return null;
            }

            private SPListItemCollection StartQuery(SPQuery query)
            {
                // A non-empty paging position makes the query resume after the page that position
                // describes.
                if (!string.IsNullOrEmpty(_dataSource.ListPosition))
                {
                    query.ListItemCollectionPosition = new SPListItemCollectionPosition(_dataSource.ListPosition);
                }

                // The view ID overload is used only when a view exists and no explicit query text
                // was supplied; the GUID is passed in braced "B" format, upper-cased.
                SPListItemCollection items = _dataSource.DataView != null && _dataSource.ViewFields == null
                    ? _dataSource.DataList.GetItems(query, _dataSource.DataView.ID.ToString("B").ToUpper())
                    : _dataSource.DataList.GetItems(query);
                return items;
            }

            /// <summary>
            /// Chooses a 16-pixel icon file name from the list's base template, with a generic list
            /// icon for every template not named here.
            /// </summary>
            private string LookupListIcon()
            {
                switch (_dataSource.DataList.BaseTemplate)
                {
                    case SPListTemplateType.Announcements:
                        return "sts_list_announcements16.gif";

                    case SPListTemplateType.Contacts:
                        return "sts_list_contacts16.gif";

                    case SPListTemplateType.Events:
                        return "sts_list_events16.gif";

                    case SPListTemplateType.Tasks:
                    case SPListTemplateType.GanttTasks:
                        return "sts_list_tasks16.gif";

                    case SPListTemplateType.Links:
                        return "sts_list_links16.gif";

                    default:
                        return "sts_list16.gif";
                }
            }

            /// <summary>
            /// Column names and types must line up with the Column enum order and with the values
            /// SelectTable assigns, for example int ID and long Size.
            /// </summary>
            private static DataTable InitializeDataTable()
            {
                var data = new DataTable
                {
                    Columns =
                    {
                        {"ID", typeof (int)},
                        {"SubmitValue", typeof (string)},
                        {"Selected", typeof (bool)},
                        {"IconUrl", typeof (string)},
                        {"IconOverlayUrl", typeof (string)},
                        {"Name", typeof (string)},
                        {"Title", typeof (string)},
                        {"Size", typeof (long)}
                    }
                };
                return data;
            }
        }
    }
}
