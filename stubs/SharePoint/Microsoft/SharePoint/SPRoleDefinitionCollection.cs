// Stand-in for SharePoint Server 2013: the permission levels of a site collection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint
{
    public class SPRoleDefinitionCollection : IEnumerable
    {
        private readonly SPWeb web;

        internal SPRoleDefinitionCollection(SPWeb web)
        {
            this.web = web;
        }

        private List<SPRoleDefinition> Roles
        {
            get { return this.web.Site.Data.RoleDefinitions.OrderBy(r => r.Order).Select(r => new SPRoleDefinition(this.web, r.Id)).ToList(); }
        }

        public int Count
        {
            get { return this.Roles.Count; }
        }

        public SPRoleDefinition this[int index]
        {
            get { return this.Roles[index]; }
        }

        public SPRoleDefinition this[string name]
        {
            get
            {
                SPRoleDefinition role = this.Roles.FirstOrDefault(r => string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase));
                if (role == null)
                {
                    throw new SPException("Cannot find the role definition " + name + ".");
                }

                return role;
            }
        }

        public SPRoleDefinition GetByType(SPRoleType roleType)
        {
            SPRoleDefinition role = this.Roles.FirstOrDefault(r => r.Type == roleType);
            if (role == null)
            {
                throw new SPException("Cannot find the role definition of the type " + roleType + ".");
            }

            return role;
        }

        public void Add(SPRoleDefinition role)
        {
            FarmStore.Write(f =>
            {
                SiteData site = this.web.Site.Data;
                if (site.RoleDefinitions.Any(r => string.Equals(r.Name, role.Name, StringComparison.OrdinalIgnoreCase)))
                {
                    throw new SPException("A permission level with this name already exists.");
                }

                RoleDefinitionData data = FarmStore.Copy(role.Data);
                data.Id = site.RoleDefinitions.Count == 0 ? 1073741924 : Math.Max(1073741924, site.RoleDefinitions.Max(r => r.Id) + 1);
                data.Order = data.Order == 0 ? 2147483647 : data.Order;
                site.RoleDefinitions.Add(data);
            });
        }

        public void Delete(string name)
        {
            int id = this[name].Id;
            FarmStore.Write(f => this.web.Site.Data.RoleDefinitions.RemoveAll(r => r.Id == id));
        }

        public IEnumerator GetEnumerator()
        {
            return this.Roles.GetEnumerator();
        }
    }
}
