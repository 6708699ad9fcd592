// Stand-in for SharePoint Server 2013: the field control of text fields.
namespace Microsoft.SharePoint.WebControls
{
    public class TextField : BaseFieldControl
    {
    }
}
