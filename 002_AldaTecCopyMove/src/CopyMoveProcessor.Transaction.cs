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
        /// The run of an item transaction behind the licence check that Copy, Move, Export and
        /// Import make first; returns the transaction id for GetStatus and GetResult.
        /// </summary>
        internal string TransactLicensed(CopyMoveOperation operation, CopyMoveItemTransaction transaction)
        {
            return this.TransactLicensed(new CopyItemTransaction(operation, transaction, this.theContextUserLogin));
        }

        /// <summary>
        /// The id of the item's current version (SharePoint's _UIVersion, 512 for 1.0), or null
        /// for an item that has no version.
        /// </summary>
        internal static string GetVersionId(SPListItem item)
        {
            object value = item == null ? null : item["_UIVersion"];
            return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The label of the item's current version ("1.0", "2.3"), or null for an item that has no
        /// version.
        /// </summary>
        internal static string GetVersionLabel(SPListItem item)
        {
            object value = item == null ? null : item["_UIVersionString"];
            return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// What the processor's pieces read from a transaction under their own names. The third
        /// value given to the transaction (its visual id) is the login of the user it runs for.
        /// </summary>
        private abstract partial class BasicCopyItemTransaction
        {
            internal string TransactionId => this.Id;

            internal string UserName => this.VisualId;

            internal string ContextUser => this.VisualId;

            internal string Source => this.SourceUrl;

            internal bool ExcludeVersions => !this.IncludeVersions;

            internal bool IncludeUsers => this.IncludeUserInfo;

            internal bool IncludeGroups => this.IncludeUserInfo;

            internal bool IncludeFiles => true;

            internal bool IncludeLists => this.IncludeFolders;

            internal string[] ExcludedProperties => this.ExcludeProperties;

            internal string Filter => this.ExportFilter;

            /// <summary>
            /// A transaction that is run again after the user answered its warnings is no longer
            /// the first; only the first run gathers the questions (subjects) for the user.
            /// </summary>
            internal bool First => this.HaltOnWarning;
        }

        private partial class CopyContext
        {
            /// <summary>
            /// A copy or move starts with the export of its source.
            /// </summary>
            private ProcessingPackage GetCopyPackage(CopyItemTransaction transaction)
            {
                return this.GetExportPackage(transaction);
            }

            /// <summary>
            /// An import reads the package (folder or ZIP file) the transaction's source names.
            /// </summary>
            private ProcessingPackage GetImportPackage(CopyItemTransaction transaction)
            {
                return this.GetImportPackage(transaction, transaction.SourceUrl);
            }

            /// <summary>
            /// The import step of a copy or move reads the folder its export step wrote.
            /// </summary>
            protected override ProcessingPackage CreateImportPackage(string packageFolder)
            {
                return this.GetImportPackage((CopyItemTransaction)this.Transaction, packageFolder);
            }
        }

        private abstract partial class TransactionValidator
        {
            protected void AddWarning(int code, string message)
            {
                this.warnings.AddMessage(code, message);
            }
        }

        private abstract partial class TransactionContext
        {
            /// <summary>
            /// Sets the values a copy of one document brings (NewFileDialog: the values of its
            /// form and the new name) on the imported item, over what the import wrote.
            /// </summary>
            private void SetOverrideFieldValues(object sender, BRIRERELImportEventArgs e)
            {
                CopyItemTransaction request = this.Transaction as CopyItemTransaction;
                SPListItem targetItem = e.TargetElement.Item;
                if (request == null || request.OverrideFieldValues == null || targetItem == null)
                    return;

                foreach (DefaultFieldValue value in request.OverrideFieldValues)
                    targetItem[value.Name] = value.Value.Length == 0 ? null : value.Value;

                targetItem.SystemUpdate();
            }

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

            /// <summary>
            /// Item events stay off on the transaction's thread when they were off on the thread
            /// that created the transaction (SharePoint keeps the switch per thread).
            /// </summary>
            private readonly bool eventFiringDisabled = new CopyMoveMarkerItemEventReceiver().IsEventFiringDisabled;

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
            /// Contexts that only export (a list export) have no import step.
            /// </summary>
            protected virtual ProcessingPackage CreateImportPackage(string packageFolder)
            {
                return null;
            }

            /// <summary>
            /// Reports the progress of a step: the step's share of the whole runs from firstPct to
            /// lastPct and is reached in proportion to the elements done out of the step's totals.
            /// </summary>
            private void ReportProgress(int state, int firstPct, int lastPct, int folderCount, int fileCount, int itemCount)
            {
                long total = (long)Status.TotalFolderCount + Status.TotalFileCount + Status.TotalItemCount;
                long done = (long)folderCount + fileCount + itemCount;
                int progressPct = firstPct;
                if (total > 0)
                {
                    progressPct = firstPct + (int)((lastPct - firstPct) * Math.Min(done, total) / total);
                }

                PushProgress(state, folderCount, fileCount, itemCount, (int)Status.ProgressByteCount, progressPct);
            }

            /// <summary>
            /// Sets a property on the list item of an element before it is imported, so the target
            /// item receives it.
            /// </summary>
            private void UpdateSourceProperties(BRIRERELDeploymentElement element, string name, object value)
            {
                BRIRERELListItemElement item = GetListItemElement(element);
                if (item == null || item.Properties == null)
                {
                    return;
                }

                BRIRERELPropertyElement property = item.Properties[name];
                if (property != null)
                {
                    property.Value = value;
                }
                else
                {
                    item.Properties.Add(new BRIRERELPropertyElement(name, value));
                }
            }

            /// <summary>
            /// Marks the element with the operation that imports it: "4" for a copy, "5" for a move.
            /// </summary>
            private void UpdateSourceProperties(BRIRERELFileElement file, CopyMoveOperation operation)
            {
                this.UpdateSourceProperties(file, "BRIRERELCopyMoveEvent", operation == CopyMoveOperation.Move ? "5" : "4");
            }

            /// <summary>
            /// Removes a property that was set on the element for its import.
            /// </summary>
            private void UpdateSourceProperties(BRIRERELFileElement file, string name)
            {
                BRIRERELListItemElement item = GetListItemElement(file);
                BRIRERELPropertyElement property = item != null && item.Properties != null ? item.Properties[name] : null;
                if (property != null)
                {
                    item.Properties.Remove(property);
                }
            }

            private static BRIRERELListItemElement GetListItemElement(BRIRERELDeploymentElement element)
            {
                BRIRERELFileElement file = element as BRIRERELFileElement;
                return file != null ? file.Item : element as BRIRERELListItemElement;
            }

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
                    import.AfterImport += SetOverrideFieldValues;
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

                    this.ReleaseListLock(this.Transaction);
                }
            }
        }

        private sealed partial class PackageProcessor
        {
            /// <summary>
            /// The walk over a source folder: each child item and sub-folder is validated, and the
            /// walk stops at the first child that ends the validation.
            /// </summary>
            private sealed class FolderValidationState
            {
                internal PackageProcessor Owner;

                internal FileValidationResult Result;

                internal bool ValidateChildItem(SPListItem item)
                {
                    return this.Record(this.Owner.ValidateItem(item, false));
                }

                internal bool ValidateChildFolder(SPListItem item)
                {
                    return this.Record(this.Owner.ValidateItem(item, true));
                }

                private bool Record(FileValidationResult result)
                {
                    if (result == FileValidationResult.Error)
                    {
                        this.Result = result;
                        return false;
                    }

                    return true;
                }
            }
        }

        /// <summary>
        /// Outcome of the validation of one item, file or folder.
        /// </summary>
        private enum FileValidationResult
        {
            Success = 0,

            Error,

            Skip,

            Blocked
        }

        partial class ProcessorSettings
        {
            int maxItemCount;

            /// <summary>
            /// Most items a transaction may hold; 0 means no limit.
            /// </summary>
            internal int MaxItemCount
            {
                get { return this.maxItemCount; }
                set
                {
                    base.FailIfFrozen();
                    this.maxItemCount = value;
                }
            }

            int maxFileCount;

            /// <summary>
            /// Most files a transaction may hold; 0 means no limit.
            /// </summary>
            internal int MaxFileCount
            {
                get { return this.maxFileCount; }
                set
                {
                    base.FailIfFrozen();
                    this.maxFileCount = value;
                }
            }

            int maxFolderCount;

            /// <summary>
            /// Most folders a transaction may hold; 0 means no limit.
            /// </summary>
            internal int MaxFolderCount
            {
                get { return this.maxFolderCount; }
                set
                {
                    base.FailIfFrozen();
                    this.maxFolderCount = value;
                }
            }

            long maxTransactionSize;

            /// <summary>
            /// Most bytes a transaction may hold; 0 means no limit.
            /// </summary>
            internal long MaxTransactionSize
            {
                get { return this.maxTransactionSize; }
                set
                {
                    base.FailIfFrozen();
                    this.maxTransactionSize = value;
                }
            }

            bool includeSubfolders;

            /// <summary>
            /// Whether the contents of sub-folders are validated too.
            /// </summary>
            internal bool IncludeSubfolders
            {
                get { return this.includeSubfolders; }
                set
                {
                    base.FailIfFrozen();
                    this.includeSubfolders = value;
                }
            }

            bool includeLists;

            /// <summary>
            /// Whether an export takes the list itself along.
            /// </summary>
            internal bool IncludeLists
            {
                get { return this.includeLists; }
                set
                {
                    base.FailIfFrozen();
                    this.includeLists = value;
                }
            }

            bool usePermissionLevels;

            /// <summary>
            /// Whether the CopyMove permission bits are required besides the SharePoint ones.
            /// </summary>
            internal bool UsePermissionLevels
            {
                get { return this.usePermissionLevels; }
                set
                {
                    base.FailIfFrozen();
                    this.usePermissionLevels = value;
                }
            }

            string filter;

            /// <summary>
            /// CAML filter of the items an export takes.
            /// </summary>
            internal string Filter
            {
                get { return this.filter; }
                set
                {
                    base.FailIfFrozen();
                    this.filter = value;
                }
            }

            bool warnOnMetaDataLoss;

            /// <summary>
            /// Whether values of fields the target list lacks are reported.
            /// </summary>
            internal bool WarnOnMetaDataLoss
            {
                get { return this.warnOnMetaDataLoss; }
                set
                {
                    base.FailIfFrozen();
                    this.warnOnMetaDataLoss = value;
                }
            }

            bool warnOnVersionHistoryLoss;

            /// <summary>
            /// Whether versions the target cannot keep are reported.
            /// </summary>
            internal bool WarnOnVersionHistoryLoss
            {
                get { return this.warnOnVersionHistoryLoss; }
                set
                {
                    base.FailIfFrozen();
                    this.warnOnVersionHistoryLoss = value;
                }
            }

            bool warnOnContentTypeLoss;

            /// <summary>
            /// Whether content types the target list lacks are reported.
            /// </summary>
            internal bool WarnOnContentTypeLoss
            {
                get { return this.warnOnContentTypeLoss; }
                set
                {
                    base.FailIfFrozen();
                    this.warnOnContentTypeLoss = value;
                }
            }

            string rootFolderUrl;

            /// <summary>
            /// The folder the transaction starts from; it is not counted as a folder of its own.
            /// </summary>
            internal string RootFolderUrl
            {
                get { return this.rootFolderUrl; }
                set
                {
                    base.FailIfFrozen();
                    this.rootFolderUrl = value;
                }
            }

            string[] defaultFieldNames;

            /// <summary>
            /// Fields the user gives default values for; they are not reported as missing.
            /// </summary>
            internal string[] DefaultFieldNames
            {
                get { return this.defaultFieldNames; }
                set
                {
                    base.FailIfFrozen();
                    this.defaultFieldNames = value;
                }
            }

            internal bool ReportDetailedErrors
            {
                get { return this.ShowDetailedErrors; }
                set { this.ShowDetailedErrors = value; }
            }

            internal bool ExcludeVersions
            {
                get { return !this.IncludeVersions; }
                set { this.IncludeVersions = !value; }
            }
        }

        private abstract partial class TransactionContext
        {
            private ProcessingPackage currentPackage;

            /// <summary>
            /// Raises Progress with a copy of the status as it is now; the package the status
            /// speaks of becomes the current item.
            /// </summary>
            private void RaiseStatusUpdate()
            {
                CopyMoveStatusEventHandler handler = this.Progress;

                if (handler != null)
                {
                    handler(this, new CopyMoveStatusEventArgs(this.Status.Clone()));
                }
            }

            /// <summary>
            /// Remembers the package the last status update spoke of.
            /// </summary>
            protected void SetCurrentItem(ProcessingPackage package)
            {
                if (package != null)
                {
                    this.currentPackage = package;
                }
            }

            protected ProcessingPackage CurrentPackage => this.currentPackage;
        }

        private partial class CopyContext
        {
            protected override ProcessingPackage GetCurrentItem() => this.CurrentPackage;
        }

        private partial class ListCopyContext
        {
            protected override ProcessingPackage GetCurrentItem() => this.CurrentPackage;
        }

        /// <summary>
        /// What an item identifier names: an entry as the caller gave it (URL, GUID or ID), or a
        /// list item, file or folder once resolved.
        /// </summary>
        private enum ObjectTypes
        {
            Source = 0,

            Item,

            File,

            Folder
        }

        private partial class CopyItemTransaction
        {
            private readonly DefaultFieldValueCollection _overrideFieldValues;

            internal CopyItemTransaction(CopyMoveOperation operation, CopyMoveItemTransaction transaction, String contextUserLogin)
                : this(OneDocument(transaction), operation, contextUserLogin)
            {
            }

            internal DefaultFieldValueCollection OverrideFieldValues => _overrideFieldValues;

            /// <summary>
            /// NewFileDialog's copy of one document names the document in SourceUrl and its new
            /// name in TargetUrl, with the values of its form in OverrideFieldValues. The processor
            /// reads it as that document in its folder, copied to the target folder; the new name
            /// goes on as the FileLeafRef value set on the copy.
            /// </summary>
            private static CopyMoveItemTransaction OneDocument(CopyMoveItemTransaction transaction)
            {
                if (transaction == null || !transaction.HasOverrideFieldValues || string.IsNullOrEmpty(transaction.SourceUrl) || string.IsNullOrEmpty(transaction.TargetUrl))
                    return transaction;

                CopyMoveItemTransaction copy = transaction.Clone();
                int source = copy.SourceUrl.LastIndexOf('/');
                copy.Items = new[] { copy.SourceUrl.Substring(source + 1) };
                copy.SourceUrl = copy.SourceUrl.Substring(0, source);

                int target = copy.TargetUrl.LastIndexOf('/');
                List<string> values = new List<string>(copy.OverrideFieldValues);
                if (target < copy.TargetUrl.Length - 1)
                    values.Add("FileLeafRef=" + copy.TargetUrl.Substring(target + 1));
                copy.OverrideFieldValues = values.ToArray();
                copy.TargetUrl = copy.TargetUrl.Substring(0, target);
                return copy;
            }

            /// <summary>
            /// Reads "FieldName=Value" pairs as the default field values are read; null for none.
            /// </summary>
            private static DefaultFieldValueCollection ReadFieldValues(string[] pairs)
            {
                if (pairs == null || pairs.Length == 0)
                    return null;

                DefaultFieldValueCollection values = new DefaultFieldValueCollection();
                foreach (string pair in pairs)
                {
                    int index = pair.IndexOf('=');
                    values.Add(pair.Substring(0, index).Trim(), pair.Substring(index + 1));
                }

                return values;
            }
        }

        /// <summary>
        /// A default value the user gives for a field of the imported items.
        /// </summary>
        private sealed class DefaultFieldValue
        {
            internal DefaultFieldValue(string name, string value)
            {
                this.Name = name;
                this.Value = value;
            }

            internal string Name { get; }

            internal string Value { get; }
        }

        private sealed class DefaultFieldValueCollection : List<DefaultFieldValue>
        {
            internal void Add(string name, string value)
            {
                this.Add(new DefaultFieldValue(name, value));
            }
        }

        /// <summary>
        /// Whether the SharePoint farm the processor runs in can be reached.
        /// </summary>
        private sealed class ProcessorEnvironment
        {
            internal bool IsAvailable => Microsoft.SharePoint.Administration.SPFarm.Local != null;
        }
    }
}
