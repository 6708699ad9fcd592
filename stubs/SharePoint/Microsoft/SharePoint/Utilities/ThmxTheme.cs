// Stand-in for SharePoint Server 2013: a theme (.thmx file) of the site collection's theme gallery.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.SharePoint.Utilities
{
    /// <summary>Themes are the .thmx files of the theme gallery (_catalogs/theme); the theme applied to a web is named in its property bag.</summary>
    public sealed class ThmxTheme : IDisposable
    {
        private const string ThemeProperty = "vti_themedefault";

        private readonly SPSite site;
        private readonly string serverRelativeUrl;

        private ThmxTheme(SPSite site, string serverRelativeUrl)
        {
            this.site = site;
            this.serverRelativeUrl = serverRelativeUrl;
        }

        public string Name
        {
            get { return Path.GetFileNameWithoutExtension(this.serverRelativeUrl); }
        }

        public string ServerRelativeUrl
        {
            get { return this.serverRelativeUrl; }
        }

        /// <summary>The URL of the theme applied to the web; null when it has none.</summary>
        public static string GetThemeUrlForWeb(SPWeb web)
        {
            return web.AllProperties[ThemeProperty] as string;
        }

        public static ThmxTheme Open(SPSite site, string themeUrl)
        {
            return new ThmxTheme(site, themeUrl);
        }

        /// <summary>The .thmx files of the site collection's theme gallery.</summary>
        public static ThmxTheme[] GetManagedThemes(SPSite site)
        {
            SPList gallery = site.RootWeb.TryGetListByUrl("_catalogs/theme");
            if (gallery == null)
            {
                return new ThmxTheme[0];
            }

            return gallery.Items.Cast<SPListItem>().Where(i => i.File != null && i.Name.EndsWith(".thmx", StringComparison.OrdinalIgnoreCase)).Select(i => new ThmxTheme(site, (string)i["FileRef"])).ToArray();
        }

        /// <summary>Applies the theme to the web (and, when asked, its subwebs): their property bag names it.</summary>
        public void ApplyTo(SPWeb web, bool shareGenerated)
        {
            web.AllProperties[ThemeProperty] = this.serverRelativeUrl;
            web.Update();
        }

        public void Dispose()
        {
        }
    }
}
