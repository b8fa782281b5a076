namespace EvriRen.Modules.LanraVexNews.App_LocalResources
{
    /// <summary>Titles of the module's log entries.</summary>
    public static class LogEntryTitles
    {
        public static string EventManager_Page_Load
        {
            get { return "EventManager Page_Load"; }
        }
    }
}
