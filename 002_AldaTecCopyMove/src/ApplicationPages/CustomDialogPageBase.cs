namespace AldaTec.CopyMove.ApplicationPages
{
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.WebControls;
    using System.Web;
    using AldaTec.Platform;
    /// <summary>
    /// Custom base page for dialogs that require resolving the CopyMoveTransaction object.
    /// </summary>
    public class CustomDialogPageBase : Microsoft.SharePoint.WebControls.UnsecuredLayoutsPageBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CustomDialogPageBase"/> class.
        /// </summary>
        public CustomDialogPageBase()
        {
        }

        /// <summary>
        /// Resumes the transaction.
        /// </summary>
        protected void ResumeTransaction()
        {
            var id = new TransactionInfo(Page.Request);
            CopyMoveOperationManager.GetTransaction(id.Id);
            var web = SPContext.Current.Web;
            string progressDialogUrl = BRIRERELUrl.GetAbsoluteUrl("~site/~layouts/brirerel/ProgressDialog.aspx");
            progressDialogUrl += id.ToString();
            // Passing false skips Response.End, so the request runs to the end of the page life
            // cycle instead of stopping with a ThreadAbortException.
            Page.Response.Redirect(progressDialogUrl, false);
        }
    }
}
