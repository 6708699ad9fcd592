/*
 * Renders an error line for a two-column form layout, and only when ErrorMessage is set. It writes
 * a table row spanning both columns that holds a nested one-row table. That table has an optional
 * icon cell and a red message cell whose text is HTML-encoded.
 */
using System.Web.UI;

using Microsoft.SharePoint.Utilities;

namespace AldaTec.Platform.WebControls {
    public class InputFormError : BRIRERELWebControl {

        public InputFormError() {
        }

        public string ErrorImageUrl {
            get { return _ErrorImageUrl; }
            set { _ErrorImageUrl = value; }
        }

        public string ErrorMessage {
            get { return _ErrorMessage; }
            set { _ErrorMessage = value; }
        }

        protected override void Render(HtmlTextWriter writer) {
            if (!string.IsNullOrEmpty(_ErrorMessage)) {
                RenderBeginErrorMessage(writer);
            }
        }

        private void RenderBeginErrorMessage(HtmlTextWriter output) {
            // The outer row is opened before the colspan attribute is added, because AddAttribute
            // applies to the next tag begun, which here is the cell.
            output.RenderBeginTag(HtmlTextWriterTag.Tr);
            output.AddAttribute(HtmlTextWriterAttribute.Colspan, "2");
            output.RenderBeginTag(HtmlTextWriterTag.Td);
            output.AddAttribute(HtmlTextWriterAttribute.Style, "margin-bottom:10px");
            output.RenderBeginTag(HtmlTextWriterTag.Table);
            output.RenderBeginTag(HtmlTextWriterTag.Tr);

            // The icon is drawn only when the URL is non-empty and its protocol passes
            // SPUrlUtility.IsProtocolAllowed; otherwise the message cell stands alone.
            if (!string.IsNullOrEmpty(_ErrorImageUrl) && SPUrlUtility.IsProtocolAllowed(_ErrorImageUrl)) {
                output.AddAttribute("class", "ms-authoringcontrols");
                output.AddAttribute(HtmlTextWriterAttribute.Style, "padding-right:5px");
                output.AddAttribute(HtmlTextWriterAttribute.Valign, "top");
                output.RenderBeginTag(HtmlTextWriterTag.Td);
                output.AddAttribute(HtmlTextWriterAttribute.Alt, "");
                // The URL is marked as not to be encoded, then attribute-encoded once for the src
                // value.
                output.AddAttribute(HtmlTextWriterAttribute.Src, SPHttpUtility.HtmlUrlAttributeEncode(
                    SPHttpUtility.NoEncode(_ErrorImageUrl)));
                output.RenderBeginTag(HtmlTextWriterTag.Img);
                output.RenderEndTag();
                output.RenderEndTag();
            }

            output.AddAttribute("class", "ms-authoringcontrols");
            output.AddAttribute(HtmlTextWriterAttribute.Style, "color:red");
            output.RenderBeginTag(HtmlTextWriterTag.Td);
            output.Write(SPHttpUtility.HtmlEncode(_ErrorMessage));
            output.RenderEndTag();

            // These four calls close the inner row, the inner table, the outer cell and the outer
            // row, in reverse order of opening.
            output.RenderEndTag();
            output.RenderEndTag();
            output.RenderEndTag();
            output.RenderEndTag();
        }

        private string _ErrorImageUrl, _ErrorMessage;
    }

}
