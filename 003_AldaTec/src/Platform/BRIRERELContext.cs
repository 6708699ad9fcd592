using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace AldaTec.Platform
{
    /// <summary>
    /// Enables to wrap up a set of SharePoint objects that are frequently used to perform specific DMS tasks.
    /// This object is similar to the SharePoint context object, but also
    /// - handles object disposal
    /// - provides programmatic access even when the request doesn't execute inside the SharePoint execution context
    /// </summary>
    public class BRIRERELContext : IDisposable
    {
        #region Fields
        private readonly SPFarm farm;
        private readonly SPWebApplication webApplication;
        private readonly SPSite site;
        private readonly SPWeb web;
        private readonly SPList list;
        private readonly SPFolder folder;
        private readonly SPUser user;

        private IDictionary<string, SPBasePermissions> permissionsCache;
        private IList<SPContentTypeId> folderContentTypes;
        private SPFolder documentSetFolder;
        private bool documentSetResolved;
        private bool disposed;
        #endregion

        #region Construction
        /// <summary>
        /// Initializes a new instance of the <see cref="BRIRERELContext"/> class.
        /// </summary>
        /// <param name="url">Identifies the site collection/site as well an optional document in context.</param>
        [SuppressMessage("SPCAF.Rules.MemoryDisposalGroup", "SPC110201:DisposeCreatedSPSiteObject", Justification = "By design for performance reasons - SPSite object disposed in object Dispose method invoked later by the caller")]
        [SuppressMessage("SPCAF.Rules.MemoryDisposalGroup", "SPC110203:DisposeSPWebCreatedByOpenWeb", Justification = "By design for performance reasons - SPWeb object disposed in object Dispose method invoked later by the caller")]
        public BRIRERELContext(Common.Url url)
        {
            // This object opens the site and web here and owns them; the caller must call Dispose
            // to release them.
            this.site = new SPSite(url.ToString());
            this.web = this.site.OpenWeb();
            // OpenWeb picks the site that best matches the URL, so a longer URL means it points at
            // a folder or document below that site. Otherwise folder and list stay null.
            if (url.AbsoluteUri.Length > this.web.Url.Length)
            {
                folder = web.GetFolder(url.CanonicalPath);
                // GetFolder can return a folder that does not exist. The list is resolved only for
                // an existing folder that belongs to a list, so List may be null even when Folder
                // is not.
                if (this.folder.Exists && this.folder.ParentListId != Guid.Empty)
                    list = this.web.Lists.GetList(this.folder.ParentListId, true);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BRIRERELContext"/> class.
        /// </summary>
        /// <param name="context">The SharePoint context object to base the new object on</param>
        public BRIRERELContext(Microsoft.SharePoint.SPContext context)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            // This overload never sets farm, web application, folder or user. DocumentSet
            // therefore returns null, and permissions are read from the list or the web.
            this.farm = null;
            this.webApplication = null;
            this.site = context.Site;
            this.web = context.Web;
            this.list = context.List;
            this.folder = null;
            this.user = null;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BRIRERELContext"/> class.
        /// At least one input parameter must specify SPFarm, SPWebApplication, SPSite, or SPWeb.
        /// Any remaining input parameters are derived from the specified objects if present.
        /// </summary>
        /// <param name="farm">The SharePoint farm</param>
        /// <param name="application">The SharePoint Web application</param>
        /// <param name="site">The SharePoint site collection</param>
        /// <param name="web">The SharePoint site</param>
        /// <param name="list">The SharePoint list containing the document or folder</param>
        /// <param name="folder">The SharePoint folder object</param>
        /// <param name="user">The SharePoint user context object</param>
        public BRIRERELContext(SPFarm farm = null,
            SPWebApplication application = null,
            SPSite site = null,
            SPWeb web = null,
            SPList list = null,
            SPFolder folder = null,
            SPUser user = null)
        {
            this.farm = farm;
            this.site = site;
            this.web = web;
            this.list = list;
            this.folder = folder;
            this.user = user;

            // derive remaining inputs as needed if possible
            if (this.site == null && this.web != null)
                this.site = this.web.Site;


            // webApplication has not been assigned yet, so this test depends only on site. When a
            // site or web is given, its web application wins and the application argument is
            // ignored.
            if (this.webApplication == null && this.site != null)
                this.webApplication = this.site.WebApplication;
            else
            {
                this.webApplication = application;
            }

            // A farm passed in is kept; otherwise it comes from the web application, when one is
            // known.
            if (this.farm == null && this.webApplication != null)
                this.farm = this.webApplication.Farm;
        }
        #endregion

        #region Custom Properties

        /// <summary>
        /// Gets the SharePoint farm object
        /// </summary>
        public SPFarm Farm
        {
            get { return farm; }
        }

        /// <summary>
        /// Gets the SharePoint Web application object
        /// </summary>
        public SPWebApplication WebApplication
        {
            get { return webApplication; }
        }

        /// <summary>
        /// Gets the SharePoint site collection object
        /// </summary>
        public SPSite Site
        {
            get { return site; }
        }

        /// <summary>
        /// Gets the SharePoint site object
        /// </summary>
        public SPWeb Web
        {
            get { return web; }
        }

        /// <summary>
        /// Gets the SharePoint list object
        /// </summary>
        public SPList List
        {
            get { return list; }
        }

        /// <summary>
        /// Gets the SharePoint folder object
        /// </summary>
        public SPFolder Folder
        {
            get { return folder; }
        }

        /// <summary>
        /// Gets the SharePoint user object
        /// </summary>
        public SPUser User
        {
            get { return user; }
        }

        /// <summary>
        /// Gets the SharePoint Document Set folder folder which contains the current document or folder.
        /// </summary>
        public SPFolder DocumentSet
        {
            get
            {
                // The flag lets a null result be cached too, so the parent walk runs at most once.
                // While Folder is null the flag stays false and null is returned.
                if (!documentSetResolved && Folder != null)
                {
                    documentSetFolder = GetDocumentSetFolder(Folder);
                    documentSetResolved = true;
                }
                return documentSetFolder;
            }
        }

        /// <summary>
        /// List of SharePoint folder content types relevant to the current document.
        /// </summary>
        public IList<SPContentTypeId> VisibleFolderContentTypes
        {
            get
            {
                // The list is built once and not refreshed afterwards. When List is null the
                // result is null, not an empty list.
                if (this.folderContentTypes == null && this.List != null)
                {
                    this.folderContentTypes = new List<SPContentTypeId>();
                    IList<SPContentType> contentTypes = this.List.RootFolder.UniqueContentTypeOrder;
                    // When the root folder defines no custom order, UniqueContentTypeOrder is null
                    // or empty, so the code falls back to every list content type.
                    if (contentTypes != null && contentTypes.Count > 0)
                    {
                        foreach (SPContentType ct in contentTypes)
                        {
                            if (ct.Id.IsChildOf(SPBuiltInContentTypeId.Folder))
                            {
                                // With folder creation off, only direct children of Folder are
                                // dropped. Deeper descendants stay.
                                if (!this.List.EnableFolderCreation)
                                {
                                    // skip direct sub-types of the built-in "Folder" Content Type
                                    if (ct.Id.Parent == SPBuiltInContentTypeId.Folder)
                                        continue;
                                }
                                this.folderContentTypes.Add(ct.Id);
                            }
                        }
                    }
                    else
                    {
                        // no unique content type order defined: fall back to all list content types
                        foreach (SPContentType ct in this.List.ContentTypes)
                        {
                            if (ct.Id.IsChildOf(SPBuiltInContentTypeId.Folder))
                            {
                                if (!this.List.EnableFolderCreation)
                                {
                                    // skip direct sub-types of the built-in "Folder" Content Type
                                    if (ct.Id.Parent == SPBuiltInContentTypeId.Folder)
                                        continue;
                                }
                                this.folderContentTypes.Add(ct.Id);
                            }
                        }
                    }
                }
                return this.folderContentTypes;
            }
        }
        #endregion

        #region Helpers

        /// <summary>
        /// Returns effective permissions user has for the current item, folder or site.
        /// </summary>
        /// <param name="user">The user to check</param>
        /// <returns>Effective permissions user has for the current item, folder or site</returns>
        public SPBasePermissions GetUserEffectivePermissions(SPUser user)
        {
            // user must not be null, because its login name is read right away.
            return this.GetUserEffectivePermissions(user.LoginName);
        }

        /// <summary>
        /// Returns effective permissions user has for the current item, folder or site.
        /// </summary>
        /// <param name="loginName">The login name of the user to check</param>
        /// <returns>Effective permissions user has for the current item, folder or site</returns>
        public SPBasePermissions GetUserEffectivePermissions(string loginName)
        {
            // Results are cached per login name for the life of this object and never invalidated.
            // The default comparer is case-sensitive, so logins that differ only in case get
            // separate entries.
            if (this.permissionsCache == null)
                this.permissionsCache = new Dictionary<string, SPBasePermissions>();
            SPBasePermissions perms;
            if (!this.permissionsCache.TryGetValue(loginName, out perms))
            {
                // The scope is fixed at construction: the folder's item first, then the list, then
                // the web. EmptyMask is returned when none of these is available.
                if (this.folder != null && this.folder.Item != null)
                    perms = this.folder.Item.GetUserEffectivePermissions(loginName);
                else if (this.list != null)
                    perms = this.list.GetUserEffectivePermissions(loginName);
                else if (web != null)
                    perms = this.web.GetUserEffectivePermissions(loginName);
                else
                    perms = SPBasePermissions.EmptyMask;
                this.permissionsCache.Add(loginName, perms);
            }
            return perms;
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing">If true, release all memory from managed objects as well as unmanaged ones</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed) // dispose unless it has already been disposed
            {
                if (disposing) // release memory from managed objects if specified so, otherise release unmanaged memory only
                {
                    // The web is released before the site it was opened from.
                    if (web != null)
                    {
                        // Objects owned by the current SharePoint request context must not be
                        // disposed here. Site and web passed to the optional-argument constructor
                        // are disposed like those this object opened, so passing them hands over
                        // ownership.
                        if (Microsoft.SharePoint.SPContext.Current == null ||
                            web != Microsoft.SharePoint.SPContext.Current.Web)
                            web.Dispose();
                    }

                    if (site != null)
                    {
                        if (Microsoft.SharePoint.SPContext.Current == null ||
                            site != Microsoft.SharePoint.SPContext.Current.Site)
                            site.Dispose();
                    }
                }
            }
            // The flag is set even when disposing is false, so a later Dispose(true) releases
            // nothing.
            disposed = true; // set flag true to prevent dispose() function from being invoked accidentally
        }


        /// <summary>
        /// Releases unsafes AND managed resources
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
        #endregion

        #region Private Helpers

        private SPFolder GetDocumentSetFolder(SPFolder folder)
        {
            if (!folder.Exists)
                return null;
            // A URL without a slash marks a top-level folder, which ends the upward walk.
            if (folder.Url.IndexOf('/') == -1)
                return null;
            if (folder.ParentListId == Guid.Empty)  // not in a list
                return null;
            SPListItem folderItem = folder.Item;
            if (folderItem == null)  // can happen if we don't have permissions to access the folder
                return null;

            // Content types derived from Document Set also count, so the nearest such ancestor, or
            // the folder itself, is returned.
            if (folderItem.ContentTypeId.IsChildOf(SPBuiltInContentTypeId.DocumentSet))
                return folder;

            // recursively check parents until Document Set found or root is reached
            return GetDocumentSetFolder(folder.ParentFolder);
        }
        #endregion
    }
}
