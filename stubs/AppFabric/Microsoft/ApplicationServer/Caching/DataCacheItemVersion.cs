// Stand-in for the AppFabric 1.1 cache client (Microsoft.ApplicationServer.Caching): the version of a cached item.
using System;

namespace Microsoft.ApplicationServer.Caching
{
    /// <summary>The version an item got when it was stored; a later Put of the same cache gives a greater one.</summary>
    [Serializable]
    public class DataCacheItemVersion : IComparable<DataCacheItemVersion>
    {
        private readonly long version;

        internal DataCacheItemVersion(long version)
        {
            this.version = version;
        }

        public int CompareTo(DataCacheItemVersion other)
        {
            return other == null ? 1 : this.version.CompareTo(other.version);
        }

        public override bool Equals(object obj)
        {
            DataCacheItemVersion other = obj as DataCacheItemVersion;
            return other != null && other.version == this.version;
        }

        public override int GetHashCode()
        {
            return this.version.GetHashCode();
        }

        public override string ToString()
        {
            return this.version.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
