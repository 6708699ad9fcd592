using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Web.UI;
using AldaTec.Platform.WebParts;
using Microsoft.SharePoint;
using Xunit;

namespace AldaTec.Tests.Platform
{
    /// <summary>
    /// The web parts through their own life cycle (init, child controls, pre-render, render), as a page of
    /// the content web application runs them.
    /// </summary>
    [Collection("SharePoint farm")]
    public class WebPartTests : IDisposable
    {
        private readonly PlatformFarm farm = new PlatformFarm();

        public void Dispose()
        {
            this.farm.Dispose();
        }

        [Fact]
        public void HtmlViewerShowsTheBodyOfTheSitePageWithTheSiteTokensReplaced()
        {
            using (SPSite site = new SPSite(this.farm.Url))
            {
                string page = "<html><head><title>t</title></head><body class=\"x\"><p>Hello <a href=\"~site/Shared Documents/b.html\">b</a></p></body></html>";
                site.RootWeb.GetFolder("Shared Documents").Files.Add("Welcome.html", Encoding.Default.GetBytes(page));
            }

            HtmlViewer part = new HtmlViewer { PageUrl = this.farm.Url + "Shared Documents/Welcome.html" };
            string html = Run(part);

            // "~site/" is expected to become the site's root-relative path, here just "/", while
            // the rest of the body's markup stays as written.
            Assert.Contains("<p>Hello <a href=\"/Shared Documents/b.html\">b</a></p>", html);
            // Only the body is shown; the head and its title are dropped.
            Assert.DoesNotContain("<title>", html);
        }

        [Fact]
        public void HtmlViewerShowsAnErrorForAPageThatIsNotThere()
        {
            HtmlViewer part = new HtmlViewer { PageUrl = this.farm.Url + "Shared Documents/Missing.html" };
            string html = Run(part);

            // A missing page renders a red error message in place of the body, and the render
            // still returns markup.
            Assert.Contains("color:red", html);
            Assert.DoesNotContain("Hello", html);
        }

        internal static string Run(Control part)
        {
            Invoke(part, "OnInit");
            Invoke(part, "OnLoad");
            Invoke(part, "OnPreRender");
            StringWriter writer = new StringWriter();
            part.RenderControl(new HtmlTextWriter(writer));
            return writer.ToString();
        }

        private static void Invoke(Control part, string method)
        {
            // The MethodInfo comes from Control, yet invoking it dispatches virtually, so the
            // part's own override runs.
            typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(part, new object[] { EventArgs.Empty });
        }
    }
}
