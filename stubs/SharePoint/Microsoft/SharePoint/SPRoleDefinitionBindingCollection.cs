// Stand-in for SharePoint Server 2013: the permission levels bound to one role assignment.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint
{
    public class SPRoleDefinitionBindingCollection : IEnumerable
    {
        private readonly SPWeb web;
        private readonly List<int> ids;

        public SPRoleDefinitionBindingCollection()
        {
            this.ids = new List<int>();
        }

        internal SPRoleDefinitionBindingCollection(SPWeb web, List<int> ids)
        {
            this.web = web;
            this.ids = ids;
        }

        internal List<int> Ids
        {
            get { return this.ids; }
        }

        public int Count
        {
            get { return this.ids.Count; }
        }

        public SPRoleDefinition this[int index]
        {
            get { return new SPRoleDefinition(this.web, this.ids[index]); }
        }

        public void Add(SPRoleDefinition roleDefinition)
        {
            if (!this.ids.Contains(roleDefinition.Id))
            {
                this.ids.Add(roleDefinition.Id);
            }
        }

        public void Remove(SPRoleDefinition roleDefinition)
        {
            this.ids.Remove(roleDefinition.Id);
        }

        public void Remove(int index)
        {
            this.ids.RemoveAt(index);
        }

        public void RemoveAll()
        {
            this.ids.Clear();
        }

        public bool Contains(SPRoleDefinition roleDefinition)
        {
            return this.ids.Contains(roleDefinition.Id);
        }

        public IEnumerator GetEnumerator()
        {
            return this.ids.Select(id => new SPRoleDefinition(this.web, id)).ToList().GetEnumerator();
        }
    }
}
