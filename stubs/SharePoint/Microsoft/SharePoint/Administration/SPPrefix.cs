// Stand-in for SharePoint Server 2013: a managed path of a web application ("" for the root, "sites" …).
using System;

namespace Microsoft.SharePoint.Administration
{
    [Serializable]
    public sealed class SPPrefix
    {
        internal SPPrefix(string name, SPPrefixType prefixType)
        {
            this.Name = name;
            this.PrefixType = prefixType;
        }

        public string Name { get; private set; }

        public SPPrefixType PrefixType { get; private set; }
    }
}
