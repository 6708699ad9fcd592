/*
 * An abstract base for a deployment run that publishes start, progress, completion, error and
 * warning notifications through thread-safe events, and that works out a manifest's XML format
 * from its root element. Derived classes supply Run and Cancel and raise notifications through the
 * protected Signal methods. The nested DeploymentProcessor keeps one running statistics object and
 * reports its counts through its own internal events. It takes cancellation as a volatile flag
 * that processing code has to poll through CancelRequested. Progress events carry frozen copies of
 * the counters, while start and completion events pass the live statistics object.
 */
using System;
using System.IO;
using System.Threading;
using System.Xml;
using AldaTec.Diagnostics;
using AldaTec.Platform.Deployment.Model;

namespace AldaTec.Platform.Deployment
{
	/// <summary>
	/// Represents an instance of a deployment.
	/// </summary>
	public abstract class BRIRERELDeployment : IDisposable
	{
		private readonly ILog _log = LogManager.GetLogger();

		/// <summary>
		/// These backing delegates are read and replaced as whole values only, through the
		/// CompareExchange loops below, so subscribing or unsubscribing never locks.
		/// </summary>
		EventHandler<BRIRERELDeploymentStatisticsEventArgs> _started;
		EventHandler<BRIRERELDeploymentStatisticsEventArgs> _progress;
		EventHandler<BRIRERELDeploymentStatisticsEventArgs> _completed;

		EventHandler<BRIRERELDeploymentMessageEventArgs> _error;
		EventHandler<BRIRERELDeploymentMessageEventArgs> _warning;

		/// <summary>
		/// Raised at the start of the deployment.
		/// </summary>
		public event EventHandler<BRIRERELDeploymentStatisticsEventArgs> Started
		{
			// Delegates are immutable, so Combine builds a new list. CompareExchange installs it
			// only if _started still holds the list it was built from. If another thread swapped
			// the field in between, the loop retries with the newer value, so neither handler is
			// lost.
			add
			{
				EventHandler<BRIRERELDeploymentStatisticsEventArgs> handler;
				EventHandler<BRIRERELDeploymentStatisticsEventArgs> current = _started;
				do
				{
					handler = current;
					EventHandler<BRIRERELDeploymentStatisticsEventArgs> value2 = (EventHandler<BRIRERELDeploymentStatisticsEventArgs>)Delegate.Combine(handler, value);
					current = Interlocked.CompareExchange(ref _started, value2, handler);
				}
				while ((object)current != handler);
			}
			// Same retry loop as add. Removing a handler that was never added gives back the same
			// list, so the swap succeeds at once and nothing changes.
			remove
			{
				EventHandler<BRIRERELDeploymentStatisticsEventArgs> handler;
				EventHandler<BRIRERELDeploymentStatisticsEventArgs> current = _started;
				do
				{
					handler = current;
					EventHandler<BRIRERELDeploymentStatisticsEventArgs> value2 = (EventHandler<BRIRERELDeploymentStatisticsEventArgs>)Delegate.Remove(handler, value);
					current = Interlocked.CompareExchange(ref _started, value2, handler);
				}
				while ((object)current != handler);
			}
		}

		/// <summary>
		/// Raised as objects are imported.
		/// </summary>
		public event EventHandler<BRIRERELDeploymentStatisticsEventArgs> Progress
		{
			// Same lock-free retry as Started, applied to _progress.
			add
			{
				EventHandler<BRIRERELDeploymentStatisticsEventArgs> handler;
				EventHandler<BRIRERELDeploymentStatisticsEventArgs> current = _progress;
				do
				{
					handler = current;
					EventHandler<BRIRERELDeploymentStatisticsEventArgs> value2 = (EventHandler<BRIRERELDeploymentStatisticsEventArgs>)Delegate.Combine(handler, value);
					current = Interlocked.CompareExchange(ref _progress, value2, handler);
				}
				while ((object)current != handler);
			}
			remove
			{
				EventHandler<BRIRERELDeploymentStatisticsEventArgs> handler;
				EventHandler<BRIRERELDeploymentStatisticsEventArgs> current = _progress;
				do
				{
					handler = current;
					EventHandler<BRIRERELDeploymentStatisticsEventArgs> value2 = (EventHandler<BRIRERELDeploymentStatisticsEventArgs>)Delegate.Remove(handler, value);
					current = Interlocked.CompareExchange(ref _progress, value2, handler);
				}
				while ((object)current != handler);
			}
		}

		/// <summary>
		/// Raised at the completion of the deployment.
		/// </summary>
		public event EventHandler<BRIRERELDeploymentStatisticsEventArgs> Completed
		{
			// Same lock-free retry as Started, applied to _completed.
			add
			{
				EventHandler<BRIRERELDeploymentStatisticsEventArgs> handler;
				EventHandler<BRIRERELDeploymentStatisticsEventArgs> current = _completed;
				do
				{
					handler = current;
					EventHandler<BRIRERELDeploymentStatisticsEventArgs> value2 = (EventHandler<BRIRERELDeploymentStatisticsEventArgs>)Delegate.Combine(handler, value);
					current = Interlocked.CompareExchange(ref _completed, value2, handler);
				}
				while ((object)current != handler);
			}
			remove
			{
				EventHandler<BRIRERELDeploymentStatisticsEventArgs> handler;
				EventHandler<BRIRERELDeploymentStatisticsEventArgs> current = _completed;
				do
				{
					handler = current;
					EventHandler<BRIRERELDeploymentStatisticsEventArgs> value2 = (EventHandler<BRIRERELDeploymentStatisticsEventArgs>)Delegate.Remove(handler, value);
					current = Interlocked.CompareExchange(ref _completed, value2, handler);
				}
				while ((object)current != handler);
			}
		}

		/// <summary>
		/// Raised when an error occurs while processing a deployment manifest.
		/// </summary>
		public event EventHandler<BRIRERELDeploymentMessageEventArgs> Error
		{
			// Same lock-free retry as Started, applied to _error.
			add
			{
				EventHandler<BRIRERELDeploymentMessageEventArgs> handler;
				EventHandler<BRIRERELDeploymentMessageEventArgs> current = _error;
				do
				{
					handler = current;
					EventHandler<BRIRERELDeploymentMessageEventArgs> value2 = (EventHandler<BRIRERELDeploymentMessageEventArgs>)Delegate.Combine(handler, value);
					current = Interlocked.CompareExchange(ref _error, value2, handler);
				}
				while ((object)current != handler);
			}
			remove
			{
				EventHandler<BRIRERELDeploymentMessageEventArgs> handler;
				EventHandler<BRIRERELDeploymentMessageEventArgs> current = _error;
				do
				{
					handler = current;
					EventHandler<BRIRERELDeploymentMessageEventArgs> value2 = (EventHandler<BRIRERELDeploymentMessageEventArgs>)Delegate.Remove(handler, value);
					current = Interlocked.CompareExchange(ref _error, value2, handler);
				}
				while ((object)current != handler);
			}
		}

		/// <summary>
		/// Raised when a non-fatal error occurs while processing a deployment manifest.
		/// </summary>
		public event EventHandler<BRIRERELDeploymentMessageEventArgs> Warning
		{
			// Same lock-free retry as Started, applied to _warning.
			add
			{
				EventHandler<BRIRERELDeploymentMessageEventArgs> handler;
				EventHandler<BRIRERELDeploymentMessageEventArgs> current = _warning;
				do
				{
					handler = current;
					EventHandler<BRIRERELDeploymentMessageEventArgs> value2 = (EventHandler<BRIRERELDeploymentMessageEventArgs>)Delegate.Combine(handler, value);
					current = Interlocked.CompareExchange(ref _warning, value2, handler);
				}
				while ((object)current != handler);
			}
			remove
			{
				EventHandler<BRIRERELDeploymentMessageEventArgs> handler;
				EventHandler<BRIRERELDeploymentMessageEventArgs> current = _warning;
				do
				{
					handler = current;
					EventHandler<BRIRERELDeploymentMessageEventArgs> value2 = (EventHandler<BRIRERELDeploymentMessageEventArgs>)Delegate.Remove(handler, value);
					current = Interlocked.CompareExchange(ref _warning, value2, handler);
				}
				while ((object)current != handler);
			}
		}

		/// <summary>
		/// Releases all nested resources.
		/// </summary>
		public virtual void Dispose()
		{
		}

		/// <summary>
		/// Runs the current deployment.
		/// </summary>
		/// <returns><b>true</b> when the deployment completes successfully; <b>false</b> otherwise.</returns>
		public abstract bool Run();

		/// <summary>
		/// Cancels the current deployment operation
		/// </summary>
		public abstract void Cancel();

		/// <summary>
		/// Auto-detects the Xml format of the deployment manifest.
		/// </summary>
		/// <param name="manifestFilename">Name of the manifest file.</param>
		/// <returns><see cref="BRIRERELDeploymentFormat"/> representing the Xml deployment format</returns>
		protected BRIRERELDeploymentFormat DetectFormat(string manifestFilename)
		{
			// Stays Unknown when the root element matches neither known name and namespace pair.
			var result = BRIRERELDeploymentFormat.Unknown;

			_log.Debug("Detecting Xml deployment format from file {0}", manifestFilename);

			// A missing or unreadable file makes the FileStream constructor throw, and the
			// exception reaches the caller rather than producing Unknown.
			using (var xmlReader = new XmlTextReader(new FileStream(manifestFilename, FileMode.Open, FileAccess.Read)))
			{
				// With no resolver, the reader does not fetch external DTDs or entities named in
				// the manifest.
				xmlReader.XmlResolver = null;

				while (xmlReader.Read())
				{
					// Declarations, comments and whitespace are skipped until the first element,
					// which is the root.
					if (xmlReader.NodeType != XmlNodeType.Element)
					{
						continue;
					}

					// Both the local-qualified name and the namespace must match exactly, using
					// ordinal case-sensitive string equality.
					if (xmlReader.Name.Equals("DeploymentManifest") && xmlReader.NamespaceURI.Equals(DeploymentModel.SchemaNamespace))
					{
						result = BRIRERELDeploymentFormat.BRIREREL;
					}
					else if (xmlReader.Name.Equals("SPObjects") && xmlReader.NamespaceURI.Equals("urn:deployment-manifest-schema"))
					{
						result = BRIRERELDeploymentFormat.Microsoft;
					}

					// Only the root element is examined. The loop ends here whether or not it
					// matched, so the rest of a large manifest is never read.
					break;
				}
			}

			_log.Debug("Detected format is: {0}", result);

			return result;
		}

		/// <summary>
		/// Gets the filename of the deployment manifest.
		/// </summary>
		/// <param name="fileLocation">Location of the manifest file.</param>
		/// <returns>Name of manifest file</returns>
		protected string GetManifestFilename(string fileLocation)
		{
			// A path ending in ".xml" in any case is taken as the manifest itself. Anything else
			// is treated as a folder. For example, "C:\export" becomes "C:\export\Manifest.xml",
			// and "C:\export\Site.XML" is returned unchanged.
			return fileLocation.EndsWith(".xml", StringComparison.OrdinalIgnoreCase) ? fileLocation : Path.Combine(fileLocation, "Manifest.xml");
		}

		/// <summary>
		/// Signals that the deployment has begun
		/// </summary>
		protected void SignalStart(BRIRERELDeploymentStatisticsEventArgs args)
		{
			// Copying the field into a local means a concurrent unsubscribe that sets it to null
			// cannot cause a null call between the check and the invocation.
			EventHandler<BRIRERELDeploymentStatisticsEventArgs> started = _started;
			if (started != null)
			{
				started(this, args);
			}
		}

		/// <summary>
		/// Signals that progress has been made.
		/// </summary>
		/// <param name="args"></param>
		protected void SignalProgress(BRIRERELDeploymentStatisticsEventArgs args)
		{
			EventHandler<BRIRERELDeploymentStatisticsEventArgs> progress = _progress;
			if (progress != null)
			{
				progress(this, args);
			}
		}

		/// <summary>
		/// Signals that the deployment has finished
		/// </summary>
		protected void SignalCompleted(BRIRERELDeploymentStatisticsEventArgs args)
		{
			EventHandler<BRIRERELDeploymentStatisticsEventArgs> completed = _completed;
			if (completed != null)
			{
				completed(this, args);
			}
		}

		/// <summary>
		/// Signals an error
		/// </summary>
		protected void SignalError(BRIRERELDeploymentMessageEventArgs args)
		{
			EventHandler<BRIRERELDeploymentMessageEventArgs> error = _error;
			if (error != null)
				error(this, args);
		}

		/// <summary>
		/// Signals a warning
		/// </summary>
		protected void SignalWarning(BRIRERELDeploymentMessageEventArgs args)
		{
			EventHandler<BRIRERELDeploymentMessageEventArgs> warning = _warning;
			if (warning != null)
				warning(this, args);
		}

		/// <summary>
		/// Abstract class representing a deployment process.
		/// </summary>
		protected abstract class DeploymentProcessor : IDisposable
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="DeploymentProcessor"/> class.
			/// </summary>
			protected DeploymentProcessor()
			{
				// One statistics object serves the processor's whole lifetime. Nothing in this
				// class resets it, so counts build up across every Process call.
				_statistics = new BRIRERELDeploymentStatistics();
			}

			#region IDisposable Members

			/// <summary>
			/// Releases all nested resources.
			/// </summary>
			public virtual void Dispose()
			{
			}

			#endregion

			#region Events and signalling

			/// <summary>
			/// These events are separate from the outer class's public events. Whoever owns the
			/// processor must subscribe to them to pass notifications on.
			/// </summary>
			internal event EventHandler<BRIRERELDeploymentStatisticsEventArgs> Started2;
			internal event EventHandler<BRIRERELDeploymentStatisticsEventArgs> Progress2;
			internal event EventHandler<BRIRERELDeploymentStatisticsEventArgs> Completed2;
			internal event EventHandler<BRIRERELDeploymentMessageEventArgs> Error2;
			internal event EventHandler<BRIRERELDeploymentMessageEventArgs> Warning2;

			/// <summary>
			/// Raised with only the element filled in; the other two arguments of
			/// BRIRERELImportEventArgs are null.
			/// </summary>
			internal event EventHandler<BRIRERELImportEventArgs> ElementReady;

			protected void SignalWarning(BRIRERELDeploymentElement element, string message, Exception error)
			{
				var warning = Warning2;
				if (warning != null)
				{
					warning(this, new BRIRERELDeploymentMessageEventArgs(element, message, error));
				}
			}

			/// <summary>
			/// Convenience overload that reports a warning with no exception attached.
			/// </summary>
			protected void SignalWarning(BRIRERELDeploymentElement element, string message)
			{
				SignalWarning(element, message, null);
			}

			protected void SignalError(BRIRERELDeploymentElement element, string message, Exception error)
			{
				var dError = Error2;
				if (dError != null)
				{
					dError(this, new BRIRERELDeploymentMessageEventArgs(element, message, error));
				}
			}

			protected void SignalStart()
			{
				var dStarted = Started2;
				if (dStarted != null)
				{
					// The live statistics object is passed rather than a frozen copy, so a handler
					// that keeps it will see later counter changes.
					dStarted(this, new BRIRERELDeploymentStatisticsEventArgs(_statistics));
				}
			}

			protected void SignalSiteProgress()
			{
				_statistics.Sites++;
				SignalProgress();
			}

			protected void SignalWebProgress()
			{
				_statistics.Webs++;
				SignalProgress();
			}

			protected void SignalListProgress()
			{
				_statistics.Lists++;
				SignalProgress();
			}

			/// <summary>
			/// Adds one file and its size. For example, Files=3 and Bytes=1000 followed by
			/// SignalFileProgress(2048) gives Files=4 and Bytes=3048, and then a progress snapshot
			/// is sent.
			/// </summary>
			protected void SignalFileProgress(long bytes)
			{
				_statistics.Files++;
				_statistics.Bytes += bytes;
				SignalProgress();
			}

			protected void SignalItemProgress()
			{
				_statistics.ListItems++;
				SignalProgress();
			}

			protected void SignalFolderProgress()
			{
				_statistics.Folders++;
				SignalProgress();
			}

			/// <summary>
			/// Counts one element as both a folder and a list item, so a single call raises Folders
			/// and ListItems by one each and sends one progress event.
			/// </summary>
			protected void SignalFolderItemProgress()
			{
				_statistics.Folders++;
				_statistics.ListItems++;
				SignalProgress();
			}

			protected void SignalCompleted()
			{
				var dCompleted = Completed2;
				if (dCompleted != null)
				{
					// As with start, completion hands out the live, unfrozen statistics object.
					dCompleted(this, new BRIRERELDeploymentStatisticsEventArgs(_statistics));
				}
			}

			protected void SignalElementReady(BRIRERELDeploymentElement element)
			{
				var eReady = ElementReady;
				if (eReady != null)
				{
					eReady(this, new BRIRERELImportEventArgs(element, null, null));
				}
			}

			/// <summary>
			/// Volatile, so a RequestCancel call on another thread is seen by the processing thread
			/// on its next read of CancelRequested. Work stops only where derived code checks that
			/// property.
			/// </summary>
			private volatile bool _cancelRequested;

			protected bool CancelRequested
			{
				get
				{
					return this._cancelRequested;
				}
			}

			/// <summary>
			/// All counter-specific Signal methods end here after updating _statistics.
			/// </summary>
			private void SignalProgress()
			{
				var dProgress = Progress2;
				if (dProgress != null)
				{

					// A copy is frozen so handlers get a fixed snapshot. Later increments to
					// _statistics cannot change what a handler already received.
					var stats = new BRIRERELDeploymentStatistics(_statistics);
					stats.Freeze();

					dProgress(this, new BRIRERELDeploymentStatisticsEventArgs(stats));
				}
			}

			#endregion

			private readonly BRIRERELDeploymentStatistics _statistics;

			/// <summary>
			/// Hooks with empty default bodies; overriding is optional.
			/// </summary>
			internal virtual void OnInitialize() { }
			internal virtual void OnFinish() { }

			internal bool Process()
			{
				// Parameterless form that runs Process with no custom data, so overrides must
				// accept null customData.
				return this.Process(null);
			}
			internal abstract bool Process(object customData);

			/// <summary>
			/// Only sets the flag and returns at once; it neither waits for processing to stop nor
			/// raises any event.
			/// </summary>
			internal void RequestCancel()
			{
				_cancelRequested = true;
			}
		}
	}
}
