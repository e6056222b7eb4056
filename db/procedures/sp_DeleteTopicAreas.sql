-- sp_DeleteTopicAreas @items (typeGuidList), @deletingUserId, @forMandatorId, @isMultiMandator, @languageId,
-- @fallbackLanguageId: deletes the topic areas (of the mandator, if given; of all mandators with @isMultiMandator) logically and takes their items and
-- education offers off them; answers the deleted ones (id, title in the language, else the fallback one).
SELECT ta.id, ifnull(t.text, ft.text) AS title
FROM tblTopicAreas ta
LEFT JOIN tblResources t ON t.id = ta.localizedTitle_id AND t.language_id = @languageId
LEFT JOIN tblResources ft ON ft.id = ta.localizedTitle_id AND ft.language_id = @fallbackLanguageId
WHERE ta.id IN (SELECT id FROM @items) AND ta.deleted IS NULL
  AND (@forMandatorId IS NULL OR ifnull(@isMultiMandator, 0) = 1 OR ta.mandator_id = @forMandatorId);

DELETE FROM tblTopicAreaItems
WHERE topicArea_id IN (SELECT ta.id FROM tblTopicAreas ta WHERE ta.id IN (SELECT id FROM @items) AND ta.deleted IS NULL
                       AND (@forMandatorId IS NULL OR ifnull(@isMultiMandator, 0) = 1 OR ta.mandator_id = @forMandatorId));
DELETE FROM tblTopicAreaEduOffers
WHERE topicArea_id IN (SELECT ta.id FROM tblTopicAreas ta WHERE ta.id IN (SELECT id FROM @items) AND ta.deleted IS NULL
                       AND (@forMandatorId IS NULL OR ifnull(@isMultiMandator, 0) = 1 OR ta.mandator_id = @forMandatorId));
UPDATE tblTopicAreas SET deleted = getdate(), deletedBy_user_id = @deletingUserId
WHERE id IN (SELECT id FROM @items) AND deleted IS NULL AND (@forMandatorId IS NULL OR ifnull(@isMultiMandator, 0) = 1 OR mandator_id = @forMandatorId);
