-- Veldabex database schema for the SQL Server stand-in (stubs/SqlServer): SQLite syntax, with SQL Server type names
-- as the declared column types (the stand-in returns each column in the TDS type its declared type names).
-- Conventions: uniqueidentifier values are stored as lowercase 'D' text ('0f8fad5b-d9cb-469f-a165-70867728950e'),
-- datetime values as 'yyyy-MM-dd HH:mm:ss.fff', bit as 0/1. Text and uniqueidentifier columns are COLLATE NOCASE,
-- as SQL Server's default collation compares without regard to case.

CREATE TABLE tableMandators (
    id uniqueidentifier NOT NULL PRIMARY KEY COLLATE NOCASE,
    name nvarchar(100) NOT NULL COLLATE NOCASE
);

CREATE TABLE tableUsers (
    intUserCn int NOT NULL PRIMARY KEY,
    descUserCn nvarchar(255) NOT NULL COLLATE NOCASE,
    firstname nvarchar(100) NULL COLLATE NOCASE,
    lastname nvarchar(100) NULL COLLATE NOCASE,
    mandator_id uniqueidentifier NOT NULL COLLATE NOCASE REFERENCES tableMandators (id),
    securityId int NULL,
    importer_id int NULL,
    blocked bit NOT NULL DEFAULT 0
);

CREATE VIEW v_Users AS
SELECT descUserCn, intUserCn, firstname, lastname, mandator_id, securityId, importer_id, blocked
FROM tableUsers;

CREATE TABLE tableTargetGroups (
    id int NOT NULL PRIMARY KEY,
    name nvarchar(255) NOT NULL COLLATE NOCASE,
    mandator_id uniqueidentifier NOT NULL COLLATE NOCASE REFERENCES tableMandators (id),
    description nvarchar(1000) NULL
);

CREATE TABLE tblUsersTargetGroups (
    UserCn int NOT NULL REFERENCES tableUsers (intUserCn),
    targetGroup_id int NOT NULL REFERENCES tableTargetGroups (id),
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

-- == i18 ==

-- == i19a ==

-- == i19b ==

-- == i20 ==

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
    lastModified datetime NOT NULL DEFAULT (getdate()),
    deleted datetime NULL,
    deletedBy int NULL
);

-- reports (BOReports): definitions with their SQL command, their parameters and the parameters' assignment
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
    type int NOT NULL DEFAULT 0
);

CREATE TABLE tblReportsReportParameters (
    report_id uniqueidentifier NOT NULL COLLATE NOCASE REFERENCES tblReports (id),
    reportParameter_id uniqueidentifier NOT NULL COLLATE NOCASE REFERENCES tblReportParameters (id),
    sortOrder int NOT NULL DEFAULT 0,
    isRequired int NOT NULL DEFAULT 0,
    defaultValue nvarchar(-1) NULL COLLATE NOCASE,
    allowMultiSelect int NOT NULL DEFAULT 0,
    PRIMARY KEY (report_id, reportParameter_id)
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
