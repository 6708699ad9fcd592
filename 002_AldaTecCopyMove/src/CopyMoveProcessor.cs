/*
 * Runs copy, move, export and import operations on SharePoint content as transactions held in a
 * static dictionary keyed by transaction ID. Each public operation wraps the caller's request in a
 * CopyItemTransaction or ListCopyTransaction. Transact initializes the application when needed and
 * checks the licence, then TransactLicensed registers a context built from a frozen copy of the
 * settings and starts it. The synchronous methods call GetResult at once, which removes the entry;
 * the Async variants return the ID so the caller can poll GetStatus and later collect the result.
 * Context events are re-raised through this processor's Progress, Completed and Aborted events,
 * and nested contexts build the processing package for each operation, with ItemIdentifier
 * resolving items by URL, numeric ID or unique ID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using AldaTec.Collections;
using AldaTec.Collections.Generic;
using AldaTec.Common;
using AldaTec.ComponentModel;
using AldaTec.Diagnostics;
using AldaTec.Licensing;
using AldaTec.Platform;
using AldaTec.Platform.Configuration;
using AldaTec.Platform.Deployment;
using AldaTec.Platform.Deployment.Model;
using AldaTec.Platform.Extensions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;

namespace AldaTec.CopyMove
{
	/// <summary>
	/// Implements a CopyMove processor
	/// </summary>
	/// <example>
	/// The following C# example demonstrates how to create a CopyMoveProcessor that performs a server-side copy when the user clicks on a button
	/// on the SharePoint site related to the page on which the code is executed.
	/// <code>
	/// protected void OnCopyClick(object sender, EventArgs args)
	/// {
	///		CopyMoveProcessor processor = new CopyMoveProcessor();
	///		CopyMoveItemTransaction transaction = new CopyMoveItemTransaction("http://server/source/page.aspx", "/destination");
	///		CopyMoveResult result = processor.Copy(transaction);
	/// }
	/// </code>
	/// </example>
	public sealed partial class CopyMoveProcessor
	{
		/// <summary>
		/// Occurs when the operation status changes.
		/// </summary>
		public event CopyMoveStatusEventHandler Progress;

		/// <summary>
		/// Occurs when the operation finishes in any state (success, warning, or error).
		/// </summary>
		public event CopyMoveResultEventHandler Completed;

		/// <summary>
		/// Occurs when the operation is aborted (both success and failure).
		/// </summary>
		public event CopyMoveResultEventHandler Aborted;

		/// <summary>
		/// Each transaction gets its own Clone of these settings, frozen before use, so later
		/// changes here reach only transactions started afterwards.
		/// </summary>
		private readonly CopyMoveSettings theSettings;
		/// <summary>
		/// Passed into every transaction wrapper the public operations create; the first two
		/// constructors take it from CopyMoveContext.GetCurrentUser.
		/// </summary>
		private readonly string theContextUserLogin;
		private readonly ILog theLogger = LogManager.GetLogger();

		/// <summary>
		/// Gets the settings.
		/// </summary>
		public CopyMoveSettings Settings
		{
			get
			{
				return this.theSettings;
			}
		}

		/// <summary>
		/// CopyMoveProcessor constructor.
		/// </summary>
		/// <remarks>
		/// A constructor is required for CopyMoveProvider XML deserialization.
		/// </remarks>
		public CopyMoveProcessor()
		{
			// Only the parameterless constructor needs a current SharePoint request and throws
			// CopyMoveException outside one; the other constructors take settings from the caller
			// instead of CopyMoveSettings.Load.
			if (SPContext.Current == null)
			{
				throw new CopyMoveException("No SharePoint Context!");
			}

			this.theSettings = CopyMoveSettings.Load();
			this.theContextUserLogin = AldaTec.CopyMove.Internal.CopyMoveContext.GetCurrentUser();
		}

		public CopyMoveProcessor(CopyMoveSettings settings)
		{
			this.theSettings = settings;
			this.theContextUserLogin = AldaTec.CopyMove.Internal.CopyMoveContext.GetCurrentUser();
		}

		/// <summary>
		/// Lets the caller name the login that transactions run for, instead of asking
		/// CopyMoveContext for the current user.
		/// </summary>
		public CopyMoveProcessor(CopyMoveSettings settings, string contextUserLogin)
		{
			this.theSettings = settings;
			this.theContextUserLogin = contextUserLogin;
		}

		// Internals -----------------------------------------------------------------------------

		private static readonly IDictionary<string, TransactionContext> ourTransactions = new Dictionary<string, TransactionContext>();

		/// <summary>
		/// Copied into each new context in TransactLicensed, so a change affects only transactions
		/// started after it.
		/// </summary>
		internal bool DebugMode
		{
			get { return this.isDebugMode; }
			set { this.isDebugMode = value; }
		}
		private bool isDebugMode = false;

		/// <summary>
		/// Returns the whole status history, not just the latest status, and leaves the entry
		/// registered; an unknown or already collected ID throws
		/// CopyMoveInvalidTransactionException.
		/// </summary>
		internal CopyMoveStatus[] GetStatusInternal(string transactionId)
		{
			TransactionContext context;

			// The transaction dictionary is static and shared by every processor instance in the
			// process, so each lookup, add and remove takes a lock on it.
			lock (ourTransactions)
			{
				if (!ourTransactions.TryGetValue(transactionId, out context))
				{
					throw new CopyMoveInvalidTransactionException(transactionId);
				}
			}

			// The context is used outside the lock; only the dictionary lookup itself is guarded.
			context.TryComputeExecutionTime();

			return context.StatusHistory;
		}

		// Private -------------------------------------------------------------------------------

		/// <summary>
		/// Executes the CopyMove operation described in the transaction.
		/// </summary>
		private string Transact(BasicCopyItemTransaction transaction)
		{
			// A null transaction is rejected before any initialization or licence check takes
			// place.
			if (transaction == null)
			{
				throw new ArgumentNullException("transaction");
			}

			// Ensures correct initialization
			if (!CopyMoveApplication.IsInitialized)
			{
				CopyMoveApplication.Initialize();
			}

			this.theLogger.Debug("Executing CopyMove transaction with product version = {0}", CopyMoveInfo.Version);

			// The licence is checked on every transaction before any context is registered, so an
			// invalid licence throws and leaves the dictionary unchanged.
			this.EnsureLicensed();

			return this.TransactLicensed(transaction);
		}

		/// <summary>
		/// Runs a transaction whose licence was checked.
		/// </summary>
		private string TransactLicensed(BasicCopyItemTransaction transaction)
		{
			// Registers event handlers to the transaction context
			CopyMoveStatusEventHandler statusHandler = new CopyMoveStatusEventHandler(this.ProcessProgressEvent);
			// These handlers are bound to this instance, so the context's events are re-raised to
			// whoever subscribed to this processor.
			CopyMoveResultEventHandler completeHandler = new CopyMoveResultEventHandler(this.ProcessCompletedEvent);
			CopyMoveResultEventHandler abortHandler = new CopyMoveResultEventHandler(this.ProcessAbortedEvent);

			// Ensures a distinct transaction ID
			TransactionContext state;
			lock (ourTransactions)
			{
				// ID reuse rule: a pending transaction with the same ID throws
				// CopyMovePendingTransactionException, while a finished one whose result was never
				// collected is dropped. For example, reusing the ID of an earlier CopyAsync after
				// it finished replaces that context and its result can no longer be read.
				if (ourTransactions.TryGetValue(transaction.TransactionId, out state))
				{
					if (state.IsPendingTransaction)
					{
						throw new CopyMovePendingTransactionException(transaction.TransactionId);
					}

					ourTransactions.Remove(transaction.TransactionId);
				}

				// Cloning and freezing inside the lock gives the new context a settings snapshot
				// that later edits to Settings cannot change.
				CopyMoveSettings settings = this.Settings.Clone();
				settings.Freeze();
				state = transaction.CreateContext(settings);
				state.DebugMode = this.isDebugMode;
				// The context is registered before it starts, so GetStatus from another thread can
				// find it as soon as it runs.
				ourTransactions.Add(transaction.TransactionId, state);
			}

			// Handlers are attached before Transact is called, so events raised from the start
			// reach this processor's subscribers.
			state.Progress += statusHandler;
			state.Completed += completeHandler;
			state.Aborted += abortHandler;

			// Starts the transaction
			state.Transact();

			// The caller-supplied ID is returned as is; no new ID is generated.
			return transaction.TransactionId;
		}

		/// <summary>
		/// Gets the status of a CopyMove operation.
		/// </summary>
		public CopyMoveStatus GetStatus(string transactionId)
		{
			// Returns only the latest status and keeps the entry, so it can be polled repeatedly
			// until GetResult collects the transaction.
			TransactionContext state;

			lock (ourTransactions)
			{
				if (!ourTransactions.TryGetValue(transactionId, out state))
				{
					throw new CopyMoveInvalidTransactionException(transactionId);
				}
			}

			return state.GetStatus();
		}

		/// <summary>
		/// Gets the result of the CopyMove operation described by the transaction.
		/// </summary>
		public CopyMoveResult GetResult(string transactionId)
		{
			// A result can be collected only once: the entry is removed, so a second call with the
			// same ID throws CopyMoveInvalidTransactionException.
			TransactionContext state;

			lock (ourTransactions)
			{
				if (!ourTransactions.TryGetValue(transactionId, out state))
				{
					throw new CopyMoveInvalidTransactionException(transactionId);
				}
			}

			// Ensures that the operation is complete
			state.TryComputeExecutionTime();

			lock (ourTransactions)
			{
				// The context reference obtained above is still held, so GetResult below works
				// after the entry is removed.
				ourTransactions.Remove(transactionId);
			}

			return state.GetResult();
		}

		public CopyMoveResult Copy(CopyMoveItemTransaction transaction)
		{
			// Synchronous form: starts the transaction and collects the result right away, so the
			// entry does not stay in the dictionary.
			string transactionId = this.Transact(new CopyItemTransaction(CopyMoveOperation.Copy, transaction, this.theContextUserLogin));

			return GetResult(transactionId);
		}

		public string CopyAsync(CopyMoveItemTransaction transaction)
		{
			// Only the ID is returned; the context stays in the static dictionary until GetResult
			// is called or the same ID is reused.
			return this.Transact(new CopyItemTransaction(CopyMoveOperation.Copy, transaction, this.theContextUserLogin));
		}

		public CopyMoveResult Move(CopyMoveItemTransaction transaction)
		{
			// Same path as Copy with the Move operation; CopyContext sends both Copy and Move to
			// GetCopyPackage.
			string transactionId = this.Transact(new CopyItemTransaction(CopyMoveOperation.Move, transaction, this.theContextUserLogin));

			return GetResult(transactionId);
		}

		public string MoveAsync(CopyMoveItemTransaction transaction)
		{
			return this.Transact(new CopyItemTransaction(CopyMoveOperation.Move, transaction, this.theContextUserLogin));
		}

		public CopyMoveResult Export(CopyMoveListTransaction transaction)
		{
			// The list overload uses ListCopyTransaction, whose context builds a package only for
			// Export.
			string transactionId = this.Transact(new ListCopyTransaction(CopyMoveOperation.Export, transaction, this.theContextUserLogin));

			return GetResult(transactionId);
		}

		public string ExportAsync(CopyMoveListTransaction transaction)
		{
			return this.Transact(new ListCopyTransaction(CopyMoveOperation.Export, transaction, this.theContextUserLogin));
		}

		public CopyMoveResult Export(CopyMoveItemTransaction transaction)
		{
			// The item overload goes through CopyItemTransaction to CopyContext.GetExportPackage.
			string transactionId = this.Transact(new CopyItemTransaction(CopyMoveOperation.Export, transaction, this.theContextUserLogin));

			return GetResult(transactionId);
		}

		public string ExportAsync(CopyMoveItemTransaction transaction)
		{
			return this.Transact(new CopyItemTransaction(CopyMoveOperation.Export, transaction, this.theContextUserLogin));
		}

		public CopyMoveResult Import(CopyMoveItemTransaction transaction)
		{
			// Import has only an item overload; CopyContext routes it to GetImportPackage.
			string transactionId = this.Transact(new CopyItemTransaction(CopyMoveOperation.Import, transaction, this.theContextUserLogin));

			return GetResult(transactionId);
		}

		public string ImportAsync(CopyMoveItemTransaction transaction)
		{
			return this.Transact(new CopyItemTransaction(CopyMoveOperation.Import, transaction, this.theContextUserLogin));
		}

		#region Event processing methods

		/// <summary>
		/// The context's sender is replaced by this processor, while the args pass through
		/// unchanged; the null check covers the case with no subscribers.
		/// </summary>
		private void ProcessCompletedEvent (object sender, CopyMoveResultEventArgs args)
		{
			if(this.Completed != null)
				this.Completed(this, args);
		}

		private void ProcessAbortedEvent (object sender, CopyMoveResultEventArgs args)
		{
			if(this.Aborted != null)
				this.Aborted(this, args);
		}

		#endregion

		#region Private methods

		private void ProcessProgressEvent(object sender, CopyMoveStatusEventArgs args)
		{
			if(this.Progress != null)
				this.Progress(this, args);
		}

		/// <summary>
		/// Picks a string that names the item: the folder URL for folders, the file URL in document
		/// libraries, and a field value otherwise. For other lists it scans visible fields in
		/// order: the first required field with a non-null value wins and ends the loop, while a
		/// custom text field's value is kept as a fallback only if nothing was found yet. Example:
		/// Notes (custom text, "abc") then Title (required, "X") gives "X"; if Title were null the
		/// result would be "abc". Returns null when nothing matches.
		/// </summary>
		private static string GetFolderIdentifierFromItem(SPListItem item)
		{
			string result = null;

			SPList list = item.ParentList;

			if((item.FileSystemObjectType) == (SPFileSystemObjectType.Folder))
			{
				result = item.Folder.Url;
			}
			else if((list.BaseType) == (SPBaseType.DocumentLibrary))
			{
				result = item.File.Url;
			}
			else
			{
				foreach (SPField field in list.Fields)
				{
					if (!field.Hidden)
					{
						if (field.Required)
						{
							object value = item[field.Id];

							if (value == null)
							{
								// A required field with no value is skipped entirely, including
								// the text-field fallback check below.
								continue;
							}

							result = value.ToString();
							break;
						}

						if (((!field.FromBaseType) && ((field.Type) == (SPFieldType.Text))) && (result == null))
						{
							object obj3 = item[field.Id];

							if (obj3 != null)
							{
								result = obj3.ToString();
							}
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Builds a server-relative link to the list's form page: document libraries use the root
		/// folder plus /Forms, other lists the root folder itself. Example: item 7 in a list rooted
		/// at /sites/a/Lists/Tasks gives /sites/a/Lists/Tasks/DispForm.aspx?ID=7, while a folder
		/// gets AllItems.aspx with its URL-encoded path as RootFolder.
		/// </summary>
		private static string GetItemIdentifierFromItem(SPListItem item)
		{
			string detailsFormFolderUrl;
			string identifier;
			SPList spList = item.ParentList;

			if ((spList.BaseType) == SPBaseType.DocumentLibrary)
			{
				detailsFormFolderUrl = string.Concat(new object[] { spList.RootFolder.ServerRelativeUrl, "/Forms" });
			}
			else
			{
				detailsFormFolderUrl = string.Concat(new object[] { spList.RootFolder.ServerRelativeUrl });
			}

			if ((item.FileSystemObjectType) == (SPFileSystemObjectType.Folder))
			{
				identifier = detailsFormFolderUrl + "/AllItems.aspx?RootFolder=" + SPEncode.UrlEncode(item.Folder.ServerRelativeUrl);
			}
			else
			{
				identifier = detailsFormFolderUrl + "/DispForm.aspx?ID=" + item.ID;
			}
			return identifier;
		}

		private void EnsureLicensed()
		{
			string licensee;

			// The status is treated as flags: the Valid bit must be set whatever other bits are
			// present, otherwise LicenseException is thrown with the licensee name.
			LicenseKeyStatus result = CopyMoveApplication.GetLicenseKeyStatus(out licensee);

			if ((result & LicenseKeyStatus.Valid) != LicenseKeyStatus.Valid)
			{
				throw new LicenseException(licensee);
			}
		}

		#endregion

		#region Nested types

		private sealed class CopyMoveFolderCollection : Collection<CopyMoveFolder>
		{
			public CopyMoveFolderCollection()
				: base()
			{
			}

			internal void AddFolderIdentifier(string url, string displayName)
			{
				base.Add(new CopyMoveFolder(url, displayName));
			}
		}
		/// <summary>
		/// An immutable pair: the constructor's system argument becomes Identifier and caption
		/// becomes DisplayName.
		/// </summary>
		private sealed class CopyMoveFolder
		{
			private readonly string theDisplayName;
			private readonly string theIdentifier;

			internal CopyMoveFolder(string system, string caption)
			{
				this.theIdentifier = system;
				this.theDisplayName = caption;
			}

			internal string Identifier
			{
				get
				{
					return this.theIdentifier;
				}
			}

			internal string DisplayName
			{
				get
				{
					return this.theDisplayName;
				}
			}
		}

		private class ListCopyTransaction : BasicCopyItemTransaction
		{
			/// <summary>
			/// These true defaults are always overwritten by the constructor with the flags of the
			/// public list transaction.
			/// </summary>
			private readonly bool includeSettings = true;
			private readonly bool includeViews = true;
			private readonly bool includeContent = true;

			internal ListCopyTransaction(CopyMoveOperation operation, CopyMoveListTransaction transaction, string contextUserLogin)
				: base(operation, transaction, contextUserLogin)
			{
				this.includeSettings = transaction.IncludeSettings;
				this.includeViews = transaction.IncludeViews;
				this.includeContent = transaction.IncludeContent;
			}

			internal bool IncludeSettings => this.includeSettings;

			internal bool IncludeViews => this.includeViews;

			internal bool IncludeContent => this.includeContent;

			/// <summary>
			/// Called by TransactLicensed inside the lock, with the frozen settings clone.
			/// </summary>
			internal override TransactionContext CreateContext(CopyMoveSettings settings)
			{
				return new ListCopyContext(settings, this);
			}
		}

		private partial class ListCopyContext : TransactionContext
		{
			private readonly ILog theLogger = LogManager.GetLogger();

			internal ListCopyContext(CopyMoveSettings settings, ListCopyTransaction transaction)
				: base(settings, transaction)
			{
			}

			/// <summary>
			/// Only Export produces a package; any other operation on a list transaction returns
			/// null.
			/// </summary>
			protected override TransactionContext.ProcessingPackage CreateProcessingPackage()
			{
				TransactionContext.ProcessingPackage result = null;

				ListCopyTransaction transaction = (ListCopyTransaction)this.Transaction;

				CopyMoveOperation operation = transaction.Operation;

				if (operation == CopyMoveOperation.Export)
				{
					result = GetExportPackage(transaction);
				}

				return result;
			}

			/// <summary>
			/// Opens the source site, web and list, checks the user's Open permission, builds
			/// export settings, runs the validator and adds the list's root folder as the export
			/// object. Each failure records a message in Errors and returns null. The finally block
			/// runs on every exit: it ends validation, merges the validator's errors and warnings,
			/// fills the status totals and disposes the web and site.
			/// </summary>
			private ProcessingPackage GetExportPackage(ListCopyTransaction transaction)
			{
				this.theLogger.Debug("Creating list export transaction context", new object[0]);

	            BRIRERELExportSettings spSettings = null;
				PackageProcessor validator = null;

				SPSite site = null;
				SPWeb web = null;
				SPList list = null;

				// Stay at these defaults unless the list is found, and are passed into the package
				// at the end.
				SPBaseType type = SPBaseType.Unused;
				SPListTemplateType type2 = SPListTemplateType.NoListTemplate;

				try
				{
					this.theLogger.Debug("Opening source site '{0}'", transaction.Source);

					site = this.CreateSite(transaction.Source);

					web = site.OpenWeb();

					this.theLogger.Debug("Opened source site '{0}'", web.Url);

					BRIRERELUrl url = new BRIRERELUrl(transaction.Source);

					string canonical = url.CanonicalPath;

					this.theLogger.Debug("Opening source list '{0}'", canonical);

					// The list is looked up by the canonical path of the source URL; a missing
					// list records SourceListNotFound, and the finally block still disposes what
					// was opened.
					list = web.TryGetList(canonical);

					if (list == null)
					{
						string reason = string.Format(this.Culture, Resources.Error_ListNotFound_Template, transaction.Source);

						Errors.AddMessage((int)CopyMoveOutcome.SourceListNotFound, reason);

						return null;
					}

					this.theLogger.Debug("Opened source list '{0}'", list.RootFolder.ServerRelativeUrl);

					type = list.BaseType;
					type2 = list.BaseTemplate;

					SPUser user = GetUser(web);

					// Access is denied when no user resolves or the user lacks Open on the web;
					// with no user, the message gets a null login.
					if (user == null || !web.DoesUserHavePermissions(user.LoginName, SPBasePermissions.Open))
					{
		                string reason = Resources.Error_AccessDenied_OpenSite_Template.FormatWith(user != null ? user.LoginName : null, web.Url);

						Errors.AddMessage((int)CopyMoveOutcome.AccessDeniedOpenSite, reason);

						return null;
					}

					this.theLogger.Debug("Source user is '{0}'", user.LoginName);
					
					spSettings = this.CreateExportSettings(web, user);

					// No need to package these elements when only the content is being copied
					if (transaction.IncludeContent == false)
					{
						spSettings.ExcludeElements(BRIRERELDeploymentElements.ListItemContent);
						spSettings.ExcludeElements(BRIRERELDeploymentElements.ListItemAttachment);
						spSettings.ExcludeElements(BRIRERELDeploymentElements.ListItemDisplayFormUrl);
						spSettings.ExcludeElements(BRIRERELDeploymentElements.ListItemEditFormUrl);
					}

					// The filters depend on whether the source user is a site admin.
					ProcessorSettings copyFilters = this.GetSecurityFilters(transaction, user.IsSiteAdmin);

					BRIRERELContext context = new BRIRERELContext(null, null, site, web, list, list.RootFolder, user);

					validator = new PackageProcessor(copyFilters, context, null);

					// Run the validation (if it is not triggered, the process completes)
					validator.BeginValidation();

					// If either permission check fails, the method returns before the export
					// object is added; the finally block still records any errors the validator
					// collected.
					if (!validator.ValidateSourceWebPermissions() || !validator.ValidateSourceFolderPermissions())
					{
						return null;
					}

					if (transaction.IncludeContent == true)
					{
						// The folder's contents are validated only when content is included.
						validator.ValidateSourceFolder(context.Folder);
					}

					// Crea le directive di packaging
					BRIRERELExportObject list2 = new BRIRERELExportObject(BRIRERELObjectType.List)
					{
						Url = list.RootFolder.ServerRelativeUrl
					};

					// The list is named to the export by its root folder's server-relative URL.
					spSettings.ExportObjects.Add(list2);
				}
				catch (IOException)
				{
					// An IOException counts as site not found when it happens before the web is
					// open, and as list not found before the list is open; once the list is open
					// it is rethrown.
					if (web == null)
					{
						string reason = Resources.Error_SiteNotFound_Template.FormatWith(transaction.Source);

						Errors.AddMessage((int)CopyMoveOutcome.SourceSiteNotFound, reason);
					}
					else if (list == null)
					{
						string reason = Resources.Error_ListNotFound_Template.FormatWith(transaction.Source);

						Errors.AddMessage((int)CopyMoveOutcome.SourceListNotFound, reason);
					}
					else
					{
						throw;
					}
				}
				finally
				{
					if (validator != null)
					{
						// EndValidation runs on every path once the validator exists, including
						// the early returns above.
						validator.EndValidation();

						if (validator.HasErrors)
						{
							Errors.AddRange(validator.Errors);
						}

						// Validator warnings are copied only when transaction.First is set; in
						// that case they also block the package below.
						if (validator.HasWarnings && transaction.First)
						{
							Warnings.AddRange(validator.Warnings);
						}

						// The validator's folder count is reduced by one before it is stored; for
						// example, 5 validated folders are reported as 4.
						Status.TotalFolderCount = validator.ValidatedFolderCount - 1;
						Status.TotalFileCount = validator.ValidatedFileCount;
						Status.TotalItemCount = validator.ValidatedItemCount;
						Status.TotalByteCount = validator.ValidatedFilesSize;
					}

					// Disposal comes after EndValidation because the validator's context holds
					// this site and web.
					if (web != null)
					{
						web.Dispose();
					}

					if (site != null)
					{
						site.Dispose();
					}
				}

				// A package is built only when validation ran with no errors; warnings block it
				// only when transaction.First is set, so a later transaction with warnings still
				// gets a package.
				if (validator == null || validator.HasErrors || (validator.HasWarnings && transaction.First))
				{
					return null;
				}

				// The package carries the list's base type and template along with the export
				// settings.
				return new ProcessingPackage(type, type2, spSettings);
			}
		}

		/// <summary>
		/// A CopyMove item operation context
		/// </summary>
		private partial class CopyContext : TransactionContext
		{
			private readonly ILog theLogger = LogManager.GetLogger();

			#region Constructors

			internal CopyContext(CopyMoveSettings settings, CopyItemTransaction transaction)
				: base(settings, transaction)
			{
			}

			#endregion

			#region Protected Methods

			/// <summary>
			/// Dispatches on the operation: Copy and Move go to GetCopyPackage, Export and Import
			/// to their own builders, and any other value, including the combined Move|Copy case,
			/// returns null.
			/// </summary>
			protected override CopyMoveProcessor.TransactionContext.ProcessingPackage CreateProcessingPackage()
			{
				CopyMoveProcessor.TransactionContext.ProcessingPackage result = null;

				CopyItemTransaction transaction = (CopyItemTransaction)this.Transaction;

				this.theLogger.Debug("Creating transaction context for item {0}", transaction.Operation.ToString().ToLower());

				switch (transaction.Operation)
				{
					case CopyMoveOperation.Copy:
					case CopyMoveOperation.Move:
						result = this.GetCopyPackage(transaction);
						break;
					case CopyMoveOperation.Export:
						result = this.GetExportPackage(transaction);
						break;
					case CopyMoveOperation.Import:
						result = GetImportPackage(transaction);
						break;
					case CopyMoveOperation.Move|CopyMoveOperation.Copy:
						break;
				}

				return result;
			}

			#endregion
		}
		#endregion

		/// <summary>
		/// Identifies an item by URL, numeric ID or unique ID, and carries a SerializedUrl string
		/// used as its key. Both GetItem overloads use the same precedence: a non-empty Url first,
		/// then an Id above zero, otherwise UniqueId.
		/// </summary>
		private sealed class ItemIdentifier
		{
			private string theSerializedUrl;
			private int theId;
			private bool fromWildcard;
			private Guid theGuid;
			private ObjectTypes theType;
			private string theUrl;
			private string theItemUrl;

			/// <summary>
			/// Sets only the ID; Type keeps its default value and both URLs stay null.
			/// </summary>
			internal ItemIdentifier(int id)
			{
				Id = id;
			}

			internal ItemIdentifier(ObjectTypes type, int id, string serializedUrl)
			{
				this.Type = type;
				this.Id = id;
				this.Url = null;
				this.theSerializedUrl = serializedUrl;
			}

			internal ItemIdentifier(ObjectTypes type, Guid guid, string serializedUrl)
			{
				this.Type = type;
				this.theId = 0;
				this.UniqueId = guid;
				this.Url = null;
				this.theSerializedUrl = serializedUrl;
			}

			internal ItemIdentifier(ObjectTypes type, string url, string serializedUrl)
			{
				this.Type = type;
				this.theId = 0;
				this.UniqueId = Guid.Empty;
				this.Url = url;
				this.theSerializedUrl = serializedUrl;
			}

			internal int Id
			{
				get
				{
					return this.theId;
				}
				set
				{
					this.theId = value;
				}
			}

			internal bool FromWildcard
			{
				get
				{
					return this.fromWildcard;
				}
				set
				{
					this.fromWildcard = value;
				}
			}

			internal Guid UniqueId
			{
				get
				{
					return this.theGuid;
				}
				set
				{
					this.theGuid = value;
				}
			}

			internal ObjectTypes Type
			{
				get
				{
					return this.theType;
				}
				set
				{
					this.theType = value;
				}
			}

			internal string Url
			{
				get
				{
					return this.theUrl;
				}
				set
				{
					this.theUrl = value;
				}
			}

			internal string ItemUrl
			{
				get
				{
					return this.theItemUrl;
				}
				set
				{
					this.theItemUrl = value;
				}
			}

			internal string SerializedUrl
			{
				// Fallback chain: the explicit value, then Url, then Id in invariant culture; with
				// both strings null and Id 42 it returns "42".
				get
				{
					if (this.theSerializedUrl != null)
					{
						return this.theSerializedUrl;
					}

					if (this.Url != null)
					{
						return this.Url;
					}

					return Id.ToString(CultureInfo.InvariantCulture);
				}
				set
				{
					this.theSerializedUrl = value;
				}
			}

			internal SPListItem GetItem(BRIRERELContext context)
			{
				SPListItem result;

				if (!string.IsNullOrEmpty(this.Url))
				{
					string absolute;

					if (this.Url.StartsWith("http", StringComparison.OrdinalIgnoreCase))
					{
						int offset = this.Url.IndexOf('/', this.Url.IndexOf("://") + 3);

						absolute = this.Url.Substring(offset);
					}
					else if (this.Url.StartsWith("/"))
					{
						absolute = this.Url;
					}
					else
					{
						// A relative URL is resolved against the context folder's server-relative
						// URL.
						absolute = AldaTec.Common.Url.Combine(context.Folder.ServerRelativeUrl, this.Url);
					}

					result = context.Web.GetListItem(absolute);
				}
				else if (this.Id > 0)
				{
					result = context.List.GetItemById(this.Id);
				}
				else
				{
					// Reached when Url is empty and Id is zero or negative, so the lookup uses
					// UniqueId even if it is Guid.Empty.
					result = context.List.GetItemByUniqueId(this.UniqueId);
				}

				return result;
			}

			internal BRIRERELListItemElement GetItem(BRIRERELDeploymentManifest manifest)
			{
				// Always reads the first list of the first web of the first site in the manifest.
				BRIRERELListElement list = manifest.Sites[0].Webs[0].Lists[0];

				BRIRERELListItemElement result;

				if (!string.IsNullOrEmpty(this.Url))
				{
					string absolute;

					// Here only a leading slash marks an absolute path; anything else is combined
					// with the list's ServerUrl.
					if (this.Url.StartsWith("/"))
					{
						absolute = this.Url;
					}
					else
					{
						absolute = AldaTec.Common.Url.Combine(list.ServerUrl, this.Url);
					}

					result = manifest.GetListItem(absolute);
				}
				else if (this.Id > 0)
				{
					result = list.GetItem(this.Id);
				}
				else
				{
					result = manifest.GetListItem(this.UniqueId);
				}

				return result;
			}

			internal void From(SPListItem item)
			{
				SPFile file = item.File;

				// The folder test comes first, so a folder is never typed as File even if
				// item.File is set.
				if (item.FileSystemObjectType == SPFileSystemObjectType.Folder)
				{
					this.Type = ObjectTypes.Folder;
				}
				else if (file != null)
				{
					this.Type = ObjectTypes.File;
				}
				else
				{
					this.Type = ObjectTypes.Item;
				}

				this.Id = item.ID;
				this.UniqueId = item.UniqueId;

				try
				{
					// SerializedUrl takes the item's Title; if reading Title throws
					// ArgumentException, the previous value is kept. Url is never set here.
					this.SerializedUrl = item.Title;
				}
				catch (ArgumentException)
				{
					// What can we do? Nothing (obviously)...
				}
			}
		}

		private sealed class ItemIdentifierCollection : Collection<ItemIdentifier>
		{
			internal ItemIdentifierCollection()
				: base()
			{
			}

			internal ItemIdentifierCollection(int capacity)
				: base(capacity)
			{
			}

			/// <summary>
			/// Url receives serializedKey, so GetItem looks the item up by URL whenever that key is
			/// non-empty; SerializedUrl returns title unless it is null, then the key.
			/// </summary>
			internal void Add(int id, string serializedKey, string itemUrl, string title)
			{
				ItemIdentifier itemId = new ItemIdentifier(id);
				itemId.Url = serializedKey;
				itemId.ItemUrl = itemUrl;
				itemId.SerializedUrl = title;
				base.Add(itemId);
			}

			internal void Add(IEnumerable<ItemIdentifier> itemIds)
			{
				foreach (ItemIdentifier itemId in itemIds)
				{
					base.Add(itemId);
				}
			}

			/// <summary>
			/// The IDs come back in collection order; identifiers built only from a URL or GUID
			/// contribute 0.
			/// </summary>
			internal int[] AllIds()
			{
				int index = 0;
				int[] ids = new int[base.Count];
				
				using (IEnumerator<ItemIdentifier> iterator = base.GetEnumerator())
				{
					while (iterator.MoveNext())
					{
						ItemIdentifier item = iterator.Current;
						ids[index++] = item.Id;
					}
				}

				return ids;
			}
		}
	}
}
