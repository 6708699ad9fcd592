<%@ Page Language="C#" Inherits="AldaTec.CopyMove.ApplicationPages.NewDocumentSetDialog, AldaTec.CopyMove" MasterPageFile="DialogMasterPage.master" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
    <p><asp:Literal ID="LocationLiteral" runat="server" /></p>
    <table>
        <tr id="ContentTypeRow" runat="server">
            <td><asp:Literal ID="ContentTypeLabelLiteral" runat="server" /></td>
            <td><asp:DropDownList ID="ContentTypeDropDown" runat="server" AutoPostBack="true" /></td>
        </tr>
        <tr>
            <td><asp:Literal ID="NameLabelLiteral" runat="server" /></td>
            <td><asp:TextBox ID="NameTextBox" runat="server" Columns="50" />
                <asp:CustomValidator ID="NameValidator" runat="server" ControlToValidate="NameTextBox" ValidateEmptyText="true" Display="Dynamic" /></td>
        </tr>
    </table>
    <table>
    <asp:Repeater ID="FormRepeater" runat="server">
        <ItemTemplate>
            <tr>
                <td><%# Eval("Title") %><%# Eval("Required") %></td>
                <td><asp:Panel ID="FormFieldInput" runat="server" /><div class="cm-description"><asp:Literal ID="FormFieldDescription" runat="server" /></div></td>
            </tr>
        </ItemTemplate>
    </asp:Repeater>
    </table>
</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderButtons" runat="server">
    <asp:Button ID="CreateButton" runat="server" Text="Create" />
    <asp:Button ID="CancelButton" runat="server" Text="Back" CausesValidation="false" />
</asp:Content>
