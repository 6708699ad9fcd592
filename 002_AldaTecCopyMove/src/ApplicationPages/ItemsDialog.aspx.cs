/*
 * Shows the items picked for a copy or move in a grid, as the shared base of the item dialogs. On
 * Load, CreateDataSource resolves the list, view, folder, filter and item ids from the transaction
 * info, the posted form and the source page's URL, and SetupGrid adds the columns: checkbox, type
 * icon, then name, title and size, with name and size only for document libraries. On PreRender
 * the grid is bound, so binding runs after any click handler of the request. Each column template
 * fills its control from the row's DataRowView when it binds. UpdateDialogLocation reads the
 * ticked "items" checkboxes back into ItemIds before redirecting to the next dialog.
 */
namespace AldaTec.CopyMove.ApplicationPages
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.Security;
    using System.Text;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Xml;
    using Collections;
    using Diagnostics;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.WebControls;
    using Platform;
    using Platform.Extensions;
    using Text;
    using WebControls;

    /// <summary>
    /// Base page for copy and move dialogs.
    /// </summary>
    ///
    public abstract class ItemsDialog : DialogPage
    {
        protected SPGridView ItemGrid;

        protected CheckBox IncludeVersionsCheckBox;

        protected CheckBox IncludeSecurityCheckBox;

        /// <summary>
        /// Used by PageLoad and PagePreRender to log a failure as fatal before it is rethrown.
        /// </summary>
        private readonly ILog log = LogManager.GetLogger();

        /// <summary>
        /// The selection handed in by the caller: one item by URL, the ids of several items, the
        /// list and view, and the URL of the page the items were chosen on.
        /// </summary>
        internal string SourceItemId
        {
            // Holds an item URL rather than a numeric id; CreateDataSource resolves it with
            // TryGetListItem, and CreateFilterString with GetListItem.
            get { return this.TransactionInfo.ItemUrl; }
        }

        /// <summary>
        /// The setter writes straight into TransactionInfo, which UpdateDialogLocation does before
        /// redirecting, so the narrowed selection travels with the transaction.
        /// </summary>
        internal string[] ItemIds
        {
            get { return this.TransactionInfo.ItemIds; }
            set { this.TransactionInfo.ItemIds = value; }
        }

        internal Guid SourceListId
        {
            get { return this.TransactionInfo.ListId; }
        }

        internal Guid SourceViewId
        {
            get { return this.TransactionInfo.ViewId; }
        }

        internal string SourceUrl
        {
            get { return this.TransactionInfo.Source; }
        }

        /// <summary>
        /// Initializes a new instance of the ItemsDialog class.
        /// </summary>
        ///
        protected ItemsDialog()
        {
            // The data source and columns are set up on Load, and the grid is bound on PreRender,
            // after postback events have been handled.
            Load += this.PageLoad;
            PreRender += this.PagePreRender;
        }

        /// <summary>
        /// Handles the Load event of the Page control.
        /// </summary>
        ///
        /// <param name="sender">
        /// The source of the event.
        /// </param>
        ///
        /// <param name="e">
        /// An EventArgs that contains the event data.
        /// </param>
        ///
        private void PageLoad(
            object sender,
            EventArgs e)
        {
            // The bare throw keeps the original stack trace after the exception has been logged.
            try
            {
                this.SetupGrid();
            }
            catch (Exception ex)
            {
                this.log.Fatal(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Handles the PreRender event of the Page control.
        /// </summary>
        ///
        /// <param name="sender">
        /// The source of the event.
        /// </param>
        ///
        /// <param name="e">
        /// An EventArgs that contains the event data.
        /// </param>
        ///
        private void PagePreRender(
            object sender,
            EventArgs e)
        {
            try
            {
                this.LoadData();
            }
            catch (Exception ex)
            {
                this.log.Fatal(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Setup the grid.
        /// </summary>
        ///
        private void SetupGrid()
        {
            // The data source is created first because the column set depends on its list type.
            var dataSource = this.CreateDataSource();

            this.ItemGrid.DataSource = dataSource;

            var selectItemTemplatedField = new TemplateField();
            selectItemTemplatedField.HeaderStyle.HorizontalAlign = HorizontalAlign.Center;
            selectItemTemplatedField.HeaderStyle.Width = Unit.Percentage(1);
            selectItemTemplatedField.HeaderTemplate = new SelectItemHeaderColumnTemplate();

            selectItemTemplatedField.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
            selectItemTemplatedField.ItemTemplate = new SelectItemColumnTemplate();

            this.ItemGrid.Columns.Add(selectItemTemplatedField);

            var typeTemplatedField = new TemplateField();
            typeTemplatedField.HeaderStyle.Width = Unit.Percentage(1);
            typeTemplatedField.HeaderStyle.HorizontalAlign = HorizontalAlign.Center;
            typeTemplatedField.HeaderText = Resources.GetText("ItemGrid_TypeColHeader");

            typeTemplatedField.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
            typeTemplatedField.ItemTemplate = new TypeImageColumnTemplate();

            this.ItemGrid.Columns.Add(typeTemplatedField);

            // Document libraries get the columns select, type, name, title and size; other lists
            // get only select, type and title.
            if (dataSource.DataList.BaseType == SPBaseType.DocumentLibrary)
            {
                var nameTemplatedField = new TemplateField();

                nameTemplatedField.ItemStyle.HorizontalAlign = HorizontalAlign.Left;
                nameTemplatedField.HeaderText = Resources.GetText("ItemGrid_NameColHeader");
                nameTemplatedField.ItemTemplate = new TextColumnTemplate("Name");

                this.ItemGrid.Columns.Add(nameTemplatedField);
            }

            var titleTemplatedField = new TemplateField();

            titleTemplatedField.ItemStyle.HorizontalAlign = HorizontalAlign.Left;
            titleTemplatedField.HeaderText = Resources.GetText("ItemGrid_TitleColHeader");
            titleTemplatedField.ItemTemplate = new TextColumnTemplate("Title");

            this.ItemGrid.Columns.Add(titleTemplatedField);

            if (dataSource.DataList.BaseType == SPBaseType.DocumentLibrary)
            {
                var sizeTemplatedField = new TemplateField();

                sizeTemplatedField.HeaderStyle.Width = Unit.Percentage(1);
                sizeTemplatedField.HeaderStyle.HorizontalAlign = HorizontalAlign.Right;
                sizeTemplatedField.HeaderText = Resources.GetText("ItemGrid_SizeColHeader");

                sizeTemplatedField.ItemStyle.Wrap = false;
                sizeTemplatedField.ItemStyle.HorizontalAlign = HorizontalAlign.Right;
                sizeTemplatedField.ItemTemplate = new SizeColumnTemplate("Size");

                this.ItemGrid.Columns.Add(sizeTemplatedField);
            }
        }

        /// <summary>
        /// Loads the data.
        /// </summary>
        ///
        private void LoadData()
        {
            // Binding fires the DataBinding handler of every control the templates created in each
            // row.
            this.ItemGrid.DataBind();
        }

        /// <summary>
        /// Creates the data source.
        /// </summary>
        ///
        /// <returns>
        /// The new data source.
        /// </returns>
        ///
        private ListItemsDataSource CreateDataSource()
        {
            var web = SPContext.Current.Web;

            SPList sourceList = null;
            SPView sourceView = null;
            SPFolder sourceFolder = null;
            string[] items = null;

            // A single item URL takes precedence over ItemIds; if the URL resolves to no item,
            // items stays null and ItemIds is not consulted.
            if (!string.IsNullOrEmpty(this.SourceItemId))
            {
                var sourceItem = web.TryGetListItem(this.SourceItemId);
                if (sourceItem != null)
                {
                    // The item's integer ID is formatted with the invariant culture so the id
                    // string does not depend on the request's culture.
                    items = new[] { sourceItem.ID.ToString(CultureInfo.InvariantCulture) };
                }
            }
            else if (this.ItemIds != null)
            {
                items = this.ItemIds;
            }

            if (this.SourceListId != Guid.Empty)
            {
                // An ArgumentException from the lookup is swallowed, leaving sourceList null; the
                // folder, view and filter steps below then skip the list-based work.
                try
                {
                    sourceList = web.Lists[this.SourceListId];
                }
                catch (ArgumentException)
                {
                }
            }

            // A view is looked up only once its list has resolved; a failed lookup leaves
            // sourceView null for the URL match and default view below.
            if (sourceList != null && this.SourceViewId != Guid.Empty)
            {
                try
                {
                    sourceView = sourceList.GetView(this.SourceViewId);
                }
                catch (ArgumentException)
                {
                }
            }

            // A non-empty posted filter field replaces any selection from the transaction; for
            // example "3,7,12" becomes the ids "3", "7" and "12".
            string filterQueryStringHiddenField = Page.Request.Form["MSOGallery_FilterString"];

            if (!string.IsNullOrEmpty(filterQueryStringHiddenField))
            {
                items = filterQueryStringHiddenField.Split(new[] { ',' });
            }

            // A malformed source URL throws UriFormatException, which leaves sourceUrl null, so
            // the RootFolder lookup, the filter parameters and the view match by path are all
            // skipped.
            BRIRERELUrl sourceUrl = null;
            if (!string.IsNullOrEmpty(this.SourceUrl))
            {
                try
                {
                    sourceUrl = new BRIRERELUrl(this.SourceUrl);
                }
                catch (UriFormatException)
                {
                }
            }

            if (sourceList != null && sourceUrl != null && sourceFolder == null)
            {
                try
                {
                    // The folder comes from the RootFolder query parameter of the page the items
                    // were chosen on; an empty value leaves the folder for the root-folder
                    // fallback.
                    string sourceFolderServerRelativeUrl = sourceUrl["RootFolder"];
                    if (!string.IsNullOrEmpty(sourceFolderServerRelativeUrl))
                    {
                        sourceFolder = web.GetFolder(sourceFolderServerRelativeUrl);
                    }
                }
                catch (ArgumentException)
                {
                }
            }

            // Each &-separated piece of the source URL's query is kept only if it starts with
            // "Page", "Filter" or "p_" (case-sensitive); for example the pieces
            // "FilterField1=Status", "View=x" and "p_ID=5" give "FilterField1=Status&p_ID=5".
            string viewFilterQueryString = null;
            if (sourceUrl != null)
            {
                string[] splitQueryString = sourceUrl.Query.Split('&');
                foreach (string queryParameter in splitQueryString)
                {
                    if (queryParameter.StartsWith("Page") ||
                        queryParameter.StartsWith("Filter") ||
                        queryParameter.StartsWith("p_"))
                    {
                        if (viewFilterQueryString == null)
                        {
                            viewFilterQueryString = queryParameter;
                        }
                        else
                        {
                            viewFilterQueryString += "&" + queryParameter;
                        }
                    }
                }
            }

            // Without a RootFolder parameter the list's root folder is used.
            if (sourceList != null && sourceFolder == null)
            {
                sourceFolder = sourceList.RootFolder;
            }

            if (sourceList != null)
            {
                // The view is chosen in order: the transaction's view id, then the list view whose
                // server-relative URL equals the source page's canonical path ignoring case, then
                // the list's default view.
                if (sourceView == null && sourceUrl != null)
                {
                    string canonicalPath = sourceUrl.CanonicalPath;

                    // Get a matching view. Don't use SPListCollection[url] because
                    // it can't even match the case of the url for folders we return
                    // a data source with a list for.
                    //
                    foreach (SPView view in sourceList.Views)
                    {
                        if (view.ServerRelativeUrl.Equals(canonicalPath, StringComparison.OrdinalIgnoreCase))
                        {
                            sourceView = view;
                            break;
                        }
                    }
                }

                if (sourceView == null)
                {
                    sourceView = sourceList.DefaultView;
                }
            }

            // A CAML filter is built only for a single item chosen by URL; selections of several
            // ids pass null.
            string filterString = null;

            if (!string.IsNullOrEmpty(this.SourceItemId))
            {
                filterString = this.CreateFilterString(web, sourceList, sourceView, this.SourceItemId);
            }

            return new ListItemsDataSource(sourceList, sourceView, sourceFolder, filterString, viewFilterQueryString, items);
        }

        /// <summary>
        /// Add selected item filters to the query.
        /// </summary>
        ///
        /// <param name="web">
        /// The web.
        /// </param>
        ///
        /// <param name="list">
        /// The list.
        /// </param>
        ///
        /// <param name="view">
        /// The view.
        /// </param>
        ///
        /// <param name="itemId">
        /// Identifier for the item.
        /// </param>
        ///
        /// <returns>
        /// A string.
        /// </returns>
        ///
        private string CreateFilterString(SPWeb web, SPList list, SPView view, string itemId)
        {
            // Only views grouped with a GroupBy element yield a filter; any other view returns
            // null, so the caller passes no filter string.
            string viewQueryString = view.Query;
            if (viewQueryString != null && viewQueryString.IndexOf("<GroupBy ", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                // The item's own values supply the group values the filter matches on.
                var item = web.GetListItem(itemId);

                int groupByStart = viewQueryString.IndexOf("<GroupBy ", StringComparison.OrdinalIgnoreCase);
                int groupByEnd = viewQueryString.IndexOf("</GroupBy>", StringComparison.OrdinalIgnoreCase);

                // If the closing tag is missing, IndexOf returns -1, which is not greater than the
                // start, so no filter is built.
                if (groupByEnd > groupByStart)
                {
                    // The 10 added is the length of "</GroupBy>", so the substring ends with the
                    // closing tag; for example a start of 0 and an end of 40 take 50 characters.
                    int groupByLength = (groupByEnd - groupByStart) + 10;
                    string groupByString = viewQueryString.Substring(groupByStart, groupByLength);

                    var document = new XmlDocument();
                    // The cut-out GroupBy element is parsed alone, as its own XML document, so its
                    // FieldRef nodes can be selected.
                    document.LoadXml(groupByString);

                    var fieldExpressions = new StringList();

                    foreach (XmlNode fieldRefNode in document.SelectNodes("//FieldRef"))
                    {
                        string fieldRefName = fieldRefNode.Attributes["Name"].Value;
                        // Grouping by DocIcon is matched through the File_x0020_Type field, so the
                        // filter compares the item's file extension.
                        if (fieldRefName.Equals("DocIcon", StringComparison.OrdinalIgnoreCase))
                        {
                            var fileExtensionField = list.Fields.GetFieldByInternalName("File_x0020_Type");
                            object value = item[fileExtensionField.Id];
                            if (value != null)
                            {
                                // SecurityElement.Escape turns characters such as & and < into XML
                                // entities so the value cannot break the CAML markup.
                                fieldExpressions.Add(string.Format("<Eq><FieldRef Name=\"{0}\"/><Value Type=\"Text\">{1}</Value></Eq>", fileExtensionField.InternalName, SecurityElement.Escape(value.ToString())));
                            }
                        }
                        else if (list.Fields.ContainsField(fieldRefName))
                        {
                            var field = list.Fields.GetFieldByInternalName(fieldRefName);
                            object value = item[field.Id];
                            if (value != null)
                            {
                                switch (field.Type)
                                {
                                    case SPFieldType.Text:
                                    case SPFieldType.Choice:
                                        fieldExpressions.Add(string.Format("<Eq><FieldRef Name=\"{0}\"/><Value Type=\"Text\">{1}</Value></Eq>", fieldRefName, SecurityElement.Escape(value.ToString())));
                                        break;
                                }
                            }
                        }
                    }

                    // Only the first expression is wrapped in Where; with two group-by fields that
                    // both have values, the result is "<Where>" plus the first Eq plus "</Where>",
                    // and the second is not included.
                    if (fieldExpressions.Count > 0)
                    {
                        var filterQueryString = new StringBuilder();
                        filterQueryString.Append("<Where>");
                        filterQueryString.Append(fieldExpressions[0]);
                        filterQueryString.Append("</Where>");
                        return filterQueryString.ToString();
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Updates target dialog location.
        /// </summary>
        ///
        /// <param name="location">
        /// The location.
        /// </param>
        ///
        internal void UpdateDialogLocation(string location)
        {
            // The row checkboxes share the name "items", so the form value holds every ticked id
            // joined by commas; if none is ticked, ItemIds keeps its previous value.
            string queryString = Page.Request.Form["items"];

            if (!string.IsNullOrEmpty(queryString))
            {
                this.ItemIds = queryString.Split(new[] { ',' });
            }

            this.RedirectDialogLocation(location, this);
        }

        /// <summary>
        /// Header column template.
        /// </summary>
        ///
        /// <seealso cref="System.Web.UI.ITemplate"/>
        ///
        private abstract class ColumnTemplate : ITemplate
        {
            /// <summary>
            /// Each template builds a control per row and fills it from the row's data when the
            /// grid binds.
            /// </summary>
            public abstract void InstantiateIn(Control container);
        }

        /// <summary>
        /// Select item header column.
        /// </summary>
        ///
        /// <seealso
        /// cref="AldaTec.CopyMove.ApplicationPages.ItemsDialog.ColumnTemplate"/>
        ///
        private sealed class SelectItemHeaderColumnTemplate : ColumnTemplate
        {
            /// <summary>
            /// The header checkbox posts under "allitems", a separate name, so it is not mixed into
            /// the "items" ids UpdateDialogLocation reads.
            /// </summary>
            public override void InstantiateIn(Control container)
            {
                var checkBox = new ItemSelectCheckBox();
                checkBox.Name = "allitems";
                checkBox.Value = "1";
                container.Controls.Add(checkBox);
            }
        }

        /// <summary>
        /// Select item column.
        /// </summary>
        ///
        /// <seealso
        /// cref="AldaTec.CopyMove.ApplicationPages.ItemsDialog.ColumnTemplate"/>
        ///
        private sealed class SelectItemColumnTemplate : ColumnTemplate
        {
            /// <summary>
            /// Named "items" so the ticked row ids arrive as one form value in
            /// UpdateDialogLocation.
            /// </summary>
            public override void InstantiateIn(Control container)
            {
                var checkBox = new ItemSelectCheckBox();
                checkBox.Name = "items";
                container.Controls.Add(checkBox);

                // The value and state are set at binding time, because the row data is not yet
                // available when the template is instantiated.
                checkBox.DataBinding += this.ControlDataBinding;
            }

            private void ControlDataBinding(object sender, EventArgs e)
            {
                var checkBox = (ItemSelectCheckBox)sender;

                // The checkbox's naming container is the grid row, whose DataItem is the
                // DataRowView of that item.
                var rowView = (DataRowView)((SPGridViewRow)checkBox.NamingContainer).DataItem;

                // The item's ID becomes the checkbox value, and the Selected column decides
                // whether the row starts ticked.
                object id = rowView["ID"];
                if (id != null)
                {
                    checkBox.Value = id.ToString();
                }

                object selected = rowView["Selected"];
                if (selected != null)
                {
                    checkBox.Selected = (bool)selected;
                }
            }
        }

        /// <summary>
        /// Type image column.
        /// </summary>
        ///
        /// <seealso
        /// cref="AldaTec.CopyMove.ApplicationPages.ItemsDialog.ColumnTemplate"/>
        ///
        private sealed class TypeImageColumnTemplate : ColumnTemplate
        {
            /// <summary>
            /// Shows the item's icon, with an optional overlay image on top of it.
            /// </summary>
            public override void InstantiateIn(Control container)
            {
                var itemTypeImage = new ItemTypeImage();
                container.Controls.Add(itemTypeImage);

                itemTypeImage.DataBinding += this.ControlDataBinding;
            }

            private void ControlDataBinding(object sender, EventArgs e)
            {
                var itemTypeImage = (ItemTypeImage)sender;

                var rowView = (DataRowView)((SPGridViewRow)itemTypeImage.NamingContainer).DataItem;

                // The "as string" cast leaves the image URL unchanged when the column holds no
                // string.
                string imageUrl = rowView["IconUrl"] as string;
                if (imageUrl != null)
                {
                    itemTypeImage.ImageUrl = imageUrl;
                }

                string overlayImageUrl = rowView["IconOverlayUrl"] as string;
                if (overlayImageUrl != null)
                {
                    itemTypeImage.OverlayImageUrl = overlayImageUrl;
                }
            }
        }

        /// <summary>
        /// Text column.
        /// </summary>
        ///
        /// <seealso
        /// cref="AldaTec.CopyMove.ApplicationPages.ItemsDialog.ColumnTemplate"/>
        ///
        private sealed class TextColumnTemplate : ColumnTemplate
        {
            private readonly string columnName;

            /// <summary>
            /// columnName picks the DataRowView column shown, such as "Name" or "Title".
            /// </summary>
            public TextColumnTemplate(string columnName)
            {
                this.columnName = columnName;
            }

            public override void InstantiateIn(Control container)
            {
                var literalControl = new Literal();
                container.Controls.Add(literalControl);

                literalControl.DataBinding += this.ControlDataBinding;
            }

            private void ControlDataBinding(object sender, EventArgs e)
            {
                var literalControl = (Literal)sender;

                var rowView = (DataRowView)((SPGridViewRow)literalControl.NamingContainer).DataItem;

                // A value that is not a string leaves the literal empty.
                string text = rowView[this.columnName] as string;
                if (text != null)
                {
                    literalControl.Text = text;
                }
            }
        }

        /// <summary>
        /// Size column.
        /// </summary>
        ///
        /// <seealso
        /// cref="AldaTec.CopyMove.ApplicationPages.ItemsDialog.ColumnTemplate"/>
        ///
        private sealed class SizeColumnTemplate : ColumnTemplate
        {
            private readonly string sizeName;

            /// <summary>
            /// sizeName picks the column holding the byte count, such as "Size".
            /// </summary>
            internal SizeColumnTemplate(string sizeName)
            {
                this.sizeName = sizeName;
            }

            public override void InstantiateIn(Control container)
            {
                var literalControl = new Literal();
                container.Controls.Add(literalControl);

                literalControl.DataBinding += this.ControlDataBinding;
            }

            private void ControlDataBinding(object sender, EventArgs e)
            {
                var literalControl = (Literal)sender;

                var rowView = (DataRowView)((SPGridViewRow)literalControl.NamingContainer).DataItem;

                object size = rowView[this.sizeName];
                // Only a long value is formatted, through Number.ToFileSizeString; any other
                // value, such as that of a folder row without a size, leaves the cell empty.
                if (size != null && size is long)
                {
                    literalControl.Text = Number.ToFileSizeString((long)size);
                }
            }
        }
    }
}
