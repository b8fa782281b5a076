/*
 * Checks the event list on the module's start page: which users may see it, how an event's costs
 * are shown, how filtering, ordering and paging pick rows, that filters are kept in a cookie, and
 * that an editor limited by a module setting stays limited. Each test drives a Browser signed in
 * as a fixed user and reads the rendered HTML. Tests that change the database undo the change in a
 * finally block, because every class in the "host" collection shares one site and one database.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace EventManager.Tests
{
    [Collection("host")]
    public class EventListTests
    {
        private readonly HostFixture host;

        public EventListTests(HostFixture host)
        {
            this.host = host;
        }

        /// <summary>
        /// Reads the hidden number after each "From:" label, in page order, so tests can compare
        /// which rows are listed and in what order; an empty array means no row was listed.
        /// </summary>
        private static string[] Starts(Browser browser)
        {
            return Regex.Matches(browser.Html, "<b>From:</b>\\s*<span style='display:none'>(\\d+)</span>").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
        }

        [Fact]
        public void FirstLoadListsTheEventsThatTakeRegistrationsForTheAdministratorOnly()
        {
            string page = new Browser(host, "admin").Get("/");
            Assert.Contains("Spring Conference", page);
            // Three matches of the title: the list must show that event three times.
            Assert.Equal(3, Regex.Matches(page, "Weekly Workshop").Count);
            // One waiting count per listed row, in list order; only the first row has a
            // registration waiting.
            Assert.Equal(new[] { "1", "0", "0", "0" }, Regex.Matches(page, "Waiting for approval:&nbsp;(\\d+)").Cast<Match>().Select(m => m.Groups[1].Value));

            // The plain user gets the refusal text instead of the list.
            string refused = new Browser(host, "user").Get("/");
            Assert.DoesNotContain("Spring Conference", refused);
            Assert.Contains("not permitted", refused);

            Browser editor = new Browser(host, "editor");
            // The editor is refused the edit and new-category views even when they are requested
            // directly by URL.
            Assert.Contains("not permitted", editor.Get("/Default.aspx?tabid=1&mid=1&view=Edit&newsid=1"));
            Assert.Contains("not permitted", editor.Get("/Default.aspx?tabid=1&mid=1&view=NewCategory&newsid=1"));
        }

        [Fact]
        public void ShowsAnEventsCostDescriptionsAsText()
        {
            // The stored XML escapes the description, so its text is "Kids <12"; the page must
            // show it encoded again as text, with the price 5 formatted as "$5.00".
            host.Query("UPDATE ArticleEvents SET PaymentEnabled = 1, PaymentByType = 1, CostsPerAttendeeXML = '<costs><cost><CostDescription>Kids &lt;12</CostDescription><CostPrice>5</CostPrice></cost></costs>' WHERE ArticleID = 1");
            try
            {
                Assert.Contains("<li><b>Kids &lt;12</b> = <b>$5.00</b></li>", new Browser(host, "admin").Get("/"));
            }
            finally
            {
                // Puts event 1 back to no payment so the other tests see the seeded list.
                host.Query("UPDATE ArticleEvents SET PaymentEnabled = 0, PaymentByType = 0, CostsPerAttendeeXML = NULL WHERE ArticleID = 1");
            }
        }

        [Fact]
        public void FiltersOrdersAndPagesTheList()
        {
            Browser admin = new Browser(host, "admin");
            admin.Get("/");
            // Ticking the category box is its own postback, as in a browser, before the filter
            // button is clicked with the chosen values.
            admin.Post("cbFilterByCategory", "cbFilterByCategory", "on");
            // With ddlOrderType ASC, the three starts of category 2 come back earliest first.
            admin.Post("btnFilerArticles", "ddlFilterCategorySelect", "2", "tbxFilterStartDate", "", "ddlOrderBy", "[StartDate] DESC", "ddlOrderType", "ASC");
            Assert.Equal(new[] { "20270111", "20270118", "20270125" }, Starts(admin));

            // A null value drops the box from the form, which unticks it; the author filter then
            // takes over, given a start date that is not a date, and the list still yields one
            // row.
            admin.Post("cbFilterByCategory", "cbFilterByCategory", null);
            admin.Post("cbFilterByGroupOrAuthor", "cbFilterByGroupOrAuthor", "on");
            admin.Post("btnFilerArticles", "ddlFilterByGroupOrAuthor", "User:1", "tbxFilterStartDate", "not a date", "ddlOrderBy", "");
            Assert.Equal(new[] { "20270320" }, Starts(admin));

            // A new Browser has an empty cookie jar, so no filter saved by the steps above applies
            // here.
            admin = new Browser(host, "admin");
            admin.Get("/");
            // With one row per page, the third page holds the third start of the unfiltered list.
            admin.Post("ddlEventListNumberOfRows", "ddlEventListNumberOfRows", "1");
            admin.Post("gvArticleList", "__EVENTARGUMENT", "Page$3");
            Assert.Equal(new[] { "20270118" }, Starts(admin));
        }

        [Fact]
        public void FiltersAreRememberedInTheEncryptedCookieAndRestoredOnTheNextVisit()
        {
            Browser admin = new Browser(host, "admin");
            admin.Get("/");
            admin.Post("cbFilterByCategory", "cbFilterByCategory", "on");
            admin.Post("cbFilterByPayed", "cbFilterByPayed", "on");
            admin.Post("btnFilerArticles", "ddlFilterCategorySelect", "1", "ddlFilterByPayed", "False", "tbxFilterStartDate", "");
            // The filters are kept in this cookie; its value starts with "NewsData=" and must not
            // show the filter's field names as plain text.
            string cookie = admin.Cookie("LanraVexnews1EventManagementData");
            Assert.StartsWith("NewsData=", cookie);
            Assert.DoesNotContain("Category", cookie);

            // Loading the page again with the same cookie restores both filters: the list shows
            // the single matching event, and both drop-downs show the saved choice.
            admin.Get("/");
            Assert.Equal(new[] { "20270320" }, Starts(admin));
            Assert.Contains("<option selected=\"selected\" value=\"1\">", admin.Html);
            Assert.Contains("<option selected=\"selected\" value=\"False\">Free</option>", admin.Html);
        }

        [Fact]
        public void AnEditorLimitedToTheirOwnEventsCannotWidenTheAuthorFilter()
        {
            // Article 90 is owned by user 1 and filed under category 2 with one start, so the
            // category filter used below would match it.
            host.Query("INSERT INTO Articles (ArticleID, PortalID, ModuleID, UserID, Title, PublishDate) VALUES (90, 0, 1, 1, 'Admin Workshop', '2026-12-01 09:00:00');" +
                "INSERT INTO ArticleCategories VALUES (90, 2); INSERT INTO ArticleEvents (ArticleID, StartDate) VALUES (90, '2027-02-01 10:00:00');");
            try
            {
                // Without the setting, the editor also sees article 90.
                Assert.Contains("Admin Workshop", new Browser(host, "editor").Get("/"));

                // With this setting on module 1, a fresh editor browser no longer lists article 90
                // but still lists the three Weekly Workshop rows.
                host.Query("INSERT INTO NewsModuleSettings VALUES (1, 'UserCanEditOnlyTheirArticles', 'True')");
                Browser editor = new Browser(host, "editor");
                editor.Get("/");
                Assert.DoesNotContain("Admin Workshop", editor.Html);
                Assert.Equal(3, Regex.Matches(editor.Html, "Weekly Workshop").Count);

                // The author filter box is rendered disabled, and ReadForm leaves disabled inputs
                // out of the form, so the filter cannot be widened; filtering by category must not
                // bring article 90 back.
                Assert.Matches("<input[^>]*cbFilterByGroupOrAuthor[^>]*disabled=\"disabled\"", editor.Html);
                editor.Post("cbFilterByCategory", "cbFilterByCategory", "on");
                editor.Post("btnFilerArticles", "ddlFilterCategorySelect", "2", "tbxFilterStartDate", "");
                Assert.DoesNotContain("Admin Workshop", editor.Html);
                Assert.Contains("Weekly Workshop", editor.Html);
            }
            finally
            {
                // Removes the setting and article 90's rows, with dependent rows deleted before
                // the article.
                host.Query("DELETE FROM NewsModuleSettings WHERE SettingName = 'UserCanEditOnlyTheirArticles'; DELETE FROM ArticleEvents WHERE ArticleID = 90;" +
                    "DELETE FROM ArticleCategories WHERE ArticleID = 90; DELETE FROM Articles WHERE ArticleID = 90;");
            }
        }
    }
}
