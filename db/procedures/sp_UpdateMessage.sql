-- sp_UpdateMessage @messageId, @messageTypeId, @dependencyTypeId, @fotoFileId, @validFrom, @validTo, @titles typeLocalizedTexts, @headlines typeLocalizedTexts, @bodies typeLocalizedTexts, @targetGroupIds typeIntList, @userId: changes a message, its texts and target groups; returns it
SELECT ifnull(localizedTitleId, newid()) AS [@titleId], ifnull(localizedHeadlineId, newid()) AS [@headlineId], ifnull(localizedBodyId, newid()) AS [@bodyId]
FROM tblMessages WHERE id = @messageId;
DELETE FROM tblResources WHERE id IN (@titleId, @headlineId, @bodyId);
INSERT INTO tblResources (id, language_id, text) SELECT @titleId, language_id, text FROM @titles;
INSERT INTO tblResources (id, language_id, text) SELECT @headlineId, language_id, text FROM @headlines;
INSERT INTO tblResources (id, language_id, text) SELECT @bodyId, language_id, text FROM @bodies;
UPDATE tblMessages SET messageTypeId = @messageTypeId, dependencyTypeId = @dependencyTypeId, fotoFileId = @fotoFileId,
    validFrom = @validFrom, validTo = @validTo,
    localizedTitleId = CASE WHEN EXISTS (SELECT 1 FROM @titles) THEN @titleId END,
    localizedHeadlineId = CASE WHEN EXISTS (SELECT 1 FROM @headlines) THEN @headlineId END,
    localizedBodyId = CASE WHEN EXISTS (SELECT 1 FROM @bodies) THEN @bodyId END,
    modified = getdate(), modifiedBy = @userId
WHERE id = @messageId;
DELETE FROM tblMessagesTargetGroups WHERE message_id = @messageId;
INSERT INTO tblMessagesTargetGroups (message_id, targetGroup_id) SELECT DISTINCT @messageId, id FROM @targetGroupIds
WHERE EXISTS (SELECT 1 FROM tblMessages WHERE id = @messageId);
SELECT m.* FROM vMessages m WHERE m.id = @messageId;
