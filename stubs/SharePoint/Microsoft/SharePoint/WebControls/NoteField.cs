// Stand-in for SharePoint Server 2013: the field control of multi-line text fields.
namespace Microsoft.SharePoint.WebControls
{
    using System.Web.UI;
    using System.Web.UI.WebControls;

    public class NoteField : BaseFieldControl
    {
        protected override void CreateInputs(Control container)
        {
            container.Controls.Add(new TextBox { ID = "TextField", TextMode = TextBoxMode.MultiLine, Rows = 4 });
        }
    }
}
