// Stand-in for SharePoint Server 2013: who the current user is (request user, elevated code, or the system account).
using System;
using System.Web;

namespace Microsoft.SharePoint.StandIn
{
    /// <summary>
    /// The current login: the HTTP request's user; inside SPSecurity.RunWithElevatedPrivileges, and outside
    /// a request, the system account (the account the farm's processes run as).
    /// </summary>
    internal static class Principals
    {
        public const string SystemAccountLogin = "SHAREPOINT\\system";
        public const string SystemAccountName = "System Account";

        /// <summary>The claim every authenticated user holds ("Everyone").</summary>
        public const string EveryoneLogin = "c:0(.s|true";

        [ThreadStatic]
        private static int elevated;

        public static bool Elevated
        {
            get { return elevated > 0; }
        }

        public static string CurrentLoginName
        {
            get
            {
                if (elevated > 0)
                {
                    return SystemAccountLogin;
                }

                return (Requests.SystemWebAvailable ? RequestLoginName() : null) ?? SystemAccountLogin;
            }
        }

        /// <summary>The authenticated user of the current request; null outside a request.</summary>
        private static string RequestLoginName()
        {
            HttpContext context = HttpContext.Current;
            if (context != null && context.User != null && context.User.Identity != null && context.User.Identity.IsAuthenticated && !string.IsNullOrEmpty(context.User.Identity.Name))
            {
                return context.User.Identity.Name;
            }

            return null;
        }

        public static bool IsSystemAccount(string login)
        {
            return string.Equals(login, SystemAccountLogin, StringComparison.OrdinalIgnoreCase);
        }

        public static IDisposable Elevate()
        {
            elevated++;
            return new Scope();
        }

        private sealed class Scope : IDisposable
        {
            private bool done;

            public void Dispose()
            {
                if (!this.done)
                {
                    this.done = true;
                    elevated--;
                }
            }
        }
    }
}
