/*
 * Writes a single stylesheet link tag whose href is built from Name plus a rev query value. Names
 * not starting with "/" are resolved against the current SharePoint web. When Revision is 0, the
 * rev value is taken from the version of the assembly that holds the page's base type. Any
 * exception while rendering is logged and not rethrown.
 */
using System;
using System.Web.UI;
using System.Reflection;
using System.Diagnostics;

using Microsoft.SharePoint;

using AldaTec.Common;
using AldaTec.Platform.Configuration;
using AldaTec.Diagnostics;

namespace AldaTec.Platform.WebControls {
    public class CSSLink : Control {

        public CSSLink() {
        }

        public string Name {
            get {
                return name;
            }
            set {
                name = value;
            }
        }

        public int Revision {
            get {
                return revision;
            }
            set {
                revision = value;
            }
        }

        /// <summary>
        /// Failures are logged through LogManager instead of propagating out of the page render.
        /// </summary>
        protected override void Render(HtmlTextWriter writer) {
            try {
                RenderBeginLink(writer);
            } catch (Exception ex) {
                LogManager.GetLogger().Error(ex.Message, ex);
            }
        }

        private void RenderBeginLink(HtmlTextWriter writer) {
            // <link rel="stylesheet" type="text/css" href="/_layouts/brirerel/css/platform-config.css">
            //  or
            // <link rel="stylesheet" type="text/css" href="/_layouts/brirerel/css/platform-design.css">

            writer.Write("<link rel=\"stylesheet\" type=\"text/css\"");

            // Without a Name the tag is closed with no href at all.
            if (name != null) {
                writer.Write(" href=\"");
                // Names starting with "/" are used as given. Otherwise they are placed under the
                // current web's _layouts folder, with "15/" added for UI version above 14, e.g.
                // "/sites/a/_layouts/15/brirerel.css".
                if (!name.StartsWith("/")) {
                    SPWeb web = SPContext.Current.Web;
                    string relativeUrl = web.ServerRelativeUrl;

                    // The web's URL is written encoded. A root web of "/" gets no second slash,
                    // which gives "/_layouts/...".
                    writer.WriteEncodedText(relativeUrl);
                    if (!relativeUrl.EndsWith("/")) {
                        writer.Write('/');
                    }
                    writer.Write("_layouts/");
                    if (web.UIVersion > 14) {
                        writer.Write("15/");
                    }
                }

                writer.WriteEncodedText(name);

                writer.Write("?rev=");
                if (revision == 0) {
                    Assembly assembly = Page.GetType().BaseType.Assembly;
                    FileVersionInfo info = FileVersionInfo.GetVersionInfo(assembly.Location);

                    Version version;
                    if (info.FileVersion != null) {
                        version = new Version(info.FileVersion);
                    } else {
                        version = assembly.GetName().Version;
                    }

                    writer.Write(version.Revision);
                } else {
                    writer.Write(revision);
                }

                writer.Write("\"");
            }

            writer.Write("/>");
        }

        private string name;
        /// <summary>
        /// 0 selects the assembly-derived revision; any other value is written as it is.
        /// </summary>
        private int revision = 0;
    }
}
