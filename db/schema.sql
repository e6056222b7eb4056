-- Veldabex database schema for the SQL Server stand-in (stubs/SqlServer): SQLite syntax, with SQL Server type names
-- as the declared column types (the stand-in returns each column in the TDS type its declared type names).
-- Conventions: uniqueidentifier values are stored as lowercase 'D' text ('0f8fad5b-d9cb-469f-a165-70867728950e'),
-- datetime values as 'yyyy-MM-dd HH:mm:ss.fff', bit as 0/1. Text and uniqueidentifier columns are COLLATE NOCASE,
-- as SQL Server's default collation compares without regard to case.

-- mandators (tenants); the mandator named 'default' is the fallback of the settings of all others
CREATE TABLE tableMandators (
    id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    name nvarchar(100) NOT NULL COLLATE NOCASE,
    description nvarchar(1000) NULL COLLATE NOCASE,
    host nvarchar(255) NULL COLLATE NOCASE,
    educationProvider nvarchar(255) NULL COLLATE NOCASE,
    companyId nvarchar(100) NULL COLLATE NOCASE,
    certificatePassword nvarchar(1000) NULL,
    logicallyDeletionDate datetime NULL,
    deleted bit NOT NULL DEFAULT 0,
    created datetime NULL,
    createdBy int NULL,
    modified datetime NULL,
    modifiedBy int NULL
);

-- users; intUserCn is the user id, descUserCn the login (unique per mandator), securityId the role (tblRoles.id),
-- password the one-way encrypted password; deleted users stay as rows with deleted = 1
CREATE TABLE tableUsers (
    intUserCn INTEGER PRIMARY KEY,
    descUserCn nvarchar(255) NOT NULL COLLATE NOCASE,
    password nvarchar(255) NULL,
    firstname nvarchar(100) NULL COLLATE NOCASE,
    lastname nvarchar(100) NULL COLLATE NOCASE,
    title nvarchar(100) NULL COLLATE NOCASE,
    mandator_id uniqueidentifier NOT NULL COLLATE NOCASE REFERENCES tableMandators (id),
    securityId int NULL,
    importer_id int NULL,
    blocked tinyint NOT NULL DEFAULT 0,
    language_id int NULL,
    gender int NULL,
    birthday datetime NULL,
    employeeId nvarchar(100) NULL COLLATE NOCASE,
    registernumber nvarchar(100) NULL COLLATE NOCASE,
    sso_id nvarchar(255) NULL COLLATE NOCASE,
    division nvarchar(255) NULL COLLATE NOCASE,
    postalCode nvarchar(20) NULL COLLATE NOCASE,
    office nvarchar(255) NULL COLLATE NOCASE,
    companyAD nvarchar(255) NULL COLLATE NOCASE,
    region nvarchar(255) NULL COLLATE NOCASE,
    area nvarchar(255) NULL COLLATE NOCASE,
    userStatus int NOT NULL DEFAULT 0,
    userStatusStart datetime NULL,
    accountExpiresOn datetime NULL,
    teamsLink nvarchar(1000) NULL COLLATE NOCASE,
    instanceLink nvarchar(1000) NULL COLLATE NOCASE,
    isQualifiedTrainer int NOT NULL DEFAULT 0,
    viewDoorpage bit NOT NULL DEFAULT 0,
    firstTalnoniaSeminarId uniqueidentifier NULL COLLATE NOCASE,
    currentTalnoniaSeminarId uniqueidentifier NULL COLLATE NOCASE,
    remindAppointment bit NOT NULL DEFAULT 0,
    remindAppointmentBefore int NOT NULL DEFAULT 0,
    remindForumASAP bit NOT NULL DEFAULT 0,
    remindForumDaily bit NOT NULL DEFAULT 0,
    remindNews bit NOT NULL DEFAULT 0,
    remindDataExchangeASAP bit NOT NULL DEFAULT 0,
    remindDataExchangeDaily bit NOT NULL DEFAULT 0,
    passwordChanged datetime NULL,
    passwordResetLinkId uniqueidentifier NULL COLLATE NOCASE,
    passwordResetLinkCreated datetime NULL,
    deleted bit NOT NULL DEFAULT 0,
    created datetime NULL,
    createdBy int NULL,
    modified datetime NULL,
    modifiedBy int NULL
);

-- the users that are not deleted
CREATE VIEW v_Users AS
SELECT * FROM tableUsers WHERE deleted = 0;

CREATE TABLE tblTargetGroups (
    id INTEGER PRIMARY KEY,
    title nvarchar(255) NOT NULL COLLATE NOCASE,
    mandator_id uniqueidentifier NOT NULL COLLATE NOCASE REFERENCES tableMandators (id),
    description nvarchar(1000) NULL COLLATE NOCASE,
    defaultforlibrary bit NOT NULL DEFAULT 0
);

CREATE TABLE tblUsersTargetGroups (
    UserCn int NOT NULL REFERENCES tableUsers (intUserCn),
    targetGroup_id int NOT NULL REFERENCES tblTargetGroups (id),
    addingType int NULL,
    addingExecutedBy int NULL,
    PRIMARY KEY (UserCn, targetGroup_id)
);

-- stored search results, dropped when the assignments they were built from change
CREATE TABLE tblSearchResults (
    user_id int NULL,
    item_id uniqueidentifier NULL COLLATE NOCASE
);

-- table types: the user-defined table types of table-valued parameters. Never written: each names the columns of a
-- parameter of that type, in the order of the caller's DataTable columns (a procedure reads the rows as FROM @param).
CREATE TABLE typeIntList (id int);
CREATE TABLE typeGuidList (id uniqueidentifier COLLATE NOCASE);
CREATE TABLE typeStringList (text nvarchar(-1) COLLATE NOCASE);
CREATE TABLE typeKeyValuePairs ("key" nvarchar(-1) COLLATE NOCASE, "value" nvarchar(-1) COLLATE NOCASE);
CREATE TABLE typeGuidKeyValuePairs ("key" uniqueidentifier COLLATE NOCASE, "value" uniqueidentifier COLLATE NOCASE);
CREATE TABLE typeGuidSortedList ("key" uniqueidentifier COLLATE NOCASE, "value" int);
CREATE TABLE typeGuidIntPairs ("key" uniqueidentifier COLLATE NOCASE, "value" int);
CREATE TABLE typeIntStringPairs ("key" int, "value" nvarchar(-1) COLLATE NOCASE);

-- == i17 ==

-- settings of a mandator (key -> value); a key the mandator does not set is read from the mandator 'default'
CREATE TABLE tblMandatorSettings (
    mandator_id uniqueidentifier NOT NULL COLLATE NOCASE REFERENCES tableMandators (id),
    settingKey nvarchar(255) NOT NULL COLLATE NOCASE,
    settingValue nvarchar(-1) NULL,
    PRIMARY KEY (mandator_id, settingKey)
);

-- configuration values (BOConfiguration): per mandator, or global where mandator_id is NULL
CREATE TABLE tblConfiguration (
    mandator_id uniqueidentifier NULL COLLATE NOCASE REFERENCES tableMandators (id),
    configKey nvarchar(255) NOT NULL COLLATE NOCASE,
    configValue nvarchar(-1) NULL
);

-- HTML texts of a mandator per text type (codekey) and language (BOText)
CREATE TABLE tblTexts (
    mandator_id uniqueidentifier NOT NULL COLLATE NOCASE REFERENCES tableMandators (id),
    codekey nvarchar(100) NOT NULL COLLATE NOCASE,
    language_id int NOT NULL,
    text nvarchar(-1) NULL,
    PRIMARY KEY (mandator_id, codekey, language_id)
);

-- resource strings (texts of the user interface) of a mandator per language
CREATE TABLE tblResourceStrings (
    mandator_id uniqueidentifier NOT NULL COLLATE NOCASE REFERENCES tableMandators (id),
    language_id int NOT NULL,
    resourceKey nvarchar(255) NOT NULL COLLATE NOCASE,
    resourceValue nvarchar(-1) NULL,
    PRIMARY KEY (mandator_id, language_id, resourceKey)
);

-- languages: the Windows LCID and the three-letter Windows name (user import names a language either way)
CREATE TABLE tblLanguages (
    id int NOT NULL PRIMARY KEY,
    threeLetterName nvarchar(3) NOT NULL COLLATE NOCASE,
    name nvarchar(100) NOT NULL COLLATE NOCASE
);
INSERT INTO tblLanguages (id, threeLetterName, name) VALUES
    (1031, 'DEU', 'Deutsch'), (1033, 'ENU', 'English'), (1036, 'FRA', 'Français'), (1040, 'ITA', 'Italiano'),
    (1034, 'ESN', 'Español'), (1043, 'NLD', 'Nederlands'), (1045, 'PLK', 'Polski');

-- roles (tableUsers.securityId): the levels the code names in BORole.ROLE_ID_*; a user has the roles up to its level
CREATE TABLE tblRoles (
    id int NOT NULL PRIMARY KEY,
    name nvarchar(100) NOT NULL COLLATE NOCASE
);
INSERT INTO tblRoles (id, name) VALUES
    (0, 'Anonymous'), (5, 'API'), (10, 'Learner'), (30, 'Trainer'), (40, 'Author'), (50, 'MDL'), (60, 'CPM'),
    (70, 'User administrator'), (80, 'Coordinator'), (90, 'Administrator'), (100, 'Platform administrator');

-- functions (rights, enum Function) granted to a role in a mandator
CREATE TABLE tblRolesFunctions (
    mandator_id uniqueidentifier NOT NULL COLLATE NOCASE REFERENCES tableMandators (id),
    role_id int NOT NULL REFERENCES tblRoles (id),
    function_id int NOT NULL,
    PRIMARY KEY (mandator_id, role_id, function_id)
);

-- rooms (by code key) a role of a mandator is kept out of
CREATE TABLE tblRolesRooms (
    mandator_id uniqueidentifier NOT NULL COLLATE NOCASE REFERENCES tableMandators (id),
    role_id int NOT NULL REFERENCES tblRoles (id),
    roomCodekey nvarchar(100) NOT NULL COLLATE NOCASE,
    PRIMARY KEY (mandator_id, role_id, roomCodekey)
);

-- organisation roles (boss roles of the boss hierarchy) of a mandator, and the users holding them (for_user_id: the
-- role held for one user only, e.g. the boss of a new user)
CREATE TABLE tblOrganisationRoles (
    id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    mandator_id uniqueidentifier NOT NULL COLLATE NOCASE REFERENCES tableMandators (id),
    title nvarchar(255) NOT NULL COLLATE NOCASE,
    notifyType int NOT NULL DEFAULT 0
);
CREATE TABLE tblUsersOrganisationRoles (
    user_id int NOT NULL REFERENCES tableUsers (intUserCn),
    organisationRole_id uniqueidentifier NOT NULL COLLATE NOCASE REFERENCES tblOrganisationRoles (id),
    for_user_id int NULL REFERENCES tableUsers (intUserCn)
);

-- contact data of a user: business (contactType_id 1) and private (2)
CREATE TABLE tblUsersContacts (
    user_id int NOT NULL REFERENCES tableUsers (intUserCn),
    contactType_id int NOT NULL,
    street nvarchar(255) NULL COLLATE NOCASE,
    number nvarchar(50) NULL COLLATE NOCASE,
    zipCode nvarchar(20) NULL COLLATE NOCASE,
    town nvarchar(255) NULL COLLATE NOCASE,
    country nvarchar(100) NULL COLLATE NOCASE,
    phone nvarchar(100) NULL COLLATE NOCASE,
    mobile nvarchar(100) NULL COLLATE NOCASE,
    email nvarchar(255) NULL COLLATE NOCASE,
    modified datetime NULL,
    modifiedBy int NULL,
    PRIMARY KEY (user_id, contactType_id)
);

-- the user's ids in other systems (Azure AD, gut beraten, netucate, vitero)
CREATE TABLE tblUserExternalReferences (
    user_id int NOT NULL PRIMARY KEY REFERENCES tableUsers (intUserCn),
    azureAD_id uniqueidentifier NULL COLLATE NOCASE,
    gutberaten_id nvarchar(100) NULL COLLATE NOCASE,
    netucate_id nvarchar(100) NULL COLLATE NOCASE,
    vitero_id int NULL
);

-- the institution's own user attributes customAttribute1..40
CREATE TABLE tblUsersExtendedData (
    user_id int NOT NULL PRIMARY KEY REFERENCES tableUsers (intUserCn),
    mandator_id uniqueidentifier NOT NULL COLLATE NOCASE REFERENCES tableMandators (id),
    customAttribute1 nvarchar(1000) NULL COLLATE NOCASE,
    customAttribute2 nvarchar(1000) NULL COLLATE NOCASE,
    customAttribute3 nvarchar(1000) NULL COLLATE NOCASE,
    customAttribute4 nvarchar(1000) NULL COLLATE NOCASE,
    customAttribute5 nvarchar(1000) NULL COLLATE NOCASE,
    customAttribute6 nvarchar(1000) NULL COLLATE NOCASE,
    customAttribute7 nvarchar(1000) NULL COLLATE NOCASE,
    customAttribute8 nvarchar(1000) NULL COLLATE NOCASE,
    customAttribute9 nvarchar(1000) NULL COLLATE NOCASE,
    customAttribute10 nvarchar(1000) NULL COLLATE NOCASE,
    customAttribute11 nvarchar(1000) NULL COLLATE NOCASE,
    customAttribute12 nvarchar(1000) NULL COLLATE NOCASE,
    customAttribute13 nvarchar(1000) NULL COLLATE NOCASE,
    customAttribute14 nvarchar(1000) NULL COLLATE NOCASE,
    customAttribute15 nvarchar(1000) NULL COLLATE NOCASE,
    customAttribute16 nvarchar(1000) NULL COLLATE NOCASE,
    customAttribute17 nvarchar(1000) NULL COLLATE NOCASE,
    customAttribute18 nvarchar(1000) NULL COLLATE NOCASE,
    customAttribute19 nvarchar(1000) NULL COLLATE NOCASE,
    customAttribute20 nvarchar(1000) NULL COLLATE NOCASE,
    customAttribute21 nvarchar(1000) NULL COLLATE NOCASE,
    customAttribute22 nvarchar(1000) NULL COLLATE NOCASE,
    customAttribute23 nvarchar(1000) NULL COLLATE NOCASE,
    customAttribute24 nvarchar(1000) NULL COLLATE NOCASE,
    customAttribute25 nvarchar(1000) NULL COLLATE NOCASE,
    customAttribute26 nvarchar(1000) NULL COLLATE NOCASE,
    customAttribute27 nvarchar(1000) NULL COLLATE NOCASE,
    customAttribute28 nvarchar(1000) NULL COLLATE NOCASE,
    customAttribute29 nvarchar(1000) NULL COLLATE NOCASE,
    customAttribute30 nvarchar(1000) NULL COLLATE NOCASE,
    customAttribute31 nvarchar(1000) NULL COLLATE NOCASE,
    customAttribute32 nvarchar(1000) NULL COLLATE NOCASE,
    customAttribute33 nvarchar(1000) NULL COLLATE NOCASE,
    customAttribute34 nvarchar(1000) NULL COLLATE NOCASE,
    customAttribute35 nvarchar(1000) NULL COLLATE NOCASE,
    customAttribute36 nvarchar(1000) NULL COLLATE NOCASE,
    customAttribute37 nvarchar(1000) NULL COLLATE NOCASE,
    customAttribute38 nvarchar(1000) NULL COLLATE NOCASE,
    customAttribute39 nvarchar(1000) NULL COLLATE NOCASE,
    customAttribute40 nvarchar(1000) NULL COLLATE NOCASE
);

-- GDV attributes of a user ("gut beraten": bdl = registered education service provider)
CREATE TABLE tblUserGDVAttributes (
    user_id int NOT NULL PRIMARY KEY REFERENCES tableUsers (intUserCn),
    mandator_id uniqueidentifier NOT NULL COLLATE NOCASE REFERENCES tableMandators (id),
    bdl bit NOT NULL DEFAULT 0,
    modified datetime NULL,
    modifiedBy int NULL
);

-- history of user data changed with history (the office a user works in, from when)
CREATE TABLE tblUsersHistory (
    id INTEGER PRIMARY KEY,
    user_id int NOT NULL REFERENCES tableUsers (intUserCn),
    office nvarchar(255) NULL COLLATE NOCASE,
    validFrom datetime NOT NULL
);

-- former passwords of a user (one-way encrypted), for the password history rule
CREATE TABLE tblUsersPasswordHistory (
    id INTEGER PRIMARY KEY,
    user_id int NOT NULL REFERENCES tableUsers (intUserCn),
    password nvarchar(255) NOT NULL,
    created datetime NOT NULL
);

-- the action protocol (AppUser.LogAction)
CREATE TABLE tblActionLog (
    id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    mandator_id uniqueidentifier NULL COLLATE NOCASE,
    user_id int NULL,
    action int NOT NULL,
    actionCodeKey nvarchar(100) NULL COLLATE NOCASE,
    actionStatus int NULL,
    description nvarchar(-1) NULL,
    executionTime int NULL,
    logObject_id uniqueidentifier NULL COLLATE NOCASE,
    logObject2_id uniqueidentifier NULL COLLATE NOCASE,
    logObjectInt_id int NULL,
    logObjectInt2_id int NULL,
    attachmentName nvarchar(255) NULL,
    attachment varbinary(-1) NULL,
    created datetime NOT NULL
);

-- == i18 ==

-- == i19a ==

-- == i19b ==

-- == i20 ==

-- == i21 ==

-- mail queue: DatabaseMailEnqueuer (sp_CreateMail or its direct INSERT) writes, the mail sender takes a mail with
-- sp_GetNextMailToSend and reports with sp_SetMailResult; state: QueuedMailState (0 to send, -1 template deactivated,
-- 2 error, 42 testing, 200 sent)
CREATE TABLE tblMails (
    id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    created datetime NOT NULL DEFAULT (getdate()),
    codekey nvarchar(256) NULL COLLATE NOCASE,
    language_id int NULL,
    mandator_id uniqueidentifier NULL COLLATE NOCASE,
    user_id int NULL,
    mailTo nvarchar(512) NULL COLLATE NOCASE,
    mailCC nvarchar(-1) NULL COLLATE NOCASE,
    mailBCC nvarchar(-1) NULL COLLATE NOCASE,
    mailFrom nvarchar(128) NULL COLLATE NOCASE,
    mailFromFriendlyName nvarchar(128) NULL COLLATE NOCASE,
    subject nvarchar(256) NULL COLLATE NOCASE,
    body ntext NULL,
    dateToSend datetime NULL,
    state int NOT NULL DEFAULT 0,
    resultMessage nvarchar(-1) NULL,
    context_id uniqueidentifier NULL COLLATE NOCASE,
    attachmentIds nvarchar(-1) NULL COLLATE NOCASE,
    alternateViewMIME nvarchar(100) NULL COLLATE NOCASE,
    alternateViewContents nvarchar(2048) NULL,
    additionalHeaders nvarchar(-1) NULL,
    processId int NULL,
    sent datetime NULL
);

-- == i22 ==

-- == i23 ==
