// Stand-in for SharePoint Server 2013: the profile of a user.
using System;

namespace Microsoft.Office.Server.UserProfiles
{
    public class UserProfile
    {
        internal UserProfile(string accountName, Uri personalUrl)
        {
            this.AccountName = accountName;
            this.PersonalUrl = personalUrl;
        }

        public string AccountName { get; private set; }

        /// <summary>The user's My Site, or null when none was created.</summary>
        public Uri PersonalUrl { get; private set; }
    }
}
