// Stand-in for SharePoint Server 2013: the result of the virus check of an uploaded file.
namespace Microsoft.SharePoint
{
    public enum SPVirusCheckStatus
    {
        NoVirus = 0,
        Cleaned = 1,
        Skipped_UploadSizeExceeded = 2,
        InfectedAndNotCleaned = 3,
        Timeout = 4
    }
}
