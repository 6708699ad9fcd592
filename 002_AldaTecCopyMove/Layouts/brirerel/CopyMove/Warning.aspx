<%@ Page Language="C#" AutoEventWireup="false" Inherits="AldaTec.CopyMove.WebPages.WarningPage, AldaTec.CopyMove" MasterPageFile="~/_layouts/15/application.master" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server">Warning</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitleInTitleArea" runat="server">Warning</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
    <div><SharePoint:EncodedLiteral ID="warningMessageLiteral" runat="server" EncodeMethod="NoEncode" /></div>
    <p>
        <asp:Button ID="continueButton" runat="server" Text="Continue" />
        <asp:Button ID="cancelButton" runat="server" Text="Cancel" />
    </p>
</asp:Content>
