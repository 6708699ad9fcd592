/*
 * Code-behind for an about admin page; beyond its admin page base class's initialization, it adds
 * only an empty Load handler.
 */
using System;
using Microsoft.SharePoint.ApplicationPages;

namespace AldaTec.Platform.WebPages
{
    public class AboutPage : AdminPages.BRIRERELGlobalAdminPageBase
    {
        public AboutPage()
        {
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            this.Load += new EventHandler(Page_Load);
        }

        private void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
