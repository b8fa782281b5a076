/*
 * Drives the module's add-users page for detail 3 of article 2 through a browser signed in as
 * admin, then checks both the page's messages and the rows written to the site database. Each test
 * posts the page's link buttons in order: it adds users by name or by role, then confirms with
 * btnAddUsersToEvent. The tests share the "host" collection's HostFixture, so they run one after
 * another against one database. Each test undoes its changes in a finally block, through CleanUp
 * or by dropping its trigger, so the next test starts from the same seeded rows.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace EventManager.Tests
{
    [Collection("host")]
    public class AddUsersTests
    {
        /// <summary>
        /// newsid 2 and detailid 3 are the ArticleID and RecurringID that the assertions and
        /// CleanUp query.
        /// </summary>
        private const string AddToThirdWorkshop = "/Default.aspx?tabid=1&mid=1&causalcommand=addUserToEvent&newsid=2&detailid=3";
        private readonly HostFixture host;

        public AddUsersTests(HostFixture host)
        {
            this.host = host;
        }

        private string Message(Browser browser)
        {
            return Regex.Replace(Regex.Match(browser.Html, "id=\"EventManager_lbl(?:SendInvitations|AddUsersToEvent)Info\"[^>]*>([^<]*)<").Groups[1].Value, "\\s+", " ").Trim();
        }

        /// <summary>
        /// Payments go first because their subquery finds them through the EventUserItems rows;
        /// deleting the items first would leave the payments behind. The settings, profile rows and
        /// article price reset here are the ones the paid-event test sets.
        /// </summary>
        private void CleanUp()
        {
            host.Query("DELETE FROM EventPayments WHERE EventUserItemID IN (SELECT Id FROM EventUserItems WHERE RecurringID = 3);" +
                "DELETE FROM EventUserItems WHERE RecurringID = 3; DELETE FROM NewsPortalSettings WHERE SettingName IN ('PaymentEnabled', 'PaymentTaxType', 'TaxValue', 'HomeCountry', 'HomeState');" +
                "DELETE FROM UserProfile WHERE UserID = 5 AND PropertyName IN ('Country', 'Region');" +
                "UPDATE ArticleEvents SET PaymentEnabled = 0, FixedPrice = 0 WHERE ArticleID = 2;");
        }

        [Fact]
        public void AddsAChosenUserAndTheMembersOfARoleAsApprovedAttendees()
        {
            try
            {
                Browser admin = new Browser(host, "admin");
                admin.Get(AddToThirdWorkshop);
                // Posting the role button with an empty dropdown value must show the ERRORDROPDOWN
                // error, and nothing is added.
                admin.Post("lbAddUsersFromRole", "ddlAddUsersFromRole", "");
                Assert.Contains(host.Resource("ERRORDROPDOWN"), admin.Html);

                admin.Post("lbUsernameAdd", "tbxSendToUserName", "carol");
                admin.Post("lbAddUsersFromRole", "ddlAddUsersFromRole", "4");
                admin.Post("btnAddUsersToEvent");
                // The message ends with the count of users registered, and exactly three approved
                // (ApproveStatus = 1) rows must exist for this detail.
                Assert.Contains(host.Resource("RegistratedUsersOK") + " 3", admin.Html);
                Assert.Equal(new[] { "Adams", "Brown", "Clark" }, host.Query("SELECT eu.LastName FROM EventUserItems i JOIN EventUsers eu ON eu.EventUserID = i.EventUserID " +
                    "WHERE i.ArticleID = 2 AND i.RecurringID = 3 AND i.ApproveStatus = 1 ORDER BY eu.LastName").Rows.Cast<System.Data.DataRow>().Select(r => (string)r[0]));
                // A fresh browser loads the registration list to check that the user added by name
                // now appears in it.
                Assert.Contains("Carol Clark", new Browser(host, "admin").Get("/Default.aspx?tabid=1&mid=1&causalcommand=registerEvent&newsid=2&detailid=3"));

                admin.Get(AddToThirdWorkshop);
                admin.Post("lbUsernameAdd", "tbxSendToUserName", "carol");
                admin.Post("btnAddUsersToEvent");
                // Adding a user who is already registered reports 0 added, and the row count stays
                // at 3, so no duplicate row is written.
                Assert.Contains(host.Resource("RegistratedUsersOK") + " 0", admin.Html);
                Assert.Equal(3L, host.Scalar("SELECT COUNT(*) FROM EventUserItems WHERE ArticleID = 2 AND RecurringID = 3"));
            }
            finally
            {
                CleanUp();
            }
        }

        [Fact]
        public void AFailedRegistrationIsReportedWithTheCountOfUsersAdded()
        {
            // The trigger aborts any insert for EventUserID 4, so only one of the two users posted
            // below can be stored.
            host.Query("CREATE TRIGGER FailCarol BEFORE INSERT ON EventUserItems WHEN NEW.EventUserID = 4 BEGIN SELECT RAISE(ABORT, 'database is full'); END");
            try
            {
                Browser admin = new Browser(host, "admin");
                admin.Get(AddToThirdWorkshop);
                admin.Post("lbUsernameAdd", "tbxSendToUserName", "bob");
                admin.Post("lbUsernameAdd", "tbxSendToUserName", "carol");
                admin.Post("btnAddUsersToEvent");
                // The failure is shown in the red label as the failure text followed by the count
                // of users added before it, here 1.
                Assert.Contains("id=\"EventManager_lblAddUsersToEventInfo\" class=\"cssRed\">" + host.Resource("AddUsersToEventFailed") + " 1 ", admin.Html);
            }
            finally
            {
                // Dropped in finally so that later tests can insert rows even when an assertion
                // above fails.
                host.Query("DROP TRIGGER FailCarol");
                CleanUp();
            }
        }

        [Fact]
        public void RecordsAPendingOfflinePaymentTaxedByTheAddedUsersHomeForEachUserAddedToAPaidEvent()
        {
            // Turns on payment with tax type 2 at 0.1 and a home of US/CA, gives UserID 5 a US/CA
            // profile, and prices article 2 at 20.
            host.Query("INSERT INTO NewsPortalSettings VALUES (0, 'PaymentEnabled', 'True'), (0, 'PaymentTaxType', '2'), (0, 'TaxValue', '0.1'), (0, 'HomeCountry', 'US'), (0, 'HomeState', 'CA');" +
                "INSERT INTO UserProfile VALUES (5, 'Country', 'US'), (5, 'Region', 'CA'); UPDATE ArticleEvents SET PaymentEnabled = 1, FixedPrice = 20 WHERE ArticleID = 2;");
            try
            {
                Browser admin = new Browser(host, "admin");
                admin.Get(AddToThirdWorkshop);
                // With payment enabled, the page offers no way to add the members of a role.
                Assert.DoesNotContain("lbAddUsersFromRole", admin.Html);
                admin.Post("lbUsernameAdd", "tbxSendToUserName", "carol");
                admin.Post("lbUsernameAdd", "tbxSendToUserName", "bob");
                admin.Post("btnAddUsersToEvent");

                System.Data.DataTable payments = host.Query("SELECT eu.LastName, p.PaymentStatus, p.SubTotal, p.EstimatedTotal FROM EventPayments p JOIN EventUserItems i ON i.Id = p.EventUserItemID " +
                    "JOIN EventUsers eu ON eu.EventUserID = i.EventUserID WHERE i.RecurringID = 3 ORDER BY eu.LastName");
                // Rows read LastName|PaymentStatus|SubTotal|EstimatedTotal. Only the user whose
                // home matches is taxed: 20 + 20 × 0.1 = 22, while the other user stays at 20.
                Assert.Equal(new[] { "Brown|0|20|22", "Clark|0|20|20" }, payments.Rows.Cast<System.Data.DataRow>().Select(r => string.Join("|", r.ItemArray)));
                Browser list = new Browser(host, "admin");
                Assert.Contains("Subtotal: 20.00", Regex.Replace(list.Get("/Default.aspx?tabid=1&mid=1&causalcommand=registerEvent&newsid=2&detailid=3"), "<[^>]+>", string.Empty));

                // The HTML is cut at Bob Brown's entry, so the first editUser link that follows it
                // is his.
                string bob = list.Html.Substring(list.Html.IndexOf("<b>Bob Brown</b>", System.StringComparison.Ordinal));
                // The href is HTML-decoded (&amp; back to &) before it is parsed, and only its
                // path and query are requested.
                list.Get(new System.Uri(System.Net.WebUtility.HtmlDecode(Regex.Match(bob, "href='([^']*causalcommand=editUser[^']*)'").Groups[1].Value)).PathAndQuery);
                // Tags are stripped so the text matches across markup: 10% of 20 gives 2.00, so
                // the total is 22.00.
                Assert.Contains("Tax (10%): 2.00 USD, Total: 22.00 USD", Regex.Replace(list.Html, "<[^>]+>", string.Empty));
            }
            finally
            {
                CleanUp();
            }
        }
    }
}
