// Stand-in for SharePoint Server 2013: audit entries.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    public sealed class SPAuditEntryCollection : IEnumerable
    {
        private readonly List<SPAuditEntry> entries;

        internal SPAuditEntryCollection(List<SPAuditEntry> entries)
        {
            this.entries = entries;
        }

        public int Count
        {
            get { return this.entries.Count; }
        }

        public SPAuditEntry this[int index]
        {
            get { return this.entries[index]; }
        }

        public IEnumerator GetEnumerator()
        {
            return this.entries.GetEnumerator();
        }
    }
}
