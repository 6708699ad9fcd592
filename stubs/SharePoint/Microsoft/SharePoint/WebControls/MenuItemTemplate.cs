// Stand-in for SharePoint Server 2013: an entry of SharePoint's menus (rendered as a link that runs its command).
using System.Web;
using System.Web.UI;

namespace Microsoft.SharePoint.WebControls
{
    public class MenuItemTemplate : Control
    {
        public string Text { get; set; }

        public string Description { get; set; }

        public string ImageUrl { get; set; }

        public string ClientOnClickNavigateUrl { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Href, this.ClientOnClickNavigateUrl ?? "#");
            writer.AddAttribute(HtmlTextWriterAttribute.Title, this.Description ?? string.Empty);
            writer.AddAttribute("class", "ms-menuitem");
            writer.RenderBeginTag(HtmlTextWriterTag.A);
            if (!string.IsNullOrEmpty(this.ImageUrl))
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Src, this.ImageUrl);
                writer.AddAttribute(HtmlTextWriterAttribute.Alt, string.Empty);
                writer.RenderBeginTag(HtmlTextWriterTag.Img);
                writer.RenderEndTag();
            }

            writer.Write(HttpUtility.HtmlEncode(this.Text ?? string.Empty));
            writer.RenderEndTag();
        }
    }
}
