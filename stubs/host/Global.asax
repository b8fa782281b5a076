<%@ Application Language="C#" %>
<%--
  Stand-in for DNN's application start: DNN starts its scheduler when the site starts, and the scheduler
  then runs the tasks that modules registered (the DNN stand-in's SchedulingProvider).
--%>
<script runat="server">
    protected void Application_Start(object sender, EventArgs e)
    {
        DotNetNuke.Services.Scheduling.SchedulingProvider.Instance().Start();
    }
</script>
