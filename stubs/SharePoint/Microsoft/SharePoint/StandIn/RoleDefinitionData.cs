// Stand-in for SharePoint Server 2013: a stored role definition (permission level).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint.StandIn
{
    /// <summary>A permission level: its name and base permissions.</summary>
    [Serializable]
    internal class RoleDefinitionData
    {
        public int Id;
        public string Name;
        public string Description = string.Empty;
        public ulong BasePermissions;
        public int Order;
        public int Type;
        public bool Hidden;
    }
}
