<%@ Page Language="C#" MasterPageFile="~/_layouts/15/application.master" %>
<%-- Stand-in for SharePoint Server 2013: Central Administration's own operations.aspx (Operations, a page of the ADMIN folder, served at _admin). --%>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server">Operations</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitleInTitleArea" runat="server">Operations</asp:Content>
