// Stand-in for SharePoint Server 2013: the stage of a recycle bin entry.
namespace Microsoft.SharePoint
{
    public enum SPRecycleBinStage
    {
        Invalid = 0,
        FirstStage = 1,
        SecondStage = 2
    }
}
