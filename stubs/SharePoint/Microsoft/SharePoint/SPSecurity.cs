// Stand-in for SharePoint Server 2013: running code as the system account and access-denied handling.
using System;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint
{
    public static class SPSecurity
    {
        public delegate void CodeToRunElevated();

        [ThreadStatic]
        private static bool? catchAccessDeniedException;

        /// <summary>Whether SharePoint turns an access denied error into a redirect to the access denied page (on by default).</summary>
        public static bool CatchAccessDeniedException
        {
            get { return catchAccessDeniedException ?? true; }
            set { catchAccessDeniedException = value; }
        }

        /// <summary>Runs the code as the system account: site collections it opens are opened with full control.</summary>
        public static void RunWithElevatedPrivileges(CodeToRunElevated secureCode)
        {
            using (Principals.Elevate())
            {
                secureCode();
            }
        }

        /// <summary>Within the scope access denied errors are thrown to the caller instead of redirecting.</summary>
        public sealed class SuppressAccessDeniedRedirectInScope : IDisposable
        {
            private readonly bool prior;
            private bool disposed;

            public SuppressAccessDeniedRedirectInScope()
            {
                this.prior = CatchAccessDeniedException;
                CatchAccessDeniedException = false;
            }

            public void Dispose()
            {
                if (!this.disposed)
                {
                    this.disposed = true;
                    CatchAccessDeniedException = this.prior;
                }
            }
        }
    }
}
