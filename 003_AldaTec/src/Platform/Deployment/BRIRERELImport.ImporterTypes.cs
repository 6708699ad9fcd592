/*
 * Loads a deployment manifest from an XML file and feeds its elements to visitor-based import
 * processors, together with the helper types those processors use while importing.
 * DeploymentLoader reads the file at FileLocation and signals the parsed manifest, and
 * DeploymentProcessor dispatches each element to its matching Visit overload through Accept.
 * Import code raises ElementImporting before an element and ElementImported after it, and every
 * reported URL is also recorded. ObjectModelImporter adds permission checks against an optional
 * context user, a map of processed element ids, flag tests against the settings masks, lazily
 * built caches of fields, content types, term sets, lookup values and startable workflows, and
 * Step subclasses that hold an object and apply a setting to it when Execute is called.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Navigation;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Workflow;
using Microsoft.Office.DocumentManagement.DocumentSets;
using Microsoft.SharePoint.Publishing;
using Microsoft.SharePoint.Taxonomy;
using AldaTec.ComponentModel;
using AldaTec.Common;
using AldaTec.Diagnostics;
using AldaTec.Platform.Deployment.Model;
using AldaTec.Platform.Extensions;

namespace AldaTec.Platform.Deployment
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// Provides entry point for SharePoint object and data deployment
    /// </summary>
    public partial class BRIRERELImport : BRIRERELDeployment
    {
        /// <summary>
        /// Provides means to import a SharePoint deployment stored as a file
        /// </summary>
        private class DeploymentLoader : ManifestReader
        {
            /// <summary>
            /// The loader keeps no state of its own; the file path is read from FileLocation each
            /// time Process runs.
            /// </summary>
            public DeploymentLoader()
            {
            }

            /// <summary>
            /// The element argument is ignored: the whole manifest is read from FileLocation and
            /// handed on as a single element, and the return value is false once cancellation has
            /// been requested, so the caller stops.
            /// </summary>
            internal override bool Process(object element)
            {
                var manifest = LoadFromFile(FileLocation);
                SignalElementReady(manifest);
                return !CancelRequested;
            }

            /// <summary>
            /// Parses the file into a manifest object inside a using block, so the reader is
            /// disposed whether or not Create succeeds, and the manifest is returned only after
            /// that.
            /// </summary>
            private static BRIRERELDeploymentManifest LoadFromFile(string fileName)
            {
                BRIRERELDeploymentManifest manifest;
                // The file is opened read-only; FileMode.Open throws if the file does not exist,
                // and the exception reaches the caller of Process.
                using (var reader = new XmlTextReader(new FileStream(fileName, FileMode.Open, FileAccess.Read)))
                {
                    // With no resolver, DTDs and external entities referenced by the manifest are
                    // not fetched from disk or the network while reading.
                    reader.XmlResolver = null;
                    manifest = BRIRERELDeploymentManifest.Create(reader);
                }

                return manifest;
            }
        }

        /// <summary>
        /// Defines a set of visitor methods for each of SharePoint
        /// object used for a SharePoint deployment (import)
        /// </summary>
        private abstract partial class DeploymentProcessor : BRIRERELDeployment.DeploymentProcessor, ISPPDeploymentElementVisitor, IElementVisitor
        {
            /// <summary>
            /// Include and overwrite masks consulted by every import decision; fixed for the
            /// processor's lifetime.
            /// </summary>
            private readonly BRIRERELImportSettings _settings;
            /// <summary>
            /// Receives the URL passed to either OnElementImported overload, whether or not anyone
            /// subscribes to the event.
            /// </summary>
            private readonly BRIRERELUrlList _processedUrLs;

            /// <summary>
            /// Initializes a new instance of the DeploymentProcessor class.
            /// </summary>
            /// <param name="settings">
            /// Instructs the import process whether the element has to be imported and whether the existing elements
            /// have to be updated
            /// </param>
            protected DeploymentProcessor(BRIRERELImportSettings settings)
            {
                // Settings are stored as given; a null value is not rejected here and only fails
                // when a member is first read.
                _settings = settings;
                // Each processor starts with its own empty URL list, so URLs are not shared
                // between processors.
                _processedUrLs = new BRIRERELUrlList();
            }

            /// <summary>
            /// Gets deployment instructions
            /// </summary>
            internal BRIRERELImportSettings Settings
            {
                // Read-only access to the settings passed to the constructor; there is no setter,
                // so the masks cannot change mid-import.
                get
                {
                    return _settings;
                }
            }

            /// <summary>
            /// Dispatches a deployment item to a visitor
            /// </summary>
            /// <param name="element">The object to be deployed</param>
            /// <returns>True - to continue import, false - to cancel import</returns>
            internal override bool Process(object element)
            {
                ((BRIRERELDeploymentElement)element).Accept(this, null);
                // Accept has already routed the element to the matching Visit overload with a null
                // context; the result tells the dispatching loop whether to keep sending elements.
                // Anything that is not a BRIRERELDeploymentElement fails the cast above with
                // InvalidCastException.
                return !CancelRequested;
            }

            /// <summary>
            /// Occurs for each imported SharePoint element
            /// </summary>
            public event EventHandler<BRIRERELImportEventArgs> ElementImported;

            /// <summary>
            /// Occurs right before element is going to be imported
            /// </summary>
            public event EventHandler<BRIRERELImportEventArgs> ElementImporting;

            /// <summary>
            /// Notifies clients that an element has been deployed
            /// </summary>
            /// <param name="element">The manifest element that has been imported</param>
            /// <param name="url">The location where the element is now deployed</param>
            /// <remarks>
            /// Subscribes to this event to track what elements have been deployed.
            /// This information can be used for subsequent element deployment.
            /// </remarks>
            protected void OnElementImported(BRIRERELDeploymentElement element, BRIRERELUrl url)
            {
                // The URL is recorded before subscribers are notified, so a handler that reads the
                // processed list already sees this element.
                _processedUrLs.Add(url);
                // Event arguments are built only when there is at least one subscriber.
                if (ElementImported != null)
                {
                    // This overload carries no imported objects; the other overload adds them to
                    // the arguments.
                    BRIRERELImportEventArgs args = new BRIRERELImportEventArgs(element, url);
                    ElementImported(this, args);
                }
            }

            /// <summary>
            /// Notifies clients that an element has been deployed, with the objects it became
            /// </summary>
            protected void OnElementImported(BRIRERELDeploymentElement element, BRIRERELImportedElement imported, BRIRERELUrl url)
            {
                // Same recording rule as the two-argument overload: the URL is stored first, then
                // subscribers get the element, its imported objects and the URL.
                _processedUrLs.Add(url);
                if (ElementImported != null)
                {
                    ElementImported(this, new BRIRERELImportEventArgs(element, imported, url));
                }
            }

            /// <summary>
            /// Forwards with a null imported value, so ElementImporting handlers must allow
            /// Imported to be null.
            /// </summary>
            protected void OnElementImporting(BRIRERELDeploymentElement element, BRIRERELUrl url)
            {
                OnElementImporting(element, null, url);
            }

            protected void OnElementImporting(BRIRERELDeploymentElement element, BRIRERELImportedElement imported, BRIRERELUrl url)
            {
                // Unlike OnElementImported, nothing is recorded here; a URL only becomes processed
                // once the element has been imported.
                if (ElementImporting != null)
                {
                    var args = new BRIRERELImportEventArgs(element, imported, url);
                    ElementImporting(this, args);
                }
            }

            /// <summary>
            /// Default visit of the manifest root does nothing; derived processors override it to
            /// act before or around the manifest's elements.
            /// </summary>
            public virtual void Visit(BRIRERELDeploymentManifest manifest, object context)
            {
            }
        }

        private partial class ObjectModelImporter : DeploymentProcessor
        {
            /// <summary>
            /// Resolves the user the import runs on behalf of
            /// </summary>
            private SPUser GetContextUser(DeploymentContext context)
            {
                // The user is looked up once and kept in user until ResetCache clears it. If
                // ContextUser is empty, user stays null, and the permission checks then treat the
                // import as unrestricted.
                if (user == null && !string.IsNullOrEmpty(Settings.ContextUser))
                {
                    // Lookup happens only while user is still null, so a login that failed to
                    // resolve is retried on every later call.
                    string loginName = Settings.ContextUser;
                    SPWeb rootWeb = null;
                    try
                    {
                        // With a web in context its AllUsers collection is searched; otherwise the
                        // site collection's top web is opened by server-relative URL just for the
                        // lookup.
                        if (context.Web != null)
                        {
                            // A login that cannot be resolved ends in one of the two catch blocks
                            // below, which leave user null.
                            user = context.Web.AllUsers[loginName];
                        }
                        else
                        {
                            // This web is opened here and is therefore disposed in the finally
                            // block; context.Web belongs to the context and is left open.
                            rootWeb = context.Site.OpenWeb(context.Site.ServerRelativeUrl);
                            user = rootWeb.AllUsers[loginName];
                        }
                    }
                    catch (ArgumentException ae)
                    {
                        // Resolution failures are logged and passed on as warnings instead of
                        // stopping the import; the element argument is null because the failure
                        // belongs to no single element.
                        log.Warn(ae.Message, ae);
                        SignalWarning(null, ae.Message, null);
                    }
                    catch (SPException spe)
                    {
                        log.Warn(spe.Message, spe);
                        SignalWarning(null, spe.Message, null);
                    }
                    finally
                    {
                        // rootWeb is only non-null when this method opened it, so the web from the
                        // context is never disposed here.
                        if (rootWeb != null)
                        {
                            rootWeb.Dispose();
                        }
                    }
                }

                // May return null, either because no context user is configured or because
                // resolution failed; callers tell the two apart by checking Settings.ContextUser.
                return user;
            }

            private SPBasePermissions GetEffectivePermissions(DeploymentContext context)
            {
                // FullMask is the default, so an import with no configured context user passes
                // every permission check. A configured user that cannot be resolved gets no rights.
                SPBasePermissions permissions = SPBasePermissions.FullMask;
                SPUser user = GetContextUser(context);
                if (user != null)
                {
                    // For a resolved user the rights come from the context, for example a user
                    // with read-only rights gets a mask that lacks the edit bits.
                    permissions = context.GetUserEffectivePermissions(user);
                }
                else if (!string.IsNullOrEmpty(Settings.ContextUser))
                {
                    // Example: ContextUser is set to a login that is not in AllUsers, so
                    // GetContextUser returns null and every HasPermissions check against EmptyMask
                    // fails.
                    permissions = SPBasePermissions.EmptyMask;
                }

                return permissions;
            }

            private bool HasPermissions(DeploymentContext context, SPListItem item, SPBasePermissions permissions)
            {
                SPBasePermissions effective;
                SPUser user = GetContextUser(context);
                // Unique permissions on the item are checked only when there is a resolved user.
                // Without one, this goes through GetEffectivePermissions, which returns FullMask
                // only when no context user is configured.
                if (user != null && item != null && item.HasUniqueRoleAssignments)
                {
                    // An item that breaks inheritance is checked against its own role assignments
                    // for the user's login rather than the context's rights.
                    effective = item.GetUserEffectivePermissions(user.LoginName);
                }
                else
                {
                    effective = GetEffectivePermissions(context);
                }

                // All requested bits must be present. Example: asking for ViewListItems plus
                // EditListItems when the effective mask holds only ViewListItems gives a partial
                // intersection, which differs from the request, so the result is false.
                return (effective & permissions) == permissions;
            }

            private void MarkProcessed(Element element)
            {
                // Marks the element with an empty string when no imported object needs to be
                // remembered.
                MarkProcessed(element, string.Empty);
            }

            private void MarkProcessed(Element element, object value)
            {
                // The first value stored for an element id wins; marking again neither throws nor
                // replaces the stored value.
                if (!importedObjects.ContainsKey(element.ElementId))
                {
                    importedObjects.Add(element.ElementId, value);
                }
            }

            private bool IsProcessed(Element element)
            {
                // Only the element id is checked, so an element marked with an empty string counts
                // as processed just as one with a real value.
                return importedObjects.ContainsKey(element.ElementId);
            }

            private bool IsIncluded(BRIRERELDeploymentElements elements)
            {
                // True when any requested flag is present. Example: asking for two flags where
                // only one is in IncludeElements still returns true.
                return (Settings.IncludeElements & elements) != 0;
            }

            private bool IsOverwritable(BRIRERELDeploymentElements elements)
            {
                // Same any-flag rule against OverwriteElements; asking for no flags at all always
                // returns false.
                return (Settings.OverwriteElements & elements) != 0;
            }

            private bool IsNewerVersion(BRIRERELDeploymentElement element)
            {
                int version;
                // The check is true only when targetSiteVersion is below sourceSiteVersion and the element's version parses as an
                // int greater than targetSiteVersion. For example, with targetSiteVersion = 3 and sourceSiteVersion = 5, version "4" is newer,
                // "3" is not, and a non-numeric version is never newer.
                return targetSiteVersion < sourceSiteVersion && int.TryParse(element.ElementVersion, out version) && version > targetSiteVersion;
            }

            private void ResetCache()
            {
                // Drops the cached users, groups, content type ids and resolved context user so
                // the next lookups query SharePoint again; importedObjects is not cleared, so
                // processed elements stay marked.
                users.Clear();
                groups.Clear();
                contentTypeIds.Clear();
                user = null;
            }

            /// <summary>
            /// Immutable record of a web id, a reference-link id and a URL, as stored in
            /// ReferenceLinkerCollection.
            /// </summary>
            private class StepParameter
            {
                private readonly Guid _webId;
                private readonly Guid _reflinkId;
                private readonly string _url;

                internal StepParameter(Guid webId, Guid reflinkId, string url)
                {
                    _webId = webId;
                    _reflinkId = reflinkId;
                    _url = url;
                }

                internal Guid WebId
                {
                    get { return _webId; }
                }

                internal Guid ReflinkId
                {
                    get { return _reflinkId; }
                }

                internal string Url
                {
                    get { return _url; }
                }
            }

            /// <summary>
            /// Plain list of StepParameter entries searched linearly; nothing prevents two entries
            /// with the same web id or reference-link id.
            /// </summary>
            private class ReferenceLinkerCollection : List<StepParameter>
            {
                internal ReferenceLinkerCollection()
                {
                }

                internal void Add(Guid webId, Guid reflinkId, string url)
                {
                    // Wraps the three values in a new StepParameter and appends it to the end of
                    // the list.
                    this.Add(new StepParameter(webId, reflinkId, url));
                }

                internal StepParameter GetByWebId(Guid id)
                {
                    // Returns the first entry with a matching web id, or null when there is none.
                    foreach (var parameter in this)
                    {
                        if (parameter.WebId == id)
                        {
                            return parameter;
                        }
                    }

                    return null;
                }

                internal StepParameter GetByReflinkId(Guid id)
                {
                    // Same first-match rule as GetByWebId, keyed on the reference-link id.
                    foreach (var parameter in this)
                    {
                        if (parameter.ReflinkId == id)
                        {
                            return parameter;
                        }
                    }

                    return null;
                }

                internal bool RemoveByWebId(Guid id)
                {
                    // Only the first matching entry is removed; the method returns immediately
                    // after Remove, so the enumeration never continues over the modified list,
                    // which would otherwise throw InvalidOperationException.
                    foreach (var parameter in this)
                    {
                        if (parameter.WebId == id)
                        {
                            return Remove(parameter);
                        }
                    }

                    // False means no entry had that web id and the list is unchanged.
                    return false;
                }
            }

            /// <summary>
            /// Binds a site, web, list and folder to a content database helper. The field, content type,
            /// term store and workflow helpers are each built on first use and then reused for the
            /// lifetime of this context.
            /// </summary>
            private class DeploymentContext : BRIRERELContext
            {
                /// <summary>
                /// Given at construction and exposed unchanged; the context does not create or
                /// dispose it.
                /// </summary>
                private readonly Workflow.ContentDatabaseHelper _contentDatabaseHelper;
                /// <summary>
                /// Each of these four fields stays null until its property is first read, then
                /// keeps the built object for the life of the context.
                /// </summary>
                private GenericFieldCollection _annotationFields;
                private ContentTypeCollection _annotationContentTypes;
                private TermStoreRepository _termStores;
                private SPWorkflowAssociation[] _startableWorkflows;

                /// <summary>
                /// Site, web, list and folder go to the base context; the remaining base arguments
                /// are null.
                /// </summary>
                internal DeploymentContext(Workflow.ContentDatabaseHelper contentDatabaseHelper, SPSite site, SPWeb web, SPList list, SPFolder folder)
                    : base(null, null, site, web, list, folder, null)
                {
                    _contentDatabaseHelper = contentDatabaseHelper;
                }

                internal Workflow.ContentDatabaseHelper ContentDatabaseHelper
                {
                    get
                    {
                        return _contentDatabaseHelper;
                    }
                }

                internal GenericFieldCollection AnnotationFields
                {
                    get
                    {
                        // Built from Web on first access; later reads return the same collection
                        // and its cached fields.
                        if (_annotationFields == null)
                        {
                            _annotationFields = new GenericFieldCollection(Web);
                        }

                        return _annotationFields;
                    }
                }
                internal ContentTypeCollection AnnotationContentTypes
                {
                    get
                    {
                        // Same lazy pattern as AnnotationFields, caching content types visible
                        // from Web.
                        if (_annotationContentTypes == null)
                        {
                            _annotationContentTypes = new ContentTypeCollection(Web);
                        }

                        return _annotationContentTypes;
                    }
                }

                internal TermStoreRepository TermStores
                {
                    get
                    {
                        // One term store repository per context, bound to the context's site, so
                        // term sets loaded through it are reused across elements.
                        if (_termStores == null)
                        {
                            _termStores = new TermStoreRepository(Site);
                        }

                        return _termStores;
                    }
                }

                internal SPWorkflowAssociation[] StartableWorkflows
                {
                    get
                    {
                        // The array is computed once; an empty array is also kept, so a context
                        // without a list does not search again.
                        if (_startableWorkflows == null)
                        {
                            _startableWorkflows = GetStartableWorkflows();
                        }

                        return _startableWorkflows;
                    }
                }

                private SPWorkflowAssociation[] GetStartableWorkflows()
                {
                    // Collects associations that are both enabled and set to start when an item is
                    // created, first from the list itself, then from each of the list's content
                    // types.
                    var buffer = new List<SPWorkflowAssociation>();
                    // With no list in context the result is an empty array rather than null.
                    if (List != null)
                    {
                        foreach (SPWorkflowAssociation association in List.WorkflowAssociations)
                        {
                            if (association.Enabled && association.AutoStartCreate)
                            {
                                buffer.Add(association);
                            }
                        }

                        foreach (SPContentType contentType in List.ContentTypes)
                        {
                            foreach (SPWorkflowAssociation association in contentType.WorkflowAssociations)
                            {
                                if (association.Enabled && association.AutoStartCreate)
                                {
                                    buffer.Add(association);
                                }
                            }
                        }
                    }

                    return buffer.ToArray();
                }
            }

            /// <summary>
            /// Provides a convenient method of obtaining a fields in scope
            /// without a need to re-create a fields collection
            /// </summary>
            private class GenericFieldCollection
            {
                SPWeb _web;
                IDictionary<String, SPField> _cachedFields;

                /// <summary>
                /// Initializes a new instance of the GenericFieldCollection class.
                /// </summary>
                /// <param name="web">The web object used to build and maintain fields inventory</param>
                internal GenericFieldCollection(SPWeb web)
                {
                    _web = web;
                }

                [System.Runtime.CompilerServices.IndexerName("Item")]
                internal SPField this[string name]
                {
                    // Lookup is case-insensitive because both stored and requested names are
                    // lowercased; a null name throws NullReferenceException at ToLower.
                    get
                    {
                        LoadFields();
                        string key = name.ToLower();
                        // Unknown names give null rather than an exception.
                        return _cachedFields.ContainsKey(key) ? _cachedFields[key] : null;
                    }
                }

                internal void Reset()
                {
                    // Empties the cached fields if they were ever loaded; does nothing before the
                    // first lookup.
                    if (_cachedFields != null)
                    {
                        _cachedFields.Clear();
                    }
                }

                private void LoadFields()
                {
                    // Fields are gathered once, on the first indexer call, not in the constructor.
                    if (_cachedFields == null)
                    {
                        _cachedFields = new Dictionary<string, SPField>();
                        CacheFields(_web);
                    }
                }

                private void CacheFields(SPWeb web)
                {
                    // Fields are keyed by lowercased internal name; a name already cached from a
                    // lower web is not replaced.
                    foreach (SPField field in web.Fields)
                    {
                        string key = field.InternalName.ToLower();
                        if (!_cachedFields.ContainsKey(key))
                        {
                            _cachedFields.Add(key, field);
                        }
                    }

                    // Walks up through parent webs to the root, so the nearest web wins. Example:
                    // a subweb and the root both define "status", and the subweb's field is the
                    // one returned.
                    if (!web.IsRootWeb)
                    {
                        CacheFields(web.ParentWeb);
                    }
                }
            }

            /// <summary>
            /// Provides a convenient method of obtaining a content types in scope
            /// without a need to re-create a content type collection
            /// </summary>
            private class ContentTypeCollection
            {
                SPWeb _web;
                IDictionary<String, SPContentType> _cachedContentTypes;

                /// <summary>
                /// Initializes a new instance of the ContentTypeCollection class.
                /// </summary>
                /// <param name="web">The web object used to build and maintain content type inventory</param>
                internal ContentTypeCollection(SPWeb web)
                {
                    _web = web;
                }

                /// <summary>
                /// Exposes the indexer under the metadata name Item, as GenericFieldCollection
                /// does.
                /// </summary>
                [System.Runtime.CompilerServices.IndexerName("Item")]
                internal SPContentType this[string name]
                {
                    get
                    {
                        // Content types are keyed by lowercased display name, not by id, so
                        // lookups are case-insensitive.
                        LoadContentTypes();
                        string key = name.ToLower();
                        return _cachedContentTypes.ContainsKey(key) ? _cachedContentTypes[key] : null;
                    }
                }

                internal void Reset()
                {
                    // Clears any loaded content types; a collection that was never read is left as
                    // it is.
                    if (_cachedContentTypes != null)
                    {
                        _cachedContentTypes.Clear();
                    }
                }

                private void LoadContentTypes()
                {
                    // Loaded on the first indexer call and then reused.
                    if (_cachedContentTypes == null)
                    {
                        _cachedContentTypes = new Dictionary<string, SPContentType>();
                        CacheContentTypes(_web);
                    }
                }

                private void CacheContentTypes(SPWeb web)
                {
                    // A name already cached from a lower web is kept, so the nearest web's content
                    // type shadows one with the same name higher up.
                    foreach (SPContentType contentType in web.ContentTypes)
                    {
                        string key = contentType.Name.ToLower();
                        if (!_cachedContentTypes.ContainsKey(key))
                        {
                            _cachedContentTypes.Add(key, contentType);
                        }
                    }

                    // Recursion stops at the root web of the site collection.
                    if (!web.IsRootWeb)
                    {
                        CacheContentTypes(web.ParentWeb);
                    }
                }
            }

            private class LookupRemapper
            {
                /// <summary>
                /// Caching lookup values helps to avoid excessive site retrievals.
                /// Without this dictionary caching we would need to retrieve the same site multiple times
                /// since lookup fields often have a lot of items pointing to a small number of sites.
                /// </summary>
                Dictionary<string, string> _lookupValueCache;

                internal LookupRemapper()
                {
                    // Keys are compared with the default ordinal, case-sensitive comparer.
                    _lookupValueCache = new Dictionary<String, string>();
                }

                internal string FromId(DeploymentContext context, SPFieldLookup lookupField, int id)
                {
                    string result = null;
                    SPWeb web = null;
                    bool disposable = false;

                    try
                    {
                        // Cache key combines the lookup list and the source id. Example: id 7 on
                        // that list gives the list value followed by "_ID7".
                        string lookupId = lookupField.LookupList + "_ID" + id;
                        if (!_lookupValueCache.TryGetValue(lookupId, out result))
                        {
                            // The context's web is reused when the lookup targets it; any other
                            // web is opened here and marked for disposal.
                            if (lookupField.LookupWebId == context.Web.ID)
                            {
                                web = context.Web;
                            }
                            else
                            {
                                web = context.Site.OpenWeb(lookupField.LookupWebId);
                                disposable = true;
                            }

                            Guid listID = new Guid(lookupField.LookupList);
                            var list = web.Lists[listID];
                            var item = list.GetItemById(id);
                            var field = list.Fields.TryGetField(lookupField.LookupField);
                            // The value is read from the list's configured lookup field of the
                            // item with that id.
                            object fieldValue = item[field.Id];

                            if (fieldValue != null)
                            {
                                // The result uses the lookup format "id;#value", for example
                                // "7;#North". Null values are not cached, so such ids are looked
                                // up again on each call.
                                result = item.ID + ";#" + fieldValue;
                                _lookupValueCache.Add(lookupId, result);
                            }
                        }
                    }
                    catch (ArgumentException) { }
                    catch (IOException) { }
                    catch (SPException) { }
                    finally
                    {
                        // Only a web this method opened is disposed; the context's web stays open.
                        if (disposable && web != null)
                        {
                            web.Dispose();
                        }
                    }

                    return result;
                }

                internal string FromValue(DeploymentContext context, SPFieldLookup lookupField, string value)
                {
                    string result = null;
                    SPWeb web = null;
                    bool disposable = false;

                    try
                    {
                        // Cache key is the lookup list plus the raw incoming value, so "12;#North"
                        // and "North" are cached separately even though both search for North.
                        string lookupId = lookupField.LookupList + "_" + value;
                        if (!_lookupValueCache.TryGetValue(lookupId, out result))
                        {
                            if (lookupField.LookupWebId == context.Web.ID)
                            {
                                web = context.Web;
                            }
                            else
                            {
                                web = context.Site.OpenWeb(lookupField.LookupWebId);
                                disposable = true;
                            }

                            Guid listId = new Guid(lookupField.LookupList);
                            SPList list = web.Lists[listId];
                            string lookupValue = value;

                            // A value in "id;#text" form is reduced to its text. Example:
                            // "12;#North" splits into "12" and "North", and "North" is searched; a
                            // plain "North" has one part and is used unchanged.
                            string[] values = value.Split(new string[] { ";#" }, StringSplitOptions.RemoveEmptyEntries);
                            if (values.Length > 1)
                            {
                                lookupValue = values[1];
                            }

                            // Encoding keeps characters such as & or < from breaking the CAML XML
                            // built below.
                            lookupValue = SPEncode.HtmlEncode(lookupValue);
                            // Fetches at most one item whose lookup field equals the text,
                            // returning only its ID and that field.
                            SPQuery query = new SPQuery
                            {
                                RowLimit = 1,
                                ViewFields = string.Format("<FieldRef Name=\"ID\"/><FieldRef Name=\"{0}\"/>", lookupField.LookupField),
                                Query = string.Format(
                                    "<Where><Eq><FieldRef Name=\"{0}\"/><Value Type=\"Text\">{1}</Value></Eq></Where>",
                                    lookupField.LookupField,
                                    lookupValue)
                            };

                            SPListItemCollection items = list.GetItems(query);
                            // With no match the result stays null and nothing is cached.
                            if (items.Count > 0)
                            {
                                SPListItem item = items[0];
                                // The ID and the lookup field are read by name, not by position.
                                int itemId = item.ID;
                                object itemValue = item[lookupField.LookupField];
                                if (itemValue != null)
                                {
                                    // The returned id is the target item's id, so a source
                                    // reference such as "12;#North" can become "31;#North" in the
                                    // target list.
                                    result = itemId + ";#" + itemValue;
                                    _lookupValueCache.Add(lookupId, result);
                                }
                            }
                        }
                    }
                    catch (ArgumentException) { }
                    catch (IOException) { }
                    catch (SPException) { }
                    finally
                    {
                        if (disposable && web != null)
                        {
                            web.Dispose();
                        }
                    }

                    // Null means no match, a null field value or a swallowed failure; callers
                    // cannot tell which.
                    return result;
                }
            }

            private class TermStoreRepository
            {
                readonly SPSite _site;
                /// <summary>
                /// Term sets are cached by id, including null when none was found, so a missing
                /// term set is searched and logged only once.
                /// </summary>
                readonly IDictionary<Guid, TermRepository> _cache;
                readonly ILog _log = LogManager.GetLogger();

                internal TermStoreRepository(SPSite site)
                {
                    _site = site;
                    _cache = new Dictionary<Guid, TermRepository>();
                }

                internal TermRepository Get(Guid key)
                {
                    TermRepository result;
                    if (!_cache.TryGetValue(key, out result))
                    {
                        // A cache miss opens a taxonomy session for the site and tries each term
                        // store in turn.
                        _log.Debug("Loading taxonomy term set '{0}' for site collection '{1}'", key, _site.Url);
                        var session = new TaxonomySession(_site);
                        foreach (TermStore store in session.TermStores)
                        {
                            // The first term store containing the term set wins; later stores are
                            // not searched.
                            TermSet termSet = store.GetTermSet(key);
                            if (termSet != null)
                            {
                                result = new TermRepository(termSet);
                                break;
                            }
                        }

                        // A term set found in no store is logged as an error but not thrown;
                        // callers receive null.
                        if (result == null)
                        {
                            _log.Error("Failed to load taxonomy term set '{0}'. Check that the Web application has sufficient access to the Metadata Service Application.", key);
                        }

                        _cache.Add(key, result);
                    }

                    return result;
                }
            }

            private class TermRepository
            {
                readonly TermSet _termSet;
                /// <summary>
                /// Terms cached by lookup key and language, so the same term is built once per
                /// language.
                /// </summary>
                readonly IDictionary<string, TermInfo> _terms;
                readonly ILog _log = LogManager.GetLogger();

                internal TermRepository(TermSet termSet)
                {
                    _termSet = termSet;
                    _terms = new Dictionary<string, TermInfo>();
                }

                internal TermInfo Get(Guid key, uint language)
                {
                    // Key is the term id in 32-digit form without dashes, an underscore and the
                    // language, for example the digits followed by "_1033".
                    string code = key.ToString("N") + "_" + language;
                    TermInfo result;
                    if (_terms.TryGetValue(code, out result))
                    {
                        return result;
                    }

                    // Only terms that exist are cached; an unknown id returns null and is looked
                    // up again next time.
                    Term term = _termSet.GetTerm(key);
                    if (term != null)
                    {
                        TermInfo localization = BuildTerm(term, language);
                        _terms.Add(code, localization);
                        _log.Debug("Loaded the term '{0}' by id '{1}'", term.Name, key);
                        return localization;
                    }

                    return null;
                }

                internal TermInfo Get(string path, uint language)
                {
                    // The name-based key is the given text plus "_" and the language; it shares
                    // the dictionary with id keys but cannot collide with a 32-digit key unless
                    // the text is one.
                    string code = path + "_" + language;
                    TermInfo result;
                    if (_terms.TryGetValue(code, out result))
                    {
                        return result;
                    }

                    // When several terms match, the first enumerated term is built, cached and
                    // returned; an empty result returns null without caching.
                    var termsByName = _termSet.GetTerms(path, true);
                    foreach (Term term in termsByName)
                    {
                        TermInfo localization = BuildTerm(term, language);
                        _terms.Add(code, localization);
                        _log.Debug("Loaded term '{0}' by name '{1}'", term.Name, path);
                        return localization;
                    }

                    return null;
                }

                private static TermInfo BuildTerm(Term term, uint language)
                {
                    string localValue = null;
                    // The loop does not stop at a match, so when several labels share the language
                    // the last one enumerated wins.
                    foreach (Label label in term.Labels)
                    {
                        if (label.Language == language)
                        {
                            localValue = label.Value;
                        }
                    }

                    // A term with no usable label in that language falls back to its default name.
                    if (string.IsNullOrEmpty(localValue))
                    {
                        localValue = term.Name;
                    }

                    return new TermInfo(term.Id, term.Name, localValue);
                }
            }

            /// <summary>
            /// Immutable pairing of a term's id, default name and the label chosen for the
            /// requested language.
            /// </summary>
            private class TermInfo
            {
                private readonly Guid _id;
                private readonly string _name;
                private readonly string _value;

                internal TermInfo(Guid id, string name, string value)
                {
                    _id = id;
                    _name = name;
                    _value = value;
                }

                internal Guid Id
                {
                    get { return _id; }
                }

                internal string Name
                {
                    get { return _name; }
                }

                internal string Value
                {
                    get { return _value; }
                }
            }

            /// <summary>
            /// Base for work held back and run through Execute; each step keeps the importer that
            /// created it so it can map URLs and obtain contexts.
            /// </summary>
            private abstract class Step
            {
                private readonly ObjectModelImporter _linker;

                protected Step(ObjectModelImporter linker)
                {
                    _linker = linker;
                }

                /// <summary>
                /// Each subclass performs its whole action in this call; no return value reports
                /// success.
                /// </summary>
                internal abstract void Execute();

                protected ObjectModelImporter Linker
                {
                    get
                    {
                        return _linker;
                    }
                }
            }

            private class ContentTypeAsTemplateStep : Step
            {
                readonly SPContentType _contentType;
                readonly string _documentTemplate;
                private readonly ILog _log = LogManager.GetLogger();

                internal ContentTypeAsTemplateStep(ObjectModelImporter linker, SPContentType contentType, string documentTemplate)
                    : base(linker)
                {
                    _contentType = contentType;
                    _documentTemplate = documentTemplate;
                }

                /// <summary>
                /// Sets the content type's document template and saves it; an ArgumentException,
                /// raised when the template cannot be applied, is logged as a warning and the
                /// content type keeps its old template.
                /// </summary>
                internal override void Execute()
                {
                    _log.Debug("Applying the document template '{0}' to the Content Type '{1}'", _documentTemplate, _contentType.ResourceFolder.ServerRelativeUrl);
                    try
                    {
                        _contentType.DocumentTemplate = _documentTemplate;
                        _contentType.Update();
                    }
                    catch (ArgumentException)
                    {
                        _log.Warn("The document template '{0}' does not exist!", _documentTemplate);
                    }
                }
            }

            private class CalculatedFieldStep : Step
            {
                private readonly BRIRERELFieldCalculatedElement _definition;
                private readonly SPList _list;
                private readonly ILog _log = LogManager.GetLogger();


                internal CalculatedFieldStep(ObjectModelImporter linker, BRIRERELFieldCalculatedElement definition, SPList list)
                    : base(linker)
                {
                    _definition = definition;
                    _list = list;
                }

                /// <summary>
                /// Looks the field up on the list by internal name; a field that is not a
                /// calculated field makes the cast null, and the step then does nothing.
                /// </summary>
                internal override void Execute()
                {
                    _log.Debug("Applying the formula '{0}' to the calculated field '{1}'", _definition.Formula, _definition.Name);
                    var calculatedField = _list.Fields.GetFieldByInternalName(_definition.Name) as SPFieldCalculated;
                    if (calculatedField != null)
                    {
                        // The formula comes unchanged from the deployment definition and is saved
                        // with Update.
                        calculatedField.Formula = _definition.Formula;
                        calculatedField.Update();
                    }
                }
            }

            private class ImportDocumentSetSnapshotsStep : Step
            {
                readonly SPFolder _folder;
                readonly string _snapshots;
                private readonly ILog _log = LogManager.GetLogger();

                internal ImportDocumentSetSnapshotsStep(ObjectModelImporter linker, SPFolder folder, string snapshots)
                    : base(linker)
                {
                    _folder = folder;
                    _snapshots = snapshots;
                }

                /// <summary>
                /// Rewrites the snapshot list of a document set so each entry's Guid points at the
                /// item that now exists in the target site, then stores the result on the folder's
                /// item.
                /// </summary>
                internal override void Execute()
                {
                    _log.Debug("Importing snapshots to the DocumentSet '{0}'", _folder.ServerRelativeUrl);
                    SPWeb web = null;
                    try
                    {
                        // A separate SPWeb instance for the folder's web is opened for the item
                        // lookups and disposed in the finally block.
                        web = _folder.ParentWeb.Site.OpenWeb(_folder.ParentWeb.ID);

                        XmlDocument document = new XmlDocument();
                        // External resources referenced by the snapshot XML are not resolved while
                        // loading.
                        document.XmlResolver = null;
                        document.LoadXml(_snapshots);
                        // "//Item" matches Item elements at any depth in the snapshot document.
                        var nodeList = document.SelectNodes("//Item");
                        if (nodeList != null)
                        {
                            foreach (XmlNode node in nodeList)
                            {
                                if (node.Attributes != null)
                                {
                                    XmlAttribute guidNode = node.Attributes["Guid"];
                                    XmlAttribute urlNode = node.Attributes["Url"];
                                    // Entries without both a Guid and a Url attribute are left
                                    // untouched.
                                    if (urlNode != null && guidNode != null)
                                    {
                                        var urlText = urlNode.Value;
                                        // Snapshot URLs are taken as relative to the document set
                                        // folder. Example: folder "/docs/Set1" and "v1/a.docx"
                                        // combine to "/docs/Set1/v1/a.docx".
                                        var snapshotUrl = Url.Combine(_folder.ServerRelativeUrl, urlText);
                                        try
                                        {
                                            var item = web.GetListItem(snapshotUrl);
                                            // The source Guid is replaced with the target item's
                                            // unique id; when the item cannot be found the
                                            // IOException is ignored and the old Guid stays.
                                            guidNode.Value = item.UniqueId.ToString();
                                        }
                                        catch (IOException)
                                        { }
                                    }
                                }
                            }
                        }

                        StringBuilder builder = new StringBuilder();
                        // The updated document is written back as indented XML into the string
                        // builder.
                        var settings = new XmlWriterSettings { Indent = true };
                        using (XmlWriter writer = XmlWriter.Create(new StringWriter(builder), settings))
                        {
                            document.WriteTo(writer);
                        }

                        SPListItem item0 = _folder.Item;
                        item0.Properties["snapshots"] = builder.ToString();
                        // SystemUpdate saves the property without changing the item's Modified and
                        // Editor values or creating a new version.
                        item0.SystemUpdate();
                    }
                    catch (XmlException xe)
                    {
                        // Malformed snapshot XML is logged as a warning and the folder item is
                        // left unchanged, because the failure happens before the property is
                        // written.
                        _log.Warn(xe.Message, xe);
                    }
                    finally
                    {
                        if (web != null)
                        {
                            web.Dispose();
                        }
                    }
                }
            }

            /// <summary>
            /// Deferral step for the navigation deployment. By the time we import navigation elements,
            /// the object model for SharePoint sites may have incomplete information. Post deployment
            /// style navigation setup allows the object model to be more complete.
            /// </summary>
            private class NavigationStep : Step
            {
                private readonly BRIRERELNavigationElement _element;
                private readonly ILog _log = LogManager.GetLogger();

                public NavigationStep(ObjectModelImporter linker, BRIRERELNavigationElement element)
                    : base(linker)
                {
                    _element = element;
                }

                /// <summary>
                /// Reads the navigation of the element's owning web, maps that web's source URL to
                /// the target and applies the settings to a freshly opened site and web, both
                /// disposed by the using blocks.
                /// </summary>
                internal override void Execute()
                {
                    _log.Debug("Deferred navigation import");
                    BRIRERELWebElement owningWeb = _element.ParentWeb;
                    BRIRERELUrl url = Linker.MapUrl(owningWeb.ServerUrl);
                    using (SPSite site = new SPSite(url.ToString()))
                    {
                        using (SPWeb web = site.OpenWeb(url.CanonicalPath))
                        {
                            SetNavigation(owningWeb, web);
                        }
                    }
                }

                private void SetNavigation(BRIRERELWebElement element, SPWeb web)
                {
                    BRIRERELNavigationElement model = element.Navigation;
                    SPNavigation navigation = web.Navigation;
                    // Inheritance is changed only when it differs from the model, avoiding a
                    // needless write.
                    if (model.UseShared != navigation.UseShared)
                    {
                        if (model.UseShared)
                        {
                            _log.Debug("Setting inherited navigation for the site '{0}'", web.Url);
                        }
                        else
                        {
                            _log.Debug("Setting unique navigation for the site '{0}' ", web.Url);
                        }

                        navigation.UseShared = model.UseShared;
                    }

                    // Top navigation nodes are applied only for webs with their own navigation;
                    // inherited navigation ignores the model's nodes.
                    if (!model.UseShared && model.HasTopNavigationNodes)
                    {
                        _log.Debug("Updating Top Navigation Bar on the site '{0}'", web.Url);
                        var nodesByUrl = new Hashtable();
                        foreach (SPNavigationNode node in navigation.TopNavigationBar)
                        {
                            // Existing top bar nodes are indexed by URL to skip nodes that are
                            // already present.
                            nodesByUrl.Add(node.Url, node);
                        }

                        foreach (BRIRERELNavigationNodeElement nodeModel in model.TopNavigationNodes)
                        {
                            // Model URLs are mapped to the target and compared by canonical path.
                            // Example: existing "/about" and model nodes "/about" and "/news" add
                            // only "/news".
                            string url = Linker.MapUrl(nodeModel.Url).CanonicalPath;
                            if (!nodesByUrl.ContainsKey(url))
                            {
                                try
                                {
                                    SPNavigationNode node = new SPNavigationNode(nodeModel.Title, url, nodeModel.External);
                                    // New nodes go to the end of the bar; existing nodes are never
                                    // removed, moved or renamed.
                                    node = navigation.TopNavigationBar.AddAsLast(node);
                                    // Visibility is set on the node returned by AddAsLast and
                                    // saved with Update.
                                    node.IsVisible = nodeModel.Visible;
                                    node.Update();
                                }
                                catch (SPException)
                                {
                                    throw;
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Deferral step for master page configuration. By the time we import web elements,
            /// the object model for SharePoint sites may have incomplete information. Post deployment
            /// style navigation setup allows the object model to be more complete.
            /// </summary>
            private class SetMasterPageStep : Step
            {
                private readonly BRIRERELWebElement _element;
                private readonly ILog _log = LogManager.GetLogger();

                public SetMasterPageStep(ObjectModelImporter linker, BRIRERELWebElement element)
                    : base(linker)
                {
                    _element = element;
                }

                internal override void Execute()
                {
                    _log.Debug("Deferred master page configuration");

                    // The web is taken from the importer's context for the mapped URL; it is not
                    // opened or disposed here.
                    BRIRERELUrl url = Linker.MapUrl(_element.ServerUrl);
                    SPWeb web = Linker.GetContext(url).Web;
                    bool dirty = false;

                    // An empty master URL in the model leaves the web's current master page as it
                    // is.
                    if (!string.IsNullOrEmpty(_element.MasterUrl))
                    {
                        string masterPageUrl = Linker.MapUrl(_element.MasterUrl).Path;
                        // Master URLs are mapped to the target and compared case-insensitively, so
                        // a difference only in case is not treated as a change.
                        if(!masterPageUrl.Equals(web.MasterUrl, StringComparison.OrdinalIgnoreCase))
                        { 
                            _log.Debug("Setting master page '{0}' for '{1}'", masterPageUrl, web.ServerRelativeUrl);
                            web.MasterUrl = masterPageUrl;
                            dirty = true;
                        }
                    }

                    // The custom master page follows the same mapping, comparison and
                    // skip-on-empty rules.
                    if (!string.IsNullOrEmpty(_element.CustomMasterUrl))
                    {
                        string customMasterPageUrl = Linker.MapUrl(_element.CustomMasterUrl).Path;
                        if (!customMasterPageUrl.Equals(web.CustomMasterUrl, StringComparison.OrdinalIgnoreCase))
                        {
                            _log.Debug("Setting custom master page '{0}' for '{1}'", customMasterPageUrl, web.ServerRelativeUrl);
                            web.CustomMasterUrl = customMasterPageUrl;
                            dirty = true;
                        }
                    }

                    // Both settings are saved with a single Update, and only when at least one
                    // changed.
                    if (dirty)
                    {
                        web.Update();
                    }
                }
            }

            /// <summary>
            /// Deferral step for welcome page configuration. By the time we import web elements,
            /// the object model for SharePoint sites may have incomplete information. Post deployment
            /// style navigation setup allows the object model to be more complete.
            /// </summary>
            private class SetWelcomePageStep : Step
            {
                private readonly BRIRERELWebElement _element;
                private readonly ILog _log = LogManager.GetLogger();

                public SetWelcomePageStep(ObjectModelImporter linker, BRIRERELWebElement element)
                    : base(linker)
                {
                    _element = element;
                }

                internal override void Execute()
                {
                    _log.Debug("Deferred welcome page configuration");

                    // The web comes from the importer's context for the mapped URL of the element.
                    BRIRERELUrl url = Linker.MapUrl(_element.ServerUrl);
                    SPWeb web = Linker.GetContext(url).Web;

                    // Only publishing webs get a welcome page; other webs are skipped silently.
                    if (PublishingWeb.IsPublishingWeb(web))
                    {
                        PublishingWeb publishingWeb = PublishingWeb.GetPublishingWeb(web);
                        SPFile defaultPage = publishingWeb.DefaultPage;
                        // The page is reset when there is no default page or its URL differs from
                        // the model's with an exact, case-sensitive comparison; the model's
                        // welcome page URL is used without mapping.
                        if (defaultPage == null || !defaultPage.Url.Equals(_element.WelcomePage))
                        {
                            defaultPage = web.GetFile(_element.WelcomePage);
                            // A welcome page file that does not exist in the target leaves the
                            // current default page unchanged and logs nothing.
                            if (defaultPage.Exists)
                            {
                                _log.Debug("Setting welcome page '{0}' for '{1}'", _element.WelcomePage, web.ServerRelativeUrl);
                                publishingWeb.DefaultPage = defaultPage;
                                publishingWeb.Update();
                            }
                        }
                    }
                }
            }
        }
    }
}
