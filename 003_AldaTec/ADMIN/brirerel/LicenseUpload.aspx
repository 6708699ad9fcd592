<%@ Assembly Name="AldaTec.Platform" %>
<%@ Page Language="C#" Inherits="AldaTec.Platform.WebPages.LicenseUploadPage" MasterPageFile="~/_layouts/15/application.master" %>
<%@ Register TagPrefix="BRIREREL" Namespace="AldaTec.Platform.WebControls" Assembly="AldaTec.Platform" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server">Upload License</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitleInTitleArea" runat="server">Upload License</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
    <table>
        <BRIREREL:InputFormError ID="formError" runat="server" />
        <tr><td>License file:</td><td><asp:FileUpload ID="licenseFileUpload" runat="server" /></td></tr>
        <tr><td>License text:</td><td><SharePoint:InputFormTextBox ID="licenseFileText" runat="server" TextMode="MultiLine" Rows="12" Columns="70" /></td></tr>
    </table>
    <asp:Button ID="buttonOk" runat="server" Text="OK" />
    <a href="LicenseInfo.aspx">Cancel</a>
</asp:Content>
