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
    name nvarchar(100) NOT NULL COLLATE NOCASE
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
    topicArea_id uniqueidentifier NULL COLLATE NOCASE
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
