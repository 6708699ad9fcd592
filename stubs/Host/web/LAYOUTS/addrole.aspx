<%@ Page Language="C#" MasterPageFile="~/_layouts/15/application.master" %>
<%@ Register TagPrefix="wssawc" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<%@ Import Namespace="System.Linq" %>
<%@ Import Namespace="Microsoft.SharePoint" %>
<%-- Stand-in for SharePoint Server 2013: SharePoint's own addrole.aspx (Add a Permission Level), the page the platform's PostInstallJob patches. --%>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server">Add a Permission Level</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitleInTitleArea" runat="server">Add a Permission Level</asp:Content>
<script runat="server">
    // The page's own work, plainly: the posted name becomes a new permission level (before the controls
    // of the page load), then the page shows it on editrole.aspx.
    protected void Page_Load(object sender, EventArgs e)
    {
        string name = this.txtRoleName.Text.Trim();
        if (this.IsPostBack && name.Length > 0 && !SPContext.Current.Web.RoleDefinitions.Cast<SPRoleDefinition>().Any(r => string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase)))
        {
            SPContext.Current.Web.RoleDefinitions.Add(new SPRoleDefinition { Name = name });
        }
    }

    protected void BtnSubmit_Click(object sender, EventArgs e)
    {
        this.Response.Redirect("editrole.aspx?role=" + HttpUtility.UrlEncode(this.txtRoleName.Text.Trim()));
    }
</script>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
<div>Name: <wssawc:InputFormTextBox id="txtRoleName" runat="server" /></div>
<wssawc:InputFormCustomValidator id="CusValRightsSelected" runat="server" ErrorMessage="Select at least one permission." />
<div><asp:Button id="BtnSubmit" runat="server" Text="Create" OnClick="BtnSubmit_Click" /></div>
</asp:Content>
