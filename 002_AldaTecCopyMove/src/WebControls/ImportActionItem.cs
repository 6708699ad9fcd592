/*
 * Adds an Import entry to a SharePoint menu when import is enabled in settings and, with
 * permission levels on, the user holds the custom Import right together with AddListItems. Only
 * the dialog title varies by list type, and every list gets the same importItems script call.
 */
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Utilities;
using AldaTec.Platform;

namespace AldaTec.CopyMove.WebControls
{
    public class ImportActionItem : ActionItem
    {

        /// <summary>
        /// Add custom controls for the import action
        /// </summary>
        protected override void CreateChildControls(SPWeb web, SPList list, SPFolder folder)
        {
            var settings = CopyMoveApplication.Settings;
            if (!settings.ImportActionEnabled)
                return;

            // With permission levels off, this is the only gate after the enabled flag, so the
            // entry is shown to everyone.
            if ((settings.UsePermissionLevels) && !MenuControl.DoesUserHavePermission(web, list, folder, CopyMovePermissions.Import | SPBasePermissions.AddListItems))
                return;

            string cmd, title;
            switch (list.BaseTemplate)
            {
                case SPListTemplateType.PictureLibrary:
                    title = Resources.Get("CustomAction_PictureLibrary_ImportDialog_Title");
                    break;
                default:
                    // The resource key follows the list's base type; for example, GenericList
                    // gives CustomAction_GenericList_ImportDialog_Title.
                    title = Resources.Get(string.Format("CustomAction_{0}_ImportDialog_Title", list.BaseType));
                    break;
            }

            // The title is the script's only argument and is escaped for a single-quoted
            // JavaScript literal.
            cmd = string.Format("javascript:BRIREREL.CopyMove.importItems('{0}')", SPHttpUtility.EcmaScriptStringLiteralEncode(title));

            MenuItemTemplate import = new MenuItemTemplate()
            {
                Text = Resources.Get("CustomAction_Import"),
                Description = GetDescription(list, "Import"),
                ImageUrl = BRIRERELUrl.GetServerRelativeUrl("/~layouts/images/brirerel/Import32.png"),
                ClientOnClickNavigateUrl = cmd
            };

            Controls.Add(import);
        }
    }
}
