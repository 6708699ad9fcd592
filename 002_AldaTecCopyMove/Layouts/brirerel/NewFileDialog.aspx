<%@ Page Language="C#" Inherits="AldaTec.CopyMove.ApplicationPages.NewFileDialog, AldaTec.CopyMove" MasterPageFile="DialogMasterPage.master" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
    <table>
        <tr><td>Content type</td><td><asp:DropDownList ID="ContentTypeDropDown" runat="server" AutoPostBack="true" /></td></tr>
        <tr><td>File name</td><td><asp:TextBox ID="FileName" runat="server" Columns="50" /><asp:Label ID="FileExtension" runat="server" />
            <asp:CustomValidator ID="FileNameValidator" runat="server" ControlToValidate="FileName" ValidateEmptyText="true" Display="Dynamic" /></td></tr>
    </table>
    <table>
    <asp:Repeater ID="FormRepeater" runat="server">
        <ItemTemplate>
            <tr>
                <td><asp:Literal ID="FormFieldTitle" runat="server" /></td>
                <td><asp:Panel ID="FormFieldInput" runat="server" /><div class="cm-description"><asp:Literal ID="FormFieldDescription" runat="server" /></div></td>
            </tr>
        </ItemTemplate>
    </asp:Repeater>
    </table>
</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderButtons" runat="server">
    <asp:Button ID="ContinueButton" runat="server" Text="Continue" />
</asp:Content>
