// Stand-in for SharePoint Server 2013: the publishing view of a web (a web with the publishing feature active).
using System;
using System.Linq;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint.Publishing
{
    /// <summary>
    /// A web is a publishing web when the web-scoped publishing feature is active on it. Page layouts are
    /// the files of the site collection's master page gallery (_catalogs/masterpage) whose content type is
    /// a page layout.
    /// </summary>
    public sealed class PublishingWeb
    {
        /// <summary>SharePoint's web-scoped publishing feature.</summary>
        internal static readonly Guid FeatureId = new Guid("94c94ca6-b32f-4da9-a9e3-1f3d343d7ecb");

        /// <summary>The content type of page layouts.</summary>
        internal static readonly SPContentTypeId PageLayoutContentTypeId = new SPContentTypeId("0x01010007FF3E057FA8AB4AA42FCB67B453FFC100E214EEE741181F4E9F7ACC43278EE811");

        private readonly SPWeb web;

        private PublishingWeb(SPWeb web)
        {
            this.web = web;
        }

        public SPWeb Web
        {
            get { return this.web; }
        }

        /// <summary>The web's welcome page (its root folder's welcome page); Update writes a change.</summary>
        public SPFile DefaultPage
        {
            get
            {
                string welcome = this.web.RootFolder.WelcomePage;
                return string.IsNullOrEmpty(welcome) ? null : this.web.GetFile(welcome);
            }

            set
            {
                SPFolder root = this.web.RootFolder;
                root.WelcomePage = value == null ? string.Empty : value.Url;
                root.Update();
            }
        }

        public static bool IsPublishingWeb(SPWeb web)
        {
            return web.Features[FeatureId] != null;
        }

        public static PublishingWeb GetPublishingWeb(SPWeb web)
        {
            if (!IsPublishingWeb(web))
            {
                throw new ArgumentException("The web " + web.Url + " is not a publishing web.");
            }

            return new PublishingWeb(web);
        }

        /// <summary>The page layouts of the site collection's master page gallery.</summary>
        public PageLayout[] GetAvailablePageLayouts()
        {
            SPList gallery = this.web.Site.RootWeb.TryGetListByUrl("_catalogs/masterpage");
            if (gallery == null)
            {
                return new PageLayout[0];
            }

            return gallery.Items.Cast<SPListItem>().Where(i => i.File != null && new SPContentTypeId(i.Data.ContentTypeId).IsChildOf(PageLayoutContentTypeId)).Select(i => new PageLayout(i)).ToArray();
        }

        /// <summary>A new page (an .aspx file in the folder, by default the Pages library) made from the layout.</summary>
        public PublishingPage AddPublishingPage(string newPageName, PageLayout layout, SPFolder folder)
        {
            SPFolder target = folder ?? this.web.GetFolder("Pages");
            string layoutReference = layout == null ? null : this.web.Site.MakeFullUrl(layout.ServerRelativeUrl) + ", " + layout.Title;
            System.Collections.Hashtable properties = new System.Collections.Hashtable();
            if (layoutReference != null)
            {
                properties["PublishingPageLayout"] = layoutReference;
            }

            string markup = "<%@ Page Inherits=\"Microsoft.SharePoint.Publishing.TemplateRedirectionPage\" %>";
            SPFile file = target.Files.Add(newPageName, System.Text.Encoding.UTF8.GetBytes(markup), properties, false);
            return new PublishingPage(file.Item);
        }

        public void Update()
        {
            this.web.Update();
        }
    }
}
