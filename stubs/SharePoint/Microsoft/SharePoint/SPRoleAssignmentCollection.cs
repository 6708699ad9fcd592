// Stand-in for SharePoint Server 2013: the role assignments of a web, list or item.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint
{
    public class SPRoleAssignmentCollection : IEnumerable
    {
        private readonly SPSecurableObject parent;

        internal SPRoleAssignmentCollection(SPSecurableObject parent)
        {
            this.parent = parent;
        }

        private List<SPRoleAssignment> Assignments
        {
            get
            {
                SPWeb web = this.parent.SecurableWeb;
                return this.parent.RoleAssignmentData.Select(a => new SPRoleAssignment(this.parent, Principal(web, a.PrincipalId), a)).Where(a => a.Member != null).ToList();
            }
        }

        public int Count
        {
            get { return this.Assignments.Count; }
        }

        public SPRoleAssignment this[int index]
        {
            get { return this.Assignments[index]; }
        }

        public SPSecurableObject Parent
        {
            get { return this.parent; }
        }

        public SPRoleAssignment GetAssignmentByPrincipal(SPPrincipal principal)
        {
            SPRoleAssignment assignment = this.Assignments.FirstOrDefault(a => a.Member.ID == principal.ID);
            if (assignment == null)
            {
                throw new ArgumentException("Cannot find a role assignment for the principal " + principal.LoginName + ".");
            }

            return assignment;
        }

        public SPRoleAssignment GetAssignmentByPrincipal(int principalId)
        {
            return this.Assignments.First(a => a.Member.ID == principalId);
        }

        /// <summary>Adds (or extends) the principal's assignment; the object must have unique role assignments.</summary>
        public void Add(SPRoleAssignment roleAssignment)
        {
            FarmStore.Write(f =>
            {
                if (!this.parent.UniqueAssignments)
                {
                    throw new SPException("This operation is not allowed on an object that inherits permissions.");
                }

                SPWeb web = this.parent.SecurableWeb;
                if (roleAssignment.Member == null)
                {
                    roleAssignment.Member = web.EnsureUser(roleAssignment.LoginName);
                }

                RoleAssignmentData stored = this.parent.OwnAssignments.FirstOrDefault(a => a.PrincipalId == roleAssignment.Member.ID);
                if (stored == null)
                {
                    stored = new RoleAssignmentData { PrincipalId = roleAssignment.Member.ID };
                    this.parent.OwnAssignments.Add(stored);
                }

                // With an empty binding collection this stub still stores the principal with no
                // roles; SharePoint throws instead.
                foreach (int id in roleAssignment.RoleDefinitionBindings.Ids)
                {
                    if (!stored.RoleDefinitionIds.Contains(id))
                    {
                        stored.RoleDefinitionIds.Add(id);
                    }
                }

                SPUser user = roleAssignment.Member as SPUser;
                if (user != null && this.parent is SPWeb && !web.Data.UserIds.Contains(user.ID))
                {
                    web.Data.UserIds.Add(user.ID);
                }
            });
        }

        public void Remove(SPPrincipal principal)
        {
            this.Remove(principal.ID);
        }

        public void Remove(int principalId)
        {
            FarmStore.Write(f =>
            {
                if (!this.parent.UniqueAssignments)
                {
                    throw new SPException("This operation is not allowed on an object that inherits permissions.");
                }

                this.parent.OwnAssignments.RemoveAll(a => a.PrincipalId == principalId);
            });
        }

        public IEnumerator GetEnumerator()
        {
            return this.Assignments.GetEnumerator();
        }

        internal static SPPrincipal Principal(SPWeb web, int id)
        {
            SiteData site = web.Site.Data;
            if (site.FindUser(id) != null)
            {
                return new SPUser(web, id);
            }

            return site.FindGroup(id) != null ? new SPGroup(web, id) : null;
        }
    }
}
