/*
 * Checks a copy, move or export target before any content is transferred, and carries the settings
 * of each transaction. BasicCopyItemTransaction stores one transaction's options, either checked
 * and resolved from a CopyMoveTransaction or copied from another transaction. TargetValidator
 * reads limits from the target context when it is built: maximum file size, remaining quota and
 * blocked extensions. Derived validators then call its Validate and Add methods for each list,
 * item and file. These only collect findings in private lists. EndValidation must run afterwards
 * to turn them into errors and warnings and empty the lists. The CODE_ANALYSIS symbol keeps the
 * SuppressMessage attributes below in effect, because that attribute is conditional on it.
 */
#define CODE_ANALYSIS

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Web.UI;
using Microsoft.SharePoint;
using AldaTec.Diagnostics;
using AldaTec.Platform;
using AldaTec.Platform.Deployment;
using AldaTec.Platform.Deployment.Model;
using AldaTec.Platform.ECM;
using AldaTec.Platform.Extensions;

namespace AldaTec.CopyMove
{
  /// <summary>
  /// Performs copy or move operations for files, folders and/or list items.
  /// </summary>
  public sealed partial class CopyMoveProcessor
  {
    #region Helper Classes
    private abstract partial class BasicCopyItemTransaction
    {
      /// <summary>
      /// Either the Id given in the settings or a new GUID in "N" format: 32 hex digits with no
      /// hyphens or braces.
      /// </summary>
      private readonly string id;
      private readonly CopyMoveOperation operation;
      /// <summary>
      /// Resolved once in the settings constructor, so Default combined with OverwriteFiles is
      /// already turned into Overwrite here.
      /// </summary>
      private readonly CopyMoveFileExistsAction fileExistsAction;
      private readonly string visualId;
      private readonly string sourceUrl;
      private readonly string targetUrl;
      private readonly string exportFilter;
      /// <summary>
      /// Holds the array reference from the settings, and the copy constructor passes that same
      /// reference on, so all copies share one array.
      /// </summary>
      private readonly string[] excludeProperties;
      private readonly bool haltOnWarning;
      private readonly bool includeTimestamps;
      private readonly bool includeUserInfo;
      private readonly bool includeVersions;
      private readonly bool includeSecurity;
      private readonly bool includeFolders;
      private readonly bool includeAttachments;

      internal string Id
      {
        get { return id; }
      }

      internal CopyMoveOperation Operation
      {
        get { return operation; }
      }

      internal string VisualId
      {
        get { return visualId; }
      }

      internal string SourceUrl
      {
        get { return this.sourceUrl; }
      }

      internal string TargetUrl
      {
        get { return this.targetUrl; }
      }

      internal string ExportFilter
      {
        get { return this.exportFilter; }
      }

      internal string[] ExcludeProperties
      {
        get { return this.excludeProperties; }
      }

      internal bool HaltOnWarning
      {
        get { return this.haltOnWarning; }
      }

      internal bool IncludeTimestamps
      {
        get { return this.includeTimestamps; }
      }

      internal bool IncludeUserInfo
      {
        get { return this.includeUserInfo; }
      }

      internal bool IncludeVersions
      {
        get { return this.includeVersions; }
      }

      internal bool IncludeSecurity
      {
        get { return this.includeSecurity; }
      }

      internal bool IncludeFolders
      {
        get { return this.includeFolders; }
      }

      internal bool IncludeAttachments
      {
        get { return this.includeAttachments; }
      }

      internal CopyMoveFileExistsAction FileExistsAction
      {
        get { return this.fileExistsAction; }
      }

      /// <summary>
      /// Each concrete transaction type builds its own TransactionContext from the processor
      /// settings.
      /// </summary>
      internal abstract TransactionContext CreateContext(CopyMoveSettings settings);

      /// <summary>
      /// Copies every field of an existing transaction as it stands, Id included, without checking
      /// the URLs again. The copy therefore keeps the source transaction's identity and resolved
      /// file-exists action.
      /// </summary>
      protected BasicCopyItemTransaction(BasicCopyItemTransaction transaction)
      {
        if (transaction == null) throw new ArgumentNullException("transaction");

        this.id = transaction.id;
        this.operation = transaction.operation;
        this.visualId = transaction.visualId;

        this.sourceUrl = transaction.sourceUrl;
        this.targetUrl = transaction.targetUrl;
        this.exportFilter = transaction.exportFilter;
        this.excludeProperties = transaction.excludeProperties;
        this.haltOnWarning = transaction.haltOnWarning;
        this.includeTimestamps = transaction.includeTimestamps;
        this.includeUserInfo = transaction.includeUserInfo;
        this.includeVersions = transaction.includeVersions;
        this.includeSecurity = transaction.includeSecurity;
        this.includeFolders = transaction.includeFolders;
        this.includeAttachments = transaction.includeAttachments;
        this.fileExistsAction = transaction.fileExistsAction;
      }

      /// <summary>
      /// Builds a transaction from user settings. It requires a SourceUrl, and requires a TargetUrl
      /// for every operation except Export, throwing CopyMoveException otherwise.
      /// </summary>
      protected BasicCopyItemTransaction(CopyMoveOperation operation, CopyMoveTransaction settings, string visualId)
      {
        // The Id fallback is chosen before the URL checks, so a transaction that fails validation
        // still never leaves here with an empty Id.
        id = !String.IsNullOrEmpty(settings.Id) ? settings.Id : Guid.NewGuid().ToString("N");

        if (String.IsNullOrEmpty(settings.SourceUrl))
        {
          throw new CopyMoveException("Missing value for transaction.SourceUrl");
        }

        // Export is the only operation allowed to have no target, so its TargetUrl may stay null
        // or empty.
        if (String.IsNullOrEmpty(settings.TargetUrl) && operation != CopyMoveOperation.Export)
        {
          throw new CopyMoveException("Missing value for transaction.TargetUrl");
        }

        this.operation = operation;
        this.visualId = visualId;

        this.sourceUrl = settings.SourceUrl;
        this.targetUrl = settings.TargetUrl;
        this.exportFilter = settings.ExportFilter;
        this.excludeProperties = settings.ExcludeProperties;
        this.haltOnWarning = settings.HaltOnWarning;
        this.includeTimestamps = settings.IncludeTimestamps;
        this.includeUserInfo = settings.IncludeUserInfo;
        this.includeVersions = settings.IncludeVersions;
        this.includeSecurity = settings.IncludeSecurity;
        this.includeFolders = settings.IncludeFolders;
        this.includeAttachments = settings.IncludeAttachments;

        // The older OverwriteFiles flag applies only when no explicit action was chosen. For
        // example, Default with OverwriteFiles true becomes Overwrite, while Skip with
        // OverwriteFiles true stays Skip.
        if (settings.FileExistsAction == CopyMoveFileExistsAction.Default && settings.OverwriteFiles)
        {
          this.fileExistsAction = CopyMoveFileExistsAction.Overwrite;
        }
        else
        {
          this.fileExistsAction = settings.FileExistsAction;
        }
      }
    }

    private abstract partial class TargetValidator : TransactionValidator
    {
      /// <summary>
      /// May be null. In that case the constructor leaves maxFileSize at 0, maxStorage at
      /// Int64.MaxValue and the blocked extension set empty.
      /// </summary>
      private readonly BRIRERELContext context;
      /// <summary>
      /// Entries are trimmed and lower-cased so that IsAllowedFileExtension can compare them with
      /// the lower-cased text after a file name's last dot.
      /// </summary>
      private readonly ISet<string> blockedFileExtensions = new HashSet<string>();
      /// <summary>
      /// The file lists below are filled during validation, and each one is reported and cleared in
      /// EndValidation. Files that were never checked in and files checked out by someone go into
      /// this same list.
      /// </summary>
      private readonly List<FileReference> checkedOutFiles = new List<FileReference>();
      private readonly List<FileReference> spLockedFiles = new List<FileReference>();
      private readonly List<FileReference> spOtherLockedFiles = new List<FileReference>();
      private readonly List<FileReference> inplaceRecordFiles = new List<FileReference>();
      private readonly List<FileReference> overwriteFiles = new List<FileReference>();
      private readonly List<ItemReference> majorHistoryItemWarnings = new List<ItemReference>();
      private readonly List<ItemReference> minorHistoryItemWarnings = new List<ItemReference>();
      private readonly List<ItemReference> majorHistoryWarnings = new List<ItemReference>();
      private readonly List<ContentTypeReference> missingContentTypeWarnings = new List<ContentTypeReference>();
      /// <summary>
      /// Target list fields that are absent. These are not reported by themselves; ValidateLists
      /// moves one into missingListFieldWarnings only when an item actually carries a value for it.
      /// </summary>
      private readonly List<FieldReference> missingListFields = new List<FieldReference>();
      private readonly List<FieldReference> missingListFieldWarnings = new List<FieldReference>();
      private readonly List<FieldReference> requiredFieldWarnings = new List<FieldReference>();
      private readonly List<FileReference> blockedFiles = new List<FileReference>();
      /// <summary>
      /// Keyed by target file URL. Every file aimed at a URL is stored, and only URLs with more
      /// than one file are reported as duplicates.
      /// </summary>
      private readonly Dictionary<string, List<FileReference>> duplicateTargetFiles = new Dictionary<string, List<FileReference>>();
      /// <summary>
      /// In bytes, converted from the web application's setting in the constructor.
      /// </summary>
      private readonly long maxFileSize;
      private readonly ILog _staticLog = LogManager.GetLogger();
      /// <summary>
      /// Int64.MaxValue stands for "no quota" and stays in place when there is no context or the
      /// site has no storage maximum.
      /// </summary>
      private readonly long maxStorage = Int64.MaxValue;

      private HashSet<string> targetFolders;
      /// <summary>
      /// Cleared after listing checked-out files throws an SPException. From then on, this
      /// validator skips the checked-out check for every later file.
      /// </summary>
      private bool mayHaveWebAppPolicies = true;
      /// <summary>
      /// Loaded once from the target folder on first use. An empty collection means the folder
      /// places no restriction.
      /// </summary>
      private SPContentTypeIdCollection allowedContentTypes;
      /// <summary>
      /// The folder's column default values, loaded once by HasDefaultMetadata and reused for every
      /// field check.
      /// </summary>
      private Pair[] defaultMetadata;
      private int validatedFolderCount, validatedFileCount;
      private long validatedFilesSize;
      private int validatedItemCount, validatedAttachmentCount;

      [SuppressMessage("SPCAF.Rules.SecurityGroup", "SPC020201:DoNotUpdateBlockedFileExtensions", Justification = "CopyMove does not update the list of blocked file extensions. it only enumerates them. SPCAF Bug?")]
      protected TargetValidator(ProcessorSettings settings, BRIRERELContext context) : base(settings)
      {
        this.context = context;

        if (context != null)
        {
          // MaximumFileSize is given in megabytes. For example, 250 becomes 250 * 1024 * 1024 =
          // 262,144,000 bytes.
          maxFileSize = (context.Site.WebApplication.MaximumFileSize * 1024) * 1024;

          // REASON FOR IGNORING SESSION VALUE
          // CopyMove may operate with a SPSite object referencing a different site collection than the source site collection
          // This prevents you from testing the the site collection usage with the Session value incorrectly.
          if (context.Site.Quota.StorageMaximumLevel > 0)
          {
            // Remaining space is the quota minus current usage. For example, 10,000 minus 4,000
            // leaves 6,000. The result is zero or negative when usage already reaches the quota.
            maxStorage = context.Site.Quota.StorageMaximumLevel - context.Site.Usage.Storage;
          }

          // Normalising each entry lets "EXE " and "exe" count as one blocked extension.
          foreach (string extension in context.WebApplication.BlockedFileExtensions)
          {
            string blockedExtension = extension.Trim().ToLower();
            if (!blockedFileExtensions.Contains(blockedExtension))
            {
              blockedFileExtensions.Add(blockedExtension);
            }
          }
        }
      }

      protected BRIRERELContext Context
      {
        get { return context; }
      }

      protected long MaxFileSize
      {
        get { return maxFileSize; }
      }

      protected long MaxAvailableStorage
      {
        get { return maxStorage; }
      }

      /// <summary>
      /// returns validated folder count
      /// </summary>
      public int ValidatedFolderCount
      {
        get { return validatedFolderCount; }
        protected set { validatedFolderCount = value; }
      }

      /// <summary>
      /// returns validated file count
      /// </summary>
      public int ValidatedFileCount
      {
        get { return validatedFileCount; }
        protected set { validatedFileCount = value; }
      }

      /// <summary>
      /// returns validated file size
      /// </summary>
      public long ValidatedFilesSize
      {
        get { return validatedFilesSize; }
        protected set { validatedFilesSize = value; }
      }

      /// <summary>
      /// returns validated item count
      /// </summary>
      public int ValidatedItemCount
      {
        get { return validatedItemCount; }
        protected set { validatedItemCount = value; }
      }

      /// <summary>
      /// returns validated attachment count
      /// </summary>
      public int ValidatedAttachmentCount
      {
        get { return validatedAttachmentCount; }
        protected set { validatedAttachmentCount = value; }
      }

      /// <summary>
      /// Adds an incompatibility error and returns false when the target list's base type differs
      /// from the source's, for example a document library versus a generic list. EnsureValidating
      /// runs first so the error is recorded inside an active validation.
      /// </summary>
      protected bool ValidateTargetListType(SPBaseType baseType)
      {
        _staticLog.Debug("ValidateTargetListType()");

        EnsureValidating();

        if (Context.List.BaseType != baseType)
        {
          AddError(CopyMoveMessage.Error_IncompatibleTargetList, Resources.Format("Error_IncompatibleTargetList", Settings.Culture));
          return false;
        }

        return true;
      }

      /// <summary>
      /// Records each source field that the target list has by neither id nor title. These become
      /// warnings later only through ValidateLists.
      /// </summary>
      protected void ValidateListFields(IEnumerable<FieldReference> fields)
      {
        var targetFields = Context.List.Fields;
        foreach (var field in fields)
        {
          // Looks the field up by id first and falls back to its title, so a field counts as
          // missing only when both lookups fail.
          if (((targetFields.Contains(field.Id) ? targetFields[field.Id] : null) ?? targetFields.TryGetField(field.Title)) == null)
          {
            missingListFields.Add(field);
          }
        }
      }

      /// <summary>
      /// Records the content type as a missing-type warning when the target cannot take it, keeping
      /// each reference only once.
      /// </summary>
      protected void ValidateContentTypes(SPContentTypeId id, string name)
      {
        bool found = HasTargetContentType(id, name);

        // cannot create new folders
        if (found && id.Parent == SPBuiltInContentTypeId.Folder &&
            Context.List.EnableFolderCreation == false) found = false;

        if (!found)
        {
          var warning = new ContentTypeReference(id, name);
          if (!missingContentTypeWarnings.Contains(warning))
          {
            missingContentTypeWarnings.Add(warning);
          }
        }
      }

      /// <summary>
      /// Promotes a missing target field to a warning once any source item has a non-empty value
      /// for it. This means empty unmapped fields produce no warning.
      /// </summary>
      protected void ValidateLists(SPListItem item)
      {
        if (missingListFields == null) return;

        foreach (var fieldInfo in missingListFields)
        {
          if (missingListFieldWarnings.Contains(fieldInfo)) continue;

          object value = null;
          try
          {
            // Any exception reading the field is swallowed and treated as "no value", so the field
            // stays unwarned for this item.
            value = item[fieldInfo.InternalName];
          }
          catch(Exception)
          {
          }
          if (value != null && value.ToString() != "")
          {
            missingListFieldWarnings.Add(fieldInfo);
          }
        }
      }

      /// <summary>
      /// Same check for an exported item element, reading the field values of its last version
      /// only.
      /// </summary>
      protected void ValidateLists(BRIRERELListItemElement item)
      {
        if (missingListFields == null) return;

        foreach (var fieldInfo in missingListFields)
        {
          if (missingListFieldWarnings.Contains(fieldInfo)) continue;

          // Versions is indexed from zero, so Count - 1 is the newest version.
          int lastVersionIndex = item.Versions.Count;
          var lastVersion = item.Versions[lastVersionIndex - 1];
          var valueElement = lastVersion.Fields[fieldInfo.InternalName];
          if (valueElement != null && valueElement.ValueStr != "")
          {
            missingListFieldWarnings.Add(fieldInfo);
          }
        }
      }

      /// <summary>
      /// Finds required fields of the target content type that the item's newest version leaves
      /// empty. Each is recorded once by internal name.
      /// </summary>
      protected void ValidateItemRequiredFields(BRIRERELListElement list, BRIRERELListItemElement item)
      {
        var lastVersion = item.Versions.Last();

        // get required field names
        foreach (var field in FindTargetContentType(
          lastVersion.ContentTypeId, lastVersion.ContentType))
        {
          // A field is skipped when it has a column default, a folder default, or is excluded or
          // listed as a default field in the settings, because the target will fill or ignore it.
          if (!String.IsNullOrEmpty(field.DefaultValue) || HasDefaultMetadata(field.InternalName)) continue;
          if (Settings.ExcludeProperties != null &&
              Settings.ExcludeProperties.Contains(field.InternalName)) continue;
          if (Settings.DefaultFieldNames != null &&
              Settings.DefaultFieldNames.Contains(field.InternalName)) continue;

          var lastItemVersion = item.Versions.Last();
          BRIRERELFieldValueElement valueElement = null;
          if (lastItemVersion.HasFields)
          {
            valueElement = lastItemVersion.Fields[field.InternalName];
          }

          // A value element that is missing or holds an empty string both count as no value.
          if (valueElement == null || valueElement.ValueStr == "")
          {
            _staticLog.Debug("Missing required value for target field '{0}'", field.InternalName);

            // Deduplicates by internal name, so many items lacking the same field add only one
            // warning.
            var fieldInfo = requiredFieldWarnings.Find(fi => fi.InternalName == field.InternalName);
            if (fieldInfo == null)
            {
              requiredFieldWarnings.Add(new FieldReference(field));
            }
          }
        }
      }

      /// <summary>
      /// Live-item version of the required-field check. It looks the field up on the given list by
      /// internal name, then by title.
      /// </summary>
      protected void ValidateItemRequiredFields(SPList list, SPListItem item)
      {
        SPContentTypeId ctId = item.ContentTypeId;
        // An item with an empty content type id only logs a warning and is not checked for
        // required fields.
        if (ctId == SPContentTypeId.Empty)
        {
          _staticLog.Warn("Source item '{0}' has empty Content Type id");
          return;
        }

        string ctName = null;
        if (item.ContentType != null)
        {
          ctName = item.ContentType.Name;
        }
        foreach (var field in FindTargetContentType(ctId.ToString(), ctName))
        {
          if (!String.IsNullOrEmpty(field.DefaultValue) || HasDefaultMetadata(field.InternalName)) continue;
          if (Settings.ExcludeProperties != null &&
              Settings.ExcludeProperties.Contains(field.InternalName)) continue;
          if (Settings.DefaultFieldNames != null &&
              Settings.DefaultFieldNames.Contains(field.InternalName)) continue;

          SPField targetField = list.Fields.TryGetField(field.InternalName);
          if (targetField == null)
          {
            targetField = list.Fields.TryGetField(field.Title);
          }

          // The value counts as missing when the list has no such field, the item value is null,
          // or it converts to an empty string.
          if (targetField == null || item[targetField.Id] == null || (item[targetField.Id].ToString() == ""))
          {
          _staticLog.Debug("Missing required value for target field '{0}'", field.InternalName);

          if (requiredFieldWarnings.Find(fi => fi.InternalName == field.InternalName) == null)
          {
            requiredFieldWarnings.Add(new FieldReference(field));
          }
          }
        }
      }

      /// <summary>
      /// Runs the checks in this order: URL length, then never-checked-in files, then any existing
      /// file. It returns Error, Skip or Success. Problems found with an existing file are only
      /// recorded, and the result is still Success. targetFile is set by GetFile even when no file
      /// exists there.
      /// </summary>
      protected FileValidationResult ValidateTargetFile(string targetFileTargetUrl, out SPFile targetFile)
      {
        targetFile = null;

        // URL
        if (targetFileTargetUrl.Length > 260)
        {
          string message = String.Format(
            Resources.Format("Error_FileTargetUrlTooLong_Template", Settings.Culture),
            targetFileTargetUrl);
          AddError(CopyMoveMessage.Error_FileTargetUrlTooLong, message);

          return FileValidationResult.Error;
        }

        // checked out
        var list = Context.List as SPDocumentLibrary;
        if (list != null && mayHaveWebAppPolicies)
        {
          try
          {
            // A target URL matches when it ends with the checked-out file's URL, compared without
            // regard to case.
            foreach (SPCheckedOutFile file in list.CheckedOutFiles)
            {
              if (targetFileTargetUrl.EndsWith(file.Url, StringComparison.OrdinalIgnoreCase))
              {
                _staticLog.Debug(
                  "Target file validation error - the file '{0}' was never checked in and cannot be overwritten", file.Url);
                checkedOutFiles.Add(new FileReference(file));
                return FileValidationResult.Error;
              }
            }
          }
          catch (SPException ex)
          {
            _staticLog.Warn(ex.Message, ex);

            // User doesn't have permission to view folder (Browse Directories) Exception
            mayHaveWebAppPolicies = false;
          }
        }

        targetFile = Context.Web.GetFile(targetFileTargetUrl);
        if (targetFile != null && targetFile.Exists)
        {
          // With Skip, the existing file is left alone, so the delete, lock and record checks
          // below are not needed.
          if (Settings.FileExistsAction == CopyMoveFileExistsAction.Skip)
          {
            // Do not need to check the overwrite permission if setting to skip duplicate files.
            return FileValidationResult.Skip;
          }
          targetFile = ValidateOverwriteFile(targetFile);
        }

        return FileValidationResult.Success;
      }

      /// <summary>
      /// Takes the text after the last dot, trimmed and lower-cased. "Report.EXE " gives "exe" and
      /// "a.tar.gz" gives "gz". A name with no dot, or with its only dot first as in ".config", is
      /// allowed.
      /// </summary>
      protected virtual bool IsAllowedFileExtension(string fileName)
      {
        int index = fileName.LastIndexOf('.');
        if (index > 0)
        {
          string extension = fileName.Substring(index + 1).Trim().ToLower();
          if (blockedFileExtensions.Contains(extension))
          {
            return false;
          }
        }

        return true;
      }

      /// <summary>
      /// Puts an existing target file into the first category that applies, checked in this order:
      /// no delete permission, locked, declared record, checked out, otherwise plain overwrite.
      /// </summary>
      private SPFile ValidateOverwriteFile(SPFile targetFile)
      {
        SPListItem item = targetFile.Item;

        // no delete permissions
        if (!item.DoesUserHavePermissions(Context.User, SPBasePermissions.DeleteListItems))
        {
          // Without view permission, AddProtectedFile leaves out the version id and records only
          // the label.
          if (!item.DoesUserHavePermissions(Context.User, SPBasePermissions.ViewListItems))
          {
            AddProtectedFile(targetFile, false);
          }
          else
          {
            AddProtectedFile(targetFile, true);
          }
        }
        // locked
        else if (targetFile.LockType != SPFile.SPLockType.None)
        {
          AddLockedFile(targetFile);
        }
        // In-place record
        else if (item.IsDeclaredAsRecord())
        {
          AddIrmFile(targetFile);
        }
        // checked out
        else if (targetFile.CheckOutType != SPFile.SPCheckOutType.None)
        {
          AddCheckedOutFile(targetFile);
        }
        // Just Overwrite
        else
        {
          AddOverwriteFile(targetFile);
        }

        return targetFile;
      }

      /// <summary>
      /// Returns the required fields that are not from the base type, on the target content type
      /// matched for a source type. An empty list is returned when none is found.
      /// </summary>
      [SuppressMessage("SPCAF.Rules.BestPracticesGroup", "SPC055201:ConsiderBestMatchForContentTypesRetrieval", Justification = "By design to support mapping content types by name or id across site collections.")]
      private IEnumerable<SPField> FindTargetContentType(string ctId, string ctName)
      {
        var reqFields = new List<SPField>();
        SPContentType ct = null;

        // check for content type mapping configuration
        foreach (BRIRERELContentTypeMapping ctMapping in Settings.ContentTypeMappings)
        {
          if (ctMapping.SourceContentType.Equals(ctId, StringComparison.OrdinalIgnoreCase) ||
              ctMapping.SourceContentType.Equals(ctName, StringComparison.OrdinalIgnoreCase))
          {
            // A mapping target that begins with the Item content type id ("0x01") is read as an
            // id, and anything else as a content type name.
            if (ctMapping.TargetContentType.StartsWith(SPBuiltInContentTypeId.Item.ToString(), StringComparison.OrdinalIgnoreCase))
            {
              ct = Context.List.ContentTypes[new SPContentTypeId(ctMapping.TargetContentType)];
            }
            else
            {
              ct = Context.List.ContentTypes[ctMapping.TargetContentType];
            }
          }
        }

        // to mitigate between-site-collection mismatches in content type ids:
        //    1) try to find a content type by the source name
        //    2) failing that, try to find a content type matching the source id
        if (ct == null)
        {
          // Without a mapping, the name is preferred. The id is used, as a best match, only when
          // the source name is empty.
          if (!String.IsNullOrEmpty(ctName))
          {
            ct = Context.List.ContentTypes[ctName];
          }
          else if (!String.IsNullOrEmpty(ctId))
          {
            var id = Context.List.ContentTypes.BestMatch(ctId);
            ct = Context.List.ContentTypes[id];
          }
        }

        // The parent check looks only one level up, so only types derived directly from Document
        // Set skip the folder's allowed-type filter.
        bool isDocumentSetContentType = new SPContentTypeId(ctId).Parent.Equals(SPBuiltInContentTypeId.DocumentSet);

        // honor the filter of allowed content types set on the target folder
        if (ct != null && !isDocumentSetContentType)
        {
          if(allowedContentTypes == null)
          {
            allowedContentTypes = Context.Folder.GetAllowedContentTypes();
            if(allowedContentTypes == null)
            {
              allowedContentTypes = new SPContentTypeIdCollection();
            }
          }

          if (allowedContentTypes.Count > 0)
          {
            // A type is accepted when it or its direct parent is allowed. Otherwise it is swapped
            // for the allowed type that best matches its id, and that type's fields are checked
            // instead.
            if (!(allowedContentTypes.Contains(ct.Id.Parent) || allowedContentTypes.Contains(ct.Id)))
            {
              var bestContentTypeMatch = allowedContentTypes.BestMatch(ct.Id);
              ct = Context.List.ContentTypes[bestContentTypeMatch];
            }
          }
        }

        if(ct != null)
        {
          foreach (SPField field in ct.Fields)
          {
            if (!field.FromBaseType && field.Required)
            {
              reqFields.Add(field);
            }
          }
        }

        return reqFields;
      }

      /// <summary>
      /// Checks case-insensitively whether the target folder supplies a column default for the
      /// field. It uses the list's root folder when the context has no folder.
      /// </summary>
      private bool HasDefaultMetadata(string fieldInternalName)
      {
        if (defaultMetadata == null)
        {
          string folderUrl;

          if (Context.Folder != null)
          {
            folderUrl = Context.Folder.ServerRelativeUrl;
          }
          else
          {
            // Root Folder
            folderUrl = Context.List.RootFolder.ServerRelativeUrl;
          }

          var defaults = new BRIRERELMetadataDefaults(Context.Web, Context.List);
          defaultMetadata = defaults.GetDefaultMetadata(folderUrl);
        }

        foreach (Pair pair in defaultMetadata)
        {
          if (fieldInternalName.Equals(pair.First.ToString(), StringComparison.OrdinalIgnoreCase))
          {
            return true;
          }
        }

        return false;
      }

      /// <summary>
      /// Builds an item reference carrying the version id and label that the history warnings
      /// report.
      /// </summary>
      protected ItemReference GetCopyMoveItemInfo(SPListItem item)
      {
        return new ItemReference(item)
          {
            VersionId = GetVersionId(item),
            VersionLabel = GetVersionLabel(item)
          };
      }

      protected FileReference GetLockedFileInfo(SPFile file)
      {
        SPListItem item = file.Item;
        return new FileReference(file)
          {
            VersionId = GetVersionId(item),
            VersionLabel = GetVersionLabel(item)
          };
      }

      /// <summary>
      /// The three history warning methods differ only in the list they fill. Each list is reported
      /// under its own message in EndValidation.
      /// </summary>
      protected void AddMajorHistoryItemWarning(int code, string id, string versionId, string versionLabel)
      {
        var info = new ItemReference(code, id);
        info.VersionId = versionId;
        info.VersionLabel = versionLabel;
        majorHistoryItemWarnings.Add(info);
      }

      protected void AddMinorHistoryItemWarning(int code, string id, string versionId, string versionLabel)
      {
        var info = new ItemReference(code, id);
        info.VersionId = versionId;
        info.VersionLabel = versionLabel;
        minorHistoryItemWarnings.Add(info);
      }

      protected void AddMajorHistoryWarning(int code, string id, string versionId, string versionLabel)
      {
        var info = new ItemReference(code, id);
        info.VersionId = versionId;
        info.VersionLabel = versionLabel;
        majorHistoryWarnings.Add(info);
      }

      /// <summary>
      /// Returns true if the target file url was already registered, false if new
      /// </summary>
      protected bool Warn(string targetFileUrl, FileReference file)
      {
        List<FileReference> warnings = null;

        if (duplicateTargetFiles.TryGetValue(targetFileUrl, out warnings))
        {
          warnings.Add(file);
          return true;
        }

        warnings = new List<FileReference>();
        warnings.Add(file);
        duplicateTargetFiles.Add(targetFileUrl, warnings);

        return false;
      }

      /// <summary>
      /// Does not raise an exception. It only queues the file as blocked, and EndValidation reports
      /// it.
      /// </summary>
      protected void Throw(FileReference file)
      {
        blockedFiles.Add(file);
      }

      /// <summary>
      /// Every protected file goes into spLockedFiles. The version label is always set, and the
      /// version id only when item is true.
      /// </summary>
      private void AddProtectedFile(SPFile file, bool item)
      {
        var info = new FileReference(file);
        if (item)
        {
          info.VersionId = GetVersionId(file.Item);
        }

        info.VersionLabel = GetVersionLabel(file.Item);
        spLockedFiles.Add(info);
      }

      private void AddCheckedOutFile(SPFile file)
      {
        checkedOutFiles.Add(GetLockedFileInfo(file));
      }

      private void AddIrmFile(SPFile file)
      {
        inplaceRecordFiles.Add(GetLockedFileInfo(file));
      }

      private void AddLockedFile(SPFile file)
      {
        spOtherLockedFiles.Add(GetLockedFileInfo(file));
      }

      private void AddOverwriteFile(SPFile file)
      {
        overwriteFiles.Add(GetLockedFileInfo(file));
      }

      /// <summary>
      /// Reports each non-empty list after the base class finishes, then clears it so a later round
      /// starts empty. The file lists become errors; overwrite, history, content type and field
      /// findings become details.
      /// </summary>
      internal override void EndValidation()
      {
        base.EndValidation();

        if (blockedFiles != null && blockedFiles.Count > 0)
        {
          LogMessage(258, blockedFiles, "Error_BlockedFile_Template", "Error_BlockedFiles_Template");
          blockedFiles.Clear();
        }

        if (spLockedFiles != null && spLockedFiles.Count > 0)
        {
          LogMessage(221, spLockedFiles, "Error_OverwriteProtectedFile_Template", "Error_OverwriteProtectedFiles_Template");
          spLockedFiles.Clear();
        }

        if (checkedOutFiles != null && checkedOutFiles.Count > 0)
        {
          LogMessage(240, checkedOutFiles, "Error_OverwriteCheckedOutFile_Template", "Error_OverwriteCheckedOutFiles_Template");
          checkedOutFiles.Clear();
        }

        if (spOtherLockedFiles != null && spOtherLockedFiles.Count > 0)
        {
          LogMessage(241, spOtherLockedFiles, "Error_OverwriteLockedFile_Template", "Error_OverwriteLockedFiles_Template");
          spOtherLockedFiles.Clear();
        }

        if (inplaceRecordFiles != null && inplaceRecordFiles.Count > 0)
        {
          LogMessage(242, inplaceRecordFiles, "Error_OverwriteInPlaceRecord_Template", "Error_OverwriteInPlaceRecords_Template");
          inplaceRecordFiles.Clear();
        }

        // Only URLs with more than one file produce a message. The whole dictionary is cleared
        // afterwards either way.
        foreach(string key in duplicateTargetFiles.Keys)
        {
          List<FileReference> files = duplicateTargetFiles[key];
          if (files.Count > 1)
          {
            LogMessage(249, files, "Error_DuplicateTargetFiles_Template", "Error_DuplicateTargetFiles_Template");
          }
        }
        duplicateTargetFiles.Clear();

        if (overwriteFiles != null && overwriteFiles.Count > 0)
        {
          int warningCode;
          // The code depends on the count: one overwritten file gives 101, and two or more give
          // 102.
          if (overwriteFiles.Count == 1)
          {
            warningCode = 101;
          }
          else
          {
            warningCode = 102;
          }
          LogDetail(warningCode, overwriteFiles, "Warning_OverwriteFile_Template", "Warning_OverwriteFiles_Template", null);
          overwriteFiles.Clear();
        }

        if (majorHistoryItemWarnings != null && majorHistoryItemWarnings.Count > 0)
        {
          LogDetail(110, majorHistoryItemWarnings, "Warning_ItemWithLossOfMajorVersionHistory_Template",
            "Warning_ItemsWithLossOfMajorVersionHistory_Template", null);
          majorHistoryItemWarnings.Clear();
        }

        if (minorHistoryItemWarnings != null && minorHistoryItemWarnings.Count > 0)
        {
          LogDetail(111, minorHistoryItemWarnings, "Warning_ItemWithLossOfMinorVersionHistory_Template",
            "Warning_ItemsWithLossOfMinorVersionHistory_Template", null);
          minorHistoryItemWarnings.Clear();
        }

        if (majorHistoryWarnings != null && majorHistoryWarnings.Count > 0)
        {
          // The list's major version limit is passed as an extra value for the message template.
          LogDetail(116, majorHistoryWarnings, "Warning_ItemWithLossOfPartialMajorVersionHistory_Template",
            "Warning_ItemsWithLossOfPartialMajorVersionHistory_Template", Context.List.MajorVersionLimit);
          majorHistoryWarnings.Clear();
        }

        if (missingContentTypeWarnings != null && missingContentTypeWarnings.Count > 0)
        {
          LogDetail(112, missingContentTypeWarnings, "Warning_MissingContentType_Template",
            "Warning_MissingContentTypes_Template", null);
          missingContentTypeWarnings.Clear();
        }

        if (missingListFieldWarnings != null && missingListFieldWarnings.Count > 0)
        {
          LogDetail(113, missingListFieldWarnings, "Warning_MissingListField_Template",
            "Warning_MissingListFields_Template", null);
          missingListFieldWarnings.Clear();
        }

        // Unlike the grouped messages above, each missing required field becomes its own error.
        if (requiredFieldWarnings != null && requiredFieldWarnings.Count > 0)
        {
          foreach (var warning in requiredFieldWarnings)
          {
            AddError(CopyMoveMessage.Error_MissingRequiredField, warning, "Error_MissingRequiredField_Template");
          }
          requiredFieldWarnings.Clear();
        }
      }
      /// <summary>
      /// Derived validators implement the list-level checks, for example by calling
      /// ValidateTargetListType with the base type they need.
      /// </summary>
      internal abstract bool ValidateTargetList();
    }
    #endregion
  }
}
