// Stand-in for SharePoint Server 2013: a document library.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint
{
    public class SPDocumentLibrary : SPList
    {
        internal SPDocumentLibrary(SPWeb web, Guid id)
            : base(web, id)
        {
        }

        /// <summary>The files of the library that are checked out and were never checked in (uploaded while check-out is required).</summary>
        public IList<SPCheckedOutFile> CheckedOutFiles
        {
            get { return this.Data.Items.Where(i => i.File != null && i.File.CheckedOutById != 0 && i.File.NeverCheckedIn).Select(i => new SPCheckedOutFile(this, i.Id)).ToList(); }
        }
    }
}
