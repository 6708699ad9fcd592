using System.Web.UI;
using System.Web.UI.WebControls;

namespace AldaTec.CopyMove.WebControls
{
    /// <summary>
    /// A control that renders one or two images positioned directly over each other.
    /// The first image is the item type, and the second is an overlay image like the
    /// one renderd to mark checked-out items.
    /// </summary>
    internal sealed class ItemTypeImage : WebControl
    {
        public ItemTypeImage()
        {
        }

        public string ImageUrl
        {
            get;set;
        }

        public string OverlayImageUrl
        {
            get;set;
        }

        public string AlternateText
        {
            get;set;
        }

        /// <summary>
        /// Writes only bare img tags; stacking the overlay on the type icon relies on the
        /// ms-vb-icon-overlay class, so a page without that style shows the two images side by
        /// side.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            if (!string.IsNullOrEmpty(ImageUrl))
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Src, ImageUrl);
                writer.AddAttribute(HtmlTextWriterAttribute.Alt, AlternateText ?? "");
                writer.RenderBeginTag(HtmlTextWriterTag.Img);
                writer.RenderEndTag();
            }

            // The overlay gets an empty alt because the first image's alternate text already names
            // the item.
            if (!string.IsNullOrEmpty(OverlayImageUrl))
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Src, OverlayImageUrl);
                writer.AddAttribute(HtmlTextWriterAttribute.Alt, "");
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "ms-vb-icon-overlay");
                writer.RenderBeginTag(HtmlTextWriterTag.Img);
                writer.RenderEndTag();
            }
        }
    }
}
