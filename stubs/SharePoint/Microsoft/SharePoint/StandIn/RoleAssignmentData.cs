// Stand-in for SharePoint Server 2013: a stored role assignment.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint.StandIn
{
    /// <summary>The role definitions bound to one principal on a securable object.</summary>
    [Serializable]
    internal class RoleAssignmentData
    {
        public int PrincipalId;
        public List<int> RoleDefinitionIds = new List<int>();

        public RoleAssignmentData Clone()
        {
            return new RoleAssignmentData { PrincipalId = this.PrincipalId, RoleDefinitionIds = new List<int>(this.RoleDefinitionIds) };
        }
    }
}
