// Stand-in for SharePoint Server 2013: the lists of a web.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint
{
    public class SPListCollection : IEnumerable
    {
        private readonly SPWeb web;
        private readonly SPBaseType? baseType;

        internal SPListCollection(SPWeb web)
        {
            this.web = web;
        }

        internal SPListCollection(SPWeb web, SPBaseType baseType)
        {
            this.web = web;
            this.baseType = baseType;
        }

        private List<ListData> Stored
        {
            get { return this.web.Data.Lists.Where(l => this.baseType == null || l.BaseType == (int)this.baseType.Value).ToList(); }
        }

        public SPWeb Web
        {
            get { return this.web; }
        }

        public int Count
        {
            get { return this.Stored.Count; }
        }

        public SPList this[int index]
        {
            get { return SPList.Create(this.web, this.Stored[index]); }
        }

        public SPList this[Guid uniqueID]
        {
            get
            {
                ListData list = this.web.Data.FindList(uniqueID);
                if (list == null)
                {
                    throw new SPException("List does not exist. The page you selected contains a list that does not exist. It may have been deleted by another user.");
                }

                return SPList.Create(this.web, list);
            }
        }

        /// <summary>The list with the title; throws when there is none.</summary>
        public SPList this[string strListName]
        {
            get
            {
                SPList list = this.TryGetList(strListName);
                if (list == null)
                {
                    throw new ArgumentException("List '" + strListName + "' does not exist at site with URL '" + this.web.Url + "'.");
                }

                return list;
            }
        }

        public SPList TryGetList(string listTitle)
        {
            ListData list = this.Stored.FirstOrDefault(l => string.Equals(l.Title, listTitle, StringComparison.OrdinalIgnoreCase));
            return list == null ? null : SPList.Create(this.web, list);
        }

        public SPList GetList(Guid uniqueID, bool fetchMetadata)
        {
            return this[uniqueID];
        }

        /// <summary>The list of the id (what is fetched with it makes no difference here).</summary>
        public SPList GetList(Guid uniqueID, bool fetchMetadata, bool bFetchPropertiesForGetItems, bool bFetchSecurityData)
        {
            return this[uniqueID];
        }

        public Guid Add(string title, string description, SPListTemplateType templateType)
        {
            bool library = Provisioning.IsLibrary((int)templateType);
            return this.Add(title, description, library ? title : "Lists/" + title, templateType);
        }

        /// <summary>
        /// Both featureId and docTemplateType are ignored in this stub. The list is built from the
        /// template type alone, and its TemplateFeatureId is not set. SharePoint uses featureId to
        /// pick the feature that holds the list definition and uses docTemplateType for the
        /// document template.
        /// </summary>
        public Guid Add(string title, string description, string url, string featureId, int templateType, string docTemplateType)
        {
            return this.Add(title, description, url, (SPListTemplateType)templateType);
        }

        /// <summary>Adds a list from the template, shown on the quick launch or not as asked.</summary>
        public Guid Add(string title, string description, string url, string featureId, int templateType, string docTemplateType, SPListTemplate.QuickLaunchOptions quickLaunchOptions)
        {
            Guid id = this.Add(title, description, url, (SPListTemplateType)templateType);
            Guid feature;
            FarmStore.Write(f =>
            {
                ListData list = this.web.Data.FindList(id);
                if (quickLaunchOptions != SPListTemplate.QuickLaunchOptions.Default)
                {
                    list.OnQuickLaunch = quickLaunchOptions == SPListTemplate.QuickLaunchOptions.On;
                }

                if (Guid.TryParse(featureId, out feature))
                {
                    list.TemplateFeatureId = feature;
                }
            });
            return id;
        }

        /// <summary>Creates a list from the template type at the URL relative to the web (its root folder).</summary>
        public Guid Add(string title, string description, string url, SPListTemplateType templateType)
        {
            string relative = (url ?? title).Trim('/');
            Guid id = Guid.Empty;
            FarmStore.Write(f =>
            {
                WebData webData = this.web.Data;
                if (webData.Lists.Any(l => string.Equals(l.Title, title, StringComparison.OrdinalIgnoreCase)))
                {
                    throw new SPException("A list, survey, discussion board, or document library with the specified title already exists in this Web site.  Please choose another title.");
                }

                if (webData.Lists.Any(l => string.Equals(l.RootFolder.Url, relative, StringComparison.OrdinalIgnoreCase)))
                {
                    relative = relative + (webData.Lists.Count + 1);
                }

                ListData list = Provisioning.CreateList(this.web.Site.Data, webData, title, description, relative, (int)templateType);
                list.AuthorId = this.web.CurrentUser.ID;
                id = list.Id;
            });
            return id;
        }

        public void Delete(Guid uniqueID)
        {
            this[uniqueID].Delete();
        }

        public IEnumerator GetEnumerator()
        {
            return this.Stored.Select(l => SPList.Create(this.web, l)).ToList().GetEnumerator();
        }
    }
}
