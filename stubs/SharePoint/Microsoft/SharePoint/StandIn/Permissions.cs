// Stand-in for SharePoint Server 2013: evaluates role assignments for a user.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.StandIn
{
    internal static class Permissions
    {
        /// <summary>The user's own principal id, that of the "Everyone" claim the user holds, and the ids of the groups holding either.</summary>
        public static List<int> PrincipalIds(SiteData site, string login)
        {
            List<int> ids = new List<int>();
            foreach (UserData user in new[] { site.FindUser(login), string.IsNullOrEmpty(login) ? null : site.FindUser(Principals.EveryoneLogin) }.Where(u => u != null).Distinct())
            {
                ids.Add(user.Id);
                ids.AddRange(site.Groups.Where(g => g.MemberIds.Contains(user.Id)).Select(g => g.Id));
            }

            return ids;
        }

        public static SPBasePermissions Effective(SiteData site, List<RoleAssignmentData> assignments, string login)
        {
            if (Principals.IsSystemAccount(login))
            {
                return SPBasePermissions.FullMask;
            }

            UserData user = site.FindUser(login);
            if (user != null && user.IsSiteAdmin)
            {
                return SPBasePermissions.FullMask;
            }

            // Only the user's own id, the Everyone claim and SharePoint groups count here, while
            // SharePoint also grants rights through the domain groups a user belongs to; this stub
            // never expands those.
            List<int> principals = PrincipalIds(site, login);
            ulong mask = 0;
            foreach (RoleAssignmentData assignment in assignments.Where(a => principals.Contains(a.PrincipalId)))
            {
                foreach (int roleId in assignment.RoleDefinitionIds)
                {
                    RoleDefinitionData role = site.RoleDefinitions.Find(r => r.Id == roleId);
                    if (role != null)
                    {
                        mask |= role.BasePermissions;
                    }
                }
            }

            return (SPBasePermissions)mask;
        }
    }
}
