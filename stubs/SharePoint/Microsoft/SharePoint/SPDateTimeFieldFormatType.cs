// Stand-in for SharePoint Server 2013: whether a date field shows the time.
namespace Microsoft.SharePoint
{
    public enum SPDateTimeFieldFormatType
    {
        DateOnly = 0,
        DateTime = 1
    }
}
