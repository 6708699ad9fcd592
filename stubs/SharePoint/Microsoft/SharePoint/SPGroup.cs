// Stand-in for SharePoint Server 2013: a SharePoint group of a site collection.
using System.Linq;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint
{
    public class SPGroup : SPPrincipal
    {
        private readonly PendingChanges pending = new PendingChanges();

        internal SPGroup(SPWeb web, int id)
            : base(web, id)
        {
        }

        internal GroupData Data
        {
            get
            {
                GroupData group = this.ParentWeb.Site.Data.FindGroup(this.ID);
                if (group == null)
                {
                    throw new SPException("Group cannot be found.");
                }

                return group;
            }
        }

        public override string Name
        {
            get { return this.Data.Name; }
            set { this.pending.Set(() => this.Data.Name = value); }
        }

        public override string LoginName
        {
            get { return this.Data.Name; }
        }

        public string Description
        {
            get { return this.Data.Description; }
            set { this.pending.Set(() => this.Data.Description = value ?? string.Empty); }
        }

        public SPMember Owner
        {
            get
            {
                int owner = this.Data.OwnerId;
                if (this.ParentWeb.Site.Data.FindGroup(owner) != null)
                {
                    return new SPGroup(this.ParentWeb, owner);
                }

                return this.ParentWeb.Site.Data.FindUser(owner) != null ? new SPUser(this.ParentWeb, owner) : null;
            }

            set { this.pending.Set(() => this.Data.OwnerId = value == null ? 0 : value.ID); }
        }

        public bool OnlyAllowMembersViewMembership
        {
            get { return this.Data.OnlyAllowMembersViewMembership; }
            set { this.pending.Set(() => this.Data.OnlyAllowMembersViewMembership = value); }
        }

        public bool AllowMembersEditMembership
        {
            get { return this.Data.AllowMembersEditMembership; }
            set { this.pending.Set(() => this.Data.AllowMembersEditMembership = value); }
        }

        public bool AllowRequestToJoinLeave
        {
            get { return this.Data.AllowRequestToJoinLeave; }
            set { this.pending.Set(() => this.Data.AllowRequestToJoinLeave = value); }
        }

        public bool AutoAcceptRequestToJoinLeave
        {
            get { return this.Data.AutoAcceptRequestToJoinLeave; }
            set { this.pending.Set(() => this.Data.AutoAcceptRequestToJoinLeave = value); }
        }

        /// <summary>The e-mail address requests to join or leave the group go to.</summary>
        public string RequestToJoinLeaveEmailSetting
        {
            get { return this.Data.RequestToJoinLeaveEmailSetting ?? string.Empty; }
            set { this.pending.Set(() => this.Data.RequestToJoinLeaveEmailSetting = value); }
        }

        public SPUserCollection Users
        {
            get { return new SPUserCollection(this.ParentWeb, () => this.Data.MemberIds.ToList(), this); }
        }

        public void AddUser(SPUser user)
        {
            FarmStore.Write(f =>
            {
                if (!this.Data.MemberIds.Contains(user.ID))
                {
                    this.Data.MemberIds.Add(user.ID);
                }
            });
        }

        public void RemoveUser(SPUser user)
        {
            FarmStore.Write(f => this.Data.MemberIds.Remove(user.ID));
        }

        public void Update()
        {
            FarmStore.Write(f => this.pending.Commit());
        }
    }
}
