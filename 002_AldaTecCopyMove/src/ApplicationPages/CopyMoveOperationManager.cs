namespace AldaTec.CopyMove.ApplicationPages
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// The one store the dialogs hand a transaction on through: it keeps each transaction under
    /// its id with its operation, starts the processor for it, and keeps the result once the
    /// processor has handed it out, so every later page of the same transaction can read it.
    /// </summary>
    internal static class CopyMoveOperationManager
    {
        private static readonly Dictionary<string, StoredTransaction> transactions = new Dictionary<string, StoredTransaction>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Stores the transaction under its id, replacing an earlier one of the same id, and when
        /// <paramref name="start"/> is set runs it again through a new processor. A licence or
        /// validation failure of the processor reaches the caller.
        /// </summary>
        internal static CopyMoveProcessor SetTransaction(CopyMoveTransaction transaction, CopyMoveOperation operation, bool start)
        {
            var stored = new StoredTransaction(transaction, operation);
            lock (transactions)
            {
                transactions[transaction.Id] = stored;
            }

            if (start)
            {
                stored.Start();
            }

            return stored.Processor;
        }

        /// <summary>
        /// The stored transaction; an unknown id throws, as the processor does.
        /// </summary>
        internal static CopyMoveTransaction GetTransaction(string transactionId)
        {
            return Find(transactionId).Transaction;
        }

        internal static bool TryGetStatus(string transactionId, out CopyMoveStatus status)
        {
            status = null;
            StoredTransaction stored;
            if (!TryFind(transactionId, out stored) || stored.Processor == null)
            {
                return false;
            }

            lock (stored)
            {
                if (stored.Result == null)
                {
                    status = stored.Processor.GetStatus(stored.ProcessorId);
                }
            }

            return status != null;
        }

        /// <summary>
        /// Waits for the processor to finish the transaction and gives its result; false when no
        /// transaction of that id was started.
        /// </summary>
        internal static bool TryGetResult(string transactionId, out CopyMoveResult result)
        {
            result = null;
            StoredTransaction stored;
            if (!TryFind(transactionId, out stored) || stored.Processor == null)
            {
                return false;
            }

            lock (stored)
            {
                // The processor hands a result out once, so it is kept here for the pages that
                // read it again (reloads, required values, the download link).
                if (stored.Result == null)
                {
                    stored.Result = stored.Processor.GetResult(stored.ProcessorId);
                }

                result = stored.Result;
            }

            return true;
        }

        private static StoredTransaction Find(string transactionId)
        {
            StoredTransaction stored;
            if (!TryFind(transactionId, out stored))
            {
                throw new CopyMoveInvalidTransactionException(transactionId);
            }

            return stored;
        }

        private static bool TryFind(string transactionId, out StoredTransaction stored)
        {
            stored = null;
            if (string.IsNullOrEmpty(transactionId))
            {
                return false;
            }

            lock (transactions)
            {
                return transactions.TryGetValue(transactionId, out stored);
            }
        }

        private sealed class StoredTransaction
        {
            internal StoredTransaction(CopyMoveTransaction transaction, CopyMoveOperation operation)
            {
                this.Transaction = transaction;
                this.Operation = operation;
            }

            internal CopyMoveTransaction Transaction { get; private set; }

            internal CopyMoveOperation Operation { get; private set; }

            internal CopyMoveProcessor Processor { get; private set; }

            internal string ProcessorId { get; private set; }

            internal CopyMoveResult Result { get; set; }

            internal void Start()
            {
                var processor = new CopyMoveProcessor();
                var listTransaction = this.Transaction as CopyMoveListTransaction;
                var itemTransaction = this.Transaction as CopyMoveItemTransaction;
                switch (this.Operation)
                {
                    case CopyMoveOperation.Copy:
                        this.ProcessorId = processor.CopyAsync(itemTransaction);
                        break;
                    case CopyMoveOperation.Move:
                        this.ProcessorId = processor.MoveAsync(itemTransaction);
                        break;
                    case CopyMoveOperation.Export:
                        this.ProcessorId = listTransaction != null ? processor.ExportAsync(listTransaction) : processor.ExportAsync(itemTransaction);
                        break;
                    case CopyMoveOperation.Import:
                        this.ProcessorId = processor.ImportAsync(itemTransaction);
                        break;
                    default:
                        throw new CopyMoveException(string.Format("The operation '{0}' cannot be started.", this.Operation));
                }

                this.Processor = processor;
            }
        }
    }
}
