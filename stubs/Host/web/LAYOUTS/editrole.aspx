<%@ Page Language="C#" MasterPageFile="~/_layouts/15/application.master" %>
<%@ Register TagPrefix="wssawc" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<%-- Stand-in for SharePoint Server 2013: SharePoint's own editrole.aspx (Edit Permission Level), the page the platform's PostInstallJob patches. --%>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server">Edit Permission Level</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitleInTitleArea" runat="server">Edit Permission Level</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
<wssawc:InputFormCustomValidator id="CusValRightsSelected" runat="server" ErrorMessage="Select at least one permission." />
<div><asp:Button id="BtnSubmit" runat="server" Text="Submit" /></div>
</asp:Content>
