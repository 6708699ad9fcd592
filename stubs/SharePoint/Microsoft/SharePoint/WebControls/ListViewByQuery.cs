// Stand-in for SharePoint Server 2013: a list view of the items a query finds, each with its selection box and item menu.
namespace Microsoft.SharePoint.WebControls
{
    using System;
    using System.Web.UI;
    using System.Xml.Linq;
    using Microsoft.SharePoint.StandIn;

    public class ListViewByQuery : Control
    {
        public SPList List { get; set; }

        public SPQuery Query { get; set; }

        /// <summary>
        /// A row for each item: the box that selects it (SharePoint's class "s4-itm-cbx", the item's id
        /// as its value, which the page's SP.ListOperation.Selection reads), its name and its item menu
        /// (Edit Control Block): one link per custom action of Location "EditControlBlock" for the
        /// list, marked with the action's id, its {ItemId}, {ListId}, {ItemUrl} and {SiteUrl} tokens
        /// filled in.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            SPContext context = SPContext.Current;
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "ms-listviewtable");
            writer.RenderBeginTag(HtmlTextWriterTag.Table);
            foreach (SPListItem item in this.List.GetItems(this.Query))
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Tr);
                writer.RenderBeginTag(HtmlTextWriterTag.Td);
                writer.AddAttribute(HtmlTextWriterAttribute.Type, "checkbox");
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "s4-itm-cbx");
                writer.AddAttribute(HtmlTextWriterAttribute.Value, item.ID.ToString());
                writer.RenderBeginTag(HtmlTextWriterTag.Input);
                writer.RenderEndTag();
                writer.RenderEndTag();
                writer.RenderBeginTag(HtmlTextWriterTag.Td);
                string itemUrl = this.List.ParentWeb.ServerRelativeUrl.TrimEnd('/') + "/" + item.Url;
                writer.AddAttribute(HtmlTextWriterAttribute.Href, item.FileSystemObjectType == SPFileSystemObjectType.Folder ? this.Page.Request.RawUrl.Split('?')[0] + "?RootFolder=" + Uri.EscapeDataString(itemUrl) : itemUrl);
                writer.RenderBeginTag(HtmlTextWriterTag.A);
                writer.WriteEncodedText(item.Name);
                writer.RenderEndTag();
                writer.RenderEndTag();
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "ms-ecb");
                writer.RenderBeginTag(HtmlTextWriterTag.Td);
                foreach (XElement action in FeatureElements.CustomActions(context, "EditControlBlock", this.List))
                {
                    XElement urlAction = action.Element(FeatureElements.Ns + "UrlAction");
                    string url = urlAction == null ? "#" : ((string)urlAction.Attribute("Url") ?? "#")
                        .Replace("{ItemId}", item.ID.ToString())
                        .Replace("{ListId}", this.List.ID.ToString("B"))
                        .Replace("{ItemUrl}", itemUrl)
                        .Replace("{SiteUrl}", this.List.ParentWeb.Url);
                    writer.AddAttribute("data-custom-action", (string)action.Attribute("Id"));
                    writer.AddAttribute(HtmlTextWriterAttribute.Href, url);
                    writer.AddAttribute(HtmlTextWriterAttribute.Class, "ms-menuitem");
                    writer.RenderBeginTag(HtmlTextWriterTag.A);
                    writer.WriteEncodedText((string)action.Attribute("Title") ?? string.Empty);
                    writer.RenderEndTag();
                    writer.Write(" ");
                }

                writer.RenderEndTag();
                writer.RenderEndTag();
            }

            writer.RenderEndTag();
        }
    }
}
