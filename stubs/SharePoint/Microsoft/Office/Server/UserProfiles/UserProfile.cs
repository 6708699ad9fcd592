// Stand-in for SharePoint Server 2013: a user's profile (with the URL of the user's My Site).
namespace Microsoft.Office.Server.UserProfiles
{
    using System;

    public class UserProfile
    {
        public Uri PersonalUrl { get; internal set; }
    }
}
