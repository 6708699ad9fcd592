/*
 * Walks a SharePoint farm level by level down to its lists, raising a Before and After event
 * around each level. Run resets the shared ScanContext and CrawlResult and calls Crawl, which
 * dispatches each start address; each level fills its context slot on entry, clears or restores it
 * in a finally block, and most levels count their visits. CrawlDepth ends the descent by comparing
 * Scope values, and failures are counted until HaltOnError turns one into an abort. In change mode
 * each web application's content database change logs are read into a tree of changed sites, webs
 * and lists, only that tree is walked, and the advanced positions come back as LastChangeToken.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.Collections.Generic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using AldaTec.Common;
using AldaTec.Diagnostics;

namespace AldaTec.Platform.Deployment
{
    public sealed partial class BRIRERELCrawler
    {
        /// <summary>
        /// Members run from widest to narrowest, and the crawl compares them with &lt; and &gt;=,
        /// so CrawlDepth acts as a cut-off. With CrawlDepth RootSite (6), a site collection visits
        /// its root web, but CrawlSite skips subwebs (needs Site, 7) and CrawlLists skips lists
        /// (needs List, 8). Inserting or reordering members changes every such comparison.
        /// </summary>
        public enum Scope
        {
            Undefined = 0,
            Farm,
            AdminWebApplications,
            ContentWebApplications,
            WebApplication,
            SiteCollection,
            RootSite,
            Site,
            List,
            Folder,
            Item
        };

        /// <summary>
        /// Chooses between walking every object below the start addresses and walking only objects
        /// named in the content database change logs. Undefined takes neither branch in
        /// CrawlWebApplication, so its site collections are not visited, though its events and
        /// count still happen.
        /// </summary>
        public enum CrawlMode
        {
            Undefined = 0,
            CrawlHierarchy,
            CrawlChanges
        };

        #region Fields/Events/Properties
        private static readonly ILog _log =
            LogManager.GetLogger("BRIRERELCrawler");

        /// <summary>
        /// Shared with every event handler through BRIRERELCrawlerEventArgs. Each crawl level sets
        /// its own slot before raising events and clears or restores it in finally, so at any
        /// moment it holds only the chain of objects above and at the current one.
        /// </summary>
        private ScanContext _context;
        /// <summary>
        /// Counters for one Run. Run replaces this object, so a result returned by an earlier Run
        /// is not touched by a later one.
        /// </summary>
        private CrawlResult _result;

        private readonly StartAddressCollection _startAddresses;
        private readonly RequiredFeatureCollection _requiredFeatures;
        private readonly ListTypeCollection _listTypes;

        private CrawlMode _mode = CrawlMode.CrawlHierarchy;
        /// <summary>
        /// Left at Undefined (0) unless CrawlDepth is set, which makes every depth check fail. A
        /// farm start address still raises BeforeFarm and AfterFarm, but no web application, site
        /// collection, site or list is visited.
        /// </summary>
        private Scope _scope;
        private bool _includeCatalogLists = false;
        private bool _includeHiddenLists = false;
        /// <summary>
        /// Error threshold read by CalculateHaltOnError. With the default 1, the first caught crawl
        /// failure aborts the run; 0 or a negative value never aborts on caught failures, while
        /// event handler failures abort regardless.
        /// </summary>
        private int _haltOnError = 1;

        /// <summary>
        /// Read only by Crawl in change mode. It takes either the "CST:" form carrying a tick count
        /// or the '#'-joined change token string that Run returns as LastChangeToken.
        /// </summary>
        private BRIRERELCrawlerChangeToken _changeStartToken;

        /// <summary>
        /// Per-content-database change positions, keyed by database id. Only Crawl in change mode
        /// assigns it; ProcessContentDb reads and advances it, and Run serializes it into
        /// LastChangeToken whenever it is non-null.
        /// </summary>
        private ChangedWebApplicationCollection _changedWebApps;
        /// <summary>
        /// Set only from a "CST:" token. ProcessContentDb uses it to build a time-based start token
        /// for each content database that has no saved position.
        /// </summary>
        private DateTime? _changedSiteCollectionStart;

        /// <summary>
        /// The Before and After events of one level bracket the visits of the level below. A
        /// handler that throws is logged, counted and rethrown as BRIRERELCrawlerException, which
        /// ends the Run with Aborted set.
        /// </summary>
        public event BRIRERELCrawlerEventHandler BeforeFarm;
        public event BRIRERELCrawlerEventHandler AfterFarm;

        public event BRIRERELCrawlerEventHandler BeforeWebApplication;
        public event BRIRERELCrawlerEventHandler AfterWebApplication;

        public event BRIRERELCrawlerEventHandler BeforeSiteCollection;
        public event BRIRERELCrawlerEventHandler AfterSiteCollection;

        public event BRIRERELCrawlerEventHandler BeforeSite;
        public event BRIRERELCrawlerEventHandler AfterSite;

        public event BRIRERELCrawlerEventHandler BeforeLists;
        public event BRIRERELCrawlerEventHandler AfterLists;

        public event BRIRERELCrawlerEventHandler BeforeList;
        public event BRIRERELCrawlerEventHandler AfterList;

        /// <summary>
        /// Error is raised by CrawlException for each caught failure, Warning by OnWarning for
        /// offline web applications, and Info by OnInfo for skips caused by missing required
        /// features. Each args object carries the context as it is at that moment.
        /// </summary>
        public event BRIRERELCrawlerEventHandler Error;
        public event BRIRERELCrawlerEventHandler Warning;
        public event BRIRERELCrawlerEventHandler Info;

        public CrawlMode Mode
        {
            set
            {
                _mode = value;
            }

            get
            {
                return _mode;
            }
        }

        /// <summary>
        /// The deepest Scope the crawl descends to; see Scope for how the comparisons cut off each
        /// level.
        /// </summary>
        public Scope CrawlDepth
        {
            set
            {
                _scope = value;
            }

            get
            {
                return _scope;
            }
        }

        public BRIRERELCrawlerChangeToken ChangeStartToken
        {
            set
            {
                _changeStartToken = value;
            }

            get
            {
                return _changeStartToken;
            }
        }

        public Boolean IncludeCatalogLists
        {
            set
            {
                _includeCatalogLists = value;
            }

            get
            {
                return _includeCatalogLists;
            }
        }

        public Boolean IncludeHiddenLists
        {
            set
            {
                _includeHiddenLists = value;
            }

            get
            {
                return _includeHiddenLists;
            }
        }

        public int HaltOnError
        {
            set
            {
                _haltOnError = value;
            }

            get
            {
                return _haltOnError;
            }
        }

        public IRequiredFeatureCollection RequiredFeatures
        {
            get
            {
                return _requiredFeatures;
            }
        }

        public IStartAddressCollection StartAddresses
        {
            get
            {
                return _startAddresses;
            }
        }

        /// <summary>
        /// Entries 0 to 5 are treated as base types whose lists CrawlLists fetches, and entries of
        /// 100 or more as list template ids that a list's BaseTemplate must match. Both flags are
        /// computed on first use and cached, so entries added afterwards do not change them.
        /// </summary>
        public IListTypeCollection ListTypes
        {
            get
            {
                return _listTypes;
            }
        }
        #endregion

        #region Initialization
        /// <summary>
        /// Only the three collections are created here; mode, depth, token and flags keep their
        /// field defaults until set.
        /// </summary>
        public BRIRERELCrawler()
        {
            _startAddresses = new StartAddressCollection();
            _requiredFeatures = new RequiredFeatureCollection();
            _listTypes = new ListTypeCollection();
        }

        /// <summary>
        /// RequiredFeature's constructor throws ArgumentException for any scope other than Farm,
        /// WebApplication, SiteCollection or Site, so nothing is added in that case.
        /// </summary>
        public void AddRequiredFeature(Scope scope, Guid featureId)
        {
            RequiredFeatures.Add(new RequiredFeature(scope, featureId));
        }

        /// <summary>
        /// StartAddress rejects Scope.Item. Addresses are crawled in the order they are added.
        /// </summary>
        public void AddStartAddress(Scope type, string url)
        {
            _startAddresses.Add(new StartAddress(type, url));
        }
        #endregion

        #region Methods
        /// <summary>
        /// Each call starts with a fresh ScanContext and CrawlResult, so counts do not carry over
        /// between runs.
        /// </summary>
        public ISPPCrawlerResult Run()
        {
            _log.Debug("Run(): BEGIN");

            _context = new ScanContext();
            _result = new CrawlResult();

            try
            {
                Crawl();
            }
            catch(BRIRERELCrawlerException)
            {
                // Only BRIRERELCrawlerException marks the result aborted. Any other exception, such as
                // a malformed start token, leaves Run without returning a result.
                _result.Aborted = true;

                throw;
            }

            // A change-mode crawl yields the advanced per-database positions joined with '#'.
            // Passing this token back as ChangeStartToken makes the next change crawl start after
            // the last change read here.
            if (_changedWebApps != null)
            {
                _result.LastChangeToken =
                    new BRIRERELCrawlerChangeToken(_changedWebApps.ToString());
            }

            _log.Debug("Run(): END");

            return _result;
        }

        #region Private Methods
        /// <summary>
        /// Prepares the change-position collection in change mode, then dispatches each start
        /// address to the crawl method for its scope.
        /// </summary>
        private void Crawl()
        {
            _log.Debug("BEGIN: Crawl()");

            if (_mode == CrawlMode.CrawlChanges)
            {
                if (_changeStartToken != null)
                {
                    string startToken = null;

                    startToken = _changeStartToken.ToString();
                    // A "CST:" prefix carries a tick count instead of saved positions. The
                    // collection starts empty, so every content database begins at that time.
                    if (startToken.StartsWith("CST:"))
                    {
                        long changeSiteTokenStart;

                        _changedWebApps = new ChangedWebApplicationCollection();
                        // For example, "CST:5000" gives Substring(4) = "5000" and new
                        // DateTime(5000), a DateTime of 5000 ticks. A non-numeric remainder makes
                        // long.Parse throw out of Run.
                        changeSiteTokenStart = long.Parse(startToken.Substring(4));
                        _changedSiteCollectionStart = new DateTime(changeSiteTokenStart);
                    }
                    else
                    {
                        // Any other token is split into one SPChangeToken per content database; a
                        // malformed part throws from the constructor.
                        _changedWebApps =
                            new ChangedWebApplicationCollection(
                                startToken);
                    }
                }
                else
                {
                    // With no token, every content database starts from its current change token,
                    // so the first change crawl reports nothing made before it starts and mainly
                    // records positions.
                    _changedWebApps = new ChangedWebApplicationCollection();
                }
            }

            // Start addresses are handled independently in insertion order, so overlapping
            // addresses crawl the same objects once per address.
            foreach (StartAddress address in _startAddresses)
            {
                switch(address.Type)
                {
                    case Scope.Farm:

                        CrawlFarm();

                        break;

                    case Scope.AdminWebApplications:

                        CrawlWebService(SPWebService.AdministrationService);

                        break;

                    case Scope.ContentWebApplications:

                        CrawlWebService(SPWebService.ContentService);

                        break;

                    case Scope.WebApplication:

                        CrawlWebApplication(address.Url);

                        break;

                    case Scope.SiteCollection:

                        CrawlSiteCollection(address.Url);

                        break;

                    case Scope.RootSite:

                        break;

                    case Scope.Site:

                        break;

                    case Scope.List:

                        break;
                }      
            }

            _log.Debug("END: Crawl()");
        }

        private void CrawlFarm()
        {
            // Crawls the farm of the local server.
            CrawlFarm(SPFarm.Local);
        }

        private void CrawlFarm(SPFarm farm)
        {
            _log.Debug("BEGIN: CrawlFarm(SPFarm farm)");

            try
            {
                // Cleared in finally, so a web application reached through a service start
                // address, rather than through the farm, has no Farm in the context.
                _context.Farm = farm;

                if (BeforeFarm != null)
                {
                    try
                    {
                        BeforeFarm(this,
                            new BRIRERELCrawlerEventArgs(_context));
                    }
                    catch (Exception ex)
                    {
                        string message = "An error occured in the BeforeFarm event";

                        _log.Error(message, ex);
                        _result.ErrorCount += 1;
                        // A failing handler always aborts the crawl. It is counted once here, and
                        // the BRIRERELCrawlerException passes every outer catch unchanged.
                        throw new BRIRERELCrawlerException(message, ex);
                    }
                }

                // Descends into both services for any depth from AdminWebApplications on,
                // administration before content. CrawlWebService itself returns below
                // WebApplication, so depths AdminWebApplications and ContentWebApplications only
                // raise the farm events.
                if (_scope >= Scope.AdminWebApplications)
                {
                    CrawlWebService(SPWebService.AdministrationService);
                    CrawlWebService(SPWebService.ContentService);
                }

                if (AfterFarm != null)
                {
                    try
                    {
                        AfterFarm(this,
                            new BRIRERELCrawlerEventArgs(_context));
                    }
                    catch (Exception ex)
                    {
                        string message = "An error occured in the AfterFarm event";

                        _log.Error(message, ex);
                        _result.ErrorCount += 1;
                        throw new BRIRERELCrawlerException(message, ex);
                    }
                }
            }
            finally
            {
                _context.Farm = null;
            }

            _log.Debug("END: CrawlFarm(SPFarm farm)");
        }

        /// <summary>
        /// Visits each web application of the service. The depth test matches
        /// CrawlWebApplication's, so a shallow crawl does not enumerate the service at all.
        /// </summary>
        private void CrawlWebService(SPWebService service)
        {
            _log.Debug("BEGIN: CrawlWebService(SPWebService service)");

            if (_scope < Scope.WebApplication)
            {
                return;
            }

            try
            {
                foreach (SPWebApplication webapp in service.WebApplications)
                {
                    CrawlWebApplication(webapp);
                }
            }
            catch (BRIRERELCrawlerException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Failures of a single web application are handled inside CrawlWebApplication, so
                // what arrives here ended the foreach. Below the threshold, the remaining web
                // applications of this service are skipped, but the next start address still runs.
                string message = "Failed to crawl the Web Service " + service.Name;

                CrawlException(ex, message);

                if (CalculateHaltOnError())
                {
                    throw new BRIRERELCrawlerException(message, ex);
                }
            }            
            
            _log.Debug("END: CrawlWebService(SPWebService service)");
        }

        private void CrawlWebApplication(string url)
        {
        }

        /// <summary>
        /// Visits one web application: in hierarchy mode it descends into each site collection, and
        /// in change mode it hands the application to the change pipeline. In change mode the
        /// Before/After events and the count are left to ProcessChangedWebApplication, which raises
        /// them itself, so each application gets them once.
        /// </summary>
        private void CrawlWebApplication(SPWebApplication webapp)
        {
            if (_log.IsDebugEnabled)
            {
                _log.Debug(
                    "BEGIN: CrawlWebApplication(SPWebApplication webapp)");
                _log.Debug("webapp.Id = " + webapp.Id.ToString());
            }

            if (_scope < Scope.WebApplication)
            {
                return;
            }

            try
            {
                _context.WebApplication = webapp;

                if (_mode != CrawlMode.CrawlChanges && BeforeWebApplication != null)
                {
                    try
                    {
                        BeforeWebApplication(this,
                            new BRIRERELCrawlerEventArgs(_context));
                    }
                    catch (Exception ex)
                    {
                        string message = "An error occured in the BeforeWebApplication event";

                        _result.ErrorCount += 1;
                        _log.Error(message, ex);
                        throw new BRIRERELCrawlerException(message, ex);
                    }
                }

                // Checked after BeforeWebApplication, so an offline web application gets the
                // Before event (not in change mode) but not the After event, and is not counted.
                if (webapp.Status != SPObjectStatus.Online)
                {
                    OnWarning("The Web application "
                        + webapp.GetResponseUri(SPUrlZone.Default)
                        + " is not online! Status = " + webapp.Status.ToString());

                    return;
                }

                if (_mode == CrawlMode.CrawlHierarchy)
                {
                    // CrawlSiteCollection disposes each SPSite from webapp.Sites in its finally
                    // block before the next one is fetched.
                    foreach (SPSite sitecollection in webapp.Sites)
                    {
                        CrawlSiteCollection(sitecollection);
                    }
                }
                else if (_mode == CrawlMode.CrawlChanges)
                {
                    CrawlChangedWebApplication(webapp);
                }

                if (_mode != CrawlMode.CrawlChanges && AfterWebApplication != null)
                {
                    try
                    {
                        AfterWebApplication(this,
                            new BRIRERELCrawlerEventArgs(_context));
                    }
                    catch (Exception ex)
                    {
                        string message = "An error occured in the AfterWebApplication event";

                        _result.ErrorCount += 1;
                        _log.Error(message, ex);
                        throw new BRIRERELCrawlerException(message, ex);
                    }
                }

                if (_mode != CrawlMode.CrawlChanges)
                {
                    _result.WebApplicationCount += 1;
                }
            }
            catch (BRIRERELCrawlerException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // A failure in one web application is counted and, below the HaltOnError
                // threshold, swallowed so the calling loop moves on to the next application.
                string message = "Failed to crawl the Web Application "
                    + webapp.Name;

                CrawlException(ex, message);

                if (CalculateHaltOnError())
                {
                    throw new BRIRERELCrawlerException(message, ex);
                }
            }
            finally
            {
                _context.WebApplication = null;
            }

            _log.Debug(
                "END: CrawlWebApplication(SPWebApplication webapp)");
        }

        /// <summary>
        /// Opens the site collection from its URL and hands ownership to the SPSite overload, which
        /// disposes it. A URL that SPSite cannot open throws here, outside the crawl's error
        /// counting.
        /// </summary>
        private void CrawlSiteCollection(string url)
        {
            if (_log.IsDebugEnabled)
            {
                _log.Debug("BEGIN: CrawlSiteCollection(string url)");
                _log.Debug("url=" + url);
            }

            CrawlSiteCollection(new SPSite(url));

            _log.Debug("END: CrawlSiteCollection(string url)");
        }

        /// <summary>
        /// Owns site and disposes it on every path, including the early depth return and the
        /// required-feature skip, so callers must not use it afterwards.
        /// </summary>
        private void CrawlSiteCollection(SPSite site)
        {
            if (_log.IsDebugEnabled)
            {
                _log.Debug(
                    "BEGIN: CrawlSiteCollection(SPSite site)");
                _log.Debug("site.Url = " + site.Url);
            }

            if (_scope < Scope.SiteCollection)
            {
                site.Dispose();
                return;
            }

            SPWeb web = null;

            try
            {
                // Checked before the context is set and before any event. A skipped site
                // collection raises only Info, is not counted and its webs are not visited; the
                // finally block still disposes it.
                if (_requiredFeatures.IsRequiredFeatureNotActivated(site))
                {
                    OnInfo("Skipping the site collection at '"
                        + site.Url + "' because a required feature is not activated.");

                    return;
                }

                _context.Site = site;

                if (BeforeSiteCollection != null)
                {
                    try
                    {
                        BeforeSiteCollection(this,
                            new BRIRERELCrawlerEventArgs(_context));
                    }
                    catch (Exception ex)
                    {
                        string message = "An error occured in the BeforeSiteCollection event";

                        _result.ErrorCount += 1;
                        _log.Error(message, ex);
                        throw new BRIRERELCrawlerException(message, ex);
                    }
                }

                // The root web is crawled for depth RootSite and deeper; CrawlSite then walks
                // subwebs only from depth Site on.
                if (_scope >= Scope.RootSite)
                {
                    web = site.RootWeb;

                    CrawlSite(web);
                }

                if (AfterSiteCollection != null)
                {
                    try
                    {
                        AfterSiteCollection(this,
                            new BRIRERELCrawlerEventArgs(_context));
                    }
                    catch (Exception ex)
                    {
                        string message = "An error occured in the AfterSiteCollection event";

                        _result.ErrorCount += 1;
                        _log.Error(message, ex);
                        throw new BRIRERELCrawlerException(message, ex);
                    }
                }

                // Counted only after AfterSiteCollection succeeds. A failure in a web below is
                // caught in CrawlSite, so it does not prevent this count unless it reached the
                // halt threshold.
                _result.SiteCount += 1;
            }
            catch (BRIRERELCrawlerException)
            {
                throw;
            }
            catch (Exception ex)
            {
                string message = "Failed to crawl the Site Collection "
                    + site.Url;

                CrawlException(ex, message);

                if (CalculateHaltOnError())
                {
                    throw new BRIRERELCrawlerException(message, ex);
                }
            }
            finally
            {
                // Releases the root web opened through RootWeb and the site itself whether the
                // crawl finished, was skipped or failed.
                _context.Site = null;

                if (web != null)
                {
                    web.Dispose();
                }

                site.Dispose();
            }

            _log.Debug(
                "END: CrawlSiteCollection(SPSite site)");
        }

        /// <summary>
        /// Visits one web in this order: BeforeSite, its lists, then, from depth Site on, each
        /// subweb visible to the current user recursively, then AfterSite. This walks a site tree
        /// depth-first.
        /// </summary>
        private void CrawlSite(SPWeb web)
        {
            if (_log.IsDebugEnabled)
            {
                _log.Debug(
                    "BEGIN: CrawlSite(SPWeb web)");
                _log.Debug("web.Url = " + web.Url);
            }
            
            SPWeb tempweb = null;
            // The caller's web is saved and restored in finally, so after a subweb returns, the
            // context again points at its parent for the parent's AfterSite.
            SPWeb swap = _context.Web;
            
            try
            {
                _context.Web = web;

                // A web missing a required Site-scoped feature gets no events, lists or count, but
                // its subwebs are still visited and checked on their own.
                bool skipSite = _requiredFeatures.IsRequiredFeatureNotActivated(web);
                if (skipSite)
                {
                    OnInfo("Skipping the site at '"
                        + web.Url + "' because a required feature is not activated.");
                }
                
                if (!skipSite && BeforeSite != null)
                {
                    try
                    {
                        BeforeSite(this,
                            new BRIRERELCrawlerEventArgs(_context));
                    }
                    catch (Exception ex)
                    {
                        string message = "An error occured in the BeforeSite event";

                        _result.ErrorCount += 1;
                        _log.Error(message, ex);
                        throw new BRIRERELCrawlerException(message, ex);
                    }
                }

                if (!skipSite)
                {
                    CrawlLists(web);
                }

                if (_scope >= Scope.Site)
                {
                    foreach (SPWeb subweb in web.GetSubwebsForCurrentUser())
                    {
                        // Tracked so that finally disposes the subweb if its crawl throws an
                        // BRIRERELCrawlerException out of the loop.
                        tempweb = subweb;

                        CrawlSite(subweb);
                        
                        tempweb = null;

                        // Each subweb is disposed right after its own crawl returns, so at most
                        // one subweb per level is open at a time.
                        subweb.Dispose();
                    }
                }

                if (!skipSite && AfterSite != null)
                {
                    try
                    {
                        AfterSite(this,
                            new BRIRERELCrawlerEventArgs(_context));
                    }
                    catch (Exception ex)
                    {
                        string message = "An error occured in the AfterSite event";

                        _result.ErrorCount += 1;
                        _log.Error(message, ex);
                        throw new BRIRERELCrawlerException(message, ex);
                    }
                }

                if (!skipSite)
                {
                    _result.WebCount += 1;
                }
            }
            catch (BRIRERELCrawlerException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // An exception in this web, including one from enumerating subwebs, ends the visit
                // here. Remaining subwebs are skipped, AfterSite is not raised and the web is not
                // counted.
                string message = "Failed to crawl the site: "
                    + web.Url;

                CrawlException(ex, message);
                
                if (CalculateHaltOnError())
                {
                    throw new BRIRERELCrawlerException(message, ex);
                }
            }
            finally
            {
                _context.Web = swap;
                
                if (tempweb != null)
                {
                    tempweb.Dispose();
                }
            }

            _log.Debug(
                "END: CrawlSite(SPWeb web)");
        }

        /// <summary>
        /// Raises BeforeLists and AfterLists around the lists of one web. With any base type 0 to 5
        /// in ListTypes, only lists of those base types are fetched; otherwise every list of the
        /// web is fetched. A base type listed twice is fetched twice, so its lists get their events
        /// and count twice.
        /// </summary>
        private void CrawlLists(SPWeb web)
        {
            _log.Debug("BEGIN: CrawlLists(SPWeb web)");

            if (_scope < Scope.List)
            {
                return;
            }

            try
            {
                if (BeforeLists != null)
                {
                    try
                    {
                        BeforeLists(this,
                            new BRIRERELCrawlerEventArgs(_context));
                    }
                    catch (Exception ex)
                    {
                        string message = "An error occured in the BeforeLists event";

                        _result.ErrorCount += 1;
                        _log.Error(message, ex);
                        throw new BRIRERELCrawlerException(message, ex);
                    }
                }


                if (_listTypes.HasIncludes)
                {
                    foreach (int type in _listTypes)
                    {
                        // Entries outside 0 to 5 are not base types here; template ids of 100 and
                        // above are applied later by IsExcluded in CrawlList.
                        if (type >= 0
                            && type <= 5)
                        {
                            foreach (SPList list in web.GetListsOfType((SPBaseType)type))
                            {
                                CrawlList(list);
                            }
                        }
                    }
                }
                else
                {
                    foreach (SPList list in web.Lists)
                    {
                        CrawlList(list);
                    }
                }

                if (AfterLists != null)
                {
                    try
                    {
                        AfterLists(this,
                            new BRIRERELCrawlerEventArgs(_context));
                    }
                    catch (Exception ex)
                    {
                        string message = "An error occured in the AfterLists event";

                        _result.ErrorCount += 1;
                        _log.Error(message, ex);
                        throw new BRIRERELCrawlerException(message, ex);
                    }
                }
            }
            catch (BRIRERELCrawlerException)
            {
                throw;
            }
            catch (Exception ex)
            {
                string message = "Failed to crawl lists on the Site "
                    + web.Url;

                CrawlException(ex, message);

                if (CalculateHaltOnError())
                {
                    throw new BRIRERELCrawlerException(message, ex);
                }
            }

            _log.Debug("END: CrawlLists(SPWeb web)");
        }

        /// <summary>
        /// Filters a list by hidden flag, catalog status and list template, then raises BeforeList
        /// and AfterList and counts it. Filtered lists return before the debug log and the context
        /// change, so they raise nothing and are not counted.
        /// </summary>
        private void CrawlList(SPList list)
        {
            // Only document libraries expose IsCatalog, so other lists are never filtered as
            // catalogs.
            SPDocumentLibrary dl = list as SPDocumentLibrary;

            // Is list being crawled?
            if (_scope < Scope.List)
            {
                return;
            }

            // Skip hidden lists unless they are included.
            if (IncludeHiddenLists == false
                && list.Hidden == true)
            {
                return;
            }

            // Skip catalog libraries unless they are included.
            if (IncludeCatalogLists == false
                && dl != null
                && dl.IsCatalog == true)
            {
                return;
            }

            // Check if the list type has been excluded.
            if (_listTypes.IsExcluded(list))
            {
                return;
            }

            if (_log.IsDebugEnabled)
            {
                _log.Debug("BEGIN: CrawlList(SPList list)");
                _log.Debug("list.Url = " + list.RootFolder.ServerRelativeUrl);
            }

            try
            {
                _context.List = list;

                if (BeforeList != null)
                {
                    try
                    {
                        BeforeList(this,
                            new BRIRERELCrawlerEventArgs(_context));
                    }
                    catch (Exception ex)
                    {
                        string message = "An error occured in the BeforeList event";

                        _result.ErrorCount += 1;
                        _log.Error(message, ex);
                        throw new BRIRERELCrawlerException(message, ex);
                    }
                }

                if (AfterList != null)
                {
                    try
                    {
                        AfterList(this,
                            new BRIRERELCrawlerEventArgs(_context));
                    }
                    catch (Exception ex)
                    {
                        string message = "An error occured in the AfterList event";

                        _result.ErrorCount += 1;
                        _log.Error(message, ex);
                        throw new BRIRERELCrawlerException(message, ex);
                    }
                }

                _result.ListCount += 1;
            }
            catch (BRIRERELCrawlerException)
            {
                throw;
            }
            catch (Exception ex)
            {
                string message = "Failed to crawl the list at "
                    + list.DefaultViewUrl;

                CrawlException(ex, message);

                if (CalculateHaltOnError())
                {
                    throw new BRIRERELCrawlerException(message, ex);
                }
            }
            finally
            {
                _context.List = null;
            }

            _log.Debug("END: CrawlList(SPList list)");
        }

        /// <summary>
        /// Collects the changes of all the application's content databases into one tree first,
        /// then walks the tree once. A site collection changed many times is therefore visited only
        /// once.
        /// </summary>
        private void CrawlChangedWebApplication(SPWebApplication webapp)
        {
            ChangedWebApplication changedWebApp =
                new ChangedWebApplication(webapp.Id);

            foreach (SPContentDatabase contentDb in webapp.ContentDatabases)
            {
                ProcessContentDb(contentDb, changedWebApp);
            }

            ProcessChangedWebApplication(changedWebApp);
        }

        /// <summary>
        /// Reads the item change log of one content database from its start position to the end. It
        /// adds each change's site, web and list ids to changedWebApp and advances this database's
        /// position in _changedWebApps after every batch.
        /// </summary>
        private void ProcessContentDb(SPContentDatabase contentDb,
            ChangedWebApplication changedWebApp)
        {
            // With both flags false, every change type and object type starts off; the lines below
            // turn on add, update, system update and delete changes for list items only.
            SPChangeQuery changeQuery =
                new SPChangeQuery(false, false);
            SPChangeToken changeTokenStart;
            SPChangeCollection changes = null;

            changeQuery.Add = true;
            changeQuery.Update = true;
            changeQuery.SystemUpdate = true;
            changeQuery.Delete = true;
            changeQuery.Item = true;

            // The start position, in order of preference, is the position saved for this database
            // in the incoming token, then a time-based token from a "CST:" start, then the
            // database's current token.
            changeTokenStart = _changedWebApps[contentDb.Id];

            if (changeTokenStart == null
                && _changedSiteCollectionStart.HasValue)
            {
                changeTokenStart =
                    new SPChangeToken(
                        SPChangeCollection.CollectionScope.ContentDB,
                        contentDb.Id,
                        _changedSiteCollectionStart.Value);
            }
            else if (changeTokenStart == null)
            {
                changeTokenStart = contentDb.CurrentChangeToken;
            }

            changeQuery.ChangeTokenStart = changeTokenStart;
            // Stored before reading, so the database appears in LastChangeToken even when it has
            // no changes.
            _changedWebApps[contentDb.Id] = changeTokenStart;

            // GetChanges returns the log in batches; each pass moves ChangeTokenStart to the
            // batch's last token, and the first empty batch ends the loop. For example, batches of
            // 1000, 1000 and 200 followed by an empty one take four calls and leave the position
            // after the 2200th change.
            while (true)
            {
                changes = contentDb.GetChanges(changeQuery);

                // If the first batch is empty, the database keeps the token it started with.
                if (changes.Count == 0)
                {
                    break;
                }

                foreach (SPChange change in changes)
                {
                    SPChangeItem changeItem = change as SPChangeItem;

                    // Item changes record site, web and list, while file changes record only site
                    // and web. A repeated id returns the existing node, so the tree holds each id
                    // once.
                    if (changeItem != null)
                    {
                        changedWebApp.AddChangedSite(changeItem.SiteId)
                            .AddChangedWeb(changeItem.WebId)
                            .AddChangedList(changeItem.ListId);
                    }
                    else
                    {
                        SPChangeFile changeFile = change as SPChangeFile;

                        if (changeFile != null)
                        {
                            changedWebApp.AddChangedSite(changeFile.SiteId)
                                .AddChangedWeb(changeFile.WebId);
                        }
                    }
                }

                changeQuery.ChangeTokenStart = changes.LastChangeToken;

                _changedWebApps[contentDb.Id] = changes.LastChangeToken;
            }
        }

        /// <summary>
        /// Walks one web application's change tree: it resolves the application by id, raises
        /// BeforeWebApplication, visits each changed site collection from depth SiteCollection on,
        /// raises AfterWebApplication and counts the application.
        /// </summary>
        private void ProcessChangedWebApplication(ChangedWebApplication changedWebApp)
        {
            _log.Debug("CrawlChangedWebApplication(ChangedWebApplication changedWebApp): BEGIN");
            _log.Debug("changedWebApp.Id = " + changedWebApp.Id.ToString());

            if (_scope < Scope.WebApplication)
            {
                return;
            }

            try
            {
                // An id found in neither web service ends the visit with no events and no count;
                // the finally block still clears the context.
                _context.WebApplication = GetWebApplication(changedWebApp.Id);
                if (_context.WebApplication == null)
                {
                    return;
                }

                if (BeforeWebApplication != null)
                {
                    try
                    {
                        BeforeWebApplication(this,
                            new BRIRERELCrawlerEventArgs(_context));
                    }
                    catch (Exception ex)
                    {
                        string message = "An error occured in the BeforeWebApplication event";

                        _result.ErrorCount += 1;
                        _log.Error(message, ex);
                        throw new BRIRERELCrawlerException(message, ex);
                    }
                }

                // As in CrawlWebApplication, the offline check follows BeforeWebApplication, so an
                // offline application gets the Before event but no After event or count.
                if (_context.WebApplication.Status != SPObjectStatus.Online)
                {
                    OnWarning("The Web application "
                        + _context.WebApplication.GetResponseUri(SPUrlZone.Default)
                        + " is not online! Status = " + _context.WebApplication.Status.ToString());

                    return;
                }

                // Any is false when no change added a site, and Sites returns null in that case,
                // which this guard keeps out of the foreach.
                if (_scope >= Scope.SiteCollection
                    && changedWebApp.Any)
                {
                    foreach (ChangedSite changedSite in changedWebApp.Sites)
                    {
                        ProcessChangedSiteCollection(changedSite);
                    }
                }

                if (AfterWebApplication != null)
                {
                    try
                    {
                        AfterWebApplication(this,
                            new BRIRERELCrawlerEventArgs(_context));
                    }
                    catch (Exception ex)
                    {
                        string message = "An error occured in the AfterWebApplication event";

                        _result.ErrorCount += 1;
                        _log.Error(message, ex);
                        throw new BRIRERELCrawlerException(message, ex);
                    }
                }

                _result.WebApplicationCount += 1;
            }
            catch (BRIRERELCrawlerException)
            {
                throw;
            }
            catch (Exception ex)
            {
                string message = "Failed to crawl the Web Application "
                    + changedWebApp.Id.ToString();

                CrawlException(ex, message);

                if (CalculateHaltOnError())
                {
                    throw new BRIRERELCrawlerException(message, ex);
                }
            }
            finally
            {
                _context.WebApplication = null;
            }

            _log.Debug("CrawlChangedWebApplication(ChangedWebApplication changedWebApp): END");
        }

        /// <summary>
        /// Opens the changed site collection by id and raises its events around the changed webs.
        /// The SPSite is owned and disposed here. A site collection that can no longer be opened
        /// throws inside the try and is reported with its id.
        /// </summary>
        private void ProcessChangedSiteCollection(ChangedSite changedSite)
        {
            _log.Debug(
                "CrawlChangedSiteCollection(ChangedSite changedSite): BEGIN");
            _log.Debug("changedSite.Id = " + changedSite.Id.ToString());

            if (_scope < Scope.SiteCollection)
            {
                return;
            }

            SPSite site = null;

            try
            {
                site = new SPSite(changedSite.Id);

                if (_requiredFeatures.IsRequiredFeatureNotActivated(site))
                {
                    OnInfo("Skipping the site collection at '"
                        + site.Url + "' because a required feature is not activated.");

                    return;
                }

                _context.Site = site;

                if (BeforeSiteCollection != null)
                {
                    try
                    {
                        BeforeSiteCollection(this,
                            new BRIRERELCrawlerEventArgs(_context));
                    }
                    catch (Exception ex)
                    {
                        string message = "An error occured in the BeforeSiteCollection event";

                        _result.ErrorCount += 1;
                        _log.Error(message, ex);
                        throw new BRIRERELCrawlerException(message, ex);
                    }
                }

                // Unlike the hierarchy walk, depth RootSite is enough to visit every changed web
                // of the collection, not only the root; no lists are visited in change mode.
                if (_scope >= Scope.RootSite
                    && changedSite.Any)
                {
                    // Values comes from a dictionary, so the webs are not guaranteed to come in
                    // site hierarchy order.
                    foreach (ChangedWeb changedWeb in changedSite.Values())
                    {
                        ProcessChangedWeb(changedWeb);
                    }

                }

                if (AfterSiteCollection != null)
                {
                    try
                    {
                        AfterSiteCollection(this,
                            new BRIRERELCrawlerEventArgs(_context));
                    }
                    catch (Exception ex)
                    {
                        string message = "An error occured in the AfterSiteCollection event";

                        _result.ErrorCount += 1;
                        _log.Error(message, ex);
                        throw new BRIRERELCrawlerException(message, ex);
                    }
                }

                _result.SiteCount += 1;
            }
            catch (BRIRERELCrawlerException)
            {
                throw;
            }
            catch (Exception ex)
            {
                string message = "Failed to crawl the Site Collection "
                    + (site != null ? site.Url : changedSite.Id.ToString());

                CrawlException(ex, message);

                if (CalculateHaltOnError())
                {
                    throw new BRIRERELCrawlerException(message, ex);
                }
            }
            finally
            {
                _context.Site = null;

                if (site != null)
                {
                    site.Dispose();
                }
            }

            _log.Debug(
                "CrawlChangedSiteCollection(ChangedSite changedSite): END");
        }

        /// <summary>
        /// Opens one changed web from the site collection in the context, so it must run inside
        /// ProcessChangedSiteCollection after _context.Site is set. It raises BeforeSite and
        /// AfterSite with nothing between them, counts the web and disposes it in finally.
        /// </summary>
        private void ProcessChangedWeb(ChangedWeb changedWeb)
        {
            _log.Debug(
                "CrawlChangedSite(ChangedWeb changedWeb): BEGIN");
            _log.Debug("changedWeb.Id = " + changedWeb.Id.ToString());

            SPWeb web = null;
            SPWeb swap = _context.Web;

            try
            {
                _context.Web = web = _context.Site.OpenWeb(changedWeb.Id);

                bool skipWeb = _requiredFeatures.IsRequiredFeatureNotActivated(web);
                if (skipWeb)
                {
                    OnInfo("Skipping the site at '"
                        + web.Url + "' because a required feature is not activated.");
                }

                if (!skipWeb && BeforeSite != null)
                {
                    try
                    {
                        BeforeSite(this,
                            new BRIRERELCrawlerEventArgs(_context));
                    }
                    catch (Exception ex)
                    {
                        string message = "An error occured in the BeforeSite event";

                        _result.ErrorCount += 1;
                        _log.Error(message, ex);
                        throw new BRIRERELCrawlerException(message, ex);
                    }
                }

                if (!skipWeb && AfterSite != null)
                {
                    try
                    {
                        AfterSite(this,
                            new BRIRERELCrawlerEventArgs(_context));
                    }
                    catch (Exception ex)
                    {
                        string message = "An error occured in the AfterSite event";

                        _result.ErrorCount += 1;
                        _log.Error(message, ex);
                        throw new BRIRERELCrawlerException(message, ex);
                    }
                }

                if (!skipWeb)
                {
                    _result.WebCount += 1;
                }             
            }
            catch (BRIRERELCrawlerException)
            {
                throw;
            }
            catch (Exception ex)
            {
                string message = "Failed to crawl the changed Site "
                    + changedWeb.Id.ToString();

                CrawlException(ex, message);

                if (CalculateHaltOnError())
                {
                    throw new BRIRERELCrawlerException(message, ex);
                }
            }
            finally
            {
                _context.Web = swap;

                if (web != null)
                {
                    web.Dispose();
                }
            }

            _log.Debug(
                "CrawlChangedSite(ChangedWeb changedWeb): END");
        }

        /// <summary>
        /// Searches content web applications first, then administration ones, and returns null when
        /// the id matches neither.
        /// </summary>
        private SPWebApplication GetWebApplication(Guid id)
        {
            foreach (SPWebApplication webapp in SPWebService.ContentService.WebApplications)
            {
                if (webapp.Id == id)
                {
                    return webapp;
                }
            }

            foreach (SPWebApplication webapp in SPWebService.AdministrationService.WebApplications)
            {
                if (webapp.Id == id)
                {
                    return webapp;
                }
            }

            return null;
        }

        /// <summary>
        /// Info messages are logged and raised but, unlike warnings and errors, not counted.
        /// </summary>
        private void OnInfo(string msg)
        {
            _log.Info(msg);

            if (Info != null)
            {
                Info(this, new BRIRERELCrawlerEventArgs(_context, msg));
            }
        }

        private void OnWarning(string msg)
        {
            _log.Warn(msg);
            _result.WarningCount += 1;

            if (Warning != null)
            {
                Warning(this, new BRIRERELCrawlerEventArgs(_context, msg));
            }            
        }

        /// <summary>
        /// Logs and counts one failure and raises Error with the exception; callers then ask
        /// CalculateHaltOnError whether this count has reached the threshold.
        /// </summary>
        private void CrawlException(Exception ex, string msg)
        {
            _log.Error(msg, ex);
            _result.ErrorCount += 1;

            if (Error != null)
            {
                 Error(this, new BRIRERELCrawlerEventArgs(_context, ex, msg));
            }               
        }

        /// <summary>
        /// True once the counted errors reach the threshold. With HaltOnError 3, the first two
        /// caught failures are swallowed and the third throws; a value of 0 or less fails the first
        /// condition, so it never halts.
        /// </summary>
        private bool CalculateHaltOnError()
        {
            return _haltOnError > 0
                && _result.ErrorCount >= _haltOnError;
        }

        #endregion
        #endregion

        #region Private - Context
        /// <summary>
        /// The object handed to event handlers as ISPPCrawlerContext. The crawl methods write its
        /// slots through the internal setters; each slot holds the object being visited at that
        /// level, or null outside it.
        /// </summary>
        private class ScanContext : ISPPCrawlerContext
        {
            private SPFarm _farm = null;
            private SPWebApplication _webapp = null;
            private SPSite _site = null;
            private SPWeb _web = null;
            private SPList _list = null;
            private SPItem _item = null;

            internal ScanContext() { }

            public SPFarm Farm
            {
                get
                {
                    return _farm;
                }

                internal set
                {
                    _farm = value;
                }
            }

            public SPWebApplication WebApplication
            {
                get
                {
                    return _webapp;
                }

                internal set
                {
                    _webapp = value;
                }
            }

            public SPSite Site
            {
                get
                {
                    return _site;
                }
                internal set
                {
                    _site = value;
                }
            }

            public SPWeb Web
            {
                get
                {
                    return _web;
                }

                internal set
                {
                    _web = value;
                }
            }

            public SPList List
            {
                get
                {
                    return _list;
                }

                internal set
                {
                    _list = value;
                }
            }

            public SPItem Item
            {
                get
                {
                    return _item;
                }

                internal set
                {
                    _item = value;
                }
            }
        }
        #endregion

        #region Private - Result
        /// <summary>
        /// Counters incremented while crawling and returned from Run as ISPPCrawlerResult; Run sets
        /// Aborted when a BRIRERELCrawlerException ends the crawl.
        /// </summary>
        private class CrawlResult : ISPPCrawlerResult
        {
            private bool _aborted = false;
            private int _errorCount = 0;
            private int _warningCount = 0;
            private int _webAppCount = 0;
            private int _siteCount = 0;
            private int _webCount = 0;
            private int _listCount = 0;
            private int _itemCount = 0;
            private TimeSpan _executionTime;
            private BRIRERELCrawlerChangeToken _lastTok;

            internal CrawlResult() { }

            public bool Aborted
            {
                get { return _aborted; }
                set { _aborted = value; }
            }

            public int ErrorCount
            {
                get { return _errorCount; }
                set { _errorCount = value; }
            }

            public int WarningCount
            {
                get { return _warningCount; }
                set { _warningCount = value; }
            }

            public int WebApplicationCount
            {
                get { return _webAppCount; }
                set { _webAppCount = value; }
            }

            public int SiteCount
            {
                get { return _siteCount; }
                set { _siteCount = value; }
            }

            public int WebCount
            {
                get { return _webCount; }
                set { _webCount = value; }
            }

            public int ListCount
            {
                get { return _listCount; }
                set { _listCount = value; }
            }

            public int ItemCount
            {
                get { return _itemCount; }
                set { _itemCount = value; }
            }

            public TimeSpan ExecutionTime
            {
                get { return _executionTime; }
                set { _executionTime = value; }
            }

            public BRIRERELCrawlerChangeToken LastChangeToken
            {
                get { return _lastTok; }
                set { _lastTok = value; }
            }
        }
        #endregion

        #region Private Constructs
        /// <summary>
        /// A plain list of start addresses in insertion order, exposed through
        /// IStartAddressCollection.
        /// </summary>
        private sealed class StartAddressCollection
            : List<StartAddress>, IStartAddressCollection
        {
            internal StartAddressCollection() { }
        }

        /// <summary>
        /// Required features, checked per level. The SPSite overload looks only at
        /// SiteCollection-scoped entries in site.Features, and the SPWeb overload only at
        /// Site-scoped entries in web.Features; neither checks entries of other scopes.
        /// </summary>
        private sealed class RequiredFeatureCollection
            : List<RequiredFeature>, IRequiredFeatureCollection
        {
            internal RequiredFeatureCollection() { }

            /// <summary>
            /// Returns true as soon as one SiteCollection-scoped feature id is not found among the
            /// site's activated features; an empty collection never causes a skip.
            /// </summary>
            internal bool IsRequiredFeatureNotActivated(SPSite site)
            {
                if (this.Count > 0)
                {
                    SPFeatureCollection features = site.Features;

                    foreach (RequiredFeature reqFeature in this)
                    {
                        if (reqFeature.Scope == Scope.SiteCollection
                            && features[reqFeature.FeatureId] == null)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }

            internal bool IsRequiredFeatureNotActivated(SPWeb web)
            {
                if (this.Count > 0)
                {
                    SPFeatureCollection features = web.Features;

                    foreach (RequiredFeature reqFeature in this)
                    {
                        if (reqFeature.Scope == Scope.Site
                            && features[reqFeature.FeatureId] == null)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }

        }

        /// <summary>
        /// Integer list types with two meanings by range: 0 to 5 are base types used by CrawlLists
        /// to pick lists, and 100 and above are template ids matched by IsExcluded. For example,
        /// {1, 101} fetches only base type 1 lists and keeps those whose BaseTemplate is 101.
        /// </summary>
        private sealed class ListTypeCollection
            : List<int>, IListTypeCollection
        {
            private bool? _incHidden = null;
            private bool? _incCustom = null;

            internal ListTypeCollection() { }

            /// <summary>
            /// Computed on first read and cached in _incHidden, so entries added later do not
            /// change the answer.
            /// </summary>
            internal bool HasIncludes
            {
                get
                {
                    if (!_incHidden.HasValue)
                    {
                        _incHidden = false;
                        foreach (int type in this)
                        {
                            if (type >= 0 && type < 6)
                            {
                                _incHidden = true;
                                break;
                            }
                        }
                    }

                    return _incHidden.Value;
                }
            }

            /// <summary>
            /// Uses the same caching as HasIncludes; any entry of 100 or more switches IsExcluded
            /// to matching by template id.
            /// </summary>
            internal bool IncludesCustom
            {
                get
                {
                    if (!_incCustom.HasValue)
                    {
                        _incCustom = false;
                        foreach (int type in this)
                        {
                            if (type >= 100)
                            {
                                _incCustom = true;
                                break;
                            }
                        }
                    }

                    return _incCustom.Value;
                }
            }

            /// <summary>
            /// When template ids are present, a list is excluded unless its BaseTemplate id is in
            /// the collection; without them nothing is excluded here.
            /// </summary>
            internal bool IsExcluded(SPList list)
            {
                if (this.IncludesCustom)
                {
                    int baseTemplateId = (int)list.BaseTemplate;
                    return ! this.Contains(baseTemplateId);
                }

                return false;
            }
        }

        /// <summary>
        /// Maps content database ids to change tokens and converts to and from the '#'-joined
        /// string used as BRIRERELCrawlerChangeToken.
        /// </summary>
        private class ChangedWebApplicationCollection
        {
            private readonly IDictionary<Guid, SPChangeToken> _startChanges;

            internal ChangedWebApplicationCollection()
            {
                _startChanges = new Dictionary<Guid, SPChangeToken>();
            }

            internal ChangedWebApplicationCollection(string startToken)
            {
                _startChanges = new Dictionary<Guid, SPChangeToken>();

                string[] tokens = startToken.Split(new char[] { '#' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string token in tokens)
                {
                    string[] elems = token.Split(';');
                    // The third ';'-separated field of each token is taken as the content database
                    // id. A token with fewer fields or a non-Guid value there throws, and a
                    // database id appearing twice makes Add throw.
                    Guid contentDbId = new Guid(elems[2]);

                    _startChanges.Add(contentDbId, new SPChangeToken(token));
                }
            }

            /// <summary>
            /// Get returns null for an unknown database, which ProcessContentDb treats as having no
            /// saved position; set adds or replaces.
            /// </summary>
            internal SPChangeToken this[Guid index]
            {
                get
                {
                    if (_startChanges.ContainsKey(index))
                    {
                        return _startChanges[index];
                    }

                    return null;
                }
                set
                {
                    if (_startChanges.ContainsKey(index))
                    {
                        _startChanges[index] = value;
                    }
                    else
                    {
                        _startChanges.Add(index, value);
                    }
                }
            }

            /// <summary>
            /// Joins the tokens with '#', the separator the string constructor splits on, so the
            /// output can be read back by that constructor.
            /// </summary>
            public override string ToString()
            {
                StringBuilder builder = new StringBuilder();

                foreach (SPChangeToken token in _startChanges.Values)
                {
                    if (builder.Length > 0)
                    {
                        builder.Append('#');
                    }

                    builder.Append(token.ToString());
                }

                return builder.ToString();
            }
        }
        #endregion

        #region Privates - Changed Web Application
        /// <summary>
        /// Root of the change tree for one web application: site collections by id, each holding
        /// webs, each holding lists. The dictionary is created on the first add.
        /// </summary>
        private class ChangedWebApplication
        {
            private readonly Guid _id;
            private IDictionary<Guid, ChangedSite> _sites;

            internal ChangedWebApplication(Guid id)
            {
                _id = id;
            }

            internal Guid Id
            {
                get
                {
                    return _id;
                }
            }

            /// <summary>
            /// Returns the existing node for a known id, so repeated changes to one site collection
            /// share a node, and the returned node lets calls be chained.
            /// </summary>
            internal ChangedSite AddChangedSite(Guid siteId)
            {
                if (_sites == null)
                {
                    _sites = new Dictionary<Guid, ChangedSite>();
                }

                ChangedSite site;

                if (!_sites.ContainsKey(siteId))
                {
                    site = new ChangedSite(siteId);

                    _sites.Add(siteId, site);
                }
                else
                {
                    site = _sites[siteId];
                }

                return site;
            }

            internal bool Any
            {
                get
                {
                    return _sites != null && _sites.Count > 0;
                }
            }

            /// <summary>
            /// Copies the nodes into a new array and returns null when nothing was added, so
            /// callers check Any first.
            /// </summary>
            internal ChangedSite[] Sites
            {
                get
                {
                    if (_sites != null)
                    {
                        int i = 0;
                        ChangedSite[] template = new ChangedSite[_sites.Count];

                        foreach (ChangedSite site in _sites.Values)
                        {
                            template[i++] = site;
                        }

                        return template;
                    }

                    return null;
                }
            }
        }

        /// <summary>
        /// Changed site collection node; AddChangedWeb and Values work like AddChangedSite and
        /// Sites one level down.
        /// </summary>
        private class ChangedSite
        {
            private readonly Guid _id;
            private IDictionary<Guid, ChangedWeb> _changedWebs;

            internal ChangedSite(Guid id)
            {
                _id = id;
            }

            internal Guid Id
            {
                get
                {
                    return _id;
                }
            }

            internal ChangedWeb AddChangedWeb(Guid webId)
            {
                if (_changedWebs == null)
                {
                    _changedWebs = new Dictionary<Guid, ChangedWeb>();
                }

                ChangedWeb web;

                if (!_changedWebs.ContainsKey(webId))
                {
                    web = new ChangedWeb(webId);

                    _changedWebs.Add(webId, web);
                }
                else
                {
                    web = _changedWebs[webId];
                }

                return web;
            }

            internal bool Any
            {
                get
                {
                    return _changedWebs != null && _changedWebs.Count > 0;
                }
            }

            internal ChangedWeb[] Values()
            {
                if (_changedWebs != null)
                {
                    int i = 0;
                    ChangedWeb[] template = new ChangedWeb[_changedWebs.Count];

                    foreach (ChangedWeb web in _changedWebs.Values)
                    {
                        template[i++] = web;
                    }

                    return template;
                }

                return null;
            }
        }

        /// <summary>
        /// Changed web node holding the ids of its changed lists, with the same add-or-reuse rule.
        /// </summary>
        private class ChangedWeb
        {
            private readonly Guid _id;
            private IDictionary<Guid, ChangedList> _changedLists;

            internal ChangedWeb(Guid id)
            {
                _id = id;
            }

            internal Guid Id
            {
                get
                {
                    return _id;
                }
            }

            internal ChangedList AddChangedList(Guid id)
            {
                if (_changedLists == null)
                {
                    _changedLists = new Dictionary<Guid, ChangedList>();
                }

                ChangedList changedList;

                if (!_changedLists.ContainsKey(id))
                {
                    changedList = new ChangedList(id);

                    _changedLists.Add(id, changedList);
                }
                else
                {
                    changedList = _changedLists[id];
                }

                return changedList;
            }

            internal bool Any
            {
                get
                {
                    return _changedLists != null && _changedLists.Count > 0;
                }
            }

            internal ChangedList[] Values()
            {
                if (_changedLists != null)
                {
                    int i = 0;
                    ChangedList[] template = new ChangedList[_changedLists.Count];

                    foreach (ChangedList changedList in _changedLists.Values)
                    {
                        template[i++] = changedList;
                    }

                    return template;
                }

                return null;
            }
        }

        /// <summary>
        /// Leaf of the change tree, holding only the list id.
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
                get
                {
                    return _id;
                }
            }
        }
        #endregion
    }
}
