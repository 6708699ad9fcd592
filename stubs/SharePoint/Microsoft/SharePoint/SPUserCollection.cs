// Stand-in for SharePoint Server 2013: a collection of users (of a site collection, web or group).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint
{
    public class SPUserCollection : IEnumerable
    {
        private readonly SPWeb web;
        private readonly Func<List<int>> ids;
        private readonly SPGroup group;
        private readonly bool webUsers;

        internal SPUserCollection(SPWeb web, Func<List<int>> ids, SPGroup group = null, bool webUsers = false)
        {
            this.web = web;
            this.ids = ids;
            this.group = group;
            this.webUsers = webUsers;
        }

        private IEnumerable<SPUser> Users
        {
            get { return this.ids().Where(id => this.web.Site.Data.FindUser(id) != null).Select(id => new SPUser(this.web, id)).ToList(); }
        }

        public int Count
        {
            get { return this.Users.Count(); }
        }

        public SPUser this[int index]
        {
            get { return this.Users.ElementAt(index); }
        }

        /// <summary>The user with the login; throws when the collection does not hold it.</summary>
        public SPUser this[string loginName]
        {
            get
            {
                SPUser user = this.Users.FirstOrDefault(u => string.Equals(u.LoginName, loginName, StringComparison.OrdinalIgnoreCase));
                if (user == null)
                {
                    throw new SPException("User cannot be found.");
                }

                return user;
            }
        }

        public SPUser GetByID(int id)
        {
            SPUser user = this.Users.FirstOrDefault(u => u.ID == id);
            if (user == null)
            {
                throw new SPException("User cannot be found.");
            }

            return user;
        }

        /// <summary>Adds the user (to the site collection, and to the web or group this collection belongs to).</summary>
        public void Add(string loginName, string email, string name, string notes)
        {
            FarmStore.Write(f =>
            {
                SiteData site = this.web.Site.Data;
                UserData user = site.FindUser(loginName) ?? Provisioning.AddUser(site, loginName, name, email, false);
                if (!string.IsNullOrEmpty(name))
                {
                    user.Name = name;
                }

                if (!string.IsNullOrEmpty(email))
                {
                    user.Email = email;
                }

                user.Notes = notes ?? user.Notes;
                // Site users are the site collection's; a web's users and a group's members are kept with them too.
                List<int> target = this.group != null ? this.group.Data.MemberIds : this.webUsers ? this.web.Data.UserIds : null;
                if (target != null && !target.Contains(user.Id))
                {
                    target.Add(user.Id);
                }
            });
        }

        public void Remove(string loginName)
        {
            SPUser user = this[loginName];
            this.RemoveByID(user.ID);
        }

        public void RemoveByID(int id)
        {
            FarmStore.Write(f =>
            {
                if (this.group != null)
                {
                    this.group.Data.MemberIds.Remove(id);
                }
                else if (this.webUsers)
                {
                    this.web.Data.UserIds.Remove(id);
                }
                else
                {
                    // Removed from the site collection: from its groups, webs and role assignments as well.
                    SiteData site = this.web.Site.Data;
                    site.Users.RemoveAll(u => u.Id == id);
                    site.Groups.ForEach(g => g.MemberIds.Remove(id));
                    foreach (WebData w in site.Webs)
                    {
                        w.UserIds.Remove(id);
                        w.RoleAssignments.RemoveAll(a => a.PrincipalId == id);
                        foreach (ListData l in w.Lists)
                        {
                            l.RoleAssignments.RemoveAll(a => a.PrincipalId == id);
                            l.Items.ForEach(i => i.RoleAssignments.RemoveAll(a => a.PrincipalId == id));
                        }
                    }
                }
            });
        }

        public IEnumerator GetEnumerator()
        {
            return this.Users.GetEnumerator();
        }
    }
}
