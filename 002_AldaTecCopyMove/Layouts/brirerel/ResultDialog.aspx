<%@ Page Language="C#" Inherits="AldaTec.CopyMove.ApplicationPages.ResultDialog, AldaTec.CopyMove" MasterPageFile="DialogMasterPage.master" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
    <asp:Literal ID="Message" runat="server" />
    <div id="DownloadDiv" runat="server" visible="false"><asp:HyperLink ID="DownloadLink" runat="server" /></div>
</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderButtons" runat="server">
    <asp:Button ID="ContinueButton" runat="server" Text="Continue" Visible="false" />
    <asp:Button ID="TargetButton" runat="server" Text="Go to destination" Visible="false" OnClientClick="TargetButtonClick(); return false;" />
    <asp:Button ID="CloseButton" runat="server" Text="Close" OnClientClick="return BRIREREL_CloseDialog();" />
</asp:Content>
