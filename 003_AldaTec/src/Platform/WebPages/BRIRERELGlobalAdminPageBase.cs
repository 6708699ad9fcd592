/*
 * Base for central admin pages. During OnInit it initializes the platform if needed, so pages
 * built on it can use the application's accessors. Its Load handler ensures child controls exist.
 */
using System;
using Microsoft.SharePoint.ApplicationPages;
using AldaTec.Diagnostics;

namespace AldaTec.Platform.WebPages
{
	public class BRIRERELGlobalAdminPageBase : GlobalAdminPageBase
	{
		private static readonly ILog Logger = LogManager.GetLogger("BRIRERELGlobalAdminPageBase");

		public BRIRERELGlobalAdminPageBase()
		{
		}

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);

			// Check that runtime has been initialized
			if (!BRIRERELApplication.IsPlatformInitialized)
			{
				BRIRERELApplication.InitializePlatform();
			}

			this.Load += Page_Load;
		}

		private void Page_Load(object sender, EventArgs e)
		{
			this.EnsureChildControls();
		}
	}
}
