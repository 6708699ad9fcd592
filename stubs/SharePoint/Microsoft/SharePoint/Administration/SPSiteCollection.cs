// Stand-in for SharePoint Server 2013: the site collections of a web application (or of one content database).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint.Administration
{
    public class SPSiteCollection : IEnumerable<SPSite>
    {
        private readonly SPWebApplication application;
        private readonly Guid contentDatabaseId;

        internal SPSiteCollection(SPWebApplication application, Guid contentDatabaseId)
        {
            this.application = application;
            this.contentDatabaseId = contentDatabaseId;
        }

        private List<SiteData> Sites
        {
            get
            {
                FarmData farm = FarmStore.Data;
                return farm.Sites.Where(s => s.WebApplicationId == this.application.Id && (this.contentDatabaseId == Guid.Empty || s.ContentDatabaseId == this.contentDatabaseId)).OrderBy(s => s.ServerRelativeUrl, StringComparer.OrdinalIgnoreCase).ToList();
            }
        }

        public int Count
        {
            get { return this.Sites.Count; }
        }

        public SPSite this[int index]
        {
            get { return new SPSite(this.Sites[index].Id); }
        }

        /// <summary>The site collection at the URL (server-relative or absolute).</summary>
        public SPSite this[string strSiteName]
        {
            get
            {
                string url = Urls.ServerRelative(strSiteName);
                SiteData site = this.Sites.FirstOrDefault(s => string.Equals(s.ServerRelativeUrl, url, StringComparison.OrdinalIgnoreCase));
                if (site == null)
                {
                    throw new ArgumentException("The site collection " + strSiteName + " does not exist in the web application.");
                }

                return new SPSite(site.Id);
            }
        }

        public SPSite this[Guid id]
        {
            get { return new SPSite(this.Sites.First(s => s.Id == id).Id); }
        }

        public SPSite Add(string siteUrl, string ownerLogin, string ownerEmail)
        {
            // This stub fills in LCID 1033 and the template STS#0; SharePoint's three-argument Add
            // applies no template, so one is picked when the site is first opened.
            return this.Add(siteUrl, null, null, 1033, "STS#0", ownerLogin, null, ownerEmail);
        }

        public SPSite Add(string siteUrl, string title, string description, uint nLCID, string webTemplate, string ownerLogin, string ownerName, string ownerEmail, string secondaryContactLogin, string secondaryContactName, string secondaryContactEmail)
        {
            SPSite site = this.Add(siteUrl, title, description, nLCID, webTemplate, ownerLogin, ownerName, ownerEmail);
            if (!string.IsNullOrEmpty(secondaryContactLogin))
            {
                FarmStore.Write(f =>
                {
                    UserData contact = site.Data.FindUser(secondaryContactLogin) ?? Provisioning.AddUser(site.Data, secondaryContactLogin, secondaryContactName, secondaryContactEmail, true);
                    contact.IsSiteAdmin = true;
                });
            }

            return site;
        }

        /// <summary>Creates a site collection at the URL (server-relative or absolute) from a template like "STS#0".</summary>
        public SPSite Add(string siteUrl, string title, string description, uint nLCID, string webTemplate, string ownerLogin, string ownerName, string ownerEmail)
        {
            string url = Urls.ServerRelative(siteUrl);
            // For a whole web application this stub takes the first content database; SharePoint
            // chooses among the databases by how full they are.
            SPContentDatabase database = this.contentDatabaseId == Guid.Empty ? this.application.ContentDatabases.FirstOrDefault() : this.application.ContentDatabases[this.contentDatabaseId];
            if (database == null)
            {
                throw new SPException("The web application " + this.application.Name + " has no content database.");
            }

            Guid id = Guid.Empty;
            FarmStore.Write(farm =>
            {
                if (farm.Sites.Any(s => s.WebApplicationId == this.application.Id && string.Equals(s.ServerRelativeUrl, url, StringComparison.OrdinalIgnoreCase)))
                {
                    throw new SPException("Another site already exists at " + url + ". Delete this site before attempting to create a new site with the same URL.");
                }

                SiteData site = Provisioning.CreateSite(this.application.Id, database.Id, url, title ?? string.Empty, description, nLCID, webTemplate, ownerLogin, ownerName, ownerEmail);
                farm.Sites.Add(site);
                id = site.Id;
            });
            return new SPSite(id);
        }

        public void Delete(string strSiteUrl)
        {
            using (SPSite site = this[strSiteUrl])
            {
                site.Delete();
            }
        }

        public IEnumerator<SPSite> GetEnumerator()
        {
            return this.Sites.Select(s => new SPSite(s.Id)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
