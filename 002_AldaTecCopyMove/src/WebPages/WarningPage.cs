/*
 * Shows the warnings recorded in the current execution context's log file and lets the user
 * continue or cancel. Page_Load fills the literal with up to ten warnings. Cancel redirects to the
 * operation's return URL, or to the current web when there is no context. Continue turns off
 * RunDetailed and redirects to Run.aspx with the log file's Id as JobId.
 */
using System;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using AldaTec.Common;
using AldaTec.CopyMove.WebControls;

namespace AldaTec.CopyMove.WebPages {
    public class WarningPage : ExecutionPage {

        #region Fields (3) 

        protected EncodedLiteral warningMessageLiteral;
        protected Button continueButton;
        protected Button cancelButton;

        #endregion Fields 

        #region Constructors (1) 

        public WarningPage() : base() { }

        #endregion Constructors 

        #region Methods (5) 

        // Protected Methods (1) 

        protected override void OnInit(EventArgs e) {
            base.OnInit(e);

            Load += new EventHandler(Page_Load);

            if (this.cancelButton != null) {
                this.cancelButton.Click += new EventHandler(CancelButton_Click);
            }
            if (this.continueButton != null) {
                this.continueButton.Click += new EventHandler(ContinueButton_Click);
            }
        }

        // Private Methods (4) 

        private void Page_Load(object sender, EventArgs e) {
            ExecutionContext manager = base.GetExecutionContext();
            if (manager != null && this.warningMessageLiteral != null) {
                this.warningMessageLiteral.Text = BuildResultDisplayString(manager.LogFile);
            }
        }

        private void CancelButton_Click(object sender, EventArgs e) {
            ExecutionContext manager = base.GetExecutionContext();
            if (manager != null) {
                // Passing true ends the response, so nothing after the redirect runs.
                Page.Response.Redirect(manager.operationInfo.ReturnTargetUrl, true);
            } else {
                Page.Response.Redirect(SPContext.Current.Web.Url, true);
            }
        }

        private void ContinueButton_Click(object sender, EventArgs e) {
            // With no execution context, Continue does nothing and the page simply renders again.
            ExecutionContext manager = base.GetExecutionContext();
            if (manager != null) {
                manager.LogFile.RunDetailed = false;
                string url = Url.Combine(SPContext.Current.Web.ServerRelativeUrl, "_layouts/brirerel/CopyMove/Run.aspx?JobId=");
                url += manager.LogFile.Id.ToString();
                Page.Response.Redirect(url, true);
            }
        }

        /// <summary>
        /// The intro uses the singular or the plural resource template, with the total count as
        /// {0}. The list shows at most the first ten warnings, so 12 warnings give an intro
        /// counting 12 followed by ten items.
        /// </summary>
        private string BuildResultDisplayString(LogFile brireRelJob) {
            StringBuilder builder = new StringBuilder(1024);

            if (brireRelJob.Warnings.Count == 1) {
                builder.Append(string.Format("<p>" + Resources.GetString("WarningIntro_Template") + "</p>", brireRelJob.Warnings.Count));
            } else {
                builder.Append(string.Format("<p>" + Resources.GetString("WarningsIntro_Template") + "</p>", brireRelJob.Warnings.Count));
            }
            
            builder.Append("<ol>");
            for (int index = 0; index < brireRelJob.Warnings.Count; index++) {
                if (index == 10) { // only show the first 10 warnings
                    break;
                }

                builder.Append("<li class=\"ms-descriptiontext\">");
                builder.Append(brireRelJob.Warnings[index]);
                builder.Append("</li>");
            }
            builder.Append("</ol>");

            return builder.ToString();
        }

        #endregion Methods 
    }
}
