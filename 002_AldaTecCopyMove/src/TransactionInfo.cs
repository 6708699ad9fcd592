/*
 * Carries one dialog transaction's context between pages as query-string parameters. It is built
 * from a request's parameters, or directly from an id and operation, or from a list id and item
 * ids. The dialogs update it, and ToString writes it back out using the same keys the form
 * constructor reads, so the next page can parse it again. GetBRIRERELContext turns the same values
 * into site, web, list and folder objects. When ItemUrl is not an absolute URL, it uses the
 * current request's site and web.
 */
namespace AldaTec.CopyMove
{
    using System;
    using System.Collections.Specialized;
    using System.Diagnostics.CodeAnalysis;
    using System.Web;
    using Microsoft.SharePoint;
    using AldaTec.Common;
    using AldaTec.Platform;

    internal sealed class TransactionInfo
    {
        private readonly CopyMoveOperation operation;
        private readonly string id;
        private readonly string listName;

        private Guid listId;
        private Guid viewId;
        private string[] itemIds;
        private string itemUrl;

        private string source;
        private string target;
        private string returnUrl;
        private string rootPath;

        private string[] reqFields;
        private string contentType;

        /// <summary>
        /// Used by ShowProgressPage, where only the id and the operation travel on.
        /// </summary>
        internal TransactionInfo(string id, CopyMoveOperation operation)
        {
            this.id = id;
            this.operation = operation;
        }

        /// <summary>
        /// Operation is None and no id is set, so ToString writes neither TID nor TO.
        /// </summary>
        internal TransactionInfo(Guid listId, string[] itemIds)
        {
            this.operation = CopyMoveOperation.None;
            this.listId = listId;
            this.itemIds = itemIds;
        }

        internal TransactionInfo(NameValueCollection form)
        {
            // A missing TID starts a new transaction with a fresh 32-digit hex id. A given TID is
            // normalized to the same "N" form, so braces and dashes are dropped. A TID that cannot
            // be parsed throws.
            string tid = form["TID"];
            if (string.IsNullOrEmpty(tid))
            {
                this.id = Guid.NewGuid().ToString("N");
            }
            else
            {
                this.id = Guid.Parse(tid).ToString("N");
            }
            
            string operationText = form["TO"];
            if (!string.IsNullOrEmpty(operationText))
            {
                // Parsed case-insensitively, so "copy" gives Copy. An unknown name throws, and a
                // missing TO leaves the field at its default value.
                this.operation = (CopyMoveOperation)Enum.Parse(typeof(CopyMoveOperation), operationText, true);
            }

            this.itemUrl = form["ItemUrl"];
            this.source = form["Source"];
            this.target = form["Target"];
            this.returnUrl = form["Return"];
            this.rootPath = form["RootFolder"];

            // List holds either a list id or, when it is not a GUID, a name kept in listName. Only
            // one of the two is ever set.
            string listString = form["List"];
            if (!string.IsNullOrEmpty(listString))
            {
                try
                {
                    this.listId = new Guid(listString);
                }
                catch (FormatException)
                {
                    this.listName = listString;
                }
            }

            // View takes precedence over ViewId. A value that cannot be parsed is ignored, leaving
            // ViewId empty.
            string viewIdString = form["View"];
            if (string.IsNullOrEmpty(viewIdString))
            {
                viewIdString = form["ViewId"];
            }

            if (!string.IsNullOrEmpty(viewIdString))
            {
                try
                {
                    this.viewId = new Guid(viewIdString);
                }
                catch (FormatException)
                {
                }
            }

            // Items takes precedence over itemIds. Ids are dash-separated, so "1-5-7" gives three
            // ids, which ToString joins back the same way.
            string items = form["Items"];
            if (string.IsNullOrEmpty(items))
            {
                items = form["itemIds"];
            }

            if (!string.IsNullOrEmpty(items))
            {
                this.itemIds = items.Split('-');
            }

            this.contentType = form["ContentType"];

            string requiredFieldsString = form["ReqFields"];
            if (!string.IsNullOrEmpty(requiredFieldsString))
            {
                // ReqFields is comma-separated, so "Title,Owner" gives two names; ToString joins
                // them back with commas.
                this.reqFields = requiredFieldsString.Split(',');
            }
        }

        /// <summary>
        /// Query-string values are read first. A non-empty posted tid then replaces the id, and a
        /// tid that cannot be parsed throws.
        /// </summary>
        internal TransactionInfo(HttpRequest request) : this(request.QueryString)
        {
            if (request.Form != null)
            {
                string tid = request.Form["tid"];
                if (!string.IsNullOrEmpty(tid))
                {
                    this.id = Guid.Parse(tid).ToString("N");
                }
            }
        }

        internal string Id
        {
            get { return this.id; }
        }

        internal CopyMoveOperation Operation
        {
            get { return this.operation; }
        }

        internal Guid ListId
        {
            get { return this.listId; }
        }

        internal Guid ViewId
        {
            get { return this.viewId; }
            set { this.viewId = value; }
        }

        internal string ListName
        {
            get { return this.listName; }
        }

        internal string ItemUrl
        {
            get { return this.itemUrl; }
            set { this.itemUrl = value; }
        }

        internal string[] ItemIds
        {
            get { return this.itemIds; }
            set { this.itemIds = value; }
        }

        internal string Source
        {
            get { return this.source; }
            set { this.source = value; }
        }

        internal string Target
        {
            get { return this.target; }
            set { this.target = value; }
        }

        internal string ReturnUrl
        {
            get { return this.returnUrl; }
            set { this.returnUrl = value; }
        }

        internal string RootFolder
        {
            get { return this.rootPath; }
            set { this.rootPath = value; }
        }

        internal string[] RequiredFields
        {
            get { return this.reqFields; }
            set { this.reqFields = value; }
        }

        internal string ContentType
        {
            get { return this.contentType; }
            set { this.contentType = value; }
        }

        internal bool ContainsItems
        {
            get
            {
                // False both for a null array and for an empty one.
                return this.itemIds != null && this.itemIds.Length > 0;
            }
        }

        [SuppressMessage("SPCAF.Rules.MemoryDisposalGroup", "SPC110201:DisposeCreatedSPSiteObject", Justification = "By design - SPSite object is disposed by caller")]
        [SuppressMessage("SPCAF.Rules.MemoryDisposalGroup", "SPC110203:DisposeSPWebCreatedByOpenWeb", Justification = "By design - SPWeb object is disposed by caller")]
        internal BRIRERELContext GetBRIRERELContext()
        {
            SPSite site = null;
            SPWeb web = null;
            SPList list = null;
            SPFolder folder = null;

            // An absolute ItemUrl opens the site and web it points to, and the suppression
            // justifications above leave their disposal to the caller. Otherwise the current
            // request's site and web are used.
            if (!string.IsNullOrEmpty(this.ItemUrl) && this.ItemUrl.StartsWith("http", StringComparison.OrdinalIgnoreCase))
            {
                site = new SPSite(this.ItemUrl);
                web = site.OpenWeb();
            }
            else
            {
                site = SPContext.Current.Site;
                web = SPContext.Current.Web;
            }

            // RootFolder is used only when it is an absolute URL whose own RootFolder query value
            // is longer than the web's server-relative URL. Example: a value of /sites/a/Docs/Sub
            // against web /sites/a. A folder that does not exist is dropped.
            if (!string.IsNullOrEmpty(this.RootFolder) && this.RootFolder.StartsWith("http", StringComparison.OrdinalIgnoreCase))
            {
                string rootFolderUrl = ((Url)new BRIRERELUrl(this.RootFolder))["RootFolder"];
                if (!string.IsNullOrEmpty(rootFolderUrl) && rootFolderUrl.Length > web.ServerRelativeUrl.Length)
                {
                    folder = web.GetFolder(rootFolderUrl);
                    if (!folder.Exists)
                    {
                        folder = null;
                    }
                }
            }

            // The list is found by id first, then by name through the folder of that name, then
            // from the root folder's parent list. Each later branch is tried only when the earlier
            // values are unset.
            if (this.ListId != Guid.Empty)
            {
                list = web.Lists[this.ListId];
            }
            else if (!string.IsNullOrEmpty(this.ListName))
            {
                // NOTE: SPWeb unsupports locating a list by its name. Therefore,
                // we need to locate the folder and then its parent list instead.
                
                Guid parentListId = web.GetFolder(this.ListName).ParentListId;
                if (parentListId != Guid.Empty)
                {
                    list = web.Lists[parentListId];
                }
            }
            else if (folder != null)
            {
                if (folder.ParentListId != Guid.Empty)
                {
                    list = web.Lists[folder.ParentListId];
                }
            }

            // With a list but no usable folder, the list's root folder is used. This gives
            // GetSourceFolderUrl a folder whenever a list was found.
            if (list != null && folder == null)
            {
                folder = list.RootFolder;
            }

            // return the context object
            return new BRIRERELContext(null, null, site, web, list, folder, null);
        }

        public override string ToString()
        {
            // Only set values are written, in a fixed order: TID, TO, List, ItemUrl, Items, View,
            // Source, Target, Return, RootFolder, ReqFields, ContentType.
            var nvc = new UrlBuilder();

            if (!string.IsNullOrEmpty(this.id))
            {
                nvc.Query.Add(@"TID", this.id);
            }

            if (this.operation != CopyMoveOperation.None)
            {
                nvc.Query.Add(@"TO", this.operation.ToString());
            }

            // ListId wins over ListName, because both are written under the single List key.
            if (this.ListId != Guid.Empty)
            {
                nvc.Query.Add(@"List", this.ListId.ToString());
            }
            else if (!string.IsNullOrEmpty(this.ListName))
            {
                nvc.Query.Add(@"List", this.ListName);
            }

            if (this.ItemUrl != null)
            {
                nvc.Query.Add(@"ItemUrl", this.ItemUrl);
            }

            if (this.ItemIds != null)
            {
                // An empty array still writes Items with an empty value, which the form
                // constructor reads back as no items.
                nvc.Query.Add(@"Items", string.Join("-", this.ItemIds));
            }

            if (this.ViewId != Guid.Empty)
            {
                nvc.Query.Add(@"View", this.ViewId.ToString());
            }

            if (!string.IsNullOrEmpty(this.Source))
            {
                nvc.Query.Add(@"Source", this.Source);
            }

            if (!string.IsNullOrEmpty(this.Target))
            {
                nvc.Query.Add(@"Target", this.Target);
            }

            if (!string.IsNullOrEmpty(this.ReturnUrl))
            {
                nvc.Query.Add(@"Return", this.ReturnUrl);
            }

            if (!string.IsNullOrEmpty(this.RootFolder))
            {
                nvc.Query.Add(@"RootFolder", this.RootFolder);
            }

            if (this.RequiredFields != null)
            {
                nvc.Query.Add(@"ReqFields", string.Join(",", this.RequiredFields));
            }

            if (!string.IsNullOrEmpty(this.ContentType))
            {
                nvc.Query.Add(@"ContentType", this.ContentType);
            }

            return nvc.ToString();
        }
    }
}
