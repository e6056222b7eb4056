-- sp_UpdateRatingCategory @categoryId, @titleId, @localizedTitles, @titleIdForLearners, @localizedTitlesForLearners, @descriptionId, @localizedDescriptions, @isCommentPossible, @itemTypes, @updatingUser_id: changes a rating category’s texts, comment option and item types; returns the category
SET @titleId = ifnull(@titleId, ifnull((SELECT titleId FROM tblRatingCategories WHERE id = @categoryId), newid()));
SET @titleIdForLearners = ifnull(@titleIdForLearners, ifnull((SELECT titleForLearnersId FROM tblRatingCategories WHERE id = @categoryId), newid()));
SET @descriptionId = ifnull(@descriptionId, ifnull((SELECT descriptionId FROM tblRatingCategories WHERE id = @categoryId), newid()));
DELETE FROM tblResources WHERE id IN (@titleId, @titleIdForLearners, @descriptionId);
INSERT INTO tblResources (id, language_id, text) SELECT @titleId, "key", "value" FROM @localizedTitles;
INSERT INTO tblResources (id, language_id, text) SELECT @titleIdForLearners, "key", "value" FROM @localizedTitlesForLearners;
INSERT INTO tblResources (id, language_id, text) SELECT @descriptionId, "key", "value" FROM @localizedDescriptions;
UPDATE tblRatingCategories SET titleId = @titleId,
    titleForLearnersId = CASE WHEN EXISTS (SELECT 1 FROM @localizedTitlesForLearners) THEN @titleIdForLearners END,
    descriptionId = CASE WHEN EXISTS (SELECT 1 FROM @localizedDescriptions) THEN @descriptionId END,
    isCommentPossible = @isCommentPossible, modified = getdate(), modifiedBy = @updatingUser_id
WHERE id = @categoryId;
DELETE FROM tblRatingCategoriesItemTypes WHERE category_id = @categoryId;
INSERT INTO tblRatingCategoriesItemTypes (category_id, itemType_id) SELECT DISTINCT @categoryId, id FROM @itemTypes
WHERE EXISTS (SELECT 1 FROM tblRatingCategories WHERE id = @categoryId);
SELECT c.id, c.mandator_id, c.titleId AS localizedTitleId, c.titleForLearnersId AS localizedTitleForLearnersId,
    c.descriptionId AS localizedDescriptionId, c.isCommentPossible, c.sortOrder,
    c.created, cu.firstname || ' ' || cu.lastname AS createdBy, c.createdBy AS createdByUserId,
    c.modified, mu.firstname || ' ' || mu.lastname AS modifiedBy, c.modifiedBy AS modifiedByUserId
FROM tblRatingCategories c
LEFT JOIN tableUsers cu ON cu.intUserCn = c.createdBy
LEFT JOIN tableUsers mu ON mu.intUserCn = c.modifiedBy
WHERE c.id = @categoryId;
