// Stand-in for SharePoint Server 2013: the files of a folder; Add uploads a file (a new item in a library).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint
{
    public class SPFileCollection : IEnumerable
    {
        private readonly SPFolder folder;

        internal SPFileCollection(SPFolder folder)
        {
            this.folder = folder;
        }

        public SPFolder Folder
        {
            get { return this.folder; }
        }

        private List<SPFile> Files
        {
            get { return Locator.Files(this.folder.ParentWeb.Data, this.folder.WebRelativeUrl).Select(u => new SPFile(this.folder.ParentWeb, u)).ToList(); }
        }

        public int Count
        {
            get { return this.Files.Count; }
        }

        public SPFile this[int index]
        {
            get { return this.Files[index]; }
        }

        /// <summary>The file with the name (or URL); throws when there is none.</summary>
        public SPFile this[string urlOfFile]
        {
            get
            {
                string url = this.Relative(urlOfFile);
                SPFile file = this.Files.FirstOrDefault(f => Locator.Same(f.Url, url));
                if (file == null)
                {
                    throw new ArgumentException("The file " + urlOfFile + " does not exist in " + this.folder.ServerRelativeUrl + ".");
                }

                return file;
            }
        }

        public SPFile Add(string urlOfFile, byte[] file)
        {
            return this.Add(urlOfFile, file, null, false);
        }

        public SPFile Add(string urlOfFile, byte[] file, bool overwrite)
        {
            return this.Add(urlOfFile, file, null, overwrite);
        }

        public SPFile Add(string urlOfFile, Stream file)
        {
            return this.Add(urlOfFile, ReadAll(file), null, false);
        }

        public SPFile Add(string urlOfFile, Stream file, bool overwrite)
        {
            return this.Add(urlOfFile, ReadAll(file), null, overwrite);
        }

        public SPFile Add(string urlOfFile, Stream file, Hashtable properties, bool overwrite)
        {
            return this.Add(urlOfFile, ReadAll(file), properties, overwrite);
        }

        public SPFile Add(string urlOfFile, Stream file, SPFileCollectionAddParameters parameters)
        {
            // Of the parameters, this stub uses only CheckInComment and Overwrite, unlike
            // SharePoint, which also applies the other options of SPFileCollectionAddParameters,
            // such as checking required fields.
            return this.Add(urlOfFile, ReadAll(file), null, null, null, DateTime.MinValue, DateTime.MinValue, parameters.CheckInComment, parameters.Overwrite);
        }

        public SPFile Add(string urlOfFile, byte[] file, SPFileCollectionAddParameters parameters)
        {
            // As with the stream overload, only CheckInComment and Overwrite are taken from the
            // parameters in this stub.
            return this.Add(urlOfFile, file, null, null, null, DateTime.MinValue, DateTime.MinValue, parameters.CheckInComment, parameters.Overwrite);
        }

        public SPFile Add(string urlOfFile, byte[] file, Hashtable properties)
        {
            return this.Add(urlOfFile, file, properties, false);
        }

        public SPFile Add(string urlOfFile, byte[] file, SPUser createdBy, SPUser modifiedBy, DateTime timeCreated, DateTime timeLastModified)
        {
            return this.Add(urlOfFile, file, null, createdBy, modifiedBy, timeCreated, timeLastModified, string.Empty, true);
        }

        public SPFile Add(string urlOfFile, byte[] file, Hashtable properties, SPUser createdBy, SPUser modifiedBy, DateTime timeCreated, DateTime timeLastModified, bool overwrite)
        {
            return this.Add(urlOfFile, file, properties, createdBy, modifiedBy, timeCreated, timeLastModified, string.Empty, overwrite);
        }

        public SPFile Add(string urlOfFile, Stream file, Hashtable properties, SPUser createdBy, SPUser modifiedBy, DateTime timeCreated, DateTime timeLastModified, string checkInComment, bool overwrite)
        {
            return this.Add(urlOfFile, ReadAll(file), properties, createdBy, modifiedBy, timeCreated, timeLastModified, checkInComment, overwrite);
        }

        /// <summary>Adds an empty page of the kind: a wiki page carries its "WikiField" (empty), a standard or form page a minimal page body.</summary>
        public SPFile Add(string urlOfFile, SPTemplateFileType templateFileType)
        {
            string page = templateFileType == SPTemplateFileType.WikiPage
                ? "<%@ Page Inherits=\"Microsoft.SharePoint.WebPartPages.WikiEditPage\" %>"
                : "<%@ Page Inherits=\"Microsoft.SharePoint.WebPartPages.WebPartPage\" %>";
            SPFile added = this.Add(urlOfFile, System.Text.Encoding.UTF8.GetBytes(page), null, false);
            if (templateFileType == SPTemplateFileType.WikiPage)
            {
                FarmStore.Write(f => added.Data.Properties["vti_setuppath"] = "DocumentTemplates\\wkpstd.aspx");
            }

            return added;
        }

        public SPFile Add(string urlOfFile, byte[] file, Hashtable properties, bool overwrite)
        {
            return this.Add(urlOfFile, file, properties, null, null, DateTime.MinValue, DateTime.MinValue, string.Empty, overwrite);
        }

        /// <summary>
        /// Stores the file in the folder (a name in the folder, or a web- or server-relative URL). An
        /// existing file is given the bytes as a new version when overwrite is set, else it is an error.
        /// Properties whose keys name fields of the list become the item's field values.
        /// </summary>
        internal SPFile Add(string urlOfFile, byte[] file, Hashtable properties, SPUser createdBy, SPUser modifiedBy, DateTime timeCreated, DateTime timeLastModified, string checkInComment, bool overwrite)
        {
            SPWeb web = this.folder.ParentWeb;
            string url = this.Relative(urlOfFile);
            FarmStore.Write(f =>
            {
                Locator.Found existing = Locator.Find(web, url);
                if (existing != null)
                {
                    if (existing.File == null || !overwrite)
                    {
                        throw new SPException("A file with the name " + Urls.Combine(web.ServerRelativeUrl, url) + " already exists.");
                    }

                    new SPFile(web, url).Save(file, properties, true, checkInComment, modifiedBy, timeLastModified);
                }
                else
                {
                    string parent = Urls.Parent(url);
                    Locator.Found parentFolder = Locator.Find(web, parent);
                    if (parentFolder == null || parentFolder.Folder == null)
                    {
                        throw new DirectoryNotFoundException("The folder " + Urls.Combine(web.ServerRelativeUrl, parent) + " does not exist.");
                    }

                    int userId = Content.CurrentUserId(web);
                    FileData data = new FileData { Name = Urls.Leaf(url), Url = url, Content = (byte[])file.Clone(), AuthorId = userId, ModifiedById = userId, CheckInComment = checkInComment ?? string.Empty };
                    ListData list = parentFolder.List;
                    if (list != null && (parentFolder.Item != null || object.ReferenceEquals(parentFolder.Folder, list.RootFolder)))
                    {
                        if (list.BaseType != (int)SPBaseType.DocumentLibrary)
                        {
                            throw new SPException("Files can only be added to a document library.");
                        }

                        ItemData item = Content.NewItem(web, list, parent, data.Name, SPFileSystemObjectType.File);
                        item.File = data;
                        data.UIVersion = item.UIVersion;
                        data.Level = item.UIVersion % 512 == 0 ? 1 : 2;
                        data.UniqueId = item.UniqueId;
                        if (list.ForceCheckout)
                        {
                            data.CheckedOutById = userId;
                            data.CheckedOutDate = DateTime.Now;
                            data.NeverCheckedIn = true;
                        }

                        if (properties != null)
                        {
                            foreach (DictionaryEntry entry in properties)
                            {
                                string key = entry.Key.ToString();
                                data.Properties[key] = entry.Value;
                                FieldData field = list.FindField(key == "vti_title" ? "Title" : key);
                                if (field != null && !field.ReadOnlyField)
                                {
                                    item.Values[field.InternalName] = ItemValues.Normalize(entry.Value);
                                }
                            }
                        }

                        Stamp(web.Site.Data, item, data, createdBy, modifiedBy, timeCreated, timeLastModified);
                    }
                    else
                    {
                        if (properties != null)
                        {
                            foreach (DictionaryEntry entry in properties)
                            {
                                data.Properties[entry.Key] = entry.Value;
                            }
                        }

                        web.Data.Files.Add(data);
                        Content.LogChange(web, null, null, SPChangeType.Add);
                    }
                }
            });
            return new SPFile(web, url);
        }

        /// <summary>
        /// SharePoint's internal upload (called by reflection): bytes or a stream, options, authors and
        /// times, properties as key/value pairs; returns the virus check status, its message and the ETag.
        /// </summary>
        internal SPFile AddStreamOrBytesInternal(string urlOfFile, Stream file, long fileSizeToSave, byte[] bytes, Library.PutFileOpt options, string createdBy, string modifiedBy, int createdById, int modifiedById, DateTime timeCreated, DateTime timeLastModified, object properties, string checkInComment, object checkedOutByColumnValues, object versionColumnValues, object transformInfo, SPFile.SPLockType lockType, string lockId, TimeSpan lockTimeout, bool refreshLock, out SPVirusCheckStatus virusCheckStatus, out string virusCheckMessage, out string etag, out bool ignoredItem)
        {
            byte[] content = bytes ?? ReadAll(file);
            Hashtable bag = null;
            object[] pairs = properties as object[];
            if (pairs != null)
            {
                bag = new Hashtable();
                for (int i = 0; i + 1 < pairs.Length; i += 2)
                {
                    bag[pairs[i]] = pairs[i + 1];
                }
            }

            SPWeb web = this.folder.ParentWeb;
            bool preserve = (options & Library.PutFileOpt.PFO_PreserveContentModify) != 0;
            SPUser author = preserve && createdById != 0 ? new SPUser(web, createdById) : preserve && createdBy != null ? web.EnsureUser(createdBy) : null;
            SPUser editor = preserve && modifiedById != 0 ? new SPUser(web, modifiedById) : preserve && modifiedBy != null ? web.EnsureUser(modifiedBy) : null;
            DateTime modified = (options & Library.PutFileOpt.PFO_UseTimeLastModifyParam) != 0 ? timeLastModified : DateTime.MinValue;
            SPFile added = this.Add(urlOfFile, content, bag, author, editor, timeCreated, modified, checkInComment, (options & Library.PutFileOpt.PFO_Overwrite) != 0);
            virusCheckStatus = SPVirusCheckStatus.NoVirus;
            virusCheckMessage = null;
            etag = "\"{" + added.UniqueId.ToString().ToUpperInvariant() + "}," + added.UIVersion + "\"";
            ignoredItem = false;
            return added;
        }

        public void Delete(string urlOfFile)
        {
            new SPFile(this.folder.ParentWeb, this.Relative(urlOfFile)).Delete();
        }

        public IEnumerator GetEnumerator()
        {
            return this.Files.GetEnumerator();
        }

        private static void Stamp(SiteData site, ItemData item, FileData data, SPUser createdBy, SPUser modifiedBy, DateTime timeCreated, DateTime timeLastModified)
        {
            if (createdBy != null)
            {
                data.AuthorId = createdBy.ID;
                item.Values["Author"] = Content.UserValue(site, createdBy.ID);
            }

            if (modifiedBy != null)
            {
                data.ModifiedById = modifiedBy.ID;
                item.Values["Editor"] = Content.UserValue(site, modifiedBy.ID);
            }

            if (timeCreated != DateTime.MinValue)
            {
                data.Created = timeCreated;
                item.Values["Created"] = timeCreated;
            }

            if (timeLastModified != DateTime.MinValue)
            {
                data.Modified = timeLastModified;
                item.Values["Modified"] = timeLastModified;
            }
        }

        private static byte[] ReadAll(Stream stream)
        {
            using (MemoryStream copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                return copy.ToArray();
            }
        }

        /// <summary>A web-relative URL from a name in this folder or a web- or server-relative URL.</summary>
        private string Relative(string url)
        {
            if (url.StartsWith("/", StringComparison.Ordinal) || url.Contains("://"))
            {
                return this.folder.ParentWeb.WebRelative(url);
            }

            url = url.Trim('/');
            if (this.folder.WebRelativeUrl.Length > 0 && url.StartsWith(this.folder.WebRelativeUrl + "/", StringComparison.OrdinalIgnoreCase))
            {
                return url;
            }

            return this.folder.WebRelativeUrl.Length == 0 ? url : this.folder.WebRelativeUrl + "/" + url;
        }
    }
}
