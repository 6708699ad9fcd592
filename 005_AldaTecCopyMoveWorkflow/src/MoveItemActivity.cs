/*
 * Moves one SharePoint list item into a target folder through CopyMoveProcessor and reports the
 * result in the workflow history list. Execute takes the values bound to the dependency properties
 * and finds the folder that holds the item from ListId and ListItem. It resolves TargetFolderUrl
 * against the current web and picks up the initiator from __Context. Move then builds a one-item
 * transaction from the Include flags and Overwrite. An Errors result is written to history and
 * raised as CopyMoveException so the workflow faults; otherwise a comment is logged and the
 * activity closes.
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
    /// Serializable so the runtime can persist the activity and its bound values; only the logger
    /// field is excluded.
    /// </summary>
    [Serializable]
    public class MoveItemActivity : Activity
    {
        #region Init

        /// <summary>
        /// Not serialized; after the activity is restored this is null and the Log property
        /// recreates it.
        /// </summary>
        [NonSerialized]
        private ILog _log;

        #endregion

        #region Dependency Properties

        /// <summary>
        /// Host-bound context that supplies Web, Site and InitiatorUser to Execute and the helpers.
        /// </summary>
        public static DependencyProperty __ContextProperty = DependencyProperty.Register("__Context", typeof(WorkflowContext), typeof(MoveItemActivity));

        /// <summary>
        /// A string parsed with new Guid in GetItemSourceFolderUrl; a value not in GUID format
        /// throws FormatException when the activity runs.
        /// </summary>
        public static DependencyProperty ListIdProperty = DependencyProperty.Register("ListId", typeof(string), typeof(MoveItemActivity));

        /// <summary>
        /// Only its Id is read, to locate the item and to name the single item moved.
        /// </summary>
        public static DependencyProperty ListItemProperty = DependencyProperty.Register("ListItem", typeof(SPItemKey), typeof(MoveItemActivity));
        
        /// <summary>
        /// Accepts an absolute URL, a server-relative path or a web-relative path, resolved by
        /// GetItemTargetFolderUrl.
        /// </summary>
        public static DependencyProperty TargetFolderUrlProperty = DependencyProperty.Register("TargetFolderUrl", typeof(string), typeof(MoveItemActivity));

        /// <summary>
        /// This flag and the three following Include flags are copied as-is onto the transaction in
        /// Move.
        /// </summary>
        public static DependencyProperty IncludeTimestampsProperty = DependencyProperty.Register("IncludeTimestamps", typeof(bool), typeof(MoveItemActivity));

        public static DependencyProperty IncludeUserInfoProperty = DependencyProperty.Register("IncludeUserInfo", typeof(bool), typeof(MoveItemActivity));

        public static DependencyProperty IncludeVersionsProperty = DependencyProperty.Register("IncludeVersions", typeof(bool), typeof(MoveItemActivity));

        public static DependencyProperty IncludeSecurityProperty = DependencyProperty.Register("IncludeSecurity", typeof(bool), typeof(MoveItemActivity));

        /// <summary>
        /// True becomes CopyMoveFileExistsAction.Overwrite in Move; false becomes Skip.
        /// </summary>
        public static DependencyProperty OverwriteProperty = DependencyProperty.Register("Overwrite", typeof(bool), typeof(MoveItemActivity));

        #endregion

        #region Properties

        /// <summary>
        /// Marked optional for validation, but every run dereferences it, so it has to be bound
        /// before Execute.
        /// </summary>
        [ValidationOption(ValidationOption.Optional)]
        public WorkflowContext __Context
        {
            get
            {
                return ((WorkflowContext)(base.GetValue(MoveItemActivity.__ContextProperty)));
            }
            set
            {
                base.SetValue(MoveItemActivity.__ContextProperty, value);
            }
        }

        [ValidationOption(ValidationOption.Required)]
        public string ListId
        {
            get
            {
                return ((string)(base.GetValue(MoveItemActivity.ListIdProperty)));
            }
            set
            {
                base.SetValue(MoveItemActivity.ListIdProperty, value);
            }
        }

        [ValidationOption(ValidationOption.Required)]
        public SPItemKey ListItem
        {
            get
            {
                return ((SPItemKey)(base.GetValue(MoveItemActivity.ListItemProperty)));
            }
            set
            {
                base.SetValue(MoveItemActivity.ListItemProperty, value);
            }
        }

        [ValidationOption(ValidationOption.Required)]
        public string TargetFolderUrl
        {
            get
            {
                return ((string)(base.GetValue(MoveItemActivity.TargetFolderUrlProperty)));
            }
            set
            {
                base.SetValue(MoveItemActivity.TargetFolderUrlProperty, value);
            }
        }

        [ValidationOption(ValidationOption.Required)]
        public bool IncludeTimestamps
        {
            get
            {
                return ((bool)(base.GetValue(MoveItemActivity.IncludeTimestampsProperty)));
            }
            set
            {
                base.SetValue(MoveItemActivity.IncludeTimestampsProperty, value);
            }
        }

        [ValidationOption(ValidationOption.Required)]
        public bool IncludeUserInfo
        {
            get
            {
                return ((bool)(base.GetValue(MoveItemActivity.IncludeUserInfoProperty)));
            }
            set
            {
                base.SetValue(MoveItemActivity.IncludeUserInfoProperty, value);
            }
        }

        [ValidationOption(ValidationOption.Required)]
        public bool IncludeVersions
        {
            get
            {
                return ((bool)(base.GetValue(MoveItemActivity.IncludeVersionsProperty)));
            }
            set
            {
                base.SetValue(MoveItemActivity.IncludeVersionsProperty, value);
            }
        }

        [ValidationOption(ValidationOption.Required)]
        public bool IncludeSecurity
        {
            get
            {
                return ((bool)(base.GetValue(MoveItemActivity.IncludeSecurityProperty)));
            }
            set
            {
                base.SetValue(MoveItemActivity.IncludeSecurityProperty, value);
            }
        }

        [ValidationOption(ValidationOption.Required)]
        public bool Overwrite
        {
            get
            {
                return ((bool)(base.GetValue(MoveItemActivity.OverwriteProperty)));
            }
            set
            {
                base.SetValue(MoveItemActivity.OverwriteProperty, value);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Completes in a single call, returning Closed on success. Every failure is logged as
        /// fatal and rethrown, including the CopyMoveException raised for an Errors result.
        /// </summary>
        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            Log.Debug("Executing MoveItemActivity");
            try
            {
                // The source is the item's current parent folder, taken from the item's URL.
                var sourceFolderUrl = GetItemSourceFolderUrl(this.ListItem.Id);
                var targetFolderUrl = GetItemTargetFolderUrl(TargetFolderUrl);
                // Without an initiator, user id 0 is used for the history entries and a null login
                // goes to CopyMoveProcessor.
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

                // The item id travels separately and becomes the only element of the transaction's
                // Items.
                var result = Move(sourceFolderUrl, targetFolderUrl, this.ListItem.Id, workflowInitiatorUserLogin);

                // The XML form of the result is logged at debug level every time, but it reaches
                // the history list only when the move fails.
                var actionResult = result.ToXml();
                Log.Debug(actionResult);

                var service = executionContext.GetService<ISharePointService>();
                // Only CopyMoveErrorCode.Errors counts as failure; any other code takes the
                // informational branch.
                if (result.ErrorCode == CopyMoveErrorCode.Errors)
                {
                    // Example: Message "Move failed" with errors "X" and "Y" gives "Move failed; "
                    // followed by a newline and "X", then a newline and "Y".
                    var comment = result.Message + "; ";
                    foreach (CopyMoveMessage message in result.Errors)
                    {
                        comment += Environment.NewLine;
                        comment += message.Text;
                    }
                    // Records WorkflowError with the duration from ExecutionTime in milliseconds,
                    // the outcome "Error", the joined comment and the XML result.
                    service.LogToHistoryList(
                        executionContext.ContextGuid,
                        SPWorkflowHistoryEventType.WorkflowError,
                        workflowInitiatorUserId,
                        TimeSpan.FromMilliseconds(result.ExecutionTime),
                        "Error",
                        comment,
                        actionResult);
                    // Raised after the history entry is written; the surrounding catch logs it as
                    // fatal before passing it on.
                    throw new CopyMoveException(comment);
                }
                else
                {
                    // On success only the result message is stored, with no XML.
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
                // A bare throw keeps the original stack trace.
                Log.Fatal(ex.Message, ex);
                throw;
            }
        }

        private string GetItemSourceFolderUrl(int itemId)
        {
            var web = this.__Context.Web;
            var listItemUrl = (string)web.Lists[new Guid(ListId)].GetItemById(itemId).Url;
            // Cuts off the file name at the last '/'. With no '/' in the Url, LastIndexOf gives -1
            // and Substring throws ArgumentOutOfRangeException.
            var folderUrl = listItemUrl.Substring(0, listItemUrl.LastIndexOf('/'));
            return Common.Url.Combine(web.Url, folderUrl);
        }

        private string GetItemTargetFolderUrl(string url)
        {
            // Any value starting with http or https, in any letter case, is taken as already
            // absolute.
            if (url.StartsWith("http", StringComparison.OrdinalIgnoreCase))
            {
                return url;
            }
            var currentWeb = this.__Context.Web;
            // A leading '/' means server-relative: the path is joined to the web application root
            // from BRIRERELUrl.
            if (url.StartsWith("/"))
            {
                var currentUrl = new BRIRERELUrl(currentWeb.Url);
                return Common.Url.Combine(currentUrl.WebApplicationUrl.ToString(), url);
            }
            // Any other value is joined to the current web's URL; for example, "Archive" lands
            // under that web.
            return Common.Url.Combine(currentWeb.Url, url);
        }

        private CopyMoveResult Move(string sourceFolderUrl, string targetFolderUrl, int itemId, string workflowInitiatorUserLogin)
        {
            Log.Debug("Moving item {0} from {1} to {2}", itemId, sourceFolderUrl, targetFolderUrl);

            // Load settings...
            var settings = CopyMoveSettings.Load(__Context.Site);

            // Override - there is no way for the workflow to ignore these
            settings.WarnOnContentTypeLoss = false;
            settings.WarnOnVersionHistoryLoss = false;
            settings.WarnOnMetaDataLoss = false;
            settings.UsePermissionLevels = false;

            // Move...
            var processor = new CopyMoveProcessor(settings, workflowInitiatorUserLogin);
            // SourceUrl names the folder and Items names the item. With HaltOnWarning false,
            // warnings do not stop the move.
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
            // Formats the id with the invariant culture so it stays plain digits, for example 57
            // becomes "57".
            transaction.Items[0] = itemId.ToString(CultureInfo.InvariantCulture);
            // Execute decides the outcome only from this result's ErrorCode.
            return processor.Move(transaction);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Builds the logger lazily because the NonSerialized field is empty once the activity is
        /// restored.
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
