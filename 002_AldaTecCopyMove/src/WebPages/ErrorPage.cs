using System;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using AldaTec.Platform;
using AldaTec.Platform.WebPages;
using Microsoft.SharePoint.WebControls;

namespace AldaTec.CopyMove.WebPages
{
    public class ErrorPage : ExecutionPage
    {
        protected EncodedLiteral titleLiteral1;
        protected EncodedLiteral titleLiteral2;
        protected EncodedLiteral errorMessageLiteral;
        protected HyperLink returnLink;

        public ErrorPage()
        {
        }

        #region Page controls behavior logic
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            this.Load += Page_Load;
        }

        private void Page_Load(object sender, EventArgs e)
        {
            string title = string.Empty;
            string description = string.Empty;
            string returnUrl = string.Empty;
            // The "id" parameter identifies errors stored by the global handler. Without it, the
            // page falls back to the JobId execution context.
            string cacheKey = this.Page.Request.QueryString["id"];
            // Processing errors through the global exception handler ends up in cache 
            // with an identifier, while the execution happening in the current page is 
            // returned through a query string parameter identifying the execution context 
            // still cached
            if (!string.IsNullOrEmpty(cacheKey))
            {
                // Error processed through the global exception handler
                // (and not executed through a background thread and having an execution context)  
                Guid key = new Guid(cacheKey);
                // Lookup uses the parsed Guid as the key. A non-Guid "id" value throws
                // FormatException before this line is reached.
                ErrorCached errorCached = BRIRERELApplication.Cache[key] as ErrorCached;
                if (errorCached != null)
                {
                    // Did find the exception in cache
                    title = errorCached.Title;
                    description = errorCached.Message;
                    returnUrl = errorCached.ReturnTargetUrl;
                }
            }
            else
            {
                // Error thrown from a background thread: caught and processed in ExecutionContext,
                // which is also used to load the data for this page. 
                ExecutionContext context = GetExecutionContext();
                if (context != null)
                {
                    // Only the description is taken from the log, so the title literals keep their
                    // markup text in this branch.
                    description = GetLogDescription(context.LogFile);
                    returnUrl = context.operationInfo.ReturnTargetUrl;
                    // The context is removed from the cache after reading. A reload of this page
                    // then finds nothing and shows empty values.
                    CloseExecutionContext();
                }
            }

            // An empty title leaves the default title text in place instead of blanking it.
            if (titleLiteral1 != null && !string.IsNullOrEmpty(title))
            {
                titleLiteral1.Text = title;
            }
            if (titleLiteral2 != null && !string.IsNullOrEmpty(title))
            {
                titleLiteral2.Text = title;
            }
            if (errorMessageLiteral != null)
            {
                errorMessageLiteral.Text = description;
            }
            if (returnLink != null)
            {
                returnLink.NavigateUrl = returnUrl;
            }
        }

        private string GetLogDescription(LogFile log)
        {
            StringBuilder html = new StringBuilder(1024);

            // The singular or plural template is chosen by error count. Either template receives
            // the count as {0}.
            string intro = log.Errors.Count == 1 ? "<p>" + Resources.GetString("ErrorIntro_Template") + "</p>" : "<p>" + Resources.GetString("ErrorsIntro_Template") + "</p>";
            html.Append(string.Format(intro, log.Errors.Count));

            html.Append("<ol>");
            for (int i = 0; i < log.Errors.Count; i++)
            {
                // At most the first 10 errors are listed, even when the intro reports a larger
                // count.
                if (i == 10)
                    break;

                html.Append("<li class=\"ms-descriptiontext\">");
                html.Append(log.Errors[i]);
                html.Append("</li>");
            }

            html.Append("</ol>");

            return html.ToString();
        }
        #endregion
    }
}
