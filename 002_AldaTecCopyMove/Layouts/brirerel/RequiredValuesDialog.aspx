<%@ Page Language="C#" Inherits="AldaTec.CopyMove.ApplicationPages.RequiredValuesDialog, AldaTec.CopyMove" MasterPageFile="DialogMasterPage.master" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
    <table>
    <asp:Repeater ID="FormRepeater" runat="server">
        <ItemTemplate>
            <tr>
                <td><%# Eval("Title") %></td>
                <td><asp:Panel ID="FormFieldInput" runat="server" /><div class="cm-description"><asp:Literal ID="FormFieldDescription" runat="server" /></div></td>
            </tr>
        </ItemTemplate>
    </asp:Repeater>
    </table>
</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderButtons" runat="server">
    <asp:Button ID="ContinueButton" runat="server" Text="Continue" />
</asp:Content>
