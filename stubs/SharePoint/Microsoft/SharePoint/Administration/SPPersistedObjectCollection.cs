// Stand-in for SharePoint Server 2013: a collection of persisted objects (children of one parent).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.Administration
{
    /// <summary>A snapshot of persisted objects, by index, Guid or name.</summary>
    public class SPPersistedObjectCollection<T> : IEnumerable<T> where T : SPPersistedObject
    {
        private readonly List<T> items;

        internal SPPersistedObjectCollection(IEnumerable<T> items)
        {
            this.items = items.ToList();
        }

        public int Count
        {
            get { return this.items.Count; }
        }

        public T this[Guid id]
        {
            get { return this.items.FirstOrDefault(i => i.Id == id); }
        }

        public T this[string name]
        {
            get { return this.items.FirstOrDefault(i => string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase)); }
        }

        public T this[int index]
        {
            get { return this.items[index]; }
        }

        public TValue GetValue<TValue>() where TValue : T
        {
            return this.items.OfType<TValue>().FirstOrDefault();
        }

        public IEnumerator<T> GetEnumerator()
        {
            return this.items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
