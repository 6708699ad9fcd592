// Stand-in for SharePoint Server 2013: how a choice field is edited.
namespace Microsoft.SharePoint
{
    public enum SPChoiceFormatType
    {
        Dropdown = 0,
        RadioButtons = 1
    }
}
