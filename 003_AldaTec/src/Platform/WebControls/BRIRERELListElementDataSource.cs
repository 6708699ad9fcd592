/*
 * Turns the items of a deployment list element into a sortable, read-only DataView for data-bound
 * controls. The control holds the element in List and hands out one cached ListItemsView. On each
 * select, the view builds a DataTable with fixed underscore columns for id, URL, folder, type,
 * version count and byte sizes, plus columns for the list's visible Text and URL fields. Rows come
 * from the items, kept as files or folders depending on the list kind, with field values taken
 * from each item's last version, and are sorted by the request's sort expression or
 * DefaultSortExpression.
 */
using System;
using Microsoft.SharePoint;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Web.UI;

// AldaTec
using AldaTec.Platform.Deployment;
using AldaTec.Platform.Deployment.Model;

namespace AldaTec.Platform.WebControls
{
    public class BRIRERELListElementDataSource : BRIRERELDeploymentDataSource
    {
        #region ListItemsView

        private class ListItemsView : BRIRERELElementDataSourceView
        {
            internal const string ViewName = "ListItemsView";

            /// <summary>
            /// Owning control, read for List and DefaultSortExpression on every select, so changes
            /// to either show up on the next select.
            /// </summary>
            private readonly BRIRERELListElementDataSource _dataSource;

            #region Constructor

            internal ListItemsView(BRIRERELListElementDataSource dataSource, string name)
                : base(dataSource, name)
            {
                _dataSource = dataSource;
            }

            #endregion Constructor

            #region Properties

            /// <summary>
            /// Overrides the base refusal because Select applies the sort itself through the
            /// DataView it returns.
            /// </summary>
            public override bool CanSort
            {
                get
                {
                    return true;
                }
            }

            #endregion Properties

            #region ExecuteSelect

            protected override IEnumerable ExecuteSelect(DataSourceSelectArguments arguments)
            {
                return Select(arguments);
            }

            private IEnumerable Select(DataSourceSelectArguments arguments)
            {
                // A List that is null, not a BRIRERELListElement, or without items yields an empty
                // DataView instead of null, so bound controls simply show no rows.
                var element = _dataSource.List as BRIRERELListElement;
                if (element == null || !element.HasItems)
                {
                    return new DataView();
                }

                return Select(arguments, element);
            }
            private IEnumerable Select(DataSourceSelectArguments arguments, BRIRERELListElement element)
            {
                // init source table
                var table = InitTable(element);

                // Mappings are fetched once per select, rooted at "/", and reused for every item's
                // folder below.
                BRIRERELUrlMappingCollection urlMappings = element.GetUrlMappings("/");

                // populate item data
                foreach (var item in element.Items)
                {
                    // let through only discussion folders or items with file type
                    if ((element.BaseTypeId != (int)SPBaseType.DiscussionBoard && element.BaseTemplateId != 108))
                    {
                        // Lists that are neither of the discussion board base type nor of template
                        // 108 keep only File items; lists that are either keep only Folder items.
                        if (item.Type != SPFileSystemObjectType.File)
                        {
                            continue;
                        }
                    }
                    else
                    {
                        if (item.Type != SPFileSystemObjectType.Folder)
                        {
                            continue;
                        }
                    }

                    DataRow row = table.NewRow();
                    row["_Id"] = item.Id;
                    row["_IntId"] = item.IntId;
                    row["_ServerUrl"] = item.ServerUrl;
                    row["_Name"] = item.Name;
                    // Counts every version but the last, so an item with 3 versions shows 2.
                    row["_Versions"] = item.Versions.Count - 1;

                    // fields
                    BRIRERELListItemVersionElement latestVersion = item.Versions.Last();

                    // Loop over fields of parent 'List'
                    if (latestVersion.Fields != null)
                    {
                        // Walks the list's field definitions rather than the version's values;
                        // hidden fields are skipped, and types other than Text and URL fall
                        // through the switch, matching InitTable, which makes columns only for
                        // those two.
                        foreach (BRIRERELFieldElement field in element.Fields)
                        {
                            if (field.Hidden)
                            {
                                continue;
                            }
                            // A field with no value in the latest version leaves fieldValue null,
                            // and the URL case then writes neither of its cells.
                            BRIRERELFieldValueElement fieldElement = latestVersion.Fields[field.Id];
                            object fieldValue = null;
                            if (fieldElement != null)
                            {
                                fieldValue = fieldElement.Value;
                            }
                            switch (field.Type)
                            {
                                case SPFieldType.Text:
                                    row[field.Name] = fieldValue;
                                    break;
                                case SPFieldType.URL:
                                    if (fieldValue != null)
                                    {
                                        string userFieldValue = (string)fieldValue;
                                        string userName = null;
                                        int commaIndex = userFieldValue.IndexOf(',');
                                        if (commaIndex > 0)
                                        {
                                            userName = userFieldValue.Substring(commaIndex + 1).Trim();
                                            userFieldValue = userFieldValue.Substring(0, commaIndex);
                                        }
                                        row[field.Name] = userFieldValue;
                                        row[field.Name + "Title"] = userName;
                                    }
                                    break;
                            }
                        }
                    }
                    // type
                    if (element.BaseTypeId == (int)SPBaseType.DocumentLibrary && !string.IsNullOrEmpty(item.Name))
                    {
                        // Type is the text after the last dot, set only for document libraries and
                        // only when that dot is not the first character: "plan.v2.docx" gives
                        // "docx", while ".config" or a name without a dot leaves _Type unset.
                        int dotIndex = item.Name.LastIndexOf('.');
                        if (dotIndex > 0)
                        {
                            row["_Type"] = item.Name.Substring(dotIndex + 1);
                        }
                    }

                    // folder
                    string targetUrl = urlMappings.GetTargetUrl(item.ServerUrl);
                    // Folder is the mapped target URL up to its last slash: "/docs/a/b.txt" gives
                    // "/docs/a", while "/b.txt" (slash at position 0) or a URL with no slash gives
                    // an empty string.
                    int lasdSlash = targetUrl.LastIndexOf('/');
                    string folder = lasdSlash > 0 ? targetUrl.Substring(0, lasdSlash) : "";
                    row["_Folder"] = folder;

                    // size
                    long fileSize = 0;
                    long versionsSize = 0;
                    BRIRERELFileElement file = item.File;
                    if (file != null)
                    {
                        // The last file version counts as the current file and all earlier ones as
                        // history: lengths 100, 200 and 300 give _Size 300, _VersionsSize 300 and
                        // _TotalSize 600. Items without a file get zero in all three.
                        int departmentsCount = file.Versions.Count - 1;
                        for (int index = 0; index < departmentsCount; index ++)
                        {
                            versionsSize += file.Versions[index].Length;
                        }

                        fileSize = file.Versions[departmentsCount].Length;
                    }
                    row["_Size"] = fileSize;
                    row["_VersionsSize"] = versionsSize;
                    row["_TotalSize"] = fileSize + versionsSize;

                    // add row
                    table.Rows.Add(row);
                }

                // accept changes on table
                table.AcceptChanges();

                // The request's sort expression wins; DefaultSortExpression is used only when that
                // one is null or empty.
                string sortExpression = arguments.SortExpression;
                if (string.IsNullOrEmpty(sortExpression))
                {
                    sortExpression = _dataSource.DefaultSortExpression;
                }
                // The rows must be accepted first, since a view filtered to OriginalRows leaves
                // out rows still in the Added state and would otherwise come back empty.
                DataView view = new DataView(table, null, sortExpression, DataViewRowState.OriginalRows);

                return view;
            }
            private static DataTable InitTable(BRIRERELListElement element)
            {
                // A new table is built on every call, so each select reflects the element's
                // current items and fields.
                DataTable table = new DataTable("Item");
                table.Columns.Add(new DataColumn("_Id", typeof(Guid)));
                table.Columns.Add(new DataColumn("_IntId", typeof(int)));
                table.Columns.Add(new DataColumn("_ServerUrl", typeof(string)));
                table.Columns.Add(new DataColumn("_Folder", typeof(string)));
                table.Columns.Add(new DataColumn("_Type", typeof(string)));
                table.Columns.Add(new DataColumn("_Name", typeof(string)));
                table.Columns.Add(new DataColumn("_Versions", typeof(int)));
                table.Columns.Add(new DataColumn("_Size", typeof(long)));
                table.Columns.Add(new DataColumn("_VersionsSize", typeof(long)));
                table.Columns.Add(new DataColumn("_TotalSize", typeof(long)));

                // adding columns for list's fields
                if (element.HasFields)
                {
                    // Only visible Text and URL fields get columns, named by field name; a URL
                    // field adds a second column with the suffix "Title" for the text after the
                    // comma.
                    foreach (BRIRERELFieldElement column in element.Fields)
                    {
                        if (column.Hidden)
                        {
                            continue;
                        }
                        switch (column.Type)
                        {
                            case SPFieldType.Text:
                                table.Columns.Add(new DataColumn(column.Name, typeof(string)));
                                break;
                            case SPFieldType.URL:
                                table.Columns.Add(new DataColumn(column.Name, typeof(string)));
                                table.Columns.Add(new DataColumn(column.Name + "Title", typeof(string)));
                                break;
                        }
                    }
                }

                // making all columns read-only
                foreach (DataColumn column in table.Columns)
                {
                    // Every column is marked read-only, so consumers of the returned view cannot
                    // edit its cells.
                    column.ReadOnly = true;
                }

                // return table
                return table;
            }

            #endregion ExecuteSelect
        }
        #endregion ListItemsView

        #region Constructor

        /// <summary>
        /// Initializes a new instance, 
        /// </summary>
        public BRIRERELListElementDataSource()
        {
        }

        #endregion Constructor

        #region Prepared views

        private ListItemsView _view;

        #endregion Prepared views

        #region Properties
        
        #region List
        private BRIRERELListElement _list;
        /// <summary>
        /// Gets or sets the list element whose items are exposed.
        /// </summary>
        public BRIRERELListElement List
        {
            get
            {
                return _list;
            }
            set
            {
                _list = value;
            }
        }
        #endregion List

        #endregion Properties

        #region Methods

        #region Get view methods

        /// <summary>
        /// The view is built once, with whatever name the first call passes, and that same view is
        /// returned for every later name.
        /// </summary>
        protected override DataSourceView GetView(string viewName)
        {
            if (_view == null)
            {
                _view = new ListItemsView(this, viewName);
            }
            return _view;
        }

        #endregion Get view methods

        protected override ICollection GetViewNames()
        {
            System.Collections.Specialized.StringCollection views = new System.Collections.Specialized.StringCollection();
            // Advertises only the single name "ListItemsView".
            views.Add(ListItemsView.ViewName);
            return views;
        }

        #endregion Methods
    }
}
