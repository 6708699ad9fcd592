// Stand-in for SharePoint Server 2013: a stored SharePoint group.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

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
        public List<int> MemberIds = new List<int>();
        [OptionalField]
        public bool AllowRequestToJoinLeave;
        [OptionalField]
        public bool AutoAcceptRequestToJoinLeave;
        [OptionalField]
        public string RequestToJoinLeaveEmailSetting;
    }
}
