// Stand-in for SharePoint Server 2013: what the content database does with items, folders, files and their versions.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Microsoft.SharePoint.StandIn
{
    internal static class Content
    {
        /// <summary>Writes an entry to the site collection's change log (the latest 10000 are kept).</summary>
        public static void LogChange(SPWeb web, ListData list, ItemData item, SPChangeType changeType)
        {
            FarmData farm = FarmStore.Current;
            SiteData site = web.Site.Data;
            site.Changes.Add(new ChangeData
            {
                SiteId = site.Id,
                Number = farm.NextChangeNumber++,
                Time = DateTime.UtcNow,
                ChangeType = (int)changeType,
                ObjectType = list == null ? (int)SPChangeObjectType.File : (int)SPChangeObjectType.Item,
                WebId = web.ID,
                ListId = list == null ? Guid.Empty : list.Id,
                ItemId = item == null ? 0 : item.Id,
                UniqueId = item == null ? Guid.Empty : item.UniqueId,
            });
            // SharePoint trims its change log by age, using the web application's retention period
            // (60 days unless changed); this stub keeps only the newest 10000 entries, whatever
            // their age.
            if (site.Changes.Count > 10000)
            {
                site.Changes.RemoveRange(0, site.Changes.Count - 10000);
            }
        }

        public static string VersionLabel(int uiVersion)
        {
            return (uiVersion / 512).ToString(CultureInfo.InvariantCulture) + "." + (uiVersion % 512).ToString(CultureInfo.InvariantCulture);
        }

        public static string UserValue(SiteData site, int userId)
        {
            UserData user = site.FindUser(userId);
            return user == null ? null : user.Id.ToString(CultureInfo.InvariantCulture) + ";#" + user.Name;
        }

        public static int CurrentUserId(SPWeb web)
        {
            SiteData site = web.Site.Data;
            UserData user = site.FindUser(web.Site.LoginName) ?? Provisioning.AddUser(site, web.Site.LoginName, null, null, false);
            return user.Id;
        }

        /// <summary>The content type id a new item of the kind gets in the list (the list's first matching content type).</summary>
        public static string DefaultContentTypeId(ListData list, bool folder)
        {
            ContentTypeData type = folder
                ? list.ContentTypes.FirstOrDefault(c => c.Id.StartsWith("0x0120", StringComparison.OrdinalIgnoreCase))
                : list.ContentTypes.FirstOrDefault(c => !c.Id.StartsWith("0x0120", StringComparison.OrdinalIgnoreCase));
            return type == null ? (folder ? "0x0120" : list.BaseType == 1 ? "0x0101" : "0x01") : type.Id;
        }

        /// <summary>A new item (file, folder or list item) stored in the list at folderUrl/leafName.</summary>
        public static ItemData NewItem(SPWeb web, ListData list, string folderUrl, string leafName, SPFileSystemObjectType type)
        {
            int userId = CurrentUserId(web);
            DateTime now = DateTime.Now;
            ItemData item = new ItemData
            {
                Id = list.NextItemId++,
                FileSystemObjectType = (int)type,
                FolderUrl = folderUrl,
                ContentTypeId = DefaultContentTypeId(list, type == SPFileSystemObjectType.Folder),
                UIVersion = list.EnableVersioning && list.EnableMinorVersions && type != SPFileSystemObjectType.Folder ? 1 : 512,
                ModerationStatus = list.EnableModeration && type != SPFileSystemObjectType.Folder ? 2 : 0,
            };
            item.LeafName = string.IsNullOrEmpty(leafName) ? item.Id.ToString(CultureInfo.InvariantCulture) + "_.000" : leafName;
            if (type == SPFileSystemObjectType.Folder)
            {
                item.Folder = new FolderData { Url = item.Url };
                // As SharePoint gives every folder made in a list: the list's base template number.
                item.Folder.Properties["vti_listservertemplate"] = list.BaseTemplate;
                item.Values["Title"] = leafName;
            }

            item.Values["Created"] = now;
            item.Values["Modified"] = now;
            item.Values["Author"] = UserValue(web.Site.Data, userId);
            item.Values["Editor"] = UserValue(web.Site.Data, userId);
            list.Items.Add(item);
            list.LastItemModifiedDate = DateTime.UtcNow;
            LogChange(web, list, item, SPChangeType.Add);
            return item;
        }

        /// <summary>Keeps the present state of the item (field values, and file bytes) as a former version.</summary>
        public static void KeepVersion(ItemData item)
        {
            item.Versions.Add(new ItemVersionData
            {
                VersionId = item.UIVersion,
                Created = item.Values.ContainsKey("Modified") ? (DateTime)item.Values["Modified"] : DateTime.Now,
                CreatedById = UserIdOf(item.Values.ContainsKey("Editor") ? item.Values["Editor"] as string : null),
                Level = item.UIVersion % 512 == 0 ? 1 : 2,
                Values = new Dictionary<string, object>(item.Values, StringComparer.Ordinal),
            });
            if (item.File != null)
            {
                item.File.Versions.Add(new FileVersionData
                {
                    Id = item.UIVersion,
                    Content = item.File.Content,
                    Created = item.File.Modified,
                    CreatedById = item.File.ModifiedById,
                    CheckInComment = item.File.CheckInComment,
                    Level = item.UIVersion % 512 == 0 ? 1 : 2,
                    Properties = new System.Collections.Hashtable(item.File.Properties, StringComparer.OrdinalIgnoreCase),
                    WebParts = FarmStore.Copy(item.File.WebParts ?? new List<WebPartData>()),
                });
            }
        }

        /// <summary>A new version: the present one is kept when the list keeps versions; then the major or minor number goes up.</summary>
        public static void NextVersion(ListData list, ItemData item, bool major)
        {
            if (!list.EnableVersioning)
            {
                return;
            }

            KeepVersion(item);
            if (major || !list.EnableMinorVersions)
            {
                item.UIVersion = (item.UIVersion / 512 + 1) * 512;
            }
            else
            {
                item.UIVersion++;
            }

            if (item.File != null)
            {
                item.File.UIVersion = item.UIVersion;
                item.File.Level = item.UIVersion % 512 == 0 ? 1 : 2;
            }

            TrimVersions(list, item);
        }

        private static void TrimVersions(ListData list, ItemData item)
        {
            if (list.MajorVersionLimit <= 0)
            {
                return;
            }

            List<int> majors = item.Versions.Select(v => v.VersionId / 512).Where(m => m > 0).Distinct().OrderByDescending(m => m).ToList();
            if (majors.Count > list.MajorVersionLimit)
            {
                int oldestKept = majors[list.MajorVersionLimit - 1];
                item.Versions.RemoveAll(v => v.VersionId / 512 < oldestKept);
                if (item.File != null)
                {
                    item.File.Versions.RemoveAll(v => v.Id / 512 < oldestKept);
                }
            }
        }

        public static int UserIdOf(string userValue)
        {
            int id;
            if (userValue != null && userValue.Contains(";#") && int.TryParse(userValue.Substring(0, userValue.IndexOf(";#", StringComparison.Ordinal)), out id))
            {
                return id;
            }

            return 0;
        }

        /// <summary>The items in the folder and below it (not the folder's own item).</summary>
        public static List<ItemData> ItemsBelow(ListData list, string folderUrl)
        {
            return list.Items.Where(i => Urls.IsUnder("/" + i.FolderUrl, "/" + folderUrl)).ToList();
        }

        /// <summary>Moves the item (and, for a folder, everything in it) to a new folder and leaf name.</summary>
        public static void MoveItem(ListData list, ItemData item, string newFolderUrl, string newLeafName)
        {
            string oldUrl = item.Url;
            List<ItemData> below = item.FileSystemObjectType == 1 ? ItemsBelow(list, oldUrl) : new List<ItemData>();
            item.FolderUrl = newFolderUrl;
            item.LeafName = newLeafName;
            string newUrl = item.Url;
            if (item.Folder != null)
            {
                item.Folder.Url = newUrl;
            }

            if (item.File != null)
            {
                item.File.Name = newLeafName;
                item.File.Url = newUrl;
            }

            foreach (ItemData child in below)
            {
                child.FolderUrl = newUrl + child.FolderUrl.Substring(oldUrl.Length);
                if (child.Folder != null)
                {
                    child.Folder.Url = child.Url;
                }

                if (child.File != null)
                {
                    child.File.Url = child.Url;
                }
            }
        }

        /// <summary>Deletes the item (and what is in it, for a folder); to the recycle bin when asked. Returns the recycle bin entry id.</summary>
        public static Guid RemoveItem(SPWeb web, ListData list, ItemData item, bool recycle)
        {
            List<ItemData> below = item.FileSystemObjectType == 1 ? ItemsBelow(list, item.Url) : new List<ItemData>();
            list.Items.Remove(item);
            foreach (ItemData child in below)
            {
                list.Items.Remove(child);
            }

            list.LastItemDeletedDate = DateTime.UtcNow;
            LogChange(web, list, item, SPChangeType.Delete);
            if (!recycle)
            {
                return Guid.Empty;
            }

            RecycleBinItemData entry = new RecycleBinItemData
            {
                ItemType = (int)(item.FileSystemObjectType == 1 ? SPRecycleBinItemType.Folder : item.File != null ? SPRecycleBinItemType.File : SPRecycleBinItemType.ListItem),
                Title = item.Values.ContainsKey("Title") && item.Values["Title"] != null ? item.Values["Title"].ToString() : item.LeafName,
                LeafName = item.LeafName,
                DirName = Urls.Combine(web.ServerRelativeUrl, item.FolderUrl).TrimStart('/'),
                WebId = web.ID,
                ListId = list.Id,
                DeletedById = CurrentUserId(web),
                Item = item,
                Children = below,
            };
            web.Site.Data.RecycleBin.Add(entry);
            return entry.Id;
        }
    }
}
