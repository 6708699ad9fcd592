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
        private readonly List<string> explicitNames;
        private readonly List<string> wildcardNames;

        internal SPPrefixCollection(SPWebApplication application, List<string> explicitNames, List<string> wildcardNames)
        {
            this.application = application;
            this.explicitNames = new List<string>(explicitNames);
            this.wildcardNames = new List<string>(wildcardNames);
        }

        public int Count
        {
            get { return this.explicitNames.Count + this.wildcardNames.Count; }
        }

        public SPPrefix this[string name]
        {
            get { return this.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)); }
        }

        /// <summary>Adds a managed path and stores the web application.</summary>
        public SPPrefix Add(string strPrefix, SPPrefixType type)
        {
            string name = (strPrefix ?? string.Empty).Trim('/');
            (type == SPPrefixType.ExplicitInclusion ? this.explicitNames : this.wildcardNames).Add(name);
            this.application.SetPrefixes(this.explicitNames, this.wildcardNames);
            this.application.Update();
            return new SPPrefix(name, type);
        }

        public IEnumerator<SPPrefix> GetEnumerator()
        {
            return this.explicitNames.Select(n => new SPPrefix(n, SPPrefixType.ExplicitInclusion))
                .Concat(this.wildcardNames.Select(n => new SPPrefix(n, SPPrefixType.WildcardInclusion)))
                .ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
