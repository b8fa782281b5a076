namespace EvriRen.Modules.LanraVexnews.Classes
{
    /// <summary>The settings controller under the name one of the files imports it by.</summary>
    public class SettingsController : EvriRen.Modules.LanraVexNews.SettingsController
    {
    }
}
