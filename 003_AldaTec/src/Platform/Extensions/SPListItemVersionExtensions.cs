namespace AldaTec.Platform.Extensions
{
    using System;
    using Microsoft.SharePoint;

    /// <summary>
    /// Provides extension methods for the <see cref="SPListItemVersion"/> class.
    /// </summary>
    public static class SPListItemVersionExtensions
    {
        /// <summary>
        /// Returns null instead of throwing when the field is missing or the version cannot supply
        /// it. A stored null and a failed lookup therefore look the same to callers.
        /// </summary>
        public static object TryGetValue(this SPListItemVersion itemVersion, string fieldName)
        {
            try
            {
                return itemVersion[fieldName];
            }
            catch (ArgumentException)
            {
            }
            catch (InvalidOperationException)
            {
            }
            catch (SPException)
            {
            }

            return null;
        }

        /// <summary>
        /// Gets the User ID for the specified user field if present; otherwise 0.
        /// </summary>
        /// <param name="itemVersion">The item version.</param>
        /// <param name="userFieldName">Name of the user field to obtain the User ID from.</param>
        /// <returns>the User ID for the specified user field if present; otherwise 0.</returns>
        public static int GetUserIDFromUserField(this SPListItemVersion itemVersion, string userFieldName)
        {
            object value = itemVersion.TryGetValue(userFieldName);
            if (value != null)
            {
                // SPFieldUserValue is the object returned by SPListItemVersion when requesting a user field.
                SPFieldUserValue userValue = value as SPFieldUserValue;
                if (userValue != null)
                {
                    return userValue.LookupId;
                }

                // If the value is in "user_id;user_display_name" format, then we need parse out the user id portion.
                string s = value as string;
                int i;
                // A string without ';' is parsed whole as the id. A leading ';' gives an
                // empty prefix, TryParse fails, and the result is 0.
                if (s != null && int.TryParse(s.IndexOf(';') < 0 ? s : s.Substring(0, s.IndexOf(';')), out i))
                {
                    return i;
                }
            }

            // Zero means "no user" here. It covers a missing field, an unrecognised value type and
            // an unparsable id.
            return 0;
        }

        /// <summary>
        /// Gets a value indicating if the specified user is the list item editor as indicated by its versioning information.
        /// </summary>
        /// <param name="itemVersion">The item version.</param>
        /// <param name="user">The user.</param>
        /// <returns>
        /// 	<c>true</c> if specified user is the list item editor as indicated
        /// by its versioning information; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsEditor(this SPListItemVersion itemVersion, SPUser user)
        {
            if (user == null)
            {
                return false;
            }

            object editorValue = itemVersion.TryGetValue("Editor");
            if (editorValue != null)
            {
                // SPFieldUserValue is the object returned by SPListItemVersion when requesting a user field.
                SPFieldUserValue userValue = editorValue as SPFieldUserValue;
                if (userValue != null)
                {
                    return userValue.LookupId == user.ID;
                }

                // If the value is in "user_id;user_display_name" format, then we need parse out the user id portion.
                string s = editorValue as string;
                if (s != null)
                {
                    // The ';' suffix keeps the ids apart: user 12 matches "12;Name" but not
                    // "123;Name".
                    return s.StartsWith(user.ID.ToString() + ";");
                }
            }

            return false;
        }
    }
}
