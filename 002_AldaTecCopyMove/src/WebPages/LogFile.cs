using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Microsoft.SharePoint;
using AldaTec.Diagnostics;
using AldaTec.Licensing;

namespace AldaTec.CopyMove.WebPages
{
    /// <summary>
    /// The log of a legacy job: it runs the job through the product's processor (on the thread the
    /// Run page starts) and keeps what the pages poll: the progress, the errors, the warnings and
    /// the messages to show.
    /// </summary>
    internal sealed class LogFile
    {
        private static readonly ILog log = LogManager.GetLogger("LogFile");

        private readonly string id;
        private readonly string loginName;
        private readonly CultureInfo culture;
        private readonly OperationInfo operationInfo;
        private readonly CopyMoveSettings settings;
        private readonly Stack<string> progressMessages = new Stack<string>();

        private volatile IList<string> errors = new List<string>();
        private volatile IList<string> warnings = new List<string>();
        private volatile int progress;
        private volatile bool initialized;
        private volatile bool runDetailed = true;

        internal LogFile(string id, SPContext spContext, string loginName, CultureInfo culture, OperationInfo operationInfo)
        {
            this.id = id;
            this.loginName = loginName;
            this.culture = culture;
            this.operationInfo = operationInfo;
            this.operationInfo.ExecutionId = id;
            this.settings = CopyMoveSettings.Load(spContext.Site);
        }

        /// <summary>
        /// The job id: the key of the execution context in the application cache.
        /// </summary>
        internal string Id
        {
            get { return this.id; }
        }

        internal OperationInfo OperationInfo
        {
            get { return this.operationInfo; }
        }

        internal IList<string> Errors
        {
            get { return this.errors; }
        }

        internal IList<string> Warnings
        {
            get { return this.warnings; }
        }

        /// <summary>
        /// Messages for the user, taken one at a time by the progress callback.
        /// </summary>
        internal Stack<string> ProgressMessages
        {
            get { return this.progressMessages; }
        }

        /// <summary>
        /// 0 to 100; 100 once the job has done its work.
        /// </summary>
        internal int Progress
        {
            get { return this.progress; }
        }

        /// <summary>
        /// Whether a run has been accepted and not handed back for another one.
        /// </summary>
        internal bool Initialized
        {
            get { return this.initialized; }
        }

        /// <summary>
        /// A detailed run stops at warnings and reports them; after the user has seen them the next
        /// run goes on regardless.
        /// </summary>
        internal bool RunDetailed
        {
            get { return this.runDetailed; }
            set
            {
                this.runDetailed = value;
                if (!value)
                {
                    // The user has accepted the warnings: the page no longer reports them.
                    this.warnings = new List<string>();
                }
            }
        }

        /// <summary>
        /// Runs the job: the processor copies or moves the selected items (behind the product's
        /// licence check), and the log follows its progress and keeps its errors and warnings.
        /// </summary>
        internal void AcceptResponsability()
        {
            this.Run(delegate(CopyMoveProcessor processor, CopyMoveItemTransaction transaction)
            {
                return this.operationInfo.Operation == CopyMoveOperation.Move
                    ? processor.MoveAsync(transaction)
                    : processor.CopyAsync(transaction);
            });
        }

        /// <summary>
        /// Runs the job, which the given call of the processor starts, and follows it to its end.
        /// </summary>
        internal void Run(Func<CopyMoveProcessor, CopyMoveItemTransaction, string> start)
        {
            this.initialized = true;
            this.progress = 0;
            this.errors = new List<string>();
            this.warnings = new List<string>();

            Thread.CurrentThread.CurrentCulture = this.culture;
            Thread.CurrentThread.CurrentUICulture = this.culture;

            bool halted = false;
            List<string> newErrors = new List<string>();
            List<string> newWarnings = new List<string>();
            try
            {
                CopyMoveItemTransaction transaction = new CopyMoveItemTransaction(Guid.NewGuid().ToString("N"));
                transaction.SourceUrl = this.operationInfo.SourceUrl;
                transaction.TargetUrl = this.operationInfo.TargetUrl;
                transaction.Items = this.operationInfo.SelectedItems.ToArray();
                transaction.IncludeVersions = this.operationInfo.IncludeVersions;
                transaction.IncludeSecurity = this.operationInfo.IncludeItemPermissions;
                transaction.HaltOnWarning = this.runDetailed;

                CopyMoveSettings jobSettings = this.settings.Clone();
                jobSettings.UseRecycleBin = this.operationInfo.TaskOptions.Recycle;
                CopyMoveProcessor processor = new CopyMoveProcessor(jobSettings, this.loginName);

                string transactionId = start(processor, transaction);

                CopyMoveStatus status = processor.GetStatus(transactionId);
                while (status.Running)
                {
                    // 100 means done to the page, so a running job shows at most 99.
                    this.progress = Math.Min(Math.Max(status.ProgressPct, 0), 99);
                    Thread.Sleep(250);
                    status = processor.GetStatus(transactionId);
                }

                CopyMoveResult result = processor.GetResult(transactionId);
                if (result.Errors != null)
                {
                    newErrors.AddRange(result.Errors.Select(message => message.Text));
                }
                if (result.Warnings != null && result.Warnings.Length > 0 && this.runDetailed)
                {
                    newWarnings.AddRange(result.Warnings.Select(message => message.Text));
                    halted = newErrors.Count == 0;
                }
                if (newErrors.Count == 0 && newWarnings.Count == 0 && !string.IsNullOrEmpty(result.Message))
                {
                    lock (this.progressMessages)
                    {
                        this.progressMessages.Push(result.Message);
                    }
                }
            }
            catch (LicenseException e)
            {
                // The processor refuses a job the licence does not cover; the log says why, in
                // the words the pages use for the licence.
                log.Warn(e.Message, e);
                string description, warning, information;
                CopyMoveApplication.LookupLicenseStatus(out description, out warning, out information);
                newErrors.Add(Resources.GetString("LicenseError_Title") + ": " + description);
            }
            catch (Exception e)
            {
                log.Error(e.Message, e);
                newErrors.Add(e.Message);
            }

            this.errors = newErrors;
            this.warnings = newWarnings;
            if (halted)
            {
                // The job waits for the user to accept the warnings; the next run starts anew.
                this.initialized = false;
            }
            else if (newErrors.Count == 0)
            {
                this.progress = 100;
            }
        }
    }
}
