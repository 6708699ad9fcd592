using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System.Web.UI;
using System.Web;
using AldaTec.Diagnostics;
using AldaTec.Platform;
using AldaTec.Platform.Extensions;

namespace AldaTec.CopyMove.ApplicationPages
{
	/// <summary>
	/// Supports selecting a site target destination.
	/// </summary>
	public abstract class TargetTreeDialog : TargetDialog
	{
		// Log the tool event
		readonly ILog log = LogManager.GetLogger();

		/// <summary>
		/// Initializes a new instance of the <see cref="TargetTreeDialog"/> class.
		/// </summary>
		protected TargetTreeDialog()
		{
		}

		/// <summary>
		/// Initiate an asynchronous transaction.
		/// </summary>
		/// <param name="transaction">The transaction to process.</param>
		/// <param name="operation">The operation associated with this transaction.</param>
		protected override void StartTransaction(CopyMoveTransaction transaction, CopyMoveOperation operation)
		{
			// Track relationships for reporting purposes if requested.
			if (Settings.IsLinksListEnabled)
			{
				// Links are tracked before the transaction starts. Failures of the caught kinds
				// are only logged, so the transaction still starts.
				TrackCopyMoveMappedLinks(SelectedTarget);
			}

			base.StartTransaction(transaction, operation);
		}

		/// <summary>
		/// Record the links mapped by the copy move operation. Failures are logged as warnings only.
		/// </summary>
		/// <param name="selection">The selection the links are tracked for.</param>
		void TrackCopyMoveMappedLinks(LinkList selection)
		{
			// Only access, CopyMove and SharePoint exceptions are downgraded to warnings; any
			// other exception propagates to the caller.
			try
			{
				var linksTracker = new LinksListManager();
				linksTracker.SaveTargetLink(selection);
			}
			catch (UnauthorizedAccessException ex)
			{
				log.Warn(ex.Message, ex);
			}
			catch (CopyMoveException ex)
			{
				log.Warn(ex.Message, ex);
			}
			catch (SPException ex)
			{
				log.Warn(ex.Message, ex);
			}
		}
	}
}
