<%@ Page Language="C#" Inherits="AldaTec.CopyMove.AdminPages.FarmSettingsPage, AldaTec.CopyMove" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>CopyMove farm settings</title>
    <link rel="stylesheet" type="text/css" href="/_layouts/15/brirerel/CopyMoveDialog.css" />
</head>
<body>
    <form id="SettingsForm" runat="server">
        <h2>CopyMove farm settings</h2>
        <asp:ValidationSummary ID="ValidationSummary" runat="server" />
        <h3>Enabled actions</h3>
        <div class="cm-field"><asp:CheckBox ID="CopyActionCheckBox" runat="server" Text="Copy" /></div>
        <div class="cm-field"><asp:CheckBox ID="MoveActionCheckBox" runat="server" Text="Move" /></div>
        <div class="cm-field"><asp:CheckBox ID="ExportActionCheckBox" runat="server" Text="Export" /></div>
        <div class="cm-field"><asp:CheckBox ID="ImportActionCheckBox" runat="server" Text="Import" /></div>
        <h3>Destinations</h3>
        <div class="cm-field"><label>Allowed destination sites (one URL a line)</label><SharePoint:InputFormTextBox ID="SiteUrls" runat="server" TextMode="MultiLine" Rows="4" Columns="60" /></div>
        <div class="cm-field"><label>Compatible list groups (one a line)</label><SharePoint:InputFormTextBox ID="CompatibleLists" runat="server" TextMode="MultiLine" Rows="4" Columns="60" /></div>
        <div class="cm-field"><label>Links list URL</label><SharePoint:InputFormTextBox ID="LinksListUrl" runat="server" Columns="60" /></div>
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
        <SharePoint:InputFormSection ID="TransactionLimitsSection" runat="server" Title="Transaction limits">
        <div class="cm-field"><label>Maximum items per transaction (users)</label><SharePoint:InputFormTextBox ID="MaxTransactionItemCount" runat="server" Columns="60" /><asp:RequiredFieldValidator ID="MaxTransactionItemCountRequired" runat="server" ControlToValidate="MaxTransactionItemCount" ErrorMessage="Maximum items per transaction (users): a value is required." Display="Dynamic" Text="*" /><asp:CompareValidator ID="MaxTransactionItemCountNumber" runat="server" ControlToValidate="MaxTransactionItemCount" Operator="DataTypeCheck" Type="Integer" ErrorMessage="Maximum items per transaction (users): enter a whole number." Display="Dynamic" Text="*" /></div>
        <div class="cm-field"><label>Maximum transaction size in MB (users)</label><SharePoint:InputFormTextBox ID="MaxTransactionSize" runat="server" Columns="60" /><asp:RequiredFieldValidator ID="MaxTransactionSizeRequired" runat="server" ControlToValidate="MaxTransactionSize" ErrorMessage="Maximum transaction size in MB (users): a value is required." Display="Dynamic" Text="*" /><asp:CompareValidator ID="MaxTransactionSizeNumber" runat="server" ControlToValidate="MaxTransactionSize" Operator="DataTypeCheck" Type="Integer" ErrorMessage="Maximum transaction size in MB (users): enter a whole number." Display="Dynamic" Text="*" /></div>
        <div class="cm-field"><label>Maximum items per transaction (administrators)</label><SharePoint:InputFormTextBox ID="MaxAdminTransactionItemCount" runat="server" Columns="60" /><asp:RequiredFieldValidator ID="MaxAdminTransactionItemCountRequired" runat="server" ControlToValidate="MaxAdminTransactionItemCount" ErrorMessage="Maximum items per transaction (administrators): a value is required." Display="Dynamic" Text="*" /><asp:CompareValidator ID="MaxAdminTransactionItemCountNumber" runat="server" ControlToValidate="MaxAdminTransactionItemCount" Operator="DataTypeCheck" Type="Integer" ErrorMessage="Maximum items per transaction (administrators): enter a whole number." Display="Dynamic" Text="*" /></div>
        <div class="cm-field"><label>Maximum transaction size in MB (administrators)</label><SharePoint:InputFormTextBox ID="MaxAdminTransactionSize" runat="server" Columns="60" /><asp:RequiredFieldValidator ID="MaxAdminTransactionSizeRequired" runat="server" ControlToValidate="MaxAdminTransactionSize" ErrorMessage="Maximum transaction size in MB (administrators): a value is required." Display="Dynamic" Text="*" /><asp:CompareValidator ID="MaxAdminTransactionSizeNumber" runat="server" ControlToValidate="MaxAdminTransactionSize" Operator="DataTypeCheck" Type="Integer" ErrorMessage="Maximum transaction size in MB (administrators): enter a whole number." Display="Dynamic" Text="*" /></div>
        </SharePoint:InputFormSection>
        <div class="cm-field"><label>Temporary files location</label><SharePoint:InputFormTextBox ID="TempFilesLocation" runat="server" Columns="60" /><asp:RequiredFieldValidator ID="TempFilesLocationRequired" runat="server" ControlToValidate="TempFilesLocation" ErrorMessage="Temporary files location: a folder is required." Display="Dynamic" Text="*" /></div>
        <div class="cm-buttons"><asp:Button ID="ResetButton" runat="server" Text="Reset to defaults" CausesValidation="false" /> <asp:Button ID="OkButton" runat="server" Text="OK" /></div>
    </form>
</body>
</html>
