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

        public string DocumentTemplateUrl
        {
            get { return this.Data.DocumentTemplateUrl; }
        }

        /// <summary>The files of the library checked out by their users.</summary>
        public IList<SPCheckedOutFile> CheckedOutFiles
        {
            get { return this.Data.Items.Where(i => i.File != null && i.File.CheckedOutById != 0).Select(i => new SPCheckedOutFile(this, i.Id)).ToList(); }
        }
    }
}
