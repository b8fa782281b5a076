using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using EvriRen.Modules.LanraVexnews.Library;
using EvriRen.Modules.LanraVexNews.Events;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Security.Roles;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;

namespace EvriRen.Modules.LanraVexNews {
    public partial class EventManager : AdminModuleBase {
        /// <summary>
        /// Attempts to load the previously stored filter information from cookies
        /// </summary>
        /// <param name="fromRequest">Whether to read the cookie from the request (true) or from the response (false)</param>
        /// <returns>True if the values were valid and the filters were loaded, false if not</returns>
        private bool RestoreFiltersFromCookie(bool fromRequest) {
            bool cookiesRead = false;
            bool filterSettings = false;
            HttpCookie userSettings;

            if (fromRequest) {
                // The cookie name includes the user id, so each user on the same browser has a
                // separate cookie. Reading from the response picks up a value set earlier in the
                // same request that has not yet reached the client.
                userSettings = HttpContext.Current.Request.Cookies.Get(ArticleConstants.CookieKey + UserId.ToString() + ArticleConstants.ArticleFilterSuffix);
            } else {
                userSettings = HttpContext.Current.Response.Cookies.Get(ArticleConstants.CookieKey + UserId.ToString() + ArticleConstants.ArticleFilterSuffix);
            }

            if (userSettings != null) {
                // Decode the filters and order strings, if possible
                string encodedFilters = string.Empty;
                string encodedOrder = string.Empty;
                try {
                    // A value that fails to decode or decrypt leaves the string empty instead of
                    // throwing; an empty string then splits into no pairs, which is the same as
                    // having no stored state.
                    encodedFilters = Decrypt(HttpUtility.UrlDecode(userSettings.Values[ArticleConstants.ArticleFilterKey]), true);
                } catch { } try {
                    encodedOrder = Decrypt(HttpUtility.UrlDecode(userSettings.Values[ArticleConstants.ArticleOrderKey]), true);
                } catch {

                }

                // Organize the default filter values
                string filterCategories = string.Empty;
                // Before any cookie value is read, the author filter defaults to the current
                // user's id when the module limits users to their own articles and the user is
                // neither a superuser nor an administrator; otherwise it is empty. The branches
                // below may replace it only for superusers and administrators in that mode.
                string filterGroupOrAuthors = ModuleSettings().UserCanEditOnlyTheirArticles ? ((UserInfo.IsSuperUser || UserInfo.IsInRole(PortalSettings.AdministratorRoleName)) ? string.Empty : UserId.ToString()) : string.Empty;
                string filterPublishStates = string.Empty;
                string filterOtherSetting = string.Empty;
                string filterOtherSetting2 = string.Empty;
                string filterPermissionsByEvent = string.Empty;
                string filterFeaturedStates = string.Empty;
                string filterPayedStates = string.Empty;
                string filterGridColumns = string.Empty;
                string orderByDirection = string.Empty;
                string orderBySecond = string.Empty;
                string orderByDirectionSecond = string.Empty;
                string articleFilterColumns = string.Empty;
                string articleFilterColumnsSecond = string.Empty;
                DateTime filterStartDate = DateTime.UtcNow;
                string filterGroups = string.Empty;
                int numberOfRows = 10;
                int currentPage = 0;

                // Create a dictionary of passed filters
                string[] filterPairs = encodedFilters.Split((EventConstants.FilterDelimiter).ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                string[] orderPairs = encodedOrder.Split((EventConstants.FilterDelimiter).ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                // The filter cookie value takes priority. When it has pairs, the order pairs are
                // read only inside this branch; the else-if below handles a cookie that holds only
                // order and paging state.
                if (filterPairs.Length > 0) {
                    Dictionary<string, string> filters = new Dictionary<string, string>();
                    string[] splitFilterPairs = new string[2] { string.Empty, string.Empty };
                    foreach (var pair in filterPairs) {
                        // Split the pair of filter type and value
                        splitFilterPairs = pair.Split((EventConstants.FilterTypeDelimiter).ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                        // Dictionary.Add throws on a duplicate key, so a filter string that
                        // repeats a filter type throws out of this method instead of keeping
                        // either value.
                        filters.Add(splitFilterPairs[0], splitFilterPairs[1]);
                    }

                    // Check for a user id first, if it does not match then we do not want to read in the rest of the filters
                    if (filters.ContainsKey(EventConstants.FilterUserId)) {
                        // The user id stored in the cookie is the gate for everything else, so
                        // saved state from another account on the same browser is never applied
                        // and is cleared instead.
                        int storedUserId = 0;
                        if (int.TryParse(filters[EventConstants.FilterUserId], out storedUserId)) {
                            // If the current logged in user is the same user that had state stored before read on, otherwise ignore the rest of the filters
                            if (UserId == storedUserId) {
                                #region Category Check
                                // Check for a category filter
                                if (filters.ContainsKey(EventConstants.FilterCategory)) {
                                    int storedCategoryId = 0;
                                    if (int.TryParse(filters[EventConstants.FilterCategory], out storedCategoryId)) {
                                        // The category is an int at this point, set the filter if the dropdown contains it
                                        cbFilterByCategory.Checked = true;
                                        UpdateCategoryFilter();
                                        if (ddlFilterCategorySelect.Items.FindByValue(storedCategoryId.ToString()) != null) {
                                            // The id is valid, set the dropdown, update our filter return, and denote that filters are being modified
                                            ddlFilterCategorySelect.SelectedValue = storedCategoryId.ToString();
                                            filterSettings = true;
                                            filterCategories = storedCategoryId.ToString();
                                            this.HasActiveFilters = true;
                                        } else {
                                            // The id is not valid, so remove filters
                                            cbFilterByCategory.Checked = false;
                                            UpdateCategoryFilter();
                                        }
                                    }
                                }
                                #endregion
                                #region Author Check
                                // Check for an author filter (group filter, or author filter)
                                if (filters.ContainsKey(EventConstants.FilterGroupOrAuthor)) {
                                    int storedAuthorId = 0;
                                    string[] userGroupArray = filters[EventConstants.FilterGroupOrAuthor].Split((NewsConstants.FilterValueDelimiter).ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                                    // The author is converted to an integer below, and is a specific user or role
                                    if (userGroupArray.Length == 2) {
                                        if (userGroupArray[0] == NewsConstants.FilterValueUser) {
                                            if (ModuleSettings().UserCanEditOnlyTheirArticles) {
                                                if (UserInfo.IsSuperUser || UserInfo.IsInRole(PortalSettings.AdministratorRoleName)) {
                                                    // There is a specific author or group, and it is a specific user
                                                    if (int.TryParse(userGroupArray[1], out storedAuthorId)) {
                                                        // The author is valid, need to check if it is in the list, and if it is set the internal variables
                                                        cbFilterByGroupOrAuthor.Checked = true;
                                                        UpdateGroupOrAuthorFilter();
                                                        if (ddlFilterByGroupOrAuthor.Items.FindByValue(EventConstants.FilterValueUser + storedAuthorId.ToString()) != null) {
                                                            // The id is valid, set the dropdown, update our filter return, and denote that filters are being modified
                                                            filterSettings = true;
                                                            ddlFilterByGroupOrAuthor.SelectedValue = EventConstants.FilterValueUser + storedAuthorId.ToString();
                                                            // A user selection sets the author filter and leaves
                                                            // the group filter empty, while a role selection
                                                            // below sets the group filter and clears the author
                                                            // filter, so only one of them is ever passed to the
                                                            // query from this block.
                                                            filterGroupOrAuthors = storedAuthorId.ToString();
                                                            this.HasActiveFilters = true;
                                                        }
                                                    }
                                                } else {
                                                    // Users limited to their own articles only see their own
                                                    filterGroupOrAuthors = UserId.ToString();
                                                }
                                            } else if (int.TryParse(userGroupArray[1], out storedAuthorId)) {
                                                // The author is valid, need to check if it is in the list, and if it is set the internal variables
                                                cbFilterByGroupOrAuthor.Checked = true;
                                                UpdateGroupOrAuthorFilter();
                                                if (ddlFilterByGroupOrAuthor.Items.FindByValue(EventConstants.FilterValueUser + storedAuthorId.ToString()) != null) {
                                                    // The id is valid, set the dropdown, update our filter return, and denote that filters are being modified
                                                    filterSettings = true;
                                                    ddlFilterByGroupOrAuthor.SelectedValue = EventConstants.FilterValueUser + storedAuthorId.ToString();
                                                    filterGroupOrAuthors = storedAuthorId.ToString();
                                                    this.HasActiveFilters = true;
                                                }
                                            }
                                        } else if (userGroupArray[0] == NewsConstants.FilterValueRole) {
                                            if (ModuleSettings().UserCanEditOnlyTheirArticles) {
                                                if (UserInfo.IsSuperUser || UserInfo.IsInRole(PortalSettings.AdministratorRoleName)) {
                                                    // There is a specific author or group, and it is not a specific user (group or online only)
                                                    if (int.TryParse(userGroupArray[1], out storedAuthorId)) {
                                                        // The group is valid, need to check if it is in the list, and if it is set the internal variables
                                                        cbFilterByGroupOrAuthor.Checked = true;
                                                        UpdateGroupOrAuthorFilter();
                                                        if (ddlFilterByGroupOrAuthor.Items.FindByValue(EventConstants.FilterValueGroup + storedAuthorId.ToString()) != null) {
                                                            // The id is valid, set the dropdown, update our filter return, and denote that filters are being modified
                                                            filterSettings = true;
                                                            ddlFilterByGroupOrAuthor.SelectedValue = EventConstants.FilterValueGroup + storedAuthorId.ToString();
                                                            filterGroups = storedAuthorId.ToString();
                                                            filterGroupOrAuthors = string.Empty;
                                                            this.HasActiveFilters = true;
                                                        }
                                                    }
                                                } else {
                                                    // Users limited to their own articles only see their own
                                                    filterGroupOrAuthors = UserId.ToString();
                                                }
                                            } else {
                                                // The group is a role id
                                                if (int.TryParse(userGroupArray[1], out storedAuthorId)) {
                                                    // The group is valid, need to check if it is in the list, and if it is set the internal variables
                                                    cbFilterByGroupOrAuthor.Checked = true;
                                                    UpdateGroupOrAuthorFilter();
                                                    if (ddlFilterByGroupOrAuthor.Items.FindByValue(EventConstants.FilterValueGroup + storedAuthorId.ToString()) != null) {
                                                        // The id is valid, set the dropdown, update our filter return, and denote that filters are being modified
                                                        filterSettings = true;
                                                        ddlFilterByGroupOrAuthor.SelectedValue = EventConstants.FilterValueGroup + storedAuthorId.ToString();
                                                        filterGroups = storedAuthorId.ToString();
                                                        filterGroupOrAuthors = string.Empty;
                                                        this.HasActiveFilters = true;
                                                    }
                                                }
                                            }
                                        }
                                    }

                                }
                                #endregion
                                #region Publish State Check
                                // Check for a publish state filter
                                if (filters.ContainsKey(EventConstants.FilterPublished)) {
                                    bool storedPublishState = false;
                                    if (bool.TryParse(filters[EventConstants.FilterPublished], out storedPublishState)) {
                                        // The value is a bool if tryparse was successful, so check for its existance in the dropdown, set if possible
                                        if (ddlFilterByPublish.Items.FindByValue(storedPublishState.ToString()) != null) {
                                            // The id is valid, set the dropdown, update our filter return, and denote that filters are being modified
                                            ddlFilterByPublish.SelectedValue = storedPublishState.ToString();
                                            filterSettings = true;
                                            cbFilterByPublish.Checked = true;
                                            UpdatePublishFilter();
                                            filterPublishStates = storedPublishState.ToString();
                                            this.HasActiveFilters = true;
                                        }
                                    }
                                }
                                #endregion
                                #region Permissions State Check
                                // Check for a permissions state filter
                                if (filters.ContainsKey(EventConstants.FilterPermissionsState)) {
                                    bool storedPermissionsState = false;
                                    if (bool.TryParse(filters[EventConstants.FilterPermissionsState], out storedPermissionsState)) {
                                        // The value is a bool if tryparse was successful, so check for its existance in the dropdown, set if possible
                                        if (ddlFilterByPermissionsByArticle.Items.FindByValue((filters[EventConstants.FilterPermissionsState]).ToString()) != null) {
                                            // The id is valid, set the dropdown, update our filter return, and denote that filters are being modified
                                            filterSettings = true;
                                            cbFilterByPermissionsByArticle.Checked = true;
                                            UpdatePermissionsByArticleFilter();
                                            ddlFilterByPermissionsByArticle.SelectedValue = filters[EventConstants.FilterPermissionsState].ToString();
                                            filterPermissionsByEvent = filters[EventConstants.FilterPermissionsState].ToString();
                                            this.HasActiveFilters = true;
                                        }
                                    }
                                }
                                #endregion
                                #region Featured State Check
                                // Check for a featured state filter
                                if (filters.ContainsKey(EventConstants.FilterIsFeatured)) {
                                    bool storedFeaturedState = false;
                                    if (bool.TryParse(filters[EventConstants.FilterIsFeatured], out storedFeaturedState)) {
                                        // The value is a bool if tryparse was successful, so check for its existance in the dropdown, set if possible
                                        if (ddlFilterByFeatured.Items.FindByValue(storedFeaturedState.ToString()) != null) {
                                            // The id is valid, set the dropdown, update our filter return, and denote that filters are being modified
                                            ddlFilterByFeatured.SelectedValue = storedFeaturedState.ToString();
                                            filterSettings = true;
                                            cbFilterByFeatured.Checked = true;
                                            UpdateFeaturedFilter();
                                            filterFeaturedStates = storedFeaturedState.ToString();
                                            this.HasActiveFilters = true;
                                        }
                                    }
                                }
                                #endregion
                                #region Payed State Check
                                // Check for a payed state filter
                                if (filters.ContainsKey(EventConstants.FilterIsPayed)) {
                                    bool storedPayedState = false;
                                    if (bool.TryParse(filters[EventConstants.FilterIsPayed], out storedPayedState)) {
                                        // The value is a bool if tryparse was successful, so check for its existance in the dropdown, set if possible
                                        if (ddlFilterByPayed.Items.FindByValue(storedPayedState.ToString()) != null) {
                                            // The id is valid, set the dropdown, update our filter return, and denote that filters are being modified
                                            ddlFilterByPayed.SelectedValue = storedPayedState.ToString();
                                            filterSettings = true;
                                            cbFilterByPayed.Checked = true;
                                            UpdatePayedFilter();
                                            filterPayedStates = storedPayedState.ToString();
                                            this.HasActiveFilters = true;
                                        }
                                    }
                                }
                                #endregion
                                #region Order By Columns Check
                                // Check for an order by column
                                if (filters.ContainsKey(EventConstants.FilterGridColumns)) {
                                    // The stored column name is kept in filterGridColumns even
                                    // when it is not a dropdown item; only articleFilterColumns,
                                    // built below, is passed to the query.
                                    filterGridColumns = filters[EventConstants.FilterGridColumns];
                                    // If the value is in the dropdown, update our filter return and denote that filters are being modified
                                    if (ddlOrderBy.Items.FindByValue(filterGridColumns) != null) {
                                        // The id is valid, set the dropdown, update our filter return, and denote that filters are being modified
                                        ddlOrderBy.SelectedValue = filterGridColumns;

                                        // An order needs to be present for an order by to be valid
                                        if (filters.ContainsKey(EventConstants.FilterBoolOrder)) {
                                            orderByDirection = filters[EventConstants.FilterBoolOrder];

                                            if (ddlOrderType.Items.FindByValue(orderByDirection) != null) {
                                                ddlOrderType.SelectedValue = orderByDirection;
                                                // The sort is joined as column, direction delimiter,
                                                // direction; a column with no valid direction adds
                                                // no sort at all.
                                                articleFilterColumns = filterGridColumns + ArticleConstants.FilterOrderDirectionDelimiter + orderByDirection;
                                                filterSettings = true;
                                            }
                                        }
                                    }
                                }
                                #endregion
                                #region Order By Columns 2nd Check
                                // Check for an order by column
                                if (filters.ContainsKey(EventConstants.FilterGridColumns2nd)) {
                                    orderBySecond = filters[EventConstants.FilterGridColumns2nd];
                                    // If the value is in the dropdown, update our filter return and denote that filters are being modified
                                    if (ddlOrderBySecond.Items.FindByValue(orderBySecond) != null) {
                                        // The id is valid, set the dropdown, update our filter return, and denote that filters are being modified
                                        ddlOrderBySecond.SelectedValue = orderBySecond;

                                        // An order needs to be present for an order by to be valid
                                        if (filters.ContainsKey(EventConstants.FilterBoolOrder2nd)) {
                                            orderByDirectionSecond = filters[EventConstants.FilterBoolOrder2nd];

                                            if (ddlOrderTypeSecond.Items.FindByValue(orderByDirectionSecond) != null) {
                                                ddlOrderTypeSecond.SelectedValue = orderByDirectionSecond;
                                                // The secondary sort is joined the same way as
                                                // the first: column, direction delimiter, direction.
                                                articleFilterColumnsSecond = orderBySecond + ArticleConstants.FilterOrderDirectionDelimiter + orderByDirectionSecond;
                                                filterSettings = true;
                                            }
                                        }
                                    }
                                }
                                #endregion
                                #region Start Date Check
                                // Retrieve the start date
                                if (filters.ContainsKey(EventConstants.FilterStartDate)) {
                                    DateTime filterStartDateParsed = DateTime.UtcNow;
                                    // The stored text is treated as UTC: the unconverted value
                                    // goes to the query and only the text box shows the portal
                                    // time. The date counts as an active filter but does not set
                                    // filterSettings, so on its own it does not open the filter
                                    // panel.
                                    if (DateTime.TryParse(filters[EventConstants.FilterStartDate], out filterStartDateParsed)) {
                                        // The value is a valid date, store it and show it in the portal's time zone
                                        filterStartDate = filterStartDateParsed;
                                        filterStartDateParsed = TimeZoneInfo.ConvertTimeFromUtc(filterStartDateParsed, PortalSettings.TimeZone);
                                        tbxFilterStartDate.Text = filterStartDateParsed.ToShortDateString();
                                        this.HasActiveFilters = true;
                                    }
                                }
                                #endregion
                                // Toggle the filter panel if needed
                                SetFilterVisible(true);

                                // Read in the order pairs
                                if (orderPairs.Length > 0) {
                                    // The same dictionary is reused for the order pairs; clearing
                                    // it first stops filter keys from clashing with order keys in
                                    // Add below.
                                    filters.Clear();
                                    foreach (var pair in orderPairs) {
                                        // Split the pair of filter type and value
                                        splitFilterPairs = pair.Split((EventConstants.FilterTypeDelimiter).ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                                        filters.Add(splitFilterPairs[0], splitFilterPairs[1]);
                                    }

                                    #region Event Identifier Check
                                    if (filters.ContainsKey(EventConstants.OrderListArticleIDKey)) {
                                        int articleID = 0;
                                        if (int.TryParse(filters[EventConstants.OrderListArticleIDKey], out articleID)) {
                                            EventIdentifier id = new EventIdentifier();
                                            id.ArticleID = articleID;
                                            // Check for recurring id
                                            if (filters.ContainsKey(EventConstants.OrderListRecurringIDKey)) {
                                                // articleID is reused as the out variable for the
                                                // recurring id; a failed parse leaves RecurringID
                                                // unset while ArticleID keeps the value already
                                                // copied.
                                                if (int.TryParse(filters[EventConstants.OrderListRecurringIDKey], out articleID)) {
                                                    id.RecurringID = articleID;
                                                }
                                            }
                                            // The current event is set before the query is
                                            // configured, even if the query later fails.
                                            SetCurrentEventId(id);
                                        }
                                    }
                                    #endregion
                                    #region Page Size Check
                                    // Check for a page size change (rows as well)
                                    if (filters.ContainsKey(EventConstants.OrderListPageSizeKey)) {
                                        // A failed parse sets numberOfRows to 0, which makes the
                                        // query take zero rows from an offset of zero. A parsed
                                        // size that is not a dropdown item is still used for the
                                        // query while the dropdown keeps its old selection.
                                        if (int.TryParse(filters[EventConstants.OrderListPageSizeKey], out numberOfRows)) {
                                            // Check if the numberOfRows is valid in the dropdown, and set it it is
                                            if (ddlEventListNumberOfRows.Items.FindByValue(numberOfRows.ToString()) != null) {
                                                ddlEventListNumberOfRows.SelectedValue = numberOfRows.ToString();
                                            }
                                        }
                                    }
                                    #endregion
                                    #region Current Page Check
                                    // Check for a page index
                                    if (filters.ContainsKey(EventConstants.OrderListCurrentPageIndex)) {
                                        // A failed parse leaves currentPage at 0. Negative values
                                        // are not rejected and would give a negative skip count.
                                        int.TryParse(filters[EventConstants.OrderListCurrentPageIndex], out currentPage);
                                    }
                                    #endregion
                                }

                                // If there is are filters present then assure that the field denoting filters are present is enabled
                                if (filterSettings) {
                                    hlArticleFilterToggle.CssClass = NewsConstants.ToggleHeaderActive;
                                    pnlArticleFilterSettings.Style.Add(HtmlTextWriterStyle.Display, NewsConstants.DisplayBlock);
                                }

                                // If no sort has been denoted (somehow) set the sort by the newest item
                                if ((string.IsNullOrEmpty(articleFilterColumns)) && (string.IsNullOrEmpty(articleFilterColumnsSecond))) {
                                    articleFilterColumns = EventConstants.FilterNewestEvents;
                                }

                                // Attempt to load in the articles
                                try {
                                    // The skip count is page index times page size, so page 3 with
                                    // 10 rows skips 30 rows. This call runs before PageIndex is
                                    // set below, so the query is configured with the stored page,
                                    // not the one the grid may fall back to.
                                    ConfigureArticleQuery(filterCategories, filterGroupOrAuthors, filterGroups, articleFilterColumns, articleFilterColumnsSecond, filterFeaturedStates, filterPayedStates, filterPublishStates, filterOtherSetting, filterOtherSetting2, filterPermissionsByEvent, (currentPage * numberOfRows), numberOfRows, true, filterStartDate);
                                    // The method returns true only when the query was configured
                                    // without throwing; any exception from ConfigureArticleQuery
                                    // is swallowed and leaves the result false, even though
                                    // controls above may already have been changed.
                                    cookiesRead = true;
                                } catch { }

                                // Parse to ensure the index is valid and attempt to set the page index
                                if (gvArticleList.PageCount > currentPage) {
                                    gvArticleList.PageIndex = currentPage;
                                } else if (gvArticleList.PageCount == currentPage) {
                                    gvArticleList.PageIndex = (currentPage - 1);
                                }
                            } else {
                                // The stored user doesnt match
                                ClearListStateCookie();
                            }
                        } else {
                            // The stored user is not an integer
                            ClearListStateCookie();
                        }
                    } else {
                        // No user is in the cookie, kick out
                        ClearListStateCookie();
                    }
                } else if (orderPairs.Length > 0) {
                    // In this branch no filter values were restored, so every filter argument
                    // below keeps its default; that includes the restricted-user author default
                    // and a start date of the current UTC time.
                    Dictionary<string, string> filters = new Dictionary<string, string>();
                    string[] splitFilterPairs = new string[2] { string.Empty, string.Empty };
                    // Read in the order pairs
                    filters.Clear();
                    foreach (var pair in orderPairs) {
                        // Split the pair of filter type and value
                        splitFilterPairs = pair.Split((EventConstants.FilterTypeDelimiter).ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                        // The same parsing rules as above apply: a pair that does not split into
                        // two non-empty parts, or a repeated key, throws out of the method.
                        filters.Add(splitFilterPairs[0], splitFilterPairs[1]);
                    }

                    // Check for a user id first, if it does not match then we do not want to read in the rest of the filters
                    if (filters.ContainsKey(EventConstants.FilterUserId)) {
                        int storedUserId = 0;
                        if (int.TryParse(filters[EventConstants.FilterUserId], out storedUserId)) {
                            // If the current logged in user is the same user that had state stored before read on, otherwise ignore the rest of the filters
                            if (UserId == storedUserId) {
                                #region Event Identifier Check
                                if (filters.ContainsKey(EventConstants.OrderListArticleIDKey)) {
                                    int articleID = 0;
                                    if (int.TryParse(filters[EventConstants.OrderListArticleIDKey], out articleID)) {
                                        EventIdentifier id = new EventIdentifier();
                                        id.ArticleID = articleID;
                                        // Check for recurring id
                                        if (filters.ContainsKey(EventConstants.OrderListRecurringIDKey)) {
                                            if (int.TryParse(filters[EventConstants.OrderListRecurringIDKey], out articleID)) {
                                                id.RecurringID = articleID;
                                            }
                                        }
                                        SetCurrentEventId(id);
                                    }
                                }
                                #endregion
                                #region Page Size Check
                                // Check for a page size change (rows as well)
                                if (filters.ContainsKey(EventConstants.OrderListPageSizeKey)) {
                                    if (int.TryParse(filters[EventConstants.OrderListPageSizeKey], out numberOfRows)) {
                                        // Check if the numberOfRows is valid in the dropdown, and set it it is
                                        if (ddlEventListNumberOfRows.Items.FindByValue(numberOfRows.ToString()) != null) {
                                            ddlEventListNumberOfRows.SelectedValue = numberOfRows.ToString();
                                        }
                                    }
                                }
                                #endregion
                                #region Current Page Check
                                // Check for a page index
                                if (filters.ContainsKey(EventConstants.OrderListCurrentPageIndex)) {
                                    int.TryParse(filters[EventConstants.OrderListCurrentPageIndex], out currentPage);
                                }
                                #endregion

                                // If no sort has been denoted (somehow) set the sort by the newest item
                                if (string.IsNullOrEmpty(articleFilterColumns)) {
                                    articleFilterColumns = EventConstants.FilterNewestEvents;
                                }

                                // Attempt to load in the articles
                                try {
                                    ConfigureArticleQuery(filterCategories, filterGroupOrAuthors, filterGroups, articleFilterColumns, articleFilterColumnsSecond, filterFeaturedStates, filterPayedStates, filterPublishStates, filterOtherSetting, filterOtherSetting2, filterPermissionsByEvent, (currentPage * numberOfRows), numberOfRows, true, filterStartDate);
                                    cookiesRead = true;
                                } catch { }

                                // Parse to ensure the index is valid and attempt to set the page index
                                if (gvArticleList.PageCount > currentPage) {
                                    gvArticleList.PageIndex = currentPage;
                                } else if (gvArticleList.PageCount == currentPage) {
                                    gvArticleList.PageIndex = (currentPage - 1);
                                }
                            } else {
                                // The stored user doesnt match
                                ClearListStateCookie();
                            }
                        } else {
                            // The stored user is not an integer
                            ClearListStateCookie();
                        }
                    } else {
                        // No user is in the cookie, kick out
                        ClearListStateCookie();
                    }
                }
            }

            // false also covers a missing cookie, an empty or undecryptable value, a user
            // mismatch, and a failed query configuration.
            return cookiesRead;
        }
    }
}
