/*
 * Checks source content against a copy or move target before the transfer runs. It records errors
 * that stop it and warnings that let it go ahead, and it sums running totals that are checked
 * against the request's limits. One validator works on live list items and files, and a second
 * works on BRIRERELListItemElement objects; both use the same target context and shared helpers
 * such as AddError. Field, content type, item and file references turn a message's subject into
 * display text and message data. TransactionValidator needs BeginValidation before any checks, and
 * Errors or Warnings can be read only after EndValidation.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Publishing;
using Microsoft.SharePoint.Utilities;
using AldaTec.Collections.Generic;
using AldaTec.CopyMove.Internal;
using AldaTec.Diagnostics;
using AldaTec.Platform;
using AldaTec.Platform.Deployment.Model;
using AldaTec.Platform.Extensions;
using AldaTec.Text;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AldaTec.CopyMove
{
	public sealed partial class CopyMoveProcessor
	{
		private sealed partial class PackageProcessor : CopyMoveProcessor.TargetValidator
		{
			/// <summary>
			/// A target site without publishing is an error and ends the check. Otherwise the
			/// page's layout value is parsed, and a layout the target lacks gives only a warning,
			/// so the page can still be transferred.
			/// </summary>
			private void ValidatePublishingPage(SPFile file, SPListItem item)
			{
				this.log.Debug("Validating Publishing Page", new object[0]);
				string pageLayout;
				if (!PublishingWeb.IsPublishingWeb(TargetContext.Web))
				{
					string message = string.Format(Resources.Format("Error_TargetSiteNoPublishing_Template", Request.Culture, new object[0]), new object[]
					{
						CopyMoveProcessor.GetVersionId(item),
						file.ServerRelativeUrl,
						TargetContext.Web.Url,
						TargetContext.Web.Title
					});
					base.AddError(CopyMoveMessage.Error_TargetSiteNoPublishing, message);
					return;
				}
				// This is a direct cast, so a non-string property value throws, while a missing
				// property gives null and skips the layout check.
				pageLayout = (string)file.Properties["PublishingPageLayout"];
				if (!string.IsNullOrEmpty(pageLayout))
				{
					int slashIndex = pageLayout.LastIndexOf('/');
					int commaIndex = pageLayout.LastIndexOf(',');
					// The check is skipped when there is no comma, or when the last comma comes
					// before the last slash. For "/x/L.aspx, T", slashIndex is 2 and commaIndex is
					// 9.
					if (commaIndex > slashIndex)
					{
						// Continuing the example, length is 9 - 2 - 1 = 6, so layoutName is
						// "L.aspx" and layoutTitle is "T" after Trim.
						int length = commaIndex - slashIndex - 1;
						string layoutName = pageLayout.Substring(slashIndex + 1, length);
						string layoutTitle = pageLayout.Substring(commaIndex + 1).Trim();
						if (PublishingWeb.GetPublishingWeb(TargetContext.Web).GetPageLayout(layoutName) == null)
						{
							string warning = string.Format(Resources.Format("Warning_LossOfPageLayout_Template", Request.Culture, new object[0]), new object[]
							{
								layoutTitle,
								CopyMoveProcessor.GetVersionId(item),
								CopyMoveProcessor.GetVersionLabel(item),
								TargetContext.Web.Url,
								TargetContext.Web.Title
							});
							this.AddWarning(CopyMoveMessage.Warning_LossOfPageLayout, warning);
						}
					}
				}
			}

			/// <summary>
			/// The first two branches are exclusive. Losing all history comes first; minor-version
			/// loss is tested only when the item keeps its history. The version limit check then
			/// runs on its own and can add a second warning for the same item.
			/// </summary>
			private void ValidateVersioning(SPListItem item)
			{
				if (this.sourceContext.List.EnableVersioning && !TargetContext.List.EnableVersioning && item.Versions.Count > 1)
				{
					this.AddMajorHistoryItemWarning(item.ID, item.Url, CopyMoveProcessor.GetVersionId(item), CopyMoveProcessor.GetVersionLabel(item));
				}
				else if (this.sourceContext.List.EnableMinorVersions && TargetContext.List.EnableVersioning && !TargetContext.List.EnableMinorVersions)
				{
					SPListItemVersionCollection versions = item.Versions;
					bool hasMinorVersions = false;
					foreach (object version in versions)
					{
						// A label that does not end in ".0" counts as minor, and the first one
						// found is enough to warn.
						if (!((SPListItemVersion)version).VersionLabel.EndsWith(".0"))
						{
							hasMinorVersions = true;
							break;
						}
					}
					if (hasMinorVersions)
					{
						this.AddMinorHistoryItemWarning(item.ID, item.Url, CopyMoveProcessor.GetVersionId(item), CopyMoveProcessor.GetVersionLabel(item));
					}
				}
				if (this.sourceContext.List.EnableVersioning && TargetContext.List.EnableVersioning && TargetContext.List.MajorVersionLimit > 0)
				{
					SPListItemVersionCollection allVersions = item.Versions;
					// Labels are scanned only when the total version count already exceeds the
					// target limit.
					if (allVersions.Count > TargetContext.List.MajorVersionLimit)
					{
						// The count starts at 1 and adds one for each label ending in ".0". With
						// limit 2 and versions 1.0, 1.1 and 2.0, it reaches 3, which is above 2,
						// so a warning is added.
						int majorVersionCount = 1;
						foreach (object version in allVersions)
						{
							if (((SPListItemVersion)version).VersionLabel.EndsWith(".0"))
							{
								majorVersionCount++;
							}
						}
						if (majorVersionCount > TargetContext.List.MajorVersionLimit)
						{
							this.AddMajorHistoryWarning(item.ID, item.Url, CopyMoveProcessor.GetVersionId(item), CopyMoveProcessor.GetVersionLabel(item));
						}
					}
				}
			}

			/// <summary>
			/// The WorkflowStatus field ids are gathered into secondaryIds once, from the source
			/// list on the first call. Later items reuse that cached set.
			/// </summary>
			private void ValidateWorkflows(SPListItem item)
			{
				if (this.secondaryIds == null)
				{
					this.secondaryIds = new GuidList();
					foreach (SPField field in this.sourceContext.List.Fields)
					{
						if (field.Type == SPFieldType.WorkflowStatus)
						{
							this.secondaryIds.Add(field.Id);
						}
					}
				}
				foreach (Guid fieldId in this.secondaryIds)
				{
					// Values that are not strings become null and are ignored. Only non-empty
					// values other than "4" and "5" add the item's UniqueId to collectedIds, which
					// is created on first use.
					string status = item[fieldId] as string;
					if (status != null && !(status == "") && status != "4" && status != "5")
					{
						if (this.collectedIds == null)
						{
							this.collectedIds = new GuidList();
						}
						this.collectedIds.Add(item.UniqueId);
					}
				}
			}

			/// <summary>
			/// The required mask joins the processor's base source permissions with what the list
			/// needs to reach this item for this user. Success needs every required bit. Without
			/// them, a copy without force is Blocked, while a forced operation or a move returns
			/// Skip instead.
			/// </summary>
			private CopyMoveProcessor.FileValidationResult ValidateItemPermissions(SPListItem item, bool force)
			{
				SPBasePermissions required = this.requiredSourcePermissions;
				required |= this.sourceContext.List.GetRequiredPermissionsToAccessItem(item, this.sourceContext.User);
				SPBasePermissions effective = item.GetUserEffectivePermissions(this.sourceContext.User.LoginName);
				if ((effective & required) != required)
				{
					if (force || Request.Operation == CopyMoveOperation.Move)
					{
						// The mask is narrowed to its view, edit and approve bits. For example,
						// with View|Edit|Delete required and View|Edit held on a move, the
						// narrowed View|Edit is held, so the item goes to the access-denied list;
						// otherwise only secretItemCount grows.
						required &= SPBasePermissions.ViewListItems | SPBasePermissions.EditListItems | SPBasePermissions.ApproveItems;
						if ((effective & required) == required)
						{
							this.AddRestrictedItem(item);
						}
						else
						{
							this.secretItemCount++;
						}
						return CopyMoveProcessor.FileValidationResult.Skip;
					}
					return CopyMoveProcessor.FileValidationResult.Blocked;
				}
				return CopyMoveProcessor.FileValidationResult.Success;
			}

			/// <summary>
			/// True only when the user has every bit in permissions, so an empty mask always
			/// passes.
			/// </summary>
			private bool HasPermissions(SPListItem item, SPBasePermissions permissions)
			{
				if ((item.GetUserEffectivePermissions(this.sourceContext.User.LoginName) & permissions) != permissions)
				{
					return false;
				}
				return true;
			}

			private void ValidateFileCheckOut(SPFile file)
			{
				// Only moves are checked, and a checked-out file that is also an in-place record
				// is not collected.
				if (Request.Operation == CopyMoveOperation.Move && file.CheckOutType != SPFile.SPCheckOutType.None && (file.Item.GetRecordStatus() & RecordStatus.InPlaceRecord) == RecordStatus.None)
				{
					this.AddCheckedOutFile(file);
				}
			}

			private void ValidateFolderTarget(SPFolder folder)
			{
				// A folder whose URL matches the target folder, ignoring case, would be moved into
				// itself, which is an error.
				if (Request.Operation == CopyMoveOperation.Move && folder.ServerRelativeUrl.Equals(TargetContext.Folder.ServerRelativeUrl, StringComparison.OrdinalIgnoreCase))
				{
					SPListItem item = folder.Item;
					string message = string.Format(Resources.Format("Error_MoveFolderToSelf_Template", Request.Culture, new object[0]), CopyMoveProcessor.GetVersionId(item), CopyMoveProcessor.GetVersionLabel(item));
					base.AddError(CopyMoveMessage.Error_MoveFolderToSelf, message);
				}
			}

			/// <summary>
			/// ValidatedFilesSize is a running total kept across calls, so the transaction and
			/// storage limits apply to all files checked so far. With a 10 MB transaction limit, a
			/// first 6 MB file passes at 6, and a second 6 MB file fails at 12. A limit of zero or
			/// less turns that check off.
			/// </summary>
			private bool ValidateFileSize(SPFile file)
			{
				long maxTransactionSize;
				if (MaxFileSize > 0L && file.Length > MaxFileSize)
				{
					string message = string.Format(Resources.Format("Error_FileSizeExceeded_Template", Request.Culture, new object[0]), file.Url, file.Length.ToFileSizeString(), MaxFileSize.ToFileSizeString());
					base.AddError(CopyMoveMessage.Error_FileSizeExceeded, message);
					return false;
				}
				// The file's length is added before its versions are checked, so the total already
				// includes it if a version later fails.
				this.ValidatedFilesSize += file.Length;
				if (Request.IncludeVersions && this.sourceContext.List.EnableVersioning)
				{
					// Version lengths count toward the total only when versions are included and
					// the source list keeps versions. The first oversized version ends the check.
					foreach (SPFileVersion version in file.Versions)
					{
						this.ValidatedFilesSize += version.Length;
						if (MaxFileSize > 0L && version.Length > MaxFileSize)
						{
							string versionMessage = string.Format(Resources.Format("Error_FileVersionSizeExceeded_Template", Request.Culture, new object[0]), new object[]
							{
								file.Url,
								file.UIVersionLabel,
								version.Length.ToFileSizeString(),
								MaxFileSize.ToFileSizeString()
							});
							base.AddError(CopyMoveMessage.Error_FileVersionSizeExceeded, versionMessage);
							return false;
						}
					}
				}
				maxTransactionSize = Request.MaxTransactionSize;
				if (maxTransactionSize > 0L && this.ValidatedFilesSize > maxTransactionSize)
				{
					string transactionMessage = string.Format(Resources.Format("Error_TransactionFileSizeExceeded_Template", Request.Culture, new object[0]), maxTransactionSize.ToFileSizeString());
					base.AddError(CopyMoveMessage.Error_TransactionFileSizeExceeded, transactionMessage);
					return false;
				}
				if (MaxAvailableStorage > 0L && this.ValidatedFilesSize > MaxAvailableStorage)
				{
					string quotaMessage = string.Format(Resources.Format("Error_StorageQuotaExceeded_Template", Request.Culture, new object[0]), MaxAvailableStorage.ToFileSizeString());
					base.AddError(CopyMoveMessage.Error_StorageQuotaExceeded, quotaMessage);
					return false;
				}
				return true;
			}

			private void AddRejectedFile(SPFile file)
			{
				Throw(GetLockedFileInfo(file));
			}

			/// <summary>
			/// Each helper below wraps a file or item in an info object and appends it to a
			/// processor collection. The collection, not the helper's name, decides the bucket: for
			/// example, skipped items go to warnedHeldItems and orphan items go to warnedRecords.
			/// </summary>
			private void AddCheckedOutFile(SPFile file)
			{
				this.checkedOutFiles.Add(GetLockedFileInfo(file));
			}

			private void AddFlaggedFile(SPFile file)
			{
				this.lockedFiles.Add(GetLockedFileInfo(file));
			}

			private void AddHeldItem(SPListItem item)
			{
				this.blockedHeldItems.Add(GetCopyMoveItemInfo(item));
			}

			private void AddSkippedItem(SPListItem item)
			{
				this.warnedHeldItems.Add(GetCopyMoveItemInfo(item));
			}

			private void AddOrphanItem(SPListItem item)
			{
				this.warnedRecords.Add(GetCopyMoveItemInfo(item));
			}

			private void AddBlockedItem(SPListItem item)
			{
				this.blockedRecords.Add(GetCopyMoveItemInfo(item));
			}

			private void AddRestrictedItem(SPListItem item)
			{
				this.accessDeniedItems.Add(GetCopyMoveItemInfo(item));
			}
		}

		/// <summary>
		/// Runs the same kinds of checks on BRIRERELListItemElement data. Source list settings come
		/// from the stored element, and target settings come from the shared target context.
		/// </summary>
		private sealed class ElementValidator : CopyMoveProcessor.TargetValidator
		{
			private readonly BRIRERELListElement sourceList;

			private readonly ILog log = LogManager.GetLogger();

			internal ElementValidator(CopyMoveProcessor.ProcessorSettings request, BRIRERELListElement list, BRIRERELContext context) : base(request, context)
			{
				this.sourceList = list;
			}

			/// <summary>
			/// Throws unless validation has begun. Each item raises ValidatedItemCount, but
			/// MaxItemCount is compared only in the plain-item branch. So with a limit of 100, a
			/// plain item that follows 100 files already fails.
			/// </summary>
			internal CopyMoveProcessor.FileValidationResult ValidateItem(BRIRERELListItemElement item)
			{
				base.EnsureValidating();
				this.ValidatedItemCount++;
				CopyMoveProcessor.FileValidationResult result;
				BRIRERELFileElement file = item.File;
				SPFile targetFile = null;
				if (item.Type == SPFileSystemObjectType.Folder)
				{
					result = this.ValidateFolder(item.Folder);
				}
				else if (file != null)
				{
					result = this.ValidateFile(file, out targetFile);
				}
				else
				{
					// Attachments are counted only when the target list accepts them.
					if (item.HasAttachments && TargetContext.List.EnableAttachments)
					{
						this.ValidatedAttachmentCount += item.Attachments.Count;
					}
					int maxItemCount = Request.MaxItemCount;
					if (maxItemCount > 0 && this.ValidatedItemCount > maxItemCount)
					{
						string message = Resources.Format("Error_TransactionItemCountExceeded_Template", Request.Culture, new object[]
						{
							maxItemCount
						});
						base.AddError(CopyMoveMessage.Error_TransactionItemCountExceeded, message);
						return CopyMoveProcessor.FileValidationResult.Error;
					}
					result = CopyMoveProcessor.FileValidationResult.Success;
				}
				// Error and Blocked end the check here, while Skip still goes on to the
				// versioning, content type and list checks below.
				if (result == CopyMoveProcessor.FileValidationResult.Error || result == CopyMoveProcessor.FileValidationResult.Blocked)
				{
					return result;
				}
				if (Request.IncludeVersions && Request.WarnOnVersionHistoryLoss && this.sourceList.EnableVersioning)
				{
					this.ValidateVersioning(item);
				}
				if (base.Request.WarnOnContentTypeLoss)
				{
					// Enumerable.Last throws on an empty sequence, so this check needs each item
					// to carry at least one version. The content type comes from the newest entry.
					BRIRERELListItemVersionElement lastVersion = item.Versions.Last<BRIRERELListItemVersionElement>();
					string contentTypeName = lastVersion.ContentType;
					if (!string.IsNullOrEmpty(contentTypeName))
					{
						// When the element has no content type id, SPContentTypeId.Empty is passed
						// along with the name.
						SPContentTypeId contentTypeId = SPContentTypeId.Empty;
						if (!string.IsNullOrEmpty(lastVersion.ContentTypeId))
						{
							contentTypeId = new SPContentTypeId(lastVersion.ContentTypeId);
						}
						ValidateContentTypes(contentTypeId, contentTypeName);
					}
				}
				ValidateLists(item);
				// Required fields are checked when the request enforces them, unless the file
				// lands on an existing target file as a new version.
				if (MaxFileSize != null && Request.EnforceRequiredFieldValues && (targetFile == null || !targetFile.Exists || Request.FileExistsAction != CopyMoveFileExistsAction.AddAsNewVersion))
				{
					ValidateItemRequiredFields(this.sourceList, item);
				}
				return result;
			}

			internal override bool ValidateTargetList()
			{
				return ValidateTargetListType((SPBaseType)this.sourceList.BaseTypeId);
			}

			/// <summary>
			/// The source URL is mapped to its target URL first. A blocked extension adds an error
			/// but returns Skip, and Warn returning true also skips. Only files that pass the
			/// target file check count toward MaxFileCount and the size totals.
			/// </summary>
			private CopyMoveProcessor.FileValidationResult ValidateFile(BRIRERELFileElement file, out SPFile targetFile)
			{
				this.log.Debug("Validating source file '{0}'", new object[]
				{
					file.ServerUrl
				});
				targetFile = null;
				string targetUrl = Request.UrlMappings.GetTargetUrl(file.ServerUrl);
				this.log.Debug("Validating target file '{0}'", new object[]
				{
					targetUrl
				});
				if (!this.IsAllowedFileExtension(file.Name))
				{
					this.AddRejectedFile(file);
					return CopyMoveProcessor.FileValidationResult.Skip;
				}
				CopyMoveProcessor.FileReference reference = new CopyMoveProcessor.FileReference(file);
				reference.DisplayName = file.Url;
				if (Warn(targetUrl, reference))
				{
					return CopyMoveProcessor.FileValidationResult.Skip;
				}
				CopyMoveProcessor.FileValidationResult targetResult = ValidateTargetFile(targetUrl, out targetFile);
				if (targetResult != CopyMoveProcessor.FileValidationResult.Success)
				{
					return targetResult;
				}
				this.ValidatedFileCount++;
				int maxFileCount = Request.MaxFileCount;
				if (maxFileCount > 0 && this.ValidatedFileCount > maxFileCount)
				{
					string message = Resources.Format("Error_TransactionFileCountExceeded_Template", Request.Culture, new object[]
					{
						maxFileCount
					});
					base.AddError(CopyMoveMessage.Error_TransactionFileCountExceeded, message);
					return CopyMoveProcessor.FileValidationResult.Error;
				}
				if (!this.ValidateFileSize(file))
				{
					return CopyMoveProcessor.FileValidationResult.Error;
				}
				return CopyMoveProcessor.FileValidationResult.Success;
			}

			private CopyMoveProcessor.FileValidationResult ValidateFolder(BRIRERELFolderElement folder)
			{
				this.log.Debug("Validating source folder '{0}'", new object[]
				{
					folder.ServerUrl
				});
				// The counter goes up even past the limit, so each later folder adds the error
				// again.
				this.ValidatedFolderCount++;
				int maxFolderCount = Request.MaxFolderCount;
				if (maxFolderCount > 0 && this.ValidatedFolderCount > maxFolderCount)
				{
					string message = Resources.Format("Error_TransactionFolderCountExceeded_Template", Request.Culture, new object[]
					{
						maxFolderCount
					});
					base.AddError(234, message);
					return CopyMoveProcessor.FileValidationResult.Error;
				}
				return CopyMoveProcessor.FileValidationResult.Success;
			}

			/// <summary>
			/// Same rules as the list-item version, except the minor-version branch needs only that
			/// the target list lacks minor versions. Warnings pass a null version id and use the
			/// list-relative URL as the label.
			/// </summary>
			private void ValidateVersioning(BRIRERELListItemElement item)
			{
				if (this.sourceList.EnableVersioning && !TargetContext.List.EnableVersioning && item.Versions.Count > 1)
				{
					this.AddMajorHistoryItemWarning(item.IntId, item.Url, null, this.GetRelativeUrl(item));
				}
				else if (this.sourceList.EnableMinorVersions && !TargetContext.List.EnableMinorVersions)
				{
					BRIRERELListItemVersionElementCollection versions = item.Versions;
					bool hasMinorVersions = false;
					foreach (BRIRERELListItemVersionElement version in versions)
					{
						if (!version.Version.EndsWith(".0"))
						{
							hasMinorVersions = true;
							break;
						}
					}
					if (hasMinorVersions)
					{
						this.AddMinorHistoryItemWarning(item.IntId, item.Url, null, this.GetRelativeUrl(item));
					}
				}
				if (this.sourceList.EnableVersioning && TargetContext.List.EnableVersioning && TargetContext.List.MajorVersionLimit > 0)
				{
					BRIRERELListItemVersionElementCollection allVersions = item.Versions;
					if (allVersions.Count > TargetContext.List.MajorVersionLimit)
					{
						int majorVersionCount = 1;
						foreach (BRIRERELListItemVersionElement version in allVersions)
						{
							if (version.Version.EndsWith(".0"))
							{
								majorVersionCount++;
							}
						}
						if (majorVersionCount > TargetContext.List.MajorVersionLimit)
						{
							this.AddMajorHistoryWarning(item.IntId, item.Url, null, this.GetRelativeUrl(item));
						}
					}
				}
			}

			private bool ValidateFileSize(BRIRERELFileElement file)
			{
				long maxTransactionSize;
				if (MaxFileSize > 0L && file.Length > MaxFileSize)
				{
					string message = string.Format(Resources.Format("Error_FileSizeExceeded_Template", Request.Culture, new object[0]), file.Url, file.Length.ToFileSizeString(), MaxFileSize.ToFileSizeString());
					base.AddError(CopyMoveMessage.Error_FileSizeExceeded, message);
					return false;
				}
				// When versions are included and the target list keeps versions, only version
				// lengths are added, not the file's own length. Otherwise only the file length is
				// added. For example, versions of 3 MB and 2 MB add 5 MB.
				if (Request.IncludeVersions && TargetContext.List.EnableVersioning)
				{
					foreach (BRIRERELFileVersionElement version in file.Versions)
					{
						this.ValidatedFilesSize += version.Length;
						if (MaxFileSize > 0L && version.Length > MaxFileSize)
						{
							string versionMessage = string.Format(Resources.Format("Error_FileVersionSizeExceeded_Template", Request.Culture, new object[0]), new object[]
							{
								file.Url,
								version.Version,
								version.Length.ToFileSizeString(),
								MaxFileSize.ToFileSizeString()
							});
							base.AddError(CopyMoveMessage.Error_FileVersionSizeExceeded, versionMessage);
							return false;
						}
					}
				}
				else
				{
					this.ValidatedFilesSize += file.Length;
				}
				maxTransactionSize = Request.MaxTransactionSize;
				if (maxTransactionSize > 0L && this.ValidatedFilesSize > maxTransactionSize)
				{
					string transactionMessage = string.Format(Resources.Format("Error_TransactionFileSizeExceeded_Template", Request.Culture, new object[0]), maxTransactionSize.ToFileSizeString());
					base.AddError(CopyMoveMessage.Error_TransactionFileSizeExceeded, transactionMessage);
					return false;
				}
				if (MaxAvailableStorage > 0L && this.ValidatedFilesSize > MaxAvailableStorage)
				{
					string quotaMessage = string.Format(Resources.Format("Error_StorageQuotaExceeded_Template", Request.Culture, new object[0]), MaxAvailableStorage.ToFileSizeString());
					base.AddError(CopyMoveMessage.Error_StorageQuotaExceeded, quotaMessage);
					return false;
				}
				return true;
			}

			/// <summary>
			/// Removes the source list URL and its separating slash. For list "/s/Docs" and item
			/// "/s/Docs/f/x.txt", the result is "f/x.txt". A folder gets a path only when
			/// BaseTypeId is 1; otherwise null is returned.
			/// </summary>
			private string GetRelativeUrl(BRIRERELListItemElement item)
			{
				string relativeUrl = null;
				if (item.Type != SPFileSystemObjectType.Folder)
				{
					relativeUrl = item.ServerUrl;
					relativeUrl = relativeUrl.Substring(this.sourceList.ServerUrl.Length + 1);
				}
				else if (this.sourceList.BaseTypeId == 1)
				{
					relativeUrl = item.ServerUrl;
					relativeUrl = relativeUrl.Substring(this.sourceList.ServerUrl.Length + 1);
				}
				return relativeUrl;
			}

			/// <summary>
			/// Unlike the list-item path, a blocked file here becomes an error whose text holds the
			/// HTML-encoded file display name.
			/// </summary>
			private void AddRejectedFile(BRIRERELFileElement file)
			{
				AddError(CopyMoveMessage.Error_BlockedFile, new CopyMoveProcessor.FileReference(file), "Error_BlockedFile_Template");
			}
		}

		/// <summary>
		/// Field data captured for messages. The element constructor leaves valueType null.
		/// Equality and hashing use only the internal name, compared by ordinal, so two fields with
		/// different ids but the same internal name are equal.
		/// </summary>
		private class FieldReference : CopyMoveProcessor.MessageSubject
		{
			private readonly Guid id;

			private readonly string typeName;

			private readonly string internalName;

			private readonly string title;

			private readonly Type valueType;

			internal Guid Id
			{
				get
				{
					return this.id;
				}
			}

			internal string TypeName
			{
				get
				{
					return this.typeName;
				}
			}

			internal string InternalName
			{
				get
				{
					return this.internalName;
				}
			}

			internal string Title
			{
				get
				{
					return this.title;
				}
			}

			internal Type ValueType
			{
				get
				{
					return this.valueType;
				}
			}

			internal FieldReference(SPField field)
			{
				this.id = field.Id;
				this.typeName = field.Type.ToString();
				this.internalName = field.InternalName;
				this.title = field.Title;
				this.valueType = field.FieldValueType;
			}

			internal FieldReference(BRIRERELFieldElement field)
			{
				this.id = field.Id;
				this.typeName = field.Type.ToString();
				this.internalName = field.Name;
				this.title = field.Title;
			}

			/// <summary>
			/// Shows "Title (InternalName)" unless the two match exactly, for example "Due Date
			/// (DueDate)".
			/// </summary>
			internal override string GetDisplayText()
			{
				if (this.InternalName.Equals(this.Title))
				{
					return this.InternalName;
				}
				return this.Title + " (" + this.InternalName + ")";
			}

			internal override CopyMoveMessageData CreateMessageData()
			{
				return new CopyMoveMessageData(this.id.ToString(), this.typeName, this.internalName);
			}

			public override bool Equals(object obj)
			{
				if (obj == null)
				{
					return false;
				}
				CopyMoveProcessor.FieldReference other = obj as CopyMoveProcessor.FieldReference;
				if (other == null)
				{
					return false;
				}
				return this.internalName.Equals(other.InternalName);
			}

			public override int GetHashCode()
			{
				return this.internalName.GetHashCode();
			}
		}

		/// <summary>
		/// Two references are equal only when both id and name match. The hash uses only the id,
		/// which stays consistent with that equality.
		/// </summary>
		private class ContentTypeReference : CopyMoveProcessor.MessageSubject
		{
			private readonly SPContentTypeId id;

			private readonly string name;

			internal SPContentTypeId Id
			{
				get
				{
					return this.id;
				}
			}

			internal string Name
			{
				get
				{
					return this.name;
				}
			}

			internal ContentTypeReference(SPContentTypeId id, string name)
			{
				this.id = id;
				this.name = name;
			}

			internal override string GetDisplayText()
			{
				return this.name;
			}

			internal override CopyMoveMessageData CreateMessageData()
			{
				return new CopyMoveMessageData(this.id.ToString(), null, this.name);
			}

			public override bool Equals(object obj)
			{
				if (obj == null)
				{
					return false;
				}
				CopyMoveProcessor.ContentTypeReference other = obj as CopyMoveProcessor.ContentTypeReference;
				if (other == null)
				{
					return false;
				}
				if (this.id != other.id)
				{
					return false;
				}
				if (this.name != other.name)
				{
					return false;
				}
				return true;
			}

			public override int GetHashCode()
			{
				return this.id.GetHashCode();
			}
		}

		/// <summary>
		/// The (id, url) constructor leaves uniqueId as Guid.Empty, and the element constructor
		/// leaves url and displayName null.
		/// </summary>
		private class ItemReference : CopyMoveProcessor.MessageSubject
		{
			private readonly int id;

			private readonly Guid uniqueId;

			private readonly string url;

			private string displayName;

			private string link;

			internal int Id
			{
				get
				{
					return this.id;
				}
			}

			internal Guid UniqueId
			{
				get
				{
					return this.uniqueId;
				}
			}

			internal string Url
			{
				get
				{
					return this.url;
				}
			}

			internal string DisplayName
			{
				get
				{
					return this.displayName;
				}
				set
				{
					this.displayName = value;
				}
			}

			internal string VersionId { get; set; }

			internal string VersionLabel { get; set; }

			internal string Link
			{
				get
				{
					return this.link;
				}
				set
				{
					this.link = value;
				}
			}

			internal ItemReference(int id, string url)
			{
				this.id = id;
				this.url = url;
			}

			internal ItemReference(SPListItem item)
			{
				this.id = item.ID;
				this.uniqueId = item.UniqueId;
				this.url = item.Url;
				// Any exception from reading Title is swallowed, which leaves displayName null
				// instead of failing construction.
				try
				{
					this.displayName = item.Title;
				}
				catch (Exception)
				{
				}
			}

			internal ItemReference(BRIRERELListItemElement item)
			{
				this.id = item.IntId;
				this.uniqueId = item.Id;
			}

			/// <summary>
			/// With a link, returns an anchor with target "brirerel" around the display name;
			/// otherwise returns the display name, which may be null.
			/// </summary>
			internal override string GetDisplayText()
			{
				if (!string.IsNullOrEmpty(this.link))
				{
					return string.Format("<a href=\"{0}\" target=\"brirerel\">{1}</a>", this.Link, this.DisplayName);
				}
				return this.displayName;
			}

			internal override CopyMoveMessageData CreateMessageData()
			{
				return new CopyMoveMessageData(this.id.ToString(), null, this.url);
			}

			/// <summary>
			/// Id, uniqueId and url must all match. Hashing uses uniqueId alone, which equal
			/// objects share.
			/// </summary>
			public override bool Equals(object obj)
			{
				if (obj == null)
				{
					return false;
				}
				CopyMoveProcessor.ItemReference other = obj as CopyMoveProcessor.ItemReference;
				if (other == null)
				{
					return false;
				}
				if (this.id != other.id)
				{
					return false;
				}
				if (this.uniqueId != other.uniqueId)
				{
					return false;
				}
				if (this.url != other.url)
				{
					return false;
				}
				return true;
			}

			public override int GetHashCode()
			{
				return this.uniqueId.GetHashCode();
			}
		}

		/// <summary>
		/// Adds a file name to the item identity. The name-only constructor uses id 0 and a null
		/// url.
		/// </summary>
		private class FileReference : CopyMoveProcessor.ItemReference
		{
			private readonly string fileName;

			internal string FileName
			{
				get
				{
					return this.fileName;
				}
			}

			internal FileReference(string fileName) : base(0, null)
			{
				this.fileName = fileName;
			}

			internal FileReference(SPFile file) : base(file.Item)
			{
				this.fileName = file.Name;
			}

			internal FileReference(SPCheckedOutFile file) : base(file.ListItemId, file.Url)
			{
				this.fileName = file.LeafName;
			}

			internal FileReference(BRIRERELFileElement file) : base(file.Item)
			{
				this.fileName = file.Name;
			}

			internal override string GetDisplayText()
			{
				// Falls back to the file name when no display name is set.
				string text = string.IsNullOrEmpty(base.DisplayName) ? this.FileName : base.DisplayName;
				if (!string.IsNullOrEmpty(base.Link))
				{
					return string.Format("<a href=\"{0}\" target=\"brirerel\">{1}</a>", base.Link, text);
				}
				return text;
			}

			public override bool Equals(object obj)
			{
				if (obj == null)
				{
					return false;
				}
				CopyMoveProcessor.FileReference other = obj as CopyMoveProcessor.FileReference;
				if (other == null)
				{
					return false;
				}
				if (this.fileName != other.fileName)
				{
					return false;
				}
				// The base check compares id, uniqueId and url, so two files are equal only when
				// name and item identity both match.
				if (!base.Equals(obj))
				{
					return false;
				}
				return true;
			}

			public override int GetHashCode()
			{
				int hash = base.GetHashCode();
				if (this.fileName != null)
				{
					// Same as hash * 30 + name hash, wrapping on overflow in the default unchecked
					// context. For example, base 2 with name hash 5 gives 65.
					hash += 29 * hash + this.fileName.GetHashCode();
				}
				return hash;
			}
		}

		/// <summary>
		/// Contract for anything a message can refer to: readable text for the formatted message
		/// and structured data stored with it.
		/// </summary>
		private abstract class MessageSubject
		{
			internal abstract string GetDisplayText();

			internal abstract CopyMoveMessageData CreateMessageData();

			internal MessageSubject()
			{
			}
		}

		private abstract partial class TransactionValidator
		{
			private readonly CopyMoveProcessor.ProcessorSettings request;

			private readonly CopyMoveMessageList errors;

			private readonly CopyMoveMessageList warnings;

			/// <summary>
			/// Set by BeginValidation and cleared by EndValidation. It decides which of the Ensure
			/// checks throws.
			/// </summary>
			private bool validating;

			private readonly ILog log = LogManager.GetLogger();

			/// <summary>
			/// Throws while validating. After that, returns a copy of the list, so later changes
			/// don't show through it.
			/// </summary>
			internal IEnumerable<CopyMoveMessage> Errors
			{
				get
				{
					this.EnsureNotValidating();
					return this.errors.ToArray();
				}
			}

			internal IEnumerable<CopyMoveMessage> Warnings
			{
				get
				{
					this.EnsureNotValidating();
					return this.warnings.ToArray();
				}
			}

			internal CopyMoveProcessor.ProcessorSettings Request
			{
				get
				{
					return this.request;
				}
			}

			/// <summary>
			/// Unlike Errors and Warnings, the counts can be read during validation.
			/// </summary>
			internal bool HasErrors
			{
				get
				{
					return this.errors.Count > 0;
				}
			}

			internal bool HasWarnings
			{
				get
				{
					return this.warnings.Count > 0;
				}
			}

			internal bool IsValidating
			{
				get
				{
					return this.validating;
				}
			}

			protected TransactionValidator(CopyMoveProcessor.ProcessorSettings request)
			{
				this.request = request;
				this.errors = new CopyMoveMessageList();
				this.warnings = new CopyMoveMessageList();
			}

			/// <summary>
			/// Clears messages left from an earlier run, so each run starts empty. May be called
			/// again without EndValidation.
			/// </summary>
			internal virtual void BeginValidation()
			{
				this.errors.Clear();
				this.warnings.Clear();
				this.validating = true;
			}

			/// <summary>
			/// Throws InvalidOperationException when no validation was begun.
			/// </summary>
			internal virtual void EndValidation()
			{
				this.EnsureValidating();
				this.validating = false;
			}

			protected void EnsureValidating()
			{
				if (!this.validating)
				{
					throw new InvalidOperationException();
				}
			}

			protected void EnsureNotValidating()
			{
				if (this.validating)
				{
					throw new InvalidOperationException();
				}
			}

			protected void AddError(int code, string message)
			{
				this.errors.AddMessage(code, message);
			}

			/// <summary>
			/// Puts the HTML-encoded display text of the subject into the template's first slot and
			/// attaches the subject's message data to the error.
			/// </summary>
			protected void AddError(int code, CopyMoveProcessor.MessageSubject subject, string resourceKey)
			{
				string message = string.Format(Resources.Format(resourceKey, Request.Culture, new object[0]), SPHttpUtility.HtmlEncode(subject.GetDisplayText()));
				CopyMoveMessageData[] data = new CopyMoveMessageData[]
				{
					subject.CreateMessageData()
				};
				this.errors.AddMessage(code, message, null, data);
			}
		}
	}
}
