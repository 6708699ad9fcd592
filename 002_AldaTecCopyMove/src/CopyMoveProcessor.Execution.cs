/*
 * Runs a copy, move, export or import transaction on a worker thread and reports its progress and
 * outcome. RunThread is the thread body. It publishes a starting status, builds a
 * ProcessingPackage and passes it to ExecuteTransaction, which runs ExecuteCopyMove, ExecuteExport
 * or ExecuteImport between optional before- and after-transaction event receiver calls. RunThread
 * then settles the final state and raises Completed or Aborted. A Move is guarded by a
 * time-stamped lock kept in the list root folder's property bag; only the transaction whose id it
 * carries removes it. Helpers edit deployment element properties, resolve element URLs and build
 * localized status text.
 */
namespace AldaTec.CopyMove
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Threading;
    using Microsoft.SharePoint;
    using AldaTec.Common;
    using AldaTec.Platform;
    using AldaTec.Platform.Deployment;
    using AldaTec.Platform.Deployment.Model;
    using AldaTec.Text;

    public sealed partial class CopyMoveProcessor
    {
        #region Nested Types

        /// <summary>Base class for processor objects.</summary>
        private abstract partial class TransactionContext
        {
            #region Private Constants

            /// <summary>
            /// Property-bag key on a list's root folder whose value has the form
            /// "ticks|transactionId", with the ticks taken from UTC time.
            /// </summary>
            private const string LockKey = "sppcopymove_lock";
            /// <summary>
            /// Name of the per-version property that SetVersionEventProperty writes on each file
            /// version.
            /// </summary>
            private const string EventPropertyName = "BRIRERELCopyMoveEvent";
            /// <summary>
            /// Named thread-data slot into which RunThread puts the transaction's context user, so
            /// code running on the processor thread can read it back.
            /// </summary>
            private const string ContextUserSlotName = "CopyMoveContextUser";

            /// <summary>
            /// Serializes the list lock check and write so two transactions cannot both take it.
            /// </summary>
            private static readonly object ListLockSync = new object();

            /// <summary>
            /// Message codes recorded in Errors and Warnings. UnexpectedErrorCode is used for any
            /// exception other than CopyMoveException that ends RunThread.
            /// </summary>
            private const int UnexpectedErrorCode = 2;
            private const int WebPartWarningCode = 117;
            private const int ConcurrentMoveErrorCode = 251;
            private const int ExportWebPartErrorCode = 253;
            private const int ImportWebPartErrorCode = 254;
            private const int ImportErrorCode = 259;
            /// <summary>
            /// SharePoint error code that ExecuteImport records as ImportErrorCode instead of
            /// rethrowing.
            /// </summary>
            private const int HandledImportSPErrorCode = -2130575223;

            #endregion

            #region Protected Properties

            #endregion

            #region Private Methods

            /// <summary>
            /// Checks the list lock and, for a Move, takes it. The list is resolved from TargetUrl
            /// for Import and from SourceUrl for every other operation. The method throws
            /// CopyMoveException with ConcurrentMoveErrorCode when a different transaction holds a
            /// lock less than one hour old.
            /// </summary>
            private void EnsureProcessorThreadRunning(BasicCopyItemTransaction processor)
            {
                SPSite listSite = null;
                SPWeb listWeb = null;
                bool lockTaken = false;

                try
                {
                    // The static sync object makes the read, check and write of the lock one step
                    // for all transactions in this process. lockTaken lets finally exit only a
                    // monitor that was actually entered.
                    Monitor.Enter(ListLockSync, ref lockTaken);

                    string siteUrl;

                    if (processor.Operation == CopyMoveOperation.Import)
                        siteUrl = processor.TargetUrl;
                    else
                        siteUrl = processor.SourceUrl;

                    listSite = new SPSite(siteUrl);
                    listWeb = listSite.OpenWeb();

                    // The list is looked up by the path part of the same URL that opened the site.
                    string listPath = new AldaTec.Common.Url(siteUrl).Path;
                    SPList list = listWeb.GetList(listPath);

                    SPFolder rootFolder = list.RootFolder;

                    // Null or empty when no lock has been written, which skips the whole check.
                    string listLock = (string)rootFolder.Properties[LockKey];

                    if (!String.IsNullOrEmpty(listLock))
                    {
                        // A value that does not split into exactly two parts, or whose first part
                        // is not a number, is treated as no lock and is overwritten by a Move.
                        string[] listLockParts = listLock.Split('|');

                        if (listLockParts.Length == 2)
                        {
                            long listLockTicks;

                            if (Int64.TryParse(listLockParts[0], out listLockTicks))
                            {
                                // Only a lock held by another transaction can block this one.

                                if (processor.TransactionId != listLockParts[1])
                                {
                                    // Verify the lock is an active lock (less than one hour
                                    // old). If not simply re-write the lock.

                                    if (listLockTicks > DateTime.UtcNow.AddHours(-1).Ticks)
                                    {
                                        // Example: a lock written 30 minutes ago by another
                                        // transaction has ticks later than now minus one hour, so
                                        // this throws. A lock written 70 minutes ago fails the
                                        // comparison and falls through, and a Move then rewrites
                                        // it.
                                        string message = Resources.GetString("Error_ConcurrentMove_Template", Culture, list.Title);
                                        throw new CopyMoveException(ConcurrentMoveErrorCode, message);
                                    }
                                }
                            }
                        }
                    }

                    // A move operation locks the source list for the length of the transaction
                    // to ensure two processors are not trying to delete the same items
                    // simultaneously.

                    if (processor.Operation == CopyMoveOperation.Move && !listSite.ReadOnly)
                    {
                        // A read-only site gets the concurrency check but no lock. A lock already
                        // held by this same transaction is refreshed with a new timestamp.
                        _log.Debug("Locking list '{0}' for transaction '{1}'",
                            rootFolder.ServerRelativeUrl, processor.TransactionId);

                        // UTC ticks keep the one-hour age check independent of the server's time
                        // zone.
                        listLock = String.Format("{0}|{1}",
                            DateTime.UtcNow.Ticks, processor.TransactionId);

                        rootFolder.Properties[LockKey] = listLock;
                        // Without Update the lock would exist only on this in-memory folder object
                        // and no other transaction would see it.
                        rootFolder.Update();
                    }
                }
                catch (IOException ex)
                {
                    // Failures opening the site or list, or saving the lock, are logged and
                    // reported with the concurrent-move code, naming the URL. The
                    // CopyMoveException thrown above is neither IOException nor SPException, so it
                    // passes through unchanged.
                    string logMessage = String.Format("Error enforcing locking on list '{0}'", processor.SourceUrl);
                    _log.Error(logMessage, ex);

                    string message = Resources.GetString("Error_ConcurrentMove_Template", Culture, processor.SourceUrl);
                    throw new CopyMoveException(ConcurrentMoveErrorCode, message);
                }
                catch (SPException ex)
                {
                    string logMessage = String.Format("Error enforcing locking on list '{0}'", processor.SourceUrl);
                    _log.Error(logMessage, ex);

                    string message = Resources.GetString("Error_ConcurrentMove_Template", Culture, processor.SourceUrl);
                    throw new CopyMoveException(ConcurrentMoveErrorCode, message);
                }
                finally
                {
                    // The web is disposed before the site that opened it, and the monitor is
                    // released only after both are disposed.
                    if (listWeb != null)
                        listWeb.Dispose();

                    if (listSite != null)
                        listSite.Dispose();

                    if (lockTaken)
                        Monitor.Exit(ListLockSync);
                }
            }

            /// <summary>
            /// Removes the lock a Move wrote on the source list when its transaction ends, and only
            /// while the lock is still this transaction's own.
            /// </summary>
            private void ReleaseListLock(BasicCopyItemTransaction processor)
            {
                using (SPSite listSite = new SPSite(processor.SourceUrl))
                using (SPWeb listWeb = listSite.OpenWeb())
                {
                    SPFolder rootFolder = listWeb.GetList(new AldaTec.Common.Url(processor.SourceUrl).Path).RootFolder;
                    string listLock = (string)rootFolder.Properties[LockKey];

                    // The ownership test matches the "|" + TransactionId suffix with ordinal
                    // comparison. A lock that another transaction rewrote after this one's lock
                    // expired is therefore left in place.
                    if (listLock != null && listLock.EndsWith("|" + processor.TransactionId, StringComparison.Ordinal))
                    {
                        // DeleteProperty changes only the folder object; Update persists the
                        // removal.
                        rootFolder.DeleteProperty(LockKey);
                        rootFolder.Update();
                    }
                }
            }

            /// <summary>
            /// Thread body. Listeners get StatusChanged at start, StatusChanged at stop, then
            /// exactly one of Completed or Aborted. Aborted fires only when an exception escaped
            /// the work.
            /// </summary>
            private void RunThread()
            {
                _log.Debug("Processor thread started");

                // Stores the context user in the named slot before any work runs, so every step on
                // this thread can reach it.
                Thread.SetData(Thread.GetNamedDataSlot(ContextUserSlotName), Transaction.ContextUser);

                ProcessingPackage aggregator = null;
                // Stays true only when an exception ends the try block. A run that finishes in the
                // Failed state because Errors is not empty still raises Completed, not
                // Aborted.
                bool failed = true;

                // Running is set before the first StatusChanged, so listeners see a running
                // transaction in the Starting state with progress 1.
                Status.Running = true;
                UpdateStatus(null, (int)CopyMoveState.Starting, 1);
                OnThreadStarted();
                Thread.Sleep(100);

                try
                {
                    aggregator = CreateProcessingPackage();

                    // With a null package no operation runs, and the final state then depends only
                    // on the Errors and Warnings already recorded.
                    if (aggregator != null)
                        ExecuteTransaction(aggregator);

                    // The state is adjusted only if the operation did not reach Completed.
                    // Example: an import that hits the handled SharePoint error stays in Importing
                    // with one error, so it becomes Failed. A redirect from the before-transaction
                    // receiver returns without any state change, so with no errors or warnings the
                    // state stays as it was.
                    if (Status.State != CopyMoveState.Completed && Errors.Count > 0)
                        UpdateStatus(aggregator, (int)CopyMoveState.Failed, 0);
                    else if (Status.State != CopyMoveState.Completed && Warnings.Count > 0)
                        UpdateStatus(aggregator, (int)CopyMoveState.CompletedWithWarnings, 0);

                    failed = false;
                }
                catch (CopyMoveException ex)
                {
                    // CopyMoveException carries its own error code, which is recorded as is.
                    _log.Warn("Processor thread terminated by an error");
                    Errors.AddMessage(ex.ErrorCode, ex.Message, ex);
                    UpdateStatus(aggregator, (int)CopyMoveState.Failed, 0);
                }
                catch (Exception ex)
                {
                    // Any other exception is logged with its details and recorded under
                    // UnexpectedErrorCode. aggregator is still null here if
                    // CreateProcessingPackage threw.
                    _log.Warn("Processor thread terminated by an unexpected error");
                    _log.Error(ex.Message, ex);
                    Errors.AddMessage(UnexpectedErrorCode, ex.Message, ex);
                    UpdateStatus(aggregator, (int)CopyMoveState.Failed, 0);
                }
                finally
                {
                    // Running is cleared before StatusChanged reports that the thread stopped.
                    Status.Running = false;
                }

                OnThreadStopped();

                if (failed)
                    OnAborted();
                else
                    OnCompleted();

                _log.Debug("Processor thread completed");
            }

            private void ExecuteTransaction(ProcessingPackage aggregator)
            {
                DisabledItemEventsScope eventsScope = null;

                try
                {
                    // The scope is disposed in finally, so event firing is restored even when the
                    // operation throws.
                    if (eventFiringDisabled)
                    {
                        _log.Debug("Disabling SharePoint event firing");
                        eventsScope = new DisabledItemEventsScope();
                    }

                    // A new receiver instance is created for each call, so the before and after
                    // calls do not share receiver instance state.
                    if (HasEventReceiver)
                    {
                        CopyMoveEventReceiver receiver = CreateEventReceiver();

                        if (receiver != null)
                        {
                            CopyMoveEventProperties properties = CreateEventProperties();
                            receiver.OnBeforeTransaction(properties);

                            // A non-empty RedirectUrl from OnBeforeTransaction ends the
                            // transaction before any copy, move, export or import starts, and the
                            // after-transaction call is skipped.
                            if (!String.IsNullOrEmpty(properties.RedirectUrl))
                            {
                                _log.Debug("Processor thread aborted by custom redirect");
                                RedirectUrl = properties.RedirectUrl;
                                return;
                            }
                        }
                    }

                    // An operation outside these four runs nothing and records no error.
                    switch (Transaction.Operation)
                    {
                        case CopyMoveOperation.Copy:
                        case CopyMoveOperation.Move:
                            ExecuteCopyMove(aggregator);
                            break;

                        case CopyMoveOperation.Export:
                            ExecuteExport(aggregator);
                            break;

                        case CopyMoveOperation.Import:
                            ExecuteImport(aggregator);
                            break;
                    }

                    if (HasEventReceiver)
                    {
                        CopyMoveEventReceiver receiver = CreateEventReceiver();

                        if (receiver != null)
                        {
                            CopyMoveEventProperties properties = CreateEventProperties();
                            receiver.OnAfterTransaction(properties);

                            // After the transaction the redirect only records the URL, since the
                            // work has already finished.
                            if (!String.IsNullOrEmpty(properties.RedirectUrl))
                            {
                                _log.Debug("Processor thread aborted by custom redirect");
                                RedirectUrl = properties.RedirectUrl;
                            }
                        }
                    }
                }
                finally
                {
                    if (eventsScope != null)
                        eventsScope.Dispose();
                }
            }

            [SuppressMessage("SPCAF.Rules.SupportabilityGroup", "SPC030207:DoNotWriteToFileSystem", Justification = "By design - temporary disk storage is required for ZIP export.")]
            private void ExecuteExport(ProcessingPackage aggregator)
            {
                BRIRERELExport export = null;

                try
                {
                    // Progress moves from 21 during export to 85 while compressing, 95 during
                    // cleanup and 100 on completion.
                    UpdateStatus(aggregator, (int)CopyMoveState.Exporting, 21);

                    export = new BRIRERELExport(aggregator.ExportSettings);
                    // Export progress and statistics are forwarded to this processor's handlers
                    // while Run executes.
                    export.Progress += SecondaryExportProgress;
                    export.Completed += SecondaryExportStatistics;
                    export.Run();

                    UpdateStatus(aggregator, (int)CopyMoveState.Compressing, 85);

                    string exportDirectory = export.Settings.FileLocation;
                    // TargetUrl is used as a file system path for the ZIP output.
                    string zipFile = Transaction.TargetUrl;

                    if (String.IsNullOrEmpty(zipFile))
                    {
                        // With no target, the ZIP goes to the temporary files location under the
                        // transaction id, for example "<TransactionId>.zip".
                        zipFile = Path.Combine(Settings.TemporaryFilesLocation, Transaction.TransactionId + ".zip");
                    }
                    else
                    {
                        try
                        {
                            // If the target is an existing directory, the ZIP is named after the
                            // transaction inside it, so "D:\Exports" becomes
                            // "D:\Exports\<TransactionId>.zip". FileNotFoundException means the
                            // target does not exist yet, and it is used as the file name as given.
                            if ((File.GetAttributes(zipFile) & FileAttributes.Directory) == FileAttributes.Directory)
                                zipFile = Path.Combine(zipFile, Transaction.TransactionId + ".zip");
                        }
                        catch (FileNotFoundException)
                        {
                        }
                    }

                    // An existing file at the chosen path is replaced.
                    if (File.Exists(zipFile))
                        File.Delete(zipFile);

                    _log.Debug("Creating ZIP file '{0}'", zipFile);
                    ZipHelper.CreateFromDirectory(exportDirectory, zipFile);

                    UpdateStatus(aggregator, (int)CopyMoveState.CleaningUp, 95);
                    // The uncompressed export folder is removed only after the ZIP is written,
                    // unless KeepTemporaryFilesUntilCleanup is set.
                    DeleteTemporaryDirectory(export.Settings.FileLocation);

                    UpdateStatus(aggregator, (int)CopyMoveState.Completed, 100);
                }
                finally
                {
                    if (export != null)
                        export.Dispose();
                }
            }

            private void ExecuteImport(ProcessingPackage aggregator)
            {
                BRIRERELImport import = null;

                try
                {
                    // OnImportWarning can throw CopyMoveAbortException during Run and end a Move.
                    // AfterImport feeds each imported item to TrackSecondaryImportedItem.
                    UpdateStatus(aggregator, (int)CopyMoveState.Importing, 21);

                    import = new BRIRERELImport(aggregator.ImportSettings);
                    import.Warning += OnImportWarning;
                    import.Progress += SecondaryImportProgress;
                    import.Completed += SecondaryImportStatistics;
                    import.AfterImport += TrackSecondaryImportedItem;
                    import.Run();

                    // Cleanup and Completed are reached only when Run returns normally.
                    UpdateStatus(aggregator, (int)CopyMoveState.CleaningUp, 95);
                    DeleteTemporaryDirectory(import.Settings.FileLocation);

                    UpdateStatus(aggregator, (int)CopyMoveState.Completed, 100);
                }
                catch (BRIRERELImportException ex)
                {
                    // Only this one SharePoint error code, wrapped in BRIRERELImportException, is
                    // turned into a reported error. Every other import failure is rethrown and
                    // ends the thread through RunThread's handlers.
                    SPException spException = ex.InnerException as SPException;

                    // In the handled case the temporary directory is not deleted and the state
                    // stays Importing. RunThread then sets Failed because Errors is no longer
                    // empty.
                    if (spException != null && spException.ErrorCode == HandledImportSPErrorCode)
                        Errors.AddMessage(ImportErrorCode, ex.Message);
                    else
                        throw;
                }
                finally
                {
                    if (import != null)
                        import.Dispose();
                }
            }

            private CopyMoveEventReceiver CreateEventReceiver()
            {
                CopyMoveEventReceiver receiver = null;

                if (!String.IsNullOrEmpty(Settings.EventReceiverClass))
                {
                    try
                    {
                        // Type.GetType expects a type name it can resolve, such as an
                        // assembly-qualified name. An unresolved name, a failed construction or a
                        // failed cast is only logged, and null is returned, so the transaction
                        // proceeds without a receiver.
                        receiver = (CopyMoveEventReceiver)Activator.CreateInstance(Type.GetType(Settings.EventReceiverClass));
                    }
                    catch (Exception ex)
                    {
                        _log.Error("Could not load customer event receiver type '{0}'", ex, Settings.EventReceiverClass);
                    }
                }

                return receiver;
            }

            private CopyMoveEventProperties CreateEventProperties()
            {
                // The receiver gets these values copied from the transaction and can set
                // RedirectUrl on the returned object.
                CopyMoveEventProperties properties = new CopyMoveEventProperties
                {
                    TransactionId = Transaction.TransactionId,
                    Operation = Transaction.Operation,
                    SourceUrl = Transaction.SourceUrl,
                    TargetUrl = Transaction.TargetUrl
                };

                CopyItemTransaction itemProcessor = Transaction as CopyItemTransaction;

                // Items are filled only when the transaction is a CopyItemTransaction; otherwise
                // the property keeps its default.
                if (itemProcessor != null)
                    properties.Items = itemProcessor.Items.AllIds();

                return properties;
            }

            private void DeleteTemporaryDirectory(string directory)
            {
                try
                {
                    // A null or missing directory is a no-op, and KeepTemporaryFilesUntilCleanup
                    // leaves the files for a later cleanup.
                    if (directory != null && Directory.Exists(directory) && !Settings.KeepTemporaryFilesUntilCleanup)
                    {
                        _log.Debug("Deleting temporary directory '{0}'", directory);
                        // The delete is recursive, so every file and subfolder of the export or
                        // import location is removed.
                        Directory.Delete(directory, true);
                    }
                }
                catch (Exception ex)
                {
                    // A failed delete is only logged, so cleanup problems never fail an otherwise
                    // finished transaction.
                    string logMessage = String.Format("Failed to delete the temporary directory '{0}'", directory);
                    _log.Error(logMessage, ex);
                }
            }

            /// <summary>
            /// Updates the named property on every version of the file, adding it where a version
            /// lacks it.
            /// </summary>
            private static void SetVersionProperty(BRIRERELFileElement file, string name, string value)
            {
                BRIRERELFileVersionElementCollection versions = file.Versions;
                int count = versions.Count;

                for (int index = 0; index < count; index++)
                {
                    BRIRERELFileVersionElement version = versions[index];
                    BRIRERELPropertyElement property = version.Properties[name];

                    if (property != null)
                        property.Value = value;
                    else
                        version.Properties.Add(new BRIRERELPropertyElement { Name = name, Value = value });
                }
            }

            /// <summary>
            /// Updates the named property on the item, or adds it when missing.
            /// </summary>
            private static void SetItemProperty(BRIRERELListItemElement item, string name, string value)
            {
                BRIRERELPropertyElement property = item.Properties[name];

                if (property != null)
                {
                    property.Value = value;
                    return;
                }

                item.Properties.Add(new BRIRERELPropertyElement { Name = name, Value = value });
            }

            /// <summary>
            /// Example with three versions: for a Move, indexes 0 and 1 get "2" and the last gets
            /// "1"; for any other operation they get "3", "3" and "0". A file with one version gets
            /// only the last-version value.
            /// </summary>
            private static void SetVersionEventProperty(BRIRERELFileElement file, CopyMoveOperation operation)
            {
                BRIRERELFileVersionElementCollection versions = file.Versions;
                int count = versions.Count;

                for (int index = 0; index < count; index++)
                {
                    BRIRERELFileVersionElement version = versions[index];
                    bool isLastVersion = index == count - 1;
                    int eventType;

                    if (!isLastVersion)
                        eventType = operation == CopyMoveOperation.Move ? 2 : 3;
                    else
                        eventType = operation == CopyMoveOperation.Move ? 1 : 0;

                    // Invariant culture keeps the value as plain ASCII digits whatever the thread
                    // culture is.
                    string value = eventType.ToString(CultureInfo.InvariantCulture);
                    BRIRERELPropertyElement property = version.Properties[EventPropertyName];

                    if (property != null)
                        property.Value = value;
                    else
                        version.Properties.Add(new BRIRERELPropertyElement { Name = EventPropertyName, Value = value });
                }
            }

            /// <summary>
            /// Removes the named property by its ElementId from each version that has it; versions
            /// without it are skipped.
            /// </summary>
            private static void RemoveVersionProperty(BRIRERELFileElement file, string name)
            {
                BRIRERELFileVersionElementCollection versions = file.Versions;
                int count = versions.Count;

                for (int index = 0; index < count; index++)
                {
                    BRIRERELFileVersionElement version = versions[index];
                    BRIRERELPropertyElement property = version.Properties[name];

                    if (property != null)
                        version.Properties.Remove(property.ElementId);
                }
            }

            /// <summary>
            /// Builds the full URL from the web application URL, the parent web URL and the
            /// element's own URL; a list item takes its web from its parent list. Any other element
            /// type yields an empty string.
            /// </summary>
            private string GetElementUrl(BRIRERELImportSettings settings, BRIRERELDeploymentElement element)
            {
                BRIRERELListItemElement item = element as BRIRERELListItemElement;

                if (item != null)
                    return Url.Combine(settings.WebApplicationUrl, item.ParentList.ParentWeb.Url, item.Url);

                BRIRERELFileElement file = element as BRIRERELFileElement;

                if (file != null)
                    return Url.Combine(settings.WebApplicationUrl, file.ParentWeb.Url, file.Url);

                BRIRERELFolderElement folder = element as BRIRERELFolderElement;

                if (folder != null)
                    return Url.Combine(settings.WebApplicationUrl, folder.ParentWeb.Url, folder.Url);

                return "";
            }

            private string GetTargetUrl(BRIRERELImportSettings settings, BRIRERELDeploymentElement element)
            {
                // A null or empty mapping is returned as is, without the web application prefix.
                string targetUrl = GetMappedUrl(settings, element);

                if (!String.IsNullOrEmpty(targetUrl))
                    targetUrl = Url.Combine(settings.WebApplicationUrl, targetUrl);

                return targetUrl;
            }

            /// <summary>
            /// Looks the element's ServerUrl up in the import URL mappings; any element that is not
            /// an item, file or folder gives an empty string.
            /// </summary>
            private string GetMappedUrl(BRIRERELImportSettings settings, BRIRERELDeploymentElement element)
            {
                BRIRERELListItemElement item = element as BRIRERELListItemElement;

                if (item != null)
                    return settings.UrlMappings.GetTargetUrl(item.ServerUrl);

                BRIRERELFileElement file = element as BRIRERELFileElement;

                if (file != null)
                    return settings.UrlMappings.GetTargetUrl(file.ServerUrl);

                BRIRERELFolderElement folder = element as BRIRERELFolderElement;

                if (folder != null)
                    return settings.UrlMappings.GetTargetUrl(folder.ServerUrl);

                return "";
            }

            private string GetProcessingMessage(ProcessingPackage aggregator)
            {
                return GetStatusText(aggregator, "Progress", Transaction.Operation.ToString());
            }

            private string GetSuccessMessage(ProcessingPackage aggregator)
            {
                return GetStatusText(aggregator, "Success", Transaction.Operation.ToString());
            }

            /// <summary>
            /// Builds the resource key "Status_{messageType}Message_{operation}" plus a suffix
            /// chosen from the item and folder counts. Example: a Copy of 3 files and no folders
            /// uses "Status_SuccessMessage_CopyItems" with 3, the item text and the target. Count
            /// pairs not listed, such as zero items and zero folders, or one item and several
            /// folders, return null.
            /// </summary>
            private string GetStatusText(ProcessingPackage aggregator, string messageType, string operation)
            {
                string text = null;
                string itemText = GetItemText(aggregator);
                string targetUrl = Transaction.TargetUrl;
                int itemCount = GetItemCount(aggregator);
                int folderCount = Status.TotalFolderCount;

                if (itemCount == 1 && folderCount == 0)
                {
                    text = Resources.GetString(String.Format("Status_{0}Message_{1}Item", messageType, operation),
                        Culture, itemText, targetUrl);
                }
                else if (itemCount > 1 && folderCount == 0)
                {
                    text = Resources.GetString(String.Format("Status_{0}Message_{1}Items", messageType, operation),
                        Culture, itemCount, itemText, targetUrl);
                }
                else if (itemCount == 1 && folderCount == 1)
                {
                    text = Resources.GetString(String.Format("Status_{0}Message_{1}ItemAndFolder", messageType, operation),
                        Culture, itemText, targetUrl);
                }
                else if (itemCount > 1 && folderCount == 1)
                {
                    text = Resources.GetString(String.Format("Status_{0}Message_{1}ItemsAndFolder", messageType, operation),
                        Culture, itemCount, itemText, targetUrl);
                }
                else if (itemCount > 1 && folderCount > 1)
                {
                    text = Resources.GetString(String.Format("Status_{0}Message_{1}ItemsAndFolders", messageType, operation),
                        Culture, itemCount, itemText, folderCount, targetUrl);
                }
                else if (itemCount == 0 && folderCount == 1)
                {
                    // For folders only, the Item and Items templates are reused with folder
                    // wording in place of the item text.
                    itemText = Resources.GetString("Status_Message_Folder");
                    text = Resources.GetString(String.Format("Status_{0}Message_{1}Item", messageType, operation),
                        Culture, itemText, targetUrl);
                }
                else if (itemCount == 0 && folderCount > 1)
                {
                    itemText = Resources.GetString("Status_Message_Folders");
                    text = Resources.GetString(String.Format("Status_{0}Message_{1}Items", messageType, operation),
                        Culture, folderCount, itemText, targetUrl);
                }

                return text;
            }

            private string GetItemText(ProcessingPackage aggregator)
            {
                int itemCount = GetItemCount(aggregator);
                // The size shown comes from the status total bytes, whatever the item count is.
                string size = Number.ToFileSizeString(Status.TotalByteCount);
                string text = null;

                if (itemCount == 1)
                {
                    // The key depends on the list base type, such as
                    // "Status_Message_DocumentLibraryItem". With zero items no text is built, and
                    // aggregator is not read, so a null package is safe here.
                    text = Resources.GetString(String.Format("Status_Message_{0}Item", aggregator.BaseType),
                        Culture, size);
                }
                else if (itemCount > 1)
                {
                    text = Resources.GetString(String.Format("Status_Message_{0}Items", aggregator.BaseType),
                        Culture, size);
                }

                return text;
            }

            private int GetItemCount(ProcessingPackage aggregator)
            {
                int count = 0;

                if (aggregator != null)
                {
                    // Document libraries are counted by files, other lists by items. A null
                    // package counts as 0.
                    if (aggregator.BaseType == SPBaseType.DocumentLibrary)
                        count = Status.TotalFileCount;
                    else
                        count = Status.TotalItemCount;
                }

                return count;
            }

            private void OnThreadStarted()
            {
                // Listeners receive Status.Clone() rather than the Status object itself.
                if (StatusChanged != null)
                    StatusChanged(this, new CopyMoveStatusEventArgs(Status.Clone()));
            }

            private void OnThreadStopped()
            {
                if (StatusChanged != null)
                    StatusChanged(this, new CopyMoveStatusEventArgs(Status.Clone()));
            }

            private void OnCompleted()
            {
                // Completed and Aborted carry the same Result and status; RunThread's failed flag
                // picks which one is raised.
                if (Completed != null)
                    Completed(this, new CopyMoveResultEventArgs(Result, Status.Clone()));
            }

            private void OnAborted()
            {
                if (Aborted != null)
                    Aborted(this, new CopyMoveResultEventArgs(Result, Status.Clone()));
            }

            private void OnExportWarning(object sender, BRIRERELDeploymentMessageEventArgs e)
            {
                BRIRERELWebPartElement webPart = e.Element as BRIRERELWebPartElement;

                // Only web part warnings count. During a Move they abort the transaction with the
                // export web part code, and otherwise they are recorded as a warning. Warnings for
                // other elements are ignored.
                if (webPart != null && Transaction.Operation == CopyMoveOperation.Move)
                    throw new CopyMoveAbortException(ExportWebPartErrorCode, e.Message);

                if (webPart != null)
                    Warnings.Add(new CopyMoveMessage(WebPartWarningCode, e.Message));
            }

            private void OnImportWarning(object sender, BRIRERELDeploymentMessageEventArgs e)
            {
                BRIRERELWebPartElement webPart = e.Element as BRIRERELWebPartElement;

                // Same rule as for export warnings, but a Move is aborted with the import web part
                // code.
                if (webPart != null && Transaction.Operation == CopyMoveOperation.Move)
                    throw new CopyMoveAbortException(ImportWebPartErrorCode, e.Message);

                if (webPart != null)
                    Warnings.Add(new CopyMoveMessage(WebPartWarningCode, e.Message));
            }
            #endregion
        }
        #endregion
    }
}
