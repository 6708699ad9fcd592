// Stand-in for SharePoint Server 2013: the options of SPFile.SaveBinary (the migration values have non-public setters, as in SharePoint).
using System;

namespace Microsoft.SharePoint
{
    public sealed class SPFileSaveBinaryParameters
    {
        public SPFileSaveBinaryParameters()
        {
            this.CreateVersion = true;
        }

        public string CheckInComment { get; set; }

        public bool CheckRequiredFields { get; set; }

        public bool CreateVersion { get; set; }

        internal SPUser ModifiedBy { get; set; }

        internal DateTime TimeLastModified { get; set; }

        internal bool IsMigrate { get; set; }
    }
}
