/*
 * Supporting types for content deployment: event arguments for import, progress and message
 * events, the deployment and export exception types, a collection of export objects,
 * source-to-target field mappings, and a builder that turns a local directory tree into a
 * deployment manifest. The builder first runs an export of the target list or folder to get a base
 * manifest. It reads that Manifest.xml, deletes it, and then appends one list item with one file
 * entry for each disk file, and one list item with one folder entry for each subdirectory. Set
 * AuthorLoginName and VersionNumber before calling CreateManifestFromFiles, because the generated
 * entries read them. Field mappings pair a source field name with a target name and can be built
 * from "source:target" strings.
 */
#define CODE_ANALYSIS

using System;
using Microsoft.SharePoint;
using AldaTec.Platform.Deployment.Model;
using AldaTec.Platform.Configuration;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Collections;
using AldaTec.Common;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace AldaTec.Platform.Deployment {
    /// <summary>
    /// Provides detailed information about the element which has been imported.
    /// </summary>
    public sealed class BRIRERELImportedElement {

        #region Fields

        /// <summary>
        /// The six references are set once at construction and never change. Each constructor
        /// argument defaults to null, so any of them may be null and readers must check the one
        /// they use.
        /// </summary>
        private readonly SPSite _site;
        private readonly SPWeb _web;
        private readonly SPList _list;
        private readonly SPFolder _folder;
        private readonly SPFile _file;
        private readonly SPListItem _item;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="BRIRERELImportedElement"/> class.
        /// </summary>
        /// <param name="site">The site.</param>
        /// <param name="web">The web.</param>
        /// <param name="list">The list.</param>
        /// <param name="folder">The folder.</param>
        /// <param name="file">The file.</param>
        /// <param name="item">The item.</param>
        internal BRIRERELImportedElement(SPSite site = null, SPWeb web = null, SPList list = null, SPFolder folder = null, SPFile file = null, SPListItem item = null) {
            // Because every argument is optional, a caller can pass only the levels that apply,
            // for example site and web alone, and the rest stay null.
            _site = site;
            _web = web;
            _list = list;
            _folder = folder;
            _file = file;
            _item = item;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Current SPSite instance.
        /// </summary>
        public SPSite Site {
            get {
                return _site;
            }
        }

        /// <summary>
        /// Current SPWeb instance.
        /// </summary>
        public SPWeb Web {
            get {
                return _web;
            }
        }

        /// <summary>
        /// Current SPList instance.
        /// </summary>
        public SPList List {
            get {
                return _list;
            }
        }

        /// <summary>
        /// Current SPFolder instance.
        /// </summary>
        public SPFolder Folder {
            get {
                return _folder;
            }
        }

        /// <summary>
        /// Current SPFile instance.
        /// </summary>
        public SPFile File {
            get {
                return _file;
            }
        }

        /// <summary>
        /// Current SPListItem instance.
        /// </summary>
        public SPListItem Item {
            get {
                return _item;
            }
        }

        #endregion
        
    }

    /// <summary>
    /// A handler can call CancelElementImport to flag the element, and whoever holds these args can
    /// then read the flag through Cancel.
    /// </summary>
    public sealed class BRIRERELImportEventArgs : EventArgs {
        private readonly BRIRERELDeploymentElement _sourceElement;
        private readonly BRIRERELImportedElement _targetElement;
        private readonly BRIRERELUrl _targetUrl;
        /// <summary>
        /// Starts false and only CancelElementImport sets it. Nothing resets it, so once one
        /// handler cancels, a later handler sharing these args cannot undo it.
        /// </summary>
        private bool _cancel;

        /// <summary>
        /// This overload takes no imported element, so TargetElement returns null for args built
        /// here.
        /// </summary>
        internal BRIRERELImportEventArgs(BRIRERELDeploymentElement sourceElement, BRIRERELUrl targetUrl) {
            _sourceElement = sourceElement;
            _targetElement = null;
            _targetUrl = targetUrl;
        }

        internal BRIRERELImportEventArgs(BRIRERELDeploymentElement sourceElement, BRIRERELImportedElement targetElement, BRIRERELUrl targetUrl) {
            _sourceElement = sourceElement;
            _targetElement = targetElement;
            _targetUrl = targetUrl;
        }

        public BRIRERELDeploymentElement SourceElement {
            get {
                return _sourceElement;
            }
        }

        public BRIRERELImportedElement TargetElement {
            get {
                return _targetElement;
            }
        }

        public BRIRERELUrl TargetUrl {
            get {
                return _targetUrl;
            }
        }

        /// <summary>
        /// Read-only; CancelElementImport is the only way to turn it on.
        /// </summary>
        public bool Cancel {
            get {
                return _cancel;
            }
        }

        public void CancelElementImport() {
            _cancel = true;
        }
    }

    public sealed class BRIRERELDeploymentStatisticsEventArgs : EventArgs {

        private readonly BRIRERELDeploymentStatistics _progress;

        /// <summary>
        /// Holds the statistics object given by the caller and exposes it unchanged through
        /// Progress.
        /// </summary>
        internal BRIRERELDeploymentStatisticsEventArgs(BRIRERELDeploymentStatistics progress) {
            _progress = progress;
        }

        public BRIRERELDeploymentStatistics Progress {
            get {
                return _progress;
            }
        }
    }

    /// <summary>
    /// Bundles a message with the element it concerns and an optional exception. The constructor
    /// checks nothing, so any of the three may be null.
    /// </summary>
    public class BRIRERELDeploymentMessageEventArgs : EventArgs {
        private readonly BRIRERELDeploymentElement _element;
        private readonly string _message;
        private readonly Exception _error;

        internal BRIRERELDeploymentMessageEventArgs(BRIRERELDeploymentElement element, string message, Exception error) {
            _element = element;
            _message = message;
            _error = error;
        }

        public BRIRERELDeploymentElement Element {
            get {
                return _element;
            }
        }

        public string Message {
            get {
                return _message;
            }
        }

        public Exception Error {
            get {
                return _error;
            }
        }
    }

    public class BRIRERELDeploymentException : BRIRERELPlatformException {
        
        /// <summary>
        /// Stays -1 unless one of the two errorCode constructors runs. The element constructors
        /// leave it -1, and the errorCode constructors leave Element null, so no single constructor
        /// sets both.
        /// </summary>
        private readonly int _errorCode = -1;
        private readonly BRIRERELDeploymentElement _element;

        /// <summary>
        /// Error code is a HRESULT of SharePoint operation.
        /// </summary>
        public const int Error_SharePoint = 100;

        /// <summary>
        /// A second predefined code to pass as errorCode; this class stores whatever code it is
        /// given and never reads either constant itself.
        /// </summary>
        public const int Error_AccessDenied_ExportItem = 215;

        /// <summary>
        /// Initializes a new instance of the <see cref="BRIRERELDeploymentException"/> class.
        /// </summary>
        public BRIRERELDeploymentException() {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BRIRERELDeploymentException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public BRIRERELDeploymentException(string message)
            : base(message){
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BRIRERELDeploymentException"/> class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="inner">The exception that is the cause of the current exception, or a null reference (Nothing in Visual Basic) if no inner exception is specified.</param>
        public BRIRERELDeploymentException(string message, Exception inner)
            : base(message, inner) {
        }

        public BRIRERELDeploymentException(int errorCode, string message)
            : base(message) {
            _errorCode = errorCode;
        }

        public BRIRERELDeploymentException(int errorCode, string message, Exception inner)
            : base(message, inner) {
            _errorCode = errorCode;
        }

        public BRIRERELDeploymentException(BRIRERELDeploymentElement element, string message)
            : base(message) {
            _element = element;
        }

        public BRIRERELDeploymentException(BRIRERELDeploymentElement element, string message, Exception inner)
            : base(message, inner) {
            _element = element;
        }

        /// <summary>
        /// Error code of the failed operation, or -1 if none was given.
        /// </summary>
        public int ErrorCode {
            get {
                return _errorCode;
            }
        }

        /// <summary>
        /// Provides detailed information about element whose export/import operation has caused the error.
        /// </summary>
        public BRIRERELDeploymentElement Element {
            get {
                return _element;
            }
        }
    }

    public sealed class BRIRERELDeploymentManifestBuilder {
        /// <summary>
        /// Next integer id for generated list items, files and folders; it starts at 10 and grows
        /// by one for each file or directory. It is an instance field that is never reset, so a
        /// second manifest from the same builder continues the numbering: after three files the
        /// next entry gets 13.
        /// </summary>
        private int _idCounter = 10;
        /// <summary>
        /// Version label stamped on every generated item version and file version.
        /// </summary>
        private string _versionNumber = "1.0";
        /// <summary>
        /// When set, it is resolved with EnsureUser on the target web and becomes the export's
        /// context user and the author and editor of every generated entry.
        /// </summary>
        private string _authorLoginName;

        /// <summary>
        /// Initializes a new instance of the <see cref="BRIRERELDeploymentManifestBuilder"/> class.
        /// </summary>
        public BRIRERELDeploymentManifestBuilder() {
        }

        public string AuthorLoginName {
            get {
                return _authorLoginName;
            }
            set {
                _authorLoginName = value;
            }
        }

        public string VersionNumber {
            get {
                return _versionNumber;
            }
            set {
                _versionNumber = value;
            }
        }

        /// <summary>
        /// Opens its own SPSite and SPWeb from the URL and disposes both on return, so the list is
        /// resolved and the manifest is built inside the using blocks. The URL's canonical path
        /// must resolve to a list through GetList.
        /// </summary>
        public BRIRERELDeploymentManifest CreateManifestFromFiles(string sourcePath, string targetUrl, bool recursive) {
            using (var site = new SPSite(targetUrl)) {
                using (var web = site.OpenWeb()) {
                    SPList targetList = web.GetList(new Url(targetUrl).CanonicalPath);
                    return CreateManifestFromFiles(sourcePath, web, targetList, recursive);
                }
            }
        }

        public BRIRERELDeploymentManifest CreateManifestFromFiles(string sourcePath, SPWeb targetWeb, SPList targetList, bool recursive) {
            BRIRERELUrl webAppBrirerelUrl = new BRIRERELUrl(targetWeb.Url).WebApplicationUrl;
            // An empty element mask with FileLocation as the source directory gives the export
            // settings for a manifest skeleton that the directory scan then fills in.
            BRIRERELExportSettings settings = new BRIRERELExportSettings {
                WebApplicationUrl = webAppBrirerelUrl.ToString(),
                IncludeElements = BRIRERELDeploymentElements.EmptyMask,
                FileLocation = sourcePath
            };

            if (!String.IsNullOrEmpty(AuthorLoginName)) {
                // EnsureUser also adds the login to the web if it is not there yet, and the
                // resolved LoginName is stored as the context user.
                settings.ContextUser = targetWeb.EnsureUser(AuthorLoginName).LoginName;
            }

            // The list's root folder URL is the single export object.
            settings.ExportObjects.Add(BRIRERELObjectType.List, targetList.RootFolder.ServerRelativeUrl);
            return CreateManifestFromDirectoryStructure(targetWeb, settings, recursive);
        }

        public BRIRERELDeploymentManifest CreateManifestFromFiles(string sourcePath, SPWeb targetWeb, SPFolder targetFolder, bool recursive) {
            BRIRERELUrl webAppBrirerelUrl = new BRIRERELUrl(targetWeb.Url).WebApplicationUrl;
            BRIRERELExportSettings settings = new BRIRERELExportSettings {
                WebApplicationUrl = webAppBrirerelUrl.ToString(),
                IncludeElements = BRIRERELDeploymentElements.EmptyMask,
                FileLocation = sourcePath
            };

            if (!String.IsNullOrEmpty(AuthorLoginName)) {
                settings.ContextUser = targetWeb.EnsureUser(AuthorLoginName).LoginName;
            }

            // Same flow as the list overload, but the single export object is the given folder's
            // URL.
            settings.ExportObjects.Add(BRIRERELObjectType.Folder, targetFolder.ServerRelativeUrl);
            return CreateManifestFromDirectoryStructure(targetWeb, settings, recursive);
        }

        /// <summary>
        /// SuppressMessage is conditional on the CODE_ANALYSIS symbol, so the define at the top of
        /// the file keeps this attribute in the build.
        /// </summary>
        [SuppressMessage("SPCAF.Rules.SupportabilityGroup", "SPC030207:DoNotWriteToFileSystem", Justification = "By design - temporary disk storage is required for exporting/importing content.")]
        private BRIRERELDeploymentManifest CreateManifestFromDirectoryStructure(SPWeb targetWeb, BRIRERELExportSettings exportSettings, bool recursive) {
            BRIRERELDeploymentManifest manifest;
            int contextUserId;

            // The export runs to completion and is disposed before the code reads Manifest.xml
            // from FileLocation. ReadAllText throws if the file is not there.
            using (var export = new BRIRERELExport(exportSettings)) {
                export.Run();
            }

            string manifestFileName = Path.Combine(exportSettings.FileLocation, "Manifest.xml");
            string manifestXml = System.IO.File.ReadAllText(manifestFileName);
            manifest = BRIRERELDeploymentManifest.Create(manifestXml);
            // The file is deleted right after parsing. Otherwise the directory scan below would
            // list Manifest.xml among the files to add.
            System.IO.File.Delete(manifestFileName);
            manifest.Generator = "External";
            // Stays 0 as author and editor id when no context user was given.
            contextUserId = 0;

            if (!String.IsNullOrEmpty(exportSettings.ContextUser)) {
                SPUser user = targetWeb.EnsureUser(exportSettings.ContextUser);
                // Expects the parsed manifest to contain at least one site. The user is added to
                // that site's user list only if its id is absent, so it is never listed twice.
                BRIRERELSiteElement siteElement = manifest.Sites[0];

                if (siteElement.Users.GetByID(user.ID) == null) {
                    siteElement.Users.Add(new BRIRERELUserElement(user));
                }

                contextUserId = user.ID;
            }

            // Both path and rootPath start at FileLocation. Recursion passes each subdirectory as
            // path while rootPath stays fixed, so every relative path is measured from the top
            // directory.
            GenerateManifestFromDirectoryStructure(manifest, exportSettings.FileLocation, exportSettings.FileLocation, contextUserId, recursive);

            return manifest;
        }

        private void GenerateManifestFromDirectoryStructure(BRIRERELDeploymentManifest manifest, string path, string rootPath, int contextUserId, bool recursive) {
            // Works only on the first site, web and list, and on the first root element of the
            // manifest. Each must exist or the indexers throw.
            BRIRERELWebElement webElement = manifest.Sites[0].Webs[0];
            BRIRERELListElement listElement = webElement.Lists[0];

            // Fields are cleared and versioning is turned off on every call, including each
            // recursive call, which just repeats the same settings.
            listElement.Fields.Clear();
            listElement.EnableVersioning = false;
            listElement.EnableMinorVersions = false;

            // Cuts the web's ServerUrl length off the root element URL and then drops one leading
            // slash. For example, root "/sites/a/Docs" under web "/sites/a" gives "/Docs", then
            // "Docs".
            string webPath = manifest.RootElements[0].Url.Substring(webElement.ServerUrl.Length);

            if (webPath.StartsWith("/")) {
                webPath = webPath.Substring(1);
            }

            foreach (string fileName in Directory.GetFiles(path)) {
                FileInfo file = new FileInfo(fileName);
                // Skips rootPath plus one separator character. Root "C:\src" and file
                // "C:\src\sub\a.txt" give "sub\a.txt", which becomes "sub/a.txt" before
                // Url.Combine joins it to webPath.
                string absoluteFilePath = fileName.Substring(rootPath.Length + 1);
                string relativeFilePath = Url.Combine(webPath, absoluteFilePath.Replace('\\', '/'));

                // Add List items.
                var item = new BRIRERELListItemElement {
                    Url = relativeFilePath,
                    IntId = _idCounter,
                    Created = file.CreationTimeUtc,
                    Author = contextUserId
                };

                // Each item gets one version whose content type is the built-in Document type,
                // with modified time taken from the file's last write time in UTC.
                var itemVersion = new BRIRERELListItemVersionElement(_versionNumber) {
                    Modified = file.LastWriteTimeUtc,
                    Editor = contextUserId,
                    ContentTypeId = SPBuiltInContentTypeId.Document.ToString()
                };

                item.Versions.Add(itemVersion);
                listElement.Items.Add(item);

                // The file entry reuses the list item's Id and Url, and its ItemId is the same
                // counter value as text, which ties the file entry to its list item.
                var spFile = new BRIRERELFileElement {
                    Id = item.Id,
                    Url = relativeFilePath,
                    ListId = listElement.Id.ToString(),
                    ItemId = _idCounter.ToString(CultureInfo.InvariantCulture),
                    Created = file.CreationTimeUtc,
                    Author = contextUserId,
                    Length = file.Length,
                    TotalLength = file.Length
                };

                // The version receives the path relative to rootPath with backslashes kept, unlike
                // the slash-converted Url above.
                var spFileVersion = new BRIRERELFileVersionElement(absoluteFilePath, _versionNumber) {
                    Modified = file.LastWriteTimeUtc,
                    Editor = contextUserId,
                    Length = (int)file.Length
                };

                spFile.Versions.Add(spFileVersion);

                webElement.Files.Add(spFile);
                // Each file adds one to Files and one to ListItems, and its byte length to Bytes.
                manifest.Statistics.Files++;

                manifest.Statistics.ListItems++;
                manifest.Statistics.Bytes += file.Length;
                // Incremented only after both the list item and the file entry have used the
                // value, so the pair shares one id.
                _idCounter++;
            }

            // Recurse into subdirectories of this directory.
            if (recursive) {
                // The folder item is added before the recursive call, so a folder's entry always
                // precedes the entries for its contents. A directory's files come before its
                // subdirectories.
                foreach (string directory in Directory.GetDirectories(path)) {
                    DirectoryInfo dir = new DirectoryInfo(directory);
                    string remainingPath = directory.Substring(rootPath.Length + 1);
                    string relativeDirPath = Url.Combine(webPath, remainingPath.Replace('\\', '/'));

                    // Type is set to Folder here. The file items above set no Type.
                    var folderItem = new BRIRERELListItemElement {
                        IntId = _idCounter,
                        Type = SPFileSystemObjectType.Folder,
                        Url = relativeDirPath,
                        Created = dir.CreationTimeUtc,
                        Author = contextUserId
                    };

                    var folderItemVersion = new BRIRERELListItemVersionElement(_versionNumber) {
                        Modified = dir.LastWriteTimeUtc,
                        Editor = contextUserId,
                        ContentTypeId = SPBuiltInContentTypeId.Folder.ToString()
                    };

                    folderItem.Versions.Add(folderItemVersion);
                    listElement.Items.Add(folderItem);

                    // Mirrors the file entry: same Id and Url as its list item, but ItemId is
                    // passed as an int rather than text.
                    var spfolder = new BRIRERELFolderElement {
                        Id = folderItem.Id,
                        Url = relativeDirPath,
                        ListId = listElement.Id.ToString(),
                        ItemId = _idCounter,
                        Created = dir.CreationTimeUtc,
                        Modified = dir.LastWriteTimeUtc,
                        Author = contextUserId,
                        Editor = contextUserId
                    };

                    webElement.Folders.Add(spfolder);
                    manifest.Statistics.Folders++;

                    // Each directory adds one to Folders and one to ListItems; directories add
                    // nothing to Bytes.
                    manifest.Statistics.ListItems++;
                    
                    _idCounter++;

                    // Recursion depth follows directory depth. Statistics and _idCounter
                    // accumulate across all levels.
                    GenerateManifestFromDirectoryStructure(manifest, directory, rootPath, contextUserId, recursive);
                }
            }
        }
    }

    /// <summary>
    /// Adds no members. It passes each constructor through to the base type, so export failures can
    /// be caught apart from other deployment errors.
    /// </summary>
    public class BRIRERELExportException : BRIRERELDeploymentException {

        /// <summary>
        /// Initializes a new instance of the <see cref="BRIRERELExportException"/> class.
        /// </summary>
        public BRIRERELExportException() {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BRIRERELExportException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public BRIRERELExportException(string message)
            : base(message){
        }

        public BRIRERELExportException(BRIRERELDeploymentElement element, string message)
            : base(element, message) {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BRIRERELExportException"/> class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="inner">The exception that is the cause of the current exception, or a null reference (Nothing in Visual Basic) if no inner exception is specified.</param>
        public BRIRERELExportException(string message, Exception inner)
            : base(message, inner) {
        }

        public BRIRERELExportException(int errorCode, string message)
            : base(errorCode, message) {
        }

        public BRIRERELExportException(int errorCode, string message, Exception inner)
            : base(errorCode, message, inner) {
        }
    }

    public class BRIRERELExportObjectCollection : ConfigurationElementCollection<BRIRERELExportObject> {

        internal BRIRERELExportObjectCollection() {
        }

        internal BRIRERELExportObjectCollection(BRIRERELExportSettings parent)
            : base(parent) {
        }

        /// <summary>
        /// Builds the export object, sets the optional root folder URL (null when omitted), adds
        /// it, and returns it so the caller can adjust it further.
        /// </summary>
        public BRIRERELExportObject Add(BRIRERELObjectType type, string url, string rootFolderUrl = null) {
            var obj = new BRIRERELExportObject(type, url);
            obj.RootFolderUrl = rootFolderUrl;
            Add(obj);
            return obj;
        }
    }

    [Serializable]
    [XmlRoot("FieldMapping", Namespace = "http://www.contoso.example/platform/deployment", IsNullable = false)]
    public sealed class BRIRERELFieldMapping : ConfigurationElement {
        private string _sourceField;
        private string _targetField;

        public BRIRERELFieldMapping() {
        }

        /// <summary>
        /// Takes the two names as given, without checks, so either may be null or empty.
        /// </summary>
        public BRIRERELFieldMapping(string sourceField, string targetField) {
            _sourceField = sourceField;
            _targetField = targetField;
        }

        [XmlAttribute(AttributeName = "source")]
        public string SourceField {
            get {
                return _sourceField;
            }
            set {
                // FailIfFrozen, inherited from ConfigurationElement, runs before the field
                // changes. A frozen mapping therefore keeps its values.
                FailIfFrozen();
                _sourceField = value;
            }
        }

        [XmlAttribute(AttributeName = "target")]
        public string TargetField {
            get {
                return _targetField;
            }
            set {
                FailIfFrozen();
                _targetField = value;
            }
        }

        /// <summary>
        /// Produces "source:target", the same form Add(string) parses. A null name becomes an empty
        /// side, for example "Title:".
        /// </summary>
        public override string ToString() {
            return String.Join(":", new string[] { _sourceField, _targetField });
        }

        /// <summary>
        /// Both names must match with ordinal, case-sensitive string comparison, and base.Equals
        /// must also hold.
        /// </summary>
        public override bool Equals(object obj) {
            if (obj == null) {
                return false;
            }

            var other = obj as BRIRERELFieldMapping;

            if (other == null) {
                return false;
            }

            if (_sourceField != other._sourceField) {
                return false;
            }

            if (_targetField != other._targetField) {
                return false;
            }

            return base.Equals(obj);
        }

        /// <summary>
        /// Starts from the base hash and folds in each name with multiplier 29; a null name adds 0.
        /// It uses the same fields that Equals compares.
        /// </summary>
        public override int GetHashCode() {
            int hash = base.GetHashCode();
            hash = (29 * hash) + (_sourceField != null ? _sourceField.GetHashCode() : 0);
            hash = (29 * hash) + (_targetField != null ? _targetField.GetHashCode() : 0);
            return hash;
        }
    }

    public class BRIRERELFieldMappingCollection : ConfigurationElementCollection<BRIRERELFieldMapping> {

        public BRIRERELFieldMappingCollection() {
        }

        public BRIRERELFieldMappingCollection(ConfigurationElement parent)
            : base(parent) {
        }

        /// <summary>
        /// Returns the target of the first mapping, in enumeration order, whose source matches
        /// ignoring case, or null if none matches. sourceField must not be null, because Equals is
        /// called on it.
        /// </summary>
        public string this[string sourceField] {
            get {
                foreach (BRIRERELFieldMapping fieldMapping in this) {
                    if (sourceField.Equals(fieldMapping.SourceField, StringComparison.OrdinalIgnoreCase)) {
                        return fieldMapping.TargetField;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Splits on every colon and adds a mapping only when there are exactly two parts. "a:b"
        /// adds a to b, while "a" or "a:b:c" adds nothing and raises no error. ":b" adds a mapping
        /// with an empty source.
        /// </summary>
        public void Add(string mapping) {
            string[] mapParts = mapping.Split(':');

            if (mapParts.Length == 2) {
                string sourceField = mapParts[0];
                string targetField = mapParts[1];

                Add(new BRIRERELFieldMapping(sourceField, targetField));
            }
        }

        public void Add(string sourceFieldName, string targetFieldName) {
            Add(new BRIRERELFieldMapping(sourceFieldName, targetFieldName));
        }

        /// <summary>
        /// Creates a new mapping from each element's two names, so the collection never holds the
        /// caller's instances.
        /// </summary>
        public void AddRange(IEnumerable<BRIRERELFieldMapping> mappings) {
            foreach (var mapping in mappings) {
                Add(mapping.SourceField, mapping.TargetField);
            }
        }
    }
}
