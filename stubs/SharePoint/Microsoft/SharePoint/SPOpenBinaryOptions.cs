// Stand-in for SharePoint Server 2013: options for reading a file's bytes.
namespace Microsoft.SharePoint
{
    public enum SPOpenBinaryOptions
    {
        None = 0,
        SkipVirusScan = 1,
        Unprotected = 2
    }
}
