namespace AldaTec.CopyMove
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using Microsoft.SharePoint;
    using AldaTec.Platform.Deployment;
    using AldaTec.Platform.Deployment.Model;

    public sealed partial class CopyMoveProcessor
    {
        /// <summary>
        /// A transaction as the processor runs it: the caller's transaction with its operation and
        /// the login of the user it runs for. The transaction id is the caller's, or a new one.
        /// </summary>
        private abstract class BasicCopyItemTransaction
        {
            private readonly CopyMoveOperation operation;
            private readonly CopyMoveTransaction transaction;
            private readonly string contextUserLogin;
            private readonly string transactionId;

            protected BasicCopyItemTransaction(CopyMoveOperation operation, CopyMoveTransaction transaction, string contextUserLogin)
            {
                this.operation = operation;
                this.transaction = transaction;
                this.contextUserLogin = contextUserLogin;

                if (String.IsNullOrEmpty(transaction.Id))
                {
                    transaction.Id = Guid.NewGuid().ToString("N");
                }

                this.transactionId = transaction.Id;
            }

            internal string TransactionId => this.transactionId;

            internal string Id => this.transactionId;

            internal CopyMoveOperation Operation => this.operation;

            /// <summary>
            /// The login of the user the transaction runs for.
            /// </summary>
            internal string UserName => this.contextUserLogin;

            internal string ContextUser => this.contextUserLogin;

            internal string SourceUrl => this.transaction.SourceUrl;

            internal string Source => this.transaction.SourceUrl;

            internal string TargetUrl => this.transaction.TargetUrl;

            internal CopyMoveFileExistsAction FileExistsAction => this.transaction.FileExistsAction;

            internal bool ExcludeVersions => !this.transaction.IncludeVersions;

            internal bool IncludeSecurity => this.transaction.IncludeSecurity;

            internal bool IncludeUsers => this.transaction.IncludeUserInfo;

            internal bool IncludeGroups => this.transaction.IncludeUserInfo;

            internal bool IncludeTimestamps => this.transaction.IncludeTimestamps;

            internal bool IncludeFiles => true;

            internal bool IncludeLists => this.transaction.IncludeFolders;

            internal bool IncludeAttachments => this.transaction.IncludeAttachments;

            internal bool HaltOnWarning => this.transaction.HaltOnWarning;

            internal string[] ExcludedProperties => this.transaction.ExcludeProperties;

            internal string Filter => this.transaction.ExportFilter;

            /// <summary>
            /// A transaction that is run again after the user answered its warnings is no longer
            /// the first; only the first run gathers the questions (subjects) for the user.
            /// </summary>
            internal bool First => !this.transaction.HaltOnWarning;

            internal abstract TransactionContext CreateContext(CopyMoveSettings settings);
        }

        private abstract partial class TransactionContext
        {
            /// <summary>
            /// What one step of a transaction runs: the export or import settings built and
            /// validated for it, with the type of the list it works on.
            /// </summary>
            internal sealed class ProcessingPackage
            {
                private readonly SPBaseType baseType;
                private readonly SPListTemplateType baseTemplate;
                private readonly BRIRERELDeploymentSettings settings;

                internal ProcessingPackage(SPBaseType baseType, SPListTemplateType baseTemplate, BRIRERELDeploymentSettings settings)
                {
                    this.baseType = baseType;
                    this.baseTemplate = baseTemplate;
                    this.settings = settings;
                }

                internal SPBaseType BaseType => this.baseType;

                internal SPListTemplateType BaseTemplate => this.baseTemplate;

                internal BRIRERELExportSettings ExportSettings => this.settings as BRIRERELExportSettings;

                internal BRIRERELImportSettings ImportSettings => this.settings as BRIRERELImportSettings;
            }

            private bool isDebugMode;

            internal bool DebugMode
            {
                get { return this.isDebugMode; }
                set { this.isDebugMode = value; }
            }

            internal string RedirectUrl
            {
                get { return _redirectUrl; }
                set { _redirectUrl = value; }
            }

            /// <summary>
            /// The customer hook runs when the settings name an event receiver class.
            /// </summary>
            private bool HasEventReceiver => !String.IsNullOrEmpty(this.Settings.EventReceiverClass);

            /// <summary>
            /// A transaction is pending while its thread runs.
            /// </summary>
            internal bool IsPendingTransaction => this.IsAlive;

            /// <summary>
            /// Builds what the transaction runs (null when validation failed; the reasons are in
            /// Errors and Warnings).
            /// </summary>
            protected abstract ProcessingPackage CreateProcessingPackage();

            /// <summary>
            /// Builds the import step of a copy or move from the folder the export step wrote.
            /// </summary>
            protected abstract ProcessingPackage CreateImportPackage(string packageFolder);

            /// <summary>
            /// Starts the transaction on its own thread.
            /// </summary>
            internal void Transact()
            {
                this.Start();
            }

            internal CopyMoveStatus GetStatus()
            {
                return this.Status.Clone();
            }

            /// <summary>
            /// Waits for the transaction to end and returns its result.
            /// </summary>
            internal CopyMoveResult GetResult()
            {
                this.Wait();
                return this.Result;
            }

            /// <summary>
            /// Once the thread has ended, it is joined, so the execution time is final. Returns
            /// whether the transaction has ended.
            /// </summary>
            internal bool TryComputeExecutionTime()
            {
                if (!this.IsAlive)
                {
                    this.Wait();
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Copy and move: the source is exported into the transaction's temporary folder, that
            /// folder is imported into the target, and for a move the source is then removed
            /// (files and items first, folders deepest first). The list lock is checked for both
            /// and taken for a move. The markers, the audit entries and the result items are
            /// written by the import event handlers.
            /// </summary>
            private void ExecuteCopyMove(ProcessingPackage package)
            {
                BRIRERELExport export = null;
                BRIRERELImport import = null;
                List<BRIRERELDeploymentElement> importedElements = new List<BRIRERELDeploymentElement>();
                List<BRIRERELFolderElement> importedFolders = new List<BRIRERELFolderElement>();

                this.EnsureProcessorThreadRunning(this.Transaction);

                try
                {
                    UpdateStatus(package, (int)CopyMoveState.Exporting, 11);

                    export = new BRIRERELExport(package.ExportSettings);
                    export.Progress += ExportProgress;
                    export.Completed += ExportStatistics;
                    export.Run();

                    string packageFolder = export.Settings.FileLocation;
                    ProcessingPackage importPackage = this.CreateImportPackage(packageFolder);

                    // A failed validation of the target leaves its reasons in Errors and Warnings.
                    if (importPackage == null)
                    {
                        DeleteTemporaryDirectory(packageFolder);
                        return;
                    }

                    UpdateStatus(importPackage, (int)CopyMoveState.Importing, 50);

                    import = new BRIRERELImport(importPackage.ImportSettings);
                    import.Warning += OnImportWarning;
                    import.Progress += ImportProgress;
                    import.Completed += ImportStatistics;
                    import.BeforeImport += StoreSourceUrl;
                    import.BeforeImport += StoreCopyMoveEvent;
                    import.AfterImport += ResetCopyMoveEvent;
                    import.AfterImport += UpdateTargetCopyMoveEvent;
                    import.AfterImport += TrackImportedItem;
                    import.AfterImport += delegate(object sender, BRIRERELImportEventArgs e)
                    {
                        BRIRERELFolderElement folder = e.SourceElement as BRIRERELFolderElement;

                        if (folder != null)
                            importedFolders.Add(folder);
                        else
                            importedElements.Add(e.SourceElement);

                        using (AuditDestination audit = new AuditDestination(this))
                            audit.Write(e.TargetElement, this.Transaction.SourceUrl);

                        using (AuditSource audit = new AuditSource(this))
                            audit.Write(e.SourceElement, this.Transaction.TargetUrl);
                    };
                    import.Run();

                    if (this.Transaction.Operation == CopyMoveOperation.Move && Errors.Count == 0)
                    {
                        UpdateStatus(importPackage, (int)CopyMoveState.Deleting, 90);

                        using (RemoveSourceFolders remover = new RemoveSourceFolders(this))
                        {
                            foreach (BRIRERELDeploymentElement element in importedElements)
                                remover.Remove(element);

                            // The folders come parent first; Remove(folders) takes them deepest
                            // first and only when they are empty.
                            remover.Remove(importedFolders);
                        }
                    }

                    UpdateStatus(importPackage, (int)CopyMoveState.CleaningUp, 95);
                    DeleteTemporaryDirectory(packageFolder);

                    UpdateStatus(importPackage, (int)CopyMoveState.Completed, 100);
                }
                finally
                {
                    if (import != null)
                        import.Dispose();

                    if (export != null)
                        export.Dispose();
                }
            }
        }
    }
}
