/*
 * Edits one registration through the admin edit form and checks what the database, the uploaded
 * files and the outgoing mails hold afterwards. Most tests seed a paid event with one guest
 * registration through AddPaidRegistration, reach the form through OpenEditForm from the attendee
 * list, post the form, and remove everything in CleanUp inside finally. Selections reads back the
 * chosen elements of one multi-choice field, so results can be compared as short strings. The
 * tests cover a full save with a status change, country-dependent city choices with a file upload
 * that survives a later save, rejected input that stores nothing, number and time handling, and
 * closing the form of an occurrence's registration.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace EventManager.Tests
{
    [Collection("host")]
    public class EditRegistrationTests
    {
        private readonly HostFixture host;

        public EditRegistrationTests(HostFixture host)
        {
            this.host = host;
        }

        /// <summary>
        /// A paid event (95, the conference's form, 1 to 4 tickets) with Erin, who has no account: one ticket, a payment
        /// pending offline, and answers to the company, workshops, country and city fields.
        /// </summary>
        private void AddPaidRegistration()
        {
            // The selection rows are (registration, field, element) triples. Selections reads them
            // back, so fields 8, 11 and 12 start as 81, 111 and 121. PaymentStatus starts at 4.
            // The save test expects it to become 1 after Completed is posted.
            host.Query("INSERT INTO Articles (ArticleID, PortalID, ModuleID, UserID, Title, PublishDate) VALUES (95, 0, 1, 1, 'Paid Seminar', '2026-12-01 09:00:00');" +
                "INSERT INTO ArticleEvents (ArticleID, StartDate, MaxNumberOfTickets, EventRegisterMinTickets, EventRegisterMaxTickets, PaymentEnabled, RegistrationCFtemplateID) VALUES (95, '2027-05-01 10:00:00', 20, 1, 4, 1, 1);" +
                "INSERT INTO EventUsers (EventUserID, PortalID, FirstName, LastName, Email) VALUES (95, 0, 'Erin', 'Guest', 'erin@example.com');" +
                "INSERT INTO EventUserItems (Id, ArticleID, EventUserID, ModuleID, ApproveStatus, NumberOfTickets, RegistrationDate) VALUES (95, 95, 95, 1, 1, 1, '2026-12-02 10:00:00');" +
                "INSERT INTO EventPayments (EventUserItemID, SubTotal, Discount, TaxValue, EstimatedTotal, PaymentStatus, PaymentXML) VALUES (95, 20, 0, 2, 22, 4, " +
                "'<payment><currency>USD</currency><status>Completed</status><tax_value>0.1</tax_value><payment_data><subtotal>20.00</subtotal><discount>0</discount><tax_value>2.00</tax_value><estimated_total>22.00</estimated_total></payment_data></payment>');" +
                "INSERT INTO NewsPortalSettings VALUES (0, 'PaymentEnabled', 'True');" +
                "INSERT INTO EventRegistrationCustomFieldValues (EventRegistrationID, FieldWebserviceID, Text) VALUES (95, 1, 'Old Co');" +
                "INSERT INTO EventRegistrationCustomFieldSelections VALUES (95, 8, 81), (95, 11, 111), (95, 12, 121);");
        }

        /// <summary>
        /// Rows are deleted children first, in the reverse order of AddPaidRegistration. The
        /// article's Portals folder is created only when a file is uploaded, so it is removed
        /// recursively and only if it exists.
        /// </summary>
        private void CleanUp()
        {
            host.Query("DELETE FROM EventRegistrationCustomFieldValues WHERE EventRegistrationID = 95; DELETE FROM EventRegistrationCustomFieldSelections WHERE EventRegistrationID = 95;" +
                "DELETE FROM NewsPortalSettings WHERE SettingName = 'PaymentEnabled'; DELETE FROM EventPayments WHERE EventUserItemID = 95; DELETE FROM EventUserItems WHERE Id = 95;" +
                "DELETE FROM EventUsers WHERE EventUserID = 95; DELETE FROM ArticleEvents WHERE ArticleID = 95; DELETE FROM Articles WHERE ArticleID = 95;");
            string files = Path.Combine(host.AppData, "../Portals/0/Articles/95");
            if (Directory.Exists(files))
            {
                Directory.Delete(files, true);
            }
        }

        /// <summary>Opens the edit form from the attendee list's Edit link of the given name.</summary>
        private static void OpenEditForm(Browser admin, string attendeeList, string name)
        {
            admin.Get(attendeeList);
            // The row text starts at the attendee's bold name, so the first editUser link matched
            // after it belongs to that attendee. A name that is not on the page makes IndexOf
            // return -1, and Substring then throws.
            string row = admin.Html.Substring(admin.Html.IndexOf("<b>" + name + "</b>", StringComparison.Ordinal));
            // The link is single-quoted and HTML-encoded, so it is decoded and parsed as an
            // absolute Uri. Only its path and query are passed to Get.
            admin.Get(new Uri(WebUtility.HtmlDecode(Regex.Match(row, "href='([^']*causalcommand=editUser[^']*)'").Groups[1].Value)).PathAndQuery);
        }

        private string Selections(int field)
        {
            // ORDER BY keeps the joined ids in a stable order, so two choices read as 81,82. A
            // field with no selection gives an empty string.
            return string.Join(",", host.Query("SELECT FieldElementWebserviceID FROM EventRegistrationCustomFieldSelections WHERE EventRegistrationID = 95 AND FieldWebserviceID = @F ORDER BY 1", "@F", field)
                .Rows.Cast<System.Data.DataRow>().Select(r => r[0].ToString()));
        }

        [Fact]
        public void SavesNameTicketsCustomFieldsAndPaymentAndMailsTheStatusChange()
        {
            AddPaidRegistration();
            try
            {
                Browser admin = new Browser(host, "admin");
                OpenEditForm(admin, "/Default.aspx?tabid=1&mid=1&causalcommand=registerEvent&newsid=95", "Erin Guest");
                // The form opens with the stored answers. Item 0 of the workshops checkbox list
                // posts 81.
                Assert.Equal("Erin", admin.Form["EventManager$tbxFirstName"]);
                Assert.Equal("Old Co", admin.Form["EventManager$1_1_cntrl"]);
                Assert.Equal("81", admin.Form["EventManager$1_8_cbl$0"]);

                // The time is taken before the save, so MailsSince returns only the mails this
                // save sends.
                DateTime start = DateTime.UtcNow;
                admin.Post("btnEditPaymentDetails");
                // Item 1 adds 82 beside the already ticked 81. The country and city are not posted
                // and keep 111/121. The totals are stored in PaymentXML as posted (30, 5, 2.5,
                // 27.5), not in the two-decimal form of the seeded XML.
                admin.Post("btnUpdateUserData", "tbxFirstName", "Erina", "tbxEmail", "erina@example.com", "tbxNumberOfTickets", "3", "1_1_cntrl", "Globex", "1_7_ddlControl", "73", "1_8_cbl$1", "82",
                    "ddlUserPaymentStatus", "Completed", "tbEditSubtotal", "30", "tbDiscount", "5", "tbTaxValue", "2.5", "tbEstimatedTotal", "27.5");
                Assert.Contains("The registration was updated.", admin.Html);

                Assert.Equal("Erina", host.Scalar("SELECT FirstName FROM EventUsers WHERE EventUserID = 95"));
                Assert.Equal(3, Convert.ToInt32(host.Scalar("SELECT NumberOfTickets FROM EventUserItems WHERE Id = 95")));
                Assert.Equal("Globex", host.Scalar("SELECT Text FROM EventRegistrationCustomFieldValues WHERE EventRegistrationID = 95 AND FieldWebserviceID = 1"));
                Assert.Equal("73", Selections(7));
                Assert.Equal("81,82", Selections(8));
                Assert.Equal("111/121", Selections(11) + "/" + Selections(12));
                Assert.Equal(1L, host.Scalar("SELECT PaymentStatus FROM EventPayments WHERE EventUserItemID = 95"));
                Assert.Contains("<subtotal>30</subtotal><discount>5</discount><tax_value>2.5</tax_value><estimated_total>27.5</estimated_total>",
                    (string)host.Scalar("SELECT PaymentXML FROM EventPayments WHERE EventUserItemID = 95"));
                // One mail confirms the three tickets to the new address under the new name. The
                // host's mail shows the total with two decimals, so 27.5 becomes 27.50.
                string[] mails = host.MailsSince(start);
                Assert.Contains("Dear Erina Guest,", mails.Single(m => m.Contains("To: erina@example.com") && m.Contains("(3 ticket(s)) is confirmed")));
                Assert.Contains("Payment: Completed, total 27.50", mails.Single(m => m.Contains("To: host@example.com")));

                // The list now shows the changed first name, so the form is opened by it.
                OpenEditForm(admin, "/Default.aspx?tabid=1&mid=1&causalcommand=registerEvent&newsid=95", "Erina Guest");
                Assert.Equal("Erina", admin.Form["EventManager$tbxFirstName"]);
                Assert.Equal("3", admin.Form["EventManager$tbxNumberOfTickets"]);
                Assert.Equal("Globex", admin.Form["EventManager$1_1_cntrl"]);
                Assert.Equal("73", admin.Form["EventManager$1_7_ddlControl"]);
                Assert.Equal("82", admin.Form["EventManager$1_8_cbl$1"]);
            }
            finally
            {
                CleanUp();
            }
        }

        [Fact]
        public void TheCountryNarrowsTheCitiesAndTheChoiceAndAnUploadedFileAreKeptOnTheNextSave()
        {
            AddPaidRegistration();
            try
            {
                Browser admin = new Browser(host, "admin");
                OpenEditForm(admin, "/Default.aspx?tabid=1&mid=1&causalcommand=registerEvent&newsid=95", "Erin Guest");
                Assert.Contains(">Berlin<", admin.Html);

                // The list's change script names the changed list in hfLastSelectedIndexChanged.
                admin.Post("1_11_ddlControl", "1_11_ddlControl", "112", "hfLastSelectedIndexChanged", "11");
                Assert.DoesNotContain(">Berlin<", admin.Html);
                Assert.Contains(">Lyon<", admin.Html);

                // The file is attached to the next post for the upload control of field 10.
                admin.File = Tuple.Create("1_10_btnUpload", "badge.txt", "Erin's badge");
                admin.Post("btnUpdateUserData", "1_12_ddlControl", "124");
                Assert.Equal("112/124", Selections(11) + "/" + Selections(12));
                // The field stores only the file name. The contents are written under the
                // article's CF folder.
                Assert.Equal("badge.txt", host.Scalar("SELECT Text FROM EventRegistrationCustomFieldValues WHERE EventRegistrationID = 95 AND FieldWebserviceID = 10"));
                string badge = Path.Combine(host.AppData, "../Portals/0/Articles/95/CF/badge.txt");
                Assert.Equal("Erin's badge", File.ReadAllText(badge));

                // This save posts neither the file nor the choices again. The earlier upload and
                // selections must stay unchanged rather than be cleared.
                admin.Post("btnUpdateUserData", "tbxNumberOfTickets", "2");
                Assert.Equal(2, Convert.ToInt32(host.Scalar("SELECT NumberOfTickets FROM EventUserItems WHERE Id = 95")));
                Assert.Equal("112/124", Selections(11) + "/" + Selections(12));
                Assert.Equal("badge.txt", host.Scalar("SELECT Text FROM EventRegistrationCustomFieldValues WHERE EventRegistrationID = 95 AND FieldWebserviceID = 10"));
                Assert.True(File.Exists(badge));
            }
            finally
            {
                CleanUp();
            }
        }

        [Fact]
        public void WrongContactDataTicketsOrAnswersGiveTheirMessageAndSaveNothing()
        {
            AddPaidRegistration();
            try
            {
                Browser admin = new Browser(host, "admin");
                OpenEditForm(admin, "/Default.aspx?tabid=1&mid=1&causalcommand=registerEvent&newsid=95", "Erin Guest");
                // Each case gives the expected message, the field to break and the bad value.
                string[][] cases =
                {
                    new[] { "Enter the first name.", "tbxFirstName", " " },
                    new[] { "Enter a valid e-mail address.", "tbxEmail", "erin.example.com" },
                    new[] { "The number of tickets must be between 1 and 4.", "tbxNumberOfTickets", "5" },
                    new[] { "The number of tickets must be between 1 and 4.", "tbxNumberOfTickets", "many" },
                    new[] { "Enter your company.", "1_1_cntrl", "" },
                    new[] { "Enter your age as a whole number.", "1_3_cntrl", "old" },
                };
                foreach (string[] wrong in cases)
                {
                    // The baseline is valid: two tickets is within 1 to 4, and the age is left
                    // empty. The bad pair comes last, and the test relies on it taking that field,
                    // so each post fails on one rule only.
                    admin.Post("btnUpdateUserData", "tbxFirstName", "Changed", "tbxEmail", "erin@example.com", "tbxNumberOfTickets", "2", "1_1_cntrl", "Changed", "1_3_cntrl", "", wrong[1], wrong[2]);
                    Assert.Contains(wrong[0], admin.Html);
                    Assert.DoesNotContain("The registration was updated.", admin.Html);
                }
                // Each post also carried Changed values, yet the stored name, ticket count and
                // company are still the seeded ones.
                Assert.Equal("Erin", host.Scalar("SELECT FirstName FROM EventUsers WHERE EventUserID = 95"));
                Assert.Equal(1, Convert.ToInt32(host.Scalar("SELECT NumberOfTickets FROM EventUserItems WHERE Id = 95")));
                Assert.Equal("Old Co", host.Scalar("SELECT Text FROM EventRegistrationCustomFieldValues WHERE EventRegistrationID = 95 AND FieldWebserviceID = 1"));
            }
            finally
            {
                CleanUp();
            }
        }

        [Fact]
        public void ShowsAMoneyAnswerAsANumberAndAnOutOfRangeTimeKeepsTheLaterAnswers()
        {
            AddPaidRegistration();
            // Field 13 is a money field of type 5 holding 1234.5. Field 5's option XML makes it a
            // date field with a time picker.
            host.Query("INSERT INTO CustomFields (FieldWebserviceID, TemplateID, Position, FieldTypeWebserviceID, Title) VALUES (13, 1, 13, 5, 'Fee');" +
                "INSERT INTO EventRegistrationCustomFieldValues (EventRegistrationID, FieldWebserviceID, DecimalValue) VALUES (95, 13, 1234.5);" +
                "UPDATE CustomFields SET FElement = '<o><dateTime>true</dateTime></o>', RegEx = '<o><IsTimePickerEnabled>true</IsTimePickerEnabled></o>' WHERE FieldWebserviceID = 5");
            try
            {
                Browser admin = new Browser(host, "admin");
                OpenEditForm(admin, "/Default.aspx?tabid=1&mid=1&causalcommand=registerEvent&newsid=95", "Erin Guest");
                // The stored 1234.5 is shown with a group separator and two decimals.
                Assert.Equal("1,234.50", admin.Form["EventManager$1_13_cntrl"]);

                // The hour 25 is out of range. The bit field posted after the time is still saved,
                // and the money answer keeps its value.
                admin.Post("btnUpdateUserData", "1_5_dtDate", "12/24/2026", "1_5_dtDateTime", "25:00", "1_6_cbBit", "on");
                Assert.Equal(1, Convert.ToInt32(host.Scalar("SELECT BitValue FROM EventRegistrationCustomFieldValues WHERE EventRegistrationID = 95 AND FieldWebserviceID = 6")));
                Assert.Equal(1234.5m, Convert.ToDecimal(host.Scalar("SELECT DecimalValue FROM EventRegistrationCustomFieldValues WHERE EventRegistrationID = 95 AND FieldWebserviceID = 13")));
            }
            finally
            {
                // Field 5's options are reset to NULL so other tests see it as seeded.
                host.Query("DELETE FROM CustomFields WHERE FieldWebserviceID = 13; UPDATE CustomFields SET FElement = NULL, RegEx = NULL WHERE FieldWebserviceID = 5");
                CleanUp();
            }
        }

        [Fact]
        public void AnOccurrencesRegistrationOpensAndClosingReturnsToThatOccurrence()
        {
            Browser admin = new Browser(host, "admin");
            // The link carries the occurrence's detailid, and the form loads the registration
            // seeded for that occurrence.
            OpenEditForm(admin, "/Default.aspx?tabid=1&mid=1&causalcommand=registerEvent&newsid=2&detailid=1", "Alice Adams");
            Assert.Equal("Alice", admin.Form["EventManager$tbxFirstName"]);
            admin.Post("btnCloseUserData");
            // Closing returns to the attendee list of the same occurrence, with its detailid kept
            // in the address.
            Assert.Contains("&causalcommand=registerEvent&newsid=2&detailid=1", admin.Location);
            Assert.Contains("Alice Adams", admin.Html);
            Assert.Contains("<b>Tickets:</b>", admin.Html);
        }
    }
}
