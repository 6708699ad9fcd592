/*
 * Builds BRIRERELUrl values from text that is absolute, server-relative, relative to the current
 * web, or starts with a ~sitecollection or ~site token. Both Create overloads go through the
 * context-taking ResolveUrl, and the overload without a context uses SPContext.Current.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using AldaTec.Common;
using AldaTec.Text;

namespace AldaTec.Platform {
    public partial class BRIRERELUrl : Url {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static BRIRERELUrl Create(string serverOrSiteRelativeUrl) {
            return new BRIRERELUrl(ResolveUrl(serverOrSiteRelativeUrl));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static BRIRERELUrl Create(SPContext ctx, string serverOrSiteRelativeUrl) {
            return new BRIRERELUrl(ResolveUrl(ctx, serverOrSiteRelativeUrl));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string ResolveUrl(string serverOrSiteRelativeUrl) {
            return ResolveUrl(SPContext.Current, serverOrSiteRelativeUrl);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string ResolveUrl(SPContext ctx, string serverOrSiteRelativeUrl) {
            if (serverOrSiteRelativeUrl == null) {
                throw new ArgumentNullException("serverOrSiteRelativeUrl");
            }
            int i = serverOrSiteRelativeUrl.IndexOf("://");
            if (i > 0 && i < 8) {
                return serverOrSiteRelativeUrl;
            }
            if (ctx == null) {
                throw new InvalidOperationException("No SharePoint context");
            }
            string url;
            // A leading slash means server-relative, so the text is joined to the web application
            // URL derived from the site collection URL.
            if (serverOrSiteRelativeUrl.StartsWith("/")) {
                BRIRERELUrl parent = new BRIRERELUrl(ctx.Site.Url);
                url = Url.Combine(parent.WebApplicationUrl.ToString(), serverOrSiteRelativeUrl);
            } else if (serverOrSiteRelativeUrl.StartsWith("~sitecollection", StringComparison.OrdinalIgnoreCase)) {
                // 15 is the length of "~sitecollection", so "~sitecollection/a" combines "/a" with
                // the site collection URL.
                if (serverOrSiteRelativeUrl.Length > 15) {
                    url = Url.Combine(ctx.Site.Url, serverOrSiteRelativeUrl.Substring(15));
                } else {
                    url = ctx.Site.Url;
                }
            } else if (serverOrSiteRelativeUrl.StartsWith("~site", StringComparison.OrdinalIgnoreCase)) {
                // This is reached only after the "~sitecollection" test fails, because "~site" is
                // also its prefix.
                if (serverOrSiteRelativeUrl.Length > 5) {
                    url = Url.Combine(ctx.Web.Url, serverOrSiteRelativeUrl.Substring(5));
                } else {
                    url = ctx.Web.Url;
                }
            } else {
                url = Url.Combine(ctx.Web.Url, serverOrSiteRelativeUrl);
            }
            return url;
        }
    }
}
