/*
 * Adds an Export entry to a SharePoint menu when export is enabled in the application settings
 * and, with permission levels on, the user passes a permission check. What the entry runs on click
 * depends on the list: picture libraries call exportPictures with only a dialog title, and other
 * lists call exportItem with the web URL, the list ID, null and the title.
 */
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using AldaTec.Platform;

namespace AldaTec.CopyMove.WebControls
{
    public class ExportActionItem : ActionItem
    {
        /// <summary>
        /// Add custom controls for the export action
        /// </summary>
        protected override void CreateChildControls(SPWeb web, SPList list, SPFolder folder)
        {
            var settings = CopyMoveApplication.Settings;
            if (!settings.ExportActionEnabled)
                return;

            // With permission levels off, no check is made here, so every user sees the entry once
            // export is enabled; with them on, the custom Export right and ViewListItems are
            // passed together as one mask.
            if ((settings.UsePermissionLevels) && !MenuControl.DoesUserHavePermission(web, list, folder, CopyMovePermissions.Export | SPBasePermissions.ViewListItems))
                return;

            string cmd, title;
            switch (list.BaseTemplate)
            {
                case SPListTemplateType.PictureLibrary:
                    title = Resources.Get("CustomAction_PictureLibrary_ExportDialog_Title2");
                    cmd = string.Format("javascript:BRIREREL.CopyMove.exportPictures('{0}')", SPHttpUtility.EcmaScriptStringLiteralEncode(title));
                    break;
                default:
                    // The resource key is built from the list's base type, so a DocumentLibrary
                    // list looks up CustomAction_DocumentLibrary_ExportDialog_Title2.
                    title = Resources.Get(string.Format("CustomAction_{0}_ExportDialog_Title2", list.BaseType));
                    // The localized title is escaped so quotes in it cannot end the single-quoted
                    // script argument early.
                    cmd = string.Format("javascript:BRIREREL.CopyMove.exportItem('{0}','{1}',null,'{2}')", web.ServerRelativeUrl, list.ID, SPHttpUtility.EcmaScriptStringLiteralEncode(title));
                    break;
            }

            MenuItemTemplate export = new MenuItemTemplate()
            {
                Text = Resources.Get("CustomAction_Export"),
                Description = GetDescription(list, "Export"),
                ImageUrl = BRIRERELUrl.GetServerRelativeUrl("/~layouts/images/brirerel/Export32.png"),
                ClientOnClickNavigateUrl = cmd
            };

            Controls.Add(export);
        }

    }
}
