<%@ Page Language="C#" Inherits="AldaTec.CopyMove.ApplicationPages.TestDialog, AldaTec.CopyMove" MasterPageFile="DialogMasterPage.master" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
    <h3>URL parameters</h3>
    <asp:Label ID="UrlParamsLabel" runat="server" />
    <h3>Form parameters</h3>
    <asp:Label ID="FormParamsLabel" runat="server" />
</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderButtons" runat="server">

</asp:Content>
