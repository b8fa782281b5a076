/*
 * Checks the portal's payment settings page, reached through the list's Event settings link. The
 * page refuses to save without an API key or with a tax rate that is not a number. It stores the
 * values as portal settings, shows them again on a fresh load, and adds and deletes tax table
 * rows. Setting and Taxes read the stored state straight from the database. The finally block
 * restores the settings snapshot and empties the tax table.
 */
using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace EventManager.Tests
{
    [Collection("host")]
    public class PaymentSettingsTests
    {
        private readonly HostFixture host;

        public PaymentSettingsTests(HostFixture host)
        {
            this.host = host;
        }

        private static string Message(Browser browser)
        {
            // The decoded text of the save message label, or an empty string when the page has
            // none.
            return WebUtility.HtmlDecode(Regex.Match(browser.Html, "id=\"EventManager_lblSavePaymentSettingsInfo\"[^>]*>([^<]*)").Groups[1].Value);
        }

        private string Setting(string name)
        {
            // Null when the portal has no such setting, because Scalar returns null for no rows.
            return (string)host.Scalar("SELECT SettingValue FROM NewsPortalSettings WHERE PortalID = 0 AND SettingName = @Name", "@Name", name);
        }

        private string[] Taxes()
        {
            // Each tax row as "Country/Region=Rate", sorted by country; a row with an empty region
            // reads like "DE/=0.19", while a NULL region would make the whole value NULL.
            return host.Query("SELECT Country || '/' || Region || '=' || TaxRate FROM PortalEventTaxes WHERE PortalID = 0 ORDER BY Country").Rows.Cast<System.Data.DataRow>().Select(r => (string)r[0]).ToArray();
        }

        [Fact]
        public void SavesPayPalCurrencyStoreAndFlatTaxAndKeepsATaxTable()
        {
            SettingsSnapshot settings = new SettingsSnapshot(host);
            try
            {
                Browser admin = new Browser(host, "admin");
                admin.Get("/");
                // The link holds an absolute, encoded URL, while Get takes a path and query.
                string page = new Uri(WebUtility.HtmlDecode(Regex.Match(admin.Html, "<a\\s+href=\"([^\"]+)\">Event settings</a>").Groups[1].Value)).PathAndQuery;
                admin.Get(page);
                Assert.Contains("Save payment settings", admin.Html);
                Assert.DoesNotContain("gvArticleList", admin.Html);

                // Each of these four changes posts back on its own, as in a browser, so the save
                // below is sent from the page they produce.
                admin.Post("cbEnableEventPayment", "cbEnableEventPayment", "on");
                admin.Post("rblTypeOfPayment", "rblTypeOfPayment", "1");
                admin.Post("ddlStoreCountry", "ddlStoreCountry", "US");
                admin.Post("rblSalesTaxVatSettings", "rblSalesTaxVatSettings", "1");
                // Takes the value of the last option in the currency list.
                string currency = Regex.Matches(Regex.Match(admin.Html, "ddlDefaultCurrency\"[^>]*>(.*?)</select>", RegexOptions.Singleline).Value, "value=\"([^\"]+)\"").Cast<Match>().Select(m => m.Groups[1].Value).Last();

                // Two invalid saves: an empty key and the rate "seven" each give their own
                // message, and nothing is stored.
                admin.Post("btnSavePaymentSettings", "tbxPayPalApyKey", "", "ddlDefaultCurrency", currency, "ddlStoreRegion", "NY", "tbxTaxRate", "7.5");
                Assert.Equal("Enter the PayPal API key.", Message(admin));
                admin.Post("btnSavePaymentSettings", "tbxPayPalApyKey", "PP-KEY-1", "ddlDefaultCurrency", currency, "ddlStoreRegion", "NY", "tbxTaxRate", "seven");
                Assert.Equal("The tax rate must be a number.", Message(admin));
                Assert.Null(Setting("PaymentEnabled"));

                admin.Post("btnSavePaymentSettings", "tbxPayPalApyKey", "PP-KEY-1", "cbPayPalSandBoxMode", "on", "ddlDefaultCurrency", currency, "ddlStoreRegion", "NY", "tbxTaxRate", "7.5");
                Assert.Equal("The payment settings were saved.", Message(admin));
                // The rate entered as 7.5 is stored as a fraction, 7.5 / 100 = 0.075, and the
                // checked boxes are stored as "True".
                Assert.Equal(new[] { "True", "1", "PP-KEY-1", "True", currency, "US", "NY", "1", "0.075" },
                    new[] { "PaymentEnabled", "PaymentType", "PayPalKey", "PayPalSandBoxMode", "PaymentCurrency", "StoreCountry", "StoreRegion", "PaymentTaxType", "TaxValue" }.Select(Setting));

                // A fresh browser reloads the page from the stored settings; checked boxes read as
                // "on", and the rate is normalised with "0.##" so a value shown as 7.50 still
                // compares as 7.5.
                admin = new Browser(host, "admin");
                admin.Get(page);
                Assert.Equal(new[] { "on", "1", "PP-KEY-1", "on", currency, "US", "NY", "1", "7.5" },
                    new[] { "cbEnableEventPayment", "rblTypeOfPayment", "tbxPayPalApyKey", "cbPayPalSandBoxMode", "ddlDefaultCurrency", "ddlStoreCountry", "ddlStoreRegion", "rblSalesTaxVatSettings", "tbxTaxRate" }
                    .Select(f => f == "tbxTaxRate" ? decimal.Parse(admin.Form[admin.FieldName(f)], System.Globalization.CultureInfo.InvariantCulture).ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) : admin.Form[admin.FieldName(f)]));

                // Tax type 3 brings up the tax table; rates are stored as fractions, 8.25 as
                // 0.0825 and 19 as 0.19, and a country posted with an empty state is stored with
                // an empty region.
                admin.Post("rblSalesTaxVatSettings", "rblSalesTaxVatSettings", "3");
                admin.Post("ddlHomeCountry", "ddlHomeCountry", "US");
                admin.Post("btnAddTaxRate", "ddlHomeState", "CA", "tbxTaxRate", "8.25");
                admin.Post("btnAddTaxRate", "ddlHomeCountry", "DE", "ddlHomeState", "", "tbxTaxRate", "19");
                Assert.Equal(new[] { "DE/=0.19", "US/CA=0.0825" }, Taxes());
                Assert.Contains("CA", admin.Html);

                // Takes the delete link of the first grid row after the CA cell; its name contains
                // "$", so Post sends it as the event target.
                string rowOfCalifornia = Regex.Match(admin.Html.Substring(admin.Html.IndexOf(">CA<", StringComparison.Ordinal)), "EventManager\\$gvEventsTaxes\\$ctl\\d+\\$lbDeleteEventTax").Value;
                admin.Post(rowOfCalifornia);
                Assert.Equal(new[] { "DE/=0.19" }, Taxes());
                Assert.DoesNotContain(">CA<", admin.Html);
            }
            finally
            {
                settings.Restore();
                host.Query("DELETE FROM PortalEventTaxes");
            }
        }
    }
}
