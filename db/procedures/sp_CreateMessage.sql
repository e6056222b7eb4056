-- sp_CreateMessage @messageId, @messageTypeId, @dependencyTypeId, @fotoFileId, @validFrom, @validTo, @titles typeLocalizedTexts, @headlines typeLocalizedTexts, @bodies typeLocalizedTexts, @targetGroupIds typeIntList, @userId: creates a message of the user’s mandator with its texts and target groups; returns it
SELECT CASE WHEN EXISTS (SELECT 1 FROM @titles) THEN newid() END AS [@titleId];
SELECT CASE WHEN EXISTS (SELECT 1 FROM @headlines) THEN newid() END AS [@headlineId];
SELECT CASE WHEN EXISTS (SELECT 1 FROM @bodies) THEN newid() END AS [@bodyId];
INSERT INTO tblResources (id, language_id, text) SELECT @titleId, language_id, text FROM @titles;
INSERT INTO tblResources (id, language_id, text) SELECT @headlineId, language_id, text FROM @headlines;
INSERT INTO tblResources (id, language_id, text) SELECT @bodyId, language_id, text FROM @bodies;
INSERT INTO tblMessages (id, mandator_id, messageTypeId, dependencyTypeId, fotoFileId, validFrom, validTo, localizedTitleId,
    localizedHeadlineId, localizedBodyId, created, createdBy)
SELECT @messageId, u.mandator_id, @messageTypeId, @dependencyTypeId, @fotoFileId, @validFrom, @validTo, @titleId, @headlineId, @bodyId, getdate(), @userId
FROM tableUsers u WHERE u.intUserCn = @userId;
INSERT INTO tblMessagesTargetGroups (message_id, targetGroup_id) SELECT DISTINCT @messageId, id FROM @targetGroupIds
WHERE EXISTS (SELECT 1 FROM tblMessages WHERE id = @messageId);
SELECT m.* FROM vMessages m WHERE m.id = @messageId;
