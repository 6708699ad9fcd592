/*
 * Standard link variant with no fields of its own. Its Equals first requires the other object to
 * be a LinkStd, so it never equals a LinkList with the same shared values, and then defers to the
 * base.
 */
using Microsoft.SharePoint;

namespace AldaTec.CopyMove
{
    internal class LinkStd : Link
    {
        // Parameterless constructor for serialiazation/deserialiazation. No initialization.
        internal LinkStd()
        {
        }

        internal LinkStd(SPListItem linkItem) 
            : base(linkItem)
        {
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (!(obj is LinkStd))
            {
                return false;
            }

            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
