/*
 * Checks a copy, move, export or import request against SharePoint before it runs, adding errors
 * and warnings as it goes. TargetValidator checks the target: site, folder or list permissions,
 * target folders, and which content types the target folder accepts. PackageProcessor checks
 * source permissions, then walks source items and folders with one SPListItemIterator. It fills
 * lists of problem items and shared counters along the way, and EndValidation turns those lists
 * into grouped messages and clears them. ValidateTargetPermissions, the two source permission
 * methods, ValidateSourceFolder and ValidateSourceItem call EnsureValidating first. The private
 * ValidateItem and ValidateFolder recurse through FolderValidationState callbacks without calling
 * it.
 */
#define CODE_ANALYSIS
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using Microsoft.Office.Server.UserProfiles;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Publishing;
using Microsoft.SharePoint.Utilities;
using AldaTec.Collections.Generic;
using AldaTec.Diagnostics;
using AldaTec.Platform.Extensions;
using AldaTec.Platform.Query;
using AldaTec.Platform;

namespace AldaTec.CopyMove
{
    public sealed partial class CopyMoveProcessor
    {
        abstract partial class TargetValidator : TransactionValidator
        {
            /// <summary>
            /// Stays null until the first HasTargetContentType call. After that it holds
            /// lower-cased content type names and parent id strings in one set, and it is never
            /// rebuilt for the life of the validator.
            /// </summary>
            private HashSet<string> allowedContentTypeNames;

            /// <summary>
            /// Returns the base Context, which PackageProcessor fills with the target context it
            /// passes to the base constructor.
            /// </summary>
            protected BRIRERELContext TargetContext
            {
                get
                {
                    return this.Context;
                }
            }
            /// <summary>
            /// Checks three scopes as an else-if chain, so at most one error is added: Open on the
            /// target web, then the required mask on the folder item, or on the list when the
            /// folder has no item. Returns Error after the first failure, otherwise Success.
            /// </summary>
            internal FileValidationResult ValidateTargetPermissions()
            {
                _staticLog.Debug("ValidateTargetPermissions()");
                EnsureValidating();
                // AddListItems is the base requirement on the target for every operation; Import
                // may add one more bit below.
                SPBasePermissions requiredPermissions = SPBasePermissions.AddListItems;
                // Import into the target needs one extra permission bit beyond AddListItems, but
                // only when the UsePermissionLevels option is set.
                if (Request.UsePermissionLevels && Request.Operation == CopyMoveOperation.Import)
                {
                    requiredPermissions |= CopyMovePermissions.Import;
                }
                FileValidationResult result = FileValidationResult.Success;
                // A list's root folder has no item, so a null here sends the check to the
                // list-level branch instead of the folder-level one.
                SPListItem folderItem = TargetContext.Folder.Item;
                string loginName = TargetContext.User.LoginName;
                // The site-level test uses the login-name overload and only asks for Open, so it
                // is reached even when the user lacks item permissions.
                if (!TargetContext.Web.DoesUserHavePermissions(loginName, SPBasePermissions.Open))
                {
                    _staticLog.Info("Validation failed - the user '{0}' does not have access to the target site '{1}'", loginName, TargetContext.Web.Url);
                    string message = Resources.Format("Error_AccessDenied_OpenSite_Template", Request.Culture, TargetContext.User.LoginName, TargetContext.Web.Url);
                    AddError(CopyMoveMessage.Error_AccessDenied_OpenSite, message);
                    result = FileValidationResult.Error;
                }
                else if (folderItem != null && !folderItem.DoesUserHavePermissions(TargetContext.User, requiredPermissions))
                {
                    _staticLog.Info("Validation failed - the user '{0}' does not have access to the target folder '{1}'. The required permissions mask is '{2}'", loginName, TargetContext.Folder.ServerRelativeUrl, requiredPermissions
                       );
                    // The resource key is built from the operation's name; for example Import
                    // gives "Error_AccessDenied_ImportToTargetFolder_Template". The template is
                    // then formatted with the folder URL as its single argument.
                    string message = string.Format(Resources.Format(string.Format("Error_AccessDenied_{0}ToTargetFolder_Template", Request.Operation), Request.Culture), TargetContext.Folder.ServerRelativeUrl);
                    AddError(CopyMoveMessage.Error_AccessDenied_TargetFolder, message);
                    result = FileValidationResult.Error;
                }
                else if (folderItem == null && !TargetContext.List.DoesUserHavePermissions(TargetContext.User, requiredPermissions))
                {
                    _staticLog.Info("Validation failed - the user '{0}' does not have access to the target list '{1}'. The required permissions mask is '{2}'", loginName, TargetContext.List.RootFolder.ServerRelativeUrl, requiredPermissions
                       );
                    // Same key pattern at list scope; for example Copy gives
                    // "Error_AccessDenied_CopyToTargetList_Template", filled with the list root
                    // folder URL.
                    string message = string.Format(Resources.Format(string.Format("Error_AccessDenied_{0}ToTargetList_Template", Request.Operation), Request.Culture), TargetContext.List.RootFolder.ServerRelativeUrl);
                    AddError(CopyMoveMessage.Error_AccessDenied_TargetList, message);
                    result = FileValidationResult.Error;
                }
                return result;
            }
            /// <summary>
            /// Checks an existing target folder. Permission checks run only when the folder item
            /// has unique role assignments, so folders that inherit permissions, or have no item,
            /// go straight to the link stub check. Each failure returns at once, so at most one
            /// error is added per call.
            /// </summary>
            internal FileValidationResult ValidateTargetFolder(SPFolder folder)
            {
                SPListItem folderItem = folder.Item;
                object linkFile;
                if (folderItem != null && folderItem.HasUniqueRoleAssignments)
                {
                    string loginName = TargetContext.User.LoginName;
                    // ViewListItems is tested before AddListItems, so a folder the user cannot see
                    // at all gets a different message from one they can see but not add to.
                    if (!folderItem.DoesUserHavePermissions(TargetContext.User, SPBasePermissions.ViewListItems))
                    {
                        this._staticLog.Info("Validation failed - the user '{0}' does not have any access to the target folder '{1}'", loginName, folder.ServerRelativeUrl);
                        string message = string.Format(Resources.Format("Error_AccessDenied_TargetFolder", Request.Culture), folder.ServerRelativeUrl);
                        AddError(CopyMoveMessage.Error_AccessDenied_TargetFolder, message);
                        return FileValidationResult.Error;
                    }
                    if (!folderItem.DoesUserHavePermissions(TargetContext.User, SPBasePermissions.AddListItems))
                    {
                        this._staticLog.Info("Validation failed - the user '{0}' does not have AddListItems access to the target folder '{1}'", loginName, folder.ServerRelativeUrl);
                        string message = string.Format(Resources.Format("Error_AccessDenied_TargetFolder_Template", Request.Culture), folder.ServerRelativeUrl, folder.ServerRelativeUrl);
                        AddError(CopyMoveMessage.Error_AccessDenied_TargetFolder, message);
                        return FileValidationResult.Error;
                    }
                }
                // The vti_LinkFile property may come back as the string "True" or as a boolean
                // true, so both forms are compared; any other value, including null, passes.
                linkFile = folder.GetProperty("vti_LinkFile");
                if ("True".Equals(linkFile) || true.Equals(linkFile))
                {
                    string message = string.Format(Resources.Format("Error_LinkStub_TargetFolder_Template", Request.Culture), folder.ServerRelativeUrl);
                    AddError(CopyMoveMessage.Error_TargetFolderIsLinkStub, message);
                    // A link stub yields FileValidationResult.Skip rather than FileValidationResult.Error, so the folder is skipped but
                    // validation of other items goes on.
                    return FileValidationResult.Skip;
                }
                return FileValidationResult.Success;
            }
            /// <summary>
            /// Builds a lookup of allowed content type names (lower-cased) and parent ids once,
            /// caches it in allowedContentTypeNames, then answers by name first and by parent id second.
            /// </summary>
            private bool HasTargetContentType(SPContentTypeId contentTypeId, string contentTypeName)
            {
                // The lookup is built on the first call only; later calls reuse it, so content
                // types added to the target list during the run are not picked up.
                if (this.allowedContentTypeNames == null)
                {
                    SPFolder targetFolder = TargetContext.Folder;
                    // The allowed content type ids are fetched from the target folder only if not
                    // already set. A null result is replaced by an empty collection so the Count
                    // test below does not fail.
                    if (this.allowedContentTypes == null)
                    {
                        this.allowedContentTypes = targetFolder.GetAllowedContentTypes();
                        if (this.allowedContentTypes == null)
                        {
                            this.allowedContentTypes = new SPContentTypeIdCollection();
                        }
                    }
                    this.allowedContentTypeNames = new HashSet<string>();
                    foreach (SPContentType contentType in TargetContext.List.ContentTypes)
                    {
                        // With a restriction on the folder (Count > 0), a list content type is
                        // kept only if its parent id is allowed or its parent is the built-in
                        // Document Set type. For example, with allowed {A}, a type whose parent is
                        // A is kept and one whose parent is B is skipped. With no restriction
                        // every list content type is kept.
                        if (this.allowedContentTypes.Count > 0 && !this.allowedContentTypes.Contains(contentType.Id.Parent) && !(contentType.Id.Parent == SPBuiltInContentTypeId.DocumentSet))
                        {
                            continue;
                        }
                        // A content type with an empty name adds nothing, not even its parent id.
                        if (!string.IsNullOrEmpty(contentType.Name))
                        {
                            string name = contentType.Name.ToLower();
                            if (!this.allowedContentTypeNames.Contains(name))
                            {
                                this.allowedContentTypeNames.Add(name);
                            }
                            string parentId = contentType.Id.Parent.ToString();
                            if (!this.allowedContentTypeNames.Contains(parentId))
                            {
                                this.allowedContentTypeNames.Add(parentId);
                            }
                        }
                    }
                }
                // The name match ignores case because both sides are lower-cased; for example
                // "Document" matches the stored "document".
                if (contentTypeName != null && this.allowedContentTypeNames.Contains(contentTypeName.ToLower()))
                {
                    return true;
                }
                // As a fallback, the parent of the given id is compared with the stored parent
                // ids. A source type sharing a parent with a kept target type therefore counts as
                // present. SPContentTypeId.Empty skips this test.
                if (contentTypeId != SPContentTypeId.Empty && this.allowedContentTypeNames.Contains(contentTypeId.Parent.ToString()))
                {
                    return true;
                }
                return false;
            }
        }
        private sealed partial class PackageProcessor : TargetValidator
        {
            /// <summary>
            /// Instance logger, used by PackageProcessor where the base class logs through
            /// _staticLog.
            /// </summary>
            private readonly ILog log;
            private readonly BRIRERELContext sourceContext;
            /// <summary>
            /// Set once in the constructor from the operation. It stays EmptyMask for operations
            /// other than Copy, Move and Export, such as Import.
            /// </summary>
            private readonly SPBasePermissions requiredSourcePermissions;
            /// <summary>
            /// Holds the source web application's blocked extensions, trimmed and lower-cased, with
            /// no leading dot.
            /// </summary>
            private readonly ISet<string> blockedExtensions;
            /// <summary>
            /// This list and the ones below are collected during validation, then reported as one
            /// grouped message each and cleared by EndValidation.
            /// </summary>
            private readonly List<ItemReference> accessDeniedItems;
            private readonly List<ItemReference> blockedRecords;
            private readonly List<ItemReference> warnedRecords;
            private readonly List<ItemReference> blockedHeldItems;
            private readonly List<ItemReference> warnedHeldItems;
            private readonly List<FileReference> checkedOutFiles;
            private readonly List<FileReference> lockedFiles;
            /// <summary>
            /// One iterator over the source list, reused for every folder that ValidateFolder
            /// enumerates.
            /// </summary>
            private readonly SPListItemIterator iterator;
            private GuidList secondaryIds;
            /// <summary>
            /// Read through CollectedIds, which treats null as "nothing collected".
            /// </summary>
            private GuidList collectedIds;
            /// <summary>
            /// Counts items hidden from the user; EndValidation reports them as a single count without naming
            /// them.
            /// </summary>
            private int secretItemCount;
            /// <summary>
            /// Passes targetContext to the base constructor, so TargetContext means the target. It
            /// then derives the source permission mask from the operation and loads blocked
            /// extensions from the source web application, not the target's.
            /// </summary>
            [SuppressMessage("SPCAF.Rules.SecurityGroup", "SPC020201:DoNotUpdateBlockedFileExtensions", Justification = "CopyMove does not update the list of blocked file extensions. it only enumerates them. SPCAF Bug?")]
            internal PackageProcessor(ProcessorSettings owner, BRIRERELContext sourceContext, BRIRERELContext targetContext) : base(owner, targetContext)
            {
                this.log = LogManager.GetLogger();
                this.sourceContext = sourceContext;
                this.blockedExtensions = new HashSet<string>();
                accessDeniedItems = new List<ItemReference>();
                blockedRecords = new List<ItemReference>();
                this.warnedRecords = new List<ItemReference>();
                this.blockedHeldItems = new List<ItemReference>();
                warnedHeldItems = new List<ItemReference>();
                this.checkedOutFiles = new List<FileReference>();
                this.lockedFiles = new List<FileReference>();
                // Starting value, kept for any operation not matched below.
                this.requiredSourcePermissions = SPBasePermissions.EmptyMask;
                if (Request.Operation == CopyMoveOperation.Copy)
                {
                    this.requiredSourcePermissions = SPBasePermissions.ViewListItems | SPBasePermissions.OpenItems;
                    if (Request.UsePermissionLevels)
                    {
                        // Copy, Move and Export each add a different permission bit when UsePermissionLevels
                        // is set, much as Import does for the target.
                        this.requiredSourcePermissions |= CopyMovePermissions.Copy;
                    }
                }
                else if (Request.Operation == CopyMoveOperation.Move)
                {
                    // Move additionally requires DeleteListItems on the source, on top of the view
                    // and open rights that Copy and Export need.
                    this.requiredSourcePermissions = SPBasePermissions.ViewListItems | SPBasePermissions.DeleteListItems | SPBasePermissions.OpenItems;
                    if (Request.UsePermissionLevels)
                    {
                        this.requiredSourcePermissions |= CopyMovePermissions.Move;
                    }
                }
                else if (Request.Operation == CopyMoveOperation.Export)
                {
                    this.requiredSourcePermissions = SPBasePermissions.ViewListItems | SPBasePermissions.OpenItems;
                    if (Request.UsePermissionLevels)
                    {
                        this.requiredSourcePermissions |= CopyMovePermissions.Export;
                    }
                }
                // Built on the source list, so every enumeration in ValidateFolder walks source
                // items.
                this.iterator = new SPListItemIterator(this.sourceContext.List);
                // Extensions are trimmed and lower-cased so the check in IsAllowedFileExtension does not depend on
                // case or stray spaces, for example " EXE" becomes "exe".
                foreach (string extension in sourceContext.WebApplication.BlockedFileExtensions)
                {
                    string normalized = extension.Trim().ToLower();
                    if (!this.blockedExtensions.Contains(normalized))
                    {
                        this.blockedExtensions.Add(normalized);
                    }
                }
            }
            /// <summary>
            /// Returns an empty array rather than null when nothing has been collected, so callers
            /// can iterate without a null test.
            /// </summary>
            internal Guid[] CollectedIds
            {
                get
                {
                    if (this.collectedIds == null)
                    {
                        return new Guid[0];
                    }
                    return this.collectedIds.ToArray();
                }
            }
            /// <summary>
            /// Only the text after the last dot is tested. For example "Report.Tar.EXE " gives
            /// "exe", which is blocked. A name with no dot, or whose only dot is the first
            /// character such as ".config", skips the blocked set and is left to the base check.
            /// </summary>
            protected override bool IsAllowedFileExtension(string fileName)
            {
                int dotIndex = fileName.LastIndexOf('.');
                if (dotIndex > 0)
                {
                    string extension = fileName.Substring(dotIndex + 1).Trim().ToLower();
                    if (this.blockedExtensions.Contains(extension))
                    {
                        return false;
                    }
                }
                return base.IsAllowedFileExtension(fileName);
            }
            /// <summary>
            /// Runs the base step first, then reports each non-empty problem list with a
            /// single-item and a multi-item template key and clears it. A second call therefore
            /// does not repeat messages.
            /// </summary>
            internal override void EndValidation()
            {
                base.EndValidation();
                // The access-denied list is reported with templates for Copy, Move or Export. For
                // any other operation no message is logged, but the list is still cleared.
                if (this.accessDeniedItems != null && this.accessDeniedItems.Count > 0)
                {
                    if (Request.Operation == CopyMoveOperation.Copy)
                    {
                        LogMessage(211, this.accessDeniedItems, "Error_AccessDenied_CopyItem_Template", "Error_AccessDenied_CopyItems_Template");
                    }
                    else if (Request.Operation == CopyMoveOperation.Move)
                    {
                        LogMessage(212, this.accessDeniedItems, "Error_AccessDenied_MoveItem_Template", "Error_AccessDenied_MoveItems_Template");
                    }
                    else if (Request.Operation == CopyMoveOperation.Export)
                    {
                        LogMessage(215, this.accessDeniedItems, "Error_AccessDenied_ExportItem_Template", "Error_AccessDenied_ExportItems_Template");
                    }
                    this.accessDeniedItems.Clear();
                }
                // One hidden item gets a message with no number; more than one gets a template
                // filled with the count. For example, 3 hidden items on Copy format
                // "Error_AccessDenied_SecretItems_Template" with 3. Move uses its own keys, and
                // other operations get no message.
                if (this.secretItemCount == 1)
                {
                    if (Request.Operation == CopyMoveOperation.Move)
                    {
                        string message = Resources.Format("Error_AccessDenied_MoveSecretItem", Request.Culture);
                        AddError(CopyMoveMessage.Error_AccessDenied_MoveItem, message);
                    }
                    else if (Request.Operation == CopyMoveOperation.Copy)
                    {
                        string message = Resources.Format("Error_AccessDenied_SecretItem", Request.Culture);
                        AddError(CopyMoveMessage.Error_AccessDenied_CopyItem, message);
                    }
                    else if (Request.Operation == CopyMoveOperation.Export)
                    {
                        string message = Resources.Format("Error_AccessDenied_SecretItem", Request.Culture);
                        AddError(CopyMoveMessage.Error_AccessDenied_ExportItem, message);
                    }
                }
                else if (this.secretItemCount > 1)
                {
                    if (Request.Operation == CopyMoveOperation.Move)
                    {
                        string message = Resources.Format("Error_AccessDenied_MoveSecretItems_Template", Request.Culture, this.secretItemCount);
                        AddError(CopyMoveMessage.Error_AccessDenied_MoveItem, message);
                    }
                    if (Request.Operation == CopyMoveOperation.Copy)
                    {
                        string message = Resources.Format("Error_AccessDenied_SecretItems_Template", Request.Culture, this.secretItemCount);
                        AddError(CopyMoveMessage.Error_AccessDenied_CopyItem, message);
                    }
                    else if (Request.Operation == CopyMoveOperation.Export)
                    {
                        string message = Resources.Format("Error_AccessDenied_SecretItems_Template", Request.Culture, this.secretItemCount);
                        AddError(CopyMoveMessage.Error_AccessDenied_ExportItem, message);
                    }
                }
                // Reset even when no message was added, so a later validation pass starts its
                // hidden-item count from zero.
                this.secretItemCount = 0;
                // Blocked held items take precedence. When any exist, warned held items are
                // neither reported nor cleared in this call.
                if (this.blockedHeldItems != null && this.blockedHeldItems.Count > 0)
                {
                    LogMessage(247, this.blockedHeldItems.ToArray(), "Error_MoveItemOnHold_Template", "Error_MoveItemsOnHold_Template");
                    this.blockedHeldItems.Clear();
                }
                else if (this.warnedHeldItems != null && this.warnedHeldItems.Count > 0)
                {
                    // Warnings go through LogDetail with a null last argument, while errors use
                    // LogMessage.
                    LogDetail(146, this.warnedHeldItems.ToArray(), "Warning_MoveItemOnHold_Template", "Warning_MoveItemsOnHold_Template", null);
                    this.warnedHeldItems.Clear();
                }
                // Records follow the same rule as holds: blocked records suppress the
                // warned-record report, and the warned list is then left as it is.
                if (this.blockedRecords != null && this.blockedRecords.Count > 0)
                {
                    LogMessage(245, this.blockedRecords, "Error_MoveRecord_Template", "Error_MoveRecords_Template");
                    this.blockedRecords.Clear();
                }
                else if (this.warnedRecords != null && this.warnedRecords.Count > 0)
                {
                    LogDetail(145, this.warnedRecords, "Warning_MoveRecord_Template", "Warning_MoveRecords_Template", null);
                    this.warnedRecords.Clear();
                }
                // Checked-out and locked files are reported independently of each other and of the
                // record and hold messages.
                if (this.checkedOutFiles != null && this.checkedOutFiles.Count > 0)
                {
                    LogMessage(243, this.checkedOutFiles, "Error_MoveCheckedOutFile_Template", "Error_MoveCheckedOutFiles_Template");
                    this.checkedOutFiles.Clear();
                }
                if (this.lockedFiles != null && this.lockedFiles.Count > 0)
                {
                    LogMessage(244, this.lockedFiles, "Error_MoveLockedFile_Template", "Error_MoveLockedFiles_Template");
                    this.lockedFiles.Clear();
                }
            }
            /// <summary>
            /// Checks only Open on the source web for the user's login name. Returns false and adds
            /// one error when it is missing.
            /// </summary>
            internal bool ValidateSourceWebPermissions()
            {
                log.Debug("ValidateSourceWebPermissions()");
                EnsureValidating();
                bool isValid = true;
                string loginName = sourceContext.User.LoginName;
                if (!sourceContext.Web.DoesUserHavePermissions(loginName, SPBasePermissions.Open))
                {
                    log.Info("Validation failed - the user '{0}' does not have access to the source site '{1}'", loginName, sourceContext.Web.Url);
                    string message = Resources.Format("Error_AccessDenied_OpenSite_Template", Request.Culture, sourceContext.User.LoginName, sourceContext.Web.Url);
                    AddError(CopyMoveMessage.Error_AccessDenied_OpenSite, message);
                    isValid = false;
                }
                return isValid;
            }
            /// <summary>
            /// Mirrors the target check, using requiredSourcePermissions: on the folder item when
            /// there is one, otherwise on the list. The key names the operation; for example Move
            /// gives "Error_AccessDenied_MoveSourceFolder_Template".
            /// </summary>
            internal bool ValidateSourceFolderPermissions()
            {
                log.Debug("ValidateSourceFolderPermissions()");
                EnsureValidating();
                bool isValid = true;
                SPListItem folderItem = sourceContext.Folder.Item;
                string loginName = sourceContext.User.LoginName;
                if (folderItem != null && !folderItem.DoesUserHavePermissions(sourceContext.User, this.requiredSourcePermissions))
                {
                    log.Info("Validation failed - the user '{0}' does not have the required permissions '{1}' to access the source folder '{2}'", loginName, this.requiredSourcePermissions, sourceContext.Folder.ServerRelativeUrl
                       );
                    string message = string.Format(Resources.Format(string.Format("Error_AccessDenied_{0}SourceFolder_Template", Request.Operation), Request.Culture), sourceContext.Folder.ServerRelativeUrl);
                    AddError(CopyMoveMessage.Error_AccessDenied_SourceFolder, message);
                    isValid = false;
                }
                else if (folderItem == null && !sourceContext.List.DoesUserHavePermissions(sourceContext.User, this.requiredSourcePermissions))
                {
                    log.Info("Validation failed - the user '{0}' does not have the required permissions '{1}' to access the source list '{2}'", loginName, this.requiredSourcePermissions, sourceContext.List.RootFolder.ServerRelativeUrl
                       );
                    string message = string.Format(Resources.Format(string.Format("Error_AccessDenied_{0}SourceList_Template", Request.Operation), Request.Culture), sourceContext.Folder.ServerRelativeUrl);
                    AddError(CopyMoveMessage.Error_AccessDenied_SourceList, message);
                    isValid = false;
                }
                return isValid;
            }
            /// <summary>
            /// Public entry that calls EnsureValidating before the private ValidateFolder; the
            /// recursive calls go to the private method directly.
            /// </summary>
            internal FileValidationResult ValidateSourceFolder(SPFolder sourceFolder)
            {
                EnsureValidating();
                return ValidateFolder(sourceFolder);
            }
            /// <summary>
            /// When false is passed for a folder item, its contents are still validated if the
            /// IncludeSubfolders option is set.
            /// </summary>
            internal FileValidationResult ValidateSourceItem(SPListItem sourceItem, bool validateFolderContents = true)
            {
                EnsureValidating();
                return ValidateItem(sourceItem, validateFolderContents);
            }
            /// <summary>
            /// Source fields are collected only when WarnOnMetaDataLoss is set and the source and target lists
            /// differ; within one list the fields already match.
            /// </summary>
            internal override bool ValidateTargetList()
            {
                // The list type check uses the source list's base type. Field collection runs only
                // when that check passes.
                bool isSupported = ValidateTargetListType(sourceContext.List.BaseType);
                if (isSupported && Request.WarnOnMetaDataLoss && sourceContext.List.ID != TargetContext.List.ID)
                {
                    CollectSourceFields();
                }
                return isSupported;
            }
            /// <summary>
            /// Keeps only visible source fields that hold user data. It drops calculated, computed
            /// and workflow status fields, internal names beginning "_vti_", and fields with no
            /// value type, then passes the rest to ValidateListFields.
            /// </summary>
            private void CollectSourceFields()
            {
                List<FieldReference> fields = new List<FieldReference>();
                foreach (SPField field in sourceContext.List.Fields)
                {
                    if (!field.Hidden && field.Type != SPFieldType.Calculated && field.Type != SPFieldType.Computed && field.Type != SPFieldType.WorkflowStatus
                        && !field.InternalName.StartsWith("_vti_") && field.FieldValueType != null)
                    {
                        fields.Add(new FieldReference(field));
                    }
                }
                ValidateListFields(fields);
            }
            /// <summary>
            /// Runs the general permission check, then the file, folder or plain-item branch, then
            /// the Move-only record and hold checks, then the version, content type, list, required
            /// field and workflow checks. Error and Blocked end early.
            /// </summary>
            private FileValidationResult ValidateItem(SPListItem sourceItem, bool validateFolderContents)
            {
                // The count rises for files and folders too, but only the plain-item branch below
                // compares it with MaxItemCount.
                ValidatedItemCount++;
                // A non-Success result from the general item check stops here, before any file, folder,
                // record or hold checks.
                FileValidationResult itemResult = ValidateItemPermissions(sourceItem, validateFolderContents);
                if (itemResult != FileValidationResult.Success)
                {
                    return itemResult;
                }
                SPFile sourceFile = sourceItem.File;
                SPFile targetFile = null;
                FileValidationResult result = FileValidationResult.Success;
                if (sourceItem.FileSystemObjectType == SPFileSystemObjectType.Folder)
                {
                    // Folder contents are validated when asked for, or always when the IncludeSubfolders option
                    // is set.
                    if (validateFolderContents || Request.IncludeSubfolders)
                    {
                        result = ValidateFolder(sourceItem.Folder);
                    }
                }
                else if (sourceFile != null)
                {
                    result = ValidateFile(sourceFile, out targetFile);
                }
                else
                {
                    log.Debug("Validating source source item '{0}'", sourceItem.Url);
                    if (sourceContext.List.EnableAttachments)
                    {
                        // Attachments are counted only when the source list enables them.
                        ValidatedAttachmentCount += sourceItem.Attachments.Count;
                    }
                    int maxItemCount = Request.MaxItemCount;
                    // A limit of zero or less means no limit. With MaxItemCount 100, a plain item
                    // that pushes ValidatedItemCount to 101 returns Error.
                    if (maxItemCount > 0 && ValidatedItemCount > maxItemCount)
                    {
                        string message = Resources.Format("Error_TransactionItemCountExceeded_Template", Request.Culture, maxItemCount);
                        AddError(CopyMoveMessage.Error_TransactionItemCountExceeded, message);
                        return FileValidationResult.Error;
                    }
                }
                // FileValidationResult.Error and FileValidationResult.Blocked end validation of this item; FileValidationResult.Skip falls through so record, hold
                // and version checks still run.
                if (result == FileValidationResult.Error || result == FileValidationResult.Blocked)
                {
                    return result;
                }
                // For Move, restrictions containing "BlockDelete" lead to orphan or blocked
                // handling depending on the site's undeclaration setting. Any other non-empty
                // restriction value always becomes an orphan item, and a null or empty value adds
                // nothing.
                if (Request.Operation == CopyMoveOperation.Move && sourceItem.Properties.ContainsKey("ecm_RecordRestrictions"))
                {
                    log.Debug("Validating record restrictions for '{0}'", sourceItem.Url);
                    string restrictions = sourceItem.Properties["ecm_RecordRestrictions"] as string;
                    if (restrictions != null && restrictions.Contains("BlockDelete"))
                    {
                        // A missing property yields null, which matches neither setting and falls
                        // to the final else, so the item is blocked.
                        string undeclarationBy = (string)sourceContext.Site.RootWeb.AllProperties["ecm_siterecordundeclarationby"];
                        if ("AllListContributors".Equals(undeclarationBy, StringComparison.OrdinalIgnoreCase))
                        {
                            // With "AllListContributors", a user who can delete this item has it
                            // treated as an orphan; without that right, or with no user, it is
                            // blocked.
                            if (sourceContext.User != null && HasPermissions(sourceItem, SPBasePermissions.DeleteListItems))
                            {
                                AddOrphanItem(sourceItem);
                            }
                            else
                            {
                                AddBlockedItem(sourceItem);
                            }
                        }
                        else if ("OnlyAdmins".Equals(undeclarationBy, StringComparison.OrdinalIgnoreCase))
                        {
                            // With "OnlyAdmins", only a site admin or the system account gets
                            // orphan handling; everyone else is blocked.
                            if (sourceContext.User != null && (sourceContext.User.IsSiteAdmin || sourceContext.User.UserToken.IsSystemAccount))
                            {
                                AddOrphanItem(sourceItem);
                            }
                            else
                            {
                                AddBlockedItem(sourceItem);
                            }
                        }
                        else
                        {
                            AddBlockedItem(sourceItem);
                        }
                    }
                    else if (!string.IsNullOrEmpty(restrictions))
                    {
                        AddOrphanItem(sourceItem);
                    }
                }
                if (Request.Operation == CopyMoveOperation.Move && sourceItem.Properties.ContainsKey("ecm_ItemLockHolders"))
                {
                    string lockHolders = sourceItem.Properties["ecm_ItemLockHolders"] as string;
                    // Only a lock-holder value containing "_dlc_holds_lock" counts. Site admins
                    // have the item skipped, while other users have it recorded as held.
                    if (lockHolders != null && lockHolders.Contains("_dlc_holds_lock"))
                    {
                        if (sourceContext.User != null && sourceContext.User.IsSiteAdmin)
                        {
                            AddSkippedItem(sourceItem);
                        }
                        else
                        {
                            AddHeldItem(sourceItem);
                        }
                    }
                }
                // The version history check needs a target, the IncludeVersions and
                // WarnOnVersionHistoryLoss options, and versioning enabled on the source list.
                if (TargetContext != null && Request.IncludeVersions && Request.WarnOnVersionHistoryLoss && sourceContext.List.EnableVersioning)
                {
                    ValidateVersioning(sourceItem);
                }
                if (Request.WarnOnContentTypeLoss && TargetContext != null)
                {
                    SPContentType contentType = sourceItem.ContentType;
                    if (contentType != null)
                    {
                        ValidateContentTypes(contentType.Id, contentType.Name);
                    }
                }
                ValidateLists(sourceItem);
                if (TargetContext != null && Request.EnforceRequiredFieldValues)
                {
                    // targetFile is set only by ValidateFile. For folders and plain items it is
                    // null, so the required-field check always runs. For files, the check is
                    // skipped only when the target file exists and the action is AddAsNewVersion.
                    if (targetFile == null || !targetFile.Exists || Request.FileExistsAction != CopyMoveFileExistsAction.AddAsNewVersion)
                    {
                        ValidateItemRequiredFields(sourceContext.List, sourceItem);
                    }
                }
                if (Request.Operation == CopyMoveOperation.Move)
                {
                    ValidateWorkflows(sourceItem);
                }
                // A Skip result from ValidateFile or ValidateFolder reaches this line and is
                // returned as Success.
                return FileValidationResult.Success;
            }
            /// <summary>
            /// Runs in order: extension, exclusive lock flag, file count, size, check-out, then
            /// target checks. targetFile stays null unless ValidateTargetFile is reached.
            /// </summary>
            private FileValidationResult ValidateFile(SPFile sourceFile, out SPFile targetFile)
            {
                if (sourceFile == null)
                {
                    throw new ArgumentNullException("sourceFile");
                }
                log.Debug("Validating source file '{0}'", sourceFile.ServerRelativeUrl);
                targetFile = null;
                // A blocked extension skips the file with FileValidationResult.Skip; it is never counted toward the
                // file limit.
                if (!this.IsAllowedFileExtension(sourceFile.Name))
                {
                    AddRejectedFile(sourceFile);
                    return FileValidationResult.Skip;
                }
                // An exclusive lock on Move flags the file but does not stop its validation.
                if (Request.Operation == CopyMoveOperation.Move && sourceFile.LockType == SPFile.SPLockType.Exclusive)
                {
                    AddFlaggedFile(sourceFile);
                }
                // The count rises before the limit test. With MaxFileCount 50, the 51st file with
                // an allowed extension returns Error.
                ValidatedFileCount++;
                int maxFileCount = Request.MaxFileCount;
                FileValidationResult result;
                if (maxFileCount > 0 && ValidatedFileCount > maxFileCount)
                {
                    string message = Resources.Format("Error_TransactionFileCountExceeded_Template", Request.Culture, maxFileCount);
                    AddError(CopyMoveMessage.Error_TransactionFileCountExceeded, message);
                    return FileValidationResult.Error;
                }
                if (!ValidateFileSize(sourceFile))
                {
                    return FileValidationResult.Error;
                }
                // The check-out result is not used to stop here; validation goes on to the target
                // checks.
                ValidateFileCheckOut(sourceFile);
                result = FileValidationResult.Success;
                if (TargetContext != null)
                {
                    // The target URL comes from the request's URL mappings applied to the source
                    // server-relative URL.
                    string targetUrl = Request.UrlMappings.GetTargetUrl(sourceFile.ServerRelativeUrl);
                    log.Debug("Validating target file '{0}'", targetUrl);
                    FileReference fileEntry = new FileReference(sourceFile);
                    fileEntry.DisplayName = sourceFile.Url;
                    fileEntry.VersionId = CopyMoveProcessor.GetVersionId(sourceFile.Item);
                    // When Warn returns true, the file is skipped before any target file check,
                    // and targetFile stays null.
                    if (Warn(targetUrl, fileEntry))
                    {
                        return FileValidationResult.Skip;
                    }
                    // Fills targetFile, which ValidateItem later uses to decide on the
                    // required-field check.
                    result = ValidateTargetFile(targetUrl, out targetFile);
                    if (result != FileValidationResult.Success)
                    {
                        return result;
                    }
                    SPListItem fileItem = sourceFile.Item;
                    // Items whose content type id begins with this fixed prefix, including types
                    // derived from it, also go through ValidatePublishingPage.
                    if (fileItem.ContentTypeId.ToString().StartsWith("0x010100C568DB52D9D0A14D9B2FDCC96666E9F2007948130EC3DB064584E219954237AF39"))
                    {
                        ValidatePublishingPage(sourceFile, fileItem);
                    }
                }
                return result;
            }
            private FileValidationResult ValidateFolder(SPFolder sourceFolder)
            {
                // A new state per call keeps this folder's aggregated result separate from nested
                // folders. Owner gives its callbacks a reference to this processor.
                FolderValidationState state = new FolderValidationState();
                state.Owner = this;
                if (sourceFolder == null)
                {
                    throw new ArgumentNullException("sourceFolder");
                }
                log.Debug("Validating source folder '{0}'", sourceFolder.ServerRelativeUrl);
                SPListItem folderItem = sourceFolder.Item;
                // The starting folder, whose URL matches RootFolderUrl, is not counted toward the folder
                // limit.
                if (string.IsNullOrEmpty(Request.RootFolderUrl) || !Request.RootFolderUrl.Equals(sourceFolder.ServerRelativeUrl))
                {
                    ValidatedFolderCount++;
                }
                int maxFolderCount = Request.MaxFolderCount;
                // Same limit rule as files: zero or less means unlimited, and the count is tested
                // after it rises.
                if (maxFolderCount > 0 && ValidatedFolderCount > maxFolderCount)
                {
                    string message = Resources.Format("Error_TransactionFolderCountExceeded_Template", Request.Culture, maxFolderCount);
                    AddError(CopyMoveMessage.Error_TransactionFolderCountExceeded, message);
                    return FileValidationResult.Error;
                }
                if (TargetContext != null)
                {
                    string targetUrl = Request.UrlMappings.GetTargetUrl(sourceFolder.ServerRelativeUrl);
                    log.Debug("Validating target folder '{0}'", targetUrl);
                    // Runs for every source folder before the length and existence checks on the
                    // target URL.
                    ValidateFolderTarget(sourceFolder);
                    SPFolder targetFolder;
                    // A mapped target URL over 260 characters adds an error but returns Skip, so
                    // the folder's children are never enumerated.
                    if (targetUrl.Length > 260)
                    {
                        string message = string.Format(Resources.Format("Error_FolderTargetUrlTooLong_Template", Request.Culture), CopyMoveProcessor.GetVersionId(folderItem), CopyMoveProcessor.GetVersionLabel(folderItem));
                        AddError(CopyMoveMessage.Error_FolderTargetUrlTooLong, message);
                        return FileValidationResult.Skip;
                    }
                    targetFolder = TargetContext.Web.GetFolder(targetUrl);
                    // An existing target folder goes through ValidateTargetFolder's permission and
                    // link stub checks.
                    if (targetFolder.Exists)
                    {
                        base.ValidateTargetFolder(targetFolder);
                    }
                    else if (!TargetContext.List.EnableFolderCreation)
                    {
                        log.Debug("Folder creation is disabled for the list '{0}'", TargetContext.List.GetUrl());
                        bool canCreateFolder = false;
                        if (TargetContext.DocumentSet != null)
                        {
                            log.Debug("Target folder '{0}' is a document set", targetUrl);
                            SPContentTypeIdCollection allowedContentTypes = TargetContext.DocumentSet.GetAllowedContentTypes();
                            if (allowedContentTypes != null)
                            {
                                foreach (SPContentTypeId contentTypeId in allowedContentTypes)
                                {
                                    // Any content type derived from the built-in Folder type is
                                    // enough, so the search stops at the first match.
                                    if (contentTypeId.IsChildOf(SPBuiltInContentTypeId.Folder))
                                    {
                                        canCreateFolder = true;
                                        break;
                                    }
                                }
                            }
                        }
                        else if (TargetContext.VisibleFolderContentTypes.Count > 0)
                        {
                            canCreateFolder = true;
                        }
                        if (!canCreateFolder)
                        {
                            string message = Resources.Format("Error_TargetFolderCreationNotAllowed", Request.Culture);
                            AddError(CopyMoveMessage.Error_TargetFolderCreationNotAllowed, message);
                            return FileValidationResult.Error;
                        }
                    }
                }
                state.Result = FileValidationResult.Success;
                // The callbacks in state record each child's result in state.Result; sub-folders are
                // enumerated only when no child returned FileValidationResult.Error and the IncludeSubfolders option is set.
                iterator.EnumerateItems(sourceFolder, Request.Filter, state.ValidateChildItem);
                if (state.Result != FileValidationResult.Error && Request.IncludeSubfolders)
                {
                    log.Debug("Validating sub-folders in '{0}'", sourceFolder.ServerRelativeUrl);
                    iterator.EnumerateFolders(sourceFolder, state.ValidateChildFolder);
                }
                // Returns whatever the child callbacks left in state.Result, which starts as
                // Success when enumeration begins.
                return state.Result;
            }
        }
    }
}
