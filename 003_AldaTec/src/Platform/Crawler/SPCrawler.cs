namespace AldaTec.Platform.Crawler
{
	using System;
	using System.Collections.Generic;
	using System.Text;
	using Microsoft.SharePoint;
	using Microsoft.SharePoint.Administration;
    using AldaTec.Diagnostics;

	public sealed partial class SPCrawler
	{
		/// <summary>
		/// Decides what CrawlWebApplication does below a web application: CrawlHierarchy walks
		/// every site collection, and CrawlChanges visits only what the change log reports. With
		/// Undefined, the web application events are raised and counted but no site collection
		/// beneath it is visited.
		/// </summary>
		public enum CrawlMode { Undefined, CrawlHierarchy, CrawlChanges }

		/// <summary>
		/// Specifies which objects to crawl.
		/// </summary>
		public enum Scope
		{
			/// <summary>
			/// No scope is specified.
			/// </summary>
			Undefined,

			/// <summary>
			/// The farm has been specified.
			/// </summary>
			Farm,

			/// <summary>
			/// The Administration web applications have been specified.
			/// </summary>
			AdminWebApplications,

			/// <summary>
			/// The Content web applications have been specified.
			/// </summary>
			ContentWebApplications,

			/// <summary>
			/// A web application has been specified.
			/// </summary>
			WebApplication,

			/// <summary>
			/// A site collection has been specified.
			/// </summary>
			SiteCollection,

			/// <summary>
			/// The top-level site has been specified.
			/// </summary>
			RootSite,

			/// <summary>
			/// A site has been specified.
			/// </summary>
			Site,

			/// <summary>
			/// A list or library has been specified.
			/// </summary>
			List,

			/// <summary>
			/// A folder has been specified.
			/// </summary>
			Folder,

			/// <summary>
			/// An item has been specified.
			/// </summary>
			ListItem
		}

        /// <summary>
        /// Hierarchy is the default, so a crawler that only has its depth and start addresses set
        /// walks the tree rather than the change log.
        /// </summary>
        private SPCrawler.CrawlMode _crawlMode = SPCrawler.CrawlMode.CrawlHierarchy;
        /// <summary>
        /// The crawl compares depths with &lt; and &gt;, so the declaration order of Scope matters:
        /// Farm &lt; AdminWebApplications &lt; ContentWebApplications &lt; WebApplication &lt;
        /// SiteCollection &lt; RootSite &lt; Site &lt; List &lt; Folder &lt; ListItem. It defaults
        /// to Undefined, which is lower than all of them, so nothing below the farm is visited
        /// until a depth is set.
        /// </summary>
        private SPCrawler.Scope _crawlDepth;
        /// <summary>
        /// Processed in insertion order by Crawl, one full crawl per entry.
        /// </summary>
        private readonly SPCrawler.StartAddressCollection _startAddresses;
        /// <summary>
        /// Holds two kinds of integers. Values 0 to 5 are cast to SPBaseType to choose which lists
        /// GetListsOfType returns, and values of 100 or more are matched against each list's
        /// BaseTemplate to exclude lists.
        /// </summary>
        private readonly SPCrawler.ListTypeCollection _listTypes;
        /// <summary>
        /// Either "CST:" followed by a tick count, or the '#'-joined token string that an earlier
        /// run put into LastChangeToken. Null starts each content database at its current change
        /// token.
        /// </summary>
        private SPCrawlerChangeToken _changeStartToken;
        /// <summary>
        /// With the default of 1, the first counted error makes IsAbortable true, so the first
        /// failure aborts the crawl unless the caller raises this limit or sets it to zero.
        /// </summary>
        private int _haltOnError = 1;
        /// <summary>
        /// Checked when a site collection or site is opened; a missing feature causes that object
        /// to be skipped.
        /// </summary>
        private readonly SPCrawler.RequiredFeatureCollection _requiredFeatures;
        /// <summary>
        /// Shared mutable state: each Crawl method writes its level here before raising events, and
        /// handlers read it through SPCrawlerEventArgs. Run replaces it each time it is called.
        /// </summary>
        private SPCrawler.CrawlContext _context;
        /// <summary>
        /// Replaced by Run each time it is called; all counters and the abort flag accumulate on it
        /// during a single run.
        /// </summary>
        private SPCrawler.Result _result;
        /// <summary>
        /// Stays null in hierarchy mode, so Run adds a LastChangeToken only after a changes-mode
        /// crawl. Keys are content database Ids.
        /// </summary>
        private SPCrawler.ChangeTokenCollection _tokens;
        /// <summary>
        /// Set only when the start token has the "CST:" form. It is used to build a starting token
        /// for any content database that has no stored token yet.
        /// </summary>
        private DateTime? _sinceDateTime;
        /// <summary>
        /// Backing fields for the events declared below. A null field means no subscriber, and
        /// every raise site checks for null before invoking.
        /// </summary>
        private SPCrawlerEventHandler _beforeFarm;
        private SPCrawlerEventHandler _afterFarm;
        private SPCrawlerEventHandler _beforeWebApplication;
        private SPCrawlerEventHandler _afterWebApplication;
        private SPCrawlerEventHandler _beforeSiteCollection;
        private SPCrawlerEventHandler _afterSiteCollection;
        private SPCrawlerEventHandler _beforeSite;
        private SPCrawlerEventHandler _afterSite;
        private SPCrawlerEventHandler _beforeLists;
        private SPCrawlerEventHandler _afterLists;
        private SPCrawlerEventHandler _beforeList;
        private SPCrawlerEventHandler _afterList;
        private SPCrawlerEventHandler _beforeFolder;
        private SPCrawlerEventHandler _afterFolder;
        private SPCrawlerEventHandler _beforeItem;
        private SPCrawlerEventHandler _afterItem;
        private SPCrawlerEventHandler _error;
        private SPCrawlerEventHandler _warning;
        private SPCrawlerEventHandler _info;
        /// <summary>
        /// A single logger shared by all crawler instances; it records debug traces of each
        /// method's BEGIN and END as well as every reported error.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger("SPCrawler");

        /// <summary>
        /// The three configuration collections are created once here and exposed only through
        /// interfaces. Their contents therefore persist across successive calls to Run.
        /// </summary>
        public SPCrawler()
        {
            this._startAddresses = new SPCrawler.StartAddressCollection();
            this._requiredFeatures = new SPCrawler.RequiredFeatureCollection();
            this._listTypes = new SPCrawler.ListTypeCollection();
        }

		public event SPCrawlerEventHandler BeforeFarm
		{
            // Lock-free subscribe: read the current delegate, combine the new handler into it, and
            // store the result with CompareExchange only if the field still holds the delegate
            // that was read. If another thread changed it in the meantime, the loop retries using
            // that thread's value, so no concurrent subscription is lost.
            add { SPCrawlerEventHandler original; SPCrawlerEventHandler current = this._beforeFarm; do { original = current; SPCrawlerEventHandler combined = (SPCrawlerEventHandler)System.Delegate.Combine(original, value); current = System.Threading.Interlocked.CompareExchange<SPCrawlerEventHandler>(ref this._beforeFarm, combined, original); } while (!object.ReferenceEquals(current, original)); }
            // Same compare-and-swap loop, using Delegate.Remove. Removing a handler that was never
            // added leaves the invocation list unchanged.
            remove { SPCrawlerEventHandler original; SPCrawlerEventHandler current = this._beforeFarm; do { original = current; SPCrawlerEventHandler combined = (SPCrawlerEventHandler)System.Delegate.Remove(original, value); current = System.Threading.Interlocked.CompareExchange<SPCrawlerEventHandler>(ref this._beforeFarm, combined, original); } while (!object.ReferenceEquals(current, original)); }
		}

		/// <summary>
		/// This event and all the events below use the same compare-and-swap accessors as
		/// BeforeFarm, each working on its own backing field.
		/// </summary>
		public event SPCrawlerEventHandler AfterFarm
		{
            add { SPCrawlerEventHandler original; SPCrawlerEventHandler current = this._afterFarm; do { original = current; SPCrawlerEventHandler combined = (SPCrawlerEventHandler)System.Delegate.Combine(original, value); current = System.Threading.Interlocked.CompareExchange<SPCrawlerEventHandler>(ref this._afterFarm, combined, original); } while (!object.ReferenceEquals(current, original)); }
            remove { SPCrawlerEventHandler original; SPCrawlerEventHandler current = this._afterFarm; do { original = current; SPCrawlerEventHandler combined = (SPCrawlerEventHandler)System.Delegate.Remove(original, value); current = System.Threading.Interlocked.CompareExchange<SPCrawlerEventHandler>(ref this._afterFarm, combined, original); } while (!object.ReferenceEquals(current, original)); }
		}

		public event SPCrawlerEventHandler BeforeWebApplication
		{
            add { SPCrawlerEventHandler original; SPCrawlerEventHandler current = this._beforeWebApplication; do { original = current; SPCrawlerEventHandler combined = (SPCrawlerEventHandler)System.Delegate.Combine(original, value); current = System.Threading.Interlocked.CompareExchange<SPCrawlerEventHandler>(ref this._beforeWebApplication, combined, original); } while (!object.ReferenceEquals(current, original)); }
            remove { SPCrawlerEventHandler original; SPCrawlerEventHandler current = this._beforeWebApplication; do { original = current; SPCrawlerEventHandler combined = (SPCrawlerEventHandler)System.Delegate.Remove(original, value); current = System.Threading.Interlocked.CompareExchange<SPCrawlerEventHandler>(ref this._beforeWebApplication, combined, original); } while (!object.ReferenceEquals(current, original)); }
		}

		public event SPCrawlerEventHandler AfterWebApplication
		{
            add { SPCrawlerEventHandler original; SPCrawlerEventHandler current = this._afterWebApplication; do { original = current; SPCrawlerEventHandler combined = (SPCrawlerEventHandler)System.Delegate.Combine(original, value); current = System.Threading.Interlocked.CompareExchange<SPCrawlerEventHandler>(ref this._afterWebApplication, combined, original); } while (!object.ReferenceEquals(current, original)); }
            remove { SPCrawlerEventHandler original; SPCrawlerEventHandler current = this._afterWebApplication; do { original = current; SPCrawlerEventHandler combined = (SPCrawlerEventHandler)System.Delegate.Remove(original, value); current = System.Threading.Interlocked.CompareExchange<SPCrawlerEventHandler>(ref this._afterWebApplication, combined, original); } while (!object.ReferenceEquals(current, original)); }
		}

		public event SPCrawlerEventHandler BeforeSiteCollection
		{
            add { SPCrawlerEventHandler original; SPCrawlerEventHandler current = this._beforeSiteCollection; do { original = current; SPCrawlerEventHandler combined = (SPCrawlerEventHandler)System.Delegate.Combine(original, value); current = System.Threading.Interlocked.CompareExchange<SPCrawlerEventHandler>(ref this._beforeSiteCollection, combined, original); } while (!object.ReferenceEquals(current, original)); }
            remove { SPCrawlerEventHandler original; SPCrawlerEventHandler current = this._beforeSiteCollection; do { original = current; SPCrawlerEventHandler combined = (SPCrawlerEventHandler)System.Delegate.Remove(original, value); current = System.Threading.Interlocked.CompareExchange<SPCrawlerEventHandler>(ref this._beforeSiteCollection, combined, original); } while (!object.ReferenceEquals(current, original)); }
		}

		public event SPCrawlerEventHandler AfterSiteCollection
		{
            add { SPCrawlerEventHandler original; SPCrawlerEventHandler current = this._afterSiteCollection; do { original = current; SPCrawlerEventHandler combined = (SPCrawlerEventHandler)System.Delegate.Combine(original, value); current = System.Threading.Interlocked.CompareExchange<SPCrawlerEventHandler>(ref this._afterSiteCollection, combined, original); } while (!object.ReferenceEquals(current, original)); }
            remove { SPCrawlerEventHandler original; SPCrawlerEventHandler current = this._afterSiteCollection; do { original = current; SPCrawlerEventHandler combined = (SPCrawlerEventHandler)System.Delegate.Remove(original, value); current = System.Threading.Interlocked.CompareExchange<SPCrawlerEventHandler>(ref this._afterSiteCollection, combined, original); } while (!object.ReferenceEquals(current, original)); }
		}

		public event SPCrawlerEventHandler BeforeSite
		{
            add { SPCrawlerEventHandler original; SPCrawlerEventHandler current = this._beforeSite; do { original = current; SPCrawlerEventHandler combined = (SPCrawlerEventHandler)System.Delegate.Combine(original, value); current = System.Threading.Interlocked.CompareExchange<SPCrawlerEventHandler>(ref this._beforeSite, combined, original); } while (!object.ReferenceEquals(current, original)); }
            remove { SPCrawlerEventHandler original; SPCrawlerEventHandler current = this._beforeSite; do { original = current; SPCrawlerEventHandler combined = (SPCrawlerEventHandler)System.Delegate.Remove(original, value); current = System.Threading.Interlocked.CompareExchange<SPCrawlerEventHandler>(ref this._beforeSite, combined, original); } while (!object.ReferenceEquals(current, original)); }
		}

		public event SPCrawlerEventHandler AfterSite
		{
            add { SPCrawlerEventHandler original; SPCrawlerEventHandler current = this._afterSite; do { original = current; SPCrawlerEventHandler combined = (SPCrawlerEventHandler)System.Delegate.Combine(original, value); current = System.Threading.Interlocked.CompareExchange<SPCrawlerEventHandler>(ref this._afterSite, combined, original); } while (!object.ReferenceEquals(current, original)); }
            remove { SPCrawlerEventHandler original; SPCrawlerEventHandler current = this._afterSite; do { original = current; SPCrawlerEventHandler combined = (SPCrawlerEventHandler)System.Delegate.Remove(original, value); current = System.Threading.Interlocked.CompareExchange<SPCrawlerEventHandler>(ref this._afterSite, combined, original); } while (!object.ReferenceEquals(current, original)); }
		}

		public event SPCrawlerEventHandler BeforeLists
		{
            add { SPCrawlerEventHandler original; SPCrawlerEventHandler current = this._beforeLists; do { original = current; SPCrawlerEventHandler combined = (SPCrawlerEventHandler)System.Delegate.Combine(original, value); current = System.Threading.Interlocked.CompareExchange<SPCrawlerEventHandler>(ref this._beforeLists, combined, original); } while (!object.ReferenceEquals(current, original)); }
            remove { SPCrawlerEventHandler original; SPCrawlerEventHandler current = this._beforeLists; do { original = current; SPCrawlerEventHandler combined = (SPCrawlerEventHandler)System.Delegate.Remove(original, value); current = System.Threading.Interlocked.CompareExchange<SPCrawlerEventHandler>(ref this._beforeLists, combined, original); } while (!object.ReferenceEquals(current, original)); }
		}

		public event SPCrawlerEventHandler AfterLists
		{
            add { SPCrawlerEventHandler original; SPCrawlerEventHandler current = this._afterLists; do { original = current; SPCrawlerEventHandler combined = (SPCrawlerEventHandler)System.Delegate.Combine(original, value); current = System.Threading.Interlocked.CompareExchange<SPCrawlerEventHandler>(ref this._afterLists, combined, original); } while (!object.ReferenceEquals(current, original)); }
            remove { SPCrawlerEventHandler original; SPCrawlerEventHandler current = this._afterLists; do { original = current; SPCrawlerEventHandler combined = (SPCrawlerEventHandler)System.Delegate.Remove(original, value); current = System.Threading.Interlocked.CompareExchange<SPCrawlerEventHandler>(ref this._afterLists, combined, original); } while (!object.ReferenceEquals(current, original)); }
		}

		public event SPCrawlerEventHandler BeforeList
		{
            add { SPCrawlerEventHandler original; SPCrawlerEventHandler current = this._beforeList; do { original = current; SPCrawlerEventHandler combined = (SPCrawlerEventHandler)System.Delegate.Combine(original, value); current = System.Threading.Interlocked.CompareExchange<SPCrawlerEventHandler>(ref this._beforeList, combined, original); } while (!object.ReferenceEquals(current, original)); }
            remove { SPCrawlerEventHandler original; SPCrawlerEventHandler current = this._beforeList; do { original = current; SPCrawlerEventHandler combined = (SPCrawlerEventHandler)System.Delegate.Remove(original, value); current = System.Threading.Interlocked.CompareExchange<SPCrawlerEventHandler>(ref this._beforeList, combined, original); } while (!object.ReferenceEquals(current, original)); }
		}

		public event SPCrawlerEventHandler AfterList
		{
            add { SPCrawlerEventHandler original; SPCrawlerEventHandler current = this._afterList; do { original = current; SPCrawlerEventHandler combined = (SPCrawlerEventHandler)System.Delegate.Combine(original, value); current = System.Threading.Interlocked.CompareExchange<SPCrawlerEventHandler>(ref this._afterList, combined, original); } while (!object.ReferenceEquals(current, original)); }
            remove { SPCrawlerEventHandler original; SPCrawlerEventHandler current = this._afterList; do { original = current; SPCrawlerEventHandler combined = (SPCrawlerEventHandler)System.Delegate.Remove(original, value); current = System.Threading.Interlocked.CompareExchange<SPCrawlerEventHandler>(ref this._afterList, combined, original); } while (!object.ReferenceEquals(current, original)); }
		}

		public event SPCrawlerEventHandler BeforeFolder
		{
            add { SPCrawlerEventHandler original; SPCrawlerEventHandler current = this._beforeFolder; do { original = current; SPCrawlerEventHandler combined = (SPCrawlerEventHandler)System.Delegate.Combine(original, value); current = System.Threading.Interlocked.CompareExchange<SPCrawlerEventHandler>(ref this._beforeFolder, combined, original); } while (!object.ReferenceEquals(current, original)); }
            remove { SPCrawlerEventHandler original; SPCrawlerEventHandler current = this._beforeFolder; do { original = current; SPCrawlerEventHandler combined = (SPCrawlerEventHandler)System.Delegate.Remove(original, value); current = System.Threading.Interlocked.CompareExchange<SPCrawlerEventHandler>(ref this._beforeFolder, combined, original); } while (!object.ReferenceEquals(current, original)); }
		}

		public event SPCrawlerEventHandler AfterFolder
		{
            add { SPCrawlerEventHandler original; SPCrawlerEventHandler current = this._afterFolder; do { original = current; SPCrawlerEventHandler combined = (SPCrawlerEventHandler)System.Delegate.Combine(original, value); current = System.Threading.Interlocked.CompareExchange<SPCrawlerEventHandler>(ref this._afterFolder, combined, original); } while (!object.ReferenceEquals(current, original)); }
            remove { SPCrawlerEventHandler original; SPCrawlerEventHandler current = this._afterFolder; do { original = current; SPCrawlerEventHandler combined = (SPCrawlerEventHandler)System.Delegate.Remove(original, value); current = System.Threading.Interlocked.CompareExchange<SPCrawlerEventHandler>(ref this._afterFolder, combined, original); } while (!object.ReferenceEquals(current, original)); }
		}

		public event SPCrawlerEventHandler BeforeItem
		{
            add { SPCrawlerEventHandler original; SPCrawlerEventHandler current = this._beforeItem; do { original = current; SPCrawlerEventHandler combined = (SPCrawlerEventHandler)System.Delegate.Combine(original, value); current = System.Threading.Interlocked.CompareExchange<SPCrawlerEventHandler>(ref this._beforeItem, combined, original); } while (!object.ReferenceEquals(current, original)); }
            remove { SPCrawlerEventHandler original; SPCrawlerEventHandler current = this._beforeItem; do { original = current; SPCrawlerEventHandler combined = (SPCrawlerEventHandler)System.Delegate.Remove(original, value); current = System.Threading.Interlocked.CompareExchange<SPCrawlerEventHandler>(ref this._beforeItem, combined, original); } while (!object.ReferenceEquals(current, original)); }
		}

		public event SPCrawlerEventHandler AfterItem
		{
            add { SPCrawlerEventHandler original; SPCrawlerEventHandler current = this._afterItem; do { original = current; SPCrawlerEventHandler combined = (SPCrawlerEventHandler)System.Delegate.Combine(original, value); current = System.Threading.Interlocked.CompareExchange<SPCrawlerEventHandler>(ref this._afterItem, combined, original); } while (!object.ReferenceEquals(current, original)); }
            remove { SPCrawlerEventHandler original; SPCrawlerEventHandler current = this._afterItem; do { original = current; SPCrawlerEventHandler combined = (SPCrawlerEventHandler)System.Delegate.Remove(original, value); current = System.Threading.Interlocked.CompareExchange<SPCrawlerEventHandler>(ref this._afterItem, combined, original); } while (!object.ReferenceEquals(current, original)); }
		}

		/// <summary>
		/// Raised by CrawlerError with the exception and a message, after ErrorCount has been
		/// incremented. It is not raised for failures inside Before or After handlers; those are
		/// logged and rethrown instead.
		/// </summary>
		public event SPCrawlerEventHandler Error
		{
            add { SPCrawlerEventHandler original; SPCrawlerEventHandler current = this._error; do { original = current; SPCrawlerEventHandler combined = (SPCrawlerEventHandler)System.Delegate.Combine(original, value); current = System.Threading.Interlocked.CompareExchange<SPCrawlerEventHandler>(ref this._error, combined, original); } while (!object.ReferenceEquals(current, original)); }
            remove { SPCrawlerEventHandler original; SPCrawlerEventHandler current = this._error; do { original = current; SPCrawlerEventHandler combined = (SPCrawlerEventHandler)System.Delegate.Remove(original, value); current = System.Threading.Interlocked.CompareExchange<SPCrawlerEventHandler>(ref this._error, combined, original); } while (!object.ReferenceEquals(current, original)); }
		}

		/// <summary>
		/// Raised by ReportWarning, which the crawl calls when a web application's status is not
		/// Online.
		/// </summary>
		public event SPCrawlerEventHandler Warning
		{
            add { SPCrawlerEventHandler original; SPCrawlerEventHandler current = this._warning; do { original = current; SPCrawlerEventHandler combined = (SPCrawlerEventHandler)System.Delegate.Combine(original, value); current = System.Threading.Interlocked.CompareExchange<SPCrawlerEventHandler>(ref this._warning, combined, original); } while (!object.ReferenceEquals(current, original)); }
            remove { SPCrawlerEventHandler original; SPCrawlerEventHandler current = this._warning; do { original = current; SPCrawlerEventHandler combined = (SPCrawlerEventHandler)System.Delegate.Remove(original, value); current = System.Threading.Interlocked.CompareExchange<SPCrawlerEventHandler>(ref this._warning, combined, original); } while (!object.ReferenceEquals(current, original)); }
		}

		/// <summary>
		/// Raised by ReportInfo, which the crawl calls when a site collection or site is skipped
		/// because a required feature is missing.
		/// </summary>
		public event SPCrawlerEventHandler Info
		{
            add { SPCrawlerEventHandler original; SPCrawlerEventHandler current = this._info; do { original = current; SPCrawlerEventHandler combined = (SPCrawlerEventHandler)System.Delegate.Combine(original, value); current = System.Threading.Interlocked.CompareExchange<SPCrawlerEventHandler>(ref this._info, combined, original); } while (!object.ReferenceEquals(current, original)); }
            remove { SPCrawlerEventHandler original; SPCrawlerEventHandler current = this._info; do { original = current; SPCrawlerEventHandler combined = (SPCrawlerEventHandler)System.Delegate.Remove(original, value); current = System.Threading.Interlocked.CompareExchange<SPCrawlerEventHandler>(ref this._info, combined, original); } while (!object.ReferenceEquals(current, original)); }
		}

		/// <summary>
		/// Gets or sets which mode the crawler is to use.
		/// </summary>
		public SPCrawler.CrawlMode Mode
		{
            get { return this._crawlMode; }
            set { this._crawlMode = value; }
        }

		/// <summary>
		/// Gets or sets which scope is to be crawled.
		/// </summary>
		public SPCrawler.Scope CrawlDepth
		{
            get { return this._crawlDepth; }
            set { this._crawlDepth = value; }
        }

		/// <summary>
		/// Gets or sets the change token to begin crawling changes from.
		/// </summary>
		public SPCrawlerChangeToken ChangeStartToken
		{
            get { return this._changeStartToken; }
            set { this._changeStartToken = value; }
        }

		/// <summary>
		/// Gets or sets the number of tolerated errors before the crawler terminates with errors. Zero is for infinitely many tolerated errors.
		/// </summary>
		public int HaltOnError
		{
            // IsAbortable requires a value above zero, so negative values also allow any number of
            // errors. For example, with a value of 3 the crawl continues after the first two
            // counted errors and aborts on the third.
            get { return this._haltOnError; }
            set { this._haltOnError = value; }
        }

		/// <summary>
		/// Returns the live internal collection. Entries added through the interface have the same
		/// effect as those added through AddRequiredFeature.
		/// </summary>
		public SPCrawler.IRequiredFeatureCollection RequiredFeatures
		{
            get { return this._requiredFeatures; }
        }

		public SPCrawler.IStartAddressCollection StartAddresses
		{
            get { return this._startAddresses; }
        }

		public SPCrawler.IListTypeCollection ListTypes
		{
            get { return this._listTypes; }
        }

		/// <summary>
		/// The RequiredFeature constructor rejects every scope except Farm, WebApplication,
		/// SiteCollection and Site. During the crawl, SiteCollection entries are checked when a
		/// site collection is opened and Site entries when a site is opened.
		/// </summary>
		public void AddRequiredFeature(SPCrawler.Scope scope, Guid featureId)
		{
			this.RequiredFeatures.Add(new SPCrawler.RequiredFeature(scope, featureId));
		}

		/// <summary>
		/// Throws ArgumentException for ListItem. Crawl reads the URL only for the WebApplication
		/// type, where it is resolved through SPWebApplication.Lookup.
		/// </summary>
		public void AddStartAddress(SPCrawler.Scope type, string url)
		{
			this._startAddresses.Add(new SPCrawler.StartAddress(type, url));
		}

		/// <summary>
		/// Runs one complete crawl synchronously on the calling thread. Every event is raised on
		/// this thread before Run returns.
		/// </summary>
		public ISPCrawlerResult Run()
		{
			SPCrawler._log.Debug("Run(): BEGIN");

			// A new context and result are created for every call, so counters never carry over
			// from an earlier run, and handlers from the earlier run cannot see later state.
			this._context = new SPCrawler.CrawlContext();
			this._result = new SPCrawler.Result();
			try
			{
				Crawl();
			}
			catch (SPCrawlerException)
			{
				// An SPCrawlerException means either a handler failed or HaltOnError was reached.
				// Aborted is set on the current result, and the exception goes to the caller
				// instead of the result being returned.
				this._result.Aborted = true;
				throw;
			}

			// Only changes mode creates _tokens, so LastChangeToken stays null after a hierarchy
			// crawl. The string form joins one token per content database with '#', which is the
			// format the ChangeTokenCollection(string) constructor reads back on the next run.
			if (this._tokens != null)
			{
				this._result.LastChangeToken = new SPCrawlerChangeToken(this._tokens.ToString());
			}

			SPCrawler._log.Debug("Run(): END");
			return this._result;
		}

		/// <summary>
		/// Represents an address to start crawling at.
		/// </summary>
		public sealed class StartAddress
		{
			private readonly SPCrawler.Scope _type;
			private readonly string _url;

			/// <summary>
			/// Creates a new instance of the StartAddress class with the specified type and url.
			/// </summary>
			/// <param name="type">The type of this start address</param>
			/// <param name="url">The URL of this start address</param>
			public StartAddress(SPCrawler.Scope type, string url)
			{
				// Every other Scope value is accepted, Undefined included; Crawl ignores addresses
				// whose type it does not handle.
				if (type == SPCrawler.Scope.ListItem) throw new ArgumentException("Start address cannot be a list item.");
				this._type = type;
				this._url = url;
			}

			/// <summary>
			/// Gets the type of the start address, given as a Scope value.
			/// </summary>
			public SPCrawler.Scope Type
			{
                get { return this._type; }
            }

			/// <summary>
			/// Gets the URL of the start address.
			/// </summary>
			public string Url
			{
                get { return this._url; }
            }
		}

		/// <summary>
		/// Represents a required feature.
		/// </summary>
		public sealed class RequiredFeature
		{
			private readonly SPCrawler.Scope _scope;
			private Guid _featureId;

			/// <summary>
			/// Restricting the scope here means a bad combination fails when it is added, not later
			/// during the crawl.
			/// </summary>
			public RequiredFeature(SPCrawler.Scope scope, Guid featureId)
			{
				switch (scope)
				{
					case SPCrawler.Scope.Farm:
					case SPCrawler.Scope.WebApplication:
					case SPCrawler.Scope.SiteCollection:
					case SPCrawler.Scope.Site:
						break;
					default:
						throw new ArgumentException("Invalid feature scope");
				}

				this._scope = scope;
				this._featureId = featureId;
			}

			public SPCrawler.Scope Scope
			{
                get { return this._scope; }
            }

			public Guid FeatureId
			{
                get { return this._featureId; }
            }
		}

		/// <summary>
		/// Holds the object being visited at each level, so a handler for a list also sees the
		/// enclosing web, site collection and web application. Levels above the start address stay
		/// null; for example, Farm is set only when the crawl begins at the farm.
		/// </summary>
		private class CrawlContext : ISPCrawlerContext
		{
			private SPFarm _farm;
			
			private SPWebApplication _webApplication;
			
			private SPSite _site;
			
			private SPWeb _web;
			
			private SPList _list;
			
			/// <summary>
			/// During folder events this holds the folder's list item, and during item events the
			/// item itself. Outside those events it is null.
			/// </summary>
			private SPItem _item;
			
			internal CrawlContext()
			{
			}

			public SPFarm Farm
			{
				get { return this._farm; }
                internal set { this._farm = value; }
			}

			public SPWebApplication WebApplication
			{
				get { return this._webApplication; }
                internal set { this._webApplication = value; }
            }

			public SPSite Site
			{
				get { return this._site; }
                internal set { this._site = value; }
            }

			public SPWeb Web
			{
				get { return this._web; }
                internal set { this._web = value; }
            }

			public SPList List
			{
				get { return this._list; }
                internal set { this._list = value; }
            }

			public SPItem Item
			{
                get { return this._item; }
                internal set { this._item = value; }
            }
		}

		/// <summary>
		/// A counter bag that the crawl methods increment directly. Each counter counts an object
		/// only after its After event has completed, and objects skipped for missing features or
		/// for being offline are not counted.
		/// </summary>
		private class Result : ISPCrawlerResult
		{
			private bool _aborted;

			/// <summary>
			/// Counts errors passed to CrawlerError as well as failures inside event handlers, and
			/// is compared with HaltOnError by IsAbortable.
			/// </summary>
			private int _errorCount;

			private int _warningCount;

			private int _webApplicationCount;

			private int _siteCount;

			private int _webCount;

			private int _listCount;

			private int _itemCount;

			private TimeSpan _executionTime;

			/// <summary>
			/// Exposed to callers as the value to pass back as ChangeStartToken on the next
			/// changes-mode run.
			/// </summary>
			private SPCrawlerChangeToken _tokenLast;

			#region Properties

			internal Result()
			{
			}

			public bool Aborted
			{
				get { return this._aborted; }
                set { this._aborted = value; }
            }

			public int ErrorCount
			{
				get { return this._errorCount; }
                set { this._errorCount = value; }
            }

			public int WarningCount
			{
				get { return this._warningCount; }
                set { this._warningCount = value; }
            }

			public int WebApplicationCount
			{
				get { return this._webApplicationCount; }
                set { this._webApplicationCount = value; }
            }

			public int SiteCount
			{
				get { return this._siteCount; }
                set { this._siteCount = value; }
            }

			public int WebCount
			{
				get { return this._webCount; }
                set { this._webCount = value; }
            }

			public int ListCount
			{
				get { return this._listCount; }
                set { this._listCount = value; }
            }

			public int ItemCount
			{
				get { return this._itemCount; }
                set { this._itemCount = value; }
            }

			public TimeSpan ExecutionTime
			{
				get { return this._executionTime; }
                set { this._executionTime = value; }
            }

			public SPCrawlerChangeToken LastChangeToken
			{
				get { return this._tokenLast; }
                set { this._tokenLast = value; }
            }
			#endregion
		}

		/// <summary>
		/// Maps each content database Id to the most recent change token read from it. ToString and
		/// the string constructor convert between this map and the serialised '#'-separated form.
		/// </summary>
		private class ChangeTokenCollection
		{
			private readonly IDictionary<Guid, SPChangeToken> _columns;

			internal ChangeTokenCollection()
			{
				this._columns = new Dictionary<Guid, SPChangeToken>();
			}

			internal ChangeTokenCollection(string value)
			{
				_columns = new Dictionary<Guid, SPChangeToken>();
				// Splits on '#' and drops empty pieces, so an empty string yields an empty map.
				// For "X#Y", both X and Y are split on ';' and their third field is parsed as the
				// Guid key. Fewer than three fields, or a field that is not a Guid, throws; two
				// pieces with the same key make Dictionary.Add throw.
				string[] tokens1 = value.Split(new char[] { '#' }, StringSplitOptions.RemoveEmptyEntries);
				foreach (string tok in tokens1)
				{
					string[] tokens2 = tok.Split(';');
					Guid id = new Guid(tokens2[2]);
					_columns.Add(id, new SPChangeToken(tok));
				}
			}

			/// <summary>
			/// A missing key returns null rather than throwing.
			/// UpdateTokenCollectionForContentDatabase relies on this null to recognise a database
			/// that has no stored token.
			/// </summary>
			internal SPChangeToken this[Guid key]
			{
				get
				{
					if (_columns.ContainsKey(key))
						return _columns[key];

					return null;
				}
				// Inserts a new key or overwrites an existing one, so saving a database's token
				// again simply replaces the earlier value.
				set
				{
					if (_columns.ContainsKey(key))
						_columns[key] = value;
					else
						_columns.Add(key, value);
				}
			}

			/// <summary>
			/// Returns a string that represents the current object.
			/// </summary>
			/// <returns>
			/// A string that represents the current object.
			/// </returns>
			public override string ToString()
			{
				// The tokens are joined in dictionary enumeration order with '#' between them and
				// none at either end; an empty map gives an empty string.
				StringBuilder sb = new StringBuilder();
				foreach (SPChangeToken val in _columns.Values)
				{
					if (sb.Length > 0)
						sb.Append('#');

					sb.Append(val.ToString());
				}

				return sb.ToString();
			}
		}

		/// <summary>
		/// List types are stored as plain integers, so callers can mix SPBaseType values with list
		/// template numbers. Values from 6 to 99, and negative values, count as neither kind.
		/// </summary>
		private sealed class ListTypeCollection : List<int>, SPCrawler.IListTypeCollection
		{
			/// <summary>
			/// Computed on first read and kept from then on. The scan below runs only once per
			/// instance.
			/// </summary>
			private bool? _hasCrawlableList;

			private bool? _hasCustomList;

			internal ListTypeCollection()
			{
			}

			internal bool HasCrawlableList
			{
				get
				{
					if (!_hasCrawlableList.HasValue)
					{
						// Starts at false and becomes true at the first value in the range 0 to 5.
						// For example, {101, 1} gives true and {101} gives false.
						_hasCrawlableList = false;
						foreach (int i in this)
						{
							if (i >= 0 && i < 6)
							{
								_hasCrawlableList = true;
								break;
							}
						}
					}

					return _hasCrawlableList.Value;
				}
			}

			internal bool HasCustomList
			{
				get
				{
					if (!_hasCustomList.HasValue)
					{
						_hasCustomList = false;
						foreach (int i in this)
						{
							// Any single value of 100 or more switches on template filtering in
							// ExcludeList.
							if (i >= 100)
							{
								_hasCustomList = true;
								break;
							}
						}
					}

					return _hasCustomList.Value;
				}
			}

			/// <summary>
			/// Returns true when the list should be skipped. This happens only when custom values
			/// exist and the list's BaseTemplate number matches none of the collection's values;
			/// base-type values count as matches too. With {101}, a list whose template is 101 is
			/// kept and one whose template is 100 is skipped. With {1} alone, no list is excluded
			/// here.
			/// </summary>
			internal bool ExcludeList(SPList list)
			{
				if (HasCustomList)
				{
					int baseTemplate = (int)list.BaseTemplate;
					return !Contains(baseTemplate);
				}

				return false;
			}
		}

		/// <summary>
		/// Both check methods return true when a required feature of their scope is missing from
		/// the object's activated features, and callers treat true as a reason to skip. The
		/// SPFeatureCollection indexer returns null for a feature that is not activated.
		/// </summary>
		private sealed class RequiredFeatureCollection : List<SPCrawler.RequiredFeature>, SPCrawler.IRequiredFeatureCollection
		{
			internal RequiredFeatureCollection()
			{
			}

			internal bool ContainsFeaturesForSiteCollection(SPSite site)
			{
				// With no requirements, the method returns false without reading site.Features.
				if (this.Count > 0)
				{
					SPFeatureCollection features = site.Features;
					foreach (SPCrawler.RequiredFeature requiredFeature in this)
					{
						// Stops at the first missing SiteCollection-scoped feature; entries of
						// other scopes are passed over here.
						if (requiredFeature.Scope == SPCrawler.Scope.SiteCollection)
							if (features[requiredFeature.FeatureId] == null)
								return true;
					}
				}
				return false;
			}

			/// <summary>
			/// Works like the site collection check, but against the web's features and only for
			/// Site-scoped entries.
			/// </summary>
			internal bool ContainsFeaturesForSite(SPWeb web)
			{
				if (this.Count > 0)
				{
					SPFeatureCollection features = web.Features;
					foreach (SPCrawler.RequiredFeature requiredFeature in this)
					{
						if (requiredFeature.Scope == SPCrawler.Scope.Site)
							if (features[requiredFeature.FeatureId] == null)
								return true;
					}
				}
				return false;
			}
		}

		private sealed class StartAddressCollection : List<SPCrawler.StartAddress>, SPCrawler.IStartAddressCollection
		{
			internal StartAddressCollection()
			{
			}
		}

		/// <summary>
		/// Root of the tree that changes mode builds from the change log: web application, then
		/// site collections, then webs, then lists. Nodes are keyed by Id, so repeated changes to
		/// the same object fold into one node. For example, three item changes in one list produce
		/// a single chain of ChangedSite, ChangedWeb and ChangedList.
		/// </summary>
		private class ChangedWebApplication
		{
			private readonly Guid _ida;
			/// <summary>
			/// Created lazily on the first GetOrAddChangedSite call. Until then HasSites is false
			/// and Sites returns null.
			/// </summary>
			private IDictionary<Guid, SPCrawler.ChangedSite> _dSites;

			internal ChangedWebApplication(Guid ida)
			{
				this._ida = ida;
			}

			internal Guid Id
			{
				get { return this._ida; }
			}

			/// <summary>
			/// Returns the existing node for the Id or creates and stores a new one, so the chained
			/// GetOrAdd calls in UpdateTokenCollectionForContentDatabase can run for every change
			/// without producing duplicates.
			/// </summary>
			internal SPCrawler.ChangedSite GetOrAddChangedSite(Guid idSite)
			{
				if (_dSites == null)
					_dSites = new Dictionary<Guid, SPCrawler.ChangedSite>();

				SPCrawler.ChangedSite changedSite;
				if (!_dSites.ContainsKey(idSite))
				{
					changedSite = new SPCrawler.ChangedSite(idSite);
					_dSites.Add(idSite, changedSite);
				}
				else
				{
					changedSite = _dSites[idSite];
				}

				return changedSite;
			}

			internal bool HasSites
			{
				get { return _dSites != null && _dSites.Count > 0; }
			}

			/// <summary>
			/// Returns a new array copied from the dictionary's values, in dictionary order, or
			/// null when no site was ever added. Callers check HasSites first, so they never
			/// iterate over null.
			/// </summary>
			internal SPCrawler.ChangedSite[] Sites
			{
				get
				{
					if (_dSites != null)
					{
						int i = 0;
						SPCrawler.ChangedSite[] sites = new SPCrawler.ChangedSite[_dSites.Count];
						foreach (SPCrawler.ChangedSite changedSite in _dSites.Values)
						{
							sites[i++] = changedSite;
						}

						return sites;
					}

					return null;
				}
			}
		}

		/// <summary>
		/// Second level of the change tree. It collects the webs of one site collection in the same
		/// get-or-add way as ChangedWebApplication.
		/// </summary>
		private class ChangedSite
		{
			private readonly Guid _id;

			private IDictionary<Guid, SPCrawler.ChangedWeb> _dWebs;

			internal ChangedSite(Guid id)
			{
				_id = id;
			}

			internal Guid Id
			{
				get { return _id; }
			}

			/// <summary>
			/// A file change registers its web through this method without adding a list, so a web
			/// can appear here with HasLists false.
			/// </summary>
			internal SPCrawler.ChangedWeb GetOrAddChangedWeb(Guid idWeb)
			{
				if (_dWebs == null)
					_dWebs = new Dictionary<Guid, SPCrawler.ChangedWeb>();

				SPCrawler.ChangedWeb changedWeb;
				if (!_dWebs.ContainsKey(idWeb))
				{
					changedWeb = new SPCrawler.ChangedWeb(idWeb);
					_dWebs.Add(idWeb, changedWeb);
				}
				else
				{
					changedWeb = _dWebs[idWeb];
				}
				return changedWeb;
			}

			internal bool HasWebs
			{
				get { return _dWebs != null && _dWebs.Count > 0; }
			}

			/// <summary>
			/// Returns a copied array, or null when no web was added; CrawlChangedSite checks
			/// HasWebs before using it.
			/// </summary>
			internal SPCrawler.ChangedWeb[] Webs
			{
				get
				{
					if (_dWebs != null)
					{
						int i = 0;
						SPCrawler.ChangedWeb[] webs = new SPCrawler.ChangedWeb[_dWebs.Count];
						foreach (SPCrawler.ChangedWeb changedWeb in _dWebs.Values)
						{
							webs[i++] = changedWeb;
						}
						return webs;
					}

					return null;
				}
			}
		}

		/// <summary>
		/// Third level of the change tree, holding the lists of one web in which item changes
		/// occurred.
		/// </summary>
		private class ChangedWeb
		{
			private readonly Guid _id;

			private IDictionary<Guid, SPCrawler.ChangedList> _dList;

			internal ChangedWeb(Guid id)
			{
				_id = id;
			}

			internal Guid Id
			{
				get { return _id; }
			}
			
			/// <summary>
			/// Called only for item changes; the list Id comes from SPChangeItem.ListId.
			/// </summary>
			internal SPCrawler.ChangedList GetOrAddChangedList(Guid idList)
			{
				if (_dList == null)
					_dList = new Dictionary<Guid, SPCrawler.ChangedList>();

				SPCrawler.ChangedList changedList;
				if (!_dList.ContainsKey(idList))
				{
					changedList = new SPCrawler.ChangedList(idList);
					_dList.Add(idList, changedList);
				}
				else
				{
					changedList = _dList[idList];
				}
				return changedList;
			}

			internal bool HasLists
			{
				get { return _dList != null && _dList.Count > 0; }
			}

			internal SPCrawler.ChangedList[] Lists
			{
				get
				{
					if (_dList != null)
					{
						int i = 0;
						SPCrawler.ChangedList[] lists = new SPCrawler.ChangedList[_dList.Count];
						foreach (SPCrawler.ChangedList changedList in _dList.Values)
						{
							lists[i++] = changedList;
						}
						return lists;
					}

					return null;
				}
			}
		}

		/// <summary>
		/// Leaf of the change tree, which records only the Id of a list that contained changed
		/// items.
		/// </summary>
		private class ChangedList
		{
			private readonly Guid _id;

			internal ChangedList(Guid id)
			{
				_id = id;
			}

			internal Guid Id
			{
				get { return _id; }
			}
		}

		/// <summary>
		/// Prepares the change tokens when running in changes mode, then dispatches each start
		/// address in order.
		/// </summary>
		private void Crawl()
		{
			SPCrawler._log.Debug("Crawl(): BEGIN");

			if (this._crawlMode == SPCrawler.CrawlMode.CrawlChanges)
			{
				// Deserialize the token!
				if (this._changeStartToken != null)
				{
					string value = this._changeStartToken.ToString();
					// A "CST:" token carries a point in time rather than database tokens. The
					// collection starts empty, and each database later gets a token built from
					// that time.
					if (value.StartsWith("CST:"))
					{
						// This is a date time...
						_tokens = new ChangeTokenCollection();
						// The part after the four-character prefix is read as DateTime ticks. Text
						// that is not a number makes long.Parse throw a FormatException, which
						// propagates to the caller of Run.
						long val = long.Parse(value.Substring(4));
						_sinceDateTime = new DateTime(val);
					}
					else
					{
						// Any other string is taken to be a LastChangeToken from an earlier run,
						// and its per-database tokens are restored.
						_tokens = new ChangeTokenCollection(value);
					}
				}
				else
				{
					// With no start token, every database falls back to its current change token,
					// so this first run records starting points and finds no earlier changes.
					_tokens = new ChangeTokenCollection();
				}
			}

			// Look at the start address list...
			foreach (StartAddress startAddress in this._startAddresses)
			{
				switch(startAddress.Type)
				{
					case SPCrawler.Scope.Farm:
                        CrawlFarm();
						break;

					// Covers the administration web applications; with the depth rule in
					// CrawlWebApplications, nothing happens unless the depth is at least
					// WebApplication.
					case SPCrawler.Scope.AdminWebApplications:
                        CrawlWebApplications(SPWebService.AdministrationService);
						break;

					case SPCrawler.Scope.ContentWebApplications:
                        CrawlWebApplications(SPWebService.ContentService);
						break;

					// The URL is resolved to a web application by Lookup; a malformed URL makes
					// new Uri throw before any crawling happens.
					case SPCrawler.Scope.WebApplication:
                        CrawlWebApplication(startAddress.Url);
						break;

					case SPCrawler.Scope.SiteCollection:
                        break;

					case SPCrawler.Scope.RootSite:
                        break;

					case SPCrawler.Scope.Site:
                        break;

					case SPCrawler.Scope.List:
                        break;
				}
			}

            SPCrawler._log.Debug("Crawl(): END");
		}

		private void CrawlFarm()
		{
            // Starts from the farm that the current process is joined to.
            CrawlFarm(SPFarm.Local);
		}

		private void CrawlFarm(SPFarm farm)
		{
			SPCrawler._log.Debug("CrawlFarm(SPFarm farm): BEGIN");

			try
			{
				// Set before BeforeFarm so that handlers see the farm, and cleared in the finally
				// block even when the crawl aborts.
				this._context.Farm = farm;
				if (_beforeFarm != null)
				{
					try
					{
                        _beforeFarm(this, new SPCrawlerEventArgs(_context));
					}
					catch (Exception exeption)
					{
						string message = "An error occured in the BeforeFarm event";
                        SPCrawler._log.Error(message, exeption);
						this._result.ErrorCount++;
						throw new SPCrawlerException(message, exeption);
					}
				}

				// Any depth above Farm enters this branch, but CrawlWebApplications returns at
				// once for depths below WebApplication. At depth AdminWebApplications or
				// ContentWebApplications, therefore, only the two farm events are raised.
				if (this._crawlDepth > SPCrawler.Scope.Farm)
				{
					// Look at Web applications...
                    CrawlWebApplications(SPWebService.AdministrationService);
                    CrawlWebApplications(SPWebService.ContentService);
				}

				if (_afterFarm != null)
				{
					try
					{
                        _afterFarm(this, new SPCrawlerEventArgs(_context));
					}
					catch (Exception exeption)
					{
						string message = "An error occured in the AfterFarm event";
                        SPCrawler._log.Error(message, exeption);
						this._result.ErrorCount++;
						throw new SPCrawlerException(message, exeption);
					}
				}
			}
			finally
			{
				this._context.Farm = null;
			}

            SPCrawler._log.Debug("CrawlFarm(SPFarm farm): END");
		}

        /// <summary>
        /// Visits every web application of a service. Failures in one web application are handled
        /// inside CrawlWebApplication, so this catch sees only exceptions that escape the loop
        /// itself.
        /// </summary>
        private void CrawlWebApplications(SPWebService service)
        {
            SPCrawler._log.Debug("CrawlWebService(SPWebService service): BEGIN");

            // Same depth rule as in CrawlWebApplication, checked here so that the service's
            // collection is not enumerated at all.
            if (this._crawlDepth < SPCrawler.Scope.WebApplication)
            {
                return;
            }

            try
            {
                foreach (SPWebApplication webApp in service.WebApplications)
                {
                    CrawlWebApplication(webApp);
                }
            }
            catch (SPCrawlerException)
            {
                // Already counted and logged where it was raised; catching and rethrowing it here
                // keeps the generic handler below from counting it a second time.
                throw;
            }
            catch (Exception exception)
            {
                // The error is counted and reported. The crawl continues with the next start
                // address unless this error brought ErrorCount up to HaltOnError.
                string message = "Failed to crawl the Web Service " + service.Name;
                CrawlerError(exception, message);
                if (this.IsAbortable)
                {
                    throw new SPCrawlerException(message, exception);
                }
            }

            SPCrawler._log.Debug("CrawlWebService(SPWebService service): END");
        }

		private void CrawlWebApplication(string url)
		{
			CrawlWebApplication(SPWebApplication.Lookup(new Uri(url)));
		}

		/// <summary>
		/// Shared by both modes. Hierarchy mode walks the site collections here, while changes mode
		/// hands the web application to the change-log path.
		/// </summary>
		private void CrawlWebApplication(SPWebApplication webApp)
		{
            SPCrawler._log.Debug("CrawlWebApplication(SPWebApplication webapp): BEGIN");
            SPCrawler._log.Debug("webapp.Id = " + webApp.Id.ToString());

            // Checked before the context is set, so a depth that is too shallow raises no web
            // application events.
            if (this._crawlDepth < SPCrawler.Scope.WebApplication)
            {
                return;
            }

			try
			{
				this._context.WebApplication = webApp;
				// In changes mode, CrawlChangedWebApplication raises the web application events
				// after resolving the application again by Id. Skipping them here keeps them from
				// being raised twice.
				if (this._crawlMode != SPCrawler.CrawlMode.CrawlChanges && _beforeWebApplication != null)
				{
					try
					{
                        _beforeWebApplication(this,new SPCrawlerEventArgs(_context));
					}
					catch (Exception exeption)
					{
						string message = "An error occured in the BeforeWebApplication event";
						this._result.ErrorCount++;
                        SPCrawler._log.Error(message, exeption);
						throw new SPCrawlerException(message, exeption);
					}
				}

                // An offline web application is counted as a warning, not an error. The early
                // return skips AfterWebApplication and the count, but the finally block still
                // clears the context; in hierarchy mode BeforeWebApplication has already been
                // raised at this point.
                if (webApp.Status != SPObjectStatus.Online)
                {
                    this.ReportWarning("The Web application " + webApp.GetResponseUri(SPUrlZone.Default) + " is not online! Status = " + webApp.Status.ToString());
                    return;
                }
                if (this._crawlMode == SPCrawler.CrawlMode.CrawlHierarchy)
                {
                    // Each SPSite returned by the Sites collection is disposed after its crawl.
                    // Without this, every site collection in the web application would hold its
                    // resources until the end of the run.
                    foreach (SPSite site in webApp.Sites)
                    {
                        CrawlSiteCollection(site);
                        site.Dispose();
                    }
                }
                else if (this._crawlMode == SPCrawler.CrawlMode.CrawlChanges)
                {
                    // In changes mode the sites are not walked directly. The change log decides
                    // which objects are visited, and the web application events are raised there.
                    UpdateTokenCollectionForWebApplication(webApp);
                }	

				if (this._crawlMode != SPCrawler.CrawlMode.CrawlChanges && _afterWebApplication != null)
				{
					try
					{
                        _afterWebApplication(this, new SPCrawlerEventArgs(_context));
					}
					catch(Exception exeption)
					{
						string message = "An error occured in the AfterWebApplication event";
						this._result.ErrorCount++;
                        SPCrawler._log.Error(message, exeption);
						throw new SPCrawlerException(message, exeption);
					}
				}
				// Counted only in hierarchy or Undefined mode, because changes mode counts the web
				// application in CrawlChangedWebApplication.
				if (this._crawlMode != SPCrawler.CrawlMode.CrawlChanges) this._result.WebApplicationCount++;
			}
			catch (SPCrawlerException)
			{
				throw;
			}
			catch (Exception exception)
			{
				// Uses the web application's Name in the message. After reporting, the crawl
				// continues with the next web application unless the error limit has been reached.
				string message = "Failed to crawl the Web Application " + webApp.Name;
                CrawlerError(exception, message);
				if (this.IsAbortable) throw new SPCrawlerException(message, exception);
			}
			finally
			{
				this._context.WebApplication = null;
			}

            SPCrawler._log.Debug("CrawlWebApplication(SPWebApplication webapp): END");
		}

		/// <summary>
		/// Visits one site collection and, at depth RootSite or deeper, its root web and the webs
		/// below it.
		/// </summary>
		private void CrawlSiteCollection(SPSite site)
		{
            SPCrawler._log.Debug("CrawlSiteCollection(SPSite site): BEGIN");
            SPCrawler._log.Debug("site.Url = " + site.Url);

            if (this._crawlDepth < SPCrawler.Scope.SiteCollection)
            {
                return;
            }

            // Declared outside the try so that the finally block can dispose the root web, whether
            // the crawl of it succeeded or threw.
            SPWeb rWeb = null;
			try
			{
                // A missing required feature skips the whole site collection: no events are
                // raised, nothing is counted and no web beneath it is visited, and the skip is
                // reported through Info.
                if (this._requiredFeatures.ContainsFeaturesForSiteCollection(site))
                {
                    this.ReportInfo("Skipping the site collection at '" + site.Url + "' because a required feature is not activated.");
                    return;
                }
                // Set only after the feature check, so Info handlers for a skipped site collection
                // see the context without it.
                this._context.Site = site;
                if (this._beforeSiteCollection != null)
                {
                    try
                    {
                        _beforeSiteCollection(this, new SPCrawlerEventArgs(_context));
                    }
                    catch (Exception exeption)
                    {
                        string message = "An error occured in the BeforeSiteCollection event";
                        this._result.ErrorCount++;
                        SPCrawler._log.Error(message, exeption);
                        throw new SPCrawlerException(message, exeption);
                    }
                }
                // At depth SiteCollection only the site collection events are raised. RootSite and
                // deeper descend into the root web.
                if (this._crawlDepth >= SPCrawler.Scope.RootSite)
                {
                    rWeb = site.RootWeb;
                    CrawlSite(rWeb);
                }

                if (this._afterSiteCollection != null)
                {
                    try
                    {
                        _afterSiteCollection(this, new SPCrawlerEventArgs(_context));
                    }
                    catch (Exception exeption)
                    {
                        string message = "An error occured in the AfterSiteCollection event";
                        this._result.ErrorCount++;
                        SPCrawler._log.Error(message, exeption);
                        throw new SPCrawlerException(message, exeption);
                    }
                }

                // Counted only after AfterSiteCollection returns; a failure earlier in the block
                // leaves the count unchanged.
                this._result.SiteCount++;
            }
            catch (SPCrawlerException)
            {
                throw;
            }
            catch (Exception exception)
            {
                // Reported with the site collection URL, and the crawl then moves on to the next
                // site collection unless IsAbortable.
                string message = "Failed to crawl the Site Collection " + site.Url;
                this.CrawlerError(exception, message);
                if (this.IsAbortable) throw new SPCrawlerException(message, exception);
            }
            finally
            {
                // Clears the site collection from the context and disposes the root web opened
                // through RootWeb.
                this._context.Site = null;
                if (rWeb != null) rWeb.Dispose();
            }

            SPCrawler._log.Debug("CrawlSiteCollection(SPSite site): END");
		}

		/// <summary>
		/// Recursive walk of a web and its subwebs. The order is BeforeSite, the web's lists, the
		/// subwebs, and then AfterSite, so a parent's After event fires after all of its
		/// descendants.
		/// </summary>
		private void CrawlSite(SPWeb web)
        {
            SPCrawler._log.Debug("CrawlSite(SPWeb web): BEGIN");
            SPCrawler._log.Debug("web.Url = " + web.Url);

            // Tracks the subweb currently being recursed into, so the finally block can dispose it
            // if the recursion throws.
            SPWeb rWeb = null;
            // Recursion overwrites the context's web, so the parent's value is saved here and
            // restored in the finally block. After a subweb is finished, the parent's After event
            // and lists see the parent again.
            SPWeb pv_wContextPrev = this._context.Web;
            try
            {
                this._context.Web = web;

                // A missing Site-scoped feature suppresses this web's own events, its lists and
                // its count. Its subwebs are still walked and checked individually, so a subweb
                // with the feature is still crawled.
                bool bSkipSiteForMissingFeature = this._requiredFeatures.ContainsFeaturesForSite(web);
                if (bSkipSiteForMissingFeature)
                {
                    this.ReportInfo("Skipping the site at '" + web.Url + "' because a required feature is not activated.");
                }

                if (!bSkipSiteForMissingFeature && this._beforeSite != null)
                {
                    try
                    {
                        _beforeSite(this, new SPCrawlerEventArgs(_context));
                    }
                    catch (Exception exeption)
                    {
                        string message = "An error occured in the BeforeSite event";
                        this._result.ErrorCount++;
                        SPCrawler._log.Error(message, exeption);
                        throw new SPCrawlerException(message, exeption);
                    }
                }

                if (!bSkipSiteForMissingFeature)
                {
                    CrawlSiteContent(web);
                }

                // At RootSite only the root web is visited; Site and deeper go down through the
                // subwebs that GetSubwebsForCurrentUser returns.
                if (this._crawlDepth >= SPCrawler.Scope.Site)
                {
                    foreach (SPWeb subWeb in web.GetSubwebsForCurrentUser())
                    {
                        rWeb = subWeb;
                        CrawlSite(subWeb);
                        // Cleared before the explicit Dispose so that the finally block does not
                        // dispose the same web a second time.
                        rWeb = null;
                        subWeb.Dispose();
                    }
                }

                if (!bSkipSiteForMissingFeature && this._afterSite != null)
                {
                    try
                    {
                        _afterSite(this, new SPCrawlerEventArgs(_context));
                    }
                    catch (Exception exeption)
                    {
                        string message = "An error occured in the AfterSite event";
                        this._result.ErrorCount++;
                        SPCrawler._log.Error(message, exeption);
                        throw new SPCrawlerException(message, exeption);
                    }
                }

                if (!bSkipSiteForMissingFeature)
                {
                    this._result.WebCount++;
                }
            }
            catch (SPCrawlerException)
            {
                throw;
            }
            catch (Exception exception)
            {
                string message = "Failed to crawl the Site " + web.Url;
                this.CrawlerError(exception, message);
                if (this.IsAbortable) throw new SPCrawlerException(message, exception);
            }
            finally
            {
                // Restores the parent's web, or null at the root, even when the walk aborts.
                this._context.Web = pv_wContextPrev;
                if (rWeb != null) rWeb.Dispose();
            }

            SPCrawler._log.Debug("CrawlSite(SPWeb web): END");
        }

		/// <summary>
		/// Raises BeforeLists and AfterLists once per web and visits lists in between. Each list is
		/// handled by the SPList overload, which applies template exclusion, events and counting.
		/// </summary>
		private void CrawlSiteContent(SPWeb web)
		{
			// At depths shallower than List, no list events are raised at all.
			if (this._crawlDepth < SPCrawler.Scope.List)
				return;

			try
			{
				if (this._beforeLists != null)
				{
					try
					{
                        _beforeLists(this,new SPCrawlerEventArgs(_context));
					}
					catch (Exception exeption)
					{
						string message = "An error occured in the BeforeLists event";
						this._result.ErrorCount++;
                        SPCrawler._log.Error(message, exeption);
						throw new SPCrawlerException(message, exeption);
					}
				}
				
				// When any base-type value is configured, only lists of those base types are
				// fetched. A base type listed twice has its lists visited twice.
				if (this._listTypes.HasCrawlableList)
				{
					foreach (int listType in this._listTypes)
					{
						if(listType >= 0 && listType <= 5)
						{
							// The value is in the range 0 to 5, which this check and
							// HasCrawlableList both enforce, before it is cast to SPBaseType.
							foreach (SPList list in web.GetListsOfType((SPBaseType) listType))
							{
								CrawlSiteContent(list);
							}
						}
					}
				}
				else
				{
					// With no base-type values, every list of the web is visited, although
					// ExcludeList can still drop lists by template.
					foreach (SPList list in web.Lists)
					{
						CrawlSiteContent(list);
					}
				}

				if (this._afterLists != null)
				{
					try
					{
                        _afterLists(this,new SPCrawlerEventArgs(_context));
					}
					catch(Exception exeption)
					{
						string message = "An error occured in the AfterLists event";
						this._result.ErrorCount++;
                        SPCrawler._log.Error(message, exeption);
						throw new SPCrawlerException(message, exeption);
					}
				}
			}
			catch (SPCrawlerException)
			{
				throw;
			}
			catch (Exception exception)
			{
				// A failure while enumerating or crawling lists is reported against the web. The
				// caller, CrawlSite, then continues with the subwebs unless IsAbortable.
				string message = "Failed to crawl lists on the Site " + web.Url;
                CrawlerError(exception, message);
				if (this.IsAbortable) throw new SPCrawlerException(message, exception);
			}
		}

		/// <summary>
		/// Visits one list: BeforeList, then its folders and items at depth Folder or deeper, then
		/// AfterList and the count.
		/// </summary>
		private void CrawlSiteContent(SPList list)
		{
			if (this._crawlDepth < SPCrawler.Scope.List)
				return;

			// Excluded lists are left before the context is touched, so they raise no events and
			// are not counted.
			if (this._listTypes.ExcludeList(list))
				return;

			try
			{
				// The folder walk reads this value to query items, so it must be set before the
				// RootFolder call below.
				this._context.List = list;
				if (this._beforeList != null)
				{
					try
					{
                        _beforeList(this,new SPCrawlerEventArgs(_context));
					}
					catch (Exception exeption)
					{
						string message = "An error occured in the BeforeList event";
						this._result.ErrorCount++;
                        SPCrawler._log.Error(message, exeption);
						throw new SPCrawlerException(message, exeption);
					}
				}

				// Below the list level, folders and then items are visited, each between its
				// Before and After event.
				if (this._crawlDepth >= SPCrawler.Scope.Folder)
				{
					// Starts at the root folder; the folder method recurses through the subfolders
					// from there.
					this.CrawlSiteContent(list.RootFolder);
				}

				if (this._afterList != null)
				{
					try
					{
                        _afterList(this,new SPCrawlerEventArgs(_context));
					}
					catch (Exception exeption)
					{
						string message = "An error occured in the AfterList event";
						this._result.ErrorCount++;
                        SPCrawler._log.Error(message, exeption);
						throw new SPCrawlerException(message, exeption);
					}
				}

				// Counted only after AfterList succeeds; folders are not counted, and items are
				// counted in the folder method.
				this._result.ListCount++;
			}
			catch (SPCrawlerException)
			{
				throw;
			}
			catch (Exception exception)
			{
				string message = "Failed to crawl the list at " + list.DefaultViewUrl;
                CrawlerError(exception, message);
				if (this.IsAbortable) throw new SPCrawlerException(message, exception);
			}
			finally
			{
				// Cleared in the finally block so that AfterLists and later lists never see a
				// stale list.
				this._context.List = null;
			}
		}

		/// <summary>
		/// Visits the subfolders of the folder (depth first, except the "Forms" folder of a library),
		/// then, at item depth, the items directly in the folder.
		/// </summary>
		private void CrawlSiteContent(SPFolder folder)
		{
			// Folder events are raised at depth Folder and deeper. Each subfolder's whole subtree
			// is visited between its BeforeFolder and AfterFolder events.
			foreach (SPFolder subFolder in folder.SubFolders)
			{
				// A subfolder with no list item has no item to put in the context, so it and
				// everything under it are skipped.
				SPListItem folderItem = subFolder.Item;
				if (folderItem == null)
					continue;

				this._context.Item = folderItem;
				this.RaiseCrawlerEvent(this._beforeFolder, "BeforeFolder");
				this.CrawlSiteContent(subFolder);
				// Set again because the recursive call leaves Item null after its own folders and
				// items. Without this, AfterFolder would see null instead of the folder.
				this._context.Item = folderItem;
				this.RaiseCrawlerEvent(this._afterFolder, "AfterFolder");
				this._context.Item = null;
			}

			// At depth Folder only the folders are walked; items need ListItem depth.
			if (this._crawlDepth < SPCrawler.Scope.ListItem)
				return;

			// Setting Folder limits the query to the entries of this folder. Those entries include
			// the subfolder entries, which the check below passes over because the loop above
			// already visited them.
			var query = new SPQuery { Folder = folder };
			foreach (SPListItem item in this._context.List.GetItems(query))
			{
				if (item.FileSystemObjectType == SPFileSystemObjectType.Folder)
					continue;

				this._context.Item = item;
				// The two item events are raised back to back, since nothing lies below an item. A
				// failure in either one aborts the crawl through RaiseCrawlerEvent.
				this.RaiseCrawlerEvent(this._beforeItem, "BeforeItem");
				this.RaiseCrawlerEvent(this._afterItem, "AfterItem");
				this._result.ItemCount++;
				this._context.Item = null;
			}
		}

		/// <summary>
		/// Wraps a handler call the same way as the inline Before/After blocks. With a null handler
		/// nothing happens; a handler exception is counted, logged and rethrown as
		/// SPCrawlerException, so it aborts the crawl whatever HaltOnError is.
		/// </summary>
		private void RaiseCrawlerEvent(SPCrawlerEventHandler handler, string name)
		{
			if (handler == null)
				return;

			try
			{
				handler(this, new SPCrawlerEventArgs(_context));
			}
			catch (Exception exeption)
			{
				string message = "An error occured in the " + name + " event";
				this._result.ErrorCount++;
				SPCrawler._log.Error(message, exeption);
				throw new SPCrawlerException(message, exeption);
			}
		}

		/// <summary>
		/// Builds one change tree from all of the web application's content databases before
		/// visiting anything. A site collection therefore receives a single pair of events, even
		/// when its changes span several reads.
		/// </summary>
		private void UpdateTokenCollectionForWebApplication(SPWebApplication pv_wa)
        {
            // Holds only the Id; CrawlChangedWebApplication resolves the live web application
            // again from it.
            SPCrawler.ChangedWebApplication cwa = new ChangedWebApplication(pv_wa.Id);
            foreach (SPContentDatabase db in pv_wa.ContentDatabases)
            {
                UpdateTokenCollectionForContentDatabase(db, cwa);
            }

            CrawlChangedWebApplication(cwa);
        }

		private void UpdateTokenCollectionForContentDatabase(SPContentDatabase pv_db, SPCrawler.ChangedWebApplication pv_cwa)
        {
            // The two false arguments start the query with all object types and change types
            // switched off. Only add, update, system update and delete changes on items are then
            // switched on.
            SPChangeQuery change = new SPChangeQuery(false, false);
            change.Add = true;
            change.Update = true;
            change.SystemUpdate = true;
            change.Delete = true;
            change.Item = true;

            // The starting token is chosen in this order: the stored token for this database, then
            // a token built from the "CST:" time, then the database's current token. The last
            // choice finds no earlier changes and only records where to begin next time.
            SPChangeToken changeToken = this._tokens[pv_db.Id];
            if (changeToken == null && this._sinceDateTime.HasValue)
            {
                changeToken = new SPChangeToken(SPChangeCollection.CollectionScope.ContentDB, pv_db.Id, this._sinceDateTime.Value);
            }
            else if (changeToken == null)
            {
                changeToken = pv_db.CurrentChangeToken;
            }
            change.ChangeTokenStart = changeToken;
            // Stored before reading, so a database with no changes still gets an entry and appears
            // in the serialised LastChangeToken.
            this._tokens[pv_db.Id] = changeToken;
            // Now retrieve changes until no more are found...
            while (true)
            {
                // GetChanges returns changes in batches. Moving ChangeTokenStart to each batch's
                // LastChangeToken pages forward until a batch comes back empty.
                SPChangeCollection spChanges = pv_db.GetChanges(change);
                if (spChanges.Count == 0) break;

                foreach (SPChange spChange in spChanges)
                {
                    // An item change registers its site collection, web and list in the tree; the
                    // GetOrAdd chain folds repeats into the existing nodes.
                    SPChangeItem ic_item = spChange as SPChangeItem;
                    if (ic_item != null)
                    {
                        pv_cwa.GetOrAddChangedSite(ic_item.SiteId).GetOrAddChangedWeb(ic_item.WebId).GetOrAddChangedList(ic_item.ListId);
                        continue;
                    }
                    // Changes that are neither item nor file changes add nothing to the tree.
                    SPChangeFile ic_f = spChange as SPChangeFile;
                    if (ic_f == null)
                    {
                        continue;
                    }
                    // A file change registers only its site collection and web, with no list.
                    pv_cwa.GetOrAddChangedSite(ic_f.SiteId).GetOrAddChangedWeb(ic_f.WebId);
                }

                // Advancing the start token is what ends the loop: without it the same batch would
                // be read forever. The same token is saved so that the next run resumes after the
                // last change read.
                change.ChangeTokenStart = spChanges.LastChangeToken;
                // Remember the last found token!
                this._tokens[pv_db.Id] = spChanges.LastChangeToken;
            }
		}

		/// <summary>
		/// Raises the web application events for the changes path and then visits each changed site
		/// collection. It is entered only through UpdateTokenCollectionForWebApplication.
		/// </summary>
		private void CrawlChangedWebApplication(SPCrawler.ChangedWebApplication pv_cwa)
        {
            SPCrawler._log.Debug("CrawlChangedWebApplication(ChangedWebApplication changedWebApp): BEGIN");
            SPCrawler._log.Debug("changedWebApp.Id = " + pv_cwa.Id.ToString());

            if (this._crawlDepth < SPCrawler.Scope.WebApplication)
            {
                return;
            }

            try
            {
                // The Id is looked up again among the content and then the administration web
                // applications. If no match is found, the method returns silently, and the finally
                // block clears the context.
                this._context.WebApplication = GetWebApplicationById(pv_cwa.Id);
                if (this._context.WebApplication == null) return;

                if (this._beforeWebApplication != null)
                {
                    try
                    {
                        _beforeWebApplication(this, new SPCrawlerEventArgs(_context));
                    }
                    catch (Exception exeption)
                    {
                        string message = "An error occured in the BeforeWebApplication event";
                        this._result.ErrorCount++;
                        SPCrawler._log.Error(message, exeption);
                        throw new SPCrawlerException(message, exeption);
                    }
                }

                // As in hierarchy mode, an offline web application gives a warning after
                // BeforeWebApplication and then returns without AfterWebApplication or a count.
                if (this._context.WebApplication.Status != SPObjectStatus.Online)
                {
                    this.ReportWarning("The Web application " + this._context.WebApplication.GetResponseUri(SPUrlZone.Default) + " is not online! Status = " + this._context.WebApplication.Status.ToString());
                    return;
                }
                // Site collections are visited only at depth SiteCollection or deeper and only
                // when the change log recorded at least one.
                if (this._crawlDepth >= SPCrawler.Scope.SiteCollection && pv_cwa.HasSites)
                {
                    foreach (SPCrawler.ChangedSite cs in pv_cwa.Sites)
                    {
                        CrawlChangedSite(cs);
                    }
                }

                if (this._afterWebApplication != null)
                {
                    try
                    {
                        _afterWebApplication(this, new SPCrawlerEventArgs(_context));
                    }
                    catch (Exception exeption)
                    {
                        string message = "An error occured in the AfterWebApplication event";
                        this._result.ErrorCount++;
                        SPCrawler._log.Error(message, exeption);
                        throw new SPCrawlerException(message, exeption);
                    }
                }
                this._result.WebApplicationCount++;
            }
            catch (SPCrawlerException)
            {
                throw;
            }
            catch (Exception exception)
            {
                string message = "Failed to crawl the Web Application " + pv_cwa.Id.ToString();
                CrawlerError(exception, message);
                if (this.IsAbortable) throw new SPCrawlerException(message, exception);
            }
            finally
            {
                // Cleared even when the crawl aborts, so later start addresses begin without a
                // stale web application.
                this._context.WebApplication = null;
            }

            SPCrawler._log.Debug("CrawlChangedWebApplication(ChangedWebApplication changedWebApp): END");
        }

		/// <summary>
		/// Opens a changed site collection by Id and raises its events, visiting its changed webs
		/// in between. The SPSite is created here, so this method disposes it.
		/// </summary>
		private void CrawlChangedSite(SPCrawler.ChangedSite pv_cs)
        {
            SPCrawler._log.Debug("CrawlChangedSiteCollection(ChangedSite changedSite): BEGIN");
            SPCrawler._log.Debug("changedSite.Id = " + pv_cs.Id.ToString());

            if (this._crawlDepth < SPCrawler.Scope.SiteCollection)
            {
                return;
            }

            SPSite site = null;
            try
            {
                site = new SPSite(pv_cs.Id);
                // Same skip as in hierarchy mode: no events, no count and no webs visited, with
                // the skip reported through Info.
                if (this._requiredFeatures.ContainsFeaturesForSiteCollection(site))
                {
                    this.ReportInfo("Skipping the site collection at '" + site.Url + "' because a required feature is not activated.");
                    return;
                }
                
                // The changed-web overload opens its web through this context value, so it has to
                // be set before that loop runs.
                this._context.Site = site;
                if (this._beforeSiteCollection != null)
                {
                    try
                    {
                        _beforeSiteCollection(this, new SPCrawlerEventArgs(_context));
                    }
                    catch (Exception exeption)
                    {
                        string message = "An error occured in the BeforeSiteCollection event";
                        this._result.ErrorCount++;
                        SPCrawler._log.Error(message, exeption);
                        throw new SPCrawlerException(message, exeption);
                    }
                }

                // Every depth from RootSite up visits every recorded web, root or not. For
                // example, a change in a subweb three levels down opens only that subweb, not the
                // webs above it.
                if (this._crawlDepth >= SPCrawler.Scope.RootSite && pv_cs.HasWebs)
                {
                    foreach (SPCrawler.ChangedWeb cs in pv_cs.Webs)
                    {
                        CrawlChangedSite(cs);
                    }
                }

                if (this._afterSiteCollection != null)
                {
                    try
                    {
                        _afterSiteCollection(this, new SPCrawlerEventArgs(_context));
                    }
                    catch (Exception exeption)
                    {
                        string message = "An error occured in the AfterSiteCollection event";
                        this._result.ErrorCount++;
                        SPCrawler._log.Error(message, exeption);
                        throw new SPCrawlerException(message, exeption);
                    }
                }

                this._result.SiteCount++;
            }
            catch (SPCrawlerException)
            {
                throw;
            }
            catch (Exception exception)
            {
                // If the SPSite constructor failed, site is still null, so the message uses the Id
                // instead of the URL.
                string message = "Failed to crawl the Site Collection " + (site != null ? site.Url : pv_cs.Id.ToString());
                CrawlerError(exception, message);
                if (this.IsAbortable) throw new SPCrawlerException(message, exception);
            }
            finally
            {
                this._context.Site = null;
                // The site collection was opened by this method and is disposed here, after the
                // context has been cleared.
                if (site != null) site.Dispose();
            }

            SPCrawler._log.Debug("CrawlChangedSiteCollection(ChangedSite changedSite): END");
        }

		/// <summary>
		/// Handles one changed web. It raises BeforeSite and AfterSite back to back, with nothing
		/// visited between them, and counts the web unless a required feature is missing.
		/// </summary>
		private void CrawlChangedSite(SPCrawler.ChangedWeb pv_cw)
        {
            SPCrawler._log.Debug("CrawlChangedSite(ChangedWeb changedWeb): BEGIN");
            SPCrawler._log.Debug("changedWeb.Id = " + pv_cw.Id.ToString());

            SPWeb newWeb = null;
            // The earlier context web is saved and restored in the finally block, so after the
            // call the context is the same as before.
            SPWeb pv_wContextPrev = this._context.Web;
            try
            {
                // Opens the web by Id inside the site collection already held in the context; the
                // caller must have set _context.Site. The opened web is disposed in the finally
                // block.
                this._context.Web = newWeb = this._context.Site.OpenWeb(pv_cw.Id);

                // A missing Site-scoped feature suppresses the events and the count for this web
                // only, and the skip is reported through Info.
                bool bSkipSiteForMissingFeature = this._requiredFeatures.ContainsFeaturesForSite(newWeb);
                if (bSkipSiteForMissingFeature)
                {
                    this.ReportInfo("Skipping the site at '" + newWeb.Url + "' because a required feature is not activated.");
                }

                if (!bSkipSiteForMissingFeature && this._beforeSite != null)
                {
                    try
                    {
                        _beforeSite(this, new SPCrawlerEventArgs(_context));
                    }
                    catch (Exception exeption)
                    {
                        string message = "An error occured in the BeforeSite event";
                        this._result.ErrorCount++;
                        SPCrawler._log.Error(message, exeption);
                        throw new SPCrawlerException(message, exeption);
                    }
                }

                if (!bSkipSiteForMissingFeature && this._afterSite != null)
                {
                    try
                    {
                        _afterSite(this, new SPCrawlerEventArgs(_context));
                    }
                    catch (Exception exeption)
                    {
                        string message = "An error occured in the AfterSite event";
                        this._result.ErrorCount++;
                        SPCrawler._log.Error(message, exeption);
                        throw new SPCrawlerException(message, exeption);
                    }
                }

                if (!bSkipSiteForMissingFeature)
                {
                    this._result.WebCount++;
                }
            }
            catch (SPCrawlerException)
            {
                throw;
            }
            catch (Exception exception)
            {
                string message = "Failed to crawl the changed Site " + pv_cw.Id.ToString();
                CrawlerError(exception, message);
                if (this.IsAbortable) throw new SPCrawlerException(message, exception);
            }
            finally
            {
                this._context.Web = pv_wContextPrev;
                if (newWeb != null) newWeb.Dispose();
            }

            SPCrawler._log.Debug("CrawlChangedSite(ChangedWeb changedWeb): END");
        }

		/// <summary>
		/// Searches the content web applications first and then the administration ones, returning
		/// the first Id match, or null when neither service has it.
		/// </summary>
		private static SPWebApplication GetWebApplicationById(Guid id)
        {
            foreach (SPWebApplication wa in SPWebService.ContentService.WebApplications)
            {
                if (wa.Id != id) continue;
                return wa;
            }

            foreach (SPWebApplication wa in SPWebService.AdministrationService.WebApplications)
            {
                if (wa.Id != id) continue;
                return wa;
            }

            return null;
        }

		/// <summary>
		/// Logs the message and raises Info. Nothing is counted, so info messages never bring the
		/// crawl closer to HaltOnError.
		/// </summary>
		private void ReportInfo(string message)
        {
            SPCrawler._log.Info(message);
            if (_info != null)
            {
                _info(this, new SPCrawlerEventArgs(_context, message));
            }
        }

        /// <summary>
        /// Logs the message, counts it in WarningCount and raises Warning. Warnings have no effect
        /// on IsAbortable.
        /// </summary>
        private void ReportWarning(string message)
        {
            SPCrawler._log.Warn(message);
            this._result.WarningCount++;
            if (_warning != null)
            {
                _warning(this, new SPCrawlerEventArgs(_context, message));
            }
        }

		/// <summary>
		/// The shared error path for failures outside handlers: log, count, and raise Error with
		/// the exception. Callers check IsAbortable right after this call.
		/// </summary>
		private void CrawlerError(Exception exception, string message)
        {
            SPCrawler._log.Error(message, exception);
            // Incremented before callers check IsAbortable, so the error being reported counts
            // toward the limit; with HaltOnError at 1 this error is already enough to abort.
            this._result.ErrorCount++;
            if (_error != null)
            {
                _error(this, new SPCrawlerEventArgs(this._context, exception, message));
            }
        }

		/// <summary>
		/// True once the error count reaches a positive limit. With HaltOnError 2, the first error
		/// gives 1 &gt;= 2, which is false, so the crawl continues; the second gives 2 &gt;= 2,
		/// which is true, so the caller throws SPCrawlerException. Zero or a negative limit never
		/// aborts.
		/// </summary>
		private bool IsAbortable
		{
			get { return this._haltOnError > 0 && this._result.ErrorCount >= this._haltOnError; }
		}
    }
}
