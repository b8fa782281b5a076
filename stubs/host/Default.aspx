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
        string userName = Request.QueryString["hostuser"];
        if (userName != null)
        {
            Response.Cookies.Add(new HttpCookie("hostuser", userName));
        }
        else if (Request.Cookies["hostuser"] != null)
        {
            userName = Request.Cookies["hostuser"].Value;
        }
        userName = userName ?? Environment.GetEnvironmentVariable("EVENTMANAGER_USER") ?? "admin";

        PortalModuleBase module = (PortalModuleBase)LoadControl("~/desktopmodules/lanravexnews/EventManager.ascx");
        module.ID = "EventManager";
        module.PortalSettings = new PortalSettings
        {
            PortalId = 0,
            PortalName = "Events Portal",
            AdministratorRoleName = "Administrators",
            HomeDirectory = ResolveUrl("~/Portals/0/"),
            HomeDirectoryMapPath = Server.MapPath("~/Portals/0/"),
            TimeZone = TimeZoneInfo.Utc
        };
        module.TabId = 1;
        module.ModuleId = 1;
        module.UserInfo = (userName == "anonymous" ? null : UserController.GetUserByName(0, userName)) ?? new UserInfo();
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
