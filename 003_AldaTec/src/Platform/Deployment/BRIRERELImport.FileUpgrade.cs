/*
 * Imports one package file element into a SharePoint document library, together with its versions,
 * web parts, field values, moderation status and record state. Upgrade first decides what happens
 * to a file already at the mapped URL: it is upgraded in place, removed by recycling or deleting
 * so it can be recreated, given a new version, or skipped. It then filters and trims the package
 * versions and replays them in order. The first version of a new file is created by UpgradeItem,
 * UpgradeExternalItem or UpgradeXmlFormItem. Each later version is checked out, rewritten with
 * SaveBinary or a layout change through UpgradePageLayout, and checked in. Failures are wrapped in
 * BRIRERELImportException, and the finally block removes a partly created file and restores a
 * recycled original.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.IO;
using System.Threading;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Publishing;
using AldaTec.Common;
using AldaTec.ComponentModel;
using AldaTec.Diagnostics;
using AldaTec.Platform.Deployment.Model;
using AldaTec.Platform.Extensions;

namespace AldaTec.Platform.Deployment
{
    partial class BRIRERELImport
    {
        partial class ObjectModelImporter : DeploymentProcessor
        {
			#region Instance Methods

			/// <summary>
			/// Returns early without changes when the import-object filter excludes the item, or
			/// when an existing file is not newer, not overwritable and not eligible for a new
			/// version. The locals file, targetFileId, isUpgrade and importFailed are shared with
			/// the finally block, which uses them to choose the cleanup after a failure.
			/// fileContentStream and recordEventsScope are also released there, so an exception in
			/// the middle of a version does not leave them open.
			/// </summary>
			private void Upgrade(BRIRERELFileElement fileElement)
            {
                // Holds the version element being processed. It keeps its last value after the
                // loops, so the catch blocks can name the version in their messages and the record
                // remediation can read that version's item.
                BRIRERELFileVersionElement fvElement = null;

                // initialize the temporary resources
                Stream fileContentStream = null;
                SPFile file = null;
                // Recycle bin id of an overwritten original that was recycled. It stays Guid.Empty
                // when the original was deleted outright or no file existed. After success the
                // entry is purged; after a failure it is restored.
                Guid targetFileId = Guid.Empty;

                // initialize the temporary flags
                bool importFailed = false;
                bool isUpgrade = false;
                // Sum of fvElement.Length for each content upload, reported once through
                // SignalFileProgress after all versions are handled.
                long bytesProcessed = 0L;

                // construct the target URL
                BRIRERELUrl targetUrl = MapUrl(fileElement.ServerUrl);

                // initialize the associated items
                BRIRERELListItemElement itemElement = fileElement.Item;

                // Only files with an associated list item are filtered here. A file element
                // without an Item passes, as does every file when no import-object filter is
                // configured.
                if (itemElement != null && Settings.HasImportObjects && !Settings.ImportObjects.Include(itemElement))
                {
                    log.Debug("Import object not included! Skipping import of the database file '{0}'", targetUrl);
                    return;
                }

                // Raised before any access to the target, so listeners see the element even when a
                // permission check below throws.
                OnElementImporting(fileElement, targetUrl);

                // The parent URL selects the import context. On the external path it also selects
                // the system context used for the upload and for record handling.
                BRIRERELUrl folderUrl = targetUrl.Parent;

                // disables record declaration events while the file is imported
                DisabledItemEventsScope recordEventsScope = null;

                // The context is resolved for the parent folder, so importContext.Folder is the
                // folder that receives the file and importContext.List is its library. The
                // folder's existence is verified further down.
                DeploymentContext importContext = GetContext(folderUrl);
                SPList importList = importContext.List;

                try
                {
                    // Versions whose number compares less than or equal to this value are dropped
                    // in the selection loop. With 0.0, only a version parsing as 0.0 is excluded.
                    System.Version fvThreshold = new System.Version("0.0");

                    // Check for overwriting database files and recycle if needed
                    file = importContext.Web.GetFile(targetUrl.CanonicalPath);
                    // A file that existed before the import is kept when the import fails.
                    isUpgrade = file.Exists;
                    // There are four outcomes for an existing file: a newer package version
                    // upgrades it in place; overwrite mode removes it so it is recreated;
                    // AddExistingFilesAsNewVersion on a versioned list appends a version;
                    // otherwise the import is skipped. In the upgrade and new-version cases file
                    // stays non-null, which later cuts the selected versions down to the last one.
                    if (file.Exists)
                    {
                        SPListItem importListItem = file.Item;

                        // We need edit permission onto existing file for proper operation
                        if (!HasPermissions(importContext, importListItem, SPBasePermissions.EditListItems))
                        {
                            string hintMessage = Resources.FormatString("BRIRERELImport_ImportFile_AccessError_Template", user, targetUrl);

                            throw new BRIRERELImportException(fileElement, hintMessage);
                        }

                        // Upgrade in place: the existing SPFile is kept, so the version loop takes
                        // the check-out and check-in path rather than creating a file.
                        if (IsNewerVersion(fileElement))
                        {
                            log.Debug("Upgrading database file '{0}'", targetUrl);
                        }
                        else if (IsOverwritable(BRIRERELDeploymentElements.Files))
                        {
                            log.Debug("Overwriting database file '{0}'", targetUrl);

                            // We need delete permission onto existing file for proper operation
                            if (!HasPermissions(importContext, importListItem, SPBasePermissions.DeleteListItems))
                            {
                                string hintMessage = Resources.FormatString("BRIRERELImport_ImportFile_AccessError_Template", user, targetUrl);

                                throw new BRIRERELImportException(fileElement, hintMessage);
                            }

                            // Recycling returns an id that lets the finally block restore the
                            // original if the import fails. Deleting leaves nothing to restore.
                            if (importContext.Site.WebApplication.RecycleBinEnabled)
                            {
                                log.Debug("Recycling old database file '{0}'", targetUrl);
                                targetFileId = file.Recycle();
                            }
                            else
                            {
                                log.Debug("Deleting old database file '{0}'", targetUrl);
                                file.Delete();
                            }

                            // Clearing file sends the first imported version through the create
                            // path. Clearing isUpgrade lets the failure cleanup delete whatever
                            // this import creates at the URL.
                            file = null;
                            isUpgrade = false;
                        }
                        else if (Settings.AddExistingFilesAsNewVersion && importList.EnableVersioning)
                        {
                            log.Debug("Importing database file '{0}' as a new version", targetUrl);
                        }
                        else
                        {
                            log.Debug("Skipping import of existing database file '{0}'", targetUrl);
                            // Reports zero bytes so progress still advances for the skipped file.
                            // The finally block still marks the element processed, and no cleanup
                            // runs because importFailed is false.
                            SignalFileProgress(0);
                            return;
                        }
                    }
                    else
                    {
                        log.Debug("Importing database file '{0}'", targetUrl);
                        // GetFile returns an object even for a missing file, so it is cleared
                        // here. From this point, a non-null file means a file kept in place, and
                        // the first version is created rather than checked out.
                        file = null;

                        // We need add permission onto new file for proper operation
                        if (!HasPermissions(importContext, null, SPBasePermissions.AddListItems | SPBasePermissions.EditListItems))
                        {
                            string hintMessage = Resources.FormatString("BRIRERELImport_ImportFile_AccessError_Template", user, targetUrl);

                            throw new BRIRERELImportException(fileElement, hintMessage);
                        }
                    }

                    // Split the provided file name into a root name
                    string targetFileRootName;

                    // Takes the text after the last slash as the file name; for example,
                    // '/sites/a/Docs/report.docx' gives 'report.docx'. A path with no slash, or
                    // with its only slash at index 0, is used whole, because the check is
                    // lastSlash > 0.
                    string canonicalPath = targetUrl.CanonicalPath;
                    int lastSlash = canonicalPath.LastIndexOf('/');
                    if (lastSlash > 0)
                    {
                        targetFileRootName = canonicalPath.Substring(lastSlash + 1);
                    }
                    else
                    {
                        targetFileRootName = canonicalPath;
                    }

                    #region Evaluate whether target folder exists

                    // This check runs after the overwrite step above. If the folder is missing, an
                    // original that was already recycled is restored by the finally block once
                    // this exception flags the failure.
                    if (!importContext.Folder.Exists)
                    {
                        string resultMessage = Resources.FormatString("BRIRERELImport_MissingTargetFolderError_Template", targetUrl.Parent);

                        throw new BRIRERELImportException(fileElement, resultMessage);
                    }

                    #endregion
                
                    // start versions on root version
                    int fvIndex = 0;

                    // track the web parts imported across versions
                    CacheEntries wpHash = new CacheEntries();

                    // count the number of versions being imported
                    int imVersions = fileElement.Versions.Count;

                    // avoid importing temporary auto-save versions from SharePoint Designer
                    List<BRIRERELFileVersionElement> savedVersions = new List<BRIRERELFileVersionElement>();
                    // Copies the package versions into savedVersions, dropping in-place record
                    // lock versions. When the file has more than one version, a version checked
                    // out by SHAREPOINT\system whose ecm_ItemDeleteBlockHolders value contains
                    // ecm_InPlaceRecordLock is skipped. A file with a single version keeps it even
                    // if it matches.
                    for (int x = 0; x < imVersions; x++)
                    {
                        fvElement = fileElement.Versions[x];
                        if (imVersions > 1 && fvElement.Properties != null && fvElement.Properties["vti_sourcecontrolcheckedoutby"] != null)
                        {
                            if (fvElement.Properties["ecm_ItemDeleteBlockHolders"] != null)
                            {
                                string sourceControlCheckedOutBy = fvElement.Properties["vti_sourcecontrolcheckedoutby"].ValueStr;
                                string itemDeleteBlockHolders = fvElement.Properties["ecm_ItemDeleteBlockHolders"].ValueStr;
                                if ("SHAREPOINT\\system".Equals(sourceControlCheckedOutBy, StringComparison.OrdinalIgnoreCase) && itemDeleteBlockHolders.IndexOf("ecm_InPlaceRecordLock", StringComparison.OrdinalIgnoreCase) >= 0)
                                {
                                    // fvTemp only feeds the log message and stays null when the
                                    // vti_sourcecontrolversion property is absent.
                                    string fvTemp = null;
                                    if (fvElement.Properties["vti_sourcecontrolversion"] != null)
                                    {
                                        fvTemp = fvElement.Properties["vti_sourcecontrolversion"].ValueStr;
                                    }

                                    log.Debug("Skipping import of version {0} because it is an in-place record lock", fvTemp, sourceControlCheckedOutBy);
                                    continue;
                                }
                            }
                        }

                        savedVersions.Add(fvElement);
                    }

                    // All later indexing uses savedVersions, so positions refer to the filtered
                    // list, not to fileElement.Versions.
                    int svVersions = savedVersions.Count;

                    // identify the startint version
                    if (Settings.IncludeVersions == BRIRERELIncludeVersions.PublishedVersion)
                    {
                        // Scans the whole list and keeps overwriting fvIndex, so it ends on the
                        // last major version. For example, versions 1.0, 1.1, 2.0, 2.1 give
                        // fvIndex 2. With no major version it stays 0, and selection starts at the
                        // first version.
                        for (int x = 0; x < svVersions; x++)
                        {
                            fvElement = savedVersions[x];
                            if (fvElement.IsMinorVersion == false)
                            {
                                fvIndex = x;
                            }
                        }
                    }
                    else if (Settings.IncludeVersions == BRIRERELIncludeVersions.CurrentVersion)
                    {
                        // Starts at the last saved version only. For any other setting, such as
                        // AllMajor, fvIndex stays 0 and every saved version is considered.
                        fvIndex = svVersions - 1;
                    }

                    // identify the file versions to import
                    List<BRIRERELFileVersionElement> impVersions = new List<BRIRERELFileVersionElement>();
                    // Walks from the start index to the end. fvIndex is incremented as each
                    // element is read, so fvIndex >= svVersions below means the element in hand is
                    // the last saved version. That last version is added even when the list has
                    // versioning off or is null; earlier versions are added only for a versioned
                    // list.
                    while (fvIndex < svVersions)
                    {
                        fvElement = savedVersions[fvIndex++];
                        bool isMinor = fvElement.IsMinorVersion;

                        // skip versions at or below the threshold
                        if (new System.Version(fvElement.Version) <= fvThreshold) continue;

                        // filter the minor version series
                        if (isMinor && Settings.IncludeVersions == BRIRERELIncludeVersions.AllMajor) continue;

                        // filter published minor versions
                        if (isMinor && Settings.IncludeVersions == BRIRERELIncludeVersions.PublishedVersion) continue;

                        if (fvIndex >= svVersions || (((object)importList != null) && importList.EnableVersioning))
                        {
                            impVersions.Add(fvElement);
                        }
                    }

                    // check major version limit and trim the version count
                    if ((importList.EnableVersioning) && (importList.MajorVersionLimit > 0))
                    {
                        // Counts only the major versions among the selected ones; minor versions
                        // are not limited here.
                        int majVersions = 0;
                        foreach (BRIRERELFileVersionElement fv in impVersions)
                        {
                            if (!fv.IsMinorVersion)
                            {
                                majVersions++;  // increment the major version counter
                            }
                        }

                        // If the number of major versions is greater than the major version limit, then, we need
                        // to trim the version count until the number of major versions are equal to the major version limit.
                        if (majVersions > importList.MajorVersionLimit)
                        {
                            int fxVersions = majVersions;
                            // Each pass removes the first major version in list order and rescans
                            // from the start, so the newest majors survive and minor versions
                            // between them stay. For example, with a limit of 1 and selected
                            // versions 1.0, 1.1, 2.0, 3.0, the passes remove 1.0 and then 2.0,
                            // leaving 1.1 and 3.0.
                            while (fxVersions > importList.MajorVersionLimit)
                            {
                                for (int i = 0; i < impVersions.Count; i++)
                                {
                                    // If the VersionType flag is false, remove the item and break. This way, we can remove
                                    // the major version.
                                    if (!impVersions[i].IsMinorVersion)
                                    {
                                        impVersions.RemoveAt(i);
                                        fxVersions--;
                                        break;
                                    }
                                }
                            }

                            // Logs the count before and after trimming; fxVersions equals
                            // MajorVersionLimit at this point.
                            log.Debug("Trimming import from {0} to {1} major versions", majVersions, fxVersions);
                        }
                    }

                    // if re-upgrading then only import the current version of the file
                    if (file != null)
                    {
                        // Only the last selected version is written onto a file kept in place. For
                        // example, selected versions 1.0, 2.0, 3.0 leave just 3.0; an empty list
                        // stays empty.
                        while (impVersions.Count > 1)
                        {
                            impVersions.RemoveAt(0);
                        }
                    }

                    // check for an item delete blocking lock
                    bool needsRecordDeclaration = false;

                    // check any record-related flags
                    BRIRERELPropertyElement itemDeleteBlock = itemElement != null ? itemElement.Properties["ecm_ItemDeleteBlockHolders"] : null;
                    // Read from the property bag of the library root folder; a value equal to
                    // True, ignoring case, marks an auto-declaring library. The events scope
                    // created here is disposed in the finally block. needsRecordDeclaration makes
                    // the record state be provisioned after the loop when the list has the
                    // _vti_ItemDeclaredRecord field.
                    object autoDeclare = importList.RootFolder.Properties["ecm_AutoDeclareRecords"];
                    if (autoDeclare != null && "True".Equals(autoDeclare.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        log.Debug("Disabling auto declaration of records for the current thread");
                        needsRecordDeclaration = true;

                        recordEventsScope = new DisabledItemEventsScope();
                    }
                    else if (itemDeleteBlock != null && itemDeleteBlock.ValueStr.Contains("_dlc_holds_lock"))
                    {
                        log.Debug("Disabling event receiver for enforcing item record holds in the current thread");

                        // Item events are disabled when the source item carried a _dlc_holds_lock
                        // block, but here no record declaration is requested afterwards.
                        recordEventsScope = new DisabledItemEventsScope();
                    }

                    // initialize the version enumerator
                    fvIndex = 0;

                    // initialize the current upload attempt counter
                    int currentAttempt = 0;

                    // When true, web parts are provisioned per version from each version element;
                    // otherwise the file-level web parts are provisioned once, on creation.
                    bool hasVersionedWebParts = fileElement.HasVersionedWebParts;

                    // Replays the selected versions in order. The first pass with file null
                    // creates the file; after that file is set, and each further version takes the
                    // check-out, overwrite and check-in path. A failing step in that path
                    // increments currentAttempt and decrements fvIndex to repeat the same version.
                    // After three retries the exception is rethrown or, for the item update,
                    // thrown or logged according to HaltOnWarning.
                    while (fvIndex < impVersions.Count)
                    {
                        fvElement = impVersions[fvIndex++];

                        // requery file reference for versions after the first on retry
                        if ((file != null) && (currentAttempt > 0))
                        {
                            // SPFile refresh does not update versions collection with new version
                            Thread.Sleep(250);
                            // Re-fetching gives an SPFile whose version state reflects the
                            // previous attempt. The pause happens only when an existing file is
                            // retried.
                            file = importContext.Web.GetFile(file.ServerRelativeUrl);
                        }

                        // Defaults to a major check-in. Minor is chosen only when the list has
                        // both major and minor versioning, and either the package version is minor
                        // or only the current version is imported without preserving document ids.
                        SPCheckinType checkinType = SPCheckinType.MajorCheckIn;
                        if (importList != null)
                        {
                            if (importList.EnableVersioning && importList.EnableMinorVersions)
                            {
                                if (fvElement.IsMinorVersion || ((Settings.IncludeVersions == BRIRERELIncludeVersions.CurrentVersion) && !Settings.PreserveDocumentIds))
                                {
                                    checkinType = SPCheckinType.MinorCheckIn;
                                }
                            }
                        }

                        // Create path: runs only for the first version of a file that did not
                        // exist or was removed for overwrite.
                        if (file == null)
                        {
                            itemElement = fileElement.Item;

                            BRIRERELListItemVersionElement itemVersion = fvElement.Item;
                            bool pageAdded = false;
                            // In a publishing pages library, a version whose content type derives
                            // from BaseContentTypeId is created as a publishing page. An empty
                            // content type id or any other type falls through to a plain upload.
                            if (importList != null && (importList.BaseTemplate == SPListTemplateType.PublishingPages))
                            {
                                if (!string.IsNullOrEmpty(itemVersion.ContentTypeId))
                                {
                                    SPContentTypeId pageCt = new SPContentTypeId(itemVersion.ContentTypeId);
                                    if (pageCt.IsChildOf(BaseContentTypeId))
                                    {
                                        file = UpgradeXmlFormItem(importContext, targetFileRootName, fvElement);
                                        pageAdded = true;
                                    }
                                }
                            }

                            if (!pageAdded)
                            {
                                // Packages whose manifest generator is External are uploaded
                                // through the system context of the folder. The continue then
                                // skips web parts, field values, check-in and version details for
                                // this version, and leaves currentAttempt unchanged.
                                if ("External".Equals(fileElement.Manifest.Generator))
                                {
                                    DeploymentContext parentContext = SystemContextForUrl(folderUrl);
                                    file = UpgradeExternalItem(parentContext, targetFileRootName, fvElement);
                                    bytesProcessed += fvElement.Length;
                                    continue;
                                }

                                log.Debug("Importing database file version {0}", fvElement.Version);
                                // UpgradeItem returns the new file after trying a full upload with
                                // properties and users and, if that throws SPException, a bare
                                // upload.
                                file = UpgradeItem(importContext, targetFileRootName, fvElement);
                                bytesProcessed += fvElement.Length;
                            }

                            // Web parts are provisioned before field values. wpHash collects them
                            // across versions and is also passed to ImportListItemVersion.
                            if (IsIncluded(BRIRERELDeploymentElements.WebParts))
                            {
                                if (hasVersionedWebParts)
                                {
                                    // check the file version for web parts
                                    if (fvElement.HasWebParts)
                                    {
                                        ProvisionFileWebParts(importContext, fvElement, file, wpHash);
                                    }
                                }
                                else if (fileElement.HasWebParts)
                                {
                                    // check the file element for web parts
                                    ProvisionFileWebParts(importContext, fileElement, file, wpHash);
                                }
                            }

                            // update field metadata
                            if ((importList != null) && (file.TryGetItem() != null))
                            {
                                // Tracks whether any step changed the item, so the item is saved
                                // once. The true passed to ImportListItemVersion marks this as the
                                // create path; later versions pass false.
                                bool fieldsUpdated = false;

                                // import the version field values
                                if (itemVersion != null)
                                {
                                    fieldsUpdated = ImportListItemVersion(importContext, file.Item, itemVersion, true, wpHash);
                                }

                                // update the creator metadata
                                if (RestoreDocumentId(importContext, file.Item, itemElement))
                                {
                                    fieldsUpdated = true;
                                }

                                // remove the unique document identifier persistence propety
                                if (file.Item.Properties.ContainsKey("_dlc_DocIdPersistId"))
                                {
                                    // Removing the key from the item property bag counts as a
                                    // change, so the item is saved below.
                                    file.Item.Properties.Remove("_dlc_DocIdPersistId");
                                    fieldsUpdated = true;
                                }

                                // only persist item changes needed
                                if (fieldsUpdated)
                                {
                                    // On a checked-out file or an unversioned list, a regular
                                    // Update is issued instead of SystemUpdate. A failed save only
                                    // logs a warning unless HaltOnWarning is set, in which case it
                                    // aborts the import with the SPException as inner exception.
                                    try
                                    {
                                        // set the field values without incrementing metadata values
                                        if ((file.CheckOutType == SPFile.SPCheckOutType.None) && importList.EnableVersioning)
                                        {
                                            log.Debug("SystemUpdating database file item");
                                            file.Item.SystemUpdate();
                                        }
                                        else
                                        {
                                            log.Debug("Updating database file item");
                                            file.Item.Update();
                                        }
                                    }
                                    catch (SPException ex)
                                    {
                                        string message = String.Format("Failed to update field values on the item '{0}' version {1}", targetUrl, fvElement.Version);
                                        if (Settings.HaltOnWarning)
                                        {
                                            throw new BRIRERELImportException(fileElement, message, ex);
                                        }

                                        // Support import without authorship information
                                        log.Warn(message, ex);
                                    }
                                }

                                // check in the file when it is checked out
                                if (file.CheckOutType != SPFile.SPCheckOutType.None)
                                {
                                    // A file left checked out by the upload is checked in with the
                                    // version's comment and checkinType. A file that is not
                                    // checked out, on a list with minor versions, is published
                                    // when the check-in type is major, so it becomes a major
                                    // version.
                                    log.Debug("Checking in database file version {0}", fvElement.Version);
                                    file.CheckIn(fvElement.CheckInComment, checkinType);
                                }
                                else if ((checkinType == SPCheckinType.MajorCheckIn) && importList.EnableVersioning && importList.EnableMinorVersions)
                                {
                                    log.Debug("Publishing database file version {0}", fvElement.Version);
                                    file.Publish(fvElement.CheckInComment);
                                }

                                // import moderation status even if document isn't checked in
                                if ((itemVersion != null) && Settings.PreserveModerationStatus)
                                {
                                    // ProcessListItemVersion reports whether it changed the item,
                                    // and the item is saved only then. A failed save follows
                                    // HaltOnWarning as with the field values.
                                    if (ProcessListItemVersion(importList, itemVersion, file.Item))
                                    {
                                        log.Debug("Updating moderation status on database file version {0}", file.UIVersionLabel);
                                        try
                                        {
                                            file.Item.Update();
                                        }
                                        catch (SPException ex)
                                        {
                                            string message = String.Format("Failed to update moderation status on the item '{0}' version {1}", targetUrl, fvElement.Version);
                                            if (Settings.HaltOnWarning)
                                            {
                                                throw new BRIRERELImportException(fileElement, message);
                                            }

                                            // Support import with default moderation status
                                            log.Warn(message, ex);
                                        }
                                    }
                                }

                                // create the role assignments for the list item (if not inherited from the source)
                                if (IsIncluded(BRIRERELDeploymentElements.ListItemRoleAssignments))
                                {
                                    // Applied after check-in and moderation, to the item created
                                    // for this file.
                                    if (itemElement.HasRoleAssignments)
                                    {
                                        ImportRoleAssignments(importContext, itemElement, file.Item);
                                    }
                                }

                                // set the last updated metadata
                                log.Debug("Updating system properties on database file version {0}", file.UIVersionLabel);
                                // Runs last for the created version, after the saves above. It
                                // receives the list and item ids, the file-level item element and
                                // the version element.
                                ProvisionFileVersionDetails(importContext, importList.ID, file.Item.ID, itemElement, itemVersion);
                            }
                        }
                        else if (importList != null)
                        {
                            // check out the file if needed to update item
                            if (file.CheckOutType == SPFile.SPCheckOutType.None)
                            {
                                log.Debug("Checking out database file version {0}", file.UIVersionLabel);
                                // Later versions are written through check-out and check-in. A
                                // file that is already checked out, for example after a failed
                                // earlier attempt, is used as it is.
                                file.CheckOut();
                            }

                            // import the web parts of the version
                            if (IsIncluded(BRIRERELDeploymentElements.WebParts))
                            {
                                // Unlike the create path, only per-version web parts are
                                // provisioned here; file-level web parts are not applied to later
                                // versions.
                                if (fvElement.HasWebParts)
                                {
                                    ProvisionFileWebParts(importContext, fvElement, file, wpHash);
                                }
                            }

                            BRIRERELListItemVersionElement itemVersion = fvElement.Item;

                            // Added check for publishing
                            bool isPublishingPage = false;
                            // For a publishing page only the page layout is updated, and no
                            // content stream is saved.
                            if ((int)importList.BaseTemplate == (int)SPListTemplateType.PublishingPages)
                            {
                                if (new SPContentTypeId(itemVersion.ContentTypeId).IsChildOf(BaseContentTypeId))
                                {
                                    log.Debug("Importing publishing page version {0}", fvElement.Version);
                                    UpgradePageLayout(importContext, file, file.Item, fvElement);
                                    isPublishingPage = true;
                                }
                            }

                            if (!isPublishingPage)
                            {
                                try
                                {
                                    // upgrade the file item version
                                    log.Debug("Importing database file version {0}", fvElement.Version);
                                    // The stream is kept in fileContentStream so the finally block
                                    // disposes it if SaveBinary or a later step throws.
                                    fileContentStream = GetContentReference(fvElement);

                                    file.SaveBinary(fileContentStream);
                                    bytesProcessed += fvElement.Length;
                                }
                                catch (SPException ex)
                                {
                                    // Allows three retries. With currentAttempt at 0, 1 or 2 the
                                    // version is repeated; at 3 the exception propagates to the
                                    // outer catch, so a version gets four tries in all.
                                    if (currentAttempt < 3)
                                    {
                                        log.Warn("Error saving the file '{0}' version '{1}' - attempting retry {2}/2", ex, file.ServerRelativeUrl, fvElement.Version, currentAttempt);
                                        currentAttempt++;
                                        fvIndex--;
                                        continue;
                                    }

                                    throw;
                                }

                                // add property metadata to the source file version
                                try
                                {
                                    // Copies the version's property values into the file property
                                    // bag. Any SPException here is ignored, so failing metadata
                                    // does not fail the version.
                                    ProcessPropertyValues(fvElement, file.Properties);
                                    file.Update();
                                }
                                catch (SPException)
                                {
                                    // best effort: if we can't update the properties do nothing
                                }

                                // close the filestream
                                fileContentStream.Dispose();
                                // Clearing the field keeps the finally block from disposing the
                                // same stream again.
                                fileContentStream = null;

                                log.Debug("Imported database file version {0}", fvElement.Version);
                            }

                            // false marks a later version. The item is saved only when field
                            // values changed. A failed save is retried like the upload; after
                            // three retries it is thrown only under HaltOnWarning, otherwise the
                            // version goes on to check-in.
                            if (itemVersion != null && ImportListItemVersion(importContext, file.Item, itemVersion, false, wpHash))
                            {
                                // persist the item update as opposed to final check-in
                                try
                                {
                                    log.Debug("Updating database file item");
                                    file.Item.Update();
                                }
                                catch (SPException ex)
                                {
                                    string message = String.Format("Failed to update field values on the item '{0}' version {1}", targetUrl, fvElement.Version);
    
                                    log.Warn(message, ex);
    
                                    if (currentAttempt < 3)
                                    {
                                        currentAttempt++;
                                        fvIndex--;
                                        continue;
                                    }

                                    if (Settings.HaltOnWarning)
                                    {
                                        throw new BRIRERELImportException(fileElement, message, ex);
                                    }
                                }
                            }

                            try
                            {
                                log.Debug("Checking in database file item as {0}", checkinType);
                                // A failure here steps fvIndex back, so the retry repeats the
                                // whole version from the check-out test onward.
                                file.CheckIn(fvElement.CheckInComment, checkinType);
                            }
                            catch (SPException ex)
                            {
                                if (currentAttempt < 3)
                                {
                                    log.Warn("Error checking-in the file '{0}' version '{1}' - attempting retry {2}/2", ex, file.ServerRelativeUrl, fvElement.Version, currentAttempt);
                                    currentAttempt++;
                                    fvIndex--;
                                    continue;
                                }

                                throw;
                            }

                            // post import the moderation status
                            if ((itemVersion != null) && Settings.PreserveModerationStatus)
                            {
                                // moderation can't be set on a checked out item
                                if (ProcessListItemVersion(importList, itemVersion, file.Item))
                                {
                                    try
                                    {
                                        log.Debug("Updating moderation status on database file version {0}", file.UIVersionLabel);
                                        file.Item.Update();
                                    }
                                    catch (SPException ex)
                                    {
                                        string message = String.Format("Failed to update moderation status on the item '{0}' version {1}", targetUrl, fvElement.Version);
                                        if (Settings.HaltOnWarning)
                                        {
                                            throw new BRIRERELImportException(fileElement, message);
                                        }

                                        // Support import with default moderation status
                                        log.Warn(message, ex);
                                    }
                                }
                            }

                            log.Debug("Updating system properties on database file version {0}", file.UIVersionLabel);
                            // Passes only the version element, whereas the create path also passes
                            // the file-level item element.
                            ProvisionFileListItemVersionDetails(importContext, importList.ID, file.Item.ID, itemVersion);
                        }

                        // Resets the retry budget so each version gets its own three retries.
                        currentAttempt = 0;
                        log.Debug("Successfully imported database file version {0}", fvElement.Version);
                    }

                    #region Finish remediation for in-place record item declarations

                    // Uses the last version element assigned. With PreserveRecordStatus and a
                    // source item marked as a record, the declaration receives that version's item
                    // element; for an auto-declaring library it receives null. Nothing is declared
                    // when the list lacks the _vti_ItemDeclaredRecord field.
                    if (fvElement != null && file.TryGetItem() != null)
                    {
                        BRIRERELListItemVersionElement recordVersionElement = null;
                        if (Settings.PreserveRecordStatus && fileElement.Item.IsRecord)
                        {
                            recordVersionElement = fvElement.Item;
                            needsRecordDeclaration = true;
                        }

                        bool hasDeclaredRecordField = importList.Fields.TryGetField("_vti_ItemDeclaredRecord") != null;
                        if (needsRecordDeclaration && hasDeclaredRecordField)
                        {
                            // The item is reloaded by id through the system context of the folder
                            // before its record state is provisioned.
                            SPList itemList = SystemContextForUrl(folderUrl).List;
                            SPListItem importItem = itemList.GetItemById(file.Item.ID);

                            ProvisionStateItem(recordVersionElement, importItem);
                        }
                    }

                    #endregion

                    // report import status and cleanup
                    SignalFileProgress(bytesProcessed);

                    // ProvisionFileListItem runs once per file, after all versions. Listeners then
                    // receive the file and, when it has one, its item.
                    if (file.TryGetItem() != null)
                    {
                        ProvisionFileListItem(importContext, file.Item);
                    }

                    if (file.TryGetItem() != null)
                    {
                        SignalItemProgress();
                        OnElementImported(fileElement, new BRIRERELImportedElement(null, null, null, null, file, file.Item), targetUrl);
                    }
                    else
                    {
                        OnElementImported(fileElement, new BRIRERELImportedElement(null, null, null, null, file, null), targetUrl);
                    }

                    // remove the file from the recycle bin since it was successfully deployed and recycled
                    if (targetFileId != Guid.Empty)
                    {
                        // Purged only after success, because the restore in the finally block
                        // needs this entry when the import fails.
                        importContext.Web.RecycleBin.Delete(new Guid[] { targetFileId });
                    }

                    log.Debug("Successfully imported database file '{0}'", targetUrl);

                    // mark as successfull upload
                    importFailed = false;

                    // Returning from the try block still runs the finally block. With importFailed
                    // false, it only marks the element processed and releases resources.
                    return;
                }
                catch (SPInvalidPropertyException ex)
                {
                    // Each catch below sets importFailed before throwing, so the finally block
                    // removes the partial file and restores a recycled original. An exception
                    // thrown from inside a catch is not caught by the sibling catches and leaves
                    // the method.
                    importFailed = true;
                    string exceptionMessage = String.Format("Could not import file '{0}'. One or more properties on file version {1} does not match the current data type of the property.", fileElement.ServerUrl, fvElement.Version);
                    throw new BRIRERELImportException(fileElement, exceptionMessage, ex);
                }
                catch (ArgumentException ex)
                {
                    importFailed = true;
                    string exceptionMessage = BuildWarningForFileState(ex, fileElement, fvElement);
                    throw new BRIRERELImportException(fileElement, exceptionMessage, ex);
                }
                catch (UnauthorizedAccessException ex)
                {
                    importFailed = true;
                    // Logs the effective permissions of the context user on the item and on the
                    // list as diagnostics. Each lookup has its own catch, so a logging failure
                    // cannot replace the access exception.
                    if (importContext != null && importContext.Web.CurrentUser != null)
                    {
                        string loginName = importContext.Web.CurrentUser.LoginName;
                        log.Info("Target context siteUser: {0}", loginName);
                        if (file.TryGetItem() != null)
                        {
                            try { log.Info("Target item permissions for context siteUser: {0}", file.Item.GetUserEffectivePermissions(loginName)); }
                            catch (Exception iex) { log.Info("Error logging item permissions for context siteUser", iex); }
                        }
                        if (importList != null)
                        {
                            try { log.Info("Target list permissions for context siteUser: {0}", importList.GetUserEffectivePermissions(loginName)); }
                            catch (Exception lex) { log.Info("Error logging list permissions for context siteUser", lex); }
                        }
                    }
                    else
                    {
                        log.Info("Target context siteUser: NULL");
                    }
                    string exceptionMessage = BuildWarningForFileState(ex, fileElement, fvElement);
                    throw new BRIRERELImportException(fileElement, exceptionMessage, ex);
                }
                catch (IOException ex)
                {
                    importFailed = true;
                    string exceptionMessage = BuildWarningForFileState(ex, fileElement, fvElement);
                    throw new BRIRERELImportException(fileElement, exceptionMessage, ex);
                }
                catch (SPException ex)
                {
                    importFailed = true;
                    string exceptionMessage = BuildWarningForFileState(ex, fileElement, fvElement);
                    throw new BRIRERELImportException(fileElement, exceptionMessage, ex);
                }
                catch (SqlTypeException ex)
                {
                    importFailed = true;
                    string exceptionMessage = BuildWarningForFileState(ex, fileElement, fvElement);
                    throw new BRIRERELImportException(fileElement, exceptionMessage, ex);
                }
                catch (SqlException ex)
                {
                    importFailed = true;
                    string exceptionMessage = BuildWarningForFileState(ex, fileElement, fvElement);
                    throw new BRIRERELImportException(fileElement, exceptionMessage, ex);
                }
                catch (Exception)
                {
                    // Exceptions not matched above are rethrown unchanged, keeping their stack,
                    // after the failure is flagged.
                    importFailed = true;
                    throw;
                }
                finally
                {
                    // Runs on each exit, including the skip return and failures, so the element is
                    // marked processed either way.
                    MarkProcessed(fileElement);

                    // close pending streams
                    if (fileContentStream != null)
                    {
                        fileContentStream.Dispose();
                    }

                    // restore the record declaration events
                    if (recordEventsScope != null)
                    {
                        // Re-enables the item events that were disabled for record handling, also
                        // when the import fails.
                        recordEventsScope.Dispose();
                    }

                    if (importFailed)
                    {
                        // The failed file is deleted before the recycled original is restored, so
                        // the restore does not meet a file at the same URL. A file that existed
                        // before the import is kept.
                        if (file != null && !isUpgrade)
                        {
                            log.Debug("Deleting file '{0}' with import error", targetUrl);

                            // Events are disabled for the delete, so receivers do not react to
                            // removing the partial file.
                            using (new DisabledItemEventsScope())
                            {
                                file.Delete();
                            }
                        }

                        if (targetFileId != Guid.Empty)
                        {
                            try
                            {
                                // restore failed upgrade from the recycle bin
                                log.Debug("Restoring file '{0}' from the Recycle Bin", targetUrl);
                                // A failed restore is only logged, so the import exception is the
                                // one that propagates.
                                importContext.Web.RecycleBin.Restore(new Guid[] { targetFileId });
                            }
                            catch (SPException sex)
                            {
                                log.Warn(sex.Message, sex);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Creates the file from one version element in two attempts. The first passes the
            /// version's properties, author, editor, creation and modification dates and check-in
            /// comment; any SPException from it is swallowed. If no file resulted, a second upload
            /// with SPFileCollectionAddParameters sends only the content and comment, so the item
            /// exists even when the supplemental data is rejected. Each attempt opens its own
            /// stream from GetContentReference and disposes it.
            /// </summary>
            private SPFile UpgradeItem(DeploymentContext importContext, string targetFileName, BRIRERELFileVersionElement fvElement)
            {
                SPFile file = null;
                Stream contentStream = null;
                BRIRERELFileElement fileElement = fvElement.ParentFile;
                try
                {
                    // initialize the filestream and property collection
                    Hashtable fileProperties = ProcessPropertyValues(fvElement, new Hashtable());

                    SPUser uploadAuthor = null;
                    // Package users are resolved only when IncludeUserInfo contains every bit of
                    // FileUsers. Otherwise, or when the lookup yields null, the context user is
                    // used, then the site system account; the editor below is chosen the same way.
                    if ((Settings.IncludeUserInfo & BRIRERELIncludeUserInfo.FileUsers) == BRIRERELIncludeUserInfo.FileUsers)
                    {
                        GetSiteUser(importContext.Web, fileElement.Author, out uploadAuthor);
                    }
                    if (uploadAuthor == null)
                    {
                        uploadAuthor = GetContextUser(importContext);

                        if (uploadAuthor == null)
                        {
                            uploadAuthor = importContext.Site.TryGetSystemAccount();
                        }
                    }

                    SPUser uploadEditor = null;
                    if ((Settings.IncludeUserInfo & BRIRERELIncludeUserInfo.FileUsers) == BRIRERELIncludeUserInfo.FileUsers)
                    {
                        GetSiteUser(importContext.Web, fvElement.Editor, out uploadEditor);
                    }
                    if (uploadEditor == null)
                    {
                        uploadEditor = GetContextUser(importContext);

                        if (uploadEditor == null)
                        {
                            uploadEditor = importContext.Site.TryGetSystemAccount();
                        }
                    }

                    contentStream = GetContentReference(fvElement);

                    // The final true overwrites any file already at the name. The creation date
                    // comes from the file element, and the modification date from the version.
                    file = importContext.Folder.Files.Add(targetFileName, contentStream, fileProperties, uploadAuthor, uploadEditor, fileElement.Created, fvElement.Modified, fvElement.CheckInComment, true);
                }
                catch (SPException)
                {
                    // reattempt without user info which is catch all for invalid supplemental item info
                }
                finally
                {
                    if (contentStream != null)
                    {
                        contentStream.Dispose();
                        contentStream = null;
                    }
                }

                try
                {
                    // file is null only when the first attempt threw SPException. Exceptions from
                    // this second attempt propagate to the caller.
                    if (file == null)
                    {
                        // initialize the filestream after trying with the more restrictive settings first
                        SPFileCollectionAddParameters fileUpload = new SPFileCollectionAddParameters
                        {
                            Overwrite = true,
                            CheckRequiredFields = false,
                            AutoCheckoutOnInvalidData = false,
                            CheckInComment = fvElement.CheckInComment,
                            ThrowOnVirusFound = false
                        };

                        // A fresh stream is needed because the first one was disposed in the
                        // previous finally block.
                        contentStream = GetContentReference(fvElement);

                        // add does not do versions
                        file = importContext.Folder.Files.Add(targetFileName, contentStream, fileUpload);
                        log.Debug("Added database file version {0} without properties", file.UIVersionLabel);
                    }
                }
                finally
                {
                    if (contentStream != null)
                    {
                        contentStream.Dispose();
                        contentStream = null;
                    }
                }

                return file;
            }

            /// <summary>
            /// Uploads a version of an External package with required-field checks enabled and
            /// without properties, users or dates. The stream is disposed by the using block, and
            /// exceptions propagate to the caller.
            /// </summary>
            private SPFile UpgradeExternalItem(DeploymentContext importContext, string targetFileName, BRIRERELFileVersionElement fvElement)
            {
                SPFile file;

                log.Debug("Importing external database file version {0} to '{1}'", fvElement.Version, importContext.Folder.ServerRelativeUrl);

                SPFileCollectionAddParameters externalOptions = new SPFileCollectionAddParameters();
                externalOptions.CheckRequiredFields = true;

			    using (Stream contentStream = GetContentReference(fvElement))
                {
                    file = importContext.Folder.Files.Add(targetFileName, contentStream, externalOptions);
                }

                return file;
            }

            /// <summary>
            /// Creates a publishing page named targetFileName in the context folder, without
            /// uploading the version's stream. The layout name comes from the PublishingPageLayout
            /// field of the version's item, or from the version property of the same name when that
            /// field is missing or empty. An unknown layout raises a warning or, under
            /// HaltOnWarning, an exception. Field values and web parts are applied afterwards by
            /// Upgrade, and the SPFile is fetched again by URL to return it.
            /// </summary>
            private SPFile UpgradeXmlFormItem(DeploymentContext importContext, string targetFileName, BRIRERELFileVersionElement fvElement)
            {
                // file holds the package file element; it is used only for the warning and the
                // exception.
                BRIRERELFileElement file = fvElement.ParentFile;

                PublishingWeb publishingWeb = PublishingWeb.GetPublishingWeb(importContext.Web);
                string pageLayoutValue = null;
                BRIRERELListItemVersionElement itemVersion = fvElement.Item;
                if (itemVersion != null)
                {
                    BRIRERELFieldValueElement pageLayout = itemVersion.Fields["PublishingPageLayout"];
                    if (pageLayout != null)
                    {
                        pageLayoutValue = pageLayout.ValueStr;
                    }
                }

                if (String.IsNullOrEmpty(pageLayoutValue))
                {
                    BRIRERELPropertyElement pageLayout = fvElement.Properties["PublishingPageLayout"];
                    if (pageLayout != null)
                    {
                        pageLayoutValue = pageLayout.ValueStr;
                    }
                }

                PageLayout pageLayoutItem = null;
                if (!String.IsNullOrEmpty(pageLayoutValue))
                {
                    // The stored value is reduced to a layout name by GetNameFromMIP before the
                    // lookup, while the warning shows GetLabelFromMIP of the same value.
                    string requestedLayoutName = GetNameFromMIP(pageLayoutValue);
                    pageLayoutItem = publishingWeb.GetPageLayout(requestedLayoutName);
                    if (pageLayoutItem == null)
                    {
                        string layoutMessage = Resources.FormatString("BRIRERELImport_DefaultPageLayoutWarning_Template", GetLabelFromMIP(pageLayoutValue));
                        if (Settings.HaltOnWarning)
                        {
                            throw new BRIRERELImportException(file, layoutMessage);
                        }
                        
                        log.Warn(layoutMessage);
                        SignalWarning(file, layoutMessage);
                    }
                }

                // With no layout value or an unknown one, pageLayoutItem stays null and is passed
                // that way to AddPublishingPage, which the log records as the default layout.
                if (pageLayoutItem == null)
                {
                    log.Debug(
                        "Importing publishing page version '{0}' with default page layout",
                        fvElement.Version);
                }
                else
                {
                    log.Debug(
                        "Importing publishing page version '{0}' with page layout '{1}'",
                        fvElement.Version,
                        pageLayoutItem.Name);
                }

                publishingWeb.AddPublishingPage(targetFileName, pageLayoutItem, importContext.Folder);
                // The file is looked up by the folder's server-relative URL combined with the
                // name.
                string targetName = AldaTec.Common.Url.Combine(importContext.Folder.ServerRelativeUrl, targetFileName);
                return importContext.Web.GetFile(targetName);
            }

            /// <summary>
            /// Switches an existing publishing page to the layout recorded for the version, and
            /// returns true when it did. The target layout is read as in UpgradeXmlFormItem. Both
            /// current and target values are reduced to names with GetNameFromMIP and compared
            /// ignoring case, so values differing only by path or case leave the page unchanged.
            /// Nothing changes when either value is empty, and a missing target layout gives a
            /// warning or, under HaltOnWarning, an exception.
            /// </summary>
            private bool UpgradePageLayout(DeploymentContext importContext, SPFile file, SPListItem importItem, BRIRERELFileVersionElement fvElement)
            {
                bool itemModified = false;

                // Import the publishing layout
                string currentLayoutName = (string)file.Properties["PublishingPageLayout"];
                string targetLayoutValue = null;
                BRIRERELListItemVersionElement itemVersion = fvElement.Item;
                if (itemVersion != null)
                {
                    BRIRERELFieldValueElement pageLayout = itemVersion.Fields["PublishingPageLayout"];
                    if (pageLayout != null)
                    {
                        targetLayoutValue = pageLayout.ValueStr;
                    }
                }

                if (String.IsNullOrEmpty(targetLayoutValue))
                {
                    BRIRERELPropertyElement pageLayout = fvElement.Properties["PublishingPageLayout"];
                    if (pageLayout != null)
                    {
                        targetLayoutValue = pageLayout.ValueStr;
                    }
                }

                if (!String.IsNullOrEmpty(currentLayoutName) && !String.IsNullOrEmpty(targetLayoutValue))
                {
                    // compare page layout names not paths
                    string currentPageLayout = GetNameFromMIP(currentLayoutName);
                    string targetPageLayout = GetNameFromMIP(targetLayoutValue);
                    if (!currentPageLayout.Equals(targetPageLayout, StringComparison.OrdinalIgnoreCase))
                    {
                        PageLayout pageLayoutItem = PublishingWeb.GetPublishingWeb(importContext.Web)
                            .GetPageLayout(targetPageLayout);
                        if (pageLayoutItem != null)
                        {
                            log.Debug("Updating page layout from '{0}' to '{1}'", currentLayoutName, targetLayoutValue);

                            // The layout is set through the PublishingPage wrapper of the item and
                            // saved with that wrapper's Update.
                            PublishingPage publishingPage = PublishingPage.GetPublishingPage(importItem);
                            publishingPage.Layout = pageLayoutItem;
                            publishingPage.Update();
                            itemModified = true;
                        }
                        else
                        {
                            string layoutMessage = Resources.FormatString("BRIRERELImport_MissingPageLayoutWarning_Template", GetLabelFromMIP(targetLayoutValue));
                            if (Settings.HaltOnWarning)
                            {
                                throw new BRIRERELImportException(fvElement, layoutMessage);
                            }
                            
                            log.Warn(layoutMessage);
                            SignalWarning(fvElement, layoutMessage);
                        }
                    }
                }

                return itemModified;
            }

			#endregion
        }
    }
}
