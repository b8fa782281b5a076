/*
 * Checks how an administrator handles waiting registrations on the attendee grid of article 2. One
 * test approves, rejects with a reason and deletes with a reason, one row at a time. The other
 * approves, rejects and unregisters ticked rows in bulk. Each test inserts its waiting rows with
 * ids from 70 up, then reads the results from the database and from the mail files written since a
 * step began. CleanUp afterwards removes those rows and every role 5 membership.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace EventManager.Tests
{
    [Collection("host")]
    public class ModerationTests
    {
        private readonly HostFixture host;

        public ModerationTests(HostFixture host)
        {
            this.host = host;
        }

        /// <summary>The name prefix of the attendee grid row that shows the person.</summary>
        private static string Row(Browser browser, string name)
        {
            // Finds the person's bold name and returns the first grid row prefix after it, such as
            // "EventManager$gvEventAttendess$ctl03"; appending "$chkSelect" or a button name
            // addresses that row's controls.
            int at = browser.Html.IndexOf("<b>" + name + "</b>", StringComparison.Ordinal);
            return Regex.Match(browser.Html.Substring(at), "EventManager\\$gvEventAttendess\\$ctl\\d+").Value;
        }

        private void AddWaitingRegistration(int id, int occurrence, int eventUser)
        {
            // Rows are inserted with status 0, which the tests then see become 1 on approval and 2
            // on rejection.
            host.Query("INSERT INTO EventUserItems (Id, ArticleID, RecurringID, EventUserID, ModuleID, ApproveStatus, RegistrationDate) VALUES (@Id, 2, @R, @U, 1, 0, '2026-12-10 10:00:00')",
                "@Id", id, "@R", occurrence, "@U", eventUser);
        }

        private void CleanUp()
        {
            // Ids from 70 up belong to these tests only; role 5 memberships are removed because
            // approval grants them.
            host.Query("DELETE FROM EventUserItems WHERE Id >= 70; DELETE FROM UserRoles WHERE RoleID = 5");
        }

        [Fact]
        public void ApprovingARowMailsTheAttendeeAndGrantsTheRoleAndRejectingStoresAndMailsTheReason()
        {
            AddWaitingRegistration(70, 2, 2);
            try
            {
                // Each step resets start, so MailsSince returns only the mail that step wrote.
                DateTime start = DateTime.UtcNow;
                Browser admin = new Browser(host, "admin");
                admin.Get("/Default.aspx?tabid=1&mid=1&causalcommand=registerEvent&newsid=2&detailid=2");
                string bob = Row(admin, "Bob Brown");
                // Ticking the row's approved box and clicking its approve link sets status 1,
                // mails Bob once and gives user 5 role 5.
                admin.Post(bob + "$lbtnApproveUser", bob + "$chkApproved", "on");
                Assert.Equal(1L, host.Scalar("SELECT ApproveStatus FROM EventUserItems WHERE Id = 70"));
                Assert.Single(host.MailsSince(start).Where(m => m.Contains("To: bob@example.com")));
                Assert.NotNull(host.Scalar("SELECT 1 FROM UserRoles WHERE UserID = 5 AND RoleID = 5"));

                start = DateTime.UtcNow;
                // The unregister link first shows a reason box; the confirm click stores the
                // reason with status 2 and mails it.
                admin.Post(bob + "$lbtnDisRegisterUser");
                admin.Post(bob + "$lbtnRejectConfirm", bob + "$txtRejectReason", "The room is full");
                Assert.Equal(2L, host.Scalar("SELECT ApproveStatus FROM EventUserItems WHERE Id = 70"));
                Assert.Equal("The room is full", host.Scalar("SELECT Reason FROM EventUserItems WHERE Id = 70"));
                Assert.Contains("The room is full", host.MailsSince(start).Single(m => m.Contains("To: bob@example.com")));

                start = DateTime.UtcNow;
                // Deleting also asks for a reason first; confirming removes the row and mails the
                // reason.
                admin.Post(bob + "$lbtnDeleteWithReason");
                admin.Post(bob + "$lbtnDeleteConfirm", bob + "$txtDeleteReason", "Room closed");
                Assert.Null(host.Scalar("SELECT 1 FROM EventUserItems WHERE Id = 70"));
                Assert.Contains("Room closed", host.MailsSince(start).Single(m => m.Contains("To: bob@example.com")));
            }
            finally
            {
                CleanUp();
            }
        }

        [Fact]
        public void ApprovesTheTickedRowsOnlyInBulk()
        {
            // Occurrence 3 gets three waiting rows: Bob as id 71, Carol as id 72 and Dora as id
            // 73, from event users 2, 4 and 3.
            AddWaitingRegistration(71, 3, 2);
            AddWaitingRegistration(72, 3, 4);
            AddWaitingRegistration(73, 3, 3);
            try
            {
                DateTime start = DateTime.UtcNow;
                Browser admin = new Browser(host, "admin");
                admin.Get("/Default.aspx?tabid=1&mid=1&causalcommand=registerEvent&newsid=2&detailid=3");
                // Only Bob's and Dora's rows are ticked, so in id order the statuses become 1, 0,
                // 1 and Carol gets no mail; user 5 gains role 5 and user 6 does not.
                admin.Post("ibFooterOK", "ddlFotterCommand", "RegisterUser", Row(admin, "Bob Brown") + "$chkSelect", "on", Row(admin, "Dora Guest") + "$chkSelect", "on");

                Assert.Equal(new long[] { 1, 0, 1 }, host.Query("SELECT ApproveStatus FROM EventUserItems WHERE Id >= 71 ORDER BY Id").Rows.Cast<System.Data.DataRow>().Select(r => (long)r[0]));
                string[] mails = host.MailsSince(start);
                Assert.Contains(mails, m => m.Contains("To: bob@example.com"));
                Assert.Contains(mails, m => m.Contains("To: dora@example.com"));
                Assert.DoesNotContain(mails, m => m.Contains("To: carol@example.com"));
                Assert.NotNull(host.Scalar("SELECT 1 FROM UserRoles WHERE UserID = 5 AND RoleID = 5"));
                Assert.Null(host.Scalar("SELECT 1 FROM UserRoles WHERE UserID = 6 AND RoleID = 5"));

                string carol = Row(admin, "Carol Clark");
                // Rejecting in bulk needs both the select box and the reject box of Carol's row.
                admin.Post("ibFooterOK", "ddlFotterCommand", "DisregisterUser", carol + "$chkSelect", "on", carol + "$chkReject", "on");
                Assert.Equal(2L, host.Scalar("SELECT ApproveStatus FROM EventUserItems WHERE Id = 72"));

                // User 4 also holds role 5, so the next step shows that unregistering Bob removes
                // the role from user 5 only.
                host.Query("INSERT INTO UserRoles (UserID, RoleID) VALUES (4, 5)");
                admin.Post("ibFooterOK", "ddlFotterCommand", "UreregisterUser", Row(admin, "Bob Brown") + "$chkSelect", "on");
                // SQLite returns integers as long, so the value is converted before comparing it
                // with 4.
                Assert.Equal(4, Convert.ToInt32(host.Scalar("SELECT IsDeleted FROM EventUserItems WHERE Id = 71")));
                Assert.Null(host.Scalar("SELECT 1 FROM UserRoles WHERE UserID = 5 AND RoleID = 5"));
                Assert.NotNull(host.Scalar("SELECT 1 FROM UserRoles WHERE UserID = 4 AND RoleID = 5"));
            }
            finally
            {
                CleanUp();
            }
        }
    }
}
