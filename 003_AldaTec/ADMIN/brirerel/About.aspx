<%@ Assembly Name="AldaTec.Platform" %>
<%@ Page Language="C#" Inherits="AldaTec.Platform.WebPages.AboutPage" MasterPageFile="~/_layouts/15/application.master" %>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server">About SharePoint Products Platform</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitleInTitleArea" runat="server">About SharePoint Products Platform</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
    <p>The SharePoint Products Platform provides content deployment, licensing, logging and administration for the AldaTec products installed in this farm.</p>
    <p><a href="ManageLicense.aspx">Manage license</a></p>
</asp:Content>
