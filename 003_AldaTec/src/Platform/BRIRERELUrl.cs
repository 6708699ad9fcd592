using System;
using Microsoft.Office.Server.UserProfiles;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using AldaTec.Common;
using AldaTec.Text;

namespace AldaTec.Platform
{
    /// <summary>
    /// SharePoint specific implementation of an absolute URI.
    /// </summary>
    public partial class BRIRERELUrl : Url
    {
        /// <overloads>Initializes a new instance of the <see cref="BRIRERELUrl"/> class. </overloads>
        /// <summary>
        /// <para>Initializes a new instance of the <see cref="BRIRERELUrl"/> class with a specified URI.</para>
        /// </summary>
        /// <param name="url">The specified URI. May begin with tilde (~) to designate site collection, site or layouts folder.</param>
        public BRIRERELUrl(string url) : base(GetAbsoluteUrl(url))
        {
        }


        /// <summary>
        /// Gets the parent Web site in the URL hierarchy.
        /// </summary>
        public BRIRERELUrl Parent
        {
            get
            {
                char[] keyWordChars = ToString().ToCharArray();

                StringBuffer sitesUrl = new StringBuffer(keyWordChars.Length);

                int secondSlashIndex = -1;
                int attrIndex = -1;

                for (int i = 0; i < keyWordChars.Length; i++)
                {
                    char ch = keyWordChars[i];
                    if (ch == '?' || ch == '#')
                    {
                        break;
                    }
                    if (ch == '/')
                    {   // ignore trailing slash
                        if (i >= keyWordChars.Length - 1) break;
                        if (i > 9 && secondSlashIndex == -1)
                        {
                            secondSlashIndex = i;
                        }
                        if (secondSlashIndex > 0)
                        {
                            attrIndex = i;
                        }
                    }
                    sitesUrl.Append(ch);
                }

                if (attrIndex == -1)
                {   // Only one slash
                    return null;
                }

                sitesUrl.Length = attrIndex;

                return new BRIRERELUrl(sitesUrl.ToString());
            }
        }

        /// <summary>
        /// Gets the parent Web application of this URL.
        /// </summary>
        public BRIRERELUrl WebApplicationUrl
        {
            get
            {
                // UriPartial.Authority keeps scheme, host and port and drops the path.
                return new BRIRERELUrl(GetLeftPart(UriPartial.Authority));
            }
        }


        /// <summary>
        /// Converts a server-relative or site-relative URL to an absolute URL.
        /// </summary>
        /// <remarks>
        /// The relative URL is interpretet in the context of the current request (request-local defaulting).
        /// The supported prefixes and mappings are:
        /// <list type="bullet">
        /// <item>No prefix - Gets url relative to current site or web url</item>
        /// <item>/ - Base url is web application.</item>
        /// <item>~ - Base url is layouts directory</item>
        /// <item>~site - Base url is site or web url.</item>
        /// <item>~sitecollection - Base url is site collection url.</item>
        /// </list>
        /// </remarks>
        /// <param name="url">Absolute or relative URL</param>
        /// <returns>The absolute URL</returns>
        public static string GetAbsoluteUrl(string url)
        {
            // Without an SPContext, null is passed, so only absolute URLs resolve and the rest
            // throw InvalidOperationException.
            return GetAbsoluteUrl(SPContext.Current != null ? new BRIRERELContext(SPContext.Current) : null, url);
        }

        /// <overloads>
        /// Converts a server-relative or site-relative URL to an absolute URL.
        /// </overloads>
        /// <summary>
        /// Converts a server-relative or site-relative URL to an absolute URL.
        /// </summary>
        /// <remarks>
        /// The relative URL is interpretet in the context of the current request (request-local defaulting).
        /// The supported prefixes and mappings are:
        /// <list type="bullet">
        /// <item>/ - Base url is web application.</item>
        /// <item>~ - Base url is layouts directory</item>
        /// <item>~site - Base url is site or web url.</item>
        /// <item>~sitecollection - Base url is site collection url.</item>
        /// <item>~mysite - Base url is current users mysite url.</item>
        /// </list>
        /// </remarks>
        /// <param name="context">BRIRERELContext to supply necessar information (optinal, defaults to the current context).</param>
        /// <param name="url">Absolute or relative URL</param>
        /// <returns>The absolute URL</returns>
        /// <exception cref="InvalidOperationException">No SharePoint context globally or passed as argument</exception>
        public static string GetAbsoluteUrl(BRIRERELContext context, string url)
        {
            return GetUrl(context, url);
        }

        /// <overloads>
        /// Converts a server-relative or site-relative URL to a server-relative URL.
        /// </overloads>
        /// <summary>
        /// Converts a server-relative or site-relative URL to a server-relative URL.
        /// </summary>
        /// <remarks>
        /// <para>The relative URL is interpretet in the context of the current request (request-local defaulting).</para>
        /// The supported prefixes and mappings are:
        /// <list type="bullet">
        /// <item>/ - Base url is web application.</item>
        /// <item>~ - Base url is layouts directory</item>
        /// <item>~site - Base url is site or web url.</item>
        /// <item>~sitecollection - Base url is site collection url.</item>
        /// <item>~mysite - Base url is current users mysite url.</item>
        /// </list>
        /// </remarks>
        /// <param name="url">Absolute or relative URL</param>
        /// <returns>The absolute URL</returns>
        /// <exception cref="InvalidOperationException">No SharePoint context globally or passed as argument</exception>
        public static string GetServerRelativeUrl(string url)
        {
            // Uses the single-argument constructor, so resolution depends on the current
            // SPContext.
            return new BRIRERELUrl(url).CanonicalPath;
        }

        /// <summary>
        /// Converts a server-relative or site-relative URL to a server-relative URL.
        /// </summary>
        /// <remarks>
        /// <para>The relative URL is interpretet in the context of the current request (request-local defaulting).</para>
        /// The supported prefixes and mappings are:
        /// <list type="bullet">
        /// <item>/ - Base url is web application.</item>
        /// <item>~ - Base url is layouts directory</item>
        /// <item>~site - Base url is site or web url.</item>
        /// <item>~sitecollection - Base url is site collection url.</item>
        /// <item>~mysite - Base url is current users mysite url.</item>
        /// </list>
        /// </remarks>
        /// <param name="context">BRIRERELContext to supply necessar information (optinal, defaults to the current context).</param>
        /// <param name="url">Absolute or relative URL</param>
        /// <returns>The absolute URL</returns>
        /// <exception cref="InvalidOperationException">No SharePoint context globally or passed as argument</exception>
        public static string GetServerRelativeUrl(BRIRERELContext context, string url)
        {
            return new Url(GetUrl(context ?? new BRIRERELContext(SPContext.Current), url)).CanonicalPath;
        }



        private static string GetUrl(BRIRERELContext context, string serverOrSiteRelativeUrl)
        {
            if (serverOrSiteRelativeUrl == null)
            {
                throw new ArgumentNullException("serverOrSiteRelativeUrl");
            }

            // Remove AJAX prefix from deep links.
            const string ajaxPrefix = "/_layouts/15/start.aspx#/";
            int ajaxPrefixIndex = serverOrSiteRelativeUrl.IndexOf(ajaxPrefix, StringComparison.OrdinalIgnoreCase);
            if (ajaxPrefixIndex == 0)
            {
                serverOrSiteRelativeUrl = serverOrSiteRelativeUrl.Substring(ajaxPrefix.Length);
            }
            else if (ajaxPrefixIndex > 0)
            {
                serverOrSiteRelativeUrl = serverOrSiteRelativeUrl.Substring(0, ajaxPrefixIndex) +
                                          serverOrSiteRelativeUrl.Substring(ajaxPrefixIndex + ajaxPrefix.Length - 1);
            }

            int colonIndex = serverOrSiteRelativeUrl.IndexOf("://", StringComparison.Ordinal);
            // "://" at index 1 to 7 marks an absolute URL, such as "http" at 4 or "https" at 5; a
            // later "://", for example in a query string, does not. Absolute URLs are returned as
            // they are and need no context.
            if (colonIndex > 0 && colonIndex < 8)
            {   // absolute url
                return serverOrSiteRelativeUrl;
            }

            if (context == null)
            {
                throw new InvalidOperationException("No SharePoint context");
            }

            string absoluteUrl;

            if (serverOrSiteRelativeUrl.StartsWith("/"))
            {
                BRIRERELUrl spSite = new BRIRERELUrl(context.Site.Url);
                absoluteUrl = Url.Combine(new[] { spSite.WebApplicationUrl.ToString(), serverOrSiteRelativeUrl });
            }
            else if (serverOrSiteRelativeUrl.StartsWith("~sitecollection", StringComparison.OrdinalIgnoreCase))
            {
                absoluteUrl = serverOrSiteRelativeUrl.Length > "~sitecollection".Length
                                  ? Url.Combine(new[] { context.Site.Url, serverOrSiteRelativeUrl.Substring("~sitecollection".Length) })
                                  : context.Site.Url;
            }
            else if (serverOrSiteRelativeUrl.StartsWith("~site", StringComparison.OrdinalIgnoreCase))
            {
                absoluteUrl = serverOrSiteRelativeUrl.Length > "~site".Length
                                  ? Url.Combine(new[] { context.Web.Url, serverOrSiteRelativeUrl.Substring("~site".Length) })
                                  : context.Web.Url;
            }
            else if (serverOrSiteRelativeUrl.StartsWith("~mysite", StringComparison.OrdinalIgnoreCase))
            {
                // Get users my site (MySite host)
                string mysitePath = AldaTec.Platform.BRIRERELUrl.MaybeGetMyUrl(context.Site);
                if (mysitePath == null)
                {   // Fall back to the current site collection
                    mysitePath = context.Site.Url;
                }
                absoluteUrl = serverOrSiteRelativeUrl.Length > "~mysite".Length
                                  ? Url.Combine(new[] { mysitePath, serverOrSiteRelativeUrl.Substring("~mysite".Length) })
                                  : mysitePath;
            }
            else // ~web, ~currentweb, ~request (and everything else)
            {
                absoluteUrl = Url.Combine(new[] { context.Web.Url, serverOrSiteRelativeUrl });
            }

            // After combining, "~layouts" is never at index 0, so any occurrence is replaced with
            // the layouts folder for the web's compatibility level.
            if (absoluteUrl.IndexOf("~layouts", StringComparison.OrdinalIgnoreCase) > 0)
            {
                absoluteUrl = absoluteUrl.Replace("~layouts", SPUtility.GetLayoutsFolder(context.Web));
            }
            return absoluteUrl;
        }


        private static string MaybeGetMyUrl(SPSite site)
        {
            string path = null;

            SPServiceContextScope contextScope = null;
            try
            {
                UserProfile profile;
                // With no ambient service context, one is created for the site and entered through
                // SPServiceContextScope, which is disposed in finally. The profile is that of the
                // root web's current user.
                if (SPServiceContext.Current == null)
                {
                    SPServiceContext serviceContext = SPServiceContext.GetContext(site);
                    contextScope = new SPServiceContextScope(serviceContext);
                    UserProfileManager profileManager = new UserProfileManager(serviceContext);
                    profile = profileManager.GetUserProfile(site.RootWeb.CurrentUser.LoginName);
                }
                else
                {   // Favor current context (for unit tests)
                    UserProfileManager profileManager = new UserProfileManager();
                    profile = profileManager.GetUserProfile(false);
                }
                if (profile != null && profile.PersonalUrl != null)
                {   // Resolve site-relative url path
                    path = profile.PersonalUrl.ToString();
                }
            }
            catch (UserProfileException)
            {   // The profile store is unavailable
            }
            finally
            {
                if (contextScope != null)
                {
                    contextScope.Dispose();
                }
            }
            return path;
        }
    }
}
