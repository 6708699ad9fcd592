using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using A;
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
		private partial class P : CopyMoveProcessor.IB
		{
			/// <summary>
			/// Builds frozen export settings from the selected source entries. Returns null when
			/// any step adds an error or a warning to the collections read at the end, so a caller
			/// gets settings only if validation fully passed.
			/// </summary>
			private CopyMoveProcessor.IB.h H(CopyMoveProcessor.H S)
			{
				XB xB = null;
				BRIRERELExportSettings brireRelExportSettings = null;
				SPBaseType sPBaseType = SPBaseType.Unused;
				SPListTemplateType sPListTemplateType = SPListTemplateType.InvalidType;
				SPSite sPSite = null;
				SPWeb sPWeb = null;
				SPFolder sPFolder = null;
				SPSite sPSite2 = null;
				SPWeb sPWeb2 = null;
				CopyMoveProcessor.IB.h result;
				try
				{
					this.S.Debug("Opening source site: '{0}'", new object[]{S.SB});
					// The SPSite and SPWeb opened here are disposed in the finally block,
					// including on every early return below.
					sPSite = this.P(S.SB);
					sPWeb = sPSite.OpenWeb();
					this.S.Debug("Opened source site '{0}'", new object[]{sPWeb.Url});
					BRIRERELUrl brireRelUrl = new BRIRERELUrl(S.SB);
					string canonicalPath = brireRelUrl.CanonicalPath;
					this.S.Debug("Opening source folder \'{0}\'", new object[]{canonicalPath});
					sPFolder = sPWeb.GetFolder(canonicalPath);
					if (!sPFolder.Exists)
					{
						string text = TN.B("Error_FolderNotFound_Template", base.P, new object[]{S.SB});
						base.H.S(203, text);
						result = null;
				
						return result;
					}
					this.S.Debug("Opened source folder '{0}'", new object[]{sPFolder.ServerRelativeUrl});
					Guid parentListId = sPFolder.ParentListId;
					this.S.Debug("Opening source list \'{0}\'", new object[]{parentListId});
					// TryGetList returns null instead of throwing, so a folder outside any list is
					// reported as error 202 here and does not fall into the IOException handler.
					SPList sPList = sPWeb.Lists.TryGetList(parentListId, true);
					if (sPList == null)
					{
						string text = TN.B("Error_ListNotFound_Template", base.P, new object[]{S.SB});
						base.H.S(202, text);
						result = null;
				
						return result;
					}
					this.S.Debug("Opened source list '{0}'", new object[]{sPList.RootFolder.ServerRelativeUrl});
					sPBaseType = sPList.BaseType;
					sPListTemplateType = sPList.BaseTemplate;
					SPUser sPUser = base.P(sPWeb);
					// A null user and a user without Open permission get the same 210 error. With
					// no user, the message falls back to the name taken from base.P.D.
					if (sPUser == null || !sPWeb.DoesUserHavePermissions(sPUser.LoginName, SPBasePermissions.Open))
					{
						string text2 = (sPUser == null) ? base.P.D : sPUser.LoginName;
						string text = TN.B("Error_AccessDenied_OpenSite_Template", base.P, new object[]{text2, sPWeb.Url});
						base.H.S(210, text);
						result = null;
				
						return result;
					}
					this.S.Debug("Source user is '{0}', SiteAdmin={1}", new object[]{sPUser.LoginName, sPUser.IsSiteAdmin});
					brireRelExportSettings = base.P(sPWeb, sPUser);
					// File names are kept so exported files keep the names they have in the source
					// library.
					brireRelExportSettings.KeepFilenames = true;
					// Site administrators and the system account are passed on as privileged,
					// which changes how the validator checks permissions.
					bool flag = sPUser.IsSiteAdmin || sPUser.UserToken.IsSystemAccount;
					CopyMoveProcessor.PB pB = base.P(S, flag);
					pB.E = sPFolder.ServerRelativeUrl;
					BRIRERELContext brireRelContext = new BRIRERELContext(null, null, sPSite, sPWeb, sPList, sPFolder, sPUser);
					xB = new CopyMoveProcessor.XB(pB, brireRelContext, null);
					xB.FB();
					if (!xB.SN())
					{
						result = null;
				
						return result;
					}
					if (!xB.JB())
					{
						result = null;
				
						return result;
					}
					CopyMoveProcessor.U u = new CopyMoveProcessor.U();
					foreach (CopyMoveProcessor.Q current in S.A)
					{
						// A URL containing '*' is a wildcard. It is expanded through a separate
						// SPSite opened with the user's token, so the matching runs as that user
						// and not with elevated rights.
						if (!string.IsNullOrEmpty(current.Url) && current.Url.Contains("*"))
						{
							// If more than one wildcard entry is present, this reassigns sPSite2
							// and sPWeb2 on each pass, and only the last pair is disposed in the
							// finally block.
							sPSite2 = new SPSite(sPSite.Url, sPUser.UserToken);
							sPWeb2 = sPSite2.OpenWeb(sPWeb.ServerRelativeUrl);
							SPList sPList2 = sPWeb2.Lists.GetList(sPList.ID, false);
							SPFolder sPFolder2 = sPWeb2.GetFolder(sPFolder.ServerRelativeUrl);
							BRIRERELContext brireRelContext2 = new BRIRERELContext(null, null, sPSite2, sPWeb2, sPList2, sPFolder2, null);
							u.S(this.t(brireRelContext2, current.Url, S.TB));
						}
						else
						{
							u.Add(current);
						}
					}
					int count = u.Count;
					int num = 0;
					int num2 = 0;
					foreach (CopyMoveProcessor.Q current2 in u)
					{
						SPListItem sPListItem = null;
						try
						{
							// A selected entry that cannot be resolved throws ArgumentException or
							// IOException. It is counted as not found rather than stopping the
							// loop.
							sPListItem = current2.M(brireRelContext);
							current2.M(sPListItem);
						}
						catch (ArgumentException)
						{
							num2++;
						}
						catch (IOException)
						{
							num2++;
						}
						if (sPListItem != null)
						{
							// Entries that came from a wildcard are passed false here, so they are
							// checked differently from entries the user picked directly.
							CopyMoveProcessor.UB uB = xB.JB(sPListItem, !current2.FromWildcard);
							if (uB == 0)
							{
								BRIRERELExportObject brireRelExportObject = CopyMoveProcessor.P.t(sPList, sPListItem);
								if (current2.FromWildcard)
								{
									// Wildcard matches, and objects whose parent path is shorter
									// than the source folder, are anchored at the source folder.
									// This keeps every export root inside the selected folder.
									brireRelExportObject.RootFolderUrl = canonicalPath;
								}
								if (brireRelExportObject.RootFolderUrl.Length < sPFolder.ServerRelativeUrl.Length)
								{
									brireRelExportObject.RootFolderUrl = canonicalPath;
								}
								brireRelExportSettings.ExportObjects.Add(brireRelExportObject);
							}
							else if (uB == CopyMoveProcessor.UB.T)
							{
								// UB.T stops validation of all remaining entries, not just this
								// one.
								break;
							}
						}
						num++;
						// Collection covers the first 20% of progress. For example, 3 of 12
						// entries gives 20 * 3 / 12 = 5.
						double num3 = 20.0 * ((double)num / (double)count);
						base.P(null, -1, (int)num3);
					}
					xB.HB();
					// The wording depends on how many entries were not found: the single
					// selection, one of several, or a count. "No items" is reported only when no
					// entry was missing, the validator recorded no errors or warnings, and nothing
					// was queued.
					if (num2 == 1 && u.Count == 1)
					{
						string text3 = TN.B("Error_SelectedItemNotFound", base.P, new object[0]);
						base.H.S(204, text3);
					}
					else if (num2 == 1 && u.Count > 1)
					{
						string text4 = TN.B("Error_ASelectedItemNotFound", base.P, new object[0]);
						base.H.S(204, text4);
					}
					else if (num2 > 1)
					{
						string text5 = TN.B("Error_SelectedItemsNotFound_Template", base.P, new object[]{num2});
						base.H.S(204, text5);
					}
					else if (!((CopyMoveProcessor.WB)xB).JB && !((CopyMoveProcessor.WB)xB).AB && brireRelExportSettings.ExportObjects.Count == 0)
					{
						string text6 = TN.B("Error_NoItems", base.P, new object[0]);
						base.H.S(252, text6);
					}
				}
				catch (IOException)
				{
					// An IOException is mapped by how far opening got. If it happens after the
					// folder was opened, no message is added, and the null result then depends on
					// errors already recorded.
					if (sPWeb == null)
					{
						string text = TN.B("Error_SiteNotFound_Template", base.P, new object[]{S.SB});
						base.H.S(201, text);
					}
					else if (sPFolder == null)
					{
						string text = TN.B("Error_FolderNotFound_Template", base.P, new object[]{S.SB});
						base.H.S(203, text);
					}
				}
				finally
				{
					if (xB != null)
					{
						// xB.HB may already have run after the loop. It is called here only while
						// xB.DB is set, for example after an early return.
						if (xB.DB)
						{
							xB.HB();
						}
						if (((CopyMoveProcessor.WB)xB).JB)
						{
							base.H.AddRange(((CopyMoveProcessor.WB)xB).JB);
						}
						if (((CopyMoveProcessor.WB)xB).AB && ((CopyMoveProcessor.OB)S).A)
						{
							base.P.AddRange(((CopyMoveProcessor.WB)xB).AB);
						}
						// Validated totals are copied even when validation failed, so callers can
						// still read the counts.
						base.P.TotalFolderCount = xB.ValidatedFolderCount;
						base.P.TotalFileCount = xB.ValidatedFileCount;
						base.P.TotalItemCount = xB.ValidatedItemCount;
						base.P.TotalByteCount = xB.ValidatedFilesSize;
					}
					if (sPWeb2 != null)
					{
						sPWeb2.Dispose();
					}
					if (sPSite2 != null)
					{
						sPSite2.Dispose();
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
				// Settings are frozen and returned only when no errors or warnings were collected.
				if (brireRelExportSettings != null && base.H.Count == 0 && base.P.Count == 0)
				{
					brireRelExportSettings.Freeze();
					result = new CopyMoveProcessor.IB.h(sPBaseType, sPListTemplateType, brireRelExportSettings);
		
					return result;
				}
				result = null;
		
				return result;
			}

			/// <summary>
			/// Builds an export object for an item: a file by the file's id, a folder by the
			/// folder's id, otherwise a list item by the item's id. The root folder is the URL up
			/// to the last '/'. For example, "/sites/a/Docs/x.txt" gives "/sites/a/Docs".
			/// </summary>
			private static BRIRERELExportObject t(SPList S, SPListItem B)
			{
				SPFile file = B.File;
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
					if (B.FileSystemObjectType == SPFileSystemObjectType.Folder)
					{
						SPFolder folder = B.Folder;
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
							Id = B.UniqueId,
							Url = Url.Combine(new string[]{S.ParentWebUrl, B.Url})
						};
					}
				}
				result.RootFolderUrl = result.Url.Substring(0, result.Url.LastIndexOf('/'));
				return result;
			}

			[SuppressMessage("SPCAF.Rules.SupportabilityGroup", "SPC030207:DoNotWriteToFileSystem", Justification = "By design - temporary disk storage is required for ZIP import.")]
			private CopyMoveProcessor.IB.h E(CopyMoveProcessor.H S)
			{
				BRIRERELImportSettings brireRelImportSettings = null;
				CopyMoveProcessor.CB cB = null;
				SPSite sPSite = null;
				SPWeb sPWeb = null;
				SPFolder sPFolder = null;
				SPBaseType sPBaseType = SPBaseType.Unused;
				SPListTemplateType sPListTemplateType = SPListTemplateType.InvalidType;
				CopyMoveProcessor.IB.h result;
				string text;
				// An existing directory is used as it is. Any other existing file is treated as a
				// ZIP package, and a missing path is error 205.
				if (Directory.Exists(S.SB))
				{
					text = S.SB;
				}
				else
				{
					if (!File.Exists(S.SB))
					{
						string text2 = TN.B("Error_ImportSourceNotFound_Template", base.P, new object[]{S.SB});
						base.H.S(205, text2);
						result = null;

						return result;
					}
					// The extraction folder name comes from a value on the request, so concurrent
					// imports do not share a directory.
					text = Path.Combine(base.P.TemporaryFilesLocation, ((CopyMoveProcessor.OB)S).A);
					try
					{
						CopyMovePackager.ExtractPackage(text, S.SB);
					}
					catch (InvalidDataException)
					{
						string text2 = TN.B("Error_ImportInvalidZipFile_Template", base.P, new object[]{S.SB});
						base.H.S(206, text2);
						result = null;

						return result;
					}
					catch (IOException ex)
					{
						this.S.Error(ex.Message, ex, new object[0]);
						base.H.S(209, ex.Message);
						result = null;

						return result;
					}
				}
				CopyMoveProcessor.IB.h result2;
				try
				{
					this.S.Debug("Opening target site '{0}'", new object[]{S.BB});
					sPSite = this.P(S.BB);
					sPWeb = sPSite.OpenWeb();
					this.S.Debug("Opened target site '{0}'", new object[]{sPWeb.Url});
					BRIRERELUrl brireRelUrl = new BRIRERELUrl(S.BB);
					string canonicalPath = brireRelUrl.CanonicalPath;
					this.S.Debug("Opening target folder '{0}'", new object[]{canonicalPath});
					sPFolder = sPWeb.GetFolder(canonicalPath);
					if (!sPFolder.Exists)
					{
						string text2 = TN.B("Error_FolderNotFound_Template", base.P, new object[]{S.BB});
						base.H.S(203, text2);
						result2 = null;
				
						return result2;
					}
					this.S.Debug("Opened target folder '{0}'", new object[]{sPFolder.ServerRelativeUrl});
					this.S.Debug("Opening target list \'{0}\'", new object[]{sPFolder.ParentListId});
					// With the second argument set to true, GetList is assumed to throw rather
					// than return null, so the null check may never be reached.
					SPList listOfFolder = sPWeb.Lists.GetList(sPFolder.ParentListId, true);
					if (listOfFolder == null)
					{
						string text2 = TN.B("Error_ListNotFound_Template", base.P, new object[]{sPFolder.ServerRelativeUrl});
						base.H.S(202, text2);
						result2 = null;
				
						return result2;
					}
					this.S.Debug("Opened target list '{0}'", new object[]{listOfFolder.RootFolder.ServerRelativeUrl});
					sPBaseType = listOfFolder.BaseType;
					sPListTemplateType = listOfFolder.BaseTemplate;
					SPUser sPUser = base.P(sPWeb);
					if (sPUser == null || !sPWeb.DoesUserHavePermissions(sPUser.LoginName, SPBasePermissions.Open))
					{
						string text3 = (sPUser == null) ? base.P.D : sPUser.LoginName;
						string text2 = TN.B("Error_AccessDenied_OpenSite_Template", base.P, new object[]{text3, sPWeb.Url});
						base.H.S(210, text2);
						result2 = null;
				
						return result2;
					}
					this.S.Debug("Target user is '{0}', SiteAdmin={1}", new object[]{sPUser.LoginName, sPUser.IsSiteAdmin});
					BRIRERELContext brireRelContext = new BRIRERELContext(null, null, sPSite, sPWeb, listOfFolder, sPFolder, sPUser);
					brireRelImportSettings = this.t(sPWeb, listOfFolder, sPUser, text);
					string path = Path.Combine(text, "Manifest.xml");
					BRIRERELDeploymentManifest brireRelDeploymentManifest;
					// An existing Manifest.xml is used. Without one, a manifest can only be
					// generated for document libraries.
					if (File.Exists(path))
					{
						brireRelDeploymentManifest = BRIRERELDeploymentManifest.Create(File.ReadAllText(path));
					}
					else
					{
						if (listOfFolder.BaseType != SPBaseType.DocumentLibrary)
						{
							string text2 = TN.B("Error_MissingManifest", base.P, new object[0]);
							base.H.S(207, text2);
							result2 = null;

							return result2;
						}
						brireRelDeploymentManifest = new BRIRERELDeploymentManifestBuilder
						{
							AuthorLoginName = sPUser.LoginName,
							VersionNumber = (listOfFolder.EnableMinorVersions ? "0.1" : "1.0")
						}.CreateManifestFromFiles(text, sPWeb, listOfFolder, true);
						// The generated manifest is saved in the import folder, so a later run
						// reads it instead of building it again.
						File.WriteAllText(path, brireRelDeploymentManifest.GetXml());
					}
					brireRelDeploymentManifest.Freeze();
					// Only the first site, web and list in the manifest are imported.
					BRIRERELSiteElement brireRelSiteElement = brireRelDeploymentManifest.Sites[0];
					BRIRERELWebElement brireRelWebElement = brireRelSiteElement.Webs[0];
					if (!brireRelWebElement.HasLists)
					{
						string text3 = TN.B("Error_Import_MissingList", base.P, new object[0]);
						// From here on, manifest problems throw CopyMoveException. Only
						// IOException is caught below, so these errors propagate to the caller.
						throw new CopyMoveException(202, text3);
					}
					BRIRERELListElement brireRelListElement = brireRelWebElement.Lists[0];
					if (!brireRelListElement.HasItems)
					{
						string text4 = TN.B("Error_Import_MissingItems", base.P, new object[0]);
						throw new CopyMoveException(204, text4);
					}
					if (!brireRelDeploymentManifest.HasRootElements)
					{
						throw new CopyMoveException(2, "Missing root element(s) in the Manifest.xml file");
					}
					bool flag = sPUser.IsSiteAdmin || sPUser.UserToken.IsSystemAccount;
					CopyMoveProcessor.PB pB = base.P(S, flag);
					// Manifests built outside SharePoint export turn off a validator option.
					if ("External".Equals(brireRelDeploymentManifest.Generator))
					{
						pB.SB = false;
					}
					// Mappings run from the most specific to the most general: the manifest's own
					// item mappings, then list, web and site wildcards.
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
					pB.H.AddRange(brireRelImportSettings.UrlMappings);
					cB = new CopyMoveProcessor.CB(pB, brireRelListElement, brireRelContext);
					cB.FB();
					// JB returns nonzero when validation fails, and EB returns false on failure.
					// Each failure ends the import with no settings returned.
					if (cB.JB() != 0)
					{
						result2 = null;

						return result2;
					}
					if (!cB.EB())
					{
						result2 = null;

						return result2;
					}
					if (((CopyMoveProcessor.RB)cB).JB(sPFolder) != 0)
					{
						result2 = null;

						return result2;
					}
					foreach (CopyMoveProcessor.Q current in S.A)
					{
						BRIRERELListItemElement brireRelListItemElement = current.M(brireRelDeploymentManifest);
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
					int num = 0;
					foreach (BRIRERELListItemElement current2 in brireRelListElement.Items)
					{
						// When no specific objects were selected, every manifest item is
						// validated.
						if (!brireRelImportSettings.HasImportObjects || brireRelImportSettings.ImportObjects.Include(current2))
						{
							if (((CopyMoveProcessor.OB)S).A == CopyMoveFileExistsAction.Rename)
							{
								// In rename mode, each item may add mappings to new names. These
								// are inserted into both the import settings and the validator's
								// mapping list, so the two resolve target URLs the same way.
								BRIRERELUrlMapping[] array = this.t(brireRelImportSettings.UrlMappings, current2, sPWeb);
								if (array != null && array.Length > 0)
								{
									BRIRERELUrlMapping[] array2 = array;
									for (int i = 0; i < array2.Length; i++)
									{
										BRIRERELUrlMapping brireRelUrlMapping = array2[i];
										this.S.Debug("Configuring rename of item '{0}' to '{1}'", new object[]{brireRelUrlMapping.SourceUrlPattern, brireRelUrlMapping.TargetUrlPattern});
										brireRelImportSettings.UrlMappings.Insert(brireRelUrlMapping);
										((CopyMoveProcessor.WB)cB).JB.H.Insert(brireRelUrlMapping);
									}
								}
							}
							if (cB.JB(current2) == CopyMoveProcessor.UB.T)
							{
								break;
							}
							num++;
							// Progress is capped at 20% of the total, in the same way as export.
							double num2 = 20.0 * ((double)num / (double)count);
							base.P(null, -1, (int)num2);
						}
					}
					// Attachments are imported only when they were requested and the target list
					// allows them. They are overwritten only in Overwrite mode.
					if (S.IB && listOfFolder.EnableAttachments)
					{
						brireRelImportSettings.IncludeElements |= BRIRERELDeploymentElements.Attachments;
						if (((CopyMoveProcessor.OB)S).A == CopyMoveFileExistsAction.Overwrite)
						{
							brireRelImportSettings.OverwriteElements |= BRIRERELDeploymentElements.Attachments;
						}
					}
				}
				catch (IOException)
				{
					if (sPWeb == null)
					{
						string text2 = TN.B("Error_SiteNotFound_Template", base.P, new object[]{S.BB});
						base.H.S(201, text2);
					}
					else if (sPFolder == null)
					{
						string text2 = TN.B("Error_FolderNotFound_Template", base.P, new object[]{S.BB});
						base.H.S(203, text2);
					}
				}
				finally
				{
					if (cB != null)
					{
						// Unlike export, HB always runs on cleanup, and it is the only place it is
						// called for import.
						cB.HB();
						if (((CopyMoveProcessor.WB)cB).JB)
						{
							base.H.AddRange(((CopyMoveProcessor.WB)cB).JB);
						}
						if (((CopyMoveProcessor.WB)cB).AB && ((CopyMoveProcessor.OB)S).A)
						{
							base.P.AddRange(((CopyMoveProcessor.WB)cB).AB);
						}
						base.P.TotalFolderCount = cB.ValidatedFolderCount;
						base.P.TotalFileCount = cB.ValidatedFileCount;
						base.P.TotalItemCount = cB.ValidatedItemCount;
						base.P.TotalByteCount = cB.ValidatedFilesSize;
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
				if (base.H.Count == 0 && base.P.Count == 0)
				{
					// Mappings are sorted by priority after the rename insertions, so specific
					// mappings take precedence over the wildcards.
					brireRelImportSettings.UrlMappings.SortByPriority();
					brireRelImportSettings.Freeze();
					result2 = new CopyMoveProcessor.IB.h(sPBaseType, sPListTemplateType, brireRelImportSettings);

					return result2;
				}
				result = null;
		
				return result;
			}
		}
	}
}
