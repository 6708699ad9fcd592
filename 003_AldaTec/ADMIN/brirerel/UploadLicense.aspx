<%@ Assembly Name="AldaTec.Platform" %>
<%@ Page Language="C#" Inherits="AldaTec.Platform.AdminPages.UploadLicensePage" MasterPageFile="~/_layouts/15/application.master" %>
<%@ Register TagPrefix="BRIREREL" Namespace="AldaTec.Platform.WebControls" Assembly="AldaTec.Platform" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server">Upload License</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitleInTitleArea" runat="server">Upload License</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderPageDescription" runat="server">Upload a license file or paste the text of a license.</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
    <table>
        <BRIREREL:InputFormError ID="FormError" runat="server" />
        <tr><td>License file:</td><td><asp:FileUpload ID="LicenseFileUpload" runat="server" /></td></tr>
        <tr><td>License text:</td><td><SharePoint:InputFormTextBox ID="LicenseFileText" runat="server" TextMode="MultiLine" Rows="12" Columns="70" /></td></tr>
    </table>
    <asp:Button ID="ButtonOk" runat="server" Text="OK" />
    <a href="ManageLicense.aspx">Cancel</a>
</asp:Content>
