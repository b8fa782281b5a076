<%@ Page Language="C#" %>
<%@ Import Namespace="System.Data" %>
<%@ Import Namespace="System.Text" %>
<%@ Import Namespace="DotNetNuke.Entities.Portals" %>
<%@ Import Namespace="DotNetNuke.Entities.Users" %>
<%@ Import Namespace="EvriRen.Modules.LanraVexNews" %>
<%@ Import Namespace="EvriRen.Modules.LanraVexNews.Events" %>
<%@ Import Namespace="EvriRen.Modules.LanraVexnews.Library" %>
<%--
  Sends an event's (or occurrence's) registrants as an Excel file, laid out as the attendee screen's export:
  the event's title, a blank row, the column names, then a row per registrant. Only a user who may edit the
  event gets it; an event without registrants gives no file, as the screen's export writes none.
--%>
<script runat="server">
    protected void Page_Load(object sender, EventArgs e)
    {
        int articleId = Convert.ToInt32(Request.QueryString["ArticleID"]), moduleId = Convert.ToInt32(Request.QueryString["ModuleId"]);
        int? recurringId = string.IsNullOrEmpty(Request.QueryString["RecurringID"]) ? (int?)null : Convert.ToInt32(Request.QueryString["RecurringID"]);
        PortalSettings portalSettings = PortalController.GetCurrentPortalSettings();
        UserInfo user = UserController.GetCurrentUserInfo();
        SettingsController settingsController = new SettingsController();
        SettingsController.NewsPortalSettings portal = settingsController.GetPortalSettings(portalSettings.PortalId);
        SettingsController.NewsModuleSettings module = settingsController.GetModuleSettings(portal, moduleId);
        PermissionsController permissionsController = new PermissionsController();
        PermissionsController.Permissions permissions = permissionsController.GetPermissions(portalSettings, user, module);
        bool isAdmin = user.IsSuperUser || user.IsInRole(portalSettings.AdministratorRoleName);
        if (user.UserID == -1 || !(permissions.AddArticleToAll || permissionsController.HasUserEditPermissionsByArticleID(portalSettings.PortalId, moduleId, user.UserID, articleId,
            permissions.AddEditCategories, isAdmin, module.UserCanEditOnlyTheirArticles, module.PermissionsPMSource)))
        {
            Response.StatusCode = 403;
            Response.End();
        }
        ArticleEventShortData eventData = EventsDataDB.GetArticleEventViewData(articleId, recurringId, string.Empty);
        DataSet registrants = eventData == null ? null : EventsDataDB.GetRegistratedUsersData(articleId, recurringId, eventData.RegistrationType == 0, portal.PaymentEnabled && eventData.PaymentEnabled);
        if (registrants == null || registrants.Tables[0].Rows.Count == 0)
        {
            Response.StatusCode = eventData == null ? 404 : 204;
            Response.End();
        }
        DataTable table = registrants.Tables[0];
        Response.ContentType = "application/vnd.ms-excel";
        Response.AddHeader("Content-Disposition", "attachment; filename=Registrants.xls");
        eds_ExcelWriter excelWriter = new eds_ExcelWriter(Response.OutputStream, Encoding.UTF8);
        excelWriter.BeginWrite();
        excelWriter.WriteCell(0, 0, table.TableName);
        excelWriter.WriteCell(1, 0, string.Empty);
        for (int column = 0; column < table.Columns.Count; column++)
        {
            excelWriter.WriteCell(2, column, table.Columns[column].ColumnName);
        }
        for (int row = 0; row < table.Rows.Count; row++)
        {
            for (int column = 0; column < table.Columns.Count; column++)
            {
                excelWriter.WriteCell(row + 3, column, table.Rows[row][column].ToString());
            }
        }
        excelWriter.EndWrite();
        Response.End();
    }
</script>
