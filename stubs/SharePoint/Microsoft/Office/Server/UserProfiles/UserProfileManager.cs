// Stand-in for SharePoint Server 2013: the user profile service's profile store.
namespace Microsoft.Office.Server.UserProfiles
{
    using Microsoft.SharePoint;

    /// <summary>
    /// The farm of the stand-in has no User Profile service application, so, as SharePoint does
    /// when a site is connected to none, the profile store cannot be opened.
    /// </summary>
    public class UserProfileManager
    {
        public UserProfileManager() : this(SPServiceContext.Current)
        {
        }

        public UserProfileManager(SPServiceContext context)
        {
            throw new UserProfileException("No User Profile Application available to service the request. Contact your farm administrator.");
        }

        public UserProfile GetUserProfile(bool createIfNotExists)
        {
            throw new UserProfileException("No User Profile Application available to service the request.");
        }

        public UserProfile GetUserProfile(string accountName)
        {
            throw new UserProfileException("No User Profile Application available to service the request.");
        }
    }
}
