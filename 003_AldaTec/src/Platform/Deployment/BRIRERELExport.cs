/*
 * Exports SharePoint site collections, webs, lists, folders, files and list items chosen by a
 * BRIRERELExportSettings object into a folder on disk. Run freezes and validates the settings,
 * picks a format handler, creates an ExportProcessor, subscribes the handler and the base-class
 * signals to its events, makes sure the output folder exists and then starts processing. The
 * processor walks the SharePoint object model, builds model elements, writes file bodies and
 * web-part XML as content files, and raises ElementReady for each element; the BRIREREL handler
 * copies those elements into its own tree and writes Manifest.xml when disposed. Users and groups
 * met along the way are first stored as id-only placeholders and filled in after the main walk.
 * Cancel reaches the running processor through a lock on the export object that Run's cleanup also
 * takes.
 */
namespace AldaTec.Platform.Deployment
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Threading;
    using System.Web.UI.WebControls.WebParts;
    using System.Xml;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Navigation;
    using Microsoft.SharePoint.Taxonomy;
    using Microsoft.SharePoint.Utilities;
    using Microsoft.SharePoint.WebPartPages;
    using AldaTec.ComponentModel;
    using AldaTec.Collections;
    using AldaTec.Common;
    using AldaTec.Diagnostics;
    using AldaTec.Extensions;
    using AldaTec.Platform.Deployment.Model;
    using AldaTec.Platform.Extensions;
    using AldaTec.Platform.Query;
    using AldaTec.Platform.Localization;

    /// <summary>
    /// Initiates the Exporting process of contents and settings.
    /// </summary>
    public class BRIRERELExport : BRIRERELDeployment
    {
        #region Instance Fields

        /// <summary>
        /// Never null: the default constructor creates one and the other rejects null. Run freezes
        /// this object, and the same instance is handed to the processor, so every stage of a run
        /// reads one settings object.
        /// </summary>
        private readonly BRIRERELExportSettings settings;

        /// <summary>
        /// The deployment processor.
        /// </summary>
        private Processor deployment;

        /// <summary>
        /// Occurs before exporting
        /// </summary>
        private EventHandler<BRIRERELExportEventArgs> beforeExport;

        /// <summary>
        /// Occurs after exporting.
        /// </summary>
        private EventHandler<BRIRERELExportEventArgs> afterExport;
        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="BRIRERELExport"/> class.
        /// </summary>
        public BRIRERELExport()
        {
            // A default settings object still has to pass Validate in Run, so a caller normally
            // fills it in through the Settings property before running.
            this.settings = new BRIRERELExportSettings();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BRIRERELExport"/> class with the specified export settings.
        /// </summary>
        /// <param name="settings">
        /// The <see cref="BRIRERELExportSettings"/> with which to initialize the BRIRERELExport object.
        /// </param>
        public BRIRERELExport(BRIRERELExportSettings settings)
        {
            // Rejected here so that Run, which dereferences the settings at once, never meets a
            // null object.
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }

            this.settings = settings;
        }

        #endregion

        #region Instance Properties

        /// <summary>
        /// Gets the export settings.
        /// </summary>
        public BRIRERELExportSettings Settings
        {
            get
            {
                // Returns the live object, not a copy; changes made through it before Run are what
                // the run uses.
                return this.settings;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Runs the export process  according to the settings.
        /// </summary>
        /// <returns>
        /// <code>true</code> if the export was successful, otherwise <code>false</code>.
        /// </returns>
        [SuppressMessage("SPCAF.Rules.SupportabilityGroup", "SPC030207:DoNotWriteToFileSystem", Justification = "By design - temporary disk storage is required for exporting/importing content.")]
        public override bool Run()
        {
            // Freeze and Validate both run before any handler or processor exists, so a validation
            // failure leaves nothing for the finally block to dispose.
            this.settings.Freeze();
            this.settings.Validate();

            // Declared outside the try so the finally block can dispose it; it stays null if
            // CreateHandler throws for an unknown format.
            Handler handler = null;
            try
            {
                // For an unsupported format this throws BRIRERELExportException before the
                // processor is created, so no events are ever wired.
                handler = this.CreateHandler(this.settings.Format);

                // Stored in the field rather than a local so that Cancel, called from another
                // thread, can reach the running processor.
                this.deployment = new ExportProcessor(this.settings);
                // Every element the processor signals is pushed through the handler; for the
                // BRIREREL format this builds the manifest copy, for the Microsoft format it does
                // nothing.
                this.deployment.ElementReady += (obj, evengargs) =>
                {
                    handler.Transform(evengargs.SourceElement);
                };

                // BeforeList and AfterList are relayed to this object's public BeforeExport and
                // AfterExport events with the same event arguments.
                this.deployment.BeforeList += this.HandleBeforeElement;
                this.deployment.AfterList += this.HandleAfterElement;
                // Statistics and message events are relayed to the base class signal methods, so
                // callers of this class see start, progress, completion, errors and warnings
                // without touching the processor.
                this.deployment.Started2 += this.HandleBeginStatistics;
                this.deployment.Progress2 += this.HandleProgressStatistics;
                this.deployment.Completed2 += this.HandleEndStatistics;
                this.deployment.Error2 += this.HandleErrorMessage;
                this.deployment.Warning2 += this.HandleWarningMessage;

                try
                {
                    // The folder has to exist before processing starts because content files and,
                    // on dispose, Manifest.xml are written straight into it.
                    if (!Directory.Exists(this.settings.FileLocation))
                    {
                        Directory.CreateDirectory(this.settings.FileLocation);
                    }
                }
                catch (IOException ex)
                {
                    // Both IO and access failures become the same localized
                    // BRIRERELExportException that names the folder, with the original exception
                    // kept as the inner exception.
                    throw new BRIRERELExportException(
                         LocalizationService.Instance.Format("BRIRERELExport_CreateDirectoryError_Template", this.settings.FileLocation),
                         ex);
                }
                catch (UnauthorizedAccessException ex)
                {
                    throw new BRIRERELExportException(
                        LocalizationService.Instance.Format("BRIRERELExport_CreateDirectoryError_Template", this.settings.FileLocation),
                         ex);
                }

                // Any exception thrown during processing leaves Run here, passes through the
                // finally block and reaches the caller.
                this.deployment.Process();
            }
            finally
            {
                // Disposing the BRIREREL handler writes Manifest.xml. This happens even when the run
                // throws, as long as the manifest element was already visited.
                if (handler != null)
                {
                    // The handler is disposed before the processor, so the manifest is written
                    // while the processor still exists.
                    handler.Dispose();
                }

                // Same lock as Cancel: a concurrent Cancel either sees the processor before it is
                // disposed or sees null, never a disposed processor.
                lock (this)
                {
                    if (deployment != null)
                    {
                        deployment.Dispose();
                    }

                    // Cleared so a Cancel arriving after the run has ended finds nothing to
                    // cancel.
                    deployment = null;
                }
            }

            // A run that ends without throwing returns true, including one stopped by Cancel; the
            // processor's own result is not read here.
            return true;
        }

        /// <summary>
        /// Cancels a running export process.
        /// </summary>
        public override void Cancel()
        {
            // Taken on the same object as the cleanup in Run, so the null check and the call below
            // cannot interleave with disposal.
            lock (this)
            {
                if (this.deployment != null)
                {
                    // Only sets a request; the processor checks CancelRequested at its loop points
                    // and stops at the next check, so work already under way finishes first.
                    this.deployment.RequestCancel();
                }
            }
        }

        #endregion Methods

        #region Events
        /// <summary>
        /// Occurs before exporting
        /// </summary>
        public event EventHandler<BRIRERELExportEventArgs> BeforeExport
        {
            add
            {
                // Lock-free subscription: read the current delegate, build the combined one and
                // publish it only if the field still holds what was read.
                EventHandler<BRIRERELExportEventArgs> eventHandler = beforeExport;
                while (true)
                {
                    EventHandler<BRIRERELExportEventArgs> snapshotEvent = eventHandler;
                    // Delegate.Combine returns a new delegate and leaves the snapshot unchanged,
                    // so a retry starts from clean data.
                    EventHandler<BRIRERELExportEventArgs> combinedEvent = (EventHandler<BRIRERELExportEventArgs>)Delegate.Combine(snapshotEvent, value);
                    // CompareExchange writes the combined delegate only when the field still
                    // equals the snapshot, and always returns the value the field held before the
                    // call.
                    eventHandler = Interlocked.CompareExchange<EventHandler<BRIRERELExportEventArgs>>(ref beforeExport, combinedEvent, snapshotEvent);
                    // Equal means the swap happened; otherwise another thread changed the field,
                    // and the loop retries with the value just returned.
                    if ((object)eventHandler == (object)snapshotEvent) {
                        break;
                    }
                }
            }

            remove
            {
                // Same compare-and-swap loop as add, using Delegate.Remove; removing a handler
                // that was never added leaves the list unchanged, and the loop still ends after
                // one successful swap.
                EventHandler<BRIRERELExportEventArgs> eventHandler = beforeExport;
                while (true)
                {
                    EventHandler<BRIRERELExportEventArgs> snapshotEvent = eventHandler;
                    EventHandler<BRIRERELExportEventArgs> combinedEvent = (EventHandler<BRIRERELExportEventArgs>)Delegate.Remove(snapshotEvent, value);
                    eventHandler = Interlocked.CompareExchange<EventHandler<BRIRERELExportEventArgs>>(ref beforeExport, combinedEvent, snapshotEvent);
                    if ((object)eventHandler == (object)snapshotEvent) {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Occurs after exporting.
        /// </summary>
        public event EventHandler<BRIRERELExportEventArgs> AfterExport
        {
            add
            {
                // Same lock-free pattern as BeforeExport, applied to the afterExport field.
                EventHandler<BRIRERELExportEventArgs> eventHandler = afterExport;
                while (true)
                {
                    EventHandler<BRIRERELExportEventArgs> snapshotEvent = eventHandler;
                    EventHandler<BRIRERELExportEventArgs> combinedEvent = (EventHandler<BRIRERELExportEventArgs>)Delegate.Combine(snapshotEvent, value);
                    eventHandler = Interlocked.CompareExchange<EventHandler<BRIRERELExportEventArgs>>(ref afterExport, combinedEvent, snapshotEvent);
                    if ((object)eventHandler == (object)snapshotEvent) {
                        break;
                    }
                }
            }

            remove
            {
                // Mirror of the add accessor with Delegate.Remove; retries until no other thread
                // has changed the field between the read and the swap.
                EventHandler<BRIRERELExportEventArgs> eventHandler = afterExport;
                while (true)
                {
                    EventHandler<BRIRERELExportEventArgs> snapshotEvent = eventHandler;
                    EventHandler<BRIRERELExportEventArgs> combinedEvent = (EventHandler<BRIRERELExportEventArgs>)Delegate.Remove(snapshotEvent, value);
                    eventHandler = Interlocked.CompareExchange<EventHandler<BRIRERELExportEventArgs>>(ref afterExport, combinedEvent, snapshotEvent);
                    if ((object)eventHandler == (object)snapshotEvent) {
                        break;
                    }
                }
            }
        }
        #endregion Events

        /// <summary>
        /// Raises the <see cref="E:BeforeExport"/> event.
        /// </summary>
        /// <param name="e">The <see cref="BRIRERELExportEventArgs"/> instance containing the event data.</param>
        private void OnBeforeExport(BRIRERELExportEventArgs e)
        {
            // Called only through HandleBeforeElement, so subscribers run synchronously on the
            // thread executing Run, before each list is exported.
            if (beforeExport != null)
            {
                beforeExport(this, e);
            }
        }

        /// <summary>
        /// Raises the <see cref="E:AfterExport"/> event.
        /// </summary>
        /// <param name="e">The <see cref="BRIRERELExportEventArgs"/> instance containing the event data.</param>
        private void OnAfterExport(BRIRERELExportEventArgs e)
        {
            // Called only through HandleAfterElement, once the list and its content have been
            // handed to the handler.
            if (afterExport != null)
            {
                afterExport(this, e);
            }
        }

        /// <summary>
        /// Maps the requested format to a handler rooted at the export folder; both handlers
        /// receive the same FileLocation the processor writes content to.
        /// </summary>
        private Handler CreateHandler(BRIRERELDeploymentFormat format)
        {
            Handler handler;

            switch (format)
            {
                case BRIRERELDeploymentFormat.BRIREREL:
                    {
                        handler = new BRIRERELHandler(this.settings.FileLocation);
                        break;
                    }

                case BRIRERELDeploymentFormat.Microsoft:
                    {
                        handler = new MicrosoftHandler(this.settings.FileLocation);
                        break;
                    }

                // Any other enum value stops the run before a processor is created.
                default:
                    throw new BRIRERELExportException("Invalid export format");
            }

            return handler;
        }

        #region Event Handlers

        /// <summary>
        /// Relays the processor's BeforeList event, passing on its arguments, which hold the site,
        /// web and list of the list being started.
        /// </summary>
        private void HandleBeforeElement(object sender, BRIRERELExportEventArgs e)
        {
            OnBeforeExport(e);
        }

        /// <summary>
        /// Relays AfterList as AfterExport, raised after the list's folders, files and items have
        /// been processed.
        /// </summary>
        private void HandleAfterElement(object sender, BRIRERELExportEventArgs e)
        {
            OnAfterExport(e);
        }

        /// <summary>
        /// Forwards the processor's start statistics to the base class signal.
        /// </summary>
        private void HandleBeginStatistics(object sender, BRIRERELDeploymentStatisticsEventArgs e)
        {
            this.SignalStart(e);
            return;
        }

        /// <summary>
        /// Forwards each progress update from the processor to the base class signal.
        /// </summary>
        private void HandleProgressStatistics(object sender, BRIRERELDeploymentStatisticsEventArgs e)
        {
            this.SignalProgress(e);
            return;
        }

        /// <summary>
        /// Reached only when the processor completes without a cancel request.
        /// </summary>
        private void HandleEndStatistics(object sender, BRIRERELDeploymentStatisticsEventArgs e)
        {
            this.SignalCompleted(e);
            return;
        }

        /// <summary>
        /// Forwards processor errors to the base class signal.
        /// </summary>
        private void HandleErrorMessage(object sender, BRIRERELDeploymentMessageEventArgs e)
        {
            this.SignalError(e);
            return;
        }

        /// <summary>
        /// Forwards processor warnings, including web part and user lookup warnings, to the base
        /// class signal.
        /// </summary>
        private void HandleWarningMessage(object sender, BRIRERELDeploymentMessageEventArgs e)
        {
            this.SignalWarning(e);
            return;
        }


        #endregion

        #region Inner Classes

        /// <summary>
        /// Receives each element the processor signals through Transform and releases its state on
        /// Dispose; Run creates one handler per run and disposes it in its finally block.
        /// </summary>
        private abstract class Handler : IDisposable
        {
            /// <summary>
            /// Root folder of the export; set once by the constructor and read when writing output.
            /// </summary>
            private string baseLocation;

            protected Handler()
            {
            }

            protected Handler(string location)
            {
                this.FileLocation = location;
            }

            /// <summary>
            /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
            /// </summary>
            public void Dispose()
            {
                // Dispose only delegates to OnDispose; there is no finalizer, so output is written
                // only if the owner calls Dispose explicitly.
                this.OnDispose();
            }

            /// <summary>
            /// Called once per ElementReady event, in the order the processor signals elements.
            /// </summary>
            internal abstract void Transform(BRIRERELDeploymentElement element);

            /// <summary>
            /// Writes whatever the handler has collected; BRIRERELHandler calls it from OnDispose.
            /// </summary>
            internal abstract void CloseStream();

            /// <summary>
            /// Format-specific cleanup run by Dispose.
            /// </summary>
            internal abstract void OnDispose();

            /// <summary>
            /// Gets or sets the base location where the content and settings should be stored.
            /// </summary>
            internal string FileLocation
            {
                get
                {
                    return this.baseLocation;
                }

                private set
                {
                    this.baseLocation = value;
                }
            }
        }

        /// <summary>
        /// Every override is a no-op, so a Microsoft-format run leaves only the content files the
        /// processor writes and no Manifest.xml.
        /// </summary>
        private class MicrosoftHandler : Handler
        {
            internal MicrosoftHandler(string location)
                : base(location)
            {
            }

            internal override void Transform(BRIRERELDeploymentElement element)
            {
                return;
            }

            internal override void CloseStream()
            {
                return;
            }

            internal override void OnDispose()
            {
                return;
            }
        }

        /// <summary>
        /// Visitor that rebuilds a detached copy of the exported tree: the manifest copy is the
        /// root and each signalled element is copied and attached under the copy of its parent.
        /// </summary>
        private class BRIRERELHandler : Handler, ISPPDeploymentElementVisitor, IElementVisitor
        {
            /// <summary>
            /// Used only to log the path of the manifest file being written.
            /// </summary>
            private readonly ILog log = LogManager.GetLogger();

            /// <summary>
            /// Maps source element ids to their copies so that later children can find their
            /// parent; sites, webs, lists and folders are registered, users, groups, files and
            /// items are not.
            /// </summary>
            private ElementDictionary elements;

            /// <summary>
            /// Null until the manifest element is visited; CloseStream writes nothing while it is
            /// null.
            /// </summary>
            private BRIRERELDeploymentManifest manifest;

            internal BRIRERELHandler(string location)
                : base(location)
            {
            }

            internal override void Transform(BRIRERELDeploymentElement element)
            {
                // Accept dispatches to the Visit overload matching the element's runtime type; no
                // context object is passed.
                element.Accept(this, null);
            }

            internal override void OnDispose()
            {
                // Writing comes first because CloseStream needs the manifest that is cleared just
                // after.
                this.CloseStream();

                if (this.elements != null)
                {
                    this.elements.Clear();
                }

                this.elements = null;
                this.manifest = null;
            }

            /// <summary>
            /// The processor signals the manifest before any site, so this creates the id map and
            /// the root copy before any child arrives; a second manifest would discard everything
            /// collected so far.
            /// </summary>
            public void Visit(BRIRERELDeploymentManifest manifest, object context)
            {
                this.elements = new ElementDictionary();
                this.manifest = (BRIRERELDeploymentManifest)manifest.Copy();
            }

            public void Visit(BRIRERELRootElement element, object context)
            {
                // Root elements are de-duplicated by type and case-insensitive url; signalling web
                // /sites/a twice, or once as /Sites/A, yields one entry.
                foreach (BRIRERELRootElement copy in this.manifest.RootElements)
                {
                    if (element.Type == copy.Type && element.Url.Equals(copy.Url, StringComparison.OrdinalIgnoreCase))
                    {
                        return;
                    }
                }

                // Root elements come from the per-object ExportElementReady(Guid, type, url) calls
                // and record which objects the export was asked for.
                var root = (BRIRERELRootElement)element.Copy();
                this.manifest.RootElements.Add(root);
            }

            public void Visit(BRIRERELDeploymentStatistics statistics, object context)
            {
                // Stores the processor's statistics object itself; it is signalled last in the
                // run, after users and groups, so its counts are final.
                this.manifest.Statistics = statistics;
            }

            public void Visit(BRIRERELSiteElement site, object context)
            {
                // The copy is registered under the source site's id so that webs, users and groups
                // signalled later can attach to it.
                var c = (BRIRERELSiteElement)site.Copy();
                this.elements.Add(site.Id, c);
                this.manifest.Sites.Add(c);
            }

            public void Visit(BRIRERELWebElement web, object context)
            {
                // Relies on the parent site having been signalled earlier; the processor signals
                // every site, including dependency sites, before any web under it.
                var siteId = web.ParentSite.Id;
                var parent = (BRIRERELSiteElement)this.elements[siteId];
                var c = (BRIRERELWebElement)web.Copy();
                // Registered so that lists, folders and files of this web find their parent copy.
                this.elements.Add(web.Id, c);
                parent.Webs.Add(c);
            }

            public void Visit(BRIRERELUserElement user, object context)
            {
                // Users attach to their site copy and are not registered, since nothing is nested
                // under a user.
                var siteId = user.ParentSite.Id;
                var parent = (BRIRERELSiteElement)this.elements[siteId];
                var c = (BRIRERELUserElement)user.Copy();
                parent.Users.Add(c);
            }

            public void Visit(BRIRERELGroupElement group, object context)
            {
                // Groups attach to their site copy; like users they are not registered.
                var siteId = group.ParentSite.Id;
                var parent = (BRIRERELSiteElement)this.elements[siteId];
                var c = (BRIRERELGroupElement)group.Copy();
                parent.Groups.Add(c);
            }

            public void Visit(BRIRERELListElement list, object context)
            {
                var webId = list.ParentWeb.Id;
                // The processor signals a web before its lists, so the parent copy is in the map
                // when a list arrives.
                var parent = (BRIRERELWebElement)this.elements[webId];
                var c = (BRIRERELListElement)list.Copy();
                // Registered so list items can find their parent list copy.
                this.elements.Add(list.Id, c);
                parent.Lists.Add(c);
            }

            public void Visit(BRIRERELFolderElement folder, object context)
            {
                var webId = folder.ParentWeb.Id;
                // The processor keeps only the latest folder on its own web element, so the full
                // set of folders builds up only in this copy tree.
                var parent = (BRIRERELWebElement)this.elements[webId];
                var c = (BRIRERELFolderElement)folder.Copy();
                // Registered under its id although list items look up their list, not their
                // folder.
                this.elements.Add(folder.Id, c);
                parent.Folders.Add(c);
            }

            public void Visit(BRIRERELFileElement file, object context)
            {
                var webId = file.ParentWeb.Id;
                // Files always attach to their web copy, even when they live in a list or folder.
                var parent = (BRIRERELWebElement)this.elements[webId];
                var c = (BRIRERELFileElement)file.Copy();
                parent.Files.Add(c);
            }

            public void Visit(BRIRERELListItemElement item, object context)
            {
                var listId = item.ParentList.Id;
                // Items attach to their list copy; the processor signals the list before any of
                // its items.
                var parent = (BRIRERELListElement)this.elements[listId];
                var c = (BRIRERELListItemElement)item.Copy();
                parent.Items.Add(c);
                return;
            }

            /// <summary>
            /// ExportProcessor never signals field, view, version, property, navigation, settings,
            /// member, feature, role, web part, receiver, template or string elements on their own,
            /// so these empty overloads only satisfy the visitor interfaces.
            /// </summary>
            public void Visit(BRIRERELFieldBooleanElement field, object context)
            {
            }

            public void Visit(BRIRERELFieldCalculatedElement field, object context)
            {
            }

            public void Visit(BRIRERELFieldComputedElement field, object context)
            {
            }

            public void Visit(BRIRERELFieldCurrencyElement field, object context)
            {
            }

            public void Visit(BRIRERELFieldDecimalElement field, object context)
            {
            }

            public void Visit(BRIRERELFieldGuidElement field, object context)
            {
            }

            public void Visit(BRIRERELFieldIntegerElement field, object context)
            {
            }

            public void Visit(BRIRERELFieldNumberElement field, object context)
            {
            }

            public void Visit(BRIRERELFieldDateTimeElement field, object context)
            {
            }

            public void Visit(BRIRERELFieldTextElement field, object context)
            {
            }

            public void Visit(BRIRERELFieldMultiLineTextElement field, object context)
            {
            }

            public void Visit(BRIRERELFieldChoiceElement field, object context)
            {
            }

            public void Visit(BRIRERELFieldMultiChoiceElement field, object context)
            {
            }

            public void Visit(BRIRERELFieldLookupElement field, object context)
            {
            }

            public void Visit(BRIRERELFieldUrlElement field, object context)
            {
            }

            public void Visit(BRIRERELFieldUserElement field, object context)
            {
            }

            public void Visit(BRIRERELBusinessDataFieldElement field, object context)
            {
            }

            public void Visit(BRIRERELTaxonomyFieldElement field, object context)
            {
            }

            public void Visit(BRIRERELFieldCustomElement field, object context)
            {
            }

            public void Visit(BRIRERELFieldRefElement field, object context)
            {
            }

            public void Visit(BRIRERELFieldValueElement field, object context)
            {
            }

            public void Visit(BRIRERELListViewElement view, object context)
            {
            }

            public void Visit(BRIRERELContentTypeElement contentType, object context)
            {
            }

            public void Visit(BRIRERELFileVersionElement version, object context)
            {
            }

            public void Visit(BRIRERELListItemVersionElement item, object context)
            {
            }

            public void Visit(BRIRERELAttachmentElement attachment, object context)
            {
            }

            public void Visit(BRIRERELPropertyElement item, object context)
            {
            }

            public void Visit(BRIRERELNavigationElement navigation, object context)
            {
            }

            public void Visit(BRIRERELNavigationNodeElement node, object context)
            {
            }

            public void Visit(BRIRERELRegionalSettingsElement settings, object context)
            {
            }

            public void Visit(BRIRERELAuditSettingsElement settings, object context)
            {
            }

            public void Visit(BRIRERELMemberElement member, object context)
            {
            }

            public void Visit(BRIRERELFeatureElement feature, object context)
            {
            }

            public void Visit(BRIRERELRoleDefinitionElement role, object context)
            {
            }

            public void Visit(BRIRERELRoleAssignmentElement role, object context)
            {
            }

            public void Visit(BRIRERELWebPartElement webpart, object context)
            {
            }

            public void Visit(BRIRERELEventReceiverDefinitionElement eventReceiverDefinition, object context)
            {
            }

            public void Visit(BRIRERELDocumentTemplateElement template, object context)
            {
            }

            public void Visit(BRIRERELStringElement str, object context)
            {
            }

            /// <summary>
            /// Writes the manifest copy as Manifest.xml; runs from OnDispose, so it also runs after
            /// a failed run as long as the manifest element was visited.
            /// </summary>
            internal override void CloseStream()
            {
                if (this.manifest != null)
                {
                    // Frozen before writing, after the last element has been added.
                    this.manifest.Freeze();

                    var fileName = Path.Combine(FileLocation, "Manifest.xml");

                    this.log.Debug("Writing file '{0}'", fileName);

                    // UTF-8 with an XML declaration and indentation; CloseOutput makes disposing
                    // the writer close the buffered and file streams too.
                    var settings = new XmlWriterSettings
                    {
                        Encoding = Encoding.UTF8,
                        OmitXmlDeclaration = false,
                        Indent = true,
                        CloseOutput = true
                    };

                    // FileMode.Create overwrites any Manifest.xml already in the folder; the file
                    // stream is wrapped in a 10 KB buffer.
                    using (XmlWriter writer =
                        XmlWriter.Create(
                            new BufferedStream(
                                new FileStream(
                                    fileName,
                                    FileMode.Create,
                                    FileAccess.ReadWrite),
                                10 * 1024),
                            settings))
                    {
                        // The manifest serializes itself; disposing the writer at the end of the
                        // using block flushes and closes the file.
                        manifest.WriteXml(writer);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Defines a context for export processing.
        /// </summary>
        protected sealed class ExportContext : BRIRERELContext
        {
            /// <summary>
            /// The site model.
            /// </summary>
            private readonly BRIRERELSiteElement site;

            /// <summary>
            /// The web model.
            /// </summary>
            private readonly BRIRERELWebElement web;

            /// <summary>
            /// The list model.
            /// </summary>
            private readonly BRIRERELListElement list;

            /// <summary>
            /// The list item iterator.
            /// </summary>
            private SPListItemIterator iter;

            /// <summary>
            /// Site-level context: the web and list models stay null, while the SharePoint site,
            /// web and user go to the base context.
            /// </summary>
            internal ExportContext(SPSite site, SPWeb web, SPUser user, BRIRERELSiteElement siteElement)
                : base(null, null, site, web, null, null, user)
            {
                // Checked after the base constructor has already received the values; a null site
                // or web still fails here.
                if (site == null)
                {
                    throw new ArgumentNullException("site");
                }

                if (web == null)
                {
                    throw new ArgumentNullException("web");
                }

                // The site model is not checked for null here; the web export that uses this
                // context throws ArgumentException when it is missing.
                this.site = siteElement;
                this.web = null;
                this.list = null;
            }

            /// <summary>
            /// Web-level context: the site model is taken from the web model's ParentSite, so the
            /// web model must already be attached to a site.
            /// </summary>
            internal ExportContext(SPSite site, SPWeb web, SPUser user, BRIRERELWebElement webElement)
                : base(null, null, site, web, null, null, user)
            {
                if (site == null)
                {
                    throw new ArgumentNullException("site");
                }

                if (web == null)
                {
                    throw new ArgumentNullException("web");
                }

                this.site = webElement.ParentSite;
                this.web = webElement;
                this.list = null;
            }

            /// <summary>
            /// List-level context, the only one that passes a SharePoint list to the base; the site
            /// and web models are reached through the list model's parents.
            /// </summary>
            internal ExportContext(SPSite site, SPWeb web, SPList list, SPUser user, BRIRERELListElement listElement)
                : base(null, null, site, web, list, null, user)
            {
                if (site == null)
                {
                    throw new ArgumentNullException("site");
                }

                if (web == null)
                {
                    throw new ArgumentNullException("web");
                }

                this.site = listElement.ParentWeb.ParentSite;
                this.web = listElement.ParentWeb;
                this.list = listElement;
            }

            internal BRIRERELSiteElement SiteElement
            {
                get { return this.site; }
            }

            internal BRIRERELWebElement WebElement
            {
                get { return this.web; }
            }

            internal BRIRERELListElement ListElement
            {
                get { return this.list; }
            }

            /// <summary>
            /// Created lazily over the base context's List and reused for the lifetime of this
            /// context object; only list-level contexts pass a list, and every list export builds a
            /// fresh context, so each iterator serves one list.
            /// </summary>
            internal SPListItemIterator ListItemIterator
            {
                get
                {
                    if (this.iter == null)
                    {
                        this.iter = new SPListItemIterator(this.List);
                    }

                    return this.iter;
                }
            }
        }

        /// <summary>
        /// processing engine.
        /// </summary>
        private abstract class Processor : BRIRERELDeployment.DeploymentProcessor
        {
            /// <summary>
            /// The settings
            /// </summary>
            private readonly BRIRERELExportSettings settings;

            /// <summary>
            /// The included elements
            /// </summary>
            private BRIRERELDeploymentElements includeElements;

            /// <summary>
            /// Base of the export engine; it holds the settings and the element flags currently in
            /// force and raises the list events the export object relays.
            /// </summary>
            protected Processor(BRIRERELExportSettings settings)
            {
                if (settings == null)
                {
                    throw new ArgumentNullException("settings");
                }

                this.settings = settings;
                // Only the starting value; Process replaces it for each export object, and
                // dependency exports run under whatever flags are current.
                this.includeElements = settings.IncludeElements;
            }

            /// <summary>
            /// Occurs before exporting list.
            /// </summary>
            public event EventHandler<BRIRERELExportEventArgs> BeforeList;

            /// <summary>
            /// Occurs after exporting list.
            /// </summary>
            public event EventHandler<BRIRERELExportEventArgs> AfterList;

            /// <summary>
            /// Raises the <see cref="E:BeforeList"/> event.
            /// </summary>
            /// <param name="context">The export context.</param>
            /// <param name="list">The list.</param>
            protected void OnBeforeList(ExportContext context, SPList list)
            {
                // The arguments carry the context's SharePoint site and web together with the list
                // about to be exported.
                if (this.BeforeList != null)
                {
                    var eventArgs = new BRIRERELExportEventArgs(context.Site, context.Web, list);
                    this.BeforeList(this, eventArgs);
                }
            }

            /// <summary>
            /// Raises the <see cref="E:AfterList"/> event.
            /// </summary>
            /// <param name="context">The export context.</param>
            /// <param name="list">The list.</param>
            protected void OnAfterList(ExportContext context, SPList list)
            {
                if (this.AfterList != null)
                {
                    // Raised after a list and all its content have been handled, with arguments
                    // built like those of BeforeList.
                    this.AfterList(this, new BRIRERELExportEventArgs(context.Site, context.Web, list));
                }
            }

            internal BRIRERELExportSettings Settings
            {
                get { return this.settings; }
            }

            protected BRIRERELDeploymentElements IncludedElements
            {
                // Set per export object by Process; every IncludesElement check reads it.
                get { return this.includeElements; }
                set { this.includeElements = value; }
            }

            protected bool IncludesElement(BRIRERELDeploymentElements element)
            {
                // True when any bit overlaps: with Lists|Webs included, asking for Webs is true,
                // and asking for Webs|Files is also true because Webs matches.
                return (IncludedElements & element) > 0;
            }

            /// <summary>
            /// Determines whether the specified instance is included.
            /// </summary>
            /// <param name="type">The type of the element.</param>
            /// <param name="url">The url of the element.</param>
            /// <returns>
            /// <c>false</c> if the specified url is excluded; otherwise, <c>true</c>.
            /// </returns>
            protected bool IsIncluded(BRIRERELObjectType type, string url)
            {
                // With no exclusion list every object is included. Matching needs the same type
                // and a case-insensitive url suffix: an excluded List "Documents" removes
                // "/sites/a/Shared Documents" as well as "/sites/a/Documents".
                if (this.settings.ExcludeObjects != null)
                {
                    foreach (BRIRERELExportObject o in this.settings.ExcludeObjects)
                    {
                        if (o.Type == type && url.EndsWith(o.Url, StringComparison.OrdinalIgnoreCase))
                        {
                            return false;
                        }
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Represents the class for exporting SharePoint items.
        /// </summary>
        private class ExportProcessor : Processor
        {
            /// <summary>
            /// Template id of the publishing pages library.
            /// </summary>
            private const int PublishingPagesListTemplate = 850;

            /// <summary>
            /// Code passed to BRIRERELExportException when a permission check finds missing rights.
            /// </summary>
            private const int AccessDeniedErrorCode = 215;

            /// <summary>
            /// Code passed to BRIRERELExportException when SharePoint throws while the file or item
            /// permissions are being read.
            /// </summary>
            private const int AccessFailedErrorCode = 100;

            /// <summary>
            /// Content type used with IsChildOf to recognise publishing pages in a pages library.
            /// </summary>
            private static readonly SPContentTypeId PageContentTypeId = new SPContentTypeId("0x010100C568DB52D9D0A14D9B2FDCC96666E9F2007948130EC3DB064584E219954237AF39");

            /// <summary>
            /// The logging.
            /// </summary>
            private readonly ILog log = LogManager.GetLogger();

            /// <summary>
            /// Per-site cache of user lookups; a null result is cached too, so a missing id is
            /// queried only once. ClearCaches empties it for each site.
            /// </summary>
            private readonly IDictionary<int, SPUser> userMap = new Dictionary<int, SPUser>();

            /// <summary>
            /// Per-site group lookup cache, cached and cleared in the same way as userMap.
            /// </summary>
            private readonly IDictionary<int, SPGroup> groupMap = new Dictionary<int, SPGroup>();

            /// <summary>
            /// Cache of lookup-field counts per list id, filled on first request; ClearCaches does
            /// not touch it.
            /// </summary>
            private readonly IDictionary<Guid, uint> lookupCounts = new Dictionary<Guid, uint>();

            /// <summary>
            /// The map of elements exported.
            /// </summary>
            private Hashtable exportMap;

            /// <summary>
            /// The map of user objects.
            /// </summary>
            private Dictionary<string, SPUser> userObjectMap;

            /// <summary>
            /// Keys handed out by both CreateFileName overloads, used to spot name clashes when
            /// KeepFilenames is on.
            /// </summary>
            private readonly HashSet<string> fileNames = new HashSet<string>();

            /// <summary>
            /// Server-relative prefix cut from file paths to build kept file names and used as the
            /// upper bound of the missing-folder walk; each site, web, list, folder, file and item
            /// export sets it.
            /// </summary>
            private string urlRoot = "";

            /// <summary>
            /// The manifest
            /// </summary>
            private BRIRERELDeploymentManifest manifest;

            /// <summary>
            /// The visitor used to update the statistics after processing an object.
            /// </summary>
            private StatisticsVisitor updateStatisticsVisitor;

            /// <summary>
            /// Counter to use as part of the generated content file name.
            /// </summary>
            private int contentCounter;

            /// <summary>
            /// Number of bytes exported.
            /// </summary>
            private long totalBytes;

            /// <summary>
            /// Initializes a new instance of the <see cref="ExportProcessor"/> class with the specified package.
            /// </summary>
            /// <param name="settings">The export settings.</param>
            internal ExportProcessor(BRIRERELExportSettings settings)
                : base(settings)
            {
            }

            /// <summary>
            /// Outcome of a version visibility check: Export writes the version,
            /// DroppedDueToMinorLevelVersion skips a minor version under AllMajor or
            /// PublishedVersion, and ExportAsLatest means the draft is hidden from the context user
            /// so older versions are tried instead.
            /// </summary>
            private enum ExportItemState
            {
                Export = 0,
                DroppedDueToMinorLevelVersion = 1,
                ExportAsLatest = 2
            }

            #region Processing Routines

            /// <summary>
            /// Executes the export operation for the http context.
            /// </summary>
            /// <param name="context">The http context.</param>
            /// <returns>
            /// <c>true</c> if succesful; otherwise <c>false</c>.
            /// </returns>
            internal override bool Process(object context)
            {
                // Orders a whole run: reset state, signal start, send the manifest, export the
                // requested objects, fill in groups then users, send the statistics, and signal
                // completion unless cancelled.
                try
                {
                    // Counters and the export map are reset for every call; file names already
                    // handed out and the lookup-count cache are not.
                    this.ClearCaches();
                    this.contentCounter = 0;
                    this.totalBytes = 0;

                    // Maps element ids to kept elements, or to an empty string for elements only
                    // marked as exported; the single-object exports use it to decide whether a
                    // site, web or list still has to be added as a dependency.
                    this.exportMap = new Hashtable();
                    this.userObjectMap = new Dictionary<string, SPUser>();

                    this.manifest = new BRIRERELDeploymentManifest();
                    this.manifest.Generator = this.Settings.Generator;
                    // The statistics visitor writes into this run's manifest, so counts start from
                    // the manifest's initial statistics.
                    this.updateStatisticsVisitor = new StatisticsVisitor(this.manifest);

                    this.SignalStart();

                    // Sent first and kept, so the handler creates its manifest copy before any
                    // other element arrives.
                    ExportElementReady(this.manifest, true);
                    Process();
                    // Groups come before users because filling a group adds its owner and members
                    // as user placeholders, which the user pass then completes.
                    ExportGroup(this.manifest);
                    ExportUser(this.manifest);

                    // Statistics go last so the handler sees the final counts; not kept in the
                    // export map.
                    ExportElementReady(this.manifest.Statistics, false);

                    // A cancelled run does not signal completion but still sends the statistics
                    // above.
                    if (!this.CancelRequested)
                    {
                        this.SignalCompleted();
                    }
                }
                finally
                {
                    // Cleared even when processing throws; the export map stays until Dispose.
                    this.manifest = null;
                }

                // False only when cancellation was requested.
                return !this.CancelRequested;
            }

            /// <summary>
            /// Only the export map is released; the user, group and lookup caches stay with the
            /// processor object.
            /// </summary>
            public override void Dispose()
            {
                if (this.exportMap != null)
                {
                    this.exportMap.Clear();
                    this.exportMap = null;
                }
            }

            /// <summary>
            /// Process the export items in the main context.
            /// </summary>
            protected void Process()
            {
                // Objects are exported in the order given in the settings; a cancel request stops
                // the loop before the next object.
                foreach (BRIRERELExportObject item in this.Settings.ExportObjects)
                {
                    if (this.CancelRequested) break;

                    // An object's own element flags replace the global ones; None means fall back
                    // to Settings.IncludeElements.
                    if (item.IncludeElements != BRIRERELDeploymentElements.None)
                    {
                        this.IncludedElements = item.IncludeElements;
                    }
                    else
                    {
                        this.IncludedElements = Settings.IncludeElements;
                    }

                    // Object types outside these six are skipped without any message.
                    switch (item.Type)
                    {
                        case BRIRERELObjectType.Site:
                            this.ExportSite(item);
                            break;
                        case BRIRERELObjectType.Web:
                            this.ExportWeb(item);
                            break;
                        case BRIRERELObjectType.List:
                            this.ExportList(item);
                            break;
                        case BRIRERELObjectType.Folder:
                            this.ExportFolder(item);
                            break;
                        case BRIRERELObjectType.File:
                            this.ExportFile(item);
                            break;
                        case BRIRERELObjectType.ListItem:
                            this.ExportListItem(item);
                            break;
                    }
                }
            }

            private void ExportSite(BRIRERELExportObject item)
            {
                // A site id takes precedence over the url; with neither set nothing is exported
                // and nothing is reported.
                if (item.Id != Guid.Empty)
                {
                    this.log.Debug("Exporting site object '{0}'", item.Id);

                    this.ExportSite(item.Id);
                }
                else if (!string.IsNullOrEmpty(item.Url))
                {
                    this.log.Debug("Exporting site object '{0}'", item.Url);

                    this.ExportSite(item.Url);
                }
            }

            /// <summary>
            /// Exports the site model.
            /// </summary>
            /// <param name="siteId">ID of the site collection to export.</param>
            private void ExportSite(Guid siteId)
            {
                // OpenSite reopens the site as the system account when it can; the using block
                // disposes whichever site object it returns.
                using (var site = this.OpenSite(siteId))
                {
                    this.ExportSite(site);
                }
            }

            /// <summary>
            /// Exports the site model.
            /// </summary>
            /// <param name="url">Url of the site collection to export.</param>
            private void ExportSite(string url)
            {
                // ResolveUrl accepts only urls starting with a slash and prefixes the web
                // application url.
                var fullUrl = ResolveUrl(url);
                using (SPSite site = this.OpenSite(fullUrl.ToString()))
                {
                    this.ExportSite(site);
                }
            }

            /// <summary>
            /// Exports the site model.
            /// </summary>
            /// <param name="site">The site collection.</param>
            private void ExportSite(SPSite site)
            {
                this.log.Info("Exporting site '{0}'", site.Url);
                // The root element is signalled before the site model, so the handler records what
                // was requested first.
                this.ExportElementReady(site.ID, BRIRERELObjectType.Site, site.ServerRelativeUrl);

                var siteElement = new BRIRERELSiteElement(site);

                // Kept file names for content in this site are built relative to its
                // server-relative url until a web or list export changes it.
                this.urlRoot = site.ServerRelativeUrl;
                this.log.Debug("Export root folder: {0}", this.urlRoot);

                this.ExportSite(site, siteElement);
            }

            /// <summary>
            /// Exports the site collection to a <see cref="BRIRERELSiteElement"/> instance.
            /// </summary>
            /// <param name="site">The site collection to export.</param>
            /// <param name="siteElement">The <see cref="BRIRERELSiteElement"/> to populate.</param>
            private void ExportSite(SPSite site, BRIRERELSiteElement siteElement)
            {
                // Checked before anything is added, so a cancelled run adds no site.
                if (this.CancelRequested) return;

                // User and group ids belong to one site collection, so cached lookups from an
                // earlier site are dropped.
                this.ClearCaches();

                var siteWeb = site.RootWeb;

                // The site is added to the manifest before its features, users, groups and audit
                // settings are gathered onto it.
                this.manifest.Sites.Add(siteElement);

                this.ExportSiteFeatures(site, siteElement);
                ExportSiteUsers(siteWeb, siteElement);
                ExportSiteGroups(siteWeb, siteElement);
                this.ExportSiteAuditSettings(site, siteElement);

                // Kept in the export map, so later single-object exports in this site reuse this
                // element instead of adding a dependency.
                this.ExportElementReady(siteElement, true);

                // The Webs flag covers the root web and every web below it; without it only
                // site-level data is exported.
                if (this.IncludesElement(BRIRERELDeploymentElements.Webs))
                {
                    // Null when no context user is configured or the login cannot be resolved in
                    // this web.
                    SPUser contextUser = this.GetContextUser(siteWeb);
                    var context = new ExportContext(site, siteWeb, contextUser, siteElement);

                    this.ExportWeb(context, siteWeb);
                }

                // Reached only after the whole web tree of the site has been processed.
                this.SignalSiteProgress();
            }

            /// <summary>
            /// Adds a bare site marked as a dependency when a web, list, folder, file or item is
            /// exported from a site not exported itself; no features, users, groups or webs are
            /// collected for it.
            /// </summary>
            private BRIRERELSiteElement ExportSiteDependency(SPSite site)
            {
                this.log.Debug("Exporting site dependency '{0}'", site.Url);

                var siteElement = new BRIRERELSiteElement(site)
                {
                    IsDependency = true
                };

                this.manifest.Sites.Add(siteElement);
                // Kept in the export map, so further objects from the same site reuse it.
                ExportElementReady(siteElement, true);
                SignalSiteProgress();

                return siteElement;
            }

            private void ExportSiteFeatures(SPSite site, BRIRERELSiteElement siteElement)
            {
                // Only feature definition ids are recorded, not feature properties.
                if (!this.IncludesElement(BRIRERELDeploymentElements.SiteFeatures)) return;

                this.log.Debug("Exporting site features");

                foreach (SPFeature feature in site.Features)
                {
                    siteElement.Features.Add(new BRIRERELFeatureElement(feature.DefinitionId));
                }
            }

            private void ExportSiteUsers(SPWeb web, BRIRERELSiteElement siteElement)
            {
                if (!this.IncludesElement(BRIRERELDeploymentElements.SiteUsers)) return;

                this.log.Debug("Exporting site users");

                foreach (SPUser user in web.SiteUsers)
                {
                    // Ids already present are skipped, so re-running this for the same site
                    // element adds no duplicates.
                    if (!siteElement.Users.Contains(user.ID))
                    {
                        siteElement.Users.Add(new BRIRERELUserElement(user));
                    }
                }
            }

            /// <summary>
            /// Only member ids are recorded; the member users are not added to the site's user list
            /// here.
            /// </summary>
            private void ExportSiteGroups(SPWeb web, BRIRERELSiteElement siteElement)
            {
                if (!this.IncludesElement(BRIRERELDeploymentElements.SiteGroups)) return;

                this.log.Debug("Exporting site groups");

                foreach (SPGroup group in web.SiteGroups)
                {
                    if (!siteElement.Groups.Contains(group.ID))
                    {
                        var pg = new BRIRERELGroupElement(group);
                        foreach (SPUser user in group.Users)
                        {
                            pg.Members.Add(new BRIRERELMemberElement(user.ID));
                        }
                        siteElement.Groups.Add(pg);
                    }
                }
            }

            private void ExportSiteAuditSettings(SPSite site, BRIRERELSiteElement siteElement)
            {
                // The audit flags are stored as an int along with the trimming settings; nothing
                // else from site settings is read here.
                if (!this.IncludesElement(BRIRERELDeploymentElements.SiteSettings)) return;

                this.log.Debug("Exporting site audit settings");

                siteElement.AuditSettings.Flags = (int)site.Audit.AuditFlags;
                siteElement.AuditSettings.TrimAuditLog = site.TrimAuditLog;
                siteElement.AuditSettings.TrimmingRetention = site.AuditLogTrimmingRetention;
                siteElement.AuditSettings.TrimmingCallout = site.AuditLogTrimmingCallout;
            }

            private void ExportWeb(BRIRERELExportObject item)
            {
                // Webs are found by url only; an id on the export object is ignored.
                if (!string.IsNullOrEmpty(item.Url))
                {
                    this.log.Debug("Exporting web object '{0}'", item.Url);

                    this.ExportWeb(item.Url);
                }
            }

            /// <summary>
            /// Exports the web.
            /// </summary>
            /// <param name="url">Url of the web to export.</param>
            private void ExportWeb(string url)
            {
                var fullUrl = ResolveUrl(url);
                // SPSite.OpenWeb without arguments opens the web the site url points at, so the
                // resolved url selects the web.
                using (SPSite site = this.OpenSite(fullUrl.ToString()))
                using (SPWeb web = site.OpenWeb())
                {
                    // The requested web is recorded as a root element before its site is resolved.
                    this.ExportElementReady(web.ID, BRIRERELObjectType.Web, web.ServerRelativeUrl);

                    // Reuses the site element if its site was already exported in this run,
                    // otherwise adds the site as a dependency.
                    var siteElement = (BRIRERELSiteElement)this.exportMap[site.ID] ?? ExportSiteDependency(site);

                    SPUser contextUser = this.GetContextUser(web);
                    // A site-level context is passed because the web export below creates the
                    // web-level one itself.
                    var context = new ExportContext(site, web, contextUser, siteElement);
                    this.ExportWeb(context, web);
                }
            }

            private void ExportWeb(ExportContext context, SPWeb web)
            {
                // Creates the web model and sets the root folder before the full export of the
                // web.
                this.log.Debug("Exporting web [{0}", web.Url);

                var webElement = new BRIRERELWebElement(web);

                // Child webs are exported only after the parent's folders, files and lists, so
                // each web's own content sees its own url here.
                this.urlRoot = web.ServerRelativeUrl;
                this.log.Debug("Export root folder: {0}", this.urlRoot);

                ExportWeb(context, web, webElement);
            }

            /// <summary>
            /// Adds a web with its description, master page urls and anonymous state cleared and
            /// marks it as a dependency; kept in the export map so later objects in the same web
            /// reuse it.
            /// </summary>
            private BRIRERELWebElement ExportWebDependency(ExportContext context, SPWeb web)
            {
                this.log.Debug("Exporting web dependency '{0}'", web.Url);

                var webElement = new BRIRERELWebElement(web)
                {
                    Description = null,
                    IsDependency = true,
                    MasterUrl = null,
                    CustomMasterUrl = null,
                    AnonymousState = null
                };
                context.SiteElement.Webs.Add(webElement);

                this.ExportElementReady(webElement, true);

                return webElement;
            }

            private void ExportWeb(ExportContext context, SPWeb web, BRIRERELWebElement element)
            {
                // A web can only be attached to a site model; every web-level context derives one
                // from its parent site.
                if (context.SiteElement == null)
                {
                    throw new ArgumentException();
                }

                // Checked before the web is added, so a cancelled export leaves no half-filled web
                // and signals no web progress.
                if (this.CancelRequested)
                {
                    return;
                }

                // Holds the child web being exported, so the finally block can dispose it if the
                // recursive export throws.
                SPWeb checkedWeb = null;
                try
                {
                    // Attached to the site model before anything else so that the context built
                    // next can reach its parent site.
                    context.SiteElement.Webs.Add(element);

                    // From here on the context is web-level; lists, folders and child webs use it.
                    context = new ExportContext(context.Site, web, context.User, element);

                    // All web settings are gathered before ExportElementReady, so the element is
                    // complete when it is signalled.
                    this.ExportWebMasterPage(context, web, element);
                    element.RegionalSettings = new BRIRERELRegionalSettingsElement(web.RegionalSettings);

                    this.ExportWebFeatures(web, element);
                    this.ExportWebRoleDefinitions(web, element);
                    this.ExportWebRoleAssignments(web, element);
                    this.ExportWebProperties(web, element);
                    this.ExportWebNavigation(web, element);
                    this.ExportSiteColumns(context, web, element);
                    this.ExportSiteContentTypes(web, element);

                    // Kept in the export map so single-object exports later in the run find the
                    // web.
                    this.ExportElementReady(element, true);

                    // Export objects in the web

                    // Export folders
                    if (this.IncludesElement(BRIRERELDeploymentElements.Folders))
                    {
                        // Folders outside any list; list folders are handled by each list's
                        // export.
                        ExportFolders(context, web);
                    }

                    if (this.IncludesElement(BRIRERELDeploymentElements.Files))
                    {
                        // Files stored directly in the web's folders, outside lists.
                        this.ExportFiles(context, web);
                    }

                    if (this.IncludesElement(BRIRERELDeploymentElements.Lists))
                    {
                        // Lists that other lists in this web look up come first; see
                        // SortListDependencies.
                        foreach (SPList list in this.SortListDependencies(web))
                        {
                            this.ExportList(context, list);
                        }
                    }

                    if (this.IncludesElement(BRIRERELDeploymentElements.Webs))
                    {
                        // Each child web is disposed right after its export; checkedWeb is cleared
                        // afterwards so the finally block does not dispose it twice.
                        foreach (SPWeb child in web.Webs)
                        {
                            checkedWeb = child;
                            this.ExportWeb(context, child);
                            child.Dispose();
                            checkedWeb = null;
                        }
                    }
                }
                finally
                {
                    if (checkedWeb != null)
                    {
                        checkedWeb.Dispose();
                    }
                }

                // Reached only when the web was exported without a cancel at the start and without
                // an exception.
                SignalWebProgress();
            }

            private void ExportWebMasterPage(ExportContext context, SPWeb web, BRIRERELWebElement element)
            {
                // Only the theme name is recorded; with no theme url nothing is set.
                string themeUrl = ThmxTheme.GetThemeUrlForWeb(web);
                if (!string.IsNullOrEmpty(themeUrl))
                {
                    using (ThmxTheme theme = ThmxTheme.Open(context.Site, themeUrl))
                    {
                        element.Theme = theme.Name;
                    }
                }
            }

            private void ExportWebFeatures(SPWeb web, BRIRERELWebElement element)
            {
                // Feature definition ids only, as for site features.
                if (!this.IncludesElement(BRIRERELDeploymentElements.WebFeatures)) return;

                foreach (SPFeature feature in web.Features)
                {
                    element.Features.Add(new BRIRERELFeatureElement(feature.DefinitionId));
                }
            }

            private void ExportWebRoleDefinitions(SPWeb web, BRIRERELWebElement element)
            {
                if (!this.IncludesElement(BRIRERELDeploymentElements.WebRoleDefinitions)) return;

                // Webs inheriting their role definitions export none; hidden definitions are
                // skipped too.
                if (!web.HasUniqueRoleDefinitions)
                {
                    return;
                }

                foreach (SPRoleDefinition info in web.RoleDefinitions)
                {
                    if (!info.Hidden)
                    {
                        element.RoleDefinitions.Add(new BRIRERELRoleDefinitionElement(info));
                    }
                }
            }

            private void ExportWebRoleAssignments(SPWeb web, BRIRERELWebElement element)
            {
                if (!this.IncludesElement(BRIRERELDeploymentElements.WebRoleAssignments)) return;

                // Webs inheriting permissions export no role assignments.
                if (!web.HasUniqueRoleAssignments)
                {
                    return;
                }

                foreach (SPRoleAssignment info in web.RoleAssignments)
                {
                    element.RoleAssignments.Add(new BRIRERELRoleAssignmentElement(info));
                }
            }

            private void ExportWebProperties(SPWeb web, BRIRERELWebElement element)
            {
                if (!this.IncludesElement(BRIRERELDeploymentElements.WebProperties)) return;

                // Every entry passes through Settings.ExcludeProperty with its name and value;
                // entries it rejects are dropped.
                Hashtable sourceProperties = web.AllProperties;

                foreach (string name in sourceProperties.Keys)
                {
                    object value = sourceProperties[name];

                    if (this.Settings.ExcludeProperty(name, value)) continue;
                    element.Properties.Add(new BRIRERELPropertyElement(name, value));
                }
            }

            private void ExportWebNavigation(SPWeb web, BRIRERELWebElement element)
            {
                if (!this.IncludesElement(BRIRERELDeploymentElements.WebNavigation)) return;

                SPNavigation navigation = web.Navigation;
                var navEl = new BRIRERELNavigationElement(navigation);

                // Top navigation nodes are exported only when the web does not use shared
                // navigation; Quick Launch nodes are exported in either case when present.
                if (!navigation.UseShared)
                {
                    SPNavigationNodeCollection topNavBar = navigation.TopNavigationBar;
                    if (topNavBar.Count > 0)
                    {
                        this.log.Debug("Exporting Top Navigation nodes");
                        this.ExportNavigationNodes(topNavBar, navEl.TopNavigationNodes);
                    }
                }

                {
                    SPNavigationNodeCollection quickLaunch = navigation.QuickLaunch;
                    if (quickLaunch.Count > 0)
                    {
                        this.log.Debug("Exporting Quick Launch nodes");
                        this.ExportNavigationNodes(quickLaunch, navEl.QuickLaunchNodes);
                    }
                }

                // Assigned even when both node collections are empty.
                element.Navigation = navEl;
            }

            private void ExportNavigationNodes(
                SPNavigationNodeCollection source,
                BRIRERELNavigationNodeElementCollection target)
            {
                // Depth-first: each node is added to the target before its children are copied
                // into the node's ChildNodes.
                foreach (SPNavigationNode node in source)
                {
                    var pn = new BRIRERELNavigationNodeElement(node);
                    target.Add(pn);
                    this.ExportNavigationNodes(node.Children, pn.ChildNodes);
                }
            }

            private void ExportSiteColumns(ExportContext context, SPWeb web, BRIRERELWebElement element)
            {
                if (!this.IncludesElement(BRIRERELDeploymentElements.SiteColumns)) return;

                // Uses the same field export as lists, so excluded and unsupported fields are
                // skipped the same way.
                this.ExportFields(context, web.Fields, element.Fields);
            }

            private void ExportSiteContentTypes(SPWeb web, BRIRERELWebElement element)
            {
                if (!this.IncludesElement(BRIRERELDeploymentElements.SiteContentTypes)) return;

                foreach (SPContentType info in web.ContentTypes)
                {
                    // Hidden content types and the one whose id string is exactly 0x are skipped;
                    // field links are copied as field references.
                    if (!info.Hidden)
                    {
                        if (info.Id.ToString() != "0x")
                        {
                            var ct = new BRIRERELContentTypeElement(info);
                            foreach (SPFieldLink fieldLink in info.FieldLinks)
                            {
                                ct.FieldRefs.Add(new BRIRERELFieldRefElement(fieldLink));
                            }
                            element.ContentTypes.Add(ct);
                        }
                    }
                }
            }

            private void ExportList(BRIRERELExportObject item)
            {
                // The url is resolved before the id is checked, so the export object needs a url
                // starting with a slash even when a list id is given.
                var fullUrl = ResolveUrl(item.Url);
                this.log.Debug("Exporting list object '{0}'", fullUrl);

                try
                {
                    using (var site = this.OpenSite(fullUrl.ToString()))
                    using (SPWeb web = site.OpenWeb())
                    {
                        // With no context user configured the check passes without asking
                        // SharePoint.
                        CheckWebAccess(web, this.Settings.ContextUser);

                        SPList list;
                        // A list id takes precedence and is looked up in the opened web; otherwise
                        // the list is found by the url path.
                        if (item.Id != Guid.Empty)
                        {
                            list = web.Lists[item.Id];
                        }
                        else if (!string.IsNullOrEmpty(item.Url))
                        {
                            list = web.GetList(fullUrl.Path);
                        }
                        else
                        {
                            throw new BRIRERELExportException("TODO");
                        }

                        SPUser contextUser = this.GetContextUser(web);
                        // Skipped when no context user is configured or it could not be resolved.
                        if (contextUser != null)
                        {
                            CheckListAccess(list, contextUser);
                        }

                        // The list is recorded as a root element by its root folder url.
                        this.ExportElementReady(list.ID, BRIRERELObjectType.List, list.RootFolder.ServerRelativeUrl);

                        // Kept file names inside this list are relative to its root folder.
                        this.urlRoot = list.RootFolder.ServerRelativeUrl;
                        this.log.Debug("Export root folder: {0}", this.urlRoot);

                        // The site and web come from earlier exports in this run if present,
                        // otherwise they are added as dependencies.
                        var siteElement = (BRIRERELSiteElement)this.exportMap[site.ID] ?? ExportSiteDependency(site);
                        var webElement = (BRIRERELWebElement)this.exportMap[web.ID];
                        if (webElement == null)
                        {
                            var context = new ExportContext(site, web, contextUser, siteElement);
                            webElement = ExportWebDependency(context, web);
                        }

                        // Web-level context for the list export, which creates the list-level one
                        // itself.
                        var exportContext = new ExportContext(site, web, contextUser, webElement);
                        this.ExportList(exportContext, list);
                    }
                }
                catch (IOException ex)
                {
                    // IO and SharePoint failures are wrapped with the original message; anything
                    // else passes through unchanged.
                    throw new BRIRERELExportException(ex.Message, ex);
                }
                catch (SPException ex)
                {
                    throw new BRIRERELExportException(ex.Message, ex);
                }
            }

            private void ExportList(ExportContext context, SPList list)
            {
                // A list matching an exclusion entry is skipped completely: no events, no model,
                // no content.
                if (!this.IsIncluded(BRIRERELObjectType.List, list.RootFolder.ServerRelativeUrl))
                {
                    return;
                }

                this.log.Debug("Exporting list '{0}'", list.RootFolder.ServerRelativeUrl);

                var listElement = new BRIRERELListElement(list);
                this.ExportList(context, list, listElement);
            }

            /// <summary>
            /// Adds a list with fields, and optionally content types, views and event receivers,
            /// but no role assignments, properties, folders, files or items, and marks it as a
            /// dependency; used when a folder, file or item is exported without its list.
            /// </summary>
            private BRIRERELListElement ExportListDependency(ExportContext context, SPList list)
            {
                this.log.Debug("Exporting list dependency '{0}'", list.RootFolder.ServerRelativeUrl);

                // Dependency lists raise the same before and after events as fully exported lists.
                this.OnBeforeList(context, list);

                var listElement = new BRIRERELListElement(list)
                {
                    IsDependency = true
                };

                // Needs a web-level context; the model is attached to the context's web model.
                context.WebElement.Lists.Add(listElement);
                context = new ExportContext(context.Site, context.Web, list, context.User, listElement);

                // Fields are always exported, since item values are read through the list model's
                // field collection.
                this.ExportFields(context, list.Fields, listElement.Fields);
                if (this.IncludesElement(BRIRERELDeploymentElements.ListContentTypes))
                {
                    this.ExportListContentTypes(list, listElement);
                }

                if (this.IncludesElement(BRIRERELDeploymentElements.ListViews))
                {
                    this.ExportListViews(list.Views, listElement.Views);
                }

                if (this.IncludesElement(BRIRERELDeploymentElements.EventReceivers)
                    && list.EventReceivers != null)
                {
                    this.ExportEventReceiverDefinitions(list.EventReceivers, listElement.EventReceivers);
                }

                // Kept in the export map so later objects in the same list reuse it.
                this.ExportElementReady(listElement, true);
                this.OnAfterList(context, list);

                this.SignalListProgress();

                return listElement;
            }

            /// <summary>
            /// Exports a list in full: events, role assignments, fields, content types, views,
            /// receivers and root folder properties, then form files, folders and items.
            /// </summary>
            private void ExportList(ExportContext context, SPList list, BRIRERELListElement element)
            {
                if (this.CancelRequested)
                {
                    return;
                }

                // A cancelled export returns before this, so BeforeList and AfterList are raised
                // in pairs.
                this.OnBeforeList(context, list);

                context.WebElement.Lists.Add(element);
                // List-level context: from here on List, ListElement and the list item iterator
                // are available.
                context = new ExportContext(context.Site, context.Web, list, context.User, element);

                if (this.IncludesElement(BRIRERELDeploymentElements.ListRoleAssignments))
                {
                    if (list.HasUniqueRoleAssignments)
                    {
                        this.ExportRoleAssignments(context, list.RoleAssignments, element.RoleAssignments);
                    }
                }

                // Always exported; item values are read only for fields present in this
                // collection, so an excluded field also yields no item values.
                this.ExportFields(context, list.Fields, element.Fields);

                if (this.IncludesElement(BRIRERELDeploymentElements.ListContentTypes))
                {
                    this.ExportListContentTypes(list, element);
                }

                if (this.IncludesElement(BRIRERELDeploymentElements.ListViews))
                {
                    this.ExportListViews(list.Views, element.Views);
                }

                // Export Event Receivers
                if (this.IncludesElement(BRIRERELDeploymentElements.EventReceivers)
                    && list.EventReceivers != null)
                {
                    this.ExportEventReceiverDefinitions(list.EventReceivers, element.EventReceivers);
                }

                // Root folder properties become list properties, filtered by ExcludeProperty, by
                // the snapshots rule and by dropping empty values.
                this.ExportProperties(list.RootFolder.Properties, element.Properties);

                // The list is signalled before its content, so the handler has registered the list
                // copy when folders, files and items arrive.
                this.ExportElementReady(element, true);
                // Export list files
                if (this.IncludesElement(BRIRERELDeploymentElements.FormFiles))
                {
                    this.ExportFiles(context, list);
                }

                if (this.IncludesElement(BRIRERELDeploymentElements.Folders))
                {
                    this.ExportListFolders(context, list.RootFolder);
                }

                // Library items are also exported when only Files is included, because a library's
                // files are handled together with their items.
                if ((this.IncludesElement(BRIRERELDeploymentElements.ListItems))
                    || (list.BaseType == SPBaseType.DocumentLibrary
                        && this.IncludesElement(BRIRERELDeploymentElements.Files)))
                {
                    this.ExportListItems(context, list.RootFolder);
                }

                // Raised after all content, so AfterExport subscribers see a finished list.
                this.OnAfterList(context, list);

                this.SignalListProgress();
            }

            /// <summary>
            /// Exports the Forms folder inside a document library.
            /// </summary>
            private void ExportFiles(ExportContext context, SPList list)
            {
                // Libraries export their Forms folder if it exists, generic lists their root
                // folder; other list types export no form files.
                if (list.BaseType == SPBaseType.DocumentLibrary)
                {
                    string formsFolderRelativeUrl = AldaTec.Common.Url.Combine(list.RootFolder.ServerRelativeUrl, "Forms");
                    SPFolder folder = context.Web.GetFolder(formsFolderRelativeUrl);
                    if (folder.Exists)
                    {
                        this.log.Debug("Exporting list files from the folder '{0}'", formsFolderRelativeUrl);
                        this.ExportFiles(context, folder);
                    }
                }
                else if (list.BaseType == SPBaseType.GenericList)
                {
                    SPFolder folder = list.RootFolder;

                    this.log.Debug("Exporting list files from the folder '{0}'", folder.ServerRelativeUrl);

                    this.ExportFiles(context, folder);
                }
            }

            private void ExportListViews(SPViewCollection views,
                BRIRERELListViewElementCollection viewElements)
            {
                foreach (SPView view in views)
                {
                    // Read-only and hidden views are skipped.
                    if (!view.ReadOnlyView && !view.Hidden)
                    {
                        var viewModel = new BRIRERELListViewElement(view);
                        viewElements.Add(viewModel);
                    }
                }
            }

            private void ExportListContentTypes(SPList list, BRIRERELListElement element)
            {
                // The flag is checked again here although both callers already check it, so a
                // disabled flag means nothing is exported whichever way this is reached.
                if (!this.IncludesElement(BRIRERELDeploymentElements.ListContentTypes)) return;

                foreach (SPContentType info in list.ContentTypes)
                {
                    // Unlike web content types, hidden list content types are kept; only the one
                    // with id 0x is skipped.
                    if (info.Id.ToString() != "0x")
                    {
                        var ct = new BRIRERELContentTypeElement(info);
                        foreach (SPFieldLink fieldLink in info.FieldLinks)
                        {
                            ct.FieldRefs.Add(new BRIRERELFieldRefElement(fieldLink));
                        }
                        element.ContentTypes.Add(ct);
                    }
                }
            }

            private void ExportEventReceiverDefinitions(SPEventReceiverDefinitionCollection source,
                BRIRERELEventReceiverDefinitionCollection target)
            {
                // Every receiver is copied, with no filtering.
                foreach (SPEventReceiverDefinition info in source)
                {
                    target.Add(new BRIRERELEventReceiverDefinitionElement(info));
                }
            }

            private IEnumerable<SPList> SortListDependencies(SPWeb web)
            {
                // Lists kept for export, in the web's enumeration order.
                var pass1 = new List<SPList>();
                // Ids of lists that other lists in this web look up; an id can appear more than
                // once.
                var deps = new List<Guid>();

                foreach (SPList list in web.Lists)
                {
                    // Do not export external lists, nor catalogs unless requested
                    if (!list.HasExternalDataSource)
                    {
                        // Lists whose root folder url starts with an underscore are exported only
                        // when Catalogs is included; lists with an external data source never are.
                        if (this.IncludesElement(BRIRERELDeploymentElements.Catalogs) || !list.RootFolder.Url.StartsWith("_"))
                        {
                            foreach (SPField field in list.Fields)
                            {
                                // Only lookups added to the list itself and not read-only count as
                                // dependencies.
                                if (!field.FromBaseType && !field.ReadOnlyField
                                   && field.Type == SPFieldType.Lookup)
                                {
                                    var lu = (SPFieldLookup)field;
                                    // Lookups pointing into another web cannot be ordered within
                                    // this one and are ignored.
                                    if (lu.LookupWebId != web.ID) continue;

                                    try
                                    {
                                        // LookupList may hold a non-guid value such as Self, which
                                        // makes the Guid constructor throw FormatException; such
                                        // lookups are ignored.
                                        var luistid = new Guid(lu.LookupList);
                                        // A list that looks up itself does not count as its own
                                        // dependency.
                                        if (luistid != list.ID)
                                        {
                                            deps.Add(luistid);
                                        }
                                    }
                                    catch (FormatException)
                                    {
                                    }
                                }
                            }

                            pass1.Add(list);
                        }
                    }
                }

                // Sort lists by dependencies
                var lists = new List<SPList>();
                // Lookup targets move to the front, non-targets keep their order. For lists A
                // (looking up C), B and C, the deps hold C, the pass gives [A], [A, B], then C is
                // inserted first: [C, A, B]. Targets end up in the reverse of their enumeration
                // order.
                foreach (SPList list in pass1)
                {
                    if (deps.Contains(list.ID))
                    {
                        lists.Insert(0, list);
                    }
                    else
                    {
                        lists.Add(list);
                    }
                }

                return lists;
            }

            private void ExportFolder(BRIRERELExportObject item)
            {
                // As with lists, the url is resolved even when a folder id is given, so a url
                // starting with a slash is required.
                var fullUrl = ResolveUrl(item.Url);
                this.log.Debug("Exporting folder object '{0}'", fullUrl);

                try
                {
                    using (var site = this.OpenSite(fullUrl.ToString()))
                    using (SPWeb web = site.OpenWeb())
                    {
                        SPUser contextUser = this.GetContextUser(web);
                        CheckWebAccess(web, this.Settings.ContextUser);

                        // An explicit RootFolderUrl on the export object wins; otherwise paths are
                        // relative to the web until a list root replaces it further down.
                        this.urlRoot = !string.IsNullOrEmpty(item.RootFolderUrl)
                                    ? item.RootFolderUrl
                                    : web.ServerRelativeUrl;
                        this.log.Debug("Export root folder: {0}", this.urlRoot);

                        SPFolder folder;
                        // A folder id takes precedence over the url path.
                        if (item.Id != Guid.Empty)
                        {
                            folder = web.GetFolder(item.Id);
                        }
                        else if (!string.IsNullOrEmpty(item.Url))
                        {
                            folder = web.GetFolder(fullUrl.Path);
                        }
                        else
                        {
                            throw new BRIRERELExportException("TODO");
                        }

                        // A missing folder stops the export object with an error naming its url.
                        if (!folder.Exists)
                        {
                            throw new BRIRERELExportException(string.Format("The folder '{0}' does not exist", item.Url));
                        }

                        // Throws BRIRERELExportException when the context user lacks ViewListItems
                        // or the extra permissions required by the settings.
                        this.CheckFolderAccess(web, folder);

                        // A folder counts as a list when it equals the root folder url, or, with
                        // no explicit root, when it is its parent list's root folder; for root
                        // /sites/a, folder /sites/a/Docs that is the root folder of list Docs is
                        // treated as the list.
                        bool isList = folder.ServerRelativeUrl.Equals(this.urlRoot, StringComparison.OrdinalIgnoreCase)
                            || (string.IsNullOrEmpty(item.RootFolderUrl)
                                && folder.ParentListId != Guid.Empty
                                && folder.ServerRelativeUrl.Equals(web.Lists[folder.ParentListId].RootFolder.ServerRelativeUrl, StringComparison.OrdinalIgnoreCase));
                        // A list root folder is recorded as a List root element, other folders as
                        // Folder root elements.
                        if (isList)
                        {
                            // Equate SPFolder to SPList objects
                            this.ExportElementReady(folder.UniqueId, BRIRERELObjectType.List, folder.ServerRelativeUrl);
                        }
                        else
                        {
                            this.ExportElementReady(folder.UniqueId, BRIRERELObjectType.Folder, folder.ServerRelativeUrl);
                        }

                        // Site and web come from earlier exports when present, otherwise they are
                        // added as dependencies.
                        var siteElement = (BRIRERELSiteElement)this.exportMap[site.ID];
                        if (siteElement == null)
                        {
                            siteElement = this.ExportSiteDependency(site);
                        }

                        var webElement = (BRIRERELWebElement)this.exportMap[web.ID];
                        if (webElement == null)
                        {
                            var context = new ExportContext(site, web, contextUser, siteElement);
                            webElement = this.ExportWebDependency(context, web);
                        }

                        var exportContext = new ExportContext(site, web, contextUser, webElement);
                        // Folders inside a list need the list model; an unexported list is added
                        // as a dependency and the context becomes list-level.
                        if (folder.ParentListId != Guid.Empty)
                        {
                            SPList list = web.Lists[folder.ParentListId];
                            var listElement = (BRIRERELListElement)this.exportMap[list.ID];
                            if (listElement == null)
                            {
                                listElement = this.ExportListDependency(exportContext, list);
                            }
                            exportContext = new ExportContext(site, web, list, contextUser, listElement);

                            // The root folder Url may need to be updated
                            if (string.IsNullOrEmpty(item.RootFolderUrl))
                            {
                                // With no explicit root, kept file names inside the list are
                                // relative to its root folder.
                                this.urlRoot = list.RootFolder.ServerRelativeUrl;
                            }
                        }

                        // A list root is not signalled as a folder; its subfolders are still
                        // descended.
                        this.ExportFolder(exportContext, folder, isList);

                        if (this.IncludesElement(BRIRERELDeploymentElements.Files))
                        {
                            // Files are exported for folders outside lists and for library
                            // folders; files of other list types come with their items.
                            if (exportContext.List == null || exportContext.List.BaseType == SPBaseType.DocumentLibrary)
                            {
                                this.ExportFiles(exportContext, folder);
                            }
                        }

                        // Items of non-library lists; library items are already covered by the
                        // file export above.
                        if (this.IncludesElement(BRIRERELDeploymentElements.ListItems)
                            && exportContext.List != null
                            && exportContext.List.BaseType != SPBaseType.DocumentLibrary)
                        {
                            this.ExportListItems(exportContext, folder);
                        }
                    }
                }
                catch (FileNotFoundException ex)
                {
                    throw new BRIRERELExportException(ex.Message, ex);
                }
                catch (SPException ex)
                {
                    throw new BRIRERELExportException(ex.Message, ex);
                }
            }

            /// <summary>
            /// Exports the state of a specific folder
            /// </summary>
            /// <param name="context">The context.</param>
            /// <param name="sourceFolder">The source folder.</param>
            /// <param name="isList">if set to <c>true</c> [is list].</param>
            /// <param name="descend">if set to <c>true</c> the sub folders are exported as well.</param>
            private void ExportFolder(ExportContext context, SPFolder sourceFolder, bool isList, bool descend = true)
            {
                this.log.Debug("Exporting folder '{0}'", sourceFolder.ServerRelativeUrl);

                SPListItem item = null;
                BRIRERELFolderElement exFolder;
                // A folder inside a list is modelled from its list item when it has one, which
                // brings the item's metadata.
                if (sourceFolder.ParentListId != Guid.Empty)
                {
                    item = sourceFolder.Item;
                    exFolder = item != null ? new BRIRERELFolderElement(context.List, item) : new BRIRERELFolderElement(sourceFolder);
                }
                else
                {
                    exFolder = new BRIRERELFolderElement(sourceFolder);
                }

                // An item-backed folder is checked with the item's permissions; otherwise with the
                // context user's permissions on the web.
                SPBasePermissions folderBasePermissions = item != null
                    ? this.GetUserEffectivePermissions(item)
                    : GetExportUserEffectivePermissions(context.Web);
                // Without ViewListItems the folder and everything below it is skipped; with no
                // context user all bits are set and nothing is skipped.
                if ((folderBasePermissions & SPBasePermissions.ViewListItems) == 0)
                {
                    return;
                }

                // List root folders produce no folder element; only their subfolders are
                // processed.
                if (!isList)
                {
                    // Author and editor go in as id placeholders on the site model; their details
                    // are filled in at the end of the run.
                    this.ExportUser(context, exFolder.Author);
                    this.ExportUser(context, exFolder.Editor);

                    this.ExportProperties(sourceFolder.Properties, exFolder.Properties);
                    // The web model carries only the folder being signalled; the handler
                    // accumulates the full folder list in its copy.
                    context.WebElement.Folders.Clear();
                    context.WebElement.Folders.Add(exFolder);
                    // Marked in the export map without keeping the object, so the missing-folder
                    // walk in ExportFile sees it as exported.
                    this.ExportElementReady(exFolder, false);

                    if (item != null)
                    {
                        // The folder's list item is exported too, with the folder permissions and
                        // the configured version setting.
                        this.ExportListItem(
                            context,
                            item,
                            folderBasePermissions,
                            this.Settings.IncludeVersions);
                    }

                    this.SignalFolderProgress();
                }

                // The missing-folder pass in ExportFile exports single folders and stops here.
                if (!descend) return;
                if (this.IncludesElement(BRIRERELDeploymentElements.Folders))
                {
                    // Folders outside a list recurse through SubFolders; inside a list the
                    // iterator enumerates folder items and the transformer skips _t and _w.
                    if (context.List == null)
                    {
                        foreach (SPFolder subFolder in sourceFolder.SubFolders)
                        {
                            this.ExportFolder(context, subFolder, false);
                        }
                    }
                    else
                    {
                        var transform = new ExportFolderTransformer(this, context);
                        context.ListItemIterator.EnumerateFolders(sourceFolder, transform.Process);
                    }
                }
            }

            private void ExportFolders(ExportContext context, SPWeb web)
            {
                foreach (SPFolder folder in web.Folders)
                {
                    if (this.CancelRequested)
                    {
                        return;
                    }

                    // Top-level web folders are skipped when their url starts with an underscore,
                    // equals m, Lists or images, or belongs to a list.
                    if (!folder.Url.StartsWith("_")
                        && folder.Url != "m"
                        && folder.Url != "Lists"
                        && folder.Url != "images"
                        && folder.ParentListId == Guid.Empty)
                    {
                        this.ExportFolders(context, folder);
                    }
                }
            }

            /// <summary>
            /// Recursively sends each folder below a web folder; no permission check is made on
            /// this path.
            /// </summary>
            private void ExportFolders(ExportContext context, SPFolder folder)
            {
                if (this.CancelRequested)
                {
                    return;
                }

                this.log.Debug("Exporting folder '{0}'", folder.ServerRelativeUrl);
                var folderElement = new BRIRERELFolderElement(folder);
                // The web model carries only the current folder when it is signalled; the id is
                // marked in the export map but not kept.
                context.WebElement.Folders.Clear();
                context.WebElement.Folders.Add(folderElement);
                this.ExportElementReady(folderElement, false);

                foreach (SPFolder subFolder in folder.SubFolders)
                {
                    this.ExportFolders(context, subFolder);
                }

                // Progress is signalled after the whole subtree of the folder.
                this.SignalFolderProgress();
            }

            private void ExportListFolders(ExportContext context, SPFolder folder)
            {
                this.log.Debug("Exporting list folders from '{0}'", folder.ServerRelativeUrl);

                var transform = new ExportListFolderTransformer(this, context);
                SPListItem item = folder.Item;
                // Permissions come from the folder's item when there is one, otherwise from the
                // list; items with unique permissions are re-checked by the transformer.
                transform.Permissions = item != null
                    ? this.GetUserEffectivePermissions(item)
                    : GetExportUserEffectivePermissions(context.List);
                // The transformer exports each visible folder item and calls back here for that
                // folder, so the recursion follows the folder tree.
                context.ListItemIterator.EnumerateFolders(folder, transform.Process);
            }

            private void ExportProperties(Hashtable source, BRIRERELPropertyElementCollection target)
            {
                foreach (DictionaryEntry entry in source)
                {
                    string name = entry.Key.ToString();
                    object value = entry.Value;

                    // Filters in order: excluded names, the snapshots entry unless all versions
                    // are exported, then null or empty values.
                    if (this.Settings.ExcludeProperty(name, value)) continue;
                    if (name.Equals("snapshots")
                        && Settings.IncludeVersions != BRIRERELIncludeVersions.All) continue;
                    if (value == null || value.ToString() == string.Empty) continue;

                    var property = new BRIRERELPropertyElement
                    {
                        Name = name,
                        Value = value
                    };

                    target.Add(property);
                }
            }

            /// <summary>
            /// Exports the specified file.
            /// </summary>
            /// <param name="item">The file to export.</param>
            private void ExportFile(BRIRERELExportObject item)
            {
                // Resolved first, so a url starting with a slash is needed even when a file id is
                // given.
                var fullUrl = ResolveUrl(item.Url);
                this.log.Debug("Exporting file '{0}'", fullUrl);

                try
                {
                    using (var site = this.OpenSite(fullUrl.ToString()))
                    using (SPWeb web = site.OpenWeb())
                    {
                        SPUser contextUser = this.GetContextUser(web);
                        CheckWebAccess(web, this.Settings.ContextUser);

                        this.urlRoot = !string.IsNullOrEmpty(item.RootFolderUrl)
                                    ? item.RootFolderUrl
                                    : web.ServerRelativeUrl;
                        this.log.Debug("Export file root folder '{0}'", this.urlRoot);

                        SPFile file;
                        // A file id takes precedence; otherwise the canonical path of the resolved
                        // url is used.
                        if (item.Id != Guid.Empty)
                        {
                            file = web.GetFile(item.Id);
                        }
                        else if (!string.IsNullOrEmpty(item.Url))
                        {
                            file = web.GetFile(fullUrl.CanonicalPath);
                        }
                        else
                        {
                            throw new BRIRERELExportException("TODO");
                        }

                        // A missing file ends this export object with an error naming the
                        // requested url.
                        if (!file.Exists)
                        {
                            throw new BRIRERELExportException(string.Format("The file '{0}' does not exist", item.Url));
                        }

                        // Without a context user all permission bits are returned; otherwise
                        // library files must meet the required permissions or
                        // BRIRERELExportException is thrown.
                        SPBasePermissions effectivePermissions = this.CheckFileAccess(web, file);

                        this.ExportElementReady(file.UniqueId, BRIRERELObjectType.File, file.ServerRelativeUrl);

                        // Site and web come from the export map when already exported, otherwise
                        // they are added as dependencies.
                        var siteElement = (BRIRERELSiteElement)this.exportMap[site.ID] ?? this.ExportSiteDependency(site);

                        var webElement = (BRIRERELWebElement)this.exportMap[web.ID];
                        if (webElement == null)
                        {
                            var context = new ExportContext(site, web, contextUser, siteElement);
                            webElement = this.ExportWebDependency(context, web);
                        }

                        // Library files carry a list item; its list is exported as a dependency if
                        // needed and the context becomes list-level.
                        if (file.InDocumentLibrary)
                        {
                            SPListItem item1 = file.Item;
                            SPList list = item1.ParentList;

                            var listElement = (BRIRERELListElement)this.exportMap[list.ID];
                            if (listElement == null)
                            {
                                var context1 = new ExportContext(site, web, contextUser, webElement);
                                listElement = this.ExportListDependency(context1, list);
                            }

                            // Without an explicit root, kept file names become relative to the
                            // library's root folder.
                            if (string.IsNullOrEmpty(item.RootFolderUrl))
                            {
                                this.urlRoot = list.RootFolder.ServerRelativeUrl;
                            }

                            var exportContext = new ExportContext(site, web, list, contextUser, listElement);

                            // Export missing folders
                            SPFolder nextFolder = file.ParentFolder;
                            // Parent folders not yet in the export map are collected upwards while
                            // they exist and lie strictly below urlRoot. For root /sites/a/Docs
                            // and file /sites/a/Docs/X/Y/f.txt the walk collects Y then X and
                            // stops at the library root, whose url is not longer than the root.
                            var foldersToExport = new List<SPFolder>();
                            while (!this.exportMap.ContainsKey(nextFolder.UniqueId)
                                   && (nextFolder != null
                                       && nextFolder.UniqueId != Guid.Empty
                                       && nextFolder.Exists
                                       && nextFolder.ServerRelativeUrl.StartsWith(this.urlRoot, StringComparison.OrdinalIgnoreCase)
                                       && nextFolder.ServerRelativeUrl.Length > this.urlRoot.Length))
                            {
                                foldersToExport.Add(nextFolder);
                                nextFolder = nextFolder.ParentFolder;
                            }

                            // Exported in reverse, outermost first (X before Y), without
                            // descending into their subfolders.
                            for (int i = foldersToExport.Count; i > 0; i--)
                            {
                                this.ExportFolder(exportContext, foldersToExport[i - 1], false, false);
                            }

                            // The file and then its list item are exported with the same
                            // permissions and the configured version setting.
                            BRIRERELIncludeVersions includeVersions = this.Settings.IncludeVersions;
                            this.ExportFile(exportContext, file, item1, effectivePermissions, includeVersions);

                            this.ExportListItem(
                                exportContext,
                                item1,
                                effectivePermissions,
                                includeVersions);
                        }
                        else
                        {
                            // Files outside libraries use a web-level context and no item, and
                            // only the published version setting applies.
                            var context2 = new ExportContext(site, web, contextUser, webElement);
                            this.ExportFile(context2, file, null, effectivePermissions, BRIRERELIncludeVersions.PublishedVersion);
                        }
                    }
                }
                catch (FileNotFoundException ex)
                {
                    throw new BRIRERELExportException(ex.Message, ex);
                }
                catch (SPException ex)
                {
                    throw new BRIRERELExportException(ex.Message, ex);
                }
            }

            private void ExportFiles(ExportContext context, SPWeb web)
            {
                // Web files are read starting at the web's root folder.
                this.log.Debug("Exporting Web files from '{0}'", web.Url);
                this.ExportWebFiles(context, web.RootFolder);
            }

            private void ExportWebFiles(ExportContext context, SPFolder folder)
            {
                // Files directly in this folder are exported with all permission bits set and only
                // the published version setting.
                foreach (SPFile file in folder.Files)
                {
                    if (this.CancelRequested)
                    {
                        return;
                    }

                    this.ExportFile(context, file, null, (SPBasePermissions)long.MaxValue, BRIRERELIncludeVersions.PublishedVersion);
                }


                foreach (SPFolder subFolder in folder.SubFolders)
                {
                    if (this.CancelRequested)
                    {
                        return;
                    }

                    // Recursion continues only while the current folder belongs to no list; list
                    // folders get their files through list exports.
                    if (folder.ParentListId == Guid.Empty)
                    {
                        // The m, Lists and images folders are skipped below a web folder, matching
                        // the filter used for web folders.
                        if (subFolder.Url == "m"
                            || subFolder.Url == "Lists"
                            || subFolder.Url == "images")
                        {
                            continue;
                        }

                        // Only the subfolders of _cts are exported; files stored directly in _cts
                        // are not.
                        if (subFolder.Url == "_cts")
                        {
                            // Export the folders inside _cts
                            this.ExportInnerFiles(context, subFolder);
                            continue;
                        }

                        this.ExportWebFiles(context, subFolder);
                    }
                }
            }

            private void ExportInnerFiles(ExportContext context, SPFolder folder)
            {
                // Exports each subfolder with the normal web-file walk, including its own
                // subfolders.
                foreach (SPFolder subFolder in folder.SubFolders)
                {
                    this.ExportWebFiles(context, subFolder);
                }
            }

            private void ExportFiles(ExportContext context, SPFolder folder)
            {
                this.log.Debug("Exporting files from '{0}'", folder.ServerRelativeUrl);

                // Folders in a list are walked through the list item iterator; folders outside
                // lists are walked directly.
                if (folder.ParentListId != Guid.Empty)
                {
                    var transform = new ExportFileTransformer(this, context);
                    SPListItem item = folder.Item;
                    // Folder permissions come from the folder's item when it has one, otherwise
                    // from the list.
                    transform.Permissions = item != null
                        ? this.GetUserEffectivePermissions(item)
                        : GetExportUserEffectivePermissions(context.List);
                    // Without ViewListItems on the folder, none of its files or subfolders are
                    // exported.
                    if ((transform.Permissions & SPBasePermissions.ViewListItems) == 0)
                    {
                        this.log.Debug(
                            "Skipping files as the export user '{0}' does not have sufficient access to the parent folder",
                            this.Settings.ContextUser);
                        return;
                    }

                    // Items pass the settings filter; for each item with a file the transformer
                    // exports the file and then the item.
                    context.ListItemIterator.EnumerateItems(folder, this.Settings.Filter, transform.Process);

                    if (this.IncludesElement(BRIRERELDeploymentElements.Folders))
                    {
                        // Subfolders reached through ProcessFolder call back into this method, so
                        // the recursion follows the folder tree.
                        context.ListItemIterator.EnumerateFolders(folder, transform.ProcessFolder);
                    }
                }
                else
                {
                    SPBasePermissions parentFolderPermissions = GetExportUserEffectivePermissions(context.Web);
                    // Outside lists the check uses ViewFormPages on the web instead of
                    // ViewListItems.
                    if ((parentFolderPermissions & SPBasePermissions.ViewFormPages) == 0)
                    {
                        this.log.Debug(
                            "Skipping files as the export user '{0}' does not have sufficient access to the parent folder",
                            this.Settings.ContextUser);
                        return;
                    }

                    foreach (SPFile file in folder.Files)
                    {
                        if (this.CancelRequested) break;

                        // The web permissions are passed on, so ExportFile also reads ViewVersions
                        // from them.
                        this.ExportFile(context, file, null, parentFolderPermissions, BRIRERELIncludeVersions.PublishedVersion);
                    }

                    if (this.IncludesElement(BRIRERELDeploymentElements.Folders))
                    {
                        foreach (SPFolder subFolder in folder.SubFolders)
                        {
                            if (this.CancelRequested)
                            {
                                return;
                            }

                            // _t and _w folders are skipped, as in the list folder transformer.
                            if ((subFolder.Name == "_t" || subFolder.Name == "_w"))
                            {
                                // Skip _t and _w folders

                                continue;
                            }

                            ExportFiles(context, subFolder);
                        }
                    }
                }
            }

            private void ExportFile(
                ExportContext context,
                SPFile file,
                SPListItem item,
                SPBasePermissions parentFolderPermissions,
                BRIRERELIncludeVersions includeVersions)
            {
                this.log.Debug("Exporting file '{0}'", file.Url);

                // Bytes of content written for this file across all its versions; reported with
                // the file progress signal.
                long progressBytes = 0;
                var fileElement = new BRIRERELFileElement(file);

                // List and item ids are only recorded when the context is list-level and an item
                // is given.
                if (context.ListElement != null && item != null)
                {
                    fileElement.ListId = context.List.ID.ToString("D");
                    fileElement.ItemId = item.ID.ToString(CultureInfo.InvariantCulture);
                }

                var isPublishingPage = false;
                // A publishing page is a file in a list with the pages template whose item content
                // type derives from PageContentTypeId; its content is never saved.
                if (context.List != null
                    && (int)context.List.BaseTemplate == PublishingPagesListTemplate
                    && item != null
                    && item.ContentTypeId.IsChildOf(PageContentTypeId))
                {
                    isPublishingPage = true;
                }

                // Uncustomized files record their setup path so the page can be rebuilt from its
                // definition.
                if (!isPublishingPage && file.CustomizedPageStatus == SPCustomizedPageStatus.Uncustomized)
                {
                    fileElement.SetupPath = (string)file.Properties["vti_setuppath"];
                }

                // Author recorded as an id placeholder on the site model.
                this.ExportUser(context, fileElement.Author);
                // The web model carries only the current file when it is signalled.
                context.WebElement.Files.Clear();
                context.WebElement.Files.Add(fileElement);

                // With no item the check returns Export; otherwise it decides whether the current
                // version is visible to the context user under the version setting.
                var exportResult = this.CheckExportItem(context, item, parentFolderPermissions, includeVersions);

                if (exportResult == ExportItemState.Export)
                {
                    // The current version goes first; older versions can be added by the loop
                    // further down.
                    this.log.Debug("Exporting file version {0}", file.UIVersionLabel);

                    var ver = new BRIRERELFileVersionElement(file);
                    // Content is saved for all but uncustomized files and publishing pages. Only
                    // those bytes count toward file progress.
                    if (file.CustomizedPageStatus != SPCustomizedPageStatus.Uncustomized && !isPublishingPage)
                    {
                        // ExportContentFile writes the bytes under FileLocation and returns the
                        // key stored in Content.
                        ver.Content = ExportContentFile(file);
                        progressBytes += file.Length;
                    }

                    // Web parts are read for .aspx files only, and only when WebParts is included.
                    if (file.Name.EndsWith(".aspx", StringComparison.OrdinalIgnoreCase)
                        && this.IncludesElement(BRIRERELDeploymentElements.WebParts))
                    {
                        this.log.Debug("Exporting web parts for current file version {0}", file.UIVersionLabel);

                        this.ExportFileWebParts(context, file, ver.WebParts);
                    }

                    // The version editor is recorded as a placeholder and the file properties are
                    // filtered against the list fields.
                    this.ExportUser(context, ver.Editor);
                    this.ExportProperties(context, file.Properties, ver.Properties);

                    fileElement.Versions.Add(ver);
                }

                // ViewVersions on the parent folder decides whether history may be read at all.
                bool exportAllVersions = (parentFolderPermissions & SPBasePermissions.ViewVersions) != 0;
                // Older versions are looked at when the current one was not exported and either
                // its draft is hidden or history is visible.
                bool exportMajor = fileElement.Versions.Count == 0
                                   && (exportResult == ExportItemState.ExportAsLatest || exportAllVersions);
                // Full history is exported only with ViewVersions and an All or AllMajor setting.
                bool exportAll = exportAllVersions &&
                                 (includeVersions == BRIRERELIncludeVersions.All ||
                                  includeVersions == BRIRERELIncludeVersions.AllMajor);

                if (exportMajor || exportAll)
                {
                    // Versions are walked newest to oldest, starting from the last index.
                    int index = file.Versions.Count;
                    while (index > 0)
                    {
                        index--;
                        SPFileVersion fileVersion = file.Versions[index];
                        // The list item version with the same label supplies the visibility data;
                        // a file version without one is skipped with a warning.
                        SPListItemVersion itemVersion = item.Versions.GetVersionFromLabel(fileVersion.VersionLabel);
                        if (itemVersion == null)
                        {
                            this.log.Warn(
                                "Skipping export of '{0}' version {1} - corresponding list item version {1} not found.",
                                file.Url,
                                fileVersion.VersionLabel);

                            continue;
                        }

                        // Each older version goes through the same visibility and minor-version
                        // rules as the current one.
                        exportResult = this.CheckExportItem(context, itemVersion, parentFolderPermissions, includeVersions);
                        if (itemVersion != null && exportResult != ExportItemState.Export)
                        {
                            continue;
                        }

                        this.log.Debug("Exporting file version {0}", fileVersion.VersionLabel);

                        var versionElement = new BRIRERELFileVersionElement(fileVersion);
                        // As for the current version, content is saved only for customized files
                        // that are not publishing pages.
                        if (file.CustomizedPageStatus != SPCustomizedPageStatus.Uncustomized && !isPublishingPage)
                        {
                            progressBytes += fileVersion.Length;
                            versionElement.Content = ExportContentFile(fileVersion);
                        }

                        if (file.Name.EndsWith(".aspx", StringComparison.OrdinalIgnoreCase)
                            && this.IncludesElement(BRIRERELDeploymentElements.WebParts))
                        {
                            this.log.Debug("Exporting web parts for file version {0}", fileVersion.VersionLabel);

                            this.ExportFileWebParts(context, fileVersion, versionElement.WebParts);
                        }

                        this.ExportUser(context, versionElement.Editor);
                        this.ExportProperties(context, fileVersion.Properties, versionElement.Properties);

                        fileElement.Versions.Add(versionElement);

                        // Stops after the first exported version under CurrentVersion or
                        // PublishedVersion, or without ViewVersions. A hidden draft 2.1 under
                        // PublishedVersion with history 2.0 and 1.0 exports 2.0 and stops; under
                        // All with ViewVersions every visible version is added.
                        if (includeVersions == BRIRERELIncludeVersions.CurrentVersion ||
                            includeVersions == BRIRERELIncludeVersions.PublishedVersion ||
                            !exportAllVersions)
                        {
                            break;
                        }
                    }
                }

                // A file with no exported version is not signalled and reports no progress.
                if (fileElement.Versions.Count > 0)
                {
                    if (file.Name.EndsWith(".aspx", StringComparison.OrdinalIgnoreCase)
                        && this.IncludesElement(BRIRERELDeploymentElements.WebParts))
                    {
                        this.log.Debug("Exporting web parts for current file version", file.UIVersionLabel);

                        // Web parts of the current file are also attached at file level, on top of
                        // those stored on the versions.
                        this.ExportFileWebParts(context, file, fileElement.WebParts);
                    }

                    // Versions were added newest first and are sorted before the file is
                    // signalled; the file id is marked but not kept in the export map.
                    fileElement.Versions.Sort();
                    this.ExportElementReady(fileElement, false);
                    this.SignalFileProgress(progressBytes);
                }
            }

            /// <summary>
            /// Exports the properties.
            /// </summary>
            /// <param name="context">The context.</param>
            /// <param name="source">The source.</param>
            /// <param name="target">The target.</param>
            private void ExportProperties(
                ExportContext context,
                Hashtable source,
                BRIRERELPropertyElementCollection target)
            {
                foreach (DictionaryEntry entry in source)
                {
                    string name = entry.Key.ToString();
                    // Each entry is checked against ExcludeProperty with its name and value before
                    // anything else.
                    if (this.Settings.ExcludeProperty(name, entry.Value))
                    {
                        continue;
                    }

                    object value = entry.Value;
                    // Null values and values whose text is empty are dropped.
                    if (value == null || value.ToString() == string.Empty) continue;

                    // In a list, a property named like a list field that is not excluded is left
                    // out, since field values are exported separately; _dlc_DocId is always kept
                    // as a property.
                    if (context.List != null && name != "_dlc_DocId")
                    {
                        SPField field = context.List.Fields.TryGetField(name);
                        if (field != null && !this.ExcludeField(field))
                        {
                            // do not export field values as properties, they are exported as Fields
                            continue;
                        }
                    }

                    var property = new BRIRERELPropertyElement
                    {
                        Name = name,
                        Value = value
                    };

                    target.Add(property);
                }
            }

            private void ExportFileWebParts(ExportContext context, SPFile file, BRIRERELWebPartElementCollection target)
            {
                SPLimitedWebPartManager manager = null;
                try
                {
                    // Reads the shared scope, so personal web part changes are not exported.
                    manager = file.GetLimitedWebPartManager(PersonalizationScope.Shared);
                    this.ExportWebParts(context, file.Name, manager, target);
                }
                finally
                {
                    if (manager != null)
                    {
                        // The manager's web and the manager itself are both disposed, even when
                        // the export throws.
                        if (manager.Web != null)
                        {
                            manager.Web.Dispose();
                        }

                        manager.Dispose();
                    }
                }
            }

            /// <summary>
            /// Reads web parts of a historic file version through a non-public SharePoint method
            /// found by reflection; reflection failures become a warning, or an error when
            /// HaltOnWarning is set.
            /// </summary>
            private void ExportFileWebParts(ExportContext context, SPFileVersion version, BRIRERELWebPartElementCollection target)
            {
                SPLimitedWebPartManager manager = null;
                Exception exception = null;

                try
                {
                    // PageView is not public, so its type is fetched from the assembly that
                    // defines SPWeb.
                    Type pageViewType = context.Web.GetType().Assembly.GetType("Microsoft.SharePoint.WebPartPages.PageView");
                    Type[] types = {
                                typeof(Uri), typeof(int), pageViewType, typeof(bool), typeof(bool)
                            };

                    // The method is matched by name, instance non-public binding and the exact
                    // five parameter types.
                    MethodInfo method = context.Web.GetType().GetMethod(
                        "GetLimitedWebPartManagerInternal",
                        BindingFlags.Instance | BindingFlags.NonPublic,
                        Type.DefaultBinder,
                        types,
                        null);

                    // Arguments: the absolute url of the version's file, the version id, the
                    // PageView value 0 and two true flags.
                    object[] methodArgs = {
                                new Uri(AldaTec.Common.Url.Combine(context.Web.Url, version.File.Url)),
                                version.ID,
                                Enum.ToObject(pageViewType, 0),
                                true,
                                true
                            };

                    manager = (SPLimitedWebPartManager)method.Invoke(context.Web, methodArgs);
                    ExportWebParts(context, version.File.Name, manager, target);
                }
                catch (TargetException ex)
                {
                    // Captured so the manager is disposed first and the warning or error is raised
                    // afterwards.
                    exception = ex;
                }
                catch (TargetInvocationException ex)
                {
                    exception = ex;
                }
                finally
                {
                    if (manager != null)
                    {
                        if (manager.Web != null)
                        {
                            manager.Web.Dispose();
                        }

                        manager.Dispose();
                    }
                }

                // Reported after cleanup: an exception when HaltOnWarning is set, otherwise a log
                // entry and a warning signal.
                if (exception != null)
                {
                    var warning = string.Format(
                        "Failed to export web parts for the file {0} - version {1}",
                        version.File.ServerRelativeUrl,
                        version.VersionLabel);

                    if (Settings.HaltOnWarning)
                    {
                        throw new BRIRERELExportException(warning, exception);
                    }

                    this.log.Warn(warning, exception);
                    this.SignalWarning(null, warning, null);
                }
            }

            private void ExportWebParts(ExportContext context, string fileName, SPLimitedWebPartManager manager, BRIRERELWebPartElementCollection target)
            {
                var webparts = manager.WebParts;
                // A failure on one web part of the caught types is turned into a warning, and the
                // loop goes on with the next one.
                foreach (System.Web.UI.WebControls.WebParts.WebPart webpart in webparts)
                {
                    Exception warningException = null;
                    BRIRERELWebPartElement webpartElement = null;

                    try
                    {
                        // The zone id comes from the manager, since the web part does not carry
                        // it.
                        webpartElement = new BRIRERELWebPartElement(webpart) { ZoneID = manager.GetZoneID(webpart) };

                        this.log.Debug(
                            "Exporting Web Part '{0}' in zone '{1}'",
                            webpartElement.Title,
                            webpartElement.ZoneID);

                        // List view web parts are rebound by list url: ListUrl is set to the
                        // list's root folder url and the web id, list id and list name are cleared
                        // on the live object before export.
                        var dataFormWebpart = webpart as XsltListViewWebPart;
                        if (dataFormWebpart != null)
                        {
                            Guid listId = dataFormWebpart.ListId;
                            SPList list = context.Web.Lists[listId];
                            dataFormWebpart.ListUrl = list.RootFolder.Url;
                            dataFormWebpart.WebId = Guid.Empty;
                            dataFormWebpart.ListId = Guid.Empty;
                            dataFormWebpart.ListName = null;
                        }

                        var builder = new StringBuilder(512);
                        // The XML is written into a string; ExportMode All is set before export so
                        // every property is included.
                        using (XmlWriter writer = new XmlTextWriter(new StringWriter(builder)))
                        {
                            webpart.ExportMode = WebPartExportMode.All;
                            manager.ExportWebPart(webpart, writer);
                        }

                        var exportedWebPart = builder.ToString();
                        if (dataFormWebpart != null)
                        {
                            // For list view web parts the exported XML still holds WebId, ListId,
                            // ListName and TitleUrl properties, which are removed.
                            exportedWebPart = RemoveWebFieldRefs(exportedWebPart);
                        }

                        this.log.Debug("Exported Web Part '{0}' as '{1}'", webpartElement.Title, exportedWebPart);

                        // The XML is stored as a numbered content file; the element keeps only its
                        // key.
                        webpartElement.Content = this.ExportContentString(exportedWebPart);
                        target.Add(webpartElement);
                    }
                    catch (XmlException ex)
                    {
                        warningException = ex;
                    }
                    catch (WebPartPageUserException ex)
                    {
                        warningException = ex;
                    }
                    catch (IOException ex)
                    {
                        warningException = ex;
                    }
                    catch (SPException ex)
                    {
                        warningException = ex;
                    }

                    if (warningException != null)
                    {
                        // The warning text carries the web part title, the file name and the
                        // exception.
                        string warning = LocalizationService.Instance.Format(
                            "BRIRERELExport_WebPartExportError_Template",
                            webpart.Title,
                            fileName,
                            warningException);

                        if (Settings.HaltOnWarning)
                        {
                            // With HaltOnWarning the first failing web part stops the export.
                            throw new BRIRERELExportException(webpartElement, warning);
                        }

                        this.log.Warn("Error exporting web part '{0}'", webpart.Title);
                        this.SignalWarning(webpartElement, warning, null);
                    }
                }
            }

            /// <summary>
            /// Removes the web and list references from an exported list view web part.
            /// </summary>
            /// <param name="webPartXml">The exported web part.</param>
            /// <returns>The web part without the references.</returns>
            private static string RemoveWebFieldRefs(string webPartXml)
            {
                // No resolver is set, so external resources referenced by the XML are not fetched
                // while parsing.
                var document = new XmlDocument { XmlResolver = null };
                document.LoadXml(webPartXml);
                var namespaceManager = new XmlNamespaceManager(document.NameTable);
                namespaceManager.AddNamespace("ns", "http://schemas.microsoft.com/WebPart/v3");
                // Each call removes at most one property node, the first match for that name.
                RemoveProperty(document, namespaceManager, "WebId");
                RemoveProperty(document, namespaceManager, "ListId");
                RemoveProperty(document, namespaceManager, "ListName");
                RemoveProperty(document, namespaceManager, "TitleUrl");
                return document.OuterXml;
            }

            private static void RemoveProperty(XmlDocument document, XmlNamespaceManager namespaceManager, string name)
            {
                // Matches property elements in the web part v3 namespace by their name attribute
                // anywhere in the document.
                string xpath = string.Format("//ns:property[@name='{0}']", name);
                XmlNode node = document.SelectSingleNode(xpath, namespaceManager);
                if (node != null)
                {
                    node.ParentNode.RemoveChild(node);
                }
            }

            /// <summary>
            /// Exports the specified instance content file.
            /// </summary>
            /// <param name="file">The <see cref="SPFile"/> instance to export.</param>
            /// <returns>The key used to identify the file.</returns>
            [SuppressMessage("SPCAF.Rules.SupportabilityGroup", "SPC030207:DoNotWriteToFileSystem", Justification = "By design - temporary disk storage is required for exporting/importing content.")]
            private string ExportContentFile(SPFile file)
            {
                string key;
                // With KeepFilenames the key is a path relative to urlRoot; otherwise a counter
                // key such as 00000007.dat for counter 7, after which the counter becomes 8.
                if (this.Settings.KeepFilenames)
                {
                    key = this.CreateFileName(file);
                }
                else
                {
                    key = string.Format("{0:00000000}.dat", this.contentCounter++);
                }

                // The opened stream is disposed by the copy method.
                this.ExportContentFile(file.OpenBinaryStream(), key);
                return key;
            }

            /// <summary>
            /// Exports the specified instance content file.
            /// </summary>
            /// <param name="version">The <see cref="SPFileVersion"/> instance to export.</param>
            /// <returns>The key used to identify the file.</returns>
            [SuppressMessage("SPCAF.Rules.SupportabilityGroup", "SPC030207:DoNotWriteToFileSystem", Justification = "By design - temporary disk storage is required for exporting/importing content.")]
            private string ExportContentFile(SPFileVersion version)
            {
                string key;
                // Same key choice as for a current file, but kept names carry the version label.
                if (this.Settings.KeepFilenames)
                {
                    key = this.CreateFileName(version);
                }
                else
                {
                    key = string.Format("{0:00000000}.dat", this.contentCounter++);
                }

                this.ExportContentFile(version.OpenBinaryStream(), key);
                return key;
            }

            /// <summary>
            /// Exports the specified instance content file.
            /// </summary>
            /// <param name="content">The instance content.</param>
            /// <returns>The key used to identify the file.</returns>
            [SuppressMessage("SPCAF.Rules.SupportabilityGroup", "SPC030207:DoNotWriteToFileSystem", Justification = "By design - temporary disk storage is required for exporting/importing content.")]
            private string ExportContentString(string content)
            {
                // Always a counter key; the text is written with File.WriteAllText, which uses
                // UTF-8 without a byte order mark, and these bytes are not added to totalBytes or
                // Statistics.Bytes.
                var key = string.Format("{0:00000000}.dat", this.contentCounter++);
                var location = Path.Combine(this.Settings.FileLocation, key);
                this.log.Debug("Saving content file '{0}'", location);
                File.WriteAllText(location, content);

                return key;
            }

            /// <summary>
            /// Exports the specified stream.
            /// </summary>
            /// <param name="stream">The stream.</param>
            /// <returns>The key used to identify the file.</returns>
            private string ExportContentFile(Stream stream)
            {
                // Always a counter key; used for attachments.
                var key = string.Format("{0:00000000}.dat", this.contentCounter++);
                this.ExportContentFile(stream, key);

                return key;
            }

            /// <summary>
            /// Exports the specified source to the specified destination.
            /// </summary>
            /// <param name="source">The source Stream.</param>
            /// <param name="destination">The destination path.</param>
            [SuppressMessage("SPCAF.Rules.SupportabilityGroup", "SPC030207:DoNotWriteToFileSystem", Justification = "By design - temporary disk storage is required for exporting/importing content.")]
            private void ExportContentFile(Stream source, string destination)
            {
                FileStream target = null;
                try
                {
                    long length = 0;
                    string location = Path.Combine(this.Settings.FileLocation, destination);
                    // Kept names can contain folders, such as Sub\report.docx; their directory is
                    // created first. A key with a separator at position 0 never gets here, because
                    // the name builders strip it.
                    if (destination.IndexOf(Path.DirectorySeparatorChar) > 0)
                    {
                        // The directory part ends at the last separator of the full path, e.g.
                        // FileLocation\Sub for Sub\report.docx.
                        string directoryPath = location.Substring(0, location.LastIndexOf(Path.DirectorySeparatorChar));
                        try
                        {
                            if (!Directory.Exists(directoryPath))
                            {
                                Directory.CreateDirectory(directoryPath);
                            }
                        }
                        catch (IOException ex)
                        {
                            throw new BRIRERELExportException(
                                LocalizationService.Instance.Format("BRIRERELExport_CreateDirectoryError_Template", directoryPath),
                                ex);
                        }
                        catch (UnauthorizedAccessException ex)
                        {
                            throw new BRIRERELExportException(
                                LocalizationService.Instance.Format("BRIRERELExport_CreateDirectoryError_Template", directoryPath),
                                ex);
                        }
                    }

                    this.log.Debug("Saving content file '{0}'", location);
                    // FileMode.Create overwrites an existing file with the same key.
                    target = new FileStream(location, FileMode.Create, FileAccess.ReadWrite, FileShare.None);

                    // Copies in 25,000-byte blocks until Read returns 0 and counts the bytes
                    // written.
                    var buffer = new byte[25000];
                    int n;
                    do
                    {
                        n = source.Read(buffer, 0, buffer.Length);
                        if (n > 0)
                        {
                            target.Write(buffer, 0, n);
                            length += n;
                        }
                    }
                    while (n > 0);

                    // Only streamed content counts toward the run total and the manifest
                    // statistics.
                    this.totalBytes += length;
                    this.manifest.Statistics.Bytes += length;
                }
                finally
                {
                    // The source stream is disposed here even when the copy fails, so callers must
                    // not use it afterwards.
                    source.Dispose();

                    if (target != null)
                    {
                        target.Dispose();
                    }
                }
            }

            private string CreateFileName(SPFile file)
            {
                // Slashes become directory separators, which keeps the length, so urlRoot's length
                // still marks where the relative part starts.
                var checkName = file.ServerRelativeUrl.Replace('/', Path.DirectorySeparatorChar);
                // With root /sites/a/Docs (13 characters), /sites/a/Docs/Sub/report.docx becomes
                // \Sub\report.docx, and the leading separator is stripped below to give
                // Sub\report.docx.
                checkName = checkName.Substring(this.urlRoot.Length);
                if (checkName.IndexOf(Path.DirectorySeparatorChar) == 0)
                {
                    checkName = checkName.Substring(1);
                }

                // On a clash the item id is put before the extension: Sub\report.docx with item 42
                // becomes Sub\report.42.docx; a name without a dot gets .42 appended.
                if (this.fileNames.Contains(checkName))
                {
                    int index = checkName.LastIndexOf('.');
                    if (index > 0)
                    {
                        checkName = checkName.Substring(0, index) + "." + file.Item.ID + checkName.Substring(index);
                    }
                    else
                    {
                        checkName = checkName + "." + file.Item.ID;
                    }
                }

                // Every returned name is recorded, so the next file with the same path gets the id
                // suffix.
                this.fileNames.Add(checkName);
                return checkName;
            }

            private string CreateFileName(SPFileVersion file)
            {
                SPFile spFile = file.File;
                var checkName = spFile.ServerRelativeUrl.Replace('/', Path.DirectorySeparatorChar);
                // Same relative path as for a current file.
                checkName = checkName.Substring(this.urlRoot.Length);
                if (checkName.IndexOf(Path.DirectorySeparatorChar) == 0)
                {
                    checkName = checkName.Substring(1);
                }

                int index = checkName.LastIndexOf('.');
                if (index > 0)
                {
                    string extension = checkName.Substring(index);
                    checkName = checkName.Substring(0, index);
                    // Dots in the label become dashes: Sub\report.docx at version 1.0 becomes
                    // Sub\report.1-0.docx, with index left at 10, where the extension started.
                    checkName = checkName + "." + file.VersionLabel.Replace('.', '-');
                    checkName = checkName + extension;
                }
                else
                {
                    // Without an extension the label is appended and index marks where it begins:
                    // Sub\readme becomes Sub\readme.1-0.
                    index = checkName.Length;
                    checkName = checkName + "." + file.VersionLabel.Replace('.', '-');
                }

                if (this.fileNames.Contains(checkName))
                {
                    // On a clash the item id goes in at index: Sub\report.42.1-0.docx, or
                    // Sub\readme.42.1-0.
                    checkName = checkName.Substring(0, index) + "." + spFile.Item.ID + checkName.Substring(index);
                }

                this.fileNames.Add(checkName);

                return checkName;
            }

            /// <summary>
            /// Gets the amount of lookup fields in the list.
            /// </summary>
            /// <param name="list">The list.</param>
            /// <returns>The amount of lookup fields in the list.</returns>
            private uint GetAmountLookupFieldsInList(SPList list)
            {
                uint lookupCount;
                // The count is read from SharePoint once per list id and served from the cache
                // afterwards.
                if (!this.lookupCounts.TryGetValue(list.ID, out lookupCount))
                {
                    lookupCount = list.GetNumberOfLookupFields();
                    this.lookupCounts.Add(list.ID, lookupCount);
                }

                return lookupCount;
            }

            #endregion
            #region List Item Operations

            /// <summary>
            /// Exports the specified list item.
            /// </summary>
            /// <param name="item">The list item to export.</param>
            private void ExportListItem(BRIRERELExportObject item)
            {
                // The url is resolved first, so it must start with a slash even when an item id is
                // given.
                var fullUrl = ResolveUrl(item.Url);
                this.log.Debug("Exporting list item object '{0}'", fullUrl);

                try
                {
                    using (var site = this.OpenSite(fullUrl.ToString()))
                    using (SPWeb web = site.OpenWeb())
                    {
                        SPUser contextUser = this.GetContextUser(web);
                        CheckWebAccess(web, this.Settings.ContextUser);

                        SPList list;
                        SPListItem spTarget;
                        // Retrieve objects
                        if (item.Id != Guid.Empty)
                        {
                            // With an item id the list comes from ParentId when set, otherwise
                            // from the url path, and the item is found by its unique id.
                            if (item.ParentId != Guid.Empty)
                            {
                                list = web.Lists[item.ParentId];
                            }
                            else
                            {
                                list = web.GetList(fullUrl.Path);
                            }

                            spTarget = list.GetItemByUniqueId(item.Id);
                        }
                        else if (!string.IsNullOrEmpty(item.Url))
                        {
                            // Without an id the url path names the item itself, and its list is
                            // taken from the item.
                            spTarget = web.GetListItem(fullUrl.Path);
                            list = spTarget.ParentList;
                        }
                        else
                        {
                            throw new BRIRERELExportException("TODO");
                        }

                        // Without a context user all bits are returned; otherwise missing
                        // permissions throw BRIRERELExportException.
                        SPBasePermissions effectivePermissions = this.CheckItemAccess(web, spTarget);

                        // The root element url joins the web's server-relative url and the item
                        // url.
                        this.ExportElementReady(
                            spTarget.UniqueId,
                            BRIRERELObjectType.ListItem,
                            AldaTec.Common.Url.Combine(web.ServerRelativeUrl, spTarget.Url));

                        // Kept file names are relative to the explicit root if given, else to the
                        // list's root folder.
                        if (!string.IsNullOrEmpty(item.RootFolderUrl))
                        {
                            this.urlRoot = item.RootFolderUrl;
                        }
                        else
                        {
                            this.urlRoot = list.RootFolder.ServerRelativeUrl;
                        }

                        this.log.Debug("Export root folder: {0}", this.urlRoot);

                        // Site, web and list come from the export map when already exported,
                        // otherwise they are added as dependencies in that order.
                        var siteElement = (BRIRERELSiteElement)this.exportMap[site.ID];
                        if (siteElement == null)
                        {
                            siteElement = this.ExportSiteDependency(site);
                        }

                        var webElement = (BRIRERELWebElement)this.exportMap[web.ID];
                        if (webElement == null)
                        {
                            var context = new ExportContext(site, web, contextUser, siteElement);
                            webElement = this.ExportWebDependency(context, web);
                        }

                        var exportContext = new ExportContext(site, web, contextUser, webElement);
                        var listElement = (BRIRERELListElement)this.exportMap[list.ID];
                        if (listElement == null)
                        {
                            listElement = this.ExportListDependency(exportContext, list);
                        }

                        // List-level context for the item; the version setting comes from the
                        // settings.
                        exportContext = new ExportContext(site, web, list, contextUser, listElement);
                        this.ExportListItem(
                            exportContext,
                            spTarget,
                            effectivePermissions,
                            this.Settings.IncludeVersions);
                    }
                }
                catch (FileNotFoundException ex)
                {
                    throw new BRIRERELExportException(ex.Message, ex);
                }
                catch (SPException ex)
                {
                    throw new BRIRERELExportException(ex.Message, ex);
                }
            }

            private void ExportListItems(ExportContext context, SPFolder folder)
            {
                this.log.Debug("Exporting list items from '{0}'", folder.ServerRelativeUrl);

                if (context.List == null)
                {
                    // Items can only be exported with a list-level context.
                    throw new ArgumentNullException("ctx.List");
                }

                var transform = new ExportListItemTransformer(this, context);
                SPListItem item = folder.Item;
                // Folder permissions serve as the default; the transformer re-reads permissions
                // for items with unique role assignments.
                transform.Permissions = item != null
                    ? this.GetUserEffectivePermissions(item)
                    : GetExportUserEffectivePermissions(context.List);
                // Items are enumerated with the settings filter; subfolders are visited only when
                // Folders is included, through ProcessFolder, which calls back here.
                context.ListItemIterator.EnumerateItems(folder, this.Settings.Filter, transform.Process);

                if (this.IncludesElement(BRIRERELDeploymentElements.Folders))
                {
                    context.ListItemIterator.EnumerateFolders(folder, transform.ProcessFolder);
                }
            }

            /// <summary>
            /// Exports one item with its visible versions, attachments, role assignments and
            /// properties; returns false when no version was visible, in which case nothing is
            /// signalled.
            /// </summary>
            private bool ExportListItem(ExportContext context,
                SPListItem sourceItem,
                SPBasePermissions parentFolderPermissions,
                BRIRERELIncludeVersions includeVersions)
            {
                if (sourceItem == null)
                {
                    throw new ArgumentNullException("sourceItem");
                }

                this.log.Debug("Exporting list item '{0}'", sourceItem.Url);

                var itemElement = new BRIRERELListItemElement(sourceItem);
                // Created is converted from local web time to UTC through BRIRERELHelper before
                // the item is signalled.
                itemElement.Created = BRIRERELHelper.LocalTimeToUTC(context.Web, itemElement.Created);

                this.ExportUser(context, itemElement.Author);
                // The list model carries only the current item when it is signalled.
                context.ListElement.Items.Clear();
                context.ListElement.Items.Add(itemElement);

                var exportResult = this.CheckExportItem(
                    context,
                    sourceItem,
                    parentFolderPermissions,
                    includeVersions);

                // The current version is exported with its editor placeholder and field values;
                // Modified is converted to UTC as well.
                if (exportResult == ExportItemState.Export)
                {
                    var siv = new BRIRERELListItemVersionElement(sourceItem);
                    this.log.Debug("Exporting current list item version {0}", siv.Version);

                    siv.Modified = BRIRERELHelper.LocalTimeToUTC(context.Web, siv.Modified);
                    this.ExportUser(context, siv.Editor);
                    this.ExportFields(context, sourceItem, siv);

                    itemElement.Versions.Add(siv);
                }

                // Same history rules as for files: ViewVersions gates history, and history is read
                // when the current version was not exported or full history is requested.
                bool exportAllVersions = (parentFolderPermissions & SPBasePermissions.ViewVersions) != 0;
                bool exportMajor = itemElement.Versions.Count == 0
                                   && (exportResult == ExportItemState.ExportAsLatest || exportAllVersions);
                bool exportAll = exportAllVersions &&
                                 (includeVersions == BRIRERELIncludeVersions.All ||
                                  includeVersions == BRIRERELIncludeVersions.AllMajor);

                if (exportMajor || exportAll)
                {
                    // Index 0 of the version collection is the current version, already checked
                    // above; older versions follow newest first.
                    int offset = 1;
                    int num = sourceItem.Versions.Count;
                    while (offset < num)
                    {
                        SPListItemVersion itemVersion = sourceItem.Versions[offset++];

                        // Each older version goes through the same visibility and minor-version
                        // rules; only Export adds it.
                        exportResult = this.CheckExportItem(context, itemVersion, parentFolderPermissions, includeVersions);
                        if (exportResult == ExportItemState.Export)
                        {
                            var siv = new BRIRERELListItemVersionElement(itemVersion);
                            this.log.Debug("Exporting list item version {0}", siv.Version);

                            this.ExportUser(context, siv.Editor);
                            this.ExportFields(context, itemVersion, siv);

                            itemElement.Versions.Add(siv);

                            // Stops after the first exported older version under CurrentVersion or
                            // PublishedVersion, or without ViewVersions.
                            if (includeVersions == BRIRERELIncludeVersions.CurrentVersion ||
                                includeVersions == BRIRERELIncludeVersions.PublishedVersion ||
                                !exportAllVersions)
                            {
                                break;
                            }
                        }
                    }
                }

                // Items with no visible version are skipped, which also makes the list folder
                // transformer drop the folder.
                if (itemElement.Versions.Count > 0)
                {
                    itemElement.Versions.Sort();
                    // Fields with null values are removed from the versions after sorting.
                    itemElement.Versions.RemoveNullValueFields();

                    // Export item attachments
                    if (this.IncludesElement(BRIRERELDeploymentElements.ListItemAttachments))
                    {
                        // Attachments are exported only when the list allows them and
                        // ListItemAttachments is included.
                        if (context.List.EnableAttachments)
                        {
                            SPAttachmentCollection atts = sourceItem.Attachments;
                            foreach (string att in atts)
                            {
                                // Each attachment url joins the collection's url prefix and the
                                // file name; its path finds the file in the context web.
                                var fieldUrl = new AldaTec.Common.Url(atts.UrlPrefix + att);
                                this.log.Debug("Exporting attachment '{0}'", fieldUrl.Path);

                                SPFile attachment = context.Web.GetFile(fieldUrl.Path);

                                var attachmentElement = new BRIRERELAttachmentElement(attachment);
                                this.ExportUser(context, attachmentElement.Author);
                                this.ExportUser(context, attachmentElement.Editor);
                                // Attachment content always gets a counter key, even with
                                // KeepFilenames on.
                                attachmentElement.Content = this.ExportContentFile(attachment.OpenBinaryStream());

                                itemElement.Attachments.Add(attachmentElement);
                            }
                        }
                    }

                    if (this.IncludesElement(BRIRERELDeploymentElements.ListItemRoleAssignments))
                    {
                        if (sourceItem.HasUniqueRoleAssignments)
                        {
                            foreach (object info in sourceItem.RoleAssignments)
                            {
                                var role = new BRIRERELRoleAssignmentElement((SPRoleAssignment)info);
                                // Only assignments with role bindings are kept, and only their
                                // principals are recorded as placeholders.
                                if (role.HasRoleDefinitionBindings)
                                {
                                    if (role.Type == BRIRERELPrincipalType.Group)
                                    {
                                        this.ExportGroup(context, role.Principal);
                                    }
                                    else
                                    {
                                        this.ExportUser(context, role.Principal);
                                    }

                                    itemElement.RoleAssignments.Add(role);
                                }
                            }
                        }
                    }

                    // Properties come after the versions because the field names used to filter
                    // them are gathered from those versions.
                    this.ExportProperties(context, sourceItem, itemElement);
                    // Signalled after all parts are collected; the id is marked but not kept in
                    // the export map.
                    this.ExportElementReady(itemElement, false);
                    this.SignalItemProgress();
                    this.log.Debug("Exported list item '{0}'", sourceItem.Url);

                    return true;
                }

                this.log.Debug("Skipped export of list item '{0}' - no visible versions", sourceItem.Url);
                return false;
            }

            private void ExportFields(ExportContext context, SPListItem item, BRIRERELListItemVersionElement element)
            {
                // Only fields already in the list model are read, so excluded or unsupported
                // fields produce no values.
                foreach (BRIRERELFieldElement field in context.ListElement.Fields)
                {
                    try
                    {
                        BRIRERELFieldValueElement fieldValue;
                        object sourceValue = item[field.Id];
                        // Null or empty values still produce an entry with a null value;
                        // RemoveNullValueFields later removes them.
                        if (sourceValue == null || sourceValue.ToString() == string.Empty)
                        {
                            fieldValue = new BRIRERELFieldValueElement(field.Id, field.Name, null);
                        }
                        else
                        {
                            SPField fieldInfo = context.List.Fields.GetFieldByInternalName(field.Name);
                            // The field is looked up by internal name and the value is exported
                            // against the current version, Versions[0].
                            fieldValue = this.ExportFieldValue(context, item.Versions[0], fieldInfo, sourceValue);
                            if (fieldInfo.Type == SPFieldType.DateTime)
                            {
                                // Date values of the current item are converted to UTC; values
                                // read from older versions are not converted.
                                fieldValue.Value = BRIRERELHelper.LocalTimeToUTC(context.Web, (DateTime)sourceValue);
                            }
                        }

                        element.Fields.Add(fieldValue);
                    }
                    catch (ArgumentException)
                    {
                        // Ignore field error
                    }
                }
            }

            private void ExportFields(
                ExportContext context,
                SPListItemVersion version,
                BRIRERELListItemVersionElement element)
            {
                foreach (BRIRERELFieldElement field in context.ListElement.Fields)
                {
                    try
                    {
                        BRIRERELFieldValueElement fieldValue;
                        // Older versions are read by field name, not by id.
                        object sourceValue = version[field.Name];
                        if (sourceValue == null || sourceValue.ToString() == string.Empty)
                        {
                            fieldValue = new BRIRERELFieldValueElement(field.Id, field.Name, null);
                        }
                        else
                        {
                            SPField fieldInfo = context.List.Fields.GetFieldByInternalName(field.Name);
                            fieldValue = this.ExportFieldValue(context, version, fieldInfo, sourceValue);
                        }

                        element.Fields.Add(fieldValue);
                    }
                    catch (ArgumentException)
                    {
                        // Ignore field error
                    }
                }
            }

            private void ExportProperties(ExportContext context, SPListItem sourceItem, BRIRERELListItemElement element)
            {
                AldaTec.Collections.StringList fieldNames = null;
                foreach (DictionaryEntry entry in sourceItem.Properties)
                {
                    string name = entry.Key.ToString();
                    object value = entry.Value;
                    if (this.Settings.ExcludeProperty(name, value)) continue;

                    if (name.Equals("snapshots")
                        && Settings.IncludeVersions != BRIRERELIncludeVersions.All)
                    {
                        continue;
                    }

                    if (value == null || value.ToString() == string.Empty) continue;

                    // Field names are gathered once, from all exported versions, leaving out names
                    // containing _dlc_DocId so that property stays.
                    if (fieldNames == null)
                    {
                        fieldNames = new AldaTec.Collections.StringList();
                        foreach (BRIRERELListItemVersionElement version in element.Versions)
                        {
                            foreach (BRIRERELFieldValueElement fieldValue in version.Fields)
                            {
                                if (!fieldNames.Contains(fieldValue.Name) && !fieldValue.Name.Contains("_dlc_DocId"))
                                {
                                    fieldNames.Add(fieldValue.Name);
                                }
                            }
                        }
                    }

                    if (fieldNames.Contains(name)) continue;
                    // Properties named after a field are skipped directly or with spaces encoded:
                    // My Field matches the field name My_x0020_Field.
                    if (fieldNames.Contains(name.Replace(" ", "_x0020_"))) continue;

                    var property = new BRIRERELPropertyElement
                    {
                        Name = name,
                        Value = value
                    };

                    element.Properties.Add(property);
                }
            }

            private BRIRERELFieldValueElement ExportFieldValue(
                ExportContext context,
                SPListItemVersion version,
                SPField field,
                object sourceValue)
            {
                // The raw value is kept by default; user fields only add principal placeholders,
                // and long text may move into a content file.
                var value = new BRIRERELFieldValueElement(field.Id)
                {
                    Name = field.InternalName,
                    Value = sourceValue
                };

                // Field kinds are told apart by the exact runtime type name, as in ExportField.
                string fieldType = field.GetType().FullName;
                if (fieldType == "Microsoft.SharePoint.SPFieldUser")
                {
                    string testType = sourceValue.GetType().Name;
                    switch (testType)
                    {
                        case "String":
                            // String user values look like 5;#First;#12;#Second; after splitting
                            // on ;# the ids sit at even positions, giving 5 and 12.
                            string[] values = AldaTec.Extensions.StringExtensions.Split((string)sourceValue, ";#", StringSplitOptions.RemoveEmptyEntries);
                            for (int index = 0; index < values.Length; index += 2)
                            {
                                int id;
                                // Entries that are not numbers are ignored.
                                if (int.TryParse(values[index], out id))
                                {
                                    this.ExportPrincipal(context, id);
                                }
                            }

                            break;
                        case "SPGroup":
                            var group = (SPGroup)sourceValue;
                            this.ExportGroup(context, group.ID);
                            break;
                        case "SPUser":
                            var user = (SPUser)sourceValue;
                            this.ExportUser(context, user.ID);
                            break;
                        case "SPFieldUserValue":
                            var userValue = (SPFieldUserValue)sourceValue;
                            this.ExportPrincipal(context, userValue.LookupId);
                            break;
                        case "SPFieldUserValueCollection":
                            foreach (SPFieldUserValue uv in (SPFieldUserValueCollection)sourceValue)
                            {
                                this.ExportPrincipal(context, uv.LookupId);
                            }

                            break;
                    }
                }
                else if (fieldType == "Microsoft.SharePoint.SPBusinessDataField")
                {
                    // Business data values are exported as they are
                }
                else
                {
                    var text = sourceValue as string;
                    if (text != null && text.Length > 200)
                    {
                        // Strings longer than 200 characters go to a content file: a 201-character
                        // value keeps only its key in Content and a null Value, while a
                        // 200-character value stays inline.
                        value.Content = this.ExportContentString(text);
                        value.Value = null;
                    }
                }

                return value;
            }

            private void ExportPrincipal(ExportContext context, int id)
            {
                // An id is looked up as a user first and only then as a group; both lookups are
                // cached per site.
                SPUser user = this.GetUser(context.Web, id);
                if (user != null)
                {
                    // A matching user or group is recorded as a placeholder on the context's site
                    // model.
                    this.ExportUser(context.SiteElement, user.ID);
                    return;
                }

                SPGroup group = this.GetGroup(context.Web, id);
                if (group != null)
                {
                    this.ExportGroup(context.SiteElement, group.ID);
                }
            }

            private void ExportUser(ExportContext context, int id)
            {
                // Records the user on the context's site model.
                this.ExportUser(context.SiteElement, id);
            }

            /// <summary>
            /// Placeholders only carry the id with an empty login. ExportUser(BRIRERELSiteElement) fills
            /// them in at the end of the run. Ids of zero or less and the fixed id 1073741823 are
            /// never recorded.
            /// </summary>
            private void ExportUser(BRIRERELSiteElement model, int id)
            {
                if (id <= 0 || id == 1073741823)
                {
                    return;
                }

                if (!model.Users.Contains(id))
                {
                    model.Users.Add(new BRIRERELUserElement(id, ""));
                }
            }

            private void ExportGroup(ExportContext context, int id)
            {
                this.ExportGroup(context.SiteElement, id);
            }

            private void ExportGroup(BRIRERELSiteElement model, int id)
            {
                // Placeholder with an empty name; ExportGroup(BRIRERELSiteElement) fills it in at
                // the end of the run.
                if (!model.Groups.Contains(id))
                {
                    model.Groups.Add(new BRIRERELGroupElement(id, ""));
                }
            }

            private void ExportUser(BRIRERELDeploymentManifest options)
            {
                // Fills the user placeholders of every site in the manifest, dependency sites
                // included.
                foreach (BRIRERELSiteElement site in options.Sites)
                {
                    this.ExportUser(site);
                }
            }

            private void ExportUser(BRIRERELSiteElement model)
            {
                // The site is opened only when the first placeholder is met and disposed in
                // finally; sites without placeholders are never opened.
                SPSite site = null;
                SPUserCollection allUsers = null;
                try
                {
                    foreach (BRIRERELUserElement user in model.Users)
                    {
                        // Entries with a login came from ExportSiteUsers and are already complete.
                        if (string.IsNullOrEmpty(user.Login))
                        {
                            if (site == null)
                            {
                                // The site is reopened from the model's server url through
                                // ResolveUrl and OpenSite.
                                var urlPath = ResolveUrl(model.ServerUrl);
                                site = this.OpenSite(urlPath.ToString());
                                allUsers = site.RootWeb.AllUsers;
                            }

                            try
                            {
                                SPUser sourceUser = allUsers.GetByID(user.IntId);
                                // An id with no matching user in AllUsers stays as a placeholder.
                                if (sourceUser == null)
                                {
                                    continue;
                                }

                                this.log.Debug("Exporting user '{0}'", sourceUser.LoginName);
                                user.Login = sourceUser.LoginName;
                                user.Name = sourceUser.Name;
                                user.SiteAdmin = sourceUser.IsSiteAdmin;
                                user.Email = sourceUser.Email;
                                user.DomainGroup = sourceUser.IsDomainGroup;

                                // Each completed user is signalled, without being kept in the
                                // export map.
                                this.ExportElementReady(user, false);
                            }
                            catch (SPException ex)
                            {
                                // The warning is signalled before the HaltOnWarning check, so a
                                // halting run still reports it.
                                SignalWarning(user, ex.Message, null);
                                if (Settings.HaltOnWarning)
                                {
                                    throw new BRIRERELExportException(ex.Message, ex);
                                }

                                this.log.Warn(ex.Message);
                            }
                        }
                    }
                }
                finally
                {
                    if (site != null)
                    {
                        site.Dispose();
                    }
                }
            }

            private void ExportGroup(BRIRERELDeploymentManifest options)
            {
                // Fills the group placeholders of every site in the manifest.
                foreach (BRIRERELSiteElement site in options.Sites)
                {
                    ExportGroup(site);
                }
            }

            private void ExportGroup(BRIRERELSiteElement model)
            {
                SPSite site = null;
                SPGroupCollection allGroups = null;
                try
                {
                    foreach (BRIRERELGroupElement group in model.Groups)
                    {
                        // An empty name marks a group placeholder added by
                        // ExportGroup(BRIRERELSiteElement, int). Groups exported by ExportSiteGroups
                        // already have a name.
                        if (string.IsNullOrEmpty(group.Name))
                        {
                            if (site == null)
                            {
                                var urlPath = ResolveUrl(model.ServerUrl);
                                site = this.OpenSite(urlPath.ToString());
                                // Groups are read from the root web's site groups of the reopened
                                // site.
                                allGroups = site.RootWeb.SiteGroups;
                            }

                            try
                            {
                                SPGroup sourceGroup = allGroups.GetByID(group.IntId);
                                // An id with no matching group stays as a placeholder.
                                if (sourceGroup == null)
                                {
                                    continue;
                                }

                                this.log.Debug("Exporting group '{0}'", sourceGroup.Name);
                                group.Name = sourceGroup.Name;
                                group.Description = sourceGroup.Description;
                                group.AllowMembersEditMembership = sourceGroup.AllowMembersEditMembership;
                                group.AllowRequestToJoinLeave = sourceGroup.AllowRequestToJoinLeave;
                                group.AutoAcceptRequestToJoinLeave = sourceGroup.AutoAcceptRequestToJoinLeave;
                                group.OnlyAllowMembersViewMembership = sourceGroup.OnlyAllowMembersViewMembership;
                                group.RequestToJoinLeaveEmail = sourceGroup.RequestToJoinLeaveEmailSetting;
                                SPMember owner = sourceGroup.Owner;
                                // A user owner is also recorded as a user placeholder; a group
                                // owner only stores its id.
                                if (owner != null && owner is SPUser)
                                {
                                    var user = owner as SPUser;
                                    this.ExportUser(model, user.ID);
                                    group.Owner = user.ID;
                                    group.OwnerIsUser = true;
                                }
                                else if (owner != null && owner is SPGroup)
                                {
                                    var theGroup = owner as SPGroup;
                                    group.Owner = theGroup.ID;
                                    group.OwnerIsUser = false;
                                }

                                // Each member is recorded as a user placeholder, which is why
                                // groups are filled before users.
                                foreach (SPUser user in sourceGroup.Users)
                                {
                                    this.ExportUser(model, user.ID);
                                    group.Members.Add(new BRIRERELMemberElement(user.ID));
                                }

                                // Each completed group is signalled, without being kept in the
                                // export map.
                                this.ExportElementReady(group, false);
                            }
                            catch (SPException ex)
                            {
                                // With HaltOnWarning the SharePoint error stops the run; otherwise
                                // the group stays a placeholder.
                                SignalWarning(group, ex.Message, null);
                                if (Settings.HaltOnWarning)
                                {
                                    throw new BRIRERELExportException(ex.Message, ex);
                                }
                            }
                        }
                    }
                }
                finally
                {
                    if (site != null)
                    {
                        site.Dispose();
                    }
                }
            }

            private SPUser GetUser(SPWeb web, int id)
            {
                SPUser user;
                if (this.userMap.TryGetValue(id, out user))
                {
                    return user;
                }

                // A missing user gives null, which is cached too.
                user = web.SiteUsers.TryGetByID(id);
                this.userMap.Add(id, user);
                return user;
            }

            private SPGroup GetGroup(SPWeb web, int id)
            {
                SPGroup group;
                if (this.groupMap.TryGetValue(id, out group))
                {
                    return group;
                }

                // A missing group gives null, which is cached too.
                group = web.SiteGroups.TryGetByID(id);
                this.groupMap.Add(id, group);
                return group;
            }

            private void ExportFields(ExportContext context, SPFieldCollection source, BRIRERELFieldElementCollection target)
            {
                foreach (SPField field in source)
                {
                    // Excluded fields are skipped through the property-exclusion rule on their
                    // internal name.
                    if (this.ExcludeField(field)) continue;

                    BRIRERELFieldElementCollection exFields = this.ExportField(context, field);
                    // Types that produce no elements are logged at debug level and left out.
                    if (exFields.Count > 0)
                    {
                        target.AddRange(exFields);
                    }
                    else
                    {
                        string message =
                            $"Ignoring unsupported field type [{field.Type},{field.GetType().FullName}]";

                        this.log.Debug(message);
                    }
                }
            }

            private BRIRERELFieldElementCollection ExportField(ExportContext context, SPField field)
            {
                var cf = new BRIRERELFieldElementCollection();

                // The exact runtime type name picks the branch; a type deriving from one of these
                // falls to the default branch.
                string fieldType = field.GetType().FullName;
                switch (fieldType)
                {
                    // All-day event fields are exported as Boolean fields.
                    case "Microsoft.SharePoint.SPFieldAllDayEvent":
                    case "Microsoft.SharePoint.SPFieldBoolean":
                        cf.Add(new BRIRERELFieldBooleanElement((SPFieldBoolean)field));
                        break;
                    case "Microsoft.SharePoint.SPFieldCalculated":
                        cf.Add(new BRIRERELFieldCalculatedElement((SPFieldCalculated)field));
                        break;
                    case "Microsoft.SharePoint.SPFieldChoice":
                        cf.Add(new BRIRERELFieldChoiceElement((SPFieldChoice)field));
                        break;
                    case "Microsoft.SharePoint.SPFieldComputed":
                        cf.Add(new BRIRERELFieldComputedElement((SPFieldComputed)field));
                        break;
                    case "Microsoft.SharePoint.SPFieldCurrency":
                        cf.Add(new BRIRERELFieldCurrencyElement((SPFieldCurrency)field));
                        break;
                    case "Microsoft.SharePoint.SPFieldDateTime":
                        cf.Add(new BRIRERELFieldDateTimeElement((SPFieldDateTime)field));
                        break;
                    case "Microsoft.SharePoint.SPFieldGuid":
                        cf.Add(new BRIRERELFieldGuidElement((SPFieldGuid)field));
                        break;
                    case "Microsoft.SharePoint.SPFieldUrl":
                        cf.Add(new BRIRERELFieldUrlElement((SPFieldUrl)field));
                        break;
                    case "Microsoft.SharePoint.SPFieldNumber":
                        // SPFieldNumber backs both integer and decimal columns; the field's
                        // SPFieldType chooses the element.
                        if (field.Type == SPFieldType.Integer)
                        {
                            cf.Add(new BRIRERELFieldIntegerElement((SPFieldNumber)field));
                        }
                        else
                        {
                            cf.Add(new BRIRERELFieldNumberElement((SPFieldNumber)field));
                        }

                        break;
                    case "Microsoft.SharePoint.SPFieldText":
                        cf.Add(new BRIRERELFieldTextElement((SPFieldText)field));
                        break;
                    case "Microsoft.SharePoint.SPFieldMultiLineText":
                        cf.Add(new BRIRERELFieldMultiLineTextElement((SPFieldMultiLineText)field));
                        break;
                    case "Microsoft.SharePoint.SPFieldMultiChoice":
                        cf.Add(new BRIRERELFieldMultiChoiceElement((SPFieldMultiChoice)field));
                        break;
                    case "Microsoft.SharePoint.SPFieldLookup":
                        BRIRERELFieldLookupElement tmpEl = null;

                        var lookup = (SPFieldLookup)field;
                        var fieldLookup = new BRIRERELFieldLookupElement(lookup);
                        SPWeb lookupWeb = null;
                        try
                        {
                            // The context web is reused when the lookup points into it; any other
                            // web is opened by id and disposed in finally.
                            if (context.Web.ID == lookup.LookupWebId)
                            {
                                lookupWeb = context.Web;
                            }
                            else
                            {
                                lookupWeb = context.Site.OpenWeb(lookup.LookupWebId);
                            }

                            // Self lookups are kept as they are.
                            if ("Self".Equals(lookup.LookupList))
                            {
                                tmpEl = fieldLookup;
                            }
                            else if (!string.IsNullOrEmpty(lookup.LookupList))
                            {
                                // A list id is replaced by the target list's root folder url, so
                                // the reference no longer depends on the source list id.
                                var list = new Guid(lookup.LookupList);

                                SPList lookupList = lookupWeb.Lists[list];

                                fieldLookup.LookupList = lookupList.RootFolder.ServerRelativeUrl;
                                tmpEl = fieldLookup;
                            }
                        }
                        catch (FormatException)
                        {
                        }
                        catch (IOException)
                        {
                        }
                        catch (SPException)
                        {
                        }
                        finally
                        {
                            // Only a web opened here is disposed, never the context web.
                            if (lookupWeb != null && lookupWeb.ID != context.Web.ID)
                            {
                                lookupWeb.Dispose();
                            }
                        }

                        // Any failure above leaves no element, so the field is dropped with a
                        // debug message.
                        if (tmpEl != null)
                        {
                            cf.Add(tmpEl);
                        }
                        else
                        {
                            string message =
                                $"Ignoring the field '{lookup.InternalName}' because the referenced lookup list '{lookup.LookupList}' does not exist!";

                            this.log.Debug(message);
                        }

                        break;
                    case "Microsoft.SharePoint.SPFieldUser":
                        cf.Add(new BRIRERELFieldUserElement((SPFieldUser)field));
                        break;
                    case "Microsoft.SharePoint.SPBusinessDataField":
                        var bdf = (SPBusinessDataField)field;
                        cf.Add(new BRIRERELBusinessDataFieldElement(bdf));

                        // The related primary field and the secondary fields of a business data
                        // field are exported next to it, found in the context list.
                        SPField fBdcPrimaryField = context.List.Fields.TryGetField(bdf.RelatedField);
                        if (fBdcPrimaryField != null)
                        {
                            cf.AddRange(this.ExportField(context, fBdcPrimaryField));
                        }

                        // The related fields are named "<business data field>_x003a__x0020_<secondary field>"
                        var fBdcRelatedFielsNames = bdf.GetSecondaryFieldsNames();
                        if (fBdcRelatedFielsNames == null || fBdcRelatedFielsNames.Length == 0)
                        {
                            break;
                        }

                        foreach (string relatedFieldName in fBdcRelatedFielsNames)
                        {
                            // Secondary fields are looked up under the business data field's
                            // internal name, then _x003a__x0020_, then the secondary name.
                            string fFieldName2 = bdf.InternalName + "_x003a__x0020_" + relatedFieldName;
                            SPField fBdcSecondaryField = context.List.Fields.TryGetField(fFieldName2);
                            if (fBdcSecondaryField != null)
                            {
                                cf.AddRange(this.ExportField(context, fBdcSecondaryField));
                            }
                        }

                        break;
                    case "Microsoft.SharePoint.SPFieldRecurrence":
                        // Recurrence fields are exported as Boolean fields.
                        cf.Add(new BRIRERELFieldBooleanElement((SPFieldRecurrence)field));
                        break;
                    case "Microsoft.SharePoint.Taxonomy.TaxonomyField":
                        // The type name check guarantees a TaxonomyField, so the helper returns an
                        // element here.
                        cf.Add(ExportTaxonomyField(field));
                        break;
                    default:
                        // Any other type yields a custom element only for fields of type Invalid;
                        // the rest produce nothing and are logged by the caller.
                        if (field.Type == SPFieldType.Invalid)
                        {
                            cf.Add(new BRIRERELFieldCustomElement(field));
                        }

                        break;
                }

                return cf;
            }

            private static BRIRERELTaxonomyFieldElement ExportTaxonomyField(SPField field)
            {
                BRIRERELTaxonomyFieldElement customField = null;

                var taxField = field as TaxonomyField;
                if (taxField != null)
                {
                    customField = new BRIRERELTaxonomyFieldElement(taxField);
                }

                return customField;
            }

            private void ExportRoleAssignments(
                ExportContext context,
                SPRoleAssignmentCollection source,
                BRIRERELRoleAssignmentElementCollection target)
            {
                // Principals are recorded as placeholders for every assignment, but only
                // assignments with role bindings are kept.
                foreach (object obj in source)
                {
                    var model = new BRIRERELRoleAssignmentElement((SPRoleAssignment)obj);
                    if (model.Type == BRIRERELPrincipalType.Group)
                    {
                        this.ExportGroup(context, model.Principal);
                    }
                    else
                    {
                        this.ExportUser(context, model.Principal);
                    }

                    if (model.HasRoleDefinitionBindings)
                    {
                        target.Add(model);
                    }
                }
            }

            /// <summary>
            /// Gets the GetUserEffectivePermissions of the context user.
            /// </summary>
            /// <param name="web">The web instance</param>
            /// <returns>The GetUserEffectivePermissions of the context user</returns>
            private SPBasePermissions GetExportUserEffectivePermissions(SPWeb web)
            {
                try
                {
                    // Without a context user all permission bits are returned; otherwise the web's
                    // effective permissions for that login.
                    return string.IsNullOrEmpty(this.Settings.ContextUser)
                        ? (SPBasePermissions)long.MaxValue
                        : web.GetUserEffectivePermissions(this.Settings.ContextUser);
                }
                catch (SPException ex)
                {
                    throw new BRIRERELExportException(ex.Message, ex);
                }
            }

            /// <summary>
            /// Gets the GetUserEffectivePermissions of the context user. 
            /// </summary>
            /// <param name="list">The list instance</param>
            /// <returns>The GetUserEffectivePermissions of the context user</returns>
            private SPBasePermissions GetExportUserEffectivePermissions(SPList list)
            {
                try
                {
                    // Same as the web overload, read from the list.
                    return string.IsNullOrEmpty(this.Settings.ContextUser)
                        ? (SPBasePermissions)long.MaxValue
                        : list.GetUserEffectivePermissions(this.Settings.ContextUser);
                }
                catch (SPException ex)
                {
                    throw new BRIRERELExportException(ex.Message, ex);
                }
            }

            /// <summary>
            /// Gets the GetUserEffectivePermissions of the context user.
            /// </summary>
            /// <param name="item">The list item instance</param>
            /// <returns>The GetUserEffectivePermissions of the context user</returns>
            private SPBasePermissions GetUserEffectivePermissions(SPListItem item)
            {
                try
                {
                    // Same as the web overload, read from the item; the transformers call it for
                    // items with unique role assignments.
                    return string.IsNullOrEmpty(this.Settings.ContextUser)
                        ? (SPBasePermissions)long.MaxValue
                        : item.GetUserEffectivePermissions(this.Settings.ContextUser);
                }
                catch (SPException ex)
                {
                    throw new BRIRERELExportException(ex.Message, ex);
                }
            }

            private static void CheckWebAccess(SPWeb web, string currentUser)
            {
                // With no context user no check is made.
                if (string.IsNullOrEmpty(currentUser))
                {
                    return;
                }

                try
                {
                    // Open on the web is required; missing it or a SharePoint failure throws the
                    // same localized error, the latter with the cause.
                    if (!web.DoesUserHavePermissions(currentUser, SPBasePermissions.Open))
                    {
                        throw new BRIRERELExportException(LocalizationService.Instance.Format(
                            "BRIRERELExport_WebAccessError_Template",
                            currentUser,
                            web.ServerRelativeUrl));
                    }
                }
                catch (SPException ex)
                {
                    throw new BRIRERELExportException(
                        LocalizationService.Instance.Format(
                        "BRIRERELExport_WebAccessError_Template",
                        currentUser,
                        web.ServerRelativeUrl),
                        ex);
                }
            }

            private static void CheckListAccess(SPList list, SPUser currentUser)
            {
                try
                {
                    // Open on the list is required; callers pass a resolved user object rather
                    // than a login.
                    if (!list.DoesUserHavePermissions(currentUser, SPBasePermissions.Open))
                    {
                        throw new BRIRERELExportException(LocalizationService.Instance.Format(
                            "BRIRERELExport_ListAccessError_Template",
                            currentUser.LoginName,
                            list.RootFolder.ServerRelativeUrl));
                    }
                }
                catch (SPException ex)
                {
                    throw new BRIRERELExportException(
                        LocalizationService.Instance.Format(
                        "BRIRERELExport_ListAccessError_Template",
                            currentUser.LoginName,
                            list.RootFolder.ServerRelativeUrl),
                        ex);
                }
            }

            private SPBasePermissions CheckFolderAccess(SPWeb web, SPFolder folder)
            {
                // Without a context user all bits are returned and nothing is checked.
                if (string.IsNullOrEmpty(this.Settings.ContextUser))
                {
                    return (SPBasePermissions)long.MaxValue;
                }

                return CheckFolderAccess(web, folder, this.Settings.ContextUser);
            }

            private SPBasePermissions CheckFolderAccess(SPWeb web, SPFolder folder, string userName)
            {
                // Item permissions are used when the folder has an item, otherwise web
                // permissions.
                SPBasePermissions permissions = folder.Item != null
                    ? folder.Item.GetUserEffectivePermissions(userName)
                    : web.GetUserEffectivePermissions(userName);

                // ViewListItems is always required, together with the extra bits from
                // RequiredUserItemItemPermissions.
                var requiredPermissions = (SPBasePermissions)((ulong)SPBasePermissions.ViewListItems | this.Settings.RequiredUserItemItemPermissions);
                if ((permissions & requiredPermissions) != requiredPermissions)
                {
                    string errorMsg = LocalizationService.Instance.Format("BRIRERELExport_FolderAccessError_Template", userName, folder.ServerRelativeUrl);
                    throw new BRIRERELExportException(AccessDeniedErrorCode, errorMsg);
                }

                return permissions;
            }

            private SPBasePermissions CheckFileAccess(SPWeb web, SPFile file)
            {
                // Without a context user all bits are returned and nothing is checked.
                if (string.IsNullOrEmpty(this.Settings.ContextUser))
                {
                    return (SPBasePermissions)long.MaxValue;
                }

                return this.CheckFileAccess(web, file, this.Settings.ContextUser);
            }

            private SPBasePermissions CheckFileAccess(SPWeb web, SPFile file, string userName)
            {
                try
                {
                    SPBasePermissions effectivePermissions;
                    // Library files must meet the required permissions for their item; other files
                    // only return the web's effective permissions.
                    if (file.InDocumentLibrary)
                    {
                        SPList list = file.DocumentLibrary;
                        SPListItem item = file.Item;

                        effectivePermissions = item.GetUserEffectivePermissions(userName);

                        // GetContextUser returns null when the login cannot be resolved.
                        SPBasePermissions requiredPermissions = this.GetRequiredPermissions(this.GetContextUser(web), list, item);
                        if ((requiredPermissions & effectivePermissions) != requiredPermissions)
                        {
                            string errorMsg = LocalizationService.Instance.Format("BRIRERELExport_FileAccessError_Template", userName, file.ServerRelativeUrl);
                            throw new BRIRERELExportException(AccessDeniedErrorCode, errorMsg);
                        }
                    }
                    else
                    {
                        effectivePermissions = web.GetUserEffectivePermissions(userName);
                    }

                    return effectivePermissions;
                }
                catch (SPException ex)
                {
                    string errorMsg = LocalizationService.Instance.Format("BRIRERELExport_FileAccessError_Template", userName, file.ServerRelativeUrl);
                    // SharePoint failures use the access-failed code; the access-denied exception
                    // thrown inside the try is not an SPException and passes through unchanged.
                    throw new BRIRERELExportException(AccessFailedErrorCode, errorMsg, ex);
                }
            }

            private SPBasePermissions CheckItemAccess(SPWeb web, SPListItem item)
            {
                // Without a context user all bits are returned and nothing is checked.
                if (string.IsNullOrEmpty(this.Settings.ContextUser))
                {
                    return (SPBasePermissions)long.MaxValue;
                }

                return this.CheckItemAccess(web, item, this.Settings.ContextUser);
            }

            private SPBasePermissions CheckItemAccess(SPWeb web, SPListItem item, string userName)
            {
                try
                {
                    SPList list = item.ParentList;
                    SPBasePermissions effectivePermissions = item.GetUserEffectivePermissions(userName);
                    // The same required set as for library files: ViewListItems, the configured
                    // extra bits and whatever the list requires for this item.
                    SPBasePermissions requiredPermissions = this.GetRequiredPermissions(this.GetContextUser(web), list, item);
                    if ((effectivePermissions & requiredPermissions) != requiredPermissions)
                    {
                        string errorMsg = LocalizationService.Instance.Format("BRIRERELExport_ItemAccessError_Template", userName, item.Url);
                        throw new BRIRERELExportException(AccessDeniedErrorCode, errorMsg);
                    }

                    return effectivePermissions;
                }
                catch (SPException ex)
                {
                    string errorMsg = LocalizationService.Instance.Format("BRIRERELExport_ItemAccessError_Template", userName, item.Url);
                    throw new BRIRERELExportException(AccessFailedErrorCode, errorMsg, ex);
                }
            }

            /// <summary>
            /// Gets the permissions required by the context user to access the item.
            /// </summary>
            /// <param name="ctx">The context.</param>
            /// <param name="item">The SPListItem instance.</param>
            /// <returns>The permissions required to access the item.</returns>
            private SPBasePermissions GetRequiredPermissions(ExportContext ctx, SPListItem item)
            {
                // Takes the user and list from the context; the file and item transformers use
                // this overload.
                return this.GetRequiredPermissions(ctx.User, ctx.List, item);
            }

            private SPBasePermissions GetRequiredPermissions(SPUser user, SPList list, SPListItem item)
            {
                // The three sources are combined with a bitwise OR, so any single missing bit
                // fails the check.
                return (SPBasePermissions)((ulong)SPBasePermissions.ViewListItems
                    | this.Settings.RequiredUserItemItemPermissions
                    | (ulong)list.GetRequiredPermissionsToAccessItem(item, user));
            }

            private ExportItemState CheckExportItem(
                ExportContext ctx,
                SPListItem item,
                SPBasePermissions effectivePermissions,
                BRIRERELIncludeVersions includeVersions)
            {
                // Items are optional for files outside libraries; with no item the version is
                // always exported.
                if (item == null) return ExportItemState.Export;

                // _UIVersionString looks like 3.2; System.Version parses it to major 3, minor 2,
                // so any draft has a minor above zero.
                string itemVersion = item["_UIVersionString"] as string;
                if (string.IsNullOrEmpty(itemVersion)) return ExportItemState.Export;

                SPList list = ctx.List;
                var version = new Version(itemVersion);
                // A draft that is neither the user's own nor editable by them is hidden when minor
                // versions are on and drafts are not visible to readers.
                if (list.EnableMinorVersions
                    && list.DraftVersionVisibility != DraftVisibilityType.Reader
                    && version.Minor > 0
                    && !item.IsAuthor(ctx.User)
                    && (effectivePermissions & SPBasePermissions.EditListItems) == 0)
                {
                    return ExportItemState.ExportAsLatest;
                }

                // An unapproved item on a moderated list is hidden when its drafts are limited to
                // authors and the user cannot edit, or limited to approvers and the user cannot
                // approve.
                if (list.EnableModeration
                    && list.DraftVersionVisibility != DraftVisibilityType.Reader
                    && item.ModerationInformation.Status != SPModerationStatusType.Approved
                    && !item.IsAuthor(ctx.User))
                {
                    // If the version is visible to the user; check the project properties
                    if (list.DraftVersionVisibility == DraftVisibilityType.Author
                        && (effectivePermissions & SPBasePermissions.EditListItems) == 0)
                    {
                        return ExportItemState.ExportAsLatest;
                    }

                    if (list.DraftVersionVisibility == DraftVisibilityType.Approver
                        && (effectivePermissions & SPBasePermissions.ApproveItems) == 0)
                    {
                        return ExportItemState.ExportAsLatest;
                    }
                }

                // Minor versions are dropped under AllMajor and PublishedVersion: 2.1 under
                // AllMajor is dropped, 2.1 under All is exported if visible.
                if (version.Minor > 0 && includeVersions == BRIRERELIncludeVersions.AllMajor)
                {
                    return ExportItemState.DroppedDueToMinorLevelVersion;
                }

                if (version.Minor > 0 && includeVersions == BRIRERELIncludeVersions.PublishedVersion)
                {
                    return ExportItemState.DroppedDueToMinorLevelVersion;
                }

                return ExportItemState.Export;
            }

            private ExportItemState CheckExportItem(
                ExportContext ctx,
                SPListItemVersion version,
                SPBasePermissions effectivePermissions,
                BRIRERELIncludeVersions includeVersions)
            {
                SPList list = ctx.List;
                // The version label is parsed like _UIVersionString, so 2.0 has minor 0 and 2.1
                // has minor 1.
                var ver = new Version(version.VersionLabel);
                if (list.EnableMinorVersions
                    && list.DraftVersionVisibility != DraftVisibilityType.Reader
                    && ver.Minor > 0
                    && !version.IsEditor(ctx.User)
                    && (effectivePermissions & SPBasePermissions.EditListItems) == 0)
                {
                    return ExportItemState.ExportAsLatest;
                }

                if (list.EnableModeration
                    && list.DraftVersionVisibility != DraftVisibilityType.Reader
                    && !version.IsEditor(ctx.User))
                {
                    var moderationStatus = SPModerationStatusType.Approved;
                    // The moderation status is read from the version's text value; missing or
                    // non-numeric text counts as approved.
                    string moderationStatusText = version["_ModerationStatus"] as string;
                    int value;
                    if (moderationStatusText != null && int.TryParse(
                              moderationStatusText, out value))
                    {
                        moderationStatus = (SPModerationStatusType)value;
                    }

                    if (moderationStatus != SPModerationStatusType.Approved)
                    {
                        // If the version is visible to the user; check the project properties
                        if (list.DraftVersionVisibility == DraftVisibilityType.Author
                            && (effectivePermissions & SPBasePermissions.EditListItems) == 0)
                        {
                            return ExportItemState.ExportAsLatest;
                        }

                        if (list.DraftVersionVisibility == DraftVisibilityType.Approver
                            && (effectivePermissions & SPBasePermissions.ApproveItems) == 0)
                        {
                            return ExportItemState.ExportAsLatest;
                        }
                    }
                }

                // Same minor-version drops as for current items.
                if (ver.Minor > 0 && includeVersions == BRIRERELIncludeVersions.AllMajor)
                {
                    return ExportItemState.DroppedDueToMinorLevelVersion;
                }

                if (ver.Minor > 0 && includeVersions == BRIRERELIncludeVersions.PublishedVersion)
                {
                    return ExportItemState.DroppedDueToMinorLevelVersion;
                }

                return ExportItemState.Export;
            }

            #endregion

            #region Element Operations

            private void ExportElementReady(Guid id, BRIRERELObjectType type, string url)
            {
                // Root elements record the id, type and url of each requested object and are not
                // stored in the export map.
                this.SignalElementReady(new BRIRERELRootElement(id, type, url));
            }

            private void ExportElementReady(BRIRERELDeploymentElement element, bool keepElement)
            {
                // The first send of an id decides what is stored; later sends do not replace it,
                // e.g. a dependency site stays stored even if the site is signalled again.
                if (!this.exportMap.ContainsKey(element.ElementId))
                {
                    if (keepElement)
                    {
                        this.exportMap.Add(element.ElementId, element);
                    }
                    else
                    {
                        // An empty string marks the id as exported without keeping the element.
                        this.exportMap.Add(element.ElementId, string.Empty);
                    }
                }

                // The element reaches the handler before the statistics are updated, and every
                // send is counted again, even for an id already in the map.
                this.SignalElementReady(element);
                element.Accept(this.updateStatisticsVisitor, this.manifest);
            }

            #endregion

            #region Field Operations

            private bool ExcludeField(SPField field)
            {
                // A field is excluded when the property rule rejects its internal name with a null
                // value.
                return this.Settings.ExcludeProperty(field.InternalName, null);
            }

            #endregion
            #region Resource Managment

            /// <summary>
            /// Clears the cache used for resolving the user model.
            /// </summary>
            private void ClearCaches()
            {
                // Only the user and group lookup caches are cleared.
                this.userMap.Clear();
                this.groupMap.Clear();
            }

            private AldaTec.Common.Url ResolveUrl(string url)
            {
                // /sites/a is joined to WebApplicationUrl; anything not starting with a slash
                // throws ArgumentException.
                if (url.StartsWith("/"))
                {
                    return new AldaTec.Common.Url(AldaTec.Common.Url.Combine(this.Settings.WebApplicationUrl, url));
                }

                throw new ArgumentException("Url must be relative and start with a /", "url");
            }

            [SuppressMessage("SPCAF.Rules.MemoryDisposalGroup", "SPC110201:DisposeCreatedSPSiteObject", Justification = "By design for performance reasons - SPSite object disposed later by the caller")]
            private SPSite OpenSite(string url)
            {
                // The site is opened as the current user and, when that is not the system account
                // and one can be found, reopened with the system account's token; the caller
                // disposes the returned site.
                this.log.Debug("Creating new SPSite for '{0}'", url);
                var site = new SPSite(url);
                if (!site.UserToken.IsSystemAccount)
                {
                    SPUser systemAccount = site.TryGetSystemAccount();
                    if (systemAccount != null)
                    {
                        this.log.Debug("Creating new SPSite as SystemAccount for '{0}'", url);
                        SPUserToken token = systemAccount.UserToken;
                        // The first site object is disposed before being replaced.
                        site.Dispose();
                        site = new SPSite(url, token);
                    }
                    else
                    {
                        // Without a system account the site stays open as the current user and the
                        // login is logged, or NULL when there is none.
                        SPUser currentUser = site.RootWeb.CurrentUser;
                        string loginName = currentUser != null ? currentUser.LoginName : "NULL";
                        this.log.Debug("Failed to get SystemAccount as '{0}'", loginName);
                    }
                }

                return site;
            }

            [SuppressMessage("SPCAF.Rules.MemoryDisposalGroup", "SPC110201:DisposeCreatedSPSiteObject", Justification = "By design for performance reasons - SPSite object disposed later by the caller")]
            private SPSite OpenSite(Guid siteId)
            {
                // Same system-account rule as the url overload, for a site id.
                this.log.Debug("Creating new SPSite as SystemAccount for '{0}'", siteId);
                var site = new SPSite(siteId);
                if (!site.UserToken.IsSystemAccount)
                {
                    SPUser systemAccount = site.TryGetSystemAccount();
                    if (systemAccount != null)
                    {
                        SPUserToken token = systemAccount.UserToken;
                        site.Dispose();
                        site = new SPSite(siteId, token);
                    }
                    else
                    {
                        SPUser currentUser = site.RootWeb.CurrentUser;
                        string loginName = currentUser != null ? currentUser.LoginName : "NULL";
                        this.log.Debug("Failed to get SystemAccount as '{0}'", loginName);
                    }
                }

                return site;
            }

            private SPUser GetContextUser(SPWeb web)
            {
                SPUser user = null;
                SPSite site = web.Site;
                // Without a configured context user null is returned at once, without touching the
                // cache.
                string contextUser = this.Settings.ContextUser;
                if (!string.IsNullOrEmpty(contextUser))
                {
                    // The key joins the site id and login, so the same login is resolved once per
                    // site collection.
                    string key = string.Concat(site.ID, contextUser);
                    if (!this.userObjectMap.TryGetValue(key, out user))
                    {
                        SPWeb rootWeb = null;
                        try
                        {
                            // Web is dereferenced through web.Site above, so the first branch is
                            // the one normally taken.
                            if (web != null)
                            {
                                user = web.AllUsers[contextUser];
                            }
                            else
                            {
                                rootWeb = site.OpenWeb(site.ServerRelativeUrl);
                                user = rootWeb.AllUsers[contextUser];
                            }

                            // Only successful lookups are cached; after a failure the lookup is
                            // tried again on the next call.
                            this.userObjectMap.Add(key, user);
                        }
                        catch (ArgumentException ex)
                        {
                            // Argument and SharePoint errors become a logged warning and a warning
                            // signal, and the method returns null.
                            this.log.Warn(ex.Message, ex);
                            this.SignalWarning(null, ex.Message, null);
                        }
                        catch (SPException ex)
                        {
                            this.log.Warn(ex.Message, ex);
                            this.SignalWarning(null, ex.Message, null);
                        }
                        finally
                        {
                            if (rootWeb != null)
                            {
                                rootWeb.Dispose();
                            }
                        }
                    }
                }

                return user;
            }

            #endregion

            #region Visitors

            /// <summary>
            /// Counts sites, webs, lists, list items, folders and files as they are signalled;
            /// other element types leave the statistics unchanged.
            /// </summary>
            private sealed class StatisticsVisitor : BRIRERELDeploymentElementVisitorAdapter
            {
                private readonly BRIRERELDeploymentManifest manifest;

                internal StatisticsVisitor(BRIRERELDeploymentManifest manifest)
                {
                    this.manifest = manifest;
                }

                public override void Visit(BRIRERELSiteElement site, object context)
                {
                    // Dependency sites count like fully exported ones.
                    this.manifest.Statistics.Sites++;
                }

                public override void Visit(BRIRERELWebElement web, object context)
                {
                    this.manifest.Statistics.Webs++;
                }

                public override void Visit(BRIRERELListElement list, object context)
                {
                    this.manifest.Statistics.Lists++;
                }

                public override void Visit(BRIRERELListItemElement item, object context)
                {
                    this.manifest.Statistics.ListItems++;
                }

                public override void Visit(BRIRERELFolderElement folder, object context)
                {
                    this.manifest.Statistics.Folders++;
                }

                public override void Visit(BRIRERELFileElement file, object context)
                {
                    this.manifest.Statistics.Files++;
                }
            }

            /// <summary>
            /// Transforms the SPList content to BRIREREL objects
            /// </summary>
            private sealed class ExportFolderTransformer
            {
                /// <summary>
                /// Callback for list folder enumeration in ExportFolder: exports each folder item's
                /// folder with subfolders.
                /// </summary>
                private readonly ExportProcessor processor;

                private readonly ExportContext context;

                internal ExportFolderTransformer(ExportProcessor processor, ExportContext context)
                {
                    this.processor = processor;
                    this.context = context;
                }

                internal bool Process(SPListItem item)
                {
                    // Returns false once a cancel is requested; otherwise true, including for
                    // skipped items.
                    if (this.processor.CancelRequested)
                    {
                        return false;
                    }

                    SPFolder folder = item.Folder;
                    // Items that are not folders are skipped.
                    if (folder == null)
                    {
                        return true;
                    }

                    if (folder.Name == "_t" || folder.Name == "_w")
                    {
                        // Skip _t and _w folders
                        return true;
                    }

                    // Exported as an ordinary folder with descending on, so the enumeration
                    // reaches nested folders through the recursion.
                    this.processor.ExportFolder(this.context, folder, false);
                    return true;
                }
            }

            /// <summary>
            /// Transforms the SPList content to BRIREREL objects
            /// </summary>
            private sealed class ExportListFolderTransformer
            {
                /// <summary>
                /// Callback for ExportListFolders: exports each visible folder item and recurses
                /// into the folder.
                /// </summary>
                private readonly ExportProcessor processor;

                private readonly ExportContext context;

                internal ExportListFolderTransformer(ExportProcessor processor, ExportContext context)
                {
                    this.processor = processor;
                    this.context = context;
                }

                /// <summary>
                /// Permissions of the parent folder, used for items that inherit permissions.
                /// </summary>
                public SPBasePermissions Permissions { get; set; }

                internal bool Process(SPListItem sourceItem)
                {
                    if (this.processor.CancelRequested)
                    {
                        return false;
                    }

                    SPFolder folder = sourceItem.Folder;
                    if (folder == null)
                    {
                        return true;
                    }

                    // Items with unique role assignments are re-checked for the context user;
                    // others use the parent folder's permissions.
                    SPBasePermissions effectivePermissions = sourceItem.HasUniqueRoleAssignments
                                         ? this.processor.GetUserEffectivePermissions(sourceItem)
                                         : this.Permissions;
                    // Without ViewListItems the folder and its subtree are skipped.
                    if ((effectivePermissions & SPBasePermissions.ViewListItems) == 0)
                    {
                        return true;
                    }

                    this.processor.log.Debug("Exporting list folder '{0}'", sourceItem.Url);

                    // The folder model comes from the list item, so author and editor ids are
                    // available.
                    var exFolder = new BRIRERELFolderElement(this.context.List, sourceItem);

                    this.processor.ExportUser(this.context, exFolder.Author);
                    this.processor.ExportUser(this.context, exFolder.Editor);

                    // Cleared before the item export; if the item has no visible version the web
                    // model stays without folders.
                    this.context.WebElement.Folders.Clear();
                    // The folder is signalled and descended only when its list item had at least
                    // one visible version.
                    if (this.processor.ExportListItem(
                            this.context,
                            sourceItem,
                            effectivePermissions,
                            this.processor.Settings.IncludeVersions))
                    {
                        this.context.WebElement.Folders.Add(exFolder);
                        this.processor.ExportElementReady(exFolder, false);
                        this.processor.SignalFolderProgress();
                        // Recursion continues into this folder with the same transformer logic.
                        this.processor.ExportListFolders(this.context, folder);
                    }

                    return true;
                }
            }

            /// <summary>
            /// Iterates the folder files
            /// </summary>
            private sealed class ExportFileTransformer
            {
                /// <summary>
                /// Callback for library folders in ExportFiles: exports each item's file and then
                /// the item.
                /// </summary>
                private readonly ExportProcessor processor;

                private readonly ExportContext context;

                public ExportFileTransformer(ExportProcessor processor, ExportContext context)
                {
                    this.processor = processor;
                    this.context = context;
                }

                /// <summary>
                /// Parent folder permissions, used for items that inherit permissions.
                /// </summary>
                public SPBasePermissions Permissions { get; set; }

                public bool Process(SPListItem sourceItem)
                {
                    if (this.processor.CancelRequested)
                    {
                        return false;
                    }

                    // Skip list folders
                    SPFile file = sourceItem.File;
                    // Items without a file, such as folders, are skipped here; folders are reached
                    // through ProcessFolder.
                    if (file == null)
                    {
                        return true;
                    }

                    SPBasePermissions effectivePermissions = sourceItem.HasUniqueRoleAssignments
                                         ? this.processor.GetUserEffectivePermissions(sourceItem)
                                         : this.Permissions;

                    // The full required set is checked, not just ViewListItems; a file failing it
                    // is skipped with a debug message.
                    SPBasePermissions requiredPermissions = this.processor.GetRequiredPermissions(this.context, sourceItem);
                    if ((effectivePermissions & requiredPermissions) != requiredPermissions)
                    {
                        this.processor.log.Debug(
                            "Skipping file '{0}'. The user '{1}' does not have sufficient access to it",
                            file.ServerRelativeUrl,
                            this.processor.Settings.ContextUser);

                        return true;
                    }

                    // Create item element
                    if (file != null)
                    {
                        this.processor.ExportFile(
                            this.context,
                            file,
                            sourceItem,
                            effectivePermissions,
                            this.processor.Settings.IncludeVersions);
                    }

                    // The list item follows its file, with the same permissions and version
                    // setting.
                    this.processor.ExportListItem(
                        this.context,
                        sourceItem,
                        effectivePermissions,
                        this.processor.Settings.IncludeVersions);

                    return true;
                }

                /// <summary>
                /// Called for each subfolder; a visible folder is walked through ExportFiles, which
                /// builds a new transformer for it.
                /// </summary>
                public bool ProcessFolder(SPListItem item)
                {
                    if (this.processor.CancelRequested)
                    {
                        return false;
                    }

                    SPFolder folder = item.Folder;
                    if (folder == null)
                    {
                        return true;
                    }

                    SPBasePermissions effectivePermissions = item.HasUniqueRoleAssignments
                                         ? this.processor.GetUserEffectivePermissions(item)
                                         : this.Permissions;
                    // Only ViewListItems is needed to descend into a folder.
                    if ((effectivePermissions & SPBasePermissions.ViewListItems) == 0)
                    {
                        return true;
                    }

                    this.processor.ExportFiles(this.context, folder);
                    return true;
                }
            }

            /// <summary>
            /// Iterates the list items
            /// </summary>
            private sealed class ExportListItemTransformer
            {
                /// <summary>
                /// Callback for ExportListItems: exports each visible non-folder item and, when it
                /// has a file, the file before it.
                /// </summary>
                private readonly ExportProcessor processor;

                private readonly ExportContext context;

                public ExportListItemTransformer(ExportProcessor processor, ExportContext context)
                {
                    this.processor = processor;
                    this.context = context;
                }

                /// <summary>
                /// Parent folder permissions, used for items that inherit permissions.
                /// </summary>
                public SPBasePermissions Permissions { get; set; }

                public bool Process(SPListItem sourceItem)
                {
                    if (this.processor.CancelRequested)
                    {
                        return false;
                    }

                    SPBasePermissions effectivePermissions = sourceItem.HasUniqueRoleAssignments
                                         ? this.processor.GetUserEffectivePermissions(sourceItem)
                                         : this.Permissions;

                    // Items failing the required permissions are skipped with a debug message.
                    SPBasePermissions requiredPermissions = this.processor.GetRequiredPermissions(this.context, sourceItem);
                    if ((effectivePermissions & requiredPermissions) != requiredPermissions)
                    {
                        this.processor.log.Debug(
                            "Skipping item '{0}'. The user '{1}' does not have sufficient access to it",
                            sourceItem.Url,
                            this.processor.Settings.ContextUser);

                        return true;
                    }

                    BRIRERELIncludeVersions includeVersions = this.processor.Settings.IncludeVersions;
                    SPFile file = sourceItem.File;
                    // Folder items are not exported here; subfolders are reached through
                    // ProcessFolder.
                    if (sourceItem.FileSystemObjectType != SPFileSystemObjectType.Folder)
                    {
                        // Create item element
                        if (file != null)
                        {
                            // Items with a file export the file first, so the file element is
                            // signalled before the item.
                            this.processor.ExportFile(this.context, file, sourceItem, effectivePermissions, includeVersions);
                        }

                        this.processor.ExportListItem(this.context, sourceItem, effectivePermissions, includeVersions);
                    }

                    return true;
                }

                public bool ProcessFolder(SPListItem item)
                {
                    if (this.processor.CancelRequested)
                    {
                        return false;
                    }

                    SPFolder folder = item.Folder;
                    if (folder == null)
                    {
                        return true;
                    }

                    // Items with unique role assignments are re-checked; others inherit the parent
                    // folder's permissions.
                    SPBasePermissions effectivePermissions = item.HasUniqueRoleAssignments
                                         ? this.processor.GetUserEffectivePermissions(item)
                                         : this.Permissions;

                    // We're just interested in iterating the items here... we don't need to export the folder itself.
                    if ((effectivePermissions & SPBasePermissions.ViewListItems) == 0)
                    {
                        return true;
                    }

                    // Recurses into the folder with a new transformer whose permissions come from
                    // the folder's own item.
                    this.processor.ExportListItems(this.context, folder);
                    return true;
                }
            }

            #endregion
        }
    }
}
