using System;
using System.Diagnostics.CodeAnalysis;
using System.Web;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using AldaTec.Common;
using AldaTec.Platform;
using AldaTec.Platform.WebControls;

namespace AldaTec.CopyMove.WebControls
{
    // <summary>
    // A base class for the various menu controls.
    // </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    [MdsCompliant(true)]
    public abstract class MenuControl : BRIRERELControl
    {
        /// <summary>
        /// Gets a value indicating whether the user has the specified rights on the list. If the user does
        /// not have the right, this method returns false.
        /// </summary>
        /// <param name="list">
        /// The list for which the user's rights are retrieved.
        /// </param>
        /// <param name="requiredPermissions">
        /// The rights required for the user to view the breadcrumb in copy/move. The values can be combined.
        /// </param>
        /// <returns>
        /// True if the user has the specified rights for the currently selected view.
        /// </returns>
        protected static bool DoesUserHavePermission(SPWeb web, SPList list, SPFolder folder, SPBasePermissions requiredPermissions)
        {
            // The most specific scope wins: folder, then list, then web; with none, the mask is
            // empty and only an empty requirement passes.
            SPBasePermissions userEffectivePermissions;
            if (folder != null && folder.Item != null)
            {
                userEffectivePermissions = folder.Item.EffectiveBasePermissions;
            }
            else if (list != null)
            {
                userEffectivePermissions = list.EffectiveBasePermissions;
            }
            else if (web != null)
            {
                userEffectivePermissions = web.EffectiveBasePermissions;
            }
            else
            {
                userEffectivePermissions = SPBasePermissions.EmptyMask;
            }

            // For flag values, the AND equals requiredPermissions only when every bit is held, so
            // it is never greater and the >= acts as an equality test.
            return (userEffectivePermissions & requiredPermissions) >= requiredPermissions;
        }

        /// <summary>
        /// Caches the user's effective permissions for two minutes, keyed by web, user, list and
        /// RootFolder URL; an anonymous user adds no user part to the key.
        /// </summary>
        protected static SPBasePermissions GetUserEffectivePermissions()
        {
            var web = SPContext.Current.Web;
            var list = SPContext.Current.List;

            // IDs are appended with no separator, so the key is only as unique as the concatenated
            // strings.
            var key = "BRIRERELCopyMovePermissions" + web.ID;
            if (web.CurrentUser != null)
            {
                key += web.CurrentUser.ID;
            }
            if (list != null)
            {
                key += list.ID.ToString();
            }

            SPFolder folder = null;
            var rootFolder = new BRIRERELUrl(HttpContext.Current.Request.RawUrl)["RootFolder"];
            if (!String.IsNullOrEmpty(rootFolder))
            {
                key += rootFolder;
            }

            var permissions = SPBasePermissions.EmptyMask;
            var value = HttpContext.Current.Cache[key];
            if (value == null)
            {
                SPSecurity.SuppressAccessDeniedRedirectInScope suppressAccessDeniedRedirect = null;
                try
                {
                    // Suppresses the access-denied redirect so reading permissions returns to the
                    // caller instead of sending the browser away.
                    suppressAccessDeniedRedirect = new SPSecurity.SuppressAccessDeniedRedirectInScope();

                    if (!String.IsNullOrEmpty(rootFolder))
                    {
                        // Only folders under the current web's server-relative URL are opened; any
                        // other RootFolder value falls back to list or web permissions.
                        if (rootFolder.StartsWith(web.ServerRelativeUrl, StringComparison.OrdinalIgnoreCase))
                        {
                            folder = web.GetFolder(rootFolder);
                            if (!folder.Exists)
                            {
                                folder = null;
                            }
                        }
                    }

                    permissions = GetUserEffectivePermissions(web, list, folder);

                    // Cache.Add keeps an existing entry if another request stored the same key
                    // first.
                    HttpContext.Current.Cache.Add(key, permissions,
                        null, DateTime.Now.AddMinutes(2), System.Web.Caching.Cache.NoSlidingExpiration,
                        System.Web.Caching.CacheItemPriority.Normal, null);
                }
                catch (Exception)
                {
                }
                finally
                {
                    if (suppressAccessDeniedRedirect != null)
                    {
                        suppressAccessDeniedRedirect.Dispose();
                    }
                }
            }
            else
            {
                permissions = (SPBasePermissions)value;
            }
            return permissions;
        }

        protected static SPBasePermissions GetUserEffectivePermissions(SPWeb web, SPList list, SPFolder folder)
        {
            SPBasePermissions userEffectivePermissions;
            // As in DoesUserHavePermission, a folder with no list item falls through to list
            // permissions.
            if (folder != null && folder.Item != null)
            {
                userEffectivePermissions = folder.Item.EffectiveBasePermissions;
            }
            else if (list != null)
            {
                userEffectivePermissions = list.EffectiveBasePermissions;
            }
            else if (web != null)
            {
                userEffectivePermissions = web.EffectiveBasePermissions;
            }
            else
            {
                userEffectivePermissions = SPBasePermissions.EmptyMask;
            }

            return userEffectivePermissions;
        }
    }
}
