// Stand-in for SharePoint Server 2013: what site, web and list templates create (fields, content types, lists, groups).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.StandIn
{
    internal static class Provisioning
    {
        /// <summary>The fields every list has, with their SharePoint ids: id, internal name, title, type, hidden, read-only, libraries only.</summary>
        internal static readonly object[][] BaseFields =
        {
            new object[] { "1d22ea11-1e32-424e-89ab-9fedbadb6ce1", "ID", "ID", SPFieldType.Counter, false, true, false },
            new object[] { "fa564e0f-0c70-4ab9-b863-0177e6ddd247", "Title", "Title", SPFieldType.Text, false, false, false },
            new object[] { "28cf69c5-fa48-462a-b5cd-27b6f9d2bd5f", "Modified", "Modified", SPFieldType.DateTime, false, true, false },
            new object[] { "8c06beca-0777-48f7-91c7-6da68bc07b69", "Created", "Created", SPFieldType.DateTime, false, true, false },
            new object[] { "1df5e554-ec7e-46a6-901d-d85a3881cb18", "Author", "Created By", SPFieldType.User, false, true, false },
            new object[] { "d31655d1-1d5b-4511-95a1-7a09e9b75bf2", "Editor", "Modified By", SPFieldType.User, false, true, false },
            new object[] { "c042a256-787d-4a6f-8a8a-cf6ab767f12d", "ContentType", "Content Type", SPFieldType.Computed, false, false, false },
            new object[] { "03e45e84-1992-4d42-9116-26f756012634", "ContentTypeId", "Content Type ID", SPFieldType.ContentTypeId, true, true, false },
            new object[] { "8553196d-ec8d-4564-9861-3dbe931050c8", "FileLeafRef", "Name", SPFieldType.File, false, false, false },
            new object[] { "94f89715-e097-4e8b-ba79-ea02aa8b7adb", "FileRef", "URL Path", SPFieldType.Lookup, true, true, false },
            new object[] { "56605df6-8fa1-47e4-a04c-5b384d59609f", "FileDirRef", "Path", SPFieldType.Lookup, true, true, false },
            new object[] { "30bb5bbb-2eb5-43c9-9c67-0c9c2a3a2a1e", "FSObjType", "Item Type", SPFieldType.Lookup, true, true, false },
            new object[] { "4b7403de-8d94-43e8-9f0f-137a3e298126", "UniqueId", "Unique Id", SPFieldType.Lookup, true, true, false },
            new object[] { "ae069f25-3ac2-4256-b9c3-15dbc15da0e0", "GUID", "GUID", SPFieldType.Guid, true, true, false },
            new object[] { "7841bf41-43d0-4434-9f50-a673baef7631", "_UIVersion", "UI Version", SPFieldType.Integer, true, true, false },
            new object[] { "dce8262a-3ae9-45aa-aab4-83bd75fb738a", "_UIVersionString", "Version", SPFieldType.Text, false, true, false },
            new object[] { "fdc3b2ed-5bf2-4835-a4bc-b885f3396a61", "_ModerationStatus", "Approval Status", SPFieldType.ModStat, true, true, false },
            new object[] { "34ad21eb-75bd-4544-8c73-0e08330291fe", "_ModerationComments", "Approver Comments", SPFieldType.Note, true, true, false },
            new object[] { "67df98f4-9dec-48ff-a553-29bece9c5bf4", "Attachments", "Attachments", SPFieldType.Attachments, false, false, false },
            new object[] { "82642ec8-ef9b-478f-acf9-31f7d45fbc31", "LinkTitle", "Title", SPFieldType.Computed, false, true, false },
            new object[] { "5cc6dc79-3710-4374-b433-61cb4a686c12", "LinkFilename", "Name", SPFieldType.Computed, false, true, true },
            new object[] { "8fca95c0-9b7d-456f-8dae-b41ee2728b85", "File_x0020_Size", "File Size", SPFieldType.Lookup, true, true, true },
            new object[] { "3881510a-4e4a-4ee8-b102-8ee8e2d0dd4b", "CheckoutUser", "Checked Out To", SPFieldType.User, false, true, true },
            new object[] { "58014f77-5463-437b-ab67-eec79532da67", "_CheckinComment", "Check In Comment", SPFieldType.Lookup, true, true, true },
            new object[] { "6b4e226d-3d88-4a36-808d-a129bf52bccf", "_CopySource", "Copy Source", SPFieldType.Text, true, true, true },
        };

        public static FieldData NewField(object[] row)
        {
            SPFieldType type = (SPFieldType)row[3];
            return new FieldData
            {
                Id = new Guid((string)row[0]),
                InternalName = (string)row[1],
                StaticName = (string)row[1],
                Title = (string)row[2],
                Type = (int)type,
                TypeAsString = type.ToString(),
                Hidden = (bool)row[4],
                ReadOnlyField = (bool)row[5],
                FromBaseType = true,
                Group = "_Hidden",
            };
        }

        public static List<ContentTypeData> SiteContentTypes()
        {
            return new List<ContentTypeData>
            {
                new ContentTypeData { Id = "0x01", Name = "Item", Group = "List Content Types", FieldLinks = Links("ContentType", "Title") },
                new ContentTypeData { Id = "0x0101", Name = "Document", Group = "Document Content Types", FieldLinks = Links("ContentType", "FileLeafRef", "Title") },
                new ContentTypeData { Id = "0x0120", Name = "Folder", Group = "Folder Content Types", FieldLinks = Links("ContentType", "FileLeafRef", "Title") },
                new ContentTypeData { Id = "0x0105", Name = "Link", Group = "List Content Types", FieldLinks = Links("ContentType", "Title") },
            };
        }

        private static List<FieldLinkData> Links(params string[] names)
        {
            return names.Select(n => new FieldLinkData { Id = new Guid((string)BaseFields.First(r => (string)r[1] == n)[0]), Name = n }).ToList();
        }

        public static UserData AddUser(SiteData site, string login, string name, string email, bool siteAdmin)
        {
            UserData user = new UserData
            {
                Id = site.NextPrincipalId++,
                LoginName = login,
                Name = string.IsNullOrEmpty(name) ? (Principals.IsSystemAccount(login) ? Principals.SystemAccountName : login.Substring(login.LastIndexOfAny(new[] { '\\', '|' }) + 1)) : name,
                Email = email ?? string.Empty,
                IsSiteAdmin = siteAdmin,
            };
            site.Users.Add(user);
            return user;
        }

        public static GroupData AddGroup(SiteData site, string name, int ownerId, string description)
        {
            GroupData group = new GroupData { Id = site.NextPrincipalId++, Name = name, OwnerId = ownerId, Description = description ?? string.Empty };
            site.Groups.Add(group);
            return group;
        }

        /// <summary>A new site collection at <paramref name="serverRelativeUrl"/>: owner (site collection administrator), permission levels, root web from the template, owners/members/visitors groups, and the Style Resource Readers group holding the "Everyone" claim (which puts it in AllUsers, as in SharePoint 2013).</summary>
        public static SiteData CreateSite(Guid webApplicationId, Guid contentDatabaseId, string serverRelativeUrl, string title, string description, uint lcid, string template, string ownerLogin, string ownerName, string ownerEmail)
        {
            SiteData site = new SiteData { Id = Guid.NewGuid(), WebApplicationId = webApplicationId, ContentDatabaseId = contentDatabaseId, ServerRelativeUrl = serverRelativeUrl };
            AddRole(site, 1073741829, "Full Control", "Has full control.", SPBasePermissions.FullMask, 1, SPRoleType.Administrator);
            AddRole(site, 1073741828, "Design", "Can view, add, update, delete, approve, and customize.", Design, 2, SPRoleType.WebDesigner);
            AddRole(site, 1073741830, "Edit", "Can add, edit and delete lists; can view, add, update and delete list items and documents.", Edit, 3, SPRoleType.Editor);
            AddRole(site, 1073741827, "Contribute", "Can view, add, update, and delete list items and documents.", Contribute, 4, SPRoleType.Contributor);
            AddRole(site, 1073741826, "Read", "Can view pages and list items and download documents.", Read, 5, SPRoleType.Reader);
            AddRole(site, 1073741825, "Limited Access", "Can view specific lists, document libraries, list items, folders, or documents when given permissions.", LimitedAccess, 6, SPRoleType.Guest).Hidden = true;

            UserData owner = AddUser(site, ownerLogin ?? Principals.SystemAccountLogin, ownerName, ownerEmail, true);
            // The claim of all users ("Everyone"), which SharePoint's site collections know as a user.
            AddUser(site, "c:0(.s|true", "Everyone", null, false).IsDomainGroup = true;
            WebData root = CreateWeb(site, null, serverRelativeUrl, title, description, lcid, template);
            root.AuthorId = owner.Id;
            root.HasUniqueRoleAssignments = true;
            GroupData owners = AddGroup(site, title + " Owners", owner.Id, "Use this group to grant people full control permissions to the SharePoint site: " + title);
            GroupData members = AddGroup(site, title + " Members", owners.Id, "Use this group to grant people contribute permissions to the SharePoint site: " + title);
            GroupData visitors = AddGroup(site, title + " Visitors", owners.Id, "Use this group to grant people read permissions to the SharePoint site: " + title);
            owners.MemberIds.Add(owner.Id);
            GroupData styleReaders = AddGroup(site, "Style Resource Readers", owner.Id, "Members of this group are given read permissions to the master page gallery and the Restricted read permission to the Style Library.");
            styleReaders.MemberIds.Add(AddUser(site, Principals.EveryoneLogin, "Everyone", null, false).Id);
            root.RoleAssignments.Add(new RoleAssignmentData { PrincipalId = owners.Id, RoleDefinitionIds = { 1073741829 } });
            root.RoleAssignments.Add(new RoleAssignmentData { PrincipalId = members.Id, RoleDefinitionIds = { 1073741830 } });
            root.RoleAssignments.Add(new RoleAssignmentData { PrincipalId = visitors.Id, RoleDefinitionIds = { 1073741826 } });
            root.AssociatedOwnerGroupId = owners.Id;
            root.AssociatedMemberGroupId = members.Id;
            root.AssociatedVisitorGroupId = visitors.Id;
            return site;
        }

        /// <summary>A new web from a template name like "STS#0" (team site: the document library "Documents" at "Shared Documents"), "STS#1" (blank).</summary>
        public static WebData CreateWeb(SiteData site, WebData parent, string serverRelativeUrl, string title, string description, uint lcid, string template)
        {
            string[] parts = (string.IsNullOrEmpty(template) ? "STS#1" : template).Split('#');
            WebData web = new WebData
            {
                Id = Guid.NewGuid(),
                ParentWebId = parent == null ? Guid.Empty : parent.Id,
                ServerRelativeUrl = serverRelativeUrl,
                Title = title ?? string.Empty,
                Description = description ?? string.Empty,
                Language = lcid == 0 ? 1033 : lcid,
                Template = parts[0].ToUpperInvariant(),
                Configuration = parts.Length > 1 ? short.Parse(parts[1]) : (short)0,
            };
            web.Folders.Add(new FolderData { Url = string.Empty });
            web.NavigationUseShared = parent != null;
            if (parent == null)
            {
                web.Fields.AddRange(BaseFields.Select(NewField));
                web.ContentTypes.AddRange(SiteContentTypes());
            }

            site.Webs.Add(web);
            // Only the "Documents" library is created for STS#0 here, while a SharePoint 2013 team
            // site also provisions other lists, such as Site Pages and Site Assets.
            if (web.Template == "STS" && web.Configuration == 0)
            {
                CreateList(site, web, "Documents", string.Empty, "Shared Documents", (int)SPListTemplateType.DocumentLibrary);
            }

            return web;
        }

        public static ListData CreateList(SiteData site, WebData web, string title, string description, string webRelativeUrl, int templateType)
        {
            bool library = IsLibrary(templateType);
            ListData list = new ListData
            {
                Id = Guid.NewGuid(),
                Title = title,
                Description = description ?? string.Empty,
                BaseTemplate = templateType,
                BaseType = library ? (int)SPBaseType.DocumentLibrary : (int)SPBaseType.GenericList,
                EnableAttachments = !library,
                EnableFolderCreation = library,
                OnQuickLaunch = true,
            };
            list.RootFolder.Url = webRelativeUrl;
            if (templateType == (int)SPListTemplateType.DocumentLibrary || templateType == (int)SPListTemplateType.GenericList)
            {
                // The features of SharePoint's own list templates: 00bfea71-…-…&lt;template number&gt;.
                list.TemplateFeatureId = templateType == (int)SPListTemplateType.DocumentLibrary ? new Guid("00bfea71-e717-4e80-aa17-d0c71b360101") : new Guid("00bfea71-de22-43b2-a848-c05709900100");
            }

            list.Fields.AddRange(BaseFields.Where(r => library || !(bool)r[6]).Select(NewField));
            if (library)
            {
                list.Fields.Find(f => f.InternalName == "Title").Required = false;
                list.Fields.RemoveAll(f => f.InternalName == "Attachments");
            }
            else
            {
                list.Fields.Find(f => f.InternalName == "Title").Required = true;
            }

            if (templateType == (int)SPListTemplateType.Links)
            {
                // A links list: the URL (link and description) and notes of each link, Title hidden.
                FieldData url = new FieldData { Id = new Guid("c29e077d-f466-4d8e-8bbe-72b66c5f205c"), InternalName = "URL", StaticName = "URL", Title = "URL", Type = (int)SPFieldType.URL, TypeAsString = "URL", Required = true, FromBaseType = true };
                FieldData comments = new FieldData { Id = new Guid("9da97a8a-1da5-4a77-98d3-4bc10456e700"), InternalName = "Comments", StaticName = "Comments", Title = "Notes", Type = (int)SPFieldType.Note, TypeAsString = "Note", FromBaseType = true };
                list.Fields.Add(url);
                list.Fields.Add(comments);
                FieldData titleField = list.Fields.Find(f => f.InternalName == "Title");
                titleField.Required = false;
                titleField.Hidden = true;
                list.ContentTypes.Add(new ContentTypeData
                {
                    Id = "0x0105" + "00" + Guid.NewGuid().ToString("N").ToUpperInvariant(),
                    Name = "Link",
                    Group = "List Content Types",
                    FieldLinks = new List<FieldLinkData> { new FieldLinkData { Id = url.Id, Name = "URL" }, new FieldLinkData { Id = comments.Id, Name = "Comments" } },
                });
            }

            WebData rootWeb = site.RootWeb ?? web;
            foreach (ContentTypeData siteType in rootWeb.ContentTypes.Where(c => (templateType != (int)SPListTemplateType.Links && c.Id == (library ? "0x0101" : "0x01")) || c.Id == "0x0120"))
            {
                ContentTypeData copy = siteType.Clone();
                copy.Id = siteType.Id + "00" + Guid.NewGuid().ToString("N").ToUpperInvariant();
                list.ContentTypes.Add(copy);
            }

            string viewUrl = library ? webRelativeUrl + "/Forms/AllItems.aspx" : webRelativeUrl + "/AllItems.aspx";
            list.Views.Add(new ViewData { Title = library ? "All Documents" : "All Items", Url = viewUrl, DefaultView = true, ViewFields = library ? new List<string> { "DocIcon", "LinkFilename", "Modified", "Editor" } : new List<string> { "LinkTitle" } });
            string parentUrl = Urls.Parent(webRelativeUrl);
            if (parentUrl.Length > 0 && !web.Folders.Any(f => string.Equals(f.Url, parentUrl, StringComparison.OrdinalIgnoreCase)))
            {
                web.Folders.Add(new FolderData { Url = parentUrl });
            }

            web.Lists.Add(list);
            return list;
        }

        public static bool IsLibrary(int templateType)
        {
            switch ((SPListTemplateType)templateType)
            {
                case SPListTemplateType.DocumentLibrary:
                case SPListTemplateType.PictureLibrary:
                case SPListTemplateType.XMLForm:
                case SPListTemplateType.WebPageLibrary:
                case SPListTemplateType.DataConnectionLibrary:
                case SPListTemplateType.MasterPageCatalog:
                case SPListTemplateType.WebPartCatalog:
                case SPListTemplateType.ListTemplateCatalog:
                case SPListTemplateType.WebTemplateCatalog:
                case SPListTemplateType.SolutionCatalog:
                case SPListTemplateType.ThemeCatalog:
                case SPListTemplateType.HelpLibrary:
                case SPListTemplateType.MySiteDocumentLibrary:
                case SPListTemplateType.HomePageLibrary:
                    return true;
                default:
                    return false;
            }
        }

        private const SPBasePermissions LimitedAccess = SPBasePermissions.ViewFormPages | SPBasePermissions.Open | SPBasePermissions.BrowseUserInfo | SPBasePermissions.UseClientIntegration | SPBasePermissions.UseRemoteAPIs;

        private const SPBasePermissions Read = LimitedAccess | SPBasePermissions.ViewListItems | SPBasePermissions.OpenItems | SPBasePermissions.ViewVersions | SPBasePermissions.ViewPages | SPBasePermissions.CreateAlerts;

        private const SPBasePermissions Contribute = Read | SPBasePermissions.AddListItems | SPBasePermissions.EditListItems | SPBasePermissions.DeleteListItems | SPBasePermissions.DeleteVersions | SPBasePermissions.ManagePersonalViews | SPBasePermissions.BrowseDirectories | SPBasePermissions.AddDelPrivateWebParts | SPBasePermissions.UpdatePersonalWebParts | SPBasePermissions.EditMyUserInfo;

        private const SPBasePermissions Edit = Contribute | SPBasePermissions.ManageLists;

        private const SPBasePermissions Design = Edit | SPBasePermissions.ApproveItems | SPBasePermissions.CancelCheckout | SPBasePermissions.AddAndCustomizePages | SPBasePermissions.ApplyThemeAndBorder | SPBasePermissions.ApplyStyleSheets;

        private static RoleDefinitionData AddRole(SiteData site, int id, string name, string description, SPBasePermissions permissions, int order, SPRoleType type)
        {
            RoleDefinitionData role = new RoleDefinitionData { Id = id, Name = name, Description = description, BasePermissions = (ulong)permissions, Order = order, Type = (int)type };
            site.RoleDefinitions.Add(role);
            return role;
        }
    }
}
