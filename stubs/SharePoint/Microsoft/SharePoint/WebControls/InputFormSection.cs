// Stand-in for SharePoint Server 2013: a titled section of SharePoint's input forms, holding its controls.
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Microsoft.SharePoint.WebControls
{
    [ParseChildren(false)]
    [PersistChildren(true)]
    public class InputFormSection : WebControl
    {
        public InputFormSection() : base(HtmlTextWriterTag.Fieldset)
        {
        }

        public string Title { get; set; }

        /// <summary>
        /// Never rendered in this stub, while SharePoint's section shows it with the title.
        /// </summary>
        public string Description { get; set; }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            if (!string.IsNullOrEmpty(this.Title))
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Legend);
                writer.WriteEncodedText(this.Title);
                writer.RenderEndTag();
            }

            base.RenderContents(writer);
        }
    }
}
