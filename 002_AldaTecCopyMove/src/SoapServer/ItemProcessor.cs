/*
 * Runs one copy or move to its end through CopyMoveProcessor and keeps its counts, progress,
 * errors and warnings. The constructor turns any other transaction into an item transaction.
 * Process subscribes to the processor's Progress event, so the counts and percentage follow each
 * report while the call runs. It then calls Move or Copy, lets the final result overwrite the
 * counts, and appends the result's errors and warnings. Because the lists are only appended to,
 * they grow with each call of Process on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

namespace AldaTec.CopyMove.SoapServer
{
    /// <summary>
    /// Runs one copy or move of the SOAP service through <see cref="CopyMoveProcessor"/> and keeps
    /// what it processed, its errors and its warnings for the service's result and status.
    /// </summary>
    internal class ItemProcessor
    {
        private readonly OperationType operation;
        private readonly CopyMoveItemTransaction transaction;
        private readonly List<CopyMoveMessage> errorList = new List<CopyMoveMessage>();
        private readonly List<CopyMoveMessage> warningList = new List<CopyMoveMessage>();

        internal ItemProcessor(OperationType operation, CopyMoveTransaction transaction)
        {
            this.operation = operation;
            // An item transaction is used as it is; any other transaction is copied field by field
            // into a new item transaction with the same id.
            this.transaction = transaction as CopyMoveItemTransaction ?? ToItemTransaction(transaction);
        }

        internal int ProcessedItemCount { get; private set; }

        internal int ProcessedFolderCount { get; private set; }

        internal int ProcessedByteCount { get; private set; }

        internal int ProgressPct { get; private set; }

        internal bool HasErrors
        {
            get { return this.errorList.Count > 0; }
        }

        internal bool HasWarnings
        {
            get { return this.warningList.Count > 0; }
        }

        /// <summary>
        /// Returns the live list rather than a copy, so messages added by a caller also count for
        /// HasErrors.
        /// </summary>
        internal List<CopyMoveMessage> ErrorList
        {
            get { return this.errorList; }
        }

        internal List<CopyMoveMessage> WarningList
        {
            get { return this.warningList; }
        }

        /// <summary>
        /// Runs the transaction for the user with the settings given and waits for its end; the
        /// counts follow its progress.
        /// </summary>
        internal void Process(CopyMoveSettings settings, string userLoginName)
        {
            CopyMoveProcessor processor = new CopyMoveProcessor(settings, userLoginName);
            // Each report replaces the previous counts rather than adding to them. Items and files
            // are summed into one item count.
            processor.Progress += delegate(object sender, CopyMoveStatusEventArgs e) { this.ProgressPct = e.Status.ProgressPct; this.Count(e.Status.ProgressItemCount + e.Status.ProgressFileCount, e.Status.ProgressFolderCount, e.Status.ProgressByteCount); };

            // Only Move selects a move; any other operation value runs a copy.
            CopyMoveResult result = this.operation == OperationType.Move
                ? processor.Move(this.transaction)
                : processor.Copy(this.transaction);

            // The final result replaces whatever the last progress report left.
            this.Count(result.ItemCount + result.FileCount, result.FolderCount, result.ByteCount);
            if (result.Errors != null)
            {
                this.errorList.AddRange(result.Errors);
            }
            if (result.Warnings != null)
            {
                this.warningList.AddRange(result.Warnings);
            }
        }

        private void Count(int itemCount, int folderCount, long byteCount)
        {
            this.ProcessedItemCount = itemCount;
            this.ProcessedFolderCount = folderCount;
            // The byte total is capped to fit an int: 3,000,000,000 bytes is stored as
            // 2,147,483,647.
            this.ProcessedByteCount = (int)Math.Min(byteCount, int.MaxValue);
        }

        private static CopyMoveItemTransaction ToItemTransaction(CopyMoveTransaction transaction)
        {
            return new CopyMoveItemTransaction(transaction.Id)
            {
                SourceUrl = transaction.SourceUrl,
                TargetUrl = transaction.TargetUrl,
                SourceFolderUrl = transaction.SourceFolderUrl,
                TargetFolderUrl = transaction.TargetFolderUrl,
                Items = transaction.Items,
                IncludeVersions = transaction.IncludeVersions,
                IncludeSecurity = transaction.IncludeSecurity,
                OverwriteFiles = transaction.OverwriteFiles,
                HaltOnWarning = transaction.HaltOnWarning,
                HaltOnNonFatalError = transaction.HaltOnNonFatalError,
                IncludeTimestamps = transaction.IncludeTimestamps,
                IncludeUserInfo = transaction.IncludeUserInfo,
                IncludeFolders = transaction.IncludeFolders,
                IncludeAttachments = transaction.IncludeAttachments,
                FileExistsAction = transaction.FileExistsAction,
                ExcludeProperties = transaction.ExcludeProperties,
                ExportFilter = transaction.ExportFilter
            };
        }
    }
}
