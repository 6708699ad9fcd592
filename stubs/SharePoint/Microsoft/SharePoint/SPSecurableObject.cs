// Stand-in for SharePoint Server 2013: an object with role assignments (web, list, item), inherited or unique.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// Role assignments are inherited from the parent until BreakRoleInheritance; permission checks
    /// evaluate the assignments of the user and of the groups holding the user. Site collection
    /// administrators and the system account have every right.
    /// </summary>
    public abstract class SPSecurableObject
    {
        /// <summary>The assignments in force (this object's own, or those it inherits).</summary>
        internal abstract List<RoleAssignmentData> RoleAssignmentData { get; }

        internal abstract SPWeb SecurableWeb { get; }

        internal abstract bool UniqueAssignments { get; set; }

        internal abstract List<RoleAssignmentData> OwnAssignments { get; }

        /// <summary>The assignments the parent would give.</summary>
        internal abstract List<RoleAssignmentData> InheritedAssignments { get; }

        public bool HasUniqueRoleAssignments
        {
            get { return this.UniqueAssignments; }
        }

        public SPRoleAssignmentCollection RoleAssignments
        {
            get { return new SPRoleAssignmentCollection(this); }
        }

        public SPBasePermissions EffectiveBasePermissions
        {
            get { return this.GetUserEffectivePermissions(this.SecurableWeb.Site.LoginName); }
        }

        public virtual void BreakRoleInheritance(bool copyRoleAssignments)
        {
            this.BreakRoleInheritance(copyRoleAssignments, true);
        }

        public virtual void BreakRoleInheritance(bool copyRoleAssignments, bool clearSubscopes)
        {
            FarmStore.Write(f =>
            {
                if (this.UniqueAssignments)
                {
                    return;
                }

                List<RoleAssignmentData> inherited = this.InheritedAssignments.Select(a => a.Clone()).ToList();
                this.OwnAssignments.Clear();
                if (copyRoleAssignments)
                {
                    this.OwnAssignments.AddRange(inherited);
                }

                this.UniqueAssignments = true;
            });
        }

        public virtual void ResetRoleInheritance()
        {
            FarmStore.Write(f =>
            {
                this.OwnAssignments.Clear();
                this.UniqueAssignments = false;
            });
        }

        public bool DoesUserHavePermissions(SPBasePermissions permissionMask)
        {
            return this.DoesUserHavePermissions(this.SecurableWeb.Site.LoginName, permissionMask);
        }

        public bool DoesUserHavePermissions(SPUser user, SPBasePermissions permissionMask)
        {
            return this.DoesUserHavePermissions(user.LoginName, permissionMask);
        }

        public bool DoesUserHavePermissions(string login, SPBasePermissions permissionMask)
        {
            return (this.GetUserEffectivePermissions(login) & permissionMask) == permissionMask;
        }

        public SPBasePermissions GetUserEffectivePermissions(string userName)
        {
            return Permissions.Effective(this.SecurableWeb.Site.Data, this.RoleAssignmentData, userName);
        }
    }
}
