// Stand-in for SharePoint Server 2013: a web with the publishing feature.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.Publishing
{
    /// <summary>
    /// A publishing web: the web's property "__PublishingFeatureActivated" is "True"; its welcome page
    /// is the root folder's welcome page, its layouts the .aspx files of the master page gallery.
    /// </summary>
    public sealed class PublishingWeb
    {
        internal const string PageContentTypeId = "0x010100C568DB52D9D0A14D9B2FDCC96666E9F2007948130EC3DB064584E219954237AF39";
        private readonly SPWeb web;
        private string welcomePage;

        private PublishingWeb(SPWeb web)
        {
            this.web = web;
        }

        public SPWeb Web
        {
            get { return this.web; }
        }

        public static bool IsPublishingWeb(SPWeb web)
        {
            return "True".Equals(web.AllProperties["__PublishingFeatureActivated"] as string, StringComparison.OrdinalIgnoreCase);
        }

        public static PublishingWeb GetPublishingWeb(SPWeb web)
        {
            if (!IsPublishingWeb(web))
            {
                throw new ArgumentException("The web " + web.Url + " is not a publishing web.");
            }

            return new PublishingWeb(web);
        }

        /// <summary>The welcome page, or null when it names no existing file.</summary>
        public SPFile DefaultPage
        {
            get
            {
                string page = this.welcomePage ?? this.web.RootFolder.WelcomePage;
                if (string.IsNullOrEmpty(page))
                {
                    return null;
                }

                SPFile file = this.web.GetFile(page);
                return file.Exists ? file : null;
            }

            set
            {
                this.welcomePage = this.web.WebRelative(value.ServerRelativeUrl);
            }
        }

        /// <summary>Stores the welcome page set.</summary>
        public void Update()
        {
            if (this.welcomePage != null)
            {
                SPFolder root = this.web.RootFolder;
                root.WelcomePage = this.welcomePage;
                root.Update();
            }
        }

        public PageLayout[] GetAvailablePageLayouts()
        {
            SPWeb rootWeb = this.web.Site.RootWeb;
            SPFolder gallery = rootWeb.GetFolder("_catalogs/masterpage");
            var layouts = new List<PageLayout>();
            if (gallery.Exists)
            {
                foreach (SPFile file in gallery.Files)
                {
                    if (file.Name.EndsWith(".aspx", StringComparison.OrdinalIgnoreCase))
                    {
                        layouts.Add(new PageLayout(file));
                    }
                }
            }

            return layouts.ToArray();
        }

        /// <summary>Adds a page of the layout to the folder (a library of the web).</summary>
        public SPFile AddPublishingPage(string name, PageLayout layout, SPFolder folder)
        {
            SPFile file = folder.Files.Add(name, new byte[0], false);
            SPListItem item = file.Item;
            if (item != null)
            {
                if (item.ParentList.ContentTypes.Cast<SPContentType>().Any(ct => ct.Id.IsChildOf(new SPContentTypeId(PageContentTypeId))))
                {
                    item["ContentTypeId"] = item.ParentList.ContentTypes.Cast<SPContentType>().First(ct => ct.Id.IsChildOf(new SPContentTypeId(PageContentTypeId))).Id.ToString();
                }

                if (layout != null)
                {
                    item["PublishingPageLayout"] = layout.ServerRelativeUrl + ", " + layout.Title;
                }

                item.SystemUpdate();
            }

            return file;
        }
    }
}
