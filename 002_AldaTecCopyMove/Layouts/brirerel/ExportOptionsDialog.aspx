<%@ Page Language="C#" Inherits="AldaTec.CopyMove.ApplicationPages.ExportOptionsDialog, AldaTec.CopyMove" MasterPageFile="DialogMasterPage.master" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
    <div id="OptionsRow" runat="server">
        <div id="IncludeVersionsDiv" runat="server" class="cm-field"><asp:CheckBox ID="IncludeVersionsCheckBox" runat="server" Text="Include version history" /></div>
        <div id="IncludeSecurityDiv" runat="server" class="cm-field"><asp:CheckBox ID="IncludeSecurityCheckBox" runat="server" Text="Include item permissions" /></div>
    </div>
</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderButtons" runat="server">
    <asp:Button ID="ExportButton" runat="server" Text="Export" />
</asp:Content>
