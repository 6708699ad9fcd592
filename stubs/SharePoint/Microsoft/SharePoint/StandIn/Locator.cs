// Stand-in for SharePoint Server 2013: finds lists, folders, files and items of a web by URL or unique id.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.StandIn
{
    internal static class Locator
    {
        internal sealed class Found
        {
            public ListData List;
            public ItemData Item;
            public FolderData Folder;
            public FileData File;
            public string WebRelativeUrl;
        }

        public static bool Same(string a, string b)
        {
            return string.Equals(a ?? string.Empty, b ?? string.Empty, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The list whose root folder is the URL or holds it (the longest such root folder URL).</summary>
        public static ListData ListFor(WebData web, string webRelativeUrl)
        {
            return web.Lists.Where(l => l.RootFolder.Url.Length > 0 && (Same(l.RootFolder.Url, webRelativeUrl) || webRelativeUrl.StartsWith(l.RootFolder.Url + "/", StringComparison.OrdinalIgnoreCase)))
                .OrderByDescending(l => l.RootFolder.Url.Length).FirstOrDefault();
        }

        public static Found Find(SPWeb web, string webRelativeUrl)
        {
            WebData data = web.Data;
            string url = (webRelativeUrl ?? string.Empty).Trim('/');
            ListData list = ListFor(data, url);
            if (list != null)
            {
                if (Same(list.RootFolder.Url, url))
                {
                    return new Found { List = list, Folder = list.RootFolder, WebRelativeUrl = list.RootFolder.Url };
                }

                ItemData item = list.Items.FirstOrDefault(i => Same(i.Url, url));
                if (item != null)
                {
                    return new Found { List = list, Item = item, Folder = item.Folder, File = item.File, WebRelativeUrl = item.Url };
                }

                // The library's Forms folder and other folders of the list that are no items.
                FolderData listFolder = data.Folders.FirstOrDefault(f => Same(f.Url, url));
                if (listFolder != null)
                {
                    return new Found { List = list, Folder = listFolder, WebRelativeUrl = listFolder.Url };
                }

                FileData listFile = data.Files.FirstOrDefault(f => Same(f.Url, url));
                return listFile == null ? null : new Found { List = list, File = listFile, WebRelativeUrl = listFile.Url };
            }

            FolderData folder = data.Folders.FirstOrDefault(f => Same(f.Url, url));
            if (folder != null)
            {
                return new Found { Folder = folder, WebRelativeUrl = folder.Url };
            }

            FileData file = data.Files.FirstOrDefault(f => Same(f.Url, url));
            return file == null ? null : new Found { File = file, WebRelativeUrl = file.Url };
        }

        public static Found FindByUniqueId(SPWeb web, Guid uniqueId)
        {
            WebData data = web.Data;
            foreach (ListData list in data.Lists)
            {
                if (list.RootFolder.UniqueId == uniqueId)
                {
                    return new Found { List = list, Folder = list.RootFolder, WebRelativeUrl = list.RootFolder.Url };
                }

                ItemData item = list.Items.FirstOrDefault(i => i.UniqueId == uniqueId || (i.Folder != null && i.Folder.UniqueId == uniqueId));
                if (item != null)
                {
                    return new Found { List = list, Item = item, Folder = item.Folder, File = item.File, WebRelativeUrl = item.Url };
                }
            }

            FolderData folder = data.Folders.FirstOrDefault(f => f.UniqueId == uniqueId);
            if (folder != null)
            {
                return new Found { Folder = folder, WebRelativeUrl = folder.Url };
            }

            FileData file = data.Files.FirstOrDefault(f => f.UniqueId == uniqueId);
            return file == null ? null : new Found { File = file, WebRelativeUrl = file.Url };
        }

        /// <summary>The web-relative URLs of the folders directly in the folder.</summary>
        public static List<string> SubFolders(WebData web, string folderUrl)
        {
            List<string> result = new List<string>();
            ListData list = ListFor(web, folderUrl);
            if (list != null)
            {
                result.AddRange(list.Items.Where(i => i.FileSystemObjectType == 1 && Same(i.FolderUrl, folderUrl)).Select(i => i.Url));
            }

            result.AddRange(web.Folders.Where(f => f.Url.Length > 0 && Same(Urls.Parent(f.Url), folderUrl) && !Same(f.Url, folderUrl)).Select(f => f.Url));
            result.AddRange(web.Lists.Where(l => Same(Urls.Parent(l.RootFolder.Url), folderUrl)).Select(l => l.RootFolder.Url));
            return result.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>The web-relative URLs of the files directly in the folder.</summary>
        public static List<string> Files(WebData web, string folderUrl)
        {
            List<string> result = new List<string>();
            ListData list = ListFor(web, folderUrl);
            if (list != null)
            {
                result.AddRange(list.Items.Where(i => i.File != null && Same(i.FolderUrl, folderUrl)).Select(i => i.Url));
            }

            result.AddRange(web.Files.Where(f => Same(Urls.Parent(f.Url), folderUrl)).Select(f => f.Url));
            return result;
        }
    }
}
