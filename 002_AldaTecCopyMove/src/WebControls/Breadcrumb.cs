/*
 * Renders a SharePoint-style breadcrumb trail for the page's current item, list and site. During
 * PreRender, Control_PreRender calls Init, which reads the Item and List query parameters and the
 * current web. Init collects name/URL pairs from the innermost folder outward up to the root web.
 * RenderContents walks that collection backwards, so the links run from the root web down to the
 * innermost folder, with the plain Text value as the last segment.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using AldaTec.Diagnostics;

namespace AldaTec.CopyMove.WebControls {
    public sealed class Breadcrumb : WebControl {

        #region Fields (3) 

        /// <summary>
        /// Title-to-URL pairs, added innermost first: folders, then the list, then the current web
        /// and each parent web. NameValueCollection.Add with a title that is already present
        /// appends the URL to that key's value, comma-separated, instead of adding a new pair.
        /// </summary>
        private NameValueCollection items;
        private string text;
        private static readonly ILog log = LogManager.GetLogger();

        #endregion Fields 

        #region Constructors (1) 

        public Breadcrumb() { }

        #endregion Constructors 

        #region Properties (1) 

        public string Text {
            get { return text; }
            set { text = value; }
        }

        #endregion Properties 

        #region Methods (4) 

        // Protected Methods (2) 

        protected override void OnInit(EventArgs e) {
            base.OnInit(e);

            // RenderContents reads items, and only this handler creates it, so the handler must
            // run before rendering.
            this.PreRender += new EventHandler(Control_PreRender);
        }

        protected override void RenderContents(HtmlTextWriter writer) {
            // Counts down so the last pair added, the root web, is written first; e.g. items [F1,
            // Docs, Team, Root] render as Root > Team > Docs > F1 > Text. AddAttribute queues
            // attributes for the next RenderBeginTag, so class and href land on the anchor, not on
            // the span.
            for (int i = items.Count; i > 0; i--) {
                writer.RenderBeginTag("span");
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "ms-sitemapdirectional");
                writer.AddAttribute(HtmlTextWriterAttribute.Href, items[i-1]);
                writer.RenderBeginTag("a");
                writer.WriteEncodedText(items.GetKey(i - 1));
                writer.RenderEndTag();
                writer.RenderEndTag();

                writer.RenderBeginTag("span");
                writer.WriteEncodedText(" > ");
                writer.RenderEndTag();
            }
            // The Text segment closes the trail without a link and is HTML-encoded like the
            // titles.
            writer.RenderBeginTag("span");
            writer.WriteEncodedText(text);
            writer.RenderEndTag();
        }

        // Private Methods (2) 

        private void Control_PreRender(object sender, EventArgs e) {
            // A new collection is made on each PreRender. Exceptions from Init are only logged, so
            // the trail renders whatever pairs were added before the failure.
            this.items = new NameValueCollection();
            try {
                SPWeb web = SPContext.Current.Web;
                Init(web);
            } catch (Exception ex) {
                log.Warn(ex.Message, ex);
            }
        }

        /// <summary>
        /// The order of additions matters because RenderContents reverses it. temp holds the list
        /// found through the Item parameter, so the List parameter is consulted only when Item gave
        /// none.
        /// </summary>
        private void Init(SPWeb web) {
            SPList temp = null;

            string url = this.Page.Request.QueryString["Source"];
            if (!string.IsNullOrEmpty(url)) {
                try {
                    Uri uri = new Uri(url);
                    url = uri.ToString();
                } catch (UriFormatException) {}
            }

            string itemId = this.Page.Request.QueryString["Item"];
            if (!string.IsNullOrEmpty(itemId)) {
                object obj = web.GetFileOrFolderObject(itemId);
                if (obj != null) {
                    if (obj is SPFolder) {
                        SPFolder folder = (SPFolder)obj;
                        temp = folder.Item.ParentList;
                        // Climbs parent folders and stops at the first one whose Item is null,
                        // which for a list is its root folder. The root folder is therefore not
                        // shown, and the list entry added below stands in its place.
                        while (folder.Item != null) {
                            this.items.Add(folder.Name, folder.ServerRelativeUrl);
                            folder = folder.ParentFolder;
                        }
                    } else if (obj is SPFile) {
                        SPFile file = (SPFile)obj;
                        temp = file.Item.ParentList;
                        // For a file, the file itself is not added; the trail starts at its
                        // containing folder.
                        SPFolder folder = file.ParentFolder;
                        while (folder.Item != null) {
                            this.items.Add(folder.Name, folder.ServerRelativeUrl);
                            folder = folder.ParentFolder;
                        }
                    }
                }
            }

            string listId = this.Page.Request.QueryString["List"];
            // The List parameter is read only when Item found no list; a malformed or unknown Guid
            // is ignored.
            if (!string.IsNullOrEmpty(listId) && temp == null) {
                try {
                    Guid guid = new Guid(listId);
                    temp = web.Lists[guid];
                } catch (ArgumentException) {
                } catch (FormatException) {
                }
            }

            if (temp != null) {
                this.items.Add(temp.Title, temp.DefaultViewUrl);
            }

            // The current web is always added, even when no list or item was found.
            this.items.Add(web.Title, web.ServerRelativeUrl);
            // With this flag off, SharePoint throws UnauthorizedAccessException for a denied
            // parent web instead of redirecting to the access-denied page. The catch below then
            // ends the climb and keeps the webs already added.
            SPContext.Current.Site.CatchAccessDeniedException = false;
            try {
                SPWeb temp2 = null;
                // Each parent web opened here is disposed once the next one replaces it, and the
                // last one is disposed after the loop. The starting web comes from SPContext and
                // is not disposed here.
                while (!web.IsRootWeb) {
                    web = web.ParentWeb;
                    if (temp2 != null) {
                        temp2.Dispose();
                    }
                    temp2 = web;
                    this.items.Add(web.Title, web.ServerRelativeUrl);
                }
                if (temp2 != null) {
                    temp2.Dispose();
                }
            } catch (UnauthorizedAccessException) { }
        }

        #endregion Methods 
    }
}
