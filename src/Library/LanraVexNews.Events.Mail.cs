using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Configuration;
using System.Net.Mail;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Configuration;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Xsl;
using DotNetNuke.Entities.Portals;

namespace EvriRen.Modules.LanraVexNews.Events
{
    /// <summary>
    /// The mails about one registration, or of one scheduled posting. Each mail is built from the
    /// template the portal's e-mail settings (or the posting) hold, or else from the module's default
    /// template file: an XSLT template is applied to the registration's fields as XML, any other
    /// template has its [FIELD] tokens replaced. The subject is the portal's setting for that mail
    /// (or the posting's), or the template's title. Mail is sent through the site's mail settings.
    /// </summary>
    public class EmailNotifications
    {
        public const string EMAILTEMPLATES_SPECIAL_PATH = "email-templates/";

        /// <summary>The module's folder in the site and its default template theme.</summary>
        private const string ModuleFolder = "desktopmodules/lanravexnews/";
        private const string DefaultTheme = "email-templates/emailtemplates/Default/";

        private readonly PortalSettings portalSettings;
        private readonly SettingsController.NewsPortalSettings settings;
        private readonly int registrationId;
        private readonly Dictionary<string, string> fields = new Dictionary<string, string>();

        /// <summary>Each XSLT template compiled once, for the mails to all of a posting's recipients.</summary>
        private readonly Dictionary<string, XslCompiledTransform> transforms = new Dictionary<string, XslCompiledTransform>();

        public EmailNotifications(PortalSettings portalSettings, int userOrRegistrationId, int moduleId, int tabId, NotificationContentType type)
            : this(portalSettings, userOrRegistrationId, type)
        {
        }

        /// <summary>The mails of a registration (an EventUserItems id).</summary>
        public EmailNotifications(PortalSettings portalSettings, int registrationId, NotificationContentType type)
        {
            this.portalSettings = portalSettings;
            this.registrationId = registrationId;
            settings = new SettingsController().GetPortalSettings(portalSettings.PortalId);
            DataTable table = DataAccess.ExecuteTable(
                "SELECT eu.FirstName, eu.LastName, eu.Email, a.Title, e.StartDate, r.StartDate AS OccurrenceStart, i.NumberOfTickets, i.Message, i.Reason " +
                "FROM EventUserItems i JOIN EventUsers eu ON eu.EventUserID = i.EventUserID JOIN Articles a ON a.ArticleID = i.ArticleID " +
                "JOIN ArticleEvents e ON e.ArticleID = i.ArticleID LEFT JOIN EventRecurrences r ON r.RecurringID = i.RecurringID WHERE i.Id = @Id", "@Id", registrationId);
            if (table.Rows.Count == 0)
            {
                return;
            }
            DataRow row = table.Rows[0];
            SetEventFields(row["Title"], row["OccurrenceStart"] is DBNull ? row["StartDate"] : row["OccurrenceStart"]);
            fields["FIRSTNAME"] = row["FirstName"] as string;
            fields["LASTNAME"] = row["LastName"] as string;
            fields["EMAIL"] = row["Email"] as string;
            fields["TICKETS"] = row["NumberOfTickets"].ToString();
            fields["MESSAGE"] = row["Message"] as string;
            fields["REASON"] = row["Reason"] as string;
        }

        /// <summary>The mails of a scheduled posting (a row of EventsDataDB.GetDuePostSettings), with its event's fields.</summary>
        public EmailNotifications(PortalSettings portalSettings, DataRow posting)
        {
            this.portalSettings = portalSettings;
            settings = new SettingsController().GetPortalSettings(portalSettings.PortalId);
            SetEventFields(posting["Title"], posting["StartDate"]);
        }

        private void SetEventFields(object title, object start)
        {
            fields["EVENTTITLE"] = fields["TITLE"] = title as string;
            fields["EVENTDATE"] = start is DBNull ? string.Empty : Convert.ToDateTime(start, CultureInfo.InvariantCulture).ToString("f", CultureInfo.InvariantCulture);
            fields["PORTALNAME"] = portalSettings.PortalName;
        }

        /// <summary>Sends a posting's subject and template to one recipient (a row of EventsDataDB.GetPostSettingsRecipients).</summary>
        public void SendPost(DataRow recipient, string subject, string template, string defaultTemplate)
        {
            fields["FIRSTNAME"] = recipient["FirstName"] as string;
            fields["LASTNAME"] = recipient["LastName"] as string;
            fields["EMAIL"] = recipient["Email"] as string;
            fields["TICKETS"] = recipient["NumberOfTickets"].ToString();
            Send(fields["EMAIL"], subject, template, defaultTemplate);
        }

        public void SendPaymentRequest()
        {
            ToAttendee(settings.SubjectPaymentRequest, settings.TemplatePaymentRequest, "EmailNotifications/PaymentRequest.htm");
        }

        public void SendConfirm()
        {
            ToAttendee(settings.SubjectConfirm, settings.TemplateConfirm, "EmailNotifications/Confirm.htm");
        }

        public void SendConfirm(EventPayment payment)
        {
            AddPayment(payment, payment.PaymentStatus);
            SendConfirm();
        }

        /// <summary>Tells the organizer (the portal's reply-to, or sender, address) about the registration.</summary>
        public void SendEventRegistration()
        {
            Send(Organizer(), settings.SubjectEventRegistration, settings.TemplateEventRegistration, "event/EventRegistration.xslt");
        }

        public void SendEventRegistration(EventPayment payment, payment_status status)
        {
            AddPayment(payment, status);
            SendEventRegistration();
        }

        /// <summary>Stores the reason with the registration and mails it to the attendee.</summary>
        public void SendReject(string reason)
        {
            DataAccess.ExecuteNonQuery("UPDATE EventUserItems SET Reason = @Reason WHERE Id = @Id", "@Reason", reason, "@Id", registrationId);
            fields["REASON"] = reason;
            ToAttendee(settings.SubjectReject, settings.TemplateReject, "EmailNotifications/Reject.htm");
        }

        public void SendUnregisterUser()
        {
            ToAttendee(settings.SubjectUnregisterNotification, settings.TemplateUnregisterNotification, "EmailNotifications/UnregisterNotification.htm");
        }

        private void AddPayment(EventPayment payment, payment_status status)
        {
            fields["PAYMENTSTATUS"] = status.ToString();
            fields["TOTAL"] = payment.EstimatedTotal.ToString("0.00", CultureInfo.InvariantCulture);
        }

        private string Sender()
        {
            return string.IsNullOrEmpty(settings.DefaultPostFromMail) ? DotNetNuke.Entities.Host.Host.HostEmail : settings.DefaultPostFromMail;
        }

        private string Organizer()
        {
            return string.IsNullOrEmpty(settings.DefaultReplyTo) ? Sender() : settings.DefaultReplyTo;
        }

        private void ToAttendee(string subject, string template, string defaultTemplate)
        {
            string email;
            if (fields.TryGetValue("EMAIL", out email) && !string.IsNullOrEmpty(email))
            {
                Send(email, subject, template, defaultTemplate);
            }
        }

        private void Send(string to, string subject, string template, string defaultTemplate)
        {
            if (fields.Count == 0 || string.IsNullOrEmpty(to))
            {
                return;
            }
            string body = Render(string.IsNullOrEmpty(template) ? File.ReadAllText(Path.Combine(HttpRuntime.AppDomainAppPath, ModuleFolder + DefaultTheme + defaultTemplate)) : template);
            Match title = Regex.Match(body, "<title>(.*?)</title>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            using (MailMessage message = new MailMessage())
            {
                message.From = new MailAddress(Sender(), string.IsNullOrEmpty(settings.DefaultPostFromName) ? portalSettings.PortalName : settings.DefaultPostFromName);
                message.To.Add(to);
                if (!string.IsNullOrEmpty(settings.DefaultReplyTo))
                {
                    message.ReplyToList.Add(settings.DefaultReplyTo);
                }
                message.Subject = string.IsNullOrEmpty(subject) ? (title.Success ? HttpUtility.HtmlDecode(title.Groups[1].Value.Trim()) : fields["EVENTTITLE"]) : Replace(subject, false);
                message.Body = body;
                message.IsBodyHtml = true;
                using (SmtpClient client = MailClient())
                {
                    client.Send(message);
                }
            }
        }

        /// <summary>A mail client with the site's mail settings (Mono's client does not read them itself).</summary>
        private static SmtpClient MailClient()
        {
            SmtpSection section = (SmtpSection)WebConfigurationManager.GetSection("system.net/mailSettings/smtp");
            SmtpClient client = new SmtpClient();
            if (section != null)
            {
                client.DeliveryMethod = section.DeliveryMethod;
                client.PickupDirectoryLocation = section.SpecifiedPickupDirectory.PickupDirectoryLocation;
                if (!string.IsNullOrEmpty(section.Network.Host))
                {
                    client.Host = section.Network.Host;
                    client.Port = section.Network.Port;
                }
            }
            return client;
        }

        /// <summary>Fills a template: XSLT (as the theme's .xslt files are) is applied to the fields as XML, any other text has its [FIELD] tokens replaced.</summary>
        private string Render(string template)
        {
            if (!template.Contains("http://www.w3.org/1999/XSL/Transform"))
            {
                return Replace(template, true);
            }
            XDocument data = new XDocument(new XElement("registration", fields.Select(f => new XElement(f.Key, f.Value ?? string.Empty))));
            XslCompiledTransform transform;
            if (!transforms.TryGetValue(template, out transform))
            {
                transform = new XslCompiledTransform();
                transform.Load(XmlReader.Create(new StringReader(template)));
                transforms[template] = transform;
            }
            using (StringWriter output = new StringWriter(CultureInfo.InvariantCulture))
            {
                transform.Transform(data.CreateReader(), null, output);
                return output.ToString();
            }
        }

        /// <summary>Replaces each [FIELD] token by the field's value (HTML-encoded for a body); unknown fields become empty.</summary>
        private string Replace(string text, bool html)
        {
            return Regex.Replace(text, @"\[([A-Z]+)\]", m =>
            {
                string value;
                fields.TryGetValue(m.Groups[1].Value, out value);
                return html ? HttpUtility.HtmlEncode(value ?? string.Empty) : value ?? string.Empty;
            });
        }
    }
}
