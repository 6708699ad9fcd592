namespace AldaTec.Platform.Extensions
{
    using System;
    using Microsoft.SharePoint;
    using AldaTec.Common;

    /// <summary>
    /// Defines extensions methods for the <see cref="SPList"/> class.
    /// </summary>
    public static class SPListExtensions
    {
        /// <summary>
        /// Gets the url to the list.
        /// </summary>
        /// <param name="list">The list to work with.</param>
        /// <returns>An url to the list.</returns>
        public static string GetUrl(this SPList list)
        {
            return Url.Combine(list.ParentWeb.Url, list.RootFolder.Url);
        }

        /// <summary>
        /// Gets a list item by title.
        /// </summary>
        /// <remarks>
        /// This extension method will query all items for an item matching the title given.
        /// If the query yields no item, null is returned.
        /// </remarks>
        /// <param name="list">The list to work with.</param>
        /// <param name="title">The title of the item.</param>
        /// <param name="folder">The folder to query within.</param>
        /// <returns>A list item or null.</returns>
        public static SPListItem GetItemByTitle(this SPList list, string title, SPFolder folder = null)
        {
            // GetItemByField is called with "Title" as the field name.
            return list.GetItemByField("Title", title, folder);     
        }

        /// <summary>
        /// Gets a list item by field value.
        /// </summary>
        /// <remarks>
        /// This extension method will query for an item matching the value given. 
        /// If the query yields no item, null is returned.
        /// </remarks>
        /// <param name="list">The list to work with.</param>
        /// <param name="fieldName">The field to use when querying.</param>
        /// <param name="value">The value that should mathc the field.</param>
        /// <param name="folder">The folder to query within.</param>
        /// <returns>A list item or null.</returns>
        public static SPListItem GetItemByField(this SPList list, string fieldName, object value, SPFolder folder = null)
        {
            // first get the field to be able to get the type.
            SPField field = list.Fields.GetFieldByInternalName(fieldName);

            // if the type is NOT a text type, the XML entities may be in place..
            string query = value.ToString();

            // ...thus convert them.
            query = query.Replace("&", "&amp;");
            query = query.Replace("<", "&lt;");
            // Ampersands and angle brackets are escaped before the value reaches the CAML.
            query = query.Replace(">", "&gt;");

            SPQuery spquery = new SPQuery();
            // Only the first match is needed. When several items match, which one is returned is
            // not defined by this query.
            spquery.RowLimit = 1;
            spquery.ViewFields = string.Format("<FieldRef name=\"ID\"/><FieldRef name=\"{0}\"/>", fieldName);
            // The value type comes from the field, so a Number field compares as Number, not as
            // Text.
            spquery.Query = string.Format("<Where><Eq><FieldRef Name=\"{0}\"/><Value Type=\"{1}\">{2}</Value></Eq></Where>", fieldName, field.Type, query);
            // A null folder leaves the query at the list's default scope.
            spquery.Folder = folder;
            SPListItemCollection items = list.GetItems(spquery);
            if (items != null)
            {
                if (items.Count > 0)
                {
                    // The item is reloaded by ID so the caller gets all its fields, not just the
                    // two in ViewFields.
                    return list.GetItemById(items[0].ID);
                }
            }

            return null;
        }

        /// <summary>
        /// Gets a collection of list items by title value.
        /// </summary>
        /// <remarks>
        /// This extension method will query for items matching the value given. 
        /// </remarks>
        /// <param name="list">The list to work with.</param>
        /// <param name="title">The title value.</param>
        /// <returns>A list item collection.</returns>
        public static SPListItemCollection GetItemsByTitle(this SPList list, string title)
        {
            SPQuery spquery = new SPQuery();
            spquery.RowLimit = 1000; // throw in a rowlimit to ensure taht throttling do not block the query. If you hit this line, please restructure the query since this will be an ugly performance race.
            // Unlike GetItemByField, SecurityElement.Escape also escapes quotes here.
            spquery.Query = string.Format("<Where><Eq><FieldRef Name=\"Title\"/><Value Type=\"Text\">{0}</Value></Eq></Where>", System.Security.SecurityElement.Escape(title));
            return list.GetItems(spquery);
        }

        /// <summary>
        /// Attempts to get a <see cref="SPListItem"/> object from the collection.
        /// </summary>
        /// <param name="list">The sit to use.</param>
        /// <param name="itemId">The item id.</param>
        /// <returns>A list item or null.</returns>
        public static SPListItem TryGetItemById(this SPList list, int itemId)
        {
            SPListItem result = null;

            try
            {
                result = list.GetItemById(itemId);
            }
            catch (ArgumentException)
            {
                // ignore
            }
            catch (System.IO.IOException)
            {
                // ignore
            }
            catch (SPException)
            {
                // ignore
            }

            return result;
        }

        /// <summary>
        /// Gets a list item by a unique id.
        /// </summary>
        /// <param name="list">The SPList .</param>
        /// <param name="itemId">And item ID GUID.</param>
        /// <returns>A list item or null.</returns>
        public static SPListItem TryGetItemByUniqueId(this SPList list, Guid itemId)
        {
            SPListItem result = null;

            try
            {
                result = list.GetItemByUniqueId(itemId);
            }
            catch (ArgumentException)
            {
                // ignore
            }
            catch (System.IO.IOException)
            {
                // ignore
            }
            catch (SPException)
            {
                // ignore
            }

            return result;
        }

        /// <summary>
        /// Attempts to get a <see cref="SPView"/> object from the collection.
        /// </summary>
        /// <param name="list">The list to work with.</param>
        /// <param name="viewId">The view id.</param>
        /// <returns>A SPView or null.</returns>
        public static SPView TryGetView(this SPList list, Guid viewId)
        {
            SPView result = null;

            try
            {
                result = list.GetView(viewId);
            }
            catch (ArgumentException)
            {
                // ignore
            }
            catch (System.IO.IOException)
            {
                // ignore
            }
            catch (SPException)
            {
                // ignore
            }

            return result;
        }

        /// <summary>
        /// Gets the basic permission to access the <paramref name="item"/> instance
        /// when perfroming a <see cref="SPWeb.GetListItem"/> operation.
        /// </summary>
        /// <param name="list">The current list.</param>
        /// <param name="item">The item to calculate the permission for.</param>
        /// <param name="user">The user to check against.</param>
        /// <returns>The permission required.</returns>
        public static SPBasePermissions GetRequiredPermissionsToAccessItem(this SPList list, SPListItem item, SPUser user)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            // get the initial set of permissions.
            SPBasePermissions result = SPBasePermissions.ViewListItems;

            // extract the UIVersionString property.
            // note that it can be null.
            object uiversionStringObject = item["_UIVersionString"];

            // a null value will indicate the 0.0 state.
            System.Version uiversionString = (uiversionStringObject != null) ?
                new System.Version(uiversionStringObject.ToString()) :
                null;

            if (list.EnableMinorVersions)
            {
                if (list.DraftVersionVisibility != DraftVisibilityType.Reader)
                {
                    if (!item.IsAuthor(user))
                    {
                        // Drafts below 1.0, e.g. 0.3, need edit rights unless readers may see
                        // drafts or the user is the author.
                        if (uiversionString != null && uiversionString < new System.Version("1.0"))
                        {
                            result |= SPBasePermissions.EditListItems;
                        }
                    }
                }
            }

            if (list.EnableModeration)
            {
                if (!item.IsAuthor(user))
                {
                    // Unlike the minor-version check, this one includes 1.0, so a pending 1.0
                    // still needs rights.
                    if (uiversionString != null && uiversionString <= new System.Version("1.0"))
                    {
                        if (item.ModerationInformation != null)
                        {
                            if (item.ModerationInformation.Status != SPModerationStatusType.Approved)
                            {
                                if (list.DraftVersionVisibility == DraftVisibilityType.Author)
                                {
                                    result |= SPBasePermissions.EditListItems;
                                }
                                else if (list.DraftVersionVisibility == DraftVisibilityType.Approver)
                                {
                                    result |= SPBasePermissions.ApproveItems;
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the number of lookup fields in a list.
        /// </summary>
        /// <param name="list">The current list.</param>
        /// <returns>The number of lookups in the list.</returns>
        public static uint GetNumberOfLookupFields(this SPList list)
        {
            uint result = 0;
            foreach (SPField f in list.Fields)
            {
                // Built-in fields are skipped, so only added fields count.
                if (!f.FromBaseType)
                {
                    switch (f.TypeAsString)
                    {
                        case "Lookup":
                        case "LookupMulti":
                        case "User":
                        case "UserMulti":
                        // Taxonomy, workflow status and business data fields are counted together
                        // with lookups and user fields.
                        case "TaxonomyFieldType":
                        case "TaxonomyFieldTypeMulti":
                        case "WorkflowStatus":
                        case "BusinessData":
                            result++;
                            break;
                        default:
                            // do nothing as this is not a relational type.
                            break;
                    }
                }
            }

            return result;
        }
    }
}
