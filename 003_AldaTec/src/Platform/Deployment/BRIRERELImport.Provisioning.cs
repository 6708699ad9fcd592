/*
 * Imports pages, files and list items into SharePoint: it rebuilds Web Parts on pages, declares
 * records, starts workflows, stamps version authors and times, resolves content types, and maps
 * exported users and groups onto the target site. Web Part provisioning checks each exported
 * definition against a per-page cache of storage keys and definitions, so only changed parts are
 * replaced. Site contexts, users, groups, allowed content types and workflow subscriptions are
 * kept in dictionaries on the importer, so repeated lookups in one import reuse earlier results.
 * Content files are read from a configured folder, and paths that resolve outside it are rejected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;
using System.Web.UI.WebControls.WebParts;
using System.Xml;
using Microsoft.Office.RecordsManagement.RecordsRepository;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Publishing;
using Microsoft.SharePoint.Taxonomy;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint.WorkflowServices;
using AldaTec.Common;
using AldaTec.Diagnostics;
using AldaTec.Platform.Deployment.Model;
using AldaTec.Platform.Extensions;

namespace AldaTec.Platform.Deployment
{
	public partial class BRIRERELImport
	{
		private partial class ObjectModelImporter
		{
			/// <summary>
			/// Builds the warning text with as much location detail as is known: the bare exception
			/// message when no file is given, the file URL when only the file is known, and the
			/// file URL plus version number when both are known.
			/// </summary>
			static string BuildWarningForFileState(Exception Ex, BRIRERELFileElement File, BRIRERELFileVersionElement FileVersion)
			{
				string message;
				if (File == null)
					message = Ex.Message;
				else if (FileVersion == null)
					message = Resources.FormatString("BRIRERELImport_FileImportError_Template", File.ServerUrl, Ex.Message);
				else
					message = Resources.FormatString("BRIRERELImport_FileVersionImportError_Template", File.ServerUrl, FileVersion.Version, Ex.Message);

				return message;
			}

			/// <summary>
			/// Declares the item as a record, then restores the exported declaration time when the
			/// version state carries one. The item is fetched again by URL after the declaration so
			/// that the update starts from the values the declaration wrote. The update runs with
			/// item events disabled, and SystemUpdate is used so that no new version is created.
			/// </summary>
			void ProvisionStateItem(BRIRERELListItemVersionElement ListItemState, SPListItem ListItem)
			{
				var itemUrl = AldaTec.Common.Url.Combine(new[] { ListItem.Web.ServerRelativeUrl, ListItem.Url });

				log.Debug("Declaring item '{0}' as a record", itemUrl);

				Records.DeclareItemAsRecord(ListItem);

				if (ListItemState !=null)
				{
					var recDate = ListItemState.Fields["_vti_ItemDeclaredRecord"];
					if (recDate != null)
					{
						// The exported value is treated as UTC and is converted to local time
						// before it is written back; a value that is not a DateTime makes this
						// cast throw.
						var utcRecDate = (DateTime)recDate.Value;
						ListItem = ListItem.Web.GetListItem(itemUrl);
						using (new DisabledItemEventsScope())
						{
							ListItem["_vti_ItemDeclaredRecord"] = utcRecDate.ToLocalTime();
							ListItem.SystemUpdate();
						}
					}
				}
			}

			/// <summary>
			/// Overloads that take Web Parts either from the file element or from one file version,
			/// using the version's parent file for URL mapping.
			/// </summary>
			void ProvisionFileWebParts(DeploymentContext Context, BRIRERELFileElement File, SPFile SPFile, CacheEntries Cache)
			{
				ProvisionFileWebParts(Context, File, SPFile, File.WebParts, Cache);
			}

			void ProvisionFileWebParts(DeploymentContext Context, BRIRERELFileVersionElement FileVersion, SPFile SPFile, CacheEntries Cache)
			{
				ProvisionFileWebParts(Context, FileVersion.ParentFile, SPFile, FileVersion.WebParts, Cache);
			}

			/// <summary>
			/// Makes the page's shared Web Parts match the exported set. It first decides which
			/// existing parts to delete, stops if deletions are needed but Web Parts may not be
			/// overwritten, then imports each exported part, adding new ones and replacing those
			/// whose definition changed.
			/// </summary>
			void ProvisionFileWebParts(DeploymentContext Context, BRIRERELFileElement File, SPFile SPFile, BRIRERELWebPartElementCollection WebParts, CacheEntries Cache)
			{
				log.Debug("Importing Web Parts to page '{0}'", SPFile.ServerRelativeUrl);

				SPLimitedWebPartManager WPManager = null;
				try
				{
					WPManager = SPFile.GetLimitedWebPartManager(PersonalizationScope.Shared);

					Dictionary<Guid, WebPart> wpPage = new Dictionary<Guid, WebPart>();
					List<WebPart> wpDelete = new List<WebPart>();

					// With an empty cache, every part on the page is marked for deletion. With a
					// non-empty cache, only parts the cache knows by storage key are considered: a
					// known part whose id is no longer exported is deleted, and one that is still
					// exported is kept in wpPage for a later update. Parts the cache does not know
					// are left on the page.
					foreach (WebPart wpExisting in WPManager.WebParts)
					{
						if (Cache.Count == 0)
							wpDelete.Add(wpExisting);
						else
						{
							Guid wpStorageKey = WPManager.GetStorageKey(wpExisting);
							var wpEntry = Cache.GetByStorageKey(wpStorageKey);
							if (wpEntry != null)
							{
								if (!WebParts.Contains(wpEntry.WebPartId))
									wpDelete.Add(wpExisting);
								else
									wpPage.Add(wpStorageKey, wpExisting);
							}
						}
					}

					if (wpDelete.Count > 0)
					{
						if (IsOverwritable(BRIRERELDeploymentElements.WebParts))
						{
							foreach (WebPart wpDeleteI in wpDelete)
							{
								log.Debug("Deleting Web Part '{0}'", wpDeleteI.Title);
								WPManager.DeleteWebPart(wpDeleteI);
							}
						}
						else
						{
							// Returning here leaves the page unchanged, even when some exported
							// parts would be new.
							log.Debug("Web Parts already exist on the page - skipping Web Part import!");
							return;
						}
					}

					// A trailing slash is added to both site URLs so that mapping "/sites/a/"
					// cannot also rewrite "/sites/ab/...".
					var deploymentSite = File.ParentWeb.ServerUrl;
					if (!deploymentSite.EndsWith("/"))
						deploymentSite += "/";

					var currentSite = Context.Web.ServerRelativeUrl;
					if (!currentSite.EndsWith("/"))
						currentSite += "/";

					// Only URLs directly after '>' (element text) or '="' (attribute value) are
					// rewritten. For example, with deployment site "/sites/src/" and current site
					// "/sites/dst/", the text href="/sites/src/page.aspx" becomes
					// href="/sites/dst/page.aspx".
					var deploymentSiteDQ = '>' + deploymentSite;
					var currentSiteDQ = '>' + currentSite;
					var deploymentSiteSQ = "=\"" + deploymentSite;
					var currentSiteSQ = "=\"" + currentSite;

					foreach (BRIRERELWebPartElement wp in WebParts)
					{
						log.Debug("Importing Web Part '{0}' to the '{1}' zone", wp.Title, wp.ZoneID);

						string xmlObj;
						// An inline Base64 definition takes priority over a content file
						// reference; a part that has neither is skipped. The decoded bytes are
						// read with the system default encoding.
						if (!string.IsNullOrEmpty(wp.Value))
						{
							var xmlData = Convert.FromBase64String(wp.Value);
							xmlObj = Encoding.Default.GetString(xmlData);
						}
						else if (!string.IsNullOrEmpty(wp.Content))
							xmlObj = GetContentProcedural(wp.Content);
						else
							continue;

						if (Settings.MapUrls)
						{
							xmlObj = xmlObj.Replace(deploymentSiteDQ, currentSiteDQ);
							xmlObj = xmlObj.Replace(deploymentSiteSQ, currentSiteSQ);
						}

						// With no cache entry the part is new and is added. With an entry, the
						// part is replaced only when its mapped definition text differs from the
						// cached one; an identical definition leaves the page part untouched.
						var entry = Cache.Get(wp.Id);
						if (entry == null)
							AddWebPart(WPManager, wp, xmlObj, SPFile, Cache);
						else
						{
							if (!entry.Definition.Equals(xmlObj))
							{
								WebPart wpExisting;
								if (wpPage.TryGetValue(entry.WebPartKey, out wpExisting) && wpExisting != null)
								{
									log.Debug("Deleting Web Part '{0}' for update", wpExisting.Title);
									WPManager.DeleteWebPart(wpExisting);
								}
								// The cache entry is removed before the re-add because AddWebPart
								// adds a fresh entry under the same id with the new storage key.
								Cache.Remove(wp.Id);

								AddWebPart(WPManager, wp, xmlObj, SPFile, Cache);
							}
						}
					}
				}
				finally
				{
					// The web opened by the manager is disposed together with the manager, on
					// every exit path including the early return.
					if (WPManager != null)
					{
						WPManager.Web.Dispose();
						WPManager.Dispose();
					}
				}
			}

			/// <summary>
			/// Imports one Web Part definition, applies its closed and hidden state, places it in
			/// its zone and index, and records its storage key and definition in the cache so that
			/// later runs can detect changes. Import errors come either from the manager's error
			/// output or from an exception message, and are reported the same way.
			/// </summary>
			void AddWebPart(SPLimitedWebPartManager WPManager, BRIRERELWebPartElement Part, string XmlObj, SPFile File, CacheEntries Cache)
			{
				XmlReader xmlObjReader = null;
				string importerrors = null;
				try
				{
					log.Debug("Importing Web Part");

					xmlObjReader = new XmlTextReader(new StringReader(XmlObj));
					var ImportWebPart = WPManager.ImportWebPart(xmlObjReader, out importerrors);
					if (ImportWebPart != null)
					{
						// Closing happens before the part is added to the zone, and only when the
						// imported definition is not already closed.
						if (Part.Closed && !ImportWebPart.IsClosed)
							WPManager.CloseWebPart(ImportWebPart);

						ImportWebPart.Hidden = Part.Hidden;

						WPManager.AddWebPart(ImportWebPart, Part.ZoneID, Part.ZoneIndex);
						var webpartKey = WPManager.GetStorageKey(ImportWebPart);
						Cache.Add(Part.Id, webpartKey, XmlObj);
					}
				}
				catch (Exception Ex)
				{
					importerrors = Ex.Message;
				}
				finally
				{
					if (xmlObjReader != null)
						xmlObjReader.Close();
				}

				// A null import result with no error text adds nothing and reports nothing. With
				// errors, HaltOnWarning turns the warning into an exception; otherwise it is
				// logged and signalled, and the import carries on.
				if (!string.IsNullOrEmpty(importerrors))
				{
					log.Warn("Error importing Web Part definition: {0}", XmlObj);
					var warningMessage = Resources.FormatString("BRIRERELImport_WebPartImportError_Template", Part.Title, importerrors, File.Name);
					if (Settings.HaltOnWarning)
						throw new BRIRERELImportException(Part, warningMessage);
					log.Warn(warningMessage);
					SignalWarning(Part, warningMessage, null);
				}
			}

			/// <summary>
			/// Returns the text between the last '/' and the last ','; for example
			/// "Root/Group/Name,Label" gives "Name". When there is no comma after the last slash,
			/// the whole string is returned unchanged.
			/// </summary>
			static string GetNameFromMIP(string MIP)
			{
				var sepPos = MIP.LastIndexOf('/');
				var termPos = MIP.LastIndexOf(',');
				if (termPos > sepPos)
				{
					var length = termPos - sepPos - 1;
					return MIP.Substring(sepPos + 1, length);
				}
				return MIP;
			}

			/// <summary>
			/// Returns the trimmed text after the last comma, so "Name, Label" gives "Label". With
			/// no comma, the index becomes 0 and the whole string comes back trimmed; when the
			/// comma is the last character, the string comes back untrimmed.
			/// </summary>
			static string GetLabelFromMIP(string MIP)
			{
				var termPos = MIP.LastIndexOf(',') + 1;
				return termPos < MIP.Length ? MIP.Substring(termPos).Trim() : MIP;
			}

			void ProvisionFileListItem(DeploymentContext Context, SPListItem ListItem)
			{
				StartListItemWorkflows(Context, ListItem);
			}

			/// <summary>
			/// Starts every startable workflow association in the import context of the item's
			/// list. The item is loaded again by ID through that context, which may belong to an
			/// impersonated user, so that workflows start under that identity.
			/// </summary>
			void StartListItemWorkflows(DeploymentContext Context, SPListItem ListItem)
			{
				var srcListUrl = AldaTec.Common.Url.Combine(new[] { Context.Web.Url, Context.List.RootFolder.Url });
				var srcItemUrl = AldaTec.Common.Url.Combine(new[] { Context.Web.Url, ListItem.Url });
				var impWebContext = ParseImportWebUrl(new Common.Url(srcListUrl));
				var impListItem = impWebContext.List.GetItemById(ListItem.ID);

				foreach (SPWorkflowAssociation workflow in impWebContext.StartableWorkflows)
				{
					try
					{
						var workflowContentType = workflow.ParentContentType;
						// Associations bound to a content type run only on items of that exact
						// content type id; associations with no content type run on every item.
						if (workflowContentType != null && workflowContentType.Id != impListItem.ContentTypeId)
							continue;

						log.Info("Starting workflow '{0}' on item '{1}'", workflow.Name, srcItemUrl);

						impWebContext.Site.WorkflowManager.StartWorkflow(impListItem, workflow, workflow.AssociationData,
							(SPWorkflowRunOptions)6);
					}
					catch (Exception Ex)
					{
						// A failure is logged and the loop goes on, so one broken association does
						// not stop the others.
						log.Error("Error starting workflow '{0}' on item '{1}'", Ex, workflow.Name, srcItemUrl);
					}
				}
			}

			/// <summary>
			/// Starts each enabled workflow subscription on the list that lists "ItemAdded" among
			/// its event types. The subscriptions are cached per list ID in lookupCache for the
			/// whole import.
			/// </summary>
			void ProvisionFileListItemWorkflow(DeploymentContext Context, SPListItem ListItem)
			{
				var sourceUrl = AldaTec.Common.Url.Combine(new[] { Context.Web.Url, Context.List.RootFolder.Url });
				var cacheKey = "WorkflowSubscriptions_" + Context.List.ID;
				var itemUrl = AldaTec.Common.Url.Combine(new[] { Context.Web.Url, ListItem.Url });

				object cacheEntry;

				WorkflowSubscriptionCollection subs = null;
				// A null result is cached too when the subscription service is unavailable, so
				// that the service is not queried again for this list. When an exception is thrown
				// nothing is cached, and the next item on the list tries again.
				if (!lookupCache.TryGetValue(cacheKey, out cacheEntry))
				{
					try
					{
						var CachedImportWebContext = ParseImportWebUrl(new Common.Url(sourceUrl));
						var serviceManagerLocal = new WorkflowServicesManager(CachedImportWebContext.Web);
						var subscriptionService = serviceManagerLocal.GetWorkflowSubscriptionService();
						if (subscriptionService != null)
						{
							subs = subscriptionService.EnumerateSubscriptionsByList(CachedImportWebContext.List.ID);
							lookupCache.Add(cacheKey, subs);
						}
						else
							lookupCache.Add(cacheKey, null);
					}
					catch (Exception Ex)
					{
						log.Error("Error retrieving workflow subscriptions for list '{0}'", Ex, sourceUrl);
					}
				}
				else
				{
					subs = (WorkflowSubscriptionCollection)cacheEntry;
				}

				if (subs != null)
				{
					foreach (var sub in subs)
					{
						if (!sub.Enabled)
							continue;

						var wfName = sub.Name;
						try
						{
							foreach (var evt in sub.EventTypes)
							{
								if ("ItemAdded".Equals(evt))
								{
									log.Info("Starting workflow '{0}' on item '{1}'", wfName, itemUrl);

									var wfParams = new Dictionary<string, object>();

									var CachedImportWebContext = ParseImportWebUrl(new Common.Url(sourceUrl));
									var serviceManagerLocal = new WorkflowServicesManager(CachedImportWebContext.Web);
									serviceManagerLocal.GetWorkflowInstanceService().StartWorkflowOnListItem(sub, ListItem.ID,wfParams);

									// The break makes sure each subscription starts at most once
									// per item, even when "ItemAdded" appears more than once.
									break;
								}
							}
						}
						catch (Exception Ex)
						{
							log.Error("Error starting workflow '{0}' on item '{1}'", Ex, wfName, itemUrl);
						}
					}
				}
			}

			/// <summary>
			/// Writes the creation and modification times and users of one file version straight
			/// through the content database helper. Times stay DateTime.MinValue unless item times
			/// are included. Users come from the exported ids when item users are included, and
			/// otherwise both are the context user.
			/// </summary>
			void ProvisionFileVersionDetails(DeploymentContext Context, Guid FileId, int Version, BRIRERELListItemElement ListItem, BRIRERELListItemVersionElement ListItemVersion)
			{
				var created = DateTime.MinValue;
				var modified = DateTime.MinValue;
				SPUser createdBy = null;
				SPUser modifiedBy = null;

				if (IsIncludeUserInfo(BRIRERELIncludeUserInfo.ItemTimes))
				{
					if (ListItem != null)
						created = ListItem.Created;
					if (ListItemVersion != null)
						modified = ListItemVersion.Modified;
				}

				if (IsIncludeUserInfo(BRIRERELIncludeUserInfo.ItemUsers))
				{
					if (ListItem != null && ListItem.Author > 0)
					{
						// When the exported author cannot be resolved, the configured fallback
						// login is tried; if that fails too, or no fallback is set, createdBy
						// stays null.
						if (!GetSiteUser(Context.Web, ListItem.Author, out createdBy))
						{
							if (!string.IsNullOrEmpty(Settings.FallbackUser))
								GetSiteUser(Context.Web, Settings.FallbackUser, out createdBy);
						}
					}

					if (ListItemVersion != null && ListItemVersion.Editor > 0)
					{
						if (!GetSiteUser(Context.Web, ListItemVersion.Editor, out modifiedBy))
						{
							if (!string.IsNullOrEmpty(Settings.FallbackUser))
								GetSiteUser(Context.Web, Settings.FallbackUser, out modifiedBy);
						}
					}
					else
						modifiedBy = createdBy;
				}
				else
				{
					createdBy = GetContextUser(Context);
					modifiedBy = GetContextUser(Context);
				}

				Context.ContentDatabaseHelper.UpdateItem(FileId, Version, created, modified, createdBy, modifiedBy);
			}

			/// <summary>
			/// Writes only the modification time and editor of a list item version. Unlike the file
			/// version path there is no fallback login: any unresolved editor falls back to the
			/// context user, so modifiedBy is never passed as null.
			/// </summary>
			void ProvisionFileListItemVersionDetails(DeploymentContext Context, Guid FileId, int Version, BRIRERELListItemVersionElement ListItemVersion)
			{
				var modified = DateTime.MinValue;
				SPUser modifiedBy = null;

				if (IsIncludeUserInfo(BRIRERELIncludeUserInfo.ItemTimes) && ListItemVersion != null)
					modified = ListItemVersion.Modified;

				if (IsIncludeUserInfo(BRIRERELIncludeUserInfo.ItemUsers) && ListItemVersion != null && ListItemVersion.Editor > 0)
				{
					GetSiteUser(Context.Web, ListItemVersion.Editor, out modifiedBy);
				}

				if (modifiedBy == null)
					modifiedBy = GetContextUser(Context);

				Context.ContentDatabaseHelper.UpdateItem(FileId, Version, modified, modifiedBy);
			}

			/// <summary>
			/// Returns true only when every flag bit in Info is set in the settings, so a combined
			/// value asks for all of its parts at once.
			/// </summary>
			bool IsIncludeUserInfo(BRIRERELIncludeUserInfo Info)
			{
				return (Settings.IncludeUserInfo & Info) == Info;
			}

			DeploymentContext GetContext(BRIRERELWebElement Web)
			{
				return GetContext(new AldaTec.Common.Url(MapUrl(Web.ServerUrl).ToString()));
			}

			DeploymentContext GetContext(string Url)
			{
				return GetContext(new AldaTec.Common.Url(Url));
			}

			/// <summary>
			/// Contexts are cached under the lower-cased URL, so URLs that differ only in case
			/// share one context. The "SYSCTX:" prefix keeps these apart from the import contexts
			/// stored in the same dictionary under "IMPCTX:".
			/// </summary>
			DeploymentContext GetContext(AldaTec.Common.Url Url)
			{
				DeploymentContext webContext;
				var webUrlI = "SYSCTX:" + Url.ToString().ToLower();
				if (!contexts.TryGetValue(webUrlI, out webContext))
				{
					webContext = SystemContextForUrl(Url);
					contexts.Add(webUrlI, webContext);
				}

				return webContext;
			}

			DeploymentContext ParseImportWebUrl(AldaTec.Common.Url Url)
			{
				DeploymentContext webContext;
				var webUrlI = "IMPCTX:" + Url.ToString().ToLower();
				if (!contexts.TryGetValue(webUrlI, out webContext))
				{
					webContext = MapperContextForUrl(Url);
					contexts.Add(webUrlI, webContext);
				}

				return webContext;
			}

			/// <summary>
			/// Builds a context on the target site and web. A list is looked up only when the path
			/// is longer than the web's server-relative URL, and a subfolder only when the path is
			/// longer than the list's root folder; otherwise the root folder is used. An
			/// ArgumentException from these lookups is rethrown as an import exception naming the
			/// URL.
			/// </summary>
			DeploymentContext SystemContextForUrl(AldaTec.Common.Url Url)
			{
				log.Debug("Creating system context for '{0}'", Url);

				try
				{
					var site = targetSite;
					var web = targetWeb;
					SPList list = null;
					var siteurl = Url.CanonicalPath;
					if (siteurl.Length > web.ServerRelativeUrl.Length)
						list = web.TryGetList(siteurl);
					SPFolder folder = null;
					if (list != null && siteurl.Length > list.RootFolder.ServerRelativeUrl.Length)
						folder = web.GetFolder(siteurl);
					else if (list != null)
						folder = list.RootFolder;

					return new DeploymentContext(contentDatabaseHelper, site, web, list, folder);
				}
				catch (ArgumentException Ex)
				{
					var message = string.Format("Invalid URL on Web element! URL={0}", Url.Path);
					throw new BRIRERELImportException(null, message, Ex);
				}
			}

			/// <summary>
			/// Chooses the site and web for import operations. Once an impersonated site has been
			/// opened it is reused for every later URL. When a context user is configured, a new
			/// site is opened with that user's token and stored in otherSite and otherWeb; with no
			/// context user, the target site and web are used. The list and folder are then
			/// resolved the same way as in SystemContextForUrl.
			/// </summary>
			DeploymentContext MapperContextForUrl(AldaTec.Common.Url Url)
			{
				log.Debug("Creating user context for '{0}'", Url);

				SPSite site;
				SPWeb web;
				if (otherSite != null && otherWeb != null)
				{
					site = otherSite;
					web = otherWeb;
				}
				else if (!string.IsNullOrEmpty(Settings.ContextUser))
				{
					SPUserToken userToken = null;
					try
					{
						var siteUser = targetSite.RootWeb.SiteUsers[Settings.ContextUser];
						log.Debug("Impersonating target site collection as '{0}'", siteUser.LoginName);
						userToken = siteUser.UserToken;
					}
					catch (SPException Ex)
					{
						// An unknown context user stops the import instead of quietly falling back
						// to the target site.
						var message = string.Format("Could not identify the import context user '{0}'", Settings.ContextUser);
						throw new BRIRERELImportException(null, message, Ex);
					}

					site = otherSite = new SPSite(Url.ToString(), userToken);
					web = otherWeb = otherSite.OpenWeb();
				}
				else
				{
					site = targetSite;
					web = targetWeb;
				}
				SPList list = null;
				var weburl = Url.CanonicalPath;
				if (weburl.Length > web.ServerRelativeUrl.Length)
					list = web.TryGetList(weburl);
				SPFolder folder = null;
				if (list != null && weburl.Length > list.RootFolder.ServerRelativeUrl.Length)
					folder = web.GetFolder(weburl);
				else if (list != null)
					folder = list.RootFolder;

				return new DeploymentContext(contentDatabaseHelper, site, web, list, folder);
			}

			/// <summary>
			/// Resolves the target content type, then restricts it for items inside a document set.
			/// The allowed types are cached per document set folder; a null result is stored as an
			/// empty collection, and an empty collection disables the check.
			/// </summary>
			SPContentTypeId GetContentTypeId(DeploymentContext Context, BRIRERELListItemVersionElement ListItemVersion, SPContentTypeCollection targetContentTypes)
			{
				var cTypeId = GetContentTypeId(ListItemVersion, targetContentTypes);
				if (cTypeId != SPContentTypeId.Empty && Context.DocumentSet != null)
				{
					var folder = Context.DocumentSet;
					SPContentTypeIdCollection AllowedCTypes;
					if (!contentTypeIds.TryGetValue(folder.UniqueId, out AllowedCTypes))
					{
						AllowedCTypes = folder.GetAllowedContentTypes();
						if (AllowedCTypes == null)
							AllowedCTypes = new SPContentTypeIdCollection();
						contentTypeIds.Add(folder.UniqueId, AllowedCTypes);
					}

					if (AllowedCTypes.Count > 0)
					{
						// A type is accepted when either it or its direct parent is allowed;
						// otherwise the best allowed match replaces it. A folder type whose best
						// match is not a folder type is left unchanged.
						if (AllowedCTypes.Contains(cTypeId.Parent) || AllowedCTypes.Contains(cTypeId))
							return cTypeId;

						var NewCTypeId = AllowedCTypes.BestMatch(cTypeId);
						if (cTypeId.IsChildOf(SPBuiltInContentTypeId.Folder) && !NewCTypeId.IsChildOf(SPBuiltInContentTypeId.Folder))
							log.Debug("The folder content type '{0}' is not allowed in the document set '{1}'. Forcing default folder content type.", cTypeId.ToString(), folder.ServerRelativeUrl);
						else
						{
							log.Debug("The content type '{0}' is not allowed in the document set '{1}'. Mapping to '{2}'", cTypeId.ToString(), folder.ServerRelativeUrl, NewCTypeId.ToString());
							cTypeId = NewCTypeId;
						}
					}
				}
				else if (cTypeId.Parent == SPBuiltInContentTypeId.Folder && !Context.List.EnableFolderCreation)
					cTypeId = targetContentTypes.BestMatch(cTypeId.ToString(), cTypeId);

				return cTypeId;
			}

			[SuppressMessage("SPCAF.Rules.BestPracticesGroup", "SPC055201:ConsiderBestMatchForContentTypesRetrieval", Justification = "By design to support mapping content types by name across site collections.")]
			SPContentTypeId GetContentTypeId(BRIRERELListItemVersionElement ListItemVersion, SPContentTypeCollection targetContentTypes)
			{
				var contentTypeName = ListItemVersion.ContentType;
				if (Settings.HasContentTypeMappings)
				{
					var type = Settings.ContentTypeMappings.GetTargetContentType(ListItemVersion.ContentTypeId, contentTypeName, targetContentTypes);
					if (type != null)
						return type.Id;
				}

				if (!string.IsNullOrEmpty(contentTypeName))
				{
					var type = targetContentTypes[contentTypeName];
					if (type != null)
						return type.Id;
				}

				if (!string.IsNullOrEmpty(ListItemVersion.ContentTypeId))
					return targetContentTypes.BestMatch(ListItemVersion.ContentTypeId);

				return SPContentTypeId.Empty;
			}

			/// <summary>
			/// Both overloads change the passed hashtable in place and return that same instance,
			/// after merging the exported properties and adjusting the document ID keys.
			/// </summary>
			Hashtable ProcessItemPropertyValues(BRIRERELListItemElement TargetItem, Hashtable propertyValues)
			{
				TargetItem.Properties.MergeItemPropertyValues(propertyValues, Settings.ExcludeProperty);

				ProcessShredderStorageKey(propertyValues);

				return propertyValues;
			}

			Hashtable ProcessPropertyValues(BRIRERELFileVersionElement TargetFile, Hashtable propertyValues)
			{
				TargetFile.Properties.MergeFilePropertyValues(propertyValues, Settings.ExcludeProperty);

				ProcessShredderStorageKey(propertyValues);

				return propertyValues;
			}

			/// <summary>
			/// Merges the exported properties into the file's property bag and saves it. When a
			/// record restriction key is present, every record, hold and lock property is removed
			/// first, and the save runs with item events disabled. Any failure is only logged as a
			/// warning, so the import of the file continues.
			/// </summary>
			void ProcessFilePropertyValues(BRIRERELFileVersionElement ImportFile, SPFile TargetFile)
			{
				try
				{
					ProcessPropertyValues(ImportFile, TargetFile.Properties);

					if (TargetFile.Properties.ContainsKey("ecm_RecordRestrictions"))
					{
						TargetFile.Properties.Remove("_vti_ItemHoldRecordStatus");
						TargetFile.Properties.Remove("_vti_ItemDeclaredRecord");
						TargetFile.Properties.Remove("ecm_RecordRestrictions");
						TargetFile.Properties.Remove("ecm_ItemLockHolders");
						TargetFile.Properties.Remove("ecm_ItemDeleteBlockHolders");
						TargetFile.Properties.Remove("_dlc_Holds_Property");
						TargetFile.Properties.Remove("IconOverlay");
						using (new DisabledItemEventsScope())
							TargetFile.Update();
					}
					else
						TargetFile.Update();
				}
				catch (Exception Ex)
				{
					log.Warn(Ex.Message, Ex);
				}
			}

			/// <summary>
			/// Acts only when a document ID is present. When IDs are preserved, the persist flag is
			/// set to true, keeping an int value as 1 and otherwise using the string "True". When
			/// IDs are not preserved, both the ID and the flag are set to null.
			/// </summary>
			void ProcessShredderStorageKey(Hashtable PropertyValues)
			{
				if (!PropertyValues.ContainsKey("_dlc_DocId"))
					return;

				if (Settings.PreserveDocumentIds)
				{
					var storageKey = PropertyValues["_dlc_DocIdPersistId"];
					if (storageKey != null && storageKey is int)
						PropertyValues["_dlc_DocIdPersistId"] = 1;
					else
						PropertyValues["_dlc_DocIdPersistId"] = "True";
				}
				else
				{
					PropertyValues["_dlc_DocId"] = null;
					PropertyValues["_dlc_DocIdPersistId"] = null;
				}
			}

			/// <summary>
			/// Resolves a content reference against the configured folder. With no folder
			/// configured, the reference is returned as given and resolves against the process's
			/// current directory. The root gets a trailing separator so that "C:\export" does not
			/// accept "C:\exports\x". For example, "..\x.bin" under "C:\export" resolves to
			/// "C:\x.bin" and throws UnauthorizedAccessException; a rooted reference is checked the
			/// same way.
			/// </summary>
			string GetContentPath(string Content)
			{
				if (string.IsNullOrEmpty(Settings.FileLocation))
					return Content;

				var path = Path.Combine(Settings.FileLocation, Content);
				var root = Path.GetFullPath(Settings.FileLocation);
				if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
					root += Path.DirectorySeparatorChar;
				if (!Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase))
					throw new UnauthorizedAccessException(string.Format("The content file {0} is outside the content folder {1}", Content, Settings.FileLocation));

				return path;
			}

			/// <summary>
			/// Returns an open read-only stream that the caller must dispose. Only a missing file
			/// is wrapped as an import exception; the path check's exception and other IO errors
			/// propagate unchanged.
			/// </summary>
			Stream GetContentReference(BRIRERELFileVersionElement FileVersion)
			{
				var path = "";
				try
				{
					path = GetContentPath(FileVersion.Content);

					return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
				}
				catch (FileNotFoundException Ex)
				{
					var message = string.Format("Cannot find the content data file {0}", path);
					throw new BRIRERELImportException(FileVersion, message, Ex);
				}
			}

			/// <summary>
			/// Reads a content file as text for a Web Part definition; the missing-file exception
			/// carries no owning element.
			/// </summary>
			string GetContentProcedural(string content)
			{
				var path = "";
				try
				{
					path = GetContentPath(content);

					return File.ReadAllText(path);
				}
				catch (FileNotFoundException Ex)
				{
					var message = string.Format("Cannot find the content text file {0}", path);
					throw new BRIRERELImportException(null, message, Ex);
				}
			}

			byte[] GetContentReference(BRIRERELAttachmentElement Attachment)
			{
				var path = "";
				try
				{
					path = GetContentPath(Attachment.Content);

					return File.ReadAllBytes(path);
				}
				catch (FileNotFoundException Ex)
				{
					var message = string.Format("Cannot find the content data file {0}", path);
					throw new BRIRERELImportException(Attachment, message, Ex);
				}
			}

			/// <summary>
			/// Tries the id as a site user first and only then as a group, so an id found among the
			/// exported users never resolves to a group. It returns null when neither matches.
			/// </summary>
			SPPrincipal GetSitePrincipal(SPWeb Web, int Id)
			{
				SPUser user;
				if (GetSiteUser(Web, Id, out user))
					return user;

				SPGroup group;
				if (GetSiteGroup(Web, Id, out group))
					return group;

				return null;
			}

			bool GetSiteUser(SPWeb Web, int Id, out SPUser SiteUser)
			{
				BRIRERELUserElement user;
				return GetSiteUser(Web, Id, out SiteUser, out user);
			}

			/// <summary>
			/// Maps an exported user id to a site user, caching results by the invariant id string.
			/// It returns false when there is no current site element or it carries no users. The
			/// login is first looked up among existing site users, with lookup exceptions ignored,
			/// and only then ensured on the web. On a cache hit User stays null, because the
			/// exported element is read only on a miss.
			/// </summary>
			bool GetSiteUser(SPWeb Web, int Id, out SPUser SiteUser, out BRIRERELUserElement User)
			{
				SiteUser = null;
				User = null;

				if (currentSiteElement == null)
					return false;

				if (!currentSiteElement.HasUsers)
					return false;

				var idStr = Id.ToString(System.Globalization.CultureInfo.InvariantCulture);

				if (!users.TryGetValue(idStr, out SiteUser))
				{
					User = currentSiteElement.Users.GetByID(Id);
					if (User != null)
					{
						try
						{
							SiteUser = Web.SiteUsers[User.Login];
							users.Add(idStr, SiteUser);
						}
						catch (ArgumentException) { }
						catch (SPException) { }

						if (SiteUser == null)
						{
							try
							{
								SiteUser = Web.EnsureUser(User.Login);
								users.Add(idStr, SiteUser);
							}
							catch (SPException Ex)
							{
								var warningMessage = string.Format("Could not add site user '{0}' to the Web site '{1}'", User.Login, Web.Url);
								// With HaltOnWarning the failure stops the import; otherwise it is
								// logged and signalled, and the method returns false.
								if (Settings.HaltOnWarning)
									throw new BRIRERELImportException(User, warningMessage, Ex);
								log.Warn(warningMessage, Ex);
								SignalWarning(User, warningMessage, null);
							}
						}
					}
				}

				return SiteUser != null;
			}

			/// <summary>
			/// Resolves a login, used for the fallback user, by calling EnsureUser directly.
			/// Results are cached under the login string in the same dictionary as the id-keyed
			/// entries.
			/// </summary>
			bool GetSiteUser(SPWeb Web, string Login, out SPUser SiteUser)
			{
				SiteUser = null;

				if (currentSiteElement == null)
					return false;

				if (!currentSiteElement.HasUsers)
					return false;

				if (!users.TryGetValue(Login, out SiteUser))
				{
					try
					{
						SiteUser = Web.EnsureUser(Login);
						users.Add(Login, SiteUser);
					}
					catch (SPException Ex)
					{
						var warningMessage = string.Format("Could not add siteUser '{0}' to the Web site '{1}'", Login, Web.Url);
						if (Settings.HaltOnWarning)
							throw new BRIRERELImportException(null, warningMessage, Ex);
						log.Warn(warningMessage, Ex);
						SignalWarning(null, warningMessage, null);
					}
				}

				return SiteUser != null;
			}

			bool GetSiteGroup(SPWeb Web, int Id, out SPGroup SiteGroup)
			{
				BRIRERELGroupElement group;
				return GetSiteGroup(Web, Id, out SiteGroup, out group);
			}

			/// <summary>
			/// Maps an exported group id to a site group, first by name and then through the web's
			/// associated owner, member or visitor group when the exported web recorded that id as
			/// the matching association. Only groups that are found are cached, so a miss is worked
			/// out again on every call.
			/// </summary>
			bool GetSiteGroup(SPWeb Web, int Id, out SPGroup SiteGroup, out BRIRERELGroupElement Group)
			{
				SiteGroup = null;
				Group = null;

				if (currentSiteElement == null)
					return false;

				if (!currentSiteElement.HasUsers)
					return false;

				var idStr = Id.ToString(System.Globalization.CultureInfo.InvariantCulture);

				if (groups.TryGetValue(idStr, out SiteGroup))
					return true;

				Group = currentSiteElement.Groups.GetByID(Id);
				if (Group == null)
					return false;

				try
				{
					SiteGroup = Web.SiteGroups[Group.Name];
				}
				catch (SPException) { }
				catch (ArgumentException) { }

				if (SiteGroup == null)
				{
					if (Web.AssociatedOwnerGroup != null && currentWebElement.AssociatedOwnerGroupId == Id)
						SiteGroup = Web.SiteGroups.GetByID(Web.AssociatedOwnerGroup.ID);
					else if (Web.AssociatedMemberGroup != null && currentWebElement.AssociatedMemberGroupId == Id)
						SiteGroup = Web.SiteGroups.GetByID(Web.AssociatedMemberGroup.ID);
					else if (Web.AssociatedVisitorGroup != null && currentWebElement.AssociatedVisitorGroupId == Id)
						SiteGroup = Web.SiteGroups.GetByID(Web.AssociatedVisitorGroup.ID);
				}

				if (SiteGroup != null)
				{
					groups.Add(idStr, SiteGroup);
					return true;
				}

				return false;
			}
		}
	}
}
