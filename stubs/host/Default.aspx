<%@ Page Language="C#" AutoEventWireup="true" ValidateRequest="false" %>
<%@ Import Namespace="DotNetNuke.Entities.Modules" %>
<%@ Import Namespace="DotNetNuke.Entities.Portals" %>
<%@ Import Namespace="DotNetNuke.Entities.Users" %>
<%--
  Stand-in for a DNN page: it sets up portal 0, the tab, the module and the signed-in user (the DNN
  stand-in's sign-in: the "hostuser" query value or cookie, or the start script's user; "anonymous" is
  nobody), and loads the module's EventManager control into its form, as DNN loads a module.
--%>
<script runat="server">
    protected void Page_Init(object sender, EventArgs e)
    {
        PortalModuleBase module = (PortalModuleBase)LoadControl("~/desktopmodules/lanravexnews/EventManager.ascx");
        module.ID = "EventManager";
        module.PortalSettings = PortalController.GetCurrentPortalSettings();
        module.TabId = 1;
        module.ModuleId = 1;
        module.UserInfo = UserController.GetCurrentUserInfo();
        form.Controls.Add(module);
    }

    // Mono indents a multi-line text box's text after its leading line break, so each postback would add
    // tabs to it: the page is written without indentation.
    protected override HtmlTextWriter CreateHtmlTextWriter(System.IO.TextWriter tw)
    {
        return new HtmlTextWriter(tw, string.Empty);
    }
</script>
<!DOCTYPE html>
<html>
<head runat="server"><title>Events</title></head>
<body>
    <form id="form" runat="server" enctype="multipart/form-data"></form>
</body>
</html>
