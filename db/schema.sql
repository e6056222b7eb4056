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
-- the pseudonym a user's SCORM data carries in themes that pseudonymise it (cmi.core.student_id)
CREATE TABLE tblSCORMPseudonyms (
    user_id int NOT NULL PRIMARY KEY,
    pseudonym nvarchar(36) NOT NULL UNIQUE COLLATE NOCASE
);

-- == i20 ==

-- == i21 ==

-- == i22 ==

-- == i23 ==
