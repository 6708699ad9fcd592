<%@ Assembly Name="AldaTec.Platform" %>
<%@ Page Language="C#" Inherits="AldaTec.Platform.WebPages.LicenseInfoPage" MasterPageFile="~/_layouts/15/application.master" %>
<%@ Register TagPrefix="BRIREREL" Namespace="AldaTec.Platform.WebControls" Assembly="AldaTec.Platform" %>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server">License Information</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitleInTitleArea" runat="server">License Information</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
    <BRIREREL:LicenseInfo runat="server" />
    <asp:Button ID="resetButton" runat="server" Text="Reload" />
</asp:Content>
