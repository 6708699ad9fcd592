<%@ Page Language="C#" %>
<%@ Import Namespace="Microsoft.SharePoint" %>
<%-- Stand-in for SharePoint Server 2013: a site's welcome page (default.aspx of the site definition, which SPRequestModule serves at the site's URL): the site's title. --%>
<!DOCTYPE html>
<html>
<head runat="server">
    <title><%: SPContext.Current.Web.Title %></title>
</head>
<body>
    <h1><%: SPContext.Current.Web.Title %></h1>
</body>
</html>
