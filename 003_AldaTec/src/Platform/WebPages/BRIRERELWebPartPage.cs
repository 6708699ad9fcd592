/*
 * A SharePoint web part page that initializes the platform during page init, if not yet done, and
 * then attaches its own load handler.
 */
using System;
using Microsoft.SharePoint.WebPartPages;
using AldaTec.Platform;
using AldaTec.Platform.WebPages;

namespace AldaTec.Platform.WebPages
{
    public class BRIRERELWebPartPage : WebPartPage
    {
        public BRIRERELWebPartPage()
        {
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // 初始化平台
            if (!BRIRERELApplication.IsPlatformInitialized)
            {
                // Called only when the flag reports the platform as uninitialized.
                BRIRERELApplication.InitializePlatform();
            }

            // Attached in OnInit, so the handler runs during this page's Load phase.
            this.Load += new EventHandler(Page_Load);
        }

        private void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
