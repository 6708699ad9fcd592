// Stand-in for SharePoint Server 2013: no user profile service application serves the context.
using System;

namespace Microsoft.Office.Server.UserProfiles
{
    [Serializable]
    public class UserProfileApplicationNotAvailableException : UserProfileException
    {
        public UserProfileApplicationNotAvailableException(string message)
            : base(message)
        {
        }
    }
}
