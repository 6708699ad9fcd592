// Stand-in for SharePoint Server 2013: a publishing page (an item whose PublishingPageLayout names its layout).
using System;

namespace Microsoft.SharePoint.Publishing
{
    public sealed class PublishingPage
    {
        private readonly SPListItem item;
        private PageLayout layout;

        internal PublishingPage(SPListItem item)
        {
            this.item = item;
        }

        public SPListItem ListItem
        {
            get { return this.item; }
        }

        public string Name
        {
            get { return this.item.Name; }
        }

        /// <summary>The page's layout; Update writes a change (as "url, title" in PublishingPageLayout).</summary>
        public PageLayout Layout
        {
            get { return this.layout; }
            set { this.layout = value; }
        }

        public static PublishingPage GetPublishingPage(SPListItem sourceListItem)
        {
            // Any item with a file is taken as a page here, while the publishing class also checks
            // that the item is a publishing page.
            if (sourceListItem == null || sourceListItem.File == null)
            {
                throw new ArgumentException("The item is no page.");
            }

            return new PublishingPage(sourceListItem);
        }

        public void Update()
        {
            if (this.layout != null)
            {
                this.item.File.Properties["PublishingPageLayout"] = this.item.Web.Site.MakeFullUrl(this.layout.ServerRelativeUrl) + ", " + this.layout.Title;
                this.item.File.Update();
            }
        }
    }
}
