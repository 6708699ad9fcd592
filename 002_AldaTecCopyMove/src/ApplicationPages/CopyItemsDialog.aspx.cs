namespace AldaTec.CopyMove.ApplicationPages
{
    using System;
    using System.Web;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Client;
    using Microsoft.SharePoint.Utilities;
    using Microsoft.SharePoint.WebControls;
    using Microsoft.SharePoint.WebPartPages;
    using AldaTec.CopyMove;
    using AldaTec.Diagnostics;
    using AldaTec.Platform;
    using AldaTec.Platform.Extensions;

    /// <summary>
    /// First step of the copy flow: item selection, then hand-off to the target page.
    /// </summary>
    public class CopyItemsDialog : ItemsDialog
    {
        protected System.Web.UI.WebControls.Button NextButton;

        public CopyItemsDialog()
        {
            this.Init += this.PageInit;
        }

        private void PageInit(object sender, EventArgs e)
        {
            this.NextButton.Click += this.NextButtonClick;
        }

        /// <summary>
        /// The "~site/~layouts" prefix is resolved by the redirect helper into an absolute URL
        /// under the current site; the selected items go on with the transaction context.
        /// </summary>
        private void NextButtonClick(object sender, EventArgs e)
        {
            this.UpdateDialogLocation("~site/~layouts/brirerel/CopyTargetDialog.aspx");
        }
    }
}
