namespace AldaTec.Platform.Extensions
{
    using System;
    using System.IO;
    using Microsoft.SharePoint;
    using AldaTec.Common;
    using Microsoft.SharePoint.Administration.Claims;

    /// <summary>
    /// Provides extension methods for the <see cref="SPWeb"/> class.
    /// </summary>
    public static class SPWebExtensions
    {
        /// <summary>
        /// Gets the specified user by login.
        /// </summary>
        /// <param name="web">The web.</param>
        /// <param name="login">The login.</param>
        /// <returns>Represents the specified user by login; otherwise null.</returns>
        public static SPUser GetSiteUser(this SPWeb web, string login)
        {
            // The bare system login is matched case-insensitively and never goes through claims
            // encoding.
            if (login.Equals("SHAREPOINT\\SYSTEM", StringComparison.OrdinalIgnoreCase))
            {
                return web.Site.SystemAccount;
            }
            else
            {
                SPUserCollection users = web.SiteUsers;

                string resolvedLoginName = null;

                // Logins that already contain '|' are treated as claims-encoded and used as they
                // are.
                if ((web.Site.WebApplication.UseClaimsAuthentication) && (login.IndexOf('|') == -1))
                {
                    SPClaimProviderManager claimMgr = SPClaimProviderManager.Local;

                    // Uses the original issuer of the first claims-encoded user
                    foreach (SPUser user in users)
                    {
                        if ((!user.IsDomainGroup) && (user.LoginName.IndexOf('|') != -1))
                        {
                            SPClaim claim = claimMgr.DecodeClaim(user.LoginName);

                            claim = new SPClaim(SPClaimTypes.UserLogonName, login, "http://www.w3.org/2001/XMLSchema#string", claim.OriginalIssuer);

                            resolvedLoginName = claimMgr.EncodeClaim(claim);

                            break;
                        }
                    }
                }
                else
                {
                    resolvedLoginName = login;
                }

                if (resolvedLoginName != null)
                {
                    // Unlike EnsureSiteUser, an unknown login is not caught here, so whatever the
                    // indexer does for a missing user reaches the caller.
                    return users[resolvedLoginName];
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Ensures the specified user, returning the SPUser instance for existing users or creating and returning a new SPUser instance for new users.
        /// </summary>
        /// <param name="web">The web.</param>
        /// <param name="login">The login.</param>
        /// <returns>Represents the specified user if found or ensured; otherwise null.</returns>
        public static SPUser EnsureSiteUser(this SPWeb web, string login)
        {
            if ("SHAREPOINT\\SYSTEM".Equals(login, StringComparison.OrdinalIgnoreCase))
            {
                return web.Site.SystemAccount;
            }
            else
            {
                SPUserCollection users = web.SiteUsers;

                string resolvedLoginName = null;

                // Plain logins on a claims web application are always encoded with the Windows
                // issuer. This differs from GetSiteUser, which borrows the issuer from an existing
                // user.
                if ((web.Site.WebApplication.UseClaimsAuthentication) && (login.IndexOf('|') == -1))
                {
                    SPClaimProviderManager claimMgr = SPClaimProviderManager.Local;

                    SPClaim claim = new SPClaim(
                        SPClaimTypes.UserLogonName, login,
                        "http://www.w3.org/2001/XMLSchema#string",
                        SPOriginalIssuers.Format(SPOriginalIssuerType.Windows));

                    resolvedLoginName = claimMgr.EncodeClaim(claim);
                }
                else
                {
                    resolvedLoginName = login;
                }

                SPUser user = null;
                if (resolvedLoginName != null)
                {
                    // search for existing user
                    try
                    {
                        // A lookup failure is swallowed so that the EnsureUser call below can add
                        // the user instead.
                        user = users[resolvedLoginName];
                    }
                    catch (SPException)
                    {
                    }

                    // create new user
                    if (user == null)
                    {
                        // This call can add the user to the site, so the method is not read-only.
                        // Its exceptions are not caught.
                        user = web.EnsureUser(resolvedLoginName);
                    }
                }

                return user;
            }
        }

        /// <summary>
        /// Tries the get the specified list.
        /// </summary>
        /// <param name="web">The web.</param>
        /// <param name="listUrl">The list URL, either server-relative or web-relative.</param>
        /// <returns>The specified list if available; otherwise null.</returns>
        public static SPList TryGetList(this SPWeb web, string listUrl)
        {
            // Null and empty URLs throw. Every other failure to resolve returns null.
            if (listUrl == null)
            {
                throw new ArgumentNullException("listUrl");
            }

            if (listUrl == string.Empty)
            {
                throw new ArgumentException("listUrl is empty", "listUrl");
            }

            SPList list = null;

            // Combine a web-relative url with the web url.
            string serverRelativeUrl;
            // Any URL not starting with "/" is treated as web-relative. For example, web
            // "/sites/a" with "Lists/Tasks" gives "/sites/a/Lists/Tasks".
            if (!listUrl.StartsWith("/"))
            {
                serverRelativeUrl = Common.Url.Combine(web.ServerRelativeUrl, listUrl);
            }
            else
            {
                serverRelativeUrl = listUrl;
            }

            // Try to get the list.
            try
            {
                list = web.GetList(serverRelativeUrl);
            }
            catch (ArgumentException)
            {
            }
            catch (SPException)
            {
            }
            catch (IOException)
            {
            }

            return list;
        }

        /// <summary>
        /// Tries the get list item.
        /// </summary>
        /// <param name="web">The web.</param>
        /// <param name="itemUrl">The item URL.</param>
        /// <returns>The specified item if found; otherwise null.</returns>
        public static SPListItem TryGetListItem(this SPWeb web, string itemUrl)
        {
            if (itemUrl == null)
            {
                throw new ArgumentNullException("itemUrl");
            }

            if (itemUrl == string.Empty)
            {
                throw new ArgumentException("itemUrl is empty", "itemUrl");
            }

            SPListItem item = null;

            try
            {
                // Combine a web-relative url with the web url.
                string serverRelativeUrl;
                if (!itemUrl.StartsWith("/"))
                {
                    serverRelativeUrl = AldaTec.Common.Url.Combine(web.ServerRelativeUrl, itemUrl);
                }
                else
                {
                    serverRelativeUrl = itemUrl;
                }

                // The parameter is a display form URL, parse the URL and get the item by id.
                int index = serverRelativeUrl.IndexOf("/DispForm.aspx?ID=", StringComparison.OrdinalIgnoreCase);
                if (index > 0)
                {
                    // The host is only there to make the URL parseable for the query-string read;
                    // it is never contacted.
                    BRIRERELUrl uri = new BRIRERELUrl(string.Concat("http://localhost", serverRelativeUrl));
                    int id;
                    if (int.TryParse(uri["ID"], out id))
                    {
                        string folderUrl = serverRelativeUrl.Substring(0, index);

                        // Get the folder
                        SPFolder folder = TryGetFolder(web, folderUrl);
                        if (folder != null)
                        {
                            // Get the list and item.
                            Guid listId = folder.ParentListId;
                            // The folder just before DispForm.aspx identifies the parent list.
                            // GetItemById with an unknown id throws, and that exception is caught
                            // below, giving null.
                            item = web.Lists[listId].GetItemById(id);
                        }
                    }
                }
                else
                {
                    item = web.GetListItem(serverRelativeUrl);
                }
            }
            catch (ArgumentException)
            {
            }
            catch (IOException)
            {
            }
            catch (SPException)
            {
            }

            return item;
        }

        /// <summary>
        /// Tries the get folder.
        /// </summary>
        /// <param name="web">The web.</param>
        /// <param name="folderUrl">The folder URL.</param>
        /// <returns>The <see cref="SPFolder"/> if available; otherwise null.</returns>
        public static SPFolder TryGetFolder(this SPWeb web, string folderUrl)
        {
            if (folderUrl == null)
            {
                throw new ArgumentNullException("folderUrl");
            }

            if (folderUrl == string.Empty)
            {
                throw new ArgumentException("folderUrl is empty", "folderUrl");
            }

            SPFolder folder = null;

            try
            {
                // Combine a web-relative url with the web url.
                string serverRelativeUrl;
                if (!folderUrl.StartsWith("/"))
                {
                    serverRelativeUrl = Common.Url.Combine(web.ServerRelativeUrl, folderUrl);
                }
                else
                {
                    serverRelativeUrl = folderUrl;
                }

                folder = web.GetFolder(serverRelativeUrl);
                // GetFolder returns an object even for a missing path, so Exists decides the null
                // result.
                if (!folder.Exists)
                {
                    folder = null;
                }
            }
            catch (ArgumentException)
            {
            }

            return folder; 
        }
    }
}
