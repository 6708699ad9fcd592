// Stand-in for SharePoint Server 2013: the subwebs of a web, or all webs of a site collection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint
{
    public class SPWebCollection : IEnumerable
    {
        private readonly SPSite site;
        private readonly SPWeb parent;
        private readonly Func<List<Guid>> ids;

        internal SPWebCollection(SPSite site, Func<List<Guid>> ids)
        {
            this.site = site;
            this.ids = ids;
        }

        internal SPWebCollection(SPWeb parent, Func<List<Guid>> ids)
            : this(parent.Site, ids)
        {
            this.parent = parent;
        }

        public int Count
        {
            get { return this.ids().Count; }
        }

        public SPWeb this[int index]
        {
            get { return new SPWeb(this.site, this.ids()[index]); }
        }

        public SPWeb this[Guid id]
        {
            get { return this.site.OpenWeb(id); }
        }

        /// <summary>The web with the URL (relative to the parent web, or to the site collection for AllWebs).</summary>
        public SPWeb this[string name]
        {
            get
            {
                string url = Urls.Combine(this.parent != null ? this.parent.ServerRelativeUrl : this.site.ServerRelativeUrl, name);
                return this.site.OpenWeb(url, true);
            }
        }

        public SPWeb Add(string strWebUrl)
        {
            return this.Add(strWebUrl, Urls.Leaf(strWebUrl), string.Empty, this.parent == null ? 1033 : this.parent.Language, "STS#1", false, false);
        }

        /// <summary>Creates a subweb of the parent web from a template like "STS#0".</summary>
        public SPWeb Add(string strWebUrl, string strTitle, string strDescription, uint nLCID, string strWebTemplate, bool useUniquePermissions, bool bConvertIfThere)
        {
            SPWeb parentWeb = this.parent ?? this.site.RootWeb;
            string url = strWebUrl.StartsWith("/", StringComparison.Ordinal) ? Urls.ServerRelative(strWebUrl) : Urls.Combine(parentWeb.ServerRelativeUrl, strWebUrl);
            Guid id = Guid.Empty;
            FarmStore.Write(f =>
            {
                SiteData siteData = this.site.Data;
                // bConvertIfThere is ignored in this stub, and only existing webs are checked for
                // the URL; in SharePoint, true turns an existing folder of that name into the new
                // site.
                if (siteData.Webs.Any(w => string.Equals(w.ServerRelativeUrl, url, StringComparison.OrdinalIgnoreCase)))
                {
                    throw new SPException("The Web site address \"" + url + "\" is already in use.");
                }

                WebData parentData = siteData.Webs.Where(w => Urls.IsUnder(url, w.ServerRelativeUrl) && w.ServerRelativeUrl != url).OrderByDescending(w => w.ServerRelativeUrl.Length).First();
                WebData web = Provisioning.CreateWeb(siteData, parentData, url, strTitle, strDescription, nLCID, strWebTemplate);
                web.AuthorId = (siteData.FindUser(this.site.LoginName) ?? Provisioning.AddUser(siteData, this.site.LoginName, null, null, false)).Id;
                if (useUniquePermissions)
                {
                    web.HasUniqueRoleAssignments = true;
                    web.RoleAssignments.Add(new RoleAssignmentData { PrincipalId = web.AuthorId, RoleDefinitionIds = { 1073741829 } });
                }

                id = web.Id;
            });
            return new SPWeb(this.site, id);
        }

        public void Delete(string strWebUrl)
        {
            this[strWebUrl].Delete();
        }

        public IEnumerator GetEnumerator()
        {
            return this.ids().Select(id => new SPWeb(this.site, id)).ToList().GetEnumerator();
        }
    }
}
