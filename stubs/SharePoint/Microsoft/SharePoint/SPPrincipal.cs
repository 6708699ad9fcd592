// Stand-in for SharePoint Server 2013: a user or group of a site collection.
namespace Microsoft.SharePoint
{
    public abstract class SPPrincipal : SPMember
    {
        private readonly SPWeb web;

        internal SPPrincipal(SPWeb web, int id)
            : base(id)
        {
            this.web = web;
        }

        public SPWeb ParentWeb
        {
            get { return this.web; }
        }

        public abstract string Name { get; set; }

        public abstract string LoginName { get; }

        public SPRoleAssignment RoleAssignment
        {
            get { return this.web.RoleAssignments.GetAssignmentByPrincipal(this); }
        }

        public override bool Equals(object obj)
        {
            SPPrincipal other = obj as SPPrincipal;
            return other != null && other.ID == this.ID && other.web.Site.ID == this.web.Site.ID;
        }

        public override int GetHashCode()
        {
            return this.ID;
        }

        public override string ToString()
        {
            return this.LoginName;
        }
    }
}
