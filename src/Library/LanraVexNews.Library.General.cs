/*
 * Small Web Forms and image helpers, plus the control-key constants of the admin views.
 * AddCssClass edits a control's class list without duplicates. NewsData.ProportionalyResizeImage
 * reads one image from a folder under the portal home directory and writes a scaled JPEG copy into
 * another folder, creating that folder first.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Web.UI.WebControls;

namespace EvriRen.Modules.LanraVexNews.Library
{
    public static class ControlMethods
    {
        public static void AddCssClass(WebControl control, string cssClass)
        {
            // Splits on single spaces and matches exactly and case-sensitively. Adding "active" to
            // "btn" gives "btn active"; adding it again changes nothing.
            if (!control.CssClass.Split(' ').Contains(cssClass))
            {
                // Trim drops the leading space when CssClass was empty, so the result is "active",
                // not " active".
                control.CssClass = (control.CssClass + " " + cssClass).Trim();
            }
        }
    }

    /// <summary>Control keys ("ctl" values) of the module's admin views, and filter defaults.</summary>
    public static class GeneralConstants
    {
        public const string CONTROL_KEY_VIEW_ATTENDEE_LIST = "viewattendeelist";
        public const string CONTROL_KEY_MODIFY_EVENT_SETTINGS = "modifyeventsettings";
        public const string CONTROL_KEY_EDIT_ARTICLE = "EditArticle";
        public const string CONTROL_KEY_EDIT_EVENT_SETT = "editeventsettings";
        public const string CONTROL_KEY_MODULE_STYLE = "modulestyle";
        public const string CONTROL_KEY_MODULE_STYLE_LIST = "modulestylelist";
        public const string CONTROL_KEY_EDIT_MODULE_STYLE = "editmodulestyle";
        public const string CONTROL_KEY_MODULE_LAYOUT = "modulelayout";
        public const string PUBLISH_STATUS_NONE = "";
        /// <summary>
        /// The same text as EventConstants.FilterValueUser.
        /// </summary>
        public const string USER_ID_FOR_AUTHOR = "User:";
    }

    public static class HtmlControlConstants
    {
        public const string CONTROL_KEY_MODULE_CONFIG = "moduleconfig";
    }

    public static class NewsData
    {
        /// <summary>
        /// Writes a copy of homeDirectory/sourceFolder/imageName that fits width x height, keeping its
        /// proportions, as homeDirectory/targetFolder/"folder name"_imageName (JPEG at the given quality).
        /// </summary>
        public static void ProportionalyResizeImage(string homeDirectoryMapPath, string homeDirectory, string imageName, int width, int height, string sourceFolder, int a, int quality, string targetFolder, bool flag, int quality2)
        {
            string source = Path.Combine(Path.Combine(homeDirectoryMapPath, sourceFolder), imageName);
            // A missing source writes nothing and raises no error.
            if (!File.Exists(source))
            {
                return;
            }
            string targetDirectory = Path.Combine(homeDirectoryMapPath, targetFolder);
            // Does nothing when the folder already exists.
            Directory.CreateDirectory(targetDirectory);
            // The prefix is the last segment of sourceFolder once trailing slashes are trimmed.
            // "Images/Gallery/" with "a.png" gives "Gallery_a.png", which keeps the original
            // extension even though the content is JPEG.
            string target = Path.Combine(targetDirectory, Path.GetFileName(sourceFolder.TrimEnd('/')) + "_" + imageName);
            using (System.Drawing.Image original = System.Drawing.Image.FromFile(source))
            {
                // Capped at 1, so images are only ever shrunk. For example, 1600x900 into 400x400
                // takes min(0.25, 0.444) = 0.25, which gives 400x225.
                double scale = Math.Min(1.0, Math.Min((double)width / original.Width, (double)height / original.Height));
                // Sizes are truncated, and Max keeps them at least 1, so a zero width or height
                // still yields a 1x1 image rather than an exception.
                using (Bitmap resized = new Bitmap(Math.Max(1, (int)(original.Width * scale)), Math.Max(1, (int)(original.Height * scale))))
                {
                    using (Graphics graphics = Graphics.FromImage(resized))
                    {
                        graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        graphics.DrawImage(original, 0, 0, resized.Width, resized.Height);
                    }
                    ImageCodecInfo jpeg = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
                    EncoderParameters parameters = new EncoderParameters(1);
                    // The GDI+ Quality parameter takes a long, normally 0 to 100.
                    parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)quality);
                    resized.Save(target, jpeg, parameters);
                }
            }
        }
    }
}
