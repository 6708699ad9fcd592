/*
 * Link variant for list-type items that also carries a list base type number and a list template
 * number, read from two extra fields. Both numbers take part in equality and hashing.
 */
using System;

using Microsoft.SharePoint;

namespace AldaTec.CopyMove
{
    internal class LinkList : Link
    {
        private int _listBaseType;
        private int _listTemplate;

        // Parameterless constructor for serialiazation/deserialiazation. No initialization.
        internal LinkList()
        {
        }

        /// <summary>
        /// The base constructor fills the shared fields first. Each integer is then parsed from its
        /// field's text, and a null or non-numeric value leaves it at zero.
        /// </summary>
        internal LinkList(SPListItem linkItem)
            : base(linkItem)
        {
            object linkItemValue;
            linkItemValue = linkItem["BRIREREL_ListBaseType"];
            int tempListBaseType;
            if (linkItemValue != null && Int32.TryParse(linkItemValue.ToString(), out tempListBaseType))
            {
                ListBaseType = tempListBaseType;
            }
            linkItemValue = linkItem["BRIREREL_ListTemplate"];
            int tempListTemplate;
            if (linkItemValue != null && Int32.TryParse(linkItemValue.ToString(), out tempListTemplate))
            {
                ListTemplate = tempListTemplate;
            }
        }

        internal int ListBaseType { get { return _listBaseType; } set { _listBaseType = value; } }
        internal int ListTemplate { get { return _listTemplate; } set { _listTemplate = value; } }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            // The cast rejects LinkStd and other Link types before the list numbers are compared;
            // the base call then checks the shared fields.
            LinkList other = obj as LinkList;
            if (other == null)
            {
                return false;
            }

            if (ListBaseType != other.ListBaseType)
            {
                return false;
            }

            if (ListTemplate != other.ListTemplate)
            {
                return false;
            }

            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            // Starts from the base hash and folds in both list numbers, so list links with equal
            // fields hash alike.
            int result = base.GetHashCode();
            result += (29 * result) + (ListBaseType.GetHashCode());
            result += (29 * result) + (ListTemplate.GetHashCode());
            return result;
        }
    }
}
