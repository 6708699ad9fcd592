// Stand-in for SharePoint Server 2013: the areas of a diagnostics service.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.Administration
{
    public class SPDiagnosticsAreaCollection : IEnumerable<SPDiagnosticsArea>
    {
        private readonly List<SPDiagnosticsArea> areas;

        internal SPDiagnosticsAreaCollection(IEnumerable<SPDiagnosticsArea> areas)
        {
            this.areas = areas.ToList();
        }

        public int Count
        {
            get { return this.areas.Count; }
        }

        public SPDiagnosticsArea this[string name]
        {
            get { return this.areas.FirstOrDefault(a => string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase)); }
        }

        public IEnumerator<SPDiagnosticsArea> GetEnumerator()
        {
            return this.areas.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
