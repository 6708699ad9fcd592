// Stand-in for SharePoint Server 2013: the text box of SharePoint's input forms.
using System.Web.UI.WebControls;

namespace Microsoft.SharePoint.WebControls
{
    public class InputFormTextBox : TextBox
    {
        public bool RichText { get; set; }

        public SPRichTextMode RichTextMode { get; set; }
    }
}
