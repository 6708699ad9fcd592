// Stand-in for SharePoint Server 2013: the field control of external data (Business Data) fields.
namespace Microsoft.SharePoint.WebControls
{
    public class BusinessDataFieldControl : BaseFieldControl
    {
    }
}
