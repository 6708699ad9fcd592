/*
 * Imports a deployment manifest into SharePoint through the server object model. Run validates the
 * settings and picks a manifest reader by the detected format. It connects the reader's
 * ElementReady event to a handler that validates each element and hands it to an
 * ObjectModelImporter, whose events are forwarded to this class's events and Signal methods. The
 * importer visits the manifest, then each site collection, then each web, and keeps the open
 * SPSite and SPWeb in fields that the nested visits and helpers read, so a web can only be visited
 * while its site collection is open. Navigation, master page and welcome page changes are queued
 * as steps that run when Run calls Commit. CODE_ANALYSIS is defined so that the conditional
 * SuppressMessage attributes below take effect for analysis tools.
 */
#define CODE_ANALYSIS

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using AldaTec.Collections;
using AldaTec.ComponentModel;
using AldaTec.Common;
using AldaTec.Diagnostics;
using AldaTec.Platform.Deployment.Model;
using AldaTec.Platform.Extensions;

namespace AldaTec.Platform.Deployment {

    public partial class BRIRERELImport : BRIRERELDeployment {
        /// <summary>
        /// Shared with the importer, which receives this same instance in Run. The settings
        /// constructor stores its argument unchecked, so a null argument fails at the first Freeze
        /// call in Run.
        /// </summary>
        private readonly BRIRERELImportSettings settings;
        /// <summary>
        /// Reader and importer exist only while Run executes. Run's finally block sets both back to
        /// null, so Cancel outside a run does nothing.
        /// </summary>
        private ManifestReader reader;
        private DeploymentProcessor importer;

        public BRIRERELImport() {
            settings = new BRIRERELImportSettings();
        }

        public BRIRERELImport(BRIRERELImportSettings settings) {
            this.settings = settings;
        }

        public BRIRERELImportSettings Settings {
            get {
                return settings;
            }
        }

        /// <summary>
        /// Raised just before each element is imported, forwarded from the importer's
        /// ElementImporting event; AfterImport follows the same path from ElementImported.
        /// </summary>
        public event EventHandler<BRIRERELImportEventArgs> BeforeImport;

        public event EventHandler<BRIRERELImportEventArgs> AfterImport;

        /// <summary>
        /// Returns true only when the reader reports success. An exception from reading or
        /// importing leaves succeeded false and passes out of Run only after the importer has been
        /// rolled back and disposed.
        /// </summary>
        public override bool Run() {
            bool succeeded = false;
            settings.Freeze();
            settings.Validate();
            try {
                // Format detection uses the resolved manifest file name, but only the native
                // reader below is given that name; the Microsoft format reader gets
                // settings.FileLocation as it stands.
                string manifestFile = GetManifestFilename(settings.FileLocation);
                switch (DetectFormat(manifestFile)) {
                case BRIRERELDeploymentFormat.BRIREREL:
                    reader = new DeploymentLoader { FileLocation = manifestFile };
                    break;
                case BRIRERELDeploymentFormat.Microsoft:
                    reader = new MicrosoftManifestReader { FileLocation = settings.FileLocation };
                    break;
                default:
                    // Thrown before the importer exists, so the finally block finds importer null
                    // and neither rolls back nor disposes.
                    throw new BRIRERELImportException((BRIRERELDeploymentElement)null, "Unknown Xml Format");
                }
                importer = new ObjectModelImporter(settings);
                // All handlers are attached before Process starts, because reading drives the
                // whole import: each element the reader raises is validated and imported inside
                // Reader_ElementRead.
                reader.ElementReady += Reader_ElementRead;
                importer.ElementImporting += Importer_BeforeImport;
                importer.ElementImported += Importer_AfterImport;
                importer.Started2 += Importer_Started;
                importer.Progress2 += Importer_Progress;
                importer.Completed2 += Importer_Completed;
                importer.Error2 += Importer_Error;
                importer.Warning2 += Importer_Warning;
                succeeded = reader.Process();
                // Commit runs the deferred actions, such as navigation, master pages and welcome
                // pages, only after every element has been read successfully.
                if (succeeded) {
                    importer.Commit();
                }
            } finally {
                // Rollback runs whenever succeeded is still false, which covers both a false
                // result from Process and any exception thrown before succeeded was assigned.
                if (!succeeded && importer != null) {
                    importer.Rollback();
                }
                if (importer != null) {
                    // Dispose is unconditional; the importer's Dispose also signals completion
                    // unless cancellation was requested.
                    importer.Dispose();
                }
                reader = null;
                importer = null;
            }
            return succeeded;
        }

        /// <summary>
        /// Only forwards a cancellation request to whichever processors currently exist; it does
        /// not wait for Run to return.
        /// </summary>
        public override void Cancel() {
            if (reader != null) {
                reader.RequestCancel();
            }
            if (importer != null) {
                importer.RequestCancel();
            }
        }

        private void OnBeforeImport(BRIRERELImportEventArgs e) {
            // The delegate is copied to a local first so that a handler removed on another thread
            // between the null check and the call cannot cause a NullReferenceException.
            EventHandler<BRIRERELImportEventArgs> handler = BeforeImport;
            if (handler != null) {
                handler(this, e);
            }
        }

        private void OnAfterImport(BRIRERELImportEventArgs e) {
            EventHandler<BRIRERELImportEventArgs> handler = AfterImport;
            if (handler != null) {
                handler(this, e);
            }
        }

        /// <summary>
        /// Each element is validated before import. A validation failure is rethrown as an import
        /// exception that names the element and keeps the original as inner exception, and the
        /// element then never reaches the importer.
        /// </summary>
        private void Reader_ElementRead(object sender, BRIRERELImportEventArgs e) {
            try {
                e.SourceElement.Validate();
            } catch (ElementValidationException ex) {
                throw new BRIRERELImportException(e.SourceElement, ex.Message, ex);
            }
            importer.Process((object)e.SourceElement);
        }

        /// <summary>
        /// Each importer callback below only re-raises the event or signal on this instance, so
        /// subscribers see this object as the sender rather than the internal importer.
        /// </summary>
        private void Importer_BeforeImport(object sender, BRIRERELImportEventArgs e) {
            OnBeforeImport(e);
        }

        private void Importer_AfterImport(object sender, BRIRERELImportEventArgs e) {
            OnAfterImport(e);
        }

        /// <summary>
        /// Statistics, error and warning callbacks go to the base class Signal methods rather than
        /// to events declared in this class.
        /// </summary>
        private void Importer_Started(object sender, BRIRERELDeploymentStatisticsEventArgs e) {
            SignalStart(e);
        }

        private void Importer_Progress(object sender, BRIRERELDeploymentStatisticsEventArgs e) {
            SignalProgress(e);
        }

        private void Importer_Completed(object sender, BRIRERELDeploymentStatisticsEventArgs e) {
            SignalCompleted(e);
        }

        private void Importer_Error(object sender, BRIRERELDeploymentMessageEventArgs e) {
            SignalError(e);
        }

        private void Importer_Warning(object sender, BRIRERELDeploymentMessageEventArgs e) {
            SignalWarning(e);
        }

        /// <summary>
        /// Adds only a settable file location to the base processor; subclasses decide how that
        /// location is read.
        /// </summary>
        private abstract class ManifestReader : BRIRERELDeployment.DeploymentProcessor {
            private string fileLocation;

            protected ManifestReader() {
            }

            protected ManifestReader(string fileLocation) {
                FileLocation = fileLocation;
            }

            internal string FileLocation {
                get {
                    return fileLocation;
                }
                set {
                    fileLocation = value;
                }
            }
        }

        private class MicrosoftManifestReader : ManifestReader {
            public MicrosoftManifestReader() {
            }

            internal override bool Process(object context) {
                return false;
            }
        }

        private partial class ObjectModelImporter : DeploymentProcessor {
            private static readonly SPContentTypeId BaseContentTypeId = new SPContentTypeId("0x010100C568DB52D9D0A14D9B2FDCC96666E9F2007948130EC3DB064584E219954237AF39");

            /// <summary>
            /// Cleared on Dispose together with the user, group and lookup caches below.
            /// </summary>
            private readonly IDictionary<string, DeploymentContext> contexts;
            private readonly IDictionary<Guid, object> importedObjects;
            /// <summary>
            /// Deferred steps kept in the order they were queued during the visit; Commit executes
            /// them in that same order.
            /// </summary>
            private readonly IList<Step> commitActions;
            private readonly IDictionary<string, SPUser> users;
            private readonly IDictionary<string, SPGroup> groups;
            private readonly IDictionary<string, object> lookupCache;
            private readonly IDictionary<Guid, SPContentTypeIdCollection> contentTypeIds;
            private readonly StringList names;
            private readonly LookupRemapper tracker;
            private SPUser user;
            private Workflow.ContentDatabaseHelper contentDatabaseHelper;
            /// <summary>
            /// Open only during the visit of a site element; web visits and helpers read it, and it
            /// is disposed and reset to null when that site visit ends.
            /// </summary>
            private SPSite targetSite;
            /// <summary>
            /// Open only during the visit of a web element and disposed in that visit's finally
            /// block.
            /// </summary>
            private SPWeb targetWeb;
            private SPSite otherSite;
            private SPWeb otherWeb;
            /// <summary>
            /// The site and web elements being visited, set at the start of each visit and cleared
            /// at its end.
            /// </summary>
            private BRIRERELSiteElement currentSiteElement;
            private BRIRERELWebElement currentWebElement;
            /// <summary>
            /// Created once per manifest, and only when the settings define URL mappings; otherwise
            /// it stays null.
            /// </summary>
            private DocumentTransformer urlMapper;
            /// <summary>
            /// Both versions are reset to zero at the start of each ImportWeb and decide whether
            /// the BRIREREL_SiteVersion web property is advanced.
            /// </summary>
            private int targetSiteVersion;
            private int sourceSiteVersion;
            private readonly ILog log = LogManager.GetLogger();

            internal ObjectModelImporter(BRIRERELImportSettings settings) : base(settings) {
                contexts = new Dictionary<string, DeploymentContext>();
                importedObjects = new Dictionary<Guid, object>(256);
                contentTypeIds = new Dictionary<Guid, SPContentTypeIdCollection>();
                commitActions = new List<Step>();
                users = new Dictionary<string, SPUser>();
                groups = new Dictionary<string, SPGroup>();
                lookupCache = new Dictionary<string, object>();
                names = new StringList();
                tracker = new LookupRemapper();
            }

            /// <summary>
            /// Clears the caches and reports completion, except after a cancellation request, so a
            /// cancelled run does not also report that it completed; the base Dispose runs last.
            /// </summary>
            public override void Dispose() {
                contexts.Clear();
                if (users != null) {
                    users.Clear();
                }
                if (groups != null) {
                    groups.Clear();
                }
                if (lookupCache != null) {
                    lookupCache.Clear();
                }
                if (!CancelRequested) {
                    SignalCompleted();
                }
                base.Dispose();
            }

            /// <summary>
            /// Steps execute in the order they were queued, which follows the order the webs and
            /// their navigation were visited. If a step throws, the later steps do not run and the
            /// exception leaves Commit.
            /// </summary>
            internal override void Commit() {
                log.Debug("Import Commit", new object[0]);
                foreach (Step action in commitActions) {
                    action.Execute();
                }
            }

            internal override void Rollback() {
                log.Debug("Import Rollback", new object[0]);
                foreach (BRIRERELUrl url in Urls) {
                }
            }

            /// <summary>
            /// A manifest without statistics is rejected before any site is opened; otherwise the
            /// start signal is raised before the sites are visited.
            /// </summary>
            public override void Visit(BRIRERELDeploymentManifest manifest, object context) {
                if (manifest.HasStatistics) {
                    SignalStart();
                } else {
                    throw new BRIRERELImportException((BRIRERELDeploymentElement)manifest, "Missing statistics on manifest object");
                }
                // Built once, before any site element is visited.
                if (Settings.HasUrlMappings) {
                    urlMapper = new DocumentTransformer(Settings.UrlMappings);
                }
                if (manifest.HasSites) {
                    manifest.Sites.Accept(this, context);
                }
            }

            /// <summary>
            /// Resets the per-site caches, then does nothing more for a site element without webs.
            /// Otherwise it opens the mapped site collection and visits all its webs while it stays
            /// open. The finally block disposes the helper and site objects and restores the
            /// access-denied setting even when a web fails.
            /// </summary>
            [SuppressMessage("SPCAF.Rules.MemoryDisposalGroup", "SPC110201:DisposeCreatedSPSiteObject", Justification = "SPSite object disposed later in other Dispose method")]
            public override void Visit(BRIRERELSiteElement site, object context) {
                ResetCache();
                currentSiteElement = site;
                if (site.HasWebs) {
                    bool catchAccessDenied = SPSecurity.CatchAccessDeniedException;
                    try {
                        BRIRERELUrl siteUrl = MapUrl(site.ServerUrl);
                        if (IsIncluded(BRIRERELDeploymentElements.Sites)) {
                            OnElementImporting((BRIRERELDeploymentElement)site, siteUrl);
                        }
                        // With CatchAccessDeniedException false, SharePoint throws on access
                        // denied instead of redirecting to an access-denied page, so permission
                        // problems reach the import as exceptions; the previous value is restored
                        // in finally.
                        SPSecurity.CatchAccessDeniedException = false;
                        string url = siteUrl.ToString();
                        log.Debug("Opening target site collection '{0}'", new object[] { url });
                        targetSite = new SPSite(url);
                        // The site is first opened as the current identity. When that is not the
                        // system account, the system account is looked up and the site reopened
                        // with its token, disposing the first SPSite before the field is replaced.
                        // When no system account is found, the current login, or NULL without a
                        // user, is logged and the import continues as the current identity.
                        if (!targetSite.UserToken.IsSystemAccount) {
                            SPUser systemAccount = SPSiteExtensions.TryGetSystemAccount(targetSite);
                            if (systemAccount != null) {
                                log.Debug("Impersonating target site collection '{0}' as System Account", new object[] { url });
                                SPUserToken token = systemAccount.UserToken;
                                targetSite.Dispose();
                                targetSite = new SPSite(url, token);
                            } else {
                                SPUser currentUser = targetSite.RootWeb.CurrentUser;
                                string loginName = currentUser != null ? currentUser.LoginName : "NULL";
                                log.Debug("Failed to get SystemAccount as '{0}'", new object[] { loginName });
                            }
                        }
                        // Created against this site collection's content database only; it is
                        // disposed and cleared in finally.
                        contentDatabaseHelper = new Workflow.ContentDatabaseHelper(targetSite.ContentDatabase);
                        // Every web visit relies on targetSite being open at this point.
                        site.Webs.Accept(this, context);
                        if (IsIncluded(BRIRERELDeploymentElements.Sites)) {
                            OnElementImported(site, siteUrl);
                            SignalSiteProgress();
                        }
                    } finally {
                        // Disposal order is helper first, then the other and target sites; each
                        // field is reset to null so the next site element starts from a clean
                        // state.
                        if (contentDatabaseHelper != null) {
                            contentDatabaseHelper.Dispose();
                            contentDatabaseHelper = null;
                        }
                        if (otherSite != null) {
                            otherSite.Dispose();
                            otherSite = null;
                        }
                        if (targetSite != null) {
                            targetSite.Dispose();
                            targetSite = null;
                        }
                        SPSecurity.CatchAccessDeniedException = catchAccessDenied;
                    }
                }
                currentSiteElement = null;
            }

            /// <summary>
            /// Opens the mapped web from the already open target site by its canonical path and
            /// imports it. The finally block disposes the opened webs and clears the current web
            /// element even when the import throws.
            /// </summary>
            [SuppressMessage("SPCAF.Rules.MemoryDisposalGroup", "SPC110203:DisposeSPWebCreatedByOpenWeb", Justification = "SPWeb object disposed later in other Dispose method")]
            public override void Visit(BRIRERELWebElement web, object context) {
                try {
                    currentWebElement = web;
                    BRIRERELUrl webUrl = MapUrl(web.ServerUrl);
                    log.Debug("Opening target site '{0}'", new object[] { webUrl });
                    string path = webUrl.CanonicalPath;
                    targetWeb = targetSite.OpenWeb(path);
                    ImportWeb(web);
                } finally {
                    if (otherWeb != null) {
                        otherWeb.Dispose();
                        otherWeb = null;
                    }
                    if (targetWeb != null) {
                        targetWeb.Dispose();
                        targetWeb = null;
                    }
                    currentWebElement = null;
                }
            }

            public override void Visit(BRIRERELNavigationElement navigation, object context) {
                // Only the navigation element is stored with the step; nothing is changed on the
                // web until Commit executes it.
                commitActions.Add(new NavigationStep(this, navigation));
            }

            public override void Visit(BRIRERELListElement list, object context) {
                // A list already marked processed is skipped, so a list reached more than once is
                // imported once.
                if (!IsProcessed((Element)list)) {
                    ImportList(list);
                }
            }

            /// <summary>
            /// A regular web is ensured, then gets parent-site users and groups, deferred master
            /// and welcome page steps, navigation, role assignments, properties, site columns and
            /// content types, most of them gated by their include flag. A dependency web skips all
            /// of that and only gets its context and versions. Both then get lists, folders, list
            /// items and files, and finally the version stamp.
            /// </summary>
            private void ImportWeb(BRIRERELWebElement web) {
                DeploymentContext context;
                BRIRERELUrl webUrl = MapUrl(web.ServerUrl);
                sourceSiteVersion = 0;
                targetSiteVersion = 0;
                if (!web.IsDependency) {
                    if (IsIncluded(BRIRERELDeploymentElements.Webs)) {
                        OnElementImporting((BRIRERELDeploymentElement)web, webUrl);
                        if (!IsProcessed((Element)web)) {
                            // EnsureWeb runs before GetContext below so that a web it has just
                            // created can be resolved.
                            EnsureWeb(web);
                        }
                    }
                    context = GetContext((Url)webUrl);
                    BRIRERELSiteElement parentSite = web.ParentSite;
                    // Users and groups belong to the site collection, so they are imported once,
                    // on the first non-dependency web of that site, after which the site element
                    // is marked processed.
                    if (!IsProcessed((Element)parentSite)) {
                        if (parentSite.HasUsers) {
                            ImportSiteUsers(web, (IEnumerable<BRIRERELUserElement>)parentSite.Users);
                        }
                        if (parentSite.HasGroups) {
                            ImportSiteGroups(web, parentSite.Groups);
                        }
                        MarkProcessed((Element)parentSite);
                    }
                    // Traced: ElementVersion "3" with a stored BRIREREL_SiteVersion of "2" gives 3
                    // > 2, so the property becomes "3" after the files. An empty or non-numeric
                    // ElementVersion parses to 0, the stored property is not read, and 0 > 0
                    // leaves it untouched. A missing property casts to null and parses to 0, so
                    // any positive source version is written.
                    int.TryParse(web.ElementVersion, out sourceSiteVersion);
                    if (sourceSiteVersion > 0) {
                        int.TryParse((string)context.Web.AllProperties["BRIREREL_SiteVersion"], out targetSiteVersion);
                    }
                    if (!string.IsNullOrEmpty(web.MasterUrl) || !string.IsNullOrEmpty(web.CustomMasterUrl)) {
                        commitActions.Add(new SetMasterPageStep(this, web));
                    }
                    if (!string.IsNullOrEmpty(web.WelcomePage)) {
                        commitActions.Add(new SetWelcomePageStep(this, web));
                    }
                    if (web.HasNavigation && IsIncluded(BRIRERELDeploymentElements.WebNavigation)) {
                        web.Navigation.Accept(this, null);
                    }
                    if (web.HasRoleAssignments && IsIncluded(BRIRERELDeploymentElements.WebRoleAssignments)) {
                        ImportRoleAssignments(web);
                    }
                    if (web.HasProperties && IsIncluded(BRIRERELDeploymentElements.WebProperties)) {
                        ImportWebProperties(web);
                    }
                    if (web.HasFields && IsIncluded(BRIRERELDeploymentElements.SiteColumns)) {
                        ImportSiteColumns(web);
                    }
                    if (web.HasContentTypes && IsIncluded(BRIRERELDeploymentElements.SiteContentTypes)) {
                        ImportSiteContentTypes(web);
                    }
                } else {
                    context = GetContext((Url)webUrl);
                    int.TryParse(web.ElementVersion, out sourceSiteVersion);
                    if (sourceSiteVersion > 0) {
                        int.TryParse((string)context.Web.AllProperties["BRIREREL_SiteVersion"], out targetSiteVersion);
                    }
                }
                // Lists are imported for every web, dependency or not, and list items only after
                // all lists and folders of the web exist.
                ImportLists(web);
                ImportWebFolders(web);
                if (web.HasLists && IsIncluded(BRIRERELDeploymentElements.ListItems)) {
                    foreach (BRIRERELListElement list in web.Lists) {
                        ImportListItems(list);
                    }
                }
                if (web.HasFiles && IsIncluded(BRIRERELDeploymentElements.Files)) {
                    ProcessFiles(web);
                }
                // Written last, so a web whose import throws earlier keeps its previous version; a
                // lower or equal source version never lowers the stored one.
                if (sourceSiteVersion > targetSiteVersion) {
                    context.Web.AllProperties["BRIREREL_SiteVersion"] = sourceSiteVersion.ToString(CultureInfo.InvariantCulture);
                    context.Web.Update();
                }
                // Completion is reported only for non-dependency webs with Webs included, the same
                // condition under which the importing notification was raised.
                if (IsIncluded(BRIRERELDeploymentElements.Webs) && !web.IsDependency) {
                    OnElementImported(web, webUrl);
                    SignalWebProgress();
                }
            }

            /// <summary>
            /// For a root web the site collection is created only when Sites are included and it
            /// does not exist yet; an existing one is never overwritten, and its features and audit
            /// settings are then applied. For a subweb a missing web is created, an existing one is
            /// deleted and recreated only when webs are overwritable, and otherwise left as is.
            /// Features, theme, web and regional settings follow in every case, then the web is
            /// marked processed.
            /// </summary>
            private void EnsureWeb(BRIRERELWebElement web) {
                BRIRERELSiteElement parentSite = web.ParentSite;
                BRIRERELUrl siteUrl = MapUrl(parentSite.ServerUrl);
                BRIRERELUrl webUrl = MapUrl(web.ServerUrl);
                BRIRERELContext context;
                if (web.IsRootWeb) {
                    if (IsIncluded(BRIRERELDeploymentElements.Sites)) {
                        if (!SPSite.Exists((Uri)siteUrl)) {
                            CreateSiteCollection(parentSite, web);
                        } else {
                            log.Info("Skipping import of site collection '{0}' - it already exists", new object[] { siteUrl });
                        }
                    }
                    context = GetContext((Url)siteUrl);
                    if (parentSite.HasFeatures && IsIncluded(BRIRERELDeploymentElements.SiteFeatures)) {
                        ActivateSiteFeatures(context.Site, parentSite.Features);
                    }
                    if (parentSite.AuditSettings != null && IsIncluded(BRIRERELDeploymentElements.SiteSettings)) {
                        context.Site.TrimAuditLog = parentSite.AuditSettings.TrimAuditLog;
                        context.Site.AuditLogTrimmingRetention = parentSite.AuditSettings.TrimmingRetention;
                        context.Site.AuditLogTrimmingCallout = parentSite.AuditSettings.TrimmingCallout;
                        SPAudit audit = context.Site.Audit;
                        int auditFlags = parentSite.AuditSettings.Flags;
                        // A flag value of 0 leaves the current audit mask unchanged, while the
                        // trimming values above are assigned regardless; any other value is cast
                        // to SPAuditMaskType and saved with audit.Update.
                        if (auditFlags != 0) {
                            audit.AuditFlags = (SPAuditMaskType)auditFlags;
                            audit.Update();
                        }
                    }
                } else {
                    context = GetContext((Url)siteUrl);
                    SPWeb existingWeb = null;
                    try {
                        // OpenWeb returns an SPWeb whose Exists is false when no web lives at the
                        // path, which is how the three cases below are told apart.
                        existingWeb = context.Site.OpenWeb(webUrl.Path);
                        if (!existingWeb.Exists) {
                            CreateWeb(web);
                        } else if (IsOverwritable(BRIRERELDeploymentElements.Webs)) {
                            log.Info("Overwriting Web site '{0}'", new object[] { existingWeb.Url });
                            existingWeb.Delete();
                            CreateWeb(web);
                        } else {
                            log.Info("Skipping import of Web site '{0}' - it already exists", new object[] { webUrl });
                        }
                    } catch (ArgumentException ex) {
                        throw new BRIRERELImportException(web, ex.Message, ex);
                    } catch (IOException ex) {
                        throw new BRIRERELImportException(web, ex.Message, ex);
                    } catch (SPException ex) {
                        throw new BRIRERELImportException(web, ex.Message, ex);
                    } finally {
                        if (existingWeb != null) {
                            existingWeb.Dispose();
                        }
                    }
                }
                context = GetContext((Url)webUrl);
                if (web.HasFeatures && IsIncluded(BRIRERELDeploymentElements.WebFeatures)) {
                    ActivateWebFeatures(context.Web, web.Features);
                }
                if (!string.IsNullOrEmpty(web.Theme)) {
                    ApplyTheme(context.Site, context.Web, web.Theme);
                }
                ApplyWebSettings(web, context.Web);
                if (web.HasRegionalSettings) {
                    ApplyRegionalSettings(web, context.Web);
                }
                MarkProcessed((Element)web);
            }

            /// <summary>
            /// Applies every managed theme of the site collection whose name equals themeName by
            /// ordinal, case-sensitive comparison; with no match nothing changes, and with several
            /// matches each is applied in turn.
            /// </summary>
            private static void ApplyTheme(SPSite site, SPWeb web, string themeName) {
                foreach (ThmxTheme theme in ThmxTheme.GetManagedThemes(site).Where(t => t.Name == themeName)) {
                    theme.ApplyTo(web, true);
                }
            }

            /// <summary>
            /// Compares each manifest value with the stored one through string.Equals(object), so a
            /// stored value that is not an equal string is replaced, and missing names are added.
            /// Example: stored a=1 with manifest a=1 and b=2 adds and logs only b. The web is
            /// updated once, and only if something changed.
            /// </summary>
            private void ImportWebProperties(BRIRERELWebElement web) {
                BRIRERELUrl webUrl = MapUrl(web.ServerUrl);
                BRIRERELContext context = GetContext((Url)webUrl);
                Hashtable properties = context.Web.AllProperties;
                bool updateRequired = false;
                foreach (BRIRERELPropertyElement property in web.Properties) {
                    bool changed = false;
                    string name = property.Name;
                    string value = property.ValueStr;
                    if (properties.ContainsKey(name)) {
                        object currentValue = properties[name];
                        if (!value.Equals(currentValue)) {
                            properties[name] = value;
                            changed = updateRequired = true;
                        }
                    } else {
                        properties.Add(name, value);
                        changed = updateRequired = true;
                    }
                    if (changed) {
                        log.Info(string.Concat("Setting Web site property: ", name, "=", value), new object[0]);
                    }
                }
                if (updateRequired) {
                    context.Web.Update();
                }
            }

            /// <summary>
            /// A site column whose name already exists on the web is left as it is, not updated
            /// from the manifest; either way the field is marked processed so it is handled once.
            /// New columns are added from the schema XML without joining the default view, with
            /// AddFieldInternalNameHint so the internal name from the schema is used.
            /// </summary>
            private void ImportSiteColumns(BRIRERELWebElement web) {
                BRIRERELUrl webUrl = MapUrl(web.ServerUrl);
                BRIRERELContext context = GetContext((Url)webUrl);
                foreach (BRIRERELFieldElement field in web.Fields) {
                    if (!IsProcessed((Element)field)) {
                        if (SPFieldCollectionExtensions.TryGetField(context.Web.Fields, field.Name) == null) {
                            log.Info("Importing site column '{0}'", new object[] { field.Name });
                            string schemaXml = field.ToSchemaXml();
                            log.Debug("Schema XML:\r\n{0}", new object[] { schemaXml });
                            context.Web.Fields.AddFieldAsXml(schemaXml, false, SPAddFieldOptions.AddFieldInternalNameHint);
                        }
                        MarkProcessed((Element)field);
                    }
                }
            }

            /// <summary>
            /// Fails when no web application matches the mapped URL. The owner must be one of the
            /// manifest's site users; the secondary contact is optional, and when its id is not
            /// found the overload without a secondary contact is used. The returned SPSite is
            /// disposed at once; later steps reach the site collection through GetContext.
            /// </summary>
            [SuppressMessage("SPCAF.Rules.MemoryDisposalGroup", "SPC110211:DisposeSPSiteCreatedBySPSiteCollectionAdd", Justification = "The SPSite object is disposed in finally construct! SPCAF bug?")]
            private void CreateSiteCollection(BRIRERELSiteElement site, BRIRERELWebElement rootWeb) {
                BRIRERELUrl siteUrl = MapUrl(site.ServerUrl);
                log.Info("Creating site collection '{0}'", new object[] { siteUrl });
                SPWebApplication webApplication = SPWebApplication.Lookup((Uri)siteUrl.WebApplicationUrl);
                SPSite newSite;
                if (webApplication == null) {
                    string message = string.Format("Could not find the Web Application '{0}'", siteUrl.WebApplicationUrl);
                    throw new BRIRERELImportException((BRIRERELDeploymentElement)site, message);
                }
                newSite = null;
                try {
                    BRIRERELUserElement owner = site.Users.GetByID(site.Owner);
                    BRIRERELUserElement secondaryContact;
                    if (owner == null) {
                        string message = string.Format("The site collection owner siteUser with id '{0}' is not defined in the manifest", site.Owner);
                        throw new BRIRERELImportException((BRIRERELDeploymentElement)site, message);
                    }
                    secondaryContact = site.Users.GetByID(site.SecondaryContact);
                    if (secondaryContact == null) {
                        newSite = webApplication.Sites.Add(siteUrl.Path, rootWeb.Title, rootWeb.Description, (uint)rootWeb.Language, rootWeb.Template, owner.Login, owner.Name, owner.Email);
                    } else {
                        newSite = webApplication.Sites.Add(siteUrl.Path, rootWeb.Title, rootWeb.Description, (uint)rootWeb.Language, rootWeb.Template, owner.Login, owner.Name, owner.Email, secondaryContact.Login, secondaryContact.Name, secondaryContact.Email);
                    }
                } finally {
                    if (newSite != null) {
                        newSite.Dispose();
                    }
                }
            }

            /// <summary>
            /// The parent web must already exist, since the new web is added to the parent
            /// context's Webs with the last URL segment as its name. False for useUniquePermissions
            /// makes it inherit the parent's permissions, and false for convertIfThere means an
            /// existing folder at that path is not converted. The returned SPWeb is disposed at
            /// once.
            /// </summary>
            private void CreateWeb(BRIRERELWebElement web) {
                BRIRERELUrl webUrl = MapUrl(web.ServerUrl);
                log.Info("Creating Web site '{0}'", new object[] { webUrl });
                BRIRERELUrl parentUrl = webUrl.Parent;
                string webName = webUrl.LastSegment;
                SPWeb newWeb = null;
                try {
                    newWeb = GetContext((Url)parentUrl).Web.Webs.Add(webName, web.Title, web.Description, (uint)web.Language, web.Template, false, false);
                } finally {
                    if (newWeb != null) {
                        newWeb.Dispose();
                    }
                }
            }

            /// <summary>
            /// Only values that differ are written, and Update runs once if anything changed.
            /// AnonymousState applies only when the manifest has one. A Locale of 0 or less keeps
            /// the web's locale; for example manifest 1031 on a web at 1033 sets the locale to new
            /// CultureInfo(1031).
            /// </summary>
            private void ApplyWebSettings(BRIRERELWebElement web, SPWeb targetWeb) {
                bool updateRequired = false;
                if (web.AnonymousState.HasValue) {
                    if (web.AnonymousState.Value != targetWeb.AnonymousState) {
                        log.Debug("SPWeb.AnonymousState = {0}", new object[] { web.AnonymousState.Value });
                        targetWeb.AnonymousState = web.AnonymousState.Value;
                        updateRequired = true;
                    }
                }
                if (web.Locale > 0 && targetWeb.Locale.LCID != web.Locale) {
                    log.Debug("SPWeb.Locale = {0}", new object[] { web.Locale });
                    targetWeb.Locale = new CultureInfo(web.Locale);
                    updateRequired = true;
                }
                if (updateRequired) {
                    log.Debug("Updating settings for the site '{0}'", new object[] { targetWeb.Url });
                    targetWeb.Update();
                }
            }

            /// <summary>
            /// Collation below 0 and FirstDayOfWeek Undefined mean not set and are skipped, while
            /// Time24 has no such value and is always made to match the manifest. For example, a
            /// target with Time24 false and a source with Time24 true flips it and triggers a
            /// single Update.
            /// </summary>
            private void ApplyRegionalSettings(BRIRERELWebElement web, SPWeb targetWeb) {
                bool updateRequired = false;
                BRIRERELRegionalSettingsElement source = web.RegionalSettings;
                SPRegionalSettings target = targetWeb.RegionalSettings;
                if (source.Collation >= 0 && source.Collation != target.Collation) {
                    target.Collation = source.Collation;
                    updateRequired = true;
                }
                if (source.Time24 != target.Time24) {
                    target.Time24 = source.Time24;
                    updateRequired = true;
                }
                if (source.FirstDayOfWeek != BRIRERELDayOfWeek.Undefined && (uint)source.FirstDayOfWeek != target.FirstDayOfWeek) {
                    target.FirstDayOfWeek = (uint)source.FirstDayOfWeek;
                    updateRequired = true;
                }
                if (updateRequired) {
                    log.Debug("Updating regional web settings on the site '{0}'", new object[] { targetWeb.Url });
                    targetWeb.Update();
                }
            }

            /// <summary>
            /// Activates each manifest feature that is not yet active on the site collection. An
            /// InvalidOperationException from activation is reported as a warning and logged, and
            /// the loop moves on to the next feature; any other exception propagates out of the
            /// method.
            /// </summary>
            [SuppressMessage("SPCAF.Rules.BestPracticesGroup", "SPC052101:DoNotActivateFeaturesViaAPI", Justification = "By design - core functionality of the deployment framework. This part is NOT used by CopyMove")]
            private void ActivateSiteFeatures(SPSite site, IEnumerable<BRIRERELFeatureElement> features) {
                foreach (BRIRERELFeatureElement feature in features) {
                    if (site.Features[feature.DefinitionId] == null) {
                        try {
                            log.Debug("Activating site collection feature '{0}'", new object[] { feature.DefinitionId });
                            site.Features.Add(feature.DefinitionId);
                        } catch (InvalidOperationException ex) {
                            SignalWarning(feature, ex.Message, null);
                            log.Warn(ex.Message, new object[0]);
                        }
                    }
                }
            }

            /// <summary>
            /// Same rules as ActivateSiteFeatures, applied to the web's feature collection.
            /// </summary>
            [SuppressMessage("SPCAF.Rules.BestPracticesGroup", "SPC052101:DoNotActivateFeaturesViaAPI", Justification = "By design - core functionality of the deployment framework. This part is NOT used by CopyMove")]
            private void ActivateWebFeatures(SPWeb web, IEnumerable<BRIRERELFeatureElement> features) {
                foreach (BRIRERELFeatureElement feature in features) {
                    if (web.Features[feature.DefinitionId] == null) {
                        try {
                            log.Debug("Activating Web site feature '{0}'", new object[] { feature.DefinitionId });
                            web.Features.Add(feature.DefinitionId);
                        } catch (InvalidOperationException ex) {
                            SignalWarning(feature, ex.Message, null);
                            log.Warn(ex.Message, new object[0]);
                        }
                    }
                }
            }
        }
    }
}
