<%@ Assembly Name="AldaTec.Platform" %>
<%@ Page Language="C#" Inherits="AldaTec.Platform.WebPages.PlatformSettingsPage" MasterPageFile="~/_layouts/15/application.master" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server">Platform Settings</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitleInTitleArea" runat="server">Platform Settings</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
    <p><SharePoint:EncodedLiteral ID="traceLogPathLiteral" runat="server" /></p>
    <p><asp:CheckBox ID="enableDetailedLoggingCheckBox" runat="server" Text="Enable detailed logging" /></p>
    <asp:Button ID="buttonOk" runat="server" Text="OK" />
</asp:Content>
