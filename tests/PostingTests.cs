/*
 * Drives the event-posting admin pages end to end through a logged-in Browser and checks the
 * results in the database, in sent mails and in the templates folder. All tests share one
 * HostFixture, so each test that creates rows or files removes them in a finally block and the
 * next test starts from the same state. Options and Link scrape the current page: Options cuts out
 * one select element so assertions see only its options, and Link pulls a URL out of an anchor and
 * makes it site-relative for the next Get.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace EventManager.Tests
{
    /// <summary>
    /// xUnit shares the collection's fixture and does not run tests of one collection in parallel,
    /// which the shared database and folder depend on.
    /// </summary>
    [Collection("host")]
    public class PostingTests
    {
        private const string Theme = "email-templates//emailtemplates//Default";
        /// <summary>
        /// Template path under Theme; the tests expect its loaded content to contain "you are
        /// invited to".
        /// </summary>
        private const string Invitation = Theme + "/news/Invitation.xslt";
        private readonly HostFixture host;

        public PostingTests(HostFixture host)
        {
            this.host = host;
        }

        /// <summary>
        /// User-saved templates are written here, so tests read and delete the files directly.
        /// </summary>
        private string TemplatesFolder
        {
            get { return Path.Combine(host.Run, "www/desktopmodules/lanravexnews/Containers/default/Templates"); }
        }

        /// <summary>
        /// (?s) lets .*? span lines, and the lazy match stops at the first &lt;/select&gt;. The
        /// quote after the list name anchors the match: "ddlEmailTemplate" matches
        /// name="...$ddlEmailTemplate" but not "...$ddlEmailTemplateTheme". With no match the
        /// result is an empty string.
        /// </summary>
        private static string Options(Browser browser, string list)
        {
            return Regex.Match(browser.Html, "(?s)<select[^>]*\\$" + list + "\".*?</select>").Value;
        }

        /// <summary>
        /// Takes group 1 of the first match, HTML-decodes it (so &amp;amp; becomes &amp;) and
        /// strips the local origin so Get receives a path; with no match it returns an empty
        /// string.
        /// </summary>
        private string Link(Browser browser, string pattern)
        {
            return WebUtility.HtmlDecode(Regex.Match(browser.Html, pattern).Groups[1].Value).Replace("http://127.0.0.1:" + host.Port, "");
        }

        [Fact]
        public void AddsAPostingWithRecipientsTemplateAndTimeThenEditsItAndRegistersTheScheduleOnce()
        {
            // The finally block removes the postings named 'Spring invitation%' and the scheduler
            // row even when an assert fails.
            try
            {
                Browser admin = new Browser(host, "admin");
                // The sendInvitations view for news 1 carries the link to add post settings.
                admin.Get("/Default.aspx?tabid=1&mid=1&causalcommand=sendInvitations&newsid=1");
                admin.Get(Link(admin, "id=\"EventManager_hlAddNewPostSettings\" href=\"([^\"]*)\""));
                Assert.Contains("causalcommand=addPostSettings", admin.Html);

                // Posting the theme dropdown reloads the template list, which the next line checks
                // for that theme's files.
                admin.Post("ddlEmailTemplateTheme", "ddlEmailTemplateTheme", Theme);
                Assert.Contains("Reminder.xslt", Options(admin, "ddlEmailTemplate"));
                admin.Post("btnEmailTemplate", "ddlEmailTemplate", Invitation);
                Assert.Contains("you are invited to", admin.Form[admin.FieldName("tbxEmailTemplateContent")]);
                admin.Post("lbRoleAdd", "ddlSendToDNNRole", "4");
                admin.Post("lbUsernameAdd", "tbxSendToUserName", "nobody");
                Assert.Contains("There is no user with this user name.", admin.Html);
                admin.Post("lbUsernameAdd", "tbxSendToUserName", "bob");
                // Option 1 is the relative sending time, whose days, hours and minutes are posted
                // with the save.
                admin.Post("rblSendingTime", "rblSendingTime", "1");
                admin.Post("btnAddPostSettings", "tbxEventPostName", "Spring invitation", "tbxMailSubject", "Come to [TITLE]",
                    "tbxSendingTimeDays", "2", "tbxSendingTimeHours", "3", "tbxSendingTimeMinutes", "15");

                Assert.Contains("Spring invitation", admin.Html);
                Assert.Contains("2 day(s), 3 hour(s) and 15 minute(s) before the event", admin.Html);
                // SendIntervalValue is in minutes: 2 days, 3 hours, 15 minutes gives 2*1440 + 3*60
                // + 15 = 3075.
                long id = (long)host.Scalar("SELECT Id FROM EventPostSettings WHERE Name = 'Spring invitation' AND ArticleID = 1 AND PostType = 0 AND SendIntervalValue = 3075");
                Assert.Equal("4", host.Scalar("SELECT group_concat(RoleID) FROM EventPostSettingsRoles WHERE EventPostSettingsID = @Id", "@Id", id).ToString());
                Assert.Equal("5", host.Scalar("SELECT group_concat(UserID) FROM EventPostSettingsUsers WHERE EventPostSettingsID = @Id", "@Id", id).ToString());

                // Opens the Edit link for this row's Id, and the next lines check that each field
                // is reloaded.
                admin.Get(Link(admin, "<a href='([^']*EditEventPostSettingsID=" + id + "[^']*)'>Edit</a>"));
                Assert.Equal("Spring invitation", admin.Form[admin.FieldName("tbxEventPostName")]);
                Assert.Equal("Come to [TITLE]", admin.Form[admin.FieldName("tbxMailSubject")]);
                Assert.Contains("you are invited to", admin.Form[admin.FieldName("tbxEmailTemplateContent")]);
                Assert.Equal("1", admin.Form[admin.FieldName("rblSendingTime")]);
                // The stored 3075 minutes must split back into 2, 3 and 15.
                Assert.Equal(new[] { "2", "3", "15" }, new[] { "tbxSendingTimeDays", "tbxSendingTimeHours", "tbxSendingTimeMinutes" }.Select(f => admin.Form[admin.FieldName(f)]));
                Assert.Contains("Event Team", admin.Html);
                Assert.Contains("Bob Brown", admin.Html);

                admin.Post("lbUsernameAdd", "tbxSendToUserName", "carol");
                // The null for cblblPostSettingsActive matches the Active 0 checked below, and
                // rblSendingTime 0 gives SendType 0.
                admin.Post("btnAddPostSettings", "tbxEventPostName", "Spring invitation 2", "cblblPostSettingsActive", null, "rblSendingTime", "0");
                Assert.Contains("Spring invitation 2", admin.Html);
                // A count of 1 shows the edit updated the row in place instead of inserting a
                // second one.
                Assert.Equal(1L, host.Scalar("SELECT COUNT(*) FROM EventPostSettings WHERE ArticleID = 1"));
                Assert.Equal("Spring invitation 2|0|0", host.Scalar("SELECT Name || '|' || Active || '|' || SendType FROM EventPostSettings WHERE Id = @Id", "@Id", id));
                // The inner ORDER BY fixes the order group_concat sees, so the result is always
                // "5,6".
                Assert.Equal("5,6", host.Scalar("SELECT group_concat(UserID) FROM (SELECT UserID FROM EventPostSettingsUsers WHERE EventPostSettingsID = @Id ORDER BY UserID)", "@Id", id));
                // Two saves must leave exactly one scheduler row.
                Assert.Equal(1L, host.Scalar("SELECT COUNT(*) FROM Schedule WHERE FriendlyName = 'Event Posts Scheduler'"));
            }
            finally
            {
                host.Query("DELETE FROM EventPostSettingsRoles WHERE EventPostSettingsID IN (SELECT Id FROM EventPostSettings WHERE Name LIKE 'Spring invitation%');" +
                    "DELETE FROM EventPostSettingsUsers WHERE EventPostSettingsID IN (SELECT Id FROM EventPostSettings WHERE Name LIKE 'Spring invitation%');" +
                    "DELETE FROM EventPostSettings WHERE Name LIKE 'Spring invitation%'; DELETE FROM Schedule WHERE FriendlyName = 'Event Posts Scheduler'");
            }
        }

        [Fact]
        public void TheScheduledTaskMailsEachDuePostingOnceToItsRecipientsAndMarksItSent()
        {
            try
            {
                // Taken before any action so MailsSince sees only this test's mails.
                DateTime start = DateTime.UtcNow;
                host.Query("INSERT INTO EventPostSettings (PortalID, ArticleID, PostType, Name, EmailSubject, Active, SendType, SendIntervalValue) VALUES " +
                    "(0, 1, 0, 'Later post', 'Later', 1, 1, 2880), (0, 1, 0, 'Inactive post', 'Inactive', 0, 0, NULL);" +
                    "INSERT INTO EventPostSettingsUsers SELECT Id, 4 FROM EventPostSettings WHERE Name IN ('Later post', 'Inactive post')");
                Browser admin = new Browser(host, "admin");
                admin.Get("/Default.aspx?tabid=1&mid=1&causalcommand=sendInvitations&newsid=1");
                admin.Get(Link(admin, "id=\"EventManager_hlAddNewPostSettings\" href=\"([^\"]*)\""));
                admin.Post("ddlEmailTemplateTheme", "ddlEmailTemplateTheme", Theme);
                admin.Post("btnEmailTemplate", "ddlEmailTemplate", Invitation);
                admin.Post("lbRoleAdd", "ddlSendToDNNRole", "4");
                admin.Post("lbUsernameAdd", "tbxSendToUserName", "bob");
                admin.Post("lbUsernameAdd", "tbxSendToUserName", "carol");
                admin.Post("btnAddPostSettings", "tbxEventPostName", "Spring news", "tbxMailSubject", "Come to [TITLE]", "rblSendingTime", "0");

                // Opens the reminder page for news 2, detail 1; the reminder is set for 60 days
                // before the event and goes to event attendees.
                admin.Get("/Default.aspx?tabid=1&mid=1&causalcommand=addRemindersPostSettings&notificationtype=newpost&newsid=2&detailid=1");
                admin.Post("rblSendingTime", "rblSendingTime", "1");
                admin.Post("btnAddPostSettings", "tbxEventPostName", "Workshop reminder", "tbxMailSubject", "Soon: [TITLE]", "cbSendToEventAtendees", "on",
                    "tbxSendingTimeDays", "60", "tbxSendingTimeHours", "0", "tbxSendingTimeMinutes", "0");

                // NextStart is cleared on every schedule row before polling for the task's work.
                host.Query("UPDATE Schedule SET NextStart = NULL");
                // Polls every 500 ms until two postings show Finished = 1 or 60 seconds pass, so a
                // slow run fails on the asserts below instead of hanging.
                for (DateTime until = DateTime.UtcNow.AddSeconds(60); (long)host.Scalar("SELECT COUNT(*) FROM EventPostSettings WHERE Finished = 1") < 2 && DateTime.UtcNow < until; )
                {
                    System.Threading.Thread.Sleep(500);
                }
                string[] mails = host.MailsSince(start);
                // [TITLE] in the subject becomes the event title; the recipients are sorted so the
                // order of sending does not matter.
                Assert.Equal(new[] { "alice", "bob", "carol" }, mails.Where(m => m.Contains("Subject: Come to Spring Conference")).Select(m => Regex.Match(m, "To: (\\w+)@").Groups[1].Value).OrderBy(n => n));
                Assert.Contains("Dear Carol Clark,", mails.Single(m => m.Contains("To: carol@") && m.Contains("you are invited to <b>Spring Conference</b>")));
                Assert.Contains("this is a reminder of <b>Weekly Workshop</b>", mails.Single(m => m.Contains("Subject: Soon: Weekly Workshop") && m.Contains("To: alice@")));
                // Four mails means three invitations plus one reminder: no posting mailed anyone
                // twice, and the seeded postings mailed nobody.
                Assert.Equal(4, mails.Length);
                Assert.Equal("Inactive post:0|Later post:0|Spring news:1|Workshop reminder:1", host.Scalar("SELECT group_concat(Name || ':' || Finished, '|') FROM (SELECT * FROM EventPostSettings ORDER BY Name)"));
                admin.Get("/Default.aspx?tabid=1&mid=1&causalcommand=sendReminders&newsid=2&detailid=1");
                Assert.Matches(">\\s*Sent\\s*<", admin.Html);

                // Follows the first Edit link on the reminders list.
                admin.Get(Link(admin, "<a href='([^']*)'>Edit</a>"));
                Assert.Contains("Reminders for", admin.Html);
                Assert.Equal("on", admin.Form[admin.FieldName("cbSendToEventAtendees")]);
                admin.Post("btnAddPostSettings", "tbxEventPostName", "Workshop reminder 2");
                // Resaving must keep PostType 1 and the attendee flag.
                Assert.Equal("1|1", host.Scalar("SELECT PostType || '|' || SendToEventAtendees FROM EventPostSettings WHERE Name = 'Workshop reminder 2'"));
            }
            finally
            {
                // Empties all four tables, which also removes the seeded rows.
                host.Query("DELETE FROM EventPostSettingsRoles; DELETE FROM EventPostSettingsUsers; DELETE FROM EventPostSettings; DELETE FROM Schedule");
            }
        }

        [Fact]
        public void SavesAUserNamedTemplateFileListsAndLoadsItAndDeletesTheChosenOne()
        {
            try
            {
                Browser admin = new Browser(host, "admin");
                admin.Get("/Default.aspx?tabid=1&mid=1&causalcommand=addPostSettings&notificationtype=newpost&newsid=1");
                // The saved file gets an .html extension and the text box keeps the content.
                admin.Post("btnSaveEmailTemplate", "tbxTemplateName", "WelcomeEmail", "tbxEmailTemplateContent", "<p>Welcome to [TITLE]</p>");
                Assert.Equal("<p>Welcome to [TITLE]</p>", File.ReadAllText(Path.Combine(TemplatesFolder, "WelcomeEmail.html")));
                Assert.Contains(">WelcomeEmail.html</option>", Options(admin, "ddlEmailTemplate"));
                Assert.Equal("<p>Welcome to [TITLE]</p>", admin.Form[admin.FieldName("tbxEmailTemplateContent")]);

                // A name given with another extension is saved with .html instead, so
                // "OtherEmail.txt" becomes OtherEmail.html.
                admin.Post("btnSaveEmailTemplate", "tbxTemplateName", "OtherEmail.txt", "tbxEmailTemplateContent", "<p>Other</p>");
                Assert.True(File.Exists(Path.Combine(TemplatesFolder, "OtherEmail.html")));
                // Deletion picks the file by its dropdown value, a path under
                // Containers/default/Templates, and must leave the other file in place.
                admin.Post("btnDeleteEmailTemplate", "ddlEmailTemplate", "Containers/default/Templates/WelcomeEmail.html");
                Assert.False(File.Exists(Path.Combine(TemplatesFolder, "WelcomeEmail.html")));
                Assert.True(File.Exists(Path.Combine(TemplatesFolder, "OtherEmail.html")));
                Assert.DoesNotContain("WelcomeEmail", Options(admin, "ddlEmailTemplate"));
                Assert.Contains(">OtherEmail.html</option>", Options(admin, "ddlEmailTemplate"));
            }
            finally
            {
                // Clears every saved template so later tests that expect an empty folder still
                // pass.
                foreach (string file in Directory.GetFiles(TemplatesFolder, "*.html"))
                {
                    File.Delete(file);
                }
            }
        }

        [Fact]
        public void ATemplateThatCannotBeWrittenGivesItsMessageAndKeepsTheText()
        {
            // Points module 1's TemplatesFolderDetails setting at 'Missing', which the test
            // expects to make the save fail.
            host.Query("INSERT INTO NewsModuleSettings VALUES (1, 'TemplatesFolderDetails', 'Missing')");
            try
            {
                Browser admin = new Browser(host, "admin");
                admin.Get("/Default.aspx?tabid=1&mid=1&causalcommand=addPostSettings&notificationtype=newpost&newsid=1");
                admin.Post("btnSaveEmailTemplate", "tbxTemplateName", "WelcomeEmail", "tbxEmailTemplateContent", "<p>Welcome</p>");
                // The expected text comes from the host's resource file, so the assertion follows
                // any change to its wording.
                Assert.Contains("class=\"NormalRed\">" + host.Resource("SaveEmailTemplateFailed") + "</span>", admin.Html);
                Assert.Equal("<p>Welcome</p>", admin.Form[admin.FieldName("tbxEmailTemplateContent")]);
            }
            finally
            {
                host.Query("DELETE FROM NewsModuleSettings WHERE SettingName = 'TemplatesFolderDetails'");
            }
        }

        /// <summary>
        /// Whitespace-only names and contents count as empty. The long name is 7 * 14 + 3 = 101
        /// characters, one over the limit.
        /// </summary>
        [Theory]
        [InlineData("WelcomeEmail", "  ", "Enter the content of the template.")]
        [InlineData("  ", "<p>Hi</p>", "Enter a file name for the template.")]
        [InlineData("a/bEmail", "<p>Hi</p>", "The file name contains characters that are not allowed.")]
        [InlineData("LongEmailName_LongEmailName_LongEmailName_LongEmailName_LongEmailName_LongEmailName_LongEmailName_123", "<p>Hi</p>", "The file name can have at most 100 characters.")]
        public void RefusesATemplateWithoutContentOrWithABadNameAndWritesNothing(string name, string content, string message)
        {
            Browser admin = new Browser(host, "admin");
            admin.Get("/Default.aspx?tabid=1&mid=1&causalcommand=addPostSettings&notificationtype=newpost&newsid=1");
            admin.Post("btnSaveEmailTemplate", "tbxTemplateName", name, "tbxEmailTemplateContent", content);
            Assert.Contains("class=\"NormalRed\">" + message + "</span>", admin.Html);
            // AllDirectories checks that no .html file was written anywhere under the folder for
            // any refused case.
            Assert.Empty(Directory.GetFiles(TemplatesFolder, "*.html", SearchOption.AllDirectories));
        }
    }
}
