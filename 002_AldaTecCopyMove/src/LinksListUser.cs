using System.Security.Principal;
using Microsoft.SharePoint;

namespace AldaTec.CopyMove
{
    /// <summary>
    /// The user a links store call is made for.
    /// </summary>
    internal static class LinksListUser
    {
        /// <summary>
        /// Gets the login name of the request's user; outside a request, the process account's.
        /// </summary>
        internal static string GetLoginName()
        {
            SPContext context = SPContext.Current;
            return context != null ? context.Web.CurrentUser.LoginName : WindowsIdentity.GetCurrent().Name;
        }
    }
}
