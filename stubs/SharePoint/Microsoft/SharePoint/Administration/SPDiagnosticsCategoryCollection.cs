// Stand-in for SharePoint Server 2013: the categories of a diagnostics area.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.Administration
{
    public class SPDiagnosticsCategoryCollection : IEnumerable<SPDiagnosticsCategory>
    {
        private readonly List<SPDiagnosticsCategory> categories;

        internal SPDiagnosticsCategoryCollection(IEnumerable<SPDiagnosticsCategory> categories)
        {
            this.categories = categories.ToList();
        }

        public int Count
        {
            get { return this.categories.Count; }
        }

        public SPDiagnosticsCategory this[string name]
        {
            get { return this.categories.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase)); }
        }

        public IEnumerator<SPDiagnosticsCategory> GetEnumerator()
        {
            return this.categories.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
