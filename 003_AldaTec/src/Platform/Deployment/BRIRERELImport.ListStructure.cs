/*
 * Imports list views, site and list content types, folders and list items from a deployment
 * package into a SharePoint site through the server object model. Each import method maps the
 * element's source URL to a target URL with MapUrl and gets a DeploymentContext for it with
 * GetContext. It then compares the element with what already exists, creating missing objects and
 * rewriting existing ones only when a value differs or IsOverwritable allows it. Changes to one
 * object are collected and written with a single Update call, while document templates and
 * document set snapshots are queued on the shared commitActions list for a later step. Errors are
 * raised as BRIRERELImportException, and several recoverable ones become warnings through
 * SignalWarning unless Settings.HaltOnWarning is set.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Diagnostics.CodeAnalysis;
using Microsoft.SharePoint;
using Microsoft.Office.DocumentManagement.DocumentSets;
using AldaTec.ComponentModel;
using AldaTec.Common;
using AldaTec.Platform.Deployment.Model;
using AldaTec.Platform.Extensions;

namespace AldaTec.Platform.Deployment {
    /// <summary>
    /// Provides methods for importing SharePoint deployment packages.
    /// </summary>
    public partial class BRIRERELImport : BRIRERELDeployment {
        #region JQ plugin
        private partial class ObjectModelImporter : DeploymentProcessor {
            #region List view members
            /// <summary>
            /// Brings each view of the list element into the target list. A view is matched to an
            /// existing one by title, ignoring case, or created when none matches. It is then
            /// always passed to UpdateListView, so settings that the Views.Add overloads do not
            /// take, such as scope and hidden state, are applied to new views as well.
            /// </summary>
            private void ImportListViews(BRIRERELListElement element) {
                // Get the web and web-relative path to the list
                BRIRERELWebElement parentWebElement = element.ParentWeb;
                // The list is opened through the context of its parent web, found by mapping the
                // parent web's URL, and then looked up by the list's own mapped path.
                BRIRERELUrl weburl = MapUrl(parentWebElement.ServerUrl);
                DeploymentContext webContext = GetContext((Url)weburl);

                string listPath = MapUrl(element.ServerUrl).Path;
                SPList list = webContext.Web.GetList(listPath);

                log.Debug("Importing list views to '{0}'", listPath);

                SPViewCollection views = list.Views;
                foreach (BRIRERELListViewElement viewElement in element.Views) {
                    SPView currentView = null;

                    // Only the first view whose title matches is used, so an element titled 'all
                    // items' matches a view titled 'All Items'.
                    foreach (SPView view in views) {
                        if (view.Title.Equals(viewElement.Title, StringComparison.OrdinalIgnoreCase)) {
                            currentView = view;
                            break;
                        }
                    }

                    if (currentView == null) {
                        currentView = CreateListView(viewElement, list);
                    }

                    UpdateListView(viewElement, currentView);
                }
            }

            /// <summary>
            /// Creates the view with Views.Add, passing the element's field names in package order
            /// together with its query, row limit, paging and default-view flags.
            /// </summary>
            private SPView CreateListView(BRIRERELListViewElement viewElement, SPList list) {
                log.Debug("Creating list view '{0}'", viewElement.Title);

                SPView added;
                StringCollection viewFields = new StringCollection();
                foreach (BRIRERELStringElement fieldRef in viewElement.ViewFields) {
                    viewFields.Add(fieldRef.Value);
                }

                // When a type is given it is upper-cased before the switch, so 'Calendar' and
                // 'calendar' both select the Calendar view type, and the longer Add overload also
                // receives the Personal flag. Any other text, such as 'Board', throws before any
                // view is created.
                if (!string.IsNullOrEmpty(viewElement.Type)) {
                    SPViewCollection.SPViewType type;

                    switch (viewElement.Type.ToUpper()) {
                        case "CALENDAR":
                            type = SPViewCollection.SPViewType.Calendar;
                            break;
                        case "CHART":
                            type = SPViewCollection.SPViewType.Chart;
                            break;
                        case "GANTT":
                            type = SPViewCollection.SPViewType.Gantt;
                            break;
                        case "GRID":
                            type = SPViewCollection.SPViewType.Grid;
                            break;
                        case "HTML":
                            type = SPViewCollection.SPViewType.Html;
                            break;
                        case "RECURRENCE":
                            type = SPViewCollection.SPViewType.Recurrence;
                            break;
                        default:
                            string innerMessage =
                              string.Format("Invalid view type '{0}' on the list view named '{1}'",
                                            viewElement.Type, viewElement.Title);
                            throw new BRIRERELImportException(viewElement, innerMessage);
                    }

                    added = list.Views.Add(viewElement.Title, viewFields, viewElement.Query, viewElement.RowLimit, viewElement.Paged,
                                   viewElement.DefaultView, type,
                                   viewElement.Personal);
                }
                else {
                    // Without a type the shorter overload is used and the Personal flag is not
                    // passed.
                    added = list.Views.Add(viewElement.Title, viewFields, viewElement.Query, viewElement.RowLimit, viewElement.Paged,
                                viewElement.DefaultView);
                }

                return added;
            }

            /// <summary>
            /// Applies the element's settings to an existing or newly created view and calls Update
            /// once at the end, only when at least one value changed. Title, query and scope are
            /// changed only when the element gives a non-empty value. Hidden and RowLimit are
            /// always compared and copied, so the element's value wins even when it is the default.
            /// </summary>
            private void UpdateListView(BRIRERELListViewElement viewElement, SPView view) {
                bool updated = false;

                if (!string.IsNullOrEmpty(viewElement.Title) && viewElement.Title != view.Title) {
                    view.Title = viewElement.Title;
                    updated = true;
                }

                if (!string.IsNullOrEmpty(viewElement.Query) && viewElement.Query != view.Query) {
                    view.Query = viewElement.Query;
                    updated = true;
                }

                if (!string.IsNullOrEmpty(viewElement.Scope)) {
                    // Scope is compared as the enum member's name. Enum.Parse with this overload
                    // matches names case-sensitively, so text that names no SPViewScope member
                    // raises ArgumentException, which is rethrown as an import error carrying the
                    // view element.
                    if (viewElement.Scope != view.Scope.ToString()) {
                        try {
                            view.Scope = (SPViewScope)Enum.Parse(typeof(SPViewScope), viewElement.Scope);
                            updated = true;
                        }
                        catch (ArgumentException ex) {
                            string innerMessage =
                              string.Format("Invalid view scope '{0}' on the list view named '{1}'", viewElement.Scope,
                                            viewElement.Title);
                            throw new BRIRERELImportException(viewElement, innerMessage, ex);
                        }
                    }
                }

                // UpdateViewFields writes field changes straight into view.ViewFields; the flag it
                // returns only decides whether view.Update runs below.
                if (UpdateViewFields(viewElement, view)) {
                    updated = true;
                }


                if (view.Hidden != viewElement.Hidden) {
                    view.Hidden = viewElement.Hidden;
                    updated = true;
                }

                if (view.RowLimit != viewElement.RowLimit) {
                    view.RowLimit = viewElement.RowLimit;
                    updated = true;
                }

                if (updated) {
                    log.Debug("Updating list view '{0}'", viewElement.Title);
                    view.Update();
                }
            }

            /// <summary>
            /// Reports whether the view's field list differs from the element's and, if it does,
            /// rebuilds it. Lists of different length always count as different. Lists of equal
            /// length are compared position by position with case-sensitive Equals. For example,
            /// element fields Title, Created against view fields Title, Modified match at index 0
            /// and differ at index 1, so the result is true and both fields are re-added in element
            /// order.
            /// </summary>
            private bool UpdateViewFields(BRIRERELListViewElement viewElement, SPView view) {
                bool viewFieldsUpdated = true;

                if (viewElement.ViewFields.Count == view.ViewFields.Count) {
                    viewFieldsUpdated = false;
                    int i = 0;
                    foreach (BRIRERELStringElement viewFieldElement in viewElement.ViewFields) {
                        if (!viewFieldElement.Value.Equals(view.ViewFields[i++])) {
                            viewFieldsUpdated = true;
                            break;
                        }
                    }
                }

                if (viewFieldsUpdated) {
                    // All fields are cleared before re-adding, so a field that fails to add below
                    // ends up missing from the view instead of keeping its earlier place.
                    view.ViewFields.DeleteAll();

                    foreach (BRIRERELStringElement viewFieldDescriptor in viewElement.ViewFields) {
                        try {
                            view.ViewFields.Add(viewFieldDescriptor.Value);
                        }
                        catch (ArgumentException exception) {
                            // A field name the view cannot add raises ArgumentException. With
                            // HaltOnWarning this stops the import; otherwise it is logged and
                            // signalled as a warning, and the remaining fields are still added.
                            string innerMessage =
                                string.Format("The field '{0}' does not exist and cannot be added to the view '{1}'",
                                              viewFieldDescriptor.Value, view.Title);
                            if (Settings.HaltOnWarning) {
                                throw new BRIRERELImportException(viewFieldDescriptor, innerMessage, exception);
                            }

                            log.Warn(innerMessage);
                            SignalWarning(viewFieldDescriptor, innerMessage, null);
                        }
                    }
                }

                return viewFieldsUpdated;
            }

            #endregion

            #region Content type members

            /// <summary>
            /// Creates the web element's site content types that are missing, looking each up by
            /// name in the web's AvailableContentTypes. A missing type is built from a parent found
            /// by name in that collection and added to the web's own ContentTypes. Elements already
            /// marked processed are skipped and each handled element is marked, so a content type
            /// that appears under several web elements is imported once.
            /// </summary>
            [SuppressMessage("SPCAF.Rules.BestPracticesGroup", "SPC055201:ConsiderBestMatchForContentTypesRetrieval",
                Justification = "By design to support mapping content types by name across site collections.")]
            private void ImportSiteContentTypes(BRIRERELWebElement element) {
                BRIRERELUrl url = MapUrl(element.ServerUrl);
                DeploymentContext context = GetContext((Url)url);
                foreach (BRIRERELContentTypeElement contentType in element.ContentTypes) {
                    if (IsProcessed(contentType)) {
                        continue;
                    }

                    // The collection is read from the web again on each pass, so a parent added
                    // earlier in this loop can be found by a later child.
                    SPContentTypeCollection availableContentTypes = context.Web.AvailableContentTypes;
                    // For an existing content type, updated starts from IsOverwritable for site
                    // content types; a newly created one is always written.
                    bool updated = IsOverwritable(BRIRERELDeploymentElements.SiteContentTypes);
                    var createdContentType = availableContentTypes[contentType.Name];
                    if (createdContentType == null) {
                        log.Info("Importing site content type '{0}'", contentType.Name);
                        SPContentType parentContentType = availableContentTypes[contentType.Parent];
                        // A parent that cannot be found by name stops the import before anything
                        // is added for this element.
                        if (parentContentType == null) {
                            string innerMessage =
                            string.Format("Parent content type {0} does not exist!", contentType.Parent);
                            throw new BRIRERELImportException(contentType, innerMessage);
                        }
                        createdContentType = new SPContentType(parentContentType, context.Web.ContentTypes, contentType.Name);
                        createdContentType = context.Web.ContentTypes.Add(createdContentType);
                        updated = true;
                    }

                    // Properties and field links are written for new content types, and for
                    // existing ones only when IsOverwritable allows it.
                    if (updated) {
                        UpdateContentTypeProperties(contentType, createdContentType);
                        if (contentType.HasFieldRefs) {
                            UpdateFieldLinks(context, contentType, createdContentType);
                        }
                    }

                    MarkProcessed((Element)contentType);
                }
            }

            /// <summary>
            /// Brings the list's content types in line with the element. Missing ones are created
            /// from parents found in context.AnnotationContentTypes. Existing ones are updated when
            /// IsOverwritable allows it. List content types the element does not name are deleted
            /// unless sealed. Names are compared in lower case, so 'Document' in the package
            /// matches 'document' in the list.
            /// </summary>
            [SuppressMessage("SPCAF.Rules.BestPracticesGroup", "SPC055201:ConsiderBestMatchForContentTypesRetrieval",
                Justification = "By design to support mapping content types by name across site collections.")]
            private void ImportListContentTypes(BRIRERELListElement element) {
                BRIRERELUrl listUrl = MapUrl(element.ServerUrl);
                var context = GetContext(listUrl);

                string listPath = listUrl.Path;

                SPList list = context.List;

                var ctlist = context.AnnotationContentTypes;
                // Record what content type exist in the list before the start of the import
                StringCollection originalListContentTypes = new StringCollection();
                // The recorded names also serve as the deletion list: each name matched below is
                // removed, and whatever remains after the loop is deleted.
                foreach (SPContentType listContentType in list.ContentTypes) {
                    originalListContentTypes.Add(listContentType.Name.ToLower());
                }

                foreach (BRIRERELContentTypeElement contentType in element.ContentTypes) {
                    // The list variable is cleared at the end of each pass, so from the second
                    // element on, the list is fetched again by its path through GetList.
                    if (list == null) {
                        list = context.Web.GetList(listPath);
                    }

                    SPContentType listContentType = null;
                    SPContentTypeCollection listContentTypes = null;

                    string name = contentType.Name.ToLower();

                    // Only names present before the import are looked up, and each is removed once
                    // matched. A second element with the same name, in any letter case, therefore
                    // goes down the creation path.
                    if (originalListContentTypes.Contains(name)) {
                        listContentTypes = list.ContentTypes;
                        listContentType = listContentTypes[contentType.Name];
                        originalListContentTypes.Remove(name);
                    }

                    // As for site content types, new list content types are always written, while
                    // existing ones depend on IsOverwritable for list content types.
                    bool updated = IsOverwritable(BRIRERELDeploymentElements.ListContentTypes);
                    if (listContentType == null) {
                        log.Debug("Importing list content type '{0}'", contentType.Name);
                        // The parent of a list content type is looked up in context.AnnotationContentTypes, not in the
                        // list's own collection.
                        SPContentType parentContentType = ctlist[contentType.Parent];
                        if (parentContentType == null) {
                            string innerMessage =
                            string.Format("Parent content type {0} does not exist!", contentType.Parent);
                            throw new BRIRERELImportException(contentType, innerMessage);
                        }

                        if (listContentTypes == null) {
                            listContentTypes = list.ContentTypes;
                        }

                        // The new content type is built against the list's collection and added to
                        // it, and the object returned by Add is used for the property and field
                        // link updates.
                        listContentType = new SPContentType(parentContentType, listContentTypes, contentType.Name);
                        listContentType = listContentTypes.Add(listContentType);
                        updated = true;
                    }

                    if (updated) {
                        UpdateContentTypeProperties(contentType, listContentType);
                        if (contentType.HasFieldRefs) {
                            UpdateFieldLinks(context, contentType, listContentType);
                        }
                    }

                    list = null;
                }

                // Remove content types assigned to the list from the original content type list
                if (originalListContentTypes.Count > 0) {
                    // Example: a list holding Item, Document and Folder with only Document in the
                    // package leaves 'item' and 'folder' here. Each is looked up by that
                    // lower-cased name, skipped when sealed and otherwise deleted.
                    list = context.Web.GetList(listPath);

                    foreach (string oldContentTypeName in originalListContentTypes) {
                        try {
                            SPContentType oldListContentType = list.ContentTypes[oldContentTypeName];

                            if (oldListContentType.Sealed) {
                                // System content type
                                continue;
                            }

                            log.Debug("Deleting list content type '{0}'", oldContentTypeName);
                            oldListContentType.Delete();
                        }
                        catch (SPException exception) {
                            // A deletion that SharePoint rejects with SPException is reported as a
                            // content type still in use. It stops the import only with
                            // HaltOnWarning; otherwise the loop moves on to the next name.
                            string innerMessage =
                              string.Format("Cannot delete the list content type '{0}' - it is still in use.",
                                            oldContentTypeName);
                            if (Settings.HaltOnWarning) {
                                throw new BRIRERELImportException(null, innerMessage, exception);
                            }

                            log.Warn(innerMessage);
                            SignalWarning(null, innerMessage, exception);
                        }
                    }
                }
            }

            /// <summary>
            /// Copies group and description from the element when it provides them and they differ,
            /// then calls Update once if either changed. A null Group or Description in the element
            /// leaves the current value untouched, whereas an empty string is still compared and
            /// can overwrite it.
            /// </summary>
            private void UpdateContentTypeProperties(BRIRERELContentTypeElement contentTypeElement, SPContentType contentType) {
                bool updated = false;

                // Update the group if specified and different
                if (contentTypeElement.Group != null) {
                    if (contentType.Group == null || !contentTypeElement.Group.Equals(contentType.Group)) {
                        contentType.Group = contentTypeElement.Group;
                        updated = true;
                    }
                }

                // Update the description if specified and different
                if (contentTypeElement.Description != null) {
                    if (contentType.Description == null || !contentTypeElement.Description.Equals(contentType.Description)) {
                        contentType.Description = contentTypeElement.Description;
                        updated = true;
                    }
                }

                // A differing document template is queued on commitActions rather than set now, so it does not
                // make this method call Update.
                if (!string.IsNullOrEmpty(contentTypeElement.DocumentTemplate) && !contentTypeElement.DocumentTemplate.Equals(contentType.DocumentTemplate, StringComparison.OrdinalIgnoreCase)) {
                    // The template comparison ignores case, so 'Template.DOCX' against
                    // 'template.docx' queues nothing.
                    commitActions.Add(new ContentTypeAsTemplateStep(this, contentType, contentTypeElement.DocumentTemplate));
                }

                // Update the properties of the content type if any changes were made
                if (updated) {
                    log.Info("Updating properties of the site content type '{0}'", contentTypeElement.Name);
                    contentType.Update();
                }
            }

            /// <summary>
            /// Adds a field link for each field reference in the element that the content type does
            /// not already have, then calls Update once if any was added. Existing links are
            /// matched by lower-cased name, and links the element does not name are left in place.
            /// A field is looked up first in the available fields of rootContext's web and, for a
            /// list content type, then by internal name in its list's fields; if both fail, the
            /// import stops.
            /// </summary>
            private void UpdateFieldLinks(DeploymentContext rootContext, BRIRERELContentTypeElement contentType,
                                             SPContentType sharePointContentType) {
                Hashtable currentFieldLinks = new Hashtable();
                foreach (SPFieldLink ctFieldLink in sharePointContentType.FieldLinks) {
                    currentFieldLinks.Add(ctFieldLink.Name.ToLower(), ctFieldLink);
                }

                var fields = rootContext.Web.AvailableFields;
                bool updated = false;
                foreach (BRIRERELFieldRefElement fieldRef in contentType.FieldRefs) {
                    if (!currentFieldLinks.ContainsKey(fieldRef.Name.ToLower())) {
                        var field = fields.TryGetField(fieldRef.Name);

                        if (field == null && sharePointContentType.ParentList != null) {
                            // Look for the field in the parent list
                            field = sharePointContentType.ParentList.Fields.GetFieldByInternalName(fieldRef.Name);
                        }

                        if (field != null) {
                            log.Debug("Adding field link '{0}'", field.InternalName);
                            sharePointContentType.FieldLinks.Add(new SPFieldLink(field));
                            updated = true;
                        }
                        else {
                            string innerMessage =
                              string.Format("The referenced field '{0}' on the content type '{1}' does not exist.",
                                            fieldRef.Name, contentType.Name);
                            throw new BRIRERELImportException(fieldRef, innerMessage);
                        }
                    }
                }

                if (updated) {
                    sharePointContentType.Update();
                }
            }

            #endregion

            #region Folder members

            /// <summary>
            /// Imports the web element's folders only when it has some and folders are included in
            /// the deployment; ImportFolder's boolean result is not used here.
            /// </summary>
            private void ImportWebFolders(BRIRERELWebElement deploymentElement) {
                if (deploymentElement.HasFolders && IsIncluded(BRIRERELDeploymentElements.Folders)) {
                    log.Debug("Importing Web folders");
                    foreach (BRIRERELFolderElement folderElement in deploymentElement.Folders) {
                        ImportFolder(folderElement);
                    }
                }
            }

            /// <summary>
            /// Creates one folder at the mapped URL and returns true, or returns false when the
            /// folder is filtered out or already exists and may not be overwritten. An existing
            /// folder that may be overwritten is deleted first and then created again. Inside a
            /// list it becomes a folder item or document set whose versions, document ID and role
            /// assignments are imported; outside a list it is a plain web folder. SQL and
            /// SharePoint errors are wrapped with the element attached, while import exceptions
            /// thrown here pass through unchanged.
            /// </summary>
            private bool ImportFolder(BRIRERELFolderElement element) {
                BRIRERELUrl folderUrl = MapUrl(element.ServerUrl);
                OnElementImporting((BRIRERELDeploymentElement)element, folderUrl);
                log.Debug("Importing source folder '{0}' to '{1}'", element.ServerUrl, folderUrl);

                BRIRERELListItemElement listItemElement = element.Item;
                // When the folder's own item is filtered out, the folder is still created if it
                // holds at least one included file. The match is a prefix test on the item URL,
                // bounded at a '/'.
                if (listItemElement != null && Settings.HasImportObjects && !Settings.ImportObjects.Include(listItemElement)) {
                    // Example: for the folder 'Docs/A', an included file 'Docs/A/x.docx' keeps the
                    // folder, but 'Docs/AB/y.docx' does not count. Files in deeper subfolders also
                    // match, because the test is a prefix.
                    bool found = false;
                    // Look for an included file contained in this folder
                    foreach (BRIRERELListItemElement item in listItemElement.ParentList.Items) {
                        if (item.Type == SPFileSystemObjectType.File
                            && item.Url.StartsWith(element.Url + "/")
                            && Settings.ImportObjects.Include(item)
                            ) {
                            found = true;
                            break;
                        }
                    }

                    if (!found) {
                        log.Debug("Import object not included! Skipping import of the folder '{0}'", folderUrl);
                        return false;
                    }
                }

                try {
                    // The context is resolved from the folder's parent URL, and the folder is then
                    // addressed by its canonical path within that web.
                    DeploymentContext context = GetContext((Url)folderUrl.Parent);
                    string folderRelativePath = folderUrl.CanonicalPath;
                    SPFolder folder = context.Web.TryGetFolder(folderRelativePath);
                    if (folder != null) {
                        if (!IsOverwritable(BRIRERELDeploymentElements.Folders)) {
                            log.Debug("Skipping import of existing folder '{0}'", folderUrl);
                            return false;
                        }

                        log.Debug("Deleting folder '{0}'", folderUrl);
                        folder.Delete();
                        folder = null;
                    }

                    string folderName;
                    const SPBasePermissions permEdit = SPBasePermissions.AddListItems;
                    // The current user needs AddListItems on the context's web. The check is made
                    // with no list item and before anything is created.
                    if (!HasPermissions(context, (SPListItem)null, permEdit)) {
                        string innerMessage =
                          Resources.FormatString("BRIRERELImport_ImportFolder_AccessError_Template", user, folderUrl);
                        throw new BRIRERELImportException(element, innerMessage);
                    }

                    SPFolder parentFolder;
                    // The path is split at its last '/'. 'Docs/Sub/New' gives the parent
                    // 'Docs/Sub' and the name 'New', while 'New', with no separator, is created
                    // under the web's root folder. A slash at index 0 also takes the root-folder
                    // branch, with the whole path as the name.
                    int separatorIndex = folderRelativePath.LastIndexOf('/');
                    if (separatorIndex > 0) {
                        string parentFolderPath = folderRelativePath.Substring(0, separatorIndex);
                        folderName = folderRelativePath.Substring(separatorIndex + 1);
                        parentFolder = context.Web.TryGetFolder(parentFolderPath);
                    }
                    else {
                        parentFolder = context.Web.RootFolder;
                        folderName = folderRelativePath;
                    }

                    // A null result and a folder that does not exist both stop the import, so the
                    // parent folder has to be present before its children.
                    if (parentFolder == null || !parentFolder.Exists) {
                        string innerMessage =
                          string.Format(
                            "Error importing folder '{0}' because the parent folder '{1}' does not exist.",
                            folderUrl, folderUrl.Parent);
                        throw new BRIRERELImportException(element, innerMessage);
                    }


                    Guid listId = parentFolder.ParentListId;
                    // A non-empty ParentListId means the parent folder belongs to a list, so the
                    // new folder must be a list item. The manifest then has to give a list item
                    // element of type Folder with at least one version.
                    if (listId != Guid.Empty) {
                        if (listItemElement == null) {
                            string innerMessage =
                            string.Format("The import manifest does not contain a list item for the list folder '{0}'",
                            folderRelativePath);
                            throw new BRIRERELImportException(element, innerMessage);
                        }

                        if (listItemElement.Type != SPFileSystemObjectType.Folder) {
                            string innerMessage =
                              string.Format(
                            "Wrong type attribute '{0}' on list item for the folder {1}. Expected type 'Folder'",
                            listItemElement.Type, element.ServerUrl);
                            throw new BRIRERELImportException(element, innerMessage);
                        }

                        if (!listItemElement.HasVersions) {
                            string innerMessage =
                                string.Format(
                                  "The list item for the list folder '{0}' does not have any item versions - it must contain a least one version.",
                                  folderRelativePath);
                            throw new BRIRERELImportException(element, innerMessage);
                        }

                        // Folder is located in a document library or other folder capable list and is not a web folder
                        SPList list = context.Web.Lists[listId];
                        SPListItem listItem = null;

                        // Version 0's content type ID decides the kind of folder. An ID starting
                        // with the Document Set ID's text, in a parent that is neither a document
                        // set nor a folder inside one, creates a document set. When
                        // CreateDocumentSet returns null, a plain folder item is added instead.
                        string contentTypeId = listItemElement.Versions[0].ContentTypeId;
                        if (contentTypeId != null && contentTypeId.StartsWith(SPBuiltInContentTypeId.DocumentSet.ToString()) && !parentFolder.IsDocumentSetOrDocumentSetFolder()) {
                            log.Debug("Creating Document Set '{0}'", folderRelativePath);
                            listItem = CreateDocumentSet(folderName, list, parentFolder, listItemElement);
                        }

                        // updated starts true only for a folder item added here, so its first
                        // version is saved even when ImportListItemVersion changes nothing; a new
                        // document set starts false.
                        bool updated = false;
                        if (listItem == null) {
                            log.Debug("Creating list folder '{0}'", folderRelativePath);
                            listItem = list.AddItem(parentFolder.ServerRelativeUrl, SPFileSystemObjectType.Folder, folderName);
                            updated = true;
                        }


                        int i;
                        // Chooses the first version to import. All versions are imported when the
                        // context's list has versioning and all versions are requested, or
                        // whenever all major versions are requested; otherwise only the last
                        // version is imported. Example: with three versions and neither setting, i
                        // starts at 2 and one pass runs; with AllMajor it starts at 0 and three
                        // passes run.
                        if ((context.List.EnableVersioning && Settings.IncludeVersions == BRIRERELIncludeVersions.All)
                            || Settings.IncludeVersions == BRIRERELIncludeVersions.AllMajor) {
                            i = 0;
                        }
                        else {
                            i = listItemElement.Versions.Count - 1;
                        }

                        bool firstVersion = true;
                        while (i < listItemElement.Versions.Count) {
                            BRIRERELListItemVersionElement versionDescriptor = listItemElement.Versions[i++];
                            log.Debug("Importing list folder version {0}", versionDescriptor.Version);

                            // firstVersion is passed to ImportListItemVersion and limits the
                            // document ID restore to the first imported version. That is not
                            // version 0 when only the last version is imported.
                            if (ImportListItemVersion(context, listItem, versionDescriptor, firstVersion, null)) {
                                updated = true;
                            }

                            // Set fields on first version only
                            if (firstVersion && RestoreDocumentId(context, listItem, listItemElement)) {
                                updated = true;
                            }

                            // Each version's changes are saved with their own Update, and the flag
                            // is reset so the next version saves only its own changes.
                            if (updated) {
                                listItem.Update();
                                updated = false;
                            }

                            // Set the moderation status
                            if (Settings.PreserveModerationStatus) {
                                // Moderation status is applied after the version's values are
                                // saved, with a separate Update only when ProcessListItemVersion
                                // reports a change.
                                if (ProcessListItemVersion(list, versionDescriptor, listItem)) {
                                    listItem.Update();
                                }
                            }

                            // The version of the list folder is displayed in the deployment log
                            ProvisionFileVersionDetails(context, listId, listItem.ID, listItemElement, versionDescriptor);

                            firstVersion = false;
                        }

                        // Import list folder role assignments 
                        if (IsIncluded(BRIRERELDeploymentElements.ListItemRoleAssignments) && listItemElement.HasRoleAssignments) {
                            ImportRoleAssignments(context, listItemElement, listItem);
                        }

                        // The imported element is announced with the item's folder and the item
                        // itself, and folder item progress is counted. The web folder branch below
                        // passes only the folder and counts folder progress.
                        OnElementImported((BRIRERELDeploymentElement)element, new BRIRERELImportedElement(null, null, null, listItem.Folder, null, listItem), folderUrl);
                        SignalFolderItemProgress();
                    }
                    else {
                        // Import Web folder - these folders are fundamentally different
                        log.Info("Creating Web folder '{0}'", folderRelativePath);
                        // Web folders are added directly to the parent's subfolders and receive no
                        // versions, properties or role assignments.
                        folder = parentFolder.SubFolders.Add(folderName);

                        OnElementImported((BRIRERELDeploymentElement)element, new BRIRERELImportedElement(null, null, null, folder, null, null), folderUrl);
                        SignalFolderProgress();
                    }

                    return true;
                }
                catch (SqlTypeException exception) {
                    throw new BRIRERELImportException(element, exception.Message, exception);
                }
                catch (SqlException exception) {
                    throw new BRIRERELImportException(element, exception.Message, exception);
                }
                catch (SPException exception) {
                    throw new BRIRERELImportException(element, exception.Message, exception);
                }
            }
            /// <summary>
            /// Returns a new document set, or null when the content type ID resolved from the
            /// element's last version against the list's content types is not a child of Document
            /// Set; the caller then adds a plain folder item. This check uses the last version,
            /// while ImportFolder chose this path from version 0.
            /// </summary>
            private SPListItem CreateDocumentSet(string name, SPList list, SPFolder parentFolder, BRIRERELListItemElement element) {
                SPListItem documentSet = null;

                SPContentTypeId contentTypeId = GetContentTypeId(element.LastVersion, list.ContentTypes);

                if (contentTypeId.IsChildOf(SPBuiltInContentTypeId.DocumentSet)) {
                    documentSet = CreateDocumentSet(name, list, parentFolder, element, contentTypeId);
                }

                return documentSet;
            }

            /// <summary>
            /// Builds the property table for DocumentSet.Create from the element's
            /// DocumentSetDescription property and the values added by ProcessItemPropertyValues,
            /// then creates the set in the parent folder with the given content type.
            /// </summary>
            private SPListItem CreateDocumentSet(string name, SPList list, SPFolder parentFolder, BRIRERELListItemElement element, SPContentTypeId contentTypeId) {
                Hashtable properties = new Hashtable();


                // Get the description property
                BRIRERELPropertyElement descriptionProperty = element.Properties["DocumentSetDescription"];
                if (descriptionProperty != null) {
                    properties.Add(descriptionProperty.Name, descriptionProperty.ValueStr);
                }

                ProcessItemPropertyValues(element, properties);

                DocumentSet set = DocumentSet.Create(parentFolder, name, contentTypeId, properties);

                // Get the snapshots for any welcome page.
                BRIRERELPropertyElement snapshotsProperty = element.Properties["snapshots"];
                if (snapshotsProperty != null) {
                    // The snapshots are not applied here. They are queued on commitActions together with the
                    // new set's folder.
                    commitActions.Add(new ImportDocumentSetSnapshotsStep(this, set.Folder, snapshotsProperty.ValueStr));
                }

                // The item is read again from the list by the set's item ID, so the caller updates
                // an item obtained from the list rather than the set's own item object.
                return list.GetItemById(set.Item.ID);
            }

            #endregion

            #region List item members

            /// <summary>
            /// Imports the non-folder items of a list element one by one through ImportListItem. A
            /// list that cannot be resolved stops the import. Document libraries return at once
            /// without importing any item, and folder items are left to ImportFolder, which creates
            /// them with their versions.
            /// </summary>
            private void ImportListItems(BRIRERELListElement element) {
                log.Debug("Importing list items");

                BRIRERELUrl listUrl = MapUrl(element.ServerUrl);
                log.Debug("Mapping source list url '{0}' to list target url '{1}'", element.ServerUrl,
                        listUrl);

                var context = GetContext(listUrl);

                SPList list = context.List;
                if (list == null) {
                    string innerMessage = string.Format("Could not find the list '{0}'", listUrl);
                    throw new BRIRERELImportException(element, innerMessage);
                }

                if (list.BaseType == SPBaseType.DocumentLibrary) {
                    return;
                }

                foreach (BRIRERELListItemElement item in element.Items) {
                    if (item.Type == SPFileSystemObjectType.Folder) {
                        continue;
                    }

                    ImportListItem(item);
                }
            }
            #endregion
        }
        #endregion
    }
}
