// Stand-in for SharePoint Server 2013: a theme (.thmx) of the site collection's theme gallery.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint.Utilities
{
    /// <summary>
    /// A theme file: the managed themes are the .thmx files of the root web's "_catalogs/theme"
    /// gallery; a web's theme is the URL stored when a theme was applied to it.
    /// </summary>
    public sealed class ThmxTheme : IDisposable
    {
        private readonly string url;

        private ThmxTheme(string url)
        {
            this.url = url;
        }

        public string Name
        {
            get { return Path.GetFileNameWithoutExtension(this.url); }
        }

        public string ServerRelativeUrl
        {
            get { return this.url; }
        }

        /// <summary>The server-relative URL of the theme applied to the web, or null.</summary>
        public static string GetThemeUrlForWeb(SPWeb web)
        {
            return web.Data.ThemeUrl;
        }

        public static ThmxTheme Open(SPSite site, string themeUrl)
        {
            SPFile file = site.RootWeb.GetFile(themeUrl);
            if (!file.Exists)
            {
                throw new FileNotFoundException("The theme " + themeUrl + " does not exist.");
            }

            return new ThmxTheme(file.ServerRelativeUrl);
        }

        public static ThmxTheme[] GetManagedThemes(SPSite site)
        {
            var themes = new List<ThmxTheme>();
            SPFolder gallery = site.RootWeb.GetFolder("_catalogs/theme");
            if (gallery.Exists)
            {
                Collect(gallery, themes);
            }

            return themes.ToArray();
        }

        /// <summary>Makes this the web's theme.</summary>
        public void ApplyTo(SPWeb web, bool shareGenerated)
        {
            FarmStore.Write(f => web.Data.ThemeUrl = this.url);
        }

        public void Dispose()
        {
        }

        private static void Collect(SPFolder folder, List<ThmxTheme> themes)
        {
            foreach (SPFile file in folder.Files)
            {
                if (file.Name.EndsWith(".thmx", StringComparison.OrdinalIgnoreCase))
                {
                    themes.Add(new ThmxTheme(file.ServerRelativeUrl));
                }
            }

            foreach (SPFolder sub in folder.SubFolders)
            {
                Collect(sub, themes);
            }
        }
    }
}
