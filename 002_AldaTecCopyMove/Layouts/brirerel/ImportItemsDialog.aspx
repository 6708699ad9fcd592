<%@ Page Language="C#" Inherits="AldaTec.CopyMove.ApplicationPages.ImportItemsDialog, AldaTec.CopyMove" MasterPageFile="DialogMasterPage.master" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
    <div class="cm-field">
        <label for="TargetTextBox">Import into</label>
        <asp:TextBox ID="TargetTextBox" runat="server" Columns="70" />
        <asp:CustomValidator ID="TargetTextBoxValidator" runat="server" ControlToValidate="TargetTextBox" ValidateEmptyText="true" Display="None" />
    </div>
    <div id="OptionsRow" runat="server">
        <div id="IncludeSystemPropertiesDiv" runat="server" class="cm-field"><asp:CheckBox ID="IncludeSystemPropertiesCheckBox" runat="server" Checked="true" Text="Include system properties (created, modified, author, editor)" /></div>
        <div id="IncludeVersionsDiv" runat="server" class="cm-field"><asp:CheckBox ID="IncludeVersionsCheckBox" runat="server" Checked="true" Text="Include version history" /></div>
        <div id="IncludeSecurityDiv" runat="server" class="cm-field"><asp:CheckBox ID="IncludeSecurityCheckBox" runat="server" Text="Include item permissions" /></div>
    </div>
</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderButtons" runat="server">
    <asp:Button ID="ImportButton" runat="server" Text="Import" />
</asp:Content>
