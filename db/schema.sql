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
-- password the one-way encrypted password, userType 1/2 the mandator's script/system user (enum UserType), NULL for
-- all others; deleted users stay as rows with deleted = 1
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
    userType int NULL,
    language_id int NULL,
    gender int NULL,
    birthday datetime NULL,
    employeeId nvarchar(100) NULL COLLATE NOCASE,
    -- the user has the initial qualification of the insurance distribution directive (IDD; a field of assignment rules)
    hasIddInitialQualification bit NOT NULL DEFAULT 0,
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
    -- the security question the user chose and its answer (BOUser.SetUserQandA)
    securityQuestion nvarchar(1000) NULL,
    securityAnswer nvarchar(1000) NULL,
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
    defaultforlibrary bit NOT NULL DEFAULT 0,
    -- versioned (i18: see db/procedures/sp_CommitVersion.sql; temporary versions in tblTargetGroups_temp)
    versioning_id uniqueidentifier NULL UNIQUE COLLATE NOCASE,
    version int NOT NULL DEFAULT 1,
    titleForLearners nvarchar(255) NULL COLLATE NOCASE,
    visibleOnStartPage bit NOT NULL DEFAULT 0,
    noTestExpirationAlert bit NOT NULL DEFAULT 0,
    owner_id int NULL,
    right_global int NOT NULL DEFAULT 0,
    created datetime NULL,
    createdBy int NULL,
    modified datetime NULL,
    modifiedBy int NULL
);

CREATE TABLE tblUsersTargetGroups (
    UserCn int NOT NULL REFERENCES tableUsers (intUserCn),
    targetGroup_id int NOT NULL REFERENCES tblTargetGroups (id),
    addingType int NULL,
    addingExecutedBy int NULL,
    -- when the user was added (sp_StatsPlatformGetUsersCount counts time-aware target group members by it)
    added datetime NULL DEFAULT (getdate()),
    -- the target group assignment rule that made the assignment (addingType 6), NULL otherwise
    rule_id uniqueidentifier NULL COLLATE NOCASE,
    PRIMARY KEY (UserCn, targetGroup_id)
);

-- stored search results, dropped when the assignments they were built from change
CREATE TABLE tblSearchResults (
    user_id int NULL,
    item_id uniqueidentifier NULL COLLATE NOCASE,
    search_id uniqueidentifier NULL COLLATE NOCASE,
    rank int NULL,
    created datetime NULL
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
CREATE TABLE typeLocalizedTexts (language_id int, text nvarchar(-1) COLLATE NOCASE);
CREATE TABLE typeQualificationMailTemplate (id uniqueidentifier COLLATE NOCASE, qualification_id uniqueidentifier COLLATE NOCASE, mailTemplate_id uniqueidentifier COLLATE NOCASE, lastModifiedBy int, lastModified datetime, notificationType int, notificationReccuringDate datetime, notificationWeeks int);
CREATE TABLE typeVersionCommitInfo (tableName nvarchar(128) COLLATE NOCASE, tableIdentifier nvarchar(128) COLLATE NOCASE,
    isRelationTable bit, hasRelations bit, hasTempVersions bit);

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

-- servers of the platform (BOServer, VeldabexServer): type (VeldabexServer.ServerType), location (NULL: any), the
-- address, the shared folder and its replica
CREATE TABLE tblServers (
    id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    type int NOT NULL,
    location nvarchar(255) NULL COLLATE NOCASE,
    url nvarchar(1000) NULL,
    unc nvarchar(1000) NULL,
    description nvarchar(1000) NULL,
    uncReplication nvarchar(1000) NULL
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
    name nvarchar(100) NOT NULL COLLATE NOCASE,
    -- the RFC 3066 code (IMS metadata of themes names the language so)
    imsCode nvarchar(10) NULL COLLATE NOCASE
);
INSERT INTO tblLanguages (id, threeLetterName, name) VALUES
    (1031, 'DEU', 'Deutsch'), (1033, 'ENU', 'English'), (1036, 'FRA', 'Français'), (1040, 'ITA', 'Italiano'),
    (1034, 'ESN', 'Español'), (1043, 'NLD', 'Nederlands'), (1045, 'PLK', 'Polski');
UPDATE tblLanguages SET imsCode = CASE id WHEN 1031 THEN 'de-DE' WHEN 1033 THEN 'en-US' WHEN 1036 THEN 'fr-FR'
    WHEN 1040 THEN 'it-IT' WHEN 1034 THEN 'es-ES' WHEN 1043 THEN 'nl-NL' WHEN 1045 THEN 'pl-PL' END;

-- roles (tableUsers.securityId): the levels the code names in BORole.ROLE_ID_*; a user has its role and those below it
-- from the learner up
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

-- menu items (menu entry ids of the learner desktop) a role of a mandator is kept out of
CREATE TABLE tblRolesMenuItems (
    mandator_id uniqueidentifier NOT NULL COLLATE NOCASE REFERENCES tableMandators (id),
    role_id int NOT NULL REFERENCES tblRoles (id),
    menuItem_id int NOT NULL,
    PRIMARY KEY (mandator_id, role_id, menuItem_id)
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

-- the users' login sessions: from the login to the logout (logoutDate NULL: still open, the user is online)
CREATE TABLE tblUserSessions (
    id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    user_id int NOT NULL REFERENCES tableUsers (intUserCn),
    mandator_id uniqueidentifier NOT NULL COLLATE NOCASE REFERENCES tableMandators (id),
    loginDate datetime NOT NULL,
    lastActivity datetime NULL,
    logoutDate datetime NULL
);

-- == i18 ==

-- temporary versions of target groups (versioned tables: see db/procedures/sp_CommitVersion.sql)
CREATE TABLE tblTargetGroups_temp AS SELECT * FROM tblTargetGroups WHERE 0;

-- the organisation units a target group is visible for, with the right (Right: 0 none, 1 read, 2 write); versioned
-- with the target group (targetGroupVersioning_id = tblTargetGroups.versioning_id)
CREATE TABLE tblTargetGroupsOUPermissions (
    targetGroupVersioning_id uniqueidentifier NOT NULL COLLATE NOCASE,
    organisationUnit_id uniqueidentifier NOT NULL COLLATE NOCASE,
    permission int NOT NULL,
    version int NOT NULL,
    PRIMARY KEY (targetGroupVersioning_id, organisationUnit_id)
);
CREATE TABLE tblTargetGroupsOUPermissions_temp AS SELECT * FROM tblTargetGroupsOUPermissions WHERE 0;

-- target group managers: the users authorized to manage a target group
CREATE TABLE tblTargetGroupManagers (
    user_id int NOT NULL,
    targetGroup_id int NOT NULL,
    PRIMARY KEY (user_id, targetGroup_id)
);

-- target group assignment rules: a rule assigns the users its query (QueryTree.GetSql, run over the users with their
-- organisation units) matches to the target groups whose titles its target groups' conditions give
CREATE TABLE tblTargetGroupAssignmentRules (
    id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    mandator_id uniqueidentifier NOT NULL COLLATE NOCASE,
    title nvarchar(255) NULL COLLATE NOCASE,
    description nvarchar(1000) NULL COLLATE NOCASE,
    isEnabled bit NOT NULL DEFAULT 0,
    exclusive bit NOT NULL DEFAULT 0,
    query_id uniqueidentifier NULL COLLATE NOCASE,
    sqlQuery nvarchar(-1) NULL,
    sortOrder int NOT NULL DEFAULT 0,
    lastExecuted datetime NULL,
    created datetime NULL,
    createdBy int NULL,
    modified datetime NULL,
    modifiedBy int NULL
);

-- the query tree of a rule: nodes (logicalOperator AND/OR, parent_id NULL at the root) and their user conditions
CREATE TABLE tblTargetGroupAssignmentQueries (
    id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    parent_id uniqueidentifier NULL COLLATE NOCASE,
    logicalOperator nvarchar(10) NULL COLLATE NOCASE
);
CREATE TABLE tblTargetGroupAssignmentUserConditions (
    id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    query_id uniqueidentifier NOT NULL COLLATE NOCASE,
    fieldName nvarchar(255) NULL COLLATE NOCASE,
    fieldType int NULL,
    fieldStart int NULL,
    fieldEnd int NULL,
    operator nvarchar(50) NULL COLLATE NOCASE,
    value nvarchar(1000) NULL COLLATE NOCASE,
    sortOrder int NOT NULL DEFAULT 0
);

-- the target groups of a rule, each named by its conditions (a fixed title, or a user field, optionally a part of it)
CREATE TABLE tblTargetGroupAssignmentTargetGroups (
    id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    rule_id uniqueidentifier NOT NULL COLLATE NOCASE,
    sortOrder int NOT NULL DEFAULT 0
);
CREATE TABLE tblTargetGroupAssignmentTargetGroupConditions (
    id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    group_id uniqueidentifier NOT NULL COLLATE NOCASE,
    title nvarchar(255) NULL COLLATE NOCASE,
    fieldName nvarchar(255) NULL COLLATE NOCASE,
    fieldStart int NULL,
    fieldEnd int NULL,
    sortOrder int NOT NULL DEFAULT 0
);

-- the options of the rule job per mandator
CREATE TABLE tblTargetGroupAssignmentOptions (
    mandator_id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    createTargetGroups bit NOT NULL DEFAULT 0,
    assignUsers bit NOT NULL DEFAULT 1,
    unAssignUsers bit NOT NULL DEFAULT 0,
    executionFrequency int NOT NULL DEFAULT 0,
    eachTime int NULL,
    dayOfWeek int NULL,
    dayOfMonth int NULL,
    firstLast int NULL,
    overrideUserImport bit NOT NULL DEFAULT 0,
    overrideManual bit NOT NULL DEFAULT 0
);

-- addresses (of organisation units)
CREATE TABLE tblAddresses (
    id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    title nvarchar(255) NULL COLLATE NOCASE,
    country nvarchar(100) NULL COLLATE NOCASE,
    zipcode nvarchar(20) NULL COLLATE NOCASE,
    town nvarchar(255) NULL COLLATE NOCASE,
    streetname nvarchar(255) NULL COLLATE NOCASE,
    streetnumber nvarchar(20) NULL COLLATE NOCASE,
    latitude float NULL,
    longitude float NULL
);

-- organisation units: a tree per mandator; its root has the mandator's id (nodeType 1 root, 10 normal, 100 the node
-- of the users not assigned); codekey is unique per mandator
CREATE TABLE tblOrganisationUnits (
    id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    mandator_id uniqueidentifier NOT NULL COLLATE NOCASE,
    parent_id uniqueidentifier NULL COLLATE NOCASE,
    title nvarchar(255) NULL COLLATE NOCASE,
    description nvarchar(1000) NULL COLLATE NOCASE,
    codekey nvarchar(255) NULL COLLATE NOCASE,
    costcentre nvarchar(255) NULL COLLATE NOCASE,
    email nvarchar(255) NULL COLLATE NOCASE,
    nodeType int NOT NULL DEFAULT 10,
    address_id uniqueidentifier NULL COLLATE NOCASE,
    senderEmail nvarchar(255) NULL COLLATE NOCASE,
    senderFriendlyName nvarchar(255) NULL COLLATE NOCASE,
    groupMailbox nvarchar(255) NULL COLLATE NOCASE,
    mailSignature nvarchar(-1) NULL,
    reportLevel nvarchar(50) NULL COLLATE NOCASE,
    deleted bit NOT NULL DEFAULT 0,
    created datetime NULL,
    createdBy int NULL,
    modified datetime NULL,
    modifiedBy int NULL
);

-- the organisation units of the users, with the position (OrganisationUnitPosition: 0 employee, 1 manager, 2 delegate)
CREATE TABLE tblUsersOrganisationUnits (
    user_id int NOT NULL,
    organisationunit_id uniqueidentifier NOT NULL COLLATE NOCASE,
    position int NOT NULL DEFAULT 0,
    isManualAssignment bit NOT NULL DEFAULT 1,
    PRIMARY KEY (user_id, organisationunit_id, position)
);
-- each organisation unit with the units below it (itself included; depth 0 itself, 1 its children, ...)
CREATE VIEW vOrganisationUnitsBelow AS
WITH RECURSIVE below(ancestor_id, id, depth) AS (
    SELECT id, id, 0 FROM tblOrganisationUnits
    UNION ALL SELECT b.ancestor_id, ou.id, b.depth + 1 FROM tblOrganisationUnits ou JOIN below b ON ou.parent_id = b.id
)
SELECT ancestor_id, id, depth FROM below;
-- the users (not deleted) that the target group assignment rules run over (sp_JobTargetGroupAssignmentRules,
-- sp_GetTargetGroupAssignmentRulePreview): each with each of his organisation units (id, code key) and his custom
-- attributes (customAttribute1..40; mandator_id is the user's)
CREATE VIEW vTargetGroupRuleUsers AS
SELECT u.*, uo.organisationunit_id, ou.codekey, x.*
FROM v_Users u
LEFT JOIN tblUsersOrganisationUnits uo ON uo.user_id = u.intUserCn
LEFT JOIN tblOrganisationUnits ou ON ou.id = uo.organisationunit_id
LEFT JOIN tblUsersExtendedData x ON x.user_id = u.intUserCn;

-- self-registration links: what a user who registers through a link gets (target groups) and who is notified (users)
CREATE TABLE tblSelfRegistrationLinks (
    id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    mandator_id uniqueidentifier NOT NULL COLLATE NOCASE,
    isGlobal bit NOT NULL DEFAULT 0,
    isAnonymousLoginAllowed bit NOT NULL DEFAULT 0,
    title nvarchar(255) NULL COLLATE NOCASE,
    description nvarchar(1000) NULL COLLATE NOCASE,
    isActive bit NOT NULL DEFAULT 0,
    requirePassword bit NOT NULL DEFAULT 0,
    password nvarchar(255) NULL,
    requireIPRange bit NOT NULL DEFAULT 0,
    ipRange nvarchar(1000) NULL,
    requirePrivacyConfirm bit NOT NULL DEFAULT 0,
    requireDataConfirm bit NOT NULL DEFAULT 0,
    requireLicenseAndTermsConfirm bit NOT NULL DEFAULT 0,
    activationType int NOT NULL DEFAULT 0,
    deleted bit NOT NULL DEFAULT 0,
    created datetime NULL,
    createdBy int NULL,
    modified datetime NULL,
    modifiedBy int NULL
);
CREATE TABLE tblSelfRegistrationLinksTargetGroups (
    selfRegistrationLink_id uniqueidentifier NOT NULL COLLATE NOCASE,
    targetGroup_id int NOT NULL,
    PRIMARY KEY (selfRegistrationLink_id, targetGroup_id)
);
CREATE TABLE tblSelfRegistrationLinksUsers (
    selfRegistrationLink_id uniqueidentifier NOT NULL COLLATE NOCASE,
    user_id int NOT NULL,
    PRIMARY KEY (selfRegistrationLink_id, user_id)
);

-- self-registered users (ActivationStatus: 0 registered, 1 rejected, 2 activated, 3 deleted); user_id is the user
-- created on activation; password is one-way encrypted
CREATE TABLE tblSelfRegisteredUsers (
    id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    mandator_id uniqueidentifier NOT NULL COLLATE NOCASE,
    selfRegistrationLink_id uniqueidentifier NOT NULL COLLATE NOCASE,
    login nvarchar(255) NOT NULL COLLATE NOCASE,
    password nvarchar(255) NULL,
    title nvarchar(100) NULL COLLATE NOCASE,
    firstname nvarchar(100) NULL COLLATE NOCASE,
    lastname nvarchar(100) NULL COLLATE NOCASE,
    streetname nvarchar(255) NULL COLLATE NOCASE,
    streetnumber nvarchar(20) NULL COLLATE NOCASE,
    zipcode nvarchar(20) NULL COLLATE NOCASE,
    town nvarchar(255) NULL COLLATE NOCASE,
    company nvarchar(255) NULL COLLATE NOCASE,
    department nvarchar(255) NULL COLLATE NOCASE,
    agency nvarchar(255) NULL COLLATE NOCASE,
    phone nvarchar(100) NULL COLLATE NOCASE,
    email nvarchar(255) NULL COLLATE NOCASE,
    registernumber nvarchar(100) NULL COLLATE NOCASE,
    status int NOT NULL DEFAULT 0,
    statusReason nvarchar(1000) NULL COLLATE NOCASE,
    statusModified datetime NULL,
    statusModifiedBy int NULL,
    user_id int NULL,
    created datetime NULL
);

-- == i19a ==
-- The shared item base (purposes 9-14 and every content type). Versioned tables carry `version` and `isTempVersion`:
-- a temporary version is a row with isTempVersion = 1 (created by sp_Create*TempVersion, version = highest + 1);
-- sp_CommitVersion turns the temp rows of the committed id into committed ones (isTempVersion = 0). Main tables keep
-- their committed versions (the current row is the committed one with the highest version, vItemsCurrent for
-- tblItems); relation tables (isRelationTable, e.g. tblItemsOUPermissions, tblModuleItems) keep only the current set:
-- on commit their committed rows of that id are replaced by the temp rows.
CREATE TABLE tblItemTypes (
    id int NOT NULL PRIMARY KEY,
    name nvarchar(50) NOT NULL COLLATE NOCASE,
    isScorable tinyint NOT NULL DEFAULT 0,
    isExpirable tinyint NOT NULL DEFAULT 0,
    isCertifiable tinyint NOT NULL DEFAULT 0,
    isSearchable tinyint NOT NULL DEFAULT 0
);
INSERT INTO tblItemTypes (id, name, isScorable, isExpirable, isCertifiable, isSearchable) VALUES
    (0, 'Test', 1, 1, 1, 1), (1, 'Theme', 1, 1, 1, 1), (2, 'Training', 1, 1, 1, 1), (3, 'Poll', 0, 0, 0, 0),
    (4, 'Forum', 0, 0, 0, 0), (5, 'DataExchangeArea', 0, 0, 0, 0), (6, 'Document', 1, 1, 1, 1), (7, 'Link', 1, 1, 1, 1),
    (8, 'TrainingTitle', 1, 1, 1, 1), (9, 'Video', 1, 1, 1, 1), (15, 'Feedback', 0, 0, 0, 0),
    (1000, 'EduOffer', 1, 0, 0, 1), (1001, 'Module', 1, 1, 1, 1);

CREATE TABLE tblLearningTypes (
    id int NOT NULL PRIMARY KEY,
    name nvarchar(100) NOT NULL COLLATE NOCASE,
    -- the key of its resource text AdminTool.General.Lists.LearningType.<codekey>
    codekey nvarchar(50) NULL COLLATE NOCASE
);

-- items: the common part of all learning objects (one row per committed or temporary version)
CREATE TABLE tblItems (
    id uniqueidentifier NOT NULL COLLATE NOCASE,
    version int NOT NULL DEFAULT 1,
    isTempVersion bit NOT NULL DEFAULT 0,
    mainVersion int NULL,
    mandator_id uniqueidentifier NOT NULL COLLATE NOCASE,
    itemType_id int NOT NULL,
    isExternal tinyint NOT NULL DEFAULT 0,
    language_id int NULL,
    learningType_id int NULL,
    learningContent nvarchar(-1) NULL COLLATE NOCASE,
    certificate_id uniqueidentifier NULL COLLATE NOCASE,
    isAvailableForLearners tinyint NOT NULL DEFAULT 1,
    isVisibleInEducationCard tinyint NOT NULL DEFAULT 1,
    title nvarchar(255) NOT NULL COLLATE NOCASE,
    titleForLearners nvarchar(255) NULL COLLATE NOCASE,
    tag nvarchar(100) NULL COLLATE NOCASE,
    tag2 nvarchar(100) NULL COLLATE NOCASE,
    description nvarchar(-1) NULL COLLATE NOCASE,
    educationTime int NOT NULL DEFAULT 0,
    canRescore tinyint NOT NULL DEFAULT 0,
    canRescoreAfterExpiration tinyint NOT NULL DEFAULT 0,
    hasEducationTimePrecondition tinyint NOT NULL DEFAULT 0,
    firstReminderVariantTemplate_id uniqueidentifier NULL COLLATE NOCASE,
    secondReminderVariantTemplate_id uniqueidentifier NULL COLLATE NOCASE,
    expirationReminderVariantTemplate_id uniqueidentifier NULL COLLATE NOCASE,
    beginReminderVariantTemplate_id uniqueidentifier NULL COLLATE NOCASE,
    overrideInitialMonths int NULL,
    overrideSpanMonths int NULL,
    overrideAlertSpanMonths int NULL,
    override2ndAlertSpanWeeks tinyint NULL,
    requalificationPeriodType int NULL,
    newCreditPointsSpanMonths int NULL,
    owner_id int NOT NULL DEFAULT -1,
    rightGlobal int NOT NULL DEFAULT 2,
    isReadonly tinyint NOT NULL DEFAULT 0,
    isLinkGenerated bit NOT NULL DEFAULT 0,
    isInfoLinkGenerated bit NOT NULL DEFAULT 0,
    image_file_id uniqueidentifier NULL COLLATE NOCASE,
    trainerInfo nvarchar(-1) NULL COLLATE NOCASE,
    isRateable tinyint NOT NULL DEFAULT 0,
    showRatingFromOthers tinyint NOT NULL DEFAULT 0,
    ratingReminderWeeks int NULL,
    isAvailableForEduCatalog bit NOT NULL DEFAULT 0,
    isRestrictedByTargetGroup bit NOT NULL DEFAULT 0,
    costs decimal(18, 2) NULL,
    cancellationPolicy nvarchar(-1) NULL COLLATE NOCASE,
    requirements nvarchar(-1) NULL COLLATE NOCASE,
    contact_id uniqueidentifier NULL COLLATE NOCASE,
    isPermissionRequired bit NOT NULL DEFAULT 0,
    maximumParticipants int NULL,
    deleteAfterYears int NULL,
    certificationType int NULL,
    certYearlyInterval tinyint NULL,
    certYearlyStartYear smallint NULL,
    managerFirstReminderNotificationVariant_id uniqueidentifier NULL COLLATE NOCASE,
    managerFirstReminderNotificationRecipients int NULL,
    managerSecondReminderNotificationVariant_id uniqueidentifier NULL COLLATE NOCASE,
    managerSecondReminderNotificationRecipients int NULL,
    contentOwner nvarchar(255) NULL COLLATE NOCASE,
    infoUrl nvarchar(2048) NULL COLLATE NOCASE,
    created datetime NULL,
    createdBy_user_id int NULL,
    versionCreated datetime NULL,
    versionCreatedBy_user_id int NULL,
    deleted datetime NULL,
    deletedBy_user_id int NULL,
    PRIMARY KEY (id, version)
);

-- the current row of each item: its committed version with the highest number
CREATE VIEW vItemsCurrent AS
SELECT i.* FROM tblItems i
WHERE i.isTempVersion = 0
  AND i.version = (SELECT MAX(x.version) FROM tblItems x WHERE x.id = i.id AND x.isTempVersion = 0);

-- rights of organisation units on an item (relation table, versioned by item_id)
CREATE TABLE tblItemsOUPermissions (
    item_id uniqueidentifier NOT NULL COLLATE NOCASE,
    organisationUnit_id uniqueidentifier NOT NULL COLLATE NOCASE,
    permission int NOT NULL,
    version int NOT NULL DEFAULT 1,
    isTempVersion bit NOT NULL DEFAULT 0
);

-- the tutors of an item (users who look after the learners of a theme, document, ...), in their order
CREATE TABLE tblItemTutors (
    item_id uniqueidentifier NOT NULL COLLATE NOCASE,
    user_id int NOT NULL REFERENCES tableUsers (intUserCn),
    sortOrder int NOT NULL DEFAULT 0,
    PRIMARY KEY (item_id, user_id)
);

-- the uploaded content of an item (zip folder of a theme, file of a document, ...)
CREATE TABLE tblItemContents (
    item_id uniqueidentifier NOT NULL COLLATE NOCASE,
    version int NOT NULL DEFAULT 1,
    isTempVersion bit NOT NULL DEFAULT 0,
    mandator_id uniqueidentifier NULL COLLATE NOCASE,
    name nvarchar(255) NULL COLLATE NOCASE,
    size bigint NULL,
    checksum nvarchar(100) NULL COLLATE NOCASE,
    contentTypeFolder nvarchar(255) NULL COLLATE NOCASE,
    currentContentFolder nvarchar(255) NULL COLLATE NOCASE,
    PRIMARY KEY (item_id, version)
);

-- simple versioned objects (qualifications, main focuses, chats, protocol types, ...)
CREATE TABLE tblObjects (
    id uniqueidentifier NOT NULL COLLATE NOCASE,
    version int NOT NULL DEFAULT 1,
    isTempVersion bit NOT NULL DEFAULT 0,
    mandator_id uniqueidentifier NOT NULL COLLATE NOCASE,
    objectType int NOT NULL,
    title nvarchar(255) NULL COLLATE NOCASE,
    titleForLearners nvarchar(255) NULL COLLATE NOCASE,
    description nvarchar(-1) NULL COLLATE NOCASE,
    created datetime NULL,
    createdBy_user_id int NULL,
    modified datetime NULL,
    modifiedBy_user_id int NULL,
    deleted datetime NULL,
    deletedBy_user_id int NULL,
    PRIMARY KEY (id, version)
);

-- education catalog availability of an item
CREATE TABLE tblItemEduCatalogTargetGroups (
    item_id uniqueidentifier NOT NULL COLLATE NOCASE,
    targetGroup_id int NOT NULL,
    PRIMARY KEY (item_id, targetGroup_id)
);
CREATE TABLE tblItemEduCatalogOrganisationUnits (
    item_id uniqueidentifier NOT NULL COLLATE NOCASE,
    organisationUnit_id uniqueidentifier NOT NULL COLLATE NOCASE,
    PRIMARY KEY (item_id, organisationUnit_id)
);

-- rating categories left out of the rating of an item
CREATE TABLE tblItemExcludedRatingCategories (
    item_id uniqueidentifier NOT NULL COLLATE NOCASE,
    ratingCategory_id uniqueidentifier NOT NULL COLLATE NOCASE,
    PRIMARY KEY (item_id, ratingCategory_id)
);

-- target groups left out of the recertification of an item (relation table, versioned by item_id)
CREATE TABLE tblRecertificationExcludedTargetGroups (
    item_id uniqueidentifier NOT NULL COLLATE NOCASE,
    targetGroup_id int NOT NULL,
    version int NOT NULL DEFAULT 1,
    isTempVersion bit NOT NULL DEFAULT 0
);

-- the certification (recertification) types of items (enum CertificationType); a mandator works with those its setting
-- Items.AllowedCertificationTypes lists (comma separated ids; else the default mandator's; else all of them)
CREATE TABLE tblCertificationTypes (
    id int NOT NULL PRIMARY KEY,
    name nvarchar(50) NOT NULL COLLATE NOCASE
);
INSERT INTO tblCertificationTypes (id, name) VALUES (0, 'None'), (1, 'FixInterval'), (2, 'CalendarYearlyRecurrent'), (3, 'CalendarYearlyOnce');

-- contacts of items and topic areas (and the mandator's list of contacts)
CREATE TABLE tblContacts (
    id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    mandator_id uniqueidentifier NOT NULL COLLATE NOCASE,
    name nvarchar(255) NULL COLLATE NOCASE,
    description nvarchar(-1) NULL COLLATE NOCASE,
    telephoneNumber nvarchar(100) NULL COLLATE NOCASE,
    email nvarchar(255) NULL COLLATE NOCASE,
    foto_file_id uniqueidentifier NULL COLLATE NOCASE,
    item_id uniqueidentifier NULL COLLATE NOCASE,
    topicArea_id uniqueidentifier NULL COLLATE NOCASE,
    isVeldabexContact bit NOT NULL DEFAULT 0,
    sortOrder int NOT NULL DEFAULT 0
);

-- annotations (notes with an optional file) and the objects they are applied to
CREATE TABLE tblAnnotations (
    id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    mandator_id uniqueidentifier NOT NULL COLLATE NOCASE,
    title nvarchar(255) NULL COLLATE NOCASE,
    description nvarchar(-1) NULL COLLATE NOCASE,
    annotationType_id int NOT NULL DEFAULT 0,
    file_id uniqueidentifier NULL COLLATE NOCASE,
    node_id int NULL,
    created datetime NULL,
    createdBy_user_id int NULL,
    modified datetime NULL,
    modifiedBy_user_id int NULL
);
CREATE TABLE tblObjectsAnnotations (
    annotation_id uniqueidentifier NOT NULL COLLATE NOCASE,
    object_id uniqueidentifier NOT NULL COLLATE NOCASE,
    PRIMARY KEY (annotation_id, object_id)
);

-- forums and information exchange areas of the learner desktop (items of type 4 and 5): the users an area is blocked
-- for, the postings of a forum (topics: parent_id NULL) with who read them, the files of an exchange area with who
-- downloaded them
CREATE TABLE tblItemsBlockedUsers (
    item_id uniqueidentifier NOT NULL COLLATE NOCASE,
    user_id int NOT NULL,
    created datetime NULL,
    createdBy_user_id int NULL,
    PRIMARY KEY (item_id, user_id)
);

CREATE TABLE tblForumMessages (
    id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    forum_id uniqueidentifier NOT NULL COLLATE NOCASE,
    parent_id uniqueidentifier NULL COLLATE NOCASE,
    user_id int NOT NULL,
    subject nvarchar(255) NULL COLLATE NOCASE,
    body nvarchar(-1) NULL,
    created datetime NOT NULL DEFAULT (getdate()),
    deleted datetime NULL
);

CREATE TABLE tblForumMessagesRead (
    message_id uniqueidentifier NOT NULL COLLATE NOCASE REFERENCES tblForumMessages (id),
    user_id int NOT NULL,
    readDate datetime NOT NULL DEFAULT (getdate()),
    PRIMARY KEY (message_id, user_id)
);

CREATE TABLE tblDataExchangeFiles (
    id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    dataExchange_id uniqueidentifier NOT NULL COLLATE NOCASE,
    file_id uniqueidentifier NOT NULL COLLATE NOCASE,
    user_id int NOT NULL,
    created datetime NOT NULL DEFAULT (getdate()),
    deleted datetime NULL
);

CREATE TABLE tblDataExchangeFilesDownloads (
    dataExchangeFile_id uniqueidentifier NOT NULL COLLATE NOCASE REFERENCES tblDataExchangeFiles (id),
    user_id int NOT NULL,
    downloaded datetime NOT NULL DEFAULT (getdate()),
    PRIMARY KEY (dataExchangeFile_id, user_id)
);

-- modules (items of type 1001; versioned) and their items (relation table, versioned by module_id; the flags the
-- module designer reads as numbers are int)
CREATE TABLE tblModules (
    id uniqueidentifier NOT NULL COLLATE NOCASE,
    version int NOT NULL DEFAULT 1,
    isTempVersion bit NOT NULL DEFAULT 0,
    mandator_id uniqueidentifier NOT NULL COLLATE NOCASE,
    timeRestrictionType int NOT NULL DEFAULT 0,
    availableFromWeeks int NULL,
    availableToWeeks int NULL,
    availableFrom datetime NULL,
    availableTo datetime NULL,
    scoringMode int NULL,
    sortOrder int NOT NULL DEFAULT 0,
    addItemScoreToModuleScore bit NOT NULL DEFAULT 0,
    participants nvarchar(-1) NULL COLLATE NOCASE,
    courseUnits nvarchar(-1) NULL COLLATE NOCASE,
    trainers nvarchar(-1) NULL COLLATE NOCASE,
    isCurriculum bit NOT NULL DEFAULT 0,
    target nvarchar(-1) NULL COLLATE NOCASE,
    showInAppointments bit NOT NULL DEFAULT 0,
    notificationEnabled bit NOT NULL DEFAULT 0,
    notificationStartWeeks int NULL,
    notificationEndWeeks int NULL,
    repeatNotificationInWeeks int NULL,
    availabilityNotificationEnabled bit NOT NULL DEFAULT 0,
    countAllTrainingTitlesForStatus bit NOT NULL DEFAULT 0,
    viewMode int NOT NULL DEFAULT 0,
    learningPathBackgroundType int NOT NULL DEFAULT 0,
    chat_id uniqueidentifier NULL COLLATE NOCASE,
    PRIMARY KEY (id, version)
);
CREATE TABLE tblModuleItems (
    id uniqueidentifier NOT NULL COLLATE NOCASE,
    module_id uniqueidentifier NOT NULL COLLATE NOCASE,
    item_id uniqueidentifier NOT NULL COLLATE NOCASE,
    itemType_id int NULL,
    version int NOT NULL DEFAULT 1,
    isTempVersion bit NOT NULL DEFAULT 0,
    itemVersion int NULL,
    forceCompletion bit NOT NULL DEFAULT 0,
    isMandatory bit NOT NULL DEFAULT 0,
    expirationDate datetime NULL,
    beginDate datetime NULL,
    hasExamBeginDate bit NOT NULL DEFAULT 0,
    hidden int NOT NULL DEFAULT 0,
    manualStart int NOT NULL DEFAULT 0,
    availableFrom datetime NULL,
    availableTo datetime NULL,
    showInAppointments int NOT NULL DEFAULT 0,
    sortOrder int NOT NULL DEFAULT 0,
    isPrecondition int NOT NULL DEFAULT 0,
    dependsOnPreconditions int NOT NULL DEFAULT 0,
    isOptional int NOT NULL DEFAULT 0,
    isStartOfModule bit NOT NULL DEFAULT 0,
    isEndOfModule bit NOT NULL DEFAULT 0,
    hasElearning bit NOT NULL DEFAULT 0
);

-- topic areas (catalogue structure; their texts per language in tblResources), their items and curriculum education offers
CREATE TABLE tblTopicAreas (
    id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    mandator_id uniqueidentifier NOT NULL COLLATE NOCASE,
    tag nvarchar(100) NULL COLLATE NOCASE,
    sortOrder int NOT NULL DEFAULT 0,
    isLinkGenerated bit NOT NULL DEFAULT 0,
    image_file_id uniqueidentifier NULL COLLATE NOCASE,
    localizedTitle_id uniqueidentifier NULL COLLATE NOCASE,
    localizedTitleForLearners_id uniqueidentifier NULL COLLATE NOCASE,
    localizedDescription_id uniqueidentifier NULL COLLATE NOCASE,
    contact_id uniqueidentifier NULL COLLATE NOCASE,
    created datetime NULL,
    createdBy_user_id int NULL,
    modified datetime NULL,
    modifiedBy_user_id int NULL,
    deleted datetime NULL,
    deletedBy_user_id int NULL
);
CREATE TABLE tblTopicAreaItems (
    topicArea_id uniqueidentifier NOT NULL COLLATE NOCASE,
    item_id uniqueidentifier NOT NULL COLLATE NOCASE,
    sortOrder int NOT NULL DEFAULT 0,
    PRIMARY KEY (topicArea_id, item_id)
);
CREATE TABLE tblTopicAreaEduOffers (
    topicArea_id uniqueidentifier NOT NULL COLLATE NOCASE,
    eduOffer_id uniqueidentifier NOT NULL COLLATE NOCASE,
    sortOrder int NOT NULL DEFAULT 0,
    PRIMARY KEY (topicArea_id, eduOffer_id)
);


-- item assignment and booking of users (non-training items, curricula)
CREATE TABLE tblUserItemAssignments (
    user_id int NOT NULL,
    item_id uniqueidentifier NOT NULL COLLATE NOCASE,
    assigned datetime NULL,
    PRIMARY KEY (user_id, item_id)
);
CREATE TABLE tblUserItemBookings (
    user_id int NOT NULL,
    item_id uniqueidentifier NOT NULL COLLATE NOCASE,
    bookingState nvarchar(50) NOT NULL COLLATE NOCASE,
    reason nvarchar(-1) NULL COLLATE NOCASE,
    expectations nvarchar(-1) NULL COLLATE NOCASE,
    overnightOption int NULL,
    requested datetime NULL,
    modified datetime NULL,
    modifiedBy_user_id int NULL,
    PRIMARY KEY (user_id, item_id)
);

-- locks a process holds on a user's item while it changes the user's data in it (SCORM commit, voluntary override)
CREATE TABLE tblUserItemLocks (
    user_id int NOT NULL,
    item_id uniqueidentifier NOT NULL COLLATE NOCASE,
    created datetime NOT NULL,
    PRIMARY KEY (user_id, item_id)
);

-- education offers (items of type 1000; versioned), their modules ("seminars" in the procedures' parameters;
-- relation table, versioned by eduOffer_id) and target groups
CREATE TABLE tblEduOffers (
    id uniqueidentifier NOT NULL COLLATE NOCASE,
    version int NOT NULL DEFAULT 1,
    isTempVersion bit NOT NULL DEFAULT 0,
    mandator_id uniqueidentifier NOT NULL COLLATE NOCASE,
    sortOrder int NULL,
    isMandatory int NOT NULL DEFAULT 0,
    weight int NULL,
    PRIMARY KEY (id, version)
);
CREATE TABLE tblEduOfferModules (
    eduOffer_id uniqueidentifier NOT NULL COLLATE NOCASE,
    module_id uniqueidentifier NOT NULL COLLATE NOCASE,
    version int NOT NULL DEFAULT 1,
    isTempVersion bit NOT NULL DEFAULT 0,
    moduleVersion int NULL,
    sortOrder int NOT NULL DEFAULT 0,
    isPrecondition bit NOT NULL DEFAULT 0,
    dependsOnPreconditions bit NOT NULL DEFAULT 0
);
CREATE TABLE tblEduOfferTargetGroups (
    eduOffer_id uniqueidentifier NOT NULL COLLATE NOCASE,
    targetGroup_id int NOT NULL,
    PRIMARY KEY (eduOffer_id, targetGroup_id)
);
-- the items a target group reaches: its education offers, their modules and the modules' items (committed sets)
CREATE VIEW vTargetGroupItems AS
SELECT et.targetGroup_id, et.eduOffer_id AS item_id FROM tblEduOfferTargetGroups et
UNION
SELECT et.targetGroup_id, em.module_id FROM tblEduOfferTargetGroups et
JOIN tblEduOfferModules em ON em.eduOffer_id = et.eduOffer_id AND em.isTempVersion = 0
UNION
SELECT et.targetGroup_id, mi.item_id FROM tblEduOfferTargetGroups et
JOIN tblEduOfferModules em ON em.eduOffer_id = et.eduOffer_id AND em.isTempVersion = 0
JOIN tblModuleItems mi ON mi.module_id = em.module_id AND mi.isTempVersion = 0;
-- the items assigned to a user: directly, or through his target groups
CREATE VIEW vUserItemsAssigned AS
SELECT a.user_id, a.item_id FROM tblUserItemAssignments a
UNION
SELECT ut.UserCn, tgi.item_id FROM tblUsersTargetGroups ut JOIN vTargetGroupItems tgi ON tgi.targetGroup_id = ut.targetGroup_id;

-- the items a user has and how (UserItemAssignmentMode): assigned to him (4), in a module or education offer assigned
-- to him (2), or in the chain education offer - module - item of an education offer of one of his target groups (1);
-- eduOffer_id and module_id: where the item was found
CREATE VIEW vUserItems AS
SELECT a.user_id, a.item_id, 4 AS assignedType_id, NULL AS eduOffer_id, NULL AS module_id
FROM tblUserItemAssignments a
UNION
SELECT a.user_id, mi.item_id, 2, NULL, mi.module_id
FROM tblUserItemAssignments a JOIN tblModuleItems mi ON mi.module_id = a.item_id AND mi.isTempVersion = 0
UNION
SELECT a.user_id, em.module_id, 2, em.eduOffer_id, NULL
FROM tblUserItemAssignments a JOIN tblEduOfferModules em ON em.eduOffer_id = a.item_id AND em.isTempVersion = 0
UNION
SELECT a.user_id, mi.item_id, 2, em.eduOffer_id, mi.module_id
FROM tblUserItemAssignments a JOIN tblEduOfferModules em ON em.eduOffer_id = a.item_id AND em.isTempVersion = 0
JOIN tblModuleItems mi ON mi.module_id = em.module_id AND mi.isTempVersion = 0
UNION
SELECT ut.UserCn, et.eduOffer_id, 1, et.eduOffer_id, NULL
FROM tblUsersTargetGroups ut JOIN tblEduOfferTargetGroups et ON et.targetGroup_id = ut.targetGroup_id
UNION
SELECT ut.UserCn, em.module_id, 1, et.eduOffer_id, NULL
FROM tblUsersTargetGroups ut JOIN tblEduOfferTargetGroups et ON et.targetGroup_id = ut.targetGroup_id
JOIN tblEduOfferModules em ON em.eduOffer_id = et.eduOffer_id AND em.isTempVersion = 0
UNION
SELECT ut.UserCn, mi.item_id, 1, et.eduOffer_id, mi.module_id
FROM tblUsersTargetGroups ut JOIN tblEduOfferTargetGroups et ON et.targetGroup_id = ut.targetGroup_id
JOIN tblEduOfferModules em ON em.eduOffer_id = et.eduOffer_id AND em.isTempVersion = 0
JOIN tblModuleItems mi ON mi.module_id = em.module_id AND mi.isTempVersion = 0;

-- the items the education catalog offers a user: available for the catalog and for learners, not deleted, and when
-- restricted by target group, to the members of its catalog target groups and organisation units
CREATE VIEW vUserCatalogItems AS
SELECT u.intUserCn AS user_id, u.mandator_id AS user_mandator_id, i.id AS item_id, i.mandator_id AS item_mandator_id,
       i.itemType_id
FROM v_Users u
JOIN vItemsCurrent i ON i.isAvailableForEduCatalog = 1 AND i.isAvailableForLearners = 1 AND i.deleted IS NULL
WHERE i.isRestrictedByTargetGroup = 0
   OR EXISTS (SELECT 1 FROM tblItemEduCatalogTargetGroups ct JOIN tblUsersTargetGroups ut ON ut.targetGroup_id = ct.targetGroup_id
              WHERE ct.item_id = i.id AND ut.UserCn = u.intUserCn)
   OR EXISTS (SELECT 1 FROM tblItemEduCatalogOrganisationUnits co JOIN tblUsersOrganisationUnits uo ON uo.organisationunit_id = co.organisationUnit_id
              WHERE co.item_id = i.id AND uo.user_id = u.intUserCn);
-- the items users get through their target groups: target group, education offer, module (committed sets)
CREATE VIEW vUserEduOfferItems AS
SELECT DISTINCT ut.UserCn AS user_id, et.targetGroup_id, et.eduOffer_id, em.module_id, mi.item_id
FROM tblUsersTargetGroups ut
JOIN tblEduOfferTargetGroups et ON et.targetGroup_id = ut.targetGroup_id
JOIN tblEduOfferModules em ON em.eduOffer_id = et.eduOffer_id AND em.isTempVersion = 0
JOIN tblModuleItems mi ON mi.module_id = em.module_id AND mi.isTempVersion = 0;

-- WBT themes (items of type 1; versioned), their course structure (relation table, versioned by theme_id), the LOM
-- metadata of the manifest (ref_id: the identifier of the manifest element it belongs to) with catalog entries, and the
-- names of the LOM elements and manifest tags
CREATE TABLE tblThemes (
    id uniqueidentifier NOT NULL COLLATE NOCASE,
    version int NOT NULL DEFAULT 1,
    isTempVersion bit NOT NULL DEFAULT 0,
    mandator_id uniqueidentifier NOT NULL COLLATE NOCASE,
    url nvarchar(1000) NULL COLLATE NOCASE,
    published int NOT NULL DEFAULT 0,
    importedDate datetime NULL,
    displayInEducationOffer_old bit NOT NULL DEFAULT 0,
    isExercise bit NOT NULL DEFAULT 0,
    themeViewerOptions int NOT NULL DEFAULT 0,
    themeVersion nvarchar(100) NULL COLLATE NOCASE,
    keepScormDataDays int NULL,
    calcStatusIncludeCompleted int NOT NULL DEFAULT 0,
    calcStatusIncludeExercises int NOT NULL DEFAULT 0,
    calcStatusIncludeExams int NOT NULL DEFAULT 0,
    calcStatusUseBestValues int NOT NULL DEFAULT 0,
    statusThreshold float NULL,
    manifest_id nvarchar(255) NULL COLLATE NOCASE,
    player_id nvarchar(255) NULL COLLATE NOCASE,
    importPath nvarchar(1000) NULL COLLATE NOCASE,
    importedBy_user_id int NULL,
    targetDevice int NOT NULL DEFAULT 0,
    learningObjective nvarchar(-1) NULL COLLATE NOCASE,
    learningDuration float NULL,
    themeWidth int NULL,
    themeHeight int NULL,
    doPseudonymiseScormData bit NOT NULL DEFAULT 0,
    updateNotificationMailsending bit NULL,
    updateNotificationText nvarchar(-1) NULL COLLATE NOCASE,
    childCount int NOT NULL DEFAULT 0,
    PRIMARY KEY (id, version)
);
CREATE TABLE tblThemeStructures (
    id uniqueidentifier NOT NULL COLLATE NOCASE,
    theme_id uniqueidentifier NOT NULL COLLATE NOCASE,
    version int NOT NULL DEFAULT 1,
    isTempVersion bit NOT NULL DEFAULT 0,
    parent_id uniqueidentifier NULL COLLATE NOCASE,
    title nvarchar(1000) NULL COLLATE NOCASE,
    identifier nvarchar(1000) NULL COLLATE NOCASE,
    visible int NOT NULL DEFAULT 1,
    href nvarchar(2000) NULL COLLATE NOCASE,
    sortOrder int NOT NULL DEFAULT 0,
    countVisibleChildren int NOT NULL DEFAULT 0,
    trackable int NOT NULL DEFAULT 0,
    masteryscore int NOT NULL DEFAULT 0,
    isExam int NOT NULL DEFAULT 0,
    isExercise int NOT NULL DEFAULT 0
);
CREATE TABLE tblLOMs (
    id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    name nvarchar(100) NOT NULL COLLATE NOCASE
);
INSERT INTO tblLOMs (id, name) VALUES
    ('8fd9af39-f95c-5aca-981f-17cd49b51710', 'aggregationlevel'),
    ('4671d6fc-465a-5162-8af0-71065a162e75', 'author'),
    ('ec5d3e6c-d241-542f-8922-27eb4037d79a', 'catalog'),
    ('0c6b5c4a-8180-58cb-b602-c530eea836b2', 'catalogentry'),
    ('357ee1bf-f630-594f-880a-6d81c9fe3525', 'centity'),
    ('b654f34a-c3d8-57c3-8c5b-81ba7d4a763e', 'contribute'),
    ('2055ef68-0a26-597f-a59a-098df52aa1ae', 'coverage'),
    ('9d6a54a0-1795-5e90-94c1-5df707ba22b5', 'datafromlms'),
    ('3fc61b5c-6caa-586d-a721-fbb503099fbd', 'date'),
    ('372e7ada-0176-56d7-83eb-bd7e72375523', 'datetime'),
    ('2eea08de-4168-57dd-9783-37719b921bcc', 'description'),
    ('a718b8c7-d8cb-5c19-9333-9ffd3db8630a', 'difficulty'),
    ('7f7888eb-7ac0-5e03-8598-7e3038a7eef7', 'educational'),
    ('00892595-65cd-5ac1-a70f-d3d45a90b355', 'general'),
    ('6407518f-57dd-5d16-bc29-87be8c0b6465', 'identifier'),
    ('54a2e166-05ec-5455-b619-d0de5ae84307', 'intendedenduserrole'),
    ('325af4c3-2107-529c-a544-5d87524b6569', 'item'),
    ('fffb217d-faf6-53f3-9e58-75a966ad4a77', 'keyword'),
    ('8220ecd6-ccc3-51b2-a1bf-ab180e7caca9', 'language'),
    ('ff3464d3-9e70-5d83-a2e0-50441aedb54c', 'learningresourcetype'),
    ('50b333c7-cf22-59df-9c32-c5a9f1824c6a', 'lifecycle'),
    ('b7efe78b-9c31-5d00-ad96-3d64cfd45dc1', 'masteryscore'),
    ('443d262c-1536-5e59-b8c1-8fcfab6bd7f7', 'maxtimeallowed'),
    ('f39c8692-320f-5c72-b717-80ddfd300e13', 'metadatascheme'),
    ('44b04c99-680c-5ead-b858-b26708a9ac1e', 'metametadata'),
    ('ab7d8e3b-911f-53dd-ab1a-73b1cd6af1a0', 'prerequisites'),
    ('0bd382c4-4381-556d-b5e1-511aa8e0eec9', 'resource'),
    ('e0cd61d1-9edc-5e13-9077-c203fc859add', 'rights'),
    ('8da70681-88bd-56bb-bad8-06a011eaae78', 'role'),
    ('d6424a1f-6ad0-5ef6-ab9f-f87f9d5809ac', 'scormitemtype'),
    ('c6f93e87-7589-5bb5-bb41-774d8291ac2f', 'scormresourcetype'),
    ('ffc4bb9e-32de-522a-acba-006eca2b53a2', 'status'),
    ('8113143b-c093-5b67-9aed-c8e0eac3d666', 'structure'),
    ('8d7a2f90-c6b3-5f9b-9417-49b58ec838ce', 'timelimitaction'),
    ('97089d21-3ced-50db-bc2e-3d511e5bea8a', 'title'),
    ('8755fe1c-3355-53f5-b585-5a27add69caa', 'typicallearningtime'),
    ('fb556670-8c7f-5688-a0eb-8018ac7d92cf', 'vcard'),
    ('5ce8f383-5ef6-5813-ab3c-0057251c577f', 'version'),
    ('0db2c005-d0ab-56bf-9329-147128584fea', 'classification'),
    ('b1e105c6-283c-56bc-b0f0-04fb149daea5', 'purpose'),
    ('dcc06941-6f64-5e47-8943-2c5fbbd6232f', 'source'),
    ('9ec08f5f-f538-510a-bf74-c86c7d0bafff', 'value'),
    ('09f074c9-aacb-58ac-8264-f919fa7b197f', 'entry');
CREATE TABLE tblManifestTags (
    id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    name nvarchar(100) NOT NULL COLLATE NOCASE
);
INSERT INTO tblManifestTags (id, name) VALUES
    ('3ebcbb3e-49cc-5e97-ae09-09f010279c0f', 'general'),
    ('da7179ba-3b88-5438-b1f9-60dcce72695c', 'item'),
    ('724d97fb-a211-54c3-8462-a3b9302b1e2a', 'resource');
CREATE TABLE tblLOMMetadata (
    id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    theme_id uniqueidentifier NOT NULL COLLATE NOCASE,
    themestructure_id uniqueidentifier NULL COLLATE NOCASE,
    parent_id uniqueidentifier NULL COLLATE NOCASE,
    lom_id uniqueidentifier NOT NULL COLLATE NOCASE,
    language_id int NULL,
    data nvarchar(-1) NULL COLLATE NOCASE,
    ref_id nvarchar(1024) NULL COLLATE NOCASE,
    manifesttag_id uniqueidentifier NULL COLLATE NOCASE
);
CREATE TABLE tblCatalogEntries (
    metadata_id uniqueidentifier NOT NULL COLLATE NOCASE,
    catalog nvarchar(1000) NULL COLLATE NOCASE,
    entry nvarchar(1000) NULL COLLATE NOCASE
);

-- items a learner marked as favorites
CREATE TABLE tblLearnerFavorites (
    user_id int NOT NULL,
    item_id uniqueidentifier NOT NULL COLLATE NOCASE,
    created datetime NULL,
    PRIMARY KEY (user_id, item_id)
);

-- == i19b ==

-- SCORM 1.2 run-time (src/Scorm): the data types of the data model, their values (vocabulary words, or further types a
-- value may also have: ValueID groups the rows of one type), and the data model elements with their rules
CREATE TABLE tblSCORMDataType (
    ID uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    Type nvarchar(50) NOT NULL COLLATE NOCASE
);
CREATE TABLE tblSCORMValue (
    ID uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    ValueID uniqueidentifier NULL COLLATE NOCASE,
    Data nvarchar(255) NULL COLLATE NOCASE,
    TypeID uniqueidentifier NULL COLLATE NOCASE REFERENCES tblSCORMDataType (ID)
);
CREATE TABLE tblSCORMVariable (
    ID uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    Name nvarchar(255) NOT NULL UNIQUE COLLATE NOCASE,
    TypeID uniqueidentifier NOT NULL COLLATE NOCASE REFERENCES tblSCORMDataType (ID),
    ValueID uniqueidentifier NULL COLLATE NOCASE,
    Array tinyint NOT NULL DEFAULT 0,
    AllowEmpty tinyint NOT NULL DEFAULT 0,
    AllowRead tinyint NOT NULL DEFAULT 1,
    AllowWrite tinyint NOT NULL DEFAULT 0,
    ScopeIsTheme tinyint NOT NULL DEFAULT 0,
    LOMID uniqueidentifier NULL COLLATE NOCASE,
    ValueInitial uniqueidentifier NULL COLLATE NOCASE REFERENCES tblSCORMValue (ID)
);
INSERT INTO tblSCORMDataType (ID, Type) VALUES
    ('5c0a7e00-0000-0000-0000-000000000001', 'CMIBlank'),
    ('5c0a7e00-0000-0000-0000-000000000002', 'CMIBoolean'),
    ('5c0a7e00-0000-0000-0000-000000000003', 'CMIDecimal'),
    ('5c0a7e00-0000-0000-0000-000000000004', 'CMIFeedBack'),
    ('5c0a7e00-0000-0000-0000-000000000005', 'CMIIdentifier'),
    ('5c0a7e00-0000-0000-0000-000000000006', 'CMIInteger'),
    ('5c0a7e00-0000-0000-0000-000000000007', 'CMISInteger'),
    ('5c0a7e00-0000-0000-0000-000000000008', 'CMIString255'),
    ('5c0a7e00-0000-0000-0000-000000000009', 'CMIString4096'),
    ('5c0a7e00-0000-0000-0000-000000000010', 'CMITime'),
    ('5c0a7e00-0000-0000-0000-000000000011', 'CMITimespan'),
    ('5c0a7e00-0000-0000-0000-000000000012', 'CMIVocabulary');
INSERT INTO tblSCORMValue (ID, ValueID, Data, TypeID) VALUES
    ('5c0a7b00-0000-0000-0000-000000000001', '5c0a7a00-0000-0000-0000-000000000001', 'passed', NULL),
    ('5c0a7b00-0000-0000-0000-000000000002', '5c0a7a00-0000-0000-0000-000000000001', 'completed', NULL),
    ('5c0a7b00-0000-0000-0000-000000000003', '5c0a7a00-0000-0000-0000-000000000001', 'failed', NULL),
    ('5c0a7b00-0000-0000-0000-000000000004', '5c0a7a00-0000-0000-0000-000000000001', 'incomplete', NULL),
    ('5c0a7b00-0000-0000-0000-000000000005', '5c0a7a00-0000-0000-0000-000000000001', 'browsed', NULL),
    ('5c0a7b00-0000-0000-0000-000000000006', '5c0a7a00-0000-0000-0000-000000000001', 'not attempted', NULL),
    ('5c0a7b00-0000-0000-0000-000000000007', '5c0a7a00-0000-0000-0000-000000000002', 'time-out', NULL),
    ('5c0a7b00-0000-0000-0000-000000000008', '5c0a7a00-0000-0000-0000-000000000002', 'suspend', NULL),
    ('5c0a7b00-0000-0000-0000-000000000009', '5c0a7a00-0000-0000-0000-000000000002', 'logout', NULL),
    ('5c0a7b00-0000-0000-0000-000000000010', '5c0a7a00-0000-0000-0000-000000000002', '', NULL),
    ('5c0a7b00-0000-0000-0000-000000000011', '5c0a7a00-0000-0000-0000-000000000003', 'credit', NULL),
    ('5c0a7b00-0000-0000-0000-000000000012', '5c0a7a00-0000-0000-0000-000000000003', 'no-credit', NULL),
    ('5c0a7b00-0000-0000-0000-000000000013', '5c0a7a00-0000-0000-0000-000000000004', 'ab-initio', NULL),
    ('5c0a7b00-0000-0000-0000-000000000014', '5c0a7a00-0000-0000-0000-000000000004', 'resume', NULL),
    ('5c0a7b00-0000-0000-0000-000000000015', '5c0a7a00-0000-0000-0000-000000000004', '', NULL),
    ('5c0a7b00-0000-0000-0000-000000000016', '5c0a7a00-0000-0000-0000-000000000005', 'normal', NULL),
    ('5c0a7b00-0000-0000-0000-000000000017', '5c0a7a00-0000-0000-0000-000000000005', 'review', NULL),
    ('5c0a7b00-0000-0000-0000-000000000018', '5c0a7a00-0000-0000-0000-000000000005', 'browse', NULL),
    ('5c0a7b00-0000-0000-0000-000000000019', '5c0a7a00-0000-0000-0000-000000000006', '', '5c0a7e00-0000-0000-0000-000000000001'),
    ('5c0a7b00-0000-0000-0000-000000000020', '5c0a7a00-0000-0000-0000-000000000007', 'true-false', NULL),
    ('5c0a7b00-0000-0000-0000-000000000021', '5c0a7a00-0000-0000-0000-000000000007', 'choice', NULL),
    ('5c0a7b00-0000-0000-0000-000000000022', '5c0a7a00-0000-0000-0000-000000000007', 'fill-in', NULL),
    ('5c0a7b00-0000-0000-0000-000000000023', '5c0a7a00-0000-0000-0000-000000000007', 'matching', NULL),
    ('5c0a7b00-0000-0000-0000-000000000024', '5c0a7a00-0000-0000-0000-000000000007', 'performance', NULL),
    ('5c0a7b00-0000-0000-0000-000000000025', '5c0a7a00-0000-0000-0000-000000000007', 'sequencing', NULL),
    ('5c0a7b00-0000-0000-0000-000000000026', '5c0a7a00-0000-0000-0000-000000000007', 'likert', NULL),
    ('5c0a7b00-0000-0000-0000-000000000027', '5c0a7a00-0000-0000-0000-000000000007', 'numeric', NULL),
    ('5c0a7b00-0000-0000-0000-000000000028', '5c0a7a00-0000-0000-0000-000000000008', 'correct', NULL),
    ('5c0a7b00-0000-0000-0000-000000000029', '5c0a7a00-0000-0000-0000-000000000008', 'wrong', NULL),
    ('5c0a7b00-0000-0000-0000-000000000030', '5c0a7a00-0000-0000-0000-000000000008', 'unanticipated', NULL),
    ('5c0a7b00-0000-0000-0000-000000000031', '5c0a7a00-0000-0000-0000-000000000008', 'neutral', NULL),
    ('5c0a7b00-0000-0000-0000-000000000032', '5c0a7a00-0000-0000-0000-000000000008', '', '5c0a7e00-0000-0000-0000-000000000003'),
    ('5c0a7b00-0000-0000-0000-000000000033', '5c0a7a00-0000-0000-0000-000000000009', 'exit,message', NULL),
    ('5c0a7b00-0000-0000-0000-000000000034', '5c0a7a00-0000-0000-0000-000000000009', 'exit,no message', NULL),
    ('5c0a7b00-0000-0000-0000-000000000035', '5c0a7a00-0000-0000-0000-000000000009', 'continue,message', NULL),
    ('5c0a7b00-0000-0000-0000-000000000036', '5c0a7a00-0000-0000-0000-000000000009', 'continue,no message', NULL),
    ('5c0a7b00-0000-0000-0000-000000000037', NULL, '', NULL),
    ('5c0a7b00-0000-0000-0000-000000000038', NULL, 'credit', NULL),
    ('5c0a7b00-0000-0000-0000-000000000039', NULL, 'not attempted', NULL),
    ('5c0a7b00-0000-0000-0000-000000000040', NULL, 'ab-initio', NULL),
    ('5c0a7b00-0000-0000-0000-000000000041', NULL, '', NULL),
    ('5c0a7b00-0000-0000-0000-000000000042', NULL, '', NULL),
    ('5c0a7b00-0000-0000-0000-000000000043', NULL, '', NULL),
    ('5c0a7b00-0000-0000-0000-000000000044', NULL, '0000:00:00.00', NULL),
    ('5c0a7b00-0000-0000-0000-000000000045', NULL, 'normal', NULL),
    ('5c0a7b00-0000-0000-0000-000000000046', NULL, '', NULL),
    ('5c0a7b00-0000-0000-0000-000000000047', NULL, '0000:00:00.00', NULL),
    ('5c0a7b00-0000-0000-0000-000000000048', NULL, '', NULL),
    ('5c0a7b00-0000-0000-0000-000000000049', NULL, '', NULL),
    ('5c0a7b00-0000-0000-0000-000000000050', NULL, '', NULL),
    ('5c0a7b00-0000-0000-0000-000000000051', NULL, '', NULL),
    ('5c0a7b00-0000-0000-0000-000000000052', NULL, '', NULL),
    ('5c0a7b00-0000-0000-0000-000000000053', NULL, '', NULL),
    ('5c0a7b00-0000-0000-0000-000000000054', NULL, '', NULL),
    ('5c0a7b00-0000-0000-0000-000000000055', NULL, 'not attempted', NULL),
    ('5c0a7b00-0000-0000-0000-000000000056', NULL, '', NULL),
    ('5c0a7b00-0000-0000-0000-000000000057', NULL, '', NULL),
    ('5c0a7b00-0000-0000-0000-000000000058', NULL, 'continue,no message', NULL),
    ('5c0a7b00-0000-0000-0000-000000000059', NULL, '0', NULL),
    ('5c0a7b00-0000-0000-0000-000000000060', NULL, '', NULL),
    ('5c0a7b00-0000-0000-0000-000000000061', NULL, '0', NULL),
    ('5c0a7b00-0000-0000-0000-000000000062', NULL, '0', NULL);
INSERT INTO tblSCORMVariable (ID, Name, TypeID, ValueID, Array, AllowEmpty, AllowRead, AllowWrite, ScopeIsTheme, ValueInitial) VALUES
    ('5c0a7c00-0000-0000-0000-000000000001', 'cmi.core._children', '5c0a7e00-0000-0000-0000-000000000008', NULL, 0, 0, 1, 0, 0, NULL),
    ('5c0a7c00-0000-0000-0000-000000000002', 'cmi.core.student_id', '5c0a7e00-0000-0000-0000-000000000005', NULL, 0, 0, 1, 0, 0, NULL),
    ('5c0a7c00-0000-0000-0000-000000000003', 'cmi.core.student_name', '5c0a7e00-0000-0000-0000-000000000008', NULL, 0, 1, 1, 0, 0, NULL),
    ('5c0a7c00-0000-0000-0000-000000000004', 'cmi.core.lesson_location', '5c0a7e00-0000-0000-0000-000000000008', NULL, 0, 1, 1, 1, 0, '5c0a7b00-0000-0000-0000-000000000037'),
    ('5c0a7c00-0000-0000-0000-000000000005', 'cmi.core.credit', '5c0a7e00-0000-0000-0000-000000000012', '5c0a7a00-0000-0000-0000-000000000003', 0, 0, 1, 0, 0, '5c0a7b00-0000-0000-0000-000000000038'),
    ('5c0a7c00-0000-0000-0000-000000000006', 'cmi.core.lesson_status', '5c0a7e00-0000-0000-0000-000000000012', '5c0a7a00-0000-0000-0000-000000000001', 0, 0, 1, 1, 0, '5c0a7b00-0000-0000-0000-000000000039'),
    ('5c0a7c00-0000-0000-0000-000000000007', 'cmi.core.entry', '5c0a7e00-0000-0000-0000-000000000012', '5c0a7a00-0000-0000-0000-000000000004', 0, 1, 1, 0, 0, '5c0a7b00-0000-0000-0000-000000000040'),
    ('5c0a7c00-0000-0000-0000-000000000008', 'cmi.core.score._children', '5c0a7e00-0000-0000-0000-000000000008', NULL, 0, 0, 1, 0, 0, NULL),
    ('5c0a7c00-0000-0000-0000-000000000009', 'cmi.core.score.raw', '5c0a7e00-0000-0000-0000-000000000003', '5c0a7a00-0000-0000-0000-000000000006', 0, 1, 1, 1, 0, '5c0a7b00-0000-0000-0000-000000000041'),
    ('5c0a7c00-0000-0000-0000-000000000010', 'cmi.core.score.max', '5c0a7e00-0000-0000-0000-000000000003', '5c0a7a00-0000-0000-0000-000000000006', 0, 1, 1, 1, 0, '5c0a7b00-0000-0000-0000-000000000042'),
    ('5c0a7c00-0000-0000-0000-000000000011', 'cmi.core.score.min', '5c0a7e00-0000-0000-0000-000000000003', '5c0a7a00-0000-0000-0000-000000000006', 0, 1, 1, 1, 0, '5c0a7b00-0000-0000-0000-000000000043'),
    ('5c0a7c00-0000-0000-0000-000000000012', 'cmi.core.total_time', '5c0a7e00-0000-0000-0000-000000000011', NULL, 0, 0, 1, 0, 0, '5c0a7b00-0000-0000-0000-000000000044'),
    ('5c0a7c00-0000-0000-0000-000000000013', 'cmi.core.lesson_mode', '5c0a7e00-0000-0000-0000-000000000012', '5c0a7a00-0000-0000-0000-000000000005', 0, 0, 1, 0, 0, '5c0a7b00-0000-0000-0000-000000000045'),
    ('5c0a7c00-0000-0000-0000-000000000014', 'cmi.core.exit', '5c0a7e00-0000-0000-0000-000000000012', '5c0a7a00-0000-0000-0000-000000000002', 0, 1, 0, 1, 0, '5c0a7b00-0000-0000-0000-000000000046'),
    ('5c0a7c00-0000-0000-0000-000000000015', 'cmi.core.session_time', '5c0a7e00-0000-0000-0000-000000000011', NULL, 0, 0, 0, 1, 0, '5c0a7b00-0000-0000-0000-000000000047'),
    ('5c0a7c00-0000-0000-0000-000000000016', 'cmi.suspend_data', '5c0a7e00-0000-0000-0000-000000000009', NULL, 0, 1, 1, 1, 0, '5c0a7b00-0000-0000-0000-000000000048'),
    ('5c0a7c00-0000-0000-0000-000000000017', 'cmi.launch_data', '5c0a7e00-0000-0000-0000-000000000009', NULL, 0, 1, 1, 0, 0, '5c0a7b00-0000-0000-0000-000000000049'),
    ('5c0a7c00-0000-0000-0000-000000000018', 'cmi.comments', '5c0a7e00-0000-0000-0000-000000000009', NULL, 0, 1, 1, 1, 0, '5c0a7b00-0000-0000-0000-000000000050'),
    ('5c0a7c00-0000-0000-0000-000000000019', 'cmi.comments_from_lms', '5c0a7e00-0000-0000-0000-000000000009', NULL, 0, 1, 1, 0, 0, '5c0a7b00-0000-0000-0000-000000000051'),
    ('5c0a7c00-0000-0000-0000-000000000020', 'cmi.objectives._children', '5c0a7e00-0000-0000-0000-000000000008', NULL, 0, 0, 1, 0, 0, NULL),
    ('5c0a7c00-0000-0000-0000-000000000021', 'cmi.objectives._count', '5c0a7e00-0000-0000-0000-000000000006', NULL, 0, 0, 1, 0, 0, NULL),
    ('5c0a7c00-0000-0000-0000-000000000022', 'cmi.objectives.n.id', '5c0a7e00-0000-0000-0000-000000000005', NULL, 1, 0, 1, 1, 0, NULL),
    ('5c0a7c00-0000-0000-0000-000000000023', 'cmi.objectives.n.score._children', '5c0a7e00-0000-0000-0000-000000000008', NULL, 1, 0, 1, 0, 0, NULL),
    ('5c0a7c00-0000-0000-0000-000000000024', 'cmi.objectives.n.score.raw', '5c0a7e00-0000-0000-0000-000000000003', '5c0a7a00-0000-0000-0000-000000000006', 1, 1, 1, 1, 0, '5c0a7b00-0000-0000-0000-000000000052'),
    ('5c0a7c00-0000-0000-0000-000000000025', 'cmi.objectives.n.score.max', '5c0a7e00-0000-0000-0000-000000000003', '5c0a7a00-0000-0000-0000-000000000006', 1, 1, 1, 1, 0, '5c0a7b00-0000-0000-0000-000000000053'),
    ('5c0a7c00-0000-0000-0000-000000000026', 'cmi.objectives.n.score.min', '5c0a7e00-0000-0000-0000-000000000003', '5c0a7a00-0000-0000-0000-000000000006', 1, 1, 1, 1, 0, '5c0a7b00-0000-0000-0000-000000000054'),
    ('5c0a7c00-0000-0000-0000-000000000027', 'cmi.objectives.n.status', '5c0a7e00-0000-0000-0000-000000000012', '5c0a7a00-0000-0000-0000-000000000001', 1, 0, 1, 1, 0, '5c0a7b00-0000-0000-0000-000000000055'),
    ('5c0a7c00-0000-0000-0000-000000000028', 'cmi.student_data._children', '5c0a7e00-0000-0000-0000-000000000008', NULL, 0, 0, 1, 0, 0, NULL),
    ('5c0a7c00-0000-0000-0000-000000000029', 'cmi.student_data.mastery_score', '5c0a7e00-0000-0000-0000-000000000003', '5c0a7a00-0000-0000-0000-000000000006', 0, 1, 1, 0, 0, '5c0a7b00-0000-0000-0000-000000000056'),
    ('5c0a7c00-0000-0000-0000-000000000030', 'cmi.student_data.max_time_allowed', '5c0a7e00-0000-0000-0000-000000000011', NULL, 0, 1, 1, 0, 0, '5c0a7b00-0000-0000-0000-000000000057'),
    ('5c0a7c00-0000-0000-0000-000000000031', 'cmi.student_data.time_limit_action', '5c0a7e00-0000-0000-0000-000000000012', '5c0a7a00-0000-0000-0000-000000000009', 0, 1, 1, 0, 0, '5c0a7b00-0000-0000-0000-000000000058'),
    ('5c0a7c00-0000-0000-0000-000000000032', 'cmi.student_preference._children', '5c0a7e00-0000-0000-0000-000000000008', NULL, 0, 0, 1, 0, 0, NULL),
    ('5c0a7c00-0000-0000-0000-000000000033', 'cmi.student_preference.audio', '5c0a7e00-0000-0000-0000-000000000007', NULL, 0, 0, 1, 1, 1, '5c0a7b00-0000-0000-0000-000000000059'),
    ('5c0a7c00-0000-0000-0000-000000000034', 'cmi.student_preference.language', '5c0a7e00-0000-0000-0000-000000000008', NULL, 0, 1, 1, 1, 1, '5c0a7b00-0000-0000-0000-000000000060'),
    ('5c0a7c00-0000-0000-0000-000000000035', 'cmi.student_preference.speed', '5c0a7e00-0000-0000-0000-000000000007', NULL, 0, 0, 1, 1, 1, '5c0a7b00-0000-0000-0000-000000000061'),
    ('5c0a7c00-0000-0000-0000-000000000036', 'cmi.student_preference.text', '5c0a7e00-0000-0000-0000-000000000007', NULL, 0, 0, 1, 1, 1, '5c0a7b00-0000-0000-0000-000000000062'),
    ('5c0a7c00-0000-0000-0000-000000000037', 'cmi.interactions._children', '5c0a7e00-0000-0000-0000-000000000008', NULL, 0, 0, 1, 0, 0, NULL),
    ('5c0a7c00-0000-0000-0000-000000000038', 'cmi.interactions._count', '5c0a7e00-0000-0000-0000-000000000006', NULL, 0, 0, 1, 0, 0, NULL),
    ('5c0a7c00-0000-0000-0000-000000000039', 'cmi.interactions.n.id', '5c0a7e00-0000-0000-0000-000000000005', NULL, 1, 0, 0, 1, 0, NULL),
    ('5c0a7c00-0000-0000-0000-000000000040', 'cmi.interactions.n.time', '5c0a7e00-0000-0000-0000-000000000010', NULL, 1, 0, 0, 1, 0, NULL),
    ('5c0a7c00-0000-0000-0000-000000000041', 'cmi.interactions.n.type', '5c0a7e00-0000-0000-0000-000000000012', '5c0a7a00-0000-0000-0000-000000000007', 1, 0, 0, 1, 0, NULL),
    ('5c0a7c00-0000-0000-0000-000000000042', 'cmi.interactions.n.weighting', '5c0a7e00-0000-0000-0000-000000000003', NULL, 1, 0, 0, 1, 0, NULL),
    ('5c0a7c00-0000-0000-0000-000000000043', 'cmi.interactions.n.student_response', '5c0a7e00-0000-0000-0000-000000000004', NULL, 1, 1, 0, 1, 0, NULL),
    ('5c0a7c00-0000-0000-0000-000000000044', 'cmi.interactions.n.result', '5c0a7e00-0000-0000-0000-000000000012', '5c0a7a00-0000-0000-0000-000000000008', 1, 0, 0, 1, 0, NULL),
    ('5c0a7c00-0000-0000-0000-000000000045', 'cmi.interactions.n.latency', '5c0a7e00-0000-0000-0000-000000000011', NULL, 1, 0, 0, 1, 0, NULL);
-- SCORM sessions of the run-time (one per user, theme and SCO) and their values while the SCO runs (ScormSession.UseLoadBalancer)
CREATE TABLE tblScormSessions (
    SessionID uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    UserID int NOT NULL,
    theme_id uniqueidentifier NOT NULL COLLATE NOCASE,
    RefID nvarchar(128) NOT NULL COLLATE NOCASE,
    sessionTimestamp datetime NOT NULL DEFAULT (strftime('%Y-%m-%d %H:%M:%f', 'now', 'localtime'))
);
CREATE TABLE tblSCORMSessionValues (
    SessionID uniqueidentifier NOT NULL COLLATE NOCASE,
    Name nvarchar(50) NOT NULL COLLATE NOCASE,
    VariableID uniqueidentifier NOT NULL COLLATE NOCASE,
    Data varchar(4096) NOT NULL,
    bDirty int NOT NULL,
    bSetBySCO int NOT NULL,
    PRIMARY KEY (SessionID, Name)
);
-- the committed values of a user in a theme (RefID '' for values kept per theme), and per theme session their history
CREATE TABLE tblSCORMData (
    UserId int NOT NULL,
    theme_id uniqueidentifier NOT NULL COLLATE NOCASE,
    RefID nvarchar(1024) NOT NULL COLLATE NOCASE,
    VariableName nvarchar(255) NOT NULL COLLATE NOCASE,
    VariableID uniqueidentifier NULL COLLATE NOCASE,
    Data nvarchar(4096) NULL,
    TimeStamp datetime NOT NULL,
    themeSession_id uniqueidentifier NULL COLLATE NOCASE,
    PRIMARY KEY (UserId, theme_id, RefID, VariableName)
);
-- per theme and user with SCORM data: the trackable SCOs of the theme's structure, how many of them the user completed or
-- passed (cmi.core.lesson_status), and his last commit in the theme
CREATE VIEW vScormUserThemeProgress AS
SELECT d.theme_id, d.UserId AS user_id,
    (SELECT count(*) FROM tblThemeStructures s WHERE s.theme_id = d.theme_id AND s.isTempVersion = 0 AND s.trackable = 1) AS scoCount,
    count(DISTINCT CASE WHEN d.VariableName = 'cmi.core.lesson_status' AND lower(d.Data) IN ('completed', 'passed')
        AND EXISTS (SELECT 1 FROM tblThemeStructures s WHERE s.theme_id = d.theme_id AND s.isTempVersion = 0 AND s.trackable = 1 AND s.identifier = d.RefID)
        THEN d.RefID END) AS completedScoCount,
    max(d.TimeStamp) AS lastCommit
FROM tblSCORMData d
GROUP BY d.theme_id, d.UserId;
-- a user's sessions in a theme: started with the first commit, ended by the final one (LMSFinish)
CREATE TABLE tblThemeSessions (
    id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    user_id int NOT NULL,
    theme_id uniqueidentifier NOT NULL COLLATE NOCASE,
    startDate datetime NOT NULL,
    lastCommit datetime NULL,
    endDate datetime NULL,
    createdReason int NULL
);
CREATE TABLE tblThemeSessionSCORMData (
    themeSession_id uniqueidentifier NOT NULL COLLATE NOCASE REFERENCES tblThemeSessions (id),
    user_id int NOT NULL,
    theme_id uniqueidentifier NOT NULL COLLATE NOCASE,
    RefID nvarchar(1024) NOT NULL COLLATE NOCASE,
    VariableName nvarchar(255) NOT NULL COLLATE NOCASE,
    Data nvarchar(4096) NULL,
    TimeStamp datetime NOT NULL,
    createdReason int NULL
);
-- a user's status in a theme (sp_CalculateStateForThemeForUser, from his status history), the sessions of the theme
-- statistics and the course status each session left
CREATE TABLE tblStatusUserCourse (
    UserId int NOT NULL,
    theme_id uniqueidentifier NOT NULL COLLATE NOCASE,
    status int NOT NULL,
    score decimal(5, 2) NULL,
    statusDate datetime NOT NULL,
    createdReason_id int NULL,
    PRIMARY KEY (UserId, theme_id)
);
CREATE TABLE tblStatsThemeSessions (
    id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    user_id int NOT NULL,
    theme_id uniqueidentifier NOT NULL COLLATE NOCASE,
    startTime datetime NOT NULL
);
CREATE TABLE tblStatusUserCourseHistory (
    user_id int NOT NULL,
    theme_id uniqueidentifier NOT NULL COLLATE NOCASE,
    themeSession_id uniqueidentifier NOT NULL COLLATE NOCASE REFERENCES tblStatsThemeSessions (id),
    status int NOT NULL
);
-- the pseudonym a user's SCORM data carries in themes that pseudonymise it (cmi.core.student_id)
CREATE TABLE tblSCORMPseudonyms (
    user_id int NOT NULL PRIMARY KEY,
    pseudonym nvarchar(36) NOT NULL UNIQUE COLLATE NOCASE
);
-- the usage of the themes per user, recalculated per mandator (sp_StatisticsCalculateThemeUsagePerUser): sessions, time
-- spent, the trackable SCOs of the theme's structure and how many of them the user completed or passed
CREATE TABLE tblStatsThemeUsagePerUser (
    mandator_id uniqueidentifier NOT NULL COLLATE NOCASE,
    theme_id uniqueidentifier NOT NULL COLLATE NOCASE,
    user_id int NOT NULL,
    sessionCount int NOT NULL DEFAULT 0,
    minutes int NOT NULL DEFAULT 0,
    firstSession datetime NULL,
    lastSession datetime NULL,
    scoCount int NOT NULL DEFAULT 0,
    completedScoCount int NOT NULL DEFAULT 0,
    calculated datetime NOT NULL,
    PRIMARY KEY (theme_id, user_id)
);

-- files stored in the database (images, media library files, exports); fileClass 1: temporary
CREATE TABLE tblFiles (
    id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    mandator_id uniqueidentifier NOT NULL COLLATE NOCASE,
    name nvarchar(255) NULL COLLATE NOCASE,
    originalFileName nvarchar(255) NULL COLLATE NOCASE,
    description nvarchar(-1) NULL COLLATE NOCASE,
    mimeType nvarchar(255) NULL COLLATE NOCASE,
    fileClass int NOT NULL DEFAULT 0,
    content varbinary(-1) NULL,
    size bigint NOT NULL DEFAULT 0,
    folder nvarchar(255) NULL COLLATE NOCASE,
    created datetime NOT NULL,
    createdBy_user_id int NULL
);
-- the media library of a mandator: folders and files by path; top-level entries have the empty guid as parent
CREATE TABLE tblMedia (
    id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    mandator_id uniqueidentifier NOT NULL COLLATE NOCASE,
    parent_id uniqueidentifier NOT NULL COLLATE NOCASE,
    name nvarchar(255) NOT NULL COLLATE NOCASE,
    mimeType nvarchar(255) NULL COLLATE NOCASE,
    isDirectory int NOT NULL DEFAULT 0,
    size bigint NOT NULL DEFAULT 0,
    file_id uniqueidentifier NULL COLLATE NOCASE,
    created datetime NOT NULL,
    modified datetime NULL,
    UNIQUE (mandator_id, parent_id, name)
);
-- Versioned tables (documents, links, external items, videos, qualifications): the committed versions in X, the temporary
-- ones in X_temp until sp_CommitVersion takes them over (see db/procedures/sp_CommitVersion.sql).
-- documents (item type 6: the item part in tblItems), versioned like the items; the library's entries are documents too
-- (libraryType 0: library, 1: documents), found by the folder their material is in
CREATE TABLE tblDocuments (
    id uniqueidentifier NOT NULL COLLATE NOCASE,
    version int NOT NULL DEFAULT 1,
    mandator_id uniqueidentifier NOT NULL COLLATE NOCASE,
    libraryType int NOT NULL DEFAULT 1,
    folderName nvarchar(255) NULL COLLATE NOCASE,
    href nvarchar(2048) NULL COLLATE NOCASE,
    weight int NOT NULL DEFAULT 0,
    importedDate datetime NULL,
    importedBy_user_id int NULL,
    readConfirmation bit NOT NULL DEFAULT 0,
    emailAddresses nvarchar(-1) NULL COLLATE NOCASE,
    sendReadConfirmationMail bit NOT NULL DEFAULT 0,
    PRIMARY KEY (id, version)
);
CREATE TABLE tblDocuments_temp AS SELECT * FROM tblDocuments WHERE 0;
-- the categories (topics, media devices) library entries are sorted in, and the categories and target groups of an entry
CREATE TABLE tblCategories (
    id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    mandator_id uniqueidentifier NOT NULL COLLATE NOCASE,
    categoryType int NOT NULL,
    categoryContentType int NOT NULL,
    language_id int NOT NULL,
    title nvarchar(255) NOT NULL COLLATE NOCASE,
    sortOrder int NOT NULL DEFAULT 0
);
CREATE TABLE tblLibraryCategories (
    library_id uniqueidentifier NOT NULL COLLATE NOCASE,
    category_id uniqueidentifier NOT NULL COLLATE NOCASE REFERENCES tblCategories (id),
    PRIMARY KEY (library_id, category_id)
);
CREATE TABLE tblLibraryTargetGroups (
    library_id uniqueidentifier NOT NULL COLLATE NOCASE,
    targetGroup_id int NOT NULL REFERENCES tblTargetGroups (id),
    PRIMARY KEY (library_id, targetGroup_id)
);

-- tests of the TAS test system (item type 0: the item part in tblItems); TAS writes the test sessions and results
CREATE TABLE tblTasTests (
    id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    internalName nvarchar(255) NOT NULL COLLATE NOCASE,
    player_id int NOT NULL DEFAULT 0,
    isGroupTest bit NOT NULL DEFAULT 0,
    questionCount int NOT NULL DEFAULT 0,
    passingScore decimal(5, 2) NULL
);
CREATE TABLE tblTasTestSessions (
    id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    test_id uniqueidentifier NOT NULL COLLATE NOCASE,
    user_id int NOT NULL,
    module_id uniqueidentifier NULL COLLATE NOCASE,
    startDate datetime NOT NULL,
    endDate datetime NULL,
    score decimal(5, 2) NULL,
    passed bit NOT NULL DEFAULT 0,
    state int NOT NULL DEFAULT 0,
    webPlayerClientAction int NOT NULL DEFAULT 0,
    -- the result was reset (expired: the test is to be taken again) / the session was deleted in TAS
    expired datetime NULL,
    deleted datetime NULL
);
-- the state of a group test (one test run by a trainer for the participants of a module)
CREATE TABLE tblTasGroupTestStates (
    test_id uniqueidentifier NOT NULL COLLATE NOCASE,
    module_id uniqueidentifier NOT NULL COLLATE NOCASE,
    testSessionState int NULL,
    testPartIndex int NULL,
    questionIndex int NULL,
    action_id int NOT NULL DEFAULT 0,
    changed datetime NOT NULL,
    PRIMARY KEY (test_id, module_id)
);
-- the history of the users' statuses in items (status 1 open, 2 passed, 3 failed, ...), session_id: the session that set it
CREATE TABLE tblStatusUserItemHistory (
    id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    user_id int NOT NULL,
    item_id uniqueidentifier NOT NULL COLLATE NOCASE,
    status int NOT NULL,
    score decimal(5, 2) NULL,
    startDate datetime NOT NULL,
    endDate datetime NULL,
    session_id uniqueidentifier NULL COLLATE NOCASE,
    createdReason_id int NULL,
    confirmed bit NOT NULL DEFAULT 1
);
-- the latest status of each user in each item
CREATE VIEW vUserItemLastStatus AS
SELECT h.* FROM tblStatusUserItemHistory h
WHERE h.rowid = (SELECT x.rowid FROM tblStatusUserItemHistory x WHERE x.user_id = h.user_id AND x.item_id = h.item_id
                 ORDER BY x.startDate DESC, x.rowid DESC LIMIT 1);
-- the items users get through their target groups' education offers, with their latest status in each (NULL: none)
CREATE VIEW vUserEduOfferItemStatus AS
SELECT x.user_id, x.eduOffer_id, x.module_id, x.item_id, h.status, h.startDate AS statusDate, h.score
FROM (SELECT DISTINCT user_id, eduOffer_id, module_id, item_id FROM vUserEduOfferItems) x
LEFT JOIN vUserItemLastStatus h ON h.user_id = x.user_id AND h.item_id = x.item_id;

-- links (item type 7) and external items (items done outside Veldabex, e.g. seminars of other providers), versioned like the items
CREATE TABLE tblLinks (
    id uniqueidentifier NOT NULL COLLATE NOCASE,
    version int NOT NULL DEFAULT 1,
    mandator_id uniqueidentifier NOT NULL COLLATE NOCASE,
    category_id uniqueidentifier NULL COLLATE NOCASE,
    url nvarchar(2048) NULL COLLATE NOCASE,
    PRIMARY KEY (id, version)
);
CREATE TABLE tblLinks_temp AS SELECT * FROM tblLinks WHERE 0;
CREATE TABLE tblExternalItems (
    id uniqueidentifier NOT NULL COLLATE NOCASE,
    version int NOT NULL DEFAULT 1,
    startDate datetime NULL,
    endDate datetime NULL,
    target nvarchar(-1) NULL COLLATE NOCASE,
    organizer nvarchar(255) NULL COLLATE NOCASE,
    courseUnits nvarchar(255) NULL COLLATE NOCASE,
    location nvarchar(255) NULL COLLATE NOCASE,
    externalItemCategory_id uniqueidentifier NULL COLLATE NOCASE,
    PRIMARY KEY (id, version)
);
CREATE TABLE tblExternalItems_temp AS SELECT * FROM tblExternalItems WHERE 0;
-- the users' confirmations that they have read a document
CREATE TABLE tblDocumentReadConfirmations (
    document_id uniqueidentifier NOT NULL COLLATE NOCASE,
    user_id int NOT NULL,
    confirmed datetime NOT NULL,
    PRIMARY KEY (document_id, user_id)
);

-- videos (item type 9), versioned like the items, on a platform (embedded: the platform plays it; else served by Veldabex)
CREATE TABLE tblVideoPlatformTypes (
    id int NOT NULL PRIMARY KEY,
    name nvarchar(100) NOT NULL COLLATE NOCASE,
    isEmbeddedSource bit NOT NULL DEFAULT 0
);
INSERT INTO tblVideoPlatformTypes (id, name, isEmbeddedSource) VALUES (1, 'YouTube', 1), (2, 'Microsoft Stream', 1), (3, 'Veldabex', 0), (4, '3Q', 1);
CREATE TABLE tblVideos (
    id uniqueidentifier NOT NULL COLLATE NOCASE,
    version int NOT NULL DEFAULT 1,
    mandator_id uniqueidentifier NOT NULL COLLATE NOCASE,
    platformType int NOT NULL REFERENCES tblVideoPlatformTypes (id),
    embeddingCode nvarchar(-1) NULL COLLATE NOCASE,
    thresholdPercent decimal(5, 2) NOT NULL DEFAULT 100,
    durationSeconds int NOT NULL DEFAULT 0,
    learningObjective nvarchar(-1) NULL COLLATE NOCASE,
    customPropertiesJson nvarchar(-1) NULL COLLATE NOCASE,
    PRIMARY KEY (id, version)
);
CREATE TABLE tblVideos_temp AS SELECT * FROM tblVideos WHERE 0;
-- what a user watched: one segment per playback from its start to its end, advanced by the player's heartbeats
CREATE TABLE tblVideoPlaybackSegments (
    id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    user_id int NOT NULL,
    video_id uniqueidentifier NOT NULL COLLATE NOCASE,
    startPosition int NOT NULL DEFAULT 0,
    lastPosition int NOT NULL DEFAULT 0,
    started datetime NOT NULL,
    lastHeartbeat datetime NULL,
    ended datetime NULL,
    startedBy_user_id int NULL,
    endedBy_user_id int NULL,
    changeReason int NULL
);

-- qualifications (objects of type 1: the object part in tblObjects): education time to acquire per period, versioned like
-- the objects; their items and target groups (relation tables versioned by qualification_id)
CREATE TABLE tblQualifications (
    id uniqueidentifier NOT NULL COLLATE NOCASE,
    version int NOT NULL DEFAULT 1,
    minTime int NOT NULL DEFAULT 0,
    minTimeYearly int NOT NULL DEFAULT 0,
    periodDurationMonths int NOT NULL DEFAULT 0,
    periodStepMonths int NOT NULL DEFAULT 0,
    periodBeginning tinyint NOT NULL DEFAULT 0,
    saveEducationTimeFromTransitionalYear tinyint NOT NULL DEFAULT 0,
    referenceKey nvarchar(100) NULL COLLATE NOCASE,
    PRIMARY KEY (id, version)
);
CREATE TABLE tblQualifications_temp AS SELECT * FROM tblQualifications WHERE 0;
CREATE TABLE tblQualificationsItems (
    qualification_id uniqueidentifier NOT NULL COLLATE NOCASE,
    item_id uniqueidentifier NOT NULL COLLATE NOCASE,
    sortOrder int NOT NULL DEFAULT 0,
    version int NOT NULL DEFAULT 1
);
CREATE TABLE tblQualificationsItems_temp AS SELECT * FROM tblQualificationsItems WHERE 0;
CREATE TABLE tblQualificationsTargetGroups (
    qualification_id uniqueidentifier NOT NULL COLLATE NOCASE,
    targetGroup_id int NOT NULL,
    version int NOT NULL DEFAULT 1
);
CREATE TABLE tblQualificationsTargetGroups_temp AS SELECT * FROM tblQualificationsTargetGroups WHERE 0;
-- the periods in which a user acquires a qualification's education time
CREATE TABLE tblUserQualificationPeriods (
    id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    qualification_id uniqueidentifier NOT NULL COLLATE NOCASE,
    user_id int NOT NULL,
    startDate datetime NOT NULL,
    endDate datetime NOT NULL,
    year int NULL,
    changed datetime NULL,
    changedBy_user_id int NULL,
    -- the status of the period (QualificationStatus) as the status job calculated it last, and when
    status int NULL,
    statusLastCalculated datetime NULL
);
-- the notifications (mail templates) of a qualification
CREATE TABLE tblQualificationsMailTemplates (
    id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    qualification_id uniqueidentifier NOT NULL COLLATE NOCASE,
    mailTemplate_id uniqueidentifier NOT NULL COLLATE NOCASE,
    notificationType int NOT NULL DEFAULT 0,
    notificationReccuringDate datetime NULL,
    notificationWeeks int NULL,
    lastModified datetime NOT NULL,
    lastModifiedBy_user_id int NULL
);
-- the notifications of qualifications sent to users (sp_UserQualificationNotificationHandled)
CREATE TABLE tblUserQualificationNotifications (
    user_id int NOT NULL,
    notification_id uniqueidentifier NOT NULL COLLATE NOCASE,
    handled datetime NOT NULL,
    PRIMARY KEY (user_id, notification_id)
);
-- the notifications of items sent to users, by type (UserNotificationType: 0 module status, 1 module availability, 10 to 12
-- the first, second and final one of a year status reset, 15 and 16 the begin and the expiry of a calendar-yearly
-- certification), written by the notification jobs
CREATE TABLE tblUserItemNotifications (
    user_id int NOT NULL,
    item_id uniqueidentifier NOT NULL COLLATE NOCASE,
    notificationType int NOT NULL,
    sent datetime NOT NULL
);

-- scores (education time) and certificates of users in items: the columns status maintenance moves between users
CREATE TABLE tblUserItemScores (
    id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    user_id int NOT NULL,
    item_id uniqueidentifier NOT NULL COLLATE NOCASE,
    referenceScore_id uniqueidentifier NULL COLLATE NOCASE,
    educationTime int NOT NULL DEFAULT 0,
    scoreDate datetime NULL
);

CREATE TABLE tblUserItemCertificate (
    id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    user_id int NOT NULL,
    item_id uniqueidentifier NOT NULL COLLATE NOCASE,
    certificateDate datetime NULL
);

-- test sessions’ statistics and learning recommendations, and the recertification data of a user in an item
-- (tblStatusUserItemOverride): the columns status maintenance moves between users
CREATE TABLE tblTasStatsTestSessions (
    testsession_id uniqueidentifier NOT NULL COLLATE NOCASE,
    user_id int NOT NULL,
    score decimal(5, 2) NULL
);

CREATE TABLE tblTasStatsTestSessionQuestions (
    testsession_id uniqueidentifier NOT NULL COLLATE NOCASE,
    question_id uniqueidentifier NULL COLLATE NOCASE
);

CREATE TABLE tblTasStatsQuestionsChoice (
    testsession_id uniqueidentifier NOT NULL COLLATE NOCASE,
    choice_id uniqueidentifier NULL COLLATE NOCASE
);

CREATE TABLE tblTasTestSessionQuestions (
    testSessionId uniqueidentifier NOT NULL COLLATE NOCASE,
    question_id uniqueidentifier NULL COLLATE NOCASE
);

CREATE TABLE tblLearningRecommendationsByTestSession (
    testsession_id uniqueidentifier NOT NULL COLLATE NOCASE,
    user_id int NOT NULL,
    item_id uniqueidentifier NULL COLLATE NOCASE
);

CREATE TABLE tblStatusUserItemOverride (
    id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    user_id int NOT NULL,
    item_id uniqueidentifier NOT NULL COLLATE NOCASE,
    assignedDate datetime NULL,
    lastStatusCriteriaChangeDate datetime NULL,
    overrideAlertSentDate datetime NULL,
    overrideFinalAlertSentDate datetime NULL,
    overrideDate datetime NULL,
    readyForNewCreditPointsDate datetime NULL,
    voluntaryOverrideDate datetime NULL,
    periodStart datetime NULL,
    isInitialPeriod bit NOT NULL DEFAULT 0,
    periodActionType int NULL
);
-- how far a user's certificate in an item is from expiring (ExpirationStates): 2 expired (its override date has
-- passed), 1 last notification (its alert was sent, or it expires within the item's alert span), 0 still valid, 3
-- none expiring (no override date); with the item's certification type
CREATE VIEW vUserItemExpiration AS
SELECT o.user_id, o.item_id, i.certificationType, o.overrideDate AS expirationDate,
       CASE WHEN o.overrideDate IS NULL THEN 3
            WHEN o.overrideDate < datetime('now', 'localtime') THEN 2
            WHEN o.overrideAlertSentDate IS NOT NULL
              OR datetime(o.overrideDate, '-' || ifnull(i.overrideAlertSpanMonths, 0) || ' months') <= datetime('now', 'localtime') THEN 1
            ELSE 0 END AS expirationState
FROM tblStatusUserItemOverride o
JOIN vItemsCurrent i ON i.id = o.item_id;

-- == i20 ==

-- training titles (seminar types; the item part is in tblItems, same id)
CREATE TABLE tblTrainingTitles (
    id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    mandator_id uniqueidentifier NOT NULL COLLATE NOCASE,
    workflow int NULL,
    contents nvarchar(-1) NULL,
    target nvarchar(-1) NULL,
    approach nvarchar(-1) NULL,
    participants nvarchar(-1) NULL,
    participantCount nvarchar(255) NULL,
    duration nvarchar(255) NULL,
    durationMinutes int NULL,
    trainers nvarchar(-1) NULL,
    test_id uniqueidentifier NULL COLLATE NOCASE,
    department nvarchar(255) NULL COLLATE NOCASE,
    showInCurriculum int NOT NULL DEFAULT 0,
    invitationMailTemplate_id uniqueidentifier NULL COLLATE NOCASE,
    onlyQualifiedTrainersAllowed int NOT NULL DEFAULT 0,
    maxEventDurationDays int NULL,
    protocolType_id uniqueidentifier NULL COLLATE NOCASE,
    notificationMailAddresses nvarchar(-1) NULL,
    isWaitingListAutomaticallyAdvanced bit NOT NULL DEFAULT 0,
    allowReservation bit NOT NULL DEFAULT 0,
    eventFeedback_id uniqueidentifier NULL COLLATE NOCASE,
    eventFeedbackStartWeeks int NULL,
    eventFeedbackRepeatWeeks int NULL,
    eventFeedbackEndMonths int NULL,
    trainingType_id int NULL,
    calendarColor int NULL,
    isArchived int NOT NULL DEFAULT 0,
    neededSeatsClosed bit NOT NULL DEFAULT 0,
    endFeedbackReminderMonths int NULL,
    objective nvarchar(-1) NULL,
    created datetime NULL,
    createdBy_user_id int NULL,
    changed datetime NULL,
    changedBy_user_id int NULL
);

-- the types of training titles: their workflows (BOTraining.WorkflowType; tblTrainingTitles.workflow), named as the
-- admin tool's resource keys AdminTool.Inhalt.Trainings.AdminTrainingTitles.Type.{id} translate them
CREATE TABLE tblTrainingTypes (
    id int NOT NULL PRIMARY KEY,
    name nvarchar(100) NOT NULL COLLATE NOCASE
);
INSERT INTO tblTrainingTypes (id, name) VALUES (0, 'Pull'), (1, 'Push'), (2, 'Micro'), (3, 'Event'), (4, 'WH'), (5, 'ASA'), (6, 'ILT'), (7, 'VC');

-- mandators that may use a title, with their needed seats (up to 6 tranches)
CREATE TABLE tblTrainingTitlesMandators (
    trainingTitle_id uniqueidentifier NOT NULL COLLATE NOCASE,
    mandator_id uniqueidentifier NOT NULL COLLATE NOCASE,
    notes nvarchar(-1) NULL,
    neededSeats1 int NULL, neededSeats2 int NULL, neededSeats3 int NULL,
    neededSeats4 int NULL, neededSeats5 int NULL, neededSeats6 int NULL,
    PRIMARY KEY (trainingTitle_id, mandator_id)
);

-- main focuses (objects of type MainFocus) and subjects (objects of type Subject) of a title
CREATE TABLE tblTrainingTitlesMainFocuses (
    trainingTitle_id uniqueidentifier NOT NULL COLLATE NOCASE,
    mainFocus_id uniqueidentifier NOT NULL COLLATE NOCASE,
    PRIMARY KEY (trainingTitle_id, mainFocus_id)
);

CREATE TABLE tblTrainingTitlesSubjects (
    trainingTitle_id uniqueidentifier NOT NULL COLLATE NOCASE,
    subject_id uniqueidentifier NOT NULL COLLATE NOCASE,
    PRIMARY KEY (trainingTitle_id, subject_id)
);

-- training events (the item part is in tblItems, same id)
CREATE TABLE tblTrainings (
    id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    mandator_id uniqueidentifier NOT NULL COLLATE NOCASE,
    trainingTitle_id uniqueidentifier NULL COLLATE NOCASE,
    location nvarchar(255) NULL COLLATE NOCASE,
    courseUnits nvarchar(50) NULL,
    directory nvarchar(255) NULL,
    file nvarchar(255) NULL,
    startDate datetime NULL,
    endDate datetime NULL,
    latestBookingDate datetime NULL,
    latestCancellation datetime NULL,
    visibleUntil datetime NULL,
    notificationMailAddresses nvarchar(-1) NULL,
    expectationMandatory bit NOT NULL DEFAULT 0,
    showInAppointments bit NOT NULL DEFAULT 0,
    minParticipants int NULL,
    maxParticipants int NULL,
    maxWaitList int NULL,
    autoReleaseWeeks int NULL,
    isPublished bit NOT NULL DEFAULT 0,
    isHiddenFromLearners bit NOT NULL DEFAULT 0,
    isArchived bit NOT NULL DEFAULT 0,
    isCancelled bit NOT NULL DEFAULT 0,
    isClosed bit NOT NULL DEFAULT 0,
    isMicroTraining bit NOT NULL DEFAULT 0,
    organizer_id uniqueidentifier NULL COLLATE NOCASE,
    inheritCreditPoints bit NULL,
    isVirtual bit NOT NULL DEFAULT 0,
    isMsTeams bit NOT NULL DEFAULT 0,
    isHybrid bit NOT NULL DEFAULT 0,
    bufferBefore int NULL,
    bufferAfter int NULL,
    roomSize int NULL,
    virtualSessionCode nvarchar(255) NULL,
    activity_id int NULL,
    group_id int NULL,
    trainingLocation_id uniqueidentifier NULL COLLATE NOCASE,
    autoInvitationWeeks int NULL,
    emailReminderHours int NULL,
    hintsForParticipants nvarchar(-1) NULL,
    organizationalInfo nvarchar(-1) NULL,
    participants nvarchar(-1) NULL,
    mainFocus_id uniqueidentifier NULL COLLATE NOCASE,
    hasOvernightInformation bit NOT NULL DEFAULT 0,
    externalLink nvarchar(-1) NULL,
    externalLinkLabel nvarchar(255) NULL,
    isWaitingListAutomaticallyAdvanced bit NOT NULL DEFAULT 0,
    durationMinutes int NULL,
    created datetime NULL,
    createdBy_user_id int NULL,
    changed datetime NULL,
    changedBy_user_id int NULL
);

-- seats of an event per organisation unit (assigned by the admin, released for others)
CREATE TABLE tblTrainingsOrgUnitSeats (
    training_id uniqueidentifier NOT NULL COLLATE NOCASE,
    organisationUnit_id uniqueidentifier NOT NULL COLLATE NOCASE,
    seatCount int NOT NULL DEFAULT 0,
    releasedSeatCount int NOT NULL DEFAULT 0,
    PRIMARY KEY (training_id, organisationUnit_id)
);

-- booking history: one row per training action of a user (the last row is the user's status in the event)
CREATE TABLE tblUserTrainingStatus (
    id INTEGER PRIMARY KEY,
    identifier uniqueidentifier NOT NULL COLLATE NOCASE,
    user_id int NOT NULL,
    training_id uniqueidentifier NOT NULL COLLATE NOCASE,
    actionCodeKey nvarchar(50) NOT NULL COLLATE NOCASE,
    statusCode nvarchar(50) NOT NULL COLLATE NOCASE,
    actionTime datetime NOT NULL,
    actionBy_user_id int NULL,
    reason nvarchar(-1) NULL,
    expectations nvarchar(-1) NULL,
    noCreditpoints bit NOT NULL DEFAULT 0,
    educationTime int NULL,
    viteroSessionCode nvarchar(255) NULL,
    organisationUnit_id uniqueidentifier NULL COLLATE NOCASE,
    hybridParticipation int NULL,
    createdReason_id int NULL,
    note nvarchar(-1) NULL,
    sessionCode nvarchar(255) NULL,
    -- 1 once a later action of the user in the event followed (the row is history, not the user's status)
    superseded bit NOT NULL DEFAULT 0,
    -- (i22) the action class of the user's status, as the MS Teams code reads it (OnlineMeetingManager.GetAttendees):
    -- 20 booked, 30 invited, 60 invitation acknowledged; none for a superseded row
    actionclass_id int GENERATED ALWAYS AS (CASE WHEN superseded = 0 THEN CASE statusCode WHEN 'S30_BOOKED' THEN 20
        WHEN 'S50_INVITED' THEN 30 WHEN 'S55_INVITATION_ACKNOWLEDGED' THEN 60 END END) VIRTUAL
);

-- users who reserved a seat of a title (no event yet)
CREATE TABLE tblTrainingTitleUserReservations (
    trainingTitle_id uniqueidentifier NOT NULL COLLATE NOCASE,
    user_id int NOT NULL,
    created datetime NOT NULL,
    PRIMARY KEY (trainingTitle_id, user_id)
);

-- overnight stays of participants and trainers (night dates, hotel)
CREATE TABLE tblTrainingHostNightDates (
    training_id uniqueidentifier NOT NULL COLLATE NOCASE,
    user_id int NULL,
    trainer_id uniqueidentifier NULL COLLATE NOCASE,
    required bit NOT NULL DEFAULT 0,
    nightStartDate datetime NULL,
    nightEndDate datetime NULL,
    hotel_id uniqueidentifier NULL COLLATE NOCASE
);

-- training notifications (reminders) of an event per mandator and type (BOTraining.NotificationType): initialized by the
-- notification job, handled (notified or skipped: BOTraining.NotificationAction) when sent
CREATE TABLE tblTrainingNotifications (
    training_id uniqueidentifier NOT NULL COLLATE NOCASE,
    mandator_id uniqueidentifier NOT NULL COLLATE NOCASE,
    notificationType_id int NOT NULL,
    initialized datetime NOT NULL,
    handled datetime NULL,
    notificationAction int NULL,
    PRIMARY KEY (training_id, mandator_id, notificationType_id)
);

-- feedback of participants (the poll is a test: test_id of the title)
CREATE TABLE tblTrainingFeedback (
    training_id uniqueidentifier NOT NULL COLLATE NOCASE,
    user_id int NOT NULL,
    trainer_id uniqueidentifier NULL COLLATE NOCASE,
    finished datetime NULL,
    score int NULL,
    PRIMARY KEY (training_id, user_id)
);

-- trainers: external ones with their data, internal ones point at a user
CREATE TABLE tblTrainers (
    id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    mandator_id uniqueidentifier NULL COLLATE NOCASE,
    multiMandator bit NOT NULL DEFAULT 0,
    user_id int NULL,
    lastName nvarchar(255) NULL COLLATE NOCASE,
    firstName nvarchar(255) NULL COLLATE NOCASE,
    telephoneNumber nvarchar(100) NULL,
    email nvarchar(255) NULL COLLATE NOCASE,
    company nvarchar(255) NULL,
    street nvarchar(255) NULL,
    zip nvarchar(20) NULL,
    city nvarchar(255) NULL,
    fee nvarchar(255) NULL,
    description nvarchar(-1) NULL,
    contactPersonID int NULL,
    isQualifiedTrainer int NOT NULL DEFAULT 0,
    teamsLink nvarchar(-1) NULL,
    isDeleted bit NOT NULL DEFAULT 0,
    -- (i22) when the trainer was deleted, as the MS Teams code (OnlineMeetingAttendee) and the trainer readers read it
    deleted datetime NULL
);

CREATE TABLE tblTrainingsTrainers (
    training_id uniqueidentifier NOT NULL COLLATE NOCASE,
    trainer_id uniqueidentifier NOT NULL COLLATE NOCASE,
    sortOrder int NOT NULL DEFAULT 1,
    virtualSessionCode nvarchar(255) NULL,
    PRIMARY KEY (training_id, trainer_id)
);

-- contact persons (users) of an event
CREATE TABLE tblTrainingsContactPersons (
    training_id uniqueidentifier NOT NULL COLLATE NOCASE,
    user_id int NOT NULL,
    PRIMARY KEY (training_id, user_id)
);

-- locations, their rooms, room bookings and media
CREATE TABLE tblTrainingLocations (
    id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    mandator_id uniqueidentifier NOT NULL COLLATE NOCASE,
    title nvarchar(255) NULL COLLATE NOCASE,
    titleForLearners nvarchar(255) NULL COLLATE NOCASE,
    lockbox nvarchar(255) NULL,
    phoneNumber nvarchar(100) NULL,
    faxNumber nvarchar(100) NULL,
    email nvarchar(255) NULL,
    homepage nvarchar(255) NULL,
    contactPerson nvarchar(255) NULL,
    info nvarchar(-1) NULL,
    comment nvarchar(-1) NULL,
    timeToCancel int NOT NULL DEFAULT 0,
    status int NOT NULL DEFAULT 0,
    sortOrder int NULL,
    address_id uniqueidentifier NULL COLLATE NOCASE,
    parkingAddress_id uniqueidentifier NULL COLLATE NOCASE,
    isDeleted bit NOT NULL DEFAULT 0,
    created datetime NULL,
    createdBy_user_id int NULL,
    changed datetime NULL,
    changedBy_user_id int NULL
);

-- meeting points (type 1) and other locations (type 2) of a mandator's events (BOTraining.Locations / SelectLocation)
CREATE TABLE tblLocations (
    id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    mandator_id uniqueidentifier NOT NULL COLLATE NOCASE,
    type int NOT NULL DEFAULT 1,
    title nvarchar(255) NULL COLLATE NOCASE,
    description nvarchar(-1) NULL,
    address_id uniqueidentifier NULL COLLATE NOCASE,
    sortOrder int NOT NULL DEFAULT 0,
    isDeleted bit NOT NULL DEFAULT 0
);

CREATE TABLE tblTrainingLocationRooms (
    id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    location_id uniqueidentifier NOT NULL COLLATE NOCASE,
    category_id uniqueidentifier NULL COLLATE NOCASE,
    title nvarchar(255) NULL COLLATE NOCASE,
    titleForLearners nvarchar(255) NULL COLLATE NOCASE,
    maxParticipants int NULL,
    roomNumber nvarchar(50) NULL,
    seatingType nvarchar(100) NULL,
    status int NOT NULL DEFAULT 0,
    contactPerson nvarchar(255) NULL,
    roomCosts decimal(18, 2) NULL,
    sortOrder int NOT NULL DEFAULT 0,
    isDeleted bit NOT NULL DEFAULT 0,
    changed datetime NULL,
    changedBy_user_id int NULL
);

CREATE TABLE tblTrainingLocationRoomBookings (
    id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    room_id uniqueidentifier NOT NULL COLLATE NOCASE,
    training_id uniqueidentifier NOT NULL COLLATE NOCASE,
    startDate datetime NULL,
    endDate datetime NULL
);

CREATE TABLE tblTrainingLocationMedia (
    id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    mandator_id uniqueidentifier NULL COLLATE NOCASE,
    location_id uniqueidentifier NULL COLLATE NOCASE,
    room_id uniqueidentifier NULL COLLATE NOCASE,
    mediaType_id uniqueidentifier NULL COLLATE NOCASE,
    title nvarchar(255) NULL COLLATE NOCASE,
    description nvarchar(-1) NULL,
    quantity int NOT NULL DEFAULT 1,
    manufacturer nvarchar(255) NULL,
    serialNumber nvarchar(255) NULL,
    supplier nvarchar(255) NULL,
    purchaseYear int NULL,
    purchaseCost decimal(18, 2) NULL,
    inventoryNumber nvarchar(255) NULL,
    otherLocation nvarchar(255) NULL,
    isDeleted bit NOT NULL DEFAULT 0,
    changed datetime NULL,
    changedBy_user_id int NULL
);

-- media types a room offers
CREATE TABLE tblTrainingLocationRoomMediaTypes (
    room_id uniqueidentifier NOT NULL COLLATE NOCASE,
    mediaType_id uniqueidentifier NOT NULL COLLATE NOCASE,
    quantity int NOT NULL DEFAULT 1,
    PRIMARY KEY (room_id, mediaType_id)
);

-- media booked for an item (event)
CREATE TABLE tblItemsMedia (
    item_id uniqueidentifier NOT NULL COLLATE NOCASE,
    media_id uniqueidentifier NOT NULL COLLATE NOCASE,
    quantity int NOT NULL DEFAULT 1,
    PRIMARY KEY (item_id, media_id)
);

-- hotels and the hotels of an event
CREATE TABLE tblHotels (
    id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    mandator_id uniqueidentifier NULL COLLATE NOCASE,
    title nvarchar(255) NULL COLLATE NOCASE,
    titleForLearners nvarchar(255) NULL COLLATE NOCASE,
    lockbox nvarchar(255) NULL,
    phoneNumber nvarchar(100) NULL,
    faxNumber nvarchar(100) NULL,
    email nvarchar(255) NULL,
    homepage nvarchar(255) NULL,
    contactPerson nvarchar(255) NULL,
    status int NOT NULL DEFAULT 0,
    info nvarchar(-1) NULL,
    comment nvarchar(-1) NULL,
    package decimal(18, 2) NULL,
    singleRoom decimal(18, 2) NULL,
    doubleRoom decimal(18, 2) NULL,
    lunchPackage decimal(18, 2) NULL,
    dinnerPackage decimal(18, 2) NULL,
    iban nvarchar(50) NULL,
    swift nvarchar(50) NULL,
    timeToCancel int NOT NULL DEFAULT 0,
    address_id uniqueidentifier NULL COLLATE NOCASE,
    parkingAddress_id uniqueidentifier NULL COLLATE NOCASE,
    isDeleted bit NOT NULL DEFAULT 0,
    created datetime NULL,
    createdBy_user_id int NULL,
    changed datetime NULL,
    changedBy_user_id int NULL
);

CREATE TABLE tblTrainingsHotels (
    training_id uniqueidentifier NOT NULL COLLATE NOCASE,
    hotel_id uniqueidentifier NOT NULL COLLATE NOCASE,
    sortOrder int NOT NULL DEFAULT 1,
    PRIMARY KEY (training_id, hotel_id)
);

CREATE TABLE tblTrainingsHotelsUsers (
    training_id uniqueidentifier NOT NULL COLLATE NOCASE,
    hotel_id uniqueidentifier NOT NULL COLLATE NOCASE,
    user_id int NOT NULL,
    PRIMARY KEY (training_id, hotel_id, user_id)
);

-- costs of events and budgets
CREATE TABLE tblTrainingEventCosts (
    id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    trainingEvent_id uniqueidentifier NOT NULL COLLATE NOCASE,
    user_id int NULL,
    trainingEventCostType_id int NOT NULL,
    amount decimal(18, 2) NOT NULL,
    created datetime NULL
);

CREATE TABLE tblUserBudgets (
    user_id int NOT NULL,
    year int NOT NULL,
    amount decimal(18, 2) NULL,
    PRIMARY KEY (user_id, year)
);

CREATE TABLE tblDepartmentBudgets (
    mandator_id uniqueidentifier NOT NULL COLLATE NOCASE,
    department nvarchar(255) NOT NULL COLLATE NOCASE,
    year int NOT NULL,
    amount decimal(18, 2) NULL,
    PRIMARY KEY (mandator_id, department, year)
);

-- agenda of an event: days and their entries
CREATE TABLE tblTrainingAgendaDays (
    id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    training_id uniqueidentifier NOT NULL COLLATE NOCASE,
    active bit NOT NULL DEFAULT 1,
    startTime time NULL,
    orderId int NOT NULL DEFAULT 0,
    changed datetime NULL,
    changedBy_user_id int NULL
);

CREATE TABLE tblTrainingAgendaDayEntries (
    id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    agendaDay_id uniqueidentifier NOT NULL COLLATE NOCASE,
    orderId int NOT NULL DEFAULT 0,
    duration int NOT NULL DEFAULT 0,
    type int NOT NULL DEFAULT 0,
    topic_id uniqueidentifier NULL COLLATE NOCASE,
    topic nvarchar(-1) NULL,
    content_id uniqueidentifier NULL COLLATE NOCASE,
    content nvarchar(-1) NULL,
    target nvarchar(-1) NULL,
    method_codeKey nvarchar(255) NULL,
    competence nvarchar(-1) NULL,
    media nvarchar(-1) NULL,
    isScoreable bit NOT NULL DEFAULT 0,
    changed datetime NULL,
    changedBy_user_id int NULL
);

-- the last booking row of each user in each event: the user's status there
CREATE VIEW vUserTrainingLastStatus AS
SELECT s.* FROM tblUserTrainingStatus s
WHERE s.id = (SELECT MAX(s2.id) FROM tblUserTrainingStatus s2 WHERE s2.user_id = s.user_id AND s2.training_id = s.training_id);

-- per event: seats (the OU seats if set, else maxParticipants), booked and waiting users
CREATE VIEW vTrainingSeats AS
SELECT t.id AS training_id,
    ifnull((SELECT SUM(o.seatCount) FROM tblTrainingsOrgUnitSeats o WHERE o.training_id = t.id), t.maxParticipants) AS seatCount,
    (SELECT COUNT(*) FROM vUserTrainingLastStatus s WHERE s.training_id = t.id
        AND s.statusCode IN ('S30_BOOKED', 'S50_INVITED', 'S55_INVITATION_ACKNOWLEDGED', 'S82_WAS_PRESENT', 'S85_PARTICIPATED_NO_POLLS', 'S90_PARTICIPATED')) AS bookedUserCount,
    (SELECT COUNT(*) FROM vUserTrainingLastStatus s WHERE s.training_id = t.id AND s.statusCode = 'S27_IS_WAITING') AS waitingCount
FROM tblTrainings t;

-- protocol types (their title and texts are the object rows of tblObjects, objectType 4, same id)
CREATE TABLE tblProtocolTypes (
    id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    displayCompetencies bit NOT NULL DEFAULT 0,
    methodEntryRequired bit NOT NULL DEFAULT 0,
    mediaEntryRequired bit NOT NULL DEFAULT 0,
    manualAgendaPointScorable bit NOT NULL DEFAULT 0,
    mandatoryMainFocus bit NOT NULL DEFAULT 0,
    pattern nvarchar(255) NULL,
    agendaRequired bit NOT NULL DEFAULT 0,
    changed datetime NULL,
    changedBy_user_id int NULL
);

-- print templates (purpose 32, reports: here because the training mails' PDF attachments are rendered from them): the
-- XHTML of a template per mandator and code (BOPrintTemplates.RenderTemplate binds data-bind attributes to a print model)
CREATE TABLE tblPrintTemplates (
    id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    mandator_id uniqueidentifier NOT NULL COLLATE NOCASE,
    code nvarchar(255) NOT NULL COLLATE NOCASE,
    title nvarchar(255) NULL COLLATE NOCASE,
    html nvarchar(-1) NOT NULL,
    UNIQUE (mandator_id, code)
);

-- agenda contents (their title is the object row of tblObjects, objectType 5, same id): whether an agenda entry of the content is scored
CREATE TABLE tblTrainingAgendaContents (
    id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    isScorable bit NOT NULL DEFAULT 0,
    changed datetime NULL,
    changedBy_user_id int NULL
);

-- learning targets (objects, objectType 6) and the skill (object, objectType 7) each one trains
CREATE TABLE tblTrainingAgendaLearningTargetSkills (
    learningTarget_id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    skill_id uniqueidentifier NOT NULL COLLATE NOCASE
);

-- the agenda contents a mandator assigned to a subject (objects of type Subject, as tblTrainingTitlesSubjects)
CREATE TABLE tblTrainingAgendaSubjectContents (
    subject_id uniqueidentifier NOT NULL COLLATE NOCASE,
    content_id uniqueidentifier NOT NULL COLLATE NOCASE,
    mandator_id uniqueidentifier NOT NULL COLLATE NOCASE,
    PRIMARY KEY (subject_id, content_id, mandator_id)
);

-- the learning target a mandator assigned to an agenda content
CREATE TABLE tblTrainingAgendaContentLearningTargets (
    content_id uniqueidentifier NOT NULL COLLATE NOCASE,
    mandator_id uniqueidentifier NOT NULL COLLATE NOCASE,
    learningTarget_id uniqueidentifier NOT NULL COLLATE NOCASE,
    PRIMARY KEY (content_id, mandator_id)
);

-- Talnonia seminars (external seminar catalogue)
CREATE TABLE tblTalnoniaSeminars (
    id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    mandator_id uniqueidentifier NOT NULL COLLATE NOCASE,
    title nvarchar(255) NULL COLLATE NOCASE,
    description nvarchar(-1) NULL,
    created datetime NULL,
    createdBy_user_id int NULL,
    changed datetime NULL,
    changedBy_user_id int NULL
);

-- == i21 ==

-- localized texts of messages, rating categories, ...: one row per language of a text id (sp_GetResources)
CREATE TABLE tblResources (
    id uniqueidentifier NOT NULL COLLATE NOCASE,
    language_id int NOT NULL,
    text nvarchar(-1) NULL COLLATE NOCASE,
    PRIMARY KEY (id, language_id)
);

-- rating categories (BORating), the item types they apply to, and the users' ratings of items (overall: category_id NULL)
CREATE TABLE tblRatingCategories (
    id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    mandator_id uniqueidentifier NULL COLLATE NOCASE,
    titleId uniqueidentifier NULL COLLATE NOCASE,
    titleForLearnersId uniqueidentifier NULL COLLATE NOCASE,
    descriptionId uniqueidentifier NULL COLLATE NOCASE,
    isCommentPossible bit NOT NULL DEFAULT 0,
    sortOrder int NOT NULL DEFAULT 0,
    created datetime NOT NULL DEFAULT (getdate()),
    createdBy int NULL,
    modified datetime NULL,
    modifiedBy int NULL,
    deleted datetime NULL,
    deletedBy int NULL
);

CREATE TABLE tblRatingCategoriesItemTypes (
    category_id uniqueidentifier NOT NULL COLLATE NOCASE REFERENCES tblRatingCategories (id),
    itemType_id int NOT NULL,
    PRIMARY KEY (category_id, itemType_id)
);

CREATE TABLE tblUsersItemsRatings (
    id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    user_id int NOT NULL,
    item_id uniqueidentifier NOT NULL COLLATE NOCASE,
    category_id uniqueidentifier NULL COLLATE NOCASE,
    rating int NOT NULL,
    comment nvarchar(-1) NULL COLLATE NOCASE,
    created datetime NOT NULL DEFAULT (getdate()),
    lastModified datetime NOT NULL DEFAULT (getdate()),
    deleted datetime NULL,
    deletedBy int NULL,
    -- a comment removed (sp_DeleteItemRatingCategoryComments): when and by whom
    commentDeleted datetime NULL,
    commentDeletedBy int NULL
);

-- reports (BOReports): definitions with their SQL command, their parameters, the parameters' assignment and named
-- sets of parameter values, the roles that may run a report (none: all) and the report categories
CREATE TABLE tblReports (
    id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    mandator_id uniqueidentifier NOT NULL COLLATE NOCASE,
    mandatorMode int NOT NULL DEFAULT 0,
    mandatorName nvarchar(100) NULL COLLATE NOCASE,
    codekey nvarchar(255) NOT NULL COLLATE NOCASE,
    name nvarchar(255) NOT NULL COLLATE NOCASE,
    description nvarchar(-1) NULL COLLATE NOCASE,
    parameters nvarchar(-1) NULL COLLATE NOCASE,
    commandType_id int NOT NULL DEFAULT 0,
    command nvarchar(-1) NULL,
    exportHandler nvarchar(255) NULL COLLATE NOCASE,
    adminControl nvarchar(255) NULL COLLATE NOCASE,
    extraParams nvarchar(-1) NULL COLLATE NOCASE,
    format_id int NOT NULL DEFAULT 0,
    exportMultipleTablesToSheets int NOT NULL DEFAULT 0,
    datesWithTime int NOT NULL DEFAULT 0,
    categoryCodekey nvarchar(255) NULL COLLATE NOCASE,
    isUsedByMenu int NOT NULL DEFAULT 0,
    isStandard int NOT NULL DEFAULT 0,
    isImport int NOT NULL DEFAULT 0,
    importedFromFileName nvarchar(255) NULL COLLATE NOCASE,
    created datetime NOT NULL DEFAULT (getdate()),
    createdBy int NULL,
    modified datetime NULL,
    modifiedBy int NULL
);

CREATE TABLE tblReportParameters (
    id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    mandator_id uniqueidentifier NULL COLLATE NOCASE,
    isSystemParameter int NOT NULL DEFAULT 0,
    name nvarchar(255) NULL COLLATE NOCASE,
    queryParameterName nvarchar(255) NOT NULL COLLATE NOCASE,
    type int NOT NULL DEFAULT 0,
    reportParameterType_id uniqueidentifier NULL COLLATE NOCASE
);

-- the types of report parameters (a parameter's type: its data type and, for a drop down list, the query of its values or
-- the report that gives them, with the value and text columns); the parameters of a type are the parameters of its query
CREATE TABLE tblReportParameterTypes (
    id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    mandator_id uniqueidentifier NULL COLLATE NOCASE,
    isSystemParameterType int NOT NULL DEFAULT 0,
    name nvarchar(255) NOT NULL COLLATE NOCASE,
    type int NOT NULL DEFAULT 0,
    query nvarchar(-1) NULL,
    report_id uniqueidentifier NULL COLLATE NOCASE,
    dataValueField nvarchar(255) NULL COLLATE NOCASE,
    dataTextField nvarchar(255) NULL COLLATE NOCASE
);

CREATE TABLE tblReportParameterTypesReportParameters (
    reportParameterType_id uniqueidentifier NOT NULL COLLATE NOCASE REFERENCES tblReportParameterTypes (id),
    reportParameter_id uniqueidentifier NOT NULL COLLATE NOCASE REFERENCES tblReportParameters (id),
    sortOrder int NOT NULL DEFAULT 0,
    isRequired int NOT NULL DEFAULT 0,
    contextName nvarchar(255) NULL COLLATE NOCASE,
    defaultValue nvarchar(-1) NULL COLLATE NOCASE,
    widthPixels int NULL,
    renderHint int NOT NULL DEFAULT 0,
    disableParameter int NOT NULL DEFAULT 0,
    allowMultiSelect int NOT NULL DEFAULT 0,
    PRIMARY KEY (reportParameterType_id, reportParameter_id)
);

-- report parameters with the name and query of their type and the count of reports and parameter types that use them
CREATE VIEW vReportParameters AS
SELECT p.id, p.mandator_id, p.isSystemParameter, p.name, p.queryParameterName, p.type, p.reportParameterType_id,
    t.name AS typeName, t.query,
    CAST((SELECT count(*) FROM tblReportsReportParameters u WHERE u.reportParameter_id = p.id)
        + (SELECT count(*) FROM tblReportParameterTypesReportParameters u WHERE u.reportParameter_id = p.id) AS int) AS usedByCount
FROM tblReportParameters p LEFT JOIN tblReportParameterTypes t ON t.id = p.reportParameterType_id;

CREATE TABLE tblReportsReportParameters (
    report_id uniqueidentifier NOT NULL COLLATE NOCASE REFERENCES tblReports (id),
    reportParameter_id uniqueidentifier NOT NULL COLLATE NOCASE REFERENCES tblReportParameters (id),
    sortOrder int NOT NULL DEFAULT 0,
    isRequired int NOT NULL DEFAULT 0,
    defaultValue nvarchar(-1) NULL COLLATE NOCASE,
    allowMultiSelect int NOT NULL DEFAULT 0,
    contextName nvarchar(255) NULL COLLATE NOCASE,
    widthPixels int NULL,
    renderHint int NOT NULL DEFAULT 0,
    PRIMARY KEY (report_id, reportParameter_id)
);

CREATE TABLE tblReportsRoles (
    report_id uniqueidentifier NOT NULL COLLATE NOCASE REFERENCES tblReports (id),
    role_id int NOT NULL,
    PRIMARY KEY (report_id, role_id)
);

-- the mandators a report names beside its own (mandatorMode 1: shared with them, -1: withheld from them)
CREATE TABLE tblReportsMandators (
    report_id uniqueidentifier NOT NULL COLLATE NOCASE REFERENCES tblReports (id),
    mandator_id uniqueidentifier NOT NULL COLLATE NOCASE REFERENCES tableMandators (id),
    PRIMARY KEY (report_id, mandator_id)
);

-- the result formats a report offers beside its own format_id, in their order
CREATE TABLE tblReportsResultFormats (
    id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    report_id uniqueidentifier NOT NULL COLLATE NOCASE REFERENCES tblReports (id),
    format_id int NOT NULL,
    sortOrder int NOT NULL DEFAULT 0
);

CREATE TABLE tblReportCategories (
    id INTEGER PRIMARY KEY,
    codekey nvarchar(255) NOT NULL UNIQUE COLLATE NOCASE,
    sortOrder int NOT NULL DEFAULT 0
);

CREATE TABLE tblReportParameterSets (
    id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    report_id uniqueidentifier NOT NULL COLLATE NOCASE REFERENCES tblReports (id),
    mandator_id uniqueidentifier NOT NULL COLLATE NOCASE,
    name nvarchar(255) NOT NULL COLLATE NOCASE,
    executeAsUnitTest int NOT NULL DEFAULT 0,
    lastUnitTest datetime NULL,
    lastUnitTestPassed int NULL,
    created datetime NOT NULL DEFAULT (getdate()),
    createdBy int NULL,
    modified datetime NULL,
    modifiedBy int NULL
);

CREATE TABLE tblReportParameterSetValues (
    reportParameterSet_id uniqueidentifier NOT NULL COLLATE NOCASE REFERENCES tblReportParameterSets (id),
    reportParameter_id uniqueidentifier NOT NULL COLLATE NOCASE,
    value nvarchar(-1) NULL COLLATE NOCASE
);

-- status maintenance (BOStatusMaintenance): the archived (anonymous) user that holds the pre-deleted statuses of a user,
-- the log of each clean-up run and the statuses a pre-deletion run handed to archived users
CREATE TABLE tblArchivedUsers (
    user_id int NOT NULL PRIMARY KEY REFERENCES tableUsers (intUserCn),
    archivedUser_id int NOT NULL UNIQUE REFERENCES tableUsers (intUserCn)
);

CREATE TABLE tblCleanUpDailyLog (
    id INTEGER PRIMARY KEY,
    mandator_id uniqueidentifier NOT NULL COLLATE NOCASE,
    type int NOT NULL,
    deleteStart datetime NOT NULL,
    deleteEnd datetime NULL,
    countDeleted int NOT NULL DEFAULT 0,
    message nvarchar(-1) NULL,
    result int NOT NULL DEFAULT 0
);

CREATE TABLE tblPreDeletionDetail (
    id INTEGER PRIMARY KEY,
    dailyLog_id int NOT NULL REFERENCES tblCleanUpDailyLog (id),
    status_id uniqueidentifier NOT NULL COLLATE NOCASE
);

-- mail templates of a mandator (BOMailTemplates): who receives a template’s mails and how (MailRecipientType: 0 none,
-- 1 to, 2 cc, 3 bcc), the mandator’s own subject and body per language, the placeholders a template uses, and the
-- organisation units of an organisation unit variant (variant_id: the variant, parentCodekey: the template it varies);
-- a template that supports recipient assignment sends to the recipients it is assigned (isMessageForEffectedUser 1)
CREATE TABLE tblMailTemplates (
    id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    mandator_id uniqueidentifier NOT NULL COLLATE NOCASE,
    codekey nvarchar(255) NOT NULL COLLATE NOCASE,
    parentCodekey nvarchar(255) NULL COLLATE NOCASE,
    variant_id uniqueidentifier NULL COLLATE NOCASE,
    variantType int NULL,
    isSysMessage bit NOT NULL DEFAULT 0,
    category_id int NOT NULL DEFAULT 0,
    activated int NOT NULL DEFAULT 1,
    supportsRecipientAssignment bit NOT NULL DEFAULT 1,
    isMessageForEffectedUser bit NOT NULL DEFAULT 1,
    currentUserReceive int NOT NULL DEFAULT 0,
    effectedUserReceive int NOT NULL DEFAULT 0,
    specificUsersReceive int NOT NULL DEFAULT 0,
    specificUsersGroup_id int NULL,
    notificationMailAddressesReceive int NOT NULL DEFAULT 0,
    notificationMailAddresses nvarchar(-1) NULL COLLATE NOCASE,
    roleReceive int NOT NULL DEFAULT 0,
    role_id int NULL,
    organisationRolesReceive int NOT NULL DEFAULT 0,
    targetGroupManagersReceive int NOT NULL DEFAULT 0,
    usersByItemReceive int NOT NULL DEFAULT 0,
    usersBySelfRegistrationLinkReceive int NOT NULL DEFAULT 0,
    trainingNotificationAddressesReceive int NOT NULL DEFAULT 0,
    documentNotificationAddressesReceive int NOT NULL DEFAULT 0,
    trainersReceive int NOT NULL DEFAULT 0,
    trainerBossesReceive int NOT NULL DEFAULT 0,
    trainingOrganizerReceive int NOT NULL DEFAULT 0,
    trainingLocation int NOT NULL DEFAULT 0,
    hotelReceive int NOT NULL DEFAULT 0,
    organisationUnitManagersReceive int NOT NULL DEFAULT 0,
    organisationUnitDelegatesReceive int NOT NULL DEFAULT 0,
    groupMailboxReceive int NOT NULL DEFAULT 0,
    senderType int NOT NULL DEFAULT 0,
    signatureType int NOT NULL DEFAULT 0,
    messageSensitivityHeader int NULL,
    created datetime NOT NULL DEFAULT (getdate()),
    createdBy int NULL,
    modified datetime NULL,
    modifiedBy int NULL,
    UNIQUE (mandator_id, codekey)
);

-- the mail templates with the names of who created and changed them (the readers of a template read these columns)
CREATE VIEW vMailTemplates AS
SELECT t.id, t.mandator_id, t.codekey, t.parentCodekey, t.variant_id, t.variantType, t.isSysMessage, t.category_id, t.activated,
    t.supportsRecipientAssignment, t.isMessageForEffectedUser, t.currentUserReceive, t.effectedUserReceive, t.specificUsersReceive,
    t.specificUsersGroup_id, t.notificationMailAddressesReceive, t.notificationMailAddresses, t.roleReceive, t.role_id,
    t.organisationRolesReceive, t.targetGroupManagersReceive, t.usersByItemReceive, t.usersBySelfRegistrationLinkReceive,
    t.trainingNotificationAddressesReceive, t.documentNotificationAddressesReceive, t.trainersReceive, t.trainerBossesReceive,
    t.trainingOrganizerReceive, t.trainingLocation, t.hotelReceive, t.organisationUnitManagersReceive,
    t.organisationUnitDelegatesReceive, t.groupMailboxReceive, t.senderType, t.signatureType, t.messageSensitivityHeader,
    t.created, t.createdBy AS createdByUserId, cu.firstname || ' ' || cu.lastname AS createdBy,
    t.modified, t.modifiedBy AS modifiedByUserId, mu.firstname || ' ' || mu.lastname AS modifiedBy
FROM tblMailTemplates t
LEFT JOIN tableUsers cu ON cu.intUserCn = t.createdBy
LEFT JOIN tableUsers mu ON mu.intUserCn = t.modifiedBy;

CREATE TABLE tblMailTemplateContents (
    mandator_id uniqueidentifier NOT NULL COLLATE NOCASE,
    codekey nvarchar(255) NOT NULL COLLATE NOCASE,
    language_id int NOT NULL,
    subject nvarchar(-1) NULL COLLATE NOCASE,
    body nvarchar(-1) NULL COLLATE NOCASE,
    modified datetime NULL,
    modifiedBy int NULL,
    PRIMARY KEY (mandator_id, codekey, language_id)
);

CREATE TABLE tblMailTemplatePlaceholders (
    codekey nvarchar(255) NOT NULL COLLATE NOCASE,
    placeholder nvarchar(255) NOT NULL COLLATE NOCASE,
    PRIMARY KEY (codekey, placeholder)
);

CREATE TABLE tblMailTemplateVariantOrgUnits (
    variant_id uniqueidentifier NOT NULL COLLATE NOCASE,
    organisationUnit_id uniqueidentifier NOT NULL COLLATE NOCASE,
    PRIMARY KEY (variant_id, organisationUnit_id)
);

-- messages (news, BOMessages) with their texts in tblResources and the target groups they are meant for, and
-- appointments (BOAppointments) with the users and target groups they are applied to
CREATE TABLE tblMessages (
    id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    mandator_id uniqueidentifier NOT NULL COLLATE NOCASE,
    messageTypeId int NOT NULL DEFAULT 0,
    dependencyTypeId int NOT NULL DEFAULT 0,
    fotoFileId uniqueidentifier NULL COLLATE NOCASE,
    validFrom datetime NULL,
    validTo datetime NULL,
    localizedTitleId uniqueidentifier NULL COLLATE NOCASE,
    localizedHeadlineId uniqueidentifier NULL COLLATE NOCASE,
    localizedBodyId uniqueidentifier NULL COLLATE NOCASE,
    created datetime NOT NULL DEFAULT (getdate()),
    createdBy int NULL,
    modified datetime NULL,
    modifiedBy int NULL
);

-- the messages with the names of who created and changed them
CREATE VIEW vMessages AS
SELECT m.id, m.mandator_id, m.messageTypeId, m.dependencyTypeId, m.fotoFileId, m.validFrom, m.validTo, m.localizedTitleId,
    m.localizedHeadlineId, m.localizedBodyId, m.created, m.createdBy AS createdByUserId, cu.firstname || ' ' || cu.lastname AS createdBy,
    m.modified, m.modifiedBy AS modifiedByUserId, mu.firstname || ' ' || mu.lastname AS modifiedBy
FROM tblMessages m
LEFT JOIN tableUsers cu ON cu.intUserCn = m.createdBy
LEFT JOIN tableUsers mu ON mu.intUserCn = m.modifiedBy;

CREATE TABLE tblMessagesTargetGroups (
    message_id uniqueidentifier NOT NULL COLLATE NOCASE REFERENCES tblMessages (id),
    targetGroup_id int NOT NULL,
    PRIMARY KEY (message_id, targetGroup_id)
);

-- chats (BOChats; the chat’s title and description are its object in tblObjects): the MS Teams chat it is bound to and the
-- target groups whose users take part
CREATE TABLE tblChats (
    id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    teamsChatId nvarchar(255) NULL COLLATE NOCASE,
    webURL nvarchar(2048) NULL COLLATE NOCASE,
    modified datetime NULL
);

CREATE TABLE tblChatsTargetGroups (
    chat_id uniqueidentifier NOT NULL COLLATE NOCASE,
    targetGroup_id int NOT NULL,
    PRIMARY KEY (chat_id, targetGroup_id)
);

CREATE TABLE tblAppointments (
    id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    appointmentType_id int NOT NULL,
    mandator_id uniqueidentifier NOT NULL COLLATE NOCASE,
    intUserCn int NULL,
    title nvarchar(255) NULL COLLATE NOCASE,
    description nvarchar(-1) NULL COLLATE NOCASE,
    location nvarchar(255) NULL COLLATE NOCASE,
    url nvarchar(1000) NULL COLLATE NOCASE,
    start_date datetime NOT NULL,
    end_date datetime NULL,
    bufferBefore int NULL,
    bufferAfter int NULL,
    eventType_id int NULL,
    reason nvarchar(-1) NULL COLLATE NOCASE,
    instructions nvarchar(-1) NULL COLLATE NOCASE,
    calendarColor int NULL,
    room_id uniqueidentifier NULL COLLATE NOCASE,
    created datetime NOT NULL DEFAULT (getdate()),
    createdBy int NULL,
    modified datetime NULL,
    modifiedBy int NULL
);

CREATE TABLE tblAppointmentsUsers (
    appointment_id uniqueidentifier NOT NULL COLLATE NOCASE REFERENCES tblAppointments (id),
    user_id int NOT NULL,
    PRIMARY KEY (appointment_id, user_id)
);

CREATE TABLE tblAppointmentsTargetGroups (
    appointment_id uniqueidentifier NOT NULL COLLATE NOCASE REFERENCES tblAppointments (id),
    targetGroup_id int NOT NULL,
    PRIMARY KEY (appointment_id, targetGroup_id)
);

-- searches of users (BOSearch): the search values and item types of a search, so that the same search within the
-- mandator’s caching time reuses the results it stored in tblSearchResults
CREATE TABLE tblSearches (
    id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    user_id int NOT NULL,
    mandator_id uniqueidentifier NOT NULL COLLATE NOCASE,
    searchKey nvarchar(-1) NOT NULL COLLATE NOCASE,
    created datetime NOT NULL
);

-- the content files of items that the index search (BOIndexSearch, search mechanism FILESYSTEM) reads
CREATE TABLE tblSearchIndexFiles (
    item_id uniqueidentifier NOT NULL COLLATE NOCASE,
    filePath nvarchar(1024) NOT NULL COLLATE NOCASE,
    PRIMARY KEY (item_id, filePath)
);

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

-- mails sent for a notification (BOMail.AddMailToNotifications): recipients (';'-separated), sender, subject and codekey,
-- kept a fixed time for the record, then deleted (sp_DeleteOldEntriesFromNotificationMailsPhysical)
CREATE TABLE tblNotificationMails (
    id INTEGER PRIMARY KEY,
    belongingNotification_id uniqueidentifier NOT NULL COLLATE NOCASE,
    mandator_id uniqueidentifier NOT NULL COLLATE NOCASE,
    mailTo nvarchar(-1) NULL COLLATE NOCASE,
    mailCC nvarchar(-1) NULL COLLATE NOCASE,
    mailBCC nvarchar(-1) NULL COLLATE NOCASE,
    mailFrom nvarchar(255) NULL COLLATE NOCASE,
    subject nvarchar(256) NULL COLLATE NOCASE,
    codekey nvarchar(256) NULL COLLATE NOCASE,
    created datetime NOT NULL DEFAULT (getdate())
);

-- mail bursts (BOMailBurst): a mail sent to several recipients at once (e.g. a training's participants), registered with
-- its sender, generator, text and attachments
CREATE TABLE tblMailTransfer (
    id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    mandator_id uniqueidentifier NOT NULL COLLATE NOCASE,
    sender_user_id int NULL,
    generatorCodeKey nvarchar(255) NULL COLLATE NOCASE,
    subject nvarchar(256) NULL COLLATE NOCASE,
    body nvarchar(-1) NULL,
    attachmentFileNames nvarchar(-1) NULL COLLATE NOCASE,
    registered datetime NOT NULL,
    isActive bit NOT NULL DEFAULT 1,
    item_id uniqueidentifier NULL COLLATE NOCASE
);

-- exchangers of a qualification (BOExchanger): activation, running state, log of their runs
CREATE TABLE tblQualificationsExchangers (
    id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    qualification_id uniqueidentifier NOT NULL COLLATE NOCASE,
    codeKey nvarchar(100) NOT NULL COLLATE NOCASE,
    isActive bit NOT NULL DEFAULT 0,
    exchangerState int NOT NULL DEFAULT 0,
    UNIQUE (qualification_id, codeKey)
);

CREATE TABLE tblExchangersLog (
    id INTEGER PRIMARY KEY,
    qualificationExchanger_id uniqueidentifier NOT NULL COLLATE NOCASE REFERENCES tblQualificationsExchangers (id),
    actionLog_id uniqueidentifier NULL COLLATE NOCASE,
    file_id uniqueidentifier NULL COLLATE NOCASE,
    logFile_id uniqueidentifier NULL COLLATE NOCASE,
    errorlogFile_id uniqueidentifier NULL COLLATE NOCASE,
    hasErrors bit NOT NULL DEFAULT 0,
    timestamp datetime NOT NULL DEFAULT (getdate())
);

-- jobs of the job scheduler (BOJobs, JobModel)
CREATE TABLE tblJobs (
    id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    name nvarchar(255) NOT NULL COLLATE NOCASE,
    description nvarchar(-1) NULL COLLATE NOCASE,
    enabled smallint NOT NULL DEFAULT 1,
    jobType int NOT NULL,
    imageName nvarchar(512) NULL COLLATE NOCASE,
    typeName nvarchar(512) NULL COLLATE NOCASE,
    parameters nvarchar(-1) NULL COLLATE NOCASE,
    repeatType int NOT NULL DEFAULT 0,
    repeatSeconds int NULL,
    repeatTime time NULL,
    repeatDayOfMonth int NULL,
    warnTimeSpan int NULL,
    errorTimeSpan int NULL,
    created datetime NOT NULL DEFAULT (getdate()),
    createdBy int NULL,
    modified datetime NULL,
    modifiedBy int NULL
);

-- == i22 ==

-- == i23 ==
