// Stand-in for SharePoint Server 2013: a former version of a file with its bytes.
using System;
using System.IO;
using System.Linq;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint
{
    public class SPFileVersion
    {
        private readonly SPFile file;
        private readonly int id;

        internal SPFileVersion(SPFile file, int id)
        {
            this.file = file;
            this.id = id;
        }

        internal FileVersionData Data
        {
            get { return this.file.Data.Versions.First(v => v.Id == this.id); }
        }

        public int ID
        {
            get { return this.id; }
        }

        public SPFile File
        {
            get { return this.file; }
        }

        public string VersionLabel
        {
            get { return Content.VersionLabel(this.id); }
        }

        public DateTime Created
        {
            get { return this.Data.Created; }
        }

        public SPUser CreatedBy
        {
            get { return this.Data.CreatedById == 0 ? null : new SPUser(this.file.Web, this.Data.CreatedById); }
        }

        public string CheckInComment
        {
            get { return this.Data.CheckInComment; }
        }

        public SPFileLevel Level
        {
            get { return (SPFileLevel)this.Data.Level; }
        }

        public long Length
        {
            get { return this.Data.Content.LongLength; }
        }

        public long Size
        {
            get { return this.Data.Content.LongLength; }
        }

        /// <summary>The version's URL relative to the web: _vti_history/&lt;id&gt;/&lt;file url&gt;.</summary>
        public string Url
        {
            get { return "_vti_history/" + this.id + "/" + this.file.Url; }
        }

        public System.Collections.Hashtable Properties
        {
            get { return this.Data.Properties; }
        }

        public byte[] OpenBinary()
        {
            return (byte[])this.Data.Content.Clone();
        }

        public Stream OpenBinaryStream()
        {
            return new MemoryStream(this.OpenBinary(), false);
        }

        public void Delete()
        {
            this.file.Versions.DeleteByID(this.id);
        }
    }
}
