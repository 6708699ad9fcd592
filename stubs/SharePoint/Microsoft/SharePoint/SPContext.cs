// Stand-in for SharePoint Server 2013: the site, web, list and item of the current HTTP request.
using System;
using System.Collections.Specialized;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Web;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// From HttpContext.Current: the site collection and web of the request URL, the list of ?List=
    /// (a Guid) or of the view page the URL is, and the item of ?ID=; null outside a request. Kept in HttpContext.Items for the request.
    /// In a WCF operation (which Mono's System.Web runs without HttpContext.Current, where ASP.NET
    /// compatibility sets it on the server) the request is the operation's incoming HTTP request.
    /// </summary>
    public sealed class SPContext
    {
        private const string ItemsKey = "Microsoft.SharePoint.SPContext";

        private readonly Uri url;
        private readonly NameValueCollection query;
        private SPSite site;
        private SPWeb web;
        private SPList list;
        private SPListItem item;
        private bool listLooked;
        private bool itemLooked;

        // The content type of the item the context stands for (SharePoint keeps it in m_ct).
        private SPContentType m_ct;

        private SPContext(Uri url)
        {
            this.url = url;
            this.query = HttpUtility.ParseQueryString(url.Query);
        }

        /// <summary>A context for an item (0: a new item) of a list of the web, as field controls use.</summary>
        private SPContext(HttpContext context, int itemId, Guid listId, SPWeb web)
        {
            this.url = context != null ? context.Request.Url : new Uri(web.Url);
            this.query = context != null ? context.Request.QueryString : new NameValueCollection();
            this.site = web.Site;
            this.web = web;
            this.list = web.Lists[listId];
            this.listLooked = true;
            this.item = itemId > 0 ? this.list.GetItemById(itemId) : null;
            this.itemLooked = true;
        }

        public static SPContext GetContext(HttpContext context, int itemId, Guid listId, SPWeb web)
        {
            return new SPContext(context, itemId, listId, web);
        }

        /// <summary>The content type of the context's item: its own, else the one set for a new item, else the list's first.</summary>
        public SPContentType ContentType
        {
            get
            {
                if (this.ListItem != null)
                {
                    return this.ListItem.ContentType;
                }

                return this.m_ct ?? (this.List != null && this.List.ContentTypes.Count > 0 ? this.List.ContentTypes[0] : null);
            }
        }

        /// <summary>The context of the current request; null outside a request or when the URL is in no site collection.</summary>
        public static SPContext Current
        {
            get { return Requests.SystemWebAvailable ? FromCurrentRequest() : null; }
        }

        private static SPContext FromCurrentRequest()
        {
            HttpContext context = HttpContext.Current;
            if (context == null)
            {
                return FromCurrentOperation();
            }

            SPContext current = context.Items[ItemsKey] as SPContext;
            if (current == null)
            {
                if (FarmStore.Data == null || SPSite.FindSite(context.Request.Url) == null)
                {
                    return null;
                }

                current = new SPContext(context.Request.Url);
                context.Items[ItemsKey] = current;
            }

            return current;
        }

        /// <summary>
        /// The context of the HTTP request of the current WCF operation, kept in its message properties.
        /// Mono dispatches operations on pool threads; a thread the operation starts itself has no
        /// request, as a new thread has no HttpContext.
        /// </summary>
        private static SPContext FromCurrentOperation()
        {
            OperationContext operation = OperationContext.Current;
            if (operation == null || !System.Threading.Thread.CurrentThread.IsThreadPoolThread || operation.IncomingMessageHeaders == null || operation.IncomingMessageHeaders.To == null
                || !operation.IncomingMessageProperties.ContainsKey(HttpRequestMessageProperty.Name))
            {
                return null;
            }

            object current;
            if (!operation.IncomingMessageProperties.TryGetValue(ItemsKey, out current))
            {
                Uri url = operation.IncomingMessageHeaders.To;
                current = FarmStore.Data == null || SPSite.FindSite(url) == null ? null : new SPContext(url);
                operation.IncomingMessageProperties[ItemsKey] = current;
            }

            return (SPContext)current;
        }

        public SPSite Site
        {
            get { return this.site ?? (this.site = new SPSite(this.url.AbsoluteUri)); }
        }

        public SPWeb Web
        {
            get { return this.web ?? (this.web = this.Site.OpenWeb()); }
        }

        public Guid ListId
        {
            get
            {
                Guid id;
                return Guid.TryParse(this.query["List"], out id) ? id : Guid.Empty;
            }
        }

        public SPList List
        {
            get
            {
                if (!this.listLooked)
                {
                    this.listLooked = true;
                    Guid id = this.ListId;
                    if (id != Guid.Empty && this.Web.Data.FindList(id) != null)
                    {
                        this.list = this.Web.Lists[id];
                    }
                    else if (id == Guid.Empty)
                    {
                        // On a view page of a list (e.g. Shared Documents/Forms/AllItems.aspx), the list of the view.
                        string path = Uri.UnescapeDataString(this.url.AbsolutePath);
                        SPList viewed = this.Web.TryGetListByUrl(path);
                        if (viewed != null && viewed.Views.Cast<SPView>().Any(v => string.Equals(v.ServerRelativeUrl, path, StringComparison.OrdinalIgnoreCase)))
                        {
                            this.list = viewed;
                        }
                    }
                }

                return this.list;
            }
        }

        public int ItemId
        {
            get
            {
                int id;
                return int.TryParse(this.query["ID"], out id) ? id : 0;
            }
        }

        public SPItem Item
        {
            get { return this.ListItem; }
        }

        public SPListItem ListItem
        {
            get
            {
                if (!this.itemLooked)
                {
                    this.itemLooked = true;
                    if (this.List != null && this.ItemId > 0 && this.List.Data.FindItem(this.ItemId) != null)
                    {
                        this.item = this.List.GetItemById(this.ItemId);
                    }
                }

                return this.item;
            }
        }

        public SPFile File
        {
            get { return this.ListItem == null ? null : this.ListItem.File; }
        }

        public SPRegionalSettings RegionalSettings
        {
            get { return this.Web.RegionalSettings; }
        }
    }
}
