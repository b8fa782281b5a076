-- A short seed for a new database: the portal's users and roles, and what other screens of the module would
-- have created (categories, two events that take registrations, a few registrations).
INSERT INTO HostSettings VALUES ('HostEmail', 'host@example.com'), ('FileExtensions', 'jpg,jpeg,gif,png,pdf,txt,doc,docx');
INSERT INTO Modules VALUES (1, 0, 1, 'Events'), (2, 0, 2, 'News');

INSERT INTO Users (UserID, PortalID, Username, FirstName, LastName, DisplayName, Email) VALUES
    (1, 0, 'admin', 'Ada', 'Admin', 'Ada Admin', 'admin@example.com'),
    (2, 0, 'editor', 'Eddie', 'Editor', 'Eddie Editor', 'editor@example.com'),
    (3, 0, 'user', 'Uma', 'User', 'Uma User', 'user@example.com'),
    (4, 0, 'alice', 'Alice', 'Adams', 'Alice Adams', 'alice@example.com'),
    (5, 0, 'bob', 'Bob', 'Brown', 'Bob Brown', 'bob@example.com'),
    (6, 0, 'carol', 'Carol', 'Clark', 'Carol Clark', 'carol@example.com');
INSERT INTO UserProfile VALUES (4, 'Telephone', '555-0104'), (4, 'City', 'Springfield'), (5, 'Telephone', '555-0105');
INSERT INTO Roles (RoleID, PortalID, RoleName) VALUES (1, 0, 'Administrators'), (2, 0, 'Registered Users'), (3, 0, 'Editors'),
    (4, 0, 'Event Team'), (5, 0, 'Workshop Attendees');
INSERT INTO UserRoles (UserID, RoleID) VALUES (1, 1), (1, 2), (2, 2), (2, 3), (3, 2), (4, 2), (4, 4), (5, 2), (5, 4), (6, 2);

INSERT INTO Lists (ListName, Value, Text, ParentKey, SortOrder) VALUES
    ('Country', 'US', 'United States', '', 1), ('Country', 'DE', 'Germany', '', 2), ('Country', 'GB', 'United Kingdom', '', 3),
    ('Region', 'CA', 'California', 'Country.US', 1), ('Region', 'NY', 'New York', 'Country.US', 2), ('Region', 'TX', 'Texas', 'Country.US', 3);

-- The module: two categories; editors may edit workshops only.
INSERT INTO Categories (CategoryID, PortalID, ParentCategoryID, CategoryName, Position) VALUES (1, 0, NULL, 'Conferences', 1), (2, 0, NULL, 'Workshops', 2);
INSERT INTO CategoryPermissions (CategoryID, RoleID) VALUES (2, 3);
INSERT INTO ModulePermissions (ModuleID, RoleID, PermissionKey) VALUES (1, 3, 'EventRegistration');
INSERT INTO NewsPortalSettings (PortalID, SettingName, SettingValue) VALUES (0, 'PaymentCurrency', 'USD');

-- Event 1: a conference that needs approval; event 2: a weekly workshop with three occurrences.
INSERT INTO Articles (ArticleID, PortalID, ModuleID, UserID, Title, PublishDate, Published, Approved, Featured) VALUES
    (1, 0, 1, 1, 'Spring Conference', '2026-11-01 09:00:00', 1, 1, 1),
    (2, 0, 1, 2, 'Weekly Workshop', '2026-11-15 09:00:00', 1, 1, 0);
INSERT INTO ArticleCategories VALUES (1, 1), (2, 2);
INSERT INTO ArticleEvents (ArticleID, StartDate, EndDate, IsRecurring, MaxNumberOfTickets, EventRegisterMinTickets, EventRegisterMaxTickets, RegistrationApproval, EventRegistrationRole) VALUES
    (1, '2027-03-20 09:00:00', '2027-03-21 17:00:00', 0, 50, 1, 5, 1, 4),
    (2, '2027-01-11 18:00:00', '2027-01-11 20:00:00', 1, 12, 1, 2, 0, 5);
INSERT INTO EventRecurrences (RecurringID, ArticleID, StartDate, EndDate) VALUES
    (1, 2, '2027-01-11 18:00:00', '2027-01-11 20:00:00'), (2, 2, '2027-01-18 18:00:00', '2027-01-18 20:00:00'), (3, 2, '2027-01-25 18:00:00', '2027-01-25 20:00:00');

INSERT INTO EventUsers (EventUserID, PortalID, DNNUserID, FirstName, LastName, Email, Phone, Verified) VALUES
    (1, 0, 4, 'Alice', 'Adams', 'alice@example.com', '555-0104', 1),
    (2, 0, 5, 'Bob', 'Brown', 'bob@example.com', '555-0105', 1),
    (3, 0, NULL, 'Dora', 'Guest', 'dora@example.com', NULL, 0),
    (4, 0, 6, 'Carol', 'Clark', 'carol@example.com', NULL, 1);
-- Conference: Alice approved, Bob waiting, Dora (no account) rejected, Carol cancelled; workshop: Alice on the first occurrence.
INSERT INTO EventUserItems (Id, ArticleID, RecurringID, EventUserID, ModuleID, ApproveStatus, NumberOfTickets, Message, IsDeleted, RegistrationDate, CancellationDate) VALUES
    (1, 1, NULL, 1, 1, 1, 2, 'Looking forward to it', 0, '2026-11-20 10:00:00', NULL),
    (2, 1, NULL, 2, 1, 0, 1, '', 0, '2026-11-21 11:00:00', NULL),
    (3, 1, NULL, 3, 1, 2, 1, '', 0, '2026-11-22 12:00:00', NULL),
    (4, 1, NULL, 4, 1, 1, 1, '', 2, '2026-11-23 13:00:00', '2026-11-25 08:00:00'),
    (5, 2, 1, 1, 1, 1, 1, '', 0, '2026-12-01 09:30:00', NULL);

-- The conference's registration form (template 1): a field of each kind, and a country list that narrows the city list.
-- Alice's registration holds a few answers.
UPDATE ArticleEvents SET RegistrationCFtemplateID = 1 WHERE ArticleID = 1;
INSERT INTO CustomFields (FieldWebserviceID, TemplateID, Position, FieldTypeWebserviceID, Title, ErrorMessage, IsRequired, CusotmField, DDLAllowInitialNoSelectionText, ParentFieldWebserviceID, CurrentEventFieldIsTrigger, CurrentEventFieldIsChild) VALUES
    (1, 1, 1, 1, 'Company', 'Enter your company.', 1, NULL, 0, NULL, 0, 0),
    (2, 1, 2, 2, 'Notes', NULL, 0, NULL, 0, NULL, 0, 0),
    (3, 1, 3, 3, 'Age', 'Enter your age as a whole number.', 0, NULL, 0, NULL, 0, 0),
    (4, 1, 4, 4, 'Donation', 'Enter the donation as a number.', 0, NULL, 0, NULL, 0, 0),
    (5, 1, 5, 10, 'Arrival', 'Enter the arrival as a date.', 0, NULL, 0, NULL, 0, 0),
    (6, 1, 6, 11, 'Vegetarian meal', NULL, 0, 'False', 0, NULL, 0, 0),
    (7, 1, 7, 12, 'T-shirt size', NULL, 0, NULL, 1, NULL, 0, 0),
    (8, 1, 8, 15, 'Workshops', NULL, 0, NULL, 0, NULL, 0, 0),
    (9, 1, 9, 13, 'Seating', NULL, 0, NULL, 0, NULL, 0, 0),
    (10, 1, 10, 16, 'Photo', NULL, 0, NULL, 0, NULL, 0, 0),
    (11, 1, 11, 12, 'Country', NULL, 0, NULL, 0, NULL, 1, 0),
    (12, 1, 12, 12, 'City', NULL, 0, NULL, 0, '11', 0, 1);
INSERT INTO CustomFieldElements (FieldElementWebserviceID, FieldWebserviceID, ParentElementID, Text, Position) VALUES
    (71, 7, NULL, 'S', 1), (72, 7, NULL, 'M', 2), (73, 7, NULL, 'L', 3),
    (81, 8, NULL, 'Keynote', 1), (82, 8, NULL, 'Lab', 2), (83, 8, NULL, 'Dinner', 3),
    (91, 9, NULL, 'Front', 1), (92, 9, NULL, 'Back', 2),
    (111, 11, NULL, 'Germany', 1), (112, 11, NULL, 'France', 2),
    (121, 12, 111, 'Berlin', 1), (122, 12, 111, 'Munich', 2), (123, 12, 112, 'Paris', 3), (124, 12, 112, 'Lyon', 4);
INSERT INTO EventRegistrationCustomFieldValues (EventRegistrationID, FieldWebserviceID, Text, IntValue, BitValue) VALUES
    (1, 1, 'Acme', NULL, NULL), (1, 3, NULL, 34, NULL), (1, 6, NULL, NULL, 1);
INSERT INTO EventRegistrationCustomFieldSelections (EventRegistrationID, FieldWebserviceID, FieldElementWebserviceID) VALUES
    (1, 7, 72), (1, 8, 81), (1, 8, 83), (1, 11, 111), (1, 12, 122);
