/*
 * Private accessor pairs read and write the settings and permissions fields, and a small helper
 * keeps a number in ViewState. Protected helpers take raw column values as Object and turn them
 * into display HTML, flags or image paths. GetFormatedDate converts a UTC time to portal time
 * before formatting it. The approval and deletion checks compare the value against
 * EventsController and Events enum members. The two image helpers build the same path under
 * EventDetails/500x500/, and the visibility helper tries to create a missing file by resizing
 * before it reports.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using DotNetNuke.Security;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities;
using DotNetNuke.Entities.Users;
using DotNetNuke.UI.Utilities;
using DotNetNuke.UI;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Modules.Actions;
using System.Resources;
using EvriRen.Modules.LanraVexNews;
using EvriRen.Modules.LanraVexNews.Library;
using EvriRen.Modules.LanraVexNews.IEmail;
using EvriRen.Modules.LanraVexNews.Email;

namespace EvriRen.Modules.LanraVexNews {
    public partial class EventManager : EvriRen.Modules.LanraVexnews.Library.AdminModuleBase {
        /// <summary>
        /// Keeping the value in ViewState under "Page" lets it survive postbacks of this control.
        /// </summary>
        private void SavedNumber(int value) {
                ViewState["Page"] = value;
        }

        /// <summary>
        /// Each getter and setter shares a name and differs only by parameter; both touch the
        /// backing field directly, with no loading or caching.
        /// </summary>
        private SettingsController.NewsModuleSettings ModuleSettings() {
            return moduleSettings; }
        private void ModuleSettings(SettingsController.NewsModuleSettings value) {
            moduleSettings = value; }

        private SettingsController.NewsPortalSettings NewsPortalSettings() {
            return newsPortalSettings; }
        private void NewsPortalSettings(SettingsController.NewsPortalSettings value) {
            newsPortalSettings = value; }

        private PermissionsController.Permissions UserPermissions() {
            return currentPermissions; }
        private void UserPermissions(PermissionsController.Permissions value) {
            currentPermissions = value; }

        protected string GetFormatedDate(DateTime dateTime) {
            // The conversion uses the portal settings together with timeZoneOverride, so every
            // string below shows portal-local time rather than the stored UTC value.
            dateTime = CommonHelper.DateTimeHelper.ConvertDateTimeFromUTC (dateTime, this.PortalSettings, timeZoneOverride);
            // The hidden yyyyMMdd span puts a text-sortable key first, so ordering by the cell's
            // text follows chronological order. The title shows the long weekday form on hover,
            // and the visible text is the short dd/MM/yy HH:mm form.
            return "<span style=\'display:none\'>" + String.Format("{0:yyyyMMdd}", dateTime) + "</span>" + 
                "<span title=\'" + String.Format("{0:dddd, MMMM d, yyyy 'at' h:mm tt}", dateTime) + "\'>" + String.Format("{0:dd/MM/yy HH:mm}", dateTime) + "</span>";
        }

        /// <summary>
        /// returns the icon class based on approve status
        /// </summary>
        protected string GetIconClas(Object ApproveStatus) {
            // This compares the string form of the value with the enum member name, so it matches
            // a boxed enum or a name string but not a numeric code. A null value throws.
            return ApproveStatus.ToString() == EventsController.ApproveStatus.Approved.ToString() ? "eNewsApprovedModuleSprite" : "eNewsRejectedModuleSprite";
        }
        /// <summary>
        /// knows if event is approaved or not
        /// </summary>
        protected Boolean IsApproved(Object ApproveStatus) {
            return ApproveStatus.ToString() == EventsController.ApproveStatus.Approved.ToString() ? true : false;
        }
        /// <summary>
        /// knows if event is unregistered
        /// </summary>
        protected Boolean IsUnregistered(Object IsDeletedStatus) {
            // The value is unboxed as Byte, so it must hold a boxed byte; any other boxed type
            // throws InvalidCastException before the enum cast.
            EvriRen.Modules.LanraVexNews.Events.IsDeletedStatus status = (EvriRen.Modules.LanraVexNews.Events.IsDeletedStatus)(Byte)IsDeletedStatus;
            switch (status) {
                case EvriRen.Modules.LanraVexNews.Events.IsDeletedStatus.EventUnregisteredWaitingToBeDeleted:
                    return true;
                default:
                    return false;
            }
        }
        /// <summary>
        /// knows if event is waiting for approval
        /// </summary>
        protected Boolean IsUnregisteredWaitingForApproval(Object IsDeletedStatus) {
            EvriRen.Modules.LanraVexNews.Events.IsDeletedStatus status = (EvriRen.Modules.LanraVexNews.Events.IsDeletedStatus)(Byte)IsDeletedStatus;
            switch (status) {
                case EvriRen.Modules.LanraVexNews.Events.IsDeletedStatus.EventUnregisteredAprovalNeeded:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// returns img html tag for verified or not verified based on verified column
        /// </summary>
        protected string IsVerifyed(Object oVerified){
            // Convert.ToByte accepts any convertible value. 1 gives the verified icon, 0 gives the
            // not-verified icon, and any other value gives an empty string.
            Byte verified = Convert.ToByte(oVerified);
            switch (verified){
                case 1:
                    return "<img alt=\'Verifyed\' class=\'statusicon\' src=\'" + this.verified + "\' />";
                case 0:
                    return "<img alt=\'Verifyed\' class=\'statusicon\' src=\'" + this.notVerified + "\' />";
                default:
                    return String.Empty;
            }
        }
        /// <summary>
        /// knows if the event is already rejacted.
        /// </summary>
        protected Boolean IsAlreadyRejacted(Object ApproveStatus) {
            // This uses the same name-string comparison as GetIconClas, here against the Rejacted
            // member.
            return ApproveStatus.ToString() == EventsController.ApproveStatus.Rejacted.ToString() ? true : false;
        }

        protected string GetArticleImageURL(Object oArticleID,Object oArticleImage) {
            string img = "";
            // A name must have at least five characters, such as "a.jpg", to produce a path.
            // Shorter or null names return an empty string.
            if (oArticleImage != null && oArticleImage.ToString().Length > 4) {
                // The stored name is HTML-decoded before joining, so an encoded name such as
                // "a&amp;b.jpg" maps to the real file "a&b.jpg"; the file is named "<id>_<name>"
                // under EventDetails/500x500/.
                img = PortalSettings.HomeDirectory + "EventDetails/500x500/" + oArticleID.ToString() + "_" + HttpUtility.HtmlDecode(oArticleImage.ToString());
            }
            return img;
        }

        protected bool GetArticleImageURLVisible(Object oArticleID, Object oArticleImage) {
            bool isVisible = false;
            string img = "";
            if (oArticleImage != null && oArticleImage.ToString().Length > 4) {
                // This builds the same path as GetArticleImageURL, so the flag describes the URL
                // that method returns.
                img = PortalSettings.HomeDirectory + "EventDetails/500x500/" + oArticleID.ToString() + "_" + HttpUtility.HtmlDecode(oArticleImage.ToString());
                // Server.MapPath turns the virtual path into a physical one for the file check.
                if (System.IO.File.Exists(Server.MapPath(img)))
                    isVisible = true;
                else {
                    // If the resize fails, the exception is swallowed and the flag stays false, so
                    // rendering goes on without the image.
                    try {
                        // This tries to create the missing copy from the event's own
                        // EventDetails/<id> folder into EventDetails/500x500/, then checks again
                        // for the same file.
                        NewsData.ProportionalyResizeImage(this.PortalSettings.HomeDirectoryMapPath, this.PortalSettings.HomeDirectory, oArticleImage.ToString(), 150, 150, "EventDetails/" + oArticleID.ToString(), 10, 97, "EventDetails/500x500/", false, 95);
                        if (System.IO.File.Exists(Server.MapPath(img))) isVisible = true;
                    }
                    catch { }
                }
            }
            // The result is true only when the file exists, either from the start or after a
            // resize that succeeded.
            return isVisible;
        }
    }
}
