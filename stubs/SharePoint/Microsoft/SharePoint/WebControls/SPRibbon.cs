// Stand-in for SharePoint Server 2013: the ribbon of a SharePoint page, with the groups and buttons of the active custom actions.
namespace Microsoft.SharePoint.WebControls
{
    using System.Linq;
    using System.Web;
    using System.Web.UI;
    using System.Xml.Linq;
    using Microsoft.SharePoint.StandIn;

    public class SPRibbon : Microsoft.Web.CommandUI.Ribbon
    {
        private const string ItemKey = "Microsoft.SharePoint.WebControls.SPRibbon";

        /// <summary>
        /// The page argument is ignored: the ribbon comes from the request's items, set in OnInit,
        /// so this gives null before that runs; SharePoint returns the ribbon of the given page.
        /// </summary>
        public static SPRibbon GetCurrent(Page page)
        {
            return HttpContext.Current == null ? null : HttpContext.Current.Items[ItemKey] as SPRibbon;
        }

        protected override void OnInit(System.EventArgs e)
        {
            base.OnInit(e);
            HttpContext.Current.Items[ItemKey] = this;
        }

        /// <summary>
        /// Each group of the "CommandUI.Ribbon" custom actions for the list, with its buttons (a
        /// link running the command's action); trimmed groups and buttons are left out.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            SPContext context = SPContext.Current;
            // Plain spans and links in this stub, unlike SharePoint, whose ribbon is built in the
            // browser by its script.
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "ms-ribbon");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            foreach (XElement action in FeatureElements.CustomActions(context, "CommandUI.Ribbon", context == null ? null : context.List))
            {
                var handlers = action.Descendants(FeatureElements.Ns + "CommandUIHandler")
                    .ToDictionary(h => (string)h.Attribute("Command"), h => (string)h.Attribute("CommandAction"));
                foreach (XElement group in action.Descendants(FeatureElements.Ns + "Group"))
                {
                    string groupId = (string)group.Attribute("Id");
                    if (this.IsTrimmed(groupId))
                    {
                        continue;
                    }

                    writer.AddAttribute(HtmlTextWriterAttribute.Id, groupId);
                    writer.AddAttribute(HtmlTextWriterAttribute.Class, "ms-cui-group");
                    writer.RenderBeginTag(HtmlTextWriterTag.Span);
                    writer.Write(HttpUtility.HtmlEncode((string)group.Attribute("Title")) + ": ");
                    foreach (XElement button in group.Descendants(FeatureElements.Ns + "Button"))
                    {
                        string id = (string)button.Attribute("Id");
                        if (this.IsTrimmed(id))
                        {
                            continue;
                        }

                        string command;
                        handlers.TryGetValue((string)button.Attribute("Command") ?? string.Empty, out command);
                        writer.AddAttribute(HtmlTextWriterAttribute.Id, id);
                        writer.AddAttribute(HtmlTextWriterAttribute.Href, command ?? "#");
                        writer.AddAttribute(HtmlTextWriterAttribute.Class, "ms-cui-ctl");
                        writer.RenderBeginTag(HtmlTextWriterTag.A);
                        writer.Write(HttpUtility.HtmlEncode((string)button.Attribute("LabelText")));
                        writer.RenderEndTag();
                        writer.Write(" ");
                    }

                    writer.RenderEndTag();
                }
            }

            writer.RenderEndTag();
        }
    }
}
