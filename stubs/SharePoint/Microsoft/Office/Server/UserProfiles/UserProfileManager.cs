// Stand-in for SharePoint Server 2013: the user profile service of a service context.
using Microsoft.SharePoint;

namespace Microsoft.Office.Server.UserProfiles
{
    /// <summary>
    /// The stand-in farm runs no User Profile service application (none can be provisioned here), so,
    /// as SharePoint does for a context without one, making a manager fails with
    /// UserProfileApplicationNotAvailableException.
    /// </summary>
    public class UserProfileManager
    {
        public UserProfileManager()
            : this(SPServiceContext.Current)
        {
        }

        public UserProfileManager(SPServiceContext serviceContext)
        {
            throw new UserProfileApplicationNotAvailableException("No User Profile Application available to service the request. Contact your farm administrator.");
        }

        public UserProfile GetUserProfile(string accountName)
        {
            throw new UserProfileApplicationNotAvailableException("No User Profile Application available to service the request.");
        }

        public UserProfile GetUserProfile(bool createIfNotExist)
        {
            throw new UserProfileApplicationNotAvailableException("No User Profile Application available to service the request.");
        }
    }
}
