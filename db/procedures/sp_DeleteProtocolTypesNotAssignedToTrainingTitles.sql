-- sp_DeleteProtocolTypesNotAssignedToTrainingTitles @protocolTypeIds, @userIdPerformingDelete: deletes (logically, by @userIdPerformingDelete) those of the
-- given protocol types that no training title uses; the result: id and title of the ones a title uses, which stay
SELECT o.id, o.title
FROM tblProtocolTypes p JOIN tblObjects o ON o.id = p.id AND o.isTempVersion = 0
    AND o.version = (SELECT MAX(x.version) FROM tblObjects x WHERE x.id = o.id AND x.isTempVersion = 0)
WHERE p.id IN (SELECT id FROM @protocolTypeIds) AND EXISTS (SELECT 1 FROM tblTrainingTitles tt WHERE tt.protocolType_id = p.id)
ORDER BY o.title;
UPDATE tblObjects SET deleted = getdate(), deletedBy_user_id = @userIdPerformingDelete
WHERE deleted IS NULL AND id IN (SELECT id FROM @protocolTypeIds) AND id IN (SELECT id FROM tblProtocolTypes)
    AND NOT EXISTS (SELECT 1 FROM tblTrainingTitles tt WHERE tt.protocolType_id = tblObjects.id);
