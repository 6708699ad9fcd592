// Stand-in for SharePoint Server 2013: the managed paths of a web application.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.Administration
{
    public sealed class SPPrefixCollection : IEnumerable<SPPrefix>
    {
        private readonly SPWebApplication application;
        private readonly List<SPPrefix> prefixes;

        internal SPPrefixCollection(SPWebApplication application, List<SPPrefix> prefixes)
        {
            this.application = application;
            this.prefixes = prefixes;
        }

        public int Count
        {
            get { return this.prefixes.Count; }
        }

        public SPPrefix this[string name]
        {
            get { return this.prefixes.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)); }
        }

        public bool Contains(string strPrefix)
        {
            return this[strPrefix] != null;
        }

        /// <summary>Adds a managed path (written to the farm at once).</summary>
        public SPPrefix Add(string strPrefix, SPPrefixType type)
        {
            SPPrefix prefix = new SPPrefix(strPrefix.Trim('/'), type);
            this.prefixes.Add(prefix);
            this.application.Update(true);
            return prefix;
        }

        public void Delete(string strPrefix)
        {
            this.prefixes.RemoveAll(p => string.Equals(p.Name, strPrefix.Trim('/'), StringComparison.OrdinalIgnoreCase));
            this.application.Update(true);
        }

        public IEnumerator<SPPrefix> GetEnumerator()
        {
            return this.prefixes.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
