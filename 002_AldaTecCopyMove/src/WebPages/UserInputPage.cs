/*
 * Base page for a form where the user sees the items they started from and picks a target in a
 * site tree. Page_Load runs DetermineSourceItems first, because the tree, the grid and the hidden
 * fields all read the sourceList, sourceListView and sourceListFolder fields it sets. The grid is
 * bound later in PreRender, after postback handlers have run. User-added target sites live in the
 * BRIRERELCopyMove cookie as '|'-separated URLs, and the add, remove and read helpers share that
 * format and entry order. Global settings are loaded lazily, once per page instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using AldaTec.Common;
using AldaTec.Collections;
using AldaTec.Collections.Generic;
using AldaTec.Diagnostics;
using AldaTec.CopyMove.Configuration;
using AldaTec.CopyMove.WebControls;
using AldaTec.Platform;
using AldaTec.Platform.Configuration;
using ListViewBinding;

namespace AldaTec.CopyMove.WebPages {
    /// <summary>
    /// IPostBackEventHandler lets a client postback with the argument 'RemoveSite:n' reach
    /// RaisePostBackEvent.
    /// </summary>
    public abstract class UserInputPage : UserPageBase, IPostBackEventHandler {

        #region Fields (20) 

        protected SPList sourceList;
        protected SPView sourceListView;
        /// <summary>
        /// Folder whose contents the grid shows and the tree expands to. After DetermineSourceItems
        /// it is non-null whenever sourceList is, because it falls back to the list's root folder.
        /// </summary>
        protected SPFolder sourceListFolder;
        /// <summary>
        /// CAML Where clause from CreateListQueryFilter. It is null when there is no Item parameter
        /// or the view is not grouped.
        /// </summary>
        protected string sourceListQuery;
        protected SPGridView itemGrid;
        protected global::AldaTec.CopyMove.WebControls.TargetHierarchyTreeView targetTree;
        protected Button cancelButton;
        protected LinkButton addSiteButton;
        protected CheckBox includeVersionsCheckBox;
        protected CheckBox includeSecurityCheckBox;
        protected Literal treeViewHeaderLiteral;
        protected Literal gridViewHeaderLiteral;
        protected Literal versionLiteral;
        protected Literal licenseLiteral;
        /// <summary>
        /// Ids wrapped in ';': the selected item's UniqueId and, if one was posted, the gallery
        /// filter string, e.g. ';{guid};'. It is passed unchanged to the grid's data source.
        /// </summary>
        private string viewFilter = null;
        /// <summary>
        /// Page*, Filter* and p_* parameters from the Source page's query string, joined with
        /// '&amp;', or null when there are none.
        /// </summary>
        private string listFilter = null;
        private GlobalSettings settings;
        private static readonly ILog log = LogManager.GetLogger();
        private static readonly char[] CookieValueSeparator = new char[] { '|' };
        /// <summary>
        /// Guards the check-then-add on the shared ASP.NET cache in ResolveUrl. Being static, it is
        /// shared by all requests.
        /// </summary>
        private static readonly object _lock = new object();

        #endregion Fields 

        #region Constructors (1) 

        protected UserInputPage() { }

        #endregion Constructors 

        #region Properties (1) 

        /// <summary>
        /// Loads GlobalSettings under elevated privileges on first use and freezes it. The same
        /// instance serves the rest of this page's request.
        /// </summary>
        private GlobalSettings Settings {
            get {
                if (settings == null) {
                    SPSecurity.RunWithElevatedPrivileges(delegate {
                        settings = GlobalSettings.Load();
                    });
                    settings.Freeze();
                }
                return settings;
            }
        }

        #endregion Properties 

        #region Methods (22) 

        // Protected Methods (1) 

        protected override void OnInit(EventArgs e) {
            base.OnInit(e);

            // These handlers are added after base.OnInit, so the Load handler that UserPageBase
            // attaches runs before Page_Load.
            Load += new EventHandler(Page_Load);
            PreRender += new EventHandler(Page_PreRender);

            if (this.cancelButton != null) {
                this.cancelButton.Click += new EventHandler(CancelButton_Click);
            }
        }

        // Public Methods (1) 

        public void RaisePostBackEvent(string eventArgument) {
            int index;
            // 'RemoveSite:' is 11 characters long, so Substring(11) is the index; e.g.
            // 'RemoveSite:2' removes the third stored user site. Other arguments, or a non-numeric
            // tail, are ignored.
            if (eventArgument.StartsWith("RemoveSite:") && int.TryParse(eventArgument.Substring(11), out index)) {
                DeleteUserSite(index);
            }
        }

        // Private Methods (14) 

        private void addSiteButton_Click(object sender, EventArgs e) {
            string newSiteUrl = null;
            // Reads the NewSiteUrl hidden field registered in WiretTargetPageEvents. The URL is
            // lower-cased before AddUserSite validates it.
            NameValueCollection form = Page.Request.Form;
            foreach (string key in form.Keys) {
                if (key == "NewSiteUrl") {
                    newSiteUrl = form[key];
                    break;
                }
            }

            if (newSiteUrl != null) {
                AddUserSite(newSiteUrl.ToLower());
            }
        }

        private void CancelButton_Click(object sender, EventArgs e) {
            // Picks the redirect target by precedence: a Source URL accepted by GetReturnUrl, then
            // the source folder, then the list's default view, then the current web.
            string cancelUrl;
            string returnUrl = GetReturnUrl();
            if (!string.IsNullOrEmpty(returnUrl)) {
                cancelUrl = returnUrl;
            } else if (this.sourceListFolder != null) {
                cancelUrl = this.sourceListFolder.Url;
            } else if (this.sourceList != null) {
                cancelUrl = this.sourceList.DefaultViewUrl;
            } else {
                cancelUrl = SPContext.Current.Web.Url;
            }
            Page.Response.Redirect(cancelUrl);
        }

        /// <summary>
        /// Fills sourceList, sourceListFolder, sourceListView, sourceListQuery, viewFilter and
        /// listFilter from the Item, List, View and Source parameters and the posted gallery
        /// filter. Later steps fall back on earlier results: List overrides the list found from
        /// Item, View needs a list, and the RootFolder and default-view fallbacks apply only when
        /// nothing earlier set them.
        /// </summary>
        private void DetermineSourceItems() {
            SPWeb web = SPContext.Current.Web;

            viewFilter = string.Empty;
            string itemId = Page.Request.QueryString["Item"];
            if (!string.IsNullOrEmpty(itemId)) {
                object obj = web.GetFileOrFolderObject(itemId);
                if (obj != null) {
                    if (obj is SPFolder) {
                        SPFolder folder = (SPFolder)obj;
                        this.sourceList = folder.Item.ParentList;
                        // For a selected folder or file, the grid shows its containing folder, and
                        // viewFilter carries the item's UniqueId wrapped in ';'.
                        this.sourceListFolder = folder.ParentFolder;
                        viewFilter = ";" + folder.UniqueId.ToString() + ";";
                    } else if (obj is SPFile) {
                        SPFile file = (SPFile)obj;
                        this.sourceList = file.Item.ParentList;
                        this.sourceListFolder = file.ParentFolder;
                        viewFilter = ";" + file.UniqueId.ToString() + ";";
                    }
                }
            }

            string listId = Page.Request.QueryString["List"];
            if (!string.IsNullOrEmpty(listId)) {
                try {
                    Guid guid = new Guid(listId);
                    // A List parameter replaces any list found from Item. A malformed or unknown
                    // Guid is ignored and the earlier value stays.
                    this.sourceList = web.Lists[guid];
                } catch (ArgumentException) {
                } catch (global::System.FormatException) {
                }
            }

            string viewId = Page.Request.QueryString["View"];
            if (!string.IsNullOrEmpty(viewId)) {
                try {
                    Guid guid = new Guid(viewId);
                    // A bad or unknown View Guid leaves sourceListView null, so the Source page's
                    // view or the default view is tried further down.
                    this.sourceListView = this.sourceList.GetView(guid);
                } catch (ArgumentException) {
                } catch (global::System.FormatException) {
                }
            }

            string galleryFilter = Request.Form["MSOGallery_FilterString"];
            if (!string.IsNullOrEmpty(galleryFilter)) {
                // e.g. viewFilter ';{id};' with a posted filter 'abc' becomes ';{id};;abc;'.
                viewFilter += ";" + galleryFilter + ";";
            }

            string sourcePageQueryString = null;

            string sourcePageUrl = Page.Request.QueryString["Source"];
            if (!string.IsNullOrEmpty(sourcePageUrl)) {
                try {
                    Uri url = new Uri(sourcePageUrl);
                    sourcePageUrl = url.ToString();
                    // Only a Source that parses as an absolute URI containing a '?' yields a query
                    // string. Otherwise the RootFolder lookup and the listFilter build are
                    // skipped.
                    int pos = sourcePageUrl.IndexOf('?');
                    if (pos > 0) {
                        sourcePageQueryString = sourcePageUrl.Substring(pos + 1);
                    }
                } catch (UriFormatException) {
                }
            }

            if (this.sourceList != null && sourcePageQueryString != null && this.sourceListFolder == null) {
                try {
                    // The Source page's RootFolder is used only when Item gave no folder. An
                    // invalid folder path throws ArgumentException and is ignored.
                    string value = GetQueryStringParameterValue(sourcePageQueryString, "RootFolder");
                    if (!string.IsNullOrEmpty(value)) {
                        this.sourceListFolder = web.GetFolder(value);
                    }
                } catch (ArgumentException) {
                }
            }

            this.listFilter = null;
            if (sourcePageQueryString != null) {
                int nextIndex = 0;
                NameValueCollection queryStringParameters = new NameValueCollection();
                // Splits the query string into pairs by hand. A pair is cut at an '&' only when an
                // '=' follows before the next '&'. A value that holds '&' with no '=' after it
                // stays joined to the pair before it. A pair is cut at its first '='; one with no
                // '=' is dropped.
                for (int i = 0; i < sourcePageQueryString.Length; i++) {
                    int nextCharIndex = i + 1;
                    if (sourcePageQueryString[i] == '&' && nextCharIndex < sourcePageQueryString.Length) {
                        int nextParamaterSepIndex = sourcePageQueryString.IndexOf('&', nextCharIndex);
                        int nextEqualIndex = sourcePageQueryString.IndexOf('=', nextCharIndex);
                        if (nextEqualIndex > 0 && (nextParamaterSepIndex == -1 || nextParamaterSepIndex > nextEqualIndex)) {
                            int pairLen = i - nextIndex;
                            string[] pair = sourcePageQueryString.Substring(nextIndex, pairLen).Split(new[] { '=' }, 2);
                            if (pair.Length == 2) {
                                queryStringParameters.Add(pair[0], pair[1]);
                            }
                            nextIndex = nextCharIndex;
                        }
                    } else if (nextCharIndex == sourcePageQueryString.Length) {
                        string[] pair = sourcePageQueryString.Substring(nextIndex).Split(new[] { '=' }, 2);
                        if (pair.Length == 2) {
                            queryStringParameters.Add(pair[0], pair[1]);
                        }
                    }
                }

                // Keeps only paging and filter parameters and re-escapes their values; e.g.
                // 'RootFolder=/x&FilterField1=Status&FilterValue1=Open' gives
                // 'FilterField1=Status&FilterValue1=Open'.
                for (int i = 0; i < queryStringParameters.Count; i++) {
                    string key = queryStringParameters.GetKey(i);
                    string value = queryStringParameters.Get(i);
                    if (key.StartsWith("Page") || key.StartsWith("Filter") || key.StartsWith("p_")) {
                        if (this.listFilter == null) {
                            this.listFilter = key + "=" + Uri.EscapeDataString(value);
                        } else {
                            this.listFilter += "&" + key + "=" + Uri.EscapeDataString(value);
                        }
                    }
                }
            }

            // Establishes that a known list always has a folder; WiretTargetPageEvents relies on
            // this.
            if (this.sourceList != null && this.sourceListFolder == null) {
                this.sourceListFolder = this.sourceList.RootFolder;
            }

            if (this.sourceList != null) {
                if (this.sourceListView == null && !string.IsNullOrEmpty(sourcePageUrl) && sourcePageUrl.Length > 9) {
                    int index = sourcePageUrl.IndexOf('/', sourcePageUrl.IndexOf("://") + 3);
                    string pagePath = index > 0 ? sourcePageUrl.Substring(index) : sourcePageUrl;

                    foreach (SPView view in this.sourceList.Views) {
                        if (view.ServerRelativeUrl.Equals(pagePath, StringComparison.OrdinalIgnoreCase)) {
                            this.sourceListView = view;
                            break;
                        }
                    }
                }
                if (this.sourceListView == null) {
                    this.sourceListView = this.sourceList.DefaultView;
                }

                if (!string.IsNullOrEmpty(itemId)) {
                    // Runs only when an Item was selected, to narrow the grid to that item's group
                    // in a grouped view.
                    this.sourceListQuery = CreateListQueryFilter(web, this.sourceListView, itemId);
                }
            }
        }

        /// <summary>
        /// Builds a CAML Where clause that matches the selected item's value in the view's GroupBy
        /// fields. It returns null when the view has no GroupBy, when the closing tag does not
        /// follow the opening one, or when no grouped field yields a Text or Choice value or a file
        /// type.
        /// </summary>
        private string CreateListQueryFilter(SPWeb web, SPView view, string itemUrl) {
            string query = view.Query;
            if (this.sourceListView != null && query != null && query.IndexOf("<GroupBy ", StringComparison.OrdinalIgnoreCase) >= 0) {
                SPListItem item = web.GetListItem(itemUrl);

                int startTokenIndex = query.IndexOf("<GroupBy ", StringComparison.OrdinalIgnoreCase);
                int endTokenIndex = query.IndexOf("</GroupBy>", StringComparison.OrdinalIgnoreCase);
                if (endTokenIndex > startTokenIndex) {
                    // Adds the 10 characters of '</GroupBy>' so the substring is the whole
                    // element, e.g. '<GroupBy Collapse="TRUE"><FieldRef
                    // Name="Category"/></GroupBy>'.
                    int lenghtTokenIndex = endTokenIndex - startTokenIndex + 10;
                    string rollupToken = query.Substring(startTokenIndex, lenghtTokenIndex);

                    XmlDocument xdoc = new XmlDocument();
                    // With no resolver, loading the fragment fetches no external DTDs or entities.
                    xdoc.XmlResolver = null;
                    xdoc.LoadXml(rollupToken);

                    StringList subQueries = new StringList();
                    foreach (XmlNode refNode in xdoc.SelectNodes("//FieldRef")) {
                        string name = refNode.Attributes["Name"].Value;
                        // A DocIcon grouping is matched through the File_x0020_Type field instead.
                        if (name.Equals("DocIcon", StringComparison.OrdinalIgnoreCase)) {
                            SPField field = this.sourceList.Fields.GetFieldByInternalName("File_x0020_Type");
                            object value = item[field.Id];
                            if (value != null) {
                                // SecurityElement.Escape replaces '<', '>', '&' and quotes in the
                                // item's value before it goes into the CAML.
                                subQueries.Add(string.Format("<Eq><FieldRef Name=\"{0}\"/><Value Type=\"Text\">{1}</Value></Eq>", field.InternalName, global::System.Security.SecurityElement.Escape(value.ToString())));
                            }
                        } else if (this.sourceList.Fields.ContainsField(name)) {
                            SPField field = this.sourceList.Fields.GetFieldByInternalName(name);
                            object value = item[field.Id];
                            if (value != null) {
                                if (field.Type == SPFieldType.Text || field.Type == SPFieldType.Choice) {
                                    subQueries.Add(string.Format("<Eq><FieldRef Name=\"{0}\"/><Value Type=\"Text\">{1}</Value></Eq>", name, global::System.Security.SecurityElement.Escape(value.ToString())));
                                }
                            }
                        }
                    }

                    // Only the first sub-query is used. With grouping on Category and then Status,
                    // an item whose Category is Red gives '<Where><Eq><FieldRef
                    // Name="Category"/><Value Type="Text">Red</Value></Eq></Where>'.
                    if (subQueries.Count > 0) {
                        StringBuilder queryExpression = new StringBuilder();
                        queryExpression.Append("<Where>");
                        queryExpression.Append(subQueries[0]);
                        queryExpression.Append("</Where>");
                        return queryExpression.ToString();
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Resolves Source against the request URL. It returns the raw parameter only when the
        /// result is http or https and its host matches the request host or the current web's host;
        /// otherwise it returns null. e.g. '/sites/a/Docs' resolves to the request host and is
        /// returned as '/sites/a/Docs', while an absolute URL on another host gives null.
        /// </summary>
        private string GetReturnUrl() {
            string returnUrl = Page.Request.QueryString["Source"];
            if (string.IsNullOrEmpty(returnUrl)) {
                return null;
            }
            Uri requestUri = Page.Request.Url;
            Uri uri;
            if (!Uri.TryCreate(requestUri, returnUrl, out uri)) {
                return null;
            }
            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps) {
                return null;
            }
            if (string.Equals(uri.Host, requestUri.Host, StringComparison.OrdinalIgnoreCase)) {
                return returnUrl;
            }
            Uri webUri;
            if (Uri.TryCreate(SPContext.Current.Web.Url, UriKind.Absolute, out webUri) && string.Equals(uri.Host, webUri.Host, StringComparison.OrdinalIgnoreCase)) {
                return returnUrl;
            }
            return null;
        }

        /// <summary>
        /// Finds the first 'name=' anywhere in the string and returns the text up to the next
        /// '&amp;' or the end, without decoding. e.g. 'RootFolder=/sites/a/Docs/F1&amp;View=x'
        /// gives '/sites/a/Docs/F1'. The result is null when the name is absent.
        /// </summary>
        private static string GetQueryStringParameterValue(string sourcePageQueryString, string parameterName) {
            string value = null;
            int start = sourcePageQueryString.IndexOf(parameterName + "=");
            if (start >= 0) {
                int valueStartIndex = start + parameterName.Length + 1;

                int paramDelimiterIndex = sourcePageQueryString.IndexOf('&', valueStartIndex);
                if (paramDelimiterIndex > 0) {
                    // This equals paramDelimiterIndex - valueStartIndex; 'RootFolder=&View=x'
                    // gives an empty string.
                    int valueLength = paramDelimiterIndex - start - parameterName.Length - 1;
                    value = sourcePageQueryString.Substring(valueStartIndex, valueLength);
                } else {
                    value = sourcePageQueryString.Substring(valueStartIndex);
                }
            }

            return value;
        }

        private void InitDefaultOptions() {
            this.includeVersionsCheckBox.Checked = this.Settings.IncludeVersionHistoryByDefault;
            this.includeSecurityCheckBox.Checked = this.Settings.IncludeItemPermissionsByDefault;
        }

        private void InitVersion() {
            // Writes the version line, then the license literal: the product name unless the
            // license id is the fixed Guid below, then either a red error with the lookup message
            // or the description.
            versionLiteral.Text = CopyMoveInfo.Title + " - V" + CopyMoveInfo.FileVersion.ToString();
            string message, desc, product;
            CopyMoveApplication.LookupLicenseStatus(out message, out desc, out product);
            if (!string.IsNullOrEmpty(product) && BRIRERELApplication.License.Id != new Guid("c7b888f0-8ad3-4c94-a3ce-04a6e2be8631")) {
                this.licenseLiteral.Text = "<br/>" + product;
            }
            if (!string.IsNullOrEmpty(message)) {
                this.licenseLiteral.Text += "<br/><span style=\"color:red\">";
                this.licenseLiteral.Text += Resources.GetString("LicenseError_Title");
                this.licenseLiteral.Text += "! ";
                this.licenseLiteral.Text += message;
                this.licenseLiteral.Text += "</span>";
            } else {
                if (!string.IsNullOrEmpty(desc)) {
                    this.licenseLiteral.Text += " - " + desc;
                }
            }
        }

        private void InitializeAdditionalSiteOption() {
            if (Settings.AllowUserSites) {
                this.addSiteButton.Click += new EventHandler(addSiteButton_Click);
                // The dialog text is encoded as an ECMAScript string literal, so quotes in the
                // resource cannot end the AddSite('...') argument.
                this.addSiteButton.OnClientClick = "AddSite('" + SPHttpUtility.EcmaScriptStringLiteralEncode(Resources.GetString("UserInputPage_AddSite_DialogText")) + "')";
            } else {
                this.addSiteButton.Visible = false;
            }
        }

        /// <summary>
        /// Restricts the target tree to the source's base type and to allowed templates, and points
        /// it at the source site and folder. It also fills the admin and user site lists.
        /// </summary>
        private void InitializeTargetTree() {
            if (this.sourceList != null) {
                List<int> listTemplateTypes = new List<int>();
                this.targetTree.RequireListBaseType = this.sourceList.BaseType;
                int sourceBaseTemplate = (int)this.sourceList.BaseTemplate;
                if (Settings.HasCompatibleLists) {
                    // Each configured entry is a comma-separated group of template ids, and the
                    // first group that contains the source template is used. A group with a
                    // non-numeric id is dropped. e.g. groups '101,700' and '100,107' with source
                    // template 107 give [100, 107]; if no group matches, only the source template
                    // is allowed.
                    foreach (ConfigurationString templateTypes in Settings.CompatibleLists) {
                        foreach (string templateType in templateTypes.Value.Split(',')) {
                            int val;
                            if (!int.TryParse(templateType, out val)) {
                                listTemplateTypes.Clear();
                                break;
                            }
                            listTemplateTypes.Add(val);
                        }
                        if (listTemplateTypes.Contains(sourceBaseTemplate)) {
                            break;
                        }
                        listTemplateTypes.Clear();
                    }

                    if (listTemplateTypes.Count == 0) {
                        listTemplateTypes.Add(sourceBaseTemplate);
                    }

                    this.targetTree.RequireTemplateTypes = listTemplateTypes.ToArray();
                } else if (this.sourceList.BaseType != SPBaseType.DocumentLibrary) {
                    listTemplateTypes.Add(sourceBaseTemplate);
                    this.targetTree.RequireTemplateTypes = listTemplateTypes.ToArray();
                }
            }

            SPSite site = SPContext.Current.Site;
            SPWeb web = SPContext.Current.Web;
            this.targetTree.ExpandToSite = site.ID;
            if (this.sourceListFolder != null) {
                this.targetTree.ExpandToUrl = this.sourceListFolder.ServerRelativeUrl;
            } else if (this.sourceList != null) {
                this.targetTree.ExpandToUrl = this.sourceList.RootFolder.ServerRelativeUrl;
            }

            string[] urls = GetConfiguredSiteUrls();
            for (int i = 0; i < urls.Length; i++) {
                // Admin sites are stored in their zone-resolved form and are dropped when they
                // cannot be resolved.
                string serviceUrl = ResolveUrl(urls[i]);
                if (!string.IsNullOrEmpty(serviceUrl)) {
                    this.targetTree.AdminSites.Add(serviceUrl);
                }
            }

            if (Settings.AllowUserSites) {
                urls = GetUserSiteUrls();
                for (int i = 0; i < urls.Length; i++) {
                    // User sites are kept only if they resolve, but they are added in the form
                    // stored in the cookie.
                    if (!string.IsNullOrEmpty(ResolveUrl(urls[i]))) {
                        this.targetTree.UserSites.Add(urls[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Adds at most four columns, in view order, for Text, Choice, Lookup and Invalid fields.
        /// Title is skipped outside document libraries, and a view field missing from the list
        /// throws ArgumentException and is skipped. View state is off because
        /// RefreshGridViewDataSource binds on every request.
        /// </summary>
        private void InitItemGrid() {
            this.itemGrid.AutoGenerateColumns = false;
            this.itemGrid.EnableViewState = false;

            if (this.sourceList != null && this.sourceListView != null) {
                int columnCount = 0;
                SPFieldCollection fields = this.sourceList.Fields;
                foreach (string fieldName in this.sourceListView.ViewFields) {
                    try {
                        SPField field = fields.GetFieldByInternalName(fieldName);
                        if (sourceList.BaseType != SPBaseType.DocumentLibrary && fieldName == "Title") {
                            continue;
                        }

                        // This check runs before the type switch, so once four columns exist the
                        // method returns and no fifth column is added.
                        if (columnCount == 4) {
                            return;
                        }

                        switch (field.Type) {
                            case SPFieldType.Invalid:
                            case SPFieldType.Text:
                            case SPFieldType.Choice:
                            case SPFieldType.Lookup:
                                BoundField column = new BoundField();
                                column.HeaderText = field.Title;
                                column.DataField = field.InternalName;
                                column.HtmlEncode = true;
                                this.itemGrid.Columns.Add(column);
                                columnCount++;
                                break;
                        }
                    } catch (ArgumentException) { }
                }
            }
        }

        /// <summary>
        /// DetermineSourceItems must run first, because the other steps read the fields it sets.
        /// Any failure is logged as fatal and rethrown, so the request fails instead of rendering a
        /// half-built page.
        /// </summary>
        private void Page_Load(object sender, EventArgs e) {
            try {
                DetermineSourceItems();
                InitializeTargetTree();
                InitItemGrid();
                InitDefaultOptions();
                InitVersion();
                InitializeAdditionalSiteOption();
                WiretTargetPageEvents();
            } catch (Exception ex) {
                log.Fatal(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Binding happens here, after this request's click and postback handlers have run.
        /// </summary>
        private void Page_PreRender(object sender, EventArgs e) {
            try {
                RefreshGridViewDataSource();
            } catch (Exception ex) {
                log.Fatal(ex.Message, ex);
                throw;
            }
        }

        private void RefreshGridViewDataSource() {
            if (this.sourceList != null) {
                // The data source receives the folder, the CAML query and both filters worked out
                // in DetermineSourceItems.
                DataSourceControl dataSource = new SharePointListDataSource(this.sourceList, this.sourceListView, this.sourceListFolder, this.sourceListQuery, this.listFilter, this.viewFilter);
                this.itemGrid.DataSource = dataSource;
                this.itemGrid.DataBind();
            }
        }

        /// <summary>
        /// Registers hidden fields for client script: SourceUrl; ReturnToSourceUrl when
        /// GetReturnUrl accepts the Source; and an empty NewSiteUrl, which addSiteButton_Click
        /// later reads back from the form.
        /// </summary>
        private void WiretTargetPageEvents() {
            if (this.sourceList != null) {
                string sourceUrl;
                // The parent web belongs to the list and is not disposed here.
                sourceUrl = this.sourceList.ParentWeb.Url;
                int index = sourceUrl.IndexOf('/', sourceUrl.IndexOf("://") + 3);
                if (index > 0) {
                    sourceUrl = sourceUrl.Substring(0, index);
                }
                sourceUrl = Url.Combine(sourceUrl, this.sourceListFolder.ServerRelativeUrl);
                Page.ClientScript.RegisterHiddenField("SourceUrl", sourceUrl);
            }

            string returnUrl = GetReturnUrl();
            if (!string.IsNullOrEmpty(returnUrl)) {
                Page.ClientScript.RegisterHiddenField("ReturnToSourceUrl", returnUrl);
            }

            Page.ClientScript.RegisterHiddenField("NewSiteUrl", "");
        }

        // Additional Site Management Methods (6) 

        private void AddUserSite(string siteUrl) {
            // Opens the given URL to check it, and stores the opened web's own Url, so a URL that
            // points inside a site becomes that site's URL. Bad URLs, access denials, missing
            // sites and SharePoint errors are logged at Info level and nothing is added. Both
            // objects are disposed in finally.
            SPSite remoteSite = null;
            SPWeb remoteWeb = null;
            try {
                log.Info("Validating and adding user site: " + siteUrl);
                remoteSite = new SPSite(siteUrl);
                remoteWeb = remoteSite.OpenWeb();

                string sitePart = remoteWeb.Url;
                log.Debug("User site url: " + sitePart);
                if (!this.targetTree.UserSites.Contains(sitePart)) {
                    this.targetTree.UserSites.Add(ResolveUrl(sitePart));
                    AddUserSiteCookie(sitePart);
                }
            } catch (UriFormatException e) {
                log.Info(e.ToString());
            } catch (UnauthorizedAccessException e) {
                log.Info(e.ToString());
            } catch (global::System.IO.FileNotFoundException e) {
                log.Info(e.ToString());
            } catch (SPException e) {
                log.Info(e.ToString());
            } finally {
                if (remoteWeb != null) {
                    remoteWeb.Dispose();
                }
                if (remoteSite != null) {
                    remoteSite.Dispose();
                }
            }
        }

        private void DeleteUserSite(int index) {
            // The index counts entries after empty ones are dropped, in the same order
            // GetUserSiteUrls returns. The cookie is rewritten without that entry and with a
            // one-year expiry; e.g. 'a|b|c' with index 1 becomes 'a|c'. An index out of range
            // rewrites the cookie unchanged.
            HttpCookie cookie = this.Page.Request.Cookies.Get("BRIRERELCopyMove");
            if (cookie != null) {
                string[] values = cookie.Value.Split(CookieValueSeparator, StringSplitOptions.RemoveEmptyEntries);
                string newValue = "";
                for (int i = 0; i < values.Length; i++) {
                    if (i == index) {
                        this.targetTree.UserSites.Remove(ResolveUrl(values[i]));
                    } else {
                        if (newValue.Length > 0) {
                            newValue += "|";
                        }
                        newValue += values[i];
                    }
                }

                cookie = new HttpCookie("BRIRERELCopyMove");
                cookie.Value = newValue;
                cookie.Expires = DateTime.Now.AddYears(1);
                this.Page.Response.Cookies.Add(cookie);
            }
        }

        private void AddUserSiteCookie(string serviceUrl) {
            // Appends the URL to the '|'-separated cookie value and reissues the cookie for one
            // year, e.g. 'a' plus 'b' gives 'a|b'.
            string oldValue = "";
            HttpCookie cookie = this.Page.Request.Cookies.Get("BRIRERELCopyMove");
            if (cookie != null) {
                oldValue = cookie.Value;
            }
            // Each stored entry is compared whole, so a URL that is already stored is not added
            // again.
            if (Array.IndexOf(oldValue.Split(CookieValueSeparator, StringSplitOptions.RemoveEmptyEntries), serviceUrl) == -1) {
                if (oldValue.Length > 0) {
                    oldValue += "|";
                }
                oldValue += serviceUrl;

                cookie = new HttpCookie("BRIRERELCopyMove");
                cookie.Value = oldValue;
                cookie.Expires = DateTime.Now.AddYears(1);
                this.Page.Response.Cookies.Add(cookie);
            }
        }

        private string[] GetUserSiteUrls() {
            // Returns the cookie's entries in stored order, or an empty array when there is no
            // cookie or its value is empty.
            HttpCookie cookie = this.Page.Request.Cookies.Get("BRIRERELCopyMove");
            if (cookie != null) {
                string value = cookie.Value;
                if (!string.IsNullOrEmpty(value)) {
                    return value.Split(CookieValueSeparator, StringSplitOptions.RemoveEmptyEntries);
                }
            }
            
            return new string[]{};
        }

        private string[] GetConfiguredSiteUrls()
        {
            StringList urls = new StringList();
            SPUser currentUser = SPContext.Current.Web.CurrentUser;
            foreach (ConfigurationString setting in this.Settings.SiteUrls)
            {
                string url = setting.Value;
                if (!string.IsNullOrEmpty(url))
                {
                    url = url.ToLower();
                    if (url.StartsWith("http"))
                    {
                        if (url.IndexOf("{username}") >= 0)
                        {
                            string userName = currentUser.LoginName;

                            int delimiterPos = userName.IndexOf('\\');
                            if (delimiterPos > 0)
                            {
                                userName = userName.Substring(delimiterPos + 1);
                            }
                            url = url.Replace("{username}", userName);
                        }
                        if (url.IndexOf("{domain}") >= 0)
                        {
                            string loginName = currentUser.LoginName;
                            int delimiterPos = loginName.IndexOf('\\');
                            if (delimiterPos > 0)
                            {
                                string domainName = loginName.Substring(0, delimiterPos);
                                url = url.Replace("{domain}", domainName);
                            }
                        }

                        urls.Add(url);
                    }
                }
            }

            return urls.ToArray();
        }

        private string ResolveUrl(string url) {
            SPSite site = null;
            try {
                Uri uri = this.Page.Cache[url] as Uri;
                if (uri == null) {
                    site = new SPSite(url);
                    uri = site.WebApplication.GetResponseUri(SPContext.Current.Site.Zone);

                    lock (_lock) {
                        // Rechecked under the lock, so two requests resolving the same URL add
                        // only one cache entry.
                        if (this.Page.Cache.Get(url) == null) {
                            this.Page.Cache.Add(url, uri, null, DateTime.Now.AddMinutes(10), TimeSpan.Zero, System.Web.Caching.CacheItemPriority.Normal, null);
                        }
                    }
                }
                // The path after the host is appended to the zone URI; a URL with no path returns
                // the zone URI alone.
                int index = url.IndexOf('/', url.IndexOf("://") + 3);
                if (index == -1) {
                    return uri.ToString();
                } else {
                    string contentAndParameters = url.Substring(index);
                    return Url.Combine(uri.ToString(), contentAndParameters);
                }
            } catch (UnauthorizedAccessException) {
            } catch (global::System.IO.FileNotFoundException) {
            } catch (SPException) {
            } finally {
                if (site != null) {
                    site.Dispose();
                }
            }
            return null;
        }

        #endregion Methods 
    }
}
