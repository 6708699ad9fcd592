/*
 * Validates a copy or move request in SharePoint before it runs, and collects localized HTML error
 * and warning messages plus totals of files, folders and bytes. Callers enter through
 * CheckItemPermissions for each selected item. ValidateItem then dispatches to ValidateFile or
 * ValidateFolder, and ValidateFolder pages through a folder's children and calls ValidateItem
 * again for each one. While this runs, the shared fields fill up: counters, the list of target
 * files to be overwritten, the workflow item ids and the lazily built caches.
 * BuildOverwriteWarnings reads those fields, so it is only meaningful after the items have been
 * validated. Callers read the results through GetErrorMessages, GetWarningMessages and the count
 * properties.
 */
namespace CopyMoveValidation
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Text;
    using CopyMoveRequests;
    using Microsoft.SharePoint;
    using AldaTec.Common;
    using AldaTec.Collections.Generic;
    using AldaTec.Diagnostics;
    using AldaTec.Text;
    using AldaTec.CopyMove;
    using AldaTec.CopyMove.Configuration;
    using AldaTec.Platform;

    internal sealed partial class CopyMoveValidator : IDisposable
    {
        /// <summary>
        /// One logger is shared by every instance and is assigned in the static constructor. It is
        /// written to only when debug logging is enabled, to report the target URL of each file and
        /// folder.
        /// </summary>
        private static readonly ILog Log;
        private readonly SPWeb sourceWeb;
        private readonly SPWeb targetWeb;
        private readonly SPList sourceList;
        private readonly SPFolder sourceFolder;
        private readonly SPList targetList;
        /// <summary>
        /// Used to resolve the request's TargetUrl into a BRIRERELUrl when building absolute links
        /// and when checking for a move onto itself.
        /// </summary>
        private readonly SPContext context;
        private readonly SPUser user;
        /// <summary>
        /// The request's OperationType, TargetUrl and IncludeVersions decide which checks run:
        /// workflow and delete checks apply only to Move, and version sizes are counted only when
        /// versions are included.
        /// </summary>
        private readonly CopyMoveRequest request;
        /// <summary>
        /// Errors are added as plain strings. Warnings can also hold keyed groups, such as
        /// "MissingContentTypes" and "ActiveWorkflows", that collect several items under one
        /// header.
        /// </summary>
        private readonly MessageList errors;
        private readonly MessageList warnings;
        private readonly ValidationSettings settings;
        /// <summary>
        /// Filled by ValidateTargetFile when an existing, not checked-out target file can be
        /// deleted by the user, and read by BuildOverwriteWarnings to list those files as links.
        /// </summary>
        private readonly List<SPFile> overwrittenFiles;
        private readonly List<SPFolder> overwrittenFolders;
        private readonly CultureInfo culture;
        /// <summary>
        /// Ids of the source list's WorkflowStatus fields. This stays null until the first item of
        /// a Move request reaches the workflow check, and it is then built once and reused.
        /// </summary>
        private GuidList workflowStatusFieldIds;
        /// <summary>
        /// Stays null until the first item with a matching workflow status is recorded.
        /// GetActiveWorkflowItemIds hides the null by returning an empty array.
        /// </summary>
        private GuidList activeWorkflowItemIds;
        /// <summary>
        /// Lowercased target content type names used as a set, with empty strings as values.
        /// ValidateItem also adds each missing name, so that content type is reported only once.
        /// </summary>
        private Hashtable targetContentTypeNames;
        /// <summary>
        /// View and delete bits that the current folder scope passes on to items without unique
        /// role assignments. The UseRemoteAPIs value set in the constructor means the mask has not
        /// been computed yet.
        /// </summary>
        private SPBasePermissions permissions;
        /// <summary>
        /// Running byte total across every validated file, including version sizes when versions
        /// are requested. It is compared against MaxFilesSize after each file is added.
        /// </summary>
        private long totalSize;
        private int fileCount;
        private int folderCount;
        /// <summary>
        /// Counts only plain list items, that is items that are neither a folder nor a file, and
        /// only those that have at least one attachment when the source list allows attachments.
        /// </summary>
        private int itemsWithAttachmentsCount;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal CopyMoveValidator(
            CopyMoveRequest request,
            SPWeb sourceWeb,
            SPList sourceList,
            SPFolder sourceFolder,
            SPWeb targetWeb,
            SPList targetList,
            SPContext context,
            SPUser user,
            CultureInfo culture)
        {
            // The constructor only stores its arguments and creates empty collections. No
            // SharePoint calls are made until a validation method runs.
            this.request = request;
            this.sourceWeb = sourceWeb;
            this.sourceList = sourceList;
            this.sourceFolder = sourceFolder;
            this.targetWeb = targetWeb;
            this.targetList = targetList;
            this.context = context;
            this.user = user;
            this.culture = culture;
            errors = new MessageList();
            warnings = new MessageList();
            overwrittenFiles = new List<SPFile>();
            overwrittenFolders = new List<SPFolder>();
            // Marks the permission mask as not yet computed. CheckItemPermissions compares against
            // this exact value, so a computed mask must never equal UseRemoteAPIs alone, or it
            // would be recomputed on the next call.
            permissions = SPBasePermissions.UseRemoteAPIs;
            settings = new ValidationSettings();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            // Dispose only empties the collections and does not dispose the webs, lists or files
            // it was given. ClearErrors can cast errors to List<ValidationMessage> because
            // MessageList derives from that type.
            ClearErrors(errors);
            warnings.Clear();
            if (overwrittenFiles != null)
            {
                ClearOverwrittenFiles(overwrittenFiles);
            }
            if (overwrittenFolders != null)
            {
                overwrittenFolders.Clear();
            }
            // The lazily created collections may still be null if no item ever reached the code
            // that creates them, so each one is checked before it is cleared.
            if (workflowStatusFieldIds != null)
            {
                workflowStatusFieldIds.Clear();
            }
            if (activeWorkflowItemIds != null)
            {
                ClearActiveWorkflowItemIds(activeWorkflowItemIds);
            }
            if (targetContentTypeNames != null)
            {
                ClearContentTypeNames(targetContentTypeNames);
            }
        }

        public ValidationSettings Settings
        {
            get
            {
                return settings;
            }
        }

        internal long TotalSize
        {
            get
            {
                return totalSize;
            }
        }

        internal int FileCount
        {
            get
            {
                return fileCount;
            }
        }

        internal int FolderCount
        {
            get
            {
                return folderCount;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal Guid[] GetActiveWorkflowItemIds()
        {
            // Returns a copy of the recorded ids, or an empty array when no item had a workflow
            // status that was recorded.
            if (activeWorkflowItemIds != null)
            {
                return activeWorkflowItemIds.ToArray();
            }
            return new Guid[0];
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal string[] GetErrorMessages()
        {
            // Each entry is rendered through ValidationMessage.ToString, so a keyed group becomes
            // a single string containing a header and its items.
            return errors.ToMessageArray();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal string[] GetWarningMessages()
        {
            return (string[])ToWarningArray(warnings);
        }

        internal bool HasErrors
        {
            get
            {
                return errors.Count > 0;
            }
        }

        internal bool HasWarnings
        {
            get
            {
                return warnings.Count > 0;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool CheckItemPermissions(SPListItem item, bool isSelectedItem)
        {
            // The scope mask is computed only on the first call. Later calls reuse it, except
            // where ValidateFolder temporarily replaces it for a subfolder.
            if (permissions == SPBasePermissions.UseRemoteAPIs)
            {
                // A source folder that has a list item is a real folder, and its own item
                // permissions apply. When there is no folder item, the list's permissions are used
                // instead.
                SPListItem folderItem = sourceFolder.Item;
                if (folderItem != null)
                {
                    // Start from an empty mask and add only ViewListItems and DeleteListItems,
                    // because these are the only two bits that later checks test.
                    permissions = SPBasePermissions.EmptyMask;
                    if (folderItem.DoesUserHavePermissions(user, SPBasePermissions.ViewListItems))
                    {
                        permissions |= SPBasePermissions.ViewListItems;
                    }
                    if (folderItem.DoesUserHavePermissions(user, SPBasePermissions.DeleteListItems))
                    {
                        permissions |= SPBasePermissions.DeleteListItems;
                    }
                }
                else
                {
                    permissions = SPBasePermissions.EmptyMask;
                    if (ListHasPermissions(sourceList, user, SPBasePermissions.ViewListItems))
                    {
                        permissions |= SPBasePermissions.ViewListItems;
                    }
                    if (sourceList.DoesUserHavePermissions(user, SPBasePermissions.DeleteListItems))
                    {
                        permissions |= SPBasePermissions.DeleteListItems;
                    }
                }
            }
            // Validation continues even when the mask is empty. CheckItemMovePermissions then
            // decides whether the item is reported or skipped.
            return ValidateItem(item, isSelectedItem);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void ValidateVersionHistory()
        {
            string warning = null;
            // At most one versioning warning is added. Loss of all history takes precedence, and
            // loss of minor versions is checked only when the target keeps major versions.
            if (settings.ValidateVersionHistoryLoss && sourceList.EnableVersioning)
            {
                if (!targetList.EnableVersioning)
                {
                    warning = Localization.ResourceStrings.GetString("Warning_LossOfVersionHistory", culture);
                }
                else if (sourceList.EnableMinorVersions && !IsMinorVersioningEnabled(targetList))
                {
                    warning = Localization.ResourceStrings.GetString("Warning_LossOfMinorVersionHistory", culture);
                }
            }
            // When nothing is lost, no message is added at all.
            if (warning != null)
            {
                warnings.AddMessage(warning);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void CheckTargetFolderPermissions(SPList list, SPFolder folder)
        {
            // A folder without a list item is treated as the list's root, so the user's
            // AddListItems permission is checked on the list itself.
            SPListItem item = (SPListItem)GetFolderItem(folder);
            if (item == null)
            {
                if (!list.DoesUserHavePermissions(user, SPBasePermissions.AddListItems))
                {
                    // The resource key is built from the operation type's name. For example, Move
                    // gives "Error_MoveInsufficientPermissionsInTargetList_Template", and the
                    // folder's server-relative URL fills the {0} placeholder.
                    string message = Localization.ResourceStrings.GetString("Error_" + request.OperationType.ToString() + "InsufficientPermissionsInTargetList_Template", culture);
                    string error = (string)FormatMessage(message, folder.ServerRelativeUrl);
                    errors.AddMessage(error);
                }
                // The root-folder case ends here whether or not an error was added, because
                // item-level checks do not apply without an item.
                return;
            }
            if (item.DoesUserHavePermissions(user, SPBasePermissions.AddListItems))
            {
                return;
            }
            // Same key scheme as the list case, but with the "InTargetFolder" variant of the key,
            // used when the folder's own item denies AddListItems.
            string format = Localization.ResourceStrings.GetString("Error_" + GetOperationType(request).ToString() + "InsufficientPermissionsInTargetFolder_Template", culture);
            string s = string.Format(format, folder.ServerRelativeUrl);
            AddError(errors, s);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void BuildOverwriteWarnings()
        {
            // The attachment warnings apply only when the target list has attachments turned off.
            // One item gets the singular text; two or more get a formatted text containing the
            // count.
            if (!targetList.EnableAttachments)
            {
                if (itemsWithAttachmentsCount == 1)
                {
                    warnings.AddMessage((string)GetResourceString("Warning_LossOfListItemAttachments", culture));
                }
                else if (itemsWithAttachmentsCount > 1)
                {
                    warnings.AddMessage(Localization.ResourceStrings.GetFormattedString("Warning_LossOfListItemsAttachments", culture, new object[] { itemsWithAttachmentsCount }));
                }
            }

            // The overwrite warning is one HTML message: a heading (singular, or a template with
            // the count) followed by a paragraph of links, one link per overwritten file.
            if (overwrittenFiles.Count > 0)
            {
                string warning;
                if (overwrittenFiles.Count == 1)
                {
                    warning = (string)GetResourceString("Warning_OverwriteFile", culture);
                }
                else
                {
                    string message = Localization.ResourceStrings.GetString("Warning_OverwriteFiles_Template", culture);
                    warning = string.Format(message, overwrittenFiles.Count);
                }

                warning += "<p>";
                for (int i = 0; i < overwrittenFiles.Count; ++i)
                {
                    AldaTec.Platform.BRIRERELUrl targetUrl = AldaTec.Platform.BRIRERELUrl.Create(context, (string)GetSourceUrl(request));
                    string targetSite = ((Uri)targetUrl).GetLeftPart(UriPartial.Authority);
                    SPFile targetFile = overwrittenFiles[i];
                    // Both the link text (the file URL) and the href (the item URL) are
                    // HTML-encoded before they are concatenated into markup.
                    string fileUrl = Encode(AldaTec.Common.Url.Combine(targetSite, targetFile.ServerRelativeUrl));
                    warning = string.Concat(
                        warning,
                        "<a href=\"",
                        Encode(AldaTec.Common.Url.Combine(targetSite, GetTargetItemUrl(targetFile.Item))),
                        "\">",
                        fileUrl,
                        "</a><br/>");
                    // Trace: the check runs after link i has been appended. With 30 files, links 0
                    // through 20 are written, then at i == 20 a "more" link to the target URL is
                    // added and the loop stops, so 21 file links are shown.
                    const int MaxWarningListLength = 20;
                    if (i == MaxWarningListLength)
                    {
                        warning = (string)ConcatObjects(new object[] { warning, "<a href=\"", Encode(targetUrl.ToString()), "\">" });
                        warning = (string)ConcatStrings(warning, GetResourceString("Warning_OverwriteFiles_More", culture));
                        warning += "</a>";
                        break;
                    }
                }

                warning += "</p>";
                warnings.AddMessage(warning);
            }

            // Folders follow the same pattern as files. The href uses the folder's item URL in the
            // target list, and the text uses the folder's server-relative URL.
            if (GetOverwrittenFolderCount(overwrittenFolders) > 0)
            {
                string info;
                if (overwrittenFolders.Count == 1)
                {
                    info = Localization.ResourceStrings.GetString("Warning_OverwriteFolder", culture);
                }
                else
                {
                    string warning = Localization.ResourceStrings.GetString("Warning_OverwriteFolders_Template", culture);
                    info = string.Format(warning, GetOverwrittenFolderCount(overwrittenFolders));
                }

                info += "<p>";
                for (int i = 0; i < GetOverwrittenFolderCount(overwrittenFolders); ++i)
                {
                    AldaTec.Platform.BRIRERELUrl targetBrirerelUrl = AldaTec.Platform.BRIRERELUrl.Create(context, (string)GetSourceUrl(request));
                    string targetSite = ((Uri)targetBrirerelUrl).GetLeftPart(UriPartial.Authority);
                    SPFolder targetFolder = overwrittenFolders[i];
                    string folderUrl = Encode(AldaTec.Common.Url.Combine(targetSite, targetFolder.ServerRelativeUrl));
                    info = string.Concat(
                        info,
                        "<a href=\"",
                        Encode(AldaTec.Common.Url.Combine(targetSite, GetTargetItemUrl((SPListItem)GetFolderItem(targetFolder)))),
                        "\">",
                        folderUrl,
                        "</a><br/>");
                    // Same cutoff as for files: the "more" link is appended after the folder at
                    // index 20.
                    const int MaxWarningListLength = 20;
                    if (i == MaxWarningListLength)
                    {
                        info = string.Concat(new object[] { info, "<a href=\"", Encode(targetBrirerelUrl.ToString()), "\">" });
                        info += Localization.ResourceStrings.GetString("Warning_OverwriteFolders_More", culture);
                        info += "</a>";
                        break;
                    }
                }

                info += "</p>";
                warnings.AddMessage(info);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ValidateItem(SPListItem item, bool isSelectedItem)
        {
            bool isValid = true;
            // A false result from the permission check means an error was recorded or an
            // unreadable child was skipped. ValidateItem still returns true in that case, so
            // folder paging and the caller carry on with the remaining items.
            if (!CheckItemMovePermissions(item, isSelectedItem))
            {
                return true;
            }

            SPFile file = item.File;
            // Folders recurse into their children. Files go through the count, size, check-out and
            // target checks. Plain items are checked only for attachments.
            if (GetFileSystemObjectType(item) == SPFileSystemObjectType.Folder)
            {
                isValid = ValidateFolder((SPFolder)GetFolderOf(item));
            }
            else if (file != null)
            {
                isValid = ValidateFile(file);
            }
            else if (AttachmentsEnabled(sourceList) && item.Attachments.Count > 0)
            {
                itemsWithAttachmentsCount++;
            }

            // False comes only from the file or folder count limit, the size limit, or a child
            // that failed one of these. It stops the walk before the content type and workflow
            // checks.
            if (!isValid)
            {
                return false;
            }

            if (settings.ValidateContentTypeLoss)
            {
                SPContentType contentType = item.ContentType;
                // The first missing content type creates a keyed group whose message names that
                // type. Every missing type, including the first, is then added to the group's
                // items as an encoded bold name.
                if (contentType != null && !TargetHasContentType(contentType))
                {
                    ValidationMessage info = warnings.FindByKey("MissingContentTypes");
                    if (info == null)
                    {
                        string text = (string)GetResourceString("Warning_MissingContentType_Template", culture);
                        string info2 = string.Format(text, Encode((string)GetContentTypeName(contentType)));
                        text = Localization.ResourceStrings.GetString("Warning_MissingContentTypes_Template", culture);
                        info = new ValidationMessage("MissingContentTypes", info2, text);
                        warnings.Add(info);
                    }
                    info.AddItem((string)ConcatThree("<strong>", Encode(contentType.Name), "</strong>"));
                    // Recording the missing name makes TargetHasContentType return true for later
                    // items of the same type, so each missing content type appears once in the
                    // warning.
                    targetContentTypeNames.Add(ToLowerKey(GetContentTypeName(contentType)), "");
                }
            }

            // Copy requests stop here. The workflow checks below apply only to Move.
            if (request.OperationType != AldaTec.CopyMove.OperationType.Move)
            {
                return isValid;
            }

            // Field ids are collected once from the source list and reused for every later item.
            if (workflowStatusFieldIds == null)
            {
                workflowStatusFieldIds = new GuidList();
                foreach (SPField field in sourceList.Fields)
                {
                    if (field.Type == SPFieldType.WorkflowStatus)
                    {
                        workflowStatusFieldIds.Add(field.Id);
                    }
                }
            }

            foreach (Guid fieldId in workflowStatusFieldIds)
            {
                // The workflow status is read as a string. Missing or empty values are skipped, so
                // an item without workflow data adds nothing.
                string workflow = item[fieldId] as string;
                if (workflow == null || workflow == "")
                {
                    continue;
                }

                // Only the values "0" and "2" produce the warning, and only when active-workflow
                // validation is not set to Ignore. The first such item creates the keyed group,
                // and each item is then appended as a link.
                if (GetActiveWorkflowValidation(Settings) != ValidationLevel.Ignore && (workflow == "0" || workflow == "2"))
                {
                    string itemUrl = GetSourceItemUrl(item);
                    string itemTitle = GetItemErrorTitle(item);
                    ValidationMessage info = (ValidationMessage)FindWarningByKey(warnings, "ActiveWorkflows");
                    if (info == null)
                    {
                        string text = Localization.ResourceStrings.GetString("Warning_ActiveWorkflow_Template", culture);
                        string warning = string.Format(text, Encode(itemUrl), Encode(itemTitle));
                        text = Localization.ResourceStrings.GetString("Warning_ActiveWorkflows_Template", culture);
                        info = new ValidationMessage("ActiveWorkflows", warning, text);
                        warnings.Add(info);
                    }
                    info.AddLink(itemUrl, itemTitle);
                }

                // Every non-empty status other than "4" and "5" records the item's UniqueId. For
                // example, "1" is recorded without a warning, and "0" is both warned about and
                // recorded. An item is added once for each matching field.
                if (IsNotEqual(workflow, "4") && workflow != "5")
                {
                    if (activeWorkflowItemIds == null)
                    {
                        activeWorkflowItemIds = new GuidList();
                    }
                    activeWorkflowItemIds.Add(GetItemUniqueId(item));
                }
            }

            return isValid;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ValidateFile(SPFile sourceFile)
        {
            if (sourceFile == null)
            {
                throw new ArgumentNullException("sourceFile");
            }

            // The file count is raised before the limit check, so it includes the file that goes
            // over the limit.
            fileCount++;
            int maxItemCount = GetMaxItemCount(settings);
            // A limit of zero or less means there is no limit. With a limit of 100, the 101st file
            // adds the error with the values 101 and 100 and stops the walk.
            if (maxItemCount > 0 && fileCount > maxItemCount)
            {
                string message = Localization.ResourceStrings.GetString("Error_OperationFileCountExceeded_Template", culture);
                string error = (string)FormatString3(message, fileCount, maxItemCount);
                AddError(errors, error);
                return false;
            }

            // ExceedsMaxSize adds this file's bytes to the running total before comparing, so the
            // total stays cumulative across calls.
            if (ExceedsMaxSize(sourceFile))
            {
                return false;
            }
            // A checked-out source file only adds an error; validation of that file continues.
            CheckFileCheckedOut(sourceFile);

            // The target URL comes from the configured mappings applied to the source file's
            // server-relative URL.
            string targetUrl = settings.Mappings.GetTargetUrl((string)GetServerRelativeUrl(sourceFile));
            if (Log.IsDebugEnabled)
            {
                LogDebug(Log, "Validating target file [{0}]", new object[] { targetUrl });
            }
            // A target URL longer than 256 characters is reported as an error but returns true.
            // The file is skipped, but the walk continues so that other problems are also
            // reported.
            if (GetLength(targetUrl) > 256)
            {
                SPListItem item = sourceFile.Item;
                string message = Localization.ResourceStrings.GetString("Error_FileTargetUrlTooLong_Template", culture);
                string error = string.Format(message, GetSourceItemUrl(item), GetItemErrorTitle(item));
                errors.AddMessage(error);
                return true;
            }

            SPFile targetFile = targetWeb.GetFile(targetUrl);
            // Only an existing target file needs checks for delete permission and check-out.
            // Otherwise nothing will be overwritten.
            if (FileExists(targetFile))
            {
                ValidateTargetFile(targetFile);
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ValidateFolder(SPFolder folder)
        {
            if (folder == null)
            {
                throw new ArgumentNullException("sourceFolder");
            }

            // The mask is saved here and restored in finally, so a subfolder with unique
            // permissions affects only its own subtree, even when a child throws.
            SPBasePermissions currentPermissions = permissions;
            try
            {
                SPListItem item = folder.Item;
                // Folders that inherit permissions keep the parent's mask. Folders with unique
                // role assignments recompute it from their own item for all descendants that
                // inherit.
                if (HasUniqueRoleAssignments(item))
                {
                    permissions = SPBasePermissions.EmptyMask;
                    if (item.DoesUserHavePermissions(user, SPBasePermissions.ViewListItems))
                    {
                        permissions |= SPBasePermissions.ViewListItems;
                    }
                    if (item.DoesUserHavePermissions(user, SPBasePermissions.DeleteListItems))
                    {
                        permissions |= SPBasePermissions.DeleteListItems;
                    }
                }

                // Folders have their own counter, but they share MaxItemCount with files. With a
                // limit of 50, the 51st folder fails even if only a few files were seen.
                folderCount++;
                int maxFolderCount = settings.MaxItemCount;
                if (maxFolderCount > 0 && folderCount > maxFolderCount)
                {
                    string message = Localization.ResourceStrings.GetString("Error_OperationFolderCountExceeded_Template", culture);
                    string error = (string)FormatString3(message, folderCount, maxFolderCount);
                    AddError(errors, error);
                    return false;
                }

                // A move of a folder onto its own path only adds an error; the folder's children
                // are still validated.
                CheckMoveToSelf(folder);
                string targetUrl = settings.Mappings.GetTargetUrl((string)GetFolderServerRelativeUrl(folder));
                if (Log.IsDebugEnabled)
                {
                    Log.Debug("Validating target folder [{0}]", new object[] { targetUrl });
                }
                // As with files, a target URL that is too long is reported and returns true, and
                // in this case the folder's children are not visited.
                if (targetUrl.Length > 256)
                {
                    string message = Localization.ResourceStrings.GetString("Error_FolderTargetUrlTooLong_Template", culture);
                    string error = string.Format(message, GetSourceItemUrl(item), GetItemErrorTitle(item));
                    errors.AddMessage(error);
                    return true;
                }

                SPFolder targetFolder = targetWeb.GetFolder(targetUrl);
                // An existing target folder is checked for unique permissions that could block
                // adding the moved or copied items.
                if (targetFolder.Exists)
                {
                    ValidateTargetFolder(targetFolder);
                }

                bool isValid = true;
                SPQuery query = new SPQuery();
                query.Folder = folder;
                // Children are read in pages of 500. A page shorter than RowLimit, or one with no
                // next position, marks the last one; otherwise the position of this page is used
                // to fetch the next.
                query.RowLimit = 500u;
                while (isValid)
                {
                    SPListItemCollection items = (SPListItemCollection)GetListItems(sourceList, query);
                    foreach (SPListItem subitem in items)
                    {
                        // Children are passed with isSelectedItem false, so a child the user
                        // cannot view is skipped without an error instead of being reported.
                        isValid = ValidateItem(subitem, false);
                        if (!isValid)
                        {
                            break;
                        }
                    }

                    if (items.Count < query.RowLimit || items.ListItemCollectionPosition == null)
                    {
                        break;
                    }
                    // Setting the position from the previous page makes the next GetItems call
                    // return the following page of the same folder.
                    SetListItemPosition(query, items.ListItemCollectionPosition);
                }
                return isValid;
            }
            finally
            {
                // Restoring the mask makes siblings that are processed after this folder use the
                // parent scope again.
                permissions = currentPermissions;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ValidateTargetFile(SPFile targetFile)
        {
            SPListItem item = targetFile.Item;
            // Overwriting requires DeleteListItems on the existing target item. Without it, one of
            // the errors further down is reported instead.
            if (item.DoesUserHavePermissions(user, SPBasePermissions.DeleteListItems))
            {
                // A target file that is not checked out is recorded for the overwrite warning and
                // raises no error.
                if (targetFile.CheckOutStatus == SPFile.SPCheckOutStatus.None)
                {
                    overwrittenFiles.Add(targetFile);
                    return;
                }

                string message = Localization.ResourceStrings.GetString("Error_OverwriteCheckedOutFile_Template", culture);
                SPUser checkedOutBy = null;
                // Reading CheckedOutBy can throw SPException. The exception is swallowed and the
                // message then shows "unknown user" in place of a login name.
                try
                {
                    checkedOutBy = targetFile.CheckedOutBy;
                }
                catch (SPException)
                {
                }

                string error;
                if (checkedOutBy != null)
                {
                    error = string.Format(message, GetSourceItemUrl(item), GetItemErrorTitle(item), checkedOutBy.LoginName);
                }
                else
                {
                    error = string.Format(message, GetSourceItemUrl(item), GetItemErrorTitle(item), "unknown user");
                }
                errors.AddMessage(error);
                return;
            }

            string format;
            // With view permission, the error names the item's URL and title. Without it, only the
            // title is given.
            if (item.DoesUserHavePermissions(user, SPBasePermissions.ViewListItems))
            {
                string template = Localization.ResourceStrings.GetString("Error_TargetFile_NoDeletePermission_Template", culture);
                format = string.Format(template, GetSourceItemUrl(item), GetItemErrorTitle(item));
            }
            else
            {
                string template = (string)GetResourceString("Error_TargetFile_NoViewPermission_Template", culture);
                format = string.Format(template, GetItemErrorTitle(item));
            }
            AddError(errors, format);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ValidateTargetFolder(SPFolder targetFolder)
        {
            SPListItem item = targetFolder.Item;
            // Only target folders with unique role assignments are checked. Inherited permissions,
            // and folders without a list item, pass without any message.
            if (item == null || !item.HasUniqueRoleAssignments)
            {
                return;
            }
            if (item.DoesUserHavePermissions(user, SPBasePermissions.AddListItems))
            {
                return;
            }

            if (item.DoesUserHavePermissions(user, SPBasePermissions.ViewListItems))
            {
                string message = (string)GetResourceString("Error_TargetFolder_UniqueRoleAssignment_Template", culture);
                // The same server-relative URL is passed for both placeholders, {0} and {1}, of
                // the template.
                string error = (string)FormatString3(message, GetFolderServerRelativeUrl(targetFolder), GetFolderServerRelativeUrl(targetFolder));
                errors.AddMessage(error);
                return;
            }

            string format = (string)GetResourceString("Error_TargetFolder_UniqueRoleAssignment_NoPermission", culture);
            string noPermissionError = string.Format(format, targetFolder.ServerRelativeUrl);
            AddError(errors, noPermissionError);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool CheckItemMovePermissions(SPListItem item, bool isSelectedItem)
        {
            // Items that inherit permissions use the current scope mask. Items with unique role
            // assignments use their own view and delete bits instead.
            SPBasePermissions itemPermissions = permissions;
            if (HasUniqueRoleAssignments(item))
            {
                itemPermissions = SPBasePermissions.EmptyMask;
                if (item.DoesUserHavePermissions(user, SPBasePermissions.ViewListItems))
                {
                    itemPermissions |= SPBasePermissions.ViewListItems;
                }
                if (HasUserPermissions(item, user, SPBasePermissions.DeleteListItems))
                {
                    itemPermissions |= SPBasePermissions.DeleteListItems;
                }
            }

            // A move deletes the source, so DeleteListItems is required. When it is missing, the
            // item is reported and skipped.
            if (request.OperationType == AldaTec.CopyMove.OperationType.Move
                && (itemPermissions & SPBasePermissions.DeleteListItems) == SPBasePermissions.EmptyMask)
            {
                string error;
                if ((itemPermissions & SPBasePermissions.ViewListItems) == SPBasePermissions.ViewListItems)
                {
                    // The key includes GetItemTypeName; for a folder it becomes
                    // "Error_MoveFolderUniqueRoleAssignment_Template".
                    string format = Localization.ResourceStrings.GetString("Error_Move" + GetItemTypeName(item) + "UniqueRoleAssignment_Template", culture);
                    error = string.Format(format, GetSourceItemUrl(item), GetItemErrorTitle(item));
                }
                else
                {
                    error = Localization.ResourceStrings.GetString("Error_Move" + GetItemTypeName(item) + "UniqueRoleAssignment_NoPermission", culture);
                }
                errors.AddMessage(error);
                return false;
            }

            if ((itemPermissions & SPBasePermissions.ViewListItems) == SPBasePermissions.EmptyMask)
            {
                // An item the user cannot view is reported only if the user selected it directly.
                // Unreadable children found during folder traversal are skipped silently.
                if (!isSelectedItem)
                {
                    return false;
                }
                // For example, a file gives the key "Error_CopyFile_NoPermission_Template", and
                // the item's error title fills {0}.
                string format = Localization.ResourceStrings.GetString((string)ConcatThree("Error_Copy", GetItemTypeName(item), "_NoPermission_Template"), culture);
                string error = string.Format(format, GetItemErrorTitle(item));
                errors.AddMessage(error);
                return false;
            }

            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CheckFileCheckedOut(SPFile sourceFile)
        {
            // Any status other than None counts as checked out.
            if (GetCheckOutStatus(sourceFile) == SPFile.SPCheckOutStatus.None)
            {
                return;
            }

            string error;
            // The item's URL and the file's URL appear in the message only when the user can view
            // the item. Otherwise a fixed message without details is used.
            if (sourceFile.Item.DoesUserHavePermissions(user, SPBasePermissions.ViewListItems))
            {
                string format = (string)GetResourceString("Error_FileCheckedOut_Template", culture);
                string name = GetSourceItemUrl(sourceFile.Item);
                error = (string)FormatString3(format, name, sourceFile.Url);
            }
            else
            {
                error = Localization.ResourceStrings.GetString("Error_FileCheckedOut_NoPermission", culture);
            }
            errors.AddMessage(error);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CheckMoveToSelf(SPFolder folder)
        {
            AldaTec.Platform.BRIRERELUrl targetUrl = AldaTec.Platform.BRIRERELUrl.Create(context, request.TargetUrl);
            // A Copy onto the same path passes. A Move is reported when the folder's
            // server-relative URL equals the canonical path of TargetUrl, compared ordinally and
            // ignoring case.
            if (request.OperationType != AldaTec.CopyMove.OperationType.Move
                || !folder.ServerRelativeUrl.Equals(((AldaTec.Common.Url)targetUrl).CanonicalPath, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            SPListItem item = (SPListItem)GetFolderItem(folder);
            string format = Localization.ResourceStrings.GetString("Error_MoveToSelf_Template", culture);
            string errorMessage = string.Format(format, GetSourceItemUrl(item), GetItemErrorTitle(item));
            errors.AddMessage(errorMessage);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ExceedsMaxSize(SPFile sourceFile)
        {
            // Worked example: a 4 MB file with versions of 3 MB and 2 MB adds 9 MB when
            // IncludeVersions is set, and only 4 MB when it is not.
            totalSize += sourceFile.Length;
            if (request.IncludeVersions)
            {
                foreach (SPFileVersion version in sourceFile.Versions)
                {
                    totalSize += version.Size;
                }
            }

            // A MaxFilesSize of zero or less means there is no size limit, but the total is still
            // updated for the TotalSize property.
            long maxOpSize = Settings.MaxFilesSize;
            if (maxOpSize <= 0L)
            {
                return false;
            }
            if (totalSize <= maxOpSize)
            {
                return false;
            }

            string message = Localization.ResourceStrings.GetString("Error_OperationSizeExceeded_Template", culture);
            // Both sizes are shown in the readable form produced by Number.ToFileSizeString.
            string error = string.Format(message, FormatFileSize(totalSize), FormatFileSize(maxOpSize));
            AddError(errors, error);
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool TargetHasContentType(SPContentType contentType)
        {
            // The set of target content type names is built on the first call and reused for the
            // rest of the validation.
            if (targetContentTypeNames == null)
            {
                targetContentTypeNames = new Hashtable();
                IEnumerator enumerator = ((IEnumerable)targetList.ContentTypes).GetEnumerator();
                try
                {
                    while (AdvanceEnumerator(enumerator))
                    {
                        SPContentType targetContentType = (SPContentType)GetCurrentItem(enumerator);
                        // Content types without a name are left out of the set.
                        if (string.IsNullOrEmpty((string)GetContentTypeName(targetContentType)))
                        {
                            continue;
                        }
                        // Names are lowercased before they are stored, and the ContainsKey check
                        // skips names that differ only in case, so Hashtable.Add does not throw on
                        // a duplicate key.
                        string name = targetContentType.Name.ToLower();
                        if (!targetContentTypeNames.ContainsKey(name))
                        {
                            AddContentTypeName(targetContentTypeNames, name, "");
                        }
                    }
                }
                finally
                {
                    // The enumerator is disposed in finally only if it implements IDisposable, the
                    // same way foreach handles it.
                    IDisposable disposable = enumerator as IDisposable;
                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                }
            }

            // Lookup is case-insensitive because both sides are lowercased with ToLower.
            return targetContentTypeNames.ContainsKey(ToLowerKey(contentType.Name));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetSourceItemUrl(SPListItem item)
        {
            // URLs for messages about source items are resolved against the source list, and
            // GetTargetItemUrl resolves against the target list.
            return (string)GetItemUrlFromList(sourceList, item);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetTargetItemUrl(SPListItem item)
        {
            return AldaTec.Platform.BRIRERELUtil.GetItemUrl(targetList, item);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetItemErrorTitle(SPListItem item)
        {
            return AldaTec.Platform.BRIRERELUtil.GetItemErrorTitle(sourceList, item);
        }

        private static string Encode(string text)
        {
            // Every text value that comes from SharePoint is passed through
            // SPHttpUtility.HtmlEncode before it is placed into the HTML messages.
            return Microsoft.SharePoint.Utilities.SPHttpUtility.HtmlEncode(text);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetItemTypeName(SPListItem item)
        {
            // The returned name is part of several resource keys, so it must stay exactly
            // "Folder", "File" or "Item". An item whose type is File but that has no SPFile falls
            // through to "Item".
            if (GetFileSystemObjectType(item) == SPFileSystemObjectType.Folder)
            {
                return "Folder";
            }
            if (GetFileSystemObjectType(item) == SPFileSystemObjectType.File && item.File != null)
            {
                return "File";
            }
            return "Item";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static CopyMoveValidator()
        {
            // The static constructor creates the logger under this class's full name.
            Log = LogManager.GetLogger("CopyMoveValidation.CopyMoveValidator");
        }

        /// <summary>
        /// The static helpers from here on cast their object arguments back to the expected types
        /// and forward one call each. Passing an argument of the wrong type throws
        /// InvalidCastException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ClearErrors(object messages)
        {
            ((List<ValidationMessage>)messages).Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ClearOverwrittenFiles(object files)
        {
            ((List<SPFile>)files).Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ClearActiveWorkflowItemIds(object ids)
        {
            ((List<Guid>)ids).Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ClearContentTypeNames(object names)
        {
            ((Hashtable)names).Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ToWarningArray(object messages)
        {
            return ((MessageList)messages).ToMessageArray();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ListHasPermissions(object list, object user, SPBasePermissions permissionMask)
        {
            return ((SPList)list).DoesUserHavePermissions((SPUser)user, permissionMask);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsMinorVersioningEnabled(object list)
        {
            return ((SPList)list).EnableMinorVersions;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetFolderItem(object folder)
        {
            return ((SPFolder)folder).Item;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object FormatMessage(object format, object arg)
        {
            return string.Format((string)format, arg);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static AldaTec.CopyMove.OperationType GetOperationType(object request)
        {
            return ((CopyMoveRequest)request).OperationType;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AddError(object messages, object message)
        {
            ((MessageList)messages).AddMessage((string)message);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetResourceString(object key, object culture)
        {
            return Localization.ResourceStrings.GetString((string)key, (CultureInfo)culture);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetSourceUrl(object request)
        {
            // Returns the request's TargetUrl, which BuildOverwriteWarnings uses as the base for
            // the overwrite links.
            return ((CopyMoveRequest)request).TargetUrl;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ConcatObjects(object values)
        {
            return string.Concat((object[])values);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ConcatStrings(object first, object second)
        {
            return string.Concat((string)first, (string)second);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetOverwrittenFolderCount(object folders)
        {
            return ((List<SPFolder>)folders).Count;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static SPFileSystemObjectType GetFileSystemObjectType(object item)
        {
            return ((SPListItem)item).FileSystemObjectType;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetFolderOf(object item)
        {
            return ((SPListItem)item).Folder;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool AttachmentsEnabled(object list)
        {
            return ((SPList)list).EnableAttachments;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetContentTypeName(object contentType)
        {
            return ((SPContentType)contentType).Name;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ConcatThree(object first, object second, object third)
        {
            return string.Concat((string)first, (string)second, (string)third);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ToLowerKey(object value)
        {
            return ((string)value).ToLower();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool AdvanceEnumerator(object enumerator)
        {
            return ((IEnumerator)enumerator).MoveNext();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void DisposeObject(object value)
        {
            ((IDisposable)value).Dispose();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static ValidationLevel GetActiveWorkflowValidation(object validationSettings)
        {
            return ((ValidationSettings)validationSettings).ActiveWorkflowValidation;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object FindWarningByKey(object messages, object key)
        {
            return ((MessageList)messages).FindByKey((string)key);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsNotEqual(object first, object second)
        {
            // Compares the string values, not the references, because both operands are cast to
            // string before the comparison.
            return (string)first != (string)second;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Guid GetItemUniqueId(object item)
        {
            return ((SPListItem)item).UniqueId;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetMaxItemCount(object validationSettings)
        {
            return ((ValidationSettings)validationSettings).MaxItemCount;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object FormatString3(object format, object arg0, object arg1)
        {
            return string.Format((string)format, arg0, arg1);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetServerRelativeUrl(object file)
        {
            return ((SPFile)file).ServerRelativeUrl;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void LogDebug(object log, object format, object args)
        {
            ((ILog)log).Debug((string)format, (object[])args);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetLength(object value)
        {
            return ((string)value).Length;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool FileExists(object file)
        {
            return ((SPFile)file).Exists;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool HasUniqueRoleAssignments(object item)
        {
            return ((SPListItem)item).HasUniqueRoleAssignments;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetFolderServerRelativeUrl(object folder)
        {
            return ((SPFolder)folder).ServerRelativeUrl;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetListItems(object list, object query)
        {
            return ((SPList)list).GetItems((SPQuery)query);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetItemEnumerator(object items)
        {
            return ((IEnumerable)items).GetEnumerator();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetListItemPosition(object query, object position)
        {
            ((SPQuery)query).ListItemCollectionPosition = (SPListItemCollectionPosition)position;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool HasUserPermissions(object item, object user, SPBasePermissions permissionMask)
        {
            return ((SPListItem)item).DoesUserHavePermissions((SPUser)user, permissionMask);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static SPFile.SPCheckOutStatus GetCheckOutStatus(object file)
        {
            return ((SPFile)file).CheckOutStatus;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object FormatFileSize(long size)
        {
            return Number.ToFileSizeString(size);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetCurrentItem(object enumerator)
        {
            return ((IEnumerator)enumerator).Current;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AddContentTypeName(object names, object key, object value)
        {
            ((Hashtable)names).Add(key, value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetItemUrlFromList(object list, object item)
        {
            return AldaTec.Platform.BRIRERELUtil.GetItemUrl((SPList)list, (SPListItem)item);
        }

        private sealed partial class ValidationMessage
        {
            /// <summary>
            /// A message is either a single text or a keyed group made of a short message, a header
            /// format and a list of item strings.
            /// </summary>
            private readonly string key;
            private readonly StringList items;
            private readonly string message;
            private readonly string headerFormat;

            internal string Key
            {
                get
                {
                    return key;
                }
            }

            /// <summary>
            /// A message with no item list counts as one item, so ToString returns its plain text.
            /// </summary>
            internal int ItemCount
            {
                get
                {
                    if (items == null)
                    {
                        return 1;
                    }
                    return items.Count;
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void AddItem(string item)
            {
                // Only grouped messages that have an item list accept items; a plain message
                // throws InvalidOperationException.
                if (items == null)
                {
                    throw new InvalidOperationException();
                }
                items.Add(item);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void AddLink(string url, string title)
            {
                // The link is built with both the URL and the title HTML-encoded, so it becomes
                // one item of an "ActiveWorkflows" group.
                StringBuilder builder = new StringBuilder();
                AppendText(builder, "<a href=\"");
                AppendText(builder, Encode(url));
                builder.Append("\">");
                AppendText(builder, Encode(title));
                builder.Append("</a>");
                items.Add(builder.ToString());
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override string ToString()
            {
                // A group that has fewer than two items shows its short message. Otherwise
                // ToString renders the header, formatted with the item count, followed by the
                // items.
                if (ItemCount < 2 && message != null)
                {
                    return message;
                }

                StringBuilder builder = new StringBuilder(100 * items.Count);
                if (headerFormat != null)
                {
                    builder.Append(string.Format(headerFormat, ItemCount));
                }

                // Trace: a header plus 3 items renders as "header<br/>a<br/>b<br/>c". With 25
                // items, items 0 to 19 are written, and then "<br/>..." replaces the rest.
                for (int i = 0; i < items.Count; i += 1)
                {
                    // The separator goes in only after existing text, so a group without a header
                    // does not start with a <br/>.
                    if (builder.Length > 0)
                    {
                        builder.Append("<br/>");
                    }
                    if (i == 20)
                    {
                        builder.Append("...");
                        break;
                    }
                    builder.Append(items[i]);
                }

                return builder.ToString();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object AppendText(object builder, object text)
            {
                return ((StringBuilder)builder).Append((string)text);
            }
        }

        [DefaultMember("Item")]
        private sealed class MessageList : List<ValidationMessage>
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal ValidationMessage FindByKey(string key)
            {
                // Linear search that returns the first message whose Key equals the given key.
                // Messages whose Key is null never match.
                foreach (ValidationMessage message in this)
                {
                    if (GetKey(message) != null && (string)GetKey(message) == key)
                    {
                        return message;
                    }
                }
                return null;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void AddMessage(string message)
            {
                Add(new ValidationMessage(message));
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void AddMessage(string key, string message, string headerFormat)
            {
                Add(new ValidationMessage(key, message, headerFormat));
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal string[] ToMessageArray()
            {
                // The array is sized to the current count, and each message is rendered through
                // ToString in list order.
                string[] result = new string[Count];
                for (int i = 0; i < GetCount(this); i++)
                {
                    result[i] = this[i].ToString();
                }
                return result;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetKey(object message)
            {
                return ((ValidationMessage)message).Key;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static int GetCount(object messages)
            {
                return ((List<ValidationMessage>)messages).Count;
            }
        }
    }
}
