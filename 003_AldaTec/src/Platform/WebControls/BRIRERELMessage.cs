/*
 * Renders a message as a one-row HTML table with an optional icon, and only when Text is
 * non-empty. Text, Type and Icon come from the constructors, the properties or SetError. Render
 * writes an icon cell through RenderIcon, whose image path GetIconUrl builds from Type and Icon
 * under the current SharePoint web, followed by a text cell styled by CssClass and shown in red
 * for errors.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;

using AldaTec.Common;

namespace AldaTec.Platform.WebControls
{
    /// <summary>
    /// Represents a custom web server control.
    /// </summary>
    public class BRIRERELMessage : BRIRERELWebControl
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        public BRIRERELMessage()
        {
        }
        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="text"></param>
        public BRIRERELMessage(string text)
        {
            // Type keeps its field default here; only the two-argument constructor, the Type
            // setter and SetError assign it.
            this.text = text;
        }
        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="type"></param>
        public BRIRERELMessage(string text, BRIRERELMessageType type)
        {
            this.text = text;
            this.type = type;
        }

        #endregion Constructor

        #region Properties

        #region Text

        private string text;
        public string Text
        {
            get { return text; }
            set { text = value; }
        }
        #endregion Text
        #region Type

        private BRIRERELMessageType type;
        public BRIRERELMessageType Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
            }
        }

        #endregion Type
        #region Icon

        /// <summary>
        /// Defaults to Small, so the icon file name ends in 16 unless Icon changes; None suppresses
        /// the icon cell entirely.
        /// </summary>
        private BRIRERELMessageIcon icon = BRIRERELMessageIcon.Small;
        public BRIRERELMessageIcon Icon
        {
            get { return icon; }
            set { icon = value; }
        }
        #endregion Icon

        #endregion Properties

        #region Methods

        /// <summary>
        /// Sets the text and the Error type together, leaving Icon and CssClass as they are, so the
        /// next render shows red text with the Error icon unless Icon is None.
        /// </summary>
        public void SetError(string text)
        {
            this.text = text;
            this.type = BRIRERELMessageType.Error;
        }

        /// <summary>
        /// Sends server control content to a provided <see cref="T:System.Web.UI.HtmlTextWriter"></see> object, which writes the content to be rendered on the client.
        /// </summary>
        /// <param name="writer">The <see cref="T:System.Web.UI.HtmlTextWriter"></see> object that receives the server control content.</param>
        protected override void Render(HtmlTextWriter writer)
        {
            // A null or empty text renders nothing at all, not even the table.
            if (!string.IsNullOrEmpty(this.text))
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "0");
                writer.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "0");
                writer.AddAttribute(HtmlTextWriterAttribute.Border, "0");
                writer.AddAttribute(HtmlTextWriterAttribute.Style, "margin-top:5px;margin-bottom:5px");
                writer.RenderBeginTag(HtmlTextWriterTag.Table);
                writer.RenderBeginTag(HtmlTextWriterTag.Tr);

                // icon part
                if (icon != BRIRERELMessageIcon.None)
                {
                    // Must run before the text cell's attributes are added, because AddAttribute
                    // queues attributes for the next RenderBeginTag; adding them earlier would put
                    // them on the icon cell.
                    RenderIcon(writer);
                }

                // text
                if (!string.IsNullOrEmpty(CssClass))
                {
                    // CssClass replaces the default "ms-descriptiontext" class rather than adding
                    // to it.
                    writer.AddAttribute(HtmlTextWriterAttribute.Class, CssClass);
                }
                else
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Class, "ms-descriptiontext");
                }
                if (type == BRIRERELMessageType.Error)
                {
                    // Only Error gets an inline red color; the other types differ only in their
                    // icon.
                    writer.AddAttribute(HtmlTextWriterAttribute.Style, "color:red");
                }
                writer.RenderBeginTag(HtmlTextWriterTag.Td);
                writer.Write(this.text);
                writer.RenderEndTag();

                // Closes the row and then the table.
                writer.RenderEndTag();
                writer.RenderEndTag();
            }
        }

        private void RenderIcon(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Valign, "top");
            writer.AddAttribute(HtmlTextWriterAttribute.Style, "padding-right:10px");
            writer.RenderBeginTag(HtmlTextWriterTag.Td);

            // The image gets an empty alt, and its cell is top-aligned with right padding so the
            // text sits beside it.
            writer.AddAttribute(HtmlTextWriterAttribute.Src, GetIconUrl());
            writer.AddAttribute(HtmlTextWriterAttribute.Alt, string.Empty);
            writer.RenderBeginTag(HtmlTextWriterTag.Img);
            writer.RenderEndTag();

            writer.RenderEndTag();
        }
        /// <summary>
        /// The file name is built from the type and size, e.g. a large Warning gives
        /// "_layouts/images/brirerel/Warn32.gif" under the current web.
        /// </summary>
        private string GetIconUrl()
        {
            // A small Info message gives "_layouts/images/brirerel/Info16.gif", which is then
            // joined to the web's server-relative URL.
            string images = "_layouts/images/brirerel/";
            switch (type)
            {
                case BRIRERELMessageType.Info:
                    images += "Info";
                    break;
                case BRIRERELMessageType.Question:
                    images += "Help";
                    break;
                case BRIRERELMessageType.Warning:
                    images += "Warn";
                    break;
                case BRIRERELMessageType.Error:
                    images += "Error";
                    break;
            }
            switch (icon)
            {
                case BRIRERELMessageIcon.Small:
                    images += "16";
                    break;
                case BRIRERELMessageIcon.Large:
                    images += "32";
                    break;
            }
            images += ".gif";
            // SPContext.Current is read on every icon render, so an icon URL can only be built
            // within a SharePoint request context.
            return Url.Combine(SPContext.Current.Web.ServerRelativeUrl, images);
        }
        #endregion Methods
    }
}
