namespace AldaTec.Platform.Extensions
{
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Taxonomy;

    /// <summary>
    /// Defines extension methods for the <see cref="SPListItem"/> class.
    /// </summary>
    public static class SPListItemExtensions
    {
        /// <summary>
        /// Gets the content type id.
        /// </summary>
        /// <remarks>
        /// Extension method that returns the content type by querying the content type field instead of reflecting out the value.
        /// </remarks>
        /// <param name="item">The item to query on.</param>
        /// <returns>A content type id.</returns>
        public static SPContentTypeId GetContentTypeId(this SPListItem item)
        {
            object value = item["ContentTypeId"];

            if (value == null)
            {
                // The item's own property is used only when the field value is null.
                return item.ContentTypeId;
            }

            if (value is SPContentTypeId)
            {
                return (SPContentTypeId)value;
            }

            // Other value types are parsed from their string form.
            return new SPContentTypeId(value.ToString());
        }

        /// <summary>
        /// Gets a string representing the type of item.
        /// </summary>
        /// <remarks>
        /// The possible values are: Item, Folder and File.
        /// </remarks>
        /// <param name="item">The SPListItem to query on.</param>
        /// <returns>A string indicating the type fo the item.</returns>
        public static string GetTypeString(this SPListItem item)
        {
            if (item.FileSystemObjectType == SPFileSystemObjectType.Folder)
            {
                return "Folder";
            }

            if (item.FileSystemObjectType == SPFileSystemObjectType.File)
            {
                // A File-type item with no SPFile is reported as "Item".
                if (item.File != null)
                {
                    return "File";
                }
            }

            return "Item";
        }

        /// <summary>
        /// Attempts to get a value from the item.
        /// </summary>
        /// <param name="item">The item to use.</param>
        /// <param name="fieldName">The field to lookups.</param>
        /// <returns>The value or null.</returns>
        public static object TryGetValue(this SPListItem item, string fieldName)
        {
            try
            {
                // The indexer throws for an unknown field; that and the other exceptions caught
                // below give null.
                return item[fieldName];
            }
            catch (System.ArgumentException)
            {
                // do nothing
            }
            catch (System.InvalidOperationException)
            {
                // do nothing
            }
            catch (SPException)
            {
                // do nothing
            }

            return null;
        }

        /// <summary>
        /// Tries to get the user ID by inspecting the field given in <paramref name="userFieldName"/>.
        /// </summary>
        /// <remarks>
        /// Valid values in the <paramref name="userFieldName"/> are: Author and Editor.
        /// </remarks>
        /// <param name="item">The SPListItem instance to check.</param>
        /// <param name="userFieldName">The name of the fieldused to obtain the user ID.</param>
        /// <returns>An id or 0.</returns>
        public static int GetUserIDFromUserField(this SPListItem item, string userFieldName)
        {
            // get the value.
            object value = item.TryGetValue(userFieldName);
            if (value != null)
            {
                SPFieldUserValue fieldUserValue = value as SPFieldUserValue;
                if (fieldUserValue != null)
                {
                    return fieldUserValue.LookupId;
                }
                else 
                {
                    // string representation 2543;#name\user
                    string tmp = value as string;
                    int test;
                    // A string with no ';' is parsed whole as the id.
                    if (tmp != null && int.TryParse(tmp.IndexOf(';') < 0 ? tmp : tmp.Substring(0, tmp.IndexOf(';')), out test))
                    {
                        return test;
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Determines if this instance is a declared record.
        /// </summary>
        /// <param name="item">The current item.</param>
        /// <returns>True if the list item has the declared record status.</returns>
        public static bool IsDeclaredAsRecord(this SPListItem item)
        {
            // This is a flag test, so any status that includes the Record bit counts.
            return (item.GetRecordStatus() & RecordStatus.Record) > 0;
        }

        /// <summary>
        /// Gets the record status.
        /// </summary>
        /// <param name="item">The current item.</param>
        /// <returns>A RecordStatus.</returns>
        public static RecordStatus GetRecordStatus(this SPListItem item)
        {
            var result = RecordStatus.Undefined;
            if (item.Properties.ContainsKey("_vti_ItemHoldRecordStatus"))
            {
                // extract the property value.
                var recordStatusValue = item.Properties["_vti_ItemHoldRecordStatus"];
                if (recordStatusValue != null)
                {
                    try
                    {
                        // Any integer casts to RecordStatus, even values that are not defined.
                        // Text that is not a number, or that overflows, leaves Undefined.
                        result = (RecordStatus)int.Parse(recordStatusValue.ToString());
                    }
                    catch (System.FormatException)
                    {
                        // eat exception.                        
                    }
                    catch (System.ArgumentException)
                    {
                        // eat exception.                        
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Determines if the user given is the author of the current list item.
        /// </summary>
        /// <param name="item">The list item to check on.</param>
        /// <param name="user">The user to check against.</param>
        /// <returns>True or false.</returns>
        public static bool IsAuthor(this SPListItem item, SPUser user)
        {
            if (user == null)
            {
                return false;
            }

            object authorField = item.TryGetValue("Author");
            if (authorField != null)
            {
                SPFieldUserValue authorValue = authorField as SPFieldUserValue;
                if (authorValue != null)
                {
                    return authorValue.LookupId == user.ID;
                }
                else
                {
                    string authorValue2 = authorField as string;
                    if (authorValue2 != null)
                    {
                        // The ";" keeps an id of 12 from matching a value such as "123;#name".
                        return authorValue2.StartsWith(user.ID.ToString() + ";");
                    }
                }
            }

            return false;
        }
    }
}
