// Stand-in for SharePoint Server 2013: a content type id (a hex string; a child's id starts with its parent's).
using System;

namespace Microsoft.SharePoint
{
    [Serializable]
    public struct SPContentTypeId : IComparable
    {
        public static readonly SPContentTypeId Empty = new SPContentTypeId(string.Empty);

        private readonly string id;

        public SPContentTypeId(string id)
        {
            // Any string is accepted, with null becoming empty, whereas SharePoint's constructor
            // throws an ArgumentException for a string that is not a valid content type id.
            this.id = id == null ? string.Empty : id.ToUpperInvariant().Replace("0X", "0x");
        }

        public SPContentTypeId Parent
        {
            get
            {
                if (this.id.Length <= 4)
                {
                    return Empty;
                }

                // A child id is its parent's plus "00" and a Guid (32 hex digits), or plus two hex digits.
                if (this.id.Length >= 34 + 2 && this.id.Substring(this.id.Length - 34, 2) == "00")
                {
                    return new SPContentTypeId(this.id.Substring(0, this.id.Length - 34));
                }

                return new SPContentTypeId(this.id.Substring(0, this.id.Length - 2));
            }
        }

        public static bool operator ==(SPContentTypeId left, SPContentTypeId right)
        {
            return string.Equals(left.id ?? string.Empty, right.id ?? string.Empty, StringComparison.OrdinalIgnoreCase);
        }

        public static bool operator !=(SPContentTypeId left, SPContentTypeId right)
        {
            return !(left == right);
        }

        public static bool operator <(SPContentTypeId left, SPContentTypeId right)
        {
            return left.CompareTo(right) < 0;
        }

        public static bool operator >(SPContentTypeId left, SPContentTypeId right)
        {
            return left.CompareTo(right) > 0;
        }

        /// <summary>Whether this id is <paramref name="id"/> or one of its descendants.</summary>
        public bool IsChildOf(SPContentTypeId id)
        {
            return (this.id ?? string.Empty).StartsWith(id.id ?? string.Empty, StringComparison.OrdinalIgnoreCase);
        }

        public int CompareTo(object obj)
        {
            return string.Compare(this.id, ((SPContentTypeId)obj).id, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            return obj is SPContentTypeId && this == (SPContentTypeId)obj;
        }

        public override int GetHashCode()
        {
            return (this.id ?? string.Empty).ToUpperInvariant().GetHashCode();
        }

        public override string ToString()
        {
            return this.id ?? string.Empty;
        }
    }
}
