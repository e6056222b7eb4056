-- sp_UpdateTopicArea @id, @image_file_guid, @nameLanguages_guid, @nameLanguages, @nameForLearnersLanguages_guid,
-- @nameForLearnersLanguages, @descriptionLanguages_guid, @descriptionLanguages (typeIntStringPairs), @tag,
-- @isLinkGenerated, @updatingUserId: replaces the topic area's texts per language and its columns; answers its row as
-- sp_GetTopicAreaNonLocalized does.
SELECT ifnull(@nameLanguages_guid, lower(newid())) AS [@nameLanguages_guid];
SELECT ifnull(@nameForLearnersLanguages_guid, lower(newid())) AS [@nameForLearnersLanguages_guid];
SELECT ifnull(@descriptionLanguages_guid, lower(newid())) AS [@descriptionLanguages_guid];

DELETE FROM tblResources WHERE id IN (@nameLanguages_guid, @nameForLearnersLanguages_guid, @descriptionLanguages_guid);
INSERT INTO tblResources (id, language_id, text) SELECT @nameLanguages_guid, n."key", n."value" FROM @nameLanguages n;
INSERT INTO tblResources (id, language_id, text) SELECT @nameForLearnersLanguages_guid, n."key", n."value" FROM @nameForLearnersLanguages n;
INSERT INTO tblResources (id, language_id, text) SELECT @descriptionLanguages_guid, n."key", n."value" FROM @descriptionLanguages n;

UPDATE tblTopicAreas
SET image_file_id = @image_file_guid, localizedTitle_id = @nameLanguages_guid,
    localizedTitleForLearners_id = @nameForLearnersLanguages_guid, localizedDescription_id = @descriptionLanguages_guid,
    tag = @tag, isLinkGenerated = ifnull(@isLinkGenerated, 0), modified = getdate(), modifiedBy_user_id = @updatingUserId
WHERE id = @id;

SELECT ta.id, ta.mandator_id, ta.image_file_id, ta.localizedTitle_id, ta.localizedTitleForLearners_id,
       ta.localizedDescription_id, ta.contact_id, ta.sortOrder, ta.created, ta.createdBy_user_id, ta.modified,
       trim(ifnull(mu.firstname, '') || ' ' || ifnull(mu.lastname, '')) AS modifiedBy, ta.modifiedBy_user_id, ta.deleted,
       ta.deletedBy_user_id, ta.tag, ta.isLinkGenerated
FROM tblTopicAreas ta
LEFT JOIN tableUsers mu ON mu.intUserCn = ta.modifiedBy_user_id
WHERE ta.id = @id;
