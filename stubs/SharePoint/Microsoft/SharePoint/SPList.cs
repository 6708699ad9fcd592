// Stand-in for SharePoint Server 2013: a handle on a list of a web.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint
{
    /// <summary>A list: its settings, fields, content types, views, folders and items; Update writes changed settings.</summary>
    public class SPList : SPSecurableObject
    {
        private readonly SPWeb web;
        private readonly Guid id;
        private readonly PendingChanges pending = new PendingChanges();
        private ListData data;
        private int generation;

        internal SPList(SPWeb web, Guid id)
        {
            this.web = web;
            this.id = id;
        }

        internal static SPList Create(SPWeb web, ListData data)
        {
            return data.BaseType == (int)SPBaseType.DocumentLibrary ? new SPDocumentLibrary(web, data.Id) : new SPList(web, data.Id);
        }

        internal ListData Data
        {
            get
            {
                if (this.data == null || this.generation != FarmStore.Generation)
                {
                    ListData found = this.web.Data.FindList(this.id);
                    if (found == null)
                    {
                        throw new FileNotFoundException("The list " + this.id + " does not exist in the web " + this.web.Url + ".");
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

        public SPWeb ParentWeb
        {
            get { return this.web; }
        }

        public string ParentWebUrl
        {
            get { return this.web.ServerRelativeUrl; }
        }

        public string Title
        {
            get { return this.Data.Title; }
            set { this.pending.Set(() => this.Data.Title = value); }
        }

        public string Description
        {
            get { return this.Data.Description; }
            set { this.pending.Set(() => this.Data.Description = value ?? string.Empty); }
        }

        public SPBaseType BaseType
        {
            get { return (SPBaseType)this.Data.BaseType; }
        }

        public SPListTemplateType BaseTemplate
        {
            get { return (SPListTemplateType)this.Data.BaseTemplate; }
        }

        public DateTime Created
        {
            get { return this.Data.Created; }
        }

        public DateTime LastItemDeletedDate
        {
            get { return this.Data.LastItemDeletedDate; }
        }

        public SPUser Author
        {
            get { return this.Data.AuthorId == 0 ? null : new SPUser(this.web, this.Data.AuthorId); }
        }

        public bool EnableVersioning
        {
            get { return this.Data.EnableVersioning; }
            set { this.pending.Set(() => this.Data.EnableVersioning = value); }
        }

        public bool EnableMinorVersions
        {
            get { return this.Data.EnableMinorVersions; }
            set { this.pending.Set(() => this.Data.EnableMinorVersions = value); }
        }

        public int MajorVersionLimit
        {
            get { return this.Data.MajorVersionLimit; }
            set { this.pending.Set(() => this.Data.MajorVersionLimit = value); }
        }

        public int MajorWithMinorVersionsLimit
        {
            get { return this.Data.MajorWithMinorVersionsLimit; }
            set { this.pending.Set(() => this.Data.MajorWithMinorVersionsLimit = value); }
        }

        public bool ForceCheckout
        {
            get { return this.Data.ForceCheckout; }
            set { this.pending.Set(() => this.Data.ForceCheckout = value); }
        }

        public bool EnableModeration
        {
            get { return this.Data.EnableModeration; }
            set { this.pending.Set(() => this.Data.EnableModeration = value); }
        }

        public bool EnableAttachments
        {
            get { return this.Data.EnableAttachments; }
            set { this.pending.Set(() => this.Data.EnableAttachments = value); }
        }

        public bool EnableFolderCreation
        {
            get { return this.Data.EnableFolderCreation; }
            set { this.pending.Set(() => this.Data.EnableFolderCreation = value); }
        }

        public bool ContentTypesEnabled
        {
            get { return this.Data.ContentTypesEnabled; }
            set { this.pending.Set(() => this.Data.ContentTypesEnabled = value); }
        }

        public bool Hidden
        {
            get { return this.Data.Hidden; }
            set { this.pending.Set(() => this.Data.Hidden = value); }
        }

        public bool OnQuickLaunch
        {
            get { return this.Data.OnQuickLaunch; }
            set { this.pending.Set(() => this.Data.OnQuickLaunch = value); }
        }

        public bool AllowDeletion
        {
            get { return this.Data.AllowDeletion; }
            set { this.pending.Set(() => this.Data.AllowDeletion = value); }
        }

        public bool NoCrawl
        {
            get { return this.RootFolder.Properties["vti_nocrawl"] as string == "true"; }
            set { this.pending.Set(() => this.Data.RootFolder.Properties["vti_nocrawl"] = value ? "true" : "false"); }
        }

        /// <summary>1: users read all items; 2: only their own.</summary>
        public int ReadSecurity
        {
            get { return this.Data.RootFolder.Properties["vti_readsecurity"] is int ? (int)this.Data.RootFolder.Properties["vti_readsecurity"] : 1; }
            set { this.pending.Set(() => this.Data.RootFolder.Properties["vti_readsecurity"] = value); }
        }

        /// <summary>1: users edit all items; 2: only their own; 4: none.</summary>
        public int WriteSecurity
        {
            get { return this.Data.RootFolder.Properties["vti_writesecurity"] is int ? (int)this.Data.RootFolder.Properties["vti_writesecurity"] : 1; }
            set { this.pending.Set(() => this.Data.RootFolder.Properties["vti_writesecurity"] = value); }
        }

        public DraftVisibilityType DraftVersionVisibility
        {
            get { return (DraftVisibilityType)this.Data.DraftVersionVisibility; }
            set { this.pending.Set(() => this.Data.DraftVersionVisibility = (int)value); }
        }

        public bool EnableAssignToEmail
        {
            get { return this.Data.EnableAssignToEmail; }
            set { this.pending.Set(() => this.Data.EnableAssignToEmail = value); }
        }

        /// <summary>The feature whose list template made the list (SharePoint's built-in ones: 00bfea71-…-&lt;template&gt;).</summary>
        public Guid TemplateFeatureId
        {
            get { return this.Data.TemplateFeatureId; }
        }

        /// <summary>Whether the list is one of the site's catalogs (master pages, web parts, templates, solutions, themes).</summary>
        public bool IsCatalog
        {
            get
            {
                switch (this.BaseTemplate)
                {
                    case SPListTemplateType.WebTemplateCatalog:
                    case SPListTemplateType.WebPartCatalog:
                    case SPListTemplateType.ListTemplateCatalog:
                    case SPListTemplateType.MasterPageCatalog:
                    case SPListTemplateType.SolutionCatalog:
                    case SPListTemplateType.ThemeCatalog:
                    case SPListTemplateType.DesignCatalog:
                    case SPListTemplateType.AppDataCatalog:
                        return true;
                    default:
                        return false;
                }
            }
        }

        public bool HasExternalDataSource
        {
            get { return this.BaseTemplate == SPListTemplateType.ExternalList; }
        }

        /// <summary>The list's icon under /_layouts/15/images (by template: library, picture library, survey, other lists).</summary>
        public string ImageUrl
        {
            get
            {
                switch (this.BaseTemplate)
                {
                    case SPListTemplateType.PictureLibrary: return "/_layouts/15/images/itil.png";
                    case SPListTemplateType.Survey: return "/_layouts/15/images/itsurvey.png";
                    case SPListTemplateType.Tasks: return "/_layouts/15/images/ittask.png";
                    default: return this.BaseType == SPBaseType.DocumentLibrary ? "/_layouts/15/images/itdl.png" : "/_layouts/15/images/itgen.png";
                }
            }
        }

        public int ItemCount
        {
            get { return this.Data.Items.Count; }
        }

        public SPFolder RootFolder
        {
            get { return new SPFolder(this.web, this.Data.RootFolder.Url); }
        }

        public SPFieldCollection Fields
        {
            get { return new SPFieldCollection(this.web, this); }
        }

        public SPContentTypeCollection ContentTypes
        {
            get { return new SPContentTypeCollection(this.web, this); }
        }

        public SPViewCollection Views
        {
            get { return new SPViewCollection(this); }
        }

        public SPView DefaultView
        {
            get
            {
                ViewData view = this.Data.Views.FirstOrDefault(v => v.DefaultView) ?? this.Data.Views.FirstOrDefault();
                return view == null ? null : new SPView(this, view.Id);
            }
        }

        public string DefaultViewUrl
        {
            get
            {
                SPView view = this.DefaultView;
                return view == null ? this.RootFolder.ServerRelativeUrl : view.ServerRelativeUrl;
            }
        }

        /// <summary>Every item of the list (files and list items, in all folders; no folders).</summary>
        public SPListItemCollection Items
        {
            get { return new SPListItemCollection(this, this.Data.Items.Where(i => i.FileSystemObjectType != 1).Select(i => i.Id).ToList()); }
        }

        /// <summary>Every folder of the list, in all folders.</summary>
        public SPListItemCollection Folders
        {
            get { return new SPListItemCollection(this, this.Data.Items.Where(i => i.FileSystemObjectType == 1).Select(i => i.Id).ToList()); }
        }

        public SPEventReceiverDefinitionCollection EventReceivers
        {
            get { return new SPEventReceiverDefinitionCollection(this); }
        }

        public SPAudit Audit
        {
            get { return new SPAudit(this.web.Site, this.id.ToString(), SPAuditItemType.List, this.Data.RootFolder.Url); }
        }

        public SPListItemCollection GetItems(SPQuery query)
        {
            return Caml.Run(this, query);
        }

        public Microsoft.SharePoint.Workflow.SPWorkflowAssociationCollection WorkflowAssociations
        {
            get { return new Microsoft.SharePoint.Workflow.SPWorkflowAssociationCollection(this.Data.WorkflowAssociations, null); }
        }

        /// <summary>The items of the query run within the view (id or title): the view gives the fields and scope the query leaves out.</summary>
        public SPListItemCollection GetItems(SPQuery query, string viewId)
        {
            Guid id;
            ViewData view = Guid.TryParse(viewId, out id) ? this.Data.Views.FirstOrDefault(v => v.Id == id) : this.Data.Views.FirstOrDefault(v => string.Equals(v.Title, viewId, StringComparison.OrdinalIgnoreCase));
            if (view == null)
            {
                throw new ArgumentException("The view " + viewId + " does not exist in the list " + this.Title + ".");
            }

            SPQuery viewQuery = new SPQuery(new SPView(this, view.Id));
            SPQuery combined = new SPQuery(query);
            if (string.IsNullOrEmpty(combined.Query))
            {
                combined.Query = viewQuery.Query;
            }

            if (string.IsNullOrEmpty(combined.ViewFields))
            {
                combined.ViewFields = viewQuery.ViewFields;
            }

            if (string.IsNullOrEmpty(combined.ViewAttributes))
            {
                combined.ViewAttributes = viewQuery.ViewAttributes;
            }

            return Caml.Run(this, combined);
        }

        public SPListItemCollection GetItems(SPView view)
        {
            return this.GetItems(new SPQuery(view));
        }

        /// <summary>
        /// The field names are ignored in this stub, which returns every item of Items with all its
        /// values, while SharePoint fetches only the named fields.
        /// </summary>
        public SPListItemCollection GetItems(params string[] fields)
        {
            return this.Items;
        }

        public SPListItem GetItemById(int id)
        {
            if (this.Data.FindItem(id) == null)
            {
                throw new ArgumentException("Item does not exist. It may have been deleted by another user.");
            }

            return new SPListItem(this, id);
        }

        public SPListItem GetItemByUniqueId(Guid uniqueId)
        {
            ItemData item = this.Data.Items.FirstOrDefault(i => i.UniqueId == uniqueId);
            if (item == null)
            {
                throw new ArgumentException("Item does not exist. It may have been deleted by another user.");
            }

            return new SPListItem(this, item.Id);
        }

        public SPView GetView(Guid viewGuid)
        {
            return this.Views[viewGuid];
        }

        /// <summary>A new item in the list's root folder; Update stores it.</summary>
        public SPListItem AddItem()
        {
            return this.AddItem(this.Data.RootFolder.Url, SPFileSystemObjectType.File, null);
        }

        /// <summary>A new item (or folder, with underlyingObjectType Folder) in the folder; Update stores it.</summary>
        public SPListItem AddItem(string folderUrl, SPFileSystemObjectType underlyingObjectType, string leafName)
        {
            string folder = string.IsNullOrEmpty(folderUrl) ? this.Data.RootFolder.Url : this.web.WebRelative(folderUrl);
            return new SPListItem(this, folder, underlyingObjectType, leafName);
        }

        public SPListItem AddItem(string folderUrl, SPFileSystemObjectType underlyingObjectType)
        {
            return this.AddItem(folderUrl, underlyingObjectType, null);
        }

        public void Update()
        {
            this.Update(false);
        }

        public void Update(bool bFromMigration)
        {
            FarmStore.Write(f => this.pending.Commit());
        }

        /// <summary>Deletes the list with its items.</summary>
        public void Delete()
        {
            FarmStore.Write(f =>
            {
                if (!this.Data.AllowDeletion)
                {
                    throw new SPException("This list cannot be deleted.");
                }

                this.web.Data.Lists.Remove(this.Data);
            });
        }

        /// <summary>Moves the list to the recycle bin.</summary>
        public Guid Recycle()
        {
            Guid id = Guid.Empty;
            FarmStore.Write(f =>
            {
                RecycleBinItemData entry = new RecycleBinItemData { ItemType = (int)SPRecycleBinItemType.List, Title = this.Title, LeafName = Urls.Leaf(this.Data.RootFolder.Url), DirName = Urls.Combine(this.web.ServerRelativeUrl, Urls.Parent(this.Data.RootFolder.Url)).TrimStart('/'), WebId = this.web.ID, ListId = this.id, List = this.Data, DeletedById = this.web.CurrentUser.ID };
                this.web.Data.Lists.Remove(this.Data);
                this.web.Site.Data.RecycleBin.Add(entry);
                id = entry.Id;
            });
            return id;
        }

        public override string ToString()
        {
            return this.Title;
        }

        internal override List<RoleAssignmentData> RoleAssignmentData
        {
            get { return this.Data.HasUniqueRoleAssignments ? this.Data.RoleAssignments : this.web.RoleAssignmentData; }
        }

        internal override SPWeb SecurableWeb
        {
            get { return this.web; }
        }

        internal override bool UniqueAssignments
        {
            get { return this.Data.HasUniqueRoleAssignments; }
            set { this.Data.HasUniqueRoleAssignments = value; }
        }

        internal override List<RoleAssignmentData> OwnAssignments
        {
            get { return this.Data.RoleAssignments; }
        }

        internal override List<RoleAssignmentData> InheritedAssignments
        {
            get { return this.web.RoleAssignmentData; }
        }
    }
}
