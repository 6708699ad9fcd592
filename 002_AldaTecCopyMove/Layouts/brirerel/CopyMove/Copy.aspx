<%@ Page Language="C#" AutoEventWireup="false" Inherits="AldaTec.CopyMove.WebPages.CopyPage, AldaTec.CopyMove" MasterPageFile="~/_layouts/15/application.master" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<%@ Register TagPrefix="CopyMove" Namespace="AldaTec.CopyMove.WebControls" Assembly="AldaTec.CopyMove" %>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server"><SharePoint:EncodedLiteral ID="titleLiteral1" runat="server" /></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitleInTitleArea" runat="server"><SharePoint:EncodedLiteral ID="titleLiteral2" runat="server" /></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderPageDescription" runat="server"><SharePoint:EncodedLiteral ID="descriptionLiteral" runat="server" /></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
    <script type="text/javascript">
        // The destination tree calls MTSL (a list) or MTSF (a folder) with the chosen URL.
        function MTSL(url) { MTSF(url); }
        function MTSF(url) {
            document.getElementById('TargetUrl').value = url;
            document.getElementById('TargetUrlText').innerHTML = url.replace(/&/g, '&amp;').replace(/</g, '&lt;');
            document.getElementById('<%= copyButton.ClientID %>').disabled = false;
        }
        function AddSite(text) {
            var url = prompt(text, 'http://');
            var field = document.forms[0].NewSiteUrl;
            if (url) { field.value = url; } else { field.disabled = true; }
        }
        function RemoveSite(index) { __doPostBack('__Page', 'RemoveSite:' + index); }
    </script>
    <input type="hidden" id="TargetUrl" name="TargetUrl" value="" />
    <input type="hidden" name="SelectedItems" value="<%= HttpUtility.HtmlAttributeEncode(Request.QueryString["Item"]) %>" />
    <h3><asp:Literal ID="gridViewHeaderLiteral" runat="server" /></h3>
    <SharePoint:SPGridView ID="itemGrid" runat="server">
        <Columns>
            <asp:ImageField DataImageUrlField="IconUrl" />
            <asp:BoundField DataField="Name" HeaderText="Name" HtmlEncode="true" />
        </Columns>
    </SharePoint:SPGridView>
    <h3><asp:Literal ID="treeViewHeaderLiteral" runat="server" Text="Destination" /></h3>
    <CopyMove:TargetHierarchyTreeView ID="targetTree" runat="server" EnableViewState="false" />
    <p><asp:LinkButton ID="addSiteButton" runat="server" Text="Add a site" /></p>
    <p>Destination: <span id="TargetUrlText"></span></p>
    <p>
        <asp:CheckBox ID="includeVersionsCheckBox" runat="server" Text="Include the version history" /><br />
        <asp:CheckBox ID="includeSecurityCheckBox" runat="server" Text="Include the item permissions" />
    </p>
    <p>
        When done:
        <input type="radio" name="CompletionOption" value="completionReturnToSourceRadioButton" checked="checked" /> return to the source
        <input type="radio" name="CompletionOption" value="completionGoToTargetRadioButton" /> go to the destination
    </p>
    <p>
        <asp:Button ID="copyButton" runat="server" Text="Copy" />
        <asp:Button ID="cancelButton" runat="server" Text="Cancel" />
    </p>
    <p><asp:Literal ID="versionLiteral" runat="server" /><asp:Literal ID="licenseLiteral" runat="server" /></p>
</asp:Content>
