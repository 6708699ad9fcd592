// Stand-in for SharePoint Server 2013: a handle on a file (its bytes, version, check-out state and versions), found by URL.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint
{
    public class SPFile
    {
        private readonly SPWeb web;
        private string url;
        private Locator.Found found;
        private int generation;
        private SPListItem item;

        internal SPFile(SPWeb web, string webRelativeUrl)
        {
            this.web = web;
            this.url = (webRelativeUrl ?? string.Empty).Trim('/');
        }

        public enum SPLockType
        {
            None = 0,
            Exclusive = 1,
            Shared = 2
        }

        public enum SPCheckOutType
        {
            Online = 0,
            Offline = 1,
            None = 2
        }

        public enum SPCheckOutStatus
        {
            None = 0,
            ShortTerm = 1,
            LongTerm = 2,
            ShortTermOffline = 3,
            LongTermOffline = 4
        }

        internal Locator.Found Found
        {
            get
            {
                if (this.found == null || this.generation != FarmStore.Generation)
                {
                    this.found = Locator.Find(this.web, this.url);
                    this.generation = FarmStore.Generation;
                }

                return this.found != null && this.found.File != null ? this.found : null;
            }
        }

        internal FileData Data
        {
            get
            {
                Locator.Found f = this.Found;
                if (f == null)
                {
                    throw new FileNotFoundException("The file " + this.ServerRelativeUrl + " does not exist.");
                }

                return f.File;
            }
        }

        public bool Exists
        {
            get { return this.Found != null; }
        }

        public SPWeb Web
        {
            get { return this.web; }
        }

        public string Name
        {
            get { return Urls.Leaf(this.url); }
        }

        public string Title
        {
            get
            {
                SPListItem item = this.Item;
                object title = item == null ? null : item["Title"];
                return title == null ? string.Empty : title.ToString();
            }
        }

        /// <summary>The file's URL relative to its web.</summary>
        public string Url
        {
            get { return this.url; }
        }

        public string ServerRelativeUrl
        {
            get { return Urls.Combine(this.web.ServerRelativeUrl, this.url); }
        }

        public Guid UniqueId
        {
            get { return this.Data.UniqueId; }
        }

        public SPFolder ParentFolder
        {
            get { return new SPFolder(this.web, Urls.Parent(this.url)); }
        }

        public SPListItem Item
        {
            get
            {
                Locator.Found f = this.Found;
                if (f == null || f.Item == null)
                {
                    return null;
                }

                if (this.item == null || this.item.ID != f.Item.Id || this.item.ParentList.ID != f.List.Id)
                {
                    this.item = new SPListItem(SPList.Create(this.web, f.List), f.Item.Id);
                }

                return this.item;
            }
        }

        public long Length
        {
            get { return this.Data.Content.LongLength; }
        }

        public long TotalLength
        {
            get { return this.Data.Content.LongLength + this.Data.Versions.Sum(v => (long)v.Content.Length); }
        }

        public DateTime TimeCreated
        {
            get { return this.Data.Created; }
        }

        public DateTime TimeLastModified
        {
            get { return this.Data.Modified; }
        }

        public SPUser Author
        {
            get { return this.Data.AuthorId == 0 ? null : new SPUser(this.web, this.Data.AuthorId); }
        }

        public SPUser ModifiedBy
        {
            get { return this.Data.ModifiedById == 0 ? null : new SPUser(this.web, this.Data.ModifiedById); }
        }

        public int UIVersion
        {
            get { return this.Data.UIVersion; }
        }

        public string UIVersionLabel
        {
            get { return Content.VersionLabel(this.Data.UIVersion); }
        }

        /// <summary>Whether the file is in a document library (not outside lists).</summary>
        public bool InDocumentLibrary
        {
            get
            {
                Locator.Found f = this.Found;
                return f != null && f.Item != null && f.List.BaseType == (int)SPBaseType.DocumentLibrary;
            }
        }

        public SPLockType LockType
        {
            // This stub always reports no lock, unlike SharePoint, where LockType reports the
            // exclusive or shared lock actually held on the file.
            get { return SPLockType.None; }
        }

        public SPFileLevel Level
        {
            get { return this.Data.CheckedOutById != 0 ? SPFileLevel.Checkout : (SPFileLevel)this.Data.Level; }
        }

        public string CheckInComment
        {
            get { return this.Data.CheckInComment; }
        }

        public SPCheckOutType CheckOutType
        {
            // While the file is checked out, this stub always reports an online check-out, unlike
            // SharePoint, which can also report an offline one.
            get { return this.Data.CheckedOutById == 0 ? SPCheckOutType.None : SPCheckOutType.Online; }
        }

        public SPCheckOutStatus CheckOutStatus
        {
            // While the file is checked out, this stub always reports a long-term check-out,
            // unlike SharePoint, which can also report short-term and offline states.
            get { return this.Data.CheckedOutById == 0 ? SPCheckOutStatus.None : SPCheckOutStatus.LongTerm; }
        }

        public DateTime CheckedOutDate
        {
            get { return this.Data.CheckedOutDate; }
        }

        public SPCustomizedPageStatus CustomizedPageStatus
        {
            get { return (SPCustomizedPageStatus)this.Data.CustomizedPageStatus; }
        }

        public Hashtable Properties
        {
            get { return this.Data.Properties; }
        }

        public SPAudit Audit
        {
            get { return new SPAudit(this.web.Site, this.UniqueId.ToString(), SPAuditItemType.Document, this.ServerRelativeUrl); }
        }

        public SPFileVersionCollection Versions
        {
            get { return new SPFileVersionCollection(this); }
        }

        public Microsoft.SharePoint.WebPartPages.SPLimitedWebPartManager GetLimitedWebPartManager(System.Web.UI.WebControls.WebParts.PersonalizationScope scope)
        {
            // The scope argument is ignored in this stub, unlike SharePoint, where it selects
            // whether shared or per-user personalization is loaded.
            return new Microsoft.SharePoint.WebPartPages.SPLimitedWebPartManager(this, 0);
        }

        /// <summary>The library of the file, or null.</summary>
        public SPDocumentLibrary DocumentLibrary
        {
            get
            {
                Locator.Found f = this.Found;
                return f != null && f.List != null && f.List.BaseType == (int)SPBaseType.DocumentLibrary ? (SPDocumentLibrary)SPList.Create(this.web, f.List) : null;
            }
        }

        /// <summary>The file's bytes; for the user who has it checked out, the bytes saved since.</summary>
        public byte[] OpenBinary()
        {
            FileData file = this.Data;
            if (file.CheckedOutById != 0 && file.CheckedOutContent != null && this.web.Site.Data.FindUser(file.CheckedOutById).LoginName == this.web.Site.LoginName)
            {
                return (byte[])file.CheckedOutContent.Clone();
            }

            return (byte[])file.Content.Clone();
        }

        public Stream OpenBinaryStream()
        {
            return new MemoryStream(this.OpenBinary(), false);
        }

        public void SaveBinary(byte[] file)
        {
            this.SaveBinary(file, true);
        }

        public void SaveBinary(byte[] file, bool checkRequiredFields)
        {
            // checkRequiredFields is ignored in this stub, unlike SharePoint, where true makes the
            // save check the item's required fields.
            this.Save(file, null);
        }

        public void SaveBinary(Stream file)
        {
            using (MemoryStream copy = new MemoryStream())
            {
                file.CopyTo(copy);
                this.SaveBinary(copy.ToArray());
            }
        }

        public void SaveBinary(Stream file, bool checkRequiredFields)
        {
            // checkRequiredFields is ignored here as well, so the stream is saved exactly as
            // SaveBinary(Stream) saves it.
            this.SaveBinary(file);
        }

        public void SaveBinary(Stream file, SPFileSaveBinaryParameters parameters)
        {
            using (MemoryStream copy = new MemoryStream())
            {
                file.CopyTo(copy);
                this.SaveBinary(copy.ToArray(), parameters);
            }
        }

        /// <summary>New bytes with the options: without CreateVersion the current version is overwritten; a migration keeps the given editor and time.</summary>
        public void SaveBinary(byte[] file, SPFileSaveBinaryParameters parameters)
        {
            this.Save(file, null, parameters.CreateVersion, parameters.CheckInComment, parameters.IsMigrate ? parameters.ModifiedBy : null, parameters.IsMigrate ? parameters.TimeLastModified : DateTime.MinValue);
        }

        /// <summary>Writes the file's property bag.</summary>
        public void Update()
        {
            Hashtable properties = this.Data.Properties;
            FarmStore.Write(f => this.Data.Properties = properties);
        }

        public void CheckOut()
        {
            FarmStore.Write(f =>
            {
                FileData file = this.Data;
                int user = Content.CurrentUserId(this.web);
                if (file.CheckedOutById != 0 && file.CheckedOutById != user)
                {
                    throw new SPException("The file \"" + this.ServerRelativeUrl + "\" is checked out for editing by " + new SPUser(this.web, file.CheckedOutById).LoginName + ".");
                }

                file.CheckedOutById = user;
                file.CheckedOutDate = DateTime.Now;
            });
        }

        /// <summary>Checks the file in: a new minor or major version, or the same version overwritten.</summary>
        public void CheckIn(string comment, SPCheckinType checkinType)
        {
            FarmStore.Write(f =>
            {
                Locator.Found here = this.Found;
                FileData file = this.Data;
                if (file.CheckedOutById == 0)
                {
                    throw new SPException("The file " + this.ServerRelativeUrl + " is not checked out.");
                }

                file.CheckedOutById = 0;
                file.NeverCheckedIn = false;
                if (here.Item != null && checkinType != SPCheckinType.OverwriteCheckIn)
                {
                    Content.NextVersion(here.List, here.Item, checkinType == SPCheckinType.MajorCheckIn);
                }

                file.CheckInComment = comment ?? string.Empty;
                if (file.CheckedOutContent != null)
                {
                    file.Content = file.CheckedOutContent;
                    file.CheckedOutContent = null;
                }
            });
        }

        public void UndoCheckOut()
        {
            FarmStore.Write(f =>
            {
                this.Data.CheckedOutById = 0;
                this.Data.CheckedOutContent = null;
            });
        }

        /// <summary>Publishes the current minor version as the next major version.</summary>
        public void Publish(string comment)
        {
            FarmStore.Write(f =>
            {
                Locator.Found here = this.Found;
                FileData file = this.Data;
                if (file.UIVersion % 512 == 0)
                {
                    throw new SPException("The file " + this.ServerRelativeUrl + " has no draft version to publish.");
                }

                file.CheckInComment = comment ?? string.Empty;
                if (here.Item != null)
                {
                    Content.NextVersion(here.List, here.Item, true);
                    here.Item.ModerationStatus = here.List.EnableModeration ? 2 : 0;
                }
            });
        }

        public void Delete()
        {
            this.Remove(false);
        }

        public Guid Recycle()
        {
            return this.Remove(true);
        }

        public void MoveTo(string newUrl, bool bOverWrite)
        {
            this.MoveTo(newUrl, bOverWrite ? SPMoveOperations.Overwrite : SPMoveOperations.None);
        }

        public void MoveTo(string newUrl, SPMoveOperations flags)
        {
            string target = this.web.WebRelative(newUrl);
            FarmStore.Write(f =>
            {
                Locator.Found here = this.Found;
                FileData file = this.Data;
                Locator.Found there = Locator.Find(this.web, target);
                if (there != null)
                {
                    if ((flags & SPMoveOperations.Overwrite) == 0 || there.File == null)
                    {
                        throw new SPException("A file with the name " + target + " already exists.");
                    }

                    new SPFile(this.web, target).Delete();
                }

                ListData targetList = Locator.ListFor(this.web.Data, Urls.Parent(target));
                if (here.Item != null && targetList != null && object.ReferenceEquals(targetList, here.List))
                {
                    Content.MoveItem(here.List, here.Item, Urls.Parent(target), Urls.Leaf(target));
                    Content.LogChange(this.web, here.List, here.Item, SPChangeType.Rename);
                }
                else
                {
                    new SPFolder(this.web, Urls.Parent(target)).Files.Add(target, file.Content, true);
                    this.Remove(false);
                }
            });
            this.url = target;
        }

        public void CopyTo(string strNewUrl)
        {
            this.CopyTo(strNewUrl, false);
        }

        /// <summary>Copies the file's bytes and its item's field values to the URL (server- or web-relative).</summary>
        public void CopyTo(string strNewUrl, bool bOverWrite)
        {
            string target = this.web.WebRelative(strNewUrl);
            FarmStore.Write(f =>
            {
                SPFile copy = new SPFolder(this.web, Urls.Parent(target)).Files.Add(target, this.Data.Content, bOverWrite);
                Locator.Found here = this.Found;
                Locator.Found there = copy.Found;
                if (here.Item != null && there.Item != null)
                {
                    foreach (var value in here.Item.Values.Where(v => !there.Item.Values.ContainsKey(v.Key) || v.Key == "Title"))
                    {
                        there.Item.Values[value.Key] = value.Value;
                    }

                    there.Item.Values["_CopySource"] = this.web.Site.MakeFullUrl(this.ServerRelativeUrl);
                }
            });
        }

        public override string ToString()
        {
            return this.url;
        }

        /// <summary>New bytes for the file: checked out, the checked-out copy is overwritten; else a new version.</summary>
        internal void Save(byte[] bytes, Hashtable properties)
        {
            this.Save(bytes, properties, true, null, null, DateTime.MinValue);
        }

        internal void Save(byte[] bytes, Hashtable properties, bool createVersion, string checkInComment, SPUser modifiedBy, DateTime modified)
        {
            FarmStore.Write(f =>
            {
                Locator.Found here = this.Found;
                FileData file = this.Data;
                if (here.Item != null && file.CheckedOutById == 0 && here.List.ForceCheckout)
                {
                    throw new SPFileCheckOutException("The file " + this.ServerRelativeUrl + " must be checked out before it can be changed.");
                }

                if (here.Item != null && file.CheckedOutById == 0 && createVersion)
                {
                    Content.NextVersion(here.List, here.Item, false);
                }

                if (file.CheckedOutById != 0)
                {
                    file.CheckedOutContent = (byte[])bytes.Clone();
                }
                else
                {
                    file.Content = (byte[])bytes.Clone();
                }

                file.Modified = modified != DateTime.MinValue ? modified : DateTime.Now;
                file.ModifiedById = modifiedBy != null ? modifiedBy.ID : Content.CurrentUserId(this.web);
                if (checkInComment != null)
                {
                    file.CheckInComment = checkInComment;
                }

                if (properties != null)
                {
                    foreach (DictionaryEntry entry in properties)
                    {
                        file.Properties[entry.Key] = entry.Value;
                    }
                }

                Content.LogChange(this.web, here.List, here.Item, SPChangeType.Update);
                if (here.Item != null)
                {
                    here.Item.Values["Modified"] = file.Modified;
                    here.Item.Values["Editor"] = Content.UserValue(this.web.Site.Data, file.ModifiedById);
                }
            });
        }

        private Guid Remove(bool recycle)
        {
            Guid id = Guid.Empty;
            FarmStore.Write(f =>
            {
                Locator.Found here = this.Found;
                if (here == null)
                {
                    throw new FileNotFoundException("The file " + this.ServerRelativeUrl + " does not exist.");
                }

                if (here.Item != null)
                {
                    id = Content.RemoveItem(this.web, here.List, here.Item, recycle);
                }
                else
                {
                    this.web.Data.Files.Remove(here.File);
                }
            });
            return id;
        }
    }
}
