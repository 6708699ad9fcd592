<%@ Page Language="C#" Inherits="AldaTec.CopyMove.ApplicationPages.ProgressDialog, AldaTec.CopyMove" MasterPageFile="DialogMasterPage.master" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
    <p>Please wait&hellip;</p>
    <script type="text/javascript">
        // The result page waits for the transaction to finish; it is opened with the same query.
        window.setTimeout(function () { window.location.href = 'ResultDialog.aspx' + window.location.search; }, 1000);
    </script>
</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderButtons" runat="server">

</asp:Content>
