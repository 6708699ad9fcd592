/*
 * Turns a transaction into a copy or move request. Each item id becomes a CopyItem keyed by a Guid
 * when the id parses as one, and by the raw string otherwise. The transaction's flags and folder
 * URLs are copied onto settable properties.
 */
using System;
using AldaTec.CopyMove;
using AldaTec.CopyMove.SoapServer;

namespace CopyMoveRequests
{
    internal sealed class CopyMoveRequest
    {
        private readonly CopyItemList _items;

        internal CopyMoveRequest(OperationType operationType, CopyMoveTransaction transaction)
        {
            _items = new CopyItemList();
            foreach (string id in transaction.Items)
            {
                // Ids containing a slash or dot, such as "docs/a.txt", stay strings and are never
                // parsed as Guids.
                if (id.IndexOfAny(new char[] { '/', '.' }) >= 0)
                    _items.Add(new CopyItem(ItemType.Unknown, id, null));
                else
                {
                    // For non-Guid text such as "abc", the Guid constructor throws
                    // FormatException, and the catch below keeps the string form.
                    try
                    {
                        _items.Add(new CopyItem(ItemType.Unknown, new Guid(id), null));
                    }
                    catch (FormatException)
                    {
                        _items.Add(new CopyItem(ItemType.Unknown, id, null));
                    }
                }
            }
            this.IncludeVersions = transaction.IncludeVersions;
            this.IncludeSecurity = transaction.IncludeSecurity;
            this.OverwriteFiles = transaction.OverwriteFiles;
            this.HaltOnWarning = transaction.HaltOnWarning;
            this.OperationType = operationType;
            this.SourceFolderUrl = transaction.SourceFolderUrl;
            this.TargetFolderUrl = transaction.TargetFolderUrl;
        }

        internal OperationType OperationType { get;  set; }
        internal string SourceFolderUrl { get;  set; }
        public string TargetFolderUrl { get; set; }
        internal bool IncludeVersions { get;  set; }
        public bool IncludeSecurity { get; set; }
        public bool OverwriteFiles { get; set; }
        public bool HaltOnWarning { get; set; }

        /// <summary>
        /// Callers get this request's own list instance, so changes they make through it alter the
        /// request's items.
        /// </summary>
        internal CopyItemList Items
        {
            get { return _items; }
        }
    }
}
