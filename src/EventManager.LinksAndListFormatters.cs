/*
 * Builds admin URLs for the event registration pages and turns list values into the short HTML
 * label strings shown beside each event. Every link goes through UrlResolve.GetUrl with this
 * control's TabId and ModuleId, the EditNews key, the portal's no-skin setting, ArticleFilter
 * first, and then KeyManager segments. The public CreateLinkFor* methods take the article and
 * recurrence from the values passed in. The private Build* methods read the class fields articleId
 * and recurringId instead. The Get* formatters take object values, test them through ToString(),
 * and combine them with label fields on the class and with FormatCulture for currency.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Data.SqlClient;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using EvriRen.Modules.LanraVexNews.LinkManager;
using EvriRen.Modules.LanraVexNews.Core;
using System.Collections.Generic;
using EvriRen.Modules.LanraVexnews.Library;
using EvriRen.Modules.LanraVexNews.Events;

namespace EvriRen.Modules.LanraVexNews
{
    public partial class EventManager : AdminModuleBase
    {
        /// <summary>
        /// Builds the link for editing one registered user. The article, event user and event user
        /// item ids go through Convert.ToInt32, so they must be numeric. The recurrence id is
        /// parsed loosely: "7" adds RecurringUrlKey + "7", while null, "" or "abc" leaves an empty
        /// entry in the segment list.
        /// </summary>
        protected string CreateLinkForEditUser(object articleId, object recurringId, object eventUserId, object eventUserItemId)
        {
            int recurring = 0;
            if (recurringId != null)
            {
                // On failure TryParse sets recurring to 0, which the next check treats as "no
                // recurrence".
                int.TryParse(recurringId.ToString(), out recurring);
            }

            // Only positive values make a segment, so 0 and negative ids both give string.Empty.
            string recurringUrlKey = recurring > 0 ? KeyManager.RecurringUrlKey + recurring : string.Empty;

            return UrlResolve.GetUrl(TabId, ModuleId, KeyManager.EditNewsUrlKey, NewsPortalSettings().UseAdminNoSkinUrl, new List<string>
            {
                ArticleFilter, 
                KeyManager.RegisterPostUrlKey, 
                KeyManager.ArticleIDUrlKey + Convert.ToInt32(articleId),
                KeyManager.EventUserIDUrlKey + Convert.ToInt32(eventUserId),
                KeyManager.EventUserItemIDUrlKey + Convert.ToInt32(eventUserItemId),
                recurringUrlKey
            });
        }

        /// <summary>
        /// Chooses the edit link by post type: "0" edits an invitation and "1" edits a reminder. Any
        /// other value gives "#", so the anchor stays on the page.
        /// </summary>
        protected string CreateLinkForEdit(object _Id, object _PostType)
        {
            if (_PostType.ToString() == "0")
            {
                // _Id must convert to Int32. It becomes the ItemID segment of the invitation link.
                return BuildEditInvitationLink(Convert.ToInt32(_Id));
            }
            if (_PostType.ToString() == "1")
            {
                return BuildEditReminderLink(Convert.ToInt32(_Id));
            }
            return "#";
        }

        /// <summary>
        /// Only the item id comes from the caller. The article and recurrence come from the fields
        /// articleId and recurringId. The recurrence segment is nested inside the article check, so
        /// it is added only when articleId is non-zero. For example, articleId 12 and recurringId 3
        /// give ArticleIDUrlKey + "12" and RecurringUrlKey + "3". With articleId 0, both segments
        /// are empty even if recurringId is set.
        /// </summary>
        private String BuildEditInvitationLink(Int32 _ID)
        {
            String ArLink = String.Empty;
            String RecLink = String.Empty;
            if (articleId != 0)
            {
                ArLink = KeyManager.ArticleIDUrlKey + articleId;
                // recurringId can be null, so both null and 0 mean "not a recurrence" here.
                if (recurringId != null)
                {
                    if (recurringId != 0)
                    {
                        RecLink = KeyManager.RecurringUrlKey + recurringId;
                    }
                }
            }

            return UrlResolve.GetUrl(TabId, ModuleId, KeyManager.EditNewsUrlKey, NewsPortalSettings().UseAdminNoSkinUrl, new List<String>
                                                                                                          {
                                                                                                              ArticleFilter,
                                                                                                              KeyManager.EditInvitationUrlKey,
                                                                                                              KeyManager.ItemIDUrlKey + _ID,
                                                                                                              ArLink,
                                                                                                              RecLink
                                                                                                          });
        }

        /// <summary>
        /// Same segment rules as BuildEditInvitationLink. Only the action key differs:
        /// EditReminderUrlKey instead of EditInvitationUrlKey.
        /// </summary>
        private String BuildEditReminderLink(Int32 _ID)
        {
            String ArLink = String.Empty;
            String RecLink = String.Empty;
            if (articleId != 0)
            {
                ArLink = KeyManager.ArticleIDUrlKey + articleId;
                if (recurringId != null)
                {
                    if (recurringId != 0)
                    {
                        RecLink = KeyManager.RecurringUrlKey + recurringId;
                    }
                }
            }

            return UrlResolve.GetUrl(TabId, ModuleId, KeyManager.EditNewsUrlKey, NewsPortalSettings().UseAdminNoSkinUrl, new List<String>
                                                                                                          {
                                                                                                              ArticleFilter,
                                                                                                              KeyManager.EditReminderUrlKey,
                                                                                                              KeyManager.ItemIDUrlKey + _ID,
                                                                                                              ArLink,
                                                                                                              RecLink
                                                                                                          });
        }

        /// <summary>
        /// Links to the registration management page for one article. The recurrence is parsed the
        /// same way as in CreateLinkForEditUser, and the article id must convert with
        /// Convert.ToInt32.
        /// </summary>
        protected string CreateLinkForListAttendees(object _ArticleID, object _RecurringID)
        {
            int recurring = 0;
            if (_RecurringID != null)
            {
                int.TryParse(_RecurringID.ToString(), out recurring);
            }

            string recurringUrlKey = recurring > 0 ? KeyManager.RecurringUrlKey + recurring : string.Empty;

            return UrlResolve.GetUrl(TabId, ModuleId, KeyManager.EditNewsUrlKey, NewsPortalSettings().UseAdminNoSkinUrl, new List<string>
            {
                ArticleFilter, 
                KeyManager.ManageRegistrationsUrlKey, 
                KeyManager.ArticleIDUrlKey + Convert.ToInt32(_ArticleID),
                recurringUrlKey

            });
        }

        /// <summary>
        /// Builds the send-invitations link from the passed values. Only a positive parsed
        /// recurrence id adds a recurrence segment.
        /// </summary>
        protected string CreateLinkForSendInvitations(object _ArticleID, object _RecurringID)
        {
            int recurring = 0;
            if (_RecurringID != null)
            {
                int.TryParse(_RecurringID.ToString(), out recurring);
            }

            string recurringUrlKey = recurring > 0 ? KeyManager.RecurringUrlKey + recurring : string.Empty;

            return UrlResolve.GetUrl(TabId, ModuleId, KeyManager.EditNewsUrlKey, NewsPortalSettings().UseAdminNoSkinUrl, new List<string>
            {
                ArticleFilter, 
                KeyManager.SendInvitationsUrlKey, 
                KeyManager.ArticleIDUrlKey + Convert.ToInt32(_ArticleID),
                recurringUrlKey

            });
        }

        /// <summary>
        /// Points at the same send-invitations action as CreateLinkForSendInvitations, but it reads
        /// the fields articleId and recurringId. It also drops the article segment entirely when
        /// articleId is 0, instead of writing a 0 into the URL.
        /// </summary>
        private String BuildSendInvitationsLink()
        {
            String ArLink = String.Empty;
            String RecLink = String.Empty;
            if (articleId != 0)
            {
                ArLink = KeyManager.ArticleIDUrlKey + articleId;
                if (recurringId != null)
                {
                    if (recurringId != 0)
                    {
                        RecLink = KeyManager.RecurringUrlKey + recurringId;
                    }
                }
            }

            return UrlResolve.GetUrl(TabId, ModuleId, KeyManager.EditNewsUrlKey, NewsPortalSettings().UseAdminNoSkinUrl, new List<String>
                                                                                                          {
                                                                                                              ArticleFilter,
                                                                                                              KeyManager.SendInvitationsUrlKey,
                                                                                                              ArLink,
                                                                                                              RecLink
                                                                                                          });
        }

        /// <summary>
        /// Same parsing and segment order as the send-invitations link, with SendRemindersUrlKey as
        /// the action.
        /// </summary>
        protected string CreateLinkForSendReminders(object _ArticleID, object _RecurringID)
        {
            int recurring = 0;
            if (_RecurringID != null)
            {
                int.TryParse(_RecurringID.ToString(), out recurring);
            }

            string recurringUrlKey = recurring > 0 ? KeyManager.RecurringUrlKey + recurring : string.Empty;

            return UrlResolve.GetUrl(TabId, ModuleId, KeyManager.EditNewsUrlKey, NewsPortalSettings().UseAdminNoSkinUrl, new List<string>
            {
                ArticleFilter, 
                KeyManager.SendRemindersUrlKey, 
                KeyManager.ArticleIDUrlKey + Convert.ToInt32(_ArticleID),
                recurringUrlKey
            });
        }

        /// <summary>
        /// Field-based counterpart of CreateLinkForSendReminders. It follows the same nested rule:
        /// no recurrence segment unless articleId is non-zero.
        /// </summary>
        private String BuildSendRemindersLink()
        {
            String ArLink = String.Empty;
            String RecLink = String.Empty;
            if (articleId != 0)
            {
                ArLink = KeyManager.ArticleIDUrlKey + articleId;
                if (recurringId != null)
                {
                    if (recurringId != 0)
                    {
                        RecLink = KeyManager.RecurringUrlKey + recurringId;
                    }
                }
            }

            return UrlResolve.GetUrl(TabId, ModuleId, KeyManager.EditNewsUrlKey, NewsPortalSettings().UseAdminNoSkinUrl, new List<String>
                                                                                                          {
                                                                                                              ArticleFilter,
                                                                                                              KeyManager.SendRemindersUrlKey,
                                                                                                              ArLink,
                                                                                                              RecLink
                                                                                                          });
        }

        /// <summary>
        /// Links to the add-attendee page. It follows the same article and recurrence rules as the
        /// other CreateLinkFor* methods.
        /// </summary>
        protected string CreateLinkForAddAttendee(object _ArticleID, object _RecurringID)
        {
            int recurring = 0;
            if (_RecurringID != null)
            {
                int.TryParse(_RecurringID.ToString(), out recurring);
            }

            string recurringUrlKey = recurring > 0 ? KeyManager.RecurringUrlKey + recurring : string.Empty;

            return UrlResolve.GetUrl(TabId, ModuleId, KeyManager.EditNewsUrlKey, NewsPortalSettings().UseAdminNoSkinUrl, new List<string>
            {
                ArticleFilter, 
                KeyManager.AddAttendeeUrlKey, 
                KeyManager.ArticleIDUrlKey + Convert.ToInt32(_ArticleID),
                recurringUrlKey

            });
        }

        /// <summary>
        /// The value is a count. Any count above 0 means attendees exist, while 0, a negative
        /// number or null give false.
        /// </summary>
        protected bool HasAttendees(object HasAttendees)
        {
            return Convert.ToInt32(HasAttendees) > 0;
        }

        /// <summary>
        /// Convert.ToBoolean turns null into false, so a missing flag shows the "no" label.
        /// </summary>
        protected string GetRecurringText(object IsRecurring)
        {
            if (!Convert.ToBoolean(IsRecurring))
            {
                // this.recurring is the label field. It is not the local int named recurring used
                // in the link builders above.
                return @"<b>" + this.recurring + @"</b>: " + no;
            }

            return @"<b>" + this.recurring + @"</b>: " + yes;
        }

        protected string GetRecurringID(object RecurringID)
        {
            // An empty string, which is what DBNull.Value.ToString() gives, is shown as -1.
            if (string.IsNullOrEmpty(RecurringID.ToString()))
            {
                return @"<b>" + locStrID + @"</b>: -1";
            }

            return @"<b>" + locStrID + @"</b>: " + RecurringID.ToString();
        }

        protected string GetUserStatus(object UserStatus, object EventType)
        {
            // Status text is produced only when EventType is "1". Status "0", "1" and "2" map to
            // the No, Yes and Maybe labels, and any other status gives an empty string.
            if (EventType.ToString() == "1")
            {
                switch (UserStatus.ToString())
                {
                    case "0":
                        return this.locUserStatusNo;
                    case "1":
                        return this.locUserStatusYes;
                    case "2":
                        return this.locUserStatusMaybe;
                    default:
                        return string.Empty;
                }
            }

            return string.Empty;
        }

        protected string GetRegistrationID(object oRegistrationID)
        {
            // Prints the value as it comes, after the registrationID label.
            return @"<b>" + registrationID + @"</b>: " + oRegistrationID.ToString();
        }

        protected string GetMaxNumberOfTickets(object MaxNumberOfTickets)
        {
            // Both an empty value and "0" mean no seat limit, so the unlimited label is shown.
            // "50" prints as 50.
            if (string.IsNullOrEmpty(MaxNumberOfTickets.ToString()) || MaxNumberOfTickets.ToString() == "0")
            {
                return @"<b>" + totalSeats + @"</b>: " + unlimited;
            }
            return @"<b>" + totalSeats + @"</b>: " + MaxNumberOfTickets.ToString();
        }

        protected string GetRemainingTickets(object MaxNumberOfTickets, object RegistratedCount)
        {
            if (string.IsNullOrEmpty(MaxNumberOfTickets.ToString()) || MaxNumberOfTickets.ToString() == "0")
            {
                return @"<b>" + remaining + @"</b>: " + unlimited;
            }
            else
            {
                // Remaining stays 0 if either conversion throws, because the catch swallows the
                // error and the default is printed.
                Int32 Remaining = 0;
                try
                {
                    // With a limit of 50 and 20 registrations the result is 30. With 53
                    // registrations it is -3, which the next check raises to 0.
                    Remaining = Convert.ToInt32(MaxNumberOfTickets) - Convert.ToInt32(RegistratedCount);
                    if (Remaining < 0)
                        Remaining = 0;
                }
                catch { }

                return @"<b>" + remaining + @"</b>: " + Remaining.ToString();
            }
        }

        protected string GetTotalIncome(object EventCosts)
        {
            // The empty check also covers a DBNull value. Otherwise the value must be XML whose
            // root element carries the amount attributes.
            if (string.IsNullOrEmpty(EventCosts.ToString()))
            {
                return string.Empty;
            }
            var root = XElement.Parse(EventCosts.ToString());
            // The template comes from the local resource file. The hard-coded English template
            // below is used only when the resource lookup returns nothing.
            string totalIncome = Localization.GetString("TotalIncome", LocalResourceFile);
            if (string.IsNullOrEmpty(totalIncome))
            {
                totalIncome = "<b>Options: </b>{0} /<b> Payment info: </b>{1} / <b>Fixed Price: </b>{2} / <b>Costs: </b>{3} / <b>Discounts: </b>{4}";
            }

            // A placeholder is filled only when the template contains it, so its attribute is read
            // only in that case. A translated template can leave out amounts that a row does not
            // carry.
            if (totalIncome.Contains("{0}"))
            {
                // Amounts are stored with a culture-neutral decimal point and shown in
                // FormatCulture currency. For example, Options="12.5" under an en-US FormatCulture
                // becomes $12.50.
                totalIncome = totalIncome.Replace("{0}", string.Format(FormatCulture, "{0:c}", Convert.ToDecimal(root.Attribute("Options").Value, System.Globalization.CultureInfo.InvariantCulture)));
            }
            if (totalIncome.Contains("{1}"))
            {
                totalIncome = totalIncome.Replace("{1}", string.Format(FormatCulture, "{0:c}", Convert.ToDecimal(root.Attribute("PaymentInfo").Value, System.Globalization.CultureInfo.InvariantCulture)));
            }
            if (totalIncome.Contains("{2}"))
            {
                totalIncome = totalIncome.Replace("{2}", string.Format(FormatCulture, "{0:c}", Convert.ToDecimal(root.Attribute("FixedPrice").Value, System.Globalization.CultureInfo.InvariantCulture)));
            }
            if (totalIncome.Contains("{3}"))
            {
                // Placeholder {3} is filled from the root's Count attribute.
                totalIncome = totalIncome.Replace("{3}", string.Format(FormatCulture, "{0:c}", Convert.ToDecimal(root.Attribute("Count").Value, System.Globalization.CultureInfo.InvariantCulture)));
            }

            return totalIncome;
        }

        protected string GetReserved(object RegistratedCount)
        {
            return @"<b>" + reserved + @"</b>: " + RegistratedCount.ToString();
        }

        protected string GetOwner(object ArticleOwner)
        {
            return @"<b>" + owner + @"</b>: " + ArticleOwner.ToString();
        }

        /// <summary>
        /// An empty value gives no text. Otherwise the fixed English heading is followed by the
        /// localized yes or no label.
        /// </summary>
        protected string GetPaymentEnabled(object PaymentEnabled)
        {
            if (string.IsNullOrEmpty(PaymentEnabled.ToString()))
            {
                return "";
            }
            return @"<b>Active payment registration: </b>" + (Convert.ToBoolean(PaymentEnabled) ? yes : no);
        }

        /// <summary>
        /// Shows price details only when payment is enabled and a payment type is set. Type "0" is
        /// a single fixed price, "1" is an XML list of costs, and "2" is date-restricted pricing.
        /// Any other type gives an empty string.
        /// </summary>
        protected string GetCostInfo(object paymentEnabled, object paymentByType, object fixedPrice, object xmlCosts, object xmlDiscounts, object dateRestrictionPayment)
        {
            // The empty check comes first, so Convert.ToBoolean never sees an empty string.
            if (string.IsNullOrEmpty(paymentEnabled.ToString()) || !Convert.ToBoolean(paymentEnabled)) return string.Empty;

            if (string.IsNullOrEmpty(paymentByType.ToString())) return string.Empty;

            if (paymentByType.ToString() == "0")
            {
                if (string.IsNullOrEmpty(fixedPrice.ToString()))
                {
                    // A fixed-price event with no price stored shows a zero amount in
                    // FormatCulture currency.
                    return @"<b>Fixed Price: </b>" + string.Format(FormatCulture, "{0:c}", 0);
                }

                return @"<b>Fixed Price: </b>" + string.Format(FormatCulture, "{0:c}", Convert.ToDecimal(fixedPrice, System.Globalization.CultureInfo.InvariantCulture));
            }
            if (paymentByType.ToString() == "1")
            {
                // With no cost XML, a single zero-cost line is returned instead of an empty list.
                if (string.IsNullOrEmpty(xmlCosts.ToString()))
                {
                    return @"<b>Cost: </b>" + string.Format(FormatCulture, "{0:c}", 0);
                }

                StringBuilder sb = new StringBuilder();

                // Each child of the root is one cost, with CostDescription and CostPrice child
                // elements.
                var root = XElement.Parse(xmlCosts.ToString());
                var xEs = root.Elements();

                // The heading is singular for exactly one cost element and plural for none or
                // several. An empty root still produces an empty <ul>.
                if (xEs.Count() == 1)
                {
                    sb.Append(@"<b>Cost: </b>");
                }
                else
                {
                    sb.Append(@"<b>Costs: </b>");
                }

                sb.Append(@"<ul>");

                foreach (XElement cost in xEs)
                {
                    sb.Append(@"<li>");
                    // CostDescription is plain text, so it is HTML-encoded before it goes into the HTML.
                    sb.Append(@"<b>" + HttpUtility.HtmlEncode(cost.Element("CostDescription").Value) + "</b> = ");
                    // As in GetTotalIncome, the price is parsed as an invariant decimal and
                    // formatted with FormatCulture.
                    sb.Append(@"<b>" + string.Format(FormatCulture, "{0:c}", Convert.ToDecimal(cost.Element("CostPrice").Value, System.Globalization.CultureInfo.InvariantCulture)) + "</b>");
                    sb.Append(@"</li>");
                }

                sb.Append(@"</ul>");

                return sb.ToString();
            }
            if (paymentByType.ToString() == "2")
            {
                if (string.IsNullOrEmpty(dateRestrictionPayment.ToString()))
                {
                    return @"<b>Cost: </b>" + string.Format(FormatCulture, "{0:c}", 0);
                }

                string info;

                try
                {
                    // DateRestrictionPayment is built from the stored restriction value together
                    // with the portal, user and news settings, and PaymentInfo renders its text.
                    DateRestrictionPayment date = new DateRestrictionPayment(PortalSettings, UserInfo, NewsPortalSettings(), dateRestrictionPayment.ToString(), "");
                    info = date.PaymentInfo(FormatCulture);
                }
                catch
                {
                    // Any exception from building or rendering the date-restricted info falls back
                    // to the zero-cost line, so the list still renders.
                    info = @"<b>Cost: </b>" + string.Format(FormatCulture, "{0:c}", 0);
                }

                return info;

            }
            // Reached only for payment types other than "0", "1" and "2".
            return "";
        }
    }
}
