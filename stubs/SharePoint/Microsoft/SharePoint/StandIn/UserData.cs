// Stand-in for SharePoint Server 2013: a stored user of a site collection.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint.StandIn
{
    /// <summary>A user known to a site collection.</summary>
    [Serializable]
    internal class UserData
    {
        public int Id;
        public string LoginName;
        public string Name;
        public string Email = string.Empty;
        public string Notes = string.Empty;
        public bool IsSiteAdmin;
        public bool IsDomainGroup;
    }
}
