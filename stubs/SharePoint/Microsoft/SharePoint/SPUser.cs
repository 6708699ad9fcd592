// Stand-in for SharePoint Server 2013: a user of a site collection.
using System;
using System.Linq;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint
{
    public class SPUser : SPPrincipal
    {
        private readonly PendingChanges pending = new PendingChanges();

        internal SPUser(SPWeb web, int id)
            : base(web, id)
        {
        }

        internal UserData Data
        {
            get
            {
                UserData user = this.ParentWeb.Site.Data.FindUser(this.ID);
                if (user == null)
                {
                    throw new SPException("User cannot be found.");
                }

                return user;
            }
        }

        public override string LoginName
        {
            get { return this.Data.LoginName; }
        }

        public override string Name
        {
            get { return this.Data.Name; }
            set { this.pending.Set(() => this.Data.Name = value); }
        }

        public string Email
        {
            get { return this.Data.Email; }
            set { this.pending.Set(() => this.Data.Email = value ?? string.Empty); }
        }

        public string Notes
        {
            get { return this.Data.Notes; }
            set { this.pending.Set(() => this.Data.Notes = value ?? string.Empty); }
        }

        public bool IsSiteAdmin
        {
            get { return this.Data.IsSiteAdmin; }
            set { this.pending.Set(() => this.Data.IsSiteAdmin = value); }
        }

        public bool IsDomainGroup
        {
            get { return this.Data.IsDomainGroup; }
        }

        public SPUserToken UserToken
        {
            // Here the token holds only the login name as UTF-8 bytes. SharePoint's binary token
            // instead carries the user's full security identity.
            get { return new SPUserToken(this.LoginName); }
        }

        /// <summary>The groups of the site collection holding the user.</summary>
        public SPGroupCollection Groups
        {
            get { return new SPGroupCollection(this.ParentWeb, () => this.ParentWeb.Site.Data.Groups.Where(g => g.MemberIds.Contains(this.ID)).Select(g => g.Id).ToList()); }
        }

        public void Update()
        {
            FarmStore.Write(f => this.pending.Commit());
        }
    }
}
