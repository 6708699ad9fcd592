// Stand-in for SharePoint Server 2013: a CAML query on a list (evaluated on the items by the stand-in).
namespace Microsoft.SharePoint
{
    public sealed class SPQuery
    {
        public SPQuery()
        {
            this.Query = string.Empty;
            this.ViewFields = string.Empty;
            this.ViewAttributes = string.Empty;
        }

        public SPQuery(SPView view)
            : this()
        {
            this.Query = view.Query;
            this.ViewFields = view.ViewFieldsXml;
            this.RowLimit = view.RowLimit;
            this.ViewAttributes = view.Scope == SPViewScope.Default ? string.Empty : "Scope=\"" + view.Scope + "\"";
        }

        public SPQuery(SPQuery query)
        {
            this.Query = query.Query;
            this.ViewFields = query.ViewFields;
            this.ViewAttributes = query.ViewAttributes;
            this.RowLimit = query.RowLimit;
            this.Folder = query.Folder;
            this.ListItemCollectionPosition = query.ListItemCollectionPosition;
        }

        /// <summary>The Where and OrderBy elements.</summary>
        public string Query { get; set; }

        public string ViewFields { get; set; }

        public bool ViewFieldsOnly { get; set; }

        /// <summary>E.g. Scope="Recursive" (files in all folders), "RecursiveAll" (files and folders in all folders), "FilesOnly".</summary>
        public string ViewAttributes { get; set; }

        public uint RowLimit { get; set; }

        /// <summary>The folder whose content the query looks at (the list's root folder when null).</summary>
        public SPFolder Folder { get; set; }

        public SPListItemCollectionPosition ListItemCollectionPosition { get; set; }

        public SPQueryThrottleOption QueryThrottleMode { get; set; }

        public bool RecurrenceOrderBy { get; set; }
    }
}
