using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using AldaTec.CopyMove;
using AldaTec.Diagnostics;
using AldaTec.Platform;
using AldaTec.Platform.Configuration;
using AldaTec.Platform.Extensions;

namespace AldaTec.CopyMove
{
    /// <summary>
    /// CopyMove Link Lists Management class.
    /// </summary>
    internal class LinksListManager
    {
        /// <summary>
        /// Content type Id for the site links.
        /// </summary>
        internal const string SiteLinkContentTypeId = "0x010500AF0963FA69A646AA916D3E41284FC9A1";

        /// <summary>
        /// Content type Id for the destination links
        /// </summary>
        internal const string TargetLinkContentTypeId = "0x010500AF0963FA69A646AA916D3E41284FC9A2";

        /// <summary>
        /// Logger
        /// </summary>
        private readonly ILog _logger = LogManager.GetLogger();

        /// <summary>
        /// Root SPSite object for CopyMove data structures.
        /// </summary>
        private readonly SPSite _site;

        /// <summary>
        /// CopyMove settings.
        /// </summary>
        private readonly CopyMoveSettings _settings;

        /// <summary>
        /// Initializes a new instance of the <see cref="LinksListManager"/> class.
        /// </summary>
        /// <exception cref="CopyMoveException">No SharePoint context</exception>
        internal LinksListManager()
        {
            if (SPContext.Current == null)
            {
                throw new CopyMoveException("No SharePoint context");
            }

            // Both the site and the settings come from the current request, so this constructor
            // works only inside a SharePoint request.
            _site = SPContext.Current.Site;
            _settings = CopyMoveApplication.Settings;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LinksListManager"/> class.
        /// </summary>
        /// <param name="site">The site.</param>
        /// <param name="settings">The settings.</param>
        internal LinksListManager(SPSite site, CopyMoveSettings settings = null)
        {
            _site = site;

            if (settings != null)
            {
                _settings = settings;
            }
            else
            {
                _settings = CopyMoveApplication.Settings;
            }
        }

        /// <summary>
        /// Saves the target link.
        /// If the link is already in the list, it will be updated.
        /// </summary>
        /// <param name="link">The link.</param>
        /// <returns>
        /// Updated target link.
        /// </returns>
        /// <exception cref="UnauthorizedAccessException">Access denied - CopyMove links can only be updated on POST requests</exception>
        internal LinkList SaveTargetLink(LinkList link)
        {
            this.EnsureAccessToApplicationPage();

            BRIRERELUrl listUrl = null;
            string currentUserLogin = null;
            LinkList updatedLink = null;
            // The delegate updates an existing link for the same object and author in place, or
            // else adds a new one. Repeated saves of one destination therefore keep a single item
            // whose Modified date moves forward, and the recent list and the retention purge both
            // rely on that date.
            BRIRERELHelper.CodeToRun codeToRun = () =>
                {
                    BRIRERELContext context = null;
                    try
                    {
                        // trying to open in System Account context
                        // if link is missing - create one from the admin account
                        context = this.OpenLinksList(listUrl, currentUserLogin, true, true);

                        LinkList existing = this.GetTargetLink(context, link.ObjId);
                        if (existing != null)
                        {
                            SPListItem item = context.List.GetItemById(existing.ItemId);
                            updatedLink = this.UpdateLink(link, item);
                        }
                        else
                        {
                            updatedLink = this.CreateLink(link, context.List);
                        }
                    }
                    finally
                    {
                        if (context != null)
                        {
                            context.Dispose();
                        }
                    }
                };

            // These values are assigned after the delegate is built but before it runs, and the
            // delegate reads them when it executes. The URL and the caller's login are therefore
            // fixed here, outside the process-account block.
            listUrl = new BRIRERELUrl(_settings.LinksListUrl);
            currentUserLogin = LinksListUser.GetLoginName();

            this._logger.Debug(
                "Adding or Updating target link '{0}' for user '{1}'",
                link.Url,
                currentUserLogin);

            // The list is opened with createList set, so a missing links list is created under the
            // process account. The item itself is written through a site opened with the user's
            // token, which makes the user its author.
            BRIRERELHelper.RunAsProcessAccount(codeToRun);

            return updatedLink;
        }

        /// <summary>
        /// Adds a site link to the collection
        /// </summary>
        /// <param name="link">The link.</param>
        /// <returns>
        /// Added site link
        /// </returns>
        /// <exception cref="UnauthorizedAccessException">Access denied - CopyMove links can only be updated on POST requests</exception>
        internal LinkStd AddSiteLink(LinkStd link)
        {
            this.EnsureAccessToApplicationPage();

            BRIRERELUrl listUrl = null;
            string currentUserLogin = null;
            LinkStd addedLink = null;
            BRIRERELHelper.CodeToRun codeToRun = () =>
                {
                    BRIRERELContext context = null;
                    try
                    {
                        // trying to open in System Account context
                        // if link is missing - create one from the admin account
                        context = this.OpenLinksList(listUrl, currentUserLogin, true, true);

                        LinkStd existing = this.GetSiteLink(context, link.ObjId);
                        if (existing != null)
                        {
                            // Site links are never upserted. A second add of the same object by
                            // the same author fails, while target links are updated instead.
                            throw new CopyMoveException("The specified SharePoint site was already added here");
                        }

                        addedLink = this.CreateLink(link, context.List);
                    }
                    finally
                    {
                        if (context != null)
                        {
                            context.Dispose();
                        }
                    }
                };

            // This is captured outside the delegate, as in SaveTargetLink, so the elevated code
            // impersonates the requesting user rather than the process account.
            listUrl = new BRIRERELUrl(_settings.LinksListUrl);
            currentUserLogin = LinksListUser.GetLoginName();

            this._logger.Debug(
                "Adding site link '{0}' for user '{1}'",
                link.Url,
                currentUserLogin);

            BRIRERELHelper.RunAsProcessAccount(codeToRun);

            return addedLink;
        }

        /// <summary>
        /// Gets the link item by id.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns>
        /// Requested item
        /// </returns>
        internal Link GetSiteLink(int id)
        {
            Link siteLink = null;

            BRIRERELContext context = null;
            // With CatchAccessDeniedException off, an access-denied failure surfaces as
            // UnauthorizedAccessException instead of a redirect to the access-denied page.
            // OpenLinksList catches and logs it, so the caller gets null. The previous setting is
            // restored in finally.
            bool catchAccessDenied = SPSecurity.CatchAccessDeniedException;
            SPSecurity.CatchAccessDeniedException = false;
            try
            {
                context = this.OpenLinksList(new BRIRERELUrl(_settings.LinksListUrl));
                // The context is null when the list is missing or inaccessible, and then the
                // method returns null.
                if (context != null)
                {
                    SPListItem item = context.List.TryGetItemById(id);

                    if (item != null)
                    {
                        siteLink = Link.GetLink(item);
                    }
                }

                return siteLink;
            }
            finally
            {
                if (context != null)
                {
                    context.Dispose();
                }

                SPSecurity.CatchAccessDeniedException = catchAccessDenied;
            }
        }

        /// <summary>
        /// Gets all site links.
        /// </summary>
        /// <returns>All site links the current user has added</returns>
        internal LinkStd[] GetAllSiteLinks()
        {
            LinkStd[] siteLinks = null;

            BRIRERELContext context = null;
            bool catchAccessDenied = SPSecurity.CatchAccessDeniedException;
            SPSecurity.CatchAccessDeniedException = false;
            try
            {
                context = this.OpenLinksList(new BRIRERELUrl(_settings.LinksListUrl));

                // A missing or inaccessible list gives null here, not an empty array.
                if (context != null)
                {
                    siteLinks = this.DoGetAllSiteLinks(context);
                }

                return siteLinks;
            }
            finally
            {
                if (context != null)
                {
                    context.Dispose();
                }

                SPSecurity.CatchAccessDeniedException = catchAccessDenied;
            }
        }

        /// <summary>
        /// Gets the target links of the specified list base type.
        /// </summary>
        /// <param name="listBaseType">Type of the list base.</param>
        /// <param name="listTemplate">The template id of the list the links must be compatible with.</param>
        /// <returns>
        /// Target links the current user has used
        /// </returns>
        internal LinkList[] GetTargetLinks(int listBaseType, int listTemplate)
        {
            LinkList[] targetLinks = null;

            BRIRERELContext context = null;
            bool catchAccessDenied = SPSecurity.CatchAccessDeniedException;
            SPSecurity.CatchAccessDeniedException = false;
            try
            {
                context = this.OpenLinksList(new BRIRERELUrl(_settings.LinksListUrl));

                // A missing or inaccessible list gives null here, not an empty array.
                if (context != null)
                {
                    targetLinks = this.DoGetTargetLinks(context, listBaseType, listTemplate);
                }

                return targetLinks;
            }
            finally
            {
                if (context != null)
                {
                    context.Dispose();
                }

                SPSecurity.CatchAccessDeniedException = catchAccessDenied;
            }
        }

        /// <summary>
        /// Deletes the link.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns><b>True</b> if a link has been deleted</returns>
        /// <exception cref="UnauthorizedAccessException">Access denied - CopyMove links can only be updated on POST requests</exception>
        internal bool DeleteLink(int id)
        {
            this.EnsureAccessToApplicationPage();

            BRIRERELUrl listUrl = null;
            string currentUserLogin = null;
            bool linkDeleted = false;
            BRIRERELHelper.CodeToRun codeToRun = () =>
                {
                    BRIRERELContext context = null;
                    try
                    {
                        // Deletion never creates the list. If the list cannot be opened the
                        // context is null and the method returns false.
                        context = this.OpenLinksList(listUrl, currentUserLogin, false, true);
                        if (context != null)
                        {
                            SPListItem item = context.List.TryGetItemById(id);

                            // Even under the process account, only items authored by the
                            // requesting user are deleted. Someone else's item id yields false
                            // rather than an error.
                            if (item != null && this.IsAuthoredBy(item, context.Web.EnsureUser(currentUserLogin)))
                            {
                                item.Delete();
                                linkDeleted = true;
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
                };

            listUrl = new BRIRERELUrl(_settings.LinksListUrl);
            currentUserLogin = LinksListUser.GetLoginName();

            this._logger.Debug(
                "Deleting link '{0}' for user '{1}'",
                id,
                currentUserLogin);

            BRIRERELHelper.RunAsProcessAccount(codeToRun);

            return linkDeleted;
        }

        /// <summary>
        /// Determines whether the list item was created by the given user.
        /// </summary>
        /// <param name="item">The list item.</param>
        /// <param name="user">The user.</param>
        /// <returns><b>True</b> if the user is the author of the item</returns>
        private bool IsAuthoredBy(SPListItem item, SPUser user)
        {
            SPFieldUserValue author = new SPFieldUserValue(item.Web, Convert.ToString(item[SPBuiltInFieldId.Author], CultureInfo.InvariantCulture));
            // A null user never matches, so no item is treated as authored by an unresolved login.
            return user != null && author.LookupId == user.ID;
        }

        /// <summary>
        /// Deletes the links list.
        /// </summary>
        internal void DeleteLinksList()
        {
            BRIRERELContext context = null;
            bool catchAccessDenied = SPSecurity.CatchAccessDeniedException;
            SPSecurity.CatchAccessDeniedException = false;
            try
            {
                context = this.OpenLinksList(new BRIRERELUrl(_settings.LinksListUrl), null, false, true);
                if (context != null)
                {
                    this._logger.Info(
                        "Deleting list '{0}'",
                        context.List.GetUrl());

                    this.DeleteLinksList(context);
                }
            }
            finally
            {
                if (context != null)
                {
                    context.Dispose();
                }

                SPSecurity.CatchAccessDeniedException = catchAccessDenied;
            }
        }

        /// <summary>
        /// Applies the retention policy to the destination links in the links list.
        /// </summary>
        /// <param name="retentionDays">The number of days to retain the destination links.</param>
        /// <exception cref="ArgumentException">Value must be greater than zero</exception>
        internal void ApplyDestinationLinksRetentionPolicy(int retentionDays)
        {
            BRIRERELContext context = null;
            bool catchAccessDenied = SPSecurity.CatchAccessDeniedException;
            SPSecurity.CatchAccessDeniedException = false;
            try
            {
                context = this.OpenLinksList(new BRIRERELUrl(_settings.LinksListUrl), null, false, true);
                if (context != null)
                {
                    this.ApplyDestinationLinksRetentionPolicy(context, retentionDays);
                }
            }
            finally
            {
                if (context != null)
                {
                    context.Dispose();
                }

                SPSecurity.CatchAccessDeniedException = catchAccessDenied;
            }
        }

        /// <summary>
        /// Applies the retention policy to the destination links in the given list.
        /// </summary>
        /// <param name="context">Object model contextual information.</param>
        /// <param name="retentionDays">The number of days to retain the destination links for a host list.</param>
        /// <exception cref="ArgumentException">Value must be greater than zero</exception>
        internal void ApplyDestinationLinksRetentionPolicy(BRIRERELContext context, int retentionDays)
        {
            if (context.List != null)
            {
                this.ApplyDestinationLinksRetentionPolicy(context.List, retentionDays);
            }
            else
            {
                SPContentTypeId siteLinkContentTypeId = new SPContentTypeId(SiteLinkContentTypeId);

                // If the web has neither link content type, no list can carry them, so the scan is
                // skipped.
                SPContentTypeId linksCTid = context.Web.AvailableContentTypes.BestMatch(siteLinkContentTypeId);
                if (!linksCTid.IsChildOf(siteLinkContentTypeId))
                {
                    return;
                }

                SPContentTypeId linkCTid = new SPContentTypeId(TargetLinkContentTypeId);

                SPContentTypeId linkCT = context.Web.AvailableContentTypes.BestMatch(TargetLinkContentTypeId);
                if (!linkCT.IsChildOf(linkCTid))
                {
                    return;
                }

#pragma warning disable 612,618
                SPListCollection lists = context.Web.GetListsOfType(SPBaseType.GenericList);
#pragma warning restore 612,618
                foreach (SPList list in lists)
                {
                    // Only Links-template lists that carry both link content types are purged.
                    if (list.BaseTemplate == SPListTemplateType.Links)
                    {
                        SPContentTypeId ctid = list.ContentTypes.BestMatch(siteLinkContentTypeId);
                        if (ctid.IsChildOf(siteLinkContentTypeId))
                        {
                            SPContentTypeId ct = list.ContentTypes.BestMatch(linkCTid);
                            if (ct.IsChildOf(linkCTid))
                            {
                                this.ApplyDestinationLinksRetentionPolicy(list, retentionDays);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies the retention policy to the destination links in the given list.
        /// </summary>
        /// <param name="list">Host list.</param>
        /// <param name="retentionDays">The number of days to retain the destination links for a host list.</param>
        /// <exception cref="ArgumentException">Value must be greater than zero</exception>
        [SuppressMessage("SPCAF.Rules.PerformanceGroup", "SPC220203:DoNotRetrieveListItemsInLoop", Justification = "By design - querying items in batches of 100")]
        internal void ApplyDestinationLinksRetentionPolicy(SPList list, int retentionDays)
        {
            // Zero or negative retention is rejected, since that would purge every destination
            // link including today's.
            if (retentionDays < 1)
            {
                throw new ArgumentException(
                    "Value must be greater than zero",
                    "retentionDays");
            }

            string url = list.GetUrl();

            this._logger.Info(
                "Applying retention policy to the list '{0}'",
                url);

            // content type query filter
            SPContentTypeId ctid = list.ContentTypes.BestMatch(TargetLinkContentTypeId);

            SPQuery query = new SPQuery();

            // batch size
            query.RowLimit = 0x64;

            // query for DestinationLink content type and older than retention days
            query.Query = string.Format("<Where><And><Eq><FieldRef Name='ContentTypeId'/><Value Type='Text'>{0}</Value></Eq><Lt><FieldRef Name='Modified' /><Value Type='DateTime'><Today OffsetDays='-{1}' /></Value></Lt></And></Where>", ctid, retentionDays);

            // set sorting by Id
            query.Query += "<OrderBy><FieldRef Name='ID' Ascending='TRUE'/></OrderBy>";

            // delete items in batches of 100 until nothing left
            int returned;
            do
            {
                this._logger.Debug(
                    "Quering list '{0}' with query '{1}'",
                    url,
                    query.Query);

                // query for items to delete
                SPListItemCollection items = list.GetItems(query);
                returned = items.Count;

                this._logger.Debug(
                    "Queried list '{0}' with {1} result item(s)",
                    url,
                    returned);

                // exit the loop if nothing found
                if (returned == 0)
                {
                    break;
                }

                this._logger.Debug(
                    "Deleting {0} destination links from '{1}'",
                    returned,
                    url);

                // build the batch update request
                StringBuilder requestBuilder = new StringBuilder();
                requestBuilder.Append(@"<?xml version=""1.0"" encoding=""UTF-8""?><Batch>");
                // Each method deletes one item by ID in this list, and the whole batch is sent in
                // one call.
                string delCmd = @"<Method><SetList Scope='Request'>" + list.ID + @"</SetList><SetVar Name='ID'>{0}</SetVar><SetVar Name='Cmd'>Delete</SetVar></Method>";

                // fill in the batch XML with item ids to delete
                foreach (SPListItem item in items)
                {
                    requestBuilder.Append(string.Format(delCmd, item.ID.ToString()));
                }

                requestBuilder.Append(@"</Batch>");

                // process the batch update
                list.ParentWeb.ProcessBatchData(requestBuilder.ToString());

                // keep deleting until run out of items
            }
            while (returned == query.RowLimit);
        }

        /// <summary>
        /// Deletes the web column.
        /// </summary>
        /// <param name="web">Root SharePoint site.</param>
        /// <param name="displayName">Display name of the field.</param>
        private void DeleteWebColumn(SPWeb web, string displayName)
        {
            SPField field = web.Fields.TryGetField(displayName);
            if (field != null)
            {
                // A sealed column cannot be deleted, so it is unsealed first.
                field.Sealed = false;
                field.Delete();
            }
        }

        /// <summary>
        /// Deletes the web content type.
        /// </summary>
        /// <param name="web">Root SharePoint site.</param>
        /// <param name="contentTypeId">The content type id.</param>
        [SuppressMessage("SPCAF.Rules.BestPracticesGroup", "SPC055201:ConsiderBestMatchForContentTypesRetrieval", Justification = "By design - need to delete one specific Content Type only.")]
        private void DeleteWebContentType(SPWeb web, string contentTypeId)
        {
            SPContentType siteLinkContentType = web.ContentTypes[new SPContentTypeId(contentTypeId)];
            if (siteLinkContentType != null)
            {
                // The indexer returns null when the id is not there, so a missing type is skipped.
                // Sealed types must be unsealed before deletion.
                siteLinkContentType.Sealed = false;
                siteLinkContentType.Delete();
            }
        }

        /// <summary>
        /// Gets all site links.
        /// </summary>
        /// <param name="context">Object model contextual information.</param>
        /// <returns>
        /// All site links the current user has added
        /// </returns>
        private LinkStd[] DoGetAllSiteLinks(BRIRERELContext context)
        {
            var result = new List<LinkStd>();

            // content type query filter
            SPContentTypeId ctid = context.List.ContentTypes.BestMatch(SiteLinkContentTypeId);

            SPQuery query = new SPQuery();

            // let's take the maximum count, SPQuery is supposed to handle the throttling for us
            query.RowLimit = 0xFA;

            // load only links from the current user, for other user the url may not be valid
            query.Query = string.Format("<Where><And><Eq><FieldRef Name='ContentTypeId'/><Value Type='Text'>{0}</Value></Eq><Eq><FieldRef Name='Author' LookupId='TRUE'/><Value Type='Integer'>{1}</Value></Eq></And></Where>", ctid, context.Web.CurrentUser.ID);

            this._logger.Debug(
                "Quering list '{0}' with query '{1}'",
                context.List.GetUrl(),
                query.Query);

            // query for the links
            SPListItemCollection items = context.List.GetItems(query);

            this._logger.Debug(
                "Queried list '{0}' with {1} result item(s)",
                context.List.GetUrl(),
                items.Count);

            // load the links
            foreach (SPListItem item in items)
            {
                result.Add(new LinkStd(item));
            }

            return result.ToArray();
        }

        /// <summary>
        /// Gets the target links.
        /// </summary>
        /// <param name="context">Object model contextual information.</param>
        /// <param name="listBaseType">Type of the list base.</param>
        /// <param name="listTemplate">The template id of the list the links must be compatible with.</param>
        /// <returns>
        /// Target links
        /// </returns>
        private LinkList[] DoGetTargetLinks(BRIRERELContext context, int listBaseType, int listTemplate)
        {
            var result = new List<LinkList>();

            // content type Id query filter
            SPContentTypeId contentTypeId = context.List.ContentTypes.BestMatch(TargetLinkContentTypeId);

            SPQuery query = new SPQuery();

            // default row limit
            query.RowLimit = 0xFA;

            // load only links from the current user, for other user the url may not be valid
            query.Query = string.Format("<Where><And><And><Eq><FieldRef Name='ContentTypeId'/><Value Type='Text'>{0}</Value></Eq><Eq><FieldRef Name='Author' LookupId='TRUE'/><Value Type='Integer'>{1}</Value></Eq></And><Eq><FieldRef Name='BRIREREL_ListBaseType'/><Value Type='Integer'>{2}</Value></Eq></And></Where>", contentTypeId, context.Web.CurrentUser.ID, listBaseType);

            // sort by modified date descending - a recent item first
            query.Query += "<OrderBy><FieldRef Name='Modified' Ascending='FALSE'/></OrderBy>";

            this._logger.Debug(
                "Quering list '{0}' with query '{1}'",
                context.List.GetUrl(),
                query.Query);

            // query for the links
            SPListItemCollection items = context.List.GetItems(query);

            this._logger.Debug(
                "Queried list '{0}' with {1} result item(s)",
                context.List.GetUrl(),
                items.Count);

            // load the links
            if (items.Count > 0)
            {
                int[] listTemplates = this.GetCompatibleListTemplates(listTemplate);

                foreach (SPListItem item in items)
                {
                    LinkList targetLink = new LinkList(item);

                    // filter out incompatible templates
                    if (listTemplates.Any(t => t == targetLink.ListTemplate))
                    {
                        result.Add(targetLink);

                        // return only the configured number of recent items
                        if (result.Count == this._settings.MaxRecentFoldersInTree)
                        {
                            break;
                        }
                    }
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Gets the compatible list templates.
        /// </summary>
        /// <param name="listTemplate">The list template id.</param>
        /// <returns>Array of list template types</returns>
        private int[] GetCompatibleListTemplates(int listTemplate)
        {
            // Each configured entry is a comma-separated set of template ids. The first set
            // containing the requested template wins. For example, with "101,851" and template 851
            // the result is {101, 851}. A set with an unparsable id is discarded. If nothing
            // matches, the result is just the requested template.
            List<int> result = new List<int>();

            if (_settings.HasCompatibleLists)
            {
                foreach (ConfigurationString compatibleList in _settings.CompatibleLists)
                {
                    foreach (string template in compatibleList.Value.Split(new[] { ',' }))
                    {
                        int templateInt;
                        if (!int.TryParse(template, out templateInt))
                        {
                            // The break leaves only the inner loop. The emptied result then fails
                            // the Contains check and the set is skipped.
                            result.Clear();
                            break;
                        }

                        result.Add(templateInt);
                    }

                    if (result.Contains(listTemplate))
                    {
                        break;
                    }

                    result.Clear();
                }
            }

            if (result.Count == 0)
            {
                result.Add(listTemplate);
            }

            return result.ToArray();
        }

        /// <summary>
        /// Gets the site link from the CopyMove Links List by Id.
        /// </summary>
        /// <param name="context">Object model contextual information.</param>
        /// <param name="id">Object Id of the link.</param>
        /// <returns>Found link or null</returns>
        private LinkStd GetSiteLink(BRIRERELContext context, Guid id)
        {
            LinkStd result = null;

            SPQuery query = new SPQuery();
            // Only the first match is used, so two rows are enough to fetch it.
            query.RowLimit = 2;
            // The "N" format, 32 hex digits without dashes, must match how CreateLink and
            // UpdateLink store BRIREREL_LinkObjId, or the lookup never finds the item.
            query.Query = string.Format("<Where><And><Eq><FieldRef Name='BRIREREL_LinkObjId'/><Value Type='Text'>{0}</Value></Eq><Eq><FieldRef Name='Author' LookupId='TRUE'/><Value Type='Integer'>{1}</Value></Eq></And></Where>", id.ToString("N"), context.Web.CurrentUser.ID);

            this._logger.Debug(
                "Quering list '{0}' with query '{1}'",
                context.List.GetUrl(),
                query.Query);

            SPListItemCollection items = context.List.GetItems(query);

            this._logger.Debug(
                "Queried list '{0}' with {1} result item(s)",
                context.List.GetUrl(),
                items.Count);

            foreach (SPListItem item in items)
            {
                result = new LinkStd(item);
                break;
            }

            return result;
        }

        /// <summary>
        /// Gets the target link from the CopyMove Links List by Id.
        /// </summary>
        /// <param name="context">Object model contextual information.</param>
        /// <param name="id">Object Id of the link.</param>
        /// <returns>Found link or null</returns>
        private LinkList GetTargetLink(BRIRERELContext context, Guid id)
        {
            LinkList result = null;

            SPQuery query = new SPQuery();
            query.RowLimit = 2;
            query.Query = string.Format("<Where><And><Eq><FieldRef Name='BRIREREL_LinkObjId'/><Value Type='Text'>{0}</Value></Eq><Eq><FieldRef Name='Author' LookupId='TRUE'/><Value Type='Integer'>{1}</Value></Eq></And></Where>", id.ToString("N"), context.Web.CurrentUser.ID);

            this._logger.Debug(
                "Quering list '{0}' with query '{1}'",
                context.List.GetUrl(),
                query.Query);

            SPListItemCollection items = context.List.GetItems(query);

            this._logger.Debug(
                "Queried list '{0}' with {1} result item(s)",
                context.List.GetUrl(),
                items.Count);

            foreach (SPListItem item in items)
            {
                result = new LinkList(item);
                break;
            }

            return result;
        }

        /// <summary>
        /// Creates the link and add it to the list.
        /// </summary>
        /// <param name="link">The link.</param>
        /// <param name="list">The list.</param>
        /// <returns>Added link with SITE copy item id</returns>
        private LinkStd CreateLink(LinkStd link, SPList list)
        {
            // add a new item
            SPListItem newItem = list.AddItem();

            // set properties
            newItem["ContentTypeId"] = list.ContentTypes.BestMatch(SiteLinkContentTypeId);
            // A URL field value takes the form "url, description", which is why the link's Name
            // follows a comma and space.
            newItem["URL"] = string.Format("{0}, {1}", link.Url, link.Name);
            newItem["Title"] = link.Title;
            newItem["BRIREREL_LinkObjId"] = link.ObjId.ToString("N");
            newItem["BRIREREL_LinkImage"] = link.Image;

            newItem.Update();

            // The new item id is copied back so that the caller can later address the item, for
            // example in DeleteLink.
            link.ItemId = newItem.ID;
            return link;
        }

        /// <summary>
        /// Creates the link and add it to the list.
        /// </summary>
        /// <param name="link">The link.</param>
        /// <param name="list">The list.</param>
        /// <returns>Added link with SITE copy item id</returns>
        private LinkList CreateLink(LinkList link, SPList list)
        {
            // add a new item
            SPListItem newItem = list.AddItem();

            // set properties
            newItem["ContentTypeId"] = list.ContentTypes.BestMatch(TargetLinkContentTypeId);
            newItem["URL"] = string.Format("{0}, {1}", link.Url, link.Name);
            newItem["Title"] = link.Title;
            newItem["BRIREREL_LinkObjId"] = link.ObjId.ToString("N");
            newItem["BRIREREL_LinkImage"] = link.Image;
            newItem["BRIREREL_ListBaseType"] = link.ListBaseType;
            newItem["BRIREREL_ListTemplate"] = link.ListTemplate;

            newItem.Update();

            // The new item id is copied back so that the caller can later address the item.
            link.ItemId = newItem.ID;
            return link;
        }

        /// <summary>
        /// Updates the link.
        /// </summary>
        /// <param name="link">The link.</param>
        /// <param name="item">The item.</param>
        /// <returns>Updated link with SITE copy item id</returns>
        private LinkList UpdateLink(LinkList link, SPListItem item)
        {
            // set properties
            item["URL"] = string.Format("{0}, {1}", link.Url, link.Name);
            item["Title"] = link.Title;
            item["BRIREREL_LinkObjId"] = link.ObjId.ToString("N");
            item["BRIREREL_LinkImage"] = link.Image;
            item["BRIREREL_ListBaseType"] = link.ListBaseType;
            item["BRIREREL_ListTemplate"] = link.ListTemplate;

            item.Update();

            return link;
        }

        /// <summary>
        /// Gets or creates a list where
        ///   * Destination Links content type is used to keep target link information
        ///   * Site Links content type is used to store root objects (uses a current or a system account)
        /// </summary>
        /// <param name="url">The link list url.</param>
        /// <param name="login">The effective user login.</param>
        /// <param name="createList">if set to <c>true</c> create a list in case it doesn't exist.</param>
        /// <param name="updateLinks">If set to <c>true</c> needs to update links.</param>
        /// <returns>List context</returns>
        /// <exception cref="CopyMoveException">The site is read-only or the list context could not be created</exception>
        /// <remarks>The method uses either current user account (<c>login</c> is <c>null</c>) to open the list or gets the account by login</remarks>
        [SuppressMessage("SPCAF.Rules.MemoryDisposalGroup", "SPC110203:DisposeSPWebCreatedByOpenWeb", Justification = "By design - SPWeb object disposed later by caller")]
        [SuppressMessage("SPCAF.Rules.MemoryDisposalGroup", "SPC110201:DisposeCreatedSPSiteObject", Justification = "By design - SPSite object disposed later by caller")]
        private BRIRERELContext OpenLinksList(BRIRERELUrl url, string login = null, bool createList = false, bool updateLinks = false)
        {
            BRIRERELContext result = null;

            SPSite siteCollection = null;
            SPWeb webSite = null;

            SPSite site = null;
            SPWeb web = null;
            try
            {
                // The process-account path is taken only with no SPContext and with createList
                // set. Every other call opens the site with the ambient identity and never creates
                // the list.
                if (SPContext.Current == null && createList)
                {
                    // called from a background thread, use System Account to open data stores
                    siteCollection = new SPSite(url.ToString());
                    webSite = siteCollection.OpenWeb();
                    this._logger.Debug(
                        "Opened Links List site '{0}' as System Account",
                        webSite.Url);

                    // The read-only check applies only before the list is created or modified.
                    // Read-only site collections can still be opened for reading.
                    if (updateLinks)
                    {
                        // check SharePoint collection state before updating
                        if (siteCollection.ReadOnly || siteCollection.IsReadLocked)
                        {
                            throw new CopyMoveException(
                                string.Format(
                                        CultureInfo.InvariantCulture,
                                        "Cannot update the CopyMoveLinks list - the site '{0}' is read-only.",
                                        siteCollection.Url));
                        }
                    }

                    // create or find the list
                    this.EnsureLinkListExists(webSite, url);

                    // need to impersonate the user
                    SPUser currentUser = webSite.EnsureUser(login);
                    // The user's token makes later item writes carry the user as author, which the
                    // per-author queries and the ownership check in DeleteLink depend on.
                    site = new SPSite(url.ToString(), currentUser.UserToken);
                }
                else
                {
                    // called from an HTTP page, can open data stores using the current user account
                    site = new SPSite(url.ToString());
                }

                web = site.OpenWeb();
                this._logger.Debug(
                    "Opened Links List site '{0}'",
                    web.Url);

                SPList list = this.GetListFromUrl(web, url);
                if (list != null)
                {
                    this._logger.Debug(
                        "Opened Links List '{0}'",
                        list.GetUrl());

                    result = new BRIRERELContext(null, null, site, web, list, null, null);
                }
            }
            catch (UnauthorizedAccessException uex)
            {
                // access denied
                this._logger.Error(uex.Message, uex);
            }
            catch (IOException ex)
            {
                // file demand of the impersonated user fails
                this._logger.Error(ex.Message, ex);
            }
            catch (SPException ex)
            {
                // list id was given but the list doesn't exist in the context SPWeb object
                this._logger.Error(ex.Message, ex);
            }
            finally
            {
                // On success, site and web belong to the returned BRIRERELContext, and the caller
                // disposes them through it. The process-account objects are used only to ensure
                // the list exists and are always disposed here.
                if (result == null)
                {
                    // dispose the contexts only in case the OpenLinksList wasn't successful
                    // otherwise we need the contexts and will dispose them later
                    if (web != null)
                    {
                        web.Dispose();
                    }

                    if (site != null)
                    {
                        site.Dispose();
                    }
                }

                if (webSite != null)
                {
                    webSite.Dispose();
                }

                if (siteCollection != null)
                {
                    siteCollection.Dispose();
                }
            }

            // Callers that asked for creation get an exception on any failure. The other callers
            // receive null and must check for it.
            if (result == null && createList)
            {
                throw new CopyMoveException("Could not create a context for the CopyMove Link List");
            }

            return result;
        }

        /// <summary>
        /// Ensures the link list exists.
        /// </summary>
        /// <param name="web">Web provider for the CopyMove Links List.</param>
        /// <param name="url">The link list url.</param>
        /// <returns>List Id</returns>
        private Guid EnsureLinkListExists(SPWeb web, BRIRERELUrl url)
        {
            Guid listId;

            SPList linksList;
            string linksListName;

            // check whether a custom list name or url were used
            if (url != null && url.ToString().Length > web.Url.Length + 1)
            {
                string canonicalPath = url.CanonicalPath;
                linksListName = canonicalPath.Substring(canonicalPath.LastIndexOf('/') + 1);
                linksList = web.TryGetList(url.CanonicalPath);
            }
            else
            {
                // search for a list by title
                linksListName = "CopyMoveLinks";
                linksList = web.Lists.TryGetList(linksListName);
            }

            // exit if found
            if (linksList != null)
            {
                this._logger.Debug(
                    "Found existing CopyMoveLinks list at '{0}'",
                    linksList.GetUrl());

                listId = linksList.ID;
            }
            else
            {
                // create a new list
                listId = this.CreateLinksList(web, linksListName);
            }

            return listId;
        }

        /// <summary>
        /// Gets the links list from url.
        /// </summary>
        /// <param name="web">Web provider for the CopyMove Links List.</param>
        /// <param name="url">The link list url.</param>
        /// <returns>SharePoint list object</returns>
        private SPList GetListFromUrl(SPWeb web, BRIRERELUrl url)
        {
            SPList result;

            string listTitle;
            // This has to match the resolution rule in EnsureLinkListExists, or a list created
            // there would not be found here.
            if (url != null && url.ToString().Length > web.Url.Length + 1)
            {
                string canonicalPath = url.CanonicalPath;
                listTitle = canonicalPath.Substring(canonicalPath.LastIndexOf('/') + 1);
                result = web.TryGetList(url.CanonicalPath);
            }
            else
            {
                // search for a list by title
                listTitle = "CopyMoveLinks";
                result = web.Lists.TryGetList(listTitle);
            }

            return result;
        }

        /// <summary>
        /// Creates the links list.
        /// </summary>
        /// <param name="web">Web provider for the CopyMove Links List.</param>
        /// <param name="listTitle">List title.</param>
        /// <returns>SharePoint list Guid</returns>
        [SuppressMessage("SPCAF.Rules.SupportabilityGroup", "SPC030202:DoNotUseReflectionToAccessSharePointAPI", Justification = "Work-around to show title field in list")]
        [SuppressMessage("SPCAF.Rules.BestPracticesGroup", "SPC055201:ConsiderBestMatchForContentTypesRetrieval", Justification = "By design - need to find specific Content Types only.")]
        private Guid CreateLinksList(SPWeb web, string listTitle)
        {
            // create a links list
            Guid listId = web.Lists.Add(listTitle, null, SPListTemplateType.Links);

            SPList linksList = web.Lists[listId];
            this._logger.Debug(
                "Created list {0}",
                linksList.GetUrl());

            this._logger.Debug(
                "Configuring list {0}",
                linksList.GetUrl());

            // hidden list, users read and edit only their own items
            linksList.Hidden = true;
            linksList.NoCrawl = true;
            linksList.EnableFolderCreation = false;
            linksList.ReadSecurity = 2;
            linksList.WriteSecurity = 2;

            linksList.ContentTypesEnabled = true;
            linksList.Update();

            // make sure the title field is visible
            this._logger.Debug("Reconfiguring the Title field to show");
            SPField titleField = linksList.Fields.TryGetField("Title");
            if (titleField != null && titleField.Hidden)
            {
                titleField.ReadOnlyField = false;
                if (!titleField.CanToggleHidden)
                {
                    // A field whose CanToggleHidden is false rejects a change to Hidden. The flag
                    // is set through the non-public setter so that the next lines can unhide
                    // Title.
                    titleField.GetType().GetMethod("SetFieldBoolValue", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(titleField, new object[] { "CanToggleHidden", true });
                }

                titleField.Hidden = false;

                titleField.ShowInDisplayForm = true;
                titleField.ShowInNewForm = true;
                titleField.ShowInEditForm = true;
                titleField.Update();
            }

            // create library specific fields
            SPField objIdsField = this.CreateWebField(
                web,
                "{D175C502-B9B2-43A8-9693-43A17D6EE331}",
                SPFieldType.Text,
                "BRIREREL_LinkObjId",
                "Object Id",
                "The SharePoint object GUID");

            SPField linkImageField = this.CreateWebField(
                web,
                "{D175C502-B9B2-43A8-9693-43A17D6EE332}",
                SPFieldType.Text,
                "BRIREREL_LinkImage",
                "Image",
                "Url address of an object image for the CopyMove tree");

            SPField listBaseTypeField = this.CreateWebField(
                web,
                "{D175C502-B9B2-43A8-9693-43A17D6EE333}",
                SPFieldType.Integer,
                "BRIREREL_ListBaseType",
                "List Type",
                "The base type id of the destination list");

            SPField listTemplateField = this.CreateWebField(
                web,
                "{D175C502-B9B2-43A8-9693-43A17D6EE334}",
                SPFieldType.Integer,
                "BRIREREL_ListTemplate",
                "List Template",
                "The template id of the destination list");

            SPContentTypeId siteLinkContentTypeId = new SPContentTypeId(SiteLinkContentTypeId);
            SPContentType siteLinkContentType = web.ContentTypes[siteLinkContentTypeId];

            if (siteLinkContentType == null)
            {
                this._logger.Debug(
                    "Creating the 'Site Link' site content type in '{0}'",
                    web.Url);

                // create a site content type, don't use lookup fields
                siteLinkContentType = new SPContentType(siteLinkContentTypeId, web.ContentTypes, "Site Link");
                siteLinkContentType.Group = "_Hidden";
                siteLinkContentType.FieldLinks.Delete("Comments");
                siteLinkContentType.FieldLinks["Title"].Hidden = false;
                siteLinkContentType.FieldLinks.Add(new SPFieldLink(objIdsField));
                siteLinkContentType.FieldLinks.Add(new SPFieldLink(linkImageField));
                siteLinkContentType.Hidden = true;
                // The content type is sealed so that users cannot edit it. DeleteWebContentType
                // unseals it before deleting.
                siteLinkContentType.Sealed = true;

                siteLinkContentType = web.ContentTypes.Add(siteLinkContentType);
            }

            SPContentTypeId targetLinkContentTypeId = new SPContentTypeId(TargetLinkContentTypeId);
            SPContentType targetLinkContentType = web.ContentTypes[targetLinkContentTypeId];

            if (targetLinkContentType == null)
            {
                this._logger.Debug(
                    "Creating the 'Target Link' site content type in '{0}'",
                    web.Url);

                // create a list content type, don't use lookup fields
                targetLinkContentType = new SPContentType(targetLinkContentTypeId, web.ContentTypes, "Destination Link");
                targetLinkContentType.Group = "_Hidden";
                targetLinkContentType.FieldLinks.Delete("Comments");
                targetLinkContentType.FieldLinks["Title"].Hidden = false;
                targetLinkContentType.FieldLinks.Add(new SPFieldLink(objIdsField));
                targetLinkContentType.FieldLinks.Add(new SPFieldLink(linkImageField));
                targetLinkContentType.FieldLinks.Add(new SPFieldLink(listBaseTypeField));
                targetLinkContentType.FieldLinks.Add(new SPFieldLink(listTemplateField));
                targetLinkContentType.Hidden = true;
                targetLinkContentType.Sealed = true;

                // create the list content type
                targetLinkContentType = web.ContentTypes.Add(targetLinkContentType);
            }

            // configure list content types
            this._logger.Debug(
                "Configuring list content types for '{0}'",
                linksList.GetUrl());

            // Only the two link content types, plus folders, are meant to remain. The content
            // types of the Links template are removed before the custom ones are added.
            foreach (SPContentType linksListContentType in linksList.ContentTypes.Cast<SPContentType>().ToList())
            {
                if (!linksListContentType.Id.IsChildOf(SPBuiltInContentTypeId.Folder))
                {
                    // delete any non-folder content types
                    linksListContentType.Delete();
                }
            }

            SPContentType listLinkCT = linksList.ContentTypes.Add(siteLinkContentType);
            // A sealed list content type cannot be changed, so it is unsealed to set Hidden and
            // Group and then sealed again before Update.
            listLinkCT.Sealed = false;
            listLinkCT.Hidden = false;
            listLinkCT.Group = "CopyMove";
            listLinkCT.Sealed = true;
            listLinkCT.Update();

            SPContentType listTargetCT = linksList.ContentTypes.Add(targetLinkContentType);
            // This uses the same unseal, edit and reseal sequence as for the site link type.
            listTargetCT.Sealed = false;
            listTargetCT.Hidden = false;
            listTargetCT.Group = "CopyMove";
            listTargetCT.Sealed = true;
            listTargetCT.Update();

            // set up views
            // build the default view from scratch, remove any built-in fields
            this._logger.Debug(
                "Updating the default view for the list '{0}'",
                linksList.GetUrl());

            SPView defaultView = linksList.DefaultView;

            // delete all current standard fields
            defaultView.ViewFields.DeleteAll();

            // add list fields
            defaultView.ViewFields.Add("Edit");
            defaultView.ViewFields.Add("URLwMenu");
            defaultView.ViewFields.Add("Title");
            defaultView.ViewFields.Add("ContentType");
            defaultView.ViewFields.Add("BRIREREL_LinkImage");
            defaultView.ViewFields.Add("BRIREREL_ListBaseType");
            defaultView.ViewFields.Add("BRIREREL_ListTemplate");
            defaultView.ViewFields.Add("Modified");

            defaultView.Update();

            // create new views for Site Links and Destinations Links
            // we can use Computed type - view query will be translated to the SPQuery with Group By
            this._logger.Debug(
                "Creating view 'Site Links for the list '{0}'",
                linksList.GetUrl());

            StringCollection viewFields = new StringCollection();
            viewFields.Add("Edit");
            viewFields.Add("URLwMenu");
            viewFields.Add("Title");
            viewFields.Add("BRIREREL_LinkImage");
            viewFields.Add("Modified");

            string viewQuery = "<OrderBy><FieldRef Name=\"Order\" /></OrderBy>" +
                               "<Where><Eq><FieldRef Name=\"ContentType\" /><Value Type=\"Computed\">Site Link</Value></Eq></Where>";

            // Each view shows 50 rows per page. It is not the default view, which stays as
            // configured above.
            SPView siteView = linksList.Views.Add("SiteLinks", viewFields, viewQuery, 50, true, false);
            siteView.Title = Resources.Get("CopyMoveLinkList_SiteView_Title");
            siteView.Update();

            this._logger.Debug(
                "Creating view 'Destination Links for the list '{0}'",
                linksList.GetUrl());

            viewFields = new StringCollection();
            viewFields.Add("Edit");
            viewFields.Add("URLwMenu");
            viewFields.Add("Title");
            viewFields.Add("BRIREREL_LinkImage");
            viewFields.Add("BRIREREL_ListBaseType");
            viewFields.Add("BRIREREL_ListTemplate");
            viewFields.Add("Modified");

            viewQuery = "<OrderBy><FieldRef Name=\"Order\" /></OrderBy>" +
                        "<Where><Eq><FieldRef Name=\"ContentType\" /><Value Type=\"Computed\">Destination Link</Value></Eq></Where>";

            SPView targetView = linksList.Views.Add("TargetLinks", viewFields, viewQuery, 50, true, false);
            targetView.Title = Resources.Get("CopyMoveLinkList_TargetView_Title");
            targetView.Update();

            if (!"SPSPERS".Equals(web.WebTemplate))
            {
                // my site doesn't need custom permissions
                this._logger.Debug(
                    "Configuraing unique permissions for the list '{0}'",
                    linksList.GetUrl());

                // grant contribute access to all users
                SPUser appPolicyUser = web.AllUsers["c:0(.s|true"];

                SPRoleDefinition webRoleDef = web.RoleDefinitions.GetByType(SPRoleType.Contributor);

                SPRoleAssignment roleAssignment = new SPRoleAssignment(appPolicyUser);

                roleAssignment.RoleDefinitionBindings.Add(webRoleDef);
                // No assignments are copied from the parent when inheritance is broken, so only
                // the assignment added next grants access. ReadSecurity and WriteSecurity still
                // restrict users to their own items.
                linksList.BreakRoleInheritance(false);
                linksList.RoleAssignments.Add(roleAssignment);
                linksList.Update();
            }

            return linksList.ID;
        }

        /// <summary>
        /// Creates or gets the site column.
        /// </summary>
        /// <param name="web">SharePoint site the column to apply to.</param>
        /// <param name="guid">The new column GUID.</param>
        /// <param name="type">Field type.</param>
        /// <param name="name">Field internal name.</param>
        /// <param name="displayName">Required. Human-readable display name of the field.</param>
        /// <param name="description">Field description.</param>
        /// <returns>A field by name</returns>
        private SPField CreateWebField(SPWeb web, string guid, SPFieldType type, string name, string displayName, string description)
        {
            SPField field = web.Fields.TryGetField(name);

            // The column is created only when the web lacks it, so lists recreated later reuse the
            // existing column and its id.
            if (field == null)
            {
                // add this field to available site fields
                string fieldXml =
                    string.Format(@"<Field ID=""{0}"" Type=""{1}"" Name=""{2}"" DisplayName=""{3}"" Description=""{4}"" Group=""_Hidden"" Hidden=""FALSE"" Sealed=""TRUE"" CanToggleHidden=""TRUE"" ShowInDisplayForm=""TRUE"" ShowInNewForm=""TRUE"" ShowInEditForm=""TRUE"" ShowInViewForms=""TRUE"" NoCrawl=""TRUE""></Field>",
                        guid,
                        type,
                        name,
                        displayName,
                        description);

                this._logger.Debug(
                    "Creating site column '{0}' from XML '{1}'",
                    name,
                    fieldXml);

                web.Fields.AddFieldAsXml(fieldXml, SPAddFieldOptions.AddToNoContentType);
                // The field is fetched again after adding it so that the column object is the one
                // SharePoint created.
                field = web.Fields.GetField(name);
            }

            return field;
        }

        /// <summary>
        /// Ensures the user has restricted access.
        /// Code checks if the HTTP method is POST; do not use directly on application pages..
        /// </summary>
        /// <exception cref="UnauthorizedAccessException">Access denied - CopyMove links can only be updated on POST requests</exception>
        private void EnsureAccessToApplicationPage()
        {
            HttpContext context = HttpContext.Current;

            if (context != null)
            {
                // This guard applies only inside an HTTP request, where it rejects anything but
                // POST. Without an HttpContext, for example a background job, no check is made.
                if (!"POST".Equals(context.Request.HttpMethod, StringComparison.OrdinalIgnoreCase))
                {
                    throw new UnauthorizedAccessException("Access denied - CopyMove links can only be updated on POST requests");
                }
            }
        }

        /// <summary>
        /// Deletes the links list.
        /// <list type="table">
        ///   <listheader>
        ///     <term>Item</term><description>Name</description>
        ///   </listheader>
        ///   <item>
        ///     <term>1</term><description>List</description>
        ///   </item>
        ///   <item>
        ///     <term>2</term><description>Site Link Content Type</description>
        ///   </item>
        ///   <item>
        ///     <term>3</term><description>Destination Links Content Type</description>
        ///   </item>
        ///   <item>
        ///     <term>4</term><description>BRIREREL_LinkObjId Site Column</description>
        ///   </item>
        ///   <item>
        ///     <term>5</term><description>BRIREREL_LinkImage Site Column</description>
        ///   </item>
        ///   <item>
        ///     <term>6</term><description>BRIREREL_ListBaseType Site Column</description>
        ///   </item>
        ///   <item>
        ///     <term>7</term><description>BRIREREL_ListTemplate Site Column</description>
        ///   </item>
        /// </list>
        /// </summary>
        /// <param name="context">Object model contextual information.</param>
        /// <single-thread-webelevated>This method must be used only in a single thread, HTTP request context with elevated web application settings.</single-thread-webelevated>
        [SuppressMessage("SPCAF.Rules.BestPracticesGroup", "SPC055201:ConsiderBestMatchForContentTypesRetrieval", Justification = "By design - need to find one specific Content Type only.")]
        private void DeleteLinksList(BRIRERELContext context)
        {
            // associate item content type to the links list
            SPContentType itemContentType = context.Web.AvailableContentTypes[SPBuiltInContentTypeId.Item];
            // The Item content type is added first so that the list is never left without a
            // content type once both link types are removed below.
            context.List.ContentTypes.Add(itemContentType);

            // clean up previous list content types
            SPContentTypeId contentTypeId = context.List.ContentTypes.BestMatch(SiteLinkContentTypeId);
            if (contentTypeId != SPContentTypeId.Empty)
            {
                context.List.ContentTypes.Delete(contentTypeId);
            }

            contentTypeId = context.List.ContentTypes.BestMatch(TargetLinkContentTypeId);
            if (contentTypeId != SPContentTypeId.Empty)
            {
                context.List.ContentTypes.Delete(contentTypeId);
            }

            // delete the list
            context.List.Delete();

            // Web content types are deleted only after the list, because they cannot be removed
            // while a list still uses them.
            this.DeleteWebContentType(context.Web, SiteLinkContentTypeId);
            this.DeleteWebContentType(context.Web, TargetLinkContentTypeId);

            // Site columns go last, after the content types that reference them are gone.
            this.DeleteWebColumn(context.Web, "BRIREREL_LinkObjId");
            this.DeleteWebColumn(context.Web, "BRIREREL_LinkImage");
            this.DeleteWebColumn(context.Web, "BRIREREL_ListBaseType");
            this.DeleteWebColumn(context.Web, "BRIREREL_ListTemplate");
        }
    }
}
