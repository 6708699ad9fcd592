/*
 * Turns a copy, move, export or import request into deployment settings, target URLs and item
 * identifiers, and tracks one run of it on a worker thread. CopyItemTransaction parses the
 * request's raw strings into item identifiers, default field values and mappings, then creates a
 * CopyContext bound to itself. CopyContext builds import settings from those values, renames
 * clashing target folders and files by adding a localized prefix, and expands wildcard patterns
 * into item IDs through paged CAML queries. TransactionContext holds the shared run state:
 * settings, one mutable status object with its history, warnings, errors, a stopwatch and the
 * worker thread. Start must run before Wait, and every status push changes the shared status,
 * raises an update and appends a clone to the history.
 */
#define CODE_ANALYSIS

namespace AldaTec.CopyMove
{
    using Common;
    using Internal;
    using Diagnostics;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Workflow;
    using Platform;
    using Platform.Deployment;
    using Platform.Deployment.Model;
    using Platform.Extensions;
    using Platform.Query;
    using System;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Security;
    using System.Security.Principal;
    using System.Text;
    using System.Threading;
    using System.Collections.Generic;

    /// <summary>
    /// This class encapsulates the logic surrounding deployment and repository actions.
    /// </summary>
    public sealed partial class CopyMoveProcessor
    { 

        #region Copy, Move, Export and Import

        /// <summary>
        /// This class serves as an implementation class for the Copy, Move, Export
        /// and Import functions.
        /// </summary>
        private partial class CopyContext : TransactionContext
        {
            /// <summary>
            /// Constructs import settings
            /// </summary>
            private BRIRERELImportSettings CreateImportSettings(SPWeb web, SPList list, SPUser user, string location)
            {
                //--------------------------------------
                // Setup import settings
                CopyItemTransaction request = (CopyItemTransaction) Transaction;

                // Baseline before the request flags adjust it: import stops on non-fatal errors
                // but not on warnings, brings in all versions, no user info and no URL mapping,
                // and writes its log into the import folder itself. Later steps widen
                // IncludeUserInfo, may drop versions and switch Files on or off.
                BRIRERELImportSettings settings = new BRIRERELImportSettings
                {
                    FileLocation            = location,
                    LogFilePath             = Path.Combine(location, "Import.log"),
                    HaltOnNonFatalError     = true,
                    HaltOnWarning           = false,
                    IncludeVersions         = BRIRERELIncludeVersions.AllVersions,
                    IncludeUserInfo         = BRIRERELIncludeUserInfo.None,
                    MapUrls                 = false
                };

                // The flags are ORed onto None, so IncludeUsers alone gives Users|CreatedModified,
                // and IncludeUsers with IncludeGroups gives all four flags.
                if (request.IncludeUsers)
                {
                    settings.IncludeUserInfo |= BRIRERELIncludeUserInfo.Users;
                    settings.IncludeUserInfo |= BRIRERELIncludeUserInfo.CreatedModified;
                }        

                // Groups and Metadata are added together and do not depend on IncludeUsers.
                if (request.IncludeGroups)
                {
                    settings.IncludeUserInfo |= BRIRERELIncludeUserInfo.Groups;
                    settings.IncludeUserInfo |= BRIRERELIncludeUserInfo.Metadata;
                }
                //
                //--------------------------------------

                settings.IncludeElements = 
                    BRIRERELDeploymentElements.Lists | 
                    BRIRERELDeploymentElements.Folders | 
                    BRIRERELDeploymentElements.Documents |
                    BRIRERELDeploymentElements.ListItems;

                // A null user, for example when GetUser could not ensure the account, leaves the
                // import's default context user in place.
                if (user != null)
                {
                    settings.ContextUser = user.LoginName;
                }

                // ExcludeVersions overrides the AllVersions baseline. The AddAsNewVersion case
                // below checks the same flag, so excluded versions also rule out adding files as
                // new versions.
                if (request.ExcludeVersions)
                {
                    settings.IncludeVersions = BRIRERELIncludeVersions.None;
                }

                // Files is set or cleared explicitly, so the result depends only on IncludeFiles
                // and not on the four elements assigned just above.
                if (request.IncludeFiles)
                {
                    settings.IncludeElements |= BRIRERELDeploymentElements.Files;
                }
                else
                {
                    settings.IncludeElements &= ~BRIRERELDeploymentElements.Files;
                }

                // Chooses which existing target elements the import may overwrite. Overwrite
                // covers folders, documents and list items. AddAsNewVersion and any other action
                // overwrite list items only.
                switch (request.FileExistsAction)
                {
                    case CopyMoveFileExistsAction.Overwrite:
                        settings.OverwriteElements = BRIRERELDeploymentElements.Folders | BRIRERELDeploymentElements.Documents | BRIRERELDeploymentElements.ListItems;
                        break;

                    case CopyMoveFileExistsAction.AddAsNewVersion:
                        settings.OverwriteElements = BRIRERELDeploymentElements.ListItems;

                        // New versions are added only when versions are kept, the target list has
                        // versioning enabled and the operation is Copy or Import, so a Move never
                        // sets this flag. This is the only place in the method that reads list, so
                        // list is dereferenced only for AddAsNewVersion.
                        if (!request.ExcludeVersions && list.EnableVersioning &&
                            (request.Operation == CopyMoveOperation.Copy || request.Operation == CopyMoveOperation.Import))
                        {
                            settings.AddExistingFilesAsNewVersion = true;
                        }
                        break;

                    default:
                        settings.OverwriteElements = BRIRERELDeploymentElements.ListItems;
                        break;
                }

                if (request.HasDefaultFieldValues)
                {
                    foreach (DefaultFieldValue value in request.DefaultFieldValues)
                    {
                        // Default values are registered by field name with Guid.Empty as the field
                        // id. Each name keeps the Trim applied when the request string was parsed.
                        settings.DefaultFieldValues.Add(Guid.Empty, value.Name, value.Value);
                    }
                }

                if (request.HasContentTypeMappings)
                {
                    settings.ContentTypeMappings.AddRange(request.ContentTypeMappings);
                }

                // The web application root is derived from the target web's URL, so settings built
                // for a web in one web application point at that application.
                BRIRERELUrl url = new BRIRERELUrl(web.Url);
                settings.WebApplicationUrl = url.WebApplicationUrl.ToString();

                return settings;
            }

            /// <summary>
            /// Gets the mappings based on the item type
            /// </summary>
            private BRIRERELUrlMapping[] GetUrlMappings(BRIRERELUrlMappingCollection mappings, BRIRERELListItemElement item, SPWeb web)
            {
                // Folders go to the folder overload. Other items go to the file overload when they
                // carry a file. An item with neither returns null instead of an empty array, so
                // callers must check for null.
                if (item.Type == SPFileSystemObjectType.Folder)
                    return GetUrlMappings(mappings, item.Folder, web);

                BRIRERELFileElement file = item.File;
                if (file != null)
                    return GetUrlMappings(mappings, file, web);

                return null;
            }

            /// <summary>
            /// Gets the mappings for a folder
            /// </summary>
            private BRIRERELUrlMapping[] GetUrlMappings(BRIRERELUrlMappingCollection mappings, BRIRERELFolderElement folder, SPWeb web)
            {
                // Tries the mapped target URL and, while a folder already exists there, adds the
                // localized prefix to the last path segment and tries again. With prefix P,
                // "/Docs/Reports" becomes "/Docs/P Reports", then "/Docs/P P Reports". If the
                // first target is free, no mapping is added and the result is an empty array.
                List<BRIRERELUrlMapping> result = new List<BRIRERELUrlMapping>();

                //--------------------------------------------------
                // Set initial map
                String sourceUrl = folder.ServerUrl;
                String targetUrl = mappings.GetTargetUrl(sourceUrl);
                String copyOf = Resources.GetString("CopyOf", Culture);
                //
                //--------------------------------------------------

                //--------------------------------------------------
                // Loop until a new Url is generated
                while (true)
                {
                    //--------------------------------------------------
                    // Get current folder
                    SPFolder current = web.GetFolder(targetUrl);
                    //
                    //--------------------------------------------------

                    //--------------------------------------------------
                    // Exit loop when it doesn't exists
                    if (!current.Exists)
                        break;
                    //
                    //--------------------------------------------------

                    int index = targetUrl.LastIndexOf('/');
                    // The name is everything after the last '/'. With no '/' in targetUrl, index
                    // is -1 and Substring(0, -1) throws ArgumentOutOfRangeException.
                    String parentUrl = targetUrl.Substring(0, index);
                    String name = targetUrl.Substring(index + 1);

                    targetUrl = String.Format("{0}/{1} {2}", parentUrl, copyOf, name);

                    // Only the latest candidate counts, so earlier mappings from clashing attempts
                    // are discarded before the new pair is added.
                    result.Clear();
                    result.Add(new BRIRERELUrlMapping(sourceUrl, targetUrl));
                    result.Add(new BRIRERELUrlMapping(sourceUrl + "/**", targetUrl + "/**"));
                }
                //
                //--------------------------------------------------

                return result.ToArray();
            }

            /// <summary>
            /// Gets the mappings for a file
            /// </summary>
            private BRIRERELUrlMapping[] GetUrlMappings(BRIRERELUrlMappingCollection mappings, BRIRERELFileElement file, SPWeb web)
            {
                List<BRIRERELUrlMapping> result = new List<BRIRERELUrlMapping>();

                //--------------------------------------------------
                // Set initial map
                String sourceUrl = file.ServerUrl;
                String targetUrl = mappings.GetTargetUrl(sourceUrl);
                String copyOf = Resources.GetString("CopyOf", Culture);
                //
                //--------------------------------------------------

                //--------------------------------------------------
                // Loop until a new Url is generated
                while (true)
                {
                    //--------------------------------------------------
                    // Get current file
                    SPFile current = web.GetFile(targetUrl);
                    //
                    //--------------------------------------------------

                    //--------------------------------------------------
                    // Exit loop when it doesn't exists
                    if (!current.Exists)
                        break;
                    //
                    //--------------------------------------------------

                    int index = targetUrl.LastIndexOf('/');
                    // A targetUrl without '/' makes index -1, and Substring(0, -1) throws
                    // ArgumentOutOfRangeException here as well.
                    String parentUrl = targetUrl.Substring(0, index);
                    String name = targetUrl.Substring(index + 1);

                    targetUrl = String.Format("{0}/{1} {2}", parentUrl, copyOf, name);

                    result.Clear();
                    result.Add(new BRIRERELUrlMapping(sourceUrl, targetUrl));
                }
                //
                //--------------------------------------------------

                return result.ToArray();
            }

            /// <summary>
            /// This function will process list item identifiers that are wildcarded
            /// such as "*" and "*.doc".
            ///
            /// Note: The SPQueryThrottledException will be thrown up and the caller must
            ///       deal with this situation.
            /// </summary>
            [SuppressMessage("SPCAF.Rules.PerformanceGroup", "SPC220203:DoNotRetrieveListItemsInLoop", Justification = "By design - querying items in batches")]
            private ItemIdentifierCollection ResolveWildcard(BRIRERELContext context, String pattern, Boolean recursive)
            {
                // Builds one CAML Where clause from the pattern, runs it against the context
                // folder page by page, and returns one identifier per matching item ID. Stars
                // inside the pattern are stripped, and each remaining part becomes a Contains
                // test, so matching is by substring rather than by position.
                theLogger.Debug("Resolving item wildcard '{0}' from folder '{1}'", pattern, context.Folder.ServerRelativeUrl);

                //--------------------------------------------------
                // Setup new items
                ItemIdentifierCollection identifiers = new ItemIdentifierCollection();
                //
                //--------------------------------------------------

                //--------------------------------------------------
                // Create human readable CAML
                StringBuilder caml = new StringBuilder();

                caml.Append("<Where>");

                // Every document-library branch requires a content type ID starting with 0x0101,
                // the Document family, and FSObjType 0, so folders are never returned. Branches
                // are tried in order, so "*.*" is caught by the first branch before the "*." and
                // ".*" tests.
                if (context.List.BaseType == SPBaseType.DocumentLibrary)
                {
                    //--------------------------------------------------
                    // Special case "*"
                    if (pattern == "*" || pattern == "*.*")
                    {
                        caml.Append("<And>");
                        caml.Append("<BeginsWith><FieldRef Name='ContentTypeId'/><Value Type='ContentTypeId'>0x0101</Value></BeginsWith>");
                        caml.Append("<Eq><FieldRef Name='FSObjType'/><Value Type='Integer'>0</Value></Eq>");
                        caml.Append("</And>");
                    }
                    //
                    //--------------------------------------------------
                    // Special case "*.docx"
                    else if (pattern.StartsWith("*.") && pattern.Length > 2)
                    {
                        // "*.doc" leaves the extension "doc". A Contains on File_x0020_Type also
                        // matches "docx".
                        String extension = pattern.Substring(2);

                        caml.Append("<And><And>");
                        caml.Append("<BeginsWith><FieldRef Name='ContentTypeId'/><Value Type='ContentTypeId'>0x0101</Value></BeginsWith>");
                        caml.Append("<Eq><FieldRef Name='FSObjType'/><Value Type='Integer'>0</Value></Eq>");
                        caml.Append("</And>");
                        // SecurityElement.Escape turns XML-special characters such as '<' and '&'
                        // into entities, so the value cannot break the CAML markup.
                        caml.Append("<Contains><FieldRef Name='File_x0020_Type'/><Value Type='Text'>").Append(SecurityElement.Escape(extension.Replace("*", ""))).Append("</Value></Contains>");
                        caml.Append("</And>");
                    }
                    //
                    //--------------------------------------------------
                    // Special case "join.*"
                    else if (pattern.EndsWith(".*") && pattern.Length > 2)
                    {
                        // "report.*" leaves the name "report", which is matched with Contains
                        // against FileLeafRef, the full leaf name including its extension.
                        int index = pattern.LastIndexOf(".*");
                        String name = pattern.Substring(0, index);

                        caml.Append("<And><And>");
                        caml.Append("<BeginsWith><FieldRef Name='ContentTypeId'/><Value Type='ContentTypeId'>0x0101</Value></BeginsWith>");
                        caml.Append("<Eq><FieldRef Name='FSObjType'/><Value Type='Integer'>0</Value></Eq>");
                        caml.Append("</And>");
                        caml.Append("<Contains><FieldRef Name='FileLeafRef'/><Value Type='Text'>").Append(SecurityElement.Escape(name.Replace("*", ""))).Append("</Value></Contains>");
                        caml.Append("</And>");
                    }
                    //
                    //--------------------------------------------------
                    // Special case "join.docx"
                    else if (pattern.IndexOf(".") > 0)
                    {
                        // The pattern is split at its last dot, and both parts must appear.
                        // "rep*.do*" requires FileLeafRef to contain "rep" and File_x0020_Type to
                        // contain "do". A dot at position 0 does not reach this branch.
                        int index = pattern.LastIndexOf(".");
                        String name = pattern.Substring(0, index);
                        String extension = pattern.Substring(index + 1);

                        caml.Append("<And><And><And>");
                        caml.Append("<BeginsWith><FieldRef Name='ContentTypeId'/><Value Type='ContentTypeId'>0x0101</Value></BeginsWith>");
                        caml.Append("<Eq><FieldRef Name='FSObjType'/><Value Type='Integer'>0</Value></Eq>");
                        caml.Append("</And>");
                        caml.Append("<Contains><FieldRef Name='FileLeafRef'/><Value Type='Text'>").Append(SecurityElement.Escape(name.Replace("*", ""))).Append("</Value></Contains>");
                        caml.Append("</And>");
                        caml.Append("<Contains><FieldRef Name='File_x0020_Type'/><Value Type='Text'>").Append(SecurityElement.Escape(extension.Replace("*", ""))).Append("</Value></Contains>");
                        caml.Append("</And>");
                    }
                    //
                    //--------------------------------------------------
                    // Plain wildcard
                    else
                    {
                        // Reached for patterns without a dot, or with only a leading dot.
                        // "*budget*" becomes a Contains on "budget", and ".doc" becomes a Contains
                        // on ".doc" against the leaf name.
                        caml.Append("<And><And>");
                        caml.Append("<BeginsWith><FieldRef Name='ContentTypeId'/><Value Type='ContentTypeId'>0x0101</Value></BeginsWith>");
                        caml.Append("<Eq><FieldRef Name='FSObjType'/><Value Type='Integer'>0</Value></Eq>");
                        caml.Append("</And>");
                        caml.Append("<Contains><FieldRef Name='FileLeafRef'/><Value Type='Text'>").Append(SecurityElement.Escape(pattern.Replace("*", ""))).Append("</Value></Contains>");
                        caml.Append("</And>");
                    }
                    //
                    //--------------------------------------------------
                }
                //
                //--------------------------------------------------
                else if (context.List.BaseType == SPBaseType.GenericList || 
                         context.List.BaseType == SPBaseType.UnknownBaseType)
                {
                    // Generic and unknown lists accept only "*" and "*.*", which become a plain
                    // FSObjType 0 test, so all non-folder items match. Any other base type enters
                    // neither branch and leaves the Where element empty.
                    if (pattern == "*" || pattern == "*.*")
                    {
                        caml.Append("<Eq><FieldRef Name='FSObjType'/><Value Type='Integer'>0</Value></Eq>");
                    }
                    else
                    {
                        // Error code 2 is raised before any query runs, so a generic list with a
                        // pattern such as "*.doc" returns nothing and fails immediately.
                        throw new CopyMoveException(2, "The specified wildcard pattern is not supported for list items");
                    }
                }
                //
                //--------------------------------------------------

                caml.Append("</Where>");

                //--------------------------------------------------
                // Setup query
                // Note: Is not limited to 100, as the wildcard should resolve everything
                SPQuery query = SPQueryFactory.CreateQuery(context, caml.ToString(), context.Folder);
                // Recursive scope includes items in subfolders of context.Folder. Without it, only
                // the folder's direct children are queried.
                if (recursive)
                    query.ViewAttributes = "Scope=\"Recursive\"";
                //
                //--------------------------------------------------

                try
                {
                    // Declared outside the loop because the while condition reads the last page's
                    // Count and position.
                    SPListItemCollection items = null;

                    do
                    {
                        theLogger.Debug("Querying wildcard items in '{0}'. Query='{1}'", context.Folder.ServerRelativeUrl, query.Query);
                        // Each call returns one page. The first page starts at a null
                        // ListItemCollectionPosition, and later pages start where the previous
                        // page ended.
                        items = context.List.GetItems(query);
                        theLogger.Debug("Found {0} item(s)", items.Count);

                        foreach (SPListItem item in items)
                        {
                            // Every identifier is marked FromWildcard. Items are added in page
                            // order, and the shown code removes no duplicates.
                            identifiers.Add(new ItemIdentifier(item.ID)
                            {
                                FromWildcard = true
                            });
                        }

                        theLogger.Debug("Processed {0} wildcard items", identifiers.Count);
                        // Feeding the page's position back into the query is what moves the next
                        // GetItems call forward. Without this line the same page would be read
                        // again.
                        query.ListItemCollectionPosition = items.ListItemCollectionPosition;
                    }
                    while (items.Count >= query.RowLimit && items.ListItemCollectionPosition != null);
                }
                catch (SPQueryThrottledException)
                {
                    // The catch rethrows the throttling exception unchanged. The exception ends
                    // the method, so identifiers gathered from earlier pages are not returned.
                    throw;
                }

                // With no match the collection is empty. A wildcard never produces null.
                return identifiers;
            }
        }
        //
        #endregion

        #region BasicCopyItemTransaction

        /// <summary>
        /// This class represents a Copy, Move, Export or Import transaction request
        /// </summary>
        private partial class CopyItemTransaction : BasicCopyItemTransaction
        {
            /// <summary>
            /// Always created by the constructor, so Items is never null, though it may be empty.
            /// </summary>
            private readonly ItemIdentifierCollection _items;
            /// <summary>
            /// Stays null when the request has no default values. HasDefaultFieldValues guards
            /// against that.
            /// </summary>
            private readonly DefaultFieldValueCollection _defaultFieldValues;
            /// <summary>
            /// Null unless the request supplies content type mappings.
            /// </summary>
            private readonly BRIRERELContentTypeMappingCollection _contentTypeMappings;
            /// <summary>
            /// Null unless the request supplies field mappings.
            /// </summary>
            private readonly BRIRERELFieldMappingCollection _fieldMappings;
            /// <summary>
            /// Copied from the request. GetSecurityFilters later passes it on, replacing the
            /// default of true.
            /// </summary>
            private readonly Boolean _enforceRequiredFieldValues;

            /// <summary>
            /// Turns the request's string lists into typed collections once, at construction. Later
            /// readers use the properties and never see the raw strings.
            /// </summary>
            private CopyItemTransaction(CopyMoveItemTransaction transaction, CopyMoveOperation operation, String contextUserLogin) : base(operation, transaction, contextUserLogin)
            {
                //--------------------------------------
                // Setup items
                _items = new ItemIdentifierCollection();
                _enforceRequiredFieldValues = transaction.EnforceRequiredFieldValues;

                if (transaction.HasItems)
                {
                    foreach (String item in transaction.Items)
                    {
                        // Each item string is tried in order: anything containing '/' or '.' is a
                        // URL, then a GUID, then an Int32, and otherwise the raw string.
                        // "Docs/a.docx" is a URL, "42" becomes ID 42, and "1.5" counts as a URL
                        // because of its dot.
                        ItemIdentifier identifier = null;

                        //--------------------------------------
                        // Special case: URL
                        if (item.IndexOfAny(new[] { '/', '.' }) >= 0)
                            identifier = new ItemIdentifier(ObjectTypes.Source, item, null);
                        //
                        //--------------------------------------

                        //--------------------------------------
                        // Special case: GUID
                        if (identifier == null)
                        {
                            // A string that is not a GUID throws FormatException. The exception is
                            // swallowed so the next parse can be tried.
                            try
                            {
                                identifier = new ItemIdentifier(ObjectTypes.Source, new Guid(item), null);
                            }
                            catch (FormatException)
                            {
                            }
                        }
                        //
                        //--------------------------------------

                        //--------------------------------------
                        // Special case: Int
                        if (identifier == null)
                        {
                            try
                            {
                                // Only FormatException is caught, so a digit string beyond Int32's
                                // range, such as "99999999999", raises OverflowException out of
                                // the constructor. An empty string fails both parses and ends up
                                // as a plain string identifier.
                                int id = Int32.Parse(item);

                                identifier = new ItemIdentifier(ObjectTypes.Source, id, null);
                            }
                            catch (FormatException)
                            {
                            }
                        }
                        //
                        //--------------------------------------

                        //--------------------------------------
                        // Special case: NULL
                        if (identifier == null)
                            identifier = new ItemIdentifier(ObjectTypes.Source, item, null);
                        //
                        //--------------------------------------

                        _items.Add(identifier);
                    }
                }
                //
                //--------------------------------------

                //--------------------------------------
                // Setup default field values if found
                if (transaction.HasDefaultFieldValues)
                {
                    _defaultFieldValues = new DefaultFieldValueCollection();

                    foreach (String pair in transaction.DefaultFieldValues)
                    {
                        // Each entry is split at the first '='. "Title = a=b" gives name "Title",
                        // which is trimmed, and value " a=b", which keeps its spaces and later '='
                        // signs. An entry without '=' makes index -1 and Substring throws.
                        int index = pair.IndexOf('=');
                        String name = pair.Substring(0, index).Trim();
                        String value = pair.Substring(index + 1);

                        _defaultFieldValues.Add(name, value);
                    }
                }
                //
                //--------------------------------------

                //--------------------------------------
                // Setup content type mappings if found
                if (transaction.HasContentTypeMappings)
                {
                    // Each raw mapping string is handed to the collection's Add, which does the
                    // parsing.
                    _contentTypeMappings = new BRIRERELContentTypeMappingCollection();

                    foreach (String mapping in transaction.ContentTypeMappings)
                        _contentTypeMappings.Add(mapping);
                }
                //
                //--------------------------------------

                //--------------------------------------
                // Setup field mappings if found
                if (transaction.HasFieldMappings)
                {
                    // Built the same way as the content type mappings. The field stays null when
                    // the request has none.
                    _fieldMappings = new BRIRERELFieldMappingCollection();

                    foreach (String mapping in transaction.FieldMappings)
                        _fieldMappings.Add(mapping);
                }
                //
                //--------------------------------------
                _overrideFieldValues = ReadFieldValues(transaction.OverrideFieldValues);
            }

            internal Boolean EnforceRequiredFieldValues => _enforceRequiredFieldValues;

            internal ItemIdentifierCollection Items => _items;

            internal DefaultFieldValueCollection DefaultFieldValues => _defaultFieldValues;

            internal BRIRERELContentTypeMappingCollection ContentTypeMappings => _contentTypeMappings;
            
            internal BRIRERELFieldMappingCollection FieldMappings => _fieldMappings;

            /// <summary>
            /// True only when the collection exists and holds at least one entry. Callers use this
            /// check before enumerating DefaultFieldValues.
            /// </summary>
            internal Boolean HasDefaultFieldValues => _defaultFieldValues != null && _defaultFieldValues.Count > 0;

            internal Boolean HasContentTypeMappings => _contentTypeMappings != null && _contentTypeMappings.Count > 0;

            internal Boolean HasFieldMappings => _fieldMappings != null && _fieldMappings.Count > 0;

            /// <summary>
            /// Each call creates a new CopyContext bound to this transaction. CopyContext casts its
            /// Transaction back to CopyItemTransaction to read the fields above.
            /// </summary>
            internal override TransactionContext CreateContext(CopyMoveSettings settings) => new CopyContext(settings, this);
        }
        //
        #endregion

        #region ProcessorThread

        /// <summary>
        /// This class is an abstract class that provides the base functions required 
        /// for each of the CopyMove transaction types
        /// </summary>
        private abstract partial class TransactionContext
        {
            /// <summary>
            /// One logger per context instance, used by CreateSite. CopyContext logs through
            /// theLogger instead.
            /// </summary>
            private readonly ILog _log = LogManager.GetLogger();
            private readonly BasicCopyItemTransaction _transaction;
            private readonly CopyMoveSettings _settings;
            /// <summary>
            /// The single live status object. Every update changes it in place, and snapshots go to
            /// _statusHistory.
            /// </summary>
            private readonly CopyMoveStatus _status;
            private readonly List<CopyMoveStatus> _statusHistory;
            /// <summary>
            /// Started in Start and stopped in Wait. ProgressTime and ExecutionTime read it while
            /// it runs.
            /// </summary>
            private readonly Stopwatch _stopwatch;
            private readonly CopyMoveMessageList _warnings;
            private readonly CopyMoveMessageList _errors;
            private readonly CopyMoveItemList _resultItems;
            private readonly Boolean _isEnvironmentAvailable;
            /// <summary>
            /// A plain flag. Setting it only records the request. Stopping the work is left to
            /// whoever reads AbortRequested.
            /// </summary>
            private Boolean _abortRequested;
            /// <summary>
            /// When non-empty, Result reports ErrorCode Redirect with this URL, unless warnings or
            /// errors override the code.
            /// </summary>
            private String _redirectUrl;
            private CultureInfo _culture;
            /// <summary>
            /// Null before Start and again after Wait. IsAlive and the restart guard in Start
            /// depend on that.
            /// </summary>
            private Thread _thread;

            /// <summary>
            /// Callback delegate declarations
            /// </summary>
            internal event CopyMoveStatusEventHandler Progress;
            /// <summary>
            /// Declared beside Progress, Completed and Aborted. RaiseStatusUpdate, which fires
            /// status updates, is called by the three push methods below.
            /// </summary>
            internal event CopyMoveStatusEventHandler StatusChanged;
            internal event CopyMoveResultEventHandler Completed;
            internal event CopyMoveResultEventHandler Aborted;

            /// <summary>
            /// Gets the item currently being processed
            /// </summary>
            protected abstract ProcessingPackage GetCurrentItem();

            /// <summary>
            /// Constructure for the Processor thread
            /// </summary>
            protected TransactionContext(CopyMoveSettings settings, BasicCopyItemTransaction transaction)
            {
                // The culture is captured here on the creating thread. Resource lookups through
                // Culture on the worker thread then use this culture.
                _settings = settings;
                _transaction = transaction;
                _culture = CultureInfo.CurrentUICulture;

                //--------------------------------------------------
                // General setup
                _status = new CopyMoveStatus();
                _statusHistory = new List<CopyMoveStatus>();
                _stopwatch = new Stopwatch();
                _warnings = new CopyMoveMessageList();
                _errors = new CopyMoveMessageList();
                _resultItems = new CopyMoveItemList();
                // Environment availability is evaluated once, at construction, and is not
                // rechecked during the run.
                _isEnvironmentAvailable = new ProcessorEnvironment().IsAvailable;
                //
                //--------------------------------------------------
            }

            /// <summary>
            /// Accessor property for actual warning list
            /// </summary>
            protected CopyMoveMessageList Warnings => _warnings;

            /// <summary>
            /// Accessor property for actual error list
            /// </summary>
            protected CopyMoveMessageList Errors => _errors;

            /// <summary>
            /// Accessor property for settings for this operation
            /// </summary>
            internal CopyMoveSettings Settings => _settings;

            /// <summary>
            /// Accessor property for transaction for this operation
            /// </summary>
            internal BasicCopyItemTransaction Transaction => _transaction;

            /// <summary>
            /// Accessor property for CultureInfo for this operation
            /// </summary> 
            internal CultureInfo Culture => _culture;

            /// <summary>
            /// Get latest op progresschunk
            /// </summary>
            internal CopyMoveStatus Status
            {
                // Each read stamps the elapsed time into the shared status, so any caller reading
                // Status changes its ProgressTime.
                get
                {
                    _status.ProgressTime = (int)_stopwatch.ElapsedMilliseconds;
                    return _status;
                }
            }

            /// <summary>
            /// Accessor method for all queue items
            /// </summary>
            internal CopyMoveStatus[] StatusHistory => _statusHistory.ToArray();

            /// <summary>
            /// This function will return the current result of this operation
            /// </summary>
            internal CopyMoveResult Result
            {
                // Builds a new result object on each read from the current counters and lists, so
                // it can be read mid-run. The error code is overwritten in the order redirect,
                // warnings, errors, so the last applicable one wins. A redirect with one warning
                // yields Warnings but keeps RedirectUrl.
                get
                {
                    //--------------------------------------------------
                    // Create result
                    CopyMoveResult result = new CopyMoveResult(_transaction.Id)
                    {
                        ErrorCode       = 0,
                        ExecutionTime   = (int)_stopwatch.ElapsedMilliseconds,
                        ByteCount       = _status.TotalByteCount,
                        FolderCount     = _status.TotalFolderCount,
                        FileCount       = _status.TotalFileCount,
                        ItemCount       = _status.TotalItemCount,
                        Message         = _status.Message,
                        ProgressPct     = _status.ProgressPct
                    };

                    //--------------------------------------
                    // Handle redirection
                    if (!String.IsNullOrEmpty(_redirectUrl))
                    {
                        // RedirectUrl survives even when warnings or errors later replace the
                        // code.
                        result.RedirectUrl = _redirectUrl;
                        result.ErrorCode = CopyMoveErrorCode.Redirect;
                    }
                    //
                    //--------------------------------------

                    //--------------------------------------
                    // Setup result items
                    if (_resultItems.Count > 0)
                        result.Items = _resultItems.ToArray();
                    //
                    //--------------------------------------

                    //--------------------------------------
                    // Setup warnings if found
                    if (_warnings.Count > 0)
                    {
                        // Set only when warnings exist, and replaced again by Errors below if
                        // errors exist too.
                        result.ErrorCode = CopyMoveErrorCode.Warnings;
                        result.Warnings = _warnings.ToArray();
                    }
                    //
                    //--------------------------------------

                    //--------------------------------------
                    // Setup errors if found
                    if (_errors.Count > 0)
                    {
                        // Errors take precedence over everything else. The Warnings array stays
                        // filled, so both lists can appear in one result.
                        result.ErrorCode = CopyMoveErrorCode.Errors;
                        result.Errors = _errors.ToArray();
                    }
                    //
                    //--------------------------------------------------

                    return result;
                }
            }

            /// <summary>
            /// This property controlls whether or not the current operation 
            /// will get aborted
            /// </summary>
            internal Boolean AbortRequested
            {
                // Returns the last value stored. No locking is done here.
                get
                {
                    return _abortRequested;
                }
                set
                {
                    _abortRequested = value;
                }
            }

            /// <summary>
            /// Is the processor alive
            /// </summary>
            internal Boolean IsAlive => _thread != null && _thread.IsAlive;

            /// <summary>
            /// This function will start the execution of the processor thread
            /// </summary>
            internal void Start()
            {
                // Refuses a second Start while a thread reference is held. Wait clears that
                // reference after the thread finishes.
                if (_thread != null)
                    throw new CopyMoveException("Cannot restart thread - please use a new instance of the ProcessorThread class.");

                //--------------------------------------
                // Start stopwatch
                _stopwatch.Start();
                //
                //--------------------------------------

                //--------------------------------------
                // Start thread
                ThreadStart start = RunThread;
                // RunThread is the worker's entry point. The stopwatch is already running, so
                // elapsed time includes thread startup.
                _thread = new Thread(start);
                _thread.Start();
                //
                //--------------------------------------
            }

            /// <summary>
            /// This function will wait for the thread to finish
            /// </summary>
            internal void Wait()
            {
                // Does nothing if Start was never called. Otherwise blocks until the worker ends,
                // then freezes the stopwatch so ExecutionTime stops growing.
                if (_thread != null)
                {
                    _thread.Join();

                    _stopwatch.Stop();
                    // Clearing the reference makes IsAlive return false.
                    _thread = null;
                }
            }

            /// <summary>
            /// Create SPSite using Elevated Privileges if possible
            /// </summary>
            [SuppressMessage("SPCAF.Rules.MemoryDisposalGroup", "SPC110201:DisposeCreatedSPSiteObject", Justification = "By design - SPSite object is disposed by caller")]
            protected SPSite CreateSite(String url)
            {
                // Returns a site opened with the system account's token when the first site is not
                // already system and a system account can be obtained. Otherwise it returns the
                // first site. Either way the caller owns the returned SPSite and must dispose it.
                _log.Debug("Creating new SPSite for '{0}'", url);

                //--------------------------------------------------
                // Create site
                SPSite site = new SPSite(url);
                //
                //--------------------------------------------------

                if (!site.UserToken.IsSystemAccount)
                {
                    //--------------------------------------
                    // Check if system account usage is allowed
                    SPUser systemAccount = site.TryGetSystemAccount();
                    //
                    //--------------------------------------

                    if (systemAccount != null)
                    {
                        _log.Debug("Creating new SPSite as SystemAccount for '{0}'", url);

                        //--------------------------------------
                        // Re-create site with System account token
                        SPUserToken token = systemAccount.UserToken;

                        // The first site is disposed before the replacement is created, so only
                        // the returned instance needs disposing.
                        site.Dispose();
                        return new SPSite(url, token);
                        //
                        //--------------------------------------
                    }
                    else
                    {
                        //--------------------------------------
                        // Site user is not available
                        SPUser currentUser = site.RootWeb.CurrentUser;
                        // The login name is logged only. When no current user is available, the
                        // text "NULL" is written instead of a name.
                        String loginName = (currentUser != null) ? currentUser.LoginName : "NULL";

                        _log.Debug("Failed to get SystemAccount as '{0}'", loginName);
                        //
                        //--------------------------------------
                    }
                }

                return site;
            }

            /// <summary>
            /// Constructs export settings
            /// </summary>
            protected BRIRERELExportSettings CreateExportSettings(SPWeb web, SPUser user)
            {
                //--------------------------------------------------
                // Create settings
                BRIRERELExportSettings settings = new BRIRERELExportSettings
                {
                    FileLocation        = Path.Combine(Settings.TemporaryFilesLocation, _transaction.Id),
                    HaltOnNonFatalError = true,
                    HaltOnWarning       = false,
                    Format              = BRIRERELDeploymentFormat.CmpExport40,
                    Generator = CopyMoveInfo.NameVersion + "-V" + CopyMoveInfo.Version
                };
                //
                //--------------------------------------------------

                //--------------------------------------------------
                // Configure settings
                settings.ExcludeElements(BRIRERELDeploymentElements.SiteInventory);

                // Export settings write into a subfolder of the temporary location named after the
                // transaction Id. The site inventory is always excluded, and the context user is
                // set only when one was resolved.
                if (user != null)
                    settings.ContextUser = user.LoginName;

                // Unlike import, export sets both cases explicitly: no versions when excluded,
                // otherwise all versions.
                if (_transaction.ExcludeVersions)
                    settings.IncludeVersions = BRIRERELIncludeVersions.None;
                else
                    settings.IncludeVersions = BRIRERELIncludeVersions.AllVersions;

                // Files and security are removed only when the request turns them off. Otherwise
                // the export's default element set applies.
                if (!_transaction.IncludeFiles)
                    settings.ExcludeElements(BRIRERELDeploymentElements.Files);

                if (!_transaction.IncludeSecurity)
                    settings.ExcludeElements(BRIRERELDeploymentElements.Security);

                // The filter and the option to drop lists apply only to Export. Copy and Move
                // export with no filter.
                if (_transaction.Operation == CopyMoveOperation.Export)
                {
                    settings.Filter = _transaction.Filter;

                    if (!_transaction.IncludeLists)
                        settings.ExcludeElements(BRIRERELDeploymentElements.Lists);
                }

                // Each operation gets its own required permission value. An Import, or any other
                // operation, leaves the property unset.
                if (Settings.UsePermissionLevels)
                {
                    if (_transaction.Operation == CopyMoveOperation.Copy)
                        settings.RequiredUserItemItemPermissions = 72057594037927936ul;
                    else if (_transaction.Operation == CopyMoveOperation.Move)
                        settings.RequiredUserItemItemPermissions = 144115188075855880ul;
                    else if (_transaction.Operation == CopyMoveOperation.Export)
                        settings.RequiredUserItemItemPermissions = 288230376151711744ul;
                }

                // The log goes inside the per-transaction folder set as FileLocation above,
                // alongside the export files.
                settings.LogFilePath = Path.Combine(settings.FileLocation, "Export.log");

                BRIRERELUrl url = new BRIRERELUrl(web.Url);

                settings.WebApplicationUrl = url.WebApplicationUrl.ToString();

                // The barcode preview properties are excluded for every operation, in both the
                // plain and "ows_"-prefixed names.
                settings.ExcludeProperties.Add("_dlc_BarcodePreview");
                settings.ExcludeProperties.Add("ows__dlc_BarcodePreview");

                //--------------------------------------
                // Barcode values are not copied
                if (Transaction.Operation == CopyMoveOperation.Copy)
                {
                    // Only Copy drops the barcode image and value, so Move and Export keep them.
                    settings.ExcludeProperties.Add("_dlc_BarcodeImage");
                    settings.ExcludeProperties.Add("_dlc_BarcodeValue");
                    settings.ExcludeProperties.Add("ows__dlc_BarcodeImage");
                    settings.ExcludeProperties.Add("ows__dlc_BarcodeValue");
                }
                //
                //--------------------------------------

                if (Transaction.ExcludedProperties != null)
                {
                    // Caller-supplied exclusions are added after the built-in ones. Duplicates are
                    // passed to ExcludeProperties as given.
                    foreach (String property in Transaction.ExcludedProperties)
                        settings.ExcludeProperties.Add(property);
                }
                //
                //--------------------------------------------------

                return settings;
            }

            /// <summary>
            /// This function will create target environment properties for Import operations
            /// </summary>
            protected ProcessorSettings GetSecurityFilters(CopyItemTransaction request, Boolean isAdministrator)
            {
                //--------------------------------------
                // Create environment
                ProcessorSettings context = GetSecurityFilters((BasicCopyItemTransaction) request, isAdministrator);
                //
                //--------------------------------------

                //--------------------------------------
                // Setup content type mappings if found
                if (request.HasContentTypeMappings)
                    context.ContentTypeMappings.AddRange(request.ContentTypeMappings);
                //
                //--------------------------------------

                //--------------------------------------
                // Setup default field names if found
                if (request.HasDefaultFieldValues)
                {
                    // The cast picks the BasicCopyItemTransaction overload to build the base
                    // settings. Without it the call would resolve to this overload and recurse.
                    // This overload then adds the copy-specific mappings, default field names and
                    // required-field flag.
                    int count = 0;
                    // The array is sized to the value count and filled in enumeration order. Two
                    // values with the same name therefore produce the name twice.
                    context.DefaultFieldNames = new String[request.DefaultFieldValues.Count];

                    foreach (DefaultFieldValue value in request.DefaultFieldValues)
                        context.DefaultFieldNames[count++] = value.Name;
                }
                //
                //--------------------------------------

                //--------------------------------------
                // Setup required field enforcement
                context.EnforceRequiredFieldValues = request.EnforceRequiredFieldValues;
                //
                //--------------------------------------

                return context;
            }

            /// <summary>
            /// Gets the context for a CopyMove transaction
            /// </summary>
            /// <param name="transaction">The transaction</param>
            /// <param name="isAdministrator">Flag to indicate whether or not administration mode is on</param> 
            protected ProcessorSettings GetSecurityFilters(BasicCopyItemTransaction transaction, Boolean isAdministrator)
            {
                // Builds the processor's settings from global settings plus the transaction's
                // options. EnforceRequiredFieldValues starts as true, and only the
                // CopyItemTransaction overload replaces it.
                ProcessorSettings context = new ProcessorSettings
                {
                    Operation = transaction.Operation,
                    Culture = _culture,
                    ReportDetailedErrors = _settings.ReportDetailedErrors,
                    TemporaryFilesLocation = Settings.TemporaryFilesLocation,
                    UsePermissionLevels = Settings.UsePermissionLevels,

                    FileExistsAction = transaction.FileExistsAction,
                    ExcludeVersions = transaction.ExcludeVersions,
                    IncludeLists = transaction.IncludeLists,

                    WarnOnVersionHistoryLoss = Settings.WarnOnVersionHistoryLoss,
                    WarnOnContentTypeLoss = Settings.WarnOnContentTypeLoss,
                    WarnOnMetaDataLoss = Settings.WarnOnMetaDataLoss,
                    EnforceRequiredFieldValues = true
                };

                if (!Settings.TransactionLimitsEnabled)
                {
                    // With limits disabled, all three limits are 0, whatever the configured
                    // maximums are.
                    context.MaxItemCount = 0;
                    context.MaxFileCount = 0;
                    context.MaxTransactionSize = 0;
                }
                else if (isAdministrator)
                {
                    context.MaxItemCount = Settings.MaxAdminTransactionItemCount;
                    // The file limit reuses the item-count setting, so item and file caps are
                    // always equal.
                    context.MaxFileCount = Settings.MaxAdminTransactionItemCount;
                    // The size setting is converted to bytes with a long multiplier. 100 gives
                    // 104857600. Multiplying as int would overflow from 2048 up, since 2048 ×
                    // 1048576 is 2^31.
                    context.MaxTransactionSize = 1048576L * Settings.MaxAdminTransactionSize;
                }
                else
                {
                    context.MaxItemCount = Settings.MaxTransactionItemCount;
                    context.MaxFileCount = Settings.MaxTransactionItemCount;
                    context.MaxTransactionSize = 1048576L * Settings.MaxTransactionSize;
                }

                // Only Export carries the transaction filter into the processor settings.
                if (transaction.Operation == CopyMoveOperation.Export)
                    context.Filter = transaction.Filter;

                return context;
            }

            /// <summary>
            /// Gets the SPUser for the specified web as type SPUser
            /// </summary>
            protected SPUser GetUser(SPWeb web)
            {
                // An empty or null user name fails at once with a transaction error. Otherwise the
                // user is ensured on the web.
                String userName = Transaction.UserName;

                if (String.IsNullOrEmpty(userName))
                    throw new CopyMoveTransactionException(Transaction.Id, "User not specified", null);

                try
                {
                    // EnsureSiteUser can add the user to the site. An SPException from it is
                    // swallowed and the method returns null, which callers such as
                    // CreateImportSettings accept as meaning no context user.
                    return web.EnsureSiteUser(userName);
                }
                catch (SPException)
                {
                }

                return null;
            }

            /// <summary>
            /// This function will push a new status into the status history
            /// </summary>
            protected void UpdateStatus(ProcessingPackage item = null, int state = -1, int progressPct = 0)
            {
                // Maps a numeric state to a localized message, then applies only the parts that
                // were supplied. The -1 default keeps the current state, a null message keeps the
                // current text, and 0 percent keeps the current percentage. A percentage therefore
                // cannot be reset to 0 here.
                String message = null;

                switch (state)
                {
                    case 0:
                        message = GetProcessingMessage(item);
                        break;

                    case 1:
                        // Resource keys include the operation name, so a Copy warning looks up
                        // "Status_WarningMessage_Copy".
                        message = Resources.GetString("Status_WarningMessage_" + Transaction.Operation, Culture);
                        break;

                    case 2:
                        message = Resources.GetString("Status_ErrorMessage_" + Transaction.Operation, Culture);
                        break;

                    case 10:
                        message = Resources.GetString("Status_ValidationMessage_" + Transaction.Operation, Culture);
                        break;

                    case 11:
                    case 15:
                        message = GetProcessingMessage(item);
                        break;

                    case 18:
                        message = Resources.GetString("Status_AuditMessage_" + Transaction.Operation, Culture);
                        break;

                    case 19:
                        // The delete message is the one key that does not include the operation
                        // name.
                        message = Resources.GetString("Status_DeleteMessage", Culture);
                        break;

                    case 20:
                        message = Resources.GetString("Status_CleanupMessage_" + Transaction.Operation, Culture);
                        break;

                    default:
                        break;
                }

                // Called even when item is null, so the current item is replaced on every update,
                // including state-only ones.
                SetCurrentItem(item);

                //--------------------------------------------------
                // Update progress time
                Status.ProgressTime = (int) _stopwatch.ElapsedMilliseconds;
                //
                //--------------------------------------------------

                //--------------------------------------------------
                // Command op state if found
                if (state >= 0)
                    Status.State = (CopyMoveState)state;
                //
                //--------------------------------------------------

                //--------------------------------------------------
                // Update message
                if (message != null)
                    Status.Message = message;
                //
                //--------------------------------------------------

                //--------------------------------------------------
                // Command progresschunk if found
                if (progressPct > 0)
                    Status.ProgressPct = progressPct;
                //
                //--------------------------------------------------

                //--------------------------------------------------
                // Push chunk
                RaiseStatusUpdate();
                // Observers are notified before the snapshot is stored. The history receives
                // Status.Clone(), not the shared _status instance that later updates keep
                // changing.
                _statusHistory.Add(Status.Clone());
                //
                //--------------------------------------------------
            }

            /// <summary>
            /// Always sets the state, unlike UpdateStatus, and passes the running counts and
            /// percentage to SetProgress. It then notifies observers and records a snapshot.
            /// </summary>
            private void PushProgress(int state, int progressFolderCount, int progressFileCount, int progressItemCount, int progressByteCount, int progressPct)
            {
                //--------------------------------------------------
                // Setup status
                Status.ProgressTime = (int) _stopwatch.ElapsedMilliseconds;
                Status.State = (CopyMoveState)state;

                Status.SetProgress(progressFolderCount, progressFileCount, progressItemCount, progressByteCount, progressPct);
                //
                //--------------------------------------------------

                //--------------------------------------------------
                // Push update
                RaiseStatusUpdate();
                _statusHistory.Add(Status.Clone());
                //
                //--------------------------------------------------
            }

            /// <summary>
            /// Makes each total equal its progress count, so the status reads as fully done for
            /// every counter. The byte count is Int64 here, so totals above Int32 range fit.
            /// </summary>
            private void PushTotals(int state, int folderCount, int fileCount, int itemCount, Int64 byteCount)
            {
                //--------------------------------------------------
                // Setup simple status
                Status.ProgressTime = (int)_stopwatch.ElapsedMilliseconds;
                Status.State = (CopyMoveState)state;
                Status.TotalFolderCount = folderCount;
                Status.ProgressFolderCount = folderCount;
                Status.TotalFileCount = fileCount;
                Status.ProgressFileCount = fileCount;
                Status.TotalItemCount = itemCount;
                Status.ProgressItemCount = itemCount;
                Status.TotalByteCount = byteCount;
                Status.ProgressByteCount = byteCount;
                //
                //--------------------------------------------------

                //--------------------------------------------------
                // Push update
                RaiseStatusUpdate();
                // Notifies before recording, the same order as the other push methods, so history
                // and events see the same sequence of states.
                _statusHistory.Add(Status.Clone());
                //
                //--------------------------------------------------
            }
        }
        //
        #endregion
    }
}
