<%@ Page Language="C#" AutoEventWireup="false" Inherits="AldaTec.CopyMove.WebPages.ErrorPage, AldaTec.CopyMove" MasterPageFile="~/_layouts/15/application.master" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server"><SharePoint:EncodedLiteral ID="titleLiteral1" runat="server" Text="Error" /></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitleInTitleArea" runat="server"><SharePoint:EncodedLiteral ID="titleLiteral2" runat="server" Text="Error" /></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
    <div><SharePoint:EncodedLiteral ID="errorMessageLiteral" runat="server" EncodeMethod="NoEncode" /></div>
    <p><asp:HyperLink ID="returnLink" runat="server" Text="Go back" /></p>
</asp:Content>
