// Stand-in for SharePoint Server 2013: a collection of SharePoint groups.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint
{
    public class SPGroupCollection : IEnumerable
    {
        private readonly SPWeb web;
        private readonly Func<List<int>> ids;

        internal SPGroupCollection(SPWeb web, Func<List<int>> ids)
        {
            this.web = web;
            this.ids = ids;
        }

        private IEnumerable<SPGroup> Groups
        {
            get { return this.ids().Where(id => this.web.Site.Data.FindGroup(id) != null).Select(id => new SPGroup(this.web, id)).ToList(); }
        }

        public int Count
        {
            get { return this.Groups.Count(); }
        }

        public SPGroup this[int index]
        {
            get { return this.Groups.ElementAt(index); }
        }

        public SPGroup this[string name]
        {
            get { return this.GetByName(name); }
        }

        public SPGroup GetByID(int id)
        {
            SPGroup group = this.Groups.FirstOrDefault(g => g.ID == id);
            if (group == null)
            {
                throw new SPException("Group cannot be found.");
            }

            return group;
        }

        public SPGroup GetByName(string name)
        {
            SPGroup group = this.Groups.FirstOrDefault(g => string.Equals(g.Name, name, StringComparison.OrdinalIgnoreCase));
            if (group == null)
            {
                throw new SPException("Group cannot be found.");
            }

            return group;
        }

        /// <summary>Adds a group to the site collection.</summary>
        public void Add(string name, SPMember owner, SPUser defaultUser, string description)
        {
            FarmStore.Write(f =>
            {
                SiteData site = this.web.Site.Data;
                if (site.Groups.Any(g => string.Equals(g.Name, name, StringComparison.OrdinalIgnoreCase)))
                {
                    throw new SPException("The specified name is already in use.");
                }

                GroupData group = Provisioning.AddGroup(site, name, owner == null ? 0 : owner.ID, description);
                if (defaultUser != null)
                {
                    group.MemberIds.Add(defaultUser.ID);
                }
            });
        }

        public void Remove(string name)
        {
            this.RemoveByID(this.GetByName(name).ID);
        }

        public void RemoveByID(int id)
        {
            FarmStore.Write(f =>
            {
                SiteData site = this.web.Site.Data;
                site.Groups.RemoveAll(g => g.Id == id);
            });
        }

        public IEnumerator GetEnumerator()
        {
            return this.Groups.GetEnumerator();
        }
    }
}
