/*
 * Renders a table section listing the copy, move, export and import permission levels enabled in
 * the site's copy/move settings, or hides itself when permission levels are not in use.
 * ControlPreRender, wired in the constructor, loads the settings, picks a culture and reads the
 * role named in the request's "role" query parameter. Render then writes the header followed by
 * one row group per enabled action. Render reads _copyMoveSettings and _cultureInfo, so it relies
 * on PreRender having run first, as it does in the ASP.NET page lifecycle.
 */
using System;
using System.Globalization;
using System.Web.UI;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using AldaTec.Platform.WebControls;

namespace AldaTec.CopyMove.WebControls
{
    /// <summary>
    /// A control that renders the permission levels of the enabled copy and move actions.
    /// </summary>
    [MdsCompliant(true)]
    public partial class PermissionLevel : BRIRERELWebControl
    {
        private CopyMoveSettings _copyMoveSettings;
        private CultureInfo _cultureInfo;
        /// <summary>
        /// Base permissions of the role named in the query string; left at its default when no role
        /// is given.
        /// </summary>
        private SPBasePermissions _selectedPermissions;
        /// <summary>
        /// True when the current user cannot manage permissions on a web with unique role
        /// definitions, or when the role is of the Administrator or Guest type.
        /// </summary>
        private bool _topLevel;

        /// <summary>
        /// Initializes a new instance of the <see cref="PermissionLevel"/> class.
        /// </summary>
        public PermissionLevel()
        {
            Load += ControlLoad;
            PreRender += ControlPreRender;
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write(@"<table border=""0"" cellpadding=""0"" cellspacing=""0"">");
            writer.Write(@"<tr><td valign=""top"" colspan=""2"">&#160;</td></tr>");
            writer.Write(@"<tr><td valign=""top"" colspan=""2"" class=""ms-authoringcontrols""><b>");

            // Manage permissions for:
            var text = Resources.GetString("PermissionLevel_Header",
                _cultureInfo);
            // Falls back to the resource key itself when the lookup returns nothing.
            writer.Write(!string.IsNullOrEmpty(text) ? text : "PermissionLevel_Header");

            writer.Write("</b></td></tr>");

            if (_copyMoveSettings.CopyActionEnabled)
            {
                RenderPermissionLevel(writer, "Copy", "PermissionLevel_Copy_Label",
                    CopyMovePermissions.Copy);
            }

            if (_copyMoveSettings.MoveActionEnabled)
            {
                RenderPermissionLevel(writer, "Move", "PermissionLevel_Move_Label",
                    CopyMovePermissions.Move);
            }

            if (_copyMoveSettings.ExportActionEnabled)
            {
                RenderPermissionLevel(writer, "Export", "PermissionLevel_Export_Label",
                    CopyMovePermissions.Export);
            }

            if (_copyMoveSettings.ImportActionEnabled)
            {
                RenderPermissionLevel(writer, "Import", "PermissionLevel_Import_Label",
                    CopyMovePermissions.Import);
            }
            
            writer.Write("</table>");
        }

        private void ControlPreRender(object sender, EventArgs e)
        {
            var site = SPContext.Current.Site;
            var web = SPContext.Current.Web;
            _copyMoveSettings = CopyMoveSettings.Load(site);

            if (_copyMoveSettings.UsePermissionLevels)
            {
                // A non-zero web language is treated as an LCID for resource lookup; zero falls
                // back to the current UI culture.
                _cultureInfo = web.Language > 0 ? new CultureInfo((int) web.Language) : CultureInfo.CurrentUICulture;

                var role = Page.Request.QueryString["role"];
                if (!string.IsNullOrEmpty(role))
                {
                    var roleDefinition = web.RoleDefinitions[role];
                    _selectedPermissions = roleDefinition.BasePermissions;

                    var roleDefinitionIsCustom = roleDefinition.Type == SPRoleType.Administrator ||
                                                 roleDefinition.Type == SPRoleType.Guest;

                    // Both conditions must hold: the web must have its own role definitions and
                    // the user must have ManagePermissions on it.
                    var hasPermission = web.HasUniqueRoleDefinitions &&
                                        web.DoesUserHavePermissions(SPBasePermissions.ManagePermissions);

                    _topLevel = !hasPermission || roleDefinitionIsCustom;
                }
            }
            else
            {
                // An invisible control is not rendered, so Render never runs with unloaded culture
                // data.
                Visible = false;
            }
        }
    }
}
