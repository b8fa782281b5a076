/*
 * Edits the portal's e-mail settings as an admin and checks what is stored and what is shown
 * again. It also checks that the saved templates are used for the mails sent when a registration
 * is approved and when it is rejected. Open reaches the settings page through its top-navigation
 * link. CategoryList, Message and Stored read the form's category drop-downs, the result label and
 * a text snapshot of the stored settings and category mappings. ValidForm builds a form that
 * passes validation, and each invalid case changes one field in it. The saving test restores the
 * settings through SettingsSnapshot, and the category seed is removed in finally.
 */
using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace EventManager.Tests
{
    [Collection("host")]
    public class EmailSettingsTests
    {
        /// <summary>
        /// Each notification template box, which ValidForm fills so that the rule requiring a
        /// template for every notification passes.
        /// </summary>
        private static readonly string[] TemplateBoxes =
        {
            "tbxapprovalNeededEmailTemplateContent", "tbxnewEventRegistrationEmailTemplateContent", "tbxverifyingRegistrationForUnregisteredUsersEmailTemplateContent",
            "tbxAwaitingRegistrationApprovalEmailTemplateContent", "tbxrejectRegistrationEmailTemplateContent", "tbxconfirmRegistrationEmailTemplateContent",
            "tbxpaymentRequestTemplateContent", "tbxUnregisterNotificationTemplateContent"
        };

        private readonly HostFixture host;

        public EmailSettingsTests(HostFixture host)
        {
            this.host = host;
        }

        /// <summary>Opens the e-mail settings from the top navigation, as an administrator.</summary>
        private Browser Open()
        {
            Browser admin = new Browser(host, "admin");
            admin.Get("/");
            // The link is HTML-encoded and absolute, so it is decoded and reduced to its path and
            // query.
            string link = WebUtility.HtmlDecode(Regex.Match(admin.Html, "<a href=\"([^\"]+)\">E-mail settings</a>").Groups[1].Value);
            admin.Get(new Uri(link).PathAndQuery);
            return admin;
        }

        /// <summary>The name of the category's drop-down in the tree.</summary>
        private static string CategoryList(Browser browser, string category)
        {
            // The category's hidden value field is followed by its select list. The lazy match
            // across lines takes the first select name after that field. An unknown category gives
            // an empty name.
            return Regex.Match(browser.Html, "value=\"" + category + "\" />.*?<select name=\"([^\"]+)\"", RegexOptions.Singleline).Groups[1].Value;
        }

        private static string Message(Browser browser)
        {
            return WebUtility.HtmlDecode(Regex.Match(browser.Html, "id=\"EventManager_lblEmailSettingsInfo\"[^>]*>([^<]*)").Groups[1].Value);
        }

        private string Stored()
        {
            // Each setting becomes name=value, with NULL written as empty. Each mapping becomes
            // category:parent|value. Both are sorted, so two snapshots can be compared as strings.
            return string.Join("\n", host.Query("SELECT SettingName || '=' || IFNULL(SettingValue, '') FROM NewsPortalSettings WHERE PortalID = 0 ORDER BY SettingName").Rows.Cast<System.Data.DataRow>().Select(r => r[0]))
                + "\n" + string.Join("\n", host.Query("SELECT CategoryID || ':' || ParentCategoryID || '|' || CategoryValue FROM PortalPostCategories ORDER BY CategoryID").Rows.Cast<System.Data.DataRow>().Select(r => r[0]));
        }

        /// <summary>The form's fields for a valid save, then the given changes.</summary>
        private static string[] ValidForm(params string[] changes)
        {
            // Where-to-open is 2|2 and each template box is non-empty. The changes come after
            // these pairs, so a later pair can override a valid one.
            return new[] { "ddlDefaultWhereToOpenContent", "2|2" }.Concat(TemplateBoxes.SelectMany(box => new[] { box, "Template of " + box })).Concat(changes).ToArray();
        }

        [Fact]
        public void SavesSenderSubjectTemplateAndCategoryMappingsAndShowsThemAgain()
        {
            SettingsSnapshot settings = new SettingsSnapshot(host);
            // The new Evening category gives the tree a third drop-down. The pending registration
            // (ApproveStatus 0) is the one approved and rejected below.
            host.Query("INSERT INTO Categories (CategoryID, PortalID, ParentCategoryID, CategoryName, Position) VALUES (90, 0, 2, 'Evening', 1);" +
                "INSERT INTO EventUserItems (Id, ArticleID, RecurringID, EventUserID, ModuleID, ApproveStatus, RegistrationDate) VALUES (80, 2, 2, 2, 1, 0, '2026-12-10 10:00:00')");
            try
            {
                Browser admin = Open();
                Assert.Equal("host@example.com", admin.Form[admin.FieldName("tbxDefaultFromMail")]);
                // The value of the Default theme option is read from the page rather than assumed.
                string theme = Regex.Match(admin.Html, "<option value=\"([^\"]+)\">Default</option>").Groups[1].Value;
                // Changing the theme posts back first, so the template list matches the theme. The
                // chosen template file is then loaded into the box.
                admin.Post("ddlapprovalNeededEmailTemplateTheme", "ddlapprovalNeededEmailTemplateTheme", theme);
                admin.Post("btnapprovalNeededEmailTemplate", "ddlapprovalNeededEmailTemplate", theme + "/event/ApprovalNeeded.xslt");
                Assert.Contains("<xsl:stylesheet", admin.Form[admin.FieldName("tbxapprovalNeededEmailTemplateContent")]);

                string conferences = CategoryList(admin, "Conferences"), evening = CategoryList(admin, "Evening");
                // The approval template is posted back as it was loaded. The confirm template uses
                // a [FIRSTNAME] placeholder, and the reject template is XSLT reading FIRSTNAME and
                // REASON. Workshops is not posted.
                admin.Post("btnSaveEmailSettings", ValidForm("tbxapprovalNeededEmailTemplateContent", admin.Form[admin.FieldName("tbxapprovalNeededEmailTemplateContent")],
                    "tbxDefaultFromName", "Event Office", "tbxDefaultFromMail", "events@example.com", "tbxconfirmRegistrationMailSubject", "Your seat is confirmed",
                    "tbxconfirmRegistrationEmailTemplateContent", "<p>See you there, [FIRSTNAME]</p>", "cbDoubleOptInUserVerification", "on", conferences, "1|1", evening, "2|2",
                    "tbxrejectRegistrationEmailTemplateContent", "<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\"><xsl:template match=\"/registration\">" +
                    "<p>Sorry <xsl:value-of select=\"FIRSTNAME\" />: <xsl:value-of select=\"REASON\" /></p></xsl:template></xsl:stylesheet>"));
                Assert.Equal("The e-mail settings were saved.", Message(admin));

                Assert.Equal("Event Office", host.Scalar("SELECT SettingValue FROM NewsPortalSettings WHERE SettingName = 'DefaultPostFromName'"));
                Assert.Equal("events@example.com", host.Scalar("SELECT SettingValue FROM NewsPortalSettings WHERE SettingName = 'DefaultPostFromMail'"));
                Assert.Equal("Your seat is confirmed", host.Scalar("SELECT SettingValue FROM NewsPortalSettings WHERE SettingName = 'SubjectConfirm'"));
                Assert.Equal("<p>See you there, [FIRSTNAME]</p>", host.Scalar("SELECT SettingValue FROM NewsPortalSettings WHERE SettingName = 'TemplateConfirm'"));
                Assert.StartsWith("<?xml", (string)host.Scalar("SELECT SettingValue FROM NewsPortalSettings WHERE SettingName = 'TemplateApprovalNeeded'"));
                Assert.Equal("True", host.Scalar("SELECT SettingValue FROM NewsPortalSettings WHERE SettingName = 'DoubleOptInUserVerification'"));
                // A posted parent|value pair becomes the category's row. Conferences with 1|1
                // gives 1:1|1, Evening (90) with 2|2 gives 90:2|2, and Workshops gets no row.
                Assert.Equal(new[] { "1:1|1", "90:2|2" }, host.Query("SELECT CategoryID || ':' || ParentCategoryID || '|' || CategoryValue FROM PortalPostCategories ORDER BY CategoryID").Rows.Cast<System.Data.DataRow>().Select(r => r[0]));

                DateTime start = DateTime.UtcNow;
                Browser moderator = new Browser(host, "admin");
                moderator.Get("/Default.aspx?tabid=1&mid=1&causalcommand=registerEvent&newsid=2&detailid=2");
                // The lookahead takes the control prefix of the first row that has an approval
                // checkbox, the pending registration, without the checkbox name.
                string bob = Regex.Match(moderator.Html, "EventManager\\$gvEventAttendess\\$ctl\\d+(?=\\$chkApproved)").Value;
                moderator.Post(bob + "$lbtnApproveUser", bob + "$chkApproved", "on");
                // Approval sends the saved confirm template with the placeholder filled by the
                // attendee's first name.
                Assert.Contains("<p>See you there, Bob</p>", host.MailsSince(start).Single(m => m.Contains("To: bob@example.com")));
                start = DateTime.UtcNow;
                moderator.Post(bob + "$lbtnDisRegisterUser");
                // Unregistering shows the reject reason box. Confirming it sends the XSLT output
                // with that reason.
                moderator.Post(bob + "$lbtnRejectConfirm", bob + "$txtRejectReason", "No seats left");
                Assert.Contains("<p>Sorry Bob: No seats left</p>", host.MailsSince(start).Single(m => m.Contains("To: bob@example.com")));

                admin = Open();
                Assert.Equal("Event Office", admin.Form[admin.FieldName("tbxDefaultFromName")]);
                Assert.Equal("Your seat is confirmed", admin.Form[admin.FieldName("tbxconfirmRegistrationMailSubject")]);
                Assert.Equal("<p>See you there, [FIRSTNAME]</p>", admin.Form[admin.FieldName("tbxconfirmRegistrationEmailTemplateContent")].Trim());
                Assert.Equal("on", admin.Form[admin.FieldName("cbDoubleOptInUserVerification")]);
                Assert.Equal("2|2", admin.Form[admin.FieldName("ddlDefaultWhereToOpenContent")]);
                Assert.Equal("1|1", admin.Form[CategoryList(admin, "Conferences")]);
                // A category without a mapping shows the empty choice.
                Assert.Equal("", admin.Form[CategoryList(admin, "Workshops")]);
                Assert.Equal("2|2", admin.Form[CategoryList(admin, "Evening")]);
            }
            finally
            {
                settings.Restore();
                host.Query("DELETE FROM PortalPostCategories; DELETE FROM Categories WHERE CategoryID = 90; DELETE FROM EventUserItems WHERE Id = 80; DELETE FROM UserRoles WHERE RoleID = 5");
            }
        }

        [Theory]
        [InlineData("ddlDefaultWhereToOpenContent", "", "Select where to open the content.")]
        [InlineData("tbxDefaultFromName", " ", "Enter the sender name.")]
        [InlineData("tbxDefaultFromMail", "events.example.com", "The sender e-mail address is not valid.")]
        [InlineData("tbxDefaultReplyTo", "", "Enter the reply-to e-mail address.")]
        [InlineData("tbxrejectRegistrationMailSubject", "<b></b>", "Enter a subject for every notification.")]
        [InlineData("tbxpaymentRequestTemplateContent", "", "Enter a template for every notification.")]
        public void AnInvalidFieldShowsItsMessageAndStoresNothing(string field, string value, string message)
        {
            // One mapping is seeded so the snapshot also covers category rows.
            host.Query("INSERT INTO PortalPostCategories (PortalID, CategoryID, CategoryValue, ParentCategoryID) VALUES (0, 2, 1, 1)");
            try
            {
                // The snapshot is taken before the form is opened, and it must be unchanged after
                // the failed save.
                string before = Stored();
                Browser admin = Open();
                // The sender name is valid, and the case's pair comes last. A subject of only
                // markup such as <b></b> counts as missing.
                admin.Post("btnSaveEmailSettings", ValidForm("tbxDefaultFromName", "Event Office", field, value));
                Assert.Equal(message, Message(admin));
                Assert.Equal(before, Stored());
            }
            finally
            {
                host.Query("DELETE FROM PortalPostCategories");
            }
        }
    }
}
