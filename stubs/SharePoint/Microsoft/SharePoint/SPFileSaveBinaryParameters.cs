// Stand-in for SharePoint Server 2013: the options of saving new content into a file.
namespace Microsoft.SharePoint
{
    /// <summary>Check-in comment, required field check, whether a version is made, and (non-public, set by migration code) who and when.</summary>
    public class SPFileSaveBinaryParameters
    {
        public string CheckInComment { get; set; }

        public bool CheckRequiredFields { get; set; }

        public bool CreateVersion { get; set; }

        internal SPUser ModifiedBy { get; set; }

        internal System.DateTime TimeLastModified { get; set; }

        internal bool IsMigrate { get; set; }
    }
}
