/*
 * Extension queries on a SharePoint web application: whether a given feature turns up in it, and a
 * site URL under its wildcard managed path.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using AldaTec.Extensions;

namespace AldaTec.Platform.Extensions {
    public static class SPWebApplicationExtensions {
        public static bool HasFeatures(this SPWebApplication webApp, Guid featureId) {
            try {
                // Returns true on the first result after disposing its parent if that is
                // disposable. No results, or an ArgumentOutOfRangeException, give false.
                foreach (SPFeature site in webApp.QueryFeatures(featureId)) {
                    IDisposable parent = site.Parent as IDisposable;
                    if (parent != null) parent.Dispose();
                    return true;
                }
            } catch (ArgumentOutOfRangeException) {
                return false;
            }

            return false;
        }

        public static Uri GetDefaultSiteUrl(this SPWebApplication webApp, string urlName, SPUrlZone zone = SPUrlZone.Default) {
            string webApplicationPrefix = null;
            // Keeps the last wildcard-inclusion prefix but stops early at sites in any case, so
            // personal then sites yields sites.
            foreach (SPPrefix prefix in webApp.Prefixes) {
                if (prefix.PrefixType == SPPrefixType.WildcardInclusion) {
                    webApplicationPrefix = prefix.Name;
                    if ("sites".Equals(prefix.Name, StringComparison.OrdinalIgnoreCase)) break;
                }
            }

            // No wildcard prefix gives null. Otherwise the prefix and then urlName follow the
            // zone's response URI.
            return webApplicationPrefix != null ? webApp.GetResponseUri(zone).Append(webApplicationPrefix).Append(urlName) : null;
        }
    }
}
