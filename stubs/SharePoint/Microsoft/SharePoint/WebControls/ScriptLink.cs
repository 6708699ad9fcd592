// Stand-in for SharePoint Server 2013: the master page's ScriptLink, which adds the scripts of the active ScriptLink custom actions.
namespace Microsoft.SharePoint.WebControls
{
    using System.Web.UI;
    using System.Xml.Linq;
    using Microsoft.SharePoint.StandIn;

    public class ScriptLink : Control
    {
        /// <summary>
        /// A script element for each custom action of Location "ScriptLink", lowest Sequence first;
        /// ~site and ~sitecollection in its ScriptSrc stand for the web's and the site collection's URL.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            SPContext context = SPContext.Current;
            foreach (XElement action in FeatureElements.CustomActions(context, "ScriptLink", null))
            {
                string src = (string)action.Attribute("ScriptSrc");
                if (string.IsNullOrEmpty(src))
                {
                    continue;
                }

                if (context != null)
                {
                    src = src.Replace("~sitecollection", context.Site.ServerRelativeUrl.TrimEnd('/')).Replace("~site", context.Web.ServerRelativeUrl.TrimEnd('/'));
                }

                writer.AddAttribute(HtmlTextWriterAttribute.Type, "text/javascript");
                writer.AddAttribute(HtmlTextWriterAttribute.Src, src);
                writer.RenderBeginTag(HtmlTextWriterTag.Script);
                writer.RenderEndTag();
                writer.WriteLine();
            }
        }
    }
}
