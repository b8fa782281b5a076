/*
 * Seeds one plain event and one recurring event with two occurrences, each with registrations. It
 * then drives the article list's footer action as an admin and checks which rows are deleted. Row
 * finds the grid row's control-name prefix from two hidden fields, the article id and the
 * recurring id, so a checkbox can be ticked in that row. With the Idle action nothing is removed.
 * With Delete, the ticked plain event and the ticked occurrence go, together with their
 * registrations, and the other occurrence stays. The finally block deletes every seeded table's
 * rows, children first.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace EventManager.Tests
{
    [Collection("host")]
    public class DeleteEventsTests
    {
        private readonly HostFixture host;

        public DeleteEventsTests(HostFixture host)
        {
            this.host = host;
        }

        /// <summary>
        /// The first pattern collects every row whose hidden article id matches, because each
        /// occurrence of a recurring event gets its own row. First then keeps the row whose hidden
        /// recurring id has the given value. For null it keeps the row whose recurring field closes
        /// with no value attribute. No match throws InvalidOperationException.
        /// </summary>
        private static string Row(Browser browser, int articleId, string recurringId)
        {
            return Regex.Matches(browser.Html, "name=\"(EventManager\\$gvArticleList\\$ctl\\d+)\\$hfArticleId\" value=\"" + articleId + "\"").Cast<Match>()
                .Select(m => m.Groups[1].Value)
                .First(row => Regex.IsMatch(browser.Html, "name=\"" + Regex.Escape(row) + "\\$hfRecurringId\"" + (recurringId == null ? " />" : " value=\"" + recurringId + "\"")));
        }

        [Fact]
        public void DeletesTheTickedEventAndOccurrenceWithTheirRegistrations()
        {
            // Occurrence 80 has one registration and occurrence 81 has another, so after the
            // delete exactly the registration of occurrence 81 should remain.
            host.Query("INSERT INTO Articles (ArticleID, PortalID, ModuleID, UserID, Title, PublishDate) VALUES (80, 0, 1, 1, 'Plain Talk', '2026-10-01 09:00:00'), (81, 0, 1, 1, 'Repeat Talk', '2026-10-01 09:00:00');" +
                "INSERT INTO ArticleEvents (ArticleID, StartDate, IsRecurring) VALUES (80, '2027-05-01 10:00:00', 0), (81, '2027-06-01 10:00:00', 1);" +
                "INSERT INTO EventRecurrences (RecurringID, ArticleID, StartDate) VALUES (80, 81, '2027-06-01 10:00:00'), (81, 81, '2027-06-08 10:00:00');" +
                "INSERT INTO EventUserItems (ArticleID, RecurringID, EventUserID, RegistrationDate) VALUES (80, NULL, 1, '2026-12-01'), (81, 80, 1, '2026-12-01'), (81, 81, 2, '2026-12-01');");
            try
            {
                Browser admin = new Browser(host, "admin");
                admin.Get("/");
                string plain = Row(admin, 80, null), occurrence = Row(admin, 81, "80"), footer = admin.FieldName("ddlFooterAction");

                // A ticked checkbox with the Idle action must leave both articles in place.
                admin.Post("ibFooterOK", footer, "Idle", plain + "$cbSelectArticle", "on");
                Assert.Equal(2L, host.Scalar("SELECT COUNT(*) FROM Articles WHERE ArticleID IN (80, 81)"));

                // The list is loaded again so the Delete postback is built from a fresh page.
                admin.Get("/");
                admin.Post("ibFooterOK", footer, "Delete", plain + "$cbSelectArticle", "on", occurrence + "$cbSelectArticle", "on");
                Assert.Null(host.Scalar("SELECT 1 FROM Articles WHERE ArticleID = 80"));
                Assert.Equal(new long[] { 81 }, host.Query("SELECT RecurringID FROM EventRecurrences WHERE ArticleID = 81").Rows.Cast<System.Data.DataRow>().Select(r => (long)r[0]));
                Assert.Equal(new long[] { 81 }, host.Query("SELECT RecurringID FROM EventUserItems WHERE ArticleID IN (80, 81)").Rows.Cast<System.Data.DataRow>().Select(r => (long)r[0]));
                Assert.DoesNotContain("Plain Talk", admin.Html);
                // The recurring event appears once because only its remaining occurrence is
                // listed.
                Assert.Single(Regex.Matches(admin.Html, "Repeat Talk").Cast<Match>());
            }
            finally
            {
                host.Query("DELETE FROM EventUserItems WHERE ArticleID IN (80, 81); DELETE FROM EventRecurrences WHERE ArticleID IN (80, 81);" +
                    "DELETE FROM ArticleEvents WHERE ArticleID IN (80, 81); DELETE FROM Articles WHERE ArticleID IN (80, 81);");
            }
        }
    }
}
