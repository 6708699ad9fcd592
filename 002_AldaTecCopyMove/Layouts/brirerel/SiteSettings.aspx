<%@ Page Language="C#" Inherits="AldaTec.CopyMove.ApplicationPages.SiteSettingsPage, AldaTec.CopyMove" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>CopyMove site collection settings</title>
    <link rel="stylesheet" type="text/css" href="/_layouts/15/brirerel/CopyMoveDialog.css" />
</head>
<body>
    <form id="SettingsForm" runat="server">
        <h2>CopyMove site collection settings</h2>
        <asp:ValidationSummary ID="ValidationSummary" runat="server" />
        <div class="cm-field"><asp:CheckBox ID="OverrideCheckBox" runat="server" Text="Override the central settings for this site collection" /></div>
        <h3>Enabled actions</h3>
        <div class="cm-field"><asp:CheckBox ID="CopyActionCheckBox" runat="server" Text="Copy" /></div>
        <div class="cm-field"><asp:CheckBox ID="MoveActionCheckBox" runat="server" Text="Move" /></div>
        <div class="cm-field"><asp:CheckBox ID="ExportActionCheckBox" runat="server" Text="Export" /></div>
        <div class="cm-field"><asp:CheckBox ID="ImportActionCheckBox" runat="server" Text="Import" /></div>
        <h3>Destinations</h3>
        <div class="cm-field"><label>Allowed destination sites (one URL a line)</label><SharePoint:InputFormTextBox ID="SiteUrls" runat="server" TextMode="MultiLine" Rows="4" Columns="60" /></div>
        <div class="cm-field"><label>Compatible list groups (one a line)</label><SharePoint:InputFormTextBox ID="CompatibleLists" runat="server" TextMode="MultiLine" Rows="4" Columns="60" /></div>
        <h3>Options</h3>
        <div class="cm-field"><label>Copy: system properties</label><asp:DropDownList ID="CopyPropertiesOption" runat="server" /></div>
        <div class="cm-field"><label>Copy: versions</label><asp:DropDownList ID="CopyVersionsOption" runat="server" /></div>
        <div class="cm-field"><label>Copy: permissions</label><asp:DropDownList ID="CopyPermissionsOption" runat="server" /></div>
        <div class="cm-field"><label>Move: system properties</label><asp:DropDownList ID="MovePropertiesOption" runat="server" /></div>
        <div class="cm-field"><label>Move: versions</label><asp:DropDownList ID="MoveVersionsOption" runat="server" /></div>
        <div class="cm-field"><label>Move: permissions</label><asp:DropDownList ID="MovePermissionsOption" runat="server" /></div>
        <div class="cm-field"><asp:CheckBox ID="IncludeMySiteCheckBox" runat="server" Text="Include My Site" /></div>
        <div class="cm-field"><asp:CheckBox ID="IncludeFollowedSitesCheckBox" runat="server" Text="Include followed sites" /></div>
        <div class="cm-field"><asp:CheckBox ID="AllowUserSitesCheckBox" runat="server" Text="Allow user sites" /></div>
        <div class="cm-field"><asp:CheckBox ID="WarningVersionHistoryLoss" runat="server" Text="Warn on version history loss" /></div>
        <div class="cm-field"><asp:CheckBox ID="WarningContentTypeLoss" runat="server" Text="Warn on content type loss" /></div>
        <div class="cm-field"><asp:CheckBox ID="WarningMetadataLossCheckBox" runat="server" Text="Warn on metadata loss" /></div>
        <div class="cm-field"><asp:CheckBox ID="UsePermissionLevelsCheckBox" runat="server" Text="Use CopyMove permission levels" /></div>
        <div class="cm-field"><asp:CheckBox ID="UseRecycleBinCheckBox" runat="server" Text="Use the recycle bin for moved items" /></div>
        <div class="cm-field"><label>Custom script URL</label><SharePoint:InputFormTextBox ID="CustomJSUrl" runat="server" Columns="60" /><asp:RegularExpressionValidator ID="CustomJSUrlValidator" runat="server" ControlToValidate="CustomJSUrl" ValidationExpression="^(~|/|https?://)\S*$" ErrorMessage="The custom script URL must start with ~, / or http(s)://." Display="Dynamic" Text="*" /></div>
        <div class="cm-buttons"><asp:Button ID="OkButton" runat="server" Text="OK" /></div>
    </form>
</body>
</html>
