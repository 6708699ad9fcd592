// Stand-in for SharePoint Server 2013: the former versions of a file (oldest first; the current version is not among them).
using System;
using System.Collections;
using System.Linq;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint
{
    public class SPFileVersionCollection : IEnumerable
    {
        private readonly SPFile file;

        internal SPFileVersionCollection(SPFile file)
        {
            this.file = file;
        }

        public SPFile File
        {
            get { return this.file; }
        }

        public int Count
        {
            get { return this.file.Data.Versions.Count; }
        }

        public SPFileVersion this[int index]
        {
            get { return new SPFileVersion(this.file, this.file.Data.Versions.OrderBy(v => v.Id).ElementAt(index).Id); }
        }

        public SPFileVersion GetVersionFromID(int vid)
        {
            return this.file.Data.Versions.Any(v => v.Id == vid) ? new SPFileVersion(this.file, vid) : null;
        }

        public void DeleteByID(int vid)
        {
            this.Change(item => item.File.Versions.RemoveAll(v => v.Id == vid), item => item.Versions.RemoveAll(v => v.VersionId == vid));
        }

        public IEnumerator GetEnumerator()
        {
            return this.file.Data.Versions.OrderBy(v => v.Id).Select(v => new SPFileVersion(this.file, v.Id)).ToList().GetEnumerator();
        }

        private void Change(Action<ItemData> fileVersions, Action<ItemData> itemVersions)
        {
            FarmStore.Write(f =>
            {
                Locator.Found here = this.file.Found;
                if (here.Item != null)
                {
                    fileVersions(here.Item);
                    itemVersions(here.Item);
                }
                else
                {
                    fileVersions(new ItemData { File = here.File });
                }
            });
        }
    }
}
