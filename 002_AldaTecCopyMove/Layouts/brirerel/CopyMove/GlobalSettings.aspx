<%@ Page Language="C#" AutoEventWireup="false" Inherits="AldaTec.CopyMove.WebPages.GlobalSettingsPage, AldaTec.CopyMove" MasterPageFile="~/_layouts/15/application.master" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server">CopyMove global settings</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitleInTitleArea" runat="server">CopyMove global settings</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
    <asp:ValidationSummary ID="validationSummary" runat="server" EnableClientScript="false" />
    <p>Site collections offered as destinations (one URL a line; {username} and {domain} are replaced):<br />
        <SharePoint:InputFormTextBox ID="siteCollectionUrls" runat="server" TextMode="MultiLine" Rows="4" Columns="60" /></p>
    <p>Compatible lists (one group of list template numbers a line, comma-separated):<br />
        <SharePoint:InputFormTextBox ID="compatibleLists" runat="server" TextMode="MultiLine" Rows="4" Columns="60" /></p>
    <p><asp:CheckBox ID="allowUserSites" runat="server" Text="Users may add their own destination sites" /></p>
    <p>Most items in one operation:
        <SharePoint:InputFormTextBox ID="maxTransactionItemCount" runat="server" Columns="8" />
        <asp:CompareValidator ID="maxTransactionItemCountValidator" runat="server" ControlToValidate="maxTransactionItemCount" Type="Integer" Operator="DataTypeCheck" EnableClientScript="false" ErrorMessage="The most items in one operation must be a whole number." Text="*" />
        <asp:RequiredFieldValidator ID="maxTransactionItemCountRequired" runat="server" ControlToValidate="maxTransactionItemCount" EnableClientScript="false" ErrorMessage="Enter the most items in one operation." Text="*" /></p>
    <p>Largest size of one operation (MB):
        <SharePoint:InputFormTextBox ID="maxTransactionSize" runat="server" Columns="8" />
        <asp:CompareValidator ID="maxTransactionSizeValidator" runat="server" ControlToValidate="maxTransactionSize" Type="Integer" Operator="DataTypeCheck" EnableClientScript="false" ErrorMessage="The largest size of one operation must be a whole number." Text="*" />
        <asp:RequiredFieldValidator ID="maxTransactionSizeRequired" runat="server" ControlToValidate="maxTransactionSize" EnableClientScript="false" ErrorMessage="Enter the largest size of one operation." Text="*" /></p>
    <p>Temporary files folder: <SharePoint:InputFormTextBox ID="tempFilesLocation" runat="server" Columns="60" /></p>
    <p><asp:CheckBox ID="useRecycleBin" runat="server" Text="Moved items go to the recycle bin" /></p>
    <p><asp:CheckBox ID="optionIncludeVersionHistory" runat="server" Text="Include the version history by default" /></p>
    <p><asp:CheckBox ID="optionIncludeItemPermissions" runat="server" Text="Include the item permissions by default" /></p>
    <p><asp:CheckBox ID="warningVersionHistoryLoss" runat="server" Text="Warn when version history would be lost" /></p>
    <p><asp:CheckBox ID="warningContentTypeLoss" runat="server" Text="Warn when content types would be lost" /></p>
    <p><asp:Button ID="okButton" runat="server" Text="OK" /></p>
</asp:Content>
