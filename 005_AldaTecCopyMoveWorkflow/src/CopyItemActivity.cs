/*
 * Copies one SharePoint list item into a target folder through CopyMoveProcessor and records the
 * outcome in the workflow history list. The workflow host fills the dependency properties. Execute
 * then works out the item's current folder from ListId and ListItem, resolves TargetFolderUrl
 * against the current web, and reads the initiator from __Context. It passes all of these to Copy,
 * which builds a one-item transaction from the Include flags and Overwrite. An Errors result is
 * written to history and thrown as CopyMoveException; any other result is logged as a comment and
 * the activity closes.
 */
using System;
using System.Globalization;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint.WorkflowActions;
using AldaTec.Diagnostics;
using AldaTec.Platform;

namespace AldaTec.CopyMove.Workflow
{
    /// <summary>
    /// Serializable so the workflow runtime can persist the activity together with its property
    /// values; the logger field is excluded and rebuilt on demand by Log.
    /// </summary>
    [Serializable]
    public class CopyItemActivity : Activity
    {
        #region Init

        /// <summary>
        /// Logger cache, not serialized, so it is null after the activity is restored from
        /// persistence until the Log property creates it again.
        /// </summary>
        [NonSerialized]
        private ILog _log;

        #endregion

        #region Dependency Properties

        /// <summary>
        /// Workflow context bound by the host; Web, Site and InitiatorUser are all read from it
        /// while the activity runs.
        /// </summary>
        public static DependencyProperty __ContextProperty = DependencyProperty.Register("__Context", typeof(WorkflowContext), typeof(CopyItemActivity));

        /// <summary>
        /// Held as a string, not a Guid: GetItemSourceFolderUrl parses it with new Guid, so a value
        /// not in GUID format throws FormatException at run time.
        /// </summary>
        public static DependencyProperty ListIdProperty = DependencyProperty.Register("ListId", typeof(string), typeof(CopyItemActivity));

        /// <summary>
        /// Only the Id of this key is used, both to look the item up and as the single transaction
        /// item.
        /// </summary>
        public static DependencyProperty ListItemProperty = DependencyProperty.Register("ListItem", typeof(SPItemKey), typeof(CopyItemActivity));
        
        /// <summary>
        /// May be an absolute URL, a server-relative path or a path relative to the current web;
        /// GetItemTargetFolderUrl decides which.
        /// </summary>
        public static DependencyProperty TargetFolderUrlProperty = DependencyProperty.Register("TargetFolderUrl", typeof(string), typeof(CopyItemActivity));

        /// <summary>
        /// This flag and the three Include flags below pass unchanged into the
        /// CopyMoveItemTransaction built in Copy.
        /// </summary>
        public static DependencyProperty IncludeTimestampsProperty = DependencyProperty.Register("IncludeTimestamps", typeof(bool), typeof(CopyItemActivity));

        public static DependencyProperty IncludeUserInfoProperty = DependencyProperty.Register("IncludeUserInfo", typeof(bool), typeof(CopyItemActivity));

        public static DependencyProperty IncludeVersionsProperty = DependencyProperty.Register("IncludeVersions", typeof(bool), typeof(CopyItemActivity));

        public static DependencyProperty IncludeSecurityProperty = DependencyProperty.Register("IncludeSecurity", typeof(bool), typeof(CopyItemActivity));

        /// <summary>
        /// Copy maps true to CopyMoveFileExistsAction.Overwrite and false to Skip.
        /// </summary>
        public static DependencyProperty OverwriteProperty = DependencyProperty.Register("Overwrite", typeof(bool), typeof(CopyItemActivity));

        #endregion

        #region Properties

        /// <summary>
        /// Optional for validation, yet Execute and both URL helpers read from it, so it must be
        /// bound before the activity runs.
        /// </summary>
        [ValidationOption(ValidationOption.Optional)]
        public WorkflowContext __Context
        {
            get
            {
                return ((WorkflowContext)(base.GetValue(CopyItemActivity.__ContextProperty)));
            }
            set
            {
                base.SetValue(CopyItemActivity.__ContextProperty, value);
            }
        }

        [ValidationOption(ValidationOption.Required)]
        public string ListId
        {
            get
            {
                return ((string)(base.GetValue(CopyItemActivity.ListIdProperty)));
            }
            set
            {
                base.SetValue(CopyItemActivity.ListIdProperty, value);
            }
        }

        [ValidationOption(ValidationOption.Required)]
        public SPItemKey ListItem
        {
            get
            {
                return ((SPItemKey)(base.GetValue(CopyItemActivity.ListItemProperty)));
            }
            set
            {
                base.SetValue(CopyItemActivity.ListItemProperty, value);
            }
        }

        [ValidationOption(ValidationOption.Required)]
        public string TargetFolderUrl
        {
            get
            {
                return ((string)(base.GetValue(CopyItemActivity.TargetFolderUrlProperty)));
            }
            set
            {
                base.SetValue(CopyItemActivity.TargetFolderUrlProperty, value);
            }
        }

        [ValidationOption(ValidationOption.Required)]
        public bool IncludeTimestamps
        {
            get
            {
                return ((bool)(base.GetValue(CopyItemActivity.IncludeTimestampsProperty)));
            }
            set
            {
                base.SetValue(CopyItemActivity.IncludeTimestampsProperty, value);
            }
        }

        [ValidationOption(ValidationOption.Required)]
        public bool IncludeUserInfo
        {
            get
            {
                return ((bool)(base.GetValue(CopyItemActivity.IncludeUserInfoProperty)));
            }
            set
            {
                base.SetValue(CopyItemActivity.IncludeUserInfoProperty, value);
            }
        }

        [ValidationOption(ValidationOption.Required)]
        public bool IncludeVersions
        {
            get
            {
                return ((bool)(base.GetValue(CopyItemActivity.IncludeVersionsProperty)));
            }
            set
            {
                base.SetValue(CopyItemActivity.IncludeVersionsProperty, value);
            }
        }

        [ValidationOption(ValidationOption.Required)]
        public bool IncludeSecurity
        {
            get
            {
                return ((bool)(base.GetValue(CopyItemActivity.IncludeSecurityProperty)));
            }
            set
            {
                base.SetValue(CopyItemActivity.IncludeSecurityProperty, value);
            }
        }

        [ValidationOption(ValidationOption.Required)]
        public bool Overwrite
        {
            get
            {
                return ((bool)(base.GetValue(CopyItemActivity.OverwriteProperty)));
            }
            set
            {
                base.SetValue(CopyItemActivity.OverwriteProperty, value);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Runs synchronously in one call. It returns Closed on success; on failure it logs the
        /// error as fatal and throws, either the CopyMoveException built from the result or
        /// whatever a helper raised.
        /// </summary>
        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            Log.Debug("Executing CopyItemActivity");
            try
            {
                // The source is the folder the item currently lives in, derived from the item's
                // own URL, not the list root.
                var sourceFolderUrl = GetItemSourceFolderUrl(this.ListItem.Id);
                var targetFolderUrl = GetItemTargetFolderUrl(TargetFolderUrl);
                // Fallbacks kept when InitiatorUser is null: user id 0 goes into the history
                // entries and a null login goes to CopyMoveProcessor.
                var workflowInitiatorUserId = 0;
                string workflowInitiatorUserLogin = null;

                // Since the direct reference to the workflow initiator is not available...
                var workflowInitiatorUser = this.__Context.InitiatorUser;
                if (workflowInitiatorUser != null)
                {
                    workflowInitiatorUserId = workflowInitiatorUser.ID;
                    workflowInitiatorUserLogin = workflowInitiatorUser.LoginName;
                    Log.Debug("Workflow initiator is {0} ({1})", workflowInitiatorUserLogin, workflowInitiatorUserId);
                }

                // The item id is passed apart from the source folder; Copy turns it into the only
                // entry of the transaction's Items.
                var result = Copy(sourceFolderUrl, targetFolderUrl, this.ListItem.Id, workflowInitiatorUserLogin);

                // The serialized result is always logged at debug level, but it is attached to a
                // history entry only on the error path.
                var actionResult = result.ToXml();
                Log.Debug(actionResult);

                var service = executionContext.GetService<ISharePointService>();
                // Only the Errors code fails the activity; every other code is treated as success.
                if (result.ErrorCode == CopyMoveErrorCode.Errors)
                {
                    // Example: Message "Copy failed" with errors "A" and "B" gives "Copy failed; "
                    // then a newline and "A", then a newline and "B".
                    var comment = result.Message + "; ";
                    foreach (CopyMoveMessage message in result.Errors)
                    {
                        comment += Environment.NewLine;
                        comment += message.Text;
                    }
                    // The error entry carries the duration from ExecutionTime in milliseconds, the
                    // outcome "Error", the joined comment and the XML result.
                    service.LogToHistoryList(
                        executionContext.ContextGuid,
                        SPWorkflowHistoryEventType.WorkflowError,
                        workflowInitiatorUserId,
                        TimeSpan.FromMilliseconds(result.ExecutionTime),
                        "Error",
                        comment,
                        actionResult);
                    // Thrown after the history write so the entry exists before the workflow
                    // faults; the catch below also logs this exception as fatal.
                    throw new CopyMoveException(comment);
                }
                else
                {
                    // The success entry holds only result.Message, with no XML attached.
                    service.LogToHistoryList(
                        executionContext.ContextGuid,
                        SPWorkflowHistoryEventType.WorkflowComment,
                        workflowInitiatorUserId,
                        TimeSpan.FromMilliseconds(result.ExecutionTime),
                        "Information",
                        result.Message,
                        null);
                }

                return ActivityExecutionStatus.Closed;
            }
            catch (Exception ex)
            {
                // The original exception is rethrown with a bare throw, so its stack trace is kept
                // for the runtime.
                Log.Fatal(ex.Message, ex);
                throw;
            }
        }

        private string GetItemSourceFolderUrl(int itemId)
        {
            var web = this.__Context.Web;
            var listItemUrl = (string)web.Lists[new Guid(ListId)].GetItemById(itemId).Url;
            // Drops the file name by cutting at the last '/'. A Url with no '/' makes LastIndexOf
            // return -1, and Substring then throws ArgumentOutOfRangeException.
            var folderUrl = listItemUrl.Substring(0, listItemUrl.LastIndexOf('/'));
            return Common.Url.Combine(web.Url, folderUrl);
        }

        private string GetItemTargetFolderUrl(string url)
        {
            // The case-insensitive prefix matches both http and https, and such values are used
            // unchanged.
            if (url.StartsWith("http", StringComparison.OrdinalIgnoreCase))
            {
                return url;
            }
            var currentWeb = this.__Context.Web;
            // A server-relative path such as "/sites/b/Archive" is appended to the web application
            // root from BRIRERELUrl, not to the current web.
            if (url.StartsWith("/"))
            {
                var currentUrl = new BRIRERELUrl(currentWeb.Url);
                return Common.Url.Combine(currentUrl.WebApplicationUrl.ToString(), url);
            }
            return Common.Url.Combine(currentWeb.Url, url);
        }

        private CopyMoveResult Copy(string sourceFolderUrl, string targetFolderUrl, int itemId, string workflowInitiatorUserLogin)
        {
            Log.Debug("Copying item {0} from {1} to {2}", itemId, sourceFolderUrl, targetFolderUrl);

            // Load settings...
            var settings = CopyMoveSettings.Load(__Context.Site);

            // Override - there is no way for the workflow to ignore these
            settings.WarnOnContentTypeLoss = false;
            settings.WarnOnMetaDataLoss = false;
            settings.WarnOnVersionHistoryLoss = false;
            settings.UsePermissionLevels = false;

            // Copy...
            var processor = new CopyMoveProcessor(settings, workflowInitiatorUserLogin);
            // SourceUrl is the folder, and the item is picked by Items. HaltOnWarning false keeps
            // warnings from stopping this unattended run.
            var transaction = new CopyMoveItemTransaction
            {
                IncludeTimestamps = IncludeTimestamps,
                IncludeUserInfo = IncludeUserInfo,
                IncludeVersions = IncludeVersions,
                IncludeSecurity = IncludeSecurity,
                FileExistsAction = Overwrite ? CopyMoveFileExistsAction.Overwrite : CopyMoveFileExistsAction.Skip,
                HaltOnWarning = false,
                SourceUrl = sourceFolderUrl,
                TargetUrl = targetFolderUrl,
                Items = new string[1],
            };
            // The invariant culture keeps the id as plain digits whatever the thread culture; for
            // example, 1234 becomes "1234".
            transaction.Items[0] = itemId.ToString(CultureInfo.InvariantCulture);
            // Execute decides pass or fail only from the returned result's ErrorCode.
            return processor.Copy(transaction);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Creates the logger lazily because the NonSerialized field is empty after persistence.
        /// </summary>
        private ILog Log
        {
            get
            {
                if (_log == null)
                {
                    _log = LogManager.GetLogger();
                }
                return _log;
            }
        }

        #endregion
    }
}
