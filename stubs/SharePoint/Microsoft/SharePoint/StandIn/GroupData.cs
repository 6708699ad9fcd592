// Stand-in for SharePoint Server 2013: a stored SharePoint group.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint.StandIn
{
    /// <summary>A SharePoint group of a site collection with its members.</summary>
    [Serializable]
    internal class GroupData
    {
        public int Id;
        public string Name;
        public string Description = string.Empty;
        public int OwnerId;
        public bool OnlyAllowMembersViewMembership = true;
        public bool AllowMembersEditMembership;
        public bool AllowRequestToJoinLeave;
        public bool AutoAcceptRequestToJoinLeave;
        public string RequestToJoinLeaveEmailSetting = string.Empty;
        public List<int> MemberIds = new List<int>();
    }
}
