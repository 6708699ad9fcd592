/*
 * Hides the copy, move, export and import ribbon controls that configuration or the user's
 * permissions rule out, and emits the client scripts that context menus rely on. Init makes sure
 * the application is initialized, and PreRender does the work. On an external list only two whole
 * groups are removed and nothing else is trimmed. Otherwise the allowed set is the intersection of
 * the enabled actions, narrowed by the current list, with those the user's permissions grant. A
 * script declaring the permission-levels flag is registered on every render, even when the page
 * has no ribbon.
 */
using System;
using System.Text;
using System.Web.UI;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using Microsoft.Web.CommandUI;

namespace AldaTec.CopyMove.WebControls
{
	[MdsCompliant(true)]
	public class RibbonTrimmer : MenuControl
	{
		/// <summary>
		/// Emits a global boolean for client code, and the registration guard means only the first
		/// instance on a page registers it.
		/// </summary>
		private void RegisterPermissionLevelsScript(bool usePermissionLevels)
		{
			StringBuilder stringBuilder = new StringBuilder();
			if (usePermissionLevels)
			{
				stringBuilder.Append("var useCopyMovePermissionLevels=true;");
			}
			else
			{
				stringBuilder.Append("var useCopyMovePermissionLevels=false;");
			}
			if (!SPPageContentManager.IsClientScriptBlockRegistered(base.Page, base.GetType(), "useCopyMovePermissionLevels"))
			{
				SPPageContentManager.RegisterClientScriptBlock(base.Page, base.GetType(), "useCopyMovePermissionLevels", stringBuilder.ToString());
			}
		}
		/// <summary>
		/// Example: Copy and Export enabled, user has OpenItems but not AddListItems, no permission
		/// levels. That gives Copy|Export from settings and Copy|Move|Export from permissions, so
		/// the ribbon keeps Copy and Export.
		/// </summary>
		private void TrimRibbon(Microsoft.Web.CommandUI.Ribbon ribbon, CopyMoveSettings settings)
		{
			CopyMoveOperation controlOperations = CopyMoveOperation.None;
			if (settings.CopyActionEnabled)
			{
				controlOperations |= CopyMoveOperation.Copy;
			}
			if (settings.MoveActionEnabled)
			{
				controlOperations |= CopyMoveOperation.Move;
			}
			if (settings.ExportActionEnabled)
			{
				controlOperations |= CopyMoveOperation.Export;
			}
			if (settings.ImportActionEnabled)
			{
				controlOperations |= CopyMoveOperation.Import;
			}
			// A list that overrides the enabled actions narrows them to its own choice.
			controlOperations = ActionItem.RestrictToList(SPContext.Current != null ? SPContext.Current.List : null, controlOperations);
			// Copy and Move need no base permission here; Export needs OpenItems and Import needs
			// AddListItems.
			CopyMoveOperation copyMoveOperation = CopyMoveOperation.Copy | CopyMoveOperation.Move;
			SPBasePermissions userEffectivePermissions = MenuControl.GetUserEffectivePermissions();
			if ((userEffectivePermissions & SPBasePermissions.OpenItems) == SPBasePermissions.OpenItems)
			{
				copyMoveOperation |= CopyMoveOperation.Export;
			}
			if ((userEffectivePermissions & SPBasePermissions.AddListItems) == SPBasePermissions.AddListItems)
			{
				copyMoveOperation |= CopyMoveOperation.Import;
			}
			// With permission levels, an action is dropped when the user holds none of the bits in
			// its mask, so any single matching bit keeps it.
			if (settings.UsePermissionLevels)
			{
				if ((userEffectivePermissions & CopyMovePermissions.Copy) == SPBasePermissions.EmptyMask)
				{
					copyMoveOperation &= ~CopyMoveOperation.Copy;
				}
				if ((userEffectivePermissions & CopyMovePermissions.Move) == SPBasePermissions.EmptyMask)
				{
					copyMoveOperation &= ~CopyMoveOperation.Move;
				}
				if ((userEffectivePermissions & CopyMovePermissions.Export) == SPBasePermissions.EmptyMask)
				{
					copyMoveOperation &= ~CopyMoveOperation.Export;
				}
				if ((userEffectivePermissions & CopyMovePermissions.Import) == SPBasePermissions.EmptyMask)
				{
					copyMoveOperation &= ~CopyMoveOperation.Import;
				}
			}
			// The ribbon gets the intersection, but the ECB script gets only the configured
			// actions, so permissions are not applied to it here.
			this.TrimRibbonButtons(ribbon, controlOperations & copyMoveOperation);
			this.RegisterEcbTrimScript(controlOperations, settings.UsePermissionLevels);
		}
		/// <summary>
		/// Removes whole groups when nothing is allowed, otherwise individual buttons per action
		/// across the same six groups.
		/// </summary>
		private void TrimRibbonButtons(Microsoft.Web.CommandUI.Ribbon ribbon, CopyMoveOperation operations)
		{
			// Returning here skips the per-button trims, which would be redundant once the groups
			// are gone.
			if ((operations & CopyMoveOperation.All) == CopyMoveOperation.None)
			{
				ribbon.TrimById("Ribbon.Documents.CopyMove");
				ribbon.TrimById("Ribbon.ListItem.CopyMove");
				ribbon.TrimById("Ribbon.Tasks.CopyMove");
				ribbon.TrimById("Ribbon.ListForm.Display.CopyMove");
				ribbon.TrimById("Ribbon.WikiPageTab.CopyMove");
				ribbon.TrimById("Ribbon.ManageDocumentSet.MDS.CopyMove");
				return;
			}
			if ((operations & CopyMoveOperation.Copy) == CopyMoveOperation.None)
			{
				ribbon.TrimById("Ribbon.Documents.CopyMove.CopyButton");
				ribbon.TrimById("Ribbon.ListItem.CopyMove.CopyButton");
				ribbon.TrimById("Ribbon.Tasks.CopyMove.CopyButton");
				ribbon.TrimById("Ribbon.ListForm.Display.CopyMove.CopyButton");
				ribbon.TrimById("Ribbon.WikiPageTab.CopyMove.CopyButton");
				ribbon.TrimById("Ribbon.ManageDocumentSet.MDS.CopyMove.CopyButton");
			}
			if ((operations & CopyMoveOperation.Move) == CopyMoveOperation.None)
			{
				ribbon.TrimById("Ribbon.Documents.CopyMove.MoveButton");
				ribbon.TrimById("Ribbon.ListItem.CopyMove.MoveButton");
				ribbon.TrimById("Ribbon.Tasks.CopyMove.MoveButton");
				ribbon.TrimById("Ribbon.ListForm.Display.CopyMove.MoveButton");
				ribbon.TrimById("Ribbon.WikiPageTab.CopyMove.MoveButton");
				ribbon.TrimById("Ribbon.ManageDocumentSet.MDS.CopyMove.MoveButton");
			}
			if ((operations & CopyMoveOperation.Export) == CopyMoveOperation.None)
			{
				ribbon.TrimById("Ribbon.Documents.CopyMove.ExportButton");
				// Export also has an export-all button, but only in the Documents, ListItem and
				// Tasks groups.
				ribbon.TrimById("Ribbon.Documents.CopyMove.ExportAllButton");
				ribbon.TrimById("Ribbon.ListItem.CopyMove.ExportButton");
				ribbon.TrimById("Ribbon.ListItem.CopyMove.ExportAllButton");
				ribbon.TrimById("Ribbon.Tasks.CopyMove.ExportButton");
				ribbon.TrimById("Ribbon.Tasks.CopyMove.ExportAllButton");
				ribbon.TrimById("Ribbon.ListForm.Display.CopyMove.ExportButton");
				ribbon.TrimById("Ribbon.WikiPageTab.CopyMove.ExportButton");
				ribbon.TrimById("Ribbon.ManageDocumentSet.MDS.CopyMove.ExportButton");
			}
			// Import buttons exist only in the Documents, ListItem and Tasks groups.
			if ((operations & CopyMoveOperation.Import) == CopyMoveOperation.None)
			{
				ribbon.TrimById("Ribbon.Documents.CopyMove.ImportButton");
				ribbon.TrimById("Ribbon.ListItem.CopyMove.ImportButton");
				ribbon.TrimById("Ribbon.Tasks.CopyMove.ImportButton");
			}
		}
		/// <summary>
		/// Returns true after removing the item and display-form groups on an external list, which
		/// tells the caller to skip the normal trimming.
		/// </summary>
		private bool TrimExternalList(Microsoft.Web.CommandUI.Ribbon ribbon)
		{
			SPContext current = SPContext.Current;
			if (current != null && current.List != null && current.List.BaseTemplate == SPListTemplateType.ExternalList)
			{
				ribbon.TrimById("Ribbon.ListItem.CopyMove");
				ribbon.TrimById("Ribbon.ListForm.Display.CopyMove");
				return true;
			}
			return false;
		}
		/// <summary>
		/// Codes per action: 0 means enabled without permission levels, 1 means disabled, and 2
		/// means enabled with permission levels. For example, Copy disabled and Move enabled with
		/// permission levels gives copyTrim 1, moveTrim 2 and the call BRIREREL_TrimECBItems(1,2).
		/// </summary>
		private void RegisterEcbTrimScript(CopyMoveOperation operations, bool usePermissionLevels)
		{
			int copyTrim = 0;
			int moveTrim = 0;
			if ((operations & CopyMoveOperation.Copy) == CopyMoveOperation.None)
			{
				copyTrim = 1;
			}
			else if (usePermissionLevels)
			{
				copyTrim = 2;
			}
			if ((operations & CopyMoveOperation.Move) == CopyMoveOperation.None)
			{
				moveTrim = 1;
			}
			else if (usePermissionLevels)
			{
				moveTrim = 2;
			}
			// When both codes are 2, no script is registered at all.
			if (copyTrim < 2 || moveTrim < 2)
			{
				StringBuilder stringBuilder = new StringBuilder();
				stringBuilder.Append("function BRIREREL_TrimECBMenu(){");
				stringBuilder.Append("BRIREREL_TrimECBItems(").Append(copyTrim).Append(',').Append(moveTrim).Append(");");
				stringBuilder.Append("}");
				// The guards keep a second instance on the same page from emitting the script
				// twice.
				if (!SPPageContentManager.IsClientScriptBlockRegistered(base.Page, base.GetType(), "BRIREREL_TrimECBItems"))
				{
					SPPageContentManager.RegisterClientScriptBlock(base.Page, base.GetType(), "BRIREREL_TrimECBItems", stringBuilder.ToString());
				}
				if (!SPPageContentManager.IsStartupScriptRegistered(base.Page, base.GetType(), "BRIREREL_TrimECBMenu"))
				{
					// Queues the wrapper function to run once the page body has loaded.
					SPPageContentManager.RegisterStartupScript(base.Page, base.GetType(), "BRIREREL_TrimECBMenu", "_spBodyOnLoadFunctionNames.push(\"BRIREREL_TrimECBMenu\");");
				}
			}
		}

		/// <summary>
		/// Handlers are wired in the constructor so they are attached before the page raises Init.
		/// </summary>
		public RibbonTrimmer()
		{
			base.Init += new EventHandler(RibbonTrimmer.ControlInit);
			base.PreRender += new EventHandler(this.ControlPreRender);
		}
		private static void ControlInit(object sender, EventArgs e)
		{
			// Initializes the shared application state on the first control that finds it
			// uninitialized.
			if (!CopyMoveApplication.IsInitialized)
			{
				CopyMoveApplication.Initialize();
			}
		}
		private void ControlPreRender(object sender, EventArgs e)
		{
			SPRibbon current = SPRibbon.GetCurrent(base.Page);
			// With no ribbon on the page, trimming is skipped but the flag script below is still
			// registered.
			if (current != null && !this.TrimExternalList(current))
			{
				this.TrimRibbon(current, CopyMoveApplication.Settings);
			}
			this.RegisterPermissionLevelsScript(CopyMoveApplication.Settings.UsePermissionLevels);
		}
	}
}
