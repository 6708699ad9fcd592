<%@ Page Language="C#" %>
<%@ Import Namespace="Microsoft.SharePoint" %>
<%-- Stand-in for SharePoint Server 2013: the view page of a list (SharePoint's TEMPLATE\Pages\viewpage.aspx, which SPRequestModule serves at each view's URL) with what the site's master page holds around it: the AdditionalPageHead delegate control, the ScriptLinks of the active custom actions, the page context script, the selection of the client API (SP.ListOperation.Selection, over the items' boxes), the ribbon, the list's Actions menu and the view's items (of the folder ?RootFolder= opens) with their item menus. --%>
<script runat="server">
    protected SPList List { get { return SPContext.Current.List; } }

    protected SPView View
    {
        get
        {
            foreach (SPView view in this.List.Views)
            {
                if (string.Equals(view.ServerRelativeUrl, Uri.UnescapeDataString(Request.RawUrl.Split('?')[0]), StringComparison.OrdinalIgnoreCase))
                {
                    return view;
                }
            }

            return this.List.DefaultView;
        }
    }

    protected override void OnInit(EventArgs e)
    {
        base.OnInit(e);
        this.aspnetForm.Action = Request.RawUrl;
        this.Items.Query = new SPQuery(this.View);
        if (!string.IsNullOrEmpty(Request.QueryString["RootFolder"]))
        {
            this.Items.Query.Folder = SPContext.Current.Web.GetFolder(Request.QueryString["RootFolder"]);
        }

        this.Items.List = this.List;
    }
</script>
<!DOCTYPE html>
<html>
<head runat="server">
    <title><%: List.Title %> - <%: View.Title %></title>
    <script type="text/javascript">
        var _spBodyOnLoadFunctionNames = [];
        var _spPageContextInfo = { webServerRelativeUrl: <%= HttpUtility.JavaScriptStringEncode(SPContext.Current.Web.ServerRelativeUrl, true) %>, siteServerRelativeUrl: <%= HttpUtility.JavaScriptStringEncode(SPContext.Current.Site.ServerRelativeUrl, true) %>, pageListId: "<%= List.ID.ToString("B") %>" };
        var SP = { ListOperation: { Selection: { getSelectedItems: function () { var boxes = document.querySelectorAll("input.s4-itm-cbx:checked"), items = []; for (var i = 0; i < boxes.length; i++) { items.push({ id: Number(boxes[i].value) }); } return items; } } } };
        window.onload = function () { for (var i = 0; i < _spBodyOnLoadFunctionNames.length; i++) { window[_spBodyOnLoadFunctionNames[i]](); } };
    </script>
    <SharePoint:ScriptLink runat="server" />
    <SharePoint:DelegateControl ControlId="AdditionalPageHead" AllowMultipleControls="true" runat="server" />
</head>
<body>
    <form id="aspnetForm" runat="server">
        <SharePoint:SPRibbon id="SPRibbon" runat="server" />
        <h1><%: List.Title %></h1>
        <div class="ms-menutoolbar">Actions: <SharePoint:FeatureMenuTemplate Location="Microsoft.SharePoint.StandardMenu" GroupId="ActionsMenu" runat="server" /></div>
        <SharePoint:ListViewByQuery id="Items" runat="server" />
    </form>
</body>
</html>
