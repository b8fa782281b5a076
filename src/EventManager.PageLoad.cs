/*
 * Handles the first stage of each request for the event manager admin page. It checks access,
 * reads the ctl, mctl, articleID and mctlid query values into the shared eventUserId, articleId
 * and recurringId fields, and on the first load fills either the attendee status row or the
 * payment, store and tax settings form from the portal settings. It then records the current event
 * identity and, for superusers and administrators, builds the admin navigation HTML. Finally it
 * sets the article filter panel state and, on the first load, restores saved filters from a cookie
 * or configures a default article query. Errors are logged, not rethrown.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using EvriRen.Modules.LanraVexNews.LinkManager;
using EvriRen.Modules.LanraVexNews.Library;
using DotNetNuke.Common.Lists;
using EvriRen.Modules.LanraVexnews.Library;
using EvriRen.Modules.LanraVexNews.Events;


namespace EvriRen.Modules.LanraVexNews
{
    public partial class EventManager : AdminModuleBase
    {
        #region "Event Handlers"

        protected void Page_Load(object sender, System.EventArgs e)
        {
            try
            {
                // The main panel starts hidden and is shown only further down, so an early return
                // or an exception before that point leaves it hidden.
                pnlMainWrapper.Visible = false;
                // Becomes true only when RestoreFiltersFromCookie reports success; it then decides
                // whether the default article query is skipped.
                var _filtersRestored = false;

                if (CanAccess)
                {
                    // The culture is resolved from the portal payment currency only while
                    // FormatCulture is still null, so an existing value is kept.
                    if (FormatCulture == null)
                    {
                        FormatCulture = StringHelpers.GetCultureInfo(NewsPortalSettings().PaymentCurrency);
                    }

                    // The event and article fields are read only when a ctl key is present;
                    // without it the current event identity is not set here.
                    if (QueryParams.ContainsKey("ctl"))
                    {
                        if (QueryParams.ContainsKey("mctl"))
                        {
                            // int.TryParse writes 0 on failure, so a missing or non-numeric mctl
                            // leaves eventUserId at 0, which later checks treat as absent.
                            int.TryParse(QueryParams["mctl"], out eventUserId);
                        }

                        if (QueryParams.ContainsKey("articleID"))
                        {
                            int.TryParse(QueryParams["articleID"], out articleId);
                        }

                        if (!IsPostBack)
                        {
                            switch (QueryParams["ctl"])
                            {
                                // Attendee list view: the status row is filled only on a first
                                // load and only when both ids parsed to non-zero values.
                                case GeneralConstants.CONTROL_KEY_VIEW_ATTENDEE_LIST:
                                    // Both an event user id and an article id are needed before
                                    // registration data is read.
                                    if (eventUserId != 0 && articleId != 0)
                                    {
                                        // If either lookup is null the whole Page_Load returns
                                        // here, so the main panel stays hidden and navigation and
                                        // filters are not set up.
                                        if (currentEventUser == null || registrationInfo == null)
                                        {
                                            return;
                                        }
                                        // The going/not-going status row is shown only for events
                                        // of type 1; every other type hides it.
                                        if (registrationInfo.ArticleEvent.EventType == 1)
                                        {
                                            rowuserStatus.Visible = true;
                                            // The stored status is selected only if the dropdown
                                            // has a matching item, since setting SelectedValue to
                                            // a value not in the list would throw.
                                            if (ddlIsUserGoing.Items.FindByValue(registrationInfo.EventUserItem.UserStatus.ToString()) != null)
                                            {
                                                ddlIsUserGoing.SelectedValue = registrationInfo.EventUserItem.UserStatus.ToString();
                                            }
                                        }
                                        else
                                        {
                                            rowuserStatus.Visible = false;
                                        }
                                    }
                                    break;
                                // Event settings view: hides the list of registration-enabled
                                // events and fills the payment form from the saved portal
                                // settings.
                                case GeneralConstants.CONTROL_KEY_MODIFY_EVENT_SETTINGS:
                                    pnlListOfEventsWithEnabledRegistration.Visible = false;
                                    pnlPaymentSettings.Visible = true;
                                    cbEnableEventPayment.Checked = NewsPortalSettings().PaymentEnabled;
                                    // The handler is called directly after the checkbox is set, so
                                    // whatever it derives from the checkbox state is also applied
                                    // on the first render.
                                    cbEnableEventPayment_CheckedChanged(null, null);

                                    // The country list is rebuilt each time, with an empty-valued
                                    // prompt first so that an unset StoreCountry leaves the prompt
                                    // selected.
                                    ddlStoreCountry.Items.Clear();
                                    ddlStoreCountry.Items.Add(new ListItem("-- select a country --", ""));

                                    DotNetNuke.Common.Lists.ListController lstController = new ListController();
                                    // Countries come from the DotNetNuke list named Country; each
                                    // entry's Text is shown and its Value is used as the item
                                    // value.
                                    IEnumerable<ListEntryInfo> _countries = lstController.GetListEntryInfoItems("Country");

                                    foreach (ListEntryInfo _c in _countries)
                                    {
                                        ddlStoreCountry.Items.Add(new ListItem(_c.Text, _c.Value));
                                    }

                                    if (ddlStoreCountry.Items.FindByValue(NewsPortalSettings().StoreCountry) != null)
                                    {
                                        ddlStoreCountry.SelectedValue = NewsPortalSettings().StoreCountry;
                                    }

                                    ddlStoreRegion.Items.Clear();
                                    ddlStoreRegion.Items.Add(new ListItem("-- select a store country to see regions --", ""));
                                    // Regions are loaded only when a country ends up selected;
                                    // otherwise the region list holds only its prompt.
                                    if (!string.IsNullOrEmpty(ddlStoreCountry.SelectedValue))
                                    {
                                        // Regions are filtered by the selected country through the
                                        // parent key "Country.<code>" of the DotNetNuke list controller.
                                        IEnumerable<ListEntryInfo> _regions = lstController.GetListEntryInfoItems("Region", "Country." + ddlStoreCountry.SelectedValue);
                                        // An N/A item with an empty value is offered only when the
                                        // country has regions. For a country with none, the list
                                        // keeps just the prompt.
                                        if (_regions.Count() > 0)
                                        {
                                            ddlStoreRegion.Items.Add(new ListItem("N/A", ""));
                                        }

                                        foreach (ListEntryInfo _r in _regions)
                                        {
                                            ddlStoreRegion.Items.Add(new ListItem(_r.Text, _r.Value));
                                        }

                                        if (ddlStoreRegion.Items.FindByValue(NewsPortalSettings().StoreRegion) != null)
                                        {
                                            ddlStoreRegion.SelectedValue = NewsPortalSettings().StoreRegion;
                                        }
                                    }

                                    // The payment type, tax and currency fields are filled only
                                    // when payment is enabled in the settings.
                                    if (NewsPortalSettings().PaymentEnabled == true)
                                    {
                                        // Offline maps to item "0" and PayPal to "1". Only PayPal
                                        // fills the key and sandbox fields; any other type leaves
                                        // the selection unchanged.
                                        switch (NewsPortalSettings().PaymentType)
                                        {

                                            case EvriRen.Modules.LanraVexNews.DataAccess.LanraVexNewsSettings.PaymentType.Offline:
                                                rblTypeOfPayment.SelectedValue = "0";
                                                break;
                                            case EvriRen.Modules.LanraVexNews.DataAccess.LanraVexNewsSettings.PaymentType.PayPal:
                                                rblTypeOfPayment.SelectedValue = "1";
                                                tbxPayPalApyKey.Text = NewsPortalSettings().PayPalKey;
                                                cbPayPalSandBoxMode.Checked = NewsPortalSettings().PayPalSandBoxMode;
                                                break;
                                        }

                                        // The payment type handler runs after the selection is
                                        // set, so it sees the saved type.
                                        rblTypeOfPayment_SelectedIndexChanged(null, null);

                                        // Tax types map to radio items "0" None, "1" Flat, "2"
                                        // State and "3" VATEU, and each case calls the tax handler
                                        // right after selecting its item.
                                        switch (NewsPortalSettings().PaymentTaxType)
                                        {
                                            case EvriRen.Modules.LanraVexNews.DataAccess.LanraVexNewsSettings.PaymentTaxType.None:
                                                rblSalesTaxVatSettings.SelectedValue = "0";
                                                rblSalesTaxVatSettings_SelectedIndexChanged(null, null);
                                                break;
                                            case EvriRen.Modules.LanraVexNews.DataAccess.LanraVexNewsSettings.PaymentTaxType.Flat:
                                                rblSalesTaxVatSettings.SelectedValue = "1";
                                                rblSalesTaxVatSettings_SelectedIndexChanged(null, null);
                                                // The tax value is stored as a fraction and shown as
                                                // a percentage, so a stored 0.075 is shown as 7.5.
                                                tbxTaxRate.Text = (NewsPortalSettings().TaxValue * 100).ToString();
                                                break;
                                            case EvriRen.Modules.LanraVexNews.DataAccess.LanraVexNewsSettings.PaymentTaxType.State:
                                                rblSalesTaxVatSettings.SelectedValue = "2";
                                                rblSalesTaxVatSettings_SelectedIndexChanged(null, null);

                                                if (ddlHomeCountry.Items.FindByValue(NewsPortalSettings().HomeCountry) != null)
                                                {
                                                    ddlHomeCountry.SelectedValue = NewsPortalSettings().HomeCountry;
                                                }
                                                // The home country handler runs between picking the
                                                // country and picking the state, so the HomeState
                                                // lookup searches the state list as it stands after
                                                // that handler.
                                                ddlHomeCountry_SelectedIndexChanged(null, null);

                                                if (ddlHomeState.Items.FindByValue(NewsPortalSettings().HomeState) != null)
                                                {
                                                    ddlHomeState.SelectedValue = NewsPortalSettings().HomeState;
                                                }
                                                // The State case shows the tax rate the same way as
                                                // Flat: 0.2 becomes 20.
                                                tbxTaxRate.Text = (NewsPortalSettings().TaxValue * 100).ToString();
                                                break;
                                            case EvriRen.Modules.LanraVexNews.DataAccess.LanraVexNewsSettings.PaymentTaxType.VATEU:
                                                rblSalesTaxVatSettings.SelectedValue = "3";
                                                rblSalesTaxVatSettings_SelectedIndexChanged(null, null);

                                                break;
                                        }

                                        // Store region and country are selected again after the
                                        // tax handlers have run, each only if the saved value is
                                        // in its list.
                                        if (ddlStoreRegion.Items.FindByValue(NewsPortalSettings().StoreRegion) != null)
                                        {
                                            ddlStoreRegion.SelectedValue = NewsPortalSettings().StoreRegion;
                                        }

                                        if (ddlStoreCountry.Items.FindByValue(NewsPortalSettings().StoreCountry) != null)
                                        {
                                            ddlStoreCountry.SelectedValue = NewsPortalSettings().StoreCountry;
                                        }

                                        // The default currency is selected only when the saved
                                        // PaymentCurrency is one of the dropdown's values.
                                        if (ddlDefaultCurrency.Items.FindByValue(NewsPortalSettings().PaymentCurrency) != null)
                                        {
                                            ddlDefaultCurrency.SelectedValue = NewsPortalSettings().PaymentCurrency;
                                        }
                                    }
                                    break;
                            }



                        }

                        // With a non-zero article id an item key and an event identity are built;
                        // otherwise an empty EventIdentifier is recorded.
                        if (articleId != 0)
                        {
                            Int32 _multipleID;
                            // mctlid is used only when it parses as an integer; otherwise
                            // recurringId keeps the value it already had.
                            if (QueryParams.ContainsKey("mctlid") && Int32.TryParse(QueryParams["mctlid"], out _multipleID))
                            {
                                recurringId = _multipleID;
                            }
                            // The key is a pipe, then the article id, then a dash and the
                            // recurring id when that is present and positive: article 42 with
                            // recurring 3 gives "|42-3", and with no recurring id it gives "|42".
                            ItemKey = "|" + Convert.ToString(articleId) + (recurringId != null && recurringId > 0 ? "-" + Convert.ToString(recurringId) : string.Empty);

                            SetCurrentEventId(new EventIdentifier { ArticleID = articleId, RecurringID = recurringId });
                        }
                        else
                            SetCurrentEventId(new EventIdentifier());
                    }


                    // The navigation list is built only for superusers and portal administrators;
                    // other users with access get no admin navigation text.
                    if (UserInfo.IsSuperUser || UserInfo.IsInRole(PortalSettings.AdministratorRoleName))
                    {
                        var _navigationSB = new StringBuilder();
                        // This word is inserted into an anchor tag for the item that matches the
                        // current view, so that item is marked as the active one.
                        var _forceMinimized = "minimized";

                        // Each later QueryParams["ctl"] read comes after a _hasCTLKey check in the
                        // same condition, so the key is only read when present.
                        var _hasCTLKey = QueryParams.ContainsKey("ctl");

                        _navigationSB.AppendLine("<ul>");

                        // The first item is marked when there is no ctl key or ctl is
                        // "EditArticle"; for example, a plain page load marks it.
                        _navigationSB.AppendLine("<li><a " + (_hasCTLKey == false || QueryParams["ctl"] == "EditArticle" ? _forceMinimized : "") + " " + UrlResolve.GetUrl(TabId, ModuleId, "Home", NewsPortalSettings().UseAdminNoSkinUrl, new List<string> { ArticleFilter } )
                                                              + ">" + LocalizeString("adminNavOptions") + "</a></li>");



                        // The article management item is marked only with no article id and ctl
                        // equal to the edit article key.
                        _navigationSB.AppendLine("<li><a " + (articleId == 0 && _hasCTLKey == true && QueryParams["ctl"] == GeneralConstants.CONTROL_KEY_EDIT_ARTICLE ? _forceMinimized : "") + " " + UrlResolve.GetUrl(TabId, ModuleId, "Home", NewsPortalSettings().UseAdminNoSkinUrl, new List<string>() { ArticleFilter, HtmlControlConstants.CONTROL_KEY_MODULE_CONFIG } )
                                                      + ">" + LocalizeString("adminNavManageArticles") + "</a></li>");


                        // The event settings item is marked for the event settings, attendee list
                        // and event edit views, and only when no article id is set.
                        _navigationSB.AppendLine("<li><a " + (articleId == 0 && _hasCTLKey == true && (QueryParams["ctl"] == GeneralConstants.CONTROL_KEY_MODIFY_EVENT_SETTINGS || QueryParams["ctl"] == GeneralConstants.CONTROL_KEY_VIEW_ATTENDEE_LIST || QueryParams["ctl"] == GeneralConstants.CONTROL_KEY_EDIT_EVENT_SETT) ? _forceMinimized : "") + " href=\"" + UrlResolve.GetUrl(TabId, ModuleId, "Home", NewsPortalSettings().UseAdminNoSkinUrl, new List<string>() { ArticleFilter, GeneralConstants.CONTROL_KEY_MODIFY_EVENT_SETTINGS })
                                                      + "\">" + LocalizeString("adminNavEventSettings") + "</a></li>");


                        // The style item covers three ctl values: the module style, the style list
                        // and the style editor.
                        _navigationSB.AppendLine("<li><a " + (articleId == 0 && _hasCTLKey == true && (QueryParams["ctl"] == GeneralConstants.CONTROL_KEY_MODULE_STYLE || QueryParams["ctl"] == GeneralConstants.CONTROL_KEY_MODULE_STYLE_LIST || QueryParams["ctl"] == GeneralConstants.CONTROL_KEY_EDIT_MODULE_STYLE) ? _forceMinimized : "") + " " + UrlResolve.GetUrl(TabId, ModuleId, "Home", NewsPortalSettings().UseAdminNoSkinUrl, new List<string> { ArticleFilter, GeneralConstants.CONTROL_KEY_MODULE_STYLE } )
                                                      + ">" + LocalizeString("adminNavStyleSettings") + "</a></li>");


                        // The layout item is marked only for the module layout view with no
                        // article id.
                        _navigationSB.AppendLine("<li><a " + (articleId == 0 && _hasCTLKey == true && QueryParams["ctl"] == GeneralConstants.CONTROL_KEY_MODULE_LAYOUT ? _forceMinimized : "") + " " + UrlResolve.GetUrl(TabId, ModuleId, "Home", NewsPortalSettings().UseAdminNoSkinUrl, new List<string> { ArticleFilter, GeneralConstants.CONTROL_KEY_MODULE_LAYOUT } )
                                                      + ">" + LocalizeString("adminNavLayout") + "</a></li>");


                        _navigationSB.AppendLine("</ul>");

                        // The finished HTML list is written as literal text into the navigation
                        // control.
                        liAdminNavigation.Text = _navigationSB.ToString();
                    }

                    // Reached only after access passed and no early return happened, so this is
                    // the point where the page content becomes visible.
                    pnlMainWrapper.Visible = true;

                    // The full-width wrapper class is added only on the first load and only when
                    // the settings do not use the no-skin admin URL.
                    if (!IsPostBack && NewsPortalSettings().UseAdminNoSkinUrl == false)
                    {
                        ControlMethods.AddCssClass(pnlMainWrapper, "cssFullMainWrapper");
                    }

                    // The hidden field carries the filter panel state across postbacks:
                    // "minimized" gives the minimized classes and any other value, including
                    // empty, gives the maximized ones.
                    if (hfFilterSettingsState.Value == "minimized")
                    {
                        pnlArticleFilterSettings.CssClass = "cssMinimized";
                        hlArticleFilterToggle.CssClass = "cssMinimize";
                    }
                    else
                    {
                        pnlArticleFilterSettings.CssClass = "cssMaximized";
                        hlArticleFilterToggle.CssClass = "cssMaximize";
                    }

                    // Localized text is loaded on every request, postbacks included.
                    LoadLocalizedText();

                    // The remaining set-up runs only on the first load; on a postback the posted
                    // control state is kept.
                    if (!IsPostBack)
                    {
                        BuildExportUsersUrl();
                        // The start date filter defaults to one year before now, converted from
                        // UTC to the portal time zone and shown as a short date.
                        tbxFilterStartDate.Text = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow.AddYears(-1), PortalSettings.TimeZone).Date.ToShortDateString();

                        // With a cleanText key, filters are restored from the cookie only when its
                        // value is "returnFiltered"; any other value skips the restore.
                        if (QueryParams.ContainsKey("cleanText"))
                        {
                            if (QueryParams["cleanText"] == "returnFiltered")
                            {
                                _filtersRestored = RestoreFiltersFromCookie(true);
                            }
                        }
                        else if (!QueryParams.ContainsKey("ctl") || QueryParams["ctl"] == "EditArticle")
                        {
                            _filtersRestored = RestoreFiltersFromCookie(true);
                        }

                        // The default query runs when no filters were restored, or when they were
                        // restored but none of them is active.
                        if (!(_filtersRestored && HasActiveFilters))
                        {
                            if (UserInfo.IsSuperUser || UserInfo.IsInRole(PortalSettings.AdministratorRoleName))
                            {
                                // Administrators get an unscoped query; the empty-string author
                                // argument here is the only one that differs from the own-articles
                                // case.
                                ConfigureArticleQuery(string.Empty, string.Empty, string.Empty, GeneralConstants.PUBLISH_STATUS_NONE, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty,
                                    string.Empty, string.Empty, 0, 10, true, (DateTime)SqlDateTime.MinValue);
                            }
                            else
                            {
                                // A non-administrator limited to their own articles has the author
                                // filter fixed to themselves.
                                if (ModuleSettings().UserCanEditOnlyTheirArticles)
                                {
                                    cbFilterByGroupOrAuthor.Checked = true;

                                    // The author list is rebuilt before it is trimmed below.
                                    UpdateGroupOrAuthorFilter();

                                    try
                                    {

                                        var _count = ddlFilterByGroupOrAuthor.Items.Count;

                                        if (ddlFilterByGroupOrAuthor.Items.Count > 0)
                                        {
                                            // When the user's own entry, made from
                                            // USER_ID_FOR_AUTHOR and UserId, is in the list it is
                                            // selected, and every other entry is removed.
                                            if (ddlFilterByGroupOrAuthor.Items.FindByValue(GeneralConstants.USER_ID_FOR_AUTHOR + UserId.ToString()) != null)
                                            {
                                                ddlFilterByGroupOrAuthor.SelectedValue = GeneralConstants.USER_ID_FOR_AUTHOR + UserId.ToString();

                                                // After each removal the index and count are
                                                // lowered, so the item shifted into the same slot is
                                                // checked next and the loop stops at the new end.
                                                for (int i = 0; i < _count; i++)
                                                {
                                                    if (ddlFilterByGroupOrAuthor.Items[i].Value != GeneralConstants.USER_ID_FOR_AUTHOR + UserId.ToString())
                                                    {
                                                        ddlFilterByGroupOrAuthor.Items.RemoveAt(i);
                                                        i--;
                                                        _count--;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // If the user's own entry is not in the list, every
                                                // entry is removed.
                                                ddlFilterByGroupOrAuthor.Items.Clear();
                                            }
                                        }
                                    }
                                    catch
                                    {
                                    }

                                    // The controls are then disabled so the fixed scope cannot be
                                    // changed; the restriction comes from the UserId passed to the
                                    // query below.
                                    cbFilterByGroupOrAuthor.Enabled = false;
                                    cbFilterByGroupOrAuthor.Checked = false;
                                    ddlFilterByGroupOrAuthor.Enabled = false;

                                    // The query is scoped by passing UserId as the second
                                    // argument; all other arguments match the other two default
                                    // queries.
                                    ConfigureArticleQuery(string.Empty, UserId.ToString(), string.Empty, GeneralConstants.PUBLISH_STATUS_NONE, string.Empty, string.Empty, string.Empty,
                                        string.Empty, string.Empty, string.Empty, string.Empty, 0, 10, true, (DateTime)SqlDateTime.MinValue);

                                }
                                else
                                {
                                    ConfigureArticleQuery(string.Empty, string.Empty, string.Empty, GeneralConstants.PUBLISH_STATUS_NONE, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty,
                                        string.Empty, string.Empty, 0, 10, true, (DateTime)SqlDateTime.MinValue);
                                }
                            }

                        }

                        // The article grid is shown on the first load whichever query path ran.
                        gvArticleList.Visible = true;
                    }
                }
                else
                {
                    // Users without access get only the localized notPermitted message in an h5
                    // heading.
                    pnlMainWrapper.Visible = false;
                    generatedHtm.Visible = true;
                    generatedHtm.Text = "<h5>" + DotNetNuke.Services.Localization.Localization.GetString("notPermitted", LocalResourceFile) + "</h5>";
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged with the user and portal settings and not rethrown, so
                // the page renders with whatever state it had reached.
                DataAccess.LogException(ex, App_LocalResources.LogEntryTitles.EventManager_Page_Load, UserId, PortalSettings);
            }
         }


        #endregion
    }
}
