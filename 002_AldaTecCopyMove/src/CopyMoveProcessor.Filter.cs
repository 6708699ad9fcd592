/*
 * Prepares a copy or move request for export and import. It resolves the source and target sites,
 * folders, lists and users from the request's patterns, checks that both users may open their
 * webs, and builds export and import settings whose URL mappings send source paths to the target.
 * A Preprocessor built from the two contexts runs its checks; then each chosen item, or each item
 * expanded from a wildcard pattern, is validated and added as an export object. Each failure is
 * recorded in Errors with a numeric code and makes Prepare return null. The finally block copies
 * the preprocessor's findings and counts into Result and disposes the opened sites and webs. The
 * GetRenamingUrlMappings overloads supply extra mappings that prefix the CopyOf text to names
 * already taken in the target.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using AldaTec.Common;
using AldaTec.ComponentModel;
using AldaTec.Diagnostics;
using AldaTec.Platform;
using AldaTec.Platform.Configuration;
using AldaTec.Platform.Deployment;
using AldaTec.Platform.Deployment.Model;
using AldaTec.Platform.Extensions;

namespace AldaTec.CopyMove
{
    public sealed partial class CopyMoveProcessor
    {
        #region Filter

        private partial class Filter : OperationBase
        {
            #region Prepare

            /// <summary>
            /// Returns null after recording an error, after a failed preprocessor check, or
            /// whenever Errors or Result is not empty at the end. Otherwise it returns frozen
            /// export and import settings together with the source list's base type and template.
            /// </summary>
            private PreparedOperation Prepare(CopyMoveRequest request)
            {
                // All of these are declared before the try so that the catch handlers and the
                // finally block can see how far setup got. The IOException handler picks its
                // message from which of them are still null.
                Preprocessor preprocessor = null;
                BRIRERELExportSettings exportSettings = null;
                BRIRERELImportSettings importSettings = null;
                // These defaults are replaced from the source list further down, before any point
                // where a PreparedOperation can be built.
                SPListTemplateType targetBaseTemplate = SPListTemplateType.InvalidType;
                SPBaseType targetBaseType = SPBaseType.Unused;
                SPSite sourceSite = null;
                SPSite targetSite = null;
                SPWeb sourceRootWeb = null;
                SPWeb targetRootWeb = null;
                SPListItem sourceRootItem = null;
                SPFolder sourceRootFolder = null;
                SPFolder targetRootFolder = null;
                SPSite userRunCommandSite = null;
                SPWeb userRunCommandWeb = null;
                try
                {
                    // Holds the items to export. It stays empty when the source pattern names a
                    // folder and request.Items is filled; the request.Items block further down
                    // then fills it.
                    var items = new CopyMoveItemCollection();

                    // validate source pattern
                    BRIRERELUrl brirerelUrl1 = new BRIRERELUrl(request.SourcePattern);

                    S.Debug("Opening source site '{0}'", brirerelUrl1);

                    sourceSite = GetSite(request.SourcePattern);
                    sourceRootWeb = sourceSite.OpenWeb();

                    S.Debug("Opened source site '{0}'", sourceRootWeb.Url);

                    // Starts as the canonical path of the source pattern and is treated as a
                    // folder path from here on. When the pattern resolves to an item, it is
                    // replaced by that item's FileDirRef.
                    string sourceRootWebSuffix = brirerelUrl1.CanonicalPath;

                    #region Query

                    // The query string is kept on the item suffix so the item lookup sees the same
                    // address the caller gave.
                    string sourceRootItemSuffix = sourceRootWebSuffix;
                    if (!String.IsNullOrEmpty(brirerelUrl1.Query))
                        sourceRootItemSuffix += brirerelUrl1.Query;

                    #endregion

                    string filePath = null;

                    S.Debug("Opening source item '{0}'", sourceRootItemSuffix);

                    // A null result leaves the source pattern treated only as a folder path.
                    sourceRootItem = sourceRootWeb.TryGetListItem(sourceRootItemSuffix);

                    if (sourceRootItem != null)
                    {
                        #region FileSystemObjectType == SPFileSystemObjectType.Folder && request.Items.Count > 0

                        // A folder named together with explicit request.Items is the container of
                        // those items rather than an item to copy. It is dropped here so that the
                        // items themselves are gathered later.
                        if (sourceRootItem.FileSystemObjectType == SPFileSystemObjectType.Folder &&
                            request.Items != null && request.Items.Count > 0)
                        {
                            sourceRootItem = null;
                        }

                        #endregion

                        #region else

                        else
                        {
                            // The item's full server-relative path is kept so that it can be
                            // mapped to an explicit target file name when the target path turns
                            // out not to be a folder.
                            filePath = (string)sourceRootItem["FileRef"];

                            // The item is added by ID with no URL. Every later source-folder step
                            // then works on the item's parent directory.
                            items.Add(new CopyMoveItem(CopyMoveItemKind.ListItem, sourceRootItem.ID, null));

                            sourceRootWebSuffix = (string)sourceRootItem["FileDirRef"];

                            S.Debug("Opened source item '{0}'", sourceRootItem["FileRef"]);
                        }

                        #endregion
                    }

                    if (sourceRootItem == null)
                        S.Debug("Source item not specified");

                    S.Debug("Opening source folder '{0}'", (sourceRootWebSuffix));

                    // GetFolder does not fail for a missing path, so the Exists check below
                    // decides whether the source folder is usable. A missing folder is reported
                    // with code 203.
                    sourceRootFolder = sourceRootWeb.GetFolder(sourceRootWebSuffix);

                    #region !sourceFolder.Exists

                    if (!sourceRootFolder.Exists)
                    {
                        string error = TextResolver.Format("Error_FolderNotFound_Template", Result, (request.SourcePattern));
                        Errors.Add(203, error);
                        return null;
                    }

                    #endregion

                    S.Debug("Opened source folder '{0}'", sourceRootFolder.ServerRelativeUrl);

                    // The list is found through the folder's ParentListId. A folder that belongs
                    // to no list ends with code 202 below.
                    Guid sourceListId = sourceRootFolder.ParentListId;

                    S.Debug("Opening source list '{0}'", sourceListId);

                    SPList sourceList = sourceRootWeb.Lists.TryGetList(sourceListId, true);

                    #region sourceList == null

                    if (sourceList == null)
                    {
                        string error = TextResolver.Format("Error_ListNotFound_Template", Result, (request.SourcePattern));
                        Errors.Add(202, error);
                        return null;
                    }

                    #endregion

                    S.Debug("Opened source list '{0}'", sourceList.RootFolder.ServerRelativeUrl);

                    // The target's base type and template are copied from the source list and
                    // passed on in the PreparedOperation.
                    targetBaseType = sourceList.BaseType;
                    targetBaseTemplate = sourceList.BaseTemplate;

                    // validate target pattern
                    BRIRERELUrl brirerelUrl2 = new BRIRERELUrl(request.TargetPattern);

                    S.Debug("Opening target site '{0}'", brirerelUrl2);

                    targetSite = GetSite(request.TargetPattern);
                    targetRootWeb = targetSite.OpenWeb();
                    string targetRootWebUrl = targetRootWeb.Url;

                    S.Debug("Opened target site '{0}'", targetRootWebUrl);

                    string targetRootWebSuffix = brirerelUrl2.CanonicalPath;

                    string targetRootWebFileName = null;

                    S.Debug("Opening target folder '{0}'", targetRootWebSuffix);

                    // Opened the same way as the source folder, so existence is decided by the
                    // checks that follow.
                    targetRootFolder = targetRootWeb.GetFolder(targetRootWebSuffix);

                    #region !targetFolder.Exists && sourceRootItem != null

                    // When the target path is not an existing folder but a single source item was
                    // chosen, the path's last part is kept as the new file name and its parent
                    // path becomes the target folder.
                    if (!targetRootFolder.Exists && sourceRootItem != null)
                    {
                        targetRootWebFileName = targetRootWebSuffix;
                        targetRootWebSuffix = brirerelUrl2.ParentCanonicalPath;
                        targetRootFolder = targetRootWeb.GetFolder(targetRootWebSuffix);
                    }

                    #endregion

                    #region targetFolder.Exists && sourceRootItem != null && sourceRootItem.FileSystemObjectType != SPFileSystemObjectType.Folder

                    else if (sourceRootItem != null && sourceRootItem.FileSystemObjectType != SPFileSystemObjectType.Folder &&
                        targetRootFolder.UniqueId == sourceRootFolder.UniqueId)
                    {
                        string error = TextResolver.Format("Error_TargetFilenameNotSpecified_Template", Result, (request.TargetPattern));
                        Errors.Add(200, error);
                        return null;
                    }

                    #endregion

                    #region !targetFolder.Exists

                    // This check also covers the fallback above: if the parent path is missing
                    // too, the error names that parent path.
                    if (!targetRootFolder.Exists)
                    {
                        string error = TextResolver.Format("Error_FolderNotFound_Template", Result, (targetRootWebSuffix));
                        Errors.Add(203, error);
                        return null;
                    }

                    #endregion

                    S.Debug("Opened target folder '{0}'", targetRootFolder.ServerRelativeUrl);

                    S.Debug("Opening target list '{0}'", targetRootFolder.ParentListId);

                    SPList targetList = targetRootWeb.Lists.TryGetList(targetRootFolder.ParentListId, true);

                    #region targetList == null

                    if (targetList == null)
                    {
                        string error = TextResolver.Format("Error_ListNotFound_Template", Result, (targetRootFolder.ServerRelativeUrl));
                        Errors.Add(202, error);
                        return null;
                    }

                    #endregion

                    S.Debug("Opened target list '{0}'", targetList.RootFolder.ServerRelativeUrl);

                    // The user must hold Open on the source web. When GetUser finds no user, the
                    // message falls back to Result.LoginName.
                    SPUser sourceUser = GetUser(sourceRootWeb);

                    #region sourceUser == null || !sourceRootWeb.DoesUserHavePermissions(sourceUser.LoginName, SPBasePermissions.Open)

                    if (sourceUser == null || !sourceRootWeb.DoesUserHavePermissions(sourceUser.LoginName, SPBasePermissions.Open))
                    {
                        string loginName = sourceUser == null ? Result.LoginName : sourceUser.LoginName;
                        string error = TextResolver.Format("Error_AccessDenied_OpenSite_Template", Result, loginName, sourceRootWeb.Url);
                        Errors.Add(210, error);
                        return null;
                    }

                    #endregion

                    S.Debug("Source user is '{0}', SiteAdmin={1}", sourceUser.LoginName, sourceUser.IsSiteAdmin);

                    SPUser targetUser = GetUser(targetRootWeb);

                    #region targetUser == null || !targetRootWeb.DoesUserHavePermissions(targetUser.LoginName, SPBasePermissions.Open)

                    // The same Open check is repeated on the target web, with the same fallback
                    // for the name in the message.
                    if (targetUser == null || !targetRootWeb.DoesUserHavePermissions(targetUser.LoginName, SPBasePermissions.Open))
                    {
                        string loginName = targetUser == null ? Result.LoginName : targetUser.LoginName;
                        string error = TextResolver.Format("Error_AccessDenied_OpenSite_Template", Result, loginName, targetRootWeb.Url);
                        Errors.Add(210, error);
                        return null;
                    }

                    #endregion

                    S.Debug("Target user is '{0}', SiteAdmin={1}", targetUser.LoginName, targetUser.IsSiteAdmin);

                    exportSettings = GetDefaultExportSettings(sourceRootWeb, sourceUser);
                    // The import settings are built with the export settings' FileLocation.
                    importSettings = GetDefaultImportSettings(targetRootWeb, targetList, targetUser, exportSettings.FileLocation);

                    // A move preserves document IDs, moderation status and record status; a copy
                    // sets all three to false.
                    if (request.Operation == CopyMoveOperation.Move)
                    {
                        importSettings.PreserveDocumentIds = true;
                        importSettings.PreserveModerationStatus = true;
                        importSettings.PreserveRecordStatus = true;
                    }
                    else
                    {
                        importSettings.PreserveDocumentIds = false;
                        importSettings.PreserveModerationStatus = false;
                        importSettings.PreserveRecordStatus = false;
                    }

                    BRIRERELContext sourceContext = new BRIRERELContext(
                        null,
                        null,
                        sourceSite,
                        sourceRootWeb,
                        sourceList,
                        sourceRootFolder,
                        sourceUser);

                    BRIRERELContext targetContext = new BRIRERELContext(
                        null,
                        null,
                        targetSite,
                        targetRootWeb,
                        targetList,
                        targetRootFolder,
                        targetUser);

                    // True for site administrators and for the system account; passed to
                    // CreateProcess.
                    bool elevateUserRunCommand = sourceUser.IsSiteAdmin || sourceUser.UserToken.IsSystemAccount;

                    CopyMoveProcess process = CreateProcess(request, elevateUserRunCommand);
                    process.SourceFolderUrl = sourceRootFolder.ServerRelativeUrl;

                    // An explicit target file name gets its own exact mapping from the source
                    // file's path.
                    if (filePath != null && targetRootWebFileName != null)
                    {
                        importSettings.UrlMappings.Add(
                            filePath,
                            targetRootWebFileName);
                    }

                    // Four wide mappings follow, from the root folder up to the site collection.
                    // Each maps everything under a source path, through the "**" suffix, to the
                    // matching target path. They are copied to the process before any per-item or
                    // rename mappings are added, and they are sorted by priority only just before
                    // the settings are frozen.
                    string sourceRootSuffixPattern = Url.Combine(sourceRootFolder.ServerRelativeUrl, "**");
                    string targetRootSuffixPattern = Url.Combine(targetRootFolder.ServerRelativeUrl, "**");
                    importSettings.UrlMappings.Add(
                        sourceRootSuffixPattern,
                        targetRootSuffixPattern);

                    string sourceListSuffixPattern = Url.Combine(sourceList.RootFolder.ServerRelativeUrl, "**");
                    string targetListSuffixPattern = Url.Combine(targetList.RootFolder.ServerRelativeUrl, "**");
                    importSettings.UrlMappings.Add(
                        sourceListSuffixPattern,
                        targetListSuffixPattern);

                    string sourceRootWebSuffixPattern = Url.Combine(sourceRootWeb.ServerRelativeUrl, "**");
                    string targetRootWebSuffixPattern = Url.Combine(targetRootWeb.ServerRelativeUrl, "**");
                    importSettings.UrlMappings.Add(
                        sourceRootWebSuffixPattern,
                        targetRootWebSuffixPattern);

                    string sourceRootSiteSuffixPattern = Url.Combine(sourceSite.ServerRelativeUrl, "**");
                    string targetRootSiteSuffixPattern = Url.Combine(targetSite.ServerRelativeUrl, "**");
                    importSettings.UrlMappings.Add(
                        sourceRootSiteSuffixPattern,
                        targetRootSiteSuffixPattern);

                    process.UrlMappings.AddRange(importSettings.UrlMappings);

                    // The preprocessor gets the process and both contexts, and Preprocess runs
                    // before every check below. A failing check ends Prepare with null without
                    // adding an error here; messages reach Errors only through the preprocessor's
                    // ElementCollection in the finally block.
                    preprocessor = new Preprocessor(process, sourceContext, targetContext);

                    preprocessor.Preprocess();

                    #region !preprocessor.IsSupported()

                    if (!preprocessor.IsSupported())
                        return null;

                    #endregion

                    #region !preprocessor.ValidateThrottleLimits() || preprocessor.ValidateQuota() != CopyMoveOutcome.Success

                    if (!preprocessor.ValidateThrottleLimits() || preprocessor.ValidateQuota() != CopyMoveOutcome.Success)
                        return null;

                    #endregion

                    #region !preprocessor.ValidateRecycleBin()

                    if (!preprocessor.ValidateRecycleBin())
                        return null;

                    #endregion

                    #region preprocessor.ValidateTargetFolder(targetFolder) != CopyMoveOutcome.Success

                    if (preprocessor.ValidateTargetFolder(targetRootFolder) != CopyMoveOutcome.Success)
                        return null;

                    #endregion

                    #region items.Count == 0

                    // request.Items is used only when no single source item was chosen. Entries
                    // whose Url contains '*' are expanded by GetItemsFromPattern through a site
                    // opened with the source user's token, in a context without a user, so the
                    // lookup runs as that user. Every other entry is added as given.
                    if (items.Count == 0)
                    {
                        foreach (CopyMoveItem item in request.Items)
                        {
                            if (!String.IsNullOrEmpty(item.Url) && item.Url.Contains("*"))
                            {
                                userRunCommandSite = new SPSite(sourceSite.Url, sourceUser.UserToken);
                                userRunCommandWeb = userRunCommandSite.OpenWeb(sourceRootWeb.ServerRelativeUrl);

                                SPList tmpUserRunCommandSPList = userRunCommandWeb.Lists.GetList(sourceList.ID, false);
                                SPFolder tmpUserRunCommandSPFolder = userRunCommandWeb.GetFolder(sourceRootFolder.ServerRelativeUrl);

                                var userRunCommandContext = new BRIRERELContext(
                                    null,
                                    null,
                                    userRunCommandSite,
                                    userRunCommandWeb,
                                    tmpUserRunCommandSPList,
                                    tmpUserRunCommandSPFolder,
                                    null);

                                items.AddRange(
                                    GetItemsFromPattern(
                                        userRunCommandContext,
                                        item.Url,
                                        request.RecurseFolders));
                            }
                            else
                            {
                                items.Add(item);

                            }
                        }
                    }

                    #endregion

                    // Each item is validated on its own. An ArgumentException or IOException
                    // counts as a failure and the loop goes on, while a Failure outcome from
                    // ValidateExportObject stops the loop at once.
                    int totalItemCount = items.Count;
                    int loadedItemCount = 0;
                    int totalFailedCount = 0;
                    foreach (CopyMoveItem item in items)
                    {
                        // Cleared first so that an item whose lookup throws leaves no earlier item
                        // in the variable.
                        sourceRootItem = null;

                        try
                        {
                            sourceRootItem = item.GetItem(sourceContext);
                            item.GetFolder(sourceRootItem);

                            #region request.FileExistsAction == CopyMoveFileExistsAction.Rename

                            // Under Rename, names already taken in the target get CopyOf mappings.
                            // They are inserted into both the import settings and the
                            // preprocessor's element settings, so both resolve the same target
                            // URLs.
                            if (request.FileExistsAction == CopyMoveFileExistsAction.Rename)
                            {
                                BRIRERELUrlMapping[] brirerelUrlMappings = GetRenamingUrlMappings(importSettings.UrlMappings, sourceRootItem, targetRootWeb);

                                if (brirerelUrlMappings != null && brirerelUrlMappings.Length > 0)
                                {
                                    foreach (var s in brirerelUrlMappings)
                                    {
                                        S.Debug("Configuring rename of item '{0}' to '{1}'", s.SourceUrlPattern, s.TargetUrlPattern);
                                        importSettings.UrlMappings.Insert(s);
                                        preprocessor.ElementSettings.UrlMappings.Insert(s);
                                    }
                                }
                            }

                            #endregion

                            BRIRERELExportObject exportObject = CreateExportObject(sourceList, sourceRootItem);

                            #region item.FromWildcard

                            // Wildcard results always take the source folder path as their export
                            // root.
                            if (item.FromWildcard)
                                exportObject.RootFolderUrl = sourceRootWebSuffix;
                            
                            #endregion

                            #region exportObject.RootFolderUrl.Length < sourceFolder.ServerRelativeUrl.Length

                            // So does any item whose export root lies above the chosen source
                            // folder, which is detected by a shorter URL. This keeps paths
                            // relative to the folder the request named.
                            if (exportObject.RootFolderUrl.Length < sourceRootFolder.ServerRelativeUrl.Length)
                                exportObject.RootFolderUrl = sourceRootWebSuffix;

                            #endregion

                            sourceRootSuffixPattern = Url.Combine(exportObject.RootFolderUrl, "**");

                            // The per-item root mapping to the target folder goes to the
                            // preprocessor only when Add on the import settings returns true, so
                            // both collections receive it the same number of times.
                            if (importSettings.UrlMappings.Add(sourceRootSuffixPattern, targetRootSuffixPattern))
                                preprocessor.ElementSettings.UrlMappings.Add(sourceRootSuffixPattern, targetRootSuffixPattern);

                            // The second argument is true for items named directly and false for
                            // items found through a wildcard.
                            CopyMoveOutcome code = preprocessor.ValidateExportObject(sourceRootItem, !item.FromWildcard);

                            #region code == CopyMoveOutcome.Success

                            // Only a Success outcome adds the export object; any outcome other
                            // than Success or Failure skips the item without stopping the loop.
                            if (code == CopyMoveOutcome.Success)
                                exportSettings.ExportObjects.Add(exportObject);

                            #endregion

                            #region code == CopyMoveOutcome.Failure

                            else if (code == CopyMoveOutcome.Failure)
                                break;

                            #endregion
                        }
                        catch (ArgumentException argumentException)
                        {
                            totalFailedCount++;
                        }
                        catch (IOException ioException)
                        {
                            totalFailedCount++;
                        }
                        loadedItemCount++;
                        // Progress for this phase runs from 0 to 10. For example, after 3 of 4
                        // items, 10 * 0.75 = 7.5, which is passed on as 7.
                        var seed = 10 * (loadedItemCount / (double)totalItemCount);
                        ReportProgress(null, -1, (int)seed);
                    }

                    preprocessor.Dispose();

                    #region totalFailedCount == 1 && items.Count == 1

                    // The message depends on the counts: one failure among one item, one among
                    // several, or several failures. The empty-result check is made only when no
                    // item failed.
                    if (totalFailedCount == 1 && items.Count == 1)
                    {
                        string error = TextResolver.Format("Error_SelectedItemNotFound", Result);
                        Errors.Add(204, error);
                    }

                    #endregion

                    #region totalFailedCount == 1 && items.Count > 1

                    else if (totalFailedCount == 1 && items.Count > 1)
                    {
                        string error = TextResolver.Format("Error_ASelectedItemNotFound", Result);
                        Errors.Add(204, error);
                    }

                    #endregion

                    #region totalFailedCount > 1

                    else if (totalFailedCount > 1)
                    {
                        string error = TextResolver.Format("Error_SelectedItemsNotFound_Template", Result, totalFailedCount);
                        Errors.Add(204, error);
                    }

                    #endregion

                    #region !preprocessor.FileValidationSucceeded && !preprocessor.RecycleBinValidationSucceeded && exportSettings.ExportObjects.Count == 0

                    else if (!preprocessor.FileValidationSucceeded && !preprocessor.RecycleBinValidationSucceeded && exportSettings.ExportObjects.Count == 0)
                    {
                        string error = TextResolver.Format("Error_NoItems", Result);
                        Errors.Add(252, error);
                    }

                    #endregion

                    #region request.IncludeAttachments && targetList.EnableAttachments

                    // Attachments are included only when the request asks for them and the target
                    // list allows them. They are overwritten only under the Overwrite action.
                    if (request.IncludeAttachments && targetList.EnableAttachments)
                    {
                        importSettings.IncludeElements |= BRIRERELDeploymentElements.Attachments;

                        #region request.FileExistsAction == CopyMoveFileExistsAction.Overwrite

                        if (request.FileExistsAction == CopyMoveFileExistsAction.Overwrite)
                        {
                            importSettings.OverwriteElements |= BRIRERELDeploymentElements.Attachments;
                        }

                        #endregion
                    }

                    #endregion
                }
                catch (IOException ioException)
                {
                    // The first object still null, in setup order, tells which site or folder
                    // could not be opened: source web, source folder, target web, then target
                    // folder. If all were opened, the exception is rethrown.
                    if (sourceRootWeb == null)
                    {
                        string error = TextResolver.Format("Error_SiteNotFound_Template", Result, (request.SourcePattern));
                        Errors.Add(201, error);
                    }
                    else if (sourceRootFolder == null)
                    {
                        string error = TextResolver.Format("Error_FolderNotFound_Template", Result, (request.SourcePattern));
                        Errors.Add(203, error);
                    }
                    else if (targetRootWeb == null)
                    {
                        string error = TextResolver.Format("Error_SiteNotFound_Template", Result, (request.TargetPattern));
                        Errors.Add(201, error);
                    }
                    else if (targetRootFolder == null)
                    {
                        string error = TextResolver.Format("Error_FolderNotFound_Template", Result, (request.TargetPattern));
                        Errors.Add(203, error);
                    }
                    else
                    {
                        throw;
                    }
                }
                catch (System.Data.SqlClient.SqlException sqlException)
                {
                    // Every SQL error is recorded as 208. If the target folder was never reached,
                    // the message becomes the access-denied text and is passed to S.Error; the
                    // exception details are appended when ReportDetailedErrors is set.
                    String errorMessage = "SQL Error";
                    if (targetRootFolder == null)
                    {
                        errorMessage = TextResolver.Format("Error_AccessDenied_TargetWebApplication", Result);
                        S.Error(errorMessage, sqlException);

                        if (Result.ReportDetailedErrors)
                            errorMessage += " " + sqlException;
                    }
                    Errors.Add(208, errorMessage);
                }
                finally
                {
                    // Runs on every exit, including the early null returns. Preprocessor errors go
                    // to Errors, and miscellaneous findings go to Result only when
                    // IncludeMiscellaneous is set. The validated folder, file and item counts and
                    // the byte size are copied to Result.
                    if (preprocessor != null)
                    {
                        if (preprocessor.IsModified)
                        {
                            preprocessor.Dispose();
                        }

                        if (preprocessor.ElementCollection != null)
                        {
                            Errors.AddRange(preprocessor.ElementCollection);
                        }

                        if (preprocessor.MiscellaneousCollection != null && request.IncludeMiscellaneous)
                        {
                            Result.AddRange(preprocessor.MiscellaneousCollection);
                        }
                        Result.TotalFolderCount = preprocessor.ValidatedFolderCount;
                        Result.TotalFileCount = preprocessor.ValidatedFileCount;
                        Result.TotalItemCount = preprocessor.ValidatedItemCount;
                        Result.TotalByteCount = preprocessor.ValidatedFilesSize;
                    }

                    // The user-token web and site are disposed first, then each web before the
                    // sites.
                    if (userRunCommandWeb != null) userRunCommandWeb.Dispose();
                    if (userRunCommandSite != null) userRunCommandSite.Dispose();

                    if (sourceRootWeb != null) sourceRootWeb.Dispose();
                    if (targetRootWeb != null) targetRootWeb.Dispose();
                    if (sourceSite != null) sourceSite.Dispose();
                    if (targetSite != null) targetSite.Dispose();
                }

                #region Errors.Count == 0 && Result.Count == 0

                // Any entry in Errors or Result makes Prepare return null, so miscellaneous
                // findings added in the finally block also stop the operation. Otherwise the
                // mappings are sorted by priority and both settings are frozen before they are
                // handed out.
                if (Errors.Count == 0 && Result.Count == 0)
                {
                    importSettings.UrlMappings.SortByPriority();

                    exportSettings.Freeze();
                    importSettings.Freeze();

                    return new PreparedOperation(targetBaseType, targetBaseTemplate, exportSettings, importSettings, preprocessor.ElementSettings);
                }

                #endregion

                return null;
            }

            #endregion

            /// <summary>
            /// Chooses the folder or file overload by item type. It returns null for a non-folder
            /// item without a file, which the caller treats like an empty array.
            /// </summary>
            private BRIRERELUrlMapping[] GetRenamingUrlMappings(BRIRERELUrlMappingCollection targetUrlMappings, SPListItem sourceListItem, SPWeb targetWeb)
            {
                if (sourceListItem.FileSystemObjectType == SPFileSystemObjectType.Folder)
                    return GetRenamingUrlMappings(targetUrlMappings, sourceListItem.Folder, targetWeb);

                SPFile sourceFile = sourceListItem.File;
                if (sourceFile != null)
                    return GetRenamingUrlMappings(targetUrlMappings, sourceFile, targetWeb);

                return null;
            }

            /// <summary>
            /// Starts from the target URL that the current mappings give for the folder. While a
            /// folder exists there, the CopyOf text is put before the last part of the URL. For
            /// example, if that text is "Copy of", then /t/Docs/A becomes /t/Docs/Copy of A, and
            /// then /t/Docs/Copy of Copy of A. Clearing the list each round keeps only the mappings
            /// for the final free name: one for the folder and one for everything below it. If the
            /// first target is free, the array is empty.
            /// </summary>
            private BRIRERELUrlMapping[] GetRenamingUrlMappings(BRIRERELUrlMappingCollection targetUrlMappings, SPFolder sourceFolder, SPWeb targetWeb)
            {
                var brirerelUrlMappings = new List<BRIRERELUrlMapping>();
                string sourceItemUrl = sourceFolder.ServerRelativeUrl;
                string targetItemUrl = targetUrlMappings.GetTargetUrl(sourceItemUrl);
                var copyItemString = TextResolver.Format("CopyOf", Result);

                while (targetWeb.GetFolder(targetItemUrl).Exists)
                {
                    int lastIndexOf = targetItemUrl.LastIndexOf('/');
                    string fileDir = targetItemUrl.Substring(0, lastIndexOf);
                    string filName = targetItemUrl.Substring(lastIndexOf + 1);
                    targetItemUrl = String.Format("{0}/{1} {2}", fileDir, copyItemString, filName);
                    brirerelUrlMappings.Clear();
                    brirerelUrlMappings.Add(new BRIRERELUrlMapping(sourceItemUrl, targetItemUrl));
                    brirerelUrlMappings.Add(new BRIRERELUrlMapping(sourceItemUrl + "/**", targetItemUrl + "/**"));

                }
                return brirerelUrlMappings.ToArray();
            }

            /// <summary>
            /// Same search for a file, checked with GetFile. Only one mapping is produced, because
            /// nothing lies below a file. For example, /t/Docs/a.txt becomes /t/Docs/Copy of a.txt
            /// when that text is "Copy of".
            /// </summary>
            private BRIRERELUrlMapping[] GetRenamingUrlMappings(BRIRERELUrlMappingCollection targetUrlMappings, SPFile sourceFile, SPWeb targetWeb)
            {
                var brirerelUrlMappings = new List<BRIRERELUrlMapping>();
                string sourceItemUrl = sourceFile.ServerRelativeUrl;
                var targetItemUrl = targetUrlMappings.GetTargetUrl(sourceItemUrl);
                var copyItemString = TextResolver.Format("CopyOf", Result);

                while (targetWeb.GetFile(targetItemUrl).Exists)
                {
                    int lastIndexOf = targetItemUrl.LastIndexOf('/');
                    string fileDir = targetItemUrl.Substring(0, lastIndexOf);
                    string filName = targetItemUrl.Substring(lastIndexOf + 1);
                    targetItemUrl = String.Format("{0}/{1} {2}", fileDir, copyItemString, filName);
                    brirerelUrlMappings.Clear();
                    brirerelUrlMappings.Add(new BRIRERELUrlMapping(sourceItemUrl, targetItemUrl));

                }
                return brirerelUrlMappings.ToArray();
            }
        }

        #endregion
    }
}
