<%@ Page Language="C#" Inherits="AldaTec.CopyMove.ApplicationPages.MoveTargetDialog, AldaTec.CopyMove" MasterPageFile="DialogMasterPage.master" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
    <div class="cm-field">
        <label for="TargetTextBox">Destination folder</label>
        <asp:TextBox ID="TargetTextBox" runat="server" Columns="70" AutoPostBack="true" />
        <asp:ImageButton ID="NewFolderButton" runat="server" ImageUrl="/_layouts/15/images/brirerel/NewFolder16.png" AlternateText="New folder" ToolTip="New folder" />
        <asp:CustomValidator ID="TargetTextBoxValidator" runat="server" ControlToValidate="TargetTextBox" ValidateEmptyText="true" Display="None" />
    </div>
    <div id="DestinationTree" class="cm-tree"></div>
    <div id="OptionsRow" runat="server">
        <div id="IncludeSystemPropertiesDiv" runat="server" class="cm-field"><asp:CheckBox ID="IncludeSystemPropertiesCheckBox" runat="server" Text="Include system properties (created, modified, author, editor)" /></div>
        <div id="IncludeVersionsDiv" runat="server" class="cm-field"><asp:CheckBox ID="IncludeVersionsCheckBox" runat="server" Text="Include version history" /></div>
        <div id="IncludeSecurityDiv" runat="server" class="cm-field"><asp:CheckBox ID="IncludeSecurityCheckBox" runat="server" Text="Include item permissions" /></div>
    </div>
    <script type="text/javascript" src="CopyMoveTree.js"></script>
</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderButtons" runat="server">
    <asp:Button ID="MoveButton" runat="server" Text="Move" />
</asp:Content>
