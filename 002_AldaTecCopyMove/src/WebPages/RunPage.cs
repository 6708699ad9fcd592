/*
 * Starts a copy or move job and reports its progress to the browser. On load, the license is
 * checked first. The page then uses the execution context cached under the JobId query value, or
 * builds and caches a new one from the posted form, and fills in titles, the completion redirect
 * and the polling script. At PreRender a new thread runs the job's log file work. The browser then
 * polls through ASP.NET client callbacks, and RaiseCallbackEvent answers each poll with an error,
 * a warning, a message or a percentage. At 100 percent it drops the context from the cache.
 */
using System;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using AldaTec.Diagnostics;
using AldaTec.Licensing;
using AldaTec.Platform;
using AldaTec.Platform.WebPages;

namespace AldaTec.CopyMove.WebPages
{
    public class RunPage : ExecutionPage, ICallbackEventHandler
    {
        protected EncodedLiteral titleLiteral1;
        protected EncodedLiteral titleLiteral2;
        protected EncodedLiteral operationLiteral;
        protected EncodedLiteral progressBarLiteral;

        private static readonly ILog log = LogManager.GetLogger();

        /// <summary>
        /// Context for this request, set in Page_Load and read by RunExecution and the Initialize
        /// helpers; it stays null when the license check fails or no usable input was posted.
        /// </summary>
        private ExecutionContext executionContext;
        /// <summary>
        /// Reply built by RaiseCallbackEvent and returned by GetCallbackResult, which ASP.NET calls
        /// right after it within the same callback request.
        /// </summary>
        private string callbackResult;

        public RunPage() { }

        #region Page controls behavior logic

        #region Setup

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            Load += Page_Load;
            PreRender += Page_PreRender;
        }
        #endregion

        #endregion

        #region Lifecycle events

        private void Page_Load(object sender, EventArgs e)
        {
            log.Debug("Page_Load");

            try
            {
                #region Licensing
                string description, warning, information;
                LicenseStatus licenseStatus = BRIRERELApplication.License.CheckStatus(CopyMoveInfo.Name, CopyMoveInfo.ReleaseDate,
                    CopyMoveInfo.ReleaseDate, out description, out warning, out information);
                // The status is a flag set, so any value with the ShowValidationErrorPage bit set
                // stops here; returning leaves executionContext null, so RunExecution in PreRender
                // starts nothing.
                if ((licenseStatus & LicenseStatus.ShowValidationErrorPage) > 0)
                {
                    CultureInfo siteCulture = new CultureInfo((int)SPContext.Current.Web.Language);
                    ErrorCached.WriteMessage(Resources.GetString("LicenseError_Title", siteCulture), description);
                    return;
                }
                #endregion

                if (executionContext == null)
                {
                    // A request that carries a JobId reuses the job already in the cache instead
                    // of starting a new one.
                    executionContext = GetExecutionContext();
                }
                // Validate if execution context was provided
                if (executionContext == null)
                {
                    // With no cached job, the posted copy or move form is turned into a new job.
                    executionContext = CreateExecutionContextFromPageRequest();
                }

                if (executionContext != null)
                {
                    InitializePageTitle();
                    InitializeRedirectOnCompletion();
                    InitializeClientSideScripts();
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
                // The bare throw keeps the original stack trace after logging.
                throw;
            }
        }

        private void Page_PreRender(object sender, EventArgs e)
        {
            log.Debug("Page_PreRender");

            // Runs in PreRender so that Page_Load has already chosen or created executionContext.
            RunExecution();
        }

        #endregion

        #region Callback (Ajax) logic

        public string GetCallbackResult()
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("GetCallbackResult, result=" + callbackResult);
            }
            return callbackResult;
        }

        public void RaiseCallbackEvent(string eventArgument)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("RaiseCallbackEvent(string), argument='" + eventArgument + "'");
            }

            callbackResult = string.Empty;

            // Arguments other than the Progress prefix leave the reply empty.
            if (eventArgument.StartsWith("Progress:"))
            {
                callbackResult = "Progress:";

                // Nine is the length of "Progress:", so "Progress:abc" yields the cache key "abc".
                string cacheKey = eventArgument.Substring(9);
                ExecutionContext executionContext = GetExecutionContext(cacheKey);
                // Checks run in a fixed order: errors first, then warnings, then one pending
                // message, then the percentage. A job that has both errors and warnings always
                // reports Error.
                if (executionContext != null && executionContext.LogFile != null)
                {
                    LogFile logFile = executionContext.LogFile;
                    if (logFile.Errors.Count > 0)
                    {
                        // Return code is "error", to notify the redirection to the error page 
                        callbackResult += "Error";
                    }
                    else if (logFile.Warnings.Count > 0)
                    {
                        // Return code is "warning", to notify the redirection to the warning page 
                        callbackResult += "Warning";
                    }
                    else if (logFile.ProgressMessages.Count > 0)
                    {
                        // Return code is "message", to notify the raise of javascript alert with message content 
                        callbackResult += "Message_" + logFile.ProgressMessages.Pop();
                    }
                    else
                    {
                        // No errors or warnings were found: return the progress,
                        // the success page is displayed once it reaches 100
                        callbackResult += logFile.Progress.ToString();
                        // Only exactly 100 removes the context. After that, each later poll misses
                        // the cache and falls to the branch that also answers 100.
                        if (logFile.Progress == 100)
                        {
                            // Close execution context behind
                            CloseExecutionContext(cacheKey);
                        }
                    }
                }
                else
                {
                    // No job? Get to the redirection to success
                    callbackResult += "100";
                }
            }
        }
        #endregion

        /// <summary>
        /// Gets a new <see cref="ExecutionContext"/>, created from query string parameters.
        /// </summary>
        /// <returns>The <see cref="ExecutionContext"/> or a null reference if not found.</returns>
        private ExecutionContext CreateExecutionContextFromPageRequest()
        {
            // Format D is 32 hex digits split by hyphens. This key names both the cache entry and
            // the log file.
            string cacheKey = Guid.NewGuid().ToString("D");

            // Get the users input data from the request
            UserInput userInput = new UserInput(this.Page.Request);
            // A job needs a source list and at least one selected item; otherwise null is returned
            // and the page sets up no script.
            if (userInput.SourceListInfo != null && userInput.SelectedItems != null && userInput.SelectedItems.Count > 0)
            {
                SPContext spContext = SPContext.Current;
                SPUser currentUser = spContext.Web.CurrentUser;
                CultureInfo siteCulture = new CultureInfo((int)spContext.Web.Language);

                // Get the operation information object from the input data
                OperationInfo operationInfo = new OperationInfo();
                operationInfo.Operation = userInput.Operation;
                operationInfo.SelectedItems = userInput.SelectedItems;
                operationInfo.SourceUrl = userInput.SelectedItemSource;
                operationInfo.TargetUrl = userInput.SelectedItemTarget;
                operationInfo.ReturnSourceUrl = userInput.SelectedItemSource;
                operationInfo.ReturnTargetUrl = userInput.SelectedItemTarget;
                // Item permissions and destination content approval are always turned on here;
                // from the task options, only the recycle setting comes from the form.
                operationInfo.IncludeItemPermissions = true;
                operationInfo.UseDestinationContentApproval = true;
                operationInfo.TaskOptions.Recycle = userInput.RecycleBin;

                LogFile log = new LogFile(cacheKey, spContext, currentUser.LoginName, siteCulture, operationInfo);

                // Put the info in the cache
                ExecutionContext context = new ExecutionContext(userInput, log);
                // The context is kept for 60 minutes. Error.aspx, Warning.aspx and the callbacks
                // can find it only while it is still cached.
                BRIRERELApplication.Cache.Put(cacheKey, context, TimeSpan.FromMinutes(60));

                return context;
            }
            else
            {
                return null;
            }
        }

        private void RunExecution()
        {
            // A thread is started only for a real operation whose log is not yet initialized, so a
            // context that is already marked initialized is not run again.
            if (executionContext != null && !executionContext.LogFile.Initialized && executionContext.userInput.Operation != CopyMoveOperation.None)
            {
                ThreadStart ts = new ThreadStart(executionContext.LogFile.AcceptResponsability);
                Thread thread = new Thread(ts);
                thread.Start();
            }
        }

        private void InitializePageTitle()
        {
            // Initialize the page title and operation literals
            CultureInfo siteCulture = new CultureInfo((int)SPContext.Current.Web.Language);
            // Resource keys are built from the operation name; for an operation named Copy they
            // are RunPage_Copy_Title, RunPage_CopyOperation and RunPage_InitializingCopyOperation.
            string value = Resources.GetString("RunPage_" + executionContext.operationInfo.Operation.ToString() + "_Title", siteCulture);
            if (titleLiteral1 != null)
            {
                titleLiteral1.Text = value;
            }
            if (titleLiteral2 != null)
            {
                titleLiteral2.Text = value;
            }
            value = Resources.GetString("RunPage_" + executionContext.operationInfo.Operation.ToString() + "Operation", siteCulture);
            if (operationLiteral != null)
            {
                operationLiteral.Text = value;
            }
            if (progressBarLiteral != null)
            {
                value = Resources.GetString("RunPage_Initializing" + executionContext.operationInfo.Operation.ToString() + "Operation", siteCulture);
                progressBarLiteral.Text = value;
            }
        }

        private void InitializeRedirectOnCompletion()
        {
            string uri = null;
            // The option holds the ID of the chosen radio button. Any other value leaves uri null,
            // and then no redirect field is written.
            switch(executionContext.userInput.CompletionOption)
            {
                case "completionReturnToSourceRadioButton":
                    uri = executionContext.operationInfo.ReturnSourceUrl;
                    break;
                case "completionGoToTargetRadioButton":
                    uri = executionContext.operationInfo.ReturnTargetUrl;
                    break;
            }

            if (uri != null)
            {
                // Client script can read the hidden RedirectOnCompletionUrl field to know where to
                // go when the job succeeds.
                this.Page.ClientScript.RegisterHiddenField("RedirectOnCompletionUrl", uri);
            }
        }

        private void InitializeClientSideScripts()
        {
            // Render client side scripts
            ClientScriptManager cs = Page.ClientScript;
            
            // Builds the client call that sends arg back to this page as a callback; the reply
            // goes to ReceiveServerData and failures go to ProcessCallBackError.
            String cbReference = cs.GetCallbackEventReference("'" + this.Page.UniqueID + "'", "arg", "ReceiveServerData", "", "ProcessCallBackError", false);
            
            StringBuilder cbScript = new StringBuilder();
            cbScript.Append("function GetServerData(arg, context) {");
            cbScript.Append(cbReference);
            cbScript.Append("; } ");  
            // The ExecutionId is sent back as the cache key that RaiseCallbackEvent looks up, so
            // it has to equal the key the context was cached under. The Error and Warning pages
            // read the same value as JobId.
            cbScript.Append("function GetProgress() { GetServerData('Progress:");
            cbScript.Append(executionContext.operationInfo.ExecutionId);
            cbScript.Append("'); }");
            cbScript.Append("function RedirectToErrorPage() { window.location.href = 'Error.aspx?JobId=");
            cbScript.Append(executionContext.operationInfo.ExecutionId);
            cbScript.Append("'; }");
            cbScript.Append("function RedirectToWarningPage() { window.location.href = 'Warning.aspx?JobId=");
            cbScript.Append(executionContext.operationInfo.ExecutionId);
            cbScript.Append("'; }");

            // The key MiscMethods registers the block only once per page, and the final true wraps
            // it in script tags.
            cs.RegisterClientScriptBlock(this.GetType(), "MiscMethods", cbScript.ToString(), true);
        }
    }
}
