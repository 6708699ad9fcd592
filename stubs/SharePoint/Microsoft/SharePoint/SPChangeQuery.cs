// Stand-in for SharePoint Server 2013: which changes of the change log to read.
namespace Microsoft.SharePoint
{
    public sealed class SPChangeQuery
    {
        public SPChangeQuery(bool allChangeObjectTypes, bool allChangeEventTypes)
        {
            this.Item = this.List = this.Web = this.Site = this.File = this.Folder = this.User = this.Group = this.ContentType = this.Field = allChangeObjectTypes;
            this.Add = this.Update = this.Delete = this.Rename = this.Move = this.Restore = this.SystemUpdate = allChangeEventTypes;
            this.FetchLimit = 1000;
        }

        public bool Add { get; set; }

        public bool Update { get; set; }

        public bool SystemUpdate { get; set; }

        public bool Delete { get; set; }

        public bool Rename { get; set; }

        public bool Move { get; set; }

        public bool Restore { get; set; }

        public bool Item { get; set; }

        public bool List { get; set; }

        public bool Web { get; set; }

        public bool Site { get; set; }

        public bool File { get; set; }

        public bool Folder { get; set; }

        public bool User { get; set; }

        public bool Group { get; set; }

        public bool ContentType { get; set; }

        public bool Field { get; set; }

        public SPChangeToken ChangeTokenStart { get; set; }

        public SPChangeToken ChangeTokenEnd { get; set; }

        public long FetchLimit { get; set; }

        internal bool Wants(SPChangeType type)
        {
            switch (type)
            {
                case SPChangeType.Add: return this.Add;
                case SPChangeType.Update: return this.Update;
                case SPChangeType.SystemUpdate: return this.SystemUpdate;
                case SPChangeType.Delete: return this.Delete;
                case SPChangeType.Rename: return this.Rename;
                case SPChangeType.MoveAway:
                case SPChangeType.MoveInto: return this.Move;
                case SPChangeType.Restore: return this.Restore;
                default: return false;
            }
        }

        /// <summary>
        /// Changes of users, groups, content types and fields are never wanted here, so the User,
        /// Group, ContentType and Field flags select nothing in this stub, whereas SharePoint
        /// returns such changes when those flags are set.
        /// </summary>
        internal bool Wants(SPChangeObjectType type)
        {
            switch (type)
            {
                case SPChangeObjectType.Item: return this.Item;
                case SPChangeObjectType.List: return this.List;
                case SPChangeObjectType.Web: return this.Web;
                case SPChangeObjectType.Site: return this.Site;
                case SPChangeObjectType.File: return this.File;
                case SPChangeObjectType.Folder: return this.Folder;
                default: return false;
            }
        }
    }
}
