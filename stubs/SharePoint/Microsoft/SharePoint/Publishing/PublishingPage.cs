// Stand-in for SharePoint Server 2013: a page of a publishing web.
using System;

namespace Microsoft.SharePoint.Publishing
{
    /// <summary>A page whose layout is its item's "PublishingPageLayout" value ("url, title").</summary>
    public sealed class PublishingPage
    {
        private readonly SPListItem item;

        private PublishingPage(SPListItem item)
        {
            this.item = item;
        }

        public SPListItem ListItem
        {
            get { return this.item; }
        }

        public static PublishingPage GetPublishingPage(SPListItem item)
        {
            if (item == null || item.File == null)
            {
                throw new ArgumentException("The item is no page.");
            }

            return new PublishingPage(item);
        }

        public PageLayout Layout
        {
            get
            {
                string value = this.item["PublishingPageLayout"] as string;
                if (string.IsNullOrEmpty(value))
                {
                    return null;
                }

                int comma = value.IndexOf(',');
                string url = comma < 0 ? value : value.Substring(0, comma);
                SPFile file = this.item.Web.Site.RootWeb.GetFile(url.Trim());
                return file.Exists ? new PageLayout(file) : null;
            }

            set
            {
                this.item["PublishingPageLayout"] = value == null ? null : value.ServerRelativeUrl + ", " + value.Title;
            }
        }

        public void Update()
        {
            this.item.Update();
        }
    }
}
