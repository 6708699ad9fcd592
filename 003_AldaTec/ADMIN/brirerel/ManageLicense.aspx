<%@ Assembly Name="AldaTec.Platform" %>
<%@ Page Language="C#" Inherits="AldaTec.Platform.AdminPages.ManageLicensePage" MasterPageFile="~/_layouts/15/application.master" %>
<%@ Register TagPrefix="BRIREREL" Namespace="AldaTec.Platform.WebControls" Assembly="AldaTec.Platform" %>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server">Manage License</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitleInTitleArea" runat="server">Manage License</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
    <BRIREREL:LicenseInfo runat="server" />
    <asp:Button ID="ResetButton" runat="server" Text="Reset" />
</asp:Content>
