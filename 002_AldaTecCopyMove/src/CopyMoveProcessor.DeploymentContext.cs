using Microsoft.Office.DocumentManagement.DocumentSets;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Workflow;
using AldaTec.Common;
using AldaTec.Diagnostics;
using AldaTec.Platform;
using AldaTec.Platform.Deployment;
using AldaTec.Platform.Deployment.Model;
using AldaTec.Platform.Extensions;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace AldaTec.CopyMove
{
    /// <summary>
    /// Copy/moves files/folders/list items from one location into another
    /// </summary>
    public sealed partial class CopyMoveProcessor
    {
        /// <summary>
        /// Implementation of the export/import events for copy/move processing
        /// </summary>
        private abstract partial class TransactionContext
        {
            /// <summary>
            /// Gets or sets the copy/move settings
            /// </summary>
            protected CopyMoveSettings CopyMoveSettings => this.Settings;

            /// <summary>
            /// Gets the initial copy/move settings
            /// </summary>
            protected CopyMoveSettings InitialSettings => this.Settings;

            /// <summary>
            /// Stores the full source URL on the imported file or list item
            /// </summary>
            /// <param name="sender">Sender</param>
            /// <param name="e">Import event arguments</param>
            private void StoreSourceUrl(object sender, BRIRERELImportEventArgs e)
            {
                BRIRERELFileElement sourceFile = e.SourceElement as BRIRERELFileElement;
                if (sourceFile != null)
                {
                    // The URL combines the web application root of the configured source URL with
                    // the element's web-relative and item-relative URLs. For a file, the file URL
                    // is used, not the item URL.
                    BRIRERELUrl webApplicationUrl = new BRIRERELUrl(this.Transaction.SourceUrl).WebApplicationUrl;
                    string sourceUrl = Url.Combine(webApplicationUrl.ToString(), sourceFile.ParentWeb.Url, sourceFile.Url);
                    this.UpdateSourceProperties(sourceFile, "BRIRERELCopyMoveSourceUrl", sourceUrl);
                    return;
                }

                // Reached only for list item elements. Folders and other elements record no source
                // URL.
                BRIRERELListItemElement sourceListItem = e.SourceElement as BRIRERELListItemElement;
                if (sourceListItem != null)
                {
                    BRIRERELUrl webApplicationUrl = new BRIRERELUrl(this.Transaction.SourceUrl).WebApplicationUrl;
                    string sourceUrl = Url.Combine(webApplicationUrl.ToString(), sourceListItem.ParentList.ParentWeb.Url, sourceListItem.Url);
                    this.UpdateSourceProperties(sourceListItem, "BRIRERELCopyMoveSourceUrl", sourceUrl);
                }
            }

            /// <summary>
            /// Stores the copy/move operation on the imported file
            /// </summary>
            /// <param name="sender">Sender</param>
            /// <param name="e">Import event arguments</param>
            private void StoreCopyMoveEvent(object sender, BRIRERELImportEventArgs e)
            {
                BRIRERELFileElement sourceFile = e.SourceElement as BRIRERELFileElement;
                if (sourceFile != null)
                {
                    // Only files are marked. List items and folders are left unchanged.
                    this.UpdateSourceProperties(sourceFile, this.Transaction.Operation);
                }
            }

            /// <summary>
            /// Resets the copy/move event property on the imported file
            /// </summary>
            /// <param name="sender">Sender</param>
            /// <param name="e">Import event arguments</param>
            private void ResetCopyMoveEvent(object sender, BRIRERELImportEventArgs e)
            {
                BRIRERELFileElement sourceFile = e.SourceElement as BRIRERELFileElement;
                if (sourceFile != null)
                {
                    this.UpdateSourceProperties(sourceFile, "BRIRERELCopyMoveEvent");
                }
            }

            /// <summary>
            /// Marks the imported target item with the copy/move event
            /// </summary>
            /// <param name="sender">Sender</param>
            /// <param name="e">Import event arguments</param>
            private void UpdateTargetCopyMoveEvent(object sender, BRIRERELImportEventArgs e)
            {
                SPListItem targetItem = e.TargetElement.Item;
                if (targetItem != null)
                {
                    try
                    {
                        if (this.Transaction.Operation == CopyMoveOperation.Move)
                        {
                            // The marker is saved with SystemUpdate, so the modified date, the
                            // editor and the version are left unchanged. Any failure is ignored,
                            // so a missing marker never stops the import.
                            targetItem.Properties["BRIRERELCopyMoveEvent"] = "5";
                        }
                        else
                        {
                            targetItem.Properties["BRIRERELCopyMoveEvent"] = "4";
                        }

                        targetItem.SystemUpdate();
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            /// <summary>
            /// Reports export progress
            /// </summary>
            /// <param name="sender">Sender</param>
            /// <param name="e">Statistics event arguments</param>
            private void ExportProgress(object sender, BRIRERELDeploymentStatisticsEventArgs e)
            {
                // Export progress is reported in the 11 to 50 range, import progress in 50 to 90,
                // and the secondary pass uses 21 to 80 and 21 to 90.
                this.ReportProgress(12, 11, 50, e.Progress.Folders, e.Progress.Files, e.Progress.ListItems);
            }

            /// <summary>
            /// Reports export statistics
            /// </summary>
            /// <param name="sender">Sender</param>
            /// <param name="e">Statistics event arguments</param>
            private void ExportStatistics(object sender, BRIRERELDeploymentStatisticsEventArgs e)
            {
                this.PushTotals(13, e.Progress.Folders, e.Progress.Files, e.Progress.ListItems, e.Progress.Bytes);
            }

            /// <summary>
            /// Records the imported item
            /// </summary>
            /// <param name="sender">Sender</param>
            /// <param name="e">Import event arguments</param>
            private void TrackImportedItem(object sender, BRIRERELImportEventArgs e)
            {
                SPListItem targetItem = e.TargetElement.Item;
                if (targetItem != null)
                {
                    _resultItems.AddItem(targetItem.UniqueId, targetItem.ID, targetItem.Url, null);
                }
            }

            /// <summary>
            /// Reports import progress
            /// </summary>
            /// <param name="sender">Sender</param>
            /// <param name="e">Statistics event arguments</param>
            private void ImportProgress(object sender, BRIRERELDeploymentStatisticsEventArgs e)
            {
                this.ReportProgress(16, 50, 90, e.Progress.Folders, e.Progress.Files, e.Progress.ListItems);
            }

            /// <summary>
            /// Reports import statistics
            /// </summary>
            /// <param name="sender">Sender</param>
            /// <param name="e">Statistics event arguments</param>
            private void ImportStatistics(object sender, BRIRERELDeploymentStatisticsEventArgs e)
            {
                this.PushTotals(17, e.Progress.Folders, e.Progress.Files, e.Progress.ListItems, e.Progress.Bytes);
            }

            /// <summary>
            /// Reports export progress for the secondary pass
            /// </summary>
            /// <param name="sender">Sender</param>
            /// <param name="e">Statistics event arguments</param>
            private void SecondaryExportProgress(object sender, BRIRERELDeploymentStatisticsEventArgs e)
            {
                this.ReportProgress(12, 21, 80, e.Progress.Folders, e.Progress.Files, e.Progress.ListItems);
            }

            /// <summary>
            /// Reports export statistics for the secondary pass
            /// </summary>
            /// <param name="sender">Sender</param>
            /// <param name="e">Statistics event arguments</param>
            private void SecondaryExportStatistics(object sender, BRIRERELDeploymentStatisticsEventArgs e)
            {
                this.PushTotals(13, e.Progress.Folders, e.Progress.Files, e.Progress.ListItems, e.Progress.Bytes);
            }

            /// <summary>
            /// Reports import progress for the secondary pass
            /// </summary>
            /// <param name="sender">Sender</param>
            /// <param name="e">Statistics event arguments</param>
            private void SecondaryImportProgress(object sender, BRIRERELDeploymentStatisticsEventArgs e)
            {
                this.ReportProgress(16, 21, 90, e.Progress.Folders, e.Progress.Files, e.Progress.ListItems);
            }

            /// <summary>
            /// Reports import statistics for the secondary pass
            /// </summary>
            /// <param name="sender">Sender</param>
            /// <param name="e">Statistics event arguments</param>
            private void SecondaryImportStatistics(object sender, BRIRERELDeploymentStatisticsEventArgs e)
            {
                this.PushTotals(17, e.Progress.Folders, e.Progress.Files, e.Progress.ListItems, e.Progress.Bytes);
            }

            /// <summary>
            /// Records the imported item for the secondary pass
            /// </summary>
            /// <param name="sender">Sender</param>
            /// <param name="e">Import event arguments</param>
            private void TrackSecondaryImportedItem(object sender, BRIRERELImportEventArgs e)
            {
                SPListItem targetItem = e.TargetElement.Item;
                if (targetItem != null)
                {
                    _resultItems.AddItem(targetItem.UniqueId, targetItem.ID, targetItem.Url, null);
                }
            }

            /// <summary>
            /// Marker item event receiver
            /// </summary>
            private class CopyMoveMarkerItemEventReceiver : SPItemEventReceiver
            {
                /// <summary>
                /// Returns true if event firing is currently disabled
                /// </summary>
                internal bool IsEventFiringDisabled
                {
                    // EventFiringEnabled is thread-scoped, so this reflects the state on the
                    // current thread only.
                    get { return !EventFiringEnabled; }
                }
            }

            /// <summary>
            /// Class used internally to store list and deployment settings details
            /// </summary>
            protected class ContextDetail
            {
                /// <summary>
                /// List base type
                /// </summary>
                private readonly SPBaseType baseType;

                /// <summary>
                /// List type
                /// </summary>
                private readonly SPListTemplateType listType;

                /// <summary>
                /// Source settings
                /// </summary>
                private readonly BRIRERELExportSettings exportSettings;

                /// <summary>
                /// Destination settings
                /// </summary>
                private readonly BRIRERELImportSettings importSettings;

                /// <summary>
                /// Original field IDs
                /// </summary>
                private readonly Guid[] fieldIds;

                /// <summary>
                /// Initializes a new instance of the <see cref="ContextDetail"/> class
                /// </summary>
                /// <param name="theBaseType">List base type</param>
                /// <param name="theListType">List type</param>
                /// <param name="theExportSettings">Source settings</param>
                /// <param name="theImportSettings">Destination settings</param>
                /// <param name="theFieldIds">Original field IDs</param>
                internal ContextDetail(
                    SPBaseType theBaseType,
                    SPListTemplateType theListType,
                    BRIRERELExportSettings theExportSettings,
                    BRIRERELImportSettings theImportSettings,
                    Guid[] theFieldIds = null)
                {
                    baseType = theBaseType;
                    listType = theListType;
                    exportSettings = theExportSettings;
                    importSettings = theImportSettings;
                    // Any of the settings objects and the field IDs may be null, so readers of
                    // these properties must handle null.
                    fieldIds = theFieldIds;
                }

                /// <summary>
                /// Initializes a new instance of the <see cref="ContextDetail"/> class
                /// </summary>
                /// <param name="theBaseType">List base type</param>
                /// <param name="theListType">List type</param>
                /// <param name="theExportSettings">Source settings</param>
                internal ContextDetail(
                    SPBaseType theBaseType,
                    SPListTemplateType theListType,
                    BRIRERELExportSettings theExportSettings)
                {
                    baseType = theBaseType;
                    listType = theListType;
                    exportSettings = theExportSettings;
                    importSettings = null;
                    fieldIds = null;
                }

                /// <summary>
                /// Initializes a new instance of the <see cref="ContextDetail"/> class
                /// </summary>
                /// <param name="theBaseType">List base type</param>
                /// <param name="theListType">List type</param>
                /// <param name="theImportSettings">Destination settings</param>
                internal ContextDetail(
                    SPBaseType theBaseType,
                    SPListTemplateType theListType,
                    BRIRERELImportSettings theImportSettings)
                {
                    baseType = theBaseType;
                    listType = theListType;
                    exportSettings = null;
                    importSettings = theImportSettings;
                    fieldIds = null;
                }

                /// <summary>
                /// Gets list base type
                /// </summary>
                internal SPBaseType SPBaseType
                {
                    get { return baseType; }
                }

                /// <summary>
                /// Gets list type
                /// </summary>
                internal SPListTemplateType SPListTemplateType
                {
                    get { return listType; }
                }

                /// <summary>
                /// Gets source settings
                /// </summary>
                internal BRIRERELExportSettings BRIRERELExportSettings
                {
                    get { return exportSettings; }
                }

                /// <summary>
                /// Gets destination settings
                /// </summary>
                internal BRIRERELImportSettings BRIRERELImportSettings
                {
                    get { return importSettings; }
                }

                /// <summary>
                /// Gets original field IDs
                /// </summary>
                internal Guid[] FieldIds
                {
                    get { return fieldIds; }
                }
            }

            /// <summary>
            /// IDisposable class used internally to context object as used for copy/move deployment
            /// </summary>
            private abstract class DeploymentContext : IDisposable
            {
                /// <summary>
                /// Parent object
                /// </summary>
                private readonly TransactionContext parent;

                /// <summary>
                /// Current SPSite object
                /// </summary>
                private SPSite site;

                /// <summary>
                /// Current SPWeb object
                /// </summary>
                private SPWeb web;

                /// <summary>
                /// Current SPList object
                /// </summary>
                private SPList list;

                /// <summary>
                /// Audit flags
                /// </summary>
                private SPAuditMaskType auditMask;

                /// <summary>
                /// Site log object
                /// </summary>
                private readonly ILog log = LogManager.GetLogger();

                /// <summary>
                /// Initializes a new instance of the <see cref="DeploymentContext"/> class
                /// </summary>
                /// <param name="theParent">Parent</param>
                protected DeploymentContext(TransactionContext theParent)
                {
                    this.parent = theParent;
                }

                /// <summary>
                /// Clean-up after they are finished with it
                /// </summary>
                public void Dispose()
                {
                    // The web is disposed before the site it was opened from. The list needs no
                    // disposal of its own.
                    if (this.web != null)
                    {
                        this.web.Dispose();
                    }

                    if (this.site != null)
                    {
                        this.site.Dispose();
                    }
                }

                /// <summary>
                /// Gets the log object
                /// </summary>
                protected ILog Log
                {
                    get { return this.log; }
                }

                /// <summary>
                /// Gets the parent object
                /// </summary>
                protected TransactionContext Parent
                {
                    get { return this.parent; }
                }

                /// <summary>
                /// Gets the context for the source element
                /// </summary>
                /// <param name="sourceElement">Source element</param>
                /// <param name="impersonationUser">Impersonation user - can be null or empty</param>
                /// <returns>Context detail</returns>
                protected CopyMoveContext CreateSourceContext(BRIRERELDeploymentElement sourceElement, string impersonationUser)
                {
                    CopyMoveContext result = null;
                    try
                    {
                        // Any failure to open the site, web or list is logged as a warning and
                        // turns into a null context, so callers must check for null.
                        result = this.CreateHelper(sourceElement, impersonationUser);
                    }
                    catch (Exception e)
                    {
                        this.Log.Warn("Error creating context", e);
                    }

                    return result;
                }

                /// <summary>
                /// Gets the context for the source element
                /// </summary>
                /// <param name="sourceElement">Source element</param>
                /// <returns>Context detail</returns>
                protected CopyMoveContext CreateSourceContext(BRIRERELDeploymentElement sourceElement)
                {
                    // Unlike the overload above, exceptions are not caught here and reach the
                    // caller.
                    return this.CreateHelper(sourceElement, null);
                }

                /// <summary>
                /// Gets the context for the source element
                /// </summary>
                /// <param name="sourceElement">Source element</param>
                /// <param name="impersonationUser">Impersonation user - can be null or empty</param>
                /// <returns>Context detail</returns>
                protected CopyMoveContext CreateHelper(BRIRERELDeploymentElement sourceElement, string impersonationUser)
                {
                    // The three IDs locate the site collection, web and list for each element
                    // kind. Files and folders carry the list ID as a string that is parsed into a
                    // Guid, so a malformed value throws FormatException.
                    Guid sourceSiteId, sourceWebId, sourceListId;

                    BRIRERELFileElement sourceFile = sourceElement as BRIRERELFileElement;
                    BRIRERELListItemElement sourceListItem = sourceElement as BRIRERELListItemElement;
                    BRIRERELFolderElement sourceFolder = sourceElement as BRIRERELFolderElement;

                    if (sourceFile != null)
                    {
                        sourceSiteId = sourceFile.ParentWeb.ParentSite.Id;
                        sourceWebId = sourceFile.ParentWeb.Id;
                        sourceListId = new Guid(sourceFile.ListId);
                    }
                    else if (sourceListItem != null)
                    {
                        sourceSiteId = sourceListItem.ParentList.ParentWeb.ParentSite.Id;
                        sourceWebId = sourceListItem.ParentList.ParentWeb.Id;
                        sourceListId = sourceListItem.ParentList.Id;
                    }
                    else if (sourceFolder != null)
                    {
                        sourceSiteId = sourceFolder.ParentWeb.ParentSite.Id;
                        sourceWebId = sourceFolder.ParentWeb.Id;
                        sourceListId = new Guid(sourceFolder.ListId);
                    }
                    else
                    {
                        // Not a valid source element
                        return null;
                    }

                    // Create context
                    return this.CreateSourceContext(sourceSiteId, sourceWebId, sourceListId, impersonationUser);
                }

                /// <summary>
                /// Gets the context for the deployment event
                /// </summary>
                /// <param name="importedElement">Imported event arguments</param>
                /// <param name="impersonationUser">Impersonation user - can be null or empty</param>
                /// <returns>Context detail</returns>
                protected CopyMoveContext CreateDeploymentContext(BRIRERELImportedElement importedElement, string impersonationUser)
                {
                    CopyMoveContext result = null;
                    try
                    {
                        // Failures are logged and give null, the same as the source-side overload.
                        result = this.CreateHelper(importedElement, impersonationUser);
                    }
                    catch (Exception e)
                    {
                        this.Log.Warn("Error creating context", e);
                    }

                    return result;
                }

                /// <summary>
                /// Gets the context for the deployment event
                /// </summary>
                /// <param name="importedElement">Imported event arguments</param>
                /// <param name="impersonationUser">Impersonation user - can be null or empty</param>
                /// <returns>Context detail</returns>
                protected CopyMoveContext CreateHelper(BRIRERELImportedElement importedElement, string impersonationUser)
                {
                    // An imported element without an item, such as one that was not created as a
                    // list item, gives no context.
                    SPListItem item = importedElement.Item;
                    if (item != null)
                    {
                        // The context is built from the item's own site, web and list IDs, so the
                        // destination objects are reopened and cached, possibly under the
                        // impersonation user.
                        SPSite deploymentSite = item.Web.Site;
                        SPWeb deploymentWeb = item.Web;
                        SPList deploymentList = item.ParentList;

                        return this.CreateSourceContext(deploymentSite.ID, deploymentWeb.ID, deploymentList.ID, impersonationUser);
                    }

                    return null;
                }

                /// <summary>
                /// Gets the context for the source element
                /// </summary>
                /// <param name="sourceSiteId">Source site collection unique ID</param>
                /// <param name="sourceWebId">Source web unique ID</param>
                /// <param name="sourceListId">Source list unique ID</param>
                /// <param name="impersonationUser">Impersonation user - can be null or empty</param>
                /// <returns>Context detail</returns>
                [SuppressMessage("SPCAF.Rules.MemoryDisposalGroup", "SPC110201:DisposeCreatedSPSiteObject", Justification = "By design for improved performance - SPSite object disposed later by caller")]
                [SuppressMessage("SPCAF.Rules.MemoryDisposalGroup", "SPC110203:DisposeSPWebCreatedByOpenWeb", Justification = "By design for improved performance - SPWeb object disposed later by caller")]
                protected CopyMoveContext CreateSourceContext(Guid sourceSiteId, Guid sourceWebId, Guid sourceListId, string impersonationUser)
                {
                    // The cached site, web and list are reused across calls to avoid reopening
                    // them for every element. A site object for another site collection is
                    // disposed together with its web, because that web was opened from it.
                    if (this.site != null && this.site.ID != sourceSiteId)
                    {
                        // Existing site object is for the wrong site collection - dispose of it
                        if (this.web != null)
                        {
                            this.web.Dispose();
                            this.web = null;
                        }

                        this.site.Dispose();
                        this.site = null;
                    }

                    if (this.site == null)
                    {
                        // Create new site object
                        this.site = new SPSite(sourceSiteId);

                        // Save audit flags for site collection
                        this.auditMask = this.site.Audit.AuditFlags;

                        // Check if impersonation is required
                        if (string.IsNullOrEmpty(impersonationUser))
                        {
                            // Impersonation is not required - use current user
                            this.Log.Debug("No SPSite impersonation - no user specified");
                        }
                        else if (impersonationUser.Equals(this.site.WebApplication.ApplicationPool.Username, StringComparison.OrdinalIgnoreCase))
                        {
                            // Impersonation is not required - use current user (which will be the application pool account)
                            this.Log.Debug("No SPSite impersonation - requested impersonation user is the Application Pool account");
                        }
                        else
                        {
                            try
                            {
                                // Impersonate the user specified
                                this.Log.Debug("Impersonating SPSite as user '{0}'", impersonationUser);
                                SPUserToken userToken = this.site.RootWeb.AllUsers[impersonationUser].UserToken;

                                // The first site object is needed only to read the root web's
                                // users. It is disposed before the impersonated one replaces it,
                                // so only one site stays cached.
                                this.site.Dispose();
                                this.site = null;

                                // The site is reopened under the user's token, so every later web
                                // and list is opened as that user. If the lookup throws
                                // SPException, the warning is logged and the site opened at the
                                // start of this block is kept, unimpersonated.
                                this.site = new SPSite(sourceSiteId, userToken);
                            }
                            catch (SPException)
                            {
                                this.Log.Warn("Could not find SPSite impersonation user '{0}'", impersonationUser);
                            }
                        }
                    }

                    if (this.web == null)
                    {
                        // The web is opened from the cached site and stays cached. Dispose
                        // releases it, so callers must not dispose the web held by the returned
                        // context.
                        this.web = this.site.OpenWeb(sourceWebId);
                    }
                    else if (this.web.ID != sourceWebId)
                    {
                        this.web.Dispose();
                        this.web = this.site.OpenWeb(sourceWebId);
                    }

                    if (this.list == null)
                    {
                        // The list comes from the cached web's list collection and is only looked
                        // up again when the list ID differs.
                        this.list = this.web.Lists[sourceListId];
                    }
                    else if (this.list.ID != sourceListId)
                    {
                        this.list = this.web.Lists[sourceListId];
                    }

                    // Each call returns a new context object, but it shares this instance's site,
                    // web and list. It must not outlive this DeploymentContext, because Dispose
                    // releases them.
                    return new CopyMoveContext(this.site, this.web, this.list, this.auditMask);
                }
            }

            /// <summary>
            /// Class used internally to audit file and folder copy/move
            /// </summary>
            private abstract class Audit : DeploymentContext
            {
                /// <summary>
                /// Initializes a new instance of the <see cref="Audit"/> class
                /// </summary>
                /// <param name="theParent">Parent</param>
                internal Audit(TransactionContext theParent)
                    : base(theParent)
                {
                }

                /// <summary>
                /// Gets the audit event type
                /// </summary>
                /// <param name="context">Context</param>
                /// <returns>Audit event type</returns>
                protected SPAuditEventType GetAuditEventType(CopyMoveContext context)
                {
                    // Log the copy/move event only if the site collection audits it
                    if ((context.AuditMask & SPAuditMaskType.Move) != 0 && this.Parent.Transaction.Operation == CopyMoveOperation.Move)
                    {
                        return SPAuditEventType.Move;
                    }
                    else if ((context.AuditMask & SPAuditMaskType.Copy) != 0 && this.Parent.Transaction.Operation == CopyMoveOperation.Copy)
                    {
                        return SPAuditEventType.Copy;
                    }
                    else
                    {
                        return SPAuditEventType.Custom;
                    }
                }

                /// <summary>
                /// Writes the audit event
                /// </summary>
                /// <param name="item">List item</param>
                /// <param name="type">Event type</param>
                /// <param name="copyMoveExtraDetails">Additional details of the event</param>
                protected void WriteAuditEvent(SPListItem item, SPAuditEventType type, string copyMoveExtraDetails)
                {
                    // Folder-based items, such as folders and Document Sets, keep their audit
                    // entries on the SPFolder and not on the list item.
                    if (item.FileSystemObjectType == SPFileSystemObjectType.Folder)
                    {
                        // This is a folder-based object (e.g. folder or Document Set) - need to write the audit entry to the folder object
                        item.Folder.Audit.WriteAuditEvent(type, "CopyMove 2016", copyMoveExtraDetails);
                    }
                    else
                    {
                        // Not a folder-based object - write to the item
                        item.Audit.WriteAuditEvent(type, "CopyMove 2016", copyMoveExtraDetails);
                    }
                }
            }

            /// <summary>
            /// Class used internally to audit file and folder copy/move in source webs
            /// </summary>
            private class AuditSource : Audit
            {
                /// <summary>
                /// Initializes a new instance of the <see cref="AuditSource"/> class
                /// </summary>
                /// <param name="theParent">Parent</param>
                internal AuditSource(TransactionContext theParent)
                    : base(theParent)
                {
                }

                /// <summary>
                /// Writes the audit event
                /// </summary>
                /// <param name="sourceFolder">Source folder metadata</param>
                /// <param name="targetLocation">Base destination location</param>
                internal void Write(BRIRERELFolderElement sourceFolder, string targetLocation)
                {
                    CopyMoveContext context = this.CreateSourceContext(sourceFolder, this.Parent.Transaction.UserName);
                    if (context != null)
                    {
                        SPAuditEventType eventType = this.GetAuditEventType(context);
                        // Nothing is written when the site collection does not audit this kind of
                        // operation.
                        if (eventType != SPAuditEventType.Custom)
                        {
                            this.Write(context, sourceFolder, eventType, targetLocation);
                        }
                    }
                }

                /// <summary>
                /// Writes the audit event
                /// </summary>
                /// <param name="sourceItem">Source item metadata</param>
                /// <param name="targetLocation">Base destination location</param>
                internal void Write(BRIRERELDeploymentElement sourceItem, string targetLocation)
                {
                    CopyMoveContext context = this.CreateSourceContext(sourceItem, this.Parent.Transaction.UserName);
                    if (context != null)
                    {
                        SPAuditEventType eventType = this.GetAuditEventType(context);
                        if (eventType != SPAuditEventType.Custom)
                        {
                            BRIRERELFileElement sourceFile = sourceItem as BRIRERELFileElement;
                            BRIRERELListItemElement sourceListItem = sourceItem as BRIRERELListItemElement;
                            if (sourceFile != null)
                            {
                                this.Write(context, sourceFile, eventType, targetLocation);
                            }
                            else if (sourceListItem != null)
                            {
                                this.Write(context, sourceListItem, eventType, targetLocation);
                            }
                        }
                    }
                }

                /// <summary>
                /// Gets the file and update it
                /// </summary>
                /// <param name="context">Context</param>
                /// <param name="sourceFile">Source file metadata</param>
                /// <param name="type">Event type</param>
                /// <param name="targetLocation">Base destination location</param>
                private void Write(CopyMoveContext context, BRIRERELFileElement sourceFile, SPAuditEventType type, string targetLocation)
                {
                    try
                    {
                        SPFile file = context.Web.GetFile(sourceFile.Id);
                        // A file that no longer exists, or has no list item, is silently skipped.
                        // Other failures are logged and do not stop the copy/move.
                        if (file.Exists && file.Item != null)
                        {
                            this.Write(file.Item, type, targetLocation);
                        }
                    }
                    catch (Exception e)
                    {
                        this.Log.Error("Could not audit file '{0}'", e, sourceFile.ServerUrl);
                    }
                }

                /// <summary>
                /// Gets the folder and update it
                /// </summary>
                /// <param name="context">Context</param>
                /// <param name="sourceFolder">Source folder metadata</param>
                /// <param name="type">Event type</param>
                /// <param name="targetLocation">Base destination location</param>
                private void Write(CopyMoveContext context, BRIRERELFolderElement sourceFolder, SPAuditEventType type, string targetLocation)
                {
                    try
                    {
                        // The folder is found by the unique ID of its list item and not by its
                        // URL, so this still works after a rename.
                        SPListItem sourceItem = context.List.GetItemByUniqueId(sourceFolder.Item.Id);
                        this.Write(sourceItem, type, targetLocation);
                    }
                    catch (Exception e)
                    {
                        this.Log.Error("Could not audit folder '{0}'", e, sourceFolder.ServerUrl);
                    }
                }

                /// <summary>
                /// Gets the item and update it
                /// </summary>
                /// <param name="context">Context</param>
                /// <param name="sourceListItem">Source list item metadata</param>
                /// <param name="type">Event type</param>
                /// <param name="targetLocation">Base destination location</param>
                private void Write(CopyMoveContext context, BRIRERELListItemElement sourceListItem, SPAuditEventType type, string targetLocation)
                {
                    try
                    {
                        SPListItem sourceItem = context.List.GetItemByUniqueId(sourceListItem.Id);
                        this.Write(sourceItem, type, targetLocation);
                    }
                    catch (Exception e)
                    {
                        this.Log.Error("Could not audit item '{0}'", e, sourceListItem.ServerUrl);
                    }
                }

                /// <summary>
                /// Writes the audit event
                /// </summary>
                /// <param name="item">List item</param>
                /// <param name="type">Event type</param>
                /// <param name="targetLocation">Base destination location</param>
                private void Write(SPListItem item, SPAuditEventType type, string targetLocation)
                {
                    StringBuilder copyMoveExtraDetails = new StringBuilder(255);
                    // The extra details form a small XML-like fragment. The Operation enum is
                    // written by its name, for example "<TID>Move</TID><Target>...</Target>".
                    copyMoveExtraDetails.Append("<TID>").Append(this.Parent.Transaction.Operation).Append("</TID>");
                    copyMoveExtraDetails.Append("<Target>").Append(targetLocation).Append("</Target>");
                    this.WriteAuditEvent(item, type, copyMoveExtraDetails.ToString());
                }
            }

            /// <summary>
            /// Class used internally to audit file and folder copy/move in destination webs
            /// </summary>
            private class AuditDestination : Audit
            {
                /// <summary>
                /// Initializes a new instance of the <see cref="AuditDestination"/> class
                /// </summary>
                /// <param name="theParent">Parent</param>
                internal AuditDestination(TransactionContext theParent)
                    : base(theParent)
                {
                }

                /// <summary>
                /// Writes the audit event
                /// </summary>
                /// <param name="importedElement">Imported event arguments</param>
                /// <param name="sourceLocation">Base source location</param>
                internal void Write(BRIRERELImportedElement importedElement, string sourceLocation)
                {
                    CopyMoveContext context = this.CreateDeploymentContext(importedElement, this.Parent.Transaction.UserName);
                    if (context != null)
                    {
                        SPAuditEventType eventType = this.GetAuditEventType(context);
                        if (eventType != SPAuditEventType.Custom)
                        {
                            this.Write(context, importedElement.Item, eventType, sourceLocation);
                        }
                    }
                }

                /// <summary>
                /// Gets the item and update it
                /// </summary>
                /// <param name="context">Context</param>
                /// <param name="sourceItem">Source item</param>
                /// <param name="type">Event type</param>
                /// <param name="sourceLocation">Base source location</param>
                private void Write(CopyMoveContext context, SPListItem sourceItem, SPAuditEventType type, string sourceLocation)
                {
                    try
                    {
                        // The destination item is looked up again through the context's list by
                        // its unique ID. The audit entry is then written through the list object
                        // opened by the context, which may be running as the impersonation user.
                        SPListItem destinationItem = context.List.GetItemByUniqueId(sourceItem.UniqueId);
                        this.Write(destinationItem, type, sourceLocation);
                    }
                    catch (Exception e)
                    {
                        this.Log.Error("Could not audit item '{0}'", e, sourceItem.Url);
                    }
                }

                /// <summary>
                /// Writes the audit event
                /// </summary>
                /// <param name="item">List item</param>
                /// <param name="type">Event type</param>
                /// <param name="sourceLocation">Base source location</param>
                private void Write(SPListItem item, SPAuditEventType type, string sourceLocation)
                {
                    StringBuilder copyMoveExtraDetails = new StringBuilder(255);
                    // This mirrors the source-side format but uses a Source element, so an entry
                    // can be told apart by which end it was written at.
                    copyMoveExtraDetails.Append("<TID>").Append(this.Parent.Transaction.Operation).Append("</TID>");
                    copyMoveExtraDetails.Append("<Source>").Append(sourceLocation).Append("</Source>");
                    this.WriteAuditEvent(item, type, copyMoveExtraDetails.ToString());
                }
            }

            /// <summary>
            /// Class used internally to remove any source folders after Copy/Move
            /// </summary>
            private class RemoveSourceFolders : DeploymentContext
            {
                /// <summary>
                /// Initializes a new instance of the <see cref="RemoveSourceFolders"/> class
                /// </summary>
                /// <param name="theParent">Parent</param>
                internal RemoveSourceFolders(TransactionContext theParent)
                    : base(theParent)
                {
                }

                /// <summary>
                /// Cleans up any empty folders
                /// </summary>
                /// <param name="sourceFolders">Details of any source folders that were moved/copied</param>
                internal void Remove(IEnumerable<BRIRERELFolderElement> sourceFolders)
                {
                    // Create list in reverse order
                    List<BRIRERELFolderElement> reverseFolders = new List<BRIRERELFolderElement>();
                    // The folders are copied into a list and reversed, so the last folder reported
                    // is removed first. When the sequence lists parents before children, children
                    // are emptied and removed before their parents are checked.
                    foreach (BRIRERELFolderElement sourceFolder in sourceFolders)
                    {
                        reverseFolders.Add(sourceFolder);
                    }

                    // Without the reversal, a parent would still contain its subfolders and be
                    // skipped as non-empty.
                    reverseFolders.Reverse();
                    foreach (BRIRERELFolderElement sourceFolder in reverseFolders)
                    {
                        this.Remove(sourceFolder);
                    }
                }

                /// <summary>
                /// Cleans up any empty folders
                /// </summary>
                /// <param name="sourceFolder">Details of any source folders that were moved/copied</param>
                internal void Remove(BRIRERELFolderElement sourceFolder)
                {
                    BRIRERELListItemElement sourceItem = sourceFolder.Item;
                    // Only folders that carry list item metadata can be located and removed.
                    if (sourceItem != null)
                    {
                        // Load source context
                        BRIRERELContext context = this.CreateHelper(sourceFolder, this.Parent.Transaction.UserName);
                        this.RemoveFolder(context, sourceItem);
                    }
                }

                /// <summary>
                /// Removes the source file or list item
                /// </summary>
                /// <param name="sourceElement">Details of the source element that was moved/copied</param>
                internal void Remove(BRIRERELDeploymentElement sourceElement)
                {
                    BRIRERELContext context = this.CreateHelper(sourceElement, this.Parent.Transaction.UserName);
                    BRIRERELFileElement sourceFile = sourceElement as BRIRERELFileElement;
                    BRIRERELListItemElement sourceItem = sourceElement as BRIRERELListItemElement;

                    if (sourceFile != null)
                    {
                        this.Remove(context, sourceFile);
                    }
                    else if (sourceItem != null)
                    {
                        this.RemoveItem(context, sourceItem);
                    }
                }

                /// <summary>
                /// Remove the source folder for the list item element
                /// </summary>
                /// <param name="context">Source context</param>
                /// <param name="sourceFolder">Original list item</param>
                /// <returns>Returns true is item was deleted</returns>
                private bool RemoveFolder(BRIRERELContext context, BRIRERELListItemElement sourceFolder)
                {
                    bool deleted = false;
                    try
                    {
                        // Get the original item using the unique ID for the item (note: SPWeb.GetFile and SPWeb.GetFolder won't work if renamed)
                        SPListItem originalItem = context.List.TryGetItemByUniqueId(sourceFolder.Id);
                        if (originalItem == null)
                        {
                            this.Log.Debug("Cannot delete non-existing folder '{0}'", sourceFolder.ServerUrl);
                        }
                        else if (originalItem.Folder.ItemCount == 0)
                        {
                            // Empty - delete it
                            if (this.Parent.CopyMoveSettings.UseRecycleBin && context.Site.WebApplication.RecycleBinEnabled)
                            {
                                // Recycle folder
                                this.Log.Debug("Recycling source folder '{0}'", sourceFolder.ServerUrl);
                                originalItem.Recycle();
                            }
                            else
                            {
                                // Delete folder
                                this.Log.Debug("Deleting source folder '{0}'", sourceFolder.ServerUrl);
                                originalItem.Delete();
                            }

                            deleted = true;
                        }
                        else
                        {
                            // Not empty
                            this.Log.Debug("Cannot delete non-empty folder '{0}'", sourceFolder.ServerUrl);
                        }
                    }
                    catch (SPException e)
                    {
                        // Only SPException is turned into a CopyMoveException with code 250. Other
                        // exceptions propagate unchanged.
                        string userMessage = Resources.FormatString("Error_DeleteSourceFolder_Template", this.Parent.CopyMoveSettings, sourceFolder.ServerUrl);
                        throw new CopyMoveException(CopyMoveMessage.Error_CannotDeleteSourceItem, userMessage, e);
                    }

                    return deleted;
                }

                /// <summary>
                /// Remove the source file
                /// </summary>
                /// <param name="context">Source context</param>
                /// <param name="sourceFile">Original file</param>
                private void Remove(BRIRERELContext context, BRIRERELFileElement sourceFile)
                {
                    DisabledItemEventsScope disabledItemEventsScope = null;
                    try
                    {
                        // Get the original item using the unique ID for the item (note: SPWeb.GetFile and SPWeb.GetFolder won't work if renamed)
                        SPFile originalFile = context.Web.GetFile(sourceFile.Id);
                        if (originalFile.Exists)
                        {
                            // If it's a record or on-hold, we need to temporarily disable the item event-receivers
                            // Otherwise we won't be able to delete it
                            BRIRERELListItemElement sourceItem = sourceFile.Item;
                            // Record checks take precedence over hold checks. An item that is a
                            // record is never checked for holds here.
                            if (sourceItem != null && sourceItem.IsRecord)
                            {
                                // Checked record restrictions for deletion restriction
                                string recordFlags = originalFile.Properties["ecm_RecordRestrictions"] as string;
                                // Event receivers are disabled only when the record restrictions
                                // block deletion. Otherwise deletion goes through the normal
                                // receivers.
                                if (recordFlags != null && recordFlags.Contains("BlockDelete"))
                                {
                                    // File is flagged to prevent deleting this record - need to disabled item event receivers
                                    this.Log.Debug("File '{0}' is record - disabling event receivers during deletion", originalFile.ServerRelativeUrl);
                                    // The scope stays open until the finally block, so the
                                    // receivers stay disabled through the undo of the check-out
                                    // and the delete or recycle.
                                    disabledItemEventsScope = new DisabledItemEventsScope();
                                }
                            }
                            else if (sourceItem != null && sourceItem.IsOnHold)
                            {
                                // Check hold blocking features
                                string holdFlags = originalFile.Properties["ecm_ItemDeleteBlockHolders"] as string;
                                // A hold blocks deletion only when the blocking holders value
                                // contains the hold lock marker. Only then are the receivers
                                // suppressed.
                                if (holdFlags != null && holdFlags.Contains("_dlc_holds_lock"))
                                {
                                    this.Log.Debug("File '{0}' is on hold - disabling event receivers during deletion", originalFile.ServerRelativeUrl);
                                    disabledItemEventsScope = new DisabledItemEventsScope();
                                }
                            }

                            // Check for checked out files (note: CheckOutType check will work even if 'Allow users to edit' is disabled)
                            if (originalFile.CheckOutType != SPFile.SPCheckOutType.None)
                            {
                                // If the file is checked-out, we need to undo that first (note: it's possible for the list item to be locked without the file being checked-out)
                                this.Log.Debug("File '{0}' is checked-out - undoing that before deleting it", originalFile.ServerRelativeUrl);
                                originalFile.UndoCheckOut();
                            }

                            // The recycle bin is used only when both the setting and the web
                            // application allow it.
                            if (this.Parent.CopyMoveSettings.UseRecycleBin && context.Site.WebApplication.RecycleBinEnabled)
                            {
                                // Recycle file
                                this.Log.Debug("Recycling source file '{0}'", originalFile.ServerRelativeUrl);
                                originalFile.Recycle();
                            }
                            else
                            {
                                // Delete file
                                this.Log.Debug("Deleting source file '{0}'", originalFile.ServerRelativeUrl);
                                originalFile.Delete();
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Every failure, including a failure to look up the file, is reported as a
                        // CopyMoveException with code 250 that names the source URL.
                        string userMessage = Resources.FormatString("Error_DeleteSourceFile_Template", this.Parent.CopyMoveSettings, sourceFile.ServerUrl);
                        throw new CopyMoveException(CopyMoveMessage.Error_CannotDeleteSourceItem, userMessage, e);
                    }
                    finally
                    {
                        // The receivers are enabled again even when the deletion fails.
                        if (disabledItemEventsScope != null)
                        {
                            // Dispose of event receiver disabler
                            disabledItemEventsScope.Dispose();
                        }
                    }
                }

                /// <summary>
                /// Remove the source list item
                /// </summary>
                /// <param name="context">Source context</param>
                /// <param name="sourceListItem">Original list item</param>
                private void RemoveItem(BRIRERELContext context, BRIRERELListItemElement sourceListItem)
                {
                    DisabledItemEventsScope disabledItemEventsScope = null;
                    try
                    {
                        // Get the original item using the unique ID for the item
                        SPListItem originalItem = context.List.TryGetItemByUniqueId(sourceListItem.Id);
                        // An item that has already gone is skipped without error.
                        if (originalItem != null)
                        {
                            // If it's a record or on-hold, we need to temporarily disable the item event-receivers
                            // Otherwise we won't be able to delete it
                            if (sourceListItem.IsRecord)
                            {
                                // Checked record restrictions for deletion restriction
                                string recordFlags = originalItem.Properties["ecm_RecordRestrictions"] as string;
                                if (recordFlags != null && recordFlags.Contains("BlockDelete"))
                                {
                                    // Item is flagged to prevent deleting this record - need to disabled item event receivers
                                    this.Log.Debug("Item '{0}' is a record - disabling event receivers during deletion", originalItem.Url);
                                    disabledItemEventsScope = new DisabledItemEventsScope();
                                }
                            }
                            else if (sourceListItem.IsOnHold)
                            {
                                string holdFlags = originalItem.Properties["ecm_ItemDeleteBlockHolders"] as string;
                                if (holdFlags != null && holdFlags.Contains("_dlc_holds_lock"))
                                {
                                    this.Log.Debug("Item '{0}' is on hold - disabling event receivers during deletion", originalItem.Url);
                                    disabledItemEventsScope = new DisabledItemEventsScope();
                                }
                            }

                            // The recycle bin is used only when both the setting and the web
                            // application allow it.
                            if (this.Parent.CopyMoveSettings.UseRecycleBin && context.Site.WebApplication.RecycleBinEnabled)
                            {
                                // Recycle item
                                this.Log.Debug("Recycling item '{0}'", sourceListItem.ServerUrl);
                                originalItem.Recycle();
                            }
                            else
                            {
                                // Delete item
                                this.Log.Debug("Deleting item '{0}'", sourceListItem.ServerUrl);
                                originalItem.Delete();
                            }
                        }
                    }
                    catch (IOException e)
                    {
                        string userMessage = Resources.FormatString("Error_DeleteSourceItem_Template", this.Parent.CopyMoveSettings, sourceListItem.ServerUrl);
                        throw new CopyMoveException(CopyMoveMessage.Error_CannotDeleteSourceItem, userMessage, e);
                    }
                    catch (SPException e)
                    {
                        string userMessage = Resources.FormatString("Error_DeleteSourceItem_Template", this.Parent.CopyMoveSettings, sourceListItem.ServerUrl);
                        throw new CopyMoveException(CopyMoveMessage.Error_CannotDeleteSourceItem, userMessage, e);
                    }
                    finally
                    {
                        // The receivers are enabled again whatever the outcome.
                        if (disabledItemEventsScope != null)
                        {
                            // Dispose of event receiver disabler
                            disabledItemEventsScope.Dispose();
                        }
                    }
                }
            }

            /// <summary>
            /// Context for copy/move deployment that also holds the site collection audit flags
            /// </summary>
            private class CopyMoveContext : BRIRERELContext
            {
                /// <summary>
                /// Audit flags
                /// </summary>
                private readonly SPAuditMaskType auditMask;

                /// <summary>
                /// Initializes a new instance of the <see cref="CopyMoveContext"/> class
                /// </summary>
                /// <param name="theSite">Site collection</param>
                /// <param name="theWeb">Web</param>
                /// <param name="theList">List</param>
                /// <param name="theAuditMask">Audit flags</param>
                internal CopyMoveContext(SPSite theSite, SPWeb theWeb, SPList theList, SPAuditMaskType theAuditMask)
                    : base((SPFarm)null, (SPWebApplication)null, theSite, theWeb, theList, (SPFolder)null, (SPUser)null)
                {
                    this.auditMask = theAuditMask;
                }

                /// <summary>
                /// Gets the audit flags
                /// </summary>
                internal SPAuditMaskType AuditMask
                {
                    get { return this.auditMask; }
                }
            }
        }
    }
}
