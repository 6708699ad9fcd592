/*
 * Builds validated export and import packages for a copy or move transaction against SharePoint.
 * For export, GetExportPackage opens the source site, folder and list as the transaction's user,
 * expands wildcard entries, checks each selected item through a PackageProcessor and collects
 * export objects made by CreateExportObject. For import, GetImportPackage reuses or unpacks a
 * package folder, opens the target, loads or builds Manifest.xml, sets up URL mappings and checks
 * permissions, list, folder and items through an ElementValidator. Both methods record failures in
 * the shared Errors and Warnings, copy the validator's counts into Status in their finally blocks,
 * and dispose what they opened. Each returns a frozen ProcessingPackage only when no error or
 * warning was recorded, and null otherwise.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using AldaTec.Common;
using AldaTec.Diagnostics;
using Microsoft.SharePoint;
using AldaTec.Platform;
using AldaTec.Platform.Configuration;
using AldaTec.Platform.Deployment;
using AldaTec.Platform.Deployment.Model;
using AldaTec.Platform.Extensions;

namespace AldaTec.CopyMove
{
	public sealed partial class CopyMoveProcessor
	{
		private partial class CopyContext : CopyMoveProcessor.TransactionContext
		{
			/// <summary>
			/// Returns null on any recorded problem rather than throwing, except for an IOException
			/// raised after the source folder was opened. The list base type and template are kept
			/// outside the try so the package can carry them after the finally block has disposed
			/// the site and web.
			/// </summary>
			private CopyMoveProcessor.TransactionContext.ProcessingPackage GetExportPackage(CopyMoveProcessor.CopyItemTransaction transaction)
			{
				PackageProcessor packageProcessor = null;
				BRIRERELExportSettings brireRelExportSettings = null;
				SPBaseType sPBaseType = SPBaseType.Unused;
				SPListTemplateType sPListTemplateType = SPListTemplateType.InvalidType;
				SPSite sPSite = null;
				SPWeb sPWeb = null;
				SPFolder sPFolder = null;
				SPSite wildcardSite = null;
				SPWeb wildcardWeb = null;
				try
				{
					this.theLogger.Debug("Opening source site: '{0}'", new object[]{transaction.SourceUrl});
					// From here on, the IOException handler uses which of sPWeb and sPFolder are
					// still null to choose between the site-not-found and folder-not-found
					// messages.
					sPSite = this.CreateSite(transaction.SourceUrl);
					sPWeb = sPSite.OpenWeb();
					this.theLogger.Debug("Opened source site '{0}'", new object[]{sPWeb.Url});
					// The canonical path from the transaction URL is used to open the folder. It
					// is also the fallback RootFolderUrl for export objects further down.
					BRIRERELUrl brireRelUrl = new BRIRERELUrl(transaction.SourceUrl);
					string canonicalPath = brireRelUrl.CanonicalPath;
					this.theLogger.Debug("Opening source folder \'{0}\'", new object[]{canonicalPath});
					sPFolder = sPWeb.GetFolder(canonicalPath);
					if (!sPFolder.Exists)
					{
						string text = Resources.Format("Error_FolderNotFound_Template", base.Culture, new object[]{transaction.SourceUrl});
						base.Errors.AddMessage(CopyMoveMessage.Error_FolderNotFound, text);
						return null;
					}
					this.theLogger.Debug("Opened source folder '{0}'", new object[]{sPFolder.ServerRelativeUrl});
					Guid parentListId = sPFolder.ParentListId;
					this.theLogger.Debug("Opening source list \'{0}\'", new object[]{parentListId});
					// Only the list that owns the folder is exported. A folder that exists outside
					// any list ends here with the list-not-found error.
					SPList sPList = sPWeb.Lists.TryGetList(parentListId, true);
					if (sPList == null)
					{
						string text = Resources.Format("Error_ListNotFound_Template", base.Culture, new object[]{transaction.SourceUrl});
						base.Errors.AddMessage(CopyMoveMessage.Error_ListNotFound, text);
						return null;
					}
					this.theLogger.Debug("Opened source list '{0}'", new object[]{sPList.RootFolder.ServerRelativeUrl});
					sPBaseType = sPList.BaseType;
					sPListTemplateType = sPList.BaseTemplate;
					SPUser sPUser = base.GetUser(sPWeb);
					// A null user and a user without Open permission get the same 210 error. With
					// no user, the message falls back to the transaction's user name.
					if (sPUser == null || !sPWeb.DoesUserHavePermissions(sPUser.LoginName, SPBasePermissions.Open))
					{
						string userName = (sPUser == null) ? base.Transaction.UserName : sPUser.LoginName;
						string text = Resources.Format("Error_AccessDenied_OpenSite_Template", base.Culture, new object[]{userName, sPWeb.Url});
						base.Errors.AddMessage(CopyMoveMessage.Error_AccessDenied_OpenSite, text);
						return null;
					}
					this.theLogger.Debug("Source user is '{0}', SiteAdmin={1}", new object[]{sPUser.LoginName, sPUser.IsSiteAdmin});
					brireRelExportSettings = base.CreateExportSettings(sPWeb, sPUser);
					// KeepFilenames is set after CreateExportSettings so this value replaces
					// whatever that method set up.
					brireRelExportSettings.KeepFilenames = true;
					// A site administrator or a system-account token counts as an administrator.
					// GetSecurityFilters receives this flag, and the settings it returns are then
					// tied to the opened folder as the root.
					bool isAdministrator = sPUser.IsSiteAdmin || sPUser.UserToken.IsSystemAccount;
					CopyMoveProcessor.ProcessorSettings processorSettings = base.GetSecurityFilters(transaction, isAdministrator);
					processorSettings.RootFolderUrl = sPFolder.ServerRelativeUrl;
					BRIRERELContext brireRelContext = new BRIRERELContext(null, null, sPSite, sPWeb, sPList, sPFolder, sPUser);
					packageProcessor = new CopyMoveProcessor.PackageProcessor(processorSettings, brireRelContext, null);
					// BeginValidation must run before any Validate call. An early return after
					// this point still reaches the finally block, which ends validation and copies
					// the processor's errors into Errors.
					packageProcessor.BeginValidation();
					if (!packageProcessor.ValidateSourceWebPermissions())
					{
						return null;
					}
					if (!packageProcessor.ValidateSourceFolderPermissions())
					{
						return null;
					}
					// Explicit entries are copied as they are. Entries whose URL contains '*' are
					// replaced by whatever ResolveWildcard returns for that pattern, so the item
					// count used for progress can differ from transaction.Items.
					CopyMoveProcessor.ItemIdentifierCollection itemIds = new CopyMoveProcessor.ItemIdentifierCollection();
					foreach (CopyMoveProcessor.ItemIdentifier current in transaction.Items)
					{
						if (!string.IsNullOrEmpty(current.Url) && current.Url.Contains("*"))
						{
							// If more than one wildcard entry is present, this reassigns wildcardSite
							// and wildcardWeb on each pass, and only the last pair is disposed in the
							// finally block.
							wildcardSite = new SPSite(sPSite.Url, sPUser.UserToken);
							wildcardWeb = wildcardSite.OpenWeb(sPWeb.ServerRelativeUrl);
							SPList wildcardList = wildcardWeb.Lists.GetList(sPList.ID, false);
							SPFolder wildcardFolder = wildcardWeb.GetFolder(sPFolder.ServerRelativeUrl);
							BRIRERELContext brireRelContext2 = new BRIRERELContext(null, null, wildcardSite, wildcardWeb, wildcardList, wildcardFolder, null);
							itemIds.Add(this.ResolveWildcard(brireRelContext2, current.Url, transaction.IncludeLists));
						}
						else
						{
							itemIds.Add(current);
						}
					}
					int count = itemIds.Count;
					int processedCount = 0;
					int notFoundCount = 0;
					foreach (CopyMoveProcessor.ItemIdentifier itemId in itemIds)
					{
						SPListItem sPListItem = null;
						try
						{
							// GetItem looks the identifier up through the source context, and From
							// then refreshes the identifier from the item it found. An
							// ArgumentException or IOException from either call counts the item as
							// not found and skips validation for it.
							sPListItem = itemId.GetItem(brireRelContext);
							itemId.From(sPListItem);
						}
						catch (ArgumentException)
						{
							notFoundCount++;
						}
						catch (IOException)
						{
							notFoundCount++;
						}
						if (sPListItem != null)
						{
							// Explicitly selected items pass true as the second argument and
							// wildcard matches pass false. Warning results are neither exported
							// nor stop the loop.
							CopyMoveProcessor.FileValidationResult validationResult = packageProcessor.ValidateSourceItem(sPListItem, !itemId.FromWildcard);
							if (validationResult == CopyMoveProcessor.FileValidationResult.Success)
							{
								BRIRERELExportObject brireRelExportObject = CopyMoveProcessor.CopyContext.CreateExportObject(sPList, sPListItem);
								// A wildcard match is always rooted at the selected folder.
								// Otherwise the root is the item's parent folder, unless that
								// parent is shorter than the source folder URL. Example: source
								// folder /sites/a/Docs and item /sites/a/file.txt give parent
								// /sites/a, which is shorter, so the canonical path is used.
								if (itemId.FromWildcard)
								{
									brireRelExportObject.RootFolderUrl = canonicalPath;
								}
								if (brireRelExportObject.RootFolderUrl.Length < sPFolder.ServerRelativeUrl.Length)
								{
									brireRelExportObject.RootFolderUrl = canonicalPath;
								}
								brireRelExportSettings.ExportObjects.Add(brireRelExportObject);
							}
							else if (validationResult == CopyMoveProcessor.FileValidationResult.Error)
							{
								// Error stops validation of all remaining entries, not just this
								// one.
								break;
							}
						}
						// Progress covers the first 20 percent of the status scale. Example: 3 of
						// 4 identifiers processed gives 20 × 0.75 = 15. The loop body never runs
						// when count is 0, so no division by zero occurs here.
						processedCount++;
						double progress = 20.0 * ((double)processedCount / (double)count);
						base.UpdateStatus(null, -1, (int)progress);
					}
					// After this call IsValidating is expected to be false, so the finally block
					// does not end validation a second time.
					packageProcessor.EndValidation();
					// The three not-found messages are chosen by count. One missing out of one
					// item gets the single-selection text. One missing out of several gets the
					// one-of-many text. Two or more missing report the count. The no-items error
					// is raised only when nothing was missing, the processor recorded no errors or
					// warnings, and nothing was queued for export.
					if (notFoundCount == 1 && itemIds.Count == 1)
					{
						string selectedItemNotFoundMessage = Resources.Format("Error_SelectedItemNotFound", base.Culture, new object[0]);
						base.Errors.AddMessage(CopyMoveMessage.Error_ItemNotFound, selectedItemNotFoundMessage);
					}
					else if (notFoundCount == 1 && itemIds.Count > 1)
					{
						string oneSelectedItemNotFoundMessage = Resources.Format("Error_ASelectedItemNotFound", base.Culture, new object[0]);
						base.Errors.AddMessage(CopyMoveMessage.Error_ItemNotFound, oneSelectedItemNotFoundMessage);
					}
					else if (notFoundCount > 1)
					{
						string selectedItemsNotFoundMessage = Resources.Format("Error_SelectedItemsNotFound_Template", base.Culture, new object[]{notFoundCount});
						base.Errors.AddMessage(CopyMoveMessage.Error_ItemNotFound, selectedItemsNotFoundMessage);
					}
					else if (!packageProcessor.HasErrors && !packageProcessor.HasWarnings && brireRelExportSettings.ExportObjects.Count == 0)
					{
						string noItemsMessage = Resources.Format("Error_NoItems", base.Culture, new object[0]);
						base.Errors.AddMessage(CopyMoveMessage.Error_NoItems, noItemsMessage);
					}
				}
				catch (IOException)
				{
					// An IOException is mapped by how far opening got. If it happens after the
					// folder was opened, it is thrown on.
					if (sPWeb == null)
					{
						string text = Resources.Format("Error_SiteNotFound_Template", base.Culture, new object[]{transaction.SourceUrl});
						base.Errors.AddMessage(CopyMoveMessage.Error_SiteNotFound, text);
					}
					else if (sPFolder == null)
					{
						string text = Resources.Format("Error_FolderNotFound_Template", base.Culture, new object[]{transaction.SourceUrl});
						base.Errors.AddMessage(CopyMoveMessage.Error_FolderNotFound, text);
					}
					else
					{
						throw;
					}
				}
				finally
				{
					if (packageProcessor != null)
					{
						// EndValidation may already have run after the loop. It is called here only while
						// IsValidating is set, for example after an early return.
						if (packageProcessor.IsValidating)
						{
							packageProcessor.EndValidation();
						}
						// Processor errors are always copied. Warnings are copied only for the
						// first transaction, so later transactions are not blocked by warnings
						// repeated from the same selection.
						if (packageProcessor.HasErrors)
						{
							base.Errors.AddRange(packageProcessor.Errors);
						}
						if (packageProcessor.HasWarnings && transaction.First)
						{
							base.Warnings.AddRange(packageProcessor.Warnings);
						}
						// Status totals are overwritten, not added to, so they reflect only this
						// validation run.
						base.Status.TotalFolderCount = packageProcessor.ValidatedFolderCount;
						base.Status.TotalFileCount = packageProcessor.ValidatedFileCount;
						base.Status.TotalItemCount = packageProcessor.ValidatedItemCount;
						base.Status.TotalByteCount = packageProcessor.ValidatedFilesSize;
					}
					if (wildcardWeb != null)
					{
						wildcardWeb.Dispose();
					}
					if (wildcardSite != null)
					{
						wildcardSite.Dispose();
					}
					if (sPWeb != null)
					{
						sPWeb.Dispose();
					}
					if (sPSite != null)
					{
						sPSite.Dispose();
					}
				}
				// Settings stay null if opening failed before CreateExportSettings. A warning
				// recorded in Errors or Warnings blocks the package as well as an error. Freeze is
				// called before the settings are handed to the package.
				if (brireRelExportSettings != null && base.Errors.Count == 0 && base.Warnings.Count == 0)
				{
					brireRelExportSettings.Freeze();
					return new CopyMoveProcessor.TransactionContext.ProcessingPackage(sPBaseType, sPListTemplateType, brireRelExportSettings);
				}
				return null;
			}

			/// <summary>
			/// The object type follows the item. An item with a file becomes a File object. A
			/// folder item becomes a Folder object. Any other item becomes a ListItem whose URL
			/// joins the parent web URL and the item URL.
			/// </summary>
			private static BRIRERELExportObject CreateExportObject(SPList list, SPListItem item)
			{
				SPFile file = item.File;
				BRIRERELExportObject result;
				if (file != null)
				{
					result = new BRIRERELExportObject(BRIRERELObjectType.File)
					{
						Id = file.UniqueId,
						Url = file.ServerRelativeUrl
					};
				}
				else
				{
					if (item.FileSystemObjectType == SPFileSystemObjectType.Folder)
					{
						SPFolder folder = item.Folder;
						result = new BRIRERELExportObject(BRIRERELObjectType.Folder)
						{
							Id = folder.UniqueId,
							Url = folder.ServerRelativeUrl
						};
					}
					else
					{
						result = new BRIRERELExportObject(BRIRERELObjectType.ListItem)
						{
							Id = item.UniqueId,
							Url = Url.Combine(new string[]{list.ParentWebUrl, item.Url})
						};
					}
				}
				// The root folder is the URL up to the last slash. Example:
				// /sites/a/Docs/Sub/report.docx gives /sites/a/Docs/Sub.
				result.RootFolderUrl = result.Url.Substring(0, result.Url.LastIndexOf('/'));
				return result;
			}

			[SuppressMessage("SPCAF.Rules.SupportabilityGroup", "SPC030207:DoNotWriteToFileSystem", Justification = "By design - temporary disk storage is required for ZIP import.")]
			private CopyMoveProcessor.TransactionContext.ProcessingPackage GetImportPackage(CopyMoveProcessor.CopyItemTransaction transaction, string packageLocation)
			{
				BRIRERELImportSettings brireRelImportSettings = null;
				CopyMoveProcessor.ElementValidator elementValidator = null;
				SPSite sPSite = null;
				SPWeb sPWeb = null;
				SPFolder sPFolder = null;
				SPBaseType sPBaseType = SPBaseType.Unused;
				SPListTemplateType sPListTemplateType = SPListTemplateType.InvalidType;
				string text;
				if (Directory.Exists(packageLocation))
				{
					text = packageLocation;
				}
				else
				{
					if (!File.Exists(packageLocation))
					{
						string sourceNotFoundMessage = Resources.Format("Error_ImportSourceNotFound_Template", base.Culture, new object[]{packageLocation});
						base.Errors.AddMessage(CopyMoveMessage.Error_SourceNotFound, sourceNotFoundMessage);
						return null;
					}
					// Extraction goes into a folder named after the transaction ID under the
					// configured temporary location. It happens outside the main try, so its
					// failures are handled by the two catches just below and never reach the
					// site-opening error mapping.
					text = Path.Combine(base.Settings.TemporaryFilesLocation, transaction.TransactionId);
					try
					{
						CopyMovePackager.ExtractPackage(text, packageLocation);
					}
					catch (InvalidDataException)
					{
						// InvalidDataException is reported as an invalid package. Any other
						// IOException is logged and its raw message becomes the Error_IO text.
						string invalidZipMessage = Resources.Format("Error_ImportInvalidZipFile_Template", base.Culture, new object[]{packageLocation});
						base.Errors.AddMessage(CopyMoveMessage.Error_InvalidSource, invalidZipMessage);
						return null;
					}
					catch (IOException ex)
					{
						this.theLogger.Error(ex.Message, ex, new object[0]);
						base.Errors.AddMessage(CopyMoveMessage.Error_IO, ex.Message);
						return null;
					}
				}
				try
				{
					this.theLogger.Debug("Opening target site '{0}'", new object[]{transaction.TargetUrl});
					sPSite = this.CreateSite(transaction.TargetUrl);
					sPWeb = sPSite.OpenWeb();
					this.theLogger.Debug("Opened target site '{0}'", new object[]{sPWeb.Url});
					BRIRERELUrl brireRelUrl = new BRIRERELUrl(transaction.TargetUrl);
					string canonicalPath = brireRelUrl.CanonicalPath;
					this.theLogger.Debug("Opening target folder '{0}'", new object[]{canonicalPath});
					sPFolder = sPWeb.GetFolder(canonicalPath);
					if (!sPFolder.Exists)
					{
						string folderNotFoundMessage = Resources.Format("Error_FolderNotFound_Template", base.Culture, new object[]{transaction.TargetUrl});
						base.Errors.AddMessage(CopyMoveMessage.Error_FolderNotFound, folderNotFoundMessage);
						return null;
					}
					this.theLogger.Debug("Opened target folder '{0}'", new object[]{sPFolder.ServerRelativeUrl});
					this.theLogger.Debug("Opening target list \'{0}\'", new object[]{sPFolder.ParentListId});
					SPList listOfFolder = sPWeb.Lists.GetList(sPFolder.ParentListId, true);
					if (listOfFolder == null)
					{
						// This message names the folder's server-relative URL, while the export
						// side names the transaction URL.
						string listNotFoundMessage = Resources.Format("Error_ListNotFound_Template", base.Culture, new object[]{sPFolder.ServerRelativeUrl});
						base.Errors.AddMessage(CopyMoveMessage.Error_ListNotFound, listNotFoundMessage);
						return null;
					}
					this.theLogger.Debug("Opened target list '{0}'", new object[]{listOfFolder.RootFolder.ServerRelativeUrl});
					sPBaseType = listOfFolder.BaseType;
					sPListTemplateType = listOfFolder.BaseTemplate;
					SPUser sPUser = base.GetUser(sPWeb);
					if (sPUser == null || !sPWeb.DoesUserHavePermissions(sPUser.LoginName, SPBasePermissions.Open))
					{
						string userName = (sPUser == null) ? base.Transaction.UserName : sPUser.LoginName;
						string accessDeniedMessage = Resources.Format("Error_AccessDenied_OpenSite_Template", base.Culture, new object[]{userName, sPWeb.Url});
						base.Errors.AddMessage(CopyMoveMessage.Error_AccessDenied_OpenSite, accessDeniedMessage);
						return null;
					}
					this.theLogger.Debug("Target user is '{0}', SiteAdmin={1}", new object[]{sPUser.LoginName, sPUser.IsSiteAdmin});
					BRIRERELContext brireRelContext = new BRIRERELContext(null, null, sPSite, sPWeb, listOfFolder, sPFolder, sPUser);
					// Import settings are created against the package folder, and the context
					// holds the opened site, web, list, folder and user for the validator.
					brireRelImportSettings = this.CreateImportSettings(sPWeb, listOfFolder, sPUser, text);
					string path = Path.Combine(text, "Manifest.xml");
					BRIRERELDeploymentManifest brireRelDeploymentManifest;
					// A package without Manifest.xml is accepted only when the target is a
					// document library. In that case a manifest is built from the files with the
					// user as author and version 0.1 when minor versions are enabled, or 1.0
					// otherwise. It is then written into the package folder, so a later import of
					// the same folder reads it from disk.
					if (File.Exists(path))
					{
						brireRelDeploymentManifest = BRIRERELDeploymentManifest.Create(File.ReadAllText(path));
					}
					else
					{
						if (listOfFolder.BaseType != SPBaseType.DocumentLibrary)
						{
							string missingManifestMessage = Resources.Format("Error_MissingManifest", base.Culture, new object[0]);
							base.Errors.AddMessage(CopyMoveMessage.Error_MissingManifest, missingManifestMessage);
							return null;
						}
						brireRelDeploymentManifest = new BRIRERELDeploymentManifestBuilder
						{
							AuthorLoginName = sPUser.LoginName,
							VersionNumber = (listOfFolder.EnableMinorVersions ? "0.1" : "1.0")
						}.CreateManifestFromFiles(text, sPWeb, listOfFolder, true);
						File.WriteAllText(path, brireRelDeploymentManifest.GetXml());
					}
					// Only the first site, its first web and that web's first list are used. Every
					// later check and mapping refers to this single list element.
					brireRelDeploymentManifest.Freeze();
					BRIRERELSiteElement brireRelSiteElement = brireRelDeploymentManifest.Sites[0];
					BRIRERELWebElement brireRelWebElement = brireRelSiteElement.Webs[0];
					if (!brireRelWebElement.HasLists)
					{
						string missingListMessage = Resources.Format("Error_Import_MissingList", base.Culture, new object[0]);
						throw new CopyMoveException(CopyMoveMessage.Error_ListNotFound, missingListMessage);
					}
					BRIRERELListElement brireRelListElement = brireRelWebElement.Lists[0];
					if (!brireRelListElement.HasItems)
					{
						string missingItemsMessage = Resources.Format("Error_Import_MissingItems", base.Culture, new object[0]);
						throw new CopyMoveException(CopyMoveMessage.Error_ItemNotFound, missingItemsMessage);
					}
					if (!brireRelDeploymentManifest.HasRootElements)
					{
						throw new CopyMoveException(CopyMoveMessage.Error, "Missing root element(s) in the Manifest.xml file");
					}
					bool isAdministrator = sPUser.IsSiteAdmin || sPUser.UserToken.IsSystemAccount;
					CopyMoveProcessor.ProcessorSettings processorSettings = base.GetSecurityFilters(transaction, isAdministrator);
					// A manifest whose Generator is "External" turns off enforcement of required
					// field values during validation.
					if ("External".Equals(brireRelDeploymentManifest.Generator))
					{
						processorSettings.EnforceRequiredFieldValues = false;
					}
					BRIRERELUrlMappingCollection urlMappings = brireRelListElement.GetUrlMappings(sPFolder.ServerRelativeUrl);
					brireRelImportSettings.UrlMappings.AddRange(urlMappings);
					string sourceUrlPattern = Url.Combine(new string[]{brireRelListElement.ServerUrl, "**"});
					string targetUrlPattern = Url.Combine(new string[]{listOfFolder.RootFolder.ServerRelativeUrl, "**"});
					brireRelImportSettings.UrlMappings.Add(sourceUrlPattern, targetUrlPattern);
					string sourceUrlPattern2 = Url.Combine(new string[]{brireRelWebElement.ServerUrl, "**"});
					string targetUrlPattern2 = Url.Combine(new string[]{sPWeb.ServerRelativeUrl, "**"});
					brireRelImportSettings.UrlMappings.Add(sourceUrlPattern2, targetUrlPattern2);
					string sourceUrlPattern3 = Url.Combine(new string[]{brireRelSiteElement.ServerUrl, "**"});
					string targetUrlPattern3 = Url.Combine(new string[]{sPSite.ServerRelativeUrl, "**"});
					brireRelImportSettings.UrlMappings.Add(sourceUrlPattern3, targetUrlPattern3);
					processorSettings.UrlMappings.AddRange(brireRelImportSettings.UrlMappings);
					elementValidator = new CopyMoveProcessor.ElementValidator(processorSettings, brireRelListElement, brireRelContext);
					elementValidator.BeginValidation();
					// ValidateTargetPermissions returns nonzero when validation fails, and ValidateTargetList returns false on failure.
					// Each failure ends the import with no settings returned.
					if (elementValidator.ValidateTargetPermissions() != CopyMoveProcessor.FileValidationResult.Success)
					{
						return null;
					}
					if (!elementValidator.ValidateTargetList())
					{
						return null;
					}
					if (elementValidator.ValidateTargetFolder(sPFolder) != CopyMoveProcessor.FileValidationResult.Success)
					{
						return null;
					}
					// Each selected identifier is looked up in the manifest. Folders are added by
					// their server URL, files by file ID, and file-type items without a file
					// element as list items by item ID. Identifiers not found, and types other
					// than folder or file, add nothing.
					foreach (CopyMoveProcessor.ItemIdentifier current in transaction.Items)
					{
						BRIRERELListItemElement brireRelListItemElement = current.GetItem(brireRelDeploymentManifest);
						if (brireRelListItemElement != null)
						{
							if (brireRelListItemElement.Type == SPFileSystemObjectType.Folder)
							{
								BRIRERELFolderElement folder = brireRelListItemElement.Folder;
								if (folder != null)
								{
									brireRelImportSettings.ImportObjects.Add(BRIRERELObjectType.Folder, folder.ServerUrl);
								}
							}
							else if (brireRelListItemElement.Type == SPFileSystemObjectType.File)
							{
								BRIRERELFileElement file = brireRelListItemElement.File;
								if (file != null)
								{
									brireRelImportSettings.ImportObjects.Add(BRIRERELObjectType.File, file.Id);
								}
								else
								{
									brireRelImportSettings.ImportObjects.Add(BRIRERELObjectType.ListItem, brireRelListItemElement.Id);
								}
							}
						}
					}
					int count = brireRelListElement.Items.Count;
					int processedCount = 0;
					// When HasImportObjects is false, every list item in the manifest is
					// validated. Otherwise only items that ImportObjects includes are validated.
					foreach (BRIRERELListItemElement itemElement in brireRelListElement.Items)
					{
						if (!brireRelImportSettings.HasImportObjects || brireRelImportSettings.ImportObjects.Include(itemElement))
						{
							// In rename mode, the per-item mappings are inserted into both the
							// import settings and the validator's request, so validation checks
							// the renamed target URL and not the original one.
							if (transaction.FileExistsAction == CopyMoveFileExistsAction.Rename)
							{
								BRIRERELUrlMapping[] renameMappings = this.GetUrlMappings(brireRelImportSettings.UrlMappings, itemElement, sPWeb);
								if (renameMappings != null && renameMappings.Length > 0)
								{
									BRIRERELUrlMapping[] mappingsToInsert = renameMappings;
									for (int i = 0; i < mappingsToInsert.Length; i++)
									{
										BRIRERELUrlMapping brireRelUrlMapping = mappingsToInsert[i];
										this.theLogger.Debug("Configuring rename of item '{0}' to '{1}'", new object[]{brireRelUrlMapping.SourceUrlPattern, brireRelUrlMapping.TargetUrlPattern});
										brireRelImportSettings.UrlMappings.Insert(brireRelUrlMapping);
										elementValidator.Request.UrlMappings.Insert(brireRelUrlMapping);
									}
								}
							}
							// An Error result stops the loop before the progress update. Progress
							// counts only validated items against the manifest's full item count.
							// Example: 2 of 10 items included reach at most 20 × 0.2 = 4.
							if (elementValidator.ValidateItem(itemElement) == CopyMoveProcessor.FileValidationResult.Error)
							{
								break;
							}
							processedCount++;
							double progress = 20.0 * ((double)processedCount / (double)count);
							base.UpdateStatus(null, -1, (int)progress);
						}
					}
					// Attachments are included only when the transaction asks for them and the
					// target list allows them. They are overwritten only when the file-exists
					// action is Overwrite.
					if (transaction.IncludeAttachments && listOfFolder.EnableAttachments)
					{
						brireRelImportSettings.IncludeElements |= BRIRERELDeploymentElements.Attachments;
						if (transaction.FileExistsAction == CopyMoveFileExistsAction.Overwrite)
						{
							brireRelImportSettings.OverwriteElements |= BRIRERELDeploymentElements.Attachments;
						}
					}
				}
				catch (IOException)
				{
					if (sPWeb == null)
					{
						string siteNotFoundMessage = Resources.Format("Error_SiteNotFound_Template", base.Culture, new object[]{transaction.TargetUrl});
						base.Errors.AddMessage(CopyMoveMessage.Error_SiteNotFound, siteNotFoundMessage);
					}
					else if (sPFolder == null)
					{
						string folderNotFoundMessage = Resources.Format("Error_FolderNotFound_Template", base.Culture, new object[]{transaction.TargetUrl});
						base.Errors.AddMessage(CopyMoveMessage.Error_FolderNotFound, folderNotFoundMessage);
					}
					else
					{
						throw;
					}
				}
				finally
				{
					if (elementValidator != null)
					{
						// Unlike export, EndValidation always runs on cleanup, and it is the only place it is
						// called for import.
						elementValidator.EndValidation();
						if (elementValidator.HasErrors)
						{
							base.Errors.AddRange(elementValidator.Errors);
						}
						if (elementValidator.HasWarnings && transaction.First)
						{
							base.Warnings.AddRange(elementValidator.Warnings);
						}
						base.Status.TotalFolderCount = elementValidator.ValidatedFolderCount;
						base.Status.TotalFileCount = elementValidator.ValidatedFileCount;
						base.Status.TotalItemCount = elementValidator.ValidatedItemCount;
						base.Status.TotalByteCount = elementValidator.ValidatedFilesSize;
					}
					if (sPWeb != null)
					{
						sPWeb.Dispose();
					}
					if (sPSite != null)
					{
						sPSite.Dispose();
					}
				}
				// URL mappings, including any rename mappings inserted during validation, are
				// sorted by priority before the settings are frozen and wrapped with the target
				// list's base type and template.
				if (base.Errors.Count == 0 && base.Warnings.Count == 0)
				{
					brireRelImportSettings.UrlMappings.SortByPriority();
					brireRelImportSettings.Freeze();
					return new CopyMoveProcessor.TransactionContext.ProcessingPackage(sPBaseType, sPListTemplateType, brireRelImportSettings);
				}
				return null;
			}
		}
	}
}
