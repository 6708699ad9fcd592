/*
 * Renders a SharePoint site hierarchy as an ASP.NET tree from which the user picks a target list
 * or folder; selectable nodes call client-side MTSL or MTSF with the target URL. At Load the nodes
 * are cleared, and at PreRender Initialize rebuilds the top level in order: current web, site
 * collection root, admin sites, user sites. Only the path toward ExpandToUrl is built eagerly;
 * other web, list and folder nodes are marked PopulateOnDemand and filled later by
 * OnTreeNodePopulate, which parses the "Type:url" value each Create*Node method stores. Every
 * eager expansion check requires maxValidUrl to be non-null, which Initialize arranges only around
 * its first PopulateWeb call.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data.SqlClient;
using System.IO;
using Microsoft.SharePoint;
using System.Web.UI;
using System.Web.UI.WebControls;

using AldaTec.Platform;
using AldaTec.Common;
using AldaTec.Collections;
using AldaTec.Collections.Generic;
using AldaTec.Licensing;
using AldaTec.Diagnostics;

namespace AldaTec.CopyMove.WebControls
{
    public class TargetHierarchyTreeView : TreeView
    {

        private static readonly ILog logger = LogManager.GetLogger();
        /// <summary>
        /// Compared with SPSite.ID in PopulateWeb(string, int) to decide whether a separately added
        /// site should open expanded.
        /// </summary>
        private Guid expandToSiteId;
        private string expandToUrl;
        /// <summary>
        /// Non-null only while Initialize builds the current web; the expansion checks test it, and
        /// RememberMaximumUrl records into it the longest URL expanded so far.
        /// </summary>
        private string maxValidUrl;

        private int[] listTemplateTypes;

        /// <summary>
        /// Keys are SPWeb IDs of webs added through PopulateWeb(string, int), so a web named both
        /// as site root and as admin or user site yields one top-level node, the first in call
        /// order; the stored value is an empty string and only the key matters.
        /// </summary>
        private HybridDictionary addedWebs = new HybridDictionary();

        #region Public property: AdminSites

        private readonly StringList adminSites = new StringList();

        /// <summary>
        /// Gets the list of Web sites that are added by programmatically calling AddSite().
        /// These Web sites can be removed from the tree by the user.
        /// </summary>
        public StringList AdminSites
        {
            get { return adminSites; }
        }

        #endregion // AdminSites

        #region Public property: UserSites

        private readonly StringList userSites = new StringList();

        /// <summary>
        /// Gets the list of Web sites that are added by the user. 
        /// These Web sites can be removed from the tree by the user.
        /// </summary>
        public StringList UserSites
        {
            get { return userSites; }
        }

        #endregion // UserSites

        #region Public property: ExpandToSite

        /// <summary>
        /// Sets the Guid of the Web site that should be expanded within the tree.
        /// </summary>
        public Guid ExpandToSite
        {
            get { return expandToSiteId; }
            set { expandToSiteId = value; }
        }

        #endregion // ExpandToSite

        #region Public property: ExpandToUrl

        /// <summary>
        /// Gets or sets the URL (a list or a folder) that should be expanded when the tree is displayed.
        /// </summary>
        public string ExpandToUrl
        {
            get { return expandToUrl; }
            set { expandToUrl = value; }
        }

        #endregion // ExpandToUrl

        #region Public property: RequireListBaseType

        /// <summary>
        /// SPBaseType.Unused acts as "no filter": PopulateWeb then reads web.Lists instead of
        /// calling GetListsOfType.
        /// </summary>
        private SPBaseType listBaseType = SPBaseType.Unused;

        /// <summary>
        /// Gets or sets the minimum list type that is required for list to be shown and selectable.
        /// </summary>
        public SPBaseType RequireListBaseType
        {
            get { return listBaseType; }
            set { listBaseType = value; }
        }

        #endregion // RequireListBaseType

        #region Public property: RequireTemplateType

        /// <summary>
        /// Gets or sets required list template types that lists and folders must be of to be shown and selectable.
        /// </summary>
        public int[] RequireTemplateTypes
        {
            get { return listTemplateTypes; }
            set { listTemplateTypes = value; }
        }

        #endregion // RequireTemplateTypes

        #region OnInit + event Load + event PreRender

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // Wiring both handlers here makes every request clear the tree at Load and rebuild its
            // top level at PreRender.
            this.Load += new EventHandler(Control_Load);
            this.PreRender += new EventHandler(Control_PreRender);
        }

        private void Control_Load(object sender, EventArgs e)
        {
            // Drops nodes restored from view state so Initialize can rebuild the top level from
            // current data without duplicating them.
            this.Nodes.Clear();
        }

        private void Control_PreRender(object sender, EventArgs e)
        {
            try
            {
                Initialize();
            }
            catch (Exception ex)
            {
                logger.Fatal(ex.Message, ex);
                // The bare throw rethrows with the original stack trace, so the page still fails
                // after the fatal log entry.
                throw;
            }
        }

        #endregion // OnInit

        #region OnTreeNodePopulate

        /// <summary>
        /// Handles the needs of expanding a selected node.
        /// </summary>
        /// <param name="e">
        /// The <see cref="System.Web.UI.WebControls.TreeNodeEventArgs"/> instance containing the event data.
        /// </param>
        protected override void OnTreeNodePopulate(TreeNodeEventArgs e)
        {
            string nodeValue = e.Node.Value;
            if (logger.IsDebugEnabled)
            {
                logger.Debug("OnTreeNodePopulate, node value = [{0}]", nodeValue);
            }

            int index = nodeValue.IndexOf(":");

            if (index > 0)
            {
                string nodeType = nodeValue.Substring(0, index);
                BRIRERELUrl typeUrl = new BRIRERELUrl(nodeValue.Substring(index + 1));

                try
                {
                    switch (nodeType)
                    {
                        case "Web":
                            PopulateWeb(typeUrl, e.Node.ChildNodes);
                            break;

                        case "List":
                            PopulateList(typeUrl, e.Node.ChildNodes);
                            break;

                        case "Folder":
                            PopulateFolder(typeUrl, e.Node.ChildNodes);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while filling the node is logged and shown to the user as a
                    // child node carrying the exception message, instead of breaking the page.
                    string errorMessage = String.Format("Error populating {0} node from {1}", nodeType, typeUrl);
                    logger.Error(errorMessage, ex);

                    e.Node.ChildNodes.Add(new TreeNode(ex.Message));
                }
            }

        }

        #endregion // OnTreeNodePopulate

        #region Private Method: Initialize

        private void Initialize()
        {
            // A non-null value switches on eager expansion toward ExpandToUrl for the current web
            // only; it is reset to null right after that call.
            maxValidUrl = string.Empty;

            SPSite site = SPContext.Current.Site;
            SPWeb web = SPContext.Current.Web;

            // Initializes the contents of the <see cref="TreeView"/> control.
            this.PopulateWeb(web,
                -1, true);

            // we can set now we don't need to check it anymore.
            maxValidUrl = null;

            // For a subsite the site collection root is added as a second top-level node; for a
            // root web it is already shown by the call above.
            if (!web.IsRootWeb)
            {
                PopulateWeb(site.Url, -1);
            }

            // Admin sites are passed -1, so they get plain web nodes without the remove link that
            // user sites receive.
            foreach (string siteUrl in adminSites)
            {
                PopulateWeb(siteUrl, -1);
            }

            // The index advances for every UserSites entry, including ones that fail to load, so
            // the index rendered by RemovableSiteNode matches the entry's position in UserSites.
            int i = 0;

            foreach (string siteUrl in userSites)
            {
                PopulateWeb(siteUrl, i++);
            }
        }

        #endregion // Initialize

        #region Private Method: PopulateWeb()

        /// <summary>
        /// Opens the site by URL, adds a top-level node when the user may open the web and it was
        /// not added before, and disposes the SPSite and SPWeb it created. Access, missing-site,
        /// SharePoint and SQL errors are logged as warnings and skip only that site, so one bad URL
        /// does not stop the rest of the tree.
        /// </summary>
        private void PopulateWeb(string url, int removableSiteNodeIndex)
        {
            SPSite site = null;
            SPWeb web = null;

            try
            {
                site = new SPSite(url);
                // Makes access denial surface as an UnauthorizedAccessException, caught below,
                // instead of SharePoint redirecting to its access denied page.
                site.CatchAccessDeniedException = false;
                web = site.OpenWeb();
                if (web.DoesUserHavePermissions(SPBasePermissions.Open) &&
                    (! this.addedWebs.Contains(web.ID)))
                {
                    addedWebs.Add(web.ID, "");
                    if (maxValidUrl != null)
                    {
                        // Expands only for the site named by ExpandToSite when the target lies
                        // under this web, e.g. web "/sites/a" and ExpandToUrl
                        // "/sites/a/Lists/Tasks".
                        bool expand = expandToSiteId == site.ID &&
                            expandToUrl != null && expandToUrl.StartsWith(web.ServerRelativeUrl);
                        PopulateWeb(web, removableSiteNodeIndex, expand);
                    }
                    else
                    {
                        PopulateWeb(web, removableSiteNodeIndex, false);
                    }
                }
            }
            catch (UnauthorizedAccessException e)
            {
                logger.Warn(ErrorMessageOnPopulateWebSite(url), e);
            }
            catch (FileNotFoundException e)
            {
                logger.Warn(ErrorMessageOnPopulateWebSite(url), e);
            }
            catch (SPException e)
            {
                logger.Warn(ErrorMessageOnPopulateWebSite(url), e);
            }
            catch (SqlException e)
            {
                logger.Warn(ErrorMessageOnPopulateWebSite(url), e);
            }
            finally
            {
                if (web != null)
                {
                    web.Dispose();
                }

                if (site != null)
                {
                    site.Dispose();
                }
            }
        }
        /// <summary>
        /// Builds one top-level web node: an index of 0 or more yields a RemovableSiteNode, -1 a
        /// plain node. Expanded nodes get their lists and subwebs now and record the web URL; the
        /// rest load on demand.
        /// </summary>
        private void PopulateWeb(SPWeb web, int removableSiteNodeIndex, bool expand)
        {
            TreeNode webNode = CreateWebNode(web, removableSiteNodeIndex);
            webNode.Expanded = expand;

            if (expand)
            {
                RememberMaximumUrl(web.ServerRelativeUrl);
                PopulateWeb(web, webNode.ChildNodes);
            }
            else
            {
                webNode.PopulateOnDemand = true;
            }

            this.Nodes.Add(webNode);
        }

        private static string ErrorMessageOnPopulateWebSite(string url)
        {
            return string.Format("Could not populate tree with the Web site: [{0}]", url);
        }

        #endregion //PopulateWeb

        #region Private Method: PopulateWeb() from SPWeb

        /// <summary>
        /// Callback path for a web node the user expands: reopens the web from the node's URL and
        /// fills that node's children. IO, SharePoint and access errors become a child node with
        /// the message, so the user sees why nothing loaded.
        /// </summary>
        private void PopulateWeb(BRIRERELUrl url, TreeNodeCollection nodes)
        {
            SPSite site = null;
            SPWeb web = null;

            try
            {
                site = new SPSite(url.ToString());
                site.CatchAccessDeniedException = false;
                web = site.OpenWeb();
                if (web.DoesUserHavePermissions(SPBasePermissions.Open))
                {
                    // OnTreeNodePopulate -> PopulateWeb()
                    PopulateWeb(web, nodes);
                }
            }
            catch (IOException e)
            {
                logger.Warn(e.Message, e);
                nodes.Add(new TreeNode(e.Message));
            }
            catch (SPException e)
            {
                logger.Warn(e.Message, e);
                nodes.Add(new TreeNode(e.Message));
            }
            catch (UnauthorizedAccessException e)
            {
                logger.Warn(e.Message, e);
                nodes.Add(new TreeNode(e.Message));
            }
            finally
            {
                if (web != null)
                {
                    web.Dispose();
                }

                if (site != null)
                {
                    site.Dispose();
                }
            }
        }

        /// <summary>
        /// Adds the web's lists and then its subwebs, each group sorted by title on its own, so
        /// lists come before subwebs under the same node.
        /// </summary>
        private void PopulateWeb(SPWeb web, TreeNodeCollection nodes)
        {
            if (!web.DoesUserHavePermissions(SPBasePermissions.Open))
            {
                return;
            }

            if (logger.IsDebugEnabled)
            {
                logger.Debug("Adding web [{0}]", web.ServerRelativeUrl);
            }

            SPListCollection lists;
            if (listBaseType != SPBaseType.Unused)
            {
                lists = web.GetListsOfType(listBaseType);
            }
            else
            {
                lists = web.Lists;
            }

            List<TreeNode> members = new List<TreeNode>();


            foreach (SPList list in lists)
            {
                // A list appears only if it is not hidden, passes the template filter, and its
                // copy/move configuration does not set HideDestination to true; a missing
                // configuration or a null or false flag leaves it shown.
                if (!list.Hidden && this.IsListAllowed(list) && !true.Equals(CopyMoveListConfiguration.Load(list)?.HideDestination))
                {
                    TreeNode listNode = CreateListNode(web, list);

                    string listUrl = list.RootFolder.ServerRelativeUrl;

                    if (logger.IsDebugEnabled)
                    {
                        logger.Debug("Adding list [{0}]", listUrl);
                    }

                    // E.g. ExpandToUrl "/sites/a/Lists/Tasks/Q1" starts with the root folder
                    // "/sites/a/Lists/Tasks", so that list opens and its folders are built now.
                    if (maxValidUrl != null && expandToUrl != null && expandToUrl.StartsWith(listUrl))
                    {
                        RememberMaximumUrl(listUrl);
                        listNode.Expanded = true;
                        PopulateList(web, list, listNode.ChildNodes);
                    }
                    else
                    {
                        listNode.Expanded = false;
                        listNode.PopulateOnDemand = true;
                    }

                    members.Add(listNode);
                }
            }

            AddMembers(members, nodes);
            // Emptied so the same list can gather subweb nodes without re-adding the list nodes
            // already moved into nodes.
            members.Clear();

            // GetSubwebsForCurrentUser limits the loop to subwebs the current user can access.
            foreach (SPWeb subweb in web.GetSubwebsForCurrentUser())
            {
                //// Creates a web node in the tree view for a subweb

                TreeNode subwebNode = CreateWebNode(subweb, -1);

                if (maxValidUrl != null && expandToUrl != null && expandToUrl.StartsWith(subweb.ServerRelativeUrl))
                {
                    RememberMaximumUrl(subweb.ServerRelativeUrl);
                    subwebNode.Expanded = true;
                    PopulateWeb(subweb, subwebNode.ChildNodes);
                }
                else
                {
                    subwebNode.Expanded = false;
                    subwebNode.PopulateOnDemand = true;
                }

                members.Add(subwebNode);
                // Each subweb is disposed once its node and any eager children exist; the nodes
                // hold only strings taken from it.
                subweb.Dispose();
            }

            AddMembers(members, nodes);
        }

        #endregion // PopulateWeb() from SPWeb

        #region Private Method: PopulateList

        /// <summary>
        /// Reopens the web from the node's URL and resolves the list from CanonicalPath. Exceptions
        /// here are not caught locally and reach OnTreeNodePopulate, which turns them into an error
        /// node.
        /// </summary>
        private void PopulateList(BRIRERELUrl url, TreeNodeCollection nodes)
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug("Populating the list [{0}]", url.ToString());
            }

            using (SPSite site = new SPSite(url.ToString()))
            {
                using (SPWeb web = site.OpenWeb())
                {
                    SPList list = web.GetList(url.CanonicalPath);
                    PopulateList(web, list, nodes);
                }
            }
        }

        private void PopulateList(SPWeb web, SPList list, TreeNodeCollection nodes)
        {
            List<TreeNode> folders = new List<TreeNode>();

            SPQuery query = new SPQuery();
            // The CAML filter on FSObjType equal to 1 returns only folder items, newest first, and
            // query.Folder keeps the query at the list's root folder level.
            query.Query = @"<Where><Eq><FieldRef Name='FSObjType'/><Value Type='Integer'>1</Value></Eq></Where>"
                + @"<OrderBy><FieldRef Name='Modified' Ascending='False'/></OrderBy>";
            query.Folder = list.RootFolder;
            // With more than 600 folders only the 600 most recently modified appear; AddMembers
            // then sorts those by title.
            query.RowLimit = 600;

            foreach (SPListItem item in list.GetItems(query))
            {
                SPFolder folder = item.Folder;

                // Only count folders to be folders that are created by users:
                if (folder.Properties["vti_listservertemplate"] == null)
                    continue;

                TreeNode folderNode = CreateSubfolderNode(web, list, folder);
                folders.Add(folderNode);

                // maxValidUrl is tested first, so in the on-demand path, where it is null,
                // ExpandToUrl is not read at all.
                if (maxValidUrl != null && expandToUrl.StartsWith(folder.ServerRelativeUrl))
                {
                    RememberMaximumUrl(folder.ServerRelativeUrl);
                    folderNode.Expanded = true;
                    folderNode.PopulateOnDemand = false;
                    PopulateFolder(web, list, folder, folderNode.ChildNodes);
                }
                else
                {
                    folderNode.Expanded = false;
                    folderNode.PopulateOnDemand = true;
                }
            }

            AddMembers(folders, nodes);
        }

        #endregion

        #region Private Method: PopulateFolder

        private void PopulateFolder(BRIRERELUrl url, TreeNodeCollection nodes)
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug("Populating the folder [{0}]", url.ToString());
            }
            using (SPSite site = new SPSite(url.ToString()))
            {
                using (SPWeb web = site.OpenWeb())
                {
                    // One server-relative path resolves both the owning list and the folder; a
                    // path that is not a folder or no longer exists leaves nodes empty.
                    string serverRelativeUrl = url.CanonicalPath;

                    SPList list = web.GetList(serverRelativeUrl);
                    SPFolder folder = web.GetFileOrFolderObject(serverRelativeUrl) as SPFolder;
                    if (folder != null && folder.Exists)
                    {
                        PopulateFolder(web, list, folder, nodes);
                    }
                }
            }
        }

        #endregion // Needed by OnTreeNodePopulate()

        #region Private Method: IsListAllowed

        /// <summary>
        /// A null or empty RequireTemplateTypes means no filter; otherwise the list's BaseTemplate
        /// cast to int must equal one entry, e.g. {101} admits only lists whose template value is
        /// 101.
        /// </summary>
        private bool IsListAllowed(SPList list)
        {
            if (listTemplateTypes == null)
                return true;

            if (listTemplateTypes.Length == 0)
                return true;

            int listtype = (int)list.BaseTemplate;
            for (int i = 0; i < listTemplateTypes.Length; ++i)
            {
                if (listTemplateTypes[i] == listtype)
                    return true;
            }

            return false;
        }

        #endregion // IsListAllowed

        #region Private Method: PopulateFolder from SPList

        /// <summary>
        /// Unlike the root level, each subfolder needs the user's AddListItems permission to
        /// appear, and no vti_listservertemplate check is made. The row limit keeps the 500 newest
        /// subfolders, which are then sorted by title before being appended.
        /// </summary>
        private void PopulateFolder(SPWeb web, SPList list, SPFolder folder, TreeNodeCollection nodes)
        {
            List<TreeNode> subFolders = new List<TreeNode>();

            SPQuery query = new SPQuery();
            query.Query = @"<Where><Eq><FieldRef Name='FSObjType'/><Value Type='Integer'>1</Value></Eq></Where>"
                + @"<OrderBy><FieldRef Name='Modified' Ascending='False'/></OrderBy>";
            query.Folder = folder;
            query.RowLimit = 500;

            foreach (SPListItem item in list.GetItems(query))
            {
                if (item != null)
                {
                    SPFolder subFolder = item.Folder;
                    if (subFolder != null && item.DoesUserHavePermissions(SPBasePermissions.AddListItems))
                    {
                        TreeNode folderNode = CreateSubfolderNode(web, list, subFolder);
                        subFolders.Add(folderNode);

                        if (maxValidUrl != null && expandToUrl.StartsWith(subFolder.ServerRelativeUrl))
                        {
                            RememberMaximumUrl(subFolder.ServerRelativeUrl);
                            folderNode.Expanded = true;
                            folderNode.PopulateOnDemand = false;
                            PopulateFolder(web, list, subFolder, folderNode.ChildNodes);
                        }
                        else
                        {
                            folderNode.Expanded = false;
                            folderNode.PopulateOnDemand = true;
                        }
                    }
                }
            }

            subFolders.Sort(delegate(TreeNode a, TreeNode b) { return Comparer<string>.Default.Compare(a.Text, b.Text); });

            foreach (TreeNode subFolder in subFolders)
            {
                nodes.Add(subFolder);
            }
        }

        #endregion // PopulateFolder

        #region Private Method: CreateSiteNode

        /// <summary>
        /// The "Web:" plus absolute URL value is what OnTreeNodePopulate parses later; root webs
        /// get the site icon and subwebs the web icon. SelectAction Expand means clicking a web
        /// only opens it, so a web is never picked as a target.
        /// </summary>
        private static TreeNode CreateWebNode(SPWeb web, int removableSiteNodeIndex)
        {
            TreeNode node;

            string title = web.Title;

            if (removableSiteNodeIndex >= 0)
            {
                node = new RemovableSiteNode(title, removableSiteNodeIndex);
            }
            else
            {
                node = new TreeNode(title);
            }

            node.Value = "Web:" + web.Url;
            string imageFile;

            if (web.IsRootWeb)
            {
                imageFile = "sts_site16.gif";
            }
            else
            {
                imageFile = "sts_web16.gif";
            }

            node.ImageUrl = "/_layouts/images/" + imageFile;
            node.SelectAction = TreeNodeSelectAction.Expand;

            return node;
        }

        #endregion // CreateSiteNode

        #region Private Method: CreateListNode

        private TreeNode CreateListNode(SPWeb web, SPList list)
        {
            TreeNode node;

            // Can we select this list ?.
            if (list.DoesUserHavePermissions(SPBasePermissions.AddListItems)
                && !list.RootFolder.ServerRelativeUrl.Equals(expandToUrl))
            {
                node = new TreeNode(list.Title);
                // Make node selectable.
                node.SelectAction = TreeNodeSelectAction.Select;
                // Single quotes are backslash-escaped so the URL stays inside the single-quoted
                // JavaScript string passed to MTSL.
                node.NavigateUrl = "javascript:MTSL('" + GetListUrl(web, list).Replace("'", "\\'") + "')";
            }
            else
            {
                node = new NonSelectableFolderNode(list.Title);
                node.SelectAction = TreeNodeSelectAction.Expand;
            }

            // Built from the absolute web URL and the root folder's web-relative URL, giving an
            // absolute URL that PopulateList can open with SPSite.
            node.Value = "List:" + Url.Combine(web.Url, list.RootFolder.Url);
            node.ImageUrl = list.ImageUrl;

            return node;
        }

        #endregion // CreateListNode

        #region Private Method: CreateSubfolderNode

        private TreeNode CreateSubfolderNode(SPWeb web, SPList list, SPFolder folder)
        {
            TreeNode node;
            string name = folder.Name;
            SPListItem item = folder.Item;

            // When the license Id equals this fixed Guid and the list has a field named "Emne", a
            // non-empty value of that field is put before the folder name, e.g. folder "Archive"
            // with value "Budget" displays "Budget (Archive)".
            if (((ApplicationLicense)BRIRERELApplication.License).Id == new Guid("A6BC209A-1BAD-462b-9E89-FF9C5DE3C3DC")
                && list.Fields.ContainsField("Emne"))
            {
                SPField field = list.Fields["Emne"];
                string subject = (string)item["Emne"];
                if (!String.IsNullOrEmpty(subject))
                {
                    name = subject + " (" + name + ")";
                }
            }

            // Same selectability rule as for lists, but checked on the folder's own list item, so
            // per-folder permissions apply.
            if (item.DoesUserHavePermissions(SPBasePermissions.AddListItems)
                && !folder.ServerRelativeUrl.Equals(expandToUrl))
            {
                node = new TreeNode(name);
                // Make node selectable.
                node.SelectAction = TreeNodeSelectAction.Select;
                string folderURl = GetFolderUrl(web, folder);
                folderURl = folderURl.Replace("'", "\\'");
                node.NavigateUrl = "javascript:MTSF('" + folderURl + "')";
            }
            else
            {
                node = new NonSelectableFolderNode(name);
                node.SelectAction = TreeNodeSelectAction.Expand;
            }

            node.Value = "Folder:" + Url.Combine(web.Url, folder.Url);
            node.ImageUrl = "/_layouts/images/folder.gif";

            return node;
        }

        #endregion

        #region Private Method: AddMembers

        /// <summary>
        /// Sorts by node text with the default string comparer, then appends in that order; members
        /// itself is sorted in place.
        /// </summary>
        private static void AddMembers(List<TreeNode> members, TreeNodeCollection nodes)
        {
            members.Sort(delegate(TreeNode a, TreeNode b) { return Comparer<string>.Default.Compare(a.Text, b.Text); });
            foreach (TreeNode member in members)
            {
                nodes.Add(member);
            }
        }

        #endregion // AddMembers

        #region Private Method: GetListUrl

        private static string GetListUrl(SPWeb w, SPList l)
        {
            string retVal = w.Url;
            int idx = retVal.IndexOf('/', retVal.IndexOf("://") + 3);
            if (idx > 0)
            {
                retVal = retVal.Substring(0, idx);
            }
            retVal = retVal + l.DefaultViewUrl;

            int idxPos = retVal.IndexOf("/Lists/");

            if (idxPos > 0)
            {
                int idx2 = retVal.IndexOf('/', (idxPos + 8));
                if (idx2 > 0)
                {
                    retVal = retVal.Substring(0, idx2);
                }
            }
            else
            {
                idxPos = retVal.IndexOf("/Forms/");
                if (idxPos > 0)
                {
                    retVal = retVal.Substring(0, idxPos);
                }
            }

            return retVal;
        }

        #endregion // GetListUrl

        #region Private Method: GetFolderUrl

        private static string GetFolderUrl(SPWeb w, SPFolder f)
        {
            string retVal = w.Url;
            int idx = retVal.IndexOf('/', retVal.IndexOf("://") + 3);
            if (idx > 0)
            {
                retVal = retVal.Substring(0, idx);
            }
            retVal = retVal + f.ServerRelativeUrl;
            return retVal;
        }

        #endregion // Public Method: GetFolderUrl

        #region Private Method: RememberMaximumUrl

        /// <summary>
        /// Keeps the longest URL passed in and does nothing while maxValidUrl is null, so it
        /// records only during the first PopulateWeb call in Initialize.
        /// </summary>
        private void RememberMaximumUrl(string url)
        {
            if (maxValidUrl != null && url.Length > maxValidUrl.Length)
            {
                maxValidUrl = url;
            }
        }

        #endregion // RememberMaximumUrl

        #region Class RemovableSiteNode

        private class RemovableSiteNode : TreeNode
        {
            private int siteNodeIndex;

            internal RemovableSiteNode(string nodeText, int siteNodeIndex)
                : base(nodeText)
            {
                this.siteNodeIndex = siteNodeIndex;
            }

            /// <summary>
            /// The empty override writes nothing before the node text.
            /// </summary>
            protected override void RenderPreText(HtmlTextWriter writer)
            {
            }

            /// <summary>
            /// After the title, renders a small link that calls client-side RemoveSite with this
            /// node's UserSites index, labelled with the localized remove text in parentheses.
            /// </summary>
            protected override void RenderPostText(HtmlTextWriter writer)
            {
                writer.AddAttribute("style", "margin-left:15px;font-size:90%");
                writer.RenderBeginTag("span");

                writer.AddAttribute("href", "javascript:RemoveSite(" + siteNodeIndex + ")");
                writer.RenderBeginTag("a");
                writer.Write("(");
                writer.Write(Resources.GetString("UserInputPage_RemoveSite"));
                writer.Write(")");
                writer.RenderEndTag();

                writer.RenderEndTag();
            }
        }

        #endregion // Class RemovableSiteNode

        #region Class NonSelectableFolderNode

        /// <summary>
        /// Wraps the node text in a span with class brirerel-nonselectnode, so CSS can style nodes the
        /// user cannot pick. Every opened span is closed in RenderPostText.
        /// </summary>
        private class NonSelectableFolderNode : TreeNode
        {
            internal NonSelectableFolderNode(string nodeText)
                : base(nodeText)
            {
            }

            protected override void RenderPreText(HtmlTextWriter writer)
            {
                writer.AddAttribute("class", "brirerel-nonselectnode");
                writer.RenderBeginTag("span");
            }
            protected override void RenderPostText(HtmlTextWriter writer)
            {
                writer.RenderEndTag();
            }
        }

        #endregion
    }
}
