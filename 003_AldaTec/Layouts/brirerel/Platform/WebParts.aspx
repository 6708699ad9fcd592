<%@ Assembly Name="AldaTec.Platform" %>
<%@ Page Language="C#" Inherits="AldaTec.Platform.WebPages.BRIRERELWebPartPage" MasterPageFile="~/_layouts/15/application.master" %>
<%@ Register TagPrefix="BRIREREL" Namespace="AldaTec.Platform.WebParts" Assembly="AldaTec.Platform" %>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server">Web Parts</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitleInTitleArea" runat="server">Web Parts</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
    <BRIREREL:HtmlViewer ID="HtmlViewer" runat="server" PageUrl="~site/Shared Documents/Welcome.html" />
    <BRIREREL:ListViewer ID="ListViewer" runat="server" ListUrl="~site/Shared Documents" ViewFields="FileLeafRef;Title" WhereExpression="FileLeafRef={name}" OrderByFields="FileLeafRef" />
</asp:Content>
