namespace AldaTec.CopyMove
{
    using System;
    using AldaTec.CopyMove;

    /// <summary>
    /// The services' back end: starts a copy or move for the calling user and reads the status and
    /// the result of a transaction by its id.
    /// </summary>
    internal sealed class CopyMoveServiceBackend
    {
        private readonly CopyMoveProcessor processor;
        private readonly bool started;

        private CopyMoveServiceBackend(CopyMoveProcessor processor, bool started)
        {
            this.processor = processor;
            this.started = started;
        }

        /// <summary>
        /// Starts the transaction. Started asynchronously, the result read at once is the running
        /// transaction's state (its status and result stay readable by id); otherwise it is the
        /// final result.
        /// </summary>
        internal static CopyMoveServiceBackend Start(CopyMoveTransaction transaction, CopyMoveOperation operation, bool async)
        {
            CopyMoveItemTransaction itemTransaction = (CopyMoveItemTransaction)transaction;

            // The id is known before the start, so the caller can read the transaction by it.
            if (String.IsNullOrEmpty(transaction.Id))
            {
                transaction.Id = Guid.NewGuid().ToString("N");
            }

            CopyMoveProcessor processor = new CopyMoveProcessor(CopyMoveSettings.Load());

            if (operation == CopyMoveOperation.Move)
            {
                processor.MoveAsync(itemTransaction);
            }
            else
            {
                processor.CopyAsync(itemTransaction);
            }

            return new CopyMoveServiceBackend(processor, async);
        }

        internal CopyMoveResult GetResult(string transactionId)
        {
            if (!this.started)
            {
                return this.processor.GetResult(transactionId);
            }

            CopyMoveStatus status = this.processor.GetStatus(transactionId);

            return new CopyMoveResult(transactionId)
            {
                ErrorCode = CopyMoveErrorCode.Success,
                Message = status.Message,
                ProgressPct = status.ProgressPct,
                FolderCount = status.TotalFolderCount,
                FileCount = status.TotalFileCount,
                ItemCount = status.TotalItemCount,
                ByteCount = status.TotalByteCount
            };
        }

        /// <summary>
        /// The status of a transaction; null when no transaction has the id.
        /// </summary>
        internal static void GetStatus(string transactionId, out CopyMoveStatus status)
        {
            try
            {
                status = new CopyMoveProcessor(CopyMoveSettings.Load()).GetStatus(transactionId);
            }
            catch (CopyMoveInvalidTransactionException)
            {
                status = null;
            }
        }

        /// <summary>
        /// The final result of a transaction (waiting for its end); null when no transaction has the
        /// id. Reading the result ends the transaction's registration.
        /// </summary>
        internal static void GetResult(string transactionId, out CopyMoveResult result)
        {
            try
            {
                result = new CopyMoveProcessor(CopyMoveSettings.Load()).GetResult(transactionId);
            }
            catch (CopyMoveInvalidTransactionException)
            {
                result = null;
            }
        }
    }
}
