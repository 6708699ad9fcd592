/*
 * Builds link records from SharePoint list items. GetLink picks LinkStd or LinkList by the item's
 * content type ID prefix, and the shared constructor copies the item ID, object GUID, URL, display
 * name, title and image from named fields. Fields that are missing or unparsable keep their
 * defaults: zero, Guid.Empty or null. Equals and GetHashCode compare links by value over all six
 * fields, and subclasses extend both.
 */
using System;

using Microsoft.SharePoint;
using AldaTec.CopyMove;

namespace AldaTec.CopyMove
{
    internal abstract class Link
    {
        private int _itemId;
        private Guid _objId;
        private string _url;
        private string _name;
        private string _title;
        private string _image;

        // Parameterless constructor for serialiazation/deserialiazation. No initialization.
        internal Link()
        {
        }

        /// <summary>
        /// Each field is read on its own, so a null or bad value in one field leaves only that
        /// property at its default.
        /// </summary>
        internal Link(SPListItem linkItem)
        {
            ItemId = linkItem.ID;
            object linkItemValue;
            linkItemValue = linkItem["BRIREREL_LinkObjId"];
            Guid tempObjId;
            // TryParse keeps a malformed GUID from throwing, and ObjId then stays Guid.Empty.
            if (linkItemValue != null && Guid.TryParse(linkItemValue.ToString(), out tempObjId))
            {
                ObjId = tempObjId;
            }
            linkItemValue = linkItem["URL"];
            if (linkItemValue != null)
            {
                string urlString = linkItemValue.ToString();
                // A URL field value holds the address and the description, separated by a comma
                // and a space; for example "/a/b.aspx, Docs" has its comma at index 9, giving Url
                // "/a/b.aspx" and Name "Docs", read from index 11.
                int commaIndex = urlString.IndexOf(",");
                // A value with no comma, or with a comma at index zero, falls to the else branch
                // and is used whole as both Url and Name.
                if (commaIndex > 0)
                {
                    Url = urlString.Substring(0, commaIndex);
                    Name = urlString.Substring(commaIndex + 2);
                }
                else
                {
                    Url = urlString;
                    Name = urlString;
                }
            }
            linkItemValue = linkItem["Title"];
            if (linkItemValue != null)
            {
                Title = linkItemValue.ToString();
            }
            linkItemValue = linkItem["BRIREREL_LinkImage"];
            if (linkItemValue != null)
            {
                Image = linkItemValue.ToString();
            }
        }

        internal static Link GetLink(SPListItem linkItem)
        {
            // Only the prefix is compared, so content types derived from either parent ID still
            // match; any other content type throws CopyMoveException.
            string contentTypeId = linkItem.ContentTypeId.ToString();
            if (contentTypeId.StartsWith("0x010500AF0963FA69A646AA916D3E41284FC9A1"))
            {
                return new LinkStd(linkItem);
            }

            if (contentTypeId.StartsWith("0x010500AF0963FA69A646AA916D3E41284FC9A2"))
            {
                return new LinkList(linkItem);
            }

            throw new CopyMoveException("Invalid link content type");
        }

        internal int ItemId { get { return _itemId; } set { _itemId = value; } }
        internal Guid ObjId { get { return _objId; } set { _objId = value; } }
        internal string Url { get { return _url; } set { _url = value; } }
        internal string Name { get { return _name; } set { _name = value; } }
        internal string Title { get { return _title; } set { _title = value; } }
        internal string Image { get { return _image; } set { _image = value; } }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            // Any Link subtype passes this cast; the subclass overrides check the concrete type
            // before they call this method.
            Link other = obj as Link;
            if (other == null)
            {
                return false;
            }

            if (ItemId != other.ItemId)
            {
                return false;
            }

            if (ObjId != other.ObjId)
            {
                return false;
            }

            // Two nulls count as equal; otherwise string.Equals compares ordinally and is
            // case-sensitive.
            if (Url != null ? !Url.Equals(other.Url) : other.Url != null)
            {
                return false;
            }

            if (Name != null ? !Name.Equals(other.Name) : other.Name != null)
            {
                return false;
            }

            if (Title != null ? !Title.Equals(other.Title) : other.Title != null)
            {
                return false;
            }

            if (Image != null ? !Image.Equals(other.Image) : other.Image != null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Folds each field in with a multiplier of 29, so links with equal fields hash alike; null
        /// strings add zero.
        /// </summary>
        public override int GetHashCode()
        {
            int result = ItemId.GetHashCode();
            result += (29 * result) + (ObjId.GetHashCode());
            result = (29*result) + (Url != null ? Url.GetHashCode() : 0);
            result = (29 * result) + (Name != null ? Name.GetHashCode() : 0);
            result = (29 * result) + (Title != null ? Title.GetHashCode() : 0);
            result = (29 * result) + (Image != null ? Image.GetHashCode() : 0);
            return result;
        }
    }
}
