// Stand-in for SharePoint Server 2013: the sort order of a search query.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Server.Search.Query
{
    public sealed class SortCollection : IEnumerable<KeyValuePair<string, SortDirection>>
    {
        private readonly List<KeyValuePair<string, SortDirection>> sorts = new List<KeyValuePair<string, SortDirection>>();

        public int Count
        {
            get { return this.sorts.Count; }
        }

        public void Add(string strProperty, SortDirection direction)
        {
            this.sorts.Add(new KeyValuePair<string, SortDirection>(strProperty, direction));
        }

        public void Clear()
        {
            this.sorts.Clear();
        }

        public IEnumerator<KeyValuePair<string, SortDirection>> GetEnumerator()
        {
            return this.sorts.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public override string ToString()
        {
            return string.Join(",", this.sorts.Select(s => s.Key + ":" + (s.Value == SortDirection.Descending ? "descending" : "ascending")));
        }
    }
}
