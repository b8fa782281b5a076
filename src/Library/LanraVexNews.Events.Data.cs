/*
 * Reads and writes the event-registration tables for the news module through DataAccess, with
 * every value passed as alternating parameter-name and value arguments. The events list pairs
 * EventsQuery, which builds a filtered UNION of single events and recurring occurrences, with an
 * outer query that adds ticket and approval counts and a page; the count method wraps the same
 * inner query, so both see the same rows. Registrations, payments, scheduled postings, taxes and
 * category mappings are handled by short methods on their own tables. Registrations are keyed by
 * ArticleID plus RecurringID, with IFNULL(…, 0) so a missing occurrence id matches the event
 * itself.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using LanraVexNewsDataManager;

namespace EvriRen.Modules.LanraVexNews.Events
{
    /// <summary>The event registration data: parameterised SQL on the module's tables (Schema.sql).</summary>
    public static class EventsDataDB
    {
        #region Events list

        /// <summary>Sort expressions the list may be ordered by, each mapped to its SQL.</summary>
        private static readonly Dictionary<string, string> eventOrderColumns = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "Title", "Title" }, { "StartDate", "StartDate" }, { "Date", "StartDate" }, { "EndDate", "EndDate" }, { "PublishDate", "PublishDate" },
            { "PublishedDate", "PublishDate" }, { "CreatedDate", "CreatedDate" }, { "LastModifiedDate", "LastModifiedDate" }, { "ExpiredDate", "ExpiredDate" },
            { "ListViews", "ListViews" }, { "ViewCount", "ViewCount" }, { "ArticleID", "ArticleID" }, { "RegistratedCount", "RegistratedCount" },
            { "ArticleOwner", "ArticleOwner" }, { "CategoryName", "CategoryName" }
        };

        /// <summary>
        /// Template for the events list. {0} takes the shared column list, {1} the filter for
        /// events with IsRecurring = 0, and {2} the filter for recurring ones. The first branch
        /// yields one row per event with a NULL RecurringID. The second yields one row per
        /// EventRecurrences occurrence, with the occurrence's own start and end dates in place of
        /// the event's.
        /// </summary>
        private const string EventRowsSql =
            "SELECT a.ArticleID, NULL AS RecurringID, a.Title, e.StartDate, e.EndDate, {0} " +
            "FROM Articles a JOIN ArticleEvents e ON e.ArticleID = a.ArticleID WHERE e.IsRecurring = 0 AND {1} " +
            "UNION ALL SELECT a.ArticleID, r.RecurringID, a.Title, r.StartDate, r.EndDate, {0} " +
            "FROM Articles a JOIN ArticleEvents e ON e.ArticleID = a.ArticleID JOIN EventRecurrences r ON r.ArticleID = a.ArticleID WHERE e.IsRecurring = 1 AND {2}";

        /// <summary>
        /// Columns shared by both branches of EventRowsSql so that the UNION ALL lines up.
        /// ArticleOwner and CategoryName are correlated subqueries. When an article has several
        /// categories, MIN gives the alphabetically first, so each event still yields one row.
        /// </summary>
        private const string EventColumnsSql =
            "a.PublishDate, a.CreatedDate, a.LastModifiedDate, a.ExpiredDate, a.ListViews, a.ViewCount, e.IsRecurring, e.MaxNumberOfTickets, e.PaymentEnabled, e.PaymentByType, e.FixedPrice, e.RegistrationApproval, e.DisableFurtherRegistration, " +
            "e.CostsPerAttendeeXML AS CostsPerAttendee, e.DiscountsXML AS Discounts, e.DateRestrictionXML AS DateRestrictionPayment, a.ArticleImage, a.UserID, " +
            "(SELECT u.DisplayName FROM Users u WHERE u.UserID = a.UserID) AS ArticleOwner, " +
            "(SELECT MIN(c.CategoryName) FROM Categories c JOIN ArticleCategories ac ON ac.CategoryID = c.CategoryID WHERE ac.ArticleID = a.ArticleID) AS CategoryName";

        /// <summary>
        /// One page of the events that take registrations: a row per event, and a row per occurrence
        /// of a recurring event. Each filter given as "null" (or empty) is not applied; the page is
        /// the grid's (startRowIndex, maximumRows).
        /// </summary>
        public static DataTable GetPagedEventsByUser(int portalId, int moduleId, int userId, string categoryFilter, string authorFilter, string groupFilter,
            bool userCanEditOnlyTheirArticles, bool approveArticles, bool showAllCategories, bool addArticleToAll, bool isAdmin, int permissionsPMSource,
            string orderBy, string orderBy2, string featured, string payed, string published, string approved, string logicalOperator, string permissionsByArticle,
            DateTime startDate, int showTop, int pageSize, string sortExpression, int startRowIndex, int maximumRows)
        {
            List<object> parameters;
            // EventsQuery returns the SQL and fills the parameter list. The paging parameters are
            // appended to that same list below, so the order of these steps matters.
            string sql = EventsQuery(portalId, userId, categoryFilter, authorFilter, groupFilter, userCanEditOnlyTheirArticles, addArticleToAll, isAdmin,
                featured, payed, published, approved, permissionsByArticle, startDate, out parameters);
            List<string> order = new List<string>();
            // Sort precedence is the grid's sortExpression first, then orderBy and orderBy2. Each
            // expression that names a known column becomes one ORDER BY term.
            foreach (string expression in new[] { sortExpression, orderBy, orderBy2 })
            {
                string column = OrderColumn(expression, eventOrderColumns);
                // Skips a column that an earlier term already sorts by. For example,
                // sortExpression "Date DESC" gives "StartDate DESC", and a later orderBy of
                // "StartDate" maps to the same column and is dropped.
                if (column != null && !order.Any(o => o.StartsWith(column.Split(' ')[0] + " ", StringComparison.Ordinal)))
                {
                    order.Add(column);
                }
            }
            // StartDate DESC and then ArticleID always follow the chosen terms. Rows that tie on
            // the chosen columns therefore keep one order from page to page.
            order.Add("StartDate DESC");
            order.Add("ArticleID");
            // A maximumRows of 0 or less becomes -1 for LIMIT, which SQLite reads as no bound, so
            // the whole list comes back from startRowIndex on.
            parameters.AddRange(new object[] { "@Skip", startRowIndex, "@Take", maximumRows > 0 ? maximumRows : -1 });
            // Both counts are computed in the outer select, over the paged subquery q.
            // RegistratedCount sums the tickets of non-deleted registrations. ApproveAttendeeCount
            // counts non-deleted registrations still at ApproveStatus 0. Both match an occurrence
            // through IFNULL(RecurringID, 0), so a single event's NULL matches registrations with
            // no occurrence.
            DataTable table = DataAccess.ExecuteTable("SELECT q.*, " + TicketCountSql("q") + " AS RegistratedCount, " +
                "(SELECT COUNT(*) FROM EventUserItems i WHERE i.ArticleID = q.ArticleID AND IFNULL(i.RecurringID, 0) = IFNULL(q.RecurringID, 0) AND i.IsDeleted = 0 AND i.ApproveStatus = 0) AS ApproveAttendeeCount " +
                "FROM (" + sql + ") q ORDER BY " + string.Join(", ", order) + " LIMIT @Take OFFSET @Skip", parameters.ToArray());
            // EventCosts is not a SQL column. It is filled row by row after the page is read, and
            // each row runs one more query in EventCosts.
            table.Columns.Add("EventCosts", typeof(string));
            foreach (DataRow row in table.Rows)
            {
                row["EventCosts"] = EventCosts(row);
            }
            return table;
        }

        /// <summary>
        /// Takes the same filters as GetPagedEventsByUser but no sort or page values. It counts the
        /// rows of the identical EventsQuery text and parameters, so the total agrees with the
        /// list.
        /// </summary>
        public static int GetPagedEventsByUserCount(int portalId, int moduleId, int userId, string categoryFilter, string authorFilter, string groupFilter,
            bool userCanEditOnlyTheirArticles, bool approveArticles, bool showAllCategories, bool addArticleToAll, bool isAdmin, int permissionsPMSource,
            string orderBy, string orderBy2, string featured, string payed, string published, string approved, string logicalOperator, string permissionsByArticle,
            DateTime startDate, int showTop, int pageSize)
        {
            List<object> parameters;
            string sql = EventsQuery(portalId, userId, categoryFilter, authorFilter, groupFilter, userCanEditOnlyTheirArticles, addArticleToAll, isAdmin,
                featured, payed, published, approved, permissionsByArticle, startDate, out parameters);
            // The UNION is wrapped as a subquery so that COUNT(*) covers both the single-event
            // rows and the occurrence rows.
            return Convert.ToInt32(DataAccess.ExecuteScalar("SELECT COUNT(*) FROM (" + sql + ")", parameters.ToArray()));
        }

        /// <summary>
        /// Builds the WHERE text shared by both UNION branches. Every value goes in as a parameter;
        /// only fixed column names and SQL fragments are joined into the text.
        /// </summary>
        private static string EventsQuery(int portalId, int userId, string categoryFilter, string authorFilter, string groupFilter, bool userCanEditOnlyTheirArticles,
            bool addArticleToAll, bool isAdmin, string featured, string payed, string published, string approved, string permissionsByArticle, DateTime startDate,
            out List<object> parameters)
        {
            // @UserID, @Now and @IsAdmin are bound on every call, whether or not a condition below
            // uses them, so any SQL fragment joined in here may refer to them.
            parameters = new List<object> { "@PortalID", portalId, "@UserID", userId, "@Now", DateTime.UtcNow, "@IsAdmin", isAdmin ? 1 : 0 };
            List<string> where = new List<string> { "a.PortalID = @PortalID" };
            // Rows are limited by rights for non-admins only. If the user may edit only their own
            // articles, only those articles appear. Otherwise, unless addArticleToAll is set, only
            // articles in categories returned by the EditCategoriesSql subquery appear. Admins see
            // every article of the portal.
            if (!isAdmin && userCanEditOnlyTheirArticles)
            {
                where.Add("a.UserID = @UserID");
            }
            else if (!isAdmin && !addArticleToAll)
            {
                where.Add("a.ArticleID IN (SELECT ac.ArticleID FROM ArticleCategories ac WHERE ac.CategoryID IN (" + EvriRen.Modules.LanraVexnews.Library.PermissionsDB.EditCategoriesSql + "))");
            }
            // Reused by the three filters below. Each TryParse overwrites it before it is read.
            int id;
            // A filter that is empty, the literal text "null", or not an integer (for example
            // "abc") adds no condition, so the list is not narrowed by it.
            if (IsSet(categoryFilter) && int.TryParse(categoryFilter, out id))
            {
                where.Add("a.ArticleID IN (SELECT ArticleID FROM ArticleCategories WHERE CategoryID = @CategoryID)");
                parameters.AddRange(new object[] { "@CategoryID", id });
            }
            if (IsSet(authorFilter) && int.TryParse(authorFilter, out id))
            {
                where.Add("a.UserID = @AuthorID");
                parameters.AddRange(new object[] { "@AuthorID", id });
            }
            if (IsSet(groupFilter) && int.TryParse(groupFilter, out id))
            {
                where.Add("a.UserID IN (SELECT UserID FROM UserRoles WHERE RoleID = @GroupID)");
                parameters.AddRange(new object[] { "@GroupID", id });
            }
            // Each of these flag filters adds "column = @Name" only for a recognised yes/no value;
            // see AddFlagFilter.
            AddFlagFilter(where, parameters, "a.Featured", featured, "@Featured");
            AddFlagFilter(where, parameters, "e.PaymentEnabled", payed, "@Payed");
            AddFlagFilter(where, parameters, "a.Published", published, "@Published");
            AddFlagFilter(where, parameters, "a.Approved", approved, "@Approved");
            AddFlagFilter(where, parameters, "a.PermissionsByArticle", permissionsByArticle, "@PermissionsByArticle");
            // A startDate on or before 1 January 1753, such as DateTime.MinValue, means no date
            // filter.
            if (startDate > new DateTime(1753, 1, 1))
            {
                where.Add("{StartColumn} >= @StartDate");
                parameters.AddRange(new object[] { "@StartDate", startDate });
            }
            // {StartColumn} is left as a placeholder, because the two branches compare different
            // start-date columns.
            string condition = string.Join(" AND ", where);
            // The placeholder is replaced before the text is passed to string.Format. Format does
            // not parse the braces inside its arguments, so the finished condition goes in as is.
            // The event row's e.StartDate is compared for single events, and the occurrence's
            // r.StartDate for recurring ones.
            return string.Format(EventRowsSql, EventColumnsSql, condition.Replace("{StartColumn}", "e.StartDate"), condition.Replace("{StartColumn}", "r.StartDate"));
        }

        private static bool IsSet(string filter)
        {
            // Both null/empty and the literal "null", which the UI passes for an unset filter,
            // count as not set.
            return !string.IsNullOrEmpty(filter) && filter != "null";
        }

        /// <summary>A yes/no filter, given as "1"/"0" (or True/False); anything else is not applied.</summary>
        private static void AddFlagFilter(List<string> where, List<object> parameters, string column, string value, string name)
        {
            if (!IsSet(value))
            {
                return;
            }
            bool flag;
            // "1" and "0" are matched exactly. Anything else goes to bool.TryParse, which accepts
            // "true"/"false" in any letter case; "yes" is ignored.
            if (value == "1" || value == "0")
            {
                flag = value == "1";
            }
            else if (!bool.TryParse(value, out flag))
            {
                return;
            }
            where.Add(column + " = " + name);
            // The flag is bound as 1 or 0, matching how the columns are compared in the rest of
            // the SQL here.
            parameters.AddRange(new object[] { name, flag ? 1 : 0 });
        }

        /// <summary>
        /// The SQL order for a sort expression ("Column", "[Column]" or either followed by ASC/DESC; the
        /// last direction given wins), when it names a known column.
        /// </summary>
        private static string OrderColumn(string expression, Dictionary<string, string> columns)
        {
            if (!IsSet(expression))
            {
                return null;
            }
            // Splitting on spaces with empty entries removed lets "  Title   DESC " give ["Title",
            // "DESC"].
            string[] parts = expression.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string column;
            // Brackets around the first word are trimmed before lookup, and the dictionary ignores
            // case. "[title]" therefore finds Title, while an unknown name returns null, so a name
            // not in the dictionary never reaches the SQL.
            if (parts.Length == 0 || !columns.TryGetValue(parts[0].Trim('[', ']'), out column))
            {
                return null;
            }
            // Only the last ASC or DESC after the column counts. "Title DESC ASC" sorts ascending.
            // With no direction, LastOrDefault gives null, the pattern fails, and the sort is
            // ascending.
            bool descending = parts.Skip(1).LastOrDefault(p => p.Equals("ASC", StringComparison.OrdinalIgnoreCase) || p.Equals("DESC", StringComparison.OrdinalIgnoreCase)) is string d && d.Equals("DESC", StringComparison.OrdinalIgnoreCase);
            return column + (descending ? " DESC" : " ASC");
        }

        private static string TicketCountSql(string alias)
        {
            // The alias is written directly into the SQL text, so it must be an alias of a row set
            // with ArticleID and RecurringID columns, such as "q" in the list query.
            return "(SELECT IFNULL(SUM(i.NumberOfTickets), 0) FROM EventUserItems i WHERE i.ArticleID = " + alias + ".ArticleID AND IFNULL(i.RecurringID, 0) = IFNULL(" + alias + ".RecurringID, 0) AND i.IsDeleted = 0)";
        }

        /// <summary>The income summary the list shows: attendee options, paid amounts and the fixed price, with the registration count.</summary>
        private static string EventCosts(DataRow row)
        {
            // RecurringID is DBNull for a single event. It is passed as null below, so
            // IFNULL(@RecurringID, 0) matches registrations without an occurrence.
            int articleId = Convert.ToInt32(row["ArticleID"]);
            object recurringId = row["RecurringID"];
            // The LEFT JOIN keeps registrations that have no completed payment, so Registrations
            // counts every non-deleted registration while Paid sums only completed payments. For
            // example, three registrations with completed payments of 10 and 15 give Paid 25 and
            // Registrations 3.
            DataTable paid = DataAccess.ExecuteTable(
                "SELECT IFNULL(SUM(p.EstimatedTotal), 0) AS Paid, COUNT(i.Id) AS Registrations FROM EventUserItems i LEFT JOIN EventPayments p ON p.EventUserItemID = i.Id AND p.PaymentStatus = @Completed " +
                "WHERE i.ArticleID = @ArticleID AND IFNULL(i.RecurringID, 0) = IFNULL(@RecurringID, 0) AND i.IsDeleted = 0",
                "@Completed", payment_status.Completed, "@ArticleID", articleId, "@RecurringID", recurringId is DBNull ? null : recurringId);
            // Stays 0 when the event has no attendee options.
            decimal options = 0;
            if (!(row["CostsPerAttendee"] is DBNull) && !string.IsNullOrEmpty(row["CostsPerAttendee"].ToString()))
            {
                // Options is the lowest of all <price> values found anywhere in the XML, or 0 when
                // there are none. Prices are parsed with the invariant culture, so "12.50" is read
                // as 12.5, and text that is not a number throws a FormatException.
                options = XElement.Parse(row["CostsPerAttendee"].ToString()).Descendants("price").Select(p => decimal.Parse(p.Value, CultureInfo.InvariantCulture)).DefaultIfEmpty(0).Min();
            }
            // Returned as one unformatted element, for example <costs Options="5" PaymentInfo="25"
            // FixedPrice="0" Count="3" />. Every number is written with the invariant culture.
            return new XElement("costs",
                new XAttribute("Options", options.ToString(CultureInfo.InvariantCulture)),
                new XAttribute("PaymentInfo", Convert.ToDecimal(paid.Rows[0]["Paid"]).ToString(CultureInfo.InvariantCulture)),
                new XAttribute("FixedPrice", Convert.ToDecimal(row["FixedPrice"]).ToString(CultureInfo.InvariantCulture)),
                new XAttribute("Count", paid.Rows[0]["Registrations"].ToString())).ToString(SaveOptions.DisableFormatting);
        }

        #endregion

        #region Attendees

        /// <summary>
        /// Sort columns the attendee grid may use. OrderColumn returns null for any other name, and
        /// the default order is used instead.
        /// </summary>
        private static readonly Dictionary<string, string> attendeeOrderColumns = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "FirstName", "FirstName" }, { "LastName", "LastName" }, { "Email", "Email" }, { "RegistrationDate", "RegistrationDate" },
            { "ApproveStatus", "ApproveStatus" }, { "NumberOfTickets", "NumberOfTickets" }
        };

        private const string AttendeeWhereSql = "i.ArticleID = @ArticleID AND IFNULL(i.RecurringID, 0) = IFNULL(@RecurringID, 0)";

        /// <summary>
        /// One page of an event's (or occurrence's) registrations. The grid's keys: EventRegistrationId
        /// is the event, EventPriceOptionId the occurrence, ArticleEventId the event user, and
        /// EventUserRegistrationId and UserID the registration itself; PaymentId is set when it has a
        /// payment, and TypeOfPayment is the portal's payment type (0 offline, 1 PayPal).
        /// </summary>
        public static DataTable GetEventAttendees(int articleId, int? recurringId, int rowIndex, int pageSize, string sortExpression, int startRowIndex, int maximumRows)
        {
            // A null result (no sort, or an unknown column) falls back to newest registration
            // first.
            string order = OrderColumn(sortExpression, attendeeOrderColumns);
            // The same registration id appears under several aliases so that each grid key gets a
            // value. Registrations marked IsDeleted are not filtered out; the row's IsDeleted
            // column shows them. i.Id follows the sort so that equal sort values keep a fixed page
            // order. The LEFT JOINs keep registrations with no portal account or no payment, and
            // leave those columns NULL.
            return DataAccess.ExecuteTable(
                "SELECT IFNULL(i.ModuleID, 0) AS ModuleID, i.Id AS EventUserRegistrationId, i.ArticleID AS EventRegistrationId, i.EventUserID AS ArticleEventId, " +
                "i.RecurringID AS EventPriceOptionId, i.ArticleID, i.RecurringID, i.Id AS UserID, i.Id, i.Id AS RegistrationID, i.EventUserID, " +
                "eu.FirstName, eu.LastName, eu.Email, eu.Phone, eu.Verified, u.Username, i.RegistrationDate, i.CancellationDate, " +
                "CASE i.ApproveStatus WHEN 1 THEN 'Approved' WHEN 2 THEN 'Rejacted' ELSE 'Waiting' END AS ApproveStatus, i.IsDeleted, i.UserStatus, " +
                "i.NumberOfTickets, i.Message, i.Reason, e.EventType, " +
                "(SELECT IFNULL(MAX(s.SettingValue), '0') FROM NewsPortalSettings s JOIN Articles a ON a.PortalID = s.PortalID WHERE a.ArticleID = i.ArticleID AND s.SettingName = 'PaymentType') AS TypeOfPayment, " +
                "p.EventUserItemID AS PaymentId, p.SubTotal, p.Discount, p.TaxValue, p.EstimatedTotal, p.PaymentStatus, p.PaymentXML " +
                "FROM EventUserItems i JOIN EventUsers eu ON eu.EventUserID = i.EventUserID JOIN ArticleEvents e ON e.ArticleID = i.ArticleID " +
                "LEFT JOIN Users u ON u.UserID = eu.DNNUserID LEFT JOIN EventPayments p ON p.EventUserItemID = i.Id WHERE " + AttendeeWhereSql +
                " ORDER BY " + (order ?? "i.RegistrationDate DESC") + ", i.Id LIMIT @Take OFFSET @Skip",
                "@ArticleID", articleId, "@RecurringID", recurringId, "@Take", maximumRows > 0 ? maximumRows : -1, "@Skip", startRowIndex);
        }

        public static int GetEventAttendeesCount(int articleId, int? recurringId, int rowIndex, int pageSize)
        {
            // Uses the same filter as GetEventAttendees, including deleted registrations, so the
            // pager total matches the rows listed.
            return Convert.ToInt32(DataAccess.ExecuteScalar("SELECT COUNT(*) FROM EventUserItems i WHERE " + AttendeeWhereSql, "@ArticleID", articleId, "@RecurringID", recurringId));
        }

        /// <summary>The registrants of an event or occurrence for the export: contact data, with the registration and payment columns when asked.</summary>
        public static DataSet GetRegistratedUsersData(int articleId, int? recurringId, bool includeRegistration, bool includePayment)
        {
            // Unlike the attendee grid, this leaves out registrations marked IsDeleted. Optional
            // columns are joined into the SELECT only when asked for, so the export's columns
            // depend on the two flags.
            DataSet set = DataAccess.ExecuteDataSet(
                "SELECT eu.FirstName, eu.LastName, eu.Email, eu.Phone" +
                (includeRegistration ? ", i.RegistrationDate, i.NumberOfTickets, CASE i.ApproveStatus WHEN 1 THEN 'Approved' WHEN 2 THEN 'Rejected' ELSE 'Waiting' END AS Approval, i.Message" : string.Empty) +
                (includePayment ? ", p.SubTotal, p.Discount, p.TaxValue, p.EstimatedTotal" : string.Empty) +
                " FROM EventUserItems i JOIN EventUsers eu ON eu.EventUserID = i.EventUserID LEFT JOIN EventPayments p ON p.EventUserItemID = i.Id" +
                " WHERE " + AttendeeWhereSql + " AND i.IsDeleted = 0 ORDER BY eu.LastName, eu.FirstName",
                "@ArticleID", articleId, "@RecurringID", recurringId);
            // The first table is renamed to the article's title.
            set.Tables[0].TableName = Convert.ToString(DataAccess.ExecuteScalar("SELECT Title FROM Articles WHERE ArticleID = @ArticleID", "@ArticleID", articleId));
            return set;
        }

        #endregion

        #region Events and registrations

        /// <summary>
        /// Reads an event's settings and, when recurringId names one of its occurrences, that
        /// occurrence's start.
        /// </summary>
        public static ArticleEventShortData GetArticleEventViewData(int articleId, int? recurringId, string culture)
        {
            // The occurrence is LEFT JOINed on RecurringID = @RecurringID. A null recurringId
            // never equals anything, so the row comes back with NULL occurrence columns and the
            // event's own data.
            DataTable table = DataAccess.ExecuteTable(
                "SELECT e.*, r.RecurringID, r.StartDate AS OccurrenceStart FROM ArticleEvents e LEFT JOIN EventRecurrences r ON r.ArticleID = e.ArticleID AND r.RecurringID = @RecurringID " +
                "WHERE e.ArticleID = @ArticleID", "@ArticleID", articleId, "@RecurringID", recurringId);
            // No ArticleEvents row means the article is not an event.
            if (table.Rows.Count == 0)
            {
                return null;
            }
            DataRow row = table.Rows[0];
            string costs = row["CostsPerAttendeeXML"] as string;
            // StartDate uses the occurrence's start when one was found, then the event's
            // StartDate, then DateTime.MinValue. For occurrence 3 starting on a different day from
            // the event, that day is returned; for a missing or null occurrence, RecurringID is
            // null and the event's start is used.
            return new ArticleEventShortData
            {
                ArticleID = articleId,
                RecurringID = row["RecurringID"] is DBNull ? (int?)null : Convert.ToInt32(row["RecurringID"]),
                StartDate = row["OccurrenceStart"] is DBNull ? (row["StartDate"] is DBNull ? DateTime.MinValue : (DateTime)row["StartDate"]) : (DateTime)row["OccurrenceStart"],
                EventType = Convert.ToInt32(row["EventType"]),
                RegistrationType = Convert.ToInt32(row["RegistrationType"]),
                DisableFurtherRegistration = (bool)row["DisableFurtherRegistration"],
                PaymentEnabled = (bool)row["PaymentEnabled"],
                PaymentByType = (PaymentByType)Convert.ToInt32(row["PaymentByType"]),
                FixedPrice = (decimal)row["FixedPrice"],
                CostsPerAttendeeXML = string.IsNullOrEmpty(costs) ? null : XElement.Parse(costs),
                DateRestrictionXML = row["DateRestrictionXML"] as string,
                EventRegisterMinTickets = NullableInt(row["EventRegisterMinTickets"]),
                EventRegisterMaxTickets = NullableInt(row["EventRegisterMaxTickets"]),
                RegistrationCFtemplateID = NullableInt(row["RegistrationCFtemplateID"]),
                MaxNumberOfTickets = Convert.ToInt32(row["MaxNumberOfTickets"]),
                TicketsCount = Convert.ToInt32(DataAccess.ExecuteScalar(
                    "SELECT IFNULL(SUM(NumberOfTickets), 0) FROM EventUserItems i WHERE " + AttendeeWhereSql + " AND i.IsDeleted = 0", "@ArticleID", articleId, "@RecurringID", recurringId))
            };
        }

        /// <summary>
        /// Reads only the four settings ToArticleEvent needs. Returns null when the article has no
        /// event row.
        /// </summary>
        public static ArticleEvent GetArticleEventDataSettings(int articleId)
        {
            DataTable table = DataAccess.ExecuteTable("SELECT EventType, PaymentEnabled, EventRegistrationRole, RegistrationCFtemplateID FROM ArticleEvents WHERE ArticleID = @ArticleID", "@ArticleID", articleId);
            return table.Rows.Count == 0 ? null : ToArticleEvent(table.Rows[0]);
        }

        public static EventUser GetEventUser(int eventUserId)
        {
            // Only the name, e-mail and linked account are copied into the object; the phone is
            // not read.
            DataTable table = DataAccess.ExecuteTable("SELECT * FROM EventUsers WHERE EventUserID = @EventUserID", "@EventUserID", eventUserId);
            if (table.Rows.Count == 0)
            {
                return null;
            }
            DataRow row = table.Rows[0];
            return new EventUser
            {
                EventUserID = eventUserId,
                DNNUserID = NullableInt(row["DNNUserID"]),
                FirstName = row["FirstName"] as string,
                LastName = row["LastName"] as string,
                Email = row["Email"] as string
            };
        }

        /// <summary>The portal user behind an event user, or null for someone who registered without an account.</summary>
        public static int? GetRegistratedUserIDByEventUserID(int eventUserId)
        {
            // ExecuteScalar gives null when no event user exists, and the DNNUserID column may be
            // DBNull. NullableInt turns both into null.
            return NullableInt(DataAccess.ExecuteScalar("SELECT DNNUserID FROM EventUsers WHERE EventUserID = @EventUserID", "@EventUserID", eventUserId));
        }

        /// <summary>A registration (by its id) with the settings of its event.</summary>
        public static EventRegistrationInfo GetRegistratedEventUserInfo(int articleId, int? recurringId, int registrationId)
        {
            // The registration must belong to the given event and occurrence as well as have the
            // id. An id from another event returns null. The joined row holds both the
            // registration and the event settings, so it is mapped twice.
            DataTable table = DataAccess.ExecuteTable("SELECT i.*, e.EventType, e.PaymentEnabled, e.EventRegistrationRole, e.RegistrationCFtemplateID FROM EventUserItems i " +
                "JOIN ArticleEvents e ON e.ArticleID = i.ArticleID WHERE i.Id = @Id AND " + AttendeeWhereSql, "@Id", registrationId, "@ArticleID", articleId, "@RecurringID", recurringId);
            if (table.Rows.Count == 0)
            {
                return null;
            }
            return new EventRegistrationInfo { EventUserItem = ToEventUserItem(table.Rows[0]), ArticleEvent = ToArticleEvent(table.Rows[0]) };
        }

        /// <summary>The id of an event user's registration to the event or occurrence, or 0.</summary>
        public static int GetRegistredUserToEventItemID(int articleId, int? recurringId, int eventUserId)
        {
            // Does not filter on IsDeleted, so a registration that was cancelled but kept is still
            // found. No row gives null from ExecuteScalar, which ?? turns into 0.
            return Convert.ToInt32(DataAccess.ExecuteScalar("SELECT Id FROM EventUserItems i WHERE i.EventUserID = @EventUserID AND " + AttendeeWhereSql,
                "@EventUserID", eventUserId, "@ArticleID", articleId, "@RecurringID", recurringId) ?? 0);
        }

        /// <summary>Stores an event user's contact data.</summary>
        public static void UpdateEventUser(EventUser user)
        {
            // Changes only the name and e-mail; the phone and the linked account stay as stored.
            DataAccess.ExecuteNonQuery("UPDATE EventUsers SET FirstName = @FirstName, LastName = @LastName, Email = @Email WHERE EventUserID = @EventUserID",
                "@FirstName", user.FirstName, "@LastName", user.LastName, "@Email", user.Email, "@EventUserID", user.EventUserID);
        }

        /// <summary>
        /// Updates a registration found by event user and event or occurrence, not by its Id.
        /// </summary>
        public static void UpdateRegisterUserToEvent(EventUserItem item)
        {
            // Only the tickets, message and user status change. The approval status, dates and
            // deleted flag are left as they are.
            DataAccess.ExecuteNonQuery("UPDATE EventUserItems SET NumberOfTickets = @NumberOfTickets, Message = @Message, UserStatus = @UserStatus " +
                "WHERE EventUserID = @EventUserID AND ArticleID = @ArticleID AND IFNULL(RecurringID, 0) = IFNULL(@RecurringID, 0)",
                "@NumberOfTickets", item.NumberOfTickets, "@Message", item.Message, "@UserStatus", item.UserStatus,
                "@EventUserID", item.EventUserID, "@ArticleID", item.ArticleID, "@RecurringID", item.RecurringID);
        }

        /// <summary>
        /// Registers a portal user to the event or occurrence of the item (creating their event user
        /// from the account when needed). Returns the new registration's id, or 0 when the user is
        /// already registered there.
        /// </summary>
        public static int AddRegistratedUserToEvent(int userId, EventUserItem item)
        {
            // Finds or creates the event user for the portal account before checking for an
            // existing registration.
            int eventUserId = EventUserForPortalUser(userId);
            // A kept but cancelled registration also counts as existing, because the lookup
            // ignores IsDeleted, so such a user is not registered again.
            if (GetRegistredUserToEventItemID(item.ArticleID, item.RecurringID, eventUserId) != 0)
            {
                return 0;
            }
            // ModuleID comes from the article, the registration date is the current UTC time, and
            // a null Message is stored as an empty string.
            return DataAccess.ExecuteInsert("INSERT INTO EventUserItems (ArticleID, RecurringID, EventUserID, ModuleID, ApproveStatus, NumberOfTickets, Message, UserStatus, RegistrationDate) " +
                "VALUES (@ArticleID, @RecurringID, @EventUserID, (SELECT ModuleID FROM Articles WHERE ArticleID = @ArticleID), @ApproveStatus, @NumberOfTickets, @Message, @UserStatus, @Now)",
                "@ArticleID", item.ArticleID, "@RecurringID", item.RecurringID, "@EventUserID", eventUserId, "@ApproveStatus", item.ApproveStatus,
                "@NumberOfTickets", item.NumberOfTickets, "@Message", item.Message ?? string.Empty, "@UserStatus", item.UserStatus, "@Now", DateTime.UtcNow);
        }

        /// <summary>Registers, approved with one ticket, every member of the role not yet registered; returns how many were added.</summary>
        public static int InsertUsersFromRoleToEventItems(int roleId, int articleId, int? recurringId)
        {
            // Counts only the new registrations. Members who are already registered return 0 from
            // AddRegistratedUserToEvent and are not counted.
            int added = 0;
            foreach (DataRow member in DataAccess.ExecuteTable("SELECT UserID FROM UserRoles WHERE RoleID = @RoleID", "@RoleID", roleId).Rows)
            {
                // Each member gets one ticket and is approved at once, with no message.
                EventUserItem item = new EventUserItem { ArticleID = articleId, RecurringID = recurringId, ApproveStatus = ApproveStatus.Approved, NumberOfTickets = 1, Message = string.Empty };
                added += AddRegistratedUserToEvent(Convert.ToInt32(member["UserID"]), item) > 0 ? 1 : 0;
            }
            return added;
        }

        /// <summary>
        /// Returns the event user linked to the portal account, creating one from the Users row if
        /// there is none yet.
        /// </summary>
        private static int EventUserForPortalUser(int userId)
        {
            // ExecuteScalar gives null when no row matches, so only an existing link returns here.
            object existing = DataAccess.ExecuteScalar("SELECT EventUserID FROM EventUsers WHERE DNNUserID = @UserID", "@UserID", userId);
            if (existing != null)
            {
                return Convert.ToInt32(existing);
            }
            // Copies the account's portal, name and e-mail, plus its UserProfile property named
            // "Telephone" as the phone. When no profile value exists, the subquery leaves the
            // phone NULL.
            return DataAccess.ExecuteInsert("INSERT INTO EventUsers (PortalID, DNNUserID, FirstName, LastName, Email, Phone) " +
                "SELECT u.PortalID, u.UserID, u.FirstName, u.LastName, u.Email, (SELECT PropertyValue FROM UserProfile WHERE UserID = u.UserID AND PropertyName = 'Telephone') FROM Users u WHERE u.UserID = @UserID",
                "@UserID", userId);
        }

        /// <summary>Stores the moderator's decision on an event user's registration.</summary>
        public static byte EventUserApproval(int articleId, int? recurringId, int eventUserId, int changedBy, ApproveStatus status)
        {
            // The UPDATE has no table alias, so "i." is removed from the shared filter; it becomes
            // "ArticleID = @ArticleID AND IFNULL(RecurringID, 0) = IFNULL(@RecurringID, 0)".
            // Returns the success code when a row changed, otherwise 0.
            return Result(DataAccess.ExecuteNonQuery("UPDATE EventUserItems SET ApproveStatus = @Status WHERE EventUserID = @EventUserID AND " + AttendeeWhereSql.Replace("i.", string.Empty),
                "@Status", status, "@EventUserID", eventUserId, "@ArticleID", articleId, "@RecurringID", recurringId));
        }

        /// <summary>
        /// Unregisters an event user: a kept registration is marked with the status and the date it
        /// was cancelled; otherwise the registration and its payment are removed.
        /// </summary>
        public static byte UnregisterEventUser(int articleId, int? recurringId, int eventUserId, int changedBy, IsDeletedStatus status, bool keepRegistration)
        {
            // 0 when the event user has no registration here. The statements below then match no
            // row, and Result gives 0.
            int id = GetRegistredUserToEventItemID(articleId, recurringId, eventUserId);
            if (!keepRegistration)
            {
                // The payment is deleted before the registration it belongs to.
                return Result(DataAccess.ExecuteNonQuery("DELETE FROM EventPayments WHERE EventUserItemID = @Id; DELETE FROM EventUserItems WHERE Id = @Id;", "@Id", id));
            }
            // The IsDeletedStatus value is stored in IsDeleted, and the cancellation date is the
            // current UTC time. The row then drops out of ticket counts, exports and recipient
            // lists, which all require IsDeleted = 0.
            return Result(DataAccess.ExecuteNonQuery("UPDATE EventUserItems SET IsDeleted = @Status, CancellationDate = @Now WHERE Id = @Id",
                "@Status", (byte)status, "@Now", DateTime.UtcNow, "@Id", id));
        }

        /// <summary>Removes an event user's registration and its payment.</summary>
        public static void DeleteUserEventRegistration(int articleId, int? recurringId, int eventUserId, int changedBy)
        {
            // Works like UnregisterEventUser without keepRegistration, but returns nothing. A
            // missing registration gives id 0 and deletes nothing.
            int id = GetRegistredUserToEventItemID(articleId, recurringId, eventUserId);
            DataAccess.ExecuteNonQuery("DELETE FROM EventPayments WHERE EventUserItemID = @Id; DELETE FROM EventUserItems WHERE Id = @Id;", "@Id", id);
        }

        private static byte Result(int rowsChanged)
        {
            // Turns a changed-row count into the byte Sylano.Response.Success, or 0 when no row
            // changed.
            return rowsChanged > 0 ? (byte)Sylano.Response.Success : (byte)0;
        }

        private static int? NullableInt(object value)
        {
            // Handles both null from ExecuteScalar (no row) and DBNull (a NULL column) as null,
            // and converts anything else with Convert.ToInt32.
            return value == null || value is DBNull ? (int?)null : Convert.ToInt32(value);
        }

        /// <summary>
        /// Used for both the settings query and the registration query; each of those selects these
        /// four columns. EventRegistrationRole and RegistrationCFtemplateID may be NULL.
        /// </summary>
        private static ArticleEvent ToArticleEvent(DataRow row)
        {
            return new ArticleEvent
            {
                EventType = Convert.ToInt32(row["EventType"]),
                PaymentEnabled = (bool)row["PaymentEnabled"],
                EventRegistrationRole = NullableInt(row["EventRegistrationRole"]),
                RegistrationCFtemplateID = NullableInt(row["RegistrationCFtemplateID"])
            };
        }

        /// <summary>
        /// Needs the EventUserItems columns as selected by "i.*". NumberOfTickets is converted to a
        /// short, so a stored value above 32767 throws an OverflowException.
        /// </summary>
        private static EventUserItem ToEventUserItem(DataRow row)
        {
            return new EventUserItem
            {
                Id = Convert.ToInt32(row["Id"]),
                ArticleID = Convert.ToInt32(row["ArticleID"]),
                RecurringID = NullableInt(row["RecurringID"]),
                EventUserID = Convert.ToInt32(row["EventUserID"]),
                ApproveStatus = (ApproveStatus)Convert.ToInt32(row["ApproveStatus"]),
                NumberOfTickets = Convert.ToInt16(row["NumberOfTickets"]),
                Message = row["Message"] as string,
                UserStatus = Convert.ToByte(row["UserStatus"])
            };
        }

        #endregion

        #region Payments

        public static EventPayment GetEventPayment(int registrationId)
        {
            // A registration has at most the one payment row read here; when there is none, null
            // is returned.
            DataTable table = DataAccess.ExecuteTable("SELECT * FROM EventPayments WHERE EventUserItemID = @Id", "@Id", registrationId);
            if (table.Rows.Count == 0)
            {
                return null;
            }
            DataRow row = table.Rows[0];
            string xml = row["PaymentXML"] as string;
            // NULL amounts become 0. InvoiceGUID is stored as text (see AddPaymentData) and parsed
            // back into a Guid, with Guid.Empty when it is NULL. PaymentXML that is empty gives
            // null, and otherwise must be well-formed XML or parsing throws.
            return new EventPayment
            {
                EventUserItemID = registrationId,
                InvoiceGUID = row["InvoiceGUID"] is DBNull ? Guid.Empty : new Guid(row["InvoiceGUID"].ToString()),
                SubTotal = row["SubTotal"] is DBNull ? 0 : (decimal)row["SubTotal"],
                Discount = row["Discount"] is DBNull ? 0 : (decimal)row["Discount"],
                TaxValue = row["TaxValue"] is DBNull ? 0 : (decimal)row["TaxValue"],
                EstimatedTotal = row["EstimatedTotal"] is DBNull ? 0 : (decimal)row["EstimatedTotal"],
                PaymentStatus = (payment_status)Convert.ToInt32(row["PaymentStatus"]),
                PaymentXML = string.IsNullOrEmpty(xml) ? null : XDocument.Parse(xml)
            };
        }

        public static bool AddPaymentData(EventPayment payment)
        {
            // INSERT OR REPLACE overwrites a row that collides on a unique or primary key instead
            // of failing. The Guid is stored as its text form, and the XML is stored unformatted.
            // Returns true when a row was written.
            return DataAccess.ExecuteNonQuery("INSERT OR REPLACE INTO EventPayments (EventUserItemID, InvoiceGUID, SubTotal, Discount, TaxValue, EstimatedTotal, PaymentStatus, PaymentXML) " +
                "VALUES (@Id, @Invoice, @SubTotal, @Discount, @TaxValue, @EstimatedTotal, @Status, @Xml)",
                "@Id", payment.EventUserItemID, "@Invoice", payment.InvoiceGUID.ToString(), "@SubTotal", payment.SubTotal, "@Discount", payment.Discount,
                "@TaxValue", payment.TaxValue, "@EstimatedTotal", payment.EstimatedTotal, "@Status", payment.PaymentStatus,
                "@Xml", payment.PaymentXML == null ? null : payment.PaymentXML.ToString(SaveOptions.DisableFormatting)) > 0;
        }

        public static bool UpdatePaymentStatusByRegistrationID(int registrationId, payment_status status)
        {
            // Returns false when the registration has no payment row; no row is created here.
            return DataAccess.ExecuteNonQuery("UPDATE EventPayments SET PaymentStatus = @Status WHERE EventUserItemID = @Id", "@Status", status, "@Id", registrationId) > 0;
        }

        public static void UpdateEventUserPaymentDetails(EventPayment payment)
        {
            // Changes only the amounts and the XML. The invoice id and payment status stay as
            // stored.
            DataAccess.ExecuteNonQuery("UPDATE EventPayments SET SubTotal = @SubTotal, Discount = @Discount, TaxValue = @TaxValue, EstimatedTotal = @EstimatedTotal, PaymentXML = @Xml WHERE EventUserItemID = @Id",
                "@SubTotal", payment.SubTotal, "@Discount", payment.Discount, "@TaxValue", payment.TaxValue, "@EstimatedTotal", payment.EstimatedTotal,
                "@Xml", payment.PaymentXML == null ? null : payment.PaymentXML.ToString(SaveOptions.DisableFormatting), "@Id", payment.EventUserItemID);
        }

        #endregion

        #region Scheduled mails

        private const string PostSettingsWhereSql =
            "p.PostType = @PostType AND ((@ArticleID IS NULL AND p.PortalID = @PortalID) OR (p.ArticleID = @ArticleID AND (@RecurringID IS NULL OR IFNULL(p.RecurringID, 0) = @RecurringID)))";

        /// <summary>One page of the postings of a type (0 invitations, 1 reminders): all of a portal's, or one event's (or occurrence's).</summary>
        public static DataTable GetPostSettings(int? portalId, int? articleId, int? recurringId, int postType, int startRowIndex, int maximumRows)
        {
            // Newest postings first. The Articles LEFT JOIN keeps portal-wide postings, whose
            // Title is then NULL. A maximumRows of 0 or less means no bound, as in the events
            // list.
            return DataAccess.ExecuteTable("SELECT p.Id, p.PostType, p.Name, p.ArticleID, p.RecurringID, a.Title, p.EmailSubject, p.SendType, p.SendIntervalValue, p.Finished, p.Active " +
                "FROM EventPostSettings p LEFT JOIN Articles a ON a.ArticleID = p.ArticleID WHERE " + PostSettingsWhereSql + " ORDER BY p.Id DESC LIMIT @Take OFFSET @Skip",
                "@PostType", postType, "@ArticleID", articleId, "@PortalID", portalId, "@RecurringID", recurringId, "@Take", maximumRows > 0 ? maximumRows : -1, "@Skip", startRowIndex);
        }

        public static int GetPostSettingsCount(int? portalId, int? articleId, int? recurringId, int postType)
        {
            // Uses the same filter and parameters as GetPostSettings, so the pager total matches
            // the listed rows.
            return Convert.ToInt32(DataAccess.ExecuteScalar("SELECT COUNT(*) FROM EventPostSettings p WHERE " + PostSettingsWhereSql,
                "@PostType", postType, "@ArticleID", articleId, "@PortalID", portalId, "@RecurringID", recurringId));
        }

        public static EventPostSettings GetEventPostSettings(int eventPostSettingsId)
        {
            // Returns null for an unknown id. SendIntervalValue may be NULL and maps to null.
            DataTable table = DataAccess.ExecuteTable("SELECT * FROM EventPostSettings WHERE Id = @Id", "@Id", eventPostSettingsId);
            if (table.Rows.Count == 0)
            {
                return null;
            }
            DataRow row = table.Rows[0];
            return new EventPostSettings
            {
                Id = eventPostSettingsId,
                PostType = Convert.ToInt32(row["PostType"]),
                Name = row["Name"] as string,
                SendToEventAtendees = (bool)row["SendToEventAtendees"],
                Active = (bool)row["Active"],
                EmailSubject = row["EmailSubject"] as string,
                Template = row["Template"] as string,
                SendType = Convert.ToInt32(row["SendType"]),
                SendIntervalValue = NullableInt(row["SendIntervalValue"])
            };
        }

        public static DataSet GetPostSettingsRoles(int eventPostSettingsId)
        {
            // Roles are ordered by name for display; the column aliases give the keys the callers
            // read.
            return DataAccess.ExecuteDataSet("SELECT r.RoleID AS RoleId, r.RoleName FROM EventPostSettingsRoles pr JOIN Roles r ON r.RoleID = pr.RoleID WHERE pr.EventPostSettingsID = @Id ORDER BY r.RoleName",
                "@Id", eventPostSettingsId);
        }

        public static DataSet GetPostSettingsUsers(int eventPostSettingsId)
        {
            // Users are ordered by display name, with their e-mail alongside.
            return DataAccess.ExecuteDataSet("SELECT u.UserID AS UserId, u.DisplayName, u.Email FROM EventPostSettingsUsers pu JOIN Users u ON u.UserID = pu.UserID WHERE pu.EventPostSettingsID = @Id ORDER BY u.DisplayName",
                "@Id", eventPostSettingsId);
        }

        /// <summary>Stores a new posting of an event (or occurrence, or the portal when articleId is 0) with its roles and users; returns its id.</summary>
        public static int AddEventPostSettings(int portalId, int articleId, int? recurringId, EventPostSettings settings, IEnumerable<int> roleIds, IEnumerable<int> userIds)
        {
            // An articleId of 0 is stored as NULL, making the posting portal-wide: the article
            // filter in GetPostSettings never matches it, and it has no StartDate in
            // GetDuePostSettings.
            int id = DataAccess.ExecuteInsert("INSERT INTO EventPostSettings (PortalID, ArticleID, RecurringID, PostType, Name, EmailSubject, Template, Active, SendToEventAtendees, SendType, SendIntervalValue) " +
                "VALUES (@PortalID, @ArticleID, @RecurringID, @PostType, @Name, @EmailSubject, @Template, @Active, @SendToEventAtendees, @SendType, @SendIntervalValue)",
                "@PortalID", portalId, "@ArticleID", articleId == 0 ? (int?)null : articleId, "@RecurringID", recurringId, "@PostType", settings.PostType,
                "@Name", settings.Name, "@EmailSubject", settings.EmailSubject, "@Template", settings.Template, "@Active", settings.Active,
                "@SendToEventAtendees", settings.SendToEventAtendees, "@SendType", settings.SendType, "@SendIntervalValue", settings.SendIntervalValue);
            // Recipients are written after the insert because they need the new posting's id.
            SavePostSettingsRecipients(id, roleIds, userIds);
            return id;
        }

        /// <summary>Updates a posting and replaces its roles and users.</summary>
        public static void UpdateEventPostSettings(EventPostSettings settings, IEnumerable<int> roleIds, IEnumerable<int> userIds)
        {
            // PostType, the portal and the event stay as they were created, and Finished is not
            // reset here.
            DataAccess.ExecuteNonQuery("UPDATE EventPostSettings SET Name = @Name, EmailSubject = @EmailSubject, Template = @Template, Active = @Active, " +
                "SendToEventAtendees = @SendToEventAtendees, SendType = @SendType, SendIntervalValue = @SendIntervalValue WHERE Id = @Id",
                "@Name", settings.Name, "@EmailSubject", settings.EmailSubject, "@Template", settings.Template, "@Active", settings.Active,
                "@SendToEventAtendees", settings.SendToEventAtendees, "@SendType", settings.SendType, "@SendIntervalValue", settings.SendIntervalValue, "@Id", settings.Id);
            // The posting's roles and users are replaced, not merged.
            SavePostSettingsRecipients(settings.Id, roleIds, userIds);
        }

        private static void SavePostSettingsRecipients(int eventPostSettingsId, IEnumerable<int> roleIds, IEnumerable<int> userIds)
        {
            // Every role and user of the posting is removed first, then the given ones are
            // inserted. Empty sequences therefore clear the recipients, and both sequences must be
            // non-null.
            DataAccess.ExecuteNonQuery("DELETE FROM EventPostSettingsRoles WHERE EventPostSettingsID = @Id; DELETE FROM EventPostSettingsUsers WHERE EventPostSettingsID = @Id", "@Id", eventPostSettingsId);
            // One INSERT per id; repeated ids are inserted repeatedly.
            foreach (int roleId in roleIds)
            {
                DataAccess.ExecuteNonQuery("INSERT INTO EventPostSettingsRoles (EventPostSettingsID, RoleID) VALUES (@Id, @RoleID)", "@Id", eventPostSettingsId, "@RoleID", roleId);
            }
            foreach (int userId in userIds)
            {
                DataAccess.ExecuteNonQuery("INSERT INTO EventPostSettingsUsers (EventPostSettingsID, UserID) VALUES (@Id, @UserID)", "@Id", eventPostSettingsId, "@UserID", userId);
            }
        }

        /// <summary>
        /// The active, unfinished postings whose time has come: at once (SendType 0), or SendIntervalValue
        /// minutes before the start of their event or occurrence. Each row has the event's Title and StartDate.
        /// </summary>
        public static IEnumerable<DataRow> GetDuePostSettings(DateTime now)
        {
            // Due-ness is judged in memory after reading every active, unfinished posting.
            // StartDate is the occurrence's when the posting names one, otherwise the event's. For
            // example, a start of 18:00 with an interval of 60 is due from 17:00 on, and a NULL
            // interval counts as 0. Postings with no start date are due only with SendType 0.
            // ToList runs the query once, so the result can be enumerated again.
            return DataAccess.ExecuteTable("SELECT p.*, a.Title, IFNULL(r.StartDate, e.StartDate) AS StartDate FROM EventPostSettings p LEFT JOIN Articles a ON a.ArticleID = p.ArticleID " +
                "LEFT JOIN ArticleEvents e ON e.ArticleID = p.ArticleID LEFT JOIN EventRecurrences r ON r.RecurringID = p.RecurringID WHERE p.Active = 1 AND p.Finished = 0 ORDER BY p.Id").Rows.Cast<DataRow>()
                .Where(p => Convert.ToInt32(p["SendType"]) == 0 || (!(p["StartDate"] is DBNull) && Convert.ToDateTime(p["StartDate"], CultureInfo.InvariantCulture).AddMinutes(-Convert.ToInt32(p["SendIntervalValue"] is DBNull ? 0 : p["SendIntervalValue"])) <= now))
                .ToList();
        }

        /// <summary>
        /// Who gets a posting, one row per address (FirstName, LastName, Email, NumberOfTickets): with
        /// SendToEventAtendees the approved, not unregistered attendees of its event (or occurrence), then
        /// the members of its roles and its users.
        /// </summary>
        public static IEnumerable<DataRow> GetPostSettingsRecipients(int eventPostSettingsId)
        {
            // Attendees need an approved (1), not-deleted registration. A posting without
            // RecurringID reaches attendees of all its event's occurrences. Rows without an e-mail
            // are dropped, and addresses are compared in lower case with the first row kept. A
            // person who is both an attendee and a role member therefore gets one row.
            return DataAccess.ExecuteTable(
                "SELECT eu.FirstName, eu.LastName, eu.Email, i.NumberOfTickets FROM EventPostSettings p JOIN EventUserItems i ON i.ArticleID = p.ArticleID AND (p.RecurringID IS NULL OR i.RecurringID = p.RecurringID) " +
                "JOIN EventUsers eu ON eu.EventUserID = i.EventUserID WHERE p.Id = @Id AND p.SendToEventAtendees = 1 AND i.ApproveStatus = 1 AND i.IsDeleted = 0 " +
                "UNION ALL SELECT u.FirstName, u.LastName, u.Email, NULL FROM EventPostSettingsRoles pr JOIN UserRoles ur ON ur.RoleID = pr.RoleID JOIN Users u ON u.UserID = ur.UserID WHERE pr.EventPostSettingsID = @Id " +
                "UNION ALL SELECT u.FirstName, u.LastName, u.Email, NULL FROM EventPostSettingsUsers pu JOIN Users u ON u.UserID = pu.UserID WHERE pu.EventPostSettingsID = @Id", "@Id", eventPostSettingsId)
                .Rows.Cast<DataRow>().Where(r => !string.IsNullOrEmpty(r["Email"] as string)).GroupBy(r => ((string)r["Email"]).ToLowerInvariant()).Select(g => g.First()).ToList();
        }

        public static void SetPostSettingsFinished(int eventPostSettingsId)
        {
            // Once marked finished, GetDuePostSettings no longer returns the posting.
            DataAccess.ExecuteNonQuery("UPDATE EventPostSettings SET Finished = 1 WHERE Id = @Id", "@Id", eventPostSettingsId);
        }

        #endregion

        #region Taxes and mail categories

        public static DataSet GetPortalEventTaxes(int portalId)
        {
            // Taxes are ordered by country and then region for display.
            return DataAccess.ExecuteDataSet("SELECT Country, Region, TaxRate FROM PortalEventTaxes WHERE PortalID = @PortalID ORDER BY Country, Region", "@PortalID", portalId);
        }

        public static void InsertEventTaxToPortal(int portalId, string country, string region, decimal taxRate)
        {
            // A null region is stored as an empty string, the same as DeletePortalEventTaxe
            // compares against. INSERT OR REPLACE overwrites a row that collides on a unique key
            // instead of failing.
            DataAccess.ExecuteNonQuery("INSERT OR REPLACE INTO PortalEventTaxes (PortalID, Country, Region, TaxRate) VALUES (@PortalID, @Country, @Region, @TaxRate)",
                "@PortalID", portalId, "@Country", country, "@Region", region ?? string.Empty, "@TaxRate", taxRate);
        }

        public static void DeletePortalEventTaxe(int portalId, string country, string region)
        {
            // Turning a null region into an empty string matches the row InsertEventTaxToPortal
            // stored for a null region.
            DataAccess.ExecuteNonQuery("DELETE FROM PortalEventTaxes WHERE PortalID = @PortalID AND Country = @Country AND Region = @Region",
                "@PortalID", portalId, "@Country", country, "@Region", region ?? string.Empty);
        }

        public static void DeletePostCategories(int portalId)
        {
            // Clears all of the portal's category mappings, so a full set can be written again
            // with InsertPortalPostCategory.
            DataAccess.ExecuteNonQuery("DELETE FROM PortalPostCategories WHERE PortalID = @PortalID", "@PortalID", portalId);
        }

        public static void InsertPortalPostCategory(int portalId, int categoryId, int categoryValue, int parentCategoryId)
        {
            // A plain INSERT. Replacing a portal's mappings means calling DeletePostCategories
            // first.
            DataAccess.ExecuteNonQuery("INSERT INTO PortalPostCategories (PortalID, CategoryID, CategoryValue, ParentCategoryID) VALUES (@PortalID, @CategoryID, @Value, @ParentID)",
                "@PortalID", portalId, "@CategoryID", categoryId, "@Value", categoryValue, "@ParentID", parentCategoryId);
        }

        /// <summary>
        /// The portal's category mappings. The e-mail settings view reads each row's category id and
        /// its place to open ("ParentCategoryID|CategoryValue", as the category's drop-down values
        /// are) under the hidden names 5046 and 5070.
        /// </summary>
        public static DataSet GetPortalPostCategories(int portalId)
        {
            // The two extra columns take their aliases from StringLookup.XTeXSOS9RL. The "||"
            // operator joins text, so ParentCategoryID 4 and CategoryValue 9 give "4|9".
            return DataAccess.ExecuteDataSet("SELECT CategoryID, CategoryValue, ParentCategoryID, CategoryID AS " + StringResources.StringLookup.XTeXSOS9RL(5046) +
                ", ParentCategoryID || '|' || CategoryValue AS " + StringResources.StringLookup.XTeXSOS9RL(5070) + " FROM PortalPostCategories WHERE PortalID = @PortalID", "@PortalID", portalId);
        }

        #endregion

    }
}
