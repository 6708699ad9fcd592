// Stand-in for SharePoint Server 2013: a handle on a web (site) of a site collection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint
{
    /// <summary>A web: lists, folders and files, users and permissions, property bag.</summary>
    public class SPWeb : SPSecurableObject, IDisposable
    {
        private readonly SPSite site;
        private readonly Guid id;
        private readonly string missingUrl;
        private readonly PendingChanges pending = new PendingChanges();
        private WebData data;
        private int generation;

        internal SPWeb(SPSite site, Guid id)
        {
            this.site = site;
            this.id = id;
        }

        /// <summary>A handle on a web that does not exist (its use throws FileNotFoundException).</summary>
        internal SPWeb(SPSite site, string missingUrl)
        {
            this.site = site;
            this.missingUrl = missingUrl;
        }

        internal WebData Data
        {
            get
            {
                if (this.data == null || this.generation != FarmStore.Generation)
                {
                    WebData found = this.missingUrl == null ? this.site.Data.FindWeb(this.id) : null;
                    if (found == null)
                    {
                        throw new FileNotFoundException("The web " + (this.missingUrl ?? this.id.ToString()) + " does not exist.");
                    }

                    this.data = found;
                    this.generation = FarmStore.Generation;
                }

                return this.data;
            }
        }

        public Guid ID
        {
            get { return this.id; }
        }

        public bool Exists
        {
            get { return this.missingUrl == null && this.site.Data.FindWeb(this.id) != null; }
        }

        public SPSite Site
        {
            get { return this.site; }
        }

        public string Title
        {
            get { return this.Data.Title; }
            set { this.pending.Set(() => this.Data.Title = value); }
        }

        public string Description
        {
            get { return this.Data.Description ?? string.Empty; }
            set { this.pending.Set(() => this.Data.Description = value); }
        }

        public string ServerRelativeUrl
        {
            get { return this.missingUrl ?? this.Data.ServerRelativeUrl; }
        }

        public string Url
        {
            get { return this.site.MakeFullUrl(this.ServerRelativeUrl); }
        }

        public string Name
        {
            get { return Urls.Leaf(this.ServerRelativeUrl); }
        }

        public bool IsRootWeb
        {
            get { return this.Data.ParentWebId == Guid.Empty; }
        }

        public SPWeb ParentWeb
        {
            get { return this.IsRootWeb ? null : new SPWeb(this.site, this.Data.ParentWebId); }
        }

        public string WebTemplate
        {
            get { return this.Data.Template; }
        }

        /// <summary>The web's template with its configuration ("STS#0").</summary>
        public string Template
        {
            get { return this.Data.Template + "#" + this.Data.Configuration; }
        }

        public short Configuration
        {
            get { return this.Data.Configuration; }
        }

        public uint Language
        {
            get { return this.Data.Language; }
        }

        public System.Globalization.CultureInfo Locale
        {
            get { return new System.Globalization.CultureInfo((int)(this.Data.LocaleId != 0 ? this.Data.LocaleId : this.Data.Language)); }
            set { this.pending.Set(() => this.Data.LocaleId = (uint)value.LCID); }
        }

        public SPRegionalSettings RegionalSettings
        {
            get { return new SPRegionalSettings(this); }
        }

        public DateTime Created
        {
            get { return this.Data.Created; }
        }

        public SPUser Author
        {
            get { return this.Data.AuthorId == 0 ? null : new SPUser(this, this.Data.AuthorId); }
        }

        /// <summary>
        /// Checks the form digest of the current request (header X-RequestDigest, else the form field
        /// __REQUESTDIGEST; of a WCF operation's request, the header), as SharePoint does before a change: the digest has SharePoint's form
        /// "0x&lt;hex&gt;,&lt;time&gt;" and is at most 30 minutes old; otherwise the request is refused.
        /// Outside a request there is nothing to check.
        /// </summary>
        public bool ValidateFormDigest()
        {
            System.Web.HttpContext http = System.Web.HttpContext.Current;
            string digest;
            if (http != null)
            {
                digest = http.Request.Headers["X-RequestDigest"];
                if (digest == null && http.Request.ContentType.StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase))
                {
                    digest = http.Request.Form["__REQUESTDIGEST"];
                }
            }
            else if (!OperationRequestDigest(out digest))
            {
                return true;
            }

            // Only the digest's form and age are checked here, so any hex value with a recent time
            // passes. SharePoint also verifies that the server issued the digest.
            int comma = digest == null ? -1 : digest.IndexOf(',');
            DateTime issued;
            if (comma > 2 && digest.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                && digest.Substring(2, comma - 2).All(Uri.IsHexDigit)
                && DateTime.TryParse(digest.Substring(comma + 1), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal, out issued)
                && DateTime.UtcNow - issued < TimeSpan.FromMinutes(30))
            {
                return true;
            }

            throw new SPException("The security validation for this page is invalid. Click Back in your Web browser, refresh the page, and try your operation again.");
        }

        /// <summary>The digest header of the HTTP request of the current WCF operation; false outside one.</summary>
        private static bool OperationRequestDigest(out string digest)
        {
            digest = null;
            System.ServiceModel.OperationContext operation = System.ServiceModel.OperationContext.Current;
            object property;
            if (operation == null || !operation.IncomingMessageProperties.TryGetValue(System.ServiceModel.Channels.HttpRequestMessageProperty.Name, out property))
            {
                return false;
            }

            digest = ((System.ServiceModel.Channels.HttpRequestMessageProperty)property).Headers["X-RequestDigest"];
            return true;
        }

        public bool NoCrawl
        {
            get { return this.Data.Properties["vti_nocrawl"] as string == "true"; }
            set { this.pending.Set(() => this.Data.Properties["vti_nocrawl"] = value ? "true" : "false"); }
        }

        /// <summary>The web's property bag (all properties, as stored).</summary>
        public Hashtable AllProperties
        {
            get { return this.Data.Properties; }
        }

        public SPPropertyBag Properties
        {
            get { return new SPPropertyBag(this.Data.Properties, () => this.Update()); }
        }

        public SPWebCollection Webs
        {
            get { return new SPWebCollection(this, () => this.site.Data.Webs.Where(w => w.ParentWebId == this.id).Select(w => w.Id).ToList()); }
        }

        public SPListCollection Lists
        {
            get { return new SPListCollection(this); }
        }

        public SPFolder RootFolder
        {
            get { return new SPFolder(this, string.Empty); }
        }

        public SPFolderCollection Folders
        {
            get { return this.RootFolder.SubFolders; }
        }

        public SPFileCollection Files
        {
            get { return this.RootFolder.Files; }
        }

        public SPFieldCollection Fields
        {
            get { return new SPFieldCollection(this, null); }
        }

        public SPFieldCollection AvailableFields
        {
            get { return new SPFieldCollection(this, null, true); }
        }

        public SPContentTypeCollection ContentTypes
        {
            get { return new SPContentTypeCollection(this, null); }
        }

        public SPContentTypeCollection AvailableContentTypes
        {
            get { return new SPContentTypeCollection(this, null, true); }
        }

        public SPFeatureCollection Features
        {
            get { return new SPFeatureCollection(this, () => this.Data.Features, edit => FarmStore.Write(f => edit(this.Data.Features))); }
        }

        public SPRecycleBinItemCollection RecycleBin
        {
            get { return new SPRecycleBinItemCollection(this.site, this); }
        }

        public enum WebAnonymousState
        {
            Disabled = 0,
            Enabled = 1,
            On = 2
        }

        public WebAnonymousState AnonymousState
        {
            get { return (WebAnonymousState)this.Data.AnonymousState; }
            set { this.pending.Set(() => this.Data.AnonymousState = (int)value); }
        }

        public string MasterUrl
        {
            get { return this.Data.MasterUrl ?? Urls.Combine(this.site.ServerRelativeUrl, "_catalogs/masterpage/seattle.master"); }
            set { this.pending.Set(() => this.Data.MasterUrl = value); }
        }

        public string CustomMasterUrl
        {
            get { return this.Data.CustomMasterUrl ?? this.MasterUrl; }
            set { this.pending.Set(() => this.Data.CustomMasterUrl = value); }
        }

        public string Theme
        {
            get { return this.Data.Theme ?? string.Empty; }
        }

        /// <summary>The user interface version of the web (SharePoint 2013: 15).</summary>
        public int UIVersion
        {
            // This stub always returns 15. In SharePoint the property can be set, and a web kept
            // in 2010 mode reports 14.
            get { return 15; }
        }

        public bool HasUniqueRoleDefinitions
        {
            get { return this.IsRootWeb; }
        }

        internal void SetPending(Action change)
        {
            this.pending.Set(change);
        }

        public Navigation.SPNavigation Navigation
        {
            get { return new Navigation.SPNavigation(this); }
        }

        public SPAudit Audit
        {
            get { return new SPAudit(this.site, this.id.ToString(), SPAuditItemType.Web, this.ServerRelativeUrl); }
        }

        public SPUser CurrentUser
        {
            get { return this.EnsureUser(this.site.LoginName); }
        }

        /// <summary>Every user of the site collection.</summary>
        public SPUserCollection SiteUsers
        {
            get { return new SPUserCollection(this, () => this.site.Data.Users.Select(u => u.Id).ToList()); }
        }

        /// <summary>The users that were given rights on the web explicitly.</summary>
        public SPUserCollection Users
        {
            get { return new SPUserCollection(this, () => this.Data.UserIds.ToList(), null, true); }
        }

        /// <summary>The users who are members of the web or have browsed to it.</summary>
        public SPUserCollection AllUsers
        {
            // Here this is every user of the site collection. In SharePoint, AllUsers holds only
            // the web's members, users given access through groups, and users who have browsed to
            // the web.
            get { return this.SiteUsers; }
        }

        public SPGroupCollection SiteGroups
        {
            get { return new SPGroupCollection(this, () => this.site.Data.Groups.Select(g => g.Id).ToList()); }
        }

        /// <summary>The groups that have role assignments on the web.</summary>
        public SPGroupCollection Groups
        {
            get { return new SPGroupCollection(this, () => this.RoleAssignmentData.Select(a => a.PrincipalId).Where(p => this.site.Data.FindGroup(p) != null).ToList()); }
        }

        /// <summary>
        /// Makes sure the web has its owners, members and visitors groups (named after the seed when
        /// they are made here) and that the given users are owners.
        /// </summary>
        public void CreateDefaultAssociatedGroups(string userLogin, string userLogin2, string groupNameSeed)
        {
            FarmStore.Write(farm =>
            {
                SiteData site = this.Site.Data;
                WebData web = this.Data;
                if (web.AssociatedOwnerGroupId == 0)
                {
                    string seed = string.IsNullOrEmpty(groupNameSeed) ? web.Title : groupNameSeed;
                    GroupData owners = Provisioning.AddGroup(site, seed + " Owners", 0, null);
                    GroupData members = Provisioning.AddGroup(site, seed + " Members", owners.Id, null);
                    GroupData visitors = Provisioning.AddGroup(site, seed + " Visitors", owners.Id, null);
                    web.RoleAssignments.Add(new RoleAssignmentData { PrincipalId = owners.Id, RoleDefinitionIds = { 1073741829 } });
                    web.RoleAssignments.Add(new RoleAssignmentData { PrincipalId = members.Id, RoleDefinitionIds = { 1073741830 } });
                    web.RoleAssignments.Add(new RoleAssignmentData { PrincipalId = visitors.Id, RoleDefinitionIds = { 1073741826 } });
                    web.AssociatedOwnerGroupId = owners.Id;
                    web.AssociatedMemberGroupId = members.Id;
                    web.AssociatedVisitorGroupId = visitors.Id;
                }

                GroupData ownerGroup = site.Groups.Find(g => g.Id == web.AssociatedOwnerGroupId);
                foreach (string login in new[] { userLogin, userLogin2 })
                {
                    if (string.IsNullOrEmpty(login) || ownerGroup == null)
                    {
                        continue;
                    }

                    UserData user = site.FindUser(login) ?? Provisioning.AddUser(site, login, null, null, false);
                    if (!ownerGroup.MemberIds.Contains(user.Id))
                    {
                        ownerGroup.MemberIds.Add(user.Id);
                    }
                }
            });
        }

        public SPGroup AssociatedOwnerGroup
        {
            get { return this.Data.AssociatedOwnerGroupId == 0 ? null : new SPGroup(this, this.Data.AssociatedOwnerGroupId); }
            set { this.pending.Set(() => this.Data.AssociatedOwnerGroupId = value == null ? 0 : value.ID); }
        }

        public SPGroup AssociatedMemberGroup
        {
            get { return this.Data.AssociatedMemberGroupId == 0 ? null : new SPGroup(this, this.Data.AssociatedMemberGroupId); }
            set { this.pending.Set(() => this.Data.AssociatedMemberGroupId = value == null ? 0 : value.ID); }
        }

        public SPGroup AssociatedVisitorGroup
        {
            get { return this.Data.AssociatedVisitorGroupId == 0 ? null : new SPGroup(this, this.Data.AssociatedVisitorGroupId); }
            set { this.pending.Set(() => this.Data.AssociatedVisitorGroupId = value == null ? 0 : value.ID); }
        }

        public SPRoleDefinitionCollection RoleDefinitions
        {
            get { return new SPRoleDefinitionCollection(this); }
        }

        public override string ToString()
        {
            return this.Url;
        }

        /// <summary>The user with the login, added to the site collection's users when it is not there yet.</summary>
        public SPUser EnsureUser(string logonName)
        {
            if (string.IsNullOrEmpty(logonName))
            {
                throw new ArgumentNullException("logonName");
            }

            UserData user = this.site.Data.FindUser(logonName);
            if (user == null)
            {
                // Any login is added here without a check. SharePoint resolves the login against
                // its authentication provider and throws an SPException when it cannot.
                FarmStore.Write(f =>
                {
                    user = this.site.Data.FindUser(logonName) ?? Provisioning.AddUser(this.site.Data, logonName, null, string.Empty, false);
                });
            }

            return new SPUser(this, user.Id);
        }

        /// <summary>The lists of the web with the base type.</summary>
        public SPListCollection GetListsOfType(SPBaseType baseType)
        {
            return new SPListCollection(this, baseType);
        }

        /// <summary>The subwebs the current user may open.</summary>
        public SPWebCollection GetSubwebsForCurrentUser()
        {
            return new SPWebCollection(this, () => this.site.Data.Webs.Where(w => w.ParentWebId == this.id).Select(w => w.Id).Where(id => new SPWeb(this.site, id).DoesUserHavePermissions(SPBasePermissions.Open)).ToList());
        }

        /// <summary>The text of a file of the web (UTF-8).</summary>
        public string GetFileAsString(string strUrl)
        {
            SPFile file = this.GetFile(strUrl);
            using (StreamReader reader = new StreamReader(new MemoryStream(file.OpenBinary()), System.Text.Encoding.UTF8, true))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>Runs a CAML batch (see StandIn.Batch): the result XML has one Result per Method.</summary>
        public string ProcessBatchData(string strBatchData)
        {
            return Batch.Process(this, strBatchData);
        }

        /// <summary>The Web Part manager of a former version of a page (SharePoint's internal member the solution reaches by reflection).</summary>
        internal Microsoft.SharePoint.WebPartPages.SPLimitedWebPartManager GetLimitedWebPartManagerInternal(Uri pageUrl, int versionId, Microsoft.SharePoint.WebPartPages.PageView view, bool forRender, bool includeHidden)
        {
            SPFile file = this.GetFile(pageUrl.AbsolutePath);
            if (!file.Exists)
            {
                throw new FileNotFoundException("The page " + pageUrl + " does not exist.");
            }

            return new Microsoft.SharePoint.WebPartPages.SPLimitedWebPartManager(file, versionId);
        }

        public SPList GetList(string strUrl)
        {
            SPList list = this.TryGetListByUrl(strUrl);
            if (list == null)
            {
                throw new FileNotFoundException("The list " + strUrl + " does not exist.");
            }

            return list;
        }

        public SPFolder GetFolder(string strUrl)
        {
            return new SPFolder(this, this.WebRelative(strUrl));
        }

        public SPFolder GetFolder(Guid uniqueId)
        {
            Locator.Found found = Locator.FindByUniqueId(this, uniqueId);
            return new SPFolder(this, found == null || found.Folder == null ? "\u0000" + uniqueId : found.WebRelativeUrl);
        }

        public SPFile GetFile(string strUrl)
        {
            return new SPFile(this, this.WebRelative(strUrl));
        }

        public SPFile GetFile(Guid uniqueId)
        {
            Locator.Found found = Locator.FindByUniqueId(this, uniqueId);
            if (found == null || found.File == null)
            {
                throw new FileNotFoundException("The file " + uniqueId + " does not exist.");
            }

            return new SPFile(this, found.WebRelativeUrl);
        }

        /// <summary>The file, folder or list item at the URL; an SPFolder, an SPFile, or null.</summary>
        public object GetFileOrFolderObject(string strUrl)
        {
            string relative = this.WebRelative(strUrl);
            Locator.Found found = Locator.Find(this, relative);
            if (found == null)
            {
                throw new FileNotFoundException("The file or folder " + strUrl + " does not exist.");
            }

            if (found.File != null)
            {
                return new SPFile(this, relative);
            }

            return new SPFolder(this, relative);
        }

        public SPListItem GetListItem(string strUrl)
        {
            Locator.Found found = Locator.Find(this, this.WebRelative(strUrl));
            if (found == null || found.Item == null)
            {
                throw new FileNotFoundException("The list item " + strUrl + " does not exist.");
            }

            return new SPList(this, found.List.Id).GetItemById(found.Item.Id);
        }

        public void Update()
        {
            FarmStore.Write(f =>
            {
                this.pending.Commit();
                this.Data.LastItemModifiedDate = DateTime.UtcNow;
            });
        }

        /// <summary>Deletes the web (it must have no subwebs).</summary>
        public void Delete()
        {
            FarmStore.Write(f =>
            {
                if (this.site.Data.Webs.Any(w => w.ParentWebId == this.id))
                {
                    throw new SPException("Error deleting Web site \"" + this.ServerRelativeUrl + "\". You can't delete a site that has subsites.");
                }

                this.site.Data.Webs.Remove(this.Data);
            });
        }

        public void Recycle()
        {
            // This stub deletes the web outright. SharePoint moves it to the site collection's
            // recycle bin, from which it can be restored.
            this.Delete();
        }

        /// <summary>
        /// This does nothing in the stub. In SharePoint, Dispose releases the web's unmanaged
        /// resources.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// This is likewise empty in the stub. In SharePoint, Close releases the same resources as
        /// Dispose.
        /// </summary>
        public void Close()
        {
        }

        /// <summary>A URL (absolute, server-relative or relative to this web) made relative to this web.</summary>
        internal string WebRelative(string url)
        {
            if (url == null)
            {
                return string.Empty;
            }

            Uri absolute;
            bool isAbsolute = Uri.TryCreate(url, UriKind.Absolute, out absolute) && (absolute.Scheme == Uri.UriSchemeHttp || absolute.Scheme == Uri.UriSchemeHttps);
            if (!isAbsolute && !url.StartsWith("/", StringComparison.Ordinal))
            {
                return url.Replace('\\', '/').Trim('/');
            }

            string serverRelative = Urls.ServerRelative(url);
            if (Urls.IsUnder(serverRelative, this.ServerRelativeUrl))
            {
                return Urls.Below(serverRelative, this.ServerRelativeUrl);
            }

            throw new ArgumentException("The URL " + url + " is not in the web " + this.Url + ".");
        }

        internal SPList TryGetListByUrl(string url)
        {
            string relative;
            try
            {
                // A URL taken from a Uri's path comes escaped ("Shared%20Documents"); SharePoint finds the list either way.
                relative = this.WebRelative(url != null && url.Contains("%") ? Uri.UnescapeDataString(url) : url);
            }
            catch (ArgumentException)
            {
                return null;
            }

            ListData list = Locator.ListFor(this.Data, relative);
            return list == null ? null : new SPList(this, list.Id);
        }

        internal override List<RoleAssignmentData> RoleAssignmentData
        {
            get
            {
                WebData web = this.Data;
                while (!web.HasUniqueRoleAssignments && web.ParentWebId != Guid.Empty)
                {
                    web = this.site.Data.FindWeb(web.ParentWebId);
                }

                return web.RoleAssignments;
            }
        }

        internal override SPWeb SecurableWeb
        {
            get { return this; }
        }

        internal override bool UniqueAssignments
        {
            get { return this.Data.HasUniqueRoleAssignments || this.IsRootWeb; }
            set { this.Data.HasUniqueRoleAssignments = value; }
        }

        internal override List<RoleAssignmentData> OwnAssignments
        {
            get { return this.Data.RoleAssignments; }
        }

        internal override List<RoleAssignmentData> InheritedAssignments
        {
            get { return this.IsRootWeb ? this.Data.RoleAssignments : this.ParentWeb.RoleAssignmentData; }
        }
    }
}
