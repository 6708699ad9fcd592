using System;
using Microsoft.SharePoint;
using System.Collections.Generic;
using AldaTec.Platform;
using AldaTec.Platform.Extensions;
namespace AldaTec.CopyMove.ApplicationPages {
	
	
	/// <summary>
    /// SPFieldValueMapper class handles the conversions of the SPField value data types as required between two endpoints by using the field types of both sides.
    /// </summary>
    public class SPFieldValueMapper {
        
        /// <summary>
        /// Keyed by "lookupListId_value", so values resolved once are reused for the life of this
        /// mapper. Only successful lookups are stored.
        /// </summary>
        private IDictionary<string, SPFieldLookupValue> cache;
        
        private SPWeb sourceWeb;
        
        private SPWeb targetWeb;
        
        /// <summary>
        /// SPFieldValueMapper constructor - it simply initialized the internal members
        /// </summary>
        /// <param name="sourceWeb">Source SPWeb object, which is the source web for the copy or move operation</param>
        /// <param name="targetWeb">Target SPWeb object, which is to contain the new file  after the copy or move operation</param>
        public SPFieldValueMapper(SPWeb sourceWeb, SPWeb targetWeb) {
            this.sourceWeb = sourceWeb;
            this.targetWeb = targetWeb;
            this.cache = new Dictionary<string, SPFieldLookupValue>();
        }
        
        /// <summary>
        /// Gets the source web of copy/move operation.
        /// </summary>
        /// <value>The source web.</value>
        public SPWeb SourceWeb {
            get {
                return sourceWeb;
            }
        }
        
        /// <summary>
        /// Gets the target web of copy/move operation.
        /// </summary>
        /// <value>The target web.</value>
        public SPWeb TargetWeb {
            get {
                return targetWeb;
            }
        }
        
        /// <summary>
        /// MapValue function handles the conversion of the value from the source type to the target type in a copy or move operation.  The data types are extracted from the SPField objects, and the value from the in flight item's value.
        /// </summary>
        /// <param name="sourceField">SPField object of the source</param>
        /// <param name="targetField">SPField object of the target</param>
        /// <param name="sourceValue">Value from the source field, which is going to be converted into the target value in the copy or move operation</param>
        /// <returns>Resulting value that will be assigned as the field value on the destination item for this field</returns>
        public object MapValue(SPField sourceField, SPField targetField, object sourceValue) {
            // Null and empty values are returned as they are, so no conversion runs on them.
            if (((sourceValue == null) 
                        || (sourceValue.ToString() == string.Empty))) {
                return sourceValue;
            }
            // Conversion depends only on the target field type. Any other type passes the value
            // through unchanged.
            if ((targetField.Type == SPFieldType.DateTime)) {
                return this.ConvertDate(sourceValue);
            }
            if ((targetField.Type == SPFieldType.MultiChoice)) {
                return this.ConvertMultiChoice(((SPFieldMultiChoice)(targetField)), sourceValue.ToString());
            }
            if ((targetField.Type == SPFieldType.Lookup)) {
                return this.ConvertLookup(sourceField, ((SPFieldLookup)(targetField)), sourceValue);
            }
            if ((targetField.Type == SPFieldType.User)) {
                return this.ConvertUser(((SPFieldUser)(targetField)), sourceValue.ToString());
            }
            return sourceValue;
        }
        
        /// <summary>
        /// ConvertDate function changes the source date/time value into the target date/time value.  Normalization from UTC to local and vice versa is performed as required.
        /// </summary>
        /// <param name="sourceValue">Date/time value from source</param>
        /// <returns>Date/time value for target</returns>
        private object ConvertDate(object sourceValue) {
            DateTime? dt;
            dt = ((DateTime?)(null));
            if ((sourceValue is DateTime)) {
                dt = ((DateTime?)(((DateTime)(sourceValue))));
            }
            else {
                try {
                    // The text is parsed with the source web's culture; if parsing fails, dt stays
                    // null and the original value is returned.
                    dt = DateTime.Parse(sourceValue.ToString(), this.SourceWeb.Locale);
                }
                catch (FormatException ) {
                }
            }
            // Times are shifted through UTC only when the two webs have different locales. This
            // compares locale LCIDs, not time zones.
            if (((this.SourceWeb.Locale.LCID != this.TargetWeb.Locale.LCID) 
                        && dt.HasValue)) {
                DateTime dtUtcSource = BRIRERELHelper.LocalTimeToUTC(this.SourceWeb, dt.Value);
                return BRIRERELHelper.UTCToLocalTime(this.TargetWeb, dtUtcSource);
            }
            if ((dt == null)) {
                return sourceValue;
            }
            return dt.Value;
        }
        
        /// <summary>
        /// ConvertMultiChoice function changes the source multi-choice value into the target multi-choice value.  SharePoint behaviors regarding the multi-choice types are correctly maintained by using the appropriate multi-choice class members for the assignment.
        /// </summary>
        /// <param name="targetField">Multi-choice target field</param>
        /// <param name="sourceValue">Multi-choice value from the source</param>
        /// <returns>Resulting multi-choice value that will be assigned to the target field</returns>
        private object ConvertMultiChoice(SPFieldMultiChoice targetField, string sourceValue) {
            SPFieldMultiChoiceValue value = new SPFieldMultiChoiceValue();
            string[] values = sourceValue.Split(new string[] {
                        SPFieldMultiChoiceValue.Delimiter}, StringSplitOptions.RemoveEmptyEntries);
            int i = 0;
            while ((i < values.Length)) {
                value.Add(values[i++]);
            }
            return value;
        }
        
        /// <summary>
        /// ConvertLookup function converts value source of type lookup to value target of type lookup.  As we are moving the item from one list to another within the same site collection (either same library via rename or different library via move), we will need to convert tue underlying item ID referenced by the lookup datatype values.  Limitations: if 2 lookup columns on different lists are the same, and are lookup into the same definition list will not be covered by the below code.  Such implementations are assumed to be a corner case scenario which would require BDC for proper discovery right, hence can be achieved via Column Mapping feature anyway.
        /// </summary>
        /// <param name="sourceField">Lookup source field</param>
        /// <param name="targetField">Lookup target field</param>
        /// <param name="sourceValue">Source value to be transformed</param>
        /// <returns>Destination value after lookup ID conversion</returns>
        private object ConvertLookup(SPField sourceField, SPFieldLookup targetField, object sourceValue) {
            SPFieldLookupValueCollection targetCollection = new SPFieldLookupValueCollection();
            SPFieldLookup lookupSourceField = (sourceField as SPFieldLookup);
            // When both fields look up into the same list, the raw value is kept as it is and no
            // re-resolution happens.
            if (((lookupSourceField != null) 
                        && (lookupSourceField.LookupList == targetField.LookupList))) {
                return sourceValue;
            }
            string[] splitValues = sourceValue.ToString().Split(new string[] {
                        ";#"}, StringSplitOptions.RemoveEmptyEntries);
            int i = 0;
            while ((i < splitValues.Length)) {
                string currentValue = splitValues[i++];
                int dummyId;
                // Stored lookup values alternate "id;#text"; a numeric part is taken as the id and
                // the text after it is used. Example: "3;#Red;#7;#Blue" resolves "Red" and "Blue"
                // by text in the target list.
                if (int.TryParse(currentValue, out dummyId)) {
                    currentValue = ((i < splitValues.Length) 
                                ? splitValues[i++] : null);
                }
                if (!string.IsNullOrEmpty(currentValue)) {
                    SPFieldLookupValue fieldLookupValue = this.GetLookupValueFromCache(targetField, currentValue);
                    if ((fieldLookupValue != null)) {
                        //*** Add value to return value
                        targetCollection.Add(fieldLookupValue);
                    }
                }
                //*** Check to see if can exit early
                if (((targetCollection.Count == 1) 
                            && (targetField.AllowMultipleValues == false))) {
                    return targetCollection[0];
                }
            }
            return targetCollection;
        }
        
        /// <summary>
        /// ConvertUser method handles mapping the user field types between sources, in particular when user fields are mapped between different site collections and user who is the value to be mapped does not yet exist in the target web at which time SPWeb.EnsureUser is called for user to exist in target.
        /// </summary>
        /// <param name="targetField">target field to have its value updated</param>
        /// <param name="sourceValue">source value from which the target value need to be updated</param>
        /// <returns>Resulting user field value</returns>
        private object ConvertUser(SPFieldUser targetField, string sourceValue) {
            SPFieldUserValueCollection targetCollection = new SPFieldUserValueCollection();
            string[] splitValues = sourceValue.Split(new string[] {
                        ";#"}, StringSplitOptions.RemoveEmptyEntries);
            int i = 0;
            while ((i < splitValues.Length)) {
                int userId;
                // Entries are "id;#name" pairs. After a valid positive id, the extra step skips
                // its name part, so "5;#Ann;#9;#Bob" reads ids 5 and 9.
                if ((int.TryParse(splitValues[i++], out userId) 
                            && (userId > 0))) {
                    SPUser user;
                    // The id is tried as a site user first, then as a site group in the source
                    // web.
                    if (this.SourceWeb.SiteUsers.TryGetByID(userId, out user)) {
                        SPUser currentUser = this.GetExistingUser(user);
                        if ((currentUser != null)) {
                            targetCollection.Add(new SPFieldUserValue(this.TargetWeb, currentUser.ID, currentUser.Name));
                        }
                    }
                    else {
                        SPGroup group;
                        if (this.SourceWeb.SiteGroups.TryGetByID(userId, out group)) {
                            SPGroup currentGroup = this.GetExistingGroup(group);
                            if ((currentGroup != null)) {
                                targetCollection.Add(new SPFieldUserValue(this.TargetWeb, currentGroup.ID, currentGroup.Name));
                            }
                        }
                    }
                    i = (i + 1);
                }
                if (((targetCollection.Count == 1) 
                            && (targetField.AllowMultipleValues == false))) {
                    return targetCollection[0];
                }
            }
            return targetCollection;
        }
        
        /// <summary>
        /// GetExistingUser method returns SPUser object corerccponding to the specified user (if exists in source site collection), or if not found in source will return user object in the target (which may have been re-created via EnsureUser if required).  If user did not exists in source, null is returned.
        /// </summary>
        /// <param name="user">SPUser that need to be converted in the target site collection</param>
        /// <returns>Converted SPUser that matches the SPUser object from the source site collection, null if the SPUser was not found in source site</returns>
        private SPUser GetExistingUser(SPUser user) {
            if ((this.SourceWeb.Site.ID == this.TargetWeb.Site.ID)) {
                return user;
            }
            // On non-GET requests, or with no HTTP context, the user is created in the target with
            // EnsureSiteUser. A GET request only looks the user up and may give null, so the user
            // is left out.
            if (this.IsInPreviewPane) {
                return this.TargetWeb.EnsureSiteUser(user.LoginName);
            }
            else {
                return this.TargetWeb.GetSiteUser(user.LoginName);
            }
        }
        
        /// <summary>
        /// GetExisingGroup method returns SPGroup memebership object in the target site (after it is potentially created via SPGroup member if required).  If SPGroup did not exists in source, null is returned.
        /// </summary>
        /// <param name="group">SPGroup</param>
        /// <returns>SPGroup object coreposnging to the group in the target site after it was ensured (if previously did not exists)</returns>
        private SPGroup GetExistingGroup(SPGroup group) {
            // If we have the same web, the groups are identical
            if ((this.SourceWeb.ID == this.TargetWeb.ID)) {
                return group;
            }
            // The associated owner, member and visitor groups map by role to the target web's
            // matching group, not by name.
            if (((this.SourceWeb.AssociatedOwnerGroup != null) 
                        && (this.SourceWeb.AssociatedOwnerGroup.ID == group.ID))) {
                return this.TargetWeb.AssociatedOwnerGroup;
            }
            if (((this.SourceWeb.AssociatedMemberGroup != null) 
                        && (this.SourceWeb.AssociatedMemberGroup.ID == group.ID))) {
                return this.TargetWeb.AssociatedMemberGroup;
            }
            if (((this.SourceWeb.AssociatedVisitorGroup != null) 
                        && (this.SourceWeb.AssociatedVisitorGroup.ID == group.ID))) {
                return this.TargetWeb.AssociatedVisitorGroup;
            }
            // Within the same site collection, site groups are shared, so the group is returned as
            // it is.
            if ((this.SourceWeb.Site.ID == this.TargetWeb.Site.ID)) {
                return group;
            }
            // Across site collections, the group is matched by name only; when there is no match,
            // the result is null and the entry is dropped.
            return this.TargetWeb.SiteGroups.TryGetByName(group.Name);
        }
        
        /// <summary>
        /// GetLookupValueFromCache method uses the memory cache to remember lookup values that have been resolved, in order to reduce multiple execution of the queries.
        /// </summary>
        /// <param name="lookupField">SPFieldLookup object of the lookup cache</param>
        /// <param name="idAsString">Lookup value ID in string format</param>
        /// <returns>SPFieldLookupValue that will be put into the lookup field value</returns>
        private SPFieldLookupValue GetLookupValueFromCache(SPFieldLookup lookupField, string idAsString) {
            SPFieldLookupValue fieldLookupValue = null;
            try {
                string cacheKey = ((lookupField.LookupList + "_") 
                            + idAsString);
                if (!this.cache.TryGetValue(cacheKey, out fieldLookupValue)) {
                    Guid listAsGuid = new Guid(lookupField.LookupList);
                    SPList lookupList = this.TargetWeb.Lists[listAsGuid];
                    SPQuery query = new SPQuery();
                    // The lookup value is matched as text against the lookup field in the target
                    // list, and only the first hit is used.
                    query.RowLimit = 1;
                    query.ViewFields = string.Format("<FieldRef Name=\"ID\"/><FieldRef Name=\"{0}\"/>", lookupField.LookupField);
                    // The value is escaped so that characters such as "<" or "&" do not break the
                    // CAML query.
                    query.Query = string.Format("<Where><Eq><FieldRef Name=\"{0}\"/><Value Type=\"Text\">{1}</Value></Eq></Where>", lookupField.LookupField, System.Security.SecurityElement.Escape(idAsString));
                    SPListItemCollection items = lookupList.GetItems(query);
                    if ((items.Count > 0)) {
                        SPListItem matchingItem = items[0];
                        // The ID and the lookup field are read by name, not by position.
                        int id = matchingItem.ID;
                        object value = matchingItem[lookupField.LookupField];
                        if ((value != null)) {
                            fieldLookupValue = new SPFieldLookupValue(id, value.ToString());
                            this.cache.Add(cacheKey, fieldLookupValue);
                        }
                    }
                }
            }
            catch (ArgumentException ) {
                // if the lookup id cannot be conveted to a GUID, ignore this value
            }
            catch (System.IO.IOException ) {
                // could not load the list, catch that
            }
            catch (SPException ) {
                // could not load the list, catch that
            }
            return fieldLookupValue;
        }
        
        /// <summary>
        /// Gets a value indicating whether we are in preview pane.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is in preview pane; otherwise, <c>false</c>.
        /// </value>
        private bool IsInPreviewPane {
            get {
                if ((System.Web.HttpContext.Current == null)) {
                    // if no http context available (e.g. running within pipeline)
                    return true;
                }
                // for get requests, treat as page rendering
                if (!"GET".Equals(System.Web.HttpContext.Current.Request.HttpMethod, StringComparison.OrdinalIgnoreCase)) {
                    return true;
                }
                return false;
            }
        }
        
        private sealed class NameCache {
            
            private readonly Dictionary<string, string> entries;
            
            internal NameCache() {
                this.entries = new Dictionary<string, string>();
            }
        }
    }
}
