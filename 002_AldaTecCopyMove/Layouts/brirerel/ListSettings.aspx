<%@ Page Language="C#" Inherits="AldaTec.CopyMove.ApplicationPages.ListSettingsPage, AldaTec.CopyMove" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>CopyMove list settings</title>
    <link rel="stylesheet" type="text/css" href="/_layouts/15/brirerel/CopyMoveDialog.css" />
</head>
<body>
    <form id="SettingsForm" runat="server">
        <h2>CopyMove list settings</h2>
        <asp:ValidationSummary ID="ValidationSummary" runat="server" />
        <div class="cm-field"><asp:CheckBox ID="EnabledActionsOverrideCheckBox" runat="server" Text="Override the enabled actions for this list" /></div>
        <div class="cm-field"><asp:CheckBox ID="CopyActionCheckBox" runat="server" Text="Copy" /></div>
        <div class="cm-field"><asp:CheckBox ID="MoveActionCheckBox" runat="server" Text="Move" /></div>
        <div class="cm-field"><asp:CheckBox ID="ExportActionCheckBox" runat="server" Text="Export" /></div>
        <div class="cm-field"><asp:CheckBox ID="ImportActionCheckBox" runat="server" Text="Import" /></div>
        <div class="cm-field"><asp:CheckBox ID="HideDestinationCheckBox" runat="server" Text="Hide this list as a destination" /></div>
        <div class="cm-buttons"><asp:Button ID="OkButton" runat="server" Text="OK" /></div>
    </form>
</body>
</html>
