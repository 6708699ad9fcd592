// Stand-in for SharePoint Server 2013: a literal that encodes its text.
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Microsoft.SharePoint.WebControls
{
    public class EncodedLiteral : Literal
    {
        public SPEncodeMethod EncodeMethod { get; set; }

        protected override void Render(HtmlTextWriter output)
        {
            switch (this.EncodeMethod)
            {
                case SPEncodeMethod.NoEncode:
                    output.Write(this.Text);
                    break;
                case SPEncodeMethod.EcmaScriptStringLiteralEncode:
                    output.Write(HttpUtility.JavaScriptStringEncode(this.Text));
                    break;
                case SPEncodeMethod.HtmlEncodeAllowSimpleTextFormatting:
                    output.Write(HttpUtility.HtmlEncode(this.Text).Replace("\n", "<br/>"));
                    break;
                default:
                    output.Write(HttpUtility.HtmlEncode(this.Text));
                    break;
            }
        }
    }
}
