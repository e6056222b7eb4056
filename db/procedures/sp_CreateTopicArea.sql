-- sp_CreateTopicArea @image_file_guid, @nameLanguages, @nameForLearnersLanguages, @descriptionLanguages
-- (typeIntStringPairs: language, text), @tag, @isLinkGenerated, @isMultiMandator, @creatingUserId, @topicAreaId (out):
-- creates a topic area of the creating user's mandator, last in the order, with its texts per language.
SELECT lower(newid()) AS [@topicAreaId];
SELECT lower(newid()) AS [@titleId];
SELECT lower(newid()) AS [@titleForLearnersId];
SELECT lower(newid()) AS [@descriptionId];

INSERT INTO tblResources (id, language_id, text) SELECT @titleId, n."key", n."value" FROM @nameLanguages n;
INSERT INTO tblResources (id, language_id, text) SELECT @titleForLearnersId, n."key", n."value" FROM @nameForLearnersLanguages n;
INSERT INTO tblResources (id, language_id, text) SELECT @descriptionId, n."key", n."value" FROM @descriptionLanguages n;

INSERT INTO tblTopicAreas (id, mandator_id, tag, sortOrder, isLinkGenerated, image_file_id, localizedTitle_id,
    localizedTitleForLearners_id, localizedDescription_id, created, createdBy_user_id)
SELECT @topicAreaId, u.mandator_id, @tag,
       ifnull((SELECT MAX(sortOrder) FROM tblTopicAreas WHERE mandator_id = u.mandator_id), 0) + 1,
       ifnull(@isLinkGenerated, 0), @image_file_guid, @titleId, @titleForLearnersId, @descriptionId, getdate(), @creatingUserId
FROM tableUsers u
WHERE u.intUserCn = @creatingUserId;
