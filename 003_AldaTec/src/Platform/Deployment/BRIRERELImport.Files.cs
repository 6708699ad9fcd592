/*
 * Imports uncustomized files from a deployment package into SharePoint webs, with helpers for
 * taxonomy values, moderation status and list item attachments. ProcessFiles walks a web element's
 * files, skips those already marked processed, and sends each to Upgrade when customized or to
 * ProcessUncustomizedFile otherwise. That method resolves the target URL and web context, then
 * updates the existing file in place, replaces it, or creates it, applies web parts and role
 * assignments, and replays the package's list item versions in order. Only then does it mark the
 * element processed and raise the imported event. On failure it deletes a file it created and
 * restores any original it recycled, undoing its own changes.
 */
namespace AldaTec.Platform.Deployment
{
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Data.SqlTypes;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Linq;
    using System.Xml.Serialization;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using Microsoft.SharePoint.Navigation;
    using Microsoft.SharePoint.Publishing;
    using Microsoft.SharePoint.Taxonomy;
    using AldaTec.ComponentModel;
    using AldaTec.Common;
    using AldaTec.Diagnostics;
    using AldaTec.Platform.Deployment.Batch;
    using AldaTec.Platform.Deployment.Model;
    using AldaTec.Platform.Extensions;

    public partial class BRIRERELImport : BRIRERELDeployment
    {
        /// <summary>
        /// Imports the deployment information into the server.
        /// </summary>
        private partial class ObjectModelImporter : DeploymentProcessor
        {
            /// <summary>
            /// List base template id compared against the target folder's parent list; uncustomized
            /// files are refused when that list uses this template.
            /// </summary>
            private const int PublishingPagesTemplateId = 850;

            /// <summary>
            /// Sets the taxonomy field value.
            /// </summary>
            /// <param name="context">The current web context in which the taxonomy field value should be set.</param>
            /// <param name="field">The taxonomy field to process</param>
            /// <param name="value">The value to set.</param>
            /// <returns>The value that was set, or null if the value should be cleared.
            /// The return value may differ from the input value.</returns>
            private static object SetTaxonomyFieldValue(DeploymentContext context, SPField field, object value)
            {
                // Non-taxonomy fields get the value back unchanged; only taxonomy fields are
                // parsed and resolved against the term set cached in the context.
                if (field is TaxonomyField)
                {
                    // Collects every term that resolves; the field's AllowMultipleValues decides
                    // at the end whether the whole collection or only its first entry is returned.
                    TaxonomyFieldValueCollection valueCollection = new TaxonomyFieldValueCollection(field);
                    TaxonomyField taxonomyField = (TaxonomyField)field;
                    TermRepository termSetElement = context.TermStores.Get(taxonomyField.TermSetId);

                    if (termSetElement != null)
                    {
                        // Format: <TermLabel[;TermId]>

                        var terms = value.ToString().Split('|', ';');

                        // The index is advanced inside the body, two tokens per pair, or one when
                        // the last label has no id after it.
                        for (int index = 0; index < terms.Length;)
                        {
                            string termIdString = null;
                            string termLabel = terms[index++];

                            if (index < terms.Length)
                            {
                                termIdString = terms[index++];
                            }

                            try
                            {
                                TermInfo termElement = null;

                                // A second token that is not a GUID makes the Guid constructor
                                // throw FormatException; the catch below then drops the whole
                                // pair, without any lookup by label.
                                if (termIdString != null)
                                {
                                    var termId = new Guid(termIdString);
                                    termElement = termSetElement.Get(termId, context.Web.Language);
                                }

                                // Lookup by id wins; the label is only tried when there is no id
                                // or the id matched no term, both in the web's language.
                                if (termElement == null)
                                {
                                    termElement = termSetElement.Get(termLabel, context.Web.Language);
                                }

                                if (termElement != null)
                                {
                                    // The label stored is the term's own name from the term set,
                                    // not the label text from the package.
                                    var fieldValue = new TaxonomyFieldValue(field)
                                    {
                                        TermGuid = termElement.Id.ToString(),
                                        Label = termElement.Name
                                    };
                                    valueCollection.Add(fieldValue);
                                }
                            }
                            catch (FormatException)
                            {
                            }
                        }
                    }

                    // With no resolved terms, including when the term set is not in the context,
                    // null is returned so the caller clears the field.
                    if (valueCollection.Count > 0)
                    {
                        return (taxonomyField.AllowMultipleValues) ? valueCollection as object : valueCollection[0] as object;
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return value;
                }
            }

            private static void SetListItemValue(SPListItem listItem, SPField field, object value)
            {
                // A single value and a collection each go through the matching SetFieldValue
                // overload; a null value writes an empty TaxonomyFieldValue to clear the field.
                var taxonomyField = field as TaxonomyField;

                if (taxonomyField != null && value is TaxonomyFieldValue)
                {
                    taxonomyField.SetFieldValue(listItem, (TaxonomyFieldValue)value);
                }
                else if (taxonomyField != null && value is TaxonomyFieldValueCollection)
                {
                    taxonomyField.SetFieldValue(listItem, (TaxonomyFieldValueCollection)value);
                }
                else if (value == null)
                {
                    taxonomyField.SetFieldValue(listItem, new TaxonomyFieldValue(field));
                }
            }

            private bool ProcessListItemVersion(SPList list, BRIRERELListItemVersionElement listItemVersion, SPListItem item)
            {
                // Returns true only when the item's moderation status was actually changed, so the
                // caller knows whether an update is required.
                if (listItemVersion == null)
                {
                    return false;
                }

                bool moderationStatusChanged = false;

                // Moderation is applied only when the package gives a status and the target list
                // has content approval enabled; otherwise the value is ignored.
                if (!String.IsNullOrEmpty(listItemVersion.ModerationStatus) && list.EnableModeration)
                {
                    try
                    {
                        // The status is parsed by enum name; a name that does not parse raises
                        // ArgumentException, which is rethrown as an import error tied to this
                        // version element.
                        var moderationStatus = (SPModerationStatusType)Enum.Parse(typeof(SPModerationStatusType), listItemVersion.ModerationStatus);

                        if (moderationStatus != item.ModerationInformation.Status)
                        {
                            item.ModerationInformation.Status = moderationStatus;
                            moderationStatusChanged = true;
                        }
                    }
                    catch (ArgumentException ex)
                    {
                        throw new BRIRERELImportException(listItemVersion, ex.Message, ex);
                    }
                }

                return moderationStatusChanged;
            }

            private void ImportListItemAttachments(BRIRERELListItemElement spListItem, SPListItem item)
            {
                foreach (BRIRERELAttachmentElement attachment in spListItem.Attachments)
                {
                    // The attachment's file name is the part of its URL after the last '/'; a URL
                    // with no '/' gives index -1 and so uses the whole string.
                    int index = attachment.Url.LastIndexOf('/');
                    string fileName = attachment.Url.Substring(index + 1);

                    if (log.IsDebugEnabled)
                    {
                        log.Debug("Importing list item attachment '{0}'", fileName);
                    }

                    // The bytes are read from the package's content reference and added under that
                    // name to the item's attachment collection.
                    byte[] buffer = GetContentReference(attachment);

                    item.Attachments.Add(fileName, buffer);
                }
            }

            private void ProcessFiles(BRIRERELWebElement webElement)
            {
                log.Debug("Importing files to '{0}'", webElement.Url);

                foreach (BRIRERELFileElement spFile in webElement.Files)
                {
                    // Files already marked processed are skipped, so a file is imported at most
                    // once even when it is reached more than once.
                    if (IsProcessed(spFile))
                    {
                        continue;
                    }

                    ProcessFile(spFile);
                }
            }

            private void ProcessFile(BRIRERELFileElement spFile)
            {
                // Customized files take the Upgrade path; all others are provisioned from their
                // setup template by ProcessUncustomizedFile.
                if (spFile.IsCustomized)
                {
                    Upgrade(spFile);
                }
                else
                {
                    ProcessUncustomizedFile(spFile);
                }
            }

            /// <summary>
            /// Processes an uncustomized <see cref="BRIRERELFileElement"/>.
            /// </summary>
            /// <param name="spFile">The file element.</param>
            [SuppressMessage("SPCAF.Rules.BestPracticesGroup", "SPC050226:DoNotUseSPListItemVersionDelete", Justification = "By design - there is not a DeleteByID method on the SPListItemVersionCollection class as suggested by SPCAF. It only exists on the SPFileVersionCollection class.")]
            private void ProcessUncustomizedFile(BRIRERELFileElement spFile)
            {
                // Never assigned below, so the property-mismatch message always reports a null
                // version.
                BRIRERELFileVersionElement spFileVersion = null;
                BRIRERELListItemElement spListItem = spFile.Item;
                // Set only when the existing file is sent to the recycle bin; the success path
                // purges that entry and the failure path restores it.
                var recycledFileId = Guid.Empty;
                SPFile file = null;
                // isUpgrade marks an in-place update of an existing file; the finally block uses
                // it to keep that file instead of deleting it on failure.
                bool importFailed = false;
                bool isUpgrade = false;
                // When the file has a list item, the item's server URL is used as the target;
                // otherwise the file's own URL.
                BRIRERELUrl fileUrl = MapUrl(spListItem != null ? spListItem.ServerUrl : spFile.ServerUrl);

                if (spListItem != null)
                {
                    // With an import-object filter configured, files whose list item is not
                    // included are skipped before any event is raised or context opened.
                    if (Settings.HasImportObjects && !Settings.ImportObjects.Include(spListItem))
                    {
                        log.Debug("Import object not included! Skipping import of the uncustomized file '{0}'", fileUrl);

                        return;
                    }
                }

                OnElementImporting(spFile, fileUrl);

                // The web context comes from the file URL's parent, so web, site and list resolve
                // for the folder that holds the file.
                DeploymentContext hiveContext = GetContext((Url)fileUrl.Parent);

                try
                {
                    SPListItem item = null;

                    // GetFile returns an object even for a missing URL; Exists tells apart the
                    // update or replace path and the create path.
                    file = hiveContext.Web.GetFile(fileUrl.CanonicalPath);

                    if (file.Exists)
                    {
                        if (!IsOverwritable(BRIRERELDeploymentElements.Files))
                        {
                            log.Debug("No overwrite! Skipping import of the uncustomized file '{0}'", fileUrl);

                            return;
                        }

                        var existingItem = file.Item;

                        // Outside a document library, or with no list item, a file whose package
                        // has exactly one version more than the existing file's version collection
                        // and an equal total length counts as unchanged and is skipped.
                        if (!file.InDocumentLibrary || existingItem == null)
                        {
                            if (spFile.Versions.Count == file.Versions.Count + 1 && spFile.TotalLength == file.TotalLength)
                            {
                                log.Debug("No changes! Skipping uncustomized file '{0}'", fileUrl);

                                return;
                            }
                        }

                        // Without a list item the file is updated in place rather than replaced,
                        // and its old history is trimmed first.
                        if (existingItem == null)
                        {
                            log.Debug("Updating uncustomized file '{0}'", fileUrl);
                            isUpgrade = true;

                            // Delete all the versions of the existing file to blank them out
                            // We preserve the current version as it can't be deleted.

                            var existingListItem = file.TryGetItem();

                            if (existingListItem != null)
                            {
                                SPListItemVersionCollection versions = existingListItem.Versions;

                                // Index 1 is removed on each pass because the remaining versions
                                // move down after each deletion; the loop ends with only entry 0,
                                // the current version, left.
                                while (versions.Count > 1)
                                {
                                    SPListItemVersion version = versions[1];

                                    log.Debug("Deleting list item version '{0}'", version.VersionLabel);

                                    version.Delete();
                                }
                            }
                        }
                        else
                        {
                            log.Debug("Overwriting uncustomized file '{0}'", fileUrl);

                            // Recycling, when there is a list and the web application's recycle
                            // bin is on, keeps the original so a failed import can restore it;
                            // otherwise it is deleted for good.
                            if (hiveContext.List != null && hiveContext.Site.WebApplication.RecycleBinEnabled)
                            {
                                recycledFileId = file.Recycle();
                            }
                            else
                            {
                                file.Delete();
                            }

                            // Clearing the reference makes the steps below create a fresh file. If
                            // that import then fails, the finally block deletes the new file and
                            // restores the recycled one.
                            file = null;
                        }
                    }
                    else
                    {
                        file = null;
                        log.Debug("Creating uncustomized file '{0}'", fileUrl);
                    }

                    SPFolder hiveFolder;

                    // For a new file the parent folder comes from the path. For example
                    // "/sites/a/Docs/x.aspx" gives "/sites/a/Docs", while a slash at index 0, or
                    // none, falls back to the web's root folder.
                    if (file == null)
                    {
                        string path = fileUrl.CanonicalPath;

                        int lastSlashIndex = path.LastIndexOf('/');

                        if (lastSlashIndex > 0)
                        {
                            hiveFolder = hiveContext.Web.GetFolder(path.Substring(0, lastSlashIndex));
                        }
                        else
                        {
                            hiveFolder = hiveContext.Web.RootFolder;
                        }
                    }
                    else
                    {
                        hiveFolder = file.ParentFolder;
                    }

                    SPList hivePageLibrary = null;
                    // An empty parent list id means the folder is in no list, so the variable
                    // below stays null and no page is created from a template.
                    Guid hiveListId = hiveFolder.ParentListId;

                    if (hiveListId != Guid.Empty)
                    {
                        hivePageLibrary = hiveContext.Web.Lists[hiveListId];
                    }

                    if (hivePageLibrary != null && (int)hivePageLibrary.BaseTemplate == PublishingPagesTemplateId)
                    {
                        string message = Resources.FormatString("BRIRERELImport_UncustomizedPageInPublishingLibraryNotSupported_Template", fileUrl);

                        throw new BRIRERELImportException(spFile, message);
                    }

                    // Despite its name, hivePageLibrary is any parent list here. A page is only
                    // created when the file does not yet exist, and the setup path decides whether
                    // it is a web part page or a wiki page.
                    if (hivePageLibrary != null && file == null)
                    {
                        string setupPath = spFile.SetupPath;

                        // The match must lie past index 0, since position 0 fails the check below.
                        int spstdPosition = setupPath.IndexOf("\\spstd", StringComparison.OrdinalIgnoreCase);

                        if (spstdPosition > 0)
                        {
                            log.Debug("Creating Web part page '{0}'", fileUrl);

                            // Files with file types 3 & 4 are packed as ASPX files but they are actually
                            // standard pages - we need to use the New Page Method to deploy

                            int templateId = 0;
                            // The template number sits between "\spstd" (six characters) and
                            // ".aspx". For "Templates\spstd3.aspx", spstdPosition is 9 and
                            // dotIndex is 16, so Substring(15, 1) yields "3".
                            int dotIndex = setupPath.LastIndexOf(".aspx", StringComparison.OrdinalIgnoreCase);

                            if (spstdPosition > 0 && dotIndex > spstdPosition)
                            {
                                int.TryParse(setupPath.Substring(spstdPosition + 6, dotIndex - spstdPosition - 6), out templateId);
                            }

                            // When no positive number parses, templateId stays 0, no page is
                            // created, and file remains null.
                            if (templateId > 0)
                            {
                                string path = fileUrl.CanonicalPath;
                                int lastSlashIndex = path.LastIndexOf('/');
                                int lastDotIndex = path.LastIndexOf('.');

                                // The page title is the file name without its extension. For
                                // example "/sites/a/Pages/Home.aspx" gives "Home".
                                string title = path.Substring(lastSlashIndex + 1, lastDotIndex - lastSlashIndex - 1);

                                var batchData = new BRIRERELBatchData();

                                // One batch method creates the web part page in the list, whose id
                                // is given in braced "B" format and whose template number is
                                // formatted with invariant culture.
                                var newPageMethod = new BRIRERELBatchNewWebPageMethod
                                {
                                    List = hivePageLibrary.ID.ToString("B"),
                                    Template = templateId.ToString(System.Globalization.CultureInfo.InvariantCulture),
                                    Title = title
                                };

                                batchData.Methods.Add(newPageMethod);

                                // The batch result string is only logged; the file is then fetched
                                // again by URL to get the page the batch created.
                                string results = batchData.Process(hiveContext.Web);

                                log.Debug("Batch result = '{0}'", results);

                                // Refresh the file now that we have created it

                                file = hiveContext.Web.GetFile(fileUrl.Path);
                            }
                        }
                        else if (setupPath.EndsWith("wkpstd.aspx", StringComparison.OrdinalIgnoreCase))
                        {
                            log.Debug("Creating Wiki page '{0}'", fileUrl);

                            file = hivePageLibrary.RootFolder.Files.Add(fileUrl.CanonicalPath, SPTemplateFileType.WikiPage);
                        }
                        else
                        {
                            // Any other setup path under a list cannot be recreated here, so the
                            // import stops with an error naming the URL and setup path.
                            string message = Resources.FormatString("BRIRERELImport_UnsupportedSetupPath_Template", fileUrl, setupPath);

                            throw new BRIRERELImportException(spFile, message);
                        }
                    }

                    // One cache instance is shared by the web part provisioning and every version
                    // replay of this file.
                    var context = new CacheEntries();

                    // Web parts are provisioned only when the file exists or was created, the
                    // WebParts element is included, and the package file carries web parts.
                    if (file != null && IsIncluded(BRIRERELDeploymentElements.WebParts) && spFile.HasWebParts)
                    {
                        ProvisionFileWebParts(hiveContext, spFile, file, context);
                    }

                    // Role assignments need the file's list item in a document library and the
                    // package list item; they are applied before the versions are replayed.
                    if (spListItem != null && file != null && file.InDocumentLibrary && file.Item != null)
                    {
                        item = file.Item;

                        if (IsIncluded(BRIRERELDeploymentElements.ListItemRoleAssignments) && spListItem.HasRoleAssignments)
                        {
                            ImportRoleAssignments(hiveContext, spListItem, item);
                        }
                    }

                    // Version replay only happens for files inside a list whose item exists and
                    // whose package element has one.
                    if (hivePageLibrary != null && spListItem != null && file != null && file.InDocumentLibrary && file.Item != null)
                    {
                        item = file.Item;
                        spListItem = spFile.Item;

                        BRIRERELListItemVersionElementCollection listItemVersions = spListItem.Versions;

                        for (int versionIndex = 0; versionIndex < listItemVersions.Count; versionIndex++)
                        {
                            BRIRERELListItemVersionElement listItemVersion = listItemVersions[versionIndex];

                            // The first version is applied with SystemUpdate, so it does not add a
                            // version of its own; each later version uses Update, so it can add
                            // one to the item's history.
                            if (versionIndex == 0)
                            {
                                if (ImportListItemVersion(hiveContext, item, listItemVersion, true, context))
                                {
                                    item.SystemUpdate();
                                }

                                // The first version provisions the file-level details from the
                                // package list item; later ones provision only that version's
                                // details, both keyed by list id and item id.
                                ProvisionFileVersionDetails(hiveContext, hivePageLibrary.ID, item.ID, spListItem, listItemVersion);
                            }
                            else
                            {
                                if (ImportListItemVersion(hiveContext, item, listItemVersion, false, context))
                                {
                                    item.Update();
                                }

                                ProvisionFileListItemVersionDetails(hiveContext, hivePageLibrary.ID, item.ID, listItemVersion);
                            }
                        }
                    }

                    // The file is marked processed before the event is raised, so ProcessFiles
                    // will skip it from then on.
                    MarkProcessed(spFile);

                    // The imported event carries the file, and the list item when one was resolved
                    // above.
                    if (item != null)
                    {
                        OnElementImported(spFile, new BRIRERELImportedElement(null, null, null, null, file, item), fileUrl);
                    }
                    else
                    {
                        OnElementImported(spFile, new BRIRERELImportedElement(null, null, null, null, file, null), fileUrl);
                    }

                    // After success the recycled original is removed from the recycle bin so the
                    // replaced file does not linger there.
                    if (recycledFileId != Guid.Empty)
                    {
                        hiveContext.Web.RecycleBin.Delete(new[] { recycledFileId });
                    }

                    // Reports file progress to the import's progress signal once per imported
                    // file.
                    SignalFileProgress(0);
                }
                catch (SPInvalidPropertyException ex)
                {
                    // Every catch sets importFailed so the finally block runs cleanup. SharePoint,
                    // SQL and directory errors are wrapped in an import error for this file
                    // element; any other exception is rethrown unchanged.
                    importFailed = true;

                    string message = string.Format("Could not import file '{0}'. One or more properties on file version {1} does not match the current data type of the property.", spFile.ServerUrl, spFileVersion != null ? (object)spFileVersion.Version : null);

                    throw new BRIRERELImportException(spFile, message, ex);
                }
                catch (DirectoryNotFoundException ex)
                {
                    importFailed = true;

                    throw new BRIRERELImportException(spFile, ex.Message, ex);
                }
                catch (SPException ex)
                {
                    importFailed = true;

                    throw new BRIRERELImportException(spFile, ex.Message, ex);
                }
                catch (SqlTypeException ex)
                {
                    importFailed = true;

                    throw new BRIRERELImportException(spFile, ex.Message, ex);
                }
                catch (SqlException ex)
                {
                    importFailed = true;

                    throw new BRIRERELImportException(spFile, ex.Message, ex);
                }
                catch (Exception)
                {
                    importFailed = true;

                    throw;
                }
                finally
                {
                    // Cleanup runs only on failure; a successful import leaves the file and the
                    // purged recycle bin entry as they are.
                    if (importFailed)
                    {
                        // A partially created file is removed with item events disabled, so that
                        // event receivers do not run during cleanup. A file updated in place is kept.
                        if (file != null && !isUpgrade)
                        {
                            // If file was not already deleted we should delete it now

                            log.Debug("Deleting file '{0}' with import error", fileUrl);

                            // DisabledItemEventsScope is created in a using block, so the delete
                            // runs inside it.
                            using (new DisabledItemEventsScope())
                            {
                                file.Delete();
                            }
                        }

                        // The original is restored only after any new file has been removed; a
                        // restore failure is logged as a warning instead of hiding the exception
                        // already being thrown.
                        if (recycledFileId != Guid.Empty)
                        {
                            // Undo the recycling of the original file

                            try
                            {
                                log.Debug("Restoring file '{0}' from the Recycle Bin", fileUrl);

                                hiveContext.Web.RecycleBin.Restore(new[] { recycledFileId });
                            }
                            catch (SPException ex)
                            {
                                log.Warn(ex.Message, ex);
                            }
                        }
                    }
                }
            }
        }
    }
}
