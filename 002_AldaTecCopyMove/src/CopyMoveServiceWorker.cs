/*
 * Serves the web operations behind a copy/move destination picker. It returns translation strings,
 * list and content type column details, and lazily loaded tree nodes for sites, lists and folders.
 * It also runs keyword searches for destinations and creates folders, document sets and user site
 * links. Each operation reads the current SharePoint request context and delegates to the nested
 * TreeWorker and TreeNodeId classes or to helper workers. The result is serialized into a UTF-8
 * JSON stream. TreeNodeId turns a "site;list;folder" string into a BRIRERELContext that the caller
 * must dispose. Failures are logged and then either rethrown or returned as an error tree node the
 * client can display.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;
using System.Text;
using System.Web.Script.Serialization;
using Microsoft.Office.Server.Search.Query;
using Microsoft.Office.Server.Social;
using Microsoft.Office.Server.UserProfiles;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using AldaTec.Collections;
using AldaTec.Common;
using AldaTec.CopyMove.Models;
using AldaTec.Diagnostics;
using AldaTec.Platform;
using AldaTec.Platform.Configuration;
using AldaTec.Platform.Extensions;
using AldaTec.Platform.Query;

namespace AldaTec.CopyMove
{
	/// <summary>
	/// Implements the copy move service operations.
	/// </summary>
	internal class CopyMoveServiceWorker
	{
		/// <summary>
		/// Logger for the operations of this class, assigned once in the constructor.
		/// </summary>
		private readonly ILog _log;

		/// <summary>
		/// Initializes a new instance of the <see cref="CopyMoveServiceWorker" /> class.
		/// </summary>
		internal CopyMoveServiceWorker()
		{
			// Initializes the application before any operation runs, because GetTreeWorker reads
			// CopyMoveApplication.Settings. The check skips initialization when it has already
			// happened.
			if (!CopyMoveApplication.IsInitialized)
			{
				CopyMoveApplication.Initialize();
			}

			_log = LogManager.GetLogger(typeof(CopyMoveServiceWorker));
		}

		/// <summary>
		/// Gets a common translations required client-side.
		/// </summary>
		/// <returns>A <see cref="T:System.IO.Stream"/>.</returns>
		internal Stream GetTranslations()
		{
			try
			{
				// Each key maps to its resolved resource string, and JavaScriptSerializer turns
				// the dictionary into one JSON object keyed by those names. Dictionary.Add throws
				// on a repeated key, so each key may appear only once in this list.
				var translations = new TranslationDictionary();
				translations.AddTranslation("TreeView_AddSite_Label");
				translations.AddTranslation("TreeView_AddSite_Description");
				translations.AddTranslation("TreeView_RemoveLink_Label");
				translations.AddTranslation("TreeView_NewFolder_Label");
				translations.AddTranslation("TreeView_NewDocumentSet_Label");
				translations.AddTranslation("TreeView_SortByName_Label");
				translations.AddTranslation("TreeView_SortByTitle_Label");
				translations.AddTranslation("TreeView_SortByModifiedDate_Label");
				translations.AddTranslation("SearchView_ScopeAllSites_Label");
				translations.AddTranslation("SearchView_ScopeCurrentSite_Label");
				translations.AddTranslation("SearchView_ScopeCurrentList_Label");
				translations.AddTranslation("TreeView_Search_Label");
				// The response content type is set to JSON by WriteToStream; any failure is logged
				// as fatal and rethrown to the service host.
				return WriteToStream(translations);
			}
			catch (Exception e)
			{
				_log.Fatal(e.Message, e);
				throw;
			}
		}

		/// <summary>
		/// Gets the list columns.
		/// </summary>
		/// <param name="listId">The list id.</param>
		/// <returns>A <see cref="T:System.IO.Stream"/>.</returns>
		internal Stream GetListColumns(string listId)
		{
			try
			{
				// new Guid throws a FormatException for a malformed id, which is logged and
				// rethrown below.
				var list = SPContext.Current.Web.Lists.GetList(new Guid(listId), true);
				var translationWorker = new TranslationWorker();
				var serialized = translationWorker.GetListColumns(list);
				// TranslationWorker already returns a serialized string, so it is only encoded as
				// UTF-8 here rather than passed through WriteToStream.
				return new MemoryStream(Encoding.UTF8.GetBytes(serialized));
			}
			catch (Exception e)
			{
				_log.Error(e.Message, e);
				throw;
			}
		}

		/// <summary>
		/// Gets the list details.
		/// </summary>
		/// <param name="listId">The list id.</param>
		/// <returns>A <see cref="T:System.IO.Stream"/>.</returns>
		internal Stream GetListDetails(string listId)
		{
			try
			{
				// Same lookup as GetListColumns, but asks the translation worker for the list
				// details instead of its columns.
				var list = SPContext.Current.Web.Lists.GetList(new Guid(listId), true);
				var translationWorker = new TranslationWorker();
				var serialized = translationWorker.GetListDetails(list);
				return new MemoryStream(Encoding.UTF8.GetBytes(serialized));
			}
			catch (Exception e)
			{
				_log.Error(e.Message, e);
				throw;
			}
		}

		/// <summary>
		/// Gets list columns for the specified content type id.
		/// </summary>
		/// <param name="contentTypeId">The content type id.</param>
		///<returns>A <see cref="T:System.IO.Stream"/>.</returns>
		internal Stream GetContentTypeColumns(string contentTypeId)
		{
			try
			{
				var translationWorker = new TranslationWorker();
				// The content type id arrives as its string form and is parsed by the
				// SPContentTypeId constructor; a malformed value throws and is logged and
				// rethrown.
				string serialized = translationWorker.GetContentTypeColumns(new SPContentTypeId(contentTypeId));
				return new MemoryStream(Encoding.UTF8.GetBytes(serialized));
			}
			catch (Exception e)
			{
				_log.Error(e.Message, e);
				throw;
			}
		}

		/// <summary>
		/// Gets the children for the specified tree node id.
		/// </summary>
		/// <param name="id">The id of the tree node or <c>null</c> to get the children of the root node.</param>
		/// <param name="sortBy">The sort by.</param>
		/// <returns>A <see cref="T:System.IO.Stream"/>.</returns>
		internal Stream GetChildren(string id, string sortBy)
		{
			// Declared outside the try so the finally block can dispose it even when building the
			// worker or the nodes throws.
			BRIRERELContext context = null;
			try
			{
				ICollection<JSTreeNode> nodes;
				// The TreeRequest builds the request context from these query parameters, and the
				// "value" parameter is read again below for ordinary nodes.
				NameValueCollection uriQueryParameters = WebOperationContext.Current.IncomingRequest.UriTemplateMatch.QueryParameters;
				var request = new TreeRequest(uriQueryParameters);
				context = request.GetContext();
				var worker = this.GetTreeWorker(context, request);
				// An empty sortBy keeps the worker default of "NameAsc".
				if (!string.IsNullOrEmpty(sortBy))
				{
					worker.SortBy = sortBy;
				}

				// The fixed ids "root", "RecentDestinations", "FollowedSites" and "UserSites" name
				// the virtual nodes built by TreeWorker.GetChildren. Every other id loads children
				// from the "value" query parameter rather than from id itself. For example, a
				// value of "siteurl;Docs;A" opens folder A of list Docs.
				if (string.IsNullOrEmpty(id) || id == "root")
				{
					nodes = worker.GetChildren();
				}
				else if ("RecentDestinations".Equals(id))
				{
					// Recent destinations are filtered by the base type and template of the list
					// in the request context.
					nodes = worker.GetChildrenOfRecentDestinations(context.List);
				}
				else if ("FollowedSites".Equals(id))
				{
					nodes = worker.GetChildrenOfFollowedSites();
				}
				else if ("UserSites".Equals(id))
				{
					nodes = worker.GetChildrenOfUserSites();
				}
				else
				{
					var value = uriQueryParameters.Get("value");
					nodes = worker.GetChildren(new TreeNodeId(value));
				}

				return WriteToStream(nodes);
			}
			catch (Exception e)
			{
				// The error is sent back as a single error node in the JSON response, so the
				// client tree shows the message instead of receiving a fault.
				_log.Fatal(e.Message, e);
				return WriteToStream(CreateErrorTreeNode(e.Message));
			}
			finally
			{
				if (context != null)
				{
					context.Dispose();
				}
			}
		}

		/// <summary>
		/// Adds a new folder to the folder.
		/// </summary>
		/// <param name="parentId">The identifier.</param>
		/// <param name="name">The name.</param>
		/// <returns>
		/// A <see cref="T:System.IO.Stream"/>.
		/// </returns>
		internal Stream AddFolder(string parentId, string name)
		{
			_log.Debug(@"Adding folder '{0}' below '{1}'", new object[] { name, parentId });
			try
			{
				// The form digest is validated before any change. SharePoint and BRIREREL errors are
				// returned as error nodes, and all other errors are rethrown.
				SPContext.Current.Web.ValidateFormDigest();
				return WriteToStream(this.AddFolder(new TreeNodeId(parentId), name));
			}
			catch (SPException e)
			{
				return WriteToStream(CreateErrorTreeNode(e.Message));
			}
			catch (BRIRERELException e)
			{
				return WriteToStream(CreateErrorTreeNode(e.Message));
			}
			catch (Exception e)
			{
				_log.Error(e.Message, e);
				throw;
			}
		}

		/// <summary>
		/// Adds a new document set to the folder.
		/// </summary>
		/// <param name="parentId">The identifier.</param>
		/// <param name="name">The name.</param>
		/// <returns>
		/// A <see cref="T:System.IO.Stream"/>.
		/// </returns>
		internal Stream AddDocumentSet(string parentId, string name)
		{
			// Mirrors AddFolder: the form digest is validated first, SharePoint and BRIREREL
			// errors become error nodes, and all others are logged and rethrown.
			_log.Debug(@"Adding document set '{0}' below '{1}'", new object[] { name, parentId });
			try
			{
				SPContext.Current.Web.ValidateFormDigest();
				return WriteToStream(this.AddDocumentSet(new TreeNodeId(parentId), name));
			}
			catch (SPException e)
			{
				return WriteToStream(CreateErrorTreeNode(e.Message));
			}
			catch (BRIRERELException e)
			{
				return WriteToStream(CreateErrorTreeNode(e.Message));
			}
			catch (Exception e)
			{
				_log.Error(e.Message, e);
				throw;
			}
		}

		/// <summary>
		/// Adds the specified site to the list of link URLs.
		/// </summary>
		/// <param name="siteUrl">The site URL.</param>
		/// <returns>A <see cref="T:System.IO.Stream"/>.</returns>
		internal Stream PutLink(string siteUrl)
		{
			_log.Debug("Adding user site '{0}'", new object[] { siteUrl });
			try
			{
				SPContext.Current.Web.ValidateFormDigest();
				JSTreeNode node;
				LinkStd link;
				// On failure TryCreateListItem fills node with an error node and returns false;
				// that node is serialized as-is and nothing is stored.
				if (TryCreateListItem(siteUrl, out node, out link))
				{
					var linksWorker = new LinksListManager();
					// The stored link comes back with its ItemId, and the node id is given the
					// "UserWeb_<ItemId>" format that GetChildrenOfUserSites produces and
					// DeleteUserSite parses.
					link = linksWorker.AddSiteLink(link);
					node.id = string.Concat("UserWeb_", link.ItemId);
				}

				return WriteToStream(node);
			}
			catch (BRIRERELException e)
			{
				return WriteToStream(CreateErrorTreeNode(e.Message));
			}
			catch (Exception e)
			{
				_log.Error(e.Message, e);
				throw;
			}
		}

		/// <summary>
		/// Removes the link to the website with the specified id from the list of link URLs.
		/// </summary>
		/// <param name="id">The id.</param>
		/// <returns>A <see cref="T:System.IO.Stream"/>.</returns>
		internal Stream DeleteUserSite(string id)
		{
			// Takes the number after the first underscore, so "UserWeb_42" gives IndexOf 7, the
			// substring "42" and the id 42; without an underscore IndexOf is -1 and the whole
			// string is parsed. This runs before the try block, so a FormatException reaches the
			// caller without being logged here.
			var userWebId = int.Parse(id.Substring(id.IndexOf('_') + 1));
			_log.Debug("Removing user link with id '{0}'", new object[] { userWebId });
			try
			{
				SPContext.Current.Web.ValidateFormDigest();
				var linksWorker = new LinksListManager();
				linksWorker.DeleteLink(userWebId);
				// The acknowledgement is serialized as the JSON string "OK".
				return WriteToStream("OK");
			}
			catch (Exception e)
			{
				_log.Error(e.Message, e);
				throw;
			}
		}

		/// <summary>
		/// Querys the destinations.
		/// </summary>
		/// <param name="query">The query.</param>
		/// <param name="sortBy">The sort by.</param>
		/// <returns>A <see cref="T:System.IO.Stream"/></returns>
		internal Stream QueryDestination(string query, string sortBy)
		{
			// No exception escapes: on failure an empty result carries the error text. Search
			// query errors use a localized template with the message, and any other error sends
			// the full exception text.
			DestinationSearchResult result;
			try
			{
				result = this.Query(query, sortBy);
			}
			catch (SearchQueryException e)
			{
				_log.Error(e.Message, e);
				result = new DestinationSearchResult();
				result.error = Resources.Get("CopyMoveController_SearchQueryException_Template", new object[]
				    {
				        e.Message
				    });
			}
			catch (Exception e)
			{
				_log.Error(e.Message, e);
				result = new DestinationSearchResult();
				result.error = e.ToString();
			}
			return WriteToStream(result);
		}

		/// <summary>
		/// Creates the tree worker.
		/// </summary>
		/// <returns>A <see cref="TreeWorker"/>.</returns>
		private TreeWorker CreateAdminTreeWorker()
		{
			// Builds a worker with no settings applied and no current folder, requiring only
			// AddListItems. AddFolder and AddDocumentSet use it to render the node of a newly
			// created folder.
			return new TreeWorker { RequestedPermissions = SPBasePermissions.AddListItems };
		}

		/// <summary>
		/// Builds a TreeWorker for a tree request from the application settings, the HTTP referer
		/// and the request context. The context decides the base type and template filters and the
		/// current folder URL used to pre-expand the tree.
		/// </summary>
		private TreeWorker GetTreeWorker(BRIRERELContext context, TreeRequest request)
		{
			CopyMoveSettings settings = CopyMoveApplication.Settings;
			var worker = new TreeWorker();
			worker.RequestedPermissions = SPBasePermissions.AddListItems;
			worker.PopulateMySite = settings.IncludeMySite;
			worker.PopulateFollowedSites = settings.IncludeFollowedSites;
			worker.MaxListSubFoldersInTree = settings.MaxListSubFoldersInTree;
			if (settings.IsLinksListEnabled)
			{
				worker.EnableLinks = true;
				worker.AllowLinkAdd = settings.AllowUserSites;
			}
			// When the request comes from CopyTargetDialog.aspx, the current folder may itself be
			// chosen; otherwise CreateListNode and CreateFolderNode disable the node marked as
			// current.
			var httpRequestMessageProperty = (HttpRequestMessageProperty)OperationContext.Current.IncomingMessageProperties[HttpRequestMessageProperty.Name];
			var referer = httpRequestMessageProperty.Headers[HttpRequestHeader.Referer];
			if (!string.IsNullOrEmpty(referer) && referer.Contains("CopyTargetDialog.aspx"))
			{
				worker.AllowCurrentFolder = true;
			}
			// Stays -1 when the context has no list, and that value is still placed in the
			// template filter below.
			var currentListTemplate = -1;
			if (context.List != null)
			{
				worker.LookInTypes = context.List.BaseType;
				currentListTemplate = (int)context.List.BaseTemplate;
			}
			var templates = new List<int>();
			// Each CompatibleLists entry is a comma-separated group of template numbers, and the
			// first group containing the current template becomes the filter. For example, with
			// entries "101,109" and "100,107" and current template 100, the first group is cleared
			// and the second becomes {100,107}. A group with a non-numeric value is discarded. If
			// no group matches, only the current template is used.
			if (settings.HasCompatibleLists)
			{
				foreach (ConfigurationString compatibleLists in settings.CompatibleLists)
				{
					foreach (string text in compatibleLists.Value.Split(new[] { ',' }))
					{
						int template;
						if (!int.TryParse(text, out template))
						{
							templates.Clear();
							break;
						}
						templates.Add(template);
					}
					if (templates.Contains(currentListTemplate))
					{
						break;
					}
					templates.Clear();
				}
				if (templates.Count == 0)
				{
					templates.Add(currentListTemplate);
				}
				worker.LookInTemplates = templates.ToArray();
			}
			else
			{
				templates.Add(currentListTemplate);
				worker.LookInTemplates = templates.ToArray();
			}
			// The current folder URL comes from the request value if present, else from the
			// context folder, else from the list root folder. TreeWorker uses it to pre-expand the
			// path and mark the "current" node.
			if (!string.IsNullOrEmpty(request.Value))
			{
				worker.CurrentFolderUrl = request.Value;
			}
			else if (context.Folder != null)
			{
				worker.CurrentFolderUrl = Url.Combine(new string[]
				{
					context.Web.Url,
					context.Folder.Url
				});
			}
			else if (context.List != null)
			{
				worker.CurrentFolderUrl = Url.Combine(new string[]
				{
					context.Web.Url,
					context.List.RootFolder.Url
				});
			}
			// Empty configured entries are skipped; each remaining entry is interpreted later by
			// AddAdditionalSite as a group, a search pattern or a single site.
			foreach (ConfigurationString siteUrl in settings.SiteUrls)
			{
				if (!string.IsNullOrEmpty(siteUrl.Value))
				{
					worker.AdditionalSiteUrls.Add(siteUrl.Value);
				}
			}
			return worker;
		}

		/// <summary>
		/// The zone and login name are read from the current context before the delegate runs.
		/// CreateContext then reopens the site with this user's token, so the folder is created
		/// under that user's identity inside RunAsProcessAccount. Passing true for createFolder
		/// makes a missing folder fall back to the list root folder. Any failure inside the
		/// delegate becomes an error node rather than an exception.
		/// </summary>
		private JSTreeNode AddFolder(TreeNodeId id, string name)
		{
			JSTreeNode node = null;
			var zone = SPContext.Current.Site.Zone;
			var loginName = SPContext.Current.Web.CurrentUser.LoginName;
			BRIRERELHelper.RunAsProcessAccount(delegate
			{
				BRIRERELContext context = null;
				try
				{
					context = id.CreateContext(zone, loginName, true);
					SPFolder folder = context.Folder.AddFolder(name);
					TreeWorker worker = this.CreateAdminTreeWorker();
					// The admin worker builds the node with every new-item menu entry the list
					// allows; CreateFolderNode then removes them if the user lacks AddListItems on
					// the new item.
					node = worker.Create(context.Web, context.List, folder);
				}
				catch (Exception e)
				{
					node = CreateErrorTreeNode(e.Message);
					_log.Error(e.Message, e);
				}
				finally
				{
					if (context != null)
					{
						context.Dispose();
					}
				}
			});
			return node;
		}

		/// <summary>
		/// Same flow as the private AddFolder, but creates a document set in the resolved folder
		/// instead of a plain folder.
		/// </summary>
		private JSTreeNode AddDocumentSet(TreeNodeId id, string name)
		{
			JSTreeNode node = null;
			var zone = SPContext.Current.Site.Zone;
			var loginName = SPContext.Current.Web.CurrentUser.LoginName;
			BRIRERELHelper.RunAsProcessAccount(delegate
			{
				BRIRERELContext context = null;
				try
				{
					context = id.CreateContext(zone, loginName, true);
					SPFolder folder = context.Folder.AddDocumentSet(name);
					TreeWorker worker = this.CreateAdminTreeWorker();
					node = worker.Create(context.Web, context.List, folder);
				}
				catch (Exception e)
				{
					node = CreateErrorTreeNode(e.Message);
					_log.Error(e.Message, e);
				}
				finally
				{
					if (context != null)
					{
						context.Dispose();
					}
				}
			});
			return node;
		}

		/// <summary>
		/// Runs one keyword search for lists and folder-like items and keeps at most 100 rows that
		/// have a content class, URL and title and are not hidden destinations. The KeywordQuery is
		/// disposed in the finally block on every path.
		/// </summary>
		private DestinationSearchResult Query(string query, string sortBy)
		{
			var keywordQuery = new KeywordQuery();
			try
			{
				var search = new DestinationSearchResult();

				keywordQuery.KeywordInclusion = KeywordInclusion.AllKeywords;
				// The user's query text is combined with this fixed constraint, so only list
				// results or items whose content type id starts with the given prefix are
				// returned.
				keywordQuery.HiddenConstraints = "contentclass:STS_List_* OR ContentTypeId:0x0120*";
				keywordQuery.QueryText = query;
				keywordQuery.StartRow = 0;
				// Up to 500 rows are requested so that enough rows survive the filtering below to
				// fill the 100 kept rows.
				keywordQuery.RowLimit = 500;
				keywordQuery.EnableQueryRules = false;
				keywordQuery.TrimDuplicates = false;
				keywordQuery.EnableStemming = true;
				keywordQuery.EnablePhonetic = false;
				keywordQuery.EnableSpellcheck = SpellcheckMode.Suggest;
				keywordQuery.EnableSorting = true;
				// Only these managed properties are returned; the ordinals read later are looked
				// up by these same names.
				keywordQuery.SelectProperties.Clear();
				keywordQuery.SelectProperties.Add("Rank");
				keywordQuery.SelectProperties.Add("DocId");
				keywordQuery.SelectProperties.Add("contentclass");
				keywordQuery.SelectProperties.Add("ContentTypeId");
				keywordQuery.SelectProperties.Add("LastModifiedTime");
				keywordQuery.SelectProperties.Add("Title");
				keywordQuery.SelectProperties.Add("Path");
				keywordQuery.SelectProperties.Add("ListUrl");
				keywordQuery.SelectProperties.Add("isDefaultView");
				keywordQuery.SortList.Clear();
				// Any other value, including null, falls to the default case and sorts by rank,
				// highest first.
				switch (sortBy)
				{
					case "TitleAsc":
						keywordQuery.SortList.Add("Title", Microsoft.Office.Server.Search.Query.SortDirection.Ascending);
						break;
					case "TitleDesc":
						keywordQuery.SortList.Add("Title", Microsoft.Office.Server.Search.Query.SortDirection.Descending);
						break;
					case "DateAsc":
						keywordQuery.SortList.Add("LastModifiedTime", Microsoft.Office.Server.Search.Query.SortDirection.Ascending);
						break;
					case "DateDesc":
						keywordQuery.SortList.Add("LastModifiedTime", Microsoft.Office.Server.Search.Query.SortDirection.Descending);
						break;
					default:
						keywordQuery.SortList.Add("Rank", Microsoft.Office.Server.Search.Query.SortDirection.Descending);
						break;
				}
				_log.Debug("Querying destinations with '{0}' ordered by '{1}'", new object[]
				{
					keywordQuery.QueryText, 
					string.Join(",", new object[]
					{
						keywordQuery.SortList
					})
				});
				// Only the first relevant-results table is read.
				var resultTable = new SearchExecutor().ExecuteQuery(keywordQuery).Filter("TableType", KnownTableTypes.RelevantResults).FirstOrDefault<ResultTable>();
				// Starts as the engine's row count and is replaced below when fewer than 100 rows
				// are kept.
				search.totalRows = resultTable.TotalRows;
				search.isTotalRowsExact = resultTable.IsTotalRowsExact;
				// Ordinals are resolved once after the first Read, and the do/while loop then
				// handles that already-read row before reading further.
				if (resultTable.Read())
				{
					var titleOrdinal = resultTable.GetOrdinal("Title");
					var pathOrdinal = resultTable.GetOrdinal("Path");
					var listUrlOrdinal = resultTable.GetOrdinal("ListUrl");
					var contentClassOrdinal = resultTable.GetOrdinal("contentclass");
					var contentTypeIdOrdinal = resultTable.GetOrdinal("ContentTypeId");
					var isDefaultViewOrdinal = resultTable.GetOrdinal("isDefaultView");
					var lastModifiedTimeOrdinal = resultTable.GetOrdinal("LastModifiedTime");

					do
					{
						var contentClass = resultTable.GetString(contentClassOrdinal);
						if (!string.IsNullOrEmpty(contentClass))
						{
							string url;
							// List results point at the list itself through ListUrl (when its
							// ordinal is above zero); folder results use their Path.
							if (listUrlOrdinal > 0 && contentClass.StartsWith("STS_List_"))
							{
								url = resultTable.GetString(listUrlOrdinal);
							}
							else
							{
								url = resultTable.GetString(pathOrdinal);
							}
							if (!string.IsNullOrEmpty(url))
							{
								var title = resultTable.GetString(titleOrdinal);
								if (!string.IsNullOrEmpty(title))
								{
									var contentTypeId = resultTable.GetString(contentTypeIdOrdinal);
									// A row is kept when isDefaultView is missing or true and its list is
									// not hidden as a destination. Rows explicitly marked as non-default
									// views are skipped.
									if ((resultTable.IsDBNull(isDefaultViewOrdinal) || resultTable.GetBoolean(isDefaultViewOrdinal)) && !IsHiddenDestination(url))
									{
										string date;
										string displayDate;
										if (!resultTable.IsDBNull(lastModifiedTimeOrdinal))
										{
											// The time is converted to local time. The "s" format
											// gives the sortable yyyy-MM-ddTHH:mm:ss form used for
											// sorting, and displayDate gives the short date and
											// time in the current culture.
											var dateTime = resultTable.GetDateTime(lastModifiedTimeOrdinal).ToLocalTime();
											date = dateTime.ToString("s");
											displayDate = string.Format("{0} {1}", dateTime.ToShortDateString(), dateTime.ToShortTimeString());
										}
										else
										{
											date = "";
											displayDate = "";
										}
										search.rows.Add(new DestinationSearchResultRow
										{
											type = contentClass,
											icon = GetImageUrl(contentClass, contentTypeId),
											url = url,
											title = title,
											date = date,
											displayDate = displayDate
										});
									}
								}
							}
						}
					}
					while (resultTable.Read() && search.rows.Count < 100);
				}
				// Fewer than 100 kept rows means every matching row was seen, so the kept count
				// replaces the engine's count. For example, an engine count of 340 with 37 rows
				// kept becomes 37; once 100 rows are kept, the engine count stays.
				if (search.rows.Count < 100)
				{
					search.totalRows = search.rows.Count;
				}
				return search;
			}
			finally
			{
				if (keywordQuery != null)
				{
					keywordQuery.Dispose();
				}
			}
		}
		
		/// <summary>
		/// Whether the list of a list's or folder's URL is hidden as a destination by its list settings.
		/// </summary>
		private static bool IsHiddenDestination(string url)
		{
			// true.Equals on the nullable flag treats a missing configuration or an unset
			// HideDestination as not hidden. A URL that resolves to no list is also not hidden.
			using (var context = new BRIRERELContext(new Url(url)))
			{
				return context.List != null && true.Equals(CopyMoveListConfiguration.Load(context.List)?.HideDestination);
			}
		}

		/// <summary>
		/// Tries to create a list item based on the specified destination.
		/// </summary>
		/// <param name="siteUrl">The site URL.</param>
		/// <param name="node">The tree node, or the error node.</param>
		/// <param name="item">The item.</param>
		/// <returns><c>true</c> if the item was created; <c>false</c> otherwise.</returns>
		private static bool TryCreateListItem(string siteUrl, out JSTreeNode node, out LinkStd item)
		{
			// Opens the given site URL and builds both the tree node and the link record from its
			// root-level web. Known failure types are mapped to localized messages and returned as
			// an error node with false; other exceptions propagate. The site and web are disposed
			// even on success, so the outputs keep only the title, URL and id read beforehand.
			node = null;
			item = null;
			SPSite site = null;
			SPWeb web = null;
			SPSecurity.SuppressAccessDeniedRedirectInScope suppressAccessDeniedRedirectInScope = null;
			string errorMessage;
			try
			{
				var url = new Url(siteUrl);
				// The suppression scope makes an access-denied condition surface as an exception,
				// caught below, instead of redirecting the request.
				suppressAccessDeniedRedirectInScope = new SPSecurity.SuppressAccessDeniedRedirectInScope();
				site = new SPSite(url.ToString());
				web = site.OpenWeb();
				node = new JSTreeNodeWithLazyChildren
				{
					text = web.Title,
					icon = BRIRERELUrl.GetServerRelativeUrl("/~layouts/images/brirerel/SPLogo16.png"),
					type = "userweb",
					a_attr = new JSTreeNodeAttributes(web.Url, JSTreeMenuMask.Remove)
				};
				item = new LinkStd
				{
					ObjId = web.ID,
					Url = web.Url,
					Name = web.Title
				};
				return true;
			}
			catch (ArgumentException)
			{
				// ArgumentException and IOException both map to the invalid-site message; a
				// SqlException maps to a message about access to the target web application.
				errorMessage = Resources.Get("TargetTextBox_ErrorMessage_InvalidSite", new object[0]);
			}
			catch (UriFormatException)
			{
				errorMessage = Resources.Get("TargetTextBox_ErrorMessage_InvalidUrl", new object[0]);
			}
			catch (UnauthorizedAccessException)
			{
				errorMessage = Resources.Get("TargetTextBox_ErrorMessage_AccessDenied", new object[0]);
			}
			catch (IOException)
			{
				errorMessage = Resources.Get("TargetTextBox_ErrorMessage_InvalidSite", new object[0]);
			}
			catch (SPException e)
			{
				errorMessage = Resources.Get("TargetTextBox_ErrorMessage_SharePointError_Template", new object[]
				{
					e.Message
				});
			}
			catch (SqlException)
			{
				errorMessage = Resources.Get("Error_AccessDenied_TargetWebApplication", new object[0]);
			}
			finally
			{
				if (web != null)
				{
					web.Dispose();
				}
				if (site != null)
				{
					site.Dispose();
				}
				if (suppressAccessDeniedRedirectInScope != null)
				{
					suppressAccessDeniedRedirectInScope.Dispose();
				}
			}
			// Reached only after one of the handled exceptions; the successful path returns from
			// inside the try.
			node = CreateErrorTreeNode(errorMessage);
			return false;
		}
		
		/// <summary>
		/// List results get an icon looked up by content class, falling back to "itgen.png". Other
		/// results get the document set icon when the content type id starts with the built-in
		/// DocumentSet id, and the folder icon otherwise. Bare file names are placed under
		/// "/_layouts/15/images/", so "folder.gif" becomes "/_layouts/15/images/folder.gif", while
		/// values already starting with "/" are kept.
		/// </summary>
		private static string GetImageUrl(string contentClass, string contentTypeId)
		{
			string imageUrl;
			if (contentClass.StartsWith("STS_List_"))
			{
				imageUrl = BRIRERELGlobalResources.GetImage(contentClass);
				if (imageUrl == null)
				{
					imageUrl = "itgen.png";
				}
			}
			else
			{
				var documentSet = SPBuiltInContentTypeId.DocumentSet;
				if (contentTypeId.StartsWith(documentSet.ToString()))
				{
					imageUrl = "icdocset.gif";
				}
				else
				{
					imageUrl = "folder.gif";
				}
			}
			if (!imageUrl.StartsWith("/"))
			{
				imageUrl = "/_layouts/15/images/" + imageUrl;
			}
			return imageUrl;
		}
		
		/// <summary>
		/// Sets the JSON content type on the current outgoing response, so it can only be used
		/// while a web operation context exists.
		/// </summary>
		private static Stream WriteToStream(object serializableObject)
		{
			var javaScriptSerializer = new JavaScriptSerializer();
			var serialized = javaScriptSerializer.Serialize(serializableObject);
			WebOperationContext.Current.OutgoingResponse.ContentType = "application/json; charset=utf-8";
			return new MemoryStream(Encoding.UTF8.GetBytes(serialized));
		}
		
		/// <summary>
		/// The warning, info and error node factories differ only in type and icon; the message
		/// becomes the node text.
		/// </summary>
		private static JSTreeNode CreateWarningTreeNode(string message)
		{
			return new JSTreeNode
			{
				text = message,
				type = "warning",
				icon = BRIRERELUrl.GetServerRelativeUrl("/~layouts/images/brirerel/Warn16.gif"),
				state = new JSTreeNodeState(true, false, false)
			};
		}
		
		private static JSTreeNode CreateInfoTreeNode(string message)
		{
			return new JSTreeNode
			{
				text = message,
				type = "info",
				icon = BRIRERELUrl.GetServerRelativeUrl("/~layouts/images/brirerel/Info16.gif"),
				state = new JSTreeNodeState(true, false, false)
			};
		}

		private static JSTreeNode CreateErrorTreeNode(string message)
		{
			return new JSTreeNode
			{
				text = message,
				type = "error",
				icon = BRIRERELUrl.GetServerRelativeUrl("/~layouts/images/brirerel/Error16.png"),
				state = new JSTreeNodeState(true, false, false)
			};
		}

		/// <summary>
		/// Resource lookup happens when a key is added, so the dictionary already holds the
		/// localized text when it is serialized.
		/// </summary>
		private class TranslationDictionary : Dictionary<string, string>
		{
			public TranslationDictionary()
			{
			}
			internal void AddTranslation(string key)
			{
				this.Add(key, Resources.Get(key, new object[0]));
			}
		}

		/// <summary>
		/// Builds jsTree node collections for the destination tree. One instance serves one request
		/// and keeps its state across calls. _addedWebIds stops the same web from appearing twice
		/// in the root listing. _expandedUrl is set only while the current web is being added in
		/// GetChildren, so only that pass pre-expands the nodes on the path to CurrentFolderUrl.
		/// Every other node is returned with lazy children.
		/// </summary>
		private class TreeWorker
		{
			private string _currentFolderUrl;
			/// <summary>
			/// Empty during the first AddWeb call of GetChildren and null otherwise; PopulateWeb
			/// and PopulateFolder pre-expand only while it is not null.
			/// </summary>
			private string _expandedUrl;
			private bool _populateMySite;
			private bool _populateFollowedSites;
			private bool _allowLinkAdd;
			private bool _enableLinks;
			private bool _allowCurrentFolder;
			private int[] _lookInTemplates;
			private readonly ILog _log = LogManager.GetLogger();
			/// <summary>
			/// Ids of webs already placed in the root collection; AddWeb checks it before adding.
			/// </summary>
			private readonly List<Guid> _addedWebIds = new List<Guid>();
			private readonly StringList _additionalSiteUrls = new StringList();
			private readonly StringList _otherSiteUrls = new StringList();
			/// <summary>
			/// Unused means no base type filter, both in PopulateWeb's list enumeration and in
			/// IsCompatible.
			/// </summary>
			private SPBaseType _lookInTypes = SPBaseType.Unused;
			private SPBasePermissions _requestedPermissions = SPBasePermissions.AddListItems;
			private string _sortBy = "NameAsc";
			/// <summary>
			/// Caps the number of sub-folder nodes PopulateFolder returns for one folder.
			/// </summary>
			private int _maxListSubFoldersInTree = 2000;

			internal TreeWorker()
			{
			}

			internal StringList AdditionalSiteUrls
			{
				get
				{
					return this._additionalSiteUrls;
				}
			}
			internal StringList OtherSiteUrls
			{
				get
				{
					return this._otherSiteUrls;
				}
			}
			internal string CurrentFolderUrl
			{
				get
				{
					return this._currentFolderUrl;
				}
				set
				{
					this._currentFolderUrl = value;
				}
			}
			internal SPBaseType LookInTypes
			{
				get
				{
					return this._lookInTypes;
				}
				set
				{
					this._lookInTypes = value;
				}
			}
			internal string SortBy
			{
				get
				{
					return this._sortBy;
				}
				set
				{
					this._sortBy = value;
				}
			}
			internal SPBasePermissions RequestedPermissions
			{
				get
				{
					return this._requestedPermissions;
				}
				set
				{
					this._requestedPermissions = value;
				}
			}
			internal bool PopulateMySite
			{
				get
				{
					return this._populateMySite;
				}
				set
				{
					this._populateMySite = value;
				}
			}
			internal bool PopulateFollowedSites
			{
				get
				{
					return this._populateFollowedSites;
				}
				set
				{
					this._populateFollowedSites = value;
				}
			}
			internal bool AllowLinkAdd
			{
				get
				{
					return this._allowLinkAdd;
				}
				set
				{
					this._allowLinkAdd = value;
				}
			}
			internal bool EnableLinks
			{
				get
				{
					return this._enableLinks;
				}
				set
				{
					this._enableLinks = value;
				}
			}
			internal int MaxListSubFoldersInTree
			{
				get
				{
					return this._maxListSubFoldersInTree;
				}
				set
				{
					this._maxListSubFoldersInTree = value;
				}
			}
			internal int[] LookInTemplates
			{
				get
				{
					return this._lookInTemplates;
				}
				set
				{
					this._lookInTemplates = value;
				}
			}
			internal bool AllowCurrentFolder
			{
				get
				{
					return this._allowCurrentFolder;
				}
				set
				{
					this._allowCurrentFolder = value;
				}
			}
			/// <summary>
			/// Builds the root level in a fixed order: recent destinations, the current web
			/// expanded toward the current folder, the site root web, configured additional sites,
			/// personal and followed sites, and then the user sites node. The order follows the
			/// order of the Add calls.
			/// </summary>
			internal ICollection<JSTreeNode> GetChildren()
			{
				ICollection<JSTreeNode> collection = new JSTreeNodeList();
				var currentSite = SPContext.Current.Site;
				var currentWeb = SPContext.Current.Web;
				if (this._enableLinks)
				{
					var recentNode = new JSTreeNodeWithLazyChildren("RecentDestinations");
					recentNode.text = Resources.Get("TargetTreeView_RecentRootNode_Title", new object[0]);
					recentNode.icon = BRIRERELUrl.GetServerRelativeUrl("/~layouts/images/brirerel/recent16.png");
					collection.Add(recentNode);
				}
				// Turns on pre-expansion for the current web only and turns it off again, so the
				// root web and additional sites stay lazy.
				this._expandedUrl = "";
				this.AddWeb(currentWeb, true, collection);
				this._expandedUrl = null;
				// When the current web is the root web it was just added, and AddWeb would skip it
				// anyway through _addedWebIds.
				if (!currentWeb.IsRootWeb)
				{
					this.AddWeb(currentSite.RootWeb, false, collection);
				}
				foreach (string siteUrl in this._additionalSiteUrls)
				{
					this.AddAdditionalSite(siteUrl, collection);
				}
				if (this._populateMySite || this._populateFollowedSites)
				{
					this.AddPersonalSites(currentSite, collection);
				}
				if (this._allowLinkAdd)
				{
					var userSitesNode = new JSTreeNodeWithLazyChildren("UserSites");
					userSitesNode.text = Resources.Get("TreeView_UserSitesNode_Title", new object[0]);
					userSitesNode.type = "root";
					userSitesNode.icon = BRIRERELUrl.GetServerRelativeUrl("/~layouts/images/brirerel/Pin16.png");
					userSitesNode.a_attr = new JSTreeNodeAttributes(null, JSTreeMenuMask.Add);
					collection.Add(userSitesNode);
				}
				return collection;
			}
			/// <summary>
			/// One lazy web node per site the current user follows, identified by the actor id and
			/// pointing at the actor URI.
			/// </summary>
			internal ICollection<JSTreeNode> GetChildrenOfFollowedSites()
			{
				ICollection<JSTreeNode> collection = new JSTreeNodeList();
				var profile = new UserProfileManager().GetUserProfile(false);
				foreach (SPSocialActor actor in new SPSocialFollowingManager(profile).GetFollowed(SPSocialActorTypes.Sites))
				{
					collection.Add(new JSTreeNodeWithLazyChildren(actor.Id)
					{
						text = actor.Name,
						type = "web",
						icon = BRIRERELUrl.GetServerRelativeUrl("/~layouts/images/brirerel/SPLogo16.png"),
						state = new JSTreeNodeState(false, false, false),
						a_attr = new JSTreeNodeAttributes(actor.Uri.ToString(), JSTreeMenuMask.None)
					});
				}
				return collection;
			}
			/// <summary>
			/// Reads the stored target links matching the given list's base type and template. An
			/// empty image gets the folder icon, an image containing "/" is used as given, and a
			/// bare name such as "icdocset.gif" becomes "/~layouts/images/icdocset.gif". The node
			/// text falls back to the link name when the title is empty, and an empty result yields
			/// a single info node.
			/// </summary>
			internal ICollection<JSTreeNode> GetChildrenOfRecentDestinations(SPList list)
			{
				ICollection<JSTreeNode> collection = new JSTreeNodeList();
				var linksWorker = new LinksListManager();
				var destinations = linksWorker.GetTargetLinks((int)list.BaseType, (int)list.BaseTemplate);
				if (destinations != null && destinations.Length != 0)
				{
					foreach (Link destination in destinations)
					{
						string icon;
						if (string.IsNullOrEmpty(destination.Image))
						{
							icon = BRIRERELUrl.GetServerRelativeUrl("/~layouts/images/folder.gif");
						}
						else if (destination.Image.Contains("/"))
						{
							icon = destination.Image;
						}
						else
						{
							icon = BRIRERELUrl.GetServerRelativeUrl(string.Format("/~layouts/images/{0}", destination.Image));
						}
						collection.Add(new JSTreeNode
						{
							id = string.Concat("Recent_", destination.ItemId),
							text = (string.IsNullOrEmpty(destination.Title) ? destination.Name : destination.Title),
							icon = icon,
							type = "recent",
							a_attr = new JSTreeNodeAttributes(destination.Url, JSTreeMenuMask.Remove)
						});
					}
				}
				if (collection.Count == 0)
				{
					string message = Resources.Get("TreeView_UserTargetsNode_Empty", new object[0]);
					collection.Add(CreateInfoTreeNode(message));
				}
				return collection;
			}
			/// <summary>
			/// Returns the saved user site links sorted by text with the default string comparer,
			/// or a single info node when there are none. Node ids use the "UserWeb_&lt;ItemId&gt;"
			/// form that DeleteUserSite parses.
			/// </summary>
			internal ICollection<JSTreeNode> GetChildrenOfUserSites()
			{
				var list = new JSTreeNodeList();
				var linksWorker = new LinksListManager();
				var links = linksWorker.GetAllSiteLinks();
				if (links != null && links.Length != 0)
				{
					foreach (Link link in links)
					{
						list.Add(new JSTreeNodeWithLazyChildren
						{
							id = string.Concat("UserWeb_", link.ItemId),
							text = link.Name,
							icon = BRIRERELUrl.GetServerRelativeUrl("/~layouts/images/brirerel/SPLogo16.png"),
							type = "userweb",
							a_attr = new JSTreeNodeAttributes(link.Url, JSTreeMenuMask.Remove)
						});
					}
				}
				if (list.Count > 0)
				{
					list.Sort((JSTreeNode left, JSTreeNode right) => Comparer<string>.Default.Compare(left.text, right.text));
				}
				else
				{
					var message = Resources.Get("TreeView_UserSitesNode_Empty", new object[0]);
					list.Add(CreateInfoTreeNode(message));
				}
				return list;
			}
			/// <summary>
			/// A site URL ending in "*" is a search pattern and lists the matching sites. Otherwise
			/// the context is opened and the folder, the list root folder or the web is populated,
			/// depending on how far the id resolved. Exceptions propagate to the caller, and the
			/// context is disposed either way.
			/// </summary>
			internal ICollection<JSTreeNode> GetChildren(TreeNodeId id)
			{
				ICollection<JSTreeNode> collection = new List<JSTreeNode>();
				BRIRERELContext context = null;
				try
				{
					if (id.SiteUrl.EndsWith("*"))
					{
						this.AddSearchedSites(id.SiteUrl, collection);
					}
					else
					{
						context = id.CreateContext(false);
						if (context.Folder != null)
						{
							this.PopulateFolder(context.Web, context.List, context.Folder, collection);
						}
						else if (context.List != null)
						{
							this.PopulateFolder(context.Web, context.List, context.List.RootFolder, collection);
						}
						else
						{
							this.PopulateWeb(context.Web, collection);
						}
					}
				}
				finally
				{
					if (context != null)
					{
						context.Dispose();
					}
				}
				return collection;
			}
			/// <summary>
			/// Starts from the full menu with allowed set to true; CreateFolderNode removes the
			/// new-item entries if the folder item lacks the requested permissions.
			/// </summary>
			internal JSTreeNode Create(SPWeb web, SPList list, SPFolder folder)
			{
				var mask = this.GetMenu(list, folder, true);
				var item = folder.Item;
				return this.CreateFolderNode(web, list, folder, item, mask);
			}
			/// <summary>
			/// Adds one configured site if the user has Open permission on it. Failures are logged
			/// as warnings and skipped, so one unreachable site does not break the root listing.
			/// </summary>
			private void AddSite(TreeNodeId id, ICollection<JSTreeNode> nodes)
			{
				BRIRERELContext context = null;
				try
				{
					context = id.CreateContext(false);
					if ((context.Web.EffectiveBasePermissions & SPBasePermissions.Open) != SPBasePermissions.EmptyMask)
					{
						this.AddWeb(context.Web, false, nodes);
					}
				}
				catch (Exception e)
				{
					this._log.Warn(e.Message, e);
				}
				finally
				{
					if (context != null)
					{
						context.Dispose();
					}
				}
			}
			/// <summary>
			/// Skips webs already added or not openable by the user. When expand is true the
			/// children are filled in now and Expand records the web URL; otherwise the node loads
			/// its children lazily.
			/// </summary>
			private void AddWeb(SPWeb web, bool expand, ICollection<JSTreeNode> nodes)
			{
				if (!this._addedWebIds.Contains(web.ID) && web.DoesUserHavePermissions(SPBasePermissions.Open))
				{
					this._addedWebIds.Add(web.ID);
					var jSTreeNode = this.CreateWebNode(web);
					if (expand)
					{
						this.Expand(web.Url);
						var jSTreeNodeWithChildren = new JSTreeNodeWithChildren(jSTreeNode);
						this.PopulateWeb(web, jSTreeNodeWithChildren.children);
						jSTreeNode = jSTreeNodeWithChildren;
					}
					else
					{
						jSTreeNode = new JSTreeNodeWithLazyChildren(jSTreeNode);
					}
					nodes.Add(jSTreeNode);
				}
			}

			/// <summary>
			/// Adds the web's lists first, sorted among themselves, and then its sub-webs, sorted
			/// separately, so lists always come before sub-webs.
			/// </summary>
			private void PopulateWeb(SPWeb web, ICollection<JSTreeNode> nodes)
			{
				this._log.Debug("Adding web '{0}'", new object[] { web.ServerRelativeUrl });
				var lists = (this._lookInTypes != SPBaseType.Unused) ? web.GetListsOfType(this._lookInTypes) : web.Lists;
				var list = new List<JSTreeNode>();
				foreach (SPList current in lists)
				{
					// Hidden lists, lists outside the template filter and lists whose
					// configuration hides them as destinations are skipped.
					if (!current.Hidden && this.IsCompatible(current) && !true.Equals(CopyMoveListConfiguration.Load(current)?.HideDestination))
					{
						JSTreeNode jSTreeNode = this.CreateListNode(web, current);
						var listUrl = Url.Combine(new string[]
						{
							web.Url,
							current.RootFolder.Url
						});
						this._log.Debug("Adding list '{0}'", new object[]
						{
							listUrl
						});
						// A list is pre-expanded only during the initial pass, and only when the
						// current folder lies below its root folder URL. For example, a current
						// folder of "<web>/Docs/A" expands "<web>/Docs", while a current folder
						// equal to "<web>/Docs" only marks that list as current.
						if (this._expandedUrl != null && _currentFolderUrl != null && _currentFolderUrl.StartsWith(listUrl, StringComparison.OrdinalIgnoreCase) && _currentFolderUrl.Length > listUrl.Length)
						{
							this.Expand(listUrl);
							var jSTreeNodeWithChildren = new JSTreeNodeWithChildren(jSTreeNode);
							jSTreeNodeWithChildren.li_attr = new JSTreeNodeAttributes
							{
								sort = _sortBy
							};
							this.PopulateList(web, current, jSTreeNodeWithChildren.children);
							jSTreeNode = jSTreeNodeWithChildren;
						}
						else
						{
							jSTreeNode = new JSTreeNodeWithLazyChildren(jSTreeNode);
						}
						list.Add(jSTreeNode);
					}
				}
				this.AddSorted(list, nodes);
				// Only the sub-web part is guarded: an UnauthorizedAccessException while
				// enumerating sub-webs is ignored, which leaves the lists already added.
				try
				{
					list.Clear();
					foreach (SPWeb subweb in web.GetSubwebsForCurrentUser())
					{
						JSTreeNode jSTreeNode = this.CreateWebNode(subweb);
						// Unlike lists, a sub-web is also expanded when its URL equals the current
						// folder URL.
						if (this._expandedUrl != null && _currentFolderUrl != null && _currentFolderUrl.StartsWith(subweb.Url, StringComparison.OrdinalIgnoreCase))
						{
							this.Expand(subweb.ServerRelativeUrl);
							var jSTreeNodeWithChildren = new JSTreeNodeWithChildren(jSTreeNode);
							this.PopulateWeb(subweb, jSTreeNodeWithChildren.children);
							jSTreeNode = jSTreeNodeWithChildren;
						}
						else
						{
							jSTreeNode = new JSTreeNodeWithLazyChildren(jSTreeNode);
						}
						list.Add(jSTreeNode);
						// Each sub-web is disposed after its node and any expanded children have
						// been built.
						subweb.Dispose();
					}
					this.AddSorted(list, nodes);
				}
				catch (UnauthorizedAccessException)
				{
				}
			}

			/// <summary>
			/// Discussion boards get no folder children; other lists are populated from their root
			/// folder.
			/// </summary>
			private void PopulateList(SPWeb web, SPList list, ICollection<JSTreeNode> nodes)
			{
				if (list.BaseType == SPBaseType.DiscussionBoard)
				{
					return;
				}
				this.PopulateFolder(web, list, list.RootFolder, nodes);
			}

			[SuppressMessage("SPCAF.Rules.PerformanceGroup", "SPC220203:DoNotRetrieveListItemsInLoop", Justification = "By design - querying folder items in batches")]
			private void PopulateFolder(SPWeb web, SPList list, SPFolder folder, ICollection<JSTreeNode> nodes)
			{
				// The query orders by Modified ascending only for "ModifiedAsc" and descending
				// otherwise; name and title orders are applied afterwards by AddSorted.
				var orderBy = string.Format("<OrderBy><FieldRef Name='Modified' Ascending='{0}'/></OrderBy>", ("ModifiedAsc".Equals(this._sortBy)) ? bool.TrueString : bool.FalseString);
				var queryContext = new BRIRERELContext(null, null, web.Site, web, list, null, web.CurrentUser);
				var sPQuery  = SPQueryFactory.CreateFolderQuery(queryContext, folder);
				// The OrderBy element is appended after the query text built by the factory, and
				// results are fetched page by page.
				sPQuery.Query += orderBy;
				sPQuery.RecurrenceOrderBy = true;
				var subFolders = new List<JSTreeNode>();
				var stopwatch = new Stopwatch();
				stopwatch.Start();
				try
				{
					var mask = this.GetMenu(list, folder, true);
					// Paging stops when the node cap is reached, when 10 seconds have passed, or
					// when no further page position is returned. Results already collected are
					// kept in each case.
					while (subFolders.Count < _maxListSubFoldersInTree && stopwatch.ElapsedMilliseconds < 10000L)
					{
						this._log.Debug("Querying sub-folders in '{0}' for tree. Query='{1}'", new object[] { folder.ServerRelativeUrl, sPQuery.Query });
						SPListItemCollection items = list.GetItems(sPQuery);
						this._log.Debug("Found {0} sub-folder(s)", new object[] { items.Count });
						foreach (SPListItem current in items)
						{
							if (subFolders.Count >= _maxListSubFoldersInTree)
							{
								break;
							}
							SPFolder subFolder = current.Folder;
							var subFolderUrl = Url.Combine(new string[] { web.Url, subFolder.Url });
							// Folders whose vti_LinkFile property is the string "True" or the
							// boolean true are left out of the tree.
							var linkFile = subFolder.GetProperty("vti_LinkFile");
							if (!"True".Equals(linkFile))
							{
								if (!true.Equals(linkFile))
								{
									JSTreeNode jSTreeNode = this.CreateFolderNode(web, list, subFolder, current, mask);
									// Recurses only along the path to the current folder, and only
									// during the initial expansion pass.
									if (this._expandedUrl != null && _currentFolderUrl.StartsWith(subFolderUrl, StringComparison.OrdinalIgnoreCase) && _currentFolderUrl.Length > subFolderUrl.Length)
									{
										this.Expand(subFolderUrl);
										var jSTreeNodeWithChildren = new JSTreeNodeWithChildren(jSTreeNode);
										this.PopulateFolder(web, list, subFolder, jSTreeNodeWithChildren.children);
										jSTreeNode = jSTreeNodeWithChildren;
									}
									else
									{
										jSTreeNode = new JSTreeNodeWithLazyChildren(jSTreeNode);
									}
									subFolders.Add(jSTreeNode);
								}
							}
						}
						if (items.ListItemCollectionPosition == null)
						{
							break;
						}
						sPQuery.ListItemCollectionPosition = items.ListItemCollectionPosition;
					}
				}
				catch (SPQueryThrottledException e)
				{
					var message = string.Format("Error populating the folder '{0}'", Url.Combine(new string[] { web.Url, folder.Url }));
					this._log.Warn(message, e);
					message = Resources.Get("TreeView_PopulateFolder_SPQueryThrottledException", new object[0]);
					subFolders.Add(CreateWarningTreeNode(message));
				}
				stopwatch.Stop();
				// The elapsed time is checked again after the loop only to log that the listing
				// was cut short.
				if (stopwatch.ElapsedMilliseconds >= 10000L)
				{
					this._log.Warn("PopulateFolder() timeout after {0} ms. Cutting retrieval of sub-folders at {1}", new object[] { stopwatch.ElapsedMilliseconds, subFolders.Count });
				}
				this.AddSorted(subFolders, nodes);
			}
			
			/// <summary>
			/// The My Site node is added only when a personal URL exists and differs from the
			/// current site. The followed-sites node also requires a personal URL. A busy profile
			/// service or a profile error is logged and adds no nodes.
			/// </summary>
			private void AddPersonalSites(SPSite site, ICollection<JSTreeNode> nodes)
			{
				try
				{
					string personalUrl = null;
					UserProfile userProfile = new UserProfileManager().GetUserProfile(false);
					if (userProfile.PersonalUrl != null)
					{
						personalUrl = userProfile.PersonalUrl.ToString();
					}
					if (!string.IsNullOrEmpty(personalUrl) && this._populateMySite && !Url.Equals(site.Url, personalUrl))
					{
						nodes.Add(new JSTreeNodeWithLazyChildren
						{
							text = Resources.Get("TargetTreeView_MySite_Title", new object[0]),
							icon = BRIRERELUrl.GetServerRelativeUrl("/~layouts/images/perssite.gif"),
							a_attr = new JSTreeNodeAttributes(personalUrl, JSTreeMenuMask.None)
						});
					}
					if (!string.IsNullOrEmpty(personalUrl) && this._populateFollowedSites)
					{
						nodes.Add(new JSTreeNodeWithLazyChildren("FollowedSites")
						{
							text = Resources.Get("TargetTreeView_FollowedSites_Title", new object[0]),
							icon = BRIRERELUrl.GetServerRelativeUrl("/~layouts/images/star.png")
						});
					}
				}
				catch (ServerTooBusyException e)
				{
					this._log.Error(e.Message, e);
				}
				catch (UserProfileException e)
				{
					this._log.Error(e.Message, e);
				}
			}
			private void AddSearchedSites(string siteUrl, ICollection<JSTreeNode> nodes)
			{
				KeywordQuery keywordQuery = null;
				try
				{
					var sites = new SiteInfoList();
					var addedUrls = new HashSet<string>();
					keywordQuery = new KeywordQuery(SPContext.Current.Site);
					keywordQuery.TrimDuplicates = false;
					keywordQuery.StartRow = 0;
					keywordQuery.RowLimit = 500;
					if (siteUrl.Trim() == "*")
					{
						keywordQuery.QueryText = "contentclass:STS_Site";
					}
					else
					{
						keywordQuery.QueryText = string.Format("contentclass:STS_Site Site:\"{0}\"", siteUrl);
					}
					var searchExecutor = new SearchExecutor();
					while (sites.Count < 2000)
					{
						ResultTable resultTable = searchExecutor.ExecuteQuery(keywordQuery).Filter(
							"TableType", KnownTableTypes.RelevantResults).FirstOrDefault<ResultTable>();
						while (resultTable.Read() && sites.Count < 2000)
						{
							int titleOrdinal = resultTable.GetOrdinal("Title");
							var title = resultTable.GetString(titleOrdinal);
							if (!string.IsNullOrEmpty(title))
							{
								var pathOrdinal = resultTable.GetOrdinal("Path");
								var path  = resultTable.GetString(pathOrdinal);
								if (!string.IsNullOrEmpty(path))
								{
									var key = path.ToLower();
									if (!addedUrls.Contains(key))
									{
										sites.AddSite(title, path);
										addedUrls.Add(key);
									}
								}
							}
						}
						// A page shorter than the row limit is the last one; otherwise StartRow
						// moves past the rows just read.
						if (resultTable.RowCount < keywordQuery.RowLimit)
						{
							break;
						}
						keywordQuery.StartRow += resultTable.RowCount;
					}
					sites.SortByTitle();
					foreach (SiteInfo current in sites)
					{
						var jSTreeNodeWithLazyChildren = new JSTreeNodeWithLazyChildren
						{
							text = current.Title,
							icon = BRIRERELUrl.GetServerRelativeUrl("/~layouts/images/brirerel/SPLogo16.png"),
							type = "web",
							a_attr = new JSTreeNodeAttributes(current.Url, JSTreeMenuMask.None)
						};
						nodes.Add(jSTreeNodeWithLazyChildren);
					}
				}
				catch (Exception e)
				{
					var message = string.Format("Error querying sites {0}. {1}", siteUrl, e.Message);
					this._log.Error(message, e);
					nodes.Add(CreateErrorTreeNode(message));
				}
				finally
				{
					if (keywordQuery != null)
					{
						keywordQuery.Dispose();
					}
				}
			}
			/// <summary>
			/// Each configured entry takes one of three forms. "Label|url" becomes a lazy group
			/// node labeled "Label". A value ending in "*" becomes search results. Anything else
			/// opens one site. A "|" at index 0 does not count as a separator.
			/// </summary>
			private void AddAdditionalSite(string siteUrl, ICollection<JSTreeNode> nodes)
			{
				var separatorIndex = siteUrl.IndexOf('|');
				if (separatorIndex > 0)
				{
					var text = siteUrl.Substring(0, separatorIndex);
					var url = siteUrl.Substring(separatorIndex + 1);
					nodes.Add(new JSTreeNodeWithLazyChildren
					{
						text = text,
						type = "group",
						icon = BRIRERELUrl.GetServerRelativeUrl("/~layouts/images/cat.gif"),
						a_attr = new JSTreeNodeAttributes(url, JSTreeMenuMask.None)
					});
				}
				else if (siteUrl.EndsWith("*"))
				{
					this.AddSearchedSites(siteUrl, nodes);
				}
				else
				{
					this.AddSite(new TreeNodeId(siteUrl), nodes);
				}
			}
			/// <summary>
			/// The web ID becomes the lazy node's id. The icon depends on the web template: SPSPERS
			/// and MPS get their own images, and every other template gets the default logo.
			/// </summary>
			private JSTreeNode CreateWebNode(SPWeb web)
			{
				JSTreeNode jSTreeNode = new JSTreeNodeWithLazyChildren(web.ID)
				{
					text = web.Title,
					type = "web",
					state = new JSTreeNodeState(false, false, false),
					a_attr = new JSTreeNodeAttributes(web.Url, JSTreeMenuMask.None)
				};
				if ("SPSPERS".Equals(web.WebTemplate, StringComparison.OrdinalIgnoreCase))
				{
					jSTreeNode.icon = BRIRERELUrl.GetServerRelativeUrl("/~layouts/images/perssite.gif");
				}
				else if ("MPS".Equals(web.WebTemplate, StringComparison.OrdinalIgnoreCase))
				{
					jSTreeNode.icon = BRIRERELUrl.GetServerRelativeUrl("/~layouts/images/mtgicon.gif");
				}
				else
				{
					jSTreeNode.icon = BRIRERELUrl.GetServerRelativeUrl("/~layouts/images/brirerel/SPLogo16.png");
				}
				return jSTreeNode;
			}
			/// <summary>
			/// The node address is the list root folder's web-relative URL. The list matching the
			/// current folder URL gets the id "current" and a suffix on its text. It is selectable
			/// only if the user holds all requested permissions and, when it is the current list,
			/// only if AllowCurrentFolder is set.
			/// </summary>
			private JSTreeNode CreateListNode(SPWeb web, SPList list)
			{
				var title = list.Title;
				var jSTreeNode = new JSTreeNode(list.ID)
				{
					text = title,
					icon = list.ImageUrl,
					state = new JSTreeNodeState(false, false, false),
					a_attr = new JSTreeNodeAttributes(list.RootFolder.Url, JSTreeMenuMask.None)
				};

				var listUrl = Url.Combine(new string[] { web.Url, list.RootFolder.Url });
				var isCurrent = listUrl.Equals(this._currentFolderUrl, StringComparison.OrdinalIgnoreCase);
				if (isCurrent)
				{
					jSTreeNode.id = "current";
					jSTreeNode.text = string.Format("{0} {1}", title, Resources.Get("TargetPage_CurrentFolder", new object[0]));
				}
				// All requested bits must be present. For example, a user with only ViewListItems
				// gets a masked value of zero, which does not equal AddListItems, so the node is
				// disabled and gets no new-item menu.
				var allowed = (list.EffectiveBasePermissions & this._requestedPermissions) == this._requestedPermissions;
				jSTreeNode.a_attr.menu = (int)this.GetMenu(list, null, allowed);
				if (allowed && (this._allowCurrentFolder || !isCurrent))
				{
					jSTreeNode.type = "list";
				}
				else
				{
					jSTreeNode.type = "disabled";
					jSTreeNode.state.disabled = true;
				}
				return jSTreeNode;
			}

			/// <summary>
			/// New-item entries depend on permission and the list's content types. Sorting by name
			/// and modified date and searching are always offered, and sorting by title only when a
			/// folder type shows the field checked by HasVisibleFolderTitle.
			/// </summary>
			private JSTreeMenuMask GetMenu(SPList list, SPFolder folder, bool allowed)
			{
				var jSTreeMenuMask = JSTreeMenuMask.None;
				if (allowed)
				{
					jSTreeMenuMask |= this.GetNewItemMenu(list, folder);
				}
				jSTreeMenuMask |= JSTreeMenuMask.SortByName;
				jSTreeMenuMask |= JSTreeMenuMask.SortByModifiedDate;
				jSTreeMenuMask |= JSTreeMenuMask.Search;
				if (HasVisibleFolderTitle(list))
				{
					jSTreeMenuMask |= JSTreeMenuMask.SortByTitle;
				}
				return jSTreeMenuMask;
			}

			/// <summary>
			/// Returns true when any folder-derived content type has a visible field link, shown in
			/// the display form, whose id equals the fixed Guid; the double negation is an equality
			/// test.
			/// </summary>
			private static bool HasVisibleFolderTitle(SPList list)
			{
				foreach (SPContentType current in list.ContentTypes)
				{
					var id = current.Id;
					if (id.IsChildOf(SPBuiltInContentTypeId.Folder))
					{
						foreach (SPFieldLink fieldLink in current.FieldLinks)
						{
							if (!fieldLink.Hidden && fieldLink.ShowInDisplayForm && !(fieldLink.Id != new Guid("fa564e0f-0c70-4ab9-b863-0177e6ddd247")))
							{
								return true;
							}
						}
					}
				}
				return false;
			}

			/// <summary>
			/// Document set types are checked before folder types because they also descend from
			/// Folder. They are ignored inside a document set, which blocks nested document sets.
			/// Direct children of Folder count only when the list allows folder creation, while
			/// deeper descendants always count. Exactly one type with no required fields offers the
			/// direct action; one type with required fields, or several types, offers the dialog.
			/// </summary>
			private JSTreeMenuMask GetNewItemMenu(SPList list, SPFolder folder)
			{
				var jSTreeMenuMask = JSTreeMenuMask.None;
				var isDocumentSet = folder != null && folder.IsDocumentSetOrDocumentSetFolder();
				var folderTypes = new List<SPContentType>();
				var documentSetTypes = new List<SPContentType>();
				foreach (SPContentType current in list.ContentTypes)
				{
					if (!current.Hidden)
					{
						if (current.Id.IsChildOf(SPBuiltInContentTypeId.DocumentSet))
						{
							if (!isDocumentSet)
							{
								documentSetTypes.Add(current);
							}
						}
						else if (current.Id.Parent == SPBuiltInContentTypeId.Folder)
						{
							if (list.EnableFolderCreation)
							{
								folderTypes.Add(current);
							}
						}
						else if (current.Id.IsChildOf(SPBuiltInContentTypeId.Folder))
						{
							folderTypes.Add(current);
						}
					}
				}
				if (folderTypes.Count == 1)
				{
					if (CountRequiredFields(folderTypes[0]) == 0)
					{
						jSTreeMenuMask |= JSTreeMenuMask.NewFolder;
					}
					else
					{
						jSTreeMenuMask |= JSTreeMenuMask.NewFolderDialog;
					}
				}
				else if (folderTypes.Count > 1)
				{
					jSTreeMenuMask |= JSTreeMenuMask.NewFolderDialog;
				}
				if (documentSetTypes.Count == 1)
				{
					if (CountRequiredFields(documentSetTypes[0]) == 0)
					{
						jSTreeMenuMask |= JSTreeMenuMask.NewDocumentSet;
					}
					else
					{
						jSTreeMenuMask |= JSTreeMenuMask.NewDocumentSetDialog;
					}
				}
				else if (documentSetTypes.Count > 1)
				{
					jSTreeMenuMask |= JSTreeMenuMask.NewDocumentSetDialog;
				}
				return jSTreeMenuMask;
			}
			/// <summary>
			/// Shows the item title next to the folder name when they differ ignoring case. The
			/// title comes first under title sorting, so that sort follows it. For example, name
			/// "P-17" and title "Budget" give "Budget - P-17" under TitleAsc and "P-17 - Budget"
			/// otherwise. A failure reading the title leaves the plain name.
			/// </summary>
			private JSTreeNode CreateFolderNode(SPWeb web, SPList list, SPFolder folder, SPListItem item, JSTreeMenuMask mask)
			{
				string text = folder.Name;
				try
				{
					var title = item.Title;
					if (!string.IsNullOrEmpty(title) && !text.Equals(title, StringComparison.OrdinalIgnoreCase))
					{
						if ("TitleAsc".Equals(this._sortBy) || "TitleDesc".Equals(this._sortBy))
						{
							text = string.Format("{0} - {1}", title, text);
						}
						else
						{
							text = string.Format("{0} - {1}", text, title);
						}
					}
				}
				catch (Exception)
				{
				}
				var jSTreeNode = new JSTreeNode(folder.UniqueId)
				{
					text = text,
					state = new JSTreeNodeState(false, false, false),
					a_attr = new JSTreeNodeAttributes(folder.Name, mask),
					li_attr = new JSTreeNodeAttributes
					{
						sort = _sortBy
					}
				};
				var folderUrl = Url.Combine(new string[] { web.Url, folder.Url });
				var isCurrent = folderUrl.Equals(this._currentFolderUrl, StringComparison.OrdinalIgnoreCase);
				if (isCurrent)
				{
					jSTreeNode.id = "current";
					jSTreeNode.text = string.Format("{0} {1}", text, Resources.Get("TargetPage_CurrentFolder", new object[0]));
				}
				// Permission is checked on the folder's list item; without it the node is disabled
				// and loses every new-item menu entry.
				var allowed = (item.EffectiveBasePermissions & _requestedPermissions) == _requestedPermissions;
				if (allowed && (this._allowCurrentFolder || !isCurrent))
				{
					jSTreeNode.type = "folder";
				}
				else
				{
					jSTreeNode.type = "disabled";
					jSTreeNode.state.disabled = true;
				}
				if (!allowed)
				{
					jSTreeNode.ClearMenu(
                        JSTreeMenuMask.NewFolder | 
                        JSTreeMenuMask.NewFolderDialog | 
                        JSTreeMenuMask.NewDocumentSet | 
                        JSTreeMenuMask.NewDocumentSetDialog);
				}
				var layoutsFolder = SPUtility.GetLayoutsFolder(web);
				// Document sets never offer another document set, whatever the menu mask
				// contained.
				if (folder.IsDocumentSet())
				{
					jSTreeNode.icon = string.Format("/{0}/images/icdocset.gif", layoutsFolder);
					jSTreeNode.ClearMenu(JSTreeMenuMask.NewDocumentSet | JSTreeMenuMask.NewDocumentSetDialog);
				}
				else
				{
					jSTreeNode.icon = string.Format("/{0}/images/folder.gif", layoutsFolder);
				}
				return jSTreeNode;
			}
			
			/// <summary>
			/// An unset or empty template filter accepts every list. Otherwise the base type must
			/// match when one is set, and the list template must be in the filter.
			/// </summary>
			private bool IsCompatible(SPList list)
			{
				if (this._lookInTemplates == null)
				{
					return true;
				}
				if (this._lookInTemplates.Length == 0)
				{
					return true;
				}
				if (this._lookInTypes != SPBaseType.Unused && list.BaseType != this._lookInTypes)
				{
					return false;
				}
				var currentTemplate = (int)list.BaseTemplate;
				return this._lookInTemplates.Any(i => i == currentTemplate);
			}
			
			/// <summary>
			/// Keeps the longest URL expanded so far, and only while the initial expansion pass is
			/// active.
			/// </summary>
			private void Expand(string url)
			{
				if (this._expandedUrl != null && url.Length > this._expandedUrl.Length)
				{
					this._expandedUrl = url;
				}
			}
			/// <summary>
			/// Counts fields a user would have to fill in: visible, editable, required and shown in
			/// the display form. FileLeafRef is not counted, so a type whose only required field is
			/// the name still gets the direct action.
			/// </summary>
			private static int CountRequiredFields(SPContentType contentType)
			{
				int count = 0;
				foreach (SPFieldLink current in contentType.FieldLinks)
				{
					if (!current.Hidden && !current.ReadOnly && current.Required && current.ShowInDisplayForm && !"FileLeafRef".Equals(current.Name))
					{
						count++;
					}
				}
				return count;
			}
			/// <summary>
			/// "Modified" orders keep the order returned by the query. Names ending in "Desc" sort
			/// by text in descending order, and other orders sort ascending with the default string
			/// comparer. A null sort order keeps the source order.
			/// </summary>
			private void AddSorted(List<JSTreeNode> source, ICollection<JSTreeNode> target)
			{
				if (this._sortBy != null && !this._sortBy.StartsWith("Modified"))
				{
					if (this._sortBy.EndsWith("Desc"))
					{
						source.Sort((JSTreeNode left, JSTreeNode right) => Comparer<string>.Default.Compare(right.text, left.text));
					}
					else
					{
						source.Sort((JSTreeNode left, JSTreeNode right) => Comparer<string>.Default.Compare(left.text, right.text));
					}
				}
				foreach (JSTreeNode current in source)
				{
					target.Add(current);
				}
			}
			private class SiteInfoList : List<SiteInfo>
			{
				public SiteInfoList()
				{
				}
				internal void AddSite(string title, string url)
				{
					this.Add(new SiteInfo
					{
						Title = title,
						Url = url
					});
				}
				internal void SortByTitle()
				{
					// Titles are never null here because AddSearchedSites adds only non-empty
					// titles.
					this.Sort((SiteInfo left, SiteInfo right) => left.Title.CompareTo(right.Title));
				}
			}
			private class SiteInfo
			{
				private string _title;
				private string _url;
				internal string Title
				{
					get
					{
						return this._title;
					}
					set
					{
						this._title = value;
					}
				}
				internal string Url
				{
					get
					{
						return this._url;
					}
					set
					{
						this._url = value;
					}
				}
			}
		}

		/// <summary>
		/// Parses a tree node value of the form "site;list;folder". For example, "siteurl;Docs;A/B"
		/// gives site "siteurl", list "Docs" and folder "A/B", and "siteurl;Docs" leaves the folder
		/// null. A value without ";", or with ";" only at index 0, is taken whole as the site URL.
		/// </summary>
		private class TreeNodeId
		{
			private readonly string _siteUrl;
			private readonly string _listUrl;
			private readonly string _folderUrl;
			private readonly ILog _log = LogManager.GetLogger();
			internal TreeNodeId(string value)
			{
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}
				var firstSeparator = value.IndexOf(';');
				if (firstSeparator > 0)
				{
					this._siteUrl = value.Substring(0, firstSeparator);
					var secondSeparator = value.IndexOf(';', firstSeparator + 1);
					if (secondSeparator > 0)
					{
						this._listUrl = value.Substring(firstSeparator + 1, secondSeparator - firstSeparator - 1);
						this._folderUrl = value.Substring(secondSeparator + 1);
					}
					else
					{
						this._listUrl = value.Substring(firstSeparator + 1);
					}
				}
				else
				{
					this._siteUrl = value;
				}
			}
			internal string SiteUrl
			{
				get
				{
					return this._siteUrl;
				}
			}
			internal string ListUrl
			{
				get
				{
					return this._listUrl;
				}
			}
			internal string FolderUrl
			{
				get
				{
					return this._folderUrl;
				}
			}
			/// <summary>
			/// Rebuilds the same semicolon format; a folder is written only when a list is present.
			/// </summary>
			public override string ToString()
			{
				string text = this._siteUrl;
				if (this._listUrl != null)
				{
					text = text + ";" + this._listUrl;
					if (this._folderUrl != null)
					{
						text = text + ";" + this._folderUrl;
					}
				}
				return text;
			}
			/// <summary>
			/// Uses the current request's zone and no login name, so the site opens with the
			/// calling identity.
			/// </summary>
			internal BRIRERELContext CreateContext(bool createFolder = false)
			{
				return this.CreateContext(SPContext.Current.Site.Zone, null, createFolder);
			}
			/// <summary>
			/// Opens the site, web, list and folder named by this id and returns them in a context
			/// that owns the site and web and must be disposed by the caller. Access, IO and
			/// SharePoint errors are wrapped in a CopyMoveException carrying the URL actually
			/// tried.
			/// </summary>
			[SuppressMessage("SPCAF.Rules.MemoryDisposalGroup", "SPC110203:DisposeSPWebCreatedByOpenWeb", Justification = "By design - SPWeb object disposed later by caller")]
			[SuppressMessage("SPCAF.Rules.MemoryDisposalGroup", "SPC110201:DisposeCreatedSPSiteObject", Justification = "By design - SPSite object disposed later by caller")]
			internal BRIRERELContext CreateContext(SPUrlZone zone, string loginName, bool createFolder = false)
			{
				string urlString = null;
				SPSecurity.SuppressAccessDeniedRedirectInScope suppressAccessDeniedRedirectInScope = null;
				SPSite site = null;
				SPWeb web = null;
				try
				{
					suppressAccessDeniedRedirectInScope = new SPSecurity.SuppressAccessDeniedRedirectInScope();
					site = new SPSite(this._siteUrl);
					// When the site is not host-named and its URL resolves to a different zone
					// than requested, the URL is rebuilt on that zone's response URI. For example,
					// a site URL with the path "/sites/a" becomes the zone's response URI combined
					// with "/sites/a".
					if (!site.HostHeaderIsSiteName && site.Zone != zone)
					{
						var uri = site.WebApplication.GetResponseUri(zone);
						if (uri != null)
						{
							// Finds the first "/" after the scheme separator; -1 means the URL has
							// no path, so the response URI is used alone.
							var pathIndex = this._siteUrl.IndexOf('/', this._siteUrl.IndexOf("://") + 3);
							if (pathIndex == -1)
							{
								urlString = uri.ToString();
							}
							else
							{
								var path = this._siteUrl.Substring(pathIndex);
								urlString = Url.Combine(new string[]
								{
									uri.ToString(),
									path
								});
							}
							// With a login name, the user is ensured on the root web and the site
							// is reopened with that user's token, so later work runs as that user.
							SPUserToken userToken = null;
							if (!string.IsNullOrEmpty(loginName))
							{
								userToken = site.RootWeb.EnsureUser(loginName).UserToken;
								site.Dispose();
								site = new SPSite(urlString, userToken);
							}
							else
							{
								site.Dispose();
								site = new SPSite(urlString);
							}
						}
					}
					else if (!string.IsNullOrEmpty(loginName))
					{
						var userToken = site.RootWeb.EnsureUser(loginName).UserToken;
						site.Dispose();
						site = new SPSite(this._siteUrl, userToken);
					}
					this._log.Debug("Opened site '{0}'", new object[] { site.Url });
					// OpenWeb opens the web addressed by the site URL, which may be a sub-web.
					web = site.OpenWeb();
					this._log.Debug("Opened web '{0}'", new object[] { web.Url });
					SPList list = null;
					SPFolder folder = null;
					if (this._listUrl != null)
					{
						this._log.Debug("Opening list '{0}'", new object[] { this._listUrl });
						// A list URL starting with "/" is used as given; otherwise it is combined
						// with the web's server-relative URL.
						if (this._listUrl.StartsWith("/"))
						{
							list = web.TryGetList(this._listUrl);
						}
						else
						{
							list = web.TryGetList(Url.Combine(new string[]
									{
										web.ServerRelativeUrl,
										this._listUrl
									}));
						}
						if (list != null)
						{
							this._log.Debug("Opened list '{0}'", new object[] { this._listUrl });
						}
						else
						{
							this._log.Debug("List '{0}' not found!", new object[] { this._listUrl });
						}
						if (list != null && this._folderUrl != null)
						{
							this._log.Debug("Opening folder '{0}'", new object[] { this._folderUrl });
							// A relative folder URL is resolved below the list's root folder.
							if (this._folderUrl.StartsWith("/"))
							{
								folder = web.TryGetFolder(this._folderUrl);
							}
							else
							{
								folder = web.TryGetFolder(Url.Combine(new string[]
								{
									list.RootFolder.ServerRelativeUrl,
									this._folderUrl
								}));
							}
							if (folder != null)
							{
								this._log.Debug("Opened folder '{0}'", new object[] { this._folderUrl });
							}
							else
							{
								this._log.Debug("Folder '{0}' not found!", new object[] { this._folderUrl });
							}
						}
						// When createFolder is set, a missing folder falls back to the list root
						// folder. If a list URL was given but no list was found, a
						// CopyMoveException is thrown. With no list URL at all this block is
						// skipped.
						if (createFolder && folder == null)
						{
							if (list != null)
							{
								folder = list.RootFolder;
							}
							else
							{
								throw new CopyMoveException("Cannot create folder context - list url not specified");
							}
						}
					}
					return new BRIRERELContext(null, null, site, web, list, folder, null);
				}
				catch (UnauthorizedAccessException ex)
				{
					// The message names the remapped URL when one was built, else the configured
					// site URL.
					throw new CopyMoveException(string.Format(Resources.Get("TreeView_SiteAccessError_Template", new object[0]), ex, (urlString != null) ? urlString : this._siteUrl), ex);
				}
				catch (IOException ex)
				{
					throw new CopyMoveException(string.Format(Resources.Get("TreeView_SiteIOError_Template", new object[0]), ex, (urlString != null) ? urlString : this._siteUrl), ex);
				}
				catch (SPException ex)
				{
					throw new CopyMoveException(string.Format(Resources.Get("TreeView_SiteSPError_Template", new object[0]), ex, (urlString != null) ? urlString : this._siteUrl), ex);
				}
				finally
				{
					// The access-denied suppression scope is closed on every path, including the
					// successful return.
					if (suppressAccessDeniedRedirectInScope != null)
					{
						suppressAccessDeniedRedirectInScope.Dispose();
					}
				}
			}
		}
	}
}
