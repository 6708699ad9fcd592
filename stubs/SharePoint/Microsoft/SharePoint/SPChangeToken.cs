// Stand-in for SharePoint Server 2013: a position in the change log ("1;scope;scopeId;ticks;changeNumber").
using System;
using System.Globalization;

namespace Microsoft.SharePoint
{
    public sealed class SPChangeToken : IComparable
    {
        public SPChangeToken(SPChangeCollection.CollectionScope scope, Guid scopeId, DateTime startDate)
            : this(scope, scopeId, startDate, 0)
        {
        }

        internal SPChangeToken(SPChangeCollection.CollectionScope scope, Guid scopeId, DateTime time, long changeNumber)
        {
            this.Scope = scope;
            this.ScopeId = scopeId;
            this.LastChangeTime = time.ToUniversalTime();
            this.ChangeNumber = changeNumber;
        }

        /// <summary>A token in its string form "1;scope;scopeId;ticks;changeNumber".</summary>
        public SPChangeToken(string strChangeToken)
        {
            string[] parts = (strChangeToken ?? string.Empty).Split(';');
            if (parts.Length < 5)
            {
                throw new ArgumentException("The change token " + strChangeToken + " is not valid.");
            }

            this.Scope = (SPChangeCollection.CollectionScope)int.Parse(parts[1], CultureInfo.InvariantCulture);
            this.ScopeId = new Guid(parts[2]);
            this.LastChangeTime = new DateTime(long.Parse(parts[3], CultureInfo.InvariantCulture), DateTimeKind.Utc);
            this.ChangeNumber = long.Parse(parts[4], CultureInfo.InvariantCulture);
        }

        public SPChangeCollection.CollectionScope Scope { get; private set; }

        public Guid ScopeId { get; private set; }

        /// <summary>The time of the change (UTC).</summary>
        public DateTime LastChangeTime { get; private set; }

        public long ChangeNumber { get; private set; }

        public int CompareTo(object obj)
        {
            SPChangeToken other = (SPChangeToken)obj;
            return this.ChangeNumber != 0 && other.ChangeNumber != 0 ? this.ChangeNumber.CompareTo(other.ChangeNumber) : this.LastChangeTime.CompareTo(other.LastChangeTime);
        }

        public override string ToString()
        {
            return "1;" + ((int)this.Scope).ToString(CultureInfo.InvariantCulture) + ";" + this.ScopeId + ";" + this.LastChangeTime.Ticks.ToString(CultureInfo.InvariantCulture) + ";" + this.ChangeNumber.ToString(CultureInfo.InvariantCulture);
        }
    }
}
