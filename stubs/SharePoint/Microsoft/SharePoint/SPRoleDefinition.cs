// Stand-in for SharePoint Server 2013: a permission level (role definition) of a site collection.
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint
{
    public class SPRoleDefinition
    {
        private readonly SPWeb web;
        private readonly RoleDefinitionData created;
        private readonly PendingChanges pending = new PendingChanges();

        /// <summary>A new permission level; it is stored by SPRoleDefinitionCollection.Add.</summary>
        public SPRoleDefinition()
        {
            this.created = new RoleDefinitionData { Name = string.Empty };
        }

        internal SPRoleDefinition(SPWeb web, int id)
        {
            this.web = web;
            this.Id = id;
        }

        public int Id { get; private set; }

        internal RoleDefinitionData Data
        {
            get
            {
                if (this.web == null)
                {
                    return this.created;
                }

                RoleDefinitionData role = this.web.Site.Data.RoleDefinitions.Find(r => r.Id == this.Id);
                if (role == null)
                {
                    throw new SPException("Cannot find the role definition " + this.Id + ".");
                }

                return role;
            }
        }

        public string Name
        {
            get { return this.Data.Name; }
            set { this.pending.Set(() => this.Data.Name = value); }
        }

        public string Description
        {
            get { return this.Data.Description; }
            set { this.pending.Set(() => this.Data.Description = value ?? string.Empty); }
        }

        public SPBasePermissions BasePermissions
        {
            get { return (SPBasePermissions)this.Data.BasePermissions; }
            set { this.pending.Set(() => this.Data.BasePermissions = (ulong)value); }
        }

        public int Order
        {
            get { return this.Data.Order; }
            set { this.pending.Set(() => this.Data.Order = value); }
        }

        public SPRoleType Type
        {
            get { return (SPRoleType)this.Data.Type; }
        }

        public bool Hidden
        {
            get { return this.Data.Hidden; }
        }

        public void Update()
        {
            if (this.web != null)
            {
                FarmStore.Write(f => this.pending.Commit());
            }
        }

        public override bool Equals(object obj)
        {
            SPRoleDefinition other = obj as SPRoleDefinition;
            return other != null && other.web != null && this.web != null && other.Id == this.Id;
        }

        public override int GetHashCode()
        {
            return this.Id;
        }
    }
}
