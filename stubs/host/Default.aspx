<%@ Page Language="C#" AutoEventWireup="true" ValidateRequest="false" %>
<%@ Import Namespace="DotNetNuke.Entities.Modules" %>
<%@ Import Namespace="DotNetNuke.Entities.Portals" %>
<%@ Import Namespace="DotNetNuke.Entities.Users" %>
<%--
  Stand-in for a DNN page: it sets up portal 0, the tab and the module, signs in the user named by the
  "hostuser" query value or cookie (or the start script's user; "anonymous" signs in nobody), and loads
  the module's EventManager control into its form, as DNN loads a module.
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
</script>
<!DOCTYPE html>
<html>
<head runat="server"><title>Events</title></head>
<body>
    <form id="form" runat="server" enctype="multipart/form-data"></form>
</body>
</html>
