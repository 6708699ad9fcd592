/*
 * Renders an optional inline image followed by an optional text span. Each part is left out when
 * its property is null or empty, so with both empty nothing is written.
 */
using System;
using System.Web.UI;

using AldaTec.Common;

namespace AldaTec.Platform.WebControls {
    public class ImageLabel : BRIRERELWebControl {

        public ImageLabel() {
        }

        public string Text {
            get {
                return _Text;
            }
            set {
                _Text = value;
            }
        }

        public string ImageUrl {
            get {
                return _ImageUrl;
            }
            set {
                _ImageUrl = value;
            }
        }

        protected override void Render(HtmlTextWriter writer) {
            // image
            if (!string.IsNullOrEmpty(_ImageUrl)) {
                string imageUrl = _ImageUrl;
                // A bare file name with no "/" is looked up under /_layouts/15/brirerel, e.g. "ok.png"
                // becomes "/_layouts/15/brirerel/ok.png".
                if (imageUrl.IndexOf('/') == -1) {
                    imageUrl = Url.Combine("/_layouts/15/brirerel", imageUrl);
                }

                // Alt is empty, and the style aligns the icon with the text and leaves 6px before
                // it.
                writer.AddAttribute(HtmlTextWriterAttribute.Src, imageUrl);
                writer.AddAttribute(HtmlTextWriterAttribute.Alt, "");
                writer.AddAttribute(HtmlTextWriterAttribute.Style, "vertical-align:middle;margin-right:6px");
                writer.RenderBeginTag(HtmlTextWriterTag.Img);
                writer.RenderEndTag();
            }

            // text + css
            if (!string.IsNullOrEmpty(_Text)) {
                // CssClass goes only on the span; the image keeps its fixed inline style.
                if (!string.IsNullOrEmpty(CssClass)) {
                    writer.AddAttribute(HtmlTextWriterAttribute.Class, CssClass);
                }

                writer.RenderBeginTag(HtmlTextWriterTag.Span);
                writer.Write(_Text);
                writer.RenderEndTag();
            }
        }

        /// <summary>
        /// These are plain fields, not view state, so values set in code have to be set again on
        /// each request.
        /// </summary>
        private string _Text, _ImageUrl;
    }
}
