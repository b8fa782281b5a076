using System;
using System.Data;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Services.Scheduling;

namespace EvriRen.Modules.LanraVexNews.Events
{
    /// <summary>
    /// The module's mail task, which DNN's scheduler runs (registered by the postings editor as "Event Posts
    /// Scheduler"): it mails each active posting whose time has come to its recipients, once per address,
    /// then marks it finished.
    /// </summary>
    public class EventPostsScheduler : SchedulerClient
    {
        public EventPostsScheduler(ScheduleHistoryItem scheduleHistoryItem)
        {
            ScheduleHistoryItem = scheduleHistoryItem;
        }

        public override void DoWork()
        {
            try
            {
                int sent = 0;
                foreach (DataRow posting in EventsDataDB.GetDuePostSettings(DateTime.Now))
                {
                    int id = Convert.ToInt32(posting["Id"]);
                    EmailNotifications mails = new EmailNotifications(new PortalSettings(Convert.ToInt32(posting["PortalID"])), posting);
                    foreach (DataRow recipient in EventsDataDB.GetPostSettingsRecipients(id))
                    {
                        mails.SendPost(recipient, posting["EmailSubject"] as string, posting["Template"] as string,
                            Convert.ToInt32(posting["PostType"]) == 1 ? "news/Reminder.xslt" : "news/Invitation.xslt");
                    }
                    EventsDataDB.SetPostSettingsFinished(id);
                    sent++;
                }
                ScheduleHistoryItem.Succeeded = true;
                ScheduleHistoryItem.AddLogNote("Postings sent: " + sent);
            }
            catch (Exception ex)
            {
                ScheduleHistoryItem.Succeeded = false;
                ScheduleHistoryItem.AddLogNote(ex.Message);
                DataAccess.LogException(ex, "EventPostsScheduler", -1, null);
            }
        }
    }
}
