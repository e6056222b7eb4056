-- sp_GetOrganisationUnit @id, @mandator_id, @includeUsers: the organisation unit with its address id, whether it has
-- children (children '1'/'0'), the mail settings of its nearest ancestor that has them (parent...), and with
-- @includeUsers = 1 the number of users assigned to it (directUsers) and to it and all units below it (allChildUsers).
WITH RECURSIVE below(id) AS (
    SELECT @id
    UNION SELECT ou.id FROM tblOrganisationUnits ou JOIN below b ON ou.parent_id = b.id WHERE ou.deleted = 0
), above(id, parent_id, depth) AS (
    SELECT id, parent_id, 0 FROM tblOrganisationUnits WHERE id = @id
    UNION ALL SELECT ou.id, ou.parent_id, a.depth + 1 FROM tblOrganisationUnits ou JOIN above a ON ou.id = a.parent_id WHERE a.depth < 100
)
SELECT ou.id, ou.mandator_id, ou.parent_id, ou.title, ou.description, ou.codekey, ou.costcentre, ou.email, ou.nodeType,
    ou.address_id, ou.senderEmail, ou.senderFriendlyName, ou.groupMailbox, ou.mailSignature, ou.reportLevel,
    CAST(CASE WHEN EXISTS (SELECT 1 FROM tblOrganisationUnits c WHERE c.parent_id = ou.id AND c.deleted = 0) THEN '1' ELSE '0' END AS nvarchar(1)) AS children,
    CAST(CASE WHEN @includeUsers = 1 THEN (SELECT COUNT(DISTINCT user_id) FROM tblUsersOrganisationUnits WHERE organisationunit_id = ou.id) END AS int) AS directUsers,
    CAST(CASE WHEN @includeUsers = 1 THEN (SELECT COUNT(DISTINCT user_id) FROM tblUsersOrganisationUnits WHERE organisationunit_id IN (SELECT id FROM below)) END AS int) AS allChildUsers,
    CAST((SELECT p.senderEmail FROM above a JOIN tblOrganisationUnits p ON p.id = a.id WHERE a.depth > 0 AND ifnull(p.senderEmail, '') <> '' ORDER BY a.depth LIMIT 1) AS nvarchar(255)) AS parentSenderEmail,
    CAST((SELECT p.senderFriendlyName FROM above a JOIN tblOrganisationUnits p ON p.id = a.id WHERE a.depth > 0 AND ifnull(p.senderFriendlyName, '') <> '' ORDER BY a.depth LIMIT 1) AS nvarchar(255)) AS parentSenderFriendlyName,
    CAST((SELECT p.groupMailbox FROM above a JOIN tblOrganisationUnits p ON p.id = a.id WHERE a.depth > 0 AND ifnull(p.groupMailbox, '') <> '' ORDER BY a.depth LIMIT 1) AS nvarchar(255)) AS parentGroupMailbox,
    CAST((SELECT p.mailSignature FROM above a JOIN tblOrganisationUnits p ON p.id = a.id WHERE a.depth > 0 AND ifnull(p.mailSignature, '') <> '' ORDER BY a.depth LIMIT 1) AS nvarchar(-1)) AS parentMailSignature,
    ou.created, CAST((SELECT descUserCn FROM tableUsers WHERE intUserCn = ou.createdBy) AS nvarchar(255)) AS createdBy,
    ou.modified, CAST((SELECT descUserCn FROM tableUsers WHERE intUserCn = ou.modifiedBy) AS nvarchar(255)) AS modifiedBy
FROM tblOrganisationUnits ou
WHERE ou.id = @id AND ou.mandator_id = @mandator_id AND ou.deleted = 0;
