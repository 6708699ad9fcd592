// Stand-in for SharePoint Server 2013: the values of an item's fields, stored and computed.
using System;
using System.Collections;
using System.Globalization;
using System.Linq;

namespace Microsoft.SharePoint.StandIn
{
    internal static class ItemValues
    {
        /// <summary>The stored form of a value: plain values stay; field value objects become their string form.</summary>
        public static object Normalize(object value)
        {
            if (value == null || value is string || value is DateTime || value is bool || value is Guid || value.GetType().IsPrimitive || value is decimal)
            {
                return value;
            }

            if (value is SPContentTypeId)
            {
                return value.ToString();
            }

            if (value is Array)
            {
                return string.Join(";#", ((IEnumerable)value).Cast<object>().Select(v => Convert.ToString(v, CultureInfo.InvariantCulture)));
            }

            return value.ToString();
        }

        /// <summary>
        /// The stored form of a value set on a field: a user field takes a user, a principal id or
        /// "id;#name" and keeps "id;#name"; a lookup field takes an item id and keeps "id;#value" (the
        /// looked-up item's shown field); other values as Normalize(value).
        /// </summary>
        public static object Normalize(SPWeb web, FieldData field, object value)
        {
            if (field == null || value == null)
            {
                return Normalize(value);
            }

            if (field.Type == (int)SPFieldType.User)
            {
                SPPrincipal principal = value as SPPrincipal;
                int id = principal != null ? principal.ID : value is int ? (int)value : 0;
                if (id > 0)
                {
                    SiteData site = web.Site.Data;
                    GroupData group = site.FindGroup(id);
                    return group != null ? id.ToString(CultureInfo.InvariantCulture) + ";#" + group.Name : Content.UserValue(site, id);
                }
            }
            else if (field.Type == (int)SPFieldType.Lookup && value is int && field.Attribute("List") != null)
            {
                int id = (int)value;
                Guid listId;
                if (Guid.TryParse(field.Attribute("List"), out listId))
                {
                    WebData lookupWeb = field.Attribute("WebId") != null ? web.Site.Data.FindWeb(new Guid(field.Attribute("WebId"))) ?? web.Data : web.Data;
                    ListData list = lookupWeb.FindList(listId);
                    ItemData item = list == null ? null : list.FindItem(id);
                    if (item != null)
                    {
                        object shown;
                        string showField = field.Attribute("ShowField") ?? "Title";
                        string text = IsComputed(showField) ? Convert.ToString(Computed(web, list, item, showField), CultureInfo.InvariantCulture) : item.Values.TryGetValue(showField, out shown) ? Convert.ToString(shown, CultureInfo.InvariantCulture) : string.Empty;
                        return id.ToString(CultureInfo.InvariantCulture) + ";#" + text;
                    }
                }
            }

            return Normalize(value);
        }

        /// <summary>Whether the name is a field whose value the item computes (not stored in its values).</summary>
        public static bool IsComputed(string name)
        {
            // Only these names count as computed in this stub, while SharePoint computes more
            // fields, such as DocIcon and PermMask; this stub treats those as stored values.
            switch (name)
            {
                case "ID":
                case "UniqueId":
                case "GUID":
                case "FileLeafRef":
                case "FileRef":
                case "FileDirRef":
                case "FSObjType":
                case "ContentTypeId":
                case "ContentType":
                case "_UIVersionString":
                case "_UIVersion":
                case "_ModerationStatus":
                case "File_x0020_Size":
                case "CheckoutUser":
                case "LinkFilename":
                case "LinkFilenameNoMenu":
                case "LinkTitle":
                case "LinkTitleNoMenu":
                case "Attachments":
                case "_Level":
                case "_CheckinComment":
                case "ServerUrl":
                case "EncodedAbsUrl":
                    return true;
                default:
                    return false;
            }
        }

        public static object Computed(SPWeb web, ListData list, ItemData item, string name)
        {
            switch (name)
            {
                case "ID":
                    return item.Id;
                case "UniqueId":
                case "GUID":
                    return item.UniqueId;
                case "FileLeafRef":
                case "LinkFilename":
                case "LinkFilenameNoMenu":
                    return item.LeafName;
                case "FileRef":
                case "ServerUrl":
                    return Urls.Combine(web.ServerRelativeUrl, item.Url);
                case "EncodedAbsUrl":
                    return web.Site.MakeFullUrl(Urls.Combine(web.ServerRelativeUrl, item.Url));
                case "FileDirRef":
                    return Urls.Combine(web.ServerRelativeUrl, item.FolderUrl);
                case "FSObjType":
                    return item.FileSystemObjectType;
                case "ContentTypeId":
                    return new SPContentTypeId(item.ContentTypeId);
                case "ContentType":
                    ContentTypeData type = list.ContentTypes.FirstOrDefault(c => c.Id == item.ContentTypeId);
                    return type == null ? null : type.Name;
                case "_UIVersionString":
                    return Content.VersionLabel(item.UIVersion);
                case "_UIVersion":
                    return item.UIVersion;
                case "_ModerationStatus":
                    return item.ModerationStatus;
                case "File_x0020_Size":
                    return item.File == null ? null : item.File.Content.Length.ToString(CultureInfo.InvariantCulture);
                case "CheckoutUser":
                    return item.File == null || item.File.CheckedOutById == 0 ? null : Content.UserValue(web.Site.Data, item.File.CheckedOutById);
                case "LinkTitle":
                case "LinkTitleNoMenu":
                    object title;
                    return item.Values.TryGetValue("Title", out title) ? title : null;
                case "Attachments":
                    return item.Attachments.Count > 0;
                case "_Level":
                    return item.File != null && item.File.CheckedOutById != 0 ? 255 : item.UIVersion % 512 == 0 ? 1 : 2;
                case "_CheckinComment":
                    return item.File == null ? null : item.File.CheckInComment;
                default:
                    return null;
            }
        }
    }
}
