// Stand-in for SharePoint Server 2013: the permission levels a principal has on a web, list or item.
using System.Linq;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint
{
    public class SPRoleAssignment
    {
        private readonly SPSecurableObject parent;
        private readonly string loginName;

        public SPRoleAssignment(SPPrincipal principal)
        {
            this.Member = principal;
            this.RoleDefinitionBindings = new SPRoleDefinitionBindingCollection(principal.ParentWeb, new System.Collections.Generic.List<int>());
        }

        /// <summary>An assignment for a user given by login; the user is added to the site collection when the assignment is added.</summary>
        public SPRoleAssignment(string loginName, string email, string name, string notes)
        {
            this.loginName = loginName;
            this.RoleDefinitionBindings = new SPRoleDefinitionBindingCollection();
        }

        internal SPRoleAssignment(SPSecurableObject parent, SPPrincipal member, RoleAssignmentData data)
        {
            this.parent = parent;
            this.Member = member;
            this.RoleDefinitionBindings = new SPRoleDefinitionBindingCollection(parent.SecurableWeb, data.RoleDefinitionIds.ToList());
        }

        internal string LoginName
        {
            get { return this.loginName; }
        }

        public SPPrincipal Member { get; internal set; }

        public SPRoleDefinitionBindingCollection RoleDefinitionBindings { get; private set; }

        public SPSecurableObject Parent
        {
            get { return this.parent; }
        }

        /// <summary>Stores the bindings as the principal's assignment on its parent.</summary>
        public void Update()
        {
            if (this.parent == null)
            {
                return;
            }

            FarmStore.Write(f =>
            {
                if (!this.parent.UniqueAssignments)
                {
                    throw new SPException("This operation is not allowed on an object that inherits permissions.");
                }

                RoleAssignmentData stored = this.parent.OwnAssignments.FirstOrDefault(a => a.PrincipalId == this.Member.ID);
                if (stored == null)
                {
                    stored = new RoleAssignmentData { PrincipalId = this.Member.ID };
                    this.parent.OwnAssignments.Add(stored);
                }

                stored.RoleDefinitionIds = this.RoleDefinitionBindings.Ids.ToList();
            });
        }
    }
}
