/*
 * Imports exported list items into a SharePoint list, replaying the exported versions one at a
 * time. ImportListItem first looks for an existing item through the exported primary-key fields
 * and decides whether to create, overwrite, upgrade or skip it. It then feeds each exported
 * version to ImportListItemVersion, which maps every exported field to a target field and passes
 * the value to ImportFieldValue for conversion by type (dates, urls, users, lookups, business
 * data, taxonomy, publishing fields and rich text). SetFieldValue writes most of these values and
 * sends read-only fields to the item's property bag. The shared names set limits missing-field and
 * missing-content-type warnings to one per list, and when an import fails, an item it newly
 * created is deleted again.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.IO;
using System.Text;
using System.Threading;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using AldaTec.Collections;
using AldaTec.Diagnostics;
using AldaTec.Extensions;
using AldaTec.Platform.Deployment.Model;
using AldaTec.Platform.Extensions;
using AldaTec.Platform.Query;
using AldaTec.Query;
using System.Linq;
using Microsoft.SharePoint.Taxonomy;
using AldaTec.Common;


namespace AldaTec.Platform.Deployment
{
	public partial class BRIRERELImport
	{
		private partial class ObjectModelImporter : DeploymentProcessor
		{
            #region Methods
            /// <summary>
            /// Imports one exported list item with all its versions into the list of its parent
            /// context. The item is matched by primary key, then created, overwritten, upgraded or
            /// skipped. Versions outside the list's major version limit, or excluded by settings,
            /// are left out. Each failure ends with the item removed again unless it was an
            /// existing item being upgraded.
            /// </summary>
            [System.Diagnostics.CodeAnalysis.SuppressMessage("SPCAF.Rules.PerformanceGroup", "SPC220203:DoNotRetrieveListItemsInLoop", Justification = "By design - this does not happen under normal operations! The SharePoint list item is only reloaded in case of an error and a retry operation.")]
            private void ImportListItem(BRIRERELListItemElement objElement)
            {
                // The exported server url is mapped to the target url, and the parent context
                // (web, list, folder) is resolved from its parent part, so every write goes to the
                // mapped location.
                BRIRERELUrl objUrl = MapUrl(objElement.ServerUrl);
                // An import-object filter, when present, can exclude single items. An excluded
                // item returns before OnElementImporting, so no import events are raised for it.
                if( Settings.HasImportObjects && !Settings.ImportObjects.Include(objElement) )
                {
                    log.Debug("Import object not included! Skipping import of the folder '{0}'", objUrl);
                    return;
                }
                OnElementImporting(objElement, objUrl);
                // isFaulty drives the cleanup in the finally block. isUpgrade protects a
                // pre-existing item from that cleanup.
                bool isFaulty = false;
                bool isUpgrade = false;
                SPListItem objItem = null;
                DeploymentContext objParent = GetContext(objUrl.Parent);
                try
                {
                    SPList objList = objParent.List;
                    // Version 0.0 means "nothing exists yet", so the version loop imports every
                    // exported version of a new item. For an upgrade it is replaced by the current
                    // version of the target item.
                    Version objVersion = new Version("0.0");
                    int iHighVersion = objElement.Versions.Count;
                    // The permission check runs against the parent with no item, so the user needs
                    // AddListItems on the list even when an existing item would only be upgraded.
                    // The exception thrown here is caught by the generic handler below and marks
                    // the import as faulty.
                    if( !HasPermissions(objParent, (SPListItem) null, SPBasePermissions.AddListItems) )
                    {
                        string strMessage = Resources.FormatString("BRIRERELImport_ImportListItem_AccessError_Template", user, objUrl);
                        throw new BRIRERELImportException(objElement, strMessage);
                    }

                    // is it possible to import the list item over an existing one?
                    string strPrimaryFields = objElement.ParentList.PrimaryField;
                    if( !string.IsNullOrEmpty(strPrimaryFields) )
                    {
                        // Key values are read from the last exported version, which is the newest
                        // state of the item.
                        BRIRERELListItemVersionElement objVersionItem = objElement.Versions[iHighVersion - 1];
                        string strValueKey = "";
                        QueryExpression objQueryKey = null;
                        // The loop only builds a key from fields with non-empty values. If every
                        // primary field is empty, objQueryKey stays null and the item is always
                        // treated as new.
                        foreach( string strPrimaryField in strPrimaryFields.Split(',') )
                        {
                            string strValue = objVersionItem.Fields[strPrimaryField].ValueStr;
                            if( !string.IsNullOrEmpty(strValue) )
                            {
                                // PrimaryField is a comma separated list of field names. Each
                                // non-empty value adds a term, e.g. Title = 'A' and Code = '7' for
                                // the query and "A,7" for the log key. The terms are built as
                                // expressions, so a value is never parsed as query text.
                                QueryExpression objTerm = new QueryPropertyExpression(strPrimaryField, strValue, QueryPropertyOperator.EqualTo);
                                if( objQueryKey != null )
                                {
                                    // The comma is added only once a previous term exists, so the
                                    // log key has no leading separator.
                                    strValueKey += ",";
                                    var objAnd = new QueryAndExpression();
                                    objAnd.Add(objQueryKey);
                                    objAnd.Add(objTerm);
                                    objTerm = objAnd;
                                }
                                objQueryKey = objTerm;
                                strValueKey += strValue;
                            }
                        }

                        // find item by key; without a key value no item matches
                        if( objQueryKey != null )
                        {
                            // Only the ID column and one row are requested, because the match is
                            // used just to decide what to do. The full item is reloaded by ID when
                            // it is needed.
                            var objQuery = new BRIRERELListQuery(objList)
                            {
                                SelectColumns = {"ID"},
                                WhereExpression = objQueryKey,
                                RowLimit = 1
                            };
                            SPListItemCollection objExistingItems = objQuery.Execute();
                            if( objExistingItems.Count > 0 )
                                objItem = objExistingItems[0];
                        }


                        // if list item exists check whether we need to overwrite
                        if( objItem != null )
                        {
                            // In overwrite mode the existing item is deleted and objItem is reset
                            // to null. The version loop then creates a fresh item, and isUpgrade
                            // stays false, so a failure also deletes that new item.
                            if( IsOverwritable(BRIRERELDeploymentElements.ListItems) )
                            {
                                log.Debug("Overwriting list item '{0}'", strValueKey);
                                objItem.Delete();
                                objItem = null;
                            }
                            else
                            {
                                // The query returned only the ID column, so the complete item is
                                // reloaded before its version and fields are read.
                                objItem = objList.GetItemById(objItem.ID);
                                isUpgrade = true;
                                // _UIVersionString holds the item's current version label, for
                                // example "2.0". It becomes the baseline below which exported
                                // versions are skipped.
                                objVersion = new Version((string) objItem["_UIVersionString"]);
                                // The exported newest version must be strictly higher. For
                                // example, target 2.0 against export 3.0 upgrades, while target
                                // 3.0 against export 3.0 returns without changes and without
                                // cleanup.
                                if( new Version(objVersionItem.Version) > objVersion )
                                {
                                    log.Debug("Upgrading list item '{0}' from version '{1}' to '{2}'", strValueKey,
                                        objVersion, objVersionItem.Version);
                                }
                                else
                                {
                                    log.Debug("Skipping existing list item '{0}'", strValueKey);
                                    return;
                                }
                            }
                        }
                    }
                    if( !string.IsNullOrEmpty(objElement.Url) )
                        log.Debug("Importing list item '{0}'", objElement.Url);

                    // Only the newest MajorVersionLimit versions fit into a versioned list, so the
                    // older ones are skipped. With 5 exported versions and a limit of 3, iVersion
                    // starts at 2 and indices 2, 3 and 4 are imported.
                    int iVersion = 0;
                    if( objList.EnableVersioning && objList.MajorVersionLimit > 0 &&
                        objElement.Versions.Count > objList.MajorVersionLimit )
                    {
                        iVersion = objElement.Versions.Count - objList.MajorVersionLimit;
                    }
                    // iVersion is incremented when the element is read, so inside the body
                    // iVersion < iHighVersion means the current version is not the last one. With
                    // 5 versions, index 4 leaves iVersion at 5 and is always imported, unless it
                    // is at or below the existing version.
                    while( iVersion != iHighVersion )
                    {
                        BRIRERELListItemVersionElement objVersionItem = objElement.Versions[iVersion++];
                        // On an upgrade from 2.0, exported versions 1.0 and 2.0 are skipped here
                        // and only later ones are replayed onto the existing item.
                        if( new Version(objVersionItem.Version) <= objVersion )
                            continue; // skip existing versions

                        // older versions are only imported into versioned lists
                        if( iVersion < iHighVersion )
                        {
                            // For non-last versions each of these checks can skip the version: a
                            // list without versioning, or an IncludeVersions setting of
                            // CurrentVersion or PublishedVersion. The last version is never
                            // skipped by these checks.
                            if( !objParent.List.EnableVersioning )
                                continue;
                            if( Settings.IncludeVersions == BRIRERELIncludeVersions.CurrentVersion )
                                continue;
                            if( Settings.IncludeVersions == BRIRERELIncludeVersions.PublishedVersion )
                                continue;
                        }

                        // Only the first imported version creates the item. Later versions find
                        // objItem set and are applied to the same item, and on a versioned list
                        // each Update adds a version.
                        log.Debug("Importing list item version {0}", objVersionItem.Version);
                        if( objItem == null )
                        {
                            // add a new item
                            objItem = objParent.List.AddItem(objParent.Folder.ServerRelativeUrl,
                                SPFileSystemObjectType.File);

                            // the item must have an ID before the attachments are added
                            if( objElement.HasAttachments && IsIncluded(BRIRERELDeploymentElements.ListItemAttachments) && objList.EnableAttachments )
                            {
                                ImportListItemAttachments(objElement, objItem);
                            }
                            // Property bag values of the element are applied before the fields.
                            // The first ImportListItemVersion call runs with isNew = true, so
                            // default field values are applied only at creation.
                            ProcessItemPropertyValues(objElement, objItem.Properties);
                            ImportListItemVersion(objParent, objItem, objVersionItem, true);
                            // The first Update gives the new item its ID. ProcessListItemVersion
                            // may then change the moderation status, which needs a second Update
                            // to be stored.
                            objItem.Update();

                            // hammer back the moderation status
                            if( Settings.PreserveModerationStatus && ProcessListItemVersion(objList, objVersionItem, objItem) )
                            {
                                objItem.Update();
                            }
                            // Role assignments are applied only once, when the item is created,
                            // and not again for later versions.
                            if( IsIncluded(BRIRERELDeploymentElements.ListItemRoleAssignments) && objElement.HasRoleAssignments )
                            {
                                ImportRoleAssignments(objParent, objElement, objItem);
                            }
                            // The first version records file version details for the whole
                            // element. Later versions use ProvisionFileListItemVersionDetails with
                            // the version element only.
                            ProvisionFileVersionDetails(objParent, objList.ID, objItem.ID, objElement, objVersionItem);
                        }
                        else
                        {
                            // Each later version gets up to three attempts. A SPException is
                            // logged as a warning, followed by a short pause, and the item is
                            // reloaded by ID so that the next attempt works on a fresh item
                            // object.
                            int iRetry = 3;
                            while( iRetry > 0 )
                            {
                                try
                                {
                                    // isNew is false here, so default field values are not applied
                                    // again to an existing item.
                                    ImportListItemVersion(objParent, objItem, objVersionItem, false);
                                    objItem.Update();

                                    // hammer back the moderation status
                                    if( Settings.PreserveModerationStatus &&
                                        ProcessListItemVersion(objList, objVersionItem, objItem) )
                                    {
                                        objItem.Update();
                                    }
                                    ProvisionFileListItemVersionDetails(objParent, objList.ID, objItem.ID, objVersionItem);

                                    // continue with next version item
                                    break;
                                }
                                catch( SPException exc )
                                {
                                    // The message combines the source server url, the version and
                                    // the target item url under the parent web.
                                    string strMessage =
                                        $"Error importing list item '{objElement.ServerUrl}' version {objVersionItem.Version} to '{Url.Combine(objParent.Web.Url, objItem.Url)}'. SharePoint error message is '{exc.Message}'";
                                    log.Warn(strMessage);
                                    Thread.Sleep(100);

                                    // fix exception "Index was out of range"
                                    --iRetry;
                                    objItem = objList.GetItemById(objItem.ID);
                                }
                            }
                        }
                    }

                    // mark imported
                    ProvisionFileListItem(objParent, objItem);

                    // signal import
                    OnElementImported(objElement, new BRIRERELImportedElement(null, null, null, null, null, objItem), objUrl);
                    // The imported event carries only the list item. Progress is signalled once
                    // per element, not once per version.
                    SignalItemProgress();

                    return;
                }
                catch( SPException exc )
                {
                    // SharePoint and SQL exceptions are wrapped into a BRIRERELImportException
                    // that references the element, with the original as the inner exception. Every
                    // other exception is rethrown unchanged. Each of these paths marks the import
                    // as faulty.
                    isFaulty = true;
                    throw new BRIRERELImportException(objElement, exc.Message, exc);
                }
                catch( SqlTypeException exc )
                {
                    isFaulty = true;
                    throw new BRIRERELImportException(objElement, exc.Message, exc);
                }
                catch( SqlException exc )
                {
                    isFaulty = true;
                    throw new BRIRERELImportException(objElement, exc.Message, exc);
                }
                catch( Exception )
                {
                    isFaulty = true;
                    throw;
                }
                finally
                {
                    // Cleanup runs only on failure. An item that existed before the import and
                    // was being upgraded is kept.
                    if( isFaulty )
                    {
                        try
                        {
                            // Deletion needs an item that was saved (ID > 0) and was created by
                            // this import. A failure before the first Update, or during an
                            // upgrade, leaves the list as it is.
                            if( objItem != null && objItem.ID > 0 && !isUpgrade )
                            {
                                log.Debug("Deleting item '{0}' with import error", objItem.ID);
                                // The delete runs inside a DisabledItemEventsScope.
                                using( new DisabledItemEventsScope() )
                                {
                                    objItem.Delete();
                                }
                            }
                        }
                        catch( Exception exc2 )
                        {
                            // A failed cleanup is only logged. Because this runs in the finally
                            // block, the original import exception still propagates to the caller.
                            log.Error("Error deleting item '{0}' with import error", exc2, objItem.ID);
                        }
                    }
                }
            }

            /// <returns>true = ok to update</returns>
            private bool RestoreDocumentId(DeploymentContext objParent, SPListItem objItem, BRIRERELListItemElement objElement)
            {
                // Compares the exported _dlc_DocId property with the value on the target item and
                // writes the exported value back when they differ. The return value tells the
                // caller whether an Update is needed.
                bool docIdRestored = false;
                BRIRERELPropertyElement prop = objElement.Properties["_dlc_DocId"];
                // Restoring happens only when the element carries a _dlc_DocId property and
                // PreserveDocumentIds is enabled. Otherwise the method returns false without
                // touching the item.
                if( prop != null && Settings.PreserveDocumentIds )
                {
                    string sourceId = prop.ValueStr;
                    string targetId = (string) objItem.Properties["_dlc_DocId"];
                    // A missing target id is not equal to the source id, so an item without a
                    // document id also gets the exported one.
                    if( !sourceId.Equals(targetId) )
                    {
                        log.Debug("Document id changed from '{0}' to '{1}' - hammering it back!", sourceId, targetId);
                        objItem.Properties["_dlc_DocId"] = sourceId;
                        docIdRestored = true;
                    }
                }
                return docIdRestored;
            }

            /// <param name="objParent">Parent web information</param>
            /// <param name="objItem">List item</param>
            /// <param name="objVersionItem">Version information</param>
            /// <param name="isNew">Add item to versions</param>
            /// <param name="objUploads">Uploaded objects with remapped ids</param>
            [System.Diagnostics.CodeAnalysis.SuppressMessage("SPCAF.Rules.BestPracticesGroup", "SPC055201:ConsiderBestMatchForContentTypesRetrieval", Justification = "By design to support mapping content types by name across site collections.")]
            private bool ImportListItemVersion(DeploymentContext objParent, SPListItem objItem, BRIRERELListItemVersionElement objVersionItem, bool isNew, CacheEntries objUploads = null)
            {
                // Applies one exported version's field values, content type, default values (only
                // when isNew) and record-property removal to the item without saving it. Callers
                // run Update afterwards. The result is true when any value was written, but the
                // callers shown ignore it. objUploads is passed to ImportFieldValue to remap
                // uploaded ids.
                SPList objList = objParent.List;

                bool itemChanged = false;
                foreach( BRIRERELFieldValueElement objUpdateField in objVersionItem.Fields )
                {
                    // map internal field names
                    string strFieldName = objUpdateField.Name;
                    // A field mapping rewrites only the name used for the lookup by internal name.
                    // The fallback below and the warning keys still use the exported name.
                    if( Settings.HasFieldMappings )
                    {
                        string strMappedFieldName = Settings.FieldMappings[objUpdateField.Name];
                        if( !string.IsNullOrEmpty(strMappedFieldName) )
                            strFieldName = strMappedFieldName;
                    }

                    // fields may differ between sites, do comparison by title
                    SPField objField = objList.Fields.TryGetField(strFieldName);
                    // When no field has the name, the exported list definition supplies the
                    // field's title and type. The first target field with the same title
                    // (case-insensitive) and the same type is used instead.
                    if( objField == null )
                    {
                        BRIRERELListElement objList2 = objVersionItem.ParentList;
                        if( objList2 != null )
                        {
                            BRIRERELFieldElement objField2 = objList2.Fields[objUpdateField.Name];
                            if( objField2 != null )
                            {
                                foreach( SPField objSearchField in objList.Fields )
                                {
                                    if( objSearchField.Title.Equals(objField2.Title, StringComparison.OrdinalIgnoreCase) == true &&
                                        objSearchField.Type == objField2.Type )
                                    {
                                        objField = objSearchField;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    if( objField == null )
                    {
                        // The key joins the exported field name and the list ID, so each missing
                        // field is reported once per target list for the whole import, not once
                        // per item or version.
                        string strFieldKey = "ListField_" + objUpdateField.Name + objList.ID;
                        if( names.Contains(strFieldKey) == false )
                        {
                            string strWarning =
                                Resources.FormatString("BRIRERELImport_ListFieldWarning_Template", objList.RootFolder.ServerRelativeUrl, strFieldName);
                            // With HaltOnWarning the missing field aborts the item import.
                            // Otherwise the warning is logged and signalled, and the field is
                            // skipped.
                            if( Settings.HaltOnWarning == true )
                                throw new BRIRERELImportException(objVersionItem, strWarning);

                            log.Debug(strWarning);
                            SignalWarning(objVersionItem, strWarning);
                            names.Add(strFieldKey);
                        }
                        continue;
                    }
                    // Read-only fields from the base type are skipped. Read-only custom fields go
                    // through, and SetFieldValue writes them into the item's property bag.
                    if( objField.ReadOnlyField == true && objField.FromBaseType )
                        continue;

                    // don't touch computed and calculated fields
                    if( objField.Type == SPFieldType.Computed ||
                        objField.Type == SPFieldType.Calculated )
                        continue;
                    object value;
                    try
                    {
                        // The current value is read for the change comparison. An
                        // ArgumentException here means the field cannot be accessed on this item,
                        // so the value is dropped with a warning, or the import is aborted with
                        // HaltOnWarning.
                        value = objItem[objField.Id];
                    }
                    catch( ArgumentException exc2 )
                    {
                        string strWarning =
                            $"Error accessing the field '{objField.InternalName}' in the list '{objList.RootFolder.ServerRelativeUrl}'";
                        if( Settings.HaltOnWarning == true )
                            throw new BRIRERELImportException(objVersionItem, strWarning, exc2);

                        strWarning = strWarning + $" - ignoring import of the value '{objUpdateField.Value}'";
                        log.Warn(strWarning);
                        continue;
                    }

                    // get the exported field value
                    object objExportValue = objUpdateField.Value;
                    // Non-empty Content holds file data. It replaces the plain value and is
                    // converted by GetContentProcedural.
                    if( !string.IsNullOrEmpty(objUpdateField.Content) )
                    {
                        // file field
                        objExportValue = GetContentProcedural(objUpdateField.Content);
                    }

                    // update only changed values
                    if( objItem.ID == 0 ||
                        (value == null && objExportValue != null ||
                         (value != null && objExportValue == null) ||
                         (value != null && !value.Equals(objExportValue))) )
                    {
                        // Only ArgumentException and SPException are collected and turned into a
                        // per-field warning. Every other exception escapes and fails the whole
                        // item. ArgumentException is also logged as an error with its stack.
                        Exception exc = null;
                        try
                        {
                            // if property exclusion is enabled, check whether the property can be excluded.
                            if( Settings.ExcludeProperty(objField.InternalName, objExportValue) == false )
                            {
                                // set value
                                if( objExportValue == null )
                                {
                                    // A null export value clears the field directly, without the
                                    // conversions of ImportFieldValue.
                                    SetFieldValue(objField, objItem, null);
                                    itemChanged = true;
                                }
                                else
                                {
                                    // add item - don't retry if there's an exception
                                    if( ImportFieldValue(objParent, objVersionItem, objUpdateField, objItem, objField, objExportValue, objUploads) == true )
                                        itemChanged = true;
                                }
                            }
                        }
                        catch(ArgumentException exc2)
                        {
                            log.Error(exc2.Message, exc2);
                            exc = exc2;
                        }
                        catch( SPException exc2 )
                        {
                            exc = exc2;
                        }
                        if( exc != null )
                        {
                            string strWarning =
                                $"Error updating the field '{objField.InternalName}' in the list '{objList.RootFolder.ServerRelativeUrl}'";
                            if( Settings.HaltOnWarning == true )
                                throw new BRIRERELImportException(objVersionItem, strWarning, exc);

                            strWarning = strWarning +
                                         $" - ignoring import of the value '{objUpdateField.Value}'. SharePoint error message: {exc.Message}";
                            log.Warn(strWarning);
                        }
                    }
                }

                // update content type as last step to re-enable defaults for enums
                string strContentType = objVersionItem.ContentType;
                // The content type is set after all fields. If the lookup gives
                // SPContentTypeId.Empty while the export names a content type, a warning is raised
                // once per content type and list, and the item keeps its current type.
                SPContentTypeId objContentTypeId =
                    GetContentTypeId(objParent, objVersionItem, objParent.List.ContentTypes);
                if( objContentTypeId != SPContentTypeId.Empty )
                {
                    if( objItem.ContentTypeId != objContentTypeId )
                    {
                        objItem["ContentTypeId"] = objContentTypeId;
                        itemChanged = true;
                    }
                }
                else if( !string.IsNullOrEmpty(strContentType) )
                {
                    string strContentTypeKey = "ListContentType_" + strContentType + objList.ID;
                    if( names.Contains(strContentTypeKey) == false )
                    {
                        string strWarning =
                            Resources.FormatString("BRIRERELImport_ListContentTypeWarning_Template", strContentType, objList.RootFolder.ServerRelativeUrl);
                        if( Settings.HaltOnWarning == true )
                            throw new BRIRERELImportException(objVersionItem, strWarning);

                        log.Warn(strWarning);
                        SignalWarning(objVersionItem, strWarning);
                        names.Add(strContentTypeKey);
                    }
                }

                // does the field set default values?
                if( isNew == true && Settings.HasDefaultFieldValues )
                {
                    log.Debug("Setting default field values");
                    SPContentType objContentType = objParent.List.ContentTypes[objItem.GetContentTypeId()];
                    if( objContentType != null )
                    {
                        foreach( BRIRERELFieldValueElement objFieldValue in Settings.DefaultFieldValues )
                        {
                            SPField objField = objContentType.Fields.TryGetField(objFieldValue.Name);
                            if( objField != null )
                            {
                                // skip if there's already a value
                                object value = objItem[objField.Id];
                                if( value != null && value.ToString() != "" )
                                    continue;

                                object objFieldValue2 = objFieldValue.Value;

                                // special rules for certain field types
                                int iIdentityId;
                                // A numeric default for a user field is treated as a site user ID
                                // and replaced by that user's login name. An unknown ID gives
                                // null, and the default is not set.
                                if( objField.Type == SPFieldType.User &&
                                    int.TryParse(objFieldValue2.ToString(), out iIdentityId) )
                                {
                                    SPUser objIdentity = objParent.Web.SiteUsers.TryGetByID(iIdentityId);
                                    if( objIdentity != null )
                                        objFieldValue2 = objIdentity.LoginName;
                                    else
                                        objFieldValue2 = null;
                                }

                                // update value
                                if( objFieldValue2 != null )
                                {
                                    log.Debug("Setting default value '{0}' on field '{1}'", objFieldValue2,
                                        objFieldValue.Name);
                                    if( ImportFieldValue(objParent, objVersionItem, objFieldValue, objItem, objField, objFieldValue2, objUploads) == true )
                                        itemChanged = true;
                                    continue;
                                }
                            }
                        }
                    }
                }

                // remove record information, but log output (could be on purpose)
                object hold = objItem.Properties["_vti_ItemHoldRecordStatus"];
                object restrictions = objItem.Properties["ecm_RecordRestrictions"];
                // The presence of either the hold status or the record restrictions property
                // removes all seven record-related properties, so the imported item is no longer
                // marked as a record or hold.
                if( hold != null || restrictions != null )
                {
                    log.Debug("Removing item record information");
                    objItem.Properties.Remove("_vti_ItemHoldRecordStatus");
                    objItem.Properties.Remove("_vti_ItemDeclaredRecord");
                    objItem.Properties.Remove("ecm_RecordRestrictions");
                    objItem.Properties.Remove("ecm_ItemLockHolders");
                    objItem.Properties.Remove("ecm_ItemDeleteBlockHolders");
                    objItem.Properties.Remove("_dlc_Holds_Property");
                    objItem.Properties.Remove("IconOverlay");
                    itemChanged = true;
                }
                return itemChanged;
            }

            private bool ImportFieldValue(DeploymentContext objParent, BRIRERELListItemVersionElement objVersionItem, BRIRERELFieldValueElement objFieldValue, SPListItem objItem,
                SPField objField, object value, CacheEntries objUploads)
            {
                // Converts one value to the form the target field type needs and writes it. The
                // checks run in a fixed order, and the first branch that matches returns. Any
                // exception from the conversions is logged and rethrown. Types without a branch
                // fall through to a plain SetFieldValue, whose failure only produces a warning and
                // returns false.
                object objValue = value;
                try
                {
                    string strFieldType;
                    // A DateTime target with a source value of another type is parsed from the
                    // value's string form. If that fails, a warning is raised (or an exception
                    // with HaltOnWarning) and the field stays unchanged.
                    if( objField.Type == SPFieldType.DateTime &&
                        objFieldValue.Type != BRIRERELPropertyType.DateTime )
                    {
                        DateTime dtValue;
                        if( DateTime.TryParse(objValue.ToString(), out dtValue) )
                        {
                            objValue = dtValue;
                        }
                        else
                        {
                            string strWarning =
                                $"Incompatible data types - cannot import value '{objValue}' from source field '{objFieldValue.Name}' of type '{objFieldValue.Type}' to target field '{objField.InternalName}' of type '{objField.Type}'";
                            if( Settings.HaltOnWarning == true )
                                throw new BRIRERELImportException(objFieldValue, strWarning);

                            log.Warn(strWarning);
                            SignalWarning(objFieldValue, strWarning);
                            return false;
                        }
                    }

                    // convert datetime value to context local time zone
                    // SharePoint always stores time zones as UTC
                    if( objFieldValue.Type == BRIRERELPropertyType.DateTime )
                    {
                        DateTime dtValue = (DateTime) objValue;
                        SetFieldValue(objField, objItem, BRIRERELHelper.UTCToLocalTime(objParent.Web, dtValue.ToUniversalTime()));
                        return true;
                    }

                    // map source urls to target urls
                    if( objField.Type == SPFieldType.URL && Settings.MapUrls == true )
                    {
                        // A url field value has the form "url,description". Only the url part is
                        // mapped, for example "/a/page.aspx,Home" becomes the mapped url +
                        // ",Home", and a value without a comma gets a trailing comma.
                        string[] objUrl = ((string) objValue).Split(',');
                        BRIRERELUrl objTargetUrl = MapUrl(objUrl[0]);
                        if( objUrl.Length > 1 )
                            objValue = objTargetUrl + "," + objUrl[1];
                        else
                            objValue = objTargetUrl + ",";
                        SetFieldValue(objField, objItem, objValue);
                        return true;
                    }

                    if( objField.Type == SPFieldType.User )
                    {
                        SPFieldUserValueCollection users = new SPFieldUserValueCollection();
                        if( objValue is string )
                        {
                            // String user values are split on ";#". A positive numeric token is
                            // resolved as a site principal ID, and the token after it (its display
                            // text) is skipped through the extra i++. Non-numeric tokens are
                            // resolved as user names. For example, "12;#Name" adds principal 12
                            // once.
                            string[] objPrincipals = ((string) objValue).Split(new[] {";#"},
                                StringSplitOptions.RemoveEmptyEntries);
                            for( int i = 0; i < objPrincipals.Length; i++ )
                            {
                                string strPrincipal = objPrincipals[i];
                                int iPrincipalId = 0;
                                if( int.TryParse(strPrincipal, out iPrincipalId) )
                                {
                                    // A numeric token of zero or less is dropped, and the token
                                    // after it is then read as a user name.
                                    if( iPrincipalId > 0 )
                                    {
                                        SPPrincipal objPrincipal = GetSitePrincipal(objParent.Web, iPrincipalId);
                                        if( objPrincipal != null )
                                            users.Add(new SPFieldUserValue(objParent.Web, objPrincipal.ID, objPrincipal.Name));
                                        i++;
                                    }
                                }
                                else
                                {
                                    SPUser objUserValue;
                                    if( GetSiteUser(objParent.Web, strPrincipal, out objUserValue) )
                                        users.Add(new SPFieldUserValue(objParent.Web, objUserValue.ID, objUserValue.Name));
                                }
                            }
                        }
                        else if( objValue is int )
                        {
                            int iUserId = (int) objValue;
                            SPPrincipal objPrincipal = GetSitePrincipal(objParent.Web, iUserId);
                            if( objPrincipal != null )
                                users.Add(new SPFieldUserValue(objParent.Web, objPrincipal.ID, objPrincipal.Name));
                        }
                        // If no principal could be resolved, the field is left untouched and false
                        // is returned, instead of clearing it.
                        if( users.Count > 0 )
                        {
                            SetFieldValue(objField, objItem, users);
                            return true;
                        }
                        return false;
                    }
                    if( objField.Type == SPFieldType.Lookup )
                    {
                        StringBuilder sbLookup = new StringBuilder();
                        SPFieldLookup field = (SPFieldLookup) objField;

                        // MOSS can contain following values "[60];#[4];#Appendices;#[32];#Dokumente;#"
                        // WSS can just contain following values "[9];#[4];#Appendices"
                        string[] objLookupValues = objValue.ToString()
                            .Split(new[] {";#"}, StringSplitOptions.RemoveEmptyEntries);
                        // Lookup tokens are read as id/value pairs. A numeric token followed by
                        // another token resolves the following text through tracker.FromValue, a
                        // numeric last token resolves the id through tracker.FromId, and a lone
                        // text token resolves through FromValue. For example, "9;#4;#Appendices"
                        // gives the lookup of "4" and then the lookup of "Appendices".
                        for( int i = 0; i < objLookupValues.Length; )
                        {
                            int iLookupId;
                            string strLookupValue = objLookupValues[i++];
                            if( int.TryParse(strLookupValue, out iLookupId) )
                            {
                                if( objLookupValues.Length > i )
                                {
                                    strLookupValue = objLookupValues[i++];
                                    strLookupValue = tracker.FromValue(objParent, field, strLookupValue);
                                }
                                else
                                {
                                    strLookupValue = tracker.FromId(objParent, field, iLookupId);
                                }
                            }
                            else
                            {
                                strLookupValue = tracker.FromValue(objParent, field, strLookupValue);
                            }
                            // Values that the tracker cannot resolve are dropped from the result instead
                            // of being written empty.
                            if( string.IsNullOrEmpty(strLookupValue) == false )
                            {
                                if( sbLookup.Length > 0 )
                                    sbLookup.Append(";#");
                                sbLookup.Append(strLookupValue);
                            }
                            // A single-value lookup stops after the first pair. Multi-value
                            // lookups join all resolved values with ";#". An empty result is still
                            // written and returns true.
                            if( field.AllowMultipleValues == false )
                                break;
                        }
                        SetFieldValue(objField, objItem, sbLookup.ToString());
                        return true;
                    }

                    strFieldType = objField.GetType().FullName;
                    // Field types that SharePoint reports as Invalid are told apart by the CLR
                    // type name of the field object, or for publishing fields by their internal
                    // name.
                    if( objField.Type == SPFieldType.Invalid )
                    {
                        if( strFieldType == "Microsoft.SharePoint.SPBusinessDataField" )
                        {
                            // lookup source data
                            BRIRERELListElement objList = objVersionItem.ParentList;
                            var objBdcField = (SPBusinessDataField) objField;
                            BRIRERELBusinessDataFieldElement objMetaField =
                                objList.Fields[objFieldValue.FieldId] as BRIRERELBusinessDataFieldElement;

                            // copy/recalculate secondary value first
                            string[] objValues =
                                objValue.ToString().Split(new[] {";#"},
                                    StringSplitOptions.RemoveEmptyEntries);
                            // The first token that does not start with "__" is written as the
                            // business data field's display value. Tokens starting with "__" are
                            // treated as the key.
                            foreach( string t in objValues )
                            {
                                if( !t.StartsWith("__") )
                                {
                                    SetFieldValue(objField, objItem, t);
                                    break;
                                }
                            }

                            SPField objTargetKeyField =
                                objParent.List.Fields.TryGetField(objBdcField.RelatedField);
                            // The related key field is filled from the exported value of the
                            // source related field when that metadata exists. Otherwise the first
                            // "__" token is used as the key.
                            if( objTargetKeyField != null && objMetaField != null )
                            {
                                BRIRERELFieldElement objSource =
                                    objList.Fields[objMetaField.RelatedFieldName];
                                if( objSource != null )
                                {
                                    BRIRERELFieldValueElement objValue2 = objVersionItem.Fields[objSource.Id];
                                    objItem[objTargetKeyField.Id] = objValue2 != null ? objValue2.Value : null;
                                }
                            }
                            else if( objTargetKeyField != null )
                            {
                                // not found secondary value, use key
                                foreach( string t in objValues )
                                {
                                    if( t.StartsWith("__") )
                                    {
                                        objItem[objTargetKeyField.Id] = t;
                                        break;
                                    }
                                }
                            }

                            // update secondary values set in BLOB metadata
                            if( objMetaField != null && objMetaField.SecondaryFieldNames != null )
                            {
                                // Each secondary field is found in the export by the business data
                                // field name, "_x003a__x0020_" and the secondary name. In the
                                // target it is found by the secondary name or, failing that, by
                                // "Title: secondary name".
                                foreach( string strSecondaryFieldName in objMetaField.SecondaryFieldNames )
                                {
                                    string strSecondaryName =
                                        $"{objMetaField.Name}_x003a__x0020_{strSecondaryFieldName}";
                                    BRIRERELFieldElement objSecondarySourceField =
                                        objList.Fields[strSecondaryName];
                                    if( objSecondarySourceField != null )
                                    {
                                        SPField objSecondaryField =
                                            objParent.List.Fields.TryGetField(strSecondaryFieldName);
                                        if( objSecondaryField == null )
                                        {
                                            string strMapFieldName =
                                                $"{objMetaField.Title}: {strSecondaryFieldName}";
                                            objSecondaryField = objParent.List.Fields.TryGetField(strMapFieldName);
                                        }
                                        if( objSecondaryField != null )
                                        {
                                            BRIRERELFieldValueElement objValue2 =
                                                objVersionItem.Fields[objSecondarySourceField.Id];
                                            objItem[objSecondaryField.Id] = objValue2 != null ? objValue2.Value : null;
                                        }
                                    }
                                }
                            }
                            return true;
                        }
                        if( strFieldType == "Microsoft.SharePoint.Taxonomy.TaxonomyField" )
                        {
                            // The taxonomy value is resolved by SetTaxonomyFieldValue and written
                            // with SetListItemValue instead of SetFieldValue.
                            var term = SetTaxonomyFieldValue(objParent, objField, objValue);
                            SetListItemValue(objItem, objField, term);
                            return true;
                        }
                        if( objField.InternalName == "PublishingAssociatedContentType" )
                        {
                            // The value is replaced by "name;#id" of a content type with the same
                            // name. An unknown name writes null.
                            objItem[objField.Id] = FindContentTypeByName(objParent, objValue.ToString());
                            return true;
                        }
                        if( objField.InternalName == "PublishingPageImage" )
                        {
                            // The image url has its ~site placeholders replaced first, then it is
                            // wrapped and mapped by MapPageImage.
                            var imageUrl = ReplaceUrlPlaceholders(objParent, objValue.ToString());
                            objItem[objField.Id] = MapPageImage(imageUrl);
                            return true;
                        }
                    }
                    // The && binds tighter than ||, so this branch takes every Note field plus
                    // Invalid fields whose CLR type name starts with "Microsoft.". Both are
                    // treated as text or markup.
                    if( objField.Type == SPFieldType.Note ||
                        objField.Type == SPFieldType.Invalid &&
                        strFieldType != null && strFieldType.StartsWith("Microsoft.") == true )
                    {
                        string strValueWeb = objValue.ToString();

                        // map source urls to target urls
                        if( urlMapper != null && Settings.MapUrls == true )
                            strValueWeb = urlMapper.Transform(strValueWeb);
                        strValueWeb = ReplaceUrlPlaceholders(objParent, strValueWeb);

                        // if there are uploaded objects then remap the ID
                        if( objUploads != null && objUploads.Count > 0 &&
                            strValueWeb.IndexOf("ms-rte-wpbox", StringComparison.Ordinal) > 0 )
                        {
                            strValueWeb = RemapUploadedIds(strValueWeb, objUploads);
                        }

                        // escape square brackets
                        if( "WikiField".Equals(objField.InternalName, StringComparison.OrdinalIgnoreCase) == true )
                        {
                            // Wiki fields treat [[...]] as link syntax, so both bracket pairs are
                            // escaped with a backslash. For example, "[[x]]" becomes "\[[x\]]".
                            strValueWeb = strValueWeb.Replace("[[", @"\[[");
                            strValueWeb = strValueWeb.Replace("]]", @"\]]");
                        }
                        SetFieldValue(objField, objItem, strValueWeb);
                        return true;
                    }
                }
                catch( Exception exc )
                {
                    log.Error("Error updating field '{0}' of type '{1}' with value '{2}'", exc,
                        objField.InternalName, objField.GetType().FullName, objValue);
                    throw;
                }
                // The fallback write runs outside the logging catch above. A rejected value, such
                // as a missing user or a broken hub column, is logged as a warning and returns
                // false instead of failing the item.
                try
                {
                    // set/update value
                    SetFieldValue(objField, objItem, objValue);
                    return true;
                }
                catch( Exception exc )
                {
                    // some column types may throw exceptions:
                    // - reference missing user or group names
                    // - columns from a content type hub may be broken
                    log.Warn("Cannot update field '{0}' of type '{1}' with value '{2}'", exc,
                        objField.InternalName, objField.GetType().FullName, objValue);
                }
                return false;
            }

            /// <summary>
            /// Set field value on item (works for default fields and custom fields).
            /// </summary>
            /// <param name="objSPField">Target field definition</param>
            /// <param name="objItem">Item to be updated</param>
            /// <param name="objValue">Value or null to reset value</param>
            private void SetFieldValue(SPField objSPField, SPListItem objItem, object objValue)
            {
                // Writable fields are set through the item indexer by field ID. Read-only fields
                // are written to the property bag under their internal name, so a null value there
                // resets the property.
                if( objSPField.ReadOnlyField == false )
                {
                    // update common fields
                    objItem[objSPField.Id] = objValue;
                }
                else
                {
                    // try to update read-only fields through the item properties
                    objItem.Properties[objSPField.InternalName] = objValue;
                }
            }

            /// <summary>
            /// Replace special placeholders with context web/site urls. Used for calculated lookup columns, 
            /// which are not able to dynamically reference the current site at list item creation.
            /// </summary>
            private static string ReplaceUrlPlaceholders(DeploymentContext objParent, string strValue)
            {
                // Values without "~" are returned unchanged. A trailing slash is added to both
                // urls because the placeholders include their slash. With site collection "/" and
                // web "/sites/a", "~sitecollection/x.png" becomes "/x.png" and "~site/x.png"
                // becomes "/sites/a/x.png".
                if( strValue.Contains("~") )
                {
                    string strSiteUrl = objParent.Site.ServerRelativeUrl;
                    if( strSiteUrl.EndsWith("/") == false )
                        strSiteUrl += "/";

                    strValue = strValue.Replace("~sitecollection/", strSiteUrl);
                    string strWebUrl = objParent.Web.ServerRelativeUrl;
                    if( strWebUrl.EndsWith("/") == false )
                        strWebUrl += "/";
                    strValue = strValue.Replace("~site/", strWebUrl);
                }
                return strValue;
            }

            private string RemapUploadedIds(string strValue, CacheEntries objUploads)
            {
                foreach( CacheEntries.Entry kvp in objUploads )
                {
                    // Each uploaded entry's WebPartId, formatted as a hyphenated GUID, is searched
                    // case-insensitively. The text actually found is then replaced, in that
                    // casing, by the WebPartKey. The loop repeats until no casing variant of the
                    // id is left.
                    string strContentFieldId1 = kvp.WebPartId.ToString("D");
                    while(true)
                    {
                        int position = strValue.IndexOf(strContentFieldId1, StringComparison.OrdinalIgnoreCase);
                        if (position == -1)
                            break;
                        string strContentFieldId2 = strValue.Substring(position, strContentFieldId1.Length);
                        strValue = strValue.Replace(strContentFieldId2, kvp.WebPartKey.ToString("D"));
                    }
                }
                return strValue;
            }

            /// <summary>
            /// Find content type by name.
            /// </summary>
            private string FindContentTypeByName(DeploymentContext objParent, string strValue)
            {
                // The value's first token is a content type name, looked up in AnnotationContentTypes. The result is
                // "name;#id" of the target type, or null when the name is unknown.
                string strContentTypeIdWeb = null;
                // The first ";#" token of the value is taken as the content type name, so
                // "Name;#..." looks up "Name" in AnnotationContentTypes.
                string[] objValues = strValue.Split(new[] {";#"}, StringSplitOptions.RemoveEmptyEntries);
                SPContentType objSPContentType = objParent.AnnotationContentTypes[objValues[0]];

                // test content type within the site collection
                if( objSPContentType != null )
                    strContentTypeIdWeb = objSPContentType.Name + ";#" + objSPContentType.Id;
                return strContentTypeIdWeb;
            }

            /// <summary>
            /// A bare server-relative url, e.g. "/img/a.png", is wrapped in an img tag. Values that
            /// already contain markup are kept, and urls are mapped when urlMapper is set.
            /// </summary>
            private string MapPageImage(string strValue)
            {
                // is this a page with a nested image?
                if( strValue.IndexOf("<img", StringComparison.Ordinal) == -1 &&
                    strValue.StartsWith("/") )
                {
                    // apply hidden field with file url
                    strValue = string.Format(
                        "<img alt=\"\" src=\"{0}\" style=\"BORDER: 0px solid; \"/>", strValue);
                }

                // map source urls to target urls
                if( urlMapper != null )
                    strValue = urlMapper.Transform(strValue);
                return strValue;
            }
            #endregion
        }
    }
}
