/*
 * Renders an HTML script element whose src is built from Name. Relative names point into the
 * current web's layouts folder, and the src carries a revision query string. Any error during
 * rendering is logged as fatal and rethrown.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Reflection;
using System.Diagnostics;
using Microsoft.SharePoint;
using AldaTec.Diagnostics;

namespace AldaTec.Platform.WebControls
{
    public class ScriptLink : Control
    {
        public ScriptLink()
        {
        }

        private string name;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        
        private string language;

        public string Language
        {
            get { return language; }
            set { language = value; }
        }

        /// <summary>
        /// Zero, the default, makes the revision come from the page's assembly version instead.
        /// </summary>
        private int revision;

        public int Revision
        {
            get { return revision; }
            set { revision = value; }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            try
            {
                RenderScript(writer);
            }
            catch (Exception exception)
            {
                LogManager.GetLogger().Fatal(exception.Message, exception);
                throw;
            }
        }

        private void RenderScript(HtmlTextWriter writer)
        {
            writer.Write("<script");
            if (language != null)
            {
                // With Language "javascript" the tag gets type="text/javascript" and
                // language="javascript"; a null Language omits both attributes.
                writer.Write(" type=\"text/");
                writer.Write(language);
                writer.Write("\" language=\"");
                writer.Write(language);
                writer.Write("\"");
            }
            if (name != null)
            {
                writer.Write(" src=\"");
                // A Name starting with "/" is used as the full path; any other name goes under the
                // current web's "_layouts/" folder, with "15/" added when the web's UIVersion is
                // above 14. For example, web "/sites/a", name "app.js", UIVersion 15 and Revision
                // 7 give src="/sites/a/_layouts/15/app.js?rev=7".
                if (!name.StartsWith("/"))
                {
                    SPWeb web = SPContext.Current.Web;
                    string webUrl = web.ServerRelativeUrl;
                    writer.WriteEncodedText(webUrl);
                    if (!webUrl.EndsWith("/"))
                    {
                        writer.Write('/');
                    }
                    writer.Write("_layouts/");
                    if (web.UIVersion > 14)
                    {
                        writer.Write("15/");
                    }
                }
                writer.WriteEncodedText(name);
                writer.Write("?rev=");
                if (revision == 0)
                {
                    Assembly assembly = Page.GetType().BaseType.Assembly;
                    FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(assembly.Location);
                    Version version;
                    if (fileVersion.FileVersion != null)
                    {
                        version = new Version(fileVersion.FileVersion);
                    }
                    else
                    {
                        version = assembly.GetName().Version;
                    }
                    writer.Write(version.Revision);
                }
                else
                {
                    writer.Write(revision);
                }
                writer.Write("\"");
            }
            // The element is always closed, with or without a src.
            writer.Write(">");
            writer.Write("</script>");
        }
    }
}
