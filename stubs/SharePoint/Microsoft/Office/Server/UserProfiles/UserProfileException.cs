// Stand-in for SharePoint Server 2013: the error of the user profile service.
namespace Microsoft.Office.Server.UserProfiles
{
    using System;

    public class UserProfileException : Exception
    {
        public UserProfileException(string message) : base(message)
        {
        }
    }
}
