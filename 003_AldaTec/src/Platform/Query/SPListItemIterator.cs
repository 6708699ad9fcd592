namespace AldaTec.Platform.Query
{
    using System;
    using System.Diagnostics.CodeAnalysis;

    using Microsoft.SharePoint;

    using AldaTec.Diagnostics;
    using AldaTec.Platform.Extensions;
    using AldaTec.Query;

    /// <summary>
    ///     Provides functions to enumerate list items in a manner that avoids throttling and performance
    ///     problems.
    /// </summary>
    public class SPListItemIterator
    {
        /// <summary>
        ///     The logger.
        /// </summary>
        private readonly ILog logger = LogManager.GetLogger();

        /// <summary>
        ///     The list to enumerate.
        /// </summary>
        private readonly SPList list;

        /// <summary>
        ///     Indicates if the number of lookup fields in the list exceeds the allowed
        ///     threshold before query triggers a throttling exception.
        /// </summary>
        private readonly bool queryViewOnly;

        #region Constructors and Destructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="SPListItemIterator" /> class.
        /// </summary>
        /// <param name="list">
        ///     The list to iterator.
        /// </param>
        /// <exception cref="ArgumentNullException">
        ///     Thrown when the list is <c>null</c>.
        /// </exception>
        public SPListItemIterator(SPList list)
        {
            // A null list is rejected here so later members never need to check it.
            if (list == null)
            {
                throw new ArgumentNullException("list");
            }

            this.list = list;
            // When the list has more lookup fields than the web application allows in one query,
            // queries fetch only the ID and each item is reloaded separately.
            this.queryViewOnly = list.GetNumberOfLookupFields() > list.ParentWeb.Site.WebApplication.MaxQueryLookupFields;
        }

        #endregion

        #region Delegates

        /// <summary>
        ///     Delegate used to process a single item.
        /// </summary>
        /// <param name="item">
        ///     The item being processed
        /// </param>
        /// <returns>
        ///     Return <c>true</c> if enumeration should continue, <c>false</c> if not
        /// </returns>
        public delegate bool ItemProcessor(SPListItem item);

        #endregion

        #region Public Methods and Operators

        /// <summary>
        ///     Enumerates all non-folders in the specified list folder.
        /// </summary>
        /// <param name="folder">
        ///     The folder to enumerate. Specify <c>null</c> to enumerate items (files) in the root folder.
        /// </param>
        /// <param name="itemProcessor">
        ///     The item processor that is called for each item (file).
        /// </param>
        public void EnumerateItems(SPFolder folder, ItemProcessor itemProcessor)
        {
            // Passing null as the expression makes the paged query fall back to matching
            // non-folders only.
            this.EnumerateItems(folder, null, itemProcessor);
        }

        /// <summary>
        ///     Enumerates all items in the specified list folder matching the criteria specified by the 
        ///     <paramref name="queryExpression" />
        /// </summary>
        /// <remarks>
        ///     The query expression must only identify non-folders using the following syntax:
        ///     <br />
        ///     <c>&lt;Where&gt;&lt;Eq&gt;&lt;FieldRef Name='FSObjType'/&gt;&lt;Value Type='Integer'&gt;0&lt;/Value&gt;&lt;/Eq&gt;&lt;/Where&gt;</c>
        /// </remarks>
        /// <param name="folder">
        ///     The folder to enumerate. Specify <c>null</c> to enumerate items in the root folder.
        /// </param>
        /// <param name="queryExpression">
        ///     A valid CAML or SPPQL expression identifying only documents (non-folders). Specify <c>null</c> or an empty 
        ///     <see cref="string" /> to match all non-folder items in the list. Parameter specified as
        ///     plain (non-URL encoded text).
        /// </param>
        /// <param name="itemProcessor">
        ///     The item processor that is called for each item that matches the specified query.
        /// </param>
        public void EnumerateItems(SPFolder folder, string queryExpression, ItemProcessor itemProcessor)
        {
            // Paged querying is tried first; the direct folder walk is used only when the paged
            // query was throttled.
            if (!this.EnumerateItemsWithPaging(folder, queryExpression, itemProcessor))
            {
                // The fallback cannot apply the query expression, so a throttled filtered
                // enumeration fails instead of returning every file in the folder.
                if (!string.IsNullOrEmpty(queryExpression))
                {
                    throw new BRIRERELListQueryException("The filtered query of the folder was throttled");
                }

                this.EnumerateLeafItems(folder, itemProcessor);
            }
        }

        /// <summary>
        ///     Enumerates all sub-folders in the specified folder
        /// </summary>
        /// <param name="folder">
        ///     The folder to enumerate
        /// </param>
        /// <param name="itemProcessor">
        ///     The item processor that is called for each folder
        /// </param>
        public void EnumerateFolders(SPFolder folder, ItemProcessor itemProcessor)
        {
            // FSObjType 1 selects folders, the counterpart of the 0 used for files.
            if (!this.EnumerateItemsWithPaging(
                folder, "<Where><Eq><FieldRef Name='FSObjType'/><Value Type='Integer'>1</Value></Eq></Where>", itemProcessor))
            {
                // If the paged folder query is throttled, sub-folders are read directly from the
                // folder instead.
                this.EnumerateFoldersInternal(folder, itemProcessor);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        ///     Enumerates items in the specified folder. The enumeration avoids throttling problems.
        /// </summary>
        /// <param name="folder">
        ///     The folder to enumerate
        /// </param>
        /// <param name="queryExpression">
        ///     The query expression
        /// </param>
        /// <param name="itemProcessor">
        ///     The item processor that is called for each item in the specified folder
        /// </param>
        /// <returns>
        ///     Returns <c>true</c> when enumeration was successful. Returns false <c>false</c>
        ///     when the query failed because of throttling. 
        /// </returns>
        private bool EnumerateItemsWithPaging(SPFolder folder, string queryExpression, ItemProcessor itemProcessor)
        {
            try
            {
                // If no filter, default to non-folders
                if (string.IsNullOrEmpty(queryExpression))
                {
                    // Default filter: FSObjType 0 matches only files and other non-folder items.
                    queryExpression = @"<Where><Eq><FieldRef Name='FSObjType'/><Value Type='Integer'>0</Value></Eq></Where>";
                }

                SPQuery query = this.CreateSPQuery(folder, queryExpression);
                this.PerformItemQuery(query, itemProcessor);

                // Success only after every page has been processed or the processor stopped the
                // enumeration.
                return true;
            }
            catch (SPQueryThrottledException e)
            {
                // Ignore - we'll try to avoid ths below...
                this.logger.Info(e.Message);
            }
            
            // False tells the caller to use the non-query fallback; items already passed to the
            // processor before throttling may be seen again by that fallback.
            return false;
        }

        /// <summary>
        ///     Enumerates individual items (leaf items without child items) of the specified folder by 
        ///     accessing SPList.Items directly.
        /// </summary>
        /// <remarks>
        ///     This method will fail silently if the list is not a document library. That is, this method
        ///     will process items (files) without additional checking of <paramref name="folder"/>.ContentTypeOrder
        ///     if the list is a document library. 
        /// </remarks>
        /// <param name="folder">
        ///     The folder
        /// </param>
        /// <param name="itemProcessor">
        ///     The item processor.
        /// </param>
        /// <returns>
        ///     Returns <c>true</c> when enumeration was successful. Returns false <c>false</c>
        ///     when the query failed because of throttling.
        /// </returns>
        private bool EnumerateLeafItems(SPFolder folder, ItemProcessor itemProcessor)
        {
            try
            {
                // For lists other than document libraries, nothing is enumerated, yet the method
                // still reports success.
                if (this.list.BaseType == SPBaseType.DocumentLibrary)
                {
                    // A null folder stands for the root folder, as the public overloads document.
                    foreach (SPFile file in (folder ?? this.list.RootFolder).Files)
                    {
                        // Each file is resolved back to its list item by unique id, so the
                        // processor always receives an SPListItem.
                        SPListItem item = this.list.GetItemByUniqueId(file.UniqueId);
                        if (!itemProcessor(item))
                        {
                            break;
                        }
                    }
                }

                return true;
            }
            catch (SPQueryThrottledException e)
            {
                this.logger.Info(e.Message);
            }

            return false;
        }

        /// <summary>
        ///     Enumerates folders (branch items with children) of the specified folder by 
        ///     accessing SPList.Items directly.
        /// </summary>
        /// <param name="folder">
        ///     The folder
        /// </param>
        /// <param name="itemProcessor">
        ///     The item processor.
        /// </param>
        /// <returns>
        ///     Returns <c>true</c> when enumeration was successful. Returns false <c>false</c>
        ///     when the query failed because of throttling.
        /// </returns>
        private bool EnumerateFoldersInternal(SPFolder folder, ItemProcessor itemProcessor)
        {
            try
            {
                // Same per-item lookup as for files, one server round trip per sub-folder.
                foreach (SPFolder childFolder in folder.SubFolders)
                {
                    SPListItem item = this.list.GetItemByUniqueId(childFolder.UniqueId);
                    if (!itemProcessor(item))
                    {
                        break;
                    }
                }

                return true;
            }
            catch (SPQueryThrottledException e)
            {
                this.logger.Info(e.Message);
            }

            return false;
        }

        /// <summary>
        ///     Executes the specified query to retrieve items and apply the specified item processor
        ///     on each item.
        /// </summary>
        /// <remarks>
        ///     Note that the <paramref name="query" /> is implicitly changed by the call to process one page
        ///     of items retrieved from the list
        /// </remarks>
        /// <param name="query">
        ///     The query.
        /// </param>
        /// <param name="itemProcessor">
        ///     The item processor.
        /// </param>
        [SuppressMessage(
            "SPCAF.Rules.PerformanceGroup", 
            "SPC220203:DoNotRetrieveListItemsInLoop", 
            Justification = "By design - first paging support on RowLimit; secondly items are only retrieved inside the loop if the list has more lookup fields than the List View Lookup Threshold. Items returned by the SPQuery would otherwise fail with a threshold error.")]
        private void PerformItemQuery(SPQuery query, ItemProcessor itemProcessor)
        {
            // One pass per page; the query object is mutated between passes to continue from the
            // last position.
            do
            {
                this.logger.Debug("Querying items in '{0}' with '{1}'", (query.Folder ?? this.list.RootFolder).ServerRelativeUrl, query.Query);

                SPListItemCollection items = this.list.GetItems(query);

                this.logger.Debug("Found {0} item(s)", items.Count);

                bool proceed = true;
                foreach (SPListItem contentItem in items)
                {
                    // With ViewFieldsOnly the page holds only the ID, so the full item is loaded
                    // one at a time to stay below the lookup field threshold.
                    SPListItem item = query.ViewFieldsOnly ? this.list.GetItemById(contentItem.ID) : contentItem;

                    if (!itemProcessor(item))
                    {
                        proceed = false;
                        break;
                    }
                }

                // A page shorter than RowLimit is the last page; for example, with RowLimit 500, a
                // page of 137 ends the loop. So does a full page with no next position.
                if (!proceed || items.Count < query.RowLimit || items.ListItemCollectionPosition == null)
                {
                    break;
                }

                // Continue from where this page ended; without this, the same first page would be
                // fetched forever.
                query.ListItemCollectionPosition = items.ListItemCollectionPosition;
            } 
            while (true);
        }

        /// <summary>
        ///     Creates the SP query.
        /// </summary>
        /// <param name="folder">
        ///     The folder to query.
        /// </param>
        /// <param name="queryExpression">
        ///     The query expression.
        /// </param>
        /// <returns>
        ///     The Newly create <see cref="SPQuery" />
        /// </returns>
        /// <exception cref="AldaTec.Platform.Query.BRIRERELListQueryException">
        /// Thrown if the underlying expression refers to a field that does not exist in the list
        /// or contains a composite expression with more than two expressions
        /// </exception>
        private SPQuery CreateSPQuery(SPFolder folder, string queryExpression)
        {
            // 500 rows per page keeps each request under the list view threshold, and Override
            // asks the server to relax throttling where it permits.
            var query = new SPQuery { Folder = folder, RowLimit = 500u, QueryThrottleMode = SPQueryThrottleOption.Override };

            if (!string.IsNullOrEmpty(queryExpression))
            {
                // A leading '<' marks raw CAML; anything else is parsed as SPPQL and translated to
                // CAML.
                if (queryExpression.StartsWith("<"))
                {
                    query.Query = queryExpression;
                }
                else
                {
                    // Translation throws BRIRERELListQueryException for unknown fields or for
                    // composites with more than two children.
                    var brirerelQuery = new BRIRERELListQuery(this.list) { WhereExpression = QueryExpression.Parse(queryExpression) };
                    query.Query = brirerelQuery.CreateSPQuery().Query;
                }
            }

            if (this.queryViewOnly)
            {
                // Only ID is requested, so the query itself carries no lookup columns.
                query.ViewFields = @"<FieldRef Name='ID'/>";
                query.ViewFieldsOnly = true;
            }
            
            return query;
        }

        #endregion
    }
}
