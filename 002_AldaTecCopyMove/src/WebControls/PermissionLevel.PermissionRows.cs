using System;
using System.Web;
using System.Web.UI;
using Microsoft.SharePoint;

namespace AldaTec.CopyMove.WebControls
{
    /// <summary>
    /// The rows of the CopyMove permissions and their storage on the role definition.
    /// </summary>
    public partial class PermissionLevel
    {
        private const string CheckBoxNamePrefix = "BRIRERELCopyMovePermission_";
        private const string EditableFieldNamePrefix = "BRIRERELCopyMovePermissionEditable_";

        /// <summary>
        /// On the post of the permission level page, the CopyMove permissions ticked in the form
        /// are stored on the role definition (named by "role" when it is edited, by the posted
        /// name when it is added); the others the page showed for editing are removed from it.
        /// </summary>
        private void ControlLoad(object sender, EventArgs e)
        {
            if (!this.Page.IsPostBack)
            {
                return;
            }

            var web = SPContext.Current.Web;
            var role = this.Page.Request.QueryString["role"];
            if (string.IsNullOrEmpty(role))
            {
                var roleName = this.NamingContainer.FindControl("txtRoleName") as ITextControl;
                role = roleName != null ? roleName.Text.Trim() : null;
            }

            if (string.IsNullOrEmpty(role) || !CopyMoveSettings.Load(SPContext.Current.Site).UsePermissionLevels)
            {
                return;
            }

            SPRoleDefinition roleDefinition;
            try
            {
                roleDefinition = web.RoleDefinitions[role];
            }
            catch (SPException)
            {
                return;
            }

            SPBasePermissions permissions = roleDefinition.BasePermissions;
            permissions = this.PostedPermission(permissions, "Copy", CopyMovePermissions.Copy);
            permissions = this.PostedPermission(permissions, "Move", CopyMovePermissions.Move);
            permissions = this.PostedPermission(permissions, "Export", CopyMovePermissions.Export);
            permissions = this.PostedPermission(permissions, "Import", CopyMovePermissions.Import);
            if (permissions != roleDefinition.BasePermissions)
            {
                roleDefinition.BasePermissions = permissions;
                roleDefinition.Update();
            }
        }

        /// <summary>
        /// Only a row the page showed for editing posts its hidden field; the bit of a row not
        /// shown or shown read-only stays as it is.
        /// </summary>
        private SPBasePermissions PostedPermission(SPBasePermissions permissions, string name, SPBasePermissions permission)
        {
            if (string.IsNullOrEmpty(this.Page.Request.Form[EditableFieldNamePrefix + name]))
            {
                return permissions;
            }

            return string.IsNullOrEmpty(this.Page.Request.Form[CheckBoxNamePrefix + name]) ? permissions & ~permission : permissions | permission;
        }

        /// <summary>
        /// One row: a check box for the permission, ticked when the role holds it and read-only
        /// when the role cannot be edited here, and its label.
        /// </summary>
        private void RenderPermissionLevel(HtmlTextWriter writer, string name, string resourceKey, SPBasePermissions permission)
        {
            var label = Resources.GetString(resourceKey, _cultureInfo);
            writer.Write(@"<tr><td valign=""top"" class=""ms-authoringcontrols""><input type=""checkbox"" id=""");
            writer.Write(CheckBoxNamePrefix + name);
            writer.Write(@""" name=""");
            writer.Write(CheckBoxNamePrefix + name);
            writer.Write(@""" value=""on""");
            if ((_selectedPermissions & permission) == permission)
            {
                writer.Write(@" checked=""checked""");
            }

            if (_topLevel)
            {
                writer.Write(@" disabled=""disabled""");
            }
            else
            {
                writer.Write(@" /><input type=""hidden"" name=""" + EditableFieldNamePrefix + name + @""" value=""on""");
            }

            writer.Write(@" /></td><td valign=""top"" class=""ms-authoringcontrols""><label for=""");
            writer.Write(CheckBoxNamePrefix + name);
            writer.Write(@""">");
            writer.Write(HttpUtility.HtmlEncode(!string.IsNullOrEmpty(label) ? label : resourceKey));
            writer.Write("</label></td></tr>");
        }
    }
}
