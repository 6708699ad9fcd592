using System;
using System.Runtime.CompilerServices;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using AldaTec.Common;
using AldaTec.Text;

namespace AldaTec.Platform {
    public partial class BRIRERELUrl : Url {
        public BRIRERELUrl Parent {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                char[] chars = this.ToString().ToCharArray();
                int last_sl = -1; // last seperator position
                int first_sl = -1; // first separator after the scheme and host part

                StringBuffer buf = new StringBuffer(chars.Length);
                for (int i = 0; i < chars.Length; i++) {
                    char c = chars[i];
                    if (c == '?' || c == '#') {
                        break;
                    }
                    if (c == '/') {
                        if (i >= chars.Length - 1) {
                            break;
                        }
                        // Slashes at index 9 or below are skipped so the scheme's "//" never
                        // counts as a path separator.
                        if (i > 9 && first_sl == -1) {
                            first_sl = i;
                        }
                        if (first_sl > 0) {
                            last_sl = i;
                        }
                    }
                    buf.Append(c);
                }

                if (last_sl == -1) {
                    return null;
                }
                buf.Length = last_sl;
                return new BRIRERELUrl(buf.ToString());
            }
        }

        public BRIRERELUrl WebApplicationUrl {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                // Keeps scheme and authority only; the path is discarded.
                return new BRIRERELUrl(this.GetLeftPart(UriPartial.Authority));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static BRIRERELUrl Create(string serverOrSiteRelativeUrl) {
            return new BRIRERELUrl(ResolveUrl(serverOrSiteRelativeUrl));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static BRIRERELUrl Create(SPContext ctx, string serverOrSiteRelativeUrl) {
            return new BRIRERELUrl(ResolveUrl(ctx, serverOrSiteRelativeUrl));
        }

        /// <summary>
        /// Relative input throws when there is no current SharePoint context.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string ResolveUrl(string serverOrSiteRelativeUrl) {
            return ResolveUrl(SPContext.Current, serverOrSiteRelativeUrl);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string ResolveUrl(SPContext ctx, string serverOrSiteRelativeUrl) {
            if (serverOrSiteRelativeUrl == null) {
                throw new ArgumentNullException("serverOrSiteRelativeUrl");
            }
            // "://" at index 1 to 7 marks an absolute address, returned unchanged even without a
            // context.
            int i = serverOrSiteRelativeUrl.IndexOf("://");
            if (i > 0 && i < 8) {
                return serverOrSiteRelativeUrl;
            }
            if (ctx == null) {
                throw new InvalidOperationException("No SharePoint context");
            }
            string url;
            // A leading slash means server-relative, resolved against the site collection's web
            // application root.
            if (serverOrSiteRelativeUrl.StartsWith("/")) {
                BRIRERELUrl parent = new BRIRERELUrl(ctx.Site.Url);
                url = Url.Combine(parent.WebApplicationUrl.ToString(), serverOrSiteRelativeUrl);
            } else if (serverOrSiteRelativeUrl.StartsWith("~sitecollection", StringComparison.OrdinalIgnoreCase)) {
                if (serverOrSiteRelativeUrl.Length > 15) {
                    url = Url.Combine(ctx.Site.Url, serverOrSiteRelativeUrl.Substring(15));
                } else {
                    url = ctx.Site.Url;
                }
            } else if (serverOrSiteRelativeUrl.StartsWith("~site", StringComparison.OrdinalIgnoreCase)) {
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
