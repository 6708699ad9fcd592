// Stand-in for SharePoint Server 2013: what a user follows (kept by the user profile service).
using System;
using Microsoft.Office.Server.UserProfiles;

namespace Microsoft.Office.Server.Social
{
    /// <summary>Following lives in the user's profile; the stand-in farm has no profile service (see UserProfileManager), so no profile reaches this manager.</summary>
    public class SPSocialFollowingManager
    {
        private readonly UserProfile profile;

        public SPSocialFollowingManager(UserProfile profile)
        {
            if (profile == null)
            {
                throw new ArgumentNullException("profile");
            }

            this.profile = profile;
        }

        public SPSocialActor[] GetFollowed(SPSocialActorTypes types)
        {
            throw new UserProfileException("No User Profile Application available to service the request.");
        }
    }
}
