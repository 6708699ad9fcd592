// Stand-in for SharePoint Server 2013: how a file is checked in.
namespace Microsoft.SharePoint
{
    public enum SPCheckinType
    {
        MinorCheckIn = 0,
        MajorCheckIn = 1,
        OverwriteCheckIn = 2
    }
}
