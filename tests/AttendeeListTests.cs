/*
 * Drives the event's attendee list through an admin Browser on the shared host, checking each
 * registration's state, the rows-per-page control, grid paging, the back link, and that other
 * roles are refused. RowOf cuts out one attendee's row so each state word is checked against the
 * right person. The second test writes its registration straight into the database and deletes it
 * in a finally block, so the shared data is left as found for the rest of the host collection.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace EventManager.Tests
{
    [Collection("host")]
    public class AttendeeListTests
    {
        private readonly HostFixture host;

        public AttendeeListTests(HostFixture host)
        {
            this.host = host;
        }

        /// <summary>
        /// The lazy .*? with Singleline spans line breaks and stops at the first closing tr after
        /// the bold name, so only that row is returned. A name that is not on the page gives an
        /// empty string, which fails the Contains check. The name is used as a regex pattern
        /// without escaping.
        /// </summary>
        private static string RowOf(string html, string name)
        {
            return Regex.Match(html, "<b>" + name + "</b>.*?</tr>", RegexOptions.Singleline).Value;
        }

        [Fact]
        public void ShowsAnEventsRegistrationsWithTheirStatesAndPagesThem()
        {
            Browser admin = new Browser(host, "admin");
            string page = admin.Get("/Default.aspx?tabid=1&mid=1&causalcommand=registerEvent&newsid=1");
            Assert.Contains("4 items", page);
            // Each rendered registration has one Tickets label, so four labels means all four
            // registrations are on one page.
            Assert.Equal(4, Regex.Matches(page, "<b>Tickets:</b>").Count);
            Assert.Contains("Approved", RowOf(page, "Alice Adams"));
            Assert.Contains("Waiting", RowOf(page, "Bob Brown"));
            Assert.Contains("Rejacted", RowOf(page, "Dora Guest"));
            Assert.Contains("Cancelled", RowOf(page, "Carol Clark"));
            Assert.Contains("/Default.aspx?tabid=1&mid=1&causalcommand=registerEvent\"><span class=\"AttendeesBack\">", page);

            // A rows-per-page value of 1 leaves one registration per page, so Page$4, the grid's
            // paging argument, shows the fourth and last one.
            admin.Post("gvEventAttendessNumberOfRows", "gvEventAttendessNumberOfRows", "1");
            Assert.Single(Regex.Matches(admin.Html, "<b>Tickets:</b>"));
            admin.Post("gvEventAttendess", "__EVENTARGUMENT", "Page$4");
            Assert.Contains("Alice Adams", admin.Html);

            Assert.Contains("not permitted", new Browser(host, "editor").Get("/Default.aspx?tabid=1&mid=1&causalcommand=registerEvent&newsid=1"));
            Assert.Contains("not permitted", new Browser(host, "user").Get("/Default.aspx?tabid=1&mid=1&causalcommand=registerEvent&newsid=1"));
        }

        [Fact]
        public void ARegistrationCancelledWithoutADateShowsAsCancelled()
        {
            // IsDeleted is 2 and no cancellation date column is set, which is the case the test is
            // named for.
            host.Query("INSERT INTO EventUserItems (Id, ArticleID, RecurringID, EventUserID, ModuleID, ApproveStatus, IsDeleted, RegistrationDate) VALUES (76, 2, 2, 2, 1, 1, 2, '2026-12-10 10:00:00')");
            try
            {
                Assert.Contains("Cancelled", RowOf(new Browser(host, "admin").Get("/Default.aspx?tabid=1&mid=1&causalcommand=registerEvent&newsid=2&detailid=2"), "Bob Brown"));
            }
            finally
            {
                host.Query("DELETE FROM EventUserItems WHERE Id = 76");
            }
        }
    }
}
