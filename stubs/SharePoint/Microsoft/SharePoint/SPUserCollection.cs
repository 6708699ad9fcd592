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

        internal SPUserCollection(SPWeb web, Func<List<int>> ids, SPGroup group = null)
        {
            this.web = web;
            this.ids = ids;
            this.group = group;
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

        public SPUser GetByEmail(string emailAddress)
        {
            SPUser user = this.Users.FirstOrDefault(u => string.Equals(u.Email, emailAddress, StringComparison.OrdinalIgnoreCase));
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
                List<int> target = this.group != null ? this.group.Data.MemberIds : this.ids() == null ? null : this.web.Data.UserIds;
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
                else
                {
                    this.web.Data.UserIds.Remove(id);
                }
            });
        }

        public IEnumerator GetEnumerator()
        {
            return this.Users.GetEnumerator();
        }
    }
}
