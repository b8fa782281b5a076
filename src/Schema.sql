-- The module's tables (SQLite). Applied once, when the site's database file is new.

CREATE TABLE NewsPortalSettings (PortalID INTEGER NOT NULL, SettingName TEXT NOT NULL, SettingValue TEXT, PRIMARY KEY (PortalID, SettingName));
CREATE TABLE NewsModuleSettings (ModuleID INTEGER NOT NULL, SettingName TEXT NOT NULL, SettingValue TEXT, PRIMARY KEY (ModuleID, SettingName));
-- Permission keys: AddArticleToAll, AddEditCategories, ApproveComments, ApproveArticles, ShowAllCategories, EventRegistration.
CREATE TABLE ModulePermissions (ModuleID INTEGER NOT NULL, RoleID INTEGER NOT NULL, PermissionKey TEXT NOT NULL);

CREATE TABLE Categories (CategoryID INTEGER PRIMARY KEY AUTOINCREMENT, PortalID INTEGER NOT NULL, ParentCategoryID INTEGER, CategoryName TEXT NOT NULL, Position INTEGER NOT NULL DEFAULT 0);
CREATE TABLE CategoryPermissions (CategoryID INTEGER NOT NULL, RoleID INTEGER NOT NULL, StartDate DATETIME, EndDate DATETIME);

CREATE TABLE Articles (
    ArticleID INTEGER PRIMARY KEY AUTOINCREMENT, PortalID INTEGER NOT NULL, ModuleID INTEGER NOT NULL, UserID INTEGER,
    Title TEXT NOT NULL, Summary TEXT, PublishDate DATETIME, CreatedDate DATETIME, LastModifiedDate DATETIME, ExpiredDate DATETIME,
    ListViews INTEGER NOT NULL DEFAULT 0, ViewCount INTEGER NOT NULL DEFAULT 0, Published BIT NOT NULL DEFAULT 1, Approved BIT NOT NULL DEFAULT 1,
    Featured BIT NOT NULL DEFAULT 0, PermissionsByArticle BIT NOT NULL DEFAULT 0, ArticleImage TEXT);
CREATE TABLE ArticleCategories (ArticleID INTEGER NOT NULL, CategoryID INTEGER NOT NULL, PRIMARY KEY (ArticleID, CategoryID));

-- An event is an article that takes registrations; a recurring event has one row per occurrence in EventRecurrences.
CREATE TABLE ArticleEvents (
    ArticleID INTEGER PRIMARY KEY, EventType INTEGER NOT NULL DEFAULT 0, RegistrationType INTEGER NOT NULL DEFAULT 0,
    StartDate DATETIME, EndDate DATETIME, IsRecurring BIT NOT NULL DEFAULT 0,
    MaxNumberOfTickets INTEGER NOT NULL DEFAULT 0, EventRegisterMinTickets INTEGER, EventRegisterMaxTickets INTEGER,
    RegistrationApproval BIT NOT NULL DEFAULT 0, DisableFurtherRegistration BIT NOT NULL DEFAULT 0,
    PaymentEnabled BIT NOT NULL DEFAULT 0, PaymentByType INTEGER NOT NULL DEFAULT 0, FixedPrice DECIMAL NOT NULL DEFAULT 0,
    CostsPerAttendeeXML TEXT, DiscountsXML TEXT, DateRestrictionXML TEXT,
    RegistrationCFtemplateID INTEGER, EventRegistrationRole INTEGER);
CREATE TABLE EventRecurrences (RecurringID INTEGER PRIMARY KEY AUTOINCREMENT, ArticleID INTEGER NOT NULL, StartDate DATETIME NOT NULL, EndDate DATETIME);

-- A person who registers (a portal user when DNNUserID is set), and each registration to an event or occurrence.
CREATE TABLE EventUsers (
    EventUserID INTEGER PRIMARY KEY AUTOINCREMENT, PortalID INTEGER NOT NULL, DNNUserID INTEGER,
    FirstName TEXT, LastName TEXT, Email TEXT, Phone TEXT, Verified TINYINT NOT NULL DEFAULT 1);
-- ApproveStatus: 0 waiting, 1 approved, 2 rejected. IsDeleted: the IsDeletedStatus values.
CREATE TABLE EventUserItems (
    Id INTEGER PRIMARY KEY AUTOINCREMENT, ArticleID INTEGER NOT NULL, RecurringID INTEGER, EventUserID INTEGER NOT NULL, ModuleID INTEGER,
    ApproveStatus INTEGER NOT NULL DEFAULT 0, NumberOfTickets SMALLINT NOT NULL DEFAULT 1, Message TEXT, UserStatus TINYINT NOT NULL DEFAULT 0,
    IsDeleted TINYINT NOT NULL DEFAULT 0, RegistrationDate DATETIME NOT NULL, CancellationDate DATETIME, Reason TEXT);
CREATE TABLE EventPayments (
    EventUserItemID INTEGER PRIMARY KEY, InvoiceGUID TEXT, SubTotal DECIMAL, Discount DECIMAL, TaxValue DECIMAL, EstimatedTotal DECIMAL,
    PaymentStatus INTEGER NOT NULL DEFAULT 0, PaymentXML TEXT);

-- Scheduled invitation (PostType 0) and reminder (PostType 1) mails, with their recipients.
CREATE TABLE EventPostSettings (
    Id INTEGER PRIMARY KEY AUTOINCREMENT, PortalID INTEGER NOT NULL, ArticleID INTEGER, RecurringID INTEGER, PostType INTEGER NOT NULL DEFAULT 0,
    Name TEXT, EmailSubject TEXT, Template TEXT, Active BIT NOT NULL DEFAULT 1, SendToEventAtendees BIT NOT NULL DEFAULT 0,
    SendType INTEGER NOT NULL DEFAULT 0, SendIntervalValue INTEGER, Finished BIT NOT NULL DEFAULT 0);
CREATE TABLE EventPostSettingsRoles (EventPostSettingsID INTEGER NOT NULL, RoleID INTEGER NOT NULL);
CREATE TABLE EventPostSettingsUsers (EventPostSettingsID INTEGER NOT NULL, UserID INTEGER NOT NULL);

CREATE TABLE PortalEventTaxes (PortalID INTEGER NOT NULL, Country TEXT NOT NULL, Region TEXT NOT NULL DEFAULT '', TaxRate DECIMAL NOT NULL, PRIMARY KEY (PortalID, Country, Region));
CREATE TABLE PortalPostCategories (PortalID INTEGER NOT NULL, CategoryID INTEGER NOT NULL, CategoryValue INTEGER NOT NULL, ParentCategoryID INTEGER);

-- Registration forms (an event's ArticleEvents.RegistrationCFtemplateID): a template's fields, the choices of its list
-- fields and each registration's answers, a value per field or the chosen choices of a list field. FieldTypeWebserviceID
-- is a CFControlType; a field whose ParentFieldWebserviceID names other fields (";"-separated) offers only the choices whose
-- ParentElementID is a choice made in them; CusotmField is the field's default answer, FElement its XML options.
CREATE TABLE CustomFields (
    FieldWebserviceID INTEGER PRIMARY KEY AUTOINCREMENT, TemplateID INTEGER NOT NULL, Position INTEGER NOT NULL DEFAULT 0,
    FieldTypeWebserviceID INTEGER NOT NULL, Title TEXT NOT NULL, ErrorMessage TEXT, TooltipFrontend TEXT, IsRequired BIT NOT NULL DEFAULT 0,
    SetFocus BIT NOT NULL DEFAULT 0, CusotmField TEXT, CustomFieldPrefix TEXT, FElement TEXT, RegEx TEXT, DDLAllowInitialNoSelectionText BIT NOT NULL DEFAULT 0,
    ParentFieldWebserviceID TEXT, CurrentEventFieldIsTrigger BIT NOT NULL DEFAULT 0, CurrentEventFieldIsChild BIT NOT NULL DEFAULT 0);
CREATE TABLE CustomFieldElements (
    FieldElementWebserviceID INTEGER PRIMARY KEY AUTOINCREMENT, FieldWebserviceID INTEGER NOT NULL, ParentElementID INTEGER,
    Text TEXT NOT NULL, Position INTEGER NOT NULL DEFAULT 0, DefSelected BIT NOT NULL DEFAULT 0);
CREATE TABLE EventRegistrationCustomFieldValues (
    EventRegistrationID INTEGER NOT NULL, FieldWebserviceID INTEGER NOT NULL, Text TEXT, RText TEXT, IntValue INTEGER, DecimalValue DECIMAL,
    DateTimeValue DATETIME, BitValue BIT, PRIMARY KEY (EventRegistrationID, FieldWebserviceID));
CREATE TABLE EventRegistrationCustomFieldSelections (
    EventRegistrationID INTEGER NOT NULL, FieldWebserviceID INTEGER NOT NULL, FieldElementWebserviceID INTEGER NOT NULL,
    PRIMARY KEY (EventRegistrationID, FieldWebserviceID, FieldElementWebserviceID));
