-- sp_GetTargetGroup @targetGroup_id | @targetGroupId | @versioning_id (, @version): the target group by its id or its
-- versioning id (in version @version when given: no row if that is not its version); createdBy/modifiedBy are user names.
SELECT tg.id, tg.versioning_id, tg.mandator_id, tg.title, tg.titleForLearners,
    tg.titleForLearners AS titleForLearnersAdmin, tg.description, tg.visibleOnStartPage, tg.noTestExpirationAlert,
    tg.owner_id, tg.right_global, tg.defaultforlibrary, tg.version, CAST(tg.version AS int) AS mainVersion,
    tg.created, CAST((SELECT descUserCn FROM tableUsers WHERE intUserCn = tg.createdBy) AS nvarchar(255)) AS createdBy,
    tg.modified, CAST((SELECT descUserCn FROM tableUsers WHERE intUserCn = tg.modifiedBy) AS nvarchar(255)) AS modifiedBy
FROM tblTargetGroups tg
WHERE (tg.id = @targetGroup_id OR tg.id = @targetGroupId OR tg.versioning_id = @versioning_id)
  AND (@version IS NULL OR tg.version = @version);

SELECT 0 AS [@RETURN_VALUE];
