/*
 * Adds a Move entry to a SharePoint menu when move is enabled in settings and the user may delete
 * items in the list or folder. Picture libraries call movePictures with only a title, while other
 * lists call moveItem with the web's server-relative URL, the list ID, null and the title. Unlike
 * the export and import entries, a delete-rights check applies whether or not permission levels
 * are on.
 */
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using AldaTec.Platform;

namespace AldaTec.CopyMove.WebControls
{
    public class MoveActionItem : ActionItem
    {
        /// <summary>
        /// Add custom controls for the move action
        /// </summary>
        protected override void CreateChildControls(SPWeb web, SPList list, SPFolder folder)
        {
            var settings = CopyMoveApplication.Settings;
            if (!settings.MoveActionEnabled)
                return;

            // With permission levels off, DeleteListItems alone is required.
            if ((!settings.UsePermissionLevels) && !MenuControl.DoesUserHavePermission(web, list, folder, SPBasePermissions.DeleteListItems))
                return;

            // With permission levels on, the custom Move right is combined with DeleteListItems
            // into one mask, so exactly one of these two checks runs.
            if ((settings.UsePermissionLevels) && !MenuControl.DoesUserHavePermission(web, list, folder, CopyMovePermissions.Move | SPBasePermissions.DeleteListItems))
                return;

            string cmd, title;
            switch (list.BaseTemplate)
            {
                case SPListTemplateType.PictureLibrary:
                    title = Resources.Get("CustomAction_PictureLibrary_MoveDialog_Title2");
                    cmd = string.Format("javascript:BRIREREL.CopyMove.movePictures('{0}')", SPHttpUtility.EcmaScriptStringLiteralEncode(title));
                    break;
                default:
                    // The resource key follows the list's base type; for example, DocumentLibrary
                    // yields CustomAction_DocumentLibrary_MoveDialog_Title2.
                    title = Resources.Get(string.Format("CustomAction_{0}_MoveDialog_Title2", list.BaseType));
                    // Only the title is escaped for the single-quoted script literal; the URL and
                    // list ID are inserted as they are.
                    cmd = string.Format("javascript:BRIREREL.CopyMove.moveItem('{0}','{1}',null,'{2}')", web.ServerRelativeUrl, list.ID, SPHttpUtility.EcmaScriptStringLiteralEncode(title));
                    break;
            }

            MenuItemTemplate move = new MenuItemTemplate()
                                        {
                                            Text = Resources.Get("CustomAction_Move"),
                                            Description = GetDescription(list, "Move"),
                                            ImageUrl = BRIRERELUrl.GetServerRelativeUrl("/~layouts/images/brirerel/Move32.gif"),
                                            ClientOnClickNavigateUrl = cmd
                                        };

            Controls.Add(move);
        }

    }
}
