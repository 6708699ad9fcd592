// Stand-in for SharePoint Server 2013: a batch of change log entries.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint
{
    public sealed class SPChangeCollection : IEnumerable
    {
        private readonly List<SPChange> changes;

        internal SPChangeCollection(List<SPChange> changes, SPChangeToken last)
        {
            this.changes = changes;
            this.LastChangeToken = last;
        }

        public enum CollectionScope
        {
            ContentDB = 0,
            Site = 1,
            Web = 2,
            List = 3
        }

        public int Count
        {
            get { return this.changes.Count; }
        }

        public SPChange this[int index]
        {
            get { return this.changes[index]; }
        }

        /// <summary>The token after the last change of the batch (the start token when the batch is empty).</summary>
        public SPChangeToken LastChangeToken { get; private set; }

        public IEnumerator GetEnumerator()
        {
            return this.changes.GetEnumerator();
        }

        /// <summary>The changes after the query's start token (up to its end token and fetch limit), oldest first.</summary>
        internal static SPChangeCollection Read(IEnumerable<ChangeData> log, SPChangeQuery query, CollectionScope scope, Guid scopeId)
        {
            SPChangeToken start = query.ChangeTokenStart;
            SPChangeToken end = query.ChangeTokenEnd;
            IEnumerable<ChangeData> entries = log.OrderBy(c => c.Number);
            if (start != null)
            {
                entries = start.ChangeNumber > 0 ? entries.Where(c => c.Number > start.ChangeNumber) : entries.Where(c => c.Time > start.LastChangeTime);
            }

            if (end != null)
            {
                entries = end.ChangeNumber > 0 ? entries.Where(c => c.Number <= end.ChangeNumber) : entries.Where(c => c.Time <= end.LastChangeTime);
            }

            List<ChangeData> batch = entries.Where(c => query.Wants((SPChangeType)c.ChangeType) && query.Wants((SPChangeObjectType)c.ObjectType)).Take(query.FetchLimit > 0 ? (int)query.FetchLimit : int.MaxValue).ToList();
            List<SPChange> changes = batch.Select(c =>
            {
                SPChangeToken token = new SPChangeToken(scope, scopeId, c.Time, c.Number);
                // Only item changes become an SPChangeItem. Every other kind the query keeps, such
                // as a list, web, site or folder change, becomes an SPChangeFile in this stub,
                // whereas SharePoint returns SPChangeList, SPChangeWeb, SPChangeSite and
                // SPChangeFolder objects for those.
                return c.ObjectType == (int)SPChangeObjectType.Item
                    ? (SPChange)new SPChangeItem(c.SiteId, (SPChangeType)c.ChangeType, c.Time, token, c.WebId, c.ListId, c.ItemId, c.UniqueId)
                    : new SPChangeFile(c.SiteId, (SPChangeType)c.ChangeType, c.Time, token, c.WebId, c.UniqueId);
            }).ToList();
            return new SPChangeCollection(changes, changes.Count == 0 ? start : changes[changes.Count - 1].ChangeToken);
        }

        internal static SPChangeToken Current(IEnumerable<ChangeData> log, CollectionScope scope, Guid scopeId)
        {
            ChangeData last = log.OrderBy(c => c.Number).LastOrDefault();
            return new SPChangeToken(scope, scopeId, last == null ? DateTime.UtcNow : last.Time, last == null ? Math.Max(1, FarmStore.Current.NextChangeNumber - 1) : last.Number);
        }
    }
}
