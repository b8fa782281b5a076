using System;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using EvriRen.Modules.LanraVexnews.Library;
using EvriRen.Modules.LanraVexNews.Events;

namespace EvriRen.Modules.LanraVexNews
{
    public partial class EventManager : AdminModuleBase
    {
        /// <summary>
        /// Saves the posting of the editor: a new one (type 1 for addRemindersPostSettings, else 0) for the
        /// current event, or the one named by EditEventPostSettingsID, with the roles and users listed in
        /// the grids. The mail schedule is then registered once, and the postings list is shown.
        /// </summary>
        protected void btnAddPostSettings_Click(object sender, EventArgs e)
        {
            int epsId = 0;
            EventPostSettings epSettings = null;
            if (QueryParams.ContainsKey("EditEventPostSettingsID") && int.TryParse(QueryParams["EditEventPostSettingsID"], out epsId))
            {
                epSettings = EventsDataDB.GetEventPostSettings(epsId);
            }
            if (epSettings == null)
            {
                epSettings = new EventPostSettings();
                epSettings.PostType = QueryParams["causalcommand"] == "addRemindersPostSettings" ? 1 : 0;
            }

            epSettings.Name = tbxEventPostName.Text.Trim();
            epSettings.SendToEventAtendees = cbSendToEventAtendees.Checked;
            epSettings.Active = cblblPostSettingsActive.Checked;
            epSettings.EmailSubject = tbxMailSubject.Text.Trim();
            epSettings.Template = tbxEmailTemplateContent.Text;
            epSettings.SendType = Convert.ToInt32(rblSendingTime.SelectedValue);
            epSettings.SendIntervalValue = null;

            // A time before the event is kept in minutes, as the edit view reads it back.
            if (epSettings.SendType == 1)
            {
                int days, hours, minutes;
                int.TryParse(tbxSendingTimeDays.Text, out days);
                int.TryParse(tbxSendingTimeHours.Text, out hours);
                int.TryParse(tbxSendingTimeMinutes.Text, out minutes);
                epSettings.SendIntervalValue = (int)new TimeSpan(days, hours, minutes, 0).TotalMinutes;
            }

            var roleIds = new List<int>();
            foreach (GridViewRow gvr in gvSendToRoles.Rows)
            {
                roleIds.Add(Convert.ToInt32(((HiddenField)gvr.FindControl("RoleId")).Value));
            }
            var userIds = new List<int>();
            foreach (GridViewRow gvr in gvSendToUsers.Rows)
            {
                userIds.Add(Convert.ToInt32(((HiddenField)gvr.FindControl("UserID")).Value));
            }

            if (epSettings.Id != 0)
            {
                EventsDataDB.UpdateEventPostSettings(epSettings, roleIds, userIds);
            }
            else
            {
                EventsDataDB.AddEventPostSettings(PortalId, articleId, recurringId, epSettings, roleIds, userIds);
            }

            EnsureScheduledTask();

            Redirect(epSettings.PostType == 1 ? CreateLinkForSendReminders(articleId, recurringId) : CreateLinkForSendInvitations(articleId, recurringId));
        }
    }
}
