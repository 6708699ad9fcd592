/*
 * Abstract base for the dialog pages. It exposes the request's transaction context, the loaded
 * settings and the master page's message area. Its redirects carry the context to the next dialog
 * as query-string parameters. TransactionInfo and Settings are created on first use and then
 * reused for the rest of the page's life, so all the alias properties share one object. Status
 * methods build a titled message and pass it to DialogMasterPage. Redirects resolve a
 * site-relative path, append the context's query text and call Response.Redirect without ending
 * the request.
 */
namespace AldaTec.CopyMove.ApplicationPages
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Web.UI.WebControls;
    using Microsoft.SharePoint.WebControls;
    using AldaTec.Diagnostics;
    using AldaTec.Platform;

    public abstract class DialogPage : UnsecuredLayoutsPageBase
    {
        private CopyMoveSettings settings;
        private TransactionInfo transactionInfo;
        private readonly ILog logger = LogManager.GetLogger();

        protected Image MessageIcon;
        protected Label MessageLabel;
        protected Label MessageDescription;

        protected DialogPage()
        {
            this.Init += this.PageInit;
        }

        protected DialogMasterPage DialogMaster
        {
            get { return (DialogMasterPage)this.Master; }
        }

        /// <summary>
        /// Returning false keeps anonymous users out, even though the page derives from the
        /// unsecured layouts base.
        /// </summary>
        protected override bool AllowAnonymousAccess
        {
            get { return false; }
        }

        internal TransactionInfo TransactionInfo
        {
            get
            {
                // Parsed from the query string, with a posted tid replacing the id, on first use
                // only. Later changes, such as the Target set by RedirectDialogLocation, stay on
                // this single instance.
                if (this.transactionInfo == null)
                {
                    this.transactionInfo = new TransactionInfo(this.Request);
                }

                return this.transactionInfo;
            }
        }

        /// <summary>
        /// The names the dialogs read the request's transaction context under: the data handed to
        /// the next page, its parameters, its state and its input are all this one object.
        /// </summary>
        internal TransactionInfo Data
        {
            get { return this.TransactionInfo; }
        }

        internal TransactionInfo Parameters
        {
            get { return this.TransactionInfo; }
        }

        internal TransactionInfo State
        {
            get { return this.TransactionInfo; }
        }

        internal TransactionInfo Input
        {
            get { return this.TransactionInfo; }
        }

        internal TransactionInfo RequestInformation
        {
            get { return this.TransactionInfo; }
        }

        internal CopyMoveOperation Operation
        {
            get { return this.TransactionInfo.Operation; }
        }

        protected CopyMoveSettings Settings
        {
            get
            {
                // Loaded and frozen on first read; the same instance serves every later read on
                // this page.
                if (this.settings == null)
                {
                    this.settings = CopyMoveSettings.Load();
                    this.settings.Freeze();
                }

                return this.settings;
            }
        }

        protected string GetSourceFolderUrl()
        {
            using (var webContext = this.TransactionInfo.GetBRIRERELContext())
            {
                // The context is disposed on leaving, so only the combined URL string, built from
                // the web URL and the folder's URL, leaves this method.
                return Common.Url.Combine(webContext.Web.Url, webContext.Folder.Url);
            }
        }

        protected void ShowProgressPage(string transactionId, CopyMoveOperation operation)
        {
            // Checks the end of the unescaped path so that the progress page never redirects to
            // itself. The new context carries only the id and the operation; items, list and the
            // other parameters are dropped.
            if (!this.Page.Request.Url.GetComponents(UriComponents.Path, UriFormat.Unescaped).EndsWith("ProgressDialog.aspx", StringComparison.OrdinalIgnoreCase))
            {
                this.RedirectTo("~site/~layouts/brirerel/ProgressDialog.aspx", new TransactionInfo(transactionId, operation));
            }
        }

        internal void RedirectTo(string url, TransactionInfo ctx)
        {
            // A null ctx redirects with no transaction parameters at all.
            string targetUrl = BRIRERELUrl.GetAbsoluteUrl(url);
            if (ctx != null)
            {
                targetUrl += ctx.ToString();
            }

            this.RedirectTo(targetUrl);
        }

        internal void RedirectTo(BRIRERELContext webContext, string pageName, TransactionInfo ctx)
        {
            // Unlike the overload above, this one has no null check, so ctx must be set.
            string targetUrl = BRIRERELUrl.GetAbsoluteUrl(webContext, pageName) + ctx.ToString();
            this.RedirectTo(targetUrl);
        }

        /// <summary>
        /// Goes on to the next dialog with the request's transaction context.
        /// </summary>
        internal void RedirectDialogLocation(string location, DialogPage page)
        {
            this.RedirectTo(location, page.TransactionInfo);
        }

        /// <summary>
        /// Goes on to the next dialog with the request's transaction context and the given target.
        /// </summary>
        internal void RedirectDialogLocation(string location, string targetUrl)
        {
            // Target is written into the shared context before it is serialized, so it stays set
            // for the rest of this request too.
            this.TransactionInfo.Target = targetUrl;
            this.RedirectTo(location, this.TransactionInfo);
        }

        protected void SetErrorStatus(Exception ex)
        {
            // The full exception text, including its stack trace, reaches the user only when
            // ReportDetailedErrors is on; otherwise a generic localized message is shown.
            if (this.Settings.ReportDetailedErrors)
            {
                this.SetErrorStatus(ex.ToString());
            }
            else 
            {
                this.SetErrorStatus(Resources.Get("Error_Unexpected"));
            }
        }

        protected void SetErrorStatus(string message, int errorCount = 1)
        {
            string title;
            // The count only picks a singular or plural title. Example: errorCount 3 gives the
            // MessageDialog_Errors title, a <br/>, then the message.
            if (errorCount == 1)
            {
                title = Resources.Get("MessageDialog_Error");
            }
            else
            {
                title = Resources.Get("MessageDialog_Errors");
            }

            this.DialogMaster.SetErrorMessage(title + "<br/>" + message);
        }

        protected void SetWarningStatus(string message, int warningCount = 1)
        {
            string title;
            if (warningCount == 1)
            {
                title = Resources.Get("MessageDialog_Warning");
            }
            else
            {
                title = Resources.Get("MessageDialog_Warnings");
            }

            // An empty message shows the title alone, with no trailing line break.
            if (!string.IsNullOrEmpty(message))
            {
                this.DialogMaster.SetWarningMessage(title + "<br/>" + message);
            }
            else
            {
                this.DialogMaster.SetWarningMessage(title);
            }
        }

        protected void SetSuccessStatus(string message)
        {
            this.DialogMaster.SetSuccessMessage(message);
        }

        protected void SetInformationStatus(string message)
        {
            this.DialogMaster.SetInformationMessage(message);
        }

        protected void ClearMessage()
        {
            // These labels are optional on a page, so each one is cleared only when it is present.
            if (this.MessageLabel != null)
            {
                this.MessageLabel.Text = null;
            }

            if (this.MessageDescription != null)
            {
                this.MessageDescription.Text = null;
            }
        }

        private void PageInit(object sender, EventArgs e)
        {
            this.logger.Debug("Initializing dialog page '{0}'", this.Page.Request.Url);
        }

        private void RedirectTo(string url)
        {
            this.logger.Debug("Redirecting user to '{0}'", url);

            // Passing false does not end the response, so code after the redirect call still runs
            // in this request.
            this.Page.Response.Redirect(url, false);
        }
    }
}
