<%@ Page Language="C#" Inherits="AldaTec.CopyMove.ApplicationPages.ImportUploadDialog, AldaTec.CopyMove" MasterPageFile="DialogMasterPage.master" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
    <p><asp:Literal ID="DescriptionLiteral" runat="server" /></p>
    <div class="cm-field"><asp:FileUpload ID="ZipFileUpload" runat="server" /></div>
</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderButtons" runat="server">
    <asp:Button ID="NextButton" runat="server" Text="Next" />
</asp:Content>
