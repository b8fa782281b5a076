<%@ Control Language="C#" AutoEventWireup="true" Inherits="EvriRen.Modules.LanraVexNews.EventManager" %>
<%--
    View of the EventManager admin control (events with registration).
    The code behind shows one of these views at a time by switching panel visibility:
      pnlListOfEventsWithEnabledRegistration  events list, shown by default
      pnlListOfAttendess                      attendees of one event
      pnlUserData                             edit one registration
      pnlAddUserToEvent                       add users to an event
      pnlPostSettings                         e-mail postings list / editor and e-mail settings
      pnlPaymentSettings                      payment settings
    Grid column HeaderTexts are resource keys: GridViewHelper.LocalizeHeaderColumns replaces each with "<key>.Header".
--%>
<asp:Literal ID="generatedHtm" runat="server" Visible="false" />

<asp:Panel ID="pnlMainWrapper" runat="server" CssClass="eventManager">

    <asp:Literal ID="liControlTitle" runat="server" />
    <div class="adminNavigation">
        <asp:Literal ID="liTopAdminNavigation" runat="server" />
        <asp:Literal ID="liAdminNavigation" runat="server" />
    </div>
    <ul class="breadcrumbs">
        <asp:Literal ID="liBreadCrumbs" runat="server" />
        <asp:Literal ID="liEventTitle" runat="server" />
    </ul>

    <div class="messages">
        <asp:Label ID="lblSendInvitationsInfo" runat="server" EnableViewState="false" />
        <asp:Label ID="lblEmailSettingsInfo" runat="server" EnableViewState="false" />
    </div>

    <%-- ===================== events with registration ===================== --%>
    <asp:Panel ID="pnlListOfEventsWithEnabledRegistration" runat="server">
        <h3>Events with registration</h3>

        <asp:Panel ID="pnlArticleListWrapper" runat="server">
            <div class="filterHeader">
                <asp:HyperLink ID="hlArticleFilterToggle" runat="server" Text="Filter and sort" />
                <asp:HiddenField ID="hfFilterSettingsState" runat="server" />
            </div>

            <asp:Panel ID="pnlArticleFilterSettings" runat="server">
                <table class="form">
                    <tr>
                        <td>
                            <asp:Panel ID="pnlCategoryFilter" runat="server" CssClass="filterOptionsOff">
                                <asp:CheckBox ID="cbFilterByCategory" runat="server" Text="Category" AutoPostBack="true" OnCheckedChanged="cbFilterByCategory_CheckedChanged" />
                                <asp:DropDownList ID="ddlFilterCategorySelect" runat="server" Enabled="false" />
                            </asp:Panel>
                        </td>
                        <td>
                            <asp:Panel ID="pnlGroupOrAuthorFilter" runat="server" CssClass="filterOptionsOff">
                                <asp:CheckBox ID="cbFilterByGroupOrAuthor" runat="server" Text="Group or author" AutoPostBack="true" OnCheckedChanged="cbFilterByGroupOrAuthor_CheckedChanged" />
                                <asp:DropDownList ID="ddlFilterByGroupOrAuthor" runat="server" Enabled="false" />
                            </asp:Panel>
                        </td>
                    </tr>
                    <tr>
                        <td>
                            <asp:Panel ID="pnlPublishFilter" runat="server" CssClass="filterOptionsOff">
                                <asp:CheckBox ID="cbFilterByPublish" runat="server" Text="Published" AutoPostBack="true" OnCheckedChanged="cbFilterByPublish_CheckedChanged" />
                                <asp:DropDownList ID="ddlFilterByPublish" runat="server" Enabled="false">
                                    <asp:ListItem Value="True" Text="Published" />
                                    <asp:ListItem Value="False" Text="Not published" />
                                </asp:DropDownList>
                            </asp:Panel>
                        </td>
                        <td>
                            <asp:Panel ID="pnlFeaturedFilter" runat="server" CssClass="filterOptionsOff">
                                <asp:CheckBox ID="cbFilterByFeatured" runat="server" Text="Featured" AutoPostBack="true" OnCheckedChanged="cbFilterByFeatured_CheckedChanged" />
                                <asp:DropDownList ID="ddlFilterByFeatured" runat="server" Enabled="false">
                                    <asp:ListItem Value="True" Text="Featured" />
                                    <asp:ListItem Value="False" Text="Not featured" />
                                </asp:DropDownList>
                            </asp:Panel>
                        </td>
                    </tr>
                    <tr>
                        <td>
                            <asp:Panel ID="pnlPayedFilter" runat="server" CssClass="filterOptionsOff">
                                <asp:CheckBox ID="cbFilterByPayed" runat="server" Text="Payment" AutoPostBack="true" OnCheckedChanged="cbFilterByPayed_CheckedChanged" />
                                <asp:DropDownList ID="ddlFilterByPayed" runat="server" Enabled="false">
                                    <asp:ListItem Value="True" Text="With payment" />
                                    <asp:ListItem Value="False" Text="Free" />
                                </asp:DropDownList>
                            </asp:Panel>
                        </td>
                        <td>
                            <asp:Panel ID="pnlPermissionsByArticleFilter" runat="server" CssClass="filterOptionsOff">
                                <asp:CheckBox ID="cbFilterByPermissionsByArticle" runat="server" Text="Permissions by event" AutoPostBack="true" OnCheckedChanged="cbFilterByPermissionsByArticle_CheckedChanged" />
                                <asp:DropDownList ID="ddlFilterByPermissionsByArticle" runat="server" Enabled="false">
                                    <asp:ListItem Value="True" Text="Set per event" />
                                    <asp:ListItem Value="False" Text="Not set per event" />
                                </asp:DropDownList>
                            </asp:Panel>
                        </td>
                    </tr>
                    <tr>
                        <td>
                            Order by
                            <asp:DropDownList ID="ddlOrderBy" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlOrderBy_SelectedIndexChanged">
                                <asp:ListItem Value="" Text="None" />
                                <asp:ListItem Value="[Title]" Text="Title" />
                                <asp:ListItem Value="[CreatedDate] DESC" Text="Date created" />
                                <asp:ListItem Value="[LastModifiedDate] DESC" Text="Date updated" />
                                <asp:ListItem Value="[StartDate] DESC" Text="Start date" />
                                <asp:ListItem Value="[EndDate] DESC" Text="End date" />
                                <asp:ListItem Value="[PublishedDate] DESC" Text="Date published" />
                                <asp:ListItem Value="[ExpiredDate] DESC" Text="Date expired" />
                                <asp:ListItem Value="[ListViews] DESC" Text="List views" />
                                <asp:ListItem Value="[ViewCount] DESC" Text="Event views" />
                            </asp:DropDownList>
                            <asp:DropDownList ID="ddlOrderType" runat="server">
                                <asp:ListItem Value="ASC" Text="Ascending" />
                                <asp:ListItem Value="DESC" Text="Descending" />
                            </asp:DropDownList>
                        </td>
                        <td>
                            Then by
                            <asp:DropDownList ID="ddlOrderBySecond" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlOrderBySecond_SelectedIndexChanged">
                                <asp:ListItem Value="" Text="None" />
                                <asp:ListItem Value="[Title]" Text="Title" />
                                <asp:ListItem Value="[CreatedDate] DESC" Text="Date created" />
                                <asp:ListItem Value="[LastModifiedDate] DESC" Text="Date updated" />
                                <asp:ListItem Value="[StartDate] DESC" Text="Start date" />
                                <asp:ListItem Value="[EndDate] DESC" Text="End date" />
                                <asp:ListItem Value="[PublishedDate] DESC" Text="Date published" />
                                <asp:ListItem Value="[ExpiredDate] DESC" Text="Date expired" />
                                <asp:ListItem Value="[ListViews] DESC" Text="List views" />
                                <asp:ListItem Value="[ViewCount] DESC" Text="Event views" />
                            </asp:DropDownList>
                            <asp:DropDownList ID="ddlOrderTypeSecond" runat="server">
                                <asp:ListItem Value="ASC" Text="Ascending" />
                                <asp:ListItem Value="DESC" Text="Descending" />
                            </asp:DropDownList>
                        </td>
                    </tr>
                    <tr>
                        <td>
                            Events starting from
                            <asp:TextBox ID="tbxFilterStartDate" runat="server" Columns="12" />
                        </td>
                        <td>
                            <asp:Button ID="btnFilerArticles" runat="server" Text="Filter" CausesValidation="false" OnClick="btnFilerArticles_Click" />
                        </td>
                    </tr>
                </table>
            </asp:Panel>

            <div class="listOptions">
                Rows per page
                <asp:DropDownList ID="ddlEventListNumberOfRows" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlEventListNumberOfRows_SelectedIndexChanged">
                    <asp:ListItem Value="1" Text="1" />
                    <asp:ListItem Value="5" Text="5" />
                    <asp:ListItem Value="10" Text="10" Selected="True" />
                    <asp:ListItem Value="25" Text="25" />
                    <asp:ListItem Value="50" Text="50" />
                    <asp:ListItem Value="100" Text="100" />
                </asp:DropDownList>
                <span class="totalCount"><%= TotalCount %></span>
            </div>

            <asp:ObjectDataSource ID="odsGetPagedArticlesByUser" runat="server"
                TypeName="EvriRen.Modules.LanraVexNews.Events.EventsDataDB"
                SelectMethod="GetPagedEventsByUser" SelectCountMethod="GetPagedEventsByUserCount"
                EnablePaging="true" StartRowIndexParameterName="startRowIndex" MaximumRowsParameterName="maximumRows"
                SortParameterName="sortExpression"
                OnSelecting="odsGetPagedArticlesByUser_Selecting" OnSelected="odsGetPagedArticlesByUser_Selected">
                <SelectParameters>
                    <asp:Parameter Name="portalId" Type="Int32" />
                    <asp:Parameter Name="moduleId" Type="Int32" />
                    <asp:Parameter Name="userId" Type="Int32" />
                    <asp:Parameter Name="categoryFilter" Type="String" ConvertEmptyStringToNull="false" />
                    <asp:Parameter Name="authorFilter" Type="String" ConvertEmptyStringToNull="false" />
                    <asp:Parameter Name="groupFilter" Type="String" ConvertEmptyStringToNull="false" />
                    <asp:Parameter Name="userCanEditOnlyTheirArticles" Type="Boolean" />
                    <asp:Parameter Name="approveArticles" Type="Boolean" />
                    <asp:Parameter Name="showAllCategories" Type="Boolean" />
                    <asp:Parameter Name="addArticleToAll" Type="Boolean" />
                    <asp:Parameter Name="isAdmin" Type="Boolean" />
                    <asp:Parameter Name="permissionsPMSource" Type="Int32" />
                    <asp:Parameter Name="orderBy" Type="String" ConvertEmptyStringToNull="false" />
                    <asp:Parameter Name="orderBy2" Type="String" ConvertEmptyStringToNull="false" />
                    <asp:Parameter Name="featured" Type="String" ConvertEmptyStringToNull="false" />
                    <asp:Parameter Name="payed" Type="String" ConvertEmptyStringToNull="false" />
                    <asp:Parameter Name="published" Type="String" ConvertEmptyStringToNull="false" />
                    <asp:Parameter Name="approved" Type="String" ConvertEmptyStringToNull="false" />
                    <asp:Parameter Name="logicalOperator" Type="String" ConvertEmptyStringToNull="false" />
                    <asp:Parameter Name="permissionsByArticle" Type="String" ConvertEmptyStringToNull="false" />
                    <asp:Parameter Name="startDate" Type="DateTime" />
                    <asp:Parameter Name="showTop" Type="Int32" />
                    <asp:Parameter Name="pageSize" Type="Int32" />
                </SelectParameters>
            </asp:ObjectDataSource>

            <asp:GridView ID="gvArticleList" runat="server" DataSourceID="odsGetPagedArticlesByUser"
                AutoGenerateColumns="false" AllowPaging="true" PageSize="10" ShowFooter="true" CssClass="grid"
                OnRowCommand="gvArticleList_RowCommand" OnPreRender="gvArticleList_PreRender">
                <Columns>
                    <asp:TemplateField HeaderText="Select">
                        <ItemTemplate>
                            <asp:CheckBox ID="cbSelectArticle" runat="server" />
                            <asp:HiddenField ID="hfArticleId" runat="server" Value='<%# Eval("ArticleID") %>' />
                            <asp:HiddenField ID="hfRecurringId" runat="server" Value='<%# Eval("RecurringID") %>' />
                        </ItemTemplate>
                        <FooterTemplate>
                            <asp:DropDownList ID="ddlFooterAction" runat="server">
                                <asp:ListItem Value="Idle" Text="Select an action" />
                                <asp:ListItem Value="Delete" Text="Delete selected" />
                            </asp:DropDownList>
                            <asp:Button ID="ibFooterOK" runat="server" Text="OK" CausesValidation="false" OnClick="ibFooterOK_Click" />
                        </FooterTemplate>
                    </asp:TemplateField>
                    <asp:TemplateField HeaderText="Event">
                        <ItemTemplate>
                            <asp:Image ID="imgArticleImage" runat="server" CssClass="eventImage" AlternateText=""
                                ImageUrl='<%# GetArticleImageURL(Eval("ArticleID"), Eval("ArticleImage")) %>'
                                Visible='<%# GetArticleImageURLVisible(Eval("ArticleID"), Eval("ArticleImage")) %>' />
                            <asp:LinkButton ID="lbRegister" runat="server" CssClass="eventTitle" CausesValidation="false"
                                CommandName="Register" CommandArgument='<%# Eval("ArticleID") + ";" + Eval("RecurringID") %>'
                                Text='<%# HttpUtility.HtmlEncode(Eval("Title", "{0}")) %>' />
                            <br /><%# HttpUtility.HtmlEncode(Eval("CategoryName", "{0}")) %>
                            <br /><b>From:</b> <%# Eval("StartDate") is DBNull ? "" : GetFormatedDate(Convert.ToDateTime(Eval("StartDate"))) %>
                            <b>To:</b> <%# Eval("EndDate") is DBNull ? "" : GetFormatedDate(Convert.ToDateTime(Eval("EndDate"))) %>
                            <br /><%# GetRecurringText(Eval("IsRecurring")) %>
                        </ItemTemplate>
                    </asp:TemplateField>
                    <asp:TemplateField HeaderText="Registrations">
                        <ItemTemplate>
                            <%# GetReserved(Eval("RegistratedCount")) %>
                            <br /><%# GetMaxNumberOfTickets(Eval("MaxNumberOfTickets")) %>
                            <br /><%# GetRemainingTickets(Eval("MaxNumberOfTickets"), Eval("RegistratedCount")) %>
                            <%# GetApproveAttendeeCount(Eval("ApproveAttendeeCount")) %>
                            <%# GetModerated(Eval("RegistrationApproval")) %>
                            <%# GetActiveRegistration(Eval("DisableFurtherRegistration")) %>
                        </ItemTemplate>
                    </asp:TemplateField>
                    <asp:TemplateField HeaderText="Payment">
                        <ItemTemplate>
                            <%# GetPaymentEnabled(Eval("PaymentEnabled")) %>
                            <br /><%# GetCostInfo(Eval("PaymentEnabled"), Eval("PaymentByType"), Eval("FixedPrice"), Eval("CostsPerAttendee"), Eval("Discounts"), Eval("DateRestrictionPayment")) %>
                            <br /><%# GetTotalIncome(Eval("EventCosts")) %>
                        </ItemTemplate>
                    </asp:TemplateField>
                    <asp:TemplateField HeaderText="Owner">
                        <ItemTemplate>
                            <%# GetOwner(Eval("ArticleOwner")) %>
                        </ItemTemplate>
                    </asp:TemplateField>
                    <asp:TemplateField HeaderText="Actions">
                        <ItemTemplate>
                            <a href='<%# CreateLinkForListAttendees(Eval("ArticleID"), Eval("RecurringID")) %>'>Attendees</a>
                            <br /><a href='<%# CreateLinkForAddAttendee(Eval("ArticleID"), Eval("RecurringID")) %>'>Add attendees</a>
                            <br /><a href='<%# CreateLinkForSendInvitations(Eval("ArticleID"), Eval("RecurringID")) %>'>Invitations</a>
                            <br /><a href='<%# CreateLinkForSendReminders(Eval("ArticleID"), Eval("RecurringID")) %>'>Reminders</a>
                        </ItemTemplate>
                    </asp:TemplateField>
                </Columns>
            </asp:GridView>

            <asp:Panel ID="pnlNoArticlesMatched" runat="server" Visible="false">
                <asp:Literal ID="liNoMatchingArticles" runat="server" />
            </asp:Panel>
        </asp:Panel>

        <asp:Panel ID="pnlNoArticles" runat="server" Visible="false">
            <asp:Literal ID="liInfoNoArticles" runat="server" />
            <asp:HyperLink ID="hlAddNewArticle" runat="server" Text="Add a new event" />
        </asp:Panel>
    </asp:Panel>

    <%-- ===================== attendees of one event ===================== --%>
    <asp:Panel ID="pnlListOfAttendess" runat="server" Visible="false">
        <h3>Attendees</h3>
        <div class="listOptions">
            Rows per page
            <asp:DropDownList ID="gvEventAttendessNumberOfRows" runat="server" AutoPostBack="true" OnSelectedIndexChanged="gvEventAttendessNumberOfRows_SelectedIndexChanged">
                <asp:ListItem Value="1" Text="1" />
                <asp:ListItem Value="5" Text="5" />
                <asp:ListItem Value="10" Text="10" Selected="True" />
                <asp:ListItem Value="25" Text="25" />
                <asp:ListItem Value="50" Text="50" />
                <asp:ListItem Value="100" Text="100" />
            </asp:DropDownList>
            <span class="totalCount"><%= TotalCountListOfAttendess %></span>
            <asp:LinkButton ID="lbAttendeesFilter" runat="server" Text="Newest first" CausesValidation="false" OnClick="lbAttendeesFilter_Click" />
            |
            <asp:HyperLink ID="hlExportUsersToExcel" runat="server" Text="Export to Excel" />
            |
            <asp:LinkButton ID="exportRegistratedUsers" runat="server" Text="Save registrants as a spreadsheet file" CausesValidation="false" OnClick="exportRegistratedUsers_Click" />
        </div>

        <asp:ObjectDataSource ID="odsGetListOfAttendess" runat="server"
            TypeName="EvriRen.Modules.LanraVexNews.Events.EventsDataDB"
            SelectMethod="GetEventAttendees" SelectCountMethod="GetEventAttendeesCount"
            EnablePaging="true" StartRowIndexParameterName="startRowIndex" MaximumRowsParameterName="maximumRows"
            SortParameterName="sortExpression"
            OnSelecting="odsGetListOfAttendess_Selecting" OnSelected="odsGetListOfAttendess_Selected">
            <SelectParameters>
                <asp:Parameter Name="articleId" Type="Int32" />
                <asp:Parameter Name="recurringId" Type="Int32" ConvertEmptyStringToNull="true" />
                <asp:Parameter Name="rowIndex" Type="Int32" />
                <asp:Parameter Name="pageSize" Type="Int32" />
            </SelectParameters>
        </asp:ObjectDataSource>

        <asp:GridView ID="gvEventAttendess" runat="server" DataSourceID="odsGetListOfAttendess"
            AutoGenerateColumns="false" AllowPaging="true" PageSize="10" ShowFooter="true" CssClass="grid"
            DataKeyNames="ModuleID,EventUserRegistrationId,EventRegistrationId,ArticleEventId,EventPriceOptionId,ArticleID,RecurringID,UserID"
            OnRowCommand="gvEventAttendess_RowCommand" OnRowDataBound="gvEventAttendess_RowDataBound" OnPreRender="gvEventAttendess_PreRender">
            <Columns>
                <asp:TemplateField HeaderText="Select">
                    <ItemTemplate>
                        <asp:CheckBox ID="chkSelect" runat="server" />
                        <asp:HiddenField ID="hfEvUsrID_RegID" runat="server" Value='<%# Eval("ArticleEventId") %>' />
                        <br /><asp:CheckBox ID="chkReject" runat="server" Text="reject" />
                    </ItemTemplate>
                    <FooterTemplate>
                        <asp:DropDownList ID="ddlFotterCommand" runat="server">
                            <asp:ListItem Value="Select" Text="Select an action" />
                            <asp:ListItem Value="DeleteRegistration" Text="Delete registrations" />
                            <asp:ListItem Value="RegisterUser" Text="Approve (rows without reject)" />
                            <asp:ListItem Value="DisregisterUser" Text="Reject (rows with reject)" />
                            <asp:ListItem Value="UreregisterUser" Text="Unregister" />
                        </asp:DropDownList>
                        <asp:Button ID="ibFooterOK" runat="server" Text="OK" CausesValidation="false" OnClick="gvEventAttendessibFooterOK_Click" />
                    </FooterTemplate>
                </asp:TemplateField>
                <asp:TemplateField HeaderText="Attendee">
                    <ItemTemplate>
                        <b><%# HttpUtility.HtmlEncode(GetUserFullName(Eval("FirstName"), Eval("LastName"))) %></b>
                        <%# IsVerifyed(Eval("Verified")) %>
                        <br /><asp:Label ID="lblLoginName" runat="server" Text='<%# HttpUtility.HtmlEncode(Eval("Username", "{0}")) %>' />
                        <br /><%# GetRegistrationID(Eval("RegistrationID")) %>
                        <br /><%# GetUserStatus(Eval("UserStatus"), Eval("EventType")) %>
                    </ItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField HeaderText="Contact">
                    <ItemTemplate>
                        <asp:Label ID="lblEmail" runat="server" Text='<%# HttpUtility.HtmlEncode(Eval("Email", "{0}")) %>' />
                        <br /><asp:Label ID="lblPhone" runat="server" Text='<%# HttpUtility.HtmlEncode(Eval("Phone", "{0}")) %>' />
                    </ItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField HeaderText="Registration">
                    <ItemTemplate>
                        <%# GetRegistrationDate(Convert.ToDateTime(Eval("RegistrationDate"))) %>
                        <br /><asp:Label ID="lblCancellationDate" runat="server" CssClass="cancelled" />
                        <asp:Literal ID="litCancellationDate" runat="server" />
                        <br /><b>Tickets:</b> <%# Eval("NumberOfTickets") %>
                        <br /><b>Message:</b> <%# HttpUtility.HtmlEncode(Eval("Message", "{0}")) %>
                    </ItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField HeaderText="Payment">
                    <ItemTemplate>
                        <%# GetPaymentInfo(Eval("PaymentId"), Eval("SubTotal"), Eval("Discount"), Eval("TaxValue"), Eval("EstimatedTotal"), Eval("PaymentStatus"), Eval("PaymentXML")) %>
                        <asp:Panel ID="pnlShowPayPalContainer" runat="server" CssClass="payPalContainer">
                            Waiting for the offline payment.
                        </asp:Panel>
                        <asp:LinkButton ID="btnPayNow" runat="server" Text="Pay now" CausesValidation="false" />
                        <asp:LinkButton ID="lbtnUpdateAttendee" runat="server" Text="Update payment" CausesValidation="false" />
                    </ItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField HeaderText="Status">
                    <ItemTemplate>
                        <span class='<%# GetIconClas(Eval("ApproveStatus")) %>'><%# HttpUtility.HtmlEncode(Eval("ApproveStatus", "{0}")) %></span>
                        <%# IsAlreadyRejacted(Eval("ApproveStatus")) ? "<br />(already rejected)" : "" %>
                        <%# IsUnregistered(Eval("IsDeleted")) ? "<br />(unregistered, waiting to be deleted)" : "" %>
                        <%# IsUnregisteredWaitingForApproval(Eval("IsDeleted")) ? "<br />(unregistration waiting for approval)" : "" %>
                    </ItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField HeaderText="Actions">
                    <ItemTemplate>
                        <a href='<%# CreateLinkForEditUser(Eval("ArticleID"), Eval("RecurringID"), Eval("EventUserID"), Eval("Id")) %>'>Edit</a>
                        <asp:Panel ID="pnlbtnApprove" runat="server">
                            <asp:CheckBox ID="chkApproved" runat="server" Text="approved" Checked='<%# IsApproved(Eval("ApproveStatus")) %>' />
                            <asp:LinkButton ID="lbtnApproveUser" runat="server" Text="Save approval" CausesValidation="false"
                                CommandName="approveUserApproval" CommandArgument='<%# Container.DisplayIndex %>' />
                            <br /><asp:LinkButton ID="lbtnDisRegisterUser" runat="server" Text="Reject..." CausesValidation="false"
                                CommandName="rejectUserApproveInit" CommandArgument='<%# Container.DisplayIndex %>' />
                            <br /><asp:LinkButton ID="lbtnDeleteWithReason" runat="server" Text="Delete with reason..." CausesValidation="false"
                                CommandName="deleteButtonInit" CommandArgument='<%# Container.DisplayIndex %>' />
                            <br /><asp:LinkButton ID="lbtnUnregisterUser" runat="server" Text="Unregister" CausesValidation="false"
                                CommandName="unregisterButtonInit" CommandArgument='<%# Container.DisplayIndex %>' />
                            <br /><asp:LinkButton ID="lbtnDeleteRegistration" runat="server" Text="Delete" CausesValidation="false"
                                CommandName="deleteMyName" CommandArgument='<%# Container.DisplayIndex %>' />
                        </asp:Panel>
                        <asp:Panel ID="pnlUserapprove" runat="server" Visible="false">
                            Reason for the rejection:
                            <asp:TextBox ID="txtRejectReason" runat="server" TextMode="MultiLine" Rows="3" Columns="40" />
                            <br /><asp:LinkButton ID="lbtnRejectConfirm" runat="server" Text="Reject and send mail" CausesValidation="false"
                                CommandName="rejectUserApprove" CommandArgument='<%# Container.DisplayIndex %>' />
                        </asp:Panel>
                        <asp:Panel ID="pnlUserdelete" runat="server" Visible="false">
                            Reason for the deletion:
                            <asp:TextBox ID="txtDeleteReason" runat="server" TextMode="MultiLine" Rows="3" Columns="40" />
                            <br /><asp:LinkButton ID="lbtnDeleteConfirm" runat="server" Text="Delete and send mail" CausesValidation="false"
                                CommandName="deleteButton" CommandArgument='<%# Container.DisplayIndex %>' />
                            <br /><asp:LinkButton ID="lbtnUnregisterConfirm" runat="server" Text="Unregister instead" CausesValidation="false"
                                CommandName="unregisterButton" CommandArgument='<%# Container.DisplayIndex %>' />
                        </asp:Panel>
                    </ItemTemplate>
                </asp:TemplateField>
            </Columns>
        </asp:GridView>
    </asp:Panel>

    <%-- ===================== edit one registration ===================== --%>
    <asp:Panel ID="pnlUserData" runat="server" Visible="false">
        <h3>Registration data</h3>
        <table class="form">
            <tr>
                <td class="label">First name</td>
                <td><asp:TextBox ID="tbxFirstName" runat="server" Columns="40" /></td>
            </tr>
            <tr>
                <td class="label">Last name</td>
                <td><asp:TextBox ID="tbxLastName" runat="server" Columns="40" /></td>
            </tr>
            <tr>
                <td class="label">E-mail</td>
                <td><asp:TextBox ID="tbxEmail" runat="server" Columns="40" /></td>
            </tr>
            <tr>
                <td class="label">Number of tickets</td>
                <td><asp:TextBox ID="tbxNumberOfTickets" runat="server" Columns="5" /></td>
            </tr>
            <tr id="rowuserStatus" runat="server" visible="false">
                <td class="label">Is the attendee going?</td>
                <td>
                    <asp:DropDownList ID="ddlIsUserGoing" runat="server">
                        <asp:ListItem Value="1" Text="Yes" />
                        <asp:ListItem Value="0" Text="No" />
                        <asp:ListItem Value="2" Text="Maybe" />
                    </asp:DropDownList>
                </td>
            </tr>
            <tr>
                <td class="label">Message</td>
                <td><asp:TextBox ID="tbxMessage" runat="server" TextMode="MultiLine" Rows="4" Columns="40" /></td>
            </tr>
        </table>

        <asp:PlaceHolder ID="phCustomFields" runat="server" Visible="false" />
        <asp:HiddenField ID="hfCFLastTriggerdByList" runat="server" />
        <asp:HiddenField ID="hfParenSelectedValue" runat="server" />
        <asp:HiddenField ID="hfUploadFieldState" runat="server" />
        <asp:HiddenField ID="hfLastSelectedIndexChanged" runat="server" />

        <table id="tblExtendedUserData" runat="server" class="form" visible="false">
            <tr>
                <td class="label">Street</td>
                <td><asp:TextBox ID="tbxStreet" runat="server" Columns="40" /></td>
            </tr>
            <tr>
                <td class="label">City</td>
                <td><asp:TextBox ID="tbxCity" runat="server" Columns="40" /></td>
            </tr>
            <tr>
                <td class="label">Region</td>
                <td><asp:TextBox ID="tbxRegion" runat="server" Columns="40" /></td>
            </tr>
            <tr>
                <td class="label">Country</td>
                <td><asp:TextBox ID="tbxCountry" runat="server" Columns="40" /></td>
            </tr>
            <tr>
                <td class="label">Postal code</td>
                <td><asp:TextBox ID="tbxPostalCode" runat="server" Columns="10" /></td>
            </tr>
            <tr>
                <td class="label">Telephone</td>
                <td><asp:TextBox ID="tbxTelephone" runat="server" Columns="20" /></td>
            </tr>
            <tr id="rowUserPaymentStatus" runat="server" visible="false">
                <td class="label">Payment</td>
                <td>
                    <asp:Literal ID="litPaymentDataInfo" runat="server" />
                    <br />Payment status
                    <asp:DropDownList ID="ddlUserPaymentStatus" runat="server">
                        <asp:ListItem Value="" Text="-- keep the current status --" />
                        <asp:ListItem Value="Completed" Text="Completed" />
                        <asp:ListItem Value="PendingOffline" Text="Pending (offline payment)" />
                        <asp:ListItem Value="Refunded" Text="Refunded" />
                    </asp:DropDownList>
                </td>
            </tr>
        </table>

        <table id="tblEditPaymentData" runat="server" class="form" visible="false">
            <tr>
                <td class="label">Payment amounts</td>
                <td><asp:Button ID="btnEditPaymentDetails" runat="server" Text="Edit payment details" CausesValidation="false" OnClick="btnEditPaymentDetails_Click" /></td>
            </tr>
            <tr id="trEditSubtotal" runat="server" visible="false">
                <td class="label">Subtotal</td>
                <td>
                    <asp:TextBox ID="tbEditSubtotal" runat="server" Columns="10" />
                    <asp:CustomValidator ID="cvEditSubtotal" runat="server" ValidationGroup="CustomFields" Display="Dynamic" CssClass="NormalRed" ErrorMessage="Enter a valid subtotal." />
                </td>
            </tr>
            <tr id="trDiscount" runat="server" visible="false">
                <td class="label">Discount</td>
                <td>
                    <asp:TextBox ID="tbDiscount" runat="server" Columns="10" />
                    <asp:CustomValidator ID="cvDiscount" runat="server" ValidationGroup="CustomFields" Display="Dynamic" CssClass="NormalRed" ErrorMessage="Enter a valid discount." />
                </td>
            </tr>
            <tr id="trTaxValue" runat="server" visible="false">
                <td class="label">Tax</td>
                <td>
                    <asp:TextBox ID="tbTaxValue" runat="server" Columns="10" />
                    <asp:CustomValidator ID="cvTaxValue" runat="server" ValidationGroup="CustomFields" Display="Dynamic" CssClass="NormalRed" ErrorMessage="Enter a valid tax amount." />
                </td>
            </tr>
            <tr id="trEstimatedTotal" runat="server" visible="false">
                <td class="label">Estimated total</td>
                <td>
                    <asp:TextBox ID="tbEstimatedTotal" runat="server" Columns="10" />
                    <asp:CustomValidator ID="cvEstimatedTotal" runat="server" ValidationGroup="CustomFields" Display="Dynamic" CssClass="NormalRed" ErrorMessage="Enter a valid estimated total." />
                </td>
            </tr>
        </table>

        <p>
            <asp:Label ID="lblregistrationUserDataUpdateInfo" runat="server" EnableViewState="false" />
        </p>
        <p>
            <asp:Button ID="btnUpdateUserData" runat="server" Text="Update" ValidationGroup="CustomFields" OnClick="btnUpdateUserData_Click" />
            <asp:Button ID="btnCloseUserData" runat="server" Text="Close" CausesValidation="false" OnClick="btnCloseUserData_Click" />
        </p>
    </asp:Panel>

    <%-- ===================== add users to an event ===================== --%>
    <asp:Panel ID="pnlAddUserToEvent" runat="server" Visible="false">
        <h3>Add users to the event</h3>
        <p><asp:Literal ID="liRegistrationInfo" runat="server" /></p>
        <table class="form">
            <tr>
                <td class="label">Users to add</td>
                <td>
                    <asp:GridView ID="gvAddedUsersToEvent" runat="server" AutoGenerateColumns="false" CssClass="grid">
                        <Columns>
                            <asp:TemplateField HeaderText="UserDisplayName">
                                <ItemTemplate>
                                    <asp:HiddenField ID="hfUserID" runat="server" Value='<%# Eval("UserID") %>' />
                                    <%# HttpUtility.HtmlEncode(Eval("DisplayName", "{0}")) %>
                                </ItemTemplate>
                            </asp:TemplateField>
                        </Columns>
                    </asp:GridView>
                </td>
            </tr>
            <tr id="trAddRolesToEvent" runat="server">
                <td class="label">Add the users of a role</td>
                <td>
                    <asp:DropDownList ID="ddlAddUsersFromRole" runat="server" />
                    <asp:LinkButton ID="lbAddUsersFromRole" runat="server" Text="Add role" CausesValidation="false" OnClick="lbAddUsersFromRole_Click" />
                    <asp:GridView ID="gvAddusersFromRoles" runat="server" AutoGenerateColumns="false" CssClass="grid"
                        OnRowCommand="gvAddusersFromRoles_RowCommand">
                        <Columns>
                            <asp:TemplateField HeaderText="RoleName">
                                <ItemTemplate>
                                    <asp:HiddenField ID="RoleId" runat="server" Value='<%# Eval("RoleId") %>' />
                                    <asp:Label ID="RoleName" runat="server" Text='<%# HttpUtility.HtmlEncode(Eval("RoleName", "{0}")) %>' />
                                </ItemTemplate>
                            </asp:TemplateField>
                            <asp:TemplateField HeaderText="Remove">
                                <ItemTemplate>
                                    <asp:LinkButton ID="lbRemoveRole" runat="server" Text="Remove" CausesValidation="false"
                                        CommandName="Remove" CommandArgument='<%# Eval("RoleId") %>' />
                                </ItemTemplate>
                            </asp:TemplateField>
                        </Columns>
                    </asp:GridView>
                </td>
            </tr>
        </table>
        <p>
            <asp:Label ID="lblAddUsersToEventInfo" runat="server" EnableViewState="false" />
        </p>
        <p>
            <asp:Button ID="btnAddUsersToEvent" runat="server" Text="Add users to the event" CausesValidation="false" OnClick="btnAddUsersToEvent_Click" />
            <asp:Button ID="btnCloseAddUsersToEvent" runat="server" Text="Close" CausesValidation="false" OnClick="btnCloseAddUsersToEvent_Click" />
        </p>
    </asp:Panel>

    <%-- ===================== e-mail postings and e-mail settings ===================== --%>
    <%-- The user-name picker serves both the add-users screen and the posting editor. --%>
    <% if (pnlAddUserToEvent.Visible || pnlAddPostSettings.Visible) { %>
    <p class="userPicker">
        User name
        <asp:TextBox ID="tbxSendToUserName" runat="server" Columns="30" />
        <asp:LinkButton ID="lbUsernameAdd" runat="server" Text="Add user" CausesValidation="false" OnClick="lbUsernameAdd_Click" />
    </p>
    <% } %>

    <asp:Panel ID="pnlPostSettings" runat="server" Visible="false">

        <%-- list of postings (invitations / reminders) --%>
        <asp:Panel ID="pnlPostSettingsList" runat="server" Visible="false">
            <h3>E-mail postings</h3>
            <p><asp:HyperLink ID="hlAddNewPostSettings" runat="server" Text="Add a posting" /></p>

            <asp:ObjectDataSource ID="odsGetPostSettings" runat="server"
                TypeName="EvriRen.Modules.LanraVexNews.Events.EventsDataDB"
                SelectMethod="GetPostSettings" SelectCountMethod="GetPostSettingsCount"
                EnablePaging="true" StartRowIndexParameterName="startRowIndex" MaximumRowsParameterName="maximumRows"
                OnSelecting="odsGetPostSettings_Selecting" OnSelected="odsGetPostSettings_Selected">
                <SelectParameters>
                    <asp:Parameter Name="portalId" Type="Int32" ConvertEmptyStringToNull="true" />
                    <asp:Parameter Name="articleId" Type="Int32" ConvertEmptyStringToNull="true" />
                    <asp:Parameter Name="recurringId" Type="Int32" ConvertEmptyStringToNull="true" />
                    <asp:Parameter Name="postType" Type="Int32" ConvertEmptyStringToNull="true" />
                </SelectParameters>
            </asp:ObjectDataSource>

            <asp:GridView ID="gvPostSettingsList" runat="server" DataSourceID="odsGetPostSettings"
                AutoGenerateColumns="false" AllowPaging="true" PageSize="10" CssClass="grid"
                OnPreRender="gvPostSettingsList_PreRender">
                <Columns>
                    <asp:TemplateField HeaderText="PostName">
                        <ItemTemplate>
                            <asp:HiddenField ID="hfPostArticleID" runat="server" Value='<%# Eval("ArticleID") %>' />
                            <asp:HiddenField ID="hfPostRecurringID" runat="server" Value='<%# Eval("RecurringID") %>' />
                            <%# HttpUtility.HtmlEncode(Eval("Name", "{0}")) %>
                        </ItemTemplate>
                    </asp:TemplateField>
                    <asp:TemplateField HeaderText="PostEvent">
                        <ItemTemplate>
                            <%# HttpUtility.HtmlEncode(Eval("Title", "{0}")) %>
                        </ItemTemplate>
                    </asp:TemplateField>
                    <asp:TemplateField HeaderText="PostSubject">
                        <ItemTemplate>
                            <%# HttpUtility.HtmlEncode(Eval("EmailSubject", "{0}")) %>
                        </ItemTemplate>
                    </asp:TemplateField>
                    <asp:TemplateField HeaderText="PostSendType">
                        <ItemTemplate>
                            <%# GetSendType(Eval("SendType"), Eval("SendIntervalValue")) %>
                        </ItemTemplate>
                    </asp:TemplateField>
                    <asp:TemplateField HeaderText="PostStatus">
                        <ItemTemplate>
                            <%# GetPostStatus(Eval("Finished")) %>
                        </ItemTemplate>
                    </asp:TemplateField>
                    <asp:TemplateField HeaderText="PostActive">
                        <ItemTemplate>
                            <%# Eval("Active") is DBNull ? "" : (Convert.ToBoolean(Eval("Active")) ? "Yes" : "No") %>
                        </ItemTemplate>
                    </asp:TemplateField>
                    <asp:TemplateField HeaderText="PostEdit">
                        <ItemTemplate>
                            <a href='<%# HttpUtility.HtmlAttributeEncode(CreateLinkForEdit(Eval("Id"), Eval("PostType"))) %>'>Edit</a>
                        </ItemTemplate>
                    </asp:TemplateField>
                </Columns>
            </asp:GridView>
        </asp:Panel>

        <%-- add or edit a posting --%>
        <asp:Panel ID="pnlAddPostSettings" runat="server" Visible="false">
            <h3>Posting</h3>
            <table class="form">
                <tr>
                    <td class="label">Name</td>
                    <td><asp:TextBox ID="tbxEventPostName" runat="server" Columns="50" /></td>
                </tr>
                <tr id="trSendToEventAttendees" runat="server">
                    <td class="label">Send to the event's attendees</td>
                    <td><asp:CheckBox ID="cbSendToEventAtendees" runat="server" /></td>
                </tr>
                <tr>
                    <td class="label">Active</td>
                    <td><asp:CheckBox ID="cblblPostSettingsActive" runat="server" Checked="true" /></td>
                </tr>
                <tr>
                    <td class="label">Send to roles</td>
                    <td>
                        <asp:DropDownList ID="ddlSendToDNNRole" runat="server" />
                        <asp:LinkButton ID="lbRoleAdd" runat="server" Text="Add role" CausesValidation="false" OnClick="lbRoleAdd_Click" />
                        <asp:GridView ID="gvSendToRoles" runat="server" AutoGenerateColumns="false" CssClass="grid"
                            OnRowCommand="gvSendToRoles_RowCommand">
                            <Columns>
                                <asp:TemplateField HeaderText="RoleName">
                                    <ItemTemplate>
                                        <asp:HiddenField ID="RoleId" runat="server" Value='<%# Eval("RoleId") %>' />
                                        <asp:Label ID="RoleName" runat="server" Text='<%# HttpUtility.HtmlEncode(Eval("RoleName", "{0}")) %>' />
                                    </ItemTemplate>
                                </asp:TemplateField>
                                <asp:TemplateField HeaderText="Remove">
                                    <ItemTemplate>
                                        <asp:LinkButton ID="lbRemoveRole" runat="server" Text="Remove" CausesValidation="false" CommandName="Remove"
                                            CommandArgument='<%# Eval("RoleId") %>' />
                                    </ItemTemplate>
                                </asp:TemplateField>
                            </Columns>
                        </asp:GridView>
                    </td>
                </tr>
                <tr>
                    <td class="label">Send to users</td>
                    <td>
                        <asp:GridView ID="gvSendToUsers" runat="server" AutoGenerateColumns="false" CssClass="grid">
                            <Columns>
                                <asp:TemplateField HeaderText="UserDisplayName">
                                    <ItemTemplate>
                                        <asp:HiddenField ID="UserID" runat="server" Value='<%# Eval("UserId") %>' />
                                        <asp:Label ID="UserDisplayName" runat="server" Text='<%# HttpUtility.HtmlEncode(Eval("DisplayName", "{0}")) %>' />
                                        <asp:HiddenField ID="UserEmail" runat="server" Value='<%# Eval("Email") %>' />
                                    </ItemTemplate>
                                </asp:TemplateField>
                            </Columns>
                        </asp:GridView>
                    </td>
                </tr>
                <tr>
                    <td class="label">Send to e-mail addresses</td>
                    <td><asp:GridView ID="gvSendToEmail" runat="server" AutoGenerateColumns="true" CssClass="grid" /></td>
                </tr>
                <tr>
                    <td class="label">Subject</td>
                    <td><asp:TextBox ID="tbxMailSubject" runat="server" Columns="60" /></td>
                </tr>
                <tr>
                    <td class="label">Template</td>
                    <td>
                        <asp:DropDownList ID="ddlEmailTemplateTheme" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlEmailTemplateTheme_SelectedIndexChanged" />
                        <asp:DropDownList ID="ddlEmailTemplate" runat="server" Enabled="false" />
                        <asp:Button ID="btnEmailTemplate" runat="server" Text="Load template" Enabled="false" CausesValidation="false" OnClick="btnEmailTemplate_Click" />
                    </td>
                </tr>
                <tr>
                    <td class="label">Content</td>
                    <td><asp:TextBox ID="tbxEmailTemplateContent" runat="server" TextMode="MultiLine" Rows="12" Columns="80" /></td>
                </tr>
                <tr>
                    <td class="label">Save the content as a template</td>
                    <td>
                        File name
                        <asp:TextBox ID="tbxTemplateName" runat="server" Columns="30" />
                        <asp:Button ID="btnSaveEmailTemplate" runat="server" Text="Save template" CausesValidation="false" OnClick="btnSaveEmailTemplate_Click" />
                        <asp:Button ID="btnDeleteEmailTemplate" runat="server" Text="Delete template" CausesValidation="false" OnClick="btnDeleteEmailTemplate_Click" />
                        <br /><asp:Label ID="lblSaveEmailTemplateInfo" runat="server" EnableViewState="false" />
                    </td>
                </tr>
                <tr>
                    <td class="label">Sending time</td>
                    <td>
                        <asp:RadioButtonList ID="rblSendingTime" runat="server" RepeatDirection="Horizontal" AutoPostBack="true" OnSelectedIndexChanged="rblSendingTime_SelectedIndexChanged">
                            <asp:ListItem Value="0" Text="Send at once" Selected="True" />
                            <asp:ListItem Value="1" Text="Send before the event starts" />
                        </asp:RadioButtonList>
                        <div id="divSendingTime" runat="server" visible="false">
                            <asp:TextBox ID="tbxSendingTimeDays" runat="server" Columns="4" /> days
                            <asp:TextBox ID="tbxSendingTimeHours" runat="server" Columns="4" /> hours
                            <asp:TextBox ID="tbxSendingTimeMinutes" runat="server" Columns="4" /> minutes before the event
                        </div>
                    </td>
                </tr>
            </table>
            <p>
                <asp:Button ID="btnAddPostSettings" runat="server" Text="Save posting" CausesValidation="false" OnClick="btnAddPostSettings_Click" />
                <asp:HyperLink ID="btnCloseAddPostSettings" runat="server" Text="Close" />
            </p>
        </asp:Panel>

        <%-- registration e-mails and options --%>
        <asp:Panel ID="pnlEmailSettings" runat="server" Visible="false">
            <h3>E-mail settings</h3>
            <h4>Where to open the content, per category</h4>
            <asp:PlaceHolder ID="pnlDinamicTreeView" runat="server" />
            <script type="text/javascript">
                // The tree's script: each node shows its category's name, which its hidden input holds.
                function getEventData(openIn, node, open) {
                }
                (function () {
                    var names = document.querySelectorAll('input[id^="particeForHidden"]');
                    for (var i = 0; i < names.length; i++) {
                        names[i].parentNode.insertBefore(document.createTextNode(names[i].value + ' '), names[i]);
                    }
                })();
            </script>
            <table class="form">
                <tr>
                    <td class="label">Default place to open the content</td>
                    <td><asp:DropDownList ID="ddlDefaultWhereToOpenContent" runat="server" /></td>
                </tr>
                <tr>
                    <td class="label">Sender name</td>
                    <td><asp:TextBox ID="tbxDefaultFromName" runat="server" Columns="50" /></td>
                </tr>
                <tr>
                    <td class="label">Sender e-mail</td>
                    <td><asp:TextBox ID="tbxDefaultFromMail" runat="server" Columns="50" /></td>
                </tr>
                <tr>
                    <td class="label">Reply-to e-mail</td>
                    <td><asp:TextBox ID="tbxDefaultReplyTo" runat="server" Columns="50" /></td>
                </tr>
                <tr>
                    <td class="label">Write a log file</td>
                    <td><asp:CheckBox ID="cbEnableLogFile" runat="server" /></td>
                </tr>
                <tr>
                    <td class="label">Registration options</td>
                    <td>
                        <asp:CheckBox ID="cbEventRegistrationEnableCaptcha" runat="server" Text="Captcha on the registration form" />
                        <br /><asp:CheckBox ID="cbDoubleOptInUserVerification" runat="server" Text="Double opt-in verification" />
                        <br /><asp:CheckBox ID="cbEventRegistrationTermsAndConditionsAgreement" runat="server" Text="Terms and conditions agreement" />
                        <br /><asp:CheckBox ID="cbEventRegistrationEmailUseAgreement" runat="server" Text="E-mail use agreement" />
                    </td>
                </tr>
            </table>

            <h4>Approval needed</h4>
            <table class="form">
                <tr>
                    <td class="label">Subject</td>
                    <td><asp:TextBox ID="tbxapprovalNeededMailSubject" runat="server" Columns="60" /></td>
                </tr>
                <tr>
                    <td class="label">Template</td>
                    <td>
                        <asp:DropDownList ID="ddlapprovalNeededEmailTemplateTheme" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ApprovalNeededEmailTemplateTheme_SelectedIndexChanged" />
                        <asp:DropDownList ID="ddlapprovalNeededEmailTemplate" runat="server" Enabled="false" />
                        <asp:Button ID="btnapprovalNeededEmailTemplate" runat="server" Text="Load template" Enabled="false" CausesValidation="false" OnClick="ApprovalNeededEmailTemplate_Click" />
                    </td>
                </tr>
                <tr>
                    <td class="label">Content</td>
                    <td><asp:TextBox ID="tbxapprovalNeededEmailTemplateContent" runat="server" TextMode="MultiLine" Rows="8" Columns="80" /></td>
                </tr>
            </table>

            <h4>New event registration</h4>
            <table class="form">
                <tr>
                    <td class="label">Subject</td>
                    <td><asp:TextBox ID="tbxnewEventRegistrationMailSubject" runat="server" Columns="60" /></td>
                </tr>
                <tr>
                    <td class="label">Template</td>
                    <td>
                        <asp:DropDownList ID="ddlnewEventRegistrationEmailTemplateTheme" runat="server" AutoPostBack="true" OnSelectedIndexChanged="NewEventRegistrationEmailTemplateTheme_SelectedIndexChanged" />
                        <asp:DropDownList ID="ddlnewEventRegistrationEmailTemplate" runat="server" Enabled="false" />
                        <asp:Button ID="btnnewEventRegistrationEmailTemplate" runat="server" Text="Load template" Enabled="false" CausesValidation="false" OnClick="NewEventRegistrationEmailTemplate_Click" />
                    </td>
                </tr>
                <tr>
                    <td class="label">Content</td>
                    <td><asp:TextBox ID="tbxnewEventRegistrationEmailTemplateContent" runat="server" TextMode="MultiLine" Rows="8" Columns="80" /></td>
                </tr>
            </table>

            <h4>Verifying the registration of unregistered users</h4>
            <table class="form">
                <tr>
                    <td class="label">Subject</td>
                    <td><asp:TextBox ID="tbxverifyingRegistrationForUnregisteredUsersMailSubject" runat="server" Columns="60" /></td>
                </tr>
                <tr>
                    <td class="label">Template</td>
                    <td>
                        <asp:DropDownList ID="ddlverifyingRegistrationForUnregisteredUsersEmailTemplateTheme" runat="server" AutoPostBack="true" OnSelectedIndexChanged="VerifyingRegistrationForUnregisteredUsersEmailTemplateTheme_SelectedIndexChanged" />
                        <asp:DropDownList ID="ddlverifyingRegistrationForUnregisteredUsersEmailTemplate" runat="server" Enabled="false" />
                        <asp:Button ID="btnverifyingRegistrationForUnregisteredUsersEmailTemplate" runat="server" Text="Load template" Enabled="false" CausesValidation="false" OnClick="VerifyingRegistrationForUnregisteredUsersEmailTemplate_Click" />
                    </td>
                </tr>
                <tr>
                    <td class="label">Content</td>
                    <td><asp:TextBox ID="tbxverifyingRegistrationForUnregisteredUsersEmailTemplateContent" runat="server" TextMode="MultiLine" Rows="8" Columns="80" /></td>
                </tr>
            </table>

            <h4>Awaiting registration approval</h4>
            <table class="form">
                <tr>
                    <td class="label">Subject</td>
                    <td><asp:TextBox ID="tbxAwaitingRegistrationApprovalMailSubject" runat="server" Columns="60" /></td>
                </tr>
                <tr>
                    <td class="label">Template</td>
                    <td>
                        <asp:DropDownList ID="ddlAwaitingRegistrationApprovalEmailTemplateTheme" runat="server" AutoPostBack="true" OnSelectedIndexChanged="AwaitingRegistrationApprovalEmailTemplateTheme_SelectedIndexChanged" />
                        <asp:DropDownList ID="ddlAwaitingRegistrationApprovalEmailTemplate" runat="server" Enabled="false" />
                        <asp:Button ID="btnAwaitingRegistrationApprovalEmailTemplate" runat="server" Text="Load template" Enabled="false" CausesValidation="false" OnClick="AwaitingRegistrationApprovalEmailTemplate_Click" />
                    </td>
                </tr>
                <tr>
                    <td class="label">Content</td>
                    <td><asp:TextBox ID="tbxAwaitingRegistrationApprovalEmailTemplateContent" runat="server" TextMode="MultiLine" Rows="8" Columns="80" /></td>
                </tr>
            </table>

            <h4>Registration rejected</h4>
            <table class="form">
                <tr>
                    <td class="label">Subject</td>
                    <td><asp:TextBox ID="tbxrejectRegistrationMailSubject" runat="server" Columns="60" /></td>
                </tr>
                <tr>
                    <td class="label">Template</td>
                    <td>
                        <asp:DropDownList ID="ddlrejectRegistrationEmailTemplateTheme" runat="server" AutoPostBack="true" OnSelectedIndexChanged="RejectRegistrationEmailTemplateTheme_SelectedIndexChanged" />
                        <asp:DropDownList ID="ddlrejectRegistrationEmailTemplate" runat="server" Enabled="false" />
                        <asp:Button ID="btnrejectRegistrationEmailTemplate" runat="server" Text="Load template" Enabled="false" CausesValidation="false" OnClick="RejectRegistrationEmailTemplate_Click" />
                    </td>
                </tr>
                <tr>
                    <td class="label">Content</td>
                    <td><asp:TextBox ID="tbxrejectRegistrationEmailTemplateContent" runat="server" TextMode="MultiLine" Rows="8" Columns="80" /></td>
                </tr>
            </table>

            <h4>Registration confirmed</h4>
            <table class="form">
                <tr>
                    <td class="label">Subject</td>
                    <td><asp:TextBox ID="tbxconfirmRegistrationMailSubject" runat="server" Columns="60" /></td>
                </tr>
                <tr>
                    <td class="label">Template</td>
                    <td>
                        <asp:DropDownList ID="ddlconfirmRegistrationEmailTemplateTheme" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ConfirmRegistrationEmailTemplateTheme_SelectedIndexChanged" />
                        <asp:DropDownList ID="ddlconfirmRegistrationEmailTemplate" runat="server" Enabled="false" />
                        <asp:Button ID="btnconfirmRegistrationEmailTemplate" runat="server" Text="Load template" Enabled="false" CausesValidation="false" OnClick="ConfirmRegistrationEmailTemplate_Click" />
                    </td>
                </tr>
                <tr>
                    <td class="label">Content</td>
                    <td><asp:TextBox ID="tbxconfirmRegistrationEmailTemplateContent" runat="server" TextMode="MultiLine" Rows="8" Columns="80" /></td>
                </tr>
            </table>

            <h4>Payment request</h4>
            <table class="form">
                <tr>
                    <td class="label">Subject</td>
                    <td><asp:TextBox ID="tbxpaymentRequestMailSubject" runat="server" Columns="60" /></td>
                </tr>
                <tr>
                    <td class="label">Template</td>
                    <td>
                        <asp:DropDownList ID="ddlpaymentRequestTemplateTheme" runat="server" AutoPostBack="true" OnSelectedIndexChanged="PaymentRequestTemplateTheme_SelectedIndexChanged" />
                        <asp:DropDownList ID="ddlpaymentRequestEmailTemplate" runat="server" Enabled="false" />
                        <asp:Button ID="btnpaymentRequestEmailTemplate" runat="server" Text="Load template" Enabled="false" CausesValidation="false" OnClick="PaymentRequestEmailTemplate_Click" />
                    </td>
                </tr>
                <tr>
                    <td class="label">Content</td>
                    <td><asp:TextBox ID="tbxpaymentRequestTemplateContent" runat="server" TextMode="MultiLine" Rows="8" Columns="80" /></td>
                </tr>
            </table>

            <h4>Unregister notification</h4>
            <table class="form">
                <tr>
                    <td class="label">Subject</td>
                    <td><asp:TextBox ID="tbxUnregisterNotificationMailSubject" runat="server" Columns="60" /></td>
                </tr>
                <tr>
                    <td class="label">Template</td>
                    <td>
                        <asp:DropDownList ID="ddlUnregisterNotificationTemplateTheme" runat="server" AutoPostBack="true" OnSelectedIndexChanged="UnregisterNotificationTemplateTheme_SelectedIndexChanged" />
                        <asp:DropDownList ID="ddlUnregisterNotificationEmailTemplate" runat="server" Enabled="false" />
                        <asp:Button ID="btnUnregisterNotificationEmailTemplate" runat="server" Text="Load template" Enabled="false" CausesValidation="false" OnClick="UnregisterNotificationEmailTemplate_Click" />
                    </td>
                </tr>
                <tr>
                    <td class="label">Content</td>
                    <td><asp:TextBox ID="tbxUnregisterNotificationTemplateContent" runat="server" TextMode="MultiLine" Rows="8" Columns="80" /></td>
                </tr>
            </table>

            <p>
                <asp:Button ID="btnSaveEmailSettings" runat="server" Text="Save e-mail settings" CausesValidation="false" OnClick="btnSaveEmailSettings_Click" />
            </p>
        </asp:Panel>
    </asp:Panel>

    <%-- ===================== payment settings ===================== --%>
    <asp:Panel ID="pnlPaymentSettings" runat="server" Visible="false">
        <h3>Payment settings</h3>
        <table class="form">
            <tr>
                <td class="label">Enable event payment</td>
                <td><asp:CheckBox ID="cbEnableEventPayment" runat="server" AutoPostBack="true" OnCheckedChanged="cbEnableEventPayment_CheckedChanged" /></td>
            </tr>
        </table>

        <asp:Panel ID="pnlBasicPaymentOption" runat="server" Visible="false">
            <table class="form">
                <tr>
                    <td class="label">Type of payment</td>
                    <td>
                        <asp:RadioButtonList ID="rblTypeOfPayment" runat="server" RepeatDirection="Horizontal" AutoPostBack="true" OnSelectedIndexChanged="rblTypeOfPayment_SelectedIndexChanged">
                            <asp:ListItem Value="0" Text="Offline" Selected="True" />
                            <asp:ListItem Value="1" Text="PayPal" />
                        </asp:RadioButtonList>
                    </td>
                </tr>
            </table>

            <table id="tblPayPalSettings" runat="server" class="form" visible="false">
                <tr>
                    <td class="label">PayPal API key</td>
                    <td><asp:TextBox ID="tbxPayPalApyKey" runat="server" Columns="50" /></td>
                </tr>
                <tr>
                    <td class="label">Sandbox mode</td>
                    <td><asp:CheckBox ID="cbPayPalSandBoxMode" runat="server" /></td>
                </tr>
            </table>

            <table class="form">
                <tr>
                    <td class="label">Currency</td>
                    <td><asp:DropDownList ID="ddlDefaultCurrency" runat="server" /></td>
                </tr>
                <tr>
                    <td class="label">Store country</td>
                    <td><asp:DropDownList ID="ddlStoreCountry" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlStoreCountry_SelectedIndexChanged" /></td>
                </tr>
                <tr>
                    <td class="label">Store region</td>
                    <td><asp:DropDownList ID="ddlStoreRegion" runat="server" /></td>
                </tr>
                <tr>
                    <td class="label">Sales tax / VAT</td>
                    <td>
                        <asp:RadioButtonList ID="rblSalesTaxVatSettings" runat="server" AutoPostBack="true" OnSelectedIndexChanged="rblSalesTaxVatSettings_SelectedIndexChanged">
                            <asp:ListItem Value="0" Text="No sales tax" Selected="True" />
                            <asp:ListItem Value="1" Text="One rate for the home country" />
                            <asp:ListItem Value="2" Text="One rate for the home state only" />
                            <asp:ListItem Value="3" Text="Sales tax table" />
                        </asp:RadioButtonList>
                    </td>
                </tr>
            </table>

            <table id="tblHomeStateOnly" runat="server" class="form" visible="false">
                <tr>
                    <td class="label">Home country</td>
                    <td>
                        <asp:DropDownList ID="ddlHomeCountry" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlHomeCountry_SelectedIndexChanged" />
                        <asp:RequiredFieldValidator ID="rfvHomeCountry" runat="server" ControlToValidate="ddlHomeCountry" InitialValue=""
                            ValidationGroup="TaxTypeSettings" Display="Dynamic" CssClass="NormalRed" ErrorMessage="Select a country." />
                    </td>
                </tr>
                <tr>
                    <td class="label">Home state / region</td>
                    <td><asp:DropDownList ID="ddlHomeState" runat="server" /></td>
                </tr>
            </table>

            <table id="tblTaxRate" runat="server" class="form" visible="false">
                <tr>
                    <td class="label">Tax rate (%)</td>
                    <td>
                        <asp:TextBox ID="tbxTaxRate" runat="server" Columns="8" />
                        <asp:RequiredFieldValidator ID="rfvTaxRate" runat="server" ControlToValidate="tbxTaxRate"
                            ValidationGroup="TaxTypeSettings" Display="Dynamic" CssClass="NormalRed" ErrorMessage="Enter a tax rate." />
                    </td>
                </tr>
            </table>

            <table id="tblTaxTablesAddValue" runat="server" class="form" visible="false">
                <tr>
                    <td class="label">Sales tax table</td>
                    <td>
                        <asp:Button ID="btnAddTaxRate" runat="server" Text="Add tax rate" ValidationGroup="SalesTaxTable" OnClick="btnAddTaxRate_Click" />
                        <asp:GridView ID="gvEventsTaxes" runat="server" AutoGenerateColumns="false" CssClass="grid"
                            DataKeyNames="Country,Region" OnRowCommand="gvEventsTaxes_RowCommand">
                            <Columns>
                                <asp:TemplateField HeaderText="Country">
                                    <ItemTemplate><%# HttpUtility.HtmlEncode(Eval("Country", "{0}")) %></ItemTemplate>
                                </asp:TemplateField>
                                <asp:TemplateField HeaderText="Region">
                                    <ItemTemplate><%# HttpUtility.HtmlEncode(Eval("Region", "{0}")) %></ItemTemplate>
                                </asp:TemplateField>
                                <asp:TemplateField HeaderText="TaxRate">
                                    <ItemTemplate><%# Eval("TaxRate") %></ItemTemplate>
                                </asp:TemplateField>
                                <asp:TemplateField HeaderText="Remove">
                                    <ItemTemplate>
                                        <asp:LinkButton ID="lbDeleteEventTax" runat="server" Text="Remove" CausesValidation="false"
                                            CommandName="DeleteEventTax" CommandArgument='<%# Container.DisplayIndex %>' />
                                    </ItemTemplate>
                                </asp:TemplateField>
                            </Columns>
                        </asp:GridView>
                    </td>
                </tr>
            </table>
        </asp:Panel>

        <p>
            <asp:Label ID="lblSavePaymentSettingsInfo" runat="server" EnableViewState="false" />
        </p>
        <p>
            <asp:Button ID="btnSavePaymentSettings" runat="server" Text="Save payment settings" ValidationGroup="TaxTypeSettings" OnClick="btnSavePaymentSettings_Click" />
        </p>
    </asp:Panel>

</asp:Panel>
