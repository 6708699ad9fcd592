// Stand-in for SharePoint Server 2013: an error of the user profile service.
using System;

namespace Microsoft.Office.Server.UserProfiles
{
    [Serializable]
    public class UserProfileException : Exception
    {
        public UserProfileException()
        {
        }

        public UserProfileException(string message)
            : base(message)
        {
        }
    }
}
