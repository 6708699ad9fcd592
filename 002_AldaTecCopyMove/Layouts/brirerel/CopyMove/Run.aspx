<%@ Page Language="C#" AutoEventWireup="false" Inherits="AldaTec.CopyMove.WebPages.RunPage, AldaTec.CopyMove" MasterPageFile="~/_layouts/15/application.master" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server"><SharePoint:EncodedLiteral ID="titleLiteral1" runat="server" /></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitleInTitleArea" runat="server"><SharePoint:EncodedLiteral ID="titleLiteral2" runat="server" /></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
    <p><SharePoint:EncodedLiteral ID="operationLiteral" runat="server" /></p>
    <p id="ProgressBar"><SharePoint:EncodedLiteral ID="progressBarLiteral" runat="server" /></p>
    <script type="text/javascript">
        // The page polls the job through its callback: Progress:<n>, Progress:Error,
        // Progress:Warning or Progress:Message_<text>.
        var progressTimer = null;
        function ReceiveServerData(arg) {
            var value = arg.substring(9);
            if (value == 'Error') { window.clearInterval(progressTimer); RedirectToErrorPage(); }
            else if (value == 'Warning') { window.clearInterval(progressTimer); RedirectToWarningPage(); }
            else if (value.indexOf('Message_') == 0) { alert(value.substring(8)); }
            else {
                document.getElementById('ProgressBar').innerHTML = value + ' %';
                if (value == '100') {
                    window.clearInterval(progressTimer);
                    var field = document.forms[0].RedirectOnCompletionUrl;
                    if (field && field.value) { window.location.href = field.value; }
                }
            }
        }
        function ProcessCallBackError(message) { document.getElementById('ProgressBar').innerHTML = message; }
        if (typeof GetProgress == 'function') { progressTimer = window.setInterval(GetProgress, 1000); }
    </script>
</asp:Content>
