using System.IO;
using System.Web;

namespace EvriRen.Modules.LanraVexNews.FrameworkHelpers
{
    public static class LocalizationHelper
    {
        /// <summary>
        /// The resource file to read: the same file name in the custom resource folder when one is
        /// set and holds it, otherwise the control's own resource file.
        /// </summary>
        public static string GetResxFile(string localResourceFile, string customResxFolder)
        {
            if (!string.IsNullOrEmpty(customResxFolder))
            {
                string custom = VirtualPathUtility.AppendTrailingSlash(customResxFolder) + Path.GetFileName(localResourceFile);
                if (File.Exists(HttpContext.Current.Server.MapPath(custom + ".resx")))
                {
                    return custom;
                }
            }
            return localResourceFile;
        }
    }
}
