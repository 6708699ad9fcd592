// Stand-in for SharePoint Server 2013: a page layout (a file of the master page gallery).
namespace Microsoft.SharePoint.Publishing
{
    public sealed class PageLayout
    {
        private readonly SPListItem item;

        internal PageLayout(SPListItem item)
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

        public string Title
        {
            get { return this.item.Title ?? this.item.Name; }
        }

        public string ServerRelativeUrl
        {
            get { return (string)this.item["FileRef"]; }
        }
    }
}
