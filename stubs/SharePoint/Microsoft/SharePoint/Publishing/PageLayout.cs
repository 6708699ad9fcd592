// Stand-in for SharePoint Server 2013: a page layout of the master page gallery.
namespace Microsoft.SharePoint.Publishing
{
    /// <summary>A page layout: an .aspx file of the site collection's master page gallery.</summary>
    public sealed class PageLayout
    {
        private readonly SPFile file;

        internal PageLayout(SPFile file)
        {
            this.file = file;
        }

        public string Name
        {
            get { return this.file.Name; }
        }

        public string Title
        {
            get { return string.IsNullOrEmpty(this.file.Title) ? this.file.Name : this.file.Title; }
        }

        public string ServerRelativeUrl
        {
            get { return this.file.ServerRelativeUrl; }
        }

        public SPListItem ListItem
        {
            get { return this.file.Item; }
        }
    }
}
