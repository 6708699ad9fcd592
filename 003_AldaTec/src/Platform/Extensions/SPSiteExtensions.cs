/*
 * Picks a user to stand as administrator of a site collection by trying, in order, the owner, the
 * secondary contact, the first root-web user flagged as site admin, and then the system account.
 * TryGetSystemAccount reads the system account with SharePoint's access-denied handling switched
 * off, restores it afterwards, and falls back to searching the root web's users.
 */
namespace AldaTec.Platform.Extensions
{
    using System;
    using Microsoft.SharePoint;

    /// <summary>
    /// Provides extension methods for the <see cref="SPSite"/> class.
    /// </summary>
    public static class SPSiteExtensions
    {
        public static SPUser GetSiteAdmin(this SPSite site)
        {
            #region Owner

            // Only an SPException from the property moves on to the next source; any value the
            // property returns is returned directly.
            try
            {
                return site.Owner;
            }
            catch (SPException)
            {
            }

            #endregion

            #region Secondary contact

            try
            {
                return site.SecondaryContact;
            }
            catch (SPException)
            {
            }

            #endregion

            #region Site-collection administrator

            // The first user found on the root web with the IsSiteAdmin flag
            // will be considered the site administrator.
            foreach (SPUser user in site.RootWeb.SiteUsers)
            {
                if (user.IsSiteAdmin)
                {
                    return user;
                }
            }

            #endregion

            #region System account

            // May return null when neither the property nor the user search yields the system
            // account.
            return site.TryGetSystemAccount();

            #endregion
        }

        /// <summary>
        /// Tries the get system account.
        /// </summary>
        /// <param name="site">The site.</param>
        /// <returns>The system account if available; otherwise null.</returns>
        public static SPUser TryGetSystemAccount(this SPSite site)
        {
            SPUser siteAdmin = null;
            // The flag is global, so it is saved and restored in each finally block. While it is
            // false, access failures surface as exceptions that are caught here.
            bool oldCatchAccessDeniedExceptionFlag = SPSecurity.CatchAccessDeniedException;
            try
            {
                SPSecurity.CatchAccessDeniedException = false;
                siteAdmin = site.SystemAccount;
            }
            catch (SPException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            finally
            {
                SPSecurity.CatchAccessDeniedException = oldCatchAccessDeniedExceptionFlag;
            }

            // Reached when the property threw or returned null; the users are then scanned
            // instead.
            if (siteAdmin == null)
            {
                try
                {
                    SPSecurity.CatchAccessDeniedException = false;
                    foreach (SPUser user in site.RootWeb.SiteUsers)
                    {
                        // The first user whose token marks the system account is taken and the
                        // loop stops.
                        if (user.UserToken.IsSystemAccount)
                        {
                            siteAdmin = user;
                            break;
                        }
                    }
                }
                catch (SPException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
                finally
                {
                    SPSecurity.CatchAccessDeniedException = oldCatchAccessDeniedExceptionFlag;
                }
            }

            return siteAdmin;
        }
    }
}
