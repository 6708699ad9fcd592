<%@ Page Language="C#" Inherits="AldaTec.CopyMove.ApplicationPages.ExportItemsDialog, AldaTec.CopyMove" MasterPageFile="DialogMasterPage.master" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
    <SharePoint:SPGridView ID="ItemGrid" runat="server" AutoGenerateColumns="false" EnableViewState="false" />
    <div class="cm-field"><asp:CheckBox ID="IncludeVersionsCheckBox" runat="server" Text="Include version history" /></div>
    <div class="cm-field"><asp:CheckBox ID="IncludeSecurityCheckBox" runat="server" Text="Include item permissions" /></div>
</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderButtons" runat="server">
    <asp:Button ID="ExportButton" runat="server" Text="Export" />
</asp:Content>
